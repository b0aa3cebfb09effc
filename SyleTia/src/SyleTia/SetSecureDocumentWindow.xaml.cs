/*
 * Marks a file as a secure document, or edits or releases an existing one, by choosing a security
 * level and the users allowed access. The constructor fills the level list and loads the sorted
 * user directory. If BridgeWrapper returns secure information for the file, it also shows the
 * level, registration time, owner and user rows, and switches the window into update mode. Each
 * PermissionUser row points back at itself through Tag and lists the window's shared Users.
 * Apply_Click gathers the chosen IDs into JSON and calls SetSecureDoc or UpdateSecureDoc depending
 * on that mode, while Release_Click turns the document back into a normal file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using SyleTia.cutie;
using Newtonsoft.Json.Linq;

using LugClient;

namespace SyleTia
{
    /// <summary>
    /// SetSecureDocumentWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SetSecureDocumentWindow : Window
    {
        /// <summary>
        /// One row of the access list, holding only a user with no per-user rights. Tag hands the
        /// row to the Remove button and combo handlers, and Items gives each combo the window's
        /// Users as its choices.
        /// </summary>
        public class PermissionUser
        {
            public string Name { get; set; }
            public string UserID { get; set; }
            public object Tag { get { return this; } }
            public string FullText
            {
                get
                {
                    // Blank for rows added by Add_Click, otherwise the same "Name (ID)" form as
                    // the Users entries.
                    if (StringExt.IsEmpty(Name) || StringExt.IsEmpty(UserID)) return "";
                    return string.Format("{0} ({1})", Name, UserID);
                }
            }
            public ObservableCollection<string> Items { get { return window.Users; } }
            private SetSecureDocumentWindow window;
            public PermissionUser(SetSecureDocumentWindow parent) { window = parent;  }
        }
        public ObservableCollection<string> Users = new ObservableCollection<string>();
        public ObservableCollection<PermissionUser> PermissionUsers = new ObservableCollection<PermissionUser>();
        
        private string filePath;
        /// <summary>
        /// Registering user's ID from the loaded info. It is compared with Common.Instance.UserID
        /// to enable Release and to limit level changes in Apply_Click.
        /// </summary>
        private string owner;
        /// <summary>
        /// Level at open; a non-owner may not go above it when updating.
        /// </summary>
        private int originalSecureLevel;
        /// <summary>
        /// True when secure info was found for the file, which selects UpdateSecureDoc over
        /// SetSecureDoc.
        /// </summary>
        private bool update = false;

        public SetSecureDocumentWindow(string filePath)
        {
            InitializeComponent();
            this.DataContext = this;

            this.filePath = filePath;
            Path.Text = filePath;

            // Index 0 is "None" and indices 1 to 10 hold "1" to "10", so a level from 1 to 10
            // equals its SelectedIndex. For example, level 4 selects index 4, whose text is "4".
            Level.Items.Add("None");
            for (int i = 0; i<10; ++i)
            {
                Level.Items.Add(string.Format("{0}", i+1));
            }

            List<string> tmpUsers = new List<string>();
            string userJson = BridgeWrapper.GetUsers();
            if (!string.IsNullOrEmpty(userJson))
            {
                JObject data = JObject.Parse(userJson);
                JArray users = (JArray)data["users"];
                foreach (JToken user in users)
                {
                    string name = (string)user["name"];
                    string userID = (string)user["user_id"];
                    tmpUsers.Add(string.Format("{0} ({1})", name, userID));
                }
            }
            // Sorted by the full display string, so by name first.
            string[] sortedUsers = tmpUsers.OrderBy(c => c).ToArray();
            foreach(string user in sortedUsers)
            {
                Users.Add(user);
            }

            // 보안문서의 보안정보를 로드
            string secureJson = BridgeWrapper.GetSecureDocInfo(filePath);
            if (!string.IsNullOrEmpty(secureJson))
            {
                update = true;
                JObject data = JObject.Parse(secureJson);
                int secureLevel = (int)data["secure_level"];
                // Registration time arrives as separate UTC fields and is shown converted to local
                // time.
                DateTime reg = new DateTime((int)data["reg_year"], (int)data["reg_month"], (int)data["reg_day"],
                    (int)data["reg_hour"], (int)data["reg_minute"], (int)data["reg_second"], DateTimeKind.Utc);
                string regUserID = (string)data["reg_user_id"];
                string regUserName = (string)data["reg_user_name"];
                owner = regUserID;
                originalSecureLevel = secureLevel;
                RegisteredAt.Text = string.Format("{0}", reg.ToLocalTime());
                // Level 10000 stands for no level and maps to "None"; Apply_Click maps "None" back
                // to 10000.
                if (secureLevel == 10000) Level.SelectedIndex = 0;
                else Level.SelectedIndex = secureLevel;
                RegisteredBy.Text = string.Format("{0}({1})", regUserName, regUserID);

                JArray users = (JArray)data["users"];
                foreach (JToken user in users)
                {
                    string userID = (string)user["user_id"];
                    string name = (string)user["user_name"];
      
                    PermissionUsers.Add(new PermissionUser(this) { Name=name, UserID=userID });
                }


                // Release appears only for a document that is already secure, and is enabled only
                // for its registering user.
                Release.Visibility = Visibility.Visible;
                if (owner != Common.Instance.UserID) Release.IsEnabled = false;
            }
            else update = false;

            PermissionList.ItemsSource = PermissionUsers;
            CheckPermissionText();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the NoUser placeholder while the list is empty; called after every add and remove.
        /// </summary>
        void CheckPermissionText()
        {
            if (PermissionUsers.Count == 0) NoUser.Visibility = Visibility.Visible;
            else NoUser.Visibility = Visibility.Hidden;
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            var user = btn.Tag as PermissionUser;

            Common.RunUI(() =>
            {
                PermissionUsers.Remove(user);
                CheckPermissionText();
            });
        }

        private void ComboUser_Initialized(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            var user = cb.Tag as PermissionUser;

            cb.Text = user.FullText;
            Common.RunUI(() =>
            {
                cb.Focus();
            });
        }

        private void Release_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation; declining leaves everything as it is.
            if (!Common.ShowQuestion(Common.GetString("Release Secure Document"),
            Common.GetString("Are you sure to this secure document to be a normal document?")))
                return;

            // On failure the window stays open.
            if (!BridgeWrapper.ReleaseSecureDoc(filePath))
            {
                Common.ShowExclamation(Common.GetString("Failed to release the secure document"));
                return;
            }

            Common.Instance.RefreshExplorer();
            Close();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // New rows start with no user and are skipped by Apply_Click until one is picked.
            PermissionUsers.Add(new PermissionUser(this));
            CheckPermissionText();
        }

        // 사용자를 선택 
        private void ComboUser_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            string text = cb.Text;

            // An empty box keeps the row's previous user. Text that is not exactly in Users only
            // shows a warning and also keeps it.
            if (text.IsEmpty()) return;

            var user = cb.Tag as PermissionUser;
            if (Users.Contains(text) == false)
            {
                Common.ShowExclamation(Common.GetString("The wrong user has selected!"));
            }
            else
            {
                // LastIndexOf takes the last parenthesis pair as the ID. openParen - 1 drops the
                // space before "(".
                int openParen = text.LastIndexOf('(');
                int closeParen = text.LastIndexOf(')');
                // Without both parentheses the row is left unchanged.
                if (openParen == -1 || closeParen == -1) return;

                string name = text.SubstringEx(0, openParen - 1);
                string userID = text.SubstringEx(openParen + 1, closeParen);
                user.Name = name;
                user.UserID = userID;
            }
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Builds {"users": [id, ...]} from rows that have a chosen user; the level is passed
            // separately.
            JObject js = new JObject();
            JArray users = new JArray();
            foreach (var u in PermissionUsers)
            {
                if (string.IsNullOrEmpty(u.UserID)) continue;
                users.Add(u.UserID);
            }

            // With no level selected, the method stops here before any call to BridgeWrapper.
            if (StringExt.IsEmpty(Level.Text))
            {
                Common.ShowExclamation(Common.GetString("Set Level"), "Select the security level first!");
                return;
            }

            int level = 10000;
            // Maps "None" to 10000 and any other text through int.Parse; for example, "7" gives 7.
            if (!Level.Text.Equals("None")) level = int.Parse(Level.Text);

            js["users"] = users;
            if (update == false)
            {
                // First registration. The failure message is in English when the UI culture is
                // en-US and in Korean for every other culture.
                if (!BridgeWrapper.SetSecureDoc(filePath, level, js.ToString()))
                {
                    if(Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
                        Common.ShowError(string.Format("Can't set '{0}' as a secure document!", filePath));
                    else
                        Common.ShowError(string.Format("'{0}'를 보안문서로 등록할 수 없습니다.", filePath));

                    return;
                }
            }
            else
            {
                // Only non-owners are limited, and a level above the one at open is refused. For
                // example, with an original level of 3, picking 5 is refused while 2 passes.
                // Choosing "None" gives 10000 and is refused too, unless the original was 10000.
                if (owner != Common.Instance.UserID && level > originalSecureLevel)
                {
                    Common.ShowError(Common.GetString("You can't downgrade its security level"));
                    return;
                }
                if (!BridgeWrapper.UpdateSecureDoc(filePath, level, js.ToString()))
                {
                    if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
                        Common.ShowError(string.Format("Can't update the secure document '{0}'!", filePath));
                    else
                        Common.ShowError(string.Format("보안문서 '{0}'를 업데이트 할 수 없습니다.", filePath));
                    return;
                }
            }
            // Reached only after the set or update call succeeded.
            Common.Instance.RefreshExplorer();
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Root_Activated(object sender, EventArgs e)
        {
            // Raises the window above others on activation, then a background thread clears
            // Topmost after one second through Common.RunUI. A new thread starts on every
            // activation.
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
