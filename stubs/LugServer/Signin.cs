// Stand-in for the Lug server: sign-in (password, TOTP, paper password, client version, user licences), sessions,
// notices, the server configuration, the update image, secure programs and server discovery.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtpNet;

namespace LugServer
{
	public partial class Server
	{
		UdpClient discovery;
		readonly Dictionary<string, string> pendingTOTP = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);   // ID -> secret shown, not yet registered
		readonly Dictionary<string, string> paperQuestion = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // ID -> expected answer
		readonly Random random = new Random();

		string UpdateImage => Path.Combine(DataDir, "Setup.exe");
		string SecureProgramsFile => Path.Combine(DataDir, "secure_programs.json");

		/// <summary>Queues a notice for every session of the user; CheckConnection hands it out.</summary>
		public void Notify(string userID, JObject message, bool ignorable)
		{
			foreach (var s in Sessions.Values.Where(x => string.Equals(x.User.ID, userID, StringComparison.OrdinalIgnoreCase)))
				s.Messages.Add(new JObject { ["message"] = message.ToString(Formatting.None), ["ignorable"] = ignorable });
		}

		static bool OlderThan(string version, string min)
		{
			return !Version.TryParse(version ?? "", out var v) || v < Version.Parse(min);
		}

		/// <summary>The account of the session, or the one whose "id" and "password" are in the request.</summary>
		Account Caller(Session s, JObject a)
		{
			var u = s?.User ?? FindAccount((string)a["id"]);
			if (u == null || s == null && u.Password != (string)a["password"])
				throw new LugException("Wrong ID or password");
			return u;
		}

		static bool ValidTOTP(string secret, string code)
		{
			return secret != null && code != null && new Totp(Base32Encoding.ToBytes(secret)).VerifyTotp(code.Trim(), out _, new VerificationWindow(1, 1));
		}

		[NoSession]
		JToken Cmd_Mount(Session none, JObject a)
		{
			if (OlderThan((string)a["client_version"], MinClientVersion))
				throw new LugException("Client version too old", -100);
			var u = Caller(none, a);
			if (u.TOTPRequired || u.TOTPSecret != null)
			{
				string second = (string)a["second"];
				if (second == null)   // minus the flags of SyleTia Common.cs: TOTPRequired 1, TOTPSetup 2
					throw new LugException("Two-factor authentication required", -((u.TOTPRequired ? 1 : 0) | (u.TOTPSecret != null ? 2 : 0)));
				bool passed = (bool?)a["paper"] == true ? paperQuestion.TryGetValue(u.ID, out var answer) && answer == second : ValidTOTP(u.TOTPSecret, second);
				paperQuestion.Remove(u.ID);
				if (!passed)
					throw new LugException("Wrong two-factor value");
			}
			if (Sessions.Values.Select(x => x.User).Append(u).Distinct().Count() > Licences)
				throw new LugException("Not enough user licenses", -101);
			var s = new Session { Token = Guid.NewGuid().ToString("N"), User = u, Drive = ((string)a["drive"] ?? "\0")[0], ClientVersion = (string)a["client_version"] };
			Sessions[s.Token] = s;
			return new JObject { ["session"] = s.Token, ["user_id"] = u.ID, ["user_name"] = u.Name, ["security_enforcement"] = (bool?)Configuration["security_enforcement"] ?? false };
		}

		JToken Cmd_Logout(Session s, JObject a)
		{
			return Sessions.Remove(s.Token);
		}

		JToken Cmd_CheckConnection(Session s, JObject a)
		{
			var messages = new JArray(s.Messages);
			s.Messages.Clear();
			return new JObject { ["connectable"] = true, ["messages"] = messages };
		}

		[NoSession]
		JToken Cmd_IsValidClientVersion(Session s, JObject a)
		{
			return !OlderThan((string)a["client_version"], MinClientVersion);
		}

		JToken Cmd_GetLoginInfo(Session s, JObject a)
		{
			return new JObject { ["user_id"] = s.User.ID, ["user_name"] = s.User.Name, ["access_level"] = s.User.AccessLevel };
		}

		JToken Cmd_GetSessionInfo(Session s, JObject a)
		{
			return new JObject
			{
				["user_id"] = s.User.ID, ["user_name"] = s.User.Name, ["access_level"] = s.User.AccessLevel, ["admin"] = s.User.Admin, ["registered"] = s.Registered,
				["access_secure_document_with_password"] = (bool?)Configuration["access_secure_document_with_password"] ?? false,
			};
		}

		JToken Cmd_RegisterSession(Session s, JObject a)
		{
			return s.Registered = true;
		}

		JToken Cmd_UnregisterSession(Session s, JObject a)
		{
			s.Registered = false;
			return true;
		}

		JToken Cmd_ChangePassword(Session s, JObject a)
		{
			if (s.User.Password != (string)a["current"])
				throw new LugException("Wrong password");
			if (string.IsNullOrEmpty((string)a["new"]))
				throw new LugException("Empty password");
			s.User.Password = (string)a["new"];
			SaveAccounts();
			return true;
		}

		[NoSession]
		JToken Cmd_GetTOTPSecretKey(Session s, JObject a)
		{
			var u = Caller(s, a);
			string secret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
			pendingTOTP[u.ID] = secret;
			string label = Uri.EscapeDataString("Lug:" + ((string)a["account"] ?? u.ID));
			return new JObject { ["secret"] = secret, ["uri"] = "otpauth://totp/" + label + "?secret=" + secret + "&issuer=Lug" };
		}

		[NoSession]
		JToken Cmd_RegisterTOTP(Session s, JObject a)
		{
			var u = Caller(s, a);
			string key = (string)a["key"];
			if (!pendingTOTP.TryGetValue(u.ID, out var secret) || secret != key || !ValidTOTP(key, (string)a["value"]))
				throw new LugException("Wrong TOTP value");
			pendingTOTP.Remove(u.ID);
			u.TOTPSecret = key;
			SaveAccounts();
			return true;
		}

		JToken Cmd_ReleaseTOTP(Session s, JObject a)
		{
			if (s.User.TOTPSecret == null)
				throw new LugException("No TOTP registered");
			s.User.TOTPSecret = null;
			SaveAccounts();
			return true;
		}

		/// <summary>Picks three positions of the user's paper password; the answer is the characters there.</summary>
		[NoSession]
		JToken Cmd_RequestPaperPasswordAuth(Session s, JObject a)
		{
			var u = Caller(s, a);
			if (string.IsNullOrEmpty(u.PaperPassword))
				throw new LugException("No paper password issued");
			var pos = Enumerable.Range(0, 3).Select(i => random.Next(u.PaperPassword.Length)).ToArray();
			paperQuestion[u.ID] = new string(pos.Select(i => u.PaperPassword[i]).ToArray());
			return string.Join(", ", pos.Select(i => (i + 1).ToString()));
		}

		[NoSession]
		JToken Cmd_GetServerConfiguration(Session s, JObject a)
		{
			var c = new JObject { ["multi-domain"] = false, ["security_enforcement"] = false, ["webclient_support"] = false };
			c.Merge(Configuration);
			return c;
		}

		[NoSession]
		JToken Cmd_CheckConnectable(Session s, JObject a)
		{
			return true;
		}

		JToken Cmd_GetVolumeSize(Session s, JObject a)
		{
			var d = new DriveInfo(Root);
			return new JObject { ["size"] = d.TotalSize, ["free"] = d.AvailableFreeSpace };
		}

		/// <summary>For the bridge's drive stand-in: the files and folders under path with contents (the file itself when
		/// path is a file), or null when path does not exist.</summary>
		JToken Cmd_SyncDrive(Session s, JObject a)
		{
			string local = Local((string)a["path"]);
			FileSystemInfo[] entries = Directory.Exists(local) ? new DirectoryInfo(local).GetFileSystemInfos("*", SearchOption.AllDirectories) : File.Exists(local) ? new FileSystemInfo[] { new FileInfo(local) } : null;
			return entries == null ? null : new JArray(entries.Select(e => new JObject
			{
				["path"] = ServerPath(e.FullName), ["folder"] = e is DirectoryInfo, ["modified"] = e.LastWriteTimeUtc,
				["data"] = e is FileInfo ? Convert.ToBase64String(File.ReadAllBytes(e.FullName)) : null,
			}));
		}

		/// <summary>The update image (DataDir\Setup.exe) is offered when the server's UpdateVersion is newer than the client.</summary>
		[NoSession]
		JToken Cmd_IsUpdatable(Session s, JObject a)
		{
			return File.Exists(UpdateImage) && UpdateVersion != null && OlderThan(s?.ClientVersion ?? (string)a["client_version"], UpdateVersion);
		}

		[NoSession]
		JToken Cmd_DownloadUpdateImage(Session s, JObject a)
		{
			if (!(bool)Cmd_IsUpdatable(s, a))
				throw new LugException("No update");
			return Convert.ToBase64String(File.ReadAllBytes(UpdateImage));
		}

		[NoSession]
		JToken Cmd_UpdateUpdatedTime(Session s, JObject a)
		{
			Caller(s, a).UpdatedTime = DateTime.UtcNow;
			SaveAccounts();
			return true;
		}

		/// <summary>Result {code, seq}: 0 registered, 1 already registered (seq of it), 2 wrong admin, 3 invalid parameter.</summary>
		[NoSession]
		JToken Cmd_RegisterSecureProgram(Session s, JObject a)
		{
			var programs = File.Exists(SecureProgramsFile) ? JArray.Parse(File.ReadAllText(SecureProgramsFile)) : new JArray();
			var admin = FindAccount((string)a["admin_id"]);
			int code;
			JToken program = a["seq"] != null ? programs.FirstOrDefault(x => (long)x["seq"] == (long)a["seq"]) : programs.FirstOrDefault(x => string.Equals((string)x["image_name"], (string)a["image_name"], StringComparison.OrdinalIgnoreCase));
			if (admin == null || !admin.Admin || admin.Password != (string)a["admin_password"])
				code = 2;
			else if (string.IsNullOrEmpty((string)a["hash"]) || (a["seq"] == null ? string.IsNullOrEmpty((string)a["name"]) : program == null))
				code = 3;
			else if (program != null && (a["seq"] == null || ((JArray)program["hashes"]).Any(x => (string)x["hash"] == (string)a["hash"])))
				code = 1;
			else
			{
				if (program == null)
				{
					program = new JObject { ["seq"] = programs.Select(x => (long)x["seq"]).DefaultIfEmpty(0).Max() + 1, ["name"] = a["name"], ["image_name"] = a["image_name"], ["hashes"] = new JArray() };
					programs.Add(program);
				}
				((JArray)program["hashes"]).Add(new JObject { ["hash"] = a["hash"], ["description"] = a["description"], ["registered_by"] = admin.ID });
				File.WriteAllText(SecureProgramsFile, programs.ToString());
				code = 0;
			}
			return new JObject { ["code"] = code, ["seq"] = program?["seq"] ?? 0 };
		}

		[NoSession]
		JToken Cmd_AddSecureProgramHash(Session s, JObject a)
		{
			return Cmd_RegisterSecureProgram(s, a);
		}

		void StartDiscovery()
		{
			try
			{
				discovery = new UdpClient(new IPEndPoint(IPAddress.Parse(address), Port));
			}
			catch (SocketException)
			{
				return;   // another server answers on this machine
			}
			discovery.BeginReceive(Discovered, null);
		}

		/// <summary>Answers a "LUG_DISCOVER" datagram with {"name","address","port"}.</summary>
		void Discovered(IAsyncResult ar)
		{
			try
			{
				IPEndPoint from = null;
				byte[] data = discovery.EndReceive(ar, ref from);
				if (Encoding.UTF8.GetString(data) == "LUG_DISCOVER")
				{
					byte[] reply = Encoding.UTF8.GetBytes(new JObject { ["name"] = Environment.MachineName, ["address"] = address, ["port"] = Port }.ToString(Formatting.None));
					discovery.Send(reply, reply.Length, from);
				}
				discovery.BeginReceive(Discovered, null);
			}
			catch (Exception) { }   // stopped
		}

		void StopDiscovery()
		{
			discovery?.Close();
		}
	}
}
