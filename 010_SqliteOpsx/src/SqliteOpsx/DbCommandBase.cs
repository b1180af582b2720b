/*
 * Base for database commands that run a stored query text against the IDbConnection of their
 * IConnectionHost. Callers set the text, type, timeout, an optional transaction and an ordered
 * parameter list, then call ExecuteQuery or RunNonQuery. Each of these builds a fresh IDbCommand
 * from the host connection, stores it in the public command field and binds parameters through the
 * subclass AddParam. FillOutputParams reads output values back through GetParamValue, and
 * ReleaseCommand disposes the stored command afterwards.
 */
using System;
using System.Data;
using System.Data.Common;

namespace SqliteOpsx
{
    public abstract class DbCommandBase
    {
        #region Const

        /// <summary>
        /// The resultset title placeholder.
        /// </summary>
        private static String placeHolder = "(Result Set)";

        #endregion

        #region Members

        /// <summary>
        /// Source of the live connection: each execution asks it for the connection, so the host
        /// must already be open before ExecuteQuery or RunNonQuery runs.
        /// </summary>
        protected internal IConnectionHost host;

        private String m_query;

        private int m_querytype;

        /// <summary>
        /// Created lazily by AddParameter; while it is null, the count and lookup methods treat the
        /// list as empty.
        /// </summary>
        private ArgumentList l_paramlist;

        /// <summary>
        /// Set true by the constructor; it makes ExecuteQuery add a RETURN_VALUE parameter for
        /// stored procedures and makes FillOutputParams report that value as retvalue.
        /// </summary>
        private bool m_buseparentfield;

        /// <summary>
        /// Last IDbCommand built by ExecuteQuery or RunNonQuery, kept so that output values can be
        /// read from it and ReleaseCommand can dispose it.
        /// </summary>
        public IDbCommand command = null;

        protected IDbTransaction transaction = null;

        /// <summary>
        /// Seconds copied to CommandTimeout; stays 30 unless SetTimeout is called.
        /// </summary>
        private int m_timeout = 30;

        /// <summary>
        /// Passed into the RETURN_VALUE parameter that SetParams builds.
        /// </summary>
        private int m_returnvaluetype = 2;

        protected internal bool isPrepared = false;

        #endregion

        #region Constructors

        protected internal DbCommandBase(IConnectionHost conn)
        {
            host = conn;
            m_buseparentfield = true;
        }

        #endregion

        #region Properties

        public String GetCommandText()
        {
            return m_query;
        }

        public void SetCommandText(String value)
        {
            m_query = value;
        }

        public int GetCommandType()
        {
            return m_querytype;
        }

        public void SetCommandType(int value)
        {
            m_querytype = value;
        }

        public void SetTimeout(int value)
        {
            m_timeout = value;
        }

        public void SetTransaction(IDbTransaction value)
        {
            transaction = value;
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Add param.
        /// </summary>
        /// <param name="cmd">The cmd.</param>
        /// <param name="pm">The pm.</param>
        /// <param name="paramType">Type of the param.</param>
        protected abstract void AddParam(IDbCommand cmd, QueryParameter pm, int paramType);

        /// <summary>
        /// Gets the param value.
        /// </summary>
        /// <param name="cmd">The cmd.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        protected abstract Object GetParamValue(IDbCommand cmd, String name);

        #endregion

        #region Public methods

        /// <summary>
        /// Builds the command text sent to the database.
        /// </summary>
        protected virtual String BuildCommandText()
        {
            // Subclasses may override this to rewrite the text; the base returns it unchanged,
            // which is null if SetCommandText was never called.
            return m_query;
        }

        private CommandType MapCommandType()
        {
            // Example: 101 gives StoredProcedure and 5 gives Text, while 4 is cast straight to
            // CommandType and becomes StoredProcedure, since that enum value is 4.
            return (m_querytype == 101) ? CommandType.StoredProcedure
                : (m_querytype == 5) ? CommandType.Text : (CommandType)m_querytype;
        }

        /// <summary>
        /// Executes the query and returns the result set.
        /// </summary>
        /// <returns></returns>
        public SqliteCommandBase ExecuteQuery()
        {
            IDbConnection conn = host.GetConnection();

            IDbCommand myCmd = conn.CreateCommand();

            if (this.transaction != null)
            {
                myCmd.Transaction = this.transaction;
            }

            myCmd.CommandText = this.BuildCommandText();

            myCmd.CommandType = this.MapCommandType();

            myCmd.CommandTimeout = m_timeout;

            // Stored before parameters are bound and the command runs, so ReleaseCommand can still
            // dispose it if a later step throws.
            this.command = myCmd;

            // Set the params and execute.
            if (myCmd.CommandType == CommandType.StoredProcedure)
            {
                // Only stored procedures can get the RETURN_VALUE parameter; text commands never
                // do.
                SetParams(myCmd, m_buseparentfield);
            }
            else
            {
                SetParams(myCmd, false);
            }

            // Execute the query reader.
            IDataReader dr = myCmd.ExecuteReader();

            ReaderSequence torratia = new ReaderSequence();

            if (myCmd.CommandType == CommandType.StoredProcedure)
            {
                // For stored procedures, each parameter with ordinal 2 and size 13 has its value
                // read as an IDataReader and wrapped, named after the parameter, as a child of the
                // sequence; if the value is not a DbParameter or not a reader, the wrapper holds
                // null.
                for (int i = 0; i < GetParameterCount(); i++)
                {
                    QueryParameter pm = GetParameter(i);

                    if (pm != null && pm.GetOrdinal() == 2)
                    {
                        if (pm.GetSize() == 13)
                        {
                            DbParameter myp = myCmd.Parameters[pm.GetName()] as DbParameter;

                            IDataReader myR = (myp==null)?null:(myp.Value as IDataReader);

                            DataReaderWrapper rs = new DataReaderWrapper(myR);
                            rs.SetCommandText(pm.GetName());

                            torratia.AddChild(rs);
                        }
                    }
                }
            }                        

            SqliteCommandBase newTORRATIA;
            // Exactly one object is returned: when IsBound is false, the main reader is closed and
            // the sequence is returned; otherwise the main reader is wrapped and returned.
            if (!torratia.IsBound())
            {
                dr.Close();
                newTORRATIA = torratia;
            }
            else
            {
                newTORRATIA = new DataReaderWrapper(dr);
            }

            return newTORRATIA;
        }

        public void FillOutputParams(IDbCommand cmd, SqliteCommandBase torratia)
        {
            if (this.m_buseparentfield)
            {
                // Read under the name RETURN_VALUE, matching the parameter that SetParams adds,
                // and published as retvalue.
                torratia.AddParameter("retvalue", GetParamValue(cmd, "RETURN_VALUE"));
            }

            // Output params
            for (int i = 0; i < GetParameterCount(); i++)
            {
                QueryParameter pm = GetParameter(i);

                if (pm != null && pm.GetOrdinal() == 2)
                {
                    Object val = null;

                    // Parameters of size 13 get the fixed placeholder text instead of a read
                    // value; ExecuteQuery turns the same parameters into child readers.
                    if (pm.GetSize() == 13)
                    {
                        val = placeHolder;
                    }
                    else
                    {
                        val = GetParamValue(cmd, pm.GetName());

                    }

                     torratia.AddParameter(pm.GetName(), val );

                }
            }
        }

        /// <summary>
        /// Executes the query via ADO NonQuery.
        /// </summary>
        /// <returns></returns>
        public int RunNonQuery()
        {
            IDbConnection conn = host.GetConnection();

            IDbCommand myCmd = conn.CreateCommand();

            if (this.transaction != null)
            {
                myCmd.Transaction = this.transaction;
            }

            myCmd.CommandText = this.BuildCommandText();
            // The type uses the same mapping as ExecuteQuery, and the return value parameter is
            // never added.
            myCmd.CommandType = this.MapCommandType();
            myCmd.CommandTimeout = m_timeout;

            this.command = myCmd;

            // Set the params and execute.
            SetParams(myCmd, false);

            // The provider's affected-row count is returned unchanged.
            int ret = myCmd.ExecuteNonQuery();

            return ret;
        }

        public void ClearParameters()
        {
            if (l_paramlist != null)
            {
                // Clears the list in place, so later AddParameter calls reuse it.
                l_paramlist.Clear();
            }
        }

        public int GetParameterCount()
        {
            if (l_paramlist == null)
            {
                return 0;
            }

            return l_paramlist.Count;
        }

        public QueryParameter GetParameter(int index)
        {
            if (l_paramlist == null)
            {
                return null;
            }

            return (QueryParameter)l_paramlist[index];
        }

        public void AddParameter(QueryParameter pm)
        {
            if (l_paramlist == null)
            {
                l_paramlist = new ArgumentList();
            }

            // Order matters, because SetParams numbers parameters in the order they were added.
            l_paramlist.Add(pm);
        }

        protected internal virtual String GetDateTimeFormat()
        {
            return "yyyy-MM-dd HH:mm:ss";
        }

        protected internal virtual String GetUsDateTimeFormat()
        {
            return "MM/dd/yyyy HH:mm:ss";
        }

        protected internal virtual String GetDateFormat()
        {
            return "yyyy-MM-dd";
        }

        protected internal virtual String GetTimeFormat()
        {
            return "HH:mm:ss";
        }

        public void ReleaseCommand()
        {
            // Dispose errors are swallowed, so the field is always reset to null and the method
            // can safely be called more than once.
            try
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
            catch (Exception)
            {
            }

            command = null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds an input param.
        /// </summary>
        /// <param name="cmd">The cmd.</param>
        /// <param name="pm">The pm.</param>
        /// <param name="paramType">Type of the param.</param>
        private void AddInputParam(IDbCommand cmd, QueryParameter pm, int paramType)
        {
            // This method and AddOutputParam both forward to the subclass AddParam unchanged.
            this.AddParam(cmd, pm, paramType);
        }

        /// <summary>
        /// Adds an output param.
        /// </summary>
        /// <param name="cmd">The cmd.</param>
        /// <param name="pm">The pm.</param>
        /// <param name="paramType">Type of the param.</param>
        private void AddOutputParam(IDbCommand cmd, QueryParameter pm, int paramType)
        {
            this.AddParam(cmd, pm, paramType);
        }

        /// <summary>
        /// Sets the params.
        /// </summary>
        /// <param name="cmd">The cmd.</param>
        void SetParams(IDbCommand cmd, bool bSetReturnValue)
        {
            // Running index passed to AddParam, starting at 1 for the first input or output
            // parameter; the return value uses -1 instead.
            int count = 0;

            // Sets the return value.
            if (bSetReturnValue)
            {
                // Added ahead of the list parameters, with index -1.
                QueryParameter retpm = new QueryParameter(
                    6, "RETURN_VALUE", null,
                    m_returnvaluetype, -1);

                AddParam(cmd, retpm, -1);
            }

            // Input and Output params.
            if (l_paramlist != null)
            {
                for (int i = 0; i < l_paramlist.Count; i++)
                {
                    QueryParameter pm = (QueryParameter)l_paramlist[i];

                    // Only ordinals 1 and 2 are bound; any other ordinal is skipped and does not
                    // advance count. Example: ordinals 1, 3, 2 get indexes 1 and 2.
                    if (pm.GetOrdinal() == 1)
                    {
                        AddInputParam(cmd, pm, ++count);
                    }
                    else if (pm.GetOrdinal() == 2)
                    {
                        AddOutputParam(cmd, pm, ++count);
                    }

                }
            }
        }

        #endregion
    }
}
