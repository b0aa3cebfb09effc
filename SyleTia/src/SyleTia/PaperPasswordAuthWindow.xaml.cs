/*
 * Asks for three values from a paper password in order to mount a drive. The constructor stores
 * the connection and mount parameters and has start run on the UI thread through Common.RunUI.
 * start asks the bridge for the character positions and puts them in the question text. OK_Click
 * runs the mount on a background thread and handles the outcome on the UI thread; callers read
 * Result and MountedDrive after the window closes.
 */
using cutie;
using SyleTia.cutie;
using LugClient;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SyleTia
{
    /// <summary>
    /// Interaction logic for PaperPasswordAuthWindow.xaml
    /// </summary>
    public partial class PaperPasswordAuthWindow : Window
    {
        private string serverAddress;
        private string loginID;
        private string password;
        private sbyte driveLetter;
        private string driveLabel;
        private string clientVersion;
        private uint servicePort;

        /// <summary>
        /// 1 after a successful mount and 0 on cancel or failure. It stays at its default of 0 when
        /// the window is closed from the title bar.
        /// </summary>
        public int Result;
        /// <summary>
        /// The value returned by the bridge mount call. Only a value above 0 counts as success.
        /// </summary>
        public sbyte MountedDrive;

        public PaperPasswordAuthWindow(string serverAddress, uint servicePort, string loginID, string password, sbyte driveLetter, string driveLabel, string clientVersion)
        {
            this.InitializeComponent();

            this.serverAddress = serverAddress;
            this.servicePort = servicePort;
            this.loginID = loginID;
            this.password = password;
            this.driveLetter = driveLetter;
            this.driveLabel = driveLabel;
            this.clientVersion = clientVersion;

            new Thread(delegate()
            {
                Common.RunUI(delegate()
                {
                    start();
                });
            }).Start();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Answer.Focus();
        }

        private unsafe void start()
        {
            // The bridge gets a 20-byte buffer and writes the used length back through the
            // pointer, which is why the method is unsafe. Only that many bytes are decoded as
            // UTF-8.
            byte[] charPosBuf = new byte[20];
            int charPosBufLen = 20;
            bool res = BridgeWrapper.RequestPaperPasswordAuth(serverAddress, servicePort, charPosBuf, &charPosBufLen);
            // A failed request shows the message that the paper password must be requested first,
            // then closes the window with Result 0.
            if (res == false)
            {
                Common.ShowError(Common.GetString("Request First"), Common.GetString("Request the paper password first"));
                this.Result = 0;
                this.Close();
                return;
            }

            string charPositions = System.Text.Encoding.UTF8.GetString(charPosBuf, 0, charPosBufLen);
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
                this.Question.Text = String.Format(
                    "Input 3 values without white space continually that values placed at {0} in the paper password. The paper password would be usable if TOTP is not available, and it's the password table valid in 1 day, can be issued through the administrator only.",
                    charPositions);
            else
                this.Question.Text = String.Format(
                    "종이 암호에서 {0}에 위치하는 3개의 값을 공백 없이 연속적으로 입력하세요. 종이 암호는 관리자를 통해서 얻을 수 있으며 TOTP를 사용할 수 없는 경우에 한해 하루만 유효한 암호표 입니다.",
                    charPositions);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // An empty answer stops here without calling the server. The length of the answer is
            // not checked against the three values asked for.
            if (this.Answer.Text.IsEmpty())
            {
                Common.ShowExclamation(Common.GetString("Input Values"), Common.GetString("Input 3 values of the paper password"));
                return;
            }

            // The progress indicator stays visible until the window closes, because every outcome
            // of the mount closes the window.
            this.Progress.Visibility = Visibility.Visible;
            string answer = this.Answer.Text;
            new Thread(delegate ()
            {
                sbyte mountedDrive = BridgeWrapper.MountPaperPassword(serverAddress, servicePort, loginID, password, answer, driveLetter, driveLabel, clientVersion);
                Common.RunUI(delegate ()
                {
                    this.MountedDrive = mountedDrive;
                    // Zero or a negative value counts as failure. The window closes in both cases,
                    // so a wrong answer cannot be retried in this window.
                    if (this.MountedDrive > 0)
                    {
                        this.Result = 1;
                        this.Close();
                    }
                    else
                    {
                        Common.ShowError(Common.GetString("Invalid the paper password values"));
                        this.Result = 0;
                        this.Close();
                        return;
                    }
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
