/*
 * Forwards each LugClientNetWrapper native to a bridge in another process over loopback TCP. Send
 * reads the bridge's port from HKLM, connects, writes the command name with its arguments as JSON
 * and returns the "reply" token of the answer, turning every failure on the way into null. Each
 * native decodes its UTF-8 arguments with DecodeUtf8, calls Send with its own name as the command,
 * and maps the reply back: text through Text to UTF-8, and bool or int through a nullable cast
 * with a fallback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

/// <summary>
/// LugClientNetWrapper's natives. The Explorer extension runs in another process than the signed-in bridge: each native
/// sends its request over loopback to the port the bridge left in the registry (Module1.Listener.cs) and returns the
/// bridge's reply. No bridge listening gives null, false or -1.
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// The key LugExt Common.IsMounted reads "Mounted Drive" from; the listening bridge keeps its port beside it.
	/// </summary>
	internal const string BridgeRegKey = "Software\\EldaDex\\FilingBox Standard";
	/// <summary>
	/// Read on every request as the TCP port; it has to be a REG_DWORD, since the value is unboxed
	/// straight to int.
	/// </summary>
	internal const string BridgePortValue = "Bridge Port";

	internal unsafe static HINSTANCE__* GetHInstance()
	{
		// Marshal.GetHINSTANCE returns the handle of the module holding Module1; the natives below
		// take such a handle as h but leave it out of the request.
		return (HINSTANCE__*)Marshal.GetHINSTANCE(typeof(Module1).Module);
	}

	/// <summary>
	/// Sends {"cmd","args"} as one line and reads the bridge's one-line {"reply"}; null when no bridge answers.
	/// </summary>
	static JToken Send(string cmd, params object[] args)
	{
		try
		{
			int port;
			// A missing key makes OpenSubKey return null and the next line throw, which the catch
			// turns into null. On 64-bit Windows the HKLM view follows the process's bitness, so
			// the writer of the port must use the same view.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(BridgeRegKey))
			{
				// A REG_DWORD of 50123 boxes as int and gives port 50123, whereas a REG_SZ "50123"
				// throws InvalidCastException and an absent value throws NullReferenceException,
				// both ending in null.
				port = (int)key.GetValue(BridgePortValue);
			}
			using (TcpClient c = new TcpClient())
			{
				// Connect throws a SocketException when nothing listens on the port, and Send then
				// returns null.
				c.Connect(IPAddress.Loopback, port);
				// For UnlockLugFile("a.lug", true) this sends
				// {"cmd":"UnlockLugFile","args":["a.lug",true]}; JArray.FromObject keeps the
				// arguments in call order.
				WriteLine(c.GetStream(), new JObject { ["cmd"] = cmd, ["args"] = JArray.FromObject(args) });
				// The call waits for the reply line, and the client is disposed after this one
				// exchange, so every native opens a fresh connection.
				return ReadLine(c.GetStream())["reply"];
			}
		}
		catch (Exception)
		{
			// Registry, socket, JSON and cast errors all land here alike, so callers cannot tell
			// which step failed.
			return null;
		}
	}

	unsafe static sbyte* Text(JToken reply)
	{
		// The explicit string conversion turns a null token into null and a number into its text,
		// e.g. 3 into "3", before EncodeUtf8 runs.
		return EncodeUtf8((string)reply);
	}

	internal unsafe static sbyte* LockLugFile(HINSTANCE__* h, sbyte* file) => Text(Send("LockLugFile", DecodeUtf8(file)));
	internal unsafe static sbyte* OpenLugFileWithLock(HINSTANCE__* h, sbyte* file) => Text(Send("OpenLugFileWithLock", DecodeUtf8(file)));
	/// <summary>
	/// A JSON null reply, like no reply at all, gives a null bool? and so false; only a reply that
	/// converts to true gives true.
	/// </summary>
	internal unsafe static bool OpenLugFileWithAccessMode(HINSTANCE__* h, sbyte* file) => (bool?)Send("OpenLugFileWithAccessMode", DecodeUtf8(file)) ?? false;
	internal unsafe static sbyte* OpenLugFileWithRentalLock(HINSTANCE__* h, sbyte* file) => Text(Send("OpenLugFileWithRentalLock", DecodeUtf8(file)));
	internal unsafe static sbyte* GetLockedState(HINSTANCE__* h, sbyte* file) => Text(Send("GetLockedState", DecodeUtf8(file)));
	/// <summary>
	/// forceUnlock goes as the second array element, after the file path.
	/// </summary>
	internal unsafe static bool UnlockLugFile(HINSTANCE__* h, sbyte* file, bool forceUnlock) => (bool?)Send("UnlockLugFile", DecodeUtf8(file), forceUnlock) ?? false;
	/// <summary>
	/// The reply must convert to int: 4 gives revision 4, while null or no reply gives -1.
	/// </summary>
	internal unsafe static int CreateLugRevision(HINSTANCE__* h, sbyte* file, sbyte* comment) => (int?)Send("CreateLugRevision", DecodeUtf8(file), DecodeUtf8(comment)) ?? -1;
	internal unsafe static bool SetLugRevisionComment(HINSTANCE__* h, sbyte* file, int seq, sbyte* comment) => (bool?)Send("SetLugRevisionComment", DecodeUtf8(file), seq, DecodeUtf8(comment)) ?? false;
	internal unsafe static sbyte* GetLugRevision(HINSTANCE__* h, sbyte* file, int seq) => Text(Send("GetLugRevision", DecodeUtf8(file), seq));
	internal unsafe static bool BackToLugRevision(HINSTANCE__* h, sbyte* file, int seq) => (bool?)Send("BackToLugRevision", DecodeUtf8(file), seq) ?? false;
	internal unsafe static sbyte* GetLugTags(HINSTANCE__* h, sbyte* file) => Text(Send("GetLugTags", DecodeUtf8(file)));
	internal unsafe static bool SetLugTags(HINSTANCE__* h, sbyte* file, sbyte* tags) => (bool?)Send("SetLugTags", DecodeUtf8(file), DecodeUtf8(tags)) ?? false;
	internal unsafe static bool SetLugFolderPermission(HINSTANCE__* h, sbyte* path, bool creation) => (bool?)Send("SetLugFolderPermission", DecodeUtf8(path), creation) ?? false;
	internal unsafe static sbyte* GetLugPermissionListByFolder(HINSTANCE__* h, sbyte* path) => Text(Send("GetLugPermissionListByFolder", DecodeUtf8(path)));
	internal unsafe static sbyte* GetLugPermissionListByUser(HINSTANCE__* h, sbyte* userID) => Text(Send("GetLugPermissionListByUser", DecodeUtf8(userID)));
	internal unsafe static bool SearchLugFiles(HINSTANCE__* h, sbyte* basePath) => (bool?)Send("SearchLugFiles", DecodeUtf8(basePath)) ?? false;
	internal unsafe static bool DisconnectLugClient(HINSTANCE__* h) => (bool?)Send("DisconnectLugClient") ?? false;
	/// <summary>
	/// Natives returning void drop the reply but still wait for it in Send, so a slow bridge holds
	/// up the caller.
	/// </summary>
	internal unsafe static void OpenLugFileRevision(HINSTANCE__* h, sbyte* path) => Send("OpenLugFileRevision", DecodeUtf8(path));
	internal unsafe static sbyte* GetLugFileActionAttribute(HINSTANCE__* h, sbyte* file) => Text(Send("GetLugFileActionAttribute", DecodeUtf8(file)));
	internal unsafe static sbyte* GetServerConfiguration(HINSTANCE__* h) => Text(Send("GetServerConfiguration"));
	internal unsafe static bool CreateSharedFolder(HINSTANCE__* h, sbyte* path) => (bool?)Send("CreateSharedFolder", DecodeUtf8(path)) ?? false;
	internal unsafe static bool RemoveSharedFolder(HINSTANCE__* h, sbyte* path) => (bool?)Send("RemoveSharedFolder", DecodeUtf8(path)) ?? false;
	internal unsafe static bool RecoverDeletedFile(HINSTANCE__* h, sbyte* path) => (bool?)Send("RecoverDeletedFile", DecodeUtf8(path)) ?? false;
	internal unsafe static bool PurgeDeletedFile(HINSTANCE__* h, sbyte* path) => (bool?)Send("PurgeDeletedFile", DecodeUtf8(path)) ?? false;
	internal unsafe static bool CheckConnection(HINSTANCE__* h) => (bool?)Send("CheckConnection") ?? false;
	internal unsafe static void GetLockedFiles(HINSTANCE__* h, sbyte* basePath) => Send("GetLockedFiles", DecodeUtf8(basePath));
	internal unsafe static void SearchDeletedFiles(HINSTANCE__* h, sbyte* basePath) => Send("SearchDeletedFiles", DecodeUtf8(basePath));
	internal unsafe static void ShowProgress(HINSTANCE__* h, sbyte* title) => Send("ShowProgress", DecodeUtf8(title));
	internal unsafe static void ShowIntermediateProgress(HINSTANCE__* h, sbyte* title, sbyte* message) => Send("ShowIntermediateProgress", DecodeUtf8(title), DecodeUtf8(message));
	/// <summary>
	/// percentage is sent as a JSON number, e.g. 42.5.
	/// </summary>
	internal unsafe static void SetProgress(HINSTANCE__* h, sbyte* message, double percentage) => Send("SetProgress", DecodeUtf8(message), percentage);
	internal unsafe static void HideProgress(HINSTANCE__* h) => Send("HideProgress");
	internal unsafe static sbyte* DirectOperation(HINSTANCE__* h, sbyte* param) => Text(Send("DirectOperation", DecodeUtf8(param)));
	internal unsafe static sbyte* CheckDirectOperationRunning(HINSTANCE__* h) => Text(Send("CheckDirectOperationRunning"));
	internal unsafe static void Options(HINSTANCE__* h) => Send("Options");
	internal unsafe static void RegisterSecureProgram(HINSTANCE__* h) => Send("RegisterSecureProgram");
	internal unsafe static void SetSecureDocument(HINSTANCE__* h, sbyte* path) => Send("SetSecureDocument", DecodeUtf8(path));
	internal unsafe static sbyte* StartSecureDocAccessMode(HINSTANCE__* h, sbyte* path, int accessType) => Text(Send("StartSecureDocAccessMode", DecodeUtf8(path), accessType));
	internal unsafe static sbyte* StartMultiSecureDocAccessMode(HINSTANCE__* h, sbyte* files) => Text(Send("StartMultiSecureDocAccessMode", DecodeUtf8(files)));
	internal unsafe static void FinishSecureDocAccessMode(HINSTANCE__* h, sbyte* path) => Send("FinishSecureDocAccessMode", DecodeUtf8(path));
	internal unsafe static void FileProperty(HINSTANCE__* h, sbyte* path) => Send("FileProperty", DecodeUtf8(path));
	internal unsafe static sbyte* CreateWebLink(HINSTANCE__* h, sbyte* jsonDocs, sbyte* jsonSecureDocs) => Text(Send("CreateWebLink", DecodeUtf8(jsonDocs), DecodeUtf8(jsonSecureDocs)));
}
