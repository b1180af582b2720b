/*
 * Shared input and output handling for database feed operations. It holds rsb markup strings that
 * describe each operation's inputs and outputs, plus builder methods that assemble further
 * descriptors from arguments. Reader methods pull named inputs from an RSBContext and turn them
 * into defaults, numbers, trimmed strings, comma-split arrays or name-keyed ObjectTables.
 * Subclasses supply MapReturnValueType, which every type-name conversion here goes through. Apart
 * from constants the class keeps no state, so the readers can be called in any order and
 * repeatedly for the same context.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Win32;
using MelmeTro;
using RSB = MelmeTro;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web;
using MelmeTro.help.mft;


namespace QuadeRix
{
    /// <summary>
    /// Abstract base for concrete database feeds: a subclass implements MapReturnValueType and
    /// calls the protected readers and builders below while handling a request.
    /// </summary>
    public abstract class DatabaseFeed
	{
		/// <summary>The initialization vector (CryptoHelper2.GetIV); the last two arguments are not used.</summary>
		internal static byte[] GetSymmetricKey<T0>(T0 algorithm, int check1, char check2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			// Reads the IV property of the passed algorithm instance; no key material is read and
			// no validation is done.
			return algorithm.IV;
		}


		// Documentation strings
		public const string ExecuteQueryInfo = "<rsb:info desc='Executes a query against the database.'>";
		public const string ExecuteProcedureInfo = "<rsb:info desc='Executes a stored procedure in the database.'>";
		public const string DeleteRecordInfo = "<rsb:info desc='Deletes the specified record from a table or view.'>";
		public const string InsertRecordInfo = "<rsb:info desc='Inserts a record into a table or view.'>";
		public const string InsertFromFeedInfo = "<rsb:info desc='Inserts data from another MelmeTro feed into a table or view.'>";
		public const string ListColumnsInfo = "<rsb:info desc='Lists the columns of a table or view.'>";
		public const string ListProceduresInfo = "<rsb:info desc='Lists the stored procedures in the database.'>";
		public const string ListTablesInfo = "<rsb:info desc='Lists the tables in the database.'>";
		public const string ListViewsInfo = "<rsb:info desc='Lists the views in the database.'>";
		public const string ListQueriesInfo = "<rsb:info desc='Lists all stored queries in the database.'>";
		public const string SelectRecordInfo = "<rsb:info desc='Selects a record from a table or view.'>";
		public const string UpdateRecordInfo = "<rsb:info desc='Updates the specified record in a table or view.'>";
		public const string ExecuteStoredQueryInfo = "<rsb:info desc='Executes a stored query in the database.'>";
		/// <summary>
		/// Closing tag for any of the Info strings above, which open an rsb:info element but leave
		/// it unclosed.
		/// </summary>
		public const string InfoEndTag = "</rsb:info>";
		
		/// <summary>
		/// The four file-database inputs differ only in their source name and description; each
		/// marks the database path as required.
		/// </summary>
		public const string AccessDatabaseInput = "<input name=database source='access_db_file' desc='The path to the Access database file.' required='TRUE'/>";
		public const string SqliteDatabaseInput = "<input name=database source='sqlite_datafile' desc='The path to the Sqlite database file.' required='TRUE'/>";
		public const string SqlceDatabaseInput = "<input name=database source='sqlce_datafile' desc='The path to the Sqlce database file.' required='TRUE'/>";		
		public const string VistaDbDatabaseInput = "<input name=database source='vistadb_datafile' desc='The path to the vistadb database file.' required='TRUE'/>";

		/// <summary>
		/// One string holding two input elements: the required query and the
		/// enforceparameterizedquery flag fed from a global source.
		/// </summary>
		public const string QueryInput = "<input name=query desc='The SQL query string.' required=true/><input name=enforceparameterizedquery desc='Enforce the parameterized verification for the SQL statement.' source='enforce_paramaterized_query_global' />";
		public const string FeedInput = "<input name=feed desc='The URL to the source feed.' required=true/> ";
		
		public const string ProcedureNameInput = "<input name=sp desc='The name of the stored procedure.' required=true/>";
		public const string DynamicInput = "<input name=dynamic desc='The type of stored procedure. True if this is a dynamic stored procedure.' default='false'/>";
		/// <summary>
		/// The ':*' suffix marks a family of attributes such as inparam:city; GetInParams collects
		/// them through GetAttrDictionary.
		/// </summary>
		public const string ProcedureInParamInput = "<input name=inparam:* desc='Stored procedure input parameters with a value other than null.' />";
		/// <summary>
		/// The '#' suffix marks repeated, position-indexed attributes, which GetParamNames and
		/// GetParamValues read in order through GetAttrValues.
		/// </summary>
		public const string ParamNameInput = "<input name='paramname#' desc='Stored procedure parameter names in the SQL statement.' required='false' />";
		public const string ParamValueInput = "<input name='paramvalue#' desc='Stored procedure parameter values in the SQL statement.' required='false' />";

		public const string QueryNameInput = "<input name=queryname desc='The name of the stored query.' required=true/>";
		public const string QueryInParamInput = "<input name=inparam:* desc='Stored query input parameters with a value other than null.' />";

		/// <summary>
		/// Names listed here are turned by GetInParams into entries holding NullValueMarker.
		/// </summary>
		public const string QueryNullParamsInput = "<input name=nullparams desc='Enter stored query parameters with a null value, separated by commas.' />";
		public const string OutParamsInput = "<input name=outparams desc='Enter stored procedure output parameters, separated by commas.' />";
		public const string ProcedureNullParamsInput = "<input name=nullparams desc='Enter stored procedure parameters with a null value, separated by commas.' />";
		/// <summary>
		/// GetPushReturn reads this input and falls back to true when it is absent or empty,
		/// matching the advertised default.
		/// </summary>
		public const string PushReturnInput = "<input name=pushreturn desc='Stored procedures can have output parameters and return values which are pushed at the end. You can choose not to see this output.' values='TRUE,FALSE' default='TRUE'/>";
		
		
		/// <summary>
		/// Subclasses turn a type name into an integer code; h is passed through unchanged from
		/// callers such as GetTypeCodeMap, GetParamTypeCodes and MapReturnValueTypeFromInput.
		/// </summary>
		protected internal abstract int MapReturnValueType(int h, string i);

		protected internal string BuildReturnValueInput(bool h)
		{
			// The chosen default is listed first in values: with h true this gives values
			// TRUE,FALSE and default TRUE, with h false values FALSE,TRUE and default FALSE.
			string V4 = "<input name='hasreturnvalue' desc='Does this stored procedures return value?' values='" + ((h) ? "TRUE,FALSE" : "FALSE,TRUE") + "' required='FALSE' default='" + ((h) ? "TRUE" : "FALSE") + "' />";
			return V4;
		}


		/// <summary>
		/// The transaction inputs are only described here; GetTransactionId and
		/// GetTransactionAction read the matching values.
		/// </summary>
		public const string TransactionTimeoutInput = "<input name=transactiontimeout desc='Timeout, in seconds, of this transaction. Zero (0) means no timeout. ' default='60'/>";
		public const string TransactionIdInput = "<input name=transactionid desc='The Id of the transaction.'/>";

		//Use this to commit or rollback an on-going transaction.
		public const string TransactionActionInput = "<input name=transactionaction desc='The action of the transaction.' value='commit, rollback'/>";
		/// <summary>
		/// GetTimeout falls back to 60 when this input is missing or empty, in line with the stated
		/// default.
		/// </summary>
		public const string TimeoutInput = "<input name='timeout' desc='Timeout, in seconds, for the operation to complete. Zero (0) means no timeout. This attribute defaults to 60.' required='false' default='60' />";
		public const string SqlParamInput = "<input name='param:*' desc='Parameters in the SQL statement. For instance, place-holders like @city used with SQL Server, or :city used with Database.' required='false' />";
		public const string ParamTypeInput = "<input name='paramtype:*' desc='The data type of a specified data column.' required='false' />";
		public const string ParamSizeInput = "<input name='paramsize:*' desc='The data type of a specified data column.' required='false' />";
		/// <summary>
		/// Two inputs in one string; GetFromRow and GetMaxRows read them with defaults 0 and -1.
		/// </summary>
		public const string RowRangeInput = "<input name='fromrow' desc='Number of rows to skip from start.' required='false' default='0' /><input name='maxrows' desc='Maximum number of rows to return from the database. Set to -1 to get all results.' required='false' default='-1' />";
		public const string ReturnRowsInput = "<input name='returnrows' desc='Indicates whether this SQL statement returns rows. For instance, SELECT queries or a stored proecedure can return rows, but an update will not. This attribute defaults to AUTO.' values='AUTO,YES,NO' default='AUTO' />";
		public const string BlobOutPathInput = "<input name='bloboutpath' desc='The directory to output blob data files.' required='false' />";
		
		public const string NewRecordInput = "<input name=new:* desc='The record attributes that will be used for the update.' required=true/>";
		public const string ColsInput = "<input name=cols desc='The columns that will constitute the result. These can be comma separated. Default (*) includes all columns.' default='*' required=true/>";
		public const string SortInput = "<input name=sort desc='The columns used to sort the result preceded with +/- for ascending or descending. These can be comma separated.'/>";
		/// <summary>
		/// The op:* values pair by suffix with rec:* entries; GetOperators returns them trimmed and
		/// keyed by the lowercased suffix.
		/// </summary>
		public const string OperatorInput = "<input name=op:* desc='The operator used to filter rows as per criteria specified using rec:*.' values='=, <>, >, <, >=, <=, LIKE' default='='/>";
		
		public const string TableInput = "<input name=table desc='Table (or view) to delete the record from.' required=true/>";
		public const string MapInput = "<input name=map:* desc='Optional column mappings. You must use this attribute if column names in the table are different from the ones that you provided.' default=''/>";
		public const string RecordSearchInput = "<input name=rec:* desc='The record attributes that will be used for searching.' default=''/>";

		public const string RecordInsertInput = "<input name=rec:* desc='Attributes of the record that will be inserted. Values are the names of the source feed atttibutes.' required=true/>";
		public const string ParamNameDescInput = "<input name='paramname#' desc='Parameter names in the SQL statement.' required='false' />";
		public const string ParamValueDescInput = "<input name='paramvalue#' desc='Parameter values in the SQL statement.' required='false' />";
		public const string BlobOutPathDescInput = "<input name='bloboutpath' desc='The directory to output BLOB data files.' />";

		/// <summary>
		/// h becomes the values list and i the default, both inserted as given; the three builders
		/// below follow the same pattern for other input names.
		/// </summary>
		protected internal string BuildNewTypeInput(string h, string i)
		{
			string Wle = "<input name=newtype:* desc='The data type of a specified attribute of the record.' values='" + h + "' default='" + i + "' />";
			return Wle;
		}
	
		protected internal string BuildRecTypeInput(string h, string i)
		{
			string Wlb = "<input name=rectype:* desc='The data type of a specified attribute of the record.' values='" + h + "' default='" + i + "' />";
			return Wlb;
		}
		
		protected internal string BuildParamTypeInput( string h, string i )
		{
			string Wli = "<input name=paramtype# desc='The data type of a specified input or output parameter.' values='" + h + "' default='" + i + "' />";
			return Wli;
		}

		/// <summary>
		/// Same as BuildParamTypeInput except the name uses ':*', so types are keyed by parameter
		/// name, which GetParamTypes reads, rather than by position, which GetParamTypeCodes reads.
		/// </summary>
		protected internal string BuildParamTypeWildcardInput(string h, string i)
		{
			string Wln = "<input name=paramtype:* desc='The data type of a specified input or output parameter.' values='" + h + "' default='" + i + "' />";
			return Wln;
		}

		/// <summary>
		/// Describes the returnvaluetype input that MapReturnValueTypeFromInput reads.
		/// </summary>
		protected internal string BuildReturnTypeInput(string h, string i)
		{
			string Wle = "<input name=returnvaluetype desc='The data type of a return value of parameter.' values='" + h + "' default='" + i + "' />";
			return Wle;
		}

		protected internal string BuildNamespaceInput(string h, string i, string t) {
			// h is the prefix; the namespace name ends with i, a slash, t and then the literal v1.
			string Wlb = "<ns prefix=" + h + " name=http://www.melmetro.com/ns?" + i + "/" + t + "v1/>";
			return Wlb;
		}

		protected internal string BuildOutputInput(string h, string i, string t) {		
			// Produces an output named h:i, for example h="db" and i="name" give name='db:name'.
			string Wli = "<output name='" + h + ":" + i + "' desc='" + t + "' />";
			return Wli;
		}

		protected internal string BuildWildcardOutput(string h, string i) {
			// Passes "*" as the name so the output covers any attribute under prefix h.
			string Wln = BuildOutputInput(h, "*", i);
			return Wln;
		}

		protected internal string BuildSourceInput(string h, string i) {
			// BuildSourceInput, BuildTypedSourceInput and BuildConnectionInputs each fix one more
			// flag to true and delegate, ending in BuildDriverInputs; BuildSourceInput therefore
			// emits driver, a required conn, user and password inputs.
			string Wle = BuildTypedSourceInput(h, i, true);
			return Wle;
		}

		protected internal string BuildTypedSourceInput(string h, string i, bool t) {
			string Wlb = BuildConnectionInputs(h, i, t, true);
			return Wlb;
		}

		protected internal string BuildConnectionInputs(string h, string i, bool t, bool aa) {
			string Wli = BuildDriverInputs(h, i, t, aa, true);
			return Wli;
		}

		protected internal string BuildDriverInputs(string h, string i, bool t, bool aa, bool ac) {
			// With ac false no driver input is emitted and the string starts empty; i is only used
			// as the driver default.
			string driver = ac ? ("<input name='driver' source='sql_driver' desc='The JDBC driver class name. By default the Microsoft driver class name is used.' default='" + i + "' required='false'/>") : "";
				
			// h prefixes the source names, so h="sql" yields source 'sql_conn'; t decides only
			// whether conn is marked required.
			if (t) {
				driver += "<input name='conn' source='"+h+"_conn' desc='The connection string or database URL.' required='true'/>";
			}
			else {
				driver += "<input name='conn' source='"+h+"_conn' desc='The connection string or database URL.' />";
			}

			// aa adds both the user and password inputs, each required with an empty default.
			if (aa) {
				driver += "<input name='user' source='"+h+"_user' desc='The database username.' required='true' default=''/>";
				driver += "<input name='password' source='"+h+"_password' desc='The database password.' required='true' default=''/>";
			}
			return driver;
		}

		/// <summary>
		/// A null or empty input returns the fallback t; any other string goes to
		/// pg_x12intro_rst.ParseAsLong with two fixed extra arguments. GetIntInput and GetBoolInput
		/// follow the same shape with their own parsers.
		/// </summary>
		protected internal long GetLongInput(RSBContext h, string i, long t) {
			object input = h.GetInput(i);
			// The cast assumes the input value is a string; an empty string counts as missing, so
			// an input set to "" still yields the default.
			if (input != null && (String)input != "") {
				return pg_x12intro_rst.ParseAsLong((String)input, (char)286, 310);
			} else {
				return t;
			}
		}

		protected internal int GetIntInput(RSBContext h, string i, int t) {
			object input = h.GetInput(i);
			if (input != null && (String)input != "") {
				return RuleStore.ParseInt((String)input, 176, (char)232);
			} else {
				return t;
			}
		}

		protected internal bool GetBoolInput(RSBContext h, string i, bool t) {
			object input = h.GetInput(i);
			if (input != null && (String)input != "") {
				return ReadOnlyItemException.ParseBool((String)input, 51, 107);
			} else {
				return t;
			}
		}

		/// <summary>
		/// Builds an OLE DB connection string from the database input, choosing the provider from
		/// inputs or, failing that, from the registry.
		/// </summary>
		protected internal string GetOledbConnectionString(RSBContext h) {
			object input = h.GetInput("database");
			// Null and empty database inputs both return null rather than a partial connection
			// string.
			if (input == null) return null;

			if ((String)input == "") return null;

			// An explicit provider or driver input, chosen by GetProvider, takes precedence over
			// the registry probe below.
			string driver = GetProvider(h);
			if (driver == "") {
				try {
					// Jet is assigned before the registry is touched, so if the lookup throws, Jet
					// remains the provider.
					driver = "Microsoft.Jet.OLEDB.4.0";
					// The ACE provider is preferred whenever its key exists under
					// HKEY_CLASSES_ROOT; the key is only opened and disposed, never read.
					using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey("Microsoft.ACE.OLEDB.12.0")) {
						if (rk != null) {
							driver = "Microsoft.ACE.OLEDB.12.0";
						}
					}
				}
				catch (Exception ex) { }
			}

			// The database value goes in untrimmed, unlike GetDatabasePath; for example provider
			// ACE and database sales.accdb give "Provider=Microsoft.ACE.OLEDB.12.0;Data
			// Source=sales.accdb;".
			return string.Format("Provider={0};Data Source={1};", driver, (String)input);
		}

		/// <summary>
		/// Same database input as GetOledbConnectionString, but passed through
		/// FileUtils.TrimOrEmpty.
		/// </summary>
		protected internal string GetDatabasePath(RSBContext h) {
			object input = h.GetInput("database");
			return FileUtils.TrimOrEmpty((String)input);
		}

		protected internal string GetProvider(RSBContext h) {
			// The emptiness test runs on the raw provider value, so a provider made only of spaces
			// still wins over driver before it is trimmed.
			if (!string.IsNullOrEmpty((String)h.GetInput("provider"))) {
				return FileUtils.TrimOrEmpty(h.GetInput("provider"));
			}
			else {
				return FileUtils.TrimOrEmpty(h.GetInput("driver"));
			}
		}

		/// <summary>
		/// Unlike GetUser and GetPassword, the connection value goes through FileUtils.TrimOrEmpty.
		/// </summary>
		protected internal string GetConnectionString(RSBContext h) {
			return FileUtils.TrimOrEmpty(h.GetInput("conn"));
		}

		/// <summary>
		/// The user and password values are returned as cast, untrimmed, and null when the input is
		/// absent; the transaction, feed and bloboutpath readers below work the same way.
		/// </summary>
		protected internal string GetUser(RSBContext h) {
			object input = h.GetInput("user");
			return (String)input;
		}

		protected internal string GetPassword(RSBContext h) {
			object input = h.GetInput("password");
			return (String)input;
		}

		protected internal string GetQuery(RSBContext h) {
			return FileUtils.TrimOrEmpty(h.GetInput("query"));	
		}

		protected internal string GetTransactionId(RSBContext h) {
			object input = h.GetInput("transactionid");
			return (String)input;
		}

		protected internal string GetTransactionAction(RSBContext h) {
			object input = h.GetInput("transactionaction");
			return (String)input;
		}

		protected internal string GetFeed(RSBContext h) {
			object input = h.GetInput("feed");
			return (String)input;
		}

		protected internal string GetBlobOutPath(RSBContext h) {
			object input = h.GetInput("bloboutpath");
			return (String)input;
		}

		/// <summary>
		/// Reads the returnvaluetype input and maps it through the subclass, passing h along
		/// unchanged.
		/// </summary>
		protected internal int MapReturnValueTypeFromInput(int h, RSBContext i) {	
			int returnValueType = MapReturnValueType(h, i.GetInput("returnvaluetype"));
			return returnValueType;
		}

		protected internal string GetQueryName(RSBContext h) {
			return FileUtils.TrimOrEmpty(h.GetInput("queryname"));
		}

		protected internal string GetProcedureName(RSBContext h) {
			return FileUtils.TrimOrEmpty(h.GetInput("sp"));
		}

		/// <summary>
		/// Sort entries keep their leading + or -; only surrounding spaces are removed by
		/// GetSplitInput.
		/// </summary>
		protected internal String[] GetSortColumns(RSBContext h) {
			return GetSplitInput(h, "sort");
		}

		protected internal String[] GetColumns(RSBContext h) {
			String[] cols = GetSplitInput(h, "cols");
			return cols;
		}

		/// <summary>
		/// -1 is the fallback used when maxrows is missing or empty, which RowRangeInput describes
		/// as returning all rows.
		/// </summary>
		protected internal long GetMaxRows(RSBContext h) {
			return GetLongInput(h, "maxrows", -1L);
		}

		protected internal long GetFromRow(RSBContext h) {
			return GetLongInput(h, "fromrow", 0L);
		}

		/// <summary>
		/// The input key is looked up as written, with mixed case, and defaults to false.
		/// </summary>
		protected internal bool GetNullAsEmpty(RSBContext h) {
			return GetBoolInput(h, "getNullAsEmpty", false);
		}

		protected internal bool GetPushReturn(RSBContext h) {
			return GetBoolInput(h, "pushreturn", true);
		}

		/// <summary>
		/// Falls back to true when hasreturnvalue is absent or empty, whatever default
		/// BuildReturnValueInput advertised.
		/// </summary>
		protected internal bool GetHasReturnValue(RSBContext h) {
			return GetBoolInput(h, "hasreturnvalue", true);
		}

		protected internal string GetTableName(RSBContext h) {
			string tableName = FileUtils.TrimOrEmpty(h.GetInput("table"));
			return tableName;
		}

		/// <summary>
		/// Maps returnrows to a code: YES gives 0, NO gives 1 and AUTO gives 2, compared after
		/// ToUpper so "auto" also gives 2.
		/// </summary>
		protected internal int GetReturnRows(RSBContext h) {
			object input = h.GetInput("returnrows");
			if (input != null) {
				if (((String)input).ToUpper() == "YES") {
					return 0;
				} else if (((String)input).ToUpper() == "NO") {
					return 1;
				} else if (((String)input).ToUpper() == "AUTO") {
					return 2;
				} else {
					// Any other text, including values with surrounding spaces such as " yes",
					// gives -1, as does a missing input.
					return -1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Collects the i:* attributes and replaces each type name with the integer code from
		/// MapReturnValueType, for example paramtype:City="varchar" becomes city mapped to the
		/// subclass's code for varchar.
		/// </summary>
		private ObjectTable GetTypeCodeMap(int h, string i, RSBContext t) {
			// Names and values are read untrimmed, so the type name reaches MapReturnValueType
			// exactly as entered.
			ObjectTable paramType = GetAttrDictionary(t, i, false);
			ObjectTable paramTypeConverted = new ObjectTable();
			if (paramType != null) {
				ListCursor paramNames = paramType.KeyList();
				while (paramNames.HasNext())
				{
					string paramName = (string) paramNames.Next();
					string paramTypeName = (string) paramType.Get(paramName);
					int paramTypeInt = MapReturnValueType(h, paramTypeName);
					// Keys are lowercased again here; GetAttrDictionary has already lowercased
					// them, so lookups must use lowercase names.
					paramTypeConverted.Set(paramName.ToLower(), paramTypeInt);
				}
			}
			// When no matching attributes exist the result is an empty table, never null, so
			// callers can iterate without a check.
			return paramTypeConverted;
		}

		protected internal ObjectTable GetParamTypes(int h, RSBContext i) {	
			ObjectTable temp = GetTypeCodeMap(h, "paramtype", i);

			return temp;
		}

		/// <summary>
		/// Like GetTypeCodeMap but keeps sizes as strings, with h serving as the fallback size.
		/// </summary>
		private ObjectTable GetSizeMap(int h, string i, RSBContext t) {
			ObjectTable paramType = GetAttrDictionary(t, i, false);
			ObjectTable paramTypeConverted = new ObjectTable();
			if (paramType != null) {
				ListCursor paramNames = paramType.KeyList();
				while (paramNames.HasNext()) {
					string paramName = (string) paramNames.Next();
					// Attributes whose name after the prefix is empty are skipped.
					if (!string.IsNullOrEmpty(paramName)) {
						string paramTypeName = (string) paramType.Get(paramName);
						// An empty size value is replaced by FileUtils.IntToString(h), so
						// paramsize:note="" with h=4000 stores the string form of 4000.
						if (string.IsNullOrEmpty(paramTypeName)) {
							paramTypeName = FileUtils.IntToString(h);
						}
						paramTypeConverted.Set(paramName, paramTypeName);
					}
				}
			}

			return paramTypeConverted;
		}

		/// <summary>
		/// h is the fallback size for any paramsize:* attribute left empty.
		/// </summary>
		protected internal ObjectTable GetParamSizes(int h, RSBContext i) {
			ObjectTable temp = GetSizeMap(h, "paramsize", i);
			return temp;
		}

		protected internal ObjectTable GetRecTypes(int h, RSBContext i) {
			ObjectTable temp = GetTypeCodeMap(h, "rectype", i);
			return temp;
		}
		
		protected internal ObjectTable GetNewTypes(int h, RSBContext i) {
			ObjectTable newRecordType = GetTypeCodeMap(h, "newtype", i);
			return newRecordType;
		}

		/// <summary>
		/// Falls back to 60 seconds, the default TimeoutInput describes.
		/// </summary>
		protected internal int GetTimeout(RSBContext h) {
			return GetIntInput(h, "timeout", 60);
		}

		/// <summary>
		/// inparam values are kept untrimmed, since GetAttrDictionary is called with t false; a
		/// missing set becomes an empty table.
		/// </summary>
		protected internal ObjectTable GetInParams(RSBContext h) {
			ObjectTable inparam = GetAttrDictionary(h, "inparam", false);
			if (inparam == null) {
				inparam = new ObjectTable();
			}

			// nullparams are applied after inparam, so a name listed in both ends up holding
			// NullValueMarker.
			String[] nullparams = GetSplitInput(h, "nullparams");
			if (nullparams != null) {
				for(int i = 0; i < nullparams.Length; i++) {
					// Names from nullparams are lowercased like the inparam keys of
					// GetAttrDictionary, so "ID" replaces the entry "id".
					inparam.Set(nullparams[i].ToLower(), NullValueMarker);
				}
			}
			// The result is never null, even with no inparam or nullparams inputs.
			return inparam;
		}

		protected internal String[] GetOutParams(RSBContext h) {
			String[] outparams = GetSplitInput(h, "outparams");
			return outparams;
		}

		protected internal bool GetDynamic(RSBContext h) {
			return GetBoolInput(h, "dynamic", false);
		}

		/// <summary>
		/// The record readers below trim names and values and may return null when no attributes
		/// with their prefix exist.
		/// </summary>
		protected internal ObjectTable GetNewRecord(RSBContext h) {
			ObjectTable unprocessedrec = GetAttrDictionary(h, "new", true);
			return unprocessedrec;
		}

		protected internal ObjectTable GetRecord(RSBContext h) {
			ObjectTable unprocessedrec = GetAttrDictionary(h, "rec", true);
			return unprocessedrec;
		}

		protected internal ObjectTable GetOperators(RSBContext h) {
			ObjectTable op = GetAttrDictionary(h, "op", true);
			return op;
		}
		
		protected internal ObjectTable GetMap(RSBContext h) {
			ObjectTable map = GetAttrDictionary(h, "map", true);
			return map;
		}

		/// <summary>
		/// Gathers every i:* attribute into an ObjectTable keyed by the lowercased suffix; t also
		/// trims keys and values.
		/// </summary>
		protected internal ObjectTable GetAttrDictionary(RSBContext h, string i, bool t) {
			ObjectTable objectHash = null;

			// ListAttrs is asked for full names matching the prefix pattern, such as rec:* for
			// i="rec".
			String[] attrs = h.GetInputItem().ListAttrs(i + ":*");
			// No matching attributes leaves objectHash null, so this method returns null, not an
			// empty table.
			if (attrs != null && attrs.Length > 0) {
				objectHash = new ObjectTable();
				for(int i0 = 0; i0 < attrs.Length; i0++) {
					// Skips the prefix and its colon: "rec:City" with i="rec" gives Substring(4),
					// that is "City", stored as "city".
					string pName = attrs[i0].Substring(i.Length + 1);
					object pValue = h.GetInput(attrs[i0]);
					if (t) {
						// Trimming both sides means "rec: Name " holding " Bob " is stored as name
						// mapped to "Bob".
						objectHash.Set(FileUtils.TrimOrEmpty(pName).ToLower(), FileUtils.TrimOrEmpty((String)pValue));
					} else {
						// Untrimmed branch: the value is cast straight to String and stored as is,
						// including null.
						objectHash.Set(pName.ToLower(), (String)pValue);
					}
				}
			}

			return objectHash;
		}

		/// <summary>
		/// GetParamValues and GetParamNames return parallel arrays, matched by position across the
		/// paramvalue# and paramname# inputs.
		/// </summary>
		protected internal String[] GetParamValues(RSBContext h) {
			return GetAttrValues(h, "paramvalue");
		}

		protected internal String[] GetParamNames(RSBContext h) {
			String[] paramName = GetAttrValues(h, "paramname");
			return paramName;
		}

		/// <summary>
		/// Converts each positional paramtype value to an integer code with i as the first argument
		/// to MapReturnValueType.
		/// </summary>
		protected internal int[] GetParamTypeCodes(RSBContext h, int i) {
			String[] paramType = GetAttrValues(h, "paramtype");
			// The array length equals the number of paramtype attributes; with none it is empty
			// and the loop is skipped.
			int[] typeValues = new int[paramType.Length];

			for (int i2 = 0; i2 < paramType.Length; i2++) {
				typeValues[i2] = MapReturnValueType(i, paramType[i2]);
			}
			return typeValues;
		}

		/// <summary>
		/// Reads repeated attributes named i by index, keeping the order the input item reports.
		/// </summary>
		protected internal string[] GetAttrValues(RSBContext h, string i) {
			// A count of zero yields an empty array, not null.
			int paramValueCount = h.GetInputItem().GetAttrCount(i);
			String[] paramValues = new String[paramValueCount];
			for(int i0 = 0; i0 < paramValueCount; i0++) {
				paramValues[i0] = (String) h.GetInputItem().GetAttr(i, i0);
			}
			return paramValues;
		}

		/// <summary>
		/// Splits a comma-separated input into trimmed pieces, for example "+name, -age" gives
		/// "+name" and "-age".
		/// </summary>
		protected internal string[] GetSplitInput(RSBContext h, string i)	{
			object input = h.GetInput(i);
			// Both null and empty inputs return an empty array, so callers can loop without a null
			// check.
			if (input == null) {
				return new String[0];
			}
			else if (((String)input).Equals("")) {
				return new String[0];
			}
			else {
				// Splitting is left to TextCodec.SplitSimple; each piece is then trimmed into a
				// new array of the same length.
				String[] tempArray = TextCodec.SplitSimple((String) input, ",");
				String[] orderbyArray = new String[tempArray.Length];
				for (int i0 = 0; i0 < tempArray.Length; i0++) {
					orderbyArray[i0] = ((String) tempArray[i0]).Trim();
				}
				return orderbyArray;
			}
		}

		/// <summary>
		/// Texts and attribute names used when describing and writing operation outputs.
		/// </summary>
		public const string QueryOutputText = "Output varies based upon the query.";
		public const string ProcedureOutputText = "Output varies based upon the stored procedure.";
		public const string StoredQueryOutputText = "Output varies based upon the stored query.";
		public const string ColsOutputText = "Output varies based upon the cols parameter and table definition.";
		public const string BlobPathText = "The path of blob data file.";
		public const string IsResultItemAttr = "isresultitem";
		public const string ParameterNameAttr = "parametername";
		public const string ReturnValueOutputText = "Output was the result of a return value from the procedure or function.";
		public const string OutputCursorText = "The name of the output cursor parameter.";
		public const string RowsDeletedAttr = "rowsdeleted";
		public const string RowsDeletedText = "The number of rows deleted.";
		public const string RowsInsertedAttr = "rowsinserted";
		public const string RowsInsertedText = "The number of rows inserted.";
		public const string TableAttr = "table";
		public const string TableDeleteText = "The table affected by the delete.";
		public const string TableInsertText = "The table affected by the insert.";
		public const string ColumnNameAttr = "columnname";
		public const string DataTypeAttr = "datatype";
		public const string NullableAttr = "nullable";
		public const string ColumnNameText = "The name of the column.";
		public const string DataTypeText = "The data type of the column.";
		public const string NullableText = "Indicates if the column can contain a null value.";
		public const string NameAttr = "name";
		public const string StatusAttr = "status";
		public const string TemporaryAttr = "temporary";
		public const string SchemaAttr = "schema";
		public const string CatalogAttr = "catalog";
		public const string TypeAttr = "type";
		public const string UpdateableAttr = "updateable";
		public const string DefinitionAttr = "definition";
		public const string ViewNameText = "The name of the view.";
		public const string ViewStatusText = "The current status of the view.";
		public const string ViewTemporaryText = "Indicates if this is a temporary view.";
		public const string ViewSchemaText = "The schema to which the view belongs.";
		public const string ViewCatalogText = "The catalog to which the view belongs.";
		public const string ViewUpdateableText = "Indicates if the view is updateable or not.";
		public const string ViewDefinitionText = "The definition of the view.";
		public const string TableNameText = "The name of the table.";
		public const string TableSchemaText = "The schema to which the table belongs.";
		public const string TableCatalogText = "The catalog to which the table belongs.";
		public const string TableTypeText = "The type of the table.";
		public const string TableStatusText = "The current status of the table.";
		public const string ViewTypeText = "The type of the view.";
		public const string ProcNameText = "The name of the stored procedure.";
		public const string ProcSchemaText = "The schema to which the stored procedure belongs.";
		public const string ProcCatalogText = "The catalog to which the stored procedure belongs.";
		public const string ProcTypeText = "The type of stored procedure.";
		public const string ProcStatusText = "The current status of stored procedure.";
		public const string AffectedRowsAttr = "affectedrows";
		public const string RowsUpdatedText = "The number of rows updated.";
		public const string TableUpdateText = "The table affected by the update.";
		/// <summary>
		/// Same provider names that GetOledbConnectionString writes as literals.
		/// </summary>
		public const string JetOledbProvider = "Microsoft.Jet.OLEDB.4.0";
		public const string AceOledbProvider = "Microsoft.ACE.OLEDB.12.0";
		public const string BlobPrefix = "blob/";
		public const string ProcedureAttrName = "sp";
		public const string ProcedureTag = "SP";
		public const string Colon = ":";
		/// <summary>
		/// Placeholder value GetInParams stores for each name listed in nullparams.
		/// </summary>
		public const string NullValueMarker = "__rssbusnull__";
	}
}
