namespace GarsaLio.Schedule {
    partial class MinHourSettings {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            this.cmbMinHour = new System.Windows.Forms.ComboBox();
            this.lblMinHour = new System.Windows.Forms.Label();
            this.dateStartEndSettings = new DateStartEndSettingsControl();
            this.SuspendLayout();
            // 
            // cmbMinHour
            // 
            this.cmbMinHour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMinHour.Enabled = false;
            this.cmbMinHour.FormattingEnabled = true;
            this.cmbMinHour.Location = new System.Drawing.Point(103, 22);
            this.cmbMinHour.Name = "cmbMinHour";
            this.cmbMinHour.Size = new System.Drawing.Size(184, 21);
            this.cmbMinHour.TabIndex = 5;
            this.cmbMinHour.SelectedIndexChanged += new System.EventHandler(this.cmbMinHour_SelectedIndexChanged);
            // 
            // lblMinHour
            // 
            this.lblMinHour.AutoSize = true;
            this.lblMinHour.Location = new System.Drawing.Point(21, 25);
            this.lblMinHour.Name = "lblMinHour";
            this.lblMinHour.Size = new System.Drawing.Size(35, 13);
            this.lblMinHour.TabIndex = 4;
            this.lblMinHour.Text = "label1";
            // 
            // dateStartEndSettings
            // 
            this.dateStartEndSettings.EndDate = new System.DateTime(2006, 5, 6, 13, 19, 31, 392);
            this.dateStartEndSettings.IsEndless = true;
            this.dateStartEndSettings.Location = new System.Drawing.Point(24, 62);
            this.dateStartEndSettings.MinimumSize = new System.Drawing.Size(240, 60);
            this.dateStartEndSettings.Name = "dateStartEndSettings";
            this.dateStartEndSettings.Size = new System.Drawing.Size(263, 60);
            this.dateStartEndSettings.StartDate = new System.DateTime(2006, 5, 6, 13, 19, 31, 392);
            this.dateStartEndSettings.TabIndex = 7;
            this.dateStartEndSettings.SettingsChanged += new System.EventHandler(this.FormDataChanged);
            // 
            // MinHourSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dateStartEndSettings);
            this.Controls.Add(this.cmbMinHour);
            this.Controls.Add(this.lblMinHour);
            this.Name = "MinHourSettings";
            this.Size = new System.Drawing.Size(313, 152);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox cmbMinHour;
        private System.Windows.Forms.Label lblMinHour;
        private DateStartEndSettingsControl dateStartEndSettings;
    }
}
