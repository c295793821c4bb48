using System.ComponentModel;

namespace GarsaLio.Schedule
{
    public partial class MonthlySettings
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.rbDayIndex = new System.Windows.Forms.RadioButton();
            this.nudDayIndex = new System.Windows.Forms.NumericUpDown();
            this.lblOfMonths1 = new System.Windows.Forms.Label();
            this.rbDaySpecial = new System.Windows.Forms.RadioButton();
            this.lblOfMonths2 = new System.Windows.Forms.Label();
            this.cmbDayIndex = new System.Windows.Forms.ComboBox();
            this.cmbDayNames = new System.Windows.Forms.ComboBox();
            this.lblInTheseMonths = new System.Windows.Forms.Label();
            this.chlsMonths = new System.Windows.Forms.CheckedListBox();
            this.dateStartEndSettings = new GarsaLio.Schedule.DateStartEndSettingsControl();
            ((System.ComponentModel.ISupportInitialize)(this.nudDayIndex)).BeginInit();
            this.SuspendLayout();
            // 
            // rbDayIndex
            // 
            this.rbDayIndex.AutoSize = true;
            this.rbDayIndex.Checked = true;
            this.rbDayIndex.Location = new System.Drawing.Point(0, 3);
            this.rbDayIndex.Name = "rbDayIndex";
            this.rbDayIndex.Size = new System.Drawing.Size(85, 17);
            this.rbDayIndex.TabIndex = 0;
            this.rbDayIndex.TabStop = true;
            this.rbDayIndex.Text = "radioButton1";
            this.rbDayIndex.UseVisualStyleBackColor = true;
            this.rbDayIndex.CheckedChanged += new System.EventHandler(this.RadioButtons_Changed);
            // 
            // nudDayIndex
            // 
            this.nudDayIndex.Location = new System.Drawing.Point(80, 3);
            this.nudDayIndex.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDayIndex.Name = "nudDayIndex";
            this.nudDayIndex.Size = new System.Drawing.Size(61, 20);
            this.nudDayIndex.TabIndex = 1;
            this.nudDayIndex.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDayIndex.ValueChanged += new System.EventHandler(this.FormDataChanged);
            // 
            // lblOfMonths1
            // 
            this.lblOfMonths1.AutoSize = true;
            this.lblOfMonths1.Location = new System.Drawing.Point(143, 5);
            this.lblOfMonths1.Name = "lblOfMonths1";
            this.lblOfMonths1.Size = new System.Drawing.Size(35, 13);
            this.lblOfMonths1.TabIndex = 2;
            this.lblOfMonths1.Text = "label1";
            // 
            // rbDaySpecial
            // 
            this.rbDaySpecial.AutoSize = true;
            this.rbDaySpecial.Location = new System.Drawing.Point(0, 29);
            this.rbDaySpecial.Name = "rbDaySpecial";
            this.rbDaySpecial.Size = new System.Drawing.Size(85, 17);
            this.rbDaySpecial.TabIndex = 0;
            this.rbDaySpecial.Text = "radioButton1";
            this.rbDaySpecial.UseVisualStyleBackColor = true;
            this.rbDaySpecial.CheckedChanged += new System.EventHandler(this.RadioButtons_Changed);
            // 
            // lblOfMonths2
            // 
            this.lblOfMonths2.AutoSize = true;
            this.lblOfMonths2.Location = new System.Drawing.Point(265, 31);
            this.lblOfMonths2.Name = "lblOfMonths2";
            this.lblOfMonths2.Size = new System.Drawing.Size(35, 13);
            this.lblOfMonths2.TabIndex = 2;
            this.lblOfMonths2.Text = "label1";
            // 
            // cmbDayIndex
            // 
            this.cmbDayIndex.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDayIndex.Enabled = false;
            this.cmbDayIndex.FormattingEnabled = true;
            this.cmbDayIndex.Location = new System.Drawing.Point(80, 28);
            this.cmbDayIndex.Name = "cmbDayIndex";
            this.cmbDayIndex.Size = new System.Drawing.Size(78, 21);
            this.cmbDayIndex.TabIndex = 3;
            this.cmbDayIndex.SelectedIndexChanged += new System.EventHandler(this.FormDataChanged);
            // 
            // cmbDayNames
            // 
            this.cmbDayNames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDayNames.Enabled = false;
            this.cmbDayNames.FormattingEnabled = true;
            this.cmbDayNames.Location = new System.Drawing.Point(164, 28);
            this.cmbDayNames.Name = "cmbDayNames";
            this.cmbDayNames.Size = new System.Drawing.Size(99, 21);
            this.cmbDayNames.TabIndex = 3;
            this.cmbDayNames.SelectedIndexChanged += new System.EventHandler(this.FormDataChanged);
            // 
            // lblInTheseMonths
            // 
            this.lblInTheseMonths.AutoSize = true;
            this.lblInTheseMonths.Location = new System.Drawing.Point(-3, 55);
            this.lblInTheseMonths.Name = "lblInTheseMonths";
            this.lblInTheseMonths.Size = new System.Drawing.Size(35, 13);
            this.lblInTheseMonths.TabIndex = 4;
            this.lblInTheseMonths.Text = "label3";
            // 
            // chlsMonths
            // 
            this.chlsMonths.CheckOnClick = true;
            this.chlsMonths.FormattingEnabled = true;
            this.chlsMonths.Location = new System.Drawing.Point(80, 55);
            this.chlsMonths.Name = "chlsMonths";
            this.chlsMonths.Size = new System.Drawing.Size(183, 94);
            this.chlsMonths.TabIndex = 5;
            this.chlsMonths.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chlsMonths_ItemCheck);
            // 
            // dateStartEndSettings
            // 
            this.dateStartEndSettings.EndDate = new System.DateTime(2006, 5, 6, 13, 19, 31, 392);
            this.dateStartEndSettings.IsEndless = true;
            this.dateStartEndSettings.Location = new System.Drawing.Point(0, 155);
            this.dateStartEndSettings.MinimumSize = new System.Drawing.Size(240, 60);
            this.dateStartEndSettings.Name = "dateStartEndSettings";
            this.dateStartEndSettings.Size = new System.Drawing.Size(263, 60);
            this.dateStartEndSettings.StartDate = new System.DateTime(2006, 5, 6, 13, 19, 31, 392);
            this.dateStartEndSettings.TabIndex = 6;
            this.dateStartEndSettings.SettingsChanged += new System.EventHandler(this.FormDataChanged);
            // 
            // MonthlySettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dateStartEndSettings);
            this.Controls.Add(this.chlsMonths);
            this.Controls.Add(this.lblInTheseMonths);
            this.Controls.Add(this.cmbDayNames);
            this.Controls.Add(this.cmbDayIndex);
            this.Controls.Add(this.lblOfMonths2);
            this.Controls.Add(this.lblOfMonths1);
            this.Controls.Add(this.rbDaySpecial);
            this.Controls.Add(this.nudDayIndex);
            this.Controls.Add(this.rbDayIndex);
            this.Name = "MonthlySettings";
            this.Size = new System.Drawing.Size(343, 265);
            ((System.ComponentModel.ISupportInitialize)(this.nudDayIndex)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton rbDayIndex;
        private System.Windows.Forms.NumericUpDown nudDayIndex;
        private System.Windows.Forms.Label lblOfMonths1;
        private System.Windows.Forms.RadioButton rbDaySpecial;
        private System.Windows.Forms.Label lblOfMonths2;
        private System.Windows.Forms.ComboBox cmbDayIndex;
        private System.Windows.Forms.ComboBox cmbDayNames;
        private System.Windows.Forms.Label lblInTheseMonths;
        private System.Windows.Forms.CheckedListBox chlsMonths;
        private DateStartEndSettingsControl dateStartEndSettings;
    }
}
