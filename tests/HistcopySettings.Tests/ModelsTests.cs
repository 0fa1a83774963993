/*
 * Tests the model rules that MainWindow relies on: schedule text and one trigger for every
 * ScheduleId, operation text that follows edits, clones that compare equal but stay independent,
 * order-aware equality, and the accepted path forms.
 */
using HistcopySettings.Files;
using HistcopySettings.Miscellaneous;
using HistcopySettings.Models;
using Microsoft.Win32.TaskScheduler;
using Xunit;

namespace HistcopySettings.Tests;

public class ModelsTests
{
    [Fact]
    public void ScheduleTextFollowsScheduleId()
    {
        var task = new SchedulerTask();

        // ScheduleText is recomputed after each assignment; an unknown id such as 990000 gives
        // empty text.
        task.ScheduleId = 100105;
        Assert.Equal("毎週 月曜日 02:30", task.ScheduleText);
        task.ScheduleId = 90105;
        Assert.Equal("週2回 月曜日と木曜日 02:30", task.ScheduleText);
        task.ScheduleId = 80005;
        Assert.Equal("毎日 02:30", task.ScheduleText);
        task.ScheduleId = 990000;
        Assert.Equal("", task.ScheduleText);
        // The constructor path must give the same text as assigning the id later.
        Assert.Equal("毎月 末日 00:00", new SchedulerTask("t", 123100, false, "", false, "", []).ScheduleText);
    }

    [Fact]
    public void EveryScheduleIdHasATextAndATrigger()
    {
        foreach (var interval in Interval.Array)
            foreach (var date in interval.DateOffsets)
                foreach (var time in interval.TimeOffsets)
                {
                    // Covers every combination the lists offer; each text must begin with the
                    // interval text and a space, and each must give exactly one trigger.
                    var task = new SchedulerTask("t", interval.Id * 10000 + date.Id * 100 + time.Id, false, "", false, "", []);
                    Assert.StartsWith(interval.Text + " ", task.ScheduleText);
                    Assert.Single(TaskItem.Create(new TaskService(), "", task, DateTime.Today, new DirectoryInfo(".")).Triggers);
                }
    }

    [Fact]
    public void OperationTextFollowsOperations()
    {
        var first = new Operation(@"C:\a", @"D:\a");
        var task = new SchedulerTask("t", null, false, "", false, "", [first]);

        task.Operations.Add(new Operation(@"C:\b", @"D:\b"));
        first.Destination = @"E:\a";
        // The text follows both collection changes and property changes on an existing operation,
        // with lines joined by CRLF.
        Assert.Equal("C:\\a → E:\\a\r\nC:\\b → D:\\b", task.OperationText);
        task.Operations[1].Source = @"C:\c";
        task.Operations.RemoveAt(0);
        Assert.Equal(@"C:\c → D:\b", task.OperationText);
    }

    [Fact]
    public void CloneIsEqualAndIndependent()
    {
        var task = new SchedulerTask("t", 100105, true, "開始", true, "終了", [new(@"C:\a", @"D:\a")]);

        var clone = task.Clone();
        Assert.True(clone.Equals(task));
        // Changing the clone's operation must leave the original's text alone, so clones do not
        // share operations.
        clone.Operations[0].Source = @"C:\x";
        Assert.False(clone.Equals(task));
        Assert.Equal(@"C:\a → D:\a", task.OperationText);
        Assert.Equal(@"C:\x → D:\a", clone.OperationText);
    }

    [Fact]
    public void EqualsMindsTheOrderOfOperations()
    {
        Operation a = new(@"C:\a", @"D:\a"), b = new(@"C:\b", @"D:\b");
        var task = new SchedulerTask("t", null, false, "", false, "", [a, b]);

        // Operations are compared by value and in order: fresh copies are equal, while reversed or
        // shorter lists are not.
        Assert.True(task.Equals(new SchedulerTask("t", null, false, "", false, "", [a.Clone(), b.Clone()])));
        Assert.False(task.Equals(new SchedulerTask("t", null, false, "", false, "", [b, a])));
        Assert.False(task.Equals(new SchedulerTask("t", null, false, "", false, "", [a])));
        Assert.False(task.Equals(new SchedulerTask("u", null, false, "", false, "", [a, b])));
    }

    /// <summary>
    /// Accepts a rooted drive path or a UNC path with a share. Rejects a drive with no root, a
    /// relative path, a server with no share, an empty segment, wildcard characters, a leading
    /// space, a trailing dot and a reserved device name.
    /// </summary>
    [Theory]
    [InlineData(@"C:\", true)]
    [InlineData(@"c:\データ\backup\", true)]
    [InlineData(@"\\server\share\dir", true)]
    [InlineData(@"C:", false)]
    [InlineData(@"backup\dir", false)]
    [InlineData(@"\\server", false)]
    [InlineData(@"C:\a\\b", false)]
    [InlineData(@"C:\a?b", false)]
    [InlineData(@"C:\ a", false)]
    [InlineData(@"C:\dir.", false)]
    [InlineData(@"C:\NUL.txt", false)]
    public void PathValidationAcceptsDriveAndUncPaths(string path, bool isValid)
        => Assert.Equal(isValid, PathValidation.IsValid(path));
}
