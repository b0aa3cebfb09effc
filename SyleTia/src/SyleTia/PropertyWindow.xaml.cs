/*
 * Shows a file's properties: its name, folder, size, icon and revision count, plus the lock owner.
 * When the bridge returns secure-document data, it also shows the document's level, type,
 * registrant, permitted users and access history. The constructor does all the work once: each
 * bridge call returns a JSON string, which is parsed and copied into the XAML controls. Users and
 * Histories are filled there and become the item sources of the two lists. ShowRevisions_Click
 * opens the revision list for the stored path, and each activation briefly raises the window above
 * others.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Threading;
using SyleTia.cutie;

namespace SyleTia
{
    /// <summary>
    /// PropertyWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PropertyWindow : Window
    {
        /// <summary>
        /// Row of the permitted-users list; Name joins both fields, so UserName "alpha" and UserID
        /// "a1" show as "alpha(a1)".
        /// </summary>
        public class User
        {
            public string UserID { get; set; }
            public string UserName { get; set; }
            public string Name
            {
                get
                {
                    return string.Format("{0}({1})", UserName, UserID);
                }
            }
        }

        /// <summary>
        /// Row of the access-history list; Started holds UTC and is shown in local time, while
        /// Duration arrives already formatted by the constructor.
        /// </summary>
        public class History
        {
            public string UserID { get; set; }
            public string UserName { get; set; }
            public string Name
            {
                get
                {
                    return string.Format("{0}({1})", UserName, UserID);
                }
            }
            public DateTime Started { get; set; }
            public string DisplayStarted
            {
                get
                {
                    // Only the exact culture name "en-US" gets the English wording; every other
                    // culture, including other English ones, gets the Korean text.
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
                        return string.Format("From {0}", Started.ToLocalTime());
                    else
                        return string.Format("{0} 부터", Started.ToLocalTime());
                }
            }
            public string Duration { get; set; }
            public string DisplayDuration
            {
                get
                {
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
                        return string.Format("while {0}", Duration);
                    else
                        return string.Format("{0} 동안", Duration);
                }
            }
            public string Path { get; set; }
        }

        /// <summary>
        /// Filled only in the constructor before being bound as ItemsSource, so the lists show the
        /// full set on first display.
        /// </summary>
        public ObservableCollection<User> Users = new ObservableCollection<User>();
        public ObservableCollection<History> Histories = new ObservableCollection<History>();

        /// <summary>
        /// Registration data of a secure document; set only when GetSecureDocInfo returns text,
        /// otherwise left at defaults.
        /// </summary>
        DateTime registeredAt;
        string regUserID;
        string regUserName;

        string lockOwner;
        /// <summary>
        /// Kept so ShowRevisions_Click can open the revisions of the same file after the
        /// constructor ends.
        /// </summary>
        string filePath;

        public PropertyWindow(string path)
        {
            InitializeComponent();

            filePath = path;

            // For "C:\Docs\a.txt" the last backslash is at 7, so FileName gets "a.txt" and the
            // part before index 7 goes to Location.
            int idx = path.LastIndexOf("\\");

            FileName.Text = path.Substring(idx + 1);
            Location.Text = path.SubstringEx(0, idx);

            // When the JSON's result flag is false the Revisions text is left untouched; only an
            // empty reply sets "-".
            string result = LugClient.BridgeWrapper.GetRevisionList(path);
            if (!result.IsEmpty())
            {
                JObject jp = JObject.Parse(result);
                if (((bool)jp["result"]) == true)
                {
                    JArray revisions = (JArray)jp["revisions"];

                    Revisions.Text = string.Format("{0}", revisions.Count);
                }
            } else
            {
                Revisions.Text = "-";
            }

            // A dot before the last backslash belongs to a folder name, so the file has no extension.
            idx = path.LastIndexOf('.');
            if (idx == -1 || idx < path.LastIndexOf('\\'))
            {
                FileIcon.Source = Common.Instance.DefaultAppIcon();
            } else
            {
                string ext = path.Substring(idx + 1).ToUpper();

                // EXE and ICO files carry their own icon, so it is read from the file itself
                // instead of from the per-extension cache.
                if (ext.Equals("EXE") || ext.Equals("ICO"))
                {
                    BitmapSource source = IconTools.ToBitmapSource(IconTools.GetIconForFile(path, ShellIconSize.LargeIcon));

                    FileIcon.Source = source;
                } else
                {
                    // The cache is keyed by the upper-case extension; the shell icon is then
                    // fetched and stored under that key either way, so each shown extension ends
                    // up in AppIconBitmaps.
                    if (Common.AppIconBitmaps.Contains(ext))
                        FileIcon.Source = (BitmapSource)Common.AppIconBitmaps[ext];

                    BitmapSource source = IconTools.ToBitmapSource(IconTools.GetIconForExtension("." + ext, ShellIconSize.LargeIcon));

                    Common.AppIconBitmaps[ext] = source;

                    FileIcon.Source = source;
                }
            }

            // Length reads the size from disk, and FileInfo.Length throws when the path doesn't
            // exist.
            FileInfo info = new FileInfo(path);

            Size.Text = Humanize.Size(info.Length);

            // A non-empty reply marks a secure document; an empty one collapses the whole
            // SecureInfo section instead.
            result = LugClient.BridgeWrapper.GetSecureDocInfo(path);
            if (!string.IsNullOrEmpty(result))
            {
                NoPermissionUserList.Visibility = Visibility.Hidden;

                JObject jp = JObject.Parse(result);

                Level.Text = string.Format("{0}", (int)jp["secure_level"]);

                int doc_type = (int)jp["doc_type"];
                // A doc_type matching neither constant leaves DocType with its XAML text.
                switch (doc_type)
                {
                    case Common.SecureDocumentTypeGeneral:
                        DocType.Text = Common.GetString("General Secure Document");
                        break;
                    case Common.SecureDocumentTypePII:
                        DocType.Text = Common.GetString("Secure Document contains Pesonal Identifiable Information");
                        break;
                }

                // The parts are taken as UTC and shown through ToLocalTime; an out-of-range part,
                // such as month 13, makes the DateTime constructor throw.
                registeredAt = new DateTime((int)jp["reg_year"], (int)jp["reg_month"], (int)jp["reg_day"],
                    (int)jp["reg_hour"], (int)jp["reg_minute"], (int)jp["reg_second"], DateTimeKind.Utc);

                regUserID = (string)jp["reg_user_id"];
                regUserName = (string)jp["reg_user_name"];

                if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
                    Registered.Text = string.Format("by {0}({1}) at {2}", regUserName, regUserID, registeredAt.ToLocalTime());
                else
                    Registered.Text = string.Format("등록자: {0}({1}), 등록일시: {2}", regUserName, regUserID, registeredAt.ToLocalTime());

                JArray users = (JArray)jp["users"];
                // Tracks whether the users array had any entry, so an empty array shows the NoUser
                // label.
                bool exist = false;
                foreach (JToken tk in users)
                {
                    exist = true;
                    Users.Add(new User() { UserID = (string)tk["user_id"], UserName = (string)tk["user_name"] });
                }
                UserList.ItemsSource = Users;
                if (!exist)
                    NoUser.Visibility = Visibility.Visible;
                else
                    NoUser.Visibility = Visibility.Hidden;

                // Access history is requested only for secure documents; an empty reply leaves
                // NoPermissionAccessHistoryList visible and the list unbound.
                result = LugClient.BridgeWrapper.GetSecureDocAccessHistory(path);
                if(!string.IsNullOrEmpty(result))
                {
                    NoPermissionAccessHistoryList.Visibility = Visibility.Hidden;
                    bool history_exist = false;
                    jp = JObject.Parse(result);
                    JArray history = (JArray)jp["history"];
                    foreach (JToken tk in history)
                    {
                        history_exist = true;
                        string _user_id = (string)tk["user_id"];
                        string _user_name = (string)tk["user_name"];
                        int _year = (int)tk["start_year"];
                        int _month = (int)tk["start_month"];
                        int _day = (int)tk["start_day"];
                        int _hour = (int)tk["start_hour"];
                        int _minute = (int)tk["start_minute"];
                        int _second = (int)tk["start_second"];
                        int _days = (int)tk["days"];
                        int _hours = (int)tk["hours"];
                        int _minutes = (int)tk["minutes"];
                        int _seconds = (int)tk["seconds"];

                        string _duration = "";

                        // Zero parts are skipped: 0 days, 2 hours, 0 minutes and 5 seconds give
                        // "2h5s", and all zeros give an empty string.
                        if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
                        {
                            if (_days > 0)
                                _duration += string.Format("{0}d", _days);
                            if (_hours > 0)
                            _duration += string.Format("{0}h", _hours);
                            if (_minutes > 0)
                                _duration += string.Format("{0}m", _minutes);
                            if (_seconds > 0)
                                _duration += string.Format("{0}s", _seconds);
                        } else

                        {
                            if (_days > 0)
                                _duration += string.Format("{0}일", _days);
                            if (_hours > 0)
                                _duration += string.Format("{0}시간", _hours);
                            if (_minutes > 0)
                                _duration += string.Format("{0}분", _minutes);
                            if (_seconds > 0)
                                _duration += string.Format("{0}초", _seconds);
                        }

                        // The stored path is relative to the mounted drive: drive "X" and
                        // "docs\a.txt" give "X:\docs\a.txt".
                        string _path = string.Format("{0}:\\{1}", Common.Instance.MountedDrive, (string)tk["path"]);

                        Histories.Add(new History() { UserID = _user_id, UserName = _user_name,
                            Started = new DateTime(_year, _month, _day, _hour, _minute, _second, DateTimeKind.Utc),
                            Duration = _duration, Path = _path
                        });
                    }
                    AccessHistoryList.ItemsSource = Histories;

                    if (!history_exist)
                        NoHistory.Visibility = Visibility.Visible;
                    else
                        NoHistory.Visibility = Visibility.Hidden;

                }
            }
            else
            {
                SecureInfo.Visibility = Visibility.Collapsed;
            }

            result = LugClient.BridgeWrapper.GetFileActionAttribute(path);
            if(!result.IsEmpty())
            {
                JObject jp = JObject.Parse(result);

                if (((bool)jp["result"]) == true)
                {
                    // Lock details appear only when the reply succeeded and names an owner;
                    // otherwise LockInfo keeps its XAML visibility.
                    lockOwner = (string)jp["lock_owner"];

                    if (!string.IsNullOrEmpty(lockOwner))
                    {
                        LockOwner.Text = (string)jp["lock_owner_full_name"];
                        LockInfo.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Opens modally, owned by and centered on this window, for the path given to the
        /// constructor.
        /// </summary>
        private void ShowRevisions_Click(object sender, RoutedEventArgs e)
        {
            RevisionsWindow wnd = new RevisionsWindow(filePath);
            wnd.Owner = this;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wnd.ShowDialog();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Raises the window above others, then a background thread clears Topmost after one second
        /// so it doesn't stay pinned. The reset goes through Common.RunUI because Topmost belongs
        /// to the window's thread. Each activation starts another such thread.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            Topmost = true;
            new Thread(() =>
            {
                Thread.Sleep(1000);
                Common.RunUI(() =>
                {
                    Topmost = false;
                });
            }).Start();
        }
    }
}
