/*
 * Parses SQL-like command text into SqlStatement objects, each holding the source text, a
 * StatementKind, the parsed statement object and any parse error. ParseStatement reads the first
 * keyword from a SqlParser and builds the matching statement object. Unless the thread-static
 * skipQualify flag is set, it then runs QualifyNames, which strips schema prefixes and checks
 * every table qualifier against the tables the query names. Text whose first non-delimiter
 * character is '<' skips the parser and becomes a Plain statement. Parse errors are caught and
 * stored on the returned statement rather than thrown, and Render writes the rebuilt text back
 * over the stored text.
 */
using System;
using System.Linq;
using System.Data;

namespace QuadeRix {
	public class SqlStatement {
		/// <summary>
		/// Unknown marks a statement whose keyword was never matched, such as empty input. Invalid
		/// marks an unrecognized keyword. The values in between follow the keyword checks in
		/// ParseStatement, and Plain is produced only by TryParsePlain.
		/// </summary>
		public enum StatementKind : int {
			Unknown = 0,
			Select = 1,
			Delete = 2,
			Insert = 3,
			Upsert = 4,
			Update = 5,
			Cache = 6,
			CheckCache = 7,
			Replicate = 8,
			GetDeleted = 9,
			MetaQuery = 10,
			MemoryQuery = 11,
			LoadMemoryQuery = 12,
			Reset = 13,
			Exec = 14,
			Call = 15,
			Create = 16,
			Drop = 17,
			Commit = 18,
			Plain = 19,
			Invalid = 20
		};

		/// <summary>
		/// Set only for the length of one ParseStatement call, by FindOrParse and ParseNext, and
		/// reset to false afterwards. While it is true, ParseStatement skips QualifyNames. Being
		/// per-thread, a parse on one thread does not change qualification on another.
		/// </summary>
		[ThreadStatic]
		private static bool skipQualify = false;
		/// <summary>
		/// Fixed by the constructor; ParseStatement keeps the kind of the matched keyword even when
		/// building the statement fails, so a failed statement still reports what it tried to be.
		/// </summary>
		private StatementKind kind;
		/// <summary>
		/// Same object as info.Kind at construction; Render and Clone use info.Kind, not this
		/// field.
		/// </summary>
		public SelectQuery2 Source;
		/// <summary>
		/// Message holds the SQL text and is overwritten by Render, Kind holds the parsed statement
		/// (null on failure) and Error holds the caught exception.
		/// </summary>
		private MelmeTro.includes.oftpPortAdvancedForm_rst.FaultInfo info;

		public string GetSql() {
			return info.Message;
		}

		public StatementKind Kind() {
			return kind;
		}

		/// <summary>
		/// Returns true for Call, Exec and also Invalid, so a statement with an unrecognized
		/// keyword counts here as a procedure.
		/// </summary>
		public bool IsProcedure() {
			return kind == StatementKind.Call || kind == StatementKind.Exec || kind == StatementKind.Invalid;
		}

		public Exception GetError() {
			return info.Error;
		}

		/// <summary>
		/// Each As method is a plain type test on the parsed object. It returns null when parsing
		/// failed or when the object is of another type, so check Kind() or GetError() first.
		/// </summary>
		public CreateTableStatement AsCreate() {
			return info.Kind as CreateTableStatement;
		}

		public TokenValidator AsCommit() {
			return info.Kind as TokenValidator;
		}

		public DropTableStatement AsDrop() {
			return info.Kind as DropTableStatement;
		}

		public SelectQuery AsSelect() {
			return info.Kind as SelectQuery;
		}

		public DeleteStatement AsDelete() {
			return info.Kind as DeleteStatement;
		}

		public PlainInsertStatement AsInsert() {
			return info.Kind as PlainInsertStatement;
		}

		public UpsertStatement AsUpsert() {
			return info.Kind as UpsertStatement;
		}

		public UpdateStatement AsUpdate() {
			return info.Kind as UpdateStatement;
		}

		public CacheStatement AsCache() {
			return info.Kind as CacheStatement;
		}

		public CheckCacheStatement AsCheckCache() {
			return info.Kind as CheckCacheStatement;
		}

		public ReplicateStatement AsReplicate() {
			return info.Kind as ReplicateStatement;
		}

		public DeletedRecordsQuery AsGetDeleted() {
			return info.Kind as DeletedRecordsQuery;
		}

		public SetStatement AsReset() {
			return info.Kind as SetStatement;
		}

		public ExecuteStatement AsExec() {
			return info.Kind as ExecuteStatement;
		}

		public ListIndexer AsCall() {
			return info.Kind as ListIndexer;
		}

		public MetaQuery AsMetaQuery() {
			return info.Kind as MetaQuery;
		}

		public MemoryQuery AsMemoryQuery() {
			return info.Kind as MemoryQuery;
		}

		public LoadMemoryQuery AsLoadMemoryQuery() {
			return info.Kind as LoadMemoryQuery;
		}

		public ValueStatement AsText() {
			return info.Kind as ValueStatement;
		}

		/// <summary>
		/// Error is reset to null here, so a caller that wants an error on the result sets
		/// info.Error after construction, as ParseStatement does.
		/// </summary>
		protected internal SqlStatement(string sql, SelectQuery2 statement, StatementKind statementKind) {
			kind = StatementKind.Unknown;
			info.Error = null;
			info.Kind = statement;
			info.Message = sql;
			Source = statement;
			kind = statementKind;
		}

		public static bool IsSelect(string text) {
			// The text goes through TrimText and then EncodeValue before the test; the StartsWith
			// check is case-sensitive against lowercase "select".
			string trimmed = TransferEventsBase.EncodeValue<string>(EnumParser.TrimText<string>(text, 35, 41), '³', 168);
			return trimmed.StartsWith("select");
		}

		public static SqlStatement Parse(SelectQuery2 query) {
			// Reparses the text the query reports through GetSql, so the result is a new,
			// separately qualified object and not the one passed in.
			return ParseStatement(new SqlParser(query.GetSql()));
		}

		public static SqlStatement ParseWithOptions(SelectQuery2 query, IdentifierQuoter quoter) {
			return ParseStatement(new SqlParser(query.BuildSql(quoter)));
		}

		/// <summary>
		/// Plain text starting with '&lt;' returns early, before skipQualify is set. Otherwise the
		/// flag stays set only around the parse; ParseStatement catches its own exceptions, so the
		/// reset on the next line always runs.
		/// </summary>
		public static SqlStatement FindOrParse(string text, bool skipQualification) {
			SqlStatement statement = TryParsePlain(text);
			if (statement != null) {
				return statement;
			}
			skipQualify = skipQualification;
			statement = ParseStatement(new SqlParser(text));
			skipQualify = false;
			return statement;
		}

		public static SqlStatement ParseText(string text) {
			return FindOrParse(text, false);
		}

		/// <summary>
		/// Unlike FindOrParse it reads from a shared reader positioned by earlier calls, which is
		/// how ParseAll walks several statements in one text.
		/// </summary>
		private static SqlStatement ParseNext(SqlParser reader, bool skipQualification) {
			skipQualify = skipQualification;
			SqlStatement statement = ParseStatement(reader);
			skipQualify = false;
			return statement;
		}

		/// <summary>
		/// Never throws to the caller. An empty first token gives a statement carrying an "Empty
		/// statement." error with kind Unknown. An unrecognized keyword is thrown with kind Invalid
		/// and caught below. Any exception from a statement constructor or from qualification is
		/// stored as the error, with the kind already chosen.
		/// </summary>
		private static SqlStatement ParseStatement(SqlParser reader) {
			StatementKind statementKind = StatementKind.Unknown;
			SelectQuery2 statement = null;
			try {
				// The reader is advanced before the first token is taken; the text recorded later
				// through reader.o() comes from the same reader.
				reader.T();
				Token token = reader.H() as Token;
				if (token.IsEmpty()) {
					SqlStatement empty = new SqlStatement(reader.o(), null, statementKind);
					empty.info.Error = reader.j(ExceptionFactory.o("Empty statement.", new object[0])) as Exception;
					return empty;
				}
				// The first token is tested against each keyword in turn and the first match picks
				// both the kind and the constructor that parses the rest of the statement from the
				// same reader.
				if (ConnectionFacade5.ValuesEqual<object, object>(token, "SELECT", 391, 478)) {
					statementKind = StatementKind.Select;
					statement = new SelectQuery(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "DELETE", 841, 784)) {
					statementKind = StatementKind.Delete;
					statement = new DeleteStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "INSERT", 108, 53)) {
					statementKind = StatementKind.Insert;
					statement = new PlainInsertStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "UPSERT", 527, 598)) {
					statementKind = StatementKind.Upsert;
					statement = new UpsertStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "UPDATE", 169, 240)) {
					statementKind = StatementKind.Update;
					statement = new UpdateStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "CACHE", 714, 659)) {
					statementKind = StatementKind.Cache;
					statement = new CacheStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "CHECKCACHE", 486, 447)) {
					statementKind = StatementKind.CheckCache;
					statement = new CheckCacheStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "REPLICATE", 199, 158)) {
					statementKind = StatementKind.Replicate;
					statement = new ReplicateStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "GETDELETED", 2, 91)) {
					statementKind = StatementKind.GetDeleted;
					statement = new DeletedRecordsQuery(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "METAQUERY", 917, 972)) {
					statementKind = StatementKind.MetaQuery;
					statement = new MetaQuery(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "MEMORYQUERY", 387, 474)) {
					statementKind = StatementKind.MemoryQuery;
					statement = new MemoryQuery(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "LOADMEMORYQUERY", 568, 609)) {
					statementKind = StatementKind.LoadMemoryQuery;
					statement = new LoadMemoryQuery(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "RESET", 653, 724)) {
					statementKind = StatementKind.Reset;
					statement = new SetStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "EXEC", 920, 961) || ConnectionFacade5.ValuesEqual<object, object>(token, "EXECUTE", 359, 318)) {
					statementKind = StatementKind.Exec;
					statement = new ExecuteStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "CALL", 1004, 949)) {
					statementKind = StatementKind.Call;
					statement = new ListIndexer(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "CREATE", 495, 438)) {
					statementKind = StatementKind.Create;
					statement = new CreateTableStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "DROP", 691, 746)) {
					statementKind = StatementKind.Drop;
					statement = new DropTableStatement(reader);
				} else if (ConnectionFacade5.ValuesEqual<object, object>(token, "COMMIT", 69, 28)) {
					statementKind = StatementKind.Commit;
					statement = new TokenValidator(reader);
				} else {
					statementKind = StatementKind.Invalid;
					throw reader.j(ExceptionFactory.o("Unrecognized keyword: {0}", new object[] { token.Text }));
				}
				// Only statements that are SelectQuery, InsertStatement, UpdateStatement or
				// DeleteStatement are qualified, plus a CACHE statement whose inner t object is a
				// SelectQuery. Other kinds keep their names as parsed.
				if (!skipQualify && (statement is SelectQuery || statement is InsertStatement || statement is UpdateStatement || statement is DeleteStatement)) {
					QualifyNames(statement);
				} else if (!skipQualify && statement is CacheStatement && ((CacheStatement)statement).t is SelectQuery) {
					QualifyNames(((CacheStatement)statement).t);
				}
			} catch (Exception ex) {
				// On failure the parsed object is discarded, so every As method on this result
				// returns null.
				SqlStatement failed = new SqlStatement(reader.o(), null, statementKind);
				failed.info.Error = ex;
				return failed;
			}
			return new SqlStatement(reader.o(), statement, statementKind);
		}

		/// <summary>
		/// Modifies the query in place. It first collects the names a qualifier may legally use,
		/// then rewrites order items, columns, literals, joins and the where condition against that
		/// list, and finally rebuilds the parameters and aliasMap tables with schema-stripped keys.
		/// An unknown qualifier throws "No such table" from QualifyToken or QualifyColumnName.
		/// </summary>
		public static void QualifyNames(SelectQuery2 query) {
			// A quoted delimiter keeps the main table name whole, schema prefix included.
			if (!(query.delimiter != null && query.delimiter.Quoted)) {
				query.suffix = StripSchema(query.suffix);
			}
			ListWrapper<string> tables = new ListWrapper<string>();
			// Every entry is added in EncodeValue form, the same form QualifyToken and
			// QualifyColumnName use in their Contains checks.
			tables.Add(TransferEventsBase.EncodeValue<string>(query.suffix, 'ǋ', 464));

			ListCursor keys = (ListCursor)query.parameters.KeyList();
			while (keys.HasNext()) {
				string key = (string)keys.Next();
				string value = query.parameters.Get(key);
				// A parameter with a non-empty value adds every alias whose aliasMap target
				// matches the parameter key. An empty or null value adds the key itself, stripped
				// of its schema unless columnMap holds a quoted token for it.
				if (value != null && EncodeStream.GetStringLength<string>(value, 48, 7) > 0) {
					ListCursor aliases = (ListCursor)query.aliasMap.KeyList();
					while (aliases.HasNext()) {
						string alias = (string)aliases.Next();
						string target = query.aliasMap.Get(alias);
						if (target != null && TextHelper2.Matches<string, string>(target, key, 450, 501)) {
							tables.Add(TransferEventsBase.EncodeValue<string>(alias, 'Í', 214));
						}
					}
				} else {
					Token column = query.columnMap.Get(key) as Token;
					if (column != null && column.Quoted) {
						tables.Add(TransferEventsBase.EncodeValue<string>(key, 'ƽ', 422));
					} else {
						tables.Add(TransferEventsBase.EncodeValue<string>(StripSchema(key), 'ρ', 986));
					}
				}
			}

			if (query.orderItems != null) {
				ListWrapperEnumerator<ParseState> items = (ListWrapperEnumerator<ParseState>)query.orderItems.GetTypedEnumerator();
				try {
					while (items.MoveNext()) {
						ParseState item = items.Current;
						// Labels lose their schema prefix unless the item's table token is quoted;
						// each item's Where condition is checked against the collected names.
						if (!(item.Table != null && item.Table.Quoted)) {
							item.Label = StripSchema(item.Label);
						}
						if (item.Where != null) {
							QualifyExpression(item.Where, query, tables);
						}
					}
				} finally {
					if (items != null) {
						((IDisposable)items).Dispose();
					}
				}
			}

			ListWrapperEnumerator<BusConnection9> columns = (ListWrapperEnumerator<BusConnection9>)query.columns.GetTypedEnumerator();
			try {
				while (columns.MoveNext()) {
					QualifyColumn(columns.Current, query, tables);
				}
			} finally {
				if (columns != null) {
					((IDisposable)columns).Dispose();
				}
			}

			if (query.literals != null) {
				ListWrapperEnumerator<Token> literals = (ListWrapperEnumerator<Token>)query.literals.GetTypedEnumerator();
				try {
					while (literals.MoveNext()) {
						Token literal = literals.Current;
						// Literal text is replaced by its qualified form; quoted literals come
						// back unchanged from QualifyToken.
						literal.Text = QualifyToken(literal, query, tables);
					}
				} finally {
					if (literals != null) {
						((IDisposable)literals).Dispose();
					}
				}
			}

			if (query.joins != null) {
				ListWrapperEnumerator<ParameterBinding> joins = (ListWrapperEnumerator<ParameterBinding>)query.joins.GetTypedEnumerator();
				try {
					while (joins.MoveNext()) {
						ParameterBinding binding = joins.Current;
						if (binding.Column != null) {
							// Join names whose column kind is State3 only lose their schema
							// prefix. Other kinds go through QualifyToken and so can throw when
							// their qualifier is unknown.
							if (binding.Column.Kind == ConnectionState2.State3) {
								binding.Name = StripSchema(binding.Name);
							} else {
								binding.Name = QualifyToken(binding.Column, query, tables);
							}
						}
					}
				} finally {
					if (joins != null) {
						((IDisposable)joins).Dispose();
					}
				}
			}

			if (query.where != null) {
				QualifyExpression(query.where, query, tables);
			}

			// New tables replace the old ones instead of being edited during iteration. Two keys
			// that strip to the same name collapse into one entry, since Put is called with the
			// same key.
			TypedTable<string, string> parameters = new TypedTable<string, string>();
			keys = (ListCursor)query.parameters.KeyList();
			while (keys.HasNext()) {
				string key = (string)keys.Next();
				string name = key;
				object column = query.columnMap.Get(key);
				if (!(column is Token && ((Token)column).Quoted)) {
					name = StripSchema(key);
				}
				parameters.Put(name, query.parameters.Get(key));
			}
			query.parameters = parameters;

			TypedTable<string, string> aliasMap = new TypedTable<string, string>();
			keys = (ListCursor)query.aliasMap.KeyList();
			while (keys.HasNext()) {
				string alias = (string)keys.Next();
				string target = query.aliasMap.Get(alias);
				string name = target;
				object column = query.columnMap.Get(target);
				if (!(column is Token && ((Token)column).Quoted)) {
					name = StripSchema(target);
				}
				aliasMap.Put(alias, name);
			}
			query.aliasMap = aliasMap;
		}

		/// <summary>
		/// Walks the condition tree recursively. Any node that is not a BinaryCondition is cast to
		/// BinaryCondition2, so another condition type fails the cast and ends up as the parse
		/// error.
		/// </summary>
		public static void QualifyExpression(Condition condition, SelectQuery2 query, ListWrapper<string> tables) {
			if (condition is BinaryCondition) {
				BinaryCondition logical = (BinaryCondition)condition;
				QualifyExpression(logical.Left, query, tables);
				QualifyExpression(logical.Right, query, tables);
			} else {
				BinaryCondition2 binary = (BinaryCondition2)condition;
				binary.leftToken.Text = QualifyToken(binary.leftToken, query, tables);
				// The right token is qualified only when its kind is State0; for other kinds its
				// text is left as parsed.
				if (binary.rightToken.Kind == ConnectionState2.State0) {
					binary.rightToken.Text = QualifyToken(binary.rightToken, query, tables);
				}
				if (binary.leftOperand != null) {
					QualifyColumn(binary.leftOperand, query, tables);
				}
			}
		}

		/// <summary>
		/// Function calls are handled by recursing into every argument node, so a nested call such
		/// as f(g(t.a)) reaches t.a; any other node has its alias qualified directly.
		/// </summary>
		private static void QualifyColumn(BusConnection9 column, SelectQuery2 query, ListWrapper<string> tables) {
			if (column is SqlFunction) {
				ListWrapperEnumerator<BusConnection9> arguments = (ListWrapperEnumerator<BusConnection9>)((SqlFunction)column).GetArgumentNodes().GetTypedEnumerator();
				try {
					while (arguments.MoveNext()) {
						QualifyColumn(arguments.Current, query, tables);
					}
				} finally {
					if (arguments != null) {
						((IDisposable)arguments).Dispose();
					}
				}
			} else {
				QualifyColumnName(column, query, tables);
			}
		}

		/// <summary>
		/// Keeps only the text after the position found for '.', so "dbo.Orders" becomes "Orders"
		/// and "db.dbo.Orders" also becomes "Orders". A name with no match comes back as is.
		/// </summary>
		public static string StripSchema(string name) {
			int index = OpeningParenToken.FindLastIndex<string>(name, '.', 650, 'ˎ');
			if (index != -1) {
				name = TextCodec.TailOfString(name, index + 1);
			}
			return name;
		}

		/// <summary>
		/// For "s.t.c", the part before last, "t", must be among the collected names or the method
		/// throws. When the query has order items and "t" resolves through ResolveTableAlias, the
		/// result is "t.c"; otherwise it is just "c". An empty qualifier, as in ".c", passes the
		/// check and also gives "c".
		/// </summary>
		private static string QualifyToken(Token token, SelectQuery2 query, ListWrapper<string> tables) {
			if (token.Quoted) {
				return token.Text;
			}
			string[] parts = MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(token.Text, new char[] { '.' }, 'ˬ', 719) as string[];
			string result = "";
			if (parts.Length > 0) {
				if (parts.Length > 1) {
					string table = parts[parts.Length - 2];
					if (table != null && EncodeStream.GetStringLength<string>(table, 122, 77) > 0 && !tables.Contains(TransferEventsBase.EncodeValue<string>(table, 'ǘ', 451))) {
						throw ExceptionFactory.j("Parser", "No such table [{0}].", new object[] { table });
					}
					if (query.orderItems.GetItemCount() > 0 && ResolveTableAlias(parts[parts.Length - 2], query) != null) {
						result = PathAndCryptoSupport.JoinPaths<string, string>(parts[parts.Length - 2], ".", 724, 755);
					}
				}
				result = result + parts[parts.Length - 1];
			} else {
				result = token.Text;
			}
			return result;
		}

		/// <summary>
		/// Works like QualifyToken but edits the column in place. It clears Alias and rebuilds it
		/// from the split parts. With order items present it also keeps the "t." prefix and stores
		/// the resolved table in Address, even when that resolves to null. A column whose
		/// DefaultTransport is quoted is left untouched.
		/// </summary>
		private static void QualifyColumnName(BusConnection9 column, SelectQuery2 query, ListWrapper<string> tables) {
			if (column.DefaultTransport.Quoted) {
				return;
			}
			string[] parts = MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(column.Alias, new char[] { '.' }, '\u0311', 818) as string[];
			column.Alias = "";
			if (parts.Length > 0) {
				if (parts.Length > 1) {
					string table = parts[parts.Length - 2];
					if (table != null && EncodeStream.GetStringLength<string>(table, 896, 951) > 0 && !tables.Contains(TransferEventsBase.EncodeValue<string>(table, 'Ή', 914))) {
						throw ExceptionFactory.j("Parser", "No such table [{0}].", new object[] { table });
					}
					if (query.orderItems.GetItemCount() > 0) {
						string resolved = ResolveTableAlias(parts[parts.Length - 2], query);
						column.Alias = PathAndCryptoSupport.JoinPaths<string, string>(parts[parts.Length - 2], ".", 566, 529);
						column.Address = resolved;
					}
				}
				column.Alias += parts[parts.Length - 1];
			}
		}

		/// <summary>
		/// Returns the name itself when it matches the main table or any order item label.
		/// Otherwise it returns the last dot-separated segment of the first aliasMap target whose
		/// alias equals the name ignoring case: alias "o" mapped to "dbo.Orders" gives "Orders". It
		/// returns null when nothing matches.
		/// </summary>
		private static string ResolveTableAlias(string name, SelectQuery2 query) {
			string result = null;
			if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(name, 'ϑ', 970), TransferEventsBase.EncodeValue<string>(query.suffix, '\u001C', 7), 355, 340)) {
				result = name;
			} else {
				ListWrapperEnumerator<ParseState> items = (ListWrapperEnumerator<ParseState>)query.orderItems.GetTypedEnumerator();
				try {
					while (items.MoveNext()) {
						ParseState item = items.Current;
						if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(name, 'ʇ', 668), TransferEventsBase.EncodeValue<string>(item.Label, 'ϻ', 992), 957, 906)) {
							result = name;
						}
					}
				} finally {
					if (items != null) {
						((IDisposable)items).Dispose();
					}
				}
			}
			if (result == null) {
				ListCursor aliases = (ListCursor)query.aliasMap.KeyList();
				while (aliases.HasNext()) {
					string alias = (string)aliases.Next();
					if (TextCodec.EqualsIgnoreCase(name, alias)) {
						string target = query.aliasMap.Get(alias);
						result = target;
						string[] parts = MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(target, new char[] { '.' }, 'p', 83) as string[];
						if (parts.Length > 0) {
							result = parts[parts.Length - 1];
						}
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Skips leading delimiter characters, then checks only the next character. Text such as "
		/// &lt;doc/&gt;" becomes a Plain statement wrapping the whole text, while empty or
		/// all-delimiter text returns null.
		/// </summary>
		private static SqlStatement TryParsePlain(string text) {
			int index = 0;
			while (index < EncodeStream.GetStringLength<string>(text, 140, 187) && SignerInfoParser.IsDelimiter(DotStuffedReader.CharAt<string>(text, index, '˕', 709), 699, 726)) {
				index++;
			}
			if (index < EncodeStream.GetStringLength<string>(text, 151, 160) && DotStuffedReader.CharAt<string>(text, index, '@', 80) == '<') {
				return new SqlStatement(text, new ValueStatement(text), StatementKind.Plain);
			}
			return null;
		}

		/// <summary>
		/// Plain text gives one statement. Otherwise statements are read from one shared reader
		/// until it reports the end. The loop stops after the first statement that carries an
		/// error, so that statement is the last in the array. A text that yields no statements at
		/// all throws "Empty statement." instead of returning an empty array.
		/// </summary>
		public static SqlStatement[] ParseAll(string text, bool skipQualification) {
			ListWrapper<SqlStatement> statements = new ListWrapper<SqlStatement>();
			SqlStatement statement = TryParsePlain(text);
			if (statement != null) {
				statements.Add(statement);
			} else {
				SqlParser reader = new SqlParser(text);
				while (!reader.IsAtStatementEnd()) {
					statement = ParseNext(reader, skipQualification);
					if (statement == null) {
						continue;
					}
					statements.Add(statement);
					if (statement.GetError() != null) {
						break;
					}
					// When the next token is empty, reader.v() is called before the loop tests for
					// the end again.
					if ((reader.D() as Token).IsEmpty()) {
						reader.v();
					}
				}
				if (statements.GetItemCount() == 0) {
					throw reader.j(ExceptionFactory.o("Empty statement.", new object[0]));
				}
			}
			return statements.ToArrayOfType(typeof(SqlStatement)) as SqlStatement[];
		}

		public SqlStatement Clone() {
			// The clone gets a cloned parsed object and the stored text, but its error is null,
			// because the constructor resets it.
			return new SqlStatement(info.Message, info.Kind.Clone(), kind);
		}

		public string ToSql() {
			return Render(IdentifierQuoter.BracketQuoter);
		}

		/// <summary>
		/// With an enabled quoter, a SelectQuery that has a subquery is merged into it first. After
		/// rendering, the stored text is replaced, so GetSql then returns the rendered form. A
		/// failed statement has no parsed object and returns its stored source text.
		/// </summary>
		public string Render(IdentifierQuoter quoter) {
			if (info.Kind != null) {
				if (quoter.IsEnabled()) {
					if (info.Kind is SelectQuery && ((SelectQuery)info.Kind).Subquery != null) {
						((SelectQuery)info.Kind).MergeSubquery();
					}
				}
				info.Message = info.Kind.BuildSql(quoter);
			}
			return info.Message;
		}

		public static string JoinSql(SqlStatement[] statements) {
			return JoinSqlWith(statements, IdentifierQuoter.BracketQuoter);
		}

		/// <summary>
		/// Statements are separated by "; " with none at the ends, so three statements render as
		/// "A; B; C" and an empty array gives the builder's empty content. Each Render call also
		/// updates that statement's stored text.
		/// </summary>
		public static string JoinSqlWith(SqlStatement[] statements, IdentifierQuoter quoter) {
			TextBuilder builder = new TextBuilder();
			bool first = true;
			for (int index = 0; index < statements.Length; index++) {
				if (!first) {
					builder.Append("; ");
				}
				builder.Append(statements[index].Render(quoter));
				first = false;
			}
			return EdiHelpers.FormatAsString<object>(builder, 'μ', 1018) as string;
		}
	}
}
