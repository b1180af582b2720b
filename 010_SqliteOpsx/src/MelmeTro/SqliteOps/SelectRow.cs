using SqliteOpsx;


namespace MelmeTro.SqliteOps
{
    /// <summary>
    /// Selects a record from a table or view.
    /// 
    /// Input parameters:
    /// 
    /// [database] = The path to the Sqlite database file.
    /// [table] = Table (or view) from where to delete the record.
    /// [cols] = The columns that will constitute the result. These can be comma separated. Default (*) includes all columns.
    /// [timeout] = (optional) Timeout, in seconds, for the operation to complete. Zero (0) means no timeout. This attribute defaults to 60.
    /// [map:*] = Optional column mappings. You must use this attribute if column names in the table are different from the ones that you provided.
    /// [fromrow] = Number of rows to skip from start.
    /// [maxrows] = Maximum number of rows to return from the database. Set to -1 to get all results.
    /// [rec:*] = The record attributes that will be used for searching.
    /// [op:*] = The operator used to filter rows as per criteria specified using rec:*.
    /// [sort] = The columns used to sort the result preceded with +/- for ascending or descending. These can be comma separated.
    /// [bloboutpath] = (optional) The directory to output BLOB data files.
    /// 
    /// Output varies based upon the query. Also:
    /// 
    /// [sqliteblob] = The path of BLOB data file.
    /// </summary>
    public class SelectRow : SqliteDbBase, RSBOperation
    {
        #region RSBOperation methods

        public string Info()
        {
            return
                "<rsb:info desc='Selects a record from a table or view.'>" +

                "<input name=database " +
                "source='sqlite_datafile' " +
                "desc='The path to the Sqlite database file.' " +
                "required='TRUE'/>" +

                GetCONNInfo(Const.DB_NAME, Const.DB_DRIVER, false, false) +

                "<input name=table " +
                    "desc='Table (or view) from where to delete the record.' " +
                    "required=true/>" +
                "<input name=cols " +
                    "desc='The columns that will constitute the result. These can be comma separated. Default (*) includes all columns.' " +
                    "default='*' " +
                    "required=true/>" +
                "<input name='timeout' " +
                    "desc='Timeout, in seconds, for the operation to complete. " +
                    "Zero (0) means no timeout. " +
                    "This attribute defaults to 60.' " +
                    "required='false' " +
                    "default='60' />" +
                "<input name=map:* " +
                    "desc='Optional column mappings. You must use this attribute if column names in the table are different from the ones that you provided.' " +
                    "default=''/>" +
                "<input name='fromrow' " +
                    "desc='Number of rows to skip from start.' " +
                    "required='false' " +
                    "default='0' />" +
                "<input name='maxrows' " +
                    "desc='Maximum number of rows to return from the database. " +
                    "Set to -1 to get all results.' " +
                    "required='false' " +
                    "default='-1' />" +
                "<input name=rec:* " +
                    "desc='The record attributes that will be used for searching.' " +
                    "default=''/>" +
                "<input name=op:* " +
                    "desc='The operator used to filter rows as per criteria specified using rec:*.' " +
                    "values='=, <>, >, <, >=, <=, LIKE' " +
                    "default='='/>" +
                "<input name=sort " +
                    "desc='The columns used to sort the result preceded with +/- for ascending or descending. These can be comma separated.'/>" +
                "<input name='bloboutpath' " +
                    "desc='The directory to output BLOB data files.' " +
                    "/>" +

                NamespaceDeclaration(Const.DB_NAME, Const.CONNECTOR_NAME, "") +

                WildcardOutput(Const.DB_NAME, "Output varies based upon the query.") +
                WildcardOutput(Const.PREFIX_DB_BLOB, "The path of blob data file.") +

                "</rsb:info>";
        }
        public void Exec(RSBContext ctx)
        {
            string dbPath = GetSqliteDbUrl(ctx);

            // Selects the native or managed backend. Only base-type members are used, so both must
            // support each call.
            SqliteDatabase crud = IsUseNative() ? (SqliteDatabase)new SqliteNativeDbCrud(4) : new SqliteDbCrud(4);
            
            crud.SetCredentials(GetProvider(ctx), dbPath, GetUser(ctx), GetPassword(ctx));
            crud.SetCommandTimeout(GetTimeout(ctx));
            // The column map must be set before the filter and the select, since both refer to
            // column names.
            crud.SetColumnNameMap(GetMap(ctx));
            crud.SetSkipRows(GetFromRow(ctx));
            crud.SetTakeRows(GetMaxRows(ctx));

            // The rec:* values and op:* operators are combined into the WHERE filter. Passing null
            // leaves the filter values without explicit types.
            crud.SetRecordFilterAndTypes(GetRecord(ctx), GetOp(ctx), null);

            crud.SetOutputPath(GetBlobOutPath(ctx));
            // Query mode is forced to 0 instead of reading returnrows, because this operation has
            // no returnrows input.
            crud.SetQueryMode(0);

            // cols defaults to "*". Sorting columns carry a leading + or - for ascending or
            // descending.
            crud.SelectRows(ctx, GetTable(ctx), GetColumns(ctx), GetSortColumns(ctx));
        }

        #endregion
    }
}
