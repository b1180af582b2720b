using System;
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.EdifactportOps
{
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

		protected internal override int RetryCount()
		{
			return 0;
		}

		protected internal override void WriteEnvelopeOptions(bool value)
		{
			base.WriteEnvelopeOptions(value);
			if (!value)
			{
				// Separator options are written only when value is false; empty release and
				// repetition characters are left out entirely.
				EdifactConnection connection = iru as EdifactConnection;
				d.dn("DontUseUNA=" + connection.DontUseUna());
				if (!FileUtils.IsNullOrEmpty((connection as EdifactConnection).ReleaseChar()))
				{
					d.dn("ReleaseChar=" + (connection as EdifactConnection).ReleaseChar());
				}
				if (!FileUtils.IsNullOrEmpty(connection.RepetitionChar()))
				{
					d.dn("RepetitionChar=" + connection.RepetitionChar());
				}
			}
		}

		protected internal override string GetFileExtension()
		{
			// Automation mode 1 (EDI to XML) gives ".xml" and any other mode ".edi".
			return iru.GetAutomationMode() == 1 ? ".xml" : ".edi";
		}

		protected internal override string TransformFile(string payload)
		{
			return EdiAckBuilder.BuildInterchange(iru as EdifactConnection, payload) as string;
		}

		protected internal override bool ValidateInterchange(SolviTiaion4 payload)
		{
			return EdiAckBuilder.HasControlUci(payload);
		}

		protected internal override bool ValidateFunctionalGroup(SolviTiaion4 payload)
		{
			return EdiAckBuilder.HasValidAckMeta(payload);
		}

		protected internal override bool ValidateMessage(SolviTiaion4 payload)
		{
			return EdiAckBuilder.HasAckLoops(payload);
		}

		protected internal override TypedList<string> SplitMessages(SolviTiaion4 payload)
		{
			return EdiAckBuilder.BuildUciResults(payload) as TypedList<string>;
		}

		protected internal override TypedList<string> ExtractMessages(SolviTiaion4 payload)
		{
			return EdiAckBuilder.BuildUcfResults(payload) as TypedList<string>;
		}

		protected internal override string GetReceivedFileName()
		{
			string value;
			return (value = Y + ".rcv") as string;
		}

		protected internal override string AppendReceivedExtension(string payload, bool listing)
		{
			string value;
			return (value = payload + ".rcv") as string;
		}

		protected internal override TypedList<MimeMessage3> ParseMessages(MimeMessage3 transitNode, SolviTiaion4 edi_payload)
		{
			return EdiAckBuilder.BuildGroupedMessages(transitNode, edi_payload) as TypedList<MimeMessage3>;
		}

		protected internal override void SendTechnicalAck(string targetPath, string senderPath)
		{
			if (iru.GetAckMode() == 1)
			{
				// Splits the raw interchange on the data element separator; at least six elements
				// are needed, because indexes 2, 3 and 5 are read.
				string[] segments = FileUtils.SplitByString(iry, false, iru.GetDataElementSeparator()) as string[];
				if (segments.Length > 5)
				{
					// A trailing component separator is added before splitting, so a sender id
					// with no qualifier still gives a second, empty element and indexing [1] does
					// not fail.
					string[] sender = FileUtils.SplitByString(segments[2] + iru.GetComponentElementSeparator(), false, iru.GetComponentElementSeparator()) as string[];
					string[] recipient = FileUtils.SplitByString(segments[3] + iru.GetComponentElementSeparator(), false, iru.GetComponentElementSeparator()) as string[];
					string ack = EdiAckBuilder.BuildUnbSegment(sender[0], sender[1], recipient[0], recipient[1], segments[5], "18") as string;
					c(ack, xx().X(), targetPath, senderPath + "_Technical_ACK.xml");
				}
			}
		}

		protected internal override void SendInterchangeAcks(SolviTiaion4 interchange_payload, string targetPath, string senderPath)
		{
			EdifactConnection rnif_message_record = iru as EdifactConnection;
			string interchangeStatus = "0";
			TypedTable<string, string> elements = EdiAckBuilder.LoadSegments(interchange_payload, "/Interchange/Meta/", 2) as TypedTable<string, string>;
			string unb9 = FileUtils.DefaultIfEmpty(elements.Get("UNB9"), "0") as string;
			// Interchange element 9 of "2" asks for a technical ack even if the port does not; a
			// missing value counts as "0".
			if (rnif_message_record.TechnicalAckRequested() || (unb9 == "2"))
			{
				string[] array = EdiAckBuilder.ValidateInterchangeHeader(elements, rnif_message_record) as string[];
				o("Validating Interchange segment: " + array[1]);
				interchangeStatus = array[0];
				object obj = EdiAckBuilder.BuildUciElement(elements, array[0]);
				i = c(obj as string, xx().X(), targetPath, senderPath + "_Technical_ACK.xml");
				o("Route generated Interchange ACKs to Port: [" + rnif_message_record.GetRouteAcksToPort() + "] & MessageId=" + i);
			}
			// A functional ack is built only when the technical validation left the status at "0"
			// (no technical ack, or a status of "0"), and only if the port or element 9 ("1") asks
			// for it.
			if ((interchangeStatus == "0") && (rnif_message_record.AckRequested() || (unb9 == "1")))
			{
				TextBuilder buffer = new TextBuilder(1048576);
				string[] array = EdiAckBuilder.WriteAckTransaction(interchange_payload, rnif_message_record as EdifactConnection, elements as TypedTable<string, string>, buffer) as string[];
				o("Validating Functional Group segment: " + array[1]);
				// The buffer starts at 1 MB to hold the whole functional ack document.
				this.N = c(EdiHelpers.FormatAsString<object>(buffer, '\u0006', 64), xx().X(), targetPath, senderPath + "_Functional_ACK.xml");
				o("Route generated Functional ACKs to Port: [" + rnif_message_record.GetRouteAcksToPort() + "] & MessageId=" + this.N);
			}
		}

		protected internal override string[] GetMessageIds()
		{
			return new string[4]
			{
				"TacMessageId",
				Y,
				"FuncMessageId",
				this.N
			} as string[];
		}

		protected internal override string GetSchemaPath(string value)
		{
			return FileUtils.CombineRelativePath(value, "edifact_schemas") as string;
		}

		protected internal override string ResolveStandardVersion(string fld_format, string original)
		{
			bool flag = TextHelper2.Matches<string, string>(fld_format, "CONTRL", 112, 71);
			object obj;
			string version = (obj = original) as string;
			// A missing version falls back to "4.1" for CONTRL and "D97A" for everything else.
			if (FileUtils.IsNullOrEmpty((object)obj as string))
			{
				obj = (flag ? "4.1" : "D97A");
				o("Unknown EDI Standard Version, loading default: " + (obj as string));
			}
			else if (flag)
			{
				// For CONTRL, "41" becomes "4.1" and "D3" (any case) becomes "3.0"; other values
				// pass through unchanged.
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
