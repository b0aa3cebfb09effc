/*
 * Lets the user edit client settings: the mount drive letter, whether Explorer opens, cloud or
 * on-premises mode, and the server address and port. Window_Initialized fills the controls from
 * the shared Common.Instance state and fills in a server address from Info if none is stored. It
 * then clears the updated flag, which every control change handler sets. OK_Click saves only while
 * that flag is set: it checks the port outside cloud mode, writes Info to its XML file and writes
 * the values to the registry. Browse_Click searches for servers on a worker thread and fills the
 * address fields on the UI thread.
 */
using SyleTia.cutie;
using SyleTia.Controls;
using GartaNo.Util;
using LugClient;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyleTia
{
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml
	/// </summary>
	public partial class SettingsWindow : Window
	{
		/// <summary>
		/// Set by each control change handler; OK_Click closes without saving while it is false.
		/// </summary>
		bool updated;

		public SettingsWindow()
		{
			InitializeComponent();
		}

		private void Window_Initialized(object sender, EventArgs e)
		{
			DriveInfo[] drives = DriveInfo.GetDrives();
			// Maps each drive letter to whether it is free: letters D to Z start free, then every
			// existing drive, including any from A to C, is marked taken.
			Hashtable available = new Hashtable();
			for (char i = 'D'; i <= 'Z'; ++i)
			{
				available[i] = true;
			}
			foreach (DriveInfo info in drives)
			{
				available[info.Name[0]] = false;
			}
			// The configured drive is added to the list on its own below, so it is excluded here
			// to avoid a duplicate; "*" means automatic and names no letter.
			if (!string.IsNullOrEmpty(Common.Instance.MountDrive) && Common.Instance.MountDrive != "*")
				available[Common.Instance.MountDrive[0]] = false;
			OpenExplorer.IsChecked = Common.Instance.OpenExplorer;
			IsCloudService.IsChecked = Common.Instance.Info.IsCloud;
			Validate();
			List<string> freeDrives = new List<string>();
			// Hashtable order is not defined, which is why the free letters are sorted before they
			// are added.
			foreach (DictionaryEntry entry in available)
			{
				if ((bool)entry.Value)
				{
					freeDrives.Add($"{entry.Key}");
				}
			}
			// Index 0 is always the automatic entry and index 1 is the configured drive when one
			// is set, which the selection below relies on; a stored "F" gives Automatic, F, then
			// the free letters, and selects index 1.
			MountDrive.Items.Add(Common.Instance.AutomaticMountDrive);
			if (!Common.Instance.MountDrive.IsEmpty() && Common.Instance.MountDrive != "*") MountDrive.Items.Add(Common.Instance.MountDrive);
			string[] items = freeDrives.OrderBy(c => c).ToArray();
			foreach (string name in items)
			{
				MountDrive.Items.Add(name);
			}
			if (!Common.Instance.MountDrive.IsEmpty())
			{
				if (Common.Instance.MountDrive == "*") MountDrive.SelectedIndex = 0;
				else MountDrive.SelectedIndex = 1;
			}
			else MountDrive.SelectedIndex = 0;
			// With no stored address, cloud mode takes the account server and on-premises mode the
			// appliance server, whose port falls back to 10080 when it is 0; the result is also
			// written to the machine-wide registry key.
			if(string.IsNullOrEmpty(Common.Instance.LugServerAddress))
			{
				if(Common.Instance.Info.IsCloud)
				{
					Common.Instance.LugServerAddress = Common.Instance.Info.AccountSvr.ServerIP;
					Common.Instance.LugServicePort = uint.Parse(Common.Instance.Info.AccountSvr.ServerPort.ToString());
				}
				else
				{
					Common.Instance.LugServerAddress = Common.Instance.Info.ApplianceSvr.ServerIP;
					int port = Common.Instance.Info.ApplianceSvr.ServerPort;
					if (port == 0) port = 10080;
					Common.Instance.LugServicePort = uint.Parse(port.ToString());
				}
				Common.RegCtrl.Reg_KeySetValue(RegstrCtrl.Reg_Type.HKLM_TYPE,
					@"Software\EldaDex\FilingBox Standard",
					"ServerAddress", Common.Instance.LugServerAddress);
				Common.RegCtrl.Reg_KeySetValue(RegstrCtrl.Reg_Type.HKLM_TYPE,
						@"Software\EldaDex\FilingBox Standard",
						"ServerPort", Common.Instance.LugServicePort.ToString());
			}
			ServerAddress.Text = Common.Instance.LugServerAddress;
			ServicePort.Text = Common.Instance.LugServicePort.ToString();
			// Setting the text boxes and drive selection above fires the change handlers, so the
			// flag is cleared last so that an untouched window closes without saving.
			updated = false;
		}

		private void Validate()
		{
			if(IsCloudService.IsChecked == true) Address.Visibility = Visibility.Collapsed;
			else Address.Visibility = Visibility.Visible;
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			if(!updated)
			{
				Close();
				return;
			}
			// In cloud mode the address fields are hidden, so they are neither checked nor saved
			// and the stored address is kept.
			if(!IsCloudService.IsChecked.Value && (ServerAddress.Text == "" || ServicePort.Text == ""))
			{
				Common.ShowError(Common.GetString("The server address and service port are should be provided"));
				return;
			}
			if(!IsCloudService.IsChecked.Value)
			{
				int port;
				// Accepts 0 to 65535; text such as "abc" or "70000" shows an error and leaves the
				// window open.
				if (!int.TryParse(ServicePort.Text, out port) || port < 0 || port > 65535)
				{
					Common.ShowError(Common.GetString("The service port is invalid"));
					return;
				}
				Common.Instance.LugServerAddress = ServerAddress.Text;
				Common.Instance.LugServicePort = (uint)port;
			}
			Common.Instance.OpenExplorer = OpenExplorer.IsChecked.Value;
			Common.Instance.Info.IsCloud = IsCloudService.IsChecked.Value;
			NMXmlHelper.XmlSerializerToFile(Common.Instance.Info, Common.InfoXmlPath);
			string selected = MountDrive.Text;
			if (selected == Common.Instance.AutomaticMountDrive) Common.Instance.MountDrive = "*";
			else Common.Instance.MountDrive = selected;
			// Server address and port go to the machine-wide key, and the drive and Explorer
			// choice go to the current user's key.
			Common.RegCtrl.Reg_KeySetValue(RegstrCtrl.Reg_Type.HKLM_TYPE,
				@"Software\EldaDex\FilingBox Standard",
				"ServerAddress", Common.Instance.LugServerAddress);
			Common.RegCtrl.Reg_KeySetValue(RegstrCtrl.Reg_Type.HKLM_TYPE,
					@"Software\EldaDex\FilingBox Standard",
					"ServerPort", Common.Instance.LugServicePort.ToString());
			Common.RegCtrl.Reg_KeySetValue(RegstrCtrl.Reg_Type.HKCU_TYPE,
				@"Software\EldaDex\FilingBox Standard",
				"Mounted Drive", Common.Instance.MountDrive);
			Common.RegCtrl.Reg_KeySetValue(RegstrCtrl.Reg_Type.HKCU_TYPE,
				@"Software\EldaDex\FilingBox Standard",
				"OpenExplorer", Common.Instance.OpenExplorer.ToString());
			Close();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Browse_Click(object sender, RoutedEventArgs e)
		{
			Common.Instance.ShowIntermediateProgress(Common.GetString("Browse Servers"), Common.GetString("Seeking the servers..."));
			// Discovery runs on a new thread so the window stays responsive, and all control
			// access is passed back through Common.RunUI.
			new Thread(() =>
			{
				string servers = BridgeWrapper.FindLugServers();
				Common.RunUI(() =>
				{
					Common.Instance.HideProgress();
					if (string.IsNullOrEmpty(servers))
					{
						Common.ShowError("Can't find the server");
						return;
					}
					JObject result = JObject.Parse(servers);
					if (result == null) return;
					JArray results = (JArray)result["servers"];
					if (results.Count == 0)
					{
						Common.ShowError("Can't find the server");
						return;
					}
					// A single result is used directly with the fixed port; several results open a
					// dialog that receives the whole JSON text.
					if (results.Count == 1)
					{
						ServerAddress.Text = (string)results[0]["address"];
						ServicePort.Text = "10080";
						return;
					}
					BrowseServersWindow dlg = new BrowseServersWindow(servers);
					dlg.Owner = this;
					dlg.ShowDialog();
					if(dlg.Selected)
					{
						ServerAddress.Text = dlg.SelectedAddress;
						ServicePort.Text = "10080";
					}
				});
			}).Start();
		}

		private void MountDrive_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			updated = true;
		}

		private void OpenExplorer_Click(object sender, RoutedEventArgs e)
		{
			updated = true;
		}

		private void ServerAddress_TextChanged(object sender, TextChangedEventArgs e)
		{
			updated = true;
		}

		private void ServicePort_TextChanged(object sender, TextChangedEventArgs e)
		{
			updated = true;
		}

		private void IsCloudService_Click(object sender, RoutedEventArgs e)
		{
			updated = true;
			Validate();
		}
	}
}
