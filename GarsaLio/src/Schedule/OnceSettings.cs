/*
 * A Windows Forms panel that edits a one-time schedule by holding a single run date in a date
 * picker. Reading ScheduleSettings turns the picker's value into a ScheduleOnce. SetInterfaceData
 * loads a job's date into the picker, with InternalDataChange set while it does so. Any change to
 * the picker's value is passed on through OnScheduleDataChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GarsaLio.GalvoNix;

namespace GarsaLio.Schedule
{
    public class OnceSettings : GarsaLio.Schedule.SchedulePeriodControl
    {
        private System.ComponentModel.IContainer components;
        private Label lblRunOn;
        private DateTimePicker dtpRunOn;
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblRunOn = new System.Windows.Forms.Label();
            this.dtpRunOn = new System.Windows.Forms.DateTimePicker();
            this.SuspendLayout();
            // 
            // lblRunOn
            // 
            this.lblRunOn.AutoSize = true;
            this.lblRunOn.Location = new System.Drawing.Point(3, 7);
            this.lblRunOn.Name = "lblRunOn";
            this.lblRunOn.Size = new System.Drawing.Size(35, 13);
            this.lblRunOn.TabIndex = 0;
            this.lblRunOn.Text = "label1";
            // 
            // dtpRunOn
            // 
            this.dtpRunOn.Location = new System.Drawing.Point(80, 3);
            this.dtpRunOn.Name = "dtpRunOn";
            this.dtpRunOn.Size = new System.Drawing.Size(165, 20);
            this.dtpRunOn.TabIndex = 1;
            this.dtpRunOn.ValueChanged += new System.EventHandler(FormDataChanged);
            // 
            // OnceSettings
            // 
            this.Controls.Add(this.dtpRunOn);
            this.Controls.Add(this.lblRunOn);
            this.Name = "OnceSettings";
            this.Size = new System.Drawing.Size(286, 206);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


        public OnceSettings()
        {
            InitializeComponent();
            LocalizeInterface();            
            // Taking Date drops the time of day, so the default run date is today at midnight.
            dtpRunOn.Value = DateTime.Now.Date;
        }

        protected override void LocalizeInterface()
        {
            base.LocalizeInterface();
            // Replaces the designer's placeholder text "label1".
            lblRunOn.Text  = ScheduleResource.once_RunOn;
        }


        public override ScheduleSettings ScheduleSettings
        {
            get
            {
                // Each read builds a new ScheduleOnce from the picker's current value rather than
                // returning a shared object.
                ScheduleOnce once = new ScheduleOnce();
                once.RunOn = dtpRunOn.Value;
                return once;
            }
        }

        public override void SetInterfaceData(ScheduleJob job, DateStartEndSettings dateStartEndSettings)
        {
            // The flag stays true only while the job's values are being written into the controls.
            InternalDataChange = true;
            base.SetInterfaceData(job, dateStartEndSettings);
            // Without a job, or for any other schedule type, the picker keeps its current date.
            if (job != null && job.ScheduleSettings is ScheduleOnce)
            {
                dtpRunOn.Value = ((ScheduleOnce)job.ScheduleSettings).RunOn;
            }
            InternalDataChange = false;
        }

        private void FormDataChanged(object sender, EventArgs e)
        {
            // Forwards the picker's ValueChanged to the base notification with the same sender and
            // arguments.
            OnScheduleDataChanged(sender, e);
        }

       
		#region Overrides
	
        public override string GetDefaultJobTitle(string runningTime)
        {
            // runningTime fills the first format slot, and the run date, formatted with
            // Options.DateFormat, fills the second.
            return string.Format(ScheduleResource.DefaultTitle_Once, runningTime, dtpRunOn.Value.ToString(Options.DateFormat));
        }
        
        public override bool ValidateSettings()
        {
            // Any date in the picker is accepted, including past dates.
            return true;
        }


        #endregion
    }

}
