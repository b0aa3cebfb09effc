/*
 * Dispatches numeric report codes, each with two string parameters, to actions on Common and
 * Common.Instance. Most handlers are wrapped in a lambda handed to Common.RunUI, so their work,
 * including any parameter parsing, happens inside that delegate rather than in Report itself. The
 * disconnect code calls Common.ExitApplication directly on the calling thread. The
 * invalid-location mount failure logs a critical message and runs the unmount on a thread-pool
 * task. Several codes take no action, and any code without a matching case is ignored.
 */
using FilingPushClient;
using System.Threading.Tasks;

namespace SyleTia.Model
{
    public class BridgeReportModel
    {
        // BridgeReport
        private const int BRIDGE_REPORT_MOUNT           = 1;
        private const int BRIDGE_REPORT_UNMOUNT         = 100;
        private const int BRIDGE_REPORT_LOCK            = 2;
        private const int BRIDGE_REPORT_UNREGISTERED_SESSION = 3;
        private const int BRIDGE_REPORT_LOCK_WITH_INVALID_SESSION = 4;
        private const int BRIDGE_REPORT_MOUNT_FAILED    = 5;
        private const int BRIDGE_REPORT_MOUNT_FAILED_ERROR_CONNECT_SERVER       = 10;
        private const int BRIDGE_REPORT_MOUNT_FAILED_ERROR_CLIENT_VERSION       = 11;
        private const int BRIDGE_REPORT_INVALID_PRODUCT_KEY                     = 12;
        private const int BRIDGE_REPORT_MOUNT_FAILED_ERROR_INVALID_LOCATION     = 13;
        private const int BRIDGE_REPORT_TRY_TO_FORMAT                           = 300;
        private const int BRIDGE_REPORT_EJECTED                                 = 301;

        private const int BRIDGE_REPORT_SET_FOLDER_PERMISSION   = 1001;
        private const int BRIDGE_REPORT_SEARCH                  = 1002;
        private const int BRIDGE_REPORT_DISCONNECT              = 1003;
        private const int BRIDGE_REPORT_OPEN_REVISIONS          = 1004;
        private const int BRIDGE_REPORT_GET_LOCKED_FILES        = 1005;
        private const int BRIDGE_REPORT_SEARCH_DELETED_FILES    = 1006;
        private const int BRIDGE_REPORT_SHOW_PROGRESS           = 1007;
        private const int BRIDGE_REPORT_SET_PROGRESS            = 1008;
        private const int BRIDGE_REPORT_HIDE_PROGRESS           = 1009;
        private const int BRIDGE_REPORT_SHOW_INTERMEDIATE_PROGRESS = 1010;
        private const int BRIDGE_REPORT_OPTIONS                 = 1011;
        private const int BRIDGE_REPORT_SET_SECURE_DOCUMENT     = 1012;
        private const int BRIDGE_REPORT_START_SECURE_DOCUMENT_ACCESS_MODE = 1013;
        private const int BRIDGE_REPORT_FINISH_SECURE_DOCUMENT_ACCESS_MODE = 1014;
        private const int BRIDGE_REPORT_START_MULTI_SECURE_DOCUMENT_ACCESS_MODE = 1015;
        private const int BRIDGE_REPORT_FILE_PROPERTY           = 1016;
        private const int BRIDGE_REPORT_REFRESH_EXPLORER        = 1017;
        private const int BRIDGE_REPORT_CREATE_WEBLINK          = 1018;
        private const int BRIDGE_REPORT_REGISTER_SECURE_PROGRAM = 1019;
        private const int BRIDGE_REPORT_SECURITY_SYSTEM_STOPPED = 1020;
        private const int BRIDGE_REPORT_WARNING = 1021;        

        /// <summary>
        /// The parameters are captured by the lambdas as they arrived and are read only when each
        /// delegate runs; what they hold depends on the code.
        /// </summary>
        public void Report(ushort code, string param1, string param2)
        {
            switch (code)
            {
                case BRIDGE_REPORT_MOUNT:
                    // Hands Common.RunUI an empty action, so a mount report does no work here.
                    Common.RunUI(() =>
                    {
                    });
                    break;
                // Mount failure, unmount, client-version failure and format attempts are accepted
                // but take no action.
                case BRIDGE_REPORT_MOUNT_FAILED:
                    
                    break;
                case BRIDGE_REPORT_UNMOUNT:
                    
                    break;
                case BRIDGE_REPORT_WARNING:
                    Common.RunUI(() =>
                    {
                        // Both parameters go to the warning manager's Report unchanged.
                        Common.Instance.warningManager.Report(param1, param2);
                    });
                    break;

                case BRIDGE_REPORT_MOUNT_FAILED_ERROR_CLIENT_VERSION:
                    break;
                case BRIDGE_REPORT_MOUNT_FAILED_ERROR_INVALID_LOCATION:
                    // Logs at Critical level before the unmount is started.
                    GartaNo.Util.NMLog.Critical("볼륨 조회중 에러가 발생, LugClient 내부에서 강제로 마운트를 해제하는 동작으로 연결됨.");
                    // Report returns without waiting for this task, so an exception thrown by the
                    // unmount stays on the task and does not reach the caller.
                    Task.Run(() =>
                    {
                        Common.UnmountDueToFailure(param1, param2);
                    });                    
                    break;
                case BRIDGE_REPORT_TRY_TO_FORMAT:
                    break;
                case BRIDGE_REPORT_SET_FOLDER_PERMISSION:
                    Common.RunUI(() =>
                    {
                        // The flag is true only for the exact lowercase text "true", so "True"
                        // gives false; a null param2 throws inside the delegate, not in Report.
                        Common.SetFolderPermission(param1, param2.Equals("true"));
                    });
                    break;
                case BRIDGE_REPORT_SEARCH:
                    Common.RunUI(() =>
                    {
                        Common.Search(param1);
                    });
                    break;
                case BRIDGE_REPORT_GET_LOCKED_FILES:
                    Common.RunUI(() =>
                    {
                        Common.GetLockedFiles(param1);
                    });
                    break;
                case BRIDGE_REPORT_DISCONNECT:
                    // Not wrapped in RunUI, so ExitApplication runs on whichever thread called
                    // Report.
                    Common.ExitApplication(false);
                    break;
                case BRIDGE_REPORT_OPEN_REVISIONS:
                    Common.RunUI(() =>
                    {
                        Common.OpenRevisions(param1);
                    });
                    break;
                case BRIDGE_REPORT_SEARCH_DELETED_FILES:
                    Common.RunUI(() =>
                    {
                        Common.SearchDeletedFiles(param1);
                    });
                    break;
                case BRIDGE_REPORT_SHOW_PROGRESS:
                    Common.RunUI(() =>
                    {
                        Common.Instance.ShowProgress(param1);
                    });
                    break;
                case BRIDGE_REPORT_SHOW_INTERMEDIATE_PROGRESS:
                    Common.RunUI(() =>
                    {
                        Common.Instance.ShowIntermediateProgress(param1, param2);
                    });
                    break;
                case BRIDGE_REPORT_SET_PROGRESS:
                    Common.RunUI(() =>
                    {
                        // Both strings are passed on unparsed.
                        Common.Instance.SetProgress(param1, param2);
                    });
                    break;
                case BRIDGE_REPORT_HIDE_PROGRESS:
                    Common.RunUI(() =>
                    {
                        Common.Instance.HideProgress();
                    });
                    break;
                case BRIDGE_REPORT_OPTIONS:
                    Common.RunUI(() =>
                    {
                        Common.Options();
                    });
                    break;
                case BRIDGE_REPORT_REGISTER_SECURE_PROGRAM:
                    Common.RunUI(() =>
                    {
                        Common.RegisterSecureProgram();
                    });
                    break;
                case BRIDGE_REPORT_SET_SECURE_DOCUMENT:
                    Common.RunUI(() =>
                    {
                        Common.SetSecureDocument(param1);
                    });
                    break;
                case BRIDGE_REPORT_START_SECURE_DOCUMENT_ACCESS_MODE:
                    Common.RunUI(() =>
                    {
                        // int.Parse runs inside the delegate, so a non-numeric param2 such as
                        // "abc" throws FormatException wherever RunUI invokes it, not in Report.
                        Common.StartSecureDocAccessMode(param1, int.Parse(param2));
                    });
                    break;
                case BRIDGE_REPORT_FINISH_SECURE_DOCUMENT_ACCESS_MODE:
                    Common.RunUI(() =>
                    {
                        Common.FinishSecureDocAccessMode(param1);
                    });
                    break;
                case BRIDGE_REPORT_START_MULTI_SECURE_DOCUMENT_ACCESS_MODE:
                    Common.RunUI(() =>
                    {
                        Common.StartMultiSecureDocAccessMode(param1);
                    });
                    break;
                case BRIDGE_REPORT_FILE_PROPERTY:
                    Common.RunUI(() =>
                    {
                        Common.FileProperty(param1);
                    });
                    break;
                case BRIDGE_REPORT_REFRESH_EXPLORER:
                    Common.RunUI(() =>
                    {
                        Common.Instance.RefreshExplorer();
                    });
                    break;
                case BRIDGE_REPORT_CREATE_WEBLINK:
                    Common.RunUI(() =>
                    {
                        Common.CreateWebLink(param1, param2);
                    });
                    break;
                case BRIDGE_REPORT_SECURITY_SYSTEM_STOPPED:
                    Common.RunUI(() =>
                    {
                        // param1 is parsed inside the delegate in the same deferred way as above.
                        Common.SecuritySystemStopped(int.Parse(param1));
                    });
                    break;
                // Codes without a case end here and are ignored without logging.
                default:
                    break;
            }
        }
    }
}
