using System;
using System.IO;
using GarsaLio.GalvoNix;
using Xunit;

namespace GarsaLio.Tests
{
    public class RunnerTests
    {
        [Fact]
        public void WithFewerThanTwoArgumentsPrintsUsageAndExitsZero()
        {
            string output;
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
            Assert.Equal(before, File.ReadAllText(config.ConfigFilePath));
            string log = Path.Combine(GarsaLioGlobal.GetGlobalLogDir("GARSALIO_CRON_SERVICE"), "GarsaLioRunner_" + Environment.UserName + ".log");
            Assert.Contains("Licensing Error: Error Code: -101", File.ReadAllText(log));
        }
    }
}
