/*
 * Holds a constant true or false in a formula tree. Evaluation returns the boxed value, Format
 * writes its text and Clone makes a new literal with the same value.
 */
namespace App.Archiving
{
    internal sealed class BooleanLiteral : Expression
    {
        public bool Value;

        internal BooleanLiteral(bool v)
        {
            this.Value = v;
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            object constVal = this.Value;
            return constVal;
        }

        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            // String concatenation calls bool.ToString, which gives True or False with a capital
            // letter.
            string str = this.Value + "";
            return str;
        }

        public override object Clone()
        {
            object obj2 = new BooleanLiteral(this.Value);
            return obj2;
        }
    }
}
