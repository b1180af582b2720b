/*
 * Holds one connector's settings: a name, a raw value kept in info.Value, and a table of values
 * keyed through NormalizeKey. An instance is built either from a name and raw value or from a
 * SolviTiaion4 source. GetValue and GetBoolValue read from that table.
 */
using MelmeTro;

namespace QuadeRix {
  /// <summary>
  /// Class representing a connector.
  /// </summary>
  public class SettingsBase2
  {
	private CDataMySqlProvider.ProviderInfo info;
	private TypedTable<string, string> values;
	private string name;
	internal TypedTable<string, ColumnFilter> nestedSettings;
	internal TypedTable<string, TemplateSchema> validators;
	internal bool loaded;

	protected internal SettingsBase2(string a, string b)
	{
		this.info = new CDataMySqlProvider.ProviderInfo();
		values = new TypedTable<string, string>();
		name = null;
		this.info.Value = null;
		name = a;
		this.info.Value = b;
	}

	protected internal SettingsBase2(SolviTiaion4 p, string u)
	{
		this.info = new CDataMySqlProvider.ProviderInfo();
		values = new TypedTable<string, string>();
		name = null;
		this.info.Value = null;
		p.SetTarget(u);
		name = p.GetSource();
		this.info.Value = p.GetRemark();
		int count = p.GetColumnCount();
		for (int i = 0; i < count; i++)
		{
			// Each column value becomes the key and its label becomes the stored value. Keys pass
			// through NormalizeKey both here and in GetValue, so an override changes storage and
			// lookup alike.
			values.Put(NormalizeKey(p.GetColumnValue(i)), p.GetColumnLabel(i));
		}
	}

	public string Name()
	{
		return name;
	}

	public string GetValue(string a)
	{
		return FileUtils.IsNullOrEmpty(a) ? null : values.Get(NormalizeKey(a));
	}

	public virtual bool CanHandle(FileLogger logger)
	{
		return false;
	}

	protected internal string GetRawValue()
	{
		return info.Value;
	}

	// utils
	protected internal bool GetBoolValue(string a, bool defaultValue)
	{
		try
		{
			return FileUtils.ParseBool(GetValue(a), defaultValue);
		}
		catch (RSBException)
		{
			// A value that ParseBool rejects with an RSBException yields the default instead of
			// failing.
			return defaultValue;
		}
	}

	protected internal virtual string NormalizeKey(string a)
	{
		return EnumParser.TrimText<string>(a, 227, 234);
	}

  }
}
