/*
 * Holds a constant array written inline in a formula as a jagged array of rows. It evaluates to a
 * ValueGrid over those rows, prints back in brace syntax and clones row by row.
 */
using System;
namespace App.Metadata
{
    internal sealed class ArrayLiteral : Formula2
    {
        /// <summary>
        /// The outer index is the row and the inner index the column; nothing here requires the
        /// rows to have equal lengths.
        /// </summary>
        private object[][] rows;
        public ArrayLiteral(object[][] rows)
        {
            this.rows = rows;
        }
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvalOptions options)
        {
            object result = new ValueGrid(this.rows);
            return result;
        }
        public override string FormatText(int row, int column, ScanOptions options)
        {
            TextBuilder builder = new TextBuilder();
            builder.Append("{");
            // Rows are separated by ';' and values within a row by ',', so the rows 1,"a" and 2,3
            // print as {1,"a";2,3}.
            for (int i = 0; i < this.rows.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(";");
                }
                object[] values = this.rows[i];
                for (int j = 0; j < values.Length; j++)
                {
                    if (j > 0)
                    {
                        builder.Append(",");
                    }
                    if (values[j] is string)
                    {
                        builder.Append("\"");
                        // Embedded quotes are doubled so the value reads back as one string
                        // literal: say "hi" prints as "say ""hi""".
                        builder.Append(((string)values[j]).Replace("\"", "\"\""));
                        builder.Append("\"");
                    }
                    else
                    {
                        builder.Append(StringUtil.ToText(values[j]));
                    }
                }
            }
            builder.Append("}");
            string text = builder.GetText();
            return text;
        }
        public override object Clone()
        {
            // Each row gets a newly allocated array of the same length, so storing into a row of
            // the clone leaves this literal's row arrays untouched.
            object[][] copy = new object[this.rows.Length][];
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i] = new object[this.rows[i].Length];
                TimeUtil2.CopyArray(this.rows[i], 0, copy[i], 0, this.rows[i].Length);
            }
            object result = new ArrayLiteral(copy);
            return result;
        }
    }
}
