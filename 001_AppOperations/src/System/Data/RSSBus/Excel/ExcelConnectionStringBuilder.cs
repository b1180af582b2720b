/*
 * Holds the settings of an Excel data connection as typed fields and keeps them mirrored in the
 * key/value pairs of the base DbConnectionStringBuilder. Each public property setter stores its
 * field and then writes the same value, as text, under its spaced display name, so the stored
 * pairs use keys like "Allow Formula". The indexer routes reads and writes through TryGetValue and
 * TrySetValue, which strip all whitespace from the key and match it case-insensitively, so
 * "AllowFormula" and "allow formula" reach the same property. Clear and Remove reset fields to the
 * values given in the DefaultValue attributes, and an allow-list of extra names lets otherwise
 * unknown keys be kept in a side dictionary that never reaches the connection string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.Common;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using App.Operations;
namespace System.Data.RSSBus.Excel
{
	/// <summary>
	/// DefaultProperty makes a property grid select Location first; RefreshProperties.All on each
	/// property makes the grid re-read every property after any one changes.
	/// </summary>
	[DefaultProperty("Location")]
	public class ExcelConnectionStringBuilder : DbConnectionStringBuilder
	{
		/// <summary>
		/// Field initializers give only zero values; Clear, called from the constructor, assigns
		/// the real defaults, such as true for this field.
		/// </summary>
		private bool allowFormula = default(bool);
		/// <summary>
		/// Chains with an empty string, which the ConnectionString setter replaces with
		/// GetDefaultConnectionString, so a new builder starts as "Offline=False" rather than
		/// empty.
		/// </summary>
		public ExcelConnectionStringBuilder() : this("")
		{
		}
		
		private bool autoCache = default(bool);
		private bool autoDiscoverColumnType = default(bool);
		/// <summary>
		/// Lazily built list of the 24 documented display names returned by Keys; once built it is
		/// reused by every later call on this instance.
		/// </summary>
		private ReadOnlyCollection<string> keys = null;
		/// <summary>
		/// Ordinal, case-insensitive comparison used by every key match below; Compare returns 0
		/// only when the two keys differ at most in letter case.
		/// </summary>
		private StringComparer comparer = StringComparer.OrdinalIgnoreCase;
		private string cacheConnection = default(string);
		private string cacheLocation = default(string);
		private bool cacheMetadata = default(bool);
		private string cacheProvider = default(string);
		private string emptyValueMode = default(string);
		private string excelFile = default(string);
		private bool header = default(bool);
		private bool ignoreCalcError = default(bool);
		private string location = default(string);
		private string logfile = default(string);
		private string nullValueMode = default(string);
		private bool offline = default(bool);
		private string orientation = default(string);
		private string other = default(string);
		private string pseudoColumns = default(string);
		private string queryCache = default(string);
		private bool recalculate = default(bool);
		private string rtk = default(string);
		private string tables = default(string);
		private string verbosity = default(string);
		private string version = default(string);
		/// <summary>
		/// Values for allow-listed extra keys, stored under the whitespace-stripped key in its
		/// original case; the dictionary uses the default case-sensitive comparer, so "Culture" and
		/// "culture" become two entries. Created on demand and dropped by Clear.
		/// </summary>
		private Dictionary<string, string> undocumentedProperties = null;
		/// <summary>
		/// Cached allow-list of extra key names in lower case without whitespace; once filled it is
		/// not rebuilt, not even by Clear, so a later change to the application setting is not seen
		/// by this instance.
		/// </summary>
		private List<string> undocumentedPropertyNames = null;
		public ExcelConnectionStringBuilder(string connString)
		{
			// Clear must run first: it sets the field defaults that GetDefaultConnectionString
			// reads (Offline=false) and that remain in force for every key the incoming string
			// leaves out.
			Clear();
			ConnectionString = connString;
		}
		
		/// <summary>
		/// Declared without override, so it hides the base property; only callers typed as this
		/// class get the empty-string substitution, while a DbConnectionStringBuilder reference
		/// reaches the base setter directly.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				return base.ConnectionString;
			}
			set
			{
				// Null and empty are treated alike: either becomes "Offline=False" ("Offline=True"
				// if Offline was already set), so this setter never hands an empty string to the
				// base.
				bool isEmpty = String.IsNullOrEmpty(value);
				if (isEmpty)
				{
					base.ConnectionString = this.GetDefaultConnectionString();
				}
				else
				{
					// The base setter parses the pairs, calls the overridden Clear and then
					// assigns each pair through this class's indexer, so every key passes
					// TrySetValue, an unknown one throws ArgumentException, and extra-key values
					// from an earlier string are lost.
					base.ConnectionString = value;
				}
			}
		}
		public string GetDefaultConnectionString()
		{
			// String.Format renders the bool through its ToString form, giving "Offline=False" or
			// "Offline=True".
			return String.Format("Offline={0}", Offline);
		}
		[Description("Whether or not to treat values starting with an equals (=) as formulas during inserts and updates.")]
		[DefaultValue(true)]
		[DisplayName("Allow Formula")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public bool AllowFormula
		{
			get
			{
				return allowFormula;
			}
			set
			{
				// Like every setter here, updates the typed field first and then the base pair
				// under the spaced display name; a bool is stored as the text "True" or "False".
				allowFormula = value;
				SetValue("Allow Formula", value);
			}
		}
		[Description("The AutoCache property controls automatic caching of data.")]
		[DefaultValue(false)]
		[DisplayName("Auto Cache")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Caching")]
		public bool AutoCache
		{
			get
			{
				return autoCache;
			}
			set
			{
				autoCache = value;
				SetValue("Auto Cache", value);
			}
		}
		[Description("Indicates whether to auto-discover the column data types.")]
		[DefaultValue(false)]
		[DisplayName("Auto Discover Column Type")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public bool AutoDiscoverColumnType
		{
			get
			{
				return autoDiscoverColumnType;
			}
			set
			{
				autoDiscoverColumnType = value;
				SetValue("Auto Discover Column Type", value);
			}
		}
		[Description("The connection string for the cache.")]
		[DefaultValue("")]
		[DisplayName("Cache Connection")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Caching")]
		public string CacheConnection
		{
			get
			{
				return cacheConnection;
			}
			set
			{
				// A null string leaves the field null, but SetValue's Convert.ToString turns it
				// into an empty string in the stored pair, so the field and the pair can differ.
				cacheConnection = value;
				SetValue("Cache Connection", value);
			}
		}
		[Description("Specifies the path and file name of the cache database.")]
		[DefaultValue("")]
		[DisplayName("Cache Location")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Caching")]
		public string CacheLocation
		{
			get
			{
				return cacheLocation;
			}
			set
			{
				cacheLocation = value;
				SetValue("Cache Location", value);
			}
		}
		[Description("Whether or not to cache the table metadata.")]
		[DefaultValue(false)]
		[DisplayName("Cache Metadata")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Caching")]
		public bool CacheMetadata
		{
			get
			{
				return cacheMetadata;
			}
			set
			{
				cacheMetadata = value;
				SetValue("Cache Metadata", value);
			}
		}
		[Description("The name of the provider to be used to cache data.")]
		[DefaultValue("")]
		[DisplayName("Cache Provider")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Caching")]
		public string CacheProvider
		{
			get
			{
				return cacheProvider;
			}
			set
			{
				cacheProvider = value;
				SetValue("Cache Provider", value);
			}
		}
		[Description("Indicates whether to read the empty values as empty or as null.")]
		[CandidateValue("ReadAsEmpty,ReadAsNull")]
		[DefaultValue("ReadAsEmpty")]
		[DisplayName("Empty Value Mode")]
		[TypeConverter(typeof(ExcelConnectionStringBuilderConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public string EmptyValueMode
		{
			get
			{
				return emptyValueMode;
			}
			set
			{
				// Takes any text as given; the candidate list in the attributes is not consulted
				// here, so a value outside it is stored and written unchanged.
				emptyValueMode = value;
				SetValue("Empty Value Mode", value);
			}
		}
		[Description("The location of an Excel file.")]
		[DefaultValue("")]
		[DisplayName("Excel File")]
		[Editor(typeof(FileSelector), typeof(System.Drawing.Design.UITypeEditor))]
		[MyBrowsable]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public string ExcelFile
		{
			get
			{
				return excelFile;
			}
			set
			{
				excelFile = value;
				SetValue("Excel File", value);
			}
		}
		[Description("Indicates whether the first row should be used as a column header.")]
		[DefaultValue(true)]
		[DisplayName("Header")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public bool Header
		{
			get
			{
				return header;
			}
			set
			{
				header = value;
				SetValue("Header", value);
			}
		}
		[Description("Indicates whether to ignore errors that occurred during the calculation.")]
		[DefaultValue(false)]
		[DisplayName("Ignore Calc Error")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public bool IgnoreCalcError
		{
			get
			{
				return ignoreCalcError;
			}
			set
			{
				ignoreCalcError = value;
				SetValue("Ignore Calc Error", value);
			}
		}
		[Description("A path to the directory that contains the schema files defining tables, views, and stored procedures.")]
		[DefaultValue("")]
		[DisplayName("Location")]
		[Editor(typeof(FolderSelector), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Schema")]
		public string Location
		{
			get
			{
				return location;
			}
			set
			{
				location = value;
				SetValue("Location", value);
			}
		}
		[Description("A path to the log file.")]
		[DefaultValue("")]
		[DisplayName("Logfile")]
		[Editor(typeof(FileSelector), typeof(System.Drawing.Design.UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Logging")]
		public string Logfile
		{
			get
			{
				return logfile;
			}
			set
			{
				logfile = value;
				SetValue("Logfile", value);
			}
		}
		[Description("Indicates whether to read the null values as null or as empty.")]
		[CandidateValue("ReadAsNull,ReadAsEmpty")]
		[DefaultValue("ReadAsNull")]
		[DisplayName("Null Value Mode")]
		[TypeConverter(typeof(ExcelConnectionStringBuilderConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public string NullValueMode
		{
			get
			{
				return nullValueMode;
			}
			set
			{
				nullValueMode = value;
				SetValue("Null Value Mode", value);
			}
		}
		[Description("Use Offline mode to get the data from the cache instead of the live source.")]
		[DefaultValue(false)]
		[DisplayName("Offline")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Caching")]
		public bool Offline
		{
			get
			{
				return offline;
			}
			set
			{
				// Changing Offline also changes what GetDefaultConnectionString produces the next
				// time an empty ConnectionString is assigned.
				offline = value;
				SetValue("Offline", value);
			}
		}
		[Description("Indicates whether the data in Excel is laid out horizontally or vertically.")]
		[DefaultValue("Vertical")]
		[DisplayName("Orientation")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public string Orientation
		{
			get
			{
				return orientation;
			}
			set
			{
				orientation = value;
				SetValue("Orientation", value);
			}
		}
		[Description("The other parameters necessary to connect to a data source, e.g. username and password, when applicable.")]
		[DefaultValue("")]
		[DisplayName("Other")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("")]
		public string Other
		{
			get
			{
				return other;
			}
			set
			{
				other = value;
				SetValue("Other", value);
			}
		}
		[Description("Indicates whether or not to include pseudo-columns as columns to the table.")]
		[DefaultValue("")]
		[DisplayName("Pseudo Columns")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("")]
		public string PseudoColumns
		{
			get
			{
				return pseudoColumns;
			}
			set
			{
				pseudoColumns = value;
				SetValue("Pseudo Columns", value);
			}
		}
		[Description("The time duration, in seconds, for which the in-memory cached data is reused.")]
		[DefaultValue("")]
		[DisplayName("Query Cache")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Caching")]
		public string QueryCache
		{
			get
			{
				return queryCache;
			}
			set
			{
				// Kept as a string, so any text, numeric or not, is stored unchanged.
				queryCache = value;
				SetValue("Query Cache", value);
			}
		}
		[Description("Indicates whether to recalculate all formulas when data is read.")]
		[DefaultValue(true)]
		[DisplayName("Recalculate")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public bool Recalculate
		{
			get
			{
				return recalculate;
			}
			set
			{
				recalculate = value;
				SetValue("Recalculate", value);
			}
		}
		[Description("The runtime key used for licensing.")]
		[DefaultValue("")]
		[DisplayName("RTK")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("")]
		public string RTK
		{
			get
			{
				return rtk;
			}
			set
			{
				rtk = value;
				SetValue("RTK", value);
			}
		}
		[Description("Comma-separated list of tables to be listed. For example: Tables=TableA,TableB,TableC.")]
		[DefaultValue("")]
		[DisplayName("Tables")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Schema")]
		public string Tables
		{
			get
			{
				return tables;
			}
			set
			{
				tables = value;
				SetValue("Tables", value);
			}
		}
		[Description("The verbosity level that determines the amount of detail included in the logfile.")]
		[DefaultValue("1")]
		[DisplayName("Verbosity")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Logging")]
		public string Verbosity
		{
			get
			{
				return verbosity;
			}
			set
			{
				verbosity = value;
				SetValue("Verbosity", value);
			}
		}
		[Description("The version of the Excel file being used. This value may be AUTO, 95, 97-2003, 2007.")]
		[CandidateValue("AUTO,95,97-2003,2007")]
		[DefaultValue("AUTO")]
		[DisplayName("Version")]
		[TypeConverter(typeof(ExcelConnectionStringBuilderConverter))]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Misc")]
		public string Version
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
				SetValue("Version", value);
			}
		}
		/// <summary>
		/// Get returns the typed value, so boolean keys yield a boxed bool rather than the stored
		/// text; an unknown key, and also an allow-listed extra key, which TryGetValue does not
		/// look up, raises ArgumentException.
		/// </summary>
		public override object this[string key]
		{
			get
			{
				object obj = null;
				bool val = TryGetValue(key, out obj);
				if (val)
				{
					return obj;
				}
				throw UnsupportedKeywordException(key);
			}
			set
			{
				// Unknown keys throw instead of being kept; allow-listed extra names succeed but
				// land only in the side dictionary.
				bool val = TrySetValue(key, value);
				if (!val)
				{
					throw UnsupportedKeywordException(key);
				}
			}
		}
		/// <summary>
		/// Empties the stored pairs, then resets every field to its DefaultValue without calling
		/// SetValue, so afterwards ConnectionString is empty while the properties report defaults.
		/// Extra-key values are dropped; the cached allow-list stays.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			allowFormula = true;
			autoCache = false;
			autoDiscoverColumnType = false;
			cacheConnection = "";
			cacheLocation = "";
			cacheMetadata = false;
			cacheProvider = "";
			emptyValueMode = "ReadAsEmpty";
			excelFile = "";
			header = true;
			ignoreCalcError = false;
			location = "";
			logfile = "";
			nullValueMode = "ReadAsNull";
			offline = false;
			orientation = "Vertical";
			other = "";
			pseudoColumns = "";
			queryCache = "";
			recalculate = true;
			rtk = "";
			tables = "";
			verbosity = "1";
			version = "AUTO";
			undocumentedProperties = null;
		}
		/// <summary>
		/// Lists only the 24 documented display names in a fixed order, never the extra keys.
		/// </summary>
		public override ICollection Keys
		{
			get
			{
				if (keys == null)
				{
					List<string> array = new List<string>();
					array.Add("Allow Formula");
					array.Add("Auto Cache");
					array.Add("Auto Discover Column Type");
					array.Add("Cache Connection");
					array.Add("Cache Location");
					array.Add("Cache Metadata");
					array.Add("Cache Provider");
					array.Add("Empty Value Mode");
					array.Add("Excel File");
					array.Add("Header");
					array.Add("Ignore Calc Error");
					array.Add("Location");
					array.Add("Logfile");
					array.Add("Null Value Mode");
					array.Add("Offline");
					array.Add("Orientation");
					array.Add("Other");
					array.Add("Pseudo Columns");
					array.Add("Query Cache");
					array.Add("Recalculate");
					array.Add("RTK");
					array.Add("Tables");
					array.Add("Verbosity");
					array.Add("Version");
					// Wrapped read-only so callers cannot alter the list that later calls share.
					keys = new ReadOnlyCollection<string>(array.ToArray());
				}
				return keys;
			}
		}
		/// <summary>
		/// Matches the spaced display name only, case-insensitively but without stripping
		/// whitespace, so "Allow Formula" is found and "AllowFormula" is not. A field returns to
		/// its default only when base.Remove actually dropped a stored pair; otherwise the chain
		/// falls through to the next comparison and ends at false. Extra keys are never removed
		/// here.
		/// </summary>
		public override bool Remove(string key)
		{
			if (comparer.Compare(key, "Allow Formula") == 0 && base.Remove(key))
			{
				allowFormula = true;
				return true;
			}
			else if (comparer.Compare(key, "Auto Cache") == 0 && base.Remove(key))
			{
				autoCache = false;
				return true;
			}
			else if (comparer.Compare(key, "Auto Discover Column Type") == 0 && base.Remove(key))
			{
				autoDiscoverColumnType = false;
				return true;
			}
			else if (comparer.Compare(key, "Cache Connection") == 0 && base.Remove(key))
			{
				cacheConnection = "";
				return true;
			}
			else if (comparer.Compare(key, "Cache Location") == 0 && base.Remove(key))
			{
				cacheLocation = "";
				return true;
			}
			else if (comparer.Compare(key, "Cache Metadata") == 0 && base.Remove(key))
			{
				cacheMetadata = false;
				return true;
			}
			else if (comparer.Compare(key, "Cache Provider") == 0 && base.Remove(key))
			{
				cacheProvider = "";
				return true;
			}
			else if (comparer.Compare(key, "Empty Value Mode") == 0 && base.Remove(key))
			{
				emptyValueMode = "ReadAsEmpty";
				return true;
			}
			else if (comparer.Compare(key, "Excel File") == 0 && base.Remove(key))
			{
				excelFile = "";
				return true;
			}
			else if (comparer.Compare(key, "Header") == 0 && base.Remove(key))
			{
				header = true;
				return true;
			}
			else if (comparer.Compare(key, "Ignore Calc Error") == 0 && base.Remove(key))
			{
				ignoreCalcError = false;
				return true;
			}
			else if (comparer.Compare(key, "Location") == 0 && base.Remove(key))
			{
				location = "";
				return true;
			}
			else if (comparer.Compare(key, "Logfile") == 0 && base.Remove(key))
			{
				logfile = "";
				return true;
			}
			else if (comparer.Compare(key, "Null Value Mode") == 0 && base.Remove(key))
			{
				nullValueMode = "ReadAsNull";
				return true;
			}
			else if (comparer.Compare(key, "Offline") == 0 && base.Remove(key))
			{
				offline = false;
				return true;
			}
			else if (comparer.Compare(key, "Orientation") == 0 && base.Remove(key))
			{
				orientation = "Vertical";
				return true;
			}
			else if (comparer.Compare(key, "Other") == 0 && base.Remove(key))
			{
				other = "";
				return true;
			}
			else if (comparer.Compare(key, "Pseudo Columns") == 0 && base.Remove(key))
			{
				pseudoColumns = "";
				return true;
			}
			else if (comparer.Compare(key, "Query Cache") == 0 && base.Remove(key))
			{
				queryCache = "";
				return true;
			}
			else if (comparer.Compare(key, "Recalculate") == 0 && base.Remove(key))
			{
				recalculate = true;
				return true;
			}
			else if (comparer.Compare(key, "RTK") == 0 && base.Remove(key))
			{
				rtk = "";
				return true;
			}
			else if (comparer.Compare(key, "Tables") == 0 && base.Remove(key))
			{
				tables = "";
				return true;
			}
			else if (comparer.Compare(key, "Verbosity") == 0 && base.Remove(key))
			{
				verbosity = "1";
				return true;
			}
			else if (comparer.Compare(key, "Version") == 0 && base.Remove(key))
			{
				version = "AUTO";
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the exception for the caller to throw; the message quotes the key as passed,
		/// before any whitespace stripping.
		/// </summary>
		private Exception UnsupportedKeywordException(string s)
		{
			return new ArgumentException(String.Format("Keyword not supported '{0}'", s));
		}
		private void SetValue(string name, object val)
		{
			// Only writer to the base pairs: Convert.ToString turns true into "True" and null into
			// "", and base[name] adds or replaces the pair under the spaced display name.
			base[name] = Convert.ToString(val);
		}
		public override bool TryGetValue(string key, out object value)
		{
			// Removes every run of whitespace, tabs included, so "Excel  File" and "EXCELFILE"
			// both match "excelfile" below; a null key makes Regex.Replace throw
			// ArgumentNullException.
			key = Regex.Replace(key, @"\s+", String.Empty);
			value = null;
			if (comparer.Compare(key, "allowformula") == 0)
			{
				value = AllowFormula;
				return true;
			}
			else if (comparer.Compare(key, "autocache") == 0)
			{
				value = AutoCache;
				return true;
			}
			else if (comparer.Compare(key, "autodiscovercolumntype") == 0)
			{
				value = AutoDiscoverColumnType;
				return true;
			}
			else if (comparer.Compare(key, "cacheconnection") == 0)
			{
				value = CacheConnection;
				return true;
			}
			else if (comparer.Compare(key, "cachelocation") == 0)
			{
				value = CacheLocation;
				return true;
			}
			else if (comparer.Compare(key, "cachemetadata") == 0)
			{
				value = CacheMetadata;
				return true;
			}
			else if (comparer.Compare(key, "cacheprovider") == 0)
			{
				value = CacheProvider;
				return true;
			}
			else if (comparer.Compare(key, "emptyvaluemode") == 0)
			{
				value = EmptyValueMode;
				return true;
			}
			else if (comparer.Compare(key, "excelfile") == 0)
			{
				value = ExcelFile;
				return true;
			}
			else if (comparer.Compare(key, "header") == 0)
			{
				value = Header;
				return true;
			}
			else if (comparer.Compare(key, "ignorecalcerror") == 0)
			{
				value = IgnoreCalcError;
				return true;
			}
			else if (comparer.Compare(key, "location") == 0)
			{
				value = Location;
				return true;
			}
			else if (comparer.Compare(key, "logfile") == 0)
			{
				value = Logfile;
				return true;
			}
			else if (comparer.Compare(key, "nullvaluemode") == 0)
			{
				value = NullValueMode;
				return true;
			}
			else if (comparer.Compare(key, "offline") == 0)
			{
				value = Offline;
				return true;
			}
			else if (comparer.Compare(key, "orientation") == 0)
			{
				value = Orientation;
				return true;
			}
			else if (comparer.Compare(key, "other") == 0)
			{
				value = Other;
				return true;
			}
			else if (comparer.Compare(key, "pseudocolumns") == 0)
			{
				value = PseudoColumns;
				return true;
			}
			else if (comparer.Compare(key, "querycache") == 0)
			{
				value = QueryCache;
				return true;
			}
			else if (comparer.Compare(key, "recalculate") == 0)
			{
				value = Recalculate;
				return true;
			}
			else if (comparer.Compare(key, "rtk") == 0)
			{
				value = RTK;
				return true;
			}
			else if (comparer.Compare(key, "tables") == 0)
			{
				value = Tables;
				return true;
			}
			else if (comparer.Compare(key, "verbosity") == 0)
			{
				value = Verbosity;
				return true;
			}
			else if (comparer.Compare(key, "version") == 0)
			{
				value = this.Version;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Creates the side dictionary on first use; being internal, it gives other code in the
		/// assembly access to extra values that never reach ConnectionString.
		/// </summary>
		internal Dictionary<string, string> GetUndocumentedProperties()
		{
			if (undocumentedProperties == null)
			{
				undocumentedProperties = (new Dictionary<string, string>());
			}
			return undocumentedProperties;
		}
		
		/// <summary>
		/// Starts from the four built-in names and appends each comma-separated entry of the
		/// UndocumentedProperties application setting; an empty or missing setting leaves only the
		/// built-ins, and duplicates do no harm since the list is only searched with Contains.
		/// </summary>
		private List<string> GetUndocumentedPropertyNames()
		{
			if (undocumentedPropertyNames == null)
			{
				undocumentedPropertyNames = GetDefaultUndocumentedPropertyNames();
                // Read on the first call per instance only; the setting is not consulted again.
                String globalDict = AppConfig.Settings.GetValue("UndocumentedProperties");
                if(!String.IsNullOrEmpty(globalDict))
                {
                    String[] uArray = DataUtils.Split(globalDict, true, ",");
                    foreach (String uArr in uArray)
                    {
                        // Lower-casing and whitespace removal here match the normalised key in
                        // TrySetValue, so an entry "Max Precision" in the setting matches a key
                        // "maxprecision".
                        String cleanStrNoSpaceAtAll = Regex.Replace(uArr.ToLower(), @"\s+", String.Empty);
                        undocumentedPropertyNames.Add(cleanStrNoSpaceAtAll);
                    }
                }
			}
			return undocumentedPropertyNames;
		}
		/// <summary>
		/// Returns a new list on each call, so entries added from the setting never alter these
		/// built-ins.
		/// </summary>
		private static List<string> GetDefaultUndocumentedPropertyNames()
		{
			return (new List<string>(new string[]{"culture","ignoretypes","maxprecision","initiateoauth"}));
		}
		/// <summary>
		/// Mirrors TryGetValue's whitespace stripping, then converts the value to the property's
		/// type before calling its setter. Convert.ToBoolean accepts "true" or "False" in any case
		/// but throws FormatException on text such as "yes", which escapes through the indexer. For
		/// example, key "cache location" with value "cache.db" becomes "cachelocation", sets
		/// CacheLocation and stores the pair "Cache Location=cache.db".
		/// </summary>
		private bool TrySetValue(string key, object value)
		{
			key = Regex.Replace(key, @"\s+", String.Empty);
			if (comparer.Compare(key, "allowformula") == 0)
			{
				AllowFormula = Convert.ToBoolean(value);
				return true;
			}
			else if (comparer.Compare(key, "autocache") == 0)
			{
				AutoCache = Convert.ToBoolean(value);
				return true;
			}
			else if (comparer.Compare(key, "autodiscovercolumntype") == 0)
			{
				AutoDiscoverColumnType = Convert.ToBoolean(value);
				return true;
			}
			else if (comparer.Compare(key, "cacheconnection") == 0)
			{
				CacheConnection = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "cachelocation") == 0)
			{
				CacheLocation = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "cachemetadata") == 0)
			{
				CacheMetadata = Convert.ToBoolean(value);
				return true;
			}
			else if (comparer.Compare(key, "cacheprovider") == 0)
			{
				CacheProvider = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "emptyvaluemode") == 0)
			{
				EmptyValueMode = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "excelfile") == 0)
			{
				ExcelFile = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "header") == 0)
			{
				Header = Convert.ToBoolean(value);
				return true;
			}
			else if (comparer.Compare(key, "ignorecalcerror") == 0)
			{
				IgnoreCalcError = Convert.ToBoolean(value);
				return true;
			}
			else if (comparer.Compare(key, "location") == 0)
			{
				Location = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "logfile") == 0)
			{
				Logfile = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "nullvaluemode") == 0)
			{
				NullValueMode = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "offline") == 0)
			{
				Offline = Convert.ToBoolean(value);
				return true;
			}
			else if (comparer.Compare(key, "orientation") == 0)
			{
				Orientation = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "other") == 0)
			{
				Other = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "pseudocolumns") == 0)
			{
				PseudoColumns = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "querycache") == 0)
			{
				QueryCache = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "recalculate") == 0)
			{
				Recalculate = Convert.ToBoolean(value);
				return true;
			}
			else if (comparer.Compare(key, "rtk") == 0)
			{
				RTK = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "tables") == 0)
			{
				Tables = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "verbosity") == 0)
			{
				Verbosity = Convert.ToString(value);
				return true;
			}
			else if (comparer.Compare(key, "version") == 0)
			{
				this.Version = Convert.ToString(value);
				return true;
			}
			else if (GetUndocumentedPropertyNames().Contains(key.ToLower()))
			{
				// Stored under the stripped key in its original letter case, without touching the
				// base pairs.
				GetUndocumentedProperties()[key] = Convert.ToString(value);
				return true;
			}
			// Unrecognised keys return false, which the indexer turns into ArgumentException.
			return false;
		}
	}
}
