/*
 * Adds string extension helpers for empty checks and index-range substrings.
 */
namespace SyleTia.cutie
{
    public static class StringExt
    {
        public static bool IsEmpty(this string str)
        {
            if (str == null)
                return true;

            // A whitespace-only string such as " " does not count as empty.
            return str == "";
        }

        public static string SubstringEx(this string str, int startIndex, int endIndex)
        {
            // endIndex is exclusive: "abcdef".SubstringEx(1, 4) gives "bcd".
            int length = endIndex - startIndex;
            return str.Substring(startIndex, length);
        }
    }
}
