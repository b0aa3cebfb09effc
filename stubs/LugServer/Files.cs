// Stand-in for the Lug server's file services: locks with owner and time, tags, a file's action attributes, search by
// name and tag, and web links. Paths in the replies that the desktop program maps itself use '/' (see its callers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LugServer
{
	public class FileLock
	{
		public string Owner;
		public DateTime At;
	}

	public partial class Server
	{
		public readonly Dictionary<string, FileLock> Locks = new Dictionary<string, FileLock>(StringComparer.OrdinalIgnoreCase);   // server path -> lock
		readonly Dictionary<string, string> tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);       // server path -> tags
		readonly Dictionary<string, JObject> webLinks = new Dictionary<string, JObject>();                                  // id -> link

		/// <summary>Adds year, month, ... second (UTC) to o, each key after prefix.</summary>
		static JObject Stamp(JObject o, DateTime t, string prefix = "")
		{
			o[prefix + "year"] = t.Year;
			o[prefix + "month"] = t.Month;
			o[prefix + "day"] = t.Day;
			o[prefix + "hour"] = t.Hour;
			o[prefix + "minute"] = t.Minute;
			o[prefix + "second"] = t.Second;
			return o;
		}

		static bool Under(string basePath, string p)
		{
			return basePath == "\\" || string.Equals(p, basePath, StringComparison.OrdinalIgnoreCase) || p.StartsWith(basePath + "\\", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The canonical server path of an existing file (or folder when folder is set).</summary>
		string Existing(string serverPath, bool folder = false)
		{
			string p = Canonical(serverPath);
			if (!File.Exists(Local(p)) && !(folder && Directory.Exists(Local(p))))
				throw new LugException("No such file: " + serverPath);
			return p;
		}

		string UserName(string id)
		{
			return FindAccount(id)?.Name ?? id;
		}

		/// <summary>True when serverPath, or a file under it, is locked by a user other than the caller.</summary>
		internal bool IsLockedByOther(Session s, string serverPath)
		{
			string p = Canonical(serverPath);
			return Locks.Any(x => Under(p, x.Key) && !string.Equals(x.Value.Owner, s.User.ID, StringComparison.OrdinalIgnoreCase));
		}

		JObject LockState(string p)
		{
			Locks.TryGetValue(p, out var l);
			return new JObject { ["result"] = true, ["locked"] = l != null, ["lock_owner"] = l?.Owner ?? "", ["lock_owner_full_name"] = l == null ? "" : UserName(l.Owner) };
		}

		/// <summary>Locks the file for the caller: "locked" is false when another user holds the lock.</summary>
		JToken Cmd_Lock(Session s, JObject a)
		{
			string p = Existing((string)a["path"]);
			Require(s, p, "file", 2);
			if (!Locks.ContainsKey(p))
				Locks[p] = new FileLock { Owner = s.User.ID, At = DateTime.UtcNow };
			var r = LockState(p);
			r["locked"] = string.Equals(Locks[p].Owner, s.User.ID, StringComparison.OrdinalIgnoreCase);
			return r;
		}

		JToken Cmd_OpenWithLock(Session s, JObject a)
		{
			return Cmd_Lock(s, a);
		}

		JToken Cmd_OpenWithRentalLock(Session s, JObject a)
		{
			return Cmd_Lock(s, a);
		}

		JToken Cmd_IsLocked(Session s, JObject a)
		{
			return LockState(Existing((string)a["path"]));
		}

		/// <summary>Releases the caller's lock; a forced unlock also releases another user's lock held longer than 3 days.</summary>
		JToken Cmd_Unlock(Session s, JObject a)
		{
			string p = Canonical((string)a["path"]);
			if (!Locks.TryGetValue(p, out var l))
				throw new LugException("The file is not locked");
			if (!string.Equals(l.Owner, s.User.ID, StringComparison.OrdinalIgnoreCase) && !((bool)a["forced"] && (DateTime.UtcNow - l.At).TotalHours > 72))
				throw new LugException("The file is locked by another user");
			Locks.Remove(p);
			return true;
		}

		JToken Cmd_UnlockAllFiles(Session s, JObject a)
		{
			foreach (var p in Locks.Where(x => string.Equals(x.Value.Owner, s.User.ID, StringComparison.OrdinalIgnoreCase)).Select(x => x.Key).ToList())
				Locks.Remove(p);
			return true;
		}

		JToken Cmd_GetLockedFiles(Session s, JObject a)
		{
			string b = Canonical((string)a["path"] ?? "\\");
			var files = new JArray();
			foreach (var l in Locks.Where(x => Under(b, x.Key) && File.Exists(Local(x.Key))))
				files.Add(Stamp(new JObject { ["file_path"] = l.Key.Replace('\\', '/'), ["user_id"] = l.Value.Owner, ["user_name"] = UserName(l.Value.Owner), ["size"] = new FileInfo(Local(l.Key)).Length }, l.Value.At));
			return new JObject { ["result"] = true, ["files"] = files };
		}

		JToken Cmd_GetFileActionAttribute(Session s, JObject a)
		{
			string p = Existing((string)a["path"], true);
			var doc = SecureDocOf(p);
			var r = LockState(p);
			r.Remove("locked");
			r["is_secure_document"] = doc != null;
			r["secure_document_access_type"] = doc == null ? -1 : AccessType(s, doc);
			r["is_secure_document_access_mode"] = OpenAccess(s, doc) != null;
			r["can_share"] = CanShare(s, p);
			r["can_stop_share"] = CanStopShare(s, p);
			var d = Deleted(p);
			r["can_recover"] = d != null;
			r["can_purge"] = d != null && Permission(s, d.Path, "trash") >= 1;
			r["has_revisions"] = revisions.TryGetValue(p, out var rs) && rs.List.Count > 0;
			return r;
		}

		JToken Cmd_GetTags(Session s, JObject a)
		{
			tags.TryGetValue(Existing((string)a["path"], true), out var t);
			return t ?? "";
		}

		JToken Cmd_SetTags(Session s, JObject a)
		{
			string p = Existing((string)a["path"], true);
			Require(s, p, "file", 2);
			tags[p] = (string)a["tags"] ?? "";
			return true;
		}

		static string[] Words(string text)
		{
			return (text ?? "").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Files (and folders unless exclude_folder_name) under base_path whose name, or tags when tag_only, matches the
		/// words of text ("prefix", "suffix" of the name without extension, or "like"); every word when and_searching,
		/// else any. Names holding a word of exclude are left out; exts limits the extensions.
		/// </summary>
		JToken Cmd_SearchFile(Session s, JObject a)
		{
			string option = (string)a["find_option"];
			string[] words = Words((string)a["text"]), exclude = Words((string)a["exclude"]);
			string[] exts = Words((string)a["exts"]).Select(x => x.TrimStart('*', '.').ToLowerInvariant()).ToArray();
			bool tagOnly = (bool)a["tag_only"], and = (bool)a["and_searching"];
			string b = Canonical((string)a["base_path"] ?? "\\");
			Require(s, b, "folder", 1);
			var found = new JArray();
			foreach (var f in new DirectoryInfo(Local(b)).EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
			{
				string p = ServerPath(f.FullName), name = f.Name;
				bool folder = f is DirectoryInfo;
				if (folder && ((bool)a["exclude_folder_name"] || exts.Length > 0) || exts.Length > 0 && !exts.Contains(f.Extension.TrimStart('.').ToLowerInvariant()))
					continue;
				if (exclude.Any(x => name.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0) || Permission(s, p, "folder") < 1)
					continue;
				tags.TryGetValue(p, out var t);
				string[] targets = tagOnly ? Words(t) : new[] { name };
				Func<string, bool> match = w => targets.Any(x => option == "suffix" ? (folder ? x : Path.GetFileNameWithoutExtension(x)).EndsWith(w, StringComparison.OrdinalIgnoreCase)
					: option == "like" ? x.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0 : x.StartsWith(w, StringComparison.OrdinalIgnoreCase));
				if (words.Length == 0 || !(and ? words.All(match) : words.Any(match)))
					continue;
				string parent = p.Substring(0, p.LastIndexOf('\\')).Replace('\\', '/');
				found.Add(Stamp(new JObject { ["name"] = name, ["path"] = parent, ["size"] = folder ? 0 : ((FileInfo)f).Length }, f.LastWriteTimeUtc));
			}
			return found;
		}

		/// <summary>Prepares a web link for the files (kept until confirmed or cancelled): its id, link and expiry (7 days); result false when a file is missing or not readable.</summary>
		JToken Cmd_CreateWebLinkPrepare(Session s, JObject a)
		{
			var requested = (JArray)a["files"] ?? new JArray();
			var files = new JArray(requested.Select(f => Canonical((string)f["path"])).Where(p => Exists(p) && Permission(s, p, "file") >= 1));
			string id = Guid.NewGuid().ToString("N");
			var expire = DateTime.UtcNow.Date.AddDays(7);
			webLinks[id] = new JObject { ["user_id"] = s.User.ID, ["files"] = files, ["confirmed"] = false };
			return Stamp(new JObject { ["result"] = files.Count > 0 && files.Count == requested.Count, ["id"] = id, ["link"] = "http://" + address + ":" + Port + "/link/" + id }, expire, "expire_");
		}

		/// <summary>Confirms a prepared link with its password, download limit and expiry, or drops it when confirm is false.</summary>
		JToken Cmd_CreateWebLink(Session s, JObject a)
		{
			string id = (string)a["id"] ?? "";
			if (!webLinks.TryGetValue(id, out var link) || (string)link["user_id"] != s.User.ID)
				return new JObject { ["result"] = false };
			if (!(bool)a["confirm"])
				webLinks.Remove(id);
			else
			{
				link["password"] = (string)a["password"] ?? "";
				link["download_limits"] = (int?)a["download_limits"] ?? 0;
				link["expire"] = new DateTime((int)a["expire_year"], (int)a["expire_month"], (int)a["expire_day"], 0, 0, 0, DateTimeKind.Utc);
				link["confirmed"] = true;
			}
			return new JObject { ["result"] = true };
		}
	}
}
