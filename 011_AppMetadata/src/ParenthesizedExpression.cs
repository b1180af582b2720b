/*
 * Wraps one sub-formula to preserve explicit grouping. Evaluation passes straight through to the
 * operand, and only formatting adds the parentheses back, since BinaryOperation prints its
 * operands without any.
 */
namespace App.Metadata
{
    internal sealed class ParenthesizedExpression : Formula2
    {

        /// <summary>
        /// Operand.
        /// </summary>
        private Formula2 operand;

        public ParenthesizedExpression(Formula2 operand)
        {
            this.operand = operand;
        }

        protected internal override object EvaluateCore(int c1, int c2, Worksheet formula,
            EvalOptions context)
        {

            // The operand is evaluated with the same position, sheet and context, and no flags are
            // changed here.
            object result = this.operand.EvaluateCore(c1, c2, formula, context);
            return result;
        }

        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            TextBuilder result = new TextBuilder();
            result.Append("(");
            result.Append(this.operand.FormatText(c1, c2, serializer));
            result.Append(")");

            return result.ToText();
        }

        public override Formula2 Relocate(int c1, int c2, Worksheet formula,
            ExcelWorkbook context)
        {

            if (this.operand != null)
            {
                // The operand is replaced in place by its relocated version, and a new wrapper
                // around it is returned.
                this.operand = this.operand.Relocate(c1, c2, formula, context);
            }

            Formula2 result = new ParenthesizedExpression(this.operand);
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
            // Clone copies the operand deeply.
            object result = new ParenthesizedExpression((Formula2)this.operand.Clone());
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
