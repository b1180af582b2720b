/*
 * Drives recalculation and structural edits for a workbook. ProcessQueue marks cells dirty when
 * needed, then evaluates queued and pending cells one by one, throwing a stored error when a
 * result comes back empty. Row and column inserts and deletes run a fixed sequence. First they
 * make sure cells are marked, then they detach formulas in the affected region and gather the
 * region's dependents and shifting formulas into affectedCells. They then record the operation,
 * and RelocateFormulas rebuilds every gathered formula and re-targets named ranges before the
 * sheet's row list changes. affectedCells and CellQueue are shared by these steps and emptied by
 * RelocateFormulas.
 */
using System;
using System.Collections.Generic;
using MelmeTro.ExcelOps.calc;

namespace FormulaEngine
{
    sealed class RecalcEngine
    {
        private Logger logger;
        private FormulaException error;
        private ExcelWorkbook workbook;
        /// <summary>
        /// Keyed by sheet style index, row and column packed into one long, so each cell is
        /// gathered at most once per edit; the first entry stored for a key is kept.
        /// </summary>
        private MyHashtable<long, Cell2> affectedCells;

        /// <summary>
        /// Cells registered as changed; structural edits remove region cells from it, and
        /// CollectDependents adds everything left in it to affectedCells.
        /// </summary>
        internal DependencyIndex ChangedCells;
        /// <summary>
        /// Cells to evaluate in ProcessQueue or to relocate in RelocateFormulas; both drain the
        /// queue and clear it afterwards.
        /// </summary>
        internal PendingCellQueue CellQueue;
        private CellAddress lastOperation;
        private FunctionRegistry2 functions;
        private FormulaParser parser;
        /// <summary>
        /// Enqueued again at the start of every ProcessQueue call; nothing here removes entries
        /// from it.
        /// </summary>
        internal MyHashtable<long, Cell2> PendingCells;

        /// <summary>
        /// Operand codes run 101 to 122, skipping 114 and 115, with 200 and 201 set apart after
        /// them.
        /// </summary>
        public static int OpNumber = 101;
        public static int OpText = 102;
        public static int OpBoolean = 103;
        public static int OpError = 104;
        public static int OpBlank = 105;
        public static int OpReference = 106;
        public static int OpArray = 107;
        public static int OpName = 108;
        public static int OpFunction = 109;
        public static int OpArea = 110;
        public static int OpMissing = 111;
        public static int OpStructure = 112;
        public static int OpLambda = 113;
        public static int OpSpill = 116;
        public static int OpDynamic = 117;
        public static int OpPending = 118;
        public static int OpRetired = 119;
        public static int OpDeleted = 120;
        public static int OpVolatile = 121;
        public static int OpLast = 122;
        public static int OpRangeStart = 200;
        public static int OpRangeEnd = 201;

        public RecalcEngine(ExcelWorkbook workbook)
        {
            this.workbook = workbook;
            this.parser = new FormulaParser(workbook);
            this.functions = new FunctionRegistry2();
            InitializeTables();
        }

        /// <summary>
        /// Replaces all four tables with empty ones, discarding any gathered or pending cells; the
        /// constructor calls it, so the tables are never null.
        /// </summary>
        public void InitializeTables()
        {
            this.affectedCells = new MyHashtable<long, Cell2>();
            this.CellQueue = new PendingCellQueue();
            this.ChangedCells = new DependencyIndex();
            this.PendingCells = new MyHashtable<long, Cell2>();
        }

        public void SetWorkbook(Logger logger)
        {
            this.logger = logger;
            this.parser.SetLogger(this.logger);
        }

        public void SetError(FormulaException error)
        {
            this.error = error;
        }

        public void ProcessQueue(Boolean force)
        {
            // With force false, cells are marked again only if the workbook is not yet calculated
            // (see MarkAllCellsDirty).
            if (!this.workbook.GetCalcSettings().CellsMarked)
            {
                this.MarkAllCellsDirty(force);
            }

            foreach (Cell2 pending in this.PendingCells.Values())
            {
                this.CellQueue.Enqueue(pending);
            }

            while (this.CellQueue.GetPendingCount() > 0)
            {
                Cell2 cell = this.CellQueue.Dequeue();

                // A cell whose state is 0 is skipped without being evaluated.
                if (cell.state == 0)
                {
                    continue;
                }

                // Evaluation happens inside GetCalculatedValue; the result is used only for the
                // error check below.
                Object value = cell.GetCalculatedValue();

                // The stored error is thrown only when all three hold: the value is
                // ErrorValue.Empty, SetError has supplied an error, and calc settings are not
                // locked. Throwing leaves the rest of the queue undrained and Calculated
                // unchanged.
                if (value == ErrorValue.Empty && this.error != null && !this.workbook.GetCalcSettings().IsLocked())
                {
                    throw this.error;
                }
            }

            // Reached only once the queue is empty; setting Calculated makes a later non-forced
            // MarkAllCellsDirty skip the full sweep.
            this.CellQueue.Clear();
            this.workbook.GetCalcSettings().Calculated = true;
        }

        /// <summary>
        /// Calls Recalculate on every cell of every sheet when forced or when the workbook is not
        /// calculated. Example: force false with Calculated true goes straight to the else branch,
        /// which only clears the queue and leaves CellsMarked as it was.
        /// </summary>
        public void MarkAllCellsDirty(Boolean force)
        {
            if (force || !this.workbook.GetCalcSettings().Calculated)
            {
                for (Int32 i = 0; i < this.workbook.GetSheetCount(); ++i)
                {
                    Worksheet sheet = this.workbook.GetSheet(i);

                    for (Int32 rowIndex = 0; rowIndex < sheet.GetRowList().GetRowCount(); ++rowIndex)
                    {
                        Row row = sheet.GetRowList().GetRow(rowIndex);

                        for (Int32 cellIndex = 0; cellIndex < row.GetCellCount(); ++cellIndex)
                        {
                            Cell2 cell = row.GetCell(cellIndex);
                            cell.Recalculate();
                        }
                    }
                }

                // True here only when the sweep was forced on an already calculated workbook;
                // anything queued earlier is then dropped.
                if (this.workbook.GetCalcSettings().Calculated)
                {
                    this.CellQueue.Clear();
                }

                this.workbook.GetCalcSettings().CellsMarked = true;
            }
            else
            {
                this.CellQueue.Clear();
            }
        }

        public FormulaParser GetGraph()
        {
            return this.parser;
        }

        public FunctionRegistry2 GetEvaluator()
        {
            return this.functions;
        }

        public CellAddress GetLastOperation()
        {
            return this.lastOperation;
        }

        /// <summary>
        /// Returns without change when count is zero or negative. For start 4 and count 2, formulas
        /// are detached and dependents gathered from row 4 on, while formulas from row 6 on are
        /// gathered as shifted.
        /// </summary>
        public void InsertRows(Worksheet sheet, Int32 start, Int32 count)
        {
            if (count <= 0)
            {
                return;
            }

            // Cells must be marked before detaching, so a workbook never marked gets a forced full
            // sweep first.
            if (!this.workbook.GetCalcSettings().CellsMarked)
            {
                this.MarkAllCellsDirty(true);
            }

            // The -1 column argument is clamped to 0, so every column of the rows at or after
            // start is covered.
            this.DetachFormulas(sheet, -1, start);
            this.CollectDependents(sheet, -1, start);
            this.CollectShiftedFormulas(sheet, -1, start + count);
            // Stored before RelocateFormulas runs, so the operation is in place while formulas are
            // rebuilt; GetLastOperation returns it afterwards.
            this.lastOperation = new CellAddress(sheet, 1, start, count);
            this.RelocateFormulas();
            sheet.GetRowList().RemoveColumns(start, count);
        }

        public void DeleteRows(Worksheet sheet, Int32 start, Int32 count)
        {
            if (count <= 0)
            {
                return;
            }

            if (!this.workbook.GetCalcSettings().CellsMarked)
            {
                this.MarkAllCellsDirty(true);
            }

            this.DetachFormulas(sheet, -1, start);
            this.CollectDependents(sheet, -1, start);
            // Unlike InsertRows, shifted formulas are gathered from start itself rather than from
            // start plus count.
            this.CollectShiftedFormulas(sheet, -1, start);
            this.lastOperation = new CellAddress(sheet, 2, start, count);
            this.RelocateFormulas();
            sheet.GetRowList().InsertColumns(start, count);
        }

        public void InsertColumns(Worksheet sheet, Int32 start, Int32 count)
        {
            if (count <= 0)
            {
                return;
            }

            if (!this.workbook.GetCalcSettings().CellsMarked)
            {
                this.MarkAllCellsDirty(true);
            }

            // Here the row argument is -1 and clamps to 0, so every row is scanned and only
            // columns at or after start are affected.
            this.DetachFormulas(sheet, start, -1);
            this.CollectDependents(sheet, start, -1);
            this.CollectShiftedFormulas(sheet, start + count, -1);
            this.lastOperation = new CellAddress(sheet, 4, start, count);
            this.RelocateFormulas();
            sheet.GetRowList().DeleteRows(start, count);
        }

        public void DeleteColumns(Worksheet sheet, Int32 start, Int32 count)
        {
            if (count <= 0)
            {
                return;
            }

            if (!this.workbook.GetCalcSettings().CellsMarked)
            {
                this.MarkAllCellsDirty(true);
            }

            this.DetachFormulas(sheet, start, -1);
            this.CollectDependents(sheet, start, -1);
            this.CollectShiftedFormulas(sheet, start, -1);
            this.lastOperation = new CellAddress(sheet, 3, start, count);
            this.RelocateFormulas();
            sheet.GetRowList().InsertRows(start, count);
        }

        /// <summary>
        /// Three phases: drain CellQueue into affectedCells; reset the parser and call CopyFormula
        /// on each gathered cell; re-target every named range. affectedCells is cleared between
        /// phases, so the next edit starts empty.
        /// </summary>
        private void RelocateFormulas()
        {
            while (this.CellQueue.GetPendingCount() > 0)
            {
                Cell2 cell = this.CellQueue.Dequeue();
                // Packs the cell into one key: style index shifted left 34 bits, plus row shifted
                // 14 bits, plus column. Example: style index 1, row 3, column 5 gives 17179869184
                // + 49152 + 5 = 17179918341. Keys stay distinct only while column is below 16384
                // and row below 2^20.
                long key = ((long)cell.GetSheet().GetStyleIndex() << 34) + ((long)cell.row << 14) + (long)cell.column;

                if (!this.affectedCells.ContainsKey(key))
                {
                    this.affectedCells.Put(key, cell);
                }
            }

            this.CellQueue.Clear();

            // The parser is reset before any formula is copied, so every CopyFormula call starts
            // from a reset parser.
            this.parser.Reset();

            foreach (Cell2 affected in this.affectedCells.Values())
            {
                affected.CopyFormula();
            }

            this.affectedCells.Clear();

            foreach (NamedReferenceNode namedRange in this.workbook.GetNamedRanges().Values())
            {
                try
                {
                    // The target is cloned and relocated with zero offsets. SetTarget runs only if
                    // both succeed; any exception leaves that name's target as it was, and the
                    // loop moves on to the next name.
                    FormulaNode target = namedRange.GetTarget();
                    target = (FormulaNode)target.Clone();
                    target = target.Relocate(0, 0, null, this.workbook);
                    namedRange.SetTarget(target);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Visits every cell in the sheet; those at or past both clamped bounds lose their
        /// ChangedCells entry and their formula.
        /// </summary>
        private void DetachFormulas(Worksheet sheet, Int32 fromRow, Int32 fromColumn)
        {
            fromRow = (fromRow < 0) ? 0 : fromRow;
            fromColumn = (fromColumn < 0) ? 0 : fromColumn;

            for (Int32 i = 0; i < sheet.GetRowList().GetRowCount(); ++i)
            {
                Row row = sheet.GetRowList().GetRow(i);

                for (Int32 cellIndex = 0; cellIndex < row.GetCellCount(); ++cellIndex)
                {
                    Cell2 cell = row.GetCell(cellIndex);

                    if (cell.row >= fromRow && cell.column >= fromColumn)
                    {
                        this.ChangedCells.Remove(cell);
                        cell.DetachFormula();
                    }
                }
            }
        }

        /// <summary>
        /// Two sources feed affectedCells, each keeping existing keys. First comes the dependents
        /// table of each cell in the region, copied entry by entry. Then comes every cell still in
        /// ChangedCells, whatever its position.
        /// </summary>
        private void CollectDependents(Worksheet sheet, Int32 fromRow, Int32 fromColumn)
        {
            fromRow = (fromRow < 0) ? 0 : fromRow;
            fromColumn = (fromColumn < 0) ? 0 : fromColumn;

            for (Int32 i = 0; i < sheet.GetRowList().GetRowCount(); ++i)
            {
                Row row = sheet.GetRowList().GetRow(i);

                for (Int32 cellIndex = 0; cellIndex < row.GetCellCount(); ++cellIndex)
                {
                    Cell2 cell = row.GetCell(cellIndex);

                    if (cell.row >= fromRow && cell.column >= fromColumn)
                    {
                        // Cells with no dependents table are skipped.
                        if (cell.dependents == null)
                        {
                            continue;
                        }

                        foreach (long key in cell.dependents.Keys())
                        {
                            if (!this.affectedCells.ContainsKey(key))
                            {
                                this.affectedCells.Put(key, cell.dependents.Get(key));
                            }
                        }
                    }
                }
            }

            foreach (Cell2 changed in this.ChangedCells.GetTable().Keys())
            {
                long key = ((long)changed.GetSheet().GetStyleIndex() << 34) + ((long)changed.row << 14) + (long)changed.column;

                if (!this.affectedCells.ContainsKey(key))
                {
                    this.affectedCells.Put(key, changed);
                }
            }
        }

        /// <summary>
        /// Region cells are dropped from ChangedCells whether or not they hold a formula; only
        /// those with a formula are added to affectedCells.
        /// </summary>
        private void CollectShiftedFormulas(Worksheet sheet, Int32 fromRow, Int32 fromColumn)
        {
            fromRow = (fromRow < 0) ? 0 : fromRow;
            fromColumn = (fromColumn < 0) ? 0 : fromColumn;

            for (Int32 i = 0; i < sheet.GetRowList().GetRowCount(); ++i)
            {
                Row row = sheet.GetRowList().GetRow(i);

                for (Int32 cellIndex = 0; cellIndex < row.GetCellCount(); ++cellIndex)
                {
                    Cell2 cell = row.GetCell(cellIndex);

                    if (cell.row >= fromRow && cell.column >= fromColumn)
                    {
                        this.ChangedCells.Remove(cell);

                        if (cell.HasFormula())
                        {
                            long key = ((long)cell.GetSheet().GetStyleIndex() << 34) + ((long)cell.row << 14) + (long)cell.column;

                            if (!this.affectedCells.ContainsKey(key))
                            {
                                this.affectedCells.Put(key, cell);
                            }
                        }
                    }
                }
            }
        }
    }
}
