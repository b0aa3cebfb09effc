/*
 * Shows and saves the client settings. Window_Initialized loads the saved checkbox states from the
 * current user's registry key, the server, port and cloud settings from the shared Common
 * instance, and the user name and access level from a JSON string returned by BridgeWrapper. The
 * change handlers set the updated flag, and OK_Click uses that flag and the password box to decide
 * whether anything needs saving; a typed new password is confirmed in PasswordConfirmWindow first.
 * Common.Instance.OptionsWin points at this window from construction until it closes, and the TOTP
 * checkbox sets up or releases TOTP at once rather than waiting for OK.
 */
using cutie;
using SyleTia.cutie;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using LugClient;
using Newtonsoft.Json.Linq;

namespace SyleTia
{
	/// <summary>
	/// Interaction logic for OptionsWindow.xaml
	/// </summary>
	public partial class OptionsWindow : Window
	{
        /// <summary>
        /// Every change handler sets this after initialization. When it is still false and no new
        /// password is typed, OK closes without saving anything.
        /// </summary>
        bool updated;

		public OptionsWindow()
		{
            // Publishes this window on the shared instance. Cancel, OK and Window_Closing set it
            // back to null.
            Common.Instance.OptionsWin = this;

			this.InitializeComponent();
		}

		private void Window_Initialized(object sender, EventArgs e)
		{
            // When the TOTPRequired bit is set, the checkbox is hidden, so TOTP cannot be released
            // from here. Otherwise the box shows whether the TOTPSetup bit is set; for example, a
            // flag with only TOTPSetup set shows the box checked.
            if ((Common.Instance.TwoFactorAuthenticationFlag & Common.TOTPRequired) != 0)
            {
                TwoFactorAuthentication.Visibility = Visibility.Collapsed;
            }
            else
            {
                TwoFactorAuthentication.IsChecked = (Common.Instance.TwoFactorAuthenticationFlag & Common.TOTPSetup) == Common.TOTPSetup;
            }

			// The same key is opened again in OK_Click with true as the last argument, to store
			// these values.
			RegDB db = new RegDB(Microsoft.Win32.Registry.CurrentUser, "Software\\EldaDex\\FilingBox Standard", false);

			// The null check skips the unboxing when the value is missing, and the checkbox then
			// keeps its XAML default.
			if(db["Saved ID"] != null && (int)db["Saved ID"] == 1)
				SaveID.IsChecked = true;

			if(db["Saved Password"] != null && (int)db["Saved Password"] == 1)
				SavePassword.IsChecked = true;

			// Builds a letter-to-free map. Every letter A to Z starts as free, then the letters of
			// existing drives and of the current mount drive are marked as taken. For example,
			// with drives C and D and mount F, the list gets A, B, E and G to Z, in Hashtable
			// order rather than alphabetical order.
			DriveInfo[] infos = DriveInfo.GetDrives();
			Hashtable drives = new Hashtable();

			// A ~ Z
			for(char letter = 'A'; letter <= 'Z'; letter++)
				drives[letter] = true;

			foreach(DriveInfo info in infos)
				drives[info.Name[0]] = false;

			string mount = Common.Instance.MountDrive;
			// '*' is what OK_Click stores for the automatic choice, so it reserves no letter.
			if(!string.IsNullOrEmpty(mount) && mount != "*")
				drives[mount[0]] = false;

			List<string> combo = new List<string>();

			foreach(DictionaryEntry item in drives)
			{
				if((bool)item.Value)
				{
					combo.Add(string.Format("{0}", item.Key));
				}
			}


			IsCloudService.IsChecked = Common.Instance.Info.IsCloud;
			OpenExplorer.IsChecked = Common.Instance.OpenExplorer;

			// Sets the address panel for the cloud checkbox before the text fields are filled.
			Validate();

			// Setting these texts can raise the TextChanged handlers, which set updated to true.
			// That is why the flag is cleared only after this point.
			MountDrive.Text = Common.Instance.AutomaticMountDrive;
			ServerAddress.Text = Common.Instance.LugServerAddress;
			ServicePort.Text = Common.Instance.LugServicePort.ToString();

			// 값 변경을 넣기 전에 updated를 초기화 한다
			updated = false;

            string loginInfoJson = BridgeWrapper.GetLoginInfo();
            JObject loginInfo = JObject.Parse(loginInfoJson);

            UserName.Text = (string)loginInfo["user_name"];
            int level = (int)loginInfo["access_level"];
            // Only the exact en-US UI culture gets English text; every other culture gets the
            // Korean strings. Level 10000 is shown as having no access level.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
            {
                if (level != 10000)
                    AccessLevel.Text = String.Format("Access level {0}", level);
                else
                    AccessLevel.Text = "You have no access level";
            }
            else
            {
                if (level != 10000)
                    AccessLevel.Text = String.Format("접근 레벨 {0}", level);
                else
                    AccessLevel.Text = "접근 레벨 없음";
            }
        }
        
		void Validate()
		{
			// The address panel is visible only while the cloud box is unchecked. A null IsChecked
			// counts as unchecked.
			Address.Visibility = IsCloudService.IsChecked.GetValueOrDefault() == true ? Visibility.Collapsed : Visibility.Visible;
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			string newPassword = Password.Password;
            if (!updated && newPassword.IsEmpty())
			{
                Common.Instance.OptionsWin = null;
				Close();
				return;
			}

            // The password is changed through the confirm dialog before any settings are stored.
            // If that dialog reports failure, this returns with the options window still open and
            // no settings saved.
            if (!newPassword.IsEmpty())
            {
                PasswordConfirmWindow win = new PasswordConfirmWindow();
                win.FirstNewPassword = newPassword;
                win.Owner = this;
                win.ShowDialog();

                if (win.Result == false)
                    return; // keep going the options window

                SavePassword.IsChecked = false; // do not save the newPassword again
            }

            // Outside cloud mode both fields are required. This branch only shows an error and
            // leaves the window open.
            if (IsCloudService.IsChecked.Value == false && (ServerAddress.Text == "" || ServicePort.Text == ""))
			{
                Common.ShowError(Common.GetString("The server address and service port are should be provided"));
			}
			else
			{
				if (IsCloudService.IsChecked.Value == false)
				{
					int port;
					// Accepts 0 to 65535. The range check ensures the later cast to uint never
					// receives a negative value.
					if (!int.TryParse(ServicePort.Text, out port) || port < 0 || port > 65535)
					{
						Common.ShowError(Common.GetString("The service port is invalid"));
						return;
					}
					Common.Instance.LugServerAddress = ServerAddress.Text;
					Common.Instance.LugServicePort = (uint)port;
					// The server settings go to the machine-wide hive, while the checkbox states
					// below go under the current user.
					Common.RegCtrl.Reg_KeySetValue(Controls.RegstrCtrl.Reg_Type.HKLM_TYPE, Common.RegKey, "ServerAddress", Common.Instance.LugServerAddress);
					Common.RegCtrl.Reg_KeySetValue(Controls.RegstrCtrl.Reg_Type.HKLM_TYPE, Common.RegKey, "ServerPort", Common.Instance.LugServicePort.ToString());
				}
				// The cloud flag and the XML file are written in both modes. In cloud mode the
				// address and port are left unchanged.
				Common.Instance.Info.IsCloud = IsCloudService.IsChecked.Value;
				GartaNo.Util.NMXmlHelper.XmlSerializerToFile(Common.Instance.Info, Common.InfoXmlPath);

				string mountDrive = MountDrive.Text;
                // Choosing the automatic entry stores '*'.
                if (mountDrive == Common.Instance.AutomaticMountDrive)
                    Common.Instance.MountDrive = "*";
                else
                    Common.Instance.MountDrive = mountDrive;

                RegDB db = new RegDB(Microsoft.Win32.Registry.CurrentUser, "Software\\EldaDex\\FilingBox Standard", true);
				// The two save flags are stored as 1 or 0 because Window_Initialized reads them
				// back with an int cast.
				db["Saved ID"] = SaveID.IsChecked.Value ? 1 : 0;
				db["Saved Password"] = SavePassword.IsChecked.Value ? 1 : 0;
				db["OpenExplorer"] = (bool)OpenExplorer.IsChecked;

                Common.Instance.OpenExplorer = (bool)OpenExplorer.IsChecked;

                Common.Instance.OptionsWin = null;
				Close();
			}
		}

		/// <summary>
		/// These handlers only mark the window as changed, so that OK_Click goes on to save.
		/// </summary>
		private void ServerAddress_TextChanged(object sender, TextChangedEventArgs e)
		{
			updated = true;
		}

		private void ServicePort_TextChanged(object sender, TextChangedEventArgs e)
		{
			updated = true;
		}

		private void SaveID_Click(object sender, RoutedEventArgs e)
		{
			updated = true;
		}

		private void SavePassword_Click(object sender, RoutedEventArgs e)
		{
			updated = true;
		}

		private void MountDrive_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			updated = true;
		}

		private void Browse_Click(object sender, RoutedEventArgs e)
		{
			// The progress indicator is shown on the UI thread and the server search runs on a new
			// thread. The reply is handled back on the UI thread through Common.RunUI, which is
			// where the dialogs and text fields are touched.
			Common.Instance.ShowIntermediateProgress(Common.GetString("Browse Servers"), Common.GetString("Seeking the servers..."));
            new Thread(delegate()
            {
                string servers = BridgeWrapper.FindLugServers();
                Common.RunUI(delegate()
                {
                    Common.Instance.HideProgress();
                    // A null or empty reply and an empty servers array both show the same error.
                    if (string.IsNullOrEmpty(servers))
                    {
                        Common.ShowError("Can't find the server");
                    }
                    else
                    {
                        JObject json = JObject.Parse(servers);
                        if (json != null)
                        {
                            JArray foundServers = (JArray)json["servers"];
                            if (foundServers.Count == 0)
                            {
                                Common.ShowError("Can't find the server");
                            }
                            else if (foundServers.Count == 1)
                            {
                                // A single server is filled in directly, while several open a
                                // picker that receives the raw JSON. In both cases the port field
                                // is set to 10080 rather than taken from the reply.
                                ServerAddress.Text = (string)foundServers[0]["address"];
                                ServicePort.Text = "10080";
                            }
                            else
                            {
                                BrowseServersWindow win = new BrowseServersWindow(servers);
                                win.Owner = this;
                                win.ShowDialog();

                                if (win.Selected)
                                {
                                    ServerAddress.Text = win.SelectedAddress;
                                    ServicePort.Text = "10080";
                                }
                            }
                        }
                    }
                });
            }).Start();
            return;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Common.Instance.OptionsWin = null;
			Close();
		}

        private void TwoFactorAuthentication_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void TwoFactorAuthentication_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// This logic runs on Click, which WPF does not raise for programmatic IsChecked changes,
        /// so the reverts below do not re-enter it. The Checked and Unchecked handlers are empty.
        /// </summary>
        private void TwoFactorAuthentication_Click(object sender, RoutedEventArgs e)
        {
            if (TwoFactorAuthentication.IsChecked.Value)
            {
                SetupTOTPWindow win = new SetupTOTPWindow(Common.Instance.LugServerAddress, Common.Instance.LugServicePort, Common.Instance.UserID);
                win.Owner = this;
                win.ShowDialog();
                // Any result other than 1 unchecks the box again and leaves the flag unchanged.
                if (win.Result != 1)
                    TwoFactorAuthentication.IsChecked = false;
                else
                {
                    // Success adds the TOTPSetup bit and sets updated, so OK will save and close
                    // the window.
                    Common.Instance.TwoFactorAuthenticationFlag |= Common.TOTPSetup;
                    Cancel.IsEnabled = false; // 현재 다음에 로그인하는 IP에서는 TOTP를 요구하므로 SetupTOTP 이전의 접속 정보로 접근하지 못하게 한다.
                    updated = true;
                }
            }
            else
            {
                // Unchecking first asks for confirmation. A no answer or a failed release
                // re-checks the box and leaves the flag as it was.
                bool showQuestion = Common.ShowQuestion(Common.GetString("Release TOTP"),
                    Common.GetString("Are you sure to release the TOTP? You have to setup again if you want to use it again"));
                if (!showQuestion)
                {
                    TwoFactorAuthentication.IsChecked = true;
                    return;
                }

                bool result = BridgeWrapper.ReleaseTOTP();
                if (!result)
                {
                    Common.ShowError(Common.GetString("Failed to release the TOTP"));
                    TwoFactorAuthentication.IsChecked = true;
                    return;
                }

                Cancel.IsEnabled = false; // 현재 다음에 로그인하는 IP에서는 TOTP를 요구하므로 SetupTOTP 이전의 접속 정보로 접근하지 못하게 한다.
                // Clears only the TOTPSetup bit and keeps any other bits in the flag.
                Common.Instance.TwoFactorAuthenticationFlag &= ~Common.TOTPSetup;
                updated = true;
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Raises the window to the front for about one second. A background thread then resets
            // Topmost on the UI thread, so the window does not stay above other windows.
            Topmost = true;

            new Thread(delegate ()
            {
                Thread.Sleep(1000);
                Common.RunUI(delegate ()
                {
                    Topmost = false;
                });
            }).Start();
        }

        private void Window_Closing(object sender, EventArgs e)
        {
            // Also clears the reference when the window is closed from the title bar, which skips
            // the button handlers.
            Common.Instance.OptionsWin = null;
        }

        private void OpenExplorer_Click(object sender, RoutedEventArgs e)
        {
            updated = true;
        }

        public void ShowAgain()
        {
            Show();
            // Turning Topmost on and then off brings the window above the others once without
            // keeping it pinned there.
            Topmost = true;
            Topmost = false;
        }

        private void IsCloudService_Click(object sender, RoutedEventArgs e)
        {
            updated = true;
            Validate();
        }
    }
}
