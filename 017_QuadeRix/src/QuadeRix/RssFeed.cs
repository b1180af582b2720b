/*
 * Represents an RSS document as a channel, an ordered list of items, root-level channel properties
 * and a raw byte copy, and converts between that model and text. Text comes in through SetContent,
 * LoadFromFile or a fetched URL and goes through ParseContents, which resets the model, feeds the
 * XmlParser and walks its tree into the channel and items. Edits made through SetProperty,
 * InsertItem and the channel property methods set a change flag. GetContent rebuilds the XML with
 * produceRSS only while that flag or a modified item calls for it. Transfer and parser events are
 * passed on to the container when it implements IResultWriter.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// Acts as the event sink of its own XmlParser and, through its base, as a connection that can
	/// fetch and post URLs.
	/// </summary>
	internal class RssFeed : ISoapClientEngine, ITextWriter, ConnectionBase2, IXmlEventSink
	{
		/// <summary>
		/// Error codes carried by ConnectionException for a bad version, a bad index and a bad
		/// property name or value.
		/// </summary>
		public const int ErrorInvalidVersion = 230;
		public const int ErrorInvalidIndex = 231;
		public const int ErrorIndexOutOfRange = 232;
		public const int ErrorInvalidValue = 233;

		private const string LeadingMarker = "ȹƇƑ";

		/// <summary>
		/// Item output formats. SetValueFormat accepts only Text (0) and Number (1), and produceRSS
		/// passes the value to each modified item as its indent setting.
		/// </summary>
		public const int ValueFormatText = 0;
		public const int ValueFormatNumber = 1;
		public const int ValueFormatDate = 2;
		public const int ValueFormatFlag = 4;

		public const int VersionDefault = 0;
		public const int VersionAlternate = 1;

		/// <summary>
		/// Version strings indexed by the stored version number. Index 0 is empty, so no version
		/// attribute is written, and index 3 gives "2.0".
		/// </summary>
		private static string[] Versions;
		/// <summary>
		/// Map property names to PropertyRule counts and are filled once by the static constructor.
		/// </summary>
		private static Hashtable ChannelRules;
		private static Hashtable ItemRules;

		/// <summary>
		/// The channel element. findLevel returns it for the "channel" level, and produceRSS writes
		/// it around the items.
		/// </summary>
		private RssChannel ext;
		/// <summary>
		/// Builds a DOM from the feed text and reports its events back to this object.
		/// </summary>
		private XmlParser jiReceiveStream;
		private OpmlReader jcAttacher;
		/// <summary>
		/// When true, ParseAtom checks the response content type before parsing.
		/// </summary>
		private bool bCheckContentType;
		/// <summary>
		/// Receives forwarded events. It is null when the container does not implement
		/// IResultWriter, and events are then dropped.
		/// </summary>
		private IResultWriter comp;
		public int ValueFormat;
		/// <summary>
		/// Shared state. Prime holds the channel properties, Exponent the items, Offset the item
		/// limit (-1 for none), Length the version index, Label the XML prolog, Data the raw feed
		/// bytes, and IsValid the flag that forces GetContent to rebuild.
		/// </summary>
		private OtherPrimeInfos.PrimeInfoRecord fields;

		static RssFeed()
		{
			Versions = new string[] { "", "0.91", "0.92", "2.0" };
			ChannelRules = new Hashtable();
			ItemRules = new Hashtable();

			// A rule of (1, 1) means exactly one occurrence and (4, 0) means up to four and
			// optional. Names with a slash sit under the image or textInput element.
			NetworkHelper.SetDictionaryValue(ChannelRules, "title", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "link", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "description", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "language", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "copyright", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "managingEditor", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "webMaster", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "pubDate", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "lastBuildDate", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "docs", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "ttl", new PropertyRule(4, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "generator", new PropertyRule(4, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "rating", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "skipHours", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "skipDays", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "category", new PropertyRule(4, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "cloud", new PropertyRule(2, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "image/description", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "image/url", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "image/title", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "image/link", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "image/width", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "image/height", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ChannelRules, "textInput/title", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "textInput/description", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "textInput/name", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ChannelRules, "textInput/link", new PropertyRule(1, 1));

			NetworkHelper.SetDictionaryValue(ItemRules, "title", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ItemRules, "description", new PropertyRule(1, 1));
			NetworkHelper.SetDictionaryValue(ItemRules, "link", new PropertyRule(1, 0));
			NetworkHelper.SetDictionaryValue(ItemRules, "author", new PropertyRule(4, 0));
			NetworkHelper.SetDictionaryValue(ItemRules, "comments", new PropertyRule(4, 0));
			NetworkHelper.SetDictionaryValue(ItemRules, "pubDate", new PropertyRule(4, 0));
			NetworkHelper.SetDictionaryValue(ItemRules, "source", new PropertyRule(2, 0));
			NetworkHelper.SetDictionaryValue(ItemRules, "category", new PropertyRule(2, 0));
			NetworkHelper.SetDictionaryValue(ItemRules, "guid", new PropertyRule(4, 0));
			NetworkHelper.SetDictionaryValue(ItemRules, "enclosure", new PropertyRule(2, 0));
		}

		public RssFeed(object container__, object config__) : base(container__, config__) {
			ext = new RssChannel();
			fields.Prime = new ElementList();
			fields.Exponent = new ElementList();
			// Offset -1 lets parsing keep every item. Initialize later sets the version to 3.
			fields.Offset = -1;
			fields.Length = 0;
			fields.Label = "";
			fields.Data = SessionBase.emptyBytes;
			fields.IsValid = false;

			jiReceiveStream = null;
			jcAttacher = null;
			bCheckContentType = true;
			comp = null;
			ValueFormat = 0;

			// Events are forwarded only when the container can receive them.
			if (container__ is IResultWriter)
				comp = (IResultWriter)container__;

			SetStartOffset(0L);
			jiReceiveStream = new XmlParser(this, config__);
			// Sets UTF-8 as the starting text encoding used to decode and encode feed bytes.
			// ParseContents may replace it with the encoding named in a declaration.
			timeoutWaiter.TryParseInt("UTF-8");
			jcAttacher = new OpmlReader(this, config__);

			// The parser and the OPML reader must exist before Initialize, which resets both. A
			// ConnectionException from Initialize is swallowed so construction still completes.
			try {
				Initialize();
			} catch (ConnectionException) {
			}
		}

		/// <summary>
		/// Disposes the parser and the OPML reader, when they were created, before the base cleanup
		/// runs.
		/// </summary>
		public override void DisposeManaged(bool disposing__)
		{
			if (jiReceiveStream != null)
				jiReceiveStream.Dispose();
			if (jcAttacher != null)
				jcAttacher.Dispose();

			base.DisposeManaged(disposing__);
		}

		/// <summary>
		/// Replaces the whole model. ParseContents calls Initialize, so earlier items and
		/// properties are dropped.
		/// </summary>
		public void SetContent(string newContent) {
			fields.Data = EncodingHelper.EncodeDefault(newContent);
			ParseContents();
		}

		/// <summary>
		/// Rebuilds the XML only when isDirty reports a change. A failed rebuild leaves the error
		/// description as the content, so callers get text rather than an exception.
		/// </summary>
		public string GetContent() {
			if (isDirty())
			{
				try
				{
					produceRSS();
				}
				catch (ConnectionException __execEx)
				{
					fields.Data = EncodingHelper.EncodeDefault(__execEx.Describe());
				}
			}
			return timeoutWaiter.DecodeBytes(fields.Data);
		}

		/// <summary>
		/// Reports a pending change when the flag is set or any item is marked Modified. Items that
		/// were parsed and left alone keep the stored bytes current.
		/// </summary>
		private bool isDirty() {
			if (fields.IsValid)
				return true;

			for (int i = 0; i < fields.Exponent.GetCount(); i++)
				if (((RssElement)getRSSInfoByIndex(i)).Modified)
					return true;

			return false;
		}

		/// <summary>
		/// Accepts 0 to 3, the indexes of Versions. For example, 2 makes produceRSS write
		/// version="0.92".
		/// </summary>
		public void SetVersion(int version) {
			if (version < 0 || version > 3) throw new ConnectionException(ErrorInvalidVersion, "Invalid RSS version.");
			fields.Length = version;
			fields.IsValid = true;
		}

		public int GetVersion() {
			return fields.Length;
		}

		public XmlAttribute GetChannelProperty(int index) {
			EnsureProperty(index);
			return (XmlAttribute)fields.Prime.GetAt(index);
		}

		/// <summary>
		/// Throws for an index outside the property list. It then fills a null slot by inserting a
		/// new empty attribute before it, so callers never get null.
		/// </summary>
		internal void EnsureProperty(int index) {
			if (index < 0 || index >= fields.Prime.GetCount())
				throw new ConnectionException(ErrorIndexOutOfRange, "Invalid array index.");

			if (fields.Prime.GetAt(index) == null)
				fields.Prime.InsertBefore(new XmlAttribute(), index);
		}

		public ElementList GetChannelProperties() {
			return fields.Prime;
		}

		public RssChannel GetChannel() {
			return ext;
		}

		public void SetChannel(RssChannel ch) {
			ext = ch;
		}

		public ElementList GetItems() {
			return fields.Exponent;
		}

		public int GetItemCount() {
			return fields.Exponent.GetCount();
		}

		/// <summary>
		/// Guards every item lookup by index, including the loops in isDirty and produceRSS.
		/// </summary>
		private void checkindex(int index) {
			if (index < 0 || index >= fields.Exponent.GetCount())
				throw new ConnectionException(ErrorIndexOutOfRange, "Invalid array index.");
		}

		private RssItem getRSSInfoByIndex(int index) {
			checkindex(index);
			return (RssItem)fields.Exponent.GetItem(index);
		}

		/// <summary>
		/// Only 0 and 1 are accepted. The Date (2) and Flag (4) constants throw with code 202.
		/// </summary>
		public void SetValueFormat(int newVal) {
			if (newVal == 0 || newVal == 1)
				ValueFormat = newVal;
			else
				throw new ConnectionException(202, "Invalid value for ValueFormat.");
		}

		public int GetValueFormat() {
			return ValueFormat;
		}

		/// <summary>
		/// Handles properties set or read by name. Getters return the value as text, setters return
		/// an empty string, and unknown names go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet Proper) {
			if (Proper.CompareProperty("ValueFormat"))
			{
				if (Proper.IsGetter())
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetValueFormat(), 228, 233);
				SetValueFormat(Proper.GetIntValue());
			}
			else if (Proper.CompareProperty("GetPropertyCount"))
			{
				// The bracket content is a path such as "item[1]/category".
				return GetPropertyCount(Proper.GetBracketContent());
			}
			else if (Proper.CompareProperty("MaxItems"))
			{
				// MaxItems is stored in Offset and only limits how many items the next parse
				// keeps.
				if (Proper.IsGetter())
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", fields.Offset, 596, 601);
				fields.Offset = Proper.GetIntValue();
			}
			else if (Proper.CompareProperty("XMLProlog"))
			{
				if (Proper.IsGetter())
					return fields.Label;
				fields.Label = Proper.GetStringValue();
				// A new prolog marks the feed as changed so that GetContent writes it.
				fields.IsValid = true;
			}
			else if (Proper.CompareProperty("ItemAdditionalData") && !Proper.IsGetter())
			{
				// Indexes out of range are ignored without an error.
				int index = Proper.GetIndex();
				if (index >= 0 && index < fields.Exponent.GetCount())
					((RssItem)fields.Exponent.GetAt(index)).SetContent(Proper.GetStringValue());
			}
			else if (Proper.CompareProperty("CheckContentType"))
			{
				if (Proper.IsGetter())
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", bCheckContentType, 996, 1001);
				bCheckContentType = Proper.GetBoolValue();
			}
			else
			{
				return base.ApplyConfigProperty(Proper);
			}
			return "";
		}

		/// <summary>
		/// Splits the path and returns the count that the matching level reports for that child
		/// name.
		/// </summary>
		private string GetPropertyCount(string Parameters) {
			string[] parts = SplitFullName(Parameters);
			RssElement level = findLevel(parts[0]);
			return level.CountNamedChildren(parts[1]);
		}

		/// <summary>
		/// Splits "level/name@attribute" into three parts. For "item[2]/enclosure@url", the slash
		/// at 7 gives "item[2]", then the @ separates "enclosure" from "url". With no slash after
		/// position 0, the level is "channel" and the whole text stays as the name. With no @, the
		/// attribute part is empty.
		/// </summary>
		private string[] SplitFullName(string fullName) {
			string[] parts = new string[3];
			int pos = ConnectionHandlerBase2.FindTextIndex<string, string>(fullName, "/", 164, 204);
			if (pos <= 0)
			{
				parts[0] = "channel";
			}
			else
			{
				parts[0] = EncodingHelper.Substring(fullName, 0, pos);
				fullName = EncodingHelper.SubstringFrom(fullName, pos + 1);
			}

			pos = ConnectionHandlerBase2.FindTextIndex<string, string>(fullName, "@", 502, 414);
			if (pos < 0)
			{
				parts[1] = fullName;
				parts[2] = "";
			}
			else
			{
				parts[1] = EncodingHelper.Substring(fullName, 0, pos);
				parts[2] = EncodingHelper.SubstringFrom(fullName, pos + 1);
			}
			return parts;
		}

		///   Returns the value for the property in a specified "domain"
		///   <para>Example: "image/url" returns the value of the "url"
		///   property in the "image" domain.</para>
		public string GetProperty(string fullName) {
			// Names for the image or textinput elements get a "channel/" prefix. So "image/url"
			// becomes "channel/image/url", which splits into level "channel" and child
			// "image/url".
			if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(fullName, '7', 44), "image", 780, 820)
				|| TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(fullName, '˖', 717), "textinput", 809, 785))
				fullName = PathAndCryptoSupport.JoinPaths<string, string>("channel/", fullName, 892, 859);

			string[] ts = SplitFullName(fullName);
			RssElement level = findLevel(ts[0]);
			RssElement element = level.FindChild(ts[1]);
			// An unknown child name throws code 233 rather than returning empty.
			if (element == null)
				throw new ConnectionException(ErrorInvalidValue, TransferPump.ReplaceText<string, string, string>("Invalid property name (", fullName, ").", 'ͥ', 'ͮ'));

			// A non-empty attribute part reads that attribute instead of the element text, and a
			// missing attribute also throws code 233.
			if (EncodeStream.GetStringLength<string>(ts[2], 383, 328) > 0)
			{
				string attribute = element.GetAttribute(ts[2]);
				if (attribute == null)
					throw new ConnectionException(ErrorInvalidValue, "Invalid attribute name (" + fullName + ").");
				return attribute;
			}
			return element.GetValue();
		}

		public void SetProperty(string fullName, string newValue) {
			// Uses the same prefix and path rules as GetProperty.
			if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(fullName, 'Ɛ', 395), "image", 505, 449)
				|| TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(fullName, '\r', 22), "textinput", 1, 57))
				fullName = PathAndCryptoSupport.JoinPaths<string, string>("channel/", fullName, 828, 795);

			string[] ts = SplitFullName(fullName);
			RssElement level = findLevel(ts[0]);
			RssElement element = level.FindChild(ts[1]);
			if (element == null)
				throw new ConnectionException(ErrorInvalidValue, TransferPump.ReplaceText<string, string, string>("Invalid property name (", fullName, ").", 'ƽ', 'ƶ'));

			if (EncodeStream.GetStringLength<string>(ts[2], 782, 825) > 0)
				element.SetAttribute(ts[2], newValue);
			else
				element.SetValue(newValue);

			// Marks the feed as changed even when only an attribute was set, so GetContent
			// regenerates.
			fields.IsValid = true;
		}

		/// <summary>
		/// Fetches the URL and keeps a copy of the received bytes without parsing them. ParseAtom
		/// parses afterwards.
		/// </summary>
		public void ParseXmlText(string url) {
			GetUrl(url);
			fields.Data = EncodingHelper.CopyBytes(GetReceivedData());
		}

		/// <summary>
		/// Posts the current feed text, rebuilt if needed, to the URL. The reply bytes become the
		/// new raw content without being parsed.
		/// </summary>
		public void ParseFromUrl(string url) {
			SetPostData(timeoutWaiter.EncodeString(GetContent()));
			base.PostUrl(url);
			fields.Data = EncodingHelper.CopyBytes(GetReceivedData());
		}

		public void ParseAtom(string url) {
			ParseXmlText(url);
			// Throws when CheckContentType is on and the response content type equals
			// application/atom+xml, ignoring case. Otherwise the fetched bytes are parsed.
			if (bCheckContentType && EncodingHelper.EqualsIgnoreCaseText(GetContentType(), "application/atom+xml"))
				throw new ConnectionException(230, "Cannot parse Atom data.");

			ParseContents();
		}

		/// <summary>
		/// Both add methods insert at index 0, so the new item becomes the first one.
		/// </summary>
		public void AddItem(string title) {
			InsertItem(0, title, "", "");
		}

		public void AddItemWithFields(string title, string link, string description) {
			InsertItem(0, title, link, description);
		}

		public void InsertItem(int index, string title, string link, string description) {
			// An empty list accepts only index 0. Otherwise the index must name an existing item
			// and the new item goes before it, so with 3 items only indexes 0 to 2 pass.
			if (index < 0 || (GetItemCount() > 0 && index >= GetItemCount()))
				throw new ConnectionException(202, "Index must be between 0 and ItemCount.");

			fields.Exponent.InsertItem(new RssItem(title, link, description), index);
			fields.IsValid = true;
		}

		public void RemoveItem(int index) {
			checkindex(index);
			fields.Exponent.RemoveAtIndex(index);
		}

		/// <summary>
		/// Appends a new attribute to the channel property list and marks the feed as changed.
		/// </summary>
		public void AddChannelProperty(string name, string value) {
			SessionHandler.CollectState<ArrayList, object>(fields.Prime, new XmlAttribute(value, name), 398, 491);
			fields.IsValid = true;
		}

		/// <summary>
		/// Returns the index of the first channel property whose name matches, or -1. Reading each
		/// entry through GetChannelProperty fills any null slot along the way.
		/// </summary>
		internal int FindItemIndex(string value) {
			for (int i = 0; i < fields.Prime.GetCount(); i++)
				if (TextHelper2.Matches<string, string>(GetChannelProperty(i).GetName(), value, 441, 398))
					return i;
			return -1;
		}

		public void SetChannelProperty(string property, string newValue) {
			// An empty name sets the first property and throws when the list is empty. Otherwise
			// the named entry is updated, or appended if absent.
			if (EncodeStream.GetStringLength<string>(property, 80, 103) == 0)
			{
				GetChannelProperty(0).SetValue(newValue);
			}
			else
			{
				int index;
				if ((index = FindItemIndex(property)) >= 0)
					GetChannelProperty(index).SetValue(newValue);
				else
					AddChannelProperty(property, newValue);
			}

			fields.IsValid = true;
		}

		///   <para>Resets the control and its properties to a clean initialized state.</para>
		public void Initialize() {
			// ParseContents relies on this reset: it saves the raw bytes first because they are
			// emptied here. The version returns to 3 and DOM building is switched on again for the
			// next parse.
			ext.Reset();
			ListClearer.ClearList<ArrayList>(fields.Exponent, '˝', 'ʎ');
			fields.Data = SessionBase.emptyBytes;
			fields.Length = 3;
			ListClearer.ClearList<ArrayList>(fields.Prime, 'ɩ', 'Ⱥ');
			jiReceiveStream.ResetParser();
			jiReceiveStream.SetBuildDom(true);
			fields.Label = "";
			fields.IsValid = false;
			SetValueFormat(ValueFormatText);
			jcAttacher.Close();
		}

		/// <summary>
		/// Both storage methods pass straight through to the OPML reader.
		/// </summary>
		public string ReadStoredValue(string key) {
			return jcAttacher.ReadValue(key);
		}

		public void ResetStorage(string value) {
			jcAttacher.WriteString(value);
		}

		///   <para>Loads an RSS file from disk into the component.</para>
		public void LoadFromFile(string pathToFile) {
			// Reads the file in 16384-byte chunks until a read returns 0, then parses the
			// collected bytes. A read failure becomes a ConnectionException naming the file.
			ByteBuffer5 buffer = new ByteBuffer5();
			StreamWrapper fin = null;
			try {
				try {
					fin = new BufferedReadStream2(new FileReadStream(pathToFile));
					byte[] chunk = new byte[16384];
					int read;
					while ((read = fin.ReadBlock(chunk, 0, chunk.Length)) > 0)
						buffer.AppendRange(chunk, 0, read);
				} catch (System.IO.IOException) {
					throw new ConnectionException(SessionBase.CodeReadError, TransferPump.ReplaceText<string, string, string>("Can't read file \"", pathToFile, "\".", 'ο', 'δ'));
				}
			} finally {
				// Errors on close are ignored so they do not replace the read result or its error.
				if (fin != null) {
					try { fin.Flush(); fin.Close(); } catch (System.IO.IOException) { }
				}
			}
			fields.Data = buffer.ToArray();
			ParseContents();
		}

		///   <para>Save the contents of the component into a file.</para>
		public void SaveToFile(string pathToFile) {
			// Writes the current text, rebuilt if needed, through the active encoding. Write
			// failures throw code 304.
			StreamWrapper fout = null;
			try {
				try {
					fout = new BufferedStream(new FileWriteStream(pathToFile));
					fout.Write(timeoutWaiter.EncodeString(GetContent()));
				} catch (System.IO.IOException) {
					throw new ConnectionException(304, TransferPump.ReplaceText<string, string, string>("Can't write to file \"", pathToFile, "\".", 'ˬ', '˧'));
				}
			} finally {
				if (fout != null) {
					try { fout.Flush(); fout.Close(); } catch (System.IO.IOException) { }
				}
			}
		}

		/// <summary>
		/// Resolves "channel" (any case) to the channel and "item[N]" to an item, counting N from
		/// 1. For "item[2]", the ] is found at 6, the text between 5 and 6 is "2", and item index 1
		/// is returned.
		/// </summary>
		private RssElement findLevel(string p) {
			if (EncodingHelper.EqualsIgnoreCaseText(p, "channel"))
				return ext;

			if (!TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(p, 'ƶ', 429), "item", 434, 394))
				throw new ConnectionException(ErrorInvalidValue, TransferPump.ReplaceText<string, string, string>("Invalid property name (", p, ").", '>', '5'));

			int apos = -1;
			if (EncodeStream.GetStringLength<string>(p, 508, 459) > 4)
			{
				// Text after "item" must start with [.
				if (DotStuffedReader.CharAt<string>(p, 4, 'œ', 323) != '[')
					throw new ConnectionException(ErrorInvalidValue, TransferPump.ReplaceText<string, string, string>("Invalid property name (", p, ").", 'X', 'S'));
				apos = EventSinkBase6.FindIndexOf<string, string>(p, "]", 4, 25, 'a');
			}

			// A bare "item" with no bracket leaves apos at -1 and throws code 232.
			if (apos <= -1)
				throw new ConnectionException(ErrorIndexOutOfRange, "Invalid array index.");

			int index = NumberParser.ParseIntValue<string>(EncodingHelper.Substring(p, 5, apos), 1012, 933) - 1;
			return (RssElement)fields.Exponent.GetAt(index);
		}

		private void produceRSS() {
			// Version index 0 writes no attribute, and index 3 writes version="2.0".
			string extrversion = fields.Length != 0 ? TransferPump.ReplaceText<string, string, string>("version=\"", Versions[fields.Length], "\"", 'ȶ', 'Ƚ') : "";
			// An empty channel name triggers a default generator entry.
			if (TextHelper2.Matches<string, string>(ext.GetName(), "", 546, 533))
				ext.SetGenerator("IP*Works! Version 7.0 RSS Component");

			TextBuffer3 sb = new TextBuffer3();

			// A custom prolog is written as is, with a line break added if it lacks one. Without
			// one, a UTF-8 XML declaration is used.
			if (fields.Label != null && EncodeStream.GetStringLength<string>(fields.Label, 11, 60) > 0)
			{
				sb.AppendString(fields.Label);
				if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(fields.Label, SessionBase.NewLine, 280, 'ą'))
					sb.AppendString(SessionBase.NewLine);
			}
			else
				sb.AppendString("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");

			sb.AppendString(PathAndCryptoSupport.JoinPaths<string, string>("<rss ", extrversion, 385, 422));
			// Each channel property is written as an attribute of the rss element.
			for (int i = 0; i < fields.Prime.GetCount(); i++)
			{
				XmlAttribute app = GetChannelProperty(i);

				sb.AppendString(" ");
				if (EncodeStream.GetStringLength<string>(app.GetName(), 625, 582) > 0)
				{
					sb.AppendString(":");
					sb.AppendString(app.GetName());
				}

				sb.AppendString("=\"");
				sb.AppendString(app.GetValue());
				sb.AppendString("\"");
			}

			sb.AppendString(">\r\n");

			ext.WriteOpenTag(sb);
			ext.WriteBody(sb);
			ext.WriteImage(sb);
			ext.WriteTextInput(sb);

			// Modified items are serialized again using ValueFormat as the indent. Unmodified ones
			// reuse the XML stored from parsing.
			for (int i = 0; i < fields.Exponent.GetCount(); i++)
				if (((RssElement)getRSSInfoByIndex(i)).Modified)
				{
					((RssElement)fields.Exponent.GetAt(i)).SetIndent(GetValueFormat());
					((RssElement)fields.Exponent.GetAt(i)).WriteTo(sb);
				}
				else
					sb.AppendString(getRSSInfoByIndex(i).GetRenderedXml());

			ext.WriteCloseTag(sb);

			sb.AppendString("");

			// Stores the result as bytes and clears the flag, so the next GetContent returns it
			// without rebuilding unless something changes.
			fields.Data = EncodingHelper.EncodeDefault(sb.ToText());
			fields.IsValid = false;
		}

		private void ParseContents()
		{
			string text = timeoutWaiter.DecodeBytes(fields.Data);
			int declStart = ConnectionHandlerBase2.FindTextIndex<string, string>(text, "<?xml", 531, 635);
			// Moving past the 10 characters of encoding=" leaves the offset at the start of the
			// encoding name.
			int contentOffset = ConnectionHandlerBase2.FindTextIndex<string, string>(text, "encoding=\"", 863, 823);
			contentOffset = contentOffset > 0 ? contentOffset + 10 : contentOffset;

			// Only an encoding attribute that lies before the first > after <?xml counts, so one
			// later in the document is ignored. The text is then decoded again with that encoding.
			if (declStart >= 0 && contentOffset > 0 && contentOffset < EventSinkBase6.FindIndexOf<string, string>(text, ">", declStart, 394, 'ǲ'))
			{
				string encoding = EncodingHelper.Substring(text, contentOffset, EventSinkBase6.FindIndexOf<string, string>(text, "\"", contentOffset, 584, 'Ȱ'));
				timeoutWaiter.TryParseInt(encoding);
				text = timeoutWaiter.DecodeBytes(fields.Data);
			}

			// Initialize empties the raw bytes, so they are copied first and restored afterwards.
			byte[] content = EncodingHelper.CopyBytes(fields.Data);
			Initialize();
			fields.Data = content;

			if (text != null && EncodeStream.GetStringLength<string>(text, 642, 693) > 0)
			{
				// A leading marker sequence is stripped before parsing.
				if (TextHelper2.Matches<string, string>(text, LeadingMarker, 13, 53))
					text = EncodingHelper.SubstringFrom(text, EncodeStream.GetStringLength<string>(LeadingMarker, 755, 708));

				jiReceiveStream.AppendXPath(text);
				// The version defaults to 3 and is replaced only when the root's version attribute
				// matches an entry of Versions.
				fields.Length = 3;
				jiReceiveStream.ValidateXPath("/");
				// The root's namespace declarations become the channel properties.
				fields.Prime = (ElementList)jiReceiveStream.GetNamespaces();

				string version = jiReceiveStream.GetAttributeValueOrNull("version");
				for (int i = 0; i < Versions.Length; i++)
					if (TextHelper2.Matches<string, string>(Versions[i], version, 1019, 972))
						fields.Length = i;

				interpretXMLParser(null, jiReceiveStream.rootNode);
			}

			// Freshly parsed content counts as unchanged.
			fields.IsValid = false;
		}

		/// <summary>
		/// Walks the children of node, starting from GetOsMajorVersion and following
		/// GetNextSibling. A channel node is read into the shared channel. Image and textInput add
		/// no element of their own, so their children attach to the channel. Each item becomes an
		/// RssItem, and any other element is added to the current parent.
		/// </summary>
		private void interpretXMLParser(RssElement parent, XmlNode node) {
			XmlNode child = node.GetOsMajorVersion();
			while (child != null)
			{
				string name = child.GetPrefix();
				RssElement c = null;
				if (EncodingHelper.EqualsIgnoreCaseText(name, "channel"))
				{
					ext.ReadFrom(jiReceiveStream, child, false);
					interpretXMLParser(ext, child);
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(name, "image"))
				{
					interpretXMLParser(ext, child);
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(name, "textInput"))
				{
					interpretXMLParser(ext, child);
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(name, "item"))
				{
					c = new RssItem(jiReceiveStream, child, false);
					// With MaxItems 2, a third item is parsed but not kept, and its children
					// attach only to that discarded item.
					if (fields.Offset == -1 || fields.Exponent.GetCount() < fields.Offset)
						SessionHandler.CollectState<ArrayList, object>(fields.Exponent, c, 444, 473);
					interpretXMLParser(c, child);
				}
				else
				{
					c = new RssElement(jiReceiveStream, child, true);
					// Unknown elements at the top, where parent is null, are dropped.
					if (parent != null)
						SessionHandler.CollectState<ArrayList, object>(parent, c, 745, 652);
				}
				child = child.GetNextSibling();
			}
		}

		/// <summary>
		/// Each handler below forwards its event to comp under another name and does nothing when
		/// comp is null.
		/// </summary>
		public override void OnError(int propId__, string value__) {
			if (comp != null)
				comp.OnEntrySet(propId__, value__);
		}

		public override void OnMessageReceived(string id__, int index__, string value__, string metaInfo__) {
			if (comp != null)
				comp.OnRecordWritten(id__, index__, value__);
		}

		public override void OnClosed(int code__, string text__) {
			if (comp != null)
				comp.OnEntryChanged(code__, text__);
		}

		public override void OnTransferStart(int code__) {
			if (comp != null)
				comp.OnCodeReported(code__);
		}

		public override void OnDataBlock(int direction__, long data__, byte[] text__) {
			// Adds the percent done, taken from the Chunks entry for that direction.
			if (comp != null)
				comp.OnProgressReported(direction__, data__, Chunks[direction__].GetPercent(data__), text__);
		}

		public override void OnFinished(int index__) {
			if (comp != null)
				comp.OnIndexSelected(index__);
		}

		public override void OnResult(int code__, string text__) {
			if (comp != null)
				comp.OnSlotUpdated(code__, text__);
		}

		public override void OnHeader(string name__, string value__) {
			if (comp != null)
				comp.OnPairUpdated(name__, value__);
		}

		public override void OnRedirect(string name__, bool[] flags__) {
			if (comp != null)
				comp.OnFlagsUpdated(name__, flags__);
		}

		public override void OnSetCookie(string a__, string b__, string c__, string d__, string e__, bool f__) {
			if (comp != null)
				comp.OnProfileSaved(a__, b__, c__, d__, e__, f__);
		}

		public override void OnStatus(string name__, int index__, string value__) {
			if (comp != null)
				comp.OnStatusPosted(name__, index__, value__);
		}

		public void OnPair(string name__, string value__) {
			if (comp != null)
				comp.OnPairChanged(name__, value__);
		}

		public void OnRecord(int index__, string a__, string b__, string c__, string d__, string e__, string f__, string g__, string h__, string i__) {
			if (comp != null)
				comp.OnBatchCompleted(index__, a__, b__, c__, d__, e__, f__, g__, h__, i__);
		}

		/// <summary>
		/// These parser events are ignored.
		/// </summary>
		public void OnBinary(byte[] data) {}
		public void OnComment(string text) {}
		public void OnDeclaration(string a, string b, string c, bool d) {}
		public void OnCdata(string text) {}
		public void OnList(string name, string[] values) {}
		public void OnWarning(string text) {}
		public void OnError(string text) {}

		public void AddProcessingInstruction(string instruction) {
			// Appends each processing instruction as <?...?> plus a line break to the prolog.
			// ParseContents calls Initialize before parsing, so instructions from a parsed
			// document build up a fresh prolog.
			fields.Label = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(fields.Label, "<?", instruction, "?>\r\n", 'ϣ', 967);
		}

		public void OnEntity(string name, string value) {}
		public void OnDocType(string a, string b, string c, bool d) {}
		public void OnNotation(string name, string value) {}

		// The events of the XmlParser this feed listens to.
		void IXmlEventSink.uf(byte[] text) { OnBinary(text); }
		void IXmlEventSink.uV(string text) { OnComment(text); }
		void IXmlEventSink.Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnDeclaration(namespaceUri, localName, qualifiedName, isEmpty); }
		void IXmlEventSink.uZ(string prefix) { OnCdata(prefix); }
		/// <summary>
		/// Parser results reach the container through OnResult.
		/// </summary>
		void IXmlEventSink.O(int code, string description) { OnResult(code, description); }
		void IXmlEventSink.M(string entity, string[] value) { OnList(entity, value); }
		void IXmlEventSink.Qi(string text) { OnWarning(text); }
		void IXmlEventSink.Qu(string text) { OnError(text); }
		/// <summary>
		/// Processing instructions from the parser go into the prolog.
		/// </summary>
		void IXmlEventSink.QQ(string text) { AddProcessingInstruction(text); }
		void IXmlEventSink.e(string sectionId, string text) { OnEntity(sectionId, text); }
		void IXmlEventSink.B(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnDocType(namespaceUri, localName, qualifiedName, isEmpty); }
		void IXmlEventSink.g(string prefix, string uri) { OnNotation(prefix, uri); }
	}
}
