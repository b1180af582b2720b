/*
 * Wraps a sub-expression so that it is written inside parentheses, while every other operation
 * passes straight to the wrapped expression. Evaluation leaves the EvalOptions flags as the caller
 * set them and does not check for errors, so the inner result is returned unchanged. Shift
 * replaces the inner expression on this node and returns a new wrapper around it.
 */
namespace App.Archiving
{
    using System;

    internal sealed class ParenthesizedExpression : Expression
    {
        private Expression rg;

        public ParenthesizedExpression(Expression rg)
        {
            this.rg = rg;
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            // The options object is passed on unchanged, so flags set by an enclosing operator or
            // function still reach the references inside the parentheses.
            object obj2 = this.rg.EvaluateCore(col, row, currentSheet, funcInEvalData);
            return obj2;
        }

        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            TextBuilder builder = new TextBuilder();
            builder.mA("(");
            builder.mA(this.rg.Format(col, row, currentCtx));
            builder.mA(")");
            string str = builder.jQ();
            return str;
        }

        public override Expression Shift(int startCol, int startRow, Worksheet currentSheet, ShiftContext calcPhase)
        {
            Expression du;
            if (this.rg != null)
            {
                // As in the other composite nodes, the child is replaced here and shared with the
                // new wrapper.
                this.rg = this.rg.Shift(startCol, startRow, currentSheet, calcPhase);
            }
            du = new ParenthesizedExpression(this.rg);
            return du;
        }

        public override void Subscribe(DependencyCell updatedCol)
        {
            if (this.rg != null)
            {
                this.rg.Subscribe(updatedCol);
            }
        }

        public override void Unsubscribe(DependencyCell updatedCol)
        {
            if (this.rg != null)
            {
                this.rg.Unsubscribe(updatedCol);
            }
        }

        public override object Clone()
        {
            // The inner tree is cloned, so shifting the copy leaves this one unchanged, except for
            // parts whose Clone returns themselves, such as NamedReference.
            object obj2 = new ParenthesizedExpression((Expression) this.rg.Clone());
            return obj2;
        }

        public override void Reset()
        {
            if (this.rg != null)
            {
                this.rg.Reset();
            }
        }
    }
}
