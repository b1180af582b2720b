/*
 * Parses an UPDATE statement from a Tokenizer whose next token must be the table name, and writes
 * it back as SQL through a NameFormatter. Two forms are handled: a SET list of column = value
 * assignments with an optional WHERE, or a parenthesised column list followed by a SELECT whose
 * items are matched to those columns by position. ColumnList renders token lists and RawSql passes
 * SQL text through unchanged. TypeMapper maps type names and CLR types to ADO.NET types, and
 * Parameter holds parameter data.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace App.Data.Sql {
    /// <summary>
    /// Token of kind List that renders its tokens in parentheses, separated by commas with no
    /// spaces, and wraps quoted tokens in quotes: x and a quoted y give (x,'y'), and no tokens give
    /// ().
    /// </summary>
    internal class ColumnList : Token {
        private ListWrapper<Token> tokens = new ListWrapper<Token>();
        public ColumnList() : base("", SqlValueKind.List) { }
        public void AddToken(Token token) { this.tokens.Add(token); }
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("(");
            int index = 0;
            while (index < this.tokens.CountItems()) {
                Token token = this.tokens.GetAt(index);
                if (index > 0) builder.Append(",");
                if (token.IsQuoted) builder.Append("'").Append(token.Text).Append("'");
                else builder.Append(token.Text);
                index++;
            }
            builder.Append(")");
            string result = builder.ToString();
            return result;
        }
    }

    internal class UpdateStatement : SqlParserBase {
        /// <summary>
        /// Set only in the column-list form; ToSqlWith treats null here as the SET form.
        /// </summary>
        private SelectStatement2 selectStatement;
        public UpdateStatement() : base() { }
        /// <summary>
        /// Reads the table into Prefix, then peeks without consuming to choose the form.
        /// </summary>
        public UpdateStatement(Tokenizer tokenizer) {
            this.CollectColumnNames(tokenizer);
            Token next = tokenizer.PeekToken();
            // Column-list form: the ( is consumed, target columns are read up to ), then SELECT is
            // required and parsed. Both lists must have the same count and neither may contain *.
            // Each select item's Alias becomes the target column at the same position, so UPDATE t
            // (a,b) SELECT x,y aliases x as a and y as b.
            if (next.Equals("(")) {
                tokenizer.NextToken();
                this.ParseSelectList(tokenizer, ")");
                tokenizer.ExpectWord("SELECT");
                selectStatement = new SelectStatement2(tokenizer);
                if (selectStatement.SelectItems.CountItems() != SelectItems.CountItems()) throw tokenizer.CreateError("SQL column count does not match.");
                for (int index = 0; index < SelectItems.CountItems(); index++) {
                    if (SelectItems.GetAt(index).Name.Equals("*") || selectStatement.SelectItems.GetAt(index).Name.Equals("*")) throw new Exception("Column name '*' cannot be used for UPDATE-SELECT query.");
                    selectStatement.SelectItems.GetAt(index).Alias = SelectItems.GetAt(index).Name;
                }
            } else {
                // SET form: assignments, then WHERE, then base.CollectColumnNames, which calls the
                // SqlParserBase method and not the table-name reader declared below.
                this.ParseSelectItem(tokenizer);
                this.ParseWhere(tokenizer, true);
                base.CollectColumnNames(tokenizer);
            }
        }
        /// <summary>
        /// Returns a new statement from the parameterless constructor; none of this instance's
        /// parsed state is copied.
        /// </summary>
        protected internal override SqlParserBase Clone() {
            SqlParserBase clone = new UpdateStatement();
            return clone;
        }
        /// <summary>
        /// The selectStatement field decides the output. With it, the output is the column names in
        /// parentheses followed by the SELECT's own SQL; without it, SET pairs and an optional
        /// WHERE.
        /// </summary>
        public override string ToSqlWith(NameFormatter formatter) {
            StringBuilder builder = new StringBuilder();
            builder.Append("UPDATE ").Append(formatter.FormatName(Prefix)).Append(" ");
            if (selectStatement != null) {
                builder.Append("(");
                for (int index = 0; index < SelectItems.CountItems(); index++) {
                    if (index > 0) builder.Append(",");
                    builder.Append(formatter.FormatName(SelectItems.GetAt(index).Name));
                }
                builder.Append(") ").Append(selectStatement.ToSqlWith(formatter));
            } else {
                builder.Append(" SET ");
                for (int index = 0; index < SelectItems.CountItems(); index++) {
                    if (index > 0) builder.Append(", ");
                    builder.Append(formatter.FormatName(SelectItems.GetAt(index).Name)).Append(" = ");
                    // Parameter values are written with their own Format; other values go through
                    // Tokenizer.FormatValue.
                    if (SelectItems.GetAt(index).Value.IsParameter()) builder.Append(SelectItems.GetAt(index).Value.Format(formatter));
                    else builder.Append(Tokenizer.FormatValue(SelectItems.GetAt(index).Value, formatter));
                }
                if (WhereCriteria != null) {
                    builder.Append(" WHERE ");
                    this.AppendWhere(builder, formatter);
                }
            }
            string sql;
            sql = builder.ToString();
            return sql;
        }
        /// <summary>
        /// Reads one token as the table name and stores its text in Prefix; an empty token means
        /// the statement ended early and raises the tokenizer's error.
        /// </summary>
        public void CollectColumnNames(Tokenizer tokenizer) {
            Token table = tokenizer.NextToken();
            if (table.IsEmpty()) throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
            Prefix = table.Text;
        }
        /// <summary>
        /// Requires SET, then reads three tokens per assignment (column, operator and value) and
        /// adds each as an Assignment to SelectItems.
        /// </summary>
        public void ParseSelectItem(Tokenizer tokenizer) {
            tokenizer.ExpectWord("SET");
            while (true) {
                Token column = tokenizer.NextToken(), assign = tokenizer.NextToken(), value = tokenizer.NextToken(), next;
                if (column.IsEmpty() || assign.IsEmpty() || value.IsEmpty()) throw tokenizer.CreateError("Expected column=value expression but statement ended prematurely.");
                // A placeholder value becomes a named parameter: with NextParameterIndex at 3 the
                // value turns into @3 and the index moves to 4.
                if (value.Equals(Token.Placeholder)) value = new Token("@" + (NextParameterIndex++), SqlValueKind.Identifier);
                SelectItems.Add(new Assignment(column.Text, "", value));
                // The loop ends at end of input or at WHERE, which is only peeked so ParseWhere
                // can consume it; any other token must be a comma, which is consumed before the
                // next assignment.
                next = tokenizer.PeekToken();
                if (next.IsEmpty()) {break;}
                if (next.Equals("WHERE")) { break;}
                if (!next.Equals(",")) throw tokenizer.CreateError("Expected ',' but found: " + next);
                tokenizer.NextToken();
            }
        }
    }

    /// <summary>
    /// Holds literal SQL and returns it unchanged from ToSqlWith, ignoring the formatter.
    /// </summary>
    internal class RawSql : SqlParserBase {
        internal string text;
        public RawSql(string sql) { text = sql; }
        public override string ToSqlWith(NameFormatter formatter) {
            string sql = text;
            return sql;
        }
    }

    internal class TypeMapper {
        /// <summary>
        /// Keys are lower case because ResolveType lowercases its input before the lookup.
        /// </summary>
        private static Dictionary<string, Type> typeMap;
        static TypeMapper() {
            typeMap = new Dictionary<string, Type>();
            typeMap["string"] = typeof(string);
            typeMap["int"] = typeof(int);
            typeMap["int16"] = typeof(int);
            typeMap["xs:int"] = typeof(int);
            typeMap["integer"] = typeof(int);
            typeMap["xs:integer"] = typeof(int);
            typeMap["int32"] = typeof(int);
            typeMap["long"] = typeof(long);
            typeMap["xs:long"] = typeof(long);
            typeMap["int64"] = typeof(long);
            typeMap["bool"] = typeof(bool);
            typeMap["xs:bool"] = typeof(bool);
            typeMap["boolean"] = typeof(bool);
            typeMap["xs:boolean"] = typeof(bool);
            typeMap["datetime"] = typeof(DateTime);
            typeMap["xs:datetime"] = typeof(DateTime);
            typeMap["date"] = typeof(DateTime);
            typeMap["xs:date"] = typeof(DateTime);
            typeMap["decimal"] = typeof(decimal);
            typeMap["xs:decimal"] = typeof(decimal);
            typeMap["time"] = typeof(TimeSpan);
            typeMap["xs:time"] = typeof(TimeSpan);
            typeMap["double"] = typeof(double);
            typeMap["xs:double"] = typeof(double);
            typeMap["object"] = typeof(object);
            typeMap["type"] = typeof(Type);
        }
        /// <summary>
        /// TimeSpan needs its own check because its TypeCode is Object and would otherwise map to
        /// DbType.Object. A null type gives TypeCode.Empty and throws.
        /// </summary>
        // The provider's session takes the ADO.NET command type, behaviour and parameter type as they are.
        public static System.Data.CommandType ToCommandType(System.Data.CommandType type) { return type; }
        public static System.Data.CommandBehavior ToCommandBehaviour(System.Data.CommandBehavior behavior) { return behavior; }
        public static System.Data.DbType ToDbType(System.Data.DbType type) { return type; }

        /// <summary>
        /// Enums report their underlying type's code, so an int-based enum gives Int32; Char has no
        /// case, so a char type throws Invalid data type.
        /// </summary>
        public static System.Data.DbType ToDbType(Type type) {
            System.Data.DbType dbType;
            if (type == typeof(TimeSpan)) {
                dbType = System.Data.DbType.Time;
            } else {
                switch (Type.GetTypeCode(type)) {
                case TypeCode.SByte: dbType = System.Data.DbType.SByte; break;
                case TypeCode.UInt16: dbType = System.Data.DbType.UInt16; break;
                case TypeCode.UInt32: dbType = System.Data.DbType.UInt32; break;
                case TypeCode.UInt64: dbType = System.Data.DbType.UInt64; break;
                case TypeCode.Object: dbType = System.Data.DbType.Object; break;
                case TypeCode.DBNull: dbType = System.Data.DbType.Object; break;
                case TypeCode.Boolean: dbType = System.Data.DbType.Boolean; break;
                case TypeCode.Byte: dbType = System.Data.DbType.Byte; break;
                case TypeCode.Int16: dbType = System.Data.DbType.Int16; break;
                case TypeCode.Int32: dbType = System.Data.DbType.Int32; break;
                case TypeCode.Int64: dbType = System.Data.DbType.Int64; break;
                case TypeCode.Single: dbType = System.Data.DbType.Single; break;
                case TypeCode.Double: dbType = System.Data.DbType.Double; break;
                case TypeCode.Decimal: dbType = System.Data.DbType.Decimal; break;
                case TypeCode.DateTime: dbType = System.Data.DbType.DateTime; break;
                case TypeCode.String: dbType = System.Data.DbType.String; break;
                case TypeCode.Empty: default: throw new SystemException("Invalid data type");
                }
            }
            return dbType;
        }
        /// <summary>
        /// Null, empty and unknown names all give string; the lookup ignores case, so XS:Int
        /// resolves to int, and int16 also maps to int.
        /// </summary>
        public static Type ResolveType(string typeName) {
            Type result;
            string key;
            if (String.IsNullOrEmpty(typeName)) {
                result = typeof(string);
            } else {
                key = typeName.ToLower();
                result = TypeMapper.typeMap.ContainsKey(key) ? TypeMapper.typeMap[key] : typeof(string);
            }
            return result;
        }
    }

    /// <summary>
    /// Plain holder for a parameter's name, value, size and source, with no logic of its own.
    /// </summary>
    internal class Parameter {
        public string Name;
        public object Value;
        public int Size;
        public string Source;
    }
}
