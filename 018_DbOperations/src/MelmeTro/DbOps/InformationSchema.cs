/*
 * Reads a table's column metadata without fetching rows. It runs SELECT * with the table name
 * quoted for the provider and asks the reader only for schema and key information. Each schema row
 * becomes a Column value holding the name, a DbType name, the size and a key flag, all as strings.
 * ClrTypeToDbType supplies the DbType for each column's CLR type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
namespace MelmeTro.DbOps
{
    public class InformationSchema
    {
        /// <summary>
        /// Read-only; values are set only by the internal constructor, which GetColumns calls with
        /// schema-table rows.
        /// </summary>
        public struct Column
        {
            private string _name;
            private string _type;
            private string _length;
            private string _isKey;

            public string Name {
                get {
                    return _name;
                }
            }

            public string Type {
                get {
                    return _type;
                }
            }

            public string Length {
                get {
                    return _length;
                }
            }

            public string IsKey {
                get {
                    return _isKey;
                }
            }

            
            /// <summary>
            /// Expects a GetSchemaTable row with ColumnName, DataType, ColumnSize and IsKey
            /// columns, where DataType holds a Type.
            /// </summary>
            internal Column(DataRow row)
            {
                _name = row["ColumnName"].ToString();
                // Stores the DbType's name: an Int32 column gives "Int32", and an unmapped type
                // throws from ClrTypeToDbType.
                _type = InformationSchema.ClrTypeToDbType((Type)row["DataType"]).ToString();
                _length = row["ColumnSize"].ToString();
                // "true" only when IsKey holds a boolean true; null, DBNull or false all give
                // "false".
                _isKey = row["IsKey"] != null && !(row["IsKey"] is DBNull) && (bool)row["IsKey"] ? "true" : "false";
            }
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts. Then the connection is opened if
        /// it is closed, and it is left open afterwards. The command and reader are disposed when
        /// enumeration ends or the enumerator is disposed. The provider name is matched
        /// case-insensitively as a substring.
        /// </summary>
        public IEnumerable<Column> GetColumns(IDbConnection connection, string table, string provider)
        {
            if (connection.State == ConnectionState.Closed)
                connection.Open();

            //and command
            using IDbCommand command = connection.CreateCommand();

            // Trimmed first, so " dbo.orders " becomes [dbo.orders] without spaces inside the
            // brackets. The bracket pattern accepts only whole bracketed parts joined by dots,
            // with ]] allowed inside a part.
            table = table.Trim();

            // Each provider gets its own quoting: double quotes for Oracle, backticks for MySQL,
            // the driver's quote for ODBC, brackets for everything else. Embedded quote characters
            // are doubled, so "a]b" becomes [a]]b]. A name made only of bracketed parts, such as
            // [dbo].[orders], is used as given.
            if (provider.ToLower().IndexOf("oracle.dataaccess.client") >= 0 && !table.StartsWith("\"") && !table.EndsWith("\""))
                command.CommandText = "SELECT * FROM \"" + table.Replace("\"", "\"\"") + "\"";
            else if (provider.ToLower().IndexOf("mysql.data.mysqlclient") >= 0)
            {
                // Backticks are added only when the name neither starts nor ends with one.
                if (!table.StartsWith("`") && !table.EndsWith("`"))
                    command.CommandText = "SELECT * FROM `" + table.Replace("`", "``") + "`";
                else
                    command.CommandText = "SELECT * FROM " + table;
            }
            else if (connection is System.Data.Odbc.OdbcConnection && !table.StartsWith("[") && !table.EndsWith("]"))
            {
                // An ODBC driver names its own quote character (" for PostgreSQL, ` for MariaDB).
                string quoted = new System.Data.Odbc.OdbcCommandBuilder().QuoteIdentifier(table, (System.Data.Odbc.OdbcConnection)connection);
                // A name that already begins with the driver's quote character is used as given;
                // otherwise the quoted form is used, so orders on a PostgreSQL driver becomes
                // "orders".
                command.CommandText = "SELECT * FROM " + (table.StartsWith(quoted.Substring(0, 1)) ? table : quoted);
            }
            else if (!System.Text.RegularExpressions.Regex.IsMatch(table, @"^\[([^\]]|\]\])*\](\.\[([^\]]|\]\])*\])*$"))
                command.CommandText = "SELECT * FROM [" + table.Replace("]", "]]") + "]";
            else
                command.CommandText = "SELECT * FROM " + table;

            using IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly|CommandBehavior.KeyInfo);
            // One schema row per result column, in column order.
            DataTable schemaTable = reader.GetSchemaTable();
            foreach (DataRow row in schemaTable.Rows)
                yield return new InformationSchema.Column(row);
        }

        public static DbType ClrTypeToDbType(Type clrType)
        {
            // Checked before the switch because TimeSpan's type code is Object, which would
            // otherwise map to DbType.Object.
            if (clrType == typeof(TimeSpan))
                return DbType.Time;

            switch (Type.GetTypeCode(clrType))
            {
                case TypeCode.Byte: return DbType.Byte;
                case TypeCode.SByte: return DbType.SByte;
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.UInt16: return DbType.UInt16;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.UInt32: return DbType.UInt32;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.UInt64: return DbType.UInt64;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.DateTime: return DbType.DateTime;
                case TypeCode.String: return DbType.String;
                case TypeCode.Boolean: return DbType.Boolean;
                // Other object types, such as Guid or byte[], map to Object.
                case TypeCode.Object:
                case TypeCode.DBNull:
                    return DbType.Object;
                // Type codes without a case, such as Char or Empty, throw here.
                default:
                    throw new SystemException("Invalid data type");
            }
        }
    }
}
