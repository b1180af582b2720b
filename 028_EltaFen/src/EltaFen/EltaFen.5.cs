/*
 * Provides a templated, data-bound web control that renders one template copy per fetched item,
 * plus its design-time support. On a data-binding pass the panel calls ExecuteOperation, and each
 * item delivered through the FireItem callback is copied into a fresh object, wrapped in an
 * RSBItemContainer, bound and announced through ItemCreated. On postback the base class replays
 * the stored item count, and the panel rebuilds that many containers with no data items or events.
 * When either path yields zero items, the empty template is shown instead. Operation inputs are
 * held as Arg pairs, converted to and from a "name=value,name=value" string, and to constructor
 * calls for designer serialization.
 */
using System;
using System.Collections;
using System.Web;
using System.Security.Principal;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using MelmeTro;
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using System.Management;
using System.Text;
using System.Runtime.CompilerServices;

namespace EltaFen
{
    /// <summary>
    /// Gives the panel template editing in the designer, exposing Item Template and Empty Template
    /// in one group bound to the panel's ItemTemplate and EmptyTemplate properties.
    /// </summary>
    public class RSBTemplatePanelDesigner : CompositeControlDesigner
    {
        /// <summary>
        /// Filled once by Initialize, and TemplateGroups returns this same collection, so it is
        /// empty until Initialize has run.
        /// </summary>
        TemplateGroupCollection tgpc;

        public RSBTemplatePanelDesigner()
        { 
            this.tgpc = new TemplateGroupCollection();
        }

        /// <summary>
        /// Returns fixed markup, so the design surface never shows rendered feed items.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            return "<div>\r\n" +
                    "            <h2>RSBTemplatePanel</h2>\r\n" +
                    "            <span>Edit the control templates to define how feed \r\n" +
                    "            items are rendered.</span>\r\n" +
                    "         </div>";
        }

        public override TemplateGroupCollection TemplateGroups
        {
            get 
            {
                return this.tgpc;
            }
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            // Template editing must be switched on for the designer to offer the groups listed in
            // TemplateGroups.
            this.SetViewFlags(ViewFlags.TemplateEditing, true);

            TemplateGroup tgp = new TemplateGroup("Templates");
            // The last argument names the property on the component that receives the edited
            // template, so these strings must match the ItemTemplate and EmptyTemplate property
            // names.
            tgp.AddTemplateDefinition(new TemplateDefinition(this, "Item Template", component, "ItemTemplate"));
            tgp.AddTemplateDefinition(new TemplateDefinition(this, "Empty Template", component, "EmptyTemplate"));

            tgpc.Add(tgp);
        }
    }

    [Designer(typeof(RSBTemplatePanelDesigner))]
    public partial class RSBTemplatePanel : CompositeDataBoundControl, MelmeTro.RSBCallback
    {
        /// <summary>
        /// Holds the item template, the ReadRequest flag, the Inputs array and the ItemCreated
        /// handlers; several public members are thin wrappers over it.
        /// </summary>
        private ControlStateCodec.ControlState state;
        /// <summary>
        /// Supplies the fresh RSBItem objects that FireItem copies each fetched item into.
        /// </summary>
        private BufferSink itemFactory;

#region Control Properties

        [Browsable(false),
        TemplateContainer(typeof(RSBItemContainer)),
        PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate ItemTemplate
        {
            get {
                // Returns null when the stored template is not an ITemplate, and with a null
                // template a data-binding pass skips the operation entirely.
                return state.Template as ITemplate;
                }
            set
            {
                state.Template = value;
            }
        }

        private ITemplate _EmptyTemplate;
        [Browsable(false),
        TemplateContainer(typeof(RSBItemContainer)),
        PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate EmptyTemplate
        {
            get {
                return _EmptyTemplate;
            }
            set
            {
                _EmptyTemplate = value;
            }
        }
        
        private string _Operation = "";
        [DefaultValue(""), 
        Description("Optional operation (feed) to call.")]
        public string Operation
        {
            get {
                return _Operation;
            }
            set {
                _Operation = value;
            }
        }

        [DefaultValue(false),
        Description("Enables or disables reading the request. The form variables override the query string."),
        Browsable(true)]
        public bool ReadRequest
        {
            get { return state.IsEnabled; }
            set { state.IsEnabled = value; }
        }

        [
        Description("Inputs to pass to the operation/feed"), 
        TypeConverter(typeof(FeedArgumentArrayConverter)),
        Browsable(true)]
        public Arg[] Inputs
        {
            // The constructor seeds an empty array, so Inputs is non-null unless null is assigned.
            get { return (Arg[])state.Arguments; }
            set { state.Arguments = value as Arg[]; }
        }

        [Serializable]
        [TypeConverter(typeof(FeedArgumentConverter))]
        public struct Arg
        {
            private string _name;
            private string _value;
            public string Name { get { return _name; } set { _name = value; } }
            public string Value { get { return _value; } set { _value = value; } }

            /// <summary>
            /// A null name or value becomes empty and the value is trimmed, but the name is not:
            /// Arg(" id ", " 7 ") stores Name " id " and Value "7". Setting the properties directly
            /// skips this normalization.
            /// </summary>
            public Arg(string name, string val)
            {
                _name = (name == null ? "" : name);
                _value = (val == null ? "" : val).Trim();
            }
        }

        /// <summary>
        /// Lets the property grid edit Inputs as one string of comma-separated name=value pairs.
        /// </summary>
        public class FeedArgumentArrayConverter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return (sourceType == typeof(string));
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    Arg[] nva = value as Arg[];

                    // Null and empty arrays both serialize to an empty string, which ConvertFrom
                    // turns back into an empty array.
                    if (nva == null || nva.Length == 0)
                    {
                        return string.Empty;
                    }
                    StringBuilder sb = new StringBuilder();
                    // Example: {city, Oslo} and {n, 5} give "city=Oslo,n=5".
                    foreach (Arg p in nva)
                    {
                        if (sb.Length > 0)
                            sb.Append(',');

                        string p1 = p.Name;
                        string p2 = p.Value;

                        sb.Append(p1);
                        sb.Append('=');
                        sb.Append(p2);
                    }
                    return sb.ToString();
                }
                if (destinationType == typeof(Arg[]))
                {
                    // The value is already the requested type, so the same array is returned.
                    return value;    
                }
                // Any other target type throws NotSupportedException through the base helper.
                throw GetConvertToException(value, destinationType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                string serializedstr = value as string;
                
                // Only strings are accepted, matching CanConvertFrom.
                if (serializedstr == null)
                    throw GetConvertFromException(value);

                if (serializedstr.Length == 0)
                {
                    return new Arg[0];
                }

                // Each comma-separated piece becomes one Arg, in order, so the output length
                // equals the number of pieces, empty pieces included.
                string[] serializedParams = serializedstr.Split(',');

                Arg[] outarry = new Arg[serializedParams.Length];

                for (int i = 0; i < serializedParams.Length; i++)
                {
                    // Only the text before the first '=' and between the first and second '=' is
                    // used: "city=Oslo,n" gives (city, Oslo) and (n, ""), and "q=a=b" gives (q,
                    // a). The Arg constructor then trims each value.
                    string[] parampair = serializedParams[i].Split('=');

                    if (parampair.Length > 1)
                    {
                        outarry[i] = new Arg(parampair[0], parampair[1]);
                    }
                    else
                    {
                        outarry[i] = new Arg(parampair[0], "");
                    }
                }

                return outarry;
            }

            public FeedArgumentArrayConverter() { }
        }

        /// <summary>
        /// Lets the designer persist each Arg as a call to its two-string constructor when
        /// serializing Inputs to code.
        /// </summary>
        public class FeedArgumentConverter : TypeConverter
        {
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(InstanceDescriptor))
                {
                    return true;
                }
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(InstanceDescriptor) && value is Arg)
                {
                    Arg arg = (Arg)value;
                    // Looked up by signature; if it is not found, the base conversion handles the
                    // request instead.
                    ConstructorInfo ctor = typeof(Arg).GetConstructor(new Type[] { typeof(string), typeof(string) });
                    if (ctor != null)
                    {
                        // Because Name and Value are passed back through the constructor, the
                        // generated code normalizes and trims them again when it runs.
                        return new InstanceDescriptor(ctor, new object[] { arg.Name, arg.Value });
                    }
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }

            public FeedArgumentConverter() { }
        }

#endregion

#region Events
        
        /// <summary>
        /// Handlers are stored in the shared control state rather than in a field of this class;
        /// Synchronized locks on the panel instance while adding or removing.
        /// </summary>
        public event EventHandler<RSBItemEventArgs> ItemCreated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { state.Changed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { state.Changed -= value; }
        }

        /// <summary>
        /// Call the item event if one was defined
        /// </summary>
        protected void RaiseItemCreated(RSBItemEventArgs args)
        {
            // With no subscribers the event is skipped.
            if (state.Changed != null)
            {
                state.Changed(this, args);
            }
        }

#endregion

#region Privates


        /// <summary>
        /// Sets ReadRequest off, Inputs to an empty array and the item list empty before any
        /// property is set from markup.
        /// </summary>
        public RSBTemplatePanel() 
        {
            this.state = new ControlStateCodec.ControlState();
            this._Operation = "";
            this.state.IsEnabled = false;
            this.state.Arguments = new Arg[0];
            this._Items = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Containers created in the current CreateChildControls pass; cleared at its start and
        /// used on binding to count the items produced by ExecuteOperation.
        /// </summary>
        private System.Collections.ArrayList _Items;

        /// <summary>
        /// The base class keeps the returned count in view state; on postback it calls this method
        /// with dataBinding false and a source yielding that many entries, so the loop below
        /// rebuilds the same number of containers.
        /// </summary>
        protected override int CreateChildControls(System.Collections.IEnumerable dataSource, bool dataBinding)
        {
            this._Items.Clear();

            // Stays -1 when binding with no ItemTemplate; on postback it counts the recreated
            // items, so a bind that produced zero items shows the empty template again.
            int numberOfItems = -1;

            // Read item data
            if (!dataBinding)
            {
                // Recreated containers get no data item and raise no ItemCreated, so their child
                // controls restore content from view state rather than being bound.
                numberOfItems = 0;
                foreach (object o in dataSource)
                {
                    numberOfItems++;
                    // Write out the item
                    this._Items.Add(this.CreateControlHierarchy(this.ItemTemplate, null, false));
                }
            }
            else
            {
                if (this.ItemTemplate != null)
                {
                    // Any containers added to _Items during this call, for example through
                    // FireItem, make up the count.
                    ExecuteOperation();
                    numberOfItems = this._Items.Count;
                }
            }

            if (numberOfItems == 0)
            {
                // Create no data surface
                if (this.EmptyTemplate != null)
                {
                    // The empty-template container is not counted, so the returned value stays 0
                    // and a postback shows the empty template again.
                    this.CreateControlHierarchy(this.EmptyTemplate, null, false);
                }
            }

            return numberOfItems;
        }

        /// <summary>
        /// The template is instantiated into the container, which is added to Controls before
        /// binding so data-binding expressions run inside the live control tree. With arise true it
        /// binds and raises ItemCreated; either way the container is appended to _Items. Template
        /// must not be null.
        /// </summary>
        private RSBItemContainer CreateControlHierarchy(ITemplate Template, MelmeTro.RSBItem item, bool arise)
        {
            //Create a new item
            RSBItemContainer _Item = new RSBItemContainer(item);

            // Add the item to the control
            Template.InstantiateIn(_Item);
            this.Controls.Add(_Item);

            if (arise == true) 
            {
                _Item.DataBind();
                this.RaiseItemCreated(new RSBItemEventArgs(_Item));
            }

            this._Items.Add(_Item);

            return _Item;
        }

#endregion

#region Data Binding

        /// <summary>
        /// The callback fires after each data fetch.
        /// </summary>
        public void FireItem(RSBItem item)
        {
            // A fresh object is taken on each call and filled by CopyFrom, so each container keeps
            // its own item rather than the instance the caller passed in.
            object o = itemFactory.MyNewItem();

            (o as RSBItem).CopyFrom(item);

            this.CreateControlHierarchy(this.ItemTemplate, (o as RSBItem), true);
        }
#endregion

    }

    /// <summary>
    /// Carries the container just bound, so ItemCreated handlers can reach its controls and
    /// DataItem.
    /// </summary>
    public class RSBItemEventArgs : EventArgs
    {
        private RSBItemContainer _Item;
        public RSBItemContainer Item
        { get { return _Item; } }

        public RSBItemEventArgs(RSBItemContainer item) { _Item = item; }
    }

    /// <summary>
    /// Naming container for one item, so controls from the template get unique IDs per item; hidden
    /// from the toolbox because the panel creates it.
    /// </summary>
    [ToolboxItem(false)]
    public class RSBItemContainer : System.Web.UI.Control, INamingContainer
    {
        private RSBItem _Item;
        /// <summary>
        /// Null for containers rebuilt on postback and for the empty template, so the accessors
        /// below throw NullReferenceException there.
        /// </summary>
        public RSBItem DataItem { get { return _Item; } set { _Item = value; } }

        #region Indexer
        public string this[string s]
        {
            get
            {
                // Uses as, so a non-string attribute gives null, whereas GetAttributeValue casts
                // and throws InvalidCastException on a non-string value.
                return this.DataItem.GetAttr(s) as string;
            }
        }

        public string GetAttributeValue(string s, int i)
        {
            return (string)this.DataItem.GetAttr(s, i);
        }


        public int GetAttributeCount(string s)
        {
            return DataItem.GetAttrCount(s);
        }
     #endregion

        public RSBItemContainer(RSBItem item)
        { 
            this._Item = item;
        }


   }

}
