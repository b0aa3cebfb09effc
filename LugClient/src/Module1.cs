/*
 * Module1 holds module-wide static state, native entry points and small managed helpers for a
 * mixed native and managed client. It declares imports from Win32, the C runtime, Winsock, the
 * registry, grpcrypto.dll and a callback file system, plus some native methods of this same image.
 * Each request and reply wrapper casts its argument to STR and passes it through the shared Load,
 * or through fxm and then Serialize. Some ProcessRequest overloads post a fixed code through
 * PostReport. The lifetime code counts init depth under a sync root, builds exit tables whose
 * pointers are kept encoded, and counts loaded instances in InstanceCount. LoadModuleSafely raises
 * that count before imj runs, and OnUnloadEvent or FinalizeLoadFailure lowers it and calls imm
 * when it reaches zero.
 */
using ATL;
using c;
using cutie;
using cutie_strpacket;
using grpcrypto;
using grpTransfer;
using LugClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// Set by _initatexit_app_domain to the same encoded value as __onexitbegin_app_domain, so
	/// begin equal to end means an empty table. FixedAddressValueType keeps this static at one
	/// address for the life of the app domain, so native code can hold a pointer to it.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value read by GetSyncRootHandle. Null means no handle, and SetSyncRootHandle
	/// resets it to null before storing a new sync root.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* SyncRootHandle;

	/// <summary>
	/// Nesting depth kept by IncrementInitCount and DecrementInitCount. It is reset to 0 only when
	/// a new sync root object is created, and ila runs when a decrement brings it back to exactly
	/// 0.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static int InitDepth;

	/// <summary>
	/// Entry capacity of the app-domain exit table. It is set to 32 because the 256-byte block
	/// holds 32 pointer slots of 8 bytes each.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Start of the app-domain exit table, stored encoded by EncodePointer, so it must go through
	/// DecodePointer before being used as an address.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// One-shot guard for OnUnloadEvent. Interlocked.Exchange swaps in 1, and only the caller that
	/// saw 0 does the shutdown work. ResetExitGuard sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static int ExitGuard;

	/// <summary>
	/// Set to Progress.NotStarted by ResetPrimaryProgress.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static Progress PrimaryProgress;

	/// <summary>
	/// Set to Progress.NotStarted by ResetSecondaryProgress.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static Progress SecondaryProgress;

	/// <summary>
	/// While this is 0, OnUnloadEvent returns at once without touching ExitGuard or InstanceCount.
	/// ResetActiveCallbacks sets it to 0.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static int ActiveCallbackCount;

	/// <summary>
	/// Cleared by ClearProcessingFlag.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static bool ProcessingFlag;

	/// <summary>
	/// Set to Progress.NotStarted by ResetTertiaryProgress.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static Progress TertiaryProgress;

	/// <summary>
	/// Set to Progress.NotStarted by ResetQuaternaryProgress.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static Progress QuaternaryProgress;

	/// <summary>
	/// Reverses EncodePointer. The exit table begin and end fields hold encoded values, so this
	/// call must come before they are used as addresses.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* DecodePointer(void* _Ptr);

	/// <summary>
	/// Used by _initatexit_m and _initatexit_app_domain to store the exit table start in encoded
	/// form, and only DecodePointer turns it back into an address.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	/// <summary>
	/// Returns nonzero on success and zero on failure, with the reason left in the thread's last
	/// error because SetLastError is true. CreateDirectoryNarrow maps this to 0 or -1.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "CreateDirectoryA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CreateDirectoryA(sbyte* p0, _SECURITY_ATTRIBUTES* p1);

	/// <summary>
	/// Converts UTF-16 text into a code-page byte string. The first two arguments are the code page
	/// and flags, and the pointer and length pairs are the source and destination buffers.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	/// <summary>
	/// Binds to the C++ exception runtime in vcruntime140. It is declared alongside the other __Cxx
	/// and __std_exception imports, which all take opaque pointers here.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxQueryExceptionSize();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	/// <summary>
	/// Has no DllImport, so it is not bound to a named DLL export but is a native method of this
	/// same image. Memory it returns is paired with ReleaseMemory.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* AllocateMemory(ulong p0);

	/// <summary>
	/// Writes a null-terminated byte string to a C runtime stream opened with fopen.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "fputs", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int fputs(sbyte* p0, _iobuf* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxDetectRethrow(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	/// <summary>
	/// Closes a kernel handle such as one from CreateMutexA, OpenMutexA, OpenProcess or
	/// CreateFileMappingA.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CloseHandle(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	/// <summary>
	/// The method and its struct argument share the name _stat64i32. It fills the struct for a
	/// narrow path and returns 0 on success.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", EntryPoint = "_stat64i32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _stat64i32(sbyte* p0, _stat64i32* p1);

	/// <summary>
	/// The reverse of WideCharToMultiByte. It turns a code-page byte string into UTF-16 using the
	/// same code page and flags convention.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "MultiByteToWideChar", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

	/// <summary>
	/// The one-argument and two-argument delete overloads are both native methods of this image,
	/// and the second also takes a size.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0);

	/// <summary>
	/// Releases a mutex owned by the calling thread, such as one acquired through
	/// WaitForSingleObject on a handle from CreateMutexA or OpenMutexA.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "ReleaseMutex", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int ReleaseMutex(void* p0);

	/// <summary>
	/// Waits on a kernel object for up to p1 milliseconds. The return value tells whether the
	/// object was signalled, abandoned or timed out.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint WaitForSingleObject(void* p0, uint p1);

	/// <summary>
	/// Creates or opens a named mutex. p1 nonzero asks for initial ownership, and the handle is
	/// closed with CloseHandle.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "CreateMutexA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* CreateMutexA(_SECURITY_ATTRIBUTES* p0, int p1, sbyte* p2);

	/// <summary>
	/// Frees an object obtained from CreateCrypto.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "DestroyCrypto", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyCrypto(crypto* p0);

	/// <summary>
	/// Frees an rsa object returned by ConstructRsa.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "DestroyRsa", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyRsa(rsa* p0);

	/// <summary>
	/// Closes a stream from fopen and flushes its buffered output.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "fclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int fclose(_iobuf* p0);

	/// <summary>
	/// Opens a narrow-path file stream. It returns null on failure, and the stream is later read
	/// with fread, written with fwrite and closed with fclose.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "fopen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern _iobuf* fopen(sbyte* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	/// <summary>
	/// The two-argument ReleaseMemory overload also takes a size, while the one-argument overload
	/// takes only the pointer. Both are native methods of this image.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ReleaseMemory(void* p0, ulong p1);

	/// <summary>
	/// Winsock socket handles are pointer-sized here, which is why every socket function takes and
	/// returns ulong.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "closesocket", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int closesocket(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "isdigit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int isdigit(int p0);

	/// <summary>
	/// Resolves a host name to a hostent owned by Winsock. The result must be copied before the
	/// next resolver call on the thread.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "gethostbyname", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern hostent* gethostbyname(sbyte* p0);

	/// <summary>
	/// Waits for readiness on up to three fd_set groups. A null timeval blocks with no time limit.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "select", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int select(int p0, fd_set* p1, fd_set* p2, fd_set* p3, timeval* p4);

	/// <summary>
	/// ntohl, htonl, ntohs and htons convert between network byte order, which is big-endian, and
	/// host order.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "ntohl", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint ntohl(uint p0);

	/// <summary>
	/// Shuts down sending, receiving or both on a socket before closesocket.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "shutdown", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int shutdown(ulong p0, int p1);

	/// <summary>
	/// Converts a UTC system time to local time using the given time-zone data, or the current zone
	/// when that argument is null.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "SystemTimeToTzSpecificLocalTime", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SystemTimeToTzSpecificLocalTime(_TIME_ZONE_INFORMATION* p0, _SYSTEMTIME* p1, _SYSTEMTIME* p2);

	/// <summary>
	/// Parses a decimal integer. Like atoi and _atoi64, it stops at the first non-digit and gives 0
	/// when no digits lead.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "atol", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int atol(sbyte* p0);

	/// <summary>
	/// Closes a key opened by RegOpenKeyExA or RegCreateKeyExA.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ADVAPI32.dll", EntryPoint = "RegCloseKey", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegCloseKey(HKEY__* p0);

	/// <summary>
	/// The second argument is the alertable flag. TryConnect passes 1, so its 200 ms wait can end
	/// early when an APC or I/O completion routine is queued to the thread.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "SleepEx", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint SleepEx(uint p0, int p1);

	/// <summary>
	/// GetIntValue relies on this to parse JSON text. Non-numeric text yields 0 with no error
	/// indication.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "atoi", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int atoi(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "DeleteCriticalSection", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

	/// <summary>
	/// p5 is in/out: it gives the buffer size and receives the size of the data, so it must point
	/// to the buffer's capacity before the call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ADVAPI32.dll", EntryPoint = "RegQueryValueExA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);

	/// <summary>
	/// Winsock must be started with this before any socket call in this file. The first argument is
	/// the requested version.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "WSAStartup", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WSAStartup(ushort p0, WSAData* p1);

	/// <summary>
	/// Opens the key if it exists and creates it otherwise, and p8 reports which happened. The key
	/// handle written to p7 must be closed with RegCloseKey.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ADVAPI32.dll", EntryPoint = "RegCreateKeyExA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegCreateKeyExA(HKEY__* p0, sbyte* p1, uint p2, sbyte* p3, uint p4, uint p5, _SECURITY_ATTRIBUTES* p6, HKEY__** p7, uint* p8);

	/// <summary>
	/// Forces pending changes to the key to disk before it returns.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ADVAPI32.dll", EntryPoint = "RegFlushKey", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegFlushKey(HKEY__* p0);

	/// <summary>
	/// Parses dotted IPv4 text into a network-order address.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "inet_addr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint inet_addr(sbyte* p0);

	/// <summary>
	/// Reads the calling thread's last error, which failing Win32 calls such as CreateDirectoryA
	/// set.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetLastError();

	/// <summary>
	/// Fills the current time-zone data used by SystemTimeToTzSpecificLocalTime.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "GetTimeZoneInformation", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetTimeZoneInformation(_TIME_ZONE_INFORMATION* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0, ulong p1);

	/// <summary>
	/// Sends up to p2 bytes and returns the count actually sent, which may be less. On failure it
	/// returns a negative value and the code comes from WSAGetLastError.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "send", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int send(ulong p0, sbyte* p1, int p2, int p3);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__std_exception_copy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	/// <summary>
	/// Creates a socket from address family, type and protocol. The ulong handle must be released
	/// with closesocket.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "socket", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ulong socket(int p0, int p1, int p2);

	/// <summary>
	/// p1 is in/out: it gives the buffer size, and on overflow it receives the size needed.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("IPHLPAPI.DLL", EntryPoint = "GetAdaptersInfo", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetAdaptersInfo(_IP_ADAPTER_INFO* p0, uint* p1);

	/// <summary>
	/// Connects a socket to the address in p1, whose length in bytes is p2.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "connect", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int connect(ulong p0, sockaddr* p1, int p2);

	/// <summary>
	/// The returned text lives in a buffer owned by Winsock and is overwritten by the next call on
	/// the same thread.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "inet_ntoa", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* inet_ntoa(in_addr p0);

	/// <summary>
	/// Writes a registry value of type p3 from p5 bytes at p4.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ADVAPI32.dll", EntryPoint = "RegSetValueExA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegSetValueExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, byte* p4, uint p5);

	/// <summary>
	/// Queries a volume's name, serial number and file-system name for a narrow root path such as
	/// "C:\".
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "GetVolumeInformationA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetVolumeInformationA(sbyte* p0, sbyte* p1, uint p2, uint* p3, uint* p4, uint* p5, sbyte* p6, uint p7);

	/// <summary>
	/// Returns the rsa pointer that InitializeRsa, GetRsaKeyText and RsaTransform then take. That
	/// object is freed with DestroyRsa.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "ConstructRsa", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern rsa* ConstructRsa(rsa* p0);

	/// <summary>
	/// The native bool comes back as one byte, which U1 maps to a managed bool.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	[DllImport("grpcrypto.dll", EntryPoint = "InitializeRsa", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern bool InitializeRsa(rsa* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "GetRsaKeyText", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetRsaKeyText(rsa* p0);

	/// <summary>
	/// Takes an rsa object, an ax pointer and a byte string, and returns an ay pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "RsaTransform", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ay* RsaTransform(rsa* p0, ax* p1, sbyte* p2);

	/// <summary>
	/// InitializeCriticalSection, EnterCriticalSection, LeaveCriticalSection and
	/// DeleteCriticalSection must be used in that life order on the same _RTL_CRITICAL_SECTION.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "InitializeCriticalSection", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "LeaveCriticalSection", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

	/// <summary>
	/// Opens an existing key only. Unlike RegCreateKeyExA, it fails when the key is missing.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ADVAPI32.dll", EntryPoint = "RegOpenKeyExA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegOpenKeyExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, HKEY__** p4);

	/// <summary>
	/// Returns the byte count received, 0 when the peer has closed the connection, or a negative
	/// value on error.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "recv", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int recv(ulong p0, sbyte* p1, int p2, int p3);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "getsockopt", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int getsockopt(ulong p0, int p1, int p2, sbyte* p3, int* p4);

	/// <summary>
	/// Like AllocateMemory, this is a native method of this image rather than a DLL import.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* AllocateObject(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "htonl", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint htonl(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "toupper", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int toupper(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "htons", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ushort htons(ushort p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "EnterCriticalSection", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

	/// <summary>
	/// Sets or reads socket I/O modes through the command in p1 and the value in p2.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "ioctlsocket", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int ioctlsocket(ulong p0, int p1, uint* p2);

	/// <summary>
	/// Winsock errors come from here rather than from GetLastError.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "WSAGetLastError", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int WSAGetLastError();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ReleaseMemory(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__std_exception_destroy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

	/// <summary>
	/// Case-insensitive comparison of whole strings. _strnicmp compares at most p2 bytes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_stricmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _stricmp(sbyte* p0, sbyte* p1);

	/// <summary>
	/// The 64-bit form of atoi, with the same rule that leading non-digits give 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_atoi64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long _atoi64(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_strnicmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _strnicmp(sbyte* p0, sbyte* p1, ulong p2);

	/// <summary>
	/// Frees a block handed out by grpcrypto.dll.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "ReleaseBlock", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ReleaseBlock(void* p0);

	/// <summary>
	/// Copies at most p2 UTF-16 characters. When the source is that long or longer, no terminator
	/// is written.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "wcsncpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* wcsncpy(char* p0, char* p1, ulong p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "GetCurrentThreadId", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetCurrentThreadId();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_ftime64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _ftime64(__timeb64* p0);

	/// <summary>
	/// Copies p2 bytes and allows the source and destination to overlap.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

	/// <summary>
	/// The wide-path form of CreateDirectoryA, wrapped by CreateDirectoryWide.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "CreateDirectoryW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CreateDirectoryW(char* p0, _SECURITY_ATTRIBUTES* p1);

	/// <summary>
	/// Returns a pointer into the process environment owned by the C runtime, or null when the
	/// variable is unset.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "getenv", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* getenv(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "remove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int remove(sbyte* p0);

	/// <summary>
	/// Returns seconds since the Unix epoch as a 64-bit value, which _localtime64 and _mktime64
	/// convert to and from calendar fields.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_time64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long _time64(long* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "strstr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strstr(sbyte* p0, sbyte* p1);

	/// <summary>
	/// Lower-cases the string in place and returns the same pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_strlwr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* _strlwr(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "tolower", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int tolower(int p0);

	/// <summary>
	/// Returns a pointer to a tm buffer owned by the C runtime, which the next call on the thread
	/// reuses.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_localtime64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern tm* _localtime64(long* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_mktime64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long _mktime64(tm* p0);

	/// <summary>
	/// Returns p0 minus p1 in seconds as a double.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", EntryPoint = "_difftime64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double _difftime64(long p0, long p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "wcsstr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* wcsstr(char* p0, char* p1);

	/// <summary>
	/// base64_encode_alloc gets its output buffer here, and the caller receives ownership of it
	/// through *out.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* malloc(ulong p0);

	/// <summary>
	/// Returns the count of whole items read. A short count means end of file or an error.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "fread", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ulong fread(void* p0, ulong p1, ulong p2, _iobuf* p3);

	/// <summary>
	/// Returns a new socket for an incoming connection on a socket that has gone through bind and
	/// listen.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "accept", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ulong accept(ulong p0, sockaddr* p1, int* p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "bind", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int bind(ulong p0, sockaddr* p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "listen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int listen(ulong p0, int p1);

	/// <summary>
	/// Sets a socket option from p4 bytes at p3.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "setsockopt", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int setsockopt(ulong p0, int p1, int p2, sbyte* p3, int p4);

	/// <summary>
	/// Like InitializeCriticalSection, but it takes a spin count and flags and returns nonzero on
	/// success. It is a native method of this image.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int InitializeCriticalSectionEx(_RTL_CRITICAL_SECTION* p0, uint p1, uint p2);

	/// <summary>
	/// ConstructAtlComModule, TermAtlComModule and DestroyAtlComModule act on one CAtlComModule and
	/// are native methods of this image.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CAtlComModule* ConstructAtlComModule(CAtlComModule* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyAtlComModule(CAtlComModule* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void TermAtlComModule(CAtlComModule* p0);

	/// <summary>
	/// Returns a process handle with the access rights in p0 for process id p2, or null, and the
	/// handle is closed with CloseHandle.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "OpenProcess", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* OpenProcess(uint p0, int p1, uint p2);

	/// <summary>
	/// Pairs with DestroyCallbackFileSystem. The setters that follow all take the
	/// CallbackFileSystem pointer this returns.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CallbackFileSystem* ConstructCallbackFileSystem(CallbackFileSystem* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyCallbackFileSystem(CallbackFileSystem* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetRegistrationKey(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemText(CallbackFileSystem* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ResetFileSystem(CallbackFileSystem* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue1(CallbackFileSystem* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue2(CallbackFileSystem* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue3(CallbackFileSystem* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemWideText(CallbackFileSystem* p0, char* p1);

	/// <summary>
	/// Adds a mounting point from a wide string, flags and a _LUID pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void AddMountingPoint(CallbackFileSystem* p0, char* p1, uint p2, _LUID* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetStorageCharacteristics(CallbackFileSystem* p0, CallbackFileSystem.CbFsStorageCharacteristics p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetStorageType(CallbackFileSystem* p0, CallbackFileSystem.CbFsStorageType p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue4(CallbackFileSystem* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue5(CallbackFileSystem* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue6(CallbackFileSystem* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemFlags(CallbackFileSystem* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemTag(CallbackFileSystem* p0, void* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue7(CallbackFileSystem* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue8(CallbackFileSystem* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue9(CallbackFileSystem* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetFileSystemValue10(CallbackFileSystem* p0, int p1);

	/// <summary>
	/// Like _stat64i32, but it takes the _stat64 struct.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_stat64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _stat64(sbyte* p0, _stat64* p1);

	/// <summary>
	/// Writes the full path of a process image. p3 is in/out, giving the buffer length in
	/// characters and receiving the length written.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "QueryFullProcessImageNameW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int QueryFullProcessImageNameW(void* p0, uint p1, char* p2, uint* p3);

	/// <summary>
	/// ConstructFileSystemError builds an ECBFSError from wide text, GetFileSystemErrorCode reads
	/// its code and DestroyFileSystemError frees it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyFileSystemError(ECBFSError* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetFileSystemErrorCode(ECBFSError* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "DeleteFileA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int DeleteFileA(sbyte* p0);

	/// <summary>
	/// Returns the count of whole items written, and a short count means a write error.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "fwrite", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ulong fwrite(void* p0, ulong p1, ulong p2, _iobuf* p3);

	/// <summary>
	/// Writes the path of a shell folder chosen by p1 into a buffer that must hold the maximum path
	/// length.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("SHELL32.dll", EntryPoint = "SHGetFolderPathA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SHGetFolderPathA(HWND__* p0, int p1, void* p2, uint p3, sbyte* p4);

	/// <summary>
	/// Moves the stream position by p1 bytes relative to the origin in p2. Because the offset is an
	/// int, it only reaches positions within 32-bit range.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "fseek", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int fseek(_iobuf* p0, int p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "DestroySha512", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroySha512(sha512* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "DestroySha256", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroySha256(sha256* p0);

	/// <summary>
	/// CreateSha256, HashSha256 and DestroySha256 act on one sha256 object, which must be destroyed
	/// after use.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "CreateSha256", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sha256* CreateSha256();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "HashSha256", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* HashSha256(sha256* p0, sbyte* p1);

	/// <summary>
	/// CreateCrypto, SetCryptoText, GetCryptoText and DestroyCrypto act on one crypto object.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "CreateCrypto", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern crypto* CreateCrypto();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "GetCryptoText", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* GetCryptoText(crypto* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "SetCryptoText", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SetCryptoText(crypto* p0, sbyte* p1);

	/// <summary>
	/// Like GetAdaptersInfo, the size argument p4 is in/out and receives the size needed when the
	/// buffer is too small.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("IPHLPAPI.DLL", EntryPoint = "GetAdaptersAddresses", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetAdaptersAddresses(uint p0, uint p1, void* p2, _IP_ADAPTER_ADDRESSES_LH* p3, uint* p4);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "GetDriveTypeA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetDriveTypeA(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "inet_ntop", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* inet_ntop(int p0, void* p1, sbyte* p2, ulong p3);

	/// <summary>
	/// Notifies the shell of a change. The event and flags arguments decide how p2 and p3 are read,
	/// as NotifyPathChanged uses.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("shell32.dll", EntryPoint = "SHChangeNotify", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SHChangeNotify(int p0, uint p1, void* p2, void* p3);

	/// <summary>
	/// Returns a bitmask of present drives with bit 0 for A:, so a value of 4 means only C: exists.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "GetLogicalDrives", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetLogicalDrives();

	/// <summary>
	/// Returns the current position as an int, which fails for positions beyond 32-bit range.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "ftell", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int ftell(_iobuf* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "wcsncmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int wcsncmp(char* p0, char* p1, ulong p2);

	/// <summary>
	/// Frees memory from the local heap, and returns null on success.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "LocalFree", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* LocalFree(void* p0);

	/// <summary>
	/// Binds to _wcsicmp although the managed name has no leading underscore. It compares whole
	/// wide strings ignoring case.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_wcsicmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int wcsicmp(char* p0, char* p1);

	/// <summary>
	/// Formats a message from a message id or a source string into a UTF-16 buffer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "FormatMessageW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, sbyte** p6);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "SetFileAttributesW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SetFileAttributesW(char* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "FindClose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FindClose(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "FindNextFileW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FindNextFileW(void* p0, _WIN32_FIND_DATAW* p1);

	/// <summary>
	/// FindFirstFileW returns a search handle for FindNextFileW calls and must be closed with
	/// FindClose rather than CloseHandle.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "FindFirstFileW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* FindFirstFileW(char* p0, _WIN32_FIND_DATAW* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetFileSystemWideValue(CallbackFileSystem* p0, char* p1, uint* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ushort GetFileSystemShort(CallbackFileSystem* p0);

	/// <summary>
	/// Fills an ECBFSError from wide text and returns it. DestroyFileSystemError frees it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ECBFSError* ConstructFileSystemError(ECBFSError* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "GetLocalTime", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void GetLocalTime(_SYSTEMTIME* p0);

	/// <summary>
	/// A plain wait that, unlike SleepEx, cannot be ended early by an APC.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("grpcrypto.dll", EntryPoint = "DestroyAes", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DestroyAes(aes* p0);

	/// <summary>
	/// A nonzero third argument makes the copy fail if the destination exists.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "CopyFileW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CopyFileW(char* p0, char* p1, int p2);

	/// <summary>
	/// SystemTimeToFileTime and FileTimeToSystemTime convert between calendar fields and the
	/// 100-nanosecond tick count.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "SystemTimeToFileTime", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SystemTimeToFileTime(_SYSTEMTIME* p0, _FILETIME* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "DeleteFileW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int DeleteFileW(char* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "FileTimeToSystemTime", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FileTimeToSystemTime(_FILETIME* p0, _SYSTEMTIME* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "FindNextFileA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FindNextFileA(void* p0, _WIN32_FIND_DATAA* p1);

	/// <summary>
	/// The narrow-path search pair, closed with the same FindClose as the wide form.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "FindFirstFileA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* FindFirstFileA(sbyte* p0, _WIN32_FIND_DATAA* p1);

	/// <summary>
	/// Writes the owning process id to p1 and returns the thread id that created the window.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("USER32.dll", EntryPoint = "GetWindowThreadProcessId", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetWindowThreadProcessId(HWND__* p0, uint* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("USER32.dll", EntryPoint = "IsWindow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int IsWindow(HWND__* p0);

	/// <summary>
	/// Both K32 calls need a process handle from OpenProcess with enough access rights, and they
	/// write a narrow name of at most p3 bytes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "K32GetModuleBaseNameA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint K32GetModuleBaseNameA(void* p0, HINSTANCE__* p1, sbyte* p2, uint p3);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("USER32.dll", EntryPoint = "GetWindowTextA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetWindowTextA(HWND__* p0, sbyte* p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("USER32.dll", EntryPoint = "GetWindowLongA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetWindowLongA(HWND__* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "K32GetModuleFileNameExA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint K32GetModuleFileNameExA(void* p0, HINSTANCE__* p1, sbyte* p2, uint p3);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "isalpha", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int isalpha(int p0);

	/// <summary>
	/// Returns the root window, the parent of top-level windows.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("USER32.dll", EntryPoint = "GetDesktopWindow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HWND__* GetDesktopWindow();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("USER32.dll", EntryPoint = "GetWindowTextW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetWindowTextW(HWND__* p0, char* p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WS2_32.dll", EntryPoint = "ntohs", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ushort ntohs(ushort p0);

	/// <summary>
	/// Maps a view of a mapping from CreateFileMappingA or OpenFileMappingA. The view must be
	/// released with UnmapViewOfFile before the mapping handle is closed.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "MapViewOfFile", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* MapViewOfFile(void* p0, uint p1, uint p2, uint p3, ulong p4);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "OpenFileMappingA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* OpenFileMappingA(uint p0, int p1, sbyte* p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "CreateFileMappingA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* CreateFileMappingA(void* p0, _SECURITY_ATTRIBUTES* p1, uint p2, uint p3, uint p4, sbyte* p5);

	/// <summary>
	/// Copies with a destination size in p1, and fails instead of overflowing when the source is
	/// too long.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "strcpy_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strcpy_s(sbyte* p0, ulong p1, sbyte* p2);

	/// <summary>
	/// Returns an invalid handle value, not null, on failure.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "CreateFileA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

	/// <summary>
	/// Writes dirty pages of a mapped view back to the file.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "FlushViewOfFile", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FlushViewOfFile(void* p0, ulong p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "OpenMutexA", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* OpenMutexA(uint p0, int p1, sbyte* p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", EntryPoint = "UnmapViewOfFile", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int UnmapViewOfFile(void* p0);

	/// <summary>
	/// The wide-path form of _stat64i32, sharing the same struct.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", EntryPoint = "_wstat64i32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _wstat64i32(char* p0, _stat64i32* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("SHELL32.dll", EntryPoint = "SHGetFolderPathW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SHGetFolderPathW(HWND__* p0, int p1, void* p2, uint p3, char* p4);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__current_exception_context", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception_context();

	/// <summary>
	/// Ends the process abnormally, the same way std::terminate does.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("ucrtbase.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void terminate();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("vcruntime140.dll", EntryPoint = "__current_exception", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception();

	/// <summary>
	/// _Init_thread_lock, _Init_thread_wait, _Init_thread_notify and _Init_thread_unlock are native
	/// methods of this image used around one-time static initialisation.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _Init_thread_wait(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _Init_thread_notify();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _Init_thread_unlock();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _Init_thread_lock();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	/// <summary>
	/// OnProcessExit calls this only when NativeStarted is set, so the C runtime is shut down at
	/// most once.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	/// <summary>
	/// A native method of this image that sets the stack security cookie.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __security_init_cookie();

	/// <summary>
	/// Null input returns null. Otherwise the bytes are read up to the first zero, so the input
	/// must be zero-terminated and cannot contain an embedded zero.
	/// </summary>
	internal unsafe static string DecodeUtf8(sbyte* value)
	{
		if (value == null)
		{
			return null;
		}
		// p counts the bytes before the terminator. Example: "abc" gives p = 3.
		int p = 0;
		while (value[p] != 0)
		{
			p++;
		}
		// The p bytes are decoded as UTF-8 by managed code, so no native call is needed.
		return new string(value, 0, p, System.Text.Encoding.UTF8);
	}

	/// <summary>
	/// Both strings may be null and stay null after decoding. The reference argument is not read.
	/// </summary>
	internal unsafe static void ReportCall(uint code, sbyte* param1, sbyte* param2, void* reference)
	{
		BridgeWrapper.CallReport(code, DecodeUtf8(param1), DecodeUtf8(param2));
	}

	/// <summary>
	/// Each GetVarType overload picks its tag only from the pointer's static type and never
	/// dereferences b, so even a null pointer gets the right tag.
	/// </summary>
	internal unsafe static Var._tagVarType GetVarType(VarText* b)
	{
		return Var._tagVarType.Text;
	}

	internal unsafe static Var._tagVarType GetVarType(VarBool* b)
	{
		return Var._tagVarType.Bool;
	}

	internal unsafe static Var._tagVarType GetVarType(VarInt* b)
	{
		return Var._tagVarType.Int;
	}

	internal unsafe static Var._tagVarType GetVarType(VarLongLong* b)
	{
		return Var._tagVarType.LongLong;
	}

	/// <summary>
	/// Every request type casts to STR and goes through the same Load. The layout of each
	/// request must therefore begin with the STR part.
	/// </summary>
	internal unsafe static void LoadRequest(IOTRSetSecurePrograms* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	/// <summary>
	/// fxm runs before Serialize on every serialize path. Calling Serialize alone would skip that
	/// preparation step.
	/// </summary>
	internal unsafe static sbyte* SerializeRequest(IOTRSetSecurePrograms* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	/// <summary>
	/// Returns true without reading b, so the request is accepted whatever it holds.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(IOTRSetSecurePrograms* b)
	{
		return true;
	}

	/// <summary>
	/// Despite the loop, a failed connect is never retried. failures reaches 1 after the first failure
	/// and the method returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool TryConnect(TR* tr, Network* net)
	{
		int failures = 0;
		while (true)
		{
			if (Connect(net, tr, false, true))
			{
				break;
			}
			// The order here is count the failure, wait 200 ms, then call fin on the network
			// object, so fin has already run when false is returned.
			failures++;
			SleepEx(200u, 1);
			fin(net);
			if (failures >= 1)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The cq and dh callbacks have empty bodies, so calling them has no effect.
	/// </summary>
	internal unsafe static void EmptyCallback1(cq* b)
	{
	}

	internal unsafe static void EmptyCallback2(cq* b)
	{
	}

	internal unsafe static void EmptyCallback3(cq* b)
	{
	}

	internal unsafe static void EmptyCallback1(dh* b)
	{
	}

	internal unsafe static void EmptyCallback2(dh* b)
	{
	}

	internal unsafe static void EmptyCallback3(dh* b)
	{
	}

	/// <summary>
	/// AesDecryptBlock calls the matching steps in reverse order with the fnc arguments swapped, so
	/// a change to one method must be mirrored in the other.
	/// </summary>
	internal unsafe static void AesEncryptBlock(AES* b)
	{
		fnc(b, 0);
		fnd(b);
		fne(b);
		fnc(b, 1);
	}

	internal unsafe static void AesDecryptBlock(AES* b)
	{
		fnc(b, 1);
		fng(b);
		fnf(b);
		fnc(b, 0);
	}

	/// <summary>
	/// Returns 92, the ASCII code of the backslash that GetWidePathSeparator returns as a char.
	/// </summary>
	internal static sbyte GetPathSeparator()
	{
		return 92;
	}

	[return: MarshalAs(UnmanagedType.U2)]
	internal static char GetWidePathSeparator()
	{
		return '\\';
	}

	/// <summary>
	/// Keeps the low 32 bits. For example, 0x100000005 gives 5, and 0xFFFFFFFF gives -1 because the
	/// truncated value is read as signed.
	/// </summary>
	internal static int GetLowPart(long value)
	{
		return (int)value;
	}

	/// <summary>
	/// The cast to ulong makes the shift fill with zeros before truncation. For example,
	/// 0x100000005 gives 1, and -1 gives 0xFFFFFFFF, which is -1 as an int.
	/// </summary>
	internal static int GetHighPart(long value)
	{
		return (int)((ulong)value >> 32);
	}

	/// <summary>
	/// Converts UTF-8 text to UTF-16 and then to a narrow code-page string, giving the same result
	/// as ConvertText.
	/// </summary>
	internal unsafe static sbyte* ConvertPath(sbyte* str)
	{
		return WideToAnsi(Utf8ToWide(str));
	}

	/// <summary>
	/// Like GetVarType, each GetObjectType overload chooses its tag from the pointer type alone.
	/// </summary>
	internal unsafe static jsonObject.joType GetObjectType(json.array* b)
	{
		return jsonObject.joType.JOT_ARRAY;
	}

	internal unsafe static jsonObject.joType GetObjectType(json* b)
	{
		return jsonObject.joType.JOT_JSON;
	}

	/// <summary>
	/// A key that is present but not numeric gives 0 from atoi, not defaultValue. The default
	/// applies only when GetStringValue finds nothing.
	/// </summary>
	internal unsafe static int GetIntValue(json* b, sbyte* key, int defaultValue)
	{
		// Passing null as the default makes absence show up as null, which is how the method tells
		// a missing key from a present one.
		sbyte* text = GetStringValue(b, key, null);
		if (text != null)
		{
			return atoi(text);
		}
		return defaultValue;
	}

	/// <summary>
	/// Returns 0 on success and ~0, which is -1, on failure. For example, an existing directory
	/// gives -1, and the cause is only in the thread's last error.
	/// </summary>
	internal unsafe static int CreateDirectoryNarrow(sbyte* path)
	{
		int result = 0;
		if (CreateDirectoryA(path, null) == 0)
		{
			result = ~result;
		}
		return result;
	}

	/// <summary>
	/// Follows the same 0 or -1 rule as CreateDirectoryNarrow, for a wide path.
	/// </summary>
	internal unsafe static int CreateDirectoryWide(char* path)
	{
		int result = 0;
		if (CreateDirectoryW(path, null) == 0)
		{
			result = ~result;
		}
		return result;
	}

	/// <summary>
	/// Returns the last index of ch, or -1 when ch is absent, because next then stays 0. Example:
	/// in "a\b\c" the separator hits are at 1 and 3, so next ends at 4 and 3 is returned.
	/// </summary>
	internal unsafe static int LastIndexOf(@string* b, sbyte ch)
	{
		int hit = IndexOf(b, ch, 0);
		int next = 0;
		while (hit != -1)
		{
			// Starting the next search one past the hit makes progress. Searching again from the
			// hit itself would find the same index forever.
			next = hit + 1;
			hit = IndexOf(b, ch, next);
		}
		return next - 1;
	}

	/// <summary>
	/// The wide-string form, with the same rule that -1 means the character is absent.
	/// </summary>
	internal unsafe static int LastIndexOf(wstring* b, [MarshalAs(UnmanagedType.U2)] char ch)
	{
		int hit = IndexOf(b, ch, 0);
		int next = 0;
		while (hit != -1)
		{
			next = hit + 1;
			hit = IndexOf(b, ch, next);
		}
		return next - 1;
	}

	internal unsafe static ulong base64_encode_alloc(sbyte* @in, ulong inlen, sbyte** @out)
	{
		// Four output characters for every started group of three input bytes, plus one terminator
		// byte. For example, inlen 5 gives (7 / 3) * 4 + 1 = 9, and inlen 0 gives 1.
		ulong size = (inlen + 2) / 3 * 4 + 1;
		// The output size is always larger than the input. If size comes out smaller, the sum has
		// wrapped around, so *out is set to null and 0 is returned.
		if (inlen > size)
		{
			*(long*)@out = 0L;
			return 0uL;
		}
		// The buffer comes from malloc, so whoever takes it from *out must free it with the C
		// runtime's free.
		void* ptr = malloc(size);
		*(long*)@out = (long)ptr;
		// On allocation failure *out is null but size, not 0, is returned. Callers must test *out,
		// not the length.
		if (ptr == null)
		{
			return size;
		}
		// base64_encode is given the whole buffer including the terminator slot. The return value
		// leaves out the terminator, so inlen 5 returns 8.
		base64_encode(@in, inlen, (sbyte*)ptr, size);
		return size - 1;
	}

	/// <summary>
	/// The block uses round key 0 first, then nine full rounds with keys 1 to 9. The last round,
	/// with key 10, leaves out the MixColumns step.
	/// </summary>
	internal unsafe static void RealAesEncryptBlock(REALAES* b)
	{
		AddRoundKey(b, 0);
		byte round = 1;
		do
		{
			SubBytes(b);
			ShiftRows(b);
			MixColumns(b);
			AddRoundKey(b, round);
			// The loop runs while round < 10, so round takes the values 1 through 9.
			round = (byte)(round + 1);
		}
		while (round < 10);
		// This final round uses SubBytes, ShiftRows and the last key, in the same order as the
		// loop but without the mixing step.
		SubBytes(b);
		ShiftRows(b);
		AddRoundKey(b, 10);
	}

	/// <summary>
	/// This reverses RealAesEncryptBlock. It starts from key 10 and runs rounds 9 down to 1 with
	/// InvMixColumns after each key. It ends with key 0 and no InvMixColumns step.
	/// </summary>
	internal unsafe static void RealAesDecryptBlock(REALAES* b)
	{
		AddRoundKey(b, 10);
		byte round = 9;
		do
		{
			InvShiftRows(b);
			InvSubBytes(b);
			AddRoundKey(b, round);
			InvMixColumns(b);
			// Adding 255 to a byte wraps around, so this is round - 1. The loop ends once round
			// reaches 0.
			round = (byte)(round + 255);
		}
		while (round > 0);
		// The last inverse round undoes the first AddRoundKey of RealAesEncryptBlock, which is why
		// the key index here is 0.
		InvShiftRows(b);
		InvSubBytes(b);
		AddRoundKey(b, 0);
	}

	/// <summary>
	/// Hands the address of fyq to _atexit_m.
	/// </summary>
	internal unsafe static void RegisterExitHandler()
	{
		_atexit_m(&fyq);
	}

	internal unsafe static Var._tagVarType GetVarType(VarLong* b)
	{
		return Var._tagVarType.Long;
	}

	internal unsafe static Var._tagVarType GetVarType(VarBinary* b)
	{
		return Var._tagVarType.Binary;
	}

	internal unsafe static Var._tagVarType GetVarType(VarStruct* b)
	{
		return Var._tagVarType.Structure;
	}

	/// <summary>
	/// Like every LoadRequest here, this one only reinterprets b as STR. The request type adds no
	/// loading steps of its own.
	/// </summary>
	internal unsafe static void LoadRequest(GSTRSetRevisionComment* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRSetRevisionComment* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRGetUsers* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRGetUsers* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRGetServerConfiguration* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRGetServerConfiguration* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRSearch* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRSearch* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRDisconnect* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	/// <summary>
	/// Reply loading uses the same Load as request loading, so request and reply share one STR
	/// layout.
	/// </summary>
	internal unsafe static void LoadReply(GSTRDisconnect* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRDisconnect* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	/// <summary>
	/// Same steps as SerializeRequest for this type: fxm on the STR part, then Serialize.
	/// </summary>
	internal unsafe static sbyte* SerializeReply(GSTRDisconnect* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	/// <summary>
	/// Posts code 1003 to the object returned by GetBridge with zero arguments, and always reports
	/// success.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(GSTRDisconnect* b)
	{
		PostReport(GetBridge(), 1003u, 0L, 0L, 0L);
		return true;
	}

	internal unsafe static void LoadRequest(GSTROpenRevisions* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTROpenRevisions* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRCheckConnection* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRCheckConnection* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRGetLockedFiles* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRGetLockedFiles* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRSearchDeletedFiles* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRSearchDeletedFiles* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRShowProgress* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRShowProgress* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRShowIntermediateProgress* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRShowIntermediateProgress* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRSetProgress* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRSetProgress* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRHideProgress* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static void LoadReply(GSTRHideProgress* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRHideProgress* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static sbyte* SerializeReply(GSTRHideProgress* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	/// <summary>
	/// Posts code 1009 with zero arguments. Success is reported whatever PostReport does.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(GSTRHideProgress* b)
	{
		PostReport(GetBridge(), 1009u, 0L, 0L, 0L);
		return true;
	}

	internal unsafe static void LoadRequest(GSTRCheckDirectOperationRunning* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRCheckDirectOperationRunning* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTROptions* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static void LoadReply(GSTROptions* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTROptions* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static sbyte* SerializeReply(GSTROptions* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(GSTROptions* b)
	{
		// Posts code 1011 with zero arguments and ignores b, always reporting success.
		PostReport(GetBridge(), 1011u, 0L, 0L, 0L);
		return true;
	}

	internal unsafe static void LoadRequest(GSTRRegisterSecureProgram* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static void LoadReply(GSTRRegisterSecureProgram* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRRegisterSecureProgram* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static sbyte* SerializeReply(GSTRRegisterSecureProgram* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(GSTRRegisterSecureProgram* b)
	{
		// Posts code 1019 with zero arguments and ignores b, always reporting success.
		PostReport(GetBridge(), 1019u, 0L, 0L, 0L);
		return true;
	}

	internal unsafe static void LoadRequest(GSTRFinishSecureDocAccessMode* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRFinishSecureDocAccessMode* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(GSTRFileProperty* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(GSTRFileProperty* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	internal unsafe static void LoadRequest(IOTRSetSecureProgram* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(IOTRSetSecureProgram* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	/// <summary>
	/// Like the other IOTR ProcessRequest overloads here, this one returns true without reading b.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(IOTRSetSecureProgram* b)
	{
		return true;
	}

	internal unsafe static void LoadRequest(IOTRAddSecureProgramHash* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(IOTRAddSecureProgramHash* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(IOTRAddSecureProgramHash* b)
	{
		return true;
	}

	internal unsafe static void LoadRequest(IOTRSetProtectedDoc* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(IOTRSetProtectedDoc* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(IOTRSetProtectedDoc* b)
	{
		return true;
	}

	internal unsafe static void LoadRequest(IOTRReleaseProtectedDoc* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(IOTRReleaseProtectedDoc* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(IOTRReleaseProtectedDoc* b)
	{
		return true;
	}

	internal unsafe static void LoadRequest(IOTRStartTestingSecureProgram* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(IOTRStartTestingSecureProgram* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(IOTRStartTestingSecureProgram* b)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(IOTRIsPassedTestingSecureProgram* b)
	{
		return true;
	}

	internal unsafe static void LoadRequest(IOTRFinishTestingSecureProgram* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(IOTRFinishTestingSecureProgram* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(IOTRFinishTestingSecureProgram* b)
	{
		return true;
	}

	/// <summary>
	/// Sends an update-item notice with a narrow path (flags 0x2000 and 1). The path goes
	/// through ConvertPath first, so it must come out as a null-terminated narrow string.
	/// </summary>
	internal unsafe static void NotifyPathChanged(Bridge* b, sbyte* path)
	{
		SHChangeNotify(8192, 1u, ConvertPath(path), null);
	}

	/// <summary>
	/// Ignores b and returns whatever fix returns.
	/// </summary>
	internal unsafe static sbyte* GetBridgeString(Bridge* b)
	{
		return fix();
	}

	/// <summary>
	/// The Bridge pointer is ignored. The check runs against the object returned by GetSecurityDriver.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StartTestingProcess(Bridge* b, int pid)
	{
		return StartTesting(GetSecurityDriver(), pid);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsPassedTestingProcess(Bridge* b, int pid)
	{
		// The same pattern as StartTestingProcess. b is unused and the result comes from
		// IsPassedTesting on the object returned by GetSecurityDriver.
		return IsPassedTesting(GetSecurityDriver(), pid);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FinishTestingProcess(Bridge* b, int pid)
	{
		// b is unused again. The pid is passed to FinishTesting on the object returned by
		// GetSecurityDriver.
		return FinishTesting(GetSecurityDriver(), pid);
	}

	/// <summary>
	/// Each of the two-letter list types maps to Var._tagVarType.List, with no difference between
	/// them.
	/// </summary>
	internal unsafe static Var._tagVarType GetVarType(bo* b)
	{
		return Var._tagVarType.List;
	}

	internal unsafe static Var._tagVarType GetVarType(bp* b)
	{
		return Var._tagVarType.List;
	}

	internal unsafe static Var._tagVarType GetVarType(bs* b)
	{
		return Var._tagVarType.List;
	}

	internal unsafe static Var._tagVarType GetVarType(bv* b)
	{
		return Var._tagVarType.List;
	}

	internal unsafe static Var._tagVarType GetVarType(bw* b)
	{
		return Var._tagVarType.List;
	}

	internal unsafe static Var._tagVarType GetVarType(bx* b)
	{
		return Var._tagVarType.List;
	}

	internal unsafe static Var._tagVarType GetVarType(bz* b)
	{
		return Var._tagVarType.List;
	}

	/// <summary>
	/// Produces the same result as ConvertPath, for any text rather than only paths.
	/// </summary>
	internal unsafe static sbyte* ConvertText(sbyte* value)
	{
		return WideToAnsi(Utf8ToWide(value));
	}

	internal unsafe static void LoadRequest(IOTRBoxDriveMounted* b, sbyte* buf)
	{
		Load((STR*)b, buf);
	}

	internal unsafe static sbyte* SerializeRequest(IOTRBoxDriveMounted* b)
	{
		fxm((STR*)b);
		return Serialize((STR*)b);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ProcessRequest(IOTRBoxDriveMounted* b)
	{
		return true;
	}

	/// <summary>
	/// Returns false when GetServerInfo yields none. Otherwise it returns the result of idl.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CheckServer(DriveHandler* b)
	{
		LockHandler.ServerInfo* si = GetServerInfo(GetLockHandler());
		if (si != null)
		{
			return idl(si);
		}
		return false;
	}

	/// <summary>
	/// When GetServerInfo yields none, nothing is refreshed and no error is raised.
	/// </summary>
	internal unsafe static void RefreshServer(DriveHandler* b)
	{
		LockHandler.ServerInfo* si = GetServerInfo(GetLockHandler());
		if (si != null)
		{
			idm(si);
		}
	}

	/// <summary>
	/// Does nothing, so calling it has no effect on b or on server state.
	/// </summary>
	internal unsafe static void HandleNoOp(DriveHandler* b)
	{
	}

	/// <summary>
	/// Nothing is written to securityDescriptor, so a set-security request has no effect.
	/// </summary>
	internal unsafe static void OnSetFileSecurity(DriveHandler* b, CbFsFileInfo* fileInfo, CbFsHandleInfo* handleInfo, uint securityInformation, void* securityDescriptor, uint length)
	{
	}

	internal unsafe static void OnGetFileSecurity(DriveHandler* b, CbFsFileInfo* fileInfo, CbFsHandleInfo* handleInfo, uint securityInformation, void* securityDescriptor, uint length, uint* lengthNeeded)
	{
		// The mask clears only the bit worth 8. If securityInformation is 8 or 0, lengthNeeded is
		// set to 0. If any other bit is set, for example 9 or 1, lengthNeeded is left unchanged,
		// and securityDescriptor is never written.
		if ((securityInformation & 0xFFFFFFF7u) == 0)
		{
			*(int*)lengthNeeded = 0;
		}
	}

	/// <summary>
	/// Writes neither filePath nor filePathLength, so the caller sees whatever they held before.
	/// </summary>
	internal unsafe static void OnGetFileNameByFileId(DriveHandler* b, long fileId, char* filePath, uint* filePathLength)
	{
	}

	internal unsafe static Var._tagVarType GetVarType(bq* b)
	{
		return Var._tagVarType.List;
	}

	internal unsafe static Var._tagVarType GetVarType(br* b)
	{
		return Var._tagVarType.List;
	}

	internal unsafe static Var._tagVarType GetVarType(bt* b)
	{
		return Var._tagVarType.List;
	}

	internal unsafe static Var._tagVarType GetVarType(bu* b)
	{
		return Var._tagVarType.List;
	}

	/// <summary>
	/// The recdir and CleansingTempFolder OnFile and OnDirectory handlers ignore path and return 0.
	/// </summary>
	internal unsafe static int OnFile(recdir* b, sbyte* path)
	{
		return 0;
	}

	internal unsafe static int OnDirectory(recdir* b, sbyte* path)
	{
		return 0;
	}

	internal unsafe static int OnFile(CleansingTempFolder* b, sbyte* path)
	{
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CacheAttributes(GrpFile* b, sbyte* path, uint attributes, ca* attrCache)
	{
		// Nothing is cached when attributes is 0 or attrCache is null. Otherwise the attributes
		// are stored in the cache under the key that foc builds from path, and the method returns
		// true in every case.
		if (attributes != 0 && attrCache != null)
		{
			ibr(attrCache, foc(path), (int)attributes);
		}
		return true;
	}

	/// <summary>
	/// LockFlag is static, so this clears the flag for every LockHandler, not just b.
	/// </summary>
	internal unsafe static void ClearLockFlag(LockHandler* b)
	{
		LockFlag = false;
	}

	internal unsafe static void SetLockFlag(LockHandler* b)
	{
		// Sets the same static flag that ClearLockFlag clears, so the change is seen by all
		// LockHandler instances.
		LockFlag = true;
	}

	/// <summary>
	/// The body is empty, so no mutex handle is closed here.
	/// </summary>
	internal unsafe static void DisposeNamedMutex(__named_mutex* b)
	{
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType GetSyncRootHandle()
	{
		// Returns the handle boxed as ValueType, so null can stand for no handle. Callers must
		// unbox the result to GCHandle.
		if (SyncRootHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(SyncRootHandle));
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetSyncRootHandle(object value)
	{
		// The raw slot is cleared before SetSyncRoot stores the new object. A reader racing this
		// call sees "no handle", never a stale one.
		SyncRootHandle = null;
		SetSyncRoot(value);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasSyncRoot()
	{
		// Equivalent to GetSyncRoot() != null. The int is only an intermediate form.
		int result;
		if (GetSyncRoot() == null)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void IncrementInitCount()
	{
		// The first call finds no sync root, creates one and resets the depth before adding 1. For
		// example, three calls in a row leave InitDepth at 3.
		if (!HasSyncRoot())
		{
			SetSyncRootHandle(new object());
			InitDepth = 0;
		}
		InitDepth++;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void DecrementInitCount()
	{
		// Each call must pair with an earlier IncrementInitCount. ila runs only on the move to
		// exactly 0, for example on the second decrement after two increments.
		InitDepth += -1;
		if (InitDepth == 0)
		{
			ila();
		}
	}

	/// <summary>
	/// Monitor.Enter on the object returned by GetSyncRoot. Call this only after a sync root exists.
	/// Otherwise Monitor.Enter receives whatever GetSyncRoot returns when none exists.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterSyncLock()
	{
		Monitor.Enter(GetSyncRoot());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ExitSyncLock()
	{
		// Monitor.Exit throws SynchronizationLockException if the calling thread does not hold the
		// lock, so this must follow EnterSyncLock on the same thread.
		Monitor.Exit(GetSyncRoot());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterSyncLock()
	{
		// Takes no lock and returns false when there is no sync root. TryExitSyncLock should be
		// called only when this returned true.
		bool result = false;
		if (HasSyncRoot())
		{
			EnterSyncLock();
			result = true;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitSyncLock()
	{
		// Like TryEnterSyncLock, it returns false and does nothing when there is no sync root.
		bool result = false;
		if (HasSyncRoot())
		{
			ExitSyncLock();
			result = true;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureSyncRoot()
	{
		// Every call raises InitDepth by one, so each call must be balanced by ReleaseInitLock for
		// ila to run.
		IncrementInitCount();
		return HasSyncRoot();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ReleaseInitLock()
	{
		// Lowers InitDepth, and calls ila if the depth reaches 0.
		DecrementInitCount();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		IntPtr source;
		if (EnsureSyncRoot())
		{
			// 256 bytes give 32 pointer slots of 8 bytes, which matches the __exit_list_size value
			// set below.
			source = Marshal.AllocHGlobal(256);
			// The table start is kept encoded with EncodePointer. Any code reading __onexitbegin_m or
			// __onexitend_m must DecodePointer first.
			__onexitbegin_m = (delegate*<void>*)EncodePointer(source.ToPointer());
			// End equal to begin marks an empty table. Both fields hold the encoded value, so they
			// can be compared without decoding.
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32uL;
			// Returns 1 only when the sync root exists. Otherwise it returns 0 and none of the
			// table fields change.
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		IntPtr source;
		if (EnsureSyncRoot())
		{
			source = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(source.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		// Unlike _initatexit_m, this returns 1 even when EnsureSyncRoot fails, and in that case
		// the app-domain table fields stay unchanged.
		return 1;
	}

	/// <summary>
	/// The three throw helpers never return. Callers use them as the final step of a failure path.
	/// </summary>
	internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	internal static void AddUninitializeHandler(EventHandler handler)
	{
		// Registers handler with ModuleUninitializer. RegisterUnloadEvents uses this to attach
		// OnUnloadEvent.
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool __scrt_is_safe_for_managed_code()
	{
		uint reason = __scrt_native_dllmain_reason;
		// Returns false when __scrt_native_dllmain_reason is 0 or 1 and true for any other value,
		// such as 2 or 3.
		if (reason == 0 || reason == 1)
		{
			return false;
		}
		return true;
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepAliveCookie(void* cookie)
	{
		// The cookie is never read. GC.KeepAlive here is applied to a boxed constant, and the
		// method always returns 0.
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldRunShutdown()
	{
		int result;
		// True in either of two cases. One is when startup is pending and fcx is false. The other
		// is when ils returns true, fdd is false and native startup is uninitialized. For example,
		// a pending startup with fcx set gives true only through the second test.
		if ((IsStartupPending() && !fcx) || (ils() && !fdd && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeLoaded()
	{
		// Returns the NativeLoaded flag unchanged.
		return NativeLoaded;
	}

	internal static void ResetActiveCallbacks()
	{
		// The reset helpers each put one static field back to its starting value, with no locking.
		ActiveCallbackCount = 0;
	}

	internal static void ResetExitGuard()
	{
		ExitGuard = 0;
	}

	internal static void ClearProcessingFlag()
	{
		ProcessingFlag = false;
	}

	internal static void ResetTertiaryProgress()
	{
		TertiaryProgress = Progress.NotStarted;
	}

	internal static void ResetPrimaryProgress()
	{
		PrimaryProgress = Progress.NotStarted;
	}

	internal static void ResetQuaternaryProgress()
	{
		QuaternaryProgress = Progress.NotStarted;
	}

	internal static void ResetSecondaryProgress()
	{
		SecondaryProgress = Progress.NotStarted;
	}

	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* b)
	{
		// The stage message is stored in the handle before ilv runs, so a later GetHandleTarget on
		// the same handle reports this stage if ilv throws.
		SetHandleTarget((lm*)b, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ilv();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void RegisterUnloadEvents(LanguageSupport* b)
	{
		// Stores the stage message first, so a failure while adding the handler is reported with
		// this text. It then attaches OnUnloadEvent to ModuleUninitializer.
		SetHandleTarget((lm*)b, "The C++ module failed to load during registration for the unload events.\n");
		AddUninitializeHandler(OnUnloadEvent);
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		// Runs _app_exit_callback. OnUnloadEvent and FinalizeLoadFailure call this before any call
		// to imm.
		_app_exit_callback();
	}

	/// <summary>
	/// Order matters here. Managed exit callbacks run first, then fcx is cleared. The native C
	/// runtime is torn down only if NativeStarted says this module started it. NativeStarted is
	/// cleared afterward so a second call does not run _cexit twice.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int OnProcessExit(void* cookie)
	{
		_exit_callback();
		fcx = false;
		if (NativeStarted)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			NativeStarted = false;
		}
		// fdd is cleared whether or not the native runtime was shut down, which affects the second
		// test in ShouldRunShutdown.
		fdd = false;
		return 0;
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void OnUnloadEvent(object sender, EventArgs e)
	{
		// ActiveCallbackCount is checked first, so the exchange runs only when it is nonzero. Once
		// ExitGuard is 1, every later unload event skips the shutdown work. sender and e are not
		// read.
		if (ActiveCallbackCount != 0 && Interlocked.Exchange(ref ExitGuard, 1) == 0)
		{
			// InstanceCount counts loaded instances sharing the shutdown work. Only the caller that
			// takes it to zero runs imm, and it does so after the app exit callbacks.
			bool lastInstance = Interlocked.Decrement(ref InstanceCount) == 0;
			RunAppExitCallback();
			if (lastInstance)
			{
				imm();
			}
		}
	}

	/// <summary>
	/// Undoes the InstanceCount increment from LoadModuleSafely after a failed load. If the cleanup
	/// itself throws, both exceptions are thrown together so the first cause is kept.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void FinalizeLoadFailure(LanguageSupport* b, Exception innerException)
	{
		try
		{
			// The same decrement, callback and imm sequence as OnUnloadEvent, but without the
			// ExitGuard check, because it runs only after a failed load that raised the count.
			bool lastInstance = Interlocked.Decrement(ref InstanceCount) == 0;
			RunAppExitCallback();
			if (lastInstance)
			{
				imm();
			}
		}
		catch (Exception nestedException)
		{
			// ThrowNestedLoadException always throws, so control never returns from this catch
			// block.
			ThrowNestedLoadException(innerException, nestedException);
		}
	}

	[SecurityCritical]
	internal unsafe static LanguageSupport* PinLanguageSupport(LanguageSupport* b)
	{
		// Allocates an empty GCHandle and stores it in the first 8 bytes of b. This must run
		// before SetHandleTarget or GetHandleTarget use b, and UnpinLanguageSupport releases it.
		AllocHandle((lm*)b);
		return b;
	}

	[SecurityCritical]
	internal unsafe static void UnpinLanguageSupport(LanguageSupport* b)
	{
		// Frees the handle and zeroes the slot, so b cannot be used with the handle helpers again
		// until PinLanguageSupport runs.
		FreeHandle((lm*)b);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void LoadModuleSafely(LanguageSupport* b)
	{
		bool counted = false;
		// PrepareConstrainedRegions prepares the catch and finally code ahead of time, so the
		// rollback path can run even under resource pressure.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleTarget((lm*)b, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in a finally block of an empty try. It therefore runs to
			// completion even if a thread abort arrives, and counted stays true exactly when InstanceCount
			// was raised.
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref InstanceCount);
				counted = true;
			}
			// imj runs only after InstanceCount has been raised. If it throws, the catch block
			// finds counted set and undoes the increment.
			imj(b);
		}
		catch (Exception innerException)
		{
			// Only undo the count if it was actually raised. Otherwise InstanceCount would drop below
			// its real value.
			if (counted)
			{
				FinalizeLoadFailure(b, innerException);
			}
			// The message is whatever stage text was stored last, for example the
			// default-appdomain text if that stage ran before the failure, and ThrowLoadException
			// always throws.
			ThrowLoadException(GetHandleTarget((lm*)b), innerException);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string GetHandleTarget(lm* b)
	{
		// The first 8 bytes of b hold the handle value. The cast gives null for a null target and
		// throws InvalidCastException if the target is not a string.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		return (string)gCHandle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static lm* SetHandleTarget(lm* b, string t)
	{
		// Returns b so the call can be chained. Any earlier target is simply replaced.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Target = t;
		return b;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeHandle(lm* b)
	{
		// The slot is zeroed after the free. A later GetHandleTarget would then convert a zero
		// IntPtr to a GCHandle, which throws InvalidOperationException.
		GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
		gCHandle.Free();
		*(long*)b = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static lm* AllocHandle(lm* b)
	{
		// A normal, not pinned, handle with no target. SetHandleTarget later fills in the stage
		// message.
		IntPtr value = (IntPtr)GCHandle.Alloc(null);
		*(long*)b = (long)value.ToPointer();
		return b;
	}

	internal unsafe static void RegisterAtExitCallback()
	{
		// Registers imx the same way RegisterExitHandler registers fyq.
		_atexit_m(&imx);
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		// ResolveMethodPointer resolves its tokens against the module that contains ThisModule.
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		// The argument carries a metadata method token rather than a callable address. Only its
		// low 32 bits are kept, and it is resolved against this module.
		RuntimeMethodHandle runtimeMethodHandle = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		// GetFunctionPointer gives an entry point that native code can call, returned with the
		// same function pointer type as the argument.
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
