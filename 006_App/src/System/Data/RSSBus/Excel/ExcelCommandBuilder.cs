/*
 * DbCommandBuilder for ExcelDataAdapter. Identifiers are wrapped in square brackets with backslash
 * escaping, parameters are named @p0, @p1 and so on, and column schema comes from a SchemaOnly
 * reader. The Get*Command methods return the base builder's commands cast to ExcelCommand.
 */
using System;
using System.Data;
using System.Data.Common;

namespace System.Data.RSSBus.Excel
{
    public class ExcelCommandBuilder : DbCommandBuilder
    {
        public ExcelCommandBuilder()
        {
            // QuoteIdentifier reads these properties, but UnquoteIdentifier tests for a literal
            // '[', so the two stay symmetric only with these values.
            QuotePrefix = "[";
            QuoteSuffix = "]";
        }

        public ExcelCommandBuilder(ExcelDataAdapter dataAdapter)
            : this()
        {
            DataAdapter = dataAdapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow dataRow, StatementType statementType, bool whereClause)
        {
        }

        public override string QuoteIdentifier(string unquoted)
        {
            // Backslashes are escaped first so that the backslashes added before brackets are not
            // doubled: a]b becomes [a\]b] and a\b becomes [a\\b].
            unquoted = unquoted.Replace("\\", "\\\\").Replace("[", "\\[").Replace("]", "\\]");
            string quoted = QuotePrefix + unquoted + QuoteSuffix;
            return quoted;
        }

        public override string UnquoteIdentifier(string quoted)
        {
            if (string.IsNullOrEmpty(quoted))
            {
                return quoted;
            }
            // Only text starting with '[' is unquoted. The last character is dropped unchecked as
            // the closing bracket and the escapes are then undone, so [a\]b] gives back a]b. Other
            // text is returned unchanged.
            if (quoted[0] == '[')
            {
                quoted = quoted.Substring(1, quoted.Length - 2);
                quoted = quoted.Replace("\\[", "[").Replace("\\]", "]").Replace("\\\\", "\\");
            }
            return quoted;
        }

        public override ConflictOption ConflictOption
        {
            // Reads always report CompareRowVersion; a value that is set goes to the base but is
            // not returned here.
            get { return ConflictOption.CompareRowVersion; }
            set { base.ConflictOption = value; }
        }

        public new ExcelDataAdapter DataAdapter
        {
            get { return (ExcelDataAdapter)base.DataAdapter; }
            set { base.DataAdapter = value; }
        }
        public new ExcelCommand GetDeleteCommand()
        {
            return (ExcelCommand)base.GetDeleteCommand();
        }

        public new ExcelCommand GetDeleteCommand(bool useColumnsForParameterNames)
        {
            return (ExcelCommand)base.GetDeleteCommand(useColumnsForParameterNames);
        }

        public new ExcelCommand GetInsertCommand()
        {
            return (ExcelCommand)base.GetInsertCommand();
        }

        public new ExcelCommand GetInsertCommand(bool useColumnsForParameterNames)
        {
            return (ExcelCommand)base.GetInsertCommand(useColumnsForParameterNames);
        }

        protected override string GetParameterName(int ordinal)
        {
            // Ordinal 0 gives @p0. Placeholders use the same text, so generated statements carry
            // named parameters.
            return "@p" + ordinal;
        }

        protected override string GetParameterName(string name)
        {
            // Column-based names: a column Amount becomes @Amount.
            return "@" + name;
        }

        protected override string GetParameterPlaceholder(int ordinal)
        {
            return GetParameterName(ordinal);
        }

        protected override DataTable GetSchemaTable(DbCommand srcCommand)
        {
            // The reader is closed in finally, even if GetSchemaTable throws.
            IDataReader dataReader = srcCommand.ExecuteReader(CommandBehavior.SchemaOnly);
            try
            {
                return dataReader.GetSchemaTable();
            }
            finally
            {
                dataReader.Close();
            }
        }
        public new ExcelCommand GetUpdateCommand()
        {
            return (ExcelCommand)base.GetUpdateCommand();
        }

        public new ExcelCommand GetUpdateCommand(bool useColumnsForParameterNames)
        {
            return (ExcelCommand)base.GetUpdateCommand(useColumnsForParameterNames);
        }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            // An adapter equal to the builder's current DataAdapter is unhooked, and any other
            // adapter is hooked. An adapter that is not an ExcelDataAdapter throws
            // InvalidCastException.
            if (adapter == base.DataAdapter)
            {
                ((ExcelDataAdapter)adapter).RowUpdating -= new RowUpdatingEventHandler(this.RowUpdating);
            }
            else
            {
                ((ExcelDataAdapter)adapter).RowUpdating += new RowUpdatingEventHandler(this.RowUpdating);
            }
        }

        private void RowUpdating(object sender, RowUpdatingEventArgs e)
        {
            base.RowUpdatingHandler(e);
        }
    }
}
