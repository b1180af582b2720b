/*
 * Turns OData request parts (resource path, $select, $filter, $top, $skip, $orderby) into
 * statement objects, checks the column names they reference against a column table, and provides
 * an authentication operation. The static factories on ODataQueryBuilder create a builder around a
 * select, update, insert or delete statement object. Each factory parses the resource path first,
 * and BuildQuery then parses the query options in a fixed order. Filter literals are moved into
 * FilterValues and replaced by numbered "@n" tokens, so entry i of FilterValues belongs to
 * "@(i+1)". ODataValidator checks a finished builder's columns, where tree and order list against
 * a column table. Authenticate decides from user/password or an auth token whether a request is
 * allowed.
 */
using System;
using System.Collections;
using System.Text;

using MelmeTro;
using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// Builder state is Query, FilterValues, Columns and keyColumns; instances come from the static
    /// factories, which fill this state before returning.
    /// </summary>
    internal class ODataQueryBuilder
    {
        /// <summary>
        /// Passes the verbatim string @"\\" (two backslash characters) as the LIKE escape text used
        /// for startswith/endswith/substringof/contains filters.
        /// </summary>
        public static ODataQueryBuilder Parse(string path, string table, string select, string filter, string top, string skip, string orderBy, TypedList<string> keyColumns)
        {
            ODataQueryBuilder builder = BuildQuery(path, table, select, filter, top, skip, orderBy, keyColumns, @"\\");
            return builder;
        }

        /// <summary>
        /// The resource path is parsed before $filter so that a key predicate from the path is
        /// already in Query.where; ParseFilter then ANDs the filter onto it. The loop over columns
        /// returns early on a count column, skipping $select, $top, $skip and $orderby. $select is
        /// parsed only when the path added no columns.
        /// </summary>
        public static ODataQueryBuilder BuildQuery(string path, string table, string select, string filter, string top,
                                             string skip, string orderBy, TypedList<string> keyColumns, string escape)
        {
            ODataQueryBuilder builder = new ODataQueryBuilder();
            builder.Query = new SelectQuery();

            // Only this factory creates FilterValues and Columns, which ParseComparison and
            // CreateFunctionCondition append to; builders from the other factories leave them
            // null.
            builder.FilterValues = new TypedList<Token>();
            builder.Columns = new TypedList<Token>();
            builder.keyColumns = keyColumns;

            // One reader variable is reused, with a fresh SqlParser for each option string, so
            // tokens never carry over from one option to the next.
            SqlParser reader = null;

            builder.ParseResourcePath(path, table);
            if (!string.IsNullOrEmpty(filter))
            {
                reader = new SqlParser(filter, true);
                builder.ParseFilter(reader, escape);
            }

            ListWrapper<BusConnection9> columns = builder.Query.columns;
            if (columns != null && columns.GetItemCount() > 0)
            {
                for (int index = 0; index < columns.GetItemCount(); index++)
                {
                    BusConnection9 column = columns.GetAt(index);
                    // A column with Security Level2 whose alias matches "COUNT" counts as a count
                    // request, and the builder is returned with the remaining options ignored.
                    if (column.Security == TraceLevel.Level2 && TextHelper2.Matches<string, string>(column.Alias, "COUNT", 709, 754))
                    {
                        return builder;
                    }
                }
            }

            // An empty or null $select is treated as "*" and goes through ParseSelect like any
            // other list.
            if (string.IsNullOrEmpty(select)) select = "*";
            if (builder.Query.columns.GetItemCount() == 0)
            {
                reader = new SqlParser(select, true);
                builder.ParseSelect(reader);
            }

            if (!string.IsNullOrEmpty(top))
            {
                reader = new SqlParser(top, true);
                builder.ParseTop(reader);
            }

            if (!string.IsNullOrEmpty(skip))
            {
                reader = new SqlParser(skip, true);
                builder.ParseSkip(reader);
            }

            if (!string.IsNullOrEmpty(orderBy))
            {
                reader = new SqlParser(orderBy, true);
                builder.ParseOrderBy(reader);
            }

            return builder;
        }

        public static ODataQueryBuilder CreateFromKeys(string path, string table, TypedList<string> keyColumns, string[] parameters)
        {
            ODataQueryBuilder builder = new ODataQueryBuilder();
            builder.Query = new UpdateStatement();
            builder.keyColumns = keyColumns;
            builder.ParseResourcePath(path, table);
            builder.AddParameterColumns(parameters);
            return builder;
        }

        /// <summary>
        /// Builds a PlainInsertStatement without key columns, so a "_defaultVALUE" entry in the
        /// path makes ParseResourcePath throw "This primary key is required.".
        /// </summary>
        public static ODataQueryBuilder CreateFromArray(string path, string table, string[] parameters)
        {
            ODataQueryBuilder builder = new ODataQueryBuilder();
            builder.Query = new PlainInsertStatement();
            builder.ParseResourcePath(path, table);
            builder.AddParameterColumns(parameters);
            return builder;
        }

        /// <summary>
        /// Builds a DeleteStatement whose only content is the table and the where clause from the
        /// path's key values.
        /// </summary>
        public static ODataQueryBuilder CreateForEntity(string path, string table, TypedList<string> keyColumns)
        {
            ODataQueryBuilder builder = new ODataQueryBuilder();
            builder.Query = new DeleteStatement();
            builder.keyColumns = keyColumns;
            builder.ParseResourcePath(path, table);
            return builder;
        }

        /// <summary>
        /// Registers the table as hint, delimiter, a parameters entry with an empty value and a
        /// columnMap entry. It then turns each named path argument into "name = value", chained
        /// left-nested with Mode2: arguments A, B, C give ((A AND B) AND C). Finally it checks the
        /// extra path segments.
        /// </summary>
        private void ParseResourcePath(string path, string table)
        {
            Token tableToken = new Token(table, ConnectionState2.State0);
            Query.hint = table;
            Query.delimiter = tableToken;

            Query.parameters.Put(table, "");
            Query.columnMap.Put(table, tableToken);

            if (!FileUtils.IsNullOrEmpty(path))
            {
                ChannelInfo pathInfo = new ChannelInfo("pathinfo_item");
                if (RsbUtilities.ParseFunctionArguments(path, pathInfo))
                {
                    Condition condition = null;
                    System.Collections.ArrayList names = pathInfo.GetNames("*");
                    for (int index = 0; index < names.Count; index++)
                    {
                        string name = names[index] as string;
                        // A "_defaultVALUE" argument compares the first key column with its value;
                        // that comparison replaces anything built so far and the loop stops, so
                        // later arguments are dropped.
                        if (TextHelper2.Matches<string, string>(name, "_defaultVALUE", 823, 768))
                        {
                            if (keyColumns == null || keyColumns.CountItems() <= 0)
                            {
                                throw InvalidRequest("This primary key is required.", path);
                            }
                            else
                            {
                                condition = new BinaryCondition2(
                                    new Token(keyColumns.PeekAt(0), ConnectionState2.State0), "=", new SqlParser(pathInfo.GetValue(name, false)).Next());
                                break;
                            }
                        }

                        Condition keyCondition = new BinaryCondition2(new Token(name, ConnectionState2.State0), "=", new SqlParser(pathInfo.GetValue(name)).Next());
                        // The first comparison stands alone; each later one is combined with the
                        // result so far, with the older chain on the left.
                        condition = condition is Condition ? new BinaryCondition(AccessMode.Mode2, condition, keyCondition) : keyCondition;
                    }

                    Query.where = condition;
                }

                // With two or more segments, the second must be "$count" or the third must be
                // "$value"; anything else throws with the first segment in the message.
                string[] segments = FileUtils.SplitByChar(path, true, '/');
                if (segments != null && segments.Length > 1)
                {
                    bool handled = false;
                    if (FileUtils.EqualsIgnoreCase(segments[1], "$count"))
                    {
                        // Adds COUNT(*) as a column; BuildQuery's check for a count column then
                        // skips the other query options.
                        SqlFunction count = new SqlFunction("COUNT");
                        count.Arguments.Add(new BusConnection9("*", "", new Token("*", ConnectionState2.State0)));
                        count.Path = "COUNT";
                        Query.columns.Add(count);
                        handled = true;
                    }
                    else if (segments.Length > 2 && FileUtils.EqualsIgnoreCase(segments[2], "$value"))
                    {
                        // "$value" is accepted but leaves the query unchanged.
                        handled = true;
                    }

                    if (!handled)
                    {
                        throw InvalidRequest("Unknown parameter name: " + segments[0], path);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a comma-separated list of identifiers; each becomes a column whose name and alias
        /// are both the token text. A token of any other kind, or two identifiers with no comma
        /// between them, throws.
        /// </summary>
        private void ParseSelect(SqlParser reader)
        {
            while (!reader.IsAtEnd())
            {
                Token token = reader.Next();

                if (token.Kind == ConnectionState2.State0)
                {
                    BusConnection9 column = new BusConnection9(token.Text, token.Text, token);
                    Query.columns.Add(column);
                }
                else
                    throw InvalidRequest("An identifier was expected in $select.", reader.GetStatement());

                token = reader.Peek();
                if (!token.IsEmpty())
                {
                    if (ConnectionFacade5.ValuesEqual<object, object>(token, ",", 591, 534))
                    {
                        reader.Next();
                    }
                    else
                    {
                        throw InvalidRequest("A comma was expected.", reader.GetStatement());
                    }
                }
            }
        }

        /// <summary>
        /// Mode2 is the operator ParseFilterExpression gives "and", so a path key condition K and a
        /// filter F become K AND F.
        /// </summary>
        private void ParseFilter(SqlParser reader, string escape)
        {
            Condition condition = ParseFilterExpression(reader, escape);

            Condition current = Query.where;
            if (current != null)
                Query.where = new BinaryCondition(AccessMode.Mode2, current, condition);
            else
                Query.where = condition;
        }

        /// <summary>
        /// $top must be exactly one State3 token; a second token, e.g. "10 5", throws "Unexpected
        /// token". The text is converted by DataCodec.ParseInteger into Query.limit.
        /// </summary>
        private void ParseTop(SqlParser reader)
        {
            Token token = reader.Next();
            if (token.Kind != ConnectionState2.State3)
            {
                throw InvalidRequest("Unsupported $top: " + token.Text, reader.GetStatement());
            }
            if (!(reader.IsAtEnd()))
            {
                throw InvalidRequest(
                    "Unexpected token '" + reader.Peek().Text + "' has been found.", reader.GetStatement());
            }
            Query.limit = DataCodec.ParseInteger(token.Text);
        }

        /// <summary>
        /// Same one-token rule as ParseTop; the value goes to Query.offset.
        /// </summary>
        private void ParseSkip(SqlParser reader)
        {
            Token token = reader.Next();
            if (token.Kind != ConnectionState2.State3)
            {
                throw InvalidRequest("Unsupported $skip: " + token.Text, reader.GetStatement());
            }
            if (!(reader.IsAtEnd()))
            {
                throw InvalidRequest(
                    "Unexpected token '" + reader.Peek().Text + "' has been found.", reader.GetStatement());
            }
            Query.offset = DataCodec.ParseInteger(token.Text);
        }

        /// <summary>
        /// Reads "column [asc|desc]" entries separated by commas into Query.joins, which
        /// ODataValidator reads as the order-by list. "Name desc, Id" runs as: Next=Name, Next=desc
        /// gives Flag1 and the next call consumes ","; then Next=Id, Next=empty gives the default
        /// Flag0.
        /// </summary>
        private void ParseOrderBy(SqlParser reader)
        {
            while (!reader.IsAtEnd())
            {
                Token column = reader.Next();
                Token option = reader.Next();
                TraceFlag direction = TraceFlag.Flag0;
                // When there is no direction, the second Next has already consumed the comma, or
                // returned the empty token at the end.
                if (ConnectionFacade5.ValuesEqual<object, object>(option, ",", 757, 684) || option.IsEmpty())
                {
                    // there is no sort option.
                }
                else if (ConnectionFacade5.ValuesEqual<object, object>(option, "desc", 271, 342))
                {
                    direction = TraceFlag.Flag1;
                    // Consumes the token after the direction without checking it, which is
                    // expected to be the separating comma.
                    reader.Next();
                }
                else if (ConnectionFacade5.ValuesEqual<object, object>(option, "asc", 828, 869))
                {
                    direction = TraceFlag.Flag0;
                    reader.Next();
                }
                else
                {
                    throw InvalidRequest("Unsupported $orderby option: " + option.Text, reader.GetStatement());
                }

                ParameterBinding binding = new ParameterBinding(column, direction);
                Query.joins.Add(binding);
            }
        }

        private void AddParameterColumns(string[] names)
        {
            if ((names == null) || (names.Length <= 0))
            {
                return;
            }

            int index = 1;
            foreach (string name in names)
            {
                string parameterName = ParameterName(index++);

                Token parameter = new Token(parameterName, ConnectionState2.State0);
                BusConnection9 column = new BusConnection9(name, "", parameter);
                Query.columns.Add(column);
            }
        }

        /// <summary>
        /// Collects comparisons and their "and"/"or" connectors at one nesting level. It recurses
        /// on "(" and stops before ")", leaving that ")" for the caller's Expect. There is no
        /// precedence: the chain is built right-nested, so "a and b or c" becomes a AND (b OR c).
        /// </summary>
        private Condition ParseFilterExpression(SqlParser reader, string escape)
        {
            TypedList<Condition> conditions = new TypedList<Condition>();
            TypedList<string> operators = new TypedList<string>();

            while (!reader.IsAtEnd())
            {
                Token token = reader.Peek();
                if (ConnectionFacade5.ValuesEqual<object, object>(token, "(", 6, 95))
                {
                    reader.Next();
                    Condition nested = ParseFilterExpression(reader, escape);

                    conditions.Add(nested);
                    reader.Expect(")");
                }
                else
                {
                    Condition comparison = ParseComparison(reader, escape);
                    conditions.Add(comparison);
                }

                token = reader.Peek();
                if (ConnectionFacade5.ValuesEqual<object, object>(token, ")", 375, 302))
                {
                    // ")" is not consumed here; it belongs to the caller of this level, either the
                    // Expect above or the end of the filter.
                    break;
                }
                else
                {
                    if (ConnectionFacade5.ValuesEqual<object, object>(token, "and", 430, 503) || ConnectionFacade5.ValuesEqual<object, object>(token, "or", 508, 421))
                    {
                        reader.Next();
                        // The connector text goes through EncodeValue before it is stored and is
                        // later matched against "and" and "or".
                        operators.Add(TransferEventsBase.EncodeValue<string>(token.Text, '\u032B', 816));
                    }
                }
            }

            // There must be exactly one connector fewer than conditions. "a eq 1 b eq 2" gives 2
            // conditions and 0 connectors and throws, and "()" gives 0 conditions, where 0 != -1
            // also throws.
            if (operators.CountItems() != conditions.CountItems() - 1)
            {
                throw InvalidRequest("Syntax Error.", reader.GetStatement());
            }
            else if (conditions.CountItems() == 1)
                return conditions.PeekAt(0);
            else if (conditions.CountItems() >= 2)
            {
                BinaryCondition result = null;
                Condition right = conditions.PeekAt(conditions.CountItems() - 1);
                // Folds from the right. With conditions [a,b,c] and connectors [and,or], right
                // starts as c, index 1 gives (b OR c), and index 0 gives a AND (b OR c).
                for (int index = conditions.CountItems() - 2; index >= 0; index--)
                {
                    result = new BinaryCondition();
                    string logicalOperator = operators.PeekAt(index);
                    if (TextHelper2.Matches<string, string>(logicalOperator, "and", 1008, 967))
                    {
                        result.Operator = AccessMode.Mode2;
                    }
                    else if (TextHelper2.Matches<string, string>(logicalOperator, "or", 626, 581))
                    {
                        result.Operator = AccessMode.Mode3;
                    }
                    else
                    {
                        throw InvalidRequest("Unsupported logical operator: " + logicalOperator, reader.GetStatement());
                    }
                    result.Left = conditions.PeekAt(index);
                    result.Right = right;

                    right = result;
                }

                return result;
            }
            else
                return null;
        }

        private BinaryCondition2 ParseComparison(SqlParser reader, string escape)
        {
            Token column = reader.Next();
            Token next = reader.Peek();
            if (ConnectionFacade5.ValuesEqual<object, object>(next, "(", 420, 509))
            {
                SqlFunction function = ParseFunction(reader);

                next = reader.Peek();
                // A function followed by "and", "or" or ")" has no operator; the four LIKE-style
                // functions are then read as "= true", and any other function throws.
                string comparisonOperator = (FileUtils.EqualsIgnoreCase(next.Text, "and") || FileUtils.EqualsIgnoreCase(next.Text, "or")
                    || FileUtils.EqualsIgnoreCase(next.Text, ")")) ? null : ParseOperator(reader);
                if (FileUtils.IsNullOrEmpty(comparisonOperator) && function is SqlFunction)
                {
                    if (TextHelper2.Matches<string, string>(function.Alias, "substringof", 804, 787)
                        || TextHelper2.Matches<string, string>(function.Alias, "contains", 732, 747)
                        || TextHelper2.Matches<string, string>(function.Alias, "startswith", 685, 666)
                        || TextHelper2.Matches<string, string>(function.Alias, "endswith", 910, 953))
                    {
                        return CreateFunctionCondition(function, "=", new Token("true", ConnectionState2.State0), escape);
                    }
                    else
                    {
                        throw InvalidRequest("Unsupported operator", reader.GetStatement());
                    }
                }
                else
                {
                    Token value = reader.Next();
                    // With an explicit operator, the token after it is the compared value, passed
                    // to CreateFunctionCondition.
                    return CreateFunctionCondition(function, comparisonOperator, value, escape);
                }
            }
            else
            {
                string comparisonOperator = ParseOperator(reader);
                if (FileUtils.IsNullOrEmpty(comparisonOperator))
                {
                    throw InvalidRequest("Unsupported operator", reader.GetStatement());
                }
                else
                {
                    Token value = reader.Next();
                    Columns.Add(column);
                    next = reader.Peek();
                    // A State0 value followed by a quoted State1 token is replaced by that quoted
                    // token, so the quoted part becomes the value.
                    if (value.Kind == ConnectionState2.State0 && next.Kind == ConnectionState2.State1
                        && next.Quoted)
                    {
                        value = reader.Next();
                        next = reader.Peek();
                    }
                    // A value followed by "()" becomes one State0 token, e.g. "now" becomes
                    // "now()". A "(" with anything else after it throws.
                    if (ConnectionFacade5.ValuesEqual<object, object>(next, "(", 301, 372))
                    {
                        reader.Next();
                        next = reader.Peek();
                        if (ConnectionFacade5.ValuesEqual<object, object>(next, ")", 1000, 945))
                        {
                            reader.Next();
                            value = new Token(value.Text + "()", ConnectionState2.State0);
                        }
                        else
                        {
                            throw InvalidRequest("Unsupported operator", reader.GetStatement());
                        }
                    }

                    FilterValues.Add(value);
                    // The parameter number is the count right after adding, so it always points at
                    // the value just stored.
                    Token parameter = new Token(ParameterName(FilterValues.CountItems()), ConnectionState2.State0);
                    BinaryCondition2 condition = new BinaryCondition2(column, comparisonOperator, parameter);
                    return condition;
                }
            }
        }

        /// <summary>
        /// Called while the next token is "("; the name comes from reader.Previous() and the "(" is
        /// consumed next. Arguments are read until ")", and the final Next consumes that ")", so
        /// the caller continues after the call.
        /// </summary>
        private SqlFunction ParseFunction(SqlParser reader)
        {
            Token token = reader.Previous();
            SqlFunction function = new SqlFunction(token.Text);
            reader.Next();

            while (!reader.IsAtEnd())
            {
                token = reader.Next();
                object argument;
                Token next = reader.Peek();
                if (ConnectionFacade5.ValuesEqual<object, object>(next, "(", 585, 528))
                {
                    // A nested call is parsed recursively; its own final Next has consumed its
                    // ")", so next then looks at the separator after it.
                    argument = ParseFunction(reader);
                    next = reader.Peek();
                }
                else
                {
                    // Quoted and State3 tokens stay literal tokens, and any other token is taken
                    // as a column reference.
                    if (token.Quoted || (token.Kind == ConnectionState2.State3))
                    {
                        argument = token;
                    }
                    else
                    {
                        argument = new BusConnection9(token.Text);
                    }
                }

                bool separated = false;
                if (ConnectionFacade5.ValuesEqual<object, object>(next, ",", 8, 81))
                {
                    function.Arguments.Add(argument);
                    reader.Next();
                    next = reader.Peek();
                    separated = true;
                }

                if (ConnectionFacade5.ValuesEqual<object, object>(next, ")", 21, 76))
                {
                    function.Arguments.Add(argument);
                    break;
                }

                // Each argument must be followed by "," or ")", so "f(a b)" throws.
                if (!separated)
                {
                    throw InvalidRequest("Syntax error in $filter.", reader.GetStatement());
                }
            }

            reader.Next();
            return function;
        }

        /// <summary>
        /// Consumes one token and maps the OData comparison names to SQL operators: eq becomes "=",
        /// ne "&lt;&gt;", gt "&gt;", ge "&gt;=", lt "&lt;", le "&lt;=". It returns null for
        /// anything else, which callers turn into "Unsupported operator".
        /// </summary>
        private string ParseOperator(SqlParser reader)
        {
            Token token = reader.Next();
            string text = TransferEventsBase.EncodeValue<string>(token.Text, '\u035D', 838);
            if (TextHelper2.Matches<string, string>(text, "eq", 826, 781))
            {
                return "=";
            }
            else if (TextHelper2.Matches<string, string>(text, "ne", 538, 557))
            {
                return "<>";
            }
            else if (TextHelper2.Matches<string, string>(text, "gt", 500, 451))
            {
                return ">";
            }
            else if (TextHelper2.Matches<string, string>(text, "ge", 354, 341))
            {
                return ">=";
            }
            else if (TextHelper2.Matches<string, string>(text, "lt", 254, 201))
            {
                return "<";
            }
            else if (text.Equals("le"))
            {
                return "<=";
            }
            else
            {
                return null;
            }
        }

        private BinaryCondition2 CreateFunctionCondition(SqlFunction function, string comparisonOperator, Token value, string escape)
        {
            int patternIndex = FindLikePattern(function.Alias);
            if (patternIndex > -1)
            {
                if (function.Arguments.CountItems() >= 2)
                {
                    Token column;
                    Token pattern;
                    // substringof takes the searched text first and the column second, so its
                    // arguments are swapped compared with startswith, endswith and contains.
                    if (TextHelper2.Matches<string, string>(function.Alias, "substringof", 885, 834))
                    {
                        column = ToToken(function.Alias, function.Arguments.PeekAt(1));
                        pattern = ToToken(function.Alias, function.Arguments.PeekAt(0));
                    }
                    else
                    {
                        column = ToToken(function.Alias, function.Arguments.PeekAt(0));
                        pattern = ToToken(function.Alias, function.Arguments.PeekAt(1));
                    }
                    pattern.Text = likePatterns[patternIndex][1] + EscapeLike(pattern.Text) + likePatterns[patternIndex][2];
                    Columns.Add(column);
                    FilterValues.Add(pattern);
                    Token parameter = new Token(ParameterName(FilterValues.CountItems()), ConnectionState2.State0);
                    // Whatever IsPositiveMatch rejects becomes NOT LIKE; "eq false" fails both of
                    // its checks and so produces NOT LIKE.
                    string likeOperator = IsPositiveMatch(comparisonOperator, value) ? "LIKE" : "NOT LIKE";
                    BinaryCondition2 condition = new BinaryCondition2(column, likeOperator, parameter);
                    // A null or empty escape falls back to "\\\\" in a regular string literal,
                    // which is two backslash characters, the same text Parse passes.
                    condition.escapeText = FileUtils.IsNullOrEmpty(escape) ? "\\\\" : escape;
                    return condition;
                }
            }

            return new BinaryCondition2(function, comparisonOperator, value);
        }

        /// <summary>
        /// Returns the row index in likePatterns whose first entry matches functionName, or -1,
        /// which CreateFunctionCondition takes to mean "not a LIKE function".
        /// </summary>
        private static int FindLikePattern(string functionName)
        {
            for (int index = 0; index < likePatterns.Length; index++)
            {
                if (TextCodec.EqualsIgnoreCase(likePatterns[index][0], functionName))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// A positive match is "=" with value "true", or "&lt;&gt;" with a value whose
        /// Equals("false") holds.
        /// </summary>
        private static bool IsPositiveMatch(string comparisonOperator, Token value)
        {
            return (TextHelper2.Matches<string, string>(comparisonOperator, "=", 454, 497) && ConnectionFacade5.ValuesEqual<object, object>(value, "true", 526, 599))
                       || (TextHelper2.Matches<string, string>(comparisonOperator, "<>", 697, 654) && value.Equals("false"));
        }

        /// <summary>
        /// A literal token is returned unchanged, and a column reference becomes a State0 token of
        /// its alias. A nested function or any other object throws, because a LIKE needs a plain
        /// column and a plain pattern.
        /// </summary>
        private static Token ToToken(string functionName, object argument)
        {
            if (argument is SqlFunction)
            {
                throw new Exception(
                    "Invalid OData Request: Unsupported nested formula parameter in the formula: " + functionName);
            }
            else if (argument is Token)
            {
                return (Token)argument;
            }
            else if (argument is BusConnection9)
            {
                return new Token(((BusConnection9)argument).Alias, ConnectionState2.State0);
            }
            else
            {
                throw new Exception(
                    "Invalid OData Request: Unsupported parameter '" + EdiHelpers.FormatAsString<object>(argument, 'Ȣ', 612) + "' in formula: " + functionName);
            }
        }

        /// <summary>
        /// Puts a backslash before each '%', '_' and '\' so they match literally in LIKE, e.g.
        /// "50%_x" becomes "50\%\_x"; an empty string returns "".
        /// </summary>
        private static string EscapeLike(string text)
        {
            StringBuilder builder = new StringBuilder();
            char current;
            for (int index = 0; index < text.Length; index++)
            {
                current = text[index];
                if ((current == '%') || (current == '_') || (current == '\\'))
                {
                    builder.Append("\\");
                }
                builder.Append(current);
            }

            return builder.ToString();
        }

        private static string ParameterName(int index)
        {
            return "@" + index;
        }

        #region Help Functions

        /// <summary>
        /// Each row is {function name, pattern prefix, pattern suffix}, which are joined around the
        /// escaped search text.
        /// </summary>
        private static readonly string[][] likePatterns = { new string[] { "STARTSWITH", "", "%" }, 
                                                              new string[] { "ENDSWITH", "%", "" }, 
                                                              new string[] { "SUBSTRINGOF", "%", "%" }, 
                                                              new string[] { "CONTAINS", "%", "%" } };

        /// <summary>
        /// Values pulled out of $filter in parse order; entry i is bound to parameter "@(i+1)".
        /// </summary>
        public TypedList<Token> FilterValues;
        /// <summary>
        /// Column tokens used on the left of filter comparisons, including LIKE comparisons, in
        /// parse order.
        /// </summary>
        public TypedList<Token> Columns;

        /// <summary>
        /// Holds whichever statement object the factory created; the parse methods write its
        /// columns, where, limit, offset and joins.
        /// </summary>
        public SelectQuery2 Query;

        /// <summary>
        /// Key column names; only the first is used, for a "_defaultVALUE" path argument.
        /// </summary>
        private TypedList<string> keyColumns;

        /// <summary>
        /// Returns the exception instead of throwing it, so callers write "throw
        /// InvalidRequest(...)". The message and statement are filled into the format text.
        /// </summary>
        private static System.Exception InvalidRequest(string message, string statement)
        {
            string format = "Invalid OData Request: {0}\r\nStatement: {1}";
            string text = FileUtils.TrimJoin(format, new string[] { message, statement });
            System.Exception exception = new System.Exception(text);
            return exception;
        }
        #endregion
    }

    /// <summary>
    /// Checks a built query against columnInfo, which is keyed by the column name after
    /// EncodeValue.
    /// </summary>
    internal class ODataValidator
    {
        /// <summary>
        /// Level2 columns must match "COUNT", and other columns other than empty or "*" must exist.
        /// The where tree is then checked recursively, followed by the order-by entries. The inner
        /// RSBException is caught by the catch below and rethrown with its message taken through
        /// ProtocolException.GetMessage.
        /// </summary>
        public static void ValidateQuery(ODataQueryBuilder builder, TypedTable<string, RSBItem> columnInfo)
        {
            ListWrapper<BusConnection9> columns = builder.Query.columns;
            Condition where = builder.Query.where;
            // The "as" cast gives null when joins is not a ListWrapper<ParameterBinding>, and the
            // order-by check is then skipped.
            ListWrapper<ParameterBinding> orderBy = builder.Query.joins as ListWrapper<ParameterBinding>;

            if (columns != null && columns.GetItemCount() > 0)
            {
                for (int index = 0; index < columns.GetItemCount(); index++)
                {
                    BusConnection9 column = columns.GetAt(index);
                    string name = column.Alias;
                    if (TraceLevel.Level2 == column.Security)
                    {
                        if (!TextHelper2.Matches<string, string>("COUNT", name, 609, 598))
                        {
                            throw new RSBException(
                                "validateSelect", "Invalid OData Request: Error Formula");
                        }
                    }
                    else if (!FileUtils.IsNullOrEmpty(name) && !TextHelper2.Matches<string, string>("*", name, 851, 868))
                    {
                        try
                        {
                            name = TransferEventsBase.EncodeValue<string>(name, '˻', 736);
                            if (!columnInfo.ContainsKey(name))
                            {
                                throw new RSBException(
                                    "validateSelect", "Column '" + name + "' does not exist.");
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new RSBException(
                                "validateSelect", ProtocolException.GetMessage(ex));
                        }
                    }
                }
            }

            if (where != null)
            {
                ValidateFilter(where, columnInfo);
            }

            if (orderBy != null)
            {
                for (int index = 0; index < orderBy.GetItemCount(); index++)
                {
                    string name = orderBy.GetAt(index).Name;

                    try
                    {
                        if (!FileUtils.IsNullOrEmpty(name) && !columnInfo.ContainsKey(TransferEventsBase.EncodeValue<string>(name, 'ƨ', 435)))
                        {
                            throw new RSBException(
                                "validateOrderBy", "Invalid OData Request: column '" + name + "' does not exist.");
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new RSBException(
                                "validateOrderBy", ProtocolException.GetMessage(ex));
                    }
                }
            }
        }

        /// <summary>
        /// Only entries that match the "param:" prefix are checked; 6 is the length of "param:",
        /// and the rest must be a columnInfo key. Other entries pass unchecked.
        /// </summary>
        public static void ValidateParameters(string[] parameters, TypedTable<string, RSBItem> columnInfo)
        {
            for (int index = 0; index < parameters.Length; index++)
            {
                string parameter = parameters[index];
                if (TextHelper2.Matches<string, string>(parameter, "param:", 103, 95))
                {
                    parameter = TextCodec.TailOfString(parameter, 6);
                    if (!columnInfo.ContainsKey(parameter))
                    {
                        throw new RSBException(
                            "ExecuteSP", "Invalid OData Request: input parameters error");
                    }
                }
            }
        }

        /// <summary>
        /// AND/OR nodes recurse into both sides, and leaves must be BinaryCondition2 comparisons
        /// with no leftOperand whose left token names an existing column. Any other node type fails
        /// the cast and is rethrown through the catch; each recursion level wraps the message
        /// again.
        /// </summary>
        private static void ValidateFilter(Condition condition, TypedTable<string, RSBItem> columnInfo)
        {
            try
            {
                if (condition is BinaryCondition)
                {
                    BinaryCondition logical = (BinaryCondition)condition;
                    ValidateFilter(logical.Left, columnInfo);
                    ValidateFilter(logical.Right, columnInfo);
                }
                else
                {
                    BinaryCondition2 comparison = (BinaryCondition2)condition;
                    if (comparison.leftOperand != null)
                    {
                        throw new RSBException(
                            "ODtataValidator", "Invalid OData Request: OData $filter does not support the function specified.");
                    }

                    string name = comparison.leftToken.Text;
                    if (!FileUtils.IsNullOrEmpty(name))
                    {
                        if (!columnInfo.ContainsKey(TransferEventsBase.EncodeValue<string>(name, 'ʆ', 669)))
                        {
                            throw new RSBException(
                                "validateFilter", "Invalid OData Request: Column '" + name + "' does not exist.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new RSBException("validateFilter", ProtocolException.GetMessage(ex));
            }
        }

        internal sealed class ValidationState
        {
            internal UntypedList Entries;
            internal bool IsEnabled;
            internal XPathNode Owner;
            internal string Label;
            internal FinallyElement Descriptor;
            internal ItemCallback Metadata;
            internal ErrorCallback Extra;
        }
    }
}

namespace MelmeTro.AppOps
{
    public class Authenticate : RSBOperation
    {
        /// <summary>
        /// With both user and password given, the user's auth token must match the password.
        /// Otherwise an auth token identifies the user, and a token flagged as coming from the URL
        /// also needs the application setting. Any exception leaves allow false, and the user and
        /// allow outputs are always set before PushItem.
        /// </summary>
        public void Exec(RSBContext context)
        {
            object user = context.GetInput("user");
            object password = context.GetInput("password");
            object authToken = context.GetInput("authtoken");

            bool allow = false;

            try
            {
                if (!FileUtils.IsNullOrEmpty(user as string) && !FileUtils.IsNullOrEmpty(password as string))
                {
                    AppUser appUser = AppUser.FindByUsername(context, user as string);
                    if (appUser != null && appUser.IsActive())
                    {
                        allow = TextHelper2.Matches<string, string>(password as string, appUser.GetAuthToken(), 347, 364);
                    }
                }
                else if (!FileUtils.IsNullOrEmpty(authToken as string))
                {
                    // A missing or unparsable "authtokenfromurl" input counts as false, so the
                    // setting is read only when the flag is set.
                    bool fromUrl = FileUtils.ParseBool(context.GetInput("authtokenfromurl"), false);
                    if (!fromUrl || this.IsAuthTokenInUrlAllowed(context))
                    {
                        AppUser appUser = AppUser.FindByAuthToken(context, authToken as string);
                        if (appUser != null && appUser.IsActive())
                        {
                            allow = true;
                            // On the token path, the output user comes from the stored account,
                            // replacing the empty user input.
                            user = appUser.GetUser();
                        }
                    }
                }
            }
            catch
            {
                allow = false;
            }

            context.SetOutput("user", user as string);
            context.SetOutput("allow", allow ? "true" : "false");
            context.PushItem();
        }


        /// <summary>
        /// Reads the Application settings, returns the parsed "allowauthtokeninurl" value and gives
        /// false when the setting is absent. The store is paused and resumed around the query, and
        /// the result is closed in finally. Errors are rethrown as RSBException, which Exec turns
        /// into allow = false.
        /// </summary>
        private bool IsAuthTokenInUrlAllowed(RSBContext context)
        {
            IJobScheduler store = DbHelper.CreateStore(context);
            DataResult result = null;

            try
            {
                store.Pause();
                String sSql = "SELECT name, value FROM app_settings where section = 'Application'";

                result = store.ScheduleJob(sSql, null) as DataResult;

                while ((result != null) && result.Read())
                {
                    string name = EdiHelpers.FormatAsString<object>(result.GetValue(0), 'Ȍ', 586);
                    if (FileUtils.EqualsIgnoreCase(name, "allowauthtokeninurl"))
                    {
                        // An unparsable value counts as false.
                        bool allowed = FileUtils.ParseBool("" + result.GetValue(1), false);
                        return allowed;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                throw new RSBException("Authenticate", ProtocolException.GetMessage(e));
            }
            finally
            {
                if (result != null)
                    result.Close();
                store.Resume();
            }
        }

        /// <summary>
        /// Returns the XML description of the operation's inputs and outputs.
        /// </summary>
        public string Info()
        {
            String info = "<rsb:info desc='Authenticate the AuthToken.'>"
                   + "<input name='user' description='The script that is being accessed.' />"
                   + "<input name='password' description='The script that is being accessed.' />"
                   + "<input name='authtoken' description='The script that is being accessed.' />"
                   + "<input name='authmethod' description='The script that is being accessed.' />"
                   + "<output name='user' description='The user that was authenticated.'/>"
                   + "<output name='allow' description='Whether or not the request should be allowed.'/>"
                   + "<output name='errorcode' description='Error code.'/>"
                   + "<output name='errormessage' description='Error message.'/>"
                   + "</rsb:info>";

            return info;
        }

        internal sealed class RequestState
        {
            internal System.Web.HttpRequest Request;
            internal ArrayList Items;
        }

        /// <summary>
        /// Casts response to HttpResponse and sets BufferOutput to buffer; an argument of another
        /// type makes the cast null, and the assignment then throws NullReferenceException.
        /// </summary>
        internal static void y<T0>(T0 response, bool buffer, int key1, int key2) where T0 : class
        {
            (response as System.Web.HttpResponse).BufferOutput = buffer;
        }
    }
}
