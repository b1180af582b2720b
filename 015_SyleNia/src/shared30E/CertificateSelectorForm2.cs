using System;
using System.Collections;
using System.Collections.Generic;

namespace shared30E {
	internal class CertificateSelectorForm2 : System.Windows.Forms.Form, ICertificateEvents {
		public const int ModePrivateKey = 1;
		public const int ModePublicKey = 2;
		public const int ModeSshKey = 3;

		private bool privateKeyMode;

		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.Button createButton;
		private System.Windows.Forms.TabPage systemStoreTab;
		private System.Windows.Forms.TabPage pemTab;
		private System.Windows.Forms.TabPage sshKeyTab;
		private System.Windows.Forms.GroupBox systemCertificatesGroup;
		private System.Windows.Forms.ComboBox systemStoreCombo;
		private System.Windows.Forms.ColumnHeader systemIssuedByColumn;
		private System.Windows.Forms.ColumnHeader systemExpirationColumn;
		private System.Windows.Forms.GroupBox userCertificatesGroup;
		private System.Windows.Forms.ListView userCertificateList;
		private System.Windows.Forms.ColumnHeader userIssuedToColumn;
		private System.Windows.Forms.ColumnHeader userExpirationColumn;
		private System.Windows.Forms.GroupBox userStoreGroup;
		private System.Windows.Forms.GroupBox userAccountGroup;
		private System.Windows.Forms.GroupBox pfxCertificatesGroup;
		private System.Windows.Forms.ColumnHeader pfxExpirationColumn;
		private System.Windows.Forms.Button pfxBrowseButton;
		private System.Windows.Forms.TextBox pemKeyText;
		private System.Windows.Forms.Button pfxOpenButton;
		private System.Windows.Forms.TextBox publicKeyText;
		private System.Windows.Forms.TextBox pfxPasswordText;
		private System.Windows.Forms.Label pfxFileLabel;
		private System.Windows.Forms.Label pemPasswordLabel;
		private System.Windows.Forms.TextBox pemPasswordText;
		private System.Windows.Forms.Button pemOpenButton;
		private System.Windows.Forms.TextBox sshKeyText;
		private System.Windows.Forms.GroupBox sshKeyGroup;
		private System.Windows.Forms.Button sshOpenButton;
		private System.Windows.Forms.Button sshBrowseButton;
		
		private static string FormatExpiration(string value) {
			System.DateTime date = System.DateTime.ParseExact(value, DateFormat, DateFormatProvider);
			return (string) DateConverter.o(ref date, 195, 141);
		}
		
		private Bv.FormState state = new Bv.FormState();
		
		public CertificateSelectorForm2() : this(1) {
		}
		
		/// <summary>
		/// Passing true maps to mode 3, which removes the PEM, PFX and User Store tabs, so only the
		/// System Store tab is left.
		/// </summary>
		public CertificateSelectorForm2(bool systemStoreOnly) : this(systemStoreOnly ? 3 : 1) {
		}
		
		public CertificateSelectorForm2(int mode) {
			state.I = null;
			state.E = null;
			state.N = null;
			state.k = new System.Collections.ArrayList();
			state.u = new System.Collections.ArrayList();
			
			// privateKeyMode is true for every mode except ModePrivateKey (1), so the
			// parameterless constructor (mode 1) leaves all tabs in place, and modes 2 and 3 take
			// the private-key path.
			privateKeyMode = mode != ModePrivateKey;
			
			this.InitializeComponent();
			
			state.E = new CertificateGenerator(this, this);
			state.N = new Impersonator();
			
			if (privateKeyMode) {
				this.Name = "PrivateKeySelectorForm";
				this.Text = "Select a Private Key";
				state.f.Controls.Remove(state.W);
				state.f.Controls.Remove(sshKeyTab);
				if (mode == ModeSshKey) {
					state.f.Controls.Remove(pemTab);
					state.f.Controls.Remove(state.c);
					state.f.Controls.Remove(state.j);
				}
				state.f.SelectedTab = systemStoreTab;
			} else {
				state.f.SelectedTab = state.j;
			}
			
			// The handler runs once by hand because setting SelectedTab in the constructor may not
			// raise SelectedIndexChanged; without this call the store combo would stay empty and
			// the Create button would stay disabled.
			OnTabChanged(null, null);
		}
		
		private void InitializeComponent() {
			cancelButton = new System.Windows.Forms.Button();
			okButton = new System.Windows.Forms.Button();
			clearButton = new System.Windows.Forms.Button();
			createButton = new System.Windows.Forms.Button();
			state.z = new System.Windows.Forms.OpenFileDialog();
			state.f = new System.Windows.Forms.TabControl();
			state.j = new System.Windows.Forms.TabPage();
			userAccountGroup = new System.Windows.Forms.GroupBox();
			state.EI = new System.Windows.Forms.Label();
			state.EE = new System.Windows.Forms.Button();
			userCertificatesGroup = new System.Windows.Forms.GroupBox();
			userCertificateList = new System.Windows.Forms.ListView();
			userIssuedToColumn = new System.Windows.Forms.ColumnHeader();
			state.O = new System.Windows.Forms.ColumnHeader();
			userExpirationColumn = new System.Windows.Forms.ColumnHeader();
			userStoreGroup = new System.Windows.Forms.GroupBox();
			state.A = new System.Windows.Forms.ComboBox();
			systemStoreTab = new System.Windows.Forms.TabPage();
			systemCertificatesGroup = new System.Windows.Forms.GroupBox();
			state.L = new System.Windows.Forms.ListView();
			state.Y = new System.Windows.Forms.ColumnHeader();
			systemIssuedByColumn = new System.Windows.Forms.ColumnHeader();
			systemExpirationColumn = new System.Windows.Forms.ColumnHeader();
			state.h = new System.Windows.Forms.GroupBox();
			systemStoreCombo = new System.Windows.Forms.ComboBox();
			state.c = new System.Windows.Forms.TabPage();
			pfxCertificatesGroup = new System.Windows.Forms.GroupBox();
			state.b = new System.Windows.Forms.ListView();
			state.Q = new System.Windows.Forms.ColumnHeader();
			state.V = new System.Windows.Forms.ColumnHeader();
			pfxExpirationColumn = new System.Windows.Forms.ColumnHeader();
			state.t = new System.Windows.Forms.GroupBox();
			state.EN = new System.Windows.Forms.Label();
			state.R = new System.Windows.Forms.TextBox();
			pfxPasswordText = new System.Windows.Forms.TextBox();
			pfxBrowseButton = new System.Windows.Forms.Button();
			pfxFileLabel = new System.Windows.Forms.Label();
			pfxOpenButton = new System.Windows.Forms.Button();
			pemTab = new System.Windows.Forms.TabPage();
			state.Ek = new System.Windows.Forms.GroupBox();
			pemPasswordLabel = new System.Windows.Forms.Label();
			pemPasswordText = new System.Windows.Forms.TextBox();
			state.Eu = new System.Windows.Forms.Label();
			pemOpenButton = new System.Windows.Forms.Button();
			state.Ef = new System.Windows.Forms.TextBox();
			state.Ej = new System.Windows.Forms.Button();
			state.M = new System.Windows.Forms.GroupBox();
			pemKeyText = new System.Windows.Forms.TextBox();
			state.W = new System.Windows.Forms.TabPage();
			state.g = new System.Windows.Forms.GroupBox();
			publicKeyText = new System.Windows.Forms.TextBox();
			state.d = new System.Windows.Forms.GroupBox();
			state.S = new System.Windows.Forms.Button();
			state.x = new System.Windows.Forms.TextBox();
			state.p = new System.Windows.Forms.Button();
			sshKeyTab = new System.Windows.Forms.TabPage();
			state.Ec = new System.Windows.Forms.GroupBox();
			sshKeyText = new System.Windows.Forms.TextBox();
			sshKeyGroup = new System.Windows.Forms.GroupBox();
			sshOpenButton = new System.Windows.Forms.Button();
			state.EW = new System.Windows.Forms.TextBox();
			sshBrowseButton = new System.Windows.Forms.Button();
			state.f.SuspendLayout();
			state.j.SuspendLayout();
			userAccountGroup.SuspendLayout();
			userCertificatesGroup.SuspendLayout();
			userStoreGroup.SuspendLayout();
			systemStoreTab.SuspendLayout();
			systemCertificatesGroup.SuspendLayout();
			state.h.SuspendLayout();
			state.c.SuspendLayout();
			pfxCertificatesGroup.SuspendLayout();
			state.t.SuspendLayout();
			pemTab.SuspendLayout();
			state.Ek.SuspendLayout();
			state.M.SuspendLayout();
			state.W.SuspendLayout();
			state.g.SuspendLayout();
			state.d.SuspendLayout();
			sshKeyTab.SuspendLayout();
			state.Ec.SuspendLayout();
			SuspendLayout();
			
			cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(525, 334);
			cancelButton.Name = "J";
			cancelButton.Size = new System.Drawing.Size(75, 23);
			cancelButton.TabIndex = 6;
			cancelButton.Text = "Cancel";
			
			okButton.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			okButton.Enabled = false;
			okButton.Location = new System.Drawing.Point(444, 334);
			okButton.Name = "a";
			okButton.Size = new System.Drawing.Size(75, 23);
			okButton.TabIndex = 5;
			okButton.Text = "OK";
			
			clearButton.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			clearButton.Enabled = false;
			clearButton.Location = new System.Drawing.Point(12, 334);
			clearButton.Name = "u";
			clearButton.Size = new System.Drawing.Size(75, 23);
			clearButton.TabIndex = 6;
			clearButton.Text = "Clear";
			clearButton.Click += new System.EventHandler(OnClear);
			
			createButton.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			createButton.Location = new System.Drawing.Point(93, 334);
			createButton.Name = "e";
			createButton.Size = new System.Drawing.Size(125, 23);
			createButton.TabIndex = 6;
			createButton.Text = "Create New Certificate";
			createButton.Click += new System.EventHandler(OnCreateCertificate);
			
			state.f.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.f.Controls.Add(systemStoreTab);
			state.f.Controls.Add(state.j);
			state.f.Controls.Add(state.c);
			state.f.Controls.Add(pemTab);
			state.f.Controls.Add(state.W);
			state.f.Controls.Add(sshKeyTab);
			state.f.Location = new System.Drawing.Point(12, 12);
			state.f.Name = "b";
			state.f.SelectedIndex = 0;
			state.f.Size = new System.Drawing.Size(588, 316);
			state.f.TabIndex = 7;
			state.f.SelectedIndexChanged += new System.EventHandler(OnTabChanged);
			
			systemStoreTab.Controls.Add(systemCertificatesGroup);
			systemStoreTab.Controls.Add(state.h);
			systemStoreTab.Location = new System.Drawing.Point(4, 22);
			systemStoreTab.Name = "R";
			systemStoreTab.Size = new System.Drawing.Size(580, 290);
			systemStoreTab.TabIndex = 0;
			systemStoreTab.Text = "System Store";
			
			systemCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			systemCertificatesGroup.Controls.Add(state.L);
			systemCertificatesGroup.Location = new System.Drawing.Point(3, 55);
			systemCertificatesGroup.Name = "W";
			systemCertificatesGroup.Size = new System.Drawing.Size(574, 232);
			systemCertificatesGroup.TabIndex = 1;
			systemCertificatesGroup.TabStop = false;
			systemCertificatesGroup.Text = "Certificates";
			
			state.L.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.L.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {state.Y, systemIssuedByColumn, systemExpirationColumn});
			state.L.FullRowSelect = true;
			state.L.HideSelection = false;
			state.L.Location = new System.Drawing.Point(6, 19);
			state.L.Name = "Z";
			state.L.Size = new System.Drawing.Size(562, 207);
			state.L.TabIndex = 0;
			state.L.UseCompatibleStateImageBehavior = false;
			state.L.View = System.Windows.Forms.View.Details;
			state.L.Click += new System.EventHandler(OnCertificateClicked);
			
			state.Y.Text = "Issued To";
			state.Y.Width = 204;
			
			systemIssuedByColumn.Text = "Issued By";
			systemIssuedByColumn.Width = 204;
			
			systemExpirationColumn.Text = "Expiration Date";
			systemExpirationColumn.Width = 150;
			
			state.h.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.h.Controls.Add(systemStoreCombo);
			state.h.Location = new System.Drawing.Point(3, 3);
			state.h.Name = "x";
			state.h.Size = new System.Drawing.Size(574, 46);
			state.h.TabIndex = 0;
			state.h.TabStop = false;
			state.h.Text = "Store";
			
			systemStoreCombo.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			systemStoreCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			systemStoreCombo.Location = new System.Drawing.Point(6, 19);
			systemStoreCombo.Name = "D";
			systemStoreCombo.Size = new System.Drawing.Size(562, 21);
			systemStoreCombo.TabIndex = 0;
			systemStoreCombo.SelectedIndexChanged += new System.EventHandler(OnSystemStoreChanged);
			
			state.j.Controls.Add(userAccountGroup);
			state.j.Controls.Add(userCertificatesGroup);
			state.j.Controls.Add(userStoreGroup);
			state.j.Location = new System.Drawing.Point(4, 22);
			state.j.Name = "O";
			state.j.Size = new System.Drawing.Size(580, 290);
			state.j.TabIndex = 1;
			state.j.Text = "User Store";
			
			userAccountGroup.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			userAccountGroup.Controls.Add(state.EI);
			userAccountGroup.Controls.Add(state.EE);
			userAccountGroup.Location = new System.Drawing.Point(329, 3);
			userAccountGroup.Name = "pS";
			userAccountGroup.Size = new System.Drawing.Size(248, 46);
			userAccountGroup.TabIndex = 1;
			userAccountGroup.TabStop = false;
			userAccountGroup.Text = "User Account";
			
			state.EI.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.EI.Location = new System.Drawing.Point(6, 22);
			state.EI.Name = "kh";
			state.EI.Size = new System.Drawing.Size(155, 18);
			state.EI.TabIndex = 0;
			state.EI.Text = "Current User";
			
			state.EE.Location = new System.Drawing.Point(167, 17);
			state.EE.Name = "kf";
			state.EE.Size = new System.Drawing.Size(75, 23);
			state.EE.TabIndex = 1;
			state.EE.Text = "Change...";
			state.EE.Click += new System.EventHandler(OnChangeUser);
			
			userCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			userCertificatesGroup.Controls.Add(userCertificateList);
			userCertificatesGroup.Location = new System.Drawing.Point(3, 55);
			userCertificatesGroup.Name = "ph";
			userCertificatesGroup.Size = new System.Drawing.Size(574, 232);
			userCertificatesGroup.TabIndex = 2;
			userCertificatesGroup.TabStop = false;
			userCertificatesGroup.Text = "Certificates";
			
			userCertificateList.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			userCertificateList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {userIssuedToColumn, state.O, userExpirationColumn});
			userCertificateList.FullRowSelect = true;
			userCertificateList.HideSelection = false;
			userCertificateList.Location = new System.Drawing.Point(6, 19);
			userCertificateList.Name = "pf";
			userCertificateList.Size = new System.Drawing.Size(562, 207);
			userCertificateList.TabIndex = 0;
			userCertificateList.UseCompatibleStateImageBehavior = false;
			userCertificateList.View = System.Windows.Forms.View.Details;
			userCertificateList.Click += new System.EventHandler(OnCertificateClicked);
			
			userIssuedToColumn.Text = "Issued To";
			userIssuedToColumn.Width = 204;
			
			state.O.Text = "Issued By";
			state.O.Width = 204;
			
			userExpirationColumn.Text = "Expiration Date";
			userExpirationColumn.Width = 150;
			
			userStoreGroup.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			userStoreGroup.Controls.Add(state.A);
			userStoreGroup.Location = new System.Drawing.Point(3, 3);
			userStoreGroup.Name = "pV";
			userStoreGroup.Size = new System.Drawing.Size(320, 46);
			userStoreGroup.TabIndex = 0;
			userStoreGroup.TabStop = false;
			userStoreGroup.Text = "Store";
			
			state.A.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.A.Location = new System.Drawing.Point(6, 19);
			state.A.Name = "pt";
			state.A.Size = new System.Drawing.Size(308, 21);
			state.A.TabIndex = 0;
			state.A.SelectedIndexChanged += new System.EventHandler(this.OnUserStoreChanged);
			
			state.c.Controls.Add(pfxCertificatesGroup);
			state.c.Controls.Add(state.t);
			state.c.Location = new System.Drawing.Point(4, 22);
			state.c.Name = "m";
			state.c.Size = new System.Drawing.Size(580, 290);
			state.c.TabIndex = 2;
			state.c.Text = "PFX Store";
			
			pfxCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			pfxCertificatesGroup.Controls.Add(state.b);
			pfxCertificatesGroup.Location = new System.Drawing.Point(3, 83);
			pfxCertificatesGroup.Name = "pJ";
			pfxCertificatesGroup.Size = new System.Drawing.Size(574, 204);
			pfxCertificatesGroup.TabIndex = 1;
			pfxCertificatesGroup.TabStop = false;
			pfxCertificatesGroup.Text = "Certificates";
			
			state.b.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.b.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {state.Q, state.V, pfxExpirationColumn});
			state.b.FullRowSelect = true;
			state.b.HideSelection = false;
			state.b.Location = new System.Drawing.Point(6, 19);
			state.b.Name = "pa";
			state.b.Size = new System.Drawing.Size(562, 179);
			state.b.TabIndex = 0;
			state.b.UseCompatibleStateImageBehavior = false;
			state.b.View = System.Windows.Forms.View.Details;
			state.b.Click += new System.EventHandler(OnCertificateClicked);
			
			state.Q.Text = "Issued To";
			state.Q.Width = 204;
			
			state.V.Text = "Issued By";
			state.V.Width = 204;
			
			pfxExpirationColumn.Text = "Expiration Date";
			pfxExpirationColumn.Width = 150;
			
			state.t.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.t.Controls.Add(state.EN);
			state.t.Controls.Add(state.R);
			state.t.Controls.Add(pfxPasswordText);
			state.t.Controls.Add(pfxBrowseButton);
			state.t.Controls.Add(pfxFileLabel);
			state.t.Controls.Add(pfxOpenButton);
			state.t.Location = new System.Drawing.Point(3, 3);
			state.t.Name = "pR";
			state.t.Size = new System.Drawing.Size(574, 74);
			state.t.TabIndex = 0;
			state.t.TabStop = false;
			state.t.Text = "PFX File";
			
			state.EN.Location = new System.Drawing.Point(6, 50);
			state.EN.Name = "kc";
			state.EN.Size = new System.Drawing.Size(120, 13);
			state.EN.TabIndex = 3;
			state.EN.Text = "Password (Optional):";
			
			state.R.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.R.Location = new System.Drawing.Point(132, 18);
			state.R.Name = "pn";
			state.R.Size = new System.Drawing.Size(355, 20);
			state.R.TabIndex = 1;
			
			pfxPasswordText.Location = new System.Drawing.Point(132, 47);
			pfxPasswordText.Name = "kY";
			pfxPasswordText.PasswordChar = '*';
			pfxPasswordText.Size = new System.Drawing.Size(200, 20);
			pfxPasswordText.TabIndex = 4;
			
			pfxBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			pfxBrowseButton.Location = new System.Drawing.Point(493, 16);
			pfxBrowseButton.Name = "pO";
			pfxBrowseButton.Size = new System.Drawing.Size(75, 23);
			pfxBrowseButton.TabIndex = 2;
			pfxBrowseButton.Text = "Browse...";
			pfxBrowseButton.Click += new System.EventHandler(this.OnBrowse);
			
			pfxFileLabel.Location = new System.Drawing.Point(6, 21);
			pfxFileLabel.Name = "kg";
			pfxFileLabel.Size = new System.Drawing.Size(120, 13);
			pfxFileLabel.TabIndex = 0;
			pfxFileLabel.Text = "PFX File Location:";
			
			pfxOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			pfxOpenButton.Location = new System.Drawing.Point(493, 45);
			pfxOpenButton.Name = "pq";
			pfxOpenButton.Size = new System.Drawing.Size(75, 23);
			pfxOpenButton.TabIndex = 5;
			pfxOpenButton.Text = "Open";
			pfxOpenButton.Click += new System.EventHandler(OnOpen);
			
			pemTab.Controls.Add(state.Ek);
			pemTab.Controls.Add(state.M);
			pemTab.Location = new System.Drawing.Point(4, 22);
			pemTab.Name = "l";
			pemTab.Size = new System.Drawing.Size(580, 290);
			pemTab.TabIndex = 3;
			pemTab.Text = "PEM";
			
			state.Ek.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.Ek.Controls.Add(pemPasswordLabel);
			state.Ek.Controls.Add(pemPasswordText);
			state.Ek.Controls.Add(state.Eu);
			state.Ek.Controls.Add(pemOpenButton);
			state.Ek.Controls.Add(state.Ef);
			state.Ek.Controls.Add(state.Ej);
			state.Ek.Location = new System.Drawing.Point(3, 3);
			state.Ek.Name = "kV";
			state.Ek.Size = new System.Drawing.Size(574, 74);
			state.Ek.TabIndex = 0;
			state.Ek.TabStop = false;
			state.Ek.Text = "PEM File";
			
			pemPasswordLabel.Location = new System.Drawing.Point(6, 50);
			pemPasswordLabel.Name = "kt";
			pemPasswordLabel.Size = new System.Drawing.Size(120, 13);
			pemPasswordLabel.TabIndex = 3;
			pemPasswordLabel.Text = "Password (Optional):";
			
			pemPasswordText.Location = new System.Drawing.Point(132, 47);
			pemPasswordText.Name = "kS";
			pemPasswordText.PasswordChar = '*';
			pemPasswordText.Size = new System.Drawing.Size(200, 20);
			pemPasswordText.TabIndex = 4;
			
			state.Eu.Location = new System.Drawing.Point(6, 21);
			state.Eu.Name = "kJ";
			state.Eu.Size = new System.Drawing.Size(120, 13);
			state.Eu.TabIndex = 0;
			state.Eu.Text = "PEM File Location:";
			
			pemOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			pemOpenButton.Location = new System.Drawing.Point(493, 45);
			pemOpenButton.Name = "bPEMOpen";
			pemOpenButton.Size = new System.Drawing.Size(75, 23);
			pemOpenButton.TabIndex = 5;
			pemOpenButton.Text = "Open";
			pemOpenButton.Click += new System.EventHandler(OnOpen);
			
			state.Ef.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.Ef.Location = new System.Drawing.Point(132, 18);
			state.Ef.Name = "ku";
			state.Ef.Size = new System.Drawing.Size(355, 20);
			state.Ef.TabIndex = 1;
			
			state.Ej.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			state.Ej.Location = new System.Drawing.Point(493, 16);
			state.Ej.Name = "bPEMBrowse";
			state.Ej.Size = new System.Drawing.Size(75, 23);
			state.Ej.TabIndex = 2;
			state.Ej.Text = "Browse...";
			state.Ej.Click += new System.EventHandler(this.OnBrowse);
			
			state.M.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.M.Controls.Add(pemKeyText);
			state.M.Location = new System.Drawing.Point(3, 83);
			state.M.Name = "pm";
			state.M.Size = new System.Drawing.Size(574, 204);
			state.M.TabIndex = 1;
			state.M.TabStop = false;
			state.M.Text = "PEM-Encoded Key";
			
			pemKeyText.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			pemKeyText.Font = new System.Drawing.Font("Courier New", 8.25F);
			pemKeyText.Location = new System.Drawing.Point(6, 19);
			pemKeyText.Multiline = true;
			pemKeyText.Name = "pl";
			pemKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			pemKeyText.Size = new System.Drawing.Size(562, 179);
			pemKeyText.TabIndex = 0;
			
			state.W.Controls.Add(state.g);
			state.W.Controls.Add(state.d);
			state.W.Location = new System.Drawing.Point(4, 22);
			state.W.Name = "n";
			state.W.Size = new System.Drawing.Size(580, 290);
			state.W.TabIndex = 4;
			state.W.Text = "Public Key / Certificate";
			
			state.g.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.g.Controls.Add(publicKeyText);
			state.g.Location = new System.Drawing.Point(3, 55);
			state.g.Name = "px";
			state.g.Size = new System.Drawing.Size(574, 232);
			state.g.TabIndex = 1;
			state.g.TabStop = false;
			state.g.Text = "Public Key Data";
			
			publicKeyText.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			publicKeyText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			publicKeyText.Location = new System.Drawing.Point(6, 19);
			publicKeyText.Multiline = true;
			publicKeyText.Name = "pW";
			publicKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			publicKeyText.Size = new System.Drawing.Size(562, 207);
			publicKeyText.TabIndex = 0;
			publicKeyText.ModifiedChanged += new System.EventHandler(OnPublicKeyModified);
			
			state.d.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.d.Controls.Add(state.S);
			state.d.Controls.Add(state.x);
			state.d.Controls.Add(state.p);
			state.d.Location = new System.Drawing.Point(3, 3);
			state.d.Name = "pD";
			state.d.Size = new System.Drawing.Size(574, 46);
			state.d.TabIndex = 0;
			state.d.TabStop = false;
			state.d.Text = "Public Key";
			
			state.S.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			state.S.Location = new System.Drawing.Point(493, 17);
			state.S.Name = "pZ";
			state.S.Size = new System.Drawing.Size(75, 23);
			state.S.TabIndex = 2;
			state.S.Text = "Open";
			state.S.Click += new System.EventHandler(OnOpen);
			
			state.x.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.x.Location = new System.Drawing.Point(6, 19);
			state.x.Name = "kp";
			state.x.Size = new System.Drawing.Size(400, 20);
			state.x.TabIndex = 0;
			
			state.p.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			state.p.Location = new System.Drawing.Point(412, 17);
			state.p.Name = "kI";
			state.p.Size = new System.Drawing.Size(75, 23);
			state.p.TabIndex = 1;
			state.p.Text = "Browse...";
			state.p.Click += new System.EventHandler(this.OnBrowse);
			
			sshKeyTab.Controls.Add(sshKeyGroup);
			sshKeyTab.Controls.Add(state.Ec);
			sshKeyTab.Location = new System.Drawing.Point(4, 22);
			sshKeyTab.Name = "q";
			sshKeyTab.Size = new System.Drawing.Size(580, 290);
			sshKeyTab.TabIndex = 5;
			sshKeyTab.Text = "SSH Public Key";
			
			state.Ec.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.Ec.Controls.Add(sshKeyText);
			state.Ec.Location = new System.Drawing.Point(3, 55);
			state.Ec.Name = "kb";
			state.Ec.Size = new System.Drawing.Size(574, 232);
			state.Ec.TabIndex = 1;
			state.Ec.TabStop = false;
			state.Ec.Text = "SSH Public Key Data";
			
			sshKeyText.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)  | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			sshKeyText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			sshKeyText.Location = new System.Drawing.Point(6, 19);
			sshKeyText.Multiline = true;
			sshKeyText.Name = "kR";
			sshKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			sshKeyText.Size = new System.Drawing.Size(562, 207);
			sshKeyText.TabIndex = 0;
			sshKeyText.ModifiedChanged += new System.EventHandler(OnSshKeyModified);
			
			sshKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			sshKeyGroup.Controls.Add(sshOpenButton);
			sshKeyGroup.Controls.Add(state.EW);
			sshKeyGroup.Controls.Add(sshBrowseButton);
			sshKeyGroup.Location = new System.Drawing.Point(3, 3);
			sshKeyGroup.Name = "kO";
			sshKeyGroup.Size = new System.Drawing.Size(574, 46);
			sshKeyGroup.TabIndex = 0;
			sshKeyGroup.TabStop = false;
			sshKeyGroup.Text = "SSH Public Key";
			
			sshOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			sshOpenButton.Location = new System.Drawing.Point(493, 17);
			sshOpenButton.Name = "km";
			sshOpenButton.Size = new System.Drawing.Size(75, 23);
			sshOpenButton.TabIndex = 2;
			sshOpenButton.Text = "Open";
			sshOpenButton.Click += new System.EventHandler(OnOpen);
			
			state.EW.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)  | System.Windows.Forms.AnchorStyles.Right)));
			state.EW.Location = new System.Drawing.Point(6, 19);
			state.EW.Name = "kn";
			state.EW.Size = new System.Drawing.Size(400, 20);
			state.EW.TabIndex = 0;
			
			sshBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			sshBrowseButton.Location = new System.Drawing.Point(412, 17);
			sshBrowseButton.Name = "kl";
			sshBrowseButton.Size = new System.Drawing.Size(75, 23);
			sshBrowseButton.TabIndex = 1;
			sshBrowseButton.Text = "Browse...";
			sshBrowseButton.Click += new System.EventHandler(this.OnBrowse);
			
			this.AcceptButton = okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = cancelButton;
			this.ClientSize = new System.Drawing.Size(612, 369);
			this.Controls.Add(state.f);
			this.Controls.Add(okButton);
			this.Controls.Add(createButton);
			this.Controls.Add(clearButton);
			this.Controls.Add(cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "CertificateSelectorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Select a Public Key or Certificate";
			state.f.ResumeLayout(false);
			state.j.ResumeLayout(false);
			userAccountGroup.ResumeLayout(false);
			userCertificatesGroup.ResumeLayout(false);
			userStoreGroup.ResumeLayout(false);
			systemStoreTab.ResumeLayout(false);
			systemCertificatesGroup.ResumeLayout(false);
			state.h.ResumeLayout(false);
			state.c.ResumeLayout(false);
			pfxCertificatesGroup.ResumeLayout(false);
			state.t.ResumeLayout(false);
			state.t.PerformLayout();
			pemTab.ResumeLayout(false);
			state.Ek.ResumeLayout(false);
			state.Ek.PerformLayout();
			state.M.ResumeLayout(false);
			state.M.PerformLayout();
			state.W.ResumeLayout(false);
			state.g.ResumeLayout(false);
			state.g.PerformLayout();
			state.d.ResumeLayout(false);
			state.d.PerformLayout();
			sshKeyTab.ResumeLayout(false);
			state.Ec.ResumeLayout(false);
			state.Ec.PerformLayout();
			sshKeyGroup.ResumeLayout(false);
			sshKeyGroup.PerformLayout();
			ResumeLayout(false);
		}
		
		private void OnClear(System.Object sender, System.EventArgs e) {
			state.L.SelectedItems.Clear();
			userCertificateList.SelectedItems.Clear();
			state.b.SelectedItems.Clear();
			
			state.I = null;
			clearButton.Enabled = false;
		}
		
		private void OnTabChanged(System.Object sender, System.EventArgs e) {
			okButton.Enabled = false;
			createButton.Enabled = false;
			
			if (state.f.SelectedTab == systemStoreTab) {
				createButton.Enabled = true;
				LoadStoreNames(1, systemStoreCombo);
			} else if (state.f.SelectedTab == state.j) {
				ShowCurrentUser();
			}
		}
		
		void ICertificateEvents.ReceiveBlock(byte[] data, string text, string detail, string extra, int first, int second) {
		}
		
		void ICertificateEvents.ReceiveCertificate(byte[] data, string text, string detail, string extra, bool hasPrivateKey) {
			// In private-key mode, certificates without a private key are dropped here, so they
			// never reach any list.
			if (privateKeyMode && (!hasPrivateKey)) {
				return;
			}
			
			// The entry is built from the generator's current values rather than from the callback
			// arguments, so this must run inside the callback, before the generator moves on to
			// the next certificate.
			state.k.Add(new CertificateEntry(state.E.s(), state.E.p(), state.E.Q(), text));
		}
		
		void ICertificateEvents.ReceiveStatus(string text, int code, string detail, int value) {
		}
		
		void ICertificateEvents.ReceiveError(int code, string message) {
		}
		
		void ICertificateEvents.ReceiveMessage(string message) {
			// Messages are collected in state.u; LoadStoreNames reads them as store names right
			// after the enumeration call returns.
			state.u.Add(message);
		}
		
		protected CertificateEntry Selection {
			get {
				return state.I as CertificateEntry;
			}
			
			set {
				// Switching tabs comes first, because OnTabChanged disables OK and reloads the
				// store combo; the matching item is selected only after that reload. Any failure
				// is shown in a message box instead of being thrown.
				try {
					if (value != null) {
						switch (value.of()) {
						case 0:
						state.f.SelectedTab = state.j;
						break;
						case 1:
						state.f.SelectedTab = systemStoreTab;
						break;
						case 2:
						state.f.SelectedTab = state.c;
						break;
						case 6:
						state.f.SelectedTab = pemTab;
						break;
						case 8:
						case 9:
						state.f.SelectedTab = state.W;
						break;
						case 10:
						state.f.SelectedTab = sshKeyTab;
						break;
						}
					}
					else {
						state.f.SelectedTab = systemStoreTab;
					}
					
					OnTabChanged(null, null);
					
					if (value != null) {
						switch (value.of()) {
						case 0:
						SelectCertificate(userCertificateList, value);
						break;
						
						case 1:
						SelectCertificate(state.L, value);
						break;
						
						case 2:
						state.R.Text = CertificateStringConverter.Sy(value.oj());
						pfxPasswordText.Text = value.oE();
						OpenStore(2, state.R.Text, pfxPasswordText.Text);
						LoadCertificates(state.b);
						SelectCertificate(state.b, value);
						break;
						
						case 6:
						ShowPemKey(value);
						break;
						
						case 8:
						case 9:
						ShowPublicKey(value);
						break;
						
						case 10:
						ShowSshKey(value);
						break;
						}
					}
				}
				catch (System.Exception ex) {
					System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Reloading Certificate", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				}
			}
		}
		
		private void ShowCurrentUser() {
			string domain = (string) ErrorLogger.b(31, '\u0007');
			string user = (string) CertificateNameReader.I(723, 717);
			
			if (!string.IsNullOrEmpty(domain)) {
				state.EI.Text = domain + "\\" + user;
			} else {
				state.EI.Text = user;
			}
			
			LoadStoreNames(0, state.A);
		}
		
		private void LoadStoreNames(int storeType, System.Windows.Forms.ComboBox combo) {
			// state.u is cleared before and after the call so that messages from other operations
			// never show up as store names.
			state.u.Clear();
			combo.Items.Clear();
			
			// The store type must be set before the enumeration call; 0 lists the user stores and
			// 1 lists the system stores.
			state.E.ss(storeType);
			switch (storeType) {
			case 0:
			state.E.Th();
			break;
			case 1:
			state.E.TX();
			break;
			}
			
			foreach (System.String name in state.u) {
				combo.Items.Add(name);
			}
			
			// Setting SelectedIndex raises SelectedIndexChanged, which opens the first store and
			// fills its list. An empty result leaves the list untouched.
			if (combo.Items.Count > 0) {
				combo.SelectedIndex = 0;
			}
			
			state.u.Clear();
		}
		
		private void OpenStore(int storeType, string storeName, string password) {
			state.E.ss(storeType);
			state.E.sc(password);
			state.E.sl(CertificateStringConverter.Si(storeName));
		}
		
		private void OnUserStoreChanged(System.Object sender, System.EventArgs e) {
			OpenStore(0, (System.String) ((System.Windows.Forms.ComboBox) sender).SelectedItem, "");
			LoadCertificates(userCertificateList);
		}
		
		private void OnSystemStoreChanged(System.Object sender, System.EventArgs e) {
			OpenStore(1, (System.String) ((System.Windows.Forms.ComboBox) sender).SelectedItem, "");
			LoadCertificates(state.L);
		}
		
		/// <summary>
		/// Fills the list from whichever store was opened last, so OpenStore must come first. The
		/// first row is selected, which also enables OK and Clear.
		/// </summary>
		private void LoadCertificates(System.Windows.Forms.ListView list) {
			list.Items.Clear();
			list.Refresh();
			// ReceiveCertificate appends to state.k during Ts(), so the buffer is cleared before
			// the call and again afterwards to stop entries leaking into the next load.
			state.k.Clear();
			
			state.E.Ts();
			foreach (CertificateEntry entry in state.k) {
				System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem();
				item.Text = entry.oi();
				item.SubItems.Add(entry.oK());
				item.SubItems.Add(FormatExpiration(entry.ol()));
				item.Tag = entry;
				list.Items.Add(item);
			}
			
			state.k.Clear();
			
			if (list.Items.Count > 0) {
				SelectCertificate(list, (CertificateEntry) list.Items[0].Tag);
			}
		}
		
		private void OnCertificateClicked(System.Object sender, System.EventArgs e) {
			System.Windows.Forms.ListView list = sender as System.Windows.Forms.ListView;
			if (list == null) {
				return;
			}
			
			// A click on empty space leaves the current selection as it is.
			if (list.SelectedItems.Count > 0) {
				state.I = (CertificateEntry) list.SelectedItems[0].Tag;
				state.E.sn(state.I);
				clearButton.Enabled = okButton.Enabled = true;
			}
		}
		
		/// <summary>
		/// Every item whose first field matches the entry is selected, so with duplicates the last
		/// match becomes state.I. If nothing matches, state.I and the buttons keep their earlier
		/// values.
		/// </summary>
		private void SelectCertificate(System.Windows.Forms.ListView list, CertificateEntry entry) {
			list.SelectedItems.Clear();
			list.Refresh();
			
			foreach (System.Windows.Forms.ListViewItem item in list.Items) {
				CertificateEntry current = (CertificateEntry) item.Tag;
				
				if (CertificateStringConverter.xH(entry.oi(), current.oi())) {
					item.Selected = item.Focused = true;
					state.I = current;
					clearButton.Enabled = okButton.Enabled = true;
				}
			}
		}

		private void OnBrowse(System.Object sender, System.EventArgs e) {
			if (sender == pfxBrowseButton) {
				BrowseFile(state.R, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12");
			}
			else if (sender == state.p) {
				BrowseFile(state.x, "Certificate Files (*.cer;*.der)|*.cer;*.der");
			}
			else if (sender == sshBrowseButton) {
				BrowseFile(state.EW, "SSH Public Key Files (*)|*");
			}
			else {
				// The PEM Browse button is the only one not handled above, so it falls through to
				// this branch.
				if (privateKeyMode) {
					BrowseFile(state.Ef, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
				}
				else {
					BrowseFile(state.Ef, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
				}
			}
		}
		
		/// <summary>
		/// An "All Files" choice is always added after the given filter, so a filter passed in must
		/// not end with a separator.
		/// </summary>
		private void BrowseFile(System.Windows.Forms.TextBox target, string filter) {
			state.z.Filter = filter + "|All Files (*.*)|*.*";
			
			if (state.z.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				target.Text = state.z.FileName;
			}
		}
		
		private void ShowPemKey(CertificateEntry entry) {
			state.Ef.Text = CertificateStringConverter.Sy(entry.oj());
			pemPasswordText.Text = entry.oE();
			
			pemKeyText.Text = entry.om();
			
			// When a public part is present, it is added after the private key text on a new line.
			string publicKey = CertificateStringConverter.Sy(entry.oT());
			if (!string.IsNullOrEmpty(publicKey)) {
				pemKeyText.Text = pemKeyText.Text + "\r\n" + publicKey;
			}
			
			state.I = entry;
			clearButton.Enabled = okButton.Enabled = true;
		}
		
		private void OnPublicKeyModified(System.Object sender, System.EventArgs e) {
			// Modified is true only for edits made by the user; ShowPublicKey resets it, so a
			// change made by code does not start another parse.
			if (publicKeyText.Modified) {
				try {
					string data = publicKeyText.Text;
					// Empty text clears the selection and disables OK and Clear.
					if (string.IsNullOrEmpty(data)) {
						ShowPublicKey(null);
					} else {
						ShowPublicKey(new CertificateEntry(CertificateStringConverter.Si(data)));
					}
				} catch (System.Exception ex) {
					System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				}
			}
		}
		
		private void ShowPublicKey(CertificateEntry entry) {
			if (entry != null) {
				// Type 8 keeps the source file path in the path box and shows the key data; other
				// types show their data in the text area and empty the path box.
				if (entry.of() == 8) {
					state.x.Text = CertificateStringConverter.Sy(entry.oj());
					publicKeyText.Text = CertificateStringConverter.Sy(entry.oT());
				} else {
					state.x.Text = "";
					publicKeyText.Text = CertificateStringConverter.Sy(entry.oj());
				}
				clearButton.Enabled = okButton.Enabled = true;
			} else {
				clearButton.Enabled = okButton.Enabled = false;
			}
			
			publicKeyText.Modified = false;
			
			state.I = entry;
		}
		
		private void OnSshKeyModified(System.Object sender, System.EventArgs e) {
			if (sshKeyText.Modified) {
				try {
					string data = sshKeyText.Text;
					if (string.IsNullOrEmpty(data)) {
						ShowSshKey(null);
					} else {
						// Pasted SSH text is handled like an opened SSH file (type 10), with an
						// empty password.
						ShowSshKey(new CertificateEntry(10, CertificateStringConverter.Si(data), "", "*"));
					}
				} catch (System.Exception ex) {
					System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				}
			}
		}
		
		private void ShowSshKey(CertificateEntry entry) {
			if (entry != null) {
				sshKeyText.Text = CertificateStringConverter.Sy(entry.oT());
				clearButton.Enabled = okButton.Enabled = true;
			}
			else {
				clearButton.Enabled = okButton.Enabled = false;
			}
			
			sshKeyText.Modified = false;
			
			state.I = entry;
		}
		
		private void OnOpen(System.Object sender, System.EventArgs e) {
			try {
				if (sender == pfxOpenButton) {
					OpenStore(2, state.R.Text, pfxPasswordText.Text);
					LoadCertificates(state.b);
				}
				else if (sender == pemOpenButton) {
					ShowPemKey(new CertificateEntry(6, state.Ef.Text, pemPasswordText.Text, "*"));
				}
				else if (sender == state.S) {
					ShowPublicKey(new CertificateEntry(state.x.Text));
				}
				else if (sender == sshOpenButton) {
					ShowSshKey(new CertificateEntry(10, state.EW.Text, "", "*"));
				}
			}
			catch (System.Exception ex) {
				System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Opening File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}
		
		private void OnChangeUser(System.Object sender, System.EventArgs e) {
			try {
				UserSelectorForm dialog = new UserSelectorForm();
				if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
					// After impersonation the user label and store list are reloaded, so the lists
					// show the new account's stores.
					state.N.Impersonate(dialog.Username, dialog.Password);
					ShowCurrentUser();
				}
			} catch (System.Exception ex) {
				System.Windows.Forms.MessageBox.Show(this, ex.Message, "Failed User Change", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}
		
		private void OnCreateCertificate(System.Object sender, System.EventArgs e) {
			// Major version 5 or lower is refused, and the user is pointed to makecert with the
			// server-authentication EKU.
			if (Environment.OSVersion.Version.Major <= 5) {
				System.Windows.Forms.MessageBox.Show("Unable to create a certificate in this version of Windows.  Please use the Windows Certificate Creation Tool (makecert.exe) \r\nto create a certificate with the Enhanced Key Usage OID '1.3.6.1.5.5.7.3.1'.");
				return;
			}
			
			// A separate generator with no event sink is used here, so the certificates it creates
			// are not added to state.k.
			CertificateGenerator generator = new CertificateGenerator(null, new System.Object());
			// The platform API flag is turned off only while the certificate is created and turned
			// back on afterwards. If a call in between throws, it stays off on this local
			// generator.
			generator.cA("UsePlatformSecurityAPI=false");
			generator.sn(new CertificateEntry());
			generator.v().Eu("1.3.6.1.5.5.7.3.1");
			generator.ss(1);
			// In private-key mode the target is the System Store combo's selection; otherwise it
			// is the User Store combo's selection, even though the certificate is created with
			// store type 1.
			generator.sl(CertificateStringConverter.Sm(privateKeyMode ? (String)systemStoreCombo.SelectedItem : (String)state.A.SelectedItem));
			// 1825 days is five 365-day years.
			generator.sy(1825);
			generator.sR("sha256");
			// The serial number is a random non-negative int below int.MaxValue.
			generator.v("CN=MelmeTroServer", new Random().Next(int.MaxValue));
			generator.cA("UsePlatformSecurityAPI=true");
			
			// The System Store list is reloaded so it includes the new certificate, which is then
			// selected by matching its entry.
			LoadCertificates(state.L);
			if (state.L.Items.Count > 0) {
				SelectCertificate(state.L, generator.v());
			}
		}
		
		private static System.IFormatProvider DateFormatProvider = ProviderFactory.u(66, '#');
		private const string DateFormat = "dd-MMM-yyyy HH:mm:ss";
	}
}
