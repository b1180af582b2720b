/*
 * Specialises SendFileBase for EDIFACT ports. Most hooks either forward to the base class or
 * delegate to EdiAckBuilder, and port settings come from inbody cast to EdifactConnection.
 * WriteEnvelopeOptions passes UNA-related settings to translator. ProcessInterchangeEnvelope reads
 * UNB meta elements from the parsed interchange and may send a technical ACK and then a functional
 * ACK. It stores their message ids in ta1MessageId and funcAckMessageId, and GetAckReferences
 * later returns those fields. Receipt and ACK file names append ".rcv" to controlNumber or to the
 * given name.
 */
using System;
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.EdifactportOps
{
	/// <summary>
	/// Several hooks cast inbody to EdifactConnection with as and use the result without a null
	/// check, so they expect that connection type.
	/// </summary>
	public class SendFile : SendFileBase, RSBOperation
	{
		public override string Info()
		{
			return base.Info() as string;
		}

		public override void Exec(RSBContext rsbContext)
		{
			base.Exec(rsbContext);
		}

		protected internal override int GetFormatCode()
		{
			return 0;
		}

		protected internal override void WriteEnvelopeOptions(bool value)
		{
			base.WriteEnvelopeOptions(value);
			// The EDIFACT settings are forwarded only when value is false. Each goes to
			// translator.GetConfigValue as a "Name=value" string, and ReleaseChar and
			// RepetitionChar go only when non-empty; for example, a stored release char "?" gives
			// "ReleaseChar=?".
			if (!value)
			{
				EdifactConnection connection = inbody as EdifactConnection;
				translator.GetConfigValue("DontUseUNA=" + connection.DontUseUna());
				if (!FileUtils.IsNullOrEmpty((connection as EdifactConnection).ReleaseChar()))
				{
					translator.GetConfigValue("ReleaseChar=" + (connection as EdifactConnection).ReleaseChar());
				}
				if (!FileUtils.IsNullOrEmpty(connection.RepetitionChar()))
				{
					translator.GetConfigValue("RepetitionChar=" + connection.RepetitionChar());
				}
			}
		}

		protected internal override string GetFileExtension()
		{
			// Automation mode 1 (translation type matching "editoxml") gives ".xml" and every
			// other returned mode gives ".edi". An unknown translation type makes
			// GetAutomationMode throw before any extension is chosen.
			return inbody.GetAutomationMode() == 1 ? ".xml" : ".edi";
		}

		protected internal override string ResolveSetting(string payload)
		{
			return EdiAckBuilder.BuildInterchange(inbody as EdifactConnection, payload) as string;
		}

		protected internal override bool ValidateInterchange(SolviTiaion4 payload)
		{
			return EdiAckBuilder.HasControlUci(payload);
		}

		protected internal override bool CheckEnvelope(SolviTiaion4 payload)
		{
			return EdiAckBuilder.HasValidAckMeta(payload);
		}

		protected internal override bool IsInterchangeValid(SolviTiaion4 payload)
		{
			return EdiAckBuilder.HasAckLoops(payload);
		}

		protected internal override TypedList<string> GetSegmentList(SolviTiaion4 payload)
		{
			return EdiAckBuilder.BuildUciResults(payload) as TypedList<string>;
		}

		protected internal override TypedList<string> GetGroupSegments(SolviTiaion4 payload)
		{
			return EdiAckBuilder.BuildUcfResults(payload) as TypedList<string>;
		}

		protected internal override string BuildReceiptFileName()
		{
			string value;
			// The receipt name is controlNumber followed by ".rcv", so a control number
			// "000000123" gives "000000123.rcv".
			return (value = controlNumber + ".rcv") as string;
		}

		protected internal override string FormatAckFileName(string payload, bool listing)
		{
			string value;
			return (value = payload + ".rcv") as string;
		}

		protected internal override TypedList<MimeMessage3> GetTransactionSet(MimeMessage3 transitNode, SolviTiaion4 edi_payload)
		{
			return EdiAckBuilder.BuildGroupedMessages(transitNode, edi_payload) as TypedList<MimeMessage3>;
		}

		protected internal override void RouteTa1Ack(string targetPath, string senderPath)
		{
			// This runs only when GetAckMode returns 1, which EdifactConnection does when a
			// technical acknowledgment is requested.
			if (inbody.GetAckMode() == 1)
			{
				string[] segments = FileUtils.SplitByString(isaSegment, false, inbody.GetDataElementSeparator()) as string[];
				// isaSegment is split on the value of GetDataElementSeparator, and fields 2, 3 and
				// 5 are read, so at least six fields are needed. A component separator is appended
				// to fields 2 and 3 before they are split again. Indexes 0 and 1 of each result
				// then go to BuildUnbSegment together with field 5 and "18".
				if (segments.Length > 5)
				{
					string[] sender = FileUtils.SplitByString(segments[2] + inbody.GetComponentElementSeparator(), false, inbody.GetComponentElementSeparator()) as string[];
					string[] recipient = FileUtils.SplitByString(segments[3] + inbody.GetComponentElementSeparator(), false, inbody.GetComponentElementSeparator()) as string[];
					string ack = EdiAckBuilder.BuildUnbSegment(sender[0], sender[1], recipient[0], recipient[1], segments[5], "18") as string;
					SendMessage(ack, GetRoutePort().GetSendFolder(), targetPath, senderPath + "_Technical_ACK.xml");
				}
			}
		}

		protected internal override void ProcessInterchangeEnvelope(SolviTiaion4 interchange_payload, string targetPath, string senderPath)
		{
			EdifactConnection rnif_message_record = inbody as EdifactConnection;
			// The status starts at "0" so the functional ACK step can still run when no technical
			// ACK is built. Otherwise it takes element 0 of the ValidateInterchangeHeader result.
			string interchangeStatus = "0";
			TypedTable<string, string> elements = EdiAckBuilder.LoadSegments(interchange_payload, "/Interchange/Meta/", 2) as TypedTable<string, string>;
			// UNB9 falls back to "0". A value of "2" forces the technical ACK and "1" enables the
			// functional ACK, even when the port flags are off.
			string unb9 = FileUtils.DefaultIfEmpty(elements.Get("UNB9"), "0") as string;
			if (rnif_message_record.TechnicalAckRequested() || (unb9 == "2"))
			{
				string[] array = EdiAckBuilder.ValidateInterchangeHeader(elements, rnif_message_record) as string[];
				Log("Validating Interchange segment: " + array[1]);
				interchangeStatus = array[0];
				object obj = EdiAckBuilder.BuildUciElement(elements, array[0]);
				ta1MessageId = SendMessage(obj as string, GetRoutePort().GetSendFolder(), targetPath, senderPath + "_Technical_ACK.xml");
				Log("Route generated Interchange ACKs to Port: [" + rnif_message_record.GetRouteAcksToPort() + "] & MessageId=" + ta1MessageId);
			}
			// A non-"0" status from header validation suppresses the functional ACK, even when one
			// was requested.
			if ((interchangeStatus == "0") && (rnif_message_record.AckRequested() || (unb9 == "1")))
			{
				// WriteAckTransaction writes the ACK into this buffer, which starts at 1048576,
				// and its returned array holds the validation text at index 1. The buffer is then
				// formatted into a string and sent.
				TextBuilder buffer = new TextBuilder(1048576);
				string[] array = EdiAckBuilder.WriteAckTransaction(interchange_payload, rnif_message_record as EdifactConnection, elements as TypedTable<string, string>, buffer) as string[];
				Log("Validating Functional Group segment: " + array[1]);
				funcAckMessageId = SendMessage(EdiHelpers.FormatAsString<object>(buffer, '\u0006', 64), GetRoutePort().GetSendFolder(), targetPath, senderPath + "_Functional_ACK.xml");
				Log("Route generated Functional ACKs to Port: [" + rnif_message_record.GetRouteAcksToPort() + "] & MessageId=" + funcAckMessageId);
			}
		}

		protected internal override string[] GetAckReferences()
		{
			// Pairs each label with its id. The ids are those last assigned by
			// ProcessInterchangeEnvelope, or the fields' earlier values if a step did not run.
			return new string[4]
			{
				"TacMessageId",
				ta1MessageId,
				"FuncMessageId",
				funcAckMessageId
			} as string[];
		}

		protected internal override string GetSchemaPath(string value)
		{
			return FileUtils.CombineRelativePath(value, "edifact_schemas") as string;
		}

		protected internal override string NormalizeStandardVersion(string fld_format, string original)
		{
			// flag is true for a CONTRL format. An empty original falls back to "4.1" for CONTRL
			// or "D97A" otherwise. For CONTRL, a version matching "41" becomes "4.1" and "D3"
			// (ignoring case) becomes "3.0", and any other value is returned unchanged.
			bool flag = TextHelper2.Matches<string, string>(fld_format, "CONTRL", 112, 71);
			object obj;
			string version = (obj = original) as string;
			if (FileUtils.IsNullOrEmpty(obj as string))
			{
				obj = (flag ? "4.1" : "D97A");
				Log("Unknown EDI Standard Version, loading default: " + (obj as string));
			}
			else if (flag)
			{
				if (TextHelper2.Matches<string, string>(version, "41", 486, 465))
				{
					obj = "4.1";
				}
				else if (TextCodec.EqualsIgnoreCase(version, "D3"))
				{
					obj = "3.0";
				}
			}
			return obj as string;
		}
	}
}
