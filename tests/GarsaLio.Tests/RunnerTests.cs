/*
 * Checks GarsaLioRunner's exit codes. The usage text and the refused-licence path are tested by
 * starting the real executable. The run path repeats the runner's post-licence steps in this
 * process. A completed run maps to 0 and an aborted one to 2.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using GarsaLio.GarsaLioRunner;
using GarsaLio.GalvoNix;
using Xunit;

namespace GarsaLio.Tests
{
    public class RunnerTests : CleansUp
    {
        [Fact]
        public void WithFewerThanTwoArgumentsPrintsUsageAndExitsZero()
        {
            string output;
            // One argument is fewer than the two required, so the runner prints its usage and
            // exits with 0.
            Assert.Equal(0, TestJobs.RunProgram("GarsaLioRunner.exe", "12345", out output));
            Assert.Contains("usage: GarsaLioRunner pair_key username", output);
        }

        [Fact]
        public void RefusedLicenceIsLoggedAndLeavesTheJobUntouched()
        {
            SyncConfig config = TestJobs.SavedJob(TestJobs.NewFolder("src"), TestJobs.NewFolder("dst"));
            string before = File.ReadAllText(config.ConfigFilePath);
            string output;

            int exitCode = TestJobs.RunProgram("GarsaLioRunner.exe", config.PairKey + " " + Environment.UserName, out output);

            Assert.Equal(1, exitCode);
            // The job file's text must be unchanged, so the refused run neither stamped nor saved
            // the job.
            Assert.Equal(before, File.ReadAllText(config.ConfigFilePath));
            string log = Path.Combine(GarsaLioGlobal.GetGlobalLogDir("GARSALIO_CRON_SERVICE"), "GarsaLioRunner_" + Environment.UserName + ".log");
            Assert.Contains("Licensing Error: Error Code: -101", File.ReadAllText(log));
        }
    
        /// <summary>
        /// RunSync's steps after its licence check, with RunController's own finish handler.
        /// </summary>
        private static int RunAsTheRunnerDoes(string source)
        {
            SyncConfig saved = TestJobs.SavedJob(source, TestJobs.NewFolder("dst"));
            string file = Path.Combine(SyncConfig.GetConfigFolderPathForKey(saved.PairKey, null), SyncConfig.GetConfigFilenameForKey(saved.PairKey));
            SyncConfig config = SyncConfig.LoadConfigFromFile(file);
            Assert.False(config.IsRunning());
            config.LastSyncTime = DateTime.Now;
            config.RunNumber++;
            config.ResetLastLogPath();
            config.Save(true);
            // RunController keeps these flags in static fields; they are reset so each call starts
            // clean instead of seeing the previous run's values.
            FieldInfo hasCompleted = typeof(RunController).GetField("hasCompleted", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo isAborted = typeof(RunController).GetField("isAborted", BindingFlags.NonPublic | BindingFlags.Static);
            hasCompleted.SetValue(null, false);
            isAborted.SetValue(null, false);
            // The private finish handler of a fresh RunController is bound by name, so the flags
            // below are set by the same code the runner uses.
            config.SynchronizationFinished += (SynchronizationFinishedEventHandler)Delegate.CreateDelegate(
                typeof(SynchronizationFinishedEventHandler), new RunController(), "config_SynchronizationFinished");
            SynchronizationContext.SetSynchronizationContext(null);

            config.StartSync(1, 0, null, null);

            // Waits at most 600 × 100 ms, that is 60 seconds, for the handler to set hasCompleted.
            for (int i = 0; i < 600 && !(bool)hasCompleted.GetValue(null); i++)
            {
                Thread.Sleep(100);
            }
            // The fresh job's RunNumber, incremented once before StartSync, must read back from
            // disk as 1.
            Assert.Equal(1, SyncConfig.LoadConfigFromFile(file).RunNumber);
            // 0 when the handler flagged no abort, otherwise 2.
            return !(bool)isAborted.GetValue(null) ? 0 : 2;
        }

        [Fact]
        public void RunnerSequenceGivesZeroForACompletedRunAndTwoForAFailedOne()
        {
            TestJobs.PassLicence();
            string source = TestJobs.NewFolder("src");
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");

            Assert.Equal(0, RunAsTheRunnerDoes(source));
            // A source folder that does not exist makes the run abort, so the result is 2.
            Assert.Equal(2, RunAsTheRunnerDoes(Path.Combine(source, "missing")));
        }
    }
}
