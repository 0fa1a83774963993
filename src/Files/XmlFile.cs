/*
 * Converts settings between an XML tree and model objects. The three readers take the root element
 * and pull General settings, Task entries with their Operation children, and Exclusion patterns
 * from attributes. GetBytes writes the reverse into a Settings document and returns its serialized
 * bytes. Missing attributes read as empty strings, false or null, while malformed values throw
 * from the Parse calls. The writer sorts tasks by name and sorts exclusions after trimming them
 * and dropping blank ones, so reading and then writing can reorder entries.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using HistcopySettings.Models;

namespace HistcopySettings.Files;

internal static class XmlFile
{
    #region 公開静的メソッド

    public static GeneralSettings ReadGeneralSettings(XElement root)
    {
        // A missing General element gives default settings. If General is present, it must carry a
        // valid Mode, since the empty string returned for a missing attribute makes Enum.Parse
        // throw.
        return (root.Element("General") is { } element)
            ? new GeneralSettings(Enum.Parse<Mode>(GetString(element, "Mode")), GetNullableDateTime(element, "TrialBeginDate"))
            : new GeneralSettings();
    }

    /// <summary>
    /// This is a lazy iterator, so parse errors surface while the result is enumerated, not when
    /// this method is called.
    /// </summary>
    public static IEnumerable<SchedulerTask> ReadTasks(XElement root)
    {
        foreach (var element in root.Elements("Tasks").Elements("Task"))
        {
            var name = GetString(element, "Name");
            var scheduleId = GetNullableInt(element, "ScheduleId");
            var isBeginWait = GetBool(element, "IsBeginWait");
            var beginMessage = GetString(element, "BeginMessage");
            var isEndWait = GetBool(element, "IsEndWait");
            var endMessage = GetString(element, "EndMessage");
            var operations = new ObservableCollection<Operation>();

            if (element.Element("Operations") is { } operationsElement)
            {
                foreach (var operationElement in operationsElement.Elements())
                {
                    // Children with any other name are skipped.
                    if (operationElement.Name == "Operation")
                    {
                        var source = GetString(operationElement, "Source");
                        var destination = GetString(operationElement, "Destination");

                        operations.Add(new Operation(source, destination));
                    }
                }
            }

            yield return new SchedulerTask(name, scheduleId, isBeginWait, beginMessage, isEndWait, endMessage, operations);
        }
    }

    public static IEnumerable<string> ReadExclusions(XElement root)
    {
        foreach (var element in root.Elements("Exclusions").Elements("Exclusion"))
        {
            // A missing Pattern yields an empty string, which GetBytes later drops.
            yield return GetString(element, "Pattern");
        }
    }

    public static byte[] GetBytes(GeneralSettings generalSettings, IEnumerable<SchedulerTask> tasks, IEnumerable<string> exclusions)
    {
        var generalElement = new XElement("General");

        generalElement.Add(new XAttribute("Mode", generalSettings.Mode.ToString()));

        // TrialBeginDate is written only in Trial mode and is lost for the other modes.
        if (generalSettings.Mode == Mode.Trial && generalSettings.TrialBeginDate is { } dateTime)
        {
            // Formatted with the current culture, which matches the culture DateTime.Parse uses
            // when reading it back.
            generalElement.Add(new XAttribute("TrialBeginDate", dateTime.ToString()));
        }

        var tasksElement = new XElement("Tasks");

        foreach (var task in tasks.OrderBy(task => task.Name))
        {
            var taskElement = new XElement("Task");

            taskElement.Add(new XAttribute("Name", task.Name));

            // A null ScheduleId is omitted, and GetNullableInt maps an absent attribute back to
            // null.
            if (task.ScheduleId is int value)
            {
                taskElement.Add(new XAttribute("ScheduleId", value));
            }

            // XAttribute writes booleans as lowercase true or false, which bool.Parse in GetBool
            // accepts.
            taskElement.Add(new XAttribute("IsBeginWait", task.IsBeginWait));
            taskElement.Add(new XAttribute("BeginMessage", task.BeginMessage));
            taskElement.Add(new XAttribute("IsEndWait", task.IsEndWait));
            taskElement.Add(new XAttribute("EndMessage", task.EndMessage));

            var operationsElement = new XElement("Operations");

            foreach (var operation in task.Operations)
            {
                var operationElement = new XElement("Operation");

                operationElement.Add(new XAttribute("Source", operation.Source));
                operationElement.Add(new XAttribute("Destination", operation.Destination));
                operationsElement.Add(operationElement);
            }

            taskElement.Add(operationsElement);
            tasksElement.Add(taskElement);
        }

        var exclusionsElement = new XElement("Exclusions");

        // Duplicate patterns are not removed; they stay next to each other after sorting.
        foreach (var pattern in exclusions.Select(exclusion => exclusion.Trim()).Where(trimmed => trimmed.Length > 0).OrderBy(trimmed => trimmed))
        {
            var exclusionElement = new XElement("Exclusion");

            exclusionElement.Add(new XAttribute("Pattern", pattern));
            exclusionsElement.Add(exclusionElement);
        }

        var document = new XDocument(new XElement("Settings", new XAttribute("Version", "1.0"), generalElement, tasksElement, exclusionsElement));
        using var stream = new MemoryStream();

        document.Save(stream);

        return stream.ToArray();
    }

    #endregion

    #region プライベート静的メソッド

    private static string GetString(XElement element, string name)
    {
        return (element.Attribute(name) is { } attribute) ? attribute.Value : "";
    }

    private static int? GetNullableInt(XElement element, string name)
    {
        // An absent or empty attribute gives null, and non-numeric text throws FormatException.
        return (element.Attribute(name) is { Value.Length: > 0 } attribute) ? int.Parse(attribute.Value) : null;
    }

    private static bool GetBool(XElement element, string name)
    {
        // An absent attribute gives false, and any text other than true or false throws.
        return element.Attribute(name) is { } attribute && bool.Parse(attribute.Value);
    }

    private static DateTime? GetNullableDateTime(XElement element, string name)
    {
        // Unlike GetNullableInt, an empty attribute is not treated as null here; DateTime.Parse
        // throws on it.
        return (element.Attribute(name) is { } attribute) ? DateTime.Parse(attribute.Value) : null;
    }

    #endregion
}
