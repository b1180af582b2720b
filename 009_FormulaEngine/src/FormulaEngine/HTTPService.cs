/*
 * Serves feed requests by keeping per-request state and turning request input into output
 * settings. FeedProvider holds the engine's base path, store name and background managers, and
 * CreateContext builds a FeedContext wrapped in a ScriptContext. ApplyParameters or ApplyItem then
 * fill the "_input" item and call ApplyFormatDirectives, which turns '@'-prefixed names into
 * fields of OutputOptions. FeedContext keeps stacks of input, output, current item and handler
 * that Execute pushes before running a named request and pops afterwards. ResponseWriter writes
 * the prepared bytes or an error text to the response stream, InfoDirective builds an info
 * definition from a script node, and FeedItem2 exposes an AttributeItem as an RSBItem with a
 * writable flag.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using MelmeTro;
using Microsoft.SharePoint;

namespace FormulaEngine
{
	/// <summary>
	/// Output sink for a context: ApplyItem and Complete do nothing, so bytes reach the response
	/// only through WriteResponse or WriteError.
	/// </summary>
	internal sealed class ResponseWriter : FeedWriterBase, IFeedHost
	{
		public void ApplyItem(FeedContext rsbContext, AttributeItem srcItem)
		{
		
		}
		
		/// <summary>
		/// Writes the whole ContentBytes buffer from OutputOptions in one call and then flushes it.
		/// Nothing is written when either the stream or the buffer is null. An IOException is
		/// rethrown as an RSBException with code "rsb:write_response", so callers only have to
		/// handle one exception type.
		/// </summary>
		public void WriteResponse(FeedContext rsbContext)
		{
			byte[] b = rsbContext.OutputOptions.ContentBytes;
			try
			{
				if (rsbContext.ResponseStream != null && b != null) {
					rsbContext.ResponseStream.Write(b);
					rsbContext.ResponseStream.Flush ();
				}
			}
			catch(System.IO.IOException counter)
			{
				throw new RSBException("rsb:write_response", "The MelmeTro Engine failed to write to the response because of the following error. " + CodedException.GetExceptionMessage(counter));
			}
		}
		
		/// <summary>
		/// Writes the text "ERROR:" followed by the exception message, converted to bytes, and
		/// flushes. Nothing is written when the stream or the exception is null, and write failures
		/// are wrapped in the same way as in WriteResponse.
		/// </summary>
		public void WriteError(FeedContext rsbContext, RSBException ex)
		{
			try
			{
				if (rsbContext.ResponseStream != null && ex!=null) 
				{
					rsbContext.ResponseStream.Write(TextConverter.StringToBytes("ERROR:"+CodedException.GetExceptionMessage(ex)));
					rsbContext.ResponseStream.Flush ();
				}
			}
			catch(System.IO.IOException counter)
			{
				throw new RSBException("rsb:write_response", "The MelmeTro Engine failed to write to the response because of the following error. " + CodedException.GetExceptionMessage(counter));
			}
		}
		
		public void Complete(FeedContext rsbContext)
		{
			
		}
		
	}
	
	
	/// <summary>
	/// Handler for an info keyword node. The constructor does all the work: it reads the node's
	/// attributes, builds an rsb:info XML string and loads it into the OperationInfo that GetOutput
	/// returns.
	/// </summary>
	internal sealed class InfoDirective : ElementHandlerBase
	{
		/// <summary>
		/// Script node this directive was built from; its ordinal is used by ApplyTo and its
		/// document is used to resolve the definition's file name.
		/// </summary>
		XmlNode tree=null;

		private string desc="";
		private OperationInfo certBuffer=null;
		private string keywords="";
		private string title="";
		/// <summary>
		/// Keeps "list" when the node has no treatas attribute; every other field defaults to an
		/// empty string.
		/// </summary>
		private string treatAs="list";
		private string url="";
		private string properties="";

		
		public InfoDirective(XmlNode node)
		{
			this.tree = node;
			
			int counter = 0;
			KeywordFactory.CreateHandler (tree.GetParent ());
			ArrayListCursor enum1 = tree.attributes.CreateCursor();
			while(enum1.IsAtEnd()) 
			{
				XmlAttribute2 attr = (XmlAttribute2)enum1.NextItem();
				string name=attr.GetLocalName();
				string value=attr.GetValue();
				
				// The first matching test wins. desc, title and url match by case-sensitive
				// prefix, so "description" sets desc. treatas and keywords must match exactly,
				// ignoring case, and any name beginning with "prop" in any case sets properties.
				// Any other attribute throws a LocatedScriptException tied to the node.
				if (name.StartsWith ("desc")) this.desc=value;
				else if (name.StartsWith("title")) this.title=value;
				else if (name.StartsWith("url")) this.url=value;
				else if (name.ToLower().Equals("treatas")) this.treatAs=value;
				else if (name.ToLower().Equals("keywords")) this.keywords=value;
				else if(name.ToLower().StartsWith("prop")) this.properties=value;
				else
					throw new LocatedScriptException("rsb:info", "Attribute "+name+" is not recognized by Info keyword.", tree);
				
				counter++;
			}
			
			try
			{
				// Each value goes through SecurityElement.Escape so quotes, ampersands and angle
				// brackets cannot break the generated XML; for example, a title of a"b is written
				// as a&quot;b.
				string result="<rsb:info description=\""+System.Security.SecurityElement.Escape(this.desc)+"\" keywords=\""+System.Security.SecurityElement.Escape(this.keywords)+"\" title=\""+System.Security.SecurityElement.Escape(this.title)+"\" treatas=\""+System.Security.SecurityElement.Escape(treatAs)+"\" url=\""+System.Security.SecurityElement.Escape(url)+"\" properties=\""+System.Security.SecurityElement.Escape(properties)+"\">";
				ObjectList3 c=this.tree.GetChildren();
				enum1=c.CreateCursor();
				while(enum1.IsAtEnd()) 
				{
					XmlNode node=(XmlNode)enum1.NextItem();
					// Only children whose userData is a PrintRule add text; other children are
					// ignored. Each rule is marked literal before its text is appended inside the
					// element.
					if (node.userData is PrintRule)
					{
						PrintRule inode=(PrintRule)node.userData;
						inode.IsLiteral = true;
						result+=inode.GetText(null);
					}
					
				}
				result+="</rsb:info>";
				// The definition is attached to the resolved file name of the node's document. An
				// RSBException from resolving or loading is rethrown as a LocatedScriptException,
				// so the error points at the node.
				certBuffer = new OperationInfo(RequestHelpers.GetResolvedFileName(tree.document.crb));
				certBuffer.LoadDefinition(result);
			}
			catch(RSBException brex1)
			{
				throw new LocatedScriptException("rsb:info", brex1.GetMessage(), tree);
			}
			
		}
		
		/// <summary>
		/// Runs any pending deferred action first, then records this node's ordinal as the
		/// context's PageIndex.
		/// </summary>
		public void ApplyTo(FeedContext rsbContext)
		{
			rsbContext.ExecuteDeferred ();
			rsbContext.SetPosition(tree.ordinal);
		}
		
		public OperationInfo GetOutput()
		{
			OperationInfo cb = certBuffer;
			return cb;
		}
		
		public string GetDisplayName()
		{
			string mimeType="";
			return mimeType;
		}
		
	}
	
	/// <summary>
	/// Per-request state: a store of named items, stacks for input, output, current item and
	/// handler, output options, and the streams for the response.
	/// </summary>
	internal sealed class FeedContext
	{
		/// <summary>
		/// Prefix names for built-in items; every one begins with '_'. GetOrCreateItem refuses to
		/// create names that start with that character, and RemoveItem leaves them in place.
		/// </summary>
		public static string FeedsPrefix = "_feeds";
		public static string HttpHeadersPrefix = "_httpheaders";
		public static string InputPrefix = "_input";
		public static string MetaPrefix = "_meta";
		public static string OutputPrefix = "_output";
		public static string RootPrefix = "_";
		public static string ProfilePrefix = "_profile";
		public static string ConnectionPrefix = "_connection";
		public static string QueryPrefix = "_query";
		public static string UpdatePrefix = "_update";
		public static string WherePrefix = "_where";

		/// <summary>
		/// The four stacks that Execute pushes before running a request and pops afterwards; the
		/// Get and Current methods read their tops with Peek.
		/// </summary>
		private Dj handlerStack;
		private Dj inputStack;
		internal DH ItemStore;
		internal QV SourceProvider;
		private Dj itemStack;
		private Dj outputStack;
		internal ComponentLoader Formatters;
		/// <summary>
		/// The constructor pushes null here, and Execute peeks this value and casts it to string as
		/// the base passed to CreateRequestHandler.
		/// </summary>
		internal Dj rootStack;
		private FeedProvider provider = null;

		internal DH  PendingItems = new DH ();
		internal HD  DeferredAction = null;
		internal string Newline = "\n";
		
		public FeedItem OutputOptions=new FeedItem ();
		
		/// <summary>
		/// Keyed by FetchOptions.Password with its query string removed; CreateChildContext passes
		/// this same instance to child contexts.
		/// </summary>
		internal DH ResponseItems=new DH ();
		internal int PageIndex = 0;
		internal bool IsLocked = false;
		internal bool  IsDone = false;

		public StreamWrapper3 ResponseStream=null;
		public ErrorLogger CacheManager = null;

		internal string Name = "";
		internal StreamWrapper3 ParentWriter = null;

		internal EventManager CacheConfig = null;
		
		internal DH SessionValues=new DH ();

		/// <summary>
		/// The order matters. The stores and stacks exist before the first GetOrAddItem call.
		/// "_input" is made a child of "_output", which is pushed as both the input and the output,
		/// "_meta" becomes the current item, and outputReader becomes the first handler. The
		/// service items are then registered under their names, and the resolvers are set last.
		/// </summary>
		public FeedContext(FeedProvider engine, IFeedHost outputReader, StreamWrapper3 writeStream, StreamWrapper3 headerStream)
		{
			this.provider = engine;
			this.CacheManager = engine.GetCacheManager ();
			this.SourceProvider = engine.GetCacheSource ();
			this.CacheConfig = engine.GetCacheDatabase ();
			this.Formatters = new ComponentLoader ();
			this.SetParentWriter (headerStream);
			ResponseStream = writeStream;
			ItemStore = new DH ();
			inputStack = new Dj ();
			outputStack = new Dj ();
			itemStack = new Dj ();
			handlerStack = new Dj ();
			rootStack = new Dj ();

			rootStack.Push (null);
			AttributeItem cn = this.GetOrAddItem (FeedContext.InputPrefix);
			GetStore ().Exchange (FeedContext.InputPrefix, cn);

			AttributeItem writeReader=this.GetOrAddItem(FeedContext.MetaPrefix);

			AttributeItem out1=this.GetOrAddItem(FeedContext.OutputPrefix);
			out1.AddChild (cn);
			GetStore ().Exchange (FeedContext.OutputPrefix, out1);

			this.PushInput (out1);
			this.PushOutput (out1);
			this.PushItem (writeReader);
			handlerStack.Push (outputReader);

			AttributeItem ses=new ForwardingNode(this);
			GetStore ().Exchange (FeedContext.RootPrefix, ses);
			
			HttpContextInfo session = AppInfo.fU ();
			
			LogVariables toolBox=new LogVariables (this);
			GetStore().Exchange(LogVariables.Name, toolBox);
			
			ServerInfoItem maths=new ServerInfoItem (this);
			GetStore().Exchange(ServerInfoItem.AboutLabel, maths);

			ContextVariables datetimeobj=new ContextVariables(this);
			GetStore().Exchange(ContextVariables.Name ,datetimeobj);
			
			ProfileVariables stringobj=new ProfileVariables(this);
			GetStore().Exchange(ProfileVariables.Name,stringobj);
			
			RsbVariables util=new RsbVariables (this);
			GetStore().Exchange(RsbVariables.Name,util);
			
			InitializeResolvers ();

		}
		
		/// <summary>
		/// Entries whose Password values differ only in the query string map to the same key in
		/// ResponseItems.
		/// </summary>
		public void AddResponseItem(FetchOptions attr)
		{
			ResponseItems.Exchange (RequestHelpers.StripQueryString (attr.Password), attr);
		}
		
		/// <summary>
		/// Removes the entry only after a lookup under the stripped key finds it, so an unknown
		/// entry is ignored.
		/// </summary>
		public void RemoveResponseItem(FetchOptions attr)
		{
			if (ResponseItems.Lookup (RequestHelpers.StripQueryString (attr.Password)) != null)
				ResponseItems.TakeValue (RequestHelpers.StripQueryString (attr.Password));
		}

		/// <summary>
		/// Each non-null argument is pushed before the request runs, and the finally block pops
		/// exactly those stacks, so their depth is restored even if the run throws. The handler is
		/// created before the try block, so a failure there pushes nothing. The title is set to the
		/// request name only when it is still null.
		/// </summary>
		public void Execute (string name, AttributeItem inputReader, IFeedHost outputstreamReader, AttributeItem writeReader, AttributeItem headerReader){
			OperationSpec iat = RequestHelpers.CreateRequestHandler (this, (string)rootStack.Peek (), name);
			try {
				if(inputReader!=null)
					this.PushInput (inputReader);
				
				if(writeReader!=null)
					this.PushOutput(writeReader);

				if(headerReader!=null)
					this.PushItem(headerReader);
				
				if(outputstreamReader!=null)
					this.PushHandler(outputstreamReader);

				if(OutputOptions.Title == null)
					OutputOptions.Title=name;

				iat.z (this, true);

			} finally {
				if(inputReader!=null)
					this.TryPopInput();

				if(writeReader!=null)
					this.TryPopOutput();

				if(headerReader!=null)
					this.TryPopItem ();

				if(outputstreamReader!=null)
					this.TryPopHandler();
			}
		}
		
		public AttributeItem CreateItem()
		{
			AttributeItem doc = new AttributeItem ();
			return doc;
		}
		
		/// <summary>
		/// Wraps the type source in a LibraryAdapter, then in an ImportResolver, and stores the
		/// result as OutputOptions.ItemSource, which GetCache returns.
		/// </summary>
		private void InitializeResolvers()
		{
			IResourceResolver ismOut=new LibraryAdapter (SourceProvider);
			IResourceResolver szip=new ImportResolver (ismOut, SourceProvider);
			OutputOptions.ItemSource = szip;
		}

		/// <summary>
		/// Accepts one or more dot-separated identifiers made of letters, digits, '_' and '$',
		/// where no part starts with a digit. For example, "app.cb_1" passes, while "1cb", "a..b"
		/// and "cb()" fail.
		/// </summary>
		private static bool IsCallbackName(string name)
		{
			return Regex.IsMatch(name, @"^[\p{L}_$][\p{L}\p{Nd}_$]*(\.[\p{L}_$][\p{L}\p{Nd}_$]*)*$");
		}


		/// <summary>
		/// Normalizes the name, skips reserved '_' names and, if the item exists, removes it from
		/// the store and clears its ItemName. An RSBException raised while normalizing is
		/// swallowed, so an invalid name removes nothing.
		/// </summary>
		public void RemoveItem(string sname)
		{
			try 
			{
				string name = RequestHelpers.NormalizeItemName (sname);
				AttributeItem item;
				if (name [0] == '_')
					return;
				
				item=(AttributeItem)this.GetStore().Lookup(name);
				if(item!=null)
				{
					this.GetStore().TakeValue(name);
					item.ItemName = "";
				}
			}
			catch (RSBException) {}
		}

		public void ExecuteDeferred()
		{
			if (DeferredAction != null)  {
				DeferredAction.a (this);
			}
		}
		
		/// <summary>
		/// Returns the element at index 0 of the handler stack without removing it;
		/// DispatchToTopHandler reads the same slot and InsertHandler replaces it.
		/// </summary>
		public IFeedHost PopHandler()
		{
			IFeedHost ior = (IFeedHost)handlerStack.GetAt(0);
			return ior;
		}
		
		public AttributeItem PopItem()
		{
			AttributeItem doc = (AttributeItem)itemStack.GetAt (0);
			return doc;
		}
		
		public DH GetStore()
		{
			DH ri = ItemStore;
			return ri;
		}
		
		public GalveMexFormatter CreateFeedFormatter(string name)
		{
			GalveMexFormatter fq = Formatters.LoadFeedFormatter (name, this);
			return fq;
		}
		
		public RSBFormatter CreateFormatter(string name)
		{
			RSBFormatter f = Formatters.LoadFormatter (name, this);
			return f;
		}
		
		public AttributeItem GetItem(string name)
		{
			AttributeItem rsbitem = this.FindItem(name);
			return rsbitem;
		}
		
		/// <summary>
		/// Normalizes the name, then returns the existing item or creates and stores a new one.
		/// Only creation is blocked for names starting with '_', so existing reserved items are
		/// still returned.
		/// </summary>
		public AttributeItem GetOrCreateItem(string sname)
		{
			string name = RequestHelpers.NormalizeItemName (sname);
			
			AttributeItem item = (AttributeItem) this.GetStore().Lookup(name);

			if(item == null)
			{
				if(name[0]=='_')
					throw new RSBException ("rsb:create_item", "Item names starting with the character '_' are reserved for internal items.Such items cannot be created.");
				
				item = new AttributeItem();
				this.GetStore().Exchange(name, item);
				item.ItemName=name;
			}
			
			return item;
		}
		

 		/// <summary>
 		/// Unlike GetOrCreateItem, uses the name as given, with no normalization and no check for
 		/// reserved names; the constructor relies on this to create the built-in '_' items.
 		/// </summary>
 		public AttributeItem GetOrAddItem(string name)
		{
			AttributeItem item = (AttributeItem)this.GetStore().Lookup(name);
			if (item == null) 
			{
				item = new AttributeItem ();
				this.GetStore().Exchange (name, item);
				item.ItemName = name;
			}
			return item;
		}

		public RSBItemFormatter CreateItemFormatter(string name)
		{
			RSBItemFormatter q = Formatters.LoadItemFormatter (name, this);
			return q;
		}

		/// <summary>
		/// Returns null both when the item is not found and when the name fails normalization with
		/// an RSBException.
		/// </summary>
		public AttributeItem FindItem(string sname)
		{
			try{
				string name = RequestHelpers.NormalizeItemName (sname);
				return (AttributeItem)this.GetStore().Lookup(name);
			}
			catch(RSBException){
				return null;
			}
		}
		
		/// <summary>
		/// Looks up the raw name without normalizing it; GenerateUniqueName uses this.
		/// </summary>
		public AttributeItem LookupItem(string name)
		{
			AttributeItem rsbitem = (AttributeItem)this.GetStore().Lookup(name);
			return rsbitem;
		}
		
		public IResourceResolver GetCache()
		{
			IResourceResolver p = OutputOptions.ItemSource;
			return p;
		}
		
		public RSBOperation CreateOperation(string name)
		{
			RSBOperation o = Formatters.LoadOperation (name, this);
			return o;
		}
		
		public StreamWrapper3 GetParentStream()
		{
			StreamWrapper3 parentStream = this.GetParentWriter();
			return parentStream;
		}
		
		/// <summary>
		/// Appends a counter starting at 1 until no item has that name. For example, for "row" with
		/// row1 and row2 already present, the result is "row3"; a null or empty base becomes
		/// "_default", giving "_default1". The lock serializes callers, but the name is not stored
		/// here.
		/// </summary>
		public string GenerateUniqueName(string sname)
		{
			lock (this)
			{
	   			string name;
				if(sname==null || sname.Equals(""))
					sname = "_default";
				
				int counter = 1;
				while (this.LookupItem (name=sname+(counter++)) != null) ;
				return name;
			}
		}

		/// <summary>
		/// The child gets the same provider, its own handler and streams, and fresh stores and
		/// stacks; only ResponseItems is shared with this context.
		/// </summary>
		public FeedContext CreateChildContext(IFeedHost reader, StreamWrapper3 writeStream, StreamWrapper3 readStream)
		{
			FeedContext q = new FeedContext (provider, reader, writeStream, readStream);
			q.ResponseItems = ResponseItems;
			FeedContext cntxt = q;
			return cntxt;
		}
		
		/// <summary>
		/// Matches the class name against the ConfigKeys service names and builds an adapter for
		/// this context; null or an unmatched name gives null.
		/// </summary>
		public object CreateHandler(string className)
		{
			if (className == null)
				return null;
			
			if(className.Equals(ConfigKeys.FileService))
				return (new FileServiceRouter (this));
			if(className.Equals(ConfigKeys.LanguageService))
				return (new LanguageServiceAdapter (this));
			else if(className.Equals(ConfigKeys.LogService))
				return (new LogServiceAdapter (this));
			else if(className.Equals(ConfigKeys.EventService))
				return (new EventPublisher (this));
			else return null;
			
		}
		
		
		public IFeedHost GetHandler()
		{
			IFeedHost stream = (IFeedHost)handlerStack.Peek ();
			return stream;
		}
		
		public AttributeItem GetInputItem()
		{
			AttributeItem rddoc = (AttributeItem)inputStack.Peek ();
			return rddoc;
		}
		
		public AttributeItem CurrentItem()
		{
			AttributeItem doc = (AttributeItem)itemStack.Peek ();
			return doc;
		}
		
		public AttributeItem CurrentOutput()
		{
			AttributeItem doc = (AttributeItem)outputStack.Peek ();
			return doc;
		}

		/// <summary>
		/// Any exception from Pop is turned into a null return, so the finally block in Execute
		/// never throws while popping; the other TryPop methods follow the same pattern.
		/// </summary>
		public IFeedHost TryPopHandler()
		{
			IFeedHost retval=null;
			try 
			{
				retval = (IFeedHost)handlerStack.Pop();
			} 
			catch(Exception) 
			{
				retval = null;
			}
			
			return retval;
		}
		
		public AttributeItem TryPopInput()
		{
			AttributeItem retval=null;
			try 
			{
				retval = (AttributeItem)inputStack.Pop();
			} catch(Exception) 
			{
				retval = null;
			}
			
			return retval;
		}

		public AttributeItem TryPopItem()
		{
			AttributeItem retval=null;
			try 
			{
				retval = (AttributeItem)itemStack.Pop();
			} catch(Exception) 
			{
				retval = null;
			}
			
			return retval;
		}
		public AttributeItem TryPopOutput()
		{
			AttributeItem retval=null;
			try 
			{
				retval = (AttributeItem)outputStack.Pop ();
			} catch(Exception) 
			{
				retval = null;
			}
			
			return retval;
		}
		
		/// <summary>
		/// Reads the "_input" item and the current item, which holds the request headers. A mobile
		/// user agent first selects the phone format, which a later directive may override. Each
		/// value name in "_input" that starts with '@' is a directive whose first value is held in
		/// fname. An RSBException inside one iteration is swallowed, so one failing directive does
		/// not stop the rest.
		/// </summary>
		public void ApplyFormatDirectives()
		{
			AttributeItem headerDoc = this.GetOrAddItem(InputPrefix);
			AttributeItem httpHeadersDoc=this.CurrentItem();
			
			try
			{
				if(RequestHelpers.IsMobileAgent(httpHeadersDoc.GetValue(ConfigKeys.DataPrefix+"useragent")))
					this.OutputOptions.Description = ConfigKeys.Phone;
			}
			catch(RSBException)
			{
			}
			
			ObjectList3 vlist = headerDoc.SelectValues ("*");
			bool treatAsGenericFormat = false;
			
			for (int i=0; i<vlist.CountItems(); i++)
			{
				try
				{
					string name = (string)vlist.GetObject(i);
					string fname = (string)headerDoc.FindValues(name, true).GetObject(0);

					// The flag is reset for each directive. "@format" rewrites the name to "@"
					// plus its value, so @format=json is handled like @json; a value that matches
					// no named branch falls to the generic branch and becomes the Description.
					// Because that branch comes before the namespace branches, @format=ns:x sets
					// Description to "ns:x".
					if(name.StartsWith("@"))
					{
						treatAsGenericFormat = false;
						if(name.Equals("@format"))
						{
							treatAsGenericFormat = true;
							name = "@"+fname;
						}
						if(name.Equals("@html"))
							this.OutputOptions.Description = "html";
						else if(name.Equals("@html-x"))
						{
							this.OutputOptions.Description = "html";
							RequestHelpers.AppendTrace(ConfigKeys.ExNonRss, this.OutputOptions);
						}
						else if(name.Equals("@info"))
							this.OutputOptions.Guid = "info";
						else if(name.Equals("@x-http-method"))
						{
							// The method override applies only when the current method is missing,
							// POST or GET, and the lower-cased value replaces it. For example, a
							// POST with @x-http-method=DELETE becomes "delete", while a PUT
							// request keeps its method.
							string method= httpHeadersDoc.FindFirstValue(ConfigKeys.DataPrefix+"httpmethod", false);
							
							if(method==null || (TextHelper.EqualsIgnoreCase (method, "post")) || (TextHelper.EqualsIgnoreCase(method, "get")))
								httpHeadersDoc.ReplaceAttr(ConfigKeys.DataPrefix+"httpmethod", fname.ToLower());
						}
						else if(name.Equals("@odata"))
							this.OutputOptions.Description=ConfigKeys.Odata;
						else if(name.Equals("@odataj"))
							this.OutputOptions.Description=ConfigKeys.OdataJson;
						else if(name.Equals("@infoxml"))
						{
							this.OutputOptions.Description = "infoxml";
							this.OutputOptions.Guid = "info";
						}
						else if(name.Equals("@json"))
							this.OutputOptions.Description = "json";
						else if(name.Equals("@json-x"))
						{
							this.OutputOptions.Description = "json";
							RequestHelpers.AppendTrace(ConfigKeys.ExNonRss, this.OutputOptions);
						}
						else if(name.Equals("@jsonp") || name.Equals("@callback")){
							this.OutputOptions.Description = "jsonp";

							// The callback name is taken from the directive's value, then from a
							// "callback" parameter, then from a "jsonp" parameter. If none is
							// present or the name fails IsCallbackName, "jsonpResponse" is used.
							// The result is stored in OutputOptions.Source.
							if(RequestHelpers.IsEmpty(fname))
							{
								ObjectList3 params1 = headerDoc.FindValues("callback", true);
								if(params1!=null)
									fname=(string)params1.GetObject(0);
							}

							if(RequestHelpers.IsEmpty(fname))
							{
								ObjectList3 params1 = headerDoc.FindValues("jsonp", true);
								if(params1!=null)
									fname=(string)params1.GetObject(0);
							}
														
							if(RequestHelpers.IsEmpty(fname) || !IsCallbackName(fname))
								fname="jsonpResponse";
							
							OutputOptions.Source = fname;
						}
						else if(name.Equals("@rss"))
							this.OutputOptions.Description = "rss";
						else if(name.Equals("@csv"))
							this.OutputOptions.Description = "csv";
						else if(name.Equals("@console"))
							this.OutputOptions.Description = "console";
						else if(name.Equals("@csv-x"))
						{
							this.OutputOptions.Description = "csv";
							RequestHelpers.AppendTrace(ConfigKeys.ExNonRss, this.OutputOptions);
						}
						else if(name.Equals("@tsv"))
							this.OutputOptions.Description = "tsv";
						else if(name.Equals("@tsv-x"))
						{
							this.OutputOptions.Description = "tsv";
							RequestHelpers.AppendTrace(ConfigKeys.ExNonRss, this.OutputOptions);
						}
						else if(name.Equals("@ctable"))
							this.OutputOptions.IsHidden = true;
						else if(name.Equals("@infocon"))
						{
							this.OutputOptions.Guid = "info";
							this.OutputOptions.Description = "infocon";
						}
						else if(name.Equals("@igoogle"))
						{
							// Only the value "info" selects the gadget info output; any other
							// value sets IsDeleted on the output options.
							if(fname.Equals("info"))
							{
								this.OutputOptions.Guid = "info";
								this.OutputOptions.Description="googlegadgetinfo";
							}
							else
								this.OutputOptions.IsDeleted = true;
						}
						else if(name.Equals("@xls"))
						{
							this.OutputOptions.Description="iqy";
							this.OutputOptions.Guid="info";
						}
						else if(name.Equals("@xls-x"))
						{
							this.OutputOptions.Description="iqy";
							this.OutputOptions.Guid="info";
							RequestHelpers.AppendTrace(ConfigKeys.ExNonRss, this.OutputOptions);
						}
						else if(name.Equals("@atom"))
							this.OutputOptions.Description="atom";
						else if(name.Equals("@csize"))
							this.OutputOptions.Category=fname;
						else if (name.Equals("@soap"))
							this.OutputOptions.Description = "soap";
						else if(name.Equals("@fmtoptions")) 
						  { RequestHelpers.AppendTrace(fname,this.OutputOptions); }
						else if(name.Equals("@wsdl"))
						{
							this.OutputOptions.Guid = "info";
							this.OutputOptions.Description = "wsdl";
						}
						else if(name.StartsWith("@"+ConfigKeys.Odata))
							this.OutputOptions.Description=ConfigKeys.Odata;
						else if(name.StartsWith("@"+ConfigKeys.DsDefault))
							this.OutputOptions.Description=ConfigKeys.DsDefault;
						else if(name.Equals("@"+ConfigKeys.Phone))
							this.OutputOptions.Description=ConfigKeys.Phone;
						else if(name.Equals("@"+ConfigKeys.PhoneInfo))
						{
							this.OutputOptions.Description=ConfigKeys.PhoneInfo;
							this.OutputOptions.Guid = "info";
						}
						else if(name.Equals("@"+AuthKeys.AuthToken))
							this.OutputOptions.Path=fname;
						else if(treatAsGenericFormat)
							this.OutputOptions.Description = fname;
						else if(name.StartsWith("@ns:"))
						{
							NamespaceDeclaration NameSpaceParser = new NamespaceDeclaration ();
							// The directive name, minus its leading character, is prefixed with
							// "xml" and joined to the value with '='; a namespace is added only
							// when parsing yields a prefix.
							NameSpaceParser.Parse("xml"+TextHelper.Tail(name, 1)+"="+fname);
							if(NameSpaceParser.Prefix!=null)
							headerDoc.AddNamespace(NameSpaceParser.Prefix, NameSpaceParser.Uri);
						}
						else if(name.StartsWith("@xmlns:"))
						{
							NamespaceDeclaration NameSpaceParser = new NamespaceDeclaration ();
							NameSpaceParser.Parse(TextHelper.Tail(name, 1)+"="+fname);
							if(NameSpaceParser.Prefix!=null)
								headerDoc.AddNamespace(NameSpaceParser.Prefix, NameSpaceParser.Uri);
						}
						else
							headerDoc.ReplaceAttrValues (name, null);
					}
				}
				catch(RSBException)
				{
				}
			}
			
		}

		public void PushHandler(IFeedHost reader)
		{
			handlerStack.Push (reader);
		}

		public void PushInput(AttributeItem doc)
		{
			inputStack.Push (doc);
		}
		
		/// <summary>
		/// Sends the item to the handler on top of the stack, as read with Peek, while
		/// DispatchToTopHandler uses the element at index 0.
		/// </summary>
		public void DispatchToHandler(AttributeItem doc)
		{
			IFeedHost retVal = this.GetHandler();
			retVal.ApplyItem(this, doc);
		}

		public void DispatchToTopHandler(AttributeItem doc)
		{
			IFeedHost retVal = (IFeedHost)handlerStack.GetAt(0);
			retVal.ApplyItem(this, doc);
		}

		public void PushItem(AttributeItem doc)
		{
			itemStack.Push (doc);
		}
		
		public void PushOutput(AttributeItem doc)
		{
			outputStack.Push (doc);
		}

		public void InsertHandler(IFeedHost ior)
		{
			handlerStack.SetAt (ior, 0);
		}


		public void SetPosition(int i)
		{
			PageIndex = i;
		}
		
		public void SetParentWriter(StreamWrapper3 r)
		{
			ParentWriter=r;
		}
		
		public StreamWrapper3 GetParentWriter()
		{
			StreamWrapper3 parentWriter=ParentWriter;
			return parentWriter;
		}

		/// <summary>
		/// Returns the output options of the context.
		/// </summary>
		public FeedItem GetOutputOptions()
		{
			FeedItem output = OutputOptions;
			return output;
		}

		}
		
	/// <summary>
	/// Engine-wide state shared by the contexts it creates: the base path, the store name, the
	/// event manager, the error logger and the type loader.
	/// </summary>
	internal sealed class FeedProvider
	{
		internal static string EmptyName = "";
		internal static string CacheExtension = ".cache";
		internal static string ShortKey="x";
		internal static string LocalCacheScheme = "rsbcache://local/";
		public static string Version="v2";
		internal static string UndefinedSerialNumber="INVALID_UNDEFINED_SNO";
		public static string BaseNamespace="http://www.melmetro.com/ns?BeldeVio/"+Version+"/";
		public static string AnonymousNamespace=BaseNamespace+"anonymous/";
		public static bool IsCacheEnabled=false;
		public static string PlatformName=".NET";

		string basePath=null;

		private string storeName=null;
		private ErrorLogger cacheManager = null;
		private EventManager eventManager = null;

		private string serialNumber = UndefinedSerialNumber;
		private int count = 0;
		private QV typeSource = null;

		/// <summary>
		/// A null or empty engine name becomes ".", and a directory separator is appended when
		/// missing; for example, "data" becomes "data/" where the separator is '/'. The event
		/// manager is created first because the error logger takes it, and the type loader takes
		/// the logger.
		/// </summary>
		public FeedProvider (string engineName, string storeName)
		{
			if (engineName == null || engineName.Equals (""))
				this.basePath = ".";
			else
				this.basePath = engineName;

			if (this.basePath [this.basePath.Length - 1] != FileEntry2.DirectorySeparatorChar ())
				this.basePath = this.basePath + FileEntry2.DirectorySeparatorChar ();
 
			this.storeName = storeName;

			eventManager = new EventManager (this);
			cacheManager = new ErrorLogger (eventManager);
			typeSource = new AssemblyTypeLoader (this.storeName, cacheManager);



		}

		public QV GetCacheSource()
		{
			QV ff = typeSource;
			return ff;
		}
	
		public string GetBasePath()
		{
			string fakeDir = basePath;
			return fakeDir;
		}
		
		public ErrorLogger GetCacheManager()
		{
			ErrorLogger wo = cacheManager;
			return wo;
		}
		
		public EventManager GetCacheDatabase()
		{
			EventManager fo = eventManager;
			return fo;
		}
		
		/// <summary>
		/// Requires cx to be a ScriptContext. Clears every attribute of "_input", then copies each
		/// key, converting it with ToIdentifier when it does not parse as an identifier. A string
		/// value is set once, each element of an IEnumerable&lt;string&gt; is set under the key
		/// plus "#", and values of other types are skipped. Directives and meta data are updated
		/// afterwards.
		/// </summary>
		public void ApplyParameters(RSBContext cx, System.Collections.Hashtable input)
		{
			FeedContext context = ((ScriptContext)cx).GetHost();
			AttributeItem doc = context.GetOrAddItem (FeedContext.InputPrefix);
			doc.ClearAttr("*");

			if (input != null) {
				IEnumerator enum1 = input.Keys.GetEnumerator();
				while(enum1.MoveNext()) 
				{
					string key = (string)enum1.Current;

					string origKey = key;
					if(RequestHelpers.ParseIdentifier (key) == null)
						origKey =  GeneralHelper.ToIdentifier (key);

					object obj = input [key];	
					if (obj is string) {
						doc.SetAttr (origKey, (string)obj);
					} else if (obj is IEnumerable<string>){
						IEnumerable<string> v = (IEnumerable<string>)obj;
						foreach(string n in v)
						{
							doc.SetAttr (origKey+"#", n);
						}
					}
				}
			}
			
			context.ApplyFormatDirectives();
			UpdateMeta (context);
		}
		
		/// <summary>
		/// Requires cx to be a ScriptContext and item to be a FeedItem2; clears "_input" and copies
		/// the item's data into it before the same directive and meta steps as ApplyParameters.
		/// </summary>
		public void ApplyItem(RSBContext cx, RSBItem item)
		{
			FeedContext context = ((ScriptContext)cx).GetHost();
			AttributeItem doc = context.GetOrAddItem (FeedContext.InputPrefix);
			doc.ClearAttr("*");
			AttributeItem srcdoc = ((FeedItem2)item).GetItemData ();
			doc.CopyFrom(srcdoc, false);
						
			context.ApplyFormatDirectives();
			UpdateMeta (context);
		}

		private static void UpdateMeta(FeedContext context)
		{
			  AttributeItem headers = context.GetInputItem();
			  string headerStr = RequestHelpers.BuildQueryString (headers);
			  AttributeItem out1 = context.GetOrAddItem("_meta");
			  out1.ReplaceAttr("rss:link", RequestHelpers.GetServerBaseUrl()+"?@html");
	          context.OutputOptions.Contents = headerStr;		
		}

		/// <summary>
		/// Creates the context, then copies each configuration value read from the base path into a
		/// field of OutputOptions; keys with no value leave the field untouched. The store name,
		/// base path and serial number are always copied, and the context is returned wrapped in a
		/// ScriptContext.
		/// </summary>
		public RSBContext CreateContext(FormatDispatcher readAccessor, StreamWrapper3 writeStream, StreamWrapper3 headerStream)
		{
			FeedContext context = null;
			context = new FeedContext (this, readAccessor, writeStream, headerStream);

			HttpContextInfo session = AppInfo.fU ();
			if(session!=null)
				session.M ();

			context.OutputOptions.Tagline=this.storeName;
			jj uri = new jj (this.basePath);
			String value = uri.Ma (ConfigKeys.ProxyServer);
			if(value!=null)
				context.OutputOptions.Copyright = value;
			
			value = uri.Ma (ConfigKeys.ProxyPort);
			if(value!=null)
				context.OutputOptions.Generator = value;
			
			value = uri.Ma (ConfigKeys.ProxyUser);
			if(value!=null)
				context.OutputOptions.Encoding = value;

			value = uri.Ma (ConfigKeys.ProxyPassword);
			if(value!=null)
				context.OutputOptions.Rights = value;
			
			value = uri.Ma (ConfigKeys.ProxySsl);
			if(value!=null)
				context.OutputOptions.Published = value;
			
			value = uri.Ma (ConfigKeys.ProxyAuthScheme);
			if(value!=null)
				context.OutputOptions.Updated = value;
			
			value = uri.Ma (ConfigKeys.ProxyAuto);
			if(value!=null)
				context.OutputOptions.Date= value;
			
			value = uri.Ma (ConfigKeys.LogOperation);
			if(value!=null)
				context.OutputOptions.Id = value;
			
			context.OutputOptions.Subtitle = this.basePath;
			context.OutputOptions.Language = this.serialNumber;
			RSBContext cx = new ScriptContext (context);
			return cx;
		}
		
		/// <summary>
		/// Stops the event manager's worker and drops both managers; a second call finds
		/// eventManager null and only clears the fields again.
		/// </summary>
		public void CloseCache()
		{
			if(eventManager!=null)
				eventManager.StopWorker();
			
			eventManager=null;
			cacheManager = null;
			
		}
		
		/// <summary>
		/// Exceptions are swallowed because an exception escaping a .NET finalizer ends the
		/// process.
		/// </summary>
		~FeedProvider() 
		{
			try 
			{
				this.CloseCache();
			} catch
			{
			}
		}
	}
	
	
	
	
	/// <summary>
	/// String constants for file kinds, open modes and flags, plus the default encoding name.
	/// </summary>
	internal sealed class FileConstants 
	{
		public FileConstants()
		{
		}
		
		public static string FileKind = "file";
		public static string DirectoryKind = "dir";
		public static string AllKind = "all";
		public static string UnknownKind = "unknown";
		public static string ReadMode = "r";
		public static string WriteMode = "w";
		public static string AppendMode = "+";
		public static string FileFlag = "f";
		public static string BinaryFlag = "b";
		
		public static string EmptyValue = "";
		public static string DefaultEncoding = "utf-8";
	}
	
	
	/// <summary>
	/// Wraps an AttributeItem as an RSBItem. It starts read-only: every method that changes data
	/// throws ReadOnlyItemException until SetWritable(true) is called. woMode is passed to each
	/// read of the attributes.
	/// </summary>
	internal sealed class FeedItem2 : RSBItem
	{
		private AttributeItem doc = null;
		string ns = null;
		private bool writable = false;
		private bool woMode = true;
		
		public void SetResolveNames(bool flag)
		{
			woMode = flag;
		}
		
		public FeedItem2(AttributeItem doc)
		{
			this.doc = doc;
		}

		public void ClearAttrs(string name)
		{
			if(!writable)
				throw new ReadOnlyItemException();
			doc.ClearAttr (name);
		}
		
		/// <summary>
		/// Requires a writable target and a FeedItem2 source. Attributes are set from the source,
		/// and its child items are appended. The append is skipped when both child lists are the
		/// same object, because adding to the list being read would keep raising its count, so the
		/// loop would never end.
		/// </summary>
		public void CopyFrom(RSBItem item2)
		{
			FeedItem2 attr2 = null;

			if(!writable)
				throw new ReadOnlyItemException();
			
			if(item2 is FeedItem2)
				attr2 = (FeedItem2)item2;
			else
				throw new RSBException("rsb:item", "The item specified to copy the values from is not an MelmeTro item.");

			AttributeItem doc2 = attr2.GetItemData ();

			doc.SetAttributes(doc2.GetAttributes());

			ObjectList3 keys = doc.GetChildItems ();
			ObjectList3 srcKeys=doc2.GetChildItems();

			if(keys!=srcKeys){
				for(int i=0;i<srcKeys.CountItems();i++)
				{
					AttributeItem value = (AttributeItem)srcKeys.GetObject (i);
					keys.Add (value);
				}
			}
		}
		
		public string GetAttr(string name)
		{
			string value;
			
			value = doc.GetAttr (name, woMode);
			return value;
		}
		
		/// <summary>
		/// Converts the zero-based index to the one-based form expected by GetIndexedValue; index 0
		/// reads value 1.
		/// </summary>
		public string GetAttr(string name, int index)
		{
			string value;

			value=doc.GetIndexedValue(name, woMode, index+1);
			return value;
		}
		
		public int GetAttrCount(string name)
		{
			int length;
			
			length = doc.CountAttrValues (name, woMode);
			return length;
		}
		
		public AttributeItem GetItemData()
		{
			return this.doc;
		}

		public string GetNamespace (string name)
		{
			string uri = doc.GetNamespaceUri(name);
			return uri;
		}
		
		public bool IsItemWritable()
		{
			return writable;
		}
		
		public string[] ListAttrs()
		{
			return ListAttrs(null);
		}
		
		public string[] ListAttrs(string name)
		{
			ObjectList3 attrs = doc.ListAttributeNames(name, woMode);
			string[] names = new string[attrs.CountItems ()];
			for(int i=0;i<attrs.CountItems ();i++)
			{
				names[i] = (string)attrs.GetObject (i);
			}
			return names;
		}
		
		/// <summary>
		/// A name without ':' gets the namespace prefix when one is set; for example, with prefix
		/// "x", "title" becomes "x:title", while "a:title" is kept as it is.
		/// </summary>
		public void SetAttr(string name, string value)
		{
			if(!writable)
				throw new ReadOnlyItemException();

			if(name.IndexOf (":")==-1 && this.ns!=null) {
				name = this.ns+":"+name;
			}
			doc.SetAttr(name, value);
		}
		
		public void SetAttr(string name, string  value, int index)
		{
			if(!writable)
				throw new ReadOnlyItemException();

			if(name.IndexOf (":")==-1 && this.ns!=null) {
				name = this.ns+":"+name;
			}

			// Stores the value under the name plus "#" and a one-based position; index 2 writes
			// "name#3".
			doc.SetAttr(name+"#"+(index+1), value );
		}

		/// <summary>
		/// A null argument is ignored, so once a prefix is set it can only be replaced, not
		/// cleared.
		/// </summary>
		public void SetNamespacePrefix(string ns)
		{
			if(ns!=null)
				this.ns = ns;
		}
		
		public void SetNamespace(string name, string  namespaceURI)
		{
			if(!writable)
				throw new ReadOnlyItemException();

			doc.AddNamespace(name, namespaceURI);
		}
		
		public void SetWritable(bool w)
		{
			writable = w;
		}
		
		/// <summary>
		/// Builds an HTML table with one row per value. Names with more than one value get a "#n"
		/// suffix, starting at 1. An exception while reading an attribute drops its remaining rows
		/// but keeps the rest of the table.
		/// </summary>
		public override string ToString() 
		{
			string html="<table>";

			string[] names = ListAttrs ();
			for(int i=0;i<names.Length;i++)
			{
				try {
					int itemCount = GetAttrCount (names[i]);
					for(int j=0;j<itemCount;j++)
					{
						string name=names[i];
						if(itemCount>1)
							name=name+"#"+(j+1);

						string value=GetAttr (names[i], j);
						html+="<tr>";
						html+="<td>"+name+"</td>";
						html+="<td>"+value+"</td>";
						html+="</tr>";
					}
				}
				catch(Exception){
				}
			}
			
			html+="</table>";
			
		   return html;

		}
		
	}
}
