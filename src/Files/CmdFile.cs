/*
 * Builds a Shift_JIS batch script from a SchedulerTask. It writes an optional echo-and-pause
 * prologue, then one histcopy line per operation in collection order, then an optional
 * echo-and-pause epilogue. Paths pass through ConvertFileName and messages through EscapeText.
 */
using HistcopySettings.Models;

namespace HistcopySettings.Files
{
    internal static class CmdFile
    {
        private static System.Text.Encoding? _shiftJisEncoding;

        public static byte[] GetBytes(SchedulerTask task)
        {
            // The code-page provider must be registered before Shift_JIS can be obtained, and the
            // encoding is then cached in the static field for later calls.
            if (_shiftJisEncoding == null)
            {
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                _shiftJisEncoding = System.Text.Encoding.GetEncoding("shift_jis");
            }

            using var ms = new MemoryStream();
            using var sw = new StreamWriter(ms, _shiftJisEncoding);

            sw.WriteLine("@echo off");

            if (task.IsBeginWait)
            {
                sw.WriteLine("echo " + EscapeText(task.BeginMessage));
                sw.WriteLine("pause");
                sw.WriteLine();
            }

            foreach (var operation in task.Operations)
                sw.WriteLine("histcopy " + ConvertFileName(operation.Source) + " " + ConvertFileName(operation.Destination));

            if (task.IsEndWait)
            {
                sw.WriteLine();
                sw.WriteLine("echo " + EscapeText(task.EndMessage));
                sw.WriteLine("pause");
            }
            // The writer buffers its output, so it must be flushed before ToArray or the last
            // lines would be missing from the bytes.
            sw.Flush();
            return ms.ToArray();
        }

        private static string ConvertFileName(string fileName)
        {
            if (fileName.IndexOfAny([' ', '&', '|', '<', '>', '^']) < 0)
                return fileName;
            // A trailing backslash is doubled, so C:\My Dir\ becomes "C:\My Dir\\" and the closing
            // quote is not taken as an escaped quote when the command line is split into
            // arguments.
            if (fileName.EndsWith('\\'))
                return "\"" + fileName + "\\\"";
            return "\"" + fileName + "\"";
        }

        private static string EscapeText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var sb = new System.Text.StringBuilder(text.Length);
            foreach (var c in text)
            {
                // A caret before each cmd metacharacter makes echo print it literally, so A&B is
                // written as A^&B.
                if (c == '^' || c == '&' || c == '|' || c == '<' || c == '>')
                    sb.Append('^');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
