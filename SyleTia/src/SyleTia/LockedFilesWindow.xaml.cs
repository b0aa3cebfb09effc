/*
 * Lists the files locked under one base path and lets the user release them. refresh fetches the
 * lock list from BridgeWrapper.GetLockedFiles on a worker thread. It fills LockedFiles on the UI
 * thread, mapping each returned path onto the mounted drive. Unlock, reached from the context menu
 * or the Stop Edit Mode button, checks the selection and asks for confirmation. It then releases
 * the user's own locks normally and other users' locks only by force after 72 hours, ending
 * secure-document access mode for each file it handled. Double-clicking opens the first selected
 * file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Diagnostics;

using Newtonsoft.Json.Linq;
using SyleTia.cutie;
using LugClient;

using System.Drawing;

namespace SyleTia
{
    /// <summary>
    /// LockedFilesWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class LockedFilesWindow : Window
    {
        /// <summary>
        /// Folder whose locks are listed; passed to GetLockedFiles and shown in the header.
        /// </summary>
        private string basePath;
        /// <summary>
        /// Replaced on each refresh and bound to the list only after it is filled; Unlock removes
        /// released entries from it so the list updates.
        /// </summary>
        public ObservableCollection<LockedFile> LockedFiles;

        private void refresh()
        {
            // The new collection and the busy indicator are set on the UI thread before the bridge
            // call starts.
            LockedFiles = new ObservableCollection<LockedFile>();
            Checking.Visibility = Visibility.Visible;
            new Thread(new ThreadStart(() =>
            {
                var result = BridgeWrapper.GetLockedFiles(basePath);
                Common.RunUI(new Action(() =>
                {
                    // An empty response or a false result skips the fill and drops to the shared
                    // ending, which shows the list panel rather than NoFile.
                    if (!result.IsEmpty())
                    {
                        var obj = JObject.Parse(result);
                        if ((bool)obj["result"])
                        {
                            var files = (JArray)obj["files"];
                            // An empty array shows NoFile and returns early, so the ending below
                            // is skipped.
                            if (files.Count == 0)
                            {
                                NoFile.Visibility = Visibility.Visible;
                                LockedFileList.Visibility = Visibility.Hidden;
                                Checking.Visibility = Visibility.Hidden;
                                return;
                            }

                            foreach (var e in files)
                            {
                                var file = (JObject)e;
                                // Lock time parts are read as UTC; Unlock and DisplayDate convert
                                // them to local time.
                                var locked_at = new DateTime((int)file["year"], (int)file["month"], (int)file["day"],
                                    (int)file["hour"], (int)file["minute"], (int)file["second"], DateTimeKind.Utc);
                                var path = (string)file["file_path"];
                                // Forward slashes become backslashes under the mounted drive
                                // letter: drive "Z" and "/team/a.docx" give "Z:\team\a.docx".
                                var mountedPath = string.Format("{0}:{1}", Common.Instance.MountedDrive,
                                    path.Replace('/', '\\'));
                                LockedFiles.Add(new LockedFile() { Path = mountedPath, UserID = (string)file["user_id"],
                                    UserName = (string)file["user_name"], Size = (long)file["size"], LockedAt = locked_at });
                            }
                            LockedFileList.ItemsSource = LockedFiles;
                        }
                    }

                    NoFile.Visibility = Visibility.Hidden;
                    LockedFileList.Visibility = Visibility.Visible;
                    Checking.Visibility = Visibility.Hidden;
                }));
            })).Start();
        }

        public LockedFilesWindow(string basePath)
        {
            InitializeComponent();
            this.basePath = basePath;
            // Header word order follows the UI culture: en-US puts the phrase before the path, and
            // every other culture puts the path first.
            if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
                BasePath.Text = string.Format("{0} {1}", Common.GetString("Locked files under"), basePath);
            else
                BasePath.Text = string.Format("{0} {1}",basePath, Common.GetString("Locked files under"));
            refresh();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            this.Topmost = true;
            new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(1000);
                Common.RunUI(new Action(() =>
                {
                    this.Topmost = false;
                }));
            })).Start();
        }

        private void LockedFileList_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A new menu with one Stop Edit Mode item is built and opened on each right-button
            // release; it acts on the whole selection, not only the clicked row.
            var menu = new ContextMenu();

            // ロック解除
            var unlockMi = new MenuItem();
            unlockMi.Header = Common.GetString("Stop Edit Mode");
            unlockMi.Click += (s, a) => Unlock();
            menu.Items.Add(unlockMi);

            menu.IsOpen = true;
        }

        // ロック解除を試みる
        private void Unlock()
        {
            // The first pass changes nothing. It decides which warning to show, and refuses the
            // whole unlock when any selected secure document in access mode is not accessible.
            bool forcely = false;
            foreach (LockedFile file in LockedFileList.SelectedItems)
            {
                if (file.UserID != Common.Instance.UserID)
                {
                    var fileLockedAt = file.LockedAt.ToLocalTime();
                    var diff = DateTime.Now - fileLockedAt;

                    // 3日を経過していたら強制解除
                    if (diff.TotalHours > 72)
                    {
                        forcely = true;
                    }
                }

                var attr = Common.Instance.GetFileActionAttribute(file.Path, true);
                if (attr != null && attr.IsSecureDocument && attr.IsSecureDocumentAccessMode)
                {
                    if (!attr.IsSecureDocumentAccessible())
                    {
                        Common.ShowExclamation(Common.GetString("Unlock"), Common.GetString("There are some secure documents that you don't have permission to access them"));
                        return;
                    }
                }
            }

            // One old foreign lock is enough to show the stronger forced-unlock warning for the
            // whole selection.
            if (forcely)
            {
                if (!Common.ShowQuestion(Common.GetString("Unlock Forcely"), Common.GetString("There is some files, locked by others, longer than 3 days that will be unlocked forcely. The locked owner of these files may lost their edited content. Are you sure to do that?")))
                    return;
            }
            else
            {
                if (!Common.ShowQuestion(Common.GetString("Stop Edit Mode"), Common.GetString("Are you sure to stop the edit mode for the selected files?")))
                    return;
            }

            // Disabled once the batch starts; SelectionChanged enables it again.
            StopEditMode.IsEnabled = false;
            
            // Released entries are gathered and removed after the loop, since removing from
            // LockedFiles while walking SelectedItems would change the selection being enumerated.
            var removeLst = new List<LockedFile>();
            foreach (LockedFile file in LockedFileList.SelectedItems)
            {
                // Another user's lock younger than 72 hours is left alone without a message; only
                // the user's own locks are released without force.
                if (file.UserID != Common.Instance.UserID)
                {
                    var fileLockedAt = file.LockedAt.ToLocalTime();
                    var diff = DateTime.Now - fileLockedAt;

                    // 3日を経過していたら強制解除
                    if (diff.TotalHours > 72)
                    {
                        if (BridgeWrapper.Unlock(file.Path, true))
                            removeLst.Add(file);

                        // Access mode is finished after the unlock attempt, whether or not Unlock
                        // returned true; the attribute is read again here rather than kept from
                        // the first pass.
                        var attr = Common.Instance.GetFileActionAttribute(file.Path, true);
                        if (attr != null && attr.IsSecureDocument
                            && attr.IsSecureDocumentAccessMode
                            && attr.IsSecureDocumentAccessible())
                        {
                            BridgeWrapper.FinishSecureDocAccessMode(file.Path);
                        }
                    }
                }
                else
                {
                    if (BridgeWrapper.Unlock(file.Path, false))
                        removeLst.Add(file);

                    var attr = Common.Instance.GetFileActionAttribute(file.Path, true);
                    if (attr != null && attr.IsSecureDocument
                        && attr.IsSecureDocumentAccessMode
                        && attr.IsSecureDocumentAccessible())
                    {
                        BridgeWrapper.FinishSecureDocAccessMode(file.Path);
                    }
                }
            }

            foreach (var remove in removeLst)
            {
                LockedFiles.Remove(remove);
            }

            // When every entry is released, the view switches to NoFile; after partial success the
            // rest stay listed.
            if (LockedFiles.Count == 0)
            {
                NoFile.Visibility = Visibility.Visible;
                LockedFileList.Visibility = Visibility.Hidden;
            }
        }

        public class LockedFile
        {
            public string Path { get; set; }
            public string UserID { get; set; }
            public string UserName { get; set; }
            public DateTime LockedAt { get; set; }
            public long Size { get; set; }
            public BitmapSource DocIconSource { get; set; }
            /// <summary>
            /// The icon comes from the text after the last dot, upper-cased. EXE and ICO files
            /// carry their own icons, so they are read per file and kept in DocIconSource. Other
            /// extensions share one icon per extension in Common.AppIconBitmaps, fetched from the
            /// shell on first use. A path without a dot gets the default app icon.
            /// </summary>
            public BitmapSource DocIcon
            {
                get
                {
                    var extIdx = Path.LastIndexOf('.');
                    if (extIdx != -1)
                    {
                        var ext = Path.Substring(extIdx + 1).ToUpper();
                        if (!ext.Equals("EXE") && !ext.Equals("ICO"))
                        {
                            if (Common.AppIconBitmaps.Contains(ext))
                                return (BitmapSource)Common.AppIconBitmaps[ext];
                            else
                            {
                                var bmpSrc = IconTools.ToBitmapSource(IconTools.GetIconForExtension("." + ext, ShellIconSize.LargeIcon));
                                Common.AppIconBitmaps[ext] = bmpSrc;
                                return bmpSrc;
                            }
                        }
                        else if (DocIconSource == null)
                        {
                            var bmpSrc = IconTools.ToBitmapSource(IconTools.GetIconForFile(Path, ShellIconSize.LargeIcon));
                            DocIconSource = bmpSrc;
                            return bmpSrc;
                        }
                        else
                            return DocIconSource;
                    }
                    else
                        return Common.Instance.DefaultAppIcon();
                }
            }
            public string DisplayUser
            {
                get
                {
                    return string.Format("{0} {1}", Common.GetString("Locked by"), UserName);
                }
            }
            public string DisplayDate
            {
                get
                {
                    return string.Format("{0} {1}", Common.GetString("At"), LockedAt.ToLocalTime());
                }
            }
            public string DisplaySize
            {
                get
                {
                    // Units step by 1024: 900 bytes shows "900 bytes", 1536 shows "1.50 KB" and
                    // 1048576 shows "1.00 MB". The separators follow the current culture.
                    var size = (float)Size;
                    if (size < 1024)
                    {
                        return string.Format("{0}: {1:#,##0} bytes", Common.GetString("Size"), size);
                    }
                    else if (size < 1048576)
                    {
                        return string.Format("{0}: {1:#,##0.00} KB", Common.GetString("Size"), size / 1024.0);
                    }
                    else if (size < 1073741824)
                    {
                        return string.Format("{0}: {1:#,##0.00} MB", Common.GetString("Size"), size / 1024.0 / 1024.0);
                    }
                    else
                    {
                        return string.Format("{0}: {1:#,##0.00} GB", Common.GetString("Size"), size / 1024.0 / 1024.0 / 1024.0);
                    }
                }
            }
            /// <summary>
            /// Returns the item itself so a binding can reach the whole LockedFile.
            /// </summary>
            public object Tag
            {
                get
                {
                    return this;
                }
            }
        }

        private void LockedFileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var listView = sender as ListBox;
            // Only the first selected file is opened, because the loop breaks after one pass.
            foreach (LockedFile file in listView.SelectedItems)
            {
                try
                {
                    Process.Start(file.Path);
                }
                catch (Exception ex)
                {
                    // For this one error code, the shell's Open With dialog is shown instead; any
                    // other failure is dropped without a message.
                    if (ex.HResult == -2147467259)
                    {
                        try
                        {
                            Process.Start("RUNDLL32.EXE", "shell32.dll,OpenAs_RunDLL " + file.Path);
                        }
                        catch (Exception ex2)
                        {
                            Common.ShowError(Common.GetString("Failed to open a file") + ". " + ex2.ToString());
                        }
                    }
                }
                break;
            }
        }

        private void LockedFileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = sender as ListBox;
            // The button follows whether the list has any items, not whether a row is selected.
            if (listView.Items.Count > 0)
                StopEditMode.IsEnabled = true;
            else
                StopEditMode.IsEnabled = false;
        }

        private void StopEditMode_Click(object sender, RoutedEventArgs e)
        {
            Unlock();
        }
    }
}
