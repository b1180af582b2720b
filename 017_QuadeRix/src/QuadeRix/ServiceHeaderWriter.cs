/*
 * Builds and parses a RosettaNet-style service header as XML, in one of two layouts chosen by
 * GetVersion(): version 1 uses an ActivityControl block with an attachment manifest, and version 0
 * uses ProcessIdentity, ServiceRoute and TransactionControl blocks. The constructor allocates
 * every text buffer and then calls WriteHeader, which resets each value through its setter.
 * BuildContent turns the current values into XML text. ValidateContent goes the other way: it
 * walks the parsed document with RequireField and SetRequiredField and fills the same buffers. The
 * getters and setters work on the same fields and the shared state object, so a header can be
 * parsed, edited and rebuilt. An action and a signal exclude each other, and both the setters and
 * the readers keep that rule.
 */
using System.Collections;
using MelmeTro;
namespace QuadeRix
{
	internal sealed class ServiceHeaderWriter : RnifHeaderBase
	{
		/// <summary>
		/// Business activity identifier; only the version 1 layout writes and reads it.
		/// </summary>
		private TextBuffer2 activityId;
		private TextBuffer2 fromRole;
		private TextBuffer2 fromService;
		private TextBuffer2 responseMessageStandard;
		private TextBuffer2 responseVersion;
		private TextBuffer2 trackingId;
		private TextBuffer2 toService;
		/// <summary>
		/// Number of attachments seen when the manifest was last written or read; OnBeforeBuild
		/// compares the current list size against it.
		/// </summary>
		private int attachmentCount;
		/// <summary>
		/// Selects the action branch of either layout; SetActionEnabled, SetSignalEnabled and both
		/// readers keep it opposite to state.Signal.
		/// </summary>
		private bool actionEnabled;
		private TextBuffer2 actionVersion;
		private TextBuffer2 signalVersion;
		private TextBuffer2 pipInstanceId;
		private TextBuffer2 processCode;
		/// <summary>
		/// Holds ConnectionSettings items; each is written as a QualityOfServiceElement, with
		/// GetValue as the classification code and GetLabel as Value. Only the version 1 layout
		/// uses it.
		/// </summary>
		private ElementList qualityElements;
		private TextBuffer2 partnerIdentifier;
		/// <summary>
		/// Chooses between KnownInitiatingPartner and UnknownInitiatingPartner, and decides whether
		/// the partner URL is written or read.
		/// </summary>
		private bool knownPartner;
		/// <summary>
		/// When set through SetContext, attachments read from the manifest are matched against this
		/// handler's parts instead of being created fresh.
		/// </summary>
		private RnifRequestHandler handler;
		private TextBuffer2 toPartnerId;
		/// <summary>
		/// Shared holder for the header instance id, action and signal flags, attachment context
		/// and several codes used by both layouts.
		/// </summary>
		private ServiceHeaderWriterState.HeaderState state;
		/// <summary>
		/// Every buffer must exist before WriteHeader runs, because each setter it calls writes
		/// into one of these buffers.
		/// </summary>
		public ServiceHeaderWriter(object owner) : base(owner, "Service")
		{
			this.state = new ServiceHeaderWriterState.HeaderState();
			this.state.HeaderInstanceId = new TextBuffer2();
			this.activityId = new TextBuffer2();
			this.state.FreeFormText = new TextBuffer2();
			this.fromRole = new TextBuffer2();
			this.fromService = new TextBuffer2();
			this.flagValue = false;
			this.state.ResponseActionCode = new TextBuffer2();
			this.responseMessageStandard = new TextBuffer2();
			this.responseVersion = new TextBuffer2();
			this.trackingId = new TextBuffer2();
			this.extraStore = new TextBuffer2();
			this.toService = new TextBuffer2();
			this.itemList = new ElementList();
			this.attachmentCount = 0;
			this.actionEnabled = false;
			this.state.ActionCode = new TextBuffer2();
			this.state.ActionMessageStandard = new TextBuffer2();
			this.actionVersion = new TextBuffer2();
			this.state.Signal = false;
			base.headerStore = new TextBuffer2();
			this.signalVersion = new TextBuffer2();
			this.itemIndex = 0;
			this.state.PartnerDefinedPayloadId = new TextBuffer2();
			this.state.PipCode = new TextBuffer2();
			this.pipInstanceId = new TextBuffer2();
			this.footerStore = new TextBuffer2();
			this.processCode = new TextBuffer2();
			this.qualityElements = new ElementList();
			this.commentStore = new TextBuffer2();
			this.partnerIdentifier = new TextBuffer2();
			this.signatureStore = new TextBuffer2();
			this.knownPartner = true;
			this.handler = null;
			this.state.AttachmentIndex = 0;
			this.state.AttachmentFileName = "";
			base.hasSignature = true;
			this.state.UniformResourceLocator = new TextBuffer2();
			this.correlationStore = new TextBuffer2();
			this.certificateStore = new TextBuffer2();
			this.toPartnerId = new TextBuffer2();
			this.keyStore = new TextBuffer2();
			this.state.GlobalTransactionCode = new TextBuffer2();
			this.digestStore = new TextBuffer2();
			// Gives every field its default value, such as the DUNS domain and a known partner,
			// before any caller sets values.
			this.WriteHeader();
		}
		/// <summary>
		/// Puts every header value back to its default by calling the matching setter with an empty
		/// string, false or zero. A ConnectionException thrown by any setter is caught here, and
		/// FinalizeParser still runs in every case.
		/// </summary>
		protected internal void WriteHeader()
		{
			try
			{
				this.SetActivityIdentifier("");
				this.SetPartnerRole("");
				this.SetFromService("");
				this.SetResponse(false);
				this.SetResponseAction("");
				this.StringToString("");
				this.SetStandardVersion("");
				this.SetTrackingId("");
				this.SetToRole("");
				this.SetToService("");
				ListClearer.ClearList<ArrayList>(this.itemList, '\u0315', '\u0346');
				// The order matters: SetActionEnabled(false) turns the signal on, and
				// SetSignalEnabled(false) then turns the action back on and the signal off. A
				// fresh header therefore ends with an action and no signal.
				this.SetActionEnabled(false);
				this.SetActionCode("");
				this.SetActionMessageStandard("");
				this.SetActionVersion("");
				this.SetSignalEnabled(false);
				this.SetSignalCode("");
				this.SetSignalVersion("");
				this.SetProcessCode("");
				this.SetUsageMode(0);
				this.SetPartnerDefinedPayloadId("");
				this.SetPipCode("");
				this.SetPipInstanceId("");
				this.SetPipVersion("");
				ListClearer.ClearList<ArrayList>(this.qualityElements, '\u018C', '\u01DF');
				// DUNS is the default partner domain; ReadActivityControl also falls back to DUNS
				// when a known partner has no domain element.
				this.SetPartnerDomain("DUNS");
				this.SetPartnerIdentifier("");
				this.SetLocationId("");
				this.SetUniformResourceLocator("");
				this.SetKnownPartner(true);
				// Despite its name, this call writes the empty string into state.HeaderInstanceId.
				this.GetAttributeValueByName("");
				this.SetFromPartnerId("");
				this.SetFromPartnerClassification("");
				this.SetToPartnerId("");
				this.SetToPartnerClassification("");
				this.SetTransactionInstanceId("");
				this.SetGlobalTransactionCode("");
			}
			catch (ConnectionException)
			{
			}
			finally
			{
				// Runs whether or not a setter threw.
				base.FinalizeParser();
			}
		}
		/// <summary>
		/// Marks the header dirty when the attachment list has changed size since the last manifest
		/// write or read. For example, if the manifest was written with 2 attachments and one more
		/// is added, then 3 != 2 and isDirty is set. The flag is never cleared here.
		/// </summary>
		protected internal override void OnBeforeBuild()
		{
			bool asd = this.itemList.GetCount() == this.attachmentCount;
			if (!asd)
			{
				base.isDirty = true;
			}
		}
		/// <summary>
		/// Gives the reader the request whose parts hold the attachments, the part index where
		/// matching starts, and the file name to give each matched attachment.
		/// </summary>
		public void SetContext(RnifRequestHandler requestHandler, int partOffset, string fileName)
		{
			this.handler = requestHandler;
			this.state.AttachmentIndex = partOffset;
			this.state.AttachmentFileName = fileName;
		}
		/// <summary>
		/// Assembles the whole XML text in a new buffer on each call. Version 1 and version 0
		/// select both the DTD and the body layout. Any other version still gets the ServiceHeader
		/// and ProcessControl elements, but they are empty.
		/// </summary>
		protected internal override string BuildContent()
		{
			TextBuffer2 root = new TextBuffer2();
			// hasSignature decides whether the XML declaration and DOCTYPE lines are written;
			// HasXmlDeclaration and SetXmlDeclaration read and set it.
			if (base.hasSignature)
			{
				root.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
				if (this.GetVersion() == 1)
				{
					root.Append("<!DOCTYPE ServiceHeader SYSTEM \"ServiceHeader_MS_V02_00.dtd\">\r\n");
				}
				else
				{
					if (this.GetVersion() == 0)
					{
						root.Append("<!DOCTYPE ServiceHeader SYSTEM \"ServiceHeaderPartMessageGuideline.dtd\">\r\n");
					}
				}
			}
			this.WriteStartElement(root, "ServiceHeader", 0, true);
			this.WriteStartElement(root, "ProcessControl", 1, true);
			if (this.GetVersion() == 1)
			{
				this.WriteActivityControl(root);
			}
			else
			{
				if (this.GetVersion() == 0)
				{
					this.WriteProcessControl(root);
				}
			}
			this.WriteEndTagIndented(root, "ProcessControl", 1);
			this.WriteEndTagIndented(root, "ServiceHeader", 0);
			// GetText returns an object; if the value is not a string, the as cast turns it into
			// null.
			object content = root.GetText();
			return content as string;
		}
		/// <summary>
		/// Writes the version 0 body. Depth starts at 2 and is moved up with depth++ on each open
		/// and down with depth - 1 on each close, so nesting stays balanced. For example,
		/// ProcessIdentity is written at 2, its children at 3, and it is closed at 2.
		/// TransactionControl opens at 2 and closes at 2, with its children at 3. Opens and closes
		/// must stay paired on every branch below.
		/// </summary>
		private void WriteProcessControl(TextBuffer2 root)
		{
			int depth = 2;
			this.WriteStartElement(root, "ProcessIdentity", depth++, true);
			this.WriteElement(root, "GlobalProcessCode", this.processCode, depth);
			this.WriteElement(root, "GlobalProcessIndicatorCode", this.state.PipCode, depth);
			this.WriteNestedElement(root, "initiatingPartner", "GlobalBusinessIdentifier", this.partnerIdentifier, depth);
			this.WriteElement(root, "InstanceIdentifier", this.pipInstanceId, depth);
			this.WriteElement(root, "VersionIdentifier", this.footerStore, depth);
			this.WriteEndTagIndented(root, "ProcessIdentity", depth = depth - 1);
			this.WriteStartElement(root, "ServiceRoute", depth++, true);
			this.WriteStartElement(root, "fromService", depth++, true);
			this.WriteNestedElement(root, "BusinessServiceDescription", "GlobalBusinessServiceCode", this.fromService, depth);
			this.WriteEndTagIndented(root, "fromService", depth = depth - 1);
			this.WriteStartElement(root, "toService", depth++, true);
			this.WriteNestedElement(root, "BusinessServiceDescription", "GlobalBusinessServiceCode", this.toService, depth);
			this.WriteEndTagIndented(root, "toService", depth = depth - 1);
			this.WriteEndTagIndented(root, "ServiceRoute", depth = depth - 1);
			this.WriteStartElement(root, "TransactionControl", depth++, true);
			// The attempt count is always written as the literal 1.
			this.WriteElementValue(root, "AttemptCount", "1", depth);
			this.WriteStartElement(root, "PartnerRoleRoute", depth++, true);
			this.WriteStartElement(root, "fromRole", depth++, true);
			this.WriteNestedElement(root, "PartnerRoleDescription", "GlobalPartnerRoleClassificationCode", this.fromRole, depth);
			this.WriteEndTagIndented(root, "fromRole", depth = depth - 1);
			this.WriteStartElement(root, "toRole", depth++, true);
			this.WriteNestedElement(root, "PartnerRoleDescription", "GlobalPartnerRoleClassificationCode", this.extraStore, depth);
			this.WriteEndTagIndented(root, "toRole", depth = depth - 1);
			this.WriteEndTagIndented(root, "PartnerRoleRoute", depth = depth - 1);
			this.WriteStartElement(root, "TransactionIdentity", depth++, true);
			this.WriteElement(root, "GlobalTransactionCode", this.state.GlobalTransactionCode, depth);
			this.WriteElement(root, "InstanceIdentifier", this.digestStore, depth);
			this.WriteEndTagIndented(root, "TransactionIdentity", depth = depth - 1);
			// With an action, ActionControl opens here and stays open around PartnerRoute; it is
			// closed in the matching branch further down.
			bool asd = !this.actionEnabled;
			if (!asd)
			{
				this.WriteStartElement(root, "ActionControl", depth++, true);
				this.WriteStartElement(root, "ActionIdentity", depth++, true);
				this.WriteElement(root, "GlobalBusinessActionCode", this.state.ActionCode, depth);
				this.WriteElement(root, "InstanceIdentifier", this.state.HeaderInstanceId, depth);
				asd = this.actionVersion.GetLength() <= 0;
				if (!asd)
				{
					this.WriteElement(root, "VersionIdentifier", this.actionVersion, depth);
				}
				this.WriteEndTagIndented(root, "ActionIdentity", depth = depth - 1);
				// The document function code follows flagValue: Response when the header answers
				// an earlier action, Request otherwise.
				this.WriteElementValue(root, "GlobalDocumentFunctionCode", this.flagValue ? "Response" : "Request", depth);
			}
			else
			{
				// With a signal and no action, SignalControl opens here. Its SignalIdentity and
				// closing tag are written only after PartnerRoute.
				asd = !this.state.Signal;
				if (!asd)
				{
					this.WriteStartElement(root, "SignalControl", depth++, true);
				}
			}
			// inResponseTo is written whenever flagValue is set. It sits at depth 4 inside an open
			// ActionControl or SignalControl, and at depth 3 when neither is open.
			asd = !this.flagValue;
			if (!asd)
			{
				this.WriteStartElement(root, "inResponseTo", depth++, true);
				this.WriteStartElement(root, "ActionIdentity", depth++, true);
				this.WriteElement(root, "GlobalBusinessActionCode", this.state.ResponseActionCode, depth);
				this.WriteElement(root, "InstanceIdentifier", this.trackingId, depth);
				asd = this.responseVersion.GetLength() <= 0;
				if (!asd)
				{
					this.WriteElement(root, "VersionIdentifier", this.responseVersion, depth);
				}
				this.WriteEndTagIndented(root, "ActionIdentity", depth = depth - 1);
				this.WriteEndTagIndented(root, "inResponseTo", depth = depth - 1);
			}
			// For a signal, the header instance id goes straight under SignalControl; for an
			// action, it went inside ActionIdentity above.
			asd = !this.state.Signal;
			if (!asd)
			{
				this.WriteElement(root, "InstanceIdentifier", this.state.HeaderInstanceId, depth);
			}
			this.WriteStartElement(root, "PartnerRoute", depth++, true);
			this.WriteStartElement(root, "fromPartner", depth++, true);
			this.WriteStartElement(root, "PartnerDescription", depth++, true);
			this.WriteNestedElement(root, "BusinessDescription", "GlobalBusinessIdentifier", this.correlationStore, depth);
			this.WriteElement(root, "GlobalPartnerClassificationCode", this.certificateStore, depth);
			this.WriteEndTagIndented(root, "PartnerDescription", depth = depth - 1);
			this.WriteEndTagIndented(root, "fromPartner", depth = depth - 1);
			this.WriteStartElement(root, "toPartner", depth++, true);
			this.WriteStartElement(root, "PartnerDescription", depth++, true);
			this.WriteNestedElement(root, "BusinessDescription", "GlobalBusinessIdentifier", this.toPartnerId, depth);
			this.WriteElement(root, "GlobalPartnerClassificationCode", this.keyStore, depth);
			this.WriteEndTagIndented(root, "PartnerDescription", depth = depth - 1);
			this.WriteEndTagIndented(root, "toPartner", depth = depth - 1);
			this.WriteEndTagIndented(root, "PartnerRoute", depth = depth - 1);
			// Closes whichever of ActionControl or SignalControl was opened above. If neither was
			// opened, only PartnerRoute was written at depth 3 and no close is needed here.
			asd = !this.actionEnabled;
			if (!asd)
			{
				this.WriteEndTagIndented(root, "ActionControl", depth = depth - 1);
			}
			else
			{
				asd = !this.state.Signal;
				if (!asd)
				{
					this.WriteStartElement(root, "SignalIdentity", depth++, true);
					this.WriteElement(root, "GlobalBusinessSignalCode", base.headerStore, depth);
					this.WriteElement(root, "VersionIdentifier", this.signalVersion, depth);
					this.WriteEndTagIndented(root, "SignalIdentity", depth = depth - 1);
					this.WriteEndTagIndented(root, "SignalControl", depth = depth - 1);
				}
			}
			// Every branch leaves depth at 3 at this point, so TransactionControl closes at 2,
			// matching where it opened.
			this.WriteEndTagIndented(root, "TransactionControl", depth = depth - 1);
		}
		/// <summary>
		/// Writes the version 1 body at fixed depths. Optional elements such as messageStandard,
		/// standardVersion and description are skipped when their buffer is empty. The manifest
		/// also records the attachment count that OnBeforeBuild checks later.
		/// </summary>
		private void WriteActivityControl(TextBuffer2 messageRoot)
		{
			// One scratch buffer is reused for each attachment field and for the count, and it is
			// Set again before every use.
			TextBuffer2 subElement = new TextBuffer2();
			this.WriteStartElement(messageRoot, "ActivityControl", 2, true);
			this.WriteElement(messageRoot, "BusinessActivityIdentifier", this.activityId, 3);
			this.WriteStartElement(messageRoot, "MessageControl", 3, true);
			this.WriteNestedElement(messageRoot, "fromRole", "GlobalPartnerRoleClassificationCode", this.fromRole, 4);
			this.WriteNestedElement(messageRoot, "fromService", "GlobalBusinessServiceCode", this.fromService, 4);
			// The inReplyTo block appears only for a response. It carries the response action
			// code, the optional message standard and version, and the tracking id.
			bool asd = !this.flagValue;
			if (!asd)
			{
				this.WriteStartElement(messageRoot, "inReplyTo", 4, true);
				this.WriteStartElement(messageRoot, "ActionControl", 5, true);
				this.WriteStartElement(messageRoot, "ActionIdentity", 6, true);
				this.WriteElement(messageRoot, "GlobalBusinessActionCode", this.state.ResponseActionCode, 7);
				asd = this.responseMessageStandard.GetLength() <= 0;
				if (!asd)
				{
					this.WriteNestedBlock(messageRoot, "messageStandard", "FreeFormText", this.state.FreeFormText.GetText(), this.responseMessageStandard, 7);
				}
				asd = this.responseVersion.GetLength() <= 0;
				if (!asd)
				{
					this.WriteNestedElement(messageRoot, "standardVersion", "VersionIdentifier", this.responseVersion, 7);
				}
				this.WriteEndTagIndented(messageRoot, "ActionIdentity", 6);
				this.WriteNestedElement(messageRoot, "messageTrackingID", "InstanceIdentifier", this.trackingId, 6);
				this.WriteEndTagIndented(messageRoot, "ActionControl", 5);
				this.WriteEndTagIndented(messageRoot, "inReplyTo", 4);
			}
			this.WriteStartElement(messageRoot, "Manifest", 4, true);
			// Each item in itemList must be an AttachmentMessage, or the cast throws.
			for (int index = 0; index < this.itemList.GetCount(); index++)
			{
				AttachmentMessage attachment = (AttachmentMessage)this.itemList.GetAt(index);
				this.WriteStartElement(messageRoot, "Attachment", 5, true);
				subElement.Set(attachment.GetMessageText());
				asd = subElement.GetLength() <= 0;
				if (!asd)
				{
					this.WriteNestedBlock(messageRoot, "description", "FreeFormText", this.state.FreeFormText.GetText(), subElement, 6);
				}
				subElement.Set(attachment.GetContentName());
				this.WriteElement(messageRoot, "GlobalMimeTypeQualifierCode", subElement, 6);
				subElement.Set(attachment.GetDisplayName());
				// When dE("cid:") returns false, the URI is rebuilt as "cid:" followed by the
				// display name before it is written.
				asd = subElement.dE("cid:");
				if (!asd)
				{
					subElement.Set("cid:");
					subElement.Append(attachment.GetDisplayName());
				}
				this.WriteElement(messageRoot, "UniversalResourceIdentifier", subElement, 6);
				this.WriteEndTagIndented(messageRoot, "Attachment", 5);
			}
			// Records the count just written, so OnBeforeBuild marks the header dirty only if the
			// list size changes after this point.
			this.attachmentCount = this.itemList.GetCount();
			subElement.Set("");
			// The scratch buffer is emptied and then passed to v with the count, before it is
			// written as CountableAmount.
			subElement.v(this.attachmentCount);
			this.WriteNestedElement(messageRoot, "numberOfAttachments", "CountableAmount", subElement, 5);
			this.WriteStartElement(messageRoot, "ServiceContentControl", 5, true);
			// Inside ServiceContentControl exactly one of ActionIdentity or SignalIdentity is
			// written. If neither flag is set, the element stays empty.
			asd = !this.actionEnabled;
			if (!asd)
			{
				this.WriteStartElement(messageRoot, "ActionIdentity", 6, true);
				this.WriteElement(messageRoot, "GlobalBusinessActionCode", this.state.ActionCode, 7);
				asd = this.state.ActionMessageStandard.GetLength() <= 0;
				if (!asd)
				{
					this.WriteNestedBlock(messageRoot, "messageStandard", "FreeFormText", this.state.FreeFormText.GetText(), this.state.ActionMessageStandard, 7);
				}
				asd = this.actionVersion.GetLength() <= 0;
				if (!asd)
				{
					this.WriteNestedElement(messageRoot, "standardVersion", "VersionIdentifier", this.actionVersion, 7);
				}
				this.WriteEndTagIndented(messageRoot, "ActionIdentity", 6);
			}
			else
			{
				asd = !this.state.Signal;
				if (!asd)
				{
					this.WriteStartElement(messageRoot, "SignalIdentity", 6, true);
					this.WriteElement(messageRoot, "GlobalBusinessSignalCode", base.headerStore, 7);
					this.WriteElement(messageRoot, "VersionIdentifier", this.signalVersion, 7);
					this.WriteEndTagIndented(messageRoot, "SignalIdentity", 6);
				}
			}
			this.WriteEndTagIndented(messageRoot, "ServiceContentControl", 5);
			this.WriteEndTagIndented(messageRoot, "Manifest", 4);
			this.WriteNestedElement(messageRoot, "toRole", "GlobalPartnerRoleClassificationCode", this.extraStore, 4);
			this.WriteNestedElement(messageRoot, "toService", "GlobalBusinessServiceCode", this.toService, 4);
			this.WriteEndTagIndented(messageRoot, "MessageControl", 3);
			this.WriteEndTagIndented(messageRoot, "ActivityControl", 2);
			// A usage mode of 0 writes Test and 1 writes Production. Any other value writes no
			// GlobalUsageCode at all.
			switch (this.itemIndex)
			{
				case 0:
					this.WriteElementValue(messageRoot, "GlobalUsageCode", "Test", 2);
					break;
				case 1:
					this.WriteElementValue(messageRoot, "GlobalUsageCode", "Production", 2);
					break;
			}
			// The payload binding id is optional and is left out when its buffer is empty.
			asd = this.state.PartnerDefinedPayloadId.GetLength() <= 0;
			if (!asd)
			{
				this.WriteNestedElement(messageRoot, "partnerDefinedPIPPayloadBindingId", "ProprietaryReferenceIdentifier", this.state.PartnerDefinedPayloadId, 2);
			}
			this.WriteNestedElement(messageRoot, "pipCode", "GlobalProcessIndicatorCode", this.state.PipCode, 2);
			this.WriteNestedElement(messageRoot, "pipInstanceId", "InstanceIdentifier", this.pipInstanceId, 2);
			this.WriteNestedElement(messageRoot, "pipVersion", "VersionIdentifier", this.footerStore, 2);
			// QualityOfServiceSpecification is written only when at least one quality element
			// exists.
			bool noQuality = this.qualityElements.GetCount() <= 0;
			if (!noQuality)
			{
				this.WriteStartElement(messageRoot, "QualityOfServiceSpecification", 2, true);
				for (int index = 0; index < this.qualityElements.GetCount(); index++)
				{
					ConnectionSettings element = (ConnectionSettings)this.qualityElements.GetAt(index);
					this.WriteStartElement(messageRoot, "QualityOfServiceElement", 3, true);
					this.WriteElementValue(messageRoot, "QualityOfServiceClassificationCode", element.GetValue(), 4);
					this.WriteElementValue(messageRoot, "Value", element.GetLabel(), 4);
					this.WriteEndTagIndented(messageRoot, "QualityOfServiceElement", 3);
				}
				this.WriteEndTagIndented(messageRoot, "QualityOfServiceSpecification", 2);
			}
			// The same conditional picks both the opening and the closing tag, so they always
			// match.
			this.WriteStartElement(messageRoot, this.knownPartner ? "KnownInitiatingPartner" : "UnknownInitiatingPartner", 2, true);
			this.WriteStartElement(messageRoot, "PartnerIdentification", 3, true);
			asd = this.commentStore.GetLength() <= 0;
			if (!asd)
			{
				this.WriteNestedBlock(messageRoot, "domain", "FreeFormText", this.state.FreeFormText.GetText(), this.commentStore, 4);
			}
			this.WriteElement(messageRoot, "GlobalBusinessIdentifier", this.partnerIdentifier, 4);
			asd = this.signatureStore.GetLength() <= 0;
			if (!asd)
			{
				this.WriteNestedElement(messageRoot, "locationID", "Value", this.signatureStore, 4);
			}
			// Only an unknown partner carries a URL. Domain, identifier and location id are
			// written for both kinds.
			if (!this.knownPartner)
			{
				this.WriteElement(messageRoot, "UniformResourceLocator", this.state.UniformResourceLocator, 4);
			}
			this.WriteEndTagIndented(messageRoot, "PartnerIdentification", 3);
			this.WriteEndTagIndented(messageRoot, this.knownPartner ? "KnownInitiatingPartner" : "UnknownInitiatingPartner", 2);
		}
		/// <summary>
		/// Reads the parsed document into the fields using the same version switch as BuildContent.
		/// For a version other than 0 or 1, nothing is read.
		/// </summary>
		protected internal override void ValidateContent()
		{
			bool asd = !(this.GetVersion() == 1);
			if (!asd)
			{
				this.ReadActivityControl();
			}
			else
			{
				asd = !(this.GetVersion() == 0);
				if (!asd)
				{
					this.ReadProcessControl();
				}
			}
		}
		/// <summary>
		/// Reads the version 0 layout. Each SetRequiredField pairs a field path with a path back of
		/// the same depth. For example,
		/// fromService/BusinessServiceDescription/GlobalBusinessServiceCode has three steps and is
		/// paired with "../../..", and RequireField("..", true) steps back up where the code leaves
		/// a block.
		/// </summary>
		private void ReadProcessControl()
		{
			this.RequireField("/ServiceHeader/ProcessControl/ProcessIdentity", true);
			this.SetRequiredField(this.processCode, "GlobalProcessCode", "..", true);
			this.SetRequiredField(this.state.PipCode, "GlobalProcessIndicatorCode", "..", true);
			this.SetRequiredField(this.pipInstanceId, "InstanceIdentifier", "..", true);
			this.SetRequiredField(this.footerStore, "VersionIdentifier", "..", true);
			this.SetRequiredField(this.partnerIdentifier, "initiatingPartner/GlobalBusinessIdentifier", "../..", true);
			this.RequireField("../ServiceRoute", true);
			this.SetRequiredField(this.fromService, "fromService/BusinessServiceDescription/GlobalBusinessServiceCode", "../../..", true);
			this.SetRequiredField(this.toService, "toService/BusinessServiceDescription/GlobalBusinessServiceCode", "../../..", true);
			this.RequireField("../TransactionControl/PartnerRoleRoute", true);
			this.SetRequiredField(this.fromRole, "fromRole/PartnerRoleDescription/GlobalPartnerRoleClassificationCode", "../../..", true);
			this.SetRequiredField(this.extraStore, "toRole/PartnerRoleDescription/GlobalPartnerRoleClassificationCode", "../../..", true);
			this.RequireField("../TransactionIdentity", true);
			this.SetRequiredField(this.state.GlobalTransactionCode, "GlobalTransactionCode", "..", true);
			this.SetRequiredField(this.digestStore, "InstanceIdentifier", "..", true);
			this.RequireField("..", true);
			bool found;
			// ActionControl is optional; whether it was found becomes actionEnabled.
			this.actionEnabled = found = this.RequireField("ActionControl", false);
			bool asd = !found;
			if (!asd)
			{
				this.RequireField("ActionIdentity", true);
				this.SetRequiredField(this.state.ActionCode, "GlobalBusinessActionCode", "..", true);
				this.SetRequiredField(this.state.HeaderInstanceId, "InstanceIdentifier", "..", true);
				asd = !this.ExistsNode("VersionIdentifier");
				if (!asd)
				{
					this.SetRequiredField(this.actionVersion, "VersionIdentifier", "..", false);
				}
				this.RequireField("../..", true);
			}
			// SignalControl is required exactly when no ActionControl was found, so a header must
			// carry one or the other.
			this.state.Signal = found = this.RequireField("SignalControl", !this.actionEnabled);
			asd = !found;
			if (!asd)
			{
				this.RequireField("SignalIdentity", true);
				this.SetRequiredField(base.headerStore, "GlobalBusinessSignalCode", "..", true);
				this.SetRequiredField(this.signalVersion, "VersionIdentifier", "..", true);
				this.SetRequiredField(this.state.HeaderInstanceId, "../InstanceIdentifier", "..", true);
				this.RequireField("..", true);
			}
			// Finding both an action and a signal is rejected with error 3008.
			asd = !this.actionEnabled || !this.state.Signal;
			if (!asd)
			{
				throw new ConnectionException(3008, "Cannot specify both a signal and an action.");
			}
			// Re-enters whichever control block was found, so PartnerRoute is looked up inside it.
			// This matches where BuildContent nests PartnerRoute.
			asd = !this.actionEnabled;
			if (!asd)
			{
				this.RequireField("ActionControl", true);
			}
			else
			{
				asd = !this.state.Signal;
				if (!asd)
				{
					this.RequireField("SignalControl", true);
				}
			}
			this.RequireField("PartnerRoute", true);
			this.SetRequiredField(this.correlationStore, "fromPartner/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier", "../../../..", true);
			this.SetRequiredField(this.certificateStore, "fromPartner/PartnerDescription/GlobalPartnerClassificationCode", "../../..", true);
			this.SetRequiredField(this.toPartnerId, "toPartner/PartnerDescription/BusinessDescription/GlobalBusinessIdentifier", "../../../..", true);
			this.SetRequiredField(this.keyStore, "toPartner/PartnerDescription/GlobalPartnerClassificationCode", "../../..", true);
			// inResponseTo is required when a signal is present and optional otherwise; whether it
			// was found sets the response flag.
			this.flagValue = found = this.RequireField("../inResponseTo/ActionIdentity", this.state.Signal);
			asd = !found;
			if (!asd)
			{
				this.SetRequiredField(this.state.ResponseActionCode, "GlobalBusinessActionCode", "..", true);
				this.SetRequiredField(this.trackingId, "InstanceIdentifier", "..", true);
			}
		}
		/// <summary>
		/// Reads the version 1 layout. It covers inReplyTo, the attachment manifest with its count
		/// check, the action or signal, usage code, PIP identifiers, quality of service elements
		/// and the initiating partner. Attachments are added to itemList, which the version 1
		/// layout of BuildContent writes out again.
		/// </summary>
		private void ReadActivityControl()
		{
			this.RequireField("/ServiceHeader/ProcessControl/ActivityControl", true);
			this.SetRequiredField(this.activityId, "BusinessActivityIdentifier", "..", true);
			this.RequireField("MessageControl", true);
			this.SetRequiredField(this.fromRole, "fromRole/GlobalPartnerRoleClassificationCode", "../..", true);
			this.SetRequiredField(this.fromService, "fromService/GlobalBusinessServiceCode", "../..", true);
			bool found;
			// Finding inReplyTo/ActionControl alone makes the header a response, even if
			// ActionIdentity is missing inside it.
			this.flagValue = found = this.RequireField("inReplyTo/ActionControl", false);
			bool asd = !found;
			if (!asd)
			{
				asd = !this.RequireField("ActionIdentity", false);
				if (!asd)
				{
					this.SetRequiredField(this.state.ResponseActionCode, "GlobalBusinessActionCode", "..", true);
					asd = !this.RequireField("messageStandard", false);
					if (!asd)
					{
						this.SetRequiredField(this.responseMessageStandard, "FreeFormText", "../..", true);
					}
					asd = !this.RequireField("standardVersion", false);
					if (!asd)
					{
						this.SetRequiredField(this.responseVersion, "VersionIdentifier", "../..", true);
					}
					this.ValidateXPath("..");
				}
				// The tracking id is required whenever inReplyTo/ActionControl exists, whether or
				// not ActionIdentity was present.
				this.SetRequiredField(this.trackingId, "messageTrackingID/InstanceIdentifier", "../../../..", true);
			}
			this.RequireField("Manifest", true);
			// XPath positions start at 1, so the next index is the current list size plus one. For
			// example, after two attachments it asks for Attachment[3]. Reading stops at the first
			// index that is missing.
			while (this.RequireField("Attachment[" + (this.itemList.GetCount() + 1) + "]", false))
			{
				TextBuffer2 description = new TextBuffer2();
				TextBuffer2 mimeType = new TextBuffer2();
				TextBuffer2 uri = new TextBuffer2();
				asd = !this.RequireField("description", false);
				if (!asd)
				{
					this.SetRequiredField(description, "FreeFormText", "../..", true);
				}
				this.SetRequiredField(mimeType, "GlobalMimeTypeQualifierCode", "..", true);
				this.SetRequiredField(uri, "UniversalResourceIdentifier", "../..", true);
				uri.db(4);
				AttachmentMessage attachment = null;
				// With a request handler, each manifest entry must match one of the request's
				// existing parts by content id; no new attachment is created.
				if (this.handler != null)
				{
					ElementList parts = (ElementList)this.handler.GetParts();
					bool matched = false;
					// The search restarts at state.AttachmentIndex for every manifest entry, so
					// parts before that index are never considered. If the index is at or past the
					// part count, nothing can match.
					int index = this.state.AttachmentIndex;
					while (index < parts.GetCount() && !matched)
					{
						attachment = (AttachmentMessage)parts.GetAt(index);
						string contentId = attachment.GetContentId();
						// When the '<' test passes, the first character of the content id is
						// dropped, and when the '>' test passes, the last one is, before the id is
						// compared with the URI through dn.
						if (TextHelper2.Matches<string, string>(contentId, "<", 208, 232))
						{
							contentId = EncodingHelper.SubstringFrom(contentId, 1);
						}
						if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(contentId, ">", 1011, '\u03EE'))
						{
							contentId = EncodingHelper.Substring(contentId, 0, EncodeStream.GetStringLength<string>(contentId, 283, 300) - 1);
						}
						matched = uri.dn(contentId);
						index++;
					}
					// If no part from the start index onward matches, reading fails with error
					// 3006.
					if (!matched)
					{
						throw new ConnectionException(3006, "Cannot find attachment with matching content id.");
					}
					// A matched part gets the file name given to SetContext.
					attachment.SetFileName2(this.state.AttachmentFileName);
				}
				else
				{
					// Without a handler, a new attachment is created and the MIME type text is
					// passed to SetHeader.
					attachment = new AttachmentMessage();
					attachment.SetHeader(mimeType.GetText());
				}
				// Both paths store the URI and the description on the attachment before it is
				// added to the list.
				attachment.SetBoundary(uri.GetText());
				attachment.SetMessageText(description.GetText());
				this.itemList.AddItem(attachment);
			}
			TextBuffer2 countText = new TextBuffer2();
			this.SetRequiredField(countText, "numberOfAttachments/CountableAmount", "../..", true);
			// The declared numberOfAttachments must equal the number of Attachment elements read.
			// Otherwise the else branch at the end throws 3008 and none of the later fields are
			// read.
			int count = countText.iy();
			asd = count != this.itemList.GetCount();
			if (!asd)
			{
				this.attachmentCount = count;
				this.RequireField("ServiceContentControl", true);
				this.actionEnabled = found = this.RequireField("ActionIdentity", false);
				asd = !found;
				if (!asd)
				{
					this.SetRequiredField(this.state.ActionCode, "GlobalBusinessActionCode", "..", true);
					asd = !this.RequireField("messageStandard", false);
					if (!asd)
					{
						this.SetRequiredField(this.state.ActionMessageStandard, "FreeFormText", "../..", true);
					}
					asd = !this.RequireField("standardVersion", false);
					if (!asd)
					{
						this.SetRequiredField(this.actionVersion, "VersionIdentifier", "../..", true);
					}
					this.RequireField("..", true);
				}
				// As in the version 0 reader, SignalIdentity is required only when no
				// ActionIdentity was found.
				this.state.Signal = found = this.RequireField("SignalIdentity", !this.actionEnabled);
				asd = !found;
				if (!asd)
				{
					this.SetRequiredField(base.headerStore, "GlobalBusinessSignalCode", "..", true);
					this.SetRequiredField(this.signalVersion, "VersionIdentifier", "../..", true);
				}
				// An action and a signal together are rejected here too.
				asd = !this.actionEnabled || !this.state.Signal;
				if (!asd)
				{
					throw new ConnectionException(3008, "Cannot specify both a signal and an action.");
				}
				// The paths climb out of ServiceContentControl and Manifest to reach toRole and
				// toService in MessageControl.
				this.SetRequiredField(this.extraStore, "../../toRole/GlobalPartnerRoleClassificationCode", "../..", true);
				this.SetRequiredField(this.toService, "toService/GlobalBusinessServiceCode", "../..", true);
				TextBuffer2 usage = new TextBuffer2();
				this.SetRequiredField(usage, "../../GlobalUsageCode", "..", true);
				// The usage code must pass dv with "test" or "production", which sets mode 0 or 1.
				// Any other value throws 3008.
				asd = !usage.dv("test");
				if (!asd)
				{
					this.itemIndex = 0;
				}
				else
				{
					asd = !usage.dv("production");
					if (!asd)
					{
						this.itemIndex = 1;
					}
					else
					{
						throw new ConnectionException(3008, "Unknown value for GlobalUsageCode.");
					}
				}
				// The payload binding id is optional; when it is absent, the buffer keeps its
				// earlier value.
				asd = !this.RequireField("partnerDefinedPIPPayloadBindingId", false);
				if (!asd)
				{
					this.SetRequiredField(this.state.PartnerDefinedPayloadId, "ProprietaryReferenceIdentifier", "../..", true);
				}
				// The PIP code and instance id are read with SetFieldValue rather than
				// SetRequiredField; the version is read with SetRequiredField.
				this.SetFieldValue(this.state.PipCode, "pipCode/GlobalProcessIndicatorCode", true);
				this.SetFieldValue(this.pipInstanceId, "../../pipInstanceId/InstanceIdentifier", true);
				this.SetRequiredField(this.footerStore, "../../pipVersion/VersionIdentifier", "../..", true);
				// Only when the specification element exists is the quality list passed to
				// ListClearer and rebuilt from the numbered elements.
				asd = !this.RequireField("QualityOfServiceSpecification", false);
				if (!asd)
				{
					ListClearer.ClearList<ArrayList>(this.qualityElements, '\u00CF', '\u009C');
					// The element index is built as count + 1 for the XPath index. Elements are
					// read in order until an index is missing.
					object[] pathParts = new object[4];
					pathParts[0] = "QualityOfServiceElement[";
					pathParts[1] = this.qualityElements.GetCount() + 1;
					pathParts[2] = "";
					pathParts[3] = "]";
					asd = !this.RequireField(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(pathParts, 1013, '\u03B6'), false);
					while (!asd)
					{
						TextBuffer2 code = new TextBuffer2();
						TextBuffer2 value = new TextBuffer2();
						this.SetFieldValue(code, "QualityOfServiceClassificationCode", true);
						this.SetRequiredField(value, "../Value", "../..", true);
						this.qualityElements.AddItem(new ConnectionSettings(code.GetText(), value.GetText()));
						pathParts[1] = this.qualityElements.GetCount() + 1;
						asd = !this.RequireField(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(pathParts, 1013, '\u03B6'), false);
					}
					this.RequireField("..", true);
				}
				// A missing KnownInitiatingPartner makes UnknownInitiatingPartner required.
				this.knownPartner = this.RequireField("KnownInitiatingPartner", false);
				asd = this.knownPartner;
				if (!asd)
				{
					this.RequireField("UnknownInitiatingPartner", true);
				}
				else
				{
					// When a known partner is found, a sibling UnknownInitiatingPartner is also
					// checked, and having both throws 3008.
					asd = !this.knownPartner || !this.RequireField("../UnknownInitiatingPartner", false);
					if (!asd)
					{
						throw new ConnectionException(3008, "Cannot specify both known and unkwnon partner.");
					}
				}
				this.RequireField("PartnerIdentification", true);
				asd = !this.knownPartner;
				if (!asd)
				{
					// For a known partner the domain is optional and falls back to DUNS, the
					// identifier is required and the location id is optional.
					asd = !this.RequireField("domain", false);
					if (!asd)
					{
						this.SetRequiredField(this.commentStore, "FreeFormText/", "../..", true);
					}
					else
					{
						this.commentStore.Set("DUNS");
					}
					this.SetRequiredField(this.partnerIdentifier, "GlobalBusinessIdentifier", "..", true);
					asd = !this.RequireField("locationID", false);
					if (!asd)
					{
						this.SetRequiredField(this.signatureStore, "Value/", "../..", true);
					}
				}
				else
				{
					// For an unknown partner only the URL is read; domain, identifier and location
					// id keep their earlier values.
					this.SetFieldValue(this.state.UniformResourceLocator, "UniformResourceLocator", true);
				}
				this.RequireField("..", true);
			}
			else
			{
				// Reached when the declared attachment count differs from the number of Attachment
				// elements.
				throw new ConnectionException(3008, "Invalid number of attachments.");
			}
		}
		public string GetHeaderInstanceId()
		{
			object value = this.state.HeaderInstanceId.GetText();
			return value as string;
		}
		public string GetActivityIdentifier()
		{
			object value = this.activityId.GetText();
			return value as string;
		}
		/// <summary>
		/// The buffer is set only through AddNamespace in this class, and WriteHeader does not
		/// reset it. Its text is passed to every WriteNestedBlock call.
		/// </summary>
		public string GetFreeFormText()
		{
			object value = this.state.FreeFormText.GetText();
			return (string)value;
		}
		/// <summary>
		/// Returns the from-role classification code, the buffer that SetPartnerRole fills and both
		/// layouts use for fromRole.
		/// </summary>
		public string GetSignatureAlgorithm()
		{
			object value = this.fromRole.GetText();
			return value as string;
		}
		/// <summary>
		/// Returns the from-service code, the buffer that SetFromService fills and both layouts use
		/// for fromService.
		/// </summary>
		public string GetSigningCertificate()
		{
			object value = this.fromService.GetText();
			return (string)value;
		}
		/// <summary>
		/// Reports the flag that controls whether BuildContent writes the XML declaration and
		/// DOCTYPE.
		/// </summary>
		public bool HasXmlDeclaration()
		{
			bool value = base.hasSignature;
			return value;
		}
		public bool IsResponse()
		{
			bool value = this.flagValue;
			return value;
		}
		public string GetResponseActionCode()
		{
			object value = this.state.ResponseActionCode.GetText();
			return value as string;
		}
		public string GetMessageStandardText()
		{
			object value = this.responseMessageStandard.GetText();
			return value as string;
		}
		public string GetStandardVersion()
		{
			object value = this.responseVersion.GetText();
			return value as string;
		}
		public string GetTrackingId()
		{
			object value = this.trackingId.GetText();
			return value as string;
		}
		/// <summary>
		/// Returns the to-role classification code, kept in extraStore and filled by SetToRole.
		/// </summary>
		public string GetToRoleCode()
		{
			object value = this.extraStore.GetText();
			return value as string;
		}
		public string GetToServiceCode()
		{
			object value = this.toService.GetText();
			return (string)value;
		}
		public bool HasAction()
		{
			bool value = this.actionEnabled;
			return value;
		}
		public string GetActionCode()
		{
			object value = this.state.ActionCode.GetText();
			return (string)value;
		}
		public string GetActionMessageStandard()
		{
			object value = this.state.ActionMessageStandard.GetText();
			return value as string;
		}
		public string GetActionVersion()
		{
			object value = this.actionVersion.GetText();
			return (string)value;
		}
		public bool HasSignal()
		{
			bool value = this.state.Signal;
			return value;
		}
		/// <summary>
		/// The signal code is kept in the base class's headerStore buffer.
		/// </summary>
		public string GetSignalCode()
		{
			object value = base.headerStore.GetText();
			return (string)value;
		}
		public string GetSignalVersion()
		{
			object value = this.signalVersion.GetText();
			return value as string;
		}
		/// <summary>
		/// 0 stands for Test and 1 for Production, as written and read in the version 1 layout.
		/// </summary>
		public int GetUsageMode()
		{
			int value = this.itemIndex;
			return value;
		}
		public string GetPartnerDefinedPayloadId()
		{
			object value = this.state.PartnerDefinedPayloadId.GetText();
			return value as string;
		}
		public string GetPipCode()
		{
			object value = this.state.PipCode.GetText();
			return value as string;
		}
		public string GetPipInstanceId()
		{
			object value = this.pipInstanceId.GetText();
			return value as string;
		}
		public string GetPipVersion()
		{
			object value = this.footerStore.GetText();
			return value as string;
		}
		public string GetProcessCode()
		{
			object value = this.processCode.GetText();
			return (string)value;
		}
		/// <summary>
		/// Returns the list object this writer holds, so items added through it are written on the
		/// next build.
		/// </summary>
		public ElementList GetQualityElements()
		{
			object value = this.qualityElements;
			return value as ElementList;
		}
		public bool IsKnownPartner()
		{
			bool value = this.knownPartner;
			return value;
		}
		/// <summary>
		/// The partner domain is kept in commentStore; it defaults to DUNS.
		/// </summary>
		public string GetPartnerDomain()
		{
			object value = this.commentStore.GetText();
			return value as string;
		}
		public string GetPartnerIdentifier()
		{
			object value = this.partnerIdentifier.GetText();
			return (string)value;
		}
		/// <summary>
		/// The location id is kept in signatureStore.
		/// </summary>
		public string GetLocationId()
		{
			object value = this.signatureStore.GetText();
			return value as string;
		}
		public string GetUniformResourceLocator()
		{
			object value = this.state.UniformResourceLocator.GetText();
			return value as string;
		}
		/// <summary>
		/// Returns the list that the manifest is written from and that ReadActivityControl appends
		/// to.
		/// </summary>
		public ElementList GetAttachments()
		{
			object value = this.itemList;
			return value as ElementList;
		}
		public string GetFromPartnerId()
		{
			object value = this.correlationStore.GetText();
			return (string)value;
		}
		public string GetFromPartnerClassification()
		{
			object value = this.certificateStore.GetText();
			return value as string;
		}
		public string GetToPartnerId()
		{
			object value = this.toPartnerId.GetText();
			return value as string;
		}
		public string GetToPartnerClassification()
		{
			object value = this.keyStore.GetText();
			return value as string;
		}
		public string GetGlobalTransactionCode()
		{
			object value = this.state.GlobalTransactionCode.GetText();
			return value as string;
		}
		public string GetTransactionInstanceId()
		{
			object value = this.digestStore.GetText();
			return value as string;
		}
		/// <summary>
		/// Despite its name, this method sets the header instance id and returns nothing.
		/// </summary>
		public void GetAttributeValueByName(string value)
		{
			this.WriteString(this.state.HeaderInstanceId, value);
		}
		public void SetActivityIdentifier(string value)
		{
			this.WriteString(this.activityId, value);
		}
		/// <summary>
		/// Despite its name, this method sets the FreeFormText value passed to WriteNestedBlock.
		/// </summary>
		public void AddNamespace(string value)
		{
			this.WriteString(this.state.FreeFormText, value);
		}
		public void SetPartnerRole(string value)
		{
			this.WriteString(this.fromRole, value);
		}
		public void SetFromService(string value)
		{
			this.WriteString(this.fromService, value);
		}
		/// <summary>
		/// Turns the inReplyTo or inResponseTo block on or off and switches the document function
		/// code between Response and Request.
		/// </summary>
		public void SetResponse(bool value)
		{
			this.flagValue = value;
		}
		public void SetResponseAction(string value)
		{
			this.WriteString(this.state.ResponseActionCode, value);
		}
		/// <summary>
		/// Despite its name, this method sets the response message standard.
		/// </summary>
		public void StringToString(string value)
		{
			this.WriteString(this.responseMessageStandard, value);
		}
		public void SetStandardVersion(string value)
		{
			this.WriteString(this.responseVersion, value);
		}
		public void SetTrackingId(string value)
		{
			this.WriteString(this.trackingId, value);
		}
		public void SetToRole(string value)
		{
			this.WriteString(this.extraStore, value);
		}
		public void SetToService(string value)
		{
			this.WriteString(this.toService, value);
		}
		public void SetXmlDeclaration(bool value)
		{
			base.hasSignature = value;
		}
		/// <summary>
		/// Sets the action to enabled and the signal to its opposite. For example, enabled = true
		/// gives an action and no signal, while false gives a signal and no action.
		/// </summary>
		public void SetActionEnabled(bool enabled)
		{
			bool disabled;
			bool signal = disabled = !enabled;
			this.state.Signal = disabled;
			this.actionEnabled = !signal;
		}
		public void SetActionCode(string value)
		{
			this.WriteString(this.state.ActionCode, value);
		}
		public void SetActionMessageStandard(string value)
		{
			this.WriteString(this.state.ActionMessageStandard, value);
		}
		public void SetActionVersion(string value)
		{
			this.WriteString(this.actionVersion, value);
		}
		/// <summary>
		/// The mirror of SetActionEnabled: enabled = true gives a signal and no action, while false
		/// gives an action and no signal.
		/// </summary>
		public void SetSignalEnabled(bool enabled)
		{
			bool disabled;
			this.actionEnabled = disabled = !enabled;
			bool signal = !disabled;
			this.state.Signal = signal;
		}
		public void SetSignalCode(string value)
		{
			this.WriteString(base.headerStore, value);
		}
		public void SetSignalVersion(string value)
		{
			this.WriteString(this.signalVersion, value);
		}
		/// <summary>
		/// Unlike the string setters, this one also marks the header dirty directly.
		/// </summary>
		public void SetUsageMode(int mode)
		{
			this.itemIndex = mode;
			base.isDirty = true;
		}
		public void SetPartnerDefinedPayloadId(string value)
		{
			this.WriteString(this.state.PartnerDefinedPayloadId, value);
		}
		public void SetPipCode(string value)
		{
			this.WriteString(this.state.PipCode, value);
		}
		public void SetPipInstanceId(string value)
		{
			this.WriteString(this.pipInstanceId, value);
		}
		public void SetPipVersion(string value)
		{
			this.WriteString(this.footerStore, value);
		}
		public void SetProcessCode(string value)
		{
			this.WriteString(this.processCode, value);
		}
		public void SetKnownPartner(bool value)
		{
			this.knownPartner = value;
		}
		public void SetPartnerDomain(string value)
		{
			this.WriteString(this.commentStore, value);
		}
		public void SetPartnerIdentifier(string value)
		{
			this.WriteString(this.partnerIdentifier, value);
		}
		public void SetLocationId(string value)
		{
			this.WriteString(this.signatureStore, value);
		}
		public void SetUniformResourceLocator(string value)
		{
			this.WriteString(this.state.UniformResourceLocator, value);
		}
		/// <summary>
		/// Replaces the list object itself, so the next OnBeforeBuild compares the new list's size
		/// with the last recorded count.
		/// </summary>
		public void SetAttachments(ElementList value)
		{
			this.itemList = value;
		}
		/// <summary>
		/// Replaces the quality list object that the version 1 layout writes from.
		/// </summary>
		public void SetQualityElements(ElementList value)
		{
			this.qualityElements = value;
		}
		public void SetFromPartnerId(string value)
		{
			this.WriteString(this.correlationStore, value);
		}
		public void SetFromPartnerClassification(string value)
		{
			this.WriteString(this.certificateStore, value);
		}
		public void SetToPartnerId(string value)
		{
			this.WriteString(this.toPartnerId, value);
		}
		public void SetToPartnerClassification(string value)
		{
			this.WriteString(this.keyStore, value);
		}
		public void SetGlobalTransactionCode(string value)
		{
			this.WriteString(this.state.GlobalTransactionCode, value);
		}
		public void SetTransactionInstanceId(string value)
		{
			this.WriteString(this.digestStore, value);
		}

		/// <summary>The keys select the test: 74 (their exclusive or) whether the folder exists, else whether the value is set.</summary>
		internal static bool CheckPathState<T0>(T0 value, int key1, int key2) where T0 : class
		{
			// For example, keys 64 and 10 give 64 ^ 10 = 74, so the directory test runs. In that
			// case the value must be a string or null, or the cast throws.
			if ((key1 ^ key2) == 74)
			{
				return System.IO.Directory.Exists((string)(object)value);
			}
			return value != null;
		}
	}
}
