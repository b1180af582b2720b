/*
 * Represents an operator applied to one operand. Evaluation sets the EvalOptions flags from the
 * operator and evaluates the operand. An ErrorValue from the operand is passed straight through;
 * any other value goes to the operator's mh together with the sheet's jO().jh() value. Format
 * places the operator name after the operand for a PostfixOperator, and before it for a
 * PrefixOperator or PrefixSignOperator.
 */
namespace App.Archiving
{
    using System;

    internal sealed class UnaryExpression : Expression
    {
        private Expression rg;
        private Operator2 formula;

        public UnaryExpression(Operator2 theFunc, Expression operand)
        {
            this.rg = operand;
            this.formula = theFunc;
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            funcInEvalData.SetPreserveErrors(this.formula.IsLeftAssociative());
            funcInEvalData.SetIgnoreBlanks(this.formula.IsPrefix());
            // The operator is not called on an error operand; the error itself becomes the result.
            object[] args = new object[] { this.rg.EvaluateCore(col, row, currentSheet, funcInEvalData) };
            object obj2;
            if (args[0] is ErrorValue)
            {
                obj2 = args[0];
            }
            else
            {
                obj2 = this.formula.mh(args, currentSheet.jO().jh());
            }
            return obj2;
        }

        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            TextBuilder builder = new TextBuilder();
            // For any other Operator2 subtype, neither branch runs and the returned text is empty.
            if (this.formula is PostfixOperator)
            {
                builder.mA(this.rg.Format(col, row, currentCtx));
                builder.mA(this.formula.Name());
            }
            else if ((this.formula is PrefixOperator) || (this.formula is PrefixSignOperator))
            {
                builder.mA(this.formula.Name());
                builder.mA(this.rg.Format(col, row, currentCtx));
            }
            string str = builder.jQ();
            return str;
        }

        public override Expression Shift(int startCol, int startRow, Worksheet currentSheet, ShiftContext calcPhase)
        {
            Expression du;
            if (this.rg != null)
            {
                // The operand is replaced on this node and shared with the returned one, as in
                // BinaryExpression.
                this.rg = this.rg.Shift(startCol, startRow, currentSheet, calcPhase);
            }
            du = new UnaryExpression(this.formula, this.rg);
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
            // The operand is cloned deeply while the operator instance is shared; the operand must
            // be non-null here.
            object obj2 = new UnaryExpression(this.formula, (Expression) this.rg.Clone());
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
