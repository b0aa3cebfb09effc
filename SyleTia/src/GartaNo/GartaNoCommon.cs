/*
 * Provides process-wide hooks for the library: a UI-dispatch delegate installed once through Init
 * and used by RunUI, a file log written through NMLog, and a static log event raised on the thread
 * pool. Fire_LogEvent with a level and a message formats the text, queues OnLogEvent and then
 * writes the same text to the file log. It switches that entry to the Exception level when
 * building the event threw. ThreadHelper separately keeps a main-thread ID, which must be set by
 * Initialize before IsOnMainThread gives a useful answer.
 */
using GartaNo.Util;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GartaNo
{
    public static class GartaNoCommon
    {
        private static Action<Action> _actUIThread;
        public static Action<Action> ActUIThread
        {
            get
            {
                return _actUIThread;
            }
            private set
            {
                _actUIThread = value;
            }
        }

        /// <summary>
        /// Until Init supplies a dispatcher, the action runs synchronously on the caller's thread;
        /// once one is installed, that delegate decides when and where the action runs.
        /// </summary>
        public static void RunUI(Action act)
        {
            if (ActUIThread != null)
            {
                ActUIThread(act);
            }
            else
            {
                act();
            }
        }

        /// <summary>
        /// Call at startup with the UI dispatcher; a later call replaces the previous delegate, and
        /// passing null makes RunUI run actions directly again.
        /// </summary>
        public static void Init(Action<Action> act)
        {
            ActUIThread = act;
        }

        public static void FileLog(LogLevel logLevel,
                                    string message,
                                    string strTime = "",
                                    [CallerMemberName] string memberName = "",
                                    [CallerLineNumber] int lineNumber = 0,
                                    [CallerFilePath] string filePath = "")
        {
            if (string.IsNullOrWhiteSpace(strTime))
            {
                strTime = NMConvertDateTime.NowMillisecondToString();
            }
            NMLog.Log(logLevel, message, memberName, lineNumber, filePath);
        }

        public static event NMLogEventHandler OnLogEvent;
        /// <summary>
        /// Handlers run on a thread-pool task and the caller does not wait for them, so UI work
        /// inside a handler has to go through RunUI; the null check happens inside the task, so
        /// only subscribers present when it runs are called.
        /// </summary>
        public static void Fire_LogEvent(object sender, NMLogEventArgs arg)
        {
            Task.Run(() =>
            {
                if (OnLogEvent != null)
                    OnLogEvent(sender, arg);

            });
        }

        public static void Fire_LogEvent(LogLevel logLevel,
                                        string message,
                                        object sender = null,
                                        [CallerMemberName] string memberName = "",
                                        [CallerLineNumber] int lineNumber = 0,
                                        [CallerFilePath] string filePath = "")
        {
            string strException = string.Empty;
            string strMessage = string.Empty;

            try
            {
                if (logLevel == LogLevel.Notused)
                    return;

                // The first four characters of the enum name become the tag, e.g.
                // LogLevel.Exception with "disk full" gives "<Exce> disk full"; a level name
                // shorter than four characters makes Substring throw, and the catch turns that
                // into an Exception-level file entry.
                string strLogLevel = logLevel.ToString().Substring(0, 4);
                strMessage = string.Format("<{0}> {1}", strLogLevel, message);                

                NMLogEventModel eventModel = new NMLogEventModel(logLevel, strMessage, null, NMLogEventModel.LogEventType.None, memberName, lineNumber, filePath);
                Fire_LogEvent(sender, new NMLogEventArgs(eventModel));
            }
            catch (Exception e)
            {
                strException = e.ToString();
            }
            finally
            {
                // If building the event failed, the file entry holds the text formatted so far
                // (empty when the failure came before formatting) plus the exception details, at
                // Exception level.
                if (!string.IsNullOrWhiteSpace(strException))
                    FileLog(LogLevel.Exception, string.Format("{0} \n{1}", strMessage, strException), string.Empty, memberName, lineNumber, filePath);
                else
                    FileLog(logLevel, strMessage, string.Empty, memberName, lineNumber, filePath);
            }
        }    
    }

    /// <summary>
    /// 메인 스레드 판단
    /// </summary>
    public static class ThreadHelper
    {
        public static int MainThreadId { get; private set; }

        public static void Initialize(int mainThreadId)
        {
            MainThreadId = mainThreadId;
        }

        /// <summary>
        /// Meaningful only after Initialize has been called with the main thread's
        /// Environment.CurrentManagedThreadId; until then MainThreadId stays 0.
        /// </summary>
        public static bool IsOnMainThread
        {
            get { return MainThreadId == Environment.CurrentManagedThreadId; }
        }
    }
}
