/*
 * Declares the native side of Module1 for the C++/CLI engine: static state fields, extern entry
 * points whose bodies are unmanaged, and structs without fields whose pointer types, such as
 * Network*, TR*, AES* and LockHandler.ServerInfo*, type the handles those entry points take. Of
 * Module1's methods here, Utf8ToWide and WideToAnsi alone have managed bodies. Each turns its
 * input into a .NET string and copies it into a new global-heap buffer whose pointer goes back to
 * the caller. The externs take and return raw pointers and values and share no managed state with
 * the fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using ATL;
using c;
using cutie;
using cutie_strpacket;
using grpcrypto;
using grpTransfer;

// Native types and functions of the C++/CLI engine that Module1.cs names and nothing calls:
// empty types and externs. Utf8ToWide and WideToAnsi are called (FolderChangeNotify:
// NotifyPathChanged -> ConvertPath) and so have managed bodies.

internal partial class Module1
{
	/// <summary>
	/// A delegate*&lt;void&gt;* points at managed function pointers that take and return nothing;
	/// this field and __onexitend_m share that type, and __exit_list_size is an unsigned 64-bit
	/// count.
	/// </summary>
	internal unsafe static delegate*<void>* __onexitbegin_m;

	internal unsafe static delegate*<void>* __onexitend_m;

	internal static ulong __exit_list_size;

	/// <summary>
	/// Static fields with no initializer start at their defaults: every bool field here is false
	/// and InstanceCount is 0 until code assigns them.
	/// </summary>
	internal static bool NativeLoaded;

	internal static bool fcx;

	internal static int InstanceCount;

	internal static bool NativeStarted;

	internal static bool fdd;

	internal static bool LockFlag;

	/// <summary>
	/// With no initializer this static field starts at the enum's zero member, uninitialized.
	/// </summary>
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	internal static uint __scrt_native_dllmain_reason;

	/// <summary>
	/// A UTF-8 string as a wide (UTF-16) string. It is never freed.
	/// </summary>
	internal unsafe static char* Utf8ToWide(sbyte* p0)
	{
		// DecodeUtf8 gives a managed string, and StringToHGlobalUni copies it as UTF-16 plus a
		// terminating null into memory from Marshal.AllocHGlobal. The pointer stays valid after
		// the string is collected, and Marshal.FreeHGlobal is the matching release.
		return (char*)Marshal.StringToHGlobalUni(DecodeUtf8(p0));
	}

	/// <summary>
	/// A wide string as a narrow string in the system code page (SHChangeNotify's SHCNF_PATHA). It
	/// is never freed.
	/// </summary>
	internal unsafe static sbyte* WideToAnsi(char* p0)
	{
		// new string(char*) copies characters up to the first null character. StringToHGlobalAnsi
		// then converts them with the system's ANSI code page into an AllocHGlobal buffer ending
		// in a null byte, so a path with a character outside that code page comes back altered.
		return (sbyte*)Marshal.StringToHGlobalAnsi(new string(p0));
	}

	/// <summary>
	/// MethodImplOptions.Unmanaged marks the body as native code, and PreserveSig keeps the
	/// signature as declared so results come back as plain return values.
	/// SuppressUnmanagedCodeSecurity drops the runtime's unmanaged-code permission demand on each
	/// call. Every extern in Module1 below carries the same attributes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _app_exit_callback();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _exit_callback();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _atexit_m(delegate*<void> p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void fyq();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void imx();

	/// <summary>
	/// MarshalAs U1 reads the native result as one byte, nonzero meaning true, instead of the
	/// four-byte Win32 BOOL the marshaler assumes for bool by default; ils, idl and Connect's
	/// result and two flags follow the same rule.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool IsStartupPending();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool ils();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ila();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ilv();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void imj(LanguageSupport* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void imm();

	/// <summary>
	/// SetSyncRoot and GetSyncRoot are the only externs of Module1 here whose argument or result is
	/// a managed object reference rather than a pointer or plain value.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetSyncRoot(object p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern object GetSyncRoot();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void base64_encode(sbyte* p0, ulong p1, sbyte* p2, ulong p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool Connect(Network* p0, TR* p1, [MarshalAs(UnmanagedType.U1)] bool p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void fin(Network* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* fix();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void fnc(AES* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void fnd(AES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void fne(AES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void fnf(AES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void fng(AES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void AddRoundKey(REALAES* p0, byte p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SubBytes(REALAES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ShiftRows(REALAES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void MixColumns(REALAES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void InvMixColumns(REALAES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void InvSubBytes(REALAES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void InvShiftRows(REALAES* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* foc(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ibr(ca* p0, sbyte* p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetStringValue(json* p0, sbyte* p1, sbyte* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int IndexOf(@string* p0, sbyte p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int IndexOf(wstring* p0, [MarshalAs(UnmanagedType.U2)] char p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void fxm(STR* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void Load(STR* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* Serialize(STR* p0);

	/// <summary>
	/// The returned pointer has the type idl and idm accept, so it can be passed to them unchanged.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern LockHandler.ServerInfo* GetServerInfo(LockHandler* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool idl(LockHandler.ServerInfo* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void idm(LockHandler.ServerInfo* p0);
}

/// <summary>
/// With a single member, NotStarted is 0 and is also the default of any Progress value.
/// </summary>
internal enum Progress { NotStarted }
/// <summary>
/// Members number from 0 in the order written: uninitialized 0, initializing 1, initialized 2;
/// reordering them changes those numbers.
/// </summary>
internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }
/// <summary>
/// Like the other structs here that have no fields, ThisModule has a sizeof of 1 and holds no data,
/// so pointers to such types act only as typed handles that managed code passes on without reading
/// through them.
/// </summary>
internal struct ThisModule {}
/// <summary>
/// _ModuleUninitializer is null until assigned, and AddHandler is an instance method with a native
/// body, so calling it through that field needs the field set first or a NullReferenceException
/// results.
/// </summary>
internal class ModuleUninitializer
{
	internal static ModuleUninitializer _ModuleUninitializer;

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal extern void AddHandler(EventHandler handler);
}
/// <summary>
/// Both constructors forward to Exception: the first passes the message, the second the message and
/// the inner exception, and no members are added.
/// </summary>
internal class ModuleLoadException : Exception
{
	internal ModuleLoadException(string message) : base(message) {}
	internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) {}
}
/// <summary>
/// message and innerException go to ModuleLoadException's two-argument constructor.
/// </summary>
internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
	internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException) {}
}
internal struct LanguageSupport {}
internal struct CallbackFileSystem
{
	/// <summary>
	/// Neither nested enum declares a member, so the default value of each is 0 and any other value
	/// needs an explicit cast.
	/// </summary>
	internal enum CbFsStorageCharacteristics {}
	internal enum CbFsStorageType {}
}
internal struct ECBFSError {}
internal struct CbFsFileInfo {}
internal struct CbFsHandleInfo {}
public struct HWND__ {}
internal struct HKEY__ {}
internal struct HINSTANCE__ {}
internal struct _iobuf {}
internal struct _SECURITY_ATTRIBUTES {}
internal struct _SYSTEMTIME {}
internal struct _FILETIME {}
internal struct _EXCEPTION_POINTERS {}
internal struct _RTL_CRITICAL_SECTION {}
internal struct _TIME_ZONE_INFORMATION {}
internal struct _WIN32_FIND_DATAA {}
internal struct _WIN32_FIND_DATAW {}
internal struct _LUID {}
internal struct _IP_ADAPTER_INFO {}
internal struct _IP_ADAPTER_ADDRESSES_LH {}
internal struct _s__ThrowInfo {}
internal struct __std_exception_data {}
internal struct __named_mutex {}
internal struct __timeb64 {}
internal struct _stat64 {}
internal struct _stat64i32 {}
internal struct tm {}
internal struct WSAData {}
internal struct sockaddr {}
internal struct fd_set {}
internal struct timeval {}
internal struct in_addr {}
internal struct hostent {}

namespace ATL
{
	internal struct CAtlComModule {}
}

namespace c
{
	internal struct ax {}
	internal struct ay {}
	internal struct bo {}
	internal struct bp {}
	internal struct bq {}
	internal struct br {}
	internal struct bs {}
	internal struct bt {}
	internal struct bu {}
	internal struct bv {}
	internal struct bw {}
	internal struct bx {}
	internal struct bz {}
	internal struct ca {}
	internal struct cq {}
	internal struct dh {}
	internal struct lm {}
}

namespace cutie
{
	internal struct Var
	{
		/// <summary>
		/// Members number from 0 in the order written: Text 0, Bool 1, Int 2, Long 3, LongLong 4,
		/// Binary 5, List 6, Structure 7; reordering them changes those numbers.
		/// </summary>
		internal enum _tagVarType { Text, Bool, Int, Long, LongLong, Binary, List, Structure }
	}
	internal struct VarText {}
	internal struct VarBool {}
	internal struct VarInt {}
	internal struct VarLong {}
	internal struct VarLongLong {}
	internal struct VarBinary {}
	internal struct VarStruct {}
	internal struct json
	{
		internal struct array {}
	}
	internal struct jsonObject
	{
		/// <summary>
		/// JOT_JSON is 0 and is the default; JOT_ARRAY is 1.
		/// </summary>
		internal enum joType { JOT_JSON, JOT_ARRAY }
	}
	/// <summary>
	/// The @ escapes the C# keyword, so this type is named string inside namespace cutie and is
	/// distinct from System.String.
	/// </summary>
	internal struct @string {}
	internal struct wstring {}
	internal struct recdir {}
}

namespace cutie_strpacket
{
	internal struct STR {}
	internal struct GSTRCheckConnection {}
	internal struct GSTRCheckDirectOperationRunning {}
	internal struct GSTRDisconnect {}
	internal struct GSTRFileProperty {}
	internal struct GSTRFinishSecureDocAccessMode {}
	internal struct GSTRGetLockedFiles {}
	internal struct GSTRGetServerConfiguration {}
	internal struct GSTRGetUsers {}
	internal struct GSTRHideProgress {}
	internal struct GSTROpenRevisions {}
	internal struct GSTROptions {}
	internal struct GSTRRegisterSecureProgram {}
	internal struct GSTRSearch {}
	internal struct GSTRSearchDeletedFiles {}
	internal struct GSTRSetProgress {}
	internal struct GSTRSetRevisionComment {}
	internal struct GSTRShowIntermediateProgress {}
	internal struct GSTRShowProgress {}
	internal struct IOTRAddSecureProgramHash {}
	internal struct IOTRBoxDriveMounted {}
	internal struct IOTRFinishTestingSecureProgram {}
	internal struct IOTRIsPassedTestingSecureProgram {}
	internal struct IOTRReleaseProtectedDoc {}
	internal struct IOTRSetProtectedDoc {}
	internal struct IOTRSetSecureProgram {}
	internal struct IOTRSetSecurePrograms {}
	internal struct IOTRStartTestingSecureProgram {}
}

namespace grpcrypto
{
	internal struct crypto {}
	internal struct rsa {}
	internal struct sha256 {}
	internal struct sha512 {}
	internal struct aes {}
	internal struct AES {}
	internal struct REALAES {}
}

namespace grpTransfer
{
	internal struct TR {}
	internal struct Network {}
	internal struct GrpFile {}
	internal struct CleansingTempFolder {}
	internal struct DriveHandler {}
	internal struct LockHandler
	{
		internal struct ServerInfo {}
	}
}
