namespace GarsaLio {
    partial class TFActivation {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TFActivation));
            this.lblCode = new System.Windows.Forms.Label();
            this.lblLicenseActivatePasswordMessage = new System.Windows.Forms.Label();
            this.tbPass = new System.Windows.Forms.TextBox();
            this.tbConfPass = new System.Windows.Forms.TextBox();
            this.lblLicenseActivatePasswd1 = new System.Windows.Forms.Label();
            this.lblLicenseActivatePasswd2 = new System.Windows.Forms.Label();
            this.lblLicenseActivateEmailMessage = new System.Windows.Forms.Label();
            this.tbEmail = new System.Windows.Forms.TextBox();
            this.tbConfEmail = new System.Windows.Forms.TextBox();
            this.lblLicenseActivateEmail1 = new System.Windows.Forms.Label();
            this.lblLicenseActivateEmail2 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnActivate = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCode
            // 
            this.lblCode.AutoSize = true;
            this.lblCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCode.ForeColor = System.Drawing.Color.FromArgb(255, 128, 0);
            this.lblCode.Location = new System.Drawing.Point(11, 18);
            this.lblCode.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblCode.Name = "lblCode";
            this.lblCode.Size = new System.Drawing.Size(35, 13);
            this.lblCode.TabIndex = 0;
            this.lblCode.Text = "code";
            // 
            // lblLicenseActivatePasswordMessage
            // 
            this.lblLicenseActivatePasswordMessage.Location = new System.Drawing.Point(17, 27);
            this.lblLicenseActivatePasswordMessage.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblLicenseActivatePasswordMessage.Name = "lblLicenseActivatePasswordMessage";
            this.lblLicenseActivatePasswordMessage.Size = new System.Drawing.Size(361, 41);
            this.lblLicenseActivatePasswordMessage.TabIndex = 1;
            this.lblLicenseActivatePasswordMessage.Text = "message";
            // 
            // tbPass
            // 
            this.tbPass.Location = new System.Drawing.Point(88, 88);
            this.tbPass.Margin = new System.Windows.Forms.Padding(2);
            this.tbPass.MaxLength = 16;
            this.tbPass.Name = "tbPass";
            this.tbPass.Size = new System.Drawing.Size(106, 20);
            this.tbPass.TabIndex = 2;
            this.tbPass.UseSystemPasswordChar = true;
            // 
            // tbConfPass
            // 
            this.tbConfPass.Location = new System.Drawing.Point(272, 88);
            this.tbConfPass.Margin = new System.Windows.Forms.Padding(2);
            this.tbConfPass.MaxLength = 16;
            this.tbConfPass.Name = "tbConfPass";
            this.tbConfPass.Size = new System.Drawing.Size(106, 20);
            this.tbConfPass.TabIndex = 3;
            this.tbConfPass.UseSystemPasswordChar = true;
            // 
            // lblLicenseActivatePasswd1
            // 
            this.lblLicenseActivatePasswd1.AutoSize = true;
            this.lblLicenseActivatePasswd1.Location = new System.Drawing.Point(17, 90);
            this.lblLicenseActivatePasswd1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblLicenseActivatePasswd1.Name = "lblLicenseActivatePasswd1";
            this.lblLicenseActivatePasswd1.Size = new System.Drawing.Size(53, 13);
            this.lblLicenseActivatePasswd1.TabIndex = 4;
            this.lblLicenseActivatePasswd1.Text = "Password";
            // 
            // lblLicenseActivatePasswd2
            // 
            this.lblLicenseActivatePasswd2.AutoSize = true;
            this.lblLicenseActivatePasswd2.Location = new System.Drawing.Point(217, 90);
            this.lblLicenseActivatePasswd2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblLicenseActivatePasswd2.Name = "lblLicenseActivatePasswd2";
            this.lblLicenseActivatePasswd2.Size = new System.Drawing.Size(42, 13);
            this.lblLicenseActivatePasswd2.TabIndex = 5;
            this.lblLicenseActivatePasswd2.Text = "Confirm";
            // 
            // lblLicenseActivateEmailMessage
            // 
            this.lblLicenseActivateEmailMessage.Location = new System.Drawing.Point(30, 25);
            this.lblLicenseActivateEmailMessage.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblLicenseActivateEmailMessage.Name = "lblLicenseActivateEmailMessage";
            this.lblLicenseActivateEmailMessage.Size = new System.Drawing.Size(360, 56);
            this.lblLicenseActivateEmailMessage.TabIndex = 6;
            this.lblLicenseActivateEmailMessage.Text = "message";
            // 
            // tbEmail
            // 
            this.tbEmail.Location = new System.Drawing.Point(104, 96);
            this.tbEmail.Margin = new System.Windows.Forms.Padding(2);
            this.tbEmail.MaxLength = 75;
            this.tbEmail.Name = "tbEmail";
            this.tbEmail.Size = new System.Drawing.Size(160, 20);
            this.tbEmail.TabIndex = 7;
            // 
            // tbConfEmail
            // 
            this.tbConfEmail.Location = new System.Drawing.Point(104, 119);
            this.tbConfEmail.Margin = new System.Windows.Forms.Padding(2);
            this.tbConfEmail.MaxLength = 75;
            this.tbConfEmail.Name = "tbConfEmail";
            this.tbConfEmail.Size = new System.Drawing.Size(160, 20);
            this.tbConfEmail.TabIndex = 8;
            // 
            // lblLicenseActivateEmail1
            // 
            this.lblLicenseActivateEmail1.AutoSize = true;
            this.lblLicenseActivateEmail1.Location = new System.Drawing.Point(33, 98);
            this.lblLicenseActivateEmail1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblLicenseActivateEmail1.Name = "lblLicenseActivateEmail1";
            this.lblLicenseActivateEmail1.Size = new System.Drawing.Size(31, 13);
            this.lblLicenseActivateEmail1.TabIndex = 9;
            this.lblLicenseActivateEmail1.Text = "email";
            // 
            // lblLicenseActivateEmail2
            // 
            this.lblLicenseActivateEmail2.AutoSize = true;
            this.lblLicenseActivateEmail2.Location = new System.Drawing.Point(33, 121);
            this.lblLicenseActivateEmail2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblLicenseActivateEmail2.Name = "lblLicenseActivateEmail2";
            this.lblLicenseActivateEmail2.Size = new System.Drawing.Size(42, 13);
            this.lblLicenseActivateEmail2.TabIndex = 10;
            this.lblLicenseActivateEmail2.Text = "Confirm";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(327, 354);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 21);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnActivate
            // 
            this.btnActivate.Location = new System.Drawing.Point(220, 354);
            this.btnActivate.Margin = new System.Windows.Forms.Padding(2);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(94, 21);
            this.btnActivate.TabIndex = 11;
            this.btnActivate.Text = "Activate";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblLicenseActivateEmailMessage);
            this.groupBox1.Controls.Add(this.tbConfEmail);
            this.groupBox1.Controls.Add(this.lblLicenseActivateEmail2);
            this.groupBox1.Controls.Add(this.tbEmail);
            this.groupBox1.Controls.Add(this.lblLicenseActivateEmail1);
            this.groupBox1.Location = new System.Drawing.Point(12, 181);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(410, 158);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblLicenseActivatePasswordMessage);
            this.groupBox2.Controls.Add(this.tbConfPass);
            this.groupBox2.Controls.Add(this.lblLicenseActivatePasswd2);
            this.groupBox2.Controls.Add(this.tbPass);
            this.groupBox2.Controls.Add(this.lblLicenseActivatePasswd1);
            this.groupBox2.Location = new System.Drawing.Point(12, 44);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(409, 122);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.TabStop = false;
            // 
            // TFActivation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(438, 386);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.lblCode);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "TFActivation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GarsaLio License Activation";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblLicenseActivatePasswordMessage;
        private System.Windows.Forms.Label lblLicenseActivatePasswd1;
        private System.Windows.Forms.Label lblLicenseActivatePasswd2;
        private System.Windows.Forms.Label lblLicenseActivateEmailMessage;
        private System.Windows.Forms.Label lblLicenseActivateEmail1;
        private System.Windows.Forms.Label lblLicenseActivateEmail2;
        private System.Windows.Forms.Button btnCancel;
        public System.Windows.Forms.TextBox tbPass;
        public System.Windows.Forms.TextBox tbConfPass;
        public System.Windows.Forms.TextBox tbEmail;
        public System.Windows.Forms.TextBox tbConfEmail;
        public System.Windows.Forms.Button btnActivate;
        public System.Windows.Forms.Label lblCode;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
    }
}
