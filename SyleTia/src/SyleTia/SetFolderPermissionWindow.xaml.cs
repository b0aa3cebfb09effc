/*
 * Lets the user rename a shared folder and choose which users may write to it or purge its trash,
 * then pushes those choices through BridgeWrapper. The constructor loads the sorted user
 * directory, the current share name and the existing permission rows. Each row is a PermissionUser
 * whose combo box lists the window's shared Users collection, and whose Tag points back at the row
 * so button and combo handlers can find it. Apply_Click renames the share if the name changed,
 * resets and re-adds every permission, then applies them to the folder. If the window was opened
 * for a newly created share and Apply never succeeded, closing it removes that share again.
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
    /// SetFolderPermissionWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SetFolderPermissionWindow : Window
    {
        /// <summary>
        /// One editable row of the permission list. Tag returns the row itself so controls bound to
        /// it can hand the row to Remove_Click and ComboUser_Initialized. Items exposes the parent
        /// window's Users, so every row's combo box offers the same list.
        /// </summary>
        public class PermissionUser
        {
            public string Name { get; set; }
            public string UserID { get; set; }
            public bool CanWrite { get; set; }
            public bool CanTrashArrange { get; set; }
            public object Tag { get { return this; } }
            public string FullText
            {
                get
                {
                    // A row added by Add_Click has no name or ID yet, so its combo box starts
                    // blank. Otherwise the text matches the "Name (ID)" entries in Users, which is
                    // what ComboUser_LostFocus checks against.
                    if (StringExt.IsEmpty(Name) || StringExt.IsEmpty(UserID)) return "";
                    return string.Format("{0} ({1})", Name, UserID);
                }
            }
            public ObservableCollection<string> Items { get { return window.Users; } }
            private SetFolderPermissionWindow window;
            public PermissionUser(SetFolderPermissionWindow parent) { window = parent; }
        }
        /// <summary>
        /// Display strings in "Name (ID)" form for every known user, filled once in the
        /// constructor.
        /// </summary>
        public ObservableCollection<string> Users = new ObservableCollection<string>();
        /// <summary>
        /// Rows bound to PermissionList; Apply_Click reads the final choices from here.
        /// </summary>
        public ObservableCollection<PermissionUser> PermissionUsers = new ObservableCollection<PermissionUser>();

        private string folderPath;
        /// <summary>
        /// Set by the caller when the share was just created for this dialog; together with applied
        /// it decides in Window_Closed whether the share is removed.
        /// </summary>
        private bool creation = false;
        /// <summary>
        /// Becomes true only after ApplyFolderPermission succeeds.
        /// </summary>
        private bool applied = false;
        /// <summary>
        /// Share name loaded at open, compared in Apply_Click so SetSharedFolderName is called only
        /// when the name changed.
        /// </summary>
        private string previousFolderName = "";

        public SetFolderPermissionWindow(string folderPath, bool creation)
        {
            InitializeComponent();
            this.DataContext = this;
            
            this.folderPath = folderPath;
            Path.Text = folderPath;
            this.creation = creation;

            // 사용자 리스트 로드
            List<string> tmpUsers = new List<string>();  //우선, 문자열을 그대로 저장받고, Users 에게는 정렬된 본 내용을 밀어넣는다.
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
            //정렬하여 출력
            string[] sortedUsers = tmpUsers.OrderBy(c => c).ToArray();
            // Sorting the whole display string orders users by name, then by ID within equal
            // names. For example, "Kim (a)" comes before "Kim (b)", which comes before "Lee (a)".
            foreach (string user in sortedUsers)
            {
                Users.Add(user);
            }
            
            // 현재 폴더의 이름을 로드
            string shareName = BridgeWrapper.GetSharedFolderName(folderPath);
            FolderName.Text = shareName;
            previousFolderName = shareName;

            // 사용자 권한 리스트 로드
            string permJson = BridgeWrapper.PermissionListByFolder(folderPath);
            if (!string.IsNullOrEmpty(permJson))
            {
                JObject data = JObject.Parse(permJson);
                JArray users = (JArray)data["users"];
                foreach (JToken user in users)
                {
                    string name = (string)user["user_name"];
                    string userID = (string)user["user_id"];
                    // Folder and share permissions are read but not kept. The row stores only
                    // whether file access equals write and whether trash access equals purge, and
                    // Apply_Click sends fixed values for the rest.
                    int folderPerm = (int)user["folder_permission"];
                    int filePerm = (int)user["file_permission"];
                    int sharePerm = (int)user["share_permission"];
                    int trashPerm = (int)user["trash_permission"];

                    PermissionUsers.Add(new PermissionUser(this) { Name=name, UserID=userID, CanWrite = filePerm == Common.PermissionFileWrite, CanTrashArrange=trashPerm == Common.PermissionTrashPurge });
                }
            }
            PermissionList.ItemsSource = PermissionUsers;
            NoUserCheck();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the NoUser placeholder while the list is empty; called after every add and remove.
        /// </summary>
        void NoUserCheck()
        {
            if (PermissionUsers.Count == 0) NoUser.Visibility = Visibility.Visible;
            else NoUser.Visibility = Visibility.Hidden;
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The button's Tag holds the row to remove.
            var user = btn.Tag as PermissionUser;

            Common.RunUI(() =>
            {
                PermissionUsers.Remove(user);
                NoUserCheck();
            });
        }

        private void ComboUser_Initialized(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            var user = cb.Tag as PermissionUser;

            // Shows the row's saved user, or nothing for a new row, then requests focus so a user
            // can be picked straight away.
            cb.Text = user.FullText;
            Common.RunUI(() =>
            {
                cb.Focus();
            });
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // New rows default to write access and carry no user until one is picked in the combo
            // box.
            PermissionUsers.Add(new PermissionUser(this) { CanWrite=true });
            NoUserCheck();
        }
        
        // 사용자를 선택 
        private void ComboUser_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            string text = cb.Text;

            // An empty box leaves the row's previous user in place.
            if (text.IsEmpty()) return;

            var user = cb.Tag as PermissionUser;
            // Only an exact match of a listed entry is accepted. Anything else shows a warning and
            // leaves the row's Name and UserID unchanged.
            if (Users.Contains(text) == false)
            {
                Common.ShowExclamation(Common.GetString("The wrong user has selected!"));
            }
            else
            {
                // LastIndexOf splits on the last "(" and ")", so a name that itself contains
                // parentheses still yields the ID from the trailing pair. openParen - 1 drops the
                // space before "(". For example, "Kim (kim01)" gives name "Kim" and ID "kim01".
                int openParen = text.LastIndexOf('(');
                int closeParen = text.LastIndexOf(')');
                // Without both parentheses the row is left as it was.
                if (openParen == -1 || closeParen == -1) return;

                string name = text.SubstringEx(0, openParen - 1);
                string userID = text.SubstringEx(openParen + 1, closeParen);
                user.Name = name;
                user.UserID = userID;
            }
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            string folderName = FolderName.Text;
            if (string.IsNullOrEmpty(folderName))
            {
                Common.ShowError(Common.GetString("Input the folder name"));
            }
            else
            {
                // Renaming happens first. If the new name is already taken, the method stops
                // before any permission is touched and the window stays open.
                if (!folderName.Equals(previousFolderName))
                {
                    if (!BridgeWrapper.SetSharedFolderName(folderPath, folderName))
                    {
                        Common.ShowError(Common.GetString("The folder name exists already. Choose the other one"));
                        return;
                    }
                }

                // The per-user calls carry no folder path; the folder is named only in the final
                // ApplyFolderPermission call. Reset, the Add calls and Apply are therefore issued
                // in this sequence.
                BridgeWrapper.ResetFolderPermission();
                foreach (var u in PermissionUsers)
                {
                    // Rows whose user was never chosen are skipped.
                    if (string.IsNullOrEmpty(u.UserID)) continue;

                    // Unchecked boxes fall back to read-only files and no trash permission.
                    int fileP = Common.PermissionFileRead;
                    int trashP = Common.PermissionNone;

                    if (u.CanWrite) fileP = Common.PermissionFileWrite;
                    if (u.CanTrashArrange) trashP = Common.PermissionTrashPurge;

                    // Each user is sent with folder write, fileP, no share permission and trashP. Only
                    // the write and trash choices vary from row to row.
                    BridgeWrapper.AddFolderPermission(u.UserID, Common.PermissionFolderWrite, fileP, Common.PermissionNone, trashP);
                }
                
                // On failure the window stays open and applied stays false, even though a rename
                // above may already have gone through. Closing a newly created share afterwards
                // still removes it.
                if (!BridgeWrapper.ApplyFolderPermission(folderPath))
                {
                    Common.ShowError(Common.GetString("Can't set the folder permission"));
                    return;
                }
                
                applied = true;
                Common.Instance.RefreshExplorer();
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // For a share created for this dialog, closing without a successful apply removes it
            // again.
            if (creation && !applied) BridgeWrapper.RemoveSharedFolder(folderPath);
        }

        private void Root_Activated(object sender, EventArgs e)
        {
            // Brings the window above others on activation. A background thread then waits one
            // second and clears Topmost through Common.RunUI, so the window does not stay pinned.
            // Each activation starts its own thread.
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
