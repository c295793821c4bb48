/*
 * Runs sync jobs end to end in this process and checks the target folder, the job's log, its saved
 * state and its run result. Each test builds scratch source and target folders and saves a job for
 * them with SavedJob. It then changes settings on the returned config and calls Run, which blocks
 * until the finished event fires or sixty seconds pass. The CleansUp base removes folders and
 * saved jobs when each test ends. The long runs use sparse 1 GiB files so that a test can act
 * while copying is still going on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GarsaLio.GalvoNix;
using Xunit;

namespace GarsaLio.Tests
{
    public class SyncTests : CleansUp
    {
        public SyncTests()
        {
            // xUnit builds a new instance for each test, so the flag is set before every test's
            // run.
            TestJobs.PassLicence();
        }

        /// <summary>
        /// Three files on two levels: a.txt, b.txt and sub/c.txt. The tests rely on these names and
        /// contents, and on the count of three in the finished log line.
        /// </summary>
        private static string SourceWithFiles()
        {
            string source = TestJobs.NewFolder("src");
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source, "b.txt"), "beta");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "c.txt"), "gamma");
            return source;
        }

        /// <summary>
        /// A source of 1 GiB files (sparse here, copied in full), f0.bin onwards, for runs that last.
        /// </summary>
        private static string SourceWithBigFiles(int count)
        {
            string source = TestJobs.NewFolder("big");
            for (int i = 0; i < count; i++)
            {
                using (FileStream f = File.Create(Path.Combine(source, "f" + i + ".bin")))
                {
                    // 1L << 30 is 1,073,741,824 bytes. The shift is done on a long so that it does
                    // not overflow an int.
                    f.SetLength(1L << 30);
                }
            }
            return source;
        }

        [Fact]
        public void LocalJobCopiesFilesLogsAndSavesTheRunNumber()
        {
            string source = SourceWithFiles(), target = TestJobs.NewFolder("dst");
            SyncConfig config = TestJobs.SavedJob(source, target);
            // RunNumber is changed only on this object, after the job was saved. The last assert
            // reads the job file again to check that 4 reached it.
            config.RunNumber = 4;
            config.ResetLastLogPath();

            SynchronizationFinishedEventArgs e = TestJobs.Run(config);

            Assert.Equal(0, e.Result.ExitCode);
            Assert.Equal(SyncRunResult.Completed, config.LastRunResult);
            Assert.Equal("gamma", File.ReadAllText(Path.Combine(target, "sub", "c.txt")));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
            string log = File.ReadAllText(config.LastLogPath);
            // The log writes relative paths with forward slashes, as sub/c.txt.
            Assert.Contains("Copied: sub/c.txt", log);
            Assert.Contains("Sync finished: 3 file(s) copied", log);
            Assert.Equal(4, SyncConfig.LoadConfigFromFile(config.ConfigFilePath).RunNumber);
        }

        [Fact]
        public void SecondRunCopiesOnlyTheChangedFileAndMirrorDeletes()
        {
            string source = SourceWithFiles(), target = TestJobs.NewFolder("dst");
            SyncConfig config = TestJobs.SavedJob(source, target);
            // With mirror mode on, the second run is expected to remove sub/c.txt from the target
            // once it is gone from the source.
            config.IsMirrorMode = 1;
            TestJobs.Run(config);
            config.ResetLastLogPath();
            // A new run number and log path make the log read below hold only the second run. So
            // a.txt, copied on the first run and unchanged since, must not appear in it.
            config.RunNumber++;
            config.ResetLastLogPath();
            File.WriteAllText(Path.Combine(source, "b.txt"), "beta, changed");
            File.Delete(Path.Combine(source, "sub", "c.txt"));

            TestJobs.Run(config);

            string log = File.ReadAllText(config.LastLogPath);
            Assert.Contains("Copied: b.txt", log);
            Assert.DoesNotContain("Copied: a.txt", log);
            Assert.Equal("beta, changed", File.ReadAllText(Path.Combine(target, "b.txt")));
            Assert.False(File.Exists(Path.Combine(target, "sub", "c.txt")));
            Assert.Contains("Deleted: sub/c.txt", log);
        }

        [Fact]
        public void ExclusionsAndDotFilesAreLeftOut()
        {
            string source = SourceWithFiles(), target = TestJobs.NewFolder("dst");
            File.WriteAllText(Path.Combine(source, ".hidden"), "h");
            File.WriteAllText(Path.Combine(source, "skip.tmp"), "t");
            SyncConfig config = TestJobs.SavedJob(source, target);
            // Each filter removes one entry: .hidden by the dot-file flag, skip.tmp by its
            // extension (given without a dot), a.txt by name and sub by path. That leaves only
            // b.txt.
            config.ExcludeDotFiles = 1;
            config.ExtensionsToExclude = "tmp";
            config.NamesToExclude = "a.txt";
            config.PathsToExclude = "sub";

            TestJobs.Run(config);

            // GetFileSystemEntries lists folders too, so this also shows that sub was not created.
            Assert.Equal(new[] { "b.txt" }, Array.ConvertAll(Directory.GetFileSystemEntries(target), Path.GetFileName));
        }

        [Fact]
        public void MissingSourceFailsWithTheEngineMessage()
        {
            // The source is a path inside a new empty folder, so it never exists.
            SyncConfig config = TestJobs.SavedJob(Path.Combine(TestJobs.NewFolder("gone"), "nothing"), TestJobs.NewFolder("dst"));

            SynchronizationFinishedEventArgs e = TestJobs.Run(config);

            Assert.Equal(SyncRunResult.Failed, config.LastRunResult);
            Assert.Contains("does not exist", e.Result.ErrorMessage);
        }

        [Fact]
        public void AbortByPidStopsALongRunAndIsRunningFollowsThePidFile()
        {
            // Four 1 GiB files take long enough to copy that the abort lands before all of them
            // reach the target.
            string source = SourceWithBigFiles(4), target = TestJobs.NewFolder("dst");
            SyncConfig config = TestJobs.SavedJob(source, target);
            bool runningDuringRun = false;

            TestJobs.Run(config, whileRunning: () =>
            {
                // Polls IsRunning every 100 ms for up to 100 tries, about ten seconds, and stops
                // at the first true. The abort is sent whether or not the job was seen running.
                for (int i = 0; i < 100 && !runningDuringRun; i++)
                {
                    Thread.Sleep(100);
                    runningDuringRun = config.IsRunning();
                }
                config.AbortSyncByPid();
            });

            Assert.True(runningDuringRun);
            // After the finished event, IsRunning must read false again.
            Assert.False(config.IsRunning());
            Assert.Equal(SyncRunResult.Aborted, config.LastRunResult);
            Assert.True(Directory.GetFiles(target).Length < 4);
        }

        [Fact]
        public void DuringARunInTheWindowProgramEachMessageStandsOnItsOwnLine()
        {
            SyncConfig config = TestJobs.SavedJob(SourceWithBigFiles(2), TestJobs.NewFolder("dst"));
            // SavedJob set the runner as the current app, so the window program is set here, after
            // it, for the board to be read as that program sees it.
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioGuiApp);
            string board = null;

            // The board as the main window reads it while the second file is being copied.
            TestJobs.Run(config, whileRunning: () =>
            {
                // Polls every 10 ms, up to 3000 tries (about 30 s), and keeps the first board text
                // that holds a Copied line.
                for (int i = 0; i < 3000 && board == null; i++)
                {
                    Thread.Sleep(10);
                    string text = config.ReadMessageBoard();
                    if (text != null && text.Contains("Copied: "))
                        board = text;
                }
                config.AbortSyncByPid();
            });

            // Exactly three parts are expected, with the Sync header first and a single Copied
            // line second. Two messages run together on one line would fail the count or the
            // match.
            string[] lines = board.Split('\n');
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Sync ", lines[0]);
            // Either file may be the one being copied when the board is read, hence f[01].
            Assert.Matches("^Copied: f[01].bin$", lines[1]);
        }

        [Fact]
        public void RetrieveCopiesTheNamedItemsIntoTheRetrieveFolder()
        {
            string served = TestJobs.NewFolder("hosts");
            // The variable names a local folder in which the test lays out the remote host as a
            // subfolder named for the host, holding data with one.txt, two.txt and docs/three.txt.
            Environment.SetEnvironmentVariable("GARSALIO_SERVED_HOSTS", served);
            string remote = Path.Combine(served, "backup.example", "data");
            Directory.CreateDirectory(Path.Combine(remote, "docs"));
            File.WriteAllText(Path.Combine(remote, "one.txt"), "1");
            File.WriteAllText(Path.Combine(remote, "two.txt"), "2");
            File.WriteAllText(Path.Combine(remote, "docs", "three.txt"), "3");
            SyncConfig config = TestJobs.SavedJob(TestJobs.NewFolder("src"), "/data");
            config.TargetHost = "backup.example";
            config.RemoteProtocol = Protocol.SFTP;
            config.RetrieveFolder = TestJobs.NewFolder("retrieved");
            var items = new Dictionary<string, List<string>>();
            // Items are keyed by remote folder. The list names Destination Root, one.txt and docs,
            // and the asserts expect docs to come over whole while two.txt, which is not named,
            // stays behind.
            items["/data"] = new List<string> { "Destination Root", "one.txt", "docs" };

            // The 1 is Run's isRetrieve argument, and the items are passed on to StartSync.
            TestJobs.Run(config, 1, items);

            Assert.Equal("1", File.ReadAllText(Path.Combine(config.RetrieveFolder, "one.txt")));
            Assert.Equal("3", File.ReadAllText(Path.Combine(config.RetrieveFolder, "docs", "three.txt")));
            Assert.False(File.Exists(Path.Combine(config.RetrieveFolder, "two.txt")));
        }
    }
}
