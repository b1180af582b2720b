/*
 * Holds EDIFACT port settings on top of ConnectionSettingsBase, read and written through GetValue
 * and SetValue under lowercase keys. The static constructor fills FieldNames, which MapKey uses to
 * turn a lowercase key into its cased name. It also fills Defaults with explicit values, plus an
 * empty string for each FieldNames key that lacks one. AddMissing receives Defaults on load and
 * before save. Most accessors read one key and pass it through DefaultIfEmpty with a fallback,
 * while AckCode and the ack and file modes combine the boolean flags. The date accessors pick a
 * four- or two-digit year from the value GetPortId returns.
 */
using System;
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms;
using MelmeTro.RnifportOps;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	public class EdifactConnection : ConnectionSettingsBase
	{
		/// <summary>
		/// Maps lowercase setting keys to the cased names MapKey returns. Every key here also gets
		/// an entry in Defaults.
		/// </summary>
		public static TypedTable<string, string> FieldNames;

		/// <summary>
		/// translationtype, dataelementseparator and componentelementseparator get defaults here
		/// even though they are absent from FieldNames.
		/// </summary>
		public static TypedTable<string, string> Defaults;

		static EdifactConnection()
		{
			EdifactConnection.FieldNames = new TypedTable<string, string>();
			EdifactConnection.Defaults = new TypedTable<string, string>();
			EdifactConnection.FieldNames.Put("releasechar", "ReleaseChar");
			EdifactConnection.FieldNames.Put("repetitionchar", "RepetitionChar");
			EdifactConnection.FieldNames.Put("dontuseuna", "DontUseUNA");
			EdifactConnection.FieldNames.Put("unbsyntaxidentifier", "UNBSyntaxIdentifier");
			EdifactConnection.FieldNames.Put("unbsyntaxversion", "UNBSyntaxVersion");
			EdifactConnection.FieldNames.Put("unbserviceversionnumber", "UNBServiceVersionNumber");
			EdifactConnection.FieldNames.Put("unbcharacterencoding", "UNBCharacterEncoding");
			EdifactConnection.FieldNames.Put("unbsenderidentifier", "UNBSenderIdentifier");
			EdifactConnection.FieldNames.Put("unbsendercodequalifier", "UNBSenderCodeQualifier");
			EdifactConnection.FieldNames.Put("unbreverseroutingaddress", "UNBReverseRoutingAddress");
			EdifactConnection.FieldNames.Put("unbsenderinternalidentifier", "UNBSenderInternalIdentifier");
			EdifactConnection.FieldNames.Put("unbsenderinternalsubidentifier", "UNBSenderInternalSubIdentifier");
			EdifactConnection.FieldNames.Put("unbrecipientidentifier", "UNBRecipientIdentifier");
			EdifactConnection.FieldNames.Put("unbrecipientcodequalifier", "UNBRecipientCodeQualifier");
			EdifactConnection.FieldNames.Put("unbroutingaddress", "UNBRoutingAddress");
			EdifactConnection.FieldNames.Put("unbrecipientinternalidentifier", "UNBRecipientInternalIdentifier");
			EdifactConnection.FieldNames.Put("unbrecipientinternalsubidentifier", "UNBRecipientInternalSubIdentifier");
			EdifactConnection.FieldNames.Put("unbrecipientpassword", "UNBRecipientPassword");
			EdifactConnection.FieldNames.Put("unbrecipientpasswordqualifier", "UNBRecipientPasswordQualifier");
			EdifactConnection.FieldNames.Put("unbapplicationreferenceid", "UNBApplicationReferenceID");
			EdifactConnection.FieldNames.Put("unbprocessingprioritycode", "UNBProcessingPriorityCode");
			EdifactConnection.FieldNames.Put("unbacknowledgmentrequest", "UNBAcknowledgmentRequest");
			EdifactConnection.FieldNames.Put("unbcommunicationagreement", "UNBCommunicationAgreement");
			EdifactConnection.FieldNames.Put("unbtestindicator", "UNBTestIndicator");
			EdifactConnection.FieldNames.Put("ungsenderidentifier", "UNGSenderIdentifier");
			EdifactConnection.FieldNames.Put("ungrecipientidentifier", "UNGRecipientIdentifier");
			EdifactConnection.FieldNames.Put("technicalacknowledgmentrequest", "TechnicalAcknowledgmentRequest");
			EdifactConnection.FieldNames.Put("useblankfornoack", "UseBlankForNoAck");
			EdifactConnection.Defaults.Put("translationtype", "EDIToXML");
			EdifactConnection.Defaults.Put("unbsyntaxidentifier", "UNOB");
			EdifactConnection.Defaults.Put("unbsyntaxversion", "1");
			EdifactConnection.Defaults.Put("unbacknowledgmentrequest", "False");
			EdifactConnection.Defaults.Put("technicalacknowledgmentrequest", "False");
			EdifactConnection.Defaults.Put("dataelementseparator", "+");
			EdifactConnection.Defaults.Put("componentelementseparator", ":");
			EdifactConnection.Defaults.Put("releasechar", "?");
			EdifactConnection.Defaults.Put("repetitionchar", "*");
			// Walks FieldNames through the cursor from CopyMap and adds an empty default for each
			// key not already in Defaults. For example, releasechar keeps "?" while
			// unbsenderidentifier gets "".
			object cursor = FileUtils.CopyMap<string, string>(EdifactConnection.FieldNames);
			while (((ListCursor)cursor).HasNext())
			{
				object key = (string)((ListCursor)cursor).Next();
				if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(EdifactConnection.Defaults, (string)key, 542, 'Ʌ'))
				{
					EdifactConnection.Defaults.Put((string)key, "");
				}
			}
		}

		public EdifactConnection(string portId, string dataDirectory)
			: base(portId, dataDirectory)
		{
			// The port type is set right after the base constructor runs.
			SetPortType("EDIFACT");
		}

		public string ReleaseChar()
		{
			string value;
			// Falls back to an empty string. SendFile forwards the release character to the
			// translator only when this is non-empty.
			return (value = FileUtils.DefaultIfEmpty(GetValue("releasechar"), "")) as string;
		}

		public string RepetitionChar()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("repetitionchar"), "")) as string;
		}

		public bool DontUseUna()
		{
			// ParseBool gets false as its fallback, the same as the "False"-style defaults of the
			// other request flags.
			return FileUtils.ParseBool(GetValue("dontuseuna"), false);
		}

		public string GetSendFolder()
		{
			string value;
			// Reads unbsyntaxidentifier with the fallback "UNOB", which matches its entry in
			// Defaults.
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbsyntaxidentifier"), "UNOB")) as string;
		}

		public string GetPortId()
		{
			string value;
			// Reads unbsyntaxversion with the fallback "1". InterchangeDate and GroupDate test
			// this value against "4".
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbsyntaxversion"), "1")) as string;
		}

		public string GetSettingsCursor()
		{
			return FileUtils.DefaultIfEmpty(GetValue("unbserviceversionnumber"), "") as string;
		}

		public string GetJsonUseId()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbcharacterencoding"), "")) as string;
		}

		public string Load()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbsenderidentifier"), "")) as string;
		}

		public string GetEdiSuffix()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbsendercodequalifier"), "")) as string;
		}

		public string GetPendingFolder()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbreverseroutingaddress"), "")) as string;
		}

		public string GetSettings()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbsenderinternalidentifier"), "")) as string;
		}

		public string SenderInternalSubIdentifier()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbsenderinternalsubidentifier"), "")) as string;
		}

		public string GetDataElementSeparator()
		{
			string value;
			// Reads the unbrecipientidentifier key. SendFile.RouteTa1Ack splits the ISA segment on
			// the value returned here.
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbrecipientidentifier"), "")) as string;
		}

		public string GetXmlSuffix()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbrecipientcodequalifier"), "")) as string;
		}

		public string GetPendingInfoFolder()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbroutingaddress"), "")) as string;
		}

		public string RecipientInternalIdentifier()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbrecipientinternalidentifier"), "")) as string;
		}

		public string RecipientInternalSubIdentifier()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbrecipientinternalsubidentifier"), "")) as string;
		}

		public string InterchangeDate()
		{
			string value;
			// A syntax version matching "4" selects yyyyMMdd and any other selects yyMMdd, so the
			// default version "1" gives a six-digit date.
			return (value = FlexibleDateTime.Create().FormatWith((!TextHelper2.Matches<string, string>(GetPortId(), "4", 889, 846)) ? "yyMMdd" : "yyyyMMdd")) as string;
		}

		public string InterchangeTime()
		{
			string value;
			// Hours and minutes of the current time, so 14:05 gives "1405".
			return (value = FlexibleDateTime.Create().FormatWith("HHmm")) as string;
		}

		public virtual string PaddedControlNumber()
		{
			// Combines the "00000000" pad with GetPrimaryPort through ToStringOf. The result and
			// its length minus 9 then go to TailOfString.
			object padded = Profile.ToStringOf<object, object>("00000000", this.GetPrimaryPort(), 604, 593);
			return TextCodec.TailOfString((string)padded, EncodeStream.GetStringLength<string>((string)padded, 972, 1019) - 9) as string;
		}

		public string RecipientPassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("unbrecipientpassword"), "") as string;
		}

		public string RecipientPasswordQualifier()
		{
			// The qualifier is returned only when a recipient password is set. Without a password
			// it is empty even if a qualifier is stored.
			return (string)((!FileUtils.IsNullOrEmpty(this.RecipientPassword())) ? FileUtils.DefaultIfEmpty(GetValue("unbrecipientpasswordqualifier"), "") : "");
		}

		public string ApplicationReferenceId()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbapplicationreferenceid"), "")) as string;
		}

		public string ProcessingPriorityCode()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("unbprocessingprioritycode"), "")) as string;
		}

		public string AckCode()
		{
			// "1" when an acknowledgment is requested; otherwise "2" when a technical one is;
			// otherwise "0", unless UseBlankForNoAck holds, which gives "". Because that flag
			// falls back to true, no requests and no flag give "".
			return this.AckRequested() ? "1" : (TechnicalAckRequested() ? "2" : (!UseBlankForNoAck() ? "0" : ""));
		}

		public string CommunicationAgreement()
		{
			return FileUtils.DefaultIfEmpty(GetValue("unbcommunicationagreement"), "") as string;
		}

		public string TestIndicator()
		{
			return FileUtils.DefaultIfEmpty(GetValue("unbtestindicator"), "") as string;
		}

		public string GroupSenderIdentifier()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("ungsenderidentifier"), "")) as string;
		}

		public string GroupRecipientIdentifier()
		{
			string value;
			return (value = FileUtils.DefaultIfEmpty(GetValue("ungrecipientidentifier"), "")) as string;
		}

		public string GroupDate()
		{
			return FlexibleDateTime.Create().FormatWith((!TextHelper2.Matches<string, string>(GetPortId(), "4", 223, 232)) ? "yyMMdd" : "yyyyMMdd") as string;
		}

		public string GroupTime()
		{
			string value;
			return (value = FlexibleDateTime.Create().FormatWith("HHmm")) as string;
		}

		public virtual string PaddedGroupNumber()
		{
			return Profile.ToStringOf<object, object>("", this.GetSecondaryPort(), 115, 126) as string;
		}

		public bool TechnicalAckRequested()
		{
			return FileUtils.ParseBool(GetValue("technicalacknowledgmentrequest"), false);
		}

		public bool AckRequested()
		{
			return FileUtils.ParseBool(GetValue("unbacknowledgmentrequest"), false);
		}

		private bool UseBlankForNoAck()
		{
			// true is the fallback here, unlike the other flags, so AckCode stays blank unless
			// this is stored as a false value.
			return FileUtils.ParseBool(GetValue("useblankfornoack"), true);
		}

		public override int GetAutomationMode()
		{
			string translationType;
			// translationtype falls back to "EDIToXML" and is passed through EncodeValue. The
			// result is compared with "editoxml" for mode 1 and then "xmltoedi" for mode 2. Any
			// other value throws BusException, which also surfaces through
			// SendFile.GetFileExtension.
			if (TextHelper2.Matches<string, string>(translationType = TransferEventsBase.EncodeValue<string>(FileUtils.DefaultIfEmpty(GetValue("translationtype"), "EDIToXML"), 'Π', 955) as string, "editoxml", 773, 818))
			{
				return 1;
			}
			if (!TextHelper2.Matches<string, string>(translationType, "xmltoedi", 651, 700))
			{
				throw new BusException("Unknown Translation Type: " + (translationType as string));
			}
			return 2;
		}

		public override int GetAckMode()
		{
			// Returns 1 when a technical acknowledgment is requested and 2 otherwise.
			// SendFile.RouteTa1Ack acts only on 1.
			return (!TechnicalAckRequested()) ? 2 : 1;
		}

		public override int GetFileMode()
		{
			// Returns 1 when an acknowledgment is requested and 2 otherwise.
			return (!AckRequested()) ? 2 : 1;
		}

		protected internal override string GetDefaultUserName()
		{
			string value;
			return (value = "UNBInterchangeControlNumber") as string;
		}

		public override string GetTestFolder()
		{
			// Replaces FileInfoWrapper.d in the base test folder with the encoded translation
			// type, which falls back to "EDIToXML".
			return TransferPump.ReplaceText<string, string, string>(base.GetTestFolder(), FileInfoWrapper.d, TransferEventsBase.EncodeValue<string>(FileUtils.DefaultIfEmpty(GetValue("translationtype"), "EDIToXML"), 'ˈ', 723), '˝', '˖') as string;
		}

		protected override string MapKey(string input)
		{
			object result;
			// Null or empty input is returned unchanged. Keys found in FieldNames map to their
			// cased name, for example "releasechar" to "ReleaseChar", and all other keys go to the
			// base mapping.
			if (FileUtils.IsNullOrEmpty(input))
			{
				result = input;
			}
			else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(EdifactConnection.FieldNames, input, 905, 'ϒ'))
			{
				result = EdifactConnection.FieldNames.Get(input);
			}
			else
			{
				result = base.MapKey(input);
			}
			return result as string;
		}

		protected override void OnCreated()
		{
			// The segment terminator is stored as an apostrophe before base.OnCreated runs, so it
			// is present when the base hook executes.
			SetValue("segmentterminator", "'");
			base.OnCreated();
		}

		protected override void PrepareSave()
		{
			// Defaults is passed to AddMissing before base.PrepareSave, so that merge happens
			// ahead of the base save step.
			AddMissing(EdifactConnection.Defaults);
			base.PrepareSave();
		}

		protected override void OnLoaded()
		{
			// The same Defaults merge runs on load, before base.OnLoaded.
			AddMissing(EdifactConnection.Defaults);
			base.OnLoaded();
		}
	}
}
