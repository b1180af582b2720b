/*
 * Applies a NegationOperator to one sub-formula. The operand is evaluated with the operator's
 * flags in the context, an error passes through unchanged, and any other value goes to the
 * operator with the workbook settings. Formatting places the symbol after the operand for
 * PercentOperator and before it for UnaryPlusOperator and UnaryMinusOperator.
 */
namespace App.Metadata
{
    internal sealed class UnaryOperation : Formula2
    {

        /// <summary>
        /// Wrapper operand.
        /// </summary>
        private Formula2 operand;
        /// <summary>
        /// Wrapper function.
        /// </summary>
        private NegationOperator function;

        public UnaryOperation(NegationOperator function, Formula2 operand)
        {
            this.operand = operand;
            this.function = function;
        }

        protected internal override object EvaluateCore(int c1, int c2, Worksheet formula,
            EvalOptions context)
        {

            context.SetEnabled(this.function.IsEnabled());
            context.SetStrict(this.function.IsStrict());

            // The operand value is passed as a one-element array, matching the array form
            // BinaryOperation uses with two elements.
            object[] operandValues = new object[1];
            operandValues[0] = this.operand.EvaluateCore(c1, c2, formula, context);

            object result;

            if (operandValues[0] is ErrorValue)
            {
                result = operandValues[0];
            }
            else
            {
                result = this.function.EvaluateUnary(operandValues, formula.GetWorkbook().GetSettings());
            }

            return result;
        }

        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            TextBuilder result = new TextBuilder();

            // A percent symbol follows its operand, while plus and minus precede it. An operator
            // of any other type yields empty text, with the operand omitted as well.
            if (this.function is PercentOperator)
            {
                result.Append(this.operand.FormatText(c1, c2, serializer));

                result.Append(this.function.Symbol());

            }
            else if (this.function is UnaryPlusOperator || this.function is UnaryMinusOperator)
            {
                result.Append(this.function.Symbol());

                result.Append(this.operand.FormatText(c1, c2, serializer));
            }

            return result.ToText();
        }

        public override Formula2 Relocate(int c1, int c2, Worksheet formula,
            ExcelWorkbook context)
        {

            if (this.operand != null)
            {
                // The operand is replaced in place, and a new node holding it and the same
                // operator is returned.
                this.operand = this.operand.Relocate(c1, c2, formula, context);
            }
            Formula2 result = new UnaryOperation(this.function, this.operand);
            return result;
        }

        public override void AttachCell(Cell2 v)
        {

            if (this.operand != null)
            {
                this.operand.AttachCell(v);
            }
        }

        public override void DetachCell(Cell2 v)
        {

            if (this.operand != null)
            {
                this.operand.DetachCell(v);
            }
        }

        public override object Clone()
        {
            // Clone copies the operand deeply and shares the operator instance.
            object result = new UnaryOperation(this.function,
                (Formula2)this.operand.Clone());

            return result;
        }

        public override void Refresh()
        {
            if (this.operand != null)
            {
                this.operand.Refresh();
            }
        }
    }
}
