using Newtonsoft.Json.Linq;

namespace SyleTia
{
    /// <summary>
    /// Starts the access mode of one secure document: the multi-document window with a single entry.
    /// </summary>
    public class StartSecureDocumentAccessModeWindow : StartMultiSecureDocumentAccessModeWindow
    {
        public StartSecureDocumentAccessModeWindow(string path, int accessType)
            : base(new JObject { ["files"] = new JArray { new JObject { ["path"] = path, ["access_type"] = accessType } } }.ToString())
        {
        }
    }
}
