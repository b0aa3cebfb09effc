/*
 * Gives managed callers a static front end over native bridge functions exposed through Module1.
 * Most members follow one pattern: encode each string argument to a UTF-8 sbyte pointer with
 * Module1.EncodeUtf8, call the same-named Module1 function with the handle from
 * Module1.GetBridge() first, and turn any returned native string back into a .NET string with
 * Module1.DecodeUtf8. Booleans, integers and caller-supplied pointers mostly go to the native side
 * without conversion, and boolean results are marshalled as one-byte values. The only managed
 * state is the reportCallbackFunc delegate, which CallReport invokes.
 */
using System.Runtime.InteropServices;

namespace LugClient
{
    /// <summary>
    /// Every member is static and no instance field exists, so each result depends only on the
    /// arguments, the Module1 handle passed in, and, for CallReport, the delegate in
    /// reportCallbackFunc.
    /// </summary>
    public class BridgeWrapper
    {
        /// <summary>
        /// Shape that CallReport invokes: a 16-bit code and two strings, which CallReport passes on
        /// as given.
        /// </summary>
        public delegate void ReportCallback(ushort code, string param1, string param2);
        /// <summary>
        /// Public and mutable, so any caller can replace it; assigning with = drops the previous
        /// handler, while += combines delegates so each one runs in order on every CallReport.
        /// </summary>
        public static ReportCallback reportCallbackFunc;

        public static unsafe void setLogPath(string path)
        {
             // The log path call uses Module1.GetLogger() as its first argument, not the
             // Module1.GetBridge() that the other members pass.
             Module1.SetLogPath(Module1.GetLogger(), Module1.EncodeUtf8(path));      
        }

        /// <summary>
        /// Decodes whatever error text the native side returns for the GetBridge() handle;
        /// SetLastError sends text to the matching setter on that same handle.
        /// </summary>
        public static unsafe string GetLastError()
        {
            return Module1.DecodeUtf8(Module1.GetLastError(Module1.GetBridge()));
        }

        public static unsafe void SetLastError(string error)
        {
            Module1.SetLastError(Module1.GetBridge(), Module1.EncodeUtf8(error));
        }

        /// <summary>
        /// Marks the bool result to be marshalled as a single byte wherever this method crosses a
        /// native boundary; the other bool-returning members carry the same attribute.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RegisterSession()
        {
            return Module1.RegisterSession(Module1.GetBridge());
        }

        public static unsafe void UnregisterSession()
        {
            Module1.UnregisterSession(Module1.GetBridge());
        }

        /// <summary>
        /// Lock, OpenWithLock, OpenWithRentalLock and IsLocked all return the decoded native string
        /// rather than a bool, so callers must interpret its text; nothing is parsed or checked
        /// here.
        /// </summary>
        public static unsafe string Lock(string file)
        {
            return Module1.DecodeUtf8(Module1.Lock(Module1.GetBridge(), Module1.EncodeUtf8(file)));
        }

        public static unsafe string OpenWithLock(string file)
        {
            return Module1.DecodeUtf8(Module1.OpenWithLock(Module1.GetBridge(), Module1.EncodeUtf8(file)));
        }

        /// <summary>
        /// Returns a bool, while AbortOpenWithAccessMode returns nothing; both encode the file the
        /// same way, so an abort call reaches the native side with the same bytes only when given
        /// the identical path string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool OpenWithAccessMode(string file)
        {
            return Module1.OpenWithAccessMode(Module1.GetBridge(), Module1.EncodeUtf8(file));
        }
        public static unsafe void AbortOpenWithAccessMode(string file)
        {
            Module1.AbortOpenWithAccessMode(Module1.GetBridge(), Module1.EncodeUtf8(file));
        }
        public static unsafe string OpenWithRentalLock(string file)
        {
            return Module1.DecodeUtf8(Module1.OpenWithRentalLock(Module1.GetBridge(), Module1.EncodeUtf8(file)));
        }
        /// <summary>
        /// forcedUnlock is also marshalled as one byte and forwarded as the third native argument
        /// without inspection.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool Unlock(string file, [MarshalAs(UnmanagedType.U1)] bool forcedUnlock)
        {
            return Module1.Unlock(Module1.GetBridge(), Module1.EncodeUtf8(file), forcedUnlock);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool UnlockAllFiles()
        {
            return Module1.UnlockAllFiles(Module1.GetBridge());
        }

        public static unsafe string IsLocked(string file)
        {
            return Module1.DecodeUtf8(Module1.IsLocked(Module1.GetBridge(), Module1.EncodeUtf8(file)));
        }

        /// <summary>
        /// file and password are encoded separately, and accessType is forwarded as a plain int
        /// with no range check here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool StartSecureDocAccessMode(string file, string password, int accessType)
        {
            return Module1.StartSecureDocAccessMode(Module1.GetBridge(), Module1.EncodeUtf8(file), Module1.EncodeUtf8(password), accessType);
        }

        /// <summary>
        /// Takes only the file, unlike StartSecureDocAccessMode, so the only link between the two
        /// calls on this side is the file string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool FinishSecureDocAccessMode(string file)
        {
            return Module1.FinishSecureDocAccessMode(Module1.GetBridge(), Module1.EncodeUtf8(file));
        }

        public static unsafe string GetSessionInfo()
        {
            return Module1.DecodeUtf8(Module1.GetSessionInfo(Module1.GetBridge()));
        }
        /// <summary>
        /// SetSecureDoc and UpdateSecureDoc share one argument layout (file, level, extra) and
        /// differ only in which Module1 function they call; secureLevel is not validated here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SetSecureDoc(string file, int secureLevel, string extra)
        {
            return Module1.SetSecureDoc(Module1.GetBridge(), Module1.EncodeUtf8(file), secureLevel, Module1.EncodeUtf8(extra));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool UpdateSecureDoc(string file, int secureLevel, string extra)
        {
            return Module1.UpdateSecureDoc(Module1.GetBridge(), Module1.EncodeUtf8(file), secureLevel, Module1.EncodeUtf8(extra));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ReleaseSecureDoc(string file)
        {
            return Module1.ReleaseSecureDoc(Module1.GetBridge(), Module1.EncodeUtf8(file));
        }

        public static unsafe string GetSecureDocInfo(string file)
        {
            return Module1.DecodeUtf8(Module1.GetSecureDocInfo(Module1.GetBridge(), Module1.EncodeUtf8(file)));
        }

        public static unsafe string GetSecureDocAccessHistory(string file)
        {
            return Module1.DecodeUtf8(Module1.GetSecureDocAccessHistory(Module1.GetBridge(), Module1.EncodeUtf8(file)));
        }

        /// <summary>
        /// Returns the native int unchanged; the revision members below also take an int seq, but
        /// nothing here converts between the two.
        /// </summary>
        public static unsafe int CreateRevision(string file, string comment)
        {
            return Module1.CreateRevision(Module1.GetBridge(), Module1.EncodeUtf8(file), Module1.EncodeUtf8(comment));
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SetRevisionComment(string file, int seq, string comment)
        {
            return Module1.SetRevisionComment(Module1.GetBridge(), Module1.EncodeUtf8(file), seq, Module1.EncodeUtf8(comment));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool BackToRevision(string file, int seq)
        {
            return Module1.BackToRevision(Module1.GetBridge(), Module1.EncodeUtf8(file), seq);
        }

        /// <summary>
        /// Returns decoded text for the revision chosen by seq; ReleaseRevisionCopy takes only the
        /// file, not a seq.
        /// </summary>
        public static unsafe string GetRevision(string file, int seq)
        {
            return Module1.DecodeUtf8(Module1.GetRevision(Module1.GetBridge(), Module1.EncodeUtf8(file), seq));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ReleaseRevisionCopy(string file)
        {
            return Module1.ReleaseRevisionCopy(Module1.GetBridge(), Module1.EncodeUtf8(file));
        }

        /// <summary>
        /// seq is forwarded unchecked, as in BackToRevision and GetRevision, and the bool result is
        /// the only outcome returned.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool CleansingRevision(string file, int seq)
        {
            return Module1.CleansingRevision(Module1.GetBridge(), Module1.EncodeUtf8(file), seq);
        }


        /// <summary>
        /// Passes only the bridge handle; GetServerConfigurationEx adds an explicit address and an
        /// unsigned port.
        /// </summary>
        public static unsafe string GetServerConfiguration()
        {
            return Module1.DecodeUtf8(Module1.GetServerConfiguration(Module1.GetBridge()));
        }
        public static unsafe string GetServerConfigurationEx(string serverAddress, uint servicePort)
        {
            return Module1.DecodeUtf8(Module1.GetServerConfigurationEx(Module1.GetBridge(), Module1.EncodeUtf8(serverAddress), servicePort)); 
        }

        public static unsafe string GetTags(string file)
        {
            return Module1.DecodeUtf8(Module1.GetTags(Module1.GetBridge(), Module1.EncodeUtf8(file)));
        }
        /// <summary>
        /// tags is sent as one UTF-8 string, so any separators inside it pass through untouched.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SetTags(string file, string tags)
        {
            return Module1.SetTags(Module1.GetBridge(), Module1.EncodeUtf8(file), Module1.EncodeUtf8(tags));
        }

        /// <summary>
        /// Returns nothing, so the caller gets no sign from this wrapper of whether the
        /// notification was handled.
        /// </summary>
        public static unsafe void FolderChangeNotify(string path)
        {
            Module1.FolderChangeNotify(Module1.GetBridge(), Module1.EncodeUtf8(path));
        }
        /// <summary>
        /// All three mount entry points share the same Module1.Mount call and differ only in arguments six
        /// and seven. Here the sixth is null and the flag is false, meaning password only.
        /// MountTOTP passes the code with false, and MountPaperPassword passes the answer with
        /// true.
        /// </summary>
        public static unsafe sbyte Mount(string serverIP, uint serverPort, string userID, string password, sbyte driveLetter, string driveLabel, string clientVersion)
        {
            // driveLetter goes through as one signed byte while driveLabel and clientVersion are
            // encoded strings; a letter such as 'E' is 69, well inside sbyte's range of -128 to
            // 127.
            return Module1.Mount(Module1.GetBridge(), Module1.EncodeUtf8(serverIP), serverPort, Module1.EncodeUtf8(userID), Module1.EncodeUtf8(password), null, false, driveLetter, Module1.EncodeUtf8(driveLabel), Module1.EncodeUtf8(clientVersion));
        }
        /// <summary>
        /// Takes no connection arguments; it passes only the bridge handle and returns the native
        /// sbyte result unchanged.
        /// </summary>
        public static unsafe sbyte RetryMount()
        {
            return Module1.RetryMount(Module1.GetBridge());
        }

        public static unsafe sbyte MountTOTP(string serverIP, uint serverPort, string userID, string password, string totpValue, sbyte driveLetter, string driveLabel, string clientVersion)
        {
            return Module1.Mount(Module1.GetBridge(), Module1.EncodeUtf8(serverIP), serverPort, Module1.EncodeUtf8(userID), Module1.EncodeUtf8(password), Module1.EncodeUtf8(totpValue), false, driveLetter, Module1.EncodeUtf8(driveLabel), Module1.EncodeUtf8(clientVersion));
        }

        public static unsafe sbyte MountPaperPassword(string serverIP, uint serverPort, string userID, string password, string answer, sbyte driveLetter, string driveLabel, string clientVersion)
        {
            return Module1.Mount(Module1.GetBridge(), Module1.EncodeUtf8(serverIP), serverPort, Module1.EncodeUtf8(userID), Module1.EncodeUtf8(password), Module1.EncodeUtf8(answer), true, driveLetter, Module1.EncodeUtf8(driveLabel), Module1.EncodeUtf8(clientVersion));
        }

        /// <summary>
        /// Sends key and value as separate UTF-8 strings along with the server address and port;
        /// ReleaseTOTP takes nothing beyond the bridge handle.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RegisterTOTP(string serverIP, uint serverPort, string key, string value)
        {
            return Module1.RegisterTOTP(Module1.GetBridge(), Module1.EncodeUtf8(serverIP), serverPort, Module1.EncodeUtf8(key), Module1.EncodeUtf8(value));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ReleaseTOTP()
        {
            return Module1.ReleaseTOTP(Module1.GetBridge());
        }
        /// <summary>
        /// SaveDomain, SaveID and SavePassword each send one encoded string; ReadSavedDomain,
        /// ReadSavedID and ReadSavedPassword take no arguments and return decoded text.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SaveDomain(string id)
        {
            return Module1.SaveDomain(Module1.GetBridge(), Module1.EncodeUtf8(id));
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SaveID(string id)
        {
            return Module1.SaveID(Module1.GetBridge(), Module1.EncodeUtf8(id));
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SavePassword(string password)
        {
            return Module1.SavePassword(Module1.GetBridge(), Module1.EncodeUtf8(password));
        }

        public static unsafe string ReadSavedDomain()
        {
            return Module1.DecodeUtf8(Module1.ReadSavedDomain(Module1.GetBridge()));
        }
        public static unsafe string ReadSavedID()
        {
            return Module1.DecodeUtf8(Module1.ReadSavedID(Module1.GetBridge()));
        }

        public static unsafe string ReadSavedPassword()
        {
            return Module1.DecodeUtf8(Module1.ReadSavedPassword(Module1.GetBridge()));
        }

        /// <summary>
        /// ResetID and ResetPassword return nothing, so success cannot be checked through this
        /// wrapper.
        /// </summary>
        public static unsafe void ResetID()
        {
            Module1.ResetID(Module1.GetBridge());
        }

        public static unsafe void ResetPassword()
        {
            Module1.ResetPassword(Module1.GetBridge());
        }

        /// <summary>
        /// Both passwords are encoded separately before the call, and the bool result is the only
        /// outcome reported.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ChangePassword(string currentPassword, string newPassword)
        {
            return Module1.ChangePassword(Module1.GetBridge(), Module1.EncodeUtf8(currentPassword), Module1.EncodeUtf8(newPassword));
        }

        /// <summary>
        /// Unlike the other members, this call and GetOpenedDocumentHwnd use Module1.GetLockHandler()
        /// as their first argument instead of Module1.GetBridge().
        /// </summary>
        public static unsafe string GetOpenedDocumentTitle(uint index)
        {
            return Module1.DecodeUtf8(Module1.GetOpenedDocumentTitle(Module1.GetLockHandler(), index));
        }
        /// <summary>
        /// Returns the native window-handle pointer unchanged; index is the same unsigned index
        /// that GetOpenedDocumentTitle takes.
        /// </summary>
        public static unsafe HWND__* GetOpenedDocumentHwnd(uint index)
        {
            return Module1.GetOpenedDocumentHwnd(Module1.GetLockHandler(), index);
        }
        /// <summary>
        /// Only the first byte of the encoded drive string reaches the native call, so "D", "D:"
        /// and "D:\\" all pass 68, the code for 'D'.
        /// </summary>
        public static unsafe long GetVolumeSize(string driveLetter)
        {
            // The encoded buffer is kept only so its first byte can be read; the rest of the
            // string is ignored.
            sbyte* drive= Module1.EncodeUtf8(driveLetter);
            return Module1.GetVolumeSize(Module1.GetBridge(), *drive);
        }
        /// <summary>
        /// Uses the same first-byte rule as GetVolumeSize: for "C:" the native call receives 67.
        /// </summary>
        public static unsafe long GetVolumeFreeSize(string driveLetter)
        {
            sbyte* drive = Module1.EncodeUtf8(driveLetter);
            return Module1.GetVolumeFreeSize(Module1.GetBridge(), *drive);
        }

        /// <summary>
        /// port is an unsigned int passed without range checks, so a value above 65535 reaches the
        /// native side as given.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool CheckConnectable(string serverAddress, uint port)
        {
            return Module1.CheckConnectable(Module1.GetBridge(), Module1.EncodeUtf8(serverAddress),port);
        }
        public static unsafe string GetMacAddress()
        {
            return Module1.DecodeUtf8(Module1.GetMacAddress(Module1.GetBridge()));
        }
        /// <summary>
        /// Returns permission text for one folder; AddFolderPermission and ApplyFolderPermission
        /// take the per-user integers and the path in separate calls, and this wrapper keeps
        /// nothing between them.
        /// </summary>
        public static unsafe string PermissionListByFolder(string folder)
        {
            return Module1.DecodeUtf8(Module1.PermissionListByFolder(Module1.GetBridge(), Module1.EncodeUtf8(folder)));
        }
        public static unsafe string GetUsers()
        {
            return Module1.DecodeUtf8(Module1.GetUsers(Module1.GetBridge()));
        }
        public static unsafe string GetLoginInfo()
        {
            return Module1.DecodeUtf8(Module1.GetLoginInfo(Module1.GetBridge()));
        }
        public static unsafe void ResetFolderPermission()
        {
            Module1.ResetFolderPermission(Module1.GetBridge());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SetSharedFolderName(string path, string name)
        {
            return Module1.SetSharedFolderName(Module1.GetBridge(), Module1.EncodeUtf8(path), Module1.EncodeUtf8(name));
        }

        public static unsafe string GetSharedFolderName(string path)
        {
            return Module1.DecodeUtf8(Module1.GetSharedFolderName(Module1.GetBridge(), Module1.EncodeUtf8(path)));
        }
        /// <summary>
        /// The four permission values are plain ints forwarded without validation, and the method
        /// returns nothing, so this wrapper reports no success or failure for it.
        /// </summary>
        public static unsafe void AddFolderPermission(string userID, int folderPermission, int filePermission, int sharePermission, int trashPermission)
        {
            Module1.AddFolderPermission(Module1.GetBridge(), Module1.EncodeUtf8(userID), folderPermission, filePermission, sharePermission, trashPermission);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ApplyFolderPermission(string path)
        {
            return Module1.ApplyFolderPermission(Module1.GetBridge(), Module1.EncodeUtf8(path));
        }

        /// <summary>
        /// Five strings are encoded and the three flags go through as one-byte bools, in the order
        /// searchString, excludeString, findOption, the flags, then exts and basePath.
        /// </summary>
        public static unsafe string SearchFile(string searchString, string excludeString, string findOption, [MarshalAs(UnmanagedType.U1)] bool excludeFolderName, [MarshalAs(UnmanagedType.U1)] bool andSearching, [MarshalAs(UnmanagedType.U1)] bool tagOnly, string exts, string basePath)
        {
            return Module1.DecodeUtf8(Module1.SearchFile(Module1.GetBridge(), Module1.EncodeUtf8(searchString), Module1.EncodeUtf8(excludeString), Module1.EncodeUtf8(findOption), excludeFolderName, andSearching, tagOnly, Module1.EncodeUtf8(exts), Module1.EncodeUtf8(basePath)));
        }

        /// <summary>
        /// startDate and endDate are forwarded as text with no parsing or format check, so their
        /// format is whatever the native side accepts.
        /// </summary>
        public static unsafe string SearchDeletedFiles(string name, string basePath, string startDate, string endDate, string targetUserID, string targetUserName)
        {
            return Module1.DecodeUtf8(Module1.SearchDeletedFiles(Module1.GetBridge(), Module1.EncodeUtf8(name), Module1.EncodeUtf8(basePath), Module1.EncodeUtf8(startDate), Module1.EncodeUtf8(endDate), Module1.EncodeUtf8(targetUserID), Module1.EncodeUtf8(targetUserName)));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RecoverDeletedFile(string path)
        {
            return Module1.RecoverDeletedFile(Module1.GetBridge(), Module1.EncodeUtf8(path));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool PurgeDeletedFile(string path)
        {
            return Module1.PurgeDeletedFile(Module1.GetBridge(), Module1.EncodeUtf8(path));
        }

        /// <summary>
        /// Returns decoded text rather than a bool, unlike CheckConnectable, which takes an
        /// explicit address and port.
        /// </summary>
        public static unsafe string CheckConnection()
        {
            return Module1.DecodeUtf8(Module1.CheckConnection(Module1.GetBridge()));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool IsValidClientVersion()
        {
            return Module1.IsValidClientVersion(Module1.GetBridge());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RemoveSharedFolder(string path)
        {
            return Module1.RemoveSharedFolder(Module1.GetBridge(), Module1.EncodeUtf8(path));
        }

        /// <summary>
        /// Returns the revision list as decoded text; no parsing into seq values happens here.
        /// </summary>
        public static unsafe string GetRevisionList(string path)
        {
            return Module1.DecodeUtf8(Module1.GetRevisionList(Module1.GetBridge(), Module1.EncodeUtf8(path)));
        }

        public static unsafe string GetLockedFiles(string basePath)
        {
            return Module1.DecodeUtf8(Module1.GetLockedFiles(Module1.GetBridge(), Module1.EncodeUtf8(basePath)));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool IsUpdatable()
        {
            return Module1.IsUpdatable(Module1.GetBridge());
        }

        /// <summary>
        /// destPath is encoded and forwarded; this wrapper neither creates nor checks the folder or
        /// file.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool DownloadUpdateImage(string destPath)
        {
            return Module1.DownloadUpdateImage(Module1.GetBridge(), Module1.EncodeUtf8(destPath));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool UpdateUpdatedTime()
        {
            return Module1.UpdateUpdatedTime(Module1.GetBridge());
        }

        /// <summary>
        /// Takes no address; it passes only the bridge handle and decodes the returned text.
        /// </summary>
        public static unsafe string FindLugServers()
        {
            return Module1.DecodeUtf8(Module1.FindLugServers(Module1.GetBridge()));
        }

        /// <summary>
        /// secureProgramID is a caller-owned pointer passed through unchanged, so it must point to
        /// valid storage for a long for the whole call; both admin credentials are encoded like the
        /// other strings.
        /// </summary>
        public static unsafe int RegisterSecureProgram(string imagePath, string name, string description, string adminID, string adminPassword, long* secureProgramID)
        {
            return Module1.RegisterSecureProgram(Module1.GetBridge(), Module1.EncodeUtf8(imagePath), Module1.EncodeUtf8(name), Module1.EncodeUtf8(description), Module1.EncodeUtf8(adminID), Module1.EncodeUtf8(adminPassword), secureProgramID);
        }

        /// <summary>
        /// Takes secureProgramID by value, unlike RegisterSecureProgram, which receives a pointer
        /// to one.
        /// </summary>
        public static unsafe int AddSecureProgramHash(long secureProgramID, string imagePath, string description, string adminID, string adminPassword)
        {
            return Module1.AddSecureProgramHash(Module1.GetBridge(), secureProgramID, Module1.EncodeUtf8(imagePath), Module1.EncodeUtf8(description), Module1.EncodeUtf8(adminID), Module1.EncodeUtf8(adminPassword));
        }

        /// <summary>
        /// pid is forwarded as a plain int, and the image path comes back as decoded text.
        /// </summary>
        public static unsafe string GetProcessImagePath(int pid)
        {
            return Module1.DecodeUtf8(Module1.GetProcessImagePath(Module1.GetBridge(),pid));
        }

        /// <summary>
        /// The start, check and finish testing calls all take only a pid and keep nothing here
        /// between calls.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool StartTestingSecureProgram(int pid)
        {
            return Module1.StartTestingSecureProgram(Module1.GetBridge(),pid);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool IsPassedTestingSecureProgram(int pid)
        {
            return Module1.IsPassedTestingSecureProgram(Module1.GetBridge(), pid);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool FinishTestingSecureProgram(int pid)
        {
            return Module1.FinishTestingSecureProgram(Module1.GetBridge(), pid);
        }

        /// <summary>
        /// The JSON request is sent as raw UTF-8 text with no validation, and the response comes
        /// back as decoded text; CreateWebLink has the same shape.
        /// </summary>
        public static unsafe string CreateWebLinkPrepare(string jsonReq)
        {
            return Module1.DecodeUtf8(Module1.CreateWebLinkPrepare(Module1.GetBridge(), Module1.EncodeUtf8(jsonReq)));
        }

        public static unsafe string CreateWebLink(string jsonReq)
        {
            return Module1.DecodeUtf8(Module1.CreateWebLink(Module1.GetBridge(), Module1.EncodeUtf8(jsonReq)));
        }

        public static unsafe string GetFileActionAttribute(string file)
        {
            return Module1.DecodeUtf8(Module1.GetFileActionAttribute(Module1.GetBridge(), Module1.EncodeUtf8(file)));
        }

        /// <summary>
        /// Both buffers are filled by the bridge, which writes the real lengths back through the
        /// two length pointers: the TOTP secret key as text and a PNG image of its QR code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool GetTOTPSecretKey(string serverAddress, uint servicePort, string accountName, byte[] secretKey, int* secretKeyLen, byte[] qrCode, int* qrCodeLen)
        {
            // fixed pins both arrays so the garbage collector cannot move them during the native
            // call; a null or empty array yields a null pointer, and both pointers stop being
            // valid once the block ends, so the native side must not keep them.
            fixed (byte* key = secretKey, qr = qrCode)
            {
                return Module1.GetTOTPSecretKey(Module1.GetBridge(), Module1.EncodeUtf8(serverAddress), servicePort, Module1.EncodeUtf8(accountName), key, secretKeyLen, qr, qrCodeLen);
            }
        }

        /// <summary>
        /// The bridge writes the positions to look up in the paper password into charPos and their
        /// real length through charPosLen.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RequestPaperPasswordAuth(string serverAddress, uint servicePort, byte[] charPos, int* charPosLen)
        {
            // Uses the same pinning as GetTOTPSecretKey: charPos stays in place only for this
            // call, and a null or empty array passes a null pointer.
            fixed (byte* pos = charPos)
            {
                return Module1.RequestPaperPasswordAuth(Module1.GetBridge(), Module1.EncodeUtf8(serverAddress), servicePort, pos, charPosLen);
            }
        }

        /// <summary>
        /// Shutdown, UnmountAll and Release each pass only the bridge handle and return nothing.
        /// </summary>
        public static unsafe void Shutdown()
        {
            Module1.Shutdown(Module1.GetBridge());
        }

        public static unsafe void UnmountAll()
        {
            Module1.UnmountAll(Module1.GetBridge());
        }

        public static unsafe void Release()
        {
            Module1.Release(Module1.GetBridge());
        }

        /// <summary>
        /// Receives a uint code but forwards a ushort, so in an unchecked context a code above
        /// 65535 keeps only its low 16 bits; for example, 70000 becomes 4464.
        /// </summary>
        public static void CallReport(uint code, string param1, string param2)
        {
            // Invokes the delegate directly with no null check, so this throws
            // NullReferenceException when reportCallbackFunc is unset; param1 and param2 pass
            // through untouched, null included.
            reportCallbackFunc((ushort)code, param1, param2);
        }

    }
}
