// Stand-in for the Lug server's direct operations (LugClientNetWrapper.DirectOperation): copy, move, delete (into the
// trash) and compress (zip) of items of one folder, run in the background on the server; CheckDirectOperationRunning
// reports the session's last operation. Codes: LugExt Common.cs DIRECTOPERATION_*.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace LugServer
{
	public partial class Server
	{
		readonly Dictionary<string, JObject> directOperations = new Dictionary<string, JObject>();   // session token -> progress

		static JObject DirectResult(int code, string errFile)
		{
			return new JObject { ["result_code"] = code, ["err_file"] = errFile };
		}

		/// <summary>The trash and the revision copies are the drive's system folders.</summary>
		bool IsSystem(string serverPath)
		{
			string p = Canonical(serverPath);
			return Under("\\.trash", p) || Under("\\.revisions", p);
		}

		static string Child(string folder, string name)
		{
			return folder.TrimEnd('\\') + "\\" + name;
		}

		/// <summary>Checks the request, then starts it in the background and answers 0; else the code that stops it.</summary>
		JToken Cmd_DirectOperation(Session s, JObject a)
		{
			string action = (string)a["action"], source = Canonical((string)a["source_path"]);
			bool copy = action == "copy", move = action == "move", compress = action == "compress";
			string dest = copy || move ? Canonical((string)a["dest_path"]) : source;
			var items = a["files"].Select(f => Child(source, (string)f["name"])).ToList();
			if (directOperations.TryGetValue(s.Token, out var last) && (int)last["finish_code"] == 1)
				return DirectResult(6, null);
			if (IsSystem(source))
				return DirectResult(7, source);
			if (Permission(s, source, copy || compress ? "file" : "folder") < (copy || compress ? 1 : 2))
				return DirectResult(9, source);
			if ((copy || move || compress) && Permission(s, dest, "folder") < 2)
				return DirectResult(10, dest);
			foreach (string p in items)
			{
				if (!Exists(p))
					return DirectResult(5, p);
				if (IsSystem(p))
					return DirectResult(8, p);
				if (ContainsSecureDoc(p))
					return DirectResult(IsSecureDoc(p) ? 12 : 11, p);
				if (!copy && !compress && IsLockedByOther(s, p))
					return DirectResult(2, p);
			}
			foreach (string p in copy || move ? items.Select(p => Child(dest, Name(p))) : new string[0])
			{
				if (Exists(p) && !(bool)a["overwrite"])
					return DirectResult(4, p);
				if (IsLockedByOther(s, p))
					return DirectResult(3, p);
			}
			string zip = null;
			if (compress)
			{
				string name = Path.GetFileNameWithoutExtension(Name(items[0]));
				zip = Child(source, name + ".zip");
				for (int n = 2; Exists(zip); n++)
					zip = Child(source, name + " (" + n + ").zip");
			}
			var progress = directOperations[s.Token] = new JObject { ["result"] = true, ["finish_code"] = 1, ["err_file"] = null };
			new Thread(() => RunDirectOperation(s, action, dest, items, zip, progress)) { IsBackground = true }.Start();
			return DirectResult(0, null);
		}

		/// <summary>
		/// Does the operation item by item, taking Sync for each; the first failure ends it with code 5. Compress copies
		/// the items into a folder under DataDir and zips that folder.
		/// </summary>
		void RunDirectOperation(Session s, string action, string dest, List<string> items, string zip, JObject progress)
		{
			string current = null, stage = Path.Combine(DataDir, "compress-" + s.Token);
			try
			{
				if (Directory.Exists(stage))
					Directory.Delete(stage, true);
				foreach (string p in items)
				{
					lock (Sync)
					{
						current = p;
						string name = Name(p), from = Local(p), to = zip == null ? Local(Child(dest, name)) : Path.Combine(stage, name);
						if (action == "delete")
							MoveToTrash(s, p);
						else if (from != to)
						{
							if (Directory.Exists(to))
								Directory.Delete(to, true);
							else if (File.Exists(to))
								File.Delete(to);
							if (action == "move")
								Move(from, to);
							else
								CopyItem(from, to);
						}
						if (action == "delete" || action == "move" && from != to)   // a lock does not stay on a path that is gone
							foreach (string k in Locks.Keys.Where(k => Under(p, k)).ToList())
								Locks.Remove(k);
					}
				}
				lock (Sync)
				{
					if (zip != null)
					{
						current = zip;
						ZipFile.CreateFromDirectory(stage, Local(zip));
						Directory.Delete(stage, true);
					}
					progress["finish_code"] = 0;
				}
			}
			catch (Exception)
			{
				lock (Sync)
				{
					progress["finish_code"] = 5;
					progress["err_file"] = current;
				}
			}
		}

		static void CopyItem(string from, string to)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			if (File.Exists(from))
			{
				File.Copy(from, to);
				return;
			}
			Directory.CreateDirectory(to);
			foreach (string e in Directory.GetFileSystemEntries(from))
				CopyItem(e, Path.Combine(to, Path.GetFileName(e)));
		}

		/// <summary>The session's last operation: finish_code 1 while running, 0 when done, else its error code.</summary>
		JToken Cmd_CheckDirectOperationRunning(Session s, JObject a)
		{
			return directOperations.TryGetValue(s.Token, out var progress) ? progress.DeepClone() : new JObject { ["result"] = false };
		}
	}
}
