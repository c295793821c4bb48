using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GarsaLio.GalvoNix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarsaLio.Tests
{
    /// <summary>
    /// The base of the test classes: what a test made goes when it ends.
    /// </summary>
    public abstract class CleansUp : IDisposable
    {
        public void Dispose()
        {
            TestJobs.CleanUp();
        }
    }

    /// <summary>
    /// Helpers shared by the tests: scratch folders, saved jobs, and runs of the built programs.
    /// </summary>
    public static class TestJobs
    {
        private static System.Collections.Generic.List<Action> made = new System.Collections.Generic.List<Action>();

        /// <summary>
        /// Removes the folders and jobs that the test made.
        /// </summary>
        public static void CleanUp()
        {
            foreach (Action remove in made)
            {
                try
                {
                    remove();
                }
                catch (IOException)
                {
                }
            }
            made.Clear();
        }

        public static string NewFolder(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "garsalio-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            made.Add(() => Directory.Delete(path, true));
            return path;
        }

        /// <summary>
        /// The run check behind the licence is passed by the test itself; the engine refuses it.
        /// </summary>
        public static void PassLicence()
        {
            WrapperBase.__r = 1;
        }

        public static SyncConfig SavedJob(string source, string target)
        {
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioRunner);
            SyncConfig config = new SyncConfig();
            config.SourcePath = source;
            config.TargetPath = target;
            config.PairKey = "9" + Guid.NewGuid().GetHashCode().ToString().Replace("-", "");
            Assert.True(config.Save(true));
            made.Add(config.Delete);
            return config;
        }

        /// <summary>
        /// Runs the job in this process and waits for its end.
        /// </summary>
        public static SynchronizationFinishedEventArgs Run(SyncConfig config, int isRetrieve = 0,
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> items = null,
            Action whileRunning = null)
        {
            SynchronizationFinishedEventArgs finished = null;
            ManualResetEvent done = new ManualResetEvent(false);
            SynchronizationFinishedEventHandler handler = (s, e) => { finished = e; done.Set(); };
            config.SynchronizationFinished += handler;
            // As in GarsaLioRunner, the events come on pool threads.
            SynchronizationContext.SetSynchronizationContext(null);
            config.StartSync(0, isRetrieve, items, null);
            whileRunning?.Invoke();
            Assert.True(done.WaitOne(60000), "the run did not finish");
            config.SynchronizationFinished -= handler;
            return finished;
        }

        public static string ProgramFolder
        {
            get { return Path.GetDirectoryName(typeof(TestJobs).Assembly.Location); }
        }

        /// <summary>
        /// Starts a built program under Mono as its users do, and returns its exit code.
        /// </summary>
        public static int RunProgram(string exe, string arguments, out string output)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramFolder, exe) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = ProgramFolder;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process process = Process.Start(info);
            output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));
            return process.ExitCode;
        }
    }
}
