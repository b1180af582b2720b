/*
 * Reads one option through the parser: the "SCHEMA" branch sets CacheSelected, the "MAX" branch
 * parses an integer into MaxConnections, and any other token raises a syntax error quoting its
 * text.
 */
using System;

namespace QuadeRix
{
	public class SetStatement : SelectQuery2
	{
		public SetStatement()
		{
		}

		public SetStatement(SqlParser a) : this()
		{
			this.Execute(a);
		}

		public void Execute(SqlParser a)
		{
			Token wne = a.D() as Token;
			bool flag = ConnectionFacade5.ValuesEqual<object, object>(wne, "SCHEMA", 54, 111);
			if (flag)
			{
				a.v();
				a.P("CACHE");
				this.CacheSelected = true;
			}
			else
			{
				bool flag2 = ConnectionFacade5.ValuesEqual<object, object>(wne, "MAX", 962, 923);
				if (!flag2)
				{
					throw a.j(ExceptionFactory.o("Syntax error near [{0}]", new object[]
					{
						wne.Text
					}));
				}
				a.v();
				a.P("CONNECTIONS");
				try
				{
					wne = (a.v() as Token);
					// Any exception from reading or parsing this value is rethrown as a syntax
					// error naming the token.
					this.MaxConnections = NumberParser.ParseIntValue<string>(wne.Text, 239, 190);
				}
				catch (Exception)
				{
					throw a.j(ExceptionFactory.o("Syntax error near [{0}]. Expected an integer value.", new object[]
					{
						wne.Text
					}));
				}
			}
		}

		public bool CacheSelected = false;

		/// <summary>
		/// Execute leaves -1 here unless the MAX branch succeeds.
		/// </summary>
		public int MaxConnections = -1;
	}
}
