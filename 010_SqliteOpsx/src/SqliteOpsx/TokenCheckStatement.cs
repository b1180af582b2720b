using System;

namespace SqliteOpsx {
	/// <summary>
	/// A statement that must not be followed by any further token.
	/// </summary>
	public class TokenCheckStatement : SqlSelectParser {

		public TokenCheckStatement() {}

		/// <summary>
		/// Build object from SQL ending with statment section.
		/// </summary>
		public TokenCheckStatement(SqlParser lexer) {
			// Only an empty token, meaning end of input, passes. Any remaining text raises
			// QueryException.
			Token token = lexer.NextToken();

			if (!token.IsEmpty())
				throw ErrorFactory.Create("QueryException", "Unexpected token encountered: [{0}].", new object[] { token.Text });
		}

		internal static string GetApplicationBase(AppDomainSetup apSetup, int t0, int t1) {
			return apSetup.ApplicationBase;
		}
	} // class
} // name
