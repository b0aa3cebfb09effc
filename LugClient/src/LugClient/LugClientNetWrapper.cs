/*
 * Forwards each call to a Module1 function of matching purpose, always passing
 * Module1.GetHInstance() as the first argument, so the class holds no fields or state of its own.
 * The calls cover file locking and opening, revisions, tags, folder permissions, search, deleted
 * files, progress display, secure-document access and web links. Results come back in one of four
 * shapes: decoded strings, one-byte booleans, an int, or nothing for the void calls. No arguments
 * are validated here, and paired calls such as ShowProgress and HideProgress, or
 * StartSecureDocAccessMode and FinishSecureDocAccessMode, have no ordering enforced by this class.
 */
using System.Runtime.InteropServices;

namespace LugClient {
    /// <summary>
    /// All members are static and the class has no fields, so every call re-obtains the handle from
    /// GetHInstance rather than caching it.
    /// </summary>
    public unsafe class LugClientNetWrapper {
        public static string Lock(string file) {
            // Managed strings are converted with EncodeUtf8 before the call and results come back
            // through DecodeUtf8, so any text this wrapper exchanges is limited to what that
            // conversion can carry.
            return Module1.DecodeUtf8(Module1.LockLugFile(Module1.GetHInstance(), Module1.EncodeUtf8(file)));
        }

        /// <summary>
        /// Whatever text the native call returns is handed back after decoding; this method does
        /// not interpret it.
        /// </summary>
        public static string OpenWithLock(string file) {
            return Module1.DecodeUtf8(Module1.OpenLugFileWithLock(Module1.GetHInstance(), Module1.EncodeUtf8(file)));
        }

        /// <summary>
        /// UnmanagedType.U1 makes the boolean a single byte for interop callers, instead of the
        /// default four-byte Win32 BOOL; the same attribute recurs on every bool-returning method
        /// below.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool OpenWithAccessMode(string file) {
            return Module1.OpenLugFileWithAccessMode(Module1.GetHInstance(), Module1.EncodeUtf8(file));
        }

        public static string OpenWithRentalLock(string file) {
            return Module1.DecodeUtf8(Module1.OpenLugFileWithRentalLock(Module1.GetHInstance(), Module1.EncodeUtf8(file)));
        }

        public static string IsLocked(string file) {
            return Module1.DecodeUtf8(Module1.GetLockedState(Module1.GetHInstance(), Module1.EncodeUtf8(file)));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Unlock(string file, [MarshalAs(UnmanagedType.U1)] bool forceUnlock) {
            return Module1.UnlockLugFile(Module1.GetHInstance(), Module1.EncodeUtf8(file), forceUnlock);
        }

        /// <summary>
        /// The int from CreateLugRevision is returned unchanged, with no decoding or checking.
        /// </summary>
        public static int CreateRevision(string file, string comment) {
            return Module1.CreateLugRevision(Module1.GetHInstance(), Module1.EncodeUtf8(file), Module1.EncodeUtf8(comment));
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SetRevisionComment(string file, int seq, string comment) {
            return Module1.SetLugRevisionComment(Module1.GetHInstance(), Module1.EncodeUtf8(file), seq, Module1.EncodeUtf8(comment));
        }

        public static string GetRevision(string file, int seq) {
            return Module1.DecodeUtf8(Module1.GetLugRevision(Module1.GetHInstance(), Module1.EncodeUtf8(file), seq));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool BackToRevision(string file, int seq) {
            return Module1.BackToLugRevision(Module1.GetHInstance(), Module1.EncodeUtf8(file), seq);
        }

        /// <summary>
        /// Tags travel as one decoded string in both directions (see SetTags), and this wrapper
        /// never splits or parses them.
        /// </summary>
        public static string GetTags(string file) {
            return Module1.DecodeUtf8(Module1.GetLugTags(Module1.GetHInstance(), Module1.EncodeUtf8(file)));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SetTags(string file, string tags) {
            return Module1.SetLugTags(Module1.GetHInstance(), Module1.EncodeUtf8(file), Module1.EncodeUtf8(tags));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SetFolderPermission(string path, [MarshalAs(UnmanagedType.U1)] bool creation) {
            return Module1.SetLugFolderPermission(Module1.GetHInstance(), Module1.EncodeUtf8(path), creation);
        }

        public static string PermissionListByFolder(string path) {
            return Module1.DecodeUtf8(Module1.GetLugPermissionListByFolder(Module1.GetHInstance(), Module1.EncodeUtf8(path)));
        }

        /// <summary>
        /// userID goes through the same EncodeUtf8 conversion as the file paths.
        /// </summary>
        public static string PermissionListByUser(string userID) {
            return Module1.DecodeUtf8(Module1.GetLugPermissionListByUser(Module1.GetHInstance(), Module1.EncodeUtf8(userID)));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Search(string basePath) {
            return Module1.SearchLugFiles(Module1.GetHInstance(), Module1.EncodeUtf8(basePath));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Disconnect() {
            return Module1.DisconnectLugClient(Module1.GetHInstance());
        }

        public static void OpenRevisions(string path) {
            Module1.OpenLugFileRevision(Module1.GetHInstance(), Module1.EncodeUtf8(path));
        }

        public static string GetFileActionAttribute(string file) {
            return Module1.DecodeUtf8(Module1.GetLugFileActionAttribute(Module1.GetHInstance(), Module1.EncodeUtf8(file)));
        }

        public static string GetServerConfiguration() {
            return Module1.DecodeUtf8(Module1.GetServerConfiguration(Module1.GetHInstance()));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CreateSharedFolder(string path) {
            return Module1.CreateSharedFolder(Module1.GetHInstance(), Module1.EncodeUtf8(path));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool RemoveSharedFolder(string path) {
            return Module1.RemoveSharedFolder(Module1.GetHInstance(), Module1.EncodeUtf8(path));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool RecoverDeletedFile(string path) {
            return Module1.RecoverDeletedFile(Module1.GetHInstance(), Module1.EncodeUtf8(path));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool PurgeDeletedFile(string path) {
            return Module1.PurgeDeletedFile(Module1.GetHInstance(), Module1.EncodeUtf8(path));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckConnection() {
            return Module1.CheckConnection(Module1.GetHInstance());
        }

        /// <summary>
        /// This method is void, so any locked files found are not returned to the caller through
        /// this wrapper; SearchDeletedFiles behaves the same way.
        /// </summary>
        public static void GetLockedFiles(string basePath) {
            Module1.GetLockedFiles(Module1.GetHInstance(), Module1.EncodeUtf8(basePath));
        }

        public static void SearchDeletedFiles(string basePath) {
            Module1.SearchDeletedFiles(Module1.GetHInstance(), Module1.EncodeUtf8(basePath));
        }

        /// <summary>
        /// The progress calls keep no local state, so HideProgress or SetProgress without an
        /// earlier ShowProgress is passed through unchecked.
        /// </summary>
        public static void ShowProgress(string title) {
            Module1.ShowProgress(Module1.GetHInstance(), Module1.EncodeUtf8(title));
        }

        public static void ShowIntermediateProgress(string title, string message) {
            Module1.ShowIntermediateProgress(Module1.GetHInstance(), Module1.EncodeUtf8(title), Module1.EncodeUtf8(message));
        }

        public static void SetProgress(string message, double percentage) {
            // percentage is not clamped, so a value such as 150.0 or -1.0 reaches the native call
            // unchanged.
            Module1.SetProgress(Module1.GetHInstance(), Module1.EncodeUtf8(message), percentage);
        }

        public static void HideProgress() {
            Module1.HideProgress(Module1.GetHInstance());
        }

        /// <summary>
        /// param is a single opaque string; its structure is decided natively.
        /// </summary>
        public static string DirectOperation(string param) {
            return Module1.DecodeUtf8(Module1.DirectOperation(Module1.GetHInstance(), Module1.EncodeUtf8(param)));
        }

        /// <summary>
        /// Takes no arguments beyond the handle and returns the decoded status text unchanged.
        /// </summary>
        public static string CheckDirectOperationRunning() {
            return Module1.DecodeUtf8(Module1.CheckDirectOperationRunning(Module1.GetHInstance()));
        }

        public static void Options() {
            Module1.Options(Module1.GetHInstance());
        }

        public static void RegisterSecureProgram() {
            Module1.RegisterSecureProgram(Module1.GetHInstance());
        }

        public static void SetSecureDocument(string path) {
            Module1.SetSecureDocument(Module1.GetHInstance(), Module1.EncodeUtf8(path));
        }

        /// <summary>
        /// accessType is passed as a raw int, with no check against any set of allowed values.
        /// </summary>
        public static string StartSecureDocAccessMode(string path, int accessType) {
            return Module1.DecodeUtf8(Module1.StartSecureDocAccessMode(Module1.GetHInstance(), Module1.EncodeUtf8(path), accessType));
        }

        /// <summary>
        /// files travels as one string through a single EncodeUtf8 conversion; how it separates
        /// entries is decided natively.
        /// </summary>
        public static string StartMultiSecureDocAccessMode(string files) {
            return Module1.DecodeUtf8(Module1.StartMultiSecureDocAccessMode(Module1.GetHInstance(), Module1.EncodeUtf8(files)));
        }

        public static void FinishSecureDocAccessMode(string path) {
            // This call is void, so a caller cannot tell from this method whether ending the
            // access mode succeeded.
            Module1.FinishSecureDocAccessMode(Module1.GetHInstance(), Module1.EncodeUtf8(path));
        }

        public static void FileProperty(string path) {
            Module1.FileProperty(Module1.GetHInstance(), Module1.EncodeUtf8(path));
        }

        /// <summary>
        /// Both JSON arguments are encoded separately and are never parsed or validated here, so
        /// malformed JSON is forwarded as is.
        /// </summary>
        public static string CreateWebLink(string jsonDocs, string jsonSecureDocs) {
            return Module1.DecodeUtf8(Module1.CreateWebLink(Module1.GetHInstance(), Module1.EncodeUtf8(jsonDocs), Module1.EncodeUtf8(jsonSecureDocs)));
        }
    }
}
