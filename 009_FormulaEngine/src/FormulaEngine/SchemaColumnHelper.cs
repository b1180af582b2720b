/*
 * Reads per-column metadata from a result schema's schema table, where row n-1 describes column n.
 * Callers pass 1-based column numbers, and each method pre-decrements the number to get the
 * 0-based row or value index. Key and expression flags come from the IsKey and IsExpression
 * fields, and the database type comes from DataType through DataTypes.ToDbType.
 */
using System;
using System.Data;
using System.Data.Common;

namespace FormulaEngine
{
	internal sealed class SchemaColumnHelper
	{
		public static Boolean IsExpressionColumn(ResultSchema schema,int column)
		{	
			DataRow DR = schema.GetSchema().Rows[--column]; 
			bool xc = (Boolean)DR["IsExpression"];
			return xc;
		}

		public static object GetColumnValue(ResultSchema schema, int column)
		{
			return schema.GetValue(--column);
		}

		public static String GetColumnName(ResultSchema schema, int column)
		{	
			DataRow DR = schema.GetSchema().Rows[--column]; 
			return (String)DR["ColumnName"];
		}

		public static int GetColumnCount(ResultSchema schema)
		{
			return schema.GetSchema().Rows.Count;
		}

		public static Boolean IsKeyColumn(DatabaseCache cache, ResultSchema schema, int column)
		{
			DataRow DR = schema.GetSchema().Rows[--column];
			bool iskey = (bool)DR["IsKey"];

			return iskey;
		}

		public static DbType GetColumnDbType(ResultSchema schema, int column)
		{
			DataRow DR = schema.GetSchema().Rows[--column];
			Type type = (Type)DR["DataType"];
			DbType t = DataTypes.ToDbType(type);
			return t;
		}
	}
}
