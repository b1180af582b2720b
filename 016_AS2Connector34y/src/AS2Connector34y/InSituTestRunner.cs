/*
 * Reads an in-situ AS2/AS1 test request XML file into a MessageContext, then uses that context to
 * configure and run an As2Sender. The folder setters make each path end in a backslash, so later
 * joins only need to append a file name. LoadTestCase must run before RunTest. It parses a file
 * under TestFolder through ParseXmlRequest and stores the result in testState.Context, which
 * GetAs2To, GetAs2From and RunTest then read. All parsing moves through one shared XML store by
 * XPath, and the current element changes with each selection. Most parse errors are appended to
 * DebugLog rather than thrown, and that log is later embedded in returned or thrown error text.
 */
using System;
using System.Collections;
using System.IO;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    /// <summary>
    /// Holds the folder settings, the local participant id and the loaded test case, and translates
    /// the test XML into sender settings.
    /// </summary>
    internal sealed class InSituTestRunner : ResultCodes
    {
        /// <summary>
        /// Compared with ParticipantID attributes in the test XML. It decides whether an
        /// instruction applies to this system and whether this system is the originator or the
        /// recipient.
        /// </summary>
        public string LocalParticipantId;

        /// <summary>
        /// Stored with a trailing backslash by its setter and used as the profile data directory in
        /// RunTest.
        /// </summary>
        public string ConfigFilePath;

        /// <summary>
        /// Directory holding the test XML files and the certificate files they name. Because the
        /// setter adds a trailing backslash, a file name is appended directly.
        /// </summary>
        public string TestFolder;

        /// <summary>
        /// Directory from which payload files are read. Each attachment file name from the test
        /// case is appended directly to it.
        /// </summary>
        public string OutboxFolder;

        public string RemoteFolder;

        /// <summary>
        /// Destination prefix that CheckCertificates combines with the test file name.
        /// </summary>
        public string ResultsFolder;

        /// <summary>
        /// Passed to the sender as its LogFileName in RunTest.
        /// </summary>
        public string ProfilePath;

        public string CurrentTestName;

        public string SecondaryText;

        public string TertiaryText;

        public string Comment;

        public string Tag;

        /// <summary>
        /// Grows by appended lines ending in "\r\n". Only the constructor resets it, so it spans
        /// every call made on one instance.
        /// </summary>
        public string DebugLog;

        /// <summary>
        /// Context stays null until LoadTestCase succeeds. A later failed load leaves the previous
        /// context in place, because the assignment never runs.
        /// </summary>
        private CertStoreHelper.StoreState testState;

        public void SetLocalParticipantId(string d)
        {
            this.LocalParticipantId = d;
        }

        /// <summary>
        /// Adds a trailing backslash only when one is missing. For example, "C:\cfg" becomes
        /// "C:\cfg\", while "C:\cfg\" is kept as is. The other folder setters below follow the same
        /// rule.
        /// </summary>
        public void SetConfigFilePath(string d)
        {
            if (!As2Message.EndsWithToken<string, string>(d, "\\", 812, 893))
            {
                d = ContextHelper.JoinStrings<string, string>(d, "\\", 'Ϛ', 'Γ');
            }

            this.ConfigFilePath = d;
        }

        public void SetTestFolder(string d)
        {
            if (!As2Message.EndsWithToken<string, string>(d, "\\", 427, 506))
            {
                d = ContextHelper.JoinStrings<string, string>(d, "\\", 'ψ', '\u0381');
            }

            this.TestFolder = d;
        }

        public string GetTestFolder()
        {
            return this.TestFolder;
        }

        public void SetOutboxFolder(string d)
        {
            if (!As2Message.EndsWithToken<string, string>(d, "\\", 297, 376))
            {
                d = ContextHelper.JoinStrings<string, string>(d, "\\", '\u0006', 'O');
            }

            this.OutboxFolder = d;
        }

        public string GetOutboxFolder()
        {
            return this.OutboxFolder;
        }

        public void SetRemoteFolder(string d)
        {
            if (!As2Message.EndsWithToken<string, string>(d, "\\", 713, 664))
            {
                d = ContextHelper.JoinStrings<string, string>(d, "\\", 'ʉ', 'ˀ');
            }

            this.RemoteFolder = d;
        }

        public string GetRemoteFolder()
        {
            return this.RemoteFolder;
        }

        public void SetResultsFolder(string d)
        {
            if (!As2Message.EndsWithToken<string, string>(d, "\\", 121, 40))
            {
                d = ContextHelper.JoinStrings<string, string>(d, "\\", ':', 's');
            }

            this.ResultsFolder = d;
        }

        public string GetResultsFolder()
        {
            return this.ResultsFolder;
        }

        public void SetProfilePath(string d)
        {
            if (!As2Message.EndsWithToken<string, string>(d, "\\", 402, 451))
            {
                d = ContextHelper.JoinStrings<string, string>(d, "\\", 'Ɍ', 'ȅ');
            }

            this.ProfilePath = d;
        }

        /// <summary>
        /// Reads one requirement element into a CryptoHelper. It returns null when the element's
        /// ParticipantID differs from LocalParticipantId or when any step throws.
        /// </summary>
        public CryptoHelper ParseRequirement(string d)
        {
            try
            {
                CryptoHelper requirement = new CryptoHelper();
                this.store.ValidateXPath(d);
                string text = GetAttrValue(d, "ParticipantID");
                // A missing ParticipantID attribute comes back as an empty string from
                // GetAttrValue, so it matches only when LocalParticipantId is also empty.
                if (!ConnectorBase.AreEqual<string, string>(text, this.LocalParticipantId, 763, '˂'))
                {
                    return null;
                }

                string text2 = GetAttrValue(d, "Requirement");
                string m = GetAttrValue(d, "ResponseID");
                // Maps the Requirement attribute onto RetryCount: Always gives StatusOk, Optional
                // gives StatusError and WhenFailed gives StatusWarning. Any other value leaves
                // RetryCount at whatever the new CryptoHelper holds.
                if (ConnectorBase.AreEqual<string, string>(text2, "Always", 153, '\u00A0'))
                {
                    requirement.RetryCount = ResultCodes.StatusOk;
                }
                else if (ConnectorBase.AreEqual<string, string>(text2, "Optional", 549, 'Ȝ'))
                {
                    requirement.RetryCount = ResultCodes.StatusError;
                }
                else if (ConnectorBase.AreEqual<string, string>(text2, "WhenFailed", 639, 'Ɇ'))
                {
                    requirement.RetryCount = ResultCodes.StatusWarning;
                }

                requirement.label = m;
                return requirement;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Extends ParseRequirement for Upload elements. It copies RetryCount and label, then
        /// records the Format attribute in startOffset and the multipart index in endOffset.
        /// </summary>
        public CryptoSettings ParseUploadInstructions(string d)
        {
            try
            {
                CryptoHelper requirement = ParseRequirement(d);
                if (requirement == null)
                {
                    return null;
                }

                CryptoSettings upload = new CryptoSettings();
                upload.RetryCount = requirement.RetryCount;
                upload.label = requirement.label;
                string a = GetAttrValue(d, "Format");
                // Transport becomes StatusDefault and Payload becomes StatusFallback. The callers
                // use exactly these two values to decide where the upload is stored; uploads with
                // any other Format are dropped there.
                if (ConnectorBase.AreEqual<string, string>(a, "Transport", 775, '\u033E'))
                {
                    upload.startOffset = ResultCodes.StatusDefault;
                }
                else if (ConnectorBase.AreEqual<string, string>(a, "Payload", 588, 'ɵ'))
                {
                    upload.startOffset = ResultCodes.StatusFallback;
                }

                // The AppliesTo child is optional. If its path or its MultipartIndex value fails,
                // the upload is still returned, with endOffset left unset.
                try
                {
                    // Builds the child path by appending "/AppliesTo" to the element path.
                    string d2 = ContextHelper.JoinStrings<string, string>(d, "/AppliesTo", 'ȕ', 'ɜ');
                    upload.endOffset = ContentPart.ParseInt<string>(GetAttrValue(d2, "MultipartIndex"), 'ľ', 'İ');
                    return upload;
                }
                catch
                {
                    return upload;
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the AppliesTo block reach here. They are logged and null
                // is returned, just as for a participant mismatch.
                this.DebugLog = this.DebugLog + "[InSitu.cs] ParseUploadInstructions - Error: " + ex.Message + "\r\n";
                return null;
            }
        }

        /// <summary>
        /// Reads a Send instruction for the local participant. It has no try block, so store errors
        /// propagate to ParseXmlRequest.
        /// </summary>
        public ResponseInfo ParseSendInstructions(string d)
        {
            if (!ConnectorBase.AreEqual<string, string>(GetAttrValue(d, "ParticipantID"), this.LocalParticipantId, 968, 'ϱ'))
            {
                return null;
            }

            ResponseInfo instructions = new ResponseInfo();
            this.store.ValidateXPath(d);
            // Children are counted once after selecting the parent. They are then addressed by
            // 1-based position, for example "/InSituTestRequest/Instructions/[2]/[1]" for the
            // first child of the second instruction.
            int count = ((IList)this.store.GetCurrentChildren()).Count;
            for (int num = 1; num <= count; num++)
            {
                string text = d + "/[" + num + "]";
                this.store.ValidateXPath(text);
                string text2 = this.store.GetCurrentLocalName();
                // If several Report children appear, the last one wins. Payload-format uploads
                // accumulate in headers in document order, while a Transport-format upload
                // overwrites summary.
                if (ConnectorBase.AreEqual<string, string>(text2, "Report", 280, 'ġ'))
                {
                    instructions.detail = ParseRequirement(text);
                }
                else if (ConnectorBase.AreEqual<string, string>(text2, "Upload", 540, 'ȥ'))
                {
                    CryptoSettings upload = ParseUploadInstructions(text);
                    if (!(upload is null))
                    {
                        if (upload.startOffset == ResultCodes.StatusFallback)
                        {
                            instructions.headers.Add(upload);
                        }
                        else if (upload.startOffset == ResultCodes.StatusDefault)
                        {
                            instructions.summary = upload;
                        }
                    }
                }
            }

            return instructions;
        }

        /// <summary>
        /// Reads a Receive instruction in two passes. The first pass collects Report and Upload
        /// children as in ParseSendInstructions. The second pass collects Verify children by their
        /// VerificationAspect.
        /// </summary>
        public CryptoContext ParseReceiveInstructions(string d)
        {
            if (!ConnectorBase.AreEqual<string, string>(GetAttrValue(d, "ParticipantID"), this.LocalParticipantId, 193, 'ø'))
            {
                return null;
            }

            CryptoContext instructions = new CryptoContext();
            this.store.ValidateXPath(d);
            int count = ((IList)this.store.GetCurrentChildren()).Count;
            for (int i = 1; i <= count; i++)
            {
                string text = d + "/[" + i + "]";
                this.store.ValidateXPath(text);
                string m = this.store.GetCurrentLocalName();
                if (ConnectorBase.AreEqual<string, string>(m, "Report", 746, '˓'))
                {
                    instructions.parent = ParseRequirement(text);
                    continue;
                }

                if (ConnectorBase.AreEqual<string, string>(m, "Upload", 528, 'ȩ'))
                {
                    CryptoSettings upload = ParseUploadInstructions(text);
                    if (upload == null)
                    {
                        continue;
                    }

                    if (upload.startOffset == ResultCodes.StatusFallback)
                    {
                        instructions.entries.Add(upload);
                        continue;
                    }

                    if (upload.startOffset == ResultCodes.StatusDefault)
                    {
                        instructions.range = upload;
                    }
                }
            }

            // The Verify pass is wrapped separately, so a failure there is logged and the
            // instructions gathered so far are still returned.
            try
            {
                this.store.ValidateXPath(d);
                int count2 = ((IList)this.store.GetCurrentChildren()).Count;
                // The children are counted again because the first pass moved the store's current
                // element away from d.
                for (int j = 1; j <= count2; j++)
                {
                    string text2 = d + "/[" + j + "]";
                    this.store.ValidateXPath(text2);
                    if (ConnectorBase.AreEqual<string, string>(this.store.GetCurrentLocalName(), "Verify", 331, 'Ų'))
                    {
                        string text3 = GetAttrValue(text2, "VerificationAspect");
                        // Encryption, Signature and Compression each keep only the last matching
                        // Verify element. Content-Disposition entries are appended to pending in
                        // document order. Other aspects are ignored.
                        if (ConnectorBase.AreEqual<string, string>(text3, "Encryption", 582, 'ɿ'))
                        {
                            instructions.left = ParseRequirement(text2);
                        }
                        else if (ConnectorBase.AreEqual<string, string>(text3, "Signature", 752, 'ˉ'))
                        {
                            instructions.right = ParseRequirement(text2);
                        }
                        else if (ConnectorBase.AreEqual<string, string>(text3, "Compression", 822, '\u030F'))
                        {
                            instructions.tail = ParseRequirement(text2);
                        }
                        else if (ConnectorBase.AreEqual<string, string>(text3, "Content-Disposition", 243, 'Ê'))
                        {
                            CryptoHelper item = ParseRequirement(text2);
                            instructions.pending.Add(item);
                        }
                    }
                }
                return instructions;
            }
            catch (Exception ex)
            {
                this.DebugLog = this.DebugLog + "[InSitu.cs] ParseReceiveInstructions - Error: " + ex.Message + "\r\n";
                return instructions;
            }
        }

        /// <summary>
        /// Selects element d and reads attribute h from it. Any exception is logged with the path
        /// and attribute name and turned into an empty string, so callers cannot tell a missing
        /// element from a missing attribute.
        /// </summary>
        private string GetAttrValue(string d, string h)
        {
            try
            {
                this.store.ValidateXPath(d);
                return this.FindAttributeValue(h);
            }
            catch (Exception ex)
            {
                this.DebugLog = string.Concat(new string[]
                {
                    this.DebugLog,
                    "[InSitu.cs] GetAttrValue(",
                    d,
                    ", ",
                    h,
                    ") - Error: ",
                    ex.Message,
                    "\r\n"
                });
                return "";
            }
        }

        /// <summary>
        /// Scans the attributes of the store's current element one by one and returns the GetDnName
        /// value of the first attribute whose name matches. It returns an empty string when none
        /// matches. The caller must have selected the element first.
        /// </summary>
        private string FindAttributeValue(string d)
        {
            IEnumerator enumerator = this.store.GetCurrentAttributes().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    HeaderParameter2 attribute = (HeaderParameter2)enumerator.Current;
                    if (ConnectorBase.AreEqual<string, string>(attribute.GetName(), d, 741, '˜'))
                    {
                        return attribute.GetDnName();
                    }
                }
            }
            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            return "";
        }

        /// <summary>
        /// Only "true" or "1" yield true. Any other text, including the empty string returned for a
        /// missing attribute, yields false.
        /// </summary>
        private bool ParseBool(string d)
        {
            bool result = ConnectorBase.AreEqual<string, string>(d, "true", 415, 'Ʀ') || ConnectorBase.AreEqual<string, string>(d, "1", 550, 'ȟ');
            return result;
        }

        /// <summary>
        /// Parses one test request file into a MessageContext. It throws on a wrong protocol, when
        /// the local system is neither party, or on an unsupported algorithm. Many other read
        /// failures only leave fields empty or false.
        /// </summary>
        public MessageContext ParseXmlRequest(string d)
        {
            this.DebugLog = this.DebugLog + "[InSitu.cs] Parse XML requested. Filename: " + d + "\r\n";
            MessageContext context = new MessageContext();
            context.hasher = null;
            // Resets the shared store and enables DOM mode before parsing, so that later XPath
            // selections can move freely over the whole document.
            this.store.Restart();
            this.store.SetDomMode(true);
            this.store.ParseFile(d);
            this.store.ValidateXPath(DescriptionPath + "/TargetParticipant");
            this.store.GetCurrentDataValue();
            context.functionCode = this.GetAttrValue(DescriptionPath + "/Reason", "Protocol");
            // The protocol must be exactly AS2 or AS1. That value also decides, further down,
            // which header attribute names are read.
            if (!ConnectorBase.AreEqual<string, string>(context.functionCode, "AS2", 365, 'Ŕ') && !ConnectorBase.AreEqual<string, string>(context.functionCode, "AS1", 350, 'ŧ'))
            {
                throw new Exception("Wrong protocol.");
            }

            // For a Multipart-Related payload, each PayloadPart child adds its file name to
            // attachments and its MIME type to warnings. This keeps the two lists aligned by
            // index, and RunTest relies on that alignment.
            if (ConnectorBase.AreEqual<string, string>(this.GetAttrValue(TransmissionPath + "/Payload", "Type"), "Multipart-Related", 656, 'ʩ'))
            {
                this.store.ValidateXPath(TransmissionPath + "/Payload");
                int count = ((IList)this.store.GetCurrentChildren()).Count;
                for (int i = 1; i <= count; i++)
                {
                    this.store.ValidateXPath(TransmissionPath + "/Payload/[" + i + "]");
                    if (ConnectorBase.AreEqual<string, string>(this.store.GetCurrentLocalName(), "PayloadPart", 523, 'Ȳ'))
                    {
                        string item = this.GetAttrValue(TransmissionPath + "/Payload/[" + i + "]", "Filename");
                        context.attachments.Add(item);
                        // The type is prefixed with "application/". If the result is
                        // "application/binary", it is replaced by "application/octet-stream".
                        string item2 = "application/" + GetTaskCommand.TransformString<string>(this.GetAttrValue(TransmissionPath + "/Payload/[" + i + "]", "Type"), 'ͽ', '\u0344');
                        if (ConnectorBase.AreEqual<string, string>(item2, "application/binary", 573, 'Ȅ'))
                        {
                            item2 = "application/octet-stream";
                        }

                        context.warnings.Add(item2);
                    }
                }
            }
            else
            {
                context.attachments.Add(this.GetAttrValue(TransmissionPath + "/Payload", "Filename"));
                string item2 = "application/" + GetTaskCommand.TransformString<string>(this.GetAttrValue(TransmissionPath + "/Payload", "Type"), '˟', '˦');
                if (ConnectorBase.AreEqual<string, string>(item2, "application/binary", 991, 'Ϧ'))
                {
                    item2 = "application/octet-stream";
                }

                context.warnings.Add(item2);
            }

            DirectoryInfo directory = new DirectoryInfo(this.GetOutboxFolder());
            FileInfo[] files = directory.GetFiles();
            foreach (FileInfo fileInfo in files)
            {
                FileCopier.c<string>(QuotedPrintableDecoder.GetFileNameOf<FileSystemInfo>(fileInfo, 'Ɗ', 443), '$', 93);
            }

            context.senderQualifier = this.GetAttrValue(TransmissionPath + "/Originator", "ParticipantID");
            context.receiverId = this.GetAttrValue(TransmissionPath + "/Recipient", "ParticipantID");
            context.isReady = false;
            context.isLocked = false;
            // isLocked marks the local system as originator and isReady marks it as recipient.
            // Both can be true, and the instruction filtering below depends on these flags.
            if (ConnectorBase.AreEqual<string, string>(context.senderQualifier, this.LocalParticipantId, 478, 'ǧ'))
            {
                context.isLocked = true;
            }

            if (ConnectorBase.AreEqual<string, string>(context.receiverId, this.LocalParticipantId, 397, 'ƴ'))
            {
                context.isReady = true;
            }

            this.DebugLog = this.DebugLog + "[InSitu.cs] Sender: " + context.senderQualifier + "; Receiver: " + context.receiverId + "\r\n";
            if (!context.isLocked && !context.isReady)
            {
                throw new Exception("Target system is not the originator or recipient.");
            }

            // Flags are read by exact attribute: isDirty from HTTP TLS, isEncrypted from
            // PayloadSecurity Compression, isSigned from Signed and isCompressed from Encrypted.
            // RunTest then reads each flag under the same field name.
            context.isDirty = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/Transport/HTTP", "TLS"));
            context.transactionType = this.GetAttrValue(TransmissionPath + "/Settings/Transport/SMTP", "To");
            context.isEncrypted = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity", "Compression"));
            context.isSigned = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity", "Signed"));
            context.isCompressed = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity", "Encrypted"));
            context.version = this.GetAttrValue(TransmissionPath + "/Settings/Transport/HTTP", "URL");
            string text = this.DebugLog;
            this.DebugLog = text + "[InSitu.cs] Security: SSL: " + context.isDirty.ToString() + " Compression: " + context.isEncrypted.ToString() + "Sign: " + context.isSigned.ToString() + " Encrypt: " + context.isCompressed.ToString() + "\r\n";
            // When isCompressed is set, the symmetric algorithm must be "3DES" or parsing fails.
            // The certificate file name kept in agreement is later combined with TestFolder.
            if (context.isCompressed)
            {
                context.fileName = this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity/Encryption/SymmetricAlgorithm", "Name");
                if (!ConnectorBase.AreEqual<string, string>(context.fileName, "3DES", 137, '°'))
                {
                    throw new Exception("Unsupported symmetric algorithm.");
                }

                context.agreement = this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity/Encryption/EncryptionCertificate", "Filename");
            }

            // When isSigned is set, the hash algorithm must be "SHA-1" or parsing fails.
            if (context.isSigned)
            {
                context.documentType = this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity/Signature/HashAlgorithm", "Name");
                if (!ConnectorBase.AreEqual<string, string>(context.documentType, "SHA-1", 2, ';'))
                {
                    throw new Exception("Unsupported hashing algorithm.");
                }

                context.contentType = this.GetAttrValue(TransmissionPath + "/Settings/PayloadSecurity/Signature/SigningCertificate", "Filename");
            }

            // isAcknowledged becomes false when the MDN element is missing or the values cannot
            // be read.
            try
            {
                this.store.ValidateXPath(TransmissionPath + "/Settings/MDN");
                // isRequired comes from the MDN Signed attribute. Only in that case is the receipt
                // certificate file name kept in comment. isEnabled comes from Sync.
                context.isRequired = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/MDN", "Signed"));
                if (context.isRequired)
                {
                    context.comment = this.GetAttrValue(TransmissionPath + "/Settings/MDN/SigningCertificate", "Filename");
                }

                context.isEnabled = this.ParseBool(this.GetAttrValue(TransmissionPath + "/Settings/MDN", "Sync"));
                context.isAcknowledged = true;
            }
            catch (Exception)
            {
                context.isAcknowledged = false;
            }

            // Handles an asynchronous MDN. isActive becomes true only when the transformed
            // Receipt-Delivery-Option contains "HTTPS". A missing option is logged and leaves
            // isActive false. The empty catch lets parsing go on with isActive unchanged.
            if (context.isAcknowledged && !context.isEnabled)
            {
                try
                {
                    string text2 = this.GetAttrValue(TransmissionPath + "/Settings/MDN", "Receipt-Delivery-Option");
                    if (ConnectorBase.AreEqual<string, string>(text2, "", 932, 'Ν'))
                    {
                        this.DebugLog = this.DebugLog + "[InSitu.cs] Error: No Receipt-Delivery-Option for async MDN.\r\n";
                        context.isActive = false;
                    }
                    else
                    {
                        this.DebugLog = this.DebugLog + "[InSitu.cs] ReceiptDeliveryOption in test case: " + text2 + "\r\n";
                        context.isActive = (GetTaskCommand.TransformString<string>(text2, 'F', '|').IndexOf("HTTPS") != -1);
                    }
                }
                catch (Exception)
                {
                }
            }

            // These are exact string comparisons against the validated protocol. The From header
            // goes to receiverQualifier and the To header to controlNumber; GetAs2From, GetAs2To
            // and RunTest read them back from there.
            if (context.functionCode == "AS2")
            {
                context.receiverQualifier = this.GetAttrValue(TransmissionPath + "/Settings/Headers", "AS2-From");
                context.controlNumber = this.GetAttrValue(TransmissionPath + "/Settings/Headers", "AS2-To");
            }
            else if (context.functionCode == "AS1")
            {
                context.receiverQualifier = this.GetAttrValue(TransmissionPath + "/Settings/Headers", "AS-From");
                context.controlNumber = this.GetAttrValue(TransmissionPath + "/Settings/Headers", "AS-To");
            }

            this.DebugLog = this.DebugLog + "[InSitu.cs] AS2From: " + context.receiverQualifier + "; AS2To: " + context.controlNumber + "\r\n";
            this.store.ValidateXPath(InstructionsPath);
            int count3 = ((IList)this.store.GetCurrentChildren()).Count;
            // Walks the Instructions children and considers only those whose ParticipantID equals
            // LocalParticipantId, compared ordinally.
            for (int j = 1; j <= count3; j++)
            {
                string text3 = string.Concat(new object[]
                {
                    InstructionsPath,
                    "/[",
                    j,
                    "]"
                });
                if (this.GetAttrValue(text3, "ParticipantID").Equals(this.LocalParticipantId))
                {
                    this.store.ValidateXPath(text3);
                    if (this.store.GetCurrentLocalName().Equals("Send"))
                    {
                        // A Send of a Payload applies when this system originates the message, and
                        // a Send of an MDN applies when it receives the message. A later match
                        // replaces an earlier one.
                        if (context.isLocked)
                        {
                            if (this.GetAttrValue(text3, "DataType").Equals("Payload"))
                            {
                                context.requestInfo = this.ParseSendInstructions(text3);
                            }
                        }

                        if (context.isReady)
                        {
                            if (this.GetAttrValue(text3, "DataType").Equals("MDN"))
                            {
                                context.responseInfo = this.ParseSendInstructions(text3);
                            }
                        }
                    }

                    if (this.store.GetCurrentLocalName().Equals("Receive"))
                    {
                        // A Receive mirrors Send: an MDN is expected by the originator and a
                        // Payload by the recipient.
                        if (context.isLocked)
                        {
                            if (this.GetAttrValue(text3, "DataType").Equals("MDN"))
                            {
                                context.inboundHasher = this.ParseReceiveInstructions(text3);
                            }
                        }

                        if (context.isReady)
                        {
                            if (this.GetAttrValue(text3, "DataType").Equals("Payload"))
                            {
                                context.outboundHasher = this.ParseReceiveInstructions(text3);
                            }
                        }
                    }

                    if (this.store.GetCurrentLocalName().Equals("EvaluateTest"))
                    {
                        context.hasher = this.ParseRequirement(text3);
                    }
                }
            }

            this.DebugLog += "[InSitu.cs] XML was successfully parsed.\r\n";
            MessageContext result = context;
            return result;
        }

        /// <summary>
        /// Parses the named file from TestFolder into testState.Context. The file name is stored as
        /// senderId, and CheckCertificates later uses it as the test name.
        /// </summary>
        public void LoadTestCase(string d)
        {
            try
            {
                this.testState.Context = this.ParseXmlRequest(ContextHelper.JoinStrings<string, string>(this.TestFolder, d, 'Ɋ', 'ȃ'));
            }
            catch
            {
                // The original exception message is dropped. Instead the whole DebugLog, with its
                // line breaks rewritten, is carried in the new message.
                throw new Exception(ContextHelper.JoinStrings<string, string>("Could not parse test! DebugInfo: ", MatchReader.JoinOrReplace<string, string, string>(this.DebugLog, "\r\n", "\t\r\n", 321, 256), 'Ͼ', 'η'));
            }

            this.testState.Context.senderId = d;
        }

        /// <summary>
        /// Returns an empty string until a test case is loaded, as GetAs2From does.
        /// </summary>
        public string GetAs2To()
        {
            return (this.testState.Context == null) ? "" : this.testState.Context.controlNumber;
        }

        public string GetAs2From()
        {
            return (this.testState.Context == null) ? "" : this.testState.Context.receiverQualifier;
        }

        /// <summary>
        /// Uses the test file name stored in d to build matching paths under TestFolder and
        /// ResultsFolder, then tries to delete the test file from TestFolder. Each failure adds its
        /// message to the returned text, the second behind " | ". An empty result means neither
        /// step threw.
        /// </summary>
        public string CheckCertificates(MessageContext d)
        {
            string testName = d.senderId;
            string text = "";
            try
            {
                KEYBLOB.X<string, string>(ContextHelper.JoinStrings<string, string>(this.TestFolder, testName, 'Ű', 'Ĺ'), ContextHelper.JoinStrings<string, string>(this.ResultsFolder, testName, 'ˊ', 'ʃ'), 314, 'œ');
            }
            catch (Exception ex)
            {
                text = ContextHelper.JoinStrings<string, string>(text, FeedItemCallback.GetExceptionMessage<Exception>(ex, 'ɇ', 561), 'ͮ', '̧');
            }

            try
            {
                MessageWalker.TryDeleteFile<string>(ContextHelper.JoinStrings<string, string>(this.TestFolder, testName, 'ư', 'ǹ'), 773, 784);
            }
            catch (Exception ex3)
            {
                text += " | " + ex3.Message;
            }

            return text;
        }

        /// <summary>
        /// Runs in two phases. Setup errors return " ERROR: " followed by the DebugLog. Errors
        /// while sending return the sender's debuginfo value together with the message. A
        /// successful send returns "OK".
        /// </summary>
        public string RunTest(As2Sender d)
        {
            string text;
            try
            {
                ProfileManager profile = new ProfileManager(null, this);
                profile.SetDataDirectory(this.ConfigFilePath);
                profile.OpenPartner("self");
                // The profile is opened before this check, so a missing data directory or "self"
                // partner fails first.
                if (this.testState.Context == null)
                {
                    throw new Exception("No test case!");
                }

                EdiMimeBody payload = d.GetPayload() as EdiMimeBody;
                // The first attachment and the first type become the main payload. Both lists were
                // filled in step by ParseXmlRequest.
                payload.SetContentType(ContextHelper.JoinStrings<string, string>(this.OutboxFolder, (string)XxteaEncryptTransform.GetItemAt<ArrayList>(this.testState.Context.attachments, 0, 'Ƶ', 439), 'ϋ', '\u0382'));
                payload.ParseContentType((string)XxteaEncryptTransform.GetItemAt<ArrayList>(this.testState.Context.warnings, 0, '˚', 728));
                if (this.testState.Context.attachments.Count > 1)
                {
                    // The loop starts at index 1 because entry 0 is already the main payload. Each
                    // remaining file from OutboxFolder is added as a MimeAttachment.
                    for (int num = 1; num < this.testState.Context.attachments.Count; num++)
                    {
                        MimeAttachment item = new MimeAttachment(ContextHelper.JoinStrings<string, string>(this.OutboxFolder, (string)XxteaEncryptTransform.GetItemAt<ArrayList>(this.testState.Context.attachments, num, '\u0086', 132), '\u0347', '\u030E'));
                        d.GetAttachments().Add(item);
                    }
                }

                d.As2From = this.testState.Context.receiverQualifier;
                d.As2To = this.testState.Context.controlNumber;
                d.LogFileName = this.ProfilePath;
                this.DebugLog = this.DebugLog + "[InSitu.cs] Performing test. AS2From: " + d.As2From + "; AS2To = " + d.As2To + "\r\n";
                if (profile.GetOrganization() == null)
                {
                    throw new Exception("Could not load personal information.");
                }

                d.Kn(this.testState.Context.version);
                if (this.testState.Context.isDirty)
                {
                    d.yP(true);
                }

                if (this.testState.Context.isEncrypted)
                {
                    d.SetCompressionFormat(1);
                }

                // isSigned makes the sender sign with the profile's encryption certificate.
                if (this.testState.Context.isSigned)
                {
                    d.SetSigningCert(profile.GetEncryptionCertificate());
                }

                // When isCompressed is set, the signer certificate list is cleared and refilled
                // with the certificate file named in the test case, taken from TestFolder.
                // Otherwise an empty string is passed to ApplySignerInfo.
                if (this.testState.Context.isCompressed)
                {
                    d.Signer.F().Clear();
                    d.Signer.F().Add(new Certificate(As2FileTransfer.CombinePaths<string, string>(this.TestFolder, this.testState.Context.agreement, 694, '˟')));
                }
                else
                {
                    d.ApplySignerInfo("");
                }

                // When an MDN element exists, the MDN recipient is set to As2From. A signed MDN
                // loads its receipt certificate from TestFolder. Asynchronous MDNs pick the
                // AsyncMDNSSLUrl option when isActive is set and the profile's plain async MDN URL
                // otherwise.
                if (this.testState.Context.isAcknowledged)
                {
                    d.SetMdnRecipient(d.As2From);
                    if (this.testState.Context.isRequired)
                    {
                        d.SetPrimaryReceiptCert(new Certificate(As2FileTransfer.CombinePaths<string, string>(this.TestFolder, this.testState.Context.comment, 587, 'Ȣ')));
                    }
                    else
                    {
                        d.SetMdnOptions("");
                    }

                    if (!this.testState.Context.isEnabled)
                    {
                        if (this.testState.Context.isActive)
                        {
                            d.SetAsyncMdnUrl(profile.GetOption("AsyncMDNSSLUrl"));
                        }
                        else
                        {
                            d.SetAsyncMdnUrl(profile.GetAsyncMdnUrl());
                        }
                    }
                }

                this.DebugLog = this.DebugLog + "[InSitu.cs] Set all InSitu configuration.";
                // Hands both the parsed context and this runner to the sender before SendRequest
                // runs.
                d.SetInSituTest(this.testState.Context);
                d.SetInSituInfo(this);
            }
            catch (Exception ex)
            {
                return " ERROR: " + ex.Message + "; \r\nDebug Info: " + this.DebugLog;
            }

            try
            {
                d.SendRequest();
                this.DebugLog += "[InSitu.cs] InSitu test was successful.";
                text = "OK";
            }
            catch (Exception ex)
            {
                text = "[InSitu.cs] ERROR in InSitu: " + ((ComponentBase)d).GetConfigValue("debuginfo") + " - " + ex.Message;
            }

            return text;
        }

        /// <summary>
        /// Starts every string setting as empty, creates the shared XML store and leaves Context
        /// null, so RunTest reports "No test case!" until LoadTestCase succeeds.
        /// </summary>
        public InSituTestRunner()
        {
            this.testState = new CertStoreHelper.StoreState();
            this.LocalParticipantId = "";
            this.ConfigFilePath = "";
            this.TestFolder = "";
            this.OutboxFolder = "";
            this.RemoteFolder = "";
            this.ResultsFolder = "";
            this.ProfilePath = "";
            this.CurrentTestName = "";
            this.SecondaryText = "";
            this.TertiaryText = "";
            this.Comment = "";
            this.Tag = "";
            this.store = new XmlParser(null, new object());
            this.DebugLog = "";
            this.testState.Context = null;
        }

        /// <summary>
        /// Root paths of the three request sections. Every XPath built during parsing extends one
        /// of these.
        /// </summary>
        private static string DescriptionPath = "/InSituTestRequest/Description";

        private static string TransmissionPath = "/InSituTestRequest/Transmission";

        private static string InstructionsPath = "/InSituTestRequest/Instructions";
    }
}
