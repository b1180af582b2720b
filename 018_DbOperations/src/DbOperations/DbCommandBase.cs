/*
 * Builds an ADO.NET command from stored SQL text, a numeric command kind, a timeout and an ordered
 * list of query parameters, then runs it as a reader or a non-query on the owner's underlying
 * connection, inside the current transaction when one is set. Subclasses supply the
 * provider-specific parts by implementing AddParam and GetParamValue. Callers set text, kind and
 * parameters first. Each execute call creates a fresh command, binds parameters through
 * EnsureBindByName and stores the command in Command, so ReadOutputParameters and DisposeCommand
 * act on the most recent one.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace DbOperations
{
#pragma warning disable
    public abstract class DbCommandBase
    {
        #region Fields

        //sqlcommand used to persist values
        public IDbCommand Command = null;

        //current transaction
        protected IDbTransaction transaction = null;

        protected internal IDbSession owner;
        protected internal bool isBatch;

        private const string RESULTSET_NAME = "(Result Set)";

        private string _cmdText;

		private bool _hasreturn;
		private int _returnType;
		private int _commandType;
		/// <summary>
		/// Seconds; -1 means unset and becomes 30 at execution time.
		/// </summary>
		private int _tabTimeout;
		/// <summary>
		/// Created on the first AppendParam, so null means no parameters and GetParamCount and
		/// GetParam treat it as empty.
		/// </summary>
		private StringifiableArrayList cmdparams;

        #endregion

        protected abstract void AddParam(IDbCommand command, QueryParameter parameter, int index);

        protected abstract object GetParamValue(IDbCommand command, string paramname);

        protected internal DbCommandBase(IDbSession owner)
        {
            Command = null;
            transaction = null;
            _tabTimeout = -1;
            _returnType = 2;
            this.isBatch = false;
            this.owner = owner;
			// On by default, so stored-procedure reads get a RETURN_VALUE parameter unless
			// SetUseReturnValue(false) is called first.
			_hasreturn = true;
        }

        public void SetUseReturnValue(bool bValue)
        {
            _hasreturn = bValue;
        }

        public string GetSqlText()
        {
            return _cmdText;
        }

        public void SetSqlText(string cmd)
        {
            _cmdText = cmd;
        }

        public int GetCommandType()
        {
            return _commandType;
        }

        public void SetCommandType(int type)
        {
            _commandType = type;
        }

        public void SetCommandTimeout(int t)
        {
            _tabTimeout = t;
        }

        public IDbSession GetOwner()
        {
            return owner;
        }

        protected virtual string GetSQL()
        {
            return _cmdText;
        }

        public void SetTransaction(IDbTransaction pTransaction)
        {
            transaction = pTransaction;
        }

        public void SetIsBatch(bool batch)
        {
            this.isBatch = batch;
        }

        #region General methods

        /// <summary>
        /// Kind 101 stands for a stored procedure and 5 for plain text; any other kind is a CommandType value.
        /// </summary>
        private CommandType MapCommandType()
        {
            if (_commandType == 101)
                return CommandType.StoredProcedure;
            if (_commandType == 5)
                return CommandType.Text;
            // Any other kind is cast as is; for example 512 gives CommandType.TableDirect.
            return (CommandType)_commandType;
        }

        /// <summary>
        /// For a stored procedure, each output parameter (ordinal 2) with size 13 is expected to
        /// hold a data reader. Each one becomes a child of a CompositeCursor, named after the
        /// parameter. If at least one exists, the main reader is closed and the composite is
        /// returned. Otherwise the main reader itself is wrapped and returned.
        /// </summary>
        public RecordCursor ExecuteReader2()
        {
            IDbConnection conn = (IDbConnection)owner.GetUnderlyingConnection();

            //get our command
            IDbCommand command = conn.CreateCommand();

            //make sure we include transaction if we're running one
            if (transaction != null)
                command.Transaction = transaction;

            //and the command text
            command.CommandText = GetSQL();

            //set the type of command
            command.CommandType = MapCommandType();

            //timeout
            command.CommandTimeout = ((_tabTimeout == -1) ? 30 : _tabTimeout);

            //save it for later access
            Command = command;

            //and any parameters on the command
            if (command.CommandType == CommandType.StoredProcedure)
                EnsureBindByName(command, _hasreturn);
            else
                EnsureBindByName(command, false);

            //execute and get reader
            IDataReader reader = command.ExecuteReader();

            CompositeCursor memresult = new CompositeCursor();

            if (command.CommandType == CommandType.StoredProcedure)
            {
                for (int i = 0; i < GetParamCount(); ++i)
                {
                    QueryParameter pValue = this.GetParam(i);

                    if (pValue != null && pValue.GetOrdinal() == 2 && pValue.GetSize() == 13)
                    {
                        // Looked up by name on the bound command; if the provider parameter is
                        // missing or its value is not an IDataReader, the child cursor is built
                        // with a null reader.
                        DbParameter parameter = command.Parameters[pValue.GetName()] as DbParameter;
                        IDataReader resultReader = parameter == null ? null : parameter.Value as IDataReader;
                        DataReaderCursor dres = new DataReaderCursor(resultReader);
                        dres.SetText(pValue.GetName());
                        memresult.AddChild(dres);
                    }
                }
            }

            RecordCursor resultsReader;
            if (!memresult.IsEmpty())
            {
                reader.Close();
                resultsReader = memresult;
            }
            else
                resultsReader = new DataReaderCursor(reader);

            return resultsReader;
        }

        /// <summary>
        /// Requires the command that actually ran, such as the saved Command. RETURN_VALUE is
        /// reported as "retvalue" whenever _hasreturn is set. Each output parameter is then
        /// reported under its own name. Size-13 parameters get the "(Result Set)" placeholder
        /// rather than a value, because ExecuteReader2 already exposes their rows as child cursors.
        /// </summary>
        public void ReadOutputParameters(IDbCommand command, RecordCursor resultReader)
        {
            //save any returned paramaters
            if (_hasreturn)
            {
                resultReader.AddParameter("retvalue", GetParamValue(command, "RETURN_VALUE"));
            }

            //and others (if any)
            for (int i = 0; i < GetParamCount(); ++i)
            {
                QueryParameter pValue = this.GetParam(i);
                if (pValue != null && pValue.GetOrdinal() == 2)
                {
                    object val = null;
                    if (pValue.GetSize() == 13)
                    {
                        val = RESULTSET_NAME;
                    }
                    else
                    {
                        val = GetParamValue(command, pValue.GetName());
                    }
                    resultReader.AddParameter(pValue.GetName(), val);
                }
            }
        }

        /// <summary>
        /// The command type uses the same 101/5 mapping as ExecuteReader2, but unlike ExecuteReader2
        /// no return-value parameter is ever added.
        /// </summary>
        public int ExecuteNonQuery2()
        {
            //get our command
            IDbConnection conn = (IDbConnection)owner.GetUnderlyingConnection();
            IDbCommand command = conn.CreateCommand();

            //make sure we include transaction if we're running one
            if (transaction != null)
                command.Transaction = transaction;
            
            //and the command text
            command.CommandText = GetSQL();
            command.CommandType = MapCommandType();
            command.CommandTimeout = ((_tabTimeout == -1) ? 30 : _tabTimeout);
            
            //and any parameters on the command
            Command = command;
            EnsureBindByName(command, false);

            // Returns the provider's affected-row count.
            return command.ExecuteNonQuery();
        }

        #endregion

        #region Param's methods

        public int GetParamCount()
        {
            int result;
            if (cmdparams == null)
                result = 0;
            else
                result = cmdparams.Size();

            return result;
        }

        /// <summary>
        /// Returns null for any n while no parameter has been appended; otherwise n follows the
        /// order of AppendParam calls.
        /// </summary>
        public QueryParameter GetParam(int n)
        {
            QueryParameter result;
            if (cmdparams == null)
                result = null;
            else
                result = (QueryParameter)cmdparams.GetItemAt(n);

            return result;
        }

        /// <summary>
        /// Insertion order sets each parameter's positional index in EnsureBindByName; duplicate
        /// names are not checked here.
        /// </summary>
        public void AppendParam(QueryParameter param)
        {
            if (cmdparams == null)
                cmdparams = new StringifiableArrayList();

            cmdparams.Add(param);
        }
        #endregion

        #region DateTime format related methods

        protected internal virtual string GetDateTimeFormat()
        {
            return "yyyy-MM-dd HH:mm:ss.SSS";
        }

        protected internal virtual string GetTimestampFormat()
        {
            return "MM/dd/yyyy HH:mm:ss";
        }

        protected internal virtual string GetDateFormat()
        {
            return "yyyy-MM-dd";
        }

        protected internal virtual string GetTimeFormat()
        {
            return "HH:mm:ss";
        }

        #endregion

        #region SQL-specific methods

        //add an input parameter to the command
        private void AddInputParam(IDbCommand command, QueryParameter parameter, int index)
        {
            AddParam(command, parameter, index);
        }

        //add an output parameter to the command
        private void AddOutputParam(IDbCommand command, QueryParameter parameter, int index)
        {
            AddParam(command, parameter, index);
        }

        //bind parameters by name where supported and add them to the command
        private void EnsureBindByName(IDbCommand command, bool retvalue)
        {
            // Name binding is switched on through reflection only when the command type has a
            // public instance BindByName property; other providers are left as they are.
            PropertyInfo bindByName = command.GetType().GetProperty("BindByName", BindingFlags.Instance | BindingFlags.Public);
            if (bindByName != null)
                bindByName.SetValue(command, true, new object[0]);
            int numParams = 0;

            // Added before all others with index -1, so it never takes one of the positional
            // indexes.
            if (retvalue)
            {
                // add retvalue to front
                this.AddParam(command, new QueryParameter(6, "RETURN_VALUE", null, _returnType, -1), -1);
            }

            // Input (ordinal 1) and output (ordinal 2) parameters get indexes counted from 1 in
            // list order. Any other ordinal is skipped and uses no index: ordinals 1, 3, 2 get
            // indexes 1 and 2.
            if (cmdparams != null)
            {
                for (int i = 0; i < cmdparams.Size(); i++)
                {
                    QueryParameter param = (QueryParameter)cmdparams.GetItemAt(i);
                    if (param.GetOrdinal() == 1)
                    {
                        this.AddInputParam(command, param, ++numParams);
                    }
                    else if (param.GetOrdinal() == 2)
                    {
                        AddOutputParam(command, param, ++numParams);
                    }
                }
            }
        }

        //clean up
        public void DisposeCommand()
        {
            // Exceptions from Dispose are swallowed and Command is cleared either way, so a second
            // call, or a call before any execute, just leaves Command null.
            try
            {
                if (Command != null)
                    Command.Dispose();
            } catch(Exception) {;}
            Command = null;
        }
        #endregion
    }
#pragma warning restore
}
