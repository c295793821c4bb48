/*
 * Drives the Windows Forms dialogs in process: the main window, the global options pages and the
 * activation dialog. Dialogs helpers find controls by name, answer or close message boxes and
 * switch tab pages. Settings saved through a dialog are checked by opening a fresh dialog on the
 * same page or by loading GlobalSettings directly. The constructor sets the window program as the
 * current app, but SavedJob switches it to the runner, so a test that saves a job sets it back
 * afterwards. The CleansUp base removes saved jobs and folders when each test ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GarsaLio.GalvoNix;
using Xunit;

namespace GarsaLio.Tests
{
    public class WindowTests : CleansUp
    {
        public WindowTests()
        {
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioGuiApp);
        }

        [Fact]
        public void MainWindowListsJobsShowsTheRefusalAndTheJobsMessages()
        {
            SyncConfig config = TestJobs.SavedJob(TestJobs.NewFolder("src"), TestJobs.NewFolder("dst"));
            // SavedJob switched the current app to the runner, so the window program is set again
            // before the job is renamed and saved under that name.
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioGuiApp);
            config.SyncConfigName = "Window job " + config.PairKey;
            config.ResetLastLogPath();
            config.Save(true);
            // The main window is expected to show this log, written at the job's last log path, in
            // its message box once the job is selected.
            File.WriteAllText(config.LastLogPath, "Copied: report.txt" + Environment.NewLine);
            WrapperBase.__r = 0;

            using (frmMain main = new frmMain())
            {
                ListBox jobs = Dialogs.Find<ListBox>(main, "lstJobs");
                // Selecting the job by its name in the list is what makes it the current config
                // that is checked below.
                jobs.SelectedItem = config.SyncConfigName;

                Assert.Contains("Licensing Error: Error Code: -101", Dialogs.Find<Label>(main, "lblLicence").Text);
                Assert.Equal(config.PairKey, frmMain.appDelegate.CurrentConfig.PairKey);
                Assert.Contains("Copied: report.txt", Dialogs.Find<TextBox>(main, "txtMessages").Text);
            }
            config.Delete();
        }

        [Fact]
        public void GeneralTabSavesTheProxyAndRevertBringsItBack()
        {
            using (frmGlobalOptions options = new frmGlobalOptions(0))
            {
                options.Show();
                ComboBox type = Dialogs.Find<ComboBox>(options, "cmbFirewallType");
                // Index 1 of the firewall combo is expected to be Socks, as the reload below reads
                // back FirewallType.Socks.
                type.SelectedIndex = 1;
                Dialogs.Find<TextBox>(options, "txtProxyServer").Text = "proxy.example";
                Dialogs.Find<TextBox>(options, "txtProxyPort").Text = "1080";
                Dialogs.Find<TextBox>(options, "txtProxyUserName").Text = "proxyuser";
                // Saving first makes proxy.example the stored value, so the revert after the edit
                // must bring back that value.
                options.SaveGlobalSettings();
                Dialogs.Find<TextBox>(options, "txtProxyServer").Text = "changed.example";
                Dialogs.Find<Button>(options, "revertButton").PerformClick();
                Assert.Equal("proxy.example", Dialogs.Find<TextBox>(options, "txtProxyServer").Text);

                // Leaving an edited page without saving reverts that page, so the next switch
                // asks nothing.
                Dialogs.Find<TextBox>(options, "txtProxyServer").Text = "changed.example";
                // Leaving the edited page asks one question, and answering No discards the edit.
                // The next switch then shows no box at all.
                Assert.Single(Dialogs.AnswerMessageBoxes(() => Dialogs.Select(options, "tpSMTPSettings"), DialogResult.No));
                Assert.Empty(Dialogs.AnswerMessageBoxes(() => Dialogs.Select(options, "tpAccountLogin")));
            }
            using (frmGlobalOptions options = new frmGlobalOptions(0))
            {
                // A new dialog reads the stored settings, so these asserts show that the save
                // reached storage and not only the controls.
                Assert.Equal(FirewallType.Socks, ((ComboItem<FirewallType>)Dialogs.Find<ComboBox>(options, "cmbFirewallType").SelectedItem).Value);
                Assert.Equal("1080", Dialogs.Find<TextBox>(options, "txtProxyPort").Text);
                Assert.Equal("proxyuser", Dialogs.Find<TextBox>(options, "txtProxyUserName").Text);
            }
            GlobalSettings settings = GlobalSettings.LoadSettings(null);
            // The port is stored as a ushort, so the boxed 1080 must be a ushort for Equal on the
            // object arrays to match.
            Assert.Equal(new object[] { FirewallType.Socks, "proxy.example", (ushort)1080 }, new object[] { settings.FirewallType, settings.ProxyServer, settings.ProxyPort });
        }

        [Fact]
        public void SmtpTabSavesAndTheTestMailReachesTheServer()
        {
            // SmtpListener is a local server. Its port is typed into the form, and the message it
            // received is checked after the test mail.
            using (SmtpListener server = new SmtpListener())
            using (frmGlobalOptions options = new frmGlobalOptions(1))
            {
                options.Show();
                Dialogs.Find<TextBox>(options, "txtLogMailAddress").Text = "admin@example.com";
                Dialogs.Find<TextBox>(options, "txtLogMailFrom").Text = "sync@example.com";
                Dialogs.Find<TextBox>(options, "txtSmtpServer").Text = "127.0.0.1";
                Dialogs.Find<TextBox>(options, "txtSmtpServerPort").Text = server.Port.ToString();
                Dialogs.Find<TextBox>(options, "txtSmtpPassword").Text = "mail secret";

                // AnswerMessageBoxes collects the text of every box shown during the action. The
                // test mail must show exactly one, the success box.
                var shown = Dialogs.AnswerMessageBoxes(() => Dialogs.Find<Button>(options, "btnTestEmail").PerformClick());

                Assert.Equal(new[] { "Email Test Succeeded" }, shown);
                Assert.Contains("Test message from GarsaLio", server.Message);
                // The password is stored encrypted, and decrypting it with the settings key must
                // return the typed text.
                Assert.Equal("mail secret", DataProtector.Decrypt(GlobalSettings.LoadSettings(null).SmtpPass, GlobalSettings.smtpPTKey));
            }
            using (frmGlobalOptions options = new frmGlobalOptions(1))
            {
                Assert.Equal("admin@example.com", Dialogs.Find<TextBox>(options, "txtLogMailAddress").Text);
                Assert.Equal("mail secret", Dialogs.Find<TextBox>(options, "txtSmtpPassword").Text);
                Dialogs.Find<TextBox>(options, "txtLogMailAddress").Text = "not a mail address";

                // An address that is not a mail address is refused with one box and is not saved,
                // so the stored address stays the earlier one.
                var shown = Dialogs.AnswerMessageBoxes(() => options.SaveSmtpSettings());

                Assert.StartsWith("Cannot Save Send Email To:", Assert.Single(shown));
                Assert.Equal("admin@example.com", GlobalSettings.LoadSettings(null).LogMailAddress);

                // A port that is no number is refused when the page is saved on leaving it.
                options.Show();
                Dialogs.Find<TextBox>(options, "txtLogMailAddress").Text = "admin@example.com";
                Dialogs.Find<TextBox>(options, "txtSmtpServerPort").Text = "twenty-five";
                // The refusal is read from the last box shown, since the save question, answered
                // Yes, comes before it.
                shown = Dialogs.AnswerMessageBoxes(() => Dialogs.Select(options, "tpGlobalSettings"), DialogResult.Yes);
                Assert.StartsWith("Cannot Save SMTP Port:", shown.Last());
            }
        }

        [Fact]
        public void LoginAndLocalCredentialTabsSaveAndReload()
        {
            // A random suffix makes the reloaded name differ from anything stored before this
            // test.
            string user = "ann" + Guid.NewGuid().ToString("N").Substring(0, 6), owner = user + " owner";
            using (frmGlobalOptions options = new frmGlobalOptions(2))
            {
                // Each page is saved by answering Yes on leaving it.
                options.Show();
                Dialogs.Find<TextBox>(options, "txtDefLoginUser").Text = user;
                Dialogs.Find<TextBox>(options, "txtDefLoginPass").Text = "ann secret";
                // Switching from the login page to local credentials asks once, and Yes saves the
                // login page.
                Assert.Single(Dialogs.AnswerMessageBoxes(() => Dialogs.Select(options, "tpLocalCredentials"), DialogResult.Yes));
                Dialogs.Find<TextBox>(options, "txtSyncOwnerPassword").Text = owner;
                Assert.Single(Dialogs.AnswerMessageBoxes(() => Dialogs.Select(options, "tpSMTPSettings"), DialogResult.Yes));
            }
            using (frmGlobalOptions options = new frmGlobalOptions(2))
            {
                Assert.Equal(user, Dialogs.Find<TextBox>(options, "txtDefLoginUser").Text);
                Assert.Equal("ann secret", Dialogs.Find<TextBox>(options, "txtDefLoginPass").Text);
            }
            // A new dialog opened on page 3, where the owner field is, shows whether the local
            // credentials page was saved.
            using (frmGlobalOptions options = new frmGlobalOptions(3))
            {
                Assert.Equal(owner, Dialogs.Find<TextBox>(options, "txtSyncOwnerPassword").Text);
            }
            // Inf3 with null must return the owner text saved on the local credentials page.
            Assert.Equal(owner, GarsaLioGlobal.Inf3(null));
        }

        [Fact]
        public void ActivationStaysOpenWithTheEntriesOnEachRefusalAndClosesWithOk()
        {
            // Five attempts of four entries each, in the order of boxes: no password, no e-mail,
            // passwords that differ, e-mails that differ, then all valid.
            string[] entries = { "", "", "", "",   "pw", "pw", "", "",   "pw", "other", "a@example.com", "a@example.com",
                                 "pw", "pw", "a@example.com", "b@example.com",   "pw", "pw", "a@example.com", "a@example.com" };
            string[] boxes = { "tbPass", "tbConfPass", "tbEmail", "tbConfEmail" };
            List<string> warnings = new List<string>();
            List<bool> keptOpen = new List<bool>();
            TFActivation activation = null;
            List<Func<bool>> steps = new List<Func<bool>>();
            // Each attempt first adds a step that fills the open dialog and clicks Activate later
            // through BeginInvoke, so the click does not block the step. The last attempt stops
            // after that step, because a valid entry leaves no warning to close.
            for (int i = 0; i < entries.Length; i += 4)
            {
                int first = i;
                steps.Add(() =>
                {
                    if ((activation = Dialogs.Open<TFActivation>()) == null) return false;
                    for (int b = 0; b < 4; b++) Dialogs.Find<TextBox>(activation, boxes[b]).Text = entries[first + b];
                    activation.BeginInvoke((Action)(() => Dialogs.Find<Button>(activation, "btnActivate").PerformClick()));
                    return true;
                });
                if (first == entries.Length - 4) break;
                // This step closes the warning box, records its text and returns whether a box was
                // there.
                steps.Add(() =>
                {
                    string text = Dialogs.CloseMessageBox();
                    if (text != null) warnings.Add(text);
                    return text != null;
                });
                // This step records whether the same dialog is still open with all four entries
                // just as they were typed.
                steps.Add(() =>
                {
                    keptOpen.Add(Dialogs.Open<TFActivation>() == activation
                        && Enumerable.Range(0, 4).All(b => Dialogs.Find<TextBox>(activation, boxes[b]).Text == entries[first + b]));
                    return true;
                });
            }

            using (frmMain main = new frmMain())
            {
                main.Show();
                // Drive clicks the main window's activate button and then runs the steps in order
                // against the dialogs that open.
                Dialogs.Drive(() => Dialogs.Find<Button>(main, "btnActivate").PerformClick(), steps.ToArray());
            }

            // Each refusal gives its own warning in order, and the dialog stays open with its
            // entries each time. Only the fifth attempt closes it with OK.
            Assert.Equal(new[] { "Please enter a password.", "Please enter an e-mail address.", "The passwords do not match.", "The e-mail addresses do not match." }, warnings);
            Assert.Equal(new[] { true, true, true, true }, keptOpen);
            Assert.Equal(DialogResult.OK, activation.DialogResult);
        }
    }
}
