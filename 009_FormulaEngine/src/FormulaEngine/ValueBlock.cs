/*
 * Wraps a block of formula values that comes either from a literal two-dimensional array or from a
 * cell range, and reports its size and contents. Each constructor sets only one of the two fields,
 * so RowCount, ColumnCount and Flatten each follow whichever source was given.
 */
using System;
using System.Collections.Generic;

namespace FormulaEngine
{
    /// <summary>
    /// Holds either a literal array of values or a cell range; the literal array takes precedence
    /// whenever it is set.
    /// </summary>
    sealed class ValueBlock
    {
        public ValueBlock(CellRange range)
        {
            this.range = range;
        }

        public ValueBlock(Object[][] values)
        {
            this.values = values;
        }

        /// <summary>
        /// Returns values in row-major order. Literal rows are concatenated as they are, nulls
        /// included, and skipBlanks has no effect on them.
        /// </summary>
        public Object[] Flatten(Boolean skipBlanks)
        {
            List<Object> items = new List<Object>();

            if (values != null)
            {
                foreach (Object[] valueRow in values)
                {
                    items.AddRange(valueRow);
                }
            }
            else
            {
                RowList rows = this.range.GetSheet().GetRowList();

                for (int i = this.range.GetFirstRow(); i <= this.range.GetLastRow(); ++i)
                {
                    for (int b = this.range.GetFirstColumn(); b <= this.range.GetLastColumn(); ++b)
                    {
                        // A null cell is either skipped or stored as null. For a 2-row by 3-column
                        // range with one null cell, skipBlanks gives 5 items and otherwise 6, one
                        // of them null.
                        Cell2 cell = rows.GetOrCreateCellAt(i, b, false);

                        if (cell == null)
                        {
                            if (skipBlanks)
                            {
                                continue;
                            }

                            items.Add(null);

                            continue;
                        }

                        object o = cell.GetCalculatedValue();

                        // Cells whose calculated value is FormulaNode.SkippedMarker are always
                        // left out, whatever skipBlanks says.
                        if (o == FormulaNode.SkippedMarker)
                        {
                            continue;
                        }

                        items.Add(cell.GetCalculatedValue());
                    }
                }
            }

            Object[] result = items.ToArray();

            return result;
        }

        public Int32 RowCount()
        {
            if (this.range != null)
            {
                // Bounds are inclusive, so a range over rows 2 to 4 counts 3.
                return (this.range.GetLastRow() - this.range.GetFirstRow()) + 1;
            }

            if (values != null)
            {
                return values.Length;
            }

            return 0;
        }

        public Int32 ColumnCount()
        {
            if (this.range != null)
            {
                return (this.range.GetLastColumn() - this.range.GetFirstColumn()) + 1;
            }

            if (values != null && values.Length > 0)
            {
                // Uses the length of the first row only; an empty array gives 0.
                return values[0].Length;
            }

            return 0;
        }

        public Boolean HasValues()
        {
            return values != null;
        }

        internal CellRange GetRange()
        {
            return this.range;
        }

        Object[][] values;
        CellRange range;
    }
}
