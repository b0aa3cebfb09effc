/*
 * Runs the bridge's file features against the shared server as User1, switching to User2 or Admin
 * through f.As, whose disposal mounts User1 again. Each test writes into its own folder through
 * f.Put, so tests share one server without touching each other's files. Results come back as JSON
 * text, or as bools and ints, and are checked field by field. The trash test calls the server's
 * MoveToTrash directly and then notifies the drive, so the bridge must pick up changes made
 * outside it.
 */
using System;
using System.IO;
using System.Linq;
using LugClient;
using LugServer;
using Newtonsoft.Json.Linq;
using Xunit;
using F = ServerFixture;

[Collection("Server")]
public class FilesTests
{
	readonly ServerFixture f;

	public FilesTests(ServerFixture f)
	{
		this.f = f;
	}

	/// <summary>
	/// Parses a fresh attribute reply on each call, so every check sees the state after the step
	/// just before it.
	/// </summary>
	static JObject Attr(string path) => JObject.Parse(BridgeWrapper.GetFileActionAttribute(path));

	/// <summary>Under Mono, File.Exists does not map "Z:\x" (MONO_IOMAP) as other calls do.</summary>
	static bool Exists(string drivePath) => File.Exists(drivePath.Replace('\\', '/'));

	[Fact]
	public void LockBlocksOthersAndIsForcedOpenOnlyWhenStale()
	{
		string p = f.Put("locks", "a.txt");
		Assert.True(Exists(p));
		var l = JObject.Parse(BridgeWrapper.Lock(p));
		Assert.True((bool)l["result"] && (bool)l["locked"]);
		// The full name comes from accounts.json, where User1 is "User One".
		Assert.Equal(new[] { F.User1, "User One" }, new[] { (string)Attr(p)["lock_owner"], (string)Attr(p)["lock_owner_full_name"] });
		var locked = JObject.Parse(BridgeWrapper.GetLockedFiles(f.DrivePath("locks")))["files"].Single();
		Assert.Equal(new[] { "/locks/a.txt", F.User1 }, new[] { (string)locked["file_path"], (string)locked["user_id"] });
		using (f.As(F.User2))
		{
			Assert.False((bool)JObject.Parse(BridgeWrapper.OpenWithLock(p))["locked"]);
			Assert.False(BridgeWrapper.Unlock(p, false));
			Assert.False(BridgeWrapper.Unlock(p, true));   // held for less than 3 days
			// The lock table is keyed by server path with backslashes. Backdating its At to four
			// days ago makes the lock stale, so the forced unlock on the next line succeeds.
			F.Server.Locks["\\locks\\a.txt"].At = DateTime.UtcNow.AddDays(-4);
			Assert.True(BridgeWrapper.Unlock(p, true));
			Assert.True((bool)JObject.Parse(BridgeWrapper.Lock(p))["locked"]);
		}
		// The lock now belongs to User2, so User1's plain unlock is refused; User2's
		// UnlockAllFiles then clears it.
		Assert.False(BridgeWrapper.Unlock(p, false));
		using (f.As(F.User2))
			Assert.True(BridgeWrapper.UnlockAllFiles());
		Assert.False((bool)JObject.Parse(BridgeWrapper.IsLocked(p))["locked"]);
	}

	[Fact]
	public void OpenedWithLockIsAnOpenedDocumentUntilUnlocked()
	{
		string p = f.Put("opened", "doc.txt");
		Assert.True((bool)JObject.Parse(BridgeWrapper.OpenWithLock(p))["locked"]);
		// Index 0 is the only opened document here, and unlocking removes it, hence the null that
		// follows.
		Assert.Equal("doc.txt", BridgeWrapper.GetOpenedDocumentTitle(0));
		Assert.True(BridgeWrapper.Unlock(p, false));
		Assert.Null(BridgeWrapper.GetOpenedDocumentTitle(0));
	}

	[Fact]
	public void FilesAreFoundByNameAndTagAndLinked()
	{
		string report = f.Put("search", "report-2024.txt"), notes = f.Put("search", "notes.doc");
		Assert.True(BridgeWrapper.SetTags(notes, "budget,plan"));
		Assert.Equal("budget,plan", BridgeWrapper.GetTags(notes));
		// Joins each hit's "path/name" with commas, so one extra match would show up as a longer
		// string rather than passing.
		string Find(string text, string option, bool tagOnly, string exts = "") =>
			string.Join(",", JArray.Parse(BridgeWrapper.SearchFile(text, "", option, true, false, tagOnly, exts, f.DrivePath("search"))).Select(x => (string)x["path"] + "/" + x["name"]));
		Assert.Equal("/search/report-2024.txt", Find("repo", "prefix", false));
		Assert.Equal("/search/report-2024.txt", Find("2024", "suffix", false));
		// "plan" is not in either file name, so only the tag set above can match it.
		Assert.Equal("/search/notes.doc", Find("plan", "prefix", true));
		// "o" matches both names; the "doc" extension filter leaves notes.doc alone.
		Assert.Equal("/search/notes.doc", Find("o", "like", false, "doc"));

		var link = JObject.Parse(BridgeWrapper.CreateWebLinkPrepare(new JObject { ["files"] = new JArray(new JObject { ["path"] = report }) }.ToString()));
		Assert.True((bool)link["result"]);
		Assert.EndsWith((string)link["id"], (string)link["link"]);
		// Sends back the id and expiry fields that the prepare step returned, together with the
		// link's own settings.
		var send = new JObject { ["id"] = link["id"], ["password"] = "pw", ["download_limits"] = 3, ["expire_year"] = link["expire_year"], ["expire_month"] = link["expire_month"], ["expire_day"] = link["expire_day"], ["confirm"] = true };
		Assert.True((bool)JObject.Parse(BridgeWrapper.CreateWebLink(send.ToString()))["result"]);
		// An id that no prepare step returned gives a false result.
		Assert.False((bool)JObject.Parse(BridgeWrapper.CreateWebLink("{\"id\":\"none\",\"confirm\":false}"))["result"]);
	}

	[Fact]
	public void RevisionIsOpenedAsCopyAndRolledBack()
	{
		string p = f.Put("rev", "r.txt", "v1");
		Assert.Equal(1, BridgeWrapper.CreateRevision(p, "first"));
		// Changes the file to "v2" after revision 1 was taken. A size of 2 below is the length of
		// "v1", so the revision keeps the content from when it was made.
		f.Put("rev", "r.txt", "v2");
		Assert.True(BridgeWrapper.SetRevisionComment(p, 1, "one"));
		var rev = JObject.Parse(BridgeWrapper.GetRevisionList(p))["revisions"].Single();
		Assert.Equal(new object[] { 1, "User One", "one", 2L }, new object[] { (int)rev["seq"], (string)rev["user_name"], (string)rev["comment"], (long)rev["size"] });
		Assert.True((bool)Attr(p)["has_revisions"]);

		// Returns the path of a copy on the drive holding the revision's text. Releasing it
		// removes the file.
		string copy = BridgeWrapper.GetRevision(p, 1);
		Assert.StartsWith(f.Drive + ":\\", copy);
		Assert.Equal("v1", File.ReadAllText(copy));
		Assert.True(BridgeWrapper.ReleaseRevisionCopy(copy));
		Assert.False(Exists(copy));

		Assert.True(BridgeWrapper.BackToRevision(p, 1));
		Assert.Equal("v1", File.ReadAllText(p));
		// Only revision 1 exists, so 2 is refused.
		Assert.False(BridgeWrapper.BackToRevision(p, 2));
		Assert.True(BridgeWrapper.CleansingRevision(p, 1));
		Assert.Empty(JObject.Parse(BridgeWrapper.GetRevisionList(p))["revisions"]);
	}

	[Fact]
	public void SecureDocumentIsRefusedToUserNotAllowed()
	{
		string p = f.Put("secure", "s.txt");
		// A second SetSecureDoc on the same path, with an empty user list, is refused.
		Assert.True(BridgeWrapper.SetSecureDoc(p, 5, "{\"users\":[\"admin\"]}"));
		Assert.False(BridgeWrapper.SetSecureDoc(p, 5, "{\"users\":[]}"));
		var info = JObject.Parse(BridgeWrapper.GetSecureDocInfo(p));
		Assert.Equal(new object[] { 5, F.User1, F.Admin }, new object[] { (int)info["secure_level"], (string)info["reg_user_id"], (string)info["users"][0]["user_id"] });
		// Type 2 is what the owner sees; User2, who is not listed, gets -1 and no info.
		Assert.Equal(2, (int)Attr(p)["secure_document_access_type"]);

		Assert.True(BridgeWrapper.OpenWithAccessMode(p));
		Assert.False(BridgeWrapper.StartSecureDocAccessMode(p, "wrong", 2));
		Assert.True(BridgeWrapper.StartSecureDocAccessMode(p, "", 2));
		Assert.True((bool)Attr(p)["is_secure_document_access_mode"]);
		Assert.True(BridgeWrapper.FinishSecureDocAccessMode(p));
		Assert.False(BridgeWrapper.FinishSecureDocAccessMode(p));
		var h = JObject.Parse(BridgeWrapper.GetSecureDocAccessHistory(p))["history"].Single();
		// The history path has no leading separator and keeps backslashes, unlike the '/' paths of
		// other replies.
		Assert.Equal(new[] { F.User1, "secure\\s.txt" }, new[] { (string)h["user_id"], (string)h["path"] });

		using (f.As(F.User2))
		{
			Assert.Equal(-1, (int)Attr(p)["secure_document_access_type"]);
			Assert.Null(BridgeWrapper.GetSecureDocInfo(p));
			Assert.False(BridgeWrapper.OpenWithAccessMode(p));
			Assert.False(BridgeWrapper.StartSecureDocAccessMode(p, "", 2));
			Assert.False(BridgeWrapper.UpdateSecureDoc(p, 1, "{\"users\":[\"user2\"]}"));
		}
		using (f.As(F.Admin))
		{
			Assert.False(BridgeWrapper.UpdateSecureDoc(p, 6, "{\"users\":[\"admin\"]}"));   // only the owner weakens the level
			Assert.True(BridgeWrapper.UpdateSecureDoc(p, 4, "{\"users\":[\"admin\"]}"));
			// Admin may change the level but not release the document; owner User1 releases it
			// below.
			Assert.False(BridgeWrapper.ReleaseSecureDoc(p));
		}
		Assert.True(BridgeWrapper.ReleaseSecureDoc(p));
		Assert.False((bool)Attr(p)["is_secure_document"]);
	}

	[Fact]
	public void DeletedFileIsRecoveredAndAnotherPurged()
	{
		string keep = f.Put("trash", "keep.txt"), gone = f.Put("trash", "gone.txt");
		// A hand-built session, so MoveToTrash records user1 as the deleter.
		var me = new Session { User = F.Server.FindAccount(F.User1) };
		// MoveToTrash changes the trash list and the file tree directly, so it runs under the
		// server's Sync lock.
		lock (F.Server.Sync)
		{
			// Each call takes the lowest \.trash\<n> folder that does not exist yet, so the two
			// files land in different numbered folders.
			F.Server.MoveToTrash(me, "\\trash\\keep.txt");
			F.Server.MoveToTrash(me, "\\trash\\gone.txt");
		}
		// Notifies the root so the drive shows both the new trash folders and the removed files.
		BridgeWrapper.FolderChangeNotify(f.DrivePath(""));
		Assert.False(Exists(keep));
		string Location(string name)
		{
			// Start and end are empty, so neither date parses and the server skips the date
			// filter. "One" matches the name "User One".
			var d = JObject.Parse(BridgeWrapper.SearchDeletedFiles(name, f.DrivePath("trash"), "", "", F.User1, "One"))["files"].Single();
			Assert.Equal("/trash/" + name, (string)d["path"]);
			// Turns the server's '/' location back into a drive path, for example
			// "/.trash/1/keep.txt" becomes "Z:\.trash\1\keep.txt".
			return f.Drive + ":" + ((string)d["location"]).Replace('/', '\\');
		}
		string k = Location("keep.txt"), g = Location("gone.txt");
		Assert.True((bool)Attr(k)["can_recover"] && (bool)Attr(k)["can_purge"]);

		Assert.True(BridgeWrapper.RecoverDeletedFile(k));
		Assert.True(Exists(keep) && !Exists(k));
		Assert.True(BridgeWrapper.PurgeDeletedFile(g));
		Assert.False(Exists(g));
		// The purge dropped the entry, so the server answers "Not a deleted file" and the call
		// returns false.
		Assert.False(BridgeWrapper.RecoverDeletedFile(g));
		Assert.Empty(JObject.Parse(BridgeWrapper.SearchDeletedFiles("keep", "", "", "", "", ""))["files"]);
	}
}
