// Stand-in for the Lug server's shared folders: a folder shared by a user gets a unique share name and per-user
// folder/file/share/trash permissions (the values of SyleTia Common.cs Permission*), enforced through Permission().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LugServer
{
	public class SharedFolder
	{
		public string Owner, Name;
		public Dictionary<string, int[]> Users = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);   // user ID -> folder, file, share, trash
	}

	public partial class Server
	{
		static readonly string[] permissionKinds = { "folder", "file", "share", "trash" };
		readonly Dictionary<string, SharedFolder> sharedFolders = new Dictionary<string, SharedFolder>(StringComparer.OrdinalIgnoreCase);   // server path -> share

		string Canonical(string serverPath)
		{
			return ServerPath(Local(serverPath));
		}

		/// <summary>The shared folder that holds serverPath (itself or its nearest shared ancestor), or null.</summary>
		internal string SharedRoot(string serverPath)
		{
			for (string p = Canonical(serverPath); ; p = p.Substring(0, Math.Max(1, p.LastIndexOf('\\'))))
			{
				if (sharedFolders.ContainsKey(p))
					return p;
				if (p == "\\")
					return null;
			}
		}

		/// <summary>
		/// The caller's permission of a kind ("folder", "file", "share", "trash") on serverPath: 0 none; folder and file
		/// 1 read, 2 write; share 1 may set the folder's permissions and stop sharing; trash 1 may purge. Outside shared
		/// folders, and for a shared folder's owner and for admins, every permission is full (2, 2, 1, 1).
		/// </summary>
		internal int Permission(Session s, string serverPath, string kind)
		{
			int i = Array.IndexOf(permissionKinds, kind);
			string root = SharedRoot(serverPath);
			if (root == null || s.User.Admin || string.Equals(sharedFolders[root].Owner, s.User.ID, StringComparison.OrdinalIgnoreCase))
				return i < 2 ? 2 : 1;
			return sharedFolders[root].Users.TryGetValue(s.User.ID, out var p) ? p[i] : 0;
		}

		/// <summary>Throws LugException "No permission" unless Permission(s, serverPath, kind) >= level.</summary>
		internal void Require(Session s, string serverPath, string kind, int level)
		{
			if (Permission(s, serverPath, kind) < level)
				throw new LugException("No permission");
		}

		/// <summary>An existing folder, not the root, outside every shared folder, may be shared.</summary>
		internal bool CanShare(Session s, string serverPath)
		{
			return Canonical(serverPath) != "\\" && Directory.Exists(Local(serverPath)) && SharedRoot(serverPath) == null;
		}

		internal bool CanStopShare(Session s, string serverPath)
		{
			return sharedFolders.ContainsKey(Canonical(serverPath)) && Permission(s, serverPath, "share") >= 1;
		}

		/// <summary>The shared folder at serverPath for a caller with share permission; shares the folder first when create is set.</summary>
		SharedFolder Share(Session s, string serverPath, bool create)
		{
			string p = Canonical(serverPath);
			if (sharedFolders.TryGetValue(p, out var f))
			{
				Require(s, p, "share", 1);
				return f;
			}
			if (!create)
				throw new LugException("Not a shared folder");
			if (!CanShare(s, p))
				throw new LugException("The folder can't be shared");
			string name = Name(p);
			for (int i = 2; sharedFolders.Values.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); i++)
				name = Name(p) + " (" + i + ")";
			return sharedFolders[p] = new SharedFolder { Owner = s.User.ID, Name = name };
		}

		JToken Cmd_GetUsers(Session s, JObject a)
		{
			return new JObject { ["users"] = new JArray(Accounts.Select(x => new JObject { ["user_id"] = x.ID, ["name"] = x.Name })) };
		}

		JObject PermissionEntry(int[] p)
		{
			var o = new JObject();
			for (int i = 0; i < 4; i++)
				o[permissionKinds[i] + "_permission"] = p[i];
			return o;
		}

		JToken Cmd_PermissionListByFolder(Session s, JObject a)
		{
			var users = new JArray();
			if (sharedFolders.TryGetValue(Canonical((string)a["path"]), out var f))
				foreach (var u in f.Users)
				{
					var o = PermissionEntry(u.Value);
					o.AddFirst(new JProperty("user_name", FindAccount(u.Key)?.Name ?? u.Key));
					o.AddFirst(new JProperty("user_id", u.Key));
					users.Add(o);
				}
			return new JObject { ["users"] = users };
		}

		JToken Cmd_PermissionListByUser(Session s, JObject a)
		{
			string id = (string)a["user_id"];
			var folders = new JArray();
			foreach (var f in sharedFolders.Where(x => x.Value.Users.ContainsKey(id)))
			{
				var o = PermissionEntry(f.Value.Users[id]);
				o.AddFirst(new JProperty("name", f.Value.Name));
				o.AddFirst(new JProperty("path", f.Key));
				folders.Add(o);
			}
			return new JObject { ["user_id"] = id, ["folders"] = folders };
		}

		JToken Cmd_ApplyFolderPermission(Session s, JObject a)
		{
			var users = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
			foreach (var u in (JArray)a["users"] ?? new JArray())
			{
				string id = (string)u["user_id"];
				if (FindAccount(id) == null)
					throw new LugException("Unknown user: " + id);
				users[id] = permissionKinds.Select(k => (int)u[k + "_permission"]).ToArray();
			}
			Share(s, (string)a["path"], true).Users = users;
			return null;
		}

		JToken Cmd_GetSharedFolderName(Session s, JObject a)
		{
			if (!sharedFolders.TryGetValue(Canonical((string)a["path"]), out var f))
				throw new LugException("Not a shared folder");
			return f.Name;
		}

		JToken Cmd_SetSharedFolderName(Session s, JObject a)
		{
			string name = (string)a["name"];
			if (string.IsNullOrEmpty(name))
				throw new LugException("Input the folder name");
			sharedFolders.TryGetValue(Canonical((string)a["path"]), out var f);
			if (sharedFolders.Values.Any(x => x != f && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
				throw new LugException("The folder name exists already");
			Share(s, (string)a["path"], true).Name = name;
			return null;
		}

		JToken Cmd_CreateSharedFolder(Session s, JObject a)
		{
			if (sharedFolders.ContainsKey(Canonical((string)a["path"])))
				throw new LugException("The folder is shared already");
			Share(s, (string)a["path"], true);
			return true;
		}

		JToken Cmd_RemoveSharedFolder(Session s, JObject a)
		{
			Share(s, (string)a["path"], false);
			sharedFolders.Remove(Canonical((string)a["path"]));
			return null;
		}
	}
}
