/*
 * Dialog built entirely in code that asks for a new folder's name: a text box with OK and Cancel
 * buttons whose DialogResult closes the dialog, with Enter and Esc mapped to them. The caller
 * reads FolderName after the dialog returns OK.
 */
using System;
using System.Windows.Forms;

namespace GarsaLio
{
    /// <summary>
    /// Asks for the name of a new folder.
    /// </summary>
    public class CreateNewRemoteFolder : Form
    {
        private TextBox txtFolderName;

        public CreateNewRemoteFolder()
        {
            Text = Properties.Resources.RemoteFolderBrowse_NewFolder;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(300, 80);
            txtFolderName = new TextBox();
            txtFolderName.Name = "txtFolderName";
            txtFolderName.SetBounds(12, 12, 276, 20);
            Button btnOk = new Button();
            btnOk.Text = Properties.Resources.Button_Ok;
            // Clicking a button that has a DialogResult closes a modal form with that result.
            btnOk.DialogResult = DialogResult.OK;
            btnOk.SetBounds(132, 44, 75, 23);
            Button btnCancel = new Button();
            btnCancel.Text = Properties.Resources.Button_Cancel;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(213, 44, 75, 23);
            Controls.AddRange(new Control[] { txtFolderName, btnOk, btnCancel });
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        public string FolderName
        {
            // Leading and trailing spaces are dropped, so a name of only spaces comes back empty.
            get { return txtFolderName.Text.Trim(); }
            set { txtFolderName.Text = value; }
        }
    }
}
