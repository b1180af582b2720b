/*
 * Holds the parsed state of a SQL SELECT statement: it parses the select list and WHERE criteria
 * from a SqlParser token stream and writes the column list back out as SQL text. Parsing runs from
 * ParseSelectColumns through ParseSelectItem and ParseColumnRef, which branches into ParseFunction
 * for calls. ParseWhere feeds ParseCriteriaExpression, which builds a Condition tree on an operand
 * stack and an operator stack and calls ParseComparison for each leaf. The parsed pieces land in
 * shared fields (columns, where, columnNames, parameterCounter) that the writing, lookup, cloning
 * and parameter-collection methods read later. BuildSql and CreateEmpty are left to derived
 * classes, since the base versions return an empty string and null.
 */
using System;
using System.Collections;

namespace QuadeRix
{
    public class SelectQuery2
    {
        /// <summary>
        /// Table passed to ParseColumnRef while parsing, and written into the Address of every
        /// select item by ParseSelectItem, overwriting whatever the item held.
        /// </summary>
        private string defaultTable;
        /// <summary>
        /// Set by ParseSelectColumns from the token that follows INTO in the select list.
        /// </summary>
        protected internal string intoTable;
        /// <summary>
        /// Set only when the INTO target is followed by IN; it takes the token after IN.
        /// </summary>
        protected internal string schemaName;
        /// <summary>
        /// Characters stripped, in both cases, by WriteAliasedName when it has to shorten an
        /// identifier.
        /// </summary>
        private static string[] vowels = new string[] { "a", "e", "i", "o", "u", "y", "A", "E", "I", "O", "U", "Y" };
        public TypedTable<string, string> parameters = new TypedTable<string, string>();
        /// <summary>
        /// Looked up case-insensitively by FindAliasKey; ResolveAlias uses the mapped value in
        /// place of the key.
        /// </summary>
        public TypedTable<string, string> aliasMap = new TypedTable<string, string>();
        public TypedTable<string, Token> columnMap = new TypedTable<string, Token>();
        /// <summary>
        /// Select-list items in the order they were parsed; Security decides how each one is
        /// written (Level0 plain column, Level1 expression, Level2 function).
        /// </summary>
        public ListWrapper<BusConnection9> columns = new ListWrapper<BusConnection9>();
        public Token delimiter = Token.Empty;
        public string hint = "";
        public string suffix = "";
        public Condition where = null;
        public Condition having = null;
        public ListWrapper<ParameterBinding> joins = new ListWrapper<ParameterBinding>();
        public ListWrapper<Token> literals = new ListWrapper<Token>();
        public ListWrapper<ParseState> orderItems = new ListWrapper<ParseState>();
        public bool distinct = false;
        public bool top = false;
        public bool hasFunctions = false;
        /// <summary>
        /// -1 here and in offset is the value for "not set"; Clone copies both unchanged.
        /// </summary>
        public int limit = -1;
        public int offset = -1;
        /// <summary>
        /// Starts at 1 and goes up by one for every placeholder ParseComparison meets, whether
        /// alone or inside an IN list, so parameter names follow the order of appearance in the
        /// WHERE text.
        /// </summary>
        protected internal int parameterCounter = 1;
        /// <summary>
        /// Text of every State6 token met by RecordColumnNames and ParseColumnRef, in the order
        /// met.
        /// </summary>
        public ListWrapper<string> columnNames = new ListWrapper<string>();
        /// <summary>
        /// Not public: instances come from derived classes or from code in the same assembly.
        /// </summary>
        protected internal SelectQuery2()
        {
        }

        /// <summary>
        /// Returns the value mapped to name in aliasMap, or name itself when FindAliasKey finds
        /// nothing and returns the empty string, or finds an empty value.
        /// </summary>
        public string ResolveAlias(string name)
        {
            string key = this.FindAliasKey(name);
            return (key == null || EncodeStream.GetStringLength<string>(key, 579, 628) <= 0) ? name : key;
        }

        /// <summary>
        /// Looks up column among the plain (Level0) select items and returns the matching item's
        /// Alias with any prefix up to its last dot removed; if nothing matches, or column is null,
        /// column is returned as given.
        /// </summary>
        public string ResolveTableName(string table, string column)
        {
            if (column != null)
            {
                // Both the requested table and each item's table go through ResolveAlias, so an
                // alias and the table it maps to compare equal.
                string resolvedTable = (table != null) ? ResolveAlias(table) : null;
                using (ListWrapperEnumerator<BusConnection9> enumerator = columns.GetTypedEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        BusConnection9 item = (BusConnection9)enumerator.Current;
                        if (item.Security == TraceLevel.Level0)
                        {
                            // Items that have no Address fall back to the hint field as their
                            // table.
                            string itemTable = (item.Address != null) ? ResolveAlias(item.Address) : hint;
                            // A null table puts no table filter on the search, so the first item
                            // whose column matches wins, whatever its table.
                            if (resolvedTable != null && !TextCodec.EqualsIgnoreCase(resolvedTable, itemTable))
                            {
                                continue;
                            }

                            // Either the output name (Path) or the source column (Alias) can
                            // match, compared case-insensitively.
                            if (TextCodec.EqualsIgnoreCase(column, item.Path) || TextCodec.EqualsIgnoreCase(column, item.Alias))
                            {
                                string name = item.Alias;
                                // Example: Alias "orders.total" has its last dot at 6, so "total"
                                // is returned; an Alias with no dot is returned whole.
                                int dot = OpeningParenToken.FindLastIndex<string>(name, '.', 472, 'Ɯ');
                                if (dot > -1)
                                {
                                    return TextCodec.Substring(name, dot + 1, EncodeStream.GetStringLength<string>(name, 971, 1020));
                                }
                                else
                                {
                                    return name;
                                }
                            }
                        }
                    }
                }
            }

            return column;
        }

        /// <summary>
        /// Scans every key of aliasMap with a case-insensitive compare; it returns the empty
        /// string, not null, when no key matches.
        /// </summary>
        public string FindAliasKey(string name)
        {
            ListCursor cursor = (ListCursor)this.aliasMap.KeyList();
            while (cursor.HasNext())
            {
                string key = (string)cursor.Next();
                if (TextCodec.EqualsIgnoreCase(key, name))
                {
                    return this.aliasMap.Get(key) as string;
                }
            }

            return "";
        }

        /// <summary>
        /// Collects the Alias of every select item, function and expression items included, in list
        /// order and keeping duplicates.
        /// </summary>
        public ListWrapper<string> GetTableNames()
        {
            ListWrapper<string> names = new ListWrapper<string>();
            using (ListWrapperEnumerator<BusConnection9> enumerator = columns.GetTypedEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BusConnection9 item = (BusConnection9)enumerator.Current;
                    names.Add(item.Alias);
                }
            }

            return names;
        }

        /// <summary>
        /// Merges column into the select list. The first existing item whose Alias equals
        /// column.Alias takes over column.Path and column is dropped; failing that, an item whose
        /// Path already equals column.Path also makes the call a no-op. Only when neither case is
        /// met for any item is column appended.
        /// </summary>
        public void AddSelectItem(BusConnection9 column)
        {
            using (ListWrapperEnumerator<BusConnection9> enumerator = columns.GetTypedEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BusConnection9 item = (BusConnection9)enumerator.Current;
                    string name = item.Alias;
                    string alias = item.Path;
                    if (TextCodec.EqualsIgnoreCase(name, column.Alias))
                    {
                        item.Path = column.Path;
                        return;
                    }
                    else if (TextCodec.EqualsIgnoreCase(alias, column.Path))
                    {
                        return;
                    }
                }
            }

            columns.Add(column);
        }

        /// <summary>
        /// Gathers parameter tokens in a fixed order: first the Transport of each select item that
        /// is a parameter, then those in the WHERE tree, left to right.
        /// </summary>
        public ListWrapper<Token> CollectColumns()
        {
            ListWrapper<Token> result = new ListWrapper<Token>();
            using (ListWrapperEnumerator<BusConnection9> enumerator = columns.GetTypedEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BusConnection9 item = (BusConnection9)enumerator.Current;
                    if (item.Transport != null && item.Transport.IsParameter())
                    {
                        result.Add(item.Transport);
                    }
                }
            }

            this.CollectParameters(result, this.where);
            return result;
        }

        /// <summary>
        /// Walks the condition tree depth-first. Leaves are BinaryCondition2 comparisons; any other
        /// node is handled as a BinaryCondition and both of its sides are visited, Left before
        /// Right.
        /// </summary>
        private void CollectParameters(ListWrapper<Token> result, Condition condition)
        {
            if (condition == null)
            {
                return;
            }

            if (condition is BinaryCondition2)
            {
                BinaryCondition2 comparison = (BinaryCondition2)(object)condition;
                // A right-hand side that is itself a parameter is taken whole; otherwise, if it is
                // a TokenList, as an IN list is, each parameter inside it is taken in list order.
                if (comparison.rightToken != null && comparison.rightToken.IsParameter())
                {
                    result.Add(comparison.rightToken);
                }
                else if (comparison.rightToken is TokenList)
                {
                    TokenList list = (TokenList)(object)comparison.rightToken;
                    for (int index = 0; index < list.Count(); index++)
                    {
                        Token token = (Token)list.GetToken(index);
                        if (token.IsParameter())
                        {
                            result.Add(token);
                        }
                    }
                }
            }
            else
            {
                BinaryCondition logical = (BinaryCondition)(object)condition;
                this.CollectParameters(result, logical.Left);
                this.CollectParameters(result, logical.Right);
            }
        }

        /// <summary>
        /// Builds a copy starting from the instance CreateEmpty returns, so a derived class has to
        /// override CreateEmpty for this to work.
        /// </summary>
        public SelectQuery2 Clone()
        {
            SelectQuery2 clone = this.CreateEmpty();
            // Select items are rebuilt through each item's own Clone, so later changes to the
            // copy's items, such as new aliases, do not reach this instance.
            clone.columns = new ListWrapper<BusConnection9>();
            using (ListWrapperEnumerator<BusConnection9> enumerator = columns.GetTypedEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BusConnection9 item = (BusConnection9)enumerator.Current;
                    clone.columns.Add(item.Clone());
                }
            }

            clone.hint = hint;
            clone.suffix = suffix;
            if (this.where != null)
            {
                clone.where = this.where.Clone();
            }

            clone.joins = new ListWrapper<ParameterBinding>();
            using (ListWrapperEnumerator<ParameterBinding> enumerator = joins.GetTypedEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ParameterBinding binding = (ParameterBinding)enumerator.Current;
                    // Each join binding is rebuilt from its Column and Binding values.
                    clone.joins.Add(new ParameterBinding(binding.Column, binding.Binding));
                }
            }

            // Literals and order items are appended to whatever lists the new instance already
            // holds, and the same elements are added as they stand.
            using (ListWrapperEnumerator<Token> enumerator = this.literals.GetTypedEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Token literal = (Token)enumerator.Current;
                    clone.literals.Add(literal);
                }
            }

            using (ListWrapperEnumerator<ParseState> enumerator = orderItems.GetTypedEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ParseState orderItem = (ParseState)enumerator.Current;
                    clone.orderItems.Add(orderItem);
                }
            }

            // The three tables are rebuilt key by key into new tables. Fields not set in this
            // method (where is cloned, but having, delimiter, intoTable, schemaName, hasFunctions,
            // columnNames, parameterCounter and defaultTable are not) keep whatever CreateEmpty
            // gave the new instance.
            if (parameters != null)
            {
                clone.parameters = new TypedTable<string, string>();
                ListCursor cursor = (ListCursor)parameters.KeyList();
                while (cursor.HasNext())
                {
                    string key = (string)cursor.Next();
                    clone.parameters.Put(key, parameters.Get(key) as string);
                }
            }

            if (this.aliasMap != null)
            {
                clone.aliasMap = new TypedTable<string, string>();
                ListCursor cursor = (ListCursor)this.aliasMap.KeyList();
                while (cursor.HasNext())
                {
                    string key = (string)cursor.Next();
                    clone.aliasMap.Put(key, this.aliasMap.Get(key) as string);
                }
            }

            if (this.columnMap != null)
            {
                clone.columnMap = new TypedTable<string, Token>();
                ListCursor cursor = (ListCursor)columnMap.KeyList();
                while (cursor.HasNext())
                {
                    string key = (string)cursor.Next();
                    clone.columnMap.Put(key, this.columnMap.Get(key) as Token);
                }
            }

            clone.distinct = distinct;
            clone.top = top;
            clone.limit = limit;
            clone.offset = offset;
            return clone;
        }

        /// <summary>
        /// Renders the statement with IdentifierQuoter.BracketQuoter; the text itself comes from
        /// the BuildSql override of the derived class.
        /// </summary>
        public string GetSql()
        {
            return this.BuildSql(IdentifierQuoter.BracketQuoter);
        }

        public virtual string BuildSql(IdentifierQuoter quoter)
        {
            return "";
        }

        protected internal virtual SelectQuery2 CreateEmpty()
        {
            return null;
        }

        /// <summary>
        /// Writes the select list separated by ", ". A plain column is written quoted, except "*"
        /// which is written as is, and it gets " AS " plus its Path only when the Path is non-empty
        /// and differs from the Alias. Function items (Level2) are written through
        /// SqlFunction.ToSql, and expression items (Level1) are always written with " AS " and
        /// their generated Path.
        /// </summary>
        protected internal void WriteColumns(TextBuilder builder, IdentifierQuoter quoter)
        {
            bool needsSeparator = false;
            using (ListWrapperEnumerator<BusConnection9> enumerator = columns.GetTypedEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BusConnection9 item = (BusConnection9)enumerator.Current;
                    if (needsSeparator)
                    {
                        builder.Append(", ");
                    }

                    if (item.Security == TraceLevel.Level0)
                    {
                        if (TextHelper2.Matches<string, string>(item.Alias, "*", 542, 553))
                        {
                            builder.Append(item.Alias);
                        }
                        else
                        {
                            builder.Append(quoter.QuoteIdentifier(item.Alias));
                        }

                        if (item.Path != null && !TextHelper2.Matches<string, string>(item.Path, "", 4, 51) && !TextHelper2.Matches<string, string>(item.Path, item.Alias, 793, 814))
                        {
                            builder.Append(" AS ").Append(quoter.QuoteIdentifier(item.Path));
                        }
                    }
                    else if (item.Security == TraceLevel.Level2)
                    {
                        builder.Append(((SqlFunction)(object)item).ToSql(quoter));
                        if (item.Path != null && !TextHelper2.Matches<string, string>(item.Path, "", 714, 765))
                        {
                            builder.Append(" AS ").Append(quoter.QuoteIdentifier(item.Path));
                        }
                    }
                    else if (item.Security == TraceLevel.Level1)
                    {
                        builder.Append(SqlParser.P(item.Transport, quoter)).Append(" AS ").Append(quoter.QuoteIdentifier(item.Path));
                    }

                    needsSeparator = true;
                }
            }
        }

        /// <summary>
        /// Appends the quoted name to builder, preceded by "," when builder already has text, and
        /// returns the name to use as an alias. Unless keepName is set, the vowels are stripped
        /// when there is no limit (maxLength -1) or the name is longer than maxLength. The result
        /// is then cut to maxLength, and " AS " plus the new name is appended only if it changed.
        /// </summary>
        public static string WriteAliasedName(TextBuilder builder, string name, int maxLength, bool keepName)
        {
            if (builder.Length > 0)
            {
                builder.Append(",");
            }

            // This always uses BracketQuoter, whatever quoter the caller of WriteColumnList passed
            // in.
            builder.Append(IdentifierQuoter.BracketQuoter.QuoteIdentifier(name));
            bool aliased = false;
            if (!keepName)
            {
                // Example: name "Quantity" with maxLength 3 and keepName false: length 8 exceeds
                // 3, removing a, e, i, o, u and y gives "Qntt", length 4 still exceeds 3, so the
                // alias becomes "Qnt".
                if (maxLength == -1 || (maxLength != -1 && EncodeStream.GetStringLength<string>(name, 922, 941) > maxLength))
                {
                    string[] letters = vowels;
                    for (int index = 0; index < letters.Length; index++)
                    {
                        string vowel = letters[index];
                        name = TransferPump.ReplaceText<string, string, string>(name, vowel, "", '!', '-');
                    }

                    aliased = true;
                }
            }

            if (maxLength != -1 && EncodeStream.GetStringLength<string>(name, 227, 212) > maxLength)
            {
                name = TextCodec.Substring(name, 0, maxLength);
                aliased = true;
            }

            if (aliased)
            {
                builder.Append(" AS ").Append(IdentifierQuoter.BracketQuoter.QuoteIdentifier(name));
            }

            return name;
        }

        /// <summary>
        /// Writes the select list in the same shapes as WriteColumns, but can fit every plain name
        /// into maxLength through WriteAliasedName; keepNames together with maxLength -1 gives
        /// output in the same form as WriteColumns.
        /// </summary>
        protected internal void WriteColumnList(TextBuilder builder, IdentifierQuoter quoter, ListWrapper<MelmeTro.RSBItem> tableColumns, int maxLength, bool keepNames)
        {
            bool needsSeparator = false;
            using (ListWrapperEnumerator<BusConnection9> enumerator = columns.GetTypedEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BusConnection9 item = (BusConnection9)enumerator.Current;
                    if (needsSeparator)
                    {
                        builder.Append(", ");
                    }

                    if (item.Security == TraceLevel.Level0)
                    {
                        if (TextHelper2.Matches<string, string>(item.Alias, "*", 849, 870))
                        {
                            // With no shortening requested, "*" stays "*"; otherwise it is
                            // expanded into the "columnname" attribute of each entry in
                            // tableColumns, so each one can get its own shortened alias.
                            if (keepNames && maxLength == -1)
                            {
                                builder.Append(item.Alias);
                            }
                            else
                            {
                                // starBuilder starts empty, so the first expanded name has no
                                // leading comma and the rest are joined by "," with no space.
                                TextBuilder starBuilder = new TextBuilder();
                                using (ListWrapperEnumerator<MelmeTro.RSBItem> columnEnumerator = tableColumns.GetTypedEnumerator())
                                {
                                    while (columnEnumerator.MoveNext())
                                    {
                                        MelmeTro.RSBItem tableColumn = (MelmeTro.RSBItem)columnEnumerator.Current;
                                        WriteAliasedName(starBuilder, tableColumn.GetAttr("columnname"), maxLength, keepNames);
                                    }
                                }

                                builder.Append(starBuilder);
                            }
                        }
                        else
                        {
                            // When the item already carries its own distinct output name, the
                            // source column is written quoted and unchanged, because the
                            // shortening is applied to that output name below instead.
                            if ((keepNames && maxLength == -1) || (item.Path != null && !TextHelper2.Matches<string, string>(item.Path, "", 906, 957) && !TextHelper2.Matches<string, string>(item.Path, item.Alias, 903, 944)))
                            {
                                builder.Append(quoter.QuoteIdentifier(item.Alias));
                            }
                            else
                            {
                                TextBuilder nameBuilder = new TextBuilder();
                                WriteAliasedName(nameBuilder, item.Alias, maxLength, keepNames);
                                builder.Append(nameBuilder);
                            }
                        }

                        if (item.Path != null && !TextHelper2.Matches<string, string>(item.Path, "", 302, 281) && !TextHelper2.Matches<string, string>(item.Path, item.Alias, 751, 728))
                        {
                            if (keepNames && maxLength == -1)
                            {
                                builder.Append(" AS ").Append(quoter.QuoteIdentifier(item.Path));
                            }
                            else
                            {
                                // The throwaway builder is used only for the shortened name
                                // WriteAliasedName returns; the text it appends to that builder is
                                // dropped.
                                string alias = WriteAliasedName(new TextBuilder(), item.Path, maxLength, keepNames);
                                builder.Append(" AS ").Append(quoter.QuoteIdentifier(alias));
                            }
                        }
                    }
                    else if (item.Security == TraceLevel.Level2)
                    {
                        builder.Append(((SqlFunction)(object)item).ToSql(quoter));
                        if (item.Path != null && !TextHelper2.Matches<string, string>(item.Path, "", 155, 172))
                        {
                            builder.Append(" AS ").Append(quoter.QuoteIdentifier(item.Path));
                        }
                    }
                    else if (item.Security == TraceLevel.Level1)
                    {
                        builder.Append(SqlParser.P(item.Transport, quoter)).Append(" AS ").Append(quoter.QuoteIdentifier(item.Path));
                    }

                    needsSeparator = true;
                }
            }
        }

        /// <summary>
        /// Expects where to be non-null; callers check that ParseWhere actually set it.
        /// </summary>
        protected internal void WriteWhere(TextBuilder builder, IdentifierQuoter quoter)
        {
            this.where.AppendTo(builder, quoter);
        }

        /// <summary>
        /// Records the text of each State6 token in columnNames, continuing only while the tokens
        /// the parser gives back are of kind State6.
        /// </summary>
        protected internal void RecordColumnNames(SqlParser parser)
        {
            Token current = parser.A();
            if (current.Kind == ConnectionState2.State6)
            {
                columnNames.Add(current.Text);
            }

            while (parser.D().Kind == ConnectionState2.State6)
            {
                Token next = parser.v();
                columnNames.Add(next.Text);
            }
        }

        /// <summary>
        /// Parses comma-separated select items until terminator or the end of the statement. Each
        /// item gets a Path unique within this call before it is added to columns, and any function
        /// item sets hasFunctions. An INTO clause met after an item is recorded in intoTable (and
        /// schemaName for INTO ... IN). Any other token raises a parse error naming terminator and
        /// the token found.
        /// </summary>
        protected internal void ParseSelectColumns(SqlParser parser, string terminator)
        {
            // Names used so far in this select list; it is local, so uniqueness only holds within
            // one call.
            ObjectTable usedNames = new ObjectTable();
            BusConnection9 item = null;
            Token token = parser.v();
            while (true)
            {
                item = this.ParseSelectItem(parser);
                this.AssignUniqueAlias(usedNames, item);
                if ((object)item is SqlFunction)
                {
                    hasFunctions = true;
                }

                columns.Add(item);
                token = parser.A();
                if (ConnectionFacade5.ValuesEqual<object, object>(token, "INTO", 454, 415))
                {
                    intoTable = parser.v().Text;
                    Token next = parser.D();
                    if (ConnectionFacade5.ValuesEqual<object, object>(next, "IN", 181, 236))
                    {
                        parser.v();
                        schemaName = parser.v().Text;
                    }

                    token = parser.v();
                }

                if (ConnectionFacade5.ValuesEqual<object, object>(token, terminator, 85, 12) || token.IsEmpty())
                {
                    break;
                }
                else if (ConnectionFacade5.ValuesEqual<object, object>(token, ",", 94, 7))
                {
                    parser.v();
                }
                else
                {
                    throw parser.j(
                        ExceptionFactory.o(
                            "Expected column name, ',', or '{0}'. Found '{1}'.",
                            new object[] { terminator, token }
                        )
                    );
                }
            }
        }

        /// <summary>
        /// Makes the output name unique. An explicit, non-empty Path is used as the base; otherwise
        /// the column Alias is, keeping any schema part when the original token was quoted.
        /// </summary>
        private void AssignUniqueAlias(ObjectTable usedNames, BusConnection9 item)
        {
            if (item.Path != null && !TextHelper2.Matches<string, string>(item.Path, "", 464, 487))
            {
                item.Path = this.MakeUniqueName(usedNames, item.Path, false);
            }
            else
            {
                item.Path = this.MakeUniqueName(usedNames, item.Alias, item.DefaultTransport.Quoted);
            }
        }

        /// <summary>
        /// Unquoted names go through SqlStatement.StripSchema first. While the name is already in
        /// usedNames, a new name is built from the base name and a counter that starts at 1, and
        /// the final name is recorded so later items avoid it.
        /// </summary>
        private string MakeUniqueName(ObjectTable usedNames, string name, bool quoted)
        {
            name = quoted ? name : SqlStatement.StripSchema(name);
            string baseName = name;
            for (int counter = 1; ContainsName(usedNames, name); counter++)
            {
                // If there is already a column name or alias in the list, we need to come up with something unique.
                name = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(baseName, counter, 975, 962);
            }

            usedNames.Set(name, name);
            return name;
        }

        /// <summary>
        /// Linear, case-insensitive scan of the keys; a null key compares as the empty string.
        /// </summary>
        private bool ContainsName(ObjectTable usedNames, string name)
        {
            bool found = false;
            ListCursor cursor = (ListCursor)usedNames.KeyList();
            while (cursor.HasNext())
            {
                object key = cursor.Next();
                if (SameText((key == null) ? "" : EdiHelpers.FormatAsString<object>(key, '\u0004', 66), name))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Parses one select item together with an optional alias. A following token is taken as
        /// the alias (Path) only when it is of kind State0 and is not ",", FROM, INTO or the end;
        /// an "as" in front of it is passed over first.
        /// </summary>
        protected internal BusConnection9 ParseSelectItem(SqlParser parser)
        {
            // Get the first column.
            BusConnection9[] result = new BusConnection9[1];
            ParseColumnRef(parser, true, defaultTable, result);
            BusConnection9 item = result[0];
            // Every select item is tied to defaultTable here, whatever table prefix was written in
            // the SQL.
            item.Address = defaultTable;
            Token token = parser.v();

            if (!ConnectionFacade5.ValuesEqual<object, object>(token, ",", 487, 446) &&
                !ConnectionFacade5.ValuesEqual<object, object>(token, "FROM", 433, 488) &&
                !token.IsEmpty() &&
                !ConnectionFacade5.ValuesEqual<object, object>(token, "INTO", 758, 687) &&
                token.Kind == ConnectionState2.State0)
            {
                if (ConnectionFacade5.ValuesEqual<object, object>(token, "as", 492, 437))
                {
                    token = parser.v();
                }

                item.Path = token.Text;
                parser.v();
            }

            return item;
        }

        /// <summary>
        /// Parses a column reference, literal or function call and puts the new item into
        /// result[0]; the array works as an output slot so the caller gets both the item and the
        /// returned token. fromCurrent chooses between parser.A() and parser.v() for the first
        /// token.
        /// </summary>
        protected internal Token ParseColumnRef(SqlParser parser, bool fromCurrent, string table, BusConnection9[] result)
        {
            result[0] = new BusConnection9("");
            Token token = fromCurrent ? parser.A() : parser.v();
            // A leading State6 token is recorded in columnNames and the next token is used as the
            // column.
            if (token.Kind == ConnectionState2.State6)
            {
                columnNames.Add(token.Text);
                token = parser.v();
            }

            if (token.IsEmpty())
            {
                throw parser.j(ExceptionFactory.o("Unexpected end of statement while parsing column name.", new object[0]));
            }

            Token next = parser.D();
            // For table.column the part before the dot is not kept on the item; only the token
            // after the dot becomes the column.
            if (ConnectionFacade5.ValuesEqual<object, object>(next, ".", 830, 871))
            {
                parser.v();
                token = parser.v();
                if (token.IsEmpty())
                {
                    throw parser.j(ExceptionFactory.o("Expected column name after table name, but statement ended prematurely.", new object[0]));
                }
            }
            else if (ConnectionFacade5.ValuesEqual<object, object>(next, "(", 39, 126))
            {
                SqlFunction function = this.ParseFunction(parser, table, result);
                result[0] = function;
            }

            BusConnection9 item = result[0];
            // A function with no explicit Path gets one from SqlFunction.BuildParameterKey.
            if ((object)item is SqlFunction)
            {
                if (item.Path == null || EncodeStream.GetStringLength<string>(item.Path, 548, 531) <= 0)
                {
                    item.Path = SqlFunction.BuildParameterKey((SqlFunction)(object)item);
                }
            }
            else if (token.Kind != ConnectionState2.State0)
            {
                item.DefaultTransport = new Token(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Column", (object)columns.GetItemCount(), 250, 247), ConnectionState2.State0);
                item.Path = item.Alias = item.DefaultTransport.Text;
                item.Transport = token;
                item.Security = TraceLevel.Level1;
            }
            else
            {
                item.DefaultTransport = token;
                item.Alias = token.Text;
            }

            return token;
        }

        /// <summary>
        /// Despite its name, this parses the WHERE clause exactly as ParseWhere does with
        /// allowUnmatchedParen false.
        /// </summary>
        public void SkipWhere(SqlParser parser, bool required)
        {
            this.ParseWhere(parser, required, false);
        }

        /// <summary>
        /// An empty token clears where. A token other than WHERE raises an error only when required
        /// is set, and otherwise leaves where as it was. After WHERE the criteria are parsed into
        /// where.
        /// </summary>
        public void ParseWhere(SqlParser parser, bool required, bool allowUnmatchedParen)
        {
            Token token = parser.v();
            if (token.IsEmpty())
            {
                this.where = null;
            }
            else if (!ConnectionFacade5.ValuesEqual<object, object>(token, "WHERE", 948, 1005))
            {
                if (required)
                {
                    throw parser.j(ExceptionFactory.o("Expected WHERE. Found {0}", new object[] { parser.A() }));
                }
            }
            else
            {
                this.where = this.ParseCriteriaExpression(parser, allowUnmatchedParen);
                parser.v();
            }
        }

        protected internal Condition ParseCriteria(SqlParser parser)
        {
            return this.ParseCriteriaExpression(parser, false);
        }

        /// <summary>
        /// Operator-precedence parse of the criteria into a Condition tree: comparisons are pushed
        /// as operands, and NOT, AND, OR and parentheses as operators, which are reduced through
        /// ReduceStack. Parsing stops at the end of the statement, at a non-operator token that
        /// follows an operand (such as a following clause keyword), or at a closing parenthesis it
        /// cannot match.
        /// </summary>
        protected internal Condition ParseCriteriaExpression(SqlParser parser, bool allowUnmatchedParen)
        {
            Token token = parser.D();
            if (token.IsEmpty())
            {
                throw parser.j(ExceptionFactory.o("Expected criteria after 'WHERE', but statement ended prematurely.", new object[0]));
            }

            GenericStack<Condition> operands = new GenericStack<Condition>();
            GenericStack<AccessMode> operators = new GenericStack<AccessMode>();
            bool lastWasOperand = false;
            // Depth is held in a one-element array so that ParseComparison can change it when it
            // takes over a parenthesis.
            int[] depth = new int[1];
            depth[0] = 0;
            while (true)
            {
                token = parser.D();
                if (token.IsEmpty())
                {
                    break;
                }

                AccessMode op = this.ToLogicalOperator(token.Text);
                if (op == AccessMode.Mode0)
                {
                    if (lastWasOperand)
                    {
                        break;
                    }

                    operands.Push(this.ParseComparison(parser, operators, depth));
                    lastWasOperand = true;
                    continue;
                }

                lastWasOperand = false;
                parser.v();
                // Example: for NOT (a = 1 AND b = 2), NOT and "(" are pushed, and the ")" reduces
                // AND and pops "(" back at depth 0. The waiting NOT then negates the result in
                // place, giving a != 1 OR b != 2.
                if (op == AccessMode.Mode4)
                {
                    depth[0]++;
                    operators.Push(op);
                }
                else if (op == AccessMode.Mode1)
                {
                    operators.Push(op);
                }
                else if (op == AccessMode.Mode5)
                {
                    depth[0]--;
                    bool matched = false;
                    while (operators.Count() > 0)
                    {
                        AccessMode pending = operators.Pop();
                        if (pending == AccessMode.Mode4)
                        {
                            matched = true;
                            break;
                        }

                        this.ReduceStack(operands, pending);
                    }

                    // A ")" with no "(" on the stack is an error only when parser.F is not
                    // positive and allowUnmatchedParen is false; otherwise StepBack is called and
                    // parsing stops here.
                    if (!matched)
                    {
                        if (parser.F <= 0 && !allowUnmatchedParen)
                        {
                            throw parser.j(ExceptionFactory.o("Found ')' with no matching '('.", new object[0]));
                        }

                        parser.StepBack();
                        break;
                    }

                    if (depth[0] == 0)
                    {
                        if (operators.Count() > 0 && operators.Peek() == AccessMode.Mode1)
                        {
                            operators.Pop();
                            this.NegateCondition(operands.Peek());
                        }

                        // After a group closes at depth 0, parsing goes on only if the next token
                        // is AND, OR or of kind State5.
                        token = parser.D();
                        if (!ConnectionFacade5.ValuesEqual<object, object>(token, "AND", 761, 672) && !ConnectionFacade5.ValuesEqual<object, object>(token, "OR", 818, 875) && token.Kind != ConnectionState2.State5)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Pending operators are reduced while the incoming operator compares greater
                    // than the one on top of the stack; the first pending one that is greater than
                    // or equal stops the reduction and the new operator is pushed.
                    while (operators.Count() > 0)
                    {
                        AccessMode pending = operators.Peek();
                        if (op <= pending)
                        {
                            break;
                        }

                        operators.Pop();
                        this.ReduceStack(operands, pending);
                    }

                    operators.Push(op);
                }
            }

            // Operators left at the end are reduced in stack order, and a "(" still waiting is
            // reported as unmatched.
            while (operators.Count() > 0)
            {
                AccessMode pending = operators.Pop();
                if (pending == AccessMode.Mode5 || pending == AccessMode.Mode4)
                {
                    throw parser.j(ExceptionFactory.o("Found '(' with no matching ')'.", new object[0]));
                }

                ReduceStack(operands, pending);
            }

            return operands.Pop();
        }

        /// <summary>
        /// Negates a condition in place. AND and OR swap and both sides are negated recursively (De
        /// Morgan), while a comparison's operator is replaced by its opposite. An operator with no
        /// opposite in the list raises an SqlException.
        /// </summary>
        protected internal void NegateCondition(Condition condition)
        {
            if (condition is BinaryCondition)
            {
                BinaryCondition logical = (BinaryCondition)(object)condition;
                switch (logical.Operator)
                {
                    case AccessMode.Mode2:
                        logical.Operator = AccessMode.Mode3;
                        this.NegateCondition(logical.Left);
                        this.NegateCondition(logical.Right);
                        break;
                    case AccessMode.Mode3:
                        logical.Operator = AccessMode.Mode2;
                        this.NegateCondition(logical.Left);
                        this.NegateCondition(logical.Right);
                        break;
                }
            }
            else
            {
                BinaryCondition2 comparison = (BinaryCondition2)(object)condition;
                if (TextHelper2.Matches<string, string>(comparison.operatorText, "=", 643, 692))
                {
                    comparison.operatorText = "!=";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, "!=", 997, 978))
                {
                    comparison.operatorText = "=";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, "<", 660, 675))
                {
                    comparison.operatorText = ">=";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, ">", 238, 217))
                {
                    comparison.operatorText = "<=";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, ">=", 329, 382))
                {
                    comparison.operatorText = "<";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, "<=", 925, 938))
                {
                    comparison.operatorText = ">";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, "IS", 23, 32))
                {
                    comparison.operatorText = "IS NOT";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, "IS NOT", 884, 835))
                {
                    comparison.operatorText = "IS";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, "LIKE", 756, 707))
                {
                    comparison.operatorText = "NOT LIKE";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, "NOT LIKE", 357, 338))
                {
                    comparison.operatorText = "LIKE";
                }
                else if (TextHelper2.Matches<string, string>(comparison.operatorText, "IN", 822, 769))
                {
                    comparison.operatorText = "NOT IN";
                }
                else if (comparison.operatorText.Equals("NOT IN"))
                {
                    comparison.operatorText = "IN";
                }
                else
                {
                    throw ExceptionFactory.j("SqlException", "Unable to negate the operator {0}", new object[] { comparison.operatorText });
                }
            }
        }

        /// <summary>
        /// NOT negates the top operand without popping it. AND and OR pop the right operand, then
        /// the left, and push a BinaryCondition joining them, so at least two operands have to be
        /// on the stack.
        /// </summary>
        protected internal void ReduceStack(GenericStack<Condition> operands, AccessMode op)
        {
            if (op == AccessMode.Mode1)
            {
                this.NegateCondition(operands.Peek());
            }
            else
            {
                Condition right = operands.Pop();
                Condition left = operands.Pop();
                Condition combined = new BinaryCondition(op, left, right);
                operands.Push(combined);
            }
        }

        /// <summary>
        /// Words are matched case-insensitively; anything that is not AND, NOT, OR or a parenthesis
        /// maps to Mode0, meaning "not an operator".
        /// </summary>
        protected internal AccessMode ToLogicalOperator(string text)
        {
            AccessMode op;
            if (TextCodec.EqualsIgnoreCase(text, "and"))
            {
                op = AccessMode.Mode2;
            }
            else if (TextCodec.EqualsIgnoreCase(text, "not"))
            {
                op = AccessMode.Mode1;
            }
            else if (TextCodec.EqualsIgnoreCase(text, "or"))
            {
                op = AccessMode.Mode3;
            }
            else if (TextHelper2.Matches<string, string>(text, "(", 538, 557))
            {
                op = AccessMode.Mode4;
            }
            else if (TextHelper2.Matches<string, string>(text, ")", 42, 29))
            {
                op = AccessMode.Mode5;
            }
            else
            {
                op = AccessMode.Mode0;
            }

            return op;
        }

        /// <summary>
        /// Parses one comparison leaf: a column reference or function, an operator, and a
        /// right-hand side. "IS NOT", "NOT LIKE" and "NOT IN" are merged into one operator token
        /// and "&lt;&gt;" is turned into "!=", so NegateCondition can invert any of them later.
        /// </summary>
        protected internal Condition ParseComparison(SqlParser parser, GenericStack<AccessMode> operators, int[] depth)
        {
            BusConnection9[] result = new BusConnection9[1];
            Token left = ParseColumnRef(parser, false, defaultTable, result);     // The one we're checking
            Token op = parser.D();                                                // The op, e.g. '=' or 'LIKE'.
            bool isFunction = (object)result[0] is SqlFunction;
            // The pop and decrement here change the caller's operator stack and depth array, since
            // both are shared with ParseCriteriaExpression.
            if (ConnectionFacade5.ValuesEqual<object, object>(op, ")", 695, 750) && depth[0] > 0 && operators.Count() > 0 && operators.Peek() == AccessMode.Mode4)
            {
                // Reached where function parameters would come out of nesting.
                operators.Pop();
                depth[0]--;
                parser.v();
                op = parser.D();
            }

            // A function followed directly by AND or OR gets an empty operator and an empty State2
            // right-hand side.
            if ((ConnectionFacade5.ValuesEqual<object, object>(op, "AND", 538, 579) || ConnectionFacade5.ValuesEqual<object, object>(op, "OR", 277, 332)) && isFunction)
            {
                // Just a function by itself.
                return new BinaryCondition2((SqlFunction)(object)result[0], "", new Token("", ConnectionState2.State2));
            }

            parser.v();
            if (SameText("IS", op.Text))
            {
                Token next = parser.D();
                if (SameText("NOT", next.Text))
                {
                    parser.v();
                    op = new Token("IS NOT", ConnectionState2.State5);
                }
            }

            if (SameText("<>", op.Text))
            {
                op = new Token("!=", ConnectionState2.State5);
            }

            if (SameText("NOT", op.Text))
            {
                Token next = parser.D();
                if (SameText("LIKE", next.Text))
                {
                    parser.v();
                    op = new Token("NOT LIKE", ConnectionState2.State5);
                }
                else if (SameText("IN", next.Text))
                {
                    parser.v();
                    op = new Token("NOT IN", ConnectionState2.State5);
                }
            }

            Token right = parser.v();
            // IN and NOT IN require a parenthesised list; any other right-hand side raises an
            // SqlException naming the operator.
            if (SameText("IN", op.Text) || SameText("NOT IN", op.Text))
            {
                if (ConnectionFacade5.ValuesEqual<object, object>(right, "(", 843, 786))
                {
                    right = parser.v();
                    TextBuilder subquery = null;
                    TokenList values = null;
                    // A list that starts with SELECT is gathered as subquery text, joined by
                    // spaces with quoted tokens put back in single quotes; any other list is
                    // gathered as value tokens with the commas dropped.
                    if (ConnectionFacade5.ValuesEqual<object, object>(right, "SELECT", 686, 759))
                    {
                        subquery = new TextBuilder();
                    }
                    else
                    {
                        values = new TokenList();
                    }

                    // nesting counts unquoted parentheses inside the list so that only the ")" at
                    // level 0 ends it.
                    int nesting = 0;
                    while (!right.IsEmpty() && !(ConnectionFacade5.ValuesEqual<object, object>(right, ")", 728, 641) && nesting == 0))
                    {
                        if (values != null)
                        {
                            // Example: in a = ? AND b IN (?, ?) the three placeholders get names
                            // built from "@" and 1, 2 and 3 in turn, and parameterCounter ends at
                            // 4.
                            if (ConnectionFacade5.ValuesEqual<object, object>(right, Token.Placeholder, 790, 847))
                            {
                                values.Append(new Token(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("@", (object)parameterCounter++, 664, 661), ConnectionState2.State0));
                            }
                            else if (!ConnectionFacade5.ValuesEqual<object, object>(right, ",", 49, 104))
                            {
                                values.Append(right);
                            }
                        }
                        else
                        {
                            if (subquery.Length > 0)
                            {
                                subquery.Append(" ");
                            }

                            if (right.Quoted)
                            {
                                subquery.Append("'").Append(right.Text).Append("'");
                            }
                            else
                            {
                                subquery.Append(right.Text);
                            }
                        }
                        if (!right.Quoted && ConnectionFacade5.ValuesEqual<object, object>(right, "(", 728, 641))
                        {
                            nesting++;
                        }
                        else if (!right.Quoted && ConnectionFacade5.ValuesEqual<object, object>(right, ")", 728, 641))
                        {
                            nesting--;
                        }

                        right = parser.v();
                    }

                    if (values != null)
                    {
                        // The gathered TokenList itself becomes the right-hand side, which is why
                        // CollectParameters looks inside TokenList values.
                        right = (Token)(object)values;
                        right.Text = EdiHelpers.FormatAsString<object>(values, 'Ɨ', 465);
                    }
                    else
                    {
                        right = new Token(TransferPump.ReplaceText<string, string, string>("(", EdiHelpers.FormatAsString<object>(subquery, 'Ȍ', 586), ")", '5', '>'), ConnectionState2.State2);
                    }
                }
                else
                {
                    throw ExceptionFactory.j(
                        "SqlException",
                        "The [{0}] must be followed by a list of items enclosed in a parenthesis.",
                        new object[] { op.Text }
                    );
                }
            }

            // A missing part is an error unless the left side is a function.
            if ((left.IsEmpty() || op.IsEmpty() || right.IsEmpty()) && !isFunction)
            {
                throw parser.j(ExceptionFactory.o("Unexpected end of statement while parsing criteria.", new object[0]));
            }

            if (ConnectionFacade5.ValuesEqual<object, object>(right, Token.Placeholder, 269, 340))
            {
                right = new Token(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("@", (object)parameterCounter++, 361, 356), ConnectionState2.State0);
            }
            else if (right.Kind == ConnectionState2.State5 && ConnectionFacade5.ValuesEqual<object, object>(right, "(", 826, 867))
            {
                right = parser.v();
                parser.E(")");
            }

            Token following = parser.D();
            SqlFunction function = null;
            if (ConnectionFacade5.ValuesEqual<object, object>(following, "(", 834, 795))
            {
                function = ParseFunction(parser, null, new BusConnection9[1]);
            }

            string escape = null;
            // An ESCAPE clause is read only for LIKE and NOT LIKE, and its text is kept on the
            // comparison.
            if (SameText("LIKE", op.Text) || SameText("NOT LIKE", op.Text))
            {
                if (SameText("ESCAPE", following.Text))
                {
                    parser.v();
                    escape = parser.v().Text;
                }
            }

            // A function on the right-hand side takes priority over the plain right token, and
            // when it is present any ESCAPE text is not used.
            if (isFunction)
            {
                if (function != null)
                {
                    return new BinaryCondition2((SqlFunction)(object)result[0], op.Text, function);
                }
                else
                {
                    return new BinaryCondition2((SqlFunction)(object)result[0], op.Text, right);
                }
            }
            else
            {
                if (function != null)
                {
                    return new BinaryCondition2(left, op.Text, function);
                }
                else if (escape != null)
                {
                    return new BinaryCondition2(left, op.Text, right, escape);
                }
                else
                {
                    return new BinaryCondition2(left, op.Text, right);
                }
            }
        }

        private static bool SameText(string first, string second)
        {
            bool same = TextCodec.EqualsIgnoreCase(first, second);
            return same;
        }

        /// <summary>
        /// Parses a function call whose name is the current token; the tokens between the
        /// parentheses become function.Arguments. An unquoted name such as schema.func is split at
        /// its last dot, and the prefix is added back as the first argument once parsing ends.
        /// </summary>
        private SqlFunction ParseFunction(SqlParser parser, string table, BusConnection9[] result)
        {
            SqlFunction function = new SqlFunction("");
            Token name = parser.A();
            BusConnection9 qualifier = null;
            if (name.Kind == ConnectionState2.State0 && !name.Quoted)
            {
                string text = name.Text;
                int dot = OpeningParenToken.FindLastIndex<string>(text, '.', 440, 'Ǽ');
                if (dot > -1)
                {
                    string prefix = TextCodec.Substring(text, 0, dot);
                    qualifier = new BusConnection9(prefix, prefix, new Token(prefix, ConnectionState2.State0));
                    name = new Token(TextCodec.Substring(text, dot + 1, EncodeStream.GetStringLength<string>(text, 1004, 987)), ConnectionState2.State0);
                }
            }

            function.DefaultTransport = name;
            function.Alias = function.DefaultTransport.Text;
            bool expectingArgument = false;
            parser.v();
            Token token = parser.v();
            bool nested = false;
            // DISTINCT as the first token adds "_DISTINCT" to the function's Alias. A "(" right
            // after it marks the arguments as nested, which makes the loop handle one extra token
            // after each column argument.
            if (function.Alias != null && !token.Quoted && ConnectionFacade5.ValuesEqual<object, object>(token, "DISTINCT", 826, 867))
            {
                function.Alias = PathAndCryptoSupport.JoinPaths<string, string>(function.Alias, "_DISTINCT", 233, 206);
                if (ConnectionFacade5.ValuesEqual<object, object>(parser.D(), "(", 69, 28))
                {
                    // If we're using parenthesis, then skip into the next context.
                    nested = true;
                    parser.v();
                    token = parser.v();
                }
                else
                {
                    token = parser.v();
                }
            }

            // The loop runs until ")", and each token is handled by its kind. An unquoted
            // identifier that is not a parameter (kind State0, or State1 without quotes) is parsed
            // as a column or nested call. A "," is allowed only after an argument. Any other token
            // is taken as an argument only if nothing is waiting for a comma.
            while (!token.Equals((object)")"))
            {
                // Reaching the end inside the parentheses is always an error; the message depends
                // on whether a comma was left without an argument.
                if (token.IsEmpty())
                {
                    if (expectingArgument)
                    {
                        throw parser.j(ExceptionFactory.o("Unexpected end of statement. Expected a parameter.", new object[0]));
                    }

                    throw parser.j(ExceptionFactory.o("Unexpected end of statement. Expected end parenthesis.", new object[0]));
                }

                if (token.MatchesIdentifier("FROM"))
                {
                    throw parser.j(ExceptionFactory.o("Expected end parenthesis. Found {0}.", new object[] { token.Text }));
                }
                else if (!((token.Kind != ConnectionState2.State0 && (token.Kind != ConnectionState2.State1 || token.Quoted)) || token.IsParameter()))
                {
                    this.ParseColumnRef(parser, true, table, result);
                    if (nested)
                    {
                        parser.v();
                    }

                    SessionHandler.CollectState<System.Collections.ArrayList, object>(function.Arguments, result[0], 682, 719);
                    expectingArgument = false;
                    // CAST takes "AS", a State0 data type and an optional (length[, scale]) of
                    // State3 tokens. Data type, length and scale are always added as three more
                    // arguments, with "-1" for a missing length or scale.
                    if (TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(function.Alias, 768, 777), "CAST", 519, 560))
                    {
                        parser.E("AS");
                        Token dataType = parser.v();
                        if (dataType.Kind != ConnectionState2.State0)
                        {
                            throw parser.j(ExceptionFactory.o("Syntax error near [{0}]. Expected datatype.", new object[] { dataType }));
                        }

                        Token length = new Token("-1", ConnectionState2.State3);
                        Token scale = new Token("-1", ConnectionState2.State3);
                        if (ConnectionFacade5.ValuesEqual<object, object>(parser.D(), "(", 232, 177))
                        {
                            parser.v();
                            length = parser.v();
                            if (length.Kind != ConnectionState2.State3)
                            {
                                throw parser.j(ExceptionFactory.o("Syntax error near [{0}]. Expected length.", new object[] { length }));
                            }

                            if (ConnectionFacade5.ValuesEqual<object, object>(parser.D(), ",", 1018, 931))
                            {
                                parser.v();
                                scale = parser.v();
                                if (scale.Kind != ConnectionState2.State3)
                                {
                                    throw parser.j(ExceptionFactory.o("Syntax error near [{0}]. Expected scale.", new object[] { scale }));
                                }
                            }

                            parser.E(")");
                        }

                        SessionHandler.CollectState<System.Collections.ArrayList, object>(function.Arguments, dataType, 110, 11);
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(function.Arguments, length, 1008, 917);
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(function.Arguments, scale, 604, 569);
                    }
                }
                else if (token.MatchesKeyword(","))
                {
                    // A comma is rejected when there is no argument yet or when the previous token
                    // was already a comma.
                    if (function.Arguments.CountItems() == 0 || expectingArgument)
                    {
                        throw parser.j(ExceptionFactory.o("Unexpected delimiter '{0}'.", new object[] { token.Text }));
                    }

                    expectingArgument = true;
                }
                else if (function.Arguments.CountItems() > 0 && !expectingArgument)
                {
                    throw parser.j(ExceptionFactory.o("Expected ',', found '{0}'", new object[] { token.Text }));
                }
                else
                {
                    function.Arguments.Add((object)token);
                    // A State5 token, the kind ParseComparison gives to operators, leaves the
                    // parser waiting for another argument, as a comma does.
                    expectingArgument = token.Kind == ConnectionState2.State5;
                }

                token = parser.v();
            }

            if (qualifier != null)
            {
                function.Arguments.InsertValueAt(0, qualifier);
            }

            return function;
        }
    }
}
