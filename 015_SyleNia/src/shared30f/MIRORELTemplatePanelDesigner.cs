/*
 * Gives the template panel control its design-time behaviour: a fixed HTML placeholder in place of
 * live rendering, and one template group, "Templates", that exposes the Item and Empty templates
 * for editing.
 */
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;

namespace shared30f {
    class MIRORELTemplatePanelDesigner : CompositeControlDesigner {
        TemplateGroupCollection templateGroups;
        public override TemplateGroupCollection
            TemplateGroups {
            get { return templateGroups as TemplateGroupCollection; }
        } public MIRORELTemplatePanelDesigner() { templateGroups = new TemplateGroupCollection(); }
        public override string GetDesignTimeHtml() { return "<div>\r\n            <h2>MIRORELTemplatePanel</h2>\r\n            <span>Edit the control templates to define how feed \r\n            items are rendered.</span>\r\n         </div>"; }
        /// <summary>
        /// Template editing is switched on after base initialization. The group built here is the
        /// only entry in the collection that TemplateGroups returns.
        /// </summary>
        public override void Initialize(System.ComponentModel.IComponent component) {
            base.Initialize(component);
            SetViewFlags(ViewFlags.TemplateEditing, true);
            TemplateGroup item = new TemplateGroup("Templates");
            // The last argument names the control property that this template definition reads and
            // writes.
            item.AddTemplateDefinition(new TemplateDefinition(this, "Item Template", component, "ItemTemplate"));
            item.AddTemplateDefinition(new TemplateDefinition(this, "Empty Template", component, "EmptyTemplate"));
            templateGroups.Add(item as TemplateGroup);
        }
    }
}
