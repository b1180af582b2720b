/*
 * Parses one option clause from a SqlParser: a SCHEMA CACHE form sets CacheEnabled, a MAX
 * CONNECTIONS form stores the next token's converted value in MaxConnections, and any other
 * leading token throws an error built by parser.CreateError.
 */
namespace DbOperations {
	using System;

	public class ConstantsNz : SelectQuery2 {
		internal static int[] Limits;
		public bool CacheEnabled = false;
		/// <summary>
		/// Stays -1 unless a MAX CONNECTIONS clause is parsed.
		/// </summary>
		public int MaxConnections = -1;

		public ConstantsNz() {
		}

		public ConstantsNz(SqlParser parser) {
			this.Parse(parser);
		}

		public void Parse(SqlParser parser) {
			// Only peeked, so nothing is consumed until a branch matches.
			object token = parser.PeekToken();
			if (DateFormat.q<object, object>(token as Token, "SCHEMA", 552, 586)) {
				parser.NextToken();
				parser.ExpectKeyword("CACHE");
				this.CacheEnabled = true;
			} else {
				if (DateFormat.q<object, object>(token as Token, "MAX", 726, 692)) {
					parser.NextToken();
					parser.ExpectKeyword("CONNECTIONS");
					// Any exception from reading or converting the token is reported as an
					// integer-value syntax error.
					try {
						token = parser.NextToken();
						this.MaxConnections = CreateTableStatement.GetTextLength<string>((token as Token).Text, 631, 'ɕ');
					} catch (Exception) {
						object args;

						args = new object[1];
						string message = "Syntax error near [{0}]. Expected an integer value.";
						(args as object[])[0] = (token as Token).Text;
						throw parser.CreateError(Messages.Format(message, args as object[]));
					}
				} else {
					object args;

					args = new object[1];
					string message = "Syntax error near [{0}]";
					(args as object[])[0] = (token as Token).Text;
					throw parser.CreateError(Messages.Format(message, (object[])args));
				}
			}
		}
	}
}
