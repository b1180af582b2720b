namespace System.Data.RSSBus.Excel
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Windows.Forms;

    /// <summary>
    /// Provides the basic designer capabilities to help remove sub-components of the adapter.
    /// </summary>
    public class ExcelDataAdapterDesigner : ExcelBaseDesigner
    {
        /// <summary>
        /// Gets the list of verbs used for the adapter which includes the following items:
        /// Configure Data Adapter
        /// Generate DataSet
        /// Preview Data
        /// </summary>
        /// <returns>The run-time verbs for the class.</returns>
        protected override DesignerVerbCollection GetVerbs()
        {
            // Verbs are added in the order they appear in the menu.
            DesignerVerbCollection verbs = new DesignerVerbCollection();
            verbs.Add(new DesignerVerb("Configure Data Adapter...", new EventHandler(this.OnConfigureDataAdapter)));
            verbs.Add(new DesignerVerb("Generate Data Set...", new EventHandler(this.OnGenerateDataSet)));
            verbs.Add(new DesignerVerb("Preview Data...", new EventHandler(this.OnPreviewData)));
            return verbs;
        }

        /// <summary>
        /// Releases allocated resources.
        /// </summary>
        /// <param name="disposing"><value>true</value> to release both managed and unmanaged resources; <value>false</value> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IDbDataAdapter adapter = (IDbDataAdapter)this.Component;
                IComponent component = (IComponent)adapter.SelectCommand;
                
                if (component != null)
                {
                    // The slot is cleared directly before removal. OnComponentRemoved then finds
                    // no slot holding this command and does not set the property again.
                    adapter.SelectCommand = null;
                    // A design-time-visible command is not removed. It stays in the container,
                    // detached from the adapter.
                    this.RemoveObj(component);
                }
                
                component = (IComponent)adapter.UpdateCommand;
                
                if (component != null)
                {
                    adapter.UpdateCommand = null;
                    this.RemoveObj(component);
                }

                component = (IComponent)adapter.InsertCommand;
                
                if (component != null)
                {
                    adapter.InsertCommand = null;                  
                    this.RemoveObj(component);
                }
                
                component = (IComponent)adapter.DeleteCommand;
                
                if (component != null)
                {
                    adapter.DeleteCommand = null;                    
                    this.RemoveObj(component);
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Removes the previous command component when a command property of the adapter is replaced.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Arguments describing the event.</param>
        protected override void OnComponentChanged(object source, ComponentChangedEventArgs e)
        {
            // The change service reports changes to every component in the designer. Only changes
            // to this adapter's command properties matter here.
            if (e.Member == null) 
                return;
            
            if (e.Component == null) 
                return;

            if (e.Component != this.Component)
                return;
            
            switch (e.Member.Name)
            {
                case "SelectCommand":
                case "UpdateCommand":
                case "InsertCommand":
                case "DeleteCommand":
                {                   
                    // The old command is dropped only when it is actually replaced. Assigning the
                    // same command again, or replacing a null, removes nothing.
                    if ((e.OldValue != null) && (e.OldValue != e.NewValue))
                    {
                        this.RemoveObj((IComponent)e.OldValue);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// When called, this event resets the adapter command object when it is removed from the adapter.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Arguments describing the event.</param>
        protected override void OnComponentRemoved(object source, ComponentEventArgs e)
        {
            if (this.Component != null && e.Component != null)
            {
                // Each slot is checked separately because one command may fill more than one slot.
                if ((e.Component is IDbCommand))
                {
                    IDbDataAdapter adapter = (IDbDataAdapter)this.Component;
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(adapter);

                    if (adapter.SelectCommand == e.Component)
                    {
                        // Setting the property through its descriptor raises the designer's change
                        // notifications, unlike a direct assignment.
                        properties["SelectCommand"].SetValue(adapter, null);
                    }
                    
                    if (adapter.UpdateCommand == e.Component)
                    {
                        properties["UpdateCommand"].SetValue(adapter, null);
                    }
                    
                    if (adapter.InsertCommand == e.Component)
                    {
                        properties["InsertCommand"].SetValue(adapter, null);
                    }
                    
                    if (adapter.DeleteCommand == e.Component)
                    {
                        properties["DeleteCommand"].SetValue(adapter, null);
                    }
                }
            }
        }

        /// <summary>
        /// Called when configure data adapter is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Arguments describing the event.</param>
        public void OnConfigureDataAdapter(object sender, EventArgs e)
        {
            IDbDataAdapter adapter = (IDbDataAdapter)this.Component;

            if (adapter != null)
            {
                // The host serves as the service provider both for finding the owner window and
                // for the wizard.
                IDesignerHost host = (IDesignerHost)this.GetService(typeof(IDesignerHost));
                IWin32Window handle = DesignUtil.GetParentWindowHandle(host);
                Form wizard = DesignUtil.GetDataAdapterWizard(host, adapter);

                try
                {
                    if (handle != null)
                        wizard.ShowDialog(handle);
                    else
                        wizard.ShowDialog();
                }
                finally
                {
                    if (wizard != null) wizard.Dispose();
                }
            }
        }

        /// <summary>
        /// Called when the generate schema button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Arguments describing the event.</param>
        public void OnGenerateDataSet(object sender, EventArgs e)
        {
            // The component's Site is the service provider, so the adapter must be sited when the
            // verb runs. The dialog opens without an owner window.
            using (Form dialog = DesignUtil.GetSchemaGenDialog(this.Component.Site))
            {
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Called when preview data is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Arguments describing the event.</param>
        public void OnPreviewData(object sender, EventArgs e)
        {
            using (Form dialog = DesignUtil.GetPreviewDialog(this.Component.Site, this.Component))
            {
                dialog.ShowDialog();
            }
        }
    }
}
