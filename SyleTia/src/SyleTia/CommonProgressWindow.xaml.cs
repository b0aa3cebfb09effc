/*
 * Drives a progress window that switches between an indeterminate bar and a 0–100 percentage bar,
 * and can run one reserved background action when the window is activated. Callers set text
 * through SetIntermediate, SetTitle and Set. Each activation or BringTop raises the window above
 * others for one second. Closing clears the shared Common.Instance.ProgressWin reference.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Threading;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

using SyleTia.cutie;

namespace SyleTia
{
    /// <summary>
    /// CommonProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CommonProgressWindow : Window
    {
        /// <summary>
        /// Work handed in by ReserveProcessing; Window_Activated starts it at most once, flagged by
        /// activated.
        /// </summary>
        Action act = null;
        private bool activated = false;
        
        public CommonProgressWindow()
        {
            InitializeComponent();
            Progress.Minimum = 0;
            Progress.Maximum = 100;
            Progress.Value = 0;
            Init();
        }

        /// <summary>
        /// Keeps the range at 0 to 100 so a percentage string maps straight onto Value; "42" puts
        /// the bar at 42 of 100.
        /// </summary>
        public void Init()
        {
            Progress.Minimum = 0;
            Progress.Maximum = 100;
            Progress.Value = 0;
        }

        public void SetIntermediate(string title, string message)
        {
            TitleText.Text = title;
            Message.Text = message;
            Percentage.Visibility = System.Windows.Visibility.Hidden;
            Progress.IsIndeterminate = true;
        }

        public void SetTitle(string title)
        {
            TitleText.Text = title;
        }

        /// <summary>
        /// percentage must be numeric text, since it is parsed as a double; a null argument leaves
        /// the window unchanged. Takes the bar back out of the indeterminate mode SetIntermediate
        /// set.
        /// </summary>
        public void Set(string message, string percentage)
        {
			if (message == null || percentage == null)
				return;

            Percentage.Visibility = System.Windows.Visibility.Visible;
            Progress.IsIndeterminate = false;
            Message.Text = message;
            Percentage.Text = string.Format("{0}%", percentage);
            Progress.Value = double.Parse(percentage);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Topmost is raised for one second, then dropped on the UI thread, so the window comes
            // to the front without staying above other windows.
            this.Topmost = true;
            new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(1000);
                Common.RunUI(new Action(() =>
                {
                    this.Topmost = false;
                }));
            })).Start();
            
            // If ReserveProcessing comes after the first activation, act waits for the next one.
            // act runs on a worker thread, so its UI updates must be passed to the UI thread, as
            // the Topmost reset is.
            if (!activated && act != null)
            {
                activated = true;
                new Thread(new ThreadStart(() =>
                {
                    act();
                })).Start();
            }
        }

        public void BringTop()
        {
            var desktopWidth = SystemParameters.PrimaryScreenWidth;
            var desktopHeight = SystemParameters.PrimaryScreenHeight;
            var width = this.Width;
            var height = this.Height;
            // Centres on the primary screen: a 1920x1080 screen and a 400x200 window give Left 760
            // and Top 440.
            this.Left = desktopWidth / 2 - width / 2;
            this.Top = desktopHeight / 2 - height / 2;
            Topmost = true;
            new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(1000);
                Common.RunUI(new Action(() =>
                {
                    this.Topmost = false;
                }));
            })).Start();
        }

        public void ReserveProcessing(Action act)
        {
            this.act = act;
        }

        private void Window_Closing(object sender, EventArgs e)
        {
            Common.Instance.ProgressWin = null;
        }
    }
}
