/*
 * Tracks and recalculates workbook formulas and keeps references consistent when rows or columns
 * are inserted or deleted. A calculation pass resolves every cell formula once per workbook, then
 * drains a queue of pending cells. A calculation error raises the configured exception unless the
 * settings ignore such errors. Each structural edit resolves formulas, gathers and detaches the
 * cells past the change point into a hash keyed by sheet, row and column, and records the change.
 * It then relocates the gathered formulas and defined names, and only then shifts the cell store.
 */
using System;
using MelmeTro.ExcelOps.calc;

namespace App.Metadata
{
    /// <summary>
    /// Holds one bound as a number plus a relative flag, where a relative bound is measured from an
    /// offset the caller supplies. Unbounded (value -1, absolute) is recognised by reference, so a
    /// separately built RangeBound(-1, false) counts as an ordinary bound.
    /// </summary>
    internal sealed class RangeBound : ICloneable
    {
        private int value;
        private bool relative;

        public static RangeBound Unbounded = new RangeBound(-1, false);

        public RangeBound(int value, bool relative)
        {
            this.value = value;
            this.relative = relative;
        }

        public int GetValue()
        {
            return value;
        }

        public void SetValue(int value)
        {
            this.value = value;
        }

        /// <summary>
        /// An absolute bound ignores the offset and a relative one adds it; value 2 with offset 10
        /// gives 12 if relative and 2 if absolute.
        /// </summary>
        public int AddOffset(int offset)
        {
            int num;
            if (!relative)
            {
                num = this.value;
            }
            else
            {
                num = offset + this.value;
            }
            return num;
        }

        public bool IsRelative()
        {
            return relative;
        }

        public void SetRelative(bool relative)
        {
            this.relative = relative;
        }

        /// <summary>
        /// Returns the bound that resolves to the smaller position once offset is added to relative
        /// ones; first must not be null. If either argument is Unbounded, or second is null, first
        /// is returned. Example: first 3 relative, second 5 absolute, offset 4 resolves to 7
        /// against 5, so second wins. On a tie, preferRelative picks first when first is relative,
        /// else second; otherwise first is kept unless it is relative.
        /// </summary>
        public static RangeBound Earlier(RangeBound first, RangeBound second, int offset, bool preferRelative)
        {
            if (first == Unbounded || second == Unbounded)
            {
                return first;
            }
            if (second == null)
            {
                return first;
            }
            int num = first.GetValue();
            if (first.IsRelative())
            {
                num += offset;
            }
            int num2 = second.GetValue();
            if (second.IsRelative())
            {
                num2 += offset;
            }
            if (num > num2)
            {
                return second;
            }
            if (num == num2)
            {
                if (!preferRelative)
                {
                    return first.IsRelative() ? second : first;
                }
                return first.IsRelative() ? first : second;
            }
            else
            {
                return first;
            }
        }

        /// <summary>
        /// Values and flags are never compared: the result is false only when exactly one argument
        /// is the Unbounded instance.
        /// </summary>
        public static bool SameBound(RangeBound first, RangeBound second)
        {
            bool result = true;
            if (first == Unbounded || second == Unbounded)
            {
                result = (first == second);
            }
            return result;
        }

        /// <summary>
        /// A clone of Unbounded is a new object, so it no longer matches Unbounded in Earlier or
        /// SameBound.
        /// </summary>
        public object Clone()
        {
            object obj = new RangeBound(value, relative);
            return obj;
        }
    }

    /// <summary>
    /// Backed either by a sheet range, read from the cell store on demand, or by a jagged array of
    /// ready values; HasData is true only for the array form.
    /// </summary>
    internal sealed class ValueGrid
    {
        private CellRange range;
        private object[][] values;

        public ValueGrid(CellRange range)
        {
            this.range = range;
        }

        public ValueGrid(object[][] values)
        {
            this.values = values;
        }

        /// <summary>
        /// Array form concatenates the rows in order, keeps nulls and ignores skipEmpty. Range form
        /// reads column by column, so columns 0-1 and rows 0-1 yield (c0,r0), (c0,r1), (c1,r0),
        /// (c1,r1). Absent cells give null unless skipEmpty is set, and pending cells are always
        /// dropped, so the result can be shorter than the range.
        /// </summary>
        public object[] Flatten(bool skipEmpty)
        {
            var arrayList = new System.Collections.Generic.List<object>();
            if (values != null)
            {
                foreach (object[] current in values)
                {
                    arrayList.AddRange(current);
                }
            }
            else
            {
                CellStore cells = range.GetSheet().GetCellStore();
                for (int i = range.GetFirstCol(); i <= range.GetLastCol(); i++)
                {
                    for (int j = range.GetFirstRow(); j <= range.GetLastRow(); j++)
                    {
                        Cell2 cell = cells.GetCell(i, j, false);
                        if (cell == null)
                        {
                            if (skipEmpty)
                            {
                                continue;
                            }
                            arrayList.Add(null);
                            continue;
                        }
                        object obj = cell.Evaluate();
                        if (obj == Formula2.Pending)
                        {
                            continue;
                        }
                        arrayList.Add(cell.Evaluate());
                    }
                }
            }
            object[] result = arrayList.ToArray();
            return result;
        }

        /// <summary>
        /// Range form counts the column span, matching Flatten's outer loop (columns 2 to 4 give
        /// 3). Array form counts inner arrays, and the result is 0 when neither form is set.
        /// </summary>
        public int RowCount()
        {
            int result;
            if (range != null)
            {
                result = range.GetLastCol() - range.GetFirstCol() + 1;
            }
            else
            {
                if (values != null)
                {
                    result = values.Length;
                }
                else
                {
                    result = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Range form counts the row span (rows 10 to 14 give 5); array form uses the first inner
        /// array's length, or 0 for an empty array.
        /// </summary>
        public int ColumnCount()
        {
            int result;
            if (range != null)
            {
                result = range.GetLastRow() - range.GetFirstRow() + 1;
            }
            else
            {
                if (values != null && values.Length > 0)
                {
                    result = values[0].Length;
                }
                else
                {
                    result = 0;
                }
            }
            return result;
        }

        public bool HasData()
        {
            return values != null;
        }

        internal CellRange GetSource()
        {
            return range;
        }
    }

    /// <summary>
    /// affectedCells gathers formula cells to relocate during a structural edit, and calcQueue
    /// holds cells awaiting evaluation. pendingFormulas is requeued on every Calculate, and cellSet
    /// is the dependency index that edits prune.
    /// </summary>
    internal sealed class CalcEngine
    {
        private CalcOptions calcOptions;
        private CalcException calcException;
        private ExcelWorkbook workbook;
        private MelmeTro.ExcelOps.calc.MyHashtable<long, Cell2> affectedCells;
        private SheetRange pendingChange;
        private FunctionRegistry functionRegistry;
        private FormulaParser parser;
        internal CellDependencyIndex cellSet;
        internal CellWalker calcQueue;
        internal MelmeTro.ExcelOps.calc.MyHashtable<long, Cell2> pendingFormulas;
        public static int OperationCode101 = 101;
        public static int OperationCode102 = 102;
        public static int OperationCode103 = 103;
        public static int OperationCode104 = 104;
        public static int OperationCode105 = 105;
        public static int OperationCode106 = 106;
        public static int OperationCode107 = 107;
        public static int OperationCode108 = 108;
        public static int OperationCode109 = 109;
        public static int OperationCode110 = 110;
        public static int OperationCode111 = 111;
        public static int OperationCode112 = 112;
        public static int OperationCode113 = 113;
        public static int OperationCode116 = 116;
        public static int OperationCode117 = 117;
        public static int OperationCode118 = 118;
        public static int OperationCode119 = 119;
        public static int OperationCode120 = 120;
        public static int OperationCode121 = 121;
        public static int OperationCode122 = 122;
        public static int OperationCode200 = 200;
        public static int OperationCode201 = 201;

        public CalcEngine(ExcelWorkbook workbook)
        {
            this.workbook = workbook;
            parser = new FormulaParser(workbook);
            functionRegistry = new FunctionRegistry();
            ResetCaches();
        }

        /// <summary>
        /// Replaces the four cell collections with empty ones; the parser and function registry
        /// survive.
        /// </summary>
        public void ResetCaches()
        {
            affectedCells = new MelmeTro.ExcelOps.calc.MyHashtable<long, Cell2>();
            calcQueue = new CellWalker();
            cellSet = new CellDependencyIndex();
            pendingFormulas = new MelmeTro.ExcelOps.calc.MyHashtable<long, Cell2>();
        }

        public void SetWorkbook(CalcOptions options)
        {
            calcOptions = options;
            parser.SetLogger(calcOptions);
        }

        public void SetErrorHandler(CalcException exception)
        {
            calcException = exception;
        }

        /// <summary>
        /// Resolves formulas first if not yet done, then queues every pendingFormulas cell and
        /// evaluates the queue, skipping cells whose evalState is 0. pendingFormulas is not
        /// cleared, so those cells are queued again on the next call.
        /// </summary>
        public void Calculate(bool force)
        {
            if (!workbook.GetSettings().FormulasResolved)
            {
                RecalcAllSheets(force);
            }
            var enumerator = pendingFormulas.Values().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Cell2 cell = enumerator.Current;
                    calcQueue.Enqueue(cell);
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
            while (calcQueue.GetRemaining() > 0)
            {
                Cell2 queued = calcQueue.Dequeue();
                if (queued.evalState == 0)
                {
                    continue;
                }
                var value = queued.Evaluate();
                // Throws only for CalcError when a handler was set and errors are not ignored; a
                // throw leaves the queue part-drained and Calculated unset.
                if (value != ErrorValue.CalcError || calcException == null || workbook.GetSettings().IgnoreCalcErrors())
                {
                    continue;
                }
                throw calcException;
            }
            calcQueue.Reset();
            workbook.GetSettings().Calculated = true;
        }

        /// <summary>
        /// With force false and Calculated already set, this only resets the queue and returns,
        /// leaving FormulasResolved false. Otherwise every cell's formula is resolved and
        /// FormulasResolved is set, so later calls skip this walk.
        /// </summary>
        public void RecalcAllSheets(bool force)
        {
            if (!force && workbook.GetSettings().Calculated)
            {
                calcQueue.Reset();
                return;
            }
            for (int i = 0; i < workbook.GetSheetCount(); i++)
            {
                Worksheet sheet = workbook.GetSheet(i);
                for (int j = 0; j < sheet.GetCellStore().GetRowCount(); j++)
                {
                    SheetData rowData = sheet.GetCellStore().GetRowData(j);
                    for (int k = 0; k < rowData.GetCellCount(); k++)
                    {
                        Cell2 cell = rowData.GetCellAt(k);
                        cell.ResolveFormula();
                    }
                }
            }
            if (workbook.GetSettings().Calculated)
            {
                calcQueue.Reset();
            }
            workbook.GetSettings().FormulasResolved = true;
        }

        public FormulaParser GetDependencyTracker()
        {
            return parser;
        }

        public FunctionRegistry GetChainState()
        {
            return functionRegistry;
        }

        public SheetRange GetPendingChange()
        {
            return pendingChange;
        }

        /// <summary>
        /// Order matters: formulas are resolved so dependency data exists, and affected cells are
        /// gathered while the store still has the old layout. The change is recorded before
        /// relocation, and the store shifts last. A count of zero or less does nothing.
        /// </summary>
        public void InsertRows(Worksheet sheet, int start, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (!workbook.GetSettings().FormulasResolved)
            {
                RecalcAllSheets(true);
            }
            // The helpers take the row threshold first and the column threshold second, and -1
            // becomes 0; start sits in the column slot here, so start 5 takes cells in columns 5
            // and up across all rows.
            DetachCells(sheet, -1, start);
            CollectDependents(sheet, -1, start);
            // Kind 1 removes count rows at start, so moved cells are collected from start + count;
            // the removed ones are not relocated.
            CollectShiftedCells(sheet, -1, start + count);
            // The kind codes (as CellReference.Relocate reads them) are 1 delete rows, 2 insert
            // rows, 4 delete columns, 3 insert columns.
            pendingChange = new SheetRange(sheet, 1, start, count);
            // pendingChange is already set when relocation runs and stays set until the next edit
            // replaces it.
            ApplyPendingChange();
            sheet.GetCellStore().InsertRows(start, count);
        }

        /// <summary>
        /// Same steps as InsertRows, except shifted formula cells are gathered from start rather
        /// than start + count, and the change is recorded as kind 2.
        /// </summary>
        public void DeleteRows(Worksheet sheet, int start, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (!workbook.GetSettings().FormulasResolved)
            {
                RecalcAllSheets(true);
            }
            DetachCells(sheet, -1, start);
            CollectDependents(sheet, -1, start);
            CollectShiftedCells(sheet, -1, start);
            pendingChange = new SheetRange(sheet, 2, start, count);
            ApplyPendingChange();
            sheet.GetCellStore().DeleteRows(start, count);
        }

        /// <summary>
        /// Same steps as InsertRows with start in the row slot, so cells with row &gt;= start are
        /// detached. Formula cells with row &gt;= start + count are relocated.
        /// </summary>
        public void InsertColumns(Worksheet sheet, int start, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (!workbook.GetSettings().FormulasResolved)
            {
                RecalcAllSheets(true);
            }
            DetachCells(sheet, start, -1);
            CollectDependents(sheet, start, -1);
            CollectShiftedCells(sheet, start + count, -1);
            pendingChange = new SheetRange(sheet, 4, start, count);
            ApplyPendingChange();
            sheet.GetCellStore().InsertColumns(start, count);
        }

        /// <summary>
        /// Like InsertColumns, but shifted cells are gathered from row start.
        /// </summary>
        public void DeleteColumns(Worksheet sheet, int start, int count)
        {
            if (count <= 0)
            {
                return;
            }
            if (!workbook.GetSettings().FormulasResolved)
            {
                RecalcAllSheets(true);
            }
            DetachCells(sheet, start, -1);
            CollectDependents(sheet, start, -1);
            CollectShiftedCells(sheet, start, -1);
            pendingChange = new SheetRange(sheet, 3, start, count);
            ApplyPendingChange();
            sheet.GetCellStore().DeleteColumns(start, count);
        }

        /// <summary>
        /// Cells still queued are merged into affectedCells, keeping any entry already there. The
        /// queue and parser are then reset and each gathered cell relocates its formula once. The
        /// set is emptied for the next edit.
        /// </summary>
        private void ApplyPendingChange()
        {
            while (calcQueue.GetRemaining() > 0)
            {
                Cell2 queued = calcQueue.Dequeue();
                // Sheet index sits from bit 34, row from bit 14 and column in the low 14 bits;
                // sheet 1, row 2, column 3 gives 17179869184 + 32768 + 3 = 17179901955. Keys stay
                // distinct while columns are below 16384 and rows below 2^20.
                long key = ((long)queued.GetSheet().GetIndex() << 34) + ((long)queued.row << 14) + queued.col;
                if (!affectedCells.ContainsKey(key))
                {
                    affectedCells.Put(key, queued);
                }
            }
            calcQueue.Reset();
            parser.Reset();
            foreach (Cell2 cell in affectedCells.Values())
            {
                cell.RelocateFormula();
            }
            affectedCells.Clear();
            // Each name's target is cloned, relocated with zero offsets and stored back. An
            // exception skips SetTarget, so that name keeps its old target and the loop continues.
            foreach (NamedReference reference in workbook.GetDefinedNameTable().Values())
            {
                try
                {
                    Formula2 formula = reference.GetTarget();
                    formula = (Formula2)formula.Clone();
                    formula = formula.Relocate(0, 0, null, workbook);
                    reference.SetTarget(formula);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Negative thresholds become 0, so -1 places no limit on that axis.
        /// </summary>
        private void DetachCells(Worksheet sheet, int fromRow, int fromCol)
        {
            fromRow = ((fromRow >= 0) ? fromRow : 0);
            fromCol = ((fromCol >= 0) ? fromCol : 0);
            for (int i = 0; i < sheet.GetCellStore().GetRowCount(); i++)
            {
                SheetData rowData = sheet.GetCellStore().GetRowData(i);
                for (int j = 0; j < rowData.GetCellCount(); j++)
                {
                    Cell2 cell = rowData.GetCellAt(j);
                    if (cell.row >= fromRow && cell.col >= fromCol)
                    {
                        cellSet.Remove(cell);
                        cell.DetachFromFormula();
                    }
                }
            }
        }

        /// <summary>
        /// For cells at or past both thresholds, every entry of the cell's dependents map is added
        /// under that map's own key. Then every cell in the index's dependencies, from any sheet,
        /// is added under its computed key. Existing keys are never overwritten.
        /// </summary>
        private void CollectDependents(Worksheet sheet, int fromRow, int fromCol)
        {
            fromRow = ((fromRow >= 0) ? fromRow : 0);
            fromCol = ((fromCol >= 0) ? fromCol : 0);
            for (int i = 0; i < sheet.GetCellStore().GetRowCount(); i++)
            {
                SheetData rowData = sheet.GetCellStore().GetRowData(i);
                for (int j = 0; j < rowData.GetCellCount(); j++)
                {
                    Cell2 cell = rowData.GetCellAt(j);
                    if (cell.row < fromRow || cell.col < fromCol)
                    {
                        continue;
                    }
                    if (cell.dependents == null)
                    {
                        continue;
                    }
                    var enumerator = cell.dependents.Keys().GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            long key = enumerator.Current;
                            if (!affectedCells.ContainsKey(key))
                            {
                                affectedCells.Put(key, cell.dependents.Get(key));
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }
                }
            }
            var enumerator2 = cellSet.GetDependencies().Keys().GetEnumerator();
            try
            {
                while (enumerator2.MoveNext())
                {
                    var cell = enumerator2.Current;
                    var key = ((long)cell.GetSheet().GetIndex() << 34) + ((long)cell.row << 14) + cell.col;
                    if (!affectedCells.ContainsKey(key))
                    {
                        affectedCells.Put(key, cell);
                    }
                }
            }
            finally
            {
                if (enumerator2 != null)
                {
                    enumerator2.Dispose();
                }
            }
        }

        /// <summary>
        /// Every cell past the thresholds leaves the dependency index, even without a formula, but
        /// only formula cells are added for relocation.
        /// </summary>
        private void CollectShiftedCells(Worksheet sheet, int fromRow, int fromCol)
        {
            fromRow = ((fromRow >= 0) ? fromRow : 0);
            fromCol = ((fromCol >= 0) ? fromCol : 0);
            for (int i = 0; i < sheet.GetCellStore().GetRowCount(); i++)
            {
                SheetData rowData = sheet.GetCellStore().GetRowData(i);
                for (int j = 0; j < rowData.GetCellCount(); j++)
                {
                    Cell2 cell = rowData.GetCellAt(j);
                    if (cell.row < fromRow || cell.col < fromCol)
                    {
                        continue;
                    }
                    cellSet.Remove(cell);
                    if (!cell.HasFormula())
                    {
                        continue;
                    }
                    var key = ((long)cell.GetSheet().GetIndex() << 34) + ((long)cell.row << 14) + cell.col;
                    if (affectedCells.ContainsKey(key))
                    {
                        continue;
                    }
                    affectedCells.Put(key, cell);
                }
            }
        }
    }
}
