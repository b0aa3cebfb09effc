/*
 * Edits the comment of one revision of a file. The constructor's own text assignment is excluded
 * from the change flag, so Save calls the bridge only after the user has edited the text. Save
 * with no edits leaves the window open. Result becomes true only after the bridge accepts the
 * comment, and the window then closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SyleTia
{
    /// <summary>
    /// RevisionCommentWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RevisionCommentWindow : Window
    {
        string path;
        int seq;
        bool updated = false;

        public bool Result = false;
        public RevisionCommentWindow(string path, int seq, string comment)
        {
            InitializeComponent();
            Comment.Text = comment;
            // Setting Text raised TextChanged; only the user's edits count.
            updated = false;
            this.path = path;
            this.seq = seq;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Comment.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if(updated)
            {
                if (!LugClient.BridgeWrapper.SetRevisionComment(path, seq, Comment.Text))
                    Common.ShowError(Common.GetString("Can't set the revision's comment"));
                else
                {
                    Result = true;
                    Close();
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Comment_TextChanged(object sender, TextChangedEventArgs e)
        {
            updated = true;
        }
    }
}
