/*
 * Adapts the shared SQL dialect to SQLite. Type-name getters map abstract column types onto SQLite
 * names, capability methods return fixed answers, and parameter values are adjusted before use.
 * Statement text comes from GetColumnSql, which reparses the input into a separate copy and, if
 * asked, rewrites DATEPART calls in the select list into strftime calls. It then enforces the
 * auto-increment rules on CREATE statements and renders the copy with the dialect's syntax.
 * GetPagedSql reuses it with function conversion turned off. ColumnInfo is a plain holder of
 * per-column flags.
 */
using System;

namespace DbOperations
{
	/// <summary>
	/// SQLite Database Factory, implements SQLite-specific overrides from 
	/// the base dialect class.
	/// </summary>
	internal class SqliteTypeMapping : SqlDialect
	{
			
		public	SqliteTypeMapping()
		{
		}
		
		public override string GetProviderName()
		{
			return "Community.CsharpSqlite.SQLiteClient.SqliteConnection";
		}
		
		/// <summary>
		/// Null is returned as null, and a Time-typed value is sent as its ToString() text, so a
		/// TimeSpan of one and a half hours becomes "01:30:00"; every other value is returned
		/// unchanged.
		/// </summary>
		public override object ConvertParameterValue( object value, System.Data.DbType type )
		{
            if ((value == null))
            {
				return null;
			}
			else if (type == System.Data.DbType.Time)
			{
				return value.ToString();
			}
			else
			{
				return value;
			}
		}
		
		/// <summary>
		/// Time and date-time columns both map to the same datetime name.
		/// </summary>
		public override string GetTimeTypeName()
		{
			return "datetime";
		}
		public override string GetDateTimeTypeName()
		{
			return "datetime";
		}			
		
		public override string GetFloatTypeName()
		{
			return "double";
		}
		
		public override bool SupportsPaging()
		{
			return false;
		}
		
		public override string GetDecimalTypeName(int precision, int scale)
		{
			return "decimal";
		}
		
		/// <summary>
		/// Maximum decimal precision reported for this dialect; GetDecimalTypeName returns plain
		/// decimal whatever precision and scale it is given.
		/// </summary>
		protected internal override int GetMaxPrecision()
		{
			return 31;
		}
		
		public override string GetBigIntTypeName()
		{			
			return "bigint";
		}
		
		public override string GetIntTypeName()
		{
			return "integer";
		}			
		
		public override string GetTinyIntTypeName()
		{
			// SQLite does not support small integers, return 
			// tinyint since it will be at least 1 byte in size
			return "tinyint";
		}

		public override string GetBitTypeName()
		{
			// SQLite does not support small integers, return 
			// tinyint since it will be at least 1 byte in size
			return "tinyint";
		}

		/// <summary>
		/// Example: a length of 50 gives nvarchar(50).
		/// </summary>
		public override string GetVarCharTypeName( int length )
		{
			// nvarchar specifies unicode support
			return "nvarchar(" + ( length ) + ")";
		}		
		
		/// <summary>
		/// Format string for square-bracket quoting, so the name Orders put into {0} yields
		/// [Orders].
		/// </summary>
		public override string GetIdentifierFormat()
		{
			return "[{0}]";
		}
		

			
		/// <summary>
		/// Factory used to obtain a new, independent instance of this dialect.
		/// </summary>
		protected internal override SqlDialect CreateDialect()
		{
			return new SqliteTypeMapping();
		}
		
		/// <summary>
		/// Returns rendered SQL for the statement. When convertFunctions is true, function
		/// expressions in the select list are rewritten for SQLite first. For CREATE statements the
		/// auto-increment column is then validated and rewritten so it renders with inline PRIMARY
		/// KEY AUTOINCREMENT text.
		/// </summary>
		protected internal  string GetColumnSql(SqlStatement statement, bool convertFunctions)
		{
			// create a deep-copy since we may modify it
			SqlStatement copy = SqlStatement.Parse(statement.GetSql(), false) ;

			// Only top-level select columns are visited; functions nested inside other expressions
			// or in other clauses are left as they are.
			if ((convertFunctions == true) && ( copy as SqlStatement).GetSelect() != null)
			{
				foreach (ByteLookup column in (copy as SqlStatement).GetSelect().Columns)
				{
					if ( column is FunctionExpression)
					{
						ConvertFunction( ( FunctionExpression ) column );
					}
				}
			}

			// handle SQLite specifics with an auto-increment
			// primary key column
            if (copy.GetCreate() != null)
            {
                ColumnDefinition autoIncrementColumn = null;

                // Counts every primary key column, auto-increment or not; a key on (id, code) with
                // id auto-increment gives 2 and leads to error 409 below.
                int autoIncrementCount = 0;
                foreach (ColumnDefinition column in (copy as SqlStatement).GetCreate().Columns2)
                {
                    // An auto-increment column must be a primary key column, must be the only
                    // such column and must be typed INTEGER; otherwise error 406, 407 or 408 is
                    // thrown.
                    if (!InputHelper.IsEmpty(column.AutoIncrement))
                    {
                        if (!column.PrimaryKey)
                        {
                            throw DbErrors.Create(406);
                        }

                        if (autoIncrementColumn != null)
                        {
                            throw DbErrors.Create(407);
                        }

                        if (!NameMatcher.Matches(column.TypeName as string, "INTEGER"))
                        {
                            throw DbErrors.Create(408);
                        }

                        autoIncrementColumn = column;
                    }
                    // Primary key columns are counted for the check below.
                    if (column.PrimaryKey)
                    {
                        autoIncrementCount++;
                    }
                }

                if (autoIncrementColumn != null)
                {
                    // The auto-increment column must be the whole primary key; a key of two or
                    // more columns raises error 409.
                    if (autoIncrementCount > 1)
                    {
                        throw DbErrors.Create(409);
                    }

                    // The key flag is cleared so the renderer does not also list the column in a
                    // PRIMARY KEY(...) clause; the inline text is written in its place.
                    autoIncrementColumn.PrimaryKey = false;
                    autoIncrementColumn.AutoIncrement = "PRIMARY KEY AUTOINCREMENT";
                }
            }

			// Rendering uses the syntax object from GetSyntax(), the same one GetRenameSql uses to
			// quote names.
			return (copy as SqlStatement).Render( GetSyntax() );
		}
		
		/// <summary>
		/// Function conversion is off here, so DATEPART calls are not rewritten; the CREATE
		/// auto-increment checks still run.
		/// </summary>
		public override string GetPagedSql(SqlStatement statement)
		{
			return GetColumnSql(statement, false);
		}		
		
		private  void ConvertFunction(FunctionExpression function)
		{
			// The name is compared upper-cased, so datepart and DatePart both match; any other
			// function name is left untouched.
			if (function.Name.ToUpper().Equals ( "DATEPART"))
            {
				ConvertDatePart(function);
			}
		}

        private void ConvertDatePart(FunctionExpression function)
        {
            // Calls that do not have exactly two arguments are left unchanged.
            if (function.Arguments.GetCount() == 2)
            {
                // The first argument is the date-part keyword, lower-cased so YEAR, Year and yy
                // all compare against the literals below.
                string sFunction = function.Arguments.GetItem(0).ToString().ToLower();
                // The date expression is kept as the original argument object so it is put back
                // unchanged.
                object oParam = function.Arguments.GetItem(1);

                // An empty value means no keyword matched; quarter, for example, hits none of the
                // branches and leaves the call as it was.
                string sNew = "";
                if (sFunction.Equals("year") || sFunction.Equals("yy") || sFunction.Equals("yyyy"))
                {
                    sNew = "%Y";
                }
                else if (sFunction.Equals("month") || sFunction.Equals("mm") || sFunction.Equals("m"))
                {
                    sNew = "%m";
                }
                else if (sFunction.Equals("day") || sFunction.Equals("dd") || sFunction.Equals("d"))
                {
                    sNew = "%d";
                }
                else if (sFunction.Equals("hour") || sFunction.Equals("hh"))
                {
                    sNew = "%H";
                }
                else if (sFunction.Equals("minute") || sFunction.Equals("mi") || sFunction.Equals("n"))
                {
                    sNew = "%M";
                }
                else if (sFunction.Equals("second") || sFunction.Equals("ss") || sFunction.Equals("s"))
                {
                    sNew = "%S";
                }
                else if (sFunction.Equals("week") || sFunction.Equals("wk") || sFunction.Equals("ww"))
                {
                    sNew = "%W";
                }
                else if (sFunction.Equals("weekday") || sFunction.Equals("dw"))
                {
                    sNew = "%w";
                }


                // Example: DATEPART(month, OrderDate) becomes strftime with a string token %m
                // first and OrderDate second. SQLite's strftime returns text, so March yields "03"
                // rather than the number 3.
                if (!sNew.Equals(""))
                {
                    function.Name = "strftime";
                    function.Arguments.Clear();
                    function.Arguments.Add(new Token((string)sNew, TokenKind.String));
                    function.Arguments.Add(oParam);
                }


            }
        }
		
		
		/// <summary>
		/// The capability answers below are fixed constants: national strings, transactions and
		/// output parameters are reported as supported, parameter prefixes as not required and
		/// aliases as unsupported.
		/// </summary>
		public override bool SupportsNationalStrings()
		{
			return true;
		}
		
		public override bool RequiresParameterPrefix()
		{
			return false;
		}
		
		public override bool SupportsTransactions()
		{
			return true;
		}
		
		public override bool SupportsAliases()
		{
			return false;
		}
		
		public override bool SupportsOutputParameters()
		{
			return true;
		}
		
		/// <summary>
		/// Both the old and new names go through the syntax object's QuoteIdentifier, so they are
		/// quoted the same way around the RENAME TO clause.
		/// </summary>
		public override string GetRenameSql( string oldName, string newName )
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Append("ALTER TABLE ");
			buffer.Append( GetSyntax().QuoteIdentifier(oldName) );
			buffer.Append(" RENAME TO ");
			buffer.Append( GetSyntax().QuoteIdentifier(newName) );			
			return buffer.ToString();
		}

		/// <summary>
		/// Plain holder of one column's type name plus its key, nullability, uniqueness,
		/// auto-increment and default flags; it has no behaviour of its own.
		/// </summary>
		internal sealed class ColumnInfo
		{
			internal string TypeName;
			internal bool IsPrimaryKey;
			internal bool IsNullable;
			internal bool IsUnique;
			internal bool IsAutoIncrement;
			internal bool HasDefault;

			internal ColumnInfo()
			{
			}
		}

		/// <summary>
		/// Parsing uses the invariant culture so the result does not depend on the current thread's
		/// culture; text that is not a valid long or is out of range makes long.Parse throw.
		/// </summary>
		internal static long ToLong(string text, int reserved1, int reserved2)
		{
			return long.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
