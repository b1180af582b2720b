using System;
using System.Collections;
using MelmeTro;
using SX = System.Xml;

namespace QuadeRix
{
	/// <summary>
	/// An in-situ (interoperability) test case: parses the InSituTestRequest XML for the local
	/// participant, keeps the test log, and writes the status (.sts) and upload (.uld) files of
	/// its instructions into the "out" folder of the in-situ directory as the AS2 operations
	/// report their exchanges (the IScopeWriter events).
	/// </summary>
	internal sealed class InSituTestRequestParser : IScopeWriter
	{
		public const int AlwaysRequirement = 1;
		public const int WhenFailedRequirement = 2;
		public const int OptionalRequirement = 3;
		public const int TransportKind = 1;
		public const int PayloadKind = 2;

		private SX.XmlDocument document;
		private string participantId = "";
		private string dataDirectory = "";
		private string fileName = "";
		private string originator = "", recipientId = "", as2From = "", as2To = "";
		private string endpointUrl = "", protocol = "";
		private bool chunked, compressed, signed, encrypted, as2Restart, tls;
		private string encryptionAlgorithm = "", hashAlgorithm = "";
		private string encryptionCertificate, signingCertificate, mdnSigningCertificate;
		private bool mdnSigned, mdnRequested, mdnSync, asyncMdn, reliable;
		private PartList attachments = new PartList();
		private ArrayList contentTypes = new ArrayList();
		private SendPlan payloadSendPlan, mdnSendPlan;
		private ReceivePlan payloadReceivePlan, mdnReceivePlan;
		private Instruction evaluateInstruction;
		public Instruction acknowledgeInstruction;
		private bool isOriginator, isRecipient;
		private RSBContext context;
		private int partIndex, partCount = 1;
		private string log = "";

		public InSituTestRequestParser(RSBContext context, string id, string dataDirectory, string fileName)
		{
			this.context = context;
			ParseTestRequest(id, dataDirectory, fileName);
		}

		public string GetRecipientId() { return recipientId; }
		public string GetTransportUrl() { return originator; }
		public string GetHeaderSource() { return as2From; }
		public string GetAs2To() { return as2To; }
		public bool IsOriginatorLocal() { return isOriginator; }
		public string GetUrl() { return endpointUrl; }
		public string GetEncryptionCertificate() { return encryptionCertificate; }
		public string GetSigningCertificate() { return signingCertificate; }
		public string GetOutputFileName() { return fileName; }
		public bool IsSigned() { return signed; }
		public bool IsEncrypted() { return encrypted; }
		public bool IsCompressed() { return compressed; }
		public bool IsAs2Restart() { return as2Restart; }
		public bool IsChunkedTransfer() { return chunked; }
		/// <summary>The payload files of the test, the first one first.</summary>
		public PartList GetHeaders() { return attachments; }
		/// <summary>Whether the test checks reliability (resending) or AS2 restart.</summary>
		public bool NeedsMdn() { return reliable || as2Restart; }
		/// <summary>Whether an MDN is requested.</summary>
		public bool IsMdnSync() { return mdnRequested; }
		public bool IsMdnSigned() { return mdnSigned; }
		/// <summary>Whether the MDN is synchronous.</summary>
		public bool IsMdnEnabled() { return mdnSync; }
		public bool IsAsyncMdn() { return asyncMdn; }
		public string GetHashAlgorithm() { return hashAlgorithm; }
		public string GetSymmetricAlgorithm() { return encryptionAlgorithm; }
		public Instruction GetEvaluateInstruction() { return evaluateInstruction; }
		/// <summary>The instructions for sending the payload.</summary>
		public SendPlan GetSendInstruction() { return payloadSendPlan; }

		private string GetOldPath() { return FileUtils.CombineRelativePath(dataDirectory, "old"); }
		private string GetOutPath() { return FileUtils.CombineRelativePath(dataDirectory, "out"); }
		private string GetPayloadPath() { return FileUtils.CombineRelativePath(dataDirectory, "payload"); }

		public void AppendLog(string text)
		{
			log += "[" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff") + "] " + text + "\r\n";
		}

		public void WriteInSituLog()
		{
			try
			{
				As2Connector.SendTextContent(context, FileUtils.CombineRelativePath(dataDirectory, "insitulog"), log, true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>The element at a path of local names and 1-based "[n]" child positions; null when absent.</summary>
		private SX.XmlElement Find(string path)
		{
			SX.XmlNode node = document;
			foreach (string segment in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int n = segment.StartsWith("[") ? int.Parse(segment.Trim('[', ']')) : 0;
				SX.XmlNode found = null;
				foreach (SX.XmlNode child in node == null ? new ArrayList() as IEnumerable : node.ChildNodes)
				{
					if (child is SX.XmlElement && (n > 0 ? --n == 0 : child.LocalName == segment))
					{
						found = child;
						break;
					}
				}
				node = found;
			}
			return node as SX.XmlElement;
		}

		private string GetAttribute(string path, string name)
		{
			SX.XmlElement element = Find(path);
			if (element != null)
				foreach (SX.XmlAttribute attribute in element.Attributes)
					if (attribute.LocalName == name)
						return attribute.Value;
			return "";
		}

		private int ChildCount(string path)
		{
			int count = 0;
			SX.XmlElement element = Find(path);
			if (element != null)
				foreach (SX.XmlNode child in element.ChildNodes)
					if (child is SX.XmlElement)
						count++;
			return count;
		}

		private string NameOf(string path)
		{
			SX.XmlElement element = Find(path);
			return element == null ? "" : element.LocalName;
		}

		private static bool Flag(string value)
		{
			return FileUtils.ParseBool(value, false);
		}

		private Instruction ParseInstruction(string path)
		{
			try
			{
				if (GetAttribute(path, "ParticipantID") != participantId)
					return null;
				Instruction instruction = new Instruction();
				FillInstruction(instruction, path);
				return instruction;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private void FillInstruction(Instruction instruction, string path)
		{
			string requirement = GetAttribute(path, "Requirement");
			if (requirement == "Always")
				instruction.Requirement = AlwaysRequirement;
			else if (requirement == "Optional")
				instruction.Requirement = OptionalRequirement;
			else if (requirement == "WhenFailed")
				instruction.Requirement = WhenFailedRequirement;
			string responseId = GetAttribute(path, "ResponseID");
			if (!IsInsideOutPath(responseId))
				throw new Exception("ResponseID must name a file inside the output folder.");
			instruction.ilq = responseId;
		}

		private bool IsInsideOutPath(string name)
		{
			string basePath = System.IO.Path.GetFullPath(GetOutPath()).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
			string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, name));
			return string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase) || fullPath.StartsWith(basePath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		private UploadInstruction ParseUploadInstruction(string path)
		{
			try
			{
				if (GetAttribute(path, "ParticipantID") != participantId)
					return null;
				UploadInstruction upload = new UploadInstruction();
				FillInstruction(upload, path);
				string format = GetAttribute(path, "Format");
				if (format == "Transport")
					upload.DeliveryKind = TransportKind;
				else if (format == "Payload")
					upload.DeliveryKind = PayloadKind;
				int index;
				if (int.TryParse(GetAttribute(path + "/AppliesTo", "MultipartIndex"), out index))
					upload.PartIndex = index;
				return upload;
			}
			catch (Exception ex)
			{
				AppendLog("ParseUploadInstructions - Error: " + FileUtils.ExceptionMessage(ex));
				return null;
			}
		}

		/// <summary>Sorts the Upload children of an instruction into transport and payload uploads.</summary>
		private void AddUpload(string childPath, ArrayList uploads, ref UploadInstruction payload)
		{
			UploadInstruction upload = ParseUploadInstruction(childPath);
			if (upload == null)
				return;
			if (upload.DeliveryKind == PayloadKind)
				uploads.Add(upload);
			else if (upload.DeliveryKind == TransportKind)
				payload = upload;
		}

		private SendPlan ParseSendPlan(string path)
		{
			if (GetAttribute(path, "ParticipantID") != participantId)
				return null;
			reliable = false;
			SendPlan plan = new SendPlan();
			int count = ChildCount(path);
			for (int index = 1; index <= count; index++)
			{
				string childPath = path + "/[" + index + "]";
				string kind = NameOf(childPath);
				if (kind == "Report")
					plan.Value = ParseInstruction(childPath);
				else if (kind == "Upload")
					AddUpload(childPath, plan.UploadInstructions, ref plan.PayloadInstruction);
				else if (kind == "Verify" && GetAttribute(childPath, "VerificationAspect") == "Reliability")
				{
					plan.ReliabilityInstruction = ParseInstruction(childPath);
					reliable = true;
				}
			}
			return plan;
		}

		private ReceivePlan ParseReceivePlan(string path)
		{
			if (GetAttribute(path, "ParticipantID") != participantId)
				return null;
			ReceivePlan plan = new ReceivePlan();
			int count = ChildCount(path);
			for (int index = 1; index <= count; index++)
			{
				string childPath = path + "/[" + index + "]";
				string kind = NameOf(childPath);
				if (kind == "Report")
					plan.ReportInstruction = ParseInstruction(childPath);
				else if (kind == "Upload")
					AddUpload(childPath, plan.UploadInstructions, ref plan.PayloadInstruction);
				else if (kind == "Verify")
				{
					string aspect = GetAttribute(childPath, "VerificationAspect");
					if (aspect == "Encryption")
						plan.EncryptionInstruction = ParseInstruction(childPath);
					else if (aspect == "Signature")
						plan.SignatureInstruction = ParseInstruction(childPath);
					else if (aspect == "Compression")
						plan.CompressionInstruction = ParseInstruction(childPath);
					else if (aspect == "Content-Disposition")
						plan.ContentInstructions.Add(ParseInstruction(childPath));
				}
			}
			return plan;
		}

		private void ParseTestRequest(string id, string dataDirectory, string fileName)
		{
			AppendLog("Parse XML requested. Id: " + id + ", DataDir: " + dataDirectory + ", Filename: " + fileName);
			participantId = id;
			this.dataDirectory = dataDirectory;
			this.fileName = fileName;
			evaluateInstruction = null;
			try
			{
				SX.XmlReaderSettings settings = new SX.XmlReaderSettings();
				settings.DtdProcessing = SX.DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				document = new SX.XmlDocument();
				using (SX.XmlReader reader = SX.XmlReader.Create(fileName, settings))
					document.Load(reader);
				if (Find("/InSituTestRequest/Description/TargetParticipant") == null)
					throw new Exception("The test request has no TargetParticipant.");
				protocol = GetAttribute("/InSituTestRequest/Description/Reason", "Protocol");
				if (protocol != "AS2" && protocol != "AS1")
					throw new Exception("The protocol must be AS2 or AS1.");
				const string Payload = "/InSituTestRequest/Transmission/Payload";
				if (GetAttribute(Payload, "Type") != "Multipart-Related")
					AddPayload(Payload);
				else
					for (int index = 1, count = ChildCount(Payload); index <= count; index++)
						if (NameOf(Payload + "/[" + index + "]") == "PayloadPart")
							AddPayload(Payload + "/[" + index + "]");
				originator = GetAttribute("/InSituTestRequest/Transmission/Originator", "ParticipantID");
				recipientId = GetAttribute("/InSituTestRequest/Transmission/Recipient", "ParticipantID");
				isOriginator = originator == participantId;
				isRecipient = recipientId == participantId;
				AppendLog("Sender: " + originator + "; Receiver: " + recipientId);
				if (!isOriginator && !isRecipient)
					throw new Exception("Target system is not the originator or recipient.");
				const string Settings = "/InSituTestRequest/Transmission/Settings";
				tls = Flag(GetAttribute(Settings + "/Transport/HTTP", "TLS"));
				compressed = Flag(GetAttribute(Settings + "/PayloadSecurity", "Compression"));
				signed = Flag(GetAttribute(Settings + "/PayloadSecurity", "Signed"));
				encrypted = Flag(GetAttribute(Settings + "/PayloadSecurity", "Encrypted"));
				endpointUrl = GetAttribute(Settings + "/Transport/HTTP", "URL");
				as2Restart = Flag(GetAttribute(Settings + "/Transport/HTTP", "AS2Restart"));
				chunked = Flag(GetAttribute(Settings + "/Transport/HTTP", "Chunked-Transfer-Encoding"));
				AppendLog("Security: SSL: " + tls + " Compression: " + compressed + " Sign: " + signed + " Encrypt: " + encrypted);
				if (encrypted)
				{
					encryptionAlgorithm = GetAttribute(Settings + "/PayloadSecurity/Encryption/SymmetricAlgorithm", "Name");
					if (encryptionAlgorithm != "3DES")
						throw new Exception("Unsupported symmetric algorithm.");
					encryptionCertificate = GetAttribute(Settings + "/PayloadSecurity/Encryption/EncryptionCertificate", "Filename");
				}
				if (signed)
				{
					hashAlgorithm = GetAttribute(Settings + "/PayloadSecurity/Signature/HashAlgorithm", "Name");
					if (hashAlgorithm != "SHA-1" && hashAlgorithm != "SHA-256" && hashAlgorithm != "SHA-384" && hashAlgorithm != "SHA-512")
						throw new Exception("Unsupported hashing algorithm.");
					signingCertificate = GetAttribute(Settings + "/PayloadSecurity/Signature/SigningCertificate", "Filename");
				}
				// An MDN is requested when the test request has an MDN element.
				mdnRequested = Find(Settings + "/MDN") != null;
				mdnSigned = Flag(GetAttribute(Settings + "/MDN", "Signed"));
				if (mdnSigned)
				{
					mdnSigningCertificate = GetAttribute(Settings + "/MDN/SigningCertificate", "Filename");
					if (!signed)
						hashAlgorithm = GetAttribute(Settings + "/MDN/HashAlgorithm", "Name");
				}
				mdnSync = Flag(GetAttribute(Settings + "/MDN", "Sync"));
				if (mdnRequested && !mdnSync)
				{
					string option = GetAttribute(Settings + "/MDN", "Receipt-Delivery-Option");
					if (option == "")
					{
						AppendLog("Error: No Receipt-Delivery-Option for async MDN.");
						asyncMdn = false;
					}
					else
					{
						AppendLog("ReceiptDeliveryOption in test case: " + option);
						asyncMdn = option.ToUpperInvariant().IndexOf("HTTPS") != -1;
					}
				}
				string prefix = protocol == "AS2" ? "AS2-" : "AS-";
				as2From = GetAttribute(Settings + "/Headers", prefix + "From");
				as2To = GetAttribute(Settings + "/Headers", prefix + "To");
				AppendLog("AS2From: " + as2From + "; AS2To: " + as2To);
				const string Instructions = "/InSituTestRequest/Instructions";
				for (int index = 1, count = ChildCount(Instructions); index <= count; index++)
				{
					string path = Instructions + "/[" + index + "]";
					if (GetAttribute(path, "ParticipantID") != id)
						continue;
					string kind = NameOf(path), dataType = GetAttribute(path, "DataType");
					if (kind == "Send")
					{
						if (isOriginator && dataType == "Payload")
							payloadSendPlan = ParseSendPlan(path);
						if (isRecipient && dataType == "MDN")
							mdnSendPlan = ParseSendPlan(path);
					}
					else if (kind == "Receive")
					{
						if (isOriginator && dataType == "MDN")
							mdnReceivePlan = ParseReceivePlan(path);
						if (isRecipient && dataType == "Payload")
							payloadReceivePlan = ParseReceivePlan(path);
					}
					else if (kind == "EvaluateTest")
						evaluateInstruction = ParseInstruction(path);
					else if (kind == "Ack")
						acknowledgeInstruction = ParseInstruction(path);
				}
				AppendLog("XML was successfully parsed.");
			}
			catch (Exception ex)
			{
				AppendLog("ERROR:\r\n***BEGIN ERROR***\r\n" + FileUtils.ExceptionMessage(ex) + FileUtils.ExceptionText(ex) + "\r\n***END ERROR***");
			}
		}

		private void AddPayload(string path)
		{
			attachments.Add(GetAttribute(path, "Filename"));
			string contentType = "application/" + GetAttribute(path, "Type").ToLowerInvariant();
			contentTypes.Add(contentType == "application/binary" ? "application/octet-stream" : contentType);
		}

		private static bool ShouldWriteStatus(Instruction instruction, bool succeeded)
		{
			return instruction != null && !(succeeded && instruction.Requirement == WhenFailedRequirement);
		}

		/// <summary>Writes a status file "id_P.sts" (passed) or "id_N.sts" with the failure text.</summary>
		private void WriteStatus(Instruction instruction, bool passed, string failure)
		{
			string statusPath = FileUtils.CombineRelativePath(GetOutPath(), instruction.ilq + (passed ? "_P" : "_N") + ".sts");
			As2Connector.SendTextContent(context, statusPath + ".tmp", passed ? "" : failure, false);
			MoveFileSafely(statusPath + ".tmp", statusPath, true);
		}

		private void WriteUpload(Instruction instruction, byte[] data)
		{
			string statusPath = FileUtils.CombineRelativePath(GetOutPath(), instruction.ilq + ".uld");
			As2Connector.SendBytesContent(context, statusPath + ".tmp", data, false);
			MoveFileSafely(statusPath + ".tmp", statusPath, true);
		}

		public void ProcessSendInstructions(EdiClient2 client, string error)
		{
			if (payloadSendPlan != null)
				foreach (Instruction upload in payloadSendPlan.UploadInstructions)
					SendInstructionFile(client, error, upload, false);
		}

		public void ProcessSendBody(EdiClient2 client, string error)
		{
			if (payloadSendPlan == null)
				return;
			SendInstructionFile(client, error, payloadSendPlan.Value, false);
			if (payloadSendPlan.PayloadInstruction != null)
				SendInstructionFile(client, error, payloadSendPlan.PayloadInstruction, false);
		}

		public void ProcessSendEnd(EdiClient2 client, string error)
		{
			if (partIndex < partCount || payloadSendPlan == null)
				return;
			ProcessSendInstructions(client, error);
			if (payloadSendPlan.PayloadInstruction != null)
				SendInstructionFile(client, error, payloadSendPlan.PayloadInstruction, false);
			SendInstructionFile(client, error, evaluateInstruction, false);
			if (FileUtils.FileExists(fileName))
				MoveFileSafely(fileName, GetOldPath(), false);
		}

		/// <summary>After an MDN: the pending files go back to the payload folder and the MDN instructions are answered.</summary>
		public void ProcessSendMessages(EdiClient2 client, AS2Port port, string error)
		{
			if (FileUtils.IsNullOrEmpty(client.GetMdnContent()))
				return;
			foreach (string folder in new string[] { ((Port2)port).GetSendFolder(), ((Port2)port).GetPendingFolder() })
			{
				FileInfoWrapper info = new FileInfoWrapper(folder);
				if (info.Exists())
					foreach (string name in info.List())
						MoveFileSafely(FileUtils.CombineRelativePath(folder, name), GetPayloadPath(), true);
			}
			if (mdnRequested && mdnReceivePlan != null)
			{
				SendInstructionFile(client, error, mdnReceivePlan.ReportInstruction, true);
				SendInstructionFile(client, error, mdnReceivePlan.PayloadInstruction, true);
				if (mdnReceivePlan.SignatureInstruction != null)
					SendInstructionFile(client, error, mdnReceivePlan.SignatureInstruction, false);
			}
			SendInstructionFile(client, error, evaluateInstruction, false);
			MoveFileSafely(fileName, GetOldPath(), false);
		}

		public void SetRequestLogOptions(ConnectionWrapper4 connection, string error)
		{
			connection.Config("LogOptions=request|status");
		}

		/// <summary>After a payload was received and parsed: its report, upload and verification instructions.</summary>
		public void ProcessReceivedReport(ConnectionWrapper4 connection, string error)
		{
			AppendLog("After-parse report. Message: '" + error + "'");
			ReceivePlan plan = payloadReceivePlan;
			if (plan == null)
				return;
			if (ShouldWriteStatus(plan.ReportInstruction, true))
				WriteStatus(plan.ReportInstruction, true, "");
			bool succeeded = FileUtils.IsNullOrEmpty(error);
			// The received parts: the first is the payload, the others the further parts.
			int received = connection.GetItemCount();
			string payloadFile = received > 0 ? FileUtils.CombineRelativePath(connection.GetLocalName(), connection.GetNameItem(0)) : "";
			UploadInstruction upload = plan.UploadInstructions.Count > 0 ? (UploadInstruction)plan.UploadInstructions[0] : null;
			if (ShouldWriteStatus(upload, succeeded))
			{
				byte[] data = connection.GetRawData();
				if (data != null && data.Length > 0)
					WriteUpload(upload, data);
				else if (payloadFile.Length > 0)
					MoveFileSafely(payloadFile, FileUtils.CombineRelativePath(GetOutPath(), upload.ilq + ".uld"), true);
			}
			if (plan.PayloadInstruction != null)
			{
				string requestFile = connection.GetHashAlgorithm() + ".req";
				if (FileUtils.FileExists(requestFile))
					MoveFileSafely(requestFile, FileUtils.CombineRelativePath(GetOutPath(), plan.PayloadInstruction.ilq + ".uld"), true);
			}
			if (!FileUtils.IsNullOrEmpty(error) && partIndex < partCount)
				return;
			if (plan.UploadInstructions.Count > 1 && received - 1 == plan.UploadInstructions.Count - 1)
				for (int index = 1; index < plan.UploadInstructions.Count; index++)
				{
					UploadInstruction part = (UploadInstruction)plan.UploadInstructions[index];
					if (ShouldWriteStatus(part, succeeded))
						MoveFileSafely(FileUtils.CombineRelativePath(connection.GetLocalName(), connection.GetNameItem(index)), FileUtils.CombineRelativePath(GetOutPath(), part.ilq + ".uld"), true);
				}
			int flags = connection.GetStatusCode();
			if (ShouldWriteStatus(plan.EncryptionInstruction, succeeded) && !FileUtils.IsNullOrEmpty(connection.Config("EncryptionType")))
				WriteStatus(plan.EncryptionInstruction, (flags & 1) == 0, error);
			if (ShouldWriteStatus(plan.SignatureInstruction, succeeded) && !FileUtils.IsNullOrEmpty(connection.Config("SignatureType")))
				WriteStatus(plan.SignatureInstruction, (flags & 12) == 0, error);
			if (ShouldWriteStatus(plan.CompressionInstruction, succeeded) && connection.GetCompressionFormat() != 0)
				WriteStatus(plan.CompressionInstruction, (flags & 2) == 0, error);
			for (int index = 0; index < plan.ContentInstructions.Count; index++)
			{
				Instruction content = (Instruction)plan.ContentInstructions[index];
				if (!ShouldWriteStatus(content, succeeded))
					continue;
				string expected = (string)attachments[index];
				string receivedName = index < received ? connection.GetNameItem(index) : "";
				bool matched = expected == receivedName;
				WriteStatus(content, matched, "Expected " + expected + "; received " + receivedName);
			}
		}

		/// <summary>After the MDN for a received payload was sent: the MDN instructions and the evaluation.</summary>
		public void ProcessMdnSend(ConnectionWrapper4 connection, string mdnError, string receiveError)
		{
			bool mdnSent = FileUtils.IsNullOrEmpty(mdnError);
			bool succeeded = mdnSent && connection.GetStatusCode() == 0;
			if (!succeeded && (reliable || as2Restart))
				return;
			SendPlan plan = mdnSendPlan;
			if (plan != null)
			{
				if (plan.Value != null && (!mdnSent || plan.Value.Requirement != WhenFailedRequirement))
					WriteStatus(plan.Value, mdnSent, mdnError);
				if (plan.PayloadInstruction != null && (!mdnSent || plan.PayloadInstruction.Requirement != WhenFailedRequirement))
				{
					try
					{
						System.IO.MemoryStream buffer = new System.IO.MemoryStream();
						byte[] headers = System.Text.Encoding.ASCII.GetBytes(connection.GetSettingA() + "\r\n");
						buffer.Write(headers, 0, headers.Length);
						byte[] mdn = connection.GetMdnReportBytes() ?? new byte[0];
						buffer.Write(mdn, 0, mdn.Length);
						WriteUpload(plan.PayloadInstruction, buffer.ToArray());
					}
					catch (Exception)
					{
					}
				}
				foreach (UploadInstruction upload in plan.UploadInstructions)
					if (!mdnSent || upload.Requirement != WhenFailedRequirement)
						WriteUpload(upload, connection.GetMdnReportBytes());
			}
			if (evaluateInstruction != null)
			{
				string failure = "";
				if (!succeeded)
					failure += "Receive failed: " + receiveError + "\r\n";
				if (!mdnSent)
					failure += "Send MDN failed: " + mdnError + "\r\n";
				WriteStatus(evaluateInstruction, succeeded, failure);
				MoveFileSafely(fileName, GetOldPath(), false);
			}
		}

		/// <summary>
		/// Answers one instruction in the out folder: an upload (.uld) with the message, MDN or
		/// payload sent, or a status (.sts) passed or failed by the error.
		/// </summary>
		public void SendInstructionFile(EdiClient2 client, string error, Instruction instruction, bool isStatus)
		{
			try
			{
				if (instruction == null || (instruction.Requirement == WhenFailedRequirement && FileUtils.IsNullOrEmpty(error)))
					return;
				string targetPath = FileUtils.CombineRelativePath(GetOutPath(), instruction.ilq);
				if (as2From == as2To && as2From != "")
					targetPath += "_send";
				UploadInstruction upload = instruction as UploadInstruction;
				if (upload != null)
					targetPath += ".uld";
				else
					targetPath += isStatus ? ".sts" : (FileUtils.IsNullOrEmpty(error) ? "_P.sts" : "_N.sts");
				byte[] data = null;
				if (upload == null)
					data = System.Text.Encoding.ASCII.GetBytes(error ?? "");
				else if (isStatus)
				{
					// The MDN received, with its headers ahead of it when it was asynchronous.
					byte[] mdn = client.GetMdnBytes() ?? new byte[0];
					if (mdnSync)
						data = mdn;
					else
					{
						byte[] head = upload.DeliveryKind == TransportKind ? System.Text.Encoding.ASCII.GetBytes(client.GetMdnContent()) : new byte[0];
						data = new byte[head.Length + mdn.Length];
						Array.Copy(head, data, head.Length);
						Array.Copy(mdn, 0, data, head.Length, mdn.Length);
					}
				}
				else if (upload.DeliveryKind == TransportKind)
				{
					string requestFile = client.GetLogDirectory() + ".req";
					if (FileUtils.FileExists(requestFile))
						CopyFile(requestFile, targetPath);
				}
				else if (attachments.Count > 1)
				{
					try
					{
						string source = (string)attachments[upload.PartIndex - 1];
						if (!FileUtils.FileExists(source))
							source = FileUtils.CombineRelativePath(GetPayloadPath(), source);
						CopyFile(source, targetPath);
					}
					catch (Exception)
					{
					}
				}
				else if (client.GetFileData() != null && client.GetFileData().Length > 0)
					data = client.GetFileData();
				else if (!FileUtils.IsNullOrEmpty(client.GetFilePath()))
					CopyFile(client.GetFilePath(), targetPath);
				if (data != null)
				{
					As2Connector.SendBytesContent(context, targetPath + ".tmp", data, false);
					MoveFileSafely(targetPath + ".tmp", targetPath, true);
				}
			}
			catch (Exception ex)
			{
				AppendLog("ERROR:\r\n***BEGIN ERROR***\r\n" + FileUtils.ExceptionMessage(ex) + FileUtils.ExceptionText(ex) + "\r\n***END ERROR***");
			}
		}

		/// <summary>Moves a file (into a folder when the target is one); with replace, an existing target file is removed first.</summary>
		private void MoveFileSafely(string source, string target, bool replace)
		{
			FileWrapper targetFile = new FileWrapper(target);
			if (replace && targetFile.Exists() && !targetFile.IsDirectory())
				targetFile.TryRemove();
			AppendLog("Moving file '" + source + "' to '" + target + "'.");
			FileUtils.CopyFileIfNewer(source, target);
		}

		/// <summary>Moves a file into a folder.</summary>
		public void RelocateFile(string source, string folder)
		{
			MoveFileSafely(source, folder, false);
		}

		/// <summary>Copies a file, into a folder when the target is one, replacing what is there.</summary>
		public void CopyFile(string source, string target)
		{
			if (System.IO.Directory.Exists(target))
				target = FileUtils.CombineRelativePath(target, System.IO.Path.GetFileName(source));
			System.IO.File.Copy(source, target, true);
		}

		internal sealed class PartList : ArrayList
		{
			internal object y(int index) { return this[index]; }
		}

		public class Instruction
		{
			public int Requirement;
			/// <summary>The ResponseID: the base name of the files that answer the instruction.</summary>
			public string ilq;
		}

		public sealed class UploadInstruction : Instruction
		{
			public int DeliveryKind;
			public int PartIndex;
		}

		public sealed class SendPlan
		{
			/// <summary>The Report instruction of the send.</summary>
			public Instruction Value;
			public ArrayList UploadInstructions = new ArrayList();
			public UploadInstruction PayloadInstruction;
			public Instruction ReliabilityInstruction;
		}

		public sealed class ReceivePlan
		{
			public Instruction ReportInstruction;
			public ArrayList UploadInstructions = new ArrayList();
			public UploadInstruction PayloadInstruction;
			public Instruction EncryptionInstruction, SignatureInstruction, CompressionInstruction;
			public ArrayList ContentInstructions = new ArrayList();
		}
	}
}
