/*
 * Design-time support for the repeater. Initialize enables template editing and registers a
 * "Templates" group holding Item Template and Empty Template definitions, so the designer can edit
 * the two ITemplate properties. The group collection sits in a holder created with the designer,
 * and the designer surface shows fixed placeholder HTML.
 */
using System;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using MelmeTro;
using System.ComponentModel;

namespace QuadeRix {
    public class RepeaterDesigner : System.Web.UI.Design.WebControls.CompositeControlDesigner {
		/// <summary>Appends a byte's value to a builder; the last two arguments are not used.</summary>
		internal static System.Text.StringBuilder AppendByte<T0>(T0 builder, byte value, int key1, int key2) where T0 : class
		{
			// Append(byte) writes the decimal number, for example 65 appends "65" rather than a
			// character.
			return ((System.Text.StringBuilder)(object)builder).Append(value);
		}

        MelmeTro.api.profile_rsd.TemplateGroupsHolder groups = new MelmeTro.api.profile_rsd.TemplateGroupsHolder();

        public override System.Web.UI.Design.TemplateGroupCollection TemplateGroups {
            get {
                // The as cast gives null if the holder stores anything other than a
                // TemplateGroupCollection.
                return groups.TemplateGroups as System.Web.UI.Design.TemplateGroupCollection;
            }
        }

        public RepeaterDesigner() {
            // Creating the collection here keeps TemplateGroups non-null before Initialize adds
            // its group.
            groups.TemplateGroups = new System.Web.UI.Design.TemplateGroupCollection();
        }

        public override string GetDesignTimeHtml() {
            System.IComparable a = "<div>\r\n            <h2>RSBTemplatePanel</h2>\r\n            <span>Edit the control templates to define how feed \r\n            items are rendered.</span>\r\n         </div>";
            return (string)a;
        }

        public override void Initialize(IComponent component) {
            base.Initialize(component);
            this.SetViewFlags(System.Web.UI.Design.ViewFlags.TemplateEditing, true);
            System.Web.UI.Design.TemplateGroup group = new System.Web.UI.Design.TemplateGroup("Templates");
            // The last string names the component property being edited, so it must match the
            // public ITemplate property names on the repeater.
            MelmeTro.includes.header_rst.AddTemplate<System.Web.UI.Design.TemplateDefinition, System.Web.UI.Design.TemplateGroup>(group, new System.Web.UI.Design.TemplateDefinition(this, "Item Template", component, "ItemTemplate"), 324, 304);
            MelmeTro.includes.header_rst.AddTemplate<System.Web.UI.Design.TemplateDefinition, System.Web.UI.Design.TemplateGroup>(group, new System.Web.UI.Design.TemplateDefinition(this, "Empty Template", component, "EmptyTemplate"), 245, 129);
            groups.TemplateGroups.Add(group);
        }
    }
}
