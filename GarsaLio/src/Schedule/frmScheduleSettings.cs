/*
 * Edits the schedule of one SyncConfig in a fixed dialog. A combo box picks one of four period
 * panels, a time picker sets the time of day, and only the chosen panel is visible in the shared
 * host panel. The combo items, the panels array and the type array used when loading are all
 * indexed by the same position, so their order must match. On OK the chosen panel validates and
 * builds the settings, which replace every schedule job of the config before it is saved.
 */
using System;
using System.Windows.Forms;
using GarsaLio.GalvoNix;

namespace GarsaLio.Schedule
{
    /// <summary>
    /// The schedule of one sync job: its type (one of the four panels) and time of day. OK stores
    /// it as the job's schedule and saves the job.
    /// </summary>
    public class frmScheduleSettings : Form
    {
        private SyncConfig config;
        private ComboBox cmbPeriod;
        private DateTimePicker dtpStartTime;
        private Panel pnlSettings;
        /// <summary>
        /// In step with cmbPeriod's items: Once, MinHour, Weekly, Monthly.
        /// </summary>
        private SchedulePeriodControl[] panels;

        public frmScheduleSettings(SyncConfig config)
        {
            this.config = config;
            Text = ScheduleResource.WindowCaption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(330, 340);

            Label lblScheduleTask = new Label();
            lblScheduleTask.Text = ScheduleResource.lblScheduleTask;
            lblScheduleTask.SetBounds(12, 15, 90, 20);
            cmbPeriod = new ComboBox();
            cmbPeriod.Name = "cmbPeriod";
            cmbPeriod.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPeriod.SetBounds(105, 12, 210, 21);
            Label lblStartTime = new Label();
            lblStartTime.Text = ScheduleResource.lblStartTime;
            lblStartTime.SetBounds(12, 44, 90, 20);
            dtpStartTime = new DateTimePicker();
            dtpStartTime.Name = "dtpStartTime";
            dtpStartTime.Format = DateTimePickerFormat.Custom;
            dtpStartTime.CustomFormat = "HH:mm";
            dtpStartTime.ShowUpDown = true;
            dtpStartTime.SetBounds(105, 41, 80, 20);
            pnlSettings = new Panel();
            pnlSettings.SetBounds(12, 72, 306, 224);
            Button btnOk = new Button();
            btnOk.Name = "btnOk";
            btnOk.Text = ScheduleResource.btnOk;
            btnOk.SetBounds(162, 305, 75, 23);
            btnOk.Click += new EventHandler(btnOk_Click);
            Button btnCancel = new Button();
            btnCancel.Text = ScheduleResource.btnCancel;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(243, 305, 75, 23);
            Controls.AddRange(new Control[] { lblScheduleTask, cmbPeriod, lblStartTime, dtpStartTime, pnlSettings, btnOk, btnCancel });
            CancelButton = btnCancel;

            panels = new SchedulePeriodControl[] { new OnceSettings(), new MinHourSettings(), new WeeklySettings(), new MonthlySettings() };
            cmbPeriod.Items.AddRange(new object[] { ScheduleResource.option_period_Once, ScheduleResource.option_period_MinHour,
                ScheduleResource.option_period_Weekly, ScheduleResource.option_period_Monthly });
            foreach (SchedulePeriodControl panel in panels)
            {
                panel.Visible = false;
                // Date-range panels get a fresh DateStartEndSettings before any saved job is
                // loaded into them.
                if (panel is ISupportDateStartEnd)
                {
                    ((ISupportDateStartEnd)panel).DateStartEndSettings = new DateStartEndSettings();
                }
                pnlSettings.Controls.Add(panel);
            }

            // An existing schedule is loaded into the panel of its type.
            int selected = 2;
            // Without a saved job, the time picker starts at the current hour and minute and the
            // Weekly panel, index 2, is chosen.
            dtpStartTime.Value = DateTime.Today.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute);
            if (config.ScheduleJobs.Count > 0)
            {
                ScheduleJob job = config.ScheduleJobs[0];
                Type[] kinds = { typeof(ScheduleOnce), typeof(ScheduleMinuteHour), typeof(ScheduleWeekly), typeof(ScheduleMonthly) };
                // Matching is on the exact runtime type, so any other type gives -1 and the Weekly
                // panel is used.
                selected = Array.IndexOf(kinds, job.ScheduleSettings.GetType());
                if (selected >= 0)
                {
                    // Only the first schedule job is shown, although OK replaces the whole list.
                    panels[selected].SetInterfaceData(job, null);
                    dtpStartTime.Value = DateTime.Today.Add(job.ScheduleSettings.RunningTimeOfDay);
                }
                else
                {
                    selected = 2;
                }
            }
            // The handler is attached before SelectedIndex is set, so setting it shows the chosen
            // panel; in the other order every panel would stay hidden.
            cmbPeriod.SelectedIndexChanged += new EventHandler(cmbPeriod_SelectedIndexChanged);
            cmbPeriod.SelectedIndex = selected;
        }

        public SchedulePeriodControl CurrentPanel
        {
            // The constructor always selects an item, so the index is 0 to 3 from then on.
            get { return panels[cmbPeriod.SelectedIndex]; }
        }

        /// <summary>
        /// Being static, it can be called from the period panels, such as
        /// DateStartEndSettingsControl, without a form instance.
        /// </summary>
        public static void ShowErrorMessage(string message)
        {
            MessageBox.Show(message, ScheduleResource.ValidationErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void cmbPeriod_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (SchedulePeriodControl panel in panels)
            {
                panel.Visible = (panel == CurrentPanel);
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // On a refusal nothing is changed and the dialog stays open.
            if (!CurrentPanel.ValidateSettings())
            {
                return;
            }
            ScheduleSettings settings;
            try
            {
                // If building the settings throws, the message is shown and nothing is saved.
                settings = CurrentPanel.ScheduleSettings;
            }
            catch (ArgumentException ex)
            {
                // A value the schedule refuses, such as an interval of 1 minute.
                ShowErrorMessage(ex.Message);
                return;
            }
            // Seconds are dropped: a picker at 14:05:37 gives a running time of 14:05:00.
            settings.RunningTimeOfDay = new TimeSpan(dtpStartTime.Value.Hour, dtpStartTime.Value.Minute, 0);
            ScheduleJob job = new ScheduleJob();
            job.ScheduleSettings = settings;
            job.JobTitle = CurrentPanel.GetDefaultJobTitle(dtpStartTime.Value.ToString("HH:mm"));
            // Clearing first leaves the config with exactly this one job.
            config.ScheduleJobs.Clear();
            config.ScheduleJobs.Add(job);
            config.UseSchedule = 1;
            config.Save(true);
            // Setting DialogResult closes the modal dialog; frmMain does not read the result.
            DialogResult = DialogResult.OK;
        }
    }
}
