/*
 * Describes a SQL Server database port for the System.Data.SqlClient provider. The static
 * constructor maps lowercase setting keys to stored names and gives each key an empty default;
 * unlike MySQL, there is no port key. Missing defaults are added before save and after load.
 * ResolveLocation builds a Data Source / Initial Catalog connection string.
 */
namespace QuadeRix
{
	public class SqlServerConnection : RssConnector
	{
		public static TypedTable<string, string> ConnectionKeyMap;

		public static TypedTable<string, string> DefaultValues;

		public SqlServerConnection(string directory, string id)
			: base(directory, id)
		{
			SetPortType("SQLServer");
		}

		static SqlServerConnection()
		{
			ConnectionKeyMap = new TypedTable<string, string>();
			DefaultValues = new TypedTable<string, string>();
			ConnectionKeyMap.Put("servername", "ServerName");
			ConnectionKeyMap.Put("user", "User");
			ConnectionKeyMap.Put("password", "Password");
			ConnectionKeyMap.Put("database", "Database");
			// Adds an empty default for each mapped key that does not already have one.
			ListCursor cursor = FileUtils.CopyMap(ConnectionKeyMap);
			while (cursor.HasNext())
			{
				string key = (string)cursor.Next();
				if (!SumXMinusY2Function.HashtableContainsKey(DefaultValues, key, 524, 'ɗ'))
				{
					DefaultValues.Put(key, "");
				}
			}
		}

		public string DataDirectory()
		{
			return FileUtils.DefaultIfEmpty(GetValue("servername"), "") as string;
		}

		public string GetSettingsCursor()
		{
			string database = FileUtils.DefaultIfEmpty(GetValue("database"), "");
			return database as string;
		}

		public override string GetConnectionKind()
		{
			return "System.Data.SqlClient";
		}

		public override string ResolveLocation(string password)
		{
			// Extra settings are trimmed and get a leading ';' when they are non-empty and do not
			// start with one.
			string extra = EnumParser.TrimText(GetSettings(), 245, 255);
			if (EncodeStream.GetStringLength(extra, 95, 104) > 0 && DotStuffedReader.CharAt(extra, 0, 'Ȕ', 516) != ';')
			{
				extra = PathAndCryptoSupport.JoinPaths(";", extra, 626, 597);
			}
			// When the password argument is empty, the value from GetSendFolder() is used instead.
			return "Data Source=" + DataDirectory() + ";Initial Catalog=" + GetSettingsCursor() + ";UID=" + GetUserName() + ";PWD=" + FileUtils.DefaultIfEmpty(password, GetSendFolder()) + extra;
		}

		public override bool IsMarkedValue(string value)
		{
			// Recognises the SQL Server identity marker by a case-insensitive match.
			return TextCodec.EqualsIgnoreCase(value, "@@IDENTITY");
		}

		public override string ComposeQuery(string table, string column)
		{
			return "SELECT @@IDENTITY AS id";
		}

		public override string GetDialect()
		{
			// Format pattern that wraps identifiers in brackets, so orders becomes [orders].
			return "[{0}]";
		}

		public override string EscapeValue(string name)
		{
			return (name != null ? TransferEventsBase.EncodeValue(name, 'ϩ', 1010) : null) as string;
		}

		protected override string MapKey(string key)
		{
			// Null or empty keys come back unchanged, mapped keys are translated, and all others
			// go to base.MapKey.
			return FileUtils.IsNullOrEmpty(key) ? (key as string) : ((!SumXMinusY2Function.HashtableContainsKey(ConnectionKeyMap, key, 842, '\u0311')) ? base.MapKey(key) : (ConnectionKeyMap.Get(key) as string));
		}

		protected override void PrepareSave()
		{
			AddMissing(DefaultValues);
			base.PrepareSave();
		}

		protected override void OnLoaded()
		{
			AddMissing(DefaultValues);
			base.OnLoaded();
		}
	}
}
