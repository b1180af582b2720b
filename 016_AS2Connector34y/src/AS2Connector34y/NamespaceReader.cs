/*
 * Wraps an XML document held in a ConnectorProxy store and turns slash-separated paths into
 * explicit positional paths over it. The store keeps one current selection. SetPath changes that
 * selection, and ItemCount plus the index-based getters read its nodes. Most public methods
 * therefore leave the selection moved, and callers must select again before reading. ExpandPath
 * folds ExpandStep over each step starting from the root. ResolvePaths lists the children under
 * every expanded path, with a position counter per name. Both register namespaces through
 * ApplyConfig as they visit nodes, and ApplyConfig forwards settings to the store, except
 * DefaultOutputAll, which it records in state.
 */
using System;
using System.Collections;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y {
public class NamespaceReader
{
	/// <summary>
	/// Optional; when present at construction, its input item supplies attributeNames.
	/// </summary>
	protected internal MelmeTro.RSBContext Context;

	/// <summary>
	/// Null after the protected constructor; the public constructor sets a ConnectorProxy. Every
	/// accessor casts to that type, so they throw NullReferenceException if Store is unset and
	/// InvalidCastException if it holds another type.
	/// </summary>
	protected internal object Store;

	/// <summary>
	/// Converts the byte array from FileHelper.Q to text with the encoding from
	/// EdiEncodedPart.GetEncoding and builds a reader over it. It then turns DefaultOutputAll on,
	/// which only sets state.Succeeded. If Q's result is not a byte[], the 'as' cast passes null on
	/// to the conversion.
	/// </summary>
	public static NamespaceReader Create(MelmeTro.RSBContext ctx, string str) {
		NamespaceReader XmlSet;
		string text;

		text = NSSystemException.M<System.Text.Encoding>(EdiEncodedPart.GetEncoding(193, 'â'), FileHelper.Q(ctx, str) as byte[], 422, 'ƽ') as string;
		XmlSet = new NamespaceReader(ctx, text);
		XmlSet.ApplyConfig("DefaultOutputAll=true");
		return XmlSet;
	}

	/// <summary>
	/// Leaves Store and Context null; the accessors work only after a ConnectorProxy is assigned to
	/// Store.
	/// </summary>
	protected internal NamespaceReader() {
		this.state = new XxteaEncryptTransform.StatusInfo();
		this.attributeNames = null;
		this.state.Succeeded = false;
		// Base string used to build CustomNamespace settings and, in ExpandStep, to recognize
		// prefixed node names.
		this.state.Message = "http://www.w3.org/XML/melmetro/namespace/";
	}

	public NamespaceReader(MelmeTro.RSBContext ctx, string XmlString) {
		this.state = new XxteaEncryptTransform.StatusInfo();
		this.attributeNames = null;
		this.state.Succeeded = false;
		this.state.Message = "http://www.w3.org/XML/melmetro/namespace/";
		this.Context = ctx;
		// The store is configured before the XML is loaded: option on and CacheContent=true, then
		// the text, then the selection set to "//".
		this.Store = new ConnectorProxy();
		((ConnectorProxy)this.Store).SetOption(true);
		((ConnectorProxy)this.Store).QueryText("CacheContent=true");
		((ConnectorProxy)this.Store).SetTextValue(XmlString);
		this.SetPath("//");
		// attributeNames is filled only when a context is given; otherwise it stays null.
		if (this.Context != null) {
			this.attributeNames = this.Context.GetInputItem().ListAttrs("attr#");
		}
	}

	/// <summary>
	/// Replaces each path in paths with the positional paths of its children named step. For
	/// example, ["/Root[1]"] with step "Item" and two matching children becomes
	/// ["/Root[1]/Item[1]", "/Root[1]/Item[2]"]. The store's selection is left on the last path
	/// visited.
	/// </summary>
	private RecordList ExpandStep(RecordList paths, string step) {
		bool qualified;
		int pathIndex;
		int nodeIndex;
		int count;
		int matches;
		string path;
		string nodeNamespace;
		string nodePrefix;
		string nodeValue;
		string[] config;
		object[] parts;
		RecordList result;

		// An empty step returns the list unchanged.
		if (ConnectorBase.AreEqual<string, string>(step, "", 723, '˪')) {
			return paths;
		}
		// First pass: registers namespaces met under every path and records whether some node
		// value equals step exactly; if so, prefixes are not stripped in the second pass.
		qualified = false;
		for (pathIndex = 0; pathIndex < paths.GetSize(); pathIndex++) {
			path = (string)paths.GetElement(pathIndex);
			this.SetPath(path);
			count = this.ItemCount();
			for (nodeIndex = 0; nodeIndex < count; nodeIndex++) {
				nodeNamespace = this.GetNamespaceAt(nodeIndex);
				nodePrefix = this.GetNodePrefix(nodeIndex);
				nodeValue = this.GetNodeValue(nodeIndex);
				if (!FileHelper.RY(nodeNamespace) && FileHelper.RY(nodePrefix)) {
					// The setting is built from "CustomNamespace=", the node namespace, ':', the
					// base in state.Message and the namespace again, according to the RY checks on
					// namespace and prefix.
					config = new string[] {"CustomNamespace=", nodeNamespace, ":", this.state.Message, nodeNamespace};
					this.ApplyConfig(StringPacketBuffer.JoinStrings(config, 'Ĕ', 346));
				}
				if (ConnectorBase.AreEqual<string, string>(nodeValue, step, 469, 'Ǭ')) {
					qualified = true;
				}
			}
		}
		result = new RecordList();
		// A step that already carries a numeric index, such as Item[2], is combined with each path
		// as given, with "/" between them unless the path already ends in one, and no nodes are
		// inspected.
		if (this.IsIndexedPath(step)) {
			for (pathIndex = 0; pathIndex < paths.GetSize(); pathIndex++) {
				path = (string)paths.GetElement(pathIndex);
				result.Add(MatchReader.JoinOrReplace<string, string, string>(path, As2Message.EndsWithToken<string, string>(path, "/", 91, 10) ? "" : "/", step, 604, 540));
			}
			return result;
		}
		for (pathIndex = 0; pathIndex < paths.GetSize(); pathIndex++) {
			path = (string)paths.GetElement(pathIndex);
			// At the root, "/", the step and "/" are combined in that order and returned at once;
			// no nodes are enumerated and no further paths in the list are processed.
			if (ConnectorBase.AreEqual<string, string>(path, "/", 228, 'Ý')) {
				path = MatchReader.JoinOrReplace<string, string, string>(path, step, "/", 914, 978);
				result.Add(path);
				return result;
			}
			this.SetPath(path);
			count = this.ItemCount();
			// matches restarts at zero for each path, so positions count only siblings under that
			// path.
			matches = 0;
			for (nodeIndex = 0; nodeIndex < count; nodeIndex++) {
				nodeValue = this.GetNodeValue(nodeIndex);
				nodeNamespace = this.GetNamespaceAt(nodeIndex);
				nodePrefix = this.GetNodePrefix(nodeIndex);
				// When no node matched step exactly and a node's prefix equals state.Message plus
				// its namespace, the value is cut after its first ':', so "ns:Item" is compared as
				// "Item".
				if (!qualified && !FileHelper.RY(nodeNamespace) && ConnectorBase.AreEqual<string, string>(nodePrefix, ContextHelper.JoinStrings<string, string>(this.state.Message, nodeNamespace, '͘', '̑'), 255, 'Æ')) {
					nodeValue = StringUtil.SubstringFrom(nodeValue, EdiElementNode2.IndexOfChar<string>(nodeValue, ':', 660, 641) + 1);
				}
				if (ConnectorBase.AreEqual<string, string>(nodeValue, step, 249, 'À')) {
					matches++;
					// For path "/Root[1]" and the second match, the parts concatenate to
					// "/Root[1]" + "/" + "Item" + "[" + 2 + "]" = "/Root[1]/Item[2]".
					parts = new object[] {path, As2Message.EndsWithToken<string, string>(path, "/", 661, 708) ? "" : "/", step, "[", matches, "]"};
					result.Add(string.Concat(parts));
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Starts from the single path "/" and runs ExpandStep once per segment of path split on "/".
	/// "Root/Item" first expands under the root, then looks for Item children under each result.
	/// Once a step has no matches the list is empty and stays empty through later steps.
	/// </summary>
	private RecordList ExpandPath(string path) {
		string[] steps;
		RecordList paths;
		int i;

		steps = (string[])StringUtil.SplitStringDefault(path, "/");
		paths = new RecordList();
		paths.Add("/");
		for (i = 0; i < steps.Length; i++) {
			paths = this.ExpandStep(paths, steps[i]);
		}
		return paths;
	}

	/// <summary>
	/// Returns one positional path per child of every path that xpath expands to; a reference can
	/// limit this to children whose name equals it, ignoring case. Counters restart for each
	/// expanded path: children a, b, a under "/x[1]" give "/x[1]/a[1]", "/x[1]/b[1]", "/x[1]/a[2]".
	/// </summary>
	public RecordList ResolvePaths(string xpath, string reference) {
		ObjectHashtable counters;
		RecordList result;
		RecordList paths;
		string current;
		string nodeNamespace;
		string nodePrefix;
		string name;
		string basePath;
		string[] config;
		object[] parts;
		bool endsWithSlash;
		int pathIndex;
		int nodeIndex;
		int count;
		int position;

		counters = new ObjectHashtable();
		result = new RecordList();
		current = xpath;
		// xpath "/" short-circuits: the whole document text is returned as the only element, not a
		// path.
		if (ConnectorBase.AreEqual<string, string>(xpath, "/", 64, 'y')) {
			this.SetPath(xpath);
			result.Add(this.GetDocumentText());
			return result;
		}
		// A null xpath is treated as an empty path and goes through ExpandPath like any other.
		if (current == null) {
			current = "";
		}
		paths = this.ExpandPath(current);
		for (pathIndex = 0; pathIndex < paths.GetSize(); pathIndex++) {
			StateRunner.ClearTable<Hashtable>(counters, 809, '̙');
			current = (string)paths.GetElement(pathIndex);
			this.SetPath(current);
			// An indexed reference is combined with each path directly, without checking that such
			// a node exists.
			if (this.IsIndexedPath(reference)) {
				result.Add(MatchReader.JoinOrReplace<string, string, string>(current, "/", reference, 688, 752));
				continue;
			}
			endsWithSlash = As2Message.EndsWithToken<string, string>(current, "/", 85, 4);
			count = this.ItemCount();
			for (nodeIndex = 0; nodeIndex < count; nodeIndex++) {
				nodeNamespace = this.GetNamespaceAt(nodeIndex);
				nodePrefix = this.GetNodePrefix(nodeIndex);
				// Same namespace registration as in ExpandStep.
				if (!FileHelper.RY(nodeNamespace) && FileHelper.RY(nodePrefix)) {
					config = new string[] {"CustomNamespace=", nodeNamespace, ":", this.state.Message, nodeNamespace};
					this.ApplyConfig(StringPacketBuffer.JoinStrings(config, 'Ȋ', 580));
				}
				name = this.GetNodeValue(nodeIndex);
				// Children whose name differs from reference, ignoring case, are skipped unless
				// the RY check on reference holds; skipped names do not advance their counter.
				if (!FileHelper.RY(reference) && !StringUtil.EqualsIgnoreCase(reference, name)) {
					continue;
				}
				// Counters are stored as text: the first sighting stores 1, and later ones parse
				// the stored value, add one and store it back; position is then read back from the
				// table.
				if (!EdiElementNode2.HasKey<object, Hashtable>(counters, name, 466, 433)) {
					counters.SetValue(name, RandomAccessFile.JoinStrings<object, object>("", 1, '\u008C', 168));
				} else {
					position = SignedPartStream.ParseInteger<string>((string)counters.GetValue(name), 166, 'Á');
					position++;
					counters.SetValue(name, RandomAccessFile.JoinStrings<object, object>("", position, 'R', 118));
				}
				position = SignedPartStream.ParseInteger<string>((string)counters.GetValue(name), 96, '\u0007');
				basePath = current;
				// A separator is added only when the path does not already end in "/", so the root
				// gives "/a[1]" rather than "//a[1]".
				if (!endsWithSlash) {
					basePath = ContextHelper.JoinStrings<string, string>(basePath, "/", '̿', 'Ͷ');
				}
				parts = new object[] {basePath, name, "[", position, "]"};
				result.Add(string.Concat(parts));
			}
		}
		return result;
	}

	/// <summary>
	/// True only when the last segment ends in brackets whose contents ParseInteger accepts, as in
	/// "/Root/Item[3]" or "Item[3]"; "Item" has no brackets and is false.
	/// </summary>
	public bool IsIndexedPath(string reference) {
		bool result;
		bool numeric;
		int open;
		string last;
		string index;

		result = false;
		last = reference;
		// For an absolute reference longer than "/", only the text after the position returned by
		// StringLocator.w, plus one, is examined.
		if (FlaggedEnvelope.StartsWithText<string, string>(reference, "/", 919, 'ϩ') && HashDeriveBytes.GetStringLength<string>(reference, 'ʾ', 'ʭ') > 1) {
			last = StringUtil.SubstringFrom(reference, StringLocator.w<string>(reference, '/', 892, 776) + 1);
		}
		open = EdiElementNode2.IndexOfChar<string>(last, '[', 164, 177);
		// Requires a '[', a closing ']' at the end and more than two characters; the bracket
		// contents are then test-parsed, and only a FormatException marks them as not numeric.
		if (open > -1 && As2Message.EndsWithToken<string, string>(last, "]", 423, 502) && HashDeriveBytes.GetStringLength<string>(last, '`', 's') > 2) {
			index = StringUtil.SubstringRange(last, open + 1, HashDeriveBytes.GetStringLength<string>(last, '̧', '̴') - 1);
			numeric = true;
			try {
				SignedPartStream.ParseInteger<string>(index, 541, 'ɺ');
			} catch (FormatException) {
				numeric = false;
			}
			if (numeric) {
				result = true;
			}
		}
		return result;
	}

	public int NodeCount() {
		int count;

		count = this.ItemCount();
		return count;
	}

	public string SelectString(string reference) {
		string value;

		this.SetPath(reference);
		value = this.GetRawValue();
		return value;
	}

	/// <summary>
	/// Takes a key=value setting. A key other than DefaultOutputAll (after TransformString) sends
	/// the whole string to the store's QueryText unchanged. DefaultOutputAll is parsed into
	/// state.Succeeded instead, which becomes false if parsing throws RSBException.
	/// </summary>
	public void ApplyConfig(string config) {
		string[] pair;

		pair = (string[])FileHelper.cM(config, '=');
		// The result of cM on '=' must have exactly two entries, otherwise ArgumentException is
		// thrown.
		if (pair.Length != 2) {
			throw new ArgumentException("The config must be a key-value pair.");
		}
		if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(pair[0], 'ͮ', '͗'), "defaultoutputall", 375, 'Ŏ') == false) {
			((ConnectorProxy)this.Store).QueryText(config);
			return;
		} else {
			try {
				this.state.Succeeded = CipherUtilities.ParseBoolFlag<string>(pair[1], 875, '̐');
			} catch (MelmeTro.RSBException) {
				this.state.Succeeded = false;
				return;
			}
		}
	}

	/// <summary>
	/// Combines the raw value of every child path of xpath with " ", in the order ResolvePaths
	/// returns them. When no paths come back, it falls back to ReadValue on whatever selection the
	/// store holds after ResolvePaths.
	/// </summary>
	public string ReadJoinedValues(string xpath) {
		string joined;
		RecordList paths;
		int i;
		string path;
		string value;

		joined = "";
		paths = this.ResolvePaths(xpath, "");
		if (paths.GetSize() == 0) {
			joined = this.ReadValue();
		}
		for (i = 0; i < paths.GetSize(); i++) {
			path = (string)paths.ReadElement(i);
			this.SetPath(path);
			value = this.GetRawValue();
			joined = MatchReader.JoinOrReplace<string, string, string>(joined, " ", value, 761, 697);
		}
		return joined;
	}

	public virtual int Size() {
		int a;

		a = ((ConnectorProxy)this.Store).GetStatusCount();
		return a;
	}

	/// <summary>
	/// Uses a direct cast, so a non-string item throws InvalidCastException; the getters that use
	/// 'as' return null instead.
	/// </summary>
	public virtual string GetStringAt(int idx) {
		object value;

		value = ((ConnectorProxy)this.Store).GetCloneableItem(idx);
		return (string)value;
	}

	public virtual string GetValueAt(int idx) {
		object value;

		value = ((ConnectorProxy)this.Store).GetCloneableText(idx);
		return value as string;
	}

	public virtual string GetNodeName(int idx) {
		object value;

		value = ((ConnectorProxy)this.Store).GetConvertibleText(idx);
		return value as string;
	}

	public virtual string GetNodeText(int idx) {
		object value;

		value = ((ConnectorProxy)this.Store).GetEquatableText(idx);
		return value as string;
	}

	/// <summary>
	/// Virtual, like the other getters; ExpandStep and ResolvePaths call these through this, so an
	/// override also changes how paths are expanded.
	/// </summary>
	public virtual int ItemCount() {
		int count;

		count = ((ConnectorProxy)this.Store).GetPortCount();
		return count;
	}

	public virtual string GetNodeValue(int i) {
		object value;

		value = ((ConnectorProxy)this.Store).GetEquatableItem(i);
		return (string)value;
	}

	public virtual string GetNodePrefix(int i) {
		object value;

		value = ((ConnectorProxy)this.Store).GetConvertibleItem(i);
		return (string)value;
	}

	public virtual string GetNamespaceAt(int idx) {
		object value;

		value = ((ConnectorProxy)this.Store).GetCloneableItemValue(idx);
		return value as string;
	}

	public virtual string GetLocalName(int i) {
		object value;

		value = ((ConnectorProxy)this.Store).GetComparableItem(i);
		return value as string;
	}

	public virtual string GetBaseUri() {
		object value;

		value = ((ConnectorProxy)this.Store).GetConvertibleValue();
		return (string)value;
	}

	public virtual string GetRootValue() {
		object value;

		value = ((ConnectorProxy)this.Store).GetComparableValue();
		return (string)value;
	}

	public virtual string GetCurrentPath() {
		object value;

		value = ((ConnectorProxy)this.Store).GetEquatableValue();
		return (string)value;
	}

	public virtual string GetDocumentText() {
		object value;

		value = ((ConnectorProxy)this.Store).GetObjectValue();
		return (string)value;
	}

	/// <summary>
	/// Moves the store selection that every index-based getter reads from.
	/// </summary>
	public virtual void SetPath(string xpath) {
		((ConnectorProxy)this.Store).SetText(xpath);
	}

	/// <summary>
	/// Sends a HasXPath= query for reference to the store and passes the reply, with false, to
	/// FileHelper.x.
	/// </summary>
	public virtual bool HasXPath(string reference) {
		return FileHelper.x(((ConnectorProxy)this.Store).QueryText(ContextHelper.JoinStrings<string, string>("HasXPath=", reference, 'ΰ', 'Ϲ')), false);
	}

	public virtual string GetFirstValue() {
		object value;

		value = ((ConnectorProxy)this.Store).GetEnumerableValue();
		return value as string;
	}

	public virtual string GetRawValue() {
		object value;

		value = ((ConnectorProxy)this.Store).GetComparableName();
		return (string)value;
	}

	public virtual string ReadValue() {
		object value;

		value = ((ConnectorProxy)this.Store).GetEquatableName();
		return value as string;
	}

	public virtual string GetLinkedValue(int i) {
		object value;

		value = ((ConnectorProxy)this.Store).GetCharSequenceItem(i);
		return value as string;
	}

	public virtual int GetOffset() {
		int offset;

		offset = ((ConnectorProxy)this.Store).GetOptionCount();
		return offset;
	}

	public virtual string GetMatchAt(int p) {
		object value;

		value = ((ConnectorProxy)this.Store).GetComparableText(p);
		return (string)value;
	}

		public static string PathSeparator = "/";

		private string[] attributeNames;

		/// <summary>
		/// Succeeded holds the DefaultOutputAll flag set through ApplyConfig; Message holds the
		/// namespace base used in CustomNamespace settings.
		/// </summary>
		private XxteaEncryptTransform.StatusInfo state;
	}
}
