/*
 * Builds a Task Scheduler definition that runs a task's .cmd file, with a trigger decoded from its
 * numeric ScheduleId. The id packs three lookups: id / 10000 selects an entry in Interval.Array,
 * the next two digits a date offset and the last two a time offset. For example, 20305 gives
 * interval 2, date offset 3 and time offset 5. If ScheduleId is null or any lookup fails, the
 * definition gets no trigger but still carries the action.
 */
using Microsoft.Win32.TaskScheduler;
using HistcopySettings.Models;

namespace HistcopySettings.Files;

internal static class TaskItem
{
    #region 公開静的メソッド

    /// <summary>
    /// タスクを作る。
    /// </summary>
    /// <param name="service">タスクサービス</param>
    /// <param name="company">会社名</param>
    /// <param name="task">スケジューラタスク</param>
    /// <param name="today">今日</param>
    /// <param name="directory">ファイルパス</param>
    /// <returns>タスク定義</returns>
    public static TaskDefinition Create(TaskService service, string company, SchedulerTask task, DateTime today, DirectoryInfo directory)
    {
        var taskDefinition = service.NewTask();

        taskDefinition.RegistrationInfo.Author = company;
        taskDefinition.RegistrationInfo.Description = "Histcopy 定期バックアップタスク";
        // The task runs only in the session of the logged-on user.
        taskDefinition.Principal.LogonType = TaskLogonType.InteractiveToken;
        // A start missed while the machine was off or busy runs as soon as possible afterwards.
        taskDefinition.Settings.StartWhenAvailable = true;

        if (task.ScheduleId != null)
        {
            var intervalId = task.ScheduleId / 10000;

            if (Interval.Array.FirstOrDefault(x => x.Id == intervalId) is { } interval)
            {
                int? dateOffsetId = task.ScheduleId / 100 % 100, timeOffsetId = task.ScheduleId % 100;
                var dateOffset = interval.DateOffsets.FirstOrDefault(x => x.Id == dateOffsetId);
                var timeOffset = interval.TimeOffsets.FirstOrDefault(x => x.Id == timeOffsetId);

                if (dateOffset != null && timeOffset != null)
                {
                    // The time offset is a count of minutes added to today; for example, 540
                    // starts nine hours later.
                    var startBoundary = today.AddMinutes(timeOffset.Value);

                    if (interval.Type == TriggerType.Daily)
                    {
                        var trigger = new DailyTrigger(1) { StartBoundary = startBoundary };

                        // For daily intervals Value is in minutes. Below one day the trigger
                        // repeats every Value minutes throughout the day, so 60 runs hourly; 1440
                        // or more runs once a day.
                        if (interval.Value < 1440)
                        {
                            trigger.Repetition.Interval = TimeSpan.FromMinutes(interval.Value);
                            trigger.Repetition.Duration = TimeSpan.FromDays(1);
                        }

                        taskDefinition.Triggers.Add(trigger);
                    }
                    else if (interval.Type == TriggerType.Weekly)
                    {
                        // In DaysOfTheWeek, Sunday is bit 0 and Monday bit 1, so offset 1 selects
                        // Monday. With Value 0 a second day three days later is added: offset 1
                        // gives Monday and Thursday.
                        var days = (DaysOfTheWeek)(1 << (dateOffset.Value % 7));
                        short weeksInterval = 1;

                        if (interval.Value == 0)
                        {
                            days |= (DaysOfTheWeek)(1 << ((dateOffset.Value + 3) % 7));
                        }
                        else if (interval.Value == 2)
                        {
                            weeksInterval = 2;

                            // DateTime(1, 1, 7) is a Sunday, so this anchors a fixed fortnight
                            // cycle, and start is the number of days (1 to 14) until the next
                            // cycle begins. For example, if today is cycle day 3, start is 11, and
                            // date offset 5 adds (11 + 5) % 14 = 2 days, landing on cycle day 5.
                            // The parity of the weeks therefore does not depend on the day the
                            // task is created.
                            var start = 14 - (int)(today - new DateTime(1, 1, 7)).TotalDays % 14;

                            startBoundary = startBoundary.AddDays((start + dateOffset.Value) % 14);
                        }

                        taskDefinition.Triggers.Add(new WeeklyTrigger(days, weeksInterval) { StartBoundary = startBoundary });
                    }
                    else if (interval.Type == TriggerType.Monthly)
                    {
                        // The date offset is used as the day of the month, repeated in every
                        // month.
                        taskDefinition.Triggers.Add(new MonthlyTrigger(dateOffset.Value, MonthsOfTheYear.AllMonths) { StartBoundary = startBoundary });
                    }
                }
            }
        }

        // The action expects TaskName.cmd in the given directory; this method does not create that
        // file.
        taskDefinition.Actions.Add(new ExecAction(Path.Combine(directory.FullName, task.Name + ".cmd")));

        return taskDefinition;
    }

    #endregion
}
