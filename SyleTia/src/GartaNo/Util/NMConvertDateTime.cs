/*
 * Formats the current time or a given DateTime into fixed text layouts, and parses text back into
 * a DateTime. If formatting throws, the formatting methods return an empty string and report the
 * exception through GartaNoCommon.Fire_LogEvent at Exception level. ToDateTime instead reports
 * failure through its bool result.
 */
using System;
namespace GartaNo.Util {
    public static class NMConvertDateTime {
        public static string NowToString() {
            string ret = string.Empty;
            try {
                ret = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            } catch(Exception ex) {
                ret = string.Empty;
                string msg = ex.ToString();
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, msg);
            }
            return ret;
        }
        public static string NowMillisecondToString() {
            string ret = string.Empty;
            try {
                // The .fff part adds three-digit milliseconds after a dot; this is the stamp NMLog
                // puts on each log line.
                ret = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            } catch(Exception ex) {
                ret = string.Empty;
                string msg = ex.ToString();
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, msg);
            }
            return ret;
        }

        public static string NowToFileString() {
            string ret = string.Empty;
            try {
                // Drops the colons and joins date and time with an underscore, so the text can go
                // into a file name.
                ret = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            } catch(Exception ex) {
                ret = string.Empty;
                string msg = ex.ToString();
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, msg);
            }
            return ret;
        }
        public static string ToString(DateTime dateTime) {
            string ret = string.Empty;

            try {
                ret = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            } catch(Exception ex) {
                ret = string.Empty;
                string msg = ex.ToString();
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, msg);
            }
            return ret;
        }

        public static bool ToDateTime(string strDateTime, out DateTime outDate) {
            bool ret = true;
            // outDate is preset to the current time, so a failed parse hands back now rather than
            // a default value, alongside false.
            outDate = DateTime.Now;
            try {
                // Parsing follows the current culture's rules and throws on null or unrecognised
                // text, which turns into a false result.
                outDate = DateTime.Parse(strDateTime);
            } catch(Exception ex) {
                ret = false;
                string msg = ex.ToString();
            }
            return ret;
        }
    }




}
