/*
 * Reads cell data from the worksheet, shared-string, relationship and style parts of an .xlsx
 * package through XmlReaderBase element callbacks, and defines two value types for border styles
 * and cell ranges. SheetReader finds its worksheet part by asking WorkbookReader2 for a sheet id
 * and WorkbookRelsReader for that id's target path. It then buffers one CellEntry for each c
 * element that has captured text and hands the entries out through Advance. Type and text queries
 * on the current cell consult a StylesReader, which maps style index to numFmtId to format code,
 * and a SharedStringsReader, which is read by index. Each of these lookups only sees what its
 * reader has parsed into its tables so far.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace QuadeRix
{
    internal sealed class SheetReader : XmlReaderBase
    {
        /// <summary>
        /// Resets all parse state to "nothing seen yet" (-1 positions, empty lists), then resolves
        /// the worksheet part path and binds owner to it. ResolveSheetPath throws 553 if either
        /// lookup fails, so a bad sheet identifier fails here rather than on the first Advance.
        /// </summary>
        public SheetReader(TransferHandlerBase a, object b, string o, WorkbookReader2 p, WorkbookRelsReader q) : base(a, b)
        {
            dimension = new CDataMySqlProvider.ProviderInfo();
            currentRow = -1;
            depth = -1;
            cells = new ElementList();
            currentCell = null;
            position = -1;
            phoneticState = 0;
            object value = ResolveSheetPath(o, p, q);
            owner.BindTarget((string)value);
            current = new ElementList();
        }

        /// <summary>
        /// Hands out buffered cells one by one. When the buffer is used up, it replaces it with an
        /// empty list and calls owner.SendTarget repeatedly until a call leaves at least one cell
        /// in cells or SendTarget returns false. The for initialiser puts position back to 0 so the
        /// first new cell is returned. A false result leaves currentCell null, so later getters
        /// throw 551.
        /// </summary>
        public bool Advance()
        {
            position++;
            bool result;

            if (position < cells.GetCount())
            {
                currentCell = (CellEntry)cells.GetAt(position);
                result = true;
            }
            else
            {
                cells = new ElementList();
                // Stretches of the sheet that produce no valued cells, such as rows of empty
                // styled cells, are parsed through here without returning.
                for (position = 0; cells.GetCount() <= 0 && owner.SendTarget(); ) { }
                if (cells.GetCount() > 0)
                {
                    currentCell = (CellEntry)cells.GetAt(position);
                    result = true;
                }
                else
                {
                    currentCell = null;

                    result = false;
                }
            }

            return result;
        }

        public int GetColumn()
        {
            EnsureCurrentCell();
            int result = currentCell.Column;

            return result;
        }

        public int GetRow()
        {
            EnsureCurrentCell();
            int result = currentCell.Row;

            return result;
        }

        /// <summary>
        /// Returns the cell's type code, not its text. A numeric cell ("n") is reported as "date"
        /// when its number format is a date format. Otherwise the t attribute value is returned as
        /// stored. Example: a cell with no t attribute and s="3", where style 3 resolves to a date
        /// format, gives "date".
        /// </summary>
        public string GetCellValue(StylesReader a)
        {
            EnsureCurrentCell();
            string result;

            if (string.Equals("n", currentCell.RawValue))
            {
                string text = null;

                // A cell without its own s attribute falls back to the default style of its
                // column, which col elements recorded in current. A column with no recorded style
                // gives a null format, so the cell stays "n".
                if (EncodingHelper.IsNullOrEmpty(currentCell.StyleIndex))
                {
                    int num = currentCell.Column;

                    if (num < current.GetCount())
                    {
                        object obj = current.GetItem(num);

                        if (obj != null)
                        {
                            text = a.GetFormat((int)obj);
                        }
                    }
                }
                else
                {
                    text = a.GetFormat(EncodingHelper.TryParseInt(currentCell.StyleIndex));
                }

                if (!EncodingHelper.IsNullOrEmpty(text) && IsDateFormat(text))
                {
                    result = "date";
                }
                else
                {
                    result = currentCell.RawValue;
                }
            }
            else
            {
                result = currentCell.RawValue;
            }

            return result;
        }

        /// <summary>
        /// For a shared-string cell ("s" type with non-empty text), the captured text is the index
        /// into the shared string table. For any other cell, the captured text itself is returned.
        /// </summary>
        public string GetSharedString(SharedStringsReader a)
        {
            EnsureCurrentCell();
            string result;

            if (string.Equals("s", currentCell.RawValue) && !EncodingHelper.IsNullOrEmpty(currentCell.ValueIndex))
            {
                result = a.GetString(EncodingHelper.TryParseInt(currentCell.ValueIndex));
            }
            else
            {
                result = currentCell.ValueIndex;
            }

            return result;
        }

        /// <summary>
        /// Handles element openings. Only the local name b is compared, so namespace prefixes do
        /// not matter. The row and column of each cell come from r attributes, and the value text
        /// is collected while capturing is true.
        /// </summary>
        public override void OnElementStart(string a, string b, string c, bool f)
        {
            if (string.Equals(b, "row"))
            {
                // The r attribute is one-based, so r="1" gives currentRow 0. ParseIntOrThrow means
                // a row without a usable r aborts parsing.
                currentRow = EncodingHelper.ParseIntOrThrow(connection.H("r")) - 1;
            }
            else if (string.Equals(b, "c"))
            {
                // Clears the text buffer at every cell start, so each CellEntry holds only its own
                // captured text.
                buffer.A(0);

                depth = ExcelFormatting.GetColumnIndex(connection.H("r"));
                cellType = connection.H("t");

                // A cell without a t attribute is numeric by the default of the format, so "n" is
                // stored and GetCellValue's date check applies to it.
                if (EncodingHelper.IsNullOrEmpty(cellType))
                {
                    cellType = "n";
                }

                currentName = connection.H("s");
            }
            else if (string.Equals(b, "v"))
            {
                capturing = true;
            }
            else if (string.Equals(b, "dimension"))
            {
                dimension.Value = connection.H("ref");
            }
            else if (string.Equals(b, "col"))
            {
                // A col element gives a default style to the one-based column span min..max.
                // Example: min=2, max=4, style=5 writes 5 at zero-based indexes 1, 2 and 3 of
                // current. Spans without a style attribute record nothing.
                object obj;

                obj = connection.H("style");

                int num = NumberParser.ParseIntValue<string>(connection.H("max"), 721, 640);

                // Clamps max to 16384 columns, so the loop's last index is 16383 and the list
                // cannot grow past the sheet's column limit.
                if (num > 16383 + 1)
                {
                    num = 16383 + 1;
                }

                int num2 = NumberParser.ParseIntValue<string>(connection.H("min"), 19, 66);

                if (!string.Equals((string)obj, ""))
                {
                    int num3 = NumberParser.ParseIntValue<string>((string)obj, 50, 99);

                    for (int index = num2 - 1; index < num; index++)
                    {
                        ExcelFormatting.EnsureSize(current, index);

                        current.InsertBefore(num3, index);
                    }
                }
            }
            else if (string.Equals(b, "rPh"))
            {
                // Inside an rPh phonetic run, t text is not captured. This state is cleared when
                // rPh or c closes.
                phoneticState = 1;
            }
            else if (string.Equals(b, "t") && phoneticState != 1)
            {
                capturing = true;
            }
            else if (b.Equals("extLst"))
            {
                capturing = true;
            }
        }

        /// <summary>
        /// Closing counterpart of OnElementStart: it turns off capturing and resets the phonetic
        /// state. When a c closes, it turns the captured text into a CellEntry.
        /// </summary>
        public override void OnStartTag(string a, string b, string c, bool f)
        {
            if (string.Equals(b, "v") || string.Equals(b, "t") || string.Equals(b, "extLst"))
            {
                capturing = false;
            }
            else if (string.Equals(b, "rPh"))
            {
                phoneticState = 0;
            }
            else if (string.Equals(b, "c"))
            {
                // Cells whose captured text is empty (buffer.i is 0) are dropped, so style-only
                // cells never reach Advance.
                if (buffer.i > 0)
                {
                    CellEntry cellEntry = new CellEntry();
                    cellEntry.Row = currentRow;
                    cellEntry.Column = depth;
                    cellEntry.ValueIndex = ExcelFormatting.UnescapeXml(buffer.A());
                    cellEntry.RawValue = cellType;
                    cellEntry.StyleIndex = currentName;

                    cells.Add(cellEntry);
                }

                // Type and style are cleared after each cell so a following cell without t or s
                // attributes cannot inherit them. OnElementStart re-applies the "n" default.
                phoneticState = 0;

                currentName = null;
                cellType = null;
            }
        }

        /// <summary>
        /// Parses forward until the dimension element's ref is seen, or until SendTarget reports no
        /// more input, in which case null is returned. Any c elements met on the way are buffered
        /// in cells like any other.
        /// </summary>
        public string ReadUntilValue()
        {
            while (dimension.Value == null && owner.SendTarget())
            {
            }
            string result = dimension.Value;

            return result;
        }

        /// <summary>
        /// Classifies a zero-based column by its default style alone. An empty format or the text
        /// format "@" gives "s", a date format gives "date", and anything else gives "n". It
        /// returns null when the column has no recorded style, including columns beyond the list.
        /// </summary>
        public string GetCellType(int a, StylesReader b)
        {
            string result;

            if (a < current.GetCount())
            {
                object obj = current.GetItem(a);

                if (obj != null)
                {
                    string text = b.GetFormat((int)obj);

                    if (EncodingHelper.IsNullOrEmpty(text) || string.Equals(text, "@"))
                    {
                        result = "s";
                    }
                    else if (IsDateFormat(text))
                    {
                        result = "date";
                    }
                    else
                    {
                        result = "n";
                    }
                }
                else
                {
                    result = null;
                }
            }
            else
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Guard for the cell getters. currentCell is null before the first Advance and after
        /// Advance has returned false.
        /// </summary>
        private void EnsureCurrentCell()
        {

            if (currentCell == null)
            {
                throw new ConnectionException(551, "CurrentCell is null, please read first");
            }
        }

        /// <summary>
        /// Decides by the category StyleSheetSerializer assigns to the format code. Only a category
        /// of "Unknown" falls through to ExcelFormatting.TryParseDate on the code itself, whose out
        /// value in the one-element array is discarded.
        /// </summary>
        private bool IsDateFormat(string a)
        {
            bool result;

            if (EncodingHelper.IsNullOrEmpty(a))
            {
                result = false;
            }
            else
            {
                string text = StyleSheetSerializer.GetFormatCategory(a);

                if (string.Equals(text, "Date&Time"))
                {
                    result = true;
                }
                else if (string.Equals(text, "Unknown"))
                {
                    double[] array = new double[1];
                    result = ExcelFormatting.TryParseDate(a, array, false);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Two-step lookup: the sheet identifier is turned into an id by the workbook reader, and
        /// the id into a package path by the relationships reader. Both misses throw 553.
        /// </summary>
        private string ResolveSheetPath(string a, WorkbookReader2 b, WorkbookRelsReader c)
        {
            object value = b.GetSheetId(a);

            if (EncodingHelper.IsNullOrEmpty((string)value))
            {
                throw new ConnectionException(553, "The sheetId could not be found in workbook: " + a + ".");
            }

            string result = c.ResolveTarget((string)value);

            return result;
        }

        /// <summary>
        /// Thin wrapper over DateTime.TryParseExact. text and format are cast to string, so a
        /// non-string argument throws InvalidCastException. The two int parameters are not read.
        /// </summary>
        internal static bool TryParseDate<T0, T1, T2>(T1 text, T2 format, T0 provider, DateTimeStyles styles, ref DateTime result, int key1, int key2) where T0 : IFormatProvider where T1 : class where T2 : class
        {
            return DateTime.TryParseExact((string)(object)text, (string)(object)format, provider, styles, out result);
        }

        private int currentRow;

        /// <summary>
        /// Cells parsed by the latest SendTarget calls; Advance indexes it with position and
        /// replaces it when exhausted.
        /// </summary>
        private ElementList cells;

        private CellEntry currentCell;

        /// <summary>
        /// 1 while inside an rPh element, 0 otherwise.
        /// </summary>
        private int phoneticState;
        private string cellType;
        /// <summary>
        /// Value stays null until a dimension element is seen; ReadUntilValue loops on that.
        /// </summary>
        private CDataMySqlProvider.ProviderInfo dimension;


        /// <summary>
        /// One parsed c element, with zero-based Row and Column.
        /// </summary>
        internal sealed class CellEntry
        {
            public int Row;

            public int Column;

            /// <summary>
            /// Unescaped text of the cell's captured elements; a shared string index when RawValue
            /// is "s".
            /// </summary>
            public string ValueIndex;

            /// <summary>
            /// The cell's t attribute, or "n" when it was absent.
            /// </summary>
            public string RawValue;

            /// <summary>
            /// The s attribute text, or null when the cell had none.
            /// </summary>
            public string StyleIndex;
        }

        internal sealed class ReaderState
        {
            internal string baseObj;

            internal string Title;

            internal string tempScript;

            internal XmlStreamParser rsbScript;

            internal TypedList<HelpPageBase> keywords;

            internal int _FirstRow;
        }
    }

    /// <summary>
    /// Collects the text of every si item of xl/sharedStrings.xml in document order, so that
    /// GetString can look up a shared-string cell's index.
    /// </summary>
    internal sealed class SharedStringsReader : XmlReaderBase
    {
        public SharedStringsReader(TransferHandlerBase a, object b) : base(a, b)
        {
            phoneticState = new MacData.MacState();
            int num = 0;
            phoneticState.Count = num;
            owner.BindTarget("xl/sharedStrings.xml");
            previous = new ElementList();
        }

        public string GetString(int a)
        {
            return (string)previous.GetItem(a);
        }

        /// <summary>
        /// Inside a phonetic run, "t" text belongs to the reading guide and is not captured, as in
        /// the sheet reader.
        /// </summary>
        public override void OnElementStart(string a, string b, string c, bool f)
        {
            if (string.Equals(b, "t") && phoneticState.Count != 1)
            {
                capturing = true;
            }
            else if (string.Equals(b, "rPh"))
            {
                phoneticState.Count = 1;
            }
        }

        public override void OnStartTag(string a, string b, string c, bool f)
        {
            if (string.Equals(b, "t"))
            {
                capturing = false;
            }
            else if (string.Equals(b, "rPh"))
            {
                phoneticState.Count = 0;
            }
            else if (string.Equals(b, "si"))
            {
                // Runs when an si closes: its unescaped text goes into previous through
                // CollectState. The buffer is cleared only here, so text captured from all t
                // elements inside one si ends up in one entry.
                SessionHandler.CollectState<ArrayList, object>(previous, ExcelFormatting.UnescapeXml(buffer.A()), 717, 680);

                buffer.A(0);

                phoneticState.Count = 0;
            }
        }

        private MacData.MacState phoneticState;
    }

    /// <summary>
    /// Maps relationship Id to Target from the workbook relationships part, so sheet ids can be
    /// turned into package paths.
    /// </summary>
    internal sealed class WorkbookRelsReader : XmlReaderBase
    {
        public WorkbookRelsReader(TransferHandlerBase a, object b) : base(a, b)
        {
            owner.BindTarget("xl/_rels/workbook.xml.rels");
            attributes = new Hashtable();
        }

        public override void OnElementStart(string a, string b, string c, bool f)
        {
            if (string.Equals(b, "Relationship"))
            {
                // Ids are trimmed before being stored, and ResolveTarget trims its argument the
                // same way, so surrounding whitespace does not prevent a match. A repeated Id
                // replaces the earlier target.
                NetworkHelper.SetDictionaryValue((IDictionary)attributes, EnumParser.TrimText<string>(connection.H("Id"), 104, 97), connection.H("Target"));
            }
        }

        /// <summary>
        /// Throws 553 for an unknown id. Otherwise it converts the target into a path from the
        /// package root.
        /// </summary>
        public string ResolveTarget(string a)
        {
            object obj;

            if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(attributes, EnumParser.TrimText<string>(a, 488, 481), 989, 'Ά'))
            {
                string target = (string)NetworkHelper.GetDictionaryValue((IDictionary)attributes, EnumParser.TrimText<string>(a, 448, 457));
                object obj2;

                // A leading "/" marks a path from the package root, so only the slash is removed:
                // "/xl/worksheets/sheet1.xml" becomes "xl/worksheets/sheet1.xml".
                if (target != null && target.StartsWith("/", StringComparison.Ordinal))
                {
                    obj2 = EncodingHelper.SubstringFrom(target, 1);
                }
                else
                {
                    // Other targets are relative to the xl folder: "worksheets/sheet1.xml" becomes
                    // "xl/worksheets/sheet1.xml". A null target yields just "xl/".
                    obj2 = "xl/" + target;
                }

                obj = obj2;
            }
            else
            {
                throw new ConnectionException(553, "Can not find the target in workbook.xml.rels: " + a + ".");
            }

            return obj as string;
        }
    }

    /// <summary>
    /// Reads xl/styles.xml into two tables: custom numFmtId to formatCode, and cell style index to
    /// numFmtId. state.StepIndex tracks which section is open, using the values named by the State
    /// constants.
    /// </summary>
    internal sealed class StylesReader : XmlReaderBase
    {
        public StylesReader(TransferHandlerBase a, object b) : base(a, b)
        {
            int num = 0;
            state.StepIndex = num;
            owner.BindTarget("xl/styles.xml");
            numberFormats = new Hashtable();
            ElementList elementList = new ElementList();
            state.PendingDocument = elementList;
        }

        public override void OnElementStart(string a, string b, string c, bool f)
        {
            // Section markers: numFmt and xf elements are only recorded while their own section is
            // open. xf entries in other sections, such as cellStyleXfs, are ignored, so list
            // positions match cells' s indexes.
            if (string.Equals(b, "cellXfs"))
            {
                int num = 2;
                state.StepIndex = num;
            }
            else if (string.Equals(b, "numFmts"))
            {
                int num = 1;
                state.StepIndex = num;
            }
            else if (state.StepIndex == 1 && string.Equals(b, "numFmt"))
            {
                NetworkHelper.SetDictionaryValue((IDictionary)numberFormats, connection.H("numFmtId"), connection.H("formatCode"));
            }
            else if (state.StepIndex == 2 && string.Equals(b, "xf"))
            {
                // Appended in document order, so the list index is the style index that c elements
                // refer to with s. An xf without numFmtId adds a null entry, which GetFormat
                // treats as "no format".
                state.PendingDocument.AddItem(connection.H("numFmtId"));
            }
        }

        /// <summary>
        /// Closing counterpart: leaving either section returns to state 0, so later numFmt or xf
        /// elements elsewhere are not recorded.
        /// </summary>
        public override void OnStartTag(string a, string b, string c, bool f)
        {
            if (string.Equals(b, "cellXfs"))
            {
                int num = 0;
                state.StepIndex = num;
            }
            else if (string.Equals(b, "numFmts"))
            {
                int num = 0;
                state.StepIndex = num;
            }
        }

        /// <summary>
        /// Resolves a style index in two steps: index to numFmtId through the xf list, then
        /// numFmtId to a code. A custom code from numFmts wins over a built-in code for the same
        /// id. An empty id gives null.
        /// </summary>
        public string GetFormat(int a)
        {
            object value = (string)state.PendingDocument.GetItem(a);
            object result;

            if (EncodingHelper.IsNullOrEmpty((string)value))
            {
                result = null;
            }
            else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(numberFormats, (string)value, 604, 'ȇ'))
            {
                result = (string)NetworkHelper.GetDictionaryValue((IDictionary)numberFormats, (string)value);
            }
            else
            {
                result = StyleSheetSerializer.GetBuiltInFormatCode((string)value);
            }

            return result as string;
        }

        /// <summary>
        /// Values taken by state.StepIndex: 0 outside both sections, 1 inside numFmts, 2 inside
        /// cellXfs.
        /// </summary>
        private const int StateNone = 0;

        private const int StateNumFmts = 1;

        private const int StateCellXfs = 2;

        private Hashtable numberFormats;

        private RnifRequestHandler.PendingState state;
        /// <summary>Queues the callback on the thread pool with its state; the keys are not used.</summary>
        internal static bool G<T0, T1>(T0 callback, T1 state, int key1, int key2) where T0 : class { return System.Threading.ThreadPool.QueueUserWorkItem((System.Threading.WaitCallback)(object)callback, state); }
    }

    /// <summary>
    /// Border description with a style and a colour for six lines: four outer sides plus inner
    /// horizontal and inner vertical.
    /// </summary>
    internal sealed class CellStyle
    {
        /// <summary>
        /// Copies all twelve border fields; changed is not copied and stays 0 in the result.
        /// </summary>
        public CellStyle Clone()
        {
            CellStyle result = new CellStyle();
            result.leftColor = leftColor;
            result.leftStyle = leftStyle;
            result.rightColor = rightColor;
            result.rightStyle = rightStyle;
            result.topColor = topColor;
            result.topStyle = topStyle;
            result.bottomColor = bottomColor;
            result.bottomStyle = bottomStyle;
            result.innerHorizontalColor = innerHorizontalColor;
            result.innerHorizontalStyle = innerHorizontalStyle;
            result.innerVerticalColor = innerVerticalColor;
            result.innerVerticalStyle = innerVerticalStyle;

            return result;
        }

        /// <summary>
        /// Compares all twelve border fields; changed is ignored. Colours are compared as whole
        /// strings.
        /// </summary>
        public bool SameAs(CellStyle a)
        {
            return leftStyle == a.leftStyle && string.Equals(leftColor, a.leftColor) && rightStyle == a.rightStyle && string.Equals(rightColor, a.rightColor) && topStyle == a.topStyle && string.Equals(topColor, a.topColor) && bottomStyle == a.bottomStyle && string.Equals(bottomColor, a.bottomColor) && string.Equals(innerHorizontalColor, a.innerHorizontalColor) && innerHorizontalStyle == a.innerHorizontalStyle && innerVerticalColor.Equals(a.innerVerticalColor) && innerVerticalStyle == a.innerVerticalStyle;
        }

        /// <summary>
        /// Colours are stored as one key=value list separated by semicolons; the default leaves
        /// every value empty.
        /// </summary>
        public string leftColor = "auto=;indexed=;rgb=;tint=;theme=";

        public int leftStyle = 0;

        public string rightColor = "auto=;indexed=;rgb=;tint=;theme=";

        public int rightStyle = 0;

        public string topColor = "auto=;indexed=;rgb=;tint=;theme=";

        public int topStyle = 0;

        public string bottomColor = "auto=;indexed=;rgb=;tint=;theme=";

        public int bottomStyle = 0;

        public string innerHorizontalColor = "auto=;indexed=;rgb=;tint=;theme=";

        public int innerHorizontalStyle = 0;

        public string innerVerticalColor = "auto=;indexed=;rgb=;tint=;theme=";

        public int innerVerticalStyle = 0;

        /// <summary>
        /// Not read by Clone or SameAs.
        /// </summary>
        public int changed = 0;

        /// <summary>
        /// Shared static instance; callers that modify its public fields change it for every user.
        /// </summary>
        public static CellStyle Default = new CellStyle();

        /// <summary>
        /// Six slot numbers, 0 to 5, one per border line.
        /// </summary>
        public const int FirstSlot = 0;

        public const int SecondSlot = 1;

        public const int ThirdSlot = 2;

        public const int FourthSlot = 3;

        public const int FifthSlot = 4;

        public const int SixthSlot = 5;
    }

    /// <summary>
    /// Rectangle of zero-based row and column bounds with a status flag. -1 marks an unset bound,
    /// and Empty has all four at -1.
    /// </summary>
    internal sealed class CellRange
    {
        private static int IndexOfColon(string a)
        {
            int num = EncodeStream.GetStringLength<string>(a, 386, 437);

            for (int i = 0; i < num; i++)
            {
                if (DotStuffedReader.CharAt<string>(a, i, 'Ͼ', 1006) == ':')
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Fills an existing range from a cell name or a "first:last" pair, throwing 502 for null
        /// or empty input or an empty half. status is reset to 0 first so an earlier flag does not
        /// survive.
        /// </summary>
        public static void ParseInto(string a, CellRange c)
        {
            if (EncodingHelper.IsNullOrEmpty(a))
            {
                throw new ConnectionException(502, "Cell name is null or empty");
            }

            int num = -1;
            c.status = 0;

            if ((num = IndexOfColon(a)) != -1)
            {
                string obj = EncodingHelper.Substring(a, 0, num);
                string obj2 = EncodingHelper.SubstringFrom(a, num + 1);

                if (EncodingHelper.IsNullOrEmpty(obj) || EncodingHelper.IsNullOrEmpty(obj2))
                {
                    throw new ConnectionException(502, "Invalid cell name: " + a + ".");
                }

                // ParseCellAddress packs the column in the low 32 bits and the row in the high 32
                // bits.
                long num2 = ExcelFormatting.ParseCellAddress(obj);
                int num3 = (int)num2;
                int num4 = (int)(num2 >> 32 & 4294967295L);
                num2 = ExcelFormatting.ParseCellAddress(obj2);
                int num5 = (int)num2;
                int num6 = (int)(num2 >> 32 & 4294967295L);
                // Corners are normalised with min and max, so "B3:A1" gives the same bounds as
                // "A1:B3".
                c.firstRow = ((num4 >= num6) ? num6 : num4);
                c.lastRow = ((num4 <= num6) ? num6 : num4);
                c.firstColumn = ((num3 >= num5) ? num5 : num3);
                c.lastColumn = ((num3 <= num5) ? num5 : num3);

                // Rows 0..1048575, or both -1, mean the range covers whole columns (status 1). The
                // column test below runs second and overrides it, so status is 2 when both hold.
                if ((c.firstRow == 0 && c.lastRow == 1048575) || (c.firstRow == -1 && c.lastRow == -1))
                {
                    c.status = 1;
                }

                if ((c.firstColumn == 0 && c.lastColumn == 16383) || (c.firstColumn == -1 && c.lastColumn == -1))
                {
                    c.status = 2;
                }
            }
            else
            {
                // A single name sets both corners to the same cell and leaves status 0.
                long num2 = ExcelFormatting.ParseCellAddress(a);
                c.firstColumn = (c.lastColumn = (int)num2);
                c.firstRow = (c.lastRow = (int)(num2 >> 32 & 4294967295L));
            }
        }

        /// <summary>
        /// Same result as ParseInto but builds a new instance, with ParseRowColumnName doing the
        /// parsing. There is no null check here. Without a colon, the name is used as both corners.
        /// </summary>
        public static CellRange Parse(string a)
        {
            int num = -1;
            int num2 = 0;
            string start = null;
            string end = null;

            if ((num = ConnectionHandlerBase2.FindTextIndex<string, string>(a, ":", 989, 949)) != -1)
            {
                start = EncodingHelper.Substring(a, 0, num);
                end = EncodingHelper.SubstringFrom(a, num + 1);
            }
            else
            {
                start = a;
                end = a;
            }

            int[] startRow = new int[1];
            int[] startColumn = new int[1];
            int[] endRow = new int[1];
            int[] endColumn = new int[1];

            ExcelFormatting.ParseRowColumnName(start, startRow, startColumn);
            ExcelFormatting.ParseRowColumnName(end, endRow, endColumn);

            CellRange result;

            // Min and max of the two corners give the normalised bounds; the status rules match
            // ParseInto.
            int num3 = (startRow[0] < endRow[0]) ? startRow[0] : endRow[0];
            int num4 = (startRow[0] > endRow[0]) ? startRow[0] : endRow[0];
            int num5 = (startColumn[0] < endColumn[0]) ? startColumn[0] : endColumn[0];
            int num6 = (startColumn[0] > endColumn[0]) ? startColumn[0] : endColumn[0];
            if ((num3 == 0 && num4 == 1048575) || (num3 == -1 && num4 == -1))
            {
                num2 = 1;
            }

            if ((num5 == 0 && num6 == 16383) || (num5 == -1 && num6 == -1))
            {
                num2 = 2;
            }

            result = new CellRange(num3, num5, num4, num6, num2);

            return result;
        }

        public int firstRow = -1;

        public int firstColumn = -1;

        public int lastColumn = -1;

        public int lastRow = -1;

        public int status = 0;

        /// <summary>
        /// Used only for Empty, leaving all bounds at -1 and status 0.
        /// </summary>
        private CellRange()
        {
        }

        public CellRange(int a, int c) : this(a, c, a, c, 0)
        {
        }

        public CellRange(int a, int c, int d, int f) : this(a, c, d, f, 0)
        {
        }

        /// <summary>
        /// Argument order is firstRow, firstColumn, lastRow, lastColumn, status, even though the
        /// fields are assigned in a different order.
        /// </summary>
        public CellRange(int a, int c, int d, int f, int h)
        {
            firstRow = a;
            firstColumn = c;
            lastColumn = f;
            lastRow = d;
            status = h;
        }

        /// <summary>
        /// Bounds are inclusive: rows 2..4 give 3.
        /// </summary>
        public int RowCount()
        {
            int result = lastRow - firstRow + 1;

            return result;
        }

        public int ColumnCount()
        {
            int result = lastColumn - firstColumn + 1;

            return result;
        }

        /// <summary>
        /// True only when all four bounds are -1, as in Empty; a range with only some bounds at -1
        /// is not empty.
        /// </summary>
        public bool IsEmpty()
        {
            bool result = firstRow == -1 && lastRow == -1 && firstColumn == -1 && lastColumn == -1;
            return result;
        }

        public bool IsSingleCell()
        {
            bool result = firstRow == lastRow && lastColumn == firstColumn;

            return result;
        }

        public bool IsValid()
        {
            bool result = firstRow <= lastRow && firstColumn <= lastColumn;

            return result;
        }

        /// <summary>
        /// Throws 502 for an empty range. A single cell goes through GetCellName and any other
        /// range through GetRangeName.
        /// </summary>
        public string ToAddress()
        {
            if (IsEmpty())
            {
                throw new ConnectionException(502, "The cell name is invalid.");
            }

            string result;

            if (IsSingleCell())
            {
                result = ExcelFormatting.GetCellName(firstRow, firstColumn);
            }
            else
            {
                result = ExcelFormatting.GetRangeName(firstRow, firstColumn, lastRow, lastColumn);
            }

            return result;
        }

        /// <summary>
        /// Builds the address from pieces joined by ConcatArgsAsString, shifting rows and columns
        /// to one-based. Example: firstRow 0 and firstColumn 2 give the pieces "r", 1, "c", 3. A
        /// multi-cell range adds ":r", lastRow+1, "c", lastColumn+1.
        /// </summary>
        public string ToRangeAddress()
        {
            if (IsEmpty())
            {
                throw new ConnectionException(502, "The cell name is invalid.");
            }

            string result;

            if (IsSingleCell())
            {
                object[] parms2 = new object[4];
                parms2[0] = "r";
                parms2[1] = (firstRow + 1);
                parms2[2] = "c";
                parms2[3] = (firstColumn + 1);

                result = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parms2, 230, '¥');
            }
            else
            {
                object[] parms = new object[8];
                parms[0] = "r";
                parms[1] = (firstRow + 1);
                parms[2] = "c";
                parms[3] = (firstColumn + 1);
                parms[4] = ":r";
                parms[5] = (lastRow + 1);
                parms[6] = "c";
                parms[7] = (lastColumn + 1);

                result = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parms, 327, 'Ą');
            }

            return result;
        }

        /// <summary>
        /// Shared instance with every bound at -1; ToAddress and ToRangeAddress throw 502 for it.
        /// </summary>
        public static CellRange Empty = new CellRange();
    }
}
