/*
 * Drives LugClientNetWrapper requests against the loopback listener of the mounted bridge. Each
 * request is checked through its effect: BridgeWrapper replies, files under the server's root, or
 * reports in ServerFixture.Reports. Op builds the JSON for a direct operation from net-src to
 * net-dst, and Run starts it and polls it to the end. The last test unmounts the drive and signs
 * User1 back in inside finally, so later tests still have a drive.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LugClient;
using Newtonsoft.Json.Linq;
using Xunit;
using F = ServerFixture;

/// <summary>LugClientNetWrapper (the Explorer extension's side) against the mounted bridge's loopback listener.</summary>
[Collection("Server")]
public class NetWrapperTests
{
	readonly ServerFixture f;

	public NetWrapperTests(ServerFixture f)
	{
		this.f = f;
	}

	string Op(string action, bool overwrite, params string[] names)
	{
		// A delete has no destination, so dest_path is sent empty.
		return new JObject { ["action"] = action, ["source_path"] = f.DrivePath("net-src"), ["dest_path"] = action == "delete" ? "" : f.DrivePath("net-dst"), ["overwrite"] = overwrite, ["files"] = new JArray(names.Select(n => new JObject { ["name"] = n })) }.ToString();
	}

	/// <summary>Starts a direct operation and polls it as LugExt does; the finish code.</summary>
	static int Run(string op)
	{
		Assert.Equal(0, (int)JObject.Parse(LugClientNetWrapper.DirectOperation(op))["result_code"]);
		// Polls every 50 ms. Finish code 1 means the operation is still running; after 100 polls
		// (about 5 s) the code at that moment is returned anyway.
		for (int i = 0; ; i++, Thread.Sleep(50))
		{
			var j = JObject.Parse(LugClientNetWrapper.CheckDirectOperationRunning());
			if ((int)j["finish_code"] != 1 || i == 100)
				return (int)j["finish_code"];
		}
	}

	[Fact]
	public void FileRequestsRunTheBridgeOperations()
	{
		string p = f.Put("net", "a.txt");
		var l = JObject.Parse(LugClientNetWrapper.OpenWithLock(p));
		Assert.True((bool)l["result"] && (bool)l["locked"]);
		Assert.Equal(F.User1, (string)JObject.Parse(LugClientNetWrapper.IsLocked(p))["lock_owner"]);
		Assert.True(LugClientNetWrapper.Unlock(p, false));
		Assert.True(LugClientNetWrapper.SetTags(p, "plan"));
		Assert.Equal("plan", LugClientNetWrapper.GetTags(p));
		int seq = LugClientNetWrapper.CreateRevision(p, "first");
		Assert.True(LugClientNetWrapper.SetRevisionComment(p, seq, "second"));
		Assert.True((bool)JObject.Parse(LugClientNetWrapper.GetFileActionAttribute(p))["has_revisions"]);
		Assert.StartsWith(f.DrivePath(".revisions"), LugClientNetWrapper.GetRevision(p, seq));
		Assert.True(LugClientNetWrapper.BackToRevision(p, seq));
		Assert.NotNull(JObject.Parse(LugClientNetWrapper.GetServerConfiguration()));
		Assert.True(LugClientNetWrapper.CheckConnection());
	}

	[Fact]
	public void SharedFolderRequestsRunTheBridgeOperations()
	{
		f.Put("net-team", "t.txt");
		string folder = f.DrivePath("net-team");
		Assert.True(LugClientNetWrapper.CreateSharedFolder(folder));
		// The folder is already shared, so a second create fails.
		Assert.False(LugClientNetWrapper.CreateSharedFolder(folder));
		// The permission is built in three steps: reset the pending list, add User2's entry, then
		// apply it to the folder.
		BridgeWrapper.ResetFolderPermission();
		BridgeWrapper.AddFolderPermission(F.User2, 1, 1, 0, 0);
		Assert.True(BridgeWrapper.ApplyFolderPermission(folder));
		Assert.Equal(F.User2, (string)JObject.Parse(LugClientNetWrapper.PermissionListByFolder(folder))["users"].Single()["user_id"]);
		Assert.Equal(folder, (string)JObject.Parse(LugClientNetWrapper.PermissionListByUser(F.User2))["folders"].Single()["path"]);
		Assert.True(LugClientNetWrapper.RemoveSharedFolder(folder));
	}

	[Fact]
	public void WindowRequestsRaiseTheirReports()
	{
		// w.txt need not exist; these requests only raise reports to the bridge.
		string p = f.DrivePath("w.txt");
		Assert.True(LugClientNetWrapper.SetFolderPermission(p, true));
		Assert.True(LugClientNetWrapper.Search(p));
		LugClientNetWrapper.OpenRevisions(p);
		LugClientNetWrapper.GetLockedFiles(p);
		LugClientNetWrapper.SearchDeletedFiles(p);
		LugClientNetWrapper.ShowProgress(p);
		LugClientNetWrapper.SetProgress(p, 50);
		LugClientNetWrapper.HideProgress();
		LugClientNetWrapper.ShowIntermediateProgress(p, "m");
		LugClientNetWrapper.Options();
		LugClientNetWrapper.SetSecureDocument(p);
		LugClientNetWrapper.FinishSecureDocAccessMode(p);
		LugClientNetWrapper.FileProperty(p);
		LugClientNetWrapper.RegisterSecureProgram();
		Assert.True(LugClientNetWrapper.Disconnect());
		// Reports arrive on another thread, so the test waits for Disconnect's 1003, the last
		// expected report, before comparing.
		Assert.True(F.Reported(1003));
		// Each request's report code with its two parameters. Requests without a path carry nulls,
		// and SetProgress sends its value as the text "50".
		var expected = new[] { Tuple.Create((ushort)1001, p, "true"), Tuple.Create((ushort)1002, p, (string)null), Tuple.Create((ushort)1004, p, (string)null),
			Tuple.Create((ushort)1005, p, (string)null), Tuple.Create((ushort)1006, p, (string)null), Tuple.Create((ushort)1007, p, (string)null),
			Tuple.Create((ushort)1008, p, "50"), Tuple.Create((ushort)1009, (string)null, (string)null), Tuple.Create((ushort)1010, p, "m"),
			Tuple.Create((ushort)1011, (string)null, (string)null), Tuple.Create((ushort)1012, p, (string)null), Tuple.Create((ushort)1014, p, (string)null),
			Tuple.Create((ushort)1016, p, (string)null), Tuple.Create((ushort)1019, (string)null, (string)null), Tuple.Create((ushort)1003, (string)null, (string)null) };
		// Starts from the last 1001 report for p, so reports left by earlier tests are skipped.
		// The lock guards against the callback thread adding reports meanwhile.
		lock (F.Reports)
			Assert.Equal(expected, F.Reports.Skip(F.Reports.FindLastIndex(r => r.Item1 == 1001 && r.Item2 == p)).Take(expected.Length));
	}

	[Fact]
	public void AccessModeAndWebLinkReplyOnceTheHandlerReturned()
	{
		string error = "Succeed";
		// For these three codes the handler waits 200 ms and then sets the last error. The reply
		// must therefore wait for the handler, with "Succeed" coming back as "success".
		F.OnReport = (code, p1, p2) =>
		{
			if (code == 1013 || code == 1015 || code == 1018)
			{
				Thread.Sleep(200);
				BridgeWrapper.SetLastError(error);
			}
		};
		try
		{
			string p = f.DrivePath("s.txt");
			Assert.Equal("success", LugClientNetWrapper.StartSecureDocAccessMode(p, 2));
			Assert.True(F.Reported(1013, p));
			lock (F.Reports)
				Assert.Equal("2", F.Reports.Last(r => r.Item1 == 1013).Item3);
			Assert.Equal("success", LugClientNetWrapper.CreateWebLink("{\"files\":[]}", "{}"));
			error = "Can't access the secure document";
			string reply = null;
			// Called from a separate thread and joined. The reply is the error text the handler
			// set, not "success".
			var other = new Thread(() => reply = LugClientNetWrapper.StartMultiSecureDocAccessMode("{\"files\":[]}"));
			other.Start();
			other.Join();
			Assert.Equal(error, reply);
		}
		finally
		{
			// Cleared so later tests' reports get no handler.
			F.OnReport = null;
		}
	}

	[Fact]
	public void DirectOperationsStopAtALockedFileAndOtherwiseRunOnTheServer()
	{
		string a = f.Put("net-src", "a.txt"), b = f.Put("net-src", "b.txt");
		Directory.CreateDirectory(Path.Combine(F.Server.Root, "net-dst"));
		using (f.As(F.User2))
			Assert.True((bool)JObject.Parse(LugClientNetWrapper.Lock(b))["locked"]);
		// b is locked by User2, so the move is refused before it starts: code 2 with b as
		// err_file.
		var r = JObject.Parse(LugClientNetWrapper.DirectOperation(Op("move", false, "a.txt", "b.txt")));
		Assert.Equal(new[] { "2", b }, new[] { (string)r["result_code"], (string)r["err_file"] });
		// Copying goes ahead even though b is locked.
		Assert.Equal(0, Run(Op("copy", false, "a.txt", "b.txt")));
		Assert.True(File.Exists(Path.Combine(f.Drive + ":", "net-dst", "b.txt")));   // the drive shows the result
		// a.txt is already in net-dst from the copy above, so without overwrite the result is code
		// 4 naming the destination file.
		r = JObject.Parse(LugClientNetWrapper.DirectOperation(Op("copy", false, "a.txt")));
		Assert.Equal(new[] { "4", f.DrivePath("net-dst\\a.txt") }, new[] { (string)r["result_code"], (string)r["err_file"] });
		Assert.Equal(0, Run(Op("copy", true, "a.txt")));
		Assert.Equal(0, Run(Op("compress", false, "a.txt", "b.txt")));
		Assert.True(File.Exists(Path.Combine(f.Drive + ":", "net-src", "a.zip")));
		// User1's own lock does not stop the delete, and the lock entry is removed with the file.
		Assert.True((bool)JObject.Parse(LugClientNetWrapper.Lock(a))["locked"]);
		Assert.Equal(0, Run(Op("delete", false, "a.txt")));
		Assert.False(File.Exists(Path.Combine(F.Server.Root, "net-src", "a.txt")));
		Assert.False(F.Server.Locks.ContainsKey("\\net-src\\a.txt"));   // the lock went with the file
		// Finds a.txt's trash location under net-src with no user filter and makes it a drive
		// path.
		string Deleted() => f.Drive + ":" + ((string)JObject.Parse(BridgeWrapper.SearchDeletedFiles("a.txt", f.DrivePath("net-src"), "", "", "", ""))["files"].Single()["location"]).Replace('/', '\\');
		Assert.True(LugClientNetWrapper.RecoverDeletedFile(Deleted()));
		Assert.True(File.Exists(Path.Combine(F.Server.Root, "net-src", "a.txt")));
		// Deletes a.txt a second time after recovering it, so there is a fresh trash entry to
		// purge.
		Assert.Equal(0, Run(Op("delete", false, "a.txt")));
		Assert.True(LugClientNetWrapper.PurgeDeletedFile(Deleted()));
	}

	[Fact]
	public void RequestsFailWithNoBridgeListening()
	{
		string p = f.Put("net", "n.txt");
		// With nothing listening, requests return null, false or -1, and ShowProgress must simply
		// not throw.
		BridgeWrapper.UnmountAll();
		try
		{
			Assert.Null(LugClientNetWrapper.Lock(p));
			Assert.False(LugClientNetWrapper.Unlock(p, false));
			Assert.Equal(-1, LugClientNetWrapper.CreateRevision(p, ""));
			Assert.False(LugClientNetWrapper.CheckConnection());
			Assert.Null(LugClientNetWrapper.DirectOperation(Op("delete", false, "n.txt")));
			LugClientNetWrapper.ShowProgress(p);
		}
		finally
		{
			// Mounts User1 again, since the test unmounted everything.
			f.SignIn(F.User1);
		}
	}
}
