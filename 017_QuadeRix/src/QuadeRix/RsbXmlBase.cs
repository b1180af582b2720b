using System;
using System.Collections;
using System.IO;
using MelmeTro.DatabaseOps;


namespace QuadeRix {
	/// <summary>
	/// The parser is built with this instance as both of its arguments, so its callbacks land in
	/// OnStartDocument, OnStartElement, OnCData and ProcessEntry below.
	/// </summary>
	internal class RsbXmlBase : IFolderWriter
	{
		// Exception handling
		protected internal Exception error;

		/// <summary>
		/// Normalized copy of the attributes table given to SetItemPath; keys are indexed element
		/// paths or path plus "@" forms, and values are column names.
		/// </summary>
		protected internal ObjectTable ResolvedKeys;
		/// <summary>
		/// Keyed by unindexed paths (KeyBuffer form); ProcessEntry consults it only after
		/// ResolvedKeys has no match.
		/// </summary>
		protected internal ObjectTable AttributeMap;

		/// <summary>
		/// Column name to the list of values found outside any item; FlushItems and
		/// FlushAndGetItems append every list entry to every item.
		/// </summary>
		protected internal TypedTable<string, TypedList<string>> ChildElements;
		/// <summary>
		/// Normalized paths whose elements open an item; the single entry "/" makes the whole
		/// document one item.
		/// </summary>
		protected internal TypedTable<string, string> PathMap;
		/// <summary>
		/// Paths whose elements switch on InArrayKey, so their content goes to ElementItem rather
		/// than CurrentItem.
		/// </summary>
		protected internal TypedTable<string, string> ReplacedValues;
		protected internal TypedTable<string, string> RepeatedPaths;

		/// <summary>
		/// Also receives CurrentItem, or the pending items that replace it, each time an item
		/// element closes in ProcessEntry.
		/// </summary>
		protected internal ListWrapper<MelmeTro.RSBItem> Items;			// Holds the completed items
		/// <summary>
		/// ElementItems finished at the end of an ArrayPath element; they wait for the enclosing
		/// item to close, then receive its attributes and go into Items instead of it.
		/// </summary>
		protected internal ListWrapper<MelmeTro.RSBItem> PendingItems;
		/// <summary>
		/// One table per depth counting how often each element name has occurred under the current
		/// parent; a count above zero becomes a [n] suffix.
		/// </summary>
		protected internal ListWrapper<ObjectTable> LevelTables;
		/// <summary>
		/// Raised in UpdateElementIndex and lowered in ProcessEntry, both only when FlatMode or
		/// capturing is set.
		/// </summary>
		protected internal int Depth;
		protected internal MelmeTro.RSBItem CurrentItem;
		protected internal MelmeTro.RSBItem ElementItem;
		private bool vectorMode;
		/// <summary>
		/// Loses its [n] suffixes when an item element is detected, because it is then reset to the
		/// unindexed path.
		/// </summary>
		protected internal TextBuilder PathBuffer;			// Holds the full path to the current element
		/// <summary>
		/// Same path without indexes; used for most table lookups and for the tag-balance check at
		/// element end.
		/// </summary>
		protected internal TextBuilder KeyBuffer;
		protected internal TextBuilder RepeatBuffer;
		/// <summary>
		/// Length stacks, one entry per open element, for the buffers above; a push and its pop
		/// must pair or the buffers desynchronize.
		/// </summary>
		protected internal TypedList<int> PathLengths;
		protected internal TypedList<int> KeyLengths;
		protected internal TypedList<int> RepeatLengths;
		/// <summary>
		/// Path of the element that forms the current item; when a closing element's PathBuffer
		/// equals it, the item is completed.
		/// </summary>
		protected internal string CurrentPath;
		/// <summary>
		/// Unindexed path of the open ReplacedValues element; cleared to "" when that element
		/// closes.
		/// </summary>
		protected internal string ArrayPath;
		protected internal string RepeatPath;
		protected internal string Prefix;			// Holds the namespace prefix
		/// <summary>
		/// Attribute count of the element being started, read from the parser.
		/// </summary>
		protected internal int ContextCount;
		/// <summary>
		/// Index set by the most recent UpdateElementIndex; ProcessEntry uses it to strip a "_n"
		/// suffix from generated keys.
		/// </summary>
		protected internal int ElementIndex;
		/// <summary>
		/// True while inside an item element; SetItemPath sets it at once for the root case.
		/// </summary>
		protected internal bool InArray;
		protected internal bool InArrayKey;
		/// <summary>
		/// Taken from the caseSensitive argument of SetItemPath; when true, unmapped elements and
		/// attributes inside an item become columns named by their relative path.
		/// </summary>
		public bool PreserveOrder;
		protected internal string OutputEncoding;

		protected internal TextBuilder ValueBuffer;				// Holds character content
		/// <summary>
		/// When true, the element prefix is kept in Prefix and mixed into generated keys and
		/// occurrence counting.
		/// </summary>
		protected internal bool NamespaceMode;
		protected internal string NamespaceName;
		/// <summary>
		/// When true (the default), repeated siblings get [n] suffixes in PathBuffer.
		/// </summary>
		protected internal bool FlatMode;

		/// <summary>
		/// Unindexed path to column name; every hit is joined onto one value with
		/// outputContext.Label instead of making a new column.
		/// </summary>
		internal ObjectTable ContentMap;
		/// <summary>
		/// Joined ContentMap values gathered outside items; each flush appends them to every item.
		/// </summary>
		internal TypedTable<string, TextBuilder> AttributeValues;
		/// <summary>
		/// Joined ContentMap values gathered inside an item; written to the item when its element
		/// closes, then cleared.
		/// </summary>
		internal TypedTable<string, TextBuilder> ArrayValues;
		/// <summary>
		/// Joined ContentMap values gathered inside an ArrayPath element; written to ElementItem
		/// when that element closes.
		/// </summary>
		internal TypedTable<string, TextBuilder> SubValues;

		/// <summary>
		/// Either "xml" or "json"; selects the fragment builder used while capturing.
		/// </summary>
		private string format;
		/// <summary>
		/// Path to column name for subtrees stored whole as a fragment; set without normalizing, so
		/// keys must already match KeyBuffer or RepeatBuffer text.
		/// </summary>
		private ObjectTable arrayKeys;
		/// <summary>
		/// True between the start of an arrayKeys element and the moment AppendCaptured writes its
		/// fragment.
		/// </summary>
		private bool capturing;

		/// <summary>
		/// Length stack for the captured path in outputContext.Reader.
		/// </summary>
		protected internal TypedList<int> ArrayLengths;
		protected internal MelmeTro.RSBContext Context;
		/// <summary>
		/// Rebuilt on each SetItemPath; WriteText needs it, so SetItemPath must run first.
		/// </summary>
		internal XmlStreamParser Writer;
		/// <summary>
		/// When set, each flushed item is handed over through SetContext instead of being pushed by
		/// the context.
		/// </summary>
		protected internal IContextHandler ItemSink;

		/// <summary>
		/// Shared output state: Label joins repeated values, Separator replaces '/' and '[' in
		/// generated keys, Reader holds the captured path, and Buffer or Stream builds the
		/// fragment.
		/// </summary>
		private DsaPrivateKeyReader.DsaReadContext outputContext;

		// CONSTANTS
		public static string XmlFormatName = "xml";
		public static string JsonFormatName = "json";

		/// <summary>
		/// Creates every table and buffer before the context check, so a null context throws only
		/// after they exist; no item is created without a context.
		/// </summary>
		public RsbXmlBase(MelmeTro.RSBContext context) {
			outputContext = new DsaPrivateKeyReader.DsaReadContext();
			AttributeMap = new ObjectTable();
			ChildElements = new TypedTable<string, TypedList<string>>();
			PathMap = new TypedTable<string, string>();
			ReplacedValues = new TypedTable<string, string>();
			RepeatedPaths = new TypedTable<string, string>();
			Items = new ListWrapper<MelmeTro.RSBItem>();
			PendingItems = new ListWrapper<MelmeTro.RSBItem>();
			LevelTables = new ListWrapper<ObjectTable>();
			Depth = 0;
			vectorMode = false;
			PathBuffer = new TextBuilder(1024);
			KeyBuffer = new TextBuilder(1024);
			RepeatBuffer = new TextBuilder(1024);
			PathLengths = new TypedList<int>();
			KeyLengths = new TypedList<int>();
			RepeatLengths = new TypedList<int>();
			Prefix = "";
			ContextCount = 0;
			ElementIndex = 0;
			InArray = false;
			InArrayKey = false;
			PreserveOrder = true;
			OutputEncoding = "utf-8";
			ValueBuffer = new TextBuilder();
			NamespaceMode = false;
			NamespaceName = null;
			FlatMode = true;

			ContentMap = new ObjectTable();
			AttributeValues = new TypedTable<string, TextBuilder>();
			ArrayValues = new TypedTable<string, TextBuilder>();
			SubValues = new TypedTable<string, TextBuilder>();

			// "," joins repeated values in the joined-value tables; '_' is the character used
			// inside generated column names.
			outputContext.Label = ",";
			outputContext.Separator = '_';

			format = XmlFormatName;
			arrayKeys = new ObjectTable();
			capturing = false;

			outputContext.Reader = new TextBuilder(1024);
			ArrayLengths = new TypedList<int>();

			if (context == null)
				throw new MelmeTro.RSBException("RSBXmlBase", "The context must be specified for RSBXmlBase to create items.");
			Context = context;

			// CurrentItem collects the row of the current item; ElementItem separately collects
			// the row of a ReplacedValues section.
			CurrentItem = context.CreateItem();

			ElementItem = context.CreateItem();

			if (IsVectorMode()) {
				SetVectorMode(true);
			}
		}

		/// <summary>
		/// Switches both working items and records the flag; FlushItems also switches each output
		/// item while the flag is set.
		/// </summary>
		public void SetVectorMode(bool value) {
			CurrentItem.UseVectorItem(value);
			ElementItem.UseVectorItem(value);
			vectorMode = value;
		}

		public bool IsVectorMode() {
			return vectorMode;
		}

		/// <summary>
		/// Treats the whole input as a single item rooted at "/" with PreserveOrder on; the
		/// argument is passed to the parser as raw input, not used as an element name.
		/// </summary>
		public void OpenElement(string name) {
			BeginElement(name, (ObjectTable)null, "/", true);
		}

		public void OpenNamedElement(string name, string path) {
			BeginElement(name, (ObjectTable)null, path, true);
		}

		public void BeginElement(string name, ObjectTable attributes, string path, bool caseSensitive) {
			ListWrapper<string> paths = new ListWrapper<string>();
			paths.Add(path);
			BeginScope(name, attributes, paths, caseSensitive);
		}

		/// <summary>
		/// Order matters: SetItemPath creates the parser that WriteText feeds, and CommitItem runs
		/// only after the input has been parsed.
		/// </summary>
		public void BeginScope(string name, ObjectTable attributes, ListWrapper<string> paths, bool caseSensitive) {
			SetItemPath(attributes, paths, caseSensitive);
			WriteText(name);
			CommitItem();
		}

		/// <summary>
		/// An empty path adds no entry, and an empty list takes the root "/" branch in SetItemPath;
		/// nothing is parsed here.
		/// </summary>
		public void OpenWithAttributes(ObjectTable attributes, string path, bool caseSensitive) {
			ListWrapper<string> paths = new ListWrapper<string>();
			if (EncodeStream.GetStringLength<string>(path, 243, 196) > 0) {
				paths.Add(path);
			}

			SetItemPath(attributes, paths, caseSensitive);
		}

		/// <summary>
		/// Each call replaces the parser and ResolvedKeys; the root branch only adds "/" to the
		/// existing PathMap, while the other branch replaces PathMap outright.
		/// </summary>
		public void SetItemPath(ObjectTable attributes, ListWrapper<string> paths, bool caseSensitive) {
			PreserveOrder = caseSensitive;
			Writer = new XmlStreamParser(this, this);

			Writer.SetTreeEnabled(false);
			Writer.Eq(false);
			Writer.SetCaptureEnabled(false);

			ResolvedKeys = CloneMap(attributes);

			// Process paths
			if ((paths.GetItemCount() == 0) || TextHelper2.Matches<string, string>(paths.GetAt(0), "/", 979, 996)) {
				PathMap.Put("/", "/");
				CurrentPath = "/";
				InArray = true;
			}
			else {
				TypedTable<string, string> normalized = new TypedTable<string, string>();
				ListWrapperEnumerator<string> pathEnumerator = paths.GetTypedEnumerator() as ListWrapperEnumerator<string>;
				try {
					while (pathEnumerator.MoveNext()) {
						string path = pathEnumerator.Current;
						// Check for full path
						if (GetTemplate.MatchesSuffix<string, string>(path, "/*", 130, '\u009F')) {
							RepeatedPaths.Put(path, path);
						}
						else {
							// Example: "a\b/" normalizes to "/a/b", so the table matches KeyBuffer
							// text.
							string normalizedPath = NormalizePath(path);
							normalized.Put(normalizedPath, normalizedPath);
						}
					}
				}
				finally {
					if (pathEnumerator != null) {
						((IDisposable)pathEnumerator).Dispose();
					}
				}

				PathMap = normalized;
			}
		}

		/// <summary>
		/// A stored error from an earlier callback is raised before any more input is parsed.
		/// </summary>
		public void WriteText(string name) {
			CheckError();
			Writer.WriteRaw(name);
		}

		/// <summary>
		/// Whether the still-open CurrentItem is added is decided by ItemHelper.A; then all
		/// collected Items are emitted.
		/// </summary>
		public void CommitItem() {
			CheckError();
			if (ItemHelper.A(CurrentItem, IsVectorMode())) {
				Items.Add(CurrentItem);
			}
			FlushItems();
		}

		public void SetNamespaceMode(bool value) {
			NamespaceMode = value;
		}

		public void SetFlatMode(bool value) {
			FlatMode = value;
		}

		public void SetNamespaceName(string value) {
			NamespaceName = value;
		}

		/// <summary>
		/// Adds one normalized path; ConvertReplacedValues instead replaces the whole set.
		/// </summary>
		public void RegisterReplacement(string path) {
			path = NormalizePath(path);
			ReplacedValues.Put(path, path);
		}

		public void ConvertReplacedValues(ListWrapper<string> paths) {
			TypedTable<string, string> normalized = new TypedTable<string, string>();

			ListWrapperEnumerator<string> pathEnumerator = paths.GetTypedEnumerator() as ListWrapperEnumerator<string>;
			try {
				while (pathEnumerator.MoveNext()) {
					string path = pathEnumerator.Current;
					string normalizedPath = NormalizePath(path);
					normalized.Put(normalizedPath, normalizedPath);
				}
			}
			finally {
				if (pathEnumerator != null) {
					((IDisposable)pathEnumerator).Dispose();
				}
			}
			ReplacedValues = normalized;
		}

		/// <summary>
		/// These setters normalize keys through CloneMap so lookups against KeyBuffer text match;
		/// SetArrayKeys stores its table unchanged.
		/// </summary>
		public void SetAttributeMap(ObjectTable attributes) {
			AttributeMap = CloneMap(attributes);
		}

		public void SetArrayKeys(ObjectTable table) {
			arrayKeys = table;
		}

		public void SetContentMap(ObjectTable table) {
			ContentMap = CloneMap(table);
		}

		/// <summary>
		/// A value matching neither name leaves format unchanged; an accepted one is stored
		/// lower-cased, and later comparisons against "xml" and "json" depend on that.
		/// </summary>
		public void SetFormat(string value) {
			value = TransferEventsBase.EncodeValue<string>(value, 'ƍ', 406);
			if (TextHelper2.Matches<string, string>(value, JsonFormatName, 473, 494) || TextHelper2.Matches<string, string>(value, XmlFormatName, 631, 576)) {
				format = value.ToLower();
			}
		}

		/// <summary>
		/// Sets the joiner for repeated values, not the key separator character set by
		/// SetSeparatorChar.
		/// </summary>
		public void SetSeparator(string value) {
			outputContext.Label = value;
		}

		public void SetOutputEncoding(string value) {
			OutputEncoding = value;
		}

		/// <summary>
		/// Sets the handler that new data items will be pushed to.
		/// </summary>
		public void SetItemSink(IContextHandler context) {
			ItemSink = context;
		}

		/*
		 * Utility functions
		*/
		public string NormalizePath(string path) {
			string result;

			if (EncodeStream.GetStringLength<string>(path, 965, 1010) <= 0) {
				result = "";
			}
			else {
				path = TransferPump.ReplaceText<string, string, string>(path, "\\", "/", 'ɋ', 'ɇ');	// handle backslashes
				if (!TextHelper2.Matches<string, string>(path, "/", 226, 218)) {
					path = PathAndCryptoSupport.JoinPaths<string, string>("/", path, 262, 289);
				}

				// Only one trailing slash is removed here; empty segments are skipped by the loop
				// below anyway.
				if (GetTemplate.MatchesSuffix<string, string>(path, "/", 325, 'Ř')) {
					path = TextCodec.Substring(path, 0, EncodeStream.GetStringLength<string>(path, 162, 149) - 1);
				}
				// Only "[0]" is dropped, so "[1]" and higher indexes stay in the path.
				path = TransferPump.ReplaceText<string, string, string>(path, "[0]", "", 'Ǭ', 'Ǡ');
				// Remove all namespaces
				string[] parts = FileUtils.SplitByString(path, "/");
				path = "";
				for (int i = 0; i < parts.Length; i++) {
					if (!FileUtils.IsNullOrEmpty(parts[i])) {
						// A segment with no colon gives -1, and colon + 1 = 0 keeps the whole
						// segment; with several colons everything after the first is kept.
						int colon = SocketSupport.IndexOfChar<string>(parts[i], ':', 665, 735);
						string part = parts[i];
						path = path + "/" + TextCodec.Substring(part, colon + 1, part.Length);
					}
				}
				result = path;
			}

			return result;
		}


		// Creates a copy of the table with normalized keys.
		public ObjectTable CloneMap(ObjectTable table) {
			ObjectTable copy = new ObjectTable();
			if (table != null) {
				ListCursor keys = (ListCursor)table.KeyList();
				while (keys.HasNext()) {
					string key = (string)keys.Next();
					string value = (string)table.Get(key);
					copy.Set(NormalizePath(key), value);
				}
			}
			return copy;
		}


		/// <summary>
		/// An RSBException is rethrown unchanged; any other exception is wrapped with its message.
		/// </summary>
		private void CheckError() {
			if (error != null) {
				if (error is MelmeTro.RSBException) {
					throw (MelmeTro.RSBException)error;
				}
				throw new MelmeTro.RSBException("XML parsing error.", FileUtils.ExceptionMessage(error));
			}
		}

		/// <summary>
		/// ChildElements and AttributeValues are not cleared here, so document-level values
		/// gathered outside items are appended to every emitted item.
		/// </summary>
		private void FlushItems() {
			if (IsVectorMode() && (Items.GetItemCount() > 0)) {
				FileUtils.CopyHashtable((ObjectTable)(object)Items.GetAt(0).GetKeyIndex());
				ChildElements = ItemHelper.n(ChildElements);
				AttributeValues = ItemHelper.q(AttributeValues);
			}

			for (int i = 0; i < Items.GetItemCount(); ++i) {
				// Each item is copied into the context's output item after that item's attributes
				// are cleared, and is then emitted through the sink or the context.
				MelmeTro.RSBItem outputItem = (MelmeTro.RSBItem)Context.GetOutputItem();
				if (IsVectorMode()) {
					outputItem.UseVectorItem(true);
				}
				outputItem.ClearAttrs("*");
				outputItem.CopyFrom(Items.GetAt(i));

				ListCursor keys = (ListCursor)ChildElements.KeyList();
				while (keys.HasNext()) {
					string name = (string)keys.Next();
					IEnumerator values = (IEnumerator)MySqlKeys.GetItemEnumerator<ArrayList>(ChildElements.Get(name), 295, 375);
					try {
						while (values.MoveNext()) {
							outputItem.AppendAttr(name, (string)values.Current);
						}
					}
					finally {
						IDisposable disposable = values as IDisposable;
						if (disposable != null) {
							disposable.Dispose();
						}
					}
				}

				keys = (ListCursor)AttributeValues.KeyList();
				while (keys.HasNext()) {
					string name = (string)keys.Next();
					outputItem.AppendAttr(name, EdiHelpers.FormatAsString<object>(AttributeValues.Get(name), 'ŕ', 275));
				}

				if (ItemSink == null) {
					Context.PushItem();
				}
				else {
					ItemSink.SetContext(Context);
				}
			}
		}

		/// <summary>
		/// Same merging as FlushItems, but applied in place to the items in Items; nothing is
		/// pushed, and the returned list is the one GetItemList returns.
		/// </summary>
		public ListWrapper<MelmeTro.RSBItem> FlushAndGetItems() {
			CheckError();
			if (ItemHelper.A(CurrentItem, IsVectorMode())) {
				Items.Add(CurrentItem);
			}
			if (IsVectorMode() && (Items.GetItemCount() > 0)) {
				FileUtils.CopyHashtable((ObjectTable)(object)Items.GetAt(0).GetKeyIndex());
				ChildElements = ItemHelper.n(ChildElements);
				AttributeValues = ItemHelper.q(AttributeValues);
			}

			for (int i = 0; i < Items.GetItemCount(); ++i) {
				ListCursor keys = (ListCursor)ChildElements.KeyList();
				while (keys.HasNext()) {
					string name = (string)keys.Next();
					IEnumerator values = (IEnumerator)MySqlKeys.GetItemEnumerator<ArrayList>(ChildElements.Get(name), 450, 402);
					try {
						while (values.MoveNext()) {
							Items.GetAt(i).AppendAttr(name, (string)values.Current);
						}
					}
					finally {
						IDisposable disposable = values as IDisposable;
						if (disposable != null) {
							disposable.Dispose();
						}
					}
				}

				keys = (ListCursor)AttributeValues.KeyList();
				while (keys.HasNext()) {
					string name = (string)keys.Next();
					Items.GetAt(i).AppendAttr(name, EdiHelpers.FormatAsString<object>(AttributeValues.Get(name), 'ɫ', 557));
				}
			}
			return Items;
		}

		public ListWrapper<MelmeTro.RSBItem> GetItemList() {
			return Items;
		}

		/// <summary>
		/// Example: in &lt;a&gt;&lt;b/&gt;&lt;b/&gt;&lt;/a&gt; the second b finds b-&gt;0 in the
		/// table at level Depth-1, stores 1, and PathBuffer becomes "/a/b[1]", while the first
		/// stays "/a/b".
		/// </summary>
		private void UpdateElementIndex(string key) {
			Depth++;
			if (NamespaceMode) {
				key = TransferPump.ReplaceText<string, string, string>(Prefix, ":", key, '̍', '̆');
			}
			// Tables deeper than the new depth are cleared so sibling counts restart under each
			// new parent.
			if (LevelTables.GetItemCount() < Depth) {
				LevelTables.Add(new ObjectTable());
			}
			else {
				if (Depth < LevelTables.GetItemCount()) {
					for (int i = Depth; i < LevelTables.GetItemCount(); i++) {
						TripleDesHelper.ClearTable<Hashtable>(LevelTables.GetAt(i), 732, '˽');
					}
				}
			}
			// The item element itself and ReplacedValues paths are not counted, so they keep index
			// 0 and get no suffix.
			if (TextHelper2.Matches<string, string>(EdiHelpers.FormatAsString<object>(PathBuffer, 'ƽ', 507), CurrentPath, 254, 201)
				|| SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ReplacedValues, EdiHelpers.FormatAsString<object>(PathBuffer, 'ě', 349), 'ͫ', 817)) {
				ElementIndex = 0;
			}
			else {
				int index = 0;
				if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(LevelTables.GetAt(Depth - 1), key, 253, '¦')) {
					index = (int)LevelTables.GetAt(Depth - 1).Get(key);
					index++;
					LevelTables.GetAt(Depth - 1).Set(key, index);
				}
				else {
					LevelTables.GetAt(Depth - 1).Set(key, index);
				}
				ElementIndex = index;
				if (ElementIndex > 0) {
					if (FlatMode) {
						PathBuffer.Append("[").Append((object)ElementIndex).Append("]");
					}
					// The captured path gets the same suffix so positions are kept inside the
					// fragment.
					if (capturing) {
						outputContext.Reader.Append("[").Append((object)ElementIndex).Append("]");
					}
				}
			}
		}

		public void SetSeparatorChar(char c) {
			outputContext.Separator = c;
		}

		/*
		 * Get the path relative to the current item, without any namespaces.
		 */
		private string GetRelativeKey(string path)
		{
			if (InArrayKey)
			{
				// Inside a ReplacedValues section the tail is cut from the unindexed KeyBuffer,
				// measured from CurrentPath rather than ArrayPath.
				if (EncodeStream.GetStringLength<string>(ArrayPath, 44, 27) <= KeyBuffer.Length)
				{
					path = TextCodec.TailOf(KeyBuffer, EncodeStream.GetStringLength<string>(CurrentPath, 332, 379) + 1);
				}
			}
			else if (InArray)
			{ // path relative to the item.
				int length = EncodeStream.GetStringLength<string>(CurrentPath, 270, 313);
				if ((length == 1) && TextHelper2.Matches<string, string>(CurrentPath, "/", 490, 477)) { // remove the / for root nodes only.
					path = TextCodec.TailOf(PathBuffer, length);
				}
				else
				{
					if (length < PathBuffer.Length)
					{
						path = TextCodec.TailOf(PathBuffer, length + 1);
					}
				}
			}
			// Each input character yields at most one output character, so an array of the input
			// length is enough.
			char[] chars = new char[EncodeStream.GetStringLength<string>(path, 751, 728)];
			int count = 0;
			for (int i = 0; i < path.Length; i++) {
				char ch = DotStuffedReader.CharAt<string>(path, i, 'ɵ', 613);
				if ((ch == '/') || (ch == '[')) {
					chars[count] = outputContext.Separator;
					count++;
				}
				else {
					if ((ch != '.') && (ch != ']')) {
						chars[count] = ch;
						count++;
					}
				}
			}

			return new string(chars, 0, count);
		}


		/*
		 * Adds the configured namespace to names that have no prefix.
		 */
		private string ApplyNamespace(string ptr) {
			string result = ptr;
			if ((NamespaceName != null) && !FileUtils.IsNullOrEmpty(NamespaceName) && (SocketSupport.IndexOfChar<string>(ptr, ':', 186, 252) == -1)) {
				result = TransferPump.ReplaceText<string, string, string>(NamespaceName, ":", ptr, '̜', '̗');
			}
			return result;
		}

		/// <summary>
		/// Appends unescaped character data; the buffer is cleared at each start and end tag, so
		/// for &lt;a&gt;x&lt;b&gt;y&lt;/b&gt;z&lt;/a&gt; element b gets "y" and a gets only "z".
		/// </summary>
		public void OnStartDocument(string a) {
			if (error != null)
				return;
			try {
				ValueBuffer.Append(FileUtils.XmlUnescape(a));
			}
			catch (Exception ex) {
				error = ex;
			}
		}

		public void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
			if (error != null)
				return;

			// The prefix comes from the qualified name and is reset to "" at each end tag.
			int index = SocketSupport.IndexOfChar<string>(qualifiedName, ':', 742, 672);
			if (NamespaceMode && index > 0) {
				Prefix = TextCodec.Substring(qualifiedName, 0, index);
			}

			index = SocketSupport.IndexOfChar<string>(localName, ':', 72, 14);
			if (index > 0) { // Remove any namespace prefix
				localName = TextCodec.TailOfString(localName, index + 1);
			}
			try {
				ContextCount = Writer.GetCurrentAttributes().CountItems();

				string repeatKey = PathAndCryptoSupport.JoinPaths<string, string>(EdiHelpers.FormatAsString<object>(PathBuffer, 'ʮ', 744), "/*", 260, 291);

				// Lengths are saved before appending so ProcessEntry can restore each buffer
				// exactly.
				SessionHandler.CollectState<ArrayList, object>(PathLengths, (object)PathBuffer.Length, 323, 294);
				PathBuffer.Append("/").Append(localName);

				SessionHandler.CollectState<ArrayList, object>(KeyLengths, (object)KeyBuffer.Length, 766, 667);
				KeyBuffer.Append("/").Append(localName);

				SessionHandler.CollectState<ArrayList, object>(RepeatLengths, (object)RepeatBuffer.Length, 422, 451);
				RepeatBuffer.Append("/").Append(localName);

				if (capturing) {
					SessionHandler.CollectState<ArrayList, object>(ArrayLengths, (object)outputContext.Reader.Length, 906, 1007);
					outputContext.Reader.Append("/").Append(NamespaceMode ? PathAndCryptoSupport.JoinPaths<string, string>(Prefix, ":", 135, 160) : "").Append(localName);
				}

				// fullPath is taken before any [n] suffix is added and indexedPath after, so
				// attribute lookups can use either form.
				string fullPath = EdiHelpers.FormatAsString<object>(PathBuffer, 'ɍ', 523);

				if (FlatMode || capturing) {
					UpdateElementIndex(localName);
				}

				string indexedPath = EdiHelpers.FormatAsString<object>(PathBuffer, '\u0097', 209);
				string keyPath = EdiHelpers.FormatAsString<object>(KeyBuffer, 'Ⱥ', 636);
				// Item detection happens only outside an item, so a nested item path inside an
				// open item is ignored.
				if (!InArray) {
					if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(RepeatedPaths, repeatKey, 945, 'Ϫ')) {
						RepeatPath = repeatKey;
						RepeatBuffer.SetLength(0);
						ListClearer.ClearList<ArrayList>(RepeatLengths, 'ȓ', 'ɀ');
						RepeatLengths.AppendAll(PathLengths);
						SessionHandler.CollectState<ArrayList, object>(RepeatLengths, (object)PathBuffer.Length, 240, 149);
						RepeatBuffer.Append(repeatKey);
						CurrentPath = keyPath;
						InArray = true;
					}
					else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(PathMap, indexedPath, 643, '˘') || SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(PathMap, keyPath, 380, 'ħ')) {
						InArray = true;
						CurrentPath = keyPath;
						PathBuffer.SetLength(0);
						PathBuffer.Append(keyPath);
					}
				}
				// Checked even outside an item; the state stays on until the ArrayPath element
				// closes.
				if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ReplacedValues, keyPath, '̝', 839)) {
					InArrayKey = true;
					ArrayPath = keyPath;
				}

				// Start capturing a nested section as text when its path is configured.
				if (!capturing && InArray && arrayKeys.CountEntries() > 0) {
					if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(arrayKeys, keyPath, 470, 'ƍ') || SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(arrayKeys, EdiHelpers.FormatAsString<object>(RepeatBuffer, 'ļ', 378), 489, 'Ʋ')) {
						capturing = true;
						outputContext.Reader.SetLength(0);
						ListClearer.ClearList<ArrayList>(ArrayLengths, 'ǭ', 'ƾ');
						SessionHandler.CollectState<ArrayList, object>(ArrayLengths, (object)outputContext.Reader.Length, 1013, 912);
						outputContext.Reader.Append("/").Append(NamespaceMode ? PathAndCryptoSupport.JoinPaths<string, string>(Prefix, ":", 695, 656) : "").Append(localName);
						UpdateElementIndex(localName);

						if (TextHelper2.Matches<string, string>(format, XmlFormatName, 365, 346))
						{
							outputContext.Buffer = new XmlTree();
							outputContext.Buffer.SetDeclaration(false);
						}
						else if (TextHelper2.Matches<string, string>(format, JsonFormatName, 153, 174))
						{
							outputContext.Stream = new PathTreeBuilder();
							outputContext.Stream.SetUseSimplePaths(true);
						}
					}
				}


				// Attribute lookups use the element path joined with "@" and the key part
				// GetElementValue(attr) returns; the stored text comes from GetElementName(attr).
				for (int attr = 0; attr < ContextCount; attr++) {
					string key = null;
					string indexedAttr = TransferPump.ReplaceText<string, string, string>(indexedPath, "@", Writer.GetElementValue(attr), 'ƭ', 'Ʀ');
					string fullAttr = TransferPump.ReplaceText<string, string, string>(fullPath, "@", Writer.GetElementValue(attr), 'ī', 'Ġ');
					// ResolvedKeys matches on the indexed path; outside an item the value goes to
					// ChildElements and key is nulled so nothing is written to the row.
					if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ResolvedKeys, indexedAttr, 695, 'ˬ')) {
						key = (string)ResolvedKeys.Get(indexedAttr);
						if (!InArray) {
							if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ChildElements, key, 97, ':')) {
								ChildElements.Put(key, new TypedList<string>());
							}
							SessionHandler.CollectState<ArrayList, object>(ChildElements.Get(key), Writer.GetElementName(attr), 498, 407);
							key = null;
						}
					}
					else if (InArrayKey && SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ResolvedKeys, TransferPump.ReplaceText<string, string, string>(keyPath, "@", Writer.GetElementValue(attr), '\u009E', '\u0095'), 656, 'ˋ')) {
						key = (string)ResolvedKeys.Get(TransferPump.ReplaceText<string, string, string>(keyPath, "@", Writer.GetElementValue(attr), '\u009E', '\u0095'));
					}
					else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ContentMap, fullAttr, 390, 'ǝ')) {
						key = (string)ContentMap.Get(fullAttr);
						if (InArrayKey) {
							//add values to SubValues.
							if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(SubValues, key, 774, '͝')) {
								//append data
								SubValues.Get(key).Append(outputContext.Label).Append(FileUtils.XmlUnescape(Writer.GetElementName(attr)));
							}
							else {
								//new row, add it
								SubValues.Put(key, new TextBuilder(FileUtils.XmlUnescape(Writer.GetElementName(attr))));
							}
						}
						else if (InArray) {
							//add values to ArrayValues.
							if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ArrayValues, key, 593, 'Ȋ')) {
								//append data
								ArrayValues.Get(key).Append(outputContext.Label).Append(FileUtils.XmlUnescape(Writer.GetElementName(attr)));
							}
							else {
								//new row, add it
								ArrayValues.Put(key, new TextBuilder(FileUtils.XmlUnescape(Writer.GetElementName(attr))));
							}
						}
						else {
							//add values to AttributeValues.
							if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(AttributeValues, key, 713, 'ʒ')) {
								//append data
								AttributeValues.Get(key).Append(outputContext.Label).Append(FileUtils.XmlUnescape(Writer.GetElementName(attr)));
							}
							else {
								//new row, add it
								AttributeValues.Put(key, new TextBuilder(FileUtils.XmlUnescape(Writer.GetElementName(attr))));
							}
						}
						key = null;
					}
					else if (PreserveOrder && InArray) {
						// Example: a type attribute on addr/line[1] gives the key
						// "addr_line_1@type".
						key = GetRelativeKey("/") + "@" + Writer.GetElementValue(attr);
						if (NamespaceMode && !FileUtils.IsNullOrEmpty(Prefix)) {
							key = Prefix + ":" + key;
						}
					}
					if (key != null) {
						// While capturing, attributes go into the fragment, and only when the
						// format is "xml"; otherwise the mapped or generated column is written.
						if (capturing) {
							if (format.Equals(XmlFormatName)) {
								AppendCaptured(outputContext.Reader.ToString() + "@" + Writer.GetElementValue(attr), FileUtils.XmlUnescape(Writer.GetElementName(attr)));
							}
						}
						else {
							AppendAttribute(ApplyNamespace(key), FileUtils.XmlUnescape(Writer.GetElementName(attr)));
						}
					}
				}
			}
			catch (Exception ex) {
				error = ex;
			}

			// Runs even after a caught error, so the new element starts with empty text.
			ValueBuffer.SetLength(0);
		}

		/// <summary>
		/// A method used to fire the end of an element.
		/// </summary>
		/// <param name="namespaceUri">A namespace.</param>
		/// <param name="localName">The element tag name.</param>
		/// <param name="qualifiedName">The element fully qualified name.</param>
		/// <param name="isEmpty"></param>
		public void ProcessEntry(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
			if (error != null)
				return;

			// Mirrors the increment in UpdateElementIndex; both depend on the same FlatMode or
			// capturing test.
			if (FlatMode || capturing)
			{
				Depth--;
			}

			if (SocketSupport.IndexOfChar<string>(localName, ':', 80, 22) > 0) {
				localName = TextCodec.TailOfString(localName, SocketSupport.IndexOfChar<string>(localName, ':', 78, 8) + 1);
			}

			// Both paths are read before the stacks are popped, so they still refer to the closing
			// element.
			string fullPath = EdiHelpers.FormatAsString<object>(PathBuffer, 'ͬ', 810);
			string keyPath = EdiHelpers.FormatAsString<object>(KeyBuffer, 'Ŧ', 288);
			try {
				string key = null;
				if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ResolvedKeys, fullPath, 883, '̨')) {  // Repeating element (full path)
					key = (string)ResolvedKeys.Get(fullPath);
					if (!InArray) {
						if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ChildElements, key, 309, 'Ů')) {
							ChildElements.Put(key, new TypedList<string>());
						}
						SessionHandler.CollectState<ArrayList, object>(ChildElements.Get(key), EdiHelpers.FormatAsString<object>(ValueBuffer, 'ʱ', 759), 132, 225);
						key = null;
					}
				}
				else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(AttributeMap, keyPath, 246, '\u00AD')) {
					key = (string)AttributeMap.Get(keyPath);
					if (!InArray) {
						if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ChildElements, key, 331, 'Đ')) {
							ChildElements.Put(key, new TypedList<string>());
						}
						SessionHandler.CollectState<ArrayList, object>(ChildElements.Get(key), EdiHelpers.FormatAsString<object>(ValueBuffer, 'Ǭ', 426), 91, 62);
						key = null;
					}
				}
				else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ContentMap, keyPath, 650, 'ˑ'))
				{
					key = (string)ContentMap.Get(keyPath);
					if (InArrayKey)
					{
						//add values to SubValues.
						if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(SubValues, key, 109, '6'))
						{
							SubValues.Get(key).Append(outputContext.Label).Append(EdiHelpers.FormatAsString<object>(ValueBuffer, 'Ψ', 1006));
						}
						else
						{
							SubValues.Put(key, new TextBuilder(EdiHelpers.FormatAsString<object>(ValueBuffer, '\u009F', 217)));
						}
					}
					else if (InArray) {
						//add values to ArrayValues.
						if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ArrayValues, key, 893, '̦')) {
							ArrayValues.Get(key).Append(outputContext.Label).Append(EdiHelpers.FormatAsString<object>(ValueBuffer, 'Ĳ', 372));
						}
						else {
							ArrayValues.Put(key, new TextBuilder(EdiHelpers.FormatAsString<object>(ValueBuffer, 'ħ', 353)));
						}
					}
					else {
						//add values to AttributeValues.
						if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(AttributeValues, key, 83, '\u0008')) {
							AttributeValues.Get(key).Append(outputContext.Label).Append(EdiHelpers.FormatAsString<object>(ValueBuffer, '϶', 944));
						}
						else {
							AttributeValues.Put(key, new TextBuilder(EdiHelpers.FormatAsString<object>(ValueBuffer, 'Ζ', 976)));
						}
					}
					key = null;
				}
				else if (InArrayKey && SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ResolvedKeys, keyPath, 170, 'ñ')) {
					key = (string)ResolvedKeys.Get(keyPath);
				}
				else if (PreserveOrder && InArray) {
					key = GetRelativeKey("/");
					if (ValueBuffer.Length > 0) {	// Strip off the index suffix for element repeating vectors
						// Example: ElementIndex 2 with key "addr_line_2" gives the suffix "_2",
						// whose two characters are cut to leave "addr_line"; ElementIndex is
						// whatever the last start tag set.
						string suffix = PathAndCryptoSupport.JoinPaths<string, string>("_", FileUtils.IntToString(ElementIndex), 337, 374);
						if (ElementIndex > 0) {
							key = TextCodec.Substring(key, 0, EncodeStream.GetStringLength<string>(key, 122, 77) - EncodeStream.GetStringLength<string>(suffix, 210, 229));
						}
					}
					if (NamespaceMode && !FileUtils.IsNullOrEmpty(Prefix)) {
						key = TransferPump.ReplaceText<string, string, string>(Prefix, ":", key, '%', '.');
					}
				}

				// While capturing, the full captured path and the text go into the fragment, and
				// the key is not written to the row.
				if (capturing) {
					AppendCaptured(EdiHelpers.FormatAsString<object>(outputContext.Reader, 'Z', 28), EdiHelpers.FormatAsString<object>(ValueBuffer, 'Ȇ', 576));
				}
				else {
					if (key != null) {
						AppendAttribute(ApplyNamespace(key), EdiHelpers.FormatAsString<object>(ValueBuffer, 'Ɯ', 474));
						// Every written key is also recorded under this name so the element order
						// can be rebuilt.
						AppendAttribute("xml:repeatElementOrder", key);	// Used for passthrough
					}
				}

				// The closing element is the item element: joined ArrayValues are written and
				// cleared, and the item is finished.
				if (TextHelper2.Matches<string, string>(fullPath, CurrentPath, 555, 540)) {
					if (IsVectorMode()) {
						ArrayValues = ItemHelper.q(ArrayValues);
					}
					ListCursor keys = (ListCursor)ArrayValues.KeyList();
					while (keys.HasNext()) {
						string name = (string)keys.Next();
						AppendAttribute(name, EdiHelpers.FormatAsString<object>(ArrayValues.Get(name), '̹', 895));
					}
					TripleDesHelper.ClearTable<Hashtable>(ArrayValues, 702, 'ʟ');
					InArray = false;

					// Pending ReplacedValues rows take over CurrentItem's attributes and are added
					// in its place, so CurrentItem itself is not added here.
					if (PendingItems.GetItemCount() > 0) {
						ListWrapperEnumerator<MelmeTro.RSBItem> pending = PendingItems.GetTypedEnumerator() as ListWrapperEnumerator<MelmeTro.RSBItem>;
						try {
							while (pending.MoveNext()) {
								MelmeTro.RSBItem item = pending.Current;
								FileUtils.CopyAttributes(CurrentItem, item, false);
								Items.Add(item);
							}
						}
						finally {
							if (pending != null) {
								((IDisposable)pending).Dispose();
							}
						}
						PendingItems = new ListWrapper<MelmeTro.RSBItem>();
					}
					else {
						if (FileUtils.IsNullOrEmpty(RepeatPath) || !TextHelper2.Matches<string, string>(PathAndCryptoSupport.JoinPaths<string, string>(CurrentPath, "/*", 954, 925), RepeatPath, 299, 284)) {
							Items.Add(CurrentItem);
						}
					}
					CurrentItem = ItemHelper.q(Context, CurrentItem, IsVectorMode());
					if (!FileUtils.IsNullOrEmpty(RepeatPath)) {
						CurrentPath = TextCodec.Substring(RepeatPath, 0, EncodeStream.GetStringLength<string>(RepeatPath, 760, 719) - 2);
					}  // remove "/*"
				}
				else {
					// Closing the ReplacedValues element writes its joined SubValues while
					// InArrayKey is still true, so they land on ElementItem, which then waits in
					// PendingItems.
					if (TextHelper2.Matches<string, string>(keyPath, ArrayPath, 617, 606)) {
						if (IsVectorMode()) {
							SubValues = ItemHelper.q(SubValues);
						}
						ListCursor keys = (ListCursor)SubValues.KeyList();
						while (keys.HasNext()) {
							string name = (string)keys.Next();
							AppendAttribute(name, EdiHelpers.FormatAsString<object>(SubValues.Get(name), 'ϖ', 912));
						}

						TripleDesHelper.ClearTable<Hashtable>(SubValues, 599, 'ɶ');
						InArrayKey = false;
						ArrayPath = "";

						PendingItems.Add(ElementItem);
						ElementItem = ItemHelper.q(Context, ElementItem, IsVectorMode());
					}
				}
			}
			catch (Exception ex) {
				error = ex;
			}

			// The tail of KeyBuffer after the last saved length must equal the closing name;
			// otherwise an error is stored and later callbacks stop.
			int last = KeyLengths.CountItems() - 1;
			if (TextCodec.TailOf(KeyBuffer, KeyLengths.PeekAt(last) + 1).Equals(localName)) {
				KeyBuffer.SetLength(KeyLengths.PeekAt(last));
				KeyLengths.TakeAt(last);
			}
			else {
				error = new MelmeTro.RSBException("RSBXmlBaseFireEndElement", "Unbalanced element tag: " + localName);
			}
			// PathBuffer and RepeatBuffer are popped whether or not the balance check passed.
			last = PathLengths.CountItems() - 1;
			PathBuffer.SetLength(PathLengths.PeekAt(last));
			PathLengths.TakeAt(last);
			last = RepeatLengths.CountItems() - 1;
			RepeatBuffer.SetLength(RepeatLengths.PeekAt(last));
			RepeatLengths.TakeAt(last);

			// If AppendCaptured ended the capture during this call, the captured path is left as
			// is and is reset when the next capture starts.
			if (capturing)
			{
				last = ArrayLengths.CountItems() - 1;
				if (last >= 0)
				{
					outputContext.Reader.SetLength(ArrayLengths.PeekAt(last));
					ArrayLengths.TakeAt(last);
				}
			}

			Prefix = "";
			ValueBuffer.SetLength(0);
		}

		/// <summary>
		/// CDATA text is appended without the unescaping that plain character data gets.
		/// </summary>
		public void OnCData(string a, string b) {
			if (error != null)
				return;
			ValueBuffer.Append(b);
		}

		/// <summary>
		/// These callbacks are ignored; comments, doctype and declarations do not reach the items.
		/// </summary>
		public void OnComment(string a) {
		}

		public void NotifyRecordUpdated(int a, string b) {
		}

		public void OnAttributeList(string a, string[] b) {
		}

		public void OnEntityReference(string a) {
		}

		public void OnDoctype(string a) {
		}

		public void OnXmlDeclaration(string a) {
		}

		/// <summary>
		/// End-tag handling is done in ProcessEntry, not here.
		/// </summary>
		public void OnEndElement(string a, string b) {
		}

		public void OnEndDocument(string a) {
		}

		public TypedTable<string, TypedList<string>> GetChildElements() {
			return ChildElements;
		}

		/// <summary>
		/// Inside a ReplacedValues section the value goes to ElementItem, otherwise to CurrentItem.
		/// </summary>
		private void AppendAttribute(string name, string value) {
			MelmeTro.RSBItem target = CurrentItem;
			if (InArrayKey) {
				target = ElementItem;
			}

			if (!IsVectorMode()) {
				// Outside vector mode each part around "@" is passed through FileUtils.ToSafeIdentifier
				// separately, so the "@" separators are kept.
				if (SocketSupport.IndexOfChar<string>(name, '@', 136, 206) > 0) {
					string[] parts = FileUtils.SplitByString(name, "@");
					TextBuilder builder = new TextBuilder();
					for (int i = 0; i < parts.Length; i++) {
						builder.Append(FileUtils.ToSafeIdentifier(parts[i]));
						if (i < parts.Length - 1)
							builder.Append("@");
					}
					name = EdiHelpers.FormatAsString<object>(builder, 'Ń', 261);
				}
				else {
					name = FileUtils.ToSafeIdentifier(name);
				}
			}

			target.AppendAttr(name, value);
		}

		private void AppendCaptured(string path, string value) {
			int bracket = SearchHelper.FindIndex<string>(path, '[', 1, 562, 618);
			int slash = SearchHelper.FindIndex<string>(path, '/', 1, 119, 47);
			int at = SearchHelper.FindIndex<string>(path, '@', 1, 846, 790);

			if ((bracket > 0) && ((slash < 0) || (bracket < slash))) {
				if ((at > 0) && (slash < 0)) {
					path = PathAndCryptoSupport.JoinPaths<string, string>(TextCodec.Substring(path, 0, bracket), TextCodec.TailOfString(path, at), 961, 998);
				}
				else {
					path = PathAndCryptoSupport.JoinPaths<string, string>(TextCodec.Substring(path, 0, bracket), (slash > 0 ? TextCodec.TailOfString(path, slash) : ""), 208, 247);
				}
			}

			if (TextHelper2.Matches<string, string>(format, XmlFormatName, 44, 27)) {
				outputContext.Buffer.AddXPath(path, value);
			}
			else if (TextHelper2.Matches<string, string>(format, JsonFormatName, 1011, 964))
			{
				outputContext.Stream.AddPathWithKind(path, value, JsonNode.ValueTypeString);
			}
			// KeyBuffer and RepeatBuffer still hold the closing element here, because ProcessEntry
			// pops them only after this call.
			string keyPath = EdiHelpers.FormatAsString<object>(KeyBuffer, 'Ɋ', 524);
			string repeatPath = EdiHelpers.FormatAsString<object>(RepeatBuffer, 'Ǳ', 439);
			// When the capture root closes (its path is in arrayKeys and this is not an
			// attribute), the built fragment is written as one column named by arrayKeys and
			// capturing stops.
			if (InArray && (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(arrayKeys, keyPath, 288, 'Ż') || SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(arrayKeys, repeatPath, 84, '\u000F')) && (at < 0)) {
				if (TextHelper2.Matches<string, string>(format, XmlFormatName, 478, 489)) {
					if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(arrayKeys, keyPath, 509, 'Ʀ')) {
						AppendAttribute((string)arrayKeys.Get(keyPath), EdiHelpers.FormatAsString<object>(outputContext.Buffer, '˒', 660));
					}
					else {
						AppendAttribute((string)arrayKeys.Get(repeatPath), EdiHelpers.FormatAsString<object>(outputContext.Buffer, 'º', 252));
					}
				}
				else if (TextHelper2.Matches<string, string>(format, JsonFormatName, 932, 915)) {
					if (arrayKeys.ContainsKey(keyPath))
					{
						AppendAttribute((string)arrayKeys.Get(keyPath), outputContext.Stream.ToString());
					}
					else
					{
						AppendAttribute((string)arrayKeys.Get(repeatPath), outputContext.Stream.ToString());
					}
				}
				capturing = false;
			}
		}
	}
}
