/*
 * Shared base for the DbOps operations, adding the api input description and a mapping from
 * database type names to numeric parameter-type codes.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;
using MelmeTro;
using DbOperations;

namespace MelmeTro.DbOps
{
	public class SqlDbBase : DbOpsInputBuilder
	{
		public const string INPUT_API = "<input  name=api desc='The API to use for communicating with the database.' values='OLEDB, ODBC' required='true' default='OLEDB' />";

		/// <summary>
		/// Codes returned by ConvertParamType; they are not consecutive, so 4, 6, 7 and 10 to 13
		/// are never returned here.
		/// </summary>
		private const int PARAM_TYPE_STRING = 1;
		private const int PARAM_TYPE_INT = 2;
		private const int PARAM_TYPE_DOUBLE = 3;
		private const int PARAM_TYPE_DATETIME = 5;
		private const int PARAM_TYPE_DATE = 8;
		private const int PARAM_TYPE_TIME = 9;
		private const int PARAM_TYPE_LONG = 14;

		/// <summary>
		/// Compares typeName without regard to case against fixed groups and returns the first hit,
		/// so NVARCHAR gives 1, Decimal gives 2 and TimeStamp gives 5; dbType is not consulted.
		/// </summary>
		protected internal override int ConvertParamType(int dbType, string typeName)
		{
			if(string.Compare(typeName, "String", true) == 0 
				|| string.Compare(typeName, "char", true) == 0  
				|| string.Compare(typeName, "text", true) == 0 
				|| string.Compare(typeName, "varchar", true) == 0
				|| string.Compare(typeName, "nvarchar", true) == 0
				|| string.Compare(typeName, "varchar2", true) == 0
				|| string.Compare(typeName, "nvarchar2", true) == 0)
				return PARAM_TYPE_STRING;

			if(string.Compare(typeName, "integer", true) == 0 
				|| string.Compare(typeName, "number", true) == 0 
				|| string.Compare(typeName, "int", true) == 0 
				|| string.Compare(typeName, "decimal", true) == 0
				)
				return PARAM_TYPE_INT;

			if(string.Compare(typeName, "long", true) == 0
				)
				return PARAM_TYPE_LONG;

			if(string.Compare(typeName, "double", true) == 0 
				|| string.Compare(typeName, "float", true) == 0 
				)				
				return PARAM_TYPE_DOUBLE;
        
			if(string.Compare(typeName, "datetime", true) == 0
				|| string.Compare(typeName, "timestamp", true) == 0
				)
				return PARAM_TYPE_DATETIME;

			if(string.Compare(typeName, "date", true) == 0)
				return PARAM_TYPE_DATE;

			if(string.Compare(typeName, "time", true) == 0)
				return PARAM_TYPE_TIME;

			// Any name outside these groups ends here with an exception naming the type; a null
			// name matches none of them and also ends here.
			throw new DateFormatException("DbOps doesn't support the '" + typeName + "' parameter type.");
		}
	}
}
