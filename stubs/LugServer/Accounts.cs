// Stand-in for the Lug server: its accounts and settings, kept in accounts.json beside the files folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LugServer
{
	public partial class Server
	{
		public string MinClientVersion = "0.0.0.0";    // clients older than this are refused (-100)
		public int Licences = 10;                        // at most this many users signed in at once (-101)
		public JObject Configuration = new JObject();  // answered by GetServerConfiguration
		public string UpdateVersion;                     // version of the update image DataDir\Setup.exe

		void LoadAccounts()
		{
			if (!File.Exists(AccountsFile))
				return;
			var o = JObject.Parse(File.ReadAllText(AccountsFile));
			MinClientVersion = (string)o["MinClientVersion"] ?? MinClientVersion;
			Licences = (int?)o["Licences"] ?? Licences;
			Configuration = (JObject)o["Configuration"] ?? Configuration;
			UpdateVersion = (string)o["UpdateVersion"];
			Accounts = o["Accounts"]?.ToObject<List<Account>>() ?? new List<Account>();
		}

		public void SaveAccounts()
		{
			var o = new JObject
			{
				["MinClientVersion"] = MinClientVersion,
				["Licences"] = Licences,
				["Configuration"] = Configuration,
				["UpdateVersion"] = UpdateVersion,
				["Accounts"] = JArray.FromObject(Accounts, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })),
			};
			File.WriteAllText(AccountsFile, o.ToString(Formatting.Indented));
		}
	}
}
