/*
 * Lets the user pick a repeat interval in minutes, from 1 to 600, plus a start/end date range, and
 * turns the choice into a ScheduleMinuteHour. The constructor fills the combo with nine items and
 * selects 60, and SetInterfaceData later moves the selection and dates to match an existing job.
 * ScheduleSettings reads them back, together with the base class's runningTime. Edits in the combo
 * or the embedded date control reach the base class's OnScheduleDataChanged through
 * FormDataChanged.
 */
using System;
using System.Windows.Forms;
using GarsaLio.GalvoNix;

namespace GarsaLio.Schedule {
    public partial class MinHourSettings : SchedulePeriodControl, GarsaLio.Schedule.ISupportDateStartEnd {
        public MinHourSettings()
            : base() {
            InitializeComponent();
            lblMinHour.Text = ScheduleResource.SchedulePeriodLabel;
            cmbMinHour.Items.Clear();
            // Each item pairs a display string with its interval in minutes. GetDefaultJobTitle
            // maps the same nine values back to these strings, so a value added here without a
            // case there gives an empty title.
            cmbMinHour.Items.Add(new ComboItem<int>(ScheduleResource.option_period_1_Minute, 1));
            cmbMinHour.Items.Add(new ComboItem<int>(ScheduleResource.option_period_5_Minute, 5));
            cmbMinHour.Items.Add(new ComboItem<int>(ScheduleResource.option_period_10_Minute, 10));
            cmbMinHour.Items.Add(new ComboItem<int>(ScheduleResource.option_period_20_Minute, 20));
            cmbMinHour.Items.Add(new ComboItem<int>(ScheduleResource.option_period_30_Minute, 30));
            cmbMinHour.Items.Add(new ComboItem<int>(ScheduleResource.option_period_1_Hour, 60));
            cmbMinHour.Items.Add(new ComboItem<int>(ScheduleResource.option_period_2_Hours, 120));
            cmbMinHour.Items.Add(new ComboItem<int>(ScheduleResource.option_period_3_Hours, 180));
            cmbMinHour.Items.Add(new ComboItem<int>(ScheduleResource.option_period_10_Hours, 600));
            // The designer leaves the combo disabled, and it is enabled only once the items exist.
            cmbMinHour.Enabled = true;
            // The default selection makes SelectedItem non-null before ScheduleSettings or
            // GetDefaultJobTitle cast it. Assigning SelectedItem raises SelectedIndexChanged, so a
            // data-changed notification is already sent here.
            foreach (ComboItem<int> item in cmbMinHour.Items) {
                if (item.Value == 60) {
                    cmbMinHour.SelectedItem = item;
                    break;
                }
            }            
        }

        public override ScheduleSettings ScheduleSettings {
            get {
                // A new settings object is built on every read. For example, with 120 selected,
                // MinuteInterval becomes 120.
                ScheduleMinuteHour schedule = new ScheduleMinuteHour();
                schedule.RunningTimeOfDay = this.runningTime;
                schedule.MinuteInterval = ((ComboItem<int>)cmbMinHour.SelectedItem).Value;
                schedule.DateStartEndSettings = this.DateStartEndSettings;
                return schedule;
            }
        }

        public override void SetInterfaceData(ScheduleJob job, DateStartEndSettings dateStartEndSettings) {
            base.SetInterfaceData(job, dateStartEndSettings);
            if (job.ScheduleSettings is ScheduleMinuteHour) {
                int minuteInterval = ((ScheduleMinuteHour)job.ScheduleSettings).MinuteInterval;
                // If the stored interval matches no item, such as 45, the loop finds nothing and
                // the previous selection stays.
                foreach (ComboItem<int> item in cmbMinHour.Items) {
                    if (item.Value == minuteInterval) {
                        cmbMinHour.SelectedItem = item;
                        break;
                    }
                }
                // A job that already has minute/hour settings keeps its own dates, and the default
                // passed in is ignored.
                this.DateStartEndSettings = ((ScheduleMinuteHour)job.ScheduleSettings).DateStartEndSettings;
            } else {
                // A null default leaves the dates the control already shows.
                if (dateStartEndSettings != null) {//default datestartend settings
                    this.DateStartEndSettings = dateStartEndSettings;
                }
            }
        }

        private void FormDataChanged(object sender, EventArgs e) {
            base.OnScheduleDataChanged(sender, e);
        }

        public override string GetDefaultJobTitle(string runningTime) {
            string periodText = "";
            switch (((ComboItem<int>)cmbMinHour.SelectedItem).Value) {
                case 1:
                    periodText = ScheduleResource.option_period_1_Minute;
                    break;
                case 5:
                    periodText = ScheduleResource.option_period_5_Minute;
                    break;
                case 10:
                    periodText = ScheduleResource.option_period_10_Minute;
                    break;
                case 20:
                    periodText = ScheduleResource.option_period_20_Minute;
                    break;
                case 30:
                    periodText = ScheduleResource.option_period_30_Minute;
                    break;
                case 60:
                    periodText = ScheduleResource.option_period_1_Hour;
                    break;
                case 120:
                    periodText = ScheduleResource.option_period_2_Hours;
                    break;
                case 180:
                    periodText = ScheduleResource.option_period_3_Hours;
                    break;
                case 600:
                    periodText = ScheduleResource.option_period_10_Hours;
                    break;
                default:
                    return "";
            }

            // With 180 selected, the title is ScheduleResource.gbSchedule, a space, then
            // option_period_3_Hours.
            return ScheduleResource.gbSchedule + " " + periodText;

        }

        public override bool ValidateSettings() {

            bool valid = true;
            // The result rests only on the embedded date control's check.
            if (valid) {
                valid &= this.dateStartEndSettings.ValidateSettings();
            }
            return valid;

        }


        #region ISupportDateStartEnd Members

        public DateStartEndSettings DateStartEndSettings {
            get {
                // The getter returns a fresh copy of the child control's three values, so changing
                // the returned object changes the control only once it is assigned back through
                // the setter.
                DateStartEndSettings dateStartEndSettings = new DateStartEndSettings();
                dateStartEndSettings.StartDate = this.dateStartEndSettings.StartDate;
                dateStartEndSettings.EndDate = this.dateStartEndSettings.EndDate;
                dateStartEndSettings.IsEndless = this.dateStartEndSettings.IsEndless;
                return dateStartEndSettings;
            }
            set {
                if (value == null) throw new ArgumentNullException("value");
                this.dateStartEndSettings.StartDate = value.StartDate;
                this.dateStartEndSettings.EndDate = value.EndDate;
                this.dateStartEndSettings.IsEndless = value.IsEndless;
            }
        }

        #endregion

        /// <summary>
        /// Interval changes take the same route as date changes, so the base class sees one kind of
        /// notification.
        /// </summary>
        private void cmbMinHour_SelectedIndexChanged(object sender, EventArgs e) {
            FormDataChanged(sender, e);
        }
    }
}
