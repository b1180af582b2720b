/*
 * Dialog that collects a username and password; PasswordOnly drives the username box and caption
 * through SetUser, and OK or Cancel close it with DialogResult OK or Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class CredentialsForm : System.Windows.Forms.Form
	{
		private OtherPrimeInfo.ConnectForm inputs = new OtherPrimeInfo.ConnectForm();

		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.TextBox passwordBox;
		private System.Windows.Forms.Button cancelButton;

		public CredentialsForm()
		{
			InitializeComponent();
		}


		public string Username
		{ get { return (this.inputs.InputBox.Text as IComparable<string>) as string; } set { this.inputs.InputBox.Text = value; } }
		public string Password { get { return (passwordBox.Text as IConvertible) as string; } set { passwordBox.Text = value; } }
		/// <summary>
		/// Reads back the username box's Enabled state; setting it keeps the current username text
		/// and reruns SetUser.
		/// </summary>
		public bool PasswordOnly { get { return this.inputs.InputBox.Enabled; } set { this.SetUser(this.inputs.InputBox.Text, value); } }

		private void SetUser(string a, bool b)
		{
			this.inputs.InputBox.Text = a;
			this.inputs.InputBox.Enabled = b;

			// This reads the Enabled value just set, so b false disables the box and gives a
			// caption naming user a, e.g. Enter Password for "bob".
			if (!this.PasswordOnly)
			{
				this.Text = string.Format("Enter Password for \"{0}\"", a);
			}
			else
			{
				this.Text = "Enter Username and Password";
			}
		}
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary> 
		private void InitializeComponent()
		{
			this.usernameLabel = new System.Windows.Forms.Label();
			this.inputs.StatusLabel = new System.Windows.Forms.Label();
			this.inputs.InputBox = new System.Windows.Forms.TextBox();
			this.passwordBox = new System.Windows.Forms.TextBox();
			this.inputs.OkButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.usernameLabel.AutoSize = true;
			this.usernameLabel.Location = new System.Drawing.Point(12, 15);
			this.usernameLabel.Name = "label1";
			this.usernameLabel.Size = new System.Drawing.Size(58, 13);
			this.usernameLabel.TabIndex = 0;
			this.usernameLabel.Text = "Username:";
			// 
			// label2
			// 
			this.inputs.StatusLabel.AutoSize = true;
			this.inputs.StatusLabel.Location = new System.Drawing.Point(12, 41);
			this.inputs.StatusLabel.Name = "label2";
			this.inputs.StatusLabel.Size = new System.Drawing.Size(56, 13);
			this.inputs.StatusLabel.TabIndex = 1;
			this.inputs.StatusLabel.Text = "Password:";
			// 
			// Username
			// 
			this.inputs.InputBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.inputs.InputBox.Location = new System.Drawing.Point(76, 12);
			this.inputs.InputBox.Name = "Username";
			this.inputs.InputBox.Size = new System.Drawing.Size(226, 20);
			this.inputs.InputBox.TabIndex = 1;
			// 
			// Password
			// 
			this.passwordBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.passwordBox.Location = new System.Drawing.Point(76, 38);
			this.passwordBox.Name = "Password";
			this.passwordBox.PasswordChar = '*';
			this.passwordBox.Size = new System.Drawing.Size(226, 20);
			this.passwordBox.TabIndex = 2;
			// 
			// btnOk
			// 
			this.inputs.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.inputs.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.inputs.OkButton.Location = new System.Drawing.Point(146, 64);
			this.inputs.OkButton.Name = "btnOk";
			this.inputs.OkButton.Size = new System.Drawing.Size(75, 23);
			this.inputs.OkButton.TabIndex = 3;
			this.inputs.OkButton.Text = "OK";
			// 
			// btnCancel
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(227, 64);
			this.cancelButton.Name = "btnCancel";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			// 
			// UserSelectorForm
			// 
			this.AcceptButton = this.inputs.OkButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(314, 99);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.inputs.OkButton);
			this.Controls.Add(this.passwordBox);
			this.Controls.Add(this.inputs.InputBox);
			this.Controls.Add(this.inputs.StatusLabel);
			this.Controls.Add(this.usernameLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "UserSelectorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter a Username and Password";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
