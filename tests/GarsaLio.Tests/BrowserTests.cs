/*
 * Drives the main window's browse and retrieve dialogs against a local folder tree that
 * GARSALIO_SERVED_HOSTS serves as hosts. It checks what the dialogs list, create, save and copy.
 * Each test saves a job whose target host names a served subfolder, or a missing one, and opens a
 * new frmMain on it. Dialogs.Drive runs the window's action together with a series of steps that
 * each return a bool. The waiting steps return false until the tree holds the expected nodes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GarsaLio.GalvoNix;
using Xunit;

namespace GarsaLio.Tests
{
    public class BrowserTests : CleansUp
    {
        private string served;
        private SyncConfig config;
        private frmMain main;

        public BrowserTests()
        {
            TestJobs.PassLicence();
            served = TestJobs.NewFolder("hosts");
            Environment.SetEnvironmentVariable("GARSALIO_SERVED_HOSTS", served);
            // The tree assertions and the retrieve test expect this layout: docs/a/in-a.txt,
            // docs/b, docs/x.txt and music.
            string host = Path.Combine(served, "files.example");
            Directory.CreateDirectory(Path.Combine(host, "docs", "a"));
            Directory.CreateDirectory(Path.Combine(host, "docs", "b"));
            Directory.CreateDirectory(Path.Combine(host, "music"));
            File.WriteAllText(Path.Combine(host, "docs", "a", "in-a.txt"), "A");
            File.WriteAllText(Path.Combine(host, "docs", "x.txt"), "X");
        }

        private void OpenMainWindowOn(string targetHost)
        {
            // The job's target path /docs is where the retrieve dialog opens, so its root lists a,
            // b and x.txt.
            config = TestJobs.SavedJob(TestJobs.NewFolder("src"), "/docs");
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioGuiApp);
            config.TargetHost = targetHost;
            config.RemoteUser = "ann";
            config.RemoteProtocol = Protocol.SFTP;
            config.RetrieveFolder = TestJobs.NewFolder("retrieved");
            config.SyncConfigName = "Browse " + config.PairKey;
            config.Save(true);
            main = new frmMain();
            // Selecting the job by name makes it current through frmMain's selection handler.
            Dialogs.Find<ListBox>(main, "lstJobs").SelectedItem = config.SyncConfigName;
        }

        private static TreeView Tree()
        {
            RemoteBrowseFolder browser = Dialogs.Open<RemoteBrowseFolder>();
            return browser == null ? null : Dialogs.Find<TreeView>(browser, "tvwFolders");
        }

        private static bool Loaded(TreeNode node, params string[] names)
        {
            // A node counts as loaded once it holds every named child and no child named dummyNode
            // remains.
            return node != null && names.All(n => node.Nodes.ContainsKey(n)) && !node.Nodes.ContainsKey("dummyNode");
        }

        /// <summary>
        /// Clicks after the step returns, so that a dialog the click opens can be driven too.
        /// </summary>
        private static bool Click(string button)
        {
            RemoteBrowseFolder browser = Dialogs.Open<RemoteBrowseFolder>();
            // Returning true at once lets the next step run, while the queued click runs later on
            // the dialog's thread.
            browser.BeginInvoke((Action)(() => Dialogs.Find<Button>(browser, button).PerformClick()));
            return true;
        }

        [Fact]
        public void ListsTheHomeFoldersExpandsAndSavesTheChosenTarget()
        {
            OpenMainWindowOn("files.example");
            TreeNode root = null, docs = null;

            // The chosen target is folder a under docs, so the saved path is /docs/a; x.txt does
            // not appear, since the target browser lists no files.
            Dialogs.Drive(main.BrowseTarget,
                () => Tree() != null && Tree().Nodes.Count > 0 && Loaded(root = Tree().Nodes[0], "docs", "music"),
                () => { (docs = root.Nodes["docs"]).Expand(); return true; },
                () => Loaded(docs, "a", "b"),
                () => { Tree().SelectedNode = docs.Nodes["a"]; return Click("btnOk"); });

            Assert.False(docs.Nodes.ContainsKey("x.txt"));
            Assert.Equal("/docs/a", SyncConfig.LoadConfigFromFile(config.ConfigFilePath).TargetPath);
            main.Dispose();
        }

        [Fact]
        public void NewFolderIsCreatedOnTheHostAndSelected()
        {
            OpenMainWindowOn("files.example");
            // Each answer step waits for the new-folder prompt, fills in the name and closes the
            // prompt with OK.
            Func<string, Func<bool>> answer = name => () =>
            {
                CreateNewRemoteFolder ask = Dialogs.Open<CreateNewRemoteFolder>();
                if (ask == null) return false;
                ask.FolderName = name;
                ask.DialogResult = DialogResult.OK;
                return true;
            };

            // Music is selected so that the folder is created inside it; the empty name creates
            // nothing, as the final assertion finds only new under music.
            Dialogs.Drive(main.BrowseTarget,
                () => Tree() != null && Tree().Nodes.Count > 0 && Loaded(Tree().Nodes[0], "docs"),
                () => { Tree().SelectedNode = Tree().Nodes[0].Nodes["music"]; return Click("btnRetrieveAll"); },
                answer(""),
                () => Click("btnRetrieveAll"),
                answer("new"),
                () => Tree().SelectedNode != null && Tree().SelectedNode.Name == "new",
                () => Click("btnCancel"));

            Assert.Equal(new[] { "new" }, Directory.GetDirectories(Path.Combine(served, "files.example", "music")).Select(Path.GetFileName));
            main.Dispose();
        }

        [Fact]
        public void RetrieveCopiesTheCheckedItems()
        {
            OpenMainWindowOn("files.example");
            bool rootChecked = true, cancelEnabled = false;
            string noneChecked = null;

            Dialogs.Drive(main.Retrieve,
                () => Tree() != null && Tree().Nodes.Count > 0 && Loaded(Tree().Nodes[0], "a", "b", "x.txt"),
                // Checking the root is called off on its warning.
                () =>
                {
                    // Checking the root through BeginInvoke lets the next step close the warning
                    // that it raises.
                    Dialogs.Open<RemoteBrowseFolder>().BeginInvoke((Action)(() => Tree().Nodes[0].Checked = true));
                    return true;
                },
                () => Dialogs.CloseMessageBox(DialogResult.Cancel) != null,
                // Ok after Uncheck All says that nothing is checked, and the dialog stays usable.
                () =>
                {
                    // Read after the Cancel, this is expected to be false, since cancelling the
                    // warning undoes the root check.
                    rootChecked = Tree().Nodes[0].Checked;
                    Tree().Nodes[0].Nodes["a"].Checked = true;
                    Click("btnUncheckAll");
                    return Click("btnOk");
                },
                () => (noneChecked = Dialogs.CloseMessageBox()) != null,
                () =>
                {
                    cancelEnabled = Dialogs.Find<Button>(Dialogs.Open<RemoteBrowseFolder>(), "btnCancel").Enabled;
                    Tree().Nodes[0].Nodes["a"].Checked = true;
                    Tree().Nodes[0].Nodes["x.txt"].Checked = true;
                    return Click("btnOk");
                });
            Assert.False(rootChecked);
            Assert.NotNull(noneChecked);
            Assert.True(cancelEnabled);
            SyncConfig job = frmMain.appDelegate.CurrentConfig;
            // The retrieve goes on after the dialog closes, so messages are pumped until the job
            // stops before its result and files are checked.
            Dialogs.PumpUntil(() => job.IsNotRunningInGUI());

            Assert.Equal(SyncRunResult.Completed, job.LastRunResult);
            Assert.Equal("A", File.ReadAllText(Path.Combine(config.RetrieveFolder, "a", "in-a.txt")));
            Assert.Equal("X", File.ReadAllText(Path.Combine(config.RetrieveFolder, "x.txt")));
            // Folder b was never checked, so it is not copied; checked items keep their paths
            // relative to /docs.
            Assert.False(Directory.Exists(Path.Combine(config.RetrieveFolder, "b")));
            main.Dispose();
        }

        [Fact]
        public void AnUnservedHostCannotBeReached()
        {
            OpenMainWindowOn("nohost.example");
            string shown = null, status = null;

            Dialogs.Drive(main.BrowseTarget, () =>
            {
                // The status is read when the error box appears, while the dialog still shows the
                // connecting message.
                status = Dialogs.Find<TextBox>(Dialogs.Open<RemoteBrowseFolder>(), "statusText").Text;
                return (shown = Dialogs.CloseMessageBox()) != null;
            });

            Assert.Equal("Connecting to nohost.example", status);
            Assert.StartsWith("Could not connect to ann@nohost.example: Could not connect to host nohost.example", shown);
            // After the error, the browser dialog has closed by itself.
            Assert.Null(Dialogs.Open<RemoteBrowseFolder>());
            main.Dispose();
        }
    }
}
