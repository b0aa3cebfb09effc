/*
 * Writes leveled, timestamped log lines to a per-day file in a fixed folder under %PROGRAMDATA%.
 * SetLogLevel or UsingLogLevel sets the threshold. Each Log_ method forwards its level and the
 * caller's member, line and file to LogWrite, which filters, formats with GetDateTime and appends
 * one line. No file handle is kept between calls.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace LugExt.Ctrl
{
    public class LogCtrl
    {
        /// <summary>
        /// LogWrite filters by comparing these numeric values, so their order decides which
        /// messages pass.
        /// </summary>
        public enum LogType
        {
            Trace = 0,
            Debug = 1,
            Info = 2,
            Warnning = 3,
            Error = 4,
            Exception = 5,
            Critical = 6
        }

        /// <summary>
        /// Matching is case-insensitive through ToUpper; unrecognised text falls back to Info, and
        /// a null level throws before anything is set.
        /// </summary>
        public void SetLogLevel(string level)
        {
            switch (level.ToUpper())
            {
                case "TRACE": UsingLogLevel = LogType.Trace; break;
                case "DEBUG": UsingLogLevel = LogType.Debug; break;
                case "INFO": UsingLogLevel = LogType.Info; break;
                case "WARNNING": UsingLogLevel = LogType.Warnning; break;
                case "ERROR": UsingLogLevel = LogType.Error; break;
                case "EXCEPTION": UsingLogLevel = LogType.Exception; break;
                case "CRITICAL": UsingLogLevel = LogType.Critical; break;
                default: UsingLogLevel = LogType.Info; break;
            }
        }

        /// <summary>
        /// Until set, this holds the enum default 0, Trace, so every message passes.
        /// </summary>
        public LogType UsingLogLevel { get; set; }

        /// <summary>
        /// The Caller attributes make the compiler supply the calling member, line and source file,
        /// so callers pass only the message.
        /// </summary>
        public void Log_Trace(string logMsg, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string filePath = "")
        {
            LogWrite(LogType.Trace, logMsg, memberName, lineNumber, filePath);
        }

        public void Log_Debug(string logMsg, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string filePath = "")
        {
            LogWrite(LogType.Debug, logMsg, memberName, lineNumber, filePath);
        }

        public void Log_Info(string logMsg, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string filePath = "")
        {
            LogWrite(LogType.Info, logMsg, memberName, lineNumber, filePath);
        }

        public void Log_Warnning(string logMsg, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string filePath = "")
        {
            LogWrite(LogType.Warnning, logMsg, memberName, lineNumber, filePath);
        }

        public void Log_Error(string logMsg, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string filePath = "")
        {
            LogWrite(LogType.Error, logMsg, memberName, lineNumber, filePath);
        }

        public void Log_Exception(string logMsg, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string filePath = "")
        {
            LogWrite(LogType.Exception, logMsg, memberName, lineNumber, filePath);
        }

        public void Log_Critical(string logMsg, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string filePath = "")
        {
            LogWrite(LogType.Critical, logMsg, memberName, lineNumber, filePath);
        }

        public void LogWrite(LogType logType, string logMsg, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string filePath = "")
        {
            // Drops messages below the threshold: with Info (2), a Debug (1) call returns here
            // while Error (4) or Info itself continues.
            if (UsingLogLevel > logType)
            {
                return;
            }

            // The date in the file name starts a new file each day; the folder path is repeated in
            // both strings, so both must change together.
            string logDirectory = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%") + "\\Eldadex\\FilingBox SMB\\Logs";

            string logFilePath = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%") + "\\Eldadex\\FilingBox SMB\\Logs\\" + "LugExt" + DateTime.Today.ToString("yyyMMdd") + ".log";
            DirectoryInfo dir = new DirectoryInfo(logDirectory);
            FileInfo logFileInfo = new FileInfo(logFilePath);

            // Exceptions inside the try, such as an access error on the folder or file, are caught
            // and dropped, so a failed write does not reach the caller.
            try
            {
                if (!dir.Exists)
                    Directory.CreateDirectory(logDirectory);

                string logTypeName = logType.ToString();
                string newLogMsg = string.Empty;
                // At a Debug or Trace threshold, or for Exception messages, the full source path
                // is logged, otherwise only the file name; {1,-5} pads the level name to five
                // characters, so Info becomes "Info ".
                if (UsingLogLevel == LogType.Debug || UsingLogLevel == LogType.Trace || logType == LogType.Exception)
                {
                    newLogMsg = string.Format("[{0}] : <{1,-5}> {2} [{3}-{4}({5})]", GetDateTime(), logTypeName, logMsg, memberName, filePath, lineNumber);
                }
                else
                {
                    newLogMsg = string.Format("[{0}] : <{1,-5}> {2} [{3}-{4}({5})]", GetDateTime(), logTypeName, logMsg, memberName, Path.GetFileName(filePath), lineNumber);
                }
                // The StreamWriter constructor creates a missing file; an existing one is opened
                // for appending.
                if (!logFileInfo.Exists)
                {
                    using (StreamWriter log = new StreamWriter(logFilePath))
                    {
                        log.WriteLine(newLogMsg);
                        log.Close();
                    }
                }
                else
                {
                    using (StreamWriter log = File.AppendText(logFilePath))
                    {
                        log.WriteLine(newLogMsg);
                        log.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The default ToString follows the current culture and omits milliseconds, so they are
        /// appended as three digits: 7 ms gives ":007".
        /// </summary>
        public string GetDateTime()
        {
            DateTime currentDt = DateTime.Now;
            return currentDt.ToString() + ":" + currentDt.Millisecond.ToString("000");
        }
    }
}
