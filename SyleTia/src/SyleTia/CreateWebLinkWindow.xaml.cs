/*
 * Lets the user turn a set of documents into a web download link. The paths in the docs JSON are
 * expanded to files and listed, and secure documents are confirmed in a dialog.
 * BridgeWrapper.CreateWebLinkPrepare then returns an id, a link and a default expiry, and the link
 * goes to the clipboard at once. OK or Email sends the chosen password, download count and expiry
 * with confirm true under that id, while Cancel sends confirm false. The setup outcome is left in
 * BridgeWrapper's last-error text.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using SyleTia.cutie;
using Newtonsoft.Json.Linq;
using LugClient;

namespace SyleTia
{
    /// <summary>
    /// CreateWebLinkWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateWebLinkWindow : Window
    {
        public ObservableCollection<TargetFile> targetFiles = new ObservableCollection<TargetFile>();
        /// <summary>
        /// Link id from CreateWebLinkPrepare; Process and Cancel_Click send it back so the bridge
        /// acts on the prepared link.
        /// </summary>
        private string ID;
        private string docs;
        private string secureDocs;

        public CreateWebLinkWindow(string docs, string secureDocs)
        {
            InitializeComponent();
            this.docs = docs;
            this.secureDocs = secureDocs;

            // Init is passed through a worker thread and Common.RunUI rather than called here, so
            // it runs outside the constructor; it may open a dialog and close this window.
            new Thread(new ThreadStart(() =>
            {
                Common.RunUI(new Action(() => 
                {
                    Init();
                }));
            })).Start();
        }

        private void getFiles(string path)
        {
            var info = new FileInfo(path);
            // A directory is expanded only one level deep in practice through recursion on
            // Directory.GetFiles, which lists files only, so subfolders inside it are not
            // collected. A listed path that no longer exists adds nothing.
            if (info.Exists || Directory.Exists(path))
            {
                if ((info.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    var lst = Directory.GetFiles(path);
                    foreach (var p in lst)
                        getFiles(p);
                }
                else
                {
                    long size = info.Length;
                    // Name holds the full path and Size the byte length.
                    targetFiles.Add(new TargetFile() { Name = path, Size = size });
                }
            }
        }

        private void Init()
        {
            // Cleared first so each failure below leaves its own message; "Succeed" is written
            // only when every step passed.
            BridgeWrapper.SetLastError("");

            var result = JObject.Parse(docs);
            // docs must be a JSON object whose "files" array holds objects with a "path", and
            // getFiles expands each path.
            var files = (JArray)result["files"];
            foreach (var e in files)
            {
                var path = (string)e["path"];
                getFiles(path);
            }

            if (targetFiles.Count == 0)
            {
                BridgeWrapper.SetLastError("Can't access the secure document");
                this.Close();
                return;
            }
            FileList.ItemsSource = targetFiles;

            // A non-empty secureDocs needs the user to confirm access before the link is prepared.
            if (!string.IsNullOrEmpty(secureDocs))
            {
                var win = new AccessMultiSecureDocumentWindow(secureDocs);
                win.ShowDialog();
                if (!win.Confirmed)
                {
                    BridgeWrapper.SetLastError("Can't access the secure document");
                    Close();
                    return;
                }
            }

            // The bridge gets the same docs text and answers with result, id, link, expire_year,
            // expire_month and expire_day.
            var got = BridgeWrapper.CreateWebLinkPrepare(docs);
            var resultObj = JObject.Parse(got);
            if (!(bool)resultObj["result"])
            {
                BridgeWrapper.SetLastError("Can't create the web link");
                Close();
                return;
            }

            ID = (string)resultObj["id"];
            var link = (string)resultObj["link"];

            DownloadLink.Text = link;
            // The link stays on the clipboard even if the user later cancels.
            Clipboard.SetText(link);

            var year = (int)resultObj["expire_year"];
            var month = (int)resultObj["expire_month"];
            var day = (int)resultObj["expire_day"];
            // The server date is a day; it is shown as that day in every time zone.
            var expireDate = new DateTime(year, month, day);
            ExpiredAt.SelectedDate = expireDate;

            // Applies the checkboxes' starting values to the password and count fields.
            Validate();

            BridgeWrapper.SetLastError("Succeed");
        }

        /// <summary>
        /// Enables the two password boxes only while ProtectedByPassword is checked, and the count
        /// box only while LimitedByCount is checked. The click handlers call it and then focus the
        /// field just enabled.
        /// </summary>
        private void Validate()
        {
            if (ProtectedByPassword.IsChecked.Value)
            {
                Password.IsEnabled = true;
                PasswordConfirm.IsEnabled = true;
            }
            else
            {
                Password.IsEnabled = false;
                PasswordConfirm.IsEnabled = false;
            }

            if (LimitedByCount.IsChecked.Value)
                DownloadLimits.IsEnabled = true;
            else
                DownloadLimits.IsEnabled = false;
        }
        
        /// <summary>
        /// Checks run in order: matching passwords, a parsable count, a picked date. The first
        /// failure shows an error and returns false, so the window stays open.
        /// </summary>
        private bool Process()
        {
            if (ProtectedByPassword.IsChecked.Value && Password.Password != PasswordConfirm.Password)
            {
                Common.ShowError(Common.GetString("Passwords are mismatch"));
                return false;
            }

            // A count is sent only while the count limit is checked; a non-numeric or overflowing
            // count is refused.
            int downloadLimits = 0;
            // An empty box or an unchecked limit sends 0.
            if (LimitedByCount.IsChecked.Value && !string.IsNullOrEmpty(DownloadLimits.Text))
            {
                try
                {
                    downloadLimits = int.Parse(DownloadLimits.Text);
                }
                catch (Exception)
                {
                    Common.ShowError(Common.GetString("Input Values"));
                    return false;
                }
            }
            if (!ExpiredAt.SelectedDate.HasValue)
            {
                Common.ShowError(Common.GetString("Input Values"));
                return false;
            }
            // The picked day is sent as is, as the server reads it as a day.
            var expireDate = ExpiredAt.SelectedDate.Value;

            var send = new JObject();
            send["id"] = ID;
            // An unchecked password box sends an empty password, even if text remains in the
            // boxes.
            send["password"] = ProtectedByPassword.IsChecked.Value ? Password.Password : "";
            send["download_limits"] = downloadLimits;
            send["expire_year"] = expireDate.Year;
            send["expire_month"] = expireDate.Month;
            send["expire_day"] = expireDate.Day;
            send["confirm"] = true;

            // A false result keeps the window open for another try; on success the caller closes
            // it.
            var got = BridgeWrapper.CreateWebLink(send.ToString());
            var result = JObject.Parse(got);
            if (!(bool)result["result"])
            {
                Common.ShowError(Common.GetString("Can't create the web link"));
                return false;
            }

            return true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (Process())
                Close();
        }

        private void Email_Click(object sender, RoutedEventArgs e)
        {
            if (Process())
            {
                // An empty mailto: opens the default mail program with a blank message; the link
                // is already on the clipboard from Init.
                System.Diagnostics.Process.Start("mailto:");
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The counterpart of Process's confirm true, sent under the prepared id; the answer is
            // not read and the window closes either way.
            var send = new JObject();
            send["id"] = ID;
            send["confirm"] = false;

            BridgeWrapper.CreateWebLink(send.ToString());

            Close();
        }

        private void LimitedByCount_Click(object sender, RoutedEventArgs e)
        {
            Validate();
            DownloadLimits.Focus();
        }

        private void ProtectedByPassword_Click(object sender, RoutedEventArgs e)
        {
            Validate();
            Password.Focus();
        }

        private void Root_Activated(object sender, EventArgs e)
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

        public class TargetFile
        {
            public string Name { get; set; }
            public long Size { get; set; }
            /// <summary>
            /// List text built by Humanize.Size from the byte count.
            /// </summary>
            public string DisplaySize
            {
                get
                {
                    return Humanize.Size(Size);
                }
            }
        }
    }
}
