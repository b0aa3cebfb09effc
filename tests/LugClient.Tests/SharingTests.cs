/*
 * Checks shared-folder handling through the bridge: naming a share, granting User2 rights, reading
 * them back, stopping the share, and what User2 may do with and without share rights. Folders are
 * created directly in the server root and reached through the mounted drive.
 */
using System.IO;
using System.Linq;
using LugClient;
using Newtonsoft.Json.Linq;
using Xunit;
using F = ServerFixture;

[Collection("Server")]
public class SharingTests
{
	readonly ServerFixture f;

	public SharingTests(ServerFixture f)
	{
		this.f = f;
	}

	/// <summary>
	/// Creates the folder and a plan.txt in it on the server side, then returns the folder's drive
	/// path. Running it again is harmless, since CreateDirectory accepts an existing folder and the
	/// file is overwritten.
	/// </summary>
	string Folder(string name)
	{
		Directory.CreateDirectory(Path.Combine(F.Server.Root, name));
		File.WriteAllText(Path.Combine(F.Server.Root, name, "plan.txt"), "plan");
		return f.DrivePath(name);
	}

	/// <summary>
	/// Resetting first leaves only this entry pending, so each call replaces the grant rather than
	/// adding to it. The readback shows the fixed 2 as the folder permission and the fixed 1 as the
	/// trash permission.
	/// </summary>
	void Permit(string folder, string user, int file, int share)
	{
		BridgeWrapper.ResetFolderPermission();
		BridgeWrapper.AddFolderPermission(user, 2, file, share, 1);
		Assert.True(BridgeWrapper.ApplyFolderPermission(folder));
	}

	[Fact]
	public void SharedFolderPermissionsAreSetReadBackAndRemoved()
	{
		string team = Folder("team"), other = Folder("other");
		var users = (JArray)JObject.Parse(BridgeWrapper.GetUsers())["users"];
		Assert.Contains(users, u => (string)u["user_id"] == F.User2 && (string)u["name"] == "User Two");

		Assert.True(BridgeWrapper.SetSharedFolderName(team, "Team"));
		Assert.Equal("Team", BridgeWrapper.GetSharedFolderName(team));
		Permit(team, F.User2, 1, 0);
		var u2 = JObject.Parse(BridgeWrapper.PermissionListByFolder(team))["users"].Single();
		Assert.Equal(new object[] { F.User2, "User Two", 2, 1, 0, 1 }, new object[] { (string)u2["user_id"], (string)u2["user_name"],
			(int)u2["folder_permission"], (int)u2["file_permission"], (int)u2["share_permission"], (int)u2["trash_permission"] });
		Assert.True((bool)JObject.Parse(BridgeWrapper.GetFileActionAttribute(team))["can_stop_share"]);

		// other's proposed name differs from Team only in case and is still refused.
		Assert.False(BridgeWrapper.SetSharedFolderName(other, "team"));   // share names are unique
		Assert.True(BridgeWrapper.RemoveSharedFolder(team));
		// Once the share is removed, its name reads as null and a second removal fails.
		Assert.Null(BridgeWrapper.GetSharedFolderName(team));
		Assert.False(BridgeWrapper.RemoveSharedFolder(team));
	}

	[Fact]
	public void UserWithoutPermissionIsRefused()
	{
		string project = Folder("project"), plan = project + "\\plan.txt";
		Permit(project, F.User2, 1, 0);
		using (f.As(F.User2))
		{
			// With file permission 1 and share permission 0, User2 gets no lock and can neither
			// stop, change nor remove the share.
			Assert.Null(BridgeWrapper.Lock(plan));   // read only
			Assert.False((bool)JObject.Parse(BridgeWrapper.GetFileActionAttribute(project))["can_stop_share"]);
			Assert.False(BridgeWrapper.ApplyFolderPermission(project));
			Assert.False(BridgeWrapper.RemoveSharedFolder(project));
		}
		using (f.As(F.Admin))
			Permit(project, F.User2, 2, 1);
		using (f.As(F.User2))
		{
			Assert.True((bool)JObject.Parse(BridgeWrapper.Lock(plan))["locked"]);
			Assert.True(BridgeWrapper.RemoveSharedFolder(project));
		}
	}
}
