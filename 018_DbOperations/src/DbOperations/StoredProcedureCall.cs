/*
 * Parses a stored-procedure call, a name and then an optional argument list, and renders it back
 * in "{CALL name(...)}" form. The constructor consumes the name first, then peeks at the next
 * token without consuming it, so the list is read only when that check passes. Each accepted
 * argument becomes an identifier token built from "@" and ParameterIndex and is stored in Columns.
 * Render writes one "?" per entry in Columns. The static helpers forward to
 * DbParameterCollection.IndexOf, DateTime.Parse, string.Replace, GetEnumerator and
 * DateTime.Millisecond.
 */
using System;
using System.Collections;
using System.Data.Common;
using MelmeTro;
namespace DbOperations
{
	public class StoredProcedureCall : SelectQuery2
	{
		public StoredProcedureCall() {}

		/// <summary>
		/// ParseName has to run first because it consumes the name token; the opening token is
		/// consumed before ParseArguments, which expects to start at the first argument.
		/// </summary>
		public StoredProcedureCall(SqlParser parser)
		{
			this.ParseName(parser);
			object next = parser.PeekToken();
			if(DateFormat.q<object, object>((Token)next, "(", 652, 750))
			{
				parser.NextToken();
				ParseArguments(parser);
			}
		}

		private void ParseName(SqlParser parser)
		{
			object name = parser.NextToken();
			if((name as Token).IsWord()) throw parser.CreateError(Messages.Format("Expected stored procedure name but statement ended prematurely.", new object[0]));
			this.EmptyToken = (Token)name;
			this.TableName = ((name as Token).Text);
		}

		/// <summary>
		/// Each pass reads one argument, then either consumes ")" and stops or consumes "," and
		/// loops again. After the list, any leftover token is a syntax error.
		/// </summary>
		private void ParseArguments(SqlParser parser)
		{
			while (true)
			{
				object token = parser.NextToken();
				if(((Token)token).IsWord())
					throw parser.CreateError(Messages.Format("Statement ended prematurely before ')'.", new object[0]));
				// An empty list, "name()", is a call without arguments.
				if(DateFormat.q<object, object>((Token)token, ")", 613, 519) && this.Columns.Count() == 0)
					break;
				// ParameterIndex is incremented after each use, so two arguments get consecutive
				// numbers n and n+1.
				if(DateFormat.q<object, object>(token as Token, Token.Placeholder, 482, 384))
					token = new Token(MelmeTro.DbOps.ListViews.ConcatToString<object, object>("@", (object)(this.ParameterIndex++), (char)49, (char)112), TokenKind.Identifier);
				else
					throw parser.CreateError(Messages.Format("Expected '?' but found: {0}."
						, new object[1]{(object)(token as Token).Text}));
				this.Columns.Add(new ByteLookup(((Token)token).Text, "", (Token)token));

				object next = parser.PeekToken();
				if(DateFormat.q<object, object>((Token)next, ")", 613, 519))
				{
					parser.NextToken();
					break;
				}
				else if(!DateFormat.q<object, object>((Token)next, ",", 923, 1017))
					throw parser.CreateError(Messages.Format("Expected ',', found '{0}'"
						, new object[1]{(object)(next as Token).Text}));
				// Consumes the comma so the next pass starts at the following argument.
				parser.NextToken();
			}
			if(parser.AtEnd() == false)
				throw parser.CreateError(Messages.Format("Syntax error near [{0}]", new object[1]{(object)((Token)parser.PeekToken()).Text}));
		}

		/// <summary>
		/// For two entries in Columns and a name p, the buffer holds "{CALL " + quoted p + "(?,
		/// ?)}". The "@" names are not written.
		/// </summary>
		public override string Render(QuoteStyle style)
		{
			TextBuffer sql = new TextBuffer();
			sql.Append("{").Append("CALL ").Append(style.QuoteIdentifier(this.TableName)).Append("(");

			int i = 0;
			while(i < this.Columns.Count())
			{
				if(i > 0) sql.Append(", ");
				sql.Append("?");
				i++;
			}

			sql.Append(")}");
			return (string)Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.P<object>(sql, 749, 'ʵ');
		}

		/// <summary>
		/// Looks up name, cast with as string, in the collection.
		/// </summary>
		internal static int IndexOfText<T0, T1>(T0 parameters, T1 name, short key1, char key2) where T0 : DbParameterCollection where T1 : class
		{
			return parameters.IndexOf(name as string);
		}

		internal static DateTime ParseDate<T0, T1>(T0 text, T1 provider, short key1, short key2) where T0 : class where T1 : IFormatProvider
		{
			return DateTime.Parse(text as string, provider);
		}

		internal static string ReplaceText<T0, T1, T2>(T0 text, T1 oldValue, T2 newValue, int key1, char key2) where T0 : class where T1 : class where T2 : class
		{
			return (text as string).Replace(oldValue as string, newValue as string);
		}

		internal static IEnumerator EnumerateItems<T0>(T0 items, short key1, int key2)
		{
			return ((IEnumerable)items).GetEnumerator();
		}

		internal static int GetMilliseconds(ref DateTime value, char key1, short key2)
		{
			return value.Millisecond;
		}
	}
}
