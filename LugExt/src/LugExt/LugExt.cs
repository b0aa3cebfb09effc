/*
 * Adds a Windows Explorer context menu, built on SharpShell's SharpContextMenu, for files, folders
 * and folder backgrounds that Common.Instance reports as mounted. CreateMenu reads the selection
 * or the clicked folder, asks Common for each item's attributes, turns them into capability flags,
 * and adds only the matching menu items. Each item's click handler passes the work to
 * LugClientNetWrapper. Paste, delete and compress are sent as one JSON DirectOperation request,
 * and a background thread then polls for the result. The other handlers loop over the selection
 * behind a progress window. Paste, Delete and Compress fill Common.Instance.Copied and clear it
 * again, so that object is shared state across handlers.
 */
using SyleTia.cutie;
using LugClient;
using LugExt.Ctrl;
using Newtonsoft.Json.Linq;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace LugExt
{
    /// <summary>
    /// Registered for all files, for directories and for the directory background, so this one
    /// class handles both clicks on a selection and clicks on empty folder space. SharpContextMenu
    /// fills SelectedItemPaths and FolderPath before CreateMenu and the click handlers read them.
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFiles)]
    [COMServerAssociation(AssociationType.Directory)]
    [COMServerAssociation(AssociationType.Class, @"Directory\Background")]
    public class LugExt : SharpContextMenu
    {
        /// <summary>
        /// Determines whether this instance can show a shell context menu.
        /// </summary>
        /// <returns>
        /// True if a context menu should be shown, false otherwise
        /// </returns>
        protected override bool CanShowMenu()
        {
            //  The context menu should always show.
            return true;
        }

        /// <summary>
        /// Returns true only if the clipboard holds files, any drop effect it carries includes Move
        /// or Copy, and the first file is mounted and splits on backslashes into at least three
        /// parts. For example, Z:\dir\a.txt gives three tokens and passes, but Z:\a.txt gives two
        /// and fails. A file that is not mounted is logged and yields false.
        /// </summary>
        protected bool IsPastable()
        {
            // An empty file drop list (null under Mono) means there is nothing to paste.
            if ((Clipboard.GetFileDropList()?.Count ?? 0) < 1)
            {
                return false;
            }

            // Explorer adds this shell clipboard format to say whether the files were cut or
            // copied. Only the first byte of the stream is read, and that byte holds the Copy and
            // Move bits. If the format is missing, the check is skipped and the files count as
            // pasteable.
            if (Clipboard.GetDataObject().GetDataPresent("Preferred Dropeffect"))
            {
                DragDropEffects dropEffect = (DragDropEffects)((Stream)Clipboard.GetData("Preferred Dropeffect")).ReadByte();

                if ((dropEffect & DragDropEffects.Move) != DragDropEffects.Move &&
                    (dropEffect & DragDropEffects.Copy) != DragDropEffects.Copy)
                {
                    return false;
                }
            }

            // Only the first file on the clipboard decides the result. Any other files are not
            // checked here.
            String source = Clipboard.GetFileDropList()[0];
            if (Common.Instance.IsMounted(source) == true)
            {
                String[] token = source.Split('\\');
                if (token.Length >= 3)
                {
                    return true;
                }
            }
            else
            {
                Common.Log.LogWrite(LogCtrl.LogType.Info, String.Format("Not a SMB drive :[{0}]", source));
            }

            return false;
        }

        /// <summary>
        /// Builds the JSON request that Paste, Delete and Compress send to
        /// LugClientNetWrapper.DirectOperation. The request holds one source folder, an optional
        /// destination and the bare file names taken from that folder. The overwrite flag starts
        /// false.
        /// </summary>
        class DirectOperation {
            private String action;
            private String sourcePath;
            private String destPath;
            private bool overwrite;
            private List<String> files = new List<string>();

            public DirectOperation(String action, String sourcePath, String destPath)
            {
                this.action = action;
                this.sourcePath = sourcePath;
                this.destPath = destPath;
            }

            public void setOverwrite(bool overwrite)
            {
                this.overwrite = overwrite;
            }

            public void addFile(String name)
            {
                files.Add(name);
            }

            /// <summary>
            /// Builds a fresh JSON text on every call, so Paste can call it again after
            /// setOverwrite(true) and resend. For example, a delete of two files gives action
            /// "delete", dest_path "", overwrite false and files [{"name":"a"},{"name":"b"}].
            /// </summary>
            public String get()
            {
                JObject jdirectOperation = new JObject();
                jdirectOperation["action"] = action;
                jdirectOperation["source_path"] = sourcePath;
                jdirectOperation["dest_path"] = destPath;
                jdirectOperation["overwrite"] = overwrite;

                JArray jfiles = new JArray();

                foreach (String name in files)
                {
                JObject jfile = new JObject();
                    jfile.Add("name", name);
                    jfiles.Add(jfile);
                }

                jdirectOperation["files"] = jfiles;

                return jdirectOperation.ToString();

            }
        }

        /// <summary>
        /// Pairs a path with an integer access type.
        /// </summary>
        class SecureDoc
        {
            public String path;
            public int accessType;

            public SecureDoc(String path, int accessType)
            {
                this.path = path;
                this.accessType = accessType;
            }
        }

        /// <summary>
        /// Creates the context menu. This can be a single menu item or a tree of them.
        /// </summary>
        /// <returns>
        /// The context menu for the shell context menu.
        /// </returns>
        protected override ContextMenuStrip CreateMenu()
        {
            //  Create the menu strip.
            Bitmap mainIcon = Resource.MenuIcon;
            Bitmap subIcon = Resource.MenuIcon2;

            // The parent submenu is labelled with the name Common returns. Branches below fill it
            // with secondary actions, while primary actions go straight onto the top-level strip.
            String programName = Common.Instance.GetProgramName();

            var parentMenuItem = new ToolStripMenuItem(programName, mainIcon);

            var menu = new ContextMenuStrip();

            // The strip opens with a separator. The early returns below hand back only this
            // separator when the click target does not qualify.
            menu.Items.Add(new ToolStripSeparator());

            // These five items are built up front because both the background branch and the
            // selection branch place them. Where they end up depends on that branch.
            var searchMenuItem = new ToolStripMenuItem(Resource.Search, subIcon);
            searchMenuItem.Click += (sender, args) => Search();

            var searchDeleteFilesMenuItem = new ToolStripMenuItem(Resource.Search_Deleted_files, subIcon);
            searchDeleteFilesMenuItem.Click += (sender, args) => SearchDeletedFiles();

            var disconnectMenuItem = new ToolStripMenuItem(Resource.Disconnect, mainIcon);
            disconnectMenuItem.Click += (sender, args) => Disconnect();

            var configMenuItem = new ToolStripMenuItem(Resource.Settings, subIcon);
            configMenuItem.Click += (sender, args) => Options();

            var registerSecureProgramMenuItem = new ToolStripMenuItem(Resource.Register_Secure_Program, subIcon);
            registerSecureProgramMenuItem.Click += (sender, args) => RegisterSecureProgram();

            // Copies the selection into a list so it can be counted and indexed. If nothing is
            // selected and FolderPath is set, the click was on a folder background.
            List<String> items = new List<string>(SelectedItemPaths);

            if ((String.IsNullOrEmpty(FolderPath) == true) && (items.Count <= 0))
            {
                return menu;
            }

            String itemPath = "";
            if (0 < items.Count)
            {
                itemPath = items[0];
            }
            else if (String.IsNullOrEmpty(FolderPath) == false)
            {
                itemPath = FolderPath;
            }
            else {
                return menu;
            }

            // Only the first selected item, or the background folder, is checked for mounting. If
            // it is not mounted, the menu stays empty apart from the separator.
            if (Common.Instance.IsMounted(itemPath) == false)
            {
                Common.Log.LogWrite(LogCtrl.LogType.Info, String.Format("Not a SMB drive :[{0}]", itemPath));
                return menu;
            }

            // Read once here, because both the background branch and the selection branch use the
            // result.
            bool pastable = IsPastable();

            // A folder background click, with no selection, gets only search, deleted-file search,
            // settings, secure program registration and disconnect.
            if (items.Count == 0 )
            {
                // On a background click, Fast paste sits on the top level and is shown only if the
                // clipboard passes IsPastable. The destination then comes from FolderPath in
                // Paste.
                if (pastable == true)
                {
                    var pasteMenuItem = new ToolStripMenuItem(Resource.Fast_paste, mainIcon);
                    pasteMenuItem.Click += (sender, args) => Paste();
                    menu.Items.Add(pasteMenuItem);
                }

                parentMenuItem.DropDownItems.Add(searchMenuItem);
                parentMenuItem.DropDownItems.Add(searchDeleteFilesMenuItem);
                parentMenuItem.DropDownItems.Add(configMenuItem);
                parentMenuItem.DropDownItems.Add(registerSecureProgramMenuItem);
                menu.Items.Add(disconnectMenuItem);
                menu.Items.Add(parentMenuItem);
                menu.Items.Add(new ToolStripSeparator());

                Common.Log.LogWrite(LogCtrl.LogType.Info, String.Format("[Select : 0] [pastable : {0}] ", pastable));
                return menu;
            }

            // These flags gather what the selection allows. All start false except deletable and
            // compressible, which start true and can only be cleared. A single item that forbids
            // deleting therefore removes Fast delete for the whole selection.
            bool lockable = false;
            bool unlockable = false;

            bool setSecureDocument = false;
            bool updateSecureDocument = false;

            bool startSecureDocumentAccessMode = false;
            bool stopSecureDocumentAccessMode = false;

            bool openWithLockable = false;
            bool openWithSecureDocumentAccessMode = false;

            bool hasRevisions = false;

            bool deletable = true;
            bool compressible = true;

            bool recoverable = false;
            bool purgeable = false;

            bool sharable = false;
            bool stopShare = false;

            bool searchable = false;

            String lockOwner = "";

            bool includeUnaccessibleSecureDoc = false;

            String folderName = "";
            bool includedDirectory = false;
            bool property = false;

            foreach (String path in items)
            {
                // File.GetAttributes is read from disk for every selected path to tell files from
                // folders. One folder anywhere in the selection sets includedDirectory, which
                // later hides Lock, Unlock and Create Web Link.
                bool isDirectory = (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
                if (isDirectory == true)
                {
                    includedDirectory = true;
                }

                // folderName is only filled for a single selection. It holds the text after the
                // last backslash, so Z:\team\Docs gives Docs, and it labels the "under this
                // folder" items.
                if (items.Count == 1)
                {
                    int pos = path.LastIndexOf('\\');
                    if (pos != -1)
                    {
                        folderName = path.Substring(pos + 1);
                    }
                }

                if (isDirectory && items.Count == 1) {
                    searchable = true;
                }

                if (isDirectory == false && items.Count == 1) {
                    property = true;
                }

                // If Common returns null attributes, the item is logged and skipped, and the flags
                // keep the values earlier items gave them.
                Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);
                if (attr == null)
                {
                    Common.Log.LogWrite(LogCtrl.LogType.Warnning, String.Format("[attr is null : {0}]", path));
                    continue;
                }

                if (attr.CanRecover == true) {
                    recoverable = true;
                }

                if (attr.CanPurge == true)
                {
                    purgeable = true;
                }
                // Clears the lock, share and secure-document flags that earlier items set. The
                // continue then skips the rest of the checks for this item, including revisions
                // and lock owner. A later item that is not deleted can still set those flags
                // again.
                if (attr.CanRecover == true || attr.CanPurge == true) {
                    //  삭제 파일 보기 상태에서는 삭제파일에 대한 액션만 보여줌
                    lockable = false;
                    unlockable = false;

                    setSecureDocument = false;

                    sharable = false;
                    stopShare = false;
                    continue;
                }

                // Lock and secure-document rules apply only to files. A selected folder can only
                // affect the sharing, revision and lock-owner checks further down.
                if (isDirectory == false)
                {
                    // With no lock owner, the file can be locked unless it is a secure document
                    // the user cannot access. If the user holds the lock, it can be unlocked. If
                    // anyone else holds it, Fast delete is turned off for the whole selection.
                    if (string.IsNullOrEmpty(attr.LockOwner))
                    {
                        if (attr.IsSecureDocument == false || attr.IsSecureDocumentAccessible() == true)
                        {
                            lockable = true;

                            if (items.Count == 1)
                            {
                                openWithLockable = true;
                            }
                        }
                    }

                    else if (attr.LockOwner.Equals(Common.Instance.GetUserID()))
                    {
                        unlockable = true;
                    }
                    else {
                        deletable = false;
                    }

                    // For a secure document the user can access, the access-mode state picks
                    // either start or stop, and updating registration is offered only for a single
                    // file. A secure document the user cannot access sets
                    // includeUnaccessibleSecureDoc. A plain file, when it is the only selection,
                    // can be registered as secure instead.
                    if (attr.IsSecureDocument == true) {
                        if (attr.IsSecureDocumentAccessible() == true)
                        {

                            if (attr.IsSecureDocumentAccessMode == false)
                            {
                                startSecureDocumentAccessMode = true;

                                if (items.Count == 1)
                                {
                                    openWithSecureDocumentAccessMode = true;
                                }
                            }
                            else
                            {
                                stopSecureDocumentAccessMode = true;
                            }

                            if (items.Count == 1)
                            {
                                updateSecureDocument = true;
                            }
                        }
                        else {

                            includeUnaccessibleSecureDoc = true;
                        }
                    }
                    else if (items.Count == 1)
                    {
                        setSecureDocument = true;
                    }
                }

                // Share, stop share, revisions and the lock-owner label are all limited to a
                // single selection. The same attribute on several items offers none of them.
                if (items.Count == 1 && attr.CanShare == true) {
                    sharable = true;
                }

                if (items.Count == 1 && attr.CanStopShare == true)
                {
                    stopShare = true;
                }

                if (items.Count == 1 && attr.HasRevisions == true)
                {
                    hasRevisions = true;
                }

                if (items.Count == 1 && !string.IsNullOrEmpty(attr.LockOwner)) {
                    lockOwner = attr.LockOwnerFullName;
                }

                // A single secure document the user cannot access also turns off Fast delete and
                // Fast compress.
                if (items.Count == 1 && attr.IsSecureDocument == true && attr.IsSecureDocumentAccessible() == false) {
                    deletable = false;
                    compressible = false;
                }

                // Stops the loop early only when every one of these flags is already set. None of
                // them can change after that, so the remaining items would add nothing to them.
                if ((lockable == true || unlockable == true) &&
                    (setSecureDocument == true || updateSecureDocument == true) &&
                    (sharable == true || stopShare == true) &&
                    property == true &&
                    recoverable == true && purgeable == true &&
                    hasRevisions == true && searchable == true
                )
                {
                    break;
                }
            }

            // Writes every computed flag to the debug log in one block, using the first selected
            // path and the selection count.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("");
            sb.AppendLine("-------------------------------");
            sb.AppendLine(String.Format(@"> select : [{0}], count[{1}]", items[0], items.Count));
            sb.AppendLine(String.Format(@"> includeUnaccessibleSecureDoc [{0}]", includeUnaccessibleSecureDoc));
            sb.AppendLine(String.Format(@"> lockable [{0}]", lockable));
            sb.AppendLine(String.Format(@"> openWithLockable [{0}]", openWithLockable));
            sb.AppendLine(String.Format(@"> startAccessMode [{0}]", startSecureDocumentAccessMode));
            sb.AppendLine(String.Format(@"> openWithAccessMode [{0}]", openWithSecureDocumentAccessMode));
            sb.AppendLine(String.Format(@"> unlockable [{0}]", unlockable));
            sb.AppendLine(String.Format(@"> stopAccessMode [{0}]", stopSecureDocumentAccessMode));
            sb.AppendLine(String.Format(@"> hasRevisions [{0}]", hasRevisions));
            sb.AppendLine(String.Format(@"> deletable [{0}]", deletable));
            sb.AppendLine(String.Format(@"> recoverable [{0}]", recoverable));
            sb.AppendLine(String.Format(@"> pastable [{0}]", pastable));
            sb.AppendLine(String.Format(@"> sharable [{0}]", sharable));
            sb.AppendLine(String.Format(@"> stopShare [{0}]", stopShare));
            sb.AppendLine(String.Format(@"> recoverable [{0}]", recoverable));
            sb.AppendLine(String.Format(@"> purgeable [{0}]", purgeable));
            sb.AppendLine(String.Format(@"> setSecureDocument [{0}]", setSecureDocument));
            sb.AppendLine(String.Format(@"> updateSecureDocument [{0}]", updateSecureDocument));
            sb.AppendLine(String.Format(@"> searchable [{0}]", searchable));
            sb.AppendLine(String.Format(@"> property [{0}]", property));
            sb.AppendLine("-------------------------------");

            Common.Log.LogWrite(LogCtrl.LogType.Debug, sb.ToString());

            // Applied after the loop, so one inaccessible secure document anywhere in the
            // selection removes Lock and Edit for all items, even files that set lockable on their
            // own.
            if (includeUnaccessibleSecureDoc == true)
            {
                lockable = false;
                openWithLockable = false;
            }

            // For a single file, Lock goes into the submenu with the sub icon. For several files
            // it goes onto the top level with the main icon. Start Access Mode below follows the
            // same split.
            if (lockable == true && includedDirectory == false)
            {
                if (items.Count == 1)
                {
                    var lockMenuItem = new ToolStripMenuItem(Resource.Lock, subIcon);
                    lockMenuItem.Click += (sender, args) => Lock();
                    parentMenuItem.DropDownItems.Add(lockMenuItem);
                }
                else {
                    var lockMenuItem = new ToolStripMenuItem(Resource.Lock, mainIcon);
                    lockMenuItem.Click += (sender, args) => Lock();
                    menu.Items.Add(lockMenuItem);

                }
            }

            if (startSecureDocumentAccessMode == true)
            {
                if (items.Count == 1)
                {
                    var startAccessModeMenuItem = new ToolStripMenuItem(Resource.Start_Access_Mode, subIcon);
                    startAccessModeMenuItem.Click += (sender, args) => StartAccessMode();
                    parentMenuItem.DropDownItems.Add(startAccessModeMenuItem);
                }
                else
                {
                    var startAccessModeMenuItem = new ToolStripMenuItem(Resource.Start_Access_Mode, mainIcon);
                    startAccessModeMenuItem.Click += (sender, args) => StartAccessMode();
                    menu.Items.Add(startAccessModeMenuItem);
                }
            }

            // openWithLockable and openWithSecureDocumentAccessMode can only be set for a single
            // file. So Edit and Open with Access Mode never appear for a multi-selection.
            if (openWithLockable == true)
            {
                var openWithLockMenuItem = new ToolStripMenuItem(Resource.Edit, mainIcon);
                openWithLockMenuItem.Click += (sender, args) => OpenWithLock();
                menu.Items.Add(openWithLockMenuItem);
            }

            if (openWithSecureDocumentAccessMode == true)
            {
                var openWithAccessModeMenuItem = new ToolStripMenuItem(Resource.Open_with_Access_Mode, mainIcon);
                openWithAccessModeMenuItem.Click += (sender, args) => OpenWithAccessMode();
                menu.Items.Add(openWithAccessModeMenuItem);
            }

            if (unlockable == true && includedDirectory == false)
            {
                var unlockMenuItem = new ToolStripMenuItem(Resource.Unlock, mainIcon);
                unlockMenuItem.Click += (sender, args) => Unlock();
                menu.Items.Add(unlockMenuItem);
            }

            if (stopSecureDocumentAccessMode == true)
            {
                var stopAccessModeMenuItem = new ToolStripMenuItem(Resource.Stop_Access_Mode, mainIcon);
                stopAccessModeMenuItem.Click += (sender, args) => StopAccessMode();
                menu.Items.Add(stopAccessModeMenuItem);
            }

            if (hasRevisions == true) {
                var revisionsMenuItem = new ToolStripMenuItem(Resource.OpenRevisions, mainIcon);
                revisionsMenuItem.Click += (sender, args) => OpenRevisions();
                menu.Items.Add(revisionsMenuItem);
            }

            // When deleted items are in the selection, recoverable hides delete, compress, paste,
            // share and secure-document registration. The menu then offers only recover and purge,
            // in line with the reset inside the loop.
            if (deletable == true && recoverable == false)
            {
                var deleteMenuItem = new ToolStripMenuItem(Resource.Fast_delete, mainIcon);
                deleteMenuItem.Click += (sender, args) => Delete();
                menu.Items.Add(deleteMenuItem);
            }

            if (compressible == true && recoverable == false)
            {
                var compressMenuItem = new ToolStripMenuItem(Resource.Fast_compress, mainIcon);
                compressMenuItem.Click += (sender, args) => Compress();
                menu.Items.Add(compressMenuItem);
            }

            if (pastable == true && recoverable == false)
            {
                var pasteMenuItem = new ToolStripMenuItem(Resource.Fast_paste, mainIcon);
                pasteMenuItem.Click += (sender, args) => Paste();
                menu.Items.Add(pasteMenuItem);
            }

            if (sharable == true && recoverable == false)
            {
                var sharableMenuItem = new ToolStripMenuItem(Resource.ShareFolder, subIcon);
                sharableMenuItem.Click += (sender, args) => Share();
                parentMenuItem.DropDownItems.Add(sharableMenuItem);
            }

            if (stopShare == true && recoverable == false)
            {
                var stopShareMenuItem = new ToolStripMenuItem(Resource.StopShareFolder, subIcon);
                stopShareMenuItem.Click += (sender, args) => StopShare();
                parentMenuItem.DropDownItems.Add(stopShareMenuItem);

                var setPermissionMenuItem = new ToolStripMenuItem(Resource.SetPermission, subIcon);
                setPermissionMenuItem.Click += (sender, args) => SetPermission();
                parentMenuItem.DropDownItems.Add(setPermissionMenuItem);
            }


            // Recover and purge are not hidden by any other flag. A selection mixing deleted and
            // live items can show them next to actions that only some items allow.
            if (recoverable == true)
            {
                var recoverMenuItem = new ToolStripMenuItem(Resource.RecoverDeletedFile, mainIcon);
                recoverMenuItem.Click += (sender, args) => RecoverDeletedFile();
                menu.Items.Add(recoverMenuItem);
            }

            if (purgeable == true)
            {
                var purgeMenuItem = new ToolStripMenuItem(Resource.PurgeDeletedFile, mainIcon);
                purgeMenuItem.Click += (sender, args) => PurgeDeletedFile();
                menu.Items.Add(purgeMenuItem);
            }

            if (setSecureDocument == true && recoverable == false)
            {
                var setSecureDocumentMenuItem = new ToolStripMenuItem(Resource.RegisterSecureDocument, subIcon);
                setSecureDocumentMenuItem.Click += (sender, args) => SetSecureDocument();
                parentMenuItem.DropDownItems.Add(setSecureDocumentMenuItem);
            }

            // Update uses the same SetSecureDocument handler as Register. Only the label and the
            // condition differ.
            if (updateSecureDocument == true && recoverable == false)
            {
                var updateSecureDocumentMenuItem = new ToolStripMenuItem(Resource.Update_Secure_Document, subIcon);
                updateSecureDocumentMenuItem.Click += (sender, args) => SetSecureDocument();
                parentMenuItem.DropDownItems.Add(updateSecureDocumentMenuItem);
            }

            // Unless the selection is a single folder, the generic search items are used. For a
            // single folder, three folder-scoped items replace them. Their labels put folderName
            // after the phrase in en-US and before it in any other UI culture, so a folder named
            // Docs gives "<phrase> Docs" or "Docs <phrase>".
            if (searchable == false)
            {
                parentMenuItem.DropDownItems.Add(searchMenuItem);
                parentMenuItem.DropDownItems.Add(searchDeleteFilesMenuItem);
            }
            else if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US") == false)
            {

                var showLockedFilesMenu = new ToolStripMenuItem(String.Format("{0} {1}", folderName, Resource.Show_locked_files_under), subIcon);
                showLockedFilesMenu.Click += (sender, args) => LockedFiles();
                parentMenuItem.DropDownItems.Add(showLockedFilesMenu);

                var searchUnderPathMenu = new ToolStripMenuItem(String.Format("{0} {1}", folderName, Resource.Search_files_under), subIcon);
                searchUnderPathMenu.Click += (sender, args) => SearchUnderPath();
                parentMenuItem.DropDownItems.Add(searchUnderPathMenu);

                var searchDeleteFilesMenuItemUnderPath = new ToolStripMenuItem(String.Format("{0} {1}", folderName,Resource.Search_Deleted_files_under), subIcon);
                searchDeleteFilesMenuItemUnderPath.Click += (sender, args) => SearchDeletedFilesUnderPath();
                parentMenuItem.DropDownItems.Add(searchDeleteFilesMenuItemUnderPath);
            }
            else
            {

                var showLockedFilesMenu = new ToolStripMenuItem(String.Format("{0} {1}", Resource.Show_locked_files_under, folderName), subIcon);
                showLockedFilesMenu.Click += (sender, args) => LockedFiles();
                parentMenuItem.DropDownItems.Add(showLockedFilesMenu);

                var searchUnderPathMenu = new ToolStripMenuItem(String.Format("{0} {1}", Resource.Search_files_under, folderName), subIcon);
                searchUnderPathMenu.Click += (sender, args) => SearchUnderPath();
                parentMenuItem.DropDownItems.Add(searchUnderPathMenu);

                var searchDeleteFilesMenuItemUnderPath = new ToolStripMenuItem(String.Format("{0} {1}", Resource.Search_Deleted_files_under, folderName), subIcon);
                searchDeleteFilesMenuItemUnderPath.Click += (sender, args) => SearchDeletedFilesUnderPath();
                parentMenuItem.DropDownItems.Add(searchDeleteFilesMenuItemUnderPath);
            }

            // Create Web Link is offered only when no folder is selected and Common reports a
            // cloud service. items.Count is always at least 1 at this point.
            if (items.Count >= 1 && includedDirectory == false && Common.Instance.IsCloudService() == true)
            {
                var createWebLinkMenuItem = new ToolStripMenuItem(Resource.Create_Web_Link, subIcon);
                createWebLinkMenuItem.Click += (sender, args) => CreateWebLink();
                parentMenuItem.DropDownItems.Add(createWebLinkMenuItem);
            }

            // Settings always goes last in the submenu. Property, shown only for a single file,
            // goes onto the top level.
            parentMenuItem.DropDownItems.Add(configMenuItem);
            if (property == true)
            {
                var propertyMenuItem = new ToolStripMenuItem(Resource.Property, mainIcon);
                propertyMenuItem.Click += (sender, args) => Property();
                menu.Items.Add(propertyMenuItem);
            }

            // This item shows who holds the lock and has no Click handler, so it only informs. The
            // text is English for en-US and Korean otherwise.
            if (!String.IsNullOrEmpty(lockOwner)) {
                if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US") == true)
                {
                    var lockOwnerMenu = new ToolStripMenuItem(String.Format("Locked by {0}", lockOwner));
                    menu.Items.Add(lockOwnerMenu);
                }
                else
                {
                    var lockOwnerMenu = new ToolStripMenuItem(String.Format("{0}님이 편집 중", lockOwner));
                    menu.Items.Add(lockOwnerMenu);
                }

            }

            // The tail order is fixed: a separator, Disconnect, the program's submenu, then a
            // closing separator.
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(disconnectMenuItem);
            menu.Items.Add(parentMenuItem);
            menu.Items.Add(new ToolStripSeparator());

            return menu;
        }

        /// <summary>
        /// Turns a DirectOperation result or finish code into a warning for the user. Most messages
        /// name errFile and follow the en-US or non-en-US culture check. Locked source and locked
        /// destination give the same text. Each permission code shares one message without a file
        /// name, and each system-file code shares one too.
        /// </summary>
        private void showDirectOperationError(String action, int error, String errFile)
        {
            switch (error)
            {
                case Common.DIRECTOPERATION_LOCKED_SOURCE:
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US") == true)
                    {
                        Common.Instance.ShowExclamation(String.Format("Operation has failed because '{0}' is locked", errFile));
                    }
                    else {
                        Common.Instance.ShowExclamation(String.Format("{0}이(가) 편집모드로 잠겨있어 진행할 수 없습니다.", errFile));
                    }

                    break;
                case Common.DIRECTOPERATION_LOCKED_DESTINATION:
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US") == true)
                    {
                        Common.Instance.ShowExclamation(String.Format("Operation has failed because '{0}' is locked", errFile));
                    }
                    else
                    {
                        Common.Instance.ShowExclamation(String.Format("{0}이(가) 편집모드로 잠겨있어 진행할 수 없습니다.", errFile));
                    }
                    break;
                case Common.DIRECTOPERATION_STILL_RUNNING:
                    Common.Instance.ShowExclamation(Resource.Previous_job_still_running_);
                    break;
                case Common.DIRECTOPERATION_IO_FAIL:
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US") == true)
                    {
                        Common.Instance.ShowExclamation(String.Format("Operation has failed because can't process '{0}'", errFile));
                    }
                    else {
                        Common.Instance.ShowExclamation(String.Format("{0}을(를) 처리하는 동안 문제가 발생했습니다.", errFile));
                    }
                    break;
                case Common.DIRECTOPERATION_SOURCE_IS_SYSTEM:
                case Common.DIRECTOPERATION_FILE_IS_SYSTEM:
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US") == true)
                    {
                        Common.Instance.ShowExclamation(String.Format("Operation has failed because '{0}' is a system file or folder", errFile));
                    }
                    else {
                        Common.Instance.ShowExclamation(String.Format("{0}는(은) 시스템 폴더 또는 파일이므로 진행할 수 없습니다.", errFile));
                    }
                    break;
                case Common.DIRECTOPERATION_NO_PERMISSION_FOR_SOURCE:
                case Common.DIRECTOPERATION_NO_PERMISSION_FOR_DEST:
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US") == true)
                    {
                        Common.Instance.ShowExclamation("Operation has failed because you have no permission to do that");
                    }
                    else
                    {
                        Common.Instance.ShowExclamation("권한이 없어 처리할 수 없습니다");
                    }
                    break;
                case Common.DIRECTOPERATION_CONTAINS_SECURE_DOCS:
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US") == true)
                    {
                        Common.Instance.ShowExclamation(String.Format("'{0}' includes secure documents that can't be procssed", errFile));
                    }
                    else {
                        Common.Instance.ShowExclamation(String.Format("'{0}'은(는) 보안문서들을 포함하고 있어 처리할 수 없습니다", errFile));
                    }
                    break;
                case Common.DIRECTOPERATION_SECURE_DOC:
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US") == true)
                    {
                        Common.Instance.ShowExclamation(String.Format("'{0}' is the secure document that can't be processed", errFile));
                    }
                    else {
                        Common.Instance.ShowExclamation(String.Format("'{0}'은(는) 보안문서이므로 처리할 수 없습니다", errFile));
                    }
                    break;
                // Codes not listed here, including success codes, show nothing.
                default:
                    break;

            }
        }

        /// <summary>
        /// Copies or moves the clipboard's files into the target folder through one DirectOperation
        /// request. An overwrite conflict is resolved by asking the user and resending. A
        /// background thread then polls until the job ends.
        /// </summary>
        private void Paste()
        {
            // The drop effect sets Copied.Action, and cut wins when both bits are set. If the
            // format is missing, Action keeps whatever value Copied already held. A drop effect
            // with neither bit ends the paste without doing anything.
            if (Clipboard.GetDataObject().GetDataPresent("Preferred Dropeffect"))
            {
                DragDropEffects dropEffect = (DragDropEffects)((Stream)Clipboard.GetData("Preferred Dropeffect")).ReadByte();

                if ((dropEffect & DragDropEffects.Move) == DragDropEffects.Move)
                {
                    Common.Instance.Copied.Action = "cut";
                }
                else if ((dropEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                {
                    Common.Instance.Copied.Action = "copy";    
                }
                else {
                    return;
                }
            }

            // Copied is reset before it is refilled, so names from an earlier paste, delete or
            // compress are not sent again.
            Common.Instance.Copied.Path = "";
            Common.Instance.Copied.Names.Clear();

            // The source folder comes from the first file only, found by passing its last
            // backslash index to SubstringEx. Every file adds only its name. So Z:\a\x.txt and
            // Z:\a\y.txt give Path Z:\a and the names x.txt and y.txt.
            foreach (String file in Clipboard.GetFileDropList()) {
                   
                int pos = file.LastIndexOf("\\");

                if (Common.Instance.Copied.Path.IsEmpty() == true)
                {
                    Common.Instance.Copied.Path = file.SubstringEx(0, pos);
                }

                Common.Instance.Copied.Names.Add(file.Substring(pos + 1));
            }

            // Only "copy" stays a copy. Any other Action, including "cut", is sent as "move".
            String action = Common.Instance.Copied.Action.Equals("copy") ? "copy" : "move";
            String destDir = FolderPath;

            // A background click pastes into FolderPath. Otherwise the first selected item is
            // used: a folder as it is, or a file's parent folder.
            if (String.IsNullOrEmpty(destDir) == true && SelectedItemPaths != null)
            {
                foreach (String file in SelectedItemPaths)
                {
                    destDir = file;
                    bool isDirectory = (File.GetAttributes(destDir) & FileAttributes.Directory) == FileAttributes.Directory;
                    if (!isDirectory)
                    {
                        int pos = destDir.LastIndexOf("\\");
                        destDir = destDir.SubstringEx(0, pos);
                    }
                    break;
                }
            }

            DirectOperation directOperation = new DirectOperation(action, Common.Instance.Copied.Path, destDir);

            foreach (String name in Common.Instance.Copied.Names)
            {
                directOperation.addFile(name);
            }

            // The clipboard is cleared before the request is sent. Even if the operation fails,
            // IsPastable will then reject the same files on the next menu.
            Clipboard.Clear();

            // An empty reply counts as a general failure. A non-empty reply must be JSON holding
            // result_code and err_file.
            String contents = LugClientNetWrapper.DirectOperation(directOperation.get());

            if (String.IsNullOrEmpty(contents))
            {
                Common.Instance.ShowError(Resource.Operation_has_failed);
                return;
            }

            JObject jret = JObject.Parse(contents);
            int resultCode = (int)jret["result_code"];
            String errFile = (String)jret["err_file"];

            if (resultCode != 0)
            {
                // When the destination already has files with those names, the user is asked with
                // No as the default. On Yes the same request is rebuilt with overwrite true and
                // sent once more. A retry code of -1 shows a general failure, and any other
                // non-zero code is explained by showDirectOperationError.
                if (resultCode == Common.DIRECTOPERATION_DESTINATION_EXISTS)
                {
                    if (Common.Instance.ShowQuestion(Resource.Same_files_exists_in_the_destination_directory__Do_you_want_to_overwrite_, MessageBoxDefaultButton.Button2) != System.Windows.Forms.DialogResult.Yes)
                    {
                        return;
                    }

                    directOperation.setOverwrite(true);

                    contents = LugClientNetWrapper.DirectOperation(directOperation.get());

                    JObject jretry = JObject.Parse(contents);
                    resultCode = (int)jretry["result_code"];
                    errFile = (String)jretry["err_file"];

                    if(resultCode == -1)
                    {
                        Common.Instance.ShowError(Resource.Operation_has_failed);
                        return;
                    }

                    if (resultCode != 0)
                    {
                        showDirectOperationError(action, resultCode, errFile);
                        return;
                    }

                }
                else {
                    showDirectOperationError(action, resultCode, errFile);
                    return;
                }
            }


            // Runs on its own thread so the Explorer menu callback returns at once. Every second
            // it asks CheckDirectOperationRunning for progress. An empty reply or finish_code 0
            // ends quietly with a refresh. Any code other than DIRECTOPERATION_RUNNING ends with
            // an error message. The loop has no limit on how long it polls.
            new Thread(() =>
            {
            if (action.Equals("copy")){
            LugClientNetWrapper.ShowIntermediateProgress(Resource.Copying___, Resource.Copying_files___);
            }
            else {
            LugClientNetWrapper.ShowIntermediateProgress(Resource.Moving___, Resource.Moving_files___);
            }

                int finishCode;
                while (true)
                {
                    Thread.Sleep(1000);

                    String progress = LugClientNetWrapper.CheckDirectOperationRunning();

                    if (String.IsNullOrEmpty(progress))
                    {
                        LugClientNetWrapper.HideProgress();
                        Common.Instance.RefreshExplorer();
                        return;
                    }

                    JObject j = JObject.Parse(progress);
                    // A reply whose result is false is ignored, and polling goes on.
                    if ((bool)j["result"] == true)
                    {
                        finishCode = (int)j["finish_code"];
                        errFile = (String)j["err_file"];

                        if (finishCode == 0)
                        {
                            LugClientNetWrapper.HideProgress();
                            Common.Instance.RefreshExplorer();
                            return;
                        }

                        if (finishCode != Common.DIRECTOPERATION_RUNNING)
                        {
                            break;
                        }
                    }
                }

                LugClientNetWrapper.HideProgress();
                showDirectOperationError(action, finishCode, errFile);

                Common.Instance.RefreshExplorer();
                return;

            }).Start();

            // Copied is cleared right after the thread starts. The thread only uses action and
            // errFile, so clearing Copied does not affect it.
            Common.Instance.Copied.Names.Clear();
            Common.Instance.Copied.Path = "";
        }

        /// <summary>
        /// Deletes the selected items through one DirectOperation request. Source folder and names
        /// are split from the paths just as in Paste, and the destination is empty. The user must
        /// confirm before anything is sent, and a background thread then polls until the job ends.
        /// </summary>
        private void Delete()
        {
            Common.Instance.Copied.Path = "";
            Common.Instance.Copied.Names.Clear();

            if (SelectedItemPaths != null)
            {
                foreach (String file in SelectedItemPaths)
                {
                    int pos = file.LastIndexOf("\\");
                    if (Common.Instance.Copied.Path.IsEmpty() == true)
                    {
                        Common.Instance.Copied.Path = file.SubstringEx(0, pos);
                    }

                    Common.Instance.Copied.Names.Add(file.Substring(pos + 1));
                }
            }

            String action = "delete";
            DirectOperation directOperation = new DirectOperation(action, Common.Instance.Copied.Path, "");

            foreach (String name in Common.Instance.Copied.Names)
            {
                directOperation.addFile(name);
            }

            // The request is built first and only sent on Yes. No is the default button, so
            // pressing Enter cancels. Copied keeps the names if the user cancels.
            if (Common.Instance.ShowQuestion(Resource.Selected_files_or_directories_will_be_deleted__Are_you_sure_to_delete_, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }

            String contents = LugClientNetWrapper.DirectOperation(directOperation.get());

            if (String.IsNullOrEmpty(contents))
            {
                Common.Instance.ShowError(Resource.Operation_has_failed);
                return;
            }

            JObject jret = JObject.Parse(contents);
            int resultCode = (int)jret["result_code"];
            String errFile = (String)jret["err_file"];

            if (resultCode != 0)
            {
                showDirectOperationError(action, resultCode, errFile);
                return;
            }

            new Thread(() =>
            {
            LugClientNetWrapper.ShowIntermediateProgress(Resource.Deleting___, Resource.Deleting_files___);

                int finishCode;
                while (true)
                {
                    Thread.Sleep(1000);

                    String progress = LugClientNetWrapper.CheckDirectOperationRunning();

                    if (String.IsNullOrEmpty(progress))
                    {
                        LugClientNetWrapper.HideProgress();
                        Common.Instance.RefreshExplorer();
                        return;
                    }

                    JObject j = JObject.Parse(progress);
                    if ((bool)j["result"] == true)
                    {
                        finishCode = (int)j["finish_code"];
                        errFile = (String)j["err_file"];

                        if (finishCode == 0)
                        {
                            LugClientNetWrapper.HideProgress();
                            Common.Instance.RefreshExplorer();
                            return;
                        }

                        if (finishCode != Common.DIRECTOPERATION_RUNNING)
                        {
                            break;
                        }
                    }
                }

                LugClientNetWrapper.HideProgress();
                showDirectOperationError(action, finishCode, errFile);

                Common.Instance.RefreshExplorer();
                return;

            }).Start();

            Common.Instance.Copied.Names.Clear();
            Common.Instance.Copied.Path = "";
        }

        /// <summary>
        /// Compresses the selected items through one DirectOperation request built like Delete's,
        /// but with no confirmation. Once the request is accepted, a background thread polls until
        /// the job ends.
        /// </summary>
        private void Compress()
        {
            Common.Instance.Copied.Path = "";
            Common.Instance.Copied.Names.Clear();

            if (SelectedItemPaths != null)
            {
                foreach (String file in SelectedItemPaths)
                {
                    int pos = file.LastIndexOf("\\");
                    if (Common.Instance.Copied.Path.IsEmpty() == true)
                    {
                        Common.Instance.Copied.Path = file.SubstringEx(0, pos);
                    }

                    Common.Instance.Copied.Names.Add(file.Substring(pos + 1));
                }
            }

            String action = "compress";
            DirectOperation directOperation = new DirectOperation(action, Common.Instance.Copied.Path, "");

            foreach (String name in Common.Instance.Copied.Names)
            {
                directOperation.addFile(name);
            }

            String contents = LugClientNetWrapper.DirectOperation(directOperation.get());

            if (String.IsNullOrEmpty(contents))
            {
                Common.Instance.ShowError(Resource.Operation_has_failed);
                return;
            }

            JObject jret = JObject.Parse(contents);
            int resultCode = (int)jret["result_code"];
            String errFile = (String)jret["err_file"];

            if (resultCode != 0)
            {
                showDirectOperationError(action, resultCode, errFile);
                return;
            }

            new Thread(() =>
            {

                // The same polling loop as in Paste and Delete: one check per second until there
                // is an empty reply, a finish code of 0, or any code other than
                // DIRECTOPERATION_RUNNING.
                LugClientNetWrapper.ShowIntermediateProgress(Resource.Compressing___, Resource.Compressing_files___);

                    int finishCode;
                    while (true)
                    {

                        Thread.Sleep(1000);

                        String progress = LugClientNetWrapper.CheckDirectOperationRunning();

                        if (String.IsNullOrEmpty(progress))
                        {
                            LugClientNetWrapper.HideProgress();
                            Common.Instance.RefreshExplorer();
                            return;
                        }

                        JObject j = JObject.Parse(progress);
                        if ((bool)j["result"] == true)
                        {
                            finishCode = (int)j["finish_code"];
                            errFile = (String)j["err_file"];

                            if (finishCode == 0)
                            {
                                LugClientNetWrapper.HideProgress();
                                Common.Instance.RefreshExplorer();
                                return;
                            }

                            if (finishCode != Common.DIRECTOPERATION_RUNNING)
                            {
                                break;
                            }
                        }

                    }

                    LugClientNetWrapper.HideProgress();
                    showDirectOperationError(action, finishCode, errFile);

                    Common.Instance.RefreshExplorer();
                    return;
                }).Start();            

            Common.Instance.Copied.Names.Clear();
            Common.Instance.Copied.Path = "";
        }

        /// <summary>
        /// Opens a file after locking it for editing. If it is a secure document not yet in access
        /// mode, access mode is started first. The menu only offers this for a single file, but the
        /// loop would process every selected path. Explorer is refreshed afterwards unless an early
        /// return leaves the method.
        /// </summary>
        private void OpenWithLock()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {

                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);
                    if (attr != null && attr.IsSecureDocument == true && attr.IsSecureDocumentAccessible() == false) {
                        Common.Instance.ShowError(Resource.You_have_no_permission_to_access_to_this_secure_document);
                        return;
                    }

                    // Only files with no lock owner are handled. A file already locked by anyone
                    // is skipped without a message.
                    if (attr != null && string.IsNullOrEmpty(attr.LockOwner))
                    {
                        // A revision is created before the lock is taken. Its result is not
                        // checked, so a failed revision does not stop the edit.
                        LugClientNetWrapper.CreateRevision(path, "");

                        String contents = LugClientNetWrapper.OpenWithLock(path);
                        if (String.IsNullOrEmpty(contents))
                        {
                            Common.Instance.ShowError(Resource.Failed_to_open_with_a_lock);
                            return;
                        }

                        // The lock counts as taken only when the reply has both result and locked
                        // set to true.
                        JObject j = JObject.Parse(contents);

                        if ((bool)j["result"] == false || (bool)j["locked"] == false)
                        {
                            Common.Instance.ShowError(Resource.Failed_to_open_with_a_lock);
                            return;
                        }

                        // If access mode cannot be started, the lock just taken is released, so a
                        // failed open does not leave the file locked.
                        if (attr.IsSecureDocument == true && attr.IsSecureDocumentAccessible() == true && attr.IsSecureDocumentAccessMode == false)
                        {
                            String ret = LugClientNetWrapper.StartSecureDocAccessMode(path, attr.SecureDocumentAccessType);
                            if (String.IsNullOrEmpty(ret) || ret.Equals("success") == false)
                            {
                                LugClientNetWrapper.Unlock(path, false);
                                Common.Instance.ShowError(Resource.Failed_to_open_with_a_lock);
                                return;
                            }
                        }

                        try
                        {
                            // Waits half a second before opening the file with its associated
                            // program. On the HResult checked below, the shell's "Open With"
                            // dialog is shown instead.
                            Thread.Sleep(500);
                            Process.Start(path);
                        }
                        catch (Exception err)
                        {
                            // Only this one HResult leads to the "Open With" dialog. Any other
                            // exception from Process.Start is shown, and the file stays locked.
                            if (err.HResult == -2147467259)
                            {
                                try
                                {
                                    Process.Start("RUNDLL32.EXE", "shell32.dll,OpenAs_RunDLL " + path);
                                }
                                catch (Exception e)
                                {
                                    Common.Instance.ShowError(Resource.Failed_to_open_with_a_lock + ". " + e.ToString());
                                }
                            }
                            else
                            {
                                Common.Instance.ShowError(Resource.Failed_to_open_with_a_lock + ". " + err.ToString());
                            }
                        }
                    }
                }

                Common.Instance.RefreshExplorer();
            }

            return;
        }

        /// <summary>
        /// Opens a file in access mode without locking it. A secure document the user cannot access
        /// stops everything with an error. Files already in access mode are skipped.
        /// OpenWithAccessMode must succeed and StartSecureDocAccessMode must reply "success" before
        /// the file is launched.
        /// </summary>
        private void OpenWithAccessMode()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);

                    if (attr != null && attr.IsSecureDocument == true && attr.IsSecureDocumentAccessible() == false)
                    {
                        Common.Instance.ShowError(Resource.You_have_no_permission_to_access_to_this_secure_document);
                        return;
                    }

                    if (attr != null && attr.IsSecureDocumentAccessMode == false)
                    {
                        bool ret = LugClientNetWrapper.OpenWithAccessMode(path);

                        if (ret == false)
                        {
                            Common.Instance.ShowError(Resource.Failed_to_open_with_the_access_mode);
                            return;
                        }

                        String accessModeRet = LugClientNetWrapper.StartSecureDocAccessMode(path, attr.SecureDocumentAccessType);

                        if (String.IsNullOrEmpty(accessModeRet))
                        {
                            Common.Instance.ShowError(Resource.Failed_to_open_with_the_access_mode);
                            return;
                        }

                        if (accessModeRet.Equals("success") == false)
                        {
                            Common.Instance.ShowError(Resource.Failed_to_open_with_the_access_mode);
                            return;
                        }

                        try
                        {
                            Thread.Sleep(500);
                            Process.Start(path);
                        }
                        catch (Exception err)
                        {
                            // The same fallback as in OpenWithLock: this HResult leads to the
                            // "Open With" dialog, and any other exception is shown with its
                            // details. No lock needs to be rolled back here.
                            if (err.HResult == -2147467259)
                            {
                                try
                                {
                                    Process.Start("RUNDLL32.EXE", "shell32.dll,OpenAs_RunDLL " + path);
                                }
                                catch (Exception e)
                                {
                                    Common.Instance.ShowError(Resource.Failed_to_open_with_the_access_mode + ". " + e.ToString());
                                }
                            }
                            else
                            {
                                Common.Instance.ShowError(Resource.Failed_to_open_with_the_access_mode + ". " + err.ToString());
                            }
                        }
                    }
                }

                Common.Instance.RefreshExplorer();
            }

            return;
        }

        /// <summary>
        /// Releases the user's own locks on the selected files. It first gathers the paths the user
        /// holds locked, then unlocks each one behind a progress window. One error is reported at
        /// the end if any unlock failed.
        /// </summary>
        private void Unlock()
        {
            if (SelectedItemPaths != null)
            {
                List<String> unlockablePaths = new List<string>();
                foreach (String path in SelectedItemPaths)
                {
                    bool isDirectory = (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);

                    if (attr != null && !string.IsNullOrEmpty(attr.LockOwner) && attr.LockOwner.Equals(Common.Instance.GetUserID()) && isDirectory == false)
                    {
                        unlockablePaths.Add(path);
                    }
                }

                // Progress is count divided by total, times 100, and is reported before each file.
                // Four files show 0, 25, 50 and 75. 100 is never shown, because HideProgress
                // closes the window.
                int progressCount = 0;
                bool failed = false;

                LugClientNetWrapper.ShowProgress(Resource.Unlocking_files___);

                foreach (String path in unlockablePaths)
                {
                    if (progressCount == 0)
                    {
                        LugClientNetWrapper.SetProgress(path, 0);
                    }
                    else {
                        LugClientNetWrapper.SetProgress(path, ((double)progressCount / unlockablePaths.Count) * 100);
                    }

                    // Attributes are read again just before each unlock, so a lock that changed
                    // since the first pass is skipped.
                    bool isDirectory = (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);

                    if (attr != null && !string.IsNullOrEmpty(attr.LockOwner) && attr.LockOwner.Equals(Common.Instance.GetUserID()) && isDirectory == false)
                    {
                        if (LugClientNetWrapper.Unlock(path, false) == false)
                        {
                            failed = true;
                        }

                        // Uses the attributes read before the unlock. A secure document still in
                        // access mode also leaves access mode, whether or not the unlock worked.
                        if (attr != null && attr.IsSecureDocument == true && attr.IsSecureDocumentAccessMode == true)
                        {
                            LugClientNetWrapper.FinishSecureDocAccessMode(path);
                        }
                    }

                    progressCount++;
                }

                LugClientNetWrapper.HideProgress();

                if (failed == true)
                {
                    Common.Instance.ShowError(Resource.Some_of_the_files_has_been_failed_to_unlock);
                }
            }


            Common.Instance.RefreshExplorer();
        }

        /// <summary>
        /// Asks the client for a web link to the selection. If any selected file is a secure
        /// document the user cannot access, the whole request stops with an error. Folders and
        /// files with no attributes are left out of the secure list only. Any reply other than
        /// "success" shows an error.
        /// </summary>
        private void CreateWebLink()
        {
            if (SelectedItemPaths != null)
            {
                List<String> securePathList = new List<string>();

                foreach (String path in SelectedItemPaths) {

                    bool isDirectory = (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
                    if (isDirectory == true)
                    {
                        continue;
                    }

                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, false);
                    if (attr == null)
                    {
                        continue;
                    }

                    if (attr.IsSecureDocument == false) 
                    {
                        continue;
                    }

                    if (attr.IsSecureDocumentAccessible() == false) {
                        Common.Instance.ShowError(Resource.There_is_at_least_one_secure_document_which_you_can_t_access_it);
                        return;
                    }

                    securePathList.Add(path);
                }

                JObject jsecuredocsobj = new JObject();
                JObject jdocsObj = new JObject();
                JArray jdocs = new JArray();

                // A string stays empty when its list has no entries. With no secure documents
                // selected, jsonSecureDocs is sent as an empty string rather than as JSON.
                String jsonDocs = "";
                String jsonSecureDocs = "";

                if (securePathList.Count > 0)
                {
                    JArray jsecdocs = new JArray();

                    foreach (String path in securePathList)
                    {
                        JObject jsecuredocinfo = new JObject();
                        jsecuredocinfo["path"] = path;
                        jsecdocs.Add(jsecuredocinfo);
                    }

                    jsecuredocsobj["files"] = jsecdocs;
                    jsonSecureDocs = jsecuredocsobj.ToString();
                }

                // Every selected path goes into jsonDocs, folders included, even though folders
                // were left out of the secure-document list above.
                foreach (String path in SelectedItemPaths)
                {
                    JObject jdocinfo = new JObject();
                    jdocinfo["path"] = path;
                    jdocs.Add(jdocinfo);
                }

                if (jdocs.Count > 0)
                {
                    jdocsObj["files"] = jdocs;
                    jsonDocs = jdocsObj.ToString();
                }


                String ret = LugClientNetWrapper.CreateWebLink(jsonDocs, jsonSecureDocs);

                if (String.IsNullOrEmpty(ret))
                {
                    Common.Instance.ShowError(Resource.You_can_t_create_a_web_link_);
                    return;
                }

                if (ret.Equals("success") == false)
                {
                    Common.Instance.ShowError(Resource.You_can_t_create_a_web_link_);
                    return;
                }
            }
        }

        /// <summary>
        /// Ends access mode for selected secure documents the user can access. Files the user holds
        /// locked are unlocked first and then leave access mode. The rest only leave access mode.
        /// One progress count covers both groups, so three locked and one unlocked file show 0, 25,
        /// 50 and 75.
        /// </summary>
        private void StopAccessMode()
        {
            if (SelectedItemPaths != null)
            {
                List<String> unlockablePaths = new List<string>();
                List<String> notlockablePaths = new List<string>();

                foreach (String path in SelectedItemPaths)
                {
                    bool isDirectory = (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);

                    // The checks do not look at IsSecureDocumentAccessMode. A document that is not
                    // in access mode still gets FinishSecureDocAccessMode, and an unlock if the
                    // user holds its lock.
                    if (attr != null && attr.IsSecureDocument == true && attr.IsSecureDocumentAccessible() && attr.IsSecureDocument == true && isDirectory == false)
                    {
                        if (!string.IsNullOrEmpty(attr.LockOwner) && attr.LockOwner.Equals(Common.Instance.GetUserID()) == true)
                        {
                            unlockablePaths.Add(path);
                        }
                        else {
                            notlockablePaths.Add(path);
                        }
                    }
                }

                int count = 0;
                bool failed = false;

                LugClientNetWrapper.ShowProgress(Resource.Stop_accessing_the_secure_documents___);

                int total = unlockablePaths.Count + notlockablePaths.Count;
                foreach (String path in unlockablePaths)                 {

                    if (count == 0){
                    LugClientNetWrapper.SetProgress(path, 0);
                    }
                    else {
                    LugClientNetWrapper.SetProgress(path, ((double)count / total) * 100);
                    }

                    if (LugClientNetWrapper.Unlock(path, false) == false)
                    {
                        failed = true;
                    }
                    // Unlock failures set the error flag, but the result of
                    // FinishSecureDocAccessMode is not checked anywhere in this method.
                    LugClientNetWrapper.FinishSecureDocAccessMode(path);
                    count++;
                }

                foreach (String path in notlockablePaths)                
                {
                    if (count == 0)
                    {
                        LugClientNetWrapper.SetProgress(path, 0);
                    }
                    else
                    {
                        LugClientNetWrapper.SetProgress(path, ((double)count / total) * 100);
                    }

                    LugClientNetWrapper.FinishSecureDocAccessMode(path);
                    count++;
                }

                LugClientNetWrapper.HideProgress();

                if (failed == true) {
                    Common.Instance.ShowError(Resource.Some_of_the_files_has_failed_to_stop_the_access_mode);
                }
            }

            Common.Instance.RefreshExplorer();
        }

        /// <summary>
        /// Shows properties for the first selected path only. The menu offers this only for a
        /// single file.
        /// </summary>
        private void Property()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    LugClientNetWrapper.FileProperty(path);
                    break;
                }
            }

            return;
        }
        
        /// <summary>
        /// Asks once for each selected path, with No as the default. On Yes it creates the shared
        /// folder and then sets permissions with true. Each step reports its own error, and
        /// permissions are still set even if creating the share failed.
        /// </summary>
        private void Share()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    if (Common.Instance.ShowQuestion(Resource.Do_you_want_to_sharing_the_folder_, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        if (LugClientNetWrapper.CreateSharedFolder(path) == false)
                        {
                            Common.Instance.ShowError(Resource.The_sharing_the_folder_has_been_failed);
                        }

                        if (LugClientNetWrapper.SetFolderPermission(path, true) == false)
                        {
                            Common.Instance.ShowError(Resource.Setting_permissions_for_the_shared_folder_has_been_failed);
                        }
                    }
                }
            }

            Common.Instance.RefreshExplorer();
        }

        /// <summary>
        /// Opens the revision list for the first selected path only.
        /// </summary>
        private void OpenRevisions()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    LugClientNetWrapper.OpenRevisions(path);
                    break;
                }
            }
        }

        /// <summary>
        /// Asks once for each selected path, with No as the default, and removes the share on Yes.
        /// </summary>
        private void StopShare()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    if (Common.Instance.ShowQuestion(Resource.Do_you_want_to_stop_sharing_the_folder_, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        if (LugClientNetWrapper.RemoveSharedFolder(path) == false)
                        {
                            Common.Instance.ShowError(Resource.The_stop_sharing_the_folder_has_been_failed);
                        }
                    }
                }
            }

            Common.Instance.RefreshExplorer();
        }

        /// <summary>
        /// Calls SetFolderPermission with false for every selected path, where Share passes true.
        /// Each failure shows its own error.
        /// </summary>
        private void SetPermission()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    if (LugClientNetWrapper.SetFolderPermission(path, false) == false)
                    {
                        Common.Instance.ShowError(Resource.Setting_permissions_for_the_shared_folder_has_been_failed);
                    }
                }
            }
        }

        /// <summary>
        /// Passes an empty path to SearchDeletedFiles. The folder-scoped variant below passes the
        /// selected folder instead.
        /// </summary>
        private void SearchDeletedFiles()
        {
            LugClientNetWrapper.SearchDeletedFiles("");
        }

        /// <summary>
        /// Searches deleted files under the first selected path. With no selection it falls back to
        /// an empty path, like SearchDeletedFiles.
        /// </summary>
        private void SearchDeletedFilesUnderPath()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    LugClientNetWrapper.SearchDeletedFiles(path);
                    return;
                }
            }

            LugClientNetWrapper.SearchDeletedFiles("");
        }

        /// <summary>
        /// Searches under the first selected path, or with an empty path when nothing is selected.
        /// </summary>
        private void SearchUnderPath()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    LugClientNetWrapper.Search(path);
                    return;
                }
            }

            LugClientNetWrapper.Search("");
        }

        /// <summary>
        /// Lists locked files under the first selected path only.
        /// </summary>
        private void LockedFiles()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    LugClientNetWrapper.GetLockedFiles(path);
                    break;
                }
            }
        }

        /// <summary>
        /// Both the register and update menu items come here. Every selected path is passed on, and
        /// no result is checked.
        /// </summary>
        private void SetSecureDocument()
        {
            if (SelectedItemPaths != null)
            {
                foreach (String path in SelectedItemPaths)
                {
                    LugClientNetWrapper.SetSecureDocument(path);
                }
            }
        }

        /// <summary>
        /// Recovers only the selected items whose attributes say CanRecover. It shows progress as
        /// count divided by total and reports one error at the end if any recovery failed.
        /// </summary>
        private void RecoverDeletedFile()
        {
            if (SelectedItemPaths != null)
            {
                List<String> recoverablePaths = new List<string>();

                foreach (String path in SelectedItemPaths)
                {
                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);
                    if (attr != null && attr.CanRecover == true) {
                        recoverablePaths.Add(path);
                    }
                }

                LugClientNetWrapper.ShowProgress(Resource.Recovering_the_deleted_files___);

                bool failed = false;
                int count = 0;

                foreach (String path in recoverablePaths)
                {
                    if (count == 0)
                    {
                        LugClientNetWrapper.SetProgress(path, 0);
                    }
                    else
                    {
                        LugClientNetWrapper.SetProgress(path, ((double)count / recoverablePaths.Count) * 100);
                    }

                    if (LugClientNetWrapper.RecoverDeletedFile(path) == false)
                    {
                        failed = true;
                    }
                    count++;
                }

                LugClientNetWrapper.HideProgress();

                if (failed == true) {
                    Common.Instance.ShowError(Resource.Some_of_the_files_has_been_failed_to_recovering);
                }
            }

            Common.Instance.RefreshExplorer();
        }

        /// <summary>
        /// The user must confirm before anything is filtered or purged, with No as the default.
        /// Only items with CanPurge are purged. Progress and the final error work as in
        /// RecoverDeletedFile.
        /// </summary>
        private void PurgeDeletedFile()
        {
            if (SelectedItemPaths != null)
            {
                if (Common.Instance.ShowQuestion(Resource.Are_you_sure_purge_the_selected_the_file_s__, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }

                List<String> purgeablePaths = new List<string>();

                foreach (String path in SelectedItemPaths)
                {
                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);
                    if (attr != null && attr.CanPurge == true)
                    {
                        purgeablePaths.Add(path);
                    }
                }

                LugClientNetWrapper.ShowProgress(Resource.Purging_the_deleted_files___);
                bool failed = false;
                int count = 0;

                foreach (String path in purgeablePaths)
                {
                    if (count == 0)
                    {
                        LugClientNetWrapper.SetProgress(path, 0);
                    }
                    else
                    {
                        LugClientNetWrapper.SetProgress(path, ((double)count / purgeablePaths.Count) * 100);
                    }

                    if (LugClientNetWrapper.PurgeDeletedFile(path) == false)
                    {
                        failed = true;
                    }
                    count++;
                }

                LugClientNetWrapper.HideProgress();

                if (failed == true) {
                    Common.Instance.ShowError(Resource.Some_of_the_files_has_been_failed_to_purging);
                }

            }

            Common.Instance.RefreshExplorer();
        }

        /// <summary>
        /// Disconnects only after the user confirms, with No as the default.
        /// </summary>
        private void Disconnect()
        {
            if (Common.Instance.ShowQuestion(Resource.Are_you_sure_to_disconnect_with_FilingBox_, MessageBoxDefaultButton.Button2) != DialogResult.Yes) {
                return;
            }

            LugClientNetWrapper.Disconnect();
        }

        /// <summary>
        /// Locks the selected unlocked files in two passes, then starts access mode in one batch
        /// for the secure documents that were locked. The first pass counts the lockable files so
        /// progress can be scaled, and builds a map of secure documents not yet in access mode. The
        /// second pass reads the attributes again and locks the files.
        /// </summary>
        private void Lock()
        {
            if (SelectedItemPaths != null)
            {
                Dictionary<String, int> secureDocumentMap = new Dictionary<string, int>();
                List<String> lockablePaths = new List<string>();

                foreach (String path in SelectedItemPaths)
                {
                    FileAttributes currAttr = File.GetAttributes(path);
                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);

                    if (attr != null && string.IsNullOrEmpty(attr.LockOwner) && (currAttr & FileAttributes.Directory) != FileAttributes.Directory)
                    {
                        lockablePaths.Add(path);
                        if (attr.IsSecureDocument == true && attr.IsSecureDocumentAccessible() == true && attr.IsSecureDocumentAccessMode == false)
                        {
                            secureDocumentMap.Add(path, attr.SecureDocumentAccessType);
                        }
                    }
                }

                LugClientNetWrapper.ShowProgress(Resource.Locking_files___);

                bool failed = false;
                int progressCount = 0;

                // Files that became locked or unreadable since the first pass are skipped.
                // progressCount only advances for files it actually tries to lock, so progress
                // stays matched to lockablePaths.Count.
                foreach (String path in SelectedItemPaths)
                {

                    FileAttributes currAttr = File.GetAttributes(path);
                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);

                    if (attr != null && string.IsNullOrEmpty(attr.LockOwner) && (currAttr & FileAttributes.Directory) != FileAttributes.Directory)
                    {
                        if (progressCount == 0)
                        {
                            LugClientNetWrapper.SetProgress(path, 0);
                        }
                        else
                        {
                            LugClientNetWrapper.SetProgress(path, ((double)progressCount / lockablePaths.Count) * 100);
                        }

                        // As in OpenWithLock, a revision is created before each lock and its
                        // result is ignored.
                        LugClientNetWrapper.CreateRevision(path, "");

                        String lockRet = LugClientNetWrapper.Lock(path);
                        if (String.IsNullOrEmpty(lockRet))
                        {
                            failed = true;
                            // Files whose lock failed are removed from the map, so access mode is
                            // only requested for files that are now locked.
                            secureDocumentMap.Remove(path);
                        }
                        else
                        {
                            JObject j = JObject.Parse(lockRet);

                            if ((bool)j["result"] != true || (bool)j["locked"] != true)
                            {
                                failed = true;
                                secureDocumentMap.Remove(path);
                            }
                        }

                        progressCount++;
                    }
                }

                // The batch request sends each path with its access_type. If the reply is empty or
                // not "success", each mapped file is rolled back: access mode is ended if it shows
                // as active and the lock is released. The whole run then counts as failed.
                if (secureDocumentMap.Count > 0)
                {
                    JObject secureDocFiles = new JObject();
                    JArray secureDocs = new JArray();

                    foreach (KeyValuePair<String, int> item in secureDocumentMap)
                    {
                        JObject file = new JObject();
                        file["path"] = item.Key;
                        file["access_type"] = item.Value;
                        secureDocs.Add(file);
                    }

                    secureDocFiles["files"] = secureDocs;

                    String accessModeRet = LugClientNetWrapper.StartMultiSecureDocAccessMode(secureDocFiles.ToString());
                    if (String.IsNullOrEmpty(accessModeRet) || accessModeRet.Equals("success") == false)
                    {
                        foreach (KeyValuePair<String, int> item in secureDocumentMap)
                        {
                            Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(item.Key, true);
                            if (attr != null && attr.IsSecureDocument == true && attr.IsSecureDocumentAccessMode == true)
                            {
                                LugClientNetWrapper.FinishSecureDocAccessMode(item.Key);
                            }

                            if (attr != null && !string.IsNullOrEmpty(attr.LockOwner))
                            {
                                LugClientNetWrapper.Unlock(item.Key, false);
                            }
                        }

                        failed = true;
                    }
                }

                LugClientNetWrapper.HideProgress();

                if (failed == true)
                {
                    Common.Instance.ShowError(Resource.Some_of_the_files_has_been_failed_to_lock);
                }

                Common.Instance.RefreshExplorer();
            }
        }

        /// <summary>
        /// Starts access mode in one batch for the selected files that are accessible secure
        /// documents not already in access mode. Unlike Lock, the request has paths only, with no
        /// access_type. On failure, any file that already shows access mode is reverted.
        /// </summary>
        private void StartAccessMode()
        {
            if (SelectedItemPaths != null)
            {
                List<String> accessAvailabledPaths = new List<string>();

                foreach (String path in SelectedItemPaths)
                {
                    FileAttributes currAttr = File.GetAttributes(path);
                    Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);

                    if (attr != null)
                    {
                        if ((currAttr & FileAttributes.Directory) != FileAttributes.Directory)
                        {
                            if (attr.IsSecureDocument == true && attr.IsSecureDocumentAccessible() == true && attr.IsSecureDocumentAccessMode == false)
                            {
                                accessAvailabledPaths.Add(path);
                            }
                        }
                    }
                }

                bool failed = false;

                // The progress window appears even when no file qualifies. In that case it is
                // hidden again with no request sent and no error.
                LugClientNetWrapper.ShowIntermediateProgress(Resource.Start_Access_Mode, Resource.Starting_the_access_mode_to_the_files___);

                if (accessAvailabledPaths.Count > 0) {

                    JObject obj = new JObject();
                    JArray array = new JArray();

                    foreach (String path in accessAvailabledPaths)
                    {
                        JObject file = new JObject();
                        file["path"] = path;
                        array.Add(file);
                    }

                    obj["files"] = array;

                    String accessModeRet = LugClientNetWrapper.StartMultiSecureDocAccessMode(obj.ToString());
                    if (String.IsNullOrEmpty(accessModeRet) || accessModeRet.Equals("success") == false)
                    {
                        foreach (String path in accessAvailabledPaths)
                        {
                            Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, true);
                            if (attr != null && attr.IsSecureDocument == true && attr.IsSecureDocumentAccessMode == true)
                            {
                                LugClientNetWrapper.FinishSecureDocAccessMode(path);
                            }
                        }

                        failed = true;
                    }
                }

                LugClientNetWrapper.HideProgress();

                if (failed == true) {
                    Common.Instance.ShowError(Resource.Some_of_the_files_has_been_failed_to_start_the_access_mode);
                }

                Common.Instance.RefreshExplorer();
            }
        }

        /// <summary>
        /// Opens the search with an empty path, which is the unscoped search shown on background
        /// clicks and non-folder selections.
        /// </summary>
        private void Search()
        {
            LugClientNetWrapper.Search("");
        }

        /// <summary>
        /// Opens the settings. Both menu branches add this item to the submenu.
        /// </summary>
        private void Options()
        {
            LugClientNetWrapper.Options();
        }

        /// <summary>
        /// Opens secure program registration. The handler takes no path, so it behaves the same
        /// whatever is selected.
        /// </summary>
        private void RegisterSecureProgram()
        {
            LugClientNetWrapper.RegisterSecureProgram();
        }
    }
}
