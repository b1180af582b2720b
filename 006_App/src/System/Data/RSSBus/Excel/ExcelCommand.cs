/*
 * ADO.NET command that keeps its text, parameters and transaction, plus a CommandState holding the
 * timeout, the command type and the native connection handle. Every execution path funnels into
 * _ExecuteReaderInternal. That method checks and opens the connection, parses the text into
 * CommandNode objects, packs state, session and parameters into a QueryRequest, and returns an
 * ExcelDataReader over them. ExecuteNonQuery and ExecuteScalar take their results from that
 * reader. Parsed queries are cached in _queries and dropped whenever CommandText changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.ComponentModel.Design;
using App.Archiving;
using App.Data.Sql;

namespace System.Data.RSSBus.Excel
{
    [DesignerAttribute(typeof(ExcelCommandDesigner))]
    public class ExcelCommand : DbCommand, IDbCommand, ICloneable
    {
        ExcelConnection _connection; // null when not associated with a connection
        /// <summary>
        /// Created in _Construct before the Connection setter runs, because that setter pushes the
        /// native handle into it. The timeout and command type live here rather than in fields.
        /// </summary>
        internal CommandState commandState;

        /// <summary>
        /// The setter discards every value, so the property always reads the fixed about text
        /// whatever a designer assigns.
        /// </summary>
        [ParenthesizePropertyName(true),
        DefaultValue("RSSBus ADO.NET Provider for Excel - www.rssbus.example"),
        Description("Information about the component. Click to visit the product web page."),
        Editor(typeof(AboutExcelConnectionTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string About { get {return "RSSBus ADO.NET Provider for Excel [Build 5144]"; } set { } }

        public ExcelCommand()
            : this((string)null, (ExcelConnection )null)
        {
        }

        public ExcelCommand(string commandText)
            : this(commandText, (ExcelConnection )null)
        {
        }

        /// <summary>
        /// Copy constructor used by ICloneable. The copy shares the source's connection and
        /// transaction objects, while each parameter is added as the result of its own Clone()
        /// call. A null cmd throws NullReferenceException before any field is set.
        /// </summary>
        public ExcelCommand(ExcelCommand cmd)
            : this(cmd.CommandText, cmd.Connection)
        {
            this.CommandTimeout = cmd.CommandTimeout;
            this.CommandType = cmd.CommandType;
            this.DesignTimeVisible = cmd.DesignTimeVisible;
            this.Transaction = cmd.Transaction;
            this.UpdatedRowSource = cmd.UpdatedRowSource;

            foreach (ExcelParameter param in cmd.Parameters)
                this.Parameters.Add(param.Clone());
        }

        ExcelTransaction _transaction = null;
        ExcelParameterCollection _parameters = new ExcelParameterCollection();
        internal UpdateRowSource updateRowSource = UpdateRowSource.None;
        bool _designTimeVisible = true;
        string _commandText = "";
        QueryRequest __context = null;
        /// <summary>
        /// Parse cache: null until __ParseQuery fills it, and reset by the CommandText setter and
        /// by a failed pre-scan.
        /// </summary>
        CommandNode[] _queries = null;

        public ExcelCommand(string commandText, ExcelConnection providerexcelConnection)
        {
            // Must run first, because the Connection setter below calls _SetManagedProvider, which
            // writes into commandState.
            _Construct();
            this.Connection = providerexcelConnection;
            this.CommandText = commandText;
        }

        public override string CommandText
        {
            get { return _commandText; }
            set 
            { 
                // Null is stored as an empty string, so the getter never returns null. Clearing
                // _queries forces the new text to be parsed on the next execute.
                _commandText = ((value == null) ? "" : value);
                _queries = null;
            }
        }

        protected override  DbConnection DbConnection
        {
            get { return this.Connection; }
            // Any DbConnection that is not an ExcelConnection throws InvalidCastException here;
            // null passes through and detaches the command.
            set { this.Connection = (ExcelConnection)value; }
        }

        public  ExcelConnection Connection
        {
            get { return _connection; }
            set 
            {
                _connection = value;
                _SetManagedProvider(); 
            }
        }
        public override Int32  CommandTimeout
        {
            get { return this.commandState.GetTimeout();}
            set { this.commandState.SetTimeout(value); }
        }
        public override CommandType  CommandType
        {
            // The enum is stored as a numeric code; _GetCmdType and _SetCmdType hold the mapping.
            get { return _GetCmdType(this.commandState.GetCommandType()); }
            set { commandState.SetCommandType(_SetCmdType(value)); }
        }
        protected override DbParameterCollection DbParameterCollection
        {
            get { return this.Parameters; }
        }
        public ExcelParameterCollection Parameters
        {
            get { return this._parameters; }
        }
        public ExcelParameterCollection GetParameters() { return Parameters; }

        [DesignOnly(true), DefaultValue(true), EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override bool  DesignTimeVisible
        {
            get { return _designTimeVisible; }
            set { _designTimeVisible = value; }
        }
        protected override DbTransaction DbTransaction
        {
            get { return this.Transaction; }
            set { this.Transaction = (ExcelTransaction)value; }
        }
        public ExcelTransaction Transaction
        {
            get { return _transaction; }
            set { _transaction = value; }
        }
        public override UpdateRowSource UpdatedRowSource
        {
            get { return updateRowSource; }
            set { updateRowSource = value; } 
        }

        public override void Cancel()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new ExcelParameter();
        }

        public ExcelParameter CreateParameter()
        {
            return new ExcelParameter();
        }

        public override int ExecuteNonQuery()
        {
            DbDataReader r = this.ExecuteDbDataReader(System.Data.CommandBehavior.Default);
            int result = r.RecordsAffected;
            r.Close();
            return result;
        }

        public override object ExecuteScalar()
        {
            // Returns column 0 of the first row, or null (not DBNull) when the result has no rows.
            // The reader is disposed either way.
            _checkState();
            using (IDataReader result = ExecuteReader())
            {
                if (result.Read())
                    return result.GetValue(0);

                return null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return _ExecuteReaderInternal(behavior);
        }

        ExcelDataReader _ExecuteReaderInternal(CommandBehavior behavior)
        {
            // Kept outside the try, so connection errors such as [240] and failures from Open
            // reach the caller unwrapped.
            _checkState();
            try
            {
                ExcelDataReader reader = null;
                
                // Only with CommandBehavior.CloseConnection does closing the reader also close the
                // connection. Otherwise the handler is null, and adding it to Closed changes
                // nothing.
                EventHandler closeConnection = ((behavior & CommandBehavior.CloseConnection) != 0)
                    ? new EventHandler(_CloseConnection)
                    : null;

                // Called for its side effect. It parses into _queries, and if parsing throws it
                // clears the cache and swallows the error, so the next __ParseQuery call re-parses
                // and lets that exception reach the catch below.
                bool hasAliases = this.__PreScan();

                this.__ParseQuery();

                __context = new QueryRequest();
                __context.NativeCommand = commandState;
                __context.NativeConnection = this._connection.nativeSession;

                __context.queryParams = (ParamList<ParamDescriptor>)this._ToQueryParams();
                
                __context.requestedCmdType = TypeMapper.ToCommandType(this.CommandType);
                __context.requestedBehaviour = TypeMapper.ToCommandBehaviour(behavior);
                
                reader = new ExcelDataReader(_queries, __context);
                reader.Closed += closeConnection;               
                
                return reader;
            }
            catch (Exception ex)
            {
                // ExcelExceptions pass through with their own code. Anything else becomes code
                // 500; a parse failure, for example, reads "[500] Could not execute specified
                // command: ...".
                throw ErrorFactory.WrapError(500, "Could not execute specified command: " + ex.Message, ex);
            }            
        }

        public new ExcelDataReader ExecuteReader()
        {
            // DbCommand.ExecuteReader dispatches to ExecuteDbDataReader, which returns an
            // ExcelDataReader, so this cast holds.
            return (ExcelDataReader)base.ExecuteReader();
        }

        public new ExcelDataReader ExecuteReader(CommandBehavior behavior)
        {
            return (ExcelDataReader)base.ExecuteReader(behavior);
        }
        public ExcelDataReader ExecuteExcelReaderBehavior(CommandBehavior behavior) { return ExecuteReader(behavior); }

        public override void Prepare()
        {
        }

        public void BuildParameters() { }

        List<ParamDescriptor> _ToQueryParams()
        {
            List<ParamDescriptor> qparams = new List<ParamDescriptor>();
            foreach (ExcelParameter param in Parameters)
            {
                ParamDescriptor qp = new ParamDescriptor();

                qp._Name = param.GetNameWithoutPrefix();
                // DBNull.Value becomes plain null for the query layer.
                qp._Value = param.Value == DBNull.Value ? null : param.Value;

                // Direction codes are Input 0, Output 1 and InputOutput 2. ReturnValue and any
                // other value fall to the default and also get 1.
                switch (param.Direction)
                {
                    case ParameterDirection.Input:
                        qp._Direction = 0; break;
                    case ParameterDirection.InputOutput:
                        qp._Direction = 2; break;
                    case ParameterDirection.Output:
                    default:
                        qp._Direction = 1; break;
                }

                qp._Type = TypeMapper.ToDbType(param.DbType);
                qparams.Add(qp);
            }

            return qparams;
        }

        void _SetManagedProvider()
        {
            ConnectionHandle sqlConn = null;
            if (_connection != null)
                sqlConn = _connection.nativeSession;

            // Called from the Connection setter, so the command state holds the current
            // connection's session, or null when the command is detached.
            commandState.SetConnection(sqlConn);
        }

        // ICloneable
        object ICloneable.Clone()
        {
            return new ExcelCommand(this);
        }

        void _Construct()
        {
            this.commandState = new CommandState();
        }

        /// <summary>
        /// Runs before every execution. A missing connection raises [240], and any state other than
        /// Open triggers an implicit Open that this method never closes again. After that, the
        /// connection's license state is validated.
        /// </summary>
        void _checkState()
        {
            if (Connection == null)
                throw ErrorFactory.CreateError(240);

            if (Connection.State != ConnectionState.Open)
                Connection.Open();

            this.Connection.ValidateLicenseState();
        }

        /* Command type conversions - sigh */
        System.Data.CommandType _GetCmdType(Int32 cmdType)
        {
            // Codes 1, 512 and 4 round-trip with Text, TableDirect and StoredProcedure. Any other
            // code reads back as Text; a state holding 0, for example, reports Text.
            switch (cmdType)
            {
                case 1: return System.Data.CommandType.Text;
                case 512: return System.Data.CommandType.TableDirect;
                case 4: return System.Data.CommandType.StoredProcedure;
                default: return System.Data.CommandType.Text;
            }
        }

        Int32 _SetCmdType(CommandType cmdType)
        {
            // Inverse of _GetCmdType. An undefined enum value such as (CommandType)99 is stored as
            // 1 and so reads back as Text.
            switch (cmdType)
            {
                case System.Data.CommandType.Text: return 1;
                case System.Data.CommandType.TableDirect: return 512;
                case System.Data.CommandType.StoredProcedure: return 4;
                default: return 1;
            }
        }

        void _CloseConnection(Object sender, EventArgs e)
        {
            if (Connection != null)
                Connection.Close();
        }

        void __ParseQuery()
        {
            bool passthrough = !string.IsNullOrEmpty(ConfigStore.SettingsProvider.GetValue("QueryProcessor"));
            // Batch parsing applies only when the connection's IsReady() is false, the type is
            // Text and no QueryProcessor setting is present; its result stays cached until
            // CommandText changes. Otherwise the whole text is parsed as one CommandNode on every
            // call, replacing any cache.
            if ((!this._connection.IsReady()) && (this.CommandType == System.Data.CommandType.Text) && !passthrough)
            {
                if (_queries == null)
                    _queries = CommandNode.ParseBatch(_commandText);
            }
            else
            {
                _queries = new CommandNode[] { CommandNode.Parse(_commandText) };
            }
        }

        bool __PreScan()
        {
            bool result = false;
            try
            {
                this.__ParseQuery();
                // An empty batch makes _queries[0] throw. That is caught like a parse failure,
                // leaving _queries null and the result false.
                result = QueryRequest.RequiresSchemaAwareness(_queries[0]);
            }
            catch (Exception) { _queries = null; }

            return result;
        }
    }
}
