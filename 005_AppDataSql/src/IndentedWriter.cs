/*
 * Builds indented SQL text in a StringBuilder using the invariant culture. It puts tab characters
 * at the start of each line based on the current IndentLevel. A line break, written either through
 * WriteLine or as the exact string "\r\n", re-arms the indent so the next string write is
 * prefixed.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace App.Data.Sql
{
    internal sealed class IndentedWriter : StringWriter
    {
        /// <summary>
        /// Starts at -1 so that the outermost statement, after one increment to 0, gets no tabs;
        /// only levels above 0 emit tabs, so level 2 writes two.
        /// </summary>
        private int indentLevel = -1;
        private bool atLineStart = true;

        internal int IndentLevel
        {
            get { return indentLevel; }
            set { indentLevel = value; }
        }

        public IndentedWriter(StringBuilder builder)
            : base(builder, CultureInfo.InvariantCulture)
        {
        }

        public override void Write(string value)
        {
            // Only an exact "\r\n" string counts as a line break here; text that merely contains
            // it passes through without re-indenting the line that follows.
            if (value == "\r\n")
            {
                base.WriteLine();
                atLineStart = true;
            }
            else
            {
                if (atLineStart)
                {
                    if (indentLevel > 0)
                    {
                        base.Write(new string('\t', indentLevel));
                    }
                    atLineStart = false;
                }
                base.Write(value);
            }
        }

        public override void WriteLine()
        {
            base.WriteLine();
            atLineStart = true;
        }
    }
}
