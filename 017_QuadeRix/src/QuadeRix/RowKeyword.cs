/*
 * Row keyword of a template script: writing it passes any text to the writer's SetOrder and then
 * calls SetLimit(1).
 */
namespace QuadeRix
{
    using System.Data;

    internal sealed class RowKeyword : ElementWriterBase
    {
        public RowKeyword(XPathNode profile_RST, IAliasWriter profile_Parser, string definition) : base(profile_RST, profile_Parser, definition)
        {
        }

        protected internal override string GetElementName()
        {
            return "Row";
        }

        /// <summary>
        /// With ExcelTemplate as writer, SetOrder targets the current row before SetLimit moves the
        /// cursor to column 0 of the next row. The text therefore lands on the row whose cells came
        /// before this keyword.
        /// </summary>
        protected internal override void WriteContent(ScriptContext profile_RST)
        {
            if (!RsbUtilities.IsNullOrEmpty(this.text))
            {
                this.writer.SetOrder(this.text);
            }
            this.writer.SetLimit(1);
        }

        internal sealed class RowUpdateInfo
        {
            internal string Text;
            internal UpdateRowSource Source;
            internal bool IsDirty;

            internal RowUpdateInfo()
            {
            }
        }
    }
}
