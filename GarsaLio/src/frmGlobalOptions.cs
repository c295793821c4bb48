/*
 * Implements a fixed-size options dialog that edits the shared GlobalSettings across four tabs:
 * general (error panel, shadow copy, firewall and proxy), SMTP log mail, default remote login, and
 * local sync-owner password. Each tab has a Refresh method that reloads settings with
 * GlobalSettings.LoadSettings while _isRefreshing is set, fills its controls and clears that tab's
 * change flag. Control change handlers set the flag and call updateSaveButtons, which relabels and
 * enables OK and Revert. Saving is done per tab: OK saves the visible tab, and
 * tabControl_Selecting asks Yes/No/Cancel before leaving a tab with unsaved edits. Every Save
 * method reloads settings first and writes back only its own fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GarsaLio.GalvoNix;


namespace GarsaLio
{
    public class frmGlobalOptions : Form
    {
        private IContainer components  = null;
        private Button btnCancel;
        private Button btnOk;
        private Button revertButton;
        private ToolTip toolTipDragDrop;
        private ToolTip toolTipBrowse;
        private Button btnOptionsHelp;
        private TabPage tpAccountLogin;
        private GroupBox bxDefLogin;
        private TextBox txtDefLoginPass;
        private Label lblDefLoginMessage;
        private Label lblDefLoginPass;
        private TextBox txtDefLoginUser;
        private Label lblDefLoginUser;
        private TabPage tpSMTPSettings;
        private Button btnTestEmail;
        private GroupBox grSMTP;
        private CheckBox chkUseNetworkCredentials;
        private TextBox txtSmtpServer;
        private Label lblSmtpServerName;
        private TextBox txtSmtpUserName;
        private CheckBox chkSmtpUseSSL;
        private Label lblSmtpUserName;
        private Label lblSmtpServerPort;
        private TextBox txtSmtpPassword;
        private TextBox txtSmtpServerPort;
        private Label lblSMTPPassword;
        private GroupBox grMailSettings;
        private TextBox txtLogMailFrom;
        private Label lblFromAddress;
        private TextBox txtLogMailAddress;
        private Label lblToAddress;
        private Label lblMailSettingsWarning;
        private TabPage tpGlobalSettings;
        private GroupBox bxShadowCopy;
        private CheckBox chkUseShadowCopy;
        private Label lblGlobalOptionsWarning;
        private GroupBox groupBox1;
        private CheckBox chkShowErrors;
        private GroupBox gbFirewallSettings;
        private TextBox txtProxyPassword;
        private Label lblPassword;
        private TextBox txtProxyUserName;
        private Label lblUserName;
        private TextBox txtProxyPort;
        private Label lblProxyPort;
        private TextBox txtProxyServer;
        private Label lblProxyServer;
        private ComboBox cmbFirewallType;
        private Label lblFirewallType;
        private TabControl tabControl;
        private TabPage tpLocalCredentials;
        private GroupBox bxSyncOwner;
        private Label lblSyncOwnerPass;
        private TextBox txtSyncOwnerPassword;
        private Label lblSyncOwnerMessage;
        private Label lblDefLoginProgress;
        /// <summary>
        /// Set only by SaveSettings; once true, frmOptions_FormClosing forces the dialog result to
        /// OK.
        /// </summary>
        private bool isSavedConfig = false;
        /// <summary>
        /// Replaced by every Refresh and Save call with a freshly loaded copy.
        /// UpdateFirewallControls reads proxy values from it and UpdateFirewallSettings writes into
        /// it, so the object must already be loaded when either runs.
        /// </summary>
        private GalvoNix.GlobalSettings globalSettings;
        /// <summary>
        /// Per-tab dirty flags, read by updateSaveButtons and hasChanges and cleared by the
        /// matching Refresh or Save method.
        /// </summary>
        private bool globalDataChanged = false;
        private bool smtpDataChanged = false;
        private bool accountDataChanged = false;
        private bool localCredentialDataChanged = false;
        /// <summary>
        /// Set only by the rdBtnBasic and rdBtnAdvanced handlers; it is cleared nowhere else, so
        /// once set, hasChanges stays true.
        /// </summary>
        private bool userLevelDataChanged = false;
        /// <summary>
        /// True while a Refresh method writes into the controls, so that their TextChanged and
        /// CheckedChanged handlers return early instead of marking the tab dirty.
        /// </summary>
        private bool _isRefreshing = false;
        /// <summary>
        /// Disposes the components container, which owns the two tooltips created in
        /// InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the four tab pages and the buttons and wires their events: text boxes and
        /// checkboxes route to the per-tab change handlers, and tab switching goes through
        /// tabControl_Selecting. Texts such as "button1" and "label2" are replaced by
        /// LocalizeInterface.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGlobalOptions));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.revertButton = new System.Windows.Forms.Button();
            this.toolTipDragDrop = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipBrowse = new System.Windows.Forms.ToolTip(this.components);
            this.btnOptionsHelp = new System.Windows.Forms.Button();
            this.tpAccountLogin = new System.Windows.Forms.TabPage();
            this.bxDefLogin = new System.Windows.Forms.GroupBox();
            this.txtDefLoginPass = new System.Windows.Forms.TextBox();
            this.lblDefLoginMessage = new System.Windows.Forms.Label();
            this.lblDefLoginPass = new System.Windows.Forms.Label();
            this.txtDefLoginUser = new System.Windows.Forms.TextBox();
            this.lblDefLoginUser = new System.Windows.Forms.Label();
            this.tpSMTPSettings = new System.Windows.Forms.TabPage();
            this.btnTestEmail = new System.Windows.Forms.Button();
            this.grSMTP = new System.Windows.Forms.GroupBox();
            this.chkUseNetworkCredentials = new System.Windows.Forms.CheckBox();
            this.txtSmtpServer = new System.Windows.Forms.TextBox();
            this.lblSmtpServerName = new System.Windows.Forms.Label();
            this.txtSmtpUserName = new System.Windows.Forms.TextBox();
            this.chkSmtpUseSSL = new System.Windows.Forms.CheckBox();
            this.lblSmtpUserName = new System.Windows.Forms.Label();
            this.lblSmtpServerPort = new System.Windows.Forms.Label();
            this.txtSmtpPassword = new System.Windows.Forms.TextBox();
            this.txtSmtpServerPort = new System.Windows.Forms.TextBox();
            this.lblSMTPPassword = new System.Windows.Forms.Label();
            this.grMailSettings = new System.Windows.Forms.GroupBox();
            this.txtLogMailFrom = new System.Windows.Forms.TextBox();
            this.lblFromAddress = new System.Windows.Forms.Label();
            this.txtLogMailAddress = new System.Windows.Forms.TextBox();
            this.lblToAddress = new System.Windows.Forms.Label();
            this.lblMailSettingsWarning = new System.Windows.Forms.Label();
            this.tpGlobalSettings = new System.Windows.Forms.TabPage();
            this.bxShadowCopy = new System.Windows.Forms.GroupBox();
            this.chkUseShadowCopy = new System.Windows.Forms.CheckBox();
            this.lblGlobalOptionsWarning = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkShowErrors = new System.Windows.Forms.CheckBox();
            this.gbFirewallSettings = new System.Windows.Forms.GroupBox();
            this.txtProxyPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtProxyUserName = new System.Windows.Forms.TextBox();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtProxyPort = new System.Windows.Forms.TextBox();
            this.lblProxyPort = new System.Windows.Forms.Label();
            this.txtProxyServer = new System.Windows.Forms.TextBox();
            this.lblProxyServer = new System.Windows.Forms.Label();
            this.cmbFirewallType = new System.Windows.Forms.ComboBox();
            this.lblFirewallType = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tpLocalCredentials = new System.Windows.Forms.TabPage();
            this.bxSyncOwner = new System.Windows.Forms.GroupBox();
            this.lblSyncOwnerPass = new System.Windows.Forms.Label();
            this.txtSyncOwnerPassword = new System.Windows.Forms.TextBox();
            this.lblSyncOwnerMessage = new System.Windows.Forms.Label();
            this.lblDefLoginProgress = new System.Windows.Forms.Label();
            this.tpAccountLogin.SuspendLayout();
            this.bxDefLogin.SuspendLayout();
            this.tpSMTPSettings.SuspendLayout();
            this.grSMTP.SuspendLayout();
            this.grMailSettings.SuspendLayout();
            this.tpGlobalSettings.SuspendLayout();
            this.bxShadowCopy.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.gbFirewallSettings.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tpLocalCredentials.SuspendLayout();
            this.bxSyncOwner.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(425, 416);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "button1";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(344, 416);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "button1";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // revertButton
            // 
            this.revertButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.revertButton.Location = new System.Drawing.Point(263, 416);
            this.revertButton.Name = "revertButton";
            this.revertButton.Size = new System.Drawing.Size(75, 23);
            this.revertButton.TabIndex = 3;
            this.revertButton.Text = "Revert";
            this.revertButton.UseVisualStyleBackColor = true;
            this.revertButton.Click += new System.EventHandler(this.revertButton_Click);
            // 
            // toolTipDragDrop
            // 
            this.toolTipDragDrop.IsBalloon = true;
            this.toolTipDragDrop.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // 
            // toolTipBrowse
            // 
            this.toolTipBrowse.IsBalloon = true;
            this.toolTipBrowse.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // 
            // btnOptionsHelp
            // 
            this.btnOptionsHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnOptionsHelp.Location = new System.Drawing.Point(6, 416);
            this.btnOptionsHelp.Name = "btnOptionsHelp";
            this.btnOptionsHelp.Size = new System.Drawing.Size(75, 23);
            this.btnOptionsHelp.TabIndex = 4;
            this.btnOptionsHelp.Text = "Help";
            this.btnOptionsHelp.UseVisualStyleBackColor = true;
            this.btnOptionsHelp.Click += new System.EventHandler(this.btnOptionsHelp_Click);
            // 
            // tpAccountLogin
            // 
            this.tpAccountLogin.Controls.Add(this.lblDefLoginProgress);
            this.tpAccountLogin.Controls.Add(this.bxDefLogin);
            this.tpAccountLogin.Location = new System.Drawing.Point(4, 22);
            this.tpAccountLogin.Name = "tpAccountLogin";
            this.tpAccountLogin.Padding = new System.Windows.Forms.Padding(3);
            this.tpAccountLogin.Size = new System.Drawing.Size(491, 375);
            this.tpAccountLogin.TabIndex = 5;
            this.tpAccountLogin.Text = "Default Login";
            this.tpAccountLogin.UseVisualStyleBackColor = true;
            // 
            // bxDefLogin
            // 
            this.bxDefLogin.Controls.Add(this.txtDefLoginPass);
            this.bxDefLogin.Controls.Add(this.lblDefLoginMessage);
            this.bxDefLogin.Controls.Add(this.lblDefLoginPass);
            this.bxDefLogin.Controls.Add(this.txtDefLoginUser);
            this.bxDefLogin.Controls.Add(this.lblDefLoginUser);
            this.bxDefLogin.Location = new System.Drawing.Point(30, 68);
            this.bxDefLogin.Name = "bxDefLogin";
            this.bxDefLogin.Size = new System.Drawing.Size(425, 219);
            this.bxDefLogin.TabIndex = 15;
            this.bxDefLogin.TabStop = false;
            this.bxDefLogin.Text = "Default remote login";
            // 
            // txtDefLoginPass
            // 
            this.txtDefLoginPass.Location = new System.Drawing.Point(139, 163);
            this.txtDefLoginPass.Name = "txtDefLoginPass";
            this.txtDefLoginPass.Size = new System.Drawing.Size(214, 20);
            this.txtDefLoginPass.TabIndex = 12;
            this.txtDefLoginPass.UseSystemPasswordChar = true;
            this.txtDefLoginPass.TextChanged += new System.EventHandler(this.AccountLoginDataChanged);
            // 
            // lblDefLoginMessage
            // 
            this.lblDefLoginMessage.Location = new System.Drawing.Point(18, 28);
            this.lblDefLoginMessage.Name = "lblDefLoginMessage";
            this.lblDefLoginMessage.Size = new System.Drawing.Size(390, 66);
            this.lblDefLoginMessage.TabIndex = 16;
            this.lblDefLoginMessage.Text = "stuff";
            // 
            // lblDefLoginPass
            // 
            this.lblDefLoginPass.AutoSize = true;
            this.lblDefLoginPass.Location = new System.Drawing.Point(23, 166);
            this.lblDefLoginPass.Name = "lblDefLoginPass";
            this.lblDefLoginPass.Size = new System.Drawing.Size(30, 13);
            this.lblDefLoginPass.TabIndex = 13;
            this.lblDefLoginPass.Text = "Pass";
            // 
            // txtDefLoginUser
            // 
            this.txtDefLoginUser.Location = new System.Drawing.Point(139, 130);
            this.txtDefLoginUser.Name = "txtDefLoginUser";
            this.txtDefLoginUser.Size = new System.Drawing.Size(214, 20);
            this.txtDefLoginUser.TabIndex = 10;
            this.txtDefLoginUser.TextChanged += new System.EventHandler(this.AccountLoginDataChanged);
            // 
            // lblDefLoginUser
            // 
            this.lblDefLoginUser.AutoSize = true;
            this.lblDefLoginUser.Location = new System.Drawing.Point(23, 134);
            this.lblDefLoginUser.Name = "lblDefLoginUser";
            this.lblDefLoginUser.Size = new System.Drawing.Size(29, 13);
            this.lblDefLoginUser.TabIndex = 11;
            this.lblDefLoginUser.Text = "User";
            // 
            // tpSMTPSettings
            // 
            this.tpSMTPSettings.BackColor = Color.Transparent;
            this.tpSMTPSettings.Controls.Add(this.btnTestEmail);
            this.tpSMTPSettings.Controls.Add(this.grSMTP);
            this.tpSMTPSettings.Controls.Add(this.grMailSettings);
            this.tpSMTPSettings.Controls.Add(this.lblMailSettingsWarning);
            this.tpSMTPSettings.Location = new System.Drawing.Point(4, 22);
            this.tpSMTPSettings.Name = "tpSMTPSettings";
            this.tpSMTPSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tpSMTPSettings.Size = new System.Drawing.Size(491, 375);
            this.tpSMTPSettings.TabIndex = 4;
            this.tpSMTPSettings.Text = "SMTP Settings";
            this.tpSMTPSettings.UseVisualStyleBackColor = true;
            // 
            // btnTestEmail
            // 
            this.btnTestEmail.Location = new System.Drawing.Point(400, 314);
            this.btnTestEmail.Name = "btnTestEmail";
            this.btnTestEmail.Size = new System.Drawing.Size(75, 32);
            this.btnTestEmail.TabIndex = 16;
            this.btnTestEmail.Text = "Test emil";
            this.btnTestEmail.UseVisualStyleBackColor = true;
            this.btnTestEmail.Click += new System.EventHandler(this.btnTestEmail_Click);
            // 
            // grSMTP
            // 
            this.grSMTP.Controls.Add(this.chkUseNetworkCredentials);
            this.grSMTP.Controls.Add(this.txtSmtpServer);
            this.grSMTP.Controls.Add(this.lblSmtpServerName);
            this.grSMTP.Controls.Add(this.txtSmtpUserName);
            this.grSMTP.Controls.Add(this.chkSmtpUseSSL);
            this.grSMTP.Controls.Add(this.lblSmtpUserName);
            this.grSMTP.Controls.Add(this.lblSmtpServerPort);
            this.grSMTP.Controls.Add(this.txtSmtpPassword);
            this.grSMTP.Controls.Add(this.txtSmtpServerPort);
            this.grSMTP.Controls.Add(this.lblSMTPPassword);
            this.grSMTP.Location = new System.Drawing.Point(20, 156);
            this.grSMTP.Name = "grSMTP";
            this.grSMTP.Size = new System.Drawing.Size(365, 190);
            this.grSMTP.TabIndex = 15;
            this.grSMTP.TabStop = false;
            this.grSMTP.Text = "Outgoing SMTP settings";
            // 
            // chkUseNetworkCredentials
            // 
            this.chkUseNetworkCredentials.AutoSize = true;
            this.chkUseNetworkCredentials.Location = new System.Drawing.Point(13, 104);
            this.chkUseNetworkCredentials.Name = "chkUseNetworkCredentials";
            this.chkUseNetworkCredentials.Size = new System.Drawing.Size(180, 17);
            this.chkUseNetworkCredentials.TabIndex = 9;
            this.chkUseNetworkCredentials.Text = "Use Default Network Credentials";
            this.chkUseNetworkCredentials.UseVisualStyleBackColor = true;
            this.chkUseNetworkCredentials.CheckedChanged += new System.EventHandler(this.chkUseNetworkCredentials_CheckedChanged);
            // 
            // txtSmtpServer
            // 
            this.txtSmtpServer.Location = new System.Drawing.Point(175, 34);
            this.txtSmtpServer.Name = "txtSmtpServer";
            this.txtSmtpServer.Size = new System.Drawing.Size(178, 20);
            this.txtSmtpServer.TabIndex = 0;
            this.txtSmtpServer.TextChanged += new System.EventHandler(this.SMTPDataChanged);
            // 
            // lblSmtpServerName
            // 
            this.lblSmtpServerName.AutoSize = true;
            this.lblSmtpServerName.Location = new System.Drawing.Point(10, 37);
            this.lblSmtpServerName.Name = "lblSmtpServerName";
            this.lblSmtpServerName.Size = new System.Drawing.Size(161, 13);
            this.lblSmtpServerName.TabIndex = 1;
            this.lblSmtpServerName.Text = "SMTP Server Name/IP Address:";
            // 
            // txtSmtpUserName
            // 
            this.txtSmtpUserName.Location = new System.Drawing.Point(175, 132);
            this.txtSmtpUserName.Name = "txtSmtpUserName";
            this.txtSmtpUserName.Size = new System.Drawing.Size(178, 20);
            this.txtSmtpUserName.TabIndex = 2;
            this.txtSmtpUserName.TextChanged += new System.EventHandler(this.SMTPDataChanged);
            // 
            // chkSmtpUseSSL
            // 
            this.chkSmtpUseSSL.AutoSize = true;
            this.chkSmtpUseSSL.Location = new System.Drawing.Point(285, 64);
            this.chkSmtpUseSSL.Name = "chkSmtpUseSSL";
            this.chkSmtpUseSSL.Size = new System.Drawing.Size(68, 17);
            this.chkSmtpUseSSL.TabIndex = 8;
            this.chkSmtpUseSSL.Text = "Use SSL";
            this.chkSmtpUseSSL.UseVisualStyleBackColor = true;
            this.chkSmtpUseSSL.CheckedChanged += new System.EventHandler(this.ckSmtpUseSSL_CheckedChanged);
            // 
            // lblSmtpUserName
            // 
            this.lblSmtpUserName.AutoSize = true;
            this.lblSmtpUserName.Location = new System.Drawing.Point(10, 135);
            this.lblSmtpUserName.Name = "lblSmtpUserName";
            this.lblSmtpUserName.Size = new System.Drawing.Size(139, 13);
            this.lblSmtpUserName.TabIndex = 3;
            this.lblSmtpUserName.Text = "SMTP User Name(optional):";
            // 
            // lblSmtpServerPort
            // 
            this.lblSmtpServerPort.AutoSize = true;
            this.lblSmtpServerPort.Location = new System.Drawing.Point(11, 64);
            this.lblSmtpServerPort.Name = "lblSmtpServerPort";
            this.lblSmtpServerPort.Size = new System.Drawing.Size(144, 13);
            this.lblSmtpServerPort.TabIndex = 7;
            this.lblSmtpServerPort.Text = "SMTP Server Port (Optional):";
            // 
            // txtSmtpPassword
            // 
            this.txtSmtpPassword.Location = new System.Drawing.Point(175, 158);
            this.txtSmtpPassword.Name = "txtSmtpPassword";
            this.txtSmtpPassword.Size = new System.Drawing.Size(178, 20);
            this.txtSmtpPassword.TabIndex = 4;
            this.txtSmtpPassword.UseSystemPasswordChar = true;
            this.txtSmtpPassword.TextChanged += new System.EventHandler(this.SMTPDataChanged);
            // 
            // txtSmtpServerPort
            // 
            this.txtSmtpServerPort.Location = new System.Drawing.Point(175, 61);
            this.txtSmtpServerPort.Name = "txtSmtpServerPort";
            this.txtSmtpServerPort.Size = new System.Drawing.Size(44, 20);
            this.txtSmtpServerPort.TabIndex = 6;
            this.txtSmtpServerPort.TextChanged += new System.EventHandler(this.SMTPDataChanged);
            // 
            // lblSMTPPassword
            // 
            this.lblSMTPPassword.AutoSize = true;
            this.lblSMTPPassword.Location = new System.Drawing.Point(11, 161);
            this.lblSMTPPassword.Name = "lblSMTPPassword";
            this.lblSMTPPassword.Size = new System.Drawing.Size(132, 13);
            this.lblSMTPPassword.TabIndex = 5;
            this.lblSMTPPassword.Text = "SMTP Password(optional):";
            // 
            // grMailSettings
            // 
            this.grMailSettings.Controls.Add(this.txtLogMailFrom);
            this.grMailSettings.Controls.Add(this.lblFromAddress);
            this.grMailSettings.Controls.Add(this.txtLogMailAddress);
            this.grMailSettings.Controls.Add(this.lblToAddress);
            this.grMailSettings.Location = new System.Drawing.Point(20, 61);
            this.grMailSettings.Name = "grMailSettings";
            this.grMailSettings.Size = new System.Drawing.Size(365, 83);
            this.grMailSettings.TabIndex = 14;
            this.grMailSettings.TabStop = false;
            this.grMailSettings.Text = "Mail Settings";
            // 
            // txtLogMailFrom
            // 
            this.txtLogMailFrom.Location = new System.Drawing.Point(139, 47);
            this.txtLogMailFrom.Name = "txtLogMailFrom";
            this.txtLogMailFrom.Size = new System.Drawing.Size(214, 20);
            this.txtLogMailFrom.TabIndex = 12;
            this.txtLogMailFrom.TextChanged += new System.EventHandler(this.SMTPDataChanged);
            // 
            // lblFromAddress
            // 
            this.lblFromAddress.AutoSize = true;
            this.lblFromAddress.Location = new System.Drawing.Point(23, 50);
            this.lblFromAddress.Name = "lblFromAddress";
            this.lblFromAddress.Size = new System.Drawing.Size(90, 13);
            this.lblFromAddress.TabIndex = 13;
            this.lblFromAddress.Text = "Sender (optional):";
            // 
            // txtLogMailAddress
            // 
            this.txtLogMailAddress.Location = new System.Drawing.Point(139, 21);
            this.txtLogMailAddress.Name = "txtLogMailAddress";
            this.txtLogMailAddress.Size = new System.Drawing.Size(214, 20);
            this.txtLogMailAddress.TabIndex = 10;
            this.txtLogMailAddress.TextChanged += new System.EventHandler(this.SMTPDataChanged);
            // 
            // lblToAddress
            // 
            this.lblToAddress.AutoSize = true;
            this.lblToAddress.Location = new System.Drawing.Point(23, 25);
            this.lblToAddress.Name = "lblToAddress";
            this.lblToAddress.Size = new System.Drawing.Size(79, 13);
            this.lblToAddress.TabIndex = 11;
            this.lblToAddress.Text = "Send Email To:";
            // 
            // lblMailSettingsWarning
            // 
            this.lblMailSettingsWarning.ForeColor = System.Drawing.Color.Coral;
            this.lblMailSettingsWarning.Location = new System.Drawing.Point(86, 13);
            this.lblMailSettingsWarning.Name = "lblMailSettingsWarning";
            this.lblMailSettingsWarning.Size = new System.Drawing.Size(198, 49);
            this.lblMailSettingsWarning.TabIndex = 9;
            this.lblMailSettingsWarning.Text = "These settings are used for mailing logs by all sync defs that have \"mail logs\" " +
                                           "option turned on. ";
            // 
            // tpGlobalSettings
            // 
            this.tpGlobalSettings.BackColor = Color.Transparent;
            this.tpGlobalSettings.Controls.Add(this.bxShadowCopy);
            this.tpGlobalSettings.Controls.Add(this.lblGlobalOptionsWarning);
            this.tpGlobalSettings.Controls.Add(this.groupBox1);
            this.tpGlobalSettings.Controls.Add(this.gbFirewallSettings);
            this.tpGlobalSettings.Location = new System.Drawing.Point(4, 22);
            this.tpGlobalSettings.Name = "tpGlobalSettings";
            this.tpGlobalSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tpGlobalSettings.Size = new System.Drawing.Size(491, 375);
            this.tpGlobalSettings.TabIndex = 1;
            this.tpGlobalSettings.Text = "General";
            this.tpGlobalSettings.UseVisualStyleBackColor = true;
            // 
            // bxShadowCopy
            // 
            this.bxShadowCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bxShadowCopy.Controls.Add(this.chkUseShadowCopy);
            this.bxShadowCopy.Location = new System.Drawing.Point(6, 317);
            this.bxShadowCopy.Name = "bxShadowCopy";
            this.bxShadowCopy.Size = new System.Drawing.Size(480, 47);
            this.bxShadowCopy.TabIndex = 3;
            this.bxShadowCopy.TabStop = false;
            this.bxShadowCopy.Text = "Copy Open Files";
            // 
            // chkUseShadowCopy
            // 
            this.chkUseShadowCopy.AutoSize = true;
            this.chkUseShadowCopy.Location = new System.Drawing.Point(13, 20);
            this.chkUseShadowCopy.Name = "chkUseShadowCopy";
            this.chkUseShadowCopy.Size = new System.Drawing.Size(153, 17);
            this.chkUseShadowCopy.TabIndex = 0;
            this.chkUseShadowCopy.Text = "Use Shadow Copy Service";
            this.chkUseShadowCopy.UseVisualStyleBackColor = true;
            this.chkUseShadowCopy.CheckedChanged += new System.EventHandler(this.chkUseShadowCopy_CheckedChanged);
            // 
            // lblGlobalOptionsWarning
            // 
            this.lblGlobalOptionsWarning.ForeColor = System.Drawing.Color.Coral;
            this.lblGlobalOptionsWarning.Location = new System.Drawing.Point(92, 12);
            this.lblGlobalOptionsWarning.Name = "lblGlobalOptionsWarning";
            this.lblGlobalOptionsWarning.Size = new System.Drawing.Size(228, 16);
            this.lblGlobalOptionsWarning.TabIndex = 11;
            this.lblGlobalOptionsWarning.Text = "These options will apply to all sync definitions!";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.chkShowErrors);
            this.groupBox1.Location = new System.Drawing.Point(6, 31);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(480, 47);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Errors";
            // 
            // chkShowErrors
            // 
            this.chkShowErrors.AutoSize = true;
            this.chkShowErrors.Location = new System.Drawing.Point(12, 20);
            this.chkShowErrors.Name = "chkShowErrors";
            this.chkShowErrors.Size = new System.Drawing.Size(166, 17);
            this.chkShowErrors.TabIndex = 0;
            this.chkShowErrors.Text = "Show warning panel on errors";
            this.chkShowErrors.UseVisualStyleBackColor = true;
            this.chkShowErrors.CheckedChanged += new System.EventHandler(this.GlobalFormDataChanged);
            // 
            // gbFirewallSettings
            // 
            this.gbFirewallSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbFirewallSettings.Controls.Add(this.txtProxyPassword);
            this.gbFirewallSettings.Controls.Add(this.lblPassword);
            this.gbFirewallSettings.Controls.Add(this.txtProxyUserName);
            this.gbFirewallSettings.Controls.Add(this.lblUserName);
            this.gbFirewallSettings.Controls.Add(this.txtProxyPort);
            this.gbFirewallSettings.Controls.Add(this.lblProxyPort);
            this.gbFirewallSettings.Controls.Add(this.txtProxyServer);
            this.gbFirewallSettings.Controls.Add(this.lblProxyServer);
            this.gbFirewallSettings.Controls.Add(this.cmbFirewallType);
            this.gbFirewallSettings.Controls.Add(this.lblFirewallType);
            this.gbFirewallSettings.Location = new System.Drawing.Point(6, 92);
            this.gbFirewallSettings.Name = "gbFirewallSettings";
            this.gbFirewallSettings.Size = new System.Drawing.Size(480, 213);
            this.gbFirewallSettings.TabIndex = 1;
            this.gbFirewallSettings.TabStop = false;
            this.gbFirewallSettings.Text = "groupBox6";
            // 
            // txtProxyPassword
            // 
            this.txtProxyPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtProxyPassword.Location = new System.Drawing.Point(107, 151);
            this.txtProxyPassword.Name = "txtProxyPassword";
            this.txtProxyPassword.PasswordChar = '*';
            this.txtProxyPassword.Size = new System.Drawing.Size(335, 20);
            this.txtProxyPassword.TabIndex = 9;
            this.txtProxyPassword.TextChanged += new System.EventHandler(this.GlobalFormDataChanged);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(7, 158);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(35, 13);
            this.lblPassword.TabIndex = 8;
            this.lblPassword.Text = "label2";
            // 
            // txtProxyUserName
            // 
            this.txtProxyUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtProxyUserName.Location = new System.Drawing.Point(107, 116);
            this.txtProxyUserName.Name = "txtProxyUserName";
            this.txtProxyUserName.Size = new System.Drawing.Size(335, 20);
            this.txtProxyUserName.TabIndex = 7;
            this.txtProxyUserName.TextChanged += new System.EventHandler(this.GlobalFormDataChanged);
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(7, 119);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(35, 13);
            this.lblUserName.TabIndex = 6;
            this.lblUserName.Text = "label2";
            // 
            // txtProxyPort
            // 
            this.txtProxyPort.Location = new System.Drawing.Point(107, 83);
            this.txtProxyPort.Name = "txtProxyPort";
            this.txtProxyPort.Size = new System.Drawing.Size(63, 20);
            this.txtProxyPort.TabIndex = 5;
            this.txtProxyPort.TextChanged += new System.EventHandler(this.GlobalFormDataChanged);
            // 
            // lblProxyPort
            // 
            this.lblProxyPort.AutoSize = true;
            this.lblProxyPort.Location = new System.Drawing.Point(7, 86);
            this.lblProxyPort.Name = "lblProxyPort";
            this.lblProxyPort.Size = new System.Drawing.Size(35, 13);
            this.lblProxyPort.TabIndex = 4;
            this.lblProxyPort.Text = "label2";
            // 
            // txtProxyServer
            // 
            this.txtProxyServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtProxyServer.Location = new System.Drawing.Point(107, 51);
            this.txtProxyServer.Name = "txtProxyServer";
            this.txtProxyServer.Size = new System.Drawing.Size(335, 20);
            this.txtProxyServer.TabIndex = 3;
            this.txtProxyServer.TextChanged += new System.EventHandler(this.GlobalFormDataChanged);
            // 
            // lblProxyServer
            // 
            this.lblProxyServer.AutoSize = true;
            this.lblProxyServer.Location = new System.Drawing.Point(7, 54);
            this.lblProxyServer.Name = "lblProxyServer";
            this.lblProxyServer.Size = new System.Drawing.Size(35, 13);
            this.lblProxyServer.TabIndex = 2;
            this.lblProxyServer.Text = "label2";
            // 
            // cmbFirewallType
            // 
            this.cmbFirewallType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbFirewallType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFirewallType.FormattingEnabled = true;
            this.cmbFirewallType.Location = new System.Drawing.Point(107, 17);
            this.cmbFirewallType.Name = "cmbFirewallType";
            this.cmbFirewallType.Size = new System.Drawing.Size(335, 21);
            this.cmbFirewallType.TabIndex = 1;
            this.cmbFirewallType.SelectedIndexChanged += new System.EventHandler(this.cmbFirewallType_SelectedIndexChanged);
            // 
            // lblFirewallType
            // 
            this.lblFirewallType.AutoSize = true;
            this.lblFirewallType.Location = new System.Drawing.Point(7, 20);
            this.lblFirewallType.Name = "lblFirewallType";
            this.lblFirewallType.Size = new System.Drawing.Size(35, 13);
            this.lblFirewallType.TabIndex = 0;
            this.lblFirewallType.Text = "label1";
            // 
            // tabControl
            // 
            this.tabControl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tabControl.Controls.Add(this.tpGlobalSettings);
            this.tabControl.Controls.Add(this.tpSMTPSettings);
            this.tabControl.Controls.Add(this.tpAccountLogin);
            this.tabControl.Controls.Add(this.tpLocalCredentials);
            this.tabControl.Location = new System.Drawing.Point(6, 5);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(499, 401);
            this.tabControl.TabIndex = 0;
            this.tabControl.Tag = "";
            this.tabControl.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl_Selecting);
            // 
            // tpLocalCredentials
            // 
            this.tpLocalCredentials.Controls.Add(this.bxSyncOwner);
            this.tpLocalCredentials.Location = new System.Drawing.Point(4, 22);
            this.tpLocalCredentials.Name = "tpLocalCredentials";
            this.tpLocalCredentials.Size = new System.Drawing.Size(491, 375);
            this.tpLocalCredentials.TabIndex = 6;
            this.tpLocalCredentials.Text = "Local Credentials";
            this.tpLocalCredentials.UseVisualStyleBackColor = true;
            // 
            // bxSyncOwner
            // 
            this.bxSyncOwner.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                                                          | System.Windows.Forms.AnchorStyles.Right)));
            this.bxSyncOwner.BackColor = System.Drawing.Color.Transparent;
            this.bxSyncOwner.Controls.Add(this.lblSyncOwnerPass);
            this.bxSyncOwner.Controls.Add(this.txtSyncOwnerPassword);
            this.bxSyncOwner.Controls.Add(this.lblSyncOwnerMessage);
            this.bxSyncOwner.Location = new System.Drawing.Point(33, 64);
            this.bxSyncOwner.Name = "bxSyncOwner";
            this.bxSyncOwner.Size = new System.Drawing.Size(425, 198);
            this.bxSyncOwner.TabIndex = 18;
            this.bxSyncOwner.TabStop = false;
            this.bxSyncOwner.Text = "Sync Owner";
            // 
            // lblSyncOwnerPass
            // 
            this.lblSyncOwnerPass.AutoSize = true;
            this.lblSyncOwnerPass.Location = new System.Drawing.Point(17, 127);
            this.lblSyncOwnerPass.Name = "lblSyncOwnerPass";
            this.lblSyncOwnerPass.Size = new System.Drawing.Size(30, 13);
            this.lblSyncOwnerPass.TabIndex = 15;
            this.lblSyncOwnerPass.Text = "Pass";
            // 
            // txtSyncOwnerPassword
            // 
            this.txtSyncOwnerPassword.Location = new System.Drawing.Point(191, 124);
            this.txtSyncOwnerPassword.Name = "txtSyncOwnerPassword";
            this.txtSyncOwnerPassword.Size = new System.Drawing.Size(208, 20);
            this.txtSyncOwnerPassword.TabIndex = 14;
            this.txtSyncOwnerPassword.UseSystemPasswordChar = true;
            this.txtSyncOwnerPassword.TextChanged += new System.EventHandler(this.txtSyncOwnerPassword_TextChanged);
            // 
            // lblSyncOwnerMessage
            // 
            this.lblSyncOwnerMessage.BackColor = Color.Transparent;
            this.lblSyncOwnerMessage.Location = new System.Drawing.Point(18, 20);
            this.lblSyncOwnerMessage.Name = "lblSyncOwnerMessage";
            this.lblSyncOwnerMessage.Size = new System.Drawing.Size(381, 101);
            this.lblSyncOwnerMessage.TabIndex = 13;
            this.lblSyncOwnerMessage.Text = "Logging";
            // 
            // lblDefLoginProgress
            // 
            this.lblDefLoginProgress.AutoSize = true;
            this.lblDefLoginProgress.Location = new System.Drawing.Point(33, 318);
            this.lblDefLoginProgress.Name = "lblDefLoginProgress";
            this.lblDefLoginProgress.Size = new System.Drawing.Size(29, 13);
            this.lblDefLoginProgress.TabIndex = 16;
            this.lblDefLoginProgress.Text = "User";
            // 
            // frmGlobalOptions
            // 
            this.AcceptButton = this.btnOk ;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel ;
            this.ClientSize = new System.Drawing.Size(507, 447);
            this.Controls.Add(this.btnOptionsHelp);
            this.Controls.Add(this.revertButton);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmGlobalOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmOptions";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmOptions_FormClosing); 
            this.tpAccountLogin.ResumeLayout(false);
            this.tpAccountLogin.PerformLayout();
            this.bxDefLogin.ResumeLayout(false);
            this.bxDefLogin.PerformLayout();
            this.tpSMTPSettings.ResumeLayout(false);
            this.grSMTP.ResumeLayout(false);
            this.grSMTP.PerformLayout();
            this.grMailSettings.ResumeLayout(false);
            this.grMailSettings.PerformLayout();
            this.tpGlobalSettings.ResumeLayout(false);
            this.bxShadowCopy.ResumeLayout(false);
            this.bxShadowCopy.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gbFirewallSettings.ResumeLayout(false);
            this.gbFirewallSettings.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.tpLocalCredentials.ResumeLayout(false);
            this.bxSyncOwner.ResumeLayout(false);
            this.bxSyncOwner.PerformLayout();
            this.ResumeLayout(false);

        }  
        /// <summary>
        /// tabIndex picks the tab to open on. LocalizeInterface has already selected and loaded the
        /// General tab by this point.
        /// </summary>
        public frmGlobalOptions(int tabIndex)
        {
            this.InitializeComponent();
            LocalizeInterface();
            cmbFirewallType.SelectedIndexChanged += new EventHandler(this.cmbFirewallType_SelectedIndexChanged);
            // This is the final title, because LocalizeInterface sets Text twice before this line.
            this.Text = "GarsaLio " + Options.Option_Panel_Global_Title;
            // An out-of-range tabIndex makes the SelectedIndex setter throw. The empty catch
            // swallows that, so the dialog still opens on the General tab that LocalizeInterface
            // chose.
            try
            {
                this.tabControl.SelectedIndex = tabIndex;
                // Called directly with nulls, so the chosen page is refreshed and recorded as
                // _currentPage. The handler uses neither argument.
                tabControl_Selecting(null, null);
            }
            catch
            {
            }
        }
        private void LocalizeInterface()
        {
            this.Text = Options.Caption ;
            this.tpGlobalSettings.Text = Options.Options_TABGlobalOptions ;
            this.btnCancel.Text = Options.btnCancel ;
            this.btnOk.Text = Options.btnOk;
            this.gbFirewallSettings.Text = Options.gbFirewallSettings ;
            this.lblFirewallType.Text = Options.lblFirewallType ;
            this.lblProxyServer.Text = Options.lblProxyServer ;
            this.lblProxyPort.Text = Options.lblProxyPort ;
            this.lblUserName.Text = Options.lblUserName ;
            this.lblPassword.Text = Options.lblPassword ;
            this.lblMailSettingsWarning.Text = Options.MailSettingsWarning;
            this.lblToAddress.Text = Options.ToAddress;
            this.lblFromAddress.Text = Options.FromAddress;
            this.grMailSettings.Text = Options.MailSettings;
            this.grSMTP.Text = Options.SMTPSettings;
            this.lblSmtpServerName.Text = Options.SMTPServer;
            this.lblSmtpServerPort.Text = Options.SMTPServerPort;
            this.lblSmtpUserName.Text = Options.SMTPUser;
            this.lblSMTPPassword.Text = Options.SMTPPasswd;
            this.chkSmtpUseSSL.Text = Options.SMTPUseSSL;
            this.chkUseNetworkCredentials.Text = Options.SMTPUseDefaultNetworkCredentials;

            // Each item pairs a display text with its FirewallType value. RefreshGlobalSettings
            // matches items by Value and not by index, so this order only sets the display order.
            cmbFirewallType.Items.Clear();
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_None, FirewallType.None));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_Socks, FirewallType.Socks));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_SiteHostname, FirewallType.SiteHostname));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_UserAfterLogon, FirewallType.UserAfterLogon));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_UserWithNoLogon, FirewallType.UserWithNoLogon));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_OpenWithLogon, FirewallType.OpenWithLogon));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_OpenWithNoLogon, FirewallType.OpenWithNoLogon));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_User1, FirewallType.User1));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_User2, FirewallType.User2));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_User3, FirewallType.User3));
            cmbFirewallType.Items.Add(new ComboItem<FirewallType>(Options.Firewall_Option_Transparent, FirewallType.Transparent));
            // RefreshGlobalSettings needs the combo items added above. With an empty list,
            // SelectedItem stays null and the cast in UpdateFirewallControls throws, and
            // RefreshGlobalSettings catches that.
            this.tabControl.SelectedTab = tpGlobalSettings;
            this.Text = "GarsaLio" + Options.Option_Panel_Global_Title;
            RefreshGlobalSettings();
            // Keeps the entity flag in step with the General tab just loaded, so the first tab
            // switch compares against the right entity.
            _currentPageEntityFlag = ENTITY_GLOBAL_OPTIONS;
            this.chkUseShadowCopy.Text = Options.UseShadowCopy ;
            this.chkShowErrors.Text = Options.ShowErrors ;
            this.lblGlobalOptionsWarning.Text = "GarsaLio" + Options.GlobalOptionsWarning;
            this.btnTestEmail.Text = Options.btnTestMailTitle;
            this.tpAccountLogin.Text = Options.AccountLoginTabTitle ;
            this.lblDefLoginMessage.Text = Options.AccountLoginMessage;
            this.lblDefLoginUser.Text = Options.AccountLoginUsername ;
            this.lblDefLoginPass.Text = Options.AccountLoginPassword ;
            this.bxDefLogin.Text = Options.AccountLoginBoxTitle ;
            //Local Logon Credentials
            string uname = Environment.UserName;
            // The current Windows user name fills all three placeholders of the message.
            this.lblSyncOwnerMessage.Text = string.Format(Properties.Resources.GlobalSyncOwnerPasswordMessage, uname, uname, uname);
            this.lblSyncOwnerPass.Text = Properties.Resources.GlobalSyncOwnerPasswordLabel;
            this.bxSyncOwner.Text = Properties.Resources.GlobalSyncOwnerBoxTitle;

            // The window icon is replaced only when the Logo resource's Length is greater than 1.
            if (Properties.Resources.Logo.Length > 1)
            {
                this.Icon = new Icon(Properties.Resources.Logo) ;
            }
        }
        /// <summary>
        /// Selects and reloads the local credentials tab for callers outside the form.
        /// </summary>
        public void ShowLocalCredentialsTab()
        {
            this.tabControl.SelectedTab = tpLocalCredentials;
            RefreshLocalCredentialSettings();

        }
        public void ShowAccountsTab()
        {
            this.tabControl.SelectedTab = tpAccountLogin;
            RefreshAccountLoginSettings();
        }

        /// <summary>
        /// When _showAccountLoginOnly is set, the dialog switches to the login tab once it is first
        /// shown.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            if (_showAccountLoginOnly)
            {
                ShowAccountsTab();
            }
        }

        /// <summary>
        /// Also read by tabControl_Selecting, which keeps the login tab selected while
        /// frmMain.HasOEMLogin(false) returns false.
        /// </summary>
        private bool _showAccountLoginOnly;

        private void RefreshLocalCredentialSettings()
        {
            _isRefreshing = true;
            // The password is written under the _isRefreshing guard, so its TextChanged handler
            // does not mark the tab dirty.
            txtSyncOwnerPassword.Text = GarsaLio.GalvoNix.GarsaLioGlobal.Inf3(null);
            _isRefreshing = false;
            localCredentialDataChanged = false;
            updateSaveButtons();
        }

        /// <summary>
        /// Maps a page to its ENTITY constant. A null or unknown page falls back to
        /// ENTITY_GLOBAL_OPTIONS.
        /// </summary>
        private int tagForTabPage(TabPage aPage)
        {
            if (aPage == tpGlobalSettings)
                return ENTITY_GLOBAL_OPTIONS;
            if (aPage == tpSMTPSettings)
                return ENTITY_SMTP_SETTINGS;
            if (aPage == tpAccountLogin)
                return ENTITY_LOGIN_CREDENTIALS;
            if (aPage == tpLocalCredentials)
                return ENTITY_SYNC_OWNER;
            return ENTITY_GLOBAL_OPTIONS;
        }

        /// <summary>
        /// Loads the stored Inf1 and Inf2 values into the login fields and resets the progress
        /// label and the dirty flag.
        /// </summary>
        private void RefreshAccountLoginSettings()
        {
            _isRefreshing = true;
            lblDefLoginProgress.Text = "";
            globalSettings = GalvoNix.GlobalSettings.LoadSettings(null);
            // The user name must be decrypted first, because the next line uses the decrypted user
            // name as the key for Inf2.
            txtDefLoginUser.Text = GalvoNix.DataProtector.Decrypt(globalSettings.Inf1, GalvoNix.GlobalSettings.smtpPTKey);
            txtDefLoginPass.Text = GalvoNix.DataProtector.Decrypt(globalSettings.Inf2, txtDefLoginUser.Text);
            _isRefreshing = false;
            accountDataChanged = false;
            updateSaveButtons();
        }

        /// <summary>
        /// Fills the General tab from freshly loaded settings. The empty catch leaves the controls
        /// partly filled and the dirty flag unchanged on any failure, while finally always clears
        /// _isRefreshing.
        /// </summary>
        private void RefreshGlobalSettings()
        {
            _isRefreshing = true;
            globalSettings = GalvoNix.GlobalSettings.LoadSettings(null);
            try
            {
                ComboItem<FirewallType> defComboItem = null;
                chkUseShadowCopy.Checked = globalSettings.UseShadowCopyService == 1;
                chkShowErrors.Checked = globalSettings.ShowErrorPanel;
                // Remembers the None item on the way and stops at the first item whose Value
                // equals the stored FirewallType.
                foreach (ComboItem<GalvoNix.FirewallType> item in cmbFirewallType.Items)
                {
                    if (item.Value == FirewallType.None)
                    {
                        defComboItem = item;
                    }
                    if (item.Value == globalSettings.FirewallType)
                    {
                        cmbFirewallType.SelectedItem = item;
                        break;
                    }
                }
                // The fallback to None applies only when nothing is selected. A selection left
                // over from an earlier refresh is kept if the stored type matches no item.
                if (cmbFirewallType.SelectedItem == null)
                {
                    cmbFirewallType.SelectedItem = defComboItem;
                }
                // Called explicitly because the selection above happens while _isRefreshing is
                // set, which makes cmbFirewallType_SelectedIndexChanged return early.
                UpdateFirewallControls();
                globalDataChanged = false;
                updateSaveButtons();
            }
            catch { }
            finally
            {
                _isRefreshing = false;
            }
        }

        /// <summary>
        /// Fills the SMTP tab from freshly loaded settings. The password is decrypted with
        /// smtpPTKey, the same key SaveSmtpSettings uses.
        /// </summary>
        private void RefreshSmtpSettings()
        {
            _isRefreshing = true;
            globalSettings = GalvoNix.GlobalSettings.LoadSettings(null);
            string tmpStr = null;
            try
            {
                txtLogMailAddress.Text = globalSettings.LogMailAddress;
                txtLogMailFrom.Text = globalSettings.LogMailFrom;
                chkUseNetworkCredentials.Checked = globalSettings.SmtpUseDNC;
                txtSmtpServer.Text = globalSettings.SmtpServer;
                txtSmtpUserName.Text = globalSettings.SmtpUser;
                txtSmtpPassword.Text = GalvoNix.DataProtector.Decrypt(globalSettings.SmtpPass,GalvoNix.GlobalSettings.smtpPTKey);
                chkSmtpUseSSL.Checked = globalSettings.SmtpUseSSL;
                // A stored port of 0 or below shows as an empty box. For example, 0 gives "" and
                // 587 gives "587", which mirrors SaveSmtpSettings writing 0 for an empty box.
                txtSmtpServerPort.Text = string.Empty;
                tmpStr = globalSettings.SmtpPort.ToString();
                if (!string.IsNullOrEmpty(tmpStr))
                {
                    int port = Convert.ToInt32(tmpStr);
                    if (port > 0)
                        txtSmtpServerPort.Text = tmpStr;
                }
                smtpDataChanged = false;
                updateSaveButtons();
            }
            catch { }
            finally
            {
                _isRefreshing = false;
            }
        }

        /// <summary>
        /// Proxy fields are enabled for every firewall type except None and Transparent.
        /// </summary>
        private void UpdateFirewallControls()
        {
            FirewallType fwSelect = ((ComboItem<FirewallType>)cmbFirewallType.SelectedItem).Value;
            bool isEnableProxy =
                fwSelect != GalvoNix.FirewallType.None &&
                fwSelect != FirewallType.Transparent;

            // The proxy texts are always reloaded from the stored settings, so changing the
            // firewall type discards proxy edits that have not been saved.
            txtProxyServer.Text = globalSettings.ProxyServer;
            txtProxyPort.Text = globalSettings.ProxyPort.ToString();
            txtProxyUserName.Text = globalSettings.ProxyUser;
            txtProxyPassword.Text = globalSettings.ProxyPassword;

            txtProxyServer.Enabled = isEnableProxy;
            txtProxyPort.Enabled = isEnableProxy;
            txtProxyUserName.Enabled = isEnableProxy;
            txtProxyPassword.Enabled = isEnableProxy;
        }

        /// <summary>
        /// Copies the firewall choice into globalSettings, using None when nothing is selected.
        /// Proxy values are copied only from enabled fields, so a disabled field keeps its stored
        /// value.
        /// </summary>
        private void UpdateFirewallSettings()
        {
            FirewallType fwSelect = FirewallType.None;
            if (cmbFirewallType.SelectedItem != null)
            {
                fwSelect = ((ComboItem<FirewallType>)cmbFirewallType.SelectedItem).Value;
            }
            globalSettings.FirewallType = fwSelect;
            if (txtProxyServer.Enabled)
            {
                globalSettings.ProxyServer = txtProxyServer.Text;
            }
            ushort tmpPort;
            // ushort.TryParse accepts only 0 to 65535. Text such as "abc" or "70000" leaves the
            // stored port unchanged without any message.
            if (txtProxyPort.Enabled && ushort.TryParse(txtProxyPort.Text, out tmpPort))
            {
                globalSettings.ProxyPort = tmpPort;
            }
            if (txtProxyUserName.Enabled)
            {
                globalSettings.ProxyUser = txtProxyUserName.Text;
            }
            if (txtProxyPassword.Enabled)
            {
                globalSettings.ProxyPassword = txtProxyPassword.Text;
            }
        }
        private void SaveSettings()
        {
            // Saves the login or the sync owner page being left, then reloads the stored settings
            // and sets isSavedConfig so that closing the dialog returns OK.
            if (_currentPageEntityFlag == ENTITY_LOGIN_CREDENTIALS)
                SaveAccountLoginSettings();
            else
                SaveLocalCredentialsSettings();
            globalSettings = GalvoNix.GlobalSettings.LoadSettings(null);
            isSavedConfig = true;
            updateSaveButtons();
        }
        /// <summary>
        /// Encrypts the password with the key from Inf3key(null) and saves it. Exceptions reach the
        /// caller, for example btnOk_Click, which reports them.
        /// </summary>
        public bool SaveLocalCredentialsSettings()
        {
            globalSettings = GalvoNix.GlobalSettings.LoadSettings(null);
            globalSettings.Inf3 = GalvoNix.DataProtector.Encrypt(txtSyncOwnerPassword.Text, GalvoNix.GlobalSettings.Inf3key(null));
            globalSettings.SaveSettings();
            localCredentialDataChanged = false;
            updateSaveButtons();
            return true;
        }

        public bool SaveAccountLoginSettings()
        {
            globalSettings = GalvoNix.GlobalSettings.LoadSettings(null);
            globalSettings.Inf1 = GalvoNix.DataProtector.Encrypt(txtDefLoginUser.Text, GalvoNix.GlobalSettings.smtpPTKey);
            // The password is encrypted with the plain user name as its key, which is the pairing
            // RefreshAccountLoginSettings relies on to decrypt it.
            globalSettings.Inf2 = GalvoNix.DataProtector.Encrypt(txtDefLoginPass.Text, txtDefLoginUser.Text);
            globalSettings.SaveSettings();
            // Passes the saved settings object on to GarsaLioFrontEnd.
            GarsaLioFrontEnd.GlobalSettings = globalSettings; 
            accountDataChanged = false;
            updateSaveButtons();
            return true;
        }
        /// <summary>
        /// Reloads the settings before writing, so fields owned by other tabs keep their stored
        /// values. Shadow copy is stored as 1 or 0 to match the == 1 test in RefreshGlobalSettings.
        /// </summary>
        public void SaveGlobalSettings()
        {
            globalSettings = GalvoNix.GlobalSettings.LoadSettings(null);
            globalSettings.UseShadowCopyService = chkUseShadowCopy.Checked ? 1 : 0;
            globalSettings.ShowErrorPanel = chkShowErrors.Checked;
            UpdateFirewallSettings();
            globalSettings.SaveSettings();
            GarsaLioFrontEnd.GlobalSettings = globalSettings;
            globalDataChanged = false;
            updateSaveButtons();
        }

        /// <summary>
        /// Checks the recipient, the sender and the relay host in that order. The first failure
        /// shows a message and returns without saving, which leaves smtpDataChanged set.
        /// </summary>
        public void SaveSmtpSettings()
        {
            string tmpStr = null;
            string tmpMessage = null;
            bool isEmailSet = false;
            globalSettings = GalvoNix.GlobalSettings.LoadSettings(null);
            tmpStr = txtLogMailAddress.Text;
            tmpMessage = null;
            if (!string.IsNullOrEmpty(tmpStr))
            {
                try
                {
                    // Only the parse matters: an address that System.Net.Mail.MailAddress rejects
                    // throws, and the exception message is shown to the user.
                    new System.Net.Mail.MailAddress(tmpStr);
                }
                catch (Exception ex)
                {
                    tmpMessage = ex.Message;
                }
                if (tmpMessage != null)
                {
                    MessageBox.Show("Cannot Save Send Email To: " + tmpMessage);
                    return;
                }
                isEmailSet = true;
            }
            tmpStr = txtLogMailFrom.Text;
            tmpMessage = null;
            if (!string.IsNullOrEmpty(tmpStr))
            {
                try
                {
                    new System.Net.Mail.MailAddress(tmpStr);
                }
                catch (Exception ex)
                {
                    tmpMessage = ex.Message;
                }
                if (tmpMessage != null)
                {
                    MessageBox.Show("Cannot Save Mail From: " + tmpMessage);
                    return;
                }
            }
            tmpStr = txtSmtpServer.Text;
            tmpMessage = null;
            if (!string.IsNullOrEmpty(tmpStr))
            {
                try
                {
                    // Validates the host by a DNS lookup, so saving waits on name resolution and
                    // fails if the host cannot be resolved.
                    System.Net.Dns.GetHostEntry(tmpStr);
                }
                catch (Exception ex)
                {
                    tmpMessage = ex.Message;
                }
                if (tmpMessage != null)
                {
                    MessageBox.Show("Cannot Save SMTP Relay Host: " + tmpMessage);
                    return;
                }
            }
            // An empty recipient is allowed only after the user confirms the warning. Cancel
            // aborts the save.
            if (!isEmailSet)
            {
                DialogResult decideSave = MessageBox.Show(Options.Options_EmailWarning,
                    Properties.Resources.WarningTitle,
                    MessageBoxButtons.OKCancel);
                if (decideSave == DialogResult.Cancel)
                    return;
            }
            globalSettings.LogMailAddress = txtLogMailAddress.Text;
            globalSettings.LogMailFrom = txtLogMailFrom.Text;
            globalSettings.SmtpServer = txtSmtpServer.Text;
            globalSettings.SmtpUseSSL = chkSmtpUseSSL.Checked;
            globalSettings.SmtpUseDNC = chkUseNetworkCredentials.Checked;
            tmpStr = txtSmtpUserName.Text;
            if (!string.IsNullOrEmpty(tmpStr))
            {
                globalSettings.SmtpUser = tmpStr;
            }
            else
            {
                globalSettings.SmtpUser = string.Empty;
            }
            // A non-empty password is stored encrypted with smtpPTKey. An empty box stores an
            // empty string.
            tmpStr = txtSmtpPassword.Text;
            if (!string.IsNullOrEmpty(tmpStr))
            {
                globalSettings.SmtpPass = GalvoNix.DataProtector.Encrypt(tmpStr, GalvoNix.GlobalSettings.smtpPTKey);
            }
            else
            {
                globalSettings.SmtpPass = string.Empty;
            }
            // An empty box stores 0. Convert.ToInt32 accepts any Int32 text, so "-1" is saved, and
            // RefreshSmtpSettings then shows it as empty because it is not above 0.
            tmpStr = txtSmtpServerPort.Text;
            if (!string.IsNullOrEmpty(tmpStr))
            {
                // Non-numeric text is refused like the checks above, before anything is written.
                try
                {
                    globalSettings.SmtpPort = Convert.ToInt32(tmpStr);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Cannot Save SMTP Port: " + ex.Message);
                    return;
                }
            }
            else
            {
                globalSettings.SmtpPort = 0;
            }
            globalSettings.SaveSettings();
            smtpDataChanged = false;
            updateSaveButtons();
        }

        /// <summary>
        /// Saves only the visible tab and leaves the dialog open, because btnOk has no
        /// DialogResult. A validation return inside SaveSmtpSettings ends quietly, and exceptions
        /// are shown in a message box.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                if (tabControl.SelectedTab == tpSMTPSettings)
                {
                    SaveSmtpSettings();
                }
                if (tabControl.SelectedTab == tpAccountLogin)
                {
                    SaveAccountLoginSettings();
                }
                if (tabControl.SelectedTab == tpLocalCredentials)
                {
                    SaveLocalCredentialsSettings();
                }

                if (tabControl.SelectedTab == tpGlobalSettings)
                {
                    SaveGlobalSettings();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Saving GarsaLio Preferences  failed!: " + ex.Message);
            }

        }

        /// <summary>
        /// Outside a refresh, a new firewall choice re-enables the proxy fields and marks the
        /// General tab dirty.
        /// </summary>
        private void cmbFirewallType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isRefreshing) return;
            UpdateFirewallControls();
            GlobalFormDataChanged(sender, e);
        }
        private void LocalCredentialsDataChanged(object sender, EventArgs e)
        {
            if (_isRefreshing) return;
            localCredentialDataChanged = true;
            updateSaveButtons();
        }

        private void AccountLoginDataChanged(object sender, EventArgs e)
        {
            if (_isRefreshing) return;
            accountDataChanged = true;
            updateSaveButtons();
        }

        private void GlobalFormDataChanged(object sender, EventArgs e)
        {
            if (_isRefreshing) return;
            globalDataChanged = true;
            updateSaveButtons();
        }
        private void chkUseShadowCopy_CheckedChanged(object sender, EventArgs e)
        {
            if (_isRefreshing) return;
            globalDataChanged = true;
            updateSaveButtons();
        }

        /// <summary>
        /// Shared by every SMTP text box and, through their handlers, by both SMTP checkboxes.
        /// </summary>
        private void SMTPDataChanged(object sender, EventArgs e)
        {
            if (_isRefreshing) return;
            smtpDataChanged = true;
            updateSaveButtons();
        }

        private void ckSmtpUseSSL_CheckedChanged(object sender, EventArgs e)
        {
            SMTPDataChanged(sender,e);
        }

        private void FormDataChanged(object sender, EventArgs e)
        {
            if (_isRefreshing) return;
            globalDataChanged = true;
            updateSaveButtons();
        }
        /// <summary>
        /// Returns OK only if SaveSettings ran during this session. Otherwise the result comes from
        /// the button or box that closed the dialog.
        /// </summary>
        private void frmOptions_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (isSavedConfig)
            {
                this.DialogResult = DialogResult.OK;
            }
        }


        private bool ValidateSettings(bool showError)
        {
            return true;
        }

        /// <summary>
        /// Sets the button states for the selected tab. On General and SMTP, OK is enabled and
        /// labelled Save only when that tab is dirty. On the login and local credentials tabs, OK
        /// is always enabled and labelled Apply.
        /// </summary>
        private void updateSaveButtons()
        {
            bool canSave = false;
            if (tabControl.SelectedTab == tpGlobalSettings)
            {
                if (globalDataChanged)
                {
                    btnOk.Enabled = true;
                    revertButton.Enabled = true;
                    btnOk.Text = Options.btnSave;
                    btnCancel.Text = Options.btnCancel;
                    canSave = true;
                }
                else
                {
                    btnOk.Enabled = false;
                    revertButton.Enabled = false;
                    btnOk.Text = Options.btnOk;
                    btnCancel.Text = Options.btnCancel;
                }
            }

            if (tabControl.SelectedTab == tpSMTPSettings)
            {
                if (smtpDataChanged)
                {
                    btnOk.Enabled = true;
                    revertButton.Enabled = true;
                    btnOk.Text = Options.btnSave;
                    btnCancel.Text = Options.btnCancel;
                    canSave = true;
                }
                else
                {
                    btnOk.Enabled = false;
                    revertButton.Enabled = false;
                    btnOk.Text = Options.btnOk;
                    btnCancel.Text = Options.btnClose;
                }
                // The SMTP user and password boxes are disabled while default network credentials
                // are checked.
                txtSmtpUserName.Enabled = !chkUseNetworkCredentials.Checked;
                txtSmtpPassword.Enabled = !chkUseNetworkCredentials.Checked;
            }
            if (tabControl.SelectedTab == tpAccountLogin)
            {
                btnOk.Enabled = true;
                btnOk.Text = Options.btnApply;
                btnCancel.Text = Options.btnCancel;
                if (accountDataChanged)
                {
                    canSave = true;
                }
                else
                {
                    btnCancel.Text = Options.btnClose;
                }

            }
            if (tabControl.SelectedTab == tpLocalCredentials)
            {
                btnOk.Enabled = true;
                btnOk.Text = Options.btnApply;
                btnCancel.Text = Options.btnCancel;
                if (localCredentialDataChanged)
                {
                    canSave = true;
                }
                else
                {
                    btnCancel.Text = Options.btnClose;
                }

            }
            // This overrides the earlier assignments, so Revert is enabled only when the selected
            // tab has unsaved changes.
            revertButton.Enabled = canSave;

        }

        /// <summary>
        /// True if any tab has unsaved changes, not only the current one. tabControl_Selecting
        /// pairs this with an entity comparison.
        /// </summary>
        private bool hasChanges()
        {
            if (accountDataChanged) return true;
            if (globalDataChanged ) return true;
            if (smtpDataChanged) return true;
            if (userLevelDataChanged) return true;
            if (localCredentialDataChanged) return true;
            return false;
        }

        /// <summary>
        /// Set while Cancel puts the previous tab back, so that change does not run the save prompt
        /// again.
        /// </summary>
        private bool dismissSelectCallback ;
        /// <summary>
        /// The page last refreshed by tabControl_Selecting. Revert and the save prompt treat it as
        /// the page being left.
        /// </summary>
        private TabPage _currentPage ;
        private int _currentPageEntityFlag ;
        /// <summary>
        /// Entity codes kept in _currentPageEntityFlag, which pick the save routine for the page
        /// being left.
        /// </summary>
        private const int ENTITY_GLOBAL_OPTIONS = 1;
        private const int ENTITY_SMTP_SETTINGS = 2;
        private const int ENTITY_LOGIN_CREDENTIALS = 3;
        private const int ENTITY_SYNC_OWNER= 4;

        
        /// <summary>
        /// Reads the new page from tabControl.SelectedTab. If there are unsaved changes and the
        /// entity differs, it asks the user. Yes saves the old page by its entity, No reloads it
        /// through revertButton_Click, and Cancel restores _currentPage. If a save returns early
        /// after failed validation, the switch still goes ahead.
        /// </summary>
        private void tabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (dismissSelectCallback) return;
            // In login-only mode without an OEM login, the login tab is forced and no refresh or
            // prompt takes place.
            if (_showAccountLoginOnly && !GarsaLio.frmMain.HasOEMLogin(false))
            {
                this.tabControl.SelectedTab = tpAccountLogin;
                return;
            }
            int newEntity = tagForTabPage(tabControl.SelectedTab);
            // For example, after editing SMTP and then picking General, the flag is 2 and
            // newEntity is 1, so the prompt appears and Yes calls SaveSmtpSettings.
            if (this.hasChanges() && _currentPageEntityFlag!= newEntity)
            {
                DialogResult saveResult = DialogResult.None;
                saveResult = MessageBox.Show(this,
                                             Properties.Resources.MessageNotSavedEntity,
                                             Properties.Resources.ApplicationTitle,
                                              MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                switch (saveResult)
                {
                    case DialogResult.Yes:
                        switch (_currentPageEntityFlag)
                        {
                            case ENTITY_GLOBAL_OPTIONS:
                                SaveGlobalSettings();
                                break;
                            case ENTITY_SMTP_SETTINGS:
                                SaveSmtpSettings();
                                break;
                            // Covers the login and sync owner entities: SaveSettings saves the
                            // one being left.
                            default:
                                SaveSettings();
                                break;
                        }
                        break;
                    case DialogResult.Cancel:
                        dismissSelectCallback = true;
                        tabControl.SelectedTab = _currentPage;
                        dismissSelectCallback = false;
                        return;
                    case DialogResult.No:
                        // Runs while _currentPage still names the page being left, so its stored
                        // values are reloaded and its flag is cleared.
                        revertButton_Click(null, null);
                        break;
                }
            }
            // Recorded before the refresh so that later reverts and prompts refer to this page.
            _currentPage = tabControl.SelectedTab;
            _currentPageEntityFlag = newEntity ;
            if (tabControl.SelectedTab == tpGlobalSettings)
            {
                RefreshGlobalSettings();
            }
            else
            {
                if (tabControl.SelectedTab == tpSMTPSettings)
                {
                    RefreshSmtpSettings();
                }
                else
                {
                    if (tabControl.SelectedTab == tpAccountLogin)
                    {
                        RefreshAccountLoginSettings();
                    }
                    else
                    {
                        if (tabControl.SelectedTab == tpLocalCredentials)
                        {
                            RefreshLocalCredentialSettings();
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Reloads only the page last shown from storage, which also clears its change flag. That
        /// is the page on screen, or the page being left when the user answers No on leaving it.
        /// </summary>
        private void revertButton_Click(object sender, EventArgs e)
        {
            if (_currentPage == tpGlobalSettings)
            {
                RefreshGlobalSettings();
            }
            else
            {
                if (_currentPage == tpSMTPSettings)
                {
                    RefreshSmtpSettings();
                }
                else
                {
                    if (_currentPage == tpAccountLogin)
                    {
                        RefreshAccountLoginSettings();
                    }
                    else
                    {
                        if (_currentPage == tpLocalCredentials)
                        {
                            RefreshLocalCredentialSettings();
                        }


                    }
                }
            }
        }
        /// <summary>
        /// Opens the same help page through frmMain.RunHTML whichever tab is selected.
        /// </summary>
        private void btnOptionsHelp_Click(object sender, EventArgs e)
        {
            TabPage currTab = this.tabControl.SelectedTab;
            GarsaLio.frmMain.RunHTML("http://www.docs-site.example/help/docs.html");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
        }

        private void chkUseNetworkCredentials_CheckedChanged(object sender, EventArgs e)
        {
            SMTPDataChanged(sender, e);
        }

        /// <summary>
        /// Saves first so the test uses the stored SMTP settings. If validation stops the save, the
        /// test still runs with the settings saved earlier.
        /// </summary>
        private void btnTestEmail_Click(object sender, EventArgs e)
        {
            SaveSmtpSettings();
            string msg = "";
            bool sent = SmtpDirect.Send(Environment.UserName, "GarsaLio Test", "Test message from GarsaLio", null, true, ref  msg);
            // On failure, shows the text that Send returned through msg, or a generic message when
            // msg is empty.
            MessageBox.Show(sent ? "Email Test Succeeded" : (msg.Length > 0 ? msg : "Email Test Failed!"));
        }

        /// <summary>
        /// Routes sync-owner password edits to the local credentials dirty flag.
        /// </summary>
        private void txtSyncOwnerPassword_TextChanged(object sender, EventArgs e)
        {
            LocalCredentialsDataChanged(sender, e);
        }

        /// <summary>
        /// Sets userLevelDataChanged, which hasChanges counts, and marks the General tab dirty
        /// through FormDataChanged.
        /// </summary>
        private void rdBtnBasic_CheckedChanged(object sender, EventArgs e)
        {
            if (_isRefreshing) return;
            userLevelDataChanged = true;
            FormDataChanged(sender, e);
        }

        private void rdBtnAdvanced_CheckedChanged(object sender, EventArgs e)
        {
            if (_isRefreshing) return;
            userLevelDataChanged = true;
            FormDataChanged(sender, e);
        }
    }
}
