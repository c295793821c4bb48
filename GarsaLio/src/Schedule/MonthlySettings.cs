/*
 * A WinForms panel that edits a monthly schedule. The run day is either a fixed day number or an
 * ordinal weekday such as "third Friday", and the panel also holds a set of checked months and a
 * start/end date range. The constructor creates the controls, fills the localized list items, and
 * then picks defaults. SetInterfaceData copies a stored ScheduleMonthly into the controls, and the
 * ScheduleSettings getter builds a new one from them. Every user edit is routed through
 * FormDataChanged to OnScheduleDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GarsaLio.GalvoNix;

namespace GarsaLio.Schedule
{
    public partial class MonthlySettings : SchedulePeriodControl,ISupportDateStartEnd
    {
        public MonthlySettings()
            :base()
        {
            this.InitializeComponent();
            //localize
            this.LocalizeInterface();
            // This must run after LocalizeInterface, because it selects index 0 of combo boxes
            // that LocalizeInterface fills. On an empty combo, SelectedIndex = 0 would throw
            // ArgumentOutOfRangeException.
            this.InitInterface();
        }

        private void InitInterface()
        {
            // Changing the selection from -1 to 0 raises SelectedIndexChanged, so FormDataChanged
            // already fires during construction.
            cmbDayIndex.SelectedIndex = 0;
            cmbDayNames.SelectedIndex = 0;
            // A new schedule starts with every month checked, so it passes ValidateSettings
            // without any user input.
            for(int i=0;i<this.chlsMonths.Items.Count;i++)
            {
                chlsMonths.SetItemChecked(i, true);
            }
        }

        protected override void LocalizeInterface()
        {
            base.LocalizeInterface();
            this.rbDayIndex.Text = ScheduleResource.monthly_opDayIndex;
            this.rbDaySpecial.Text = ScheduleResource.monthly_opDaySpec;
            this.lblOfMonths1.Text = ScheduleResource.monthly_lblOfTheMonths;
            this.lblOfMonths2.Text = ScheduleResource.monthly_lblOfTheMonths;
            this.lblInTheseMonths.Text = ScheduleResource.monthly_lblMonths;

            // Each list is cleared before it is refilled, so calling this again replaces the
            // entries instead of adding duplicates.
            cmbDayIndex.Items.Clear();
            cmbDayIndex.Items.Add(new ComboItem<WeeklyScheduleDayIndex>(ScheduleResource.monthly_DaySpec_First, WeeklyScheduleDayIndex.First));
            cmbDayIndex.Items.Add(new ComboItem<WeeklyScheduleDayIndex>(ScheduleResource.monthly_DaySpec_Second, WeeklyScheduleDayIndex.Second));
            cmbDayIndex.Items.Add(new ComboItem<WeeklyScheduleDayIndex>(ScheduleResource.monthly_DaySpec_Third, WeeklyScheduleDayIndex.Third));
            cmbDayIndex.Items.Add(new ComboItem<WeeklyScheduleDayIndex>(ScheduleResource.monthly_DaySpec_Fourth, WeeklyScheduleDayIndex.Fourth));
            cmbDayIndex.Items.Add(new ComboItem<WeeklyScheduleDayIndex>(ScheduleResource.monthly_DaySpec_Last, WeeklyScheduleDayIndex.Last));

            cmbDayNames.Items.Clear();
            cmbDayNames.Items.Add(new ComboItem<DayOfWeek>(ScheduleResource.DayNames_Monday, DayOfWeek.Monday));
            cmbDayNames.Items.Add(new ComboItem<DayOfWeek>(ScheduleResource.DayNames_Tuesday, DayOfWeek.Tuesday));
            cmbDayNames.Items.Add(new ComboItem<DayOfWeek>(ScheduleResource.DayNames_Wednesday, DayOfWeek.Wednesday));
            cmbDayNames.Items.Add(new ComboItem<DayOfWeek>(ScheduleResource.DayNames_Thursday, DayOfWeek.Thursday));
            cmbDayNames.Items.Add(new ComboItem<DayOfWeek>(ScheduleResource.DayNames_Friday, DayOfWeek.Friday));
            cmbDayNames.Items.Add(new ComboItem<DayOfWeek>(ScheduleResource.DayNames_Saturday, DayOfWeek.Saturday));
            cmbDayNames.Items.Add(new ComboItem<DayOfWeek>(ScheduleResource.DayNames_Sunday, DayOfWeek.Sunday));

            // Each item carries the month number 1 to 12, but the rest of the class reads months
            // by list position. SetInterfaceData, ScheduleSettings and GetDefaultJobTitle all
            // treat index 0 as January, so these items must stay in calendar order.
            chlsMonths.Items.Clear();
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_January, 1));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_February, 2));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_March, 3));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_April, 4));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_May, 5));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_June, 6));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_July, 7));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_August, 8));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_September, 9));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_October, 10));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_November, 11));
            chlsMonths.Items.Add(new ComboItem<int>(ScheduleResource.MonthNames_December, 12));

        }

        public override void SetInterfaceData(ScheduleJob job, DateStartEndSettings dateStartEndSettings)
        {
            base.SetInterfaceData(job, dateStartEndSettings);
            // For any other schedule type, such as when the user switches period kinds, only the
            // date range is carried over, and only if one was passed in.
            if (job.ScheduleSettings is ScheduleMonthly)
            {
                ScheduleMonthly sm = (ScheduleMonthly)job.ScheduleSettings;
                // Setting both radio buttons raises CheckedChanged, and RadioButtons_Changed then
                // sets which inputs are enabled to match the loaded mode.
                this.rbDayIndex.Checked = !sm.IsSpecial;
                this.rbDaySpecial.Checked = sm.IsSpecial;
                // NumericUpDown throws ArgumentOutOfRangeException if DayCount is below its
                // Minimum of 1 or above its Maximum.
                this.nudDayIndex.Value = sm.DayCount;
                for (int i = 0; i < chlsMonths.Items.Count; i++)
                {
                    // Position i maps to month i + 1, so RunningMonths must have at least as many
                    // entries as the twelve list items.
                    chlsMonths.SetItemChecked(i, sm.RunningMonths[i]);
                }
                // The setter throws ArgumentNullException if the stored settings have no date
                // range.
                this.DateStartEndSettings = sm.DateStartEndSettings;
                // The stored value is matched against item values, not positions. If nothing
                // matches, the previous selection is kept.
                foreach (ComboItem<WeeklyScheduleDayIndex> item in this.cmbDayIndex.Items)
                {
                    if (item.Value == sm.DayIndex)
                    {
                        this.cmbDayIndex.SelectedItem = item;
                        break;
                    }
                }
                foreach (ComboItem<DayOfWeek> item in this.cmbDayNames.Items)
                {
                    if (item.Value == sm.DayOfWeek)
                    {
                        this.cmbDayNames.SelectedItem = item;
                        break;
                    }
                }
            }
            else if (dateStartEndSettings != null)
            {
                this.DateStartEndSettings = dateStartEndSettings;
            }
        }

        public override ScheduleSettings ScheduleSettings
        {
            get
            {
                // A new object is built on every read. The casts rely on both combos having a
                // selection, which InitInterface ensures and DropDownList style keeps, because the
                // user cannot clear it.
                ScheduleMonthly settings = new ScheduleMonthly();
                settings.IsSpecial = this.rbDaySpecial.Checked;
                // Both modes' inputs are saved whichever radio button is checked; IsSpecial tells
                // the reader which one applies.
                settings.DayCount = (int)this.nudDayIndex.Value;
                settings.DayIndex = ((ComboItem<WeeklyScheduleDayIndex>)this.cmbDayIndex.SelectedItem).Value;
                settings.DayOfWeek = ((ComboItem<DayOfWeek>)this.cmbDayNames.SelectedItem).Value;
                for (int i = 0; i < chlsMonths.Items.Count; i++)
                {
                    settings.RunningMonths[i] = chlsMonths.GetItemChecked(i);
                }
                settings.DateStartEndSettings = this.DateStartEndSettings;
                return settings;
            }
        }

        /// <summary>
        /// While the flag is set, a nested call to RadioButtons_Changed returns at once. Checking
        /// one radio button unchecks its partner, which raises CheckedChanged on both, so one click
        /// can run this handler twice.
        /// </summary>
        private bool lockEventHandling = false;
        private void RadioButtons_Changed(object sender, EventArgs e)
        {
            if (this.lockEventHandling)
                return;
            this.lockEventHandling = true;

            // Special mode enables the ordinal and weekday combos and disables the day number.
            // Disabled inputs keep their values.
            this.cmbDayNames.Enabled = this.rbDaySpecial.Checked;
            this.cmbDayIndex.Enabled = this.rbDaySpecial.Checked;
            this.nudDayIndex.Enabled = this.rbDayIndex.Checked;

            this.lockEventHandling = false;
            FormDataChanged(sender, e);
        }

        private void FormDataChanged(object sender, EventArgs e)
        {
            this.OnScheduleDataChanged(sender, e);
        }

        /// <summary>
        /// Builds a readable title, or returns an empty string if no month is checked. Month names
        /// are looked up by list position. For example, with January and March checked, runningTime
        /// "10:00", and day number 5 in normal mode, DefaultTitle_Monthly is filled with "10:00",
        /// the normal-day text for "5", and "January, March". The starting date is then appended,
        /// and the ending date only when the range is not endless.
        /// </summary>
        public override string GetDefaultJobTitle(string runningTime)
        {
            string result = "";
            List<string> months = new List<string>();
            for (int i = 0; i < this.chlsMonths.Items.Count; i++)
            {
                if (this.chlsMonths.GetItemChecked(i))
                {
                    string name = null;
                    switch (i)
                    {
                        case 0: name = ScheduleResource.MonthNames_January; break;
                        case 1: name = ScheduleResource.MonthNames_February; break;
                        case 2: name = ScheduleResource.MonthNames_March; break;
                        case 3: name = ScheduleResource.MonthNames_April; break;
                        case 4: name = ScheduleResource.MonthNames_May; break;
                        case 5: name = ScheduleResource.MonthNames_June; break;
                        case 6: name = ScheduleResource.MonthNames_July; break;
                        case 7: name = ScheduleResource.MonthNames_August; break;
                        case 8: name = ScheduleResource.MonthNames_September; break;
                        case 9: name = ScheduleResource.MonthNames_October; break;
                        case 10: name = ScheduleResource.MonthNames_November; break;
                        case 11: name = ScheduleResource.MonthNames_December; break;
                    }
                    if (name != null) months.Add(name);
                }
            }
            if (months.Count == 0) return result;
            string monthString = "";
            // When all twelve months are checked, a single "every month" text replaces the full
            // list of names.
            if (months.Count == 12)
            {
                monthString = ScheduleResource.DefaultTitle_MonthlyEveryMonths;
            }
            else
            {
                foreach (string m in months)
                {
                    // The first name is added without a separator, so January then March gives
                    // "January, March".
                    monthString += (monthString == "" ? m : ", " + m);
                }
            }
            string dayString = "";
            if (this.rbDaySpecial.Checked)
            {
                dayString = String.Format(ScheduleResource.DefaultTitle_MonthlySpecial,
                    ((ComboItem<WeeklyScheduleDayIndex>)this.cmbDayIndex.SelectedItem).DisplayText,
                    ((ComboItem<DayOfWeek>)this.cmbDayNames.SelectedItem).DisplayText);
            }
            else
            {
                dayString = String.Format(ScheduleResource.DefaultTitle_MonthlyNormal, this.nudDayIndex.Value.ToString());
            }
            result = String.Format(ScheduleResource.DefaultTitle_Monthly, runningTime, dayString, monthString);
            DateStartEndSettings setting = this.DateStartEndSettings;
            // Both dates are formatted with the shared Options.DateFormat, so titles follow the
            // application-wide date style.
            result += String.Format(ScheduleResource.DefaultTitle_Starting, setting.StartDate.ToString(Options.DateFormat));
            if (!setting.IsEndless)
                result += String.Format(ScheduleResource.DefaultTitle_Ending, setting.EndDate.ToString(Options.DateFormat));
            return result;
        }

        /// <summary>
        /// Fails with an error message when no month is checked. The date range control is asked to
        /// validate only after the month check passes.
        /// </summary>
        public override bool ValidateSettings()
        {
            bool ok = true;
            bool selected = false;
            for (int i = 0; i < chlsMonths.Items.Count; i++)
            {
                if (chlsMonths.GetItemChecked(i))
                {
                    selected = true;
                    break;
                }
            }
            if (!selected)
            {
                ok = false;
                frmScheduleSettings.ShowErrorMessage(ScheduleResource.ErrorMonthlyNoMonthSelected);
            }
            if(ok)
            {
                ok &= this.dateStartEndSettings.ValidateSettings();
            }
            return ok;
        }

        /// <summary>
        /// The getter returns a new copy each time, so changes to the returned object do not reach
        /// the controls. The setter copies the three fields into the child control and rejects
        /// null.
        /// </summary>
        public DateStartEndSettings DateStartEndSettings
        {
            get
            {
                DateStartEndSettings s = new DateStartEndSettings();
                s.StartDate = this.dateStartEndSettings.StartDate;
                s.EndDate = this.dateStartEndSettings.EndDate;
                s.IsEndless = this.dateStartEndSettings.IsEndless;
                return s;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                this.dateStartEndSettings.StartDate = value.StartDate;
                this.dateStartEndSettings.EndDate = value.EndDate;
                this.dateStartEndSettings.IsEndless = value.IsEndless;
            }
        }

        /// <summary>
        /// This handler is wired to MouseUp rather than ItemCheck. ItemCheck fires before the
        /// checked state changes, whereas with CheckOnClick the state is already updated by
        /// mouse-up, so listeners reading ScheduleSettings see the new month set.
        /// </summary>
        private void chlsMonths_ItemCheck(object sender, MouseEventArgs e)
        {
            FormDataChanged(sender, e);
        }
    }
}
