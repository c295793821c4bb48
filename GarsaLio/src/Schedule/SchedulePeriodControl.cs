using System;
using System.Windows.Forms;

using GarsaLio.GalvoNix;

namespace GarsaLio.Schedule
{
    /// <summary>
    /// This is a user control that provides options for periodic setup
    /// </summary>
    public class SchedulePeriodControl : UserControl
    {
        protected TimeSpan runningTime;
        public SchedulePeriodControl()
        {
        }

        protected virtual void LocalizeInterface()
        {
        }

        public virtual void SetInterfaceData(ScheduleJob job, GarsaLio.GalvoNix.DateStartEndSettings dateStartEndSettings)
        {
            // A null job leaves runningTime at its previous value.
            if (job != null)
                runningTime = job.ScheduleSettings.RunningTimeOfDay;
        }

        #region EVENT
        public event EventHandler ScheduleDataChanged;
        protected bool InternalDataChange = false;
        protected void OnScheduleDataChanged(object sender, EventArgs e)
        {
            // Listeners are raised only when someone is subscribed and the change did not come
            // from the control itself; set InternalDataChange while loading values in code so only
            // user edits reach subscribers.
            if (ScheduleDataChanged != null)
                if (!InternalDataChange)
                    ScheduleDataChanged(sender, e);
        }
        #endregion

        /// <summary>
        /// The schedule the panel's controls describe.
        /// </summary>
        public virtual ScheduleSettings ScheduleSettings
        {
            get { return null; }
        }

        /// <summary>
        /// The title a job with this schedule gets, for a run at runningTime.
        /// </summary>
        public virtual string GetDefaultJobTitle(string runningTime)
        {
            return "";
        }

        /// <summary>
        /// Default accepts any settings; derived panels override to reject invalid input.
        /// </summary>
        public virtual bool ValidateSettings()
        {
            return true;
        }
    }

}
