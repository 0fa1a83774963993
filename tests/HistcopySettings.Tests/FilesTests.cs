/*
 * Tests the Files classes: the settings XML must read back what it writes, the batch file must
 * quote paths and escape messages, scheduler definitions must follow the schedule id, and the
 * license file is shown and checked. Definitions are built for the temp folder so that the action
 * path can be compared.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using HistcopySettings.Files;
using HistcopySettings.Models;
using Microsoft.Win32.TaskScheduler;
using Xunit;

namespace HistcopySettings.Tests;

public class FilesTests
{
    /// <summary>
    /// Used here only to build the expected batch file path of the action.
    /// </summary>
    private static readonly DirectoryInfo _directory = new(Path.GetTempPath());

    private static XElement Load(byte[] bytes) => XDocument.Load(new MemoryStream(bytes)).Root!;

    /// <summary>
    /// Always the task 夜間 with author 会社; only the schedule id and the base date vary.
    /// </summary>
    private static TaskDefinition CreateDefinition(int? scheduleId, DateTime today)
        => TaskItem.Create(new TaskService(), "会社", new SchedulerTask("夜間", scheduleId, false, "", false, "", []), today, _directory);

    [Fact]
    public void SettingsFileReadsBackWhatItWrites()
    {
        var trialBeginDate = new DateTime(2026, 12, 1);
        SchedulerTask[] tasks =
        [
            new("夜間", 100105, true, "開始します", false, "", [new(@"C:\データ", @"\\server\share\backup"), new(@"D:\a", @"E:\b")]),
            new("手動", null, false, "", true, "終了しました", []),
        ];

        // Trial mode, so the begin date must survive the round trip.
        var root = Load(XmlFile.GetBytes(new GeneralSettings(Mode.Trial, trialBeginDate), tasks, ["*.tmp", "*.bak"]));

        var generalSettings = XmlFile.ReadGeneralSettings(root);
        Assert.Equal(Mode.Trial, generalSettings.Mode);
        Assert.Equal(trialBeginDate, generalSettings.TrialBeginDate);
        // Tasks come back sorted by name, not in written order, and exclusions come back sorted as
        // well.
        Assert.True(XmlFile.ReadTasks(root).SequenceEqual(tasks.OrderBy(task => task.Name)));
        Assert.Equal(["*.bak", "*.tmp"], XmlFile.ReadExclusions(root));
    }

    [Fact]
    public void SettingsFileRules()
    {
        // A file without a General element stands for Lite; only Trial keeps its date.
        Assert.Equal(Mode.Lite, XmlFile.ReadGeneralSettings(new XElement("Settings")).Mode);
        // Standard mode with a date reads back without one; the second and third patterns are
        // blank.
        var root = Load(XmlFile.GetBytes(new GeneralSettings(Mode.Standard, DateTime.Today), [], [" *.tmp", "   ", ""]));
        Assert.Null(XmlFile.ReadGeneralSettings(root).TrialBeginDate);
        // Patterns are trimmed, and blank ones dropped.
        Assert.Equal(["*.tmp"], XmlFile.ReadExclusions(root));
    }

    [Fact]
    public void BatchFileQuotesPathsAndEscapesMessages()
    {
        // The messages hold &, <, > and |, which the batch file must escape with ^. One
        // destination contains a space and ends with a backslash.
        var task = new SchedulerTask("夜間", null, true, "A&B <C>", true, "終了|完了", [new(@"C:\My Documents", @"D:\Backup Dir\"), new(@"C:\src", @"D:\dst")]);

        var bytes = CmdFile.GetBytes(task);

        // Paths with spaces are quoted, and a trailing backslash is doubled so that it does not
        // escape the closing quote under Windows argument parsing. Blank lines separate the parts,
        // and the final newline leaves an empty last entry.
        Assert.Equal(
            ["@echo off", "echo A^&B ^<C^>", "pause", "", "histcopy \"C:\\My Documents\" \"D:\\Backup Dir\\\\\"", @"histcopy C:\src D:\dst",
                "", "echo 終了^|完了", "pause", ""],
            Encoding.GetEncoding("shift_jis").GetString(bytes).Split(Environment.NewLine));
        // Without pause messages only the copies are written.
        Assert.Equal("@echo off" + Environment.NewLine + @"histcopy C:\a D:\b" + Environment.NewLine,
            Encoding.ASCII.GetString(CmdFile.GetBytes(new SchedulerTask("t", null, false, "x", false, "y", [new(@"C:\a", @"D:\b")]))));
    }

    [Fact]
    public void TaskDefinitionFollowsTheSchedule()
    {
        // A date with no time of day, so StartBoundary equals the base date plus the time offset.
        var today = new DateTime(2026, 12, 13);

        // 15分ごと, +10分: repeats all day.
        var definition = CreateDefinition(10002, today);
        Assert.Equal("会社", definition.RegistrationInfo.Author);
        Assert.Equal(TaskLogonType.InteractiveToken, definition.Principal.LogonType);
        Assert.True(definition.Settings.StartWhenAvailable);
        Assert.Equal(Path.Combine(_directory.FullName, "夜間.cmd"), Assert.IsType<ExecAction>(Assert.Single(definition.Actions)).Path);
        var daily = Assert.IsType<DailyTrigger>(Assert.Single(definition.Triggers));
        Assert.Equal((1, today.AddMinutes(10)), (daily.DaysInterval, daily.StartBoundary));
        Assert.Equal((TimeSpan.FromMinutes(15), TimeSpan.FromDays(1)), (daily.Repetition.Interval, daily.Repetition.Duration));

        // 週2回, 月曜日と木曜日, 02:30.
        var twice = Assert.IsType<WeeklyTrigger>(Assert.Single(CreateDefinition(90105, today).Triggers));
        Assert.Equal((DaysOfTheWeek.Monday | DaysOfTheWeek.Thursday, 1, today.AddMinutes(150)), (twice.DaysOfWeek, twice.WeeksInterval, twice.StartBoundary));

        // 毎月, 末日.
        var monthly = Assert.IsType<MonthlyTrigger>(Assert.Single(CreateDefinition(123100, today).Triggers));
        Assert.Equal([32], monthly.DaysOfMonth);
        Assert.Equal((MonthsOfTheYear.AllMonths, today), (monthly.MonthsOfYear, monthly.StartBoundary));
    }

    [Fact]
    public void EveryOtherWeekStartsOnTheDateItShows()
    {
        var interval = Interval.Array.Single(interval => interval.Id == 11);

        foreach (var date in interval.DateOffsets)
        {
            // For each biweekly date option, the start falls within the next 14 days. The weekday
            // flag is 1 shifted by the start's weekday, with Sunday as 0 giving 1, and the option
            // text begins with the start's M/d.
            var trigger = Assert.IsType<WeeklyTrigger>(Assert.Single(CreateDefinition(110000 + date.Id * 100, DateTime.Today).Triggers));
            Assert.Equal(2, trigger.WeeksInterval);
            Assert.Equal((DaysOfTheWeek)(1 << (int)trigger.StartBoundary.DayOfWeek), trigger.DaysOfWeek);
            Assert.StartsWith(trigger.StartBoundary.ToString("M/d（", CultureInfo.InvariantCulture), date.Text);
            Assert.InRange(trigger.StartBoundary, DateTime.Today, DateTime.Today.AddDays(13));
        }
    }

    [Fact]
    public void TaskDefinitionWithoutAValidScheduleHasNoTrigger()
    {
        // No trigger for a null id, for an unknown interval 99, or for 10500, whose date 5 does
        // not exist under interval 1.
        Assert.Empty(CreateDefinition(null, DateTime.Today).Triggers);
        Assert.Empty(CreateDefinition(990000, DateTime.Today).Triggers);
        Assert.Empty(CreateDefinition(10500, DateTime.Today).Triggers);
    }

    [Fact]
    public void LicenseFileIsShownButNotValidatedWithoutTheMakersKey()
    {
        // A complete license with every field, which Validate still refuses here.
        var fields = new XElement[]
        {
            new("Id", "L-1"), new("Name", "Standard"), new("Licensee", "山田"), new("Quantity", "3"),
            new("BeginDate", "2026-01-01"), new("EndDate", "2099-12-31"), new("Signature", Convert.ToBase64String(new byte[256])),
        };
        var fileName = Path.GetTempFileName();
        new XElement("License", fields).Save(fileName);

        // GetText joins the fields with \n and shows both dates as one period.
        Assert.Equal("ライセンスID: L-1\nライセンス名: Standard\n使用許諾者名: 山田\n数量: 3\n有効期間: 2026-01-01 ～ 2099-12-31", LicenseFile.GetText(fileName));
        Assert.False(LicenseFile.Validate(fileName));
        // Every field is read before the signature is checked; a missing field stops earlier.
        Assert.False(LicenseFile.Validate(fileName, out var beginDate, out _));
        Assert.Equal(new DateTime(2026, 1, 1), beginDate);
        // SkipLast drops Signature, so reading stops before the begin date is set and it keeps its
        // default.
        new XElement("License", fields.SkipLast(1)).Save(fileName);
        Assert.False(LicenseFile.Validate(fileName, out beginDate, out _));
        Assert.Equal(default, beginDate);
        File.Delete(fileName);
    }
}
