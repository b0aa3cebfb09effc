using grpTransfer;
using LugClient;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

// The bridge's core (server requests, reports, the drive) and the natives of sign-in, session, settings and
// secure programs. The virtual drive (CBFS), the security driver and the opened documents are stand-ins in stubs/Bridge.

/// <summary>
/// The bridge: the state behind GetBridge(). The managed bridge keeps its state in Module1's static fields.
/// </summary>
internal struct Bridge
{
}

internal partial class Module1
{
	internal unsafe static readonly Bridge* theBridge = (Bridge*)Marshal.AllocHGlobal(1);

	internal static string ServerAddress;
	internal static uint ServerPort;
	internal static string SessionToken;
	internal static string LastError = "Succeed";
	internal static string LogPath;

	/// <summary>
	/// The mounted drive letter, '\0' when none.
	/// </summary>
	internal static char Drive;

	internal unsafe static Bridge* GetBridge()
	{
		return theBridge;
	}

	/// <summary>
	/// A UTF-8, null-terminated copy of s (null for null). It is never freed.
	/// </summary>
	internal unsafe static sbyte* EncodeUtf8(string s)
	{
		if (s == null)
		{
			return null;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(s);
		byte* p = (byte*)Marshal.AllocHGlobal(bytes.Length + 1);
		Marshal.Copy(bytes, 0, (IntPtr)p, bytes.Length);
		p[bytes.Length] = 0;
		return (sbyte*)p;
	}

	/// <summary>
	/// Sends one request to the server at address:port and returns its reply. Never throws: a connection failure
	/// gives {"ok":false,"error":"Can't communicate with the server"}. Sets the last error.
	/// </summary>
	internal static JObject CallAt(string address, uint port, string cmd, object args)
	{
		JObject reply;
		try
		{
			JObject request = args as JObject ?? (args == null ? new JObject() : JObject.FromObject(args));
			request["cmd"] = cmd;
			if (SessionToken != null)
			{
				request["session"] = SessionToken;
			}
			using (TcpClient client = new TcpClient(address, (int)port))
			{
				WriteLine(client.GetStream(), request);
				reply = ReadLine(client.GetStream());
			}
		}
		catch (Exception)
		{
			reply = new JObject { ["ok"] = false, ["error"] = "Can't communicate with the server" };
		}
		LastError = Ok(reply) ? "Succeed" : (string)reply["error"];
		if (LogPath != null)
		{
			try
			{
				File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + cmd + ": " + LastError + Environment.NewLine);
			}
			catch (Exception)
			{
			}
		}
		return reply;
	}

	internal static JObject Call(string cmd, object args)
	{
		return CallAt(ServerAddress, ServerPort, cmd, args);
	}

	/// <summary>
	/// One JSON object as one UTF-8 line: the server's, the loopback listener's and LugClientNetWrapper's protocol.
	/// </summary>
	internal static void WriteLine(Stream stream, JObject o)
	{
		byte[] bytes = new UTF8Encoding(false).GetBytes(o.ToString(Formatting.None) + "\n");
		stream.Write(bytes, 0, bytes.Length);
	}

	internal static JObject ReadLine(Stream stream)
	{
		return JObject.Parse(new StreamReader(stream, new UTF8Encoding(false)).ReadLine());
	}

	internal static bool Ok(JObject reply)
	{
		return (bool?)reply["ok"] == true;
	}

	/// <summary>
	/// The reply's result as UTF-8 (a string as is, anything else as compact JSON) with the server's paths
	/// ("\dir\f") mapped to the drive ("Z:\dir\f"); null when the reply is not ok or the result is null.
	/// </summary>
	internal unsafe static sbyte* Result(JObject reply)
	{
		if (!Ok(reply) || reply["result"] == null || reply["result"].Type == JTokenType.Null)
		{
			return null;
		}
		JToken result = ToDrive(reply["result"]);
		return EncodeUtf8(result.Type == JTokenType.String ? (string)result : result.ToString(Formatting.None));
	}

	internal static JToken ToDrive(JToken t)
	{
		if (Drive == '\0')
		{
			return t;
		}
		if (t.Type == JTokenType.String)
		{
			string s = (string)t;
			return s.StartsWith("\\") && !s.StartsWith("\\\\") ? new JValue(Drive + ":" + s) : t;
		}
		foreach (JValue v in t.SelectTokens("..*").OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
		{
			v.Value = (string)ToDrive(v);
		}
		return t;
	}

	/// <summary>
	/// "Z:\dir\f" -> "\dir\f" (drops the first two chars of a drive path).
	/// </summary>
	internal unsafe static string ToServer(sbyte* drivePath)
	{
		return ToServer(DecodeUtf8(drivePath));
	}

	internal static string ToServer(string s)
	{
		if (s == null)
		{
			return null;
		}
		s = s.Length >= 2 && s[1] == ':' ? s.Substring(2) : s;
		return s.Length == 0 ? "\\" : s;
	}

	static BlockingCollection<Tuple<uint, string, string, ManualResetEventSlim>> reports;

	/// <summary>
	/// Posts a report; the report thread hands it to ReportCall.
	/// </summary>
	internal static void Report(uint code, string p1, string p2)
	{
		Post(code, p1, p2, null);
	}

	/// <summary>
	/// Posts a report and returns after its handler has returned.
	/// </summary>
	internal static void ReportAndWait(uint code, string p1, string p2)
	{
		using (ManualResetEventSlim done = new ManualResetEventSlim())
		{
			Post(code, p1, p2, done);
			done.Wait();
		}
	}

	unsafe static void Post(uint code, string p1, string p2, ManualResetEventSlim done)
	{
		lock (typeof(Bridge))
		{
			if (reports == null)
			{
				reports = new BlockingCollection<Tuple<uint, string, string, ManualResetEventSlim>>();
				new Thread(() =>
				{
					foreach (var r in reports.GetConsumingEnumerable())
					{
						ReportCall(r.Item1, EncodeUtf8(r.Item2), EncodeUtf8(r.Item3), null);
						r.Item4?.Set();
					}
				}) { IsBackground = true, Name = "Bridge reports" }.Start();
			}
		}
		reports.Add(Tuple.Create(code, p1, p2, done));
	}

	/// <summary>
	/// Posts report code; p1 and p2 are UTF-8 strings (sbyte*) as longs, 0 for none. p3 is not used.
	/// </summary>
	internal unsafe static void PostReport(Bridge* b, uint code, long p1, long p2, long p3)
	{
		Report(code, DecodeUtf8((sbyte*)p1), DecodeUtf8((sbyte*)p2));
	}

	// ---- Sign-in, session and drive ----

	static string loginID;
	static string loginPassword;
	static string clientVersion;
	static Func<sbyte> lastMount;

	/// <summary>
	/// Signs in and mounts: the drive letter on success, 0 on a wrong ID, password or second factor, -100 client version
	/// too old, -101 no user licence left, -102 security enforcement failed, else minus the two-factor flags
	/// (1: TOTP required, 2: TOTP set up). second is the TOTP code, or the paper password answer when paper.
	/// </summary>
	internal unsafe static sbyte Mount(Bridge* b, sbyte* serverIP, uint serverPort, sbyte* userID, sbyte* password, sbyte* second, [MarshalAs(UnmanagedType.U1)] bool paper, sbyte driveLetter, sbyte* driveLabel, sbyte* version)
	{
		string address = DecodeUtf8(serverIP);
		string id = DecodeUtf8(userID);
		string pw = DecodeUtf8(password);
		string code = DecodeUtf8(second);
		string label = DecodeUtf8(driveLabel);
		string ver = DecodeUtf8(version);
		return Mount(address, serverPort, id, pw, code, paper, driveLetter, label, ver);
	}

	static sbyte Mount(string address, uint port, string id, string password, string second, bool paper, sbyte driveLetter, string label, string version)
	{
		Logout();   // the session this sign-in replaces is not left open
		ServerAddress = address;
		ServerPort = port;
		loginID = id;
		loginPassword = password;
		clientVersion = version;
		char letter = driveLetter != 0 ? char.ToUpperInvariant((char)driveLetter) : FreeDrive();
		JObject reply = Call("Mount", new { id, password, second, paper, drive = letter.ToString(), label, client_version = version });
		if (!Ok(reply))
		{
			return (sbyte)((int?)reply["code"] ?? 0);
		}
		SessionToken = (string)reply["result"]["session"];
		if ((bool)reply["result"]["security_enforcement"] && !SecurityDriverRunning)
		{
			Logout();
			return -102;
		}
		lastMount = () => SessionToken != null && Ok(Call("GetSessionInfo", null)) ? Mounted(letter) : Mount(address, port, id, loginPassword, second, paper, (sbyte)letter, label, version);
		return Mounted(letter);
	}

	/// <summary>
	/// Shows the signed-in session's drive at letter; returns the letter.
	/// </summary>
	static sbyte Mounted(char letter)
	{
		Drive = letter;
		SyncDrive("\\");
		StartListener();
		Report(1u, letter.ToString(), null);
		return (sbyte)letter;
	}

	/// <summary>
	/// Mounts the drive again in the session while the server still knows it, else signs in again as the
	/// last Mount did.
	/// </summary>
	internal unsafe static sbyte RetryMount(Bridge* b)
	{
		if (lastMount == null)
		{
			return 0;
		}
		UnmountDrive();
		return lastMount();
	}

	/// <summary>
	/// Signs out of the server.
	/// </summary>
	internal unsafe static void Shutdown(Bridge* b)
	{
		Logout();
	}

	static void Logout()
	{
		if (SessionToken != null)
		{
			Call("Logout", null);
			SessionToken = null;
		}
	}

	/// <summary>
	/// Removes the drive.
	/// </summary>
	internal unsafe static void UnmountAll(Bridge* b)
	{
		UnmountDrive();
	}

	/// <summary>
	/// Forgets the server and the sign-in.
	/// </summary>
	internal unsafe static void Release(Bridge* b)
	{
		lastMount = null;
		loginID = null;
		loginPassword = null;
		ServerAddress = null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool RegisterSession(Bridge* b)
	{
		return Ok(Call("RegisterSession", null));
	}

	internal unsafe static void UnregisterSession(Bridge* b)
	{
		Call("UnregisterSession", null);
	}

	/// <summary>
	/// The connection check: {"connectable":bool,"messages":[{"message","ignorable"}]}.
	/// </summary>
	internal unsafe static sbyte* CheckConnection(Bridge* b)
	{
		JObject reply = Call("CheckConnection", null);
		return Ok(reply) ? Result(reply) : EncodeUtf8("{\"connectable\":false}");
	}

	/// <summary>
	/// False only when the server refuses the signed-in client's version.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsValidClientVersion(Bridge* b)
	{
		JObject reply = Call("IsValidClientVersion", new { client_version = clientVersion });
		return !Ok(reply) || (bool)reply["result"];
	}

	internal unsafe static sbyte* GetLoginInfo(Bridge* b)
	{
		return Result(Call("GetLoginInfo", null));
	}

	internal unsafe static sbyte* GetSessionInfo(Bridge* b)
	{
		return Result(Call("GetSessionInfo", null));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ChangePassword(Bridge* b, sbyte* currentPassword, sbyte* newPassword)
	{
		string password = DecodeUtf8(newPassword);
		if (!Ok(Call("ChangePassword", new { current = DecodeUtf8(currentPassword), @new = password })))
		{
			return false;
		}
		loginPassword = password;
		return true;
	}

	internal unsafe static sbyte* GetServerConfiguration(Bridge* b)
	{
		return Result(Call("GetServerConfiguration", null));
	}

	internal unsafe static sbyte* GetServerConfigurationEx(Bridge* b, sbyte* serverAddress, uint servicePort)
	{
		return Result(CallAt(DecodeUtf8(serverAddress), servicePort, "GetServerConfiguration", null));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CheckConnectable(Bridge* b, sbyte* serverAddress, uint port)
	{
		return Ok(CallAt(DecodeUtf8(serverAddress), port, "CheckConnectable", null));
	}

	// ---- Two-factor sign-in (before a session: the ID and password of the last Mount go along) ----

	/// <summary>
	/// The server's new secret into secretKey and a PNG of its QR code (otpauth URI) into qrCode;
	/// the lengths are written back. False when the server refuses or a buffer is too small.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetTOTPSecretKey(Bridge* b, sbyte* serverAddress, uint servicePort, sbyte* accountName, byte* secretKey, int* secretKeyLen, byte* qrCode, int* qrCodeLen)
	{
		JObject reply = CallAt(DecodeUtf8(serverAddress), servicePort, "GetTOTPSecretKey", new { id = loginID, password = loginPassword, account = DecodeUtf8(accountName) });
		if (!Ok(reply))
		{
			return false;
		}
		byte[] key = Encoding.UTF8.GetBytes((string)reply["result"]["secret"]);
		byte[] png = new PngByteQRCode(new QRCodeGenerator().CreateQrCode((string)reply["result"]["uri"], QRCodeGenerator.ECCLevel.Q)).GetGraphic(5);
		return CopyOut(key, secretKey, secretKeyLen) && CopyOut(png, qrCode, qrCodeLen);
	}

	unsafe static bool CopyOut(byte[] data, byte* buffer, int* length)
	{
		if (data.Length > *length)
		{
			return false;
		}
		Marshal.Copy(data, 0, (IntPtr)buffer, data.Length);
		*length = data.Length;
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool RegisterTOTP(Bridge* b, sbyte* serverIP, uint serverPort, sbyte* key, sbyte* value)
	{
		return Ok(CallAt(DecodeUtf8(serverIP), serverPort, "RegisterTOTP", new { id = loginID, password = loginPassword, key = DecodeUtf8(key), value = DecodeUtf8(value) }));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ReleaseTOTP(Bridge* b)
	{
		return Ok(Call("ReleaseTOTP", null));
	}

	/// <summary>
	/// The positions to look up in the paper password, as text, into charPos.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool RequestPaperPasswordAuth(Bridge* b, sbyte* serverAddress, uint servicePort, byte* charPos, int* charPosLen)
	{
		JObject reply = CallAt(DecodeUtf8(serverAddress), servicePort, "RequestPaperPasswordAuth", new { id = loginID, password = loginPassword });
		return Ok(reply) && CopyOut(Encoding.UTF8.GetBytes((string)reply["result"]), charPos, charPosLen);
	}

	// ---- Saved domain, ID and password: HKCU\Software\EldaDex\FilingBox Standard\Bridge ----

	const string SavedKey = BridgeRegKey + "\\Bridge";

	unsafe static bool Save(string name, sbyte* value)
	{
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SavedKey))
		{
			key.SetValue(name, DecodeUtf8(value) ?? "");
		}
		return true;
	}

	unsafe static sbyte* ReadSaved(string name)
	{
		using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SavedKey))
		{
			return EncodeUtf8(key?.GetValue(name) as string ?? "");
		}
	}

	static void ResetSaved(string name)
	{
		using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SavedKey, true))
		{
			key?.DeleteValue(name, false);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SaveDomain(Bridge* b, sbyte* domain)
	{
		return Save("Domain", domain);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SaveID(Bridge* b, sbyte* id)
	{
		return Save("ID", id);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SavePassword(Bridge* b, sbyte* password)
	{
		return Save("Password", password);
	}

	internal unsafe static sbyte* ReadSavedDomain(Bridge* b)
	{
		return ReadSaved("Domain");
	}

	internal unsafe static sbyte* ReadSavedID(Bridge* b)
	{
		return ReadSaved("ID");
	}

	internal unsafe static sbyte* ReadSavedPassword(Bridge* b)
	{
		return ReadSaved("Password");
	}

	internal unsafe static void ResetID(Bridge* b)
	{
		ResetSaved("ID");
	}

	internal unsafe static void ResetPassword(Bridge* b)
	{
		ResetSaved("Password");
	}

	// ---- Last error and log ----

	internal unsafe static sbyte* GetLastError(Bridge* b)
	{
		return EncodeUtf8(LastError);
	}

	internal unsafe static void SetLastError(Bridge* b, sbyte* error)
	{
		LastError = DecodeUtf8(error);
	}

	/// <summary>
	/// The log: the bridge, which keeps the log path.
	/// </summary>
	internal unsafe static Bridge* GetLogger()
	{
		return theBridge;
	}

	/// <summary>
	/// Each server request is then logged to the file at path.
	/// </summary>
	internal unsafe static void SetLogPath(Bridge* b, sbyte* path)
	{
		LogPath = DecodeUtf8(path);
	}

	// ---- Machine, volume, servers, update ----

	internal unsafe static sbyte* GetMacAddress(Bridge* b)
	{
		PhysicalAddress mac = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(n => n.GetPhysicalAddress()).FirstOrDefault(a => a.GetAddressBytes().Length == 6);
		return mac == null ? null : EncodeUtf8(string.Join("-", mac.GetAddressBytes().Select(x => x.ToString("X2"))));
	}

	static long Volume(sbyte driveLetter, string key)
	{
		if (Drive == '\0' || char.ToUpperInvariant((char)driveLetter) != Drive)
		{
			return 0;
		}
		JObject reply = Call("GetVolumeSize", null);
		return Ok(reply) ? (long)reply["result"][key] : 0;
	}

	internal unsafe static long GetVolumeSize(Bridge* b, sbyte driveLetter)
	{
		return Volume(driveLetter, "size");
	}

	internal unsafe static long GetVolumeFreeSize(Bridge* b, sbyte driveLetter)
	{
		return Volume(driveLetter, "free");
	}

	/// <summary>
	/// Asks for servers over UDP at the address in the LUG_DISCOVERY environment variable
	/// ("address[:port]", default the broadcast address, port 10080); {"servers":[{"name","address"}]}.
	/// </summary>
	internal unsafe static sbyte* FindLugServers(Bridge* b)
	{
		string[] setting = (Environment.GetEnvironmentVariable("LUG_DISCOVERY") ?? "255.255.255.255").Split(':');
		JArray servers = new JArray();
		using (UdpClient udp = new UdpClient())
		{
			udp.EnableBroadcast = true;
			udp.Client.ReceiveTimeout = 1000;
			byte[] request = Encoding.UTF8.GetBytes("LUG_DISCOVER");
			try
			{
				udp.Send(request, request.Length, new IPEndPoint(IPAddress.Parse(setting[0]), setting.Length > 1 ? int.Parse(setting[1]) : 10080));
				while (true)
				{
					IPEndPoint from = null;
					JObject server = JObject.Parse(Encoding.UTF8.GetString(udp.Receive(ref from)));
					if ((string)server["address"] == "0.0.0.0")
					{
						server["address"] = from.Address.ToString();
					}
					servers.Add(new JObject { ["name"] = server["name"], ["address"] = server["address"] });
				}
			}
			catch (SocketException)
			{
			}
		}
		return EncodeUtf8(new JObject { ["servers"] = servers }.ToString(Formatting.None));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsUpdatable(Bridge* b)
	{
		JObject reply = Call("IsUpdatable", new { client_version = clientVersion });
		return Ok(reply) && (bool)reply["result"];
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DownloadUpdateImage(Bridge* b, sbyte* destPath)
	{
		JObject reply = Call("DownloadUpdateImage", new { client_version = clientVersion });
		if (!Ok(reply))
		{
			return false;
		}
		string path = DecodeUtf8(destPath);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, Convert.FromBase64String((string)reply["result"]));
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool UpdateUpdatedTime(Bridge* b)
	{
		return Ok(Call("UpdateUpdatedTime", new { id = loginID, password = loginPassword }));
	}

	// ---- Secure programs ----

	static string Hash(string path)
	{
		using (SHA256 sha = SHA256.Create())
		{
			return File.Exists(path) ? string.Concat(sha.ComputeHash(File.ReadAllBytes(path)).Select(x => x.ToString("x2"))) : null;
		}
	}

	/// <summary>
	/// The result: -1 no server, 0 registered, 1 registered already (its seq written), 2 wrong admin,
	/// 3 invalid parameter, 4 security enforcement failed.
	/// </summary>
	internal unsafe static int RegisterSecureProgram(Bridge* b, sbyte* imagePath, sbyte* name, sbyte* description, sbyte* adminID, sbyte* adminPassword, long* secureProgramID)
	{
		if (!SecurityDriverRunning)
		{
			return 4;
		}
		string path = DecodeUtf8(imagePath);
		JObject reply = Call("RegisterSecureProgram", new { image_name = Path.GetFileName(path.Replace('\\', '/')), name = DecodeUtf8(name), description = DecodeUtf8(description), hash = Hash(path), admin_id = DecodeUtf8(adminID), admin_password = DecodeUtf8(adminPassword) });
		if (!Ok(reply))
		{
			return -1;
		}
		*secureProgramID = (long)reply["result"]["seq"];
		return (int)reply["result"]["code"];
	}

	internal unsafe static int AddSecureProgramHash(Bridge* b, long secureProgramID, sbyte* imagePath, sbyte* description, sbyte* adminID, sbyte* adminPassword)
	{
		if (!SecurityDriverRunning)
		{
			return 4;
		}
		JObject reply = Call("AddSecureProgramHash", new { seq = secureProgramID, description = DecodeUtf8(description), hash = Hash(DecodeUtf8(imagePath)), admin_id = DecodeUtf8(adminID), admin_password = DecodeUtf8(adminPassword) });
		return Ok(reply) ? (int)reply["result"]["code"] : -1;
	}

	internal unsafe static sbyte* GetProcessImagePath(Bridge* b, int pid)
	{
		try
		{
			return EncodeUtf8(Process.GetProcessById(pid).MainModule.FileName);
		}
		catch (Exception)
		{
			return null;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StartTestingSecureProgram(Bridge* b, int pid)
	{
		return StartTestingProcess(b, pid);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsPassedTestingSecureProgram(Bridge* b, int pid)
	{
		return IsPassedTestingProcess(b, pid);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FinishTestingSecureProgram(Bridge* b, int pid)
	{
		return FinishTestingProcess(b, pid);
	}
}
