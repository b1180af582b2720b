/*
 * Represents a reference to one cell, held as a column bound, a row bound and an optional
 * worksheet. It is resolved against the position (c1, c2) of the formula that uses it: the column
 * bound is offset by c1 and the row bound by c2. Evaluation yields either the referenced cell's
 * value or a one-cell ValueGrid, depending on the context's enabled flag. FormatReference writes
 * the reference as R1C1 text in strict mode or with dollar signs otherwise, and RangeOperation
 * reuses it for both corners of a range. Relocate changes the bounds in place for the calc
 * engine's pending change, and AttachCell and DetachCell keep the target cell's dependents table
 * in step with the formulas that read it.
 */
using System;
using MelmeTro.ExcelOps.calc;

namespace App.Metadata
{
    /// <summary>
    /// <p>Title: SecureCalculationOperandReferenceNode</p>
    /// <p>Description: Describes an operand which is a cell reference.</p>
    /// </summary>
    internal sealed class CellReference : Formula2
    {

        /// <summary>
        /// Referenced table.
        /// </summary>
        private Worksheet table;

        /// <summary>
        /// Referenced column.
        /// </summary>
        private RangeBound column;

        /// <summary>
        /// Referenced row.
        /// </summary>
        private RangeBound row;

        /// <summary>
        /// A null table means the reference points into whichever sheet the formula is evaluated or
        /// attached on.
        /// </summary>
        public CellReference(RangeBound column, RangeBound row, Worksheet table)
        {
            this.column = column;
            this.row = row;
            this.table = table;
        } 

        protected internal override object EvaluateCore(int c1, int c2, Worksheet formula,
            EvalOptions context)
        {

            Worksheet usedTable = this.table;

            if (usedTable == null)
            {
                usedTable = formula;
            }

            // A position that cannot be resolved becomes ErrorValue.InvalidReference rather than a
            // value.
            CellRange block = this.Evaluate(c1 , c2 , usedTable);

            if (block == CellRange.Invalid)
            {
                return ErrorValue.InvalidReference;
            }
            else
            {
                // When the enabled flag is set, the reference yields a single value: null for a
                // cell that does not exist, otherwise that cell's own evaluated result. When the
                // flag is clear, the caller gets a ValueGrid over the one-cell range instead.
                if (context.IsEnabled())
                {
                    Cell2 cache = usedTable.GetCells().GetCell(block.GetFirstCol() , block.GetFirstRow() ,
                        false);

                    if (cache == null)
                    {
                        return null;
                    }
                    else
                    {
                        return cache.Evaluate();
                    }
                    
                }
                else
                {
                    return new ValueGrid(block);
                }
            }
        }

        /// <summary>
        /// Resolves the reference to a one-cell CellRange on the given sheet. It returns
        /// CellRange.Invalid when the sheet is null or when the offset position fails
        /// StringUtil.IsValidCell.
        /// </summary>
        public CellRange Evaluate(int c1, int c2 , Worksheet formula)
        {
            if(formula == null)
            {
                return CellRange.Invalid;
            }

            int column = this.column.AddOffset(c1);
            int row = this.row.AddOffset(c2);

            if (!StringUtil.IsValidCell(column , row))
            {
                return CellRange.Invalid;
            }
            return new CellRange(formula , column , row , column , row);
        }

        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            string result = CellReference.FormatReference(this.column , this.row , c1 , c2 , this.table ,
                serializer);
            return result;
        }

        public RangeBound GetFirst()
        {
            RangeBound result = this.column;
            return result;
        }

        public RangeBound GetSecond()
        {
            RangeBound result = this.row;
            return result;
        }

        public Worksheet GetSheet()
        {
            Worksheet result = this.table;
            return result;
        }

        /// <summary>
        /// Builds the text for one reference at position (r, c): the column bound is offset by r
        /// and the row bound by c. An optional sheet prefix comes first, followed by either an R1C1
        /// body or a dollar-sign body.
        /// </summary>
        public static string FormatReference(RangeBound asbCol, RangeBound asbRow, int r, int c,
            Worksheet table, ScanOptions serializer)
        {

            TextBuilder result = new TextBuilder();

            int colIndex = asbCol.AddOffset(r);
            int rowIndex = asbRow.AddOffset(c);

            // Because && binds tighter than ||, a negative index is accepted only for an Unbounded
            // bound, while the upper limits apply to every bound. Any failure prints the
            // InvalidReference error text instead of a reference.
            if (asbCol != RangeBound.Unbounded && colIndex < 0 || colIndex >= Worksheet.MaxRows ||
                asbRow != RangeBound.Unbounded && rowIndex < 0 || rowIndex >= Worksheet.MaxColumns)
            {
                return ErrorValue.InvalidReference.GetText();
            }

            // A sheet name that StringUtil.IsSimpleName rejects is wrapped in single quotes, and
            // the prefix always ends with an exclamation mark.
            if (table != null)
            {
                String name = table.GetName();
                bool banQ = true;

                if (!StringUtil.IsSimpleName(name))
                {
                    banQ = false;
                }

                if (!banQ)
                {
                    result.Append("'");
                }

                result.Append(name);

                if (!banQ)
                {
                    result.Append("'");
                }

                result.Append("!");
            }

            // In strict mode colIndex is written after R and rowIndex after C. A relative bound
            // shows its raw offset in brackets, omitted when zero, and an absolute bound shows its
            // index plus one. For example, a relative column offset of -2 with an absolute row
            // index of 2 gives R[-2]C3, and two zero relative offsets give RC.
            if (serializer.GetStrictMode())
            {
                // A negative index, possible only for an Unbounded bound, drops that part from the
                // text entirely.
                if (colIndex >= 0)
                {
                    result.Append("R");
                    if (asbCol.IsRelative())
                    {
                        if (asbCol.GetValue() != 0)
                        {
                            result.Append("[");
                            result.Append(asbCol.GetValue());
                            result.Append("]");
                        }
                    }
                    else
                    {
                        result.Append((colIndex + 1));
                    }
                }

                if (rowIndex >= 0)
                {
                    result.Append("C");
                    if (asbRow.IsRelative())
                    {
                        if (asbRow.GetValue() != 0)
                        {
                            result.Append("[");
                            result.Append(asbRow.GetValue());
                            result.Append("]");
                        }
                    }
                    else
                    {
                        result.Append((rowIndex + 1));
                    }
                }
            }
            else
            {
                // Outside strict mode rowIndex is written first, as a name from
                // StringUtil.ColumnName, and colIndex second, as its index plus one. Each part is
                // preceded by a dollar sign when its bound is absolute.
                if (rowIndex >= 0)
                {
                    if (!asbRow.IsRelative())
                    {
                        result.Append("$");
                    }

                    result.Append(StringUtil.ColumnName(rowIndex));
                }


                if (colIndex >= 0)
                {
                    if (!asbCol.IsRelative())
                    {
                        result.Append("$");
                    }

                    result.Append((colIndex + 1));
                }
            }

            return result.ToText();
        }

        /// <summary>
        /// Adjusts this reference for the calc engine's pending SheetRange change. StartRow()
        /// selects the kind of change, EndRow() is used as the first index of the affected span and
        /// Column() as its length. Codes 1 and 2 act on the row bound with c2, and codes 4 and 3
        /// act on the column bound with c1. Bounds are changed in place through SetValue, and the
        /// returned reference holds those same bound objects, so every other holder of them sees
        /// the change.
        /// </summary>
        public override Formula2 Relocate(int c1, int c2, Worksheet formula,
            ExcelWorkbook context)
        {

            SheetRange area = context.GetCalcEngine().GetPendingChange();

            // A null formula sheet falls back to the reference's own table, and a null reference
            // table falls back to the formula sheet. After this, tbl == formula means the target
            // lies on the formula's own sheet.
            if (formula == null)
            {
                formula = this.table;
            }

            Worksheet tbl = this.table;

            if (tbl == null)
            {
                tbl = formula;
            }

            int colIndex = this.column.AddOffset(c1);
            int rowIndex = this.row.AddOffset(c2);

            // A position already outside the sheet becomes an InvalidReference literal before any
            // change is applied.
            if (!StringUtil.IsValidCell(colIndex, rowIndex))
            {
                return new ErrorLiteral(ErrorValue.InvalidReference);
            }

            // Code 1 treats wdw2 positions starting at wdw1 as removed. A target inside that span
            // on the changed sheet becomes an error, and targets on the formula's sheet beyond it
            // shift back. With wdw1 = 5 and wdw2 = 2, an absolute index of 5 or 6 becomes an
            // error, 9 becomes 7, and 4 is left alone.
            if (area.StartRow() == 1)
            {
                int wdw1 = area.EndRow();
                int wdw2 = area.Column();

                if (rowIndex >= wdw1 && rowIndex < wdw1 + wdw2
                    && area.Sheet() == tbl)
                {
                    return new ErrorLiteral(ErrorValue.InvalidReference);
                }

                if (tbl == formula)
                {
                    // A relative offset shrinks toward zero by wdw2 only when the stretch between
                    // the formula position c2 and the target overlaps the removed span. For
                    // instance, an offset of 4 whose stretch crosses the span becomes 2, and -4
                    // becomes -2.
                    if (this.row.IsRelative())
                    {
                        int ctW1 = Math.Min(rowIndex, c2);
                        int ctW2 = Math.Max(rowIndex, c2);

                        if (ctW1 < wdw1 + wdw2 && ctW2 > wdw1)
                        {
                            int nhawOff = this.row.GetValue();

                            this.row.SetValue(nhawOff < 0 ? nhawOff + wdw2 :
                                nhawOff - wdw2);
                        }
                    }
                    else
                    {
                        if (rowIndex > wdw1)
                        {
                            this.row.SetValue(rowIndex - wdw2);
                        }
                    }
                }
                else
                {
                    // When the target is on another sheet and the change is on the formula's
                    // sheet, a relative offset grows by wdw2 once c2 lies past wdw1, so it still
                    // reaches the same target. When neither sheet is the formula's, a target past
                    // EndRow() moves back by wdw2.
                    if (area.Sheet() == formula)
                    {
                        if (this.row.IsRelative() && c2 > wdw1)
                        {
                            this.row.SetValue(this.row.GetValue() + wdw2);
                        }
                    }
                    else
                    {
                        if (area.EndRow() < rowIndex)
                        {
                            this.row.SetValue(this.row.GetValue() - wdw2);
                        }
                    }
                }
            }
            else if (area.StartRow() == 2)
            {
                // Code 2 shifts the opposite way and never produces an error. An absolute index at
                // or past wdc1 moves forward by wdc2, and a relative offset whose stretch contains
                // wdc1 grows away from zero by wdc2. With wdc1 = 5 and wdc2 = 3, an absolute 5
                // becomes 8 and an offset of -2 becomes -5.
                int wdc1 = area.EndRow();
                int wdc2 = area.Column();

                if (tbl == formula)
                {
                    if (this.row.IsRelative())
                    {
                        int ctC1 = Math.Min(rowIndex, c2);
                        int ctC2 = Math.Max(rowIndex, c2);

                        if (wdc1 > ctC1 && wdc1 <= ctC2)
                        {
                            int nhawOff = this.row.GetValue();

                            this.row.SetValue(nhawOff < 0 ? nhawOff - wdc2 :
                                nhawOff + wdc2);
                        }

                    }
                    else
                    {
                        if (rowIndex >= wdc1)
                        {
                            this.row.SetValue(rowIndex + wdc2);
                        }
                    }
                }
                else
                {
                    // Across sheets, a relative offset shrinks by wdc2 when the change is on the
                    // formula's sheet at or before c2. Otherwise, a target at or past EndRow()
                    // moves forward by wdc2.
                    if (area.Sheet() == formula)
                    {
                        if (this.row.IsRelative() && area.EndRow() <= c2)
                        {
                            this.row.SetValue(this.row.GetValue() - wdc2);
                        }
                    }
                    else
                    {
                        if (area.EndRow() <= rowIndex)
                        {
                            this.row.SetValue(this.row.GetValue() + wdc2);
                        }
                    }
                }

            }
            else if (area.StartRow() == 4)
            {
                // Code 4 applies the removal rules of code 1 to the column bound, using c1 and
                // colIndex in place of c2 and rowIndex.
                int wdc1 = area.EndRow();
                int wdc2 = area.Column();

                if (colIndex >= wdc1 && colIndex < wdc1 + wdc2
                    && area.Sheet() == tbl)
                {
                    return new ErrorLiteral(ErrorValue.InvalidReference);
                }

                if (tbl == formula)
                {
                    if (this.column.IsRelative())
                    {
                        int ctC1 = Math.Min(colIndex, c1);
                        int ctC2 = Math.Max(colIndex, c1);

                        if (ctC1 < wdc1 + wdc2 && ctC2 > wdc1)
                        {
                            int nhawOff = this.column.GetValue();

                            this.column.SetValue(nhawOff < 0 ? nhawOff + wdc2 :
                                nhawOff - wdc2);
                        }
                    }
                    else
                    {
                        if (colIndex > wdc1)
                        {
                            this.column.SetValue(colIndex - wdc2);
                        }
                    }
                }
                else
                {
                    if (area.Sheet() == formula)
                    {
                        if (this.column.IsRelative() && c1 > wdc1)
                        {
                            this.column.SetValue(this.column.GetValue() + wdc2);
                        }
                    }
                    else
                    {
                        if (area.EndRow() < colIndex)
                        {
                            this.column.SetValue(this.column.GetValue() - wdc2);
                        }
                    }
                }
            }
            else if (area.StartRow() == 3)
            {
                // Code 3 applies the shifting rules of code 2 to the column bound, using c1 and
                // colIndex.
                int wdr1 = area.EndRow();
                int wdr2 = area.Column();

                if (tbl == formula)
                {
                    if (this.column.IsRelative())
                    {
                        int ctR1 = Math.Min(colIndex, c1);
                        int ctR2 = Math.Max(colIndex, c1);

                        if (wdr1 > ctR1 && wdr1 <= ctR2)
                        {
                            int nhawOff = this.column.GetValue();

                            this.column.SetValue(nhawOff < 0 ? nhawOff - wdr2 :
                                nhawOff + wdr2);
                        }

                    }
                    else
                    {
                        if (colIndex >= wdr1)
                        {
                            this.column.SetValue(colIndex + wdr2);
                        }
                    }
                }
                else
                {
                    if (area.Sheet() == formula)
                    {
                        if (this.column.IsRelative() && area.EndRow() <= c1)
                        {
                            this.column.SetValue(this.column.GetValue() - wdr2);
                        }
                    }
                    else
                    {
                        if (area.EndRow() <= colIndex)
                        {
                            this.column.SetValue(this.column.GetValue() + wdr2);
                        }
                    }
                }
            }

            // Any other code leaves the bounds untouched. The new reference keeps the original
            // table, not the fallback sheet.
            return new CellReference(this.column, this.row, this.table);
        }

        /// <summary>
        /// Registers the formula's cell in the dependents table of the cell it reads. cell.row
        /// serves as the c1 offset and cell.col as the c2 offset, the same pairing
        /// RangeOperation.AttachCell uses.
        /// </summary>
        public override void AttachCell(Cell2 cell)
        {
            int col = this.column.AddOffset(cell.row);
            int row = this.row.AddOffset(cell.col);

            Worksheet table = this.table;

            if (table == null)
            {
                table = cell.GetSheet();
            }

            if (StringUtil.IsValidCell(col , row))
            {
                // The target is fetched with true and used without a null check, whereas
                // DetachCell fetches with false and tolerates a null result. Its dependents table
                // is created on first use with capacity 8.
                Cell2 theCache = table.GetCells().GetCell(col , row , true);
                if (theCache.dependents == null)
                {
                    theCache.dependents = new MelmeTro.ExcelOps.calc.MyHashtable<long,Cell2>(8);
                }

                // The key packs the formula cell's sheet index from bit 34 up, its row from bit 14
                // and its column in the low bits. Sheet 1, row 2, column 3 gives 17179869184 +
                // 32768 + 3 = 17179901955. Keys stay distinct while the column is below 16384 and
                // the row is below 2^20.
                long qUnique = ((long)cell.GetSheet().GetIndex() << 34) + ((long)cell.row << 14) + cell.col;

                // A cell already present is not added again, so repeated attaching leaves one
                // entry.
                if (!theCache.dependents.ContainsKey(qUnique))
                {
                    theCache.dependents.Put(qUnique , cell);
                }
            }
        }

        public override void DetachCell(Cell2 cell)
        {
            int col = this.column.AddOffset(cell.row);
            int row = this.row.AddOffset(cell.col);

            Worksheet table = this.table;

            if (table == null)
            {
                table = cell.GetSheet();
            }

            if (StringUtil.IsValidCell(col , row))
            {
                // The same key is rebuilt so that the entry added by AttachCell is the one
                // removed. Nothing happens if the target cell or its table does not exist.
                Cell2 theCache = table.GetCells().GetCell(col , row , false);
                if (theCache != null && theCache.dependents != null)
                {
                    long qUnique = ((long)cell.GetSheet().GetIndex() << 34) + ((long)cell.row << 14) + cell.col;
                    theCache.dependents.Remove(qUnique);
                }
            }
        }

        public override object Clone()
        {
            // Both bounds are cloned because Relocate changes bounds in place; the worksheet
            // object is shared.
            object result = new CellReference((RangeBound)this.column.Clone() , (RangeBound)this.row.Clone() ,
                this.table);
            return result;
        }

        /// <summary>
        /// Marks both bounds absolute, so later formatting prints fixed indexes or dollar signs and
        /// later relocation takes the absolute branches.
        /// </summary>
        public override void Refresh()
        {
            if (this.GetFirst() != null)
            {
                this.column.SetRelative(false);
            }

            if (this.row != null)
            {
                this.row.SetRelative(false);
            }
        }
    }
}
