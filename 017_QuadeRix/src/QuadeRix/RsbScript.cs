/*
 * Caches feed items in files and turns XML script text into a tree of keyword nodes that can be
 * run or compiled. FeedCacheWriter collects the items a transfer handler reports back through
 * AddItem into a list whose entry 0 is the feed header. Depending on CacheMode, it writes that
 * list to CacheFile or merges it with a cached copy that FileFeedSource reads back. FileFeedSource
 * reads a whole file through the context's file service and parses it with a FeedParser. RsbScript
 * feeds script text to an XmlStreamParser that calls back into it, so runs of text become
 * rsb:print nodes, and then takes the root node's keyword as the entry point; FinallyElement is
 * one such keyword.
 */
namespace QuadeRix
{
	/// <summary>
	/// Update pushes this object as the context's service, so the transfer handler's reported items
	/// arrive through AddItem; the working list then keeps the header at index 0 and the items
	/// after it.
	/// </summary>
	sealed class FeedCacheWriter : IItemReporter
	{
		/// <summary>
		/// Writes entry 0 as the channel header and every later entry as an item. A null or empty
		/// list writes nothing and needs no fileName. The header gets an rsb:cached_date attribute
		/// holding the current local time in the "r" format.
		/// </summary>
		public static void WriteFeedCache(ScriptContext context, UntypedList items, string fileName)
		{
			if (items != null && items.CountItems() != 0)
			{
				if (fileName == null)
				{
					throw new MelmeTro.RSBException("rsb:cache", "A file name should be specified to use feed caching.");
				}

				ChannelInfo header = (ChannelInfo) (items.GetAt(0));
				System.DateTime now = new System.DateTime(System.DateTime.Now.Ticks);
				string cachedDate = now.ToString("r");

				MelmeTro.RSBFileService fileService = (MelmeTro.RSBFileService) context.CreateService("file.service");
				InputStream stream = null;
				RssFeedWriter writer = null;

				try
				{
					header.AddAttribute("rsb:cached_date", "" + cachedDate);
					stream = (InputStream) (fileService.Open(fileName, "wf", true));

					writer = new RssFeedWriter();
					writer.Context = header;
					writer.Output = stream;
					// Starts at 1 because entry 0 has already been given to the writer as its
					// Context.
					for (int index = 1; index < items.CountItems(); index++)
					{
						writer.AddItem(null, (ChannelInfo) (items.GetAt(index)));
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new MelmeTro.RSBException("rsb:cache", "Failed to cache the feed due to the following error. " + ProtocolException.GetMessage(ex));
				}
				catch (MelmeTro.RSBException ex)
				{
					if (writer != null)
					{
						writer.WriteError(null, ex);
					}
					else
					{
						throw;
					}
				}
				finally
				{
					// WriteEnd runs whenever a writer was made, even after an IOException. Close
					// failures are swallowed so that they cannot replace the exception already in
					// flight.
					if (writer != null)
					{
						writer.WriteEnd(null);
					}

					if (stream != null)
					{
						try
						{
							stream.CloseStream();
						}
						catch (System.Exception)
						{
						}
					}
				}
			}
		}

		public string CachedDate = null;
		public string CacheFile = null;
		/// <summary>
		/// Only PolicyAlways makes LoadCachedFeed read CacheFile back.
		/// </summary>
		public int CachePolicy = PolicyNever;
		public bool UseLinkMatch = false;
		/// <summary>
		/// ModeNew fetches and writes the fresh list, ModeNone fetches and merges it with the
		/// cached list before writing, and ModeAppend only loads the cached list and writes
		/// nothing.
		/// </summary>
		public int CacheMode = ModeNew;
		public ChannelInfo Template = null;
		private ITransferHandler transferHandler = null;
		public int Revision = 0;
		private string location = "";

		/// <summary>
		/// When true, Update pushes no fresh primary item, and LoadCachedFeed builds its location
		/// from the current primary item's query string.
		/// </summary>
		public bool IsReadOnly = false;
		/// <summary>
		/// primary is the working list. During a ModeNone merge, secondary holds the freshly
		/// fetched list while primary is reused to load the cache.
		/// </summary>
		private LdapEventHandlerBase.ServerPair feedItems = new LdapEventHandlerBase.ServerPair();


		public FeedCacheWriter(ScriptContext context, string baseUrl, string feedLocation) : base()
		{
			feedItems.primary = new UntypedList();
			feedItems.secondary = new UntypedList();
			location = feedLocation;
			transferHandler = RsbUtilities.OpenResourceFromUrl(context, baseUrl, feedLocation);
		}

		public FeedCacheWriter(string baseUrl, string feedLocation) : base()
		{
			feedItems.primary = new UntypedList();
			feedItems.secondary = new UntypedList();
			location = feedLocation;
			transferHandler = RsbUtilities.OpenResource(baseUrl, feedLocation);
		}

		public FeedCacheWriter(ScriptContext context, string baseUrl, MelmeTro.RSBOperation operation) : base()
		{
			feedItems.primary = new UntypedList();
			feedItems.secondary = new UntypedList();
			transferHandler = new OperationRunner(operation);
		}

		/// <summary>
		/// Guids decide whenever both items have one, so differing guids give false even if the
		/// links agree. Links are compared only when a guid is missing, matchLinks is true and both
		/// links exist. For example, guids "a" and null with equal links and matchLinks true give
		/// true; with matchLinks false they give false.
		/// </summary>
		private bool IsSameItem(ChannelInfo first, ChannelInfo second, bool matchLinks)
		{
			string firstGuid = first.ResolveAttribute("rss:guid", false);
			string secondGuid = second.ResolveAttribute("rss:guid", false);
			string firstLink = first.ResolveAttribute("rss:link", false);
			string secondLink = second.ResolveAttribute("rss:link", false);

			if (firstGuid != null && secondGuid != null)
			{
				return firstGuid == secondGuid;
			}
			else
			{
				if (firstLink is string && secondLink != null && matchLinks)
				{
					return firstLink == secondLink;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Stores the result of ChannelInfo.Copy instead of the reported item, so the list entries
		/// are separate from the objects the handler passes in.
		/// </summary>
		public void AddItem(ScriptContext context, ChannelInfo item)
		{
			object copy = ChannelInfo.Copy(item, false);
			feedItems.primary.Push((ChannelInfo) copy);
		}

		public UntypedList GetItems()
		{
			return feedItems.primary;
		}

		public void Process(ScriptContext context)
		{
			Update(context, new ChannelInfo());
		}

		/// <summary>
		/// The pushes and the pops in the finally block come in pairs, so the context stack is
		/// restored even if ReadFile throws; in that case the header is never inserted. After a
		/// successful read, feed goes in at index 0, which gives the header-first layout that
		/// WriteFeedCache expects.
		/// </summary>
		public void Update(ScriptContext context, ChannelInfo feed)
		{
			if (CacheMode == ModeNone || CacheMode == ModeNew)
			{
				ChannelInfo extra = new ChannelInfo();

				context.PushExtraItem(extra);
				context.PushItem(feed);
				try
				{
					if (!IsReadOnly) {
					context.PushPrimaryItem(new ChannelInfo());
					}
					context.PushService(this);
					transferHandler.ReadFile(context, false);
					feedItems.primary.InsertValue(feed, 0);
				}
				finally
				{
					context.PopService();
					context.PopExtraItem();
					context.PopItem();

					if (!IsReadOnly) {
					context.PopPrimaryItem();
					}
				}
			}
			else
			{
				if (CacheMode == ModeAppend)
				{
					this.LoadCachedFeed(context);
				}
			}

			UntypedList cached = null;
			// Swaps the fresh list into secondary and loads the cache into an empty primary, so
			// cached ends up as the cached header followed by the cached items. primary is then
			// rebuilt, starting with the fresh header.
			if (CacheMode == ModeNone)
			{
				feedItems.secondary = feedItems.primary;
				feedItems.primary = new UntypedList();
				this.LoadCachedFeed(context);
				cached = feedItems.primary;
				feedItems.primary = new UntypedList();
				feedItems.primary.InsertValue(feedItems.secondary.GetAt(0), 0);
				ChannelInfo marker = new ChannelInfo();
				marker.AddAttribute("rss:treatas", "");

				// The cached header is taken out and replaced by a marker item carrying an
				// rss:treatas attribute. An empty cache, such as one where no file was read, only
				// gets the marker.
				if (cached.CountItems() > 0)
				{
					AlgorithmSequence.RemoveItem<object, System.Collections.ArrayList>(cached, 0, '\u02E6', '\u02C4');
				}

				cached.InsertValue(marker, 0);

				// Index 0 holds the header on the fresh side and the marker on the cached side, so
				// both are skipped.
				for (int itemIndex = 1; itemIndex < feedItems.secondary.CountItems(); itemIndex++)
				{
					ChannelInfo item = (ChannelInfo) feedItems.secondary.GetAt(itemIndex);
					bool found = false;

					// Searches forward from the same position first, then backward down to index
					// 1. For example, with itemIndex 3 and 5 cached entries, indexes 3 and 4 are
					// checked, then 2 and 1. With only 2 cached entries, the forward pass does
					// nothing and the backward pass starts at Min(2, 1) = 1.
					for (int cachedIndex = itemIndex; cachedIndex < cached.CountItems(); cachedIndex++)
					{
						if (IsSameItem(item, (ChannelInfo) cached.GetAt(cachedIndex), UseLinkMatch))
						{
							found = true;
							break;
						}
					}

					if (!found)
					{
						for (int cachedIndex = System.Math.Min(itemIndex - 1, cached.CountItems() - 1); cachedIndex >= 1 && cachedIndex < cached.CountItems(); cachedIndex--)
						{
							if (IsSameItem(item, (ChannelInfo) cached.GetAt(cachedIndex), UseLinkMatch))
							{
								found = true;
								break;
							}
						}
					}

					// Items with no cached match go to SessionHandler.CollectState with primary. A
					// key holding their guid, plus their link when UseLinkMatch is set, goes to
					// CollectState with cached; an item with neither gets no key.
					if (!found)
					{
						SessionHandler.CollectState<System.Collections.ArrayList, object>(feedItems.primary, item, 767, 666);
						ChannelInfo key = new ChannelInfo();
						bool hasKey = false;

						if (item.GetAttributeValue("rss:guid") != null)
						{
							key.AddAttribute("rss:guid", item.GetAttributeValue("rss:guid"));
							hasKey = true;
						}
						if (item.GetAttributeValue("rss:link") != null && UseLinkMatch)
						{
							key.AddAttribute("rss:link", item.GetAttributeValue("rss:link"));
							hasKey = true;
						}
						if (hasKey)
						{
							SessionHandler.CollectState<System.Collections.ArrayList, object>(cached, key, 53, 80);
						}
					}
				}
			}

			// ModeAppend writes nothing here, and neither does any mode when CacheFile is null.
			if (CacheFile != null)
			{
				if (CacheMode == ModeNew)
				{
					WriteFeedCache(context, feedItems.primary, CacheFile);
				}
				else
				{
					if (CacheMode == ModeNone)
					{
						WriteFeedCache(context, cached, CacheFile);
					}
				}
			}
		}

		/// <summary>
		/// For example, url "feed" with a query string "a=1" gives "feed?a=1"; an empty query
		/// string leaves url unchanged.
		/// </summary>
		private string AppendQueryString(string url, ChannelInfo item)
		{
			string result = url;
			string query = RsbUtilities.BuildQueryString(item);
			if (!(query == ""))
			{
				result += "?" + query;
			}

			return result;
		}

		/// <summary>
		/// An out-of-range index, or an entry that is not an ChannelInfo, returns null instead of
		/// throwing.
		/// </summary>
		public ChannelInfo GetItemAt(int index)
		{
			try
			{
				return (ChannelInfo) feedItems.primary.GetAt(index);
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// The count includes the header at index 0.
		/// </summary>
		public int GetCount()
		{
			return feedItems.primary.CountItems();
		}

		/// <summary>
		/// Reads the cache only under PolicyAlways, and a missing file leaves the list untouched.
		/// This object is pushed as the service, so cached items arrive through AddItem into
		/// primary, and the cached header is then inserted at index 0.
		/// </summary>
		private void LoadCachedFeed(ScriptContext context)
		{
			if (IsReadOnly)
			{
				RsbUtilities.EncodeFormValue(this.AppendQueryString(location, context.PeekPrimaryItem()));
			}
			else
			{
				RsbUtilities.EncodeFormValue(location);
			}

			if (CachePolicy == PolicyAlways)
			{
				if (CacheFile == null)
				{
					throw new MelmeTro.RSBException("rsb:cache", "A file name should be specified to use feed caching.");
				}

				FileInfoWrapper cacheFileInfo = new FileInfoWrapper(CacheFile);
				if (cacheFileInfo.Exists())
				{
					// The file's modification time comes in Unix milliseconds, is converted to
					// ticks and is formatted with the "r" pattern.
					CachedDate = new System.DateTime(UnixTime.FromUnixMillis(cacheFileInfo.GetLastModified())).ToString("r");

					try
					{
						ChannelInfo blank = (ChannelInfo) context.CreateBlankItem();
						ChannelInfo cachedFeed = new ChannelInfo();

						context.PushItem(cachedFeed);
						context.PushExtraItem(blank);
						context.PushService(this);

						string path = CacheFile;
						if (path.IndexOf("://") != -1)
						{
							path = "file://" + path;
						}
						FileFeedSource source = new FileFeedSource(path, true);
						source.ReadFile(context, false);

						feedItems.primary.InsertValueAt(0, cachedFeed);
					}
					finally
					{
						context.PopItem();
						context.PopExtraItem();
						context.PopService();
					}
				}
			}
		}

		public static int PolicyAlways = 1;
		public static int ModeNew = 1;

		public static int ModeAppend = 2;

		public static int ModeNone = 0;
		public static int PolicyNever = 0;
	}

	/// <summary>
	/// Reads a whole file and hands its decoded text to a FeedParser. The file name is location
	/// followed by the text set through SetContent.
	/// </summary>
	sealed class FileFeedSource : ITransferHandler
	{
		private FeedParser parser = null;
		private string location = "";
		private CDataMySqlProvider.ProviderInfo suffix = new CDataMySqlProvider.ProviderInfo();

		public FileFeedSource(string path)
		{
			suffix.Value = "";
			location = path;
		}

		public FileFeedSource(string path, bool isFile)
		{
			suffix.Value = "";
			location = path;
		}

		public void SetContent(string content)
		{
			suffix.Value = content;
		}

		public void ReadFile(ScriptContext context, bool flag)
		{
			// For example, location "cache" and content ".rss" give "cache.rss". Without
			// SetContent, the name is location alone.
			string fileName = location + suffix.Value;
			InputStream stream = null;
			byte[] buffer = new byte[2048];
			int count = 0;

			try
			{
				MelmeTro.RSBFileService fileService = (MelmeTro.RSBFileService) context.CreateService("file.service");

				stream = (InputStream) (fileService.Open(fileName, "r", false));

				parser = new FeedParser(context);
				// Reading continues until the stream returns -1; the 2048-byte chunks are collected
				// in order and the whole content is decoded and parsed once.
				System.IO.MemoryStream content = new System.IO.MemoryStream();
				while ((count = stream.ReadBuffer(buffer)) != -1)
				{
					content.Write(buffer, 0, count);
				}
				byte[] allBytes = content.ToArray();
				string text = DataCodec.DecodeDefaultRange(allBytes, 0, allBytes.Length);
				parser.ProcessText(text);
				// A parser that finished with an error code turns that code and its message into
				// an RSBException.
				if (parser.GetErrorCode() != null)
				{
					throw new MelmeTro.RSBException(parser.GetErrorCode(), parser.GetErrorMessage());
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new MelmeTro.RSBException("rsb:call", "The feed file " + fileName + " could not be read because of the following error. " + ProtocolException.GetMessage(ex));
			}
			finally
			{
				try
				{
					if (stream != null)
					{
						stream.CloseStream();
					}
				}
				catch (System.IO.IOException)
				{
				}
			}
		}

		/// <summary>
		/// Always throws, whatever the context.
		/// </summary>
		public OperationInfo GetInfo(ScriptContext context)
		{
			throw new MelmeTro.RSBException("info_not_available", "Info is not available for file calls.");
		}
	}

	sealed class RsbScript : IFolderWriter, IKeywordResolver
	{
		private XPathNode lastPrintParent = null;

		public XPathNode RootNode = null;
		public HelpPageBase RootKeyWordNode = null;

		public bool WrapInRoot = true;
		private XmlStreamParser parser = null;

		private string sourceText = "";

		private bool verbose = false;

		private string language = null;

		private string scriptText = null;

		/// <summary>
		/// Value holds the script path and Name the name passed to the parser and to ExecRSB. Flags
		/// buffers text that is not yet emitted, and IsRequired marks text waiting to be flushed.
		/// Source is the print element that later text may extend, Key accumulates parse errors,
		/// and Label is returned as the title.
		/// </summary>
		private RecordParser.ItemRecord state = new RecordParser.ItemRecord { Name = null, Flags = new TextBuilder(), IsRequired = false, Label = null };

		/// <summary>
		/// Resolves the full path and fills Name from the content read at that path. A null
		/// fileName leaves both unset, so LoadFile will throw.
		/// </summary>
		public RsbScript (string fileName)
		{
			if (fileName != null)
			{
				state.Value = RsbUtilities.ResolveFullPath(null, fileName);
				state.Name = RsbUtilities.ReadContentOrNull (state.Value);
			}

			lastPrintParent = null;

			state.Source = null;
		}

		public RsbScript (string fileName, string name)
		{
			state.Value = fileName;
			state.Name = name;

			lastPrintParent = null;

			state.Source = null;
		}

		public HelpPageBase GetRootKeyWord()
		{
			return RootKeyWordNode;
		}

		/// <summary>
		/// The call with Name runs before the root keyword. The call without arguments in finally
		/// runs even if WriteTo throws, and both happen only when Name is non-null.
		/// </summary>
		public void ExecRSB (ScriptContext context)
		{
			try
			{
				if (state.Name != null)
				{
					context.separators.P(state.Name);
				}

				if (RootKeyWordNode != null)
				{
					RootKeyWordNode.WriteTo (context);
				}
			}
			finally
			{
				if (state.Name != null)
				{
					context.separators.P();
				}
			}
		}

		/// <summary>
		/// Needs RootKeyWordNode, so Parse must have succeeded first. The class header and the
		/// closing brace are written here, and the body comes from the root keyword.
		/// </summary>
		public void WriteSource(CodeWriter writer, string name)
		{
			writer.Write("/*#");
			writer.Write("using MelmeTro.core").EndStatement();
			writer.Write("using System.Reflection").EndStatement();
			writer.Write("#*/").NewLine();

			writer.y("package {0}", new string []{CodeWriter.ToClassName(name, true)}).EndStatement().NewLine();
			writer.Write("import core.*").EndStatement();
			writer.Write("import melmetro.*").EndStatement();
			writer.Write("import melmetro.oputils.common.*").EndStatement();
			writer.Write("import java.io.*").EndStatement();
			writer.NewLine();

			string className = CodeWriter.ToClassNameFromFile(name);

			writer.Write("/*#[Obfuscation(Feature = \"rename /type:" + CodeWriter.ToClassName(name, false) + "." + className + "\", Exclude = true)]#*/").NewLine();
			writer.y("public class {0} extends RSBRootKeyWord implements RSBLocalExecutable ", new string []{className}).Write("{").NewLine().NewLine().Indent();

			RootKeyWordNode.n(writer, className);
			RootKeyWordNode.L(writer, false);
			RootKeyWordNode.c(writer, false);
			RootKeyWordNode.w(writer, false);

			writer.Write("public RSBRootKeyWord getRootKeyWord() { return this; } ").NewLine().NewLine();
			writer.Write("public void execRSB(RSBIntContext ").S().Write(") throws RSBException { Exec(this, ").S().Write("); }").NewLine();

			writer.Outdent().Write("}").NewLine();
		}

		private void ParseScriptFile(string fileName)
		{
			string text = null;

			// With no language set, the file is read with the engine's platform-encoding setting;
			// otherwise language is passed as the encoding.
			if (RsbUtilities.IsNullOrEmpty(language))
			{
				text = RsbUtilities.ReadFileText(null, fileName, MelmeTro.RSBEngine.usePlatformEncodedScripts) as string;
			}
			else
			{
				text = RsbUtilities.ReadFileWithEncoding ((MelmeTro.RSBContext) null, fileName, language) as string;
			}

			Parse(state.Name, fileName, text, null, null);
		}

		/// <summary>
		/// Emits pending text up to the last newline, also dropping a '\r' just before it. For
		/// example, "abc\r\n  " gives "abc", so the indentation before the next element is lost.
		/// Text with no newline is emitted whole.
		/// </summary>
		private void FlushPendingText()
		{
			int index = state.Flags.LastIndexOf("\n");
			string text = null;

			if (index != -1)
			{
				if (index > 0 && state.Flags[index - 1] == '\r')
				{
					index -= 1;
				}
				text = TextCodec.SubstringOf(state.Flags, 0, index);
			}
			else
			{
				text = state.Flags.ToString();
			}

			AddPrintNode(text);
		}

		/// <summary>
		/// With no current node, nothing happens. When the last print node was made under the same
		/// node and Source is still set, the text extends that print element instead of creating a
		/// new node. Errors are appended to Key, and Parse throws on them after all text is fed.
		/// </summary>
		private void AddPrintNode(string text)
		{
			try
			{
				XPathNode current = parser.documentRoot;
				if (current == null)
				{
					return;
				}

				if (lastPrintParent == current && state.Source != null)
				{
					state.Source.Append(text);
					return;
				}

				XPathNode printNode = new XPathNode(current, "http://www.melmetro.com/ns?BeldeVio/v2/", "rsb:print", "rsb", "print", 
				new UntypedList(), new UntypedList(), -1, -1, parser, parser.lineNumber);
				printNode.textBuffer.Append(text);
				KeywordParser.CreateKeyword(printNode);
				current.AppendChild(printNode);
				lastPrintParent = current;

				state.Source = (PrintElement) printNode.pendingValue;
			}
			catch (MelmeTro.RSBException ex)
			{
				state.Key = state.Key + "Code: " + ConnectionEventSink2.ComposeErrorText<MelmeTro.RSBException>(ex, 871, 873) + "\nMessage: " + ProtocolException.GetMessage(ex) + "\n";
			}
		}

		/// <summary>
		/// Entity text buffered in Flags is emitted together with this chunk. The buffer is then
		/// cleared and marked as needing a flush at the next element.
		/// </summary>
		public void OnStartDocument(string text)
		{
			if (text == null || text.Length == 0)
			{
				return;
			}

			state.Flags.Append(text);
			AddPrintNode(state.Flags.ToString());
			state.IsRequired = true;

			state.Flags.SetLength(0);
		}

		public void OnEndDocument(string text)
		{
		}

		/// <summary>
		/// Flushes pending text, then builds the keyword for the current node. Clearing Source
		/// makes text that follows this element start a new print node instead of extending one
		/// from before it.
		/// </summary>
		public void ProcessEntry(string name, string prefix, string namespaceUri, bool isEmpty)
		{
			if (state.IsRequired)
			{
				FlushPendingText();
			}
			state.Flags.SetLength(0);

			state.IsRequired = false;

			XPathNode current = parser.documentRoot;
			try
			{
				KeywordParser.CreateKeyword(current);

				if (state.Source != null)
				{
					state.Source = null;
				}
			}
			catch (MelmeTro.RSBException ex)
			{
				// Errors are collected with " -- " between their parts instead of being thrown, so
				// that parsing can go on.
				state.Key = state.Key + ConnectionEventSink2.ComposeErrorText<MelmeTro.RSBException>(ex, 224, 238) + " -- " + ConnectionEventSink2.ComposeErrorText<MelmeTro.RSBException>(ex, 948, 955) + " -- " + ProtocolException.GetMessage(ex) + "\n";
			}
		}

		public void OnComment(string text)
		{
		}

		public void NotifyRecordUpdated(int index, string text)
		{
		}

		public void OnAttributeList(string name, string [] attributes)
		{
		}

		public void OnEntityReference(string text)
		{
			state.Flags.Append(text);
		}

		/// <summary>
		/// Rebuilds the doctype as "&lt;!" + text + "&gt;" inside a print node, so it is echoed as
		/// output. Afterwards, Source is cleared so that later text gets its own node.
		/// </summary>
		public void OnDoctype(string text)
		{
			if (text == null || text.Length == 0)
			{
				return;
			}

			XPathNode current = parser.documentRoot;
			if (current != null)
			{
				try
				{
					XPathNode printNode = new XPathNode(current, "http://www.melmetro.com/ns?BeldeVio/v2/", "rsb:print", "rsb", "print", 
					new UntypedList(), new UntypedList(), -1, -1, parser, parser.lineNumber);
					printNode.textBuffer.Append("<!" + text + ">");
					KeywordParser.CreateKeyword(printNode);
					current.AppendChild(printNode);
				}
				catch (MelmeTro.RSBException ex)
				{
					state.Key = state.Key + "Code: " + ConnectionEventSink2.ComposeErrorText<MelmeTro.RSBException>(ex, 390, 392) + "\nMessage: " + ProtocolException.GetMessage(ex) + "\n";
				}
				state.Source = null;
				state.IsRequired = true;
			}
		}

		/// <summary>
		/// For example, the text xml version="1.0" comes back as &lt;?xml version="1.0"?&gt;. It is
		/// kept as a separate print node, just as a doctype is.
		/// </summary>
		public void OnXmlDeclaration(string text)
		{
			if (text == null || text.Length == 0)
			{
				return;
			}

			XPathNode current = parser.documentRoot;
			if (current != null)
			{
				try
				{
					XPathNode printNode = new XPathNode(current, "http://www.melmetro.com/ns?BeldeVio/v2/", "rsb:print", "rsb", "print", 
					new UntypedList(), new UntypedList(), -1, -1, parser, parser.lineNumber);
					printNode.textBuffer.Append("<?" + text + "?>");
					KeywordParser.CreateKeyword(printNode);
					current.AppendChild(printNode);
				}
				catch (MelmeTro.RSBException ex)
				{
					state.Key = state.Key + "Code: " + ConnectionEventSink2.ComposeErrorText<MelmeTro.RSBException>(ex, 443, 437) + "\nMessage: " + ProtocolException.GetMessage(ex) + "\n";
				}
				state.Source = null;
				state.IsRequired = true;
			}
		}

		public void OnCData(string name, string text)
		{
		}

		/// <summary>
		/// Does the same flush and reset as ProcessEntry but builds no keyword.
		/// </summary>
		public void OnStartElement(string name, string prefix, string namespaceUri, bool isEmpty)
		{
			if (state.IsRequired)
			{
				FlushPendingText();
			}
			state.Flags.SetLength(0);

			state.IsRequired = false;
		}

		public void OnEndElement(string name, string prefix)
		{
		}

		public XPathNode GetRootNode()
		{
			parser.ValidateXPath("/");
			return parser.documentRoot;
		}

		/// <summary>
		/// A false existence check is turned into an IOException, so a missing file and an I/O
		/// failure give the same "does not exist" message.
		/// </summary>
		public void LoadFile()
		{
			if (state.Value == null || state.Value == "")
			{
				throw new MelmeTro.RSBException("rsb:parse", "The script filename should be specified.");
			}

			string fileName = state.Value;
			MelmeTro.RSBFileService fileService = new RoutingFileService(null);
			try
			{
				if (!((IFileService) fileService).FileExists(fileName, ""))
				{
					throw new System.IO.IOException();
				}
			}
			catch (System.IO.IOException)
			{
				throw new MelmeTro.RSBException("rsb:parse", "The file '" + state.Value + "' does not exist.");
			}

			ParseScriptFile(state.Value);
		}

		/// <summary>
		/// Feeds, in order, the optional opening root tag, prefix, the script text, suffix and the
		/// closing tag. Errors collected in Key while feeding abort the parse. Any exception,
		/// including the ones thrown inside this block, is rewrapped with rsb:parse and the
		/// collected errors in front.
		/// </summary>
		public void Parse(string name, string fileName, string text, string prefix, string suffix)
		{
			try
			{
				state.Name = name;
				parser = new XmlStreamParser(this, this);
				parser.SetCapture(verbose);

				parser.SetTreeEnabled(true);

				if (fileName == null)
				{
					fileName = "";
				}
				parser.fallbackText = fileName;
				parser.defaultPrefix = name;

				parser.SetDocType("rsb:");
				state.Key = "";
				sourceText = text;
				scriptText = text;
				if (WrapInRoot)
				{
					parser.FeedText("<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns?BeldeVio/v2/\" xmlns:RSB=\"http://www.melmetro.com/ns?BeldeVio/v2/\">");
				}

				if (prefix != null)
				{
					parser.FeedText(prefix);
				}

				// Recorded after the wrapper tag and prefix, just before the caller's text is fed.
				parser.spareCountA = parser.lineNumber - 1;
				parser.spareCountB = parser.position;

				parser.FeedText(text);

				if (suffix != null)
				{
					parser.FeedText(suffix);
				}

				if (WrapInRoot)
				{
					parser.FeedText("</rsb:script>");
				}

				if (!(state.Key == ""))
				{
					throw new MelmeTro.RSBException("rsb:parse", "\n" + state.Key);
				}

				this.ResolveRootKeyWord();

				if (RootKeyWordNode == null)
				{
					throw new MelmeTro.RSBException("rsb:parse", "The RSBScript being parsed is not a well structured XML document.");
				}
			}
			catch (System.Exception ex)
			{
				throw new MelmeTro.RSBException("rsb:parse", "\n" + state.Key + "\n " + ProtocolException.GetMessage(ex));
			}
		}

		/// <summary>
		/// The root node's pendingValue is taken as the script's keyword. A value that is null or
		/// not a HelpPageBase leaves RootKeyWordNode null, which Parse reports.
		/// </summary>
		private void ResolveRootKeyWord()
		{
			parser.ValidateXPath("/");
			RootNode = parser.documentRoot;
			RootKeyWordNode = (HelpPageBase) (RootNode.pendingValue);
		}

		public string GetScriptText()
		{
			return scriptText;
		}

		public string GetScriptTitle()
		{
			return state.Label;
		}

		public void SetVerbose(bool value)
		{
			verbose = value;
		}

		public string GetLanguage()
		{
			return language;
		}

		public void SetLanguage(string value)
		{
			language = value;
		}
	}

	sealed class FinallyElement : ISyntaxVisitor
	{
		private XPathNode node = null;

		/// <summary>
		/// Builds the parent's keyword first, then accepts only call, try, render or script as the
		/// parent; any other parent throws at parse time.
		/// </summary>
		public FinallyElement(XPathNode element)
		{
			node = element;
			KeywordParser.CreateKeyword(node.GetParent());

			if (!(node.GetParent().GetQualifiedName() == "call" || node.GetParent().GetQualifiedName() == "try" || node.GetParent().GetQualifiedName() == "render" || node.GetParent().GetQualifiedName() == "script"))
			{
				throw new RsbScriptException("rsb:finally", "rsb:finally is not allowed as a child of " + node.GetParent().GetName() + ".", node);
			}
		}

		/// <summary>
		/// Calls Finish and sets the level to this node's position. Children then run in document
		/// order, and those whose pendingValue is not an ISyntaxVisitor are skipped.
		/// </summary>
		public void WriteTo(ScriptContext context)
		{
			context.Finish();
			context.SetLevel(node.Position);
			UntypedList children = node.CollectNodes();
			ListCursor cursor = (ListCursor) children.GetIterator();
			while (cursor.HasNext())
			{
				XPathNode child = (XPathNode) (cursor.Next());
				ISyntaxVisitor visitor = child.pendingValue as ISyntaxVisitor;
				if (visitor != null)
				{
					visitor.WriteTo(context);
				}
			}
		}

		/// <summary>
		/// Writes the rsb:finally line, then compiles each child in the same order and with the
		/// same filter as WriteTo.
		/// </summary>
		public void Compile(CodeWriter writer)
		{
			writer.WriteLine("rsb:finally").NewLine();
			UntypedList children = node.CollectNodes();
			ListCursor cursor = (ListCursor) children.GetIterator();
			while (cursor.HasNext())
			{
				XPathNode child = (XPathNode) (cursor.Next());
				ISyntaxVisitor visitor = child.pendingValue as ISyntaxVisitor;
				if (visitor != null)
				{
					visitor.Compile(writer);
				}
			}
		}
		/// <summary>Whether a control is enabled; the last two arguments are not used.</summary>
		internal static bool IsEnabled<T0>(T0 control, int key1, int key2) where T0 : System.Windows.Forms.Control { return control.Enabled; }
	}
}
