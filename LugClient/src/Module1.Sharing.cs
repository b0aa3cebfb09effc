/*
 * Runs the folder-sharing calls through Call and maps their answers with Result for text or Ok for
 * success. Folder permissions take three steps on the static FolderPermissions list:
 * ResetFolderPermission empties it, each AddFolderPermission appends one user's entry, and
 * ApplyFolderPermission sends the whole list with the path.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

internal partial class Module1
{
	/// <summary>
	/// Users gathered by AddFolderPermission since the last ResetFolderPermission; ApplyFolderPermission sends them for
	/// its path.
	/// </summary>
	internal static List<JObject> FolderPermissions = new List<JObject>();

	internal unsafe static sbyte* GetUsers(Bridge* b)
	{
		return Result(Call("GetUsers", null));
	}

	internal unsafe static sbyte* PermissionListByFolder(Bridge* b, sbyte* folder)
	{
		return Result(Call("PermissionListByFolder", new { path = ToServer(folder) }));
	}

	internal unsafe static void ResetFolderPermission(Bridge* b)
	{
		FolderPermissions.Clear();
	}

	internal unsafe static void AddFolderPermission(Bridge* b, sbyte* userID, int folderPermission, int filePermission, int sharePermission, int trashPermission)
	{
		// Entries are appended as given, so the same user ID added twice is sent twice.
		FolderPermissions.Add(new JObject { ["user_id"] = DecodeUtf8(userID), ["folder_permission"] = folderPermission, ["file_permission"] = filePermission, ["share_permission"] = sharePermission, ["trash_permission"] = trashPermission });
	}

	internal unsafe static bool ApplyFolderPermission(Bridge* b, sbyte* path)
	{
		// The list is not cleared here, so a second Apply without a Reset sends the same users
		// again.
		return Ok(Call("ApplyFolderPermission", new { path = ToServer(path), users = FolderPermissions }));
	}

	internal unsafe static sbyte* GetSharedFolderName(Bridge* b, sbyte* path)
	{
		return Result(Call("GetSharedFolderName", new { path = ToServer(path) }));
	}

	internal unsafe static bool SetSharedFolderName(Bridge* b, sbyte* path, sbyte* name)
	{
		return Ok(Call("SetSharedFolderName", new { path = ToServer(path), name = DecodeUtf8(name) }));
	}

	internal unsafe static bool RemoveSharedFolder(Bridge* b, sbyte* path)
	{
		return Ok(Call("RemoveSharedFolder", new { path = ToServer(path) }));
	}
}
