/*
 * Reads an in-situ AS2 or AS1 test request through a NamespaceReader and turns it into transport,
 * security and MDN settings plus send and receive plans for one participant. After each exchange
 * it writes status and upload files into the output folder. The constructor sets defaults and
 * calls ParseTestRequest, which fills the fields and the shared settings value and keeps only the
 * Send, Receive, EvaluateTest and Ack instructions whose ParticipantID matches. Callers then drive
 * ProcessUploadPlan, ProcessReceivePlan, ProcessAfterParseReport or ProcessSendResult. These
 * decide through each instruction's Requirement, via ShouldWriteStatus or SendPart, whether a file
 * is written, and most outputs go to a .tmp path that is then moved over the final name. Progress
 * and errors are appended to an in-memory log that WriteInsituLog saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelmeTro;

namespace AS2Connector34y
{
	/// <summary>
	/// Most getters read either a private field or a slot of settings whose name differs from the
	/// value it holds, so check the getter before changing a settings field.
	/// </summary>
	internal sealed class InSituTestParser : ConnectorBase2, IInsituHandler
	{
		/// <summary>
		/// Created in ParseTestRequest. It keeps a current path, so each SetPath call changes what
		/// FindAttribute, ItemCount and GetBaseUri read next.
		/// </summary>
		private NamespaceReader reader;

		/// <summary>
		/// The ID this system runs as. Instructions and plans carrying a different ParticipantID
		/// are skipped or yield null.
		/// </summary>
		private string participantId;

		private string note;

		private string recipientId;

		private string endpointUrl;

		private string smtpTo;

		private string protocol;

		private bool chunked;

		private bool compressed;

		private bool signed;

		private bool encrypted;

		private string encryptionAlgorithm;

		private string mdnSigningCertificate;

		private bool mdnSigned;

		private bool asyncMdn;

		/// <summary>
		/// Set only by a Verify child with VerificationAspect Reliability in ParseSendPlan, which
		/// first resets it to false. IsReliable also returns true when AS2Restart is set.
		/// </summary>
		private bool reliable;

		/// <summary>
		/// Payload file names in document order. ProcessAfterParseReport compares entry i with
		/// content check i, and SendPart reads entry PartIndex - 1.
		/// </summary>
		private RecordList attachments;

		private byte[] payloadBytes;

		/// <summary>
		/// Each plan is filled only when this participant's role and the instruction's DataType
		/// both match. Otherwise it stays null.
		/// </summary>
		private InSituTestParser.SendPlan payloadSendPlan;

		private InSituTestParser.SendPlan mdnSendPlan;

		private InSituTestParser.ReceivePlan payloadReceivePlan;

		private InSituTestParser.ReceivePlan mdnReceivePlan;

		private InSituTestParser.Instruction evaluateInstruction;

		public InSituTestParser.Instruction AckInstruction;

		/// <summary>
		/// isOriginator and isRecipient can both be true when the request names this participant on
		/// both sides. ParseTestRequest throws when neither is true.
		/// </summary>
		private bool isOriginator;

		private bool isRecipient;

		private bool reportSent;

		private MelmeTro.RSBContext context;

		/// <summary>
		/// Number of parts expected, 1 by default. It is compared with the part index kept in
		/// settings.timeout.
		/// </summary>
		private int partCount;

		/// <summary>
		/// Shared test values whose slot names do not match their content. timeout holds the part
		/// index, path the data folder and host the request file name. secret holds the originator
		/// ID, realm and domain the From and To headers, compress whether an MDN is requested, and
		/// sign whether it is synchronous.
		/// </summary>
		private Rc4RandomGenerator.ProfileSettings settings;

		/// <summary>
		/// Requirement codes set in the static constructor: Always 1, WhenFailed 2, Optional 3. An
		/// unrecognised Requirement attribute leaves an instruction at 0, which SendPart and
		/// ShouldWriteStatus treat like Always because they only single out WhenFailed.
		/// </summary>
		public static int AlwaysRequirement;

		public static int WhenFailedRequirement;

		public static int OptionalRequirement;

		/// <summary>
		/// Upload delivery kinds: Transport 1, Payload 2. An upload whose Format matches neither
		/// keeps 0, and the plan parsers then store it nowhere.
		/// </summary>
		public static int TransportKind;

		public static int PayloadKind;

		/// <summary>
		/// The part index lives in settings.timeout. ProcessUploadPlan and ProcessAfterParseReport
		/// compare it with partCount.
		/// </summary>
		public int GetPartIndex()
		{
			int value = this.settings.timeout;
			return value;
		}

		/// <summary>
		/// Together with SetPartCount this decides when ProcessUploadPlan writes its files and when
		/// ProcessAfterParseReport stops treating an error as an unfinished multipart transfer.
		/// </summary>
		public void SetPartIndex(int index)
		{
			InSituTestParser parser = this;
			int value = index;
			parser.settings.timeout = value;
		}

		public void SetPartCount(int count)
		{
			this.partCount = count;
		}

		/// <summary>
		/// The data folder is kept in settings.path, which ParseTestRequest sets from its
		/// dataDirectory argument.
		/// </summary>
		public string GetDataDirectory()
		{
			object value = this.settings.path;
			return (string)value;
		}

		/// <summary>
		/// The request file name is kept in settings.host. The Process methods later hand it to
		/// MoveFile with the old folder.
		/// </summary>
		public string GetFilename()
		{
			object value = this.settings.host;
			return (string)value;
		}

		/// <summary>
		/// ProcessUploadPlan, ProcessReceivePlan and ProcessSendResult move the request file here
		/// when they finish.
		/// </summary>
		public string GetOldPath()
		{
			IEnumerable value = FileHelper.L(this.settings.path, "old");
			return (string)value;
		}

		/// <summary>
		/// Every status and upload file is named under this folder, and IsInsideOutPath checks
		/// ResponseID values against it.
		/// </summary>
		public string GetOutPath()
		{
			IEnumerable value = FileHelper.L(this.settings.path, "out");
			return (string)value;
		}

		/// <summary>
		/// ProcessReceivePlan moves partner files here, and SendPart looks here for an attachment
		/// that is not accessible under its given name.
		/// </summary>
		public string GetPayloadPath()
		{
			IComparable value = FileHelper.L(this.settings.path, "payload");
			return (string)value;
		}

		/// <summary>
		/// settings.useSsl holds the HTTP AS2Restart attribute, not a TLS flag. TLS goes into
		/// settings.allowRetry.
		/// </summary>
		public bool IsAs2Restart()
		{
			bool value = this.settings.useSsl;
			return value;
		}

		public bool IsChunked()
		{
			bool value = this.chunked;
			return value;
		}

		/// <summary>
		/// Reads settings.userName, which the constructor sets to an empty string.
		/// </summary>
		public string GetInputName()
		{
			object value = this.settings.userName;
			return (string)value;
		}

		/// <summary>
		/// settings.secret holds the originator ParticipantID from the Transmission section.
		/// </summary>
		public string GetOriginator()
		{
			IEquatable<string> value = this.settings.secret;
			return (string)value;
		}

		public string GetRecipient()
		{
			IEnumerable value = this.recipientId;
			return (string)value;
		}

		/// <summary>
		/// settings.realm holds AS2-From for AS2 requests or AS-From for AS1 requests.
		/// </summary>
		public string GetAs2From()
		{
			IEnumerable value = this.settings.realm;
			return value as string;
		}

		/// <summary>
		/// settings.domain holds AS2-To or AS-To, chosen the same way as the From header.
		/// </summary>
		public string GetAs2To()
		{
			IEquatable<string> value = this.settings.domain;
			return value as string;
		}

		public string GetEndpointUrl()
		{
			IEquatable<string> value = this.endpointUrl;
			return (string)value;
		}

		public string GetProtocol()
		{
			IConvertible value = this.protocol;
			return (string)value;
		}

		public bool IsCompressed()
		{
			bool value = this.compressed;
			return value;
		}

		public bool IsSigned()
		{
			bool value = this.signed;
			return value;
		}

		public bool IsEncrypted()
		{
			bool value = this.encrypted;
			return value;
		}

		public string GetEncryptionAlgorithm()
		{
			IEquatable<string> value = this.encryptionAlgorithm;
			return value as string;
		}

		/// <summary>
		/// settings.profileName holds the payload signature hash name. When the payload is unsigned
		/// but the MDN is signed, it holds the MDN hash name instead.
		/// </summary>
		public string GetHashAlgorithm()
		{
			object value = this.settings.profileName;
			return value as string;
		}

		/// <summary>
		/// settings.serverUrl holds the encryption certificate file name, read only when Encrypted
		/// is set.
		/// </summary>
		public string GetEncryptionCertificate()
		{
			IConvertible value = this.settings.serverUrl;
			return (string)value;
		}

		/// <summary>
		/// settings.certificate holds the signing certificate file name, read only when Signed is
		/// set.
		/// </summary>
		public string GetSigningCertificate()
		{
			IEnumerable<char> value = this.settings.certificate;
			return value as string;
		}

		/// <summary>
		/// settings.compress is true when the MDN block of ParseTestRequest completed without an
		/// exception.
		/// </summary>
		public bool IsMdnRequested()
		{
			bool value = this.settings.compress;
			return value;
		}

		public bool IsMdnSigned()
		{
			bool value = this.mdnSigned;
			return value;
		}

		/// <summary>
		/// settings.sign holds the MDN Sync attribute. When an MDN is requested and Sync is false,
		/// ParseTestRequest looks for an async delivery option.
		/// </summary>
		public bool IsMdnSync()
		{
			bool value = this.settings.sign;
			return value;
		}

		public bool IsAsyncMdn()
		{
			bool value = this.asyncMdn;
			return value;
		}

		public RecordList GetAttachments()
		{
			object value = this.attachments;
			return value as RecordList;
		}

		/// <summary>
		/// settings.transport holds one content type per attachment, in the same order as
		/// attachments.
		/// </summary>
		public RecordList GetContentTypes()
		{
			object value = this.settings.transport;
			return (RecordList)value;
		}

		public InSituTestParser.Instruction GetEvaluateInstruction()
		{
			object value = this.evaluateInstruction;
			return value as InSituTestParser.Instruction;
		}

		/// <summary>
		/// True when a Reliability verify was parsed or AS2Restart is set. ProcessSendResult then
		/// writes nothing for a failed exchange.
		/// </summary>
		public bool IsReliable()
		{
			bool value = this.reliable || this.settings.useSsl;
			return value;
		}

		public bool IsOriginator()
		{
			bool value = this.isOriginator;
			return value;
		}

		/// <summary>
		/// Sets defaults before parsing, so a request that fails part-way still leaves empty
		/// strings, empty lists, part index 0 and part count 1. encrypt starts true, and only a
		/// Reliability verify in ParseSendPlan clears it. The context is stored before
		/// ParseTestRequest runs because the reader and all file writes use it.
		/// </summary>
		public InSituTestParser(MelmeTro.RSBContext context, string id, string dataDirectory, string fileName)
		{
			object contentTypes;
			this.reader = null;
			this.participantId = "";
			IComparable emptyHost = "";
			this.settings.host = (string)emptyHost;
			IConvertible emptyPath = "";
			this.settings.path = (string)emptyPath;
			IEnumerable<char> emptyUser = "";
			this.settings.userName = (emptyUser as string);
			this.note = "";
			this.reliable = false;
			bool encrypt = true;
			this.settings.encrypt = encrypt;
			this.attachments = new RecordList();
			contentTypes = new RecordList();
			this.settings.transport = (RecordList)contentTypes;
			this.payloadBytes = null;
			this.reportSent = false;
			int timeout = 0;
			this.settings.timeout = timeout;
			this.partCount = 1;
			ICloneable emptyNotes = "";
			this.settings.notes = (emptyNotes as string);
			this.context = context;
			this.ParseTestRequest(id, dataDirectory, fileName);
		}

		/// <summary>
		/// Each entry is the existing notes followed by '[', the value from FileHelper.RO, '] ',
		/// the text and CRLF. The log grows in memory until WriteInsituLog saves it.
		/// </summary>
		public void AppendLog(string text)
		{
			InSituTestParser parser = this;
			IComparable log = parser.settings.notes;
			Array parts = new string[6];
			(parts as string[])[0] = (log as string);
			((string[])parts)[1] = "[";
			(parts as string[])[2] = FileHelper.RO(FileHelper.M());
			(parts as string[])[3] = "] ";
			((string[])parts)[4] = text;
			((string[])parts)[5] = "\r\n";
			ICloneable joined = StringPacketBuffer.JoinStrings(parts as string[], 'ȫ', 613);
			parser.settings.notes = (string)joined;
		}

		/// <summary>
		/// Saves the accumulated notes under the name FileHelper.L builds from the data folder and
		/// "insitulog".
		/// </summary>
		public void WriteInsituLog()
		{
			try
			{
				IComparable logPath = FileHelper.L(this.settings.path, "insitulog");
				// The true argument is passed through to WriteAsciiFile. Any exception is
				// swallowed, so saving the log never fails the caller.
				As2Helper.WriteAsciiFile(this.context, logPath as string, this.settings.notes, true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Moves the reader to path and returns the named attribute's text. If SetPath or the
		/// search throws, it returns an empty string instead, so every parse step that uses it
		/// keeps going.
		/// </summary>
		private string GetAttribute(string path, string name)
		{
			IEquatable<string> value;
			try
			{
				this.reader.SetPath(path);
				value = this.FindAttribute(name);
			}
			catch (Exception)
			{
				value = "";
			}
			return (value as string);
		}

		/// <summary>
		/// Scans the items at the reader's current path in order and returns the text of the first
		/// whose GetStringAt value matches name, or an empty string when none does. It depends on
		/// an earlier SetPath.
		/// </summary>
		private string FindAttribute(string name)
		{
			for (int index = 0; index < this.reader.Size(); index++)
			{
				if (ConnectorBase.AreEqual<string, string>(this.reader.GetStringAt(index), name, 451, 'Ǻ'))
				{
					return (string)this.reader.GetNodeText(index);
				}
			}
			return "";
		}

		/// <summary>
		/// Builds an Instruction from the element at path, or returns null when its ParticipantID
		/// differs from this participant's. It also returns null when any step throws, including a
		/// rejected ResponseID.
		/// </summary>
		public InSituTestParser.Instruction ParseInstruction(string path)
		{
			object instruction;
			object participant;
			InSituTestParser.Instruction result;
			try
			{
				instruction = new InSituTestParser.Instruction();
				this.reader.SetPath(path);
				participant = this.GetAttribute(path, "ParticipantID");
				if (!ConnectorBase.AreEqual<string, string>(participant as string, this.participantId, 401, 'ƨ'))
				{
					result = null;
				}
				else
				{
					IEnumerable<char> requirement = this.GetAttribute(path, "Requirement");
					ICloneable responseId = this.GetAttribute(path, "ResponseID");
					// Always, Optional and WhenFailed map to 1, 3 and 2. Any other text leaves
					// Requirement at 0.
					if (ConnectorBase.AreEqual<string, string>(requirement as string, "Always", 769, '̸'))
					{
						(instruction as InSituTestParser.Instruction).Requirement = InSituTestParser.AlwaysRequirement;
					}
					else
					{
						if (ConnectorBase.AreEqual<string, string>(requirement as string, "Optional", 379, 'ł'))
						{
							((InSituTestParser.Instruction)instruction).Requirement = InSituTestParser.OptionalRequirement;
						}
						else
						{
							if (ConnectorBase.AreEqual<string, string>(requirement as string, "WhenFailed", 87, 'n'))
							{
								((InSituTestParser.Instruction)instruction).Requirement = InSituTestParser.WhenFailedRequirement;
							}
						}
					}
					// For example, with the output folder D:\t\out, a ResponseID of r1 resolves to
					// D:\t\out\r1 and is kept, while ..\x resolves to D:\t\x and is rejected. An
					// empty ResponseID resolves to the folder itself and passes.
					if (responseId as string != null && !this.IsInsideOutPath(responseId as string))
					{
						// This throw is caught by the method's own handler, so a bad ResponseID
						// turns the whole instruction into null instead of escaping to the caller.
						throw new Exception("ResponseID must name a file inside the output folder.");
					}
					((InSituTestParser.Instruction)instruction).ResponseId = (responseId as string);
					result = (instruction as InSituTestParser.Instruction);
				}
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Resolves name against the full output folder and accepts the result only if it is that
		/// folder or lies beneath it.
		/// </summary>
		private bool IsInsideOutPath(string name)
		{
			// Trailing separators are trimmed so the prefix test behaves the same whether or not
			// the output path ends with one.
			string basePath = System.IO.Path.GetFullPath(this.GetOutPath()).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
			string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, name));
			// Adding a separator before StartsWith stops a sibling folder from passing.
			// D:\t\out2\x does not start with D:\t\out\, so it is rejected.
			return string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase) || fullPath.StartsWith(basePath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Extends ParseInstruction with Format and MultipartIndex, and returns null when the base
		/// instruction is null or an unexpected exception occurs.
		/// </summary>
		public InSituTestParser.UploadInstruction ParseUploadInstruction(string path)
		{
			object instruction;
			InSituTestParser.Instruction upload;
			InSituTestParser.UploadInstruction result;
			try
			{
				instruction = this.ParseInstruction(path);
				if (instruction as InSituTestParser.Instruction == null)
				{
					result = null;
				}
				else
				{
					upload = new InSituTestParser.UploadInstruction();
					(upload as InSituTestParser.UploadInstruction).Requirement = ((InSituTestParser.Instruction)instruction).Requirement;
					((InSituTestParser.UploadInstruction)upload).ResponseId = (instruction as InSituTestParser.Instruction).ResponseId;
					ICloneable format = this.GetAttribute(path, "Format");
					if (ConnectorBase.AreEqual<string, string>(format as string, "Transport", 276, 'ĭ'))
					{
						(upload as InSituTestParser.UploadInstruction).DeliveryKind = InSituTestParser.TransportKind;
					}
					else
					{
						if (ConnectorBase.AreEqual<string, string>(format as string, "Payload", 711, '˾'))
						{
							((InSituTestParser.UploadInstruction)upload).DeliveryKind = InSituTestParser.PayloadKind;
						}
					}
					// A missing or unparsable AppliesTo/MultipartIndex is ignored, and PartIndex
					// then stays 0.
					try
					{
						IEnumerable appliesTo = ContextHelper.JoinStrings<string, string>(path, "/AppliesTo", 'Ʃ', 'Ǡ');
						((InSituTestParser.UploadInstruction)upload).PartIndex = SignedPartStream.ParseInteger<string>(this.GetAttribute(appliesTo as string, "MultipartIndex"), 800, '͇');
					}
					catch (Exception)
					{
					}
					result = (upload as InSituTestParser.UploadInstruction);
				}
			}
			catch (Exception exception)
			{
				// Failures are logged and give null, so the plan parsers simply skip this upload.
				this.AppendLog("ParseUploadInstructions - Error: " + FileHelper.RA(exception) + "\r\n");
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Returns null for another participant's Send instruction. Otherwise it walks the children
		/// and sorts them into report, upload, payload and reliability slots.
		/// </summary>
		public InSituTestParser.SendPlan ParseSendPlan(string path)
		{
			if (!ConnectorBase.AreEqual<string, string>(this.GetAttribute(path, "ParticipantID"), this.participantId, 555, 'Ȓ'))
			{
				return null;
			}
			// Reset before the walk so reliability reflects only the most recently parsed send
			// plan.
			this.reliable = false;
			InSituTestParser.SendPlan plan = new InSituTestParser.SendPlan();
			this.reader.SetPath(path);
			int count = this.reader.ItemCount();
			// Child paths use 1-based indexes of the form path/[i]. The reader is moved onto each
			// child so GetBaseUri returns that child's element kind.
			for (int index = 1; index <= count; index++)
			{
				string childPath = BlobHolder.JoinStrings(new object[] { path, "/[", index, "]" }, 107, '{');
				this.reader.SetPath(childPath);
				string kind = this.reader.GetBaseUri();
				if (ConnectorBase.AreEqual<string, string>(kind, "Report", 993, 'Ϙ'))
				{
					plan.ReportInstruction = this.ParseInstruction(childPath);
				}
				else if (ConnectorBase.AreEqual<string, string>(kind, "Upload", 461, 'Ǵ'))
				{
					InSituTestParser.UploadInstruction upload = this.ParseUploadInstruction(childPath);
					if (upload != null)
					{
						// Payload-format uploads are collected in document order, while each
						// Transport-format upload replaces the previous one, so the last one wins.
						if (upload.DeliveryKind == InSituTestParser.PayloadKind)
						{
							nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(plan.UploadInstructions, upload, 610, 529);
						}
						else if (upload.DeliveryKind == InSituTestParser.TransportKind)
						{
							plan.PayloadInstruction = upload;
						}
					}
				}
				else if (ConnectorBase.AreEqual<string, string>(kind, "Verify", 531, 'Ȫ'))
				{
					string aspect = this.GetAttribute(childPath, "VerificationAspect");
					if (ConnectorBase.AreEqual<string, string>(aspect, "Reliability", 696, 'ʁ'))
					{
						plan.ReliabilityInstruction = this.ParseInstruction(childPath);
						this.reliable = true;
						// A reliability check turns off settings.encrypt and makes IsReliable
						// true.
						this.settings.encrypt = false;
					}
				}
			}
			return plan;
		}

		/// <summary>
		/// Same filtering as ParseSendPlan, followed by a second pass over the same children for
		/// Verify checks.
		/// </summary>
		public InSituTestParser.ReceivePlan ParseReceivePlan(string path)
		{
			if (!ConnectorBase.AreEqual<string, string>(this.GetAttribute(path, "ParticipantID"), this.participantId, 451, 'Ǻ'))
			{
				return null;
			}
			InSituTestParser.ReceivePlan plan = new InSituTestParser.ReceivePlan();
			this.reader.SetPath(path);
			int count = this.reader.ItemCount();
			for (int index = 1; index <= count; index++)
			{
				string childPath = BlobHolder.JoinStrings(new object[] { path, "/[", index, "]" }, 822, '̦');
				this.reader.SetPath(childPath);
				string kind = this.reader.GetBaseUri();
				if (ConnectorBase.AreEqual<string, string>(kind, "Report", 299, 'Ē'))
				{
					plan.ReportInstruction = this.ParseInstruction(childPath);
				}
				else if (ConnectorBase.AreEqual<string, string>(kind, "Upload", 868, '͝'))
				{
					InSituTestParser.UploadInstruction upload = this.ParseUploadInstruction(childPath);
					if (upload != null)
					{
						if (upload.DeliveryKind == InSituTestParser.PayloadKind)
						{
							nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(plan.UploadInstructions, upload, 38, 85);
						}
						else if (upload.DeliveryKind == InSituTestParser.TransportKind)
						{
							plan.PayloadInstruction = upload;
						}
					}
				}
			}
			// The verify pass has its own handler. A failure there is logged, and the plan is
			// still returned with everything gathered so far.
			try
			{
				this.reader.SetPath(path);
				int verifyCount = this.reader.ItemCount();
				for (int index = 1; index <= verifyCount; index++)
				{
					string childPath = BlobHolder.JoinStrings(new object[] { path, "/[", index, "]" }, 341, 'Ņ');
					this.reader.SetPath(childPath);
					if (ConnectorBase.AreEqual<string, string>(this.reader.GetBaseUri(), "Verify", 916, 'έ'))
					{
						string aspect = this.GetAttribute(childPath, "VerificationAspect");
						if (ConnectorBase.AreEqual<string, string>(aspect, "Encryption", 759, 'ˎ'))
						{
							plan.EncryptionInstruction = this.ParseInstruction(childPath);
						}
						else if (ConnectorBase.AreEqual<string, string>(aspect, "Signature", 138, '³'))
						{
							plan.SignatureInstruction = this.ParseInstruction(childPath);
						}
						else if (ConnectorBase.AreEqual<string, string>(aspect, "Compression", 762, '˃'))
						{
							plan.CompressionInstruction = this.ParseInstruction(childPath);
						}
						else if (ConnectorBase.AreEqual<string, string>(aspect, "Content-Disposition", 12, '5'))
						{
							object content = this.ParseInstruction(childPath);
							// Content-Disposition checks are kept in order, because
							// ProcessAfterParseReport pairs check i with attachment i.
							nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(plan.ContentInstructions, (InSituTestParser.Instruction)content, 386, 497);
						}
					}
				}
			}
			catch (Exception exception)
			{
				this.AppendLog("ParseReceiveInstructions - Error: " + FileHelper.RA(exception) + "\r\n");
			}
			return plan;
		}

		/// <summary>
		/// Fills every field from the request. Order matters: the participant ID, data folder and
		/// reader must be set before any attribute is read, and the role must be known before
		/// Instructions are sorted.
		/// </summary>
		public void ParseTestRequest(string id, string dataDirectory, string fileName)
		{
			Array message = new string[7];
			(message as string[])[0] = "Parse XML requested. Id: ";
			(message as string[])[1] = id;
			(message as string[])[2] = ", DataDir: ";
			(message as string[])[3] = this.settings.path;
			((string[])message)[4] = ", Filename: ";
			((string[])message)[5] = fileName;
			((string[])message)[6] = "\r\n";
			this.AppendLog(StringPacketBuffer.JoinStrings(message as string[], 'ɳ', 573));
			this.participantId = id;
			this.settings.path = dataDirectory;
			this.settings.host = fileName;
			this.evaluateInstruction = null;
			// All later steps share one try block, so the first failing check stops parsing and
			// the remaining fields keep their defaults. The error reaches only the log.
			try
			{
				this.reader = NamespaceReader.Create(this.context, fileName);
				this.reader.SetPath("/InSituTestRequest/Description/TargetParticipant");
				this.reader.ReadValue();
				this.protocol = this.GetAttribute("/InSituTestRequest/Description/Reason", "Protocol");
				// Any protocol other than AS2 or AS1, including a missing attribute, aborts
				// parsing here.
				bool flag = ConnectorBase.AreEqual<string, string>(this.protocol, "AS2", 72, 'q') || ConnectorBase.AreEqual<string, string>(this.protocol, "AS1", 464, 'ǩ');
				if (!flag)
				{
					throw new Exception("The protocol must be AS2 or AS1.");
				}
				// A single payload adds one attachment and one content type. Multipart-Related
				// walks the PayloadPart children instead.
				flag = !ConnectorBase.AreEqual<string, string>(this.GetAttribute("/InSituTestRequest/Transmission/Payload", "Type"), "Multipart-Related", 479, 'Ǧ');
				if (flag)
				{
					nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(this.attachments, this.GetAttribute("/InSituTestRequest/Transmission/Payload", "Filename"), 17, 98);
					// The transformed Type attribute is prefixed with application/. The result
					// application/binary is replaced by application/octet-stream.
					string contentType = ContextHelper.JoinStrings<string, string>("application/", GetTaskCommand.TransformString<string>(this.GetAttribute("/InSituTestRequest/Transmission/Payload", "Type"), '\u009B', '¢'), 'Ƚ', 'ɴ');
					if (ConnectorBase.AreEqual<string, string>(contentType, "application/binary", 663, 'ʮ'))
					{
						contentType = "application/octet-stream";
					}
					nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(this.settings.transport, contentType, 686, 733);
				}
				else
				{
					this.reader.SetPath("/InSituTestRequest/Transmission/Payload");
					int partTotal = this.reader.ItemCount();
					// Only children named PayloadPart add entries, which keeps attachments and
					// content types aligned index for index.
					for (int index = 1; index <= partTotal; index++)
					{
						this.reader.SetPath(XteaEncryptTransform.JoinValues<object, object, object>("/InSituTestRequest/Transmission/Payload/[", index, "]", 92, 37));
						if (ConnectorBase.AreEqual<string, string>(this.reader.GetBaseUri(), "PayloadPart", 533, 'Ȭ'))
						{
							string partFile = this.GetAttribute(XteaEncryptTransform.JoinValues<object, object, object>("/InSituTestRequest/Transmission/Payload/[", index, "]", 590, 567), "Filename");
							nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(this.attachments, partFile, 414, 493);
							string contentType = ContextHelper.JoinStrings<string, string>("application/", GetTaskCommand.TransformString<string>(this.GetAttribute(XteaEncryptTransform.JoinValues<object, object, object>("/InSituTestRequest/Transmission/Payload/[", index, "]", 670, 743), "Type"), 'Ș', 'ȡ'), 'φ', 'Ώ');
							if (ConnectorBase.AreEqual<string, string>(contentType, "application/binary", 484, 'ǝ'))
							{
								contentType = "application/octet-stream";
							}
							nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(this.settings.transport, contentType, 70, 53);
						}
					}
				}
				this.settings.secret = this.GetAttribute("/InSituTestRequest/Transmission/Originator", "ParticipantID");
				this.recipientId = this.GetAttribute("/InSituTestRequest/Transmission/Recipient", "ParticipantID");
				this.isRecipient = false;
				this.isOriginator = false;
				// Role flags come from comparing the originator and recipient IDs with this
				// participant. Both comparisons run, so one system can hold both roles.
				if (ConnectorBase.AreEqual<string, string>(this.settings.secret, this.participantId, 133, '¼'))
				{
					this.isOriginator = true;
				}
				if (ConnectorBase.AreEqual<string, string>(this.recipientId, this.participantId, 332, 'ŵ'))
				{
					this.isRecipient = true;
				}
				message = new string[5];
				(message as string[])[0] = "Sender: ";
				(message as string[])[1] = this.settings.secret;
				(message as string[])[2] = "; Receiver: ";
				(message as string[])[3] = this.recipientId;
				(message as string[])[4] = "\r\n";
				this.AppendLog(StringPacketBuffer.JoinStrings(message as string[], 'ō', 259));
				flag = (!this.isOriginator && !this.isRecipient);
				if (flag)
				{
					throw new Exception("Target system is not the originator or recipient.");
				}
				// HTTP TLS goes into settings.allowRetry and AS2Restart into settings.useSsl.
				// FileHelper.x receives false as its second argument for each flag.
				this.settings.allowRetry = FileHelper.x(this.GetAttribute("/InSituTestRequest/Transmission/Settings/Transport/HTTP", "TLS"), false);
				this.smtpTo = this.GetAttribute("/InSituTestRequest/Transmission/Settings/Transport/SMTP", "To");
				this.compressed = FileHelper.x(this.GetAttribute("/InSituTestRequest/Transmission/Settings/PayloadSecurity", "Compression"), false);
				this.signed = FileHelper.x(this.GetAttribute("/InSituTestRequest/Transmission/Settings/PayloadSecurity", "Signed"), false);
				this.encrypted = FileHelper.x(this.GetAttribute("/InSituTestRequest/Transmission/Settings/PayloadSecurity", "Encrypted"), false);
				this.endpointUrl = this.GetAttribute("/InSituTestRequest/Transmission/Settings/Transport/HTTP", "URL");
				this.settings.useSsl = FileHelper.x(this.GetAttribute("/InSituTestRequest/Transmission/Settings/Transport/HTTP", "AS2Restart"), false);
				this.chunked = FileHelper.x(this.GetAttribute("/InSituTestRequest/Transmission/Settings/Transport/HTTP", "Chunked-Transfer-Encoding"), false);
				object security = new object[9];
				(security as object[])[0] = "Security: SSL: ";
				(security as object[])[1] = this.settings.allowRetry;
				(security as object[])[2] = " Compression: ";
				(security as object[])[3] = this.compressed;
				(security as object[])[4] = "Sign: ";
				(security as object[])[5] = this.signed;
				(security as object[])[6] = " Encrypt: ";
				(security as object[])[7] = this.encrypted;
				(security as object[])[8] = "\r\n";
				this.AppendLog(BlobHolder.JoinStrings(security as object[], 691, 'ʣ'));
				// Encryption accepts only 3DES. Any other name stops parsing before the
				// certificate is read.
				if (this.encrypted)
				{
					this.encryptionAlgorithm = this.GetAttribute("/InSituTestRequest/Transmission/Settings/PayloadSecurity/Encryption/SymmetricAlgorithm", "Name");
					flag = ConnectorBase.AreEqual<string, string>(this.encryptionAlgorithm, "3DES", 270, 'ķ');
					if (!flag)
					{
						throw new Exception("Unsupported symmetric algorithm.");
					}
					this.settings.serverUrl = this.GetAttribute("/InSituTestRequest/Transmission/Settings/PayloadSecurity/Encryption/EncryptionCertificate", "Filename");
				}
				// Signing accepts SHA-1, SHA-256, SHA-384 or SHA-512. Anything else stops parsing.
				if (this.signed)
				{
					this.settings.profileName = this.GetAttribute("/InSituTestRequest/Transmission/Settings/PayloadSecurity/Signature/HashAlgorithm", "Name");
					flag = (ConnectorBase.AreEqual<string, string>(this.settings.profileName, "SHA-1", 600, 'ɡ') || ConnectorBase.AreEqual<string, string>(this.settings.profileName, "SHA-256", 807, '̞') || ConnectorBase.AreEqual<string, string>(this.settings.profileName, "SHA-384", 214, 'ï') || ConnectorBase.AreEqual<string, string>(this.settings.profileName, "SHA-512", 574, 'ȇ'));
					if (!flag)
					{
						throw new Exception("Unsupported hashing algorithm.");
					}
					this.settings.certificate = this.GetAttribute("/InSituTestRequest/Transmission/Settings/PayloadSecurity/Signature/SigningCertificate", "Filename");
				}
				// settings.compress ends true only if this block completes, and an exception here
				// marks the MDN as not requested. The MDN hash is read only when the payload is
				// unsigned, so a signed payload's hash also serves for the MDN.
				try
				{
					this.mdnSigned = FileHelper.x(this.GetAttribute("/InSituTestRequest/Transmission/Settings/MDN", "Signed"), false);
					if (this.mdnSigned)
					{
						this.mdnSigningCertificate = this.GetAttribute("/InSituTestRequest/Transmission/Settings/MDN/SigningCertificate", "Filename");
						if (!this.signed)
						{
							this.settings.profileName = this.GetAttribute("/InSituTestRequest/Transmission/Settings/MDN/HashAlgorithm", "Name");
						}
					}
					this.settings.sign = FileHelper.x(this.GetAttribute("/InSituTestRequest/Transmission/Settings/MDN", "Sync"), false);
					this.settings.compress = true;
				}
				catch (Exception)
				{
					this.settings.compress = false;
				}
				// The async delivery option is examined only when an MDN is requested and Sync is
				// false. An empty option is logged and clears asyncMdn. Otherwise asyncMdn is set
				// when StringIndexer.b on the transformed option and HTTPS does not return -1.
				flag = (this.settings.compress && !this.settings.sign);
				if (flag)
				{
					try
					{
						string deliveryOption = this.GetAttribute("/InSituTestRequest/Transmission/Settings/MDN", "Receipt-Delivery-Option");
						if (ConnectorBase.AreEqual<string, string>(deliveryOption, "", 125, 'D'))
						{
							this.AppendLog("Error: No Receipt-Delivery-Option for async MDN.\r\n");
							this.asyncMdn = false;
						}
						else
						{
							this.AppendLog(MatchReader.JoinOrReplace<string, string, string>("ReceiptDeliveryOption in test case: ", deliveryOption, "\r\n", 444, 508));
							this.asyncMdn = (StringIndexer.b<string, string>(GetTaskCommand.TransformString<string>(deliveryOption, '3', '\t'), "HTTPS", 214, 241) != -1);
						}
					}
					catch (Exception)
					{
					}
				}
				// AS2 reads the AS2-From and AS2-To headers, and AS1 reads AS-From and AS-To. Both
				// land in the same realm and domain slots.
				if (ConnectorBase.AreEqual<string, string>(this.protocol, "AS2", 348, 'ť'))
				{
					this.settings.realm = this.GetAttribute("/InSituTestRequest/Transmission/Settings/Headers", "AS2-From");
					this.settings.domain = this.GetAttribute("/InSituTestRequest/Transmission/Settings/Headers", "AS2-To");
				}
				else
				{
					if (ConnectorBase.AreEqual<string, string>(this.protocol, "AS1", 264, 'ı'))
					{
						this.settings.realm = this.GetAttribute("/InSituTestRequest/Transmission/Settings/Headers", "AS-From");
						this.settings.domain = this.GetAttribute("/InSituTestRequest/Transmission/Settings/Headers", "AS-To");
					}
				}
				message = new string[5];
				(message as string[])[0] = "AS2From: ";
				((string[])message)[1] = this.settings.realm;
				((string[])message)[2] = "; AS2To: ";
				(message as string[])[3] = this.settings.domain;
				((string[])message)[4] = "\r\n";
				this.AppendLog(StringPacketBuffer.JoinStrings((string[])message, 'Ċ', 324));
				// Walks the instructions 1-based and skips any whose ParticipantID differs from
				// id.
				this.reader.SetPath("/InSituTestRequest/Instructions");
				int instructionCount = this.reader.ItemCount();
				for (int index = 1; index <= instructionCount; index++)
				{
					string instructionPath = XteaEncryptTransform.JoinValues<object, object, object>("/InSituTestRequest/Instructions/[", index, "]", 876, 789);
					string participant = this.GetAttribute(instructionPath, "ParticipantID");
					if (!ConnectorBase.AreEqual<string, string>(participant, id, 728, 'ˡ'))
					{
						continue;
					}
					this.reader.SetPath(instructionPath);
					// Send instructions count only for the matching role: a Payload send for the
					// originator, an MDN send for the recipient. Receive instructions are the
					// reverse.
					if (ConnectorBase.AreEqual<string, string>(this.reader.GetBaseUri(), "Send", 90, 'c'))
					{
						if (this.isOriginator)
						{
							if (ConnectorBase.AreEqual<string, string>(this.GetAttribute(instructionPath, "DataType"), "Payload", 667, 'ʢ'))
							{
								this.payloadSendPlan = this.ParseSendPlan(instructionPath);
							}
						}
						if (this.isRecipient)
						{
							if (ConnectorBase.AreEqual<string, string>(this.GetAttribute(instructionPath, "DataType"), "MDN", 901, 'μ'))
							{
								this.mdnSendPlan = this.ParseSendPlan(instructionPath);
							}
						}
					}
					else if (ConnectorBase.AreEqual<string, string>(this.reader.GetBaseUri(), "Receive", 951, 'Ύ'))
					{
						if (this.isOriginator)
						{
							if (this.GetAttribute(instructionPath, "DataType").Equals("MDN"))
							{
								this.mdnReceivePlan = this.ParseReceivePlan(instructionPath);
							}
						}
						if (this.isRecipient)
						{
							// FindAttribute reads from the current reader path, which the SetPath
							// on instructionPath above has already set.
							if (this.FindAttribute("DataType").Equals("Payload"))
							{
								this.payloadReceivePlan = this.ParseReceivePlan(instructionPath);
							}
						}
					}
					else if (this.reader.GetBaseUri().Equals("EvaluateTest"))
					{
						this.evaluateInstruction = this.ParseInstruction(instructionPath);
					}
					else if (this.reader.GetBaseUri().Equals("Ack"))
					{
						this.AckInstruction = this.ParseInstruction(instructionPath);
					}
				}
				this.AppendLog("XML was successfully parsed.\r\n");
			}
			catch (Exception exception)
			{
				this.AppendLog("ERROR:\r\n***BEGIN ERROR***\r\n" + FileHelper.RA(exception) + FileHelper.Rn(exception) + "\r\n***END ERROR***\r\n");
			}
		}

		/// <summary>
		/// Writes one output per Payload-format upload in the payload send plan, in order.
		/// payloadSendPlan must be non-null, which it is only after a Payload Send instruction was
		/// parsed for the originator.
		/// </summary>
		public void ProcessPayloadParts(ProtocolClient client, string error)
		{
			if (this.payloadSendPlan.UploadInstructions != null)
			{
				for (int index = 0; index < this.payloadSendPlan.UploadInstructions.GetSize(); index++)
				{
					InSituTestParser.Instruction upload = (InSituTestParser.UploadInstruction)this.payloadSendPlan.UploadInstructions.ReadElement(index);
					this.SendPart(client, error, upload, false);
				}
			}
		}

		/// <summary>
		/// Records that the report was handled, then writes the report status and, if present, the
		/// Transport-format upload. The report instruction must be non-null, because SendPart reads
		/// its Requirement first.
		/// </summary>
		public void ProcessReport(ProtocolClient client, string error)
		{
			this.reportSent = true;
			this.SendPart(client, error, this.payloadSendPlan.ReportInstruction, false);
			if (this.payloadSendPlan.PayloadInstruction != null)
			{
				this.SendPart(client, error, this.payloadSendPlan.PayloadInstruction, false);
			}
		}

		/// <summary>
		/// Does nothing until the part index reaches partCount. With partCount 3, index 2 writes
		/// nothing, and index 3 writes the uploads, the transport upload and the evaluation, then
		/// moves the request file to the old folder.
		/// </summary>
		public void ProcessUploadPlan(ProtocolClient client, string error)
		{
			if (this.settings.timeout >= this.partCount)
			{
				if (this.payloadSendPlan.UploadInstructions != null)
				{
					for (int index = 0; index < this.payloadSendPlan.UploadInstructions.GetSize(); index++)
					{
						InSituTestParser.Instruction upload = (InSituTestParser.UploadInstruction)this.payloadSendPlan.UploadInstructions.ReadElement(index);
						this.SendPart(client, error, upload, false);
					}
				}
				if (this.payloadSendPlan.PayloadInstruction != null)
				{
					this.SendPart(client, error, this.payloadSendPlan.PayloadInstruction, false);
				}
				this.SendPart(client, error, this.evaluateInstruction, false);
				if (FileHelper.V(this.settings.host))
				{
					this.MoveFile(this.settings.host, this.GetOldPath());
				}
			}
		}

		/// <summary>
		/// Runs only when FileHelper.RY is false for the client's target label. It collects partner
		/// files into the payload folder, writes MDN statuses when an MDN was requested, writes the
		/// evaluation, and finally moves the request file.
		/// </summary>
		public void ProcessReceivePlan(ProtocolClient client, As2PartnerConfig partner, string error)
		{
			if (!FileHelper.RY(client.GetTargetLabel()))
			{
				ManagedFile outbound = new ManagedFile(((PartnerConfigBase)partner).OutboundDirectory());
				object files = outbound.GetFileNames();
				for (int index = 0; index < (files as string[]).Length; index++)
				{
					// Every file in the partner's outbound folder is moved into the payload
					// folder, replacing any file with the same name.
					this.MoveFileSafely(FileHelper.L(((PartnerConfigBase)partner).OutboundDirectory(), (files as string[])[index]), this.GetPayloadPath(), true);
				}
				ManagedFile pending = new ManagedFile(partner.PendingDirectory());
				if (pending.IsAccessible())
				{
					object pendingFiles = pending.GetFileNames();
					for (int index = 0; index < (pendingFiles as string[]).Length; index++)
					{
						this.MoveFileSafely(FileHelper.L(partner.PendingDirectory(), (pendingFiles as string[])[index]), this.GetPayloadPath(), true);
					}
				}
				// The report and payload outputs are written as status files, so an upload's data
				// comes from the client's target bytes and not from a copied file.
				if (this.settings.compress)
				{
					this.SendPart(client, error, this.mdnReceivePlan.ReportInstruction, true);
					this.SendPart(client, error, this.mdnReceivePlan.PayloadInstruction, true);
					if (this.mdnReceivePlan.SignatureInstruction != null)
					{
						this.SendPart(client, error, this.mdnReceivePlan.SignatureInstruction, false);
					}
				}
				this.SendPart(client, error, this.evaluateInstruction, false);
				this.MoveFile(this.settings.host, this.GetOldPath());
			}
		}

		public void ApplyLogOptions(MailboxClient client, string error)
		{
			client.ReadText("LogOptions=request|status");
		}

		/// <summary>
		/// Writes the recipient's verdicts after a message is parsed: a report marker, the received
		/// upload bytes, the raw request, and pass or fail files for encryption, signature,
		/// compression and content. Nothing happens without a payload receive plan.
		/// </summary>
		public void ProcessAfterParseReport(MailboxClient client, string error)
		{
			string statusPath = "";
			string tempPath = "";
			this.AppendLog(MatchReader.JoinOrReplace<string, string, string>("After-parse report. Message: '", error, "'\r\n", 83, 19));
			InSituTestParser.ReceivePlan plan = this.payloadReceivePlan;
			if (plan != null)
			{
				// succeeded is passed as true, so a WhenFailed report never gets a marker. Other
				// requirements get an empty .sts file.
				if (this.ShouldWriteStatus(plan.ReportInstruction, true))
				{
					statusPath = FileHelper.L(this.GetOutPath(), ContextHelper.JoinStrings<string, string>(plan.ReportInstruction.ResponseId, ".sts", 'u', '<'));
					tempPath = ContextHelper.JoinStrings<string, string>(statusPath, ".tmp", '\u001A', 'S');
					As2Helper.WriteAsciiFile(this.context, tempPath, "", false);
					this.MoveFileSafely(tempPath, statusPath, true);
				}
				bool succeeded = FileHelper.RY(error);
				// The first upload takes the client's raw data when there is any. Otherwise it
				// takes the file named by GetLabel, moved to ResponseID.uld.
				InSituTestParser.UploadInstruction upload = (InSituTestParser.UploadInstruction)plan.UploadInstructions.ReadElement(0);
				if (upload != null && this.ShouldWriteStatus(upload, succeeded))
				{
					statusPath = FileHelper.L(this.GetOutPath(), ContextHelper.JoinStrings<string, string>(upload.ResponseId, ".uld", 'Ρ', 'Ϩ'));
					string workPath = FileHelper.L(this.GetOutPath(), ContextHelper.JoinStrings<string, string>(upload.ResponseId, ".wip", '͟', '̖'));
					if (client.GetRawData() != null && client.GetRawData().Length > 0)
					{
						As2Helper.WriteBytesFile(this.context, workPath, client.GetRawData(), false);
						this.MoveFileSafely(workPath, statusPath, true);
					}
					else
					{
						if (client.GetLabel() != null && HashDeriveBytes.GetStringLength<string>(client.GetLabel(), '͔', '͇') > 0)
						{
							this.MoveFileSafely(client.GetLabel(), statusPath, true);
						}
					}
				}
				// The request file is the client subject plus .req. It is moved only if
				// FileHelper.V accepts that path and a Transport-format upload exists.
				string requestPath = ContextHelper.JoinStrings<string, string>(client.GetSubject(), ".req", '\u0015', '\\');
				if (plan.PayloadInstruction != null && FileHelper.V(requestPath))
				{
					statusPath = FileHelper.L(this.GetOutPath(), ContextHelper.JoinStrings<string, string>(plan.PayloadInstruction.ResponseId, ".uld", '̝', '͔'));
					this.MoveFileSafely(requestPath, statusPath, true);
				}
				// Per-part and verify checks are held back while an error is set and parts remain.
				// With partCount 3 and index 1, a non-empty error skips them; at index 3 they run.
				bool waiting = (HashDeriveBytes.GetStringLength<string>(error, '±', '¢') != 0 && this.settings.timeout < this.partCount);
				if (!waiting)
				{
					// Extra uploads are written only when the client holds exactly one message per
					// extra upload. With 3 uploads and 2 messages, uploads 1 and 2 take message
					// bodies 0 and 1.
					if (plan.UploadInstructions.GetSize() > 1 && client.GetMessageCount() == plan.UploadInstructions.GetSize() - 1)
					{
						for (int index = 1; index < plan.UploadInstructions.GetSize(); index++)
						{
							InSituTestParser.UploadInstruction part = (InSituTestParser.UploadInstruction)plan.UploadInstructions.ReadElement(index);
							if (this.ShouldWriteStatus(part, succeeded))
							{
								statusPath = FileHelper.L(this.GetOutPath(), ContextHelper.JoinStrings<string, string>(part.ResponseId, ".uld", 'ŗ', 'Ğ'));
								string partPath = FileHelper.L(client.GetServer(), client.GetMessageBody(index - 1));
								this.MoveFileSafely(partPath, statusPath, true);
							}
						}
					}
					if (this.ShouldWriteStatus(plan.EncryptionInstruction, succeeded))
					{
						if (!FileHelper.RY(client.ReadText("EncryptionType")))
						{
							// Each verify check reads its own flag bits: encryption passes when
							// bit 1 is clear, signature when bits 4 and 8 are clear, and
							// compression when bit 2 is clear. A pass writes an empty _P file, and
							// a fail writes the error to an _N file.
							bool passed = (client.GetFlags() & 1) == 0;
							statusPath = FileHelper.L(this.GetOutPath(), MatchReader.JoinOrReplace<string, string, string>(plan.EncryptionInstruction.ResponseId, passed ? "_P" : "_N", ".sts", 32, 96));
							tempPath = ContextHelper.JoinStrings<string, string>(statusPath, ".tmp", 'Ǜ', 'ƒ');
							As2Helper.WriteAsciiFile(this.context, tempPath, passed ? "" : error, false);
							this.MoveFileSafely(tempPath, statusPath, true);
						}
					}
					if (this.ShouldWriteStatus(plan.SignatureInstruction, succeeded))
					{
						if (!FileHelper.RY(client.ReadText("SignatureType")))
						{
							bool passed = (client.GetFlags() & 12) == 0;
							statusPath = FileHelper.L(this.GetOutPath(), MatchReader.JoinOrReplace<string, string, string>(plan.SignatureInstruction.ResponseId, passed ? "_P" : "_N", ".sts", 565, 629));
							tempPath = ContextHelper.JoinStrings<string, string>(statusPath, ".tmp", 'ʿ', '˶');
							As2Helper.WriteAsciiFile(this.context, tempPath, passed ? "" : error, false);
							this.MoveFileSafely(tempPath, statusPath, true);
						}
					}
					if (this.ShouldWriteStatus(plan.CompressionInstruction, succeeded))
					{
						if (client.GetState() != 0)
						{
							bool passed = (client.GetFlags() & 2) == 0;
							statusPath = FileHelper.L(this.GetOutPath(), MatchReader.JoinOrReplace<string, string, string>(plan.CompressionInstruction.ResponseId, passed ? "_P" : "_N", ".sts", 63, 127));
							tempPath = ContextHelper.JoinStrings<string, string>(statusPath, ".tmp", 'Κ', 'ϓ');
							As2Helper.WriteAsciiFile(this.context, tempPath, passed ? "" : error, false);
							this.MoveFileSafely(tempPath, statusPath, true);
						}
					}
					// Content check i compares attachment i with the text FileHelper.n returns for
					// the received part. Index 0 uses the label, and index i uses message body i -
					// 1.
					for (int index = 0; index < plan.ContentInstructions.GetSize(); index++)
					{
						InSituTestParser.Instruction content = (InSituTestParser.Instruction)plan.ContentInstructions.ReadElement(index);
						if (this.ShouldWriteStatus(content, succeeded))
						{
							string expected = (string)this.attachments.ReadElement(index);
							string received;
							try
							{
								if (index == 0)
								{
									received = FileHelper.n(this.context, client.GetLabel());
								}
								else
								{
									received = FileHelper.n(this.context, client.GetMessageBody(index - 1));
								}
							}
							catch (Exception exception)
							{
								// A read failure becomes a TaskException and leaves this method,
								// so the remaining content checks are not written.
								throw new TaskException(FileHelper.RA(exception));
							}
							bool matched = ConnectorBase.AreEqual<string, string>(expected, received, 826, '̃');
							statusPath = FileHelper.L(this.GetOutPath(), content.ResponseId + (matched ? "_P" : "_N") + ".sts");
							tempPath = statusPath + ".tmp";
							As2Helper.WriteAsciiFile(this.context, tempPath, matched ? "" : ("Expected " + expected + "; received " + received), false);
							this.MoveFileSafely(tempPath, statusPath, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the recipient's send-side results. The exchange succeeds only when FileHelper.RY
		/// accepts the MDN error and the client flags are all zero. Reliable tests skip every
		/// output on failure, and the request file is moved only when an evaluation instruction
		/// exists.
		/// </summary>
		public void ProcessSendResult(MailboxClient client, string mdnError, string receiveError)
		{
			bool mdnSent = FileHelper.RY(mdnError);
			bool flagsClear = client.GetFlags() == 0;
			bool succeeded = (mdnSent && flagsClear);
			string statusPath;
			string tempPath;
			bool skip = !succeeded && this.IsReliable();
			if (!skip)
			{
				InSituTestParser.SendPlan plan = this.mdnSendPlan;
				if (plan != null)
				{
					if (plan.ReportInstruction != null)
					{
						// A WhenFailed instruction is written only when the MDN failed. Other
						// requirements are always written, with _P or _N chosen by the MDN
						// outcome.
						if (!mdnSent || plan.ReportInstruction.Requirement != InSituTestParser.WhenFailedRequirement)
						{
							statusPath = FileHelper.L(this.GetOutPath(), MatchReader.JoinOrReplace<string, string, string>(plan.ReportInstruction.ResponseId, mdnSent ? "_P" : "_N", ".sts", 824, 888));
							tempPath = ContextHelper.JoinStrings<string, string>(statusPath, ".tmp", 'ʸ', '˱');
							As2Helper.WriteAsciiFile(this.context, tempPath, mdnSent ? "" : mdnError, false);
							this.MoveFileSafely(tempPath, statusPath, true);
						}
					}
					if (plan.PayloadInstruction != null)
					{
						if (!mdnSent || plan.PayloadInstruction.Requirement != InSituTestParser.WhenFailedRequirement)
						{
							try
							{
								statusPath = FileHelper.L(this.GetOutPath(), ContextHelper.JoinStrings<string, string>(plan.PayloadInstruction.ResponseId, ".uld", '΅', 'ό'));
								BinaryResultReader buffer = new BinaryResultReader();
								// The upload file is the HTTP request header text, a CRLF, and
								// then the client attachment bytes. Any failure is swallowed, so
								// only this file is lost.
								buffer.WriteBytes(FileHelper.cb(ContextHelper.JoinStrings<string, string>(ContextHelper.BuildHeaderText(As2Helper.GetHttpRequest(this.context)), "\r\n", 'ϖ', 'Ο'), "US-ASCII"));
								buffer.WriteBytes(client.GetAttachment());
								tempPath = ContextHelper.JoinStrings<string, string>(statusPath, ".tmp", 'Ǒ', 'Ƙ');
								As2Helper.WriteBytesFile(this.context, tempPath, buffer.GetBytes(), false);
								this.MoveFileSafely(tempPath, statusPath, true);
								buffer.Close();
							}
							catch (Exception)
							{
							}
						}
					}
					if (plan.UploadInstructions != null)
					{
						for (int index = 0; index < plan.UploadInstructions.GetSize(); index++)
						{
							InSituTestParser.UploadInstruction upload = (InSituTestParser.UploadInstruction)plan.UploadInstructions.ReadElement(index);
							if (!mdnSent || upload.Requirement != InSituTestParser.WhenFailedRequirement)
							{
								statusPath = FileHelper.L(this.GetOutPath(), ContextHelper.JoinStrings<string, string>(upload.ResponseId, ".uld", 'Ρ', 'Ϩ'));
								tempPath = ContextHelper.JoinStrings<string, string>(statusPath, ".tmp", 'ʔ', '˝');
								As2Helper.WriteBytesFile(this.context, tempPath, client.GetAttachment(), false);
								this.MoveFileSafely(tempPath, statusPath, true);
							}
						}
					}
				}
				// The evaluation failure text gathers the receive error and the MDN error. Each is
				// added only when its own check failed.
				InSituTestParser.Instruction evaluate = this.evaluateInstruction;
				if (evaluate != null)
				{
					object failure = "";
					if (!succeeded)
					{
						failure = MessageDecryptor.n<string, string, string, string>(failure as string, "Receive failed: ", receiveError, "\r\n", 303, 'ł');
					}
					if (!mdnSent)
					{
						failure = MessageDecryptor.n<string, string, string, string>((string)failure, "Send MDN failed: ", mdnError, "\r\n", 617, 'Ȅ');
					}
					statusPath = FileHelper.L(this.GetOutPath(), MatchReader.JoinOrReplace<string, string, string>(evaluate.ResponseId, succeeded ? "_P" : "_N", ".sts", 156, 220));
					tempPath = ContextHelper.JoinStrings<string, string>(statusPath, ".tmp", '̂', '͋');
					As2Helper.WriteAsciiFile(this.context, tempPath, succeeded ? "" : (failure as string), false);
					this.MoveFileSafely(tempPath, statusPath, true);
					this.MoveFile(this.settings.host, this.GetOldPath());
				}
			}
		}

		/// <summary>
		/// Returns false for a null instruction, or for a WhenFailed instruction when the step
		/// succeeded. Every other case returns true, so Always, Optional and unrecognised
		/// requirements are always written.
		/// </summary>
		private bool ShouldWriteStatus(InSituTestParser.Instruction instruction, bool succeeded)
		{
			bool result;
			if (instruction == null)
			{
				result = false;
			}
			else
			{
				if (succeeded && instruction.Requirement == InSituTestParser.WhenFailedRequirement)
				{
					result = false;
				}
				else
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Picks a name under the output folder and the bytes for one instruction, then writes them
		/// through a .tmp file. All exceptions are logged, so one failed output does not stop the
		/// caller's sequence.
		/// </summary>
		public void SendPart(ProtocolClient client, string error, InSituTestParser.Instruction instruction, bool isStatus)
		{
			string targetPath;
			object data;
			try
			{
				targetPath = this.GetOutPath();
				// A WhenFailed instruction is skipped whenever FileHelper.RY accepts the error. It
				// is still named when the instruction is null, but that case throws and is only
				// logged.
				if (instruction.Requirement == InSituTestParser.WhenFailedRequirement)
				{
					if (FileHelper.RY(error))
					{
						return;
					}
				}
				targetPath = FileHelper.L(targetPath, instruction.ResponseId);
				// When the From and To headers are equal and not empty, _send is added to the name
				// so both roles of a loopback test write distinct files.
				bool flag = (ConnectorBase.AreEqual<string, string>(this.settings.realm, this.settings.domain, 165, '\u009C') && !ConnectorBase.AreEqual<string, string>(this.settings.realm, "", 458, 'ǳ'));
				if (flag)
				{
					targetPath = ContextHelper.JoinStrings<string, string>(targetPath, "_send", 'Ǣ', 'ƫ');
				}
				// Uploads end in .uld and status files in .sts. Other instructions end in _P.sts
				// or _N.sts depending on the error. For example, ResponseID r7 on a loopback
				// becomes r7_send_P.sts.
				if (instruction is InSituTestParser.UploadInstruction)
				{
					targetPath = ContextHelper.JoinStrings<string, string>(targetPath, ".uld", 'ϼ', 'ε');
				}
				else
				{
					if (isStatus)
					{
						targetPath = ContextHelper.JoinStrings<string, string>(targetPath, ".sts", '̩', '͠');
					}
					else
					{
						targetPath = ContextHelper.JoinStrings<string, string>(targetPath, FileHelper.RY(error) ? "_P.sts" : "_N.sts", 'Í', '\u0084');
					}
				}
				data = null;
				if (instruction is InSituTestParser.UploadInstruction)
				{
					InSituTestParser.UploadInstruction upload = (InSituTestParser.UploadInstruction)instruction;
					if (isStatus)
					{
						// With a synchronous MDN the status data is the client's target bytes
						// alone. Otherwise a Transport upload is preceded by the target name in
						// US-ASCII.
						if (this.settings.sign)
						{
							if (upload.DeliveryKind == InSituTestParser.TransportKind)
							{
								data = client.GetTargetBytes();
							}
							else
							{
								data = client.GetTargetBytes();
							}
						}
						else
						{
							BinaryResultReader buffer = new BinaryResultReader();
							if (upload.DeliveryKind == InSituTestParser.TransportKind)
							{
								buffer.WriteBytes(FileHelper.cb(client.GetTargetName(), "US-ASCII"));
							}
							buffer.WriteBytes(client.GetTargetBytes());
							data = buffer.GetBytes();
						}
					}
					else
					{
						if (upload.DeliveryKind == InSituTestParser.TransportKind)
						{
							string requestPath = ContextHelper.JoinStrings<string, string>(client.GetNotes(), ".req", 'Ĺ', 'Ű');
							if (FileHelper.V(requestPath))
							{
								InSituTestParser.CopyFile(ContextHelper.JoinStrings<string, string>(client.GetNotes(), ".req", '\u008E', 'Ç'), targetPath);
							}
						}
						else
						{
							// With several attachments, the upload's PartIndex picks a 1-based
							// attachment. A name that is not accessible is retried under the
							// payload folder, and copy failures are ignored.
							if (this.attachments.GetSize() > 1)
							{
								try
								{
									int partIndex = upload.PartIndex - 1;
									string sourcePath = (string)this.attachments.ReadElement(partIndex);
									if (!new ManagedFile(sourcePath).IsAccessible())
									{
										sourcePath = FileHelper.L(this.GetPayloadPath(), sourcePath);
									}
									InSituTestParser.CopyFile(sourcePath, targetPath);
								}
								catch (Exception)
								{
								}
							}
							else
							{
								// A single payload prefers the client's binary value. Otherwise it
								// copies the file named by the label text, or writes nothing when
								// FileHelper.RY accepts that text.
								if (client.GetBinaryValue() != null && client.GetBinaryValue().Length > 0)
								{
									data = client.GetBinaryValue();
								}
								else
								{
									if (FileHelper.RY(client.GetLabelText()))
									{
										data = null;
									}
									else
									{
										InSituTestParser.CopyFile(client.GetLabelText(), targetPath);
									}
								}
							}
						}
					}
				}
				else
				{
					// A non-upload instruction's data is the error text in US-ASCII.
					data = FileHelper.cb(error, "US-ASCII");
				}
				// A copy already written straight to targetPath leaves data null, so nothing is
				// written again here.
				if (data as byte[] != null)
				{
					string tempPath = ContextHelper.JoinStrings<string, string>(targetPath, ".tmp", 'ʈ', 'ˁ');
					As2Helper.WriteBytesFile(this.context, tempPath, (byte[])data, false);
					this.MoveFileSafely(tempPath, targetPath, true);
				}
			}
			catch (Exception exception)
			{
				this.AppendLog("ERROR:\r\n***BEGIN ERROR***\r\n" + FileHelper.RA(exception) + FileHelper.Rn(exception) + "\r\n***END ERROR***\r\n");
			}
		}

		/// <summary>
		/// Moves without replacing, so an existing target is left in place before FileHelper.V
		/// runs.
		/// </summary>
		public void MoveFile(string source, string target)
		{
			this.MoveFileSafely(source, target, false);
		}

		/// <summary>
		/// With replace set, an existing accessible target is deleted first. The move is then
		/// logged and both paths are passed to FileHelper.V.
		/// </summary>
		public void MoveFileSafely(string source, string target, bool replace)
		{
			object targetFile = new ManagedFile(target);
			bool keep = (!replace || !(targetFile as ManagedFile).Exists() || !(targetFile as ManagedFile).IsAccessible());
			if (!keep)
			{
				((ManagedFile)targetFile).TryDelete();
			}
			object message = new string[5];
			(message as string[])[0] = "Moving file '";
			(message as string[])[1] = source;
			(message as string[])[2] = "' to '";
			(message as string[])[3] = target;
			(message as string[])[4] = "'.";
			this.AppendLog(StringPacketBuffer.JoinStrings(message as string[], 'ģ', 365));
			FileHelper.V(source, target);
		}

		/// <summary>
		/// When the target is a folder, the file keeps the part PathSequence.GetPathPart takes from
		/// source. File.Copy overwrites an existing target.
		/// </summary>
		public static void CopyFile(string source, string target)
		{
			bool isDirectory = NamespaceXml.DirectoryExists<string>(target, 713, 761);
			if (isDirectory)
			{
				target = As2FileTransfer.CombinePaths<string, string>(target, PathSequence.GetPathPart<string>(source, 965, 991), 465, 'Ƹ');
			}
			System.IO.File.Copy(source, target, true);
		}

		/// <summary>
		/// Fixes the requirement and delivery codes once per type. Code compares against these
		/// fields, never against literal numbers.
		/// </summary>
		static InSituTestParser()
		{
			InSituTestParser.AlwaysRequirement = 1;
			InSituTestParser.WhenFailedRequirement = 2;
			InSituTestParser.OptionalRequirement = 3;
			InSituTestParser.TransportKind = 1;
			InSituTestParser.PayloadKind = 2;
		}

		/// <summary>
		/// Requirement holds one of the requirement codes, or 0 when unrecognised. ResponseId is
		/// the base name that output files are built from.
		/// </summary>
		public class Instruction
		{
			public int Requirement;

			public string ResponseId;

			public Instruction()
			{
			}
		}

		/// <summary>
		/// DeliveryKind holds TransportKind or PayloadKind, or 0 when unrecognised. PartIndex is
		/// the 1-based MultipartIndex, or 0 when missing.
		/// </summary>
		public sealed class UploadInstruction : InSituTestParser.Instruction
		{
			public int DeliveryKind;

			public int PartIndex;

			public UploadInstruction()
			{
			}
		}

		/// <summary>
		/// The lists start empty and the single slots start null, so callers test the slots for
		/// null before use.
		/// </summary>
		public sealed class SendPlan
		{
			public InSituTestParser.Instruction ReportInstruction = null;

			public RecordList UploadInstructions = new RecordList();

			public InSituTestParser.UploadInstruction PayloadInstruction = null;

			public InSituTestParser.Instruction ReliabilityInstruction = null;

			public SendPlan()
			{
			}
		}

		/// <summary>
		/// ContentInstructions pairs by index with the parser's attachments, and UploadInstructions
		/// index 0 is treated as the main upload.
		/// </summary>
		public sealed class ReceivePlan : InSituTestParser.Instruction
		{
			public InSituTestParser.Instruction ReportInstruction = null;

			public RecordList UploadInstructions = new RecordList();

			public InSituTestParser.UploadInstruction PayloadInstruction = null;

			public InSituTestParser.Instruction EncryptionInstruction = null;

			public InSituTestParser.Instruction SignatureInstruction = null;

			public InSituTestParser.Instruction CompressionInstruction = null;

			public RecordList ContentInstructions = new RecordList();

			public ReceivePlan()
			{
			}
		}
	}
}
