/*
 * Holds a constant text value that evaluates to itself.
 */
using System;

namespace App.Metadata
{
    internal sealed class StringLiteral : Formula2
    {

        /// <summary>
        /// String Constant.
        /// </summary>
        private string text;

        public StringLiteral(string v)
        {
            this.text = v;
        }

        protected internal override object EvaluateCore(int c1, int c2,
            Worksheet formula, EvalOptions context)
        {

            object result = this.text;
            return result;
        }

        public override string FormatText(int c1, int c2, ScanOptions serializer)
        {

            TextBuilder result = new TextBuilder();
            result.Append("\"");
            // The text is written inside double quotes with each embedded quote doubled, so the
            // value a"b prints as "a""b".
            result.Append(this.text.Replace("\"", "\"\""));
            result.Append("\"");

            return result.ToText();
        }

        public override object Clone()
        {
            object result = new StringLiteral(this.text);
            return result;
        }
    }
}
