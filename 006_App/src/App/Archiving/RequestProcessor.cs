/*
 * Holds the per-request state of a script run: a table of named items, stacks for the current
 * item, output item, error item and event stage, a table of pending requests, and a response
 * header holder. The constructor takes the shared services from the ContextFactory, gives every
 * stack a base entry so Peek has something to return, and registers the built-in items. Execute
 * pushes the caller's contexts around one URL handler and pops them afterwards. ApplyFormats turns
 * "@" names in the input item into response format and mode. Fork starts a sibling processor that
 * shares only the factory and the pending-request table.
 */
using System;
using System.Threading;
using MelmeTro;
namespace App.Archiving
{
	internal sealed class RequestProcessor
	{
		private ContextFactory factory = null;
		public Clock Router = null;
		public HeaderHolder Response = new HeaderHolder();
		public OutputWriter Output = null;
		internal IFeedNavigator engine;
		internal FormatterRegistry formatters;
		internal IItemConsumer listener = null;
		internal string newLine = "\n";
		internal int depth = 0;
		internal ValueStack rootStack;
		internal string Path = "";
		internal TableDefinition2 itemTable;
		private ValueStack itemStack;
		private ValueStack stageStack;
		internal TableDefinition2 propertyTable = new TableDefinition2();
		private ValueStack outputStack;
		private ValueStack errorStack;
		/// <summary>
		/// Keyed by URL without its query string; Fork hands this same table object to the new
		/// processor.
		/// </summary>
		internal TableDefinition2 requestTable = new TableDefinition2();
		internal EventManager cache;
		internal bool isFinished = false;
		public static string FeedsItemName = "_feeds";
		public static string HttpHeadersItemName = "_httpheaders";
		public static string InputItemName = "_input";
		public static string MetaItemName = "_meta";
		public static string OutputItemName = "_output";
		/// <summary>
		/// Names beginning with this character are reserved: CreateItem refuses to create them,
		/// RemoveItem leaves them in place, and the constructor registers the forwarding scope
		/// under "_" itself.
		/// </summary>
		public static string ItemPrefix = "_";
		public static string ProfileItemName = "_profile";
		public static string ConnectionItemName = "_connection";
		public static string QueryItemName = "_query";
		public static string UpdateItemName = "_update";
		public static string WhereItemName = "_where";
		internal TableDefinition2 headerTable = new TableDefinition2();
		internal OutputWriter currentStream = null;
		internal bool isAborted = false;
		public RequestProcessor(ContextFactory factory, IEventSink stage, OutputWriter output, OutputWriter stream)
		{
			this.factory = factory;
			this.Router = factory.GetStore();
			this.engine = factory.GetEngine();
			this.cache = factory.GetCacheHandle();
			this.formatters = new FormatterRegistry();
			this.SetCurrentStream(stream);
			this.Output = output;
			this.itemTable = new TableDefinition2();
			this.itemStack = new ValueStack();
			this.outputStack = new ValueStack();
			this.errorStack = new ValueStack();
			this.stageStack = new ValueStack();
			this.rootStack = new ValueStack();
			// The null base entry gives Execute a root to peek when nothing else has been pushed.
			this.rootStack.Push(null);
			// GetItem creates and registers the input item, and the output item then starts as a
			// merge of it.
			AttributeCollection input = this.GetItem(RequestProcessor.InputItemName);
			this.GetItemTable().Put(RequestProcessor.InputItemName, input);
			AttributeCollection meta = this.GetItem(RequestProcessor.MetaItemName);
			AttributeCollection outputItem = this.GetItem(RequestProcessor.OutputItemName);
			outputItem.Merge(input);
			this.GetItemTable().Put(RequestProcessor.OutputItemName, outputItem);
			// The output item becomes the base of both the item and output stacks, and meta the
			// base of the error stack, so GetErrorItem returns meta until Execute pushes another
			// error item.
			this.PushItem(outputItem);
			this.PushOutput(outputItem);
			this.PushError(meta);
			this.stageStack.Push(stage);
			AttributeCollection scope = new ForwardingScope(this);
			this.GetItemTable().Put(RequestProcessor.ItemPrefix, scope);
			ISession session = AppHost.GetSession();
			BuiltinItemA itemA = new BuiltinItemA(this);
			this.GetItemTable().Put(BuiltinItemA.ItemName, itemA);
			BuiltinItemB value = new BuiltinItemB(this);
			this.GetItemTable().Put(BuiltinItemB.ItemName, value);
			BuiltinItemC itemC = new BuiltinItemC(this);
			this.GetItemTable().Put(BuiltinItemC.ItemName, itemC);
			BuiltinItemD itemD = new BuiltinItemD(this);
			this.GetItemTable().Put(BuiltinItemD.ItemName, itemD);
			BuiltinItemE itemE = new BuiltinItemE(this);
			this.GetItemTable().Put(BuiltinItemE.ItemName, itemE);
			this.InitializeStore();
		}
		public void AddRequest(PendingRequest request)
		{
			// Requests whose URLs differ only in the query string share one slot, so a later
			// request replaces the earlier one.
			this.requestTable.Put(UrlHelpers.StripQuery(request.Url), request);
		}
		public void RemoveRequest(PendingRequest request)
		{
			if (this.requestTable.Get(UrlHelpers.StripQuery(request.Url)) != null)
			{
				this.requestTable.Remove(UrlHelpers.StripQuery(request.Url));
			}
		}
		public void Execute(string url, AttributeCollection item, IEventSink stage, AttributeCollection output, AttributeCollection error)
		{
			// The handler is made before anything is pushed, so a failure here leaves the stacks
			// untouched.
			IItemProcessor handler = UrlHelpers.CreateHandlerForUrl(this, (string)this.rootStack.Peek(), url);
			try
			{
				// Only non-null contexts are pushed, and the finally block pops exactly those, so
				// all four stacks stay balanced even when the handler throws.
				if (item != null)
				{
					this.PushItem(item);
				}
				if (output != null)
				{
					this.PushOutput(output);
				}
				if (error != null)
				{
					this.PushError(error);
				}
				if (stage != null)
				{
					this.PushStage(stage);
				}
				// The first URL executed becomes the script name, and nested calls keep it.
				if (this.Response.ScriptName == null)
				{
					this.Response.ScriptName = url;
				}
				handler.Process(this, true);
			}
			finally
			{
				if (item != null)
				{
					this.PopItem();
				}
				if (output != null)
				{
					this.PopOutputItem();
				}
				if (error != null)
				{
					this.PopErrorItem();
				}
				if (stage != null)
				{
					this.PopStage();
				}
			}
		}
		public AttributeCollection NewItem()
		{
			return new AttributeCollection();
		}
		private void InitializeStore()
		{
			IStoreAccessor single = new SingleLibraryResolver(this.engine);
			IStoreAccessor store = new LibraryResolver(single, this.engine);
			this.Response.Store = store;
		}
		public void RemoveItem(string name)
		{
			try
			{
				string text = UrlHelpers.ToItemName(name);
				// Reserved '_' names are never removed. A removed item has its name cleared, and
				// names that fail conversion are ignored.
				if (text[0] != '_')
				{
					AttributeCollection item = (AttributeCollection)this.GetItemTable().Get(text);
					if (item != null)
					{
						this.GetItemTable().Remove(text);
						item.Name = "";
					}
				}
			}
			catch (RSBException)
			{
			}
		}
		public void NotifyListener()
		{
			if (this.listener != null)
			{
				this.listener.Consume(this);
			}
		}
		public IEventSink GetFirstStage()
		{
			// Entry 0 is the slot InsertStage writes to, so a stage inserted there becomes the one
			// returned here and raised by DispatchFirst.
			return (IEventSink)this.stageStack.GetAt(0);
		}
		public AttributeCollection GetFirstItem()
		{
			// Reads entry 0 of the error stack, not of the item stack.
			return (AttributeCollection)this.errorStack.GetAt(0);
		}
		public TableDefinition2 GetItemTable()
		{
			return this.itemTable;
		}
		public GalveMexFormatter GetFeedFormatter(string name)
		{
			return this.formatters.CreateFeedFormatter(name, this);
		}
		public RSBFormatter GetFormatter(string name)
		{
			return this.formatters.CreateFormatter(name, this);
		}
		public AttributeCollection FindItem(string name)
		{
			return this.TryGetItem(name);
		}
		public AttributeCollection CreateItem(string name)
		{
			// The name is converted first. An existing item is returned whatever its name, but a
			// new item may not start with '_'.
			string text = UrlHelpers.ToItemName(name);
			AttributeCollection item = (AttributeCollection)this.GetItemTable().Get(text);
			if (item == null)
			{
				if (text[0] == '_')
				{
					throw new RSBException("mirorel:create_item", "Item names starting with the character '_' are reserved for internal items.Such items cannot be created.");
				}
				item = new AttributeCollection();
				this.GetItemTable().Put(text, item);
				item.Name = text;
			}
			return item;
		}
		public AttributeCollection GetItem(string name)
		{
			// Uses the name exactly as given, with neither ToItemName nor the reserved check; this
			// is how the constructor creates the '_' items.
			AttributeCollection item = (AttributeCollection)this.GetItemTable().Get(name);
			if (item == null)
			{
				item = new AttributeCollection();
				this.GetItemTable().Put(name, item);
				item.Name = name;
			}
			return item;
		}
		public RSBItemFormatter GetItemFormatter(string name)
		{
			return this.formatters.CreateItemFormatter(name, this);
		}
		public AttributeCollection TryGetItem(string name)
		{
			// A name that fails conversion gives null instead of an exception.
			try
			{
				string itemName = UrlHelpers.ToItemName(name);
				return (AttributeCollection)this.GetItemTable().Get(itemName);
			}
			catch (RSBException)
			{
			}
			return null;
		}
		public AttributeCollection LookupItem(string name)
		{
			// Unlike TryGetItem, the name is not converted, which is what MakeUniqueName relies on
			// for its raw candidates.
			return (AttributeCollection)this.GetItemTable().Get(name);
		}
		public IStoreAccessor GetResultHandler()
		{
			return this.Response.Store;
		}
		public RSBOperation GetOperation(string name)
		{
			return this.formatters.CreateOperation(name, this);
		}
		public OutputWriter GetStream()
		{
			return this.GetCurrentStream();
		}
		public string MakeUniqueName(string name)
		{
			// Locks on the processor while probing. For "row" it tries "row1", "row2" and so on
			// until no item has that name, and a null or empty name starts from "_default1". The
			// result is only checked, not registered.
			Monitor.Enter(this);
			string result;
			try
			{
				if (name == null || name.Equals(""))
				{
					name = "_default";
				}
				int num = 1;
				string text;
				do
				{
					text = name + num++;
				}
				while (this.LookupItem(text) != null);
				result = text;
			}
			finally
			{
				Monitor.Exit(this);
			}
			return result;
		}
		public RequestProcessor Fork(IEventSink stage, OutputWriter output, OutputWriter stream)
		{
			// All other state, including items and stacks, starts fresh in the new processor.
			return new RequestProcessor(this.factory, stage, output, stream)
			{
				requestTable = this.requestTable
			};
		}
		public object GetTypedHandler(string name)
		{
			// Each call makes a new service object; null or unknown names give null.
			if (name == null)
			{
				return null;
			}
			if (name.Equals(Constants.FileServiceName))
			{
				return new FileService(this);
			}
			if (name.Equals(Constants.TypedServiceAName))
			{
				return new TypedServiceA(this);
			}
			if (name.Equals(Constants.TypedServiceBName))
			{
				return new TypedServiceB(this);
			}
			if (name.Equals(Constants.TypedServiceCName))
			{
				return new TypedServiceC(this);
			}
			return null;
		}
		public IEventSink GetCurrentStage()
		{
			return (IEventSink)this.stageStack.Peek();
		}
		public AttributeCollection GetCurrentItem()
		{
			return (AttributeCollection)this.itemStack.Peek();
		}
		public AttributeCollection GetErrorItem()
		{
			return (AttributeCollection)this.errorStack.Peek();
		}
		public AttributeCollection GetOutputItem()
		{
			return (AttributeCollection)this.outputStack.Peek();
		}
		public IEventSink PopStage()
		{
			// Any exception, for example from an empty stack, is swallowed and null is returned;
			// the other Pop methods below work the same way.
			try
			{
				return (IEventSink)this.stageStack.Pop();
			}
			catch (Exception)
			{
			}
			return null;
		}
		public AttributeCollection PopItem()
		{
			try
			{
				return (AttributeCollection)this.itemStack.Pop();
			}
			catch (Exception)
			{
			}
			return null;
		}
		public AttributeCollection PopErrorItem()
		{
			try
			{
				return (AttributeCollection)this.errorStack.Pop();
			}
			catch (Exception)
			{
			}
			return null;
		}
		public AttributeCollection PopOutputItem()
		{
			try
			{
				return (AttributeCollection)this.outputStack.Pop();
			}
			catch (Exception)
			{
			}
			return null;
		}
		public void ApplyFormats()
		{
			AttributeCollection input = this.GetItem(RequestProcessor.InputItemName);
			// The top error item supplies the request headers; this is the meta item unless
			// Execute pushed another.
			AttributeCollection headers = this.GetErrorItem();
			try
			{
				// A mobile user agent only sets the starting format; any "@" format name handled
				// below overrides it.
				if (UrlHelpers.IsMobileUserAgent(headers.GetString(Constants.HttpPrefix + "useragent")))
				{
					this.Response.Format = Constants.MobileFormat;
				}
			}
			catch (RSBException)
			{
			}

			ColumnDefinitions names = input.ListNames("*");
			bool flag = false;
			// Names are handled in the order ListNames returns them, so a later format name
			// overrides an earlier one. Only each name's first value is used, and an RSBException
			// skips only the current name.
			for (int i = 0; i < names.Size(); i++)
			{
				try
				{
					string text = (string)names.GetAt(i);
					string text2 = (string)input.SelectItems(text, true).GetAt(0);
					if (text.StartsWith("@"))
					{
						// The flag is reset for every "@" name and set only for "@format", whose
						// value is turned into a name. So "@format=json" is handled as "@json",
						// while "@format=custom" matches no branch and reaches the flag branch,
						// which sets Format to "custom".
						flag = false;
						if (text.Equals("@format"))
						{
							flag = true;
							text = "@" + text2;
						}
						if (text.Equals("@html"))
						{
							this.Response.Format = "html";
						}
						else if (text.Equals("@html-x"))
						{
							this.Response.Format = "html";
							UrlHelpers.AppendHeaderLine(Constants.ExtendedFormatOptions, this.Response);
						}
						else if (text.Equals("@info"))
						{
							this.Response.Mode = "info";
						}
						else if (text.Equals("@x-http-method"))
						{
							string text3 = headers.GetValue(Constants.HttpPrefix + "httpmethod", false);
							// The method is overridden, lower-cased, only when none is recorded or
							// the recorded one is POST or GET.
							if (text3 == null || StringHelper.EqualsIgnoreCase(text3, "post") || StringHelper.EqualsIgnoreCase(text3, "get"))
							{
								headers.SetNamedValue(Constants.HttpPrefix + "httpmethod", text2.ToLower());
							}
						}
						else if (text.Equals("@odata"))
						{
							this.Response.Format = Constants.ODataFormat;
						}
						else if (text.Equals("@odataj"))
						{
							this.Response.Format = Constants.ODataJsonFormat;
						}
						else if (text.Equals("@infoxml"))
						{
							this.Response.Format = "infoxml";
							this.Response.Mode = "info";
						}
						else if (text.Equals("@json"))
						{
							this.Response.Format = "json";
						}
						else if (text.Equals("@json-x"))
						{
							this.Response.Format = "json";
							UrlHelpers.AppendHeaderLine(Constants.ExtendedFormatOptions, this.Response);
						}
						else if (text.Equals("@jsonp") || text.Equals("@callback"))
						{
							this.Response.Format = "jsonp";
							// The callback name falls back to the "callback" input value, then to
							// "jsonp", and finally to "jsonpResponse".
							if (UrlHelpers.IsEmpty(text2))
							{
								ColumnDefinitions values = input.SelectItems("callback", true);
								if (values != null)
								{
									text2 = (string)values.GetAt(0);
								}
							}
							if (UrlHelpers.IsEmpty(text2))
							{
								ColumnDefinitions values = input.SelectItems("jsonp", true);
								if (values != null)
								{
									text2 = (string)values.GetAt(0);
								}
							}
							if (UrlHelpers.IsEmpty(text2))
							{
								text2 = "jsonpResponse";
							}
							this.Response.Callback = text2;
						}
						else if (text.Equals("@rss"))
						{
							this.Response.Format = "rss";
						}
						else if (text.Equals("@csv"))
						{
							this.Response.Format = "csv";
						}
						else if (text.Equals("@console"))
						{
							this.Response.Format = "console";
						}
						else if (text.Equals("@csv-x"))
						{
							this.Response.Format = "csv";
							UrlHelpers.AppendHeaderLine(Constants.ExtendedFormatOptions, this.Response);
						}
						else if (text.Equals("@tsv"))
						{
							this.Response.Format = "tsv";
						}
						else if (text.Equals("@tsv-x"))
						{
							this.Response.Format = "tsv";
							UrlHelpers.AppendHeaderLine(Constants.ExtendedFormatOptions, this.Response);
						}
						else if (text.Equals("@ctable"))
						{
							this.Response.CompactTable = true;
						}
						else if (text.Equals("@infocon"))
						{
							this.Response.Mode = "info";
							this.Response.Format = "infocon";
						}
						else if (text.Equals("@igoogle"))
						{
							// An igoogle value of "info" switches to gadget info output; any other
							// value only turns on gadget mode.
							if (text2.Equals("info"))
							{
								this.Response.Mode = "info";
								this.Response.Format = "googlegadgetinfo";
							}
							else
							{
								this.Response.GadgetMode = true;
							}
						}
						else if (text.Equals("@xls"))
						{
							this.Response.Format = "iqy";
							this.Response.Mode = "info";
						}
						else if (text.Equals("@xls-x"))
						{
							this.Response.Format = "iqy";
							this.Response.Mode = "info";
							UrlHelpers.AppendHeaderLine(Constants.ExtendedFormatOptions, this.Response);
						}
						else if (text.Equals("@atom"))
						{
							this.Response.Format = "atom";
						}
						else if (text.Equals("@csize"))
						{
							this.Response.ChunkSize = text2;
						}
						else if (text.Equals("@soap"))
						{
							this.Response.Format = "soap";
						}
						else if (text.Equals("@fmtoptions"))
						{
							UrlHelpers.AppendHeaderLine(text2, this.Response);
						}
						else if (text.Equals("@wsdl"))
						{
							this.Response.Mode = "info";
							this.Response.Format = "wsdl";
						}
						else if (text.StartsWith("@" + Constants.ODataFormat))
						{
							this.Response.Format = Constants.ODataFormat;
						}
						else if (text.StartsWith("@" + Constants.AltFormat))
						{
							this.Response.Format = Constants.AltFormat;
						}
						else if (text.Equals("@" + Constants.MobileFormat))
						{
							this.Response.Format = Constants.MobileFormat;
						}
						else if (text.Equals("@" + Constants.InfoFormat))
						{
							this.Response.Format = Constants.InfoFormat;
							this.Response.Mode = "info";
						}
						else if (text.Equals("@" + OptionNames.Extra))
						{
							this.Response.ExtraOption = text2;
						}
						else if (flag)
						{
							this.Response.Format = text2;
						}
						else if (text.StartsWith("@ns:"))
						{
							NamespaceDeclaration declaration = new NamespaceDeclaration();
							// The name is prefixed with "xml" so it parses like the "@xmlns:" form
							// handled next, and the declared prefix is stored on the input item
							// only when parsing yields one.
							declaration.Parse("xml" + StringHelper.SubstringFrom(text, 1) + "=" + text2);
							if (declaration.Prefix != null)
							{
								input.SetValue(declaration.Prefix, declaration.Uri);
							}
						}
						else if (text.StartsWith("@xmlns:"))
						{
							NamespaceDeclaration declaration2 = new NamespaceDeclaration();
							declaration2.Parse(StringHelper.SubstringFrom(text, 1) + "=" + text2);
							if (declaration2.Prefix != null)
							{
								input.SetValue(declaration2.Prefix, declaration2.Uri);
							}
						}
						else
						{
							input.SetNamedList(text, null);
						}
					}
				}
				catch (RSBException)
				{
				}
			}
		}
		public void PushStage(IEventSink stage)
		{
			this.stageStack.Push(stage);
		}
		public void PushItem(AttributeCollection item)
		{
			this.itemStack.Push(item);
		}
		public void Dispatch(AttributeCollection item)
		{
			IEventSink sink = this.GetCurrentStage();
			// Raises on the top stage, while DispatchFirst raises on entry 0.
			sink.Raise(this, item);
		}
		public void DispatchFirst(AttributeCollection item)
		{
			IEventSink sink = (IEventSink)this.stageStack.GetAt(0);
			sink.Raise(this, item);
		}
		public void PushError(AttributeCollection item)
		{
			this.errorStack.Push(item);
		}
		public void PushOutput(AttributeCollection item)
		{
			this.outputStack.Push(item);
		}
		public void InsertStage(IEventSink stage)
		{
			this.stageStack.InsertAt(stage, 0);
		}
		public void SetDepth(int value)
		{
			this.depth = value;
		}
		public void SetCurrentStream(OutputWriter stream)
		{
			this.currentStream = stream;
		}
		public OutputWriter GetCurrentStream()
		{
			return this.currentStream;
		}
		public HeaderHolder GetResponse()
		{
			return this.Response;
		}
	}
}
