/*
 * Asks for a single password in a fixed dialog with a masked text box, a Show Password check box,
 * and OK and Cancel buttons; Password reads the box after the dialog closes. ApplyResources can
 * replace the captions. GetNameString is a separate static lookup on certificate contexts and uses
 * no dialog state.
 */
namespace QuadeRix
{
    using MelmeTro.ExcelportOps;
    using MelmeTro.help.mft;
    using MelmeTro.includes;
    using MelmeTro.RnifportOps;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    internal class PasswordDialog : Form
    {
        private Button okButton;
        private Label passwordLabel;
        private ControlHolder holder;

        public PasswordDialog()
        {
            this.holder = new ControlHolder();
            IContainer components = null;
            this.holder.j = components as System.ComponentModel.IContainer;
            this.InitializeComponent();
        }

        public string Password
        {
            get
            {
                object obj2 = pg_RSBenum_rst.ReadControlText<Control>(this.holder.u, 0xd7, 230);
                // This is a hard cast, so a non-string result from the read would throw rather
                // than give null as the as-cast in DataEntryForm.Data does.
                return (string) obj2;
            }
        }

        public void ApplyResources(ResourceManager resources)
        {
            // With a null manager, every caption keeps its default from InitializeComponent.
            if (resources != null)
            {
                this.Text = CalendarAlarm.GetResourceString<string, ResourceManager>(resources, "Enter_Password", 'ɋ', 0x233);
                this.okButton.Text = CalendarAlarm.GetResourceString<string, ResourceManager>(resources, "OK", '£', 0xdb);
                this.holder.w.Text = CalendarAlarm.GetResourceString<string, ResourceManager>(resources, "Cancel", '˶', 0x28e);
                this.holder.K.Text = resources.GetString("Show_Password");
                this.passwordLabel.Text = resources.GetString("Password");
            }
        }

        private void OnShowPasswordCheckedChanged(object sender, EventArgs e)
        {
            // When checked, PasswordChar becomes '\0', which a TextBox treats as no masking, so
            // the text shows as typed. When unchecked, the '*' mask that InitializeComponent set
            // is restored.
            if (ReceiveFile.GetCheckedState<CheckBox>(this.holder.K, '\u0095', 0xb1))
            {
                this.holder.u.PasswordChar = '\0';
            }
            else
            {
                this.holder.u.PasswordChar = '*';
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The null check is needed because the constructor leaves the container null;
            // base.Dispose runs in every case.
            if (disposing && (this.holder.j != null))
            {
                this.holder.j.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.okButton = new Button();
            this.holder.w = new System.Windows.Forms.Button();
            this.holder.u = new System.Windows.Forms.TextBox();
            this.passwordLabel = new Label();
            this.holder.K = new System.Windows.Forms.CheckBox();
            base.SuspendLayout();
            CachedSheetReader.SetDialogResult<System.Windows.Forms.Button>(this.okButton, System.Windows.Forms.DialogResult.OK, 'Ț', 0x24e);
            TreeWriter.PlaceControl<Control>(this.okButton, new System.Drawing.Point(0x104, 0x26), 0x28b, '˨');
            PasswordDeriver2.ApplyControlName<Control, string>(this.okButton, "q", 0x361, 0x35e);
            BrisaRoConnectException.SetControlSize<Control>(this.okButton, new System.Drawing.Size(0x4b, 0x17), 'ȹ', 0x237);
            ValueCursor.SetTabIndex<Control>(this.okButton, 3, 0x2d, 0x44);
            BusMessageHandler3.SetControlText<Control, string>(this.okButton, "&OK", 0x62, 0x33);
            RoundDownImplementation.q<System.Windows.Forms.ButtonBase>(this.okButton, true, 0x321, 0x32f);
            CachedSheetReader.SetDialogResult<System.Windows.Forms.Button>(this.holder.w, System.Windows.Forms.DialogResult.Cancel, 'ˎ', 0x29a);
            TreeWriter.PlaceControl<Control>(this.holder.w, new System.Drawing.Point(0x155, 0x26), 876, '̏');
            PasswordDeriver2.ApplyControlName<Control, string>(this.holder.w, "D", 0x28d, 0x2b6);
            BrisaRoConnectException.SetControlSize<Control>(this.holder.w, new System.Drawing.Size(0x4b, 0x17), 'ʫ', 0x2a5);
            ValueCursor.SetTabIndex<Control>(this.holder.w, 4, 0x2d4, 0x2bd);
            BusMessageHandler3.SetControlText<Control, string>(this.holder.w, "&Cancel", 0x329, 0x378);
            RoundDownImplementation.q<System.Windows.Forms.ButtonBase>(this.holder.w, true, 0x15b, 0x155);
            TreeWriter.PlaceControl<Control>(this.holder.u, new System.Drawing.Point(0x4a, 12), 0x257, 'ȴ');
            PasswordDeriver2.ApplyControlName<Control, string>(this.holder.u, "S", 0x256, 0x269);
            BrisaRoConnectException.SetControlSize<Control>(this.holder.u, new System.Drawing.Size(0x156, 0x14), 'ę', 0x117);
            ValueCursor.SetTabIndex<Control>(this.holder.u, 1, 310, 351);
            ProviderCommand.ApplyPasswordChar<System.Windows.Forms.TextBox>(this.holder.u, '*', '˾', 748);
            api_security_rst.h<Control>(this.passwordLabel, true, 'ä', 'Ë');
            TreeWriter.PlaceControl<Control>(this.passwordLabel, new System.Drawing.Point(12, 15), 288, 'Ń');
            PasswordDeriver2.ApplyControlName<Control, string>(this.passwordLabel, "f", 497, 462);
            BrisaRoConnectException.SetControlSize<Control>(this.passwordLabel, new System.Drawing.Size(0x38, 13), 'İ', 318);
            ValueCursor.SetTabIndex<Control>(this.passwordLabel, 0, 0x77, 30);
            BusMessageHandler3.SetControlText<Control, string>(this.passwordLabel, "&Password:", 573, 620);
            api_security_rst.h<Control>(this.holder.K, true, 'Γ', 'μ');
            TreeWriter.PlaceControl<Control>(this.holder.K, new System.Drawing.Point(15, 0x26), 738, 'ʁ');
            PasswordDeriver2.ApplyControlName<Control, string>(this.holder.K, "v", 924, 931);
            BrisaRoConnectException.SetControlSize<Control>(this.holder.K, new System.Drawing.Size(0x66, 0x11), 'ʱ', 703);
            ValueCursor.SetTabIndex<Control>(this.holder.K, 2, 630, 543);
            BusMessageHandler3.SetControlText<Control, string>(this.holder.K, "&Show Password", 282, 331);
            RoundDownImplementation.q<System.Windows.Forms.ButtonBase>(this.holder.K, true, 195, 0xcd);
            this.holder.K.CheckedChanged += new EventHandler(this.OnShowPasswordCheckedChanged);
            base.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = this.holder.w;
            base.ClientSize = new System.Drawing.Size(0x1ac, 0x49);
            base.Controls.Add(this.holder.K);
            base.Controls.Add(this.passwordLabel);
            base.Controls.Add(this.holder.u);
            base.Controls.Add(this.holder.w);
            base.Controls.Add(this.okButton);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "HT";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter Password";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
        /// <summary>
        /// Reads a date or the serial number of a certificate context, chosen by key XOR check: 45 the
        /// effective date, 46 the expiration date, 47 the serial number. Any other pair gives null.
        /// </summary>
        internal static string GetNameString(nint context, int key, int check)
        {
            switch (key ^ check)
            {
                case 45:
                    return nsoftware.Sys.Internal.Public.CertLib.GetEffectiveDate(context);
                case 46:
                    return nsoftware.Sys.Internal.Public.CertLib.GetExpirationDate(context);
                case 47:
                    return nsoftware.Sys.Internal.Public.CertLib.GetSerialNumber(context);
                default:
                    return null;
            }
        }
    }
}
