/*
 * Represents a formula node that combines two sub-formulas with a BinaryOperator. Evaluation runs
 * both children with the same cell position (c1, c2), worksheet and EvalOptions. It passes the
 * first error it finds upward, and otherwise hands both values to the operator along with the
 * workbook settings. Formatting, relocation, cell attachment and refresh each recurse into the
 * left child first and then the right, so every node is one level of a tree whose leaves are
 * literals and references.
 */
namespace App.Metadata
{
    /// <summary>
    /// <p>Title: SecureCalculationOperator</p>
    /// <p>Description: Describes a binary operand which is an operator
    /// (+ , - , * , /)</p>
    /// </summary>
    internal class BinaryOperation : Formula2
    {

        /// <summary>
        /// Left operand.
        /// </summary>
        private Formula2 left;

        /// <summary>
        /// Right operand.
        /// </summary>
        private Formula2 right;

        /// <summary>
        /// Operation.
        /// </summary>
        private BinaryOperator operation;

        /// <summary>
        /// Either operand may be null: EvaluateCore reports that case as an error, while Relocate,
        /// AttachCell, DetachCell and Refresh skip a null child.
        /// </summary>
        public BinaryOperation(BinaryOperator operation, Formula2 leftOperand,
            Formula2 rightOperand)
        {
            this.left = leftOperand;
            this.right = rightOperand;
            this.operation = operation;
        }

        public Formula2 GetLeft()
        {
            Formula2 result = this.left;
            return result;
        }

        public Formula2 GetRight()
        {
            Formula2 result = this.right;
            return result;
        }

        protected internal override object EvaluateCore(int c1, int c2, Worksheet formula,
            EvalOptions context)
        {

            object result;

            // A missing operand is recorded on the workbook's calc engine as a CalcException, and
            // the node evaluates to ErrorValue.NullArgument without touching either child.
            if (this.left == null || this.right == null)
            {
                formula.GetWorkbook().GetCalcEngine().SetErrorHandler(new CalcException(CalcEngine.OperationCode104, "Argument null."));
                result = ErrorValue.NullArgument;
            }
            else
            {
                // The operator's flags are written to the shared context only once, before both
                // operands run, so the right operand starts from whatever flags the left operand's
                // subtree last set.
                context.SetEnabled(this.operation.IsEnabled());
                context.SetStrict(this.operation.IsStrict());

                // Both operands are always evaluated, even when the left one already yields an
                // error.
                object leftValue = this.left.EvaluateCore(c1, c2, formula, context);
                object rightValue = this.right.EvaluateCore(c1, c2, formula, context);

                // An error from the left operand takes precedence over one from the right; either
                // is returned as is and never reaches the operator.
                if (leftValue is ErrorValue)
                {
                    result = leftValue;
                }
                else if (rightValue is ErrorValue)
                {
                    result = rightValue;
                }
                else
                {

                    object[] operandValues = new object[]
                    {
                        leftValue , rightValue
                    };

                    // The operator receives the values in a two-element array, with left at index
                    // 0 and right at index 1.
                    result = this.operation.EvaluateBinary(operandValues,
                        formula.GetWorkbook().GetSettings());
                }
            }

            return result;
        }

        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            TextBuilder str = new TextBuilder();

            // Left text, operator symbol and right text are joined directly with no spaces and no
            // added parentheses, so grouping survives only through ParenthesizedExpression nodes.
            str.Append(this.left.FormatText(c1, c2, serializer));

            str.Append(this.operation.Symbol());

            str.Append(this.right.FormatText(c1, c2, serializer));

            string result = str.ToText();
            return result;
        }

        public override Formula2 Relocate(int c1, int c2, Worksheet formula,
            ExcelWorkbook context)
        {

            // Children are replaced in place with their relocated versions, and the returned node
            // is a new BinaryOperation holding those same children and the same operator.
            if (this.left != null)
            {
                this.left = this.left.Relocate(c1, c2, formula, context);
            }

            if (this.right != null)
            {
                this.right = this.right.Relocate(c1, c2, formula, context);
            }

            Formula2 result = new BinaryOperation(this.operation, this.left, this.right);
            return result;
        }

        public override void AttachCell(Cell2 v)
        {

            // Attach and detach forward the owning cell to each non-null child, so the references
            // in both subtrees register or drop it.
            if (this.left != null)
            {
                this.left.AttachCell(v);
            }

            if (this.right != null)
            {
                this.right.AttachCell(v);
            }
        }

        public override void DetachCell(Cell2 v)
        {

            if (this.left != null)
            {
                this.left.DetachCell(v);
            }

            if (this.right != null)
            {
                this.right.DetachCell(v);
            }
        }

        public override object Clone()
        {
            // Clone copies both subtrees deeply but keeps the same operator instance.
            object result = new BinaryOperation(this.operation,
                (Formula2)this.left.Clone() , (Formula2)this.right.Clone());

            return result;
        }

        public override void Refresh()
        {

            if (this.left != null)
            {
                this.left.Refresh();
            }

            if (this.right != null)
            {
                this.right.Refresh();
            }
        }
    }
}
