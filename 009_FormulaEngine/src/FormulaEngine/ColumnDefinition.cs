/*
 * Describes one table column by its SQL type and flags, and turns that SQL type name into a type
 * name through a shared lookup table filled on first use; an unknown SQL type raises an exception.
 */
using System;
namespace FormulaEngine {
public class ColumnDefinition { 
	public string Description = "";
	public string Name = "";
	public string SqlType = "";
	public string Suffix = "";
	public bool IsNullable = true;
	public bool IsIdentity = false;
	public bool IsPrimaryKey = false;
	/// <summary>
	/// Shared by all instances and empty until GetTypeMap first fills it.
	/// </summary>
	private static GenericTable<string, string> typeMap = new GenericTable<string, string>();

	public string GetNetType() {
		string netType = MapType(SqlType);
		return netType;
	}

	private static GenericTable<string, string> GetTypeMap() {
		GenericTable<string, string> map;
		// Once the table has entries, later calls return it without taking the lock.
		if(typeMap.CountEntries() > 0) {
			map = typeMap;
		}		
		else {
			lock(typeMap) {
				typeMap.Exchange("BIT", "bool");
				typeMap.Exchange("TINYINT", "int");
				typeMap.Exchange("SMALLINT", "int");
				typeMap.Exchange("INT", "int");
				typeMap.Exchange("INTEGER", "int");
				typeMap.Exchange("DOUBLE", "double");
				typeMap.Exchange("BIGINT", "long");
				typeMap.Exchange("FLOAT", "double");
				// NUMERIC maps to "double" while DECIMAL maps to "decimal", and TINYINT and
				// SMALLINT both map to "int".
				typeMap.Exchange("DECIMAL", "decimal");
				typeMap.Exchange("NUMERIC", "double");
				typeMap.Exchange("DATE", "datetime");
				typeMap.Exchange("TIME", "datetime");
				typeMap.Exchange("TIMESTAMP", "datetime");
				typeMap.Exchange("DATETIME", "datetime");
				typeMap.Exchange("VARCHAR", "string");
				typeMap.Exchange("TEXT", "string");
				typeMap.Exchange("NVARCHAR", "string");
			}			
			map = typeMap;
		}

		return map;
	}

	private static string MapType(string sqlType) {
		// Upper-casing makes the input case-insensitive: "nvarchar" becomes "NVARCHAR" and maps to
		// "string".
		string key = sqlType.ToUpper();
		GenericTable<string, string> map = GetTypeMap();
		string netType;
		if(map.ContainsKey(key)) {
			netType = GetTypeMap().Lookup(key);
		}		
		else {
			throw new Exception("The value [" + key + "] is not valid as a data type.");
		}

		return netType;
	}
}
 }
