/*
 * Runs path queries over an XML document held by a QuadeRix.ClientWrapper and turns what they
 * match into PropertyTable records and ObjectList2 lists. All reads go through a cursor: SetPath
 * moves the wrapper to a path, and the Get* accessors then report names, text, attributes and
 * children at that spot, so methods set the path right before reading and leave it wherever their
 * last read was. ExpandPath rewrites a query, one step at a time, into concrete indexed paths, and
 * SelectNodes lists indexed children. QueryRecords, GetNodeDetails, GetRecordsByPath and
 * SelectRecords build their records from those paths, while inputs from the optional RSBContext
 * ("attr#", "rawxml#", "attrname", "map:*") choose which attributes are read and how keys are
 * renamed.
 */
using System;
using MelmeTro;

namespace XmlOpsu
{
public class RssXmlQuery
{
	/// <summary>
	/// Optional; when it is null no attribute filters are loaded, ResolveAttributeName returns
	/// names unchanged, ReadValue skips renaming, and QueryRecords reads no "rawxml#" inputs.
	/// </summary>
	protected internal RSBContext context;
	/// <summary>
	/// The wrapper holding the loaded document and the current path; it is declared as object and
	/// cast to QuadeRix.ClientWrapper at each use.
	/// </summary>
	protected internal object cache;
	/// <summary>
	/// Attribute paths read for each record, taken from "attr#" inputs or replaced by
	/// QueryWithAttributes; while it is null or empty, QueryRecords walks child elements instead
	/// and output-all mode can apply.
	/// </summary>
	private string[] attributes = null;
	/// <summary>
	/// Set only by a "defaultoutputall" entry in ApplyConfigEntry, and it takes effect only through
	/// IsOutputAllRaw.
	/// </summary>
	private bool defaultOutputAll = false;
	/// <summary>
	/// Base of the namespace URIs registered for child names that have no URI; ExpandStep later
	/// recognizes these URIs when it decides whether to shorten a prefix before comparing it.
	/// </summary>
	private string namespaceBase = "http://www.w3.org/XML/rssbus/namespace/";
	protected internal RssXmlQuery()
	{
	}

	public static string PathSeparator = "/";
	/// <summary>
	/// The given document text becomes the wrapper's item name, with content caching on and its
	/// items cleared, and the cursor starts at "//" so later SetPath calls move within this
	/// document.
	/// </summary>
	public RssXmlQuery(RSBContext context, string document)
	{
		this.context = context;
		this.cache = new QuadeRix.ClientWrapper();
		((QuadeRix.ClientWrapper)this.cache).SetSecure(true);
		((QuadeRix.ClientWrapper)this.cache).ResolveItem("CacheContent=true");
		((QuadeRix.ClientWrapper)this.cache).SetItemName(document);
		((QuadeRix.ClientWrapper)this.cache).ClearItems();
		this.SetPath("//");
		if (this.context != null) {
			// Each "attr#" input becomes an attribute path that QueryRecords reads per record;
			// with no context the list stays null.
			this.attributes = this.context.GetInputItem().ListAttrs("attr#");
		}
	}

	private ObjectList2 ExpandStep(ObjectList2 paths, string step)
	{
		// Empty steps, which come from a leading slash or from "//", leave the list unchanged;
		// this is why ExpandPath can start from "/" and pass over the blank first step of
		// "/rss/channel".
		if (HmacSha1.StringsEqual(step, "", 737, 683)) {
			return paths;
		}
		// Set when any child under any of the paths has a prefix equal to name; while it is set,
		// the prefix-shortening fallback in the matching pass is turned off.
		bool prefixMatched = false;
		string name = step.Split('[')[0];
		int index = 0;
		// This first pass registers a generated namespace for every child that has a local name
		// but no URI, and notes whether any child prefix equals the step's name exactly, before the
		// matching pass below reads it.
		while (index < paths.GetSize()) {
			string path = (string)paths.GetItem(index);
			this.SetPath(path);
			int childCount = this.GetAttributeCount();
			int child = 0;
			while (child < childCount) {
				string localName = this.GetLocalNameAt(child);
				string uri = this.GetUriAt(child);
				string prefix = this.GetPrefixAt(child);
				if (!ConnectorHelpers.IsBlank(localName) && ConnectorHelpers.IsBlank(uri)) {
					this.ApplyConfigEntry(WideEncryptor.ConcatStrings(new string[]{"CustomNamespace=", localName, ":", this.namespaceBase, localName}, 146, 176));
				}
				if (HmacSha1.StringsEqual(prefix, name, 239, 165)) {
					prefixMatched = true;
				}
				child++;
			}
			index++;
		}
		ObjectList2 result = new ObjectList2();
		// A step that already carries a numeric index, or another predicate ("book[last()]"), is
		// appended to each path as given, without checking that such a child exists; the parser
		// (017's XmlNode.SelectNodeCore) selects the node it names.
		if (this.IsIndexedPath(step) || step.EndsWith("]") && step.IndexOf("[@") < 0) {
			index = 0;
			while (index < paths.GetSize()) {
				string path = (string)paths.GetItem(index);
				SetOfAttributeValues.AddItem(result, NoMoreElementsException.ConcatStrings(path, StringMatchHelper.MatchSuffixOrContains(path, "/", 998, 915) ? "" : "/", step, 778, 818), 853, 815);
				index++;
			}
		}
		else {
			index = 0;
			while (index < paths.GetSize()) {
				string path = (string)paths.GetItem(index);
				// Under the root the step is not checked against the document: it is appended with
				// a trailing slash, giving "/rss/" for "rss", and the method returns at once with
				// that single path.
				if (HmacSha1.StringsEqual(path, "/", 929, 1003)) {
					path = NoMoreElementsException.ConcatStrings(path, step, "/", 547, 539);
					SetOfAttributeValues.AddItem(result, path, 699, 705);
					return result;
				}
				this.SetPath(path);
				int childCount = this.GetAttributeCount();
				int position = 0;
				int child = 0;
				while (child < childCount) {
					string prefix = this.GetPrefixAt(child);
					string localName = this.GetLocalNameAt(child);
					string uri = this.GetUriAt(child);
					// Only when no prefix matched exactly, and the child's URI is the one
					// generated from namespaceBase for its local name, is the prefix shortened to
					// the text after the position StringFinder.x reports for ":" before it is
					// compared.
					if (!(prefixMatched || ConnectorHelpers.IsBlank(localName) || !HmacSha1.StringsEqual(uri, MessageFormatter.w(this.namespaceBase, localName, 268, 293), 580, 526))) {
						prefix = StringSplitter.SubstringFrom(prefix, StringFinder.x(prefix, ":", 600, 545) + 1);
					}
					if (HmacSha1.StringsEqual(prefix, name, 352, 298)) {
						position++;
						// Positions are 1-based and count only the children that match this step
						// under this parent, so the third "item" child of a path becomes
						// ".../item[3]"; with an attribute predicate ("book[@lang='en']") only the
						// children the parser selects for it are kept.
						string entry = path + (StringMatchHelper.MatchSuffixOrContains(path, "/", 954, 975) ? "" : "/") + name + "[" + position + "]";
						if (name == step || ((QuadeRix.ClientWrapper)this.cache).SelectsItem(entry, step)) {
							result.Add(entry);
						}
					}
					child++;
				}
				index++;
			}
		}
		return result;
	}

	/// <summary>
	/// Starts from the single path "/" and feeds the result of each slash-separated step into the
	/// next, so "/rss/channel" becomes "/rss/" and then one indexed channel path per matching
	/// child. Once a step matches nothing, the list stays empty through the remaining steps and the
	/// result is empty.
	/// </summary>
	private ObjectList2 ExpandPath(string path)
	{
		string[] steps = StringSplitter.SplitByText(path, "/");
		ObjectList2 paths = new ObjectList2();
		SetOfAttributeValues.AddItem(paths, "/", 244, 142);
		int index = 0;
		while (index < steps.Length) {
			paths = this.ExpandStep(paths, steps[index]);
			index++;
		}
		return paths;
	}

	/// <summary>
	/// Lists the indexed child paths of every path that xpath expands to. A blank name keeps all
	/// children, and any other name keeps those whose prefix equals it by
	/// StringSplitter.TextEquals. Indexes count per prefix and restart for each parent, so children
	/// a, b, a give "a[1]", "b[1]", "a[2]".
	/// </summary>
	public ObjectList2 SelectNodes(string xpath, string name)
	{
		PropertyTable counts = new PropertyTable();
		ObjectList2 result = new ObjectList2();
		string path = xpath;
		// "/" returns only the root path from GetRootPath and ignores name.
		if (HmacSha1.StringsEqual(xpath, "/", 742, 684)) {
			this.SetPath(xpath);
			SetOfAttributeValues.AddItem(result, this.GetRootPath(), 550, 604);
			return result;
		}
		else {
			// A null xpath is treated as empty text before expansion.
			if (path == null) {
				path = "";
			}
			ObjectList2 parents = this.ExpandPath(path);
			int index = 0;
			while (index < parents.GetSize()) {
				SecurityHelperBase.ClearTable(counts, 845, 779);
				path = (string)parents.GetItem(index);
				this.SetPath(path);
				// An indexed name such as "item[2]" is appended to the parent after a slash,
				// without checking that such a child exists.
				if (this.IsIndexedPath(name)) {
					SetOfAttributeValues.AddItem(result, NoMoreElementsException.ConcatStrings(path, "/", name, 582, 638), 872, 786);
				}
				else {
					bool endsWithSlash = StringMatchHelper.MatchSuffixOrContains(path, "/", 254, 139);
					int childCount = this.GetAttributeCount();
					int child = 0;
					while (child < childCount) {
						string localName = this.GetLocalNameAt(child);
						string uri = this.GetUriAt(child);
						// Each child with a local name but no URI gets a CustomNamespace entry
						// under namespaceBase, sent to the wrapper through ApplyConfigEntry, as in
						// ExpandStep's first pass.
						if (!ConnectorHelpers.IsBlank(localName) && ConnectorHelpers.IsBlank(uri)) {
							this.ApplyConfigEntry(WideEncryptor.ConcatStrings(new string[]{"CustomNamespace=", localName, ":", this.namespaceBase, localName}, 149, 183));
						}
						string prefix = this.GetPrefixAt(child);
						if (ConnectorHelpers.IsBlank(name) || StringSplitter.TextEquals(name, prefix)) {
							int count;
							// The counts table holds each prefix's count as the object that
							// ReflectionMethodLocator.w returns and reads it back through
							// Asn1Envelope.ParseInt; the first match of a prefix stores 1.
							if (CertificateSet.ContainsEntry(counts, prefix, 530, 571)) {
								count = Asn1Envelope.ParseInt((string)counts.GetValue((object)prefix), 572, 546);
								count++;
								counts.SetValue((object)prefix, (object)ReflectionMethodLocator.w("", (object)count, 73, 101));
							}
							else {
								counts.SetValue((object)prefix, (object)ReflectionMethodLocator.w("", (object)1, 103, 75));
							}
							count = Asn1Envelope.ParseInt((string)counts.GetValue((object)prefix), 248, 230);
							string entry = path;
							if (!endsWithSlash) {
								entry = MessageFormatter.w(entry, "/", 849, 888);
							}
							result.Add(entry + prefix + "[" + count + "]");
						}
						child++;
					}
				}
				index++;
			}
			return result;
		}
	}

	public bool IsIndexedPath(string path)
	{
		bool indexed = false;
		string lastStep = path;
		if (StreamWrapper.StartsWithText(path, "/", 2, 87) && CryptoProvider.GetStringLength(path, 606, 573) > 1)
		{
			lastStep = StringSplitter.SubstringFrom(path, StringFinder.x(path, "/", 700, 710) + 1);
		}
		int open = StringFinder.x(lastStep, "[", 248, 129);
		if (open > -1 && StringMatchHelper.MatchSuffixOrContains(lastStep, "]", 180, 193) && CryptoProvider.GetStringLength(lastStep, 150, 245) > 2)
		{
			string number = StringSplitter.Substring(lastStep, open + 1, CryptoProvider.GetStringLength(lastStep, 589, 558) - 1);
			bool valid = true;
			try
			{
				Asn1Envelope.ParseInt(number, 583, 601);
			}
			catch (FormatException)
			{
				valid = false;
			}
			if (valid)
			{
				indexed = true;
			}
		}
		return indexed;
	}

	/// <summary>
	/// Returns the text before the last slash, or "/" when that slash is the first character;
	/// a path without a slash comes back unchanged.
	/// </summary>
	private string GetParentPath(string path)
	{
		string parent = path;
		int position = nsoftware.BribeNexSSL.BribeNexSSLException.l(path, '/', 136, 160);
		if (position > -1) {
			parent = StringSplitter.Substring(path, 0, position > 0 ? position : 1);
		}
		return parent;
	}

	/// <summary>
	/// A non-null filters array replaces the stored attribute list for this call and all later
	/// ones, which also turns output-all mode off while the list is non-empty; null keeps the
	/// current list. QueryRecords then does the work.
	/// </summary>
	public ObjectList2 QueryWithAttributes(string xpath, string[] filters)
	{
		if (filters != null) {
			this.attributes = filters;
		}
		else {
			filters = new string[0];
		}
		return this.QueryRecords(xpath);
	}

	/// <summary>
	/// Builds one record per path that xpath expands to, filling it in stages: listed attributes,
	/// all attributes in output-all mode, each "rawxml#" input read as XML, and the text of child
	/// elements when no attribute list is set. Records that end up empty are dropped, and each kept
	/// record gets its path under "rss:title". Any exception stops the loop, and the records
	/// gathered up to then are returned.
	/// </summary>
	public ObjectList2 QueryRecords(string xpath)
	{
		ObjectList2 result = new ObjectList2();
		try
		{
			ObjectList2 paths = this.ExpandPath(xpath);
			int index = 0;
			while (index < paths.GetSize())
			{
				string path = (string)paths.GetItem(index);
				PropertyTable record = new PropertyTable();
				if (this.attributes != null)
				{
					int attribute = 0;
					while (attribute < this.attributes.Length)
					{
						this.SetPath(path);
						// Each listed attribute is read with its position as index, so the
						// "attrname" input at that same position can rename its key in ReadValue.
						this.ReadValue(path, this.attributes[attribute], false, attribute, record);
						attribute++;
					}
				}
				if (this.IsOutputAllRaw())
				{
					this.SetPath((string)paths.GetItem(index));
					// "@" alone contains no slash, so ReadValue takes its attribute branch with an
					// empty name; with output-all on, every attribute of the node is added.
					this.ReadValue(path, "@", false, 0, record);
				}
				string[] rawInputs = this.context != null ? this.context.GetInputItem().ListAttrs("rawxml#") : new string[0];
				for (int raw = 0; raw < rawInputs.Length; raw++)
				{
					// The value of each "rawxml#" input is itself the path to read, with asXml
					// set, so attributes come back as name="value" text and elements as outer XML.
					this.ReadValue((string)paths.GetItem(index), this.context.GetInput(rawInputs[raw]), true, raw, record);
				}
				if (this.attributes == null || this.attributes.Length == 0)
				{
					this.SetPath((string)paths.GetItem(index));
					ObjectList2 children = this.SelectNodes((string)paths.GetItem(index), "");
					if (children.GetSize() > 0)
					{
						int child = 0;
						while (child < children.GetSize())
						{
							this.SetPath((string)children.GetItem(child));
							// A child that has children of its own is flattened by
							// CollectChildValues, with its name as the key prefix; a leaf child
							// adds its text in the else branch.
							if (this.GetAttributeCount() > 0)
							{
								this.CollectChildValues(this.SelectNodes((string)children.GetItem(child), ""), this.GetCurrentName(), this.attributes, record);
							}
							else
							{
								if (this.IsOutputAllRaw())
								{
									this.ReadValue((string)children.GetItem(child), NoMoreElementsException.ConcatStrings("@", this.GetCurrentName(), "_", 664, 672), false, 0, record);
								}
								string key = this.ResolveAttributeName(this.context, this.GetCurrentName());
								string text = this.GetCurrentText();
								if (text != null)
								{
									// Repeated keys accumulate: the first text is stored as a
									// string, a second turns the entry into an ObjectList2 holding
									// both, and later ones are appended, so two "category" leaves
									// "a" and "b" give the list ["a", "b"].
									if (record.GetValue((object)key) != null)
									{
										if (record.GetValue((object)key) is string)
										{
											ObjectList2 values = new ObjectList2();
											SetOfAttributeValues.AddItem(values, record.GetValue((object)key), 867, 793);
											SetOfAttributeValues.AddItem(values, text, 594, 552);
											record.SetValue((object)key, (object)values);
										}
										else if (record.GetValue((object)key) is ObjectList2)
										{
											SetOfAttributeValues.AddItem((ObjectList2)record.GetValue((object)key), text, 735, 677);
										}
									}
									else
									{
										record.SetValue((object)key, (object)text);
									}
								}
							}
							child++;
						}
					}
					else
					{
						// A node with no children stores its own non-blank text under its own
						// name.
						if (!ConnectorHelpers.IsBlank(this.GetCurrentText()))
						{
							record.SetValue((object)this.GetCurrentName(), (object)this.GetCurrentText());
						}
					}
				}
				if (record.CountEntries() > 0)
				{
					record.SetValue((object)"rss:title", (object)(string)paths.GetItem(index));
					SetOfAttributeValues.AddItem(result, record, 636, 518);
				}
				index++;
			}
		}
		catch (Exception)
		{
		}
		return result;
	}

	/// <summary>
	/// Maps each attribute name at path to its value, reading GetNodeCount, GetNameAt and
	/// GetAttributeValueAt after moving the cursor there.
	/// </summary>
	public PropertyTable GetNodeMap(string path)
	{
		PropertyTable map = new PropertyTable();
		this.SetPath(path);
		int count = this.GetNodeCount();
		int index = 0;
		while (index < count) {
			map.SetValue((object)this.GetNameAt(index), (object)this.GetAttributeValueAt(index));
			index++;
		}
		return map;
	}

	/// <summary>
	/// For each path that xpath expands to, groups the inner XML of its children by child name.
	/// Each key holds an ObjectList2 even for a single child, and a path with no children adds no
	/// record.
	/// </summary>
	public ObjectList2 GetRecordsByPath(string xpath)
	{
		ObjectList2 result = new ObjectList2();
		ObjectList2 paths = this.ExpandPath(xpath);
		int index = 0;
		while (index < paths.GetSize())
		{
			PropertyTable record = new PropertyTable();
			ObjectList2 children = this.SelectNodes((string)paths.GetItem(index), "");
			int child = 0;
			while (child < children.GetSize())
			{
				this.SetPath((string)children.GetItem(child));
				if (record.GetValue((object)this.GetCurrentName()) == null)
				{
					record.SetValue((object)this.GetCurrentName(), (object)new ObjectList2());
				}
				SetOfAttributeValues.AddItem((ObjectList2)record.GetValue((object)this.GetCurrentName()), this.GetInnerXml((string)children.GetItem(child)), 760, 642);
				child++;
			}
			if (record.CountEntries() > 0)
			{
				SetOfAttributeValues.AddItem(result, record, 587, 561);
			}
			index++;
		}
		return result;
	}

	/// <summary>
	/// Flattens nested elements into record. Each level passes its own name, combined with the
	/// incoming prefix through MessageFormatter.w, down as the next prefix, and each leaf stores
	/// its text under its combined name after ResolveAttributeName. Duplicate keys become lists in
	/// the same way as in QueryRecords.
	/// </summary>
	private void CollectChildValues(ObjectList2 paths, string parentName, string[] filters, PropertyTable record)
	{
		string prefix = "";
		if (!ConnectorHelpers.IsBlank(parentName)) {
			prefix = MessageFormatter.w(parentName, "_", 624, 601);
		}
		int index = 0;
		while (index < paths.GetSize()) {
			this.SetPath((string)paths.GetItem(index));
			// In output-all mode every attribute of each node is added as well, since the "@" path
			// sends ReadValue into its attribute branch.
			if (this.IsOutputAllRaw()) {
				this.ReadValue((string)paths.GetItem(index), SocketConnection.ConcatFour("@", prefix, this.GetCurrentName(), "_", 1, 12), false, 0, record);
			}
			if (this.GetAttributeCount() > 0) {
				this.CollectChildValues(this.SelectNodes((string)paths.GetItem(index), ""), MessageFormatter.w(prefix, this.GetCurrentName(), 974, 999), filters, record);
			}
			else {
				string key = this.ResolveAttributeName(this.context, MessageFormatter.w(prefix, this.GetCurrentName(), 977, 1016));
				string text = this.GetCurrentText();
				if (text != null) {
					if (CertificateSet.ContainsEntry(record, key, 503, 478)) {
						if (record.GetValue((object)key) is string) {
							ObjectList2 values = new ObjectList2();
							SetOfAttributeValues.AddItem(values, record.GetValue((object)key), 396, 502);
							SetOfAttributeValues.AddItem(values, text, 535, 621);
							record.SetValue((object)key, (object)values);
						}
						else {
							ObjectList2 values = (ObjectList2)record.GetValue((object)key);
							SetOfAttributeValues.AddItem(values, text, 358, 284);
						}
					}
					else {
						record.SetValue((object)key, (object)text);
					}
				}
			}
			index++;
		}
	}

	private bool ReadValue(string parent, string xpath, bool asXml, int index, PropertyTable record)
	{
		ObjectList2 targets = null;
		string relative = xpath;
		string value = null;
		bool found = false;
		string ns = "";
		string name = "";
		// A path without "@" gets a leading slash, which sends every plain element path to the
		// second branch.
		if (StringFinder.x(xpath, "@", 444, 453) == -1) {
			xpath = StreamWrapper.StartsWithText(xpath, "/", 587, 542) ? xpath : MessageFormatter.w("/", xpath, 640, 681);
		}
		this.SetPath(parent);
		if (StringFinder.x(xpath, "/", 136, 241) == -1) {
			int at = StringFinder.x(xpath, "@", 425, 464);
			xpath = StringSplitter.SubstringFrom(xpath, at + 1);
			string[] parts = ConnectorHelpers.SplitValues(xpath, ":");
			if (parts.Length <= 1) {
				ns = "";
				name = parts[0];
			}
			else {
				ns = parts[0];
				name = parts[1];
			}
			// In output-all mode the namespace and name check is bypassed: every attribute
			// matches, and the loop does not stop at the first one.
			if (this.IsOutputAllRaw()) {
				ns = name;
			}
			int attribute = 0;
			while (attribute < this.GetNodeCount()) {
				string attributeName = this.GetNameAt(attribute);
				if ((HmacSha1.StringsEqual(this.GetNamespaceAt(attribute), ns, 704, 650) && HmacSha1.StringsEqual(this.GetNameAt(attribute), name, 605, 535)) || this.IsOutputAllRaw()) {
					value = this.GetAttributeValueAt(attribute);
					name = attributeName;
					found = true;
					if (!asXml && this.context != null) {
						name = this.ResolveAttributeName(this.context, name);
						// A non-blank "attrname" input at index overrides the name that
						// ResolveAttributeName produced.
						if (!ConnectorHelpers.IsBlank(this.context.GetInput("attrname", index))) {
							name = this.context.GetInput("attrname", index);
						}
					}
					if (this.IsOutputAllRaw()) {
						name = MessageFormatter.w(ns, name, 80, 121);
					}
					// For raw XML the key is normalized by ConnectorHelpers.ToNormalizedIdentifier
					// and the value becomes name="value", so id with value 7 gives id="7".
					if (asXml) {
						name = ConnectorHelpers.ToNormalizedIdentifier(name);
						value = SocketConnection.ConcatFour(name, "=\"", value, "\"", 544, 557);
					}
					if (record.GetValue((object)name) != null) {
						if (record.GetValue((object)name) is string) {
							ObjectList2 values = new ObjectList2();
							SetOfAttributeValues.AddItem(values, record.GetValue((object)name), 93, 39);
							SetOfAttributeValues.AddItem(values, value, 645, 767);
							record.SetValue((object)name, (object)values);
						}
						else if (record.GetValue((object)name) is ObjectList2) {
							SetOfAttributeValues.AddItem((ObjectList2)record.GetValue((object)name), value, 904, 1010);
						}
					}
					else {
						record.SetValue((object)name, (object)value);
					}
					if (!this.IsOutputAllRaw()) {
						break;
					}
				}
				attribute++;
			}
		}
		else {
			// The last step decides what is read: one containing "@" names an attribute, split
			// into namespace and name at a colon, and anything else reads the element's text.
			string lastStep = StringSplitter.SubstringFrom(xpath, StringFinder.x(xpath, "/", 352, 282) + 1);
			bool isAttribute = true;
			int at = StringFinder.x(lastStep, "@", 172, 213);
			if (at > -1) {
				name = StringSplitter.SubstringFrom(lastStep, at + 1);
				relative = StringSplitter.Substring(relative, 0, StringFinder.x(relative, "/", 803, 857));
				string[] parts = ConnectorHelpers.SplitValues(name, ":");
				if (parts.Length <= 1) {
					ns = "";
					name = parts[0];
				}
				else {
					ns = parts[0];
					name = parts[1];
				}
			}
			else {
				isAttribute = false;
			}
			// When parent ends in a slash, that trailing slash is removed before the
			// relative path is appended.
			if (StringMatchHelper.MatchSuffixOrContains(parent, "/", 159, 234)) {
				parent = StringSplitter.Substring(parent, 0, CryptoProvider.GetStringLength(parent, 81, 50) - 1);
			}
			if (StreamWrapper.StartsWithText(relative, "/", 906, 991)) {
				relative = StringSplitter.SubstringFrom(relative, 1);
			}
			// For example, parent "/rss/channel[1]/" with relative "item" becomes
			// "/rss/channel[1]/item", which ExpandPath expands again from the root into one path
			// per matching item.
			string fullPath = NoMoreElementsException.ConcatStrings(parent, "/", relative, 255, 199);
			targets = this.ExpandPath(fullPath);
			bool renamed = false;
			string newName = "";
			// The rename is worked out once, before the loop: a name that ResolveAttributeName
			// changes, or a non-blank "attrname" input at index, replaces the default key for
			// every target.
			if (!asXml && this.context != null) {
				string resolved = this.ResolveAttributeName(this.context, name);
				if (!HmacSha1.StringsEqual(resolved, name, 736, 682)) {
					newName = resolved;
					renamed = true;
				}
				string configured = this.context.GetInput("attrname", index);
				if (!ConnectorHelpers.IsBlank(configured)) {
					newName = configured;
					renamed = true;
				}
			}
			for (int target = 0; target < targets.GetSize(); target++) {
				this.SetPath((string)targets.GetItem(target));
				if (isAttribute) {
					for (int attribute = 0; attribute < this.GetNodeCount(); attribute++) {
						if (HmacSha1.StringsEqual(this.GetNamespaceAt(attribute), ns, 613, 559) && HmacSha1.StringsEqual(this.GetNameAt(attribute), name, 306, 376)) {
							value = this.GetAttributeValueAt(attribute);
							found = true;
							if (asXml) {
								name = ConnectorHelpers.ToNormalizedIdentifier(name);
								value = SocketConnection.ConcatFour(name, "=\"", value, "\"", 959, 946);
							}
							break;
						}
					}
				}
				else {
					value = this.GetCurrentText();
					if (asXml) {
						value = this.GetOuterXml();
					}
				}
				// Without a rename, the key is the normalized xpath with one leading "@" or "/"
				// removed, so a normalized "/title" is keyed from "title".
				string key = ConnectorHelpers.ToNormalizedIdentifier(this.TrimLeadingMarker(xpath));
				if (renamed) {
					key = newName;
				}
				if (record.GetValue((object)key) != null) {
					if (record.GetValue((object)key) is string) {
						ObjectList2 values = new ObjectList2();
						values.Add(record.GetValue((object)key));
						values.Add((object)value);
						record.SetValue((object)key, (object)values);
					}
					else if (record.GetValue((object)key) is ObjectList2) {
						((ObjectList2)record.GetValue((object)key)).Add((object)value);
					}
				}
				else {
					record.SetValue((object)key, (object)value);
				}
			}
		}
		return found;
	}

	/// <summary>
	/// Takes one "key=value" entry; anything that does not split into exactly two parts throws
	/// ArgumentException. "defaultoutputall", compared after WideKeyCipher.NormalizeName, is
	/// handled here, and every other entry, including the CustomNamespace entries built by
	/// ExpandStep and SelectNodes, goes to the wrapper's ResolveItem.
	/// </summary>
	public void ApplyConfigEntry(string entry)
	{
		string[] pair = ConnectorHelpers.SplitValues(entry, "=");
		if (pair.Length != 2)
		{
			throw new System.ArgumentException("The config must be a key-value pair.");
		}
		if (HmacSha1.StringsEqual(WideKeyCipher.NormalizeName(pair[0], 392, 483), "defaultoutputall", 959, 1013))
		{
			try
			{
				// The flag takes whatever StreamAdapter2.HasFileExtension returns for the value;
				// if that call throws RSBException, the flag is cleared instead.
				this.defaultOutputAll = StreamAdapter2.HasFileExtension(pair[1], 473, 509);
				return;
			}
			catch (MelmeTro.RSBException)
			{
				this.defaultOutputAll = false;
				return;
			}
		}
		((QuadeRix.ClientWrapper)this.cache).ResolveItem(entry);
	}

	/// <summary>
	/// Output-all applies only when it has been configured and no attribute list is set, so any
	/// "attr#" input or a non-empty QueryWithAttributes filter turns it off.
	/// </summary>
	public bool IsOutputAllRaw()
	{
		bool raw = this.defaultOutputAll && (this.attributes == null || this.attributes.Length == 0);
		return raw;
	}

	private string TrimLeadingMarker(string path)
	{
		string trimmed = ((StreamWrapper.StartsWithText(path, "@", 247, 162) || StreamWrapper.StartsWithText(path, "/", 899, 982)) ? StringSplitter.SubstringFrom(path, 1) : path);
		return trimmed;
	}

	/// <summary>
	/// Returns name unchanged when the stored context is null, although the map entries themselves
	/// are read from input. Otherwise the default result is built from the last colon-separated
	/// piece of each underscore-separated part. A "map:" input whose key, minus its first four
	/// characters, equals name after WideKeyCipher.NormalizeName replaces that result with the
	/// input's value. The lookup compares against the original name, not the stripped one, and the
	/// first match in cursor order wins.
	/// </summary>
	public string ResolveAttributeName(RSBContext input, string name)
	{
		if (this.context == null)
		{
			return name;
		}
		string resolved = "";
		string[] parts = ConnectorHelpers.SplitValues(name, "_");
		int index = 0;
		while (index < parts.Length) {
			string[] pieces = ConnectorHelpers.SplitValues(parts[index], ":");
			if (index > 0) {
				resolved = MessageFormatter.w(resolved, "_", 49, 24);
			}
			resolved = MessageFormatter.w(resolved, pieces[pieces.Length - 1], 102, 79);
			index++;
		}
		string[] filters = new string[]{"map:*"};
		PropertyTable map = RssXmlQuery.CollectMapEntries(input, filters);
		ItemCursor cursor = map.GetKeyCursor();
		while (cursor.HasMoreItems()) {
			string key = (string)cursor.NextItem();
			if (name != null && key != null && HmacSha1.StringsEqual(WideKeyCipher.NormalizeName(name, 251, 144), WideKeyCipher.NormalizeName(StringSplitter.SubstringFrom(key, 4), 165, 206), 914, 984)) {
				resolved = (string)map.GetValue((object)key);
				break;
			}
		}
		return resolved;
	}

	/// <summary>
	/// Gathers every input whose name matches one of the filters, keyed by the full input name, so
	/// "map:*" yields keys that still begin with "map:"; a name listed by two filters is set twice
	/// with the same value.
	/// </summary>
	public static PropertyTable CollectMapEntries(RSBContext input, string[] filters)
	{
		PropertyTable entries = new PropertyTable();
		for (int filter = 0; filter < filters.Length; filter++) {
			string[] names = input.GetInputItem().ListAttrs(filters[filter]);
			for (int index = 0; index < names.Length; index++) {
				string name = names[index];
				string value = input.GetInput(name);
				entries.SetValue((object)name, (object)value);
			}
		}
		return entries;
	}

	public ObjectList2 GetNodeDetails(string xpath)
	{
		ObjectList2 result = new ObjectList2();
		PropertyTable record;
		if (HmacSha1.StringsEqual(xpath, "/", 973, 903))
		{
			this.SetPath("/");
			record = new PropertyTable();
			string inner = this.GetInnerXml("/");
			record.SetValue((object)"innerxml", (object)inner);
			record.SetValue((object)"name", (object)"");
			record.SetValue((object)"nodetype", (object)"Root");
			record.SetValue((object)"outerxml", (object)this.GetOuterXml());
			string value = this.GetValue("/");
			record.SetValue((object)"value", (object)value);
			record.SetValue((object)"rss:description", (object)MessageFormatter.w("Root:  = ", value, 446, 407));
			record.SetValue((object)"rss:title", (object)"Root:");
			SetOfAttributeValues.AddItem(result, record, 42, 80);
		}
		else
		{
			string path = xpath;
			string targetName = null;
			bool isAttribute = false;
			// an attribute is the last step ("/a/@id"), not an "@" inside a predicate
			int at = StringFinder.x(xpath, "/", 258, 376) + 1;
			if (at < xpath.Length && xpath[at] == '@')
			{
				path = StringSplitter.Substring(xpath, 0, at);
				targetName = StringSplitter.Substring(xpath, at + 1, CryptoProvider.GetStringLength(xpath, 746, 649));
				isAttribute = true;
			}
			// A trailing slash is removed unless the path is just "/".
			if (StringMatchHelper.MatchSuffixOrContains(path, "/", 56, 77) && CryptoProvider.GetStringLength(path, 120, 27) > 1)
			{
				path = StringSplitter.Substring(path, 0, CryptoProvider.GetStringLength(path, 773, 870) - 1);
			}
			int wanted = -1;
			int open = StringFinder.x(path, "[", 973, 951);
			string indexedName = "";
			// A final "[n]" is split into the wanted position n and the step name before it; a
			// predicate that is not a number sets indexedName to null, which switches the lookup
			// to ExpandPath.
			if (open > -1 && StringMatchHelper.MatchSuffixOrContains(path, "]", 854, 803))
			{
				int close = StringFinder.x(path, "]", 284, 358);
				if (close > open)
				{
					string number = StringSplitter.Substring(path, open + 1, close);
					indexedName = StringSplitter.Substring(path, StringFinder.x(path, "/", 452, 446) + 1, open);
					try
					{
						wanted = Asn1Envelope.ParseInt(number, 221, 195);
					}
					catch (System.FormatException)
					{
						indexedName = null;
					}
				}
			}
			this.SetPath(path);
			// Without an attribute target, the node's own name is the name searched for among the
			// parent's children.
			if (targetName == null)
			{
				if (StringFinder.x(path, "/", 296, 338) == 0)
				{
					targetName = "";
				}
				else
				{
					targetName = this.GetCurrentName();
				}
			}
			string rootParent = this.GetParentPath(this.GetRootPath());
			string parentPath = this.GetParentPath(path);
			// a last step with another predicate ("book[@id='b2']") is the one node the parser selects
			ObjectList2 matches = indexedName == null ? this.ExpandPath(path) : this.SelectNodes(parentPath, isAttribute ? "" : targetName);
			if (!isAttribute)
			{
				this.SetPath(path);
				targetName = this.GetCurrentName();
			}
			int count = matches.GetSize();
			int seen = 0;
			int index = 0;
			while (index < count)
			{
				string match = (string)matches.FetchItem(index);
				// Matches are made relative to the root's parent, so this rewrites them onto the
				// requested parent path; one whose last step has an index or predicate ("book[@lang='en']")
				// is already expanded in them ("book[3]").
				if (!HmacSha1.StringsEqual(parentPath, "/", 817, 891) && !parentPath.EndsWith("]"))
				{
					match = CertificateSignatureBlock.ReplaceText(match, rootParent, parentPath, 421, 480);
				}
				this.SetPath(match);
				if (HmacSha1.StringsEqual(this.GetCurrentName(), indexedName, 513, 587))
				{
					seen++;
				}
				// With no index, every match is reported; for "/a/b[2]" only the second match
				// whose current name is "b" is reported, counting matches in the order they were
				// listed.
				if (wanted <= -1 || seen == wanted)
				{
					if (isAttribute)
					{
						int attributeCount = this.GetNodeCount();
						for (int attribute = 0; attribute < attributeCount; attribute++) {
							string attributeName = this.GetNameAt(attribute);
							if (StringSplitter.TextEquals(attributeName, targetName)) {
								record = new PropertyTable();
								string attributeValue = this.GetAttributeValueAt(attribute);
								record.SetValue((object)"innerxml", (object)attributeValue);
								record.SetValue((object)"name", (object)attributeName);
								string nodeType = "Attribute";
								record.SetValue((object)"nodetype", (object)nodeType);
								record.SetValue((object)"outerxml", (object)SocketConnection.ConcatFour(attributeName, "=\"", attributeValue, "\"", 279, 282));
								record.SetValue((object)"value", (object)attributeValue);
								record.SetValue((object)"rss:description", (object)(nodeType + ": " + attributeName + " = " + attributeValue));
								record.SetValue((object)"rss:title", (object)NoMoreElementsException.ConcatStrings(nodeType, ": ", attributeName, 855, 879));
								SetOfAttributeValues.AddItem(result, record, 281, 355);
							}
						}
					}
					else
					{
						// GetValue and GetInnerXml move the cursor, so the path is set to match
						// again before the outer XML is read.
						string value = this.GetValue(match);
						string inner = this.GetInnerXml(match);
						this.SetPath(match);
						record = new PropertyTable();
						record.SetValue((object)"innerxml", (object)inner);
						record.SetValue((object)"name", (object)targetName);

						string nodeType;
						// A node name beginning with "@" is reported as an Attribute, and any
						// other name as an Element.
						if (StreamWrapper.StartsWithText(targetName, "@", 705, 660))
						{
							nodeType = "Attribute";
						}
						else
						{
							nodeType = "Element";
						}
						record.SetValue((object)"nodetype", (object)nodeType);
						record.SetValue((object)"outerxml", (object)this.GetOuterXml());
						record.SetValue((object)"value", (object)value);
						record.SetValue((object)"rss:description", (object)(nodeType + ": " + targetName + " = " + value));
						record.SetValue((object)"rss:title", (object)(nodeType + ": " + targetName));
						result.Add((object)record);
					}
				}
				index++;
			}
		}
		return result;
	}

	/// <summary>
	/// For a leaf, returns its own text; otherwise joins the outer XML of each child, each preceded
	/// by a space, so children &lt;a/&gt; and &lt;b/&gt; give " &lt;a/&gt; &lt;b/&gt;". The cursor
	/// is left on the last child.
	/// </summary>
	public string GetInnerXml(string path)
	{
		string xml = "";
		ObjectList2 children = this.SelectNodes(path, "");
		if (children.GetSize() == 0)
		{
			xml = this.GetCurrentText();
		}
		int index = 0;
		while (index < children.GetSize()) {
			string child = (string)children.FetchItem(index);
			this.SetPath(child);
			string outer = this.GetOuterXml();
			xml = NoMoreElementsException.ConcatStrings(xml, " ", outer, 768, 824);
			index++;
		}
		return xml;
	}

	/// <summary>
	/// Returns the text under path: a leaf's own text, or otherwise the text of all descendants in
	/// the order SelectNodes lists them.
	/// </summary>
	public string GetValue(string path)
	{
		string value = this.CollectText(path, true);
		return value;
	}

	/// <summary>
	/// useOwnText is true only in the top call; recursive calls pass false, so a leaf child's text,
	/// already added by its parent's loop, is not added a second time. Empty child text is skipped,
	/// but text nested below that child is still gathered.
	/// </summary>
	private string CollectText(string path, bool useOwnText)
	{
		this.SetPath(path);
		string text = "";
		ObjectList2 children = this.SelectNodes(path, "");
		if (children.GetSize() == 0 && useOwnText)
		{
			text = this.GetCurrentText();
		}
		int index = 0;
		while (index < children.GetSize()) {
			string child = (string)children.FetchItem(index);
			this.SetPath(child);
			string childText = this.GetCurrentText();
			if (childText != null && !HmacSha1.StringsEqual(childText, "", 490, 416))
			{
				text = MessageFormatter.w(text, childText, 231, 206);
			}
			text = MessageFormatter.w(text, this.CollectText(child, false), 357, 332);
			index++;
		}
		return text;
	}

	/// <summary>
	/// Same as SelectRecords with no filter, so every attribute of each matched node is kept.
	/// </summary>
	public ObjectList2 SelectPaths(string xpath)
	{
		ObjectList2 records = this.SelectRecords(xpath, null);
		return records;
	}

	/// <summary>
	/// Returns one record of attribute name/value pairs per node that xpath expands to, keeping
	/// only names equal by StringSplitter.TextEquals to one of filters, or all names when filters
	/// is null. "/" and "" return an empty list, and nodes left with no attributes add no record.
	/// </summary>
	public ObjectList2 SelectRecords(string xpath, string[] filters)
	{
		ObjectList2 result = new ObjectList2();
		if (HmacSha1.StringsEqual(xpath, "/", 205, 135) || HmacSha1.StringsEqual(xpath, "", 494, 420))
		{
			return result;
		}
		ObjectList2 paths = this.ExpandPath(xpath);
		int count = paths.GetSize();
		for (int index = 0; index < count; index++) {
			PropertyTable map = this.GetNodeMap((string)paths.FetchItem(index));
			ItemCursor cursor = map.GetKeyCursor();
			PropertyTable record = new PropertyTable();
			while (cursor.HasMoreItems()) {
				string key = (string)cursor.NextItem();
				bool included = false;
				if (filters == null)
				{
					included = true;
				}
				else
				{
					for (int filter = 0; filter < filters.Length; filter++) {
						if (StringSplitter.TextEquals(key, filters[filter]))
						{
							included = true;
							break;
						}
					}
				}
				if (included)
				{
					record.SetValue((object)key, map.GetValue((object)key));
				}
			}
			if (record.CountEntries() > 0) {
				SetOfAttributeValues.AddItem(result, record, 1014, 908);
			}
		}
		return result;
	}

	/// <summary>
	/// These accessors forward to the wrapper and report on the node at the last path given to
	/// SetPath. In this class GetNodeCount, GetNameAt, GetNamespaceAt and GetAttributeValueAt are
	/// used for a node's attributes, while GetAttributeCount, GetPrefixAt, GetLocalNameAt and
	/// GetUriAt are used for its children.
	/// </summary>
	public virtual int GetNodeCount()
	{
		int count = ((QuadeRix.ClientWrapper)this.cache).GetCount();
		return count;
	}

	public virtual string GetNameAt(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetEntryId(index);
		return value;
	}

	public virtual string GetValueAt(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetEntryTitle(index);
		return value;
	}

	public virtual string GetNamespaceAt(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetEntryBody(index);
		return value;
	}

	public virtual string GetAttributeValueAt(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetEntryTag(index);
		return value;
	}

	public virtual int GetAttributeCount()
	{
		int count = ((QuadeRix.ClientWrapper)this.cache).GetEntryTotal();
		return count;
	}

	public virtual string GetPrefixAt(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetRecordField(index);
		return value;
	}

	public virtual string GetUriAt(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetRecordValue(index);
		return value;
	}

	public virtual string GetLocalNameAt(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetRecordLabel(index);
		return value;
	}

	public virtual string GetParentNameAt(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetRecordNote(index);
		return value;
	}

	public virtual string GetCurrentName()
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetDefaultTitle();
		return value;
	}

	public virtual string GetCurrentPrefix()
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetDefaultName();
		return value;
	}

	public virtual string GetCurrentUri()
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetDefaultBody();
		return value;
	}

	public virtual string GetRootPath()
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetDefaultId();
		return value;
	}

	/// <summary>
	/// Moves the wrapper's current node. Every read in this class depends on calling it first, and
	/// any method that selects or reads children leaves it moved elsewhere.
	/// </summary>
	public virtual void SetPath(string path)
	{
		((QuadeRix.ClientWrapper)this.cache).AddItem(path);
	}

	/// <summary>
	/// Sends "HasXPath=" followed by the path through ResolveItem and parses the reply as a
	/// boolean, giving false when the reply does not parse.
	/// </summary>
	public virtual bool HasXPath(string path)
	{
		bool exists = ConnectorHelpers.ParseBoolOrDefault(((QuadeRix.ClientWrapper)this.cache).ResolveItem(MessageFormatter.w("HasXPath=", path, 394, 419)), false);
		return exists;
	}

	public virtual string GetDocumentText()
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetDefaultTag();
		return value;
	}

	public virtual string GetOuterXml()
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetDefaultValue();
		return value;
	}

	public virtual string GetCurrentText()
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetDefaultNote();
		return value;
	}

	public virtual string GetValueByIndex(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetItemText(index);
		return value;
	}

	public virtual int GetRecordCount()
	{
		int count = ((QuadeRix.ClientWrapper)this.cache).GetItemCount();
		return count;
	}

	public virtual string GetNodeNameAt(int index)
	{
		string value = ((QuadeRix.ClientWrapper)this.cache).GetItemName(index);
		return value;
	}
}
}
