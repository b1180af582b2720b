using System;
using System.Data.SQLite;
using System.Management;
using System.Web;

using MelmeTro;

namespace SqliteOpsx
{
	/// <summary>
	/// Base for operations that read their inputs and describe their input and output schema
	/// </summary>
	public abstract class DriverDescriptor
	{

        #region Protected
		/// <summary>
		/// Converts a parameter type name into the numeric type id used for the given record type
		/// </summary>
		protected internal abstract int ConvertParamType(int colType, string colTypeName);

	    /// <summary>
		/// Returns the input descriptor for the newtype attribute
		/// </summary>
		protected internal string NewTypeInput(string values, string baseType)
		{
		    // Values and default are joined in unescaped, so a quote inside them ends the
		    // attribute early.
		    return "<input name=newtype:* desc='The data type of a specified attribute of the record.' values='" +
		           values + "' default='" + baseType + "' />";
		}

		/// <summary>
		/// Returns the input descriptor for the rectype attribute
		/// </summary>
		protected internal string RecTypeInput(string values, string baseType)
		{
		    return "<input name=rectype:* desc='The data type of a specified attribute of the record.' values='" +
		           values + "' default='" + baseType + "' />";
		}

		/// <summary>
		/// Returns the input descriptor for the output paramter type attribute
		/// </summary>
		protected internal string ParamTypeInput(string values, string baseType)
		{
		    // The paramtype input is written with a trailing '#' and not ':*' like the record type
		    // inputs.
		    return
		        "<input name=paramtype# desc='The data type of a specified input or output parameter.' values='" + values +
		        "' default='" + baseType + "' />";
		}

		/// <summary>
		/// Returns the RSDN clause for a given data store
		/// </summary>
		protected internal string NamespaceDeclaration(string prefix, string commandName, string datasource)
		{
		    // The prefix and name are written without quotes, and "v1" follows the data source
		    // directly with no separator.
		    return "<ns prefix=" + prefix + " name=http://www.melmetro.com/ns?" + commandName + @"/" + datasource +
		           "v1/>";
		}

		/// <summary>
		/// Sample output
		/// </summary>
		protected internal string OutputDeclaration(string prefix, string name, string description)
		{
		    return "<output name='" + prefix + ":" + name + "' desc='" + description + "' />";
		}

		/// <summary>
		/// Sample outputs for the rec type
		/// </summary>
		protected internal string WildcardOutput(string prefix, string description)
		{
		    // The name "*" declares an output for every attribute under the prefix.
		    return OutputDeclaration(prefix, "*", description);
		}

		/// <summary>
		/// Generates a piece of input XML data to output connection params as SQL_CONN inputs
		/// </summary>
		protected internal string ConnectionInput(string prefix, string driverclass, bool connStringRequired, bool requireCredentials)
		{
		    return BuildConnectionInputs(prefix, driverclass, connStringRequired, requireCredentials, true);
		}

		/// <summary>
		/// Generates a piece of input XML data to output connection params as SQL_CONN inputs
		/// </summary>
		protected internal string BuildConnectionInputs(string prefix, string driverclass, bool connStringRequired, bool requireCredentials
																, bool allowDriverOverride)
		{
            // When overrides are not allowed the driver input is left out entirely.
            string wrapDriverClass = allowDriverOverride ? "<input name='driver' source='sql_driver' desc='The JDBC driver class name, by default the Microsoft driver class name is used.' default='" + driverclass + "' required='false'/>" : "";

			string sql = wrapDriverClass;

			// The two branches differ only in marking conn as required.
			if (!connStringRequired) sql += "<input name='conn' source='" + prefix + "_conn' desc='The connection string or database URL' />";
			else sql += "<input name='conn' source='" + prefix + "_conn' desc='The connection string or database URL' required='true'/>";

			if (requireCredentials)        
            {                
                // User and password are marked required yet default to empty.
                sql += "<input name='user' source='"+ prefix + "_user' desc='The database username' required='true' default=''/>";
                sql += "<input name='password' source='" + prefix + "_password' desc='The database password' required='true' default=''/>";
            }
			return sql;
		}

		/// <summary>
		/// Returns a long value of a given input parmeter or a given default value if no such parameter has been pased
		/// </summary>
		protected internal long GetLongInput(RSBContext context, string name, long defVal)
		{
			string val = context.GetInput(name);

			// An absent or empty input falls back to the default; any other text that is not a
			// valid long makes long.Parse throw.
			if (val != null && val.Length > 0) return long.Parse(val);
			else return defVal;
		}

		/// <summary>
		/// Returns an int value of a given input parmeter or a given default value if no such parameter has been pased
		/// </summary>
		protected internal int GetIntInput(RSBContext context, string name, int defVal)
		{
            string val = context.GetInput(name);

			// Same rule as GetLongInput: an empty input gives the default and malformed text
			// throws.
			if (val != null && val.Length > 0) return int.Parse(val);
			else return defVal;
		}

		/// <summary>
		/// Returns the database param
		/// </summary>
		protected internal string GetDatabase(RSBContext context)
		{
			return InputHelper.GetFileName(context.GetInput("database")); 
		}

		/// <summary>
		/// Returns the provider param, or the driver param if no provider is given
		/// </summary>
		protected internal string GetProvider(RSBContext context)
		{
			// Provider takes precedence; driver is read only when provider is null or empty.
			if (!InputHelper.IsNullOrEmpty(context.GetInput("provider"))) return InputHelper.GetFileName(context.GetInput("provider"));
			else return InputHelper.GetFileName(context.GetInput("driver"));
		}

		/// <summary>
		/// Returns the ADO.NET connection string param
		/// </summary>
		protected internal string GetConnection(RSBContext context)
		{
			return InputHelper.GetFileName(context.GetInput("conn"));
		}

		/// <summary>
		/// Returns the connection user
		/// </summary>
		protected internal string GetUser(RSBContext context)
		{
			string val = context.GetInput("user");
			return val;
		}

		/// <summary>
		/// Returns the connection password
		/// </summary>
		protected internal string GetPassword(RSBContext context)
		{
			string val = context.GetInput("password");
			return val;
		}

		/// <summary>
		/// Returns the query parameter
		/// </summary>
		protected internal string GetQuery(RSBContext context)
		{
			return InputHelper.GetFileName(context.GetInput("query"));
		}

		/// <summary>
		/// Returns the feed parameter
		/// </summary>
		protected internal string GetFeed(RSBContext context)
		{
			string filename = context.GetInput("feed");
			return filename;
		}

		/// <summary>
		/// Returns the bloboutpath parameter
		/// </summary>
		protected internal string GetBlobOutPath(RSBContext context)
		{
			string blobOutPath = context.GetInput("bloboutpath");
			return blobOutPath;
		}

		/// <summary>
		/// Returns the output sort columns
		/// </summary>
		protected internal string[] GetSortColumns(RSBContext context)
		{
			return SplitInputList(context, "sort");
		}

		/// <summary>
		/// Returns the output columns
		/// </summary>
		protected internal string[] GetColumns(RSBContext context)
		{
			return SplitInputList(context, "cols");
		}

		/// <summary>
		/// Returns the max rows parameter, -1 if none
		/// </summary>
		protected internal long GetMaxRows(RSBContext context)
		{
			// -1 is returned when maxrows is absent or empty.
			return GetLongInput(context, "maxrows", -1);
		}

		/// <summary>
		/// Returns the from row parameter, 0 if none
		/// </summary>
		protected internal long GetFromRow(RSBContext context)
		{
			// 0 is returned when fromrow is absent or empty.
			return GetLongInput(context, "fromrow", 0);
		}

		/// <summary>
		/// Returns the table parameter
		/// </summary>
		protected internal string GetTable(RSBContext context)
		{
			return InputHelper.GetFileName(context.GetInput("table"));
		}

		/// <summary>
		/// Returns the return rows parameter
		/// </summary>
		protected internal int GetReturnRows(RSBContext context)
		{
			string returnRows = context.GetInput("returnrows");

			if (returnRows != null)
			{
				// Matching ignores case: "yes" gives 0, "no" gives 1, "auto" gives 2.
				if ("yes".Equals(returnRows.ToLower())) return 0;
				if ("no".Equals(returnRows.ToLower())) return 1;
				else if ("auto".Equals(returnRows.ToLower())) return 2;
			}

			// Both a missing input and an unrecognised value give -1.
			return -1;
		}

		/// <summary>
		/// Returns the mapping created for the object
		/// </summary>
		protected internal ColumnAliasSet GetRecType(int populatedType, RSBContext context)
		{
			return _GetRecMap(populatedType, "rectype", context);
		}

		/// <summary>
		/// Returns the mapping created for the object
		/// </summary>
		protected internal ColumnAliasSet GetNewType(int populatedType, RSBContext context)
		{
			return _GetRecMap(populatedType, "newtype", context);
		}

		private ColumnAliasSet _GetRecMap(int populatedType, string name, RSBContext context)
		{
			ColumnAliasSet recMap = ReadAttributes(context, name, false);

			// Unlike ReadAttributes, this always returns a map, empty when no attributes were
			// given.
			ColumnAliasSet newMap = new ColumnAliasSet();

			if (recMap != null)
			{
				foreach (string key in recMap)
				{
					// Each value is a type name that ConvertParamType turns into the numeric id
					// for the populated record type.
					string value = (string) recMap[key];

					int tkID = ConvertParamType(populatedType, value);

					// Keys are lower-cased here too because ReadAttributes is called with strip
					// false and leaves the value untouched for conversion.
					newMap[key.ToLower()] = tkID;
				}
			}

			return newMap;
		}

		/// <summary>
		/// Returns the timeout input param
		/// </summary>
		protected internal int GetTimeout(RSBContext context)
		{
			// 60 is the timeout when none is given.
			return GetIntInput(context, "timeout", 60);
		}

		/// <summary>
		/// Returns the attribute map for the new objects
		/// </summary>
		protected internal ColumnAliasSet GetNewRecord(RSBContext context)
		{
			return ReadAttributes(context, "new", true);
		}

		/// <summary>
		/// Returns the attribute map for the record objects
		/// </summary>
		protected internal ColumnAliasSet GetRecord(RSBContext context)
		{
			return ReadAttributes(context, "rec", true);
		}

		/// <summary>
		/// Returns the attribute map for op definitions
		/// </summary>
		protected internal ColumnAliasSet GetOp(RSBContext context)
		{
			return ReadAttributes(context, "op", true);
		}

		/// <summary>
		/// Returns the attribute map for map definitions
		/// </summary>
		protected internal ColumnAliasSet GetMap(RSBContext context)
		{
			return ReadAttributes(context, "map", true);
		}

		/// <summary>
		/// Returns the attribute map for the inputs with the given prefix
		/// </summary>
		protected internal ColumnAliasSet ReadAttributes(RSBContext context, string type, bool strip)
		{
			ColumnAliasSet map = null;

			// Returns null rather than an empty map when no "type:*" attribute exists, so callers
			// must check for null.
			string[] items = context.GetInputItem().ListAttrs(type + ":*");

			if (items != null && items.Length > 0)
			{
				map = new ColumnAliasSet();

				for (int i = 0; items != null && i < items.Length; i++)
				{
					// The item name is "type:name", so skipping type.Length + 1 drops the prefix
					// and its colon; "rec:Id" with type "rec" gives "Id".
					string name = items[i].Substring(type.Length + 1);
					string value = context.GetInput(items[i]);

					// Keys are always lower-cased so lookups ignore case; with strip set, both key
					// and value also pass through InputHelper.GetFileName.
					if (strip) map[InputHelper.GetFileName(name).ToLower()] = InputHelper.GetFileName(value);
					else map[name.ToLower()] = value;
				}
			}

			return map;
		}

		/// <summary>
		/// Returns the parameter values for a command
		/// </summary>
		protected internal string[] GetParamValues(RSBContext context)
		{
			return GetAttrValues(context, "paramvalue");
		}

		/// <summary>
		/// Returns the parameter names for a command
		/// </summary>
		protected internal string[] GetParamNames(RSBContext context)
		{
			return GetAttrValues(context, "paramname");
		}

		/// <summary>
		/// Returns the parameter types for a command
		/// </summary>
		protected internal int[] GetParamTypes(RSBContext context, int rectype)
		{
			string[] strTypes = GetAttrValues(context, "paramtype");

			// The result has one entry per paramtype attribute and keeps their order.
			int[] types = new int[strTypes.Length];

			for (int i = 0; i < strTypes.Length; i++)
			{
				types[i] = ConvertParamType(rectype, strTypes[i]);
			}

			return types;
		}

		/// <summary>
		/// Returns all values of a repeated input attribute
		/// </summary>
		protected internal string[] GetAttrValues(RSBContext context, string name)
		{
			// Reads every occurrence of a repeated attribute in order, so index i of the names,
			// values and types arrays refers to the same parameter.
			int count = context.GetInputItem().GetAttrCount(name);

			string[] values = new string[count];

			for (int i = 0; i < count; i++)
			{
				values[i] = context.GetInputItem().GetAttr(name, i);
			}

			return values;
		}

		protected internal string[] SplitInputList(RSBContext context, string prop)
		{
			string val = context.GetInput(prop);
			
			// Null and empty inputs both give an empty array, never null.
			if (val == null) return new string[0];
			else if ("".Equals(val)) return new string[0];
			else
			{
				// Every comma splits, so "a,,b" yields an empty middle entry; each part is
				// trimmed, so "a, b" gives "a" and "b".
				string[] tmp = val.Split(',');

				string[] cols = new string[tmp.Length];

				for (int i = 0; i < tmp.Length; i++)
				{
					cols[i] = tmp[i].Trim();
				}

				return cols;
			}
		}
        #endregion

		internal static bool EqualsWithMask(object first, object second, int key1, int key2)
		{
			return object.Equals(first, second);
		}
	}
}
