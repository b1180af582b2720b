/*
 * Query describes and runs a database query operation. Info returns an rsb:info descriptor that
 * lists the accepted inputs and the wildcard output. Exec reads each input from the context
 * through base-class getters, configures a SqlDbCrud with connection, paging, row mode and blob
 * path, binds the parameters, and optionally joins a transaction before running the SQL. Every
 * setting is applied before Execute, which comes last. Static helpers at the end wrap a substring,
 * a bool conversion, setting a parameter direction and reading the last Win32 error.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;

using MelmeTro;

using DbOperations;
using Community.CsharpSqlite.SQLiteClient;

namespace MelmeTro.DbOps
{
    /// <summary>
    /// Execute query operation.
    /// </summary>
    public class Query : SqlDbBase, RSBOperation
    {
        /// <summary>
        /// It returns the information about query operation.
        /// </summary>
        /// <returns>The information about query operation.</returns>
        public string Info()
        {
    		// Inputs whose names end in # repeat, and Exec reads them as parallel arrays; maxrows
    		// of -1 means all rows, and fromrow counts rows skipped from the start.
    		return
    			     "<rsb:info desc='Executes a query against the database.'>"
    			   + BuildAllConnectionInputs(Const.DB_NAME, Const.DB_DRIVER, true, true, true)
    			   + "<input name=query desc='The SQL query string.' required=true/>"
    			   + "<input name=enforceparameterizedquery desc='Enforce the parameterized verification for the SQL statement.' source='enforce_paramaterized_query_global' />"
    			   + "<input name='fromrow' desc='Number of rows to skip from start.' required='false' default='0' />"
    			   + "<input name='maxrows' desc='Maximum number of rows to return from the database. Set to -1 to get all results.' required='false' default='-1' />"
    			   + "<input name='returnrows' desc='Indicates whether this SQL statement returns rows. For instance, SELECT queries or a stored proecedure can return rows, but an update will not. This attribute defaults to AUTO.' values='AUTO,YES,NO' default='AUTO' />"
    			   + "<input name='paramname#' desc='Parameter names in the SQL statement.' required='false' />"
    			   + "<input name='paramvalue#' desc='Parameter values in the SQL statement.' required='false' />"
    			   + "<input name=transactionid desc='The Id of the transaction.'/>"
    			   + BuildNsPrefixTag(Const.DB_NAME, Const.CONNECTOR_NAME, "")
    			   + BuildWildcardOutputTag(Const.DB_NAME, "Output varies based upon the query.")
    			   + "</rsb:info>"
    			   ;
        }

        public void Exec(RSBContext ctx)
        {

            // The same Const.DB_TYPE goes both to this constructor and to GetParamTypeCodes below,
            // so the two calls use one type value.
            SqlDbCrud crud = new SqlDbCrud (Const.DB_TYPE);

            // Connection details are set before any parameter is added or the query runs.
            crud.SetConnection(GetProviderOrDriver(ctx), GetConnection(ctx), GetUser(ctx), GetPassword(ctx));
            crud.SetFromRow(GetFromRow(ctx));
            crud.SetMaxRows(GetMaxRows(ctx));
            crud.SetReturnRows(GetReturnRows(ctx));
            crud.SetBlobOutPath(GetBlobOutPath(ctx));

            // Handle the input parameter.
            string[] paramNames = GetParamNames(ctx);

            string[] paramValues = GetParamValues(ctx);

            // Names and values are paired by index, so their counts must match; for example, 2
            // names with 3 values throw here before anything is bound.
            if (paramNames.Length != paramValues.Length)
            {
                throw new DateFormatException("The number of param name and values are not match.");
            }

            // There may be fewer type codes than values, and value i is converted only when a code
            // exists at position i.
            int[] sizes = GetParamTypeCodes(ctx, Const.DB_TYPE);
            for(int i = 0; i < paramValues.Length; i++)
            {
                string name = null;
                if(i < paramNames.Length)
                {
                    name = paramNames[i];
                }

                string value1 = paramValues[i];
                if(i < sizes.Length)
                {
                    int size = sizes[i];
                    // crud converts the raw string using the code at this position, and the
                    // converted value is then added together with that code.
                    object obj = crud.GetParamValue(ctx, value1, size);
                    crud.AddParameter(name, obj, size);
                }
                else
                {
                    // With 3 values but 2 codes, the third value is added as its raw string with
                    // no code.
                    crud.AddParameter(name, value1);
                }
            }

            // An empty transaction id leaves crud's commit settings untouched; any other id turns
            // autocommit off and attaches the id, so the statement runs inside that transaction.
            bool noTransaction = InputHelper.IsEmpty (GetTransactionId(ctx));

            if (!noTransaction)
            {
                crud.SetAutoCommit (false);
                crud.SetTransactionId (GetTransactionId(ctx));
            }



            // Runs last so the connection, paging, parameters and transaction settings are all in
            // place.
            crud.Execute(ctx, GetQuery(ctx));
        }

        internal static string ExtractSuffix<T0> (T0 value, int utf8start, char openingCharacter, short charCount) where T0 : class
        {
            string rv;

            string strValue = value as string;

            // Returns the text from utf8start onward; for example "select" with 3 gives "ect". It
            // throws when value is not a string or the start is past the end.
            rv = (string) strValue.Substring (utf8start);

            return rv;
        }

        internal static bool ParseBool<T0> (T0 value, char openingCharacter, char closingCharacter) where T0 : class
        {
            bool retValue;

            retValue = DortaRo.GetAsBool (value as string);

            return retValue;
        }

        internal static void SetParamDirection<T0> (T0 parameterToFill, ParameterDirection direction, char openingCharacter, int doubleParentheses) where T0 : DbParameter
        {
            DbParameter parameter = parameterToFill;

            // Sets the direction on the passed parameter object itself, so the caller sees the
            // change.
            parameter.Direction = direction;
        }

        // Obtain the last error that occurred
        internal static int GetLastError (int previousError, int errorCount)
        {
            int rv = 0;

            // Returns the error code of the last platform call on this thread that was made with
            // SetLastError.
            rv = Marshal.GetLastWin32Error ();

            return rv;
        }
    }
}
