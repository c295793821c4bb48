/*
 * Runs one scheduled sync for a pair key and blocks until that sync ends. RunSync checks the
 * license, picks a config file, and refuses to start when that config is already running.
 * Otherwise it records the run, starts the sync, then polls every two seconds. The
 * SynchronizationFinished handler sets the static flags that the poll reads, so only that event
 * ends the loop. The result is 0 on success, 1 on any setup failure, and 2 when the sync finished
 * with a nonzero exit code.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Threading;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Security.Principal;
using GarsaLio.GalvoNix;

namespace GarsaLio.GarsaLioRunner
{
	public class RunController
	{
		/// <summary>
		/// Set by the finish handler and read by the polling loop in RunSync. Being static, they
		/// are shared by every RunController in the process and are never reset.
		/// </summary>
		static bool hasCompleted = false;
		static bool isAborted = false;

		[StructLayout(LayoutKind.Sequential)]
		public struct ProfileInfo
		{
			public int dwSize;
			public int dwFlags;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String lpUserName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String lpProfilePath;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String lpDefaultPath;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String lpServerName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public String lpPolicyPath;
			public IntPtr hProfile;
		}

		[DllImport("userenv.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern bool LoadUserProfile(IntPtr hToken, ref ProfileInfo lpProfileInfo);
		[DllImport("Userenv.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern bool UnloadUserProfile(IntPtr hToken, IntPtr lpProfileInfo);



		public int RunSync(string aPairKey, string username, string tmpFolderName)
		{
			string aPath = GarsaLioGlobal.AppFolderPath();
			// The wrapper's app directory is set before checkLicense calls into WrapperBase.
			WrapperBase.rbtp_app_dir = aPath;
			GarsaLioGlobal.WriteAppLogMessage("GarsaLioRunner( v." + GarsaLioGlobal.VersionString() + ") Starting at: " + DateTime.Now.ToString() + " Sync ID: [" + aPairKey + "] user: " + username + " tmpFolder: "+ tmpFolderName, true);

			// A mismatch is only logged. The run continues under the current account, and username
			// is still used to locate the config folder.
			if (!username.Equals(Environment.UserName))
			{
				GarsaLioGlobal.WriteAppLogMessage("GarsaLioRunner failed to acquire credentials for user " + username + ", running as " + Environment.UserName, false);
			}

			if (!checkLicense())
			{
				return 1;
			}
			string aCfgPath = SyncConfig.GetConfigFolderPathForKey(aPairKey, username);
			string aFilePath = null;
			// A temp folder name longer than two characters selects the copy config file. Null,
			// empty or short names such as "ab" load the main config file.
			if ( !string.IsNullOrEmpty(tmpFolderName) && tmpFolderName.Length > 2)
			{
				aFilePath = Path.Combine(aCfgPath, SyncConfig.GetConfigCpyFilenameForKey(aPairKey));
			}
			else
			{
				aFilePath = Path.Combine(aCfgPath, SyncConfig.GetConfigFilenameForKey(aPairKey));
			}

			SyncConfig config = SyncConfig.LoadConfigFromFile(aFilePath);
			if (config == null)
			{
				GarsaLioGlobal.WriteAppLogMessage("failed to load config [" + aPairKey + "] with path: " + aFilePath,false);
				return 1;
			}
			// Even when the copy was read, the config is pointed at the main config file's path
			// from here on.
			config.ConfigFilePath = Path.Combine(aCfgPath, SyncConfig.GetConfigFilenameForKey(aPairKey));
			if (config.IsRunning())
			{
				GarsaLioGlobal.WriteAppLogMessage("Config [" + aPairKey + "] with path: " + aCfgPath + "is running, scheduled run aborted", false);
				return 1;
			}

			// The run bookkeeping is saved before StartSync. LastSyncTime is also the start point
			// for the duration logged when the sync finishes.
			config.LastSyncTime = DateTime.Now;
			config.TmpFolderName = tmpFolderName;
			config.RunNumber++;
			config.ResetLastLogPath();
			config.Save(true);
			// The handler is attached before StartSync, so a finish raised during the start is
			// still caught.
			config.SynchronizationFinished += this.config_SynchronizationFinished;
			config.StartSync(1, 0, null, null);
			GarsaLioGlobal.WriteAppLogMessage("started sync " + config.SyncConfigName + " [" + config.PairKey + "] at " + config.LastSyncTime.ToString(),false);


			// Only the finish handler ends this wait, and up to two seconds can pass after
			// completion before it is noticed.
			while (!hasCompleted)
			{
				Thread.Sleep(2000);
			}
			return (!isAborted ? 0 : 2);
		}

		private void config_SynchronizationFinished(Object sender, SynchronizationFinishedEventArgs e)
		{
			SyncConfig aConfig = (SyncConfig)sender;
			if (aConfig == null)
			{
				return;
			}
			// Whole days count as hours: a run of 25h 3m logs as 25h:3m.
			TimeSpan duration = DateTime.Now.Subtract(aConfig.LastSyncTime);
			string aStatus = "completed";
			// Any nonzero exit code is logged as cancelled and marks the run aborted, so RunSync
			// returns 2.
			if (e.Result.ExitCode != 0)
			{
				aStatus = "cancelled";
				isAborted = true;
			}
			GarsaLioGlobal.WriteAppLogMessage("Config " + aConfig.SyncConfigName + " [" + aConfig.PairKey + "] " + aStatus + " at " + DateTime.Now.ToString() + " Result: " + aConfig.LastRunResult+ " Duration: " + (int)duration.TotalHours + "h:" + duration.Minutes + "m:" + duration.Seconds + "s", false);
			// Set after the log line, so the polling loop exits only once the result has been
			// written.
			hasCompleted = true;
		}


		/// <summary>
		/// GetRL fills aLicenseError, then CanRun must be positive and __rl must equal 111. Either
		/// failure logs a reason, and RunSync then returns 1.
		/// </summary>
		private bool checkLicense()
		{
			string aLicenseError = null;
			string aLicensePath = GarsaLioGlobal.GetLicensePath();
			WrapperBase.GetRL(ref aLicenseError);
			int aLicenseValid = WrapperBase.CanRun();
			if (aLicenseValid <= 0)
			{
				GarsaLioGlobal.WriteAppLogMessage("Licensing Error: " + aLicenseError,false);
				return false;
			}
			if (WrapperBase.__rl != 111)
			{
				GarsaLioGlobal.WriteAppLogMessage("Running GarsaLio Service requires a license!",false);
				GarsaLioGlobal.WriteAppLogMessage("License Directory Searched: " + aLicensePath,false);

				return false;
			}
			return true;
		}

		private static bool CanCallUnmanagedCode
		{
			get
			{
				try
				{
					new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Demand();
				}
				catch
				{
					return false;
				}
				return true;
			}
		}

	}
}
