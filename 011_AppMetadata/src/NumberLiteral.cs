/*
 * Holds a constant double that evaluates to itself at any position.
 */
namespace App.Metadata
{
    /// <summary>
    /// <p>Title: SecureCalculationOperandDouble</p>
    /// <p>Description: Describes a floating point operand</p>
    /// </summary>
    internal sealed class NumberLiteral : Formula2
    {

        /// <summary>
        /// Operand value.
        /// </summary>
        public double Value;

        public NumberLiteral(double r)
        {
            this.Value = r;
        }

        protected internal override object EvaluateCore(int c1, int c2, Worksheet formula,
            EvalOptions context)
        {

            object result = this.Value;
            return result;
        }

        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            // Concatenation calls double.ToString, which follows the current culture, so the
            // printed decimal separator can differ between machines; 2.5 may print as 2,5.
            string result = this.Value + "";
            return result;
        }

        public override object Clone()
        {
            object result = new NumberLiteral(this.Value);
            return result;
        }
    }
}
