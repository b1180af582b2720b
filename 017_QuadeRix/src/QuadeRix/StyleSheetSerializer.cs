/*
 * Reads the styles part of a SpreadsheetML workbook through its OnBegin and OnEnd overrides,
 * collecting number formats, fonts, fills, borders and cell format records into lists, and
 * GetLastRaw writes them back out as styleSheet markup. The nType field tracks which section the
 * parser is inside, so the same child element name lands in the right object. Font, fill, border
 * and xf objects are created when their element opens and added to a list when it closes inside
 * the matching section. GetCellStyleRecord turns a stored cell format into a ConnectionConfig, and
 * RegisterCellXf goes the other way, finding or adding the font, fill, border and number format a
 * ConnectionConfig needs. Two static tables, shared by all instances, map built-in number format
 * ids to format codes and format codes to display categories.
 */
using System;
using System.Runtime.InteropServices;
using BeldeVio = MelmeTro.BeldeVio;


namespace QuadeRix
{
/// <summary>
/// Per-instance parse state lives in fields, while the two format tables are static and so shared;
/// TryClassifyFormat can add to one of them at run time.
/// </summary>
internal sealed class StyleSheetSerializer : SessionBase4
{

    // numbers's use
    public const string CategoryGeneral = "General";
    /// <summary>
    /// These category strings are spelled exactly like the values stored in
    /// _builtInStyleInfoFormats, so a result of GetFormatCategory can be compared with them;
    /// PatternNone matches the literal none that BuildFill tests.
    /// </summary>
    public const string CategoryNumber = "Number";
    public const string CategoryCurrency = "Currency";
    public const string CategoryAccounting = "Accounting";
    public const string CategoryDateTime = "Date&Time";
    public const string CategoryPercentage = "Percentage";
    public const string CategoryFraction = "Fraction";
    public const string CategoryScientific = "Scientific";
    public const string CategorySpecial = "Special";
    public const string CategoryText = "Text";
    public const string CategoryUnknown = "Unknown";
    public const string PatternNone = "none";


	// cache values
	private int nType;

	// inner use
    private const int TYPE_NONE         = 0;
    /// <summary>
    /// nType values: 1 to 6 mark the top-level section being read, 7 to 10 mark a border side
    /// inside borders, and 0 means outside all of them; OnEnd relies on this value to route child
    /// elements such as color.
    /// </summary>
    private const int TYPE_CELLSTYLEXFS = 1;
    private const int TYPE_CELLXFS      = 2;
    private const int TYPE_BORDERS      = 3;
    private const int TYPE_FONTS        = 4;
    private const int TYPE_FILLS        = 5;
    private const int TYPE_NUMFMT       = 6;
    private const int TYPE_BORDER_LEFT  = 7;
    private const int TYPE_BORDER_RIGHT = 8;
    private const int TYPE_BORDER_TOP   = 9;
    private const int TYPE_BORDER_DOWN  = 10;
	// resource
	private Font2 currFont;
	/// <summary>
	/// currFont, currFill, cellBorder and logger hold the object being built between its opening
	/// and closing element; OnEnd sets each back to null after storing it, so child handlers need
	/// their parent element to be open.
	/// </summary>
	private Fill currFill;
	private Border cellBorder;
	private int curCellXfId;
	/// <summary>
	/// colors, cellStyles, tableStyles and extLst hold captured markup of those top-level elements
	/// for GetLastRaw to append as is; they stay null until their element closes.
	/// </summary>
	private string colors;
	private string cellStyles;
	private string tableStyles;
	private string extLst;

	// common
	private BorderList bordersMgr;
	/// <summary>
	/// logger holds the CellFormat of the xf being read, tracer is the font list and bordersMgr the
	/// border list; fills and cellStyleXfs records live in sheetState.State and
	/// sheetState.Descriptor.
	/// </summary>
	private CellFormat logger;
	private FontList tracer;
	private int elementCount;
	/// <summary>
	/// configRef and curCellXfId cache the last result of GetCellStyleRecord; configCopy and
	/// elementCount cache the last input and returned index of RegisterCellXf.
	/// </summary>
	private ConnectionConfig configRef;
	private ConnectionConfig configCopy;
	private NumberFormatList formatNumGroups;
	/// <summary>
	/// cellFormatsRepo holds the cellXfs records; GetCellStyleRecord reads from it by position and
	/// RegisterCellXf returns positions in it.
	/// </summary>
	private CellFormatList cellFormatsRepo;
	
	/// <summary>
	/// builtIn format lookup
	/// </summary>
	private static SafeDictionary<string, string> _builtInFormats;
	
    /// <summary>
    /// built in format StyleInfo lookup
    /// </summary>
	private static SafeDictionary<string, string> _builtInStyleInfoFormats;

	/// <summary>
	/// Public and static, so one value is shared by every instance; ResetState puts it back to 200.
	/// </summary>
	public static int cacheLimit     = 200;

	/// <summary>
	/// sheetState carries the fill list (State), the cellStyleXfs list (Descriptor), the captured
	/// dxfs markup (Key) and the default style built when cellStyles closes (Owner).
	/// </summary>
	private BusConnection.ConnectionSession sheetState;
	                   
	/// <summary>
	/// Runs once before the type is first used and fills both lookup tables; each Initialize method
	/// clears its table first, so calling one again rebuilds it and drops any entries
	/// TryClassifyFormat added.
	/// </summary>
	static StyleSheetSerializer()
	{
        _builtInStyleInfoFormats = new SafeDictionary<string, string>();
	    _builtInFormats    = new SafeDictionary<string, string>();
        
        // init builtInFormats
        InitializeBuiltInFormat();
        
        // init builtIn StyleInfoFormat
        InitializeBuiltInStyleInfoFormat();
    }
    
    /// <summary>
    /// Maps built-in number format ids, as strings, to their format codes; the ids are not
    /// contiguous, so 5 to 8, 23 to 30, 32 to 36 and 41 to 44 have no entry and
    /// GetBuiltInFormatCode returns null for them.
    /// </summary>
    private static void InitializeBuiltInFormat()
    {
        // built in format
        _builtInFormats.Clear();
        // Id 0 maps to an empty code, so FindBuiltInFormatId("") returns "0".
        _builtInFormats.SetItem("0",    "");
        _builtInFormats.SetItem("1",    "0");
        _builtInFormats.SetItem("2",    "0.00");
        _builtInFormats.SetItem("3",    "#,##0");
        _builtInFormats.SetItem("4",    "#,##0.00");

        _builtInFormats.SetItem("9",    "0%");
        _builtInFormats.SetItem("10",   "0.00%");
        _builtInFormats.SetItem("11",   "0.00E+00");
        _builtInFormats.SetItem("12",   "# ?/?");
        _builtInFormats.SetItem("13",   "# ??/??");
        _builtInFormats.SetItem("14",   "m/d/yyyy");
        _builtInFormats.SetItem("15",   "d-mmm-yy");
        _builtInFormats.SetItem("16",   "d-mmm");
        _builtInFormats.SetItem("17",   "mmm-yy");
        _builtInFormats.SetItem("18",   "h:mm AM/PM");
        _builtInFormats.SetItem("19",   "h:mm:ss AM/PM");
        _builtInFormats.SetItem("20",   "h:mm");
        _builtInFormats.SetItem("21",   "h:mm:ss");
        _builtInFormats.SetItem("22",   "m/d/yyyy h:mm");

        _builtInFormats.SetItem("31",   "yyyy/m/d");

        _builtInFormats.SetItem("37",   "#,##0_);(#,##0)");
        _builtInFormats.SetItem("38",   "#,##0_);[Red](#,##0)");
        _builtInFormats.SetItem("39",   "#,##0.00_);(#,##0.00)");
        _builtInFormats.SetItem("40",   "#,##0.00_);[Red](#,##0.00)");

        _builtInFormats.SetItem("45",   "mm:ss");
        _builtInFormats.SetItem("46",   "[h]:mm:ss");
        _builtInFormats.SetItem("47",   "mm:ss.0");
        _builtInFormats.SetItem("48",   "##0.0E+0");
        _builtInFormats.SetItem("49",   "@");
    }
    
    /// <summary>
    /// Maps format codes to category names; a code must match a key character for character,
    /// including quote marks written as &amp;quot;, a less-than sign written as &amp;lt; and
    /// backslash escapes.
    /// </summary>
    private static void InitializeBuiltInStyleInfoFormat()
    {
        // built in StyleInfo format
        _builtInStyleInfoFormats.Clear();
        // Both the empty code (built-in id 0) and "0" (id 1) count as General here, while "0.00"
        // (id 2) is listed further down as Number.
        _builtInStyleInfoFormats.SetItem("","General");
        _builtInStyleInfoFormats.SetItem("0","General");
        _builtInStyleInfoFormats.SetItem("0.00%","Percentage");
        _builtInStyleInfoFormats.SetItem("0.00E+00","Scientific");
        _builtInStyleInfoFormats.SetItem("# ?/?","Fraction");
        _builtInStyleInfoFormats.SetItem("# ??/??","Fraction");
        _builtInStyleInfoFormats.SetItem("m/d/yyyy","Date&Time");
        _builtInStyleInfoFormats.SetItem("d-mmm-yy","Date&Time");
        _builtInStyleInfoFormats.SetItem("d-mmm","Date&Time");
        _builtInStyleInfoFormats.SetItem("yyyy/m/d","Date&Time");
        _builtInStyleInfoFormats.SetItem("0.00;[Red]0.00","Number");
        // Every doubled backslash in these literals stands for one backslash in the stored key.
        _builtInStyleInfoFormats.SetItem("0.00_);\\(0.00\\)","Number");
        _builtInStyleInfoFormats.SetItem("0.00_);[Red]\\(0.00\\)","Number");
        _builtInStyleInfoFormats.SetItem("#,##0.00;[Red]#,##0.00","Number");
        _builtInStyleInfoFormats.SetItem("&quot;$&quot;#,##0.00","Currency");
        _builtInStyleInfoFormats.SetItem("&quot;$&quot;#,##0.00;[Red]&quot;$&quot;#,##0.00","Currency");
        _builtInStyleInfoFormats.SetItem("mmm-yy","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-F800]dddd\\,\\ mmmm\\ dd\\,\\ yyyy","Date&Time");
        _builtInStyleInfoFormats.SetItem("m/d;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("m/d/yy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("mm/dd/yy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]d\\-mmm;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]d\\-mmm\\-yy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]mmm\\-yy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]mmmm\\-yy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]mmmm\\ d\\,\\ yyyy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]m/d/yy\\ h:mm\\ AM/PM;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("h:mm AM/PM","Date&Time");
        _builtInStyleInfoFormats.SetItem("h:mm:ss AM/PM","Date&Time");
        _builtInStyleInfoFormats.SetItem("h:mm","Date&Time");
        _builtInStyleInfoFormats.SetItem("m/d/yy\\ h:mm;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]mmmmm;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]mmmmm\\-yy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]d\\-mmm\\-yy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("m/d/yyyy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("yyyy/m/d;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]d\\-mmm\\-yyyy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-F400]h:mm:ss\\ AM/PM","Date&Time");
        _builtInStyleInfoFormats.SetItem("h:mm;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]h:mm\\ AM/PM;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("h:mm:ss;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-409]h:mm:ss\\ AM/PM;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("mm:ss.0;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[h]:mm:ss;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("[$-40C]d\\-mmm;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("#\\ ???/???","Fraction");
        _builtInStyleInfoFormats.SetItem("#\\ ?/2","Fraction");
        _builtInStyleInfoFormats.SetItem("#\\ ?/4","Fraction");
        _builtInStyleInfoFormats.SetItem("#\\ ?/8","Fraction");
        _builtInStyleInfoFormats.SetItem("#\\ ??/16","Fraction");
        _builtInStyleInfoFormats.SetItem("#\\ ?/10","Fraction");
        _builtInStyleInfoFormats.SetItem("#\\ ??/100","Fraction");
        _builtInStyleInfoFormats.SetItem("00000","Special");
        _builtInStyleInfoFormats.SetItem("0.00","Number");
        _builtInStyleInfoFormats.SetItem("00000\\-0000","Special");
        _builtInStyleInfoFormats.SetItem("[&lt;=9999999]###\\-####;\\(###\\)\\ ###\\-####","Special");
        _builtInStyleInfoFormats.SetItem("000\\-00\\-0000","Special");
        _builtInStyleInfoFormats.SetItem("h:mm:ss","Date&Time");
        _builtInStyleInfoFormats.SetItem("m/d/yyyy h:mm","Date&Time");
        _builtInStyleInfoFormats.SetItem("#,##0","Number");
        _builtInStyleInfoFormats.SetItem("#,##0_);(#,##0)","Number");
        _builtInStyleInfoFormats.SetItem("#,##0_);[Red](#,##0)","Number");
        _builtInStyleInfoFormats.SetItem("#,##0.00_);(#,##0.00)","Number");
        _builtInStyleInfoFormats.SetItem("#,##0.00","Number");
        _builtInStyleInfoFormats.SetItem("#,##0.00_);[Red](#,##0.00)","Number");
        _builtInStyleInfoFormats.SetItem("_(* #,##0_);_(* \\(#,##0\\);_(* &quot;-&quot;_);_(@_)","Number");
        _builtInStyleInfoFormats.SetItem("_(&quot;$&quot;* #,##0_);_(&quot;$&quot;* \\(#,##0\\);_(&quot;$&quot;* &quot;-&quot;_);_(@_)","Currency");
        _builtInStyleInfoFormats.SetItem("_(* #,##0.00_);_(* \\(#,##0.00\\);_(* &quot;-&quot;??_);_(@_)","Number");
        _builtInStyleInfoFormats.SetItem("_(&quot;$&quot;* #,##0.00_);_(&quot;$&quot;* \\(#,##0.00\\);_(&quot;$&quot;* &quot;-&quot;??_);_(@_)","Currency");
        _builtInStyleInfoFormats.SetItem("mm:ss","Date&Time");
        _builtInStyleInfoFormats.SetItem("[h]:mm:ss","Date&Time");
        _builtInStyleInfoFormats.SetItem("mm:ss.0","Date&Time");
        _builtInStyleInfoFormats.SetItem("##0.0E+0","Scientific");
        _builtInStyleInfoFormats.SetItem("@","Text");
        _builtInStyleInfoFormats.SetItem("&quot;$&quot;#,##0_);\\(&quot;$&quot;#,##0\\)","Currency");
        _builtInStyleInfoFormats.SetItem("&quot;$&quot;#,##0_);[Red]\\(&quot;$&quot;#,##0\\)","Currency");
        _builtInStyleInfoFormats.SetItem("&quot;$&quot;#,##0.00_);\\(&quot;$&quot;#,##0.00\\)","Currency");
        _builtInStyleInfoFormats.SetItem("&quot;$&quot;#,##0.00_);[Red]\\(&quot;$&quot;#,##0.00\\)","Currency");
        _builtInStyleInfoFormats.SetItem("&quot;¥&quot;#,##0.00","Currency");
        _builtInStyleInfoFormats.SetItem("0%","Percentage");
        _builtInStyleInfoFormats.SetItem("[$-409]dd\\-mmm\\-yy;@","Date&Time");
        _builtInStyleInfoFormats.SetItem("0.0000","Number");
        _builtInStyleInfoFormats.SetItem("0.0","Number");
        _builtInStyleInfoFormats.SetItem("0.000","Number");
        _builtInStyleInfoFormats.SetItem("0.00000","Number");
        _builtInStyleInfoFormats.SetItem("0.000000","Number");
        _builtInStyleInfoFormats.SetItem("0.0000000","Number");
        _builtInStyleInfoFormats.SetItem("0.00000000","Number");
        _builtInStyleInfoFormats.SetItem("&quot;$&quot;#,##0.00;\\-&quot;$&quot;#,##0.00","Currency");
        _builtInStyleInfoFormats.SetItem("\\$#,##0_);\\(\\$#,##0\\)","Currency");
        _builtInStyleInfoFormats.SetItem("\\$#,##0_);[Red]\\(\\$#,##0\\)","Currency");
        _builtInStyleInfoFormats.SetItem("\\$#,##0.00_);[Red]\\(\\$#,##0.00\\)","Currency");
        _builtInStyleInfoFormats.SetItem("#,##0_-\\ &quot;\\&quot;;#,##0\\-\\ &quot;\\&quot;","Currency");
        _builtInStyleInfoFormats.SetItem("#,##0_-\\ &quot;\\&quot;;[Red]#,##0\\-\\ &quot;\\&quot;","Currency");
        _builtInStyleInfoFormats.SetItem("#,##0.00_-\\ &quot;\\&quot;;#,##0.00\\-\\ &quot;\\&quot;","Currency");
        _builtInStyleInfoFormats.SetItem("#,##0.00_-\\ &quot;\\&quot;;[Red]#,##0.00\\-\\ &quot;\\&quot;","Currency");
        _builtInStyleInfoFormats.SetItem("###.#","Number");
    }

    /// <summary>
    /// lookup from buildin format
    /// </summary>
    /// <param name="numFmtId"></param>
    /// <returns></returns>
    public static string GetBuiltInFormatCode(string numFmtId)
    {
        // Returns null for an id with no entry, such as "5"; "14" returns "m/d/yyyy".
        if (_builtInFormats.ContainsKey(numFmtId))
        {
            return _builtInFormats.GetItem(numFmtId);
        }
        else
            return null;
    }
    
    /// <summary>
    /// lookup buildin formatId
    /// </summary>
    /// <param name="formatCode"></param>
    /// <returns></returns>
    public static string FindBuiltInFormatId(string formatCode)
    {
        // Reverse lookup by value: the ContainsValue check lets an unknown code return null
        // without a scan, otherwise keys are scanned until the stored code equals formatCode
        // exactly. For example "0.00%" yields "10"; the codes in the table are all distinct, so at
        // most one key can match.
        if (_builtInFormats.ContainsValue(formatCode))
        {
            foreach (string key in _builtInFormats.GetKeys())
            {
                if (string.Equals(_builtInFormats.GetItem(key), formatCode))
                {
                    return key;
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// lookup buidin StyleInfo format type list
    /// </summary>
    /// <param name="formatCode"></param>
    /// <returns></returns>
    public static string GetFormatCategory(string formatCode)
    {
        // A table hit wins, including categories TryClassifyFormat stored earlier; only on a miss
        // are the three ExcelFormatting date codes checked, and anything else is reported as
        // Unknown.
        if (_builtInStyleInfoFormats.ContainsKey(formatCode))
        {
            return _builtInStyleInfoFormats.GetItem(formatCode);
        }
        else
        {
            if (formatCode.Equals(ExcelFormatting.YearMonthDayFormat) 
                || formatCode.Equals(ExcelFormatting.MonthDayFormat)
                || formatCode.Equals(ExcelFormatting.YearMonthFormat))
            {
                return CategoryDateTime;
            }
        }

        return CategoryUnknown;
    }

    /// <summary>
    /// Returns true when formatCode already has a category or can be classed as number, percentage
    /// or currency, and stores a new category in the shared table so later GetFormatCategory calls
    /// find it. The checks run in that order, so a code accepted by TryGetNumberFormat is stored as
    /// Number even if a later check would also accept it.
    /// </summary>
    public static bool TryClassifyFormat(string formatCode)
    {
        if (_builtInStyleInfoFormats.ContainsKey(formatCode))
        {
            return true;
        }
        
        // One-element arrays receive values from the ExcelFormatting checks; their contents are
        // not read here, and otherValue is reused across all three calls.
        int[] intValue = new int[1];
        int[] otherValue = new int[1];
        
        if (ExcelFormatting.TryGetNumberFormat(formatCode, intValue, otherValue))
        {
            _builtInStyleInfoFormats.SetItem(formatCode, CategoryNumber);
            return true;
        }
        else if (ExcelFormatting.TryGetPercentFormat(formatCode, otherValue))
        {
            _builtInStyleInfoFormats.SetItem(formatCode, CategoryPercentage);
            return true;
        }
        else if (ExcelFormatting.TryGetCurrencyFormat(formatCode, intValue, otherValue))
        {
            _builtInStyleInfoFormats.SetItem(formatCode, CategoryCurrency);
            return true;
        }
        
        // A code no check accepts is not stored, so GetFormatCategory still falls through to its
        // date checks and Unknown for it.
        return false;
    }

    #region Read StyleSheets

    /// <summary>
    /// Marks entry into a section by setting nType, starts a new font, fill, border or xf object,
    /// or calls MarkEmpty. Border side names change nType only while it is TYPE_BORDERS, so a side
    /// name met in any other state is ignored here.
    /// </summary>
    protected internal override void OnBegin(string ns, string localName, string name, bool IsEmpty)
    {
        if(string.Equals(localName, "cellStyleXfs"))
        {
            nType = TYPE_CELLSTYLEXFS;
        }
        else if(string.Equals(localName, "cellXfs"))
        {
            nType = TYPE_CELLXFS;
        }
        else if(string.Equals(localName, "fonts"))
        {
            nType = TYPE_FONTS;
        }
        else if(string.Equals(localName, "fills"))
        {
            nType = TYPE_FILLS;
        }
        else if(string.Equals(localName, "borders"))
        {
            nType = TYPE_BORDERS;
        }
        else if(string.Equals(localName, "numFmts"))
        {
            nType = TYPE_NUMFMT;
        }
        else if(string.Equals(localName, "left") && nType == TYPE_BORDERS)
        {
            // Moving to a side state makes the color element that follows update that side; OnEnd
            // of the side restores TYPE_BORDERS.
            nType = TYPE_BORDER_LEFT;
        }
        else if(string.Equals(localName, "right") && nType == TYPE_BORDERS)
        {
            nType = TYPE_BORDER_RIGHT;
        }
        else if(string.Equals(localName, "top") && nType == TYPE_BORDERS)
        {
            nType = TYPE_BORDER_TOP;
        }
        else if(string.Equals(localName, "bottom") && nType == TYPE_BORDERS)
        {
            nType = TYPE_BORDER_DOWN;
        }
        else if(string.Equals(localName, "font"))
        {
            // A new object is started whatever nType holds; it is stored only when its closing
            // element arrives inside the matching section.
            currFont = new Font2();
        }
        else if(string.Equals(localName, "fill"))
        {
            currFill = new Fill();
        }
        else if(string.Equals(localName, "border"))
        {
            cellBorder = new Border();
        }
        else if(string.Equals(localName, "xf"))
        {
            logger = new CellFormat();
        }
        else if(string.Equals(localName, "gradientFill") 
                || string.Equals(localName, "start") 
                || string.Equals(localName, "end") 
                || string.Equals(localName, "vertical") 
                || string.Equals(localName, "horizontal") 
                || string.Equals(localName, "diagonal") 
                || string.Equals(localName, "protection") 
                || string.Equals(localName, "extLst") 
                || string.Equals(localName, "cellStyles") 
                || string.Equals(localName, "colors") 
                || string.Equals(localName, "dxfs") 
                || string.Equals(localName, "tableStyles"))
        {
            // Every element listed here is read back whole in OnEnd through GetLastValue, either
            // kept as raw markup or appended to a Diagonal or RawXml string.
            MarkEmpty();
        }
    }

    /// <summary>
    /// Section ends reset nType to 0, leaf elements copy attributes into the object being built,
    /// and closing font, fill, border, xf or numFmt elements store the finished record. The order
    /// of the else-if tests matters because names such as color, extLst and the border sides are
    /// handled differently depending on nType.
    /// </summary>
    protected internal override void OnEnd(string ns, string localName, string name, bool IsEmpty)
    {
        if(string.Equals(localName, "cellStyleXfs"))
        {
            nType = 0;
        }
        else if(string.Equals(localName, "cellXfs"))
        {
            nType = 0;
        }
        else if(string.Equals(localName, "fonts"))
        {
            nType = 0;
        }
        else if(string.Equals(localName, "fills"))
        {
            nType = 0;
        }
        else if(string.Equals(localName, "borders"))
        {
            nType = 0;
        }
        else if(string.Equals(localName, "numFmts"))
        {
            nType = 0;
        }
        else if(string.Equals(localName, "numFmt") && nType == TYPE_NUMFMT)
        {
            // A numFmt is stored only inside numFmts, pairing its numFmtId and formatCode
            // attributes into a NumberFormat in formatNumGroups.
            NumberFormat rec = new NumberFormat(GetLastTextFor("numFmtId"),GetLastTextFor("formatCode"));
            formatNumGroups.Add(rec);
        }
        else if(string.Equals(localName, "font") && nType == TYPE_FONTS)
        {
            // Clearing currFont after storing it means the next font element must start a fresh
            // object in OnBegin before its children can be set.
            tracer.Add(currFont);
            currFont = null;
        }
        else if(string.Equals(localName, "sz") && nType == TYPE_FONTS)
        {
            currFont.Size = GetLastTextFor("val");
        }
        else if(string.Equals(localName, "name") && nType == TYPE_FONTS)
        {
            currFont.FontName = GetLastTextFor("val");
        }
        else if(string.Equals(localName, "b") && nType == TYPE_FONTS)
        {
            // An empty val, as in <b/>, means on and becomes "1"; otherwise the value comes from
            // GetOption("val"). Italic and strike follow the same rule.
            currFont.Bold = (string.Equals(GetLastTextFor("val"),"")) ? "1" : GetOption("val");
        }
        else if(string.Equals(localName, "i") && nType == TYPE_FONTS)
        {
            currFont.Italic = (string.Equals(GetLastTextFor("val"),"")) ? "1" : GetOption("val");
        }
        else if(string.Equals(localName, "strike") && nType == TYPE_FONTS)
        {
            currFont.Strike = (string.Equals(GetLastTextFor("val"),"")) ? "1" : GetOption("val");
        }
        else if(string.Equals(localName, "vertAlign") && nType == TYPE_FONTS)
        {
            currFont.VertAlign = GetLastTextFor("val");
        }
        else if(string.Equals(localName, "u") && nType == TYPE_FONTS)
        {
            // An empty val on u means a single underline, so <u/> stores "single" while <u
            // val="double"/> stores "double".
            currFont.Underline = (string.Equals(GetLastTextFor("val"),"")) ? "single" : GetLastTextFor("val");
        }
        else if(string.Equals(localName, "color") && nType == TYPE_FONTS)
        {
            // Colors are kept as one string of five key=value pairs; when every attribute text is
            // empty it reads auto=;indexed=;rgb=;tint=;theme=, the value BuildFill treats as no
            // color. With rgb FF0000FF and the rest empty it reads
            // auto=;indexed=;rgb=FF0000FF;tint=;theme=.
            currFont.Color = String.Format("auto={0};indexed={1};rgb={2};tint={3};theme={4}", GetLastTextFor("auto"), GetLastTextFor("indexed"), GetLastTextFor("rgb"), GetLastTextFor("tint"), GetLastTextFor("theme"));
        }
        else if(string.Equals(localName, "charset") && nType == TYPE_FONTS)
        {
            // Font children without a field of their own are appended to RawXml in the order they
            // close, so the font keeps them as markup.
            Font2 TmpFont1 = currFont;
            TmpFont1.RawXml = TmpFont1.RawXml + GetLastValue();
        }
        else if(string.Equals(localName, "family") && nType == TYPE_FONTS)
        {
            Font2 TmpFont2 = currFont;
            TmpFont2.RawXml = TmpFont2.RawXml + GetLastValue();
        }
        else if(string.Equals(localName, "outline") && nType == TYPE_FONTS)
        {
            Font2 TmpFont3 = currFont;
            TmpFont3.RawXml = TmpFont3.RawXml + GetLastValue();
        }
        else if(string.Equals(localName, "shadow") && nType == TYPE_FONTS)
        {
            Font2 TmpFont4 = currFont;
            TmpFont4.RawXml = TmpFont4.RawXml + GetLastValue();
        }
        else if(string.Equals(localName, "condense") && nType == TYPE_FONTS)
        {
            Font2 TmpFont5 = currFont;
            TmpFont5.RawXml = TmpFont5.RawXml + GetLastValue();
        }
        else if(string.Equals(localName, "extend") && nType == TYPE_FONTS)
        {
            Font2 TmpFont6 = currFont;
            TmpFont6.RawXml = TmpFont6.RawXml + GetLastValue();
        }
        else if(string.Equals(localName, "scheme") && nType == TYPE_FONTS)
        {
            Font2 TmpFont7 = currFont;
            TmpFont7.RawXml = TmpFont7.RawXml + GetLastValue();
        }
        else if(string.Equals(localName, "fill") && nType == TYPE_FILLS)
        {
            // Fills go into sheetState.State; the cellStyles handler and GetCellStyleRecord later
            // reach them through ItemAt with a value derived from an xf's FillId.
            sheetState.State.Add(currFill);
            currFill = null;
        }
        else if(string.Equals(localName, "patternFill") && nType == TYPE_FILLS)
        {
            // Only the patternType attribute is kept here; fgColor and bgColor children set the
            // colors separately.
            currFill.PatternType = GetLastTextFor("patternType");
        }
        else if(string.Equals(localName, "fgColor") && nType == TYPE_FILLS)
        {
            currFill.FgColor = String.Format("auto={0};indexed={1};rgb={2};tint={3};theme={4}",GetLastTextFor("auto"),GetLastTextFor("indexed"),GetLastTextFor("rgb"),GetLastTextFor("tint"),GetLastTextFor("theme"));
        }
        else if(string.Equals(localName, "bgColor") && nType == TYPE_FILLS)
        {
            currFill.BgColor = String.Format("auto={0};indexed={1};rgb={2};tint={3};theme={4}",GetLastTextFor("auto"),GetLastTextFor("indexed"),GetLastTextFor("rgb"),GetLastTextFor("tint"),GetLastTextFor("theme"));
        }
        else if(string.Equals(localName, "gradientFill") && nType == TYPE_FILLS)
        {
            // A gradient fill is kept whole as raw markup in RawXml.
            currFill.RawXml = GetLastValue();
        }
        else if(string.Equals(localName, "border") && nType == TYPE_BORDERS)
        {
            // diagonalDown, diagonalUp and outline become true only for the exact text "1"; any
            // other value, such as "true", leaves them as the Border starts them.
            if(string.Equals(GetLastTextFor("diagonalDown"), "1"))
            {
                cellBorder.DiagonalDown = true;
            }
            if(string.Equals(GetLastTextFor("diagonalUp"), "1"))
            {
                cellBorder.DiagonalUp = true;
            }
            if(string.Equals(GetLastTextFor("outline"), "1"))
            {
                cellBorder.Outline = true;
            }
            // Border attributes are read at the closing tag, after the side and diagonal children
            // have filled cellBorder.
            bordersMgr.Add(cellBorder);
            cellBorder = null;
        }
        else if(string.Equals(localName, "left") && nType == TYPE_BORDER_LEFT)
        {
            // An empty style leaves Left.i unchanged, so a side written as <left/> keeps whatever
            // Border sets initially.
            if(GetLastTextFor("style").Length > 0)
            {
                cellBorder.Left.i = GetLastTextFor("style");
            }
            // Returning to TYPE_BORDERS lets the next side, and the closing border element, be
            // recognised.
            nType = TYPE_BORDERS;
        }
        else if(string.Equals(localName, "right") && nType == TYPE_BORDER_RIGHT)
        {
            if(GetLastTextFor("style").Length > 0)
            {
                cellBorder.Right.i = GetLastTextFor("style");
            }
            nType = TYPE_BORDERS;
        }
        else if(string.Equals(localName, "top") && nType == TYPE_BORDER_TOP)
        {
            if(GetLastTextFor("style").Length > 0)
            {
                cellBorder.Top.i = GetLastTextFor("style");
            }
            nType = TYPE_BORDERS;
        }
        else if(string.Equals(localName, "bottom") && nType == TYPE_BORDER_DOWN)
        {
            if(GetLastTextFor("style").Length > 0)
            {
                cellBorder.Bottom.i = GetLastTextFor("style");
            }
            nType = TYPE_BORDERS;
        }
        else if(string.Equals(localName, "start") && nType == TYPE_BORDERS)
        {
            // start, end, vertical and horizontal markup is appended to Diagonal in document
            // order; these names are accepted only between sides, while nType is TYPE_BORDERS.
            Border TmpCellBorder1 = cellBorder;
            TmpCellBorder1.Diagonal = TmpCellBorder1.Diagonal + GetLastValue();
        }
        else if(string.Equals(localName, "end") && nType == TYPE_BORDERS)
        {
            Border TmpCellBorder2 = cellBorder;
            TmpCellBorder2.Diagonal = TmpCellBorder2.Diagonal + GetLastValue();
        }
        else if(string.Equals(localName, "vertical") && nType == TYPE_BORDERS)
        {
            Border TmpCellBorder3 = cellBorder;
            TmpCellBorder3.Diagonal = TmpCellBorder3.Diagonal + GetLastValue();
        }
        else if(string.Equals(localName, "horizontal") && nType == TYPE_BORDERS)
        {
            Border TmpCellBorder4 = cellBorder;
            TmpCellBorder4.Diagonal = TmpCellBorder4.Diagonal + GetLastValue();
        }
        else if(string.Equals(localName, "diagonal") && nType == TYPE_BORDERS && GetLastValue().Trim().Equals("<diagonal/>") == false)
        {
            // An empty <diagonal/> is skipped by the condition above, so only a diagonal with
            // content or attributes is appended.
            Border TmpCellBorder5 = cellBorder;
            TmpCellBorder5.Diagonal = TmpCellBorder5.Diagonal + GetLastValue();
        }
        else if(string.Equals(localName, "color") && nType == TYPE_BORDER_LEFT)
        {
            // The color inside a side element is stored in that side's u field, in the same
            // five-pair form as font colors.
            cellBorder.Left.u = String.Format("auto={0};indexed={1};rgb={2};tint={3};theme={4}",GetLastTextFor("auto"),GetLastTextFor("indexed"),GetLastTextFor("rgb"),GetLastTextFor("tint"),GetLastTextFor("theme"));
        }
        else if(string.Equals(localName, "color") && nType == TYPE_BORDER_RIGHT)
        {
            cellBorder.Right.u = String.Format("auto={0};indexed={1};rgb={2};tint={3};theme={4}",GetLastTextFor("auto"),GetLastTextFor("indexed"),GetLastTextFor("rgb"),GetLastTextFor("tint"),GetLastTextFor("theme"));
        }
        else if(string.Equals(localName, "color") && nType == TYPE_BORDER_TOP)
        {
            cellBorder.Top.u = String.Format("auto={0};indexed={1};rgb={2};tint={3};theme={4}",GetLastTextFor("auto"),GetLastTextFor("indexed"),GetLastTextFor("rgb"),GetLastTextFor("tint"),GetLastTextFor("theme"));
        }
        else if(string.Equals(localName, "color") && nType == TYPE_BORDER_DOWN)
        {
            cellBorder.Bottom.u = String.Format("auto={0};indexed={1};rgb={2};tint={3};theme={4}",GetLastTextFor("auto"),GetLastTextFor("indexed"),GetLastTextFor("rgb"),GetLastTextFor("tint"),GetLastTextFor("theme"));
        }
        else if(string.Equals(localName, "xf") && (nType == TYPE_CELLXFS || nType == TYPE_CELLSTYLEXFS))
        {
            // cellStyleXfs and cellXfs share this handler; ids are kept as strings exactly as read
            // from the attributes.
            logger.NumFmtId = GetLastTextFor("numFmtId");
            logger.FontId = GetLastTextFor("fontId");
            logger.FillId = GetLastTextFor("fillId");
            logger.BorderId = GetLastTextFor("borderId");
            logger.XfId = GetLastTextFor("xfId");

            // Each flag is set only for the exact text "1" and is never set to false here, so
            // absent attributes keep the CellFormat's initial values.
            if(string.Equals(GetLastTextFor("quotePrefix"),"1"))
            {
                logger.Unlocked = true;
            }
            if(string.Equals(GetLastTextFor("pivotButton"),"1"))
            {
                logger.QuotePrefix = true;
            }
            if(string.Equals(GetLastTextFor("applyNumberFormat"),"1"))
            {
                logger.ApplyNumberFormat = true;
            }
            if(string.Equals(GetLastTextFor("applyFont"),"1"))
            {
                logger.ApplyFont = true;
            }
            if(string.Equals(GetLastTextFor("applyFill"),"1"))
            {
                logger.ApplyFill = true;
            }
            if(string.Equals(GetLastTextFor("applyBorder"),"1"))
            {
                logger.ApplyBorder = true;
            }
            if(string.Equals(GetLastTextFor("applyAlignment"),"1"))
            {
                logger.ApplyAlignment = true;
            }
            if(string.Equals(GetLastTextFor("applyProtection"),"1"))
            {
                logger.PivotButton = true;
            }
            // The section decides the target list: cellStyleXfs records go to
            // sheetState.Descriptor, cellXfs records to cellFormatsRepo.
            if(nType == TYPE_CELLSTYLEXFS)
            {
                sheetState.Descriptor.Add(logger);
            }
            else
            {
                cellFormatsRepo.Add(logger);
            }
            logger = null;
        }
        else if(string.Equals(localName, "alignment") 
            && (nType == TYPE_CELLXFS || nType == TYPE_CELLSTYLEXFS))
        {
            // Alignment attributes are written onto the xf currently held in logger, so this child
            // must close before its xf does.
            if(string.Equals(GetLastTextFor("wrapText"),"1"))
            {
                logger.WrapText = true;
            }
            if(string.Equals(GetLastTextFor("justifyLastLine"),"1"))
            {
                logger.JustifyLastLine = true;
            }
            if(string.Equals(GetLastTextFor("shrinkToFit"),"1"))
            {
                logger.ShrinkToFit = true;
            }
            // These string attributes are copied as read, replacing any earlier value on the
            // record.
            logger.TextRotation = GetLastTextFor("textRotation");
            logger.Horizontal = GetLastTextFor("horizontal");
            logger.Vertical = GetLastTextFor("vertical");
            logger.Indent = GetLastTextFor("indent");
            logger.RelativeIndent = GetLastTextFor("relativeIndent");
            logger.ReadingOrder = GetLastTextFor("readingOrder");
        }
        else if(string.Equals(localName, "protection") 
            && (nType == TYPE_CELLXFS || nType == TYPE_CELLSTYLEXFS))
        {
            // protection and extLst children of an xf are kept whole as raw markup on the record.
            logger.ChildXml = GetLastValue();
        }
        else if(string.Equals(localName, "extLst") 
            && (nType == TYPE_CELLXFS || nType == TYPE_CELLSTYLEXFS))
        {
            logger.ExtraXml = GetLastValue();
        }
        else if(string.Equals(localName, "cellStyles"))
        {
            // When cellStyles closes, the first cellStyleXfs record is turned into a
            // ConnectionConfig that may become sheetState.Owner, the default style. It reads the
            // font, fill, border and number format lists, so those sections and cellStyleXfs must
            // already be read; with no cellStyleXfs records this step is skipped and only the
            // markup is kept.
            if(sheetState.Descriptor.GetCount() > 0)
            {
                // Only the record at position 0 is used, whatever cellStyle entries the element
                // holds.
                CellFormat TmpCellFormat1 = (CellFormat)sheetState.Descriptor.GetItem(0);
                ConnectionConfig currStyle = new ConnectionConfig();
                currStyle.SetPassword(formatNumGroups.FindId(TmpCellFormat1.NumFmtId));
                // Font, fill and border are fetched through ItemAt with values derived from the
                // record's FontId, FillId and BorderId, so those ids must point inside the lists
                // read earlier.
                Font2 TmpFont1 = (Font2)tracer.ItemAt(IntParser.k(TmpCellFormat1.FontId));
                currStyle.SetText(TmpFont1.FontName);
                double[] TmpSizeList = new double[1];
                // The size is set only when it parses as a number; otherwise the ConnectionConfig
                // keeps its own size.
                if(ExcelFormatting.TryParseDouble(TmpFont1.Size, TmpSizeList))
                {
                    currStyle.SetRatio(TmpSizeList[0]);
                }
                currStyle.SetCount(ExcelFormatting.GetFontStyle(TmpFont1.Bold, TmpFont1.Italic));
                currStyle.SetIndex(ExcelFormatting.GetFontEffect(TmpFont1.Strike, TmpFont1.VertAlign));
                currStyle.SetMessage(TmpFont1.Color);
                currStyle.SetLevel(ExcelFormatting.GetUnderlineStyle(TmpFont1.Underline));
                Fill TmpFill1 = (Fill)sheetState.State.ItemAt(IntParser.k(TmpCellFormat1.FillId));
                currStyle.SetHost(TmpFill1.BgColor);
                currStyle.SetAlias(TmpFill1.FgColor);
                // An empty pattern type is not copied, leaving the ConnectionConfig's own pattern
                // in place.
                if(!string.Equals(TmpFill1.PatternType,""))
                {
                    currStyle.SetPath(TmpFill1.PatternType);
                }
                Border TmpCellBorder1 = (Border)bordersMgr.ItemAt(IntParser.k(TmpCellFormat1.BorderId));
                currStyle.SetRetries(ExcelFormatting.GetBorderStyle(TmpCellBorder1.Left.i));
                currStyle.SetDomain(TmpCellBorder1.Left.u);
                currStyle.SetMode(ExcelFormatting.GetBorderStyle(TmpCellBorder1.Right.i));
                currStyle.SetSecret(TmpCellBorder1.Right.u);
                currStyle.SetDelay(ExcelFormatting.GetBorderStyle(TmpCellBorder1.Top.i));
                currStyle.SetTags(TmpCellBorder1.Top.u);
                currStyle.SetTimeout(ExcelFormatting.GetBorderStyle(TmpCellBorder1.Bottom.i));
                currStyle.SetLabel(TmpCellBorder1.Bottom.u);
                currStyle.SetEnabled(TmpCellFormat1.WrapText);
                // An empty textRotation counts as a rotation of 0.
                currStyle.SetIndexValue(TmpCellFormat1.TextRotation.Equals("") ? 0 : IntParser.k(TmpCellFormat1.TextRotation));
                currStyle.SetPort(ExcelFormatting.GetHorizontalAlignment(TmpCellFormat1.Horizontal));
                currStyle.SetSize(ExcelFormatting.GetVerticalAlignment(TmpCellFormat1.Vertical));
                // Owner is set only when the result differs from ConnectionConfig.Default, so a
                // first style equal to the default leaves Owner as it was.
                if(!currStyle.SameAs(ConnectionConfig.Default))
                {
                    sheetState.Owner = currStyle;
                }
            }
            // The cellStyles markup is kept whether or not a default style was built, and
            // GetLastRaw writes it in place of its generated Normal entry.
            cellStyles = GetLastValue();
        }
        else if(string.Equals(localName, "colors") && nType == TYPE_NONE)
        {
            // colors, dxfs, tableStyles and extLst are kept only at the top level, where nType is
            // 0; an extLst inside an xf was already handled above as ExtraXml.
            colors = GetLastValue();
        }
        else if(string.Equals(localName, "dxfs") && nType == TYPE_NONE)
        {
            // The dxfs markup is stored on sheetState.Key, and GetLastRaw writes it in place of
            // its default dxfs and tableStyles text.
            sheetState.Key = GetLastValue();
        }
        else if(string.Equals(localName, "tableStyles") && nType == TYPE_NONE)
        {
            tableStyles = GetLastValue();
        }
        else if(string.Equals(localName, "extLst") && nType == TYPE_NONE)
        {
            extLst = GetLastValue();
        }
    }

    /// <summary>
    /// Inverse of the border lookup in GetCellStyleRecord: each side's style number is turned back
    /// into a style name and its color string copied as is. Diagonals and the diagonal flags are
    /// not set.
    /// </summary>
    private Border BuildBorder(ConnectionConfig style)
    {
        Border border = new Border();
        border.Left.i = ExcelFormatting.GetBorderStyleName(style.GetRetries());
        border.Left.u = style.GetDomain();
        border.Right.i = ExcelFormatting.GetBorderStyleName(style.GetMode());
        border.Right.u = style.GetSecret();
        border.Top.i = ExcelFormatting.GetBorderStyleName(style.GetDelay());
        border.Top.u = style.GetTags();
        border.Bottom.i = ExcelFormatting.GetBorderStyleName(style.GetTimeout());
        border.Bottom.u = style.GetLabel();
        return border;
    }

    /// <summary>
    /// Builds the fill that RegisterCellXf and AppendDefaultCellXf look up. A pattern of none with
    /// a fore or back color other than the empty five-pair string becomes solid: FgColor
    /// auto=;indexed=;rgb=FFFFFF00;tint=;theme= with pattern none yields a solid fill, while both
    /// colors empty keep none.
    /// </summary>
    private Fill BuildFill(ConnectionConfig style)
    {
        Fill fill = new Fill();
        fill.FgColor = style.GetAlias();
        fill.BgColor = style.GetHost();
        fill.PatternType = style.GetPath();
        if(string.Equals(fill.PatternType,"none"))
        {
            if(!string.Equals(fill.BgColor, "auto=;indexed=;rgb=;tint=;theme=")
                || !string.Equals(fill.FgColor, "auto=;indexed=;rgb=;tint=;theme="))
            {
                fill.PatternType = "solid";
            }
        }
        return fill;
    }

    /// <summary>
    /// Rebuilds a font from the ConnectionConfig codes. GetIndex picks strike and vertical
    /// alignment: 0 plain, 1 strike, 2 superscript, 3 subscript, 4 strike with superscript, 5
    /// strike with subscript. Values outside the handled ranges here and below leave the matching
    /// fields as Font2 starts them.
    /// </summary>
    private Font2 BuildFont(ConnectionConfig style)
    {
        Font2 font = new Font2();
        font.FontName = style.GetText();
        // The size is written with double.ToString, so 11 becomes "11" and 10.5 becomes "10.5"
        // under a culture with a dot as decimal separator.
        font.Size = style.GetRatio().ToString();
        if(style.GetIndex() == 0)
        {
            font.Strike = "0";
        }
        else if(style.GetIndex() == 1)
        {
            font.Strike = "1";
        }
        else if(style.GetIndex() == 5)
        {
            font.Strike = "1";
            font.VertAlign = "subscript";
        }
        else if(style.GetIndex() == 4)
        {
            font.Strike = "1";
            font.VertAlign = "superscript";
        }
        else if(style.GetIndex() == 2)
        {
            font.Strike = "0";
            font.VertAlign = "superscript";
        }
        else if(style.GetIndex() == 3)
        {
            font.Strike = "0";
            font.VertAlign = "subscript";
        }
        // GetCount picks bold and italic: 0 neither, 1 bold, 2 italic, 3 both.
        if(style.GetCount() == 0)
        {
            font.Bold = "0";
            font.Italic = "0";
        }
        else if(style.GetCount() == 1)
        {
            font.Bold = "1";
            font.Italic = "0";
        }
        else if(style.GetCount() == 2)
        {
            font.Bold = "0";
            font.Italic = "1";
        }
        else if(style.GetCount() == 3)
        {
            font.Bold = "1";
            font.Italic = "1";
        }
        // GetVersion picks the underline: 0 none, 1 single, 2 double, 3 singleAccounting, 4
        // doubleAccounting.
        if(style.GetVersion() == 0)
        {
            font.Underline = "none";
        }
        else if(style.GetVersion() == 1)
        {
            font.Underline = "single";
        }
        else if(style.GetVersion() == 2)
        {
            font.Underline = "double";
        }
        else if(style.GetVersion() == 3)
        {
            font.Underline = "singleAccounting";
        }
        else if(style.GetVersion() == 4)
        {
            font.Underline = "doubleAccounting";
        }
        // The color string is copied unchanged, keeping the five-pair form it was read in.
        font.Color = style.GetMessage();
        return font;
    }

    #endregion
    
    /// <summary>
    /// Empties all six lists and the captured cellStyles, dxfs, tableStyles and extLst markup
    /// before another stylesheet is read into the same instance; colors, Owner and the two
    /// single-entry caches are not touched here.
    /// </summary>
    public void ResetState()
    {
        tracer.Clear();
        sheetState.State.Clear();
        bordersMgr.Clear();
        cellFormatsRepo.Clear();
        formatNumGroups.Clear();
        sheetState.Descriptor.Clear();
        
        cellStyles = null;
        sheetState.Key = null;
        tableStyles = null;
        extLst = null;
        cacheLimit = 200;
    }

    /// <summary>
    /// Returns the default style built when cellStyles closed; the as-cast gives null if Owner was
    /// never set or holds another type.
    /// </summary>
    public ConnectionConfig GetCurrentRecord()
    {
        return sheetState.Owner as ConnectionConfig;
    }

    /// <summary>
    /// Builds the first cellXfs record for the default style: its border, font and fill are passed
    /// to IndexOf on their lists and the returned positions become the ids of a new CellFormat.
    /// GetCellStyleRecord calls this when cellFormatsRepo is empty.
    /// </summary>
    public void AppendDefaultCellXf()
    {
        // Falls back to ConnectionConfig.Default when no default was built from cellStyles.
        ConnectionConfig currStyle = (ConnectionConfig)(sheetState.Owner ?? ConnectionConfig.Default);
        Border border = BuildBorder(currStyle);
        Fill fill = BuildFill(currStyle);
        Font2 font = BuildFont(currStyle);

        // The number format is built with an empty id and the code alone, and GetOrAddId supplies
        // the id stored on the record.
        NumberFormat formatGroup = new NumberFormat("", currStyle.GetPassword());
        int nBorder = bordersMgr.IndexOf(border);
        int nFont = tracer.IndexOf(font);
        int nFill = sheetState.State.IndexOf(fill);

        // prepare for General style
        CellFormat xf = new CellFormat();
        xf.BorderId = nBorder.ToString();
        xf.FillId = nFill.ToString();
        xf.FontId = nFont.ToString();
        xf.NumFmtId = formatNumGroups.GetOrAddId(formatGroup);
        // The index from IndexOf is not kept here; the record's ids were filled in above.
        cellFormatsRepo.IndexOf(xf);

        // A gray125 fill with empty colors is also passed to the fill list, after the default
        // fill; its index is not used.
        Fill fill6 = new Fill();
        fill6.PatternType = "gray125";
        fill6.FgColor = "auto=;indexed=;rgb=;tint=;theme=";
        fill6.BgColor = "auto=;indexed=;rgb=;tint=;theme=";
        fill6.RawXml = "";
        sheetState.State.IndexOf(fill6);
    }

    /// <summary>
    /// Writes the styles part in SpreadsheetML element order: numFmts, fonts, fills, borders,
    /// cellStyleXfs, cellXfs, cellStyles, dxfs, tableStyles, colors, extLst. Each count attribute
    /// is the current size of its list, and parts never read are replaced by fixed defaults.
    /// </summary>
    public string GetLastRaw()
    {
        TextBuffer3 sb = new TextBuffer3();

        sb.AppendString("<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
        // num fmters
        sb.AppendString(String.Format("<numFmts count=\"{0}\">",formatNumGroups.GetCount()));
        sb.AppendString(formatNumGroups.BuildXml());
        sb.AppendString("");
        // fonts
        sb.AppendString(String.Format("<fonts count=\"{0}\">",tracer.GetCount()));
        sb.AppendString(tracer.BuildXml());
        sb.AppendString("</fonts>");
        // fills
        sb.AppendString(String.Format("<fills count=\"{0}\">",sheetState.State.GetCount()));
        sb.AppendString(sheetState.State.BuildXml());
        sb.AppendString("</fills>");
        // borders
        sb.AppendString(String.Format("<borders count=\"{0}\">",bordersMgr.GetCount()));
        sb.AppendString(bordersMgr.BuildXml());
        sb.AppendString("</borders>");
        // With no cellStyleXfs records, a single xf with format, font, fill and border ids of 0 is
        // written.
        if(sheetState.Descriptor.GetCount() == 0)
        {
            sb.AppendString("  <cellStyleXfs count=\"1\"> <xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" /></cellStyleXfs>");
        }
        else
        {
            sb.AppendString(String.Format("<cellStyleXfs count=\"{0}\">",sheetState.Descriptor.GetCount()));
            for(int i = 0; i < sheetState.Descriptor.GetCount(); i++)
            {
                CellFormat format = (CellFormat)sheetState.Descriptor.GetItem(i);
                format.WriteXml(sb);
            }
            sb.AppendString("</cellStyleXfs>");
        }
        // cell xf records
        sb.AppendString(String.Format("<cellXfs count=\"{0}\">",cellFormatsRepo.GetCount()));
        sb.AppendString(cellFormatsRepo.BuildXml());
        sb.AppendString("</cellXfs>");
        // Without captured cellStyles markup, one Normal style bound to xfId 0 is written.
        if(cellStyles == null)
        {
            sb.AppendString(" <cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\" /></cellStyles>");
        }
        else
        {
            sb.AppendString(cellStyles);
        }
        // When no dxfs markup was read, an empty dxfs and a default tableStyles element are
        // written together; captured tableStyles markup, if any, is still appended after.
        if(sheetState.Key == null)
        {
            sb.AppendString("<dxfs count=\"0\" /><tableStyles count=\"0\" defaultTableStyle=\"TableStyleMedium9\" defaultPivotStyle=\"PivotStyleLight16\" />");
        }
        else
        {
            sb.AppendString(sheetState.Key);
        }
        if(tableStyles != null)
        {
            sb.AppendString(tableStyles);
        }
        if(colors != null)
        {
            sb.AppendString(colors);
        }
        if(extLst != null)
        {
            sb.AppendString(extLst);
        }
        sb.AppendString("</styleSheet>");

        return sb.ToText();
    }

    /// <summary>
    /// Converts the cellXfs record at nIndex into a ConnectionConfig. The last converted index and
    /// result are cached in curCellXfId and configRef, and a repeated index returns
    /// configRef.Clone() instead of rebuilding. Font, fill and border ids of "0" are not looked up,
    /// so those parts keep the values a new ConnectionConfig starts with.
    /// </summary>
    public ConnectionConfig GetCellStyleRecord(int nIndex)
    {
        ConnectionConfig currCXF = null;
        if(nIndex == curCellXfId)
        {
            currCXF = (ConnectionConfig)configRef.Clone();
        }
        else
        {
            // An empty cellXfs list is first given the default record through AppendDefaultCellXf
            // before ItemAt is called.
            if(cellFormatsRepo.GetCount() == 0)
            {
                AppendDefaultCellXf();
            }
            CellFormat TmpCellFormat1 = (CellFormat)cellFormatsRepo.ItemAt(nIndex);
            ConnectionConfig TmpResult1 = new ConnectionConfig();
            // Concatenating with an empty string turns a null from FindId into empty text and any
            // other result into its string form.
            string TmpString1 = formatNumGroups.FindId(TmpCellFormat1.NumFmtId) + "";
            TmpResult1.SetPassword(TmpString1);
            if(!string.Equals(TmpCellFormat1.FontId, "0"))
            {
                Font2 TmpFont1 = (Font2)tracer.ItemAt(IntParser.k(TmpCellFormat1.FontId));
                TmpResult1.SetText(TmpFont1.FontName);
                double[] TmpSizeList = new double[1];
                if(ExcelFormatting.TryParseDouble(TmpFont1.Size, TmpSizeList))
                {
                    TmpResult1.SetRatio(TmpSizeList[0]);
                }
                TmpResult1.SetCount(ExcelFormatting.GetFontStyle(TmpFont1.Bold, TmpFont1.Italic));
                TmpResult1.SetIndex(ExcelFormatting.GetFontEffect(TmpFont1.Strike, TmpFont1.VertAlign));
                TmpResult1.SetMessage(TmpFont1.Color);
                TmpResult1.SetLevel(ExcelFormatting.GetUnderlineStyle(TmpFont1.Underline));
            }
            // As in the cellStyles handler, a fill pattern is copied only when non-empty.
            if(!string.Equals(TmpCellFormat1.FillId, "0"))
            {
                Fill TmpFill1 = (Fill)sheetState.State.ItemAt(IntParser.k(TmpCellFormat1.FillId));
                TmpResult1.SetHost(TmpFill1.BgColor);
                TmpResult1.SetAlias(TmpFill1.FgColor);
                if(!string.Equals(TmpFill1.PatternType,""))
                {
                    TmpResult1.SetPath(TmpFill1.PatternType);
                }
            }
            if(!string.Equals(TmpCellFormat1.BorderId,"0"))
            {
                Border TmpCellBorder1 = (Border)bordersMgr.ItemAt(IntParser.k(TmpCellFormat1.BorderId));
                TmpResult1.SetRetries(ExcelFormatting.GetBorderStyle(TmpCellBorder1.Left.i));
                TmpResult1.SetDomain(TmpCellBorder1.Left.u);
                TmpResult1.SetMode(ExcelFormatting.GetBorderStyle(TmpCellBorder1.Right.i));
                TmpResult1.SetSecret(TmpCellBorder1.Right.u);
                TmpResult1.SetDelay(ExcelFormatting.GetBorderStyle(TmpCellBorder1.Top.i));
                TmpResult1.SetTags(TmpCellBorder1.Top.u);
                TmpResult1.SetTimeout(ExcelFormatting.GetBorderStyle(TmpCellBorder1.Bottom.i));
                TmpResult1.SetLabel(TmpCellBorder1.Bottom.u);
            }
            TmpResult1.SetEnabled(TmpCellFormat1.WrapText);
            // Rotation is 0 when textRotation is empty; otherwise the text is passed to
            // IntParser.k.
            TmpResult1.SetIndexValue(string.Equals(TmpCellFormat1.TextRotation, "") ? 0 : IntParser.k(TmpCellFormat1.TextRotation));
            TmpResult1.SetPort(ExcelFormatting.GetHorizontalAlignment(TmpCellFormat1.Horizontal));
            TmpResult1.SetSize(ExcelFormatting.GetVerticalAlignment(TmpCellFormat1.Vertical));
            // The cache is updated only after a full rebuild, so a later hit clones the last
            // rebuilt record.
            curCellXfId = nIndex;
            configRef = TmpResult1;
            currCXF = TmpResult1;
        }
        return currCXF;
    }

    /// <summary>
    /// Finds or adds the cellXfs record for a ConnectionConfig and returns its index from IndexOf.
    /// A config SameAs the previous input returns the previous index without building anything.
    /// GetFlags decides which parts are built, and parts not built keep the values a new CellFormat
    /// starts with.
    /// </summary>
    public int RegisterCellXf(ConnectionConfig pCurCXF)
    {
        if(pCurCXF.SameAs(configCopy))
        {
            return elementCount;
        }
        int nStyleOptions = pCurCXF.GetFlags();
        // Masks are 12408 for font, 16768 for fill, 512 for border, 4 for number format and 3075
        // for alignment; a part is needed when its mask and the flags share a set bit. For example
        // flags 516 (512 + 4) select border and number format only.
        bool bNeedsFontFormats = (nStyleOptions & 12408) > 0;
        bool bNeedsFillFormats = (nStyleOptions & 16768) > 0;
        bool bNeedsBorderFormats = (nStyleOptions & 512) > 0;
        bool bNeedsNumberFormats = (nStyleOptions & 4) > 0;
        bool bNeedsAlignFormats = (nStyleOptions & 3075) > 0;
        CellFormat cellFormat = new CellFormat();
        if(bNeedsFontFormats)
        {
            int nCellFont = tracer.IndexOf(BuildFont(pCurCXF));
            cellFormat.FontId = nCellFont.ToString();
            // Apply flags are true only when the shared entry is not at index 0, so a style that
            // maps to the first font, fill or border leaves ApplyFont, ApplyFill or ApplyBorder
            // false.
            cellFormat.ApplyFont = nCellFont != 0;
        }
        if(bNeedsFillFormats)
        {
            int fillId = sheetState.State.IndexOf(BuildFill(pCurCXF));
            cellFormat.FillId = fillId.ToString();
            cellFormat.ApplyFill = fillId != 0;
        }
        if(bNeedsBorderFormats)
        {
            int nBorderId = bordersMgr.IndexOf(BuildBorder(pCurCXF));
            cellFormat.BorderId = nBorderId.ToString();
            cellFormat.ApplyBorder = nBorderId != 0;
        }
        if(bNeedsNumberFormats)
        {
            NumberFormat numFmt = new NumberFormat("",pCurCXF.GetPassword());
            cellFormat.NumFmtId = formatNumGroups.GetOrAddId(numFmt);
            // ApplyNumberFormat stays false when the id returned by GetOrAddId is "0".
            cellFormat.ApplyNumberFormat = !string.Equals(cellFormat.NumFmtId, "0");
        }
        if(bNeedsAlignFormats)
        {
            // Only a positive rotation is written; 0 or a negative value leaves TextRotation as
            // the new CellFormat holds it.
            if(pCurCXF.GetIndexValue() > 0)
            {
                cellFormat.TextRotation = pCurCXF.GetIndexValue().ToString();
            }
            cellFormat.WrapText = pCurCXF.GetEnabled();
            cellFormat.Horizontal = ExcelFormatting.GetHorizontalAlignmentName(pCurCXF.GetSize());
            cellFormat.Vertical = ExcelFormatting.GetVerticalAlignmentName(pCurCXF.GetOpenState());
            // ApplyAlignment is true when wrapping is on or any of rotation, vertical or
            // horizontal text is non-empty.
            cellFormat.ApplyAlignment = cellFormat.WrapText || !string.Equals(cellFormat.TextRotation, "") || !string.Equals(cellFormat.Vertical, "") || !string.Equals(cellFormat.Horizontal, "");
        }
        // The input reference and resulting index are remembered for the SameAs shortcut at the
        // start of the next call.
        configCopy = pCurCXF;
        elementCount = cellFormatsRepo.IndexOf(cellFormat);
        return elementCount;
    }

    /// <summary>
    /// Creates the empty lists the parser fills and sets both caches to their empty state.
    /// </summary>
    public StyleSheetSerializer()
    {
        sheetState = new BusConnection.ConnectionSession();
        nType = 0;
        sheetState.Descriptor = new ElementList();
        // -1 means no GetCellStyleRecord result is cached yet, so a first call with index 0 or
        // more rebuilds.
        curCellXfId = -1;
        configRef = null;
        // elementCount starts at -1 together with a null configCopy, the state of RegisterCellXf
        // before its first call.
        elementCount = -1;
        configCopy = null;
        tracer = new FontList();
        bordersMgr = new BorderList();
        formatNumGroups = new NumberFormatList();
        sheetState.State = new FillList();
        cellFormatsRepo = new CellFormatList();
    }
}
}
