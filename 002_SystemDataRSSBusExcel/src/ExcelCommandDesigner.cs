/*
 * Design-time behavior for a command component. It offers a Preview Data verb and mirrors the
 * command's DesignTimeVisible flag into the attributes the designer sees. It clears parameters
 * once the command text is emptied, and detaches the command from a connection removed from the
 * same design surface. The flag is captured in Initialize and read back in PreFilterAttributes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.Drawing.Design;

namespace System.Data.RSSBus.Excel
{
    public class ExcelCommandDesigner : ExcelBaseDesigner
    {
        public override void Initialize(IComponent component)
        {
            if (component != null)
                visible = ((DbCommand)component).DesignTimeVisible;

            base.Initialize(component);
        }

        protected override DesignerVerbCollection GetVerbs()
        {
            DesignerVerbCollection verbs = new DesignerVerbCollection();
            verbs.Add(new DesignerVerb("Preview Data", new EventHandler(this.OnPreviewData)));

            return verbs;
        }

        public void OnPreviewData(object sender, EventArgs e)
        {
            using (Form dlg = DesignUtil.GetPreviewDialog(Component.Site, Component))
            {
                dlg.ShowDialog();
            }
        }

        protected override void OnComponentChanged(object source, ComponentChangedEventArgs e)
        {
            // parameters are dependent of commandtext so they should be cleared when the CommandText got emptied

            if (e.Member != null && e.Component != null && e.Component == Component && e.Member.Name == "CommandText")
            {
                string oldText, newText;
                IDbCommand cmd;

                oldText = (string)e.OldValue;
                newText = (string)e.NewValue;

                // Parameters are cleared only when the text actually changed, the command has a
                // connection with a non-empty connection string, and the new CommandText is null
                // or empty. Text that is merely edited keeps its parameters.
                if (oldText != newText)
                {
                    cmd = (IDbCommand)Component;

                    if (cmd.Connection != null && !string.IsNullOrEmpty(cmd.Connection.ConnectionString))
                    {
                        if (string.IsNullOrEmpty(cmd.CommandText))
                        {
                            cmd.Parameters.Clear();
                        }
                    }
                }
            }
        }

        protected override void OnComponentRemoved(object source, ComponentEventArgs e)
        {
            // remove connection if the corresponding connection components got removed
            if (e.Component == null || e.Component == Component)
                return;

            IDbConnection conn = e.Component as IDbConnection;
            if (conn == null)
                return;

            IDbCommand cmd = (IDbCommand)Component;

            if (conn == cmd.Connection)
            {
                // Setting the value through the property descriptor, rather than assigning
                // cmd.Connection, lets the designer see it as a normal property edit.
                TypeDescriptor.GetProperties(cmd)["Connection"].SetValue(cmd, null);
            }
        }

        protected override void PreFilterAttributes(IDictionary attributes)
        {
            base.PreFilterAttributes(attributes);

            DesignTimeVisibleAttribute designtimeVisibleAttrib = new DesignTimeVisibleAttribute(visible);

            // Indexing by TypeId replaces any DesignTimeVisibleAttribute already in the dictionary
            // instead of adding a second one.
            attributes[designtimeVisibleAttrib.TypeId] = designtimeVisibleAttrib;
        }

        /// <summary>
        /// Defaults to true, so a designer initialized with a null component reports the command as
        /// visible.
        /// </summary>
        private bool visible = true;
    }
}
