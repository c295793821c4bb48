using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarsaLio
{
	public partial class RemoteBrowseFolder : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code

		//Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer. 
        //Do not modify it using the code editor.
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TreeView tvwFolders;
        private System.Windows.Forms.ImageList imlTreeview;
		private Button btnChangeRetrieveFolder;
		private PictureBox imgAnimation;
		private TextBox statusText;
		private Button btnUncheckAll;
		private Button btnRetrieveAll;
		private Label lblRetrieveTarget;
		
		[System.Diagnostics.DebuggerStepThrough()]private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteBrowseFolder));
            this.lblDescription = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tvwFolders = new System.Windows.Forms.TreeView();
            this.imlTreeview = new System.Windows.Forms.ImageList(this.components);
            this.btnChangeRetrieveFolder = new System.Windows.Forms.Button();
            this.imgAnimation = new System.Windows.Forms.PictureBox();
            this.statusText = new System.Windows.Forms.TextBox();
            this.btnUncheckAll = new System.Windows.Forms.Button();
            this.btnRetrieveAll = new System.Windows.Forms.Button();
            this.lblRetrieveTarget = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.imgAnimation)).BeginInit();
            this.SuspendLayout();
            //
            //lblDescription
            //
            this.lblDescription.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.lblDescription.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDescription.Location = new System.Drawing.Point(12, 14);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(429, 33);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "label1";
            //
            //btnOk
            //
            this.btnOk.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.btnOk.Location = new System.Drawing.Point(285, 345);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "button1";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            //
            //btnCancel
            //
            this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(367, 345);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "button2";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            //tvwFolders
            //
            this.tvwFolders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tvwFolders.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tvwFolders.HideSelection = false;
            this.tvwFolders.ImageIndex = 0;
            this.tvwFolders.ImageList = this.imlTreeview;
            this.tvwFolders.Location = new System.Drawing.Point(12, 87);
            this.tvwFolders.Name = "tvwFolders";
            this.tvwFolders.PathSeparator = "/";
            this.tvwFolders.SelectedImageIndex = 0;
            this.tvwFolders.Size = new System.Drawing.Size(430, 248);
            this.tvwFolders.TabIndex = 1;
            this.tvwFolders.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwFolders_BeforeExpand);
            this.tvwFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwFolders_AfterSelect);
            this.tvwFolders.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwFolders_BeforeCheck);
            //
            //imlTreeview
            //
            this.imlTreeview.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlTreeview.ImageStream")));
            this.imlTreeview.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imlTreeview.Images.SetKeyName(0, "Web");
            this.imlTreeview.Images.SetKeyName(1, "folder_closed");
            this.imlTreeview.Images.SetKeyName(2, "folder_open");
            //
            //btnChangeRetrieveFolder
            //
            this.btnChangeRetrieveFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnChangeRetrieveFolder.Location = new System.Drawing.Point(379, 5);
            this.btnChangeRetrieveFolder.Name = "btnChangeRetrieveFolder";
            this.btnChangeRetrieveFolder.Size = new System.Drawing.Size(63, 23);
            this.btnChangeRetrieveFolder.TabIndex = 2;
            this.btnChangeRetrieveFolder.Text = "change";
            this.btnChangeRetrieveFolder.UseVisualStyleBackColor = true;
            this.btnChangeRetrieveFolder.Click += new System.EventHandler(this.btnChangeRetrieveFolder_Click);
            //
            //imgAnimation
            //
            this.imgAnimation.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.imgAnimation.BackColor = System.Drawing.SystemColors.Window;
            this.imgAnimation.Image = global::GarsaLio.Properties.Resources.SEARCH_00;
            this.imgAnimation.Location = new System.Drawing.Point(13, 87);
            this.imgAnimation.Name = "imgAnimation";
            this.imgAnimation.Size = new System.Drawing.Size(428, 247);
            this.imgAnimation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.imgAnimation.TabIndex = 6;
            this.imgAnimation.TabStop = false;
            this.imgAnimation.Visible = false;
            //
            //statusText
            //
            this.statusText.BackColor = System.Drawing.SystemColors.Window;
            this.statusText.CausesValidation = false;
            this.statusText.Enabled = false;
            this.statusText.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusText.Location = new System.Drawing.Point(12, 59);
            this.statusText.Name = "statusText";
            this.statusText.ReadOnly = true;
            this.statusText.Size = new System.Drawing.Size(430, 22);
            this.statusText.TabIndex = 8;
            //
            //btnUncheckAll
            //
            this.btnUncheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnUncheckAll.Location = new System.Drawing.Point(94, 345);
            this.btnUncheckAll.Name = "btnUncheckAll";
            this.btnUncheckAll.Size = new System.Drawing.Size(75, 23);
            this.btnUncheckAll.TabIndex = 9;
            this.btnUncheckAll.Text = "button1";
            this.btnUncheckAll.UseVisualStyleBackColor = true;
            this.btnUncheckAll.Click += new System.EventHandler(this.btnUncheckAll_Click);
            //
            //btnRetrieveAll
            //
            this.btnRetrieveAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRetrieveAll.Location = new System.Drawing.Point(12, 345);
            this.btnRetrieveAll.Name = "btnRetrieveAll";
            this.btnRetrieveAll.Size = new System.Drawing.Size(75, 23);
            this.btnRetrieveAll.TabIndex = 10;
            this.btnRetrieveAll.Text = "button1";
            this.btnRetrieveAll.UseVisualStyleBackColor = true;
            this.btnRetrieveAll.Click += new System.EventHandler(this.btnNewFolder_Click);
            //
            //lblRetrieveTarget
            //
            this.lblRetrieveTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRetrieveTarget.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRetrieveTarget.Location = new System.Drawing.Point(12, 9);
            this.lblRetrieveTarget.Name = "lblRetrieveTarget";
            this.lblRetrieveTarget.Size = new System.Drawing.Size(360, 47);
            this.lblRetrieveTarget.TabIndex = 11;
            this.lblRetrieveTarget.Text = "label1";
            //
            //RemoteBrowseFolder
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(454, 380);
            this.Controls.Add(this.lblRetrieveTarget);
            this.Controls.Add(this.btnRetrieveAll);
            this.Controls.Add(this.btnUncheckAll);
            this.Controls.Add(this.statusText);
            this.Controls.Add(this.imgAnimation);
            this.Controls.Add(this.tvwFolders);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnChangeRetrieveFolder);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lblDescription);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoteBrowseFolder";
            this.ShowInTaskbar = false;
            this.Text = "RemoteBrowseFolder";
            ((System.ComponentModel.ISupportInitialize)(this.imgAnimation)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}		
		#endregion			
	}
}
