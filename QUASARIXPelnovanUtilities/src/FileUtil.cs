/*
 * Finds which processes hold a file open by calling the Windows Restart Manager through P/Invoke.
 * WhoIsLocking starts a session and registers the one path. It then calls RmGetList first with no
 * buffer to learn the count, and again with an array of that size. Finally it maps each entry's
 * process id to a Process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace QUASARIX.Pelnovan.Utilities
{
	/// <summary>
	/// Asks the Windows Restart Manager which processes hold a file open. Where the Restart
	/// Manager is missing (any system but Windows) or fails, this throws.
	/// </summary>
	public static class FileUtil
	{
		const int RmRebootReasonNone = 0;
		const int CCH_RM_MAX_APP_NAME = 255;
		const int CCH_RM_MAX_SVC_NAME = 63;
		const int CCH_RM_SESSION_KEY = 32;
		/// <summary>
		/// ERROR_MORE_DATA (234) is the Win32 code RmGetList returns when the array passed in is
		/// too small.
		/// </summary>
		const int ERROR_MORE_DATA = 234;

		/// <summary>
		/// The sequential layouts mirror the native structures, so RmGetList can fill the array in
		/// place. Each name field holds its maximum length plus one for the terminator.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct RM_UNIQUE_PROCESS
		{
			public int dwProcessId;
			public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		struct RM_PROCESS_INFO
		{
			public RM_UNIQUE_PROCESS Process;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
			public string strAppName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
			public string strServiceShortName;
			public int ApplicationType;
			public uint AppStatus;
			public uint TSSessionId;
			[MarshalAs(UnmanagedType.Bool)]
			public bool bRestartable;
		}

		[DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
		static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, StringBuilder strSessionKey);

		[DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
		static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
											  uint nApplications, RM_UNIQUE_PROCESS[] rgApplications,
											  uint nServices, string[] rgsServiceNames);

		[DllImport("rstrtmgr.dll")]
		static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
									[In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

		[DllImport("rstrtmgr.dll")]
		static extern int RmEndSession(uint pSessionHandle);

		/// <summary>
		/// Returns the processes holding the file at path open; a process that ended meanwhile is
		/// left out.
		/// </summary>
		public static List<Process> WhoIsLocking(string path)
		{
			uint handle;
			List<Process> lstProcs = new List<Process>();
			// The key buffer holds 32 characters plus a terminator, and the key is not read
			// afterwards.
			int res = RmStartSession(out handle, 0, new StringBuilder(CCH_RM_SESSION_KEY + 1));
			if (res != 0)
			{
				throw new Exception("Could not begin a Restart Manager session (error " + res + ").");
			}
			try
			{
				uint pnProcInfoNeeded = 0, pnProcInfo = 0, lpdwRebootReasons = RmRebootReasonNone;
				// One file is registered, with no applications or services.
				res = RmRegisterResources(handle, 1, new string[] { path }, 0, null, 0, null);
				if (res != 0)
				{
					throw new Exception("Could not register the file with the Restart Manager (error " + res + ").");
				}
				// With a null array and a count of 0, the call returns ERROR_MORE_DATA and the
				// needed count when some process holds the file. It returns 0 when none does, and
				// the list then stays empty.
				res = RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, null, ref lpdwRebootReasons);
				if (res == ERROR_MORE_DATA)
				{
					RM_PROCESS_INFO[] processInfo = new RM_PROCESS_INFO[pnProcInfoNeeded];
					pnProcInfo = pnProcInfoNeeded;
					res = RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, processInfo, ref lpdwRebootReasons);
					// If the second call fails, for example because the count grew meanwhile, res
					// is nonzero and the loop is skipped. Otherwise pnProcInfo now holds the
					// number of entries written.
					for (int i = 0; res == 0 && i < pnProcInfo; i++)
					{
						try
						{
							// GetProcessById throws ArgumentException for a process that is no
							// longer running, so that entry is dropped.
							lstProcs.Add(Process.GetProcessById(processInfo[i].Process.dwProcessId));
						}
						catch (ArgumentException)
						{
						}
					}
				}
				if (res != 0)
				{
					throw new Exception("Could not list the processes holding the file (error " + res + ").");
				}
			}
			finally
			{
				// The session is ended on every path, including each throw above.
				RmEndSession(handle);
			}
			return lstProcs;
		}
	}
}
