/*
 * Holds one item with a title, name, value, display text, kind and tag strings, plus a section
 * index, row, column, offset, level, kind code and flags, each with a getter and setter. Several
 * values live in a RangeBounds helper rather than in their own fields, so each getter and setter
 * pair shares one slot. Items reach SefDocument through AddListItem, which SefParser calls for
 * TEXT-section lines. BuildLabel joins a section name, picked by the stored index, with the
 * display text.
 */
using System;
namespace QuadeRix
{
internal sealed class DiffEntry : EdiNodeBase
{
	/// <summary>
	/// Index into the four section names used by BuildLabel; it starts at 0, unlike the other
	/// numbers.
	/// </summary>
	private int sectionIndex;
	private TextBuffer2 title;
	private int row;
	private int column;
	private int offset;
	private TextBuffer2 kind;
	private TextBuffer2 tag;
	private int level;
	/// <summary>
	/// Stores the name (First), value (Second), display text (Third), kind code (Start) and flags
	/// (End).
	/// </summary>
	private MelmeTro.FeedOps.Diff.ItemGroup.RangeBounds bounds;
	/// <summary>
	/// Every text buffer is created here, so the string getters never reach a null buffer; all
	/// numeric values except the section index start at -1.
	/// </summary>
	public DiffEntry()
	{
		this.bounds = new MelmeTro.FeedOps.Diff.ItemGroup.RangeBounds();
		this.title = new TextBuffer2();
		object aa = new TextBuffer2();
		this.bounds.First = (aa as TextBuffer2);
		this.kind = new TextBuffer2();
		this.tag = new TextBuffer2();
		object ac = new TextBuffer2();
		this.bounds.Second = (TextBuffer2)ac;
		object ad = new TextBuffer2();
		this.bounds.Third = (ad as TextBuffer2);
		this.sectionIndex = 0;
		int ae = -1;
		this.bounds.Start = ae;
		this.row = -1;
		this.column = -1;
		int af = -1;
		this.bounds.End = af;
		this.offset = -1;
		this.level = -1;
	}
	/// <summary>
	/// Returns the value set by SetIndex.
	/// </summary>
	public int GetOsMajorVersion()
	{
		int aa = this.sectionIndex;
		return aa;
	}
	public string GetTitle()
	{
		object aa = this.title.GetText();
		return aa as string;
	}
	public int GetKindCode()
	{
		int aa = this.bounds.Start;
		return aa;
	}
	public int GetRow()
	{
		int aa = this.row;
		return aa;
	}
	public int GetColumn()
	{
		int aa = this.column;
		return aa;
	}
	public string GetName()
	{
		System.IConvertible aa = this.bounds.First.GetText();
		return (object)aa as string;
	}
	/// <summary>
	/// Returns the value set by SetFlags, which shares bounds.End.
	/// </summary>
	public int GetLookupText()
	{
		int aa = this.bounds.End;
		return aa;
	}
	public int GetOffset()
	{
		int aa = this.offset;
		return aa;
	}
	public string GetKind()
	{
		System.IComparable<string> aa = this.kind.GetText();
		return (object)aa as string;
	}
	public string GetTag()
	{
		System.IEquatable<string> aa = this.tag.GetText();
		return (object)aa as string;
	}
	public string GetValue()
	{
		System.IEquatable<string> aa = this.bounds.Second.GetText();
		return (string)(object)aa;
	}
	public int GetLevel()
	{
		int aa = this.level;
		return aa;
	}
	public string GetDisplayText()
	{
		object aa = this.bounds.Third.GetText();
		return aa as string;
	}
	public void SetIndex(int aa)
	{
		this.sectionIndex = aa;
	}
	public void SetTitle(string aa)
	{
		this.title.Set(aa);
	}
	public void SetKindCode(int aa)
	{
		DiffEntry ad = this;
		int ac = aa;
		ad.bounds.Start = ac;
	}
	public void SetRow(int aa)
	{
		this.row = aa;
	}
	public void SetColumn(int aa)
	{
		this.column = aa;
	}
	public void SetName(string aa)
	{
		this.bounds.First.Set(aa);
	}
	public void SetFlags(int aa)
	{
		DiffEntry ad = this;
		int ac = aa;
		ad.bounds.End = ac;
	}
	public void SetOffset(int aa)
	{
		this.offset = aa;
	}
	public void SetKind(string aa)
	{
		this.kind.Set(aa);
	}
	public void SetTag(string aa)
	{
		this.tag.Set(aa);
	}
	public void SetValue(string aa)
	{
		this.bounds.Second.Set(aa);
	}
	public void SetLevel(int aa)
	{
		this.level = aa;
	}
	public void SetText(string aa)
	{
		this.bounds.Third.Set(aa);
	}
	/// <summary>
	/// Always returns the empty string and reads no instance state.
	/// </summary>
	internal string GetEmptyString()
	{
		object aa = "";
		return (string)aa;
	}
	/// <summary>
	/// The section index must be 0 to 3: 0 picks SETS, 1 SEGS, 2 COMS and 3 ELMS, the same order
	/// SefParser uses for its TEXT block index; any other value throws IndexOutOfRangeException.
	/// The name is joined onto an empty start, then a space and the display text buffer are joined
	/// on.
	/// </summary>
	public string BuildLabel()
	{
		System.IComparable<string> aa = "";
		object ac, ad;
		object ae = new string[]
		{
			"SETS",
			"SEGS",
			"COMS",
			"ELMS"
		};
		ac = (ae as string[]);
		aa = PathAndCryptoSupport.JoinPaths<string, string>((object)aa as string, (ac as string[])[this.sectionIndex], 618, 589);
		aa = Asn1BitString.JoinValues<object, object, object>((string)(object)aa, " ", this.bounds.Third, 476, 444);
		ad = (object)aa as string;
		return (string)ad;
	}
}
}
