/*
 * Checks for a pair key and username, attaches the pthreads-win32 library for the process, and
 * marks the app as the runner. It then logs the arguments and passes them to
 * RunController.RunSync, and exits the process with the code that run returns.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Security.Principal;
using GarsaLio.GalvoNix;

namespace GarsaLio.GarsaLioRunner
{
	class Program
	{
		[DllImport("pthreadgc2.dll")]  
		static extern void pthread_win32_process_attach_np();
		[DllImport("pthreadgc2.dll")]  
		static extern void pthread_win32_process_detach_np();

		static void Main(string[] args)
		{
			// With fewer than two arguments it prints usage and returns before the native library
			// is attached. The third argument, the temp folder, is optional and becomes null when
			// absent.
			if ( args.Length < 2)
			{
				Console.WriteLine("usage: GarsaLioRunner pair_key username [tmpfolder]");
				return;
			}

			pthread_win32_process_attach_np();

			GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioRunner);
			RunController rc = new RunController();
			GarsaLioGlobal.WriteAppLogMessage("GarsaLioRunner( v." +  GarsaLioGlobal.VersionString() + ") argv1: |" + args[1] + "|  temp dir: |" + ((args.Length > 2) ? args[2] : null) + "| " + Environment.NewLine, true);
			int res = rc.RunSync(args[0], args[1], (args.Length > 2) ? args[2] : null);


			Environment.Exit(res);
		}
	}
}
