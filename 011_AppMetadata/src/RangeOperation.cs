/*
 * Represents a range written as two corner references joined by the range operator. Either corner
 * may be a CellReference given directly or a NamedReference whose target is one. Evaluate turns
 * the corners into a normalized CellRange on one sheet; EvaluateCore wraps that range as a
 * ValueGrid or turns it into an error, and AttachCell registers the whole block with the calc
 * engine. FormatText prints the earlier corner first, Relocate changes the corner bounds in place
 * for the engine's pending change, and ResolveSheet takes the sheet from the left corner.
 */
using System;

namespace App.Metadata
{
    internal sealed class RangeOperation : BinaryOperation
    {

        /// <summary>
        /// The operator is always BinaryOperator.Range, so the inherited text fallback prints the
        /// left and right operands around that operator's symbol.
        /// </summary>
        public RangeOperation(Formula2 leftOperand , Formula2 rightOperand)
            : base(BinaryOperator.Range , leftOperand , rightOperand)
        {
        }

        protected internal override object EvaluateCore(int c1, int c2, Worksheet formula,
            EvalOptions context)
        {

            // Unlike BinaryOperation, this override sets no context flags and never evaluates the
            // corners. It reads the strict flag that an enclosing node left in the context.
            CellRange area = this.Evaluate(c1 , c2 , formula);

            object result;

            if (area == CellRange.Invalid)
            {
                result = ErrorValue.InvalidRange;
            }
            else if (area.Contains(formula , c1 , c2) && !context.IsStrict())
            {
                // A range that covers the formula's own position (c1, c2) on its sheet is reported
                // as circular unless the context is strict.
                result = ErrorValue.CircularReference;
            }
            else
            {
                result = new ValueGrid(area);
            }

            return result;
        }

        public CellRange Evaluate(int c1 , int c2 , Worksheet formula)
        {

            // Only four corner pairings resolve: reference with reference, or either side given
            // through a NamedReference whose target is a CellReference. Anything else, such as a
            // number, leaves a corner null and yields CellRange.Invalid.
            CellReference leftOperand = null;
            CellReference rightOperand = null;

            if (this.GetLeft() is CellReference && this.GetRight() is CellReference)
            {
                leftOperand = (CellReference)this.GetLeft();
                rightOperand = (CellReference)this.GetRight();
            }
            else if(this.GetLeft() is CellReference && this.GetRight() is NamedReference)
            {
                if(((NamedReference)this.GetRight()).GetTarget() is CellReference)
                {
                    leftOperand = (CellReference)this.GetLeft();
                    rightOperand = (CellReference)((NamedReference)this.GetRight()).GetTarget();
                }

            }
            else if (this.GetLeft() is NamedReference && this.GetRight() is CellReference)
            {
                if (((NamedReference)this.GetLeft()).GetTarget() is CellReference)
                {
                    leftOperand = (CellReference)((NamedReference)this.GetLeft()).GetTarget();
                    rightOperand = (CellReference)this.GetRight();
                }

            }
            else if (this.GetLeft() is NamedReference && this.GetRight() is NamedReference)
            {
                if (((NamedReference)this.GetLeft()).GetTarget() is CellReference && ((NamedReference)this.GetRight()).GetTarget() is CellReference)
                {
                    leftOperand = (CellReference)((NamedReference)this.GetLeft()).GetTarget();
                    rightOperand = (CellReference)((NamedReference)this.GetRight()).GetTarget();
                }

            }

            if (leftOperand == null || rightOperand == null)
            {
                return CellRange.Invalid;
            }

            int left = -1;
            int top = -1;
            int right = -1;
            int bottom = -1;

            Worksheet leftTable = leftOperand.GetSheet();

            // A corner without its own sheet takes the formula's sheet, and corners on two
            // different sheets cannot form a range.
            if (leftTable == null)
            {
                leftTable = formula;
            }

            Worksheet rightTable = rightOperand.GetSheet();

            if (rightTable == null)
            {
                rightTable = formula;
            }

            if (leftTable != null && rightTable != null &&
                leftTable != rightTable)
            {
                return CellRange.Invalid;
            }

            Worksheet currentTable = leftTable;

            if (currentTable == null)
            {
                return CellRange.Invalid;
            } 

            // First bounds are offset by c1 and second bounds by c2, as in CellReference.Evaluate.
            left = leftOperand.GetFirst().AddOffset(c1);
            top = leftOperand.GetSecond().AddOffset(c2);
            right = rightOperand.GetFirst().AddOffset(c1);
            bottom = rightOperand.GetSecond().AddOffset(c2);

            // When both first bounds resolve to -1, the range spans the first axis from 0 to
            // Worksheet.MaxColumns. When both second bounds resolve to -1, it spans 0 to
            // Worksheet.MaxRows.
            if (left == -1 && right == -1)
            {
                left = 0;
                right = Worksheet.MaxColumns;
            }

            if (top == -1 && bottom == -1)
            {
                top = 0;
                bottom = Worksheet.MaxRows;
            }

            // Corners are normalized so the stored range always runs from the smaller index to the
            // larger; corners at 5 and 2 become 2 to 5.
            if (left > right)
            {
                int tmpSwap = left;
                left = right;
                right = tmpSwap;
            }

            if (top > bottom)
            {
                int tmpSwap = top;
                top = bottom;
                bottom = tmpSwap;
            }

            // Both normalized corners must pass StringUtil.IsValidCell, otherwise the range is
            // invalid.
            if (StringUtil.IsValidCell(left, top) && StringUtil.IsValidCell(right, bottom))
            {
                return new CellRange(currentTable , left , top , right , bottom);
            }
            else
            {
                return CellRange.Invalid;
            }
        }
    
        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            string result;

            // Only two direct CellReference corners get range text; named corners fall back to the
            // operator text of BinaryOperation.
            if (this.GetLeft() is CellReference && this.GetRight() is CellReference)
            {
                CellReference leftOperand = (CellReference)this.GetLeft();
                CellReference rightOperand = (CellReference)this.GetRight();

                // For each axis, RangeBound.Earlier picks the bound that comes first at this
                // position under the serializer's mode, and the other bound becomes the far
                // corner. The printed text therefore starts at the smaller corner, whichever way
                // round the corners were written.
                RangeBound left = RangeBound.Earlier(leftOperand.GetFirst(), rightOperand.GetFirst(), c1,
                serializer.GetStrictMode());

                RangeBound right = (left == leftOperand.GetFirst()) ? rightOperand.GetFirst() :
                    leftOperand.GetFirst();

                RangeBound top = RangeBound.Earlier(leftOperand.GetSecond(), rightOperand.GetSecond(), c2,
                serializer.GetStrictMode());

                RangeBound down = (top == leftOperand.GetSecond()) ? rightOperand.GetSecond() :
                    leftOperand.GetSecond();

                TextBuilder strBuff = new TextBuilder();
                strBuff.Append(CellReference.FormatReference(left, top, c1,
                    c2, leftOperand.GetSheet(), serializer));
                strBuff.Append(":");
                // The sheet prefix, if any, is written only once before the first corner; the
                // second corner is formatted with a null sheet.
                strBuff.Append(CellReference.FormatReference(right, down, c1, c2, null, serializer));


                result = strBuff.ToText();
            }
            else
            {
                result = base.FormatText(c1, c2, serializer);
            }

            return result;
        }

        /// <summary>
        /// Current table.
        /// </summary>
        public Worksheet ResolveSheet(Worksheet table)
        {

            // The sheet comes from the left corner, looking through a named item to a
            // CellReference or to the left corner of a nested RangeOperation. When none of these
            // gives a sheet, the table passed in is used.
            Worksheet result = null;

            if (this.GetLeft() is CellReference)
            {
                CellReference left = (CellReference)this.GetLeft();
                result = left.GetSheet();
            }
            else if (this.GetLeft() is NamedReference)
            {
                Formula2 nestOperand = ((NamedReference)this.GetLeft()).GetTarget();
                if (nestOperand is CellReference)
                {
                    CellReference left = (CellReference)nestOperand;
                    result = left.GetSheet();
                }
                else if (nestOperand is RangeOperation)
                {
                    Formula2 baseOp = ((RangeOperation)nestOperand).GetLeft();
                    if (baseOp is CellReference)
                    {
                        result = ((CellReference)baseOp).GetSheet();
                    }
                }
            } 


            if (result == null)
            {
                result = table;
            }

            return result;
        }

        public override Formula2 Relocate(int c1, int c2, Worksheet formula,
            ExcelWorkbook context)
        {

            // Relocates both corners for the calc engine's pending change and clamps a corner
            // whose cells were removed. The corners are first ordered with RangeBound.Earlier and
            // then wrapped in temporary CellReferences that hold the original RangeBound objects.
            // The in-place changes made by CellReference.Relocate therefore land in this range's
            // own operands.
            SheetRange area = context.GetCalcEngine().GetPendingChange();

            CellReference leftOp = null;
            CellReference rightOp = null;

            bool strictMode = context.GetSettings().GetStrictMode();

            if (this.GetLeft() is CellReference)
            {
                leftOp = (CellReference)this.GetLeft();
            }
            else if (this.GetLeft() is NamedReference)
            {
                Formula2 baseOp = ((NamedReference)this.GetLeft()).GetTarget();
                if (baseOp is CellReference)
                {
                    leftOp = (CellReference)baseOp;
                }
            }

            if (this.GetRight() is CellReference)
            {
                rightOp = (CellReference)this.GetRight();
            }
            else if (this.GetRight() is NamedReference)
            {
                Formula2 baseOp = ((NamedReference)this.GetRight()).GetTarget();
                if (baseOp is CellReference)
                {
                    rightOp = (CellReference)baseOp;
                }
            }

            if (leftOp != null && rightOp != null)
            {
                RangeBound left1 = leftOp.GetFirst();
                RangeBound top1 = leftOp.GetSecond();
                RangeBound left2 = rightOp.GetFirst();
                RangeBound top2 = rightOp.GetSecond();

                RangeBound left = RangeBound.Earlier(left1, left2, c1, strictMode);

                Worksheet selectedTable = this.ResolveSheet(formula);

                // After the swaps, left1 and top1 are the earlier bounds and left2 and top2 the
                // later ones. A removal at the near edge therefore clamps the first corner, and
                // one at the far edge clamps the second.
                if (left1 != left)
                {
                    RangeBound tmpSwap = left1;
                    left1 = left2;
                    left2 = tmpSwap;
                }

                RangeBound top = RangeBound.Earlier(top1, top2, c2, strictMode);

                if (top1 != top)
                {
                    RangeBound tmpSwap = top1;
                    top1 = top2;
                    top2 = tmpSwap;
                }

                leftOp = new CellReference(left1, top1, selectedTable);
                rightOp = new CellReference(left2, top2, selectedTable);

                // Both corners are relocated before either result is checked, so a surviving
                // corner has already been shifted when the other is clamped.
                Formula2 leftOperand = leftOp.Relocate(c1, c2, formula, context);
                Formula2 rightOperand = rightOp.Relocate(c1, c2, formula, context);

                bool nilLeftOperand = IsDeletedReference(leftOperand);
                bool nilRightOperand = IsDeletedReference(rightOperand);

                // When both corners fall inside the removed span, the whole range collapses to the
                // InvalidReference literal.
                if (nilLeftOperand && nilRightOperand)
                {
                    return leftOperand;
                }
                else if (nilLeftOperand)
                {
                    // Only codes 1 and 4 clamp. If only the first corner was removed, it is set to
                    // the start of the span, and a relative bound stores that index minus the
                    // formula position. With a span of 2 at 5, second-bound indexes 5 to 9 become
                    // 5 to 7.
                    if (area.StartRow() == 1)
                    {
                        if (top1.IsRelative())
                        {
                            top1.SetValue(area.EndRow() - c2);
                        }
                        else
                        {
                            top1.SetValue(area.EndRow());
                        }
                    }
                    else if (area.StartRow() == 4)
                    {
                        if (left1.IsRelative())
                        {
                            left1.SetValue(area.EndRow() - c1);
                        }
                        else
                        {
                            left1.SetValue(area.EndRow());
                        }
                    }
                }
                else if (nilRightOperand)
                {
                    // If only the second corner was removed, it is set to the index just before
                    // the span. With a span of 2 at 5, second-bound indexes 3 to 6 become 3 to 4.
                    if (area.StartRow() == 1)
                    {
                        if (top2.IsRelative())
                        {
                            top2.SetValue(area.EndRow() - 1 - c2);
                        }
                        else
                        {
                            top2.SetValue(area.EndRow() - 1);
                        }
                    }
                    else if (area.StartRow() == 4)
                    {
                        if (left2.IsRelative())
                        {
                            left2.SetValue(area.EndRow() - 1 - c1);
                        }
                        else
                        {
                            left2.SetValue(area.EndRow() - 1);
                        }
                    }
                }
            }

            // The returned range is built from the original operands, whose bounds now carry the
            // relocation; the temporary references and their results are dropped. Through a named
            // corner, this also changes the named item's target.
            return new RangeOperation(this.GetLeft() , this.GetRight());
        } 

        private bool IsDeletedReference(Formula2 operand)
        {
            // A corner counts as removed when CellReference.Relocate turned it into an
            // InvalidReference error literal.
            bool result = (operand is ErrorLiteral && ((ErrorLiteral)operand).GetError() ==
                ErrorValue.InvalidReference);

            return result;
        }

        public override void AttachCell(Cell2 v)
        {
            Worksheet prefferedTable = this.ResolveSheet(v.GetSheet());

            // Instead of registering with each cell, the formula cell is added once for the whole
            // block to the calc engine's cellSet. v.row is used as the c1 offset and v.col as c2,
            // and a range that cannot be resolved registers nothing.
            CellRange cacheBlock = this.Evaluate(v.row, v.col, v.GetSheet());

            if (cacheBlock == CellRange.Invalid)
            {
                return;
            }

            CalcEngine errCntx = v.GetSheet().GetWorkbook().GetCalcEngine();
            errCntx.cellSet.AddRange(v , cacheBlock.GetFirstCol() , cacheBlock.GetFirstRow() ,
                cacheBlock.GetLastCol(), cacheBlock.GetLastRow());
        }

        public override object Clone()
        {
            // Cloning copies both corners deeply, except that a named corner's Clone returns the
            // same item.
            object result = new RangeOperation((Formula2)this.GetLeft().Clone() ,
                (Formula2)this.GetRight().Clone());
            return result;
        }

        public override void Refresh()
        {
            if (this.GetLeft() != null)
            {
                this.GetLeft().Refresh();
            }

            if (this.GetRight() != null)
            {
                this.GetRight().Refresh();
            }
        }
    }
}
