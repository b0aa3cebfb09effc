/*
 * Holds process-wide client state and helpers: a singleton with server addresses, the mounted
 * drive, settings loaded from Info.xml, cached icon images and a per-path cache of file action
 * attributes. Init must run first. It stores the UI dispatcher delegate that RunUI uses, loads
 * settings, may hook TLS certificate validation and reads registry values. Background threads for
 * the push connection, connection polling, client updates and shutdown call BridgeWrapper and send
 * UI work back through RunUI. ExitApplication sets ShuttingDown and
 * stopRequestedForCheckConnection, and those two flags end the push-connect retry loop and the
 * polling loop.
 */
using FilingPushClient;
using SyleTia.cutie;
using SyleTia.Model;
using LugClient;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using global::cutie;
using GartaNo.Util;
using SyleTia.Controls;
using SyleTia.Properties;

namespace SyleTia {
	public class Common {
		/// <summary>
		/// Static push connection. StartPushClient replaces it from a worker thread, and both
		/// ExitApplication and SecuritySystemStopped disconnect it and set it back to null.
		/// </summary>
		public static Model.Push Push = null;

		public enum LanguageType
		{
			Korean = 1,
			English = 2
		}

		/// <summary>
		/// Snapshot of what can be done with one path, filled from the bridge's JSON by
		/// GetFileActionAttribute. LastChecked is the time of that fetch and drives the five-second
		/// cache.
		/// </summary>
		public class FileActionAttribute {
			public string LockOwner;
			public string LockOwnerFullName;
			public bool IsSecureDocument;
			public bool IsSecureDocumentAccessMode;
			public bool CanShare;
			public bool CanStopShare;
			public bool CanRecover;
			public bool CanPurge;
			public int SecureDocumentAccessType;
			public DateTime LastChecked;
			/// <summary>
			/// Only -1 counts as inaccessible, so any other value, including 0, is reported as
			/// accessible.
			/// </summary>
			public bool IsSecureDocumentAccessible() {
				return (SecureDocumentAccessType != SecureDocumentAccessTypeNone);
			}
		}

		/// <summary>
		/// RefreshExplorer passes SHCNE_ASSOCCHANGED with SHCNF_IDLIST and null item pointers to
		/// SHChangeNotify.
		/// </summary>
		const int SHCNE_ASSOCCHANGED = 0x08000000;
		const int SHCNE_UPDATEDIR = 0x00001000;
		const UInt32 SHCNF_IDLIST = 0;

		public string LugServerAddress = null;

		public string PushServerAddress = null;
		public uint LugServicePort = 0;

		public uint PushServerPort = 0;
		/// <summary>
		/// Stays '\0' until assigned. StartCheckConnection builds a root such as "E:\" from it and
		/// looks for that root among the present drives.
		/// </summary>
		public char MountedDrive = '\0';

		/// <summary>
		/// The file, folder, share and purge constants reuse the values 1 and 2, so a number only
		/// has meaning next to the kind of permission it belongs to.
		/// </summary>
		public const int PermissionNone = 0;
		public const int PermissionFileRead = 1;
		public const int PermissionFileWrite = 2;
		public const int PermissionFolderRead = 1;
		public const int PermissionFolderWrite = 2;
		public const int PermissionShare = 1;
		public const int PermissionTrashPurge = 1;

		public const int SecureDocumentTypeNone = 0;
		public const int SecureDocumentTypeGeneral = 1;
		public const int SecureDocumentTypePII = 2;
		public const int SecureDocumentTypeRevision = 3;

		/// <summary>
		/// None is -1 rather than 0, unlike SecureDocumentTypeNone, so the two value sets must not
		/// be mixed.
		/// </summary>
		public const int SecureDocumentAccessTypeNone = -1;
		public const int SecureDocumentAccessTypeReadonly = 1;
		public const int SecureDocumentAccessTypeEditable = 2;
		public const int SecureDocumentAccessTypeCarryout = 3;

		// Static Members
		public static Common Instance {
			get {
				return PrivateInstance;
			}
		}

		/// <summary>
		/// Created eagerly when the type initializes. The constructor is private, so Instance
		/// always returns this single object.
		/// </summary>
		private static Common PrivateInstance = new Common();

		/// <summary>
		/// Init replaces this default model with the one read from Info.xml, but only when that
		/// file exists.
		/// </summary>
		public InfoXmlModel Info { get; private set; } = new InfoXmlModel();

		public static Hashtable AppIconBitmaps = new Hashtable();
		public static Hashtable AppIconBitmapsQueue = new Hashtable();

		public string AutomaticMountDrive = "Automatic";
		public WarningManagerModel warningManager = new WarningManagerModel();
		public BridgeReportModel ReportControl = new BridgeReportModel();

		private static Controls.XmlFileCtrl _XmlCtrl = new Controls.XmlFileCtrl();
		public static Controls.XmlFileCtrl XmlCtrl {
			get {
				return _XmlCtrl;
			}
		}

		private static Controls.RegstrCtrl _RegCtrl = new Controls.RegstrCtrl();
		public static Controls.RegstrCtrl RegCtrl {
			get {
				return _RegCtrl;
			}
		}

		/// <summary>
		/// Set by ExitApplication. The StartPushClient loop checks it before every connection
		/// attempt.
		/// </summary>
		public bool ShuttingDown = false;
		public string PushDomain = string.Empty;
		public string UserID = string.Empty;
		public string MountDrive = string.Empty;
		public bool OpenExplorer = true;
		/// <summary>
		/// Created lazily and reused by every progress method. Each of those methods works on it
		/// inside lock(Instance).
		/// </summary>
		public CommonProgressWindow ProgressWin = null;

		public int TwoFactorAuthenticationFlag = 0;
		public LanguageType Language = LanguageType.Korean;

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Cache keyed by path. GetFileActionAttribute reuses an entry for five seconds and
		/// replaces it after each successful fetch.
		/// </summary>
		private Hashtable FileActionAttributes = new Hashtable();
		public const string Appliance_Name = "FilingBox SMB";
		public const string Cloud_Name = "FilingBox Cloud SMB";

		/// <summary>
		/// Private, so the only instance is PrivateInstance.
		/// </summary>
		Common() {

		}

		public const string RegKey = @"Software\EldaDex\FilingBox Standard";

		private BitmapSource defaultAppIcon = null;
		/// <summary>
		/// Converts the embedded icon to a GDI bitmap, then to a WPF BitmapSource. The result is
		/// kept, so later calls return the same object. The four overlay getters below follow the
		/// same lazy pattern.
		/// </summary>
		public BitmapSource DefaultAppIcon() {
			if (defaultAppIcon == null) {
				System.Drawing.Bitmap bmp = Properties.Resources.DocIcon.ToBitmap();
				defaultAppIcon = Imaging.CreateBitmapSourceFromHBitmap(bmp.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(bmp.Width, bmp.Height));
			}
			return defaultAppIcon;
		}

		private BitmapSource overlayLockedIcon = null;
		public BitmapSource OverlayLockedIcon() {
			if (overlayLockedIcon == null) {
				System.Drawing.Bitmap bmp = Properties.Resources.OverlayLocked.ToBitmap();
				overlayLockedIcon = Imaging.CreateBitmapSourceFromHBitmap(bmp.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(bmp.Width, bmp.Height));
			}
			return overlayLockedIcon;
		}

		private BitmapSource overlayLockedSecureDocIcon = null;
		public BitmapSource OverlayLockedSecureDocIcon() {
			if (overlayLockedSecureDocIcon == null) {
				System.Drawing.Bitmap bmp = Properties.Resources.OverlayLockedSecureDoc.ToBitmap();
				overlayLockedSecureDocIcon = Imaging.CreateBitmapSourceFromHBitmap(bmp.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(bmp.Width, bmp.Height));
			}
			return overlayLockedSecureDocIcon;
		}

		private BitmapSource overlaySecureDocIcon = null;
		public BitmapSource OverlaySecureDocIcon() {
			if (overlaySecureDocIcon == null) {
				System.Drawing.Bitmap bmp = Properties.Resources.OverlaySecureDoc.ToBitmap();
				overlaySecureDocIcon = Imaging.CreateBitmapSourceFromHBitmap(bmp.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(bmp.Width, bmp.Height));
			}
			return overlaySecureDocIcon;
		}
		private BitmapSource overlaySecureDocAccessModeIcon = null;
		public BitmapSource OverlaySecureDocAccessModeIcon() {
			if (overlaySecureDocAccessModeIcon == null) {
				System.Drawing.Bitmap bmp = Properties.Resources.OverlaySecureDocAccessMode.ToBitmap();
				overlaySecureDocAccessModeIcon = Imaging.CreateBitmapSourceFromHBitmap(bmp.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(bmp.Width, bmp.Height));
			}
			return overlaySecureDocAccessModeIcon;
		}

		/// <summary>
		/// Delegate that runs an action on the UI thread. Init sets it, and it is null until then.
		/// </summary>
		public static Action<Action> UIThread {
			get { return _actUIThread; }
			private set { _actUIThread = value; }
		}

		static Action<Action> _actUIThread = null;

		/// <summary>
		/// Info.xml beside the program: read at start, written when the settings change the cloud choice.
		/// </summary>
		public static string InfoXmlPath {
			get {
				return string.Format(@"{0}Resources\Info.xml", AppDomain.CurrentDomain.BaseDirectory);
			}
		}

		/// <summary>
		/// Stores the UI delegate before anything else, so later RunUI calls reach the dispatcher.
		/// Then it loads settings, which decide whether the certificate callback is hooked, and
		/// finally reads the mount drive and Explorer preference from HKCU.
		/// </summary>
		public static void Init(Action<Action> act) {
			UIThread = act;

			
			string path = InfoXmlPath;
			if (!string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
				Common.Instance.Info = NMXmlHelper.DeserializeFromFile<InfoXmlModel>(path);

			// The callback is added only when either flag is set. Otherwise the framework's
			// default validation stays in force.
			if (Common.Instance.Info.SSLCertificates.IsAllowdInvalidCertificates || Common.Instance.Info.SSLCertificates.IsShowMessage)
				System.Net.ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);

			Common.Instance.MountDrive = Common.RegCtrl.Reg_KeyReadValue(Controls.RegstrCtrl.Reg_Type.HKCU_TYPE, RegKey, "Mounted Drive");
			// The value becomes true only when the registry string upper-cases to "TRUE". For
			// example "true" gives true, while "1" or "yes" gives false.
			Common.Instance.OpenExplorer = Common.RegCtrl.Reg_KeyReadValue(Controls.RegstrCtrl.Reg_Type.HKCU_TYPE, RegKey, "OpenExplorer").ToUpper().Equals("TRUE") ? true : false;
		}

		/// <summary>
		/// Without a UI delegate, for example before Init, the action runs synchronously on the
		/// calling thread.
		/// </summary>
		public static void RunUI(Action act) {
			if (UIThread != null) {
				UIThread.Invoke(act);
			} else {
				act.Invoke();
			}
		}

		/// <summary>
		/// Accepts certificates without policy errors at once. With IsShowMessage set, a chain
		/// error is accepted when the host and port were approved before, or when the user answers
		/// Yes, which records the approval. With only IsAllowdInvalidCertificates set, the
		/// certificate is accepted only when the errors are exactly chain errors and the chain has
		/// a single UntrustedRoot status. Every other case returns false.
		/// </summary>
		public static bool RemoteCertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
			if (sslPolicyErrors == SslPolicyErrors.None)
				return true;

			string remotehost = string.Empty;
			int remoteport = 0;
			bool isauthed = false;

			// Host and port are known only when the sender is an HttpWebRequest. Otherwise
			// remotehost stays empty, remoteport stays 0 and isauthed stays false. Any exception
			// here is swallowed and the same defaults apply.
			if (sender != null) {
				try {
					HttpWebRequest w = sender as HttpWebRequest;
					if (w != null && w.Address != null) {
						remotehost = w.Address.Host;
						remoteport = w.Address.Port;
						isauthed = GartaNo.Util.NMHttpSSLCertificateValidation.IsAuth(w.Address.Host, w.Address.Port);
					}
				} catch (Exception) {
				} finally {
				}
			}

			string trustedMsg = string.Empty;
			// trustedMsg is filled only when the chain has exactly one status and that status is
			// UntrustedRoot. A chain that also has, say, an expired status leaves it empty.
			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors) {
				if (chain.ChainStatus.Length == 1) {
					if (chain.ChainStatus[0].Status == X509ChainStatusFlags.UntrustedRoot) {
						trustedMsg = string.Format("{0}: {1}", chain.ChainStatus[0].Status, chain.ChainStatus[0].StatusInformation);
					}
				}
			}

			// In the prompting mode only chain errors reach the dialog. A name mismatch alone
			// skips this block and ends at the final return false.
			if (Instance.Info.SSLCertificates.IsShowMessage) {
				StringBuilder strMessage = new StringBuilder();
				if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors) {
					strMessage.Append("인증서가 유효하지 않습니다. 계속하시겠습니까?");
					if (!string.IsNullOrWhiteSpace(trustedMsg)) {
						if (chain.ChainStatus[0].Status == X509ChainStatusFlags.UntrustedRoot) {
							strMessage.AppendLine();
							strMessage.AppendLine();
							strMessage.Append(trustedMsg);
							strMessage.AppendLine();
						}
					}

					// A host and port approved earlier through SetAuth skip the dialog.
					if (isauthed)
						return true;

					MessageBoxResult Result = MessageBox.Show(strMessage.ToString(), "SSL경고", MessageBoxButton.YesNo);
					if (Result == MessageBoxResult.Yes) {
						NMHttpSSLCertificateValidation.SetAuth(remotehost, remoteport);
						return true;
					}
					return false;
				}
			} else if (Instance.Info.SSLCertificates.IsAllowdInvalidCertificates && sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors && !string.IsNullOrWhiteSpace(trustedMsg)) {
				NMLog.Warrning(string.Format("RemoteCertificateValidationCallback :{0}", trustedMsg));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Disconnects any existing client first. The new client is assigned inside the thread, so
		/// Push is null for a short time after this returns. Connection attempts repeat every
		/// second until one succeeds or shutdown starts.
		/// </summary>
		public static void StartPushClient() {
			if (Push != null) {
				Push.DoDisconnect();
				Push = null;
			}

			new Thread(() => {
				Push = new Model.Push();
				while (!Instance.ShuttingDown) {
					if (Push.DoConnect(Instance.PushServerAddress, (int)Instance.PushServerPort, Instance.PushDomain, Instance.UserID, "")) {
						break;
					}
					Thread.Sleep(1000);
				}
			}).Start();
		}

		/// <summary>
		/// Acts only on messages whose internal_push field is the string "true" and whose command
		/// is "report". On the UI thread it picks the Korean or the English text by the current
		/// culture. For any culture other than ko-KR or en-US, msg stays empty.
		/// </summary>
		public static void OnPushReceived(string message) {
			dynamic pushMessage = JObject.Parse(message);

			if ((string)pushMessage.internal_push == "true") {
				string command = pushMessage.command;
				string arg = pushMessage.arg;
				if (command == "report") {
					RunUI(() => {
						string msg = "";
						switch (Thread.CurrentThread.CurrentCulture.ToString()) {
							case "ko-KR":
								msg = pushMessage.korean_message;
								break;
							case "en-US":
								msg = pushMessage.english_message;
								break;
						}
					});
				}
			}
		}

		/// <summary>
		/// All message helpers below open a modal MessageWindow and block until it closes. Only
		/// ShowQuestion passes true for the third argument and returns the window's Result.
		/// </summary>
		public static void ShowError(string title, string message) {
			MessageWindow messagewindow = new MessageWindow(title, message, false);
			messagewindow.ShowDialog();
		}

		/// <summary>
		/// The title follows the UI culture. Exactly "en-US" gives an English title, and every
		/// other culture gives the Korean one.
		/// </summary>
		public static void ShowError(string message) {
			MessageWindow messagewindow;

			if (Thread.CurrentThread.CurrentUICulture.Name.Equals("en-US"))
				messagewindow = new MessageWindow("Error", message, false);
			else
				messagewindow = new MessageWindow("오류", message, false);

			messagewindow.ShowDialog();
		}

		public static void ShowInfo(string title, string message) {
			MessageWindow messagewindow = new MessageWindow(title, message, false);
			messagewindow.ShowDialog();
		}

		public static void ShowInfo(string message) {
			MessageWindow messagewindow = new MessageWindow("", message, false);
			messagewindow.ShowDialog();
		}

		public static void ShowExclamation(string title, string message) {
			MessageWindow messagewindow = new MessageWindow(title, message, false);
			messagewindow.ShowDialog();
		}

		public static void ShowExclamation(string message) {
			MessageWindow messagewindow = new MessageWindow("", message, false);
			messagewindow.ShowDialog();
		}
		
		public static bool ShowQuestion(string title, string message) {
			MessageWindow messagewindow = new MessageWindow(title, message, true);
			messagewindow.ShowDialog();
			return messagewindow.Result;
		}

		public static bool ShowQuestion(string message) {
			MessageWindow messagewindow = new MessageWindow("", message, true);
			messagewindow.ShowDialog();
			return messagewindow.Result;
		}

		public static void RaiseException(string message) {
			throw new System.Exception(message);
		}

		public static void BringToFront(Process process) {
			SetForegroundWindow(process.MainWindowHandle);
		}

		/// <summary>
		/// Expects JSON with drive, error_type, error_count and force_unmount. Empty JSON counts as
		/// a forced unmount with a network cause. error_type "response", compared ignoring case,
		/// means the server answered, so the text points to disk size and the service
		/// administrator. Any other type points to the network. For example
		/// {"error_type":"timeout","force_unmount":false} gives a network warning without shutdown.
		/// </summary>
		public static void UnmountDueToFailure(string drive, string json) {
			bool IsConnected = false;
			bool forceunMount = false;

			StringBuilder message = new StringBuilder();

			if (!string.IsNullOrWhiteSpace(json)) {
				JObject info = JObject.Parse(json);
				string driveinfo = (string)info["drive"];
				string error_type = (string)info["error_type"];
				int error_count = (int)info["error_count"];
				forceunMount = (bool)info["force_unmount"];

				if (error_type.Equals("response", StringComparison.OrdinalIgnoreCase))
					IsConnected = true;
			} else {
				forceunMount = true;
				IsConnected = false;
			}

			if (forceunMount) {
				// GetString returns resource format strings, and the app name and drive letter are
				// filled into them.
				string strMessage = string.Format(Common.GetString("Notify_Unmount"), GetString("AppName"), drive);
				message.AppendLine(strMessage);
				strMessage = string.Format(Common.GetString("Notify_RestartAndLogin"), GetString("AppName"));
				message.AppendLine(strMessage);
				message.AppendLine();
			}

			if (IsConnected) {
				message.AppendLine(Common.GetString("Notify_Error_Check_DiskSize"));
				message.AppendLine(Common.GetString("Notify_Request_ServiceAdmin"));
			} else {
				message.AppendLine(Common.GetString("Notify_Network_Warnning"));
				message.AppendLine(Common.GetString("Notify_Request_Check_Network"));
			}

			string userMsg = message.ToString();
			// A non-forced warning is skipped while another is still open. The forced path runs at
			// most once because isForceUnmount is not cleared anywhere in this class. It starts
			// the bridge teardown without quitting, shows the error, then calls ExitApplication
			// again, and that second call shuts the application down.
			RunUI(() => {
				if (!forceunMount) {
					if (isShowWarnning)
						return;

					isShowWarnning = true;
					Common.ShowError(userMsg);
					isShowWarnning = false;
				} else {
					if (isForceUnmount)
						return;

					isForceUnmount = true;

					ExitApplication(true);

					Common.ShowError(userMsg);

					Common.ExitApplication();

				}
			});
		}

		private static bool isShowWarnning = false;
		private static bool isForceUnmount = false;

		//lug extension 폴더 퍼미션 설정 창 
		public static void SetFolderPermission(string path, bool creation) {
			SetFolderPermissionWindow setfolderpermission = new SetFolderPermissionWindow(path, creation);
			setfolderpermission.Show();
		}

		//lug extension security doc 설정 창 
		public static void SetSecureDocument(string path) {
			SetSecureDocumentWindow setsecuredoc = new SetSecureDocumentWindow(path);
			setsecuredoc.Show();
		}

		//lug extension revistion 창 
		public static void OpenRevisions(string path) {
			RevisionsWindow openrevisions = new RevisionsWindow(path);
			openrevisions.Show();
		}

		public static void Search(string basePath) {
			SearchFileWindow searchwindow = new SearchFileWindow(basePath);
			searchwindow.Show();
		}

		/// <summary>
		/// When OptionsWin holds a window, that window is reshown instead of opening a second one.
		/// </summary>
		public static void Options() {
			// assuming only one OptionsWindow is allowed
			if (Instance.OptionsWin != null)
				Instance.OptionsWin.ShowAgain();
			else {
				OptionsWindow optwindow = new OptionsWindow();
				optwindow.Show();
			}
		}

		public static void RegisterSecureProgram() {
			RegisterSecureProgramWindow registersecureprogramwindow = new RegisterSecureProgramWindow();
			registersecureprogramwindow.Show();
		}
		
		public static void GetLockedFiles(string basePath) {
			LockedFilesWindow lockedfileswindow = new LockedFilesWindow(basePath);
			lockedfileswindow.Show();
		}

		public static void SearchDeletedFiles(string basePath) {
			SearchDeletedFilesWindow searchdeletedfileswindow = new SearchDeletedFilesWindow(basePath);
			searchdeletedfileswindow.Show();
		}

		/// <summary>
		/// Clears the bridge's last error before the modal window runs. If the window left no
		/// error, "Succeed" is stored, so a caller reading the last error afterwards can tell
		/// success from an unset value. StartMultiSecureDocAccessMode follows the same pattern.
		/// </summary>
		public static void StartSecureDocAccessMode(string path, int accessType) {
			BridgeWrapper.SetLastError("");
			StartSecureDocumentAccessModeWindow startsecuredocumentaccessmodewindow = new StartSecureDocumentAccessModeWindow(path, accessType);
			startsecuredocumentaccessmodewindow.ShowDialog();
			if (BridgeWrapper.GetLastError().IsEmpty())
				BridgeWrapper.SetLastError("Succeed");
		}

		public static void StartMultiSecureDocAccessMode(string files) {
			BridgeWrapper.SetLastError("");
			StartMultiSecureDocumentAccessModeWindow startmultisecuredocsaccessmodewindow = new StartMultiSecureDocumentAccessModeWindow(files);
			startmultisecuredocsaccessmodewindow.ShowDialog();
			if (BridgeWrapper.GetLastError().IsEmpty())
				BridgeWrapper.SetLastError("Succeed");
		}

		public static void CreateWebLink(string jsonDocs, string jsonSecureDocs) {
			CreateWebLinkWindow createweblinkwindow = new CreateWebLinkWindow(jsonDocs, jsonSecureDocs);
			createweblinkwindow.Show();
		}

		public static void FileProperty(string file) {
			PropertyWindow propertywindow = new PropertyWindow(file);
			propertywindow.Show();
		}

		public static void FinishSecureDocAccessMode(string path) {
			BridgeWrapper.FinishSecureDocAccessMode(path);
		}

		/// <summary>
		/// Init resets the shared window before each use, so text from an earlier run does not
		/// carry over. The lock keeps two threads from creating two windows at once.
		/// </summary>
		public void ShowProgress(string title) {
			lock (Instance) {
				if (ProgressWin == null)
					ProgressWin = new CommonProgressWindow();

				ProgressWin.Init();
				ProgressWin.SetTitle(title);
				ProgressWin.Show();
				ProgressWin.BringTop();
			}
		}

		public void ShowIntermediateProgress(string title, string message) {
			lock (Instance) {
				if (ProgressWin == null)
					ProgressWin = new CommonProgressWindow();

				ProgressWin.Init();
				ProgressWin.SetIntermediate(title, message);
				ProgressWin.Show();
				ProgressWin.BringTop();
			}
		}

		/// <summary>
		/// HideProgress and SetProgress do nothing when no window has ever been created.
		/// </summary>
		public void HideProgress() {
			lock (Instance) {
				if (ProgressWin == null)
					return;

				ProgressWin.Hide();
			}
		}

		public void SetProgress(string message, string percentage) {
			lock (Instance) {
				if (ProgressWin == null)
					return;

				ProgressWin.Set(message, percentage);
			}
		}

		/// <summary>
		/// Unless realtime is true, a cached entry younger than five seconds is returned. An entry
		/// fetched at 0 s is reused at 4 s and fetched again at 6 s. Null is returned when the
		/// bridge gives an empty string or result is false. In those cases the cache is left
		/// untouched.
		/// </summary>
		public FileActionAttribute GetFileActionAttribute(string path, bool realtime) {
			FileActionAttribute attr;
			if (!realtime) {
				attr = (FileActionAttribute)FileActionAttributes[path];
				if (attr != null) {
					if (DateTime.Now.Subtract(attr.LastChecked).TotalSeconds < 5) {
						return attr;
					}
				}
			}

			attr = new FileActionAttribute();
			string strAttr = BridgeWrapper.GetFileActionAttribute(path);
			if (string.IsNullOrEmpty(strAttr))
				return null;

			JObject jsonAttr = JObject.Parse(strAttr);
			bool result = (bool)jsonAttr["result"];
			if (!result)
				return null;

			attr.LockOwner = (string)jsonAttr["lock_owner"];
			attr.LockOwnerFullName = (string)jsonAttr["lock_owner_full_name"];
			attr.IsSecureDocument = (bool)jsonAttr["is_secure_document"];
			attr.SecureDocumentAccessType = (int)jsonAttr["secure_document_access_type"];
			attr.IsSecureDocumentAccessMode = (bool)jsonAttr["is_secure_document_access_mode"];
			attr.CanShare = (bool)jsonAttr["can_share"];
			attr.CanStopShare = (bool)jsonAttr["can_stop_share"];
			attr.CanRecover = (bool)jsonAttr["can_recover"];
			attr.CanPurge = (bool)jsonAttr["can_purge"];
			attr.LastChecked = DateTime.Now;

			// Hashtable.Add throws on a key that already exists, so the old entry is removed
			// first. Remove does nothing when the key is missing.
			FileActionAttributes.Remove(path);
			FileActionAttributes.Add(path, attr);

			return attr;
		}

		/// <summary>
		/// Tells the shell that associations changed, which makes Explorer redraw icons and
		/// overlays.
		/// </summary>
		public void RefreshExplorer() {
			SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
		}

		// Common Functions

		public static void ExitApplication(bool notExit = false) {
			Instance.ShuttingDown = true;
			stopRequestedForCheckConnection = true;

			RegDB objReg = new RegDB(Microsoft.Win32.Registry.LocalMachine, RegKey, true);
			objReg["Mounted Drive"] = "";
			objReg["User ID"] = "";
			objReg["process name"] = "";
			objReg.Close();

			new Thread(() => {
				NMLog.Info("Call Shutdown of Bridge.");
				BridgeWrapper.Shutdown();
				NMLog.Info("Call UnmountAll of Bridge.");
				BridgeWrapper.UnmountAll();
				NMLog.Info("Call Release of Bridge.");
				BridgeWrapper.Release();
				
				if (Push != null) {
					Push.DoDisconnect();
					Push = null;
				}

				if (notExit)
					return;

				RunUI(() => { Application.Current.Shutdown(); });
			}).Start();

		}

		/// <summary>
		/// Runs the same bridge and push teardown as ExitApplication, but it neither sets the stop
		/// flags nor clears the registry. It then shows the error modally and shuts the application
		/// down.
		/// </summary>
		public static void SecuritySystemStopped(int reason) {
			new Thread(() => {
				NMLog.Info(string.Format("Call Shutdown of Bridge. reason=[{0}]", reason));
				BridgeWrapper.Shutdown();
				NMLog.Info(string.Format("Call UnmountAll of Bridge. reason=[{0}]", reason));
				BridgeWrapper.UnmountAll();
				NMLog.Info(string.Format("Call Release of Bridge. reason=[{0}]", reason));
				BridgeWrapper.Release();

				if (Push != null) {
					Push.DoDisconnect();
					Push = null;
				}

				RunUI(() => {
					ShowError(GetString("Security Enforcement"), GetString("One of important services for the security enforcement has been stopped"));
					Application.Current.Shutdown();
				});
			}).Start();
		}

		/// <summary>
		/// StartCheckConnection calls this once for each server message. The command field selects
		/// the handling, and only inhibit_access_secure_doc is recognized here, with its files read
		/// as an array of names.
		/// </summary>
		public void ProcessNotice(string message, bool ignorable) {
			JObject jobject = JObject.Parse(message);
			string command = (string)jobject["command"];

			if (command.Equals("inhibit_access_secure_doc")) {
				JArray files = (JArray)jobject["files"];

				foreach (var file in files) {
					string filename = (string)file;
				}
			}
		}

		public bool IsUpdatable() {
			return BridgeWrapper.IsUpdatable();
		}

		/// <summary>
		/// Returns false at once when the bridge reports no update. Otherwise it returns true
		/// before the download finishes, so the return value says only that an update started. The
		/// worker deletes any old installer (File.Delete does not throw when the file is missing)
		/// and downloads a new one. On the UI thread it launches the installer, records the update
		/// time and exits. A Korean error message is shown when the download or the launch fails.
		/// </summary>
		public bool UpdateClient() {
			if (IsUpdatable() == false)
				return false;

			ShowIntermediateProgress(GetString("Update Client"), GetString("Downloading a new client..."));

			new Thread(() => {
				string targetPath = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%") + @"\Namusoft\FilingBox SMB\Setup.exe";
				File.Delete(targetPath);

				bool result = BridgeWrapper.DownloadUpdateImage(targetPath);
				if (result) {
					RunUI(() => {
						try {
							Process.Start(targetPath);
						} catch (Exception) {
							result = false;
						}

						if (result) {
							BridgeWrapper.UpdateUpdatedTime();
						}

						HideProgress();
						if (result)
							Common.ExitApplication();
						else
							ShowError("업데이트 파일 실행에 실패하였습니다.\n증상 반복 시 관리자가에 문의하시기 바랍니다.");
					});
				} else {
					RunUI(() => {
						HideProgress();
						ShowError("업데이트 파일 다운로드 실패하였습니다.\n증상 반복 시 관리자가에 문의하시기 바랍니다.");
					});
				}
			}).Start();

			return true;
		}

		/// <summary>
		/// The bridge returns the new drive letter as an sbyte, and 0 or less means failure, which
		/// ends the application. For example 69 casts to 'E', Explorer opens "E:\" and polling
		/// starts again.
		/// </summary>
		public static void RetryMount() {
			Instance.ShowIntermediateProgress(GetString("Connecting"), GetString("Reconnecting with the server..."));
			new Thread(() => {
				sbyte createdDrive = BridgeWrapper.RetryMount();

				RunUI(() => {
					Instance.HideProgress();

					if (createdDrive <= 0) {
						ShowError(GetString("Connection Failed"), GetString("Can't reconnect with the server. FilingBox will be shutdown"));
						Common.ExitApplication();
					} else {
						ShellHelper.OpenExplorer(string.Format(@"{0}:\", (char)createdDrive));
						StartCheckConnection();
					}
				});
			}).Start();
		}

		/// <summary>
		/// Shared stop signal for the polling thread. It is set by ExitApplication and by the
		/// polling loop itself, and cleared when polling starts.
		/// </summary>
		public static bool stopRequestedForCheckConnection = false;

		/// <summary>
		/// Polls every five seconds. It checks the client version first, then connectivity. A
		/// failed version check sets the stop flag, but the current pass still finishes the
		/// connection check. While disconnected it shows progress and, once the mounted drive has
		/// disappeared, stops polling and asks whether to retry. After reconnection it hides
		/// progress and passes queued messages to ProcessNotice.
		/// </summary>
		public static void StartCheckConnection() {
			stopRequestedForCheckConnection = false;
			new Thread(() => {
				bool showed = false;
				while (!stopRequestedForCheckConnection) {
					if (!BridgeWrapper.IsValidClientVersion()) {
						stopRequestedForCheckConnection = true;
						RunUI(() => {
							Instance.HideProgress();
							ShowError(GetString("Invalid Client Version"), GetString("You have to update the client application"));
							Common.ExitApplication();
						});
					}

					string ResultString = BridgeWrapper.CheckConnection();
					JObject result = JObject.Parse(ResultString);
					Boolean connectable = (bool)result["connectable"];
					if (!connectable) {
						// A second query is made, so a single failed check does not count as a
						// disconnect.
						ResultString = BridgeWrapper.CheckConnection();  //한번더 조회
						result = JObject.Parse(ResultString);
						connectable = (bool)result["connectable"];
					}
					if (!connectable) {
						RunUI(() => {
							Instance.ShowIntermediateProgress(GetString("Network Disconnected!"), GetString("Reconnecting with the server..."));
							showed = true;
						});

						// 서버 연결 실패 
						DriveInfo[] Drives = DriveInfo.GetDrives();
						bool driveexists = false;
						foreach (DriveInfo info in Drives) {
							if (info.Name.Equals(string.Format(@"{0}:\", Instance.MountedDrive))) {
								driveexists = true;
								break;
							}
						}

						// Losing the connection alone keeps polling. Only when the drive letter is
						// gone from the system does the loop stop and RetryMount or
						// ExitApplication take over.
						if (!driveexists) {
							stopRequestedForCheckConnection = true;
							RunUI(() => {
								Instance.HideProgress();
								if (ShowQuestion(GetString("Network Disconnected!"), GetString("The connection has a problem with the server that can't be recovered. Will you try to connect with the server again?"))) {
									RetryMount();
								} else Common.ExitApplication();
							});
						}
					} else {
						if (showed) {
							showed = false;
							RunUI(() => {
								Instance.HideProgress();
							});
						}

						// The JObject indexer gives null for a missing "messages" key, so a reply
						// without messages is skipped.
						JArray messages = (JArray)result["messages"];
						if (messages != null) {
							foreach (var message in messages) {
								JObject msg = (JObject)message;
								Instance.ProcessNotice((string)msg["message"], (bool)msg["ignorable"]);
							}
						}
					}

					Thread.Sleep(5000);
				}
			}).Start();
		}

		/// <summary>
		/// Looks up a string resource of the running application by key and casts it to string.
		/// </summary>
		public static string GetString(string name) {
			return (string)Application.Current.Resources[name];
		}

		/// <summary>
		/// Compares the first character of each drive root with the upper-cased argument. "e"
		/// matches "E:\", but a longer argument such as "E:" never matches.
		/// </summary>
		public bool UsedMountDrive(string MountDrive) {
			bool Result = false;

			DriveInfo[] Drives = DriveInfo.GetDrives();

			foreach (DriveInfo info in Drives) {

				if (info.Name[0].ToString().Equals(MountDrive.ToUpper())) {
					Result = true;
					break;
				}
			}

			return Result;
		}

		public const int TOTPRequired = 1;
		public const int TOTPSetup = 2;
		public OptionsWindow OptionsWin = null;

		/// <summary>
		/// Runs in the background. It deletes .log files in the top folder whose last write is more
		/// than ten days old. It then recursively deletes every subfolder whose name is not the
		/// current month as yyyyMM. Any exception is logged and ends the rest of the cleanup.
		/// </summary>
		public void DeleteLogFileByDay(string ProgramData_logPath) {
			Task.Run(() => {
				try {
					string strRecentMonth;
					DirectoryInfo di = new DirectoryInfo(ProgramData_logPath);
					foreach (FileInfo f in di.GetFiles()) {
						if (f.Extension != ".log") {
							continue;
						}
						if (f.LastWriteTime < DateTime.Now.AddDays(-10)) {
							f.Delete();
						}
					}
					strRecentMonth = DateTime.Now.ToString("yyyyMM");
					foreach (DirectoryInfo d in di.GetDirectories()) {
						if (!d.Name.Equals(strRecentMonth)) {
							d.Delete(true);
						}
					}
					di = null;
				} catch (Exception ex) {
					NMLog.Exception(ex.ToString());
				}
			});

		}
	}
}
