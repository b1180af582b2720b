/*
 * Describes a MySQL database port for the MySql.Data.MySqlClient provider. The static constructor
 * fills ConnectionKeyMap, which maps lowercase setting keys to stored names, and DefaultValues:
 * 3306 for port and an empty string for each other mapped key. PrepareSave and OnLoaded add any
 * missing defaults before the base logic runs. ResolveLocation builds the connection string from
 * the getters.
 */
namespace QuadeRix
{
	public class MySqlConnection : RssConnector
	{
		public static TypedTable<string, string> ConnectionKeyMap;

		public static TypedTable<string, string> DefaultValues;

		public MySqlConnection(string directory, string id)
			: base(directory, id)
		{
			SetPortType("MySQL");
		}

		static MySqlConnection()
		{
			ConnectionKeyMap = new TypedTable<string, string>();
			DefaultValues = new TypedTable<string, string>();
			ConnectionKeyMap.Put("servername", "ServerName");
			ConnectionKeyMap.Put("port", "Port");
			ConnectionKeyMap.Put("user", "User");
			ConnectionKeyMap.Put("password", "Password");
			ConnectionKeyMap.Put("database", "Database");
			DefaultValues.Put("port", "3306");
			// Iterates a copy of the map's keys; keys that already have a default keep it, so port
			// stays "3306".
			ListCursor cursor = FileUtils.CopyMap(ConnectionKeyMap);
			while (cursor.HasNext())
			{
				string key = (string)cursor.Next();
				if (!SumXMinusY2Function.HashtableContainsKey(DefaultValues, key, 171, 'ð'))
				{
					DefaultValues.Put(key, "");
				}
			}
		}

		public string Load()
		{
			return FileUtils.DefaultIfEmpty(GetValue("servername"), "") as string;
		}

		public int GetOutputTemplate()
		{
			// Parses the port setting, falling back to 3306 when it is empty or not a number.
			return FileUtils.ParseIntOrDefault(GetValue("port"), 3306);
		}

		public string GetDefaultLocation()
		{
			return FileUtils.DefaultIfEmpty(GetValue("database"), "") as string;
		}

		public override string GetConnectionKind()
		{
			return "MySql.Data.MySqlClient";
		}

		public override string ResolveLocation(string password)
		{
			// Extra settings are trimmed and get a leading ';' when they are non-empty and lack
			// one, so "SslMode=None" becomes ";SslMode=None".
			string extra = EnumParser.TrimText(GetSettings(), 994, 1000);
			if (EncodeStream.GetStringLength(extra, 130, 181) > 0 && DotStuffedReader.CharAt(extra, 0, '\u0015', 5) != ';')
			{
				extra = PathAndCryptoSupport.JoinPaths(";", extra, 487, 448);
			}
			// When the password argument is empty, the value from GetSendFolder() is used instead.
			return "Server=" + Load() + ";port=" + GetOutputTemplate() + ";Database=" + GetDefaultLocation() + ";UID=" + GetUserName() + ";PWD=" + FileUtils.DefaultIfEmpty(password, GetSendFolder()) + extra;
		}

		public override bool IsMarkedValue(string value)
		{
			return value != null && TextHelper2.Matches(EnumParser.TrimText(value, 702, 695), "@@LAST_INSERT_ID", 637, 581);
		}

		public override string ComposeQuery(string table, string column)
		{
			return "SELECT LAST_INSERT_ID() AS id";
		}

		public override string GetDialect()
		{
			// Format pattern for quoting identifiers; with string.Format, orders becomes `orders`.
			return "`{0}`";
		}

		public override string EscapeValue(string name)
		{
			return (name != null ? TransferEventsBase.EncodeValue(name, 'c', 120) : null) as string;
		}

		protected override string MapKey(string key)
		{
			// Null or empty keys come back unchanged, mapped keys are translated ("servername"
			// becomes "ServerName"), and all other keys go to the base mapping.
			return FileUtils.IsNullOrEmpty(key) ? (key as string) : ((!SumXMinusY2Function.HashtableContainsKey(ConnectionKeyMap, key, 400, 'ǋ')) ? base.MapKey(key) : (ConnectionKeyMap.Get(key) as string));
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
