using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Web;
using shared30N;

namespace MelmeTro.oputils.sqlite
{
	public partial class SqliteDatabase
	{
		DbDataReader rs;
		int updateCount;
		DbCommand stmt;
		ParameterBuffer parameters = new ParameterBuffer();
		string connString;

		/// <summary>
		/// Use this constructor to connect to an existing database file.
		/// If the database file doesn't exist, it will be created.
		/// </summary>
		public SqliteDatabase(string fileName)
		{
			this.connString = "data source=file:" + fileName;
			this.R = new SqliteConnectionHandle(connString);
		}

		/// <summary>
		/// Returns true if the connection to the database is closed.
		/// </summary>
		public bool IsClosed()
		{
			if (R == null) {
				return true;
			}
			else {
				return ConnectionStateHelper.m(R, 758, 705) == ConnectionState.Closed;
			}
		}

		/// <summary>
		/// Opens a connection to the database.
		/// </summary>
		public void Open()
		{
			if (IsClosed()) {
				ConnectionOpener.L(R, 570, 568);
			}
		}

		/// <summary>
		/// Closes the connection to the database.
		/// </summary>
		public void Close()
		{
			if (rs != null) {
                ReaderDisposer.K(rs, 334, 373);
			}
			if (stmt != null) {
                MelmeTro.Formatters.torelativepath.K(stmt, 254, 209);
			}
			if (R != null) {
                MelmeTro.Formatters.isuserinrole.R(R, 24, 76);
				R.Dispose();
			}
		}

		/// <summary>
		/// Prepare a SQL statement for executing. 
		/// Parameters may be specified as question marks.
		/// </summary>
		public void PrepareStatement(string sql)
		{
			if (rs != null) {
                ReaderDisposer.K(rs, 721, 746);
			}
			if (stmt != null) {
                MelmeTro.Formatters.torelativepath.K(stmt, 385, 430);
			}
            ParameterBufferClearer.A(parameters, 375, 313);
			updateCount = -1;
			stmt = R.CreateCommand();
			stmt.CommandText = sql;
		}
			
		/// <summary>
		/// Executes a statement that does not return a result set.
		/// </summary>
		public void ExecuteNonQuery()
		{
			_ExecuteQuery(false);
		}

		/// <summary>
		/// Executes a statement and returns a result set.
		/// </summary>
		public void ExecuteReader()
		{
			_ExecuteQuery(true);
		}
			
		/// <summary>
		/// Adds a value to the parameter list of a prepared statement.
		/// </summary>
		public void AddParameter(object pValue)
		{
            ParameterAdder.L(parameters, pValue, 3, 98);
		}

		/// <summary>
		/// Adds a collection of values to the parameter list of a prepared statement.
		/// </summary>
		public void AddParameters(ParameterBuffer parameters)
		{
			this.parameters.AddRange(parameters);
		}

		void _ExecuteQuery(bool isQuery)
		{
			if (stmt == null) {
				return;
			}
			ErrorRaiser.S(CommandAccessor.S(stmt, 249, 135), 346, 332);
			if (rs != null) {
				ReaderDisposer.K(rs, 839, 892);
				rs = null;
			}

			updateCount = -1;

			//set up the parameters (if any)
			int parameterIndex = 1;
			for(int i=0;i<parameters.Count();i++) {
				object thisObject = parameters.at(i);
				DbParameter param = MelmeTro.BeldeVio.ListConnectors.A(stmt, 318, 289);
                ParameterNameSetter.A(param, "@p" + parameterIndex.ToString(), 623, 524);

				ParameterTypeSetter.A(param, System.Data.DbType.Object, 235, 191);
				
				ParameterValueSetter.R(param, (thisObject==null) ? System.DBNull.Value : thisObject, 944, 1001);
				ParameterCollectionAdder.A(CommandAccessor.S(stmt, 384, 510), param, 18, 78);
				parameterIndex++;
			}
			
			//and finally ... execute it
			if (isQuery) {
				rs = stmt.ExecuteReader();
			} else {
				updateCount = stmt.ExecuteNonQuery();
			}

			//remove the parameters (make it easy for them to reuse the things)
			parameters.Clear();
		}

		/// <summary>
		/// Advances the result set to the next row.
		/// Returns false if there are no more rows in the result set.
		/// </summary>
		public bool Next()
		{
			if (rs == null) {
			    return false;
			}
			else {
		        return rs.Read();
			}
		}

		/// <summary>
		/// Returns the number of columns in the current result set.
		/// </summary>
		public int GetColumnCount()
		{
			if (rs == null) {
                throw new InvalidOperationException("No result set is currently available.");
			}
			return ColumnCounter.KK(rs, 314, 261);
		}

		/// <summary>
		/// Returns the name of a column in the result set.  Numbering
		/// starts at 0.
		/// </summary>
		public string GetColumnName(int column)
		{
			if (rs == null) {
                throw new InvalidOperationException("No result set is currently available.");
			}
			return ColumnNameReader.S(rs, column, 794, 774);
		}

		/// <summary>
		/// Returns the update count (-1 for a query).
		/// </summary>
		public int GetUpdateCount()
		{
			return updateCount;
		}

		/// <summary>
		/// Returns the value from the result set as an object.
		/// </summary>
		public object GetValue(int column)
		{
			if (rs == null) {
                throw new InvalidOperationException("No result set is currently available.");
			}
			return MelmeTro.FeedOps.Common.K(rs, column, 959, 949);
		}
		
		/// <summary>
		/// Returns a value from the result set as an string.
		/// </summary>
		public string GetString(int column)
		{
			if (rs == null) {
                throw new InvalidOperationException("No result set is currently available.");
			}
			return StringColumnReader.K(rs, column, 251, 239);
		}

		/// <summary>
		/// Returns a value from the result set as an int.
		/// </summary>
		public int GetInt(int column)
		{
			if (rs == null) {
                throw new InvalidOperationException("No result set is currently available.");
			}
			return IntColumnReader.F(rs, column, 353, 367);
		}

		/// <summary>
		/// Returns a value from the result set as a double.
		/// </summary>
		public double GetDouble(int column)
		{
			if (rs == null) {
                throw new InvalidOperationException("No result set is currently available.");
			}
			return MelmeTro.BeldeVio.VerifyScript.S(rs, column, 556, 544);
		}

		internal static HttpCookieCollection GetCookies(HttpRequest request, int key1, int key2)
		{
			return request.Cookies;
		}

		internal static Assembly LoadAssembly(AssemblyName name, int key1, int key2)
		{
			return Assembly.Load(name);
		}

		internal static bool ParseBool(string value, int key1, int key2)
		{
			return DortaRo.GetAsBool(value);
		}

		internal static int GetCount(SortedList list, int key1, int key2)
		{
			return list.Count;
		}

		internal static void AddEntry(SortedList list, object entryKey, object entryValue, int key1, int key2)
		{
			list.Add(entryKey, entryValue);
		}

		internal static DbParameter GetParameterAt(DbParameterCollection collection, int index, int key1, int key2)
		{
			return collection[index];
		}

		internal static string FormatDouble(double value, int key1, int key2)
		{
			return Convert.ToString(value);
		}
	}
}
