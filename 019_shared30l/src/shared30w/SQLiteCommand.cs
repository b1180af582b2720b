/*
 * Runs SQL text against a SqliteConnection as an ADO.NET DbCommand, with ExecuteNonQuery,
 * ExecuteScalar and every reader method funnelling into ExecuteReaderInternal. That method
 * brackets its work with the connection's s and e calls. It then compiles the remaining command
 * text pass by pass, binds the lazily created parameter collection when the connection's R equals
 * 3, and either hands the final statement to a new SqliteDataReader or steps it and records
 * LastInsertRowId as the affected count. Compile, TryStep and BindParameters turn native result
 * codes into exceptions whose messages include GetErrorMessage's text.
 */
namespace shared30w {
	using System;
	using System.Data;
	using System.Data.Common;
	using System.ComponentModel;

    /// <summary>
    /// ToolboxItem(false) keeps the command from being offered as a designer toolbox item.
    /// </summary>
    [ToolboxItem(false)]
    class SqliteCommand : System.Data.Common.DbCommand, System.ICloneable
    {
        /// <summary>
        /// Starts as an empty string in the parameterless constructor; ExecuteReaderInternal reads
        /// it through SqlTextReader.f before compiling.
        /// </summary>
        private string commandText;
        /// <summary>
        /// Set only by Prepare and cleared whenever CommandText is assigned.
        /// </summary>
        private bool isPrepared;
        private bool designTimeVisible;
        /// <summary>
        /// Left null by the zero- and one-argument constructors, yet ExecuteReaderInternal,
        /// Compile, TryStep and the helper methods dereference it, so it must be set before
        /// executing.
        /// </summary>
        private SqliteConnection connection;
        private SqliteTransaction transaction;
        private int timeout;
        private CommandType commandType;
        /// <summary>
        /// Created on the first read of Parameters; while it stays null, BindParameters binds
        /// nothing.
        /// </summary>
        private SqliteParameterCollection parameters;
        private UpdateRowSource updatedRowSource;

        public SqliteCommand()
            : base()
        {
            this.isPrepared = false;
            this.designTimeVisible = true;
            this.commandText = "";
        }

        public SqliteCommand(string a)
            : base()
        {
            this.isPrepared = false;
            this.designTimeVisible = true;
            this.commandText = a;
        }

        public SqliteCommand(string sql, SqliteConnection a)
            : base()
        {
            this.isPrepared = false;
            this.designTimeVisible = true;
            this.commandText = sql;
            this.connection = a;
        }

        /// <summary>
        /// Clone uses this overload, so a clone carries only text, connection and transaction.
        /// </summary>
        public SqliteCommand(string sql, SqliteConnection a, SqliteTransaction b)
            : base()
        {
            this.isPrepared = false;
            this.designTimeVisible = true;
            this.commandText = sql;
            this.connection = a;
            this.transaction = b;
        }



        #region DbCommand Overrides/Implementations
        /// <summary>
        /// Returns the SQL statement
        /// </summary>
        public override string CommandText
        {
            get
            {
                return commandText;
            }
            set
            {
                // Assigning new text clears the prepared flag, so a changed statement is not
                // treated as prepared.
                this.commandText = value;
                this.isPrepared = false;
            }
        }

        /// <summary>
        /// Gets or sets the timeout to wait for a command to finish executing
        /// </summary>
        public override int CommandTimeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        /// <summary>
        /// Gets/Sets the current command type
        /// </summary>
        public override CommandType CommandType
        {
            get
            {
                return commandType;
            }

            set
            {
                commandType = value;
            }
        }

        /// <summary>
        /// Runs the whole command text through ExecuteDataReader; when a reader exists and the n
        /// check passes, the result is column 0 from ReaderValueReader.w, otherwise null.
        /// </summary>
        public override object ExecuteScalar()
        {
            object value;
            SqliteDataReader reader = ExecuteDataReader();
            if (reader != null && ReaderHasRows.n(reader, '\u030B', 863))
            {
                value = ReaderValueReader.w(reader, 0, '\u00B3', 199);
                ReaderDisposer.l(reader, 957, '\u03F0');
            }
            else
            {
                value = null;
            }

            return value;
        }

        protected override DbConnection DbConnection
        {
            get
            {
                return connection;
            }
            set
            {
                // The cast throws InvalidCastException for any DbConnection that is not a
                // SqliteConnection; null passes through unchanged.
                this.connection = (SqliteConnection)value;
            }
        }

        

        /// <summary>
        /// Hides the base Connection with the typed field, so base and typed accessors read and
        /// write the same connection.
        /// </summary>
        public new SqliteConnection Connection
        {
            get
            {
                return connection;
            }
            set
            {
                connection = value;
            }
        }

        /// <summary>
        /// Gets the parameter list for the command
        /// </summary>
        public new SqliteParameterCollection Parameters
        {
            get
            {
                if (this.parameters == null)
                    this.parameters = new SqliteParameterCollection();
                return parameters;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get
            {
                // Routes through Parameters so the base class and callers share the one lazily
                // created collection.
                return Parameters;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return this.transaction; }
            // The cast rejects any DbTransaction that is not a SqliteTransaction; null is
            // accepted.
            set { this.transaction = (SqliteTransaction)value; }
        }

        public override bool DesignTimeVisible
        {
            get
            {
                return designTimeVisible;
            }
            set
            {
                designTimeVisible = value;
            }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get
            {
                return updatedRowSource;
            }
            set
            {
                updatedRowSource = value;
            }
        }

        /// <summary>
        /// Its result becomes ExecuteNonQuery's row count for the final statement of the command
        /// text.
        /// </summary>
        internal int LastInsertRowId()
        {
            return SqliteNative.RN(connection.o);
        }

        private void BindParameters(SqliteNative.SqliteStatement a)
        {
            if (parameters == null)
                return;

            if (parameters.Count == 0)
                return;

            // Placeholders run from 1 to this count while the collection is indexed from 0, so an
            // unnamed placeholder 1 takes parameters[0].
            int count = SqliteNative.lN(a);

            for (int x = 1; x <= count; x++)
            {
                string name = SqliteNative.xw(a, x);
                SqliteParameter parameter;

                // Named placeholders are looked up by name, so their position in the collection
                // does not matter for them.
                if (!string.IsNullOrEmpty(name))
                    parameter = parameters[name] as SqliteParameter;
                else
                    parameter = parameters[x - 1] as SqliteParameter;

                // A null Value goes to xO and skips the result-code check below, unlike DBNull,
                // which goes to the same call but has its code checked.
                if (parameter.Value == null)
                {
                    SqliteNative.xO(a, x);
                    continue;
                }

                Type type = parameter.Value.GetType();

                // Enums are replaced by their underlying integral type, so an int-backed enum
                // binds through the int branch and a long-backed one through the long branch.
                if (type.IsEnum)
                {
                    type = Enum.GetUnderlyingType(type);
                }

                SqliteResultCode rc;
                string text;
                bool flag;
                System.DateTime date;
                if (type.Equals(typeof(string)))
                {
                    rc = (SqliteResultCode)SqliteNative.qq(a, x, (string)parameter.Value, -1, null);
                }
                else if (type.Equals(typeof(System.DBNull)))
                {
                    rc = (SqliteResultCode)SqliteNative.xO(a, x);
                }
                else if (type.Equals(typeof(bool)))
                {
                    // Booleans are bound as the integer 1 or 0.
                    flag = (bool)parameter.Value;
                    rc = (SqliteResultCode)SqliteNative.gW(a, x, flag ? 1 : 0);
                }
                else if (type.Equals(typeof(byte)))
                {
                    rc = (SqliteResultCode)SqliteNative.gW(a, x, (byte)parameter.Value);
                }
                else if (type.Equals(typeof(char)))
                {
                    rc = (SqliteResultCode)SqliteNative.gW(a, x, (char)parameter.Value);
                }
                else if (type.IsEnum)
                {
                    rc = (SqliteResultCode)SqliteNative.gW(a, x, (int)parameter.Value);
                }
                else if (type.Equals(typeof(short)))
                {
                    rc = (SqliteResultCode)SqliteNative.gW(a, x, (short)parameter.Value);
                }
                else if (type.Equals(typeof(int)))
                {
                    rc = (SqliteResultCode)SqliteNative.gW(a, x, (int)parameter.Value);
                }
                else if (type.Equals(typeof(sbyte)))
                {
                    rc = (SqliteResultCode)SqliteNative.gW(a, x, (sbyte)parameter.Value);
                }
                else if (type.Equals(typeof(ushort)))
                {
                    rc = (SqliteResultCode)SqliteNative.gW(a, x, (ushort)parameter.Value);
                }
                else if (type.Equals(typeof(System.DateTime)))
                {
                    // Dates become invariant-culture text with millisecond precision, so the
                    // stored string does not depend on the thread's culture.
                    date = (System.DateTime)parameter.Value;
                    rc = (SqliteResultCode)SqliteNative.qq(a, x, date.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture), -1, null);
                }
                else if (type.Equals(typeof(decimal)))
                {
                    // Decimals go as invariant text with its exact length, so 1.5m becomes "1.5"
                    // with length 3 whatever the culture's decimal separator.
                    text = ((decimal)parameter.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    rc = (SqliteResultCode)SqliteNative.qq(a, x, text, text.Length, null);
                }
                else if (type.Equals(typeof(double)))
                {
                    rc = (SqliteResultCode)SqliteNative.gY(a, x, (double)parameter.Value);
                }
                else if (type.Equals(typeof(float)))
                {
                    // A float widens to double and is bound through the same call as double.
                    rc = (SqliteResultCode)SqliteNative.gY(a, x, (float)parameter.Value);
                }
                else if (type.Equals(typeof(uint)))
                {
                    // A uint goes to the same call as long, which the later long branch also uses.
                    rc = (SqliteResultCode)SqliteNative.gr(a, x, (uint)parameter.Value);
                }
                else if (type.Equals(typeof(long)))
                {
                    rc = (SqliteResultCode)SqliteNative.gr(a, x, (long)parameter.Value);
                }
                else if (type.Equals(typeof(byte[])))
                {
                    // Byte arrays are bound with their full length.
                    rc = (SqliteResultCode)SqliteNative.qg(a, x, (byte[])parameter.Value, ((byte[])parameter.Value).Length, null);
                }
                else if (type.Equals(typeof(System.Guid)))
                {
                    // Guids are bound as their default ToString text, 36 characters long.
                    rc = (SqliteResultCode)SqliteNative.qq(a, x, parameter.Value.ToString(), parameter.Value.ToString().Length, null);
                }
                else
                    throw new System.ApplicationException("Unkown Parameter Type");

                // Each branch's code must equal R; otherwise binding stops at this placeholder and
                // the code goes into the exception message.
                if (rc != SqliteResultCode.R)
                    throw new System.ApplicationException("Sqlite error in bind " + rc);

            } // for each parameter
        }

        /// <summary>
        /// The function compiles the SQL query into a SQLite virtual machine.
        /// </summary>
        /// <param name="a">Provides SQL statement</param>
        /// <param name="b">SQL statement that is not compiled</param>
        /// <param name="c">Virtual machine pointer</param>
        private void Compile(string a, ref string b, ref SqliteNative.SqliteStatement c)
        {
            // ExecuteReaderInternal passes its remaining text both as a and as b, so each pass
            // continues from the text the previous compile left behind.
            SqliteResultCode result = (SqliteResultCode)SqliteNative.lp(connection.o, a, a.Length, ref c, ref b);
            // Any code other than R throws SqliteErrorException carrying connection.o.I and
            // GetErrorMessage's text.
            if (result != SqliteResultCode.R)
            {
                // SQLite raised an error upon compile.
                throw new SqliteErrorException(connection.o.I, GetErrorMessage());
            }
        }


        /// <summary>
        /// Steps the statement to the next record.
        /// </summary>
        /// <param name="statement">The virtual machine to attempt actions on</param>
        private void Step(SqliteNative.SqliteStatement statement)
        {
            // All of TryStep's outputs and its bool result are discarded, so Step matters only for
            // the exceptions TryStep throws.
            int changes;
            nint first, second;
            TryStep(statement, out changes, out first, out second);
        }


        /// <summary>
        /// Steps the statement and reports whether a record was returned.
        /// </summary>
        /// <param name="statement">Virtual machine pointer</param>
        /// <param name="count">Value read from the statement after the step</param>
        /// <param name="first">Always set to zero</param>
        /// <param name="second">Always set to zero</param>
        /// <returns>True if a record is acquired, false if not.</returns>
        internal bool TryStep(SqliteNative.SqliteStatement statement, out int count, out nint first, out nint second)
        {
            // Codes B and l throw before the outputs are set, adding the statement's O text to the
            // message; g and W throw after count is read, so in those cases it never reaches the
            // caller.
            SqliteResultCode result = (SqliteResultCode)SqliteNative.li(statement);
            if (result == SqliteResultCode.B || result == SqliteResultCode.l)
            {
                throw new SqliteDatabaseException(connection.o.I, GetErrorMessage() + "\n" + statement.O);
            }

            first = System.IntPtr.Zero;
            second = System.IntPtr.Zero;
            count = SqliteNative.lF(statement);

            if (result == SqliteResultCode.g)
            {
                throw new SqliteDoneException();
            }
            else if (result == SqliteResultCode.W)
            {
                throw new SqliteDatabaseException();
            }
            // Only BB yields true; any other code that did not throw yields false.
            return (result == SqliteResultCode.BB);
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The clone shares connection and transaction but gets its own empty parameter collection,
        /// default timeout, command type and UpdatedRowSource, and starts unprepared.
        /// </summary>
        object System.ICloneable.Clone()
        {
            SqliteCommand clone = new SqliteCommand(commandText, connection, transaction);

            return clone;
        }

        #endregion

        public override void Cancel()
        {
        }

        /// <summary>
        /// Prepare only sets the flag; nothing is compiled until execution.
        /// </summary>
        public override void Prepare()
        {
            if (this.isPrepared == true)
                return;

            this.isPrepared = true;
        }

        #region DBCommand Members

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

        /// <summary>
        /// With wantResults false, every statement is stepped and released, and the count comes
        /// from the final statement.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            int rowsAffected;
            ExecuteReaderInternal(CommandBehavior.Default, false, out rowsAffected);
            return rowsAffected;
        }

        #endregion

        #region DbCommand Members

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteDataReader reader;
            reader = ExecuteReaderWith(behavior);
            return reader;
        }

        #endregion

        /// <summary>
        /// ExecuteDbDataReader and ExecuteDataReader both end here with wantResults true; behavior
        /// is passed on as given.
        /// </summary>
        public SqliteDataReader ExecuteReaderWith(CommandBehavior behavior)
        {
            int rowsAffected;
            SqliteDataReader reader;
            reader = ExecuteReaderInternal(behavior, true, out rowsAffected);
            return reader;
        }

        public SqliteDataReader ExecuteDataReader()
        {
            SqliteDataReader reader;
            reader = ExecuteReaderWith(CommandBehavior.Default);
            return reader;
        }

        public SqliteDataReader ExecuteReaderInternal(CommandBehavior behavior, bool wantResults, out int rowsAffected)
        {
            CommandStateGuard.X(this, 471, 465);
            string sql = SqlTextReader.f(commandText, '\u0252', 587);
            string remaining = SqlTextReader.f(commandText, '\u0233', 554);
            // s here and e in the outer finally bracket the whole run, so e also runs when
            // compiling, binding or stepping throws, or when a reader is returned.
            connection.s();
            rowsAffected = 0;
            try
            {
                while (true)
                {
                    SqliteNative.SqliteStatement statement = null;
                    // Each pass compiles whatever text the previous pass left, starting from the
                    // remaining value read above.
                    sql = remaining;
                    Compile(sql, ref remaining, ref statement);
                    // A compile that reports R but yields no statement ends the run with a bare
                    // Exception.
                    if (statement == null)
                        throw new System.Exception();

                    // A statement counts as the final one once no uncompiled text is left.
                    bool last = remaining.Length == 0;
                    try
                    {
                        // Parameters are bound only when connection.R equals 3; otherwise
                        // statements execute with no values bound.
                        if (connection.R == 3)
                            BindParameters(statement);

                        // With wantResults, only the final statement becomes a reader; earlier
                        // ones are still stepped below.
                        if (last && wantResults)
                            return new SqliteDataReader(this, statement, connection.R);

                        // Earlier statements, and the final one when no reader is wanted, are each
                        // stepped once through Step.
                        Step(statement);

                        // Only the final statement sets rowsAffected, so with two statements the
                        // count comes from the second alone.
                        if (last)
                            rowsAffected = LastInsertRowId();
                    }
                    finally
                    {
                        // GS runs on each compiled statement whether this block returns, throws or
                        // continues to the next pass.
                        SqliteNative.GS(statement);
                    }

                    if (last)
                        break;
                }
            }
            finally
            {
                connection.e();
            }
            // Reached only when wantResults is false, because a final statement with wantResults
            // returns from inside the loop.
            return null;
        }

        /// <summary>
        /// Returns connection.B as read at call time; nothing in this class assigns it.
        /// </summary>
        public int ChangeCount()
        {
            int changes = connection.B;
            return changes;
        }

        /// <summary>
        /// Returns the same call on the connection's o handle as GetErrorMessage, so both give
        /// identical text.
        /// </summary>
        public string GetTailText()
        {
            string text = SqliteNative.Ai(connection.o);
            return text;
        }

        /// <summary>
        /// Its text goes into the exceptions thrown by Compile and TryStep.
        /// </summary>
        private string GetErrorMessage()
        {
            string message = SqliteNative.Ai(connection.o);
            return message;
        }
    }
}
