/*
 * String helpers for names: MaxLength cuts a string to a length, and FolderNameBuilder replaces
 * each character invalid in a file name or path with '-' and trims dashes and spaces from both
 * ends.
 */
namespace GALREVAN.MigrationBase.Common
{
    public static class MigrationUtils
    {
        /// <summary>
        /// Null or empty input gives an empty string, never null; "abcdef" with length 4 gives
        /// "abcd".
        /// </summary>
        public static string MaxLength(this string value, int length)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value ?? string.Empty;
            }

            if (value.Length <= length)
            {
                return value;
            }

            return value.Substring(0, length);
        }

        public static string FolderNameBuilder(string str)
        {
            var invalid = System.IO.Path.GetInvalidFileNameChars().Union(System.IO.Path.GetInvalidPathChars());
            foreach (var c in invalid)
            {
                str = str.Replace(c, '-');
            }
            return str.Trim('-').Trim();
        }
    }
}
