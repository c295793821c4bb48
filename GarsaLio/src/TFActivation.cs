/*
 * Asks for a password and an email address, each typed twice, for license activation. LocalizeForm
 * swaps the designer's placeholder texts for resource strings. btnActivate_Click checks the four
 * boxes and sets DialogResult OK, while the Cancel button returns Cancel through its designer-set
 * DialogResult. The entry boxes are public so the caller can read them after the dialog closes.
 */
using System;
using System.Windows.Forms;

using System.Resources;

namespace GarsaLio {
    public partial class TFActivation : Form {
        public TFActivation() {
            InitializeComponent();

            // This must follow InitializeComponent, which creates the labels and buttons and gives
            // them placeholder texts.
            LocalizeForm();
        }

        private void LocalizeForm(){
            this.lblLicenseActivateEmail1.Text = Properties.Resources.LicenseActivateLabelEmail1;
            this.lblLicenseActivateEmail2.Text = Properties.Resources.LicenseActivateLabelEmail2;
            this.lblLicenseActivateEmailMessage.Text = Properties.Resources.LicenseActivateLabelEmailMessage;
            this.lblLicenseActivatePasswordMessage.Text = Properties.Resources.LicenseActivateLabelPasswdMessage;
            this.lblLicenseActivatePasswd1.Text = Properties.Resources.LicenseActivateLabelPasswd1;
            this.lblLicenseActivatePasswd2.Text = Properties.Resources.LicenseActivateLabelPasswd2;
            this.btnActivate.Text = Properties.Resources.LicActivate;
            this.btnCancel.Text = Properties.Resources.Button_Cancel;
        }

        private void btnActivate_Click(object sender, EventArgs e) {
            // Only a full pass sets OK, which closes the dialog.
            // Whitespace-only input counts as empty. Both empty checks run before the match
            // checks, so a blank field is reported instead of a mismatch.
            if(this.tbPass.Text.Trim().Length < 1){
                MessageBox.Show(Properties.Resources.LicensingWarningNoPassword, Properties.Resources.AlertBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (this.tbEmail.Text.Trim().Length < 1) {
                MessageBox.Show(Properties.Resources.LicensingWarningNoEmail, Properties.Resources.AlertBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Both comparisons use trimmed text and are case-sensitive, so "abc " matches "abc"
            // but "Abc" does not.
            if (this.tbPass.Text.Trim() != this.tbConfPass.Text.Trim()) {
                MessageBox.Show(Properties.Resources.LicensingWarningPasswordNoMatch, Properties.Resources.AlertBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (this.tbEmail.Text.Trim() != this.tbConfEmail.Text.Trim()) {
                MessageBox.Show(Properties.Resources.LicensingWarningEmailNoMatch, Properties.Resources.AlertBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
       

            // The public text boxes still hold the untrimmed input, because the trimming above
            // applies only to the checks.
            this.DialogResult = DialogResult.OK;
        }
    }
}
