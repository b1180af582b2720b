using SqliteOpsx;

namespace MelmeTro.SqliteOps
{
    /// <summary>
    /// Executes a query against the database.
    /// 
    /// Input parameters:
    /// 
    /// [database] = The path to the Sqlite database.
    /// [query] = The SQL query string.
    /// [enforceparameterizedquery] = Enforce the parameterized verification for SQL statement.
    /// [timeout] = (optional) Timeout, in seconds, for the operation to complete. Zero (0) means no timeout. This attribute defaults to 60.
    /// [fromrow] = (optional) Number of rows to skip from start. Defaults to 0.
    /// [maxrows] = (optional) Maximum number of rows to return from the database. Set to -1 to get all results. Defaults to -1.
    /// [returnrows] = (optional) Indicates whether this SQL statement return rows. For instance, select queries or a stored procedure can return rows, but an update will not. This attribute defaults to AUTO. Possible values: AUTO, YES, NO.
    /// [paramname] = (optional) Parameters name in the SQL statement. Use only if the SQL statement is a parameterized query.
    /// [paramvalue] = (optional) Parameters value in the SQL statement, this must map respectively to paramname. Use only if the SQL statement is a parameterized query.
    /// [bloboutpath] = (optional) The directory to output BLOB data files.
    /// 
    /// Output:
    /// 
    /// [result] = Success when the statement has been executed.
    /// [rowseffected] = The value returned by the query.
    /// </summary>
    public class NonQuery : SqliteDbBase, RSBOperation
    {
        #region RSBOperation methods

        public string Info()
        {
            return
                "<rsb:info desc='Executes a query against the database.'>" +

                "<input name=database " +
                "source='sqlite_datafile' " +
                "desc='The path to the Sqlite database file.' " +
                "required='TRUE'/>" +

                GetCONNInfo(Const.DB_NAME, Const.DB_DRIVER, false, false) +

                "<input name=query " +
                    "desc='The SQL query string.' " +
                    "required=true/>" +
                "<input name=enforceparameterizedquery " +
                    "desc='Enforce the parameterized verification for SQL statement.' " +
                    "source='enforce_paramaterized_query_global' />" +
                "<input name='timeout' " +
                    "desc='Timeout, in seconds, for the operation to complete. " +
                    "Zero (0) means no timeout. " +
                    "This attribute defaults to 60.' " +
                    "required='false' " +
                    "default='60' />" +
                "<input name='fromrow' " +
                    "desc='Number of rows to skip from start.' " +
                    "required='false' " +
                    "default='0' />" +
                "<input name='maxrows' " +
                    "desc='Maximum number of rows to return from the database. " +
                    "Set to -1 to get all results.' " +
                    "required='false' " +
                    "default='-1' />" +
                "<input name='returnrows' " +
                    "desc='Indicates whether this SQL statement return rows. For instance, select queries or a stored proecedure can return rows, but an update will not. " +
                    "This attribute defaults to AUTO.' " +
                    "values='AUTO,YES,NO' " +
                    "default='AUTO' />" +
                "<input name='paramname#' " +
                    "desc='Parameters name in the SQL statement.' " +
                    "required='false' " +
                    "/>" +
                "<input name='paramvalue#' " +
                    "desc='Parameters value in the SQL statement.' " +
                    "required='false' " +
                    "/>" +
                "<input name='bloboutpath' " +
                    "desc='The directory to output BLOB data files.' " +
                    "/>" +
                 
                ParamTypeInput(Const.PARAM_TYPE_SQL, Const.PARAM_TYPE_DEFAULT_SQL) +
                NamespaceDeclaration(Const.DB_NAME, Const.CONNECTOR_NAME, "") +

                WildcardOutput(Const.DB_NAME, "Output varies based upon the query.") +
                WildcardOutput(Const.PREFIX_DB_BLOB, "The path of blob data file.") +

                "</rsb:info>";
        }
        public void Exec(RSBContext ctx)
        {
            string dbPath = GetSqliteDbUrl(ctx);

            // Picks the backend per call: the native driver when IsUseNative() is true, otherwise
            // the managed one. Both are used only through the SqliteDatabase base type, so every
            // call below must exist on both.
            SqliteDatabase crud = IsUseNative() ? (SqliteDatabase)new SqliteNativeDbCrud(4) : new SqliteDbCrud(4);
           
            // Credentials and execution settings go onto the helper before any parameter is added
            // or the statement runs, because CallNonQuery reads them while executing.
            crud.SetCredentials(GetProvider(ctx), dbPath, GetUser(ctx), GetPassword(ctx));
            crud.SetCommandTimeout(GetTimeout(ctx));
            crud.SetSkipRows(GetFromRow(ctx));
            crud.SetTakeRows(GetMaxRows(ctx));
            crud.SetQueryMode(GetReturnRows(ctx));
            crud.SetOutputPath(GetBlobOutPath(ctx));

            string[] paramNames = GetParamNames(ctx);
            string[] paramVals = GetParamValues(ctx);
            string val;
            int type;
            object objVal;

            // Names and values are paired by index, so a length mismatch is rejected before
            // anything is bound. Two names with one value throws here rather than binding a
            // parameter with no value.
            if (paramNames.Length != paramVals.Length)
            {
                throw new SqliteUtilityException("The number of param name and values are not match.");
            }

            // Types are matched to values by position. A value past the end of this array gets no
            // conversion and is bound as a plain string.
            int[] paramTypes = GetParamTypes(ctx, 4);
            int idx = 0;

            for (; idx < paramVals.Length; idx++)
            {
                string paramName = null;

                // This always holds after the length check above. It keeps the loop from indexing
                // past the end of the names array.
                if (idx < paramNames.Length)
                {
                    paramName = paramNames[idx];
                }

                val = paramVals[idx];

                if (idx < paramTypes.Length)
                {
                    type = paramTypes[idx];

                    // The value is converted to its declared type before binding. A conversion
                    // failure surfaces here, before the statement runs.
                    objVal = crud.ConvertParameterValue(ctx, val, type);

                    crud.AddParameterWithType(paramName, objVal, type);
                }
                else
                {
                    crud.AddParameter(paramName, val);
                }
            }
                        

            // The statement runs only after every parameter is bound. The returned count becomes
            // the rowseffected output.
            int result = crud.CallNonQuery(ctx, GetQuery(ctx));


            ctx.SetOutput("result", "Success");
            // The output key is spelled rowseffected, and callers read it by that name.
            ctx.SetOutput("rowseffected", result + "");

            // Exactly one output item is emitted per call, whatever the row count is, including
            // zero.
            ctx.PushItem();
        }

        #endregion

        internal static string TailOfString(string text, int startIndex, int key1, int key2)
        {
            return text.Substring(startIndex);
        }
    }
}
