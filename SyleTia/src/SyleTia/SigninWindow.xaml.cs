/*
 * Runs the sign-in window. At start it ends a second running copy, fills the ID, domain and
 * password from the saved values, and, when both save flags are set, signs in automatically on
 * first activation. The first activation also reads the server address and port from HKLM and
 * opens the settings dialog when either is missing. Login checks the input, then on a new thread
 * resolves a cloud domain to a server and calls BridgeWrapper.Mount. The returned code goes back
 * through Common.RunUI: failures reset saved values, some negative codes close the window, other
 * negative codes drive the second-factor dialogs, and a drive letter completes sign-in by writing
 * the registry, setting Common.Instance.UserID and hiding the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using LugClient;
using GartaNo.Util;
using cutie;
using SyleTia.cutie;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;


namespace SyleTia
{
    /// <summary>
    /// SigninWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SigninWindow : Window
    {
        /// <summary>
        /// Makes the server settings read in Window_Activated happen only once. It is set before
        /// the read, so a failing read is not retried on later activations.
        /// </summary>
        bool settingOnce = false;
        public SigninWindow()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Prepares the form from the app mode and the saved sign-in values, unless another copy of
        /// the process is already running.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            NMLog.Info("중복실행 확인");
            string thisprocessname = Process.GetCurrentProcess().ProcessName;
            // The current process has this name too, so a count above 1 means another copy is
            // running. Example: with two copies the count is 2, and this one quits.
            if (Process.GetProcesses().Count(p => p.ProcessName == thisprocessname) > 1)
            {
                this.Hide();
                // The message and shutdown are queued through Common.RunUI, and the method returns
                // at once. None of the form setup or saved-value loading runs for the duplicate.
                Common.RunUI(new Action(() =>
                {
                    Common.ShowExclamation("Check System Tray", Common.GetString("The application running already!"));
                    Application.Current.Shutdown();

                }));
                return;
            }
            Version.Text = String.Format("Version {0}", Common.Instance.Info.CInfo.Version);

            // Cloud mode shows the domain field and starts focus there. The other branch collapses
            // that row to zero height, and Login checks the domain only in cloud mode.
            if (Common.Instance.Info.IsCloud)
            {
                // The AppName resource set here is what the HKLM "process name" value is written
                // from after a successful sign-in.
                Application.Current.Resources["AppName"] = "FilingBox Cloud SMB";
                DomainID.Focus();
            }
            else
            {
                Application.Current.Resources["AppName"] = "FilingBox SMB";
                DomainInput_Grid.Height = new GridLength(0);
                ID.Focus();
            }            

            // The key is opened with false here and with true at the places below that write
            // values.
            RegDB reg = new RegDB(Registry.CurrentUser, "Software\\EldaDex\\FilingBox Standard", false);
            // Both flags must exist and equal 1 to reach the automatic sign-in path. A missing
            // flag or any other value falls to the ID-only branch in the else below.
            if (reg.Exists("Saved ID") && reg.Exists("Saved Password") && reg.GetInt("Saved ID") == 1 && reg.GetInt("Saved Password") == 1)
            {
                SaveID.IsChecked = true;
                SavePassword.IsChecked = true;
                string savedID = BridgeWrapper.ReadSavedID();
                string savedPassword = BridgeWrapper.ReadSavedPassword();
                // Automatic sign-in needs both stored values. If either is empty, the code below
                // only fills in what is there and waits for the user.
                if (!String.IsNullOrEmpty(savedID) && !String.IsNullOrEmpty(savedPassword))
                {
                    // In cloud mode the saved domain is restored too, because Login reads
                    // DomainID.Text and refuses an empty domain.
                    if (Common.Instance.Info.IsCloud) DomainID.Text = BridgeWrapper.ReadSavedDomain();
                    ID.Text = savedID;
                    // The box holds the saved password, so signing in again by hand after a failed
                    // automatic sign-in sends it as well.
                    Password.Password = savedPassword;
                    // Signs in at the first activation, after Window_Activated has read the server address.
                    EventHandler signin = null;
                    // Unsubscribing before calling Login means only the first activation signs in.
                    // Later activations, such as the return from a dialog, do not.
                    Activated += signin = (s, a) => { Activated -= signin; Login(savedID, savedPassword); };
                    // The early return skips the Close and the ValidatePasswordEnable call at the
                    // end of the method, so the key is closed here.
                    reg.Close();
                    return;
                }
                // Partial data: the fields that have values are filled in and both boxes stay
                // checked. Nothing is sent until the user clicks Sign in.
                if (!String.IsNullOrEmpty(savedID))
                {
                    if (Common.Instance.Info.IsCloud) DomainID.Text = BridgeWrapper.ReadSavedDomain();
                    ID.Text = savedID;
                }
                if (!String.IsNullOrEmpty(savedPassword)) Password.Password = savedPassword;
            }
            else
            {
                // Only the ID is remembered, so it is filled in and focus moves to the password
                // box. If the stored ID is empty, the box and the checkbox are left as they are
                // even though the flag is 1.
                if (reg.Exists("Saved ID") && reg.GetInt("Saved ID") == 1)
                {
                    string savedID = BridgeWrapper.ReadSavedID();
                    if (!String.IsNullOrEmpty(savedID))
                    {
                        if (Common.Instance.Info.IsCloud) DomainID.Text = BridgeWrapper.ReadSavedDomain();
                        ID.Text = savedID;
                        SaveID.IsChecked = true;
                        Password.Focus();
                    }
                }
            }
            reg.Close();

            // Sets SavePassword's enabled state to match SaveID after the boxes were checked
            // above.
            ValidatePasswordEnable();
        }

        /// <summary>
        /// Runs on each activation. With a remembered ID, the password box gets focus again; the
        /// server settings part runs only the first time.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {            
            if (SaveID.IsChecked.Value && ID.Text != "") Password.Focus();
            if (!settingOnce)
            {
                settingOnce = true;
                try
                {
                    // Non-cloud sign-in uses this address and port. In cloud mode, Login replaces
                    // both with the values the account server returns.
                    Common.Instance.LugServerAddress = Common.RegCtrl.Reg_KeyReadValue(Controls.RegstrCtrl.Reg_Type.HKLM_TYPE, "Software\\EldaDex\\FilingBox Standard", "ServerAddress");
                    string serverPort = Common.RegCtrl.Reg_KeyReadValue(Controls.RegstrCtrl.Reg_Type.HKLM_TYPE, "Software\\EldaDex\\FilingBox Standard", "ServerPort");                    
                    // A missing port, or one that is not a number, becomes 0, which opens the
                    // settings dialog below.
                    if (String.IsNullOrEmpty(serverPort))
                        Common.Instance.LugServicePort = 0;
                    else
                        Common.Instance.LugServicePort = UInt32.TryParse(serverPort, out uint port) ? port : 0;
                    // An empty address, or port 0 from a missing or non-numeric value, opens the
                    // settings dialog as a modal child of this window.
                    if (String.IsNullOrEmpty(Common.Instance.LugServerAddress) || Common.Instance.LugServicePort == 0)
                    {
                        SettingsWindow sw = new SettingsWindow();
                        sw.Owner = this;
                        sw.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    // Read failures are only logged. settingOnce is already true, so nothing reads
                    // them again.
                    NMLog.Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// A successful sign-in sets Common.Instance.UserID and then hides the window. Closing it
        /// while the user ID is still empty, by the title bar or by the Close calls in Login, exits
        /// the application.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (Common.Instance.UserID.IsEmpty()) Common.ExitApplication(false);
        }

        /// <summary>
        /// Checks the input on the UI thread, then starts the network and mount work on a new
        /// thread and returns. Each outcome is handled later in a block passed to Common.RunUI.
        /// Signin and Settings stay disabled until that block enables them again or hides the
        /// window.
        /// </summary>
        private void Login(string loginID, string loginPassword)
        {
            String givenLoginID;
            string domain = DomainID.Text;
            // The domain is checked first in cloud mode, so an empty domain is reported even when
            // the ID and password are empty too.
            if(Common.Instance.Info.IsCloud)
            {
                if (String.IsNullOrEmpty(domain))
                {
                    Common.ShowError(Common.GetString("Warning_InputDomainID"));
                    return;
                }
            }
            
            if (String.IsNullOrEmpty(loginID))
            {
                Common.ShowError(Common.GetString("Warning_InputUserID"));
            }
            else if (String.IsNullOrEmpty(loginPassword))
            {
                Common.ShowError(Common.GetString("Warning_InputPassword"));
            }
            else
            {
                // givenLoginID is what BridgeWrapper.SaveID stores on success when SaveID is
                // checked. It holds the same value as loginID.
                givenLoginID = loginID;
                // Only non-cloud mode needs the address read from the registry. Cloud mode gets it
                // from the account server on the background thread.
                if (!Common.Instance.Info.IsCloud && Common.Instance.LugServerAddress.IsEmpty())
                {
                    Common.ShowError(Common.GetString("The server address or service port are invalid. Set these in the settings first"));
                }
                else if (Common.Instance.UsedMountDrive(Common.Instance.MountDrive))
                {
                    // The chosen drive is in use, so the user is told, the choice is reset to "*",
                    // and settings open. The mount step maps "*" to 0. Sign-in does not continue,
                    // so the user has to click Sign in again.
                    Common.ShowError(string.Format("{0}:\\{1}", Common.Instance.MountDrive, Common.GetString("Warning_UseMountDrive")));
                    Common.Instance.MountDrive = "*";
                    SettingsWindow sw = new SettingsWindow();
                    sw.Owner = this;
                    sw.ShowDialog();
                }
                else
                {
                    // The buttons are disabled and progress is shown before the thread starts, so
                    // a second click cannot start another sign-in meanwhile.
                    Signin.IsEnabled = false;
                    Settings.IsEnabled = false;
                    Progress.Visibility = System.Windows.Visibility.Visible;
                    new Thread(() =>
                    {
                        //클라우드 서버의 경우 DomainID를 작성해 보낸 후
                        //서버를 약속받고 회원께서 사용하시는 API를 셋팅하는 부분.
                        if (Common.Instance.Info.IsCloud)
                        {
                            // Asks the account server which server handles this domain. On
                            // success, the reply's address and port replace LugServerAddress and
                            // LugServicePort for the mount below.
                            HttpClient client = new HttpClient();
                            //TLS 12
                            System.Net.ServicePointManager.SecurityProtocol =
                                System.Net.SecurityProtocolType.Tls
                                | System.Net.SecurityProtocolType.Tls11
                                | System.Net.SecurityProtocolType.Tls12;
                            client.DefaultRequestHeaders.Accept.Clear();
                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));

                            bool reqResult = false;
                            try
                            {
                                var postUrl = String.Format("https://{0}:{1}/api/getDomainServer", Common.Instance.Info.AccountSvr.ServerIP, Common.Instance.Info.AccountSvr.ServerPort);
                                NMLog.Debug(postUrl);
                                // Posts the domain as form data and blocks this background thread,
                                // not the UI thread, until the reply arrives.
                                var postTask = client.PostAsync(postUrl, new FormUrlEncodedContent(new Dictionary<string, string> { { "domain", domain } }));
                                postTask.Wait();
                                if (postTask.Result.IsSuccessStatusCode)
                                {
                                    // The reply is parsed as JSON with a boolean "result". When it
                                    // is true, "address" and "port" are read; when it is false,
                                    // "message" is logged. A missing or mistyped field throws and
                                    // lands in the catch below.
                                    var responseString = postTask.Result.Content.ReadAsStringAsync().Result;
                                    JObject dResults = JObject.Parse(responseString);

                                    if ((bool)dResults["result"])
                                    {
                                        Common.Instance.LugServerAddress = (string)dResults["address"];
                                        // Example: a reply with "port": 9000 sets LugServicePort
                                        // to 9000 for the Mount call.
                                        Common.Instance.LugServicePort = (uint)dResults["port"];
                                        reqResult = true;
                                    }
                                    else
                                    {
                                        string errMsg = (string)dResults["message"];
                                        NMLog.Error(String.Format("getDomainServer <{0}, {1}, {2}> errMsg={3}", domain, Common.Instance.Info.AccountSvr.ServerIP, Common.Instance.Info.AccountSvr.ServerPort, errMsg));
                                    }
                                }
                                else
                                {
                                    NMLog.Error(String.Format("Failed to request. domain=[{0}] <{1}>", domain, postUrl));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Network errors, parse errors and failed field conversions all
                                // end here. The buttons are restored, a connection error is shown,
                                // and the thread ends before any mount.
                                NMLog.Exception(ex.ToString());
                                Common.RunUI(new Action(() =>
                                {
                                    Progress.Visibility = System.Windows.Visibility.Hidden;
                                    Signin.IsEnabled = true;
                                    Settings.IsEnabled = true;
                                    Common.ShowError(Common.GetString("Connect with FilingBox Cloud Service"));
                                }));
                                return;
                            }
                            // Reached on a non-success status or a false "result". Both are
                            // reported to the user as an unknown domain.
                            if (!reqResult)
                            {
                                Common.RunUI(new Action(() =>
                                {
                                    Progress.Visibility = System.Windows.Visibility.Hidden;
                                    Signin.IsEnabled = true;
                                    Settings.IsEnabled = true;
                                    Common.ShowError(Common.GetString("Not Found Domain"), Common.GetString("There is no such domain. Please check the domain inner with the user ID."));
                                }));
                                return;
                            }
                        }


                        // Mount takes the drive letter as a signed byte. An empty or "*" choice
                        // passes 0; otherwise the character code of the first character is passed.
                        // Example: MountDrive "Z" gives 90.
                        sbyte driveLetter;
                        if (String.IsNullOrEmpty(Common.Instance.MountDrive)) driveLetter = 0;
                        else if (Common.Instance.MountDrive == "*") driveLetter = 0;
                        else driveLetter = Convert.ToSByte(Common.Instance.MountDrive[0]);

                        // The returned code selects the branch below. 0 is a failed sign-in, and
                        // -100, -101 and -102 have their own branches. Other negative values carry
                        // second-factor flags, and a positive value is used as the mounted drive's
                        // character code, for example 90 for Z.
                        sbyte mountedDrive = BridgeWrapper.Mount(Common.Instance.LugServerAddress
                                                                , Common.Instance.LugServicePort
                                                                , loginID
                                                                , loginPassword
                                                                , driveLetter
                                                                , Common.GetString("AppName")
                                                                , Common.Instance.Info.CInfo.Version);

                        Common.RunUI(new Action(() =>
                        {
                            // A failed sign-in clears the stored ID and password, unchecks
                            // SavePassword and writes Saved Password = 0. The next start therefore
                            // does not try the same password automatically.
                            if (mountedDrive == 0)
                            {
                                Progress.Visibility = System.Windows.Visibility.Hidden;
                                BridgeWrapper.ResetID();
                                BridgeWrapper.ResetPassword();
                                Common.ShowError(Common.GetString("Login Error"));

                                SavePassword.IsChecked = false;
                                Password.Password = "";
                                RegDB reg = new RegDB(Registry.CurrentUser, "Software\\EldaDex\\FilingBox Standard", true);
                                reg["Saved Password"] = 0;
                                reg.Close();

                                ValidatePasswordEnable();
                                Signin.IsEnabled = true;
                                Settings.IsEnabled = true;
                            }
                            else if (mountedDrive == -100)
                            {
                                Progress.Visibility = System.Windows.Visibility.Hidden;
                                Common.ShowError(Common.GetString("Invalid Client Version"), Common.GetString("You have to update the client application"));

                                // If IsUpdatable is false, Close ends the sign-in with no user ID
                                // set, which Window_Closed handles by exiting the application.
                                if (Common.Instance.IsUpdatable())
                                {
                                    if (Common.ShowQuestion(Common.GetString("Update Application"), Common.GetString("There is new version of the FilingBox. Do you want to update it now?")))
                                    {
                                        Common.Instance.UpdateClient();
                                    }
                                    else
                                    {
                                        Signin.IsEnabled = true;
                                        Settings.IsEnabled = true;
                                    }
                                }
                                else
                                {
                                    Close();
                                }
                            }
                            else if (mountedDrive == -101)
                            {
                                // The -101 and -102 codes are not retried from this window. The
                                // error is shown and the window closed, which with no user ID
                                // exits the application.
                                Progress.Visibility = System.Windows.Visibility.Hidden;
                                Common.ShowError(Common.GetString("User Licenses"), Common.GetString("Not enough user licenses"));
                                Close();
                            }
                            else if (mountedDrive == -102)
                            {
                                Progress.Visibility = System.Windows.Visibility.Hidden;
                                Common.ShowError(Common.GetString("Security Enforcement")
                                                ,Common.GetString("Failed enable the security enforcement. Check the important services running"));
                                Close();
                            }
                            else
                            {
                                #region Second Check
                                // Any other negative code carries second-factor flags, and
                                // negating it gives the flag set. Example: -3 gives 3, which is
                                // kept in TwoFactorAuthenticationFlag and tested against the two
                                // flag constants below.
                                if(mountedDrive < 0)
                                {
                                    Progress.Visibility = System.Windows.Visibility.Hidden;
                                    int _secondAuthFlag = mountedDrive * -1;
                                    Common.Instance.TwoFactorAuthenticationFlag = _secondAuthFlag;
                                    // TOTPRequired without TOTPSetup runs setup first, and with
                                    // TOTPSetup the code is asked for directly. TOTPSetup alone,
                                    // without TOTPRequired, also asks for the code in the last
                                    // branch.
                                    if((_secondAuthFlag & Common.TOTPRequired) == Common.TOTPRequired)
                                    {
                                        if ((_secondAuthFlag & Common.TOTPSetup) != Common.TOTPSetup)
                                        {
                                            SetupTOTPWindow setupWindow = new SetupTOTPWindow(Common.Instance.LugServerAddress
                                                                                            , Common.Instance.LugServicePort
                                                                                            , loginID);
                                            setupWindow.Owner = this;
                                            // The buttons are enabled again as soon as setup
                                            // closes, whatever its result. The branch for a result
                                            // other than 1 or 2 returns without doing this itself.
                                            setupWindow.ShowDialog();
                                            ValidatePasswordEnable();
                                            Signin.IsEnabled = true;
                                            Settings.IsEnabled = true;
                                            // Result 2 switches to the paper password dialog. It
                                            // gets the same mount parameters and, when its Result
                                            // is 1, supplies the drive through MountedDrive.
                                            if (setupWindow.Result == 2)
                                            {
                                                PaperPasswordAuthWindow authWindow = new PaperPasswordAuthWindow(Common.Instance.LugServerAddress
                                                                                                , Common.Instance.LugServicePort
                                                                                                , loginID
                                                                                                , loginPassword
                                                                                                , driveLetter
                                                                                                , Common.GetString("AppName")
                                                                                                , Common.Instance.Info.CInfo.Version);
                                                authWindow.Owner = this;
                                                authWindow.ShowDialog();
                                                // Any result other than 1 abandons this sign-in and
                                                // clears the stored ID and password along with the
                                                // password box.
                                                if (authWindow.Result != 1)
                                                {
                                                    BridgeWrapper.ResetID();
                                                    BridgeWrapper.ResetPassword();
                                                    SavePassword.IsChecked = false;
                                                    Password.Password = "";
                                                    Password.Focus();
                                                    ValidatePasswordEnable();
                                                    Signin.IsEnabled = true;
                                                    Settings.IsEnabled = true;
                                                    return;
                                                }
                                                mountedDrive = authWindow.MountedDrive;
                                            }
                                            else if (setupWindow.Result != 1) return;
                                            else
                                            {
                                                // Result 1 mounts again with the TOTP code from the
                                                // setup dialog. The call is handed to the progress
                                                // window through ReserveProcessing. Its result is
                                                // copied into mountedDrive before the window is
                                                // closed, so the value is in place when ShowDialog
                                                // returns.
                                                CommonProgressWindow progressWindow = new CommonProgressWindow();
                                                progressWindow.Init();
                                                progressWindow.SetIntermediate(Common.GetString("Connecting"), Common.GetString("Authentication signing into the server..."));
                                                progressWindow.ReserveProcessing(new Action(() =>
                                                {
                                                    sbyte totpMountedDrive = BridgeWrapper.MountTOTP(Common.Instance.LugServerAddress
                                                                                                    , Common.Instance.LugServicePort
                                                                                                    , loginID
                                                                                                    , loginPassword
                                                                                                    , setupWindow.TOTPValue
                                                                                                    , driveLetter
                                                                                                    , Common.GetString("AppName")
                                                                                                    , Common.Instance.Info.CInfo.Version);
                                                    Common.RunUI(new Action(() =>
                                                    {
                                                        mountedDrive = totpMountedDrive;
                                                        progressWindow.Close();
                                                    }));
                                                }));
                                                progressWindow.ShowDialog();
                                                // A code of 0 or below from MountTOTP counts as
                                                // failure. Here only the password box and
                                                // SavePassword are cleared; the stored ID and
                                                // password are not reset.
                                                if (mountedDrive <= 0)
                                                {
                                                    SavePassword.IsChecked = false;
                                                    Password.Password = "";
                                                    Password.Focus();
                                                    ValidatePasswordEnable();
                                                    Signin.IsEnabled = true;
                                                    Settings.IsEnabled = true;
                                                    return;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The code is already set up, so only the one-time
                                            // code is asked for. The dialog takes the mount
                                            // parameters and, on Result 1, gives the drive through
                                            // MountedDrive.
                                            TOTPAuthWindow authWindow = new TOTPAuthWindow(Common.Instance.LugServerAddress
                                                                                    , Common.Instance.LugServicePort
                                                                                    , loginID
                                                                                    , loginPassword
                                                                                    , driveLetter
                                                                                    , Common.GetString("AppName")
                                                                                    , Common.Instance.Info.CInfo.Version);
                                            authWindow.Owner = this;
                                            authWindow.ShowDialog();
                                            if (authWindow.Result != 1)
                                            {
                                                BridgeWrapper.ResetID();
                                                BridgeWrapper.ResetPassword();
                                                SavePassword.IsChecked = false;
                                                Password.Password = "";
                                                Password.Focus();
                                                ValidatePasswordEnable();
                                                Signin.IsEnabled = true;
                                                Settings.IsEnabled = true;
                                                return;
                                            }
                                            mountedDrive = authWindow.MountedDrive;
                                        }
                                    }
                                    else if((_secondAuthFlag & Common.TOTPSetup) == Common.TOTPSetup)
                                    {
                                        // TOTPSetup without TOTPRequired: the code is still asked
                                        // for, with the same handling as in the branch above.
                                        TOTPAuthWindow authWindow = new TOTPAuthWindow(Common.Instance.LugServerAddress
                                                                                , Common.Instance.LugServicePort
                                                                                , loginID
                                                                                , loginPassword
                                                                                , driveLetter
                                                                                , Common.GetString("AppName")
                                                                                , Common.Instance.Info.CInfo.Version);
                                        authWindow.Owner = this;
                                        authWindow.ShowDialog();
                                        if (authWindow.Result != 1)
                                        {
                                            BridgeWrapper.ResetID();
                                            BridgeWrapper.ResetPassword();
                                            SavePassword.IsChecked = false;
                                            Password.Password = "";
                                            Password.Focus();
                                            ValidatePasswordEnable();
                                            Signin.IsEnabled = true;
                                            Settings.IsEnabled = true;
                                            return;
                                        }
                                        mountedDrive = authWindow.MountedDrive;
                                    }
                                }
                                #endregion Second Check

                                // Success path. The drive is stored as a one-character string in
                                // both HKCU and HKLM; for example, 90 is written as "Z".
                                RegDB reg = new RegDB(Registry.CurrentUser, "Software\\EldaDex\\FilingBox Standard", true);
                                reg["Mounted Drive"] = String.Format("{0}", (char)(mountedDrive));
                                reg["Mount Type"] = "Lug";
                                reg["User ID"] = loginID;

                                RegDB hklm_reg = new RegDB(Registry.LocalMachine, "Software\\EldaDex\\FilingBox Standard", true);
                                hklm_reg["Mounted Drive"] = String.Format("{0}", (char)(mountedDrive));
                                hklm_reg["User ID"] = loginID;
                                hklm_reg["process name"] = Application.Current.Resources["AppName"].ToString();

                                // Window_Initialized reads these flags at the next start. Saved ID
                                // and Saved Password both set to 1 sign in automatically, and
                                // Saved ID alone fills in the ID. The domain is saved together
                                // with the ID, in non-cloud mode as well.
                                if (SaveID.IsChecked.Value)
                                {
                                    reg["Saved ID"] = 1;
                                    BridgeWrapper.SaveID(givenLoginID);
                                    BridgeWrapper.SaveDomain(domain);
                                }
                                else reg["Saved ID"] = 0;

                                // While SaveID is unchecked, SaveID_Click keeps SavePassword
                                // unchecked and disabled, which decides whether this branch stores
                                // the password.
                                if (SavePassword.IsChecked.Value)
                                {
                                    reg["Saved Password"] = 1;
                                    BridgeWrapper.SavePassword(loginPassword);
                                }
                                else reg["Saved Password"] = 0;

                                reg.Close();
                                hklm_reg.Close();

                                // With UserID set, Window_Closed no longer exits the application
                                // when this window closes.
                                Common.Instance.UserID = loginID;
                                Common.Instance.MountedDrive = (char)mountedDrive;
                                ((App)Application.Current).ShowNotifyIcon();

                                // The window is hidden, not closed; the application goes on with
                                // the notify icon shown above.
                                this.Visibility = System.Windows.Visibility.Hidden;

                                // Example: drive 90 opens Explorer at "Z:\".
                                if (Common.Instance.OpenExplorer) ShellHelper.OpenExplorer(String.Format("{0}:\\", (char)mountedDrive));

                                // The update offer comes only after the mount and the connection
                                // check have started, so declining it leaves the signed-in session
                                // running.
                                Common.StartCheckConnection();
                                if (Common.Instance.IsUpdatable())
                                {
                                    if (Common.ShowQuestion(Common.GetString("Update Application"), Common.GetString("There is new version of the FilingBox. Do you want to update it now?")))
                                    {
                                        Common.Instance.UpdateClient();
                                    }
                                }
                            }
                        }));
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Sends what the user typed. The automatic sign-in in Window_Initialized calls Login with
        /// the stored values instead.
        /// </summary>
        private void Signin_Click(object sender, RoutedEventArgs e)
        {
            Login(ID.Text, Password.Password);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel exits with the same call Window_Closed makes when no user is signed in.
            Common.ExitApplication(false);
        }

        /// <summary>
        /// Opens the settings dialog modally, whatever the current address and port are, unlike the
        /// check on first activation.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow sw = new SettingsWindow();
            sw.Owner = this;
            sw.ShowDialog();
        }

        /// <summary>
        /// Only SavePassword's enabled state follows SaveID here, and its checked state is left as
        /// is. SaveID_Click is the handler that also unchecks it.
        /// </summary>
        private void ValidatePasswordEnable()
        {
            if (SaveID.IsChecked.Value) SavePassword.IsEnabled = true;
            else SavePassword.IsEnabled = false;
        }

        /// <summary>
        /// Unchecking SaveID also unchecks SavePassword and disables it. Checking SaveID again only
        /// enables it and leaves it unchecked.
        /// </summary>
        private void SaveID_Click(object sender, RoutedEventArgs e)
        {

            if (SaveID.IsChecked.Value) SavePassword.IsEnabled = true;
            else
            {
                SavePassword.IsChecked = false;
                SavePassword.IsEnabled = false;
            }
        }
    }
}
