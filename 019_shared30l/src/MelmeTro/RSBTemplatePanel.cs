/*
 * Hosts an ASP.NET data-bound panel that runs a named feed through an RSBEngine and renders one
 * templated child control per item the engine sends back. On a binding pass, CreateChildControls
 * calls ExecuteRSB, which passes the request (optionally) and the InputArgs to the engine,
 * registers the panel as its callback and calls Feed. The engine then calls FireItem for each
 * result item, and that builds an RSBDataItem from ItemTemplate, data-binds it and raises
 * ItemCreated. The children list is shared state: it is cleared at the start of each pass and read
 * for the item count after the engine call returns. The two converters let designers persist
 * InputArgs, and the designer class exposes both templates for editing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Collections;
using MelmeTro.BeldeVio;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using MelmeTro;


namespace MelmeTro
{
	/// <summary>
	/// Composite data-bound control that also serves as the engine's item callback, so engine
	/// results arrive through FireItem and not through the usual data source enumeration.
	/// </summary>
	[Designer(typeof(RSBTemplatePanelDesigner))]
	public class RSBTemplatePanel : CompositeDataBoundControl, RSBCallback
	{

		/// <summary>
		/// Both templates are instantiated inside an RSBDataItem, so template markup can index item
		/// attributes by name through that container.
		/// </summary>
		private ITemplate itemTemplate = null;
		private ITemplate emptyTemplate = null;

		private string feed = "";
		private bool readRequestParams = false;
		/// <summary>
		/// Starts as an empty array, so by default ExecuteRSB copies no attributes into the input
		/// item.
		/// </summary>
		private Arg[] inputArgs = new Arg[] {} ;
		/// <summary>
		/// Holds every RSBDataItem created in the current pass; after the engine call, its count
		/// becomes the item count returned from CreateChildControls.
		/// </summary>
		private ArrayList children = new ArrayList();
		/// <summary>
		/// Created on first use in ExecuteRSB and then kept, so FireItem can use it to create
		/// copies during the same call.
		/// </summary>
		private RSBEngine eng = null;
		private EventHandler<RSBItemEventArgs> itemCreated;

		/// <summary>
		/// Make this instance's layout available to the IDE.
		/// </summary>
		[
		Browsable(false),
		TemplateContainer(  typeof( RSBDataItem ) ),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public ITemplate ItemTemplate
		{
			get { return itemTemplate ; }
			set { itemTemplate = value; }
		}

		[
		TemplateContainer( typeof(RSBDataItem) ),
		Browsable(false),
		PersistenceMode( PersistenceMode.InnerProperty )
		]
		public ITemplate EmptyTemplate
		{
			get { return emptyTemplate; }
			set { emptyTemplate = value; } 
		}


		[
		DefaultValue( "" ),
		Description( "Optional operation (feed) to call."),
		]
		public string Feed
		{
			get { return feed; }
			set { feed = value; }
		}

		[
		DefaultValue( false ),
		Browsable( true ),
		Description( "Enables or disables reading the request. The form variables override the query string."),
		]
		public bool ReadRequestParams
		{
			get { return readRequestParams; }
			set { readRequestParams = value; }
		}


		[
		Browsable( true ),
		TypeConverter( typeof(ArgArrayTypeConverter) ),
		Description( "Inputs to pass to the operation/feed" ),
		]
		public Arg[] InputArgs
		{
			get { return inputArgs; }
			set { inputArgs = value; }
		}

		/// <summary>
		/// A struct to hold a pair of string's (which represent object name and value).
		/// Used to pass a custom list of args.
		/// </summary>
		[Serializable(), TypeConverter(typeof(ArgConverter))]
		public struct Arg 
		{
			private string _name ; 
			private string _value; 

			public string Name {
				get {
					return _name;
				}
				set {
					_name = value;
				}
			}

			public string Value {
				get {
					return _value;
				}
				set {
					_value = value;
				}
			}

			/// <summary>
			/// Null becomes an empty string and both parts are trimmed, so new Arg(null, " x ")
			/// gives Name "" and Value "x"; the property setters do no trimming.
			/// </summary>
			public Arg(string name, string value)
			{
				_name = (name ?? "").Trim();
				_value = (value ?? "").Trim();
			}
		}

		/// <summary>
		/// Converts InputArgs to and from a comma-separated list of name=value pairs, so the array
		/// can be written as a single attribute string.
		/// </summary>
		public class ArgArrayTypeConverter : TypeConverter
		{
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
				return (sourceType == typeof(string));
			}

			/// <summary>
			/// Joins the pairs with commas, so { (a,1), (b,2) } becomes "a=1,b=2"; a null or empty
			/// array becomes "", and the string form reads back the same only when names and values
			/// contain no ',' or '='.
			/// </summary>
			public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) 
			{
				if (destinationType == typeof(string))
				{
					Arg[] arr;
	
					arr = value as Arg[];
					if (arr == null || arr.Length == 0)
					{
						return string.Empty;
					}
					else
					{
						StringBuilder sb;
						
						sb = new StringBuilder();
						foreach (Arg fld in arr)
						{
							if (sb.Length > 0)
								sb.Append( ',' );
							sb.Append( fld.Name ).Append( '=' ).Append( fld.Value );
						}

						return sb.ToString() ;
					}
				}
				else if (destinationType == typeof(Arg[]))
				{
					return value;
				}

				throw GetConvertToException(value, destinationType);
			}

			/// <summary>
			/// Splits on ',' and then on '='. For example, "a=1, b" gives Arg("a","1") and
			/// Arg("b",""), because the Arg constructor trims " b", and "x=y=z" keeps only "x" and
			/// "y". An empty string gives an empty array, and a value that is not a string throws.
			/// </summary>
			public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) 
			{
				string s;

				s = value as string; 
				if (s == null)
					throw GetConvertFromException(value);

				if (s.Length == 0)
				{
					return new Arg[0];
				}
				else
				{
					string[] list;
					Arg[] result;

					list = s.Split(',');

					result = new Arg[list.Length];
					for(int i = 0; i < list.Length; i++)
					{
						string[] parts;

						parts = list[i].Split( '=' );
						if (parts.Length > 1)
						{
							result[i] = new Arg( parts[0], parts[1] );
						}
						else
						{
							result[i] = new Arg( parts[0], "" );
						}
					}

					return result;
				}
			}

			internal static string GetUriPart(Uri uri, int key1, int key2)
			{
				return (key1 ^ key2) == 14 ? uri.Query : uri.AbsolutePath;
			}

			internal static bool IsAbsolute(Uri uri, int key1, int key2)
			{
				return uri.IsAbsoluteUri;
			}

			internal static byte[] GetIntBytes(int value, int key1, int key2)
			{
				return BitConverter.GetBytes(value);
			}
		}

		/// <summary>
		/// Lets the designer write a single Arg into generated code as a call to its (name, value)
		/// constructor.
		/// </summary>
		public class ArgConverter : TypeConverter
		{
			/// <summary>
			/// Overrides <see cref="System.ComponentModel.TypeConverter.CanConvertTo"/>.
			/// </summary>
			public override bool CanConvertTo(
				ITypeDescriptorContext context, 
				Type destinationType) {
				if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor)) {
					return true;
				} else {
					return base.CanConvertTo(context, destinationType);
				}
			}

			/// <summary>
			/// Overrides <see cref="System.ComponentModel.TypeConverter.ConvertTo"/>.
			/// </summary>
			public override object ConvertTo(
				ITypeDescriptorContext context, 
				System.Globalization.CultureInfo culture,
				object value, 
				Type destinationType) {
				// The InstanceDescriptor pairs the two-string constructor with the current Name
				// and Value; if either check fails, the base converter handles the request.
				if((destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor)) && (value is Arg)) {
					Arg s = (Arg) value;
					System.Reflection.ConstructorInfo ctor = typeof(Arg).GetConstructor(
						new Type[] {typeof(string), typeof(string)});
					
					if(ctor != null) {
						return new System.ComponentModel.Design.Serialization.InstanceDescriptor(
							ctor,
							new object[]{s.Name, s.Value});
					}
				}
				
				return base.ConvertTo(context, culture, value, destinationType);
			}

			internal static int FindIndex(string text, string value, int startIndex, int key1, int key2)
			{
				return text.IndexOf(value, startIndex);
			}

			internal static IWebProxy GetRequestProxy(WebRequest request, int key1, int key2)
			{
				return request.Proxy;
			}
		}


		/// <summary>
		/// Add and remove are synchronized, so concurrent subscribers cannot lose each other's
		/// handlers during Delegate.Combine or Delegate.Remove.
		/// </summary>
		public event EventHandler<RSBItemEventArgs> ItemCreated {
			[System.Runtime.CompilerServices.MethodImpl
						(System.Runtime.CompilerServices.MethodImplOptions.Synchronized) ]
			add { itemCreated = (EventHandler<RSBItemEventArgs>) System.Delegate.Combine(itemCreated, value); }
			[System.Runtime.CompilerServices.MethodImpl
						(System.Runtime.CompilerServices.MethodImplOptions.Synchronized) ]
			remove { itemCreated = (EventHandler<RSBItemEventArgs>) System.Delegate.Remove(itemCreated, value); }
		}

		/// <summary>
		/// The return value is the item count. On a non-binding pass it is the number of placeholders;
		/// otherwise it is -1 when ItemTemplate is null, and it is 0 when the
		/// feed returned nothing. Only 0 adds the empty template.
		/// </summary>
		protected override int CreateChildControls( System.Collections.IEnumerable dataSource, bool dataBinding )
		{
			// Clearing first keeps the count from including controls left over from an earlier
			// pass.
			children.Clear();

			int count = -1;
			// When the control is rebuilt without binding, the data source is only counted, and
			// each entry gets a template instance with no data that is never data-bound.
			if (!dataBinding)
			{
				// create fake rows to render
				count = 0;
				foreach ( System.Object item in dataSource )
				{
					count++;
					children.Add( CreateDataItem( ItemTemplate, null, false ) );
				}
			}
			else
			{
				if (ItemTemplate != null)
				{
					// The count read right after this call depends on the engine having called
					// FireItem once for each item while Call was running; with no ItemTemplate, no
					// call is made and -1 is returned.
					ExecuteRSB();
					count = children.Count;
				}
			}

			// A count of 0 comes either from an empty placeholder source or from a feed that fired
			// no items, and in both cases EmptyTemplate is shown in place of items.
			if (count == 0 && EmptyTemplate != null)
			{
				CreateDataItem( EmptyTemplate, null, false );
			}

			return count;
		}

		protected void OnRSBDataItem( RSBItemEventArgs e )
		{
			if (itemCreated != null)
				itemCreated( this, e );
		}

		/// <summary>
		/// Invokes the underlying RSB engine
		/// </summary>
		private void ExecuteRSB( )
		{
			RSBItem dataItem;
			Arg tempArg ;

			if (eng == null)
				eng = new RSBEngine();

			// set the "request" variable
			if (ReadRequestParams)
				eng.SetInput( HttpContext.Current.Request );

			// The request, when enabled, and then this item built from InputArgs are both passed
			// to the engine through SetInput, in that order, before the feed runs.
			dataItem = eng.CreateItem();
			foreach (Arg temp in InputArgs)
			{
				tempArg = temp;
				dataItem.SetAttr( tempArg.Name, tempArg.Value );
			}

			eng.SetInput( dataItem );
			// The callback must be registered before Call, because items reach the panel only
			// through FireItem.
			eng.SetResponseCallBack( this );			// callback for each item!

			eng.Call( Feed );
		}


		/// <summary>
		/// The new container is added to Controls before any binding, so binding runs while it is
		/// already in the panel's control tree; it is also added to children, which supplies the
		/// count.
		/// </summary>
		private RSBDataItem CreateDataItem( ITemplate template, RSBItem data, bool databind )
		{
			RSBDataItem temp;

			temp = new RSBDataItem( data ) ;
			template.InstantiateIn( temp );
			
			Controls.Add( temp );
			// ItemCreated is raised only after DataBind, so handlers see bound values; data-less
			// placeholders are never bound, because their DataItem is null and the indexers would
			// fail.
			if (databind)
			{
				temp.DataBind();
				OnRSBDataItem( new RSBItemEventArgs( temp ) );
			}
			children.Add( temp );
			
			return temp;
		}


		#region RSBCallback Members

		/// <summary>
		/// Copies the item into a fresh engine item before building the control, so the bound
		/// container keeps its own item and not the one the engine passed in.
		/// </summary>
		public void FireItem(RSBItem item)
		{
			RSBItem temp;

			temp = eng.CreateItem();

			temp.CopyFrom( item  );
			RSBDataItem control = CreateDataItem( ItemTemplate, temp, true );
		}
		#endregion

		internal static string CombinePath(string path1, string path2, int key1, int key2)
		{
			return Path.Combine(path1, path2);
		}
	}

	/// <summary>
	/// Carries the freshly bound RSBDataItem to ItemCreated handlers.
	/// </summary>
	public class RSBItemEventArgs : EventArgs
	{
		private RSBDataItem item;

		public RSBDataItem Item {
			get {
				return item;
			}
		}

		public RSBItemEventArgs(RSBDataItem item)
		{
			this.item = item;
		}

		internal static int CompareValues(string first, string second, int key1, int key2)
		{
			return first.CompareTo(second);
		}

		internal static WebRequest CreateRequest(Uri uri, int key1, int key2)
		{
			return WebRequest.Create(uri);
		}

		internal static HttpCookieCollection GetCookies(HttpResponse response, int key1, int key2)
		{
			return response.Cookies;
		}

		internal static void SetCapacity(StringBuilder builder, int capacity, int key1, int key2)
		{
			builder.Capacity = capacity;
		}
	}

	/// <summary>
	/// Naming container for one template instance; template expressions read attributes through its
	/// indexers, which pass straight to DataItem.
	/// </summary>
	[ToolboxItem(false)]
	public class RSBDataItem : Control, INamingContainer
	{
		private RSBItem item;

		public RSBItem DataItem
		{
			get
			{
				return item;
			}
			set
			{
				item = value;
			}
		}

		public string this[string name]
		{
			get
			{
				return DataItem.GetAttr(name);
			}
		}

		/// <summary>
		/// Reads the value at the given position of an attribute with several values; GetAttrCount
		/// gives how many positions there are.
		/// </summary>
		public string this[string name, int index]
		{
			get
			{
				return DataItem.GetAttr(name, index);
			}
		}

		public int GetAttrCount(string name)
		{
			return DataItem.GetAttrCount(name);
		}

		public RSBDataItem(RSBItem item)
		{
			this.item = item;
		}

		internal static IAsyncResult BeginRequestStream(WebRequest request, AsyncCallback callback, object state, int key1, int key2)
		{
			return request.BeginGetRequestStream(callback, state);
		}

		internal static bool WaitForHandle(WaitHandle handle, int key1, int key2)
		{
			return handle.WaitOne();
		}

		internal static DateTime GetLastWriteTime(string path, int key1, int key2)
		{
			return File.GetLastWriteTime(path);
		}
	}

	/// <summary>
	/// Design-time support that turns on template editing and offers one "Templates" group for
	/// editing both templates.
	/// </summary>
	public class RSBTemplatePanelDesigner : System.Web.UI.Design.WebControls.CompositeControlDesigner
	{
		private System.Web.UI.Design.TemplateGroupCollection templateCollection;

		public override System.Web.UI.Design.TemplateGroupCollection TemplateGroups
		{
			get { return templateCollection; }
		}

		public RSBTemplatePanelDesigner()
		{
			templateCollection = new System.Web.UI.Design.TemplateGroupCollection(); 
		}

		public override string GetDesignTimeHtml() 
		{
			string html = @"<div>
            <h2>RSBTemplatePanel</h2>
            <span>Edit the control templates to define how feed 
            items are rendered.</span>
         </div>";

			return html;
		}

		/// <summary>
		/// Each TemplateDefinition is bound by property name to ItemTemplate or EmptyTemplate on
		/// the component, so those strings must match the panel's property names.
		/// </summary>
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			base.Initialize(component);

			SetViewFlags(
				System.Web.UI.Design.ViewFlags.TemplateEditing, true);

			System.Web.UI.Design.TemplateGroup headerCollection =

				new System.Web.UI.Design.TemplateGroup("Templates");

			headerCollection.AddTemplateDefinition(
				new System.Web.UI.Design.TemplateDefinition(this, 
				"Item Template", component, "ItemTemplate"));
			headerCollection.AddTemplateDefinition(
				new System.Web.UI.Design.TemplateDefinition(this, 
				"Empty Template", component, "EmptyTemplate"));

			templateCollection.Add(headerCollection);
		}

		internal static int CompareOrdinalText(string first, string second, int key1, int key2)
		{
			return string.CompareOrdinal(first, second);
		}
	}
}
