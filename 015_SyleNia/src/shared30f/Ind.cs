using MelmeTro;
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace shared30f
{
	/// <summary>
	/// Provides an easy-to-use UI for selecting public keys and certificates and retrieving data once the form is dismissed.
	/// </summary>
	internal class Ind : Form, Yj
	{
		/// <summary>
		/// Select public keys and certificates only.
		/// </summary>
		public const int PUBLIC_KEY_ONLY = 1;
		/// <summary>
		/// Select private keys and certificates only.
		/// </summary>
		public const int PRIVATE_KEY_ONLY = 2;
		/// <summary>
		/// Select private keys and certificates from the system store only.
		/// </summary>
		public const int SYSTEM_STORE_PRIVATE_KEY_ONLY = 3;

		private const string DATE_FORMAT = "dd-MMM-yyyy HH:mm:ss";

		private us _selectedData;

		private Inv _inv;
		private ArrayList _certs;
		private ArrayList _storeNames;

		private eP _certMgr;
		private bool _privateOnly;

		Button buttonCancel = null;
		Button buttonOK = null;
		Button buttonClear = null;
		Button buttonGetCert = null;
		System.Windows.Forms.OpenFileDialog OpenFileDialog = null;
		TabControl tabControlMain = null;
		TabPage tabPageUserStore = null;
		GroupBox groupBoxUserAccount = null;
		Label labelCurrentUser = null;
		Button buttonChangeUser = null;
		GroupBox groupBoxCertificatesI = null;
		ListView listViewCertsI = null;
		ColumnHeader columnHeaderIssuedToI = null;
		ColumnHeader columnHeaderIssuerI = null;
		ColumnHeader columnHeaderDateI = null;
		GroupBox groupBoxSelectStoreI = null;
		ComboBox comboBoxStoreI = null;
		TabPage tabPageSystemStore = null;
		GroupBox groupBoxCertificates = null;
		ListView listViewCerts = null;
		ColumnHeader columnHeaderIssuedTo = null;
		ColumnHeader columnHeaderIssuer = null;
		ColumnHeader columnHeaderDate = null;
		GroupBox groupBoxSelectStore = null;
		ComboBox comboBoxFolder = null;
		TabPage tabPagePFXStore = null;
		GroupBox groupBoxCertificatesP = null;
		ListView listViewCertsP = null;
		ColumnHeader columnHeaderIssuedToP = null;
		ColumnHeader columnHeaderIssuerP = null;
		ColumnHeader columnHeaderDateP = null;
		GroupBox groupBoxOpenCert = null;
		Label labelPassword = null;
		TextBox textBoxFile = null;
		TextBox textBoxPassword = null;
		Button button1 = null;
		Label label1 = null;
		Button buttonOpen = null;
		TabPage tabPagePEM = null;
		GroupBox groupBoxPEMStart = null;
		Label label7 = null;
		TextBox textBoxPassword2 = null;
		Label label6 = null;
		Button buttonPEMOpen = null;
		TextBox textBoxPEMOpen = null;
		Button buttonPEMBrowse = null;
		GroupBox groupBoxFile2 = null;
		TextBox textBoxPEM = null;
		TabPage tabPagePublicKey = null;
		GroupBox groupBoxPublicKeyData = null;
		TextBox textBoxPublicKeyData = null;
		GroupBox groupBoxPublicKeyStart = null;
		Button buttonPublicKeyOpen = null;
		TextBox tPublicKeyOpen = null;
		Button buttonPublicKeyBrowse = null;
		TabPage tabPageSSH = null;
		GroupBox groupBoxSSHData = null;
		TextBox textBoxSSHData = null;
		GroupBox groupBoxSSH = null;
		Button buttonSSHOpen = null;
		TextBox textBoxSSHOpen = null;
		Button buttonSSHBrowse = null;

		private static IFormatProvider _dateFormatProvider = CultureInfo.InvariantCulture;

		private static string FormatDate(string value)
		{
			DateTime date = DateTime.ParseExact(value, DATE_FORMAT, _dateFormatProvider);
			return date.ToString();
		} // FormatDate

		public Ind()
			: this(PUBLIC_KEY_ONLY)
		{
		} // constructor
		  /// <summary>
		  /// Initializes a new instance of the CertificateSelectorForm.
		  /// </summary>
		  /// <param name="privateKeyOnly">True to select private keys from the system store only, false to select public keys and certificates.</param>
		public Ind(bool privateKeyOnly)
			: this(privateKeyOnly ? SYSTEM_STORE_PRIVATE_KEY_ONLY : PUBLIC_KEY_ONLY)
		{
		} // constructor
		  /// <summary>
		  /// Initializes a new instance of the CertificateSelectorForm.
		  /// </summary>
		  /// <param name="type">Flags indicating the type of keys that are selectable.</param>
		public Ind(int type)
		{
			this._selectedData = null;
			this._certMgr = null;
			this._inv = null;
			this._certs = new ArrayList();
			this._storeNames = new ArrayList();
			this._privateOnly = (type != PUBLIC_KEY_ONLY);
			this.InitializeComponent();
			this._certMgr = new eP(this, this);
			this._inv = new Inv();
			// in private key mode, remove the tabs that only hold public keys
			if (this._privateOnly)
			{
				this.Name = "PrivateKeySelectorForm";
				this.Text = "Select a Private Key";
				this.tabControlMain.TabPages.Remove(this.tabPagePublicKey);
				this.tabControlMain.TabPages.Remove(this.tabPageSSH);
				if (type == SYSTEM_STORE_PRIVATE_KEY_ONLY)
				{
					this.tabControlMain.TabPages.Remove(this.tabPagePEM);
					this.tabControlMain.TabPages.Remove(this.tabPagePFXStore);
					this.tabControlMain.TabPages.Remove(this.tabPageUserStore);
				} // if
				this.tabControlMain.SelectedTab = this.tabPageSystemStore;
			} // if
			else
			{
				this.tabControlMain.SelectedTab = this.tabPageUserStore;
			} // else
			this.tabControlMainSelectedIndexChanged(null, null);
		} // constructor
		private void InitializeComponent()
		{
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonClear = new System.Windows.Forms.Button();
			this.buttonGetCert = new System.Windows.Forms.Button();
			this.OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.tabControlMain = new System.Windows.Forms.TabControl();
			this.tabPageUserStore = new System.Windows.Forms.TabPage();
			this.groupBoxUserAccount = new System.Windows.Forms.GroupBox();
			this.labelCurrentUser = new System.Windows.Forms.Label();
			this.buttonChangeUser = new System.Windows.Forms.Button();
			this.groupBoxCertificatesI = new System.Windows.Forms.GroupBox();
			this.listViewCertsI = new System.Windows.Forms.ListView();
			this.columnHeaderIssuedToI = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderIssuerI = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderDateI = new System.Windows.Forms.ColumnHeader();
			this.groupBoxSelectStoreI = new System.Windows.Forms.GroupBox();
			this.comboBoxStoreI = new System.Windows.Forms.ComboBox();
			this.tabPageSystemStore = new System.Windows.Forms.TabPage();
			this.groupBoxCertificates = new System.Windows.Forms.GroupBox();
			this.listViewCerts = new System.Windows.Forms.ListView();
			this.columnHeaderIssuedTo = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderIssuer = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderDate = new System.Windows.Forms.ColumnHeader();
			this.groupBoxSelectStore = new System.Windows.Forms.GroupBox();
			this.comboBoxFolder = new System.Windows.Forms.ComboBox();
			this.tabPagePFXStore = new System.Windows.Forms.TabPage();
			this.groupBoxCertificatesP = new System.Windows.Forms.GroupBox();
			this.listViewCertsP = new System.Windows.Forms.ListView();
			this.columnHeaderIssuedToP = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderIssuerP = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderDateP = new System.Windows.Forms.ColumnHeader();
			this.groupBoxOpenCert = new System.Windows.Forms.GroupBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxFile = new System.Windows.Forms.TextBox();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonOpen = new System.Windows.Forms.Button();
			this.tabPagePEM = new System.Windows.Forms.TabPage();
			this.groupBoxPEMStart = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this.textBoxPassword2 = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.buttonPEMOpen = new System.Windows.Forms.Button();
			this.textBoxPEMOpen = new System.Windows.Forms.TextBox();
			this.buttonPEMBrowse = new System.Windows.Forms.Button();
			this.groupBoxFile2 = new System.Windows.Forms.GroupBox();
			this.textBoxPEM = new System.Windows.Forms.TextBox();
			this.tabPagePublicKey = new System.Windows.Forms.TabPage();
			this.groupBoxPublicKeyData = new System.Windows.Forms.GroupBox();
			this.textBoxPublicKeyData = new System.Windows.Forms.TextBox();
			this.groupBoxPublicKeyStart = new System.Windows.Forms.GroupBox();
			this.buttonPublicKeyOpen = new System.Windows.Forms.Button();
			this.tPublicKeyOpen = new System.Windows.Forms.TextBox();
			this.buttonPublicKeyBrowse = new System.Windows.Forms.Button();
			this.tabPageSSH = new System.Windows.Forms.TabPage();
			this.groupBoxSSHData = new System.Windows.Forms.GroupBox();
			this.textBoxSSHData = new System.Windows.Forms.TextBox();
			this.groupBoxSSH = new System.Windows.Forms.GroupBox();
			this.buttonSSHOpen = new System.Windows.Forms.Button();
			this.textBoxSSHOpen = new System.Windows.Forms.TextBox();
			this.buttonSSHBrowse = new System.Windows.Forms.Button();
			this.tabControlMain.SuspendLayout();
			this.tabPageUserStore.SuspendLayout();
			this.groupBoxUserAccount.SuspendLayout();
			this.groupBoxCertificatesI.SuspendLayout();
			this.groupBoxSelectStoreI.SuspendLayout();
			this.tabPageSystemStore.SuspendLayout();
			this.groupBoxCertificates.SuspendLayout();
			this.groupBoxSelectStore.SuspendLayout();
			this.tabPagePFXStore.SuspendLayout();
			this.groupBoxCertificatesP.SuspendLayout();
			this.groupBoxOpenCert.SuspendLayout();
			this.tabPagePEM.SuspendLayout();
			this.groupBoxPEMStart.SuspendLayout();
			this.groupBoxFile2.SuspendLayout();
			this.tabPagePublicKey.SuspendLayout();
			this.groupBoxPublicKeyData.SuspendLayout();
			this.groupBoxPublicKeyStart.SuspendLayout();
			this.tabPageSSH.SuspendLayout();
			this.groupBoxSSHData.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(525, 334);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(444, 334);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 5;
			this.buttonOK.Text = "OK";
			this.buttonOK.Enabled = false;
			// 
			// buttonClear
			// 
			this.buttonClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClear.Location = new System.Drawing.Point(12, 334);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(75, 23);
			this.buttonClear.TabIndex = 6;
			this.buttonClear.Text = "Clear";
			this.buttonClear.Click += new System.EventHandler(this.buttonClearClick);
			this.buttonClear.Enabled = false;
			// 
			// buttonGetCert
			// 
			this.buttonGetCert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonGetCert.Location = new System.Drawing.Point(93, 334);
			this.buttonGetCert.Name = "buttonGetCert";
			this.buttonGetCert.Size = new System.Drawing.Size(125, 23);
			this.buttonGetCert.TabIndex = 6;
			this.buttonGetCert.Text = "Create New Certificate";
			this.buttonGetCert.Click += new System.EventHandler(this.buttonGetCertClick);
			// 
			// tabControlMain
			// 
			this.tabControlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.tabControlMain.Controls.Add(this.tabPageSystemStore);
			this.tabControlMain.Controls.Add(this.tabPageUserStore);
			this.tabControlMain.Controls.Add(this.tabPagePFXStore);
			this.tabControlMain.Controls.Add(this.tabPagePEM);
			this.tabControlMain.Controls.Add(this.tabPagePublicKey);
			this.tabControlMain.Controls.Add(this.tabPageSSH);
			this.tabControlMain.Location = new System.Drawing.Point(12, 12);
			this.tabControlMain.Name = "tabControlMain";
			this.tabControlMain.SelectedIndex = 0;
			this.tabControlMain.Size = new System.Drawing.Size(588, 316);
			this.tabControlMain.TabIndex = 7;
			this.tabControlMain.SelectedIndexChanged += new System.EventHandler(this.tabControlMainSelectedIndexChanged);
			// 
			// tabPageSystemStore
			// 
			this.tabPageSystemStore.Controls.Add(this.groupBoxCertificates);
			this.tabPageSystemStore.Controls.Add(this.groupBoxSelectStore);
			this.tabPageSystemStore.Location = new System.Drawing.Point(4, 22);
			this.tabPageSystemStore.Name = "tabPageSystemStore";
			this.tabPageSystemStore.Size = new System.Drawing.Size(580, 290);
			this.tabPageSystemStore.TabIndex = 0;
			this.tabPageSystemStore.Text = "System Store";
			// 
			// groupBoxCertificates
			// 
			this.groupBoxCertificates.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxCertificates.Controls.Add(this.listViewCerts);
			this.groupBoxCertificates.Location = new System.Drawing.Point(3, 55);
			this.groupBoxCertificates.Name = "groupBoxCertificates";
			this.groupBoxCertificates.Size = new System.Drawing.Size(574, 232);
			this.groupBoxCertificates.TabIndex = 1;
			this.groupBoxCertificates.TabStop = false;
			this.groupBoxCertificates.Text = "Certificates";
			// 
			// listViewCerts
			// 
			this.listViewCerts.AllowColumnReorder = true;
			this.listViewCerts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.listViewCerts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderIssuedTo,
            this.columnHeaderIssuer,
            this.columnHeaderDate});
			this.listViewCerts.Location = new System.Drawing.Point(6, 19);
			this.listViewCerts.Name = "listViewCerts";
			this.listViewCerts.HideSelection = false;
			this.listViewCerts.MultiSelect = false;
			this.listViewCerts.FullRowSelect = true;
			this.listViewCerts.Size = new System.Drawing.Size(562, 207);
			this.listViewCerts.TabIndex = 0;
			this.listViewCerts.View = System.Windows.Forms.View.Details;
			this.listViewCerts.Click += new System.EventHandler(this.itemSelectedEventHandler);
			// 
			// columnHeaderIssuedTo
			// 
			this.columnHeaderIssuedTo.Text = "Issued To";
			this.columnHeaderIssuedTo.Width = 204;
			// 
			// columnHeaderIssuer
			// 
			this.columnHeaderIssuer.Text = "Issued By";
			this.columnHeaderIssuer.Width = 204;
			// 
			// columnHeaderDate
			// 
			this.columnHeaderDate.Text = "Expiration Date";
			this.columnHeaderDate.Width = 150;
			// 
			// groupBoxSelectStore
			// 
			this.groupBoxSelectStore.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxSelectStore.Controls.Add(this.comboBoxFolder);
			this.groupBoxSelectStore.Location = new System.Drawing.Point(3, 3);
			this.groupBoxSelectStore.Name = "groupBoxSelectStore";
			this.groupBoxSelectStore.Size = new System.Drawing.Size(574, 46);
			this.groupBoxSelectStore.TabIndex = 0;
			this.groupBoxSelectStore.TabStop = false;
			this.groupBoxSelectStore.Text = "Store";
			// 
			// comboBoxFolder
			// 
			this.comboBoxFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxFolder.Location = new System.Drawing.Point(6, 19);
			this.comboBoxFolder.Name = "comboBoxFolder";
			this.comboBoxFolder.Size = new System.Drawing.Size(562, 21);
			this.comboBoxFolder.TabIndex = 0;
			this.comboBoxFolder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFolder.SelectedIndexChanged += new System.EventHandler(this.folderSelectedEventHandler);
			// 
			// tabPageUserStore
			// 
			this.tabPageUserStore.Controls.Add(this.groupBoxUserAccount);
			this.tabPageUserStore.Controls.Add(this.groupBoxCertificatesI);
			this.tabPageUserStore.Controls.Add(this.groupBoxSelectStoreI);
			this.tabPageUserStore.Location = new System.Drawing.Point(4, 22);
			this.tabPageUserStore.Name = "tabPageUserStore";
			this.tabPageUserStore.Size = new System.Drawing.Size(580, 290);
			this.tabPageUserStore.TabIndex = 1;
			this.tabPageUserStore.Text = "User Store";
			// 
			// groupBoxUserAccount
			// 
			this.groupBoxUserAccount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxUserAccount.Controls.Add(this.labelCurrentUser);
			this.groupBoxUserAccount.Controls.Add(this.buttonChangeUser);
			this.groupBoxUserAccount.Location = new System.Drawing.Point(329, 3);
			this.groupBoxUserAccount.Name = "groupBoxUserAccount";
			this.groupBoxUserAccount.Size = new System.Drawing.Size(248, 46);
			this.groupBoxUserAccount.TabIndex = 1;
			this.groupBoxUserAccount.TabStop = false;
			this.groupBoxUserAccount.Text = "User Account";
			// 
			// labelCurrentUser
			// 
			this.labelCurrentUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.labelCurrentUser.Location = new System.Drawing.Point(6, 22);
			this.labelCurrentUser.Name = "labelCurrentUser";
			this.labelCurrentUser.Size = new System.Drawing.Size(155, 18);
			this.labelCurrentUser.TabIndex = 0;
			this.labelCurrentUser.Text = "Current User";
			// 
			// buttonChangeUser
			// 
			this.buttonChangeUser.Location = new System.Drawing.Point(167, 17);
			this.buttonChangeUser.Name = "buttonChangeUser";
			this.buttonChangeUser.Size = new System.Drawing.Size(75, 23);
			this.buttonChangeUser.TabIndex = 1;
			this.buttonChangeUser.Text = "Change...";
			this.buttonChangeUser.Click += new System.EventHandler(this.buttonChangeUserClick);
			// 
			// groupBoxCertificatesI
			// 
			this.groupBoxCertificatesI.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxCertificatesI.Controls.Add(this.listViewCertsI);
			this.groupBoxCertificatesI.Location = new System.Drawing.Point(3, 55);
			this.groupBoxCertificatesI.Name = "groupBoxCertificatesI";
			this.groupBoxCertificatesI.Size = new System.Drawing.Size(574, 232);
			this.groupBoxCertificatesI.TabIndex = 2;
			this.groupBoxCertificatesI.TabStop = false;
			this.groupBoxCertificatesI.Text = "Certificates";
			// 
			// listViewCertsI
			// 
			this.listViewCertsI.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.listViewCertsI.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderIssuedToI,
            this.columnHeaderIssuerI,
            this.columnHeaderDateI});
			this.listViewCertsI.Location = new System.Drawing.Point(6, 19);
			this.listViewCertsI.Name = "listViewCertsI";
			this.listViewCertsI.HideSelection = false;
			this.listViewCertsI.MultiSelect = false;
			this.listViewCertsI.FullRowSelect = true;
			this.listViewCertsI.Size = new System.Drawing.Size(562, 207);
			this.listViewCertsI.TabIndex = 0;
			this.listViewCertsI.View = System.Windows.Forms.View.Details;
			this.listViewCertsI.Click += new System.EventHandler(this.itemSelectedEventHandler);
			// 
			// columnHeaderIssuedToI
			// 
			this.columnHeaderIssuedToI.Text = "Issued To";
			this.columnHeaderIssuedToI.Width = 204;
			// 
			// columnHeaderIssuerI
			// 
			this.columnHeaderIssuerI.Text = "Issued By";
			this.columnHeaderIssuerI.Width = 204;
			// 
			// columnHeaderDateI
			// 
			this.columnHeaderDateI.Text = "Expiration Date";
			this.columnHeaderDateI.Width = 150;
			// 
			// groupBoxSelectStoreI
			// 
			this.groupBoxSelectStoreI.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxSelectStoreI.Controls.Add(this.comboBoxStoreI);
			this.groupBoxSelectStoreI.Location = new System.Drawing.Point(3, 3);
			this.groupBoxSelectStoreI.Name = "groupBoxSelectStoreI";
			this.groupBoxSelectStoreI.Size = new System.Drawing.Size(320, 46);
			this.groupBoxSelectStoreI.TabIndex = 0;
			this.groupBoxSelectStoreI.TabStop = false;
			this.groupBoxSelectStoreI.Text = "Store";
			// 
			// comboBoxStoreI
			// 
			this.comboBoxStoreI.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxStoreI.Location = new System.Drawing.Point(6, 19);
			this.comboBoxStoreI.Name = "comboBoxStoreI";
			this.comboBoxStoreI.Size = new System.Drawing.Size(308, 21);
			this.comboBoxStoreI.TabIndex = 0;
			this.comboBoxStoreI.SelectedIndexChanged += new System.EventHandler(this.userStoreChangedEventHandler);
			// 
			// tabPagePFXStore
			// 
			this.tabPagePFXStore.Controls.Add(this.groupBoxCertificatesP);
			this.tabPagePFXStore.Controls.Add(this.groupBoxOpenCert);
			this.tabPagePFXStore.Location = new System.Drawing.Point(4, 22);
			this.tabPagePFXStore.Name = "tabPagePFXStore";
			this.tabPagePFXStore.Size = new System.Drawing.Size(580, 290);
			this.tabPagePFXStore.TabIndex = 2;
			this.tabPagePFXStore.Text = "PFX Store";
			// 
			// groupBoxCertificatesP
			// 
			this.groupBoxCertificatesP.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxCertificatesP.Controls.Add(this.listViewCertsP);
			this.groupBoxCertificatesP.Location = new System.Drawing.Point(3, 83);
			this.groupBoxCertificatesP.Name = "groupBoxCertificatesP";
			this.groupBoxCertificatesP.Size = new System.Drawing.Size(574, 204);
			this.groupBoxCertificatesP.TabIndex = 1;
			this.groupBoxCertificatesP.TabStop = false;
			this.groupBoxCertificatesP.Text = "Certificates";
			// 
			// listViewCertsP
			// 
			this.listViewCertsP.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.listViewCertsP.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderIssuedToP,
            this.columnHeaderIssuerP,
            this.columnHeaderDateP});
			this.listViewCertsP.Location = new System.Drawing.Point(6, 19);
			this.listViewCertsP.Name = "listViewCertsP";
			this.listViewCertsP.HideSelection = false;
			this.listViewCertsP.MultiSelect = false;
			this.listViewCertsP.FullRowSelect = true;
			this.listViewCertsP.Size = new System.Drawing.Size(562, 179);
			this.listViewCertsP.TabIndex = 0;
			this.listViewCertsP.View = System.Windows.Forms.View.Details;
			this.listViewCertsP.Click += new System.EventHandler(this.itemSelectedEventHandler);
			// 
			// columnHeaderIssuedToP
			// 
			this.columnHeaderIssuedToP.Text = "Issued To";
			this.columnHeaderIssuedToP.Width = 204;
			// 
			// columnHeaderIssuerP
			// 
			this.columnHeaderIssuerP.Text = "Issued By";
			this.columnHeaderIssuerP.Width = 204;
			// 
			// columnHeaderDateP
			// 
			this.columnHeaderDateP.Text = "Expiration Date";
			this.columnHeaderDateP.Width = 150;
			// 
			// groupBoxOpenCert
			// 
			this.groupBoxOpenCert.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxOpenCert.Controls.Add(this.labelPassword);
			this.groupBoxOpenCert.Controls.Add(this.textBoxFile);
			this.groupBoxOpenCert.Controls.Add(this.textBoxPassword);
			this.groupBoxOpenCert.Controls.Add(this.button1);
			this.groupBoxOpenCert.Controls.Add(this.label1);
			this.groupBoxOpenCert.Controls.Add(this.buttonOpen);
			this.groupBoxOpenCert.Location = new System.Drawing.Point(3, 3);
			this.groupBoxOpenCert.Name = "groupBoxOpenCert";
			this.groupBoxOpenCert.Size = new System.Drawing.Size(574, 74);
			this.groupBoxOpenCert.TabIndex = 0;
			this.groupBoxOpenCert.TabStop = false;
			this.groupBoxOpenCert.Text = "PFX File";
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(6, 50);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(120, 13);
			this.labelPassword.TabIndex = 3;
			this.labelPassword.Text = "Password (Optional):";
			// 
			// textBoxFile
			// 
			this.textBoxFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxFile.Location = new System.Drawing.Point(132, 18);
			this.textBoxFile.Name = "textBoxFile";
			this.textBoxFile.Size = new System.Drawing.Size(355, 20);
			this.textBoxFile.TabIndex = 1;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(132, 47);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(200, 20);
			this.textBoxPassword.TabIndex = 4;
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.Location = new System.Drawing.Point(493, 16);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "Browse...";
			this.button1.Click += new System.EventHandler(this.btnClickEventHandler);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(6, 21);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(120, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "PFX File Location:";
			// 
			// buttonOpen
			// 
			this.buttonOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOpen.Location = new System.Drawing.Point(493, 45);
			this.buttonOpen.Name = "buttonOpen";
			this.buttonOpen.Size = new System.Drawing.Size(75, 23);
			this.buttonOpen.TabIndex = 5;
			this.buttonOpen.Text = "Open";
			this.buttonOpen.Click += new System.EventHandler(this.openCertClickEventHandler);
			// 
			// tabPagePEM
			// 
			this.tabPagePEM.Controls.Add(this.groupBoxPEMStart);
			this.tabPagePEM.Controls.Add(this.groupBoxFile2);
			this.tabPagePEM.Location = new System.Drawing.Point(4, 22);
			this.tabPagePEM.Name = "tabPagePEM";
			this.tabPagePEM.Size = new System.Drawing.Size(580, 290);
			this.tabPagePEM.TabIndex = 3;
			this.tabPagePEM.Text = "PEM";
			// 
			// groupBoxPEMStart
			// 
			this.groupBoxPEMStart.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxPEMStart.Controls.Add(this.label7);
			this.groupBoxPEMStart.Controls.Add(this.textBoxPassword2);
			this.groupBoxPEMStart.Controls.Add(this.label6);
			this.groupBoxPEMStart.Controls.Add(this.buttonPEMOpen);
			this.groupBoxPEMStart.Controls.Add(this.textBoxPEMOpen);
			this.groupBoxPEMStart.Controls.Add(this.buttonPEMBrowse);
			this.groupBoxPEMStart.Location = new System.Drawing.Point(3, 3);
			this.groupBoxPEMStart.Name = "groupBoxPEMStart";
			this.groupBoxPEMStart.Size = new System.Drawing.Size(574, 74);
			this.groupBoxPEMStart.TabIndex = 0;
			this.groupBoxPEMStart.TabStop = false;
			this.groupBoxPEMStart.Text = "PEM File";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(6, 50);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(120, 13);
			this.label7.TabIndex = 3;
			this.label7.Text = "Password (Optional):";
			// 
			// textBoxPassword2
			// 
			this.textBoxPassword2.Location = new System.Drawing.Point(132, 47);
			this.textBoxPassword2.Name = "textBoxPassword2";
			this.textBoxPassword2.PasswordChar = '*';
			this.textBoxPassword2.Size = new System.Drawing.Size(200, 20);
			this.textBoxPassword2.TabIndex = 4;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(6, 21);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(120, 13);
			this.label6.TabIndex = 0;
			this.label6.Text = "PEM File Location:";
			// 
			// buttonPEMOpen
			// 
			this.buttonPEMOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonPEMOpen.Location = new System.Drawing.Point(493, 45);
			this.buttonPEMOpen.Name = "buttonPEMOpen";
			this.buttonPEMOpen.Size = new System.Drawing.Size(75, 23);
			this.buttonPEMOpen.TabIndex = 5;
			this.buttonPEMOpen.Text = "Open";
			this.buttonPEMOpen.Click += new System.EventHandler(this.openCertClickEventHandler);
			// 
			// textBoxPEMOpen
			// 
			this.textBoxPEMOpen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxPEMOpen.Location = new System.Drawing.Point(132, 18);
			this.textBoxPEMOpen.Name = "textBoxPEMOpen";
			this.textBoxPEMOpen.Size = new System.Drawing.Size(355, 20);
			this.textBoxPEMOpen.TabIndex = 1;
			// 
			// buttonPEMBrowse
			// 
			this.buttonPEMBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonPEMBrowse.Location = new System.Drawing.Point(493, 16);
			this.buttonPEMBrowse.Name = "buttonPEMBrowse";
			this.buttonPEMBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonPEMBrowse.TabIndex = 2;
			this.buttonPEMBrowse.Text = "Browse...";
			this.buttonPEMBrowse.Click += new System.EventHandler(this.btnClickEventHandler);
			// 
			// groupBoxFile2
			// 
			this.groupBoxFile2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxFile2.Controls.Add(this.textBoxPEM);
			this.groupBoxFile2.Location = new System.Drawing.Point(3, 83);
			this.groupBoxFile2.Name = "groupBoxFile2";
			this.groupBoxFile2.Size = new System.Drawing.Size(574, 204);
			this.groupBoxFile2.TabIndex = 1;
			this.groupBoxFile2.TabStop = false;
			this.groupBoxFile2.Text = "PEM-Encoded Key";
			// 
			// textBoxPEM
			// 
			this.textBoxPEM.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxPEM.Font = new System.Drawing.Font("Courier New", 8.25F);
			this.textBoxPEM.Location = new System.Drawing.Point(6, 19);
			this.textBoxPEM.Multiline = true;
			this.textBoxPEM.Name = "textBoxPEM";
			this.textBoxPEM.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxPEM.Size = new System.Drawing.Size(562, 179);
			this.textBoxPEM.TabIndex = 0;
			// 
			// tabPagePublicKey
			// 
			this.tabPagePublicKey.Controls.Add(this.groupBoxPublicKeyData);
			this.tabPagePublicKey.Controls.Add(this.groupBoxPublicKeyStart);
			this.tabPagePublicKey.Location = new System.Drawing.Point(4, 22);
			this.tabPagePublicKey.Name = "tabPagePublicKey";
			this.tabPagePublicKey.Size = new System.Drawing.Size(580, 290);
			this.tabPagePublicKey.TabIndex = 4;
			this.tabPagePublicKey.Text = "Public Key / Certificate";
			// 
			// groupBoxPublicKeyData
			// 
			this.groupBoxPublicKeyData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxPublicKeyData.Controls.Add(this.textBoxPublicKeyData);
			this.groupBoxPublicKeyData.Location = new System.Drawing.Point(3, 55);
			this.groupBoxPublicKeyData.Name = "groupBoxPublicKeyData";
			this.groupBoxPublicKeyData.Size = new System.Drawing.Size(574, 232);
			this.groupBoxPublicKeyData.TabIndex = 1;
			this.groupBoxPublicKeyData.TabStop = false;
			this.groupBoxPublicKeyData.Text = "Public Key Data";
			// 
			// textBoxPublicKeyData
			// 
			this.textBoxPublicKeyData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxPublicKeyData.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBoxPublicKeyData.Location = new System.Drawing.Point(6, 19);
			this.textBoxPublicKeyData.Multiline = true;
			this.textBoxPublicKeyData.Name = "textBoxPublicKeyData";
			this.textBoxPublicKeyData.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxPublicKeyData.Size = new System.Drawing.Size(562, 207);
			this.textBoxPublicKeyData.TabIndex = 0;
			this.textBoxPublicKeyData.ModifiedChanged += new System.EventHandler(PublicKeyDataTextChanged);
			// 
			// groupBoxPublicKeyStart
			// 
			this.groupBoxPublicKeyStart.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxPublicKeyStart.Controls.Add(this.buttonPublicKeyOpen);
			this.groupBoxPublicKeyStart.Controls.Add(this.tPublicKeyOpen);
			this.groupBoxPublicKeyStart.Controls.Add(this.buttonPublicKeyBrowse);
			this.groupBoxPublicKeyStart.Location = new System.Drawing.Point(3, 3);
			this.groupBoxPublicKeyStart.Name = "groupBoxPublicKeyStart";
			this.groupBoxPublicKeyStart.Size = new System.Drawing.Size(574, 46);
			this.groupBoxPublicKeyStart.TabIndex = 0;
			this.groupBoxPublicKeyStart.TabStop = false;
			this.groupBoxPublicKeyStart.Text = "Public Key";
			// 
			// buttonPublicKeyOpen
			// 
			this.buttonPublicKeyOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonPublicKeyOpen.Location = new System.Drawing.Point(493, 17);
			this.buttonPublicKeyOpen.Name = "buttonPublicKeyOpen";
			this.buttonPublicKeyOpen.Size = new System.Drawing.Size(75, 23);
			this.buttonPublicKeyOpen.TabIndex = 2;
			this.buttonPublicKeyOpen.Text = "Open";
			this.buttonPublicKeyOpen.Click += new System.EventHandler(this.openCertClickEventHandler);
			// 
			// tPublicKeyOpen
			// 
			this.tPublicKeyOpen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.tPublicKeyOpen.Location = new System.Drawing.Point(6, 19);
			this.tPublicKeyOpen.Name = "tPublicKeyOpen";
			this.tPublicKeyOpen.Size = new System.Drawing.Size(400, 20);
			this.tPublicKeyOpen.TabIndex = 0;
			// 
			// buttonPublicKeyBrowse
			// 
			this.buttonPublicKeyBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonPublicKeyBrowse.Location = new System.Drawing.Point(412, 17);
			this.buttonPublicKeyBrowse.Name = "buttonPublicKeyBrowse";
			this.buttonPublicKeyBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonPublicKeyBrowse.TabIndex = 1;
			this.buttonPublicKeyBrowse.Text = "Browse...";
			this.buttonPublicKeyBrowse.Click += new System.EventHandler(this.btnClickEventHandler);
			// 
			// tabPageSSH
			// 
			this.tabPageSSH.Controls.Add(this.groupBoxSSH);
			this.tabPageSSH.Controls.Add(this.groupBoxSSHData);
			this.tabPageSSH.Location = new System.Drawing.Point(4, 22);
			this.tabPageSSH.Name = "tabPageSSH";
			this.tabPageSSH.Size = new System.Drawing.Size(580, 290);
			this.tabPageSSH.TabIndex = 5;
			this.tabPageSSH.Text = "SSH Public Key";
			// 
			// groupBoxSSHData
			// 
			this.groupBoxSSHData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxSSHData.Controls.Add(this.textBoxSSHData);
			this.groupBoxSSHData.Location = new System.Drawing.Point(3, 55);
			this.groupBoxSSHData.Name = "groupBoxSSHData";
			this.groupBoxSSHData.Size = new System.Drawing.Size(574, 232);
			this.groupBoxSSHData.TabIndex = 1;
			this.groupBoxSSHData.TabStop = false;
			this.groupBoxSSHData.Text = "SSH Public Key Data";
			// 
			// textBoxSSHData
			// 
			this.textBoxSSHData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxSSHData.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBoxSSHData.Location = new System.Drawing.Point(6, 19);
			this.textBoxSSHData.Multiline = true;
			this.textBoxSSHData.Name = "textBoxSSHData";
			this.textBoxSSHData.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxSSHData.Size = new System.Drawing.Size(562, 207);
			this.textBoxSSHData.TabIndex = 0;
			this.textBoxSSHData.ModifiedChanged += new System.EventHandler(SSHDataTextChanged);
			// 
			// groupBoxSSH
			// 
			this.groupBoxSSH.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxSSH.Controls.Add(this.buttonSSHOpen);
			this.groupBoxSSH.Controls.Add(this.textBoxSSHOpen);
			this.groupBoxSSH.Controls.Add(this.buttonSSHBrowse);
			this.groupBoxSSH.Location = new System.Drawing.Point(3, 3);
			this.groupBoxSSH.Name = "groupBoxSSH";
			this.groupBoxSSH.Size = new System.Drawing.Size(574, 46);
			this.groupBoxSSH.TabIndex = 0;
			this.groupBoxSSH.TabStop = false;
			this.groupBoxSSH.Text = "SSH Public Key";
			// 
			// buttonSSHOpen
			// 
			this.buttonSSHOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSSHOpen.Location = new System.Drawing.Point(493, 17);
			this.buttonSSHOpen.Name = "buttonSSHOpen";
			this.buttonSSHOpen.Size = new System.Drawing.Size(75, 23);
			this.buttonSSHOpen.TabIndex = 2;
			this.buttonSSHOpen.Text = "Open";
			this.buttonSSHOpen.Click += new System.EventHandler(this.openCertClickEventHandler);
			// 
			// textBoxSSHOpen
			// 
			this.textBoxSSHOpen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxSSHOpen.Location = new System.Drawing.Point(6, 19);
			this.textBoxSSHOpen.Name = "textBoxSSHOpen";
			this.textBoxSSHOpen.Size = new System.Drawing.Size(400, 20);
			this.textBoxSSHOpen.TabIndex = 0;
			// 
			// buttonSSHBrowse
			// 
			this.buttonSSHBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSSHBrowse.Location = new System.Drawing.Point(412, 17);
			this.buttonSSHBrowse.Name = "buttonSSHBrowse";
			this.buttonSSHBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonSSHBrowse.TabIndex = 1;
			this.buttonSSHBrowse.Text = "Browse...";
			this.buttonSSHBrowse.Click += new System.EventHandler(this.btnClickEventHandler);
			// 
			// Ind
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(612, 369);
			this.Controls.Add(this.tabControlMain);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonGetCert);
			this.Controls.Add(this.buttonClear);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "CertificateSelectorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Select a Public Key or Certificate";
			this.tabControlMain.ResumeLayout(false);
			this.tabPageUserStore.ResumeLayout(false);
			this.groupBoxUserAccount.ResumeLayout(false);
			this.groupBoxCertificatesI.ResumeLayout(false);
			this.groupBoxSelectStoreI.ResumeLayout(false);
			this.tabPageSystemStore.ResumeLayout(false);
			this.groupBoxCertificates.ResumeLayout(false);
			this.groupBoxSelectStore.ResumeLayout(false);
			this.tabPagePFXStore.ResumeLayout(false);
			this.groupBoxCertificatesP.ResumeLayout(false);
			this.groupBoxOpenCert.ResumeLayout(false);
			this.groupBoxOpenCert.PerformLayout();
			this.tabPagePEM.ResumeLayout(false);
			this.groupBoxPEMStart.ResumeLayout(false);
			this.groupBoxPEMStart.PerformLayout();
			this.groupBoxFile2.ResumeLayout(false);
			this.groupBoxFile2.PerformLayout();
			this.tabPagePublicKey.ResumeLayout(false);
			this.groupBoxPublicKeyData.ResumeLayout(false);
			this.groupBoxPublicKeyData.PerformLayout();
			this.groupBoxPublicKeyStart.ResumeLayout(false);
			this.groupBoxPublicKeyStart.PerformLayout();
			this.tabPageSSH.ResumeLayout(false);
			this.groupBoxSSHData.ResumeLayout(false);
			this.groupBoxSSHData.PerformLayout();
			this.groupBoxSSH.ResumeLayout(false);
			this.groupBoxSSH.PerformLayout();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Clears the selected certificate and the list selections.
		/// </summary>
		/// <param name="source">Not used.</param>
		/// <param name="e">Not used.</param>
		private void buttonClearClick(object source, EventArgs e)
		{
			this.listViewCerts.SelectedItems.Clear();
			this.listViewCertsI.SelectedItems.Clear();
			this.listViewCertsP.SelectedItems.Clear();
			this._selectedData = null;
			this.buttonClear.Enabled = false;
		} // buttonClearClick

		/// <summary>
		/// Updates the buttons and loads the store list for the selected tab.
		/// </summary>
		/// <param name="source">Not used.</param>
		/// <param name="e">Not used.</param>
		private void tabControlMainSelectedIndexChanged(object source, EventArgs e)
		{
			this.buttonOK.Enabled = false;
			this.buttonGetCert.Visible = false;
			if (this.tabControlMain.SelectedTab == this.tabPageSystemStore)
			{
				this.buttonGetCert.Visible = true;
				this.loadStores(1, this.comboBoxFolder);
			} // if
			else if (this.tabControlMain.SelectedTab == this.tabPageUserStore)
			{
				this.showCurrentUser();
			} // else if
		} // tabControlMainSelectedIndexChanged

		void Yj.e(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo)
		{
		}

		void Yj.m(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey)
		{
			if (!this._privateOnly || hasPrivateKey)
			{
				this._certs.Add(new us(this._certMgr.E(), this._certMgr.H(), this._certMgr.f(), certSubject));
			} // if
		}

		void Yj.K(string keyContainer, int keyType, string algorithm, int keyLength)
		{
		}

		void Yj.u(int code, string description)
		{
		}

		void Yj.xg(string certStore)
		{
			this._storeNames.Add(certStore);
		}

		/// <summary>
		/// The selected certificate. Setting it shows the matching tab and selects the certificate there.
		/// </summary>
		protected us SelectedCertificate
		{
			get
			{
				return this._selectedData;
			}
			set
			{
				try
				{
					if (value != null)
					{
						switch (value.Gr())
						{
							case 0:
								this.tabControlMain.SelectedTab = this.tabPageUserStore;
								break;
							case 1:
								this.tabControlMain.SelectedTab = this.tabPageSystemStore;
								break;
							case 2:
								this.tabControlMain.SelectedTab = this.tabPagePFXStore;
								break;
							case 6:
								this.tabControlMain.SelectedTab = this.tabPagePEM;
								break;
							case 8:
							case 9:
								this.tabControlMain.SelectedTab = this.tabPagePublicKey;
								break;
							case 10:
								this.tabControlMain.SelectedTab = this.tabPageSSH;
								break;
						} // switch
					} // if
					else
					{
						this.tabControlMain.SelectedTab = this.tabPageSystemStore;
					} // else
					this.tabControlMainSelectedIndexChanged(null, null);
					if (value != null)
					{
						switch (value.Gr())
						{
							case 0:
								this.selectInList(this.listViewCertsI, value);
								break;
							case 1:
								this.selectInList(this.listViewCerts, value);
								break;
							case 2:
								this.textBoxFile.Text = nu.cP(value.q());
								this.textBoxPassword.Text = value.l();
								this.setStore(2, this.textBoxFile.Text, this.textBoxPassword.Text);
								this.loadCertificates(this.listViewCertsP);
								this.selectInList(this.listViewCertsP, value);
								break;
							case 6:
								this.showPEMKey(value);
								break;
							case 8:
							case 9:
								this.showPublicKey(value);
								break;
							case 10:
								this.showSSHKey(value);
								break;
						} // switch
					} // if
				} // try
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message, "Error Reloading Certificate", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		} // SelectedCertificate

		private void showCurrentUser()
		{
			string domain = Environment.UserDomainName;
			string user = Environment.UserName;
			if (domain.Length > 0)
			{
				this.labelCurrentUser.Text = domain + "\\" + user;
			} // if
			else
			{
				this.labelCurrentUser.Text = user;
			} // else
			this.loadStores(0, this.comboBoxStoreI);
		} // showCurrentUser

		private void loadStores(int storeType, ComboBox comboBox)
		{
			this._storeNames.Clear();
			comboBox.Items.Clear();
			this._certMgr.H(storeType);
			switch (storeType)
			{
				case 0:
					this._certMgr.wU();
					break;
				case 1:
					this._certMgr.wt();
					break;
			} // switch
			foreach (string storeName in this._storeNames)
			{
				comboBox.Items.Add(storeName);
			} // foreach
			if (comboBox.Items.Count > 0)
			{
				comboBox.SelectedIndex = 0;
			} // if
			this._storeNames.Clear();
		} // loadStores

		private void setStore(int storeType, string store, string password)
		{
			this._certMgr.H(storeType);
			this._certMgr.E(password);
			this._certMgr.f(nu.cG(store));
		} // setStore

		private void userStoreChangedEventHandler(object source, EventArgs e)
		{
			this.setStore(0, (string)((ComboBox)source).SelectedItem, "");
			this.loadCertificates(this.listViewCertsI);
		} // userStoreChangedEventHandler

		private void folderSelectedEventHandler(object source, EventArgs e)
		{
			this.setStore(1, (string)((ComboBox)source).SelectedItem, "");
			this.loadCertificates(this.listViewCerts);
		} // folderSelectedEventHandler

		private void loadCertificates(ListView listView)
		{
			listView.Items.Clear();
			listView.Focus();
			this._certs.Clear();
			this._certMgr.wA();
			foreach (us cert in this._certs)
			{
				ListViewItem item = new ListViewItem();
				item.Text = cert.Gb();
				item.SubItems.Add(cert.GW());
				item.SubItems.Add(FormatDate(cert.GA()));
				item.Tag = cert;

				listView.Items.Add(item);
			} // foreach

			this._certs.Clear();

			if (listView.Items.Count > 0)
			{
				this.selectInList(listView, (us)listView.Items[0].Tag);
			} // if
		} // loadCertificates

		private void itemSelectedEventHandler(object source, EventArgs e)
		{
			ListView listView = source as ListView;

			if (listView != null && listView.SelectedItems.Count > 0)
			{
				this._selectedData = (us)listView.SelectedItems[0].Tag;
				this._certMgr.r(this._selectedData);
				this.buttonClear.Enabled = this.buttonOK.Enabled = true;
			} // if
		} // itemSelectedEventHandler

		/// <summary>
		/// Selects a cert in the list
		/// </summary>
		/// <param name="lv"></param>
		/// <param name="cert"></param>
		private void selectInList(ListView lv, us cert)
		{
			lv.SelectedItems.Clear();
			lv.Focus();
			foreach (ListViewItem item in lv.Items)
			{
				us itemCert = (us)item.Tag;
				if (nu.Hg(cert.Gb(), itemCert.Gb()))
				{
					item.Selected = true;
					item.Focused = true;
					this._selectedData = itemCert;
					this.buttonClear.Enabled = this.buttonOK.Enabled = true;
				} // if
			} // foreach
		} // selectInList

		private void btnClickEventHandler(object src, EventArgs args)
		{
			if (src == this.button1)
			{
				this.browseForFile(this.textBoxFile, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12");
			} // if
			else if (src == this.buttonPublicKeyBrowse)
			{
				this.browseForFile(this.tPublicKeyOpen, "Certificate Files (*.cer;*.der)|*.cer;*.der");
			} // else if
			else if (src == this.buttonSSHBrowse)
			{
				this.browseForFile(this.textBoxSSHOpen, "SSH Public Key Files (*)|*");
			} // else if
			else if (this._privateOnly)
			{
				this.browseForFile(this.textBoxPEMOpen, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
			} // else if
			else
			{
				this.browseForFile(this.textBoxPEMOpen, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
			} // else
		} // btnClickEventHandler
		private void browseForFile(TextBox editBox, string filter)
		{
			this.OpenFileDialog.Filter = filter + "|All Files (*.*)|*.*";
			if (this.OpenFileDialog.ShowDialog() == DialogResult.OK)
			{
				editBox.Text = this.OpenFileDialog.FileName;
			} // if
		} // browseForFile

		private void showPEMKey(us cert)
		{
			this.textBoxPEMOpen.Text = nu.cP(cert.q());
			this.textBoxPassword2.Text = cert.l();
			this.textBoxPEM.Text = cert.GE();
			string certData = nu.cP(cert.GC());
			if (certData.Length > 0)
			{
				this.textBoxPEM.Text = this.textBoxPEM.Text + "\r\n" + certData;
			} // if
			this._selectedData = cert;
			this.buttonClear.Enabled = this.buttonOK.Enabled = true;
		} // showPEMKey

		private void PublicKeyDataTextChanged(object src, EventArgs args)
		{
			if (this.textBoxPublicKeyData.Modified)
			{
				try
				{
					string data = this.textBoxPublicKeyData.Text;
					if (data.Length == 0)
					{
						this.showPublicKey(null);
					} // if
					else
					{
						this.showPublicKey(new us(nu.cG(data)));
					} // else
				} // try
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			} // if
		} // PublicKeyDataTextChanged

		private void showPublicKey(us cert)
		{
			if (cert != null)
			{
				if (cert.Gr() == 8)
				{
					this.tPublicKeyOpen.Text = nu.cP(cert.q());
					this.textBoxPublicKeyData.Text = nu.cP(cert.GC());
				} // if
				else
				{
					this.tPublicKeyOpen.Text = "";
					this.textBoxPublicKeyData.Text = nu.cP(cert.q());
				} // else
				this.buttonClear.Enabled = this.buttonOK.Enabled = true;
			} // if
			else
			{
				this.buttonClear.Enabled = this.buttonOK.Enabled = false;
			} // else
			this.textBoxPublicKeyData.Modified = false;
			this._selectedData = cert;
		} // showPublicKey

		private void SSHDataTextChanged(object src, EventArgs args)
		{
			if (this.textBoxSSHData.Modified)
			{
				try
				{
					string data = this.textBoxSSHData.Text;
					if (data.Length == 0)
					{
						this.showSSHKey(null);
					} // if
					else
					{
						this.showSSHKey(new us(10, nu.cG(data), "", "*"));
					} // else
				} // try
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			} // if
		} // SSHDataTextChanged

		private void showSSHKey(us cert)
		{
			if (cert != null)
			{
				this.textBoxSSHData.Text = nu.cP(cert.GC());
				this.buttonClear.Enabled = this.buttonOK.Enabled = true;
			} // if
			else
			{
				this.buttonClear.Enabled = this.buttonOK.Enabled = false;
			} // else
			this.textBoxSSHData.Modified = false;
			this._selectedData = cert;
		} // showSSHKey

		// open cert button
		private void openCertClickEventHandler(object src, EventArgs args)
		{
			try
			{
				if (src == this.buttonOpen)
				{
					this.setStore(2, this.textBoxFile.Text, this.textBoxPassword.Text);
					this.loadCertificates(this.listViewCertsP);
				} // if
				else if (src == this.buttonPEMOpen)
				{
					this.showPEMKey(new us(6, this.textBoxPEMOpen.Text, this.textBoxPassword2.Text, "*"));
				} // else if
				else if (src == this.buttonPublicKeyOpen)
				{
					this.showPublicKey(new us(this.tPublicKeyOpen.Text));
				} // else if
				else if (src == this.buttonSSHOpen)
				{
					this.showSSHKey(new us(10, this.textBoxSSHOpen.Text, "", "*"));
				} // else if
			} // try
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error Opening File", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		} // openCertClickEventHandler

		private void buttonChangeUserClick(object src, EventArgs args)
		{
			try
			{
				Ine userAccountForm = new Ine();
				if (userAccountForm.ShowDialog(this) == DialogResult.OK)
				{
					this._inv.r(userAccountForm.x, userAccountForm.j);
					this.showCurrentUser();
				} // if
			} // try
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Failed User Change", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		} // buttonChangeUserClick
		private void buttonGetCertClick(object src, EventArgs args)
		{
			int ver = Environment.OSVersion.Version.Major;
			if (ver <= 5)
			{
				MessageBox.Show("Unable to create a certificate in this version of Windows.  Please use the Windows Certificate Creation Tool (makecert.exe) \r\nto create a certificate with the Enhanced Key Usage OID '1.3.6.1.5.5.7.3.1'.");
			} // if
			else
			{
				eP cr = new eP(null, new object());
				cr.kk("UsePlatformSecurityAPI=false");
				cr.r(new us());
				cr.w().T("1.3.6.1.5.5.7.3.1");
				cr.H(1);
				cr.f(nu.cN(this._privateOnly ? (string)this.comboBoxFolder.SelectedItem : (string)this.comboBoxStoreI.SelectedItem));
				cr.Mw(1825);
				cr.Mj("sha256");
				byte[] serialBytes = new byte[4];
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				{
					rng.GetBytes(serialBytes);
				} // using
				cr.V("CN=MelmeTroServer", BitConverter.ToInt32(serialBytes, 0) & int.MaxValue);
				cr.kk("UsePlatformSecurityAPI=true");
				this.loadCertificates(this.listViewCerts); // refresh the list so the new certificate can be selected
				if (this.listViewCerts.Items.Count > 0)
				{
					this.selectInList(this.listViewCerts, cr.w());
				} // if
			} // else
		} // buttonGetCertClick
	} // class Ind
}
