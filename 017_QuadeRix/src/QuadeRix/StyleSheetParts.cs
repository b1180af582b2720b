/*
 * Holds the font, fill, border, cell-format and number-format entries of a spreadsheet style sheet
 * and writes each group out as XML fragments. The font, fill, border and cell-format lists share
 * one shape. IndexOf scans the stored items with the item type's Matches method. When nothing
 * matches, it hands the new item to SessionHandler.CollectState and returns the last index, so a
 * caller gets a position number such as the ones a CellFormat keeps in FontId, FillId and
 * BorderId. BuildXml on each of those lists walks the items in stored order, so positions line up
 * with the order of the emitted elements. NumberFormatList instead hands out format ids, drawing
 * new ones from the static StyleSheetSerializer.cacheLimit that every instance shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace QuadeRix{internal sealed class FontList{private ElementList items;public FontList(){items=new ElementList();}
/// <summary>
/// An empty Underline is turned into "none" before storing, because BuildXml leaves out the
/// underline element only for the exact value "none"; without this a blank underline would be
/// written as an empty val attribute.
/// </summary>
public void Add(Font2 font){if(EncodeStream.GetStringLength<string>(font.Underline,535,544)==0){font.Underline="none";}
items.Add((object)font);}
/// <summary>
/// Comparison uses Font2.Matches, so the first stored font with equal fields wins and its position
/// is returned; duplicates added through Add stay in the list but are never reached past that first
/// match.
/// </summary>
public int IndexOf(Font2 font){for(int i=0;i<items.GetCount();i++){if(((Font2)items.GetItem(i)).Matches(font)){return i;}}
// No stored font matched, so the font goes to CollectState and the result is the count after that
// call minus one; with three stored fonts, the result is GetCount() minus one once that call
// returns.
SessionHandler.CollectState<ArrayList,object>(items,font,952,989);return items.GetCount()-1;}
public object ItemAt(int index){object item=items.GetItem(index);return item;}
public void Clear(){ListClearer.ClearList<ArrayList>(items,'̊','͙');}
public int GetCount(){int count=items.GetCount();return count;}
/// <summary>
/// Writes one font element per stored font; vertAlign is emitted only when VertAlign is non-empty.
/// </summary>
public string BuildXml(){TextBuffer3 xml=new TextBuffer3();for(int i=0;i<items.GetCount();i++){Font2 font=(Font2)items.GetItem(i);xml.AppendString("<font>");string vertAlign="";if(!TextHelper2.Matches<string,string>(font.VertAlign,"",1002,989)){vertAlign=ExcelFormatting.Format("<vertAlign val=\"{0}\" />",font.VertAlign);}
// Strike, Bold and Italic are flag strings: only the exact value "1" produces an element, so "0",
// "" or "true" all leave it out. For example, Bold "1" with Italic "0" yields only the bold
// element.
string strike="";if(TextHelper2.Matches<string,string>(font.Strike,"1",799,808)){strike="<strike />";}
string bold="";if(TextHelper2.Matches<string,string>(font.Bold,"1",92,107)){bold="<b />";}
string italic="";if(TextHelper2.Matches<string,string>(font.Italic,"1",777,830)){italic="<i />";}
// The underline element comes first inside the font, ahead of vertAlign, strike, bold and italic,
// and carries the Underline text as its val.
if(!TextHelper2.Matches<string,string>(font.Underline,"none",391,432)){xml.AppendString(TransferPump.ReplaceText<string,string,string>("<u val=\"",font.Underline,"\" />",'ȥ','Ȯ'));}
xml.AppendString(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string,string,string,string>(vertAlign,strike,bold,italic,'¨',140));
xml.AppendString(ExcelFormatting.Format("<sz val=\"{0}\" /> <name val=\"{1}\" />",(object)font.Size,(object)font.FontName));
// The color element is skipped only while Color still equals the all-empty default key list that
// Font2 starts with; any filled-in key makes BuildColorElement write it.
if(!TextHelper2.Matches<string,string>(font.Color,"auto=;indexed=;rgb=;tint=;theme=",510,457)){xml.AppendString(ExcelFormatting.BuildColorElement("color",font.Color));}
// RawXml is appended unchanged just before the closing tag, so extra child markup kept on the font
// is written back after the generated elements.
xml.AppendString(font.RawXml);xml.AppendString("</font>");}
return (object)xml.ToText() as string;}
}internal sealed class Font2{public bool Matches(Font2 other){if(other==null){return false;}
// Every field takes part in the comparison, including RawXml, so two fonts that differ only in
// preserved raw markup are kept as separate entries.
return TextHelper2.Matches<string,string>(Size,other.Size,608,599)&&TextHelper2.Matches<string,string>(FontName,other.FontName,496,455)&&TextHelper2.Matches<string,string>(Italic,other.Italic,686,665)&&TextHelper2.Matches<string,string>(Bold,other.Bold,448,503)&&TextHelper2.Matches<string,string>(Strike,other.Strike,342,353)&&TextHelper2.Matches<string,string>(VertAlign,other.VertAlign,912,935)&&TextHelper2.Matches<string,string>(Color,other.Color,288,279)&&Underline.Equals(other.Underline)&&RawXml.Equals(other.RawXml);}
/// <summary>
/// Size starts from the integer 11 passed through Profile.ToStringOf, and flags start as "0";
/// Underline starts empty, and FontList.Add turns that into "none".
/// </summary>
public string Size=MelmeTro.BeldeVio.Profile.ToStringOf<object,object>((object)11,"",46,35);public string FontName="Calibri";public string Italic="0";public string Bold="0";public string Strike="0";public string VertAlign="";public string Color="auto=;indexed=;rgb=;tint=;theme=";public string Underline="";public string RawXml="";
	/// <summary>
	/// key XOR check 119 reads the signature algorithm of a certificate context, 120 the OID of a
	/// certificate extension. Any other pair gives null.
	/// </summary>
	internal static string GetCertProperty(nint handle, char key, int check)
	{
		switch (key ^ check)
		{
			case 119:
				return nsoftware.Sys.Internal.Public.CertLib.GetSignatureAlgorithm(handle);
			case 120:
				return nsoftware.Sys.Internal.Public.CertLib.GetExtensionOid(handle);
			default:
				return null;
		}
	}
}internal sealed class FillList{private ElementList items;public FillList(){items=new ElementList();}
/// <summary>
/// Unlike FontList.Add, no field is normalized here; the fill goes straight to CollectState.
/// </summary>
public void Add(Fill fill){SessionHandler.CollectState<ArrayList,object>(items,fill,611,518);}
/// <summary>
/// A search that finds no match appends through CollectState and returns the last index, the same
/// pattern as FontList.IndexOf.
/// </summary>
public int IndexOf(Fill fill){for(int i=0;i<items.GetCount();i++){if(((Fill)items.GetItem(i)).Matches(fill)){return i;}}
SessionHandler.CollectState<ArrayList,object>(items,fill,829,856);return items.GetCount()-1;}
public object ItemAt(int index){object item=items.GetItem(index);return item;}
public void Clear(){ListClearer.ClearList<ArrayList>(items,'\u000B','X');}
public int GetCount(){int count=items.GetCount();return count;}
/// <summary>
/// Each fill always gets a patternFill with both fgColor and bgColor, even when they hold the
/// default empty key list; RawXml lands after the closing patternFill but inside the fill element.
/// </summary>
public string BuildXml(){TextBuffer3 xml=new TextBuffer3();for(int i=0;i<items.GetCount();i++){Fill fill=(Fill)items.GetItem(i);xml.AppendString("<fill>");xml.AppendString(ExcelFormatting.Format(" <patternFill patternType=\"{0}\">",fill.PatternType));xml.AppendString(ExcelFormatting.BuildColorElement("fgColor",fill.FgColor));xml.AppendString(ExcelFormatting.BuildColorElement("bgColor",fill.BgColor));xml.AppendString("</patternFill>");xml.AppendString(fill.RawXml);xml.AppendString("</fill>");}
return (object)xml.ToText() as string;}
}internal sealed class Fill{public string PatternType="none";public string FgColor="auto=;indexed=;rgb=;tint=;theme=";public string BgColor="auto=;indexed=;rgb=;tint=;theme=";public string RawXml="";public bool Matches(Fill other){if(other==null){return false;}
// Pattern type, both colors and the raw markup must all agree for two fills to count as the same
// entry.
return TextHelper2.Matches<string,string>(FgColor,other.FgColor,866,853)&&TextHelper2.Matches<string,string>(BgColor,other.BgColor,49,6)&&TextHelper2.Matches<string,string>(PatternType,other.PatternType,870,849)&&RawXml.Equals(other.RawXml);}
/// <summary>
/// Each one- or two-letter property reads and writes the descriptively named field beside it, so
/// code using either name works on the same storage.
/// </summary>
internal sealed class FillBuilder{internal IConnectionWriter Writer;internal string Name;internal string Value;internal string Prefix;internal string Uri;internal string Type;internal string Label;internal int Index;internal int Count;internal int Depth;internal int Level;internal AtomFeed2 Feed;internal ElementList Entries;internal ElementList Links;internal AtomEntry Entry;internal bool IsOpen;internal FillBuilder(){}/* the names ODataClient reads and sets these by, in the same order */internal IConnectionWriter b{get{return Writer;}set{Writer=value;}}internal string N{get{return Name;}set{Name=value;}}internal string F{get{return Value;}set{Value=value;}}internal string c{get{return Prefix;}set{Prefix=value;}}internal string J{get{return Uri;}set{Uri=value;}}internal string t{get{return Type;}set{Type=value;}}internal string W{get{return Label;}set{Label=value;}}internal int Y{get{return Index;}set{Index=value;}}internal int k{get{return Count;}set{Count=value;}}internal int u{get{return Depth;}set{Depth=value;}}internal int e{get{return Level;}set{Level=value;}}internal AtomFeed2 S{get{return Feed;}set{Feed=value;}}internal ElementList Q{get{return Entries;}set{Entries=value;}}internal ElementList V{get{return Links;}set{Links=value;}}internal AtomEntry R{get{return Entry;}set{Entry=value;}}internal bool a{get{return IsOpen;}set{IsOpen=value;}}}
}internal sealed class BorderList{private CertificateBody.BorderHolder holder;public BorderList(){holder.h=new ElementList();}
/// <summary>
/// Builds one side element: an opening tag with the style attribute, the color element from
/// BuildColorElement, and a closing tag made from the same name.
/// </summary>
private string BuildSide(string name,string style,string color){TextBuffer3 xml=new TextBuffer3();xml.AppendString(ExcelFormatting.Format("<{0} style=\"{1}\">",(object)name,(object)style));xml.AppendString(ExcelFormatting.BuildColorElement("color",color));xml.AppendString(TransferPump.ReplaceText<string,string,string>("</",name,">",'Ł','Ŋ'));return (object)xml.ToText() as string;}
/// <summary>
/// Border entries are kept in holder.h, and every list operation below goes through that field.
/// </summary>
public void Add(Border border){SessionHandler.CollectState<ArrayList,object>(holder.h,border,106,15);}
/// <summary>
/// Matches compares the four sides, diagonal markup and the three flags; on no match the border is
/// appended through CollectState and the last index is returned.
/// </summary>
public int IndexOf(Border border){for(int i=0;i<holder.h.GetCount();i++){if(((Border)holder.h.GetItem(i)).Matches(border)){return i;}}
SessionHandler.CollectState<ArrayList,object>(holder.h,border,517,608);return holder.h.GetCount()-1;}
public object ItemAt(int index){object item=holder.h.GetItem(index);return item;}
public void Clear(){ListClearer.ClearList<ArrayList>(holder.h,'5','f');}
public int GetCount(){int count=holder.h.GetCount();return count;}
/// <summary>
/// The diagonalDown, diagonalUp and outline attributes are written only when their flag is true, so
/// a plain border opens as a bare border tag.
/// </summary>
public string BuildXml(){TextBuffer3 xml=new TextBuffer3();for(int i=0;i<holder.h.GetCount();i++){Border border=(Border)holder.h.GetItem(i);xml.AppendString("<border");if(border.DiagonalDown){xml.AppendString(" diagonalDown=\"1\"");}
if(border.DiagonalUp){xml.AppendString(" diagonalUp=\"1\"");}
if(border.Outline){xml.AppendString(" outline=\"1\"");}
// Sides are written in the fixed order left, right, top, bottom, then the Diagonal string is
// appended as raw markup before the closing tag.
xml.AppendString(">");xml.AppendString(BuildSide("left",border.Left.Style,border.Left.Color));xml.AppendString(BuildSide("right",border.Right.Style,border.Right.Color));xml.AppendString(BuildSide("top",border.Top.Style,border.Top.Color));xml.AppendString(BuildSide("bottom",border.Bottom.Style,border.Bottom.Color));xml.AppendString(border.Diagonal);xml.AppendString("</border>");}
return (object)xml.ToText() as string;}
}internal sealed class Border{public BorderSide Left=null;public BorderSide Right=null;public BorderSide Top=null;public BorderSide Bottom=null;public string Diagonal="";public bool DiagonalUp=false;public bool Outline=false;public bool DiagonalDown=false;public Border(){Left=new BorderSide();Right=new BorderSide();Top=new BorderSide();Bottom=new BorderSide();}
/// <summary>
/// The constructor gives each side a fresh BorderSide, so the side-by-side comparison below can
/// call Matches on Left, Right, Top and Bottom without a null check on this border.
/// </summary>
public bool Matches(Border other){if(other==null){return false;}
return Left.Matches(other.Left)&&Right.Matches(other.Right)&&Top.Matches(other.Top)&&Bottom.Matches(other.Bottom)&&TextHelper2.Matches<string,string>(Diagonal,other.Diagonal,584,639)&&DiagonalUp==other.DiagonalUp&&DiagonalDown==other.DiagonalDown&&Outline==other.Outline;}
}internal sealed class BorderSide{public string Style="none";public string Color="auto=;indexed=;rgb=;tint=;theme=";
// The style and the color, as the style sheet reader calls them.
internal string i{get{return Style;}set{Style=value;}}internal string u{get{return Color;}set{Color=value;}}
/// <summary>
/// The two check values take no part; the other arguments are passed straight to
/// CryptExportPublicKeyInfo, and ref lets that call write into the caller's CERT_PUBLIC_KEY_INFO.
/// </summary>
internal static void ExportPublicKey(int length,System.IntPtr provider,int keySpec,ref nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO publicKeyInfo,int check1,int check2){nsoftware.Sys.Internal.Public.CertMgrLib.CryptExportPublicKeyInfo(length,provider,keySpec,ref publicKeyInfo);}
/// <summary>
/// A side matches another only when both style and color agree; a null side never matches.
/// </summary>
public bool Matches(BorderSide other){if(other==null){return false;}
return TextHelper2.Matches<string,string>(Style,other.Style,799,808)&&TextHelper2.Matches<string,string>(Color,other.Color,140,187);}
}internal sealed class CellFormatList{public ElementList items;public CellFormatList(){items=new ElementList();}
/// <summary>
/// Formats are stored as given, and BuildXml later asks each one to write itself in this order.
/// </summary>
public void Add(CellFormat format){SessionHandler.CollectState<ArrayList,object>(items,format,510,411);}
/// <summary>
/// The search runs through CellFormat.Matches; with no match, the format is appended through
/// CollectState and the last index is returned.
/// </summary>
public int IndexOf(CellFormat format){for(int i=0;i<items.GetCount();i++){if(((CellFormat)items.GetItem(i)).Matches(format)){return i;}}
SessionHandler.CollectState<ArrayList,object>(items,format,180,209);return items.GetCount()-1;}
public object ItemAt(int index){object item=items.GetItem(index);return item;}
public void Clear(){ListClearer.ClearList<ArrayList>(items,'ǅ','Ɩ');}
public int GetCount(){int count=items.GetCount();return count;}
/// <summary>
/// Serialization is delegated to CellFormat.WriteXml, which appends into the shared buffer.
/// </summary>
public string BuildXml(){TextBuffer3 xml=new TextBuffer3();for(int i=0;i<items.GetCount();i++){CellFormat format=(CellFormat)items.GetItem(i);format.WriteXml(xml);}
return (object)xml.ToText() as string;}
}internal sealed class CellFormat{public string NumFmtId="";public string FontId="";public string FillId="";public string BorderId="";public string XfId="";public bool Unlocked=false;public bool QuotePrefix=false;public bool ApplyNumberFormat=false;public bool ApplyFont=false;public bool ApplyFill=false;public bool ApplyBorder=false;public bool ApplyAlignment=false;public bool PivotButton=false;public bool WrapText=false;public bool JustifyLastLine=false;public bool ShrinkToFit=false;public string TextRotation="";public string Horizontal="";public string Vertical="";public string Indent="";public string RelativeIndent="";public string ReadingOrder="";public string ChildXml="";public string ExtraXml="";public CellFormat(){NumFmtId="0";FillId="0";FontId="0";BorderId="0";}
/// <summary>
/// XfId, Unlocked, QuotePrefix, PivotButton and the apply flags are not compared, so formats
/// differing only in those fields count as equal and IndexOf returns the earlier one.
/// </summary>
public bool Matches(CellFormat other){if(other==null){return false;}
return TextHelper2.Matches<string,string>(NumFmtId,other.NumFmtId,861,874)&&TextHelper2.Matches<string,string>(FontId,other.FontId,996,979)&&TextHelper2.Matches<string,string>(FillId,other.FillId,476,491)&&TextHelper2.Matches<string,string>(BorderId,other.BorderId,500,451)&&TextHelper2.Matches<string,string>(TextRotation,other.TextRotation,521,574)&&WrapText==other.WrapText&&JustifyLastLine==other.JustifyLastLine&&ShrinkToFit==other.ShrinkToFit&&TextHelper2.Matches<string,string>(Indent,other.Indent,575,520)&&TextHelper2.Matches<string,string>(RelativeIndent,other.RelativeIndent,241,198)&&TextHelper2.Matches<string,string>(ReadingOrder,other.ReadingOrder,203,252)&&TextHelper2.Matches<string,string>(ChildXml,other.ChildXml,187,140)&&ExtraXml.Equals(other.ExtraXml)&&Horizontal.Equals(other.Horizontal)&&Vertical.Equals(other.Vertical);}
/// <summary>
/// The apply flags become attributes only when true.
/// </summary>
public void WriteXml(TextBuffer3 xml){xml.AppendString("<xf");if(ApplyNumberFormat){xml.AppendString(" applyNumberFormat=\"1\"");}
if(ApplyFont){xml.AppendString(" applyFont=\"1\"");}
if(ApplyFill){xml.AppendString(" applyFill=\"1\"");}
if(ApplyBorder){xml.AppendString(" applyBorder=\"1\"");}
if(ApplyAlignment){xml.AppendString(" applyAlignment=\"1\"");}
// The four ids are always written; the constructor's "0" defaults mean a fresh format points at id
// 0 for font, fill, border and number format, and xfId is added only when set.
xml.AppendString(ExcelFormatting.Format(" fontId=\"{0}\" fillId=\"{1}\" borderId=\"{2}\" numFmtId=\"{3}\"",(object)FontId,(object)FillId,(object)BorderId,(object)NumFmtId));if(!TextHelper2.Matches<string,string>(XfId,"",622,601)){xml.AppendString(TransferPump.ReplaceText<string,string,string>(" xfId=\"",XfId,"\"",'̳','̸'));}
// The alignment child is written only when ApplyAlignment is set; with it off, values in
// Horizontal, Vertical and the other alignment fields are not written.
xml.AppendString(">");if(ApplyAlignment){xml.AppendString("<alignment ");if(!TextHelper2.Matches<string,string>(Horizontal,"",250,205)){xml.AppendString(TransferPump.ReplaceText<string,string,string>(" horizontal=\"",Horizontal,"\"",'\u034F','\u0344'));}
if(!TextHelper2.Matches<string,string>(Vertical,"",626,581)){xml.AppendString(TransferPump.ReplaceText<string,string,string>(" vertical=\"",Vertical,"\"",'\u034F','\u0344'));}
if(!TextHelper2.Matches<string,string>(TextRotation,"",642,693)){xml.AppendString(TransferPump.ReplaceText<string,string,string>(" textRotation=\"",TextRotation,"\"",'Ï','Ä'));}
if(WrapText){xml.AppendString(" wrapText=\"1\"");}
if(!TextHelper2.Matches<string,string>(Indent,"",30,41)){xml.AppendString(TransferPump.ReplaceText<string,string,string>(" indent=\"",Indent,"\"",'\u0383','Έ'));}
if(!TextHelper2.Matches<string,string>(RelativeIndent,"",605,618)){xml.AppendString(TransferPump.ReplaceText<string,string,string>(" relativeIndent=\"",RelativeIndent,"\"",'ʄ','ʏ'));}
if(JustifyLastLine){xml.AppendString(" justifyLastLine=\"1\"");}
if(ShrinkToFit){xml.AppendString(" shrinkToFit=\"1\"");}
// Like the other string attributes, readingOrder is skipped when empty.
if(!ReadingOrder.Equals("")){xml.AppendString(" readingOrder=\""+ReadingOrder+"\"");}
xml.AppendString("/>");}
// ChildXml and then ExtraXml are appended after the alignment part, keeping preserved child markup
// in the order it was stored.
xml.AppendString(ChildXml);xml.AppendString(ExtraXml);xml.AppendString("");}
}internal sealed class NumberFormatList{private ElementList formats;public NumberFormatList(){formats=new ElementList();}
/// <summary>
/// An empty FormatCode is filled from the built-in code table for the id, when that table returns a
/// string.
/// </summary>
public void Add(NumberFormat format){if(EncodeStream.GetStringLength<string>(format.FormatCode,195,244)==0){object code=StyleSheetSerializer.GetBuiltInFormatCode(format.NumFmtId);if(code as string!=null){format.FormatCode=(string)code;}}
// A non-empty id is parsed, and StyleSheetSerializer.cacheLimit is raised to it when larger;
// adding ids 164 and then 170 leaves cacheLimit at least 170.
if(!TextHelper2.Matches<string,string>(format.NumFmtId,"",993,982)){int id=NumberParser.ParseIntValue<string>(format.NumFmtId,864,817);if(id>StyleSheetSerializer.cacheLimit){StyleSheetSerializer.cacheLimit=id;}}
formats.Add((object)format);}
/// <summary>
/// An empty code and the code "0" both map to id "0" without touching the list.
/// </summary>
public string GetOrAddId(NumberFormat format){if(TextHelper2.Matches<string,string>(format.FormatCode,"",240,199)||TextHelper2.Matches<string,string>(format.FormatCode,"0",579,628)){return "0";}
// Built-in codes are checked before the custom list, so a code the built-in table knows never gets
// a custom entry.
object builtInId=StyleSheetSerializer.FindBuiltInFormatId(format.FormatCode);if(builtInId as string!=null){return (string)builtInId;}
// A custom format with the same code reuses that entry's id, so repeated requests for one code
// yield one id.
for(int i=0;i<formats.GetCount();i++){NumberFormat existing=(NumberFormat)formats.GetItem(i);if(TextHelper2.Matches<string,string>(existing.FormatCode,format.FormatCode,540,555)){return existing.NumFmtId;}}
// A format without an id takes the current cacheLimit and advances it; with cacheLimit at 200, the
// format gets the id made from 200 and cacheLimit becomes 201.
if(TextHelper2.Matches<string,string>(format.NumFmtId,"",234,221)){format.NumFmtId=MelmeTro.BeldeVio.Profile.ToStringOf<object,object>((object)StyleSheetSerializer.cacheLimit,"",965,968);StyleSheetSerializer.cacheLimit++;}
formats.Add((object)format);return format.NumFmtId;}
/// <summary>
/// Maps an id to its format code, returning "0" for an empty id.
/// </summary>
public string FindId(string id){if(TextHelper2.Matches<string,string>(id,"",255,200)){return "0";}
object builtInCode=StyleSheetSerializer.GetBuiltInFormatCode(id);if(builtInCode as string!=null){return (string)builtInCode;}
// Built-in codes win over stored ones; otherwise the first stored format whose id matches supplies
// the code.
for(int i=0;i<formats.GetCount();i++){NumberFormat existing=(NumberFormat)formats.GetItem(i);if(TextHelper2.Matches<string,string>(existing.NumFmtId,id,784,807)){return existing.FormatCode;}}
// An id found in neither place falls back to the code "0".
return "0";}
public void Clear(){ListClearer.ClearList<ArrayList>(formats,'Õ','\u0086');}
public int GetCount(){int count=formats.GetCount();return count;}
/// <summary>
/// One numFmt element per stored format, in insertion order, with the id and the code written as
/// given.
/// </summary>
public string BuildXml(){TextBuffer3 xml=new TextBuffer3();for(int i=0;i<formats.GetCount();i++){xml.AppendString(ExcelFormatting.Format("<numFmt numFmtId=\"{0}\" formatCode=\"{1}\" />",(object)((NumberFormat)formats.GetItem(i)).NumFmtId,(object)((NumberFormat)formats.GetItem(i)).FormatCode));}
return (object)xml.ToText() as string;}
internal sealed class NumFmtInfo{internal string FormatCode;internal string Name;internal int Id;internal NumFmtInfo(){}}
}internal sealed class NumberFormat{public string NumFmtId="";public string FormatCode="";public NumberFormat(string numFmtId,string formatCode){NumFmtId=numFmtId;FormatCode=formatCode;}
/// <summary>
/// Two number formats match only when both the id and the format code agree.
/// </summary>
public bool Matches(NumberFormat other){if(other==null){return false;}
return TextHelper2.Matches<string,string>(NumFmtId,other.NumFmtId,511,456)&&TextHelper2.Matches<string,string>(FormatCode,other.FormatCode,42,29);}
internal sealed class NumFormatCache{internal List<object[]> Records;internal string[] Headers;internal Dictionary<string,object> Lookup;internal Dictionary<string,object> Index;internal int Total;internal bool IsReady;internal int Revision;internal string[] Names;internal NumFormatCache(){}}
}
}
