// Stand-in for the Lug server's secure documents: a file registered with a level, a type and allowed users; only its
// registering user and the allowed users may access (edit) it; each access (access mode) is kept in its history.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LugServer
{
	public class SecureDoc
	{
		public int Level, DocType;
		public string Owner;
		public DateTime At;
		public List<string> Users = new List<string>();
		public List<DocAccess> History = new List<DocAccess>();
	}

	public class DocAccess
	{
		public string User, Path;
		public DateTime Start;
		public DateTime? End;
	}

	public partial class Server
	{
		public const int AccessNone = -1, AccessReadOnly = 1, AccessEditable = 2;   // LugExt Common.cs SECUREDOCUMENTACCESSTYPE_*
		readonly Dictionary<string, SecureDoc> secureDocs = new Dictionary<string, SecureDoc>(StringComparer.OrdinalIgnoreCase);   // server path -> doc

		/// <summary>The secure document at a path (a revision copy counts as its file), or null.</summary>
		SecureDoc SecureDocOf(string p)
		{
			revisionCopies.TryGetValue(p, out var file);
			secureDocs.TryGetValue(file ?? p, out var doc);
			return doc;
		}

		/// <summary>The caller's access to the document that has not finished, or null (also when doc is null).</summary>
		DocAccess OpenAccess(Session s, SecureDoc doc)
		{
			return doc?.History.FirstOrDefault(x => x.End == null && x.User == s.User.ID);
		}

		internal bool IsSecureDoc(string serverPath)
		{
			return SecureDocOf(Canonical(serverPath)) != null;
		}

		/// <summary>True when serverPath is, or a folder holding, a secure document.</summary>
		internal bool ContainsSecureDoc(string serverPath)
		{
			string p = Canonical(serverPath);
			return secureDocs.Keys.Any(x => Under(p, x));
		}

		/// <summary>
		/// The registering user and the allowed users may edit the document; nobody else may access it.
		/// </summary>
		int AccessType(Session s, SecureDoc doc)
		{
			if (doc.Owner == s.User.ID || doc.Users.Contains(s.User.ID, StringComparer.OrdinalIgnoreCase))
				return AccessEditable;
			return AccessNone;
		}

		/// <summary>The secure document at path that the caller may access; throws otherwise.</summary>
		SecureDoc AccessibleDoc(Session s, string path, out string p)
		{
			p = Existing(path);
			var doc = SecureDocOf(p);
			if (doc == null)
				throw new LugException("Not a secure document");
			if (AccessType(s, doc) == AccessNone)
				throw new LugException("You have no permission to access this secure document");
			return doc;
		}

		List<string> DocUsers(JObject a)
		{
			var users = ((JArray)JObject.Parse((string)a["extra"] ?? "{}")["users"] ?? new JArray()).Select(x => (string)x).ToList();
			var unknown = users.FirstOrDefault(x => FindAccount(x) == null);
			if (unknown != null)
				throw new LugException("Unknown user: " + unknown);
			return users;
		}

		JToken Cmd_SetSecureDoc(Session s, JObject a)
		{
			string p = Existing((string)a["path"]);
			Require(s, p, "file", 2);
			if (secureDocs.ContainsKey(p))
				throw new LugException("The file is a secure document already");
			secureDocs[p] = new SecureDoc { Level = (int)a["level"], DocType = (int?)JObject.Parse((string)a["extra"] ?? "{}")["doc_type"] ?? 1, Owner = s.User.ID, At = DateTime.UtcNow, Users = DocUsers(a) };
			return true;
		}

		/// <summary>Users who may edit the document may update it; only the registering user may weaken (raise) its level.</summary>
		JToken Cmd_UpdateSecureDoc(Session s, JObject a)
		{
			var doc = AccessibleDoc(s, (string)a["path"], out _);
			if (AccessType(s, doc) != AccessEditable)
				throw new LugException("You have no permission to access this secure document");
			if (doc.Owner != s.User.ID && (int)a["level"] > doc.Level)
				throw new LugException("You can't downgrade its security level");
			doc.Users = DocUsers(a);
			doc.Level = (int)a["level"];
			return true;
		}

		JToken Cmd_ReleaseSecureDoc(Session s, JObject a)
		{
			AccessibleDoc(s, (string)a["path"], out string p);
			if (secureDocs[p].Owner != s.User.ID)
				throw new LugException("Only the registering user can release the secure document");
			secureDocs.Remove(p);
			return true;
		}

		JToken Cmd_GetSecureDocInfo(Session s, JObject a)
		{
			var doc = AccessibleDoc(s, (string)a["path"], out _);
			var users = new JArray(doc.Users.Select(x => new JObject { ["user_id"] = x, ["user_name"] = UserName(x) }));
			return Stamp(new JObject { ["secure_level"] = doc.Level, ["doc_type"] = doc.DocType, ["reg_user_id"] = doc.Owner, ["reg_user_name"] = UserName(doc.Owner), ["users"] = users }, doc.At, "reg_");
		}

		/// <summary>Every access: who, from when, for how long (until now while it lasts), and the path (without the leading '\').</summary>
		JToken Cmd_GetSecureDocAccessHistory(Session s, JObject a)
		{
			var history = new JArray();
			foreach (var h in AccessibleDoc(s, (string)a["path"], out _).History)
			{
				var d = (h.End ?? DateTime.UtcNow) - h.Start;
				history.Add(Stamp(new JObject { ["user_id"] = h.User, ["user_name"] = UserName(h.User), ["days"] = d.Days, ["hours"] = d.Hours, ["minutes"] = d.Minutes, ["seconds"] = d.Seconds, ["path"] = h.Path.Substring(1) }, h.Start, "start_"));
			}
			return new JObject { ["history"] = history };
		}

		JToken Cmd_OpenWithAccessMode(Session s, JObject a)
		{
			AccessibleDoc(s, (string)a["path"], out _);
			return true;
		}

		JToken Cmd_AbortOpenWithAccessMode(Session s, JObject a)
		{
			return true;
		}

		/// <summary>Starts the caller's access to the document; a password, given or required by the configuration, must be the caller's.</summary>
		JToken Cmd_StartSecureDocAccessMode(Session s, JObject a)
		{
			var doc = AccessibleDoc(s, (string)a["path"], out string p);
			if ((!string.IsNullOrEmpty((string)a["password"]) || ((bool?)Configuration["access_secure_document_with_password"] ?? false)) && (string)a["password"] != s.User.Password)
				throw new LugException("Wrong password");
			if ((int)a["access_type"] > AccessType(s, doc))
				throw new LugException("You have no permission to access this secure document");
			if (OpenAccess(s, doc) != null)
				throw new LugException("The secure document is in access mode already");
			doc.History.Add(new DocAccess { User = s.User.ID, Path = p, Start = DateTime.UtcNow });
			return true;
		}

		JToken Cmd_FinishSecureDocAccessMode(Session s, JObject a)
		{
			var h = OpenAccess(s, SecureDocOf(Canonical((string)a["path"])));
			if (h == null)
				throw new LugException("The secure document is not in access mode");
			h.End = DateTime.UtcNow;
			return true;
		}
	}
}
