/*
 * Builds the main window in code: a list of saved sync jobs, a read-only box with the selected
 * job's messages, a licence line and a row of buttons that open the other dialogs. The constructor
 * loads the global settings, checks the licence and loads the jobs in that order. It then starts a
 * one-second timer that refreshes the messages. Selecting a job stores it in the static
 * appDelegate.CurrentConfig. The browse, retrieve and schedule actions read it and do nothing when
 * no job is selected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using GarsaLio.GalvoNix;
using GarsaLio.Schedule;

namespace GarsaLio
{
    /// <summary>
    /// The main window: the user's saved sync jobs, the selected job's messages, and the dialogs
    /// for the options, the licence activation, the remote folders and the schedule.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Being static, it makes the selected job reachable without a frmMain instance, as the
        /// tests read it through frmMain.appDelegate.CurrentConfig.
        /// </summary>
        public static GarsaLioFrontEnd appDelegate = new GarsaLioFrontEnd();

        private ListBox lstJobs;
        private TextBox txtMessages;
        private Label lblLicence;
        private Timer refreshTimer;
        /// <summary>
        /// Parallel to lstJobs.Items: item i of the list box is jobs[i], which the selection
        /// handler relies on.
        /// </summary>
        private List<SyncConfig> jobs = new List<SyncConfig>();
        private string licenceError;

        public frmMain()
        {
            Text = Properties.Resources.ApplicationTitle;
            ClientSize = new System.Drawing.Size(640, 420);

            lblLicence = new Label();
            lblLicence.Name = "lblLicence";
            lblLicence.Dock = DockStyle.Top;
            lblLicence.Height = 40;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 34;
            buttons.Controls.Add(NewButton("btnOptions", Options.Caption, delegate { ShowOptions(); }));
            buttons.Controls.Add(NewButton("btnActivate", Properties.Resources.LicActivate, delegate { new TFActivation().ShowDialog(this); }));
            buttons.Controls.Add(NewButton("btnBrowse", Properties.Resources.RemoteFolderBrowse_Title, delegate { BrowseTarget(); }));
            buttons.Controls.Add(NewButton("btnRetrieve", Properties.Resources.RemoteFolderBrowse_Retrieve, delegate { Retrieve(); }));
            buttons.Controls.Add(NewButton("btnSchedule", ScheduleResource.WindowCaption, delegate { EditSchedule(); }));
            lstJobs = new ListBox();
            lstJobs.Name = "lstJobs";
            lstJobs.Dock = DockStyle.Left;
            lstJobs.Width = 220;
            lstJobs.SelectedIndexChanged += new EventHandler(lstJobs_SelectedIndexChanged);
            txtMessages = new TextBox();
            txtMessages.Name = "txtMessages";
            txtMessages.Dock = DockStyle.Fill;
            txtMessages.Multiline = true;
            txtMessages.ReadOnly = true;
            txtMessages.ScrollBars = ScrollBars.Both;
            // Docked controls are laid out in reverse order of adding, so txtMessages, added
            // first, fills whatever space the list, the button row and the licence label leave.
            Controls.AddRange(new Control[] { txtMessages, lstJobs, buttons, lblLicence });

            GarsaLioFrontEnd.GlobalSettings = GlobalSettings.LoadSettings(null);
            CheckLicence();
            LoadJobs();

            refreshTimer = new Timer();
            refreshTimer.Interval = 1000;
            // Each tick passes false, so the text is rewritten only when the current config
            // reports new messages.
            refreshTimer.Tick += delegate { RefreshMessages(false); };
            refreshTimer.Start();
        }

        private Button NewButton(string name, string text, EventHandler click)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            return button;
        }

        /// <summary>
        /// The licence check of every start, as GarsaLioRunner makes it.
        /// </summary>
        private void CheckLicence()
        {
            // GetRL fills licenceError through the ref argument; that message is shown only when
            // CanRun returns zero or less.
            WrapperBase.GetRL(ref licenceError);
            if (WrapperBase.CanRun() > 0)
            {
                lblLicence.Text = WrapperBase.ExpiryString;
            }
            else
            {
                lblLicence.Text = "Licensing Error: " + licenceError;
            }
        }

        /// <summary>
        /// The dialogs that work through the engine open only when the licence lets it run.
        /// </summary>
        private bool CanUseEngine()
        {
            if (WrapperBase.CanRun() > 0)
            {
                return true;
            }
            // The warning repeats the licence line, which holds the expiry string or the error
            // that CheckLicence set.
            MessageBox.Show(this, lblLicence.Text, Properties.Resources.AlertBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        public void LoadJobs()
        {
            // Both lists are cleared together so that their indexes stay parallel.
            jobs.Clear();
            lstJobs.Items.Clear();
            string[] dirs = GarsaLioGlobal.LoadSavedSyncConfigs(null);
            // A null folder list counts as empty, and a folder whose config does not load is
            // skipped and gets no list entry.
            foreach (string dir in dirs ?? new string[0])
            {
                SyncConfig config = SyncConfig.LoadConfig(dir);
                if (config != null)
                {
                    jobs.Add(config);
                    lstJobs.Items.Add(config.SyncConfigName);
                }
            }
            if (lstJobs.Items.Count > 0)
            {
                // Selecting the first job fires the selection handler, so a job is current and its
                // messages appear as soon as the list loads.
                lstJobs.SelectedIndex = 0;
            }
        }

        private void lstJobs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected, which clears the current job.
            appDelegate.CurrentConfig = (lstJobs.SelectedIndex >= 0) ? jobs[lstJobs.SelectedIndex] : null;
            RefreshMessages(true);
        }

        private void RefreshMessages(bool always)
        {
            SyncConfig config = appDelegate.CurrentConfig;
            if (config == null)
            {
                txtMessages.Text = "";
                return;
            }
            // After a selection change, always is true, so the new job's board is shown even with
            // nothing new; DidDisplay then marks it as displayed.
            if (config.NeedsDisplay() || always)
            {
                txtMessages.Text = config.ReadMessageBoard();
                config.DidDisplay();
            }
        }

        private void ShowOptions()
        {
            new frmGlobalOptions(0).ShowDialog(this);
        }

        /// <summary>
        /// A browser of the selected job's remote end.
        /// </summary>
        private RemoteBrowsing JobBrowsing(bool isRetrieve)
        {
            SyncConfig config = appDelegate.CurrentConfig;
            RemoteBrowsing browsing = new RemoteBrowsing(isRetrieve);
            // Copies the current config's connection fields; it expects a job to be selected,
            // which both callers check first.
            browsing._tmpHost = config.TargetHost;
            browsing._tmpProtocol = config.RemoteProtocol;
            browsing._tmpPort = config.RemoteHostPort;
            browsing._tmpUser = config.RemoteUser;
            browsing._tmpPass = config.RemotePassword;
            browsing._tmpSSLMode = config.SSLMode;
            browsing._tmpUsePassive = config.UsePassive;
            browsing._remoteEncoding = config.RemoteCharacterEncoding;
            browsing._tmpHashKey = config.HashKey();
            return browsing;
        }

        /// <summary>
        /// Chooses the selected job's destination folder on its remote end.
        /// </summary>
        public void BrowseTarget()
        {
            SyncConfig config = appDelegate.CurrentConfig;
            if (config == null || config.IsLocalTarget() || !CanUseEngine())
            {
                return;
            }
            RemoteBrowseFolder browser = new RemoteBrowseFolder(false, false, true, false, false, false, false);
            browser.RemoteBrowsing = JobBrowsing(false);
            // The chosen path is read from the tree while the dialog still shows it.
            string chosenPath = null;
            browser.FormClosing += delegate
            {
                if (browser.DialogResult == DialogResult.OK)
                    chosenPath = browser.SelectedPath;
            };
            if (browser.ShowDialog(this) == DialogResult.OK)
            {
                // The new target is written to the job's config only when the dialog ends with OK.
                config.TargetPath = chosenPath;
                config.Save(true);
            }
            // However the dialog ended, the browser's connection is released.
            browser.RemoteBrowsing.Dispose();
        }

        /// <summary>
        /// Retrieves chosen items of the selected job's remote end into its retrieve folder.
        /// </summary>
        public void Retrieve()
        {
            SyncConfig config = appDelegate.CurrentConfig;
            if (config == null || config.IsLocalTarget() || !CanUseEngine())
            {
                return;
            }
            RemoteBrowseFolder browser = new RemoteBrowseFolder(false, false, false, true, true, false, false);
            RemoteBrowsing browsing = JobBrowsing(true);
            // The browser opens at the job's target path, which serves both as the path to load
            // and as the root shown.
            browsing.rawPathToLoad = config.TargetPath;
            browser.BrowserRootPath = config.TargetPath;
            browser.RemoteBrowsing = browsing;
            browser.ShowDialog(this);
            // The connection is released once the dialog has closed, whatever its result.
            browsing.Dispose();
        }

        public void EditSchedule()
        {
            if (appDelegate.CurrentConfig != null)
            {
                // Unlike browsing and retrieving, the schedule dialog opens without a licence
                // check.
                new frmScheduleSettings(appDelegate.CurrentConfig).ShowDialog(this);
            }
        }

        /// <summary>
        /// Whether an OEM login is saved; reload reads it again.
        /// </summary>
        public static bool HasOEMLogin(bool reload)
        {
            // The user name and password read here are discarded; only the boolean result of
            // GetOEMInfo is cached in the static field.
            if (reload || hasOEMLogin == null)
            {
                string user = null, pass = null;
                hasOEMLogin = GarsaLioGlobal.GetOEMInfo(ref user, ref pass);
            }
            return hasOEMLogin.Value;
        }
        private static bool? hasOEMLogin;

        /// <summary>
        /// Opens the address in the system's browser.
        /// </summary>
        public static void RunHTML(string url)
        {
            try
            {
                // Process.Start hands the address to the shell; a failure is only traced, so the
                // caller sees no error.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Cannot open " + url + ": " + ex.Message);
            }
        }
    }
}
