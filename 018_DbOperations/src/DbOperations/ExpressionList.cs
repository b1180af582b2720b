using System;
using System.Collections;
using System.Data.Common;
using Community.CsharpSqlite.SQLiteClient;
using MelmeTro.DbOps;

namespace DbOperations {
	/// <summary>
	/// Token of kind Paren with empty text whose rendered form is built from its items, so it can
	/// stand wherever a single value token is expected.
	/// </summary>
	public class ExpressionList : Token {
		private ColumnList<Token> items = new ColumnList<Token>();
		/// <summary>
		/// 	Default constructor.
		/// </summary>
		public ExpressionList()
		: base("", TokenKind.Paren) {
		}
		/// <summary>
		/// 	Adds a new value to the list.
		/// </summary>
		/// <param name="token"> New value to add. </param>
		public void Add(Token token) {
			items.Add(token);
		}
		/// <summary>
		/// 	Formats the arguments as properly formatted arguments list
		/// 	with parenthesis and comma delimiters.  Quoted values are
		/// 	enclosed in single quotes.
		/// </summary>
		/// <returns> The arguments formatted as a single string. </returns>
		public override string ToString() {
			var args = new TextBuffer();
			args.Append("(");
			// Commas go only between items, so one item gives "(a)" and an empty list gives "()".
			for (var xi = 0; xi < items.Count(); xi++) {
				var arg = items.GetAt(xi);
				if (xi > 0) {
					args.Append(",");
				}
				// Only quoted tokens are wrapped; the text itself is written as is, so a value
				// holding a single quote is not escaped here.
				if (arg.IsQuoted) {
					args.Append("'").Append(arg.Text).Append("'");
				} else {
					args.Append(arg.Text);
				}
			}
			args.Append(")");
			var _long = args.ToString();
			return _long;
		}

		internal static int ReadOrdinal<T0, T1>(T1 reader, T0 name, short j, short k) where T0 : class where T1 : DbDataReader {
			// The name must be a string at run time; the cast through object throws
			// InvalidCastException otherwise.
			return reader.GetOrdinal((string) (object) name);
		}

		internal static object GetItemAt<T0>(T0 list, int index, short j, short k) where T0 : ArrayList {
			return list[index];
		}

		internal static bool IsDifferentValue<T0, T1>(T1 first, T0 second, int f, char i) where T0 : class where T1 : class {
			// Compares by string value, not reference, because both sides are cast to string
			// before the operator.
			return (string) (object) first != (string) (object) second;
		}

		internal static double ToDoubleFromBits(long bits, int d, char z) {
			// Reinterprets the 64 bits as an IEEE 754 double; no numeric conversion, so 1L gives
			// the smallest positive subnormal, not 1.0.
			return BitConverter.Int64BitsToDouble(bits);
		}

		internal static bool IsInfiniteValue(double value, short s, char t) {
			return double.IsInfinity(value);
		}

		internal static uint ToUnsigned<T0>(T0 value, int s, int a) {
			// Throws OverflowException for negative or too-large values and FormatException for
			// non-numeric strings.
			return Convert.ToUInt32((object) value);
		}

		internal sealed class ParseHolder {
			internal Community.CsharpSqlite.Sqlite3.Parse[] Parsers;

			internal ParseHolder() {
			}
		}

		internal static System.Text.StringBuilder q(System.Text.StringBuilder builder, string value, int reserved1, int reserved2)
		{
			return builder.Append(value);
		}
	}
}
