/*
 * Shows the secure documents named in a JSON string and asks the user to confirm access, adding a
 * password box when the session requires one. The constructor fills the list from the "files"
 * array and reads the session flag; if either step fails it records an error through BridgeWrapper
 * and closes the window once it is loaded. StartAccess_Click and Cancel_Click set Confirmed before
 * closing, so Confirmed is meant to be read after the window closes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows;

using cutie;
using LugClient;
using SyleTia.cutie;

namespace SyleTia
{
    /// <summary>
    /// Multi secure document Access Window
    /// </summary>
    public partial class AccessMultiSecureDocumentWindow : Window
    {
        /// <summary>
        /// path list of the secure document
        /// </summary>
        private List<string> paths = new List<string>();
        /// <summary>
        /// Set only from the session's access_secure_document_with_password value; it both shows
        /// the password entry and makes StartAccess_Click refuse an empty password.
        /// </summary>
        private bool accessWithPassword = false;

        public bool Confirmed = false;

        public AccessMultiSecureDocumentWindow(string files)
        {
            InitializeComponent();

            JObject candidates = JObject.Parse(files);
            JArray jfiles = (JArray)candidates["files"];

            foreach (JToken t in jfiles)
            {
                string path = (string)t["path"];
                paths.Add(path);
                // Keeps the text after the last backslash for display, e.g. "C:\docs\a.txt" gives
                // index 7 and shows "a.txt"; a path with no backslash gives -1 and is shown whole,
                // while the full path stays in paths.
                int index = path.LastIndexOf("\\");
                string file = path.Substring(index + 1);
                SecureDocList.Items.Add(file);
            }

            string session = BridgeWrapper.GetSessionInfo();
            if (string.IsNullOrEmpty(session))
            {
                BridgeWrapper.SetLastError(Common.GetString("Can't get the session information. Contact with an administrator"));
                // Closing inside the constructor would make the caller's ShowDialog throw, so the
                // window closes once it is shown.
                Loaded += (sender, args) => Close();
            }
            else
            {
                try
                {
                    JObject js = JObject.Parse(session);
                    // A malformed session string, or a flag that can't be converted to bool, falls
                    // into the catch below rather than escaping the constructor.
                    accessWithPassword = (bool)js["access_secure_document_with_password"];
                }
                catch (Exception)
                {
                    BridgeWrapper.SetLastError(Common.GetString("Exception occurred while processing the start secure document access mode. Contact with an administrator"));
                    Loaded += (sender, args) => Close();
                    return;
                }

                if (accessWithPassword)
                {
                    EntryPassword.Visibility = System.Windows.Visibility.Visible;
                    Password.Focus();
                }
            }

        }

        private void StartAccess_Click(object sender, RoutedEventArgs e)
        {
            string password = Password.Password;
            if (accessWithPassword && password.IsEmpty())
            {
                Common.ShowError(Common.GetString("You should submit the password to access to the document"));
            }
            else
            {
                Confirmed = true;
                this.Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Confirmed = false;
            Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            Topmost = true;
            // Topmost is raised on each activation to bring the window forward, then a new
            // background thread drops it after one second through Common.RunUI so the window
            // doesn't stay above other windows.
            new Thread(() => {
                Thread.Sleep(1000);
                Common.RunUI(() => { Topmost = false; });
            }).Start();
        }
    }
}
