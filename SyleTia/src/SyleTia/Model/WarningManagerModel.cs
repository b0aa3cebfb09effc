using SyleTia.Enum;
using GartaNo.Util;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace SyleTia.Model
{
    [DataContract]
    public class WarningActionModel
    {
        /// <summary>
        /// 경과문의 종류를 나타낸다.
        /// BRIDGE_WARNING_ACTION_SYSTEM_AREA 과 BRIDGE_WARNING_ACTION_SYSTEM_AREA_CONFIRM 는 시스템 영역에서 보내는 경고 문의 코드이다.
        /// BRIDGE_WARNING_ACTION_TRICKY 는 트릭을 사용하고 있다는 경고 문의 코드이다.
        /// BRIDGE_WARNING_ACTION_EXTERNAL_PROGRAM 는 외부의 프로그램일 통해 작업하고 있다는 경고 문의 코드이다.
        /// </summary>
        [DataMember(Name = "action", Order = 0)]
        public int Action { get; set; }

        /// <summary>
        /// 경고문의 에러 타입을 표시한다. 에러 타입을 메세지 띄우는 방법을 구별하는데 사용한다.
        /// DSBRIDGE_ERR_SYSTEM_AREA, DSBRIDGE_ERR_TRICKY, DSBRIDGE_ERR_EXTERNAL_PROGRAM 에 대한 설명은 본 문서가 아니라
        /// BridgeMacros.h 을 참고.
        /// </summary>
        [DataMember(Name = "err_code", Order = 0)]
        public int ErrCode { get; set; }
    }
    /// <summary>
    /// Shows access warnings reported by the drive, suppressing a second box with the same text
    /// while one is open.
    /// </summary>
    public class WarningManagerModel
    {
        private Dictionary<string, int> _dicMsgBox = new Dictionary<string, int>();

        /// <summary>
        /// The dictionary is only touched inside RunUI, so it stays on one thread when RunUI
        /// marshals to the UI. The key is removed after ShowError returns, so the same message can
        /// appear again once the box closes.
        /// </summary>
        public void ShowWarningMsg(string title, string msg)
        {            
            Task.Run(() =>
            {
                Common.RunUI(() =>
                {
                    if (_dicMsgBox.ContainsKey(msg))
                        return;

                    _dicMsgBox.Add(msg, 1);

                    Common.ShowError(title, msg);                    

                    _dicMsgBox.Remove(msg);
                });
            });    
        }

        /// <summary>
        /// param1 is the JSON of WarningActionModel; param2 is a drive path using '/' separators.
        /// </summary>
        public void Report(string param1, string param2)
        {
            if (string.IsNullOrWhiteSpace(param1))
                return;

            string msgMainTitle = Common.GetString("AccessDenied");
            StringBuilder message = new StringBuilder();

            try
            {
                NMLog.Info(param1);
                // ConvertJsonToObject returns null on bad JSON. model.Action then throws, and the
                // catch logs it.
                WarningActionModel model = NMJsonPaser.ConvertJsonToObject<WarningActionModel>(param1);

                switch ((WarningAction)model.Action)
                {
                    case WarningAction.BRIDGE_WARNING_ACTION_SYSTEM_AREA:
                    case WarningAction.BRIDGE_WARNING_ACTION_SYSTEM_AREA_CONFIRM:
                    case WarningAction.BRIDGE_WARNING_ACTION_TRICKY:
                    case WarningAction.BRIDGE_WARNING_ACTION_EXTERNAL_PROGRAM:
                        message.AppendLine(Common.GetString("LimitedSystemArea"));
                        // With drive "Z" and param2 "/a/b.txt" this appends " Z:\a\b.txt".
                        message.AppendLine($" {Common.Instance.MountedDrive}:{param2.Replace("/", "\\")}");
                        break;

                    default:
                        // Any other action is neither logged nor shown.
                        return;
                }

                NMLog.Warrning(message.ToString());

                ShowWarningMsg(msgMainTitle, message.ToString());
            }
            catch (Exception ex)
            {
                NMLog.Exception(ex.ToString());
            }
        }
    }
}
