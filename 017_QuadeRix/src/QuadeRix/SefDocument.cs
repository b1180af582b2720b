/*
 * Collects everything parsed from one SEF file: a name, a status code, a version string, five
 * lookup tables and a list of TEXT entries. SefParser creates one document per parse. For the INI
 * line it calls SetName, SetStatus and ParseCells, and it adds each section line through the
 * matching Add method. The Find methods read the tables back by key, and each table is keyed by a
 * different member of the object it stores.
 */
using System;
namespace QuadeRix
{
internal sealed class SefDocument : EdiNodeBase
{
	private TextBuffer2 name;
	private System.Collections.Hashtable entries;
	private ElementList listItems;
	/// <summary>
	/// Holds the version buffer, the status code and the sections, fields and records tables.
	/// </summary>
	private StyleSettings.SectionStore store;
	/// <summary>
	/// All tables, lists and buffers are created up front, so the Add and Get methods never find
	/// them null; the status code starts at 0, the value SetStatus gives for X.
	/// </summary>
	public SefDocument()
	{
		this.store = new StyleSettings.SectionStore();
		this.name = new TextBuffer2();
		object aa = new TextBuffer2();
		this.store.version = (aa as TextBuffer2);
		object ac = new System.Collections.Hashtable();
		this.store.sections = (ac as System.Collections.Hashtable);
		System.Collections.IDictionary ad = new System.Collections.Hashtable();
		this.store.fields = (object)ad as System.Collections.Hashtable;
		this.Lookup = new System.Collections.Hashtable();
		this.entries = new System.Collections.Hashtable();
		object ae = new System.Collections.Hashtable();
		this.store.records = (System.Collections.Hashtable)ae;
		this.listItems = new ElementList();
		int af = 0;
		this.store.statusCode = af;
	}
	public string GetName()
	{
		object aa = this.name.GetText();
		return aa as string;
	}
	public void SetName(string aa)
	{
		this.name.Set(aa);
	}
	/// <summary>
	/// Returns the status code: 0 for X, 1 for UN.
	/// </summary>
	public int GetFrameworkLabel()
	{
		int aa = this.store.statusCode;
		return aa;
	}
	/// <summary>
	/// The trimmed text is tested for X first, then for UN; any other text leaves the previous
	/// code, so an unrecognised status keeps 0 on a new document.
	/// </summary>
	public void SetStatus(string aa)
	{
		aa = EnumParser.TrimText<string>(aa, 867, 874);
		bool ac = !TextHelper2.Matches<string, string>(aa, "X", 594, 613);
		if (!ac)
		{
			SefDocument af = this;
			int ad = 0;
			af.store.statusCode = ad;
		}
		else
		{
			ac = !TextHelper2.Matches<string, string>(aa, "UN", 81, 102);
			if (!ac)
			{
				SefDocument ag = this;
				int ae = 1;
				ag.store.statusCode = ae;
			}
		}
	}
	public string GetValue()
	{
		System.IComparable aa = this.store.version.GetText();
		return (string)(object)aa;
	}
	/// <summary>
	/// Splits the text on spaces. The first token becomes the version and the second is appended to
	/// it, after H(0, 2) is applied to the second token when the status code is 0; tokens past the
	/// second are ignored. Because the status code is read here, SetStatus must run first, as
	/// SefParser.ParseIni ensures.
	/// </summary>
	public void ParseCells(string aa)
	{
		object ac = new StringList();
		object ad = new TextBuffer2();
		EdiHelpers.SplitElements(aa, ' ', (StringList)ac);
		this.store.version.Set(((StringList)ac).G(0));
		((TextBuffer2)ad).Set((ac as StringList).G(1));
		bool ae = !(this.store.statusCode == 0);
		if (!ae)
		{
			((TextBuffer2)ad).H(0, 2);
		}
		this.store.version.Append((ad as TextBuffer2).GetText());
	}
	public System.Collections.Hashtable GetSections()
	{
		System.Collections.IEnumerable aa = this.store.sections;
		return (object)aa as System.Collections.Hashtable;
	}
	public System.Collections.Hashtable GetFields()
	{
		object aa = this.store.fields;
		return aa as System.Collections.Hashtable;
	}
	/// <summary>
	/// Returns the table that AddRecord fills, keyed by ResourceNode.GetName().
	/// </summary>
	public System.Collections.Hashtable GetLookupText()
	{
		System.Collections.IEnumerable aa = this.Lookup;
		return (System.Collections.Hashtable)(object)aa;
	}
	/// <summary>
	/// Returns the table that AddEntry fills, keyed by KeyValueEntry.GetEntryName().
	/// </summary>
	public System.Collections.Hashtable GetGroups()
	{
		System.ICloneable aa = this.entries;
		return (object)aa as System.Collections.Hashtable;
	}
	/// <summary>
	/// Returns the table that AddGroup fills, keyed by ValueHolder.GetText().
	/// </summary>
	public System.Collections.Hashtable GetRecords()
	{
		System.Runtime.Serialization.IDeserializationCallback aa = this.store.records;
		return (object)aa as System.Collections.Hashtable;
	}
	/// <summary>
	/// Returns the list of DiffEntry items collected by AddListItem.
	/// </summary>
	public ElementList GetDotNetLabelText()
	{
		object aa = this.listItems;
		return aa as ElementList;
	}
	/// <summary>
	/// Sections are keyed by GetId(), so FindSection must be given that id.
	/// </summary>
	public void AddSection(SectionNode aa)
	{
		NetworkHelper.SetDictionaryValue((System.Collections.IDictionary)this.store.sections, (object)aa.GetId(), (object)aa);
	}
	public SectionNode FindSection(string aa)
	{
		object ac = (SectionNode)NetworkHelper.GetDictionaryValue((System.Collections.IDictionary)this.store.sections, (object)aa);
		return (SectionNode)ac;
	}
	/// <summary>
	/// Fields are keyed by q(), so FindField must be given that value.
	/// </summary>
	public void AddField(FieldNode aa)
	{
		NetworkHelper.SetDictionaryValue((System.Collections.IDictionary)this.store.fields, (object)aa.q(), (object)aa);
	}
	public FieldNode FindField(string aa)
	{
		object ac = (FieldNode)NetworkHelper.GetDictionaryValue((System.Collections.IDictionary)this.store.fields, (object)aa);
		return (object)ac as FieldNode;
	}
	public void AddRecord(ResourceNode aa)
	{
		NetworkHelper.SetDictionaryValue((System.Collections.IDictionary)this.Lookup, (object)aa.GetName(), (object)aa);
	}
	public ResourceNode FindRecord(string aa)
	{
		object ac = (ResourceNode)NetworkHelper.GetDictionaryValue((System.Collections.IDictionary)this.Lookup, (object)aa);
		return ac as ResourceNode;
	}
	public void AddEntry(KeyValueEntry aa)
	{
		NetworkHelper.SetDictionaryValue((System.Collections.IDictionary)this.entries, (object)aa.GetEntryName(), (object)aa);
	}
	public KeyValueEntry FindEntry(string aa)
	{
		object ac = (KeyValueEntry)NetworkHelper.GetDictionaryValue((System.Collections.IDictionary)this.entries, (object)aa);
		return (KeyValueEntry)ac;
	}
	public void AddGroup(ValueHolder aa)
	{
		NetworkHelper.SetDictionaryValue((System.Collections.IDictionary)this.store.records, (object)aa.GetText(), (object)aa);
	}
	public ValueHolder FindGroup(string aa)
	{
		object ac = (ValueHolder)NetworkHelper.GetDictionaryValue((System.Collections.IDictionary)this.store.records, (object)aa);
		return ac as ValueHolder;
	}
	public void AddListItem(DiffEntry aa)
	{
		SessionHandler.CollectState<System.Collections.ArrayList, object>(this.listItems, aa, 74, 47);
	}
	/// <summary>
	/// Plain holder of text buffers, flags and a TempBackedStream; its constructor sets nothing, so
	/// the buffers and the stream start null and the flags start false.
	/// </summary>
	internal sealed class ParseState
	{
		internal TextBuffer2 key;
		internal TextBuffer2 label;
		internal TextBuffer2 body;
		internal TextBuffer2 header;
		internal TextBuffer2 y;
		internal TextBuffer2 footer;
		internal bool isOpen;
		internal TextBuffer2 items;
		internal TempBackedStream owner;
		internal bool isValid;
		internal bool isDirty;
		internal ParseState()
		{
		}
	}
}
}
