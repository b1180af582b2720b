/*
 * Dialog for viewing and editing a block of text in one multiline, scrollable box that grows with
 * the form, returned through Data after OK or Cancel.
 */
namespace QuadeRix
{
    using MelmeTro.ExcelportOps;
    using MelmeTro.help.mft;
    using MelmeTro.includes;
    using System.Drawing;
    using System.Windows.Forms;

    internal class DataEntryForm : Form
    {
        private TeaTransform.EntryFields fields = new TeaTransform.EntryFields();
        private Button okButton;
        private Button cancelButton;

        public DataEntryForm(string data)
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, because the setter writes into the text box that
            // method creates.
            this.Data = data;
        }

        private void InitializeComponent()
        {
            this.fields.textBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            base.SuspendLayout();
            ListTemplate.SetControlAnchor<Control>(this.fields.textBox, ((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right) | AnchorStyles.Top, 0x61, 0x6a);
            TreeWriter.PlaceControl<Control>(this.fields.textBox, new System.Drawing.Point(12, 12), 0x2d4, 'ʷ');
            TimeZoneComponent.SetMultiline<System.Windows.Forms.TextBoxBase>(this.fields.textBox, true, 0x7f, 'H');
            PasswordDeriver2.ApplyControlName<Control, string>(this.fields.textBox, "Q", 0x3d6, 0x3e9);
            DegreesFunction.ApplyScrollBars<System.Windows.Forms.TextBox>(this.fields.textBox, System.Windows.Forms.ScrollBars.Both, 0x214, 'ɧ');
            BrisaRoConnectException.SetControlSize<Control>(this.fields.textBox, new System.Drawing.Size(0x206, 0x11e), '.', 0x20);
            ValueCursor.SetTabIndex<Control>(this.fields.textBox, 0, 0x3cb, 0x3a2);
            ListTemplate.SetControlAnchor<Control>(this.okButton, AnchorStyles.Bottom | AnchorStyles.Right, 0x187, 396);
            CachedSheetReader.SetDialogResult<System.Windows.Forms.Button>(this.okButton, System.Windows.Forms.DialogResult.OK, 'ȳ', 615);
            TreeWriter.PlaceControl<Control>(this.okButton, new System.Drawing.Point(0x176, 0x130), 0x326, 'ͅ');
            PasswordDeriver2.ApplyControlName<Control, string>(this.okButton, "i", 949, 906);
            BrisaRoConnectException.SetControlSize<Control>(this.okButton, new System.Drawing.Size(0x4b, 0x17), 'ƅ', 395);
            ValueCursor.SetTabIndex<Control>(this.okButton, 1, 0x1e8, 0x181);
            BusMessageHandler3.SetControlText<Control, string>(this.okButton, "Ok", 0x67, 0x36);
            ListTemplate.SetControlAnchor<Control>(this.cancelButton, AnchorStyles.Bottom | AnchorStyles.Right, 838, 0x34d);
            CachedSheetReader.SetDialogResult<System.Windows.Forms.Button>(this.cancelButton, System.Windows.Forms.DialogResult.Cancel, 'ç', 0xb3);
            TreeWriter.PlaceControl<Control>(this.cancelButton, new System.Drawing.Point(0x1c7, 0x130), 252, '\u009F');
            PasswordDeriver2.ApplyControlName<Control, string>(this.cancelButton, "u", 664, 679);
            this.cancelButton.Size = new System.Drawing.Size(0x4b, 0x17);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            base.ClientSize = new System.Drawing.Size(0x21e, 0x153);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.okButton);
            base.Controls.Add(this.fields.textBox);
            this.Name = "HS";
            this.Text = "Enter Data";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public string Data
        {
            get
            {
                object obj2 = pg_RSBenum_rst.ReadControlText<Control>(this.fields.textBox, 28, 45);
                return (obj2 as string);
            }
            set
            {
                BusMessageHandler3.SetControlText<Control, string>(this.fields.textBox, value, 911, 990);
            }
        }
    }
}
