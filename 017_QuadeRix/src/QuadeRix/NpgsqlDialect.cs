/*
 * Supplies PostgreSQL type names, double-quote identifier quoting, rename SQL, LIMIT/OFFSET paging
 * and parameter conversion for the Npgsql provider. Type names are fixed strings, with numeric for
 * floats, smallint for tiny ints and a SERIAL primary key for identity columns. Rename and paged
 * SQL are assembled in a TextBuilder from parts rendered or quoted with the GetSettings quoter,
 * then turned into a string by FormatAsString.
 */
using System;
using System.Data;
namespace QuadeRix
{
	internal sealed class NpgsqlDialect : DatabaseProvider
	{
		public const string NpgsqlProviderName = "Npgsql";
		public NpgsqlDialect()
		{
			SetConnectionString("");
		}
		public override string ProviderName()
		{
			return NpgsqlProviderName as string;
		}
		public override string ParameterPrefix()
		{
			return "@" as string;
		}
		public override string DateTimeTypeName()
		{
			return "timestamp" as string;
		}
		public override string TimeTypeName()
		{
			return "time" as string;
		}
		public override string FloatTypeName()
		{
			return "numeric" as string;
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
			return "integer" as string;
		}
		public override string TinyIntTypeName()
		{
			object obj = "smallint";
			return (string)obj;
		}
		public override string BitTypeName()
		{
			return "boolean" as string;
		}
		public override string TextTypeName()
		{
			object obj = "text";
			return (string)obj;
		}
		public override string VarCharTypeName(int length)
		{
			return (string)Asn1BitString.JoinValues<object, object, object>("varchar(", length, ")", 334, 302);
		}
		public override string IdentityColumnSql()
		{
			return " SERIAL Primary Key" as string;
		}
		public override string QuoteFormat()
		{
			return "\"{0}\"" as string;
		}
		/// <summary>
		/// Produces ALTER TABLE old RENAME TO new, with each name passed through QuoteIdentifier,
		/// so qualified names are quoted piece by piece.
		/// </summary>
		public override string RenameTableSql(string oldName, string newName)
		{
			IdentifierQuoter settings = GetSettings();
			TextBuilder sql = new TextBuilder();
			sql.Append("ALTER TABLE ");
			sql.Append(settings.QuoteIdentifier(oldName));
			sql.Append(" RENAME TO ");
			sql.Append(settings.QuoteIdentifier(newName));
			return (string)EdiHelpers.FormatAsString<object>(sql, 'ʨ', 750);
		}
		public override bool SupportsBatching()
		{
			return true;
		}
		protected internal override DatabaseProvider CreateInstance()
		{
			return new NpgsqlDialect() as DatabaseProvider;
		}
		/// <summary>
		/// Null passes straight through. A Boolean parameter is replaced by what ValuesEqual
		/// returns when comparing it with the integer 1. Every other type goes to the base
		/// conversion.
		/// </summary>
		public override object ConvertParameterValue(object value, DbType dbType)
		{
			if (value == null)
			{
				return null as object;
			}
			if (dbType == DbType.Boolean)
			{
				return ConnectionFacade5.ValuesEqual<object, object>(value, (object)1, 994, 955);
			}
			return base.ConvertParameterValue(value, dbType);
		}
		/// <summary>
		/// Clauses are added only when AsSelect yields a SelectQuery with a positive limit or
		/// offset; zero or negative values add nothing and the statement is rendered as is. For
		/// example, limit 10 and offset 20 append " LIMIT 10 " and then " OFFSET 20 " after the
		/// rendered statement. A limit of 0 with offset 20 appends only the OFFSET clause.
		/// </summary>
		public override string BuildPagedQuery(SqlStatement statement)
		{
			object query = statement.AsSelect();
			object settings = GetSettings();
			if (query is SelectQuery)
			{
				SelectQuery select = (query as SelectQuery);
				if (select.limit > 0 || (select.offset > 0))
				{
					TextBuilder sql = new TextBuilder();
					sql.Append(statement.Render(settings as IdentifierQuoter));
					if (select.limit > 0)
					{
						sql.Append(" LIMIT ").Append((object)select.limit).Append(" ");
					}
					if (select.offset > 0)
					{
						sql.Append(" OFFSET ").Append((object)select.offset).Append(" ");
					}
					return (string)EdiHelpers.FormatAsString<object>(sql, 'ɭ', 555);
				}
			}
			return (string)(statement.Render(settings as IdentifierQuoter));
		}
		public override bool UsesPositionalParameters()
		{
			return false;
		}
		public override bool UsesNamedParameters()
		{
			return false;
		}
		public override bool SupportsTableRename()
		{
			return false;
		}
	}
}
