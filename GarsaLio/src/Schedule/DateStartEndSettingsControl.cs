/*
 * Lays out a start-date picker and an end-date picker whose checkbox decides whether the schedule
 * has an end. A value change in either picker is passed on as one SettingsChanged event, so a host
 * needs only one handler. The date properties drop the time of day on read, and IsEndless is the
 * inverse of the end-date checkbox. ValidateSettings reports a refusal in the schedule dialog's
 * message box and returns false.
 */
using System;
using System.Windows.Forms;

namespace GarsaLio.Schedule
{
    /// <summary>
    /// The start date and the end date of a schedule; an unchecked end date means endless.
    /// </summary>
    public class DateStartEndSettingsControl : UserControl
    {
        private DateTimePicker dtpStartDate;
        private DateTimePicker dtpEndDate;

        public event EventHandler SettingsChanged;

        public DateStartEndSettingsControl()
        {
            Label lblStartDate = new Label();
            lblStartDate.Text = ScheduleResource.lblStartDate;
            lblStartDate.SetBounds(0, 6, 90, 20);
            Label lblEndDate = new Label();
            lblEndDate.Text = ScheduleResource.lblEndDate;
            lblEndDate.SetBounds(0, 34, 90, 20);
            dtpStartDate = new DateTimePicker();
            dtpStartDate.Name = "dtpStartDate";
            dtpStartDate.Format = DateTimePickerFormat.Short;
            dtpStartDate.SetBounds(95, 3, 140, 20);
            dtpEndDate = new DateTimePicker();
            dtpEndDate.Name = "dtpEndDate";
            dtpEndDate.Format = DateTimePickerFormat.Short;
            dtpEndDate.ShowCheckBox = true;
            dtpEndDate.SetBounds(95, 31, 140, 20);
            dtpStartDate.ValueChanged += new EventHandler(OnSettingsChanged);
            dtpEndDate.ValueChanged += new EventHandler(OnSettingsChanged);
            Controls.AddRange(new Control[] { lblStartDate, dtpStartDate, lblEndDate, dtpEndDate });
        }

        public DateTime StartDate
        {
            // Only the date part is returned, so a value set with a time reads back as midnight of
            // that day, and ValidateSettings compares whole days.
            get { return dtpStartDate.Value.Date; }
            set { dtpStartDate.Value = value; }
        }

        public DateTime EndDate
        {
            get { return dtpEndDate.Value.Date; }
            set { dtpEndDate.Value = value; }
        }

        public bool IsEndless
        {
            // The checkbox alone holds this flag; when it is unchecked, EndDate still returns the
            // picker's last value.
            get { return !dtpEndDate.Checked; }
            set { dtpEndDate.Checked = !value; }
        }

        /// <summary>
        /// An end date before the start date is refused.
        /// </summary>
        public bool ValidateSettings()
        {
            // An endless schedule skips the check, and equal dates pass, so a one-day range is
            // accepted.
            if (!IsEndless && EndDate < StartDate)
            {
                frmScheduleSettings.ShowErrorMessage(ScheduleResource.ErrorDateStartEndSettingsEndLessThenStart);
                return false;
            }
            return true;
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            if (SettingsChanged != null)
                SettingsChanged(this, e);
        }
    }
}
