using Newtonsoft.Json.Linq;
using System;

using LugClient;
using SyleTia.cutie;

namespace SyleTia
{
    /// <summary>
    /// Starts the access mode of secure documents: the access window, then each document with the password typed there.
    /// Closing leaves the last error for the report's caller: "Succeed" when every document started, "Canceled" when the
    /// user did not confirm, else the window's or the bridge's error.
    /// </summary>
    public class StartMultiSecureDocumentAccessModeWindow : AccessMultiSecureDocumentWindow
    {
        private string files;

        /// <summary>
        /// files is JSON holding a "files" array of objects, each with a "path" and, if not the file's own, an "access_type".
        /// </summary>
        public StartMultiSecureDocumentAccessModeWindow(string files)
            : base(files)
        {
            this.files = files;
            Closed += Window_Closed;
        }

        /// <summary>
        /// The first failure ends the batch.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (!Confirmed)
            {
                if (BridgeWrapper.GetLastError().IsEmpty())
                    BridgeWrapper.SetLastError("Canceled");
                return;
            }
            foreach (JToken t in (JArray)JObject.Parse(files)["files"])
            {
                string path = (string)t["path"];
                int? accessType = (int?)t["access_type"] ?? Common.Instance.GetFileActionAttribute(path, true)?.SecureDocumentAccessType;
                if (accessType == null || !BridgeWrapper.StartSecureDocAccessMode(path, Password.Password, accessType.Value))
                    break;
            }
        }
    }
}
