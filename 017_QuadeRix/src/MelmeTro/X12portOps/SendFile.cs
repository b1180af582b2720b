/*
 * Specializes a base send operation for X12 interchanges: it supplies the format code, an
 * extension picked by automation mode, and hands envelope checks, error lists and transaction-set
 * writing to X12Interchange. After a file arrives, ProcessInterchangeEnvelope may send a TA1
 * acknowledgement, then, if the interchange status is still "A" and a functional ack is expected,
 * builds one 997/999 entry per group and sends them together. The message ids of those sends are
 * kept in fields and returned by GetAckReferences.
 */
using System;
using QuadeRix;
using MelmeTro;

namespace MelmeTro.X12portOps {
  public class SendFile : SendFileBase, RSBOperation
  {

	  public override string Info()
	  {
          return base.Info();
	  }

	  public override void Exec(RSBContext c) {
		  base.Exec(c);
	  }

		protected internal override int GetFormatCode()
		{
		  return 1;
		}

		protected internal override string GetFileExtension()
		{
		  // Mode 1 gives ".xml", mode 2 gives ".x12", and any other value gives ".edi".
		  switch (inbody.GetAutomationMode())
		  {
			  case 1:
				  return ".xml";
			  case 2:
				  return ".x12";
			  default:
				  return ".edi";
		  }
		}

	  protected internal override string ResolveSetting(String DocType)
	  {
		  return X12Interchange.WrapTransactions((X12Settings)inbody, DocType) as string;
	  }

	  protected internal override bool CheckEnvelope(SolviTiaion4 c)
	  {
		 return X12Interchange.HasTa101(c);
	  }

	  protected internal override bool IsInterchangeValid(SolviTiaion4 c)
	  {
		  return X12Interchange.HasFaGroupCode(c);
	  }

	  protected internal override TypedList<string> GetSegmentList(SolviTiaion4 c)
	  {
		  return X12Interchange.GetTa1Errors(c) as TypedList<string>;
	  }

	  protected internal override TypedList<string> GetGroupSegments(SolviTiaion4 c)
	  {
		  return X12Interchange.GetFunctionalGroupErrors(c) as TypedList<string>;
	  }

	  protected internal override string BuildReceiptFileName()
	  {
		  // Joins the control number and the first group's Id, so "000123" and "45" give
		  // "000123-45.rcv"; groupList needs at least one entry.
		  String lname = String.Format("{0}-{1}.rcv", controlNumber, groupList.PeekAt(0).Id);

		  return lname;
	  }

	  protected internal override string FormatAckFileName(string prefix, bool useprefix)
	  {
		  // With useprefix the wildcard follows the prefix ("ABC-*.rcv"), otherwise it precedes it
		  // ("*-ABC.rcv").
		  return (useprefix)? prefix+"-*.rcv" : "*-"+prefix+".rcv";
	  }

	  protected internal override TypedList<MimeMessage3> GetTransactionSet(MimeMessage3 m, SolviTiaion4 c)
	  {
		  return X12Interchange.WriteTransactionSets(m, c);
	  }

	protected internal override void RouteTa1Ack(string path_ACK_FILE, string path_X12_FILE)
	  {
			string[] isaElements = FileUtils.SplitByString(isaSegment, false, inbody.GetDataElementSeparator());

			// More than 15 elements ensures indexes 9, 10, 13 and 14 exist; a TA1 goes out when
			// ack mode is 1 or element 14 parses as true.
			if (isaElements.Length > 15 && (inbody.GetAckMode() == 1 || FileUtils.ParseBool(isaElements[14], false)))
			{
				string stt = "R";
				// The TA1 built here always carries status "R".
				SendMessage(X12Interchange.BuildTa1Segment(FileUtils.DefaultIfEmpty(controlNumber, isaElements[13]), isaElements[9], isaElements[10], stt, "024"), GetRoutePort().GetSendFolder(), path_ACK_FILE, path_X12_FILE + "_TA1_ACK.xml");
			}
	  }


	protected internal override void ProcessInterchangeEnvelope(SolviTiaion4 inf, string path_ACK_FILE, string path_X12_FILE)
	{
		X12Settings settings = (X12Settings)inbody;
		String stt = "A";
		TypedTable<string, string> segmentInfo = X12Interchange.ReadInterchangeMeta(inf);

		// With ack mode 0 the TA1 depends on the ISA14 flag; when no TA1 is built, stt stays "A"
		// and functional acks may still follow.
		if (inbody.GetAckMode() == 1 || (inbody.GetAckMode() == 0 && FileUtils.ParseBool(segmentInfo.Get("ISA14"), false)))
		{
		  // Element 0 becomes the TA1 status, element 1 is passed on to BuildTa1Segment, and
		  // element 2 is only logged.
		  string[] ISAValue = X12Interchange.ValidateInterchangeHeader(settings, segmentInfo);
		  stt = ISAValue[0];
		  string InterchangeSchema = ISAValue[1];
		  Log("Validating Interchange segment: " + ISAValue[2]);
		  string LocalAck = X12Interchange.BuildTa1Segment(controlNumber, segmentInfo.Get("ISA09"), segmentInfo.Get("ISA10"), stt, InterchangeSchema);
		  ta1MessageId = SendMessage(LocalAck, GetRoutePort().GetSendFolder(), path_ACK_FILE, path_X12_FILE + "_TA1_ACK.xml");

		  Log("Route generated TA1 ACKs to Port: [" + inbody.GetRouteAcksToPort() + "] & MessageId=" + ta1MessageId);

		}

		// A non-"A" TA1 status skips functional acks entirely.
		if (stt == "A" && settings.FunctionalAckExpected())
		{
		  TextBuilder standardAck = new TextBuilder(4096);
			string ackType = settings.FunctionalAckType();
			string GSData = "", separator = "";
			String ackResponse = "A";

		  // The loop ends after the first group that fails validation, so a rejected group is the
		  // last entry; groupList and groupFiles are read by the same index and must line up.
		  for (int i = 0; i < groupFiles.CountItems() && ackResponse == "A"; i ++)
		  {
				 GroupInfo group = groupList.PeekAt(i);
				 // Metadata is re-read only when the Id differs from the previous entry;
				 // consecutive entries with the same Id reuse segmentInfo and ackResponse.
				 if (group.Id != GSData)
				 {
					// The first group uses the inf passed in; later groups are reparsed from their
					// own file only when groupCount exceeds 1.
					if (groupCount > 1 && GSData.Length > 0)
					{
						  inf = Parse(LoadGroup(groupFiles.PeekAt(i)));
					}

					segmentInfo = X12Interchange.ReadFunctionalGroupMeta(inf);
					string FGvalue = X12Interchange.ValidateSenderReceiver(settings, segmentInfo);
					if (FileUtils.IsNullOrEmpty(FGvalue))
					{
						ackResponse = "A";
						FGvalue = "Success";
					}
					else
					{
						ackResponse = "R";
					}

					Log("Validating Functional Group segment: " + FGvalue);
					GSData = group.Id;
				 }

				  // The separator is empty before the first entry, so entries are joined with no
				  // leading separator.
				  standardAck.Append(separator);
				  // i + 1 makes the entry's sequence number 1-based.
				  standardAck.Append(X12Interchange.BuildAck997(ackType, i + 1, segmentInfo.Get("GS01"), group.Id, group.IncludedCount, group.AcceptedCount, ackResponse));
				  separator = FileUtils.ValueSeparator;
			}

			// Cuts at the last underscore, so "997_ACK" becomes "997" for the file name.
			ackType = TextCodec.Substring(ackType, 0, ackType.LastIndexOf('_'));
			funcAckMessageId = SendMessage(standardAck.ToString(), GetRoutePort().GetSendFolder(), path_ACK_FILE, path_X12_FILE + "_" + ackType + "_ACK.xml");
		  Log("Route generated 997/999 ACKs to Port: [" + inbody.GetRouteAcksToPort() + "] & MessageId=" + funcAckMessageId);

		}


	}

	protected internal override String[] GetAckReferences()
	{
		// Name/value pairs; an id stays unset when its ack was not sent.
		return new String[] {"TA1MessageId", ta1MessageId, "FuncMessageId", funcAckMessageId};
	}

	protected internal override String GetSchemaPath(string path)
	{
		return FileUtils.CombineRelativePath(path, "x12_schemas");
	}

	protected internal override String NormalizeStandardVersion(String ackType, String EDIStandard)
	{
		String version = EDIStandard;

		if (FileUtils.IsNullOrEmpty(version))
		{

			// An empty version defaults to "00501" for 999 acks and "00401" otherwise.
			version = ackType == "999"? "00501":"00401";

			Log("Unknown EDI Standard Version, loading default: " + version);

		} else if (version.Length > 5)
		{
			// Longer values keep five characters, so "004010" becomes "00401".
			version = version.Substring(0, 5);

		}

		return version;
	}
  }
}
