using System;
using System.Windows;
using System.Windows.Forms;
using GartaNo.Util;
using LugClient;

namespace SyleTia
{
    /// <summary>
    /// Start-up: log, Common (dispatcher, Info.xml, registry), the bridge's report handler and log path, then sign-in.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private NotifyIcon notifyIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string logPath = Environment.ExpandEnvironmentVariables(@"%PROGRAMDATA%\Namusoft\FilingBox SMB\Log");
            NMLog.Init("EldaDex", "FilingBox", "SyleTia", logPath);
            Common.Instance.DeleteLogFileByDay(logPath);
            // Report handlers run on the bridge's report thread and read the last error after their dialogs,
            // so RunUI has to return only after the action has run on the dispatcher.
            Common.Init(act => Dispatcher.Invoke(act));
            BridgeWrapper.reportCallbackFunc = Common.Instance.ReportControl.Report;
            BridgeWrapper.setLogPath(logPath + @"\Bridge.log");
            new SigninWindow().Show();
        }

        /// <summary>
        /// The tray icon, shown once the drive is mounted (SigninWindow).
        /// </summary>
        public void ShowNotifyIcon()
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = SyleTia.Properties.Resources.DocIcon;
            notifyIcon.Text = Common.GetString("AppName");
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add("Options", null, (s, a) => Common.Options());
            notifyIcon.ContextMenuStrip.Items.Add("Exit", null, (s, a) => Common.ExitApplication());
            notifyIcon.Visible = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (notifyIcon != null)
                notifyIcon.Dispose();
            base.OnExit(e);
        }
    }
}
