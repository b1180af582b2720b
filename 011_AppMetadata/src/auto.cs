/*
 * Builds and caches parameterized INSERT, UPDATE, DELETE and SELECT commands for the table of a
 * TableCache, and supplies a set of SQL-style scalar functions that take and return text.
 * CommandCache writes each statement from the per-column schema that SchemaHelper reads out of a
 * row: name, key flag, expression flag and data type. For each statement it stores the SQL and the
 * ordered column ordinals it binds, and on every request it refills one shared parameter list from
 * the row's current values. QueryFlags is a standalone set of booleans with getters and setters,
 * and HasFlag records whether either of two of them has ever been set. The formatter classes parse
 * their string arguments, most check the argument count, and they return the result as text;
 * Info() gives a markup description embedding one of three shared namespace strings.
 */
using System;

namespace App.Metadata
{
    /// <summary>
    /// Abstract with a protected constructor, so only derived types can be created.
    /// </summary>
    abstract class CacheItem
    {
        protected CacheItem()
        {
        }
    }

    sealed class CacheItemPool
    {
        public CacheItemPool()
        {
        }

        /// <summary>
        /// Static, so every CacheItemPool instance and the static TakeCacheItem share this one
        /// list.
        /// </summary>
        static ItemList<CacheItem> items = new ItemList<CacheItem>();

        /// <summary>
        /// Returns null when items.Nu() is not above zero, otherwise items.uk(0); callers must cope
        /// with the null case.
        /// </summary>
        public static CacheItem TakeCacheItem()
        {
            CacheItem item;
            if (items.Nu() > 0)
            {
                item = items.uk(0);
            }
            else
            {
                item = null;
            }

            return item;
        }
    }

    /// <summary>
    /// Nine independent booleans, of which only enabled starts true. The setters do not validate or
    /// affect one another, except that SetDirty and SetInserted also mark bits in setFlags.
    /// </summary>
    sealed class QueryFlags
    {
        public QueryFlags()
        {
        }

        bool dirty = false;

        bool inserted = false;

        bool enabled = true;

        bool valid = false;

        bool readOnly = false;

        bool locked = false;

        bool selected = false;

        bool detached = false;

        bool pending = false;

        /// <summary>
        /// Bit 1 is set by SetDirty and bit 2 by SetInserted. No other setter touches it, and
        /// nothing clears it.
        /// </summary>
        int setFlags = 0;

        /// <summary>
        /// Reports whether the setter for a bit has ever run, not the flag's current value. For
        /// example, after SetDirty(false), HasFlag(1) is true while IsDirty() is false, and a mask
        /// of 3 is true if either setter ran.
        /// </summary>
        public bool HasFlag(int flag)
        {
            bool result = (setFlags & flag) != 0;
            return result;
        }

        public bool IsDirty()
        {
            bool result = dirty;
            return result;
        }

        public void SetDirty(bool value)
        {
            this.dirty = value;
            setFlags |= 1;
        }

        public bool IsInserted()
        {
            bool result = inserted;
            return result;
        }

        public void SetInserted(bool value)
        {
            this.inserted = value;
            setFlags |= 2;
        }

        public bool IsLocked()
        {
            bool result = locked;
            return result;
        }

        /// <summary>
        /// Unlike SetDirty and SetInserted, this leaves setFlags unchanged, so HasFlag cannot
        /// report it.
        /// </summary>
        public void SetLocked(bool value)
        {
            this.locked = value;
        }

        public bool IsReadOnly()
        {
            bool result = readOnly;
            return result;
        }

        public void SetReadOnly(bool value)
        {
            this.readOnly = value;
        }

        public bool IsSelected()
        {
            bool result = selected;
            return result;
        }

        public void SetSelected(bool value)
        {
            selected = value;
        }

        public void SetDetached(bool value)
        {
            detached = value;
        }

        public bool IsDetached()
        {
            bool result = detached;
            return result;
        }

        public bool IsValid()
        {
            bool result = valid;
            return result;
        }

        public void SetValid(bool value)
        {
            this.valid = value;
        }

        public bool IsEnabled()
        {
            bool result = enabled;
            return result;
        }

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        public void SetPending(bool value)
        {
            pending = value;
        }

        public bool IsPending()
        {
            bool result = pending;
            return result;
        }
    }

    /// <summary>
    /// Holds one lazily built command per statement kind. Each kind keeps its SQL text, the command
    /// made from it and the column ordinals whose values fill its placeholders, in placeholder
    /// order. All four kinds share the parameters list, so that list reflects only the most recent
    /// Get*Command call.
    /// </summary>
    sealed class CommandCache
    {
        /// <summary>
        /// Last SQL built for each kind. It is null until the matching Get*Command first runs, and
        /// ReleaseCommands does not clear it.
        /// </summary>
        string insertSql;
        string updateSql;
        string deleteSql;
        string selectSql;
        /// <summary>
        /// Created through dialect.e from the SQL text; null means not built yet or released.
        /// </summary>
        System.Data.Common.DbCommand insertCommand;
        System.Data.Common.DbCommand updateCommand;
        System.Data.Common.DbCommand deleteCommand;
        System.Data.Common.DbCommand selectCommand;
        /// <summary>
        /// One-based column ordinals, as SchemaHelper takes them, in the order their values are
        /// bound; each list is filled by the matching Build*Sql method.
        /// </summary>
        ItemList<int> insertColumns;
        ItemList<int> updateColumns;
        ItemList<int> deleteColumns;
        ItemList<int> selectColumns;
        /// <summary>
        /// Refilled by BindParameters on every Get*Command call and exposed through
        /// GetParameterSpecs.
        /// </summary>
        ItemList<ParameterSpec> parameters;
        TableCache tableCache;
        DbDialect dialect;
        /// <summary>
        /// One-element array used as an out slot for BuildUpdateSql; it is true when the update
        /// statement fell back to a SELECT.
        /// </summary>
        bool[] selectOnly;

        /// <summary>
        /// Takes the dialect from the cache once, and all later SQL building goes through that
        /// object.
        /// </summary>
        public CommandCache(TableCache cache)
        {
            tableCache = cache;
            dialect = cache.GetDriver();
            parameters = new ItemList<ParameterSpec>();
            selectOnly = new bool[1];
        }

        /// <summary>
        /// Disposes and drops all four commands, so the next Get*Command call rebuilds the SQL and
        /// column list from the row it is given. The SQL strings stay readable through the getters
        /// until that rebuild.
        /// </summary>
        public void ReleaseCommands()
        {
            if (insertCommand != null)
            {
                insertCommand.Dispose();
            }

            if (updateCommand != null)
            {
                updateCommand.Dispose();
            }

            if (deleteCommand != null)
            {
                deleteCommand.Dispose();
            }

            if (selectCommand != null)
            {
                selectCommand.Dispose();
            }

            insertCommand = null;
            updateCommand = null;
            deleteCommand = null;
            selectCommand = null;
        }

        /// <summary>
        /// Returns the flag set when GetUpdateCommand last built its statement, and false before
        /// any build. True means the update SQL is a SELECT because the row had only key columns
        /// besides expressions.
        /// </summary>
        public bool WasUpdated()
        {
            bool result = selectOnly[0];
            return result;
        }

        /// <summary>
        /// Clears the shared list and adds one ParameterSpec per ordinal in columns, in list order,
        /// taking the type from the column schema and the value from the row. This order must match
        /// the placeholder numbering in the built SQL. The command's own Parameters collection is
        /// not filled here.
        /// </summary>
        void BindParameters(ProviderBase row, ItemList<int> columns)
        {
            parameters.Clear();

            for (int i = 0; i < columns.Nu(); i++)
            {
                int index = columns.uk(i);
                parameters.Add(new ParameterSpec(SchemaHelper.GetDbType(row, index), SchemaHelper.GetValue(row, index)));
            }
        }

        public string GetInsertSql()
        {
            return insertSql;
        }

        public string GetUpdateSql()
        {
            return updateSql;
        }

        public string GetDeleteSql()
        {
            return deleteSql;
        }

        public string GetSelectSql()
        {
            return selectSql;
        }

        /// <summary>
        /// The SQL and column list are built from the first row passed and then reused, so later
        /// rows must have the same column layout for the bound values to line up. The command's
        /// parameter collection is cleared on every call, and the values are read from
        /// GetParameterSpecs.
        /// </summary>
        public System.Data.Common.DbCommand GetInsertCommand(ProviderBase row)
        {
            if (insertCommand == null)
            {
                insertColumns = new ItemList<int>();
                this.insertSql = this.BuildInsertSql(row, insertColumns);
                insertCommand = dialect.e(this.insertSql, true);
            }

            insertCommand.Parameters.Clear();
            this.BindParameters(row, insertColumns);
            return insertCommand;
        }

        /// <summary>
        /// Same caching as GetInsertCommand, and BuildUpdateSql also sets selectOnly for
        /// WasUpdated. A row without key columns throws and leaves updateCommand null, so the next
        /// call tries again.
        /// </summary>
        public System.Data.Common.DbCommand GetUpdateCommand(ProviderBase row)
        {
            if (updateCommand == null)
            {
                updateColumns = new ItemList<int>();
                updateSql = this.BuildUpdateSql(row, updateColumns, selectOnly);
                updateCommand = dialect.e(updateSql, true);
            }

            updateCommand.Parameters.Clear();
            this.BindParameters(row, updateColumns);
            return updateCommand;
        }

        /// <summary>
        /// Same caching pattern; when BuildDeleteSql finds no column to match on it throws, and the
        /// command stays unbuilt.
        /// </summary>
        public System.Data.Common.DbCommand GetDeleteCommand(ProviderBase row)
        {
            if (deleteCommand == null)
            {
                deleteColumns = new ItemList<int>();
                deleteSql = this.BuildDeleteSql(row, deleteColumns);
                deleteCommand = dialect.e(deleteSql, true);
            }

            deleteCommand.Parameters.Clear();
            this.BindParameters(row, deleteColumns);
            return deleteCommand;
        }

        /// <summary>
        /// Returns null when the row has no key column. In that case selectCommand stays null, so
        /// each later call rebuilds the column list and SQL again.
        /// </summary>
        public System.Data.Common.DbCommand GetSelectCommand(ProviderBase row)
        {
            if (selectCommand == null)
            {
                selectColumns = new ItemList<int>();
                selectSql = this.BuildSelectSql(row, selectColumns);

                if (selectSql != null)
                {
                    selectCommand = dialect.e(selectSql, true);
                }
            }

            if (selectCommand != null)
            {
                selectCommand.Parameters.Clear();
                this.BindParameters(row, selectColumns);
            }

            return selectCommand;
        }

        /// <summary>
        /// The same list object is returned every time and rewritten by each Get*Command call, so
        /// read it right after the call it belongs to.
        /// </summary>
        public ItemList<ParameterSpec> GetParameterSpecs()
        {
            ItemList<ParameterSpec> result = parameters;
            return result;
        }

        /// <summary>
        /// Collects every key column and emits SELECT * FROM table WHERE k1=prefix p1 AND k2=prefix
        /// p2 and so on, numbering placeholders by position in the key list. Expression columns are
        /// not skipped here. When there is no key, it returns null rather than an empty statement.
        /// </summary>
        string BuildSelectSql(ProviderBase row, ItemList<int> columns)
        {
            int count = SchemaHelper.GetColumnCount(row);

            for (int i = 1; i <= count; i++)
            {
                if (SchemaHelper.IsKeyColumn(tableCache, row, i))
                {
                    columns.Add(i);
                }
            }

            if (columns.Nu() <= 0)
            {
                return null;
            }

            TextBuilder sb = new TextBuilder();
            // The dialect's string goes in front of every placeholder name, giving prefix + "p1",
            // prefix + "p2" and so on.
            string prefix = dialect.Nu();
            // The table name comes from tableCache.GetChangeSetName() and passes through
            // dialect.r, like each column name below.
            sb.uk("SELECT * FROM ").uk(dialect.r(tableCache.GetChangeSetName())).uk(" WHERE ");
            int paramIndex = 1;

            for (int i = 0; i < columns.Nu(); i++)
            {
                if (i > 0)
                {
                    sb.uk(" AND ");
                }

                int index = columns.uk(i);
                string name = SchemaHelper.GetColumnName(row, index);
                sb.uk(dialect.r(name)).uk("=").uk(prefix + "p" + (paramIndex++));
            }

            return sb.Nq();
        }

        /// <summary>
        /// Non-key, non-expression columns become the SET list and key columns the WHERE list, with
        /// one running placeholder counter across both. columns receives the SET ordinals first and
        /// then the keys, matching that numbering. Example: columns id (key), name and age give
        /// UPDATE t SET name = prefix p1, age = prefix p2 WHERE id = prefix p3, with columns [2, 3,
        /// 1].
        /// </summary>
        string BuildUpdateSql(ProviderBase row, ItemList<int> columns, bool[] isSelect)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            isSelect[0] = false;
            string prefix = dialect.Nu();
            int paramIndex = 1;
            sb.Append("UPDATE ").Append(dialect.r(tableCache.GetChangeSetName())).Append(" SET ");
            bool first = true;
            ItemList<int> keys = new ItemList<int>();
            int count = SchemaHelper.GetColumnCount(row);

            for (int i = 1; i <= count; i++)
            {
                // Expression columns are left out entirely, even when flagged as keys.
                if (SchemaHelper.IsExpression(row, i))
                {
                    continue;
                }

                bool isKey = SchemaHelper.IsKeyColumn(tableCache, row, i);

                if (isKey)
                {
                    keys.Add(i);
                }
                else
                {
                    if (!first)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(dialect.r(SchemaHelper.GetColumnName(row, i))).Append(" = " + prefix + "p" + (paramIndex++));
                    columns.Add(i);
                    first = false;
                }
            }

            // Checked before the SELECT fallback, so a row without keys throws whether or not it
            // has other columns.
            if (keys.Nu() <= 0)
            {
                throw new System.Exception("Primary keys are required to update cached rows.");
            }

            // No SET column was written, so the UPDATE text is discarded and replaced by a SELECT
            // on the same keys, and isSelect[0] tells the caller. The counter was never advanced,
            // so the keys still start at p1.
            if (first)
            {
                isSelect[0] = true;
                sb.Length = 0;
                sb.Append("SELECT * FROM ");
                sb.Append(dialect.r(tableCache.GetChangeSetName()));
            }

            first = true;
            sb.Append(" WHERE ");

            for (int i = 0; i < keys.Nu(); i++)
            {
                if (!first)
                {
                    sb.Append(" AND ");
                }

                int key = keys.uk(i);
                string name = SchemaHelper.GetColumnName(row, key);
                sb.Append(dialect.r(name)).Append(" = " + prefix + "p" + (paramIndex++));
                columns.Add(key);
                first = false;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lists every non-expression column twice, once as a name and once as a placeholder, and
        /// needs no key column. Placeholders are numbered by column ordinal rather than by a
        /// running counter, so skipped expression columns leave gaps. With column 2 an expression,
        /// the values read prefix p1, prefix p3 and columns is [1, 3].
        /// </summary>
        string BuildInsertSql(ProviderBase row, ItemList<int> columns)
        {
            int count = SchemaHelper.GetColumnCount(row);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string prefix = dialect.Nu();

            sb.Append("INSERT INTO ").Append(dialect.r(tableCache.GetChangeSetName())).Append(" (");

            bool first = true;
            for (int i = 1; i <= count; i++)
            {
                if (SchemaHelper.IsExpression(row, i))
                {
                    continue;
                }

                if (!first)
                {
                    sb.Append(", ");
                }

                sb.Append(dialect.r(SchemaHelper.GetColumnName(row, i)));
                first = false;
            }

            sb.Append(") VALUES (");

            first = true;
            for (int i = 1; i <= count; i++)
            {
                if (SchemaHelper.IsExpression(row, i))
                {
                    continue;
                }

                if (!first)
                {
                    sb.Append(", ");
                }

                // Numbered with i, the ordinal, unlike the running counter used by update and
                // select.
                sb.Append(prefix + "p" + i);
                columns.Add(i);
                first = false;
            }

            sb.Append(")");
            string result = sb.ToString();
            return result;
        }

        /// <summary>
        /// Builds DELETE FROM table WHERE with one equality per key column, numbered by ordinal
        /// like the insert. When the cache's active table has a query whose b() result is non-null,
        /// every column is matched instead of just the keys. Expression columns are not skipped.
        /// </summary>
        string BuildDeleteSql(ProviderBase row, ItemList<int> columns)
        {
            int count = SchemaHelper.GetColumnCount(row);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string prefix = dialect.Nu();
            sb.Append("DELETE FROM ").Append(dialect.r(tableCache.GetChangeSetName())).Append(" WHERE ");
            bool first = true;
            SchemaBuilder table = tableCache.activeTable;
            // Each step is null-checked in order, so a missing table or query just means matching
            // on keys only.
            bool hasQuery = table != null && table.GetQuery() != null && table.GetQuery().b() != null;

            for (int i = 1; i <= count; i++)
            {
                bool isKey = SchemaHelper.IsKeyColumn(tableCache, row, i);

                if (!isKey && !hasQuery)
                {
                    continue;
                }

                if (!first)
                {
                    sb.Append(" AND ");
                }

                sb.Append(dialect.r(SchemaHelper.GetColumnName(row, i))).Append(" = " + prefix + "p" + i);
                columns.Add(i);
                first = false;
            }

            // Nothing was added, either because there is no key column and no query or because the
            // row has zero columns. It throws without caching anything.
            if (first)
            {
                throw new System.Exception("Primary keys are required to update cache.");
            }

            string result = sb.ToString();
            return result;
        }
    }

    /// <summary>
    /// Reads column metadata from the table returned by row.N(), one schema row per column with
    /// IsExpression, ColumnName, IsKey and DataType fields. Each method takes a 1-based ordinal and
    /// subtracts one before indexing, so ordinal 1 reads schema row 0. The unboxing casts throw if
    /// a field holds DBNull or another type.
    /// </summary>
    sealed class SchemaHelper
    {
        public static bool IsExpression(ProviderBase row, int column)
        {
            column--;
            System.Data.DataRow dataRow = row.N().Rows[column];
            bool result = (bool)dataRow["IsExpression"];
            return result;
        }

        /// <summary>
        /// Unlike the other methods, this passes the zero-based index to row.q instead of reading
        /// the schema table.
        /// </summary>
        public static object GetValue(ProviderBase row, int column)
        {
            column--;
            object result = row.q(column);
            return result;
        }

        public static string GetColumnName(ProviderBase row, int column)
        {
            column--;
            System.Data.DataRow dataRow = row.N().Rows[column];
            string result = (string)dataRow["ColumnName"];
            return result;
        }

        /// <summary>
        /// The number of schema rows, which is also the highest valid ordinal for the other
        /// methods.
        /// </summary>
        public static int GetColumnCount(ProviderBase row)
        {
            int result = row.N().Rows.Count;
            return result;
        }

        /// <summary>
        /// The cache argument is not read; the answer comes only from the IsKey field.
        /// </summary>
        public static bool IsKeyColumn(TableCache cache, ProviderBase row, int column)
        {
            column--;
            bool result = false;
            System.Data.DataRow dataRow = row.N().Rows[column];
            bool flag = (bool)dataRow["IsKey"];
            result = flag;
            return result;
        }

        /// <summary>
        /// Maps the column's DataType, a System.Type, to a DbType through DataTypeHelper.ToDbType.
        /// </summary>
        public static System.Data.DbType GetDbType(ProviderBase row, int column)
        {
            column--;
            System.Data.DataRow dataRow = row.N().Rows[column];
            System.Type type = (System.Type)dataRow["DataType"];
            System.Data.DbType result = DataTypeHelper.ToDbType(type);
            return result;
        }
    }
}

namespace MelmeTro.Formatters
{
    /// <summary>
    /// Base for the formatters. Each subclass implements the one-array Format, and the two-array
    /// overload lets callers pass leading values separately.
    /// </summary>
    public abstract class function
    {
        public abstract string Format(string[] param);

        /// <summary>
        /// Copies aval, skipped when null or empty, and then param into one list, converts it to a
        /// string array and hands that to the subclass's Format. Example: aval ["x"] and param
        /// ["a", "b"] reach Format as ["x", "a", "b"].
        /// </summary>
        public string Format(string[] aval, string[] param)
        {
            App.Metadata.ItemList<string> values = new App.Metadata.ItemList<string>();

            if (aval != null && aval.Length > 0)
            {
                foreach (string a in aval)
                {
                    values.Add(a);
                }
            }

            if (param.Length > 0)
            {
                foreach (string p in param)
                {
                    values.Add(p);
                }
            }

            string[] strs = new string[0];
            strs = values.uW(typeof(string));
            string result = Format(strs);
            return result;
        }

        /// <summary>
        /// Namespace markup spliced into Info() results. The math formatters use FSQLMATH, the
        /// string ones FSQLSTRING and the date ones FSQLDATE.
        /// </summary>
        public static string FSQLSTRING = "<ns prefix=SqlString         name=http://www.vendor.example/formatters/string />";
        public static string FSQLDATE = "<ns prefix=SqlDate         name=http://www.vendor.example/formatters/string />";
        public static string FSQLMATH = "<ns prefix=SqlMath        name=http://www.vendor.example/formatters/string />";
    }

    public class AbsFormatter : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='ABS ( numeric_expression )' desc='Returns the absolute (positive) value of the specified numeric expression.'>" + FSQLMATH + "<input name='numeric_expression' desc='An expression of the exact numeric or approximate numeric data type category, except for the bit data type.' required='true' /><output desc='The absolute (positive) value of the specified numeric expression.' xs:type='double'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Requires exactly one argument. When the NumericParser.p check fails, the formatter name
        /// and raw text go to NumericParser.r. The absolute value is turned to text with default
        /// double formatting for the current culture, so "-2.5" gives "2.5".
        /// </summary>
        public override string Format(string[] param)
        {
            double[] values;
            if (param.Length != 1)
            {
                throw new RSBException("ABS", "Formatter accepts 1 valued parameter.");
            }
            values = new double[1];

            if (!App.Metadata.NumericParser.p(param[0], values))
            {
                App.Metadata.NumericParser.r("ABS", param[0]);
            }

            string result = "" + Math.Abs(values[0]);
            return result;
        }
    }

    public class acos : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='ACOS ( float_expression )' desc='Returns the angle, in radians, whose cosine is the specified float expression; also called arccosine.'>" + FSQLMATH + "<input name='float_expression' desc='A float number with a value from -1 to 1. Values outside this range return NULL.' req=true /><output desc='The angle in radians.' xs:type='double'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Parses into a float, not a double like the other math formatters. Inputs outside -1..1
        /// return null, but NaN fails both comparisons, so it reaches Math.Acos and comes back as
        /// NaN. Example: "0.5" gives about 1.0472.
        /// </summary>
        public override string Format(string[] param)
        {
            float[] values;
            if (param.Length != 1)
            {
                throw new RSBException("ACOS", "Formatter accepts 1 valued parameter.");
            }
            values = new float[1];

            if (!App.Metadata.NumericParser.S(param[0], values))
            {
                App.Metadata.NumericParser.I("ACOS", param[0]);
            }
            if (-1.0f > values[0] || values[0] > 1.0f)
            {
                return null;
            }
            string result = "" + Math.Acos(values[0]);
            return result;
        }
    }

    public class ascii : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='ASCII(character_expression)' desc='Returns the ASCII code value of the leftmost character of a character expression.'>" + FSQLSTRING + "<input name='character_expression' desc='A character expression.' req='true' /><output desc='The ASCII code value of the leftmost character of a character expression.' xs:type='int'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// A missing, null or empty first argument yields "0". No count check is made, so extra
        /// arguments are ignored. The result is the UTF-16 code of the first character, so "A"
        /// gives "65" and "é" gives "233".
        /// </summary>
        public override string Format(string[] param)
        {
            if (param.Length <= 0 || string.IsNullOrEmpty(param[0]))
            {
                return "" + 0;
            }

            char first = param[0][0];
            string result = "" + (int)first;
            return result;
        }
    }

    public class asin : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='ASIN ( float_expression )' desc='Returns the angle, in radians, whose sine is the specified float expression. This is also called arcsine.'>" + FSQLMATH + "<input name='float_expression' desc='An expression of a float number with a value from -1 to 1. Values outside this range return NULL.' required='true' /><output desc='The angle in radians.' xs:type='double'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Same shape as AbsFormatter, using Math.Asin. No range check is made here, and Math.Asin
        /// returns NaN for inputs outside -1..1, so "2" gives the text for NaN.
        /// </summary>
        public override string Format(string[] param)
        {
            double[] values;
            if (param.Length != 1)
            {
                throw new RSBException("ASIN", "Formatter accepts 1 valued parameter.");
            }
            values = new double[1];

            if (!App.Metadata.NumericParser.p(param[0], values))
            {
                App.Metadata.NumericParser.r("ASIN", param[0]);
            }

            string result = "" + Math.Asin(values[0]);
            return result;
        }
    }

    public class atan : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='ATAN ( float_expression )' desc='Returns the angle in radians whose tangent is a specified float expression. This is also called arctangent.'>" + FSQLMATH + "<input name='float_expression' desc='An expression of a float.' required='true' /><output desc='The angle in radians.' xs:type='double'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Exactly one argument; any finite input maps into the range from -π/2 to π/2, so "1"
        /// gives about 0.7854.
        /// </summary>
        public override string Format(string[] param)
        {
            double[] values;
            if (param.Length != 1)
            {
                throw new RSBException("ATAN", "Formatter accepts 1 valued parameter.");
            }

            values = new double[1];

            if (!App.Metadata.NumericParser.p(param[0], values))
            {
                App.Metadata.NumericParser.r("ATAN", param[0]);
            }

            string result = "" + Math.Atan(values[0]);
            return result;
        }
    }

    public class Atan2Formatter : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='ATN2 ( float_expression1 , float_expression2 )' desc='Returns the angle, in radians, between the positive x-axis and the ray from the origin to the point (y, x), where x and y are the values of the two specified float expressions.'>" + FSQLMATH + "<input name='float_expression1' desc='An expression of a float number.' required='true' /><input name='float_expression2' desc='An expression of a float number.' required='true' /><output desc='The angle in radians between the 2 numbers.' xs:type='double'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Both arguments are parsed through the one-slot values array, so the first is copied to x
        /// before the second overwrites it. x, the first argument, is passed as Math.Atan2's first
        /// parameter, which Math.Atan2 treats as the y coordinate. So "1", "0" gives about 1.5708
        /// (π/2), and "0", "1" gives 0.
        /// </summary>
        public override string Format(string[] param)
        {
            double[] values;
            if (param.Length != 2)
            {
                throw new RSBException("ATN2", "Formatter accepts 2 valued parameter.");
            }

            values = new double[1];

            if (!App.Metadata.NumericParser.p(param[0], values))
            {
                App.Metadata.NumericParser.r("ATN2", param[0]);
            }

            double x = values[0];

            if (!App.Metadata.NumericParser.p(param[1], values))
            {
                App.Metadata.NumericParser.r("ATN2", param[1]);
            }

            double y = values[0];
            string result = "" + Math.Atan2(x, y);
            return result;
        }
    }

    public class ceiling2 : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='CEILING ( numeric_expression )' desc='Returns the smallest integer greater than, or equal to, the specified numeric expression.'>" + FSQLMATH + "<input name='numeric_expression' desc='An expression of the exact numeric or approximate numeric data type category, except for the bit data type.' required='true' /><output desc='The smallest integer greater than, or equal to, the specified numeric expression.' xs:type='int'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Accepts one or more arguments but reads only the first; the parsed value passes through
        /// NumericParser.Y before being turned to text.
        /// </summary>
        public override string Format(string[] param)
        {
            double[] values;
            if (param.Length < 1)
            {
                throw new RSBException("CEILING", "Formatter accepts at least 1 valued parameter.");
            }

            values = new double[1];

            if (!App.Metadata.NumericParser.p(param[0], values))
            {
                App.Metadata.NumericParser.r("CEILING", param[0]);
            }

            string result = "" + App.Metadata.NumericParser.Y(values[0]);
            return result;
        }
    }

    public class char2 : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='CHAR(integer_expression)' desc='Converts an int ASCII code to a character.'>" + FSQLSTRING + "<input name='integer_expression' desc='An integer from 0 through 255.' req=true /><output desc='A character from 0 through 255. NULL is returned if the integer expression is not in this range.'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Exactly one argument. A null argument yields a one-character string holding U+0000, text
        /// that int.Parse rejects leaves code at -1, and codes outside 0..255 give null. Example:
        /// "65" gives "A", while "300" and "abc" give null.
        /// </summary>
        public override string Format(string[] param)
        {
            int code;
            if (param.Length != 1)
            {
                throw new RSBException("CHAR", "Formatter accepts 1 valued parameter.");
            }

            if (param[0] == null)
            {
                return "" + '\0';
            }

            code = -1;

            // Any parse exception, including overflow, is swallowed, so the -1 sentinel falls
            // through to the null result.
            try
            {
                code = int.Parse(param[0]);
            }
            catch (Exception)
            {
            }

            if (code >= 0 && code <= 255)
            {
                return "" + (char)code;
            }

            return null;
        }
    }

    public class charindex : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='CHARINDEX(expressionToFind ,expressionToSearch [,start_location ])' desc='Returns the starting position of the specified expression in a character string.'>" + FSQLSTRING + "<input name='expressionToFind' desc='A character expression that contains the sequence to be found.' req=true/><input name='expressionToSearch' desc='A character expression, typically a column to be searched.' req=true/><input name='start_location' desc='Optional character position to start searching for expressionToFind in expressionToSearch.'/><output desc='The starting position if found. Otherwise, returns -1.' xs:type='int'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Takes two or three arguments and passes them to the shared lfind instance reordered. The
        /// search text goes first, then an array holding the text to find and, if given, the start
        /// position. The count checks run before any delegation.
        /// </summary>
        public override string Format(string[] param)
        {
            string result;
            if (param.Length < 2)
            {
                throw new RSBException(App.Metadata.Utility.GetTypeName(this), "Formatter accepts at least 2 valued parameter.");
            }

            if (param.Length > 3)
            {
                throw new RSBException(App.Metadata.Utility.GetTypeName(this), "Formatter accepts at most 3 valued parameter.");
            }

            if (param.Length == 2)
            {
                result = finder.Format(param[1], new string[] { param[0] });
            }
            else
            {
                result = finder.Format(param[1], new string[] { param[0], param[2] });
            }

            return result;
        }

        /// <summary>
        /// Static, so every charindex instance shares one lfind.
        /// </summary>
        static lfind finder = new lfind();
    }

    public class concat : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='CONCAT(string_value1, string_value2 [, string_valueN])' desc='Returns a string that is the concatenation of two or more string values.'>" + FSQLSTRING + "<input name='string_value1' desc='The first string to be concatenated.' req=true/><input name='string_value2' desc='The second string to be concatenated.' req=true/><input name='*' desc='Arbitrary number of strings to be concatenated.' /><output desc='The concatenated string.' /></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Joins all arguments with an empty separator through Utility.JoinStrings; no argument
        /// count is enforced here.
        /// </summary>
        public override string Format(string[] param)
        {
            string result = App.Metadata.Utility.JoinStrings("", param);
            return result;
        }
    }

    public class cos : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='COS ( float_expression )' desc='Returns the trigonometric cosine of the specified angle, in radians, in the specified expression.'>" + FSQLMATH + "<input name='float_expression' desc='An expression of type float.' required='true' /><output desc='The trigonometric cosine of the specified angle in radians.' xs:type='double'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Needs at least one argument, and extras are ignored. Input is in radians, so "0" gives
        /// "1".
        /// </summary>
        public override string Format(string[] param)
        {
            double[] values;
            if (param.Length < 1)
            {
                throw new RSBException("COS", "Formatter accepts at least 1 valued parameter.");
            }

            values = new double[1];

            if (!App.Metadata.NumericParser.p(param[0], values))
            {
                App.Metadata.NumericParser.r("COS", param[0]);
            }

            string result = "" + Math.Cos(values[0]);
            return result;
        }
    }

    public class cot : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='COT ( float_expression )' desc='Returns the trigonometric cotangent of the specified angle, in radians, in the specified float expression.'>" + FSQLMATH + "<input name='float_expression' desc='An expression of type float.' required='true' /><output desc='Returns the trigonometric cotangent of the specified angle.' xs:type='double'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Computes the cotangent as cos/sin, reading only the first argument. Where the sine is
        /// exactly zero, as for input "0", floating-point division gives infinity rather than
        /// throwing.
        /// </summary>
        public override string Format(string[] param)
        {
            double[] values;
            if (param.Length < 1)
            {
                throw new RSBException("COT", "Formatter accepts 1 valued parameter.");
            }
            values = new double[1];

            if (!App.Metadata.NumericParser.p(param[0], values))
            {
                App.Metadata.NumericParser.r("COT", param[0]);
            }

            string result = "" + (Math.Cos(values[0]) / Math.Sin(values[0]));
            return result;
        }
    }

    public class current_timestamp : function, RSBFormatter
    {
        /// <summary>
        /// Virtual here, so a subclass can describe itself differently while reusing Format.
        /// </summary>
        public virtual string Info()
        {
            string result = "<mirorel:info title='CURRENT_TIMESTAMP()' desc='Returns the current database system timestamp as a datetime value. It is equal to GETDATE and SYSDATETIME.'>" + FSQLDATE + "<output desc='Returns current system timestamp.' xs:type='datetime'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Any argument makes it throw. Otherwise it delegates to the shared static DateFormatter
        /// with an empty first argument and no further values, and returns that result unchanged.
        /// </summary>
        public override string Format(string[] param)
        {
            string result;
            if (param.Length > 0)
            {
                throw new RSBException(App.Metadata.Utility.GetTypeName(this), "Formatter has no arguments.");
            }

            result = dateFormatter.Format("", new string[0]);
            return result;
        }

        static DateFormatter dateFormatter = new DateFormatter();
    }

    public class dateadd2 : function, RSBFormatter
    {
        public string Info()
        {
            string result = "<mirorel:info title='DATEADD (datepart , number , date [, dateformat])' desc='Returns a specified date with the specified number interval (signed integer) added to a specified datepart of that date.'>" + FSQLDATE + "<input name='datepart' desc='The part of date to which an integer number is added. The valid values(abbreviations) are year(yy, yyyy), quarter(qq, q), month(mm, m), dayofyear(dy, y), day(dd, d), week(wk, ww), weekday(dw), hour(hh), minute(mi, n), second(ss, s), millisecond(ms)' req=true/><input name='number' desc='The number to be added.' req=true/><input name='date' desc='The expression of date.' /><input name='dateformat' desc='The output date format.' /><output desc='The new date.' xs:type='date'/></mirorel:info>";
            return result;
        }

        /// <summary>
        /// Built once by the static constructor and shared by every instance.
        /// </summary>
        static App.Metadata.DatePartMap dateParts;

        /// <summary>
        /// Pairs each accepted spelling of a date unit with a boxed code, from 0 for year to 12 for
        /// nanosecond; these codes pick the switch case in Format. All keys are lowercase because
        /// Format lowercases the datepart before the lookup. Example: "qq" and "quarter" both give
        /// code 1.
        /// </summary>
        static dateadd2()
        {
            dateParts = new App.Metadata.DatePartMap();
            dateParts.ue("year", (object)0);
            dateParts.ue("yy", (object)0);
            dateParts.ue("yyyy", (object)0);
            dateParts.ue("quarter", (object)1);
            dateParts.ue("qq", (object)1);
            dateParts.ue("q", (object)1);
            dateParts.ue("month", (object)2);
            dateParts.ue("mm", (object)2);
            dateParts.ue("m", (object)2);
            dateParts.ue("dayofyear", (object)3);
            dateParts.ue("dy", (object)3);
            dateParts.ue("y", (object)3);
            dateParts.ue("day", (object)4);
            dateParts.ue("dd", (object)4);
            dateParts.ue("d", (object)4);
            dateParts.ue("week", (object)5);
            dateParts.ue("wk", (object)5);
            dateParts.ue("ww", (object)5);
            dateParts.ue("weekday", (object)6);
            dateParts.ue("dw", (object)6);
            dateParts.ue("hour", (object)7);
            dateParts.ue("hh", (object)7);
            dateParts.ue("minute", (object)8);
            dateParts.ue("mi", (object)8);
            dateParts.ue("n", (object)8);
            dateParts.ue("second", (object)9);
            dateParts.ue("ss", (object)9);
            dateParts.ue("s", (object)9);
            dateParts.ue("millisecond", (object)10);
            dateParts.ue("ms", (object)10);
            dateParts.ue("microsecond", (object)11);
            dateParts.ue("mcs", (object)11);
            dateParts.ue("nanosecond", (object)12);
            dateParts.ue("ns", (object)12);
        }

        /// <summary>
        /// Takes the datepart, a signed integer count, the date text and an optional output format.
        /// Argument count, number parsing and date parsing failures are all rethrown as
        /// RSBException carrying the offending text.
        /// </summary>
        public override string Format(string[] param)
        {
            int number;
            App.Metadata.DateParser date;
            string result;
            if (param.Length < 3)
            {
                throw new RSBException(App.Metadata.Utility.GetTypeName(this), "Formatter accepts at least 3 valued parameter.");
            }

            if (param.Length > 4)
            {
                throw new RSBException(App.Metadata.Utility.GetTypeName(this), "Formatter accepts at most 4 valued parameter.");
            }

            // The number and the date are parsed before the datepart is looked up. So a bad number
            // or date is reported even when the datepart is also invalid.
            number = 0;

            // Null text and values beyond Int32 range, such as "3000000000", land in this catch
            // too.
            try
            {
                number = int.Parse(param[1]);
            }
            catch (System.Exception)
            {
                throw new RSBException(App.Metadata.Utility.GetTypeName(this), "You must provide an integer for number. Provided: [" + param[1] + "].");
            }

            try
            {
                date = App.Metadata.DateParser.uL(param[2]);
            }
            catch (System.Exception)
            {
                throw new RSBException(App.Metadata.Utility.GetTypeName(this), "The value is not a valid datetime string. Provided: [" + param[2] + "].");
            }

            // Stays null with three arguments, which selects date.ToString() for the output.
            string format = null;

            if (param.Length > 3)
            {
                format = param[3];
            }

            // A null datepart becomes empty text, which matches no key and so ends in the default
            // case. Lowercasing lets "YYYY" match "yyyy".
            string str = param[0] == null ? "" : param[0].ToLower();
            int part = -1;

            if (dateParts.ContainsKey(str))
            {
                part = (int)dateParts.uk(str);
            }

            // Quarter reuses the month call with number * 3, and week reuses the day call with 7 *
            // number. Dayofyear, day and weekday all make the same call, so they give the same
            // result for the same number.
            switch (part)
            {
                case 0:
                    // year
                    date.uM(number);
                    break;
                case 1:
                    // quarter
                    date.uS(number * 3);
                    break;
                case 2:
                    // month
                    date.uS(number);
                    break;
                case 3:
                    // dayofyear
                    date.uv(number);
                    break;
                case 4:
                    // day
                    date.uv(number);
                    break;
                case 5:
                    // week
                    date.uv(7 * number);
                    break;
                case 6:
                    // weekday
                    date.uv(number);
                    break;
                case 7:
                    // hour
                    date.uY(number);
                    break;
                case 8:
                    // minute
                    date.ue(number);
                    break;
                case 9:
                    // second
                    date.ut(number);
                    break;
                case 10:
                    // millisecond
                    date.up(number);
                    break;
                // Microsecond and nanosecond are in the map but rejected here, so these spellings
                // give a different error from an unknown datepart.
                case 11:
                    // microsecond
                    throw new RSBException("dateadd", "Microsecond is not yet supported.");
                case 12:
                    // nanosecond
                    throw new RSBException("dateadd", "Nanosecond is not yet supported.");
                // Reached for an unknown or null datepart; the message holds the lowercased text.
                default:
                    throw new App.Metadata.InvalidDatePartException("Invalid datepart string. [" + str + "].");
            }

            // With a fourth argument, the format text is handed to date.uD instead of using
            // ToString().
            if (format == null)
            {
                result = date.ToString();
            }
            else
            {
                result = date.uD(format);
            }

            return result;
        }
    }
}
