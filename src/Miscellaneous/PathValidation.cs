/*
 * Checks whether a string is a drive path such as C:\dir\file or a UNC path such as
 * \\server\share\file. It matches the prefix with a regex, splits the rest on backslashes, and
 * tests each segment against the invalid-character and reserved-name patterns.
 */
using System.Text.RegularExpressions;

namespace HistcopySettings.Miscellaneous
{
    internal static partial class PathValidation
    {
        public static bool IsValid(string path)
        {
            var match = DrivePathName.Match(path);
            var offset = 0;
            if (!match.Success)
            {
                match = UncPathName.Match(path);
                // For UNC paths the server and share are segments too, so offset sets the minimum
                // segment count to two.
                offset = 2;
            }
            if (!match.Success)
                return false;
            var fileName = match.Groups[1].Value;
            // A bare drive root such as C:\ is valid.
            if (fileName.Length == 0 && offset == 0)
                return true;

            var names = fileName.Split('\\');
            if (names.Length < offset)
                return false;
            for (var i = 0; i < names.Length; i++)
            {
                var name = names[i];
                // && binds tighter than ||, so an empty segment fails only when it is not the last
                // one: C:\a\ passes, while C:\a\\b fails.
                if (i < names.Length - 1 && name.Length == 0 || InvalidFileNameChars.IsMatch(name) || ReservedFileName.IsMatch(name))
                    return false;
            }
            return true;
        }

        public static readonly Regex DrivePathName = DrivePathNameRegex();
        public static readonly Regex UncPathName = UncPathNameRegex();
        public static readonly Regex InvalidFileNameChars = InvalidFileNameCharsRegex();
        public static readonly Regex ReservedFileName = ReservedFileNameRegex();

        [GeneratedRegex(@"^[A-Z]:\\(.*)", RegexOptions.IgnoreCase, "ja-JP")]
        private static partial Regex DrivePathNameRegex();

        [GeneratedRegex(@"^\\\\(.+?\\.+)", RegexOptions.IgnoreCase, "ja-JP")]
        private static partial Regex UncPathNameRegex();

        /// <summary>
        /// Rejects control characters, the punctuation Windows forbids in names, leading
        /// whitespace, and trailing spaces or dots.
        /// </summary>
        [GeneratedRegex(@"[\x00-\x1f<>:""/\\|?*]|^\s+|[ .]+$", RegexOptions.IgnoreCase, "ja-JP")]
        private static partial Regex InvalidFileNameCharsRegex();

        /// <summary>
        /// Matches device names alone or followed by an extension, so NUL and nul.txt are both
        /// rejected.
        /// </summary>
        [GeneratedRegex(@"^(CON|PRN|AUX|NUL|COM[0-9]|LPT[0-9]|CLOCK\$)(\.|$)", RegexOptions.IgnoreCase, "ja-JP")]
        private static partial Regex ReservedFileNameRegex();
    }
}
