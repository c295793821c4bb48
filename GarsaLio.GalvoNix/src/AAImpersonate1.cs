using System;
using System.Diagnostics;
using System.Security;
using System.Text;

namespace AAImpersonate
{
    /// <summary>
    /// Starts a program under another account, so a scheduled sync runs as the job's owner.
    /// </summary>
    public class AAImpersonate1
    {
        /// <summary>
        /// Runs commandLine (the program, then its arguments) as user and waits for it. Returns
        /// the process's exit code, or 1 when it could not be started; stdOut receives what it
        /// printed.
        /// </summary>
        public static int AACreateProcessAsUser(string commandLine, string user, string domain, string password, out StringBuilder stdOut)
        {
            stdOut = new StringBuilder();
            string fileName = commandLine.Trim();
            string arguments = "";
            int split = fileName.IndexOf(' ');
            if (split > 0)
            {
                arguments = fileName.Substring(split + 1);
                fileName = fileName.Substring(0, split);
            }
            try
            {
                SecureString securePassword = new SecureString();
                foreach (char c in password ?? "")
                {
                    securePassword.AppendChar(c);
                }
                Process process = new Process();
                process.StartInfo.FileName = fileName;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.UserName = user;
                process.StartInfo.Domain = domain;
                process.StartInfo.Password = securePassword;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                stdOut.Append(process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Exception ex)
            {
                stdOut.Append(ex.Message);
                return 1;
            }
        }
    }
}
