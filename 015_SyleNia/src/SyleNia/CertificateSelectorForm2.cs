using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace SyleNia {
	internal class CertificateSelectorForm2 : System.Windows.Forms.Form, QuadeRix.CertificateSource {
		public const int ModeBasic =  1;
		public const int ModePrivateKey = 2;
		public const int ModeFull = 3;

		private const string DateFormat = "dd-MMM-yyyy HH:mm:ss";
		private static System.IFormatProvider formatProvider = System.Globalization.CultureInfo.InvariantCulture;

		private QuadeRix.CertificateRecord selectedCertificate = null;
		private Impersonator impersonator = null;
		private QuadeRix.CertificateStore certStore = null;
		private System.Collections.ArrayList certificates = new System.Collections.ArrayList();
		private System.Collections.ArrayList storeNames = new System.Collections.ArrayList();
		private static string FormatDate(string value) {
			System.DateTime date = System.DateTime.ParseExact(value, DateFormat, formatProvider);
			return date.ToString();
		}
		private bool privateKeyMode = false;

		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Clear;
		private System.Windows.Forms.Button CreateNewCert;
		private System.Windows.Forms.OpenFileDialog ofdCertificate;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage userTab;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblUserAccount;
		private System.Windows.Forms.Button btnChangeUser;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.ListView userCertificates;
		private System.Windows.Forms.ColumnHeader userIssuedTo;
		private System.Windows.Forms.ColumnHeader userIssuedBy;
		private System.Windows.Forms.ColumnHeader userExpirationDate;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.ComboBox cboUserCertificateStores;
		private System.Windows.Forms.TabPage systemTab;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.ListView systemCertificates;
		private System.Windows.Forms.ColumnHeader systemIssuedTo;
		private System.Windows.Forms.ColumnHeader systemIssuedBy;
		private System.Windows.Forms.ColumnHeader systemExpirationDate;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.ComboBox cboMachineCertificateStores;
		private System.Windows.Forms.TabPage PFXTab;
		private System.Windows.Forms.GroupBox pfxcertificates;
		private System.Windows.Forms.ListView PFXListView;
		private System.Windows.Forms.ColumnHeader pfxIssuedTo;
		private System.Windows.Forms.ColumnHeader pfxIssuedBy;
		private System.Windows.Forms.ColumnHeader pfxExpirationDate;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.Label lblPFXPassword;
		private System.Windows.Forms.TextBox tbPFXPath;
		private System.Windows.Forms.TextBox tbPFXPassword;
		private System.Windows.Forms.Button cmdBrowse;
		private System.Windows.Forms.Label lblPFXLocation;
		private System.Windows.Forms.Button cmdOpen;
		private System.Windows.Forms.TabPage pemTab;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.Label lblPEMPasscode;
		private System.Windows.Forms.TextBox tbPEMPasscode;
		private System.Windows.Forms.Label lblPEMFileLocation;
		private System.Windows.Forms.Button btnPEMOpen;
		private System.Windows.Forms.TextBox tbPEMKeyPath;
		private System.Windows.Forms.Button btnPEMBrowse;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.TextBox tbPEMKeyData;
		private System.Windows.Forms.TabPage generateTab;
		private System.Windows.Forms.GroupBox groupBox10;
		private System.Windows.Forms.TextBox tbPublicCertificateData;
		private System.Windows.Forms.GroupBox groupBox12;
		private System.Windows.Forms.Button btnPubicKeyOpen;
		private System.Windows.Forms.TextBox tbPublicKeyPath;
		private System.Windows.Forms.Button btnPubicKeyBrowse;
		private System.Windows.Forms.TabPage SSHKeyTab;
		private System.Windows.Forms.GroupBox groupBox11;
		private System.Windows.Forms.TextBox tbSSHCertificateData;
		private System.Windows.Forms.GroupBox groupBox13;
		private System.Windows.Forms.Button btnSSHKeyOpen;
		private System.Windows.Forms.TextBox tbSSHKeyPath;
		private System.Windows.Forms.Button btnSSHKeyBrowse;

		public CertificateSelectorForm2() : this(1) {
		}
		public CertificateSelectorForm2(bool userStore): this(userStore ? CertificateSelectorForm2.ModeFull : CertificateSelectorForm2.ModeBasic) {
		}

		public CertificateSelectorForm2(int creationOptions) {
			// Any value other than 1 turns on private key mode, including values outside the three
			// Mode constants.
			privateKeyMode = (creationOptions != 1);

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.certStore = new QuadeRix.CertificateStore(this, this);
			this.impersonator = new Impersonator();

			if (privateKeyMode) {
				this.Name = "PrivateKeySelectorForm";
				this.Text = "Select a Private Key";
				this.tabControl1.TabPages.Remove(this.generateTab);
				this.tabControl1.TabPages.Remove(this.SSHKeyTab);
				// ModeFull leaves only the System Store tab. ModePrivateKey also keeps User, PFX
				// and PEM.
				if (creationOptions == CertificateSelectorForm2.ModeFull) {
					tabControl1.TabPages.Remove(pemTab);
					tabControl1.TabPages.Remove(PFXTab);
					tabControl1.TabPages.Remove(userTab);
				}
				tabControl1.SelectedTab = systemTab;
			}
			else {
				tabControl1.SelectedTab = userTab;
			}

			// The handler is called directly because choosing a tab from code may not raise
			// SelectedIndexChanged. This call fills the store combo and sets button state for the
			// first tab.
			tabControl1_SelectedIndexChanged(null, null);
		}

		private void InitializeComponent() {
			this.Cancel = new System.Windows.Forms.Button();
			this.OK = new System.Windows.Forms.Button();
			this.Clear = new System.Windows.Forms.Button();
			this.CreateNewCert = new System.Windows.Forms.Button();
			this.ofdCertificate = new System.Windows.Forms.OpenFileDialog();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.userTab = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblUserAccount = new System.Windows.Forms.Label();
			this.btnChangeUser = new System.Windows.Forms.Button();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.userCertificates = new System.Windows.Forms.ListView();
			this.userIssuedTo = new System.Windows.Forms.ColumnHeader();
			this.userIssuedBy = new System.Windows.Forms.ColumnHeader();
			this.userExpirationDate = new System.Windows.Forms.ColumnHeader();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.cboUserCertificateStores = new System.Windows.Forms.ComboBox();
			this.systemTab = new System.Windows.Forms.TabPage();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.systemCertificates = new System.Windows.Forms.ListView();
			this.systemIssuedTo = new System.Windows.Forms.ColumnHeader();
			this.systemIssuedBy = new System.Windows.Forms.ColumnHeader();
			this.systemExpirationDate = new System.Windows.Forms.ColumnHeader();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.cboMachineCertificateStores = new System.Windows.Forms.ComboBox();
			this.PFXTab = new System.Windows.Forms.TabPage();
			this.pfxcertificates = new System.Windows.Forms.GroupBox();
			this.PFXListView = new System.Windows.Forms.ListView();
			this.pfxIssuedTo = new System.Windows.Forms.ColumnHeader();
			this.pfxIssuedBy = new System.Windows.Forms.ColumnHeader();
			this.pfxExpirationDate = new System.Windows.Forms.ColumnHeader();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.lblPFXPassword = new System.Windows.Forms.Label();
			this.tbPFXPath = new System.Windows.Forms.TextBox();
			this.tbPFXPassword = new System.Windows.Forms.TextBox();
			this.cmdBrowse = new System.Windows.Forms.Button();
			this.lblPFXLocation = new System.Windows.Forms.Label();
			this.cmdOpen = new System.Windows.Forms.Button();
			this.pemTab = new System.Windows.Forms.TabPage();
			this.groupBox9 = new System.Windows.Forms.GroupBox();
			this.lblPEMPasscode = new System.Windows.Forms.Label();
			this.tbPEMPasscode = new System.Windows.Forms.TextBox();
			this.lblPEMFileLocation = new System.Windows.Forms.Label();
			this.btnPEMOpen = new System.Windows.Forms.Button();
			this.tbPEMKeyPath = new System.Windows.Forms.TextBox();
			this.btnPEMBrowse = new System.Windows.Forms.Button();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.tbPEMKeyData = new System.Windows.Forms.TextBox();
			this.generateTab = new System.Windows.Forms.TabPage();
			this.groupBox10 = new System.Windows.Forms.GroupBox();
			this.tbPublicCertificateData = new System.Windows.Forms.TextBox();
			this.groupBox12 = new System.Windows.Forms.GroupBox();
			this.btnPubicKeyOpen = new System.Windows.Forms.Button();
			this.tbPublicKeyPath = new System.Windows.Forms.TextBox();
			this.btnPubicKeyBrowse = new System.Windows.Forms.Button();
			this.SSHKeyTab = new System.Windows.Forms.TabPage();
			this.groupBox11 = new System.Windows.Forms.GroupBox();
			this.tbSSHCertificateData = new System.Windows.Forms.TextBox();
			this.groupBox13 = new System.Windows.Forms.GroupBox();
			this.btnSSHKeyOpen = new System.Windows.Forms.Button();
			this.tbSSHKeyPath = new System.Windows.Forms.TextBox();
			this.btnSSHKeyBrowse = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.userTab.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.systemTab.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox8.SuspendLayout();
			this.PFXTab.SuspendLayout();
			this.pfxcertificates.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.pemTab.SuspendLayout();
			this.groupBox9.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.generateTab.SuspendLayout();
			this.groupBox10.SuspendLayout();
			this.groupBox12.SuspendLayout();
			this.SSHKeyTab.SuspendLayout();
			this.groupBox11.SuspendLayout();
			this.SuspendLayout();
			// Cancel
			this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(525, 334);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(75, 23);
			this.Cancel.TabIndex = 6;
			this.Cancel.Text = "Cancel";
			// 
			// OK
			// 
			this.OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(444, 334);
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(75, 23);
			this.OK.TabIndex = 5;
			this.OK.Text = "OK";
			this.OK.Enabled = false;
			// 
			// Clear
			// 
			this.Clear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Clear.Location = new System.Drawing.Point(12, 334);
			this.Clear.Name = "Clear";
			this.Clear.Size = new System.Drawing.Size(75, 23);
			this.Clear.TabIndex = 6;
			this.Clear.Text = "Clear";
			this.Clear.Click += new System.EventHandler(this.Clear_Click);
			this.Clear.Enabled = false;
			// 
			// CreateNewCert
			// 
			this.CreateNewCert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.CreateNewCert.Location = new System.Drawing.Point(93, 334);
			this.CreateNewCert.Name = "CreateNewCert";
			this.CreateNewCert.Size = new System.Drawing.Size(125, 23);
			this.CreateNewCert.TabIndex = 6;
			this.CreateNewCert.Text = "Create New Certificate";
			this.CreateNewCert.Click += new System.EventHandler(this.CreateNewCert_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.systemTab);
			this.tabControl1.Controls.Add(this.userTab);
			this.tabControl1.Controls.Add(this.PFXTab);
			this.tabControl1.Controls.Add(this.pemTab);
			this.tabControl1.Controls.Add(this.generateTab);
			this.tabControl1.Controls.Add(this.SSHKeyTab);
			this.tabControl1.Location = new System.Drawing.Point(12, 12);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(588, 316);
			this.tabControl1.TabIndex = 7;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// userTab
			// 
			this.userTab.Controls.Add(this.groupBox1);
			this.userTab.Controls.Add(this.groupBox4);
			this.userTab.Controls.Add(this.groupBox3);
			this.userTab.Location = new System.Drawing.Point(4, 22);
			this.userTab.Name = "userTab";
			this.userTab.Size = new System.Drawing.Size(580, 290);
			this.userTab.TabIndex = 1;
			this.userTab.Text = "User Store";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.lblUserAccount);
			this.groupBox1.Controls.Add(this.btnChangeUser);
			this.groupBox1.Location = new System.Drawing.Point(329, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(248, 46);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "User Account";
			// 
			// lblUserAccount
			// 
			this.lblUserAccount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblUserAccount.Location = new System.Drawing.Point(6, 22);
			this.lblUserAccount.Name = "lblUserAccount";
			this.lblUserAccount.Size = new System.Drawing.Size(155, 18);
			this.lblUserAccount.TabIndex = 0;
			this.lblUserAccount.Text = "Current User";
			// 
			// btnChangeUser
			// 
			this.btnChangeUser.Location = new System.Drawing.Point(167, 17);
			this.btnChangeUser.Name = "btnChangeUser";
			this.btnChangeUser.Size = new System.Drawing.Size(75, 23);
			this.btnChangeUser.TabIndex = 1;
			this.btnChangeUser.Text = "Change...";
			this.btnChangeUser.Click += new System.EventHandler(this.btnChangeUser_Click);
			// 
			// groupBox4
			// 
			this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox4.Controls.Add(this.userCertificates);
			this.groupBox4.Location = new System.Drawing.Point(3, 55);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(574, 232);
			this.groupBox4.TabIndex = 2;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Certificates";
			// 
			// userCertificates
			// 
			this.userCertificates.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.userCertificates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.userIssuedTo,
            this.userIssuedBy,
            this.userExpirationDate});
			this.userCertificates.Location = new System.Drawing.Point(6, 19);
			this.userCertificates.Name = "userCertificates";
			this.userCertificates.MultiSelect = false;
			this.userCertificates.HideSelection = false;
			this.userCertificates.FullRowSelect = true;
			this.userCertificates.Size = new System.Drawing.Size(562, 207);
			this.userCertificates.TabIndex = 0;
			this.userCertificates.View = System.Windows.Forms.View.Details;
			this.userCertificates.SelectedIndexChanged += new System.EventHandler(this.certificateSelectedIndexChanged);
			// 
			// userIssuedTo
			// 
			this.userIssuedTo.Text = "Issued To";
			this.userIssuedTo.Width = 204;
			// 
			// userIssuedBy
			// 
			this.userIssuedBy.Text = "Issued By";
			this.userIssuedBy.Width = 204;
			// 
			// userExpirationDate
			// 
			this.userExpirationDate.Text = "Expiration Date";
			this.userExpirationDate.Width = 150;
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox3.Controls.Add(this.cboUserCertificateStores);
			this.groupBox3.Location = new System.Drawing.Point(3, 3);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(320, 46);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Store";
			// 
			// cboUserCertificateStores
			// 
			this.cboUserCertificateStores.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cboUserCertificateStores.Location = new System.Drawing.Point(6, 19);
			this.cboUserCertificateStores.Name = "cboUserCertificateStores";
			this.cboUserCertificateStores.Size = new System.Drawing.Size(308, 21);
			this.cboUserCertificateStores.TabIndex = 0;
			this.cboUserCertificateStores.SelectedIndexChanged += new System.EventHandler(this.cboUserCertificateStores_SelectedIndexChanged);
			// 
			// systemTab
			// 
			this.systemTab.Controls.Add(this.groupBox5);
			this.systemTab.Controls.Add(this.groupBox8);
			this.systemTab.Location = new System.Drawing.Point(4, 22);
			this.systemTab.Name = "systemTab";
			this.systemTab.Size = new System.Drawing.Size(580, 290);
			this.systemTab.TabIndex = 0;
			this.systemTab.Text = "System Store";
			// 
			// groupBox5
			// 
			this.groupBox5.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox5.Controls.Add(this.systemCertificates);
			this.groupBox5.Location = new System.Drawing.Point(3, 55);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(574, 232);
			this.groupBox5.TabIndex = 1;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Certificates";
			// 
			// systemCertificates
			// 
			this.systemCertificates.GridLines = true;
			this.systemCertificates.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.systemCertificates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.systemIssuedTo,
            this.systemIssuedBy,
            this.systemExpirationDate});
			this.systemCertificates.Location = new System.Drawing.Point(6, 19);
			this.systemCertificates.Name = "systemCertificates";
			this.systemCertificates.MultiSelect = false;
			this.systemCertificates.HideSelection = false;
			this.systemCertificates.FullRowSelect = true;
			this.systemCertificates.Size = new System.Drawing.Size(562, 207);
			this.systemCertificates.TabIndex = 0;
			this.systemCertificates.View = System.Windows.Forms.View.Details;
			this.systemCertificates.SelectedIndexChanged += new System.EventHandler(this.certificateSelectedIndexChanged);
			// 
			// systemIssuedTo
			// 
			this.systemIssuedTo.Text = "Issued To";
			this.systemIssuedTo.Width = 204;
			// 
			// systemIssuedBy
			// 
			this.systemIssuedBy.Text = "Issued By";
			this.systemIssuedBy.Width = 204;
			// 
			// systemExpirationDate
			// 
			this.systemExpirationDate.Text = "Expiration Date";
			this.systemExpirationDate.Width = 150;
			// 
			// groupBox8
			// 
			this.groupBox8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox8.Controls.Add(this.cboMachineCertificateStores);
			this.groupBox8.Location = new System.Drawing.Point(3, 3);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Size = new System.Drawing.Size(574, 46);
			this.groupBox8.TabIndex = 0;
			this.groupBox8.TabStop = false;
			this.groupBox8.Text = "Store";
			// 
			// cboMachineCertificateStores
			// 
			this.cboMachineCertificateStores.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cboMachineCertificateStores.Location = new System.Drawing.Point(6, 19);
			this.cboMachineCertificateStores.Name = "cboMachineCertificateStores";
			this.cboMachineCertificateStores.Size = new System.Drawing.Size(562, 21);
			this.cboMachineCertificateStores.TabIndex = 0;
			this.cboMachineCertificateStores.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMachineCertificateStores.SelectedIndexChanged += new System.EventHandler(this.cboMachineCertificateStores_SelectedIndexChanged);
			// 
			// PFXTab
			// 
			this.PFXTab.Controls.Add(this.pfxcertificates);
			this.PFXTab.Controls.Add(this.groupBox6);
			this.PFXTab.Location = new System.Drawing.Point(4, 22);
			this.PFXTab.Name = "PFXTab";
			this.PFXTab.Size = new System.Drawing.Size(580, 290);
			this.PFXTab.TabIndex = 2;
			this.PFXTab.Text = "PFX Store";
			// 
			// pfxcertificates
			// 
			this.pfxcertificates.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pfxcertificates.Controls.Add(this.PFXListView);
			this.pfxcertificates.Location = new System.Drawing.Point(3, 83);
			this.pfxcertificates.Name = "pfxcertificates";
			this.pfxcertificates.Size = new System.Drawing.Size(574, 204);
			this.pfxcertificates.TabIndex = 1;
			this.pfxcertificates.TabStop = false;
			this.pfxcertificates.Text = "Certificates";
			// 
			// PFXListView
			// 
			this.PFXListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.PFXListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.pfxIssuedTo,
            this.pfxIssuedBy,
            this.pfxExpirationDate});
			this.PFXListView.Location = new System.Drawing.Point(6, 19);
			this.PFXListView.Name = "PFXListView";
			this.PFXListView.MultiSelect = false;
			this.PFXListView.HideSelection = false;
			this.PFXListView.FullRowSelect = true;
			this.PFXListView.Size = new System.Drawing.Size(562, 179);
			this.PFXListView.TabIndex = 0;
			this.PFXListView.View = System.Windows.Forms.View.Details;
			this.PFXListView.SelectedIndexChanged += new System.EventHandler(this.certificateSelectedIndexChanged);
			// 
			// pfxIssuedTo
			// 
			this.pfxIssuedTo.Text = "Issued To";
			this.pfxIssuedTo.Width = 204;
			// 
			// pfxIssuedBy
			// 
			this.pfxIssuedBy.Text = "Issued By";
			this.pfxIssuedBy.Width = 204;
			// 
			// pfxExpirationDate
			// 
			this.pfxExpirationDate.Text = "Expiration Date";
			this.pfxExpirationDate.Width = 150;
			// 
			// groupBox6
			// 
			this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox6.Controls.Add(this.lblPFXPassword);
			this.groupBox6.Controls.Add(this.tbPFXPath);
			this.groupBox6.Controls.Add(this.tbPFXPassword);
			this.groupBox6.Controls.Add(this.cmdBrowse);
			this.groupBox6.Controls.Add(this.lblPFXLocation);
			this.groupBox6.Controls.Add(this.cmdOpen);
			this.groupBox6.Location = new System.Drawing.Point(3, 3);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(574, 74);
			this.groupBox6.TabIndex = 0;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "PFX File";
			// 
			// lblPFXPassword
			// 
			this.lblPFXPassword.Location = new System.Drawing.Point(6, 50);
			this.lblPFXPassword.Name = "lblPFXPassword";
			this.lblPFXPassword.Size = new System.Drawing.Size(120, 13);
			this.lblPFXPassword.TabIndex = 3;
			this.lblPFXPassword.Text = "Password (Optional):";
			// 
			// tbPFXPath
			// 
			this.tbPFXPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbPFXPath.Location = new System.Drawing.Point(132, 18);
			this.tbPFXPath.Name = "tbPFXPath";
			this.tbPFXPath.Size = new System.Drawing.Size(355, 20);
			this.tbPFXPath.TabIndex = 1;
			// 
			// tbPFXPassword
			// 
			this.tbPFXPassword.Location = new System.Drawing.Point(132, 47);
			this.tbPFXPassword.Name = "tbPFXPassword";
			this.tbPFXPassword.PasswordChar = '*';
			this.tbPFXPassword.Size = new System.Drawing.Size(200, 20);
			this.tbPFXPassword.TabIndex = 4;
			// 
			// cmdBrowse
			// 
			this.cmdBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdBrowse.Location = new System.Drawing.Point(493, 16);
			this.cmdBrowse.Name = "cmdBrowse";
			this.cmdBrowse.Size = new System.Drawing.Size(75, 23);
			this.cmdBrowse.TabIndex = 2;
			this.cmdBrowse.Text = "Browse...";
			this.cmdBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
			// 
			// lblPFXLocation
			// 
			this.lblPFXLocation.Location = new System.Drawing.Point(6, 21);
			this.lblPFXLocation.Name = "lblPFXLocation";
			this.lblPFXLocation.Size = new System.Drawing.Size(120, 13);
			this.lblPFXLocation.TabIndex = 0;
			this.lblPFXLocation.Text = "PFX File Location:";
			// 
			// cmdOpen
			// 
			this.cmdOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpen.Location = new System.Drawing.Point(493, 45);
			this.cmdOpen.Name = "cmdOpen";
			this.cmdOpen.Size = new System.Drawing.Size(75, 23);
			this.cmdOpen.TabIndex = 5;
			this.cmdOpen.Text = "Open";
			this.cmdOpen.Click += new System.EventHandler(this.openPFX_Click);
			// 
			// pemTab
			// 
			this.pemTab.Controls.Add(this.groupBox9);
			this.pemTab.Controls.Add(this.groupBox7);
			this.pemTab.Location = new System.Drawing.Point(4, 22);
			this.pemTab.Name = "pemTab";
			this.pemTab.Size = new System.Drawing.Size(580, 290);
			this.pemTab.TabIndex = 3;
			this.pemTab.Text = "PEM";
			// 
			// groupBox9
			// 
			this.groupBox9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox9.Controls.Add(this.lblPEMPasscode);
			this.groupBox9.Controls.Add(this.tbPEMPasscode);
			this.groupBox9.Controls.Add(this.lblPEMFileLocation);
			this.groupBox9.Controls.Add(this.btnPEMOpen);
			this.groupBox9.Controls.Add(this.tbPEMKeyPath);
			this.groupBox9.Controls.Add(this.btnPEMBrowse);
			this.groupBox9.Location = new System.Drawing.Point(3, 3);
			this.groupBox9.Name = "groupBox9";
			this.groupBox9.Size = new System.Drawing.Size(574, 74);
			this.groupBox9.TabIndex = 0;
			this.groupBox9.TabStop = false;
			this.groupBox9.Text = "PEM File";
			// 
			// lblPEMPasscode
			// 
			this.lblPEMPasscode.Location = new System.Drawing.Point(6, 50);
			this.lblPEMPasscode.Name = "lblPEMPasscode";
			this.lblPEMPasscode.Size = new System.Drawing.Size(120, 13);
			this.lblPEMPasscode.TabIndex = 3;
			this.lblPEMPasscode.Text = "Password (Optional):";
			// 
			// tbPEMPasscode
			// 
			this.tbPEMPasscode.Location = new System.Drawing.Point(132, 47);
			this.tbPEMPasscode.Name = "tbPEMPasscode";
			this.tbPEMPasscode.PasswordChar = '*';
			this.tbPEMPasscode.Size = new System.Drawing.Size(200, 20);
			this.tbPEMPasscode.TabIndex = 4;
			// 
			// lblPEMFileLocation
			// 
			this.lblPEMFileLocation.Location = new System.Drawing.Point(6, 21);
			this.lblPEMFileLocation.Name = "lblPEMFileLocation";
			this.lblPEMFileLocation.Size = new System.Drawing.Size(120, 13);
			this.lblPEMFileLocation.TabIndex = 0;
			this.lblPEMFileLocation.Text = "PEM File Location:";
			// 
			// btnPEMOpen
			// 
			this.btnPEMOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnPEMOpen.Location = new System.Drawing.Point(493, 45);
			this.btnPEMOpen.Name = "btnPEMOpen";
			this.btnPEMOpen.Size = new System.Drawing.Size(75, 23);
			this.btnPEMOpen.TabIndex = 5;
			this.btnPEMOpen.Text = "Open";
			this.btnPEMOpen.Click += new System.EventHandler(this.openPFX_Click);
			// 
			// tbPEMKeyPath
			// 
			this.tbPEMKeyPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbPEMKeyPath.Location = new System.Drawing.Point(132, 18);
			this.tbPEMKeyPath.Name = "tbPEMKeyPath";
			this.tbPEMKeyPath.Size = new System.Drawing.Size(355, 20);
			this.tbPEMKeyPath.TabIndex = 1;
			// 
			// btnPEMBrowse
			// 
			this.btnPEMBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnPEMBrowse.Location = new System.Drawing.Point(493, 16);
			this.btnPEMBrowse.Name = "btnPEMBrowse";
			this.btnPEMBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnPEMBrowse.TabIndex = 2;
			this.btnPEMBrowse.Text = "Browse...";
			this.btnPEMBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
			// 
			// groupBox7
			// 
			this.groupBox7.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox7.Controls.Add(this.tbPEMKeyData);
			this.groupBox7.Location = new System.Drawing.Point(3, 83);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(574, 204);
			this.groupBox7.TabIndex = 1;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "PEM-Encoded Key";
			// 
			// tbPEMKeyData
			// 
			this.tbPEMKeyData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbPEMKeyData.Font = new System.Drawing.Font("Courier New", 8.25F);
			this.tbPEMKeyData.Location = new System.Drawing.Point(6, 19);
			this.tbPEMKeyData.Multiline = true;
			this.tbPEMKeyData.Name = "tbPEMKeyData";
			this.tbPEMKeyData.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbPEMKeyData.Size = new System.Drawing.Size(562, 179);
			this.tbPEMKeyData.TabIndex = 0;
			// 
			// generateTab
			// 
			this.generateTab.Controls.Add(this.groupBox10);
			this.generateTab.Controls.Add(this.groupBox12);
			this.generateTab.Location = new System.Drawing.Point(4, 22);
			this.generateTab.Name = "generateTab";
			this.generateTab.Size = new System.Drawing.Size(580, 290);
			this.generateTab.TabIndex = 4;
			this.generateTab.Text = "Public Key / Certificate";
			// 
			// groupBox10
			// 
			this.groupBox10.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox10.Controls.Add(this.tbPublicCertificateData);
			this.groupBox10.Location = new System.Drawing.Point(3, 55);
			this.groupBox10.Name = "groupBox10";
			this.groupBox10.Size = new System.Drawing.Size(574, 232);
			this.groupBox10.TabIndex = 1;
			this.groupBox10.TabStop = false;
			this.groupBox10.Text = "Public Key Data";
			// 
			// tbPublicCertificateData
			// 
			this.tbPublicCertificateData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbPublicCertificateData.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbPublicCertificateData.Location = new System.Drawing.Point(6, 19);
			this.tbPublicCertificateData.Multiline = true;
			this.tbPublicCertificateData.Name = "tbPublicCertificateData";
			this.tbPublicCertificateData.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbPublicCertificateData.Size = new System.Drawing.Size(562, 207);
			this.tbPublicCertificateData.TabIndex = 0;
			this.tbPublicCertificateData.ModifiedChanged += new System.EventHandler(this.tbPublicCertificateData_ModifiedChanged);
			// 
			// groupBox12
			// 
			this.groupBox12.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox12.Controls.Add(this.btnPubicKeyOpen);
			this.groupBox12.Controls.Add(this.tbPublicKeyPath);
			this.groupBox12.Controls.Add(this.btnPubicKeyBrowse);
			this.groupBox12.Location = new System.Drawing.Point(3, 3);
			this.groupBox12.Name = "groupBox12";
			this.groupBox12.Size = new System.Drawing.Size(574, 46);
			this.groupBox12.TabIndex = 0;
			this.groupBox12.TabStop = false;
			this.groupBox12.Text = "Public Key";
			// 
			// btnPubicKeyOpen
			// 
			this.btnPubicKeyOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnPubicKeyOpen.Location = new System.Drawing.Point(493, 17);
			this.btnPubicKeyOpen.Name = "btnPubicKeyOpen";
			this.btnPubicKeyOpen.Size = new System.Drawing.Size(75, 23);
			this.btnPubicKeyOpen.TabIndex = 2;
			this.btnPubicKeyOpen.Text = "Open";
			this.btnPubicKeyOpen.Click += new System.EventHandler(this.openPFX_Click);
			// 
			// tbPublicKeyPath
			// 
			this.tbPublicKeyPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbPublicKeyPath.Location = new System.Drawing.Point(6, 19);
			this.tbPublicKeyPath.Name = "tbPublicKeyPath";
			this.tbPublicKeyPath.Size = new System.Drawing.Size(400, 20);
			this.tbPublicKeyPath.TabIndex = 0;
			// 
			// btnPubicKeyBrowse
			// 
			this.btnPubicKeyBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnPubicKeyBrowse.Location = new System.Drawing.Point(412, 17);
			this.btnPubicKeyBrowse.Name = "btnPubicKeyBrowse";
			this.btnPubicKeyBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnPubicKeyBrowse.TabIndex = 1;
			this.btnPubicKeyBrowse.Text = "Browse...";
			this.btnPubicKeyBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
			// 
			// SSHKeyTab
			// 
			this.SSHKeyTab.Controls.Add(this.groupBox13);
			this.SSHKeyTab.Controls.Add(this.groupBox11);
			this.SSHKeyTab.Location = new System.Drawing.Point(4, 22);
			this.SSHKeyTab.Name = "SSHKeyTab";
			this.SSHKeyTab.Size = new System.Drawing.Size(580, 290);
			this.SSHKeyTab.TabIndex = 5;
			this.SSHKeyTab.Text = "SSH Public Key";
			// 
			// groupBox11
			// 
			this.groupBox11.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox11.Controls.Add(this.tbSSHCertificateData);
			this.groupBox11.Location = new System.Drawing.Point(3, 55);
			this.groupBox11.Name = "groupBox11";
			this.groupBox11.Size = new System.Drawing.Size(574, 232);
			this.groupBox11.TabIndex = 1;
			this.groupBox11.TabStop = false;
			this.groupBox11.Text = "SSH Public Key Data";
			// 
			// tbSSHCertificateData
			// 
			this.tbSSHCertificateData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbSSHCertificateData.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbSSHCertificateData.Location = new System.Drawing.Point(6, 19);
			this.tbSSHCertificateData.Multiline = true;
			this.tbSSHCertificateData.Name = "tbSSHCertificateData";
			this.tbSSHCertificateData.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbSSHCertificateData.Size = new System.Drawing.Size(562, 207);
			this.tbSSHCertificateData.TabIndex = 0;
			this.tbSSHCertificateData.ModifiedChanged += new System.EventHandler(this.tbSSHCertificateData_ModifiedChanged);
			// 
			// groupBox13
			// 
			this.groupBox13.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox13.Controls.Add(this.btnSSHKeyOpen);
			this.groupBox13.Controls.Add(this.tbSSHKeyPath);
			this.groupBox13.Controls.Add(this.btnSSHKeyBrowse);
			this.groupBox13.Location = new System.Drawing.Point(3, 3);
			this.groupBox13.Name = "groupBox13";
			this.groupBox13.Size = new System.Drawing.Size(574, 46);
			this.groupBox13.TabIndex = 0;
			this.groupBox13.TabStop = false;
			this.groupBox13.Text = "SSH Public Key";
			// 
			// btnSSHKeyOpen
			// 
			this.btnSSHKeyOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSSHKeyOpen.Location = new System.Drawing.Point(493, 17);
			this.btnSSHKeyOpen.Name = "btnSSHKeyOpen";
			this.btnSSHKeyOpen.Size = new System.Drawing.Size(75, 23);
			this.btnSSHKeyOpen.TabIndex = 2;
			this.btnSSHKeyOpen.Text = "Open";
			this.btnSSHKeyOpen.Click += new System.EventHandler(this.openPFX_Click);
			// 
			// tbSSHKeyPath
			// 
			this.tbSSHKeyPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbSSHKeyPath.Location = new System.Drawing.Point(6, 19);
			this.tbSSHKeyPath.Name = "tbSSHKeyPath";
			this.tbSSHKeyPath.Size = new System.Drawing.Size(400, 20);
			this.tbSSHKeyPath.TabIndex = 0;
			// 
			// btnSSHKeyBrowse
			// 
			this.btnSSHKeyBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSSHKeyBrowse.Location = new System.Drawing.Point(412, 17);
			this.btnSSHKeyBrowse.Name = "btnSSHKeyBrowse";
			this.btnSSHKeyBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnSSHKeyBrowse.TabIndex = 1;
			this.btnSSHKeyBrowse.Text = "Browse...";
			this.btnSSHKeyBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
			// 
			// CertificateSelectorForm
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(612, 369);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.CreateNewCert);
			this.Controls.Add(this.Clear);
			this.Controls.Add(this.Cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "CertificateSelectorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Select a Public Key or Certificate";
			this.tabControl1.ResumeLayout(false);
			this.userTab.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.systemTab.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox8.ResumeLayout(false);
			this.PFXTab.ResumeLayout(false);
			this.pfxcertificates.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.pemTab.ResumeLayout(false);
			this.groupBox9.ResumeLayout(false);
			this.groupBox9.PerformLayout();
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
			this.generateTab.ResumeLayout(false);
			this.groupBox10.ResumeLayout(false);
			this.groupBox10.PerformLayout();
			this.groupBox12.ResumeLayout(false);
			this.groupBox12.PerformLayout();
			this.SSHKeyTab.ResumeLayout(false);
			this.groupBox11.ResumeLayout(false);
			this.groupBox11.PerformLayout();
			this.groupBox13.ResumeLayout(false);
			this.groupBox13.PerformLayout();
			this.ResumeLayout(false);
		}

		private void Clear_Click(object sender, System.EventArgs e) {
			systemCertificates.SelectedItems.Clear();
			userCertificates.SelectedItems.Clear();
			PFXListView.SelectedItems.Clear();
			selectedCertificate = null;
			Clear.Enabled = false;
		}

		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e) {
			// OK is disabled on every tab change until a certificate is chosen again.
			// selectedCertificate itself is not reset here.
			OK.Enabled = false;
			CreateNewCert.Visible = false;
			if (tabControl1.SelectedTab == systemTab) {
				CreateNewCert.Visible = true;
				enumStoreNames(1, cboMachineCertificateStores);
				return;
			}
			if (tabControl1.SelectedTab == userTab) {
				loadUserInfo();
			}
		}


		void QuadeRix.CertificateSource.i(byte[] certEncoded, string subject, string issuer, string serialNumber, int trustStatus, int trustInfo) {
		}

		void QuadeRix.CertificateSource.d(byte[] certEncoded, string subject, string issuer, string serialNumber, bool hasPrivateKey) {
			// In private key mode, entries without a private key are dropped. In basic mode every
			// entry is kept.
			if (!privateKeyMode || hasPrivateKey) {
				// The entry is built from the store's current state, not from the encoded bytes
				// passed in. This assumes DumpStore has moved the store onto that entry before
				// making the call.
				this.certificates.Add(new QuadeRix.CertificateRecord(certStore.GetStoreType(), certStore.GetData(), certStore.GetStorePassword(), subject));
			}
		}

		void QuadeRix.CertificateSource.u(string keyContainer, int keyType, string algorithmId, int keyLength) {
		}

		void QuadeRix.CertificateSource.Q(int errorCode, string description) {
		}

		void QuadeRix.CertificateSource.x(string storeName) {
			this.storeNames.Add(storeName);
		}

		/// <summary>
		/// The setter first shows the tab that matches the entry's store type, then loads that
		/// source and reselects the entry. Store types that have no case leave the tab unchanged. A
		/// null value selects the System Store tab and selects nothing.
		/// </summary>
		protected QuadeRix.CertificateRecord SelectedEntry {
			get {
				return this.selectedCertificate as QuadeRix.CertificateRecord;
			}
			set {
				try {
					if (value != null) {
						switch (value.GetStoreType()) {
						case 0:
							this.tabControl1.SelectedTab = this.userTab;
							break;
						case 1:
							this.tabControl1.SelectedTab = this.systemTab;
							break;
						case 2:
							this.tabControl1.SelectedTab = this.PFXTab;
							break;
						case 6:
							this.tabControl1.SelectedTab = this.pemTab;
							break;
						case 8:
						case 9:
							this.tabControl1.SelectedTab = this.generateTab;
							break;
						case 10:
							this.tabControl1.SelectedTab = this.SSHKeyTab;
							break;
						}
					}
					else {
						this.tabControl1.SelectedTab = this.systemTab;
					}
					// The tab must be populated before a matching row can be found in it.
					tabControl1_SelectedIndexChanged(null, null);
					if (value != null) {
						switch (value.GetStoreType()) {
						case 0:
							this.certificateSelectedIndexChanged(userCertificates, value);
							break;
						case 1:
							this.certificateSelectedIndexChanged(systemCertificates, value);
							break;
						case 2:
							// load PFX
							tbPFXPath.Text = QuadeRix.EncodingHelper.DecodeBytesToText(value.GetStoreBytes());
							tbPFXPassword.Text = value.GetDotNetLabelText();
							loadStoreEntry(2, tbPFXPath.Text, tbPFXPassword.Text);
							enumerateCertificateStore(PFXListView);
							this.certificateSelectedIndexChanged(PFXListView, value);
							break;
						case 6:
							this.loadPEM(value);
							break;
						case 8:
						case 9:
							this.loadPublicKeyCertificate(value);
							break;
						case 10:
							this.loadSSHKeyCertificate(value);
							break;
						}
					}
				}
				catch (System.Exception ex) {
					System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Reloading Certificate", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				}
			}
		}

		private void loadUserInfo() {
			String domain = System.Environment.UserDomainName;
			String user = System.Environment.UserName;
			// An empty domain shows just the user name, with no leading backslash.
			if (domain.Length > 0) {
				this.lblUserAccount.Text = domain + "\\" + user;
			}
			else {
				this.lblUserAccount.Text = user;
			}
			enumStoreNames(0, this.cboUserCertificateStores);
		}

		private void enumStoreNames(int type, System.Windows.Forms.ComboBox storeCombo) {
			// Store names arrive through IFileOperations.Ci during the List calls. The list is
			// cleared before and after so the combo only shows names from this call.
			storeNames.Clear();

			storeCombo.Items.Clear();

			certStore.SetStoreType(type);
			switch (type) {
				case 0:
					certStore.EnumerateCurrentUserStores(); break;
				case 1:
					certStore.EnumerateLocalMachineStores(); break;
			}

			foreach (String storeName in storeNames)
				storeCombo.Items.Add(storeName);

			// Setting SelectedIndex fires the combo's SelectedIndexChanged handler, which loads
			// and lists the first store. An empty combo leaves the list view as it was.
			if (storeCombo.Items.Count > 0)
				storeCombo.SelectedIndex = 0;

			storeNames.Clear();
		}

		private void loadStoreEntry(int storeType, String storeName, String password) {
			certStore.SetStoreType(storeType);
			certStore.SetStorePassword(password);
			certStore.SetData(QuadeRix.EncodingHelper.EncodeDefault(storeName));
		}

		private void cboUserCertificateStores_SelectedIndexChanged(object sender, System.EventArgs e) {
			this.loadStoreEntry(0, (String)((System.Windows.Forms.ComboBox)sender).SelectedItem, "");
			enumerateCertificateStore(userCertificates);
		}

		private void cboMachineCertificateStores_SelectedIndexChanged(object sender, System.EventArgs e) {
			this.loadStoreEntry(1, (String)((System.Windows.Forms.ComboBox)sender).SelectedItem, "");
			enumerateCertificateStore(systemCertificates);
		}

		private void enumerateCertificateStore(System.Windows.Forms.ListView listView) {
			listView.Items.Clear();

			listView.Focus();

			this.certificates.Clear();

			// DumpStore reports each entry back through IFileOperations.O, which fills
			// this.certificates. The list must be cleared first so that entries from an earlier
			// store do not show up.
			certStore.GetStoreListing();

			foreach (QuadeRix.CertificateRecord cert in this.certificates) {
				System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem();
				item.Text = cert.GetSubjectName();
				item.SubItems.Add(cert.GetSerialNumber());
				item.SubItems.Add(FormatDate(cert.GetValidToText()));
				item.Tag = cert;
				listView.Items.Add(item);
			}

			// The list is emptied again once the rows hold their certificates in Tag, so it never
			// keeps entries between enumerations.
			this.certificates.Clear();

			// A non-empty store always selects its first row, which enables OK and Clear.
			if (listView.Items.Count > 0)
				this.certificateSelectedIndexChanged(listView, (QuadeRix.CertificateRecord)listView.Items[0].Tag);
		}

		private void certificateSelectedIndexChanged(object sender, System.EventArgs e) {
			System.Windows.Forms.ListView listView = sender as System.Windows.Forms.ListView;

			if (listView != null && listView.SelectedItems.Count > 0) {
				this.selectedCertificate = (QuadeRix.CertificateRecord)listView.SelectedItems[0].Tag;
				certStore.SetCertificate(this.selectedCertificate);

				// OK and Clear are only turned on here. Deselecting a row does not turn them off;
				// only Clear_Click and the null loads do that.
				this.Clear.Enabled = this.OK.Enabled = true;
			}
		}

		/// <summary>
		/// Rows are matched by friendly name through KO, not by identity. If two rows match, the
		/// last one becomes selectedCertificate.
		/// </summary>
		private void certificateSelectedIndexChanged(System.Windows.Forms.ListView listView, QuadeRix.CertificateRecord cert) {
			listView.SelectedItems.Clear();

			listView.Focus();

			foreach (System.Windows.Forms.ListViewItem item in listView.Items) {
				QuadeRix.CertificateRecord itemCert = (QuadeRix.CertificateRecord)item.Tag;
				if (string.Equals(cert.GetSubjectName(), itemCert.GetSubjectName())) {
					item.Selected = true;
					item.Focused = true;
					this.selectedCertificate = itemCert;

					this.Clear.Enabled = this.OK.Enabled = true;
				}
			}
		}

		private void cmdBrowse_Click(object sender, System.EventArgs e) {
			if (sender == (object)this.cmdBrowse) {
				this.openFileDialog(this.tbPFXPath, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12");
			}
			else if (sender == (object)this.btnPubicKeyBrowse) {
				this.openFileDialog(this.tbPublicKeyPath, "Certificate Files (*.cer;*.der)|*.cer;*.der");
			}
			else if (sender == (object)this.btnSSHKeyBrowse) {
				this.openFileDialog(this.tbSSHKeyPath, "SSH Public Key Files (*)|*");
			}
			else if (privateKeyMode) {
				this.openFileDialog(this.tbPEMKeyPath, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
			}
			else {
				this.openFileDialog(this.tbPEMKeyPath, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
			}
		}

		private void openFileDialog(System.Windows.Forms.TextBox tb, String filter) {
			// "All Files" is always added as the last filter choice.
			this.ofdCertificate.Filter = filter + "|All Files (*.*)|*.*";
			if (ofdCertificate.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				tb.Text = ofdCertificate.FileName;
		}

		private void loadPEM(QuadeRix.CertificateRecord cert) {
			this.tbPEMKeyPath.Text = QuadeRix.EncodingHelper.DecodeBytesToText(cert.GetStoreBytes());
			this.tbPEMPasscode.Text = cert.GetDotNetLabelText();
			this.tbPEMKeyData.Text = cert.GetPasswordText();
			String certificateText = QuadeRix.EncodingHelper.DecodeBytesToText(cert.GetRawData());
			// The certificate text is added under the key text only when the entry carries one.
			if (certificateText.Length > 0) {
				this.tbPEMKeyData.Text = tbPEMKeyData.Text + "\r\n" + certificateText;
			}
			this.selectedCertificate = cert;
			this.Clear.Enabled = this.OK.Enabled = true;
		}
		private void tbPublicCertificateData_ModifiedChanged(object sender, System.EventArgs e) {
			// Only edits made by the user count. The load methods reset Modified, so setting Text
			// from code does not parse the data again.
			if (this.tbPublicCertificateData.Modified) {
				try {
					String data = this.tbPublicCertificateData.Text;
					// Clearing the text clears the selection and disables OK and Clear.
					if (data.Length == 0) this.loadPublicKeyCertificate(null);
					else this.loadPublicKeyCertificate(new QuadeRix.CertificateRecord(QuadeRix.EncodingHelper.EncodeDefault(data)));
				}
				catch (System.Exception ex) {
					System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				}
			}
		}
		private void loadPublicKeyCertificate(QuadeRix.CertificateRecord cert) {
			if (cert != null) {
				// Type 8 came from a file, so the path and its contents are shown. Any other type
				// was typed in directly, and its data is shown with an empty path.
				if (cert.GetStoreType() == 8) {
					this.tbPublicKeyPath.Text = QuadeRix.EncodingHelper.DecodeBytesToText(cert.GetStoreBytes());
					this.tbPublicCertificateData.Text = QuadeRix.EncodingHelper.DecodeBytesToText(cert.GetRawData());
				}
				else {
					this.tbPublicKeyPath.Text = "";
					this.tbPublicCertificateData.Text = QuadeRix.EncodingHelper.DecodeBytesToText(cert.GetStoreBytes());
				}
				this.Clear.Enabled = this.OK.Enabled = true;
			}
			else {
				this.Clear.Enabled = this.OK.Enabled = false;
			}
			this.tbPublicCertificateData.Modified = false;
			this.selectedCertificate = cert;
		}

		private void tbSSHCertificateData_ModifiedChanged(object sender, System.EventArgs e) {
			if (this.tbSSHCertificateData.Modified) {
				try {
					String data = this.tbSSHCertificateData.Text;
					if (data.Length == 0) this.loadSSHKeyCertificate(null);
					else this.loadSSHKeyCertificate(new QuadeRix.CertificateRecord(10, QuadeRix.EncodingHelper.EncodeDefault(data), "", "*"));
				}
				catch (System.Exception ex) {
					System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				}
			}
		}
		private void loadSSHKeyCertificate(QuadeRix.CertificateRecord cert) {
			if (cert != null) {
				this.tbSSHCertificateData.Text = QuadeRix.EncodingHelper.DecodeBytesToText(cert.GetRawData());
				this.Clear.Enabled = this.OK.Enabled = true;
			}
			else {
				this.Clear.Enabled = this.OK.Enabled = false;
			}
			this.tbSSHCertificateData.Modified = false;
			this.selectedCertificate = cert;
		}

		private void openPFX_Click(object sender, System.EventArgs e) {
			try {
				if (sender == (object)this.cmdOpen) {
					this.loadStoreEntry(2, tbPFXPath.Text, tbPFXPassword.Text);
					this.enumerateCertificateStore(this.PFXListView);
				}
				else if (sender == (object)this.btnPEMOpen) {
					this.loadPEM(new QuadeRix.CertificateRecord(6, tbPEMKeyPath.Text, tbPEMPasscode.Text, "*"));
				}
				else if (sender == (object)this.btnPubicKeyOpen) {
					this.loadPublicKeyCertificate(new QuadeRix.CertificateRecord(tbPublicKeyPath.Text));
				}
				else if (sender == (object)this.btnSSHKeyOpen) {
					this.loadSSHKeyCertificate(new QuadeRix.CertificateRecord(10, tbSSHKeyPath.Text, "", "*"));
				}
			}
			catch (System.Exception ex) {
				System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Opening File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}

		private void btnChangeUser_Click(object sender, System.EventArgs e) {
			try {
				shared30E.UserSelectorForm credentials = new shared30E.UserSelectorForm();
				if (credentials.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
					// Impersonation happens before the user info is reloaded, so the label and
					// store list reflect the new account. A failure is reported and the current
					// account stays in place.
					impersonator.Impersonate(credentials.Username, credentials.Password);
					this.loadUserInfo();
				}
			}
			catch (System.Exception ex) {
				System.Windows.Forms.MessageBox.Show(this, ex.Message, "Failed User Change", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}

		private void CreateNewCert_Click(object sender, System.EventArgs e) {
			// Major version 5 and below are refused here. The message points to another way to
			// make a certificate with the server authentication key usage.
			if (System.Environment.OSVersion.Version.Major <= 5) {
				System.Windows.Forms.MessageBox.Show("Unable to create a certificate in this version of Windows.  Please use the Windows Certificate Creation Tool (makecert.exe) \r\nto create a certificate with the Enhanced Key Usage OID \'1.3.6.1.5.5.7.3.1\'.");
				return;
			}

			QuadeRix.CertificateStore newStore = new QuadeRix.CertificateStore(null, new Object());
			// Platform security is switched off only while the new certificate is built and added,
			// and is switched back on below. An exception thrown between the two calls leaves it
			// off.
			newStore.GetConfigValue("UsePlatformSecurityAPI=false");
			newStore.SetCertificate(new QuadeRix.CertificateRecord());
			newStore.GetCertificate().SetEnhancedKeyUsage("1.3.6.1.5.5.7.3.1");
			newStore.SetStoreType(1);
			// The store name comes from the machine combo in private key mode and from the user
			// combo otherwise, even though the store type set just before is always 1.
			newStore.SetData(QuadeRix.EncodingHelper.EncodeDefault((String)(this.privateKeyMode ? cboMachineCertificateStores.SelectedItem : cboUserCertificateStores.SelectedItem)));
			// 1825 days is five years of validity.
			newStore.SetValidityDays(1825);
			newStore.SetSignatureAlgorithm("sha256");
			byte[] serialBytes = new byte[4];
			using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create()) {
				rng.GetBytes(serialBytes);
			}
			// The serial is four random bytes read as an int and masked with int.MaxValue, so it
			// is never negative. For example, bytes that read as -5 become 2147483643.
			newStore.CreateCertificate("CN=MelmeTro Connect", System.BitConverter.ToInt32(serialBytes, 0) & int.MaxValue);
			newStore.GetConfigValue("UsePlatformSecurityAPI=true");

			this.enumerateCertificateStore(this.systemCertificates);

			// The new certificate is matched by friendly name against the refreshed machine list.
			// It is selected only if some row has the same name.
			if (systemCertificates.Items.Count > 0) {
				certificateSelectedIndexChanged(systemCertificates, newStore.GetCertificate());
			}
		}
	}
}
