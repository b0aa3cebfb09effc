using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

using LugClient;
using SyleTia.cutie;

namespace SyleTia
{
    /// <summary>
    /// Starts the access mode of secure documents, asking once for the password when the session requires it.
    /// Closing leaves the last error for the report's caller: "Succeed" when every document started, else the
    /// bridge's error or a message of its own.
    /// </summary>
    public partial class StartMultiSecureDocumentAccessModeWindow : Window
    {
        /// <summary>
        /// path and access type of each secure document
        /// </summary>
        private List<KeyValuePair<string, int>> docs = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// Left as the last error when the window closes before the documents were tried.
        /// </summary>
        private string error = "Canceled";

        /// <summary>
        /// files is JSON holding a "files" array of objects, each with a "path" and an "access_type".
        /// </summary>
        public StartMultiSecureDocumentAccessModeWindow(string files)
        {
            InitializeComponent();

            foreach (JToken t in (JArray)JObject.Parse(files)["files"])
            {
                string path = (string)t["path"];
                docs.Add(new KeyValuePair<string, int>(path, (int)t["access_type"]));
                SecureDocList.Items.Add(path.Substring(path.LastIndexOf("\\") + 1));
            }

            // Init is queued onto the UI thread so it runs after the constructor returns, letting
            // Close inside Init work on a shown window.
            new Thread(() => Common.RunUI(Init)).Start();
        }

        private void Init()
        {
            string session = BridgeWrapper.GetSessionInfo();
            if (string.IsNullOrEmpty(session))
            {
                error = Common.GetString("Can't get the session information. Contact with an administrator");
                Close();
                return;
            }

            bool accessWithPassword;
            try
            {
                accessWithPassword = (bool)JObject.Parse(session)["access_secure_document_with_password"];
            }
            catch (Exception)
            {
                error = Common.GetString("Exception occurred while processing the start secure document access mode. Contact with an administrator");
                Close();
                return;
            }

            if (accessWithPassword)
            {
                EntryPassword.Visibility = Visibility.Visible;
                Password.Focus();
            }
            else
                Start("");
        }

        /// <summary>
        /// The bridge leaves "Succeed" or its error as the last error; the first failure ends the batch.
        /// </summary>
        private void Start(string password)
        {
            error = null;
            foreach (KeyValuePair<string, int> doc in docs)
            {
                if (!BridgeWrapper.StartSecureDocAccessMode(doc.Key, password, doc.Value))
                    break;
            }
            Close();
        }

        private void StartAccess_Click(object sender, RoutedEventArgs e)
        {
            if (Password.Password.IsEmpty())
                Common.ShowError(Common.GetString("You should submit the password to access to the document"));
            else
                Start(Password.Password);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (error != null)
                BridgeWrapper.SetLastError(error);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Topmost is set and then cleared about a second later, which raises the window without pinning it.
            Topmost = true;
            new Thread(() => {
                Thread.Sleep(1000);
                Common.RunUI(() => { Topmost = false; });
            }).Start();
        }
    }
}
