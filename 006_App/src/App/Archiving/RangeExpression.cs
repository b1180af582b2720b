/*
 * Represents a range written as two corner expressions joined by the range operator. Evaluate
 * finds two CellReference corners, either directly or through a NamedReference target, resolves
 * them at the formula position and orders them into a CellRange; EvaluateCore wraps that range as
 * a RangeResult or turns it into an error. Shift reorders the corner axes, shifts each corner as a
 * CellReference and clamps a corner that lands in a removed band. Subscribe registers the whole
 * rectangle with the dependency tracker in one call.
 */
namespace App.Archiving
{
    using System;

    internal sealed class RangeExpression : BinaryExpression
    {
        /// <summary>
        /// The operator is always BinaryOperator.Range. Only a CellReference, or a NamedReference
        /// whose target is one, can serve as a corner.
        /// </summary>
        public RangeExpression(Expression x, Expression y) : base(BinaryOperator.Range, x, y)
        {
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            object obj2;
            CellRange intersection = this.Evaluate(col, row, currentSheet);
            // When no pair of corners can be resolved, the result is ErrorValue.A.
            if (intersection == CellRange.cue)
            {
                obj2 = ErrorValue.A;
            }
            else if (intersection.c(currentSheet, col, row) && !funcInEvalData.GetIgnoreBlanks())
            {
                // Reached when intersection.c reports true for the formula position and no
                // enclosing operator or function with IsPrefix true set the ignore-blanks flag.
                obj2 = ErrorValue.w;
            }
            else
            {
                obj2 = new RangeResult(intersection);
            }
            return obj2;
        }

        /// <summary>
        /// Declared with new, like CellReference.Evaluate. It returns CellRange.cue when either
        /// corner is not a CellReference, when the corners are on different sheets, or when mh
        /// rejects a corner.
        /// </summary>
        public new CellRange Evaluate(int col, int row, Worksheet currentSheet)
        {
            CellReference DOFirst = null;
            CellReference DOSecond = null;
            // There are four accepted shapes: two references, a reference and a name, a name and a
            // reference, or two names. A name counts only when its target is a CellReference.
            if ((this.LeftOperand() is CellReference) && (this.RightOperand() is CellReference))
            {
                DOFirst = (CellReference) this.LeftOperand();
                DOSecond = (CellReference) this.RightOperand();
            }
            else if ((this.LeftOperand() is CellReference) && (this.RightOperand() is NamedReference))
            {
                if (((NamedReference) this.RightOperand()).GetTarget() is CellReference)
                {
                    DOFirst = (CellReference) this.LeftOperand();
                    DOSecond = (CellReference) ((NamedReference) this.RightOperand()).GetTarget();
                }
            }
            else if ((this.LeftOperand() is NamedReference) && (this.RightOperand() is CellReference))
            {
                if (((NamedReference) this.LeftOperand()).GetTarget() is CellReference)
                {
                    DOFirst = (CellReference) ((NamedReference) this.LeftOperand()).GetTarget();
                    DOSecond = (CellReference) this.RightOperand();
                }
            }
            else if ((this.LeftOperand() is NamedReference) && (this.RightOperand() is NamedReference) && ((((NamedReference) this.LeftOperand()).GetTarget() is CellReference) && (((NamedReference) this.RightOperand()).GetTarget() is CellReference)))
            {
                DOFirst = (CellReference) ((NamedReference) this.LeftOperand()).GetTarget();
                DOSecond = (CellReference) ((NamedReference) this.RightOperand()).GetTarget();
            }
            CellRange j2;
            if ((DOFirst == null) || (DOSecond == null))
            {
                j2 = CellRange.cue;
            }
            else
            {
                int leftInWHole = -1;
                int upInWhole = -1;
                int rightInWhole = -1;
                int downInWhole = -1;
                Worksheet DOsheet1 = DOFirst.Sheet();
                // A corner without its own sheet uses currentSheet.
                if (DOsheet1 == null)
                {
                    DOsheet1 = currentSheet;
                }
                Worksheet DOsheet2 = DOSecond.Sheet();
                if (DOsheet2 == null)
                {
                    DOsheet2 = currentSheet;
                }
                // Corners that resolve to different sheets cannot form a range.
                if ((((DOsheet1 != null) && (DOsheet2 != null)) && !ReferenceEquals(DOsheet1, DOsheet2)) || (DOsheet1 == null))
                {
                    return CellRange.cue;
                }
                Worksheet sheet = DOsheet1;
                if (sheet == null)
                {
                    return CellRange.cue;
                }
                // RowAxis values are resolved against col and ColumnAxis values against row, as in
                // CellReference.Evaluate.
                leftInWHole = DOFirst.RowAxis().mX(col);
                upInWhole = DOFirst.ColumnAxis().mX(row);
                rightInWhole = DOSecond.RowAxis().mX(col);
                downInWhole = DOSecond.ColumnAxis().mX(row);
                // When both corners give -1 on an axis, that axis spans from 0 to the sheet limit:
                // Worksheet.daj on the col side and Worksheet.m on the row side.
                if ((leftInWHole == -1) && (rightInWhole == -1))
                {
                    leftInWHole = 0;
                    rightInWhole = Worksheet.daj;
                }
                if ((upInWhole == -1) && (downInWhole == -1))
                {
                    upInWhole = 0;
                    downInWhole = Worksheet.m;
                }
                // The corners are put in order on each axis, so corners resolving to cols 7 and 2
                // give the span 2 to 7.
                if (leftInWHole > rightInWhole)
                {
                    int tt = leftInWHole;
                    leftInWHole = rightInWhole;
                    rightInWhole = tt;
                }
                if (upInWhole > downInWhole)
                {
                    int tt = upInWhole;
                    upInWhole = downInWhole;
                    downInWhole = tt;
                }
                if (!ReferenceUtil.mh(leftInWHole, upInWhole) || !ReferenceUtil.mh(rightInWhole, downInWhole))
                {
                    j2 = CellRange.cue;
                }
                else
                {
                    j2 = new CellRange(sheet, leftInWHole, upInWhole, rightInWhole, downInWhole);
                }
            }
            return j2;
        }

        /// <summary>
        /// Only when both operands are CellReference objects are the axis pairs ordered with
        /// ReferenceAxis.T for writing. Other shapes fall back to BinaryExpression.Format, which
        /// writes the two operand texts around the operator name.
        /// </summary>
        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            if ((this.LeftOperand() is CellReference) && (this.RightOperand() is CellReference))
            {
                CellReference left = (CellReference) this.LeftOperand();
                CellReference right = (CellReference) this.RightOperand();
                // T picks one of the two axes to write first; the axis it does not pick, found by
                // reference comparison, becomes the other end.
                ReferenceAxis leftCol = ReferenceAxis.T(left.RowAxis(), right.RowAxis(), col, currentCtx.jO());
                ReferenceAxis rightCol = ReferenceEquals(leftCol, left.RowAxis()) ? right.RowAxis() : left.RowAxis();
                ReferenceAxis upRow = ReferenceAxis.T(left.ColumnAxis(), right.ColumnAxis(), row, currentCtx.jO());
                ReferenceAxis downRow = ReferenceEquals(upRow, left.ColumnAxis()) ? right.ColumnAxis() : left.ColumnAxis();
                TextBuilder builder = new TextBuilder();
                // Only the first end carries the sheet prefix, because the second end is formatted
                // with a null sheet.
                builder.mA(CellReference.FormatReference(leftCol, upRow, col, row, left.Sheet(), currentCtx));
                builder.mA(":");
                builder.mA(CellReference.FormatReference(rightCol, downRow, col, row, null, currentCtx));
                string str = builder.jQ();
                return str;
            }
            string str2 = base.Format(col, row, currentCtx);
            return str2;
        }

        /// <summary>
        /// Returns the sheet of the left corner, looking through a name to a CellReference target
        /// or to the left operand of a RangeExpression target. It falls back to currentSheet when
        /// no sheet is found.
        /// </summary>
        public Worksheet ResolveSheet(Worksheet currentSheet)
        {
            Worksheet j = null;
            if (this.LeftOperand() is CellReference)
            {
                CellReference aDO = (CellReference) this.LeftOperand();
                j = aDO.Sheet();
            }
            else if (this.LeftOperand() is NamedReference)
            {
                Expression y = ((NamedReference) this.LeftOperand()).GetTarget();
                if (y is CellReference)
                {
                    CellReference @do = (CellReference) y;
                    j = @do.Sheet();
                }
                else if (y is RangeExpression)
                {
                    if (((RangeExpression) y).LeftOperand() is CellReference)
                    {
                        j = ((CellReference) ((RangeExpression) y).LeftOperand()).Sheet();
                    }
                }
            }
            if (j == null)
            {
                j = currentSheet;
            }
            return j;
        }

        /// <summary>
        /// Shifts both corners together. If either corner cannot be reached as a CellReference,
        /// nothing is shifted and a new node with the same operands is returned.
        /// </summary>
        public override Expression Shift(int startCol, int startRow, Worksheet currentSheet, ShiftContext calcPhase)
        {
            ShiftOperation config = calcPhase.jE().ju();
            CellReference x = null;
            CellReference y = null;
            // This flag is passed to ReferenceAxis.T in the same argument position that Format
            // fills with the style flag.
            bool memberChanged = calcPhase.jh().jO();
            if (this.LeftOperand() is CellReference)
            {
                x = (CellReference) this.LeftOperand();
            }
            else if (this.LeftOperand() is NamedReference)
            {
                Expression term = ((NamedReference) this.LeftOperand()).GetTarget();
                if (term is CellReference)
                {
                    x = (CellReference) term;
                }
            }
            if (this.RightOperand() is CellReference)
            {
                y = (CellReference) this.RightOperand();
            }
            else if (this.RightOperand() is NamedReference)
            {
                Expression term = ((NamedReference) this.RightOperand()).GetTarget();
                if (term is CellReference)
                {
                    y = (CellReference) term;
                }
            }
            Expression du8;
            if ((x != null) && (y != null))
            {
                ReferenceAxis xLeft = x.RowAxis();
                ReferenceAxis xUp = x.ColumnAxis();
                ReferenceAxis yLeft = y.RowAxis();
                ReferenceAxis yUp = y.ColumnAxis();
                // Before shifting, x is made to hold the T-chosen axis on each dimension, and both
                // new corners take the sheet from ResolveSheet.
                ReferenceAxis tmpCellId = ReferenceAxis.T(xLeft, yLeft, startCol, memberChanged);
                Worksheet xSheet = this.ResolveSheet(currentSheet);
                if (xLeft != tmpCellId)
                {
                    ReferenceAxis tmpX = xLeft;
                    xLeft = yLeft;
                    yLeft = tmpX;
                }
                tmpCellId = ReferenceAxis.T(xUp, yUp, startRow, memberChanged);
                if (xUp != tmpCellId)
                {
                    ReferenceAxis tmpX = xUp;
                    xUp = yUp;
                    yUp = tmpX;
                }
                // The new CellReference objects hold the same ReferenceAxis instances as the
                // operands. The in-place mY changes made by their Shift, and by the code below,
                // therefore apply to the original corners. That is why the node returned at the
                // end can reuse LeftOperand() and RightOperand().
                x = new CellReference(xLeft, xUp, xSheet);
                y = new CellReference(yLeft, yUp, xSheet);
                Expression left = x.Shift(startCol, startRow, currentSheet, calcPhase);
                Expression right = y.Shift(startCol, startRow, currentSheet, calcPhase);
                bool isXNull = this.isNullRef(left);
                bool isYNull = this.isNullRef(right);
                // When both corners fall out, the whole range becomes their error literal.
                if (isXNull && isYNull)
                {
                    return left;
                }
                // When only x falls inside a mode 1 or mode 4 band, its axis is moved to the band
                // start jO(), stored as an offset from the formula position for an offset axis.
                // For example, jO()=5 with startRow=2 stores 3.
                if (isXNull)
                {
                    if (config.jX() == 1)
                    {
                        if (xUp.jj())
                        {
                            xUp.mY(config.jO() - startRow);
                        }
                        else
                        {
                            xUp.mY(config.jO());
                        }
                    }
                    else if (config.jX() == 4)
                    {
                        if (xLeft.jj())
                        {
                            xLeft.mY(config.jO() - startCol);
                        }
                        else
                        {
                            xLeft.mY(config.jO());
                        }
                    }
                }
                else if (isYNull)
                {
                    // When only y falls inside, it is moved to jO()-1, the last index before the
                    // band; with jO()=5 and startRow=2, an offset axis stores 2.
                    if (config.jX() == 1)
                    {
                        if (yUp.jj())
                        {
                            yUp.mY((config.jO() - 1) - startRow);
                        }
                        else
                        {
                            yUp.mY(config.jO() - 1);
                        }
                    }
                    else if (config.jX() == 4)
                    {
                        if (yLeft.jj())
                        {
                            yLeft.mY((config.jO() - 1) - startCol);
                        }
                        else
                        {
                            yLeft.mY(config.jO() - 1);
                        }
                    }
                }
            }
            du8 = new RangeExpression(this.LeftOperand(), this.RightOperand());
            return du8;
        }

        /// <summary>
        /// Recognises the result CellReference.Shift gives for a corner it cannot keep: an
        /// ErrorLiteral holding ErrorValue.T.
        /// </summary>
        private bool isNullRef(Expression rg)
        {
            bool flag = (rg is ErrorLiteral) && (((ErrorLiteral) rg).Error() == ErrorValue.T);
            return flag;
        }

        /// <summary>
        /// Registers fau once for the whole rectangle through the tracker's csv.Q, passing the
        /// range's four bounds, instead of cell by cell as CellReference does. Unsubscribe is not
        /// overridden, so removal goes through BinaryExpression.Unsubscribe to each corner.
        /// </summary>
        public override void Subscribe(DependencyCell fau)
        {
            CellRange refRgInA = this.Evaluate(fau.cty, fau.ctz, fau.jK());
            if (refRgInA != CellRange.cue)
            {
                DependencyTracker calcPhase = fau.jK().jO().jE();
                calcPhase.csv.Q(fau, refRgInA.jK(), refRgInA.ju(), refRgInA.jT(), refRgInA.jA());
            }
        }

        public override object Clone()
        {
            // Both corners are cloned; a NamedReference corner returns itself from Clone and stays
            // shared.
            object obj2 = new RangeExpression((Expression) this.LeftOperand().Clone(), (Expression) this.RightOperand().Clone());
            return obj2;
        }

        public override void Reset()
        {
            if (this.LeftOperand() != null)
            {
                this.LeftOperand().Reset();
            }
            if (this.RightOperand() != null)
            {
                this.RightOperand().Reset();
            }
        }
    }
}
