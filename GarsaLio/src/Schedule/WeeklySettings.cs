/*
 * A Windows Forms control for editing a weekly schedule, built from seven day checkboxes and a
 * nested start/end date control. SetInterfaceData copies a job's weekly settings into the
 * checkboxes and dates, and the ScheduleSettings getter builds a new ScheduleWeekly from whatever
 * the controls show at that moment. The RunningDays array is read and written in the same order in
 * both places, with Monday at index 0 and Sunday at index 6. Every checkbox click, week-count
 * change and date change goes through FormDataChanged, which forwards it to the base class's
 * OnScheduleDataChanged. ValidateSettings and GetDefaultJobTitle read the same checkbox state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GarsaLio.GalvoNix;

namespace GarsaLio.Schedule
{
    public class WeeklySettings: SchedulePeriodControl, GarsaLio.Schedule.ISupportDateStartEnd
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblEvery;
        private System.Windows.Forms.NumericUpDown nudWeekIndex;
        private System.Windows.Forms.Label lblWeeks;
        private System.Windows.Forms.CheckBox chMonday;
        private System.Windows.Forms.CheckBox chSaturday;
        private System.Windows.Forms.CheckBox chTuesday;
        private System.Windows.Forms.CheckBox chSunday;
        private System.Windows.Forms.CheckBox chWednesday;
        private System.Windows.Forms.CheckBox chThursday;
        private System.Windows.Forms.CheckBox chFriday;
        /// <summary>
        /// Holds the dates on screen; the DateStartEndSettings property copies its three values in
        /// and out, field by field.
        /// </summary>
        private GarsaLio.Schedule.DateStartEndSettingsControl dateStartEndSettings;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the child controls are disposed by
            // base.Dispose through the Controls collection.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code

        /// <summary> 
        /// Обязательный метод для поддержки конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {

            this.lblEvery = new System.Windows.Forms.Label();
            this.nudWeekIndex = new System.Windows.Forms.NumericUpDown();
            this.lblWeeks = new System.Windows.Forms.Label();
            this.chMonday = new System.Windows.Forms.CheckBox();
            this.chSaturday = new System.Windows.Forms.CheckBox();
            this.chTuesday = new System.Windows.Forms.CheckBox();
            this.chSunday = new System.Windows.Forms.CheckBox();
            this.chWednesday = new System.Windows.Forms.CheckBox();
            this.chThursday = new System.Windows.Forms.CheckBox();
            this.chFriday = new System.Windows.Forms.CheckBox();
            this.dateStartEndSettings = new GarsaLio.Schedule.DateStartEndSettingsControl();
            ((System.ComponentModel.ISupportInitialize)(this.nudWeekIndex)).BeginInit();
            this.SuspendLayout();
            // 
            // lblEvery
            // 
            this.lblEvery.AutoSize = true;
            this.lblEvery.Location = new System.Drawing.Point(17, 5);
            this.lblEvery.Name = "lblEvery";
            this.lblEvery.Size = new System.Drawing.Size(35, 13);
            this.lblEvery.TabIndex = 0;
            this.lblEvery.Text = "label1";
            // 
            // nudWeekIndex
            // 
            this.nudWeekIndex.Location = new System.Drawing.Point(80, 3);
            this.nudWeekIndex.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudWeekIndex.Name = "nudWeekIndex";
            this.nudWeekIndex.Size = new System.Drawing.Size(80, 20);
            this.nudWeekIndex.TabIndex = 1;
            this.nudWeekIndex.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudWeekIndex.ValueChanged += new System.EventHandler(this.FormDataChanged);
            // 
            // lblWeeks
            // 
            this.lblWeeks.AutoSize = true;
            this.lblWeeks.Location = new System.Drawing.Point(167, 5);
            this.lblWeeks.Name = "lblWeeks";
            this.lblWeeks.Size = new System.Drawing.Size(35, 13);
            this.lblWeeks.TabIndex = 2;
            this.lblWeeks.Text = "label2";
            // 
            // chMonday
            // 
            this.chMonday.AutoSize = true;
            this.chMonday.Checked = true;
            this.chMonday.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chMonday.Location = new System.Drawing.Point(80, 29);
            this.chMonday.Name = "chMonday";
            this.chMonday.Size = new System.Drawing.Size(80, 17);
            this.chMonday.TabIndex = 3;
            this.chMonday.Text = "checkBox1";
            this.chMonday.UseVisualStyleBackColor = true;
            this.chMonday.Click += new System.EventHandler(this.FormDataChanged);
            // 
            // chSaturday
            // 
            this.chSaturday.AutoSize = true;
            this.chSaturday.Checked = true;
            this.chSaturday.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chSaturday.Location = new System.Drawing.Point(202, 29);
            this.chSaturday.Name = "chSaturday";
            this.chSaturday.Size = new System.Drawing.Size(80, 17);
            this.chSaturday.TabIndex = 3;
            this.chSaturday.Text = "checkBox1";
            this.chSaturday.UseVisualStyleBackColor = true;
            this.chSaturday.Click += new System.EventHandler(this.FormDataChanged);
            // 
            // chTuesday
            // 
            this.chTuesday.AutoSize = true;
            this.chTuesday.Checked = true;
            this.chTuesday.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chTuesday.Location = new System.Drawing.Point(80, 52);
            this.chTuesday.Name = "chTuesday";
            this.chTuesday.Size = new System.Drawing.Size(80, 17);
            this.chTuesday.TabIndex = 3;
            this.chTuesday.Text = "checkBox1";
            this.chTuesday.UseVisualStyleBackColor = true;
            this.chTuesday.Click += new System.EventHandler(this.FormDataChanged);
            // 
            // chSunday
            // 
            this.chSunday.AutoSize = true;
            this.chSunday.Checked = true;
            this.chSunday.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chSunday.Location = new System.Drawing.Point(202, 52);
            this.chSunday.Name = "chSunday";
            this.chSunday.Size = new System.Drawing.Size(80, 17);
            this.chSunday.TabIndex = 3;
            this.chSunday.Text = "checkBox1";
            this.chSunday.UseVisualStyleBackColor = true;
            this.chSunday.Click += new System.EventHandler(this.FormDataChanged);
            // 
            // chWednesday
            // 
            this.chWednesday.AutoSize = true;
            this.chWednesday.Checked = true;
            this.chWednesday.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chWednesday.Location = new System.Drawing.Point(80, 75);
            this.chWednesday.Name = "chWednesday";
            this.chWednesday.Size = new System.Drawing.Size(80, 17);
            this.chWednesday.TabIndex = 3;
            this.chWednesday.Text = "checkBox1";
            this.chWednesday.UseVisualStyleBackColor = true;
            this.chWednesday.Click += new System.EventHandler(this.FormDataChanged);
            // 
            // chThursday
            // 
            this.chThursday.AutoSize = true;
            this.chThursday.Checked = true;
            this.chThursday.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chThursday.Location = new System.Drawing.Point(80, 98);
            this.chThursday.Name = "chThursday";
            this.chThursday.Size = new System.Drawing.Size(80, 17);
            this.chThursday.TabIndex = 3;
            this.chThursday.Text = "checkBox1";
            this.chThursday.UseVisualStyleBackColor = true;
            this.chThursday.Click += new System.EventHandler(this.FormDataChanged);
            // 
            // chFriday
            // 
            this.chFriday.AutoSize = true;
            this.chFriday.Checked = true;
            this.chFriday.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chFriday.Location = new System.Drawing.Point(80, 121);
            this.chFriday.Name = "chFriday";
            this.chFriday.Size = new System.Drawing.Size(80, 17);
            this.chFriday.TabIndex = 3;
            this.chFriday.Text = "checkBox1";
            this.chFriday.UseVisualStyleBackColor = true;
            this.chFriday.Click += new System.EventHandler(this.FormDataChanged);
            // 
            // dateStartEndSettings
            // 
            this.dateStartEndSettings.EndDate = new System.DateTime(2006, 5, 6, 13, 18, 59, 484);
            this.dateStartEndSettings.IsEndless = true;
            this.dateStartEndSettings.Location = new System.Drawing.Point(0, 144);
            this.dateStartEndSettings.MinimumSize = new System.Drawing.Size(240, 60);
            this.dateStartEndSettings.Name = "dateStartEndSettings";
            this.dateStartEndSettings.Size = new System.Drawing.Size(282, 60);
            this.dateStartEndSettings.StartDate = new System.DateTime(2006, 5, 6, 13, 18, 59, 484);
            this.dateStartEndSettings.TabIndex = 4;
            this.dateStartEndSettings.SettingsChanged += new System.EventHandler(this.FormDataChanged);
            // 
            // WeeklySettings
            // 
            this.Controls.Add(this.dateStartEndSettings);
            this.Controls.Add(this.chFriday);
            this.Controls.Add(this.chThursday);
            this.Controls.Add(this.chSunday);
            this.Controls.Add(this.chSaturday);
            this.Controls.Add(this.chWednesday);
            this.Controls.Add(this.chTuesday);
            this.Controls.Add(this.chMonday);
            this.Controls.Add(this.lblWeeks);
            this.Controls.Add(this.nudWeekIndex);
            this.Controls.Add(this.lblEvery);
            this.Name = "WeeklySettings";
            this.Size = new System.Drawing.Size(390, 232);
            ((System.ComponentModel.ISupportInitialize)(this.nudWeekIndex)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

		public WeeklySettings()
        {
            InitializeComponent();
            // Must run after InitializeComponent, so that the designer's placeholder texts
            // "label1" and "checkBox1" are overwritten with resource strings.
            this.LocalizeControl();
        }
        private void LocalizeControl()
        {
            this.LocalizeInterface();
            // The week-interval controls are hidden, and the ScheduleSettings getter always writes
            // WeekCount = 1, so nudWeekIndex has no effect on the result.
            this.nudWeekIndex.Visible = false;
            this.lblWeeks.Visible = false;
            this.lblEvery.Text = ScheduleResource.weekly_lblEvery;
            this.lblWeeks.Text = ScheduleResource.weekly_lblWeeks;
            this.chMonday.Text = ScheduleResource.DayNames_Monday;
            this.chTuesday.Text = ScheduleResource.DayNames_Tuesday;
            this.chWednesday.Text = ScheduleResource.DayNames_Wednesday;
            this.chThursday.Text = ScheduleResource.DayNames_Thursday;
            this.chFriday.Text = ScheduleResource.DayNames_Friday;
            this.chSaturday.Text = ScheduleResource.DayNames_Saturday;
            this.chSunday.Text = ScheduleResource.DayNames_Sunday;
        }
        public override void SetInterfaceData(ScheduleJob job, DateStartEndSettings dateStartEndSettings)
        {
            base.SetInterfaceData(job, dateStartEndSettings);
            // For a job whose settings are not ScheduleWeekly, the checkboxes keep their current
            // state and only the passed dates are applied, and then only when they are not null.
            if (job.ScheduleSettings is GalvoNix.ScheduleWeekly)
            {
                GalvoNix.ScheduleWeekly weekly = (GalvoNix.ScheduleWeekly)job.ScheduleSettings;
                // Index 0 is Monday and index 6 is Sunday; this order must match the getter below.
                this.chMonday.Checked = weekly.RunningDays[0];
                this.chTuesday.Checked = weekly.RunningDays[1];
                this.chWednesday.Checked = weekly.RunningDays[2];
                this.chThursday.Checked = weekly.RunningDays[3];
                this.chFriday.Checked = weekly.RunningDays[4];
                this.chSaturday.Checked = weekly.RunningDays[5];
                this.chSunday.Checked = weekly.RunningDays[6];
                // The setter throws ArgumentNullException if the stored weekly settings have no
                // date object.
                this.DateStartEndSettings = weekly.DateStartEndSettings;
            }
            else if (dateStartEndSettings != null)
            {
                this.DateStartEndSettings = dateStartEndSettings;
            }
        }
        public override GalvoNix.ScheduleSettings ScheduleSettings
        {
            get
            {
                // Each read returns a new object, so callers get a snapshot that later UI edits do
                // not change.
                GalvoNix.ScheduleWeekly result = new GalvoNix.ScheduleWeekly();
                result.WeekCount = 1;
                result.RunningDays[0] = this.chMonday.Checked;
                result.RunningDays[1] = this.chTuesday.Checked;
                result.RunningDays[2] = this.chWednesday.Checked;
                result.RunningDays[3] = this.chThursday.Checked;
                result.RunningDays[4] = this.chFriday.Checked;
                result.RunningDays[5] = this.chSaturday.Checked;
                result.RunningDays[6] = this.chSunday.Checked;
                // runningTime is the time-of-day field kept by the base control.
                result.RunningTimeOfDay = this.runningTime;
                result.DateStartEndSettings = this.DateStartEndSettings;
                return result;
            }
        }
        /// <summary>
        /// Shared by all eight subscribed controls, so a single base notification covers every kind
        /// of edit.
        /// </summary>
        private void FormDataChanged(object sender, EventArgs e)
        {
            this.OnScheduleDataChanged(sender, e);
        }
        /// <summary>
        /// Builds a title from the checked days in Monday-to-Sunday order. For example, with only
        /// Monday and Friday checked, days becomes "Monday, Friday" (using the localized names) and
        /// is formatted together with runningTime. The start date is always appended; the end date
        /// is added only when the range is not endless. If no day is checked, an empty string is
        /// returned.
        /// </summary>
        public override string GetDefaultJobTitle(string runningTime)
        {
            string days = "";
            string result = "";
            List<string> runningDays = new List<string>();
            if (this.chMonday.Checked)
                runningDays.Add(ScheduleResource.DayNames_Monday);
            if (this.chTuesday.Checked)
                runningDays.Add(ScheduleResource.DayNames_Tuesday);
            if (this.chWednesday.Checked)
                runningDays.Add(ScheduleResource.DayNames_Wednesday);
            if (this.chThursday.Checked)
                runningDays.Add(ScheduleResource.DayNames_Thursday);
            if (this.chFriday.Checked)
                runningDays.Add(ScheduleResource.DayNames_Friday);
            if (this.chSaturday.Checked)
                runningDays.Add(ScheduleResource.DayNames_Saturday);
            if (this.chSunday.Checked)
                runningDays.Add(ScheduleResource.DayNames_Sunday);
            if (runningDays.Count == 0)
            {
                return result;
            }
            foreach (string day in runningDays)
            {
                // The first day gets no leading separator, and each later day is prefixed with ",
                // ".
                if (days == "")
                    days += day;
                else
                    days += ", " + day;
            }
            result = string.Format(ScheduleResource.DefaultTitle_Weekly1Week, runningTime, days);
            DateStartEndSettings ds = this.DateStartEndSettings;
            result += string.Format(ScheduleResource.DefaultTitle_Starting, ds.StartDate.ToString(Options.DateFormat));
            if (!ds.IsEndless)
                result += string.Format(ScheduleResource.DefaultTitle_Ending, ds.EndDate.ToString(Options.DateFormat));

            return result;
        }
        public override bool ValidateSettings()
        {
            bool result = true;
            // When no day is checked, the error is shown and false is returned without validating
            // the dates. Otherwise the result comes from the nested date control's own check.
            if (!this.chMonday.Checked
                && !this.chTuesday.Checked
                && !this.chWednesday.Checked
                && !this.chThursday.Checked
                && !this.chFriday.Checked
                && !this.chSaturday.Checked
                && !this.chSunday.Checked)
            {
                frmScheduleSettings.ShowErrorMessage(ScheduleResource.ErrorWeeklyNoDaysSelected);
                result = false;
            }
            else
                result = result && this.dateStartEndSettings.ValidateSettings();
            return result;
        }
        /// <summary>
        /// Both accessors copy StartDate, EndDate and IsEndless one value at a time. Changing a
        /// returned object therefore never changes the control, and a value that is set is not kept
        /// by reference.
        /// </summary>
        public GarsaLio.GalvoNix.DateStartEndSettings DateStartEndSettings
        {
            get
            {
                DateStartEndSettings ds = new DateStartEndSettings();
                ds.StartDate = dateStartEndSettings.StartDate;
                ds.EndDate = dateStartEndSettings.EndDate;
                ds.IsEndless = dateStartEndSettings.IsEndless;
                return ds;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                dateStartEndSettings.StartDate = value.StartDate;
                dateStartEndSettings.EndDate = value.EndDate;
                dateStartEndSettings.IsEndless = value.IsEndless;
            }
        }
    }
}
