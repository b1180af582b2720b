/*
 * Holds the state of one query run: a map of named items, collections for the current handler,
 * item, input and output, a FeedEntry of output settings, and the current and default ByteStream
 * targets. The constructor takes its collaborators from the RssRequestProcessor and creates the
 * built-in items under their reserved keys. It adds header, request, response and cookie items
 * only when a request context exists, and it ends by putting the feed filter into settings.
 * Execute wraps a resource commit in matching Push and Pop calls. ApplyFormatOptions turns '@'
 * entries of the input item into settings values. CreateChild builds a new session on the same
 * processor that takes over this session's registrations.
 */
using System;

namespace shared30l
{
	internal sealed class QuerySession
	{
		/**
		* Names of special (reserved) items
		*/
		public static string FeedsKey = "_feeds";
		public static string HttpHeadersKey = "_httpheaders";
		public static string InputKey = "_input";
		public static string MetaKey = "_meta";
		public static string OutputKey = "_output";
		public static string DefaultKey = "_";
		public static string ProfileKey = "_profile";
		public static string ConnectionKey = "_connection";
		public static string QueryKey = "_query";

		/// <summary>
		/// Kept so CreateChild can build a new session on the same processor; the constructor also
		/// reads the cache entry, meta writer and cache store from it.
		/// </summary>
		private RssRequestProcessor processor = null;

		internal AttributeMap pendingItems = new AttributeMap();

		/// <summary>
		/// Serves DispatchItem, PeekHandler and PopHandler through nB and nq, and
		/// GetCurrentHandler, DispatchFirstHandler and SetCurrentHandler through index 0; the
		/// constructor enters the handler it is given.
		/// </summary>
		private AttributeCollection handlerStack;

		private AttributeCollection itemStack;

		/// <summary>
		/// Every named item lives here; all lookups and registrations in this class go through
		/// GetItems, which returns this field.
		/// </summary>
		internal AttributeMap items;

		internal INavigator environment;

		private AttributeCollection inputStack;

		private AttributeCollection outputStack;

		internal FormatterLoader formatters;

		/// <summary>
		/// Null until SetErrorHandler is called; InvokeErrorHandler does nothing while it is null.
		/// </summary>
		internal IEntryWriter errorHandler = null;

		/** The new line string. Set to '<br/>' in HTTP mode */
		internal string lineSeparator = "\n";

		/// <summary>
		/// Changed by Execute (Id), InitializeFeeds (FeedSource) and ApplyFormatOptions (Link,
		/// Summary, Author and flags).
		/// </summary>
		public FeedEntry settings = new FeedEntry();

		/// <summary>
		/// Keyed by WebUtils.StripQueryString of each registration's SubjectName; CreateChild
		/// assigns this field's value to the child.
		/// </summary>
		internal AttributeMap registrations = new AttributeMap();

		internal int depth = 0;

		internal bool isClosed = false;

		internal bool isReady = false;

		/// <summary>
		/// Set to the output stream passed to the constructor, while the current scope starts as
		/// the error stream.
		/// </summary>
		public ByteStream defaultScope = null;

		/// <summary>
		/// The constructor enters null first and, in HTTP mode, the request attribute '~';
		/// GetResult and Execute pass keyStack.nB() cast to string to WebUtils.CreateResource.
		/// </summary>
		internal AttributeCollection keyStack;

		internal string format = "";

		/// <summary>
		/// The current target stream; SetCurrentScope and UpdateScope write it, GetCurrentScope and
		/// GetScope read it.
		/// </summary>
		internal ByteStream scope = null;

		internal Logger userContext = null;

		internal EventHub responseBuilder = null;

		internal AttributeMap bindings = new AttributeMap();

		public QuerySession(RssRequestProcessor processor, IApplier handler, ByteStream output, ByteStream error)
		{
			// Collaborators are read from the processor first, because InitializeFeeds at the end
			// wraps environment.
			this.processor = processor;
			userContext = processor.GetCacheEntry();
			formatters = new FormatterLoader();
			environment = processor.GetMetaWriter ();
			responseBuilder = processor.GetCacheStore ();

			// The current scope begins as the error stream; output is only kept in defaultScope.
			SetCurrentScope(error);
			defaultScope = output;

			items = new AttributeMap ();
			itemStack = new AttributeCollection ();
			outputStack = new AttributeCollection ();
			inputStack = new AttributeCollection ();
			handlerStack = new AttributeCollection ();

			keyStack = new AttributeCollection ();

			keyStack.nq ((object)null);

			// EnsureItem is used for the reserved items; GetOrCreateItem applies a '_' check that
			// EnsureItem does not.
			ItemAttributes inputItem = EnsureItem(QuerySession.InputKey);
			GetItems ().MK (QuerySession.InputKey, inputItem);

			ItemAttributes metaItem = EnsureItem(QuerySession.MetaKey);

			ItemAttributes outputItem = EnsureItem (OutputKey);
			// The input item is passed to RemoveChild on the output item before the output item is
			// registered.
			outputItem.RemoveChild (inputItem);
			GetItems ().MK (OutputKey, outputItem);

			// The output item is entered as both current item and current output, but the input
			// collection starts with the meta item, not the input item.
			PushItem (outputItem);
			PushOutput (outputItem);
			PushInput (metaItem);

			// The handler is entered with the same call PushHandler makes.
			handlerStack.nq((object)handler);

			// DefaultHandler is built with this session and stored under DefaultKey without
			// EnsureItem, so its Name is not set here.
			ItemAttributes defaultItem = new DefaultHandler (this);
			GetItems ().MK (DefaultKey, defaultItem);

			//HTTP
			IFeedNode request = RequestContextFactory.CreateRequestContext ();
			// A non-null request context switches the session to HTTP mode: line breaks become
			// '<br/>' and the header, request, response and cookie items are registered.
			if (request != null) {
				lineSeparator = "<br/>";

				HttpHeaderAttributes headers = new HttpHeaderAttributes (this);
				GetItems ().MK (HttpHeaderAttributes.HttpHeadersName, headers);

				RequestContext requestItem = new RequestContext ();
				GetItems ().MK (RequestContext.RequestKey, requestItem);

				ResponseContext responseItem = new ResponseContext (this);
				GetItems ().MK (ResponseContext.ResponseKey, responseItem);

				CookieStore cookies = new CookieStore (this);
				GetItems ().MK (CookieStore.CookiesKey, cookies);

				// The session item is created only when the request's GetImages returns non-null.
				if (request.GetImages () != null) {
					SessionContext session = new SessionContext ();
					GetItems ().MK (SessionContext.SessionKey, session);
				}
				// The request attribute '~' is entered after the initial null key.
				keyStack.nq (request.GetAttribute ("~"));
			}

			// These four items are registered whether or not a request context exists.
			LogContext log = new LogContext (this);
			GetItems ().MK (LogContext.LogKey, log);

			AboutAttributes about = new AboutAttributes (this);
			GetItems ().MK (AboutAttributes.AboutName, about);

			SettingsContext context = new SettingsContext (this);
			GetItems ().MK (SettingsContext.ContextKey, context);

			ProfileContext profile = new ProfileContext (this);
			GetItems ().MK (ProfileContext.ProfileKey, profile);

			// Runs last because it reads environment, which is assigned from the processor above.
			InitializeFeeds ();
		}

		public void AddRegistration(NativeInteropHelpers registration)
		{
			// The key is WebUtils.StripQueryString of SubjectName; RemoveRegistration derives its
			// key the same way, so the two calls agree.
			registrations.MK(WebUtils.StripQueryString (registration.SubjectName), registration);
		}

		public void RemoveRegistration(NativeInteropHelpers registration)
		{
			// The removal runs only when registrations.nq with the stripped name returns non-null.
			bool missing = registrations.nq ((object)WebUtils.StripQueryString (registration.SubjectName)) == null;
			if (!missing)
			{
				registrations.nt((object)WebUtils.StripQueryString (registration.SubjectName));
			}
		}

		public OperationDocument GetResult (string key) {
			// A content store is built for the key together with the value read from keyStack,
			// then loaded with this session as context.
			IContentStore store = WebUtils.CreateResource (this, (string)keyStack.nB (), key);
			OperationDocument result = store.Load (this);
			return result;
		}

		/**
		* Pushes the given item, outputs, inputs and handler, commits the resource
		* for the key and pops them again.
		*/
		public void Execute(string key, ItemAttributes item, IApplier handler, ItemAttributes output, ItemAttributes input)

		{
			// The store is created before anything is entered, so an exception here leaves every
			// collection unchanged.
			IContentStore store = WebUtils.CreateResource (this, (string)keyStack.nB (), key);
			bool present;

			try
			{
				// Arguments are entered in the order item, output, input, handler; each null
				// argument is skipped here and again in the finally block.
				present = item != null;
				if (present)
				{
					PushItem(item);
				}

				present = output != null;
				if (present)
				{
					PushOutput(output);
				}

				present = input != null;
				if (present)
				{
					PushInput(input);
				}

				present = handler != null;
				if (present)
				{
					PushHandler(handler);
				}

				// Id is taken from key only when it is unset, and it stays set after the call, so
				// a later Execute keeps the first key.
				present = !(settings.Id == null);
				if (!present)
				{
					settings.Id = key;
				}

				store.Commit(this, true);
			}
			finally
			{
				// Runs even when Commit throws; each Pop method catches exceptions and returns
				// null, so these calls do not throw.
				present = item != null;
				if (present)
				{
					PopItem ();
				}

				present = output != null;
				if (present)
				{
					PopOutput ();
				}
				present = input != null;
				if (present)
				{
					PopInput ();
				}

				present = handler != null;
				if (present)
				{
					PopHandler ();
				}
			}
		}

		public ItemAttributes CreateItem()
		{
			// The new item is not added to the map and has no Name, unlike the items from
			// EnsureItem and GetOrCreateItem.
			ItemAttributes item = new ItemAttributes ();
			return item;
		}

		private void InitializeFeeds()
		{
			// The environment filter is wrapped in a ChainedFilter over the same environment, and
			// the result becomes settings.FeedSource, which GetFilter returns.
			IItemStore filter = new EnvironmentFilter (environment);
			IItemStore chained = new ChainedFilter (filter, environment);
			settings.FeedSource = chained;
		}

		public void ClearItem (string name)
		{
			// An RSBException raised anywhere in the body is swallowed, and the call returns
			// without clearing anything further.
			try
			{
				string itemName = WebUtils.ToItemName (name);
				// Names whose character at position 0, as returned by GetCharAt, is '_' are left
				// in place, so this method cannot clear reserved items.
				bool check = !(Asn1Object.GetCharAt (itemName, 0, 758, 762) == '_');
				if (!check)
				{
					return;
				}

				ItemAttributes item = (ItemAttributes)GetItems ().nq ((object)itemName);
				check = item != null;
				if (check)
				{
					GetItems ().nt ((object)itemName);
					// The Name is emptied after removal, so code still holding the object sees it
					// as unnamed.
					item.Name = "";
				}
			}
			catch (MelmeTro.RSBException)
			{
			}
		}

		public void InvokeErrorHandler()
		{
			bool missing = errorHandler == null;
			if (!missing)
			{
				errorHandler.WriteEntry(this);
			}
		}

		/** Returns a string listing every item and its attributes */
		public string BuildOutput()
		{
			string text = "";
			AttributeEnumerator names = GetItems ().nB ();
			// The loop runs while names.nl() is true; each name gets a heading and a dashed rule,
			// then one 'name = value' line for each entry of ListAttrNames(null, false).
			while (names.nl()) {
				string name = (string)names.nU ();
				text += "\nItem " + name + "\n";
				text += "--------------------------------------------------------\n";
				// LookupItem uses the name unchanged, exactly as it is stored in the map.
				ItemAttributes item = LookupItem (name);
				StringList attrs = item.ListAttrNames (null, false);
				for (int i = 0; i < attrs.nU (); i++) {
					try {
						text += "\n" + (string)attrs.y (i) + " = ";
						text += item.GetAttr ((string)attrs.y (i));
					} catch (Exception ex) {
						// A failing attribute read puts the exception description after its '=',
						// and the loop moves on to the next attribute.
						text += ServiceException.DescribeException (ex);
					}
				}
			}
			return text;
		}

		public IApplier GetCurrentHandler()
		{
			// Reads with nt(0), while PeekHandler uses nB; DispatchFirstHandler and
			// SetCurrentHandler also use index 0.
			IApplier handler = (IApplier)handlerStack.nt(0);
			return handler;
		}

		public ItemAttributes GetCurrentInput()
		{
			// Same index-0 access as GetCurrentHandler, against the input collection; PeekInput
			// uses nB instead.
			ItemAttributes input = (ItemAttributes)inputStack.nt(0);
			return input;
		}

		public AttributeMap GetItems()
		{
			AttributeMap result = items;
			return result;
		}

		public MelmeTro.GalveMexFormatter GetFeedFormatter (string name)
		{
			// Each FormatterLoader call, here and in GetFormatter, GetItemFormatter and
			// GetOperation, receives this session along with the name.
			MelmeTro.GalveMexFormatter formatter = formatters.LoadFeedFormatter (name, this);
			return formatter;
		}

		public MelmeTro.RSBFormatter GetFormatter (string name)
		{
			MelmeTro.RSBFormatter formatter = formatters.LoadFormatter (name, this);
			return formatter;
		}

		public ItemAttributes GetItem (string name)
		{
			// Delegates to FindItem, so the name is normalized and a lookup failure gives null.
			ItemAttributes item = FindItem (name);
			return item;
		}

		/** Gets an item by name, or creates it if it does not exist. Names that begin with '_'
		* are reserved and cannot be created this way.
		* @throws RSBException
		*/
		public ItemAttributes GetOrCreateItem (string name)
		{
			// ToItemName runs before both lookup and insert, so the stored key and Name are the
			// normalized form.
			string itemName = WebUtils.ToItemName (name);
			ItemAttributes item = (ItemAttributes)GetItems ().nq ((object)itemName);
			ItemAttributes result;
			bool exists = !(item == null);
			if (!exists) {
				// The '_' check applies only when creating; an existing item with such a name is
				// still returned.
				exists = !(Asn1Object.GetCharAt (itemName, 0, 67, 79) == '_');
				if (!exists) {
					throw new MelmeTro.RSBException ("rsb:create_item", "Item names starting with the character '_' are reserved for internal items." + "Such items cannot be created.");
				}
				item = new ItemAttributes ();
				GetItems ().MK (itemName, item);
				item.Name = itemName;
			}
			result = item;
			return result;
		}

		/** Gets an item by name, or creates it if it does not exist */
		public ItemAttributes EnsureItem (string name)
		{
			// No normalization and no '_' check: the name is used as given, which lets the
			// constructor create the reserved items.
			ItemAttributes item = (ItemAttributes)GetItems ().nq ((object)name);
			ItemAttributes result;
			bool exists = !(item == null);
			if (!exists) {
				item = new ItemAttributes ();
				GetItems ().MK (name, item);
				item.Name = name;
			}
			result = item;
			return result;
		}

		public MelmeTro.RSBItemFormatter GetItemFormatter (string name)
		{
			MelmeTro.RSBItemFormatter formatter = formatters.LoadItemFormatter (name, this);
			return formatter;
		}

		/** Gets an item by name if it exists
		*/
		public ItemAttributes FindItem (string name)
		{
			try {
				// An RSBException from normalizing or from the lookup yields null, the same result
				// as a missing item.
				string itemName = WebUtils.ToItemName (name);
				return (ItemAttributes)GetItems ().nq ((object)itemName);
			} catch (MelmeTro.RSBException) {
				return null;
			}
		}

		/** Gets an item by name if it exists
		*/
		public ItemAttributes LookupItem (string name)
		{
			// Unlike FindItem, the name is not passed through ToItemName, so it must match the
			// stored key exactly.
			ItemAttributes item = (ItemAttributes)GetItems ().nq ((object)name);
			return item;
		}

		public int GetDepth ()
		{
			int result = depth;
			return result;
		}

		public FormatterLoader GetFormatters ()
		{
			FormatterLoader result = formatters;
			return result;
		}

		public IItemStore GetFilter ()
		{
			IItemStore result = settings.FeedSource;
			return result;
		}

		public INavigator GetEnvironment ()
		{
			INavigator result = environment;
			return result;
		}

		/** Gets an operation by name
		* @param name
		* @return the referenced operation or null if such an operation is not defined
		*/
		public MelmeTro.RSBOperation GetOperation (string name)
		{
			MelmeTro.RSBOperation operation = formatters.LoadOperation (name, this);
			return operation;
		}

		public ByteStream GetScope ()
		{
			ByteStream result = GetCurrentScope ();
			return result;
		}

		public string GetFormat ()
		{
			string result = this.format;
			return result;
		}

		/**
		* Returns an item name, built from the given prefix, that is not yet in use.
		*/
		public string CreateUniqueName (string prefix)
		{
			string candidate;
			int counter;
			string result;
			// A null prefix, or one for which StringChecks.p against an empty string is true, is
			// replaced by '_default'.
			bool flag = prefix != null && !StringChecks.p (prefix, "", 297, 330);
			if (!flag) {
				prefix = "_default";
			}
			QuerySession self;
			// LockObject on this session is paired with Monitor.Exit on the same object in
			// finally.
			StreamHelpers.LockObject (self = this, 526, 527);
			try {
				// Counting starts at 1 and goes up until LookupItem finds nothing: if the
				// candidates built from 1 and 2 exist, the third pass returns the one built from
				// 3.
				counter = 1;
				do {
					candidate = ODataQueryWriter.ConcatValues (prefix, counter++, 539, 515);
					flag = !(LookupItem (candidate) == null);
				} while (flag);
				// The name is only returned and is not added to the map, so it is not held for the
				// caller.
				result = candidate;
			} finally {
				System.Threading.Monitor.Exit (self);
			}
			return result;
		}

		/** Creates a new session on the same processor with the given handler and targets;
		* it shares the registrations of this session.
		*/
		public QuerySession CreateChild (IApplier handler, ByteStream output, ByteStream error)
		{
			// The child runs the full constructor, including its own HTTP and built-in item setup;
			// afterwards its registrations field is replaced by this session's value.
			QuerySession child = new QuerySession (processor, handler, output, error);
			child.registrations = registrations;
			QuerySession result = child;
			return result;
		}

		/** Returns the service router for the given protocol, or null if there is none.
		*/
		public object CreateFormatter (string protocol)
		{
			object result;
			// A null protocol gives null. Otherwise FileService, LanguageService, HttpService,
			// LogService and EventService are tried in that order, and the first match picks the
			// object; no match also gives null.
			bool flag = !(protocol == null);
			if (!flag) {
				result = null;
			} else {
				flag = !StringChecks.p (protocol, ConfigKeys.FileService, 168, 203);
				if (!flag) {
					result = new FileServiceRouter (this);
				} else {
					flag = !StringChecks.p (protocol, ConfigKeys.LanguageService, 266, 361);
					if (!flag) {
						result = new ScriptLanguageService (this);
					} else {
						flag = !StringChecks.p (protocol, ConfigKeys.HttpService, 595, 560);
						if (!flag) {
							// HttpContextProvider is the only one of these created without this
							// session.
							result = new HttpContextProvider ();
						} else {
							flag = !StringChecks.p (protocol, ConfigKeys.LogService, 137, 234);
							if (!flag) {
								result = new ServiceLogger (this);
							} else {
								flag = !StringChecks.p (protocol, ConfigKeys.EventService, 935, 964);
								if (!flag) {
									result = new EventBridge (this);
								} else {
									result = null;
								}
							}
						}
					}
				}
			}
			return result;
		}


		public IApplier PeekHandler ()
		{
			// DispatchItem uses the handler from here, while DispatchFirstHandler uses index 0,
			// the same split as between PeekHandler and GetCurrentHandler.
			IApplier handler = (IApplier)handlerStack.nB ();
			return handler;
		}

		public ItemAttributes PeekItem ()
		{
			ItemAttributes item = (ItemAttributes)itemStack.nB ();
			return item;
		}

		public ItemAttributes PeekInput ()
		{
			ItemAttributes input = (ItemAttributes)inputStack.nB ();
			return input;
		}

		public ItemAttributes PeekOutput ()
		{
			ItemAttributes output = (ItemAttributes)outputStack.nB ();
			return output;
		}


		public IApplier PopHandler ()
		{
			// Any exception is caught and null returned; a stored null entry also gives null, so
			// callers cannot tell the two apart. The other Pop methods follow the same rule.
			try {
				return (IApplier)handlerStack.nq ();
			} catch (Exception) {
				return null;
			}
		}

		public ItemAttributes PopItem ()
		{
			try {
				return (ItemAttributes)itemStack.nq ();
			} catch (Exception) {
				return null;
			}
		}

		public ItemAttributes PopInput ()
		{
			try {
				return (ItemAttributes)inputStack.nq ();
			} catch (Exception) {
				return null;
			}
		}

		public ItemAttributes PopOutput ()
		{
			try {
				return (ItemAttributes)outputStack.nq ();
			} catch (Exception) {
				return null;
			}
		}

		/** Applies the '@' directives of the input item to the output settings
		*/
		public void ApplyFormatOptions ()
		{
			// Despite the variable name, this is the item under InputKey, created if absent; its
			// names come from ListNames("*").
			ItemAttributes outItem = EnsureItem(InputKey);
			StringList keys = outItem.ListNames ("*");
			bool dformatinext = false;
			for (int j = 0; j < keys.nU (); j++) {
				// An RSBException while handling one name skips only that name, and the loop
				// continues with the next.
				try {

					string key = (string)keys.y (j);
					// Only the entry at index 0 of each name's values is used, and it is read for
					// every name before the '@' test.
					string val = (string)outItem.GetValues (key, true).y (0);

					if (key.StartsWith ("@")) {

						// Reset for each '@' name, so a '@format' rewrite affects only the name it
						// came from.
						dformatinext = false;
						// '@format' is rewritten to '@' plus its value and then goes through the
						// same chain: '@format' with value 'json' takes the '@json' branch and
						// sets Link to 'json'.
						if (StringChecks.p (key, "@format", 425, 458)) {
							dformatinext = true;
							key = "@" + val;
						}

						// The chain is ordered, and only the first branch that matches runs.
						if (StringChecks.p (key, "@html", 223, 188)) {
							settings.Link = "html";
						} else if (StringChecks.p (key, "@html-x", 458, 425)) {
							settings.Link = "html";
							// The '-x' forms set the same Link as their base form and append
							// ConfigKeys.ExNonRss to settings, except '@tsv-x', whose Link becomes
							// 'tsv-x'.
							WebUtils.AppendWord (ConfigKeys.ExNonRss, settings);
						} else if (StringChecks.p (key, "@info", 465, 434)) {
							settings.Summary = "info";
						} else if (StringChecks.p (key, "@x-http-method", 113, 18)) {
							// Works on the current input from PeekInput, not on the InputKey item;
							// an existing HTTP method value is replaced only when it is null or
							// AttributeNameMatcher.rr accepts it against 'post' or 'get'.
							ItemAttributes cur = PeekInput ();

							string meth = cur.GetFirstValue (CryptoParameters.ConcatStrings (ConfigKeys.DataUriPrefix, "httpmethod", 677, 698), false);
							if ((meth == null) || AttributeNameMatcher.rr (meth, "post") || AttributeNameMatcher.rr (meth, "get")) {
								cur.SetValue (CryptoParameters.ConcatStrings (ConfigKeys.DataUriPrefix, "httpmethod", 225, 254), EncodedSettingsSequence.TransformText (val, 233, 157));
							}

						} else if (StringChecks.p (key, "@odata", 216, 187)) {
							settings.Link = ConfigKeys.Odata;
						} else if (StringChecks.p (key, "@infoxml", 1013, 918)) {
							settings.Link = "infoxml";
							settings.Summary = "info";
						} else if (StringChecks.p (key, "@json", 38, 69)) {
							settings.Link = "json";
						} else if (StringChecks.p (key, "@json-x", 429, 462)) {
							settings.Link = "json";
							WebUtils.AppendWord (ConfigKeys.ExNonRss, settings);

						} else if (StringChecks.p (key, "@rss", 655, 748)) {
							settings.Link = "rss";
						} else if (StringChecks.p (key, "@csv", 186, 217)) {
							settings.Link = "csv";
						} else if (StringChecks.p (key, "@console", 34, 65)) {
							settings.Link = "console";
						} else if (StringChecks.p (key, "@csv-x", 165, 198)) {
							settings.Link = "csv";
							WebUtils.AppendWord (ConfigKeys.ExNonRss, settings);
						} else if (StringChecks.p (key, "@tsv", 405, 502)) {
							settings.Link = "tsv";
						} else if (StringChecks.p (key, "@tsv-x", 1008, 915)) {
							settings.Link = "tsv-x";
							WebUtils.AppendWord (ConfigKeys.ExNonRss, settings);
						} else if (StringChecks.p (key, "@ctable", 873, 778)) {
							// '@ctable' sets only IsRead and leaves Link unchanged.
							settings.IsRead = true;
						} else if (StringChecks.p (key, "@infocon", 274, 369)) {
							settings.Summary = "info";
							settings.Link = "infocon";
						} else if (StringChecks.p (key, "@igoogle", 844, 815)) {
							// When the check of val against 'info' holds, Summary and Link are
							// set; otherwise only IsDeleted is set.
							if (StringChecks.p (val, "info", 179, 208)) {
								settings.Summary = "info";
								settings.Link = "googlegadgetinfo";
							} else {
								settings.IsDeleted = true;
							}
						} else if (StringChecks.p (key, "@xls", 804, 839)) {
							settings.Link = "iqy";
							settings.Summary = "info";
						} else if (StringChecks.p (key, "@xls-x", 317, 350)) {
							settings.Link = "iqy";
							settings.Summary = "info";
							WebUtils.AppendWord (ConfigKeys.ExNonRss, settings);
						} else if (StringChecks.p (key, "@atom", 241, 146)) {
							settings.Link = "atom";
						} else if (StringChecks.p (key, "@csize", 394, 489)) {
							// '@csize' stores its raw value in Author.
							settings.Author = val;
						} else if (StringChecks.p (key, "@soap", 601, 570)) {
							settings.Link = "soap";
						} else if (StringChecks.p (key, "@fmtoptions", 236, 143)) {
							// '@fmtoptions' appends its value through the same AppendWord call the
							// '-x' forms use for ExNonRss.
							WebUtils.AppendWord (val, settings);
						} else if (StringChecks.p (key, "@wsdl", 615, 516)) {
							settings.Summary = "info";
							settings.Link = "wsdl";
						} else if (HmacHelper.StartsWithPrefix (key, CryptoParameters.ConcatStrings ("@", ConfigKeys.Odata, 672, 703), 948, 953)) {
							settings.Link = ConfigKeys.Odata;
						} else if (HmacHelper.StartsWithPrefix (key, CryptoParameters.ConcatStrings ("@", ConfigKeys.DsDefault, 559, 560), 211, 222)) {
							settings.Link = ConfigKeys.DsDefault;
						} else if (StringChecks.p (key, CryptoParameters.ConcatStrings ("@", ConfigKeys.Phone, 322, 349), 1019, 920)) {
							settings.Link = ConfigKeys.Phone;
						} else if (StringChecks.p (key, CryptoParameters.ConcatStrings ("@", ConfigKeys.PhoneInfo, 904, 919), 840, 811)) {
							settings.Link = ConfigKeys.PhoneInfo;
							settings.Summary = "info";
						} else if (dformatinext) {
							settings.Link = val;
						} else if (key.StartsWith ("@ns:")) {
							NamespaceDeclaration ns = new NamespaceDeclaration ();
							// The parsed text is 'xml', then AttributeNameMatcher.rm(key, 1), then
							// '=' and the value; the namespace is added only when ParseDeclaration
							// leaves a non-null Prefix.
							ns.ParseDeclaration ("xml" + AttributeNameMatcher.rm (key, 1) + "=" + val);
							if (ns.Prefix != null) {
								outItem.AddNamespace (ns.Prefix, ns.Uri);
							}
						} else if (key.StartsWith ("@xmlns:")) {
							NamespaceDeclaration ns = new NamespaceDeclaration ();
							ns.ParseDeclaration (AttributeNameMatcher.rm (key, 1) + "=" + val);
							if (ns.Prefix != null) {
								outItem.AddNamespace (ns.Prefix, ns.Uri);
							}

						} else {
							// Any other '@' name has its values on the input item set to null.
							outItem.SetValues (key, null);
						}

					}

				} catch (MelmeTro.RSBException) {
				}

			}

		}


		public void PushHandler (IApplier handler)
		{
			handlerStack.nq ((object)handler);
		}

		public void PushItem (ItemAttributes item)
		{
			itemStack.nq ((object)item);
		}

		public void DispatchItem (ItemAttributes item)
		{
			IApplier handler = PeekHandler ();
			handler.Apply (this, item);
		}

		public void DispatchFirstHandler (ItemAttributes item)
		{
			IApplier handler = (IApplier)handlerStack.nt (0);
			handler.Apply (this, item);
		}

		public void PushInput (ItemAttributes input)
		{
			inputStack.nq ((object)input);
		}

		public void PushOutput (ItemAttributes output)
		{
			outputStack.nq ((object)output);
		}

		public void SetCurrentHandler (IApplier handler)
		{
			// Writes through MK at index 0, the position GetCurrentHandler and
			// DispatchFirstHandler read.
			handlerStack.MK (handler, 0);
		}

		public void SetErrorHandler (IEntryWriter handler)
		{
			errorHandler = handler;
		}

		public void SetDepth (int value)
		{
			// The value is stored as given; nothing in this class checks its range.
			depth = value;
		}

		public void UpdateScope (ByteStream target)
		{
			// Same effect as SetCurrentScope; defaultScope is not changed.
			SetCurrentScope (target);
		}

		public void SetFormat (string value)
		{
			this.format = value;
		}

		public void SetCurrentScope (ByteStream target)
		{
			scope = target;
		}

		public ByteStream GetCurrentScope ()
		{
			ByteStream result = scope;
			return result;
		}


		public FeedEntry GetSettings ()
		{
			FeedEntry result = settings;
			return result;
		}

	}


}
