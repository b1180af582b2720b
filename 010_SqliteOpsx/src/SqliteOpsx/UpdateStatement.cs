/*
 * Parses an UPDATE statement from its target name onward and renders it back as SQL. Two forms are
 * accepted: a parenthesized column list followed by SELECT, stored as a nested SelectStatement, or
 * a SET list of single-token assignments optionally followed by WHERE. RenderPrefix chooses its
 * output by whether the nested select was set. The static helpers forward to framework calls and
 * ignore their two int arguments.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace SqliteOpsx
{
	public class UpdateStatement : SqlSelectParser
	{
		private SelectStatement select;

		public UpdateStatement()
		{
		}

		public UpdateStatement(SqlParser parser)
		{
			this.ParseColumn(parser);
			Token token = parser.PeekToken();
			if (DriverDescriptor.EqualsWithMask(token, "(", 525, 523))
			{
				parser.NextToken();
				this.ParseResultColumns(parser, ")");
				parser.ExpectKeyword("SELECT");
				this.select = new SelectStatement(parser);
				// Target and selected columns must pair one to one; each selected column then
				// takes its target's name as alias, so with target list (a), SELECT x yields x
				// aliased as a.
				if (this.select.Columns.Count() != this.Columns.Count())
				{
					throw parser.CreateSyntaxError(ErrorFactory.Format("SQL column count does not match.", new object[0]));
				}
				for (int i = 0; i < this.Columns.Count(); i++)
				{
					// A '*' on either side, as judged by ListColumns.MatchesEnding, is refused
					// with a QueryException.
					if (MelmeTro.SqliteOps.ListColumns.MatchesEnding(this.Columns.Get(i).Name, "*", 847, 805) || MelmeTro.SqliteOps.ListColumns.MatchesEnding(this.select.Columns.Get(i).Name, "*", 57, 83))
					{
						throw ErrorFactory.Create("QueryException", "Column name '*' cannot be used for UPDATE-SELECT query.", new object[0]);
					}
					this.select.Columns.Get(i).Alias = this.Columns.Get(i).Name;
				}
			}
			else
			{
				// The SET list must end before the WHERE clause is parsed, and ReadColumnNames
				// then runs on what is left.
				this.ParseWhereCriteria(parser);
				this.ParseOptionalWhere(parser, true);
				this.ReadColumnNames(parser);
			}
		}

		protected internal override SqlSelectParser Clone()
		{
			// Returns a fresh empty statement; no parsed target, columns or select are carried
			// over.
			return new UpdateStatement();
		}

		public override string RenderPrefix(SqlParameterFormatter formatter)
		{
			SqlBuilder builder = new SqlBuilder();
			builder.Append("UPDATE ").Append(formatter.FormatParameter(this.RawText)).Append(" ");
			if (this.select != null)
			{
				builder.Append("(");
				for (int i = 0; i < this.Columns.Count(); i++)
				{
					if (i > 0)
					{
						builder.Append(",");
					}
					builder.Append(formatter.FormatParameter(this.Columns.Get(i).Name));
				}
				builder.Append(") ").Append(this.select.RenderPrefix(formatter));
			}
			else
			{
				builder.Append(" SET ");
				for (int i = 0; i < this.Columns.Count(); i++)
				{
					if (i > 0)
					{
						builder.Append(", ");
					}
					builder.Append(formatter.FormatParameter(this.Columns.Get(i).Name)).Append(" = ");
					// Names and parameters such as @0 go through ToSql; other values go through
					// SqlParser.RenderToken, so a Literal x is written as 'x'.
					if (this.Columns.Get(i).Value.IsNameOrParameter())
					{
						builder.Append(this.Columns.Get(i).Value.ToSql(formatter));
					}
					else
					{
						builder.Append(SqlParser.RenderToken(this.Columns.Get(i).Value, formatter));
					}
				}
				if (this.WhereClause != null)
				{
					builder.Append(" WHERE ");
					this.WriteWhereClause(builder, formatter);
				}
			}
			string result = builder.ToString();
			return result;
		}

		public void ParseColumn(SqlParser parser)
		{
			Token token = parser.NextToken();
			if (token.IsEmpty())
			{
				throw parser.CreateSyntaxError(ErrorFactory.Format("Expected table name but statement ended prematurely.", new object[0]));
			}
			this.LastToken = token;
			this.RawText = token.Text;
		}

		public void ParseWhereCriteria(SqlParser parser)
		{
			// Each assignment is read as exactly three tokens, the column, the token between and
			// the value, so values must be single tokens.
			parser.ExpectKeyword("SET");
			while (true)
			{
				Token column = parser.NextToken();
				Token assign = parser.NextToken();
				Token value = parser.NextToken();
				if (column.IsEmpty() || assign.IsEmpty() || value.IsEmpty())
				{
					throw parser.CreateSyntaxError(ErrorFactory.Format("Expected column=value expression but statement ended prematurely.", new object[0]));
				}
				// A '?' value becomes a numbered parameter: with NextParameterIndex at 0, SET a=?,
				// b=? produces @0 and @1 and leaves the counter at 2.
				if (DriverDescriptor.EqualsWithMask(value, Token.Placeholder, 739, 741))
				{
					string text = "@";
					int num = this.NextParameterIndex;
					this.NextParameterIndex = num + 1;
					value = new Token(text + num, TokenKind.Identifier);
				}
				this.Columns.Add(new ColumnAssignment(column.Text, "", value));
				Token next = parser.PeekToken();
				// End of input or WHERE ends the list without consuming that token; a comma is
				// consumed and another assignment follows; anything else throws.
				if (next.IsEmpty() || DriverDescriptor.EqualsWithMask(next, "WHERE", 548, 546))
				{
					break;
				}
				if (!DriverDescriptor.EqualsWithMask(next, ",", 529, 535))
				{
					throw parser.CreateSyntaxError(ErrorFactory.Format("Expected ',', found '{0}'", new object[]
					{
						next
					}));
				}
				parser.NextToken();
			}
		}

		internal static Version GetRuntimeVersion(int check1, int check2)
		{
			return Environment.Version;
		}

		internal static char[] ToCharArray(string text, int check1, int check2)
		{
			return text.ToCharArray();
		}

		internal static void SetLength(StringBuilder builder, int length, int check1, int check2)
		{
			// Shortening truncates the text; lengthening pads it with '\0' characters.
			builder.Length = length;
		}

		internal static long GetStreamLength(Stream stream, int check1, int check2)
		{
			return stream.Length;
		}

		internal static void ReleaseMonitor(object lockObject, int check1, int check2)
		{
			// The caller must hold the lock on lockObject, or Monitor.Exit throws
			// SynchronizationLockException.
			Monitor.Exit(lockObject);
		}

		internal static bool IsEmptyText(string text, int check1, int check2)
		{
			return string.IsNullOrEmpty(text);
		}

		internal static int GetLastError(int check1, int check2)
		{
			// Returns the error code from the last platform call made with SetLastError enabled.
			return Marshal.GetLastWin32Error();
		}
	}
}
