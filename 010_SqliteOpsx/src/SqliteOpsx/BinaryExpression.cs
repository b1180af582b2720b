/*
 * Models a comparison between two operands, each a token or a function call, that can render
 * itself as parenthesized SQL or be folded to a constant. A constructor taking a function call
 * puts an empty identifier token on that side, so neither token field is null after the chained
 * constructors run. AppendSql writes the left side, then the operator and right side only when an
 * operator is set. Evaluate may first replace a right-hand function with a value read from the
 * context. It then compares literal tokens by kind, returning a boolean, or the expression itself
 * when no result can be decided.
 */
using System;

namespace SqliteOpsx
{
	public class BinaryExpression : Criteria
	{
		public FunctionCall LeftFunction;
		public FunctionCall RightFunction;
		public Token leftToken;
		public string operatorText;
		public Token rightToken;

		public BinaryExpression()
		{
			// operatorText stays null here, so AppendSql writes only the parenthesized left
			// operand.
			leftToken = new Token("", TokenKind.Identifier);
		}

		public BinaryExpression(Token lhs, string op, FunctionCall rhs)
			: this(lhs, op, new Token("", TokenKind.Identifier))
		{
			RightFunction = rhs;
		}

		public BinaryExpression(Token lhs, string op, Token rhs)
		{
			leftToken = lhs;
			operatorText = op;
			rightToken = rhs;
		}

		public BinaryExpression(FunctionCall lhs, string op, FunctionCall rhs)
			: this(new Token("", TokenKind.Identifier), op, rhs)
		{
			LeftFunction = lhs;
		}

		public BinaryExpression(FunctionCall lhs, string op, Token rhs)
			: this(new Token("", TokenKind.Identifier), op, rhs)
		{
			LeftFunction = lhs;
		}

		public override bool IsConstant()
		{
			return true;
		}

		public override Criteria Clone()
		{
			// The token constructor leaves both function fields null, so they are copied over
			// afterwards.
			BinaryExpression copy = new BinaryExpression(leftToken, operatorText, rightToken);
			copy.RightFunction = RightFunction;
			copy.LeftFunction = LeftFunction;
			return copy;
		}

		public override void AppendSql(SqlBuilder sb, SqlParameterFormatter formatter)
		{
			sb.Append("(");
			WriteLhs(sb, formatter);

			// For example, left "a", operator "like" and right "b" gives "(a LIKE b)". With no
			// operator, only "(a)" is written.
			if (operatorText != null && operatorText.Length > 0)
			{
				// write the SQL operator
				sb.Append(" ").Append(operatorText.ToUpper()).Append(" ");

				// write the right operand
				WriteRhs(sb, rightToken, formatter);
			}
			sb.Append(")");
		}

		private void WriteLhs(SqlBuilder sb, SqlParameterFormatter formatter)
		{
			// A function call takes precedence over the token on the same side. Name or parameter
			// tokens go through Token.ToSql with the formatter, and any other token goes through
			// SqlParser.RenderToken.
			if (LeftFunction != null)
			{
				sb.Append(LeftFunction.ToSql());
			}
			else if (leftToken.IsNameOrParameter())
			{
				sb.Append(leftToken.ToSql(formatter));
			}
			else
			{
				sb.Append(SqlParser.RenderToken(leftToken, formatter));
			}
		}

		/// <summary>
		/// The token comes in as an argument, but the function-call check reads the RightFunction
		/// field.
		/// </summary>
		private void WriteRhs(SqlBuilder sb, Token token, SqlParameterFormatter formatter)
		{
			if (RightFunction != null)
			{
				sb.Append(RightFunction.ToSql());
			}
			else if (token.IsNameOrParameter())
			{
				sb.Append(token.ToSql(formatter));
			}
			else
			{
				sb.Append(SqlParser.RenderToken(token, formatter));
			}
		}

		public override object Evaluate(EvalContext context)
		{
			// This runs only for a function-kind right operand. If the context lacks that column,
			// the expression comes back unchanged. A non-null value permanently replaces the call
			// with a String token, so later AppendSql calls write the value instead of the call.
			if (context != null && RightFunction != null && RightFunction.Kind == ColumnKind.Function)
			{
				if (context.HasColumn(RightFunction) == false)
					return this;

				string v = context.Read(RightFunction);

				if (v != null)
				{
					RightFunction = null;
					rightToken.Text = v;
					rightToken.Kind = TokenKind.String;
				}
			}

			// Identifiers and other non-literal kinds cannot be folded, so the expression is
			// returned for SQL rendering.
			if (!IsComparable(leftToken) || !IsComparable(rightToken))
				return this;

			// The sentinel separates "undecided" from a real boolean result.
			object o = nullObject;

			try
			{
				// The kind test order is number, then boolean, then string. For example, Number
				// "3" against a Null token with "IS" gives Equals(3.0, sentinel), which is false.
				// With "=" it gives the sentinel, so the expression is returned.
				if (leftToken.Kind == TokenKind.Number || rightToken.Kind == TokenKind.Number)
					o = CompareNumbers(GetNumber(leftToken), GetNumber(rightToken), operatorText);
				else if (leftToken.Kind == TokenKind.Boolean || rightToken.Kind == TokenKind.Boolean)
					o = CompareBooleans(GetBoolean(leftToken), GetBoolean(rightToken), operatorText);
				else if (leftToken.Kind == TokenKind.String || rightToken.Kind == TokenKind.String)
					o = CompareStrings(GetString(leftToken), GetString(rightToken), operatorText);
			}
			catch (Exception)
			{
			}

			// A parse failure caught above also ends here, leaving the expression unfolded.
			if (o == nullObject)
				return this;
			return o;
		}

		private object GetNumber(Token token)
		{
			if (token.Kind == TokenKind.Number)
				return double.Parse(token.Text);
			return nullObject;
		}

		private object GetBoolean(Token token)
		{
			if (token.Kind == TokenKind.Boolean)
				return bool.Parse(token.Text);
			return nullObject;
		}

		private object GetString(Token token)
		{
			if (token.Kind == TokenKind.String)
				return token.Text;
			return nullObject;
		}

		private bool IsComparable(Token token)
		{
			return token.Kind == TokenKind.Number || token.Kind == TokenKind.Boolean || token.Kind == TokenKind.String || token.Kind == TokenKind.Null;
		}

		/// <summary>
		/// IS and IS NOT are checked before the sentinel test, so a comparison with a Null-kind
		/// side still yields a boolean. Boxed doubles compare by value, so 3.0 = 3.0 is true. For
		/// example, "2" &gt; "10" is false. An unrecognised operator gives the sentinel.
		/// </summary>
		private object CompareNumbers(object lhs, object rhs, string op)
		{
			if (op.Equals("IS"))
				return Equals(lhs, rhs);

			if (op.Equals("IS NOT"))
				return !Equals(lhs, rhs);

			if (lhs == nullObject || rhs == nullObject)
				return nullObject;

			double l = (double)lhs;
			double r = (double)rhs;

			if (op.Equals("="))
				return Equals(lhs, rhs);

			if (op.Equals("!="))
				return !Equals(lhs, rhs);

			if (op.Equals(">"))
				return l > r;

			if (op.Equals("<"))
				return l < r;

			if (op.Equals(">="))
				return l >= r;

			if (op.Equals("<="))
				return l <= r;

			return nullObject;
		}

		/// <summary>
		/// Only IS, IS NOT, = and != are supported. Ordering operators fall through to the
		/// sentinel.
		/// </summary>
		private object CompareBooleans(object lhs, object rhs, string op)
		{
			if (op.Equals("IS"))
				return Equals(lhs, rhs);

			if (op.Equals("IS NOT"))
				return !Equals(lhs, rhs);

			if (lhs == nullObject || rhs == nullObject)
				return nullObject;

			if (op.Equals("="))
				return Equals(lhs, rhs);

			if (op.Equals("!="))
				return !lhs.Equals(rhs);

			return nullObject;
		}

		/// <summary>
		/// Ordering uses .NET string comparison rather than numeric order. For example, "10" &lt;
		/// "9" is true and "apple" &lt; "banana" is true.
		/// </summary>
		private object CompareStrings(object lhs, object rhs, string op)
		{
			// either one is null will return false
			if (lhs == null || rhs == null)
				return false;

			if (op.Equals("IS"))
				return Equals(lhs, rhs);

			if (op.Equals("IS NOT"))
				return !Equals(lhs, rhs);

			if (lhs == nullObject || rhs == nullObject)
				return nullObject;

			string l = lhs.ToString();
			string r = rhs.ToString();

			if (op.Equals("="))
				return Equals(lhs, rhs);

			if (op.Equals("!="))
				return !Equals(lhs, rhs);

			if (op.Equals(">"))
				return string.Compare(l, r) > 0;

			if (op.Equals("<"))
				return string.Compare(l, r) < 0;

			if (op.Equals(">="))
				return l.CompareTo(r) >= 0;

			if (op.Equals("<="))
				return l.CompareTo(r) <= 0;

			return nullObject;
		}

		/// <summary>
		/// A single static instance, compared by reference only.
		/// </summary>
		private static object nullObject = new object();
	}
}
