/*
 * Converts between type names, CLR types and ADO.NET DbType values, and turns strings into typed
 * values for a chosen culture. ResolveType looks names up in a static table built once by the
 * static constructor. ConvertValue uses it and switches on the resolved TypeCode, and
 * ConvertOrNull wraps both so that any failure becomes null. ParseConnectionString drives
 * ConnectionStringParser until it returns null and collects the settings into an ObjectTable. The
 * remaining static helpers search condition trees and field lists by name and build short
 * identifiers for function calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MelmeTro;

namespace FormulaEngine
{
    internal class DataTypes
    {
        /// <summary>
        /// TimeSpan is tested before the switch because its TypeCode is Object and would otherwise
        /// map to DbType.Object. Types whose code is not listed, such as Char, and a null type,
        /// whose code is Empty, throw.
        /// </summary>
        public static DbType ToDbType(System.Type t)
        {
            if (t == typeof(TimeSpan))
            {
                return DbType.Time;
            }

            switch (Type.GetTypeCode(t))
            {
                case TypeCode.SByte: return DbType.SByte;
                case TypeCode.UInt16: return DbType.UInt16;
                case TypeCode.UInt32: return DbType.UInt32;
                case TypeCode.UInt64: return DbType.UInt64;
                case TypeCode.Object: return DbType.Object;
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.Byte: return DbType.Byte;
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.DateTime: return DbType.DateTime;
                case TypeCode.String: return DbType.String;
                case TypeCode.DBNull: return DbType.Object;
                case TypeCode.Empty:
                default:
                    throw new System.SystemException("Invalid data type");
            }
        }

        /// <summary>
        /// Keys are lowercase because ResolveType lowercases the requested name before the lookup;
        /// several aliases, including the "xs:" forms, map to the same type.
        /// </summary>
        static Dictionary<string, System.Type> types;

        static DataTypes()
        {
            types = new Dictionary<string, Type>();
            types["string"] = typeof(string);
            types["int"] = typeof(int);
            types["int16"] = typeof(int);
            types["xs:int"] = typeof(int);
            types["integer"] = typeof(int);
            types["xs:integer"] = typeof(int);
            types["int32"] = typeof(int);
            types["long"] = typeof(long);
            types["xs:long"] = typeof(long);
            types["int64"] = typeof(long);
            types["bool"] = typeof(bool);
            types["xs:bool"] = typeof(bool);
            types["boolean"] = typeof(bool);
            types["xs:boolean"] = typeof(bool);
            types["datetime"] = typeof(DateTime);
            types["xs:datetime"] = typeof(DateTime);
            types["date"] = typeof(DateTime);
            types["xs:date"] = typeof(DateTime);
            types["decimal"] = typeof(decimal);
            types["xs:decimal"] = typeof(decimal);
            types["time"] = typeof(TimeSpan);
            types["xs:time"] = typeof(TimeSpan);
            types["double"] = typeof(double);
            types["xs:double"] = typeof(double);
            types["object"] = typeof(object);
            types["type"] = typeof(Type);
        }

        /// <summary>
        /// Get the type based on the string type names of the primitives and some known types. 
        /// </summary>
        /// <param name="strType"></param>
        /// <returns></returns>
        public static Type ResolveType(string strType)
        {
            // Null or empty names resolve to string, and so does any name missing from the table:
            // "XS:Int" lowercases to "xs:int" and gives int, while "float" is not a key and gives
            // string.
            if (string.IsNullOrEmpty(strType)) return typeof(string);
            string key = strType.ToLower();
            Type type = types.ContainsKey(key) ? types[key] : typeof(string);

            if (null != type) return (type);
            try
            {
                type = Type.GetType(strType);
                if (null != type) return (type);
            }
            catch
            {
            }
            return typeof(string);
        }

        /// <summary>
        /// Any exception, whether from an unsupported culture or text that does not parse, becomes
        /// null, so a null result can mean a null or empty input as well as a failed conversion.
        /// </summary>
        public static object ConvertOrNull(string value, string typeName, string culture)
        {
            try
            {
                // defaults to string            	

                System.Type type = DataTypes.ResolveType(typeName);
                return DataTypes.ConvertValue(value, type, culture);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Convert the string value into the passed in type.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        internal static Object ConvertValue(String value, System.Type t, String culture)
        {
            // A null value converts to null whatever the target type.
            if (value == null)
                return null;
            
            // When the target is Type, the value is read as a type name, so "int" yields
            // typeof(int).
            if (t.ToString().Equals("System.Type"))
            {
                return DataTypes.ResolveType(value);
            }

            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            // A null or empty culture, or "invariant" in any case, keeps the invariant culture;
            // any other name must be known to CultureInfo, or the call throws with that name in
            // the message.
            if (!string.IsNullOrEmpty(culture) && !culture.ToLowerInvariant().Equals("invariant"))
            {
                try
                {
                    ci = System.Globalization.CultureInfo.GetCultureInfo(culture);
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("The culture setting specified [" + culture + "] is not supported.");
                }
            }

            // Empty strings become null for numeric, date and time targets instead of failing to
            // parse, while Boolean goes through ParseBoolean, so "" gives false. With culture
            // "de-DE", "1,5" converts to the double 1.5, whereas the invariant culture reads the
            // comma as a group separator.
            switch (System.Type.GetTypeCode(t))
            {
                case TypeCode.Int32: return value == "" ? (int?)null : System.Convert.ToInt32(value, ci);
                case TypeCode.Int64: return value == "" ? (long?)null : System.Convert.ToInt64(value, ci);
                case TypeCode.Decimal: return value == "" ? (Decimal?)null : System.Convert.ToDecimal(value, ci);
                case TypeCode.Double: return value == "" ? (double?)null : System.Convert.ToDouble(value, ci);
                case TypeCode.DateTime: return value == "" ? null : GeneralHelper.ParseDateFlexible(value, false, ci);
                case TypeCode.Boolean: return DataTypes.ParseBoolean(value);
                default:
                    // TimeSpan reports TypeCode.Object, so it is caught by type here; it ignores
                    // the culture. Any other type is returned as the raw string.
                    if (t == typeof(TimeSpan))
                    {
                        if (value == "")
                            return null;
                        else
                            return TimeSpan.Parse(value);
                    }
                    else
                        return value;
            }

        }

        /// <summary>
        /// Type and TimeSpan are checked first because both report TypeCode.Object. Integer types
        /// up to 32 bits, signed or not, are named "int" and 64-bit ones "long"; Char, String,
        /// DBNull and Empty fall to "string".
        /// </summary>
        public static string GetTypeName(System.Type t)
        {
            if (t.Equals(typeof(System.Type)))
            {
                return "Type";
            }
            else if (t.Equals(typeof(System.TimeSpan)))
            {
                return "time";

            }
            else
            {
                switch (System.Type.GetTypeCode(t))
                {
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                        return "int";

                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                        return "long";

                    case TypeCode.Boolean:
                        return "boolean";

                    case TypeCode.Single:
                        return "float";
                    case TypeCode.Double:
                        return "double";
                    case TypeCode.Decimal:
                        return "decimal";
                    case TypeCode.DateTime:
                        return "datetime";

                    case TypeCode.Object:
                        return "object";

                    default:
                        return "string";
                }

            }
        }

        /// <summary>
        /// The integer is cast straight to the flags enum without checking, so combined flags pass
        /// through: 1 gives SingleResult, and 40 gives SingleRow together with CloseConnection.
        /// </summary>
        public static CommandBehavior ToCommandBehavior(int value)
        {
            var behavior = (CommandBehavior) value;
            return behavior;
        }

        public static bool ParseBoolean(string value)
        {
            // Null or empty input counts as false.
            if (null == value || value.Length <= 0)
                return false;

            // trim leading and following white space, and switch to all lower case
            value = value.Trim().ToLower();           
            
            // Only "1", "y", "yes" and "true" give true after trimming and lowercasing, so " YES "
            // is true; every other text, listed as false or not, gives false, including "maybe".
            if(value.Equals("1") || value.Equals("y") || value.Equals("yes") || value.Equals("true"))
            {
                return true;
            }

            if(value.Equals("0") || value.Equals("n") || value.Equals("no") || value.Equals("false") )
            {
                return false;
            }
            else return false; 
        }

        /// <summary>
        /// Parses a connection string and returns an collection of key value pairs.
        /// </summary>
        /// <param name="strConn">The connection string to parse.</param>
        /// <returns>The collection of key-value pairs.</returns>
        public static ObjectTable ParseConnectionString(string strConn)
        {
            // Parser exceptions are not caught here and reach the caller.
            ObjectTable args = new ObjectTable();
            FormulaEngine.ConnectionStringParser parser = new FormulaEngine.ConnectionStringParser(strConn);
            FormulaEngine.ConnectionSetting pair;
            while (null != (pair = parser.ReadNextSetting()))
            {
                // A null Key comes back when only separators remained and is skipped. Keys arrive
                // lowercased, so for a repeated key the first occurrence wins: "A=1;a=2" stores
                // a=1. Values may be null, as for "a=" or "a=;".
                if (pair.Key != null && false == args.ContainsKey(pair.Key))
                {
                    args.Exchange(pair.Key, pair.Value);
                }
            }
            return (args);
        }

        /// <summary>
        /// Walks the condition tree breadth-first: nodes are taken from the front of the pending
        /// list, so shallower comparisons are checked before deeper ones.
        /// </summary>
        internal static ColumnSpec FindNodeByName(Condition root, String name)
        {
            if (root == null)
                return null;

            TypedList<Condition> pending = new TypedList<Condition>();
            pending.Add(root);
            while (pending.CountItems() > 0)
            {
                Condition node = pending.PopAt(0);
                // The first comparison whose Left.agy equals name, ignoring case, returns its
                // Right; null comes back when no comparison matches.
                if (node is ComparisonExpression)
                {
                    ComparisonExpression comparison = (ComparisonExpression)node;
                    if (TextConverter.EqualsIgnoreCase(comparison.Left.agy, name))
                    {
                        return comparison.Right;
                    }
                }
                else
                {
                    // Every node that is not a comparison is cast to LogicalExpression, and both
                    // of its children are queued.
                    LogicalExpression logical = (LogicalExpression)node;
                    pending.Add(logical.Left);
                    pending.Add(logical.Right);
                }
            }
            return null;
        }
        
        internal static QueryParameter2 FindFieldByName(ListWrapper<QueryParameter2> fields, String column_name)
        {
            // Linear scan that returns the first field whose Name equals
            // TextHelper.Tail(column_name, 1), ignoring case, or null when none does.
            for (int i = 0; i < fields.GetCount(); i++)
            {
                QueryParameter2 field = fields.ElementAt(i);
                
                if(TextConverter.EqualsIgnoreCase(TextHelper.Tail(column_name, 1), field.Name))
                    return field;
            }

            return null;
        }

        /// <summary>
        /// Adds the UTF-16 code units as integers and returns the total as decimal text: "ab" gives
        /// 97 + 98 = "195", and an empty string gives "0".
        /// </summary>
        public static string SumCharCodes(string s)
        {
            long sum = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                sum += (int)c;
            }
            return "" + sum;
        }

        /// <summary>
        /// Names longer than 15 characters are replaced by "rsbexpr" followed by the character-code
        /// sum of the full name, which keeps the result short.
        /// </summary>
        public static string BuildShortName(FunctionCall call)
        {
            TextBuilder builder = new TextBuilder();
            DataTypes.AppendShortName(call, builder);
            string name = builder.Text();
            if (name.Length > 15)
            {
                name = "rsbexpr" + DataTypes.SumCharCodes(name);
            }
            return name;
        }

        /// <summary>
        /// The separator is written only when the builder already holds text, so the outermost
        /// call's M starts the name with no leading '_'. Nested calls add '_' and their own M.
        /// </summary>
        private static void AppendShortName(FunctionCall call, TextBuilder builder)
        {
            if (builder.GetLength() > 0)
            {
                builder.Append("_");
            }
            builder.Append(call.M);

            using (ListWrapperEnumerator<ColumnMapping> e = call.GetOperands().CreateEnumerator())
            {
                while (e.MoveNext())
                {
                    ColumnMapping operand = e.get_Current();
                    // Operands that are function calls recurse, "*" operands add nothing, and
                    // other operands add '_' and their sanitized M; a call whose M is "count" with
                    // a single "*" operand yields "count".
                    if (operand is FunctionCall)
                    {
                        DataTypes.AppendShortName((FunctionCall)operand, builder);
                    }
                    else if (!"*".Equals(operand.M))
                    {
                        builder.Append("_" + DataTypes.Sanitize(operand.M));
                    }
                }
            }
        }

        private static string Sanitize(string s)
        {
			string result = GeneralHelper.ToSafeIdentifier(s);
			return result;
        }        

        /// <summary>
        /// Attempt to get the alias of the selected attribute.
        /// </summary>
        /// <param name="l_currentQueryListDef"></param>
        /// <param name="attribute_selected"></param>
        /// <returns></returns>
        public static string FindMatchingName(ColumnsRequest l_currentQueryListDef, string attribute_selected)
        {
            // Aliases are read from the cursor over l_currentQueryListDef.U; for each one,
            // U.Mg(alias) is compared with attribute_selected, ignoring case, and a match returns
            // that alias.
            ArrayListCursor cursor = l_currentQueryListDef.U.MS();
            while (cursor.IsAtEnd())
            {
                String alias = (string)cursor.NextItem();
                string col = l_currentQueryListDef.U.Mg(alias);
                if (TextHelper.EqualsIgnoreCase(col, attribute_selected))
                    return alias;
            }
            // When no alias matches, the attribute name itself is returned.
            return attribute_selected;
        }

        /// <summary>
        /// Attempt to pase an integer from a string. 
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static int ParseIntOrThrow(string strValue)
        {
            // int.Parse uses the current culture; null, badly formed and out-of-range text such as
            // "2147483648" all surface as an RSBException with code "rsb:parseint".
            try
            {
                return int.Parse(strValue);
            }
            catch (Exception e)
            {
                throw new MelmeTro.RSBException("rsb:parseint", "Not a valid integer [" + strValue + "].");
            }
        }
    }
}
