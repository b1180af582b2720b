/*
 * Bridges a request-handling host and script contexts, and stores attribute values for items.
 * RsbConnection2 reads its operation names from a profile on construction, builds a ScriptContext
 * from the incoming HTTP request and proxy settings, and fills that context's "_input" item from
 * parameters, an item or the request body before refreshing the "_meta" link. Static parallel
 * lists record operations together with their items and result slots, and those slots are looked
 * up by index. ItemAttributes2 keeps a table from attribute names to value lists, with case rules,
 * prefix fallback lookup and 1-based indexed writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelmeTro;
using MelmeTro.help.mft;


namespace QuadeRix
{
	
	internal sealed class RsbConnection2
	{
		internal const string EmptyValue = "";
		
		internal const string CacheExtension = ".cache";
		
		/// <summary>
		/// Created in the constructor from this connection, then handed to the Logger; Release
		/// stops it and clears both fields.
		/// </summary>
		private EventDispatcher dispatcher;
		
		private Logger logger;
		
		private string serialNumber;
		
		private int mode;
		
		private string connectionUrl;
		
		private IFolderNavigator folderNavigator;
		
		public static bool DebugEnabled = false;
		
		/// <summary>
		/// Key holds the settings name passed to the constructor; Value holds whatever
		/// GetErrorState and SetErrorState exchange.
		/// </summary>
		private DefaultPacketBuffer.KeyValueEntry settings;
		
		/// <summary>
		/// The six operation names below are static, so every constructed connection overwrites
		/// them for all instances, and the last one built wins.
		/// </summary>
		public static string LogOperation = "";
		
		public static string AccessOperation = "";
		
		public static string AuthenticateOperation = "";
		
		public static string AuthorizeOperation = "";
		
		public static string WebStartOperation = "";
		
		public static string WebEndOperation = "";
		
		public static string PlatformName = ".NET";
		
		/// <summary>
		/// Static and shared by all connections; the constructor sets its "send" entry each time
		/// one is built.
		/// </summary>
		private static ObjectTable operationSettings = new ObjectTable();
		
		/// <summary>
		/// These three lists run in parallel: index i in each refers to the same registered
		/// operation, and AddOperationItems extends all three together to keep them aligned.
		/// </summary>
		private static UntypedList operations = new UntypedList();
		
		private static UntypedList operationItems = new UntypedList();
		
		private static UntypedList operationResults = new UntypedList();
		
		public const string ApiVersion = "v2";
		
		internal const string ParamKey = "x";
		
		internal const string LocalCacheScheme = "rsbcache://local/";
		
		internal const string InvalidSnoMarker = "INVALID_UNDEFINED_SNO";
		
		public const string OpsNamespace = "http://www.vendor.example/ns?BeldeVio/v2/";
		
		public const string AnonymousNamespace = "http://www.vendor.example/ns?BeldeVio/v2/anonymous/";
		
		/// <summary>
		/// Rebuilds the query string from the primary item, records it in Format.j and adds an
		/// rss:link attribute to the "_meta" item; each Apply and Prepare method calls it last,
		/// after ApplyFormatOptions.
		/// </summary>
		private static void UpdateLink(ScriptContext context)
		{
			string query = RsbUtilities.BuildQueryString(context.PeekPrimaryItem());
			var meta = context.GetOrCreateItem("_meta");
			meta.AddAttribute("rss:link", PathAndCryptoSupport.JoinPaths<string, string>(RsbUtilities.GetServerBaseUrl(), "", 982, 1009));
			context.Format.j = query;
		}
		
		/// <summary>
		/// A null url is stored as "", so GetConnectionUrl never returns null and the
		/// ProfileManager2 below always receives a string.
		/// </summary>
		public RsbConnection2(string url, string settingsName)
		{
			settings = new DefaultPacketBuffer.KeyValueEntry();
			connectionUrl = null;
			settings.Key = null;
			logger = null;
			dispatcher = null;
			serialNumber = "INVALID_UNDEFINED_SNO";
			mode = 0;
			folderNavigator = null;
			settings.Value = null;
			if (url == null)
			{
				connectionUrl = "";
			}
			else
			{
				connectionUrl = url;
			}
			settings.Key = settingsName;
			ProfileManager2 profile = new ProfileManager2(connectionUrl);
			operationSettings.Set("send", "portSendToPort");
			// Each operation name falls back to a built-in default when the profile returns null
			// or "", so a profile that sets none of them still yields usable names.
			LogOperation = profile.GetValue("logoperation");
			if (FileUtils.IsNullOrEmpty(LogOperation))
			{
				LogOperation = "appSetAppLogs";
			}
			AccessOperation = profile.GetValue("accessoperation");
			if (FileUtils.IsNullOrEmpty(AccessOperation))
			{
				AccessOperation = "appSetRequestLogs";
			}
			AuthenticateOperation = profile.GetValue("authenticateoperation");
			if (FileUtils.IsNullOrEmpty(AuthenticateOperation))
			{
				AuthenticateOperation = "appAuthenticate";
			}
			AuthorizeOperation = profile.GetValue("authorizeoperation");
			if (FileUtils.IsNullOrEmpty(AuthorizeOperation))
			{
				AuthorizeOperation = "appAuthorize";
			}
			WebStartOperation = profile.GetValue("webstartoperation");
			if (FileUtils.IsNullOrEmpty(WebStartOperation))
			{
				WebStartOperation = "appWebStart";
			}
			WebEndOperation = profile.GetValue("webendoperation");
			if (FileUtils.IsNullOrEmpty(WebEndOperation))
			{
				WebEndOperation = "appWebEnd";
			}
			// Order matters: the logger needs the dispatcher, and the catalog needs both the
			// settings name and the logger.
			dispatcher = new EventDispatcher(this);
			logger = new Logger(dispatcher);
			folderNavigator = new AssemblyCatalog(settings.Key, logger);
		}
		
		public IFolderNavigator GetFolderNavigator()
		{
			return folderNavigator;
		}
		
		public string GetConnectionUrl()
		{
			return connectionUrl;
		}
		
		public string GetSettingsName()
		{
			return settings.Key;
		}
		
		/// <summary>
		/// Returns the logger, not the dispatcher, despite the method name; GetSession returns the
		/// dispatcher.
		/// </summary>
		public Logger GetDispatcher()
		{
			return logger;
		}
		
		public EventDispatcher GetSession()
		{
			return dispatcher;
		}
		
		/// <summary>
		/// Clears every existing "_input" attribute first, so parameters from an earlier call never
		/// leak into this one.
		/// </summary>
		public void ApplyInputParams(RSBContext context, Hashtable parameters)
		{
			ScriptContext scriptContext = ((OperationContext)context).GetServerContext();
			var input = scriptContext.GetOrCreateItem("_input");
			input.RemoveAttribute("*");
			if (parameters != null)
			{
				foreach (string key in UserDataSettings.GetHashtableKeys<Hashtable>(parameters, 'Ň', 300))
				{
					string name = key;
					// Keys that ParseUri rejects are passed through ToSafeIdentifier; keys it
					// accepts are used as given.
					if (RsbUtilities.ParseUri(key) == null)
					{
						name = FileUtils.ToSafeIdentifier(key);
					}
					object value = pg_advintro_rst.LookupHashtableItem<object, Hashtable>(parameters, key, '̦', 845);
					// Only strings and sequences of strings are copied; a sequence adds one
					// attribute per element under the name combined with "#", and values of any
					// other type are dropped without error.
					if (value is string)
					{
						input.AddAttribute(name, (string)value);
					}
					else if (value is IEnumerable<string>)
					{
						foreach (string item in (IEnumerable<string>)value)
						{
							input.AddAttribute(PathAndCryptoSupport.JoinPaths<string, string>(name, "#", 93, 122), item);
						}
					}
				}
			}
			scriptContext.ApplyFormatOptions();
			UpdateLink(scriptContext);
		}
		
		/// <summary>
		/// Same reset-then-fill sequence as ApplyInputParams, but the "_input" attributes come from
		/// the wrapped item's record.
		/// </summary>
		public void ApplyItem(RSBContext context, RSBItem item)
		{
			ScriptContext scriptContext = ((OperationContext)context).GetServerContext();
			var input = scriptContext.GetOrCreateItem("_input");
			input.RemoveAttribute("*");
			input.CopyFrom(((ItemWrapper)item).GetRecord(), false);
			scriptContext.ApplyFormatOptions();
			UpdateLink(scriptContext);
		}
		
		/// <summary>
		/// Wraps a new ScriptContext in an OperationContext; the request-derived attributes and the
		/// link are set only when the current wrapper is an IFileAccessor with a request.
		/// </summary>
		public RSBContext CreateContext(FeedHandler handler, InputStream input, InputStream output)
		{
			ScriptContext scriptContext = new ScriptContext(this, handler, input, output);
			object current = ContextFactory.CreateWrapper();
			IFileAccessor accessor = current as IFileAccessor;
			if (accessor != null && accessor.CreateRequest() != null)
			{
				UpdateLink(scriptContext);
				string method = TransferEventsBase.EncodeValue<string>(accessor.CreateRequest().GetHttpMethod(), 'ɖ', 589);
				string overrideMethod = accessor.CreateRequest().GetFormValue("X-HTTP-Method");
				// A POST that carries an X-HTTP-Method form value is recorded under that override
				// method; any other method, including "POST" in any letter case without an
				// override, is recorded as sent.
				if (TextCodec.EqualsIgnoreCase(method, "post") && overrideMethod != null)
				{
					scriptContext.PeekTopItem().AddAttribute("data:httpmethod", TransferEventsBase.EncodeValue<string>(overrideMethod, 'ϻ', 992));
				}
				else
				{
					scriptContext.PeekTopItem().AddAttribute("data:httpmethod", TransferEventsBase.EncodeValue<string>(method, 'Ā', 283));
				}
				string userAgent = accessor.CreateRequest().GetFormValue("User-Agent");
				if (userAgent != null)
				{
					scriptContext.PeekTopItem().AddAttribute("data:useragent", TransferEventsBase.EncodeValue<string>(userAgent, '[', 64));
				}
			}
			scriptContext.Format.l = settings.Key;
			// Reads a fresh profile for each context; each proxy value is copied only when the
			// profile returns non-null, so Format keeps its existing value otherwise.
			ProfileManager2 profile = new ProfileManager2(connectionUrl);
			string value = profile.GetValue("proxy_server");
			if (value != null)
			{
				scriptContext.Format.y = value;
			}
			value = profile.GetValue("proxy_port");
			if (value != null)
			{
				scriptContext.Format.V = value;
			}
			value = profile.GetValue("proxy_user");
			if (value != null)
			{
				scriptContext.Format.khg = value;
			}
			value = profile.GetValue("proxy_password");
			if (value != null)
			{
				scriptContext.Format.N = value;
			}
			value = profile.GetValue("proxy_ssl");
			if (value != null)
			{
				scriptContext.Format.T = value;
			}
			value = profile.GetValue("");
			if (value != null)
			{
				scriptContext.Format.q = value;
			}
			value = profile.GetValue("proxy_auto");
			if (value != null)
			{
				scriptContext.Format.khh = value;
			}
			scriptContext.Format.D = connectionUrl;
			// serialNumber is assigned only in the constructor, so every context receives the same
			// marker value.
			scriptContext.Format.khf = serialNumber;
			return new OperationContext(scriptContext);
		}
		
		public void SendRequest(RSBContext context, IFileInfoReader request, bool option)
		{
			ScriptContext scriptContext = ((OperationContext)context).GetServerContext();
			ODataRequestBuilder builder = new ODataRequestBuilder();
			builder.BuildODataElements(scriptContext, request, option);
		}
		
		public void PrepareRequest(RSBContext context, IFileInfoReader request)
		{
			ScriptContext scriptContext = ((OperationContext)context).GetServerContext();
			bool isSoap = false;
			string[] names = (string[])request.GetAllParameterNames();
			for (int i = 0; !isSoap && names != null && i < names.Length; i++)
			{
				isSoap = FileUtils.EqualsIgnoreCase("@soap", names[i]);
			}
			if (!isSoap)
			{
				isSoap = !FileUtils.IsNullOrEmpty(request.GetFormValue("SOAPAction"));
			}
			IItemFactory reader;
			if (!isSoap)
			{
				reader = new InputItemBuilder();
			}
			else
			{
				reader = new SoapInputHandler();
			}
			reader.ReadSoapInput(scriptContext, request);
			scriptContext.ApplyFormatOptions();
			// When Format.o is set, each attribute matching "up_*" is copied again without its
			// first three characters, so "up_file" also appears as "file" with the same value.
			if (scriptContext.Format.o)
			{
				var item = scriptContext.PeekPrimaryItem();
				UntypedList uploads = (UntypedList)item.FindChildList("up_*");
				for (int i = 0; i < uploads.CountItems(); i++)
				{
					string name = (string)uploads.PeekAt(i);
					string value = item.GetAttributeValue(name);
					item.AddAttribute(TextCodec.TailOfString(name, 3), value);
				}
			}
			UpdateLink(scriptContext);
		}
		
		/// <summary>
		/// Clears both references after stopping the dispatcher, so a second call finds dispatcher
		/// null and skips Stop.
		/// </summary>
		public void Release()
		{
			if (dispatcher != null)
			{
				dispatcher.Stop();
			}
			dispatcher = null;
			logger = null;
		}
		
		/// <summary>
		/// Exceptions are swallowed because one escaping a .NET finalizer would terminate the
		/// process.
		/// </summary>
		~RsbConnection2()
		{
			try
			{
				Release();
			}
			catch
			{
			}
		}
		
		public IDataTypeResolver GetErrorState()
		{
			return settings.Value;
		}
		
		public void SetErrorState(IDataTypeResolver resolver)
		{
			settings.Value = resolver;
		}
		
		public static ObjectTable GetOperationSettings()
		{
			return operationSettings;
		}
		
		/// <summary>
		/// A null operation registers nothing; otherwise the operation, its items (which may be
		/// null) and a null result slot are appended at the same index.
		/// </summary>
		public static void AddOperationItems(RSBOperation operation, RSBItem[] items)
		{
			if ((object)operation != null)
			{
				SessionHandler.CollectState<ArrayList, object>(operations, operation, 531, 630);
				SessionHandler.CollectState<ArrayList, object>(operationItems, items, 1014, 915);
				operationResults.Add(null);
			}
		}
		
		/// <summary>
		/// Replaces all three lists together so their indexes stay aligned.
		/// </summary>
		public static void InitializeOperations()
		{
			operations = new UntypedList();
			operationItems = new UntypedList();
			operationResults = new UntypedList();
		}
		
		/// <summary>
		/// Compares the ResolveType results by reference and keeps scanning after a hit, so the
		/// last matching index is returned, or -1 when none match.
		/// </summary>
		public static int FindOperationIndex(RSBOperation operation)
		{
			int index = -1;
			for (int i = 0; i < operations.CountItems(); i++)
			{
				RSBOperation candidate = (RSBOperation)operations.PeekAt(i);
				if ((object)ReadOperation.ResolveType<object>(operation, 586, 622) == (object)ReadOperation.ResolveType<object>(candidate, 397, 425))
				{
					index = i;
				}
			}
			return index;
		}
		
		/// <summary>
		/// Index -1 yields null, while a registered operation whose items were null yields an empty
		/// array, letting callers tell "not registered" from "no items".
		/// </summary>
		public static RSBItem[] GetItemsAt(int index)
		{
			RSBItem[] items = null;
			if (index != -1)
			{
				items = (RSBItem[])operationItems.PeekAt(index);
				if (items == null)
				{
					items = new RSBItem[0];
				}
			}
			return items;
		}
		
		public static void SetItemAt(RSBItem item, int index)
		{
			operationResults.InsertItemAt(index, item);
		}
		
		/// <summary>
		/// Returns the result slot for the operation's index, which stays null until SetItemAt puts
		/// something there; an unregistered operation also gives null.
		/// </summary>
		public static RSBItem FindItem(RSBOperation operation)
		{
			RSBItem item = null;
			int index = FindOperationIndex(operation);
			if (index != -1)
			{
				item = (RSBItem)operationResults.PeekAt(index);
			}
			return item;
		}
	}
	
	/// <summary>
	/// String constants for file kinds, open modes, flags and the UTF-8 encoding name.
	/// </summary>
	internal sealed class FileConstants
	{
		public const string FileKind = "file";
		
		public const string DirectoryKind = "dir";
		
		public const string AllKind = "all";
		
		public const string UnknownKind = "unknown";
		
		public const string ReadMode = "r";
		
		public const string WriteMode = "w";
		
		public const string AppendMode = "+";
		
		public const string FileFlag = "f";
		
		public const string BinaryFlag = "b";
		
		public const string EmptyValue = "";
		
		public const string Utf8Encoding = "utf-8";
	}
	
	
	/// <summary>
	/// Attribute table for one item: state.q maps each name to an UntypedList of string values, and
	/// state.U holds case sensitivity.
	/// </summary>
	internal sealed class ItemAttributes2
	{
		/// <summary>
		/// Optional list of prefixes that FindValues tries when a name without ':' is not found
		/// directly; created lazily by GetValueCache.
		/// </summary>
		private UntypedList prefixes;
		
		private MelmeTro.PortOps.SendFileOpBase.LockInfo state;
		
		public ItemAttributes2(bool caseSensitive)
		{
			state.q = new ObjectTable();
			prefixes = null;
			state.U = false;
			state.U = caseSensitive;
		}
		
		/// <summary>
		/// Creates a new UntypedList for each key instead of reusing the source's list objects; the
		/// prefix list is not carried over.
		/// </summary>
		public static ItemAttributes2 CopyAttributes(ItemAttributes2 source)
		{
			if (source == null)
			{
				return null;
			}
			ItemAttributes2 copy = new ItemAttributes2(source.IsCaseSensitive());
			ListCursor keys = (ListCursor)RsbUtilities.GetCurrentRecord(source.state.q);
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				UntypedList values = new UntypedList((ICollection)source.state.q.Get(key));
				copy.SetValues(key, values);
			}
			return copy;
		}
		
		/// <summary>
		/// With matching case rules, each key's list replaces this item's list wholesale; otherwise
		/// every value is re-set as key#1, key#2 and so on through TrySetAttribute with errors
		/// ignored, so names it rejects are skipped silently.
		/// </summary>
		public void MergeAttributes(ItemAttributes2 other)
		{
			if (other == null)
			{
				return;
			}
			ListCursor keys = (ListCursor)RsbUtilities.GetCurrentRecord(other.state.q);
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				UntypedList values = new UntypedList((ICollection)other.state.q.Get(key));
				if (other.IsCaseSensitive() == IsCaseSensitive())
				{
					SetValues(key, values);
				}
				else
				{
					for (int i = 0; i < values.CountItems(); i++)
					{
						TrySetAttribute(Asn1BitString.JoinValues<object, object, object>(key, "#", i + 1, 305, 337), (string)values.GetAt(i), true);
					}
				}
			}
		}
		
		public bool IsCaseSensitive()
		{
			return state.U;
		}
		
		/// <summary>
		/// Only the switch to case-insensitive is blocked once attributes exist, because keys
		/// already stored may hold upper-case letters; switching to case-sensitive is always
		/// allowed.
		/// </summary>
		public void SetCaseSensitive(bool caseSensitive)
		{
			if (!caseSensitive && state.q.CountEntries() > 0)
			{
				throw new RSBException("RSBItem", "An item that already has attributes cannot be changed from case-sensitive to case-insensitive.");
			}
			state.U = caseSensitive;
		}
		
		public ObjectTable GetAttributeTable()
		{
			return state.q;
		}
		
		public void SetAttributeTable(ObjectTable table)
		{
			state.q = table;
		}
		
		public UntypedList GetValueCache()
		{
			if (prefixes == null)
			{
				prefixes = new UntypedList();
			}
			return prefixes;
		}
		
		public void SetValueCache(UntypedList list)
		{
			prefixes = list;
		}
		
		/// <summary>
		/// Splits each key at its first ':' into prefix and local part, then adds to result only
		/// those keys whose prefix and local part both pass the filter; every added entry maps to
		/// "".
		/// </summary>
		public void AppendMatches(ColumnReader filter, ObjectTable result, bool option)
		{
			ListCursor keys = (ListCursor)RsbUtilities.GetCurrentRecord(state.q);
			while (keys.HasNext())
			{
				bool prefixMatches = false;
				bool nameMatches = false;
				string key = (string)keys.Next();
				string prefix = "";
				string localName = "";
				int colon = SocketSupport.IndexOfChar<string>(key, ':', 3, 69);
				if (colon != -1)
				{
					int at = SocketSupport.IndexOfChar<string>(key, '@', 868, 802);
					// A ':' after an '@' is not treated as a prefix separator: for "a@b:c" the '@'
					// is at 1 and the ':' at 3, so the whole key becomes the local part.
					if (at >= 0 && colon > at)
					{
						colon = -1;
					}
				}
				if (colon != -1)
				{
					prefix = TextCodec.Substring(key, 0, colon);
					localName = TextCodec.TailOfString(key, colon + 1);
				}
				else
				{
					localName = key;
				}
				// The filter's LocalName is matched against the key's prefix and its NamespaceUri
				// against the local part; with NamespaceUri null, no key can match.
				if (filter.LocalName != null)
				{
					if (WildcardMatcher2.MatchPattern(prefix, filter.LocalName))
					{
						prefixMatches = true;
					}
				}
				else
				{
					if (TextHelper2.Matches<string, string>(prefix, "", 207, 248))
					{
						prefixMatches = true;
					}
					if (ServerKind.IsSupported(5) && TextHelper2.Matches<string, string>(filter.NamespaceUri, "*", 166, 145))
					{
						prefixMatches = true;
					}
				}
				if (filter.NamespaceUri != null)
				{
					if (filter.IsEmpty)
					{
						if (WildcardMatcher2.MatchPattern(localName, filter.NamespaceUri))
						{
							nameMatches = true;
						}
					}
					else
					{
						if (TextHelper2.Matches<string, string>(filter.NamespaceUri, localName, 378, 333))
						{
							nameMatches = true;
						}
					}
				}
				if (prefixMatches && nameMatches)
				{
					UntypedList values = (UntypedList)state.q.Get(key);
					// For an attribute filter without an index, one entry per stored value is
					// added, for example key#1 and key#2 for two values; otherwise the key is
					// added once.
					if (filter.IsAttribute && filter.Index == -1)
					{
						for (int i = 0; i < values.CountItems(); i++)
						{
							result.Set(Asn1BitString.JoinValues<object, object, object>(key, "#", i + 1, 931, 963), "");
						}
					}
					else
					{
						result.Set(key, "");
					}
				}
			}
		}
		
		public UntypedList FindValues(string name)
		{
			// Names are kept with A-Z in lower case when the item is not case-sensitive (TrySetAttribute).
			if (!state.U && name != null)
			{
				// Only ASCII A-Z are shifted by 32, so "Name" becomes "name" while other
				// characters stay as they are.
				char[] chars = name.ToCharArray();
				for (int i = 0; i < chars.Length; i++)
					if (chars[i] >= 'A' && chars[i] <= 'Z')
						chars[i] = (char)(chars[i] + 32);
				name = new string(chars);
			}
			UntypedList values = (UntypedList)state.q.Get(name);
			// The fallback applies only when the exact name is missing and contains no ':';
			// prefixes are tried in list order and the first hit wins.
			if (values == null && prefixes != null && SocketSupport.IndexOfChar<string>(name, ':', 716, 650) == -1)
			{
				for (int i = 0; i < prefixes.CountItems(); i++)
				{
					string prefix = (string)prefixes.GetAt(i);
					values = (UntypedList)state.q.Get(TransferPump.ReplaceText<string, string, string>(prefix, ":", name, 'ȯ', 'Ȥ'));
					if (values != null)
					{
						break;
					}
				}
			}
			return values;
		}
		
		/// <summary>
		/// Returns false instead of throwing when ignoreErrors is set; for valid names it returns
		/// true, except that clearing a name with no stored list returns false.
		/// </summary>
		public bool TrySetAttribute(string name, string value, bool ignoreErrors)
		{
			ColumnReader column = RsbUtilities.ParseUriWithOptions(name, state.U);
			if (column == null)
			{
				if (ignoreErrors)
				{
					return false;
				}
				throw new RSBException("rsb:item", TransferPump.ReplaceText<string, string, string>("Invalid attribute name: '", name, "'.", 'o', 'd'));
			}
			if (column.IsEmpty)
			{
				if (ignoreErrors)
				{
					return false;
				}
				throw new RSBException("rsb:item", TransferPump.ReplaceText<string, string, string>("Attribute '", name, "' is a meta attribute used to find the number of values available. It cannot be set.", '˩', 'ˢ'));
			}
			// The stored key is built from the column's LocalName and NamespaceUri around ':', the
			// same way FindValues builds prefixed lookups, so both methods agree on key form.
			if (column.LocalName == null)
			{
				name = column.NamespaceUri;
			}
			else
			{
				name = TransferPump.ReplaceText<string, string, string>(column.LocalName, ":", column.NamespaceUri, 'W', '\\');
			}
			if (column.IsAttribute)
			{
				UntypedList values = (UntypedList)state.q.Get(name);
				if (values == null)
				{
					if (value == null)
					{
						return false;
					}
					values = new UntypedList();
				}
				if (value != null)
				{
					// Index -1 appends the value. For a 1-based index, the list is padded with ""
					// up to that index: with one value and index 3, the loop adds two "" and the
					// value goes to position 2.
					if (column.Index == -1)
					{
						SessionHandler.CollectState<ArrayList, object>(values, value, 946, 983);
					}
					else
					{
						// Indexes above 16384 are refused before padding, which caps how large a
						// single write can grow the list.
						if (column.Index > 16384)
						{
							if (ignoreErrors)
							{
								return false;
							}
							throw new RSBException("rsb:item", "An attribute cannot hold more than 16384 values.");
						}
						for (int i = values.CountItems(); i < column.Index; i++)
						{
							values.InsertValue("", values.CountItems());
						}
						values.InsertItem(value, column.Index - 1);
					}
					state.q.Set(name, values);
				}
				else if (values.CountItems() >= column.Index && column.Index > 0)
				{
					values.RemoveIndex(column.Index - 1);
					if (values.CountItems() == 0)
					{
						state.q.RemoveKey(name);
					}
				}
			}
			else
			{
				SetValue(name, value);
			}
			return true;
		}
		
		/// <summary>
		/// A non-null value replaces any existing list with a single-value list; null removes the
		/// name. The name is used as given, without parsing or case folding.
		/// </summary>
		public void SetValue(string name, string value)
		{
			if (value != null)
			{
				UntypedList values = new UntypedList();
				values.InsertValue(value, 0);
				state.q.Set(name, values);
			}
			else
			{
				state.q.RemoveKey(name);
			}
		}
		
		public void SetValues(string name, UntypedList values)
		{
			if (values != null)
			{
				state.q.Set(name, values);
			}
			else
			{
				state.q.RemoveKey(name);
			}
		}
		
		/// <summary>
		/// Unlike TrySetAttribute, this rejects both meta names and indexed or attribute-form names
		/// with the same meta-attribute message, so it only ever appends to a plain name.
		/// </summary>
		public void AddValue(string name, string value)
		{
			if (value == null)
			{
				return;
			}
			ColumnReader column = RsbUtilities.ParseUriWithOptions(name, state.U);
			if (column == null)
			{
				throw new RSBException("rsb:item", TransferPump.ReplaceText<string, string, string>("Invalid attribute name: '", name, "'.", '\u0093', '\u0098'));
			}
			if (column.IsEmpty || column.IsAttribute)
			{
				throw new RSBException("rsb:item", TransferPump.ReplaceText<string, string, string>("Attribute '", name, "' is a meta attribute used to find the number of values available. It cannot be set.", 'ͦ', 'ͭ'));
			}
			if (column.LocalName == null)
			{
				name = column.NamespaceUri;
			}
			else
			{
				name = TransferPump.ReplaceText<string, string, string>(column.LocalName, ":", column.NamespaceUri, 'ɜ', 'ɗ');
			}
			UntypedList values = (UntypedList)state.q.Get(name);
			if (values == null)
			{
				values = new UntypedList();
			}
			SessionHandler.CollectState<ArrayList, object>(values, value, 828, 857);
			state.q.Set(name, values);
		}
		
		/// <summary>
		/// Appends under the raw name with no parsing, so on a case-insensitive item a caller must
		/// pass the already lower-cased form for FindValues to see it.
		/// </summary>
		public void AppendValue(string name, string value)
		{
			if (value != null)
			{
				UntypedList values = (UntypedList)state.q.Get(name);
				if (values == null)
				{
					values = new UntypedList();
				}
				SessionHandler.CollectState<ArrayList, object>(values, value, 714, 687);
				state.q.Set(name, values);
			}
		}
		
		/// <summary>
		/// Null clears the whole table; otherwise only the listed names are removed, and names not
		/// present are ignored.
		/// </summary>
		public void ReplaceAll(UntypedList names)
		{
			if (names == null)
			{
				state.q = new ObjectTable();
			}
			else
			{
				for (int i = 0; i < names.CountItems(); i++)
				{
					state.q.RemoveKey(names.GetAt(i));
				}
			}
		}
		
		/// <summary>
		/// Writes one "name=value, value" line per key, each ending in " \r\n"; values are fetched
		/// through FindValues, so the same case folding applies.
		/// </summary>
		public override string ToString()
		{
			TextBuilder builder = new TextBuilder();
			ListCursor keys = (ListCursor)RsbUtilities.GetCurrentRecord(state.q);
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				builder.Append(key).Append("=");
				UntypedList values = FindValues(key);
				for (int i = 0; i < values.CountItems(); i++)
				{
					builder.Append((string)values.PeekAt(i));
					if (i != values.CountItems() - 1)
					{
						builder.Append(", ");
					}
				}
				builder.Append(" \r\n");
			}
			return EdiHelpers.FormatAsString<object>(builder, 'Ź', 319);
		}
	}
	
}
