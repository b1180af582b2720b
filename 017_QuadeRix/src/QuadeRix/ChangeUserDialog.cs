/*
 * Shows a fixed-size credentials dialog with two labelled text boxes and OK and Cancel buttons,
 * and exposes the box contents as Username and Password. Callers set the properties before showing
 * it, may call ApplyResources to replace the captions, and read the properties once it closes.
 * Setting ShowPassword also rewrites the window title through SetUsernameEditable.
 */
namespace QuadeRix
{
    using MelmeTro.ExcelportOps;
    using MelmeTro.help.mft;
    using MelmeTro.includes;
    using System.Drawing;
    using System.Resources;
    using System.Security.Cryptography;
    using System.Windows.Forms;

    internal sealed class ChangeUserDialog : Form
    {
        private Label usernameLabel;
        private Label passwordLabel;
        private CountOrValueResult.LogonFields fields = new CountOrValueResult.LogonFields();

        public ChangeUserDialog()
        {
            this.InitializeComponent();
        }

        public string Username
        {
            get
            {
                return pg_RSBenum_rst.ReadControlText<Control>(this.fields.h, 277, 292);
            }
            set
            {
                BusMessageHandler3.SetControlText<Control, string>(this.fields.h, value, 27, 74);
            }
        }

        public string Password
        {
            get
            {
                return pg_RSBenum_rst.ReadControlText<Control>(this.fields.y, 1001, 984);
            }
            set
            {
                BusMessageHandler3.SetControlText<Control, string>(this.fields.y, value, 629, 548);
            }
        }

        /// <summary>
        /// Both accessors work on the first text box, the one beside the Username label. The getter
        /// reports whether that box is enabled, and the setter enables or disables it while writing
        /// its current text back unchanged.
        /// </summary>
        public bool ShowPassword
        {
            get
            {
                return FinallyElement.IsEnabled<Control>(this.fields.h, 143, 216);
            }
            set
            {
                this.SetUsernameEditable(pg_RSBenum_rst.ReadControlText<Control>(this.fields.h, 385, 432), value);
            }
        }

        private void SetUsernameEditable(string username, bool editable)
        {
            BusMessageHandler3.SetControlText<Control, string>(this.fields.h, username, 663, 710);
            HmacMd5Hasher.SetControlEnabled<Control>(this.fields.h, editable, 200, 250);
            // The title follows the state just applied: with the box disabled and holding "admin",
            // the title reads Enter Password for "admin"; while it is enabled, the title asks for
            // both fields.
            if (!FinallyElement.IsEnabled<Control>(this.fields.h, 291, 372))
            {
                this.Text = string.Format("Enter Password for \"{0}\"", pg_RSBenum_rst.ReadControlText<Control>(this.fields.h, 363, 346));
            }
            else
            {
                this.Text = "Enter Username and Password";
            }
        }

        public void ApplyResources(ResourceManager resources)
        {
            // With a null manager, every caption keeps the text InitializeComponent gave it.
            if (resources != null)
            {
                BusMessageHandler3.SetControlText<Control, string>(this, CalendarAlarm.GetResourceString<string, ResourceManager>(resources, "Logon_Title", '\u009E', 230), 202, 155);
                BusMessageHandler3.SetControlText<Control, string>(this.usernameLabel, CalendarAlarm.GetResourceString<string, ResourceManager>(resources, "Username", 'Ć', 382), 750, 703);
                BusMessageHandler3.SetControlText<Control, string>(this.passwordLabel, CalendarAlarm.GetResourceString<string, ResourceManager>(resources, "Password", '˥', 669), 997, 948);
                this.fields.C.Text = resources.GetString("OK");
                this.fields.x.Text = resources.GetString("Cancel");
            }
        }

        /// <summary>
        /// The buttons are registered as AcceptButton and CancelButton, so Enter and Esc close the
        /// dialog with OK or Cancel without any handler code.
        /// </summary>
        private void InitializeComponent()
        {
            this.usernameLabel = new Label();
            this.passwordLabel = new Label();
            this.fields.h = new System.Windows.Forms.TextBox();
            this.fields.y = new System.Windows.Forms.TextBox();
            this.fields.C = new System.Windows.Forms.Button();
            this.fields.x = new System.Windows.Forms.Button();
            base.SuspendLayout();
            api_security_rst.h<Control>(this.usernameLabel, true, 'Æ', 'é');
            TreeWriter.PlaceControl<Control>(this.usernameLabel, new System.Drawing.Point(12, 15), 302, 'ō');
            PasswordDeriver2.ApplyControlName<Control, string>(this.usernameLabel, "h", 361, 342);
            BrisaRoConnectException.SetControlSize<Control>(this.usernameLabel, new System.Drawing.Size(58, 13), '˝', 723);
            ValueCursor.SetTabIndex<Control>(this.usernameLabel, 0, 664, 753);
            BusMessageHandler3.SetControlText<Control, string>(this.usernameLabel, "Username:", 251, 170);
            api_security_rst.h<Control>(this.passwordLabel, true, 'ī', 'Ą');
            TreeWriter.PlaceControl<Control>(this.passwordLabel, new System.Drawing.Point(12, 41), 629, 'Ȗ');
            PasswordDeriver2.ApplyControlName<Control, string>(this.passwordLabel, "J", 142, 177);
            BrisaRoConnectException.SetControlSize<Control>(this.passwordLabel, new System.Drawing.Size(56, 13), 'Ϊ', 932);
            ValueCursor.SetTabIndex<Control>(this.passwordLabel, 1, 256, 361);
            BusMessageHandler3.SetControlText<Control, string>(this.passwordLabel, "Password:", 856, 777);
            ListTemplate.SetControlAnchor<Control>(this.fields.h, (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right, 734, 725);
            TreeWriter.PlaceControl<Control>(this.fields.h, new System.Drawing.Point(76, 12), 837, '̦');
            PasswordDeriver2.ApplyControlName<Control, string>(this.fields.h, "y", 403, 428);
            BrisaRoConnectException.SetControlSize<Control>(this.fields.h, new System.Drawing.Size(226, 20), 'Ǯ', 480);
            ValueCursor.SetTabIndex<Control>(this.fields.h, 0, 488, 385);
            ListTemplate.SetControlAnchor<Control>(this.fields.y, (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right, 830, 821);
            TreeWriter.PlaceControl<Control>(this.fields.y, new System.Drawing.Point(76, 38), 158, 'ý');
            PasswordDeriver2.ApplyControlName<Control, string>(this.fields.y, "C", 359, 344);
            ProviderCommand.ApplyPasswordChar<System.Windows.Forms.TextBox>(this.fields.y, '*', 'ͦ', 884);
            BrisaRoConnectException.SetControlSize<Control>(this.fields.y, new System.Drawing.Size(226, 20), 'ʭ', 675);
            ValueCursor.SetTabIndex<Control>(this.fields.y, 1, 179, 218);
            ListTemplate.SetControlAnchor<Control>(this.fields.C, AnchorStyles.Top | AnchorStyles.Right, 796, 791);
            CachedSheetReader.SetDialogResult<System.Windows.Forms.Button>(this.fields.C, System.Windows.Forms.DialogResult.OK, '¨', 252);
            TreeWriter.PlaceControl<Control>(this.fields.C, new System.Drawing.Point(146, 64), 136, 'ë');
            PasswordDeriver2.ApplyControlName<Control, string>(this.fields.C, "b", 851, 876);
            BrisaRoConnectException.SetControlSize<Control>(this.fields.C, new System.Drawing.Size(75, 23), 'ö', 248);
            ValueCursor.SetTabIndex<Control>(this.fields.C, 3, 413, 500);
            BusMessageHandler3.SetControlText<Control, string>(this.fields.C, "OK", 818, 867);
            ListTemplate.SetControlAnchor<Control>(this.fields.x, AnchorStyles.Top | AnchorStyles.Right, 846, 837);
            CachedSheetReader.SetDialogResult<System.Windows.Forms.Button>(this.fields.x, System.Windows.Forms.DialogResult.Cancel, 'ć', 339);
            TreeWriter.PlaceControl<Control>(this.fields.x, new System.Drawing.Point(227, 64), 211, '°');
            PasswordDeriver2.ApplyControlName<Control, string>(this.fields.x, "q", 125, 66);
            this.fields.x.Size = new System.Drawing.Size(75, 23);
            this.fields.x.TabIndex = 4;
            this.fields.x.Text = "Cancel";
            base.AcceptButton = this.fields.C;
            base.CancelButton = this.fields.x;
            base.ClientSize = new System.Drawing.Size(314, 99);
            base.Controls.Add(this.fields.x);
            base.Controls.Add(this.fields.C);
            base.Controls.Add(this.fields.y);
            base.Controls.Add(this.fields.h);
            base.Controls.Add(this.passwordLabel);
            base.Controls.Add(this.usernameLabel);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UserSelectorForm";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter a Username and Password";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        internal sealed class HashState
        {
            internal HashAlgorithm hasher;
            internal StreamWrapper state;
        }
    }
}
