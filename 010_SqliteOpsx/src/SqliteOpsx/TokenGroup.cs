/*
 * Collects several tokens into one Group-kind token with empty text and renders them as a
 * parenthesized, comma-separated list, wrapping quoted tokens in single quotes. The static helpers
 * each pass straight through to a framework call and ignore their two trailing int arguments.
 */
using System;
using System.Data;
using System.Text;
using System.Data.Common;

namespace SqliteOpsx
{
	public class TokenGroup : Token
	{
		private ItemList<Token> tokens = new ItemList<Token>();

		public TokenGroup() : base("", TokenKind.Group)
		{
		}

		public void AddToken(Token token)
		{
			this.tokens.Add(token);
		}

		public override string ToString()
		{
			SqlBuilder builder = new SqlBuilder();
			builder.Append("(");
			// For tokens a and a quoted b the result is (a,'b'); an empty group gives ().
			for (int i = 0; i < this.tokens.Count(); i++)
			{
				Token token = this.tokens.Get(i);
				if (i > 0)
				{
					builder.Append(",");
				}
				if (token.IsQuoted)
				{
					builder.Append("'").Append(token.Text).Append("'");
				}
				else
				{
					builder.Append(token.Text);
				}
			}
			builder.Append(")");
			return builder.ToString();
		}

		internal static StringBuilder RemoveRange(StringBuilder builder, int startIndex, int length, int check1, int check2)
		{
			return builder.Remove(startIndex, length);
		}

		internal static void SetParameterDirection(DbParameter parameter, ParameterDirection direction, int check1, int check2)
		{
			parameter.Direction = direction;
		}

		internal static string FormatMessage(string format, object[] args, int check1, int check2)
		{
			return string.Format(format, args);
		}

		internal static DateTime GetCurrentTime(int check1, int check2)
		{
			// Returns local time, not UTC.
			return DateTime.Now;
		}

		internal static int LastIndexOfChar(string text, char value, int check1, int check2)
		{
			// Returns -1 when the character does not occur.
			return text.LastIndexOf(value);
		}

		internal static StringBuilder AppendValue(StringBuilder builder, object value, int check1, int check2)
		{
			return builder.Append(value);
		}
	}
}
