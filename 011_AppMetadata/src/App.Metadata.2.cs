/*
 * Reads a spreadsheet package. ExcelWorkbook opens a zip through ZipPackage and feeds the workbook
 * XML to a parser whose event methods it implements; those events build the sheet list, the
 * defined names and an ordered list of raw parts. It then loads relationships, shared strings,
 * content types and the styles part, and it can write the workbook XML or a single sheet back into
 * the package. FormulaTokenReader splits formula text into tokens, one per ReadToken call, and
 * SheetRange holds a sheet with a row span and a column. SharedStringTable fills an index-ordered
 * string list from its own parser's callbacks. Those callbacks share fields across calls, such as
 * textBuffer, currentName and inText, so the order in which events arrive matters.
 */
namespace App.Metadata
{
/// <summary>
/// Cursor over formula text. position is where the last token starts and length is its size, so
/// each ReadToken call first moves past the previous token.
/// </summary>
internal sealed class FormulaTokenReader
{
private string text;
private int position = 0;
private int length = 0;
/// <summary>
/// Holds the character the scanner last tested. It is cleared to '\0' at the start of each
/// ReadToken call.
/// </summary>
private char current;
public FormulaTokenReader() : this("")
{
}
public FormulaTokenReader(string text)
{
this.Reset(text);
}
/// <summary>
/// Replaces the text and zeroes both position and length, so the next ReadToken call starts
/// scanning at the first character.
/// </summary>
public void Reset(string text)
{
this.text = text;
position = 0;
this.length = 0;
}
/// <summary>
/// With length at zero, the next ReadToken call does not advance, so it returns the same token
/// again.
/// </summary>
public void ClearLength()
{
this.length = 0;
}
/// <summary>
/// Start index of the token most recently returned. After ReadToken returns null, it is at or past
/// the end of the text.
/// </summary>
public int GetPosition()
{
int result = position;
return result;
}
/// <summary>
/// Returns null when only characters accepted by StringUtil.uv remain. Otherwise the first
/// character picks the case: a delimiter is a one-character token; a non-empty result from uD, or
/// else from ux, sets the length; '.' or a uY character starts the numeric-style scan; a double
/// quote starts a string literal; a single quote starts a quoted name; anything else goes to
/// ReadReferenceTail. Every non-null token is at least one character long, so repeated calls always
/// make progress.
/// </summary>
public string ReadToken()
{
current = '\0';
// Moves past the previous token. The step is zero after Reset or ClearLength.
position += this.length;
while (position < this.text.Length && StringUtil.uv(this.text[position]))
{
position++;
}
if ((position >= this.text.Length))
{
return null;
}
else
{
// The new token's length is built up from zero by whichever branch below matches.
this.length = 0;
if (this.IsDelimiter(this.text[position]))
{
this.length = 1;
}
else
{
// uD is tried on the remaining text first. ux is tried only when uD gives an empty result, and a
// non-empty result from either sets the token length.
string op = StringUtil.uD(StringHelper.uS(this.text, position));
string word = op;
if (op.Length <= 0)
{
word = StringUtil.ux(StringHelper.uS(this.text, position));
}
if (word.Length > 0)
{
this.length = word.Length;
}
else
{
// The scan takes a run of uY characters, then at most one '.', then an optional ':' part read like
// a reference tail, then more uY characters, an optional exponent, and a final uY run.
if ((current = this.text[position]) == '.' || StringUtil.uY(current))
{
this.length++;
while ((position + this.length < this.text.Length) && StringUtil.uY(this.text[position + this.length]))
{
this.length++;
}
if ((position + this.length < this.text.Length) && (this.text[position + this.length] == '.'))
{
this.length++;
}
if ((position + this.length < this.text.Length) && (this.text[position + this.length] == ':'))
{
this.length++;
// The ':' part stops at the end of the text, at a delimiter, or where uD gives a non-empty result.
// A '[' is taken together with a '+' or '-' that follows it, so the sign is never tested by uD.
while ((position + this.length < this.text.Length) && StringUtil.uD(StringHelper.uS(this.text, position + this.length)).Length <= 0 && !this.IsDelimiter(this.text[position + this.length]))
{
this.length++;
if ((position + this.length < this.text.Length) && (this.text[position + this.length] == '['))
{
this.length++;
if ((position + this.length < this.text.Length) && ((current = this.text[position + this.length]) == '+' || current == '-'))
{
this.length++;
}
}
}
}
while ((position + this.length < this.text.Length) && StringUtil.uY(this.text[position + this.length]))
{
this.length++;
}
// Only an uppercase 'E' counts as the exponent mark, and it may be followed by one sign.
if ((position + this.length < this.text.Length) && (this.text[position + this.length] == 'E'))
{
this.length++;
if ((position + this.length < this.text.Length) && ((this.text[position + this.length] == '+') || this.text[position + this.length] == '-'))
{
this.length++;
}
}
while ((position + this.length < this.text.Length) && StringUtil.uY(this.text[position + this.length]))
{
this.length++;
}
}
else
{
// String literal. A doubled quote stays inside the token. For the six characters "a""b", the
// length goes 1, 2, then 4 across the doubled quote, 5, and 6 with the closing quote. An
// unterminated literal runs to the end of the text.
if ((current = this.text[position]) == '"')
{
this.length++;
// The lookahead needs an index two past the quote. A doubled quote is stepped over as one unit
// only when at least one more character follows the pair.
while ((position + this.length < this.text.Length) && (this.text[position + this.length] != '"' || (position + this.length + 2 < this.text.Length && this.text[position + this.length + 1] == '"')))
{
this.length += (this.text[position + this.length] == '"') ? 2 : 1;
}
if ((position + this.length < this.text.Length) && (this.text[position + this.length] == '"'))
{
this.length++;
}
}
else
{
// Quoted name. It uses the same doubled-quote rule and then keeps taking characters while uD is
// empty, ue accepts the character and it is not a delimiter. A following '!' hands the rest of the
// token to ReadReferenceTail.
if ((current = this.text[position]) == '\'')
{
this.length++;
while ((position + this.length < this.text.Length) && (this.text[position + this.length] != '\'' || (position + this.length + 2 < this.text.Length && this.text[position + this.length + 1] == '\'')))
{
this.length += (this.text[position + this.length] == '\'') ? 2 : 1;
}
if ((position + this.length < this.text.Length) && (this.text[position + this.length] == '\''))
{
this.length++;
}
while ((position + this.length < this.text.Length) && StringUtil.uD(StringHelper.uS(this.text, position + this.length)).Length <= 0 && StringUtil.ue(this.text[position + this.length]) && !this.IsDelimiter(this.text[position + this.length]))
{
this.length++;
if ((position + this.length < this.text.Length) && (this.text[position + this.length] == '['))
{
this.length++;
if ((position + this.length < this.text.Length) && ((current = this.text[position + this.length]) == '+' || current == '-'))
{
this.length++;
}
}
}
if ((position + this.length < this.text.Length) && (this.text[position + this.length] == '!'))
{
this.ReadReferenceTail();
}
}
else
{
// The first character has already failed both the delimiter test and the uD test, so
// ReadReferenceTail takes at least this one character.
this.ReadReferenceTail();
}
}
}
}
}
// The token runs from position to position + length. Both bounds are passed to StringHelper.L.
string token = StringHelper.L(this.text, position, position + this.length);
return token;
}
}
/// <summary>
/// Extends length from its current value. It stops at the end of the text, at a delimiter, or where
/// uD on the remaining text is non-empty. A '[' and a directly following '+' or '-' are consumed
/// together.
/// </summary>
private void ReadReferenceTail()
{
while ((position + this.length < this.text.Length) && StringUtil.uD(StringHelper.uS(this.text, position + this.length)).Length <= 0 && !this.IsDelimiter(this.text[position + this.length]))
{
this.length++;
if ((position + this.length < this.text.Length) && (this.text[position + this.length] == '['))
{
this.length++;
if ((position + this.length < this.text.Length) && ((current = this.text[position + this.length]) == '+' || current == '-'))
{
this.length++;
}
}
}
}
/// <summary>
/// Only ( ) { } ; , and a plain space count as delimiters. A tab, for example, does not.
/// </summary>
private bool IsDelimiter(char value)
{
if ((value != '(' && value != ')' && value != '{' && value != '}' && value != ';' && value != ',' && value != ' '))
{
return false;
}
else
{
return true;
}
}
}
/// <summary>
/// Holds a sheet, a start row, an end row and a column, all fixed by the constructor. Nothing
/// checks that startRow is not greater than endRow.
/// </summary>
internal sealed class SheetRange
{
private int startRow;
private int endRow;
private int column;
private Worksheet sheet;
public SheetRange(Worksheet sheet, int startRow, int endRow, int column)
{
this.sheet = sheet;
this.startRow = startRow;
this.endRow = endRow;
this.column = column;
}
public int StartRow()
{
int result = this.startRow;
return result;
}
public int EndRow()
{
int result = this.endRow;
return result;
}
public int Column()
{
int result = this.column;
return result;
}
public Worksheet Sheet()
{
Worksheet result = sheet;
return result;
}
}
/// <summary>
/// Holds the state parsed from one workbook part. It acts as the event sink of its own parser, so
/// LoadWorkbookPart drives StartElement and EndElement. Reset clears all of this state before each
/// OpenFile call.
/// </summary>
internal sealed class ExcelWorkbook : nsoftware.BribeNex.IEXMLpEvents
{
private ItemList<Worksheet> sheets = new ItemList<Worksheet>();
/// <summary>
/// Keys are upper-cased names, which makes every lookup case-insensitive. Each value keeps the name
/// as it was given.
/// </summary>
private MelmeTro.ExcelOps.calc.MyHashtable<string, NamedReference> definedNames = new MelmeTro.ExcelOps.calc.MyHashtable<string, NamedReference>();
private nsoftware.BribeNex.XmlParser parser = null;
/// <summary>
/// Workbook elements kept in document order. BuildWorkbookXml writes them back in this order, so
/// the order must be preserved.
/// </summary>
private ItemList<XmlPart> parts = new ItemList<XmlPart>();
private CalcEngine calcEngine;
private ScanOptions settings;
private PackageRelationships relationships = new PackageRelationships();
private SharedStringTable sharedStrings = new SharedStringTable();
private ContentTypesPart contentTypes = new ContentTypesPart();
private StylesReader styles = new StylesReader();
private ZipPackage package;
private PackageXmlReader packageReader;
/// <summary>
/// Name of the definedName element being read. It is set at that element's start tag and used at
/// its end tag.
/// </summary>
private string currentName;
private CalcOptions options;
/// <summary>
/// Changed only by ParseOptions and not cleared by Reset. While it is false, OpenFile stops before
/// reading the sheet parts.
/// </summary>
private bool loadSheets = false;
private TextBuilder textBuffer = new TextBuilder();
/// <summary>
/// calcEngine must exist before Reset runs, because Reset calls ResetCaches on it. Errors from
/// SetSheetCount are swallowed, so a negative count leaves zero sheets.
/// </summary>
public ExcelWorkbook(int sheetCount)
{
calcEngine = new CalcEngine(this);
this.Reset();
try
{
this.SetSheetCount(sheetCount);
}
catch {}
}
public ExcelWorkbook() : this(1)
{
}
/// <summary>
/// package is set to null here, so SaveWorkbook and SaveSheet throw until OpenFile has run again.
/// </summary>
private void Reset()
{
calcEngine.ResetCaches();
settings = new ScanOptions();
parser = new nsoftware.BribeNex.XmlParser((nsoftware.BribeNex.IEXMLpEvents)this);
parser.Reset();
parser.SelectText("CacheContent=false");
parser.SetOption(false);
parts.Clear();
sheets.Clear();
definedNames.Clear();
sharedStrings.ResetState();
relationships.Reset();
contentTypes.Reset();
styles.Reset();
package = null;
}
public void SetOptions(CalcOptions options)
{
this.options = options;
calcEngine.SetWorkbook(options);
}
/// <summary>
/// A negative count throws OperationCode104. Growing from 1 to 3 adds two sheets: one is given
/// NN(2) and the name "Sheet2", the other NN(3) and "Sheet3". Shrinking removes sheets from the
/// end.
/// </summary>
public void SetSheetCount(int count)
{
if ((count >= 0) == false)
{
throw new CalcException(CalcEngine.OperationCode104, "Invalid count.");
}
if (count < sheets.Nu())
{
while (sheets.Nu() > count)
{
sheets.RemoveAt(sheets.Nu() - 1);
}
}
else
{
while (count > sheets.Nu())
{
Worksheet sheet = new Worksheet(this);
sheets.Add(sheet);
sheet.NN(sheets.Nu());
sheet.uZ(string.Concat((object)"Sheet", (object)sheets.Nu()));
}
}
}
public int GetSheetCount()
{
int count = sheets.Nu();
return count;
}
/// <summary>
/// The index is zero-based. With three sheets, an index of 3 throws 105 and -1 throws 110. Any
/// index throws 110 when there are no sheets.
/// </summary>
public Worksheet GetSheet(int index)
{
if ((sheets.Nu() != 0 && index >= 0) == false)
{
throw new CalcException(CalcEngine.OperationCode110, "Invalid operation.");
}
if ((index < sheets.Nu()) == false)
{
throw new CalcException(CalcEngine.OperationCode105, string.Concat((object)"Index out of range. Index must be between 0 to ", (object)sheets.Nu()));
}
Worksheet sheet = sheets.uk(index);
return sheet;
}
/// <summary>
/// Returns null only when StringUtil.Nq(name) is true. Otherwise both sides are lower-cased before
/// comparing, and when no sheet matches, a CalcException 116 is thrown rather than null returned.
/// </summary>
public Worksheet FindSheet(string name)
{
if (StringUtil.Nq(name))
{
return null;
}
else
{
for (int index = 0; index < sheets.Nu(); index++)
{
Worksheet sheet = sheets.uk(index);
if (sheet.NY().ToLower().Equals(name.ToLower()))
{
return sheet;
}
}
throw new CalcException(CalcEngine.OperationCode116, "The specified sheet [" + name + "] could not be found.");
}
}
/// <summary>
/// Same effect as calling SetRecalcMode(false).
/// </summary>
public void DisableRecalc()
{
calcEngine.Calculate(false);
}
public void SetRecalcMode(bool recalc)
{
calcEngine.Calculate(recalc);
}
/// <summary>
/// Upper-cases the name before lookup, so "Total" and "TOTAL" find the same entry. Returns null
/// when there is no match.
/// </summary>
internal NamedReference FindDefinedName(string name)
{
if (StringUtil.Nq(name))
{
return null;
}
else
{
string key = name.ToUpper();
if (definedNames.ContainsKey(key))
{
return definedNames.Get(key);
}
else
{
return null;
}
}
}
/// <summary>
/// Only a RangeOperation or a CellReference target is evaluated, at row and column 0 with a null
/// context. Any other target kind, or an unknown name, gives CellRange.Invalid.
/// </summary>
public CellRange GetDefinedNameValue(string name)
{
NamedReference reference = this.FindDefinedName(name);
CellRange range = CellRange.Invalid;
if ((reference != null))
{
Formula2 target = reference.GetTarget();
if ((object)target is RangeOperation)
{
range = ((RangeOperation)(object)target).Evaluate(0, 0, null);
}
else
{
if ((object)target is CellReference)
{
range = ((CellReference)(object)target).Evaluate(0, 0, null);
}
}
}
CellRange result = range;
return result;
}
/// <summary>
/// The array follows the order of Keys(). Each Name keeps its original casing, and each Value is
/// the target formatted at 0,0 with the current settings.
/// </summary>
public MelmeTro.ExcelOps.calc.DefinedName[] GetDefinedNames()
{
MelmeTro.ExcelOps.calc.DefinedName[] names = new MelmeTro.ExcelOps.calc.DefinedName[definedNames.Size()];
int index = 0;
foreach (string key in definedNames.Keys())
{
NamedReference reference = definedNames.Get(key);
MelmeTro.ExcelOps.calc.DefinedName definedName = new MelmeTro.ExcelOps.calc.DefinedName();
definedName.Name = reference.GetName();
definedName.Value = reference.GetTarget().FormatText(0, 0, settings);
names[index++] = definedName;
}
MelmeTro.ExcelOps.calc.DefinedName[] result = names;
return result;
}
/// <summary>
/// Looks the index up in the shared string table. An index at or past that table's count returns
/// EmptyName.
/// </summary>
public string GetSheetName(int index)
{
string name;
if ((index < sharedStrings.GetCount()) == false)
{
name = EmptyName;
}
else
{
name = sharedStrings.GetString(index);
}
return name;
}
/// <summary>
/// Only the "LoadSheet" setting is acted on; other names are ignored. It must be called before
/// OpenFile to affect sheet loading.
/// </summary>
public void ParseOptions(string option)
{
ConfigSetting setting = new ConfigSetting(option);
if (setting.MatchesName("LoadSheet"))
{
loadSheets = setting.GetBoolValue();
}
}
internal MelmeTro.ExcelOps.calc.MyHashtable<string, NamedReference> GetDefinedNameTable()
{
MelmeTro.ExcelOps.calc.MyHashtable<string, NamedReference> table = definedNames;
return table;
}
/// <summary>
/// The formula is parsed at 0,0 with strict mode switched off, and the caller's strict mode is
/// restored afterwards. A duplicate key throws 118 before anything is stored unless replace is
/// true, in which case the old entry is removed first.
/// </summary>
public void AddDefinedName(string name, string formula, bool replace)
{
bool strictMode = this.GetSettings().GetStrictMode();
this.GetSettings().SetStrictMode(false);
Formula2 target = calcEngine.GetDependencyTracker().W(0, 0, this, formula);
this.GetSettings().SetStrictMode(strictMode);
target.Refresh();
string key = name.ToUpper();
if (definedNames.ContainsKey(key))
{
if ((replace) == false)
{
throw new CalcException(CalcEngine.OperationCode118, "You cannot add two named ranges with the same name.");
}
definedNames.Remove(key);
}
definedNames.Put(key, new NamedReference(name, target));
}
/// <summary>
/// Case-insensitive. Does nothing when the name is absent.
/// </summary>
public void RemoveDefinedName(string name)
{
if (definedNames.ContainsKey(name.ToUpper()))
{
definedNames.Remove(name.ToUpper());
}
}
public ScanOptions GetSettings()
{
ScanOptions result = settings;
return result;
}
internal CalcEngine GetCalcEngine()
{
CalcEngine result = calcEngine;
return result;
}
public void RegisterFunction(MelmeTro.ICustomFunction function)
{
calcEngine.GetChainState().uI(function);
}
/// <summary>
/// True only when settings.readOnly is set and calcQueue.K() is zero. BuildWorkbookXml uses this to
/// decide how calcCompleted is written.
/// </summary>
internal bool HasCompletedCalc()
{
bool completed = settings.readOnly && calcEngine.calcQueue.K() == 0;
return completed;
}
/// <summary>
/// Returns the same StylesReader that LoadCalcChain fills.
/// </summary>
internal StylesReader GetCalcChain()
{
StylesReader result = styles;
return result;
}
/// <summary>
/// Each type found is created through its parameterless constructor and registered. When
/// GetAutoDetect is true, a failing type is skipped and loading continues; otherwise the first
/// failure throws 122 with that type's name.
/// </summary>
public void LoadFunctions(string assemblyName)
{
ItemList<System.Type> types = this.FindFunctionTypes(assemblyName);
ItemEnumerator<System.Type> enumerator = types.uZ();
try
{
while (enumerator.MoveNext())
{
System.Type type = enumerator.Current;
string typeName = type.Name;
try
{
object instance = System.Activator.CreateInstance(type);
this.RegisterFunction((MelmeTro.ICustomFunction)instance);
}
catch (System.Exception ex)
{
if (!settings.GetAutoDetect())
{
throw new CalcException(CalcEngine.OperationCode122, string.Concat("Failed to load formula: [", typeName, "]. Detail: ", Utility.GetExceptionMessage(ex)));
}
}
}
}
finally
{
if (!(enumerator == null))
{
((System.IDisposable)enumerator).Dispose();
}
}
}
/// <summary>
/// A null or empty name gives an empty list. A missing assembly throws inside the try block, and
/// the catch turns it into the "Failed to read" error. With GetAutoDetect true, the catch returns
/// the empty list instead.
/// </summary>
private ItemList<System.Type> FindFunctionTypes(string assemblyName)
{
ItemList<System.Type> types = new ItemList<System.Type>();
try
{
if (assemblyName != null && (assemblyName.Length > 0))
{
System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadWithPartialName(assemblyName);
if ((object)assembly == null)
{
throw new CalcException(CalcEngine.OperationCode122, "Unable to load the assembly [" + assemblyName + "].");
}
// Every concrete type assignable to ICustomFunction is picked up; interfaces and abstract types
// are skipped.
if ((object)assembly != null)
{
System.Type[] assemblyTypes = assembly.GetTypes();
for (int index = 0; index < assemblyTypes.Length; index++)
{
System.Type type = assemblyTypes[index];
if (typeof(MelmeTro.ICustomFunction).IsAssignableFrom(type) && !type.IsAbstract)
{
types.Add(type);
}
}
}
}
}
catch (System.Exception ex)
{
if (!settings.GetAutoDetect())
{
throw new CalcException(CalcEngine.OperationCode122, "Failed to read the formula extension: [" + assemblyName + "]. Detail: " + ex.Message);
}
}
ItemList<System.Type> result = types;
return result;
}
/// <summary>
/// The order matters. Parsing the workbook part fills sheets, their relationship ids and parts.
/// Relationships must be loaded before the shared strings, the styles part and the sheets, because
/// those parts are located through it.
/// </summary>
public void OpenFile(string fileName)
{
this.Reset();
package = new ZipPackage(fileName);
this.LoadWorkbookPart();
this.LoadRelationships();
this.LoadSharedStrings();
this.LoadContentTypes();
this.LoadCalcChain();
if ((loadSheets) == false)
{
return;
}
ItemEnumerator<Worksheet> enumerator = sheets.uZ();
try
{
while (enumerator.MoveNext())
{
Worksheet sheet = enumerator.Current;
this.LoadSheet(sheet);
}
}
finally
{
if (!(enumerator == null))
{
((System.IDisposable)enumerator).Dispose();
}
}
}
/// <summary>
/// Throws 200 without an open package. Any failure while building or writing the XML is rethrown as
/// 200 with the original message.
/// </summary>
public void SaveWorkbook()
{
if ((package != null) == false)
{
throw new CalcException(CalcEngine.OperationCode200, "You must open an Excel file first. ");
}
string xml = this.BuildWorkbookXml();
try
{
byte[] data = ToBytes(xml);
package.WriteEntry(WorkbookPath, data);
}
catch (System.Exception ex)
{
throw new CalcException(CalcEngine.OperationCode200, ex.Message);
}
}
/// <summary>
/// FindSheet throws for an unknown name before anything is written. For example, with three sheets
/// and "worksheets/sheet3.xml" already taken, fileNumber starts at 3 and moves to 4, which gives
/// the override "/xl/worksheets/sheet4.xml".
/// </summary>
public void SaveSheet(string name)
{
if ((package != null) == false)
{
throw new CalcException(CalcEngine.OperationCode200, "You must open an Excel file first. ");
}
Worksheet sheet = this.FindSheet(name);
string sheetXml = sheet.Nu();
try
{
byte[] data = ToBytes(sheetXml);
string relationshipId = sheet.ND();
// A sheet with no relationship id is new. It gets a relationship and a content-type override, and
// both parts are rewritten before the sheet is written. The file number starts at the current
// sheet count and skips numbers already used by other sheets.
if ((relationshipId != null) == false)
{
int fileNumber = sheets.Nu();
while (this.IsSheetTargetUsed(string.Concat((object)"worksheets/sheet", (object)fileNumber, (object)".xml")))
{
fileNumber++;
}
Relationship relationship = Relationship.Create(relationships.NextRelationshipId(), PackageRelationships.WorksheetRelType, string.Concat((object)"worksheets/sheet", (object)fileNumber, (object)".xml"), null);
sheet.Nc(relationship.Id);
relationships.AddRelationship(relationship);
ContentTypeItem contentType = ContentTypeItem.CreateOverride(string.Concat((object)"/xl/worksheets/sheet", (object)fileNumber, (object)".xml"), ContentTypeItem.WorksheetContentType, null);
contentTypes.AddEntry(contentType);
string relationshipsXml = relationships.ToXml();
package.WriteEntry(WorkbookRelsPath, ToBytes(relationshipsXml));
string contentTypesXml = contentTypes.ToXml();
package.WriteEntry(ContentTypesPath, ToBytes(contentTypesXml));
}
// New and existing sheets alike are written to "xl/" plus the relationship target, and AddEntry is
// then called with CalcChainPath.
Relationship sheetRelationship = relationships.GetRelationship(sheet.ND());
package.WriteEntry("xl/" + sheetRelationship.Target, data);
package.AddEntry(CalcChainPath);
}
catch (System.Exception ex)
{
throw new CalcException(CalcEngine.OperationCode200, ex.Message);
}
}
/// <summary>
/// Compares targets exactly and case-sensitively. Sheets with no id, or with an id that has no
/// relationship, are skipped.
/// </summary>
private bool IsSheetTargetUsed(string target)
{
for (int index = 0; index < sheets.Nu(); index++)
{
string id = sheets.uk(index).ND();
Relationship used = (id != null) ? relationships.GetRelationship(id) : null;
if (used != null && target.Equals(used.Target))
{
return true;
}
}
return false;
}
private static byte[] ToBytes(string text)
{
byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
byte[] result = data;
return result;
}
public void ReloadSheet(string name)
{
Worksheet sheet = this.FindSheet(name);
this.LoadSheet(sheet);
}
/// <summary>
/// Reads the part linked by the StylesRelType relationship into styles. When that relationship is
/// missing, nothing is loaded.
/// </summary>
public void LoadCalcChain()
{
Relationship relationship = relationships.FindByType(PackageRelationships.StylesRelType);
if ((relationship != null))
{
string path = "xl/" + relationship.Target;
byte[] data = package.ReadEntry(path);
this.LoadPart(styles, data);
}
}
private void LoadContentTypes()
{
byte[] data = package.ReadEntry(ContentTypesPath);
this.LoadPart(contentTypes, data);
}
private void LoadSharedStrings()
{
Relationship relationship = relationships.FindByType(PackageRelationships.SharedStringsRelType);
if ((relationship != null))
{
string path = "xl/" + relationship.Target;
byte[] data = package.ReadEntry(path);
this.LoadPart(sharedStrings, data);
}
}
private void LoadRelationships()
{
byte[] data = package.ReadEntry(WorkbookRelsPath);
this.LoadPart(relationships, data);
}
/// <summary>
/// packageReader must be set before the first ParseText call, because the parser's events reach
/// this class's handlers during that call. Any exception, including one from a handler, becomes
/// 201.
/// </summary>
private void LoadWorkbookPart()
{
byte[] data = package.ReadEntry(WorkbookPath);
try
{
packageReader = new PackageXmlReader(System.Text.Encoding.UTF8.GetString(data));
while (packageReader.Np())
{
parser.ParseText(packageReader.Ne());
}
}
catch (System.Exception)
{
throw new CalcException(CalcEngine.OperationCode201, "The xml data is not well formed.");
}
}
/// <summary>
/// A sheet whose id has no relationship is skipped without an error.
/// </summary>
private void LoadSheet(Worksheet sheet)
{
Relationship relationship = relationships.GetRelationship(sheet.ND());
if ((relationship != null))
{
byte[] data = package.ReadEntry("xl/" + relationship.Target);
this.LoadPart(sheet, data);
}
}
/// <summary>
/// All exceptions are swallowed, so a part that fails to load leaves its loader with whatever it
/// had read and raises no error.
/// </summary>
private void LoadPart(IPartLoader loader, byte[] data)
{
try
{
loader.ux(System.Text.Encoding.UTF8.GetString(data));
}
catch (System.Exception)
{
}
}
private string BuildWorkbookXml()
{
// If defined names exist but the source had no definedNames element, one is inserted by schema
// order. The scan starts at 1, and the element goes just before the first part with a higher
// order. If the scan finds neither, the element is appended at the end.
if (definedNames.Size() > 0)
{
bool found = false;
int definedNamesOrder = XmlPart.uZ("definedNames");
// Index 0 is skipped because the part added at the workbook start tag is always first in parts.
int index = 1;
while (index < parts.Nu())
{
int partOrder = parts.uk(index).NY();
if ((partOrder == definedNamesOrder))
{
found = true;
break;
}
if ((partOrder > definedNamesOrder))
{
break;
}
index++;
}
if ((found) == false)
{
parts.Insert(index, XmlPart.ux("definedNames", null));
}
}
XmlBuilder builder = new XmlBuilder("workbook");
ItemEnumerator<XmlPart> partEnumerator = parts.uZ();
try
{
while (partEnumerator.MoveNext())
{
XmlPart part = partEnumerator.Current;
// The sheets element is rebuilt from the current sheet list, so added or renamed sheets appear and
// the original children are dropped.
if (part.dcm.Equals("sheets"))
{
builder.StartElement("sheets");
ItemEnumerator<Worksheet> sheetEnumerator = sheets.uZ();
try
{
while (sheetEnumerator.MoveNext())
{
Worksheet sheet = sheetEnumerator.Current;
builder.StartElement("sheet");
builder.WriteAttribute("name", sheet.NY());
builder.WriteAttribute("sheetId", string.Concat((object)sheet.NI()));
builder.WriteAttribute("r:id", sheet.ND());
builder.EndEmptyElement();
}
}
finally
{
if (!(sheetEnumerator == null))
{
((System.IDisposable)sheetEnumerator).Dispose();
}
}
builder.EndElement();
}
else
{
// Rebuilt from the current definedNames table, so added and removed names are reflected.
if (part.dcm.Equals("definedNames"))
{
builder.StartElement("definedNames");
MelmeTro.ExcelOps.calc.DefinedName[] names = this.GetDefinedNames();
for (int nameIndex = 0; nameIndex < names.Length; nameIndex++)
{
MelmeTro.ExcelOps.calc.DefinedName definedName = names[nameIndex];
builder.StartElement("definedName");
builder.WriteAttribute("name", definedName.Name);
// The formula text is XML-escaped before it is written raw.
builder.WriteRaw(System.Security.SecurityElement.Escape(definedName.Value));
builder.EndElement();
}
builder.EndElement();
}
else
{
if (part.dcm.Equals("calcPr"))
{
// With a completed calculation, Nu is called with "calcCompleted"; otherwise uZ sets that
// attribute to "0". Either way the part is then written raw.
if (this.HasCompletedCalc())
{
part.Nu("calcCompleted");
}
else
{
part.uZ("calcCompleted", "0");
}
builder.WriteRaw(part.Nu());
}
else
{
builder.WriteRaw(part.Nu());
}
}
}
}
}
finally
{
if (!(partEnumerator == null))
{
((System.IDisposable)partEnumerator).Dispose();
}
}
builder.EndElement();
string xml = builder.ToString();
return xml;
}
/// <summary>
/// Every content chunk is appended to textBuffer. The definedName start tag resets the buffer, so
/// each name receives only its own text.
/// </summary>
public void Binary(byte[] data)
{
textBuffer.uk(System.Text.Encoding.UTF8.GetString(data));
}
public void Text(string text)
{
}
public void Comment(string text)
{
}
public void Error(int code, string description)
{
}
public void ProcessingInstruction(string target, string[] values)
{
}
public void Ready(string text)
{
}
public void Skipped(string text)
{
}
public void Notification(string text)
{
}
public void EntityReference(string name, string value)
{
}
public void StartElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
{
if (elementName.Equals("workbook"))
{
packageReader.NS();
}
else
{
if (elementName.Equals("sheets") || elementName.Equals("definedNames"))
{
packageReader.NS();
}
else
{
if (elementName.Equals("calcPr"))
{
packageReader.NS();
}
else
{
// These elements are kept as raw parts in document order and written back unchanged.
if (elementName.Equals("absPath") || elementName.Equals("bookViews") || elementName.Equals("customWorkbookViews") || elementName.Equals("externalReferences") || elementName.Equals("fileRecoveryPr") || elementName.Equals("fileSharing") || elementName.Equals("fileVersion") || elementName.Equals("functionGroups") || elementName.Equals("oleSize") || elementName.Equals("pivotCaches") || elementName.Equals("webPublishing") || elementName.Equals("webPublishObjects") || elementName.Equals("extLst") || elementName.Equals("workbookPr") || elementName.Equals("workbookProtection"))
{
parts.Add(XmlPart.ux(elementName, packageReader.NS()));
}
else
{
if (elementName.Equals("definedName"))
{
try
{
// This interface raises StartElement at an element's end tag (EndElement at its start tag), so
// each name is added with the text gathered since its start. Invalid formulas are dropped silently.
this.AddDefinedName(this.currentName, textBuffer.Nq(), true);
}
catch (System.Exception)
{
}
}
}
}
}
}
}
public void EndElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
{
// If reading the name fails, the sheet keeps its default name. The sheet's 1-based position is
// passed to NN, and its relationship id to Nc.
if (elementName.Equals("sheet"))
{
Worksheet sheet = new Worksheet(this);
try
{
sheet.uZ(parser.SelectSingle("name"));
}
catch (System.Exception)
{
}
sheets.Add(sheet);
sheet.NN(sheets.Nu());
sheet.Nc(parser.SelectSingle("id"));
}
else
{
if (elementName.Equals("workbookPr"))
{
// A missing or empty date1904 attribute, or a failure while parsing it, leaves the value false
// before it goes to SetSkipHeader.
bool date1904 = false;
try
{
string value = parser.SelectSingle("date1904");
if ((value.Length > 0))
{
date1904 = MelmeTro.DortaRo.GetAsBool(value);
}
}
catch (System.Exception)
{
}
settings.SetSkipHeader(date1904);
}
else
{
if (elementName.Equals("calcPr"))
{
// A refMode of "R1C1" turns strict mode on. An absent or empty calcCompleted sets readOnly, which
// HasCompletedCalc later checks.
settings.SetStrictMode(parser.SelectSingle("refMode").Equals("R1C1"));
string calcCompleted = parser.SelectSingle("calcCompleted");
if ((calcCompleted != null && (calcCompleted.Length > 0)) == false)
{
settings.readOnly = true;
}
XmlPart part = XmlPart.Nq("calcPr");
part.Nq(parser);
part.dcn = true;
parts.Add(part);
}
else
{
if (elementName.Equals("definedName"))
{
// uH(0) is called on textBuffer so that the name's formula text starts fresh.
this.currentName = parser.SelectSingle("name");
textBuffer.uH(0);
}
else
{
if (elementName.Equals("workbook") || elementName.Equals("sheets") || elementName.Equals("definedNames"))
{
parts.Add(XmlPart.ux(elementName, packageReader.NS()));
}
}
}
}
}
}
public void Warning(string code, string description)
{
}
/// <summary>
/// Paths are relative to the package root. Sheet and styles targets get the "xl/" prefix where they
/// are used.
/// </summary>
private static string WorkbookPath = "xl/workbook.xml";
private static string WorkbookRelsPath = "xl/_rels/workbook.xml.rels";
private static string ContentTypesPath = "[Content_Types].xml";
private static string CalcChainPath = "xl/calcChain.xml";
private static string EmptyName = "";
}
/// <summary>
/// Opens the archive on first use. ReadEntry collects an entry's bytes from the ReadData callbacks
/// into buffer.
/// </summary>
internal sealed class ZipPackage : nsoftware.BribeNexZip.IEZipEvents
{
private nsoftware.BribeNexZip.EZip zip;
private MemoryBuffer buffer;
private string fileName;
private bool opened = false;
public ZipPackage(string fileName)
{
zip = new nsoftware.BribeNexZip.EZip((nsoftware.BribeNexZip.IEZipEvents)this);
this.fileName = fileName;
zip.cv(fileName);
}
/// <summary>
/// Opens the archive only once. A BribeNexZipException becomes CalcException 200 naming the text
/// from zip.oN().
/// </summary>
private void EnsureOpen()
{
if ((opened) == false)
{
zip.cY(true);
try
{
zip.oJ();
}
catch (nsoftware.BribeNexZip.BribeNexZipException)
{
throw new CalcException(CalcEngine.OperationCode200, "Cannot open the file " + zip.oN() + ".");
}
opened = true;
}
}
public byte[] ReadEntry(string entryName)
{
this.EnsureOpen();
// These settings route the entry data to ReadData, not to a file, while buffer exists.
zip.cp("WriteToProgressEvent=true");
zip.cp("WriteToFile=false");
buffer = new MemoryBuffer();
byte[] data = null;
try
{
zip.cS(entryName);
buffer.ut();
data = buffer.ux();
}
catch (System.IO.IOException ex)
{
throw new CalcException(CalcEngine.OperationCode200, ex.Message);
}
finally
{
// Both settings are restored and buffer is released even when reading fails, so later writes see
// the usual settings.
zip.cp("WriteToProgressEvent=false");
zip.cp("WriteToFile=true");
try
{
buffer.uS();
buffer = null;
}
catch (System.IO.IOException ex)
{
throw new CalcException(CalcEngine.OperationCode200, ex.Message);
}
}
byte[] result = data;
return result;
}
public void WriteEntry(string entryName, byte[] data)
{
this.EnsureOpen();
zip.ce(entryName);
zip.cp("WriteToFile=true");
zip.oc();
// The byte array is wrapped as a stream for the write.
zip.NL(entryName, (System.IO.Stream)(OutputStreamWrapper)new ByteStream(data));
zip.oo();
}
public void AddEntry(string entryName)
{
this.EnsureOpen();
zip.ce(entryName);
}
public void ConfirmOverwrite(int index, bool[] overwrite)
{
}
public void Progress(int percent)
{
}
public void FileFound(string name, int index, int size, string comment, bool[] skip)
{
}
public void FilesChanged(string[] names, bool[] flags)
{
}
public void EntryList(int count, string[] names)
{
}
/// <summary>
/// Data is kept only while ReadEntry has a buffer in place. Data arriving at other times is
/// dropped, and IOExceptions are ignored.
/// </summary>
public void ReadData(byte[] data, string name, long position, int index)
{
if (buffer != null && (data != null))
{
try
{
buffer.b(data);
}
catch (System.IO.IOException)
{
}
}
}
}
/// <summary>
/// Collects shared strings in index order, from text gathered inside "t" elements. This interface
/// raises StartElement at an element's end tag and EndElement at its start tag.
/// </summary>
internal sealed class SharedStringTable : nsoftware.BribeNex.IEXMLpEvents, IPartLoader
{
private static string EmptyString = "";
private nsoftware.BribeNex.XmlParser parser = null;
private ItemList<string> strings = new ItemList<string>();
private TextBuilder textBuffer = new TextBuilder();
private bool inText = false;
public SharedStringTable()
{
parser = new nsoftware.BribeNex.XmlParser((nsoftware.BribeNex.IEXMLpEvents)this);
this.ResetState();
}
/// <summary>
/// Clears the string list. textBuffer and inText are left as they are.
/// </summary>
public void ResetState()
{
parser.Reset();
parser.SelectText("CacheContent=false");
parser.SetOption(false);
strings.Clear();
}
public int GetCount()
{
int count = strings.Nu();
return count;
}
/// <summary>
/// An index at or past the count returns EmptyString instead of throwing.
/// </summary>
public string GetString(int index)
{
string value;
if ((index < strings.Nu()) == false)
{
value = SharedStringTable.EmptyString;
}
else
{
value = strings.uk(index);
}
return value;
}
public void FeedXml(string xml)
{
parser.ParseText(xml);
}
public void Binary(byte[] data)
{
// Text outside a "t" element, such as phonetic or other content between runs, is not collected.
if (inText)
{
textBuffer.uk(System.Text.Encoding.UTF8.GetString(data));
}
}
public void Text(string text)
{
}
public void Comment(string text)
{
}
public void Error(int code, string description)
{
}
public void ProcessingInstruction(string target, string[] values)
{
}
public void Ready(string text)
{
}
public void Skipped(string text)
{
}
public void Notification(string text)
{
}
public void EntityReference(string name, string value)
{
}
public void StartElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
{
if (elementName.Equals("si"))
{
// Raised at the "si" end tag: the string holds the text gathered since its start tag.
strings.Add(textBuffer.Nq());
}
else
{
// Text from every "t" inside one "si" collects in the same buffer. Two runs "Ab" and "c" therefore
// give one string, "Abc".
if (elementName.Equals("t"))
{
inText = false;
}
}
}
public void EndElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
{
if (elementName.Equals("si"))
{
// Raised at the "si" start tag. uH(0) is called on the buffer so each string starts empty.
textBuffer.uH(0);
}
else
{
if (elementName.Equals("t"))
{
inText = true;
}
}
}
public void Warning(string code, string description)
{
}
}
}
