/*
 * Stores a workbook's cells by sheet index, parses their formula text only when needed, and
 * recalculates them through a shared dirty queue, state.Options. An edit stores text on a Cell2
 * and clears DependenciesBuilt and IsSettled. RecalculateRows then parses that text through the
 * FormulaParser in state.Source, and AssignFormula marks each parsed cell Dirty and queues it.
 * RecalculateAll walks the queue calling Cell2.Evaluate, whose StoreValue appends spill cells and
 * Dependencies matches whenever a value changes, so one pass follows the whole chain. Row and
 * column edits collect the affected cells, detach them, rebind their formulas with state.Target
 * set, and then re-key the sheet's RowStore; named and chart formulas are re-bound too.
 */
namespace QuadeRix
{
    internal sealed class SheetEngine
    {
        /// <summary>
        /// Set only through SetPendingError. RecalculateAll checks it when a queued cell evaluates
        /// to ExcelError.Empty, and then either throws or reports its code and description.
        /// </summary>
        private CodedException pendingError;
        /// <summary>
        /// Its host, set through ReportIssue, receives the OnResult reports from DefineName,
        /// DefineChartFormula, ComputeFormula and RecalculateAll.
        /// </summary>
        private FunctionRegistry functionRegistry;
        /// <summary>
        /// FindMatches(sheet, column, row) yields the cells to dirty when a position changes, and
        /// CollectDependentsFrom reads the table's keys as Cell2 objects. RemoveEntry drops a cell
        /// whenever its content is replaced, removed or detached.
        /// </summary>
        public RuleStore Dependencies;
        /// <summary>
        /// Receives a type code and the display text for each cell that Evaluate finishes.
        /// </summary>
        public RowMatcher CellTypes;
        /// <summary>
        /// Holds cells whose content is a ListExpression with CanEvaluate true.
        /// RecalculateAll(false) re-dirties and re-queues these on every call.
        /// </summary>
        private ElementList arrayCells;
        /// <summary>
        /// Scratch list used only during a row or column edit. CollectDependentsFrom,
        /// CollectFormulaCellsFrom and RebindPending fill it, and the end of RebindPending clears
        /// it again.
        /// </summary>
        private ElementList rebindQueue;
        /// <summary>
        /// Holds one RowStore per sheet index, found by linear search; FindCell adds stores on
        /// demand.
        /// </summary>
        private ElementList rowStores;
        /// <summary>
        /// Holds chart formulas under the keys DefineChartFormula builds, apart from the named
        /// ranges in state.Lookup. It is assigned only in Reset, so Reset must run before any chart
        /// formula call.
        /// </summary>
        private SafeDictionary<string, Expression2> chartFormulas;
        public bool SuppressEvents = false;
        /// <summary>
        /// Selects which text form parsing and rendering use. Code here saves it, forces a value
        /// around each ParseFormula or ToText call, and then restores it. Cell2 caches one
        /// rendering per setting.
        /// </summary>
        public bool InParsePass = false;
        /// <summary>
        /// When true, parse and evaluation errors go to the registry host or come back as text.
        /// When false, they throw ConnectionException with code 508.
        /// </summary>
        public bool ThrowOnErrors = false;
        /// <summary>
        /// Set by a RecalculateRows pass that was not aborted, and cleared by SetFormulaText and
        /// SetTextDirect. Structural edits check it so pending text is parsed before dependencies
        /// are walked.
        /// </summary>
        public bool DependenciesBuilt = false;
        /// <summary>
        /// Set when RecalculateAll drains the queue without an abort. While it is set, an unforced
        /// RecalculateRows parses nothing and only runs the ClearList call on the queue.
        /// </summary>
        public bool IsSettled = false;
        /// <summary>
        /// Passed as the force argument when RecalculateAll or CloneRowCells has to build
        /// dependencies first.
        /// </summary>
        public bool ForceRecalc = false;
        /// <summary>
        /// When set, SetCellFormula, SetCellObject and the four row and column edits end with
        /// RecalculateAll(false).
        /// </summary>
        public bool IsBatching = false;
        /// <summary>
        /// RecalculateAll and RecalculateRows check it between cells. RequestAbort sets it only
        /// while CalcPhase is 3, and RecalculateAll's finally block clears it.
        /// </summary>
        public bool AbortRequested = false;
        /// <summary>
        /// Holds 3 only while RecalculateAll runs, and 0 otherwise.
        /// </summary>
        public int CalcPhase = 0;
        public string ListSeparator = ",";
        /// <summary>
        /// Shared by the engine and its nested classes. Source is the FormulaParser, Options is the
        /// dirty queue, Lookup holds named ranges keyed by trimmed name, and Target holds the
        /// structural change in progress.
        /// </summary>
        private Rc2KeyCodec.KeyLookupState state = new Rc2KeyCodec.KeyLookupState();

        // The options under the names the bridge calls: IgnoreCalculationErrors, UseR1C1Reference,
        // Use1904Dates, RangeRowDelimiter, AutoRecalculate, and the dependency rebuild after a load.
        public bool IgnoreCalculationErrors { get { return ThrowOnErrors; } set { ThrowOnErrors = value; } }
        /// <summary>
        /// Reads and writes InParsePass, the same switch the code below saves and forces around
        /// parsing and rendering.
        /// </summary>
        public bool UseR1C1Reference { get { return InParsePass; } set { InParsePass = value; } }
        public bool Use1904Dates { get { return SuppressEvents; } set { SuppressEvents = value; } }
        public string RangeRowDelimiter { get { return ListSeparator; } set { ListSeparator = value; } }
        /// <summary>
        /// Backed by IsBatching, so turning it on makes the editing methods recalculate at once.
        /// </summary>
        public bool AutoRecalculate { get { return IsBatching; } set { IsBatching = value; } }
        /// <summary>
        /// Forwards to RecalculateRows. With force true, every stored text is parsed even when the
        /// engine is settled.
        /// </summary>
        public void c(bool force) { RecalculateRows(force); }

        /// <summary>
        /// The workbook reaches only RowMatcher. All cell, name and queue collections start empty,
        /// and chartFormulas is left to Reset.
        /// </summary>
        public SheetEngine(WorkbookDocument workbook)
        {
            CellTypes = new RowMatcher(workbook);
            functionRegistry = new FunctionRegistry();
            Dependencies = new RuleStore();
            state.Source = new FormulaParser(this);
            state.Options = new ElementList();
            arrayCells = new ElementList();
            rebindQueue = new ElementList();
            rowStores = new ElementList();
            state.Lookup = new SafeDictionary<string, Expression2>();
        }

        public void RecalculateAll(bool fullRecalc)
        {
            // Marks the run so that RequestAbort can take effect; the finally block resets it.
            CalcPhase = 3;
            try
            {
                if (fullRecalc)
                {
                    // Clearing IsSettled first means the RecalculateRows call below parses every
                    // cell, even when ForceRecalc is false.
                    IsSettled = false;
                }
                // Pending formula text is parsed before anything is evaluated, and parsing queues
                // each parsed cell through AssignFormula.
                if (!DependenciesBuilt)
                {
                    RecalculateRows(ForceRecalc);
                }
                if (fullRecalc)
                {
                    // A full run marks every cell with content in every sheet as Dirty and queues
                    // it. Cells the ContainsValue check finds in the queue are skipped, so nothing
                    // is queued twice.
                    for (int index = 0; index < rowStores.GetCount(); index++)
                    {
                        RowStore rowStore = (RowStore)rowStores.GetItem(index);
                        if (rowStore == null)
                        {
                            continue;
                        }
                        foreach (Cell2 cell in rowStore.CellsByKey.GetValues())
                        {
                            if (AbortRequested)
                            {
                                break;
                            }
                            if (cell.HasFormula() && !NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(state.Options, cell, 'Ė', 277))
                            {
                                cell.State = Cell2.Dirty;
                                SessionHandler.CollectState<System.Collections.ArrayList, object>(state.Options, cell, 54, 83);
                            }
                        }
                    }
                }
                else
                {
                    // A partial run re-dirties only the array-formula cells, leaving the rest of
                    // the queue as earlier edits filled it.
                    for (int index = 0; index < arrayCells.GetCount(); index++)
                    {
                        if (AbortRequested)
                        {
                            break;
                        }
                        Cell2 cell = (Cell2)arrayCells.GetItem(index);
                        if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(state.Options, cell, 'ş', 348))
                        {
                            cell.State = Cell2.Dirty;
                            state.Options.AddItem(cell);
                        }
                    }
                }
                // The count is read on each turn because Evaluate can append dependents and spill
                // cells to this same queue. For example, with queue [A1], if evaluating A1 changes
                // its value and appends B1, the loop reaches index 1 and evaluates B1 in the same
                // pass.
                for (int index = 0; index < state.Options.GetCount(); index++)
                {
                    if (AbortRequested)
                    {
                        break;
                    }
                    Cell2 cell = (Cell2)state.Options.GetItem(index);
                    // Cells already evaluated as a dependent of an earlier entry are Clean and are
                    // skipped.
                    if (cell.State == Cell2.Clean)
                    {
                        continue;
                    }
                    object result = cell.Evaluate();
                    // An Empty error result together with a recorded pendingError counts as a
                    // failure. With ThrowOnErrors false it ends the whole run by throwing;
                    // otherwise it is reported and the loop goes on.
                    if (result == (object)ExcelError.Empty && pendingError != null)
                    {
                        if (!ThrowOnErrors)
                        {
                            throw new ConnectionException(508, pendingError.GetDescription());
                        }
                        functionRegistry.GetHost().OnResult(pendingError.GetErrorCode(), pendingError.GetDescription());
                    }
                }
                // After an abort the queue and IsSettled are left untouched, so the remaining
                // Dirty cells stay queued.
                if (!AbortRequested)
                {
                    ListClearer.ClearList<System.Collections.ArrayList>(state.Options, 'î', '½');
                    IsSettled = true;
                }
            }
            finally
            {
                // Runs even when a ConnectionException escapes, so neither an abort request nor
                // the phase value carries into the next call.
                AbortRequested = false;
                CalcPhase = 0;
            }
        }

        public void SetPendingError(CodedException error)
        {
            pendingError = error;
        }

        /// <summary>
        /// Replaces the dependency store, the parser and every cell, queue and name collection,
        /// which drops all sheets. CellTypes, functionRegistry and flags such as DependenciesBuilt
        /// and IsSettled keep their values.
        /// </summary>
        public void Reset()
        {
            Dependencies = new RuleStore();
            state.Source = new FormulaParser(this);
            state.Options = new ElementList();
            arrayCells = new ElementList();
            rebindQueue = new ElementList();
            rowStores = new ElementList();
            state.Lookup = new SafeDictionary<string, Expression2>();
            chartFormulas = new SafeDictionary<string, Expression2>();
        }

        /// <summary>
        /// Takes effect only during RecalculateAll; a request at any other time is dropped rather
        /// than saved for later.
        /// </summary>
        public void RequestAbort()
        {
            if (CalcPhase == 3)
            {
                AbortRequested = true;
            }
        }

        /// <summary>
        /// Hands the logger to the parser currently in state.Source. Reset replaces that parser, so
        /// the host set here belongs to the parser in place at the time of the call.
        /// </summary>
        public void ApplyChange(ILogger logger)
        {
            state.Source.SetHost(logger);
        }

        public FunctionRegistry GetErrorLog()
        {
            return functionRegistry;
        }

        public TagHeader GetCurrentChange()
        {
            return state.Target;
        }

        /// <summary>
        /// The name goes through TrimText, the same step DefineName and RemoveName apply, so
        /// lookups match how keys were stored. A null, empty or unknown name returns null.
        /// </summary>
        public Expression2 GetNamedValue(string name)
        {
            if (name == null || TextHelper2.Matches<string, string>(name, "", 773, 818))
            {
                return null;
            }
            string key = EnumParser.TrimText<string>(name, 925, 916);
            if (state.Lookup.ContainsKey(key))
            {
                return state.Lookup.GetItem(key);
            }
            return null;
        }

        /// <summary>
        /// Finds the RowStore whose RowIndex equals the sheet number and delegates to it. With
        /// create set, a missing store is also made and added, so a write to a new sheet needs no
        /// setup. With create false nothing is added, and null means no cell.
        /// </summary>
        public Cell2 FindCell(int sheet, int column, int row, bool create)
        {
            for (int index = 0; index < rowStores.GetCount(); index++)
            {
                RowStore rowStore = (RowStore)rowStores.GetItem(index);
                if (rowStore.RowIndex == sheet)
                {
                    return rowStore.GetOrCreateCell(column, row, create);
                }
            }
            if (!create)
            {
                return null;
            }
            RowStore newStore = new RowStore(sheet, this);
            SessionHandler.CollectState<System.Collections.ArrayList, object>(rowStores, newStore, 71, 34);
            return newStore.GetOrCreateCell(column, row, create);
        }

        /// <summary>
        /// GetCellText parses any pending text first and then renders in the form InParsePass
        /// selects. Returns null when no cell exists.
        /// </summary>
        public string GetCellString(int sheet, int column, int row)
        {
            Cell2 cell = FindCell(sheet, column, row, false);
            if (cell == null)
            {
                return null;
            }
            return cell.GetCellText();
        }

        /// <summary>
        /// Renders only cells with Content, always with InParsePass cleared. A cell that holds only
        /// unparsed text returns null, because HasFormula checks Content.
        /// </summary>
        public string GetCellDisplay(int sheet, int column, int row)
        {
            Cell2 cell = FindCell(sheet, column, row, false);
            if (cell == null || !cell.HasFormula())
            {
                return null;
            }
            return cell.GetTextValue();
        }

        /// <summary>
        /// GetValue parses pending text before returning Content, so this read can raise or report
        /// parse errors.
        /// </summary>
        public Expression2 GetCellContent(int sheet, int column, int row)
        {
            Cell2 cell = FindCell(sheet, column, row, false);
            if (cell == null)
            {
                return null;
            }
            return cell.GetValue();
        }

        /// <summary>
        /// Appends each value in the given column of one sheet to values, and its row to rows,
        /// keeping the two lists parallel. An unknown sheet adds nothing.
        /// </summary>
        public void CollectRowValues(int sheet, int column, ElementList values, ElementList rows)
        {
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore != null)
            {
                rowStore.CollectValuesInColumn(column, values, rows);
            }
        }

        /// <summary>
        /// Works like CollectRowValues but along one row, and it also skips Empty values.
        /// </summary>
        public void CollectColumnValues(int sheet, int row, ElementList values, ElementList columns)
        {
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore != null)
            {
                rowStore.CollectValuesInRow(row, values, columns);
            }
        }

        public void CollectNamedReferences(ElementList names, ElementList references)
        {
            // References are rendered with InParsePass cleared, and the caller's setting is
            // restored afterwards.
            bool savedParsePass = InParsePass;
            InParsePass = false;
            foreach (string key in state.Lookup.GetKeys())
            {
                StringLiteral named = state.Lookup.GetItem(key) as StringLiteral;
                // Skips entries that are not a StringLiteral, that lack a usable operand, or whose
                // operand is a ValueLiteral, so only references and formulas remain.
                if (named == null || (object)named == (object)Expression2.Empty || (object)named.GetOperand() == (object)Expression2.Empty || named.GetOperand() is ValueLiteral)
                {
                    continue;
                }
                string nameText = named.ToText(0, 0, 0);
                string referenceText = named.GetOperand().ToText(0, 0, 0);
                // Blank renderings and references that render as the text of ExcelError.Reference
                // are dropped. Every name added has its reference added at the same index.
                if (EncodingHelper.IsNullOrEmpty(nameText) || EncodingHelper.IsNullOrEmpty(referenceText) || Extensions.MatchesValue<string, string>(referenceText, ExcelError.Reference.GetText(), 727, 704))
                {
                    continue;
                }
                names.AddItem(nameText);
                references.AddItem(referenceText);
            }
            InParsePass = savedParsePass;
        }

        /// <summary>
        /// Returns the name's formula text rendered with InParsePass cleared. Returns an empty
        /// string for a null, empty or unknown name, or one without an operand.
        /// </summary>
        public string GetNamedText(string name)
        {
            if (name == null || TextHelper2.Matches<string, string>(name, "", 916, 931))
            {
                return "";
            }
            name = EnumParser.TrimText<string>(name, 83, 90);
            bool savedParsePass = InParsePass;
            InParsePass = false;
            string text = "";
            if (state.Lookup.ContainsKey(name))
            {
                StringLiteral named = state.Lookup.GetItem(name) as StringLiteral;
                if (named != null && (object)named != (object)Expression2.Empty && (object)named.GetOperand() != (object)Expression2.Empty)
                {
                    text = named.GetOperand().ToText(0, 0, 0);
                }
            }
            InParsePass = savedParsePass;
            return text;
        }

        /// <summary>
        /// Takes the key DefineChartFormula returned, uses it without trimming, and renders it the
        /// way GetNamedText does.
        /// </summary>
        public string GetChartFormulaText(string key)
        {
            if (key == null || TextHelper2.Matches<string, string>(key, "", 7, 48))
            {
                return "";
            }
            bool savedParsePass = InParsePass;
            InParsePass = false;
            string text = "";
            if (chartFormulas.ContainsKey(key))
            {
                StringLiteral named = chartFormulas.GetItem(key) as StringLiteral;
                if (named != null && (object)named != (object)Expression2.Empty && (object)named.GetOperand() != (object)Expression2.Empty)
                {
                    text = named.GetOperand().ToText(0, 0, 0);
                }
            }
            InParsePass = savedParsePass;
            return text;
        }

        /// <summary>
        /// Only stores the text, which is parsed later by RecalculateRows or by a read that calls
        /// ComputeFormula. With IsBatching set, RecalculateAll runs now and parses the text, as
        /// long as SetFormulaText saw a change and cleared DependenciesBuilt.
        /// </summary>
        public void SetCellFormula(int sheet, int column, int row, string formula)
        {
            Cell2 cell = FindCell(sheet, column, row, true);
            cell.SetFormulaText(formula);
            if (IsBatching)
            {
                RecalculateAll(false);
            }
        }

        /// <summary>
        /// Stores the text through SetTextDirect with no change check and no recalculation, even
        /// when IsBatching is set. Because it fills the Address cache too, ComputeFormula later
        /// parses the text with InParsePass cleared.
        /// </summary>
        public void SetCellInput(int sheet, int column, int row, string text)
        {
            Cell2 cell = FindCell(sheet, column, row, true);
            cell.SetTextDirect(text);
        }

        /// <summary>
        /// Installs an already parsed expression directly, which queues the cell as Dirty but does
        /// not evaluate it.
        /// </summary>
        public void SetCellValue(int sheet, int column, int row, Expression2 expression)
        {
            Cell2 cell = FindCell(sheet, column, row, true);
            cell.AssignFormula(expression);
        }

        public void DefineName(string name, string formula, bool overwrite)
        {
            bool savedParsePass = InParsePass;
            // The formula is parsed with InParsePass cleared. The setting is restored before
            // storing and again in the catch, since ParseExpression itself may throw.
            InParsePass = false;
            try
            {
                Expression2 expression = ParseExpression(formula);
                InParsePass = savedParsePass;
                if ((object)expression != (object)Expression2.Empty)
                {
                    expression.Reset();
                    string key = EnumParser.TrimText<string>(name, 249, 240);
                    // An existing key is replaced only when overwrite is set. Otherwise the
                    // CodedException thrown here is caught below like a parse failure, so the
                    // duplicate is reported through the registry host and never reaches the
                    // caller.
                    if (state.Lookup.ContainsKey(key))
                    {
                        if (!overwrite)
                        {
                            throw new CodedException(ReportState.StoppedCode, "A named range with this name already exists.");
                        }
                        state.Lookup.Remove(key);
                    }
                    // The key is trimmed, but the StringLiteral keeps the name as it was passed.
                    state.Lookup.SetItem(key, new StringLiteral(name, expression, this));
                }
                else
                {
                    throw new CodedException(508, TransferPump.ReplaceText<string, string, string>("Unable to parse the reference or formula defined by {", name, "}.", 'ɧ', 'ɬ'));
                }
            }
            catch (CodedException ex)
            {
                InParsePass = savedParsePass;
                functionRegistry.GetHost().OnResult(ex.GetErrorCode(), ex.GetDescription());
            }
        }

        /// <summary>
        /// Keys come from the current entry count, so the first formula's key is built from 0. The
        /// key is returned even when parsing fails and nothing is stored, and in that case the next
        /// call builds the same key again.
        /// </summary>
        public string DefineChartFormula(string formula)
        {
            int count = chartFormulas.GetCount();
            string key = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("chartkey", (object)count, 710, 715);
            bool savedParsePass = InParsePass;
            InParsePass = false;
            try
            {
                Expression2 expression = ParseExpression(formula);
                InParsePass = savedParsePass;
                if ((object)expression != (object)Expression2.Empty)
                {
                    expression.Reset();
                    chartFormulas.SetItem(key, new StringLiteral(key, expression, this));
                }
                else
                {
                    throw new CodedException(508, TransferPump.ReplaceText<string, string, string>("Unable to parse the reference or formula defined in chart {", formula, "}.", '\u0084', '\u008F'));
                }
            }
            catch (CodedException ex)
            {
                InParsePass = savedParsePass;
                functionRegistry.GetHost().OnResult(ex.GetErrorCode(), ex.GetDescription());
            }
            return key;
        }

        /// <summary>
        /// An unknown name is ignored.
        /// </summary>
        public void RemoveName(string name)
        {
            string key = EnumParser.TrimText<string>(name, 474, 467);
            if (state.Lookup.ContainsKey(key))
            {
                state.Lookup.Remove(key);
            }
        }

        /// <summary>
        /// Copies the content of each cell of one sheet into a new store for another sheet; an
        /// unknown source sheet does nothing. Dependencies are built first, so pending formula text
        /// is already parsed into Content when it is read.
        /// </summary>
        public void CloneRowCells(int sourceSheet, int targetSheet)
        {
            RowStore source = FindRowStore(sourceSheet);
            if (source == null)
            {
                return;
            }
            if (!DependenciesBuilt)
            {
                RecalculateRows(ForceRecalc);
            }
            RowStore target = new RowStore(targetSheet, this);
            rowStores.AddItem(target);
            foreach (Cell2 cell in source.CellsByKey.GetValues())
            {
                // Cells with no content or with Empty content are not copied, and neither are
                // plain values that exist only in the cache.
                if (!cell.HasFormula() || ConnectionFacade5.ValuesEqual<object, object>(cell.Content, Expression2.Empty, 92, 5))
                {
                    continue;
                }
                Cell2 copy = new Cell2(targetSheet, cell.Column, cell.Row, this);
                // AssignFormula queues the copy as Dirty, so the next RecalculateAll evaluates it.
                copy.AssignFormula(cell.Content);
                long key = target.MakeCellKey(cell.Column, cell.Row);
                target.CellsByKey.SetItem(key, copy);
            }
        }

        /// <summary>
        /// Sets the host that receives OnResult reports.
        /// </summary>
        public void ReportIssue(IFactory factory)
        {
            functionRegistry.SetHost(factory);
        }

        /// <summary>
        /// Parses and evaluates a formula as if it sat at the given position, without storing it in
        /// any cell, and returns its display text.
        /// </summary>
        public string EvaluateFormula(int sheet, int column, int row, string formula)
        {
            Expression2 expression;
            try
            {
                expression = state.Source.ParseFormula(column, row, formula) as Expression2;
            }
            catch (CodedException ex)
            {
                // With ThrowOnErrors set, the parse error's description is returned as the result;
                // otherwise it becomes a ConnectionException with code 508.
                if (ThrowOnErrors)
                {
                    return ex.GetDescription();
                }
                throw new ConnectionException(508, ex.GetDescription());
            }
            if (ConnectionFacade5.ValuesEqual<object, object>(expression, Expression2.Empty, 683, 754))
            {
                return "Formula is invalid";
            }
            object result = expression.Evaluate(column, row, sheet);
            // Empty and circular errors show as blank; any other error shows its own text.
            if (result is ExcelError)
            {
                if (result == (object)ExcelError.Empty || result == (object)ExcelError.Circular)
                {
                    return "";
                }
                return ((ExcelError)result).GetText();
            }
            if (result is DataGrid)
            {
                DataGrid grid = (DataGrid)result;
                // A grid with more than one column shows the text of ExcelError.Value. A single
                // column shows its first ToArray element formatted, or blank when the grid is
                // empty or that element is null. For example, a one-column grid whose array starts
                // with 5 shows 5.
                if (grid.GetColumnCount() > 1)
                {
                    return ExcelError.Value.GetText();
                }
                object[] values = grid.ToArray(false) as object[];
                if (values.Length <= 0)
                {
                    return "";
                }
                return values[0] == null ? "" : EdiHelpers.FormatAsString<object>(values[0], 'ɳ', 565);
            }
            return CellValueConverter.ToDisplayString(result);
        }

        /// <summary>
        /// Removes the cell at this position from its sheet, the queue, arrayCells and
        /// Dependencies. It then marks every cell Dependencies matches at that position as Dirty
        /// and queues it.
        /// </summary>
        public void SetCellObject(int sheet, int column, int row, object value)
        {
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore != null)
            {
                Cell2 cell = rowStore.GetOrCreateCell(column, row, false);
                // Spill cells are dirtied before the cell goes away, since after removal nothing
                // reaches them through this cell.
                if (cell != null && cell.SpillCells != null)
                {
                    for (int index = 0; index < Pop3Connection.CountItems<System.Collections.ArrayList>(cell.SpillCells, 721, 'ʝ'); index++)
                    {
                        Cell2 spill = (Cell2)ListItemGetter.GetItemAt<System.Collections.ArrayList>(cell.SpillCells, index, ')', 24);
                        spill.State = Cell2.Dirty;
                        if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(state.Options, spill, '\u0383', 896))
                        {
                            state.Options.AddItem(spill);
                        }
                    }
                }
                if (cell != null)
                {
                    rowStore.TryRemoveCell(column, row);
                    state.Options.RemoveItem(cell);
                    AlgorithmSequence.RemoveItem<object, System.Collections.ArrayList>(arrayCells, cell, 'ə', 'ɻ');
                    Dependencies.RemoveEntry(cell);
                }
            }
            // The lookup runs even when no store or cell exists, so dependents of an empty
            // position are still queued.
            System.Collections.Generic.List<Cell2> dependents = Dependencies.FindMatches(sheet, column, row) as System.Collections.Generic.List<Cell2>;
            if (dependents != null)
            {
                for (int index = 0; index < dependents.Count; index++)
                {
                    Cell2 dependent = dependents[index];
                    dependent.State = Cell2.Dirty;
                    if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(state.Options, dependent, 'á', 226))
                    {
                        state.Options.AddItem(dependent);
                    }
                }
            }
            if (IsBatching)
            {
                RecalculateAll(false);
            }
        }

        /// <summary>
        /// A count of zero or less does nothing.
        /// </summary>
        public void InsertRows(int sheet, int row, int count)
        {
            if (count <= 0)
            {
                return;
            }
            // Pending text is parsed with force first, so the dependencies walked next exist.
            if (!DependenciesBuilt)
            {
                RecalculateRows(true);
            }
            // Collection runs before DetachCellsFrom because detaching takes cells out of
            // Dependencies, after which their dependents could not be found.
            CollectDependentsFrom(sheet, -1, row);
            // Cells from row + count on are taken out of Dependencies, and those with content are
            // queued for rebinding.
            CollectFormulaCellsFrom(sheet, -1, row + count);
            // Target is set before RebindPending, so anything that reads GetCurrentChange during
            // the rebind sees this edit.
            state.Target = new TagHeader(sheet, 1, row, count);
            DetachCellsFrom(sheet, -1, row);
            RebindPending();
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore != null)
            {
                // DeleteRowRange drops the cells in rows row to row + count - 1 and moves later
                // ones up by count. For example, row 4 with count 2 removes rows 4 and 5 and moves
                // a cell at row 9 to row 7.
                rowStore.DeleteRowRange(row, count);
            }
            if (IsBatching)
            {
                RecalculateAll(false);
            }
        }

        /// <summary>
        /// Follows the same sequence as InsertRows, but formula cells are collected from row itself
        /// and the store is re-keyed with ShiftRows.
        /// </summary>
        public void DeleteRows(int sheet, int row, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (!DependenciesBuilt)
            {
                RecalculateRows(true);
            }
            CollectDependentsFrom(sheet, -1, row);
            CollectFormulaCellsFrom(sheet, -1, row);
            state.Target = new TagHeader(sheet, 2, row, count);
            DetachCellsFrom(sheet, -1, row);
            RebindPending();
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore != null)
            {
                // Every cell at or after row moves down by count. For example, row 4 with count 2
                // moves a cell at row 4 to row 6 and leaves row 3 in place.
                rowStore.ShiftRows(row, count);
            }
            if (IsBatching)
            {
                RecalculateAll(false);
            }
        }

        /// <summary>
        /// Follows the row sequence along columns, and collects formula cells from column + count
        /// on.
        /// </summary>
        public void InsertColumns(int sheet, int column, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (!DependenciesBuilt)
            {
                RecalculateRows(true);
            }
            CollectDependentsFrom(sheet, column, -1);
            CollectFormulaCellsFrom(sheet, column + count, -1);
            state.Target = new TagHeader(sheet, 4, column, count);
            DetachCellsFrom(sheet, column, -1);
            RebindPending();
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore != null)
            {
                // Drops columns column to column + count - 1 and moves later ones left by count.
                // For example, column 2 with count 3 moves column 7 to column 4.
                rowStore.DeleteColumnRange(column, count);
            }
            if (IsBatching)
            {
                RecalculateAll(false);
            }
        }

        /// <summary>
        /// Mirrors DeleteRows along columns: formula cells are collected from column itself.
        /// </summary>
        public void DeleteColumns(int sheet, int column, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (!DependenciesBuilt)
            {
                RecalculateRows(true);
            }
            CollectDependentsFrom(sheet, column, -1);
            CollectFormulaCellsFrom(sheet, column, -1);
            state.Target = new TagHeader(sheet, 3, column, count);
            DetachCellsFrom(sheet, column, -1);
            RebindPending();
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore != null)
            {
                // Every cell at or after column moves right by count, and none is removed.
                rowStore.ShiftColumns(column, count);
            }
            if (IsBatching)
            {
                RecalculateAll(false);
            }
        }

        /// <summary>
        /// Removes only the store from rowStores; no other collection is touched.
        /// </summary>
        public void RemoveRow(int sheet)
        {
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore != null)
            {
                rowStores.RemoveItem(rowStore);
            }
        }

        public void RecalculateRows(bool force)
        {
            // When unforced and already settled, no text is parsed; only the ClearList call on the
            // queue runs.
            if (!force && IsSettled)
            {
                ListClearer.ClearList<System.Collections.ArrayList>(state.Options, 'ͱ', '̢');
                return;
            }
            for (int index = 0; index < rowStores.GetCount(); index++)
            {
                RowStore rowStore = (RowStore)rowStores.GetItem(index);
                if (rowStore == null)
                {
                    continue;
                }
                // The cells are gathered into a separate list first and parsed from that list, not
                // while walking the dictionary.
                ElementList cells = new ElementList();
                foreach (Cell2 storedCell in rowStore.CellsByKey.GetValues())
                {
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(cells, storedCell, 198, 163);
                }
                for (int cellIndex = 0; cellIndex < cells.GetCount(); cellIndex++)
                {
                    Cell2 cell = (Cell2)cells.GetItem(cellIndex);
                    if (AbortRequested)
                    {
                        break;
                    }
                    // ComputeFormula returns at once for cells with no pending text, so cells
                    // already parsed keep their Content.
                    cell.ComputeFormula();
                }
            }
            // IsSettled can only be true here in a forced run, and the queue that this parsing
            // just filled is then cleared.
            if (IsSettled)
            {
                ListClearer.ClearList<System.Collections.ArrayList>(state.Options, 'Ǳ', 'Ƣ');
            }
            // An aborted pass leaves DependenciesBuilt unset, so the next caller parses again.
            if (!AbortRequested)
            {
                DependenciesBuilt = true;
            }
        }

        private void RebindPending()
        {
            // Moves the queue into rebindQueue, skipping cells the ContainsValue check finds
            // there, and then clears the queue.
            for (int index = 0; index < state.Options.GetCount(); index++)
            {
                Cell2 cell = (Cell2)state.Options.GetItem(index);
                if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(rebindQueue, cell, '˃', 704))
                {
                    rebindQueue.AddItem(cell);
                }
            }
            ListClearer.ClearList<System.Collections.ArrayList>(state.Options, 'ì', '¿');
            // RecalculateCell binds each queued formula at its cell's current position and
            // reassigns it. This puts the cell back in state.Options as Dirty for the next
            // RecalculateAll.
            for (int index = 0; index < rebindQueue.GetCount(); index++)
            {
                ((Cell2)rebindQueue.GetItem(index)).RecalculateCell();
            }
            ListClearer.ClearList<System.Collections.ArrayList>(rebindQueue, 'ͼ', '̯');
            // Named ranges are re-bound at position 0,0,0 on a clone. Any exception, including a
            // failed StringLiteral cast, is swallowed, so a failing name keeps its old operand and
            // the rest are still processed.
            foreach (Expression2 named in state.Lookup.GetValues())
            {
                try
                {
                    Expression2 operand = ((StringLiteral)named).GetOperand();
                    operand = (Expression2)operand.Clone();
                    operand = operand.Bind(0, 0, 0);
                    ((StringLiteral)named).SetOperand(operand);
                }
                catch (System.Exception)
                {
                }
            }
            // Chart formulas get the same treatment as named ranges.
            foreach (Expression2 named in chartFormulas.GetValues())
            {
                try
                {
                    Expression2 operand = ((StringLiteral)named).GetOperand();
                    operand = (Expression2)operand.Clone();
                    operand = operand.Bind(0, 0, 0);
                    ((StringLiteral)named).SetOperand(operand);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// A negative column or row is raised to 0, so -1 means the whole axis. For example, column
        /// -1 with row 5 detaches every cell in rows 5 and below in any column. Each match leaves
        /// Dependencies and has Detach called on its content, but stays in the store.
        /// </summary>
        private void DetachCellsFrom(int sheet, int column, int row)
        {
            column = column < 0 ? 0 : column;
            row = row < 0 ? 0 : row;
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore == null)
            {
                return;
            }
            foreach (Cell2 cell in rowStore.CellsByKey.GetValues())
            {
                if (cell.Column < column || cell.Row < row)
                {
                    continue;
                }
                Dependencies.RemoveEntry(cell);
                cell.Detach();
            }
        }

        /// <summary>
        /// Queues the spill cells of every cell at or beyond the position. It then queues every
        /// cell that appears as a key in the Dependencies table, whatever its sheet or position.
        /// </summary>
        private void CollectDependentsFrom(int sheet, int column, int row)
        {
            column = column < 0 ? 0 : column;
            row = row < 0 ? 0 : row;
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore != null)
            {
                foreach (Cell2 cell in rowStore.CellsByKey.GetValues())
                {
                    if (cell.Column < column || cell.Row < row || cell.SpillCells == null)
                    {
                        continue;
                    }
                    for (int index = 0; index < cell.SpillCells.GetCount(); index++)
                    {
                        if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(rebindQueue, cell.SpillCells.GetItem(index), 'Ȏ', 525))
                        {
                            rebindQueue.AddItem(cell.SpillCells.GetItem(index));
                        }
                    }
                }
            }
            System.Collections.IEnumerator keys = NetworkHelper.GetDictionaryKeysEnumerator((System.Collections.IDictionary)Dependencies.GetTable());
            while (keys.MoveNext())
            {
                Cell2 dependent = (Cell2)keys.Current;
                if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(rebindQueue, dependent, '\u038B', 904))
                {
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(rebindQueue, dependent, 593, 564);
                }
            }
        }

        /// <summary>
        /// Takes every cell at or beyond the position out of Dependencies and queues those with
        /// content for rebinding. It clamps -1 the same way DetachCellsFrom does.
        /// </summary>
        private void CollectFormulaCellsFrom(int sheet, int column, int row)
        {
            column = column < 0 ? 0 : column;
            row = row < 0 ? 0 : row;
            RowStore rowStore = FindRowStore(sheet);
            if (rowStore == null)
            {
                return;
            }
            foreach (Cell2 cell in rowStore.CellsByKey.GetValues())
            {
                if (cell.Column < column || cell.Row < row)
                {
                    continue;
                }
                Dependencies.RemoveEntry(cell);
                if (cell.HasFormula() && !NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(rebindQueue, cell, 'Ã', 192))
                {
                    rebindQueue.AddItem(cell);
                }
            }
        }

        /// <summary>
        /// Searches linearly on RowIndex; the first match wins, and null means the sheet has no
        /// store.
        /// </summary>
        private RowStore FindRowStore(int sheet)
        {
            for (int index = 0; index < rowStores.GetCount(); index++)
            {
                RowStore rowStore = (RowStore)rowStores.GetItem(index);
                if (rowStore.RowIndex == sheet)
                {
                    return rowStore;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses at position 0,0, for named and chart formulas that have no cell of their own.
        /// </summary>
        private Expression2 ParseExpression(string formula)
        {
            return state.Source.ParseFormula(0, 0, formula) as Expression2;
        }

        /// <summary>
        /// Holds the cells of one sheet index, keyed by MakeCellKey. Owner gives access to the
        /// engine's queue, arrayCells and Dependencies, which deletions here keep in step.
        /// </summary>
        public sealed class RowStore
        {
            public SafeDictionary<long, Cell2> CellsByKey;
            public SheetEngine Owner;
            /// <summary>
            /// FindCell and FindRowStore compare this against their sheet argument, and each new
            /// Cell2 receives it as its sheet index.
            /// </summary>
            public int RowIndex = -1;

            public RowStore(int rowIndex, SheetEngine owner)
            {
                RowIndex = rowIndex;
                CellsByKey = new SafeDictionary<long, Cell2>();
                Owner = owner;
            }

            /// <summary>
            /// Puts the column in the high 32 bits and the row in the low 32. For example, column 2
            /// and row 5 give 2 × 2^32 + 5 = 8589934597. The row is sign-extended, so keys stay
            /// distinct only for non-negative rows.
            /// </summary>
            public long MakeCellKey(int column, int row)
            {
                return (long)column << 32 | row;
            }

            public bool TryRemoveCell(int column, int row)
            {
                long key = MakeCellKey(column, row);
                if (CellsByKey.ContainsKey(key))
                {
                    CellsByKey.Remove(key);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// With create false, a missing cell gives null and nothing is stored.
            /// </summary>
            public Cell2 GetOrCreateCell(int column, int row, bool create)
            {
                long key = MakeCellKey(column, row);
                if (CellsByKey.ContainsKey(key))
                {
                    return CellsByKey.GetItem(key);
                }
                Cell2 cell = null;
                if (create)
                {
                    cell = new Cell2(RowIndex, column, row, Owner);
                    CellsByKey.SetItem(key, cell);
                }
                return cell;
            }

            public void CollectValuesInColumn(int column, ElementList values, ElementList rows)
            {
                foreach (Cell2 cell in CellsByKey.GetValues())
                {
                    if (cell.Column != column)
                    {
                        continue;
                    }
                    Expression2 value = cell.GetValue();
                    if (value != null)
                    {
                        values.AddItem(value);
                        rows.AddItem(cell.Row);
                    }
                }
            }

            public void CollectValuesInRow(int row, ElementList values, ElementList columns)
            {
                foreach (Cell2 cell in CellsByKey.GetValues())
                {
                    if (cell.Row != row)
                    {
                        continue;
                    }
                    Expression2 value = cell.GetValue();
                    if (value != null && (object)value != (object)Expression2.Empty)
                    {
                        values.AddItem(value);
                        columns.AddItem(cell.Column);
                    }
                }
            }

            /// <summary>
            /// Builds a new dictionary because shifted cells need new keys. Cells in the range are
            /// dropped from the engine's queue, arrayCells and Dependencies. The rest go through
            /// ShiftRow(row, -count), which moves only rows at or after row.
            /// </summary>
            public void DeleteRowRange(int row, int count)
            {
                SafeDictionary<long, Cell2> remaining = new SafeDictionary<long, Cell2>();
                foreach (Cell2 cell in CellsByKey.GetValues())
                {
                    if (cell.Row >= row && cell.Row < row + count)
                    {
                        Owner.state.Options.RemoveItem(cell);
                        Owner.arrayCells.RemoveItem(cell);
                        Owner.Dependencies.RemoveEntry(cell);
                    }
                    else
                    {
                        cell.ShiftRow(row, -count);
                        long key = MakeCellKey(cell.Column, cell.Row);
                        remaining.SetItem(key, cell);
                    }
                }
                CellsByKey = remaining;
            }

            /// <summary>
            /// Moves every cell at or after row down by count and re-keys it; no cell is removed.
            /// </summary>
            public void ShiftRows(int row, int count)
            {
                SafeDictionary<long, Cell2> shifted = new SafeDictionary<long, Cell2>();
                foreach (Cell2 cell in CellsByKey.GetValues())
                {
                    cell.ShiftRow(row, count);
                    long key = MakeCellKey(cell.Column, cell.Row);
                    shifted.SetItem(key, cell);
                }
                CellsByKey = shifted;
            }

            /// <summary>
            /// Works like DeleteRowRange on columns: cells in the range are dropped and later
            /// columns move left by count.
            /// </summary>
            public void DeleteColumnRange(int column, int count)
            {
                SafeDictionary<long, Cell2> remaining = new SafeDictionary<long, Cell2>();
                foreach (Cell2 cell in CellsByKey.GetValues())
                {
                    if (cell.Column >= column && cell.Column < column + count)
                    {
                        Owner.state.Options.RemoveItem(cell);
                        Owner.arrayCells.RemoveItem(cell);
                        Owner.Dependencies.RemoveEntry(cell);
                    }
                    else
                    {
                        cell.ShiftColumn(column, -count);
                        long key = MakeCellKey(cell.Column, cell.Row);
                        remaining.SetItem(key, cell);
                    }
                }
                CellsByKey = remaining;
            }

            /// <summary>
            /// Moves every cell at or after column right by count and re-keys it.
            /// </summary>
            public void ShiftColumns(int column, int count)
            {
                SafeDictionary<long, Cell2> shifted = new SafeDictionary<long, Cell2>();
                foreach (Cell2 cell in CellsByKey.GetValues())
                {
                    cell.ShiftColumn(column, count);
                    long key = MakeCellKey(cell.Column, cell.Row);
                    shifted.SetItem(key, cell);
                }
                CellsByKey = shifted;
            }

            internal sealed class PendingChanges
            {
                internal ElementList AddedCells;
                internal ElementList RemovedCells;
                internal string AddedNames;
                internal string RemovedNames;

                internal PendingChanges()
                {
                }
            }
        }

        /// <summary>
        /// Represents one cell. Content is the parsed expression and State drives evaluation. The
        /// private cache keeps the last value, the pending text in Format, and one rendering per
        /// InParsePass setting in Address and Text.
        /// </summary>
        public sealed class Cell2
        {
            /// <summary>
            /// Evaluating marks a cell whose Evaluate is in progress, so reaching it again during
            /// its own evaluation is recorded as circular.
            /// </summary>
            public const byte Clean = 0;
            public const byte Dirty = 1;
            public const byte Evaluating = 2;
            public Expression2 Content;
            private SheetEngine sheet;
            public byte State;
            /// <summary>
            /// These cells are dirtied and queued when this cell's value changes, when it is
            /// removed, and when a structural edit covers it.
            /// </summary>
            public ElementList SpillCells;
            public int SheetIndex = -1;
            public int Row = -1;
            public int Column = -1;
            private ForwardSheetReader.CellState cache = new ForwardSheetReader.CellState();

            public Cell2(int sheetIndex, int column, int row, SheetEngine owner)
            {
                SheetIndex = sheetIndex;
                Column = column;
                Row = row;
                sheet = owner;
            }

            /// <summary>
            /// Moves only rows at or after start. For example, start 4 with delta -2 moves row 9 to
            /// row 7 and leaves row 3.
            /// </summary>
            public void ShiftRow(int start, int delta)
            {
                if (Row >= start)
                {
                    Row += delta;
                }
            }

            public void ShiftColumn(int start, int delta)
            {
                if (Column >= start)
                {
                    Column += delta;
                }
            }

            public object GetCachedValue()
            {
                return cache.Value;
            }

            /// <summary>
            /// Clears the content and the renderings so the cell holds only a value, then lets
            /// StoreValue propagate the change.
            /// </summary>
            public void SetValue(object value)
            {
                Content = null;
                cache.Address = null;
                cache.Text = null;
                StoreValue(value);
            }

            private void StoreValue(object value)
            {
                // Null over null is no change. Null over a cached value is a change. A non-null
                // value counts only when ValuesEqual says it differs from the cached one.
                bool changed = (value != null || value != cache.Value) && (value == null || !ConnectionFacade5.ValuesEqual<object, object>(value, cache.Value, 768, 857));
                if (!changed)
                {
                    return;
                }
                cache.Value = value;
                // Only a real change propagates: spill cells and the cells Dependencies matches at
                // this position are marked Dirty and queued, which lets RecalculateAll's loop
                // follow the chain.
                if (SpillCells != null)
                {
                    for (int index = 0; index < Pop3Connection.CountItems<System.Collections.ArrayList>(SpillCells, 651, 'ˇ'); index++)
                    {
                        Cell2 spill = (Cell2)ListItemGetter.GetItemAt<System.Collections.ArrayList>(SpillCells, index, 'Ⱥ', 523);
                        spill.State = Dirty;
                        if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(sheet.state.Options, spill, 'Ι', 922))
                        {
                            sheet.state.Options.AddItem(spill);
                        }
                    }
                }
                System.Collections.Generic.List<Cell2> dependents = sheet.Dependencies.FindMatches(SheetIndex, Column, Row) as System.Collections.Generic.List<Cell2>;
                if (dependents != null)
                {
                    for (int index = 0; index < dependents.Count; index++)
                    {
                        Cell2 dependent = dependents[index];
                        dependent.State = Dirty;
                        if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(sheet.state.Options, dependent, 'ʹ', 887))
                        {
                            sheet.state.Options.AddItem(dependent);
                        }
                    }
                }
            }

            /// <summary>
            /// Applies the same rules as EvaluateFormula's result text, but to the cached value.
            /// </summary>
            public string GetDisplayText()
            {
                object value = cache.Value;
                if (value is ExcelError)
                {
                    if (value == (object)ExcelError.Empty || value == (object)ExcelError.Circular)
                    {
                        return "";
                    }
                    return ((ExcelError)value).GetText();
                }
                if (value is DataGrid)
                {
                    DataGrid grid = (DataGrid)value;
                    if (grid.GetColumnCount() > 1)
                    {
                        return ExcelError.Value.GetText();
                    }
                    object[] values = grid.ToArray(false) as object[];
                    if (values.Length <= 0)
                    {
                        return "";
                    }
                    return values[0] == null ? "" : EdiHelpers.FormatAsString<object>(values[0], 'ʗ', 721);
                }
                return CellValueConverter.ToDisplayString(value);
            }

            public object Evaluate()
            {
                // A cell without content, with Empty content, or already Clean just returns its
                // cached value.
                if (Content != null && State != Clean && (object)Content != (object)Expression2.Empty)
                {
                    switch (State)
                    {
                        // Reached only when evaluation re-enters this cell. The cached value
                        // becomes the circular error, and State stays Evaluating for the outer
                        // call to finish.
                        case Evaluating:
                            StoreValue(ExcelError.Circular);
                            break;
                        case Dirty:
                            State = Evaluating;
                            object result = Content.Evaluate(Column, Row, SheetIndex);
                            // The ResultLock marker is returned as it is without touching the
                            // cache, and the cell goes back to Dirty so it can be evaluated again.
                            if (result == (object)Expression2.ResultLock)
                            {
                                State = Dirty;
                                return result;
                            }
                            StoreValue(result);
                            if (result is ExcelError)
                            {
                                sheet.CellTypes.SetCellRange(SheetIndex, Column, Row, 3);
                            }
                            else if (result is bool)
                            {
                                sheet.CellTypes.SetCellRange(SheetIndex, Column, Row, 2);
                            }
                            else if (result is string)
                            {
                                sheet.CellTypes.SetCellRange(SheetIndex, Column, Row, 4);
                            }
                            else
                            {
                                sheet.CellTypes.SetCellRange(SheetIndex, Column, Row, 1);
                            }
                            // The display text comes from the value just stored, so the type code
                            // and the text describe the same result.
                            sheet.CellTypes.SetCellValue(SheetIndex, Column, Row, GetDisplayText());
                            State = Clean;
                            break;
                    }
                }
                return cache.Value;
            }

            public bool HasFormula()
            {
                return Content != null;
            }

            /// <summary>
            /// Renders once with InParsePass cleared and caches the result in Address until
            /// AssignFormula or SetValue clears it.
            /// </summary>
            public string GetTextValue()
            {
                if (cache.Address == null && Content != null && (object)Content != (object)Expression2.Empty)
                {
                    bool savedParsePass = sheet.InParsePass;
                    sheet.InParsePass = false;
                    cache.Address = Content.ToText(Column, Row, SheetIndex);
                    sheet.InParsePass = savedParsePass;
                }
                return cache.Address;
            }

            /// <summary>
            /// Renders with InParsePass set and caches the result in Text; unlike GetTextValue, it
            /// also renders Empty content.
            /// </summary>
            public string GetFormattedText()
            {
                if (cache.Text == null && Content != null)
                {
                    bool savedParsePass = sheet.InParsePass;
                    sheet.InParsePass = true;
                    cache.Text = Content.ToText(Column, Row, SheetIndex);
                    sheet.InParsePass = savedParsePass;
                }
                return cache.Text;
            }

            /// <summary>
            /// Pending text is parsed first, and the engine's current InParsePass picks which
            /// cached rendering comes back.
            /// </summary>
            public string GetCellText()
            {
                ComputeFormula();
                if (sheet.InParsePass)
                {
                    return GetFormattedText();
                }
                return GetTextValue();
            }

            public void SetFormulaText(string formula)
            {
                // Any cached value is dropped through StoreValue(null), which also dirties
                // dependents and spill cells.
                if (cache.Value != null)
                {
                    StoreValue(null);
                }
                // The text counts as new unless it equals a cached rendering or the pending text.
                // For example, writing back exactly what GetTextValue returned stores nothing and
                // keeps the engine flags. A null formula on a cell with content counts as a
                // change.
                bool changed = (formula != null || Content != null) && (formula == null || !TextHelper2.Matches<string, string>(formula, cache.Address, 829, 778) && !TextHelper2.Matches<string, string>(formula, cache.Text, 448, 503) && !TextHelper2.Matches<string, string>(formula, cache.Format, 468, 483));
                if (changed)
                {
                    // Only the text is kept; clearing both engine flags makes the next
                    // RecalculateRows or RecalculateAll parse it.
                    cache.Format = formula;
                    sheet.DependenciesBuilt = false;
                    sheet.IsSettled = false;
                }
            }

            /// <summary>
            /// Fills Address as well as Format, which makes ComputeFormula parse the text with
            /// InParsePass cleared.
            /// </summary>
            public void SetTextDirect(string text)
            {
                cache.Format = text;
                cache.Address = text;
                sheet.DependenciesBuilt = false;
                sheet.IsSettled = false;
            }

            /// <summary>
            /// Binds a clone of the content at the current position and reinstalls it through
            /// AssignFormula. A NotSupportedException from Clone or Bind leaves the old content in
            /// place, and a cell without content is skipped.
            /// </summary>
            public void RecalculateCell()
            {
                if (Content == null)
                {
                    return;
                }
                try
                {
                    Expression2 bound = (Expression2)Content.Clone();
                    bound = bound.Bind(Column, Row, SheetIndex);
                    AssignFormula(bound);
                }
                catch (System.NotSupportedException)
                {
                }
            }

            internal void ComputeFormula()
            {
                // Nothing happens when no text is pending.
                if (cache.Format == null || EncodeStream.GetStringLength<string>(cache.Format, 1010, 965) <= 0)
                {
                    return;
                }
                bool savedParsePass = sheet.InParsePass;
                // The parse mode follows the text's origin: a non-empty Address clears
                // InParsePass, a non-empty Text sets it, and otherwise the engine's current
                // setting stands.
                if (cache.Address != null && EncodeStream.GetStringLength<string>(cache.Address, 665, 686) > 0)
                {
                    sheet.InParsePass = false;
                }
                else if (cache.Text != null && EncodeStream.GetStringLength<string>(cache.Text, 969, 1022) > 0)
                {
                    sheet.InParsePass = true;
                }
                Expression2 expression = null;
                try
                {
                    expression = sheet.state.Source.ParseFormula(Column, Row, cache.Format) as Expression2;
                    // An Empty result is reported as an invalid formula with code 508, but it is
                    // still assigned below.
                    if ((object)expression == (object)Expression2.Empty)
                    {
                        sheet.functionRegistry.GetHost().OnResult(508, PathAndCryptoSupport.JoinPaths<string, string>("Invalid formula: ", cache.Format, 261, 290));
                    }
                }
                catch (CodedException ex)
                {
                    // With ThrowOnErrors cleared, the error leaves as a ConnectionException. With
                    // it set, the error is reported and expression stays null, so AssignFormula
                    // below clears the content.
                    if (!sheet.ThrowOnErrors)
                    {
                        throw new ConnectionException(508, ex.GetDescription());
                    }
                    sheet.functionRegistry.GetHost().OnResult(ex.GetErrorCode(), ex.GetDescription());
                }
                sheet.InParsePass = savedParsePass;
                AssignFormula(expression);
                if ((object)expression != (object)Expression2.Empty)
                {
                    cache.Format = null;
                    cache.Address = null;
                    cache.Text = null;
                }
            }

            /// <summary>
            /// Parses pending text first, so the returned Content is current.
            /// </summary>
            public Expression2 GetValue()
            {
                ComputeFormula();
                return Content;
            }

            public void AssignFormula(Expression2 expression)
            {
                // The cell leaves arrayCells and Dependencies before the swap. The old content
                // gets VisitLast and the new content gets VisitFirst with this cell, the same pair
                // that Detach and Attach use.
                sheet.arrayCells.RemoveItem(this);
                sheet.Dependencies.RemoveEntry(this);
                if (Content != null)
                {
                    Content.VisitLast(this);
                }
                Content = expression;
                if (Content != null)
                {
                    Content.VisitFirst(this);
                }
                // Clearing all text caches also drops any pending Format text.
                cache.Address = null;
                cache.Text = null;
                cache.Format = null;
                // Only real content is queued as Dirty; null or Empty leaves the cell out of the
                // queue.
                if (Content != null && (object)Content != (object)Expression2.Empty)
                {
                    State = Dirty;
                    if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(sheet.state.Options, this, '\u0017', 20))
                    {
                        sheet.state.Options.AddItem(this);
                    }
                    // A ListExpression with CanEvaluate true joins arrayCells, which
                    // RecalculateAll(false) re-dirties on every call.
                    if (Content is ListExpression && ((ListExpression)Content).CanEvaluate())
                    {
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(sheet.arrayCells, this, 636, 537);
                    }
                }
            }

            /// <summary>
            /// Calls VisitFirst on the content without touching the queue or caches. Detach is the
            /// VisitLast counterpart, used by DetachCellsFrom.
            /// </summary>
            public void Attach()
            {
                if (Content != null)
                {
                    Content.VisitFirst(this);
                }
            }

            public void Detach()
            {
                if (Content != null)
                {
                    Content.VisitLast(this);
                }
            }

            /// <summary>
            /// Returns text not yet parsed; it is null once ComputeFormula or AssignFormula has
            /// run.
            /// </summary>
            internal string GetFormulaText()
            {
                return cache.Format;
            }
        }
    }
}
