/*
 * Wraps one SQLite connection with a single current command, one reader and a list of pending
 * parameter values. The call order is PrepareStatement, then AddParameter or AddParameters, then
 * ExecuteReader or ExecuteNonQuery, and after that Next with the Get methods or GetUpdateCount.
 * Preparing a new statement closes the previous reader and discards any values not yet bound, so
 * results must be read before the next statement is prepared.
 */
namespace MelmeTro.oputils.sqlite
{
    using FormulaEngine;
    using System;
    using System.Data;
    using System.Data.Common;
    using Community.CsharpSqlite.SQLiteClient;

    public class SqliteDatabase
    {
        /// <summary>
        /// Created in the constructor and never reassigned; Close disposes it without setting the
        /// field to null.
        /// </summary>
        private SqliteConnection connection;
        /// <summary>
        /// Reader from the last row-returning Execute. It is set to null at the start of each
        /// Execute and refilled only by ExecuteReader.
        /// </summary>
        private DbDataReader reader;
        /// <summary>
        /// Rows changed by the last ExecuteNonQuery, or -1 when the current statement has not run
        /// as a non-query.
        /// </summary>
        private int updateCount;
        private DbCommand command;
        private string connectionString;
        private readonly ObjectList3 parameters = new ObjectList3();

        /// <summary>
        /// Only builds the connection; nothing is opened until Open or SqlHelper.ExecuteSql.
        /// </summary>
        public SqliteDatabase(string fileName)
        {
            this.connectionString = "data source=file:" + fileName;
            this.connection = new SqliteConnection(this.connectionString);
        }

        /// <summary>
        /// Returns true only for a null connection or the Closed state; open, connecting or broken
        /// connections count as not closed.
        /// </summary>
        public bool IsClosed()
        {
            bool result;
            if (this.connection == null)
            {
                result = true;
            }
            else
            {
                result = this.connection.State == ConnectionState.Closed;
            }
            return result;
        }

        public void Open()
        {
            if (this.IsClosed())
            {
                this.connection.Open();
            }
        }

        /// <summary>
        /// Releases the reader, command and connection in that order. The fields keep their
        /// references afterwards.
        /// </summary>
        public void Close()
        {
            if (this.reader != null)
            {
                this.reader.Close();
            }
            if (this.command != null)
            {
                this.command.Dispose();
            }
            if (this.connection != null)
            {
                this.connection.Close();
                this.connection.Dispose();
            }
        }

        /// <summary>
        /// Replaces the current command with one for sql, closing any open reader, clearing pending
        /// values and resetting the update count to -1.
        /// </summary>
        public void PrepareStatement(string sql)
        {
            if (this.reader != null)
            {
                this.reader.Close();
            }
            if (this.command != null)
            {
                this.command.Dispose();
            }
            this.parameters.Clear();
            this.updateCount = -1;
            this.command = this.connection.CreateCommand();
            this.command.CommandText = sql;
        }

        public void ExecuteNonQuery()
        {
            this.Execute(false);
        }

        public void ExecuteReader()
        {
            this.Execute(true);
        }

        public void AddParameter(object pValue)
        {
            this.parameters.Add(pValue);
        }

        public void AddParameters(ObjectList3 parameters)
        {
            this.parameters.AppendRange(parameters);
        }

        private void Execute(bool returnsRows)
        {
            if (this.command != null)
            {
                this.command.Parameters.Clear();
                if (this.reader != null)
                {
                    this.reader.Close();
                    this.reader = null;
                }
                this.updateCount = -1;
                int number = 1;
                for (int index = 0; index < this.parameters.CountItems(); index++)
                {
                    object value = this.parameters.GetItem(index);
                    DbParameter parameter = this.command.CreateParameter();
                    parameter.ParameterName = "@p" + number++;
                    parameter.DbType = DbType.Object;
                    parameter.Value = value == null ? DBNull.Value : value;
                    this.command.Parameters.Add(parameter);
                }
                if (returnsRows)
                {
                    this.reader = this.command.ExecuteReader();
                }
                else
                {
                    this.updateCount = this.command.ExecuteNonQuery();
                }
                // Values are cleared only after a run that did not throw, so a second Execute on
                // the same command binds nothing unless values are added again. If execution
                // throws, the values stay pending.
                this.parameters.Clear();
            }
        }

        /// <summary>
        /// Advances the current reader; returns false when no reader has been created yet or when
        /// the rows are exhausted.
        /// </summary>
        public bool Next()
        {
            bool result;
            if (this.reader == null)
            {
                result = false;
            }
            else
            {
                result = this.reader.Read();
            }
            return result;
        }

        /// <summary>
        /// This method and the Get methods below throw InvalidOperationException when no reader has
        /// been created, and they take zero-based column indexes.
        /// </summary>
        public int GetColumnCount()
        {
            int result;
            if (this.reader == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            result = this.reader.FieldCount;
            return result;
        }

        public string GetColumnName(int column)
        {
            string result;
            if (this.reader == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            result = this.reader.GetName(column);
            return result;
        }

        /// <summary>
        /// Meaningful only after ExecuteNonQuery; the value is -1 after PrepareStatement and after
        /// ExecuteReader.
        /// </summary>
        public int GetUpdateCount()
        {
            int result = this.updateCount;
            return result;
        }

        public object GetValue(int column)
        {
            object result;
            if (this.reader == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            result = this.reader.GetValue(column);
            return result;
        }

        public string GetString(int column)
        {
            string result;
            if (this.reader == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            result = this.reader.GetString(column);
            return result;
        }

        public int GetInt(int column)
        {
            int result;
            if (this.reader == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            result = this.reader.GetInt32(column);
            return result;
        }

        public double GetDouble(int column)
        {
            double result;
            if (this.reader == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            result = this.reader.GetDouble(column);
            return result;
        }
    }
}
