/*
 * Dialog for editing an Excel connection string in a property grid, with a list of the design
 * host's existing Excel connections that can be loaded into the grid and a button that opens a
 * test connection with the current settings. The ConnectionStringBuilder property holds the
 * builder being edited and binds it to the grid. OK and Cancel close the form with the matching
 * DialogResult.
 */
namespace System.Data.RSSBus.Excel
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using global::MelmeTro.core;

    public class ExcelConnectionStringEditor : Form
    {
        private ExcelConnectionStringBuilder builder;
        private System.ComponentModel.IContainer components = null;
        private MyPropertyGrid propertyGrid1;
        private Button bOK;
        private Button bCancel;
        private Button bTest;
        private Button bLoad;
        private System.Windows.Forms.Label existingLabel;
        private ComboBox existingComboBox;

        /// <summary>
        /// InitializeComponent must run first because LoadComboBox binds the combo box that it
        /// creates.
        /// </summary>
        public ExcelConnectionStringEditor(IServiceProvider serviceProvider)
        {
            InitializeComponent();
            LoadComboBox(serviceProvider);
        }

        public ExcelConnectionStringBuilder ConnectionStringBuilder
        {
            get => this.builder;

            // Setting the builder rebinds the grid; turning off BrowsableConnectionString keeps
            // the raw connection string from showing as its own grid row.
            set
            {
                this.builder = value;
                ((System.Data.Common.DbConnectionStringBuilder) builder).BrowsableConnectionString = false;
                this.propertyGrid1.SelectedObject = builder;
                this.propertyGrid1.FilterAttribute = new MyBrowsableAttribute();
            }
        }

        private void LoadComboBox(IServiceProvider serviceProvider)
        {
            // Only connections whose provider name equals exactly this string are listed; with
            // none, SelectedItem is null and Load does nothing.
            List<ConnectionInfo> connections = DesignUtil.GetConnections(serviceProvider, "System.Data.RSSBus.Excel");
            this.existingComboBox.DataSource = connections;
            this.existingComboBox.DisplayMember = "ConnectionName";
        }

        private void bLoad_Click(object sender, EventArgs e)
        {
            try
            {
                ConnectionInfo info = this.existingComboBox.SelectedItem as ConnectionInfo;
                if (info != null)
                {
                    // Replaces the builder through the property so the grid shows the loaded
                    // settings; a connection string the builder rejects is reported in the message
                    // box below.
                    this.ConnectionStringBuilder = new ExcelConnectionStringBuilder(info.ConnectionString);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Test connection failed. Message: " + exception.Message, "Connection Manager");
            }
            finally
            {
                this.Enabled = true;
            }
        }

        private void bTest_Click(object sender, EventArgs e)
        {
            try
            {
                // The form stays disabled during Open and TestConnection so no other button can be
                // pressed; finally re-enables it whether the test passed or threw.
                this.Enabled = false;
                ExcelConnection conn = new ExcelConnection(this.builder.ToString());
                conn.Open();

                conn.TestConnection();

                MessageBox.Show("Test connection succeeded.", "Connection Manager");
            }
            catch (Exception exception)
            {
                MessageBox.Show("Test connection failed. Message: " + exception.Message, "Connection Manager");
            }
            finally
            {
                this.Enabled = true;
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.existingLabel = new System.Windows.Forms.Label();
            this.existingComboBox = new System.Windows.Forms.ComboBox();
            this.propertyGrid1 = new global::MelmeTro.core.MyPropertyGrid();
            this.bLoad = new System.Windows.Forms.Button();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.bTest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.propertyGrid1.Location = new System.Drawing.Point(3, 35);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(344, 381);
            this.propertyGrid1.TabIndex = 3;
            // 
            // bLoad
            // 
            this.bLoad.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bLoad.Location = new System.Drawing.Point(272, 9);
            this.bLoad.Text = "Load";
            this.bLoad.Size = new System.Drawing.Size(75, 23);
            this.bLoad.TabIndex = 2;
            this.bLoad.Click += new System.EventHandler(this.bLoad_Click);
            // 
            // existingLabel
            // 
            this.existingLabel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.existingLabel.Location = new System.Drawing.Point(3, 12);
            this.existingLabel.Text = "Existing: ";
            this.existingLabel.Name = "existingLabel";
            this.existingLabel.Size = new System.Drawing.Size(50, 13);
            this.existingLabel.TabIndex = 0;
            // 
            // existingComboBox
            // 
            this.existingComboBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.existingComboBox.Location = new System.Drawing.Point(63, 10);
            this.existingComboBox.Size = new System.Drawing.Size(200, 23);
            this.existingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.existingComboBox.TabIndex = 1;
            // 
            // bOK
            // 
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bOK.Location = new System.Drawing.Point(183, 435);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.TabIndex = 5;
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // bTest
            // 
            this.bTest.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bTest.Location = new System.Drawing.Point(3, 435);
            this.bTest.Name = "bTest";
            this.bTest.Size = new System.Drawing.Size(100, 23);
            this.bTest.TabIndex = 4;
            this.bTest.Text = "Test Connection";
            this.bTest.UseVisualStyleBackColor = true;
            this.bTest.Click += new System.EventHandler(this.bTest_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bCancel.Location = new System.Drawing.Point(264, 435);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 6;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // ExcelConnectionStringEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(350, 470);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ShowIcon = false;
            this.Controls.Add(this.existingLabel);
            this.Controls.Add(this.existingComboBox);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bTest);
            this.Controls.Add(this.bLoad);
            this.Controls.Add(this.propertyGrid1);
            this.Name = "RSSBus Excel Connection Manager";
            this.Text = "RSSBus Excel Connection Manager";
            this.ResumeLayout(false);
        }
    }
}
