/*
 * Turns feed items into SQL statements on one ADO.NET connection. The constructor opens the
 * connection if it is closed and creates a single command that every later statement reuses.
 * Create builds a CREATE TABLE from the mapping that GetChildColumnName returns. The insert
 * methods write names and quoted literals inline, or bind values to positional parameters, and
 * UpdateWithoutHeaders assigns parameters by column position. Every statement goes through
 * ExecSql.
 */
using System;
using System.Collections;
using MelmeTro;
using MelmeTro.ExcelOps;
using App.Operations;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;



namespace MelmeTro.ExcelOps
{
	/// <summary>
	/// Drive Excel Table 
	/// </summary>
	public class DbCrud 
	{
		/// <summary>
		/// Max length of a written value
		/// </summary>
		public int MAX_COL_LENGTH = 250;

		/// <summary>
		/// Operation context
		/// </summary>
		private RSBContext rsbContext;
		/// <summary>
		/// Column name
		/// </summary>
		private string[] colNames;
		/// <summary>
		/// Map names
		/// </summary>
		private string[] mapNames;
		/// <summary>
		/// Parameter token
		/// </summary>
		private string paramToken;	
		/// <summary>
		/// Append Action
		/// </summary>
		private string action;
		/// <summary>
		/// DB command
		/// </summary>
		private IDbCommand dbCommand;

		/// <summary>
		/// Create DB Crud
		/// </summary>
		public DbCrud(RSBContext ctx, IDbConnection connection,  string [] colNames,
					   string [] mapNames, string paramToken, string action) 
		{
			this.rsbContext = ctx;
			this.colNames = colNames;
			this.paramToken = paramToken;
			this.action = action;
			// A connection in any state other than Closed is used as it is; a Closed one is opened
			// here, and nothing in this class closes it again.
			if (connection.State == ConnectionState.Closed)
			{
				connection.Open();
			}
			dbCommand = connection.CreateCommand();
			this.mapNames = mapNames;
		}

		/// <summary>
		/// Get child Column name
		/// </summary>
		private IDictionary<string,string> GetChildColumnName()
		{
			// Keys become the columns of the created table; values are the feed column names. A
			// feed column matches a map input when the input's value equals it ignoring case, and
			// the key is the map name minus its first four characters, the "map:" prefix. Example:
			// colNames {"title","link"} with map:Headline set to "Title" gives {Headline: title}.
			// With maps present, link is added as link→link only when action is exactly "APPEND";
			// with no map inputs at all, every column maps to itself.
			IDictionary<string,string> dict = new Dictionary<string,string>();
			bool isAnyMapped = false;
			//iterate column names
			if (colNames != null) 
			{
				for (int i = 0; i < colNames.Length;  i++)
				{
					isAnyMapped = false;
					//iterate map column name 
					for (int j = 0 ; j < mapNames.Length ; j++)
					{
						//matched exclude 'map:' prefix
						if (colNames[i].ToLower() == rsbContext.GetInput(mapNames[j]).ToLower())
						{
							isAnyMapped = true;
							string key = mapNames[j].Substring(4);
							string value = colNames[i];
							// Dictionary.Add throws on a repeated key, so two columns matching the
							// same map, or a self-mapped name equal to a map key, end the build
							// with an exception.
							dict.Add(key, value);
						}
					}
					//no map
					if (mapNames.Length == 0 || (!isAnyMapped && action == "APPEND")) 
					{
						dict.Add(colNames[i], colNames[i]);
					}
				}
			}
			return dict;
		}

		public void Create(string tableName) 
		{
			string sql = "CREATE TABLE {0} ({1})";
			string str = GenerateColDef();
			sql = string.Format(sql, tableName, str);
			ExecSql(sql);
		}

		public void InsertWithHeaders(string tableName,  RSBItem item) 
		{
			string sql = "INSERT INTO {0} ({1}) VALUES ({2})";
			string names;
			string values;
			// Names and values are written straight into the SQL text, so this path binds no
			// parameters and applies no length cut.
			GenerateName(out names, out values, item);
			sql = string.Format(sql, QuoteIdentifier(tableName), names, values);
			ExecSql(sql);
		}

		public void InsertWithoutHeaders(string tableName,  RSBItem item) 
		{
			string sql = "INSERT INTO {0} VALUES ({1})";
			string str;
			// GetColNum runs as an argument before GenerateParam starts, so its SELECT uses the
			// shared command before any parameters are added to it.
			GenerateParam(out str, item, GetColNum(tableName));
			sql = string.Format(sql,tableName,str);
			ExecSql(sql);
		}

		public void UpdateWithoutHeaders(string tableName,  RSBItem item) 
		{
			string sql = "UPDATE {0} SET {1}";
			string str;
			// The statement has no WHERE clause, so the assignments apply to every row of the
			// table.
			GenerateUpdate(out str, item);
			sql = string.Format(sql,tableName,str);
			ExecSql(sql);
		}

		/// <summary>
		/// Execute any Sql
		/// </summary>
		private void ExecSql(string sql) 
		{
			dbCommand.CommandText = sql;
			dbCommand.ExecuteNonQuery();
			// Parameters are cleared after execution so they are not bound again to the next
			// statement on the shared command.
			dbCommand.Parameters.Clear();
		}
		
		/// <summary>
		/// Get num of columns
		/// </summary>
		private int GetColNum(string tableName) 
		{
			dbCommand.CommandText = string.Format("SELECT * from {0}",tableName);
			using (IDataReader reader = dbCommand.ExecuteReader())
			{
				return reader.FieldCount;
			}
		}

		/// <summary>
		/// Add parameter
		/// </summary>
		private void AddParam(string paramName, string paramValue) 
		{
			IDbDataParameter param = dbCommand.CreateParameter();
			param.ParameterName = paramToken + paramName;
			int intValue;
			double doubleValue;
			DateTime timeValue;
			// Null or empty text binds DBNull. Otherwise the first parse that succeeds picks the
			// type: int, then double, then DateTime, else the text itself. For example, "42" binds
			// int 42, and "4.5" binds double 4.5 because the int parse fails first.
			if (!string.IsNullOrEmpty(paramValue)) 
			{
				if (int.TryParse(paramValue,out intValue)) 
				{
					param.Value = intValue;
					param.DbType = DbType.Object;
				}
				else if (double.TryParse(paramValue,out doubleValue)) 
				{
					param.Value = doubleValue;
					param.DbType = DbType.Object;
				}
				else if (DateTime.TryParse(paramValue,out timeValue)) 
				{
					param.Value = timeValue;
					param.DbType = DbType.Object;
				}
				else 
				{
					param.Value = paramValue;
					param.DbType = DbType.Object;
				}
			}
			else 
			{
				param.Value = DBNull.Value;
			}
			dbCommand.Parameters.Add(param);
		}

		/// <summary>
		/// Generate DB column definition 
		/// </summary>
		private string GenerateColDef() 
		{
			StringBuilder sb = new StringBuilder();
			IDictionary<string,string> dict = GetChildColumnName();
			int index = 0;
			foreach(KeyValuePair<string,string> kvp in dict) 
			{
				string key = kvp.Key;
				// Each key passes through ExcelCommon.sr and is typed MEMO. Separators go only
				// between entries, so two keys give "k1 MEMO , k2 MEMO", using the sr form of each
				// key.
				sb.Append(ExcelCommon.sr(key));
				sb.Append(" MEMO");
				if (index < dict.Count - 1) 
				{
					sb.Append(" , ");
				}
				index++;
			}				
			return sb.ToString();
		}

		/// <summary>
		/// Generate SQL for Insert for records that have headers
		/// </summary>
		private void GenerateName(out string names, out string values, RSBItem item) 
		{
			names = "";
			values = "";
			string [] attrNames = item.ListAttrs();
			foreach (string attrName in attrNames)
			{
				if (names.Length > 0)
				{
					names = names + ",";
					values = values+ ",";
				}
				names = names + QuoteIdentifier(attrName);
				// Each value becomes a single-quoted literal with embedded quotes doubled, so
				// O'Brien is written 'O''Brien'; a null attribute becomes ''.
				values = values +"'" + (item.GetAttr(attrName) ?? "").Replace("'", "''") + "'";
			}
		}

		/// <summary>
		/// Wrap a name in brackets, doubling any closing bracket inside it
		/// </summary>
		private static string QuoteIdentifier(string name) 
		{
			return "[" + (name ?? "").Replace("]", "]]") + "]";
		}

		/// <summary>
		/// Generate token SQL 
		/// </summary>
		void GenerateParam(out string token, RSBItem item, int numOfColumn) 
		{
			StringBuilder values = new StringBuilder();
			int numOfItem = item.GetAttrCount("value");
			// The loop runs max(numOfItem, numOfColumn) times so every table column gets a value.
			// With 3 values and 5 columns, value4 and value5 get empty text and bind DBNull.
			for (int i = 0; i < numOfItem || numOfColumn - i > 0; i++) 
			{
				if (i != 0) 
				{
					values.Append(",");
				}
				string paramName = "value" + (i + 1);
				// Only the bare token is written for each position, so values bind in order; the
				// names token+value1, token+value2… are set on the parameters but never appear in
				// the SQL.
				values.Append(paramToken);
				string paramValue = i < numOfItem ? item.GetAttr("value", i) : "";
				if (paramValue.Length > MAX_COL_LENGTH) 
				{
					// With the default 250, a 300-character value keeps its first 240 characters
					// plus " ... ", 245 characters in all. A MAX_COL_LENGTH below 10 would make
					// Substring throw.
					paramValue = paramValue.Substring(0, MAX_COL_LENGTH - 10) + " ... ";
				}
				AddParam(paramName,paramValue);
			}
			token = values.ToString();
		}

		/// <summary>
		/// Generate token SQL 
		/// </summary>
		void GenerateUpdate(out string token, RSBItem item) 
		{
			StringBuilder values = new StringBuilder();
			int numOfItem = item.GetAttrCount("value");
			for (int i = 0; i < numOfItem; i++) 
			{
				if (i != 0) 
				{
					values.Append(",");
				}
				string paramName = "value" + (i + 1);
				// Columns are addressed by position as F1, F2…, and each is assigned the token in
				// the same order as parameters value1, value2….
				values.Append("F" + (i + 1) + "=" + paramToken);
				string paramValue = item.GetAttr("value", i);
				if (paramValue.Length > MAX_COL_LENGTH) 
				{
					paramValue = paramValue.Substring(0, MAX_COL_LENGTH - 10) + " ... ";
				}
				AddParam(paramName,paramValue);
			}
			token = values.ToString();
		}
	}
}
