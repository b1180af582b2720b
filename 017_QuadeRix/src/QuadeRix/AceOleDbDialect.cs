/*
 * Maps abstract column types to the SQL type names used with the ACE OLE DB provider, and adapts
 * parameter values, identifier quoting and paging for it. Each type name is a fixed string, and
 * several abstract types share one: DOUBLE serves both big integers and floats, and LONG serves
 * both int and tiny int. Paging is handed to SqlServerProvider's builder. Renaming is refused
 * outright.
 */
using System;
using System.Data;
namespace QuadeRix
{
	internal class AceOleDbDialect : DatabaseProvider
	{
		public const string AceProviderName = "Microsoft.ACE.OLEDB.12.0";
		public override string BigIntTypeName()
		{
			return "DOUBLE" as string;
		}
		public override string DateTimeTypeName()
		{
			object obj = "DATETIME";
			return (string)obj;
		}
		/// <summary>
		/// Precision and scale are ignored; every decimal maps to CURRENCY whatever its size.
		/// </summary>
		public override string DecimalTypeName(int precision, int scale)
		{
			return ("CURRENCY" as string);
		}
		protected internal override int MaxPrecision()
		{
			return 31;
		}
		public override string FloatTypeName()
		{
			return ("DOUBLE" as string);
		}
		public override string IntTypeName()
		{
			return ("LONG" as string);
		}
		public override string TinyIntTypeName()
		{
			object obj = "LONG";
			return (string)obj;
		}
		public override string BitTypeName()
		{
			object obj = "BIT";
			return (string)obj;
		}
		public override string TextTypeName()
		{
			return ("LONGTEXT" as string);
		}
		public override string VarCharTypeName(int length)
		{
			// Lengths above 255 switch to LONGTEXT, so 300 yields LONGTEXT. A length of 255 or
			// less is passed to JoinValues together with "VARCHAR(" and ")".
			if (length > 255)
			{
				return "LONGTEXT" as string;
			}
			return Asn1BitString.JoinValues<object, object, object>("VARCHAR(", length, ")", 112, 16) as string;
		}
		public override string TimeTypeName()
		{
			object obj = "DATETIME";
			return (string)obj;
		}
		public override string ProviderName()
		{
			object obj = "System.Data.OleDb";
			return (string)obj;
		}
		public override string QuoteFormat()
		{
			return "[{0}]" as string;
		}
		protected internal override DatabaseProvider CreateInstance()
		{
			return new AceOleDbDialect() as DatabaseProvider;
		}
		/// <summary>
		/// Only DateTime values are checked, and null or any other type is returned unchanged. When
		/// DateFromParts gives less than 1753, the value becomes null if IsInitialized is true;
		/// otherwise an SQLException naming the value is thrown.
		/// </summary>
		public override object ConvertParameterValue(object value, DbType dbType)
		{
			if (value is DateTime)
			{
				DateTime date = ((DateTime)value);
				if (MailClient.DateFromParts(ref date, 'β', 989) < 1753)
				{
					if (this.IsInitialized() == true)
					{
						return null as object;
					}
					object[] args = new object[1];
					args[0] = value.ToString();
					throw ExceptionFactory.Create("SQLException", "Value [{0}] does not fall within the expected range,", args);
				}
			}
			return value;
		}
		public override bool UsesPositionalParameters()
		{
			return false;
		}
		public override bool UsesNamedParameters()
		{
			return true;
		}
		public override bool SupportsTableRename()
		{
			return false;
		}
		/// <summary>
		/// Pairs with SupportsTableRename returning false; this method never returns a string.
		/// </summary>
		public override string RenameTableSql(string oldName, string newName)
		{
			throw ErrorCodes3.CreateException(404);
		}
		/// <summary>
		/// Uses this instance's quoter settings from GetSettings.
		/// </summary>
		public override string BuildPagedQuery(SqlStatement statement)
		{
			return SqlServerProvider.BuildSqlServerPagedSql(statement, GetSettings()) as string;
		}
	}
}
