/*
 * Writes levelled, timestamped log lines to a daily file through System.Diagnostics.Trace, and
 * carries log entries as event data. Init must run first: it sets the threshold from a level
 * string, replaces every Trace listener with one file listener for a name_yyyyMMdd.log file, and
 * writes a start banner. The level wrappers pass their caller's member, line and file on to Log,
 * which drops entries below the threshold and picks the line layout from the configured level.
 * Quit and LogEnd delete old files with the same name prefix and write an end banner. All state is
 * static and shared within the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace GartaNo.Util {
    /// <summary>
    /// Log filters on this numeric order: an entry passes when its value is at least the configured
    /// level's. A Trace (-1) threshold therefore lets everything through, while an Exception (5)
    /// threshold passes only Exception entries. Notused is checked separately and switches logging
    /// off.
    /// </summary>
    public enum LogLevel {
        Notused = -2,
        /// <summary>
        /// 취소하기 예외 처리 시에 사용
        /// </summary>
        Trace = -1,
        /// <summary>
        /// 개발시 -> 처리시간 체크 등 Record
        /// </summary>
        Debug = 0,
        /// <summary>
        /// Client에서 주로 사용
        /// </summary>
        Info = 1,
        /// <summary>
        /// 동시 호출에 의한 일시적인 Error 또는 미비한 Error 등 종합적으로 판단해서 조치해야 하는 상황 진행은 계속해서 가능 ex) Lock에 의한 동시호출 문제 해결?
        /// </summary>
        Warn = 2,
        /// <summary>
        /// Catch or Exception이 발생하는 오류 상황 ex) Catch
        /// </summary>
        Err = 3,
        /// <summary>
        /// 프로그램이 중단되는 치명적 오류 상황 ex) 연결실패 등
        /// </summary>
        Critical = 4,
        /// <summary>
        /// DLL 문제
        /// </summary>
        Exception = 5,
    }




    /// <summary>
    /// Handler signature for log events that carry an NMLogEventArgs.
    /// </summary>
    public delegate void NMLogEventHandler(object sender, NMLogEventArgs arg);

    /// <summary>
    /// Log entry held as data: level, text, an optional payload and event type, and the caller
    /// location stored as strings.
    /// </summary>
    public class NMLogEventModel : Model.NMModelBase {
        public DateTime Time { get; private set; }
        public string LogText { get; private set; }

        /// <summary>
        /// Formatted from the clock each time it is read, independent of Time, so two reads can
        /// differ.
        /// </summary>
        public string LogTime {
            get {
                return NMConvertDateTime.NowMillisecondToString();
            }
        }
        public enum LogEventType {
            None,
        }
        public LogEventType EventType { get; private set; }
        public object Data { get; private set; }
        public LogLevel Level { get; private set; }
        public string Caller_MemberName { get; set; }
        public string Caller_LineNumber { get; set; }
        public string Caller_FilePath { get; set; }

        #region Constructor
        /// <summary>
        /// Gives every field an empty or Notused default. The other constructors chain here first
        /// and then overwrite what they are given.
        /// </summary>
        public NMLogEventModel() {
            Time = DateTime.Now;
            LogText = string.Empty;
            Level = LogLevel.Notused;
            Data = null;
            Level = LogLevel.Notused;
            Caller_MemberName = string.Empty;
            Caller_LineNumber = string.Empty;
            Caller_FilePath = string.Empty;
        }
        public NMLogEventModel(LogLevel logLevel) : this() {
            Level = logLevel;
        }
        public NMLogEventModel(LogLevel logLevel, string log)
            : this() {
            Level = logLevel;
            LogText = log;
            Data = null;
            EventType = NMLogEventModel.LogEventType.None;
        }
        /// <summary>
        /// When the caller omits memberName, lineNumber and filePath, the caller attributes let the
        /// compiler fill them with the call site. The line number is kept as text.
        /// </summary>
        public NMLogEventModel(LogLevel logLevel, string log,
            object data = null,
            NMLogEventModel.LogEventType type = LogEventType.None,
            [CallerMemberName]string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath]string filePath = "")
            : this() {
            Level = logLevel;
            LogText = log;
            Data = data;
            EventType = type;
            try {
                Caller_MemberName = memberName;
                Caller_LineNumber = lineNumber.ToString();
                Caller_FilePath = filePath;
            } catch(Exception ex) {
                string msg = ex.ToString();
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, msg);
            }
        }
        #endregion
    }
    public class NMLogEventArgs : EventArgs {
        public NMLogEventModel LogData { get; set; }

        public NMLogEventArgs(NMLogEventModel obj) {
            LogData = obj;
        }
        public NMLogEventArgs(LogLevel logLevel, string log,
            object data = null,
            NMLogEventModel.LogEventType type = NMLogEventModel.LogEventType.None,
            [CallerMemberName]string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath]string filePath = "") {
            // Passing the caller values on explicitly makes the model record the code that built
            // these args rather than this constructor.
            LogData = new NMLogEventModel(logLevel, log, data, type, memberName, lineNumber, filePath);
        }
    }

    public static class NMLog {
        public static bool IsInit { get; private set; }

        private static DateTime LogCreateTime { get; set; }
        static string CompanyName { get; set; }
        static string ProductName { get; set; }
        static string SubModule { get; set; }
        /// <summary>
        /// The non-blank company, product and submodule parts joined by underscores. It is the
        /// prefix of the log file name and of the cleanup pattern.
        /// </summary>
        static string LogFileTitle { get; set; }

        static string LogFileName { get; set; }
        /// <summary>
        /// Number of days Quit's cleanup keeps. Init overwrites it; the value is 7 until then.
        /// </summary>
        static int Log_Storage_Period { get; set; }

        static string LogPath { get; set; }
        /// <summary>
        /// LogPath plus LogFileName, with a backslash inserted only when LogPath does not already
        /// end in one.
        /// </summary>
        static string LogFileFullPath { get; set; }
        static EventLog LogEvent { get; set; }
        static TextWriterTraceListener ConsolListeners { get; set; }
        static TextWriterTraceListener FileListeners { get; set; }
        static EventLogTraceListener EventListeners { get; set; }
        static string LogTitle { get; set; }

        static bool IsEventLog { get; set; }
        /// <summary>
        /// Threshold used by Log; Notused turns every Log call into a no-op. The property shares
        /// its name with the enum type, and C# resolves LogLevel.X in this class to the enum
        /// constant.
        /// </summary>
        static LogLevel LogLevel { get; set; }

        #region 생성자
        /// <summary>
        /// Gives the name parts non-null empty values and a 7-day retention, so the Trim calls work
        /// before Init sets them.
        /// </summary>
        static NMLog() {
            CompanyName = "";
            ProductName = "";
            SubModule = "";
            LogFileTitle = "";
            LogFileName = "";
            Log_Storage_Period = 7;

            SubModule = "";
            LogCreateTime = DateTime.Now;
        }
        #endregion
        #region Quit() : 로그 종료 함수 입니다.

        /// <summary>
        /// 로그 종료 처리
        /// </summary>
        public static void Quit() {
            // Deletes expired files first, then writes the end banner through Info. The banner
            // appears only when the threshold is Trace, Debug or Info.
            ClearLogFiles(Log_Storage_Period);
            Info($"--------------------- LOG END - {LogTitle} --------------------- ");
        }
        #endregion
        #region SetLogLevel_DEBUG() : 상세한 정보를 기록하기 위한 Log Level 로 Setting 합니다.
        /// <summary>
        /// AppConfig Setting에 Debug Level을 입력하여 초기화 합니다.
        /// </summary>
        /// <param name="isUsingLog"></param>
        /// <param name="level"></param>
        public static void SetLogLevel(bool isUsingLog, string level) {

            // Matching is case-insensitive through ToUpper. Only TRACE, DEBUG, INFO, WARNNING,
            // ERROR, EXCEPTION and CRITICAL are accepted, exactly as spelled. Any other word, or
            // isUsingLog false, leaves logging off. level must be non-null when isUsingLog is
            // true.
            if(!isUsingLog) {
                LogLevel = LogLevel.Notused;
            } else {
                switch(level.ToUpper()) {
                case "TRACE":
                    LogLevel = LogLevel.Trace;
                    break;
                case "DEBUG":
                    LogLevel = LogLevel.Debug;
                    break;
                case "INFO":
                    LogLevel = LogLevel.Info;
                    break;
                case "WARNNING":
                    LogLevel = LogLevel.Warn;
                    break;
                case "ERROR":
                    LogLevel = LogLevel.Err;
                    break;
                case "EXCEPTION":
                    LogLevel = LogLevel.Exception;
                    break;
                case "CRITICAL":
                    LogLevel = LogLevel.Critical;
                    break;
                default:
                    LogLevel = LogLevel.Notused;
                    break;
                }
            }
        }
        #endregion
        #region Init() : 로그 초기화
        /// <summary>
        /// 로그 처리를 위한 초기화
        /// </summary>
        /// <param name="filePath">로그 파일을 생성할 경로 설정</param>
        /// <param name="level">로그데이터 중에서 출력하려는 레벨을 설정</param>
        /// <returns>초기화 성공 여부를 반환</returns>
        public static bool Init(string companyName = "Eldadex", string productName = "", string subModule = "",
            string filePath = @"c:\Log", string level = @"info", int log_Storage_Period = 7) {
            bool ret = false;
            try {
                Log_Storage_Period = log_Storage_Period;
                // A null or blank level passes false, which turns logging off without ToUpper ever
                // running on it.
                SetLogLevel(!string.IsNullOrWhiteSpace(level), level);

                // 모든 리스너 해제
                Trace.Listeners.Clear();

                // Closing the listeners left by an earlier Init releases their file, so Init can
                // be called again to switch to another folder or name.
                if(ConsolListeners != null) {
                    ConsolListeners.Close();
                    ConsolListeners.Dispose();
                    ConsolListeners = null;
                }
                if(FileListeners != null) {
                    FileListeners.Close();
                    FileListeners.Dispose();
                    FileListeners = null;
                }
                if(EventListeners != null) {
                    EventListeners.Close();
                    EventListeners.Dispose();
                    EventListeners = null;
                }
                CompanyName = companyName;
                ProductName = productName;
                SubModule = subModule;

                StringBuilder sb = new StringBuilder();
                // Joins the non-blank parts with underscores. For example, company X, an empty
                // product and submodule Y give X_Y, and three blank parts give an empty title. A
                // null part throws at Trim, and the outer catch then makes Init return false.
                if(!string.IsNullOrWhiteSpace(CompanyName.Trim())) {
                    sb.Append(CompanyName);
                }
                if(!string.IsNullOrWhiteSpace(ProductName.Trim())) {
                    if(sb.Length > 0) sb.Append("_");
                    sb.Append(ProductName);
                }
                if(!string.IsNullOrWhiteSpace(SubModule.Trim())) {
                    if(sb.Length > 0) sb.Append("_");
                    sb.Append(SubModule);
                }
                LogFileTitle = $"{sb.ToString()}";
                LogTitle = LogFileTitle;
                LogCreateTime = DateTime.Now;
                // The name carries the date of Init, so title X_Y gives X_Y_yyyyMMdd.log. Lines
                // written after midnight still go to the file opened at Init.
                LogFileName = $"{LogFileTitle}_{LogCreateTime.Year:D4}{LogCreateTime.Month:D2}{LogCreateTime.Day:D2}.log";
                LogPath = filePath;
                if(LogPath.EndsWith(@"\"))
                    LogFileFullPath = $"{LogPath}{LogFileName}";
                else
                    LogFileFullPath = $@"{LogPath}\{LogFileName}";

                // Creates the folder, including any missing parents, before the file is opened.
                if(!Directory.Exists(LogPath))
                    Directory.CreateDirectory(LogPath);
                try {
                    // An existing file for the same title and day is appended to rather than
                    // overwritten.
                    if(File.Exists(LogFileFullPath))
                        FileListeners = new TextWriterTraceListener(File.AppendText(LogFileFullPath));
                    else
                        FileListeners = new TextWriterTraceListener(File.CreateText(LogFileFullPath));

                    Trace.Listeners.Add(FileListeners);
                    ret = true;
                } catch(Exception ex) {
                    // If the file cannot be opened, IsInit ends false, but the rest of Init still
                    // runs.
                    ret = false;
                    Exception($"{ex.ToString()}");
                }
                // 출력 버퍼를 처리 후 바로 flush 합니다.
                Trace.AutoFlush = true;

                // Because AutoFlush was set just above, each line reaches the file at once. This
                // blank line is written whatever the level.
                Trace.WriteLine("");

                // 로그 시작 처리 -------------------------------------------------------
                if(LogLevel != LogLevel.Notused) {
                    // Blank lines separate this run from earlier ones in an appended file. The
                    // banner itself goes through Log and is filtered at Info like any other entry.
                    Trace.WriteLine("");
                    Trace.WriteLine("");
                    Trace.WriteLine("");
                    Trace.WriteLine("");
                    Trace.Flush();
                    Log(LogLevel.Info, $"--------------------- LOG START - {LogTitle} --------------------- ");
                }
            } catch(Exception) {
                ret = false;
            } finally {
            }
            // IsInit reflects only the outcome of the most recent Init.
            IsInit = ret;
            return IsInit;
        }
        #endregion

        #region LogEnd() : 로그 처리를 종료하는 기능입니다.
        /// <summary>
        ///  로그 처리 종료 
        /// </summary>
        public static void LogEnd() {
            // Runs the cleanup and the end banner, then adds blank lines. Trace.WriteLine ignores
            // the threshold, so these are written even when logging is off.
            Quit();

            Trace.WriteLine("");
            Trace.WriteLine("");
            Trace.WriteLine("");
            Trace.WriteLine("");
            Trace.Flush();
        }
        #endregion

        #region ClearLog()
        /// <summary>
        /// 로그 파일 드라이드 공간 정리
        /// 
        /// </summary>
        /// <param name="logExpireDay"></param>
        public static void ClearLogFiles(int logExpireDay = 7) {
            // Rebuilds the same prefix as Init from the stored parts. LogPath must already have
            // been set by Init for the GetFiles call below.
            StringBuilder sb = new StringBuilder();
            if(!string.IsNullOrWhiteSpace(CompanyName.Trim())) {
                sb.Append(CompanyName);
            }
            if(!string.IsNullOrWhiteSpace(ProductName.Trim())) {
                if(sb.Length > 0) sb.Append("_");
                sb.Append(ProductName);
            }
            if(!string.IsNullOrWhiteSpace(SubModule.Trim())) {
                if(sb.Length > 0) sb.Append("_");
                sb.Append(SubModule);
            }

            string fileNamePattern = $"{sb.ToString()}*.log";
            // The cutoff is LogCreateTime moved back logExpireDay days, keeping its time of day.
            // For example, with 7 and a start on day D at 09:00, the cutoff is day D−7 at 09:00.
            int dateMinus = logExpireDay * -1;
            DateTime detectDate = LogCreateTime.AddDays(dateMinus);
            // Expected name of the cutoff day's file. Because yyyyMMdd is zero-padded, names with
            // the same title sort in date order.
            string maxFile = $"{LogFileTitle}_{detectDate.Year:D4}{detectDate.Month:D2}{detectDate.Day:D2}.log";
            // Scans only the log folder itself; the pattern matches any .log file whose name
            // starts with the prefix.
            string[] files = Directory.GetFiles(LogPath, fileNamePattern, SearchOption.TopDirectoryOnly);
            foreach(string file in files) {
                // A file whose creation time cannot be read, or that cannot be deleted, is skipped
                // and the loop continues.
                try {
                    DateTime aDate = File.GetCreationTime(file);
                    // Either of two checks deletes a file: it was created at or before the cutoff,
                    // or it is newer but its name sorts before maxFile. With a cutoff of D−7, a
                    // newer file named for D−8 is therefore still removed, while the one named for
                    // D−7 survives the name check.
                    if(aDate <= detectDate) {
                        File.Delete(file);
                    } else {
                        if(string.Compare(Path.GetFileName(file), maxFile, StringComparison.OrdinalIgnoreCase) < 0) {
                            File.Delete(file);
                        }
                    }
                } catch(Exception) { }
            }
        }

        #endregion

        #region API : Trace, Debug, Info, Warrning, Error, Fetal
        public static void Trace2(string logMsg, [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "") {
            // Each wrapper fixes a level and passes its own caller attributes on, so the log shows
            // the application's call site rather than the wrapper.
            Log(LogLevel.Trace, logMsg, memberName, lineNumber, filePath);
        }
        public static void Debug(string logMsg, [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "") {
            Log(LogLevel.Debug, logMsg, memberName, lineNumber, filePath);
        }
        public static void Info(string logMsg, [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "") {
            Log(LogLevel.Info, logMsg, memberName, lineNumber, filePath);
        }
        public static void Warrning(string logMsg, [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "") {
            Log(LogLevel.Warn, logMsg, memberName, lineNumber, filePath);
        }
        public static void Error(string logMsg, [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "") {
            Log(LogLevel.Err, logMsg, memberName, lineNumber, filePath);
        }
        public static void Critical(string logMsg, [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "") {
            Log(LogLevel.Critical, logMsg, memberName, lineNumber, filePath);
        }
        public static void Exception(string logMsg, [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "") {
            // Supplies the timestamp itself and calls the full overload directly, rather than
            // going through the five-argument Log.
            Log(LogLevel.Exception, NMConvertDateTime.NowMillisecondToString(), logMsg, memberName, lineNumber, filePath);
        }
        #endregion
        public static void Log(LogLevel level, string logMsg,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "") {
            // Stamps the current time with milliseconds and hands the entry to the full overload.
            Log(level, NMConvertDateTime.NowMillisecondToString(), logMsg, memberName, lineNumber, filePath);
        }
        /// <summary>
        /// 로그보여주기
        /// </summary>
        /// <param name="level">심각 수열</param>
        /// <param name="logMsg"></param>
        /// <param name="memberName"></param>
        /// <param name="lineNumber"></param>
        /// <param name="filePath"></param>
        public static void Log(LogLevel level, string time, string logMsg,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "") {
            // Any exception while filtering, formatting or writing is caught here, so a Log call
            // does not throw into its caller.
            try {
                // _logLevel 가 노용이면 얼씬 못하게 막기
                if(LogLevel == LogLevel.Notused) return;

                string logString = string.Empty;

                // The entry passes when its level is at least the threshold. For example, with
                // threshold Info, Warn (2) is written and Debug (0) is dropped.
                if((int)level >= (int)LogLevel) {
                    // A Debug or Trace threshold gives the long form with member, source path and
                    // line. Otherwise only Exception entries keep member and line, and other
                    // levels show just time, level and message. {level,-5} left-aligns the level
                    // name in five characters, giving "<Info >" or "<Err  >", and longer names
                    // such as Exception are not cut.
                    if(LogLevel == LogLevel.Debug || LogLevel == LogLevel.Trace) {
                        logString = $"[{time}] <{level,-5}> [{memberName}] {filePath}({lineNumber}) {logMsg}";
                    } else {
                        if(level == LogLevel.Exception)
                            logString = $"[{time}] <{level,-5}> [{memberName}]({lineNumber})> {logMsg}";
                        else
                            logString = $"[{time}] <{level,-5}> {logMsg}";
                    }

                    Trace.WriteLine(logString);
                    // Flushes each line straight away so it is on disk even if the process stops
                    // right after.
                    Trace.Flush();
                }
            } catch(Exception) {
            }
        }
    }

}
