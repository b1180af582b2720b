/*
 * Turns a statement string into a parsed command object. Text whose first non-skipped character is
 * '<' becomes a markup statement; otherwise the leading keyword picks which statement class reads
 * the rest from a shared SqlParser. Outside cache mode, SELECT, INSERT, UPDATE and DELETE commands
 * then get a name pass. That pass builds a list of known table names from the statement's raw text
 * and alias map, then walks options, columns, tokens, fragments and the WHERE tree, dropping
 * schema prefixes and rejecting qualifiers not in the list. The static inCacheMode flag is
 * process-wide state that lives only for one parse.
 */
using System;

namespace SqliteOpsx
{
	public class NameSanitizer
	{
		/// <summary>
		/// Stores the same command in both the private statement field and the public Command
		/// field, so the two always refer to one object.
		/// </summary>
		protected internal NameSanitizer(string text, SqlSelectParser command)
		{
			statement = command;
			this.text = text;

			this.Command = command;
		}

		/// <summary>
		/// Markup input returns before the flag is touched, so cacheMode has no effect on it. For
		/// other input the flag is set for the keyword dispatch, and the finally block resets it to
		/// false even when parsing throws, so a later call never inherits cache mode.
		/// </summary>
		public static NameSanitizer ParseWithCacheMode(string text, bool cacheMode)
		{
			NameSanitizer result = NameSanitizer.TryParseMarkup(text);
			if (result != null)
			{
				return result;
			}
			NameSanitizer.inCacheMode = cacheMode;
			try
			{
				SqlParser parser = new SqlParser(text);
				result = NameSanitizer.ParseCommand(parser);
				// ParseCommand returns null only when no leading identifier was read, which is
				// reported here as an empty statement.
				if (result == null)
				{
					throw parser.CreateSyntaxError(ErrorFactory.Format("Empty statement.", new object[0]));
				}
				return result;
			}
			finally
			{
				NameSanitizer.inCacheMode = false;
			}
		}

		/// <summary>
		/// Default entry point: cache mode off, so DML commands get their names qualified.
		/// </summary>
		public static NameSanitizer ParseStatement(string text)
		{
			return NameSanitizer.ParseWithCacheMode(text, false);
		}

		/// <summary>
		/// Reads the first identifier and maps it to a statement class, whose constructor consumes
		/// the remaining tokens from the same parser. EXEC and EXECUTE both map to ExecStatement,
		/// and COMMIT is the last keyword tried before an 'Unrecognized keyword' syntax error.
		/// </summary>
		private static NameSanitizer ParseCommand(SqlParser parser)
		{
			SqlSelectParser command = null;
			parser.MarkPosition();
			Token keyword = parser.ExpectIdentifier();
			if (keyword.IsEmpty())
			{
				return null;
			}
			if (DriverDescriptor.EqualsWithMask(keyword, "SELECT", 814, 808))
			{
				command = new SelectStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "DELETE", 448, 454))
			{
				command = new DeleteStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "INSERT", 704, 710))
			{
				command = new DefaultInsertStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "UPSERT", 848, 854))
			{
				command = new UpsertStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "UPDATE", 280, 286))
			{
				command = new UpdateStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "CACHE", 493, 491))
			{
				command = new CacheStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "REPLICATE", 202, 204))
			{
				command = new ReplicateStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "GETDELETED", 474, 476))
			{
				command = new GetDeletedStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "METAQUERY", 450, 452))
			{
				command = new MetaStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "MEMORYQUERY", 22, 16))
			{
				command = new MemoryStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "LOADMEMORYQUERY", 962, 964))
			{
				command = new LoadMemoryStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "RESET", 543, 537))
			{
				command = new ResetStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "EXEC", 118, 112) || DriverDescriptor.EqualsWithMask(keyword, "EXECUTE", 410, 412))
			{
				command = new ExecStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "CALL", 106, 108))
			{
				command = new CallStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "CREATE", 229, 227))
			{
				command = new CreateTableStatement(parser);
			}
			else if (DriverDescriptor.EqualsWithMask(keyword, "DROP", 316, 314))
			{
				command = new DropTableStatement(parser);
			}
			else
			{
				if (!DriverDescriptor.EqualsWithMask(keyword, "COMMIT", 651, 653))
				{
					throw parser.CreateSyntaxError(ErrorFactory.Format("Unrecognized keyword: {0}", new object[] {
						keyword.Text
					}));
				}
				command = new TokenCheckStatement(parser);
			}
			// The checks use 'is', so subclasses of these four types also get the name pass.
			if (!NameSanitizer.inCacheMode && ((command is SelectStatement) || (command is InsertStatement) || (command is UpdateStatement) || (command is DeleteStatement)))
			{
				NameSanitizer.QualifyTableNames(command);
			}
			// The stored text is the parser's ReadTrimmedSegment result, not the caller's input
			// string.
			return new NameSanitizer(parser.ReadTrimmedSegment(), command);
		}

		/// <summary>
		/// Rewrites names in place on the statement. Order matters: RawText is stripped first so
		/// the known-table list holds the unprefixed name, and the list is complete before any
		/// option, column, token, fragment or WHERE operand is checked against it. Names that come
		/// from quoted tokens are left as written.
		/// </summary>
		public static void QualifyTableNames(SqlSelectParser statement)
		{
			// Example: an unquoted RawText of main.orders becomes orders.
			if ((statement.LastToken == null) || !statement.LastToken.IsQuoted)
				statement.RawText = NameSanitizer.StripSchemaPrefix(statement.RawText);

			// Known names: the main table, then for each alias-map key either its alias when
			// GetStringLength of it is positive, else the key as written if its ColumnTypes token
			// is quoted, else the key with its schema prefix removed. Entries and later lookups go
			// through the same SqliteCommand.f call.
			ItemList<string> tables = new ItemList<string>();
			tables.Add(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(statement.RawText, 29, 53));
			ReaderCursor aliasCursor = statement.ColumnAliases.EnumerateKeys();
			while (aliasCursor.MoveNext())
			{
				string name = (string)aliasCursor.GetCurrent();
				string alias = statement.ColumnAliases.Get(name);
				if ((alias != null) && (Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.GetStringLength(alias, 731, 740) > 0))
				{
					tables.Add(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(alias, 793, 817));
					continue;
				}
				Token nameToken = statement.ColumnTypes.Get(name);
				if ((nameToken != null) && nameToken.IsQuoted)
				{
					tables.Add(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(name, 180, 156));
					continue;
				}
				tables.Add(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(NameSanitizer.StripSchemaPrefix(name), 127, 87));
			}
			// Unquoted option aliases lose their prefix, and each option's Owner criteria tree is
			// checked against the same list.
			if (statement.Options != null)
			{
				ItemEnumerator<CommandCache> options = statement.Options.CreateEnumerator();
				try
				{
					while (options.MoveNext())
					{
						CommandCache option = options.Current;
						if ((option.DefaultToken == null) || !option.DefaultToken.IsQuoted)
							option.Alias = NameSanitizer.StripSchemaPrefix(option.Alias);
						if (option.Owner != null)
							NameSanitizer.QualifyCommandTables(option.Owner, statement, tables);
					}
				}
				finally
				{
					if (options != null)
					{
						((IDisposable)options).Dispose();
					}
				}
			}
			ItemEnumerator<ColumnAssignment> columns = statement.Columns.CreateEnumerator();
			try
			{
				while (columns.MoveNext())
				{
					ColumnAssignment column = columns.Current;
					NameSanitizer.QualifyArgument(column, statement, tables);
				}
			}
			finally
			{
				if (columns != null)
				{
					((IDisposable)columns).Dispose();
				}
			}
			if (statement.Tokens != null)
			{
				ItemEnumerator<Token> tokens = statement.Tokens.CreateEnumerator();
				try
				{
					while (tokens.MoveNext())
					{
						Token token = tokens.Current;
						token.Text = NameSanitizer.QualifyToken(token, statement, tables);
					}
				}
				finally
				{
					if (tokens != null)
					{
						((IDisposable)tokens).Dispose();
					}
				}
			}
			// Fragments get the rewritten name in TableName; their source Token text is left
			// unchanged, unlike the tokens above.
			if (statement.Fragments != null)
			{
				ItemEnumerator<TableReference> fragments = statement.Fragments.CreateEnumerator();
				try
				{
					while (fragments.MoveNext())
					{
						TableReference fragment = fragments.Current;
						fragment.TableName = NameSanitizer.QualifyToken(fragment.Token, statement, tables);
					}
				}
				finally
				{
					if (fragments != null)
					{
						((IDisposable)fragments).Dispose();
					}
				}
			}
			if (statement.WhereClause != null)
			{
				NameSanitizer.QualifyCommandTables(statement.WhereClause, statement, tables);
			}
			// The alias map is rebuilt into a new map instead of being edited while its keys are
			// enumerated. Unquoted keys lose their prefix, so keys such as a.t and b.t both land
			// on t.
			NameMap<string, string> aliases = new NameMap<string, string>();
			ReaderCursor renameCursor = statement.ColumnAliases.EnumerateKeys();
			while (renameCursor.MoveNext())
			{
				string name = (string)renameCursor.GetCurrent();
				string newName = name;
				Token nameToken = statement.ColumnTypes.Get(name);
				if ((nameToken == null) || !nameToken.IsQuoted)
				{
					newName = NameSanitizer.StripSchemaPrefix(name);
				}
				aliases.Set(newName, statement.ColumnAliases.Get(name));
			}
			statement.ColumnAliases = aliases;
		}

		/// <summary>
		/// Walks a criteria tree: compound nodes recurse into Left then Right, and every other node
		/// must be a BinaryExpression or the cast throws InvalidCastException. The right token is
		/// rewritten only when its Kind is None, and a left function is descended through
		/// QualifyArgument.
		/// </summary>
		public static void QualifyCommandTables(Criteria criteria, SqlSelectParser statement, ItemList<string> tables)
		{
			if (criteria is CompoundCriteria)
			{
				CompoundCriteria compound = (CompoundCriteria)criteria;
				NameSanitizer.QualifyCommandTables(compound.Left, statement, tables);
				NameSanitizer.QualifyCommandTables(compound.Right, statement, tables);
				return;
			}
			BinaryExpression expression = (BinaryExpression)criteria;
			expression.leftToken.Text = NameSanitizer.QualifyToken(expression.leftToken, statement, tables);
			if (expression.rightToken.Kind == TokenKind.None)
			{
				expression.rightToken.Text = NameSanitizer.QualifyToken(expression.rightToken, statement, tables);
			}
			if (expression.LeftFunction != null)
			{
				NameSanitizer.QualifyArgument((ColumnAssignment)expression.LeftFunction, statement, tables);
			}
		}

		/// <summary>
		/// Function calls recurse into their operands, so nested arguments as in upper(trim(t.c))
		/// each reach QualifyColumn while the call node itself is never renamed.
		/// </summary>
		private static void QualifyArgument(ColumnAssignment column, SqlSelectParser statement, ItemList<string> tables)
		{
			if (column is FunctionCall)
			{
				ItemEnumerator<ColumnAssignment> operands = ((FunctionCall)column).GetOperands().CreateEnumerator();
				try
				{
					while (operands.MoveNext())
					{
						ColumnAssignment operand = operands.Current;
						NameSanitizer.QualifyArgument(operand, statement, tables);
					}
				}
				finally
				{
					if (operands != null)
					{
						((IDisposable)operands).Dispose();
					}
				}
				return;
			}
			NameSanitizer.QualifyColumn(column, statement, tables);
		}

		/// <summary>
		/// Keeps only the text after the last dot found by TokenGroup.LastIndexOfChar: a.b.c gives
		/// c, and a name with no dot comes back unchanged.
		/// </summary>
		public static string StripSchemaPrefix(string name)
		{
			int index;
			if ((index = TokenGroup.LastIndexOfChar(name, '.', 478, 489)) != -1)
			{
				name = KeywordComparer.Substring(name, index + 1);
			}
			return name;
		}

		/// <summary>
		/// Quoted tokens pass through unchanged. Otherwise the text is split on dots. With one part
		/// the result is that part. With two or more, the next-to-last part must be in the
		/// known-table list when GetStringLength of it is positive, or a 'No such table' error is
		/// raised. That part is kept as a prefix only when the statement has options and
		/// ResolveTableAlias finds it. Parts before the next-to-last are dropped, so main.t.c with
		/// t known and no options yields c. An empty split keeps the original text.
		/// </summary>
		private static string QualifyToken(Token token, SqlSelectParser statement, ItemList<string> tables)
		{
			string[] parts;
			string qualified;
			string result;
			if (token.IsQuoted)
			{
				result = token.Text;
			}
			else
			{
				char[] separators = {
					'.'
				};
				parts = DbConnectionBase.SplitText(token.Text, separators, 66, 27);
				qualified = "";
				if (parts.Length > 0)
				{
					if (parts.Length > 1)
					{
						string table;
						if (((table = parts[parts.Length - 2]) != null) && (Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.GetStringLength(table, 79, 112) > 0) 
						    && !tables.Contains(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(table, 658, 698)))
						{
							throw ErrorFactory.Create("Parser", "No such table [{0}].", new object[] {
								table
							});
						}
						if ((statement.Options != null) && (statement.Options.Count() > 0) && (NameSanitizer.ResolveTableAlias(parts[parts.Length - 2], statement) != null))
							qualified = MelmeTro.SqliteOps.SqliteNativeIxsaRenCommand.ConcatStrings(parts[parts.Length - 2], ".", 773, 882);
					}
					qualified += parts[parts.Length - 1];
				}
				else
				{
					qualified = token.Text;
				}
				result = qualified;
			}
			return result;
		}

		/// <summary>
		/// Applies the same split and known-table check as QualifyToken, but writes into
		/// column.Name in place and skips columns whose DefaultToken is quoted.
		/// </summary>
		private static void QualifyColumn(ColumnAssignment column, SqlSelectParser statement, ItemList<string> tables)
		{
			string[] parts;
			string tableName;
			if (column.DefaultToken.IsQuoted)
			{
				return;
			}
			char[] separators = {
				'.'
			};
			parts = DbConnectionBase.SplitText(column.Name, separators, 622, 567);
			// Name is cleared before the last part is appended, so a.b.c with no options becomes
			// c.
			column.Name = "";
			if (parts.Length > 0)
			{
				if (parts.Length > 1)
				{
					string table;
					if (((table = parts[parts.Length - 2]) != null) && 
					    (Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.GetStringLength(table, 170, 149) > 0)
					    && !tables.Contains(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(table, 1023, 983)))
					{
						throw ErrorFactory.Create("Parser", "No such table [{0}].", new object[] {
							table
						});
					}
					if ((statement.Options != null) && (statement.Options.Count() > 0))
					{
						tableName = NameSanitizer.ResolveTableAlias(parts[parts.Length - 2], statement);
						column.Name = MelmeTro.SqliteOps.SqliteNativeIxsaRenCommand.ConcatStrings(parts[parts.Length - 2], ".", 755, 644);
						column.Name = tableName;
					}
				}
				column.Name += parts[parts.Length - 1];
			}
		}

		/// <summary>
		/// Returns name when MatchesEnding accepts it against the statement's RawText or against
		/// any option alias. Otherwise it finds the alias-map entry whose value equals name
		/// ignoring case and returns the last dotted part of its key, so alias o for key
		/// main.orders gives orders. It returns null when nothing matches.
		/// </summary>
		private static string ResolveTableAlias(string name, SqlSelectParser statement)
		{
			string result = null;
			if (MelmeTro.SqliteOps.ListColumns.MatchesEnding(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(name, 880, 856), Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(statement.RawText, 8, 32), 505, 403))
			{
				result = name;
			}
			else
			{
				ItemEnumerator<CommandCache> options = statement.Options.CreateEnumerator();
				try
				{
					// The loop keeps scanning after a hit; every hit assigns the same name, so the
					// result does not depend on which option matched.
					while (options.MoveNext())
					{
						CommandCache option = options.Current;
						if (MelmeTro.SqliteOps.ListColumns.MatchesEnding(Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(name, 133, 173), Community.CsharpSqlite.SQLiteClient.SqliteCommand.f(option.Alias, 942, 902), 290, 328))
						{
							result = name;
						}
					}
				}
				finally
				{
					if (options != null)
					{
						((IDisposable)options).Dispose();
					}
				}
			}
			if (result == null)
			{
				ReaderCursor cursor = statement.ColumnAliases.EnumerateKeys();
				while (cursor.MoveNext())
				{
					string key = (string)cursor.GetCurrent();
					string alias = statement.ColumnAliases.Get(key);
					if (KeywordComparer.EqualsIgnoreCase(name, alias))
					{
						result = key;
						char[] separators = {
							'.'
						};
						string[] parts;
						if ((parts = DbConnectionBase.SplitText(key, separators, 901, 988)).Length > 0)
						{
							result = parts[parts.Length - 1];
						}
						// The first alias match in key order wins.
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Skips leading characters for which SqliteDataAdapter.G returns true. If the next
		/// character is '&lt;', the whole original text, not a trimmed copy, goes to
		/// MarkupStatement. Empty text, or text made only of skipped characters, returns null so
		/// normal SQL parsing runs.
		/// </summary>
		private static NameSanitizer TryParseMarkup(string text)
		{
			int index = 0;
			while ((index < Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.GetStringLength(text, 719, 752))
			       && Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.G(Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.GetCharAt(text, index, 80, 20), 485, 396))
			{
				index++;
			}
			if ((index < Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.GetStringLength(text, 375, 328))
			    && (Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.GetCharAt(text, index, 165, 225) == '<'))
			{
				MarkupStatement markup = new MarkupStatement(text);
				return new NameSanitizer(text, markup);
			}
			return null;
		}

		/// <summary>
		/// Read only by ParseCommand; ParseWithCacheMode sets it and always clears it.
		/// </summary>
		private static bool inCacheMode = false;

		private string text;

		private SqlSelectParser statement;

		public SqlSelectParser Command;
	}
}
