/*
 * Maps generic column kinds to PostgreSQL type names for the Npgsql provider and quotes
 * identifiers with double quotes. Rename and paging SQL are built through the dialect's
 * QuoteStyle. The constructor sets an empty connection string. For parameter values, null passes
 * straight through, Boolean values go to a separate converter, and every other type falls back to
 * the base conversion.
 */
using System;
using System.Data;

namespace DbOperations
{
	internal sealed class PostgresTypeMapper : SqlDialect
	{
		internal static byte[] SchemaBytes;

		public PostgresTypeMapper()
		{
			SetConnectionString("");
		}

		public override string GetProviderName()
		{
			return "Npgsql";
		}

		public override string GetParameterPrefix()
		{
			return "@";
		}

		public override string GetDateTimeTypeName()
		{
			return "timestamp";
		}

		public override string GetTimeTypeName()
		{
			return "time";
		}

		public override string GetFloatTypeName()
		{
			return "real";
		}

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
			return "smallint";
		}

		public override string GetBitTypeName()
		{
			return "boolean";
		}

		public override string GetVarCharTypeName(int length)
		{
			return Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.e<object, object, object>("varchar(", length, ")", 'ų', 305);
		}

		public override string GetAutoIncrementClause()
		{
			// The leading space lets the clause be appended directly after a column name.
			return " SERIAL Primary Key";
		}

		public override string GetIdentifierFormat()
		{
			return "\"{0}\"";
		}

		public override string GetRenameSql(string oldName, string newName)
		{
			TextBuffer buffer = new TextBuffer();
			// Produces ALTER TABLE <old> RENAME TO <new>, with each name passed through the
			// dialect's QuoteIdentifier.
			QuoteStyle syntax = GetSyntax();
			buffer.Append("ALTER TABLE ");
			buffer.Append(syntax.QuoteIdentifier(oldName));
			buffer.Append(" RENAME TO ");
			buffer.Append(syntax.QuoteIdentifier(newName));
			return buffer.ToString();
		}

		public override bool UsesUnicodePrefix()
		{
			return true;
		}

		protected internal override SqlDialect CreateDialect()
		{
			return new PostgresTypeMapper();
		}

		public override object ConvertParameterValue(object value, DbType type)
		{
			object result;
			// Null is handled first, so neither the Boolean converter nor the base conversion ever
			// receives it.
			if (value == null)
			{
				result = null;
			}
			else if (type == DbType.Boolean)
			{
				result = DateFormat.q<object, object>(value, 1, 773, 871);
			}
			else
			{
				result = base.ConvertParameterValue(value, type);
			}
			return result;
		}

		public override string GetPagedSql(SqlStatement statement)
		{
			// The cast throws when GetSelect returns a non-null object that is not a SelectQuery;
			// a null select falls through to plain rendering.
			SelectQuery select = (SelectQuery)statement.GetSelect();
			QuoteStyle syntax = GetSyntax();
			// Clauses are added only for positive values. For example, Limit 10 and Offset 20 give
			// "<sql> LIMIT 10  OFFSET 20 ", while Limit 0 and Offset 5 give only the OFFSET part.
			// Zero or negative values on both render the statement unchanged.
			if (select != null && (select.Limit > 0 || select.Offset > 0))
			{
				TextBuffer buffer = new TextBuffer();
				buffer.Append(statement.Render(syntax));
				if (select.Limit > 0)
				{
					buffer.Append(" LIMIT ").Append((object)select.Limit).Append(" ");
				}
				if (select.Offset > 0)
				{
					buffer.Append(" OFFSET ").Append((object)select.Offset).Append(" ");
				}
				return buffer.ToString();
			}
			return statement.Render(syntax);
		}

		public override bool SupportsNationalStrings()
		{
			return false;
		}

		public override bool RequiresParameterPrefix()
		{
			return false;
		}

		public override bool SupportsTransactions()
		{
			return false;
		}
	}
}
