// Stand-in for the Lug server: listens on an address and port, keeps the drive's files under a root folder and its
// accounts in accounts.json beside it, and answers the bridge's requests (one JSON object per line each way).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LugServer
{
	public class LugException : Exception
	{
		public int Code;
		public LugException(string message, int code = 0) : base(message) { Code = code; }
	}

	/// <summary>Marks a Cmd_ handler that runs without a signed-in session (its Session argument may be null).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class NoSessionAttribute : Attribute
	{
	}

	public class Session
	{
		public string Token;
		public Account User;
		public char Drive;
		public string ClientVersion;
		public bool Registered;                              // RegisterSession / UnregisterSession
		public List<JObject> Messages = new List<JObject>(); // notices handed out by CheckConnection
	}

	public class Account
	{
		public string ID, Name, Password;
		public bool Admin;
		public string TOTPSecret;       // base32 secret once TOTP is registered, else null
		public bool TOTPRequired;       // the user must sign in with a TOTP code (registers one first if none)
		public string PaperPassword;    // the user's paper password (a string of characters); null when not issued
		public int AccessLevel = 10000; // secure document access level; 10000 = none
		public DateTime? UpdatedTime;   // when the user last took the update image
	}

	public partial class Server
	{
		public string Root;
		public string DataDir;
		public string AccountsFile;
		public readonly object Sync = new object();
		public List<Account> Accounts = new List<Account>();
		public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
		public int Port { get; private set; }

		readonly string address;
		TcpListener listener;
		static readonly Dictionary<string, MethodInfo> handlers = typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			.Where(m => m.Name.StartsWith("Cmd_")).ToDictionary(m => m.Name.Substring(4));

		public Server(string address, int port, string root)
		{
			this.address = address;
			Port = port;
			Root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
			DataDir = Root + ".data";
			AccountsFile = Path.Combine(Path.GetDirectoryName(Root), "accounts.json");
			Directory.CreateDirectory(Root);
			Directory.CreateDirectory(DataDir);
			LoadAccounts();
		}

		public void Start()
		{
			listener = new TcpListener(IPAddress.Parse(address), Port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						var c = listener.AcceptTcpClient();
						new Thread(() => Serve(c)) { IsBackground = true }.Start();
					}
				}
				catch (Exception) { }   // listener stopped
			}) { IsBackground = true }.Start();
			StartDiscovery();
		}

		public void Stop()
		{
			listener?.Stop();
			StopDiscovery();
		}

		void Serve(TcpClient c)
		{
			try
			{
				using (c)
				{
					var stream = c.GetStream();
					var reader = new StreamReader(stream, new UTF8Encoding(false));
					string line = reader.ReadLine();
					if (line == null)
						return;
					var reply = Handle(line);
					var bytes = new UTF8Encoding(false).GetBytes(reply.ToString(Formatting.None) + "\n");
					stream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (Exception) { }
		}

		/// <summary>Runs one request line and returns the reply object.</summary>
		public JObject Handle(string line)
		{
			try
			{
				var a = JObject.Parse(line);
				string cmd = (string)a["cmd"];
				if (cmd == null || !handlers.TryGetValue(cmd, out var m))
					throw new LugException("Unknown command: " + cmd);
				lock (Sync)
				{
					Session s = null;
					string token = (string)a["session"];
					if (token != null)
						Sessions.TryGetValue(token, out s);
					if (s == null && m.GetCustomAttribute<NoSessionAttribute>() == null)
						throw new LugException("Not signed in");
					JToken result;
					try
					{
						result = (JToken)m.Invoke(this, new object[] { s, a });
					}
					catch (TargetInvocationException e)
					{
						throw e.InnerException;
					}
					return new JObject { ["ok"] = true, ["result"] = result ?? JValue.CreateNull() };
				}
			}
			catch (LugException e)
			{
				var r = new JObject { ["ok"] = false, ["error"] = e.Message };
				if (e.Code != 0)
					r["code"] = e.Code;
				return r;
			}
			catch (Exception e)
			{
				return new JObject { ["ok"] = false, ["error"] = e.Message };
			}
		}

		/// <summary>"\dir\f" -> full local path under Root.</summary>
		public string Local(string serverPath)
		{
			if (serverPath == null || serverPath.Split('\\', '/').Contains(".."))
				throw new LugException("Invalid path: " + serverPath);
			string p = Path.GetFullPath(Path.Combine(Root, serverPath.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar)));
			if (p != Root && !p.StartsWith(Root + Path.DirectorySeparatorChar))
				throw new LugException("Invalid path: " + serverPath);
			return p.TrimEnd(Path.DirectorySeparatorChar);
		}

		/// <summary>Full local path under Root -> "\dir\f".</summary>
		public string ServerPath(string localPath)
		{
			string p = Path.GetFullPath(localPath).TrimEnd(Path.DirectorySeparatorChar);
			return "\\" + p.Substring(Math.Min(p.Length, Root.Length)).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
		}

		/// <summary>"\dir\f" -> "f".</summary>
		static string Name(string serverPath)
		{
			return serverPath.Substring(serverPath.LastIndexOf('\\') + 1);
		}

		/// <summary>A file or a folder is at serverPath.</summary>
		bool Exists(string serverPath)
		{
			return File.Exists(Local(serverPath)) || Directory.Exists(Local(serverPath));
		}

		public Account FindAccount(string id)
		{
			return Accounts.FirstOrDefault(x => string.Equals(x.ID, id, StringComparison.OrdinalIgnoreCase));
		}
	}
}
