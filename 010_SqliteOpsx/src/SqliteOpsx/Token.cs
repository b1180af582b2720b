/*
 * Represents one lexical token as a kind, its text and a quoted flag, with shared sentinel tokens
 * built once in the static constructor. Comparisons go through KeywordComparer.EqualsIgnoreCase,
 * and ToSql rewrites placeholders and @-names using the formatter's prefix.
 */
using System;

namespace SqliteOpsx
{
	public class Token
	{
		public TokenKind Kind;

		public string Text;

		public bool IsQuoted;

		public static Token Empty;

		public static Token Null;

		public static Token Placeholder;

		public static Token OpenBrace;

		public static Token CloseBrace;

		static Token()
		{
			Token.Empty = new Token("", TokenKind.Identifier);
			Token.Null = new Token("NULL", TokenKind.Null);
			Token.Placeholder = new Token("?", TokenKind.Identifier);
			Token.OpenBrace = new Token("{", TokenKind.Identifier);
			Token.CloseBrace = new Token("}", TokenKind.Identifier);
		}

		public Token(string v, TokenKind a) : this(v, false, a)
		{
		}

		public Token(string v, bool a, TokenKind G)
		{
			this.Kind = G;
			this.Text = v;
			this.IsQuoted = a;
		}

		public bool IsEmpty()
		{
			return DriverDescriptor.EqualsWithMask(this, Token.Empty, 158, 152);
		}

		public override string ToString()
		{
			return this.Text;
		}

		/// <summary>
		/// Only unquoted Identifier tokens can match a keyword, so a quoted SELECT never counts as
		/// the keyword.
		/// </summary>
		public bool IsKeyword(string v)
		{
			if (this.Kind != TokenKind.Identifier || this.IsQuoted)
			{
				return false;
			}
			else
			{
				return KeywordComparer.EqualsIgnoreCase(this.Text, v);
			}
		}

		public bool IsStringLiteral(string v)
		{
			if (this.Kind != TokenKind.String || this.IsQuoted)
			{
				return false;
			}
			else
			{
				return KeywordComparer.EqualsIgnoreCase(this.Text, v);
			}
		}

		public override int GetHashCode()
		{
			return 97 * (97 * 7 + MetaStatement.GetHashOf(this.Kind, 509, 482)) + MetaStatement.GetHashOf(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(this.Text, 474, 498), 375, 360);
		}

		/// <summary>
		/// A Token matches on text compared with EqualsIgnoreCase plus equal Kind; a string matches
		/// on text alone, ignoring Kind; anything else, null included, is unequal.
		/// </summary>
		public override bool Equals(object v)
		{
			string str;
			bool flag;
			if (!(v is Token))
			{
				if (!(v is string))
				{
					flag = false;
				}
				else
				{
					str = (string)v;
					flag = KeywordComparer.EqualsIgnoreCase(this.Text, str);
				}
			}
			else
			{
				Token listColumn = (Token)v;
				flag = KeywordComparer.EqualsIgnoreCase(this.Text, listColumn.Text) & listColumn.Kind == this.Kind;
			}
			return flag;
		}

		/// <summary>
		/// True for the ? placeholder token or for an Identifier whose text starts with @.
		/// </summary>
		public bool IsNameOrParameter()
		{
			return DriverDescriptor.EqualsWithMask(this, Token.Placeholder, 502, 496) || this.Kind == TokenKind.Identifier && SelectStatement.StartsWithText(this.Text, "@", 429, 477);
		}

		/// <summary>
		/// For names and parameters the formatter's prefix is prepended, and unless
		/// UpdateStatement.IsEmptyText holds, the text first passes through NonQuery.TailOfString
		/// with offset 1; other tokens return their text unchanged.
		/// </summary>
		public string ToSql(SqlParameterFormatter v)
		{
			if (this.IsNameOrParameter())
			{
				return MelmeTro.SqliteOps.SqliteNativeIxsaRenCommand.ConcatStrings(v.GetPrefix(), !UpdateStatement.IsEmptyText(this.Text, 944, 1000) ? MelmeTro.SqliteOps.NonQuery.TailOfString(this.Text, 1, 745, 686) : this.Text, 23, 96);
			}
			else
			{
				return this.Text;
			}
		}
	}
}
