// Stand-in for the list of documents the bridge has opened (title, window), compiled into LugClient; there are no
// windows here.
using grpTransfer;
using System;
using System.Collections.Generic;

internal partial class Module1
{
	// ---- Opened documents: a plain stand-in list (server path, window) that the bridge fills when it opens a document ----

	internal static readonly List<KeyValuePair<string, IntPtr>> OpenedDocuments = new List<KeyValuePair<string, IntPtr>>();

	/// <summary>
	/// The bridge has opened the document at serverPath (with a lock, a rental lock or in access mode).
	/// </summary>
	internal static void DocumentOpened(string serverPath)
	{
		lock (OpenedDocuments)
		{
			DocumentClosed(serverPath);
			OpenedDocuments.Add(new KeyValuePair<string, IntPtr>(serverPath, IntPtr.Zero));
		}
	}

	/// <summary>
	/// The document at serverPath is unlocked, its access mode finished or its open aborted.
	/// </summary>
	internal static void DocumentClosed(string serverPath)
	{
		lock (OpenedDocuments)
		{
			OpenedDocuments.RemoveAll(d => string.Equals(d.Key, serverPath, StringComparison.OrdinalIgnoreCase));
		}
	}

	internal unsafe static LockHandler* GetLockHandler()
	{
		return (LockHandler*)theBridge;
	}

	/// <summary>
	/// The title of the opened document at index: its file name.
	/// </summary>
	internal unsafe static sbyte* GetOpenedDocumentTitle(LockHandler* b, uint index)
	{
		lock (OpenedDocuments)
		{
			return index < OpenedDocuments.Count ? EncodeUtf8(OpenedDocuments[(int)index].Key.Substring(OpenedDocuments[(int)index].Key.LastIndexOf('\\') + 1)) : null;
		}
	}

	internal unsafe static HWND__* GetOpenedDocumentHwnd(LockHandler* b, uint index)
	{
		lock (OpenedDocuments)
		{
			return index < OpenedDocuments.Count ? (HWND__*)OpenedDocuments[(int)index].Value : null;
		}
	}
}
