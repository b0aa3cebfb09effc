/*
 * Shows a title and message either as a notice with one OK button or as a yes/no question. The
 * choice is reported through Result, for the caller to read after the window closes.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SyleTia
{
    /// <summary>
    /// MessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Stays false when the window is closed without a button, so that counts as No.
        /// </summary>
        public bool Result = false;
        public MessageWindow(string title, string message, bool question)
        {
            InitializeComponent();
            Label.Text = title;
            Message.Text = message;
            if (question)
            {
                Question.Visibility = Visibility.Visible;
                OK.Visibility = Visibility.Hidden;
                // Enter chooses No in a question, so a stray key press declines.
                No.IsDefault = true;
            }
            else
            {
                Question.Visibility = Visibility.Hidden;
                OK.Visibility = Visibility.Visible;
                OK.IsDefault = true;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            this.Close();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            this.Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Raised above other windows for one second on each activation, then released on the
            // UI thread.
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
    }
}
