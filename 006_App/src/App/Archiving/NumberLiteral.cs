/*
 * Holds a constant double in a formula tree. Evaluation returns the boxed value, Format writes its
 * text and Clone makes a new literal with the same value.
 */
namespace App.Archiving
{
    internal sealed class NumberLiteral : Expression
    {
        public double Value;

        public NumberLiteral(double constVal)
        {
            this.Value = constVal;
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            object constVal = this.Value;
            return constVal;
        }

        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            // Concatenation calls double.ToString with the current culture, so the decimal
            // separator depends on that culture, and a value such as 2.0 is written as 2.
            string str = this.Value + "";
            return str;
        }

        public override object Clone()
        {
            object obj2 = new NumberLiteral(this.Value);
            return obj2;
        }
    }
}
