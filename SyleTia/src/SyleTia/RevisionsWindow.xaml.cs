/*
 * Shows the stored revisions of one file and lets the user open, roll back, remove or re-comment
 * them. The constructor records the path, shows the file's icon and calls refresh. refresh fetches
 * the revision list on a worker thread and fills the Revisions collection on the UI thread from
 * the JSON reply. Rollback, purge and comment are reachable from both the buttons and a
 * right-click menu; each acts on exactly one selected revision and calls refresh after a change
 * succeeds. Double-clicking fetches a copy of a revision and opens it, releasing the copy again on
 * every path where nothing was opened.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Markup;
using SyleTia.cutie;
using Newtonsoft.Json.Linq;
using LugClient;

namespace SyleTia
{
    /// <summary>
    /// Interaction logic for RevisionsWindow.xaml
    /// </summary>
    public partial class RevisionsWindow : Window
    {
        /// <summary>
        /// One row of the revision list, built from one entry of the reply; the Display properties
        /// format its fields for binding.
        /// </summary>
        public class Revision
        {
            public long FID { get; set; }

            public int Seq { get; set; }

            public string UserName { get; set; }

            public DateTime CreatedAt { get; set; }

            public long Size { get; set; }

            public string Comment { get; set; }

            public string DisplayDate
            {
                get
                {
                    // CreatedAt is built as UTC in refresh, so it is converted to local time here
                    // for display.
                    return String.Format("{0}", CreatedAt.ToLocalTime() );
                }
            }

            public string DisplaySize
            {
                get
                {
                    float    sSize = (float)Size;
                    String   sDisplay;

                    // Each branch divides by a higher power of 1024: 1048576 is 1024 squared and
                    // 1073741824 is 1024 cubed. For example, a Size of 1536 falls in the second
                    // branch and shows as 1.50 KB, while 500 stays in the first and shows as 500
                    // bytes.
                    if ( sSize < 1024 )
                    {
                        sDisplay = String.Format( "{0}: {1:#,##0} bytes", Common.GetString("Size"), sSize );
                    }
                    else if ( sSize < 1048576 )
                    {
                        sDisplay = String.Format("{0}: {1:#,##0.00} KB", Common.GetString("Size"), sSize / 1024.0);
                    }
                    else if ( sSize < 1073741824 )
                    {
                        sDisplay = String.Format("{0}: {1:#,##0.00} MB", Common.GetString("Size"), sSize / 1024.0 / 1024.0);
                    }
                    else
                    {
                        sDisplay = String.Format("{0}: {1:#,##0.00} GB", Common.GetString("Size"), sSize / 1024.0 / 1024.0 / 1024.0);
                    }

                    return sDisplay;
                }
            }

            public Object Tag
            {
                get
                {
                    // Returns the row itself, so a binding on Tag hands the UI element its whole
                    // Revision.
                    return this;
                }
            }
        };

        public ObservableCollection<Revision> Revisions;
        private String path;

        void refresh()
        {
            // The new collection is created before the fetch, but the list keeps its old
            // ItemsSource until a reply with a true result has been parsed. A failed refresh
            // therefore leaves the previous rows visible.
            Revisions = new ObservableCollection<Revision>();
            Thread sThread = new Thread(new ThreadStart(() =>
            {
                // The bridge call runs on the worker thread so the window stays responsive while
                // the JSON reply is fetched.
                String sReply = BridgeWrapper.GetRevisionList(path);
                // Parsing and control updates are passed to the UI thread because WPF controls may
                // only be touched there.
                Common.RunUI(() =>
                {
                    if (!sReply.IsEmpty())
                    {
                        JObject jReply = JObject.Parse(sReply);

                        if ((bool)jReply["result"])
                        {
                            JArray jRevisions = (JArray)jReply["revisions"];
                            foreach ( JToken c in jRevisions )
                            {
                                JObject jRevision = (JObject)c;
                                // The reply gives the time as separate UTC fields; they are
                                // assembled here and marked Utc so that DisplayDate can convert
                                // them.
                                DateTime sDate = new DateTime((int)jRevision["year"], (int)jRevision["month"],
                                   (int)jRevision["day"], (int)jRevision["hour"],
                                   (int)jRevision["minute"], (int)jRevision["second"], DateTimeKind.Utc);
                                Revisions.Add(new Revision()
                                {
                                    FID = (long)jRevision["fid"],
                                    Seq = (int)jRevision["seq"],
                                    UserName = (String)jRevision["user_name"],
                                    Size = (long)jRevision["size"],
                                    CreatedAt = sDate,
                                    Comment = (String)jRevision["comment"]
                                } );                               
                            }

                            RevisionList.ItemsSource = Revisions;
                        }
                    }                   
                });
            }));
            sThread.Start();
        }

        public RevisionsWindow(String path)
        {
            InitializeComponent();

            this.path = path;
            DocName.Text = path;
            // The text after the last dot, uppercased, is the key into the shared icon cache, so
            // "report.docx" and "old.DOCX" share the entry "DOCX". A path without a dot gets no
            // icon.
            int pos = path.LastIndexOf('.');
            if (pos != -1)
            {
                String ext = path.Substring(pos + 1).ToUpper();
                if (Common.AppIconBitmaps.Contains(ext) == true )
                    DocIcon.Source = (BitmapSource)Common.AppIconBitmaps[ext];
                else
                {
                    // On a cache miss, the icon associated with this actual file is extracted and
                    // stored under its extension for later lookups.
                    BitmapSource docIconSource = IconTools.ToBitmapSource(System.Drawing.Icon.ExtractAssociatedIcon(path));

                    Common.AppIconBitmaps[ext] = docIconSource;
                    DocIcon.Source = docIconSource;
                }
            }
            // Fetching starts only after path has been set, since refresh reads it.
            refresh();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Topmost is raised now and lowered one second later from a worker thread. This brings
            // the window to the front without leaving it above other windows.
            Topmost = true;

            Thread sThread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(1000);

                Common.RunUI(() =>
                {
                    Topmost = false;
                });
            }));
            sThread.Start();
        }

        private void RevisionList_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBox sListBox = sender as ListBox;

            // A fresh menu is built on every right-click. Its items call the same methods as the
            // buttons, so the same selection checks apply.
            ContextMenu sContextMenu = new ContextMenu();
            MenuItem sMenuItem = new MenuItem();

            sMenuItem = new MenuItem();
            sMenuItem.Header = Common.GetString("Rollback");
            sMenuItem.Click += (object sender2, RoutedEventArgs a) => DoRollback();
            sContextMenu.Items.Add(sMenuItem);

            sMenuItem = new MenuItem();
            sMenuItem.Header = Common.GetString("Purge");
            sMenuItem.Click += (object sender2, RoutedEventArgs a) => DoPurge();
            sContextMenu.Items.Add(sMenuItem);

            sMenuItem = new MenuItem();
            sMenuItem.Header = Common.GetString("Set Comment");
            sMenuItem.Click += (object sender2, RoutedEventArgs a) => SetComment();
            sContextMenu.Items.Add(sMenuItem);

            sContextMenu.IsOpen = true;
        }

        void DoRollback()
        {
            // Every action needs exactly one selected revision; with none or several it returns
            // without asking.
            if (RevisionList.SelectedItems.Count != 1)
                return;

            if (Common.ShowQuestion(Common.GetString("Rollback"), Common.GetString("Are you sure to rollback the current file to the selected revision?")) == false)
                return;

            // The loop with a break only takes the single selected item.
            foreach (Revision sRevision in RevisionList.SelectedItems)
            {
                if (BridgeWrapper.BackToRevision(path, sRevision.Seq) == false)
                {
                    Common.ShowError(Common.GetString("Can't rollback the file"));
                }
                else
                {
                    Common.ShowInfo(Common.GetString("The current file has been rollbacked"));
                    refresh();
                }
                break;
            }
        }

        void DoPurge()
        {
            if (RevisionList.SelectedItems.Count != 1)
                return;

            if (Common.ShowQuestion(Common.GetString("Remove Revision"), Common.GetString("Are you sure to remove the selected revision?)")) == false)
                return;

            foreach (Revision sRevision in RevisionList.SelectedItems)
            {
                if (BridgeWrapper.CleansingRevision(path, sRevision.Seq) == false)
                {
                    Common.ShowError(Common.GetString("Can't remove the selected revision"));
                }
                else
                {
                    // On success the list is reloaded so the removed revision disappears.
                    refresh();
                }
                break;
            }

            // The three buttons are disabled after any purge attempt, whether it succeeded or not.
            // RevisionList_SelectionChanged enables them again on the next selection change.
            Rollback.IsEnabled = false;
            Purge.IsEnabled = false;
            Comment.IsEnabled = false;
        }

        void SetComment()
        {
            if (RevisionList.SelectedItems.Count != 1)
                return;

            foreach (Revision sRevision in RevisionList.SelectedItems)
            {                
                // The dialog starts with the revision's current comment. ShowDialog blocks until
                // it closes, and the list is reloaded only when its Result is true.
                RevisionCommentWindow sWindow = new RevisionCommentWindow( path, sRevision.Seq, sRevision.Comment );
                sWindow.Owner = this;

                sWindow.ShowDialog();

                if ( sWindow.Result == true )
                    refresh();
            }
        }

        private void RevisionList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox sListBox = sender as ListBox;

            // Only the first selected revision is opened; the break at the end of the loop stops
            // it after one pass.
            foreach (Revision sRevision in sListBox.SelectedItems)
            {
                String sFilePath = BridgeWrapper.GetRevision(path, sRevision.Seq);
                // A null or empty path from the bridge means there is no copy to open, so nothing
                // happens.
                if (!String.IsNullOrEmpty(sFilePath))
                {
                    Common.FileActionAttribute sActionAttribute = Common.Instance.GetFileActionAttribute(sFilePath, true);
                    // For secure documents an access mode must be set up before the copy is
                    // opened. Both failure branches below release the copy and stop.
                    if (sActionAttribute != null && sActionAttribute.IsSecureDocument)
                    {
                        if (BridgeWrapper.OpenWithAccessMode(sFilePath) == false)
                        {
                            BridgeWrapper.ReleaseRevisionCopy(sFilePath);
                            Common.ShowError(Common.GetString("Can't access the revision copy"));
                            break;
                        }

                        Common.StartSecureDocAccessMode(sFilePath, sActionAttribute.SecureDocumentAccessType);

                        // Whether StartSecureDocAccessMode worked is read from the bridge's last
                        // error text, which must be exactly "Succeed". Otherwise the access mode
                        // is aborted before the copy is released.
                        String sReply = BridgeWrapper.GetLastError();
                        if (sReply.Equals("Succeed") == false)
                        {
                            BridgeWrapper.AbortOpenWithAccessMode(sFilePath);
                            BridgeWrapper.ReleaseRevisionCopy(sFilePath);
                            Common.ShowError(Common.GetString("Can't access the revision copy"));
                            break;
                        }
                    }

                    try
                    {
                        Process.Start(sFilePath);
                    }
                    catch (Exception ex)
                    {
                        // Only this HResult leads to the Open With dialog; for any other exception
                        // the copy is released at once.
                        if (ex.HResult == -2147467259)
                        {
                            try
                            {
                                Process.Start("RUNDLL32.EXE", "shell32.dll,OpenAs_RunDLL " + sFilePath);
                                // Once the Open With dialog has started, the break skips the
                                // release below, so the copy stays available to the program the
                                // user picks.
                                break;
                            }
                            catch (Exception ex3)
                            {
                                Common.ShowError(Common.GetString("Failed to open a file") + ". " + ex3.ToString());
                            }
                        }

                        // Nothing was opened, so the copy is released as on the failure paths above.
                        if (sActionAttribute != null && sActionAttribute.IsSecureDocument)
                            BridgeWrapper.AbortOpenWithAccessMode(sFilePath);
                        BridgeWrapper.ReleaseRevisionCopy(sFilePath);
                    }
                }
                break;
            }
        }

        private void RevisionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox sListBox = sender as ListBox;

            // The buttons depend on whether the list holds any rows at all, not on how many are
            // selected; the action methods do their own exactly-one check.
            if (sListBox.Items.Count > 0)
            {
                Rollback.IsEnabled = true;
                Purge.IsEnabled    = true;
                Comment.IsEnabled  = true;
            }
            else
            {
                Rollback.IsEnabled = false;
                Purge.IsEnabled    = false;
                Comment.IsEnabled  = false;
            }
        }

        private void Rollback_Click(object sender, RoutedEventArgs e)
        {
            DoRollback();
        }

        private void Purge_Click(object sender, RoutedEventArgs e)
        {
            DoPurge();
        }

        private void Comment_Click(object sender, RoutedEventArgs e)
        {
            SetComment();
        }
    }
}
