/*
 * Provides a search dialog over the mounted drive: a background search returns JSON records that
 * become ResultFile rows in a list, and the user can open, lock for editing, recover or purge the
 * rows they select. Search_Click reads the form on the UI thread, runs BridgeWrapper.SearchFile on
 * a worker thread, then switches back through Common.RunUI to fill ResultFiles and bind it to
 * FileList. The selection-changed and right-click handlers work out, from
 * Common.Instance.GetFileActionAttribute for each selected path, which actions apply. They enable
 * the matching toolbar buttons, and the right-click handler also builds a context menu. The button
 * and menu actions then call OpenWithLock, RecoverDeletedFile, PurgeDeletedFile or OpenLocation,
 * which fetch the attributes again per item and act on FileList.SelectedItems.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text; 
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes; 
using SyleTia.cutie;
using LugClient;
using Newtonsoft.Json.Linq;
using GartaNo.Util;

namespace SyleTia
{
    /// <summary>
    /// SearchFileWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SearchFileWindow : Window
    {
        /// <summary>
        /// One row of the result list, with display properties that the list's bindings read.
        /// </summary>
        public class ResultFile
        {
            public ResultFile()
            { 
            }

            /// <summary>
            /// Per-instance cache for the icon of an EXE or ICO file, which DocIcon fills on first
            /// use.
            /// </summary>
            public BitmapSource DocIconSource { get; set; }
            /// <summary>
            /// Takes the text after the last dot of FullPath, uppercased, as the extension. Most
            /// extensions share one icon, cached by extension in Common.AppIconBitmaps, so "a.txt"
            /// and "b.TXT" both resolve to key "TXT". EXE and ICO files carry their own icon, so
            /// they are looked up by full path and cached on this instance instead. A path with no
            /// dot gets the default application icon.
            /// </summary>
            public BitmapSource DocIcon
            {
                get
                { 
                    int index = FullPath.LastIndexOf('.');
                    if (index != -1)
                    {
                        string ext = FullPath.Substring(index + 1).ToUpper();
                        if (!ext.Equals("EXE") && !ext.Equals("ICO"))
                        {
                            if (Common.AppIconBitmaps.Contains(ext))
                                return (BitmapSource)Common.AppIconBitmaps[ext]; 
                            BitmapSource bs = IconTools.ToBitmapSource(IconTools.GetIconForExtension("." + ext, ShellIconSize.LargeIcon));
                            // Filling the shared cache here means later rows with the same
                            // extension take the early return above without a shell lookup.
                            Common.AppIconBitmaps[ext] = bs;
                            return bs; 
                        }
                        else {
                            if (DocIconSource == null) {
                                BitmapSource bs = IconTools.ToBitmapSource(IconTools.GetIconForFile(FullPath,  ShellIconSize.LargeIcon));
                                DocIconSource = bs;
                                return bs;
                            } else return DocIconSource;
                        }

                    } 
                    return Common.Instance.DefaultAppIcon();
                }
            }

            /// <summary>
            /// Recomputed on every read, so its value follows the current lock and secure-document
            /// state. The order of checks sets the priority: a locked secure document wins over
            /// access mode, which wins over a plain secure document; a lock on an ordinary file
            /// gives the locked overlay. With no attributes, or an unlocked ordinary file, there is
            /// no overlay.
            /// </summary>
            public BitmapSource OverlayIcon
            {
                get
                {
                    var actionAttr = Common.Instance.GetFileActionAttribute(FullPath, true);
                    if (actionAttr == null)
                        return null;

                    if (actionAttr.IsSecureDocument)
                    {
                        if (actionAttr.LockOwner != "")
                            return Common.Instance.OverlayLockedSecureDocIcon();
                        else if (actionAttr.IsSecureDocumentAccessMode)
                            return Common.Instance.OverlaySecureDocAccessModeIcon();
                        else
                            return Common.Instance.OverlaySecureDocIcon();
                    }
                    else if (actionAttr.LockOwner != "")
                        return Common.Instance.OverlayLockedIcon();
                    return null;
                }
            }

            public string Name { get; set; }
            public string Path { get; set; }
            /// <summary>
            /// Joins the folder and the name with a backslash. For example, Path "Z:\docs" and Name
            /// "a.txt" give "Z:\docs\a.txt". Every action in the window keys its bridge calls on
            /// this string.
            /// </summary>
            public string FullPath { get { return string.Format("{0}\\{1}", Path, Name); } }
            /// <summary>
            /// Held in UTC, as Search_Click builds it; DisplayDate converts it to local time only
            /// when it is shown.
            /// </summary>
            public DateTime LastModified { get; set; }
            public long Size { get; set; }

            public string DisplayDate { get { return string.Format("{0}: {1}", Common.GetString("Date modified"), LastModified.ToLocalTime()); } }
            public string DisplaySize { get { return string.Format("{0} {1}", Common.GetString("Size"), Humanize.Size(Size)); } }
            /// <summary>
            /// Returns the row itself, so bindings can reach the whole ResultFile object.
            /// </summary>
            public object Tag { get { return this; } }
        }

        /// <summary>
        /// Cleared at the start of each search, filled on the UI thread when the results arrive,
        /// and shrunk by PurgeDeletedFile. It becomes FileList's ItemsSource only once the first
        /// search completes.
        /// </summary>
        public ObservableCollection<ResultFile> ResultFiles = new ObservableCollection<ResultFile>();

        /// <summary>
        /// Folder the search is limited to. It is passed to SearchFile and shown by
        /// Window_Initialized; an empty value hides that display.
        /// </summary>
        private string basePath;

        public SearchFileWindow(string basePath)
        {
            this.basePath = basePath;
            InitializeComponent();
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            string target = SearchString.Text;
            // Targets shorter than two characters are refused before any search starts or the list
            // is cleared.
            if (target.Length < 2)
            {
                Common.ShowExclamation(Common.GetString("Too short"), Common.GetString("The search target string should be at least 2 characters"));
                return;
            }
            ResultFiles.Clear();
            Searching.Visibility = System.Windows.Visibility.Visible;
            // Search stays disabled until the worker's UI callback re-enables it, so two searches
            // cannot fill ResultFiles at once.
            Search.IsEnabled = false;

            // Every control value is copied into a local here, because the worker thread below
            // must not touch WPF controls.
            string excludeText = ExcludeString.Text;
            // Stays "prefix" if none of the three options is checked.
            string findOption = "prefix";
            if (Prefix.IsChecked.Value)
                findOption = "prefix";
            else if (Suffix.IsChecked.Value)
                findOption = "suffix";
            else if (Like.IsChecked.Value)
                findOption = "like";

            bool excludeFolderName = ExcludeFolderName.IsChecked.Value;
            bool andSearch = false;
            bool tagOnly = TagOnly.IsChecked.Value;
            string exts = Exts.Text;

            new Thread(() =>
            {
                // Runs on the worker thread. An empty result leaves the list empty; otherwise the
                // result is parsed as a JSON array of file records.
                string results = BridgeWrapper.SearchFile(target, excludeText, findOption, excludeFolderName, andSearch, tagOnly, exts, basePath);
                Common.RunUI(() =>
                {
                    if (!results.IsEmpty())
                    {
                        var jarr = JArray.Parse(results);
                        foreach (JToken jtoken in jarr)
                        {
                            var jobj = (JObject)jtoken;
                            string jpath = (string)jobj["path"];
                            // Turns a slash-separated path into a Windows path on the mounted
                            // drive. For example, MountedDrive "Z" and path "/docs/x" give
                            // "Z:\docs\x".
                            string mountedPath = string.Format("{0}:{1}", Common.Instance.MountedDrive, jpath.Replace('/', '\\'));
                            // The six date parts are read as UTC, which matches the conversion to
                            // local time in DisplayDate.
                            var lastModified = new DateTime((int)jobj["year"], (int)jobj["month"], (int)jobj["day"], (int)jobj["hour"], (int)jobj["minute"], (int)jobj["second"], DateTimeKind.Utc);
                            ResultFiles.Add(new ResultFile()
                            {
                                Name = (string)jobj["name"],
                                Path = mountedPath,
                                LastModified = lastModified,
                                Size = (long)jobj["size"]
                            });
                        }
                    }

                    Searching.Visibility = System.Windows.Visibility.Collapsed;
                    // ItemsSource is set after the rows are added, in the same UI callback that
                    // hides the searching indicator and re-enables the buttons.
                    FileList.ItemsSource = ResultFiles;
                    Search.IsEnabled = true;
                    Refresh.IsEnabled = true;
                });
            }).Start();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The window stays on top for about one second and then clears Topmost, so activation
            // brings it forward without pinning it above other windows. Each activation starts its
            // own timer thread.
            Topmost = true;
            new Thread(() =>
            {
                Thread.Sleep(1000);
                Common.RunUI(() =>
                {
                    Topmost = false;
                });
            }).Start();
            SearchString.Focus();
        }
        
        /// <summary>
        /// Works out which actions fit the current selection, sets the toolbar buttons to match,
        /// and opens a context menu with the same actions. Its flag logic matches
        /// FileList_SelectionChanged, apart from how folders are detected.
        /// </summary>
        private void FileList_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var lst = sender as ListBox;

            bool anyCanLock = false;
            bool anyIsLocked = false;
            bool canLockOneItem = false;
            bool canAccessOneItem = false;
            bool canSecDocEnter = false;
            bool canSecDocExit = false;
            bool canRecover = false;
            bool canPurge = false;

            foreach (ResultFile file in lst.SelectedItems)
            {
                var srcPath = file.FullPath;
                Common.FileActionAttribute actionAttr = Common.Instance.GetFileActionAttribute(srcPath, true);

                // Paths the bridge gives no attributes for add nothing to any flag.
                if (actionAttr == null)
                    continue;

                if (actionAttr.CanRecover)
                    canRecover = true;
                if (actionAttr.CanPurge)
                    canPurge = true;
                // A recoverable or purgeable entry clears anyCanLock, anyIsLocked and
                // canAccessOneItem and skips the file checks. In a mixed selection, a deleted
                // entry that follows a live file undoes the flags that file set.
                if (actionAttr.CanRecover || actionAttr.CanPurge)
                {
                    anyCanLock = false;
                    anyIsLocked = false;
                    canAccessOneItem = false;
                    continue;
                }

                // Folders cannot be locked or opened for editing, so only files feed the lock and
                // secure-document flags. Deleted entries, which may be gone from disk, left the loop
                // above, so File.GetAttributes reads only live paths.
                FileAttributes attr = File.GetAttributes(srcPath);
                if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    if (string.IsNullOrEmpty(actionAttr.LockOwner))
                    {
                        anyCanLock = true;
                        // canLockOneItem, and canAccessOneItem below, can only become true when
                        // exactly one item is selected.
                        if (lst.SelectedItems.Count == 1)
                            canLockOneItem = true;
                    }
                    else if (actionAttr.LockOwner.Equals(Common.Instance.UserID))
                        anyIsLocked = true;
                    if (actionAttr.IsSecureDocument)
                    {
                        if (actionAttr.IsSecureDocumentAccessible())
                        {
                            if (actionAttr.IsSecureDocumentAccessMode)
                                canSecDocExit = true;
                            else
                                canSecDocEnter = true;
                        }
                    }
                    else if (lst.SelectedItems.Count == 1)
                        canAccessOneItem = true;
                }

                // The scan stops early only when all eight flags are true, because no later item
                // could change anything.
                if (anyCanLock && anyIsLocked &&
                    canLockOneItem && canAccessOneItem &&
                    canSecDocEnter && canSecDocExit && canRecover && canPurge)
                    break;
            }

            // Every action button is reset first, so only the flags from this scan enable
            // anything; Refresh is always enabled.
            OpenWithEditMode.IsEnabled = false;
            OpenTheLocation.IsEnabled = false;
            Purge.IsEnabled = false;
            Recover.IsEnabled = false;
            Refresh.IsEnabled = true;

            var menu = new ContextMenu();
            bool bOpenMenu = false;
            // Menu items are added in a fixed order: edit mode, recover, purge, open location.
            // Each one also enables the matching toolbar button.
            if (canLockOneItem)
            {
                OpenWithEditMode.IsEnabled = true;
                MenuItem mOpenWithLock = new MenuItem();
                mOpenWithLock.Header = Common.GetString("Open with Edit mode");
                mOpenWithLock.Click += (s, a) => OpenWithLock();
                menu.Items.Add(mOpenWithLock);
                bOpenMenu = true;
            }

            if (canRecover)
            {
                Recover.IsEnabled = true;
                MenuItem rec = new MenuItem();
                rec.Header = Common.GetString("Recover");
                rec.Click += (s, a) => RecoverDeletedFile();
                menu.Items.Add(rec);
                bOpenMenu = true;
            }
            if (canPurge)
            {
                Purge.IsEnabled = true;
                MenuItem prg = new MenuItem();
                prg.Header = Common.GetString("Purge");
                prg.Click += (s, a) => PurgeDeletedFile();
                menu.Items.Add(prg);
                bOpenMenu = true;
            }
            if (lst.SelectedItems.Count == 1)
            {
                OpenTheLocation.IsEnabled = true;
                MenuItem mOpenloc = new MenuItem();
                mOpenloc.Header = Common.GetString("Open the location");
                mOpenloc.Click += (s, a) => OpenLocation();
                menu.Items.Add(mOpenloc);
                bOpenMenu = true;
            }

            // If no action applies, no menu is shown.
            if (bOpenMenu)
                menu.IsOpen = true;
        }

        /// <summary>
        /// Opens each selected, unlocked file for editing under a lock. Any failure shows an error
        /// and returns, which also skips the rest of the selection.
        /// </summary>
        private void OpenWithLock()
        {
            foreach (ResultFile file in FileList.SelectedItems)
            {
                var srcPath = file.FullPath;
                Common.FileActionAttribute actionAttr = Common.Instance.GetFileActionAttribute(srcPath, true);
                if (actionAttr != null && string.IsNullOrEmpty(actionAttr.LockOwner))
                {
                    //open in RW mode
                    if (actionAttr != null && actionAttr.IsSecureDocument && !actionAttr.IsSecureDocumentAccessible())
                    {
                        Common.ShowError(Common.GetString("You have no permission to access this secure document"));
                        return;
                    }

                    // A revision is created before the lock is taken.
                    BridgeWrapper.CreateRevision(srcPath, "");
                    string jsonret = BridgeWrapper.OpenWithLock(srcPath);
                    if (string.IsNullOrEmpty(jsonret))
                    {
                        Common.ShowError(Common.GetString("Failed to open with a lock"));
                        return; 
                    }
                    var lockResult = Newtonsoft.Json.Linq.JObject.Parse(jsonret);
                    // The bridge's JSON reply must report both "result" and "locked" as true;
                    // otherwise the open is abandoned.
                    if ((bool)lockResult["result"] == false || (bool)lockResult["locked"] == false)
                    {
                        Common.ShowError(Common.GetString("Failed to open with a lock"));
                        return;
                    }
                    // A secure document that is not yet in access mode has to enter it before
                    // opening. The bridge's last error is cleared first, so the "Succeed" check
                    // reads only this call's outcome. On failure, the lock just taken is released.
                    if (actionAttr.IsSecureDocument && actionAttr.IsSecureDocumentAccessible() && !actionAttr.IsSecureDocumentAccessMode)
                    {
                        BridgeWrapper.SetLastError("");
                        Common.StartSecureDocAccessMode(srcPath, actionAttr.SecureDocumentAccessType);
                        var lastError = BridgeWrapper.GetLastError();
                        if (!lastError.Equals("Succeed")) //if failed
                        {
                            BridgeWrapper.Unlock(srcPath, false);
                            Common.ShowError(Common.GetString("Failed to open with a lock"));
                            return;
                        }
                    }
                    try
                    {
                        // Waits half a second before starting the file's program.
                        Thread.Sleep(500);
                        Process.Start(srcPath);
                    }
                    catch (Exception ex)
                    {
                        // Only an exception with this exact HResult falls back to the Open With
                        // dialog. Any other exception ends the attempt with no message.
                        if (ex.HResult == -2147467259) //when fail to open, try OpenAs_RunDLL
                        {
                            try
                            {
                                Process.Start("RUNDLL32.EXE", "shell32.dll,OpenAs_RunDLL " + srcPath);
                            } catch (Exception ex1)
                            {
                                Common.ShowError(Common.GetString("Failed to open with a lock") + ". " + ex1.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the bridge to restore each selected entry that can be recovered. Failures are
        /// collected into a single error message. The rows stay in the list.
        /// </summary>
        private void RecoverDeletedFile()
        {
            bool hasError = false;
            foreach (ResultFile file in FileList.SelectedItems)
            {
                var srcPath = file.FullPath;
                Common.FileActionAttribute actionAttr = Common.Instance.GetFileActionAttribute(srcPath, true);
                if (actionAttr != null && actionAttr.CanRecover)
                {
                    if (!BridgeWrapper.RecoverDeletedFile(srcPath))
                        hasError = true;
                }
            }

            if (hasError)
                Common.ShowError(Common.GetString("Some of the files has been failed to recovering"));
        }

        private void PurgeDeletedFile()
        {
            // Nothing is purged unless the user confirms.
            if (!Common.ShowQuestion(Common.GetString("Purge"), Common.GetString("Are you sure purge the selected the file(s)?")))
                return;

            bool hasError = false;
            // Purged rows are collected and removed after the loop, because removing them from
            // ResultFiles while looping would change FileList.SelectedItems as it is enumerated.
            var removedItems = new List<ResultFile>();
            foreach (ResultFile file in FileList.SelectedItems)
            {
                var srcPath = file.FullPath;
                Common.FileActionAttribute actionAttr = Common.Instance.GetFileActionAttribute(srcPath, true);
                if (actionAttr != null && actionAttr.CanPurge)
                {
                    if (!BridgeWrapper.PurgeDeletedFile(srcPath))
                        hasError = true;
                    else
                        removedItems.Add(file);
                }
            }
            foreach (ResultFile rf in removedItems)
            {
                ResultFiles.Remove(rf);
            }
            if (hasError)
                Common.ShowError(Common.GetString("Some of the files has been failed to purging"));

            // The purged rows may have been the selection, so the action buttons are disabled
            // until the selection is evaluated again.
            OpenWithEditMode.IsEnabled = false;
            OpenTheLocation.IsEnabled = false;
            Purge.IsEnabled = false;
            Recover.IsEnabled = false;
        }

        /// <summary>
        /// Opens only the first selected item, because of the break at the end of the loop. The
        /// fallback to the Open With dialog works the same way as in OpenWithLock.
        /// </summary>
        private void FileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var lst = sender as ListBox;
            foreach (ResultFile file in lst.SelectedItems)
            {
                try
                {
                    var srcPath = file.FullPath;
                    Process.Start(srcPath);
                }
                catch (Exception ex)
                {
                    if (ex.HResult == -2147467259) //when fail to open, try OpenAs_RunDLL
                    {
                        try
                        {
                            Process.Start("RUNDLL32.EXE", "shell32.dll,OpenAs_RunDLL " + file.FullPath);
                        }
                        catch (Exception ex1)
                        {
                            Common.ShowError(Common.GetString("Failed to open a file") + ". " + ex1.ToString());
                        }
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Opens the containing folder (Path, not FullPath) of the first selected item in the
        /// shell.
        /// </summary>
        private void OpenLocation()
        {
            foreach (ResultFile file in FileList.SelectedItems)
            {
                var srcPath = file.Path;
                ShellHelper.OpenExplorer(srcPath);
                break;
            }
        }
        
        private void Advance_Checked(object sender, RoutedEventArgs e)
        {
            AdvanceOptions.Visibility = System.Windows.Visibility.Visible;
        }

        private void Advance_Unchecked(object sender, RoutedEventArgs e)
        {
            AdvanceOptions.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(basePath))
            {
                BasePathDisplay.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Only en-US puts the label before the path; every other UI culture puts the path
                // first.
                if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
                    BasePath.Text = string.Format("{0} {1}", Common.GetString("Searching under"), basePath);
                else
                    BasePath.Text = string.Format("{0} {1}", basePath, Common.GetString("Searching under"));
                BasePathDisplay.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Regenerating the item views makes the bindings read DocIcon and OverlayIcon again, so
        /// lock overlays pick up state that changed after the search.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            FileList.Items.Refresh();
        }

        private void OpenWithEditMode_Click(object sender, RoutedEventArgs e)
        {
            OpenWithLock();
        }

        private void OpenTheLocation_Click(object sender, RoutedEventArgs e)
        {
            OpenLocation();
        }

        private void Recover_Click(object sender, RoutedEventArgs e)
        {
            RecoverDeletedFile();
        }

        private void Purge_Click(object sender, RoutedEventArgs e)
        {
            PurgeDeletedFile();
        }

        /// <summary>
        /// Sets the action buttons for the new selection with the same flag rules as the
        /// right-click handler, but builds no menu.
        /// </summary>
        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lst = sender as ListBox;

            bool anyCanLock = false;
            bool anyIsLocked = false;
            bool canLockOneItem = false;
            bool canAccessOneItem = false;
            bool canSecDocEnter = false;
            bool canSecDocExit = false;
            bool canRecover = false;
            bool canPurge = false;

            foreach (ResultFile file in lst.SelectedItems)
            {
                var srcPath = file.FullPath;
                Common.FileActionAttribute actionAttr = Common.Instance.GetFileActionAttribute(srcPath, true);

                if (actionAttr == null)
                    continue;

                if (actionAttr.CanRecover)
                    canRecover = true;
                if (actionAttr.CanPurge)
                    canPurge = true;
                if (actionAttr.CanRecover || actionAttr.CanPurge)
                {
                    anyCanLock = false;
                    anyIsLocked = false;
                    canAccessOneItem = false;
                    continue;
                }

                // Same rules as the context menu: folders do not feed the lock and secure-document
                // flags.
                if (Directory.Exists(srcPath))
                    continue;
                if (string.IsNullOrEmpty(actionAttr.LockOwner))
                {
                    anyCanLock = true;
                    if (lst.SelectedItems.Count == 1)
                        canLockOneItem = true;
                }
                else if (actionAttr.LockOwner.Equals(Common.Instance.UserID))
                    anyIsLocked = true;
                if (actionAttr.IsSecureDocument)
                {
                    if (actionAttr.IsSecureDocumentAccessible())
                    {
                        if (actionAttr.IsSecureDocumentAccessMode)
                            canSecDocExit = true;
                        else
                            canSecDocEnter = true;
                    }
                }
                else if (lst.SelectedItems.Count == 1)
                    canAccessOneItem = true;


                if (anyCanLock && anyIsLocked &&
                    canLockOneItem && canAccessOneItem &&
                    canSecDocEnter && canSecDocExit && canRecover && canPurge)
                    break;
            }

            OpenWithEditMode.IsEnabled = false;
            OpenTheLocation.IsEnabled = false;
            Purge.IsEnabled = false;
            Recover.IsEnabled = false;
            Refresh.IsEnabled = true;

            if (canLockOneItem)
                OpenWithEditMode.IsEnabled = true;
            if (canRecover)
                Recover.IsEnabled = true;
            if (canPurge)
                Purge.IsEnabled = true;
            // Open the location is offered only for a single selection, whatever kind of entry it
            // is.
            if (lst.SelectedItems.Count == 1)
                OpenTheLocation.IsEnabled = true;
        }
    }

    
}
