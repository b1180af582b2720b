using System;
using System.IO;
using QuadeRix;

namespace MelmeTro
{
	/// <summary>
	/// The send operation of an EDI port (X12, EDIFACT): translates each file of the send folder,
	/// EDI to XML or XML to EDI as the port's translation type says, into the receive folder. XML
	/// documents are enveloped first and leave a receipt in the pending folder while an ack is
	/// expected; received acks clear those receipts; received interchanges are split one document a
	/// transaction set and answered with acks written to the send folder of the RouteACKsToPort port.
	/// The subclass names the standard's envelope, acks and schemas.
	/// </summary>
	public abstract class SendFileBase : MelmeTro.PortOps.SendFileOpBase, IEventDispatchSink
	{
		protected internal ConnectionSettingsBase inbody;
		/// <summary>The raw interchange header segment (ISA or UNB) of a received file.</summary>
		protected internal string isaSegment;
		/// <summary>The interchange control number (ISA13 or UNB5) of the file translated.</summary>
		protected internal string controlNumber;
		protected internal string ta1MessageId;
		protected internal string funcAckMessageId;
		/// <summary>One entry a document written (a transaction set): its group and that group's set count.</summary>
		protected internal TypedList<GroupInfo> groupList;
		/// <summary>The files of the documents written, beside groupList.</summary>
		protected internal TypedList<string> groupFiles;
		protected internal int groupCount;
		internal XmlWriter2 translator;

		/// <summary>The translator's document type: 0 EDIFACT, 1 X12.</summary>
		protected internal abstract int GetFormatCode();
		protected internal abstract string GetFileExtension();
		/// <summary>Puts bare transaction sets of an XML document into an interchange envelope.</summary>
		protected internal abstract string ResolveSetting(string document);
		/// <summary>Whether the document is an interchange ack (TA1, CONTRL with UCI only).</summary>
		protected internal abstract bool CheckEnvelope(SolviTiaion4 document);
		/// <summary>Whether the document is a functional ack (997/999, CONTRL with loops).</summary>
		protected internal abstract bool IsInterchangeValid(SolviTiaion4 document);
		/// <summary>An interchange ack's results: control number, status, code, description.</summary>
		protected internal abstract TypedList<string> GetSegmentList(SolviTiaion4 document);
		/// <summary>A functional ack's results: control number, status, code, description.</summary>
		protected internal abstract TypedList<string> GetGroupSegments(SolviTiaion4 document);
		protected internal abstract string BuildReceiptFileName();
		/// <summary>The pending receipts an ack with this control number answers.</summary>
		protected internal abstract string FormatAckFileName(string controlNumber, bool interchangeAck);
		protected internal abstract TypedList<MimeMessage3> GetTransactionSet(MimeMessage3 message, SolviTiaion4 document);
		/// <summary>Rejects an interchange that could not be translated.</summary>
		protected internal abstract void RouteTa1Ack(string ackFolder, string fileName);
		protected internal abstract void ProcessInterchangeEnvelope(SolviTiaion4 document, string ackFolder, string fileName);
		protected internal abstract string[] GetAckReferences();
		protected internal abstract string GetSchemaPath(string path);
		protected internal abstract string NormalizeStandardVersion(string transaction, string version);

		/// <summary>Whether the document is of the standard's ack message at all.</summary>
		protected internal virtual bool ValidateInterchange(SolviTiaion4 document)
		{
			return true;
		}

		/// <summary>Sets the translator's options; toXml when the port reads EDI.</summary>
		protected internal virtual void WriteEnvelopeOptions(bool toXml)
		{
			translator.SetSuffix(toXml ? inbody.GetXmlSuffix() : inbody.GetEdiSuffix());
			if (toXml)
			{
				translator.GetConfigValue("UseXMLComments=" + inbody.GetPortId());
				translator.GetConfigValue("JsonUseId=" + inbody.GetJsonUseId());
				return;
			}
			SetOption("ElementDelimiter", inbody.GetDataElementSeparator());
			SetOption("ComponentDelimiter", inbody.GetComponentElementSeparator());
			SetOption("SegmentDelimiter", inbody.Save());
		}

		protected override int RunOperation(MimeMessage3 message, string[] attachments)
		{
			inbody = (ConnectionSettingsBase)portInfo;
			Port2 port = inbody;
			isaSegment = controlNumber = ta1MessageId = funcAckMessageId = null;
			groupList = new TypedList<GroupInfo>();
			groupFiles = new TypedList<string>();
			groupCount = 0;
			bool toXml = inbody.GetAutomationMode() == 1;
			string source = FileUtils.ReadAllText(message.GetSourcePath());
			string fileName = FileUtils.GetFileNameWithoutExtension(context, message.GetFileName());
			string ackFolder = port.GetSentSubfolder();
			bool routed = !FileUtils.IsNullOrEmpty(inbody.GetRouteAcksToPort());
			translator = new XmlWriter2(this, this);
			translator.SetOutputFormat(GetFormatCode());
			translator.SetIndent(toXml ? 0 : 1);
			translator.SetEncoding(FileUtils.DefaultIfEmpty(port.GetValue("encoding"), "utf-8"));
			WriteEnvelopeOptions(toXml);
			SolviTiaion4 document = null;
			if (toXml)
			{
				int start = source.IndexOf(GetFormatCode() == 1 ? "ISA" : "UNB");
				int end = start < 0 ? -1 : source.IndexOf(inbody.Save(), start);
				isaSegment = start < 0 ? "" : end > start ? source.Substring(start, end - start) : source.Substring(start);
			}
			else
			{
				source = ResolveSetting(source);
				document = Parse(source);
				ReadGroups(document, null);
			}
			Log("Translating [" + message.GetFileName() + "] " + (toXml ? "to XML." : "from XML."));
			try
			{
				translator.SetInputData(source);
				translator.Run();
			}
			catch (Exception ex)
			{
				if (toXml && routed)
				{
					RouteTa1Ack(ackFolder, fileName);
				}
				throw new RSBException("SendFile", "Unable to translate [" + message.GetFileName() + "]: " + FileUtils.ExceptionMessage(ex), ex);
			}
			MimeMessage3 output = new MimeMessage3(message.GetMessageId());
			output.SetFileName(fileName + GetFileExtension());
			output.SetBodyBytes(System.Text.Encoding.GetEncoding(translator.GetEncoding()).GetBytes(translator.GetOutput()));
			if (!toXml)
			{
				output.SaveWithRawOption(port.GetReceiveFolder(), port.IsMessageFormat());
				// An ack is awaited for everything but an ack: the receipt holds the message id.
				if ((inbody.GetAckMode() == 1 || inbody.GetFileMode() == 1) && !IsAck(document))
				{
					FileUtils.EnsureDirectory(port.GetPendingFolder());
					File.WriteAllText(FileUtils.CombineRelativePath(port.GetPendingFolder(), BuildReceiptFileName()), message.GetMessageId());
				}
				return 2;
			}
			document = Parse(translator.GetOutput());
			if (IsAck(document))
			{
				bool interchangeAck = CheckEnvelope(document);
				TypedList<string> results = interchangeAck ? GetSegmentList(document) : GetGroupSegments(document);
				output.SaveWithRawOption(port.GetReceiveFolder(), port.IsMessageFormat());
				if (results.CountItems() > 0)
				{
					MatchReceipts(FormatAckFileName(results.PeekAt(0), interchangeAck), results);
				}
				return 2;
			}
			TypedList<MimeMessage3> documents = GetTransactionSet(output, document);
			for (int i = 0; i < documents.CountItems(); i++)
			{
				MimeMessage3 part = documents.PeekAt(i);
				part.SaveWithRawOption(port.GetReceiveFolder(), false);
				groupFiles.Add(part.GetSourcePath());
				ReadGroups(documents.CountItems() > 1 ? Parse(LoadGroup(part.GetSourcePath())) : document, part);
			}
			if (routed)
			{
				ProcessInterchangeEnvelope(document, ackFolder, fileName);
			}
			else
			{
				Log("No port to route acknowledgments to.");
			}
			return 2;
		}

		protected override string[] GetExtraOutputs(MimeMessage3 message, int cm)
		{
			return GetAckReferences();
		}

		protected internal void Log(string message)
		{
			WriteLog(message);
		}

		protected internal Port2 GetRoutePort()
		{
			return Port2.GetPort(profileName, inbody.GetRouteAcksToPort());
		}

		/// <summary>Writes an ack document into the folder (a copy into copyFolder) and gives its message id.</summary>
		protected internal string SendMessage(string content, string folder, string copyFolder, string fileName)
		{
			MimeMessage3 ack = new MimeMessage3(MimeMessage3.GenerateMessageId(inbody.GetRouteAcksToPort()));
			ack.SetFileName(fileName);
			ack.SetBodyBytes(FileUtils.GetUtf8Bytes(content));
			ack.SaveWithCompanion(folder, copyFolder, false);
			return ack.GetMessageId();
		}

		protected internal SolviTiaion4 Parse(string xml)
		{
			SolviTiaion4 document = new SolviTiaion4();
			document.SetKey(xml);
			return document;
		}

		protected internal string LoadGroup(string file)
		{
			return FileUtils.ReadAllText(file);
		}

		private bool IsAck(SolviTiaion4 document)
		{
			return ValidateInterchange(document) && (CheckEnvelope(document) || IsInterchangeValid(document));
		}

		private void SetOption(string name, string value)
		{
			if (!FileUtils.IsNullOrEmpty(value))
			{
				translator.GetConfigValue(name + "=" + value);
			}
		}

		/// <summary>
		/// Takes the interchange control number of the document and its groups: with no part, each
		/// group of the document once; with a part (one transaction set), the group of that part
		/// ("1" outside any group), counting the sets of each group.
		/// </summary>
		private void ReadGroups(SolviTiaion4 document, MimeMessage3 part)
		{
			string tag = GetFormatCode() == 1 ? "GS06" : "UNG5";
			controlNumber = X12Interchange.ReadInterchangeMeta(document).Get(GetFormatCode() == 1 ? "ISA13" : "UNB5");
			for (int i = 1; part == null && document.PathExists("/Interchange/FunctionalGroup[" + i + "]/"); i++)
			{
				groupList.Add(NewGroup(ReadValue(document, "/Interchange/FunctionalGroup[" + i + "]/Meta/" + tag), "1"));
			}
			if (part == null)
			{
				return;
			}
			string id = document.PathExists("/Interchange/FunctionalGroup/") ? ReadValue(document, "/Interchange/FunctionalGroup/Meta/" + tag) : "1";
			int count = 1;
			foreach (GroupInfo group in groupList)
			{
				count += group.Id == id ? 1 : 0;
			}
			groupCount += count == 1 ? 1 : 0;
			groupList.Add(NewGroup(id, "" + count));
			foreach (GroupInfo group in groupList)
			{
				if (group.Id == id)
				{
					group.IncludedCount = group.AcceptedCount = "" + count;
				}
			}
		}

		private static string ReadValue(SolviTiaion4 document, string path)
		{
			document.SetTarget(path);
			return document.GetRemark();
		}

		private static GroupInfo NewGroup(string id, string count)
		{
			GroupInfo group = new GroupInfo();
			group.Id = id;
			group.IncludedCount = group.AcceptedCount = count;
			return group;
		}

		/// <summary>An ack answers the pending receipts it names: they are logged with its result and removed.</summary>
		private void MatchReceipts(string pattern, TypedList<string> results)
		{
			string folder = ((Port2)inbody).GetPendingFolder();
			string[] receipts = Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : new string[0];
			string result = string.Join(" ", (string[])results.ToArray(typeof(string)));
			foreach (string receipt in receipts)
			{
				Log("Acknowledgment for message [" + FileUtils.ReadAllText(receipt) + "]: " + result);
				File.Delete(receipt);
			}
			if (receipts.Length == 0)
			{
				Log("No pending message for acknowledgment: " + result);
			}
		}

		private bool LoadSchemas(string folder, string transaction)
		{
			string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*" + transaction + "*") : new string[0];
			foreach (string file in files)
			{
				translator.SaveSchema(file);
			}
			return files.Length > 0;
		}

		/// <summary>A transaction set no schema is loaded for: the port's schemas first, then the ones the server ships.</summary>
		void IEventDispatchSink.OnTransactionStart(string transaction, string version)
		{
			if (!LoadSchemas(inbody.DataDirectory(), transaction))
			{
				LoadSchemas(FileUtils.CombineRelativePath(GetSchemaPath(context.MapPath("~/")), NormalizeStandardVersion(transaction, version)), transaction);
			}
		}

		void IEventDispatchSink.OnSegmentError(int code, string message)
		{
			Log("Translation warning " + code + ": " + message);
		}

		void IEventDispatchSink.OnElementRead(int code, string message, int segmentNumber, string segmentTag, string technicalError, string segmentError, string elementError, int position)
		{
			Log("Validation error " + code + " in segment " + segmentTag + " (" + segmentNumber + "): " + message);
		}

		void IEventDispatchSink.OnInterchangeStart(string name, string type, int code, string value) { }
		void IEventDispatchSink.OnInterchangeEnd(string name, string type, string value) { }
		void IEventDispatchSink.OnBatchComplete() { }
		void IEventDispatchSink.OnGroupStart(string name, string type, int code, string value) { }
		void IEventDispatchSink.OnGroupEnd(string name, string type, string value, string description) { }
		void IEventDispatchSink.OnTransactionEnd(string name, string type, string value) { }
		void IEventDispatchSink.OnSegmentStart(string name, string type, string value) { }
		void IEventDispatchSink.OnLoopStart(string text) { }
		void IEventDispatchSink.OnSegmentEnd(string name, string type, string value, string description) { }
	}
}
