/*
 * Defines the SQL statement and expression nodes that are parsed from tokens and rendered back to
 * SQL text, using an IdentifierQuoter to quote names. SqlFunction holds a function call whose
 * argument list mixes nested functions, column nodes and literal tokens; it renders them, lists
 * the node arguments and builds a key from the call's shape. The SelectQuery2 subclasses each read
 * their own clauses from a SqlParser in the constructor, keep the table in delimiter and hint, and
 * rebuild their statement in BuildSql. CreateEmpty returns a fresh instance of the same class, and
 * ParameterBinding pairs a parameter name with an optional column token.
 */
using System;
using System.Runtime.InteropServices;
using SecHandle = nsoftware.Sys.Internal.Public.SecHandle;

namespace QuadeRix
{
	public class SqlFunction : BusConnection9
	{
		/// <summary>The version of an operating system; the last two arguments are not used.</summary>
		internal static System.Version GetVersion<T0>(T0 os, int key1, int key2) where T0 : class
		{
			return ((System.OperatingSystem)(object)os).Version;
		}

		/// <summary>
		/// Each item is a nested SqlFunction, another BusConnection9 node or a Token; ToSql and
		/// BuildParameterKey branch on that type.
		/// </summary>
		public UntypedList Arguments = new UntypedList();
		/// <summary>
		/// Per-instance buffer that ToSql clears and reuses on every call; nested functions render
		/// through their own buffers.
		/// </summary>
		private TextBuilder builder = new TextBuilder();

		public SqlFunction(string s) : base(s)
		{
			Security = TraceLevel.Level2;
		}

		/// <summary>
		/// Builds a new SqlFunction that shares alias, address, path and transport, takes a new
		/// list built from the arguments, and sets the same security level as the constructor.
		/// </summary>
		public override BusConnection9 Clone()
		{
			BusConnection9 that = new SqlFunction("");
			(that as SqlFunction).Address = Address;
			(that as SqlFunction).Alias = this.Alias;
			(that as SqlFunction).Path = base.Path;
			(that as SqlFunction).Transport = this.Transport;
			(that as SqlFunction).Arguments = new UntypedList(this.Arguments);
			(that as SqlFunction).Security = TraceLevel.Level2; // Overrides!
			return that;
		}

		public string ToText()
		{
			return ToSql(IdentifierQuoter.BracketQuoter);
		}

		/// <summary>
		/// Writes Alias followed by the arguments in parentheses. For example, SUM over column a
		/// and number token 2 gives SUM(&lt;a quoted by o&gt;,2), with no space after the comma.
		/// </summary>
		public string ToSql(IdentifierQuoter o)
		{
			builder.SetLength(0); // Clear()
			builder.Append(Alias);
			builder.Append("(");
			// CAST has a fixed layout instead of a comma list: argument 0 is the value, argument 1
			// the target type and argument 2 an optional length.
			var cast = TextCodec.EqualsIgnoreCase(Alias, "CAST");

			if (cast)
			{
				var v0 = (BusConnection9) Arguments.PeekAt(0);
				if (v0 is SqlFunction)
				{
					builder.Append((v0 as SqlFunction).ToSql(o));
				}
				else
				{
					builder.Append(o.QuoteIdentifier(v0.Alias));
				}
				builder.Append(" AS ").Append(Arguments.PeekAt(1));
				// A length of "-1" means none. CAST(x AS VARCHAR(10)) keeps the parentheses, while
				// a length of "-1" gives CAST(x AS INT).
				if (!object.Equals(Arguments.PeekAt(2), "-1"))
				{
					builder.Append("(").Append(Arguments.PeekAt(2)).Append(")");
				}
			}
			else
			{
				for (var i = 0; i < Arguments.CountItems(); i++)
				{
					if (i > 0)
					{
						builder.Append(",");
					}

					var o1 = Arguments.PeekAt(i);
					// SqlFunction is checked before BusConnection9 so that nested calls are
					// rendered in full rather than quoted by their alias.
					if (o1 is SqlFunction)
					{
						var v1 = (SqlFunction) o1;
						builder.Append(v1.ToSql(o));
					}
					else if (o1 is BusConnection9)
					{
						var v2 = (BusConnection9) o1;
						builder.Append(o.QuoteIdentifier(v2.Alias));
					}
					else
					{
						// Any item that is not a node is cast to Token, so any other type would
						// throw InvalidCastException here.
						var v3 = (Token) o1;
						if (v3.Kind == ConnectionState2.State1)
						{
							builder.Append(string.Concat("'", v3.Text, "'")); // String literal
						}
						else if (v3.Kind == ConnectionState2.State2)
						{
							builder.Append(v3.Text); // Number literal
						}
						else if (v3.Quoted)
						{
							builder.Append(string.Concat("\"", v3.Text, "\""));
						}
						else
						{
							builder.Append(v3.Text);
						}
					}
				}
			}

			builder.Append(")");
			return builder.ToString();
		}

		/// <summary>
		/// Keeps only node arguments, including nested SqlFunction calls, and drops literal tokens.
		/// </summary>
		public ListWrapper<BusConnection9> GetArgumentNodes()
		{
			ListWrapper<BusConnection9> v = new ListWrapper<BusConnection9>();
			foreach (var o in Arguments)
			{
				if (o is BusConnection9)
				{
					v.Add((BusConnection9) o);
				}
			}

			return v;
		}

		/// <summary>
		/// Joins Alias with an underscore-prefixed part for each node argument and recurses into
		/// nested calls. For example, UPPER(TRIM(name)) gives UPPER_TRIM_name, and ROUND(price, 2)
		/// gives ROUND_price, so calls that differ only in literals share a key.
		/// </summary>
		public static string BuildParameterKey(SqlFunction function)
		{
			var sb = new TextBuilder();
			sb.Append(function.Alias);
			for (var i = 0; i < function.Arguments.CountItems(); i++)
			{
				var o = function.Arguments.PeekAt(i);
				if (o is SqlFunction)
				{
					sb.Append(string.Concat("_", BuildParameterKey((SqlFunction) o)));
				}
				else if (o is BusConnection9)
				{
					sb.Append(string.Concat("_", ((BusConnection9) o).Alias));
				}
				// No deep parse for anything else, it will just be a literal or a number.
			}

			return sb.ToString();
		}

		internal static System.Version y<T0>(T0 system, int key1, int key2) where T0 : class
		{
			return ((System.OperatingSystem)(object)system).Version;
		}
	}
}

namespace QuadeRix
{
	public class DeletedRecordsQuery : SelectQuery2
	{
		public DeletedRecordsQuery()
		{
		}

		/// <summary>
		/// Reads FROM, then the table name, then an optional WHERE condition.
		/// </summary>
		public DeletedRecordsQuery(SqlParser o)
		{
			o.P("FROM");
			ParseTableName(o);
			ParseWhereClause(o);
		}

		private void ParseWhereClause(SqlParser o)
		{
			// An empty token marks the end of the statement, so where stays null and BuildSql
			// leaves out the WHERE clause.
			var v = o.D();
			if (((Token) v).IsEmpty())
			{
				return;
			} // End of statement

			o.P("WHERE");
			where = ParseCriteria(o);
		}

		private void ParseTableName(SqlParser o)
		{
			// The token from D is checked before v is called to move past it, so a missing name or
			// a bare WHERE is reported instead of being taken as the table.
			var token = o.D() as Token;
			if (token.IsEmpty())
			{
				throw o.j(ExceptionFactory.o("Expected table name but statement ended prematurely."));
			}

			if (object.Equals(token, "WHERE"))
			{
				throw o.j(ExceptionFactory.o("Expected table name before WHERE keyword."));
			}

			// The token goes in delimiter and its text in hint; BuildSql quotes hint.
			delimiter = token;
			hint = token.Text;
			o.v();
		}

		protected internal override SelectQuery2 CreateEmpty()
		{
			var v = new DeletedRecordsQuery();
			return v;
		}

		public override string BuildSql(IdentifierQuoter o)
		{
			var sb = new TextBuilder();
			sb.Append("GETDELETED FROM ").Append(o.QuoteIdentifier(hint));
			if (where != null)
			{
				sb.Append(" WHERE ");
				where.AppendTo(sb, o);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns the request's PathInfo. A non-HttpRequest argument becomes null through the
		/// as-cast, so reading the property throws.
		/// </summary>
		internal static string k<T0>(T0 request, int key1, int key2) where T0 : class
		{
			return (request as System.Web.HttpRequest).PathInfo;
		}
	}
}

namespace QuadeRix
{
	public class InsertStatement : SelectQuery2
	{
		/// <summary>
		/// Written first by BuildSql, so subclasses can change the leading keyword.
		/// </summary>
		protected internal string Keyword = "INSERT";
		/// <summary>
		/// Holds the SELECT of an INSERT ... SELECT; Handler stays null for VALUES and DEFAULT
		/// VALUES inserts.
		/// </summary>
		private MailConnection.Holder selectSource = new MailConnection.Holder();

		public InsertStatement()
		{
		}

		/// <summary>
		/// Parses INTO table, then DEFAULT VALUES or a column list, then a SELECT source or a
		/// VALUES list.
		/// </summary>
		public InsertStatement(SqlParser o)
		{
			ParseInto(o);
			if (!ParseDefaultValues(o))
			{
				ParseColumnList(o);
			}

			var oqH = o.D();
			if (object.Equals(oqH as Token, "SELECT")) // Used for INSERT-SELECT
			{
				o.v(); // Now that we have statement, read past it in original expression.
				selectSource.Handler = new SelectQuery(o);
				// Target columns and select columns pair by position. For example, INSERT INTO t
				// (a, b) SELECT x, y sets the Path of x to a and of y to b, and a two-to-one
				// column count throws.
				if (selectSource.Handler.columns.GetItemCount() != columns.GetItemCount())
				{
					throw o.j(ExceptionFactory.o("SQL column count does not match."));
				}

				for (var h = 0; h < columns.GetItemCount(); h++)
				{
					if (columns.GetAt(h).Alias == "*" || selectSource.Handler.columns.GetAt(h).Alias == "*")
					{
						throw ExceptionFactory.j("QueryException", "Column name '*' cannot be used for INSERT-SELECT query.");
					}

					selectSource.Handler.columns.GetAt(h).Path = columns.GetAt(h).Alias;
				}
			}
			else
			{
				// distinct is set by ParseDefaultValues; in that case there is no VALUES clause to
				// read.
				if (!distinct)
				{
					ParseValues(o);
				}
				RecordColumnNames(o);
			}
		}

		protected internal override SelectQuery2 CreateEmpty()
		{
			var n = new InsertStatement();
			return n;
		}

		public override string BuildSql(IdentifierQuoter o)
		{
			var sb = new TextBuilder();
			sb.Append(Keyword).Append(" INTO ").Append(o.QuoteIdentifier(hint));
			if (columns.GetItemCount() > 0)
			{
				sb.Append(" (");
				for (var i = 0; i < columns.GetItemCount(); i++)
				{
					if (i > 0)
					{
						sb.Append(", ");
					}

					sb.Append(o.QuoteIdentifier(columns.GetAt(i).Alias));
				}

				sb.Append(")");
			}

			// A SELECT source takes priority; otherwise distinct gives DEFAULT VALUES, and with no
			// columns at all nothing follows the table name.
			if (selectSource.Handler != null) // INSERT INTO... SELECT
			{
				sb.Append(" ").Append(selectSource.Handler.BuildSql(o));
			}
			else
			{
				if (distinct) // Default values
				{
					sb.Append(" DEFAULT VALUES");
				}
				else if (columns.GetItemCount() > 0)
				{
					sb.Append(" VALUES (");
					for (var i = 0; i < columns.GetItemCount(); i++)
					{
						if (i > 0)
						{
							sb.Append(", ");
						}

						// Parameter values such as @0 are written through Resolve; other tokens
						// are formatted by SqlParser.P.
						if (columns.GetAt(i).Transport.IsParameter())
						{
							sb.Append(columns.GetAt(i).Transport.Resolve(o));
						}
						else
						{
							sb.Append(SqlParser.P(columns.GetAt(i).Transport, o));
						}
					}

					sb.Append(")");
				}
			}

			return sb.ToString();
		}

		public void ParseInto(SqlParser o)
		{
			// Unlike ParseTableName, this takes the table token with v directly and checks only
			// for an empty token.
			o.P("INTO");
			var v = o.v() as Token;
			if (v.IsEmpty())
			{
				throw o.j(ExceptionFactory.o("Expected table name but statement ended prematurely."));
			}

			delimiter = v;
			hint = v.Text;
		}

		/// <summary>
		/// Returns true and sets distinct after consuming DEFAULT VALUES, which tells the
		/// constructor to skip the column list. It returns false without consuming anything
		/// otherwise.
		/// </summary>
		public bool ParseDefaultValues(SqlParser o)
		{
			var wNV = o.D();
			if (object.Equals(wNV as Token, "DEFAULT"))
			{
				o.v();
				o.P("VALUES");
				distinct = true;
				return true;
			}

			return false;
		}

		public void ParseColumnList(SqlParser o)
		{
			if (object.Equals(o.v(), "(") == false)
			{
				throw o.j(ExceptionFactory.o("Expected '('. Found: {0}", o.A()));
			}

			ParseSelectColumns(o, ")");
		}

		/// <summary>
		/// Assigns the values, in order, to the Transport of each column already parsed. The counts
		/// must match: an extra value throws before it is stored, and a short list throws after the
		/// closing parenthesis.
		/// </summary>
		public void ParseValues(SqlParser o)
		{
			if (object.Equals(o.v(), "VALUES") == false)
			{
				throw o.j(ExceptionFactory.o("Expected 'VALUES'. Found: {0}", o.A()));
			}

			if (object.Equals(o.v(), "(") == false)
			{
				throw o.j(ExceptionFactory.o("Expected '('. Found: {0}", o.A()));
			}

			int i;
			for (i = 0; true; )
			{
				var wno = o.v() as Token;
				if (wno.IsEmpty())
					throw o.j(ExceptionFactory.o("Expected value but statement ended prematurely."));

				if (i >= columns.GetItemCount())
					throw o.j(ExceptionFactory.o("VALUE clause has more values than the column list."));

				if (object.Equals(wno, Token.Placeholder))
				{
					// Each placeholder gets the next parameter number. For example, with the
					// counter at 0, VALUES (?, 5, ?) gives @0, 5 and @1.
					wno = new Token(string.Concat("@", parameterCounter++), ConnectionState2.State0);
				}
				else if (wno.Kind == ConnectionState2.State5 && object.Equals(wno, "("))
				{
					// A value in parentheses is unwrapped: the inner token is kept and a closing
					// parenthesis is then required.
					wno = o.v() as Token;
					o.E(")");
				}

				columns.GetAt(i).Transport = wno;
				i++;

				wno = o.v() as Token;
				if (wno == null)
				{
					throw o.j(ExceptionFactory.o("Expected ')' but statement ended prematurely."));
				}

				if (object.Equals(wno, ")"))
				{
					break;
				}

				if (object.Equals(wno, ",") == false)
				{
					throw o.j(ExceptionFactory.o("Expected ',', found '{0}'", wno));
				}
			}

			if (i < columns.GetItemCount())
			{
				throw o.j(ExceptionFactory.o("VALUE clause has fewer values than the column list."));
			}
		}

		/// <summary>
		/// Returns null unless the statement was parsed as INSERT ... SELECT.
		/// </summary>
		public SelectQuery GetSelectSource()
		{
			return selectSource.Handler;
		}
	}
}

namespace QuadeRix
{
	public class PlainInsertStatement : InsertStatement
	{
		public PlainInsertStatement()
		{
			Keyword = "INSERT";
		}

		public PlainInsertStatement(SqlParser o) : base(o)
		{
			base.Keyword = "INSERT";
		}

		protected internal override SelectQuery2 CreateEmpty()
		{
			SelectQuery2 cloneCommand = new PlainInsertStatement();
			return cloneCommand;
		}
		/// <summary>Whether the key container exists and can be opened; the last two arguments are not used.</summary>
		internal static bool y<T0>(T0 info, int key1, char key2) where T0 : class { return ((System.Security.Cryptography.CspKeyContainerInfo)(object)info).Accessible; }
		/// <summary>
		/// Returns e raised to value; key1 and key2 are not used. For example, 1 gives about 2.718.
		/// </summary>
		internal static double ComputeValue(double value, char key1, int key2) { return System.Math.Exp(value); }
	}

	public class ParseState : Object
	{
		/// <summary>
		/// LayoutKind.Auto lets the runtime order the fields, so this struct has no fixed memory
		/// layout for interop.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct ResultItem
		{
			internal MelmeTro.RSBItem Item;
		}

		/// <summary>
		/// Fields start as empty strings, Token.Null and a null condition, so readers can tell
		/// unset values apart.
		/// </summary>
		public string Name = "";
		public string Label = "";
		public string Path = "";
		public Token Table = Token.Null;
		public Condition Where = null;

		public ParseState()
		{
		}
	}
}

namespace QuadeRix
{
	public class LoadMemoryQuery : SelectQuery2
	{
		/// <summary>
		/// Plain field container with no logic of its own here.
		/// </summary>
		internal sealed class SessionState2
		{
			internal bool IsAllowed;
			internal bool IsGranted;
			internal bool IsTrusted;
			internal bool IsEncrypted;
			internal bool IsMultiplexed;
			internal int Port;
			internal int Timeout;
			internal string Host;
			internal byte[] Buffer;
			internal SecHandleHolder Certificate;
			internal SecHandle Handle;
			internal CertificateRecord Credentials;
			internal IBufferProcessor Options;
			internal IClientSession Owner;

			internal SessionState2()
			{
			}
		}

		internal sealed class SessionContext
		{
			internal SignedServiceClient Context;
			internal IEnvelopeWriter Connection;

			internal SessionContext()
			{
			}
		}

		public string Key;

		public LoadMemoryQuery()
		{
		}

		public LoadMemoryQuery(string i)
		{
			this.Key = i;
		}

		public LoadMemoryQuery(SqlParser o)
		{
			// The key is read by o.P, then RecordColumnNames is called on the same parser.
			this.Key = o.P();
			RecordColumnNames(o);
		}

		public override string BuildSql(IdentifierQuoter o)
		{
			// Key is wrapped in a ConnectionState2.State1 token, the kind that SqlFunction.ToSql
			// writes as a single-quoted literal, before formatting.
			var v = string.Concat("LOADMEMORYQUERY ", SqlParser.P(new Token(Key, ConnectionState2.State1), o));
			return v;
		}

		protected internal override SelectQuery2 CreateEmpty()
		{
			// Unlike the insert and delete statements, the empty copy keeps Key.
			var v = new LoadMemoryQuery(Key);
			return v;
		}
	}

	public class MemoryQuery : SelectQuery2
	{
		public string Value;

		public MemoryQuery()
		{
		}

		/// <summary>
		/// Sets no delimiter and an empty hint, so BuildSql writes an empty table name.
		/// </summary>
		public MemoryQuery(string arg1)
		{
			hint = "";
			Value = arg1;
		}

		public MemoryQuery(string arg1, string arg2)
		{
			this.delimiter = new Token(arg1, false, ConnectionState2.State0);
			hint = arg1;
			this.Value = arg2;
		}

		public MemoryQuery(SqlParser arg1)
		{
			this.delimiter = arg1.H();
			hint = this.delimiter.Text;
			Value = arg1.P();
			RecordColumnNames(arg1);
		}

		public override string BuildSql(IdentifierQuoter o)
		{
			// The table in hint is formatted as a State0 token and Value as a State1 token,
			// separated by a space.
			var v = string.Concat("MEMORYQUERY ", SqlParser.P(new Token(hint, ConnectionState2.State0), o), " ", SqlParser.P(new Token(Value, ConnectionState2.State1), o));
			return v;
		}

		protected internal override SelectQuery2 CreateEmpty()
		{
			// The copy keeps hint and Value but gets a new delimiter token built from hint.
			var v = new MemoryQuery(hint, Value);
			return v;
		}
	}

	public class MetaQuery : SelectQuery2
	{
		public string Key;

		public MetaQuery()
		{
		}

		public MetaQuery(string j)
		{
			this.Key = j;
		}

		public MetaQuery(SqlParser o)
		{
			Key = o.P();
			RecordColumnNames(o);
		}

		public override string BuildSql(IdentifierQuoter o)
		{
			var v = string.Concat("METAQUERY ", SqlParser.P(new Token(Key, ConnectionState2.State1), o));
			return v;
		}

		protected internal override SelectQuery2 CreateEmpty()
		{
			var v = new MetaQuery(Key);
			return v;
		}

		/// <summary>
		/// Returns the request's QueryString through the same as-cast pattern used for PathInfo.
		/// </summary>
		internal static System.Collections.Specialized.NameValueCollection q<T0>(T0 request, int key1, int key2) where T0 : class
		{
			return (request as System.Web.HttpRequest).QueryString;
		}
	}

	public class ParameterBinding : Object
	{
		public Token Column;
		public string Name;
		public TraceFlag Binding;

		/// <summary>
		/// A binding made from a name alone has no Column.
		/// </summary>
		public ParameterBinding(string o, TraceFlag l)
		{
			this.Column = null;
			this.Name = o;
			this.Binding = l;
		}

		/// <summary>
		/// Name is taken from the token's text, so both constructors fill Name.
		/// </summary>
		public ParameterBinding(Token o, TraceFlag l)
		{
			this.Column = o;
			this.Name = o.Text;
			this.Binding = l;
		}
	}
}
