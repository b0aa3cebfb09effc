/*
 * String extensions: IsEmpty treats null and "" as empty, and SubstringEx takes an exclusive end
 * index, so "abcdef".SubstringEx(1, 4) gives "bcd".
 */
namespace SyleTia.cutie
{
    public static class StringExt
    {
        public static bool IsEmpty(this string str)
        {
            if (str == null)
            {
                return true;
            }
            return str == "";
        }

        public static string SubstringEx(this string str, int startIndex, int endIndex)
        {
            int length = endIndex - startIndex;
            return str.Substring(startIndex, length);
        }
    }
}
