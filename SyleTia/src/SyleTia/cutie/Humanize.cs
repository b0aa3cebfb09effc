/*
 * Formats a byte count with 1024-based units, using two decimals for KB and above.
 */
using GartaNo.Util;

namespace SyleTia.cutie
{
    class Humanize
    {
        public static string Size(long size)
        {
            float fileSize = (float)size;
            // The thresholds are 1024, 1024² and 1024³, e.g. 1536 gives "1.50 KB" and 1048576
            // gives "1.00 MB".
            if (fileSize < 1024.0f)
            {
                return string.Format("{0:#,##0} bytes", fileSize);
            }
            else if (fileSize < 1048576.0f)
            {
                return string.Format("{0:#,##0.00} KB", (double)fileSize / 1024.0);
            }
            else if (fileSize < 1073741824.0f)
            {
                return string.Format("{0:#,##0.00} MB", (double)fileSize / 1024.0 / 1024.0);
            }
            else
            {
                return string.Format("{0:#,##0.00} GB", (double)fileSize / 1024.0 / 1024.0 / 1024.0);
            }
        }
    }
}
