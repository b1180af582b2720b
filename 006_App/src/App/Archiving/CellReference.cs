/*
 * Models a reference to a single cell as two ReferenceAxis values plus an optional sheet; a null
 * sheet means the sheet the formula is evaluated or shifted on. Evaluate resolves the left axis
 * against the formula's column and the up axis against its row, then checks the pair with
 * ReferenceUtil.mh. EvaluateCore turns that result into either the cell's own value or a
 * RangeResult, depending on the preserve-errors flag in EvalOptions. Shift rewrites the axes in
 * place for the band operations a ShiftOperation describes, Subscribe and Unsubscribe maintain the
 * referenced cell's table of dependent formulas, and FormatReference writes the reference text in
 * one of two styles.
 */
namespace App.Archiving
{
    using MelmeTro.ExcelOps.calc;
    using System;

    internal sealed class CellReference : Expression
    {
        private Worksheet inSheet;
        /// <summary>
        /// Resolved against the formula's column through mX(col) and bounded by Worksheet.daj in
        /// FormatReference; RowAxis() returns this field.
        /// </summary>
        private ReferenceAxis left;
        /// <summary>
        /// Resolved against the formula's row and bounded by Worksheet.m in FormatReference;
        /// ColumnAxis() returns this field.
        /// </summary>
        private ReferenceAxis up;

        public CellReference(ReferenceAxis left, ReferenceAxis up, Worksheet sheet)
        {
            this.left = left;
            this.up = up;
            this.inSheet = sheet;
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            Worksheet sheet = this.inSheet;
            if (sheet == null)
            {
                sheet = currentSheet;
            }
            // A reference that cannot be resolved, or that lies out of range, comes back as
            // CellRange.cue and is turned into ErrorValue.T.
            CellRange ref2 = this.Evaluate(col, row, sheet);
            if (ref2 == CellRange.cue)
            {
                return ErrorValue.T;
            }
            // The preserve-errors flag is set by an enclosing operator or function whose
            // IsLeftAssociative is true. In that case the cell's value is returned instead of a
            // range; Y is called with false, and a missing cell node gives null.
            if (funcInEvalData.GetPreserveErrors())
            {
                DependencyCell node = sheet.jF().Y(ref2.jK(), ref2.ju(), false);
                if (node == null)
                {
                    return null;
                }
                return node.jA();
            }
            // Without the flag, the caller receives the one-cell range and reads the cell from it.
            return new RangeResult(ref2);
        }

        /// <summary>
        /// Declared with new, so a call through an Expression-typed variable reaches
        /// Expression.Evaluate and EvaluateCore instead of this method.
        /// </summary>
        public new CellRange Evaluate(int col, int row, Worksheet orgSheet)
        {
            CellRange j2;
            if (orgSheet == null)
            {
                j2 = CellRange.cue;
            }
            else
            {
                // mX maps the formula position to referenced indices, which may be negative or too
                // large; any pair that mh rejects becomes cue.
                int oCol = this.left.mX(col);
                int oRow = this.up.mX(row);
                if (!ReferenceUtil.mh(oCol, oRow))
                {
                    j2 = CellRange.cue;
                }
                else
                {
                    // A single cell is stored as a range whose two corners are equal.
                    j2 = new CellRange(orgSheet, oCol, oRow, oCol, oRow);
                }
            }
            return j2;
        }

        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            string str = FormatReference(this.left, this.up, col, row, this.inSheet, currentCtx);
            return str;
        }

        public ReferenceAxis RowAxis()
        {
            ReferenceAxis left = this.left;
            return left;
        }

        public ReferenceAxis ColumnAxis()
        {
            ReferenceAxis up = this.up;
            return up;
        }

        public Worksheet Sheet()
        {
            Worksheet inSheet = this.inSheet;
            return inSheet;
        }

        /// <summary>
        /// Builds the reference text for the given axes at the formula position. RangeExpression
        /// calls it once for each end of a range and passes a sheet only for the first end.
        /// </summary>
        public static string FormatReference(ReferenceAxis leftCol, ReferenceAxis upRow, int currCol, int currRow, Worksheet refByThisSheet, FormulaStyle ctx)
        {
            TextBuilder builder = new TextBuilder();
            int leftColInWholeNumber = leftCol.mX(currCol);
            int upRowInWholeNumber = upRow.mX(currRow);
            // An out-of-range value makes the whole text that of ErrorValue.T. A negative value
            // passes this check only on the ReferenceAxis.csf axis, and that part is then left
            // out, because each part below is written only when its value is zero or more.
            if (((leftCol != ReferenceAxis.csf) && (leftColInWholeNumber < 0)) || (leftColInWholeNumber >= Worksheet.daj) || ((upRow != ReferenceAxis.csf) && (upRowInWholeNumber < 0)) || (upRowInWholeNumber >= Worksheet.m))
            {
                return ErrorValue.T.jj();
            }
            if (refByThisSheet != null)
            {
                string sheetName = refByThisSheet.jX();
                bool isLegalId = true;
                // A sheet name that ReferenceUtil.ms rejects is wrapped in single quotes before
                // the '!' separator.
                if (!ReferenceUtil.ms(sheetName))
                {
                    isLegalId = false;
                }
                if (!isLegalId)
                {
                    builder.mA("'");
                }
                builder.mA(sheetName);
                if (!isLegalId)
                {
                    builder.mA("'");
                }
                builder.mA("!");
            }
            // When ctx.jO() is true, 'R' is written with the left value and 'C' with the up value.
            // A fixed axis (jj() false) is written as its index plus one, and an offset axis as
            // its bracketed offset; a zero offset writes only the letter. For example, a fixed
            // left axis at index 4 gives R5, and an offset of -2 gives R[-2].
            if (ctx.jO())
            {
                if (leftColInWholeNumber >= 0)
                {
                    builder.mA("R");
                    if (!leftCol.jj())
                    {
                        builder.mA(leftColInWholeNumber + 1);
                    }
                    else if (leftCol.jm() != 0)
                    {
                        builder.mA("[");
                        builder.mA(leftCol.jm());
                        builder.mA("]");
                    }
                }
                if (upRowInWholeNumber >= 0)
                {
                    builder.mA("C");
                    if (!upRow.jj())
                    {
                        builder.mA(upRowInWholeNumber + 1);
                    }
                    else if (upRow.jm() != 0)
                    {
                        builder.mA("[");
                        builder.mA(upRow.jm());
                        builder.mA("]");
                    }
                }
            }
            else
            {
                // In the other style, the up value is written through ReferenceUtil.mn and the
                // left value follows as index plus one. A fixed axis gets a '$' before its part.
                if (upRowInWholeNumber >= 0)
                {
                    if (!upRow.jj())
                    {
                        builder.mA("$");
                    }
                    builder.mA(ReferenceUtil.mn(upRowInWholeNumber));
                }
                if (leftColInWholeNumber >= 0)
                {
                    if (!leftCol.jj())
                    {
                        builder.mA("$");
                    }
                    builder.mA(leftColInWholeNumber + 1);
                }
            }
            string str = builder.jQ();
            return str;
        }

        /// <summary>
        /// Adjusts this reference for the band operation reported by calcPhase, where jO() is the
        /// first index of the band, jR() its size and jD() the sheet it applies to. startCol and
        /// startRow are the formula's position. The axes are changed in place with mY, so the
        /// returned CellReference shares them with this one.
        /// </summary>
        public override Expression Shift(int startCol, int startRow, Worksheet currentSheet, ShiftContext calcPhase)
        {
            ShiftOperation oldLocalConfig = calcPhase.jE().ju();
            // A null currentSheet falls back to the reference's own sheet, and a null own sheet
            // falls back to currentSheet, so sheetPara is the sheet the reference points at.
            if (currentSheet == null)
            {
                currentSheet = this.inSheet;
            }
            Worksheet sheetPara = this.inSheet;
            if (sheetPara == null)
            {
                sheetPara = currentSheet;
            }
            int refLeftInWhole = this.left.mX(startCol);
            int refUpInWhole = this.up.mX(startRow);
            // A reference already outside the sheet at this position becomes an error literal
            // before any operation is applied.
            if (!ReferenceUtil.mh(refLeftInWhole, refUpInWhole))
            {
                return new ErrorLiteral(ErrorValue.T);
            }
            // In mode 1, the jR() rows starting at jO() are treated as removed. With jO()=5 and
            // jR()=3 on the referenced sheet, rows 5 to 7 give the error literal, and a fixed
            // reference to row 10 moves to row 7.
            if (oldLocalConfig.jX() == 1)
            {
                int refUpInCalled = oldLocalConfig.jO();
                int calledRefHeight = oldLocalConfig.jR();
                // Only a reference on the band's own sheet can fall inside the band.
                if (ReferenceEquals(sheetPara, oldLocalConfig.jD()) && (refUpInWhole >= refUpInCalled) && (refUpInWhole < (refUpInCalled + calledRefHeight)))
                {
                    return new ErrorLiteral(ErrorValue.T);
                }
                if (ReferenceEquals(sheetPara, currentSheet))
                {
                    // When both the formula and its target are on currentSheet, an offset axis
                    // shrinks toward zero by the band size only if the band overlaps the span
                    // between the formula row and the referenced row. For a formula at row 10 with
                    // offset -8 and a 2-row band at row 4, the offset becomes -6.
                    if (this.up.jj())
                    {
                        int minRow = System.Math.Min(refUpInWhole, startRow);
                        int maxRow = System.Math.Max(refUpInWhole, startRow);
                        if ((minRow < (refUpInCalled + calledRefHeight)) && (maxRow > refUpInCalled))
                        {
                            int mRow = this.up.jm();
                            this.up.mY((mRow >= 0) ? (mRow - calledRefHeight) : (mRow + calledRefHeight));
                        }
                    }
                    else if (refUpInWhole > refUpInCalled)
                    {
                        // A fixed row after the band moves up by the band size.
                        this.up.mY(refUpInWhole - calledRefHeight);
                    }
                }
                else if (ReferenceEquals(currentSheet, oldLocalConfig.jD()))
                {
                    // When the formula's sheet is the band's sheet but the target is elsewhere, an
                    // offset axis grows by the band size if the band starts before the formula
                    // row.
                    if (this.up.jj() && (refUpInCalled < startRow))
                    {
                        this.up.mY(this.up.jm() + calledRefHeight);
                    }
                }
                else if (refUpInCalled < refUpInWhole)
                {
                    // In the remaining case, the stored value drops by the band size when the band
                    // starts before the referenced row.
                    this.up.mY(this.up.jm() - calledRefHeight);
                }
            }
            else if (oldLocalConfig.jX() == 2)
            {
                // Mode 2 opens jR() rows at jO() and mirrors mode 1 with the size added instead of
                // subtracted. No reference becomes an error, and the band start itself counts as
                // affected. With jO()=5 and jR()=3, a fixed reference to row 5 becomes row 8.
                int refUpInCalled = oldLocalConfig.jO();
                int calledRefHeight = oldLocalConfig.jR();
                if (ReferenceEquals(sheetPara, currentSheet))
                {
                    if (this.up.jj())
                    {
                        int bgn = System.Math.Min(refUpInWhole, startRow);
                        int end = System.Math.Max(refUpInWhole, startRow);
                        if ((refUpInCalled > bgn) && (refUpInCalled <= end))
                        {
                            int mRow = this.up.jm();
                            this.up.mY((mRow >= 0) ? (mRow + calledRefHeight) : (mRow - calledRefHeight));
                        }
                    }
                    else if (refUpInWhole >= refUpInCalled)
                    {
                        this.up.mY(refUpInWhole + calledRefHeight);
                    }
                }
                else if (ReferenceEquals(currentSheet, oldLocalConfig.jD()))
                {
                    if (this.up.jj() && (refUpInCalled <= startRow))
                    {
                        this.up.mY(this.up.jm() - calledRefHeight);
                    }
                }
                else if (refUpInCalled <= refUpInWhole)
                {
                    this.up.mY(this.up.jm() + calledRefHeight);
                }
            }
            else if (oldLocalConfig.jX() == 4)
            {
                // Mode 4 is the column form of mode 1, using the left axis and startCol, including
                // the error for a column inside the band.
                int refLeftInCalled = oldLocalConfig.jO();
                int calledRefWidth = oldLocalConfig.jR();
                if (ReferenceEquals(sheetPara, oldLocalConfig.jD()) && (refLeftInWhole >= refLeftInCalled) && (refLeftInWhole < (refLeftInCalled + calledRefWidth)))
                {
                    return new ErrorLiteral(ErrorValue.T);
                }
                if (ReferenceEquals(sheetPara, currentSheet))
                {
                    if (this.left.jj())
                    {
                        int minCol = System.Math.Min(refLeftInWhole, startCol);
                        int maxCol = System.Math.Max(refLeftInWhole, startCol);
                        if ((minCol < (refLeftInCalled + calledRefWidth)) && (maxCol > refLeftInCalled))
                        {
                            int mCol = this.left.jm();
                            this.left.mY((mCol >= 0) ? (mCol - calledRefWidth) : (mCol + calledRefWidth));
                        }
                    }
                    else if (refLeftInWhole > refLeftInCalled)
                    {
                        this.left.mY(refLeftInWhole - calledRefWidth);
                    }
                }
                else if (ReferenceEquals(currentSheet, oldLocalConfig.jD()))
                {
                    if (this.left.jj() && (refLeftInCalled < startCol))
                    {
                        this.left.mY(this.left.jm() + calledRefWidth);
                    }
                }
                else if (refLeftInCalled < refLeftInWhole)
                {
                    this.left.mY(this.left.jm() - calledRefWidth);
                }
            }
            else if (oldLocalConfig.jX() == 3)
            {
                // Mode 3 is the column form of mode 2: a fixed column at or after jO() moves right
                // by jR().
                int refLeftInCalled = oldLocalConfig.jO();
                int calledRefWidth = oldLocalConfig.jR();
                if (ReferenceEquals(sheetPara, currentSheet))
                {
                    if (this.left.jj())
                    {
                        int leftBgn = System.Math.Min(refLeftInWhole, startCol);
                        int leftEnd = System.Math.Max(refLeftInWhole, startCol);
                        if ((refLeftInCalled > leftBgn) && (refLeftInCalled <= leftEnd))
                        {
                            int mCol = this.left.jm();
                            this.left.mY((mCol >= 0) ? (mCol + calledRefWidth) : (mCol - calledRefWidth));
                        }
                    }
                    else if (refLeftInWhole >= refLeftInCalled)
                    {
                        this.left.mY(refLeftInWhole + calledRefWidth);
                    }
                }
                else if (ReferenceEquals(currentSheet, oldLocalConfig.jD()))
                {
                    if (this.left.jj() && (refLeftInCalled <= startCol))
                    {
                        this.left.mY(this.left.jm() - calledRefWidth);
                    }
                }
                else if (refLeftInCalled <= refLeftInWhole)
                {
                    this.left.mY(this.left.jm() + calledRefWidth);
                }
            }
            // Any other mode leaves the axes unchanged; the new instance shares the axis objects
            // and keeps the original sheet.
            return new CellReference(this.left, this.up, this.inSheet);
        }

        /// <summary>
        /// Adds the formula cell fau to the dependent table (ctv) of the cell this reference points
        /// to, resolved at fau's position (cty, ctz). The sheet fallback is the same as in
        /// evaluation.
        /// </summary>
        public override void Subscribe(DependencyCell fau)
        {
            int leftInWhole = this.left.mX(fau.cty);
            int upInWhole = this.up.mX(fau.ctz);
            Worksheet refSheet = this.inSheet;
            if (refSheet == null)
            {
                refSheet = fau.jK();
            }
            if (ReferenceUtil.mh(leftInWhole, upInWhole))
            {
                // Y is called with true here and its result is used without a null check, whereas
                // Unsubscribe calls it with false and tests for null.
                DependencyCell refDm = refSheet.jF().Y(leftInWhole, upInWhole, true);
                if (refDm.ctv == null)
                {
                    // The table is created on first use with capacity 8.
                    refDm.ctv = new MyHashtable<long, DependencyCell>(8);
                }
                // The key packs the formula's sheet number jE(), cty and ctz. For jE()=1, cty=2
                // and ctz=3, it is (1<<34)+(2<<14)+3 = 17179901955. Keys stay distinct while ctz
                // is below 16384 and cty is below 2^20.
                long fmlaPosKey = (((long) fau.jK().jE()) << 34) + (((long) fau.cty) << 14) + fau.ctz;
                // An existing entry is kept, so subscribing the same formula twice leaves one
                // entry.
                if (!refDm.ctv.ContainsKey(fmlaPosKey))
                {
                    refDm.ctv.Put(fmlaPosKey, fau);
                }
            }
        }

        public override void Unsubscribe(DependencyCell updatedCol)
        {
            int leftInWhole = this.left.mX(updatedCol.cty);
            int upInWhole = this.up.mX(updatedCol.ctz);
            Worksheet refSheet = this.inSheet;
            if (refSheet == null)
            {
                refSheet = updatedCol.jK();
            }
            if (ReferenceUtil.mh(leftInWhole, upInWhole))
            {
                DependencyCell refDm = refSheet.jF().Y(leftInWhole, upInWhole, false);
                if ((refDm != null) && (refDm.ctv != null))
                {
                    // Builds the same key as Subscribe, so the entry added there is the one
                    // removed.
                    long fmlaPosKey = (((long) updatedCol.jK().jE()) << 34) + (((long) updatedCol.cty) << 14) + updatedCol.ctz;
                    refDm.ctv.Remove(fmlaPosKey);
                }
            }
        }

        public override object Clone()
        {
            // The axes are cloned so that shifting the copy, which calls mY on them, cannot change
            // this reference; the sheet is shared.
            object obj2 = new CellReference((ReferenceAxis) this.left.Clone(), (ReferenceAxis) this.up.Clone(), this.inSheet);
            return obj2;
        }

        public override void Reset()
        {
            if (this.left != null)
            {
                this.left.mO(false);
            }
            if (this.up != null)
            {
                this.up.mO(false);
            }
        }
    }
}
