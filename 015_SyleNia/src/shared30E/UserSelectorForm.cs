/*
 * Modal dialog that collects a user name and a masked password. Username and Password read and
 * write the text boxes directly, and OK and Cancel close the dialog with the matching
 * DialogResult.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows.Forms;

namespace shared30E
{
    internal sealed class UserSelectorForm : Form
    {
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Label lblPass;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.TextBox txtPass;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public string Username
        {
            get { return txtUser.Text; }
            set { txtUser.Text = value; }
        }

		public string Password
		{
			get { return this.txtPass.Text; }
			set { this.txtPass.Text = value; }
		}

        public bool UsernameEnabled
        {
            get { return txtUser.Enabled; }
            // Goes through setData, which rewrites the current text and retitles the form;
            // disabling the box for user bob gives the title Enter Password for "bob".
            set { setData(txtUser.Text, value); }
        }

        private void setData(string username, bool enabled)
        {
            txtUser.Text = username;
            txtUser.Enabled = enabled;

            // The title follows the box's Enabled state; until UsernameEnabled is set, the form
            // keeps the title set by InitializeComponent.
            if (!txtUser.Enabled)
                this.Text = String.Format("Enter Password for \"{0}\"", txtUser.Text);
            else
                this.Text = "Enter Username and Password";
        }

        public UserSelectorForm(){
			InitializeComponent();
		}



		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
        private void InitializeComponent(){
            lblUser = new System.Windows.Forms.Label();
            lblPass = new System.Windows.Forms.Label();
            txtUser = new System.Windows.Forms.TextBox();
            txtPass = new System.Windows.Forms.TextBox();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            SuspendLayout();

            lblUser.AutoSize = true;
            lblUser.Location = new System.Drawing.Point(12, 15);
            lblUser.Name = "label1";
            lblUser.Size = new System.Drawing.Size(58, 13);
            lblUser.TabIndex = 0;
            lblUser.Text = "Username:";

            lblPass.AutoSize = true;
            lblPass.Location = new System.Drawing.Point(12, 41);
            lblPass.Name = "label2";
            lblPass.Size = new System.Drawing.Size(56, 13);
            lblPass.TabIndex = 1;
            lblPass.Text = "Password:";

            txtUser.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right);
            txtUser.Location = new System.Drawing.Point(76, 12);
            txtUser.Name = "textBoxUser";
            txtUser.Size = new System.Drawing.Size(226, 20);
            txtUser.TabIndex = 0;

            txtPass.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right);
            txtPass.Location = new System.Drawing.Point(76, 38);
            txtPass.Name = "textBoxPass";
			txtPass.PasswordChar = '*';
            txtPass.Size = new System.Drawing.Size(226, 20);
            txtPass.TabIndex = 1;

            btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			btnOK.Location = new System.Drawing.Point(146, 64);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.TabIndex = 3;
			btnOK.Text = "OK";

            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnCancel.Location = new System.Drawing.Point(227, 64);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";

			// 
			// UserSelectorForm
			// 
			AcceptButton = btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(314, 99);
            this.Controls.Add(btnCancel);
            this.Controls.Add(btnOK);
            this.Controls.Add(txtPass);
            this.Controls.Add(txtUser);
            this.Controls.Add(lblPass);
            this.Controls.Add(lblUser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "UserSelectorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter a Username and Password";
			ResumeLayout(false);
            PerformLayout();
        }
        #endregion		
    }
}
