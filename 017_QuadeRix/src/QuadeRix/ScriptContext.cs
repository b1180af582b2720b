/*
 * Holds the per-run state a script executes against: a table of named items and objects, four
 * stacks (primary, extra and base items, plus reporters), a stack of base locations, and the
 * output format options in Format. The constructor fills the table with the built-in underscore
 * items, adds the HTTP ones when a web context wrapper exists, and pushes the output, meta and
 * reporter entries that the peek methods read. Execute and ExecuteOperation find or wrap a handler
 * and hand it to Run, which pushes any supplied items and reporter, runs the handler against this
 * context, and pops them again. ApplyFormatOptions turns '@' names on the input item into Format
 * settings, and Clone builds a sibling context that shares the operation table.
 */
using System;
using System.Collections;
using System.Reflection;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class ScriptContext
	{
		/// <summary>
		/// Reserved keys in the object table; CreateItem refuses to create any new name that begins
		/// with Prefix.
		/// </summary>
		public const string Feeds = "_feeds";
		public const string HttpHeaders = "_httpheaders";
		public const string Input = "_input";
		public const string Meta = "_meta";
		public const string Output = "_output";
		public const string Prefix = "_";
		public const string Profile = "_profile";
		public const string Connection = "_connection";
		public const string Query = "_query";
		public const string Update = "_update";
		public const string Where = "_where";

		private ObjectStack serviceStack;
		/// <summary>
		/// Operations registered by link; Clone hands the same table reference to the copy.
		/// </summary>
		internal ObjectTable outputs = new ObjectTable();
		/// <summary>
		/// Handler whose ApplyDebugOutput runs in Finish; it stays null, and Finish does nothing,
		/// until SetCloser is called.
		/// </summary>
		internal IItemHandler closer = null;
		/// <summary>
		/// Line break text for output: "&lt;br/&gt;" once the constructor finds a web context,
		/// otherwise "\n".
		/// </summary>
		internal string NewLine = "\n";
		public CertificateOptions Format = new CertificateOptions();
		internal ObjectTable operations = new ObjectTable();
		private ObjectStack primaryStack;
		/// <summary>
		/// Main name table for items and built-in objects; GetObjects, the item lookups,
		/// ReplaceItem and DumpItems all go through it.
		/// </summary>
		internal ObjectTable objects;
		internal int level = 0;
		internal IFolderNavigator session;
		private ObjectStack itemStack;
		internal bool closed = false;
		private ObjectStack extraStack;
		internal bool isOpen = false;
		public InputStream configSource = null;
		internal FormatterLoader registry;
		public Logger request = null;
		internal string label = "";
		internal ObjectStack separators;
		internal InputStream config = null;
		internal EventDispatcher invoker = null;
		internal ObjectTable locals = new ObjectTable();
		/// <summary>
		/// Kept apart from objects: only GetObjectValue and SetObjectValue read or write it, using
		/// trimmed names as keys.
		/// </summary>
		private ObjectTable namedObjects = new ObjectTable();
		/// <summary>
		/// Carries the RsbConnection2 this context was built from; InitializeResolver, Runtime,
		/// Clone and the event service read it back.
		/// </summary>
		private UnsetElement.UnsetContext ownerContext;

		public ScriptContext(RsbConnection2 connection, IItemReporter reporter, InputStream source, InputStream input)
		{
			// The owner must be set before InitializeResolver runs at the end of the constructor,
			// because that method reads the connection's error state from it.
			ownerContext.owner = connection;
			request = connection.GetDispatcher();
			session = connection.GetFolderNavigator();
			invoker = connection.GetSession();
			registry = new FormatterLoader();
			SetConfigField(input);
			configSource = source;
			objects = new ObjectTable();
			primaryStack = new ObjectStack();
			extraStack = new ObjectStack();
			itemStack = new ObjectStack();
			serviceStack = new ObjectStack();
			separators = new ObjectStack();
			// A null bottom entry lets separators.Peek() succeed whatever is pushed later: the
			// application root of the web context, or else the connection's root folder.
			separators.Push(null);
			// GetOrCreateItem adds each of these items to the table under its raw name, so the
			// reserved underscore names can be made here even though CreateItem refuses them.
			ChannelInfo inputItem = GetOrCreateItem(Input);
			GetObjects().Set(Input, inputItem);
			ChannelInfo meta = GetOrCreateItem("_meta");
			ChannelInfo output = GetOrCreateItem("_output");
			output.RemoveChild(inputItem);
			GetObjects().Set("_output", output);
			// Output is the starting entry of both the primary and extra stacks, and meta is the
			// starting entry of the item stack; the Pop methods can later take these off as well.
			PushPrimaryItem(output);
			PushExtraItem(output);
			PushItem(meta);
			serviceStack.Push(reporter);
			// The "_" key maps to a ForwardingItem that holds a reference back to this context.
			GetObjects().Set("_", new ForwardingItem(this));
			IFileAccessor httpContext = (IFileAccessor)ContextFactory.CreateWrapper();
			// The HTTP-only objects and the "<br/>" line break are added only when a web context
			// wrapper exists; the separator stack gets the web root, or else the connection's root.
			if (httpContext != null)
			{
				NewLine = "<br/>";
				GetObjects().Set("_httpheaders", new HttpHeaderItem(this));
				GetObjects().Set("_request", new RequestStore());
				GetObjects().Set("_response", new ResponseStore(this));
				GetObjects().Set("_cookies", new CookieStore(this));
				// The session store is added only when the wrapper can create a session; otherwise
				// "_session" stays absent from the table.
				if (httpContext.CreateSession() != null)
				{
					GetObjects().Set("_session", new SessionStore());
				}
				separators.Push(httpContext.MapPath("~"));
			}
			else
			{
				separators.Push(connection.GetConnectionUrl());
			}
			GetObjects().Set(LogStore.LogKey, new LogStore(this));
			GetObjects().Set("_about", new AboutItem(this));
			GetObjects().Set("_context", new ContextStore(this));
			GetObjects().Set(ProfileStore.ProfileAlias, new ProfileStore(this));
			GetObjects().Set("_rsb", new CacheAttributes(this));
			GetObjects().Set("_settings", new SettingsItem(this));
			// Runs last so that session and the owner are already set; it fills Format.Store,
			// which GetProcessor returns.
			InitializeResolver();
		}

		/// <summary>
		/// The key is settings.Link passed through RsbUtilities.StripQueryString; registering
		/// settings under a key already present replaces the earlier entry.
		/// </summary>
		public void RegisterOperation(ServiceSettings settings)
		{
			operations.Set(RsbUtilities.StripQueryString(settings.Link), settings);
		}

		public void UnregisterOperation(ServiceSettings settings)
		{
			// The same stripped key is rebuilt here, so only an entry stored by RegisterOperation
			// under that form is found and removed.
			if (operations.Get(RsbUtilities.StripQueryString(settings.Link)) != null)
			{
				operations.RemoveKey(RsbUtilities.StripQueryString(settings.Link));
			}
		}

		public OperationInfo LookupPlugin(string name)
		{
			// Names are resolved against the base location on top of the separator stack.
			ITransferHandler handler = (ITransferHandler)RsbUtilities.OpenResourceFromUrl(this, (string)separators.Peek(), name);
			return (OperationInfo)handler.GetInfo(this);
		}

		public void Execute(string name, ChannelInfo input, IItemReporter reporter, ChannelInfo extra, ChannelInfo item)
		{
			// Unlike Dispatch, this resolves the name to a handler and runs it here, within this
			// context's stacks, by way of Run.
			ITransferHandler handler = (ITransferHandler)RsbUtilities.OpenResourceFromUrl(this, (string)separators.Peek(), name);
			Run(handler, input, reporter, extra, item, name);
		}

		public void ExecuteOperation(RSBOperation operation, ChannelInfo input, IItemReporter reporter, ChannelInfo extra, ChannelInfo item)
		{
			// Wrapping the operation gives Run the same handler interface as a resolved resource;
			// the name given to Run comes from RsbUtilities.GetOperationName.
			ITransferHandler runner = new OperationRunner(operation);
			Run(runner, input, reporter, extra, item, RsbUtilities.GetOperationName(operation));
		}

		private void Run(ITransferHandler handler, ChannelInfo input, IItemReporter reporter, ChannelInfo extra, ChannelInfo item, string name)
		{
			try
			{
				// Only non-null arguments are pushed, and the finally block tests the same
				// arguments, so each stack ends at the depth it had before, even when the handler
				// throws.
				if (input != null)
				{
					PushPrimaryItem(input);
				}
				if (extra != null)
				{
					PushExtraItem(extra);
				}
				if (item != null)
				{
					PushItem(item);
				}
				if (reporter != null)
				{
					PushService(reporter);
				}
				// Only the first run that finds Subject unset names it; nested runs keep that
				// name, and the finally block does not clear it.
				if (Format.Subject == null)
				{
					Format.Subject = name;
				}
				handler.ReadFile(this, true);
			}
			finally
			{
				if (input != null)
				{
					PopPrimaryItem();
				}
				if (extra != null)
				{
					PopExtraItem();
				}
				if (item != null)
				{
					PopItem();
				}
				if (reporter != null)
				{
					PopService();
				}
			}
		}

		public void Dispatch(string name, ChannelInfo input, RSBCallback callback, ChannelInfo extra, ChannelInfo item)
		{
			// Hands the call to the event dispatcher taken from the connection; no stacks of this
			// context are pushed for it.
			invoker.Trigger(name, input, callback, extra, item);
		}

		public ChannelInfo CreateBlankItem()
		{
			return new ChannelInfo();
		}

		private void InitializeResolver()
		{
			// The bridge wraps the navigator with the owner's error state, and ImportResolver
			// layers over both; the result becomes Format.Store.
			IFolderLookup bridge = new ResolverBridge(session, ownerContext.owner.GetErrorState());
			IFolderLookup resolver = new ImportResolver(bridge, session);
			Format.Store = resolver;
		}

		public void ClearItemValue(string name)
		{
			try
			{
				// A name that fails normalization raises RSBException, which the empty catch
				// swallows, so the call simply does nothing.
				string key = RsbUtilities.NormalizeItemName(name);
				// Reserved names starting with '_' are left in place; only user items can be
				// cleared.
				if (DotStuffedReader.CharAt<string>(key, 0, '\u0256', 582) == '_')
				{
					return;
				}
				ChannelInfo item = (ChannelInfo)GetObjects().Get(key);
				if (item != null)
				{
					GetObjects().RemoveKey(key);
					// The removed item's Name is blanked, so code that still holds it no longer
					// sees the old name.
					item.Name = "";
				}
			}
			catch (RSBException)
			{
			}
		}

		public void Finish()
		{
			if (closer != null)
			{
				// Without a closer set through SetCloser, finishing has no effect.
				closer.ApplyDebugOutput(this);
			}
		}

		public string DumpItems()
		{
			string result = "";
			// Produces a text report: for each key, a header line with the key, a dashed rule, and
			// then one line per attribute name and value.
			ListCursor keys = (ListCursor)GetObjects().KeyList();
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				result = global::MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(result, "\nItem ", key, "\n", '-', 9);
				result = PathAndCryptoSupport.JoinPaths<string, string>(result, "--------------------------------------------------------\n", 805, 770);
				ChannelInfo item = TryGetItem(key);
				// A null pattern is passed to FindChildren here; the results are treated as
				// attribute names.
				UntypedList names = (UntypedList)item.FindChildren(null, false);
				for (int i = 0; i < names.CountItems(); i++)
				{
					try
					{
						result = global::MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(result, "\n", (string)names.GetAt(i), " = ", '\u0314', 816);
						result = PathAndCryptoSupport.JoinPaths<string, string>(result, item.GetAttributeValue((string)names.GetAt(i)), 757, 722);
					}
					catch (Exception ex)
					{
						// If reading one attribute fails, its exception message goes into the
						// report in place of the value, and the loop moves on to the next name.
						result = PathAndCryptoSupport.JoinPaths<string, string>(result, ProtocolException.GetMessage(ex), 581, 610);
					}
				}
			}
			return result;
		}

		public IItemReporter PeekService()
		{
			// Reads position 0 of the service stack through GetItemAt instead of using Peek,
			// unlike PeekTopService.
			return (IItemReporter)serviceStack.GetItemAt(0);
		}

		public ChannelInfo PeekBaseItem()
		{
			return (ChannelInfo)itemStack.GetItemAt(0);
		}

		public ObjectTable GetObjects()
		{
			return objects;
		}

		public GalveMexFormatter GetFeedFormatter(string name)
		{
			return registry.GetFeedFormatter(name, this) as GalveMexFormatter;
		}

		public RSBFormatter GetFormatter(string name)
		{
			return registry.GetFormatter(name, this) as RSBFormatter;
		}

		public object InvokeFunction(string ns, string name, string[] args)
		{
			object result = null;
			try
			{
				// The registry resolves the function from the namespace, name and arguments;
				// method.Invoke with a null target handles static methods.
				MethodInfo method = registry.GetFunction(ns, name, args, this) as MethodInfo;
				ParameterInfo[] parameters = (ParameterInfo[])ArchiveFileWriter.GetParameters<MethodBase>(method, 94, 112);
				// Arity decides the call form. Example: a method with three parameters called with
				// two args gets [new OperationContext(this), args[0], args[1]]. If the count
				// matches neither form, nothing is invoked and null is returned.
				if (parameters.Length == args.Length)
				{
					result = method.Invoke(null, args);
				}
				else if (parameters.Length == args.Length + 1)
				{
					object[] callArgs = new object[parameters.Length];
					callArgs[0] = new OperationContext(this);
					Array.Copy(args, 0, callArgs, 1, args.Length);
					result = method.Invoke(null, callArgs);
				}
			}
			catch (Exception ex)
			{
				// Every exception, whether from lookup, arity checks or the invoked method itself,
				// is rethrown as RSBException "rsb:invoke_function" with the inner message added.
				throw new RSBException("rsb:invoke_function", "The function '" + ns + "." + name + "' could not be found. The error was: " + ProtocolException.GetMessage(ex));
			}
			return result;
		}

		public ChannelInfo LookupItem(string name)
		{
			return FindItem(name);
		}

		public ChannelInfo CreateItem(string name)
		{
			// The name is normalized before lookup; an item already present is returned as it is,
			// even when its key is reserved.
			string key = RsbUtilities.NormalizeItemName(name);
			ChannelInfo item = (ChannelInfo)GetObjects().Get(key);
			if (item == null)
			{
				// The '_' check runs only when a new item would be created; the message is thrown
				// as RSBException "rsb:create_item".
				if (DotStuffedReader.CharAt<string>(key, 0, '\u032E', 830) == '_')
				{
					throw new RSBException("rsb:create_item", "Item names starting with the character '_' are reserved for internal items.Such items cannot be created.");
				}
				item = new ChannelInfo();
				GetObjects().Set(key, item);
				item.Name = key;
			}
			return item;
		}

		public ChannelInfo GetOrCreateItem(string name)
		{
			// No normalization and no reservation check take place here, in contrast to
			// CreateItem; the raw name is the key.
			ChannelInfo item = (ChannelInfo)GetObjects().Get(name);
			if (item == null)
			{
				item = new ChannelInfo();
				GetObjects().Set(name, item);
				item.Name = name;
			}
			return item;
		}

		public RSBItemFormatter GetItemFormatter(string name)
		{
			return registry.GetItemFormatter(name, this) as RSBItemFormatter;
		}

		public ChannelInfo FindItem(string name)
		{
			ChannelInfo result;
			try
			{
				// Normalizes the name like CreateItem does; a normalization RSBException gives
				// null, which is also the result when the key is absent.
				string key = RsbUtilities.NormalizeItemName(name);
				result = (ChannelInfo)GetObjects().Get(key);
			}
			catch (RSBException)
			{
				result = null;
			}
			return result;
		}

		public ChannelInfo TryGetItem(string name)
		{
			// Raw-name lookup with no normalization; a table value that is not a ChannelInfo makes
			// the cast throw.
			return (ChannelInfo)GetObjects().Get(name);
		}

		public int GetLevel()
		{
			return level;
		}

		public FormatterLoader GetRegistry()
		{
			return registry;
		}

		public IFolderLookup GetProcessor()
		{
			return Format.Store as IFolderLookup;
		}

		public IFolderNavigator GetSession()
		{
			return session;
		}

		public RSBOperation GetOperation(string name)
		{
			return registry.GetOperation(name, this) as RSBOperation;
		}

		public IKeywordResolver GetFilter(string name)
		{
			return (IKeywordResolver)registry.GetCompiledScript(name, this);
		}

		public InputStream GetConfigSource()
		{
			// Returns the config field, set from the constructor's input argument or through
			// SetConfig; configSource is not read here.
			return GetConfigField();
		}

		public string GetLabel()
		{
			return label;
		}

		public string GenerateUniqueName(string prefix)
		{
			// A null or empty prefix (as the helper tests for it) is replaced with "_default".
			if (prefix == null || TextHelper2.Matches<string, string>(prefix, "", 468, 483))
			{
				prefix = "_default";
			}
			string name;
			// Candidates are built from the prefix and a counter starting at 1, and the loop ends
			// at the first one TryGetItem does not find. The name is returned without adding an
			// item, so the lock covers only the search.
			lock (this)
			{
				int counter = 1;
				do
				{
					name = (string)global::MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(prefix, counter++, 434, 447);
				}
				while (TryGetItem(name) != null);
			}
			return name;
		}

		/// <summary>
		/// The app root and bin paths of the host this script runs in, as the scheduler ops give
		/// them to a task: the url and settings name the RsbConnection2 host was made with.
		/// </summary>
		internal RuntimePaths Runtime
		{
			get { return new RuntimePaths(ownerContext.owner); }
		}

		/// <summary>
		/// A lightweight view over the host connection: each property asks the host again on every
		/// read instead of storing the value.
		/// </summary>
		internal struct RuntimePaths
		{
			private readonly RsbConnection2 host;

			internal RuntimePaths(RsbConnection2 host)
			{
				this.host = host;
			}

			internal string AppRootDir { get { return host.GetConnectionUrl(); } }

			internal string AppBinPath { get { return host.GetSettingsName(); } }
		}

		public ScriptContext Clone(IItemReporter reporter, InputStream source, InputStream input)
		{
			// The clone gets its own fresh tables and stacks built by the constructor, with the
			// same owner connection but the reporter and streams passed in here.
			ScriptContext clone = new ScriptContext(ownerContext.owner, reporter, source, input);
			ChannelInfo top = PeekTopItem();
			// The clone's "_meta" entry and its item stack now hold this context's current top
			// item in place of the fresh meta item; pop then push keeps the stack depth at one.
			clone.objects.Set("_meta", top);
			clone.PopItem();
			clone.PushItem(top);
			// The operation table is shared by reference, so a registration made through either
			// context is visible to both; Format.D is copied across.
			clone.operations = operations;
			clone.Format.D = Format.D;
			return clone;
		}

		public object CreateService(string name)
		{
			object service;
			// Each call returns a new service instance; a null name or any name that is not
			// recognized gives null.
			if (name == null)
			{
				service = null;
			}
			else if (TextHelper2.Matches<string, string>(name, "file.service", 565, 514))
			{
				service = new RoutingFileService(this);
			}
			else if (TextHelper2.Matches<string, string>(name, "language.service", 35, 20))
			{
				service = new RsbLanguageService(this);
			}
			else if (TextHelper2.Matches<string, string>(name, "http.service", 526, 569))
			{
				service = new HttpServiceAccessor();
			}
			else if (TextHelper2.Matches<string, string>(name, "log.service", 696, 655))
			{
				service = new RsbLogService(this);
			}
			else if (name == "event.service")
			{
				service = new EventService(ownerContext.owner);
			}
			else
			{
				service = null;
			}
			return service;
		}

		public IItemReporter PeekTopService()
		{
			return (IItemReporter)serviceStack.Peek();
		}

		public ChannelInfo PeekPrimaryItem()
		{
			return (ChannelInfo)primaryStack.Peek();
		}

		public ChannelInfo PeekTopItem()
		{
			return (ChannelInfo)itemStack.Peek();
		}

		public ChannelInfo PeekExtraItem()
		{
			return (ChannelInfo)extraStack.Peek();
		}

		public IItemReporter PopService()
		{
			IItemReporter result;
			// Any exception from popping, such as one raised by an empty stack, is swallowed and
			// null is returned; the three item Pop methods follow the same rule.
			try
			{
				result = (IItemReporter)serviceStack.Pop();
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		public ChannelInfo PopPrimaryItem()
		{
			ChannelInfo result;
			try
			{
				result = (ChannelInfo)primaryStack.Pop();
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		public ChannelInfo PopItem()
		{
			ChannelInfo result;
			try
			{
				result = (ChannelInfo)itemStack.Pop();
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		public ChannelInfo PopExtraItem()
		{
			ChannelInfo result;
			try
			{
				result = (ChannelInfo)extraStack.Pop();
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		public void ApplyFormatOptions()
		{
			// Reads the children of the "_input" item as option names, uses the first value of
			// each, and applies the ones handled below to Format, the top item or the input item.
			ChannelInfo input = GetOrCreateItem(Input);
			ChannelInfo top = PeekTopItem();
			UntypedList names = (UntypedList)input.FindChildList("*");
			bool customFormat = false;
			for (int i = 0; i < names.CountItems(); i++)
			{
				string name = (string)names.GetAt(i);
				// Reset for every name, so only an @format entry in the same pass can make its
				// value the pattern.
				customFormat = false;
				string value = (string)input.FindValues(name, true).GetAt(0);
				if (!TextHelper2.Matches<string, string>(name, "@", 785, 809))
				{
					continue;
				}
				if (TextHelper2.Matches<string, string>(name, "@format", 371, 324))
				{
					customFormat = true;
					// Example: @format with value csv is rewritten to the name "@csv" and then
					// runs through the same branches. If no branch takes the new name, the
					// customFormat branch makes the raw value the pattern.
					name = PathAndCryptoSupport.JoinPaths<string, string>("@", value, 197, 226);
				}
				if (TextHelper2.Matches<string, string>(name, "@html", 446, 393))
				{
					Format.Pattern = "html";
				}
				else if (TextHelper2.Matches<string, string>(name, "@html-x", 308, 259))
				{
					Format.Pattern = "html";
					// The "-x" variants set the same pattern as their base form and also add the
					// "ex_non_rss" line to Format's options.
					RsbUtilities.AppendIndentedLine("ex_non_rss", Format);
				}
				else if (TextHelper2.Matches<string, string>(name, "@info", 890, 845))
				{
					Format.SerialNumber = "info";
				}
				else if (TextHelper2.Matches<string, string>(name, "@info-j", 178, 133))
				{
					Format.Pattern = "info-j";
					Format.SerialNumber = "info";
				}
				else if (TextHelper2.Matches<string, string>(name, "@x-http-method", 780, 827))
				{
					string httpMethod = (string)top.ResolveAttribute("data:httpmethod", false);
					// The override applies only when the top item has no method yet or has post or
					// get (compared without case); any other method that is already set is kept.
					if (httpMethod == null || TextCodec.EqualsIgnoreCase(httpMethod, "post") || TextCodec.EqualsIgnoreCase(httpMethod, "get"))
					{
						top.AddAttribute("data:httpmethod", (string)TransferEventsBase.EncodeValue<string>(value, '\u023C', 551));
					}
				}
				else if (TextHelper2.Matches<string, string>(name, "@odata", 102, 81))
				{
					Format.Pattern = "odata";
				}
				else if (TextHelper2.Matches<string, string>(name, "@odataj", 980, 995))
				{
					Format.Pattern = "odata_json";
				}
				else if (TextHelper2.Matches<string, string>(name, "@infoxml", 688, 647))
				{
					Format.Pattern = "infoxml";
					Format.SerialNumber = "info";
				}
				else if (TextHelper2.Matches<string, string>(name, "@json", 723, 740))
				{
					Format.Pattern = "json";
				}
				else if (TextHelper2.Matches<string, string>(name, "@json-x", 754, 709))
				{
					Format.Pattern = "json";
					RsbUtilities.AppendIndentedLine("ex_non_rss", Format);
				}
				else if (TextHelper2.Matches<string, string>(name, "@jsonp", 509, 458) || TextHelper2.Matches<string, string>(name, "@callback", 531, 548))
				{
					Format.Pattern = "jsonp";
					// The callback name is looked for in order: the option value, then the input's
					// "callback" value, then its "jsonp" value, and finally the default
					// "jsonpResponse". It is stored in Format.Container.
					if (RsbUtilities.IsNullOrEmpty(value))
					{
						UntypedList values = input.FindValues("callback", true);
						if (values != null)
						{
							value = (string)values.GetAt(0);
						}
					}
					if (RsbUtilities.IsNullOrEmpty(value))
					{
						UntypedList values = input.FindValues("jsonp", true);
						if (values != null)
						{
							value = (string)values.GetAt(0);
						}
					}
					if (RsbUtilities.IsNullOrEmpty(value))
					{
						value = "jsonpResponse";
					}
					Format.Container = value;
				}
				else if (TextHelper2.Matches<string, string>(name, "@rss", 227, 212))
				{
					Format.Pattern = "rss";
				}
				else if (TextHelper2.Matches<string, string>(name, "@csv", 75, 124))
				{
					Format.Pattern = "csv";
				}
				else if (TextHelper2.Matches<string, string>(name, "@console", 181, 130))
				{
					// The console's own mark: its table is the output unless a format was asked for.
					if (Format.Pattern == null)
						Format.Pattern = "console";
				}
				else if (TextHelper2.Matches<string, string>(name, "@csv-x", 562, 517))
				{
					Format.Pattern = "csv";
					RsbUtilities.AppendIndentedLine("ex_non_rss", Format);
				}
				else if (TextHelper2.Matches<string, string>(name, "@tsv", 291, 276))
				{
					Format.Pattern = "tsv";
				}
				else if (TextHelper2.Matches<string, string>(name, "@tsv-x", 162, 149))
				{
					Format.Pattern = "tsv";
					RsbUtilities.AppendIndentedLine("ex_non_rss", Format);
				}
				else if (TextHelper2.Matches<string, string>(name, "@ctable", 218, 237))
				{
					Format.IsExportable = true;
				}
				else if (TextHelper2.Matches<string, string>(name, "@infocon", 465, 486))
				{
					Format.SerialNumber = "info";
					Format.Pattern = "infocon";
				}
				else if (TextHelper2.Matches<string, string>(name, "@igoogle", 160, 151))
				{
					// A value of info picks the info pattern; any other value only sets
					// HasPrivateKey and leaves the pattern as it is.
					if (TextHelper2.Matches<string, string>(value, "info", 260, 307))
					{
						Format.SerialNumber = "info";
						Format.Pattern = "googlegadgetinfo";
					}
					else
					{
						Format.HasPrivateKey = true;
					}
				}
				else if (TextHelper2.Matches<string, string>(name, "@xls", 95, 104))
				{
					Format.Pattern = "iqy";
					Format.SerialNumber = "info";
				}
				else if (TextHelper2.Matches<string, string>(name, "@xls-x", 796, 811))
				{
					Format.Pattern = "iqy";
					Format.SerialNumber = "info";
					RsbUtilities.AppendIndentedLine("ex_non_rss", Format);
				}
				else if (TextHelper2.Matches<string, string>(name, "@atom", 882, 837))
				{
					Format.Pattern = "atom";
				}
				else if (TextHelper2.Matches<string, string>(name, "@csize", 586, 637))
				{
					Format.KeyUsage = value;
				}
				else if (TextHelper2.Matches<string, string>(name, "@soap", 239, 216))
				{
					Format.Pattern = "soap";
				}
				else if (TextHelper2.Matches<string, string>(name, "@fmtoptions", 781, 826))
				{
					// The option value is passed as-is to the same helper the "-x" variants use,
					// which adds it to Format's options.
					RsbUtilities.AppendIndentedLine(value, Format);
				}
				else if (TextHelper2.Matches<string, string>(name, "@wsdl", 230, 209))
				{
					Format.SerialNumber = "info";
					Format.Pattern = "wsdl";
				}
				else if (TextHelper2.Matches<string, string>(name, "@odata", 909, 949))
				{
					Format.Pattern = "odata";
				}
				else if (TextHelper2.Matches<string, string>(name, "@dsdefault", 679, 671))
				{
					Format.Pattern = "dsdefault";
				}
				else if (TextHelper2.Matches<string, string>(name, "@phone", 56, 15))
				{
					Format.Pattern = "phone";
				}
				else if (TextHelper2.Matches<string, string>(name, "@phoneinfo", 175, 152))
				{
					Format.Pattern = "phoneinfo";
					Format.SerialNumber = "info";
				}
				else if (TextHelper2.Matches<string, string>(name, PathAndCryptoSupport.JoinPaths<string, string>("@", ConnectionFieldNames.AuthTokenField, 1021, 986), 93, 106))
				{
					Format.Scheme = value;
				}
				else if (customFormat)
				{
					Format.Pattern = value;
				}
				else if (name.StartsWith("@ns:"))
				{
					NamespaceDeclaration declaration = new NamespaceDeclaration();
					// Both namespace forms are turned into a declaration text and parsed; a pair
					// is stored on the input item only when parsing produced a prefix.
					declaration.ParseDeclaration("xml" + TextCodec.TailOfString(name, 1) + "=" + value);
					if (declaration.Prefix != null)
					{
						input.SetCustomAttribute(declaration.Prefix, declaration.Uri);
					}
				}
				else if (name.StartsWith("@xmlns:"))
				{
					NamespaceDeclaration declaration = new NamespaceDeclaration();
					declaration.ParseDeclaration(TextCodec.TailOfString(name, 1) + "=" + value);
					if (declaration.Prefix != null)
					{
						input.SetCustomAttribute(declaration.Prefix, declaration.Uri);
					}
				}
				else
				{
					// Any '@' name no branch handles has its values on the input item replaced by
					// a null list.
					input.SetAttributeValues(name, (UntypedList)null);
				}
			}
		}

		public void PushService(IItemReporter reporter)
		{
			serviceStack.Push(reporter);
		}

		public void PushPrimaryItem(ChannelInfo item)
		{
			primaryStack.Push(item);
		}

		public void NotifyService(ChannelInfo item)
		{
			IItemReporter reporter = PeekTopService();
			// Sends the item to the reporter on top of the service stack; NotifyBaseService
			// instead uses position 0, the same slot PeekService reads and InsertService
			// overwrites.
			reporter.AddItem(this, item);
		}

		public void NotifyBaseService(ChannelInfo item)
		{
			IItemReporter reporter = (IItemReporter)serviceStack.GetItemAt(0);
			reporter.AddItem(this, item);
		}

		public void PushItem(ChannelInfo item)
		{
			itemStack.Push(item);
		}

		public void PushExtraItem(ChannelInfo item)
		{
			extraStack.Push(item);
		}

		public void InsertService(IItemReporter reporter)
		{
			// Overwrites position 0 in place instead of pushing, so the stack's depth does not
			// change.
			serviceStack.SetItemAt(reporter, 0);
		}

		public void SetCloser(IItemHandler handler)
		{
			closer = handler;
		}

		public void SetLevel(int value)
		{
			level = value;
		}

		public void SetConfig(InputStream value)
		{
			SetConfigField(value);
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		public void SetConfigField(InputStream value)
		{
			config = value;
		}

		public InputStream GetConfigField()
		{
			return config;
		}

		public CertificateOptions GetFormatting()
		{
			return Format;
		}

		public void ReplaceItem(ChannelInfo oldItem, ChannelInfo newItem)
		{
			// Swaps by reference identity, first in the object table and then in the extra stack;
			// the primary, item and service stacks still hold oldItem afterward.
			ListCursor keys = (ListCursor)objects.KeyList();
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				ChannelInfo item = (ChannelInfo)objects.Get(key);
				if (ReferenceEquals(item, oldItem))
				{
					objects.Set(key, newItem);
				}
			}
			for (int i = 0; i < extraStack.Depth(); i++)
			{
				ChannelInfo item = (ChannelInfo)extraStack.GetItemAt(i);
				if (ReferenceEquals(item, oldItem))
				{
					extraStack.SetItemAt(newItem, i);
				}
			}
		}

		public void RegisterItem(string name, ChannelInfo item)
		{
			// Before the item is stored under the name, the name is passed along with Format.Chain
			// to the SessionHandler helper.
			SessionHandler.CollectState<ArrayList, object>(Format.Chain, name, 492, 393);
			objects.Set(name, item);
		}

		public object GetObjectValue(string name)
		{
			if (name != null)
			{
				// Names are trimmed before lookup, so names that differ only by surrounding
				// whitespace share one entry; a null name gives null.
				string key = EnumParser.TrimText<string>(name, 289, 296);
				if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(namedObjects, key, 501, '\u01AE'))
				{
					return namedObjects.Get(key);
				}
			}
			return null;
		}

		public void SetObjectValue(string name, object value)
		{
			if (name == null)
			{
				throw new RSBException("rsb:setObject", "The 'objName' can not be null.");
			}
			string key = EnumParser.TrimText<string>(name, 557, 548);
			// Setting null removes the entry when it exists, so a later GetObjectValue returns
			// null; a null name throws RSBException "rsb:setObject".
			if (value != null)
			{
				namedObjects.Set(key, value);
			}
			else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(namedObjects, key, 606, '\u0205'))
			{
				namedObjects.RemoveKey(key);
			}
		}
	}
}
