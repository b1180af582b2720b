/*
 * Generates insert, update and delete commands for the provider's data adapter by subclassing
 * DbCommandBuilder. It quotes identifiers in square brackets with backslash escapes and names
 * parameters with an @ prefix. It reads column schema by running the select command in schema-only
 * mode. It also hooks its row-updating handler onto ExcelDataAdapter so the base builder can
 * supply commands during updates.
 */
using System;
using System.Data;
using System.Data.Common;

namespace System.Data.RSSBus.Excel
{
    internal class ExcelCommandBuilder : DbCommandBuilder
    {
        public ExcelCommandBuilder()
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, 
          StatementType statementType, bool whereClause)
        {
            return;
        }

        public override string QuoteIdentifier(string identifier)
        {
          // Backslashes are escaped first so the backslashes added before brackets are not
          // doubled; for example, a]b becomes a\]b and then [a\]b].
          identifier = identifier.Replace("\\", "\\\\").Replace("[", "\\[").Replace("]", "\\]");
          String quoted = QuotePrefix + identifier + QuoteSuffix;
          
          return quoted;
        }

        public override string UnquoteIdentifier(string identifier)
        {
            if (String.IsNullOrEmpty(identifier)) 
                return identifier;

            // Only text that starts with [ is unquoted, and the last character is taken to be the
            // closing bracket, so the text must be at least two characters long; for example,
            // [a\]b] gives a\]b and then a]b.
            if (identifier[0] == '[')
          {
            identifier = identifier.Substring(1, identifier.Length - 2);
            identifier = identifier.Replace("\\[", "[").Replace("\\]", "]").Replace("\\\\", "\\");
          }
          
          return identifier;        
        }

        public override System.Data.ConflictOption ConflictOption
        {
            get
            {
                // The getter always reports CompareRowVersion, whatever value the setter stored in
                // the base class.
                return ConflictOption.CompareRowVersion;
            }

            set
            {
                base.ConflictOption = value;
            }
        }

        protected override string GetParameterName(int index)
        {
            // Positional names follow the pattern @p0, @p1; index 3 gives @p3, and
            // GetParameterPlaceholder returns the same text.
            string name = "@p" + index;
            return name;
        }

        protected override string GetParameterName(string parameterName)
        {
            string name = "@" + parameterName;
            return name;
        }

        protected override string GetParameterPlaceholder(int index)
        {
            string name = GetParameterName(index);
            return name;
        }

        protected override System.Data.DataTable GetSchemaTable(System.Data.Common.DbCommand command)
        {
            // SchemaOnly asks for column information without rows; the finally block closes the
            // reader even if reading the schema throws.
            IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly);

            try
            {
                return ((IDataReader)reader).GetSchemaTable();
            }
            finally
            {
                ((IDataReader)reader).Close();
            }
        }

        protected override void SetRowUpdatingHandler(System.Data.Common.DbDataAdapter adapter)
        {
            // The base builder calls this when its DataAdapter changes: the adapter already set is
            // detached and any other one is attached. An adapter that is not an ExcelDataAdapter
            // throws InvalidCastException.
            if (adapter == DataAdapter)
                ((ExcelDataAdapter)adapter).RowUpdating -= new RowUpdatingEventHandler(this.OnRowUpdating);
            else 
                ((ExcelDataAdapter)adapter).RowUpdating += new RowUpdatingEventHandler(this.OnRowUpdating);
        }

        void OnRowUpdating(object sender, System.Data.Common.RowUpdatingEventArgs e) 
        {
            base.RowUpdatingHandler(e);
        }
    }
}
