/*
 * Maps generic column kinds and parameter values onto an Access-style SQL dialect by overriding
 * SqlDialect hooks such as type names, identifier quoting, provider name and paging. CreateDialect
 * returns a fresh instance, so subclasses override it to produce their own type. Parameter
 * conversion changes only DateTime values before year 1753: they become null or raise an error,
 * depending on IsInitialized. The static helpers forward to string, Environment and Convert calls
 * and ignore their extra arguments.
 */
using System;
using System.Data;

namespace DbOperations
{
	internal class AccessTypeMapper : SqlDialect
	{
		public override string GetBigIntTypeName()
		{
			return "DOUBLE";
		}

		public override string GetDateTimeTypeName()
		{
			return "DATETIME";
		}

		public override string GetDecimalTypeName(int precision, int scale)
		{
			return "CURRENCY";
		}

		protected internal override int GetMaxPrecision()
		{
			return 31;
		}

		public override string GetFloatTypeName()
		{
			return "DOUBLE";
		}

		public override string GetIntTypeName()
		{
			return "LONG";
		}

		public override string GetTinyIntTypeName()
		{
			return "LONG";
		}

		public override string GetBitTypeName()
		{
			return "BIT";
		}

		public override string GetVarCharTypeName(int length)
		{
			// Lengths up to 255 keep a sized type, and anything longer becomes LONGTEXT. For
			// example, 255 gives VARCHAR(255) and 300 gives LONGTEXT.
			return (length <= 255) ? ("VARCHAR(" + length + ")") : "LONGTEXT";
		}

		public override string GetTimeTypeName()
		{
			return "DATETIME";
		}

		public override string GetProviderName()
		{
			return "System.Data.OleDb";
		}

		public override string GetIdentifierFormat()
		{
			return "[{0}]";
		}

		protected internal override SqlDialect CreateDialect()
		{
			return new AccessTypeMapper();
		}

		public override object ConvertParameterValue(object value, DbType type)
		{
			object result;
			// Only a DateTime with a year below 1753 is altered. For example, a date in 1700
			// becomes null when IsInitialized() is true and throws otherwise. Every other value,
			// including null, is returned unchanged.
			if (value is DateTime dateTime && dateTime.Year < 1753)
			{
				if (IsInitialized())
				{
					result = null;
				}
				else
				{
					throw Messages.Error("SQLException", "Value [{0}] does not fall within the expected range,", new object[] { value.ToString() });
				}
			}
			else
			{
				result = value;
			}
			return result;
		}

		public override bool SupportsNationalStrings()
		{
			return false;
		}

		public override bool RequiresParameterPrefix()
		{
			return true;
		}

		public override bool SupportsTransactions()
		{
			return false;
		}

		public override string GetRenameSql(string oldName, string newName)
		{
			throw DbErrors.Create(404);
		}

		public override string GetPagedSql(SqlStatement statement)
		{
			// Paging reuses the SQL Server TOP-N builder with this dialect's syntax, and the as
			// cast turns a non-string result into null.
			return SqlServerDialect.BuildTopNSql(statement, GetSyntax()) as string;
		}

		public AccessTypeMapper()
		{
		}

		internal static string FormatUpperName<T0>(T0 text, short check, char seed) where T0 : class
		{
			// The cast throws InvalidCastException when text is not a string, and a null text
			// fails at ToUpper.
			return ((string)(object)text).ToUpper();
		}

		internal static string NewLineText(int check, int seed)
		{
			return Environment.NewLine;
		}

		internal static decimal ConvertToDecimal<T0>(T0 value, int check, short seed)
		{
			return Convert.ToDecimal((object)value);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ColumnList
		{
			internal string[] Names;
		}
	}
}
