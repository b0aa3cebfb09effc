using System.Runtime.InteropServices;

namespace LugClient
{
    public class BridgeWrapper
    {
        /// <summary>
        /// This is the signature the host application must match for reportCallbackFunc. The code
        /// is 16 bits wide, and CallReport narrows wider values to fit it.
        /// </summary>
        public delegate void ReportCallback(ushort code, string param1, string param2);
        /// <summary>
        /// This is a single static slot shared by the whole process. Assigning it replaces any
        /// earlier handler, and CallReport requires it to be non-null.
        /// </summary>
        public static ReportCallback reportCallbackFunc;

        public static unsafe void setLogPath(string path)
        {
             // The log path call uses Module1.fdy() as its first argument, not the Module1.gvi()
             // that the other members pass.
             Module1.fea(Module1.fdy(), Module1.fei(path));      
        }

        public static unsafe string GetLastError()
        {
            // Every string-returning member decodes its native result through Module1.DecodeUtf8.
            // This keeps text outside ASCII intact on the way back.
            return Module1.DecodeUtf8(Module1.gwr(Module1.gvi()));
        }

        public static unsafe void SetLastError(string error)
        {
            Module1.gws(Module1.gvi(), Module1.fei(error));
        }

        /// <summary>
        /// The U1 marshalling makes the bool cross the boundary as one byte. This same attribute is
        /// repeated on every bool return and bool parameter in this class.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RegisterSession()
        {
            return Module1.gyc(Module1.gvi());
        }

        public static unsafe void UnregisterSession()
        {
            Module1.gyd(Module1.gvi());
        }

        public static unsafe string Lock(string file)
        {
            return Module1.DecodeUtf8(Module1.gxq(Module1.gvi(), Module1.fei(file)));
        }

        public static unsafe string OpenWithLock(string file)
        {
            return Module1.DecodeUtf8(Module1.gxm(Module1.gvi(), Module1.fei(file)));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool OpenWithAccessMode(string file)
        {
            return Module1.gxn(Module1.gvi(), Module1.fei(file));
        }
        /// <summary>
        /// Takes the same file argument as OpenWithAccessMode, matching it by name.
        /// </summary>
        public static unsafe void AbortOpenWithAccessMode(string file)
        {
            Module1.gxo(Module1.gvi(), Module1.fei(file));
        }
        public static unsafe string OpenWithRentalLock(string file)
        {
            return Module1.DecodeUtf8(Module1.gxp(Module1.gvi(), Module1.fei(file)));
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool Unlock(string file, [MarshalAs(UnmanagedType.U1)] bool forcedUnlock)
        {
            return Module1.gxr(Module1.gvi(), Module1.fei(file), forcedUnlock);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool UnlockAllFiles()
        {
            return Module1.gxs(Module1.gvi());
        }

        public static unsafe string IsLocked(string file)
        {
            return Module1.DecodeUtf8(Module1.gxt(Module1.gvi(), Module1.fei(file)));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool StartSecureDocAccessMode(string file, string password, int accessType)
        {
            return Module1.gxu(Module1.gvi(), Module1.fei(file), Module1.fei(password), accessType);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool FinishSecureDocAccessMode(string file)
        {
            return Module1.gxv(Module1.gvi(), Module1.fei(file));
        }

        public static unsafe string GetSessionInfo()
        {
            return Module1.DecodeUtf8(Module1.gxw(Module1.gvi()));
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SetSecureDoc(string file, int secureLevel, string extra)
        {
            return Module1.gxx(Module1.gvi(), Module1.fei(file), secureLevel, Module1.fei(extra));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool UpdateSecureDoc(string file, int secureLevel, string extra)
        {
            return Module1.gxy(Module1.gvi(), Module1.fei(file), secureLevel, Module1.fei(extra));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ReleaseSecureDoc(string file)
        {
            return Module1.gxz(Module1.gvi(), Module1.fei(file));
        }

        public static unsafe string GetSecureDocInfo(string file)
        {
            return Module1.DecodeUtf8(Module1.gya(Module1.gvi(), Module1.fei(file)));
        }

        public static unsafe string GetSecureDocAccessHistory(string file)
        {
            return Module1.DecodeUtf8(Module1.gyb(Module1.gvi(), Module1.fei(file)));
        }

        /// <summary>
        /// The int returned by the native call is handed back unchanged. SetRevisionComment,
        /// BackToRevision, GetRevision and CleansingRevision each take an int seq.
        /// </summary>
        public static unsafe int CreateRevision(string file, string comment)
        {
            return Module1.gvy(Module1.gvi(), Module1.fei(file), Module1.fei(comment));
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SetRevisionComment(string file, int seq, string comment)
        {
            return Module1.gwf(Module1.gvi(), Module1.fei(file), seq, Module1.fei(comment));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool BackToRevision(string file, int seq)
        {
            return Module1.gwg(Module1.gvi(), Module1.fei(file), seq);
        }

        public static unsafe string GetRevision(string file, int seq)
        {
            return Module1.DecodeUtf8(Module1.gwh(Module1.gvi(), Module1.fei(file), seq));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ReleaseRevisionCopy(string file)
        {
            return Module1.gwi(Module1.gvi(), Module1.fei(file));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool CleansingRevision(string file, int seq)
        {
            return Module1.gwj(Module1.gvi(), Module1.fei(file), seq);
        }


        public static unsafe string GetServerConfiguration()
        {
            return Module1.DecodeUtf8(Module1.gwk(Module1.gvi()));
        }
        /// <summary>
        /// servicePort is an unsigned 32-bit value passed through unchanged. No check limits it to
        /// the 0–65535 port range here.
        /// </summary>
        public static unsafe string GetServerConfiguratonEx(string serverAddress, uint servicePort)
        {
            return Module1.DecodeUtf8(Module1.gwl(Module1.gvi(), Module1.fei(serverAddress), servicePort)); 
        }

        public static unsafe string GetTags(string file)
        {
            return Module1.DecodeUtf8(Module1.gwm(Module1.gvi(), Module1.fei(file)));
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SetTags(string file, string tags)
        {
            return Module1.gwn(Module1.gvi(), Module1.fei(file), Module1.fei(tags));
        }

        public static unsafe void FolderChangeNotify(string path)
        {
            Module1.gwo(Module1.gvi(), Module1.fei(path));
        }
        /// <summary>
        /// All three mount entry points share the same gyp call and differ only in arguments six
        /// and seven. Here the sixth is null and the flag is false, meaning password only.
        /// MountTOTP passes the code with false, and MountPaperPassword passes the answer with
        /// true.
        /// </summary>
        public static unsafe sbyte Mount(string serverIP, uint serverPort, string userID, string password, sbyte driveLetter, string driveLabel, string clientVersion)
        {
            return Module1.gyp(Module1.gvi(), Module1.fei(serverIP), serverPort, Module1.fei(userID), Module1.fei(password), null, false, driveLetter, Module1.fei(driveLabel), Module1.fei(clientVersion));
        }
        public static unsafe sbyte RetryMount()
        {
            return Module1.gyq(Module1.gvi());
        }

        public static unsafe sbyte MountTOTP(string serverIP, uint serverPort, string userID, string password, string totpValue, sbyte driveLetter, string driveLabel, string clientVersion)
        {
            // Same call as Mount, but the one-time code goes in the sixth slot and the flag stays
            // false.
            return Module1.gyp(Module1.gvi(), Module1.fei(serverIP), serverPort, Module1.fei(userID), Module1.fei(password), Module1.fei(totpValue), false, driveLetter, Module1.fei(driveLabel), Module1.fei(clientVersion));
        }

        public static unsafe sbyte MountPaperPassword(string serverIP, uint serverPort, string userID, string password, string answer, sbyte driveLetter, string driveLabel, string clientVersion)
        {
            // Same call as MountTOTP, but the flag is true, so the sixth slot carries the answer
            // rather than a one-time code.
            return Module1.gyp(Module1.gvi(), Module1.fei(serverIP), serverPort, Module1.fei(userID), Module1.fei(password), Module1.fei(answer), true, driveLetter, Module1.fei(driveLabel), Module1.fei(clientVersion));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RegisterTOTP(string serverIP, uint serverPort, string key, string value)
        {
            return Module1.gzb(Module1.gvi(), Module1.fei(serverIP), serverPort, Module1.fei(key), Module1.fei(value));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ReleaseTOTP()
        {
            return Module1.gzc(Module1.gvi());
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SaveDomain(string id)
        {
            return Module1.gyr(Module1.gvi(), Module1.fei(id));
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SaveID(string id)
        {
            return Module1.gys(Module1.gvi(), Module1.fei(id));
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SavePassword(string password)
        {
            return Module1.gyt(Module1.gvi(), Module1.fei(password));
        }

        public static unsafe string ReadSavedDomain()
        {
            return Module1.DecodeUtf8(Module1.gyu(Module1.gvi()));
        }
        public static unsafe string ReadSavedID()
        {
            return Module1.DecodeUtf8(Module1.gyv(Module1.gvi()));
        }

        public static unsafe string ReadSavedPassword()
        {
            return Module1.DecodeUtf8(Module1.gyw(Module1.gvi()));
        }

        public static unsafe void ResetID()
        {
            Module1.gyx(Module1.gvi());
        }

        public static unsafe void ResetPassword()
        {
            Module1.gyy(Module1.gvi());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ChangePassword(string currentPassword, string newPassword)
        {
            return Module1.gyz(Module1.gvi(), Module1.fei(currentPassword), Module1.fei(newPassword));
        }

        /// <summary>
        /// Unlike the other members, this call and GetOpenedDocumentHwnd use Module1.ieb() as their
        /// first argument instead of Module1.gvi().
        /// </summary>
        public static unsafe string GetOpenedDocumentTitle(uint index)
        {
            return Module1.DecodeUtf8(Module1.iep(Module1.ieb(), index));
        }
        /// <summary>
        /// The window handle is returned as a raw unmanaged pointer, so callers must be in an
        /// unsafe context.
        /// </summary>
        public static unsafe HWND__* GetOpenedDocumentHwnd(uint index)
        {
            return Module1.ieo(Module1.ieb(), index);
        }
        public static unsafe long GetVolumeSize(string driverLetter)
        {
            sbyte* driver= Module1.fei(driverLetter);
            // Only the first byte of the converted string is passed on, so "D:\" and "D" both
            // select drive D. Any characters after the first are ignored.
            return Module1.gwp(Module1.gvi(), *driver);
        }
        public static unsafe long GetVolumeFreeSize(string driverLetter)
        {
            sbyte* driver = Module1.fei(driverLetter);
            // As in GetVolumeSize, only the first byte of the converted drive string is used.
            return Module1.gwq(Module1.gvi(), *driver);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool CheckConnectable(string serverAddress, uint port)
        {
            return Module1.gwt(Module1.gvi(), Module1.fei(serverAddress),port);
        }
        public static unsafe string GetMacAddress()
        {
            return Module1.DecodeUtf8(Module1.gwu(Module1.gvi()));
        }
        public static unsafe string PermissionListByFolder(string folder)
        {
            return Module1.DecodeUtf8(Module1.gyi(Module1.gvi(), Module1.fei(folder)));
        }
        public static unsafe string GetUsers()
        {
            return Module1.DecodeUtf8(Module1.gye(Module1.gvi()));
        }
        public static unsafe string GetLoginInfo()
        {
            return Module1.DecodeUtf8(Module1.gwc(Module1.gvi()));
        }
        public static unsafe void ResetFolderPermission()
        {
            Module1.gyf(Module1.gvi());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool SetSharedFolderName(string path, string name)
        {
            return Module1.gym(Module1.gvi(), Module1.fei(path), Module1.fei(name));
        }

        public static unsafe string GetSharedFolderName(string path)
        {
            return Module1.DecodeUtf8(Module1.gyl(Module1.gvi(), Module1.fei(path)));
        }
        /// <summary>
        /// No path is given here. The folder is named only when ApplyFolderPermission is called,
        /// and ResetFolderPermission takes no path either.
        /// </summary>
        public static unsafe void AddFolderPermission(string userID, int folderPermission, int filePermission, int sharePermission, int trashPermission)
        {
            Module1.gyg(Module1.gvi(), Module1.fei(userID), folderPermission, filePermission, sharePermission, trashPermission);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool ApplyFolderPermission(string path)
        {
            return Module1.gyh(Module1.gvi(), Module1.fei(path));
        }

        /// <summary>
        /// The three flags are marshalled as single bytes and forwarded in the same order as they
        /// appear in the signature. The string arguments are converted in order around them.
        /// </summary>
        public static unsafe string SearchFile(string searchString, string excludeString, string findOption, [MarshalAs(UnmanagedType.U1)] bool excludeFolderName, [MarshalAs(UnmanagedType.U1)] bool andSearching, [MarshalAs(UnmanagedType.U1)] bool tagOnly, string exts, string basePath)
        {
            return Module1.DecodeUtf8(Module1.gyo(Module1.gvi(), Module1.fei(searchString), Module1.fei(excludeString), Module1.fei(findOption), excludeFolderName, andSearching, tagOnly, Module1.fei(exts), Module1.fei(basePath)));
        }

        public static unsafe string SearchDeletedFiles(string name, string basePath, string startDate, string endDate, string targetUserID, string targetUserName)
        {
            return Module1.DecodeUtf8(Module1.gwa(Module1.gvi(), Module1.fei(name), Module1.fei(basePath), Module1.fei(startDate), Module1.fei(endDate), Module1.fei(targetUserID), Module1.fei(targetUserName)));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RecoverDeletedFile(string path)
        {
            return Module1.gww(Module1.gvi(), Module1.fei(path));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool PurgeDeletedFile(string path)
        {
            return Module1.gwx(Module1.gvi(), Module1.fei(path));
        }

        public static unsafe string CheckConnection()
        {
            return Module1.DecodeUtf8(Module1.gxl(Module1.gvi()));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool IsValidClientVersion()
        {
            return Module1.gxj(Module1.gvi());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RemoveSharedFolder(string path)
        {
            return Module1.gyn(Module1.gvi(), Module1.fei(path));
        }

        public static unsafe string GetRevisionList(string path)
        {
            return Module1.DecodeUtf8(Module1.gvz(Module1.gvi(), Module1.fei(path)));
        }

        public static unsafe string GetLockedFiles(string basePath)
        {
            return Module1.DecodeUtf8(Module1.gwb(Module1.gvi(), Module1.fei(basePath)));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool IsUpdatable()
        {
            return Module1.gxa(Module1.gvi());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool DownloadUpdateImage(string destPath)
        {
            return Module1.gxb(Module1.gvi(), Module1.fei(destPath));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool UpdateUpdatedTime()
        {
            return Module1.gxc(Module1.gvi());
        }

        public static unsafe string FindLugServers()
        {
            return Module1.DecodeUtf8(Module1.gxk(Module1.gvi())); ;
        }

        /// <summary>
        /// secureProgramID is a raw pointer passed through unchanged. The caller must supply a
        /// writable long location, for example via fixed or &amp;local.
        /// </summary>
        public static unsafe int RegisterSecureProgram(string imagePath, string name, string description, string adminID, string adminPassword, long* secureProgramID)
        {
            return Module1.gxd(Module1.gvi(), Module1.fei(imagePath), Module1.fei(name), Module1.fei(description), Module1.fei(adminID), Module1.fei(adminPassword), secureProgramID);
        }

        /// <summary>
        /// This takes the secureProgramID value produced through RegisterSecureProgram's pointer
        /// argument, passed here by value.
        /// </summary>
        public static unsafe int AddSecureProgramHash(long secureProgramID, string imagePath, string description, string adminID, string adminPassword)
        {
            return Module1.gxe(Module1.gvi(), secureProgramID, Module1.fei(imagePath), Module1.fei(description), Module1.fei(adminID), Module1.fei(adminPassword));
        }

        public static unsafe string GetProcessImagePath(int pid)
        {
            return Module1.DecodeUtf8(Module1.gxf(Module1.gvi(),pid));
        }

        /// <summary>
        /// StartTestingSecureProgram, IsPassedTestingSecureProgram and FinishTestingSecureProgram
        /// all take the same process id.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool StartTestingSecureProgram(int pid)
        {
            return Module1.gxg(Module1.gvi(),pid);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool IsPassedTestingSecureProgram(int pid)
        {
            return Module1.gxh(Module1.gvi(), pid);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool FinishTestingSecureProgram(int pid)
        {
            return Module1.gxi(Module1.gvi(), pid);
        }

        /// <summary>
        /// CreateWebLinkPrepare and CreateWebLink both take a JSON request string. Each passes it
        /// through unparsed and returns the decoded result string.
        /// </summary>
        public static unsafe string CreateWebLinkPrepare(string jsonReq)
        {
            return Module1.DecodeUtf8(Module1.gwd(Module1.gvi(), Module1.fei(jsonReq)));
        }

        public static unsafe string CreateWebLink(string jsonReq)
        {
            return Module1.DecodeUtf8(Module1.gwe(Module1.gvi(), Module1.fei(jsonReq)));
        }

        public static unsafe string GetFileActionAttribute(string file)
        {
            return Module1.DecodeUtf8(Module1.gzf(Module1.gvi(), Module1.fei(file)));
        }

        /// <summary>
        /// Both buffers are filled by the bridge, which writes the real lengths back through the
        /// two length pointers: the TOTP secret key as text and a PNG image of its QR code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool GetTOTPSecretKey(string serverAddress, uint servicePort, string accountName, byte[] secretKey, int* secretKeyLen, byte[] qrCode, int* qrCodeLen)
        {
            fixed (byte* key = secretKey, qr = qrCode)
            {
                return Module1.gzd(Module1.gvi(), Module1.fei(serverAddress), servicePort, Module1.fei(accountName), key, secretKeyLen, qr, qrCodeLen);
            }
        }

        /// <summary>
        /// The bridge writes the positions to look up in the paper password into charPos and their
        /// real length through charPosLen.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool RequestPaperPasswordAuth(string serverAddress, uint servicePort, byte[] charPos, int* charPosLen)
        {
            fixed (byte* pos = charPos)
            {
                return Module1.gze(Module1.gvi(), Module1.fei(serverAddress), servicePort, pos, charPosLen);
            }
        }

        public static unsafe void Shutdown()
        {
            Module1.gzg(Module1.gvi());
        }

        public static unsafe void UnmountAll()
        {
            Module1.gzh(Module1.gvi());
        }

        public static unsafe void Release()
        {
            Module1.gzi(Module1.gvi());
        }

        /// <summary>
        /// The uint code is narrowed to ushort by an unchecked cast, so only the low 16 bits reach
        /// the host. For example, 0x10005 arrives as 5. If no handler has been assigned to
        /// reportCallbackFunc, invoking it throws NullReferenceException.
        /// </summary>
        public static void CallReport(uint code, string param1, string param2)
        {
            reportCallbackFunc((ushort)code, param1, param2);
        }

    }
}
