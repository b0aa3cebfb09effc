/*
 * Drives the client bridge's session calls against the in-process server that every class in the
 * Server collection shares. It covers sign-in and its refusal codes, unmount and retry, TOTP and
 * paper-password second factors, connection notices, account and session info, password change,
 * discovery, updates, secure programs, drive sizes, saved credentials and error logging. Tests set
 * up each case by setting F.Server state directly, then call static BridgeWrapper methods, which
 * act on the current session. xUnit builds a new instance per test and disposes it afterwards, so
 * Dispose resets the shared server and signs User1 in again for the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using LugClient;
using Newtonsoft.Json.Linq;
using OtpNet;
using Xunit;
using F = ServerFixture;

[Collection("Server")]
public class SessionTests : IDisposable
{
	readonly ServerFixture f;

	public SessionTests(ServerFixture f)
	{
		this.f = f;
	}

	/// <summary>
	/// Runs after every test. The settings come back first: if a test left MinClientVersion at 9.0
	/// or Licences at 1, the sign-in below would be refused and the next test would start without a
	/// mounted drive.
	/// </summary>
	public void Dispose()
	{
		F.Server.Licences = 3;
		F.Server.MinClientVersion = "1.0.0.0";
		f.SignIn(F.User1);
	}

	[Fact]
	public void MountShowsTheServerFilesOnTheDrive()
	{
		File.WriteAllText(Path.Combine(F.Server.Root, "hello.txt"), "hi");
		// On success SignIn returns the mounted drive letter as a number, so casting it to char
		// must give the fixture's drive.
		Assert.Equal(f.Drive, (char)f.SignIn(F.User1));
		Assert.Equal("hi", File.ReadAllText(f.DrivePath("hello.txt")));
		// The mount must have raised report code 1 carrying that drive letter.
		Assert.True(F.Reported(1, f.Drive.ToString()));
	}

	[Fact]
	public void MountRefusals()
	{
		// A wrong password and an unknown ID both come back as 0, with no separate code.
		Assert.Equal(0, f.SignIn(F.User1, "wrong"));
		Assert.Equal(0, f.SignIn("nobody"));
		// With the required version set above the client's, sign-in is refused with -100.
		F.Server.MinClientVersion = "9.0";
		Assert.Equal(-100, f.SignIn(F.User1));
		F.Server.MinClientVersion = "1.0.0.0";
		F.Server.Licences = 1;
		// The admin mounts through a raw Mount command sent straight to the server and takes the
		// only licence, so User2 is then refused with -101.
		F.Server.Handle(new JObject { ["cmd"] = "Mount", ["id"] = F.Admin, ["password"] = F.Password(F.Admin), ["client_version"] = F.ClientVersion }.ToString());
		Assert.Equal(-101, f.SignIn(F.User2));
		// Dropping every server session frees the licence before Dispose restores three and signs
		// in again.
		F.Server.Sessions.Clear();
	}

	[Fact]
	public void UnmountAndRetryMount()
	{
		char drive = f.Drive;
		// Shutting down and unmounting must raise report 100 for the drive, remove the drive's
		// directory and make CheckConnection report the server as not connectable.
		BridgeWrapper.Shutdown();
		BridgeWrapper.UnmountAll();
		Assert.True(F.Reported(100, drive.ToString()));
		Assert.False(Directory.Exists(drive + ":"));
		Assert.False((bool)JObject.Parse(BridgeWrapper.CheckConnection())["connectable"]);
		// RetryMount takes no credentials, yet it must mount the same letter again.
		Assert.Equal(drive, (char)BridgeWrapper.RetryMount());
		Assert.True(Directory.Exists(drive + ":"));
	}

	[Fact]
	public unsafe void TotpIsSetUpThenRequired()
	{
		// TotpUser needs a second factor but has none set up yet, which gives -1.
		Assert.Equal(-1, f.SignIn(F.TotpUser));
		byte[] key = new byte[128], qr = new byte[100000];
		// The lengths go in as buffer capacities and come back through the pointers as the byte
		// counts written, so only the first keyLen bytes hold the secret.
		int keyLen = 128, qrLen = 100000;
		Assert.True(BridgeWrapper.GetTOTPSecretKey("127.0.0.1", (uint)F.Server.Port, F.TotpUser, key, &keyLen, qr, &qrLen));
		string secret = Encoding.UTF8.GetString(key, 0, keyLen);
		// The QR image buffer must start with a fixed four-byte signature.
		Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, qr.Take(4));
		// The code is computed from the Base32 secret at the current time, and the server must
		// accept it as a valid code.
		string code = new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp();
		// A wrong code must not register the secret.
		Assert.False(BridgeWrapper.RegisterTOTP("127.0.0.1", (uint)F.Server.Port, secret, "x"));
		Assert.True(BridgeWrapper.RegisterTOTP("127.0.0.1", (uint)F.Server.Port, secret, code));
		// MountTOTP returns 0 for a wrong code and a drive letter above 0 for the right one.
		Assert.Equal(0, BridgeWrapper.MountTOTP("127.0.0.1", (uint)F.Server.Port, F.TotpUser, F.Password(F.TotpUser), "x", 0, "Lug", F.ClientVersion));
		Assert.True(BridgeWrapper.MountTOTP("127.0.0.1", (uint)F.Server.Port, F.TotpUser, F.Password(F.TotpUser), code, 0, "Lug", F.ClientVersion) > 0);
		Assert.Equal(-3, f.SignIn(F.TotpUser));   // required and set up
		// Clearing the secret puts TotpUser back in its not-yet-set-up state for later tests, such
		// as the paper-password one, which expect its plain sign-in to fail.
		F.Server.FindAccount(F.TotpUser).TOTPSecret = null;
		F.Server.FindAccount(F.User2).TOTPSecret = secret;   // set up in Options, not required
		// A secret alone, without the requirement, still stops plain sign-in with -2; the secret
		// is cleared right after.
		Assert.Equal(-2, f.SignIn(F.User2));
		F.Server.FindAccount(F.User2).TOTPSecret = null;
	}

	[Fact]
	public unsafe void PaperPasswordSignsIn()
	{
		Assert.True(f.SignIn(F.TotpUser) < 0);
		byte[] pos = new byte[20];
		int len = 20;
		// The server writes comma-separated 1-based positions in the paper password into pos and
		// sets len to the byte count.
		Assert.True(BridgeWrapper.RequestPaperPasswordAuth("127.0.0.1", (uint)F.Server.Port, pos, &len));
		// A wrong answer is refused with 0.
		Assert.Equal(0, BridgeWrapper.MountPaperPassword("127.0.0.1", (uint)F.Server.Port, F.TotpUser, F.Password(F.TotpUser), "???", 0, "Lug", F.ClientVersion));
		// len still holds the previous reply's length, so it is reset to the buffer capacity
		// before the next request.
		len = 20;
		Assert.True(BridgeWrapper.RequestPaperPasswordAuth("127.0.0.1", (uint)F.Server.Port, pos, &len));
		// Each position picks one entry of the paper password: for positions 3,7 the answer is the
		// entries at indexes 2 and 6, joined in that order.
		string answer = string.Concat(Encoding.UTF8.GetString(pos, 0, len).Split(',').Select(p => F.PaperPassword[int.Parse(p) - 1]));
		sbyte drive = BridgeWrapper.MountPaperPassword("127.0.0.1", (uint)F.Server.Port, F.TotpUser, F.Password(F.TotpUser), answer, 0, "Lug", F.ClientVersion);
		Assert.True(drive > 0);
		Assert.Equal(drive, BridgeWrapper.RetryMount());   // the session goes on: the paper question is not asked again
	}

	[Fact]
	public void ConnectionCheckCarriesNoticesAndVersion()
	{
		// Queues a notice for User1 whose body is an object with a command and an empty file list.
		F.Server.Notify(F.User1, new JObject { ["command"] = "inhibit_access_secure_doc", ["files"] = new JArray() }, true);
		var r = JObject.Parse(BridgeWrapper.CheckConnection());
		Assert.True((bool)r["connectable"]);
		// Each message's message field is itself a JSON string, so it is parsed a second time to
		// read its command.
		Assert.Equal("inhibit_access_secure_doc", (string)JObject.Parse((string)r["messages"][0]["message"])["command"]);
		Assert.True(BridgeWrapper.IsValidClientVersion());
		// Raising the required version above the client's turns the check false; Dispose restores
		// it.
		F.Server.MinClientVersion = "3.0";
		Assert.False(BridgeWrapper.IsValidClientVersion());
	}

	[Fact]
	public void LoginAndSessionInfo()
	{
		// Login info reflects User1's account: its display name and access level 3.
		var login = JObject.Parse(BridgeWrapper.GetLoginInfo());
		Assert.Equal("User One", (string)login["user_name"]);
		Assert.Equal(3, (int)login["access_level"]);
		Assert.False((bool)JObject.Parse(BridgeWrapper.GetSessionInfo())["access_secure_document_with_password"]);
		// Registering and unregistering the session toggles the registered flag that
		// GetSessionInfo reports.
		Assert.True(BridgeWrapper.RegisterSession());
		Assert.True((bool)JObject.Parse(BridgeWrapper.GetSessionInfo())["registered"]);
		BridgeWrapper.UnregisterSession();
		Assert.False((bool)JObject.Parse(BridgeWrapper.GetSessionInfo())["registered"]);
	}

	[Fact]
	public void ChangePassword()
	{
		// A wrong current password must leave the account unchanged.
		Assert.False(BridgeWrapper.ChangePassword("wrong", "new"));
		Assert.True(BridgeWrapper.ChangePassword(F.Password(F.User1), "new"));
		// After the change, the old password is refused with 0 and the new one mounts.
		Assert.Equal(0, f.SignIn(F.User1));
		Assert.True(f.SignIn(F.User1, "new") > 0);
		// The original password is put back, since later tests and Dispose sign in with
		// F.Password(F.User1).
		Assert.True(BridgeWrapper.ChangePassword("new", F.Password(F.User1)));
	}

	[Fact]
	public void ServerConfigurationAndDiscovery()
	{
		var c = JObject.Parse(BridgeWrapper.GetServerConfigurationEx("127.0.0.1", (uint)F.Server.Port));
		Assert.False((bool)c["multi-domain"] || (bool)c["security_enforcement"] || (bool)c["webclient_support"]);
		// Without arguments, the configuration comes from the current session's server and must
		// match the addressed call field for field.
		Assert.Equal(c.ToString(), JObject.Parse(BridgeWrapper.GetServerConfiguration()).ToString());
		Assert.True(BridgeWrapper.CheckConnectable("127.0.0.1", (uint)F.Server.Port));
		Assert.False(BridgeWrapper.CheckConnectable("127.0.0.1", 1));
		// Discovery must find exactly one server, at the loopback address; Single throws if it
		// finds none or several.
		Assert.Equal("127.0.0.1", (string)JObject.Parse(BridgeWrapper.FindLugServers())["servers"].Single()["address"]);
	}

	[Fact]
	public void UpdateImageIsOfferedToOlderClients()
	{
		// No update is offered until the data directory holds Setup.exe and the server announces a
		// version.
		Assert.False(BridgeWrapper.IsUpdatable());
		File.WriteAllText(Path.Combine(F.Server.DataDir, "Setup.exe"), "image");
		F.Server.UpdateVersion = "2.5";
		Assert.True(BridgeWrapper.IsUpdatable());
		// The image is saved to an absolute path under update in the current directory and must
		// hold the server file's content.
		Assert.True(BridgeWrapper.DownloadUpdateImage(Path.GetFullPath("update/Setup.exe")));
		Assert.Equal("image", File.ReadAllText("update/Setup.exe"));
		// Recording the update sets UpdatedTime on User1's account.
		Assert.True(BridgeWrapper.UpdateUpdatedTime());
		Assert.NotNull(F.Server.FindAccount(F.User1).UpdatedTime);
		F.Server.UpdateVersion = null;
	}

	[Fact]
	public unsafe void SecureProgramIsTestedAndRegistered()
	{
		int pid = Process.GetCurrentProcess().Id;
		// The test host's own process gives a real image path to check.
		string path = BridgeWrapper.GetProcessImagePath(pid);
		Assert.True(File.Exists(path));
		// A negative process ID is refused.
		Assert.False(BridgeWrapper.StartTestingSecureProgram(-5));
		Assert.True(BridgeWrapper.StartTestingSecureProgram(pid));
		Assert.True(BridgeWrapper.IsPassedTestingSecureProgram(pid));
		// Finishing the test clears the passed state.
		Assert.True(BridgeWrapper.FinishTestingSecureProgram(pid));
		Assert.False(BridgeWrapper.IsPassedTestingSecureProgram(pid));

		File.WriteAllText("tool.exe", "v1");
		long seq = 0;
		// seq is filled on registration and passed to AddSecureProgramHash later. The same request
		// returns 2 for User1, 0 for the admin the first time and 1 when the admin repeats it.
		Assert.Equal(2, BridgeWrapper.RegisterSecureProgram("tool.exe", "Tool", "", F.User1, F.Password(F.User1), &seq));
		Assert.Equal(0, BridgeWrapper.RegisterSecureProgram("tool.exe", "Tool", "", F.Admin, F.Password(F.Admin), &seq));
		Assert.Equal(1, BridgeWrapper.RegisterSecureProgram("tool.exe", "Tool", "", F.Admin, F.Password(F.Admin), &seq));
		// Adding a hash for the unchanged file returns 1; after the file's content changes, the
		// call returns 0.
		Assert.Equal(1, BridgeWrapper.AddSecureProgramHash(seq, "tool.exe", "", F.Admin, F.Password(F.Admin)));
		File.WriteAllText("tool.exe", "v2");
		Assert.Equal(0, BridgeWrapper.AddSecureProgramHash(seq, "tool.exe", "v2", F.Admin, F.Password(F.Admin)));
	}

	[Fact]
	public void VolumeSizesOfTheMountedDrive()
	{
		// The mounted drive reports a free size above zero and a total size at least as large.
		Assert.True(BridgeWrapper.GetVolumeFreeSize(f.Drive + ":\\") > 0);
		Assert.True(BridgeWrapper.GetVolumeSize(f.Drive + ":\\") >= BridgeWrapper.GetVolumeFreeSize(f.Drive + ":\\"));
		// A path outside the mount reports size 0.
		Assert.Equal(0, BridgeWrapper.GetVolumeSize("C:\\"));
	}

	[Fact]
	public void SavedIDAndPasswordLastUntilReset()
	{
		// && stops at the first save that fails.
		Assert.True(BridgeWrapper.SaveDomain("dom") && BridgeWrapper.SaveID("me") && BridgeWrapper.SavePassword("pw"));
		Assert.Equal("dom|me|pw", BridgeWrapper.ReadSavedDomain() + "|" + BridgeWrapper.ReadSavedID() + "|" + BridgeWrapper.ReadSavedPassword());
		BridgeWrapper.ResetID();
		BridgeWrapper.ResetPassword();
		// After both resets, the ID and password read back as empty strings; the domain is not
		// reset.
		Assert.Equal("", BridgeWrapper.ReadSavedID() + BridgeWrapper.ReadSavedPassword());
	}

	[Fact]
	public void LastErrorAndLog()
	{
		// Bridge calls from here on log to bridge.log in the current directory.
		BridgeWrapper.setLogPath(Path.GetFullPath("bridge.log"));
		// A failed call sets the last error text and logs it with the method name in front.
		Assert.False(BridgeWrapper.ChangePassword("wrong", "x"));
		Assert.Equal("Wrong password", BridgeWrapper.GetLastError());
		Assert.Contains("ChangePassword: Wrong password", File.ReadAllText("bridge.log"));
		// SetLastError replaces the text that GetLastError returns.
		BridgeWrapper.SetLastError("mine");
		Assert.Equal("mine", BridgeWrapper.GetLastError());
		Assert.False(string.IsNullOrEmpty(BridgeWrapper.GetMacAddress()));
	}
}
