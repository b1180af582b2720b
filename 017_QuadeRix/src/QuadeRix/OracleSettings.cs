/*
 * Describes an Oracle port. The static constructor fills KeyNames, which maps each lowercase
 * setting key to its stored name, and Defaults, which holds a value for each of those keys. Typed
 * getters read single settings. ResolveLocation joins host, port, SID or service name, user and
 * password into an Oracle Data Source connection string. Defaults is passed to AddMissing when
 * settings load and before they are saved.
 */
using System.Collections;
using MelmeTro;
using MelmeTro.includes;
using MelmeTro.RnifportOps;

namespace QuadeRix
{
	/// <summary>
	/// Oracle connection settings.
	/// </summary>
	public class OracleSettings : RssConnector
	{
		public static TypedTable<string, string> KeyNames;
		public static TypedTable<string, string> Defaults;
		static OracleSettings()
		{
			KeyNames = new TypedTable<string, string>();
			Defaults = new TypedTable<string, string>();
			KeyNames.Put("user", "User");
			KeyNames.Put("password", "Password");
			KeyNames.Put("connectiontype", "ConnectionType");
			KeyNames.Put("role", "Role");
			KeyNames.Put("host", "Host");
			KeyNames.Put("port", "Port");
			KeyNames.Put("sid", "SID");
			KeyNames.Put("servername", "ServerName");
			KeyNames.Put("networkalias", "NetworkAlias");
			KeyNames.Put("connectidentifier", "ConnectIdentifier");
			KeyNames.Put("ldapserver", "LDAPServer");
			KeyNames.Put("content", "Content");
			KeyNames.Put("dbserver", "DBServer");
			Defaults.Put("connectiontype", "Basic-SID");
			Defaults.Put("role", "Default");
			Defaults.Put("port", "1521");
			Defaults.Put("sid", "orcl");
			// Each KeyNames key without an explicit default gets an empty one, so after this loop
			// Defaults covers all thirteen keys: host maps to "" while port keeps "1521".
			ListCursor keys = FileUtils.CopyMap<string, string>(KeyNames) as ListCursor;
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(Defaults, key, 108, '7'))
				{
					Defaults.Put(key, "");
				}
			}
		}

		public OracleSettings(string a, string f) : base(a, f)
		{
			SetPortType("Oracle");
		}

		public string ConnectionType()
		{
			return FileUtils.DefaultIfEmpty(GetValue("connectiontype"), "");
		}

		public string GetDefaultLocation()
		{
			return FileUtils.DefaultIfEmpty(GetValue("role"), "");
		}

		public string Save()
		{
			return FileUtils.DefaultIfEmpty(GetValue("host"), "");
		}

		/// <summary>
		/// Returns the port setting as a number with 0 as the fallback, and the default entry gives
		/// 1521.
		/// </summary>
		public int GetPortType()
		{
			return FileUtils.ParseIntOrDefault(GetValue("port"), 0);
		}

		public string GetPendingInfoFolder()
		{
			return FileUtils.DefaultIfEmpty(GetValue("sid"), "");
		}

		public string Load()
		{
			return FileUtils.DefaultIfEmpty(GetValue("servername"), "");
		}

		public string GetOutputTemplate()
		{
			return FileUtils.DefaultIfEmpty(GetValue("networkalias"), "");
		}

		public string GetSentSubfolder()
		{
			return FileUtils.DefaultIfEmpty(GetValue("connectidentifier"), "");
		}

		public string LdapServer()
		{
			return FileUtils.DefaultIfEmpty(GetValue("ldapserver"), "");
		}

		public string Content()
		{
			return FileUtils.DefaultIfEmpty(GetValue("content"), "");
		}

		public string DbServer()
		{
			return FileUtils.DefaultIfEmpty(GetValue("dbserver"), "");
		}

		public override string GetConnectionKind()
		{
			return "Oracle.DataAccess.Client";
		}

		public override string ResolveLocation(string a)
		{
			string connectionType = TransferEventsBase.EncodeValue<string>(ConnectionType(), '\u0361', 890);
			string other = EnumParser.TrimText<string>(GetSettings(), 85, 95);
			// If the trimmed extra options from GetSettings are non-empty and do not already start
			// with ';', a ';' is put in front so they append as a separate option, e.g.
			// "Pooling=false" becomes ";Pooling=false".
			if (EncodeStream.GetStringLength<string>(other, 487, 464) > 0 && DotStuffedReader.CharAt<string>(other, 0, '\u025d', 589) != ';')
			{
				other = PathAndCryptoSupport.JoinPaths<string, string>(";", other, 726, 753);
			}

			// The argument becomes the Password value, and when it is empty the value from
			// GetSendFolder is used instead.
			a = FileUtils.DefaultIfEmpty(a, GetSendFolder());
			string dataSource = as2PortSettingsForm_rst.ConcatArgsAsString(new object[] {
				"Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=", Save(),
				")(PORT=", GetPortType(), "))(CONNECT_DATA=" }, 706, '\u0281');

			// Only connection type basic-servername uses SERVICE_NAME with the servername setting,
			// and any other value uses SID. With host db1, port 1521, sid orcl and user scott, the
			// result starts "Data
			// Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=db1)(PORT=1521))(CONNECT_DATA=(SID=orcl)));User
			// Id=scott".
			if (TextHelper2.Matches<string, string>(connectionType, "basic-servername", 977, 998))
				dataSource = ReceiveFile.ConcatStrings<string, string, string, string>(dataSource, "(SERVICE_NAME=", Load(), ")", '\u01dc', 504);
			else
				dataSource = ReceiveFile.ConcatStrings<string, string, string, string>(dataSource, "(SID=", GetPendingInfoFolder(), ")", '\u0014', 48);

			dataSource = string.Concat(dataSource, "));User Id=", GetUserName(), ";Password=", a);

			// A role of SYSDBA, in any letter case, adds the DBA Privilege option.
			if (FileUtils.EqualsIgnoreCase(GetDefaultLocation(), "SYSDBA"))
			{
				dataSource = string.Concat(dataSource, ";DBA Privilege=SYSDBA");
			}

			return string.Concat(dataSource, other);
		}

		public override string ComposeQuery(string a, string f)
		{
			// Builds a query that reads the CurrVal of a sequence from sys.dual under the alias
			// id, with the sequence name taken from a through TailOfString.
			return TransferPump.ReplaceText<string, string, string>("SELECT ", TextCodec.TailOfString(a, 2), ".CurrVal AS id FROM sys.dual", '\u00e0', '\u00eb');
		}

		public override string GetDialect()
		{
			return "{0}";
		}

		public override string EscapeValue(string a)
		{
			return a != null ? TransferEventsBase.EncodeValue<string>(a, '\u021c', 519)
				: null;
		}

		public override string GetNullValue()
		{
			return EnumParser.TrimText<string>(GetUserName(), 326, 335);
		}

		public override char GetMarkerChar()
		{
			// A colon is the prefix Oracle uses for named bind parameters.
			return ':';
		}

		protected override string MapKey(string a)
		{
			// Null or empty keys pass through unchanged, known keys map to their stored names (sid
			// to SID), and any other key goes to the base mapping.
			return FileUtils.IsNullOrEmpty(a) ? a : SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(KeyNames, a, 816, '\u036b')
				? KeyNames.Get(a) : base.MapKey(a);
		}

		protected override void PrepareSave()
		{
			AddMissing(Defaults);
			base.PrepareSave();
		}

		protected override void OnLoaded()
		{
			AddMissing(Defaults);
			base.OnLoaded();
		}
	}
}
