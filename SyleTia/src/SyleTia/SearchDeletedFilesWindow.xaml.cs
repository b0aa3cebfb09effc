/*
 * Searches for deleted files by name and lets the user open, recover or purge the results. The
 * search can be limited to a base path, a date range and the deleting user. Search_Click reads the
 * inputs on the UI thread, queries the bridge on a worker thread and refills the shared
 * ResultFiles collection from the JSON reply on the UI thread. Selection changes and the
 * right-click menu call GetFileActionAttribute for each selected file to decide whether to offer
 * Recover and Purge. Recover and purge handle each selected file, then drop the handled entries
 * from ResultFiles after the loop, so only unhandled results stay listed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Markup;
using SyleTia.cutie;
using Newtonsoft.Json.Linq;
using LugClient;
using System.Drawing;
using System.Diagnostics;

namespace SyleTia
{
    /// <summary>
    /// Interaction logic for SearchDeletedFilesWindow.xaml
    /// </summary>
    public partial class SearchDeletedFilesWindow : Window
    {
        /// <summary>
        /// One search hit. Path is where the file used to be and Location is where it can be
        /// reached now; both already carry the mounted drive prefix.
        /// </summary>
        public class ResultFile
        {
            public BitmapSource DocIconSource { get; set; }

            /// <summary>
            /// Icons are looked up lazily when the list binds to this property. EXE and ICO files
            /// carry their own icons, so each result caches its own in DocIconSource. Other
            /// extensions share one icon per extension in Common.AppIconBitmaps, keyed by the
            /// uppercased extension. A Location without a dot gets the default application icon.
            /// </summary>
            public BitmapSource DocIcon
            {
                get
                {
                    int pos = Location.LastIndexOf('.');
                    if (pos != -1)
                    {
                        String ext = Location.Substring(pos + 1).ToUpper();
                        if ( ext.Equals( "EXE" ) == true || ext.Equals( "ICO" ) == true )
                        {
                            if ( DocIconSource == null )
                            {
                                BitmapSource docIconSource = IconTools.ToBitmapSource(IconTools.GetIconForFile( Location, ShellIconSize.LargeIcon));

                                DocIconSource = docIconSource;

                                return docIconSource;
                            }
                            else
                                return DocIconSource;

                        }
                        else if (Common.AppIconBitmaps.Contains(ext) == true )
                        {
                            return (BitmapSource)Common.AppIconBitmaps[ext];
                        }
                        else
                        {
                            // The shell icon is looked up by extension alone, with the dot added
                            // back, so any file of that type can fill the cache entry.
                            BitmapSource docIconSource = IconTools.ToBitmapSource(IconTools.GetIconForExtension( "." + ext, ShellIconSize.LargeIcon));

                            Common.AppIconBitmaps[ext] = docIconSource;
                            return docIconSource;
                        }
                    }   
                    
                    return Common.Instance.DefaultAppIcon();                    
                }
            }

            public String UserID { get; set; }

            public String UserName { get; set; }

            public String Path { get; set; }

            public String Location { get; set; }

            public String DeletedBy
            {
                get
                {
                    // Produces the label, then the user name, then the user ID in parentheses.
                    return String.Format("{0} {1}({2})", Common.GetString("Removed by:"), UserName, UserID);
                }
            }

            public String Name
            {
                get
                {
                    // The name is the text after the last backslash; with no backslash, pos is -1
                    // and the whole path is returned.
                    int pos = Path.LastIndexOf('\\');
                    return Path.Substring(pos + 1);
                }
            }

            public String OriginalPath
            {
                get
                {
                    return String.Format( "{0} {1}", Common.GetString( "Original location:" ), Path );
                }
            }

            public DateTime DeletedAt { get; set; }

            public Int64 Size { get; set; }

            public String DisplayDate
            {
                get
                {
                    return String.Format("{0} {1}", Common.GetString("Date deleted:"), DeletedAt.ToLocalTime());
                }
            }

            public String DisplaySize
            {
                get
                {
                    return String.Format( "{0} {1}", Common.GetString( "Size" ), Humanize.Size(Size) );
                }
            }


            public Object Tag
            {
                get
                {
                    return this;
                }
            }
        };
        /// <summary>
        /// Created once and bound to FileList. Searches clear and refill it, and recover or purge
        /// remove entries from it.
        /// </summary>
        public ObservableCollection<ResultFile> ResultFiles = new ObservableCollection<ResultFile>();
        /// <summary>
        /// Sent to the bridge as the search scope; when it is null or empty, Window_Activated hides
        /// the base path display.
        /// </summary>
        String basePath;

        public SearchDeletedFilesWindow( String basePath )
        {
            this.basePath = basePath;
            InitializeComponent();
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            String target = SearchString.Text;
            // Targets shorter than two characters are rejected before any request is made.
            if (target.Length < 2)
            {
                Common.ShowExclamation(Common.GetString("Too short"), Common.GetString("The search target string should be at least 2 characters"));
                return;
            }

            ResultFiles.Clear();

            ProcessName.Text = Common.GetString("Searching...");
            Processing.Visibility = Visibility.Visible;

            // The button stays disabled until the reply has been handled, so a second search
            // cannot be started from it while one is pending.
            Search.IsEnabled = false;

            String sStart = "";
            String sEnd = "";

            // The date range is sent only when both ends are picked; if either is missing, both
            // stay empty. The numbers are not zero-padded, so month 3 and day 7 end in "-3-7"
            // rather than "-03-07".
            if ( StartDate.SelectedDate.HasValue && EndDate.SelectedDate.HasValue )
            {
                DateTime sSelectedStart = StartDate.SelectedDate.Value;
                DateTime sSelectedEnd   = EndDate.SelectedDate.Value;

                sStart  = String.Format("{0}-{1}-{2}", sSelectedStart.Year, sSelectedStart.Month, sSelectedStart.Day);
                sEnd = String.Format("{0}-{1}-{2}", sSelectedEnd.Year, sSelectedEnd.Month, sSelectedEnd.Day);
            }

            // All control values are read here on the UI thread, because the worker thread below
            // must not touch WPF controls.
            String targetUserID = UserID.Text;
            String targetUserName = UserName.Text;

            Thread sThread = new Thread(new ThreadStart(() =>
            {
                String sReply = BridgeWrapper.SearchDeletedFiles(target, basePath, sStart, sEnd, targetUserID, targetUserName );
                Common.RunUI(() =>
                {
                    if (!sReply.IsEmpty())
                    {
                        JObject jReply = JObject.Parse(sReply);

                        // Entries are parsed only when the reply is non-empty and its result flag
                        // is true. Otherwise the list stays empty after the Clear above.
                        if ((bool)jReply["result"])
                        {
                            JArray jFiles = (JArray)jReply["files"];
                            foreach (JToken c in jFiles)
                            {
                                JObject jFile = (JObject)c;

                                DateTime sDate = new DateTime( (int)jFile["year"], (int)jFile["month"], 
                                        (int)jFile["day"], (int)jFile["hour"], 
                                        (int)jFile["minute"], (int)jFile["second"], DateTimeKind.Utc );

                                String path = (String)jFile["path"];
                                // Paths in the reply use forward slashes. They are turned into
                                // backslashes and prefixed with the mounted drive, so
                                // "/docs/a.txt" on drive X becomes "X:\docs\a.txt".
                                String displayPath = String.Format("{0}:{1}", Common.Instance.MountedDrive, path.Replace('/', '\\'));

                                String sLocation = (String)jFile["location"];
                                String displayLocation = String.Format("{0}:{1}", Common.Instance.MountedDrive, sLocation.Replace('/', '\\'));

                                ResultFiles.Add(new ResultFile() { Path = displayPath, Location = displayLocation, 
                                    UserID = (String)jFile["user_id"], 
                                    UserName = (String)jFile["user_name"],                                   
                                    Size = (Int64)jFile["size"],
                                    DeletedAt = sDate } );
                            }

                            FileList.ItemsSource = ResultFiles;
                        }
                    }
                    
                    // These lines run whatever the reply was, so the progress display is hidden
                    // and Search is re-enabled even after a failed search.
                    Processing.Visibility = Visibility.Hidden;

                    FileList.ItemsSource = ResultFiles;
                    Search.IsEnabled = true;
                });
            }));
            sThread.Start();
        }

        private void Advance_Checked(object sender, RoutedEventArgs e)
        {
            AdvanceOptions.Visibility = Visibility.Visible;
        }

        private void Advance_Unchecked(object sender, RoutedEventArgs e)
        {
            AdvanceOptions.Visibility = Visibility.Collapsed;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Topmost is raised now and lowered a second later from a worker thread, which brings
            // the window forward without pinning it above others.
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

            SearchString.Focus();

            if ( String.IsNullOrEmpty( basePath ) )
            {
                BasePathDisplay.Visibility = Visibility.Collapsed;
            }
            else
            {
                // For en-US the localized phrase goes before the base path; for every other
                // culture it goes after it.
                if ( Thread.CurrentThread.CurrentUICulture.Name.Equals( "en-US" ) )
                    BasePath.Text = String.Format("{0} {1}", Common.GetString("Searching under"), basePath);
                else
                    BasePath.Text = String.Format("{0} {1}", basePath, Common.GetString("Searching under"));

                BasePathDisplay.Visibility = Visibility.Visible;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void FileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox sListBox = sender as ListBox;

            // Only the first selected result is opened; the break ends the loop after one pass.
            foreach (ResultFile sResultFile in sListBox.SelectedItems)
            {
                try
                {
                    Process.Start(sResultFile.Location);
                }
                catch (Exception ex)
                {
                    // Only this HResult falls back to the Open With dialog; any other failure to
                    // start the file passes without a message.
                    if (ex.HResult == -2147467259 )
                    {
                        try
                        {
                            Process.Start("RUNDLL32.EXE", "shell32.dll,OpenAs_RunDLL " + sResultFile.Location);
                        }
                        catch ( Exception ex3)
                        {
                            Common.ShowError(Common.GetString("Failed to open a file") + ". " + ex3.ToString() );
                        }
                    }
                }
                break;
            }
        }

        private void FileList_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBox sListBox = sender as ListBox;

            // Each flag becomes true when at least one selected file allows that action; files
            // without an attribute are skipped.
            bool sCanRecover = false;
            bool sCanPurge = false;

            foreach (ResultFile sResultFile in sListBox.SelectedItems)
            {
                Common.FileActionAttribute sActionAttribute = Common.Instance.GetFileActionAttribute(sResultFile.Location, true);

                if (sActionAttribute == null)
                    continue;
            
                if (sActionAttribute.CanRecover)
                {
                    sCanRecover = true;
                }

                if (sActionAttribute.CanPurge)
                {
                    sCanPurge = true;
                }

                // Once both actions are known to be allowed, the remaining selected files need not
                // be checked.
                if (sCanRecover == true && sCanPurge == true)
                {
                    break;
                }                    
            }

            ContextMenu sContextMenu = new ContextMenu();

            bool sAddedSomething = false;

            if (sCanRecover)
            {
                MenuItem sMenuItem = new MenuItem();
                sMenuItem.Header = Common.GetString("Recover");
                sMenuItem.Click += (object sender2, RoutedEventArgs a) => RecoverDeletedFile();
                sContextMenu.Items.Add(sMenuItem);

                sAddedSomething = true;
            }

            if (sCanPurge)
            {
                MenuItem sMenuItem = new MenuItem();
                sMenuItem.Header = Common.GetString("Purge");
                sMenuItem.Click += (object sender2, RoutedEventArgs a) => PurgeDeletedFile();
                sContextMenu.Items.Add(sMenuItem);

                sAddedSomething = true;
            }

            // When neither action is allowed the menu is never opened, so the right-click shows
            // nothing.
            if ( sAddedSomething )
                sContextMenu.IsOpen = true;
        }

        void RecoverDeletedFile()
        {
            // Recovered results are collected and removed only after the loop. Removing them from
            // ResultFiles during it would change FileList.SelectedItems while it is being
            // enumerated.
            List<ResultFile> removingItems = new List<ResultFile>();

            ProcessName.Text = Common.GetString("Recovering...");
            Processing.Visibility = Visibility.Visible;

            // Recover and Purge are not re-enabled here; FileList_SelectionChanged sets them again
            // when the selection changes.
            Search.IsEnabled = false;
            Recover.IsEnabled = false;
            Purge.IsEnabled = false;
            Common.RunUI(() =>
            {
                bool sFailed = false;
                foreach (ResultFile sResultFile in FileList.SelectedItems)
                {
                    String sPath = sResultFile.Location;
  
                    Common.FileActionAttribute sActionAttribute = Common.Instance.GetFileActionAttribute(sPath, true);

                    // The attribute is checked again for each file, because the action is offered
                    // when only some selected files allow it. Files that don't allow it are
                    // skipped and count neither as failed nor as recovered.
                    if (sActionAttribute == null || sActionAttribute.CanRecover == false)
                        continue;

                    if (BridgeWrapper.RecoverDeletedFile(sPath) == false)
                        sFailed = true;
                    else
                        removingItems.Add(sResultFile);
                }

                // One error message covers any number of failed files and appears only after every
                // file has been tried.
                if (sFailed == true)
                    Common.ShowError(Common.GetString("Some of the files has been failed to recovering"));


                foreach (ResultFile sRemovingItem in removingItems)
                {
                    ResultFiles.Remove(sRemovingItem);
                }

                Processing.Visibility = Visibility.Hidden;
                Search.IsEnabled = true;
            });
        }

        void PurgeDeletedFile()
        {
            // Purging asks for confirmation first; declining leaves all controls untouched.
            if (Common.ShowQuestion(Common.GetString("Purge"), Common.GetString( "Are you sure purge the selected the file(s)?")) == false)
                return;

            ProcessName.Text = Common.GetString("Purging...");
            Processing.Visibility = Visibility.Visible;

            Search.IsEnabled = false;
            Recover.IsEnabled = false;
            Purge.IsEnabled = false;
            Common.RunUI(() =>
            {
                List<ResultFile> removingItems = new List<ResultFile>();
                bool sFailed = false;
                foreach (ResultFile sResultFile in FileList.SelectedItems)
                {
                    String sPath = sResultFile.Location;

                    Common.FileActionAttribute sActionAttribute = Common.Instance.GetFileActionAttribute(sPath, true);

                    // As in recovery, files that do not allow purging are skipped without counting
                    // as failures.
                    if (sActionAttribute == null || sActionAttribute.CanPurge == false)
                        continue;
                    

                    if (BridgeWrapper.PurgeDeletedFile(sPath ) == false)
                        sFailed = true;
                    else
                        removingItems.Add(sResultFile);
                }

                if (sFailed == true)
                    Common.ShowError(Common.GetString("Some of the files has been failed to purging"));


                // Removal is deferred for the same reason as in RecoverDeletedFile.
                foreach ( ResultFile sRemovingItem in removingItems)
                {
                    ResultFiles.Remove(sRemovingItem);
                }

                Processing.Visibility = Visibility.Hidden;
                Search.IsEnabled = true;
            });
        }

        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox sListBox = sender as ListBox;

            bool sCanRecover = false;
            bool sCanPurge = false;

            // Both buttons start disabled, so an empty selection leaves them off. Each is then
            // enabled if any selected file allows its action.
            Recover.IsEnabled = false;
            Purge.IsEnabled = false;

            foreach (ResultFile sResultFile in sListBox.SelectedItems)
            {
                Common.FileActionAttribute sActionAttribute = Common.Instance.GetFileActionAttribute(sResultFile.Location, true);

                if (sActionAttribute == null)
                    continue;
                
                if (sActionAttribute.CanRecover)
                {
                    sCanRecover = true;                    
                }

                if (sActionAttribute.CanPurge)
                {
                    sCanPurge = true;                    
                }

                if (sCanRecover == true && sCanPurge == true)
                {
                    break;
                }                                    
            }

            if (sCanRecover)
            {
                Recover.IsEnabled = true;
            }

            if (sCanPurge)
            {
                Purge.IsEnabled = true;
            }
        }

        private void Recover_Click(object sender, RoutedEventArgs e)
        {
            RecoverDeletedFile();
        }

        private void Purge_Click(object sender, RoutedEventArgs e)
        {
            PurgeDeletedFile();
        }
    }
}
