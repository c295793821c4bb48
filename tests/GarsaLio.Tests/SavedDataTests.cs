/*
 * Checks what SyncConfig, GlobalSettings and GarsaLioGlobal write to disk and read back. Job
 * passwords must stay out of the file in plain text. Retrieve definitions are exported and
 * re-imported as new jobs. The SMTP, owner and OEM credentials must survive a save and load.
 * Version two job folders are converted into current jobs. Each test saves through the product
 * code, loads a fresh object, and compares fields, often as object arrays so one Assert.Equal
 * checks many fields element by element.
 */
using System;
using System.IO;
using GarsaLio.GalvoNix;
using Xunit;

namespace GarsaLio.Tests
{
    public class SavedDataTests : CleansUp
    {
        [Fact]
        public void JobPasswordsSurviveSaveAndLoad()
        {
            SyncConfig config = TestJobs.SavedJob(TestJobs.NewFolder("src"), "/remote");
            config.TargetHost = "backup.example";
            config.RemotePassword = "remote secret";
            config.EncryptPassword = "content key";
            Assert.True(config.Save(true));

            SyncConfig loaded = SyncConfig.LoadConfigFromFile(config.ConfigFilePath);

            // The saved file must not contain the password text itself, yet loading restores both
            // passwords.
            Assert.DoesNotContain("remote secret", File.ReadAllText(config.ConfigFilePath));
            Assert.Equal("remote secret", loaded.RemotePassword);
            Assert.Equal("content key", loaded.EncryptPassword);
            // Thirteen arbitrary bytes that the encoder never produced must decode to null rather
            // than throw.
            Assert.Null(DataProtector.DecodeUserInfoString(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 })));
        }

        [Fact]
        public void RetrieveDefinitionExportsAndImportsTheJob()
        {
            SyncConfig config = TestJobs.SavedJob(TestJobs.NewFolder("src"), "/remote/dir");
            config.SyncConfigName = "Nightly backup";
            config.TargetHost = "backup.example";
            config.RemoteUser = "ann";
            config.RemoteProtocol = Protocol.FTP;
            config.RemoteHostPort = 2121;
            config.IsMirrorMode = 1;
            config.EncryptsContents = 1;
            config.SSLMode = ApiStructureBase.RbcSSLModeType.Explicit;
            config.UsePassive = 1;
            config.LoggingLevel = AALoggingLevel.Verbose;
            config.Save(true);
            string error = null, path = null;

            // A positive return means a definition was written; path receives its file and error
            // any message.
            Assert.True(config.ExportRetrieveDefinition(TestJobs.NewFolder("export"), ref error, ref path) > 0);
            // The job is deleted first, so the import must rebuild it from the definition file
            // alone.
            config.Delete();
            SyncConfig imported = SyncConfig.ImportRetrieveDefinition(path, ref error);

            Assert.NotNull(imported);
            Assert.Equal(1, imported.IsRetrieveDefinition);
            // The port is boxed as ushort because boxed values only compare equal with the same
            // type; a boxed int 2121 would not equal the ushort property.
            Assert.Equal(new object[] { "Nightly backup", "backup.example", "ann", "/remote/dir", Protocol.FTP, (ushort)2121, config.PairKey, 1, 1, ApiStructureBase.RbcSSLModeType.Explicit, 1, AALoggingLevel.Verbose },
                new object[] { imported.SyncConfigName, imported.TargetHost, imported.RemoteUser, imported.TargetPath, imported.RemoteProtocol, imported.RemoteHostPort, imported.PairKey, imported.IsMirrorMode, imported.EncryptsContents, imported.SSLMode, imported.UsePassive, imported.LoggingLevel });
            // The import also saved the rebuilt job to a config file of its own.
            Assert.True(File.Exists(imported.ConfigFilePath));
            imported.Delete();

            // A job whose target path is empty.
            SyncConfig noPath = TestJobs.SavedJob(TestJobs.NewFolder("src"), "");
            noPath.TargetHost = "backup.example";
            // An empty target path must not stop the export, and its definition must still import.
            Assert.True(noPath.ExportRetrieveDefinition(TestJobs.NewFolder("export"), ref error, ref path) > 0);
            noPath.Delete();
            imported = SyncConfig.ImportRetrieveDefinition(path, ref error);
            Assert.NotNull(imported);
            imported.Delete();
        }

        [Fact]
        public void ImportOfAFileThatIsNoDefinitionFails()
        {
            string path = Path.Combine(TestJobs.NewFolder("bad"), "x.aardef");
            File.WriteAllText(path, "not a definition");
            string error = null;

            Assert.Null(SyncConfig.ImportRetrieveDefinition(path, ref error));
            // The failed import reports through error, naming the file as no retrieve definition.
            Assert.Contains("is not a retrieve definition", error);
        }
    }

    public class ProtectedSettingsTests : CleansUp
    {
        [Fact]
        public void SmtpPasswordIsProtectedAndBoundToItsPhrase()
        {
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioRunner);
            GlobalSettings settings = GlobalSettings.LoadSettings(null);
            // The SMTP password is stored already encrypted with smtpPTKey as its phrase;
            // LoadSettings(null) then reloads it from disk.
            settings.SmtpPass = DataProtector.Encrypt("mail secret", GlobalSettings.smtpPTKey);
            settings.SaveSettings();

            string stored = GlobalSettings.LoadSettings(null).SmtpPass;

            Assert.Equal("mail secret", DataProtector.Decrypt(stored, GlobalSettings.smtpPTKey));
            // Decrypting with a different phrase, or decrypting forty zero bytes that Encrypt
            // never produced, yields null.
            Assert.Null(DataProtector.Decrypt(stored, "another phrase"));
            Assert.Null(DataProtector.Decrypt(Convert.ToBase64String(new byte[40]), GlobalSettings.smtpPTKey));
        }

        [Fact]
        public void Inf3ReturnsTheSyncOwnersPassword()
        {
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioRunner);
            string owner = Environment.UserName;
            GlobalSettings settings = GlobalSettings.LoadSettings(owner);
            // The owner's password is encrypted with a phrase derived from the owner's name, and
            // Inf3 must return it decrypted.
            settings.Inf3 = DataProtector.Encrypt("owner secret", GlobalSettings.Inf3key(owner));
            settings.SaveSettings();

            Assert.Equal("owner secret", GarsaLioGlobal.Inf3(owner));
        }

        [Fact]
        public void OemLoginIsSavedAndReadBack()
        {
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioRunner);
            // Deleting the OEM file first makes the first read fail, so the later true result can
            // only come from SaveOEMInfo.
            File.Delete(GarsaLioGlobal.GetOEMConfigPath(null));
            string user = "none", pass = "none";
            Assert.False(GarsaLioGlobal.GetOEMInfo(ref user, ref pass));

            Assert.True(GarsaLioGlobal.SaveOEMInfo("oem user", "oem pass"));

            Assert.True(GarsaLioGlobal.GetOEMInfo(ref user, ref pass));
            Assert.Equal("oem user", user);
            Assert.Equal("oem pass", pass);
            // Removed again so that later tests start without an OEM login.
            File.Delete(GarsaLioGlobal.GetOEMConfigPath(null));
        }

        [Fact]
        public void VersionTwoJobsAreConverted()
        {
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioRunner);
            // A random six-character tag keeps these job names apart from any jobs already in the
            // user's config folder.
            string user = Environment.UserName, tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            string v2 = Path.Combine(GarsaLioGlobal.GetAppDataFolder(user), "SyncConfig");
            string localSource = TestJobs.NewFolder("v2src"), localTarget = TestJobs.NewFolder("v2dst");
            WriteV2Job(v2, "Local" + tag, localSource, localTarget, "Mirror", "");
            // The password is encrypted with the same text as the job's PairKey, and the
            // conversion must return it decrypted.
            WriteV2Job(v2, "Remote" + tag, localSource, "sftp://files.example:2222/home/ann/backup", "Normal",
                "<RemoteUser>ann</RemoteUser><UserInfo>" + DataProtector.Encrypt("ann secret", "4711") + "</UserInfo><PairKey>4711</PairKey>");
            // A scheme with no port of its own, and no port given.
            WriteV2Job(v2, "NoPort" + tag, localSource, "scp://files.example/home/ann", "Normal", "");

            int converted = GarsaLioGlobal.ConvertV2DefsToV3(user);
            // The version two folder is removed before the second call, which then finds nothing
            // and must return 0.
            Directory.Delete(v2, true);

            Assert.Equal(3, converted);
            Assert.Equal(0, GarsaLioGlobal.ConvertV2DefsToV3(user));
            SyncConfig local = null, remote = null, noPort = null;
            // Converted jobs land in folders of their own, so each is found by loading every job
            // and matching its tagged name.
            foreach (string dir in Directory.GetDirectories(GarsaLioGlobal.GetConfigPath(user, false)))
            {
                SyncConfig c = SyncConfig.LoadConfig(dir);
                if (c != null && c.SyncConfigName == "Local" + tag) local = c;
                if (c != null && c.SyncConfigName == "Remote" + tag) remote = c;
                if (c != null && c.SyncConfigName == "NoPort" + tag) noPort = c;
            }
            // Deleted before the asserts so a failing assert leaves no converted job behind; the
            // loaded objects stay usable in memory.
            local.Delete();
            remote.Delete();
            noPort.Delete();
            // With no port in the URL, the port stays 0.
            Assert.Equal((ushort)0, noPort.RemoteHostPort);
            Assert.Equal(new object[] { localSource, localTarget, 1 }, new object[] { local.SourcePath, local.TargetPath, local.IsMirrorMode });
            // The URL is split into host, path, protocol and port 2222; SyncMode Normal gives
            // IsMirrorMode 0, whereas Mirror above gives 1.
            Assert.Equal(new object[] { "files.example", "/home/ann/backup", Protocol.SFTP, (ushort)2222, "ann", "ann secret", 0 },
                new object[] { remote.TargetHost, remote.TargetPath, remote.RemoteProtocol, remote.RemoteHostPort, remote.RemoteUser, remote.RemotePassword, remote.IsMirrorMode });
        }

        private static void WriteV2Job(string v2, string name, string source, string target, string mode, string extra)
        {
            // Writes a version two job as folder v2/name holding name.aac, with the XML built by
            // joining strings; extra supplies further elements.
            Directory.CreateDirectory(Path.Combine(v2, name));
            File.WriteAllText(Path.Combine(v2, name, name + ".aac"), "<SyncConfig><SourcePath>" + source + "</SourcePath><TargetPath>" + target
                + "</TargetPath><SyncConfigName>" + name + "</SyncConfigName><SyncMode>" + mode + "</SyncMode>" + extra + "</SyncConfig>");
        }
    }
}
