/*
 * Holds a constant true or false that evaluates to itself regardless of position, sheet or
 * context.
 */
namespace App.Metadata
{
    /// <summary>
    /// <p>Title: SecureCalculationOperandBoolean</p>
    /// <p>Description: Describes a boolean operand</p>
    /// </summary>
    internal sealed class BoolLiteral : Formula2
    {

        /// <summary>
        /// Operand value.
        /// </summary>
        public bool Value;

        internal BoolLiteral(bool r)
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

            // Concatenation with an empty string calls bool.ToString, so the text is True or False
            // with a capital first letter.
            string result = this.Value + "";
            return result;
        }

        public override object Clone()
        {
            object result = new BoolLiteral(this.Value);
            return result;
        }
    }
}
