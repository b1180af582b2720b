/*
 * Models a function call whose arguments may be nested function expressions, column expressions
 * (ByteLookup) or raw tokens. ByteTableThree renders the call as SQL, recursing into nested
 * functions and giving CAST its own argument layout. BuildName flattens the same tree into an
 * underscore-joined name, and GetChildren returns only the expression arguments. Each instance
 * owns a TextBuffer that every render clears and refills.
 */
namespace DbOperations {
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using MelmeTro;
	using MelmeTro.DbOps;

	public class FunctionExpression : ByteLookup {

		public StringifiableArrayList Arguments;
		/// <summary>
		/// Reused by each call that renders the function, so those calls are not reentrant.
		/// </summary>
		private TextBuffer buffer;

		public FunctionExpression(string name) : base(name) {
			Arguments = new StringifiableArrayList();
			buffer = new TextBuffer();
			Kind = ExpressionKind.Function;
		}

		/// <summary>
		/// The clone gets its own buffer from the constructor and a new argument list built from
		/// Arguments, while Value refers to the same object.
		/// </summary>
		public override ByteLookup CloneExpression() {
			FunctionExpression clone;

			clone = new FunctionExpression("");

			clone.TableName = base.TableName;
			clone.Name = Name;
			clone.Alias = Alias;
			clone.Value = Value;
			clone.Arguments = new StringifiableArrayList((ICollection)Arguments);
			clone.Kind = ExpressionKind.Function;

			return clone;
		}

		public string ByteTableThree(QuoteStyle providers) {
			// The buffer is cleared first because it is reused. Nested functions render through
			// their own instance's buffer, so the recursion does not overwrite this one.
			buffer.ResetLength(0);
			buffer.Append(Name);
			buffer.Append("(");

			// CAST takes three arguments: operand, target type and length. With operand price,
			// type DECIMAL and length 10, the output is CAST(price AS DECIMAL(10)), where price is
			// quoted by providers. The parenthesised length is appended only when the check
			// against -1 fails.
			if (NameMatcher.IsEqualNoCase(Name, "CAST")) {
				ByteLookup operand = (ByteLookup)Arguments.GetItemAt(0);
				if (operand is FunctionExpression) {
					buffer.Append(((FunctionExpression)operand).ByteTableThree(providers));
				} else {
					buffer.Append(providers.QuoteIdentifier(operand.Name));
				}
				buffer.Append(" AS ").Append(Arguments.GetItemAt(1));
				if (!DateFormat.q<object, object>(Arguments.GetItemAt(2), "-1", 1007, 909)) {
					buffer.Append("(").Append(Arguments.GetItemAt(2)).Append(")");
				}
			} else {
				for (int i = 0; i < Arguments.Size(); i++) {
					if (i > 0) {
						buffer.Append(",");
					}

					object argument = Arguments.GetItemAt(i);
					if (argument is FunctionExpression) {
						buffer.Append(((FunctionExpression)argument).ByteTableThree(providers));
					} else if (argument is ByteLookup) {
						buffer.Append(providers.QuoteIdentifier(((ByteLookup)argument).Name));
					} else {
						// Anything that is not an expression is cast to Token. String tokens get
						// single quotes, quoted tokens get double quotes, and numbers and all
						// other tokens are written as is.
						Token token = (Token)argument;
						if (token.Kind == TokenKind.String) {
							buffer.Append("'" + token.Text + "'");
						} else if (token.Kind == TokenKind.Number) {
							buffer.Append(token.Text);
						} else if (token.IsQuoted) {
							buffer.Append("\"" + token.Text + "\"");
						} else {
							buffer.Append(token.Text);
						}
					}
				}
			}

			buffer.Append(")");
			return buffer.ToString();
		}

		/// <summary>
		/// Raw token arguments are left out, so ROUND(x, 2) yields only the x expression.
		/// </summary>
		public ColumnList<ByteLookup> GetChildren() {
			ColumnList<ByteLookup> children = new ColumnList<ByteLookup>();

			foreach (object argument in Arguments) {
				if (argument is ByteLookup) {
					children.Add((ByteLookup)argument);
				}
			}

			return children;
		}

		/// <summary>
		/// SUM(price) gives SUM_price and COALESCE(SUM(a), b) gives COALESCE_SUM_a_b. Token
		/// arguments add nothing, so ROUND(x, 2) gives ROUND_x.
		/// </summary>
		public static string BuildName(FunctionExpression function) {
			TextBuffer name = new TextBuffer();
			name.Append(function.Name);

			for (int i = 0; i < function.Arguments.Size(); i++) {
				object argument = function.Arguments.GetItemAt(i);
				if (argument is FunctionExpression) {
					name.Append("_" + BuildName((FunctionExpression)argument));
				} else if (argument is ByteLookup) {
					name.Append("_" + ((ByteLookup)argument).Name);
				}
			}

			return name.ToString();
		}

		/// <summary>
		/// Runs the command and returns the count from DbCommand.ExecuteNonQuery; the two int
		/// arguments are not read.
		/// </summary>
		internal static int ExecuteNonQuery<T0>(T0 command, int reserved1, int reserved2) where T0 : System.Data.Common.DbCommand
		{
			return command.ExecuteNonQuery();
		}
	}
}
