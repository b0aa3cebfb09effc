// The Lug server stand-in for the LugClient tests, started once for the whole run (xunit collection "Server").
// Use it: put [Collection("Server")] on the test class and take `ServerFixture f` in its constructor.
//   ServerFixture.Server        the in-process LugServer.Server on 127.0.0.1 (its Root, DataDir, Local(), ...)
//   f.Drive                     the mounted drive letter (signed in as User1); drive paths are f.DrivePath("dir\\f.txt") = "Z:\dir\f.txt"
//   f.Put(folder, name)         writes a file on the server, shows its folder on the drive and returns its drive path
//   Admin, User1, User2, TotpUser: account IDs; Password(id) gives the password; TotpUser must sign in with TOTP
//   f.As(User2)                 signs in as another user until the returned IDisposable is disposed (back to User1)
//   f.SignIn(id)                signs out and mounts as id (returns the Mount result)
//   ServerFixture.Reports       every report the bridge raised (code, param1, param2); OnReport is called for each too
//   ServerFixture.Reported(code, param1) waits (up to 5 s) until such a report was raised (reports come on a thread)
// The current directory is a temp folder: the drive stand-in is its "<letter>:" subfolder (run with MONO_IOMAP=all).
using System;
using System.Collections.Generic;
using System.IO;
using LugClient;
using LugServer;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<ServerFixture>
{
}

public class ServerFixture : IDisposable
{
	public const string Admin = "admin", User1 = "user1", User2 = "user2", TotpUser = "totp", ClientVersion = "2.0.0.0", PaperPassword = "A1B2C3D4E5F6G7H8";
	public static Server Server;
	public static readonly List<Tuple<ushort, string, string>> Reports = new List<Tuple<ushort, string, string>>();
	public static Action<ushort, string, string> OnReport;
	public char Drive;

	public ServerFixture()
	{
		string dir = Path.Combine(Path.GetTempPath(), "lug-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.CurrentDirectory = dir;
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));   // this run's own HKLM (Mono's is machine-wide)
		File.WriteAllText(Path.Combine(dir, "accounts.json"), new JObject
		{
			["MinClientVersion"] = "1.0.0.0",
			["Licences"] = 3,
			["Accounts"] = new JArray(
				new JObject { ["ID"] = Admin, ["Name"] = "Administrator", ["Password"] = Password(Admin), ["Admin"] = true, ["AccessLevel"] = 1 },
				new JObject { ["ID"] = User1, ["Name"] = "User One", ["Password"] = Password(User1), ["AccessLevel"] = 3 },
				new JObject { ["ID"] = User2, ["Name"] = "User Two", ["Password"] = Password(User2) },
				new JObject { ["ID"] = TotpUser, ["Name"] = "TOTP User", ["Password"] = Password(TotpUser), ["TOTPRequired"] = true, ["PaperPassword"] = PaperPassword }),
		}.ToString());
		Server = new Server("127.0.0.1", 0, Path.Combine(dir, "files"));
		Server.Start();
		Environment.SetEnvironmentVariable("LUG_DISCOVERY", "127.0.0.1:" + Server.Port);
		BridgeWrapper.reportCallbackFunc = (code, p1, p2) =>
		{
			lock (Reports)
				Reports.Add(Tuple.Create(code, p1, p2));
			OnReport?.Invoke(code, p1, p2);
		};
		SignIn(User1);
	}

	public static bool Reported(ushort code, string param1 = null)
	{
		for (int i = 0; i < 100; i++, System.Threading.Thread.Sleep(50))
			lock (Reports)
				if (Reports.Exists(r => r.Item1 == code && (param1 == null || r.Item2 == param1)))
					return true;
		return false;
	}

	public static string Password(string id) => id + "-secret";

	public string DrivePath(string path) => Drive + ":\\" + path;

	/// <summary>Writes a file on the server and shows its folder on the drive; returns its drive path.</summary>
	public string Put(string folder, string name, string text = "text")
	{
		Directory.CreateDirectory(Path.Combine(Server.Root, folder));
		File.WriteAllText(Path.Combine(Server.Root, folder, name), text);
		BridgeWrapper.FolderChangeNotify(DrivePath(folder));
		return DrivePath(folder + "\\" + name);
	}

	/// <summary>Signs out (if signed in) and mounts as id; returns the Mount result (the drive letter on success).</summary>
	public sbyte SignIn(string id, string password = null)
	{
		BridgeWrapper.Shutdown();
		BridgeWrapper.UnmountAll();
		sbyte r = BridgeWrapper.Mount("127.0.0.1", (uint)Server.Port, id, password ?? Password(id), 0, "Lug", ClientVersion);
		Drive = r > 0 ? (char)r : '\0';
		return r;
	}

	/// <summary>Signs in as id until disposed, then back as User1.</summary>
	public IDisposable As(string id)
	{
		Assert.True(SignIn(id) > 0);
		return new Back(this);
	}

	class Back : IDisposable
	{
		readonly ServerFixture f;
		public Back(ServerFixture f) { this.f = f; }
		public void Dispose() => f.SignIn(User1);
	}

	public void Dispose()
	{
		BridgeWrapper.Shutdown();
		BridgeWrapper.UnmountAll();
		Server.Stop();
	}
}
