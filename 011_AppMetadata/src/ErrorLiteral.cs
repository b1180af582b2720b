/*
 * Holds a fixed ErrorValue that evaluates to itself and prints the error's own text.
 * CellReference.Relocate produces such a literal for an InvalidReference, and RangeOperation reads
 * GetError to detect a corner that was removed.
 */
using System;

namespace App.Metadata
{
    internal sealed class ErrorLiteral : Formula2
    {

        /// <summary>
        /// Object value.
        /// </summary>
        private ErrorValue error;

        public ErrorLiteral(ErrorValue err)
        {
            this.error = err;
        }

        protected internal override object EvaluateCore(int c1, int c2,
            Worksheet formula, EvalOptions context)
        {

            object result = this.error;
            return result;
        }

        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            string result = this.error.GetText();
            return result;
        }

        public ErrorValue GetError()
        {
            ErrorValue result = this.error;
            return result;
        }

        public override object Clone()
        {
            object result = new ErrorLiteral(this.error);
            return result;
        }
    }
}
