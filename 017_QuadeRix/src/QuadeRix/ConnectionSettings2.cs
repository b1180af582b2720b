/*
 * Holds the logon parameters of a connection as text buffers plus a few numbers and SNC flags, and
 * turns them into one space-separated KEY=value logon string. Each Set method writes one buffer
 * and passes on the return code of TextBuffer2.Set, and each Get method reads the buffer back.
 * BuildLogonList resets the caller's buffer and then walks the getters in a fixed order. It skips
 * empty text values, writes either SYSNR or the message-server keys depending on whether
 * MessageServer is empty, and adds the SNC keys only when SNC is on. Both constructors set
 * Language to "EN" and the SNC QOP to -1, the value that leaves SNC_QOP out.
 */
using System.Data.SqlTypes;
using MelmeTro;
using MelmeTro.BeldeVio;
namespace QuadeRix
{
	internal sealed class ConnectionSettings2 : EdiNodeBase
	{
		public const int ConnectionError = 432;

		public const string DefaultLanguage = "EN";

		/// <summary>
		/// SetConnectionType throws this code, written there as the literal 817.
		/// </summary>
		public const int InvalidTypeError = 817;

		/// <summary>
		/// These are the five connection type values, 0 to 4, and ConnectionType starts at
		/// TypeNone.
		/// </summary>
		public const int TypeNone = 0;

		public const int TypeSingle = 1;

		public const int TypeDouble = 2;

		public const int TypeTriple = 3;

		public const int TypeQuad = 4;

		internal int SystemNumber;

		internal int ConnectionType;

		/// <summary>
		/// Only BuildLogonList reads this flag; when it is true, SNC_MODE=1 and the SNC name keys
		/// are appended.
		/// </summary>
		private bool useSnc;

		/// <summary>
		/// A value of -1 means no SNC_QOP key is written, while any other value, 0 included, is
		/// written as a number.
		/// </summary>
		private int sncQop;

		/// <summary>
		/// Returns the length as EncodeStream.GetStringLength reports it; AppendValue and
		/// BuildLogonList treat 0 as "not set" and skip the key.
		/// </summary>
		public int GetLength(string value)
		{
			int result = EncodeStream.GetStringLength(value, 126, 73);
			return result;
		}

		/// <summary>
		/// Each text setting has its own TextBuffer2, created with the object, and Clone3 shares
		/// these instances with the clone.
		/// </summary>
		internal TextBuffer2 Client = new TextBuffer2();

		internal TextBuffer2 Destination = new TextBuffer2();

		internal TextBuffer2 GatewayHost = new TextBuffer2();

		internal TextBuffer2 GatewayService = new TextBuffer2();

		internal TextBuffer2 AppServerHost = new TextBuffer2();

		internal TextBuffer2 Password = new TextBuffer2();

		internal TextBuffer2 User = new TextBuffer2();

		internal TextBuffer2 Language = new TextBuffer2();

		internal TextBuffer2 AuxiliaryText = new TextBuffer2();

		internal TextBuffer2 MessageServer = new TextBuffer2();

		internal TextBuffer2 MessageService = new TextBuffer2();

		internal TextBuffer2 Group = new TextBuffer2();

		internal TextBuffer2 R3Name = new TextBuffer2();

		internal TextBuffer2 SncMyName = new TextBuffer2();

		internal TextBuffer2 SncPartnerName = new TextBuffer2();

		internal TextBuffer2 SncLibrary = new TextBuffer2();

		internal TextBuffer2 MySapSso2 = new TextBuffer2();

		/// <summary>
		/// Only Language gets a value here ("EN"); every other buffer keeps the state its field
		/// initializer gives it.
		/// </summary>
		public ConnectionSettings2()
		{
			SystemNumber = 0;
			Language.Set("EN");
			ConnectionType = 0;
			useSnc = false;
			sncQop = -1;
		}

		/// <summary>
		/// The four values go through TextBuffer2.Set and their return codes are dropped; all other
		/// defaults match the parameterless constructor.
		/// </summary>
		public ConnectionSettings2(string destination, string client, string user, string password)
		{
			Destination.Set(destination);
			Client.Set(client);
			User.Set(user);
			Password.Set(password);
			SystemNumber = 0;
			Language.Set("EN");
			ConnectionType = 0;
			useSnc = false;
			sncQop = -1;
		}

		public string GetClient()
		{
			string result = Client.GetText();
			return result;
		}

		public string GetDestination()
		{
			string result = Destination.GetText();
			return result;
		}

		/// <summary>
		/// Returns the GatewayHost buffer, which BuildLogonList writes as GWHOST.
		/// </summary>
		public string GetFrameworkLabel()
		{
			string result = GatewayHost.GetText();
			return result;
		}

		public string GetGatewayService()
		{
			string result = GatewayService.GetText();
			return result;
		}

		/// <summary>
		/// Returns the AppServerHost buffer, which BuildLogonList writes as ASHOST.
		/// </summary>
		public string GetLookupText()
		{
			string result = AppServerHost.GetText();
			return result;
		}

		public string GetPassword()
		{
			string result = Password.GetText();
			return result;
		}

		public int GetSystemNumber()
		{
			int result = SystemNumber;
			return result;
		}

		public string GetUser()
		{
			string result = User.GetText();
			return result;
		}

		public string GetLanguage()
		{
			string result = Language.GetText();
			return result;
		}

		public string GetAuxiliaryText()
		{
			string result = AuxiliaryText.GetText();
			return result;
		}

		public int GetConnectionType()
		{
			int result = ConnectionType;
			return result;
		}

		public string GetMessageServer()
		{
			string result = MessageServer.GetText();
			return result;
		}

		public string GetGroup()
		{
			string result = Group.GetText();
			return result;
		}

		public string GetR3Name()
		{
			string result = R3Name.GetText();
			return result;
		}

		public string GetSncMyName()
		{
			string result = SncMyName.GetText();
			return result;
		}

		public string GetSncPartnerName()
		{
			string result = SncPartnerName.GetText();
			return result;
		}

		public string GetSncLibrary()
		{
			string result = SncLibrary.GetText();
			return result;
		}

		public bool IsUseSnc()
		{
			bool result = useSnc;
			return result;
		}

		public int GetSncQop()
		{
			int result = sncQop;
			return result;
		}

		public string GetMessageService()
		{
			string result = MessageService.GetText();
			return result;
		}

		public string GetMySapSso2()
		{
			string result = MySapSso2.GetText();
			return result;
		}

		/// <summary>
		/// Returns whatever TextBuffer2.Set returns, and the other text setters below do the same.
		/// </summary>
		public int SetClient(string value)
		{
			int result = Client.Set(value);
			return result;
		}

		public int SetDestination(string value)
		{
			int result = Destination.Set(value);
			return result;
		}

		public int SetGatewayHost(string value)
		{
			int result = GatewayHost.Set(value);
			return result;
		}

		public int SetGatewayService(string value)
		{
			int result = GatewayService.Set(value);
			return result;
		}

		public int SetAppServerHost(string value)
		{
			int result = AppServerHost.Set(value);
			return result;
		}

		public int SetPassword(string value)
		{
			int result = Password.Set(value);
			return result;
		}

		/// <summary>
		/// Stores the value as given and always returns 0; BuildLogonList writes it as SYSNR only
		/// when no message server is set.
		/// </summary>
		public int SetSystemNumber(int value)
		{
			SystemNumber = value;
			int result = 0;
			return result;
		}

		public int SetUser(string value)
		{
			int result = User.Set(value);
			return result;
		}

		public int SetLanguage(string value)
		{
			int result = Language.Set(value);
			return result;
		}

		public int SetAuxiliaryText(string value)
		{
			int result = AuxiliaryText.Set(value);
			return result;
		}

		public int SetMessageServer(string value)
		{
			int result = MessageServer.Set(value);
			return result;
		}

		public int SetGroup(string value)
		{
			int result = Group.Set(value);
			return result;
		}

		public int SetR3Name(string value)
		{
			int result = R3Name.Set(value);
			return result;
		}

		public int SetUseSnc(bool value)
		{
			useSnc = value;
			int result = 0;
			return result;
		}

		/// <summary>
		/// Passing -1 restores the default, in which no SNC_QOP key is written.
		/// </summary>
		public int SetSncQop(int value)
		{
			sncQop = value;
			int result = 0;
			return result;
		}

		public int SetSncMyName(string value)
		{
			int result = SncMyName.Set(value);
			return result;
		}

		public int SetSncPartnerName(string value)
		{
			int result = SncPartnerName.Set(value);
			return result;
		}

		public int SetSncLibrary(string value)
		{
			int result = SncLibrary.Set(value);
			return result;
		}

		public int SetMessageService(string value)
		{
			int result = MessageService.Set(value);
			return result;
		}

		public int SetMySapSso2(string value)
		{
			int result = MySapSso2.Set(value);
			return result;
		}

		/// <summary>
		/// Stores the value and returns 0; BuildLogonList does not read ConnectionType and always
		/// writes TYPE=3.
		/// </summary>
		public int SetConnectionType(int value)
		{
			if (value < 0 && value > 4)
			{
				throw new ConnectionException(817, "Invalid connection type value.");
			}
			ConnectionType = value;
			int result = 0;
			return result;
		}

		/// <summary>
		/// Resets the logon and routing buffers and SystemNumber, and puts Language back to "EN".
		/// AuxiliaryText, ConnectionType, the SNC flag, the QOP and the SNC name buffers keep their
		/// values, and the method always returns 0.
		/// </summary>
		public int ClearAll()
		{
			Client.Reset();
			Destination.Reset();
			GatewayHost.Reset();
			GatewayService.Reset();
			AppServerHost.Reset();
			Password.Reset();
			SystemNumber = 0;
			User.Reset();
			MessageServer.Reset();
			MessageService.Reset();
			Group.Reset();
			R3Name.Reset();
			Language.Set("EN");
			MySapSso2.Reset();
			int result = 0;
			return result;
		}

		/// <summary>
		/// Writes a space, the key and '=', then hands the number to buffer.v. Unlike AppendValue
		/// it never skips, so a SystemNumber of 0 still gives SYSNR=0; it returns 0.
		/// </summary>
		private int AppendNumber(TextBuffer2 buffer, string key, int value)
		{
			int result = 0;
			buffer.Append(' ');
			buffer.Append(key);
			buffer.Append('=');
			buffer.v(value);
			int num = result;
			return num;
		}

		private int AppendValue(TextBuffer2 buffer, string key, string value)
		{
			int result = AppendValue(buffer, key, value, false);
			return result;
		}

		/// <summary>
		/// Appends nothing when GetLength is 0; otherwise it appends " KEY=value", with double
		/// quotes around the value when quoted is set. For example, key USER, value X and quoted
		/// give ' USER="X"'. It returns 0 either way.
		/// </summary>
		private int AppendValue(TextBuffer2 buffer, string key, string value, bool quoted)
		{
			int result = 0;
			int num;
			if (GetLength(value) == 0)
			{
				num = 0;
			}
			else
			{
				buffer.Append(' ');
				buffer.Append(key);
				buffer.Append('=');
				if (quoted)
				{
					buffer.Append('"');
				}
				buffer.Append(value);
				if (quoted)
				{
					buffer.Append('"');
				}
				num = result;
			}
			return num;
		}

		/// <summary>
		/// Builds the logon string without the SSO2 request, so a stored MYSAPSSO2 value is written
		/// instead of GETSSO2.
		/// </summary>
		public int BuildLogon(TextBuffer2 buffer)
		{
			int result = BuildLogonList(buffer, false);
			return result;
		}

		/// <summary>
		/// Builds for example "TYPE=3  CLIENT=100 USER="X" LANG=EN SYSNR=0" (two spaces after TYPE=3,
		/// since each pair adds its own leading space). The buffer is cleared first, and the method
		/// always returns 0.
		/// </summary>
		public int BuildLogonList(TextBuffer2 buffer, bool requestSso)
		{
			int num = 0;
			buffer.Reset();
			// Set after Reset replaces the content, and the trailing space here plus the leading
			// space of each pair gives the double space after TYPE=3.
			buffer.Set("TYPE=3 ");
			AppendValue(buffer, "CLIENT", GetClient());
			AppendValue(buffer, "USER", GetUser(), true);
			AppendValue(buffer, "PASSWD", GetPassword(), true);
			AppendValue(buffer, "LANG", GetLanguage());
			AppendValue(buffer, "DEST", GetDestination());
			AppendValue(buffer, "GWHOST", GetFrameworkLabel());
			AppendValue(buffer, "GWSERV", GetGatewayService());
			AppendValue(buffer, "ASHOST", GetLookupText());
			// When requestSso is set, GETSSO2=1 is written in place of the stored MYSAPSSO2 value;
			// otherwise MYSAPSSO2 appears only if it is non-empty.
			if (requestSso)
			{
				AppendValue(buffer, "GETSSO2", "1");
			}
			else
			{
				AppendValue(buffer, "MYSAPSSO2", GetMySapSso2());
			}
			// With MessageServer empty and SystemNumber 0, this writes " SYSNR=0". With
			// MessageServer "ms1" it writes " MSHOST=ms1", any non-empty R3NAME, a quoted GROUP
			// and MSSERV, and no SYSNR.
			if (GetLength(GetMessageServer()) == 0)
			{
				AppendNumber(buffer, "SYSNR", GetSystemNumber());
			}
			else
			{
				AppendValue(buffer, "MSHOST", GetMessageServer());
				AppendValue(buffer, "R3NAME", GetR3Name());
				AppendValue(buffer, "GROUP", GetGroup(), true);
				AppendValue(buffer, "MSSERV", GetMessageService());
			}
			if (IsUseSnc())
			{
				AppendNumber(buffer, "SNC_MODE", 1);
				// Only the default value -1 leaves SNC_QOP out.
				if (GetSncQop() != -1)
					AppendNumber(buffer, "SNC_QOP", GetSncQop());
				AppendValue(buffer, "SNC_MYNAME", GetSncMyName());
				AppendValue(buffer, "SNC_PARTNERNAME", GetSncPartnerName());
				AppendValue(buffer, "SNC_LIB", GetSncLibrary(), true);
			}
			return num;
		}

		/// <summary>
		/// Makes a shallow copy, so the clone shares every TextBuffer2 with this object and a Set
		/// on either changes both; only the int and bool fields are independent.
		/// </summary>
		public object Clone3()
		{
			object result = MemberwiseClone();
			return result;
		}
	}
}
