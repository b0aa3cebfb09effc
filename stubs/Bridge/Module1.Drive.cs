// Stand-in for the virtual drive (CBFS), compiled into LugClient: the drive is a folder named "<letter>:" in the current
// directory, filled from the server at mount and refreshed after each change the bridge makes there.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal partial class Module1
{
	/// <summary>
	/// Stands in for the virtual drive (CBFS): the drive's files are a folder named "<Drive>:" in the current
	/// directory. This refreshes serverFolder there from the server (files added, changed and removed).
	/// </summary>
	internal static void SyncDrive(string serverFolder)
	{
		JObject reply = Call("SyncDrive", new { path = serverFolder });
		if (Drive == '\0' || !Ok(reply))
		{
			return;
		}
		string local = LocalDrivePath(serverFolder);
		if (reply["result"].Type == JTokenType.Null)
		{
			Delete(local);
			return;
		}
		HashSet<string> listed = new HashSet<string>();
		foreach (JObject f in reply["result"])
		{
			string path = LocalDrivePath((string)f["path"]);
			listed.Add(path);
			if ((bool)f["folder"])
			{
				Directory.CreateDirectory(path);
			}
			else
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, Convert.FromBase64String((string)f["data"]));
				File.SetLastWriteTimeUtc(path, (DateTime)f["modified"]);
			}
		}
		if (!listed.Contains(local))
		{
			Directory.CreateDirectory(local);
		}
		if (Directory.Exists(local))
		{
			foreach (string path in Directory.GetFileSystemEntries(local, "*", SearchOption.AllDirectories).Where(p => !listed.Contains(p)).OrderByDescending(p => p.Length))
			{
				Delete(path);
			}
		}
	}

	static void Delete(string path)
	{
		if (Directory.Exists(path))
		{
			Directory.Delete(path, true);
		}
		else if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	/// <summary>
	/// Drive stand-in: "\dir\f" -> the local path "./Z:/dir/f".
	/// </summary>
	internal static string LocalDrivePath(string serverPath)
	{
		return Path.GetFullPath(Path.Combine(Drive + ":", serverPath.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar)));
	}

	/// <summary>
	/// Drive stand-in: the first letter from Z down to D with no "<letter>:" folder here.
	/// </summary>
	static char FreeDrive()
	{
		for (char c = 'Z'; c > 'C'; c--)
		{
			if (!Directory.Exists(c + ":"))
			{
				return c;
			}
		}
		return '\0';
	}

	/// <summary>
	/// Drive stand-in: removes the "<letter>:" folder and raises report 100 (UNMOUNT).
	/// </summary>
	static void UnmountDrive()
	{
		StopListener();
		if (Drive == '\0')
		{
			return;
		}
		char letter = Drive;
		Drive = '\0';
		if (Directory.Exists(letter + ":"))
		{
			Directory.Delete(letter + ":", true);
		}
		Report(100u, letter.ToString(), null);
	}
}
