/*
 * Variant of InsertStatement whose constructors set Keyword explicitly and whose Clone yields the
 * same subclass, so a copy keeps this type.
 */
using MelmeTro;

namespace SqliteOpsx

{
    public class DefaultInsertStatement : InsertStatement
    {
        public DefaultInsertStatement()
        {
            Keyword = "INSERT";
        }

        public DefaultInsertStatement(SqlParser parser)
            : base(parser)
        {
            this.Keyword = "INSERT";
        }

        /// <summary>
        /// Returns a fresh instance; nothing parsed from this one is copied over.
        /// </summary>
        protected internal override SqlSelectParser Clone()
        {
            SqlSelectParser clone = new DefaultInsertStatement();
            return clone;
        }
    }
}
