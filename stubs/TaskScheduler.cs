// Stand-in for the TaskScheduler package (namespace Microsoft.Win32.TaskScheduler), which drives
// the Windows Task Scheduler service and cannot run on Linux. The tests compile it in place of the
// package. It holds only what Files/TaskItem.cs calls and keeps what it is given under the
// package's names, so a test reads a task definition back. Nothing is registered anywhere.
namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService
    {
        public TaskDefinition NewTask() => new();
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new();
        public TaskPrincipal Principal { get; } = new();
        public TaskSettings Settings { get; } = new();
        public List<Trigger> Triggers { get; } = [];
        public List<Action> Actions { get; } = [];
    }

    public class RegistrationInfo
    {
        public string? Author { get; set; }
        public string? Description { get; set; }
    }

    public class TaskPrincipal
    {
        public TaskLogonType LogonType { get; set; }
    }

    public class TaskSettings
    {
        public bool StartWhenAvailable { get; set; }
    }

    public enum TaskLogonType
    {
        None,
        InteractiveToken,
    }

    [Flags]
    public enum DaysOfTheWeek : short
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
    }

    [Flags]
    public enum MonthsOfTheYear : short
    {
        AllMonths = 0xfff,
    }

    public class RepetitionPattern
    {
        public TimeSpan Interval { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public abstract class Trigger
    {
        public DateTime StartBoundary { get; set; }
        public RepetitionPattern Repetition { get; } = new();
    }

    public class DailyTrigger(short daysInterval) : Trigger
    {
        public short DaysInterval { get; } = daysInterval;
    }

    public class WeeklyTrigger(DaysOfTheWeek daysOfWeek, short weeksInterval) : Trigger
    {
        public DaysOfTheWeek DaysOfWeek { get; } = daysOfWeek;
        public short WeeksInterval { get; } = weeksInterval;
    }

    public class MonthlyTrigger(int dayOfMonth, MonthsOfTheYear monthsOfYear) : Trigger
    {
        public int[] DaysOfMonth { get; } = [dayOfMonth];
        public MonthsOfTheYear MonthsOfYear { get; } = monthsOfYear;
    }

    public abstract class Action
    {
    }

    public class ExecAction(string path) : Action
    {
        public string Path { get; } = path;
    }
}
