/*
 * Holds one data change gathered from a sync script, made of a table name, WHERE pairs and SET
 * pairs, and renders it as a SQL string with bracketed identifiers and single-quoted literals.
 * Build chooses the statement from which tables are filled, and each private builder joins
 * name='value' pairs taken from the cursor returned by KeyList. Every value is written as a quoted
 * string literal, so no column receives a numeric or NULL literal.
 */
using System;
using System.Text;

namespace FormulaEngine
{
    class RssSqlStatementBuilder
    {
        /// <summary>
        /// Written in brackets through EscapeIdentifier but without Unquote, unlike the column
        /// names.
        /// </summary>
        public string TableName = "";

        public GenericTable<String, String> WhereValues = new GenericTable<String, String>();

        public GenericTable<String, String> SetValues = new GenericTable<String, String>();

        public string Build()
        {
            string statement;
            // Both empty throws; only WHERE pairs gives DELETE, only SET pairs gives INSERT, and
            // both give UPDATE. Through the parser, a lone before block therefore deletes and a
            // lone after block inserts.
            if (SetValues.CountEntries() == 0 && WhereValues.CountEntries() == 0)
            {
                throw new Exception("Unable to execute the command. Either 'after' or 'before' element must be presented.");
            }
            if (SetValues.CountEntries() == 0)
            {
                statement = BuildDelete();
            }
            else if (WhereValues.CountEntries() == 0)
            {
                statement = BuildInsert();
            }
            else
            {
                statement = BuildUpdate();
            }

            return statement;
        }

        private string BuildUpdate()
        {
            string where = BuildWhereClause();

            StringBuilder assignments = new StringBuilder();
            ArrayListCursor cursor = SetValues.KeyList();
            while (cursor.IsAtEnd())
            {
                if (assignments.Length > 0)
                {
                    assignments.Append(",");
                }
                string key = (string)cursor.NextItem();
                // Each pair becomes [name]='value', with surrounding double quotes removed from
                // both parts before escaping.
                assignments.Append("[").Append(EscapeIdentifier(Unquote(key))).Append("]").Append("=").Append("'").Append(EscapeLiteral(Unquote(SetValues.Lookup(key)))).Append("'");
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("UPDATE ").Append("[").Append(EscapeIdentifier(TableName)).Append("]")
                .Append(" SET ").Append(assignments)
                .Append(" WHERE ").Append(where);
            String result = builder.ToString();

            return result;
        }

        private string BuildInsert()
        {
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            ArrayListCursor cursor = SetValues.KeyList();
            while (cursor.IsAtEnd())
            {
                if (names.Length > 0)
                {
                    names.Append(",");
                    values.Append(",");
                }
                string key = (string)cursor.NextItem();
                names.Append("[").Append(EscapeIdentifier(Unquote(key))).Append("]");
                values.Append("'").Append(EscapeLiteral(Unquote(SetValues.Lookup(key)))).Append("'");
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("INSERT INTO [").Append(EscapeIdentifier(TableName)).Append("] ")
                .Append("(").Append(names.ToString()).Append(") ")
                .Append("VALUES(").Append(values.ToString()).Append(")");

            String result = builder.ToString();

            return result;
        }

        /// <summary>
        /// Strips one pair of surrounding double quotes; a value without both is returned
        /// unchanged.
        /// </summary>
        private static string Unquote(string value)
        {
            string result;

            if (value.Length > 2 && value.StartsWith("\"") && value.EndsWith("\""))
            {

                result = TextHelper.Slice(value, 1, value.Length - 1);
            }
            else
            {
                result = value;
            }

            return result;
        }

        private static string EscapeLiteral(string value)
        {
            // Doubling single quotes keeps a value inside its literal: O'Brien becomes 'O''Brien'.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string EscapeIdentifier(string name)
        {
            // Doubling closing brackets keeps a name inside its brackets: a]b becomes [a]]b].
            return name == null ? null : name.Replace("]", "]]");
        }

        private string BuildDelete()
        {
            string where = BuildWhereClause();

            StringBuilder builder = new StringBuilder();
            builder.Append("DELETE FROM [").Append(EscapeIdentifier(TableName)).Append("] ")
                .Append("WHERE ").Append(where);
            String result = builder.ToString();

            return result;
        }

        private string BuildWhereClause()
        {
            StringBuilder builder = new StringBuilder();
            ArrayListCursor cursor = WhereValues.KeyList();
            while (cursor.IsAtEnd())
            {
                if (builder.Length > 0)
                {
                    // Conditions are joined with AND, so a row must match every before value.
                    builder.Append(" AND ");
                }
                string key = (string)cursor.NextItem();
                builder.Append("[").Append(EscapeIdentifier(Unquote(key))).Append("]").Append("=").Append("'").Append(EscapeLiteral(Unquote(WhereValues.Lookup(key)))).Append("'");
            }

            String result = builder.ToString();

            return result;
        }


    }
}
