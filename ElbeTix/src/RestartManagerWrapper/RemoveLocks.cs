using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RestartManagerWrapper
{
    /// <summary>
    /// Major version 6 is Windows Vista. Rstrtmgr.dll, and so the Restart Manager, exists only from
    /// Vista on.
    /// </summary>
    public static class OsVersion
    {
        private static readonly Version ver = Environment.OSVersion.Version;
        public static bool IsVistaOrNewer { get { return 6 <= ver.Major; } }
    }
    
    /// <summary>
    /// Provides access to the Restart Manager API, with the intent of finding processes
    /// that are using a particular resource. In the current implementation, only files are
    /// supported as resources. This is deliberately narrower than the API itself, which can
    /// also support services and applications as resources.
    /// </summary>
    public static class RestartManager
    {
        #region Public methods
        /// <summary>
        /// Determines whether a particular file is locked by any process.
        /// Only works for Windows Vista and higher.
        /// 
        /// Note that this is just a snapshot. A file could be locked by
        /// the time this method returns.
        /// </summary>
        /// <param name="filePath">Path to file to investigate.</param>
        /// <returns>true if file is locked; false otherwise.</returns>
        public static bool IsProcessesUsingFile(string filePath)
        {
            bool isLocked = false;

            foreach (var proc in EnumerateProcessesUsingFiles(new string[] { filePath }))
            {
                if (proc == null) continue;
                // Every process found is disposed here because the caller never sees it. The loop
                // always runs to the end, so the finally block in the enumerator ends the session.
                isLocked = true;
                proc.Dispose();
            }

            return isLocked;
        }
        
        /// <summary>
        /// Enumerates processes (using a Restart Manager session) that are locking
        /// a file. This can be more than one process.
        /// </summary>
        /// <param name="filePath">Source path of file to find processes for.</param>
        /// <returns></returns>
        public static IEnumerable<Process> EnumerateProcessesUsingFile(string filePath)
        {
            return EnumerateProcessesUsingFiles(new string[] { filePath });
        }

        /// <summary>
        /// Enumerates processes (using a Restart Manager session) that are locking
        /// the files. This can be more than one process.
        /// </summary>
        /// <param name="filePaths">Source paths of files to find processes for.</param>
        /// <returns></returns>
        public static IEnumerable<Process> EnumerateProcessesUsingFiles(string[] filePaths)
        {
            // This is an iterator, so nothing runs until the caller enumerates. Empty input and
            // older systems give an empty sequence rather than an error, which reads as "not
            // locked".
            if (filePaths == null || !filePaths.Any()) yield break; // nothing to do
            if (!OsVersion.IsVistaOrNewer) yield break; // not supported

            uint sessionHandle = 0;
            try
            {
                // Each session needs its own key. Format "N" gives 32 hex digits with no hyphens.
                var result = RmStartSession(out sessionHandle, 0, Guid.NewGuid().ToString("N"));
                // Only the resource message goes into the exception, not the returned error code.
                if (result != ERROR_SUCCESS) throw 
                    new Win32Exception(ElbeTix.Properties.Resources.str_Failed_to_start_Restart_Manager);

                // Register the files with the session
                result = RmRegisterResources(sessionHandle,
                            (uint)filePaths.Length, filePaths,
                            0, null,    // no processes
                            0, null     // no services
                            );
                if (result != ERROR_SUCCESS) throw new Win32Exception
                    (ElbeTix.Properties.Resources.str_Failed_to_register_target_files_to);

                // query the session
                uint pnProcInfoNeeded = 0;
                // The first call passes a capacity of 0 and a null array, so RmGetList returns
                // ERROR_MORE_DATA with the needed count.
                uint pnProcInfo = 0;
                RM_PROCESS_INFO[] rgAffectedApps = null;
                uint lpdwRebootReasons = RmRebootReasonNone;
                // note: this is a do..while loop because the first call is just
                // an estimate of how much memory to allocate.
                do
                {
                    // The list can grow between calls, so ERROR_MORE_DATA may come back more than
                    // once. The loop repeats until RmGetList succeeds or fails outright.
                    result = RmGetList(sessionHandle, out pnProcInfoNeeded,
                        ref pnProcInfo, rgAffectedApps, ref lpdwRebootReasons);
                    switch (result)
                    {
                        // A break here leaves only the switch; the while condition then ends the
                        // loop. With no processes, the early break keeps the foreach off a
                        // possibly null array.
                        case ERROR_SUCCESS:
                            // found nothing? get out of here.
                            if (pnProcInfo == 0) break;

                            // produce output
                            foreach (var app in rgAffectedApps.Take((int)pnProcInfo))
                            {
                                Process proc = null;
                                try
                                {
                                    // This throws ArgumentException when the process has exited
                                    // since the list was taken. Such entries are skipped.
                                    proc = Process.GetProcessById((int)app.Process.dwProcessId);
                                }
                                catch (ArgumentException)
                                {
                                    // invalid process -- already closed?
                                }

                                // This yield sits inside the try, so the session stays open while
                                // the caller consumes the results.
                                if (proc != null) yield return proc;
                                proc = null;
                            }

                            break;
                        case ERROR_MORE_DATA:
                            // allocate memory, do it again

                            // Create an array to store the process results
                            rgAffectedApps = new RM_PROCESS_INFO[pnProcInfoNeeded];
                            // This tells RmGetList how many entries the array can take.
                            pnProcInfo = (uint)rgAffectedApps.Length;

                            break;
                        default:
                            throw new Win32Exception(ElbeTix.Properties.Resources.str_Failed_to_get_processes_using_target);
                    }

                } while (result != ERROR_SUCCESS);

            }
            finally
            {
                // This runs when enumeration completes or throws, or when the enumerator is
                // disposed early, for example by leaving a foreach.
                RmEndSession(sessionHandle);
            }
        }
        #endregion Public methods
        #region Restart Manager API explicit declarations
        #region Import of Win32 API in Rstrtmgr.dll

        /// <summary>
        /// Unicode marshalling makes the strings match the wide-character form of the API.
        /// </summary>
        [DllImport("Rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern uint RmStartSession(out uint pSessionHandle,
            int dwSessionFlags, string strSessionKey);

        [DllImport("Rstrtmgr.dll")]
        private static extern uint RmEndSession(uint pSessionHandle);

        [DllImport("Rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern uint RmRegisterResources(uint pSessionHandle,
            UInt32 nFiles, string[] rgsFilenames,
            UInt32 nApplications, RM_UNIQUE_PROCESS[] rgApplications,
            UInt32 nServices, string[] rgsServiceNames);

        [DllImport("Rstrtmgr.dll")]
        private static extern uint RmGetList(uint pSessionHandle,
            out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps,
            ref uint lpdwRebootReasons);

        // enums for the structure below
        private enum RM_APP_TYPE
        {
            RmUnknownApp = 0,
            RmMainWindow = 1,
            RmOtherWindow = 2,
            RmService = 3,
            RmExplorer = 4,
            RmConsole = 5,
            RmCritical = 1000
        }

        // constants for structure below
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;



        /// <summary>
        /// The field order and sizes must match the native RM_PROCESS_INFO. The +1 in SizeConst
        /// leaves room for the terminating null character.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;

            public RM_APP_TYPE ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        /// <summary>
        /// Process ids are reused, so the start time together with the id identifies one process.
        /// </summary>
        private struct RM_UNIQUE_PROCESS
        {
            public uint dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }
        #endregion Win32 API imports
        #region Private constants
        #region Reboot reasons
        /// <summary>
        /// The system can be restarted without affecting the programs that are
        /// using the resource.
        /// </summary>
        private const uint RmRebootReasonNone = 0;
        #endregion Reboot reasons
        #region Error return codes from Win32 API
        private const uint ERROR_SUCCESS = 0;
        private const uint ERROR_MORE_DATA = 234;
        #endregion Error return codes
        #endregion Private constants

        #endregion Restart Manager API explicit declarations
     }
}
