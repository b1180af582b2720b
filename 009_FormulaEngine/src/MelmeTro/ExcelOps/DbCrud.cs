/*
 * Builds SQL against an IDbConnection to create a table and to insert or update rows from RSBItem
 * attribute values. The constructor creates one command object, which every statement reuses: each
 * method sets the command text, binds parameters either through AddParameter or directly, and runs
 * it, and Execute then clears the parameters. Column names for CREATE TABLE come from pairing
 * column names with map:* inputs. The positional value attributes used by insert and update are
 * cut to MAX_COL_LENGTH.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;

using FormulaEngine;


namespace MelmeTro.ExcelOps
{
	public class DbCrud
	{
		public int MAX_COL_LENGTH = 250;

		private RSBContext m_ctx;
		private string[] m_colNames;
		private string[] m_mapNames;
		private string m_paramToken;
		private string m_action;
		
		private IDbCommand m_insertCommand;

		public DbCrud(RSBContext ctx, IDbConnection connection, string[] colNames, string[] mapNames, string paramToken, string action)

		{
			m_ctx = ctx;
			m_colNames = colNames;
			m_mapNames = mapNames;
			m_paramToken = paramToken;
			m_action = action;
			
			// The connection is opened only if it is closed, and it is left open afterwards.
			if(connection.State == ConnectionState.Closed) connection.Open();
			m_insertCommand = connection.CreateCommand();

		}
		


		/// <summary>
		/// Maps each map: input name, minus its four-character prefix, to the column name that its
		/// input value matches case-insensitively. With no map inputs, every column maps to itself,
		/// and under APPEND an unmatched column also maps to itself. Dictionary.Add throws if two
		/// entries produce the same key.
		/// </summary>
		private IDictionary<string, string> getNameMapping()
		{
			IDictionary<string, string> map = new Dictionary<string, string>();

			bool hasMapping = false;
			if (m_colNames != null)
			{
				int i;
				for (i=0; i<m_colNames.Length; i++)
				{
					hasMapping = false;
					int j;
					for (j=0; j<m_mapNames.Length; j++)
					{
						if (m_colNames[i].ToLower() == m_ctx.GetInput(m_mapNames[j]).ToLower())
						{
							hasMapping = true;
							// remove "map:"
							string input = m_mapNames[j].Substring(4);
							string output = m_colNames[i];
							map.Add(input, output);
						}
					}
					if (m_mapNames.Length == 0 || (!hasMapping && m_action == "APPEND"))
					{
						map.Add(m_colNames[i], m_colNames[i]);
					}
				}
			}
			return map;
		}

		public void Create(string tableName)
		{
			string sql = "CREATE TABLE {0} ({1})";
			string wholeSql = sql;

			string fieldSql = GenerateSchema();
			// Each mapped key becomes a MEMO column quoted by ExcelHelper.QuoteColumnName; for
			// example, keys a and b give two MEMO columns joined by " , ".
			wholeSql = string.Format(sql, tableName, fieldSql);

			Execute(wholeSql);
		}

		public void InsertWithHeaders(string tableName, RSBItem item)
		{
			string sql = "INSERT INTO [{0}] ({1}) VALUES ({2})";

			string headers;
			string values;
			// Header names are bracket-quoted with ] doubled, and each value becomes a placeholder
			// whose parameter is added in the same order.
			GetHeadersAndValues(out headers, out values, item);

			sql = string.Format(sql, tableName, headers, values);

			Execute(sql);
		}

		public void InsertWithoutHeaders(string tableName, RSBItem item)
		{
			string sql = "INSERT INTO {0} VALUES ({1})";

			string values;
			// NumColumns runs first because it sets the same command's text; Execute later
			// replaces that text.
			GetValues(out values, item, NumColumns(tableName));

			sql = string.Format(sql, tableName, values);

			Execute(sql);
		}

		public void UpdateWithoutHeaders(string tableName, RSBItem item)
		{
			// This sets fields F1, F2 and onward from the item's value attributes, and with no
			// WHERE clause it applies to every row of the table.
			string sql = @"UPDATE {0} SET {1}";

			string values;
			GetUpdateValues(out values, item);

			sql = string.Format(sql, tableName, values);
			Execute(sql);
		}

		private void Execute(string sql)
		{
			m_insertCommand.CommandText = sql;

			
			m_insertCommand.ExecuteNonQuery();
			// Clearing the parameters after execution keeps one statement's parameters from being
			// bound to the next.
			m_insertCommand.Parameters.Clear();
		}

		private int NumColumns(string tableName){
			// The column count is the FieldCount of a SELECT *, and the reader is disposed before
			// the command is reused.
			m_insertCommand.CommandText = string.Format("SELECT * from {0}", tableName);
			using (var reader = m_insertCommand.ExecuteReader()) {
				return reader.FieldCount;
			}
		}

		/// <summary>
		/// The value is typed by trying int, then double, then DateTime under the current culture,
		/// with the string itself as the fallback. For example, "42" binds as int 42 and "4.5" as
		/// double. A null or empty value becomes DBNull, and DbType is Object in every non-empty
		/// case.
		/// </summary>
		private void AddParameter(string paramName, string paramValue)
		{
			IDbDataParameter parameter = m_insertCommand.CreateParameter();

			parameter.ParameterName = m_paramToken + paramName;

			int intValue;
			double doubleValue;
			DateTime dateTimeValue;

			if (!string.IsNullOrEmpty(paramValue))
			{
				if (int.TryParse(paramValue, out intValue))
				{
					parameter.Value = intValue;
					parameter.DbType = DbType.Object;
				}
				else if (double.TryParse(paramValue, out doubleValue))
				{
					parameter.Value = doubleValue;
					parameter.DbType = DbType.Object;
				}
				else if (DateTime.TryParse(paramValue, out dateTimeValue))
				{
					parameter.Value = dateTimeValue;
					parameter.DbType = DbType.Object;
				}
				else
				{
					parameter.Value = paramValue;
					parameter.DbType = DbType.Object;
				}
			}
			else
			{
				parameter.Value = DBNull.Value;
			}

			m_insertCommand.Parameters.Add(parameter);
		}

		private string GenerateSchema()
		{
			StringBuilder sb = new System.Text.StringBuilder();
			IDictionary<string, string> map = getNameMapping();
			int i = 0;
			foreach (KeyValuePair<string, string> de in map)
			{
				
				sb.Append(FormulaEngine.ExcelHelper.QuoteColumnName(de.Key));
				sb.Append(" MEMO");
				if (i < map.Count - 1)
				{
					sb.Append(" , ");
				}
				i++;
			}
			return sb.ToString();
		}

		private void GetHeadersAndValues(out string headers, out string values, RSBItem item)
		{
			headers 	= "";
			values 		= "";

			string[] attributes = item.ListAttrs();
			int index = 0;
			foreach (string attributeName in attributes)
			{
				bool hasComma = (headers.Length > 0);
				if (hasComma)
				{
					headers = headers + ",";
					values 	= values + ",";
				}
				index++;
				headers = headers + "[" + attributeName.Replace("]", "]]") + "]";
				values 	= values + m_paramToken;

				IDbDataParameter parameter = m_insertCommand.CreateParameter();
				// The SQL holds only the bare token, while each parameter carries the name token
				// plus valueN; both are added in attribute order.
				parameter.ParameterName = m_paramToken + "value" + index;
				parameter.Value = item.GetAttr(attributeName) ?? "";
				m_insertCommand.Parameters.Add(parameter);
			}
		}

		private void GetValues(out string values, RSBItem item, int numCols) 
		{
			StringBuilder b = new StringBuilder();
			int numAttributes = item.GetAttrCount("value");
			
			for (int i = 0; i < numAttributes; i++) 
			{
				if (i > 0) 
				{
					b.Append(",");
				}
					
				string name = "value"+(i + 1);
				b.Append(m_paramToken);
				string value = (i < numAttributes ?
						item.GetAttr("value",i) : "");

				// A value longer than 250 characters keeps its first 240 characters plus " ... ",
				// which makes 245 in all.
				if(value.Length > MAX_COL_LENGTH) {
				   value = value.Substring(0,MAX_COL_LENGTH-10) + " ... ";
				}

				AddParameter(name, value); 
			}

			// If the item has 3 values and the table has 5 columns, slots 4 and 5 are bound as
			// empty, and AddParameter turns them into DBNull.
			for (int i = numAttributes; i < numCols; i++) 
			{
				// backfill missing columns
				if (i > 0) 
				{
					b.Append(",");
				}
				string name = "value"+(i + 1);
				b.Append(m_paramToken);
				string value = "";

				AddParameter(name, value); 
			}

			values = b.ToString();

		}

		private void GetUpdateValues(out string values, RSBItem item) 
		{
			StringBuilder b = new StringBuilder();
			int numAttributes = item.GetAttrCount("value");
			
			for (int i = 0; i < numAttributes; i++) 
			{
				if (i > 0) 
				{
					b.Append(",");
				}
					
				string name = "value"+(i + 1);
				b.Append("F" + (i + 1) + "=" + m_paramToken);
				
				string value = item.GetAttr("value", i);

				if(value.Length > MAX_COL_LENGTH) {
				   value = value.Substring(0,MAX_COL_LENGTH-10) + " ... ";
				}

				AddParameter(name, value); 
			}

			values = b.ToString();

		}
	}
}
