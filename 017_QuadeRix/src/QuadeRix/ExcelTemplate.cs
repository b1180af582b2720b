/*
 * Turns a spreadsheet template into keyword trees and later replays them to produce new entries
 * through the same CellStyleWrapper. Reset checks that the template file exists and passes its
 * name to the wrapper. For every entry whose GetHidden is true, it emits an rsb:script document
 * from that entry's column styles, cells, captions and comments, and the parser turns each
 * document into a keyword tree. ExecRSB runs each tree against a ScriptContext. The keywords are
 * built with this instance as their writer and call back setters such as SetLimit and SetOrder,
 * which move a row and column cursor and write through the wrapper. Parser messages arrive through
 * NotifyRecordUpdated and ProcessEntry, gather in state.tempScript and are raised as rsb:parse
 * errors.
 */
namespace QuadeRix
{
    using MelmeTro;
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Threading;

    internal sealed class ExcelTemplate : IConnectionLogSink, IAliasWriter, IResettable, IKeywordResolver, IFolderWriter
    {
        /// <summary>
        /// Gateway for every workbook call made here; it keeps its own current selection, set by
        /// SetRotation and SetBounds, which the following calls act on.
        /// </summary>
        private CellStyleWrapper excelTemplateReader;
        /// <summary>
        /// Entry indices that Reset records for each generated script, in the same order as
        /// state.keywords, so position k here names the source entry of keyword k; ExecRSB sends it
        /// as CopyPrinterSettings.
        /// </summary>
        private TypedList<int> printerSettings;
        /// <summary>
        /// Current 0-based column of the output cursor; SetLimit resets it and SetOffset advances
        /// it.
        /// </summary>
        private int cell;
        /// <summary>
        /// Shared state: template file name (baseObj), Title, the keyword trees, the parser being
        /// built (rsbScript), the collected parse messages (tempScript) and the current output row
        /// (_FirstRow).
        /// </summary>
        private SheetReader.ReaderState state;

        /// <summary>
        /// Only records the file name and title and creates the wrapper; the file is first checked
        /// in Reset.
        /// </summary>
        public ExcelTemplate(string str, string title)
        {
            this.state = new SheetReader.ReaderState();
            this.state.baseObj = null;
            this.state.Title = null;
            this.excelTemplateReader = null;
            this.state.tempScript = null;
            this.state.rsbScript = null;
            this.state.keywords = new TypedList<HelpPageBase>();
            this.printerSettings = new TypedList<int>();
            this.state._FirstRow = 0;
            this.cell = 0;
            this.state.baseObj = str;
            this.state.Title = title;
            this.excelTemplateReader = new CellStyleWrapper(this);
        }

        public HelpPageBase GetRootKeyWord()
        {
            INodeVisitor reader = null;
            return (HelpPageBase) reader;
        }

        /// <summary>
        /// Replays each keyword tree into a new entry, then moves the names of the hidden source
        /// entries onto the generated ones before the result is saved. When Title is set, P(Title)
        /// and the parameterless P() bracket the whole run. The P() call sits in finally, so it
        /// also happens when writing throws.
        /// </summary>
        public void ExecRSB(ScriptContext profile_RST)
        {
            try
            {
                if (!RsbUtilities.IsNullOrEmpty(this.state.Title))
                {
                    profile_RST.separators.P(this.state.Title);
                }
                // tempScript is reset here, so only messages collected during SetLabel, and none
                // left over from Reset, raise the parse error below.
                this.state.tempScript = "";
                this.excelTemplateReader.SetLabel(this.state.baseObj);
                if (!RsbUtilities.IsNullOrEmpty(this.state.tempScript))
                {
                    throw new RSBException("rsb:parse", this.state.tempScript);
                }
                // num is read before the loop adds entries, so it counts only the entries that
                // existed beforehand, and the cleanup loop below visits just those.
                int num = this.excelTemplateReader.GetIndentation();
                for (int index = 0; index < this.state.keywords.CountItems(); index++)
                {
                    if (this.state.keywords.PeekAt(index) != null)
                    {
                        // Starting at row -1 works because every generated script opens with a
                        // bare row keyword. That keyword's SetLimit(1) brings the cursor to row 0
                        // before the first cell is written.
                        this.state._FirstRow = -1;
                        this.cell = 0;
                        // Raises the GetIndentation value by one and selects index num2, so this
                        // tree writes into an entry placed after all existing ones.
                        int num2 = this.excelTemplateReader.GetIndentation();
                        this.excelTemplateReader.SetIndentation(num2 + 1);
                        this.excelTemplateReader.SetRotation(num2);
                        this.state.keywords.PeekAt(index).WriteTo(profile_RST);
                        // Sends the index of the entry this tree was generated from, taken from
                        // printerSettings at the same position as the keyword.
                        this.excelTemplateReader.ResolveStyleName("CopyPrinterSettings=" + this.printerSettings.PeekAt(index));
                    }
                }
                TypedList<string> iSheetNames = new TypedList<string>();
                int rootbase = 0;
                // rootbase advances only when the entry at that index is not hidden. After
                // ResetAll on a hidden entry, the same index is examined again on the next pass.
                // The hidden entries' names are kept in order in iSheetNames.
                for (int i = 0; i < num; i++)
                {
                    this.excelTemplateReader.SetRotation(rootbase);
                    if (this.excelTemplateReader.GetHidden())
                    {
                        iSheetNames.Add(this.excelTemplateReader.GetFontName());
                        this.excelTemplateReader.ResetAll();
                    }
                    else
                    {
                        rootbase++;
                    }
                }
                // The i-th saved name goes to the entry at rootbase + i, the entries that follow
                // those left in place.
                for (int i = 0; i < iSheetNames.CountItems(); i++)
                {
                    this.excelTemplateReader.SetRotation(i + rootbase);
                    this.excelTemplateReader.SetFontName(iSheetNames.PeekAt(i));
                }
                this.excelTemplateReader.ResolveStyleName("ActiveSheet=0");
                this.excelTemplateReader.SetLocked(true);
                // When the context's config source is an ArchiveWriter2, the result is written to
                // that stream and SetFontFace gets an empty name; otherwise SetFontFace gets the
                // template file name.
                if (profile_RST.GetConfigSource() is ArchiveWriter2)
                {
                    this.excelTemplateReader.SaveStyles((Stream) profile_RST.GetConfigSource());
                    this.excelTemplateReader.SetFontFace("");
                }
                else
                {
                    this.excelTemplateReader.SetFontFace(this.state.baseObj);
                }
            }
            finally
            {
                if (!RsbUtilities.IsNullOrEmpty(this.state.Title))
                {
                    profile_RST.separators.P();
                }
            }
        }

        /// <summary>
        /// Rebuilds the keyword trees from the template. The name must be non-empty and the file
        /// must pass FileExists; any IOException from that check is reported as the same "does not
        /// exist" parse error. Then each index below GetIndentation() whose entry reports GetHidden
        /// is recorded and gets a generated script, so keywords and printerSettings grow together
        /// unless generation throws.
        /// </summary>
        public void Reset()
        {
            if (RsbUtilities.IsNullOrEmpty(this.state.baseObj))
            {
                throw new RSBException("rsb:parse", "The template filename should be specified.");
            }
            object o = new RoutingFileService(null);
            try
            {
                if (!((IFileService) o).FileExists(this.state.baseObj, ""))
                {
                    throw new IOException();
                }
            }
            catch (IOException)
            {
                throw new RSBException("rsb:parse", "The file '" + this.state.baseObj + "' does not exist.");
            }
            this.state.keywords.Clear();
            this.excelTemplateReader.ClearFormat();
            this.excelTemplateReader.ResolveStyleName("CopyStyleWithValue=false");
            this.excelTemplateReader.ResolveStyleName("DirectCopy=true");
            this.excelTemplateReader.SetFontWeight(this.state.baseObj);
            for (int i = 0; i < this.excelTemplateReader.GetIndentation(); i++)
            {
                this.excelTemplateReader.SetRotation(i);
                if (this.excelTemplateReader.GetHidden())
                {
                    this.printerSettings.Add(i);
                    this.generateRSBScript(i);
                }
            }
        }

        /// <summary>
        /// Moves the cursor down by rowNum rows and back to column 0; for example, SetLimit(1) from
        /// row 3, column 5 gives row 4, column 0.
        /// </summary>
        public void SetLimit(int rowNum)
        {
            this.cell = 0;
            this.state._FirstRow = this.state._FirstRow + rowNum;
        }

        /// <summary>
        /// Moves right by cellNum columns without changing the row; SetLimit and this method are
        /// the only ones that move the cursor.
        /// </summary>
        public void SetOffset(int cellNum)
        {
            this.cell += cellNum;
        }

        /// <summary>
        /// Sets data as the caption of the single cell under the cursor. Null or empty data is
        /// ignored, and the cursor does not move.
        /// </summary>
        public void SetAlias(string data)
        {
            if (!RsbUtilities.IsNullOrEmpty(data))
            {
                this.excelTemplateReader.SetBounds(this.state._FirstRow, this.cell, 1, 1);
                this.excelTemplateReader.SetCaption(data);
            }
        }

        /// <summary>
        /// Like SetAlias, but passes data to SetFormatName for the single cell under the cursor.
        /// </summary>
        public void SetFilter(string data)
        {
            if (!RsbUtilities.IsNullOrEmpty(data))
            {
                this.excelTemplateReader.SetBounds(this.state._FirstRow, this.cell, 1, 1);
                this.excelTemplateReader.SetFormatName(data);
            }
        }

        /// <summary>
        /// Targets the whole current row, named by its 1-based number twice; for example, at
        /// _FirstRow 4 the range is "5:5".
        /// </summary>
        public void SetOrder(string data)
        {
            if (!RsbUtilities.IsNullOrEmpty(data))
            {
                this.excelTemplateReader.SetStyleName((this.state._FirstRow + 1) + ":" + (this.state._FirstRow + 1));
                this.excelTemplateReader.SetFormatName(data);
            }
        }

        /// <summary>
        /// Targets the whole current column by its letters; for example, at column 27 the range is
        /// "AB:AB".
        /// </summary>
        public void SetGroup(string data)
        {
            if (!RsbUtilities.IsNullOrEmpty(data))
            {
                this.excelTemplateReader.SetStyleName(ColumnIndexToLetters(this.cell) + ":" + ColumnIndexToLetters(this.cell));
                this.excelTemplateReader.SetFormatName(data);
            }
        }

        /// <summary>
        /// Builds an rsb-namespaced node named after key under the parser's document root, with
        /// keyValue as its text when non-empty. It creates the matching writer through GetInstance
        /// and only then appends the node to the root. Callers cast the result to CellWriter or
        /// ColumnWriter according to key.
        /// </summary>
        private ISyntaxVisitor GetReaderItem(string key, string keyValue, string definition)
        {
            XPathNode o = this.state.rsbScript.documentRoot;
            XPathNode p = new XPathNode(o, "http://www.melmetro.com/ns?BeldeVio/v2/", "rsb:" + key, "rsb", key, new UntypedList(), new UntypedList(), -1, -1, this.state.rsbScript, this.state.rsbScript.lineNumber);
            if (!RsbUtilities.IsNullOrEmpty(keyValue))
            {
                p.textBuffer.Append(keyValue);
            }
            ISyntaxVisitor obj3 = GetInstance(p, this, definition);
            o.AppendChild(p);
            return obj3;
        }

        /// <summary>
        /// Converts one entry of the template into an rsb:script document and parses it into a
        /// keyword tree. The parser uses this instance for its callbacks, so its messages build up
        /// in tempScript and are checked after every cell. The output is one column keyword per
        /// styled column, then an initial row keyword, then each row's cells followed by a row
        /// keyword.
        /// </summary>
        private void generateRSBScript(int cur_sheet)
        {
            this.excelTemplateReader.SetRotation(cur_sheet);
            this.state.tempScript = "";
            this.state.rsbScript = new XmlStreamParser(this, this);
            this.state.rsbScript.Ej(true);
            this.state.rsbScript.fallbackText = this.state.baseObj;
            this.state.rsbScript.defaultPrefix = this.state.Title;
            this.state.rsbScript.SetDocType("rsb:");
            // dimension holds the first row, first column, last row and last column, all 0-based.
            // Rows are always scanned from 0 and the column pass from 0, while the cell pass
            // starts at the first column.
            int[] dimension = parseDimension(this.excelTemplateReader);
            int lastRow = dimension[2];
            int firstCol = dimension[1];
            int lastCol = dimension[3];
            this.state.rsbScript.EW("<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns?BeldeVio/v2/\" xmlns:RSB=\"http://www.melmetro.com/ns?BeldeVio/v2/\">");
            int skipped = 0;
            // skipped counts unstyled columns since the last styled one; with styles only on
            // columns 1 and 4, the two column keywords get positions 1 and 2.
            for (int index = 0; index <= lastCol; index++)
            {
                this.excelTemplateReader.SetBounds(0, index, 1, 1);
                if (RsbUtilities.MatchesOrBothNull(this.excelTemplateReader.ResolveStyleName("ColumnHasStyle"), "true"))
                {
                    string columnDefinition = this.excelTemplateReader.GetFontName() + "!" + ColumnIndexToLetters(index) + ":" + ColumnIndexToLetters(index);
                    ColumnWriter column = (ColumnWriter) this.GetReaderItem("column", null, columnDefinition);
                    column.SetPosition(skipped);
                    skipped = 0;
                }
                else
                {
                    skipped++;
                }
            }
            this.GetReaderItem("row", null, null);
            for (int row = 0; row <= lastRow; row++)
            {
                // Columns before firstCol count as already skipped. Reassigning skipped here also
                // drops any trailing empty cells of the previous row.
                skipped = firstCol;
                for (int col = firstCol; col <= lastCol; col++)
                {
                    this.excelTemplateReader.SetBounds(row, col, 1, 1);
                    bool left = true;
                    if (RsbUtilities.MatchesOrBothNull(this.excelTemplateReader.ResolveStyleName("ExistComment"), "true"))
                    {
                        string commentContent = DataCodec.TransformText(9, this.excelTemplateReader.ResolveStyleName("CommentContent"));
                        // Markup found in a cell comment is fed to the parser at this point, and
                        // the comment is deleted. A placeholder cell is emitted first, so the gap
                        // before it is kept.
                        if (isRSBComment(commentContent))
                        {
                            if (skipped > 0)
                            {
                                CellWriter pending = (CellWriter) this.GetReaderItem("cell", null, null);
                                pending.SetIndent(skipped - 1);
                                skipped = 0;
                            }
                            this.state.rsbScript.EW(commentContent);
                            this.excelTemplateReader.ResolveStyleName("DeleteComment");
                        }
                    }
                    string definition = null;
                    if (RsbUtilities.MatchesOrBothNull(this.excelTemplateReader.ResolveStyleName("CellHasStyle"), "true"))
                    {
                        definition = this.excelTemplateReader.GetFontName() + "!" + this.excelTemplateReader.GetStyleName();
                        left = false;
                    }
                    string cellContent = null;
                    // A caption that itself looks like rsb markup is not stored as the cell value;
                    // it is fed to the parser right after this cell's keyword.
                    string objectValue = this.excelTemplateReader.GetCaption();
                    if (isRSBComment(objectValue))
                    {
                        cellContent = objectValue;
                        objectValue = null;
                        left = false;
                    }
                    else if (!RsbUtilities.IsNullOrEmpty(objectValue))
                    {
                        left = false;
                    }
                    if (!left)
                    {
                        // A gap becomes one placeholder cell with indent skipped - 1. For example,
                        // with firstCol 0 and a value only in column 3, skipped reaches 3, so a
                        // placeholder with indent 2 precedes the real cell.
                        if (skipped > 0)
                        {
                            CellWriter pending = (CellWriter) this.GetReaderItem("cell", null, null);
                            pending.SetIndent(skipped - 1);
                        }
                        this.GetReaderItem("cell", objectValue, definition);
                        skipped = 0;
                    }
                    else
                    {
                        skipped++;
                    }
                    if (!RsbUtilities.IsNullOrEmpty(cellContent))
                    {
                        this.state.rsbScript.EW(cellContent);
                    }
                    // Any message collected while this cell's markup was parsed aborts generation,
                    // and the messages go into the error.
                    if (!RsbUtilities.IsNullOrEmpty(this.state.tempScript))
                    {
                        throw new RSBException("rsb:parse", "\n" + this.state.tempScript);
                    }
                }
                string rowDefinition;
                // The row style test runs while the row's last cell is still selected; for row 0 a
                // styled row gets GetFontName() followed by "!1:1".
                if (!RsbUtilities.MatchesOrBothNull(this.excelTemplateReader.ResolveStyleName("RowHasStyle"), "true"))
                {
                    rowDefinition = "";
                }
                else
                {
                    rowDefinition = this.excelTemplateReader.GetFontName() + "!" + (row + 1) + ":" + (row + 1);
                }
                this.GetReaderItem("row", null, rowDefinition);
            }
            this.state.rsbScript.EW("</rsb:script>");
            this.state.rsbScript.ValidateXPath("/");
            // After the closing tag and ValidateXPath, the document root must carry a keyword
            // object, or the template is rejected; that object is appended to keywords.
            if (this.state.rsbScript.documentRoot.pendingValue == null)
            {
                throw new RSBException("rsb:parse", "The Excel template being parsed is not a well structured rsbscript document.");
            }
            this.state.keywords.Add((HelpPageBase) this.state.rsbScript.documentRoot.pendingValue);
        }

        /// <summary>
        /// Appends a "severity -- message" line to tempScript; ExecRSB and generateRSBScript treat
        /// any collected text as a failed parse.
        /// </summary>
        public void NotifyRecordUpdated(int severity, string message)
        {
            this.state.tempScript = this.state.tempScript + severity + " -- " + message + "\n";
        }

        public void NotifyBatchReceived(string keywordName, string msg, string[] attributeNames)
        {
        }

        /// <summary>
        /// Each entry the parser reports triggers KeywordParser.CreateKeyword on the current
        /// document root. An RSBException is recorded in tempScript rather than rethrown, as two
        /// ComposeErrorText parts and the exception message separated by " -- ".
        /// </summary>
        public void ProcessEntry(string keywordName, string msg, string traceText, bool serverlog)
        {
            try
            {
                KeywordParser.CreateKeyword(this.state.rsbScript.documentRoot);
            }
            catch (RSBException exception)
            {
                this.state.tempScript = this.state.tempScript
                    + ConnectionEventSink2.ComposeErrorText(exception, 357, 363)
                    + " -- "
                    + ConnectionEventSink2.ComposeErrorText(exception, 822, 825)
                    + " -- "
                    + ProtocolException.GetMessage(exception)
                    + "\n";
            }
        }

        public void OnStartDocument(string text)
        {
        }

        public void OnEndDocument(string text)
        {
        }

        public void OnComment(string text)
        {
        }

        public void OnAttributeList(string name, string[] values)
        {
        }

        public void OnEntityReference(string name)
        {
        }

        public void OnDoctype(string text)
        {
        }

        public void OnXmlDeclaration(string text)
        {
        }

        public void OnCData(string name, string text)
        {
        }

        public void OnStartElement(string namespaceUri, string name, string qualifiedName, bool isEmpty)
        {
        }

        public void OnEndElement(string namespaceUri, string name)
        {
        }

        /// <summary>
        /// A node that already has a pendingValue yields null. A name failing the TextHelper2 check
        /// against "rsb:", or a keyword other than cell, row or column (compared ignoring case),
        /// throws a parse error. The new writer is stored in pendingValue and, when the parent's
        /// pendingValue is an INodeVisitor, attached to that parent.
        /// </summary>
        private static ISyntaxVisitor GetInstance(XPathNode profile_RST, IAliasWriter profile_Parser, string definition)
        {
            ISyntaxVisitor wOU = null;
            string keywordName = profile_RST.GetQualifiedName();
            if (profile_RST.pendingValue != null)
            {
                return null;
            }
            if (!TextHelper2.Matches(profile_RST.GetName(), "rsb:", 42, 18))
            {
                throw new RSBException("rsb:parse", "Could not recognize the keyword '" + profile_RST.GetName() + "'. Please verify the keyword name.");
            }
            if (TextCodec.EqualsIgnoreCase(keywordName, "cell"))
            {
                wOU = new CellWriter(profile_RST, profile_Parser, definition);
            }
            else if (TextCodec.EqualsIgnoreCase(keywordName, "row"))
            {
                wOU = new RowKeyword(profile_RST, profile_Parser, definition);
            }
            else if (TextCodec.EqualsIgnoreCase(keywordName, "column"))
            {
                wOU = new ColumnWriter(profile_RST, profile_Parser, definition);
            }
            else
            {
                throw new RSBException("rsb:parse", "Could not recognize the keyword '" + keywordName + "'. Please verify the keyword name.");
            }
            profile_RST.pendingValue = wOU;
            if ((profile_RST.GetParent() != null) && (profile_RST.GetParent().pendingValue is INodeVisitor))
            {
                ((INodeVisitor) profile_RST.GetParent().pendingValue).AttachChild(profile_RST);
            }
            return wOU;
        }

        /// <summary>
        /// True only for non-empty text that, once trimmed, passes the start check against "&lt;"
        /// and the end check against "&gt;". The text must also hold a closing rsb tag, found
        /// either by the MatchesValue check on "&lt;/rsb" or by containing "&lt;/rsb:".
        /// </summary>
        private static bool isRSBComment(string cs)
        {
            if (RsbUtilities.IsNullOrEmpty(cs))
            {
                return false;
            }
            cs = cs.Trim();
            if (!TextHelper2.Matches(cs, "<", 786, 810) || !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(cs, ">", 746, '˷'))
            {
                return false;
            }
            return Extensions.MatchesValue(cs, "</" + "rsb", 856, 847) || cs.Contains("</rsb:");
        }

        /// <summary>
        /// Turns the AllDimension reference into 0-based bounds; for example, "B2:D10" gives first
        /// row 1, first column 1, last row 9 and last column 3. Without a colon, the last row and
        /// column stay 0.
        /// </summary>
        private static int[] parseDimension(CellStyleWrapper exFile)
        {
            int[] dimension = new int[4];
            string left = exFile.ResolveStyleName("AllDimension");
            int index = left.IndexOf(':');
            int[] numArray = parseCellName(left);
            dimension[0] = numArray[0];
            dimension[1] = numArray[1];
            if (index >= 0)
            {
                left = TextCodec.TailOfString(left, index + 1);
                numArray = parseCellName(left);
                dimension[2] = numArray[0];
                dimension[3] = numArray[1];
            }
            return dimension;
        }

        /// <summary>
        /// Reads letters in either case as a 1-based base-26 column and the digits after them as a
        /// decimal row, then makes both 0-based and returns the row first. For example, in "AB12" A
        /// gives 1 and B gives 1*26+2 = 28, so the column is 27 and the row is 11. Each scan stops
        /// at the first character that does not fit, so a name with no letters gives column -1.
        /// </summary>
        private static int[] parseCellName(string name)
        {
            int num3;
            int left = 0;
            int num2 = 0;
            int index = 0;
            while (index < name.Length)
            {
                num3 = name[index];
                if ((num3 >= 97) && (num3 <= 122))
                {
                    left = (left * 26) + num3 - 97 + 1;
                }
                else if ((num3 >= 65) && (num3 <= 90))
                {
                    left = (left * 26) + num3 - 65 + 1;
                }
                else
                {
                    break;
                }
                index++;
            }
            left--;
            while (index < name.Length)
            {
                num3 = name[index];
                if ((num3 >= 48) && (num3 <= 57))
                {
                    num2 = (num2 * 10) + num3 - 48;
                }
                else
                {
                    break;
                }
                index++;
            }
            num2--;
            return new int[] { num2, left };
        }

        /// <summary>
        /// Reverses the letter part of parseCellName. It shifts to 1-based and takes base-26 digits
        /// from the right, using 26 for a zero remainder because no letter stands for zero. For
        /// example, 25 becomes 26 with remainder 0 treated as 26, giving "Z"; 27 becomes 28, with
        /// remainder 2 giving "B" and then 1 giving "A", so "AB".
        /// </summary>
        public static string ColumnIndexToLetters(int pos)
        {
            TextBuilder local1 = new TextBuilder();
            pos++;
            while (pos > 0)
            {
                int num6 = pos % 26;
                if (num6 == 0)
                {
                    num6 = 26;
                }
                pos = (pos - num6) / 26;
                local1.InsertAt(0, "" + ((char) (65 + num6 - 1)));
            }
            return local1.ToString();
        }

        /// <summary>
        /// Builds an A1-style address from 0-based indices; row 0, column 2 gives "C1".
        /// </summary>
        public static string GetCellAddress(int row, int col)
        {
            return ColumnIndexToLetters(col) + (row + 1);
        }

        internal sealed class ScopeHolder
        {
            internal SocketSupport Scope;

            internal ScopeHolder()
            {
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct AsyncOperationState
        {
            internal IPAddress Address;
            internal bool IsEnabled;
            internal int Timeout;
            internal bool IsCancelled;
            internal int Retries;
            internal bool IsPaused;
            internal int Limit;
            internal bool IsReady;
            internal bool IsClosed;
            internal bool IsComplete;
            internal AsyncCallback Callback;
            internal WaitCallback OnStart;
            internal WaitCallback OnFinish;
            internal CodecBase2 Owner;
        }
    }
}
