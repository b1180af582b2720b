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
    /// Output varies based upon the query. Also:
    /// 
    /// [sqliteblob] = The path of BLOB data file.
    /// </summary>
    public class Query : SqliteDbBase, RSBOperation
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
            // Chooses the native or managed backend. Both are driven through the SqliteDatabase
            // base type, so the calls below must work on either.
            SqliteDatabase crud = IsUseNative() ? (SqliteDatabase)new SqliteNativeDbCrud(4) : new SqliteDbCrud(4);
            
            // All settings, including paging and returnrows mode, must be applied before
            // ExecuteStatement, which reads them when it runs.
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

            // Names and values pair up by index, so differing counts throw before any binding.
            // This keeps a value from being bound under the wrong name.
            if (paramNames.Length != paramVals.Length)
            {
                 throw new SqliteUtilityException("The number of param name and values are not match.");
            }

            // Types line up with values by position. Any value beyond the supplied types skips
            // conversion and is bound as a string.
            int[] paramTypes = GetParamTypes(ctx, 4);
            int idx = 0;

            for (; idx < paramVals.Length; idx++)
            {
                string paramName = null;

                if (idx < paramNames.Length)
                {
                    paramName = paramNames[idx];
                }

                val = paramVals[idx];

                if (idx < paramTypes.Length)
                {
                    type = paramTypes[idx];

                    // Converts the text value to the declared type first, so a bad value fails
                    // before the query runs.
                    objVal = crud.ConvertParameterValue(ctx, val, type);

                    crud.AddParameterWithType(paramName, objVal, type);
                }
                else
                {
                    crud.AddParameter(paramName, val);
                }
            }

            // Unlike NonQuery, this method emits no result item itself; the rows are produced by
            // ExecuteStatement.
            crud.ExecuteStatement(ctx, GetQuery(ctx));
        }

        #endregion
    }
}
