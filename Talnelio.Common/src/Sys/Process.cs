/*
 * Reports whether any running process matches an executable name. Outside Windows it asks the
 * runtime for processes with that name, minus the extension. On Windows it walks a Toolhelp
 * process snapshot and compares each entry's executable file name, ignoring case, with the full
 * name given, such as "app.exe".
 */
using System;
using System.Runtime.InteropServices;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.Common.Sys
{
	public class Process
	{
		public static bool CheckProcesses(string processName)
		{
			// Outside Windows there is no kernel32 process snapshot: the processes are asked for by name.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(processName)).Length > 0;
			var isRunning = false;
			var handle = IntPtr.Zero;

			try
			{
				handle = Kernel32Dll.CreateToolhelp32Snapshot(CreateToolhelp32SnapshotFlags.TH32CS_SNAPPROCESS, 0);
				var proc = new PROCESSENTRY32();
				// The Win32 API needs dwSize set to the structure size before Process32First will
				// fill the entry.
				proc.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));

				if (Kernel32Dll.Process32First(handle, ref proc) == 0)
				{
					throw (new TalnelioException(@"Error Getting First Process"));
				}

				do
				{
					// The third argument set to true makes the compare ignore case, so "APP.EXE"
					// matches "app.exe".
					if (string.Compare(proc.szExeFile, processName, true) == 0)
					{
						isRunning = true;
						break;
					}
				} while (Kernel32Dll.Process32Next(handle, ref proc) != 0);
			}
			finally
			{
				// This runs on the exception path too, so the snapshot handle is released either
				// way.
				Kernel32Dll.CloseHandle(handle);
			}

			return isRunning;
		}
	}
}
