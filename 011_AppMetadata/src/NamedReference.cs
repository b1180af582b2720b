/*
 * Represents a named item that prints as its name but evaluates, attaches and refreshes through
 * the target formula it stands for. The target can be set after construction with SetTarget, and
 * until then the item evaluates to null.
 */
namespace App.Metadata
{
    /// <summary>
    /// <p>Title: SecureCalculationOperandItem</p>
    /// <p>Description: Describes an item operand, that is an operand wich
    /// gets its value from another cell</p>
    /// </summary>
    internal sealed class NamedReference : Formula2
    {

        /// <summary>
        /// Item name.
        /// </summary>
        private string name;

        /// <summary>
        /// Content of an item.
        /// </summary>
        private Formula2 target;

        public NamedReference(string r, Formula2 value)
        {
            this.name = r;
            this.target = value;
        }

        protected internal override object EvaluateCore(int c1, int c2, Worksheet formula,
            EvalOptions context)
        {

            object result;

            if (this.target == null)
            {
                result = null;
            }
            else
            {
                result = this.target.EvaluateCore(c1, c2, formula, context);
            }

            return result;
        }

        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            // Only the name is printed, never the target's text, so the output is the same at
            // every position and in every mode.
            string result = this.name;
            return result;
        }

        public string GetName()
        {
            string result = this.name;
            return result;
        }

        public Formula2 GetTarget()
        {
            Formula2 result = this.target;
            return result;
        }

        public void SetTarget(Formula2 o)
        {
            this.target = o;
        }

        /// <summary>
        /// Relocation returns this node unchanged and does not visit the target, so the target is
        /// not relocated through this node.
        /// </summary>
        public override Formula2 Relocate(int c1, int c2, Worksheet formula,
            ExcelWorkbook context)
        {

            Formula2 result = this;

            return result;
        }

        public override void AttachCell(Cell2 v)
        {

            if (this.target != null)
            {
                this.target.AttachCell(v);
            }
        }

        public override void DetachCell(Cell2 v)
        {

            if (this.target != null)
            {
                this.target.DetachCell(v);
            }
        }

        /// <summary>
        /// Cloning returns the same instance, so every clone of a formula shares the item, and
        /// SetTarget on one is seen by all of them.
        /// </summary>
        public override object Clone()
        {
            object result = this;
            return result;
        }

        public override void Refresh()
        {
            if (this.target != null)
            {
                this.target.Refresh();
            }
        }
    }
}
