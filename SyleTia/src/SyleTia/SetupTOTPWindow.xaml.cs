/*
 * Shows a secret key and QR code fetched from the server so the user can enroll an authenticator
 * app, then registers the code they enter. Window_Initialized fetches the key and image and starts
 * a one-second timer that closes the window 60 seconds later. The caller reads Result after the
 * window closes. It is 0 for cancel, failure or timeout, and 2 when the user chooses a paper
 * password. It is 1 when a code is registered, with SecretKey and TOTPValue set.
 */
using SyleTia.cutie;
using SyleTia.Controls;
using LugClient;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SyleTia
{
	/// <summary>
	/// Interaction logic for SetupTOTPWindow.xaml
	/// </summary>
	public partial class SetupTOTPWindow : Window
	{
		string accountName;
		string serverAddress;
		uint servicePort;
		public int Result;
		public string SecretKey;
		public string TOTPValue;
		DateTime started;

		public SetupTOTPWindow(string serverAddress, uint servicePort, string loginID)
		{
			this.accountName = loginID;
			this.serverAddress = serverAddress;
			this.servicePort = servicePort;
			InitializeComponent();
		}

		/// <summary>
		/// Returns null for empty data; OnLoad caching reads the whole image before the stream is
		/// disposed, and Freeze makes the image immutable so WPF can share it.
		/// </summary>
		static BitmapImage LoadImage(byte[] imageData)
		{
			if (imageData == null || imageData.Length == 0) return null;
			var image = new BitmapImage();
			using (var mem = new MemoryStream(imageData))
			{
				mem.Position = 0;
				image.BeginInit();
				image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.UriSource = null;
				image.StreamSource = mem;
				image.EndInit();
			}
			image.Freeze();
			return image;
		}


		private void Register_Click(object sender, RoutedEventArgs e)
		{
			if(string.IsNullOrEmpty(TOTP.Text))
			{
				Common.ShowExclamation(Common.GetString("Input TOTP"),
					Common.GetString("Scan QR code or input the secret key into your TOTP App first and, input the TOTP value in here"));
				return;
			}
			string totp = TOTP.Text;
			// Sends the key shown to the user together with the code they typed; on failure the
			// window stays open for another try.
			if(BridgeWrapper.RegisterTOTP(serverAddress, servicePort, SecretKey, totp))
			{
				Result = 1;
				TOTPValue = totp;
				Close();
			}
			else Common.ShowError(Common.GetString("Can't register the TOTP!"));
		}

		private void UsePaperPassword_Click(object sender, RoutedEventArgs e)
		{
			Result = 2;
			Close();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Result = 0;
			Close();
		}

		private unsafe void Window_Initialized(object sender, EventArgs e)
		{
			// The lengths are passed by pointer as buffer sizes, and after the call they are used
			// as the number of bytes actually filled.
			byte[] secretKeyBytes = new byte[128];
			int secretKeyLen = 128;
			byte[] qrCode = new byte[100000];
			int qrCodeLen = 100000;
			bool success = BridgeWrapper.GetTOTPSecretKey(serverAddress, servicePort,
				accountName, secretKeyBytes, &secretKeyLen, qrCode, &qrCodeLen);
			if(!success)
			{
				Common.ShowError(Common.GetString("Can't communicate with the server"));
				Result = 0;
				// Closing inside InitializeComponent would make the caller's ShowDialog throw,
				// so the window closes once it is shown.
				Loaded += (sender, args) => Close();
				return;
			}
			started = DateTime.Now;
			byte[] qrCodeImage = new byte[qrCodeLen];
			Array.Copy(qrCode, qrCodeImage, qrCodeLen);
			SecretKey = Encoding.UTF8.GetString(secretKeyBytes, 0, secretKeyLen);
			SecretKeyDisplay.Text = SecretKey;
			QRCode.Source = LoadImage(qrCodeImage);
			DispatcherTimer timer = new DispatcherTimer();
			timer.Tick += Timer_Tick;
			timer.Interval = new TimeSpan(0, 0, 1);
			timer.Start();
			// Stops the timer when the window closes so that Tick no longer runs against a closed
			// window.
			Closed += (sender, args) => timer.Stop();
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			// Whole seconds left of the 60-second window, truncated; for example, 45.3 seconds
			// elapsed gives 14.
			int leftSeconds = (int)(60 - DateTime.Now.Subtract(started).TotalSeconds);
			if(leftSeconds <= 0)
			{
				Result = 0;
				Close();
				return;
			}
			SecondLeft.Text = $"{leftSeconds}";
			ProgressLeft.Value = (double)leftSeconds;
		}
    }
}
