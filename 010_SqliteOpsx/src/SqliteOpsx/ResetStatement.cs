/*
 * Parses the tail of a RESET statement: SCHEMA CACHE sets CacheSchema, MAX CONNECTIONS n stores n,
 * and any other leading word is a syntax error.
 */
using System;

namespace SqliteOpsx
{
	public class ResetStatement : SqlSelectParser
	{
		public ResetStatement()
		{
		}

		public ResetStatement(SqlParser parser)
		{
			ParseColumn(parser);
		}

		public bool CacheSchema = false;

		/// <summary>
		/// Stays -1 unless a MAX CONNECTIONS value was parsed.
		/// </summary>
		public int MaxConnections = -1;

		public new void ParseColumn(SqlParser parser)
		{
			Token token = parser.PeekToken();
			if (DriverDescriptor.EqualsWithMask(token, "SCHEMA", 814, 808))
			{
				parser.NextToken();
				parser.ExpectKeyword("CACHE");
				CacheSchema = true;
				return;
			}
			if (!DriverDescriptor.EqualsWithMask(token, "MAX", 448, 454))
			{
				throw parser.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]", new object[] {
					token.Text
				}));
			}
			parser.NextToken();
			parser.ExpectKeyword("CONNECTIONS");
			// A failure reading or converting the number, including a non-numeric token, becomes a
			// syntax error citing that token.
			try
			{
				token = parser.NextToken();
				MaxConnections = NumberParser.f(token.Text, 704, 640);
			}
			catch (Exception)
			{
				throw parser.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]. Expected an integer value.", new object[] {
					token.Text
				}));
			}
		}

		internal static bool ContainsText(string text, string value, int key, int check)
		{
			return text.Contains(value);
		}
	}
}
