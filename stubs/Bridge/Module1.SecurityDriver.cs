// Stand-in for the security driver, compiled into LugClient: always running, and its secure program test passes a
// process while it is alive.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Stands in for the security driver: always running (a mount with security enforcement fails with -102 otherwise).
	/// </summary>
	internal static bool SecurityDriverRunning = true;

	// Stands in for the security driver's secure program test: a process under test passes while it is alive.

	static readonly HashSet<int> testedProcesses = new HashSet<int>();

	/// <summary>
	/// Security driver stand-in: its handle.
	/// </summary>
	internal unsafe static Bridge* GetSecurityDriver()
	{
		return theBridge;
	}

	static bool Alive(int pid)
	{
		try
		{
			return !Process.GetProcessById(pid).HasExited;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Security driver stand-in: starts testing a running process.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StartTesting(Bridge* driver, int pid)
	{
		if (!Alive(pid))
		{
			return false;
		}
		lock (testedProcesses)
		{
			testedProcesses.Add(pid);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsPassedTesting(Bridge* driver, int pid)
	{
		lock (testedProcesses)
		{
			return testedProcesses.Contains(pid) && Alive(pid);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FinishTesting(Bridge* driver, int pid)
	{
		lock (testedProcesses)
		{
			return testedProcesses.Remove(pid);
		}
	}
}
