/*
 * Builds and parses connection strings for the spreadsheet provider and controls how they appear
 * in a property grid. ExcelConnectionStringBuilder keeps a typed field for each of its 24 options.
 * Every setter updates that field and also writes the value's string form into the base keyword
 * dictionary under a display name such as "Excel File". That name is the same one Keys lists and
 * Remove matches. Clear and Remove restore the defaults that the DefaultValue attributes declare,
 * and the converter, CandidateValueAttribute and the two selector editors supply drop-down lists
 * and file or folder dialogs for the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace System.Data.RSSBus.Excel
{
/// <summary>
/// Gives a string property a drop-down of suggested values without converting anything: it reports
/// every conversion as possible and passes strings through.
/// </summary>
class ExcelConnectionStringBuilderConverter : TypeConverter
{
  public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
  {
    return true;
  }
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
  {
    return true;
  }
  /// <summary>
  /// ConvertTo and ConvertFrom return the value only when it is already a string; any other type
  /// yields null.
  /// </summary>
  public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
  {
    return value as string;
  }
  public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
  {
    return value as string;
  }
  /// <summary>
  /// Standard values are offered, but GetStandardValuesExclusive is not overridden, so the list is
  /// only a suggestion and typed text outside it is kept.
  /// </summary>
  public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
  {
    return true;
  }
  public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
  {
    // The suggestions come from the CandidateValueAttribute on the property being edited, so the
    // context and its PropertyDescriptor must be non-null here.
    CandidateValueAttribute attr = (CandidateValueAttribute)(context.PropertyDescriptor.Attributes[typeof(CandidateValueAttribute)]);
    if(attr!=null)
    {
      string candidateValues = attr.GetValues();
      // The split is on commas with no trimming: "AUTO,95,97-2003,2007" gives four entries, and a
      // space after a comma would stay part of the next entry.
      return new StandardValuesCollection(candidateValues.Split(','));
    }
    // A property without the attribute falls back to the base result, which supplies no list.
    return base.GetStandardValues(context);
  }
}
/// <summary>
/// Holds the comma-separated suggested values for one property;
/// ExcelConnectionStringBuilderConverter.GetStandardValues reads them back.
/// </summary>
[AttributeUsageAttribute(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
internal sealed class CandidateValueAttribute : Attribute
{
  private string _candidateValue;
  public string GetValues() { return _candidateValue; }
  public CandidateValueAttribute(string candidateValue)
  {
    _candidateValue = candidateValue;
  }
}
/// <summary>
/// A marker with no members; among the properties here, only ExcelFile carries it.
/// </summary>
[AttributeUsageAttribute(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
internal sealed class MyBrowsableAttribute : Attribute
{
}
/// <summary>
/// A modal editor that replaces the value with the path chosen in an open-file dialog; any result
/// other than OK returns the old value unchanged.
/// </summary>
internal class FileSelector : UITypeEditor
{
  public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) 
  {
    return UITypeEditorEditStyle.Modal;
  } 
  public override object EditValue(
      ITypeDescriptorContext context, IServiceProvider provider, object value)
  {
    System.Windows.Forms.FileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
    if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
      return value;
    return fileDialog.FileName;
  }
}
/// <summary>
/// Follows the same pattern as FileSelector but uses a folder browser, returning SelectedPath on OK
/// and the old value otherwise.
/// </summary>
internal class FolderSelector : UITypeEditor
{
  public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) 
  {
    return UITypeEditorEditStyle.Modal;
  } 
  public override object EditValue(
      ITypeDescriptorContext context, IServiceProvider provider, object value)
  {
    System.Windows.Forms.FolderBrowserDialog fileDialog = new System.Windows.Forms.FolderBrowserDialog();
    if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
      return value;
    return fileDialog.SelectedPath;
  }
}
[DefaultProperty("Location")]
internal partial class ExcelConnectionStringBuilder : System.Data.Common.DbConnectionStringBuilder
{
  #region Fields
  /// <summary>
  /// These are typed copies of the options, each kept in step with the base dictionary by its
  /// property setter and reset by Clear and Remove; _File backs ExcelFile and _RTK backs Rtk.
  /// </summary>
  private bool _AllowFormula;
  private bool _AutoCache;
  private bool _AutoDiscoverColumnType;
  private string _CacheConnection;
  private string _CacheLocation;
  private bool _CacheMetadata;
  private string _CacheProvider;
  private string _EmptyValueMode;
  private string _File;
  private bool _Header;
  private bool _IgnoreCalcError;
  private string _Location;
  private string _Logfile;
  private string _NullValueMode;
  private bool _Offline;
  private string _Orientation;
  private string _Other;
  private string _PseudoColumns;
  private string _QueryCache;
  private bool _Recalculate;
  private string _RTK;
  private string _Tables;
  private string _Verbosity;
  private string _Version;

  #endregion

  #region Constructors

  public ExcelConnectionStringBuilder() : this(String.Empty) { }

  /// <summary>
  /// Clear runs first so that every field holds its default before the connection string is
  /// applied.
  /// </summary>
  public ExcelConnectionStringBuilder(string connectionString)
  {
    Clear();
    SetConnectionString(connectionString);
  }
  #endregion

  #region Properties

  /// <summary>
  /// _keys is built on the first read of Keys. _comparer makes Remove match keywords by ordinal
  /// comparison that ignores case, so "header" matches "Header".
  /// </summary>
  private ReadOnlyCollection<string> _keys = null;
  private StringComparer _comparer = StringComparer.OrdinalIgnoreCase;

  public string GetConnectionString()
  {
    return ConnectionString;
  }

  public void SetConnectionString(string connectionString)
  {
    // Only null and "" bring in GetDefaultConnectionString; a whitespace-only string is assigned
    // as given.
    if (string.IsNullOrEmpty(connectionString))
      ConnectionString = GetDefaultConnectionString();
    else
      ConnectionString = connectionString;
  }

  /// <summary>
  /// The properties below share one pattern: the DisplayName is also the dictionary keyword, the
  /// DefaultValue matches Clear, and RefreshProperties.All makes a property grid re-read every
  /// property after a change. No setter validates its value.
  /// </summary>
  [Category("Data")]
  [DisplayName("Allow Formula")]
  [Description("Whether or not to treat values starting with an equals (=) as formulas during inserts and updates.")]
  [DefaultValue(true)]
  [RefreshProperties(RefreshProperties.All)]
  public bool AllowFormula
  {
    get { return _AllowFormula; }
    // SetValue stores the bool as "True" or "False", so turning this off puts Allow Formula=False
    // into the connection string.
    set { _AllowFormula = value; SetValue("Allow Formula", value); }
  }

  [Category("Caching")]
  [DisplayName("Auto Cache")]
  [Description("The AutoCache property controls automatic caching of data.")]
  [DefaultValue(false)]
  [RefreshProperties(RefreshProperties.All)]
  public bool AutoCache
  {
    get { return _AutoCache; }
    set { _AutoCache = value; SetValue("Auto Cache", value); }
  }

  [Category("Data")]
  [DisplayName("Auto Discover Column Type")]
  [Description("Indicates whether to auto-discover the column data types.")]
  [DefaultValue(false)]
  [RefreshProperties(RefreshProperties.All)]
  public bool AutoDiscoverColumnType
  {
    get { return _AutoDiscoverColumnType; }
    set { _AutoDiscoverColumnType = value; SetValue("Auto Discover Column Type", value); }
  }

  [Category("Caching")]
  [DisplayName("Cache Connection")]
  [Description("The connection string for the cache.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  public string CacheConnection
  {
    get { return _CacheConnection; }
    set { _CacheConnection = value; SetValue("Cache Connection", value); }
  }

  [Category("Caching")]
  [DisplayName("Cache Location")]
  [Description("Specifies the path and file name of the cache database.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  public string CacheLocation
  {
    get { return _CacheLocation; }
    set { _CacheLocation = value; SetValue("Cache Location", value); }
  }

  [Category("Caching")]
  [DisplayName("Cache Metadata")]
  [Description("Whether or not to cache the table metadata.")]
  [DefaultValue(false)]
  [RefreshProperties(RefreshProperties.All)]
  public bool CacheMetadata
  {
    get { return _CacheMetadata; }
    set { _CacheMetadata = value; SetValue("Cache Metadata", value); }
  }

  [Category("Caching")]
  [DisplayName("Cache Provider")]
  [Description("The name of the provider to be used to cache data.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  public string CacheProvider
  {
    get { return _CacheProvider; }
    set { _CacheProvider = value; SetValue("Cache Provider", value); }
  }

  /// <summary>
  /// The converter and CandidateValue give a drop-down of ReadAsEmpty and ReadAsNull; any other
  /// typed text is still stored unchanged.
  /// </summary>
  [Category("Data")]
  [DisplayName("Empty Value Mode")]
  [Description("Indicates whether to read the empty values as empty or as null.")]
  [DefaultValue("ReadAsEmpty")]
  [RefreshProperties(RefreshProperties.All)]
  [TypeConverter(typeof(ExcelConnectionStringBuilderConverter))]
  [CandidateValue("ReadAsEmpty,ReadAsNull")]
  public string EmptyValueMode
  {
    get { return _EmptyValueMode; }
    set { _EmptyValueMode = value; SetValue("Empty Value Mode", value); }
  }

  /// <summary>
  /// The property is named ExcelFile and uses the keyword "Excel File", but _File backs it;
  /// FileSelector supplies the browse dialog.
  /// </summary>
  [Category("Data")]
  [DisplayName("Excel File")]
  [Description("The location of an Excel file.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  [MyBrowsableAttribute()]
  [Editor(typeof(FileSelector), typeof(UITypeEditor))]
  public string ExcelFile
  {
    get { return _File; }
    set { _File = value; SetValue("Excel File", value); }
  }

  [Category("Data")]
  [DisplayName("Header")]
  [Description("Indicates whether the first row should be used as a column header.")]
  [DefaultValue(true)]
  [RefreshProperties(RefreshProperties.All)]
  public bool Header
  {
    get { return _Header; }
    set { _Header = value; SetValue("Header", value); }
  }

  [Category("Data")]
  [DisplayName("Ignore Calc Error")]
  [Description("Indicates whether to ignore errors that occurred during the calculation.")]
  [DefaultValue(false)]
  [RefreshProperties(RefreshProperties.All)]
  public bool IgnoreCalcError
  {
    get { return _IgnoreCalcError; }
    set { _IgnoreCalcError = value; SetValue("Ignore Calc Error", value); }
  }

  /// <summary>
  /// Location is the class's DefaultProperty, so a property grid selects it first; FolderSelector
  /// picks its directory.
  /// </summary>
  [Category("Schema")]
  [DisplayName("Location")]
  [Description("A path to the directory that contains the schema files defining tables, views, and stored procedures.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  [Editor(typeof(FolderSelector), typeof(UITypeEditor))]
  public string Location
  {
    get { return _Location; }
    set { _Location = value; SetValue("Location", value); }
  }

  [Category("Logging")]
  [DisplayName("Logfile")]
  [Description("A path to the log file.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  [Editor(typeof(FileSelector), typeof(UITypeEditor))]
  public string Logfile
  {
    get { return _Logfile; }
    set { _Logfile = value; SetValue("Logfile", value); }
  }

  /// <summary>
  /// The candidate order here is the reverse of EmptyValueMode's, so each list starts with its own
  /// default.
  /// </summary>
  [Category("Data")]
  [DisplayName("Null Value Mode")]
  [Description("Indicates whether to read the null values as null or as empty.")]
  [DefaultValue("ReadAsNull")]
  [RefreshProperties(RefreshProperties.All)]
  [TypeConverter(typeof(ExcelConnectionStringBuilderConverter))]
  [CandidateValue("ReadAsNull,ReadAsEmpty")]
  public string NullValueMode
  {
    get { return _NullValueMode; }
    set { _NullValueMode = value; SetValue("Null Value Mode", value); }
  }

  [Category("Caching")]
  [DisplayName("Offline")]
  [Description("Use Offline mode to get the data from the cache instead of the live source.")]
  [DefaultValue(false)]
  [RefreshProperties(RefreshProperties.All)]
  public bool Offline
  {
    get { return _Offline; }
    set { _Offline = value; SetValue("Offline", value); }
  }

  [Category("Data")]
  [DisplayName("Orientation")]
  [Description("Indicates whether the data in Excel is laid out horizontally or vertically.")]
  [DefaultValue("Vertical")]
  [RefreshProperties(RefreshProperties.All)]
  public string Orientation
  {
    get { return _Orientation; }
    set { _Orientation = value; SetValue("Orientation", value); }
  }

  [Category("")]
  [DisplayName("Other")]
  [Description("The other parameters necessary to connect to a data source, e.g. username and password, when applicable.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  public string Other
  {
    get { return _Other; }
    set { _Other = value; SetValue("Other", value); }
  }

  [Category("")]
  [DisplayName("Pseudo Columns")]
  [Description("Indicates whether or not to include pseudo-columns as columns to the table.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  public string PseudoColumns
  {
    get { return _PseudoColumns; }
    set { _PseudoColumns = value; SetValue("Pseudo Columns", value); }
  }

  /// <summary>
  /// The value is kept as text even though it describes seconds; nothing here parses it as a
  /// number.
  /// </summary>
  [Category("Caching")]
  [DisplayName("Query Cache")]
  [Description("The time duration, in seconds, for which the in-memory cached data is reused.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  public string QueryCache
  {
    get { return _QueryCache; }
    set { _QueryCache = value; SetValue("Query Cache", value); }
  }

  [Category("Data")]
  [DisplayName("Recalculate")]
  [Description("Indicates whether to recalculate all formulas when data is read.")]
  [DefaultValue(true)]
  [RefreshProperties(RefreshProperties.All)]
  public bool Recalculate
  {
    get { return _Recalculate; }
    set { _Recalculate = value; SetValue("Recalculate", value); }
  }

  /// <summary>
  /// The property name Rtk maps to the keyword "RTK", and Remove matches that keyword in any letter
  /// case.
  /// </summary>
  [Category("")]
  [DisplayName("RTK")]
  [Description("The runtime key used for licensing.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  public string Rtk
  {
    get { return _RTK; }
    set { _RTK = value; SetValue("RTK", value); }
  }

  [Category("Schema")]
  [DisplayName("Tables")]
  [Description("Comma-separated list of tables to be listed. For example: Tables=TableA,TableB,TableC.")]
  [DefaultValue("")]
  [RefreshProperties(RefreshProperties.All)]
  public string Tables
  {
    get { return _Tables; }
    set { _Tables = value; SetValue("Tables", value); }
  }

  /// <summary>
  /// Verbosity is held as a string whose default is "1", not as an integer.
  /// </summary>
  [Category("Logging")]
  [DisplayName("Verbosity")]
  [Description("The verbosity level that determines the amount of detail included in the logfile.")]
  [DefaultValue("1")]
  [RefreshProperties(RefreshProperties.All)]
  public string Verbosity
  {
    get { return _Verbosity; }
    set { _Verbosity = value; SetValue("Verbosity", value); }
  }

  /// <summary>
  /// The candidate list suggests four versions; as with the other drop-downs, any other string is
  /// accepted.
  /// </summary>
  [Category("Misc")]
  [DisplayName("Version")]
  [Description("The version of the Excel file being used. This value may be AUTO, 95, 97-2003, 2007.")]
  [DefaultValue("AUTO")]
  [RefreshProperties(RefreshProperties.All)]
  [TypeConverter(typeof(ExcelConnectionStringBuilderConverter))]
  [CandidateValue("AUTO,95,97-2003,2007")]
  public string Version
  {
    get { return _Version; }
    set { _Version = value; SetValue("Version", value); }
  }

  #endregion

  #region Methods
  /// <summary>
  /// Reads go through TryGetValue and writes through TrySetValue. When either reports failure, the
  /// keyword is rejected with an ArgumentException that names it.
  /// </summary>
  public override object this[string keyword]
  {
    get
    { 
      object value;
      if (TryGetValue(keyword, out value))
      {
        return value;
      }
      else
      {
        throw InvalidKeyname(keyword);
      }
    }
    set
    {
      if (!TrySetValue(keyword, value))
      {
        throw InvalidKeyname(keyword);
      }
    }
  }

  /// <summary>
  /// Resets the typed fields, the custom-value cache and the base dictionary entries. The
  /// defaults must match the DefaultValue attributes and the resets done in
  /// Remove.
  /// </summary>
  public override void Clear()
  {
    // base.Clear empties the keyword dictionary first. The defaults below live only in the fields,
    // so right after Clear the ConnectionString is empty even though each property reports its
    // default.
    base.Clear();
    _AllowFormula = true;
    _AutoCache = false;
    _AutoDiscoverColumnType = false;
    _CacheConnection = "";
    _CacheLocation = "";
    _CacheMetadata = false;
    _CacheProvider = "";
    _EmptyValueMode = "ReadAsEmpty";
    _File = "";
    _Header = true;
    _IgnoreCalcError = false;
    _Location = "";
    _Logfile = "";
    _NullValueMode = "ReadAsNull";
    _Offline = false;
    _Orientation = "Vertical";
    _Other = "";
    _PseudoColumns = "";
    _QueryCache = "";
    _Recalculate = true;
    _RTK = "";
    _Tables = "";
    _Verbosity = "1";
    _Version = "AUTO";

    // Dropping the custom-value dictionary makes the next GetCustomValues call start a new empty
    // one; a reference obtained earlier keeps the old entries.
    _propertydescriptors = null;
  }
  
  public override ICollection Keys
  {
    get
    {
      // The list is fixed and does not depend on which keywords are actually set: all 24 names
      // come back even right after Clear.
      if (_keys == null)
      {
        List<string> list = new List<string>();
        list.Add("Allow Formula");
        list.Add("Auto Cache");
        list.Add("Auto Discover Column Type");
        list.Add("Cache Connection");
        list.Add("Cache Location");
        list.Add("Cache Metadata");
        list.Add("Cache Provider");
        list.Add("Empty Value Mode");
        list.Add("Excel File");
        list.Add("Header");
        list.Add("Ignore Calc Error");
        list.Add("Location");
        list.Add("Logfile");
        list.Add("Null Value Mode");
        list.Add("Offline");
        list.Add("Orientation");
        list.Add("Other");
        list.Add("Pseudo Columns");
        list.Add("Query Cache");
        list.Add("Recalculate");
        list.Add("RTK");
        list.Add("Tables");
        list.Add("Verbosity");
        list.Add("Version");
        // The list is wrapped read-only and cached, so repeated reads return the same collection
        // object.
        _keys = new ReadOnlyCollection<string>(list.ToArray());
      }
      return _keys;
    }
  }
  
  public override bool Remove(string keyword)
  {
    // Each check needs both a name match and a successful base.Remove. If the keyword is known but
    // absent from the dictionary, base.Remove fails, no later name matches, and the field is left
    // as it is. Example: after Version is set to "2007", Remove("Version") drops the entry, resets
    // _Version to "AUTO" and returns true.
    if (0 == _comparer.Compare(keyword, "Allow Formula") && base.Remove(keyword))
    {
      _AllowFormula = true;
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Auto Cache") && base.Remove(keyword))
    {
      _AutoCache = false;
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Auto Discover Column Type") && base.Remove(keyword))
    {
      _AutoDiscoverColumnType = false;
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Cache Connection") && base.Remove(keyword))
    {
      _CacheConnection = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Cache Location") && base.Remove(keyword))
    {
      _CacheLocation = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Cache Metadata") && base.Remove(keyword))
    {
      _CacheMetadata = false;
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Cache Provider") && base.Remove(keyword))
    {
      _CacheProvider = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Empty Value Mode") && base.Remove(keyword))
    {
      _EmptyValueMode = "ReadAsEmpty";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Excel File") && base.Remove(keyword))
    {
      _File = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Header") && base.Remove(keyword))
    {
      _Header = true;
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Ignore Calc Error") && base.Remove(keyword))
    {
      _IgnoreCalcError = false;
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Location") && base.Remove(keyword))
    {
      _Location = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Logfile") && base.Remove(keyword))
    {
      _Logfile = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Null Value Mode") && base.Remove(keyword))
    {
      _NullValueMode = "ReadAsNull";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Offline") && base.Remove(keyword))
    {
      _Offline = false;
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Orientation") && base.Remove(keyword))
    {
      _Orientation = "Vertical";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Other") && base.Remove(keyword))
    {
      _Other = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Pseudo Columns") && base.Remove(keyword))
    {
      _PseudoColumns = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Query Cache") && base.Remove(keyword))
    {
      _QueryCache = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Recalculate") && base.Remove(keyword))
    {
      _Recalculate = true;
      return true;
    }
    if (0 == _comparer.Compare(keyword, "RTK") && base.Remove(keyword))
    {
      _RTK = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Tables") && base.Remove(keyword))
    {
      _Tables = "";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Verbosity") && base.Remove(keyword))
    {
      _Verbosity = "1";
      return true;
    }
    if (0 == _comparer.Compare(keyword, "Version") && base.Remove(keyword))
    {
      _Version = "AUTO";
      return true;
    }
    // An unknown keyword returns false rather than throwing.
    return false;
  }

  /// <summary>
  /// Builds the exception but does not throw it; the indexer throws it.
  /// </summary>
  private Exception InvalidKeyname(string keyword)
  {
    return new ArgumentException(string.Format("Keyword not supported '{0}'", keyword));
  }

  private void SetValue(string keyword, object value)
  {
    // Convert.ToString turns a bool into "True" or "False" and a null string into "", so assigning
    // null keeps the keyword present with an empty value while the field holds null.
    base[keyword] = Convert.ToString(value);
  }

  #region Properties.propertydescriptor
  /// <summary>
  /// A per-instance dictionary, created on the first call to GetCustomValues and discarded by
  /// Clear.
  /// </summary>
  private Dictionary<string, string> _propertydescriptors = null;
  internal Dictionary<string, string> GetCustomValues()
  {
    if (_propertydescriptors == null)
      _propertydescriptors = new Dictionary<string, string>();
    return _propertydescriptors;
  }
  List<string> _undocumentedproperties;
  /// <summary>
  /// Lazily builds the names of options that are accepted but not listed in Keys: four built-in
  /// ones plus any from the UndocumentedProperties setting. It is built once per builder, and Clear
  /// does not reset it, so later changes to the setting are not seen by this instance.
  /// </summary>
  List<string> undocumentedproperties()
  {
	if (_undocumentedproperties == null)
	{
		_undocumentedproperties = new List<string>() {
		  "culture",
		  "ignoretypes",
		  "maxprecision",
          "initiateoauth",
		};
	
		// A null or empty setting value leaves only the four built-in names.
		string sUndocumentedProperties = App.Metadata.ExcelAdoDefaults.Settings.GetValue("UndocumentedProperties");
		if (!String.IsNullOrEmpty(sUndocumentedProperties))
		{
			// Names are not de-duplicated, so listing "Culture" in the setting adds a second
			// "culture" entry.
			foreach (string property in App.Metadata.Utility.SplitTrimmedBy(sUndocumentedProperties, true, ","))
			{
			  string propertyname = System.Text.RegularExpressions.Regex.Replace(property.ToLower(), @"\s+", string.Empty); // ie. "use meta data" => "usemetadata"
			  _undocumentedproperties.Add(propertyname);
			}
		}
	}
	return _undocumentedproperties;
  }
  #endregion
  #endregion
}
}
