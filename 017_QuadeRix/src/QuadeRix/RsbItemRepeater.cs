/*
 * A data-bound composite control that calls a named engine operation and renders a RepeaterItem
 * container for each item, or EmptyTemplate when none are produced. When binding,
 * CreateChildControls runs CallOperation. That builds an input item from Inputs, and from the
 * request if ReadRequest is set, registers this control as the response callback and calls
 * Operation. FireItem copies each supplied item into a new container, data-binds it and raises
 * ItemCreated. Without binding, empty containers are rebuilt, one per data-source entry. The state
 * object holds EmptyTemplate, ReadRequest, the engine and the ItemCreated handlers. Arg and its
 * converters let Inputs be written in markup as "name=value,name=value".
 */
using System;
using System.Collections;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using MelmeTro;
using System.ComponentModel;
using System.Globalization;

namespace QuadeRix {
    /// <summary>
    /// Renders an RSS feed.
    /// </summary>
    [Designer(typeof(QuadeRix.RepeaterDesigner))]
    public class RsbItemRepeater : System.Web.UI.WebControls.CompositeDataBoundControl, MelmeTro.RSBCallback {
        private System.Web.UI.ITemplate itemTemplate;
        private string operation;
        private RsbItemRepeater.Arg[] inputs;
        /// <summary>
        /// Collects the containers that AddItem creates; it is cleared at the start of each
        /// CreateChildControls pass.
        /// </summary>
        private System.Collections.ArrayList items;
        private MelmeTro.RnifportOps.WebEnd.EndState state;

        public RsbItemRepeater() {
            // The defaults are an empty Operation, ReadRequest off and an empty Inputs array, so
            // CallOperation can loop over Inputs without a null check.
            state = new MelmeTro.RnifportOps.WebEnd.EndState();
            operation = "";
            state.IsActive = false;
            inputs = new RsbItemRepeater.Arg[0];
            items = new System.Collections.ArrayList();
        }

        #region Properties
        /// <summary>
        /// The template to render when there is one or more item.
        /// </summary>
        [System.Web.UI.TemplateContainer(typeof(QuadeRix.RepeaterItem)), Browsable(false), System.Web.UI.PersistenceMode(System.Web.UI.PersistenceMode.InnerProperty)]
        public System.Web.UI.ITemplate ItemTemplate {
            get {
                return itemTemplate;
            }
            set {
                itemTemplate = value;
            }
        }
        /// <summary>
        /// The template to render when there are 0 items.
        /// </summary>
        [System.Web.UI.TemplateContainer(typeof(QuadeRix.RepeaterItem)), Browsable(false), System.Web.UI.PersistenceMode(System.Web.UI.PersistenceMode.InnerProperty)]
        public System.Web.UI.ITemplate EmptyTemplate {
            get {
                // The as cast gives null if state holds anything other than an ITemplate.
                return state.Template as System.Web.UI.ITemplate;
            }
            set {
                this.state.Template = value as System.Web.UI.ITemplate;
            }
        }
        /// <summary>
        /// Gets or sets the feed (operation) to load.
        /// </summary>
        [System.ComponentModel.DefaultValue(""), System.ComponentModel.Description("Optional operation (feed) to call.")]
        public string Operation {
            get {
                return operation;
            }
            set {
                operation = value;
            }
        }
        /// <summary>
        /// Gets or sets whether to read the request variables (form or
        /// query string).
        /// </summary>
        [System.ComponentModel.DefaultValue(false), System.ComponentModel.Description("Enables or disables reading the request. The form variables override the query string."), Browsable(true)]
        public bool ReadRequest {
            get {
                return state.IsActive;
            }
            set {
                this.state.IsActive = value;
            }
        }
        /// <summary>
        /// Adds arguments to the call.
        /// </summary>
        [Browsable(true), System.ComponentModel.TypeConverter(typeof(QuadeRix.RsbItemRepeater.ArgArrayConverter)), System.ComponentModel.Description("Inputs to pass to the operation/feed")]
        public RsbItemRepeater.Arg[] Inputs {
            get {
                return inputs;
            }
            set {
                inputs = value;
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Occurs when each feed item is rendered.
        /// </summary>
        public event EventHandler<QuadeRix.ItemEventArgs> ItemCreated {
            add {
                lock (this) {
                    // Delegate.Combine with a null first argument returns the new handler, so the
                    // first subscription works; lock(this) serializes adding and removing.
                    this.state.LoadedHandler = (EventHandler<QuadeRix.ItemEventArgs>)System.Delegate.Combine(this.state.LoadedHandler, value);
                }
            }
            remove {
                lock (this) {
                    this.state.LoadedHandler = (EventHandler<QuadeRix.ItemEventArgs>)System.Delegate.Remove(this.state.LoadedHandler, value);
                }
            }
        }
        #endregion
        /// <summary>
        /// This is called by the control framework to create child controls.
        /// The method is overriden to use the items in the data source.
        /// </summary>
        /// <param name="dataSource">The data source; when not data binding, one item is recreated for each entry.</param>
        /// <param name="dataBinding">Signals whether to create items from the
        /// MelmeTro.RSBItem results of the operation specified by the Operation property
        /// or to recreate them from the data source.</param>
        protected override int CreateChildControls(System.Collections.IEnumerable dataSource, bool dataBinding) {
            items.Clear();
            // -1 is kept when binding without an ItemTemplate. In that case no operation is called
            // and EmptyTemplate is not shown, because only a count of 0 shows it.
            int count = -1;
            if (!dataBinding) {
                count = 0;
                // The entries are ignored and only their number matters. For example, three
                // entries give three containers with null items and no events, and a count of 3.
                foreach (object entry in dataSource) {
                    count++;
                    items.Add(this.AddItem(ItemTemplate, null, false));
                }
            } else {
                if (ItemTemplate != null) {
                    this.CallOperation();
                    // The count is the number of containers added through FireItem while Call ran.
                    count = items.Count;
                }
            }
            // The empty container is added after counting, so 0 is still returned while one child
            // exists.
            if (count == 0 && EmptyTemplate != null) {
                this.AddItem(EmptyTemplate, null, false);
            }
            // CompositeDataBoundControl keeps this count and passes a data source of that length
            // when the hierarchy is recreated without binding.
            return count;
        }
        /// <summary>
        /// Raises an event for each item loaded.
        /// </summary>
        /// <param name="args"></param>
        protected void RaiseItemCreated(QuadeRix.ItemEventArgs args) {
            if (this.state.LoadedHandler != null) {
                this.state.LoadedHandler(this, args);
            }
        }
        /// <summary>
        /// Calls the operation.
        /// </summary>
        private void CallOperation() {
            // The engine is created once per control and reused on later binds.
            if (this.state.Engine == null) {
                this.state.Engine = new MelmeTro.RSBEngine();
            }
            if (ReadRequest) {
                this.state.Engine.SetInput(System.Web.HttpContext.Current);
            }
            MelmeTro.RSBItem input = (MelmeTro.RSBItem)this.state.Engine.CreateItem();
            RsbItemRepeater.Arg[] args = Inputs;
            for (int i = 0; i < args.Length; i++) {
                RsbItemRepeater.Arg arg = args[i];
                input.SetAttr(arg.Name, arg.Value);
            }
            this.state.Engine.SetInput(input);
            // The callback is registered before Call so that items produced during the call can
            // reach this control.
            this.state.Engine.SetResponseCallBack(this);
            this.state.Engine.Call(Operation);
        }
        /// <summary>
        /// Applies a template to an item, adds it to the child controls, optionally
        /// raises an event and then saves it in a list of controls.
        /// </summary>
        /// <param name="template">The template to use</param>
        /// <param name="item">The item to set inside of the template.</param>
        /// <param name="raiseEvent">If true, the event will be raised.</param>
        RepeaterItem AddItem(System.Web.UI.ITemplate template, MelmeTro.RSBItem item, bool raiseEvent) {
            RepeaterItem container = new RepeaterItem(item);
            // The template is instantiated into the container before the container joins Controls.
            // Containers that raise the event are data-bound first, so handlers see the bound
            // children and the container's Item.
            template.InstantiateIn(container);
            this.Controls.Add(container);
            if (raiseEvent) {
                container.DataBind();
                this.RaiseItemCreated(new QuadeRix.ItemEventArgs(container));
            }
            items.Add(container);
            return container;
        }
        /// <summary>
        /// Allows a feed item to be loaded during a Format event within a
        /// formatter.
        /// </summary>
        /// <param name="item"></param>
        public void FireItem(MelmeTro.RSBItem item) {
            // Requires CallOperation to have created the engine. The copy gives the container its
            // own item, so later changes to the argument do not affect it.
            MelmeTro.RSBItem copy = (MelmeTro.RSBItem)this.state.Engine.CreateItem();
            copy.CopyFrom(item);
            this.AddItem(ItemTemplate, copy, true);
        }
        /// <summary>
        /// The structure to store the name/value pairs for the Args property.
        /// </summary>
        [System.Serializable()]
        [System.ComponentModel.TypeConverter(typeof(QuadeRix.RsbItemRepeater.ArgConverter))]
        public struct Arg {
            private string _name;
            private string _value;
            /// <summary>
            /// The parameter's name.
            /// </summary>
            public string Name {
                get {
                    return _name;
                }
                set {
                    _name = value;
                }
            }
            /// <summary>
            /// The parameter's value.
            /// </summary>
            public string Value {
                get {
                    return _value;
                }
                set {
                    _value = value;
                }
            }
            /// <summary>
            /// String constructor.
            /// </summary>
            /// <param name="name"></param>
            /// <param name="value"></param>
            public Arg(string name, string value) {
                // Null becomes empty and whitespace is trimmed, for example (" a ", null) gives
                // ("a", ""); the property setters do not trim.
                _name = (name ?? "").Trim();
                _value = (value ?? "").Trim();
            }
        }
        #region ArgArrayConverter
        public class ArgArrayConverter : TypeConverter {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
                return (sourceType == typeof(System.String));
            }
            public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType) {
                if (destinationType == typeof(System.String)) {
                    RsbItemRepeater.Arg[] args = value as RsbItemRepeater.Arg[];
                    // A null or empty array becomes "", which ConvertFrom turns back into an empty
                    // array.
                    if (args == null || args.Length == 0) {
                        return string.Empty;
                    } else {
                        StringBuilder builder = new StringBuilder();
                        for (int n = 0, o = args.Length; n < o; n++) {
                            RsbItemRepeater.Arg arg = args[n];
                            if (builder.Length > 0) {
                                builder.Append(',');
                            }
                            // For example, pairs (a,1) and (b,2) give "a=1,b=2"; names and values
                            // are written as they are.
                            builder.Append(arg.Name).Append('=').Append(arg.Value);
                        }
                        return builder.ToString();
                    }
                }
                if (destinationType == typeof(RsbItemRepeater.Arg[])) {
                    return value;
                }
                throw GetConvertToException(value, destinationType);
            }
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value) {
                string text = value as string;
                if (text == null) {
                    throw GetConvertFromException(value);
                }
                if (text.Length == 0) {
                    return new RsbItemRepeater.Arg[0];
                }
                string[] pairs = text.Split(new char[]{
                            ','
                    });
                RsbItemRepeater.Arg[] args = new RsbItemRepeater.Arg[pairs.Length];
                for (int p = 0, q = pairs.Length; p < q; p++) {
                    // Each pair is split on its first '=' only, so "x=a=b" gives name "x" and
                    // value "a=b". A pair without '=' gets an empty value, and spaces are trimmed
                    // by Arg, so " a = 1 , b" gives (a,"1") and (b,"").
                    string[] parts = pairs[p].Split(new char[]{
                                '='
                        }, 2);
                    if (parts.Length > 1) {
                        args[p] = new RsbItemRepeater.Arg(parts[0], parts[1]);
                    } else {
                        args[p] = new RsbItemRepeater.Arg(parts[0], "");
                    }
                }
                return args;
            }
        }
        #endregion
        #region ArgConverter
        public class ArgConverter : TypeConverter {
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
                // An InstanceDescriptor lets designer serialization recreate an Arg by calling its
                // two-string constructor with Name and Value.
                if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor)) {
                    return true;
                } else {
                    return base.CanConvertTo(context, destinationType);
                }
            }
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType) {
                if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) && value is RsbItemRepeater.Arg) {
                    RsbItemRepeater.Arg arg = (RsbItemRepeater.Arg)value;
                    System.Reflection.ConstructorInfo constructor = typeof(RsbItemRepeater.Arg).GetConstructor(new System.Type[]{
                                    typeof(System.String),
                                    typeof(System.String)
                            });
                    if (constructor != null) {
                        return new System.ComponentModel.Design.Serialization.InstanceDescriptor(constructor, new object[]{
                                        arg.Name,
                                        arg.Value
                                });
                    }
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
            internal static int ReadIpAddress<T0>(T0 entry, short seed, short check) where T0 : nsoftware.Sys.Internal.Public.RASENTRY {
                // When seed XOR check is not 32 it returns 6 without reading entry; otherwise it
                // converts entry.ipaddr.
                if ((check ^ seed) != 32) {
                    return 6;
                }
                return ProfileManager.FromRasIpAddr(entry.ipaddr);
            }
        }
        #endregion
        #region ControlState
        internal sealed class ControlState {
            internal System.Collections.Hashtable Properties;
            internal object Context;
            internal ControlState() {
            }
        }
        #endregion
    }
}
