// Stand-in for the Lug server's trash: a deleted file or folder moves to \.trash\<n>\<name> on the drive (where the
// desktop program opens, recovers and purges it) with who deleted it and when.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LugServer
{
	public class DeletedFile
	{
		public string Path, Location, User;
		public DateTime At;
		public long Size;
	}

	public partial class Server
	{
		readonly List<DeletedFile> trash = new List<DeletedFile>();

		static void Move(string from, string to)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			if (Directory.Exists(from))
				Directory.Move(from, to);
			else
				File.Move(from, to);
		}

		/// <summary>Deletes serverPath (a file or folder) into the trash.</summary>
		public void MoveToTrash(Session s, string serverPath)
		{
			string p = Existing(serverPath, true), local = Local(p);
			int n = 1;
			while (Directory.Exists(Local("\\.trash\\" + n)))
				n++;
			var d = new DeletedFile { Path = p, Location = "\\.trash\\" + n + "\\" + Name(p), User = s.User.ID, At = DateTime.UtcNow };
			d.Size = Directory.Exists(local) ? new DirectoryInfo(local).EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length) : new FileInfo(local).Length;
			Move(local, Local(d.Location));
			trash.Add(d);
		}

		/// <summary>The deleted file now at location in the trash, or null.</summary>
		DeletedFile Deleted(string location)
		{
			string p = Canonical(location);
			return trash.FirstOrDefault(x => string.Equals(x.Location, p, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Deleted files whose name holds text, deleted from under base_path, between start and end ("y-M-d", both
		/// days included) and by the user whose ID or name holds user_id / user_name, when given. Paths use '/'.
		/// </summary>
		JToken Cmd_SearchDeletedFiles(Session s, JObject a)
		{
			string b = Canonical((string)a["base_path"] ?? "\\"), text = (string)a["text"] ?? "", id = (string)a["user_id"] ?? "", name = (string)a["user_name"] ?? "";
			bool dated = DateTime.TryParseExact((string)a["start"], "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var start)
				& DateTime.TryParseExact((string)a["end"], "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var end);
			var files = new JArray();
			foreach (var d in trash.Where(x => Under(b, x.Path) && Name(x.Path).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
				&& (!dated || x.At >= start && x.At < end.AddDays(1)) && x.User.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0
				&& UserName(x.User).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0))
				files.Add(Stamp(new JObject { ["path"] = d.Path.Replace('\\', '/'), ["location"] = d.Location.Replace('\\', '/'), ["user_id"] = d.User, ["user_name"] = UserName(d.User), ["size"] = d.Size }, d.At));
			return new JObject { ["result"] = true, ["files"] = files };
		}

		/// <summary>Moves a deleted file back to where it was, unless something is there now.</summary>
		JToken Cmd_RecoverDeletedFile(Session s, JObject a)
		{
			var d = Deleted((string)a["path"]) ?? throw new LugException("Not a deleted file");
			Require(s, d.Path, "file", 2);
			if (Exists(d.Path))
				throw new LugException("A file exists at the original location");
			Move(Local(d.Location), Local(d.Path));
			Directory.Delete(Path.GetDirectoryName(Local(d.Location)));
			trash.Remove(d);
			return true;
		}

		JToken Cmd_PurgeDeletedFile(Session s, JObject a)
		{
			var d = Deleted((string)a["path"]) ?? throw new LugException("Not a deleted file");
			Require(s, d.Path, "trash", 1);
			Directory.Delete(Path.GetDirectoryName(Local(d.Location)), true);
			trash.Remove(d);
			return true;
		}
	}
}
