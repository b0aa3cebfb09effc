/*
 * Runs a loopback TCP listener while a drive is mounted and stores its port in the registry under
 * BridgeRegKey, so another process can find it. StartListener does nothing while a listener is
 * already running. StopListener stops the listener and deletes the port value. Each accepted
 * connection gets its own thread, which reads one JSON request holding cmd and args, dispatches it
 * through Answer and writes back one object holding reply. Answer either runs a bridge operation,
 * posts a report to the desktop program, or posts a report and waits so that the handler's last
 * error becomes the reply.
 */
using cutie_strpacket;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

/// <summary>
/// The bridge's loopback listener: while a drive is mounted it answers LugClientNetWrapper's requests (Module1.Net.cs)
/// from the Explorer extension's process, one JSON line each way, each on its own thread.
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// Non-null from StartListener until StopListener, and both methods use it as the running flag.
	/// </summary>
	static TcpListener listener;

	internal static void StartListener()
	{
		if (listener != null)
		{
			return;
		}
		// Port 0 lets the system choose a free port. The chosen port is read back from
		// LocalEndpoint and saved as a DWORD.
		TcpListener l = listener = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		using (RegistryKey key = Registry.LocalMachine.CreateSubKey(BridgeRegKey))
		{
			key.SetValue(BridgePortValue, ((IPEndPoint)l.LocalEndpoint).Port, RegistryValueKind.DWord);
		}
		new Thread(() =>
		{
			try
			{
				while (true)
				{
					// The accept loop holds its own reference l. It ends when Stop makes
					// AcceptTcpClient throw, even though the field has already been cleared.
					TcpClient c = l.AcceptTcpClient();
					new Thread(() => Serve(c)) { IsBackground = true }.Start();
				}
			}
			catch (Exception)
			{
				// listener stopped
			}
		}) { IsBackground = true }.Start();
	}

	internal static void StopListener()
	{
		if (listener == null)
		{
			return;
		}
		listener.Stop();
		// Clearing the field lets the next StartListener open a fresh listener on a new port.
		listener = null;
		using (RegistryKey key = Registry.LocalMachine.CreateSubKey(BridgeRegKey))
		{
			key.DeleteValue(BridgePortValue, false);
		}
	}

	static void Serve(TcpClient c)
	{
		try
		{
			using (c)
			{
				// One line is read and answered, then the using block closes the connection. A
				// missing or malformed line throws and is swallowed, so the caller just sees the
				// connection close.
				JObject request = ReadLine(c.GetStream());
				WriteLine(c.GetStream(), new JObject { ["reply"] = Answer((string)request["cmd"], (JArray)request["args"]) });
			}
		}
		catch (Exception)
		{
			// the caller went away or sent no request
		}
	}

	/// <summary>
	/// File, lock, revision, tag, permission, sharing, trash and configuration requests run the bridge operation of
	/// their BridgeWrapper twin; window requests raise the desktop program's report.
	/// </summary>
	unsafe static JToken Answer(string cmd, JArray args)
	{
		Bridge* b = GetBridge();
		// The first argument is the path or text for most commands. An empty args array gives a
		// null s0 and a null pointer p.
		string s0 = args.Count > 0 ? (string)args[0] : null;
		sbyte* p = EncodeUtf8(s0);
		switch (cmd)
		{
			case "LockLugFile":
				return DecodeUtf8(Lock(b, p));
			case "OpenLugFileWithLock":
				return DecodeUtf8(OpenWithLock(b, p));
			case "OpenLugFileWithAccessMode":
				return OpenWithAccessMode(b, p);
			case "OpenLugFileWithRentalLock":
				return DecodeUtf8(OpenWithRentalLock(b, p));
			case "GetLockedState":
				return DecodeUtf8(IsLocked(b, p));
			case "UnlockLugFile":
				return Unlock(b, p, (bool)args[1]);
			case "CreateLugRevision":
				return CreateRevision(b, p, EncodeUtf8((string)args[1]));
			case "SetLugRevisionComment":
				return SetRevisionComment(b, p, (int)args[1], EncodeUtf8((string)args[2]));
			case "GetLugRevision":
				return DecodeUtf8(GetRevision(b, p, (int)args[1]));
			case "BackToLugRevision":
				return BackToRevision(b, p, (int)args[1]);
			case "GetLugTags":
				return DecodeUtf8(GetTags(b, p));
			case "SetLugTags":
				return SetTags(b, p, EncodeUtf8((string)args[1]));
			case "GetLugPermissionListByFolder":
				return DecodeUtf8(PermissionListByFolder(b, p));
			case "GetLugPermissionListByUser":
				return DecodeUtf8(Result(Call("PermissionListByUser", new { user_id = s0 })));
			case "GetLugFileActionAttribute":
				return DecodeUtf8(GetFileActionAttribute(b, p));
			case "GetServerConfiguration":
				return DecodeUtf8(GetServerConfiguration(b));
			case "CreateSharedFolder":
				return Ok(Call("CreateSharedFolder", new { path = ToServer(p) }));
			case "RemoveSharedFolder":
				return RemoveSharedFolder(b, p);
			case "RecoverDeletedFile":
				return RecoverDeletedFile(b, p);
			case "PurgeDeletedFile":
				return PurgeDeletedFile(b, p);
			case "CheckConnection":
				// CheckConnection's JSON is reduced to its connectable flag. A null result is
				// parsed as an empty object, and a missing flag becomes false.
				return (bool?)JObject.Parse(DecodeUtf8(CheckConnection(b)) ?? "{}")["connectable"] ?? false;
			case "DirectOperation":
				// Here s0 is itself a JSON object, and its source and destination drive paths are
				// rewritten to server paths before it is sent.
				JObject op = JObject.Parse(s0);
				op["source_path"] = ToServer((string)op["source_path"]);
				op["dest_path"] = ToServer((string)op["dest_path"]);
				return DecodeUtf8(Result(Call("DirectOperation", op)));
			case "CheckDirectOperationRunning":
				JObject progress = Call("CheckDirectOperationRunning", null);
				// The whole drive is resynced whenever the reply is ok and finish_code is anything
				// but 1, a missing code included. The progress result is returned either way.
				if (Ok(progress) && (int?)progress["result"]["finish_code"] != 1)
				{
					SyncDrive("\\");
				}
				return DecodeUtf8(Result(progress));
			case "SetLugFolderPermission":
				// Window requests like this one post a report and reply true at once, without
				// waiting for the desktop program.
				Report(1001u, s0, (bool)args[1] ? "true" : "false");
				return true;
			case "SearchLugFiles":
				Report(1002u, s0, null);
				return true;
			case "DisconnectLugClient":
				return ProcessRequest((GSTRDisconnect*)null);
			case "OpenLugFileRevision":
				Report(1004u, s0, null);
				// This and the other break cases reply null once the report is posted.
				break;
			case "GetLockedFiles":
				Report(1005u, s0, null);
				break;
			case "SearchDeletedFiles":
				Report(1006u, s0, null);
				break;
			case "ShowProgress":
				Report(1007u, s0, null);
				break;
			case "SetProgress":
				// The progress value becomes text through double.ToString, so it uses the current
				// culture's format.
				Report(1008u, s0, ((double)args[1]).ToString());
				break;
			case "HideProgress":
				ProcessRequest((GSTRHideProgress*)null);
				break;
			case "ShowIntermediateProgress":
				Report(1010u, s0, (string)args[1]);
				break;
			case "Options":
				ProcessRequest((GSTROptions*)null);
				break;
			case "SetSecureDocument":
				Report(1012u, s0, null);
				break;
			case "StartSecureDocAccessMode":
				// The access type goes to the report as decimal text, and the reply waits for the
				// handler's outcome.
				return ReportAndReply(1013u, s0, ((int)args[1]).ToString());
			case "FinishSecureDocAccessMode":
				Report(1014u, s0, null);
				break;
			case "StartMultiSecureDocAccessMode":
				return ReportAndReply(1015u, s0, null);
			case "FileProperty":
				Report(1016u, s0, null);
				break;
			case "CreateWebLink":
				return ReportAndReply(1018u, s0, (string)args[1]);
			case "RegisterSecureProgram":
				ProcessRequest((GSTRRegisterSecureProgram*)null);
				break;
		}
		// Unknown commands end here too, so their reply is null.
		return null;
	}

	/// <summary>
	/// Replies once the desktop program's handler has returned: "success" when it left the last error "Succeed",
	/// else that error.
	/// </summary>
	unsafe static string ReportAndReply(uint code, string param1, string param2)
	{
		// ReportAndWait blocks until the report thread has run the handler, so the LastError read
		// next is the one set by then.
		ReportAndWait(code, param1, param2);
		string error = LastError;
		return error == "Succeed" ? "success" : error;
	}
}
