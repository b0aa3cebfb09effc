// Stand-in for the FilingBox push client library (FilingPushClient.PushClient): a TCP client of the push server.
// One JSON object per line each way. Connect sends {"domain","user_id","login_param"}; the server's first line
// {"passed":bool,"token":"..."} goes to OnAuthResult, every later line to OnReceive. A connection that drops
// without Disconnect calls OnDisconnected; Reconnect connects again with the same arguments.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FilingPushClient
{
	public class PushClient
	{
		string address, domain, userId, loginParam;
		int port;
		TcpClient client;

		public bool Connect(string serverAddress, int port, string domain, string userId, string loginParam)
		{
			address = serverAddress;
			this.port = port;
			this.domain = domain;
			this.userId = userId;
			this.loginParam = loginParam;
			return Reconnect();
		}

		public bool Reconnect()
		{
			try
			{
				var c = new TcpClient(address, port);
				var reader = new StreamReader(c.GetStream(), new UTF8Encoding(false));
				var login = new JObject { ["domain"] = domain, ["user_id"] = userId, ["login_param"] = loginParam };
				byte[] line = new UTF8Encoding(false).GetBytes(login.ToString(Formatting.None) + "\n");
				c.GetStream().Write(line, 0, line.Length);
				JObject auth = JObject.Parse(reader.ReadLine());
				bool passed = (bool)auth["passed"];
				OnAuthResult(passed, (string)auth["token"]);
				if (!passed)
				{
					c.Close();
					return false;
				}
				client = c;
				new Thread(() => Receive(c, reader)) { IsBackground = true }.Start();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void Disconnect()
		{
			TcpClient c = client;
			client = null;
			if (c != null)
				c.Close();
		}

		void Receive(TcpClient c, StreamReader reader)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
					OnReceive(line);
			}
			catch (Exception)
			{
			}
			// Dropped by the server or the network, not closed by Disconnect.
			if (client == c)
			{
				client = null;
				c.Close();
				OnDisconnected();
			}
		}

		public virtual void OnAuthResult(bool passed, string token)
		{
		}

		public virtual void OnReceive(string message)
		{
		}

		public virtual void OnDisconnected()
		{
		}
	}
}
