/*
 * Collects a TOTP code, mounts the drive with it and the sign-in details given to the constructor,
 * and reports the outcome in the public fields Result and MountedDrive. OK_Click runs the mount on
 * a worker thread and hands the outcome back to the UI thread through Common.RunUI, which sets
 * both fields and closes the window. Cancel closes with Result 0, so both fields hold the outcome
 * once the window has closed.
 */
using SyleTia.cutie;
using LugClient;
using System;
using System.Threading;
using System.Windows;

namespace SyleTia
{
    /// <summary>
    /// Interaction logic for TOTPAuthWindow.xaml: signs in with the TOTP code of the user's TOTP app.
    /// </summary>
    public partial class TOTPAuthWindow : Window
    {
        private string serverAddress;
        private uint servicePort;
        private string loginID;
        private string password;
        private sbyte driveLetter;
        private string driveLabel;
        private string clientVersion;

        /// <summary>
        /// 1 after a successful mount and 0 after a rejected code or Cancel; it keeps the int
        /// default 0 if the window is closed another way.
        /// </summary>
        public int Result;
        /// <summary>
        /// The value MountTOTP returned; it is set only after OK, and it names a drive only when
        /// positive.
        /// </summary>
        public sbyte MountedDrive;

        public TOTPAuthWindow(string serverAddress, uint servicePort, string loginID, string password, sbyte driveLetter, string driveLabel, string clientVersion)
        {
            this.InitializeComponent();

            this.serverAddress = serverAddress;
            this.servicePort = servicePort;
            this.loginID = loginID;
            this.password = password;
            this.driveLetter = driveLetter;
            this.driveLabel = driveLabel;
            this.clientVersion = clientVersion;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            TOTP.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // An empty code is refused before anything is sent, and the window stays open.
            if (this.TOTP.Text.IsEmpty())
            {
                Common.ShowExclamation(Common.GetString("Input TOTP"));
                return;
            }

            // Progress is never hidden again because the window closes once the mount returns.
            this.Progress.Visibility = Visibility.Visible;
            // The text is read here on the UI thread because the worker thread may not touch the
            // WPF TextBox.
            string totp = this.TOTP.Text;
            new Thread(delegate ()
            {
                // The mount blocks on the network, so it runs off the UI thread.
                sbyte mountedDrive = BridgeWrapper.MountTOTP(serverAddress, servicePort, loginID, password, totp, driveLetter, driveLabel, clientVersion);
                // The fields and Close must run on the UI thread, and the window closes after
                // either outcome, so a rejected code is not retried here.
                Common.RunUI(delegate ()
                {
                    this.MountedDrive = mountedDrive;
                    // A positive value is the mounted drive; zero or less means the code was rejected.
                    if (this.MountedDrive > 0)
                        this.Result = 1;
                    else
                    {
                        Common.ShowError(Common.GetString("Login Error"));
                        this.Result = 0;
                    }
                    this.Close();
                });
            }).Start();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = 0;
            this.Close();
        }
    }
}
