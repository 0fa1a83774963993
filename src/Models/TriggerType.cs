/*
 * Chooses which Task Scheduler trigger TaskItem builds for an interval.
 */
namespace HistcopySettings.Models;

internal enum TriggerType
{
    Daily,
    Weekly,
    Monthly,
}
