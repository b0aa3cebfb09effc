// Stand-in for the Lug server's revisions: copies of a file kept in DataDir\revisions\<fid>\<seq> with user, time and
// comment; a revision is opened as a copy on the drive under \.revisions and rolled back over the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace LugServer
{
	public class Revision
	{
		public int Seq;
		public string User, Comment;
		public DateTime At;
		public long Size;
	}

	public class RevisionSet
	{
		public long Fid;
		public int Last;
		public List<Revision> List = new List<Revision>();
	}

	public partial class Server
	{
		readonly Dictionary<string, RevisionSet> revisions = new Dictionary<string, RevisionSet>(StringComparer.OrdinalIgnoreCase);   // server path -> revisions
		readonly Dictionary<string, string> revisionCopies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);        // copy -> file
		long lastFid;

		string RevisionFile(RevisionSet set, int seq)
		{
			return Path.Combine(DataDir, "revisions", set.Fid.ToString(), seq.ToString());
		}

		Revision FindRevision(string p, int seq, out RevisionSet set)
		{
			if (!revisions.TryGetValue(p, out set) || !set.List.Any(x => x.Seq == seq))
				throw new LugException("No such revision");
			return set.List.First(x => x.Seq == seq);
		}

		/// <summary>Keeps a copy of the file as a new revision; the result is its seq.</summary>
		JToken Cmd_CreateRevision(Session s, JObject a)
		{
			string p = Existing((string)a["path"]);
			Require(s, p, "file", 2);
			if (!revisions.TryGetValue(p, out var set))
				revisions[p] = set = new RevisionSet { Fid = ++lastFid };
			var r = new Revision { Seq = ++set.Last, User = s.User.ID, Comment = (string)a["comment"] ?? "", At = DateTime.UtcNow, Size = new FileInfo(Local(p)).Length };
			Directory.CreateDirectory(Path.GetDirectoryName(RevisionFile(set, r.Seq)));
			File.Copy(Local(p), RevisionFile(set, r.Seq), true);
			set.List.Add(r);
			return r.Seq;
		}

		JToken Cmd_GetRevisionList(Session s, JObject a)
		{
			var list = new JArray();
			if (revisions.TryGetValue(Existing((string)a["path"]), out var set))
				foreach (var r in set.List)
					list.Add(Stamp(new JObject { ["fid"] = set.Fid, ["seq"] = r.Seq, ["user_name"] = UserName(r.User), ["size"] = r.Size, ["comment"] = r.Comment }, r.At));
			return new JObject { ["result"] = true, ["revisions"] = list };
		}

		/// <summary>Copies a revision to \.revisions\<fid>-<seq>\<name> on the drive; the result is the copy's path.</summary>
		JToken Cmd_GetRevision(Session s, JObject a)
		{
			string p = Existing((string)a["path"]);
			Require(s, p, "file", 1);
			FindRevision(p, (int)a["seq"], out var set);
			string copy = "\\.revisions\\" + set.Fid + "-" + (int)a["seq"] + "\\" + Name(p);
			Directory.CreateDirectory(Path.GetDirectoryName(Local(copy)));
			File.Copy(RevisionFile(set, (int)a["seq"]), Local(copy), true);
			revisionCopies[copy] = p;
			return copy;
		}

		JToken Cmd_ReleaseRevisionCopy(Session s, JObject a)
		{
			string copy = Canonical((string)a["path"]);
			if (!revisionCopies.Remove(copy))
				throw new LugException("Not a revision copy");
			Directory.Delete(Path.GetDirectoryName(Local(copy)), true);
			return true;
		}

		/// <summary>Rolls the file back to a revision, unless another user holds its lock.</summary>
		JToken Cmd_BackToRevision(Session s, JObject a)
		{
			string p = Existing((string)a["path"]);
			Require(s, p, "file", 2);
			FindRevision(p, (int)a["seq"], out var set);
			if (IsLockedByOther(s, p))
				throw new LugException("The file is locked by another user");
			File.Copy(RevisionFile(set, (int)a["seq"]), Local(p), true);
			return true;
		}

		JToken Cmd_CleansingRevision(Session s, JObject a)
		{
			string p = Canonical((string)a["path"]);
			Require(s, p, "file", 2);
			var r = FindRevision(p, (int)a["seq"], out var set);
			File.Delete(RevisionFile(set, r.Seq));
			set.List.Remove(r);
			return true;
		}

		JToken Cmd_SetRevisionComment(Session s, JObject a)
		{
			string p = Canonical((string)a["path"]);
			Require(s, p, "file", 2);
			FindRevision(p, (int)a["seq"], out _).Comment = (string)a["comment"] ?? "";
			return true;
		}
	}
}
