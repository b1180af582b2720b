/*
 * Keeps the settings of an Excel data connection as typed fields and mirrors each into the base
 * builder's key/value store under its spaced display name, so the text connection string follows
 * every change. Writes from parsing or the indexer go through Set: it strips whitespace from the
 * key, compares it case-insensitively, and calls the matching property setter, which updates the
 * field and then the base entry. Reads go through TryGetValue the same way. Clear sets every field
 * to its default and Remove restores one default per key. A key outside the 24 named properties is
 * accepted only if it is on the undocumented list, and it goes into a separate dictionary instead
 * of the connection string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
namespace System.Data.RSSBus.Excel
{ 
/// <summary>
/// Property grids open on Location when showing this builder.
/// </summary>
[System.ComponentModel.DefaultProperty("Location")]
public class ExcelConnectionStringBuilder : DbConnectionStringBuilder
{
	/// <summary>
	/// Typed values behind the 24 public properties. Clear and Remove reset them to the same
	/// defaults that each property's DefaultValue attribute declares. After Clear the base store is
	/// empty, so a default shows up in ConnectionString only once its property has been assigned.
	/// </summary>
	private bool _allowFormula;
	private bool _autoCache;
	private bool _autoDiscoverColumnType;
	private string _cacheConnection;
	private string _cacheLocation;
	private bool _cacheMetadata;
	private string _cacheProvider;
	private string _emptyValueMode;
	private string _excelFile;
	private bool _header;
	private bool _ignoreCalcError;
	private string _location;
	private string _logfile;
	private string _nullValueMode;
	private bool _offline;
	private string _orientation;
	private string _other;
	private string _pseudoColumns;
	private string _queryCache;
	private bool _recalculate;
	private string _rTK;
	private string _tables;
	private string _verbosity;
	private string _version;
	/// <summary>
	/// Shared by TryGetValue and Set so that key matching ignores case, e.g. "EXCELFILE" matches
	/// "excelfile".
	/// </summary>
	private StringComparer _comparer = StringComparer.OrdinalIgnoreCase;
	
	/// <summary>
	/// The empty string makes the ConnectionString setter substitute GetDefaultConnectionString.
	/// </summary>
	public ExcelConnectionStringBuilder() : this("")
	{ }
	/// <summary>
	/// Clear runs first so that every key the text leaves out keeps its default field value.
	/// </summary>
	public ExcelConnectionStringBuilder(string connString)
	{
		/* Register default values */
		Clear(); 
		// An empty or null argument becomes "Offline=False" on a fresh instance, so the base
		// always holds at least one entry after construction.
		ConnectionString = connString;
	}
	
	/// <summary>
	/// This property hides the base ConnectionString rather than overriding it. Code holding the
	/// object as a DbConnectionStringBuilder reaches the base setter directly and gets no default
	/// for empty input.
	/// </summary>
	public string ConnectionString
	{
		get { return base.ConnectionString; }
		set 
		{
			// The base parser receives the default string instead of nothing, so null and "" both
			// produce a builder whose text holds the Offline setting.
			if (string.IsNullOrEmpty(value))
				base.ConnectionString = GetDefaultConnectionString();
			else
				base.ConnectionString = value;
		}
	}
	
	/// <summary>
	/// Builds the text from the current Offline value, which a bool formats as "True" or "False".
	/// With the default false the result is "Offline=False", and parsing it leaves that single key
	/// in the base store.
	/// </summary>
	public string GetDefaultConnectionString()
	{
		string csb = string.Format("Offline={0}",Offline);
		return csb;
	}
			#region Public Properties

	/// <summary>
	/// Whether or not to treat values starting with an equals (=) as formulas during inserts and updates.
	/// </summary>
	///
	[System.ComponentModel.DefaultValue(true)]
	[System.ComponentModel.Description("Whether or not to treat values starting with an equals (=) as formulas during inserts and updates.")]
	[System.ComponentModel.DisplayName("Allow Formula")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.Category("Data")]
	public bool AllowFormula
	{
		// The getter reads the typed field, not the base's string entry, so it returns a real
		// bool.
		get { return _allowFormula; }
		// The field is written first and SetValue mirrors it as "True" or "False" under the spaced
		// key "Allow Formula". Every property setter below uses the same two steps, so the typed
		// value and the connection string text stay in step.
		set { _allowFormula = value; SetValue("Allow Formula", value); }
	}

	/// <summary>
	/// The AutoCache property controls automatic caching of data.
	/// </summary>
	///
	[System.ComponentModel.Description("The AutoCache property controls automatic caching of data.")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.Category("Caching")]
	[System.ComponentModel.DisplayName("Auto Cache")]
	[System.ComponentModel.DefaultValue(false)]
	public bool AutoCache
	{
		get { return _autoCache; }
		set { _autoCache = value; SetValue("Auto Cache", value); }
	}

	/// <summary>
	/// Indicates whether to auto-discover the column data types.
	/// </summary>
	///
	[System.ComponentModel.DefaultValue(false)]
	[System.ComponentModel.Category("Data")]
	[System.ComponentModel.DisplayName("Auto Discover Column Type")]
	[System.ComponentModel.Description("Indicates whether to auto-discover the column data types.")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	public bool AutoDiscoverColumnType
	{
		get { return _autoDiscoverColumnType; }
		set { _autoDiscoverColumnType = value; SetValue("Auto Discover Column Type", value); }
	}

	/// <summary>
	/// The connection string for the cache.
	/// </summary>
	///
	[System.ComponentModel.Description("The connection string for the cache.")]
	[System.ComponentModel.Category("Caching")]
	[System.ComponentModel.DisplayName("Cache Connection")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.DefaultValue("")]
	public string CacheConnection
	{
		get { return _cacheConnection; }
		// Assigning null leaves the field null, while Convert.ToString in SetValue hands the base
		// an empty string. The same holds for every string property.
		set { _cacheConnection = value; SetValue("Cache Connection", value); }
	}

	/// <summary>
	/// Specifies the path and file name of the cache database.
	/// </summary>
	///
	[System.ComponentModel.Category("Caching")]
	[System.ComponentModel.Description("Specifies the path and file name of the cache database.")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.DisplayName("Cache Location")]
	public string CacheLocation
	{
		get { return _cacheLocation; }
		set { _cacheLocation = value; SetValue("Cache Location", value); }
	}

	/// <summary>
	/// Whether or not to cache the table metadata.
	/// </summary>
	///
	[System.ComponentModel.Category("Caching")]
	[System.ComponentModel.Description("Whether or not to cache the table metadata.")]
	[System.ComponentModel.DefaultValue(false)]
	[System.ComponentModel.DisplayName("Cache Metadata")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	public bool CacheMetadata
	{
		get { return _cacheMetadata; }
		set { _cacheMetadata = value; SetValue("Cache Metadata", value); }
	}

	/// <summary>
	/// The name of the provider to be used to cache data.
	/// </summary>
	///
	[System.ComponentModel.DisplayName("Cache Provider")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Description("The name of the provider to be used to cache data.")]
	[System.ComponentModel.Category("Caching")]
	public string CacheProvider
	{
		get { return _cacheProvider; }
		set { _cacheProvider = value; SetValue("Cache Provider", value); }
	}

	/// <summary>
	/// Indicates whether to read the empty values as empty or as null.
	/// </summary>
	///
	[CandidateValue("ReadAsEmpty,ReadAsNull")]
	[System.ComponentModel.Description("Indicates whether to read the empty values as empty or as null.")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.DisplayName("Empty Value Mode")]
	[System.ComponentModel.Category("Data")]
	[System.ComponentModel.TypeConverterAttribute(typeof(ExcelConnectionStringBuilderConverter))]
	[System.ComponentModel.DefaultValue("ReadAsEmpty")]
	public string EmptyValueMode
	{
		get { return _emptyValueMode; }
		// The setter does not compare the value with the candidate list in the attribute. Any
		// string is stored and passed on unchanged.
		set { _emptyValueMode = value; SetValue("Empty Value Mode", value); }
	}

	/// <summary>
	/// The location of an Excel file.
	/// </summary>
	///
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Editor(typeof(FileSelector), typeof(System.Drawing.Design.UITypeEditor))]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.DisplayName("Excel File")]
	[System.ComponentModel.Category("Data")]
	[MyBrowsable]
	[System.ComponentModel.Description("The location of an Excel file.")]
	public string ExcelFile
	{
		get { return _excelFile; }
		// The UI attributes affect only editing in a property grid. The value itself is stored as
		// given, with no check that the file exists.
		set { _excelFile = value; SetValue("Excel File", value); }
	}

	/// <summary>
	/// Indicates whether the first row should be used as a column header.
	/// </summary>
	///
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.Category("Data")]
	[System.ComponentModel.DisplayName("Header")]
	[System.ComponentModel.DefaultValue(true)]
	[System.ComponentModel.Description("Indicates whether the first row should be used as a column header.")]
	public bool Header
	{
		get { return _header; }
		set { _header = value; SetValue("Header", value); }
	}

	/// <summary>
	/// Indicates whether to ignore errors that occurred during the calculation.
	/// </summary>
	///
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.Category("Data")]
	[System.ComponentModel.DefaultValue(false)]
	[System.ComponentModel.DisplayName("Ignore Calc Error")]
	[System.ComponentModel.Description("Indicates whether to ignore errors that occurred during the calculation.")]
	public bool IgnoreCalcError
	{
		get { return _ignoreCalcError; }
		set { _ignoreCalcError = value; SetValue("Ignore Calc Error", value); }
	}

	/// <summary>
	/// A path to the directory that contains the schema files defining tables, views, and stored procedures.
	/// </summary>
	///
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.Editor(typeof(FolderSelector), typeof(System.Drawing.Design.UITypeEditor))]
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Description("A path to the directory that contains the schema files defining tables, views, and stored procedures.")]
	[System.ComponentModel.Category("Schema")]
	[System.ComponentModel.DisplayName("Location")]
	public string Location
	{
		get { return _location; }
		set { _location = value; SetValue("Location", value); }
	}

	/// <summary>
	/// A path to the log file.
	/// </summary>
	///
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Description("A path to the log file.")]
	[System.ComponentModel.Editor(typeof(FileSelector), typeof(System.Drawing.Design.UITypeEditor))]
	[System.ComponentModel.Category("Logging")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.DisplayName("Logfile")]
	public string Logfile
	{
		get { return _logfile; }
		set { _logfile = value; SetValue("Logfile", value); }
	}

	/// <summary>
	/// Indicates whether to read the null values as null or as empty.
	/// </summary>
	///
	[CandidateValue("ReadAsNull,ReadAsEmpty")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.Category("Data")]
	[System.ComponentModel.Description("Indicates whether to read the null values as null or as empty.")]
	[System.ComponentModel.DefaultValue("ReadAsNull")]
	[System.ComponentModel.TypeConverterAttribute(typeof(ExcelConnectionStringBuilderConverter))]
	[System.ComponentModel.DisplayName("Null Value Mode")]
	public string NullValueMode
	{
		get { return _nullValueMode; }
		// As with EmptyValueMode, no candidate check happens here. A value such as "readasnull" is
		// stored exactly as written.
		set { _nullValueMode = value; SetValue("Null Value Mode", value); }
	}

	/// <summary>
	/// Use Offline mode to get the data from the cache instead of the live source.
	/// </summary>
	///
	[System.ComponentModel.Description("Use Offline mode to get the data from the cache instead of the live source.")]
	[System.ComponentModel.DisplayName("Offline")]
	[System.ComponentModel.Category("Caching")]
	[System.ComponentModel.DefaultValue(false)]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	public bool Offline
	{
		get { return _offline; }
		set { _offline = value; SetValue("Offline", value); }
	}

	/// <summary>
	/// Indicates whether the data in Excel is laid out horizontally or vertically.
	/// </summary>
	///
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.DisplayName("Orientation")]
	[System.ComponentModel.Description("Indicates whether the data in Excel is laid out horizontally or vertically.")]
	[System.ComponentModel.Category("Data")]
	[System.ComponentModel.DefaultValue("Vertical")]
	public string Orientation
	{
		get { return _orientation; }
		// Stored as free text. The default is "Vertical", and nothing here limits the accepted
		// words.
		set { _orientation = value; SetValue("Orientation", value); }
	}

	/// <summary>
	/// The other parameters necessary to connect to a data source, e.g. username and password, when applicable.
	/// </summary>
	///
	[System.ComponentModel.DisplayName("Other")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("")]
	[System.ComponentModel.Description("The other parameters necessary to connect to a data source, e.g. username and password, when applicable.")]
	public string Other
	{
		get { return _other; }
		set { _other = value; SetValue("Other", value); }
	}

	/// <summary>
	/// Indicates whether or not to include pseudo-columns as columns to the table.
	/// </summary>
	///
	[System.ComponentModel.DisplayName("Pseudo Columns")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.Category("")]
	[System.ComponentModel.Description("Indicates whether or not to include pseudo-columns as columns to the table.")]
	[System.ComponentModel.DefaultValue("")]
	public string PseudoColumns
	{
		get { return _pseudoColumns; }
		set { _pseudoColumns = value; SetValue("Pseudo Columns", value); }
	}

	/// <summary>
	/// The time duration, in seconds, for which the in-memory cached data is reused.
	/// </summary>
	///
	[System.ComponentModel.Category("Caching")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.Description("The time duration, in seconds, for which the in-memory cached data is reused.")]
	[System.ComponentModel.DisplayName("Query Cache")]
	[System.ComponentModel.DefaultValue("")]
	public string QueryCache
	{
		get { return _queryCache; }
		// Kept as a string, not a number, so a value that isn't numeric is accepted here
		// unchanged.
		set { _queryCache = value; SetValue("Query Cache", value); }
	}

	/// <summary>
	/// Indicates whether to recalculate all formulas when data is read.
	/// </summary>
	///
	[System.ComponentModel.Category("Data")]
	[System.ComponentModel.DisplayName("Recalculate")]
	[System.ComponentModel.DefaultValue(true)]
	[System.ComponentModel.Description("Indicates whether to recalculate all formulas when data is read.")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	public bool Recalculate
	{
		get { return _recalculate; }
		set { _recalculate = value; SetValue("Recalculate", value); }
	}

	/// <summary>
	/// The runtime key used for licensing.
	/// </summary>
	///
	[System.ComponentModel.Category("")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.Description("The runtime key used for licensing.")]
	[System.ComponentModel.DisplayName("RTK")]
	[System.ComponentModel.DefaultValue("")]
	public string RTK
	{
		get { return _rTK; }
		set { _rTK = value; SetValue("RTK", value); }
	}

	/// <summary>
	/// Comma-separated list of tables to be listed. For example: Tables=TableA,TableB,TableC.
	/// </summary>
	///
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.DisplayName("Tables")]
	[System.ComponentModel.Category("Schema")]
	[System.ComponentModel.Description("Comma-separated list of tables to be listed. For example: Tables=TableA,TableB,TableC.")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	public string Tables
	{
		get { return _tables; }
		set { _tables = value; SetValue("Tables", value); }
	}

	/// <summary>
	/// The verbosity level that determines the amount of detail included in the logfile.
	/// </summary>
	///
	[System.ComponentModel.Category("Logging")]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[System.ComponentModel.DefaultValue("1")]
	[System.ComponentModel.Description("The verbosity level that determines the amount of detail included in the logfile.")]
	[System.ComponentModel.DisplayName("Verbosity")]
	public string Verbosity
	{
		get { return _verbosity; }
		// Verbosity is a string whose default is "1". The level is not parsed or range-checked in
		// this class.
		set { _verbosity = value; SetValue("Verbosity", value); }
	}

	/// <summary>
	/// The version of the Excel file being used. This value may be AUTO, 95, 97-2003, 2007.
	/// </summary>
	///
	[System.ComponentModel.TypeConverterAttribute(typeof(ExcelConnectionStringBuilderConverter))]
	[System.ComponentModel.RefreshPropertiesAttribute(System.ComponentModel.RefreshProperties.All)]
	[CandidateValue("AUTO,95,97-2003,2007")]
	[System.ComponentModel.DefaultValue("AUTO")]
	[System.ComponentModel.Description("The version of the Excel file being used. This value may be AUTO, 95, 97-2003, 2007.")]
	[System.ComponentModel.Category("Misc")]
	[System.ComponentModel.DisplayName("Version")]
	public string Version
	{
		get { return _version; }
		// Like the other string modes, the version is not checked against AUTO, 95, 97-2003 or
		// 2007 when set.
		set { _version = value; SetValue("Version", value); }
	}
			#endregion

	/// <summary>
	/// The indexer handles every keyed read and write, including pairs the base parser passes in,
	/// so key spelling rules come from TryGetValue and Set.
	/// </summary>
	public override object this[string key]
	{
		get 
		{ 
			object valueOut = null;
			// TryGetValue knows only the 24 named properties. A key that Set accepted through the
			// undocumented list therefore throws here, and its value is read through
			// GetExtraProperties instead.
			if (!TryGetValue(key, out valueOut))
				throw UnsupportedException(key);
			else
				return valueOut;
		}
		set 
		{ 
			// Set returns false for a key that is neither a named property nor on the undocumented
			// list, and that becomes an ArgumentException naming the key.
			if (!Set(key , value))
				throw UnsupportedException(key);
		}
	}
	
	/// <summary>
	/// This resets the fields and the extra properties. The entries held by the base are cleared
	/// as well. The constructor calls this before any parsing, so these values are the
	/// starting state for every key that the connection string omits.
	/// </summary>
	public override void Clear()
	{
	    // The base entries are emptied first, so the connection string text drops every key while
	    // the fields below return to their defaults.
	    base.Clear();
	    _allowFormula = true;
	    _autoCache = false;
	    _autoDiscoverColumnType = false;
	    _cacheConnection = "";
	    _cacheLocation = "";
	    _cacheMetadata = false;
	    _cacheProvider = "";
	    _emptyValueMode = "ReadAsEmpty";
	    _excelFile = "";
	    _header = true;
	    _ignoreCalcError = false;
	    _location = "";
	    _logfile = "";
	    _nullValueMode = "ReadAsNull";
	    _offline = false;
	    _orientation = "Vertical";
	    _other = "";
	    _pseudoColumns = "";
	    _queryCache = "";
	    _recalculate = true;
	    _rTK = "";
	    _tables = "";
	    _verbosity = "1";
	    _version = "AUTO";
	    // The extra dictionary is dropped, not emptied. A reference taken earlier from
	    // GetExtraProperties is cut off from later writes. The undocumented name list itself is
	    // kept.
	    undocumentedProperties = null;
	}
	
	/// <summary>
	/// Built on first use and then reused for the life of the instance.
	/// </summary>
	private ReadOnlyCollection<string> _keys = null;
	/// <summary>
	/// A listing of all the connection string properties (Read-Only Collection).
	/// </summary>
	public override System.Collections.ICollection Keys 
	{
		get 
		{ 
			// The list holds the 24 display names in the same order as the properties.
			// Undocumented keys never appear in it.
			if (_keys == null) 
			{ 
				List<string> propList = new List<string>();
				propList.Add("Allow Formula");
				propList.Add("Auto Cache");
				propList.Add("Auto Discover Column Type");
				propList.Add("Cache Connection");
				propList.Add("Cache Location");
				propList.Add("Cache Metadata");
				propList.Add("Cache Provider");
				propList.Add("Empty Value Mode");
				propList.Add("Excel File");
				propList.Add("Header");
				propList.Add("Ignore Calc Error");
				propList.Add("Location");
				propList.Add("Logfile");
				propList.Add("Null Value Mode");
				propList.Add("Offline");
				propList.Add("Orientation");
				propList.Add("Other");
				propList.Add("Pseudo Columns");
				propList.Add("Query Cache");
				propList.Add("Recalculate");
				propList.Add("RTK");
				propList.Add("Tables");
				propList.Add("Verbosity");
				propList.Add("Version");
				// Wrapping the copied array keeps callers from adding to or removing from the
				// cached list.
				_keys = new ReadOnlyCollection<string>(propList.ToArray()); 
			} 
			return _keys; 
		}
	}
	
	/// <summary>
	/// Remove matches the spaced display name ignoring case but does not strip whitespace, unlike
	/// Set. "allow formula" works, while "AllowFormula" returns false even though Set accepts it.
	/// </summary>
	public override bool Remove(string key)
	{
		if (string.Compare(key, "Allow Formula", StringComparison.OrdinalIgnoreCase)==0)
		{
			// A field is reset to its default only when the base actually held the key. A key that
			// was never set leaves the field as it is and falls through to false.
			if (base.Remove(key))
			{
				_allowFormula = true;
				return true;
			}
		}
		else if (string.Compare(key, "Auto Cache", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_autoCache = false;
				return true;
			}
		}
		else if (string.Compare(key, "Auto Discover Column Type", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_autoDiscoverColumnType = false;
				return true;
			}
		}
		else if (string.Compare(key, "Cache Connection", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_cacheConnection = "";
				return true;
			}
		}
		else if (string.Compare(key, "Cache Location", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_cacheLocation = "";
				return true;
			}
		}
		else if (string.Compare(key, "Cache Metadata", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_cacheMetadata = false;
				return true;
			}
		}
		else if (string.Compare(key, "Cache Provider", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_cacheProvider = "";
				return true;
			}
		}
		else if (string.Compare(key, "Empty Value Mode", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_emptyValueMode = "ReadAsEmpty";
				return true;
			}
		}
		else if (string.Compare(key, "Excel File", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_excelFile = "";
				return true;
			}
		}
		else if (string.Compare(key, "Header", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_header = true;
				return true;
			}
		}
		else if (string.Compare(key, "Ignore Calc Error", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_ignoreCalcError = false;
				return true;
			}
		}
		else if (string.Compare(key, "Location", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_location = "";
				return true;
			}
		}
		else if (string.Compare(key, "Logfile", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_logfile = "";
				return true;
			}
		}
		else if (string.Compare(key, "Null Value Mode", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_nullValueMode = "ReadAsNull";
				return true;
			}
		}
		else if (string.Compare(key, "Offline", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_offline = false;
				return true;
			}
		}
		else if (string.Compare(key, "Orientation", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_orientation = "Vertical";
				return true;
			}
		}
		else if (string.Compare(key, "Other", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_other = "";
				return true;
			}
		}
		else if (string.Compare(key, "Pseudo Columns", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_pseudoColumns = "";
				return true;
			}
		}
		else if (string.Compare(key, "Query Cache", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_queryCache = "";
				return true;
			}
		}
		else if (string.Compare(key, "Recalculate", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_recalculate = true;
				return true;
			}
		}
		else if (string.Compare(key, "RTK", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_rTK = "";
				return true;
			}
		}
		else if (string.Compare(key, "Tables", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_tables = "";
				return true;
			}
		}
		else if (string.Compare(key, "Verbosity", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_verbosity = "1";
				return true;
			}
		}
		else if (string.Compare(key, "Version", StringComparison.OrdinalIgnoreCase)==0)
		{
			if (base.Remove(key))
			{
				_version = "AUTO";
				return true;
			}
		}
		// Reached for unknown keys, undocumented keys (the extra dictionary is not touched) and
		// named keys absent from the base.
		return false;
	}
	
	/// <summary>
	/// The exception is returned rather than thrown, so the indexer decides when to throw it.
	/// </summary>
	private Exception UnsupportedException(string key)
	{
		return new ArgumentException(string.Format("Keyword not supported '{0}'", key));
	}
	
	/// <summary>
	/// Every value reaches the base as a string. A bool becomes "True" or "False", and null becomes
	/// an empty string.
	/// </summary>
	private void SetValue(string key, object value)
	{
		base[key] = Convert.ToString(value);
	}
    /// <summary>
    /// The key is normalized before matching, e.g. "Cache Location" becomes "CacheLocation" and
    /// matches "cachelocation". The result is the typed property value, so bool settings come back
    /// as boxed bools rather than the strings the base stores.
    /// </summary>
    public override bool TryGetValue(string key, out object value)
    {
	// Removing all whitespace lets both the spaced display names and the compact forms match the
	// same entry.
	key = System.Text.RegularExpressions.Regex.Replace(key, @"\s+", string.Empty);
	value = null;
	
    // The checks run in alphabetical order and each ends with a return, so at most one branch sets
    // the value.
    if (_comparer.Compare(key, "allowformula") == 0)
	{
		value = AllowFormula;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "autocache") == 0)
	{
		value = AutoCache;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "autodiscovercolumntype") == 0)
	{
		value = AutoDiscoverColumnType;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "cacheconnection") == 0)
	{
		value = CacheConnection;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "cachelocation") == 0)
	{
		value = CacheLocation;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "cachemetadata") == 0)
	{
		value = CacheMetadata;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "cacheprovider") == 0)
	{
		value = CacheProvider;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "emptyvaluemode") == 0)
	{
		value = EmptyValueMode;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "excelfile") == 0)
	{
		value = ExcelFile;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "header") == 0)
	{
		value = Header;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "ignorecalcerror") == 0)
	{
		value = IgnoreCalcError;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "location") == 0)
	{
		value = Location;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "logfile") == 0)
	{
		value = Logfile;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "nullvaluemode") == 0)
	{
		value = NullValueMode;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "offline") == 0)
	{
		value = Offline;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "orientation") == 0)
	{
		value = Orientation;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "other") == 0)
	{
		value = Other;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "pseudocolumns") == 0)
	{
		value = PseudoColumns;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "querycache") == 0)
	{
		value = QueryCache;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "recalculate") == 0)
	{
		value = Recalculate;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "rtk") == 0)
	{
		value = RTK;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "tables") == 0)
	{
		value = Tables;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "verbosity") == 0)
	{
		value = Verbosity;
		return true;
		
	} 
	
	if (_comparer.Compare(key, "version") == 0)
	{
		value = Version;
		return true;
		
	} 
	// No match leaves value null. The undocumented list is not consulted here.
	return false;
    }
    /// <summary>
    /// Holds values for accepted undocumented keys. These never enter the base store, so they are
    /// absent from the connection string text and from Keys.
    /// </summary>
    private Dictionary<string, string> undocumentedProperties;
	/// <summary>
	/// Creates the dictionary on first call and returns the live instance, so callers can read or
	/// write it directly. Its default comparer is case-sensitive.
	/// </summary>
	internal Dictionary<String, String> GetExtraProperties() { if (undocumentedProperties == null) undocumentedProperties = new Dictionary<String,String>(); return undocumentedProperties; }

	/// <summary>
	/// Names of the undocumented properties that are accepted.
	/// </summary>
	private List<string> _undocumentedList;
	/// <summary>
	/// The list is built once per instance. A change to the settings store after the first call
	/// does not reach this instance.
	/// </summary>
	private List<string> UndocumentedList { get {
				if(_undocumentedList == null) {
					// Starts from the built-in names so they are accepted even when the setting is
					// empty or missing.
					_undocumentedList = createList();

					// Names added here extend the built-in ones. The value is read as a
					// comma-separated list.
					var x = App.Archiving.ConfigStore.SettingsProvider.Get("UndocumentedProperties");
					if (! string.IsNullOrEmpty(x)) {
						foreach (string s in App.Archiving.ExpressionUtil.Split(x, true, ","))
					        {
								// Each configured name is lowercased and stripped of whitespace,
								// so " Max Rows " is stored as "maxrows".
								var t = System.Text.RegularExpressions.Regex.Replace(s.ToLower(),@"\s+", string.Empty);
								_undocumentedList.Add(t);
					        }
					}
				}
				return _undocumentedList;
			} }

	/// <summary>
	/// The four built-in names are already lowercase with no spaces, in the form the Contains check
	/// in Set needs.
	/// </summary>
	private static List<string> createList()
	{
		List<string> undocumentedEntities = new List<string>(new[] {"culture", "ignoretypes", "maxprecision", "initiateoauth"});
		return undocumentedEntities;
	}


	/// <summary>
	/// Set returns true when the key was applied and false when it is unknown. Conversion errors
	/// are not caught here, so they reach the caller.
	/// </summary>
	private bool Set(string key, object value)
	{
		// Same normalization as TryGetValue, so a key that can be written can also be read back,
		// except for undocumented keys.
		key = System.Text.RegularExpressions.Regex.Replace(key, @"\s+", string.Empty);
		// Example: "Allow Formula" with value "false" becomes "AllowFormula", matches here, and
		// Convert.ToBoolean("false") sets AllowFormula to false.
		if (_comparer.Compare(key, "allowformula") == 0)
		{
			// Convert.ToBoolean accepts "True" or "False" in any case and turns null into false. A
			// string such as "yes" throws FormatException.
			AllowFormula = Convert.ToBoolean(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "autocache") == 0)
		{
			AutoCache = Convert.ToBoolean(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "autodiscovercolumntype") == 0)
		{
			AutoDiscoverColumnType = Convert.ToBoolean(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "cacheconnection") == 0)
		{
			// Convert.ToString turns a null value into an empty string, so a string property set
			// through this path never ends up null.
			CacheConnection = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "cachelocation") == 0)
		{
			CacheLocation = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "cachemetadata") == 0)
		{
			CacheMetadata = Convert.ToBoolean(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "cacheprovider") == 0)
		{
			CacheProvider = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "emptyvaluemode") == 0)
		{
			EmptyValueMode = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "excelfile") == 0)
		{
			ExcelFile = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "header") == 0)
		{
			Header = Convert.ToBoolean(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "ignorecalcerror") == 0)
		{
			IgnoreCalcError = Convert.ToBoolean(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "location") == 0)
		{
			Location = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "logfile") == 0)
		{
			Logfile = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "nullvaluemode") == 0)
		{
			NullValueMode = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "offline") == 0)
		{
			Offline = Convert.ToBoolean(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "orientation") == 0)
		{
			Orientation = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "other") == 0)
		{
			Other = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "pseudocolumns") == 0)
		{
			PseudoColumns = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "querycache") == 0)
		{
			QueryCache = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "recalculate") == 0)
		{
			Recalculate = Convert.ToBoolean(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "rtk") == 0)
		{
			RTK = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "tables") == 0)
		{
			Tables = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "verbosity") == 0)
		{
			Verbosity = Convert.ToString(value);
			return true;
		} 
		
		if (_comparer.Compare(key, "version") == 0)
		{
			Version = Convert.ToString(value);
			return true;
		} 
		            
		//Undocumented options
		if (UndocumentedList.Contains(key))
		{
			// The lookup is case-sensitive against lowercase entries, and the key has only had its
			// whitespace stripped. "ignoretypes" and "Ignore types" do not match, since "Ignore
			// types" becomes "Ignoretypes", while "ignore types" does. The value is stored under
			// the stripped key.
			GetExtraProperties()[key] = Convert.ToString(value);
			return true;
		}
		// This false is what makes the indexer throw "Keyword not supported".
		return false;


	}
}
}
