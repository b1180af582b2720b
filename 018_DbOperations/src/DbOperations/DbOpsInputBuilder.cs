/*
 * Builds the XML-like input and output declaration tags for database operations and reads those
 * operations' inputs back from an RSBContext. The tag builders nest: the shorter BuildDriverInputs
 * overloads pass true for each flag they omit and end in BuildAllConnectionInputs. The readers
 * pull named inputs, fall back to defaults for missing or empty text, and collect prefixed
 * attributes such as "inparam:*" into IndexTable maps keyed by parameter name. Subclasses supply
 * ConvertParamType, which turns a parameter type name into a provider-specific integer code for
 * BuildTypeTable and GetParamTypeCodes.
 */
using Community.CsharpSqlite.SQLiteClient;
using MelmeTro;

namespace DbOperations
{
    public abstract class DbOpsInputBuilder
    {
        /// <summary>
        /// Maps a type name from a "paramtype" input to the integer type code for the given
        /// provider.
        /// </summary>
        protected internal abstract int ConvertParamType(int provider, string typeName);

        protected internal string BuildNsPrefixTag(string prefix, string name, string version)
        {
            return SqliteTransaction.JoinStrings(new string[] { "<ns prefix=", prefix, " name=http://www.melmetro.com/ns?", name, "/", version, "v1/>" }, 607, 618);
        }

        protected internal string BuildOutputTag(string prefix, string name, string description)
        {
            return SqliteTransaction.JoinStrings(new string[] { "<output name='", prefix, ":", name, "' desc='", description, "' />" }, 507, 462);
        }

        /// <summary>
        /// Declares an output whose name is the prefix joined to "*".
        /// </summary>
        protected internal string BuildWildcardOutputTag(string prefix, string description)
        {
            return this.BuildOutputTag(prefix, "*", description);
        }

        protected internal string BuildDriverInputsDefault(string prefix, string defaultDriver)
        {
            return this.BuildDriverInputs(prefix, defaultDriver, true);
        }

        protected internal string BuildDriverInputs(string prefix, string defaultDriver, bool connRequired)
        {
            return BuildDriverInputsFull(prefix, defaultDriver, connRequired, true);
        }

        protected internal string BuildDriverInputsFull(string prefix, string defaultDriver, bool connRequired, bool includeCredentials)
        {
            return BuildAllConnectionInputs(prefix, defaultDriver, connRequired, includeCredentials, true);
        }

        /// <summary>
        /// Tags are appended in a fixed order: driver, conn, then user and password. With
        /// includeDriver false the result starts empty. connRequired only switches the conn tag
        /// between required='true' and a tag with no required attribute. For example, prefix "db"
        /// yields a conn source of "db_conn".
        /// </summary>
        protected internal string BuildAllConnectionInputs(string prefix, string defaultDriver, bool connRequired, bool includeCredentials, bool includeDriver)
        {
            string inputs = includeDriver ? OracleProviderInfo.ConcatValues("<input name='driver' source='sql_driver' desc='The JDBC driver class name. By default the Microsoft driver class name is used.' default='", defaultDriver, "' required='false'/>", 'Ή', 'ϋ') : "";
            if (connRequired)
            {
                inputs = MelmeTro.DbOps.SqlIxsaRenCommand.JoinStrings(inputs, "<input name='conn' source='", prefix, "_conn' desc='The connection string or database URL.' required='true'/>", 'ǎ', 425);
            }
            else
            {
                inputs = MelmeTro.DbOps.SqlIxsaRenCommand.JoinStrings(inputs, "<input name='conn' source='", prefix, "_conn' desc='The connection string or database URL.' />", 'ͅ', 802);
            }
            // User and password are added together or not at all. Both are marked required with an
            // empty default.
            if (includeCredentials)
            {
                inputs = MelmeTro.DbOps.SqlIxsaRenCommand.JoinStrings(inputs, "<input name='user' source='", prefix, "_user' desc='The database username.' required='true' default=''/>", 'ȁ', 614);
                inputs = inputs + "<input name='password' source='" + prefix + "_password' desc='The database password.' required='true' default=''/>";
            }
            return inputs;
        }

        /// <summary>
        /// The default is used when the input is missing, is not a string, or equals the empty
        /// string. Otherwise the text goes to SqliteTypeMapping.ToLong.
        /// </summary>
        protected internal long GetLongInput(RSBContext context, string name, long defaultValue)
        {
            object value = context.GetInput(name);
            return value is string && !SqliteDataSourceEnumerator.StringEquals((string)value, "", 880, '\u0336') ? SqliteTypeMapping.ToLong((string)value, 'ʋ', 688) : defaultValue;
        }

        /// <summary>
        /// The direct cast means a non-string, non-null input is not treated like a missing one.
        /// Null or empty text gives the default; anything else goes to Query.ParseBool.
        /// </summary>
        protected internal bool GetBoolInput(RSBContext context, string name, bool defaultValue)
        {
            object value = context.GetInput(name);
            return (string)value != null && !SqliteDataSourceEnumerator.StringEquals((string)value, "", 99, '%') ? MelmeTro.DbOps.Query.ParseBool((string)value, 'Ȣ', 'Ȍ') : defaultValue;
        }

        /// <summary>
        /// The "provider" input wins. "driver" is read only when provider is empty.
        /// </summary>
        protected internal string GetProviderOrDriver(RSBContext context)
        {
            return InputHelper.IsEmpty(context.GetInput("provider")) ? InputHelper.ToText(context.GetInput("driver")) : InputHelper.ToText(context.GetInput("provider"));
        }

        protected internal string GetConnection(RSBContext context)
        {
            return InputHelper.ToText(context.GetInput("conn"));
        }

        protected internal string GetUser(RSBContext context)
        {
            return (string)context.GetInput("user");
        }

        protected internal string GetPassword(RSBContext context)
        {
            return context.GetInput("password") as string;
        }

        protected internal string GetQuery(RSBContext context)
        {
            return InputHelper.ToText(context.GetInput("query")) as string;
        }

        protected internal string GetTransactionId(RSBContext context)
        {
            return context.GetInput("transactionid") as string;
        }

        protected internal string GetTransactionAction(RSBContext context)
        {
            return (string)context.GetInput("transactionaction");
        }

        protected internal string GetBlobOutPath(RSBContext context)
        {
            return (string)context.GetInput("bloboutpath");
        }

        protected internal string GetStoredProc(RSBContext context)
        {
            return InputHelper.ToText(context.GetInput("sp"));
        }

        /// <summary>
        /// -1 is returned when "maxrows" is absent or empty.
        /// </summary>
        protected internal long GetMaxRows(RSBContext context)
        {
            long maxRows = this.GetLongInput(context, "maxrows", -1);
            return maxRows;
        }

        /// <summary>
        /// "fromrow" defaults to 0.
        /// </summary>
        protected internal long GetFromRow(RSBContext context)
        {
            long fromRow = this.GetLongInput(context, "fromrow", 0);
            return fromRow;
        }

        /// <summary>
        /// "pushreturn" defaults to true.
        /// </summary>
        protected internal bool GetPushReturn(RSBContext context)
        {
            bool pushReturn = this.GetBoolInput(context, "pushreturn", true);
            return pushReturn;
        }

        /// <summary>
        /// The codes are 0 for "yes", 1 for "no" and 2 for "auto", each compared after
        /// ConvertToLower. A missing value, or any other text such as "maybe", gives -1.
        /// </summary>
        protected internal int GetReturnRows(RSBContext context)
        {
            object value = context.GetInput("returnrows");
            if ((string)value != null)
            {
                if (SqliteDataSourceEnumerator.StringEquals(SelectStatement2.ConvertToLower((string)value, 199, 180), "yes", 392, 'ǎ')) return 0;
                if (SqliteDataSourceEnumerator.StringEquals(SelectStatement2.ConvertToLower(value as string, 543, 620), "no", 889, '\u033F')) return 1;
                if (SqliteDataSourceEnumerator.StringEquals(SelectStatement2.ConvertToLower(value as string, 916, 999), "auto", 936, 'Ϯ')) return 2;
            }
            return -1;
        }

        protected internal IndexTable GetParamTypes(int provider, RSBContext context)
        {
            return BuildTypeTable(provider, "paramtype", context);
        }

        protected internal IndexTable GetParamSizes(int defaultSize, RSBContext context)
        {
            return BuildSizeTable(defaultSize, "paramsize", context);
        }

        /// <summary>
        /// Returns an empty table, never null, when no "paramtype:*" attributes exist. Keys pass
        /// through ConvertToLower, and each value is the code from ConvertParamType.
        /// </summary>
        private IndexTable BuildTypeTable(int provider, string name, RSBContext context)
        {
            IndexTable values = GetParamsFromInputs(context, name, false);
            IndexTable table = new IndexTable();
            if (values != null)
            {
                RowEnumerator keys = values.EnumerateKeys();
                while (keys.MoveNext())
                {
                    string key = (string)keys.CurrentKey();
                    string typeName = (string)values.GetValue(key);
                    int type = this.ConvertParamType(provider, typeName);
                    table.SetValue(SelectStatement2.ConvertToLower(key, 53, 70), type);
                }
            }
            return table;
        }

        /// <summary>
        /// Attributes with an empty name suffix are skipped. An empty size becomes the text of
        /// defaultSize, so a default of 4000 stores "4000". Unlike BuildTypeTable, keys are stored
        /// without ConvertToLower and values stay strings.
        /// </summary>
        private IndexTable BuildSizeTable(int defaultSize, string name, RSBContext context)
        {
            IndexTable values = GetParamsFromInputs(context, name, false);
            IndexTable table = new IndexTable();
            if (values != null)
            {
                RowEnumerator keys = values.EnumerateKeys();
                while (keys.MoveNext())
                {
                    string key = (string)keys.CurrentKey();
                    if (!InputHelper.IsEmpty(key))
                    {
                        string size = (string)values.GetValue(key);
                        if (InputHelper.IsEmpty(size)) size = InputHelper.IntToText(defaultSize);
                        table.SetValue(key, size);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Entries named in "nullparams" are written after the "inparam:*" values. A name in both
        /// lists therefore ends up holding the null marker string instead of its value.
        /// </summary>
        protected internal IndexTable GetInParams(RSBContext context)
        {
            IndexTable inParams = GetParamsFromInputs(context, "inparam", false);
            // GetParamsFromInputs returns null when no inparam attributes exist, so an empty table
            // is used to keep the return non-null.
            if (inParams == null) inParams = new IndexTable();
            string[] nullParams = GetListInput(context, "nullparams");
            if (nullParams != null)
            {
                for (int i = 0; i < nullParams.Length; i++)
                {
                    inParams.SetValue(SelectStatement2.ConvertToLower(nullParams[i], 381, 270), "__rssbusnull__");
                }
            }
            return inParams;
        }

        protected internal string[] GetOutParams(RSBContext context)
        {
            return GetListInput(context, "outparams") as string[];
        }

        /// <summary>
        /// "dynamic" defaults to false.
        /// </summary>
        protected internal bool GetDynamic(RSBContext context)
        {
            bool dynamic = this.GetBoolInput(context, "dynamic", false);
            return dynamic;
        }

        /// <summary>
        /// Returns null, not an empty table, when no attribute matches name + ":*", so callers must
        /// check. The parameter name is the attribute text after an offset of the name's length
        /// plus one, which skips the name and its separator; for "inparam" that offset is 8. With
        /// convertValues set, both key and value also pass through InputHelper.ToText.
        /// </summary>
        protected internal IndexTable GetParamsFromInputs(RSBContext context, string name, bool convertValues)
        {
            IndexTable result = null;
            string[] attrs = context.GetInputItem().ListAttrs(CreateTableStatement.JoinText(name, ":*", 459, 462));
            if (attrs != null && attrs.Length > 0)
            {
                result = new IndexTable();
                for (int i = 0; i < attrs.Length; i++)
                {
                    string paramName = MelmeTro.DbOps.Query.ExtractSuffix(attrs[i], CreateTableStatement.GetTextLength(name, 723, '˲') + 1, 'Ƣ', 499);
                    object value = context.GetInput(attrs[i]);
                    if (convertValues)
                        result.SetValue(SelectStatement2.ConvertToLower(InputHelper.ToText(paramName), 498, 385), InputHelper.ToText((string)value));
                    else
                        result.SetValue(SelectStatement2.ConvertToLower(paramName, 381, 270), value as string);
                }
            }
            return result;
        }

        protected internal string[] GetParamValues(RSBContext context)
        {
            return GetAttrValues(context, "paramvalue");
        }

        protected internal string[] GetParamNames(RSBContext context)
        {
            return GetAttrValues(context, "paramname") as string[];
        }

        /// <summary>
        /// Codes come out in the same order and count as the "paramtype" attribute values. A zero
        /// count gives an empty array.
        /// </summary>
        protected internal int[] GetParamTypeCodes(RSBContext context, int provider)
        {
            string[] typeNames = GetAttrValues(context, "paramtype");
            int[] types = new int[typeNames.Length];
            for (int i = 0; i < typeNames.Length; i++)
            {
                types[i] = this.ConvertParamType(provider, typeNames[i]);
            }
            return types;
        }

        /// <summary>
        /// Values are read by index from 0 to GetAttrCount(name) - 1, so the array length always
        /// equals that count.
        /// </summary>
        protected internal string[] GetAttrValues(RSBContext context, string name)
        {
            int count = context.GetInputItem().GetAttrCount(name);
            string[] values = new string[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = context.GetInputItem().GetAttr(name, i);
            }
            return values;
        }

        /// <summary>
        /// A missing or empty input gives an empty array rather than null. Otherwise the text is
        /// split on commas and each piece goes through TrimValue, so "a, b" gives two items.
        /// </summary>
        protected internal string[] GetListInput(RSBContext context, string name)
        {
            object value = context.GetInput(name);
            if ((string)value == null) return new string[0];
            if (SqliteDataSourceEnumerator.StringEquals("", value as string, 377, 'Ŀ')) return new string[0];
            string[] parts = NameMatcher.Split(value as string, ",");
            string[] items = new string[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                items[i] = IdentifierQuoter.TrimValue(parts[i], 31, '\u000B');
            }
            return items;
        }

        /// <summary>
        /// The protected constructor lets only subclasses create instances.
        /// </summary>
        protected DbOpsInputBuilder()
        {
        }
    }
}
