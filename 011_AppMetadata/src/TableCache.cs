using System;

using System.Text;

using System.Data.Common;

using MelmeTro;

using System.Data;

namespace App.Metadata
{
    /// <summary>
    /// A cache mechanism for data. This object will create 
    /// a local database where it will cache data.
    /// </summary>
    class TableCache
    {
        static object objSync = new object();

        public CacheConnectionBase LogSink;

        private string currentTable = null;

        private bool cachingInProgress = false;

        private int openCount = 0;

        private bool holdConnection = false; // Whether the caching driver will skip releasing the connection when many open and closes are called.

        private string connectionName;

        private DbDialect dialect;

        private int deleteOnErrorThreshold = 5000;

        public bool AutoClose = true;
        private ItemMap<string, ItemList<string>> uniqueColumns = new ItemMap<string, ItemList<string>>();

        private bool importMode;

        private ICacheConnection messenger; // The messaging object.

        private CommandCache commands; //used in inserting and updating.

        internal SchemaBuilder activeTable;

        private QueryFlags settings = new QueryFlags();  //settings for caching driver.

        internal bool isReadOnly = false;

        /// <summary>
        /// Constructor for our caching mechanism.
        /// </summary>
        /// <param name="driver"></param>
        /// <param name="connectionString"></param>
        public TableCache(string driver, string connectionString) : this(driver, connectionString, ProviderKind.NONE)
        {
        }

        /// <summary>
        /// Constructor for our caching mechanism.
        /// </summary>
        /// <param name="driver"></param>
        /// <param name="connectionString"></param>
        /// <param name="compatibility"></param>
        public TableCache(string driver, string connectionString, ProviderKind compatibility)
        {
            // Both settings are required; null and empty strings are rejected before the dialect
            // is built.
            if (driver == null || driver.Length <= 0)
            {
                throw new System.Exception("CacheDriver was not specified, please configure a CacheDriver.");
            }
            if (connectionString == null || connectionString.Length <= 0)
            {
                throw new System.Exception("CacheConnection was not specified, pleaase configure a CacheConnection.");
            }

            dialect = new DbDialect(driver, connectionString, compatibility);
            
            commands = new CommandCache(this);
        }

      
        /// <summary>
        /// Method which will create the cache.
        /// </summary>
        /// <param name="TableName">The name of the table that the data will be cached to.</param>
        /// <param name="nts">The table schema</param>
        public void BeginChangeSet(string TableName, SchemaBuilder nts, bool bStrict, bool bImport, ICacheConnection dm)
        {
            // Only one change set per instance at a time. A second Begin before EndChangeSet is
            // rejected and leaves the current state as it was.
            if (cachingInProgress)
            {
                throw new System.Exception("Caching in progress, cannot cache until it has been completed.");
            }
            currentTable = TableName;
            messenger = dm; //setup our messaging object.
            // Open the connection
            OpenConnection();

            validateTableSchema(TableName, nts, bStrict);
            if (!isReadOnly)
            {
                // Skipped for read-only caches, which never commit or roll back in EndChangeSet
                // either.
                dialect.ClosePersistConnection(false);
            }
            // Now reset some variables.
            cachingInProgress = true;

            // A fresh command cache is built per change set, so insert, update and delete commands
            // prepared for a previous table are not reused against this one.
            commands = new CommandCache(this);

            activeTable = nts;

            importMode = bImport;
        }
      

        /// <summary>
        /// Method to reset our compatibility options, based on the db's settings.
        /// </summary>
        /// <param name="jn"></param>
        internal void ApplySettings(QueryFlags jn)
        {
            settings = jn;

            //set our driver's options
            if (settings.HasFlag(1))
            {
                dialect.GetProvider().GetDialect().SetPreparable(settings.IsDirty());
            }

            if (settings.HasFlag(2))
            {
                dialect.GetProvider().GetDialect().SetSimulateCaseSensitiveLike(settings.IsInserted());
            }

            dialect.GetProvider().SetPreserveCase(settings.IsValid());

        }//ApplySettings


        /// <summary>
        /// Method to retrieve the current compatibility options.
        /// </summary>
        /// <returns></returns>
        internal QueryFlags GetSettings()
        {
            return settings;
        }//GetSettings



        /// <summary>
        /// Method to retrieve the name of the current chache table.
        /// </summary>
        /// <returns></returns>
        public string GetChangeSetName()
        {
            return currentTable;
        }

        /// <summary>
        /// Method which will stop caching.
        /// </summary>
        /// <param name="bKeepCachedData"></param>
        /// <returns></returns>
        public void EndChangeSet(bool bKeepCachedData)
        {
            try
            {
                // Clear the variables.
                currentTable = null;
                if (cachingInProgress && !isReadOnly)
                {
                    if (bKeepCachedData || importMode)
                    {
                        dialect.FinalizeCommit();
                    }
                    else
                    {
                        dialect.Rollback();
                    }
                }
            }
            finally
            {
                if (commands != null)
                {
                    try
                    {
                        // Errors from releasing commands are swallowed so that the state reset and
                        // the connection release below still run.
                        commands.ReleaseCommands();
                    }
                    catch (System.Exception)
                    {
                    }
                }


                // Reset our state
                cachingInProgress = false;
                activeTable = null;
                messenger = null;

                // Balances the OpenConnection in BeginChangeSet.
                ReleaseConnection();
            }//finally.
            
        }
        /// <summary>
        /// Open the data connection.
        /// </summary>
        public void OpenConnection()
        {
            if (dialect.IsClosed())
            {
                dialect.Open();
                // The label is the provider name plus its open count, for example "Name[3]". It is
                // only used in log messages, to tell one physical connection from another.
                connectionName = dialect.GetProvider().GetProviderName() + "[" + dialect.GetNumOpens() + "]";
                log(Utility.FormatString("Opening connection: {0}.", new string[] { connectionName }), 2);
                openCount = 0;
            }

            // Increment the number of open counters.
            openCount++;
        }

        /// <summary>
        /// Close the data connection.
        /// </summary>
        public void ReleaseConnection()
        {
            if (!dialect.IsClosed())
            {
                if (holdConnection)
                {
                    return;
                }
                log(Utility.FormatString("Releasing connection: {0}.", new string[] { connectionName }), 2);

                // We must close multiple times, because the SQLDataset may have opened the connection again.
                if (--openCount <= 0)
                    dialect.Release();
            }
        }

        /// <summary>
        /// This method will close the connection and underlying resources.
        /// </summary>
        public void CloseConnection()
        {
            if (dialect != null && !dialect.IsClosed())
            {

                log(Utility.FormatString("Closing connection: {0}.", new string[] { connectionName }), 2);
                
                openCount = 0;

                dialect.Release();
            }
        }


        /// <summary>
        /// Method to retrieve the datasource 
        /// </summary>
        /// <returns></returns>
        internal DbDialect GetDriver()
        {
            return dialect;
        }

        /// <summary>
        /// Method to execute a query, getting the results as a System.Data.IDataReader.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public System.Data.IDataReader ExecuteReader(string SQL, CommandBehavior cb, ItemList<NamedValue> args)
        {
            return ExecuteQuery(SQL, cb, BuildParams(args));
        }

        /// <summary>
        /// Method to execute a query, getting the results as a System.Data.IDataReader.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        private System.Data.IDataReader ExecuteQuery(string SQL, CommandBehavior cb, ItemList<ParameterSpec> args)
        {
            PrepareQuery(SQL, cb, args);
            return dialect.ExecuteQuery();
        }

        /// <summary>
        /// Method to execute a query, getting the results as a System.Data.IDataReader.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public System.Data.IDataReader ExecuteReaderWithArgs(string SQL, CommandBehavior cb, ItemList<NamedValue> args)
        {
            ItemList<ParameterSpec> convargs = BuildParams(args);
            log(BuildSQLMessage(SQL, convargs), 2);
            if (dialect.IsClosed())
            {
                throw new Exception("You must first connect.");
            }

            dialect.setQuery(SQL);
            dialect.InitTransaction(cb);

            if (convargs != null)
            {
                foreach (ParameterSpec pa in convargs)
                {
                    dialect.addParameter(pa);
                }
            }

            dialect.InitializeQueryForFetch();
            return dialect.ExecuteQuery();
        }

        /// <summary>
        /// Method to execute a non-query with the given arguments.
        /// </summary>
        /// <param name="SQL"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual int ExecuteNonQuery(string SQL, ItemList<NamedValue> args)
        {
            return ExecuteNonQuery(SQL, BuildParams(args));
        }

        /// <summary>
        /// Method to build array of Parameter from an arraylist 
        /// </summary>
        /// <param name="lvs"></param>
        /// <returns></returns>
        private ItemList<ParameterSpec> BuildParams(ItemList<NamedValue> lvs)
        {
            ItemList<ParameterSpec> al = new ItemList<ParameterSpec>();

            if (lvs == null)
            {
                return al;
            }

            foreach (NamedValue lv in lvs)
            {
                ParameterSpec pa = new ParameterSpec(MapDbType(lv.Text), lv.Value);
                pa.SetName(lv.Name);
                al.Add(pa);
            }
            return al;
        }


        /// <summary>
        /// Method to convert String type to DbType.
        /// </summary>
        /// <param name="sDBType"></param>
        /// <returns></returns>
        protected internal System.Data.DbType MapDbType(string sDBType)
        {
            return DataTypeHelper.ToDbType(DataTypeHelper.ResolveType(sDBType));
        }//method

        /// <summary>
        /// Method which executes a non-query, meaning an insert, update or delete.
        /// </summary>
        /// <param name="SQL"></param>
        private int ExecuteNonQuery(string SQL, ItemList<ParameterSpec> args)
        {
            log(BuildSQLMessage(SQL, args), 2);
            if (dialect.IsClosed())
            {
                throw new Exception("You must first connect.");
            }

            dialect.setQuery(SQL, false);
            if (args != null)
            {
                foreach (ParameterSpec pa in args)
                {
                    dialect.addParameter(pa);
                }
            }

            dialect.InitializeQueryForFetchNonResults();

            return dialect.GetRowsAffected();
        }

        /// <summary>
        /// Method which will excute a query which will be capable of taking parameters.  For example:
        /// cmd.Parameters.Add(new OleDbParameter("@CategoryName", OleDbType.VarWChar, 15));
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="SQL"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private int ExecuteNonQuery(System.Data.Common.DbCommand cmd, string SQL, ItemList<ParameterSpec> args)
        {
            log(BuildSQLMessage(SQL, args), 2);
            if (dialect.IsClosed())
            {
                throw new Exception("You must first connect.");
            }

            dialect.AddCommand(cmd);
            if (args != null)
            {
                foreach (ParameterSpec pa in args)
                {
                    dialect.addParameter(pa);
                }
            }

            dialect.InitializeQueryForFetchNonResults();

            return dialect.GetRowsAffected();
        }


        /// <summary>
        /// Method which will prepare a query which will be capable of taking parameters.  For example:
        /// cmd.Parameters.Add(new OleDbParameter("@CategoryName", OleDbType.VarWChar, 15));
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="SQL"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private void PrepareQuery(System.Data.Common.DbCommand cmd, string SQL, CommandBehavior cb, ItemList<ParameterSpec> args, int nMessageLevel)
        {
            log(BuildSQLMessage(SQL, args), nMessageLevel);
            if (dialect.IsClosed())
            {
                throw new Exception("You must first connect.");
            }

            dialect.AddCommand(cmd);
            dialect.InitTransaction(cb);

            foreach (ParameterSpec pa in args)
            {
                dialect.addParameter(pa);
            }

            dialect.InitializeQueryForFetch();
         
         }

        /// <summary>
        /// Prepare the query
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="SQL"></param>
        /// <param name="cb"></param>
        /// <param name="args"></param>
        private void PrepareQuery(System.Data.Common.DbCommand cmd, string SQL, CommandBehavior cb, ItemList<ParameterSpec> args)
        {
            PrepareQuery(cmd, SQL, cb, args, 2);
        }
        
        /// <summary>
        /// Method to retrieve the number of records changed or inserted in the DB.  In theory, this will be 1 if an insert is run,
        /// and 1 if an update is run.
        /// </summary>
        /// <returns></returns>
        public int GetRowsAffected()
        {
            return dialect.GetRowsAffected();
        }

        /// <summary>
        /// Method which will execute a query, getting back the results in an internal data structure.
        /// </summary>
        /// <param name="SQL"></param>
        /// <param name="args"></param>
        private void PrepareQuery(string SQL, CommandBehavior cb, ItemList<ParameterSpec> args)
        {
            log(BuildSQLMessage(SQL, args), 2);
            if (dialect.IsClosed())
            {
                throw new Exception("You must first connect.");
            }

            dialect.setQuery(SQL, false);

            dialect.InitTransaction(cb);

            //set up our parameters, if any
            foreach (ParameterSpec pa in args)
            {
                dialect.addParameter(pa);
            }

            //grab our data.
            dialect.InitializeQueryForFetch();
        }

        /// <summary>
        /// Method to build message that shows the query being executed.
        /// </summary>
        /// <param name="SQL"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private string BuildSQLMessage(string SQL, ItemList<ParameterSpec> args)
        {
            StringBuilder s = new StringBuilder();

            s.Append("Executing the following query: [").Append(SQL).Append("] ");

            if (args != null && args.GetCount() > 0)
            {
                s.Append("Args: [");
                bool bFirst = true;
                // The index is 1-based so that unnamed parameters are labelled p1, p2, and so on.
                // Example: two values 5 and null with no names log as Args: [p1='5',p2='NULL'].
                for (int i = 1; i <= args.GetCount(); ++i)
                {
                    if (!bFirst)
                    {
                        s.Append(",");
                    }

                    ParameterSpec plv = args.GetItem(i - 1);
                    string sName = (plv.GetName() == null) ? "p" + i : plv.GetName();
                    string sValue = (plv.GetValue() == null) ? "NULL" : plv.GetValue().ToString();
                    s.Append(sName).Append("=").Append("'").Append(sValue).Append("'");
                    bFirst = false;
                }

                s.Append("]");
            }

            string sResult = s.ToString();
            return sResult;
        }

        //Validate the table schema
        private void validateTableSchema(string tableName, SchemaBuilder nts, bool bStrict)
        {
            if (nts.GetQuery().GetExpression() == null)
            {
                //Does the table exist ?
                if (!TableExists(tableName))
                {
                    //Create the table
                    createTable(tableName, nts);
                }
                else
                {
                    //Alter the table
                    alterTable(tableName, nts, bStrict);
                }
            }
        }

        /// <summary>
        /// method which returns true if the table exists in the cache and false if it
        ///     doesn't.
        /// </summary>
        /// <returns></returns>
        public bool TableExists(string tableName)
        {
            System.Data.IDataReader dr = null;
            bool bTableExists = false;
            try
            {
                OpenConnection();

                //optimize for the provider if it can use limit statements
                DatabaseProvider lsd = GetDriver().GetProvider();

                //modify the query
                string sQuery = lsd.FormatExpression(CacheDefinition.Parse("SELECT * FROM [" + tableName.Replace("]", "]]") + "] WHERE 0=1"));

                //execute the query.
                dr = ExecuteReader(sQuery, System.Data.CommandBehavior.Default, null);
                // Reaching this line only means the probe query ran without error; no rows are
                // read.
                bTableExists = true;
            }
            catch (Exception)
            {
                bTableExists = false;
            }
            finally
            {
                try
                {
                    // The connection reference is released before the reader is closed. Each step
                    // is wrapped in its own try so that a failure in one does not stop the other.
                    ReleaseConnection();
                }
                catch (System.Exception)
                {
                }
            
            
                if (dr != null)
                {
                    try
                    {
                        dr.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }//finally
            return bTableExists;
        }

        /// <summary>
        /// Builds CREATE TABLE from the schema columns, in schema order. Example: columns Id
        /// (flagged as key) and Name give CREATE TABLE t (Id type, Name type, PRIMARY KEY (Id)),
        /// with identifiers quoted by the dialect.
        /// </summary>
        private void createTable(string sTableName, SchemaBuilder nts)
        {
            OpenConnection();

            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            System.Text.StringBuilder sbPrimaryKeyFields = new System.Text.StringBuilder();

            sbSQL.Append("CREATE TABLE ").Append(dialect.QuoteIdentifier(sTableName)).Append(" (");

            bool bFirst = true;

            try
            {
                foreach (ColumnInfo nt in nts.Columns)
                {
                    if (!bFirst)
                    {
                        sbSQL.Append(", ");
                    }
                    string fieldName = nt.GetColumnName();
                    string datatype = dialect.GetSqlType(nt);

                    sbSQL.Append(dialect.QuoteIdentifier(fieldName)).Append(" ").Append(datatype);

                    //remember the primary key
                    if (nt.HasFlag())
                    {
                        if (sbPrimaryKeyFields.Length > 0)
                        {
                            sbPrimaryKeyFields.Append(", ");
                        }

                        sbPrimaryKeyFields.Append(dialect.QuoteIdentifier(fieldName));
                    }
                    bFirst = false;
                }

                //primary key fields ?
                if (sbPrimaryKeyFields.Length > 0 && settings.IsEnabled())
                {
                    // This appends two closing parentheses: one ends the key list and one ends the
                    // column list. The else branch needs only the column list's.
                    sbSQL.Append(", PRIMARY KEY (").Append(sbPrimaryKeyFields).Append("))");
                }
                else
                {
                    sbSQL.Append(")");
                }

                //create the table
                message(3, "Create table: [" + sbSQL.ToString() + "].");
                ExecuteNonQuery(sbSQL.ToString(), new ItemList<ParameterSpec>());
            }
            finally
            {
                ReleaseConnection();
            }
        }

        //Alter the table
        private void alterTable(string sTableName, SchemaBuilder nts, bool bStrict)
        {

            ItemList<ColumnInfo> alNtsDB = new ItemList<ColumnInfo>();
            ItemList<string> alColumnNamesDB = new ItemList<string>();
            //get a list of columns currently in the table.
            CompareColumns(sTableName, nts, alNtsDB, alColumnNamesDB);

            // A purely informational check. It compares names between the added and the removed
            // columns, and a case-insensitive match only posts a level-4 message. Nothing is
            // renamed here.
            foreach (ColumnInfo nt in alNtsDB)
            {
                foreach (string sColumnNameDB in alColumnNamesDB)
                {
                    //if the column names are the same, but not the datatypes
                    if (nt.GetName().ToLower().Equals(sColumnNameDB.ToLower()))
                    {
                        message(4, "Possible renaming of columns was detected. Columns have been added "
                            + "and removed from the table. Column: [" + nt.GetName() + "].");
                        break;
                    }
                }
            }

            try
            {
                //adding new columns
                if (alNtsDB.GetCount() > 0)
                {

                    if (!bStrict || !dialect.SupportsAddColumn())
                    {
                        // This exception is caught below and wrapped again, so callers see the
                        // "Unable to alter the table schema" text around this message.
                        throw new Exception("Unable to cache data. The table schema has been modified.");
                    }

                    foreach (ColumnInfo ntDB in alNtsDB)
                    {
                        //get the sql dependent datatype
                        string sDataType = dialect.GetSqlType(ntDB);
                        addColumn(sTableName, ntDB.GetColumnName(), sDataType);
                    }
                }

                //dropping columns
                if (alColumnNamesDB.GetCount() > 0 && dialect.SupportsDropColumn())
                {
                    foreach (string sColumnNameDB in alColumnNamesDB)
                    {
                        dropColumn(sTableName, sColumnNameDB);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure is rethrown as a plain Exception carrying only the message text,
                // so the original exception type is not passed on.
                throw new Exception("Unable to alter the table schema. Error: " + Utility.GetExceptionMessage(e));
            }
        }//END METHOD

        // Compare the table columns with the schema.
        internal int CompareColumns(string tableName, SchemaBuilder nts, ItemList<ColumnInfo> headersToAdd, ItemList<string> headersToDrop)
        {
            OpenConnection();

            try
            {
                string sQuery = "SELECT * FROM " + dialect.QuoteIdentifier(tableName) + " WHERE 0=1";
                // SchemaOnly with WHERE 0=1 reads the column names without fetching data.
                System.Data.IDataReader dr = ExecuteReader(sQuery, System.Data.CommandBehavior.SchemaOnly, null);

                // Get the columns for our current table
                ItemList<string> alColumnHeaders = new ItemList<string>();
                int iFieldCount = dr.FieldCount;
                for (int i = 0; i < iFieldCount; i++)
                {
                    alColumnHeaders.Add(dr.GetName(i));
                }
                dr.Close();


                //See if the column has changed
                foreach (ColumnInfo nt in nts.Columns)
                {

                    string fieldName = nt.GetColumnName();
                    bool bFound = false;
                    for (int i = 0; i < alColumnHeaders.GetCount(); i++)
                    {
                        if (NameMatcher.Matches(alColumnHeaders.GetItem(i), fieldName))
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        headersToAdd.Add(nt);
                    }

                }

                //drop fields that do not exist, portions of this algorithm could be slow
                foreach (string s in alColumnHeaders)
                {
                    bool bFound = false;
                    foreach (ColumnInfo nt in nts.Columns)
                    {
                        if (NameMatcher.Matches(s, nt.GetColumnName()))
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        headersToDrop.Add(s);
                    }
                }


            }
            finally
            {
                ReleaseConnection();
            }

            //return 1 if we need to do some adds
            if (headersToAdd.GetCount() > 0)
            {
                return 1;
            }

            //return -1 if we need to drop
            if (headersToDrop.GetCount() > 0)
            {
                return -1;
            }

            //return 0 if everything is okay
            return 0;
        }//method

        /// <summary>
        /// Method which given a table, and the column name of the column, would delete a column
        ///     from the database.  It will simply log a message, and not drop the column.
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="sColumnName"></param>
        private void dropColumn(string sTableName, string sColumnName)
        {
            addColumn(sTableName, sColumnName, null, true);
        }

        /// <summary>
        /// Method which will add a column to a table.
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="sColumnName"></param>
        /// <param name="sValue"></param>
        private void addColumn(string sTableName, string sColumnName, string sValue)
        {
            addColumn(sTableName, sColumnName, sValue, false);
        }

        /// <summary>
        /// Method which will either add or drop a column to the table.
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="sColumnName"></param>
        /// <param name="sValue"></param>
        /// <param name="bDrop"></param>
        private void addColumn(string sTableName, string sColumnName, string sValue, bool bDrop)
        {
            if (bDrop)
            {
                message(4, "Column '" + sColumnName + "' is missing. This column will not be dropped from the database.");
            }
            else
            {
                //alter the table
                string s = "ALTER TABLE " + dialect.QuoteIdentifier(sTableName) + " ADD " + dialect.QuoteIdentifier(sColumnName) + " " + sValue;
                message(3, "Alter table: [" + s + "].");
                // The lock is static, so ALTER statements are serialized across every TableCache
                // instance in the process, not only within this one.
                lock (objSync)
                {
                    OpenConnection();
                    try
                    {
                        ExecuteNonQuery(s, (ItemList<ParameterSpec>)null);
                    }
                    finally
                    {
                        ReleaseConnection();
                    }
                }
            }
        }//method

        /// <summary>
        /// Method to send a message if the connection has our messaging object defined.
        /// </summary>
        /// <param name="nMessageLevel"></param>
        /// <param name="sMessage"></param>
        private void message(int nMessageLevel, string sMessage)
        {
            if (messenger != null)
            {
                messenger.Notify(nMessageLevel, sMessage);
            }
        }

        /// <summary>
        /// Method to drop all data from our cache table.
        /// </summary>
        public void ClearTable()
        {
            //make sure we have an active change set
            doDBModifyOpCheck();

            
                string sQuery = String.Format("DELETE FROM {0}", dialect.QuoteIdentifier(currentTable));

                ExecuteNonQuery(sQuery, new ItemList<ParameterSpec>());
                     
        }//method

        /// <summary>
        /// Method to drop a particular table, if it exists.
        /// </summary>
        /// <param name="tableName"></param>
        public void DropTable(string tableName)
        {
            // Shares the static lock with addColumn, so DDL from different instances does not
            // interleave. TableExists nests its own open and release inside the open made here.
            lock (objSync)
            {
                OpenConnection();
                try
                {
                    if (TableExists(tableName))
                    {
                        // drop the table if it exists
                        ExecuteNonQuery("DROP TABLE " + dialect.QuoteIdentifier(tableName), (ItemList<ParameterSpec>)null);
                    }
                }
                finally
                {
                    ReleaseConnection();
                }
            }
        }

        /// <summary>
        /// Method to ensure that if someone is modifying the database, that a change set
        ///     is active.
        /// </summary>
        private void doDBModifyOpCheck()
        {
            if (Utility.IsNullOrEmpty(currentTable))
            {
                throw new Exception("Can only modify cache while in a change set is active");
            }
        }
       
        /// <summary>
        /// Method to insert a new row of data.
        /// </summary>
        /// <param name="j">The row being inserted.</param>
        /// <returns></returns>
        public void Insert(ProviderBase j)
        {
            doDBModifyOpCheck();
            System.Data.Common.DbCommand dbCommand = commands.GetInsertCommand(j);
            ItemList<ParameterSpec> plvs = commands.GetParameterSpecs();
            ExecuteNonQuery(dbCommand, commands.GetInsertSql(), plvs);
        }

        /// <summary>
        /// Method to delete a row of data.
        /// </summary>
        /// <param name="j">The row being deleted.</param>
        /// <returns></returns>
        public void Delete(ProviderBase j)
        {
            doDBModifyOpCheck();
            System.Data.Common.DbCommand dbCommand = commands.GetDeleteCommand(j);

            ItemList<ParameterSpec> plvs = commands.GetParameterSpecs();
            ExecuteNonQuery(dbCommand, commands.GetDeleteSql(), plvs);
        }

        /// <summary>
        /// Method to check if a record exists.
        /// </summary>
        /// <param name="j"></param>
        /// <returns></returns>
        private bool RecordExists(ProviderBase j)
        {
            bool bExists = false;
            System.Data.Common.DbCommand dbCommand = commands.GetSelectCommand(j);

            //no unique fields were found, so we have to assume that the construct does not exist.
            if (dbCommand == null)
            {
                return false;
            }

            ItemList<ParameterSpec> plvs = commands.GetParameterSpecs();


            // PrepareQuery uses the parameter list as it is, so GetParameterSpecs must not return
            // null for a select command.
            PrepareQuery(dbCommand, commands.GetSelectSql(), System.Data.CommandBehavior.Default, plvs, 5);
            bExists = dialect.Next();

            return bExists;
        }

        /// <summary>
        /// Method which will update an existing record.
        /// </summary>
        /// <param name="j">The row being updated.</param>
        /// <returns></returns>
        private int Update(ProviderBase j)
        {
            doDBModifyOpCheck();
            System.Data.Common.DbCommand dbCommand = commands.GetUpdateCommand(j);

            ItemList<ParameterSpec> plvs = commands.GetParameterSpecs();

            // When WasUpdated is true, the statement is run as a query and its first row stands
            // for success, giving 1 or 0. Otherwise the driver's affected-row count is returned as
            // it is.
            if (commands.WasUpdated())
            {
                PrepareQuery(dbCommand, commands.GetUpdateSql(), System.Data.CommandBehavior.Default, plvs);

                bool rowInserted = dialect.Next();
                dialect.FinishQuery();

                return rowInserted ? 1 : 0;
            }
            else  
            {
                return ExecuteNonQuery(dbCommand, commands.GetUpdateSql(), plvs);
            }
        }

        /// <summary>
        /// Method to format the data into an acceptable SQL representation.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public string RenderExpression(CacheDefinition o)
        {
            return dialect.FormatExpression(o);
        }

        /// <summary>
        /// Method to run a schema change built by the driver from the two given names.
        /// </summary>
        /// <param name="currentTableName"></param>
        /// <param name="newTableName"></param>
        public void RunSchemaChange(string currentTableName, string newTableName)
        {
            OpenConnection();

            try
            {
                string sql = dialect.GetSchemaChangeSql(currentTableName, newTableName);
                ExecuteNonQuery(sql, (ItemList<ParameterSpec>)null);
            }
            finally
            {
                ReleaseConnection();
            }

        } //method

        /// <summary>
        /// Method to update a record if it exists, otherwise insert it.
        /// </summary>
        /// <param name="j"></param>
        /// <returns></returns>
        public void Save(ProviderBase j)
        {
            doDBModifyOpCheck();
            
            
            //first see if the record already exists
            if (RecordExists(j))
            {
                Update(j);
            }
            else 
            {
                Insert(j);
            }
        }//method
        
       
        /// <summary>
        /// Method which returns true if at least two of our own system tables exist in the database.
        /// </summary>
        public bool HasUserTables()
        {
            try
            {
                OpenConnection();

                string[] arrTable = dialect.GetTableNames();
                int nFound = 0;
                for (int i = 0; i < arrTable.Length; i++)
                {
                    string s = arrTable[i];
                    // Look for our system tables.
                    if (s.ToLower().StartsWith("asys_table"))
                    {
                        nFound++;
                    }
                }
                if (nFound >= 2)
                {
                    return true;
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                ReleaseConnection();
            }

            return false;
        }
        /// <summary>
        /// Method which builds our local db
        /// </summary>
        public void CreateSystemTables()
        {
            OpenConnection();

            try
                {
                    CreateTablesTable();
                    CreateTableColumnsTable();
                    CreateProceduresTable();
                    CreateProcedureParametersTable();
                    CreateConstraintsTable();
                    CreateConstraintColumnsTable();
                }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// arNames holds alternating name and SQL type entries, so its length must be even; an odd
        /// length reads past the end at i + 1. The key column must be one of the names. An existing
        /// table of the same name is dropped first, so its rows are lost.
        /// </summary>
        private void CreateSystemTable(string sTable, string[] arNames, string sPrimaryKeyFieldName)
        {

            OpenConnection();

            try
            {
                //drop the existing table if it already exists.
                ItemList<ParameterSpec> al = new ItemList<ParameterSpec>();

                if (TableExists(sTable))
                {
                    ExecuteNonQuery("DROP TABLE " + dialect.QuoteIdentifier(sTable), al);
                }

                System.Text.StringBuilder sbSQL = new System.Text.StringBuilder("CREATE TABLE ");
                sbSQL.Append(dialect.QuoteIdentifier(sTable)).Append(" (");

                for (int i = 0; i < arNames.Length; i += 2)
                {
                    if (i > 0)
                    {
                        sbSQL.Append(", ");
                    }
                    sbSQL.Append(dialect.QuoteIdentifier(arNames[i])).Append(" ").Append(arNames[i + 1]);
                }
                // Always a single-column primary key. Duplicate values in that column make later
                // inserts fail.
                sbSQL.Append(", PRIMARY KEY (").Append(dialect.QuoteIdentifier(sPrimaryKeyFieldName)).Append("))");

                log("Running command: " + sbSQL.ToString(), 2);
                ExecuteNonQuery(sbSQL.ToString(), al);
                log("Command completed successfully: " + sbSQL.ToString(), 2);
            }
            finally
            {
                ReleaseConnection();
            }

               
        }


        /// <summary>
        /// CONSTRAINT COLUMNS 
        /// </summary>
        private void CreateConstraintColumnsTable()
        {
            string short_str = dialect.GetTypeName("string", 200);
                
            string[] names = { "Id", short_str,
                                    "ConstraintId", short_str,
                                    "ColumnId", short_str,
                      };
            // The key is ConstraintId, not Id. insertConstraints writes the constraint name into
            // both Id and ConstraintId, so a constraint that covers several columns would repeat
            // the key.
            CreateSystemTable("asys_constraintcolumns", names, "ConstraintId");
        }

        /// <summary>
        /// CONSTRAINTS
        /// </summary>
        private void CreateConstraintsTable()
        {
            string short_str = dialect.GetTypeName("string", 200);
            string short_str2 = dialect.GetTypeName("string", 40);

            string[] names = { "Id", short_str,
                                "TableName", short_str,
                                "ConstraintName", short_str,
                                "ConstraintType", short_str2,
                      };

            CreateSystemTable("asys_constraints", names, "Id");
        }

        /// <summary>
        /// PROCEDURE PARAMETERS
        /// </summary>
        private void CreateProcedureParametersTable()
        {
            string short_str = dialect.GetTypeName("string", 200);
            string short_str2 = dialect.GetTypeName("string", 10);
            string short_str3 = dialect.GetTypeName("int", 0);

            string[] names = { "Id", short_str,
                    "ProcedureName", short_str,
                    "ParameterName", short_str,
                    "Ordinal", short_str3,
                    "Direction", short_str2,
                    "DataType", short_str,
                    "Scale", short_str3,
                      };
            string primary_key_fieldname = "Id";
            CreateSystemTable("asys_procedureparameters", names, primary_key_fieldname);
        }


        /// <summary>
        /// PROCEDURES
        /// </summary>
        private void CreateProceduresTable()
        {
            string short_str = dialect.GetTypeName("string", 200);

            string[] names = { "Id", short_str,
                                "ProcedureName", short_str,
                                "ProcedureType", short_str,
                      };
            string primary_key_fieldname = "Id";
            CreateSystemTable("asys_procedures", names, primary_key_fieldname);
        }

        /// <summary>
        /// FIELDS
        /// </summary>
        private void CreateTableColumnsTable()
        {
            string short_str = dialect.GetTypeName("string", 200);
            string short_num = dialect.GetTypeName("int", 0);

            string[] names = { "Id", short_str,
                                "TableName", short_str,
                                "ColumnName", short_str,
                                "Ordinal", short_num,
                                "IsNullable", short_num,
                                "DataType", short_str,
                                "IsDbGenerated", short_num,
                                "IsOwnedByDB", short_num,
                                "Scale", short_num,
                      };
            string primary_key_fieldname = "Id";

            CreateSystemTable("asys_tablecolumns", names, primary_key_fieldname);
        }

        /// <summary>
        /// TABLES
        /// </summary>
        private void CreateTablesTable()
        {
            string short_str = dialect.GetTypeName("string", 200);

            string[] names = { "Id", short_str,
                                "TableName", short_str,
                                "TableType", short_str,
                                "CatalogName", short_str,
                                "SchemaName", short_str,
                      };
            string primary_key_fieldname = "Id";
            CreateSystemTable("asys_tables", names, primary_key_fieldname);
        }

        /// <summary>
        /// Method to insert rows for a table and its columns.
        /// </summary>
        /// <param name="items"></param>
        public void RegisterTable(string tableName, bool bIsView, ItemList<RSBItem> items)
        {
            try
            {
                OpenConnection();
                insertTable(tableName, bIsView ? "VIEW" : "TABLE");

                foreach (RSBItem i in items)
                {
                    insertColumn(tableName, i);
                }

                insertConstraints(tableName, items);
            }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// Method to correctly format table update parameters.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private string FormatParameter(string parameter)
        {
            string sPrefix = dialect.GetParameterPrefix();
            string sValue = sPrefix + parameter;
            return sValue;
        }

        /// <summary>
        /// Method to insert constraints.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns"></param>
        private void insertConstraints(string tableName, ItemList<RSBItem> columns)
        {
            OpenConnection();

            try
            {
                ItemList<RSBItem> pkitems = new ItemList<RSBItem>();
                foreach (RSBItem i in columns)
                {
                    if (MetadataHelper.GetIsKey(i))
                    {
                        pkitems.Add(i);
                    }
                }
                if (pkitems.GetCount() > 0)
                {
                    foreach (RSBItem i in pkitems)
                    {
                        string desc = MetadataHelper.GetColumnName(i);
                        // The INSERT has no column list, so the values must follow the column
                        // order defined in CreateConstraintsTable: Id, TableName, ConstraintName,
                        // ConstraintType. The type is the literal 'PRIMARY KEY'.
                        string sql = "INSERT INTO asys_constraints VALUES (" + this.FormatParameter("p1") + "," + this.FormatParameter("p2") + "," + this.FormatParameter("p3") + ",'PRIMARY KEY')";
                        ItemList<ParameterSpec> pkq = new ItemList<ParameterSpec>();
                        // Example: table Orders with key column OrderId gives pk_Orders_OrderId.
                        // It is used as both the Id and the constraint name, so two key columns
                        // with the same name in one table would repeat the key.
                        string constraintName = "pk_" + tableName + "_" + desc;
                        pkq.Add(new ParameterSpec(DbDialect.StringType, constraintName));
                        pkq.Add(new ParameterSpec(DbDialect.StringType, tableName));
                        pkq.Add(new ParameterSpec(DbDialect.StringType, constraintName));
                        ExecuteNonQuery(sql, pkq);
                        // The list is reused for the second insert, so it is cleared to stop the
                        // first three values from being sent again.
                        pkq.Clear();

                        sql = "INSERT INTO asys_constraintcolumns VALUES (" + this.FormatParameter("p1") + "," + this.FormatParameter("p2") + "," + this.FormatParameter("p3") + ")";
                        pkq.Add(new ParameterSpec(DbDialect.StringType, constraintName));
                        pkq.Add(new ParameterSpec(DbDialect.StringType, constraintName));
                        pkq.Add(new ParameterSpec(DbDialect.StringType, MetadataHelper.GetId(i)));
                        ExecuteNonQuery(sql, pkq);

                    }
                }
            }
            finally
            {
                ReleaseConnection();
            }
        }
        /// <summary>
        /// Method to insert a column.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="column"></param>
        private void insertColumn(string tableName, RSBItem column)
        {
            OpenConnection();
            try
            {
                // Positional insert. The nine values must stay in the column order from
                // CreateTableColumnsTable: Id, TableName, ColumnName, Ordinal, IsNullable,
                // DataType, IsDbGenerated, IsOwnedByDB, Scale.
                string sql = "INSERT INTO asys_tablecolumns VALUES (" + this.FormatParameter("p1") + "," + this.FormatParameter("p2") + "," + this.FormatParameter("p3") + "," + this.FormatParameter("p4") + "," + this.FormatParameter("p5") + "," + this.FormatParameter("p6") + "," + this.FormatParameter("p7") + "," + this.FormatParameter("p8") + "," + this.FormatParameter("p9") + ")";
                string type = MetadataHelper.GetDataTypeName(column);
                // The type name is normalized before storage, ignoring case: "bool" is stored as
                // "boolean" and "decimal" as "double". Every other name is stored as it is.
                if (type.ToLower().Equals("bool"))
                {
                    type = "boolean";
                }
                if (type.ToLower().Equals("decimal"))
                {
                    type = "double";
                }
                ItemList<ParameterSpec> parameters = new ItemList<ParameterSpec>();
                parameters.Add(new ParameterSpec(DbDialect.StringType, MetadataHelper.GetId(column)));
                parameters.Add(new ParameterSpec(DbDialect.StringType, tableName));
                parameters.Add(new ParameterSpec(DbDialect.StringType, MetadataHelper.GetColumnName(column)));
                parameters.Add(new ParameterSpec(DbDialect.IntType, MetadataHelper.GetOrdinal(column)));
                parameters.Add(new ParameterSpec(DbDialect.IntType, MetadataHelper.GetIsNullable(column)));
                parameters.Add(new ParameterSpec(DbDialect.StringType, type));
                parameters.Add(new ParameterSpec(DbDialect.IntType, MetadataHelper.GetIsDBGenerated(column)));
                // This value is written to the IsOwnedByDB column.
                parameters.Add(new ParameterSpec(DbDialect.IntType, MetadataHelper.IsKeyReadOnly(column)));
                // The precision digits go into the Scale column.
                parameters.Add(new ParameterSpec(DbDialect.IntType, MetadataHelper.GetPrecisionDigits(column)));
                ExecuteNonQuery(sql, parameters);
            }
            finally
            {
                ReleaseConnection();
            }
        }
        /// <summary>
        /// Method to insert a table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="tableType"></param>
        private void insertTable(string tableName, string tableType)
        {
            OpenConnection();

            try
            {
                // Positional insert in CreateTablesTable order. The table name fills both Id and
                // TableName, so registering the same table twice breaks the Id key.
                string sql = "INSERT INTO asys_tables VALUES (" + this.FormatParameter("p1") + "," + this.FormatParameter("p2") + "," + this.FormatParameter("p3") + "," + this.FormatParameter("p4") + "," + this.FormatParameter("p5") + ")";
                ItemList<ParameterSpec> parameters = new ItemList<ParameterSpec>();
                parameters.Add(new ParameterSpec(DbDialect.StringType, tableName));
                parameters.Add(new ParameterSpec(DbDialect.StringType, tableName));
                parameters.Add(new ParameterSpec(DbDialect.StringType, tableType));
                // Catalog and schema are fixed strings; they are not read from the source.
                parameters.Add(new ParameterSpec(DbDialect.StringType, "MelmeTro"));
                parameters.Add(new ParameterSpec(DbDialect.StringType, "Excel"));
                ExecuteNonQuery(sql, parameters);
            }
            finally
            {
                ReleaseConnection();
            }
        }
        /// <summary>
        /// Method to cache stored procedures.
        /// </summary>
        /// <param name="items"></param>
        public void RegisterProcedure(string procName, ItemList<RSBItem> items)
        {
            OpenConnection();

            try
            {
                insertProcedure(procName, "PROCEDURE");
                foreach (RSBItem i in items)
                {
                    insertProcedureParameter(procName, i);
                }
            }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// Method to cache a stored procedures parameter.
        /// </summary>
        /// <param name="procName"></param>
        /// <param name="i"></param>
        private void insertProcedureParameter(string procName, RSBItem i)
        {
            OpenConnection();

            try
            {
                // Values follow CreateProcedureParametersTable order. Ordinal and Scale are
                // declared as integers but are taken straight from item attributes.
                string sql = "INSERT INTO asys_procedureparameters VALUES (" + this.FormatParameter("p1") + "," + this.FormatParameter("p2") + "," + this.FormatParameter("p3") + "," + this.FormatParameter("p4") + "," + this.FormatParameter("p5") + "," + this.FormatParameter("p6") + "," + this.FormatParameter("p7") + ")";
                ItemList<ParameterSpec> parameters = new ItemList<ParameterSpec>();
                parameters.Add(new ParameterSpec(DbDialect.StringType, i.GetAttr(MetadataHelper.ParameterIdKey)));
                parameters.Add(new ParameterSpec(DbDialect.StringType, i.GetAttr(MetadataHelper.ParameterProcedureNameKey)));
                parameters.Add(new ParameterSpec(DbDialect.StringType, i.GetAttr(MetadataHelper.ParameterNameKey)));
                parameters.Add(new ParameterSpec(DbDialect.IntType, i.GetAttr(MetadataHelper.ParameterOrdinalKey)));
                parameters.Add(new ParameterSpec(DbDialect.StringType, i.GetAttr(MetadataHelper.ParameterDirectionKey)));
                parameters.Add(new ParameterSpec(DbDialect.StringType, i.GetAttr(MetadataHelper.ParameterDataTypeKey)));
                parameters.Add(new ParameterSpec(DbDialect.IntType, i.GetAttr(MetadataHelper.ParameterScaleKey)));
                ExecuteNonQuery(sql, parameters);
            }
            finally
            {
                ReleaseConnection();
            }
        }

        private void insertProcedure(string procName, string tableType)
        {
            OpenConnection();

            try
            {
                string sql = "INSERT INTO asys_procedures VALUES (" + this.FormatParameter("p1") + "," + this.FormatParameter("p2") + "," + this.FormatParameter("p3") + ")";
                ItemList<ParameterSpec> parameters = new ItemList<ParameterSpec>();
                // As with tables, the procedure name is both Id and ProcedureName, so each name
                // can be registered only once.
                parameters.Add(new ParameterSpec(DbDialect.StringType, procName));
                parameters.Add(new ParameterSpec(DbDialect.StringType, procName));
                parameters.Add(new ParameterSpec(DbDialect.StringType, tableType));
                ExecuteNonQuery(sql, parameters);
            }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// Method to send a message if the connection has our log sink defined.
        /// </summary>
        /// <param name="sMessage"></param>
        private void log(string sMessage, int nMessageLevel)
        {
            if (LogSink != null)
            {
                LogSink.Log(sMessage, nMessageLevel);
            }
        }
    }

}
