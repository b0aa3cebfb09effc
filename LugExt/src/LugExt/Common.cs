/*
 * Holds process-wide helpers reached through the single static Instance: cached server
 * configuration flags, a registry-backed check of the mounted drive and user ID, a short-lived
 * per-path cache of file action attributes, shell refresh notifications and message boxes titled
 * with the program name. Server configuration is fetched once through LugClientNetWrapper and
 * parsed as JSON, and the three flag getters share that result under a lock on Instance. Registry
 * reads go through RegDB and are reused for four seconds, timed by lastCheckedRegistry, which
 * IsMounted alone resets after construction. Failures are logged through the shared Log and turned
 * into false or null.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using LugClient;

using cutie;
using Microsoft.Win32;
using LugExt.Ctrl;

using System.Runtime.InteropServices;
using SyleTia;
using Newtonsoft.Json.Linq;

namespace LugExt
{
    public class Common
    {
        /// <summary>
        /// Shell change event ids and the flag passed to SHChangeNotify; with SHCNF_IDLIST the two
        /// item pointers would be read as item id lists, and both calls below pass none.
        /// </summary>
        const int SHCNE_ASSOCCHANGED = 0x08000000;
        const int SHCNE_UPDATEDIR = 0x00001000;
        const uint SHCNF_IDLIST = 0x0000;

        /// <summary>
        /// Drive letter last read from the registry; null until IsMounted or GetUserID reads it,
        /// and empty when the registry key could not be opened, since RegDB then yields an empty
        /// string.
        /// </summary>
        string mountedDrive = null;
        public const string RegKey = "Software\\EldaDex\\FilingBox Standard";
        /// <summary>
        /// Value read from the registry, returned again by GetUserID within four seconds of the
        /// last registry read in IsMounted.
        /// </summary>
        string userID;

        public const int DIRECTOPERATION_RUNNING = 1;
        public const int DIRECTOPERATION_LOCKED_SOURCE = 2;
        public const int DIRECTOPERATION_LOCKED_DESTINATION = 3;
        public const int DIRECTOPERATION_DESTINATION_EXISTS = 4;
        public const int DIRECTOPERATION_IO_FAIL = 5;
        public const int DIRECTOPERATION_STILL_RUNNING = 6;
        public const int DIRECTOPERATION_SOURCE_IS_SYSTEM = 7;
        public const int DIRECTOPERATION_FILE_IS_SYSTEM = 8;
        public const int DIRECTOPERATION_NO_PERMISSION_FOR_SOURCE = 9;
        public const int DIRECTOPERATION_NO_PERMISSION_FOR_DEST = 10;
        public const int DIRECTOPERATION_CONTAINS_SECURE_DOCS = 11;

        public const int DIRECTOPERATION_SECURE_DOC = 12;

        /// <summary>
        /// Secure document access levels; -1 is the only value IsSecureDocumentAccessible treats as
        /// no access.
        /// </summary>
        public const int SECUREDOCUMENTACCESSTYPE_NONE = -1;
        public const int SECUREDOCUMENTACCESSTYPE_READONLY = 1;
        public const int SECUREDOCUMENTACCESSTYPE_EDITABLE = 2;
        public const int SECUREDOCUMENTACCESSTYPE_CARRYOUT = 3;

        /// <summary>
        /// Configuration cache shared by the three flag getters; checkedServerConfiguration turns
        /// true only after a non-empty reply parses fully, so an empty or failing reply leaves the
        /// flag false and the fetch is retried on the next call.
        /// </summary>
        bool checkedServerConfiguration = false;
        bool isCloudService = false;
        bool isSecurityEnforcement = false;
        bool isWebclientSupport = false;

        /// <summary>
        /// Per-path lock owner and permission flags parsed from the server reply in
        /// GetFileActionAttribute, stamped with LastChecked so the cache can age them out.
        /// </summary>
        public class FileActionAttribute
        {
            public string LockOwner;
            public string LockOwnerFullName;
            public bool IsSecureDocument = false;
            public bool IsSecureDocumentAccessMode = false;
            public bool CanShare = false;
            public bool CanStopShare = false;
            public bool CanRecover = false;
            public bool CanPurge = false;
            public bool HasRevisions = false;

            public int SecureDocumentAccessType;
            public DateTime LastChecked;

            /// <summary>
            /// A new instance holds 0 here, not -1, so it counts as accessible until the server
            /// value is filled in.
            /// </summary>
            public bool IsSecureDocumentAccessible() {
                return SecureDocumentAccessType != SECUREDOCUMENTACCESSTYPE_NONE;
            }
        }
        /// <summary>
        /// Starts at construction time, so the first four seconds look fresh; IsMounted still reads
        /// the registry because mountedDrive is empty, and GetUserID because userID is empty.
        /// </summary>
        DateTime lastCheckedRegistry = DateTime.Now;

        /// <summary>
        /// Caption for the message boxes; empty until GetProgramName or the first Show call fills
        /// it.
        /// </summary>
        string Title = string.Empty;
        /// <summary>
        /// Maps a path string to its FileActionAttribute; an entry is replaced on each refresh of
        /// that path and is not removed otherwise.
        /// </summary>
        System.Collections.Hashtable FileActionAttributes = new System.Collections.Hashtable();

        public class CopiedInfo
        {
            public string Action = null;
            public string Path = null;
            public List<string> Names = new List<string>();
        }

        /// <summary>
        /// This class only creates this holder; it is public so other code can fill and read the
        /// action, path and names.
        /// </summary>
        public CopiedInfo Copied = new CopiedInfo();

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern void SHChangeNotify(int wEventId, UInt32 uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Tells the shell that file associations changed, which makes Explorer redraw icons for
        /// all items.
        /// </summary>
        public void RefreshExplorer()
        {
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Sends a directory update event with both item pointers empty, so no particular folder is
        /// named.
        /// </summary>
        public void RefreshExplorerFolder()
        {
            SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Static logger shared by every method here and exposed through Log.
        /// </summary>
        static LogCtrl _Log = new LogCtrl();
        public static LogCtrl Log
        {
            get
            {
                return _Log;
            }
        }

        /// <summary>
        /// Fetches and parses the configuration on first use, then returns the cached multi-domain
        /// flag. Example: a reply of {"multi-domain":true} sets this flag to true and the other two
        /// to false, and later calls skip the network.
        /// </summary>
        public bool IsCloudService()
        {
            lock (Instance)
            {
                if (checkedServerConfiguration == false)
                {
                    try
                    {
                        string res = LugClientNetWrapper.GetServerConfiguration();

                        if (string.IsNullOrEmpty(res))
                        {
                            // An empty reply returns false without setting the checked flag, so
                            // the fetch repeats on the next call of any of the three getters.
                            return false;
                        }

                        JObject j_res = JObject.Parse(res);

                        // Missing keys count as false, here and in the other two getters.
                        isCloudService = (j_res["multi-domain"] != null) && ((bool)j_res["multi-domain"]);
                        isSecurityEnforcement = (j_res["security_enforcement"] != null) && ((bool)j_res["security_enforcement"]);
                        isWebclientSupport = (j_res["webclient_support"] != null) && ((bool)j_res["webclient_support"]);
                        // Set last, so a value that cannot convert to bool throws before this
                        // point and the fetch is retried later; flags assigned before the throw
                        // keep their new values.
                        checkedServerConfiguration = true;
                    }
                    catch (Exception Ex)
                    {
                        // Errors are only logged; the method then returns whatever the cached flag
                        // holds, false on a first failure.
                        Log.LogWrite(LogCtrl.LogType.Exception, Ex.ToString());
                    }
                }

                return isCloudService;
            }
        }

        /// <summary>
        /// Same lazy fetch as IsCloudService, returning the security enforcement flag.
        /// </summary>
        public bool IsSecurityEnforcement()
        {
            lock (Instance)
            {
                if (checkedServerConfiguration == false)
                {
                    try
                    {
                        string res = LugClientNetWrapper.GetServerConfiguration();

                        if (string.IsNullOrEmpty(res))
                        {
                            return false;
                        }

                        JObject j_res = JObject.Parse(res);

                        isCloudService = (j_res["multi-domain"] != null) && ((bool)j_res["multi-domain"]);
                        isSecurityEnforcement = (j_res["security_enforcement"] != null) && ((bool)j_res["security_enforcement"]);
                        isWebclientSupport = (j_res["webclient_support"] != null) && ((bool)j_res["webclient_support"]);
                        checkedServerConfiguration = true;
                    }
                    catch (Exception Ex)
                    {
                        Log.LogWrite(LogCtrl.LogType.Exception, Ex.ToString());
                    }
                }

                return isSecurityEnforcement;
            }
        }

        /// <summary>
        /// Same lazy fetch again, returning the web client support flag.
        /// </summary>
        public bool IsWebclientSupport()
        {
            lock (Instance)
            {
                if (checkedServerConfiguration == false)
                {
                    try
                    {
                        string res = LugClientNetWrapper.GetServerConfiguration();

                        if (string.IsNullOrEmpty(res))
                        {
                            return false;
                        }

                        JObject j_res = JObject.Parse(res);

                        isCloudService = (j_res["multi-domain"] != null) && ((bool)j_res["multi-domain"]);
                        isSecurityEnforcement = (j_res["security_enforcement"] != null) && ((bool)j_res["security_enforcement"]);
                        isWebclientSupport = (j_res["webclient_support"] != null) && ((bool)j_res["webclient_support"]);
                        checkedServerConfiguration = true;
                    }
                    catch (Exception Ex)
                    {
                        Log.LogWrite(LogCtrl.LogType.Exception, Ex.ToString());
                    }
                }

                return isWebclientSupport;
            }
        }

        /// <summary>
        /// Compares the first character of the path with the stored mounted drive, ignoring case.
        /// Example: "z:\docs" gives "z", which matches a stored "Z".
        /// </summary>
        public bool IsMounted(string path)
        {
            try
            {
                string drive = string.Format("{0}", path[0]);

                if (string.IsNullOrEmpty(mountedDrive) == false)
                {
                    // Only a match within four seconds of the last registry read skips the
                    // registry; a mismatch always rereads it, so a changed drive value is picked
                    // up at once.
                    if ((DateTime.Now.Subtract(lastCheckedRegistry).TotalSeconds < 4) && (mountedDrive.Equals(drive, StringComparison.OrdinalIgnoreCase) == true))
                    {
                        return true;
                    }
                }

                RegDB reg = new RegDB(Registry.LocalMachine, RegKey, false);
                // If the key is absent the indexer returns an empty string and the comparison
                // below yields false; if only the value is absent it is null, Equals throws and
                // the catch returns false.
                mountedDrive = (string)reg["Mounted Drive"];
                userID = (string)reg["User ID"];

                lastCheckedRegistry = DateTime.Now;

                if (mountedDrive.Equals(drive, StringComparison.OrdinalIgnoreCase) == true)
                {
                    return true;
                }else
                {
                    return false;
                }
            }
            catch (Exception Ex)
            {
                Log.LogWrite(LogCtrl.LogType.Exception, Ex.ToString());

                // An empty path also ends here, because path[0] throws.
                return false;
            }
        }

        /// <summary>
        /// Returns the cached user ID when it is non-empty and IsMounted read the registry under
        /// four seconds ago; otherwise reads it again from the current user's hive, not the machine
        /// hive IsMounted uses, refreshing mountedDrive too.
        /// </summary>
        public string GetUserID()
        {
            if ((DateTime.Now.Subtract(lastCheckedRegistry).TotalSeconds < 4) && (string.IsNullOrEmpty(userID) == false))
            {
                return userID;
            }

            // Unlike IsMounted, this does not reset lastCheckedRegistry, and registry errors
            // are not caught here.
            RegDB reg = new RegDB(Registry.CurrentUser, RegKey, false);
            mountedDrive = (string)reg["Mounted Drive"];
            userID = (string)reg["User ID"];

            return userID;
        }

        /// <summary>
        /// Reads the process name value on every call and falls back to a fixed name when it is
        /// missing or empty; the result is also kept in Title.
        /// </summary>
        public string GetProgramName()
        {
            RegDB reg = new RegDB(Registry.LocalMachine, RegKey, false);
            Title = (string)reg["process name"];

            if (string.IsNullOrEmpty(Title))
            {
                Title = "FilingBox Cloud SMB";
            }

            return Title;
        }

        /// <summary>
        /// Returns a cached entry younger than five seconds unless realtime is true; otherwise asks
        /// the server for the attributes of the path, parses the JSON, caches it and returns it. A
        /// realtime call skips only the cache lookup, so its result still refreshes the cache for
        /// later calls.
        /// </summary>
        public FileActionAttribute GetFileActionAttribute(string path, bool realtime)
        {
            try
            {
                FileActionAttribute action = null;

                if (realtime == false)
                {
                    action = (FileActionAttribute)FileActionAttributes[path];

                    if (action != null)
                    {
                        if (DateTime.Now.Subtract(action.LastChecked).TotalSeconds < 5)
                        {
                            return action;
                        }
                    }
                }

                action = new FileActionAttribute();

                JObject j_res = JObject.Parse(LugClientNetWrapper.GetFileActionAttribute(path));


                // A false result returns null and leaves any older cached entry in place; a
                // missing result key throws and also returns null through the catch.
                if ((bool)j_res["result"] == false)
                {
                    return null;
                }

                // Every boolean and integer key below must be present, since casting a missing
                // token throws and the whole call then returns null; the two string keys may be
                // absent and become null.
                action.LockOwner = (string)j_res["lock_owner"];
                action.LockOwnerFullName = (string)j_res["lock_owner_full_name"];
                action.IsSecureDocument = (bool)j_res["is_secure_document"];
                action.SecureDocumentAccessType = (int)j_res["secure_document_access_type"];
                action.IsSecureDocumentAccessMode = (bool)j_res["is_secure_document_access_mode"];
                action.CanShare = (bool)j_res["can_share"];
                action.CanStopShare = (bool)j_res["can_stop_share"];
                action.CanRecover = (bool)j_res["can_recover"];
                action.CanPurge = (bool)j_res["can_purge"];
                action.HasRevisions = (bool)j_res["has_revisions"];
                action.LastChecked = DateTime.Now;

                // Remove comes before Add because Hashtable.Add throws on an existing key; Remove
                // does nothing when the path is new.
                FileActionAttributes.Remove(path);
                FileActionAttributes.Add(path, action);

                return action;
            }
            catch (Exception Ex)
            {
                Log.LogWrite(LogCtrl.LogType.Exception, Ex.ToString());
                return null;
            }
        }

#region UI Msg
        #region ShellException
        public void ShowError(string message)
        {
            // The caption is loaded from the registry only on the first message shown and reused
            // afterwards, here and in the three methods below.
            if (string.IsNullOrEmpty(Title))
            {
                Title = GetProgramName();
            }

            MessageBox.Show(message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowInfo(string message)
        {
            if (string.IsNullOrEmpty(Title))
            {
                Title = GetProgramName();
            }

            MessageBox.Show(message, Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowExclamation(string message)
        {
            if (string.IsNullOrEmpty(Title))
            {
                Title = GetProgramName();
            }

            MessageBox.Show(message, Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Returns Yes or No; defaultButton picks which of the two Enter selects.
        /// </summary>
        public DialogResult ShowQuestion(string message, MessageBoxDefaultButton defaultButton)
        {
            if (string.IsNullOrEmpty(Title))
            {
                Title = GetProgramName();
            }

            return MessageBox.Show(message, Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, defaultButton);
        }
        #endregion
#endregion

        #region singleton
        /// <summary>
        /// Built by the static initializer, so every caller shares one cache and one lock object
        /// through Instance.
        /// </summary>
        private static readonly Common PrivateInstance = new Common();

        public static Common Instance
        {
            get { return PrivateInstance; }
        }
        #endregion
    }
}
