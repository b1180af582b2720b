/*
 * Represents a formula node that applies a two-operand operator to a left and a right
 * sub-expression. Evaluation sets flags in EvalOptions from the operator, runs both operands and
 * passes their values to the operator unless one of them is an ErrorValue. Formatting, shifting,
 * dependency subscription and reset recurse into the two children. Shift rewrites the children in
 * place and wraps them in a new node, while Clone copies them.
 */
namespace App.Archiving
{
    using System;

    internal class BinaryExpression : Expression
    {
        /// <summary>
        /// Left operand; x and y may be null, which EvaluateCore reports as an error result instead
        /// of evaluating.
        /// </summary>
        private Expression x;
        private Expression y;
        private BinaryOperator formula;

        public BinaryExpression(BinaryOperator theFunc, Expression leftOprand, Expression rightOprand)
        {
            this.x = leftOprand;
            this.y = rightOprand;
            this.formula = theFunc;
        }

        public Expression LeftOperand()
        {
            Expression x = this.x;
            return x;
        }

        public Expression RightOperand()
        {
            Expression y = this.y;
            return y;
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            object obj2;
            object obj3;
            object[] args;
            object obj5;
            if ((this.x != null) && (this.y != null))
            {
                // Both flags come from the operator and are set before either operand runs, so the
                // references below it see them: CellReference reads the preserve-errors flag and
                // RangeExpression the ignore-blanks flag.
                funcInEvalData.SetPreserveErrors(this.formula.IsLeftAssociative());
                funcInEvalData.SetIgnoreBlanks(this.formula.IsPrefix());
                obj2 = this.x.EvaluateCore(col, row, currentSheet, funcInEvalData);
                obj3 = this.y.EvaluateCore(col, row, currentSheet, funcInEvalData);
                // Both operands are evaluated before this check. An error on the left wins, so if
                // x gives error A and y gives error B, the result is A.
                if (obj2 is ErrorValue)
                {
                    obj5 = obj2;
                }
                else if (obj3 is ErrorValue)
                {
                    obj5 = obj3;
                }
                else
                {
                    BinaryOperator a = this.formula;
                    args = new object[2];
                    args[0] = obj2;
                    args[1] = obj3;
                    // Only non-error values reach the operator's mE, together with the jh() value
                    // of the sheet's jO() object.
                    obj5 = a.mE(args, currentSheet.jO().jh());
                }
            }
            else
            {
                // A missing operand is recorded as an ErrorRecord with the tracker's K code
                // through jO().jE().mX, and the node evaluates to ErrorValue.I.
                currentSheet.jO().jE().mX(new ErrorRecord(DependencyTracker.K, "Argument null."));
                obj5 = ErrorValue.I;
            }
            return obj5;
        }

        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            TextBuilder builder = new TextBuilder();
            // Writes the left text, the operator name and the right text with no spaces between
            // them.
            builder.mA(this.x.Format(col, row, currentCtx));
            builder.mA(this.formula.Name());
            builder.mA(this.y.Format(col, row, currentCtx));
            string str = builder.jQ();
            return str;
        }

        public override Expression Shift(int startCol, int startRow, Worksheet currentSheet, ShiftContext calcPhase)
        {
            Expression du;
            if (this.x != null)
            {
                // The children are replaced on this node as well, so this node and the returned
                // one share the shifted operands.
                this.x = this.x.Shift(startCol, startRow, currentSheet, calcPhase);
            }
            if (this.y != null)
            {
                this.y = this.y.Shift(startCol, startRow, currentSheet, calcPhase);
            }
            du = new BinaryExpression(this.formula, this.x, this.y);
            return du;
        }

        public override void Subscribe(DependencyCell updatedCol)
        {
            if (this.x != null)
            {
                this.x.Subscribe(updatedCol);
            }
            if (this.y != null)
            {
                this.y.Subscribe(updatedCol);
            }
        }

        public override void Unsubscribe(DependencyCell updatedCol)
        {
            if (this.x != null)
            {
                this.x.Unsubscribe(updatedCol);
            }
            if (this.y != null)
            {
                this.y.Unsubscribe(updatedCol);
            }
        }

        public override object Clone()
        {
            // Both operands are cloned deeply, while the operator instance is shared between the
            // original and the copy.
            object obj2 = new BinaryExpression(this.formula, (Expression) this.x.Clone(), (Expression) this.y.Clone());
            return obj2;
        }

        public override void Reset()
        {
            if (this.x != null)
            {
                this.x.Reset();
            }
            if (this.y != null)
            {
                this.y.Reset();
            }
        }
    }
}
