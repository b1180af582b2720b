/*
 * Adapts SQL for a SQLite ADO.NET provider: fixed type names, bracket quoting, parameter
 * conversion, table renaming and a rewrite pass before rendering. BuildPagedQuery hands every
 * statement to BuildTableDefinition. That method takes the statement found or parsed from its SQL
 * text and, when asked, turns DATEPART calls among select columns into strftime calls. It then
 * reworks a single auto-increment INTEGER primary-key column into PRIMARY KEY AUTOINCREMENT text
 * and renders the result with GetSettings. The rewrites change the parsed objects in place, so
 * they must happen before Render.
 */
using System;
using System.Data;
namespace QuadeRix
{
	internal class SqliteDialect : DatabaseProvider
	{
		public const string SqliteConnectionTypeName = "Community.CsharpSqlite.SQLiteClient.SqliteConnection";
		public SqliteDialect()
		{
		}
		public override string ProviderName()
		{
			// Returns the same text as SqliteConnectionTypeName.
			return "Community.CsharpSqlite.SQLiteClient.SqliteConnection" as string;
		}
		/// <summary>
		/// Null passes through. Time values are replaced by what FormatAsString returns for them.
		/// All other values are returned unchanged.
		/// </summary>
		public override object ConvertParameterValue(object value, DbType dbType)
		{
			if (value == null)
			{
				return null as object;
			}
			if (dbType == DbType.Time)
			{
				return EdiHelpers.FormatAsString<object>(value, 'ʾ', 760);
			}
			return value;
		}
		/// <summary>
		/// Time and date-time both map to datetime.
		/// </summary>
		public override string TimeTypeName()
		{
			return ("datetime") as string;
		}
		public override string DateTimeTypeName()
		{
			return ("datetime" as string);
		}
		public override string FloatTypeName()
		{
			return "double" as string;
		}
		public override bool SupportsSchemas()
		{
			return false;
		}
		public override string DecimalTypeName(int precision, int scale)
		{
			return "decimal" as string;
		}
		protected internal override int MaxPrecision()
		{
			return 31;
		}
		public override string BigIntTypeName()
		{
			return "bigint" as string;
		}
		public override string IntTypeName()
		{
			return ("integer" as string);
		}
		public override string TinyIntTypeName()
		{
			return "tinyint" as string;
		}
		/// <summary>
		/// Booleans share tinyint with TinyIntTypeName.
		/// </summary>
		public override string BitTypeName()
		{
			return ("tinyint" as string);
		}
		public override string TextTypeName()
		{
			return "TEXT" as string;
		}
		public override string VarCharTypeName(int length)
		{
			return Asn1BitString.JoinValues<object, object, object>("nvarchar(", length, ")", 727, 695) as string;
		}
		public override string QuoteFormat()
		{
			object obj = "[{0}]";
			return (string)obj;
		}
		protected internal override DatabaseProvider CreateInstance()
		{
			object obj = new SqliteDialect();
			return (DatabaseProvider)obj;
		}
		/// <summary>
		/// convertFunctions matters only for statements that parse to a select. BuildPagedQuery
		/// passes false, so paging never converts DATEPART.
		/// </summary>
		protected internal string BuildTableDefinition(SqlStatement statement, bool convertFunctions)
		{
			// All later edits land on this parsed object, not on the statement passed in.
			SqlStatement parsed = SqlStatement.FindOrParse(statement.GetSql(), false);
			if (convertFunctions && parsed.AsSelect() != null)
			{
				ListWrapperEnumerator<BusConnection9> e = parsed.AsSelect().columns.GetTypedEnumerator();
				try
				{
					while (e.MoveNext())
					{
						object item = e.Current;
						// Only SqlFunction column items are examined; others are skipped.
						if (item is SqlFunction)
						{
							ConvertFunction((SqlFunction)item);
						}
					}
				}
				finally
				{
					if (e != null)
					{
						((IDisposable)e).Dispose();
					}
				}
			}
			if (parsed.AsCreate() != null)
			{
				ColumnDefinition autoIncrementColumn = null;
				int primaryKeyCount = 0;
				ListWrapperEnumerator<ColumnDefinition> e2 = parsed.AsCreate().Columns.GetTypedEnumerator();
				try
				{
					while (e2.MoveNext())
					{
						ColumnDefinition column = (ColumnDefinition)(object)e2.Current;
						// A column counts as auto-increment when its AutoIncrement text is
						// non-null and GetStringLength gives above zero.
						if ((column.AutoIncrement != null) && (EncodeStream.GetStringLength<string>(column.AutoIncrement, 191, 136) > 0))
						{
							// The checks run in this order: the column must be a primary key
							// (406), it must be the first auto-increment column seen (407), and
							// its data type must equal INTEGER ignoring case (408).
							if (column.IsPrimaryKey == false)
							{
								throw ErrorCodes3.CreateException(406);
							}
							if (autoIncrementColumn != null)
							{
								throw ErrorCodes3.CreateException(407);
							}
							IConvertible typeName = column.DataType;
							if (!TextCodec.EqualsIgnoreCase(typeName as string, "INTEGER"))
							{
								throw ErrorCodes3.CreateException(408);
							}
							autoIncrementColumn = column;
						}
						// Primary keys are counted over all columns, including the auto-increment
						// one.
						if (column.IsPrimaryKey)
						{
							primaryKeyCount++;
						}
					}
				}
				finally
				{
					if (e2 != null)
					{
						((IDisposable)e2).Dispose();
					}
				}
				if (autoIncrementColumn != null)
				{
					// An auto-increment column must be the only primary key. For example, id as an
					// auto-increment primary key plus code as a primary key gives a count of 2 and
					// throws 409.
					if (primaryKeyCount > 1)
					{
						throw ErrorCodes3.CreateException(409);
					}
					// With a single key, the primary-key flag is cleared and the key is expressed
					// instead through the AutoIncrement text.
					autoIncrementColumn.IsPrimaryKey = false;
					autoIncrementColumn.AutoIncrement = "PRIMARY KEY AUTOINCREMENT";
				}
			}
			// Statements that are neither selects nor creates are rendered from the parsed form
			// with no changes.
			IComparable<string> sql = parsed.Render(GetSettings());
			return (sql as string);
		}
		public override string BuildPagedQuery(SqlStatement statement)
		{
			return BuildTableDefinition(statement, false) as string;
		}
		private void ConvertFunction(SqlFunction function)
		{
			// Only an Alias equal to "DATEPART" is converted; other functions are left untouched.
			if (function.Alias.Equals("DATEPART"))
			{
				ConvertDatePart(function);
			}
		}
		private void ConvertDatePart(SqlFunction function)
		{
			// Rewrites DATEPART(part, date) into strftime(format, date). Anything without exactly
			// two arguments is left as is.
			if (function.Arguments.CountItems() != 2)
			{
				return;
			}
			// The unit text comes from the first argument, passed through FormatAsString and then
			// EncodeValue.
			string part = TransferEventsBase.EncodeValue<string>(EdiHelpers.FormatAsString<object>(function.Arguments.GetAt(0), 'Α', 983), 'ʓ', 648) as string;
			object dateArgument = function.Arguments.GetAt(1);
			IEquatable<string> format = "";
			// Unit groups are tried in order and the first match wins. For example, "month" or "m"
			// select %m, while "mi" or "n" select %M.
			if (TextHelper2.Matches<string, string>(part, "year", 113, 70) || (TextHelper2.Matches<string, string>(part, "yy", 339, 356) || TextHelper2.Matches<string, string>(part, "yyyy", 160, 151)))
			{
				format = "%Y";
			}
			else if (TextHelper2.Matches<string, string>(part, "month", 740, 723) || (TextHelper2.Matches<string, string>(part, "mm", 137, 190) || TextHelper2.Matches<string, string>(part, "m", 262, 305)))
			{
				format = "%m";
			}
			else if (TextHelper2.Matches<string, string>(part, "day", 739, 724) || (TextHelper2.Matches<string, string>(part, "dd", 404, 419) || TextHelper2.Matches<string, string>(part, "d", 1009, 966)))
			{
				format = "%d";
			}
			else if (TextHelper2.Matches<string, string>(part, "hour", 205, 250) || TextHelper2.Matches<string, string>(part, "hh", 342, 353))
			{
				format = "%H";
			}
			else if (TextHelper2.Matches<string, string>(part, "minute", 230, 209) || (TextHelper2.Matches<string, string>(part, "mi", 18, 37) || TextHelper2.Matches<string, string>(part, "n", 223, 232)))
			{
				format = "%M";
			}
			else if (TextHelper2.Matches<string, string>(part, "second", 337, 358) || (TextHelper2.Matches<string, string>(part, "ss", 232, 223) || TextHelper2.Matches<string, string>(part, "s", 31, 40)))
			{
				format = "%S";
			}
			else if (TextHelper2.Matches<string, string>(part, "week", 659, 676) || (TextHelper2.Matches<string, string>(part, "wk", 864, 855) || part.Equals("ww")))
			{
				format = "%W";
			}
			else if (part.Equals("weekday") || part.Equals("dw"))
			{
				format = "%w";
			}
			// An unrecognised unit leaves the format empty, and the function is returned
			// unchanged.
			if (((string)format).Equals(""))
			{
				return;
			}
			// The date argument was saved before Clear so it can be re-added after the format
			// token. DATEPART(month, created) therefore becomes strftime with a %m token followed
			// by created.
			function.Alias = "strftime";
			function.Arguments.Clear();
			function.Arguments.Add(new Token(format as string, ConnectionState2.State1));
			function.Arguments.Add(dateArgument);
		}
		public override bool UsesPositionalParameters()
		{
			// SQLite parameters are positional, whereas the ACE and Npgsql dialects here return
			// false.
			return true;
		}
		public override bool UsesNamedParameters()
		{
			return false;
		}
		public override bool SupportsTableRename()
		{
			return true;
		}
		public override bool SupportsCommandBuilder()
		{
			return false;
		}
		public override bool SupportsTransactions()
		{
			return true;
		}
		/// <summary>
		/// Produces ALTER TABLE old RENAME TO new, fetching GetSettings separately for each name.
		/// </summary>
		public override string RenameTableSql(string oldName, string newName)
		{
			TextBuilder sql = new TextBuilder();
			sql.Append("ALTER TABLE ");
			sql.Append(GetSettings().QuoteIdentifier(oldName));
			sql.Append(" RENAME TO ");
			sql.Append(GetSettings().QuoteIdentifier(newName));
			return EdiHelpers.FormatAsString<object>(sql, 'ǯ', 425) as string;
		}
	}
}
