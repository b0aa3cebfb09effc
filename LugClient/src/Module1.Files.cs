/*
 * Each file request turns its drive paths into server paths with ToServer and sends one command
 * through Call. The reply comes back either as Ok's boolean or as Result's UTF-8 text, with server
 * paths mapped back to the drive letter. Requests that open or close a document update the
 * opened-documents list through DocumentOpened and DocumentClosed. Requests that change the tree
 * resync the affected folder with SyncDrive. Both happen only after the server reports success,
 * except AbortOpenWithAccessMode. Because every request goes through Call, each one leaves
 * LastError set from its own reply.
 */
using Newtonsoft.Json.Linq;

/// <summary>
/// The bridge's file requests: locks, attributes, tags, revisions, secure documents, search, trash and web links. The
/// server does the work; where it changes files, the drive stand-in is refreshed from it (SyncDrive).
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// Splits at the last backslash, and a path with no backslash or only a leading one gives the
	/// root. Example: "\dir\f" gives "\dir", "\f" gives "\" (i is 0), and "f" gives "\" (i is -1).
	/// </summary>
	internal static string ParentFolder(string serverPath)
	{
		int i = serverPath.LastIndexOf('\\');
		return i <= 0 ? "\\" : serverPath.Substring(0, i);
	}

	internal unsafe static sbyte* Lock(Bridge* b, sbyte* file)
	{
		// The caller gets the server's result text, or null when the server refuses.
		return Result(Call("Lock", new { path = ToServer(file) }));
	}

	/// <summary>
	/// OpenWithLock and OpenWithRentalLock: a file whose lock is granted is added to the opened documents.
	/// </summary>
	unsafe static sbyte* OpenWith(string cmd, sbyte* file)
	{
		JObject reply = Call(cmd, new { path = ToServer(file) });
		// The document is recorded only when the reply is ok and its result has locked set to
		// true. An ok reply without the lock is still returned to the caller through Result.
		if (Ok(reply) && (bool)reply["result"]["locked"])
		{
			DocumentOpened(ToServer(file));
		}
		return Result(reply);
	}

	internal unsafe static sbyte* OpenWithLock(Bridge* b, sbyte* file)
	{
		return OpenWith("OpenWithLock", file);
	}

	internal unsafe static bool OpenWithAccessMode(Bridge* b, sbyte* file)
	{
		if (!Ok(Call("OpenWithAccessMode", new { path = ToServer(file) })))
		{
			return false;
		}
		// Unlike OpenWith, success alone records the document here, and no lock flag is checked.
		DocumentOpened(ToServer(file));
		return true;
	}

	internal unsafe static void AbortOpenWithAccessMode(Bridge* b, sbyte* file)
	{
		Call("AbortOpenWithAccessMode", new { path = ToServer(file) });
		// The reply is not checked, so the document is dropped from the opened list whatever the
		// server answered.
		DocumentClosed(ToServer(file));
	}

	internal unsafe static sbyte* OpenWithRentalLock(Bridge* b, sbyte* file)
	{
		return OpenWith("OpenWithRentalLock", file);
	}

	internal unsafe static bool Unlock(Bridge* b, sbyte* file, bool forcedUnlock)
	{
		if (!Ok(Call("Unlock", new { path = ToServer(file), forced = forcedUnlock })))
		{
			return false;
		}
		// Only a successful unlock, forced or not, removes the document from the opened list. A
		// refused unlock leaves it recorded.
		DocumentClosed(ToServer(file));
		return true;
	}

	internal unsafe static bool UnlockAllFiles(Bridge* b)
	{
		return Ok(Call("UnlockAllFiles", null));
	}

	internal unsafe static sbyte* IsLocked(Bridge* b, sbyte* file)
	{
		return Result(Call("IsLocked", new { path = ToServer(file) }));
	}

	internal unsafe static sbyte* GetLockedFiles(Bridge* b, sbyte* basePath)
	{
		return Result(Call("GetLockedFiles", new { path = ToServer(basePath) }));
	}

	internal unsafe static sbyte* GetFileActionAttribute(Bridge* b, sbyte* file)
	{
		return Result(Call("GetFileActionAttribute", new { path = ToServer(file) }));
	}

	internal unsafe static sbyte* GetTags(Bridge* b, sbyte* file)
	{
		return Result(Call("GetTags", new { path = ToServer(file) }));
	}

	internal unsafe static bool SetTags(Bridge* b, sbyte* file, sbyte* tags)
	{
		return Ok(Call("SetTags", new { path = ToServer(file), tags = DecodeUtf8(tags) }));
	}

	internal unsafe static void FolderChangeNotify(Bridge* b, sbyte* path)
	{
		// The drive is resynced from the server first. The original drive path, not the server
		// path, then goes to NotifyPathChanged.
		SyncDrive(ToServer(path));
		NotifyPathChanged(b, path);
	}

	internal unsafe static int CreateRevision(Bridge* b, sbyte* file, sbyte* comment)
	{
		JObject reply = Call("CreateRevision", new { path = ToServer(file), comment = DecodeUtf8(comment) });
		// The result is taken as the new revision's number, and -1 means the server refused.
		return Ok(reply) ? (int)reply["result"] : -1;
	}

	internal unsafe static sbyte* GetRevisionList(Bridge* b, sbyte* path)
	{
		return Result(Call("GetRevisionList", new { path = ToServer(path) }));
	}

	/// <summary>
	/// A copy of the revision on the drive, to open.
	/// </summary>
	internal unsafe static sbyte* GetRevision(Bridge* b, sbyte* file, int seq)
	{
		JObject reply = Call("GetRevision", new { path = ToServer(file), seq });
		if (Ok(reply))
		{
			// The result is the copy's server path, so its parent folder is synced before Result
			// maps that path to the drive. Example: a result "\a\b\f" syncs "\a\b" and returns
			// "Z:\a\b\f" when Z is mounted.
			SyncDrive(ParentFolder((string)reply["result"]));
		}
		return Result(reply);
	}

	internal unsafe static bool ReleaseRevisionCopy(Bridge* b, sbyte* file)
	{
		if (!Ok(Call("ReleaseRevisionCopy", new { path = ToServer(file) })))
		{
			return false;
		}
		// Two ParentFolder calls go up two levels. "Z:\a\b\f" becomes "\a\b\f", then "\a\b", then
		// "\a", and "\a" is the folder synced.
		SyncDrive(ParentFolder(ParentFolder(ToServer(file))));
		return true;
	}

	internal unsafe static bool BackToRevision(Bridge* b, sbyte* file, int seq)
	{
		if (!Ok(Call("BackToRevision", new { path = ToServer(file), seq })))
		{
			return false;
		}
		// After going back to a revision, only the file's own folder is resynced.
		SyncDrive(ParentFolder(ToServer(file)));
		return true;
	}

	internal unsafe static bool CleansingRevision(Bridge* b, sbyte* file, int seq)
	{
		return Ok(Call("CleansingRevision", new { path = ToServer(file), seq }));
	}

	internal unsafe static bool SetRevisionComment(Bridge* b, sbyte* file, int seq, sbyte* comment)
	{
		return Ok(Call("SetRevisionComment", new { path = ToServer(file), seq, comment = DecodeUtf8(comment) }));
	}

	internal unsafe static bool SetSecureDoc(Bridge* b, sbyte* file, int secureLevel, sbyte* extra)
	{
		return Ok(Call("SetSecureDoc", new { path = ToServer(file), level = secureLevel, extra = DecodeUtf8(extra) }));
	}

	internal unsafe static bool UpdateSecureDoc(Bridge* b, sbyte* file, int secureLevel, sbyte* extra)
	{
		return Ok(Call("UpdateSecureDoc", new { path = ToServer(file), level = secureLevel, extra = DecodeUtf8(extra) }));
	}

	internal unsafe static bool ReleaseSecureDoc(Bridge* b, sbyte* file)
	{
		return Ok(Call("ReleaseSecureDoc", new { path = ToServer(file) }));
	}

	internal unsafe static sbyte* GetSecureDocInfo(Bridge* b, sbyte* file)
	{
		return Result(Call("GetSecureDocInfo", new { path = ToServer(file) }));
	}

	internal unsafe static sbyte* GetSecureDocAccessHistory(Bridge* b, sbyte* file)
	{
		return Result(Call("GetSecureDocAccessHistory", new { path = ToServer(file) }));
	}

	internal unsafe static bool StartSecureDocAccessMode(Bridge* b, sbyte* file, sbyte* password, int accessType)
	{
		return Ok(Call("StartSecureDocAccessMode", new { path = ToServer(file), password = DecodeUtf8(password), access_type = accessType }));
	}

	internal unsafe static bool FinishSecureDocAccessMode(Bridge* b, sbyte* file)
	{
		if (!Ok(Call("FinishSecureDocAccessMode", new { path = ToServer(file) })))
		{
			return false;
		}
		// Ending access mode drops the document from the opened list, while
		// StartSecureDocAccessMode records nothing.
		DocumentClosed(ToServer(file));
		return true;
	}

	internal unsafe static sbyte* SearchFile(Bridge* b, sbyte* searchString, sbyte* excludeString, sbyte* findOption, bool excludeFolderName, bool andSearching, bool tagOnly, sbyte* exts, sbyte* basePath)
	{
		// Only basePath is mapped to a server path. The other strings reach the server as decoded
		// text, null when their pointer is null.
		return Result(Call("SearchFile", new { text = DecodeUtf8(searchString), exclude = DecodeUtf8(excludeString), find_option = DecodeUtf8(findOption), exclude_folder_name = excludeFolderName, and_searching = andSearching, tag_only = tagOnly, exts = DecodeUtf8(exts), base_path = ToServer(basePath) }));
	}

	internal unsafe static sbyte* SearchDeletedFiles(Bridge* b, sbyte* name, sbyte* basePath, sbyte* startDate, sbyte* endDate, sbyte* targetUserID, sbyte* targetUserName)
	{
		return Result(Call("SearchDeletedFiles", new { text = DecodeUtf8(name), base_path = ToServer(basePath), start = DecodeUtf8(startDate), end = DecodeUtf8(endDate), user_id = DecodeUtf8(targetUserID), user_name = DecodeUtf8(targetUserName) }));
	}

	internal unsafe static bool RecoverDeletedFile(Bridge* b, sbyte* path)
	{
		if (!Ok(Call("RecoverDeletedFile", new { path = ToServer(path) })))
		{
			return false;
		}
		// The reply gives no destination for the recovered file, so the whole drive is resynced
		// from the root.
		SyncDrive("\\");
		return true;
	}

	internal unsafe static bool PurgeDeletedFile(Bridge* b, sbyte* path)
	{
		if (!Ok(Call("PurgeDeletedFile", new { path = ToServer(path) })))
		{
			return false;
		}
		// Only the "\.trash" folder is resynced after a purge.
		SyncDrive("\\.trash");
		return true;
	}

	/// <summary>
	/// The request ({"files":[{"path":"Z:\..."}]}) goes to the server with its paths on the server.
	/// </summary>
	internal unsafe static sbyte* CreateWebLinkPrepare(Bridge* b, sbyte* jsonReq)
	{
		JObject req = JObject.Parse(DecodeUtf8(jsonReq));
		// A missing files array is replaced by an empty one, so the loop is skipped. Each entry's
		// path is rewritten in place, for example "Z:\dir\f" to "\dir\f", and the whole object,
		// other fields included, goes to the server.
		foreach (JToken f in (JArray)req["files"] ?? new JArray())
		{
			f["path"] = ToServer((string)f["path"]);
		}
		return Result(Call("CreateWebLinkPrepare", req));
	}

	internal unsafe static sbyte* CreateWebLink(Bridge* b, sbyte* jsonReq)
	{
		// Unlike CreateWebLinkPrepare, this request is sent exactly as parsed, with no path
		// mapping.
		return Result(Call("CreateWebLink", JObject.Parse(DecodeUtf8(jsonReq))));
	}
}
