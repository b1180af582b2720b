using System.Collections;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	/// <summary>
	/// Settings for one X12 port: the ISA and GS envelope values of the partner agreement, stored
	/// under lower-case keys and read back through the accessors below (their names are the ones
	/// X12Interchange, SendFile and CreateTestFiles call, element by element).
	/// </summary>
	public class X12Settings : ConnectionSettingsBase
	{
		/// <summary>
		/// Maps lower-case keys to the display names MapKey returns; keys not listed here fall
		/// through to the base class mapping.
		/// </summary>
		public static TypedTable<string, string> FieldNames;

		/// <summary>
		/// Values AddMissing fills in on load and before save, so a stored port always carries
		/// every key.
		/// </summary>
		public static TypedTable<string, string> Defaults;

		static X12Settings()
		{
			X12Settings.FieldNames = new TypedTable<string, string>();
			X12Settings.Defaults = new TypedTable<string, string>();
			X12Settings.FieldNames.Put("isaauthorizationqualifier", "ISAAuthorizationQualifier");
			X12Settings.FieldNames.Put("isaauthorization", "ISAAuthorization");
			X12Settings.FieldNames.Put("isasecurityqualifier", "ISASecurityQualifier");
			X12Settings.FieldNames.Put("isasecurity", "ISASecurity");
			X12Settings.FieldNames.Put("isasenderidqualifier", "ISASenderIdQualifier");
			X12Settings.FieldNames.Put("isasenderid", "ISASenderId");
			X12Settings.FieldNames.Put("isareceiveridqualifier", "ISAReceiverIdQualifier");
			X12Settings.FieldNames.Put("isareceiverid", "ISAReceiverId");
			X12Settings.FieldNames.Put("isacontrolstandardsid", "ISAControlStandardsId");
			X12Settings.FieldNames.Put("isacontrolversion", "ISAControlVersion");
			X12Settings.FieldNames.Put("isausageindicator", "ISAUsageIndicator");
			X12Settings.FieldNames.Put("gssenderid", "GSSenderId");
			X12Settings.FieldNames.Put("gsreceiverid", "GSReceiverId");
			X12Settings.FieldNames.Put("gsresponsibleagency", "GSResponsibleAgency");
			X12Settings.FieldNames.Put("gsversion", "GSVersion");
			X12Settings.FieldNames.Put("ta1expected", "TA1Expected");
			X12Settings.FieldNames.Put("functionalackexpected", "FunctionalAckExpected");
			X12Settings.FieldNames.Put("functionalacktype", "FunctionalAckType");
			X12Settings.Defaults.Put("translationtype", "X12ToXML");
			X12Settings.Defaults.Put("isaauthorizationqualifier", "00");
			X12Settings.Defaults.Put("isasecurityqualifier", "00");
			X12Settings.Defaults.Put("isacontrolstandardsid", "U");
			X12Settings.Defaults.Put("isacontrolversion", "00401");
			X12Settings.Defaults.Put("isausageindicator", "P");
			X12Settings.Defaults.Put("gsresponsibleagency", "X");
			X12Settings.Defaults.Put("gsversion", "004010");
			X12Settings.Defaults.Put("functionalackexpected", "False");
			X12Settings.Defaults.Put("functionalacktype", "997_4010");
			X12Settings.Defaults.Put("dataelementseparator", "*");
			X12Settings.Defaults.Put("componentelementseparator", ">");
			object cursor = FileUtils.CopyMap<string, string>(X12Settings.FieldNames);
			while (((ListCursor)cursor).HasNext())
			{
				object key = (string)((ListCursor)cursor).Next();
				if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(X12Settings.Defaults, (string)key, 542, 'Ʌ'))
				{
					X12Settings.Defaults.Put((string)key, "");
				}
			}
		}

		public X12Settings(string dataDirectory, string portId)
			: base(dataDirectory, portId)
		{
			SetPortType("X12");
		}

		/// <summary>ISA01.</summary>
		public new string DataDirectory()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isaauthorizationqualifier"), "00") as string;
		}

		/// <summary>ISA02.</summary>
		public new string Save()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isaauthorization"), "") as string;
		}

		/// <summary>ISA03.</summary>
		public string IsaSecurityQualifier()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isasecurityqualifier"), "00") as string;
		}

		/// <summary>ISA04.</summary>
		public new string GetSentFolder()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isasecurity"), "") as string;
		}

		/// <summary>ISA05.</summary>
		public new string GetDataElementSeparator()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isasenderidqualifier"), "") as string;
		}

		/// <summary>ISA06.</summary>
		public new string GetXmlSuffix()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isasenderid"), "") as string;
		}

		/// <summary>ISA07.</summary>
		public string IsaReceiverIdQualifier()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isareceiveridqualifier"), "") as string;
		}

		/// <summary>ISA08.</summary>
		public new string GetRouteAcksToPort()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isareceiverid"), "") as string;
		}

		/// <summary>ISA09, the interchange date (yyMMdd), taken now.</summary>
		public new string GetPortType()
		{
			return FlexibleDateTime.Create().FormatWith("yyMMdd");
		}

		/// <summary>ISA10, the interchange time (HHmm), taken now.</summary>
		public new string GetPendingInfoFolder()
		{
			return FlexibleDateTime.Create().FormatWith("HHmm");
		}

		/// <summary>ISA11.</summary>
		public string IsaControlStandardsId()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isacontrolstandardsid"), "U") as string;
		}

		/// <summary>ISA12.</summary>
		public string IsaControlVersion()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isacontrolversion"), "00401") as string;
		}

		/// <summary>
		/// ISA13, the next interchange control number of the port: eight zeros joined before it, cut to the last nine characters.
		/// </summary>
		public new string GetSettings()
		{
			object padded = Profile.ToStringOf<object, object>("00000000", this.GetPrimaryPort(), 604, 593);
			return TextCodec.TailOfString((string)padded, EncodeStream.GetStringLength<string>((string)padded, 972, 1019) - 9) as string;
		}

		/// <summary>ISA14, "1" when a TA1 is requested on every interchange, else "0".</summary>
		public new string GetPendingFolder()
		{
			return (GetAckMode() == 1) ? "1" : "0";
		}

		/// <summary>ISA15.</summary>
		public new string GetSendFolder()
		{
			return FileUtils.DefaultIfEmpty(GetValue("isausageindicator"), "P") as string;
		}

		/// <summary>GS02.</summary>
		public new string GetReceiveFolder()
		{
			return FileUtils.DefaultIfEmpty(GetValue("gssenderid"), "") as string;
		}

		/// <summary>GS03.</summary>
		public new string GetSentSubfolder()
		{
			return FileUtils.DefaultIfEmpty(GetValue("gsreceiverid"), "") as string;
		}

		/// <summary>GS04, the group date (yyyyMMdd), taken now.</summary>
		public string GsDateFormatted()
		{
			return FlexibleDateTime.Create().FormatWith("yyyyMMdd");
		}

		/// <summary>GS05, the group time (HHmm), taken now.</summary>
		public string GsTimeFormatted()
		{
			return FlexibleDateTime.Create().FormatWith("HHmm");
		}

		/// <summary>GS06, the next group control number of the port.</summary>
		public string ResolveGroupId()
		{
			return Profile.ToStringOf<object, object>("", this.GetSecondaryPort(), 115, 126) as string;
		}

		/// <summary>GS07.</summary>
		public string GsResponsibleAgency()
		{
			return FileUtils.DefaultIfEmpty(GetValue("gsresponsibleagency"), "X") as string;
		}

		/// <summary>GS08.</summary>
		public string GsGroupIdentifierCode()
		{
			return FileUtils.DefaultIfEmpty(GetValue("gsversion"), "004010") as string;
		}

		public bool FunctionalAckExpected()
		{
			return FileUtils.ParseBool(GetValue("functionalackexpected"), false);
		}

		/// <summary>
		/// The acknowledgment transaction to build: "997_4010", "997_5010" or "999_5010".
		/// </summary>
		public string FunctionalAckType()
		{
			return FileUtils.DefaultIfEmpty(GetValue("functionalacktype"), "997_4010") as string;
		}

		public override int GetAutomationMode()
		{
			string translationType;
			// Only x12toxml (1) and xmltox12 (2) are accepted, as for the EDIFACT port.
			if (TextHelper2.Matches<string, string>(translationType = TransferEventsBase.EncodeValue<string>(FileUtils.DefaultIfEmpty(GetValue("translationtype"), "X12ToXML"), 'Π', 955) as string, "x12toxml", 773, 818))
			{
				return 1;
			}
			if (!TextHelper2.Matches<string, string>(translationType, "xmltox12", 651, 700))
			{
				throw new BusException("Unknown Translation Type: " + (translationType as string));
			}
			return 2;
		}

		/// <summary>
		/// TA1 handling: "always" gives 1, "never" 2, anything else 0 (a TA1 only when ISA14 asks
		/// for one); SendFile reads the three values.
		/// </summary>
		public override int GetAckMode()
		{
			return ParseRouteMode(GetValue("ta1expected"));
		}

		public override int GetFileMode()
		{
			return (!FunctionalAckExpected()) ? 2 : 1;
		}

		protected internal override string GetDefaultUserName()
		{
			return "ISAInterchangeControlNumber";
		}

		protected internal override string GetDefaultPassword()
		{
			return "GSGroupControlNumber";
		}

		protected override string MapKey(string input)
		{
			object result;
			if (FileUtils.IsNullOrEmpty(input))
			{
				result = input;
			}
			else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(X12Settings.FieldNames, input, 905, 'ϒ'))
			{
				result = X12Settings.FieldNames.Get(input);
			}
			else
			{
				result = base.MapKey(input);
			}
			return result as string;
		}

		protected override void OnCreated()
		{
			SetValue("segmentterminator", "~");
			base.OnCreated();
		}

		protected override void PrepareSave()
		{
			AddMissing(X12Settings.Defaults);
			base.PrepareSave();
		}

		protected override void OnLoaded()
		{
			AddMissing(X12Settings.Defaults);
			base.OnLoaded();
		}
	}
}
