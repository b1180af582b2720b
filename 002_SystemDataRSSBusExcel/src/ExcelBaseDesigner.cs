namespace System.Data.RSSBus.Excel
{
    using System.ComponentModel.Design;

    /// <summary>
    /// Provides the basic designer capabilities to help remove sub-components of the associated component.
    /// </summary>
    public abstract class ExcelBaseDesigner : ComponentDesigner
    {
        /// <summary>
        /// The current version of the Designer Verbs
        /// </summary>
        private DesignerVerbCollection verbs = null;

        /// <summary>
        /// The service used within this designer to track component changes.
        /// </summary>
        private IComponentChangeService changeService = null;

        /// <summary>
        /// Gets the list of designer verbs that are supported for the associated component.
        /// </summary>
        protected abstract DesignerVerbCollection GetVerbs();

        /// <summary>
        /// Gets the list of designer verbs that are supported for the current designer.
        /// </summary>
        /// <value>The designers verbs.</value>
        public override DesignerVerbCollection Verbs
        {
            get
            {
                // The verbs are built on first access and then reused, so GetVerbs runs once
                // unless it returns null.
                if (this.verbs == null)
                {
                    this.verbs = this.GetVerbs();
                }

                return this.verbs;
            }
        }

        /// <summary>
        /// Initializes this designer.
        /// </summary>
        /// <param name="component">The component.</param>
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            base.Initialize(component);
            // Without the change service, neither handler is ever called.
            this.changeService = (IComponentChangeService) this.GetService(typeof(IComponentChangeService));

            if (this.changeService != null)
            {
                // Both subscriptions must be undone in Dispose, or the service keeps this designer
                // alive and keeps calling it.
                this.changeService.ComponentRemoved += new ComponentEventHandler(this.OnComponentRemoved);
                this.changeService.ComponentChanged += new ComponentChangedEventHandler(this.OnComponentChanged);
            }
        }

        /// <summary>
        /// Releases allocated resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.changeService != null)
                {
                    // A new delegate unsubscribes correctly because delegates compare equal by
                    // target and method.
                    this.changeService.ComponentRemoved -= new ComponentEventHandler(this.OnComponentRemoved);
                    this.changeService.ComponentChanged -= new ComponentChangedEventHandler(this.OnComponentChanged);
                    this.changeService = null;
                }
            }
        }

        /// <summary>
        /// Removes an object.
        /// </summary>
        /// <param name="obj">The component to remove.</param>
        protected void RemoveObj(System.ComponentModel.IComponent obj)
        {
            // Hidden sub-components are removed along with their owner. A component whose
            // attributes match DesignTimeVisibleAttribute.Yes stays in the container.
            if (!System.ComponentModel.TypeDescriptor.GetAttributes(obj).Contains(System.ComponentModel.DesignTimeVisibleAttribute.Yes))
            {
                // Requires the component to be sited in a container.
                this.Component.Site.Container.Remove(obj);
            }
        }
        
        /// <summary>
        /// Called when a component is removed; does nothing by default.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Arguments describing the event.</param>
        protected virtual void OnComponentRemoved(object source, System.ComponentModel.Design.ComponentEventArgs e)
        {
        }

        /// <summary>
        /// Called when a component is changed; does nothing by default.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">Arguments describing the event.</param>
        protected virtual void OnComponentChanged(object source, System.ComponentModel.Design.ComponentChangedEventArgs e)
        {
        }
    }
}
