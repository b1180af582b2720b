/*
 * Reads an XML in-situ test description into an OutputSettings object, then drives an As2Sender2
 * with it to send one test message. The inherited Codes parser acts as a single shared cursor:
 * ValidateXPath moves it to a node, and GetNodeLocalName, GetChildNodes and attribute lookups then
 * read from that node, so every helper re-positions it before reading. The usual order is: set the
 * directories and LocalParticipantId, call LoadTest (which runs ParseTestXml and stores the
 * result), call RunTest, and finally call CollectFileErrors to move the test file into the result
 * directory. Diagnostics build up in Log and are returned inside error strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// Inherits the Codes parser instance and the version constants that this class reuses as
    /// enumeration codes for requirement levels and upload formats.
    /// </summary>
    internal sealed class InSituTest : SegmentCodes
    {
        /// <summary>
        /// Compared against every ParticipantID attribute read from the description, so it decides
        /// which instructions belong to this system and whether it is the originator or the
        /// recipient.
        /// </summary>
        public string LocalParticipantId = "";
        public string SourcePath = "";
        public string TestDirectory = "";
        public string PayloadDirectory = "";
        public string OutputDirectory = "";
        public string ResultDirectory = "";
        public string SubjectName = "";
        public string ExtraSettings = "";
        public string TestName = "";
        public string ConfigPath = "";
        public string LogFile = "";
        public string ContactEmail = "";
        /// <summary>
        /// Absolute XPaths of the three sections under the InSituTestRequest root; the other paths
        /// are built by joining suffixes onto these.
        /// </summary>
        private static string DescriptionPath = "/InSituTestRequest/Description";
        private static string TransmissionPath = "/InSituTestRequest/Transmission";
        private static string InstructionsPath = "/InSituTestRequest/Instructions";
        /// <summary>
        /// Accumulates tagged diagnostic lines for the whole lifetime of the instance; only the
        /// constructor resets it, and RunTest and LoadTest embed it in the messages they return or
        /// throw.
        /// </summary>
        public string Log;
        /// <summary>
        /// Set by LoadTest and read by RunTest, GetReceiverId and GetSenderId; it stays null until
        /// a parse succeeds.
        /// </summary>
        private OutputSettings testCase = null;

        public void SetLocalParticipant(string value) { this.LocalParticipantId = value; }
        /// <summary>
        /// The value is kept unchanged when MatchesSuffix accepts it against a backslash; otherwise
        /// it is joined with one. For example, C:\tests is stored as C:\tests\, so later JoinPaths
        /// calls can add a file name directly. The following directory setters use the same
        /// pattern.
        /// </summary>
        public void SetSourcePath(string value) { this.SourcePath = (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "\\", 948, 'Ω') ? value : PathAndCryptoSupport.JoinPaths<string, string>(value, "\\", 395, 428)); }
        public string GetSourcePath() { return this.SourcePath; }
        public void SetTestDirectory(string value) { this.TestDirectory = (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "\\", 869, '\u0378') ? value : PathAndCryptoSupport.JoinPaths<string, string>(value, "\\", 844, 875)); }
        public string GetTestDirectory() { return this.TestDirectory; }
        public void SetPayloadDirectory(string value) { this.PayloadDirectory = (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "\\", 298, 'ķ') ? value : PathAndCryptoSupport.JoinPaths<string, string>(value, "\\", 788, 819)); }
        public string GetPayloadDirectory() { return this.PayloadDirectory; }
        public void SetOutputDirectory(string value) { this.OutputDirectory = (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "\\", 547, 'Ⱦ') ? value : PathAndCryptoSupport.JoinPaths<string, string>(value, "\\", 422, 385)); }
        public string GetOutputDirectory() { return this.OutputDirectory; }
        public void SetResultDirectory(string value) { this.ResultDirectory = (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "\\", 267, 'Ė') ? value : PathAndCryptoSupport.JoinPaths<string, string>(value, "\\", 328, 367)); }
        public string GetResultDirectory() { return this.ResultDirectory; }
        /// <summary>
        /// SubjectName is normalised like a directory here, and RunTest hands it to the sender as
        /// MessageFilePath.
        /// </summary>
        public void SetSubjectName(string value) { this.SubjectName = (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, "\\", 224, 'ý') ? value : PathAndCryptoSupport.JoinPaths<string, string>(value, "\\", 200, 239)); }
        public string GetSubjectName() { return this.SubjectName; }
        public void SetExtraSettings(string value) { this.ExtraSettings = value; }
        public void SetTestName(string value) { this.TestName = value; }
        public void SetConfigPath(string value) { this.ConfigPath = value; }
        public void SetLogFile(string value) { this.LogFile = value; }
        public void SetContactEmail(string value) { this.ContactEmail = value; }

        /// <summary>
        /// Reads one instruction element into a SegmentBase: the requirement level goes into
        /// ElementCount and the ResponseID into ElementName. It returns null when the element
        /// belongs to another participant or when anything throws, so callers must be ready to
        /// receive null.
        /// </summary>
        public SegmentBase ParseSendInstruction(string path)
        {
            try
            {
                SegmentBase instruction = new SegmentBase();
                // This call throws when the path does not exist, and the catch below turns that
                // into a null result.
                base.Codes.ValidateXPath(path);

                if (!TextHelper2.Matches<string, string>(this.GetAttrValue(path, "ParticipantID"), this.LocalParticipantId, 416, 407)) { return null; }

                string requirement = this.GetAttrValue(path, "Requirement");
                string responseId = this.GetAttrValue(path, "ResponseID");

                // Always maps to MajorVersion, Optional to PatchVersion and WhenFailed to
                // MinorVersion; any other Requirement value leaves ElementCount at whatever new
                // SegmentBase set.
                if (TextHelper2.Matches<string, string>(requirement, "Always", 822, 769))
                    instruction.ElementCount = SegmentCodes.MajorVersion;
                else if (TextHelper2.Matches<string, string>(requirement, "Optional", 965, 1010))
                    instruction.ElementCount = SegmentCodes.PatchVersion;
                else if (TextHelper2.Matches<string, string>(requirement, "WhenFailed", 4, 51))
                    instruction.ElementCount = SegmentCodes.MinorVersion;

                instruction.ElementName = responseId;

                return instruction;
            }
            catch
            {
                // All failures, including a missing node, yield null here without being logged.
                return null;
            }
        }

        /// <summary>
        /// Extends a send instruction with an upload format and a multipart index. It reuses
        /// ParseSendInstruction for the participant check and the shared fields, then copies those
        /// fields into a new DecimalParser.
        /// </summary>
        public DecimalParser ParseUploadInstruction(string path)
        {
            try
            {
                SegmentBase send = this.ParseSendInstruction(path);
                if (send == null) { return null; }

                DecimalParser upload = new DecimalParser();
                upload.ElementCount = send.ElementCount;
                upload.ElementName = send.ElementName;

                string format = this.GetAttrValue(path, "Format");
                // A Format of Transport is stored as ReleaseVersion and Payload as BuildVersion;
                // the instruction lists later sort uploads by exactly these two codes, and any
                // other Format leaves RowCount unset, so that upload is ignored by them.
                if (TextHelper2.Matches<string, string>(format, "Transport", 152, 175)) upload.RowCount = SegmentCodes.ReleaseVersion;
                else if (TextHelper2.Matches<string, string>(format, "Payload", 116, 67)) upload.RowCount = SegmentCodes.BuildVersion;

                try
                {
                    // MultipartIndex sits on an optional AppliesTo child element; if that child is
                    // absent or its value does not parse, ColumnCount keeps its default and the
                    // upload is still returned.
                    string appliesTo = PathAndCryptoSupport.JoinPaths<string, string>(path, "/AppliesTo", 336, 375);
                    upload.ColumnCount = RequestHandlerBase.ParseValue<string>(this.GetAttrValue(appliesTo, "MultipartIndex"), 69, 3);
                }
                catch { }

                return upload;
            }
            catch (Exception e)
            {
                // Unlike ParseSendInstruction, this failure is logged before null is returned.
                Log += "[InSitu.cs] ParseUploadInstructions - Error: " + e.Message + "\r\n";
                return null;
            }
        }

        /// <summary>
        /// Collects the Report and Upload children of a Send instruction into a SegmentList. It has
        /// no try block, so parser errors propagate to ParseTestXml and abort the whole parse.
        /// </summary>
        public SegmentList ParseSendInstructions(string path)
        {
            // Returns null for an instruction owned by another participant; ParseTestXml has
            // already skipped such instructions, so this is a second guard.
            if (!TextHelper2.Matches<string, string>(this.GetAttrValue(path, "ParticipantID"), this.LocalParticipantId, 624, 583)) { return null; }

            SegmentList list = new SegmentList();
            base.Codes.ValidateXPath(path);

            // The child count is taken once, while the cursor is still on the parent, because the
            // parse calls inside the loop move the cursor to the children.
            int count = Pop3Connection.CountItems<ArrayList>(base.Codes.GetChildNodes(), 409, 'Ǖ');
            for (int index = 1; index <= count; ++index)
            {
                // Children are addressed by 1-based position, as in path/[1], path/[2], and so on,
                // which matches the loop running from 1 to count inclusive.
                string childPath = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { path, "/[", index, "]" }, 823, 'ʹ');

                base.Codes.ValidateXPath(childPath);
                string nodeName = base.Codes.GetNodeLocalName();
                // If there are several Report children, each one overwrites CurrentSegment, so the
                // last one wins; a Report for another participant stores null.
                if (TextHelper2.Matches<string, string>(nodeName, "Report", 564, 515))
                    list.CurrentSegment = this.ParseSendInstruction(childPath);
                else if (TextHelper2.Matches<string, string>(nodeName, "Upload", 627, 580))
                {
                    DecimalParser upload = this.ParseUploadInstruction(childPath);

                    // Payload uploads are gathered into Segments in document order, while a
                    // Transport upload replaces Parser, so only the last Transport upload is kept.
                    if (upload != null && upload.RowCount == SegmentCodes.BuildVersion)
                        SessionHandler.CollectState<ArrayList, object>(list.Segments, upload, 450, 423);
                    else if (upload != null && upload.RowCount == SegmentCodes.ReleaseVersion)
                        list.Parser = upload;
                }
            }

            return list;
        }

        /// <summary>
        /// Builds an InterchangeGroup for a Receive instruction in two passes. The first pass reads
        /// Report and Upload children as ParseSendInstructions does; the second reads Verify
        /// children. Errors in the second pass are only logged, so a partly filled group is still
        /// returned.
        /// </summary>
        public InterchangeGroup ParseReceiveInstructions(string path)
        {
            if (!TextHelper2.Matches<string, string>(this.GetAttrValue(path, "ParticipantID"), this.LocalParticipantId, 59, 12)) { return null; }

            InterchangeGroup group = new InterchangeGroup();
            base.Codes.ValidateXPath(path);

            // Header, Children and Footer receive the same kinds of data that CurrentSegment,
            // Segments and Parser receive in ParseSendInstructions.
            int count = Pop3Connection.CountItems<ArrayList>(base.Codes.GetChildNodes(), 342, 'Ě');
            for (int index = 1; index <= count; ++index)
            {
                string childPath = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { path, "/[", index, "]" }, 293, 'Ŧ');

                base.Codes.ValidateXPath(childPath);
                string nodeName = base.Codes.GetNodeLocalName();
                if (TextHelper2.Matches<string, string>(nodeName, "Report", 505, 462))
                    group.Header = this.ParseSendInstruction(childPath);
                else if (TextHelper2.Matches<string, string>(nodeName, "Upload", 432, 391))
                {
                    DecimalParser upload = this.ParseUploadInstruction(childPath);

                    if (upload != null && upload.RowCount == SegmentCodes.BuildVersion)
                        SessionHandler.CollectState<ArrayList, object>(group.Children, upload, 171, 206);
                    else if (upload != null && upload.RowCount == SegmentCodes.ReleaseVersion)
                        group.Footer = upload;
                }
            }

            try
            {
                // The cursor is re-positioned on the parent because the first pass left it on the
                // last child it parsed; without this, GetChildNodes would count the wrong node's
                // children.
                base.Codes.ValidateXPath(path);
                int verifyCount = Pop3Connection.CountItems<ArrayList>(base.Codes.GetChildNodes(), 107, '\'');
                for (int index = 1; index <= verifyCount; ++index)
                {
                    string childPath = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { path, "/[", index, "]" }, 483, 'Ơ');
                    base.Codes.ValidateXPath(childPath);

                    // VerificationAspect selects the slot: Encryption goes to Trailer, Signature
                    // to Envelope, Compression to Sibling, and Content-Disposition is appended to
                    // Elements. Any other aspect is ignored.
                    if (TextHelper2.Matches<string, string>(base.Codes.GetNodeLocalName(), "Verify", 216, 239))
                    {
                        string aspect = this.GetAttrValue(childPath, "VerificationAspect");
                        if (TextHelper2.Matches<string, string>(aspect, "Encryption", 545, 534)) group.Trailer = this.ParseSendInstruction(childPath);
                        else if (TextHelper2.Matches<string, string>(aspect, "Signature", 510, 457)) group.Envelope = this.ParseSendInstruction(childPath);
                        else if (TextHelper2.Matches<string, string>(aspect, "Compression", 104, 95)) group.Sibling = this.ParseSendInstruction(childPath);
                        else if (TextHelper2.Matches<string, string>(aspect, "Content-Disposition", 259, 308))
                        {
                            // The result of ParseSendInstruction is added even when it is null,
                            // for example when the Verify element belongs to another participant,
                            // so Elements can hold null entries.
                            group.Elements.Add(this.ParseSendInstruction(childPath));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log += "[InSitu.cs] ParseReceiveInstructions - Error: " + e.Message + "\r\n";
            }

            return group;
        }

        /// <summary>
        /// Returns the local name of the node at path, not its text; on failure it logs the path
        /// and returns an empty string.
        /// </summary>
        private string GetElementValue(string path)
        {
            try
            {
                base.Codes.ValidateXPath(path);
                return base.Codes.GetNodeLocalName();
            }
            catch (Exception e)
            {
                this.Log = this.Log + "[InSitu.cs] GetElementValue(" + path +
                    ") - Error: " + e.Message + "\r\n";
                return "";
            }
        }

        /// <summary>
        /// Moves to the node at the given path and returns the value of the named attribute.
        /// </summary>
        /// <param name="path">xpath to the node for which the attribute value is required.</param>
        /// <param name="name">name of the attribute the value is required for.</param>
        /// <returns>The attribute value, or an empty string.</returns>
        private string GetAttrValue(string path, string name)
        {
            string value;
            try
            {
                // Both a missing node and a missing attribute end up as an empty string, so
                // callers cannot tell them apart. On success the cursor is left on the node at
                // path.
                base.Codes.ValidateXPath(path);
                value = this.FindAttribute(name);
            }
            catch (Exception e)
            {
                this.Log = this.Log + "[InSitu.cs] GetAttrValue(" + path + ", " + name + ") - Error: " + e.Message + "\r\n";
                return "";
            }
            return value;
        }

        /// <summary>
        /// iterates through the attributes of the current element until one
        /// with the target name is found.
        /// </summary>
        /// <returns>could return an empty string but not a null pointer.</returns>
        private string FindAttribute(string name)
        {
            // Reads the attributes of the node the cursor is on now, so a caller must position the
            // cursor first, as GetAttrValue does.
            IEnumerator attributes = (IEnumerator)MySqlKeys.GetItemEnumerator<ArrayList>(base.Codes.GetCurrentAttributes(), 229, 181);
            try
            {
                while (attributes.MoveNext())
                {
                    PropertyEntry attribute = (PropertyEntry)attributes.Current;
                    // The first attribute whose key matches wins; any later duplicates are never
                    // reached.
                    if (TextHelper2.Matches<string, string>(attribute.GetKey(), name, 840, 895)) { return attribute.GetContent(); }
                }
            }
            finally
            {
                // The finally block disposes the enumerator when it supports IDisposable, both
                // after an early return and after a full scan.
                IDisposable disposable = attributes as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            return "";
        }

        private bool IsTrue(string value)
        {
            // Only true and 1 count as set; any other text, including the empty string returned
            // for a missing attribute, reads as false.
            return TextHelper2.Matches<string, string>(value, "true", 381, 330) || TextHelper2.Matches<string, string>(value, "1", 985, 1006);
        }

        /// <summary>
        /// parses an XML document describing the insitu test to perform.
        /// </summary>
        /// <param name="fileName">the filename of the XML document to parse.</param>
        public OutputSettings ParseTestXml(string fileName)
        {
            Log = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(Log, "[InSitu.cs] Parse XML requested. Filename: ", fileName, "\r\n", 'ɢ', 582);
            // Root is reset here and only set again if an EvaluateTest instruction is found
            // further down.
            OutputSettings settings = new OutputSettings();
            settings.Root = null;
            // The parser is reset and told to build a DOM before reading, so each call starts on a
            // fresh document and the XPath navigation below can work.
            base.Codes.ResetParser();
            base.Codes.SetBuildDom(true);
            base.Codes.ReadFile(fileName);
            // This fails when the description has no TargetParticipant element, and the exception
            // escapes to the caller.
            base.Codes.ValidateXPath(PathAndCryptoSupport.JoinPaths<string, string>(DescriptionPath, "/TargetParticipant", 200, 239));
            base.Codes.GetNodeTextCache();
            settings.ReleaseText = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(DescriptionPath, "/Reason", 84, 115), "Protocol");
            // Only AS2 and AS1 descriptions are accepted; the protocol kept in ReleaseText later
            // selects which header attributes are read.
            if (!(TextHelper2.Matches<string, string>(settings.ReleaseText, "AS2", 1020, 971) || TextHelper2.Matches<string, string>(settings.ReleaseText, "AS1", 691, 644)))
            { throw new Exception("Wrong protocol."); }
            // For a multipart payload, each PayloadPart child adds one file name to Entries and
            // one content type to Records, so the two lists stay paired by index. Any other
            // payload adds exactly one pair.
            if (TextHelper2.Matches<string, string>(this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Payload", 688, 663), "Type"), "Multipart-Related", 83, 100))
            {
                base.Codes.ValidateXPath(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Payload", 528, 567));
                int partCount = Pop3Connection.CountItems<ArrayList>(base.Codes.GetChildNodes(), 534, 'ɚ');
                for (int index = 1; index <= partCount; index += 1)
                {
                    base.Codes.ValidateXPath(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { TransmissionPath, "/Payload/[", index, "]" }, 263, 'ń'));
                    if (TextHelper2.Matches<string, string>(base.Codes.GetNodeLocalName(), "PayloadPart", 217, 238))
                    {
                        string partFile = this.GetAttrValue(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { TransmissionPath, "/Payload/[", index, "]" }, 822, '͵'),
                            "Filename");
                        SessionHandler.CollectState<ArrayList, object>(settings.Entries, partFile, 729, 700);
                        // The content type is application/ followed by the encoded Type attribute;
                        // a result equal to application/binary is replaced with
                        // application/octet-stream.
                        string contentType = PathAndCryptoSupport.JoinPaths<string, string>("application/", TransferEventsBase.EncodeValue<string>(
                            this.GetAttrValue(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { TransmissionPath, "/Payload/[", index, "]" }, 171, 'è'),
                            "Type"), '$', 63), 797, 826);
                        if (TextHelper2.Matches<string, string>(contentType, "application/binary", 919, 928)) { contentType = "application/octet-stream"; }
                        SessionHandler.CollectState<ArrayList, object>(settings.Records, contentType, 81, 52);
                    }
                }
            }
            else
            {
                SessionHandler.CollectState<ArrayList, object>(settings.Entries, this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath,
                    "/Payload", 93, 122), "Filename"), 0, 101);
                string contentType = PathAndCryptoSupport.JoinPaths<string, string>("application/", TransferEventsBase.EncodeValue<string>(this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath,
                    "/Payload", 605, 634), "Type"), 'Ƹ', 419), 517, 546);
                if (TextHelper2.Matches<string, string>(contentType, "application/binary", 48, 7)) { contentType = "application/octet-stream"; }
                SessionHandler.CollectState<ArrayList, object>(settings.Records, contentType, 880, 789);
            }
            // Each file found in the payload directory is passed to MonthReader.DeleteFile before
            // the test runs. new DirectoryInfo throws on an empty path, so SetPayloadDirectory
            // must be called before parsing.
            DirectoryInfo payloadDirectory = new DirectoryInfo(this.GetPayloadDirectory());
            FileInfo[] payloadFiles = EntryCache.GetFiles<DirectoryInfo>(payloadDirectory, 98, 52) as FileInfo[];
            for (int fileIndex = 0; fileIndex < payloadFiles.Length; fileIndex++)
            {
                MonthReader.DeleteFile<string>(ValueFunction.GetFullName<FileSystemInfo>(payloadFiles[fileIndex], 955, 911), 258, 380);
            }
            // ReceiverName holds the Originator's ParticipantID and FunctionalCode holds the
            // Recipient's; the log line below labels them Sender and Receiver.
            settings.ReceiverName = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Originator", 379, 348), "ParticipantID");
            settings.FunctionalCode = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Recipient", 162, 133), "ParticipantID");
            settings.IsLocked = false;
            settings.IsDirty = false;
            // IsDirty marks this system as the originator and IsLocked marks it as the recipient.
            // Both can be true, and the instruction loop below uses both to choose which
            // instructions to parse.
            if (TextHelper2.Matches<string, string>(settings.ReceiverName, this.LocalParticipantId, 706, 757))
            {
                settings.IsDirty = true;
            }
            if (TextHelper2.Matches<string, string>(settings.FunctionalCode, this.LocalParticipantId, 36, 19))
            {
                settings.IsLocked = true;
            }
            this.Log = this.Log + "[InSitu.cs] Sender: " + settings.ReceiverName + "; Receiver: " + settings.FunctionalCode + "\r\n";
            // Stops the parse when the local participant takes part in neither role.
            if (!(settings.IsDirty || settings.IsLocked))
            {
                throw new Exception("Target system is not the originator or recipient.");
            }
            // The flags are filled as follows: IsSigned from the HTTP TLS attribute, IsEncrypted
            // from Compression, IsCompressed from Signed, and IsValidated from Encrypted. RunTest
            // reads them with these same meanings: TLS, compression, signing and encryption.
            settings.IsSigned = this.IsTrue(this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/Transport/HTTP", 59, 28), "TLS"));
            settings.VersionText = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/Transport/SMTP", 906, 941), "To");
            settings.IsEncrypted = this.IsTrue(this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/PayloadSecurity", 415, 440), "Compression"));
            settings.IsCompressed = this.IsTrue(this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/PayloadSecurity", 538, 573), "Signed"));
            settings.IsValidated = this.IsTrue(this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/PayloadSecurity", 855, 880), "Encrypted"));
            settings.ControlNumber = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/Transport/HTTP", 600, 639), "URL");
            this.Log = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] {
                this.Log, "[InSitu.cs] Security: SSL: ", settings.IsSigned, " Compression: ", settings.IsEncrypted,
                "Sign: ", settings.IsCompressed, " Encrypt: ", settings.IsValidated, "\r\n" }, 568, 'ɻ');
            // When encryption is requested, only 3DES is accepted, and the certificate file name
            // is kept in Sequence; RunTest later joins it onto TestDirectory.
            if (settings.IsValidated)
            {
                settings.AccountId = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath,
                    "/Settings/PayloadSecurity/Encryption/SymmetricAlgorithm", 816, 791), "Name");
                if (!TextHelper2.Matches<string, string>(settings.AccountId, "3DES", 630, 577)) { throw new Exception("Unsupported symmetric algorithm."); }
                settings.Sequence = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath,
                    "/Settings/PayloadSecurity/Encryption/EncryptionCertificate", 472, 511), "Filename");
            }
            // When signing is requested, only SHA-1 is accepted, and the signing certificate file
            // name is kept in Owner.
            if (settings.IsCompressed)
            {
                settings.Reference = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath,
                    "/Settings/PayloadSecurity/Signature/HashAlgorithm", 929, 902), "Name");
                if (!TextHelper2.Matches<string, string>(settings.Reference, "SHA-1", 375, 320))
                {
                    throw new Exception("Unsupported hashing algorithm.");
                }
                settings.Owner = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath,
                    "/Settings/PayloadSecurity/Signature/SigningCertificate", 483, 452), "Filename");
            }
            try
            {
                // This is the only call in this block that can throw, because GetAttrValue
                // swallows its own errors. A missing MDN element therefore leaves IsEnabled false
                // and IsActive and IsReady unchanged.
                base.Codes.ValidateXPath(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/MDN", 602, 637));
                settings.IsActive = this.IsTrue(this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/MDN", 602, 637), "Signed"));
                if (settings.IsActive)
                {
                    settings.Label = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/MDN/SigningCertificate", 675, 644), "Filename");
                }
                settings.IsReady = this.IsTrue(this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/MDN", 691, 660), "Sync"));
                settings.IsEnabled = true;
            }
            catch (Exception)
            {
                settings.IsEnabled = false;
            }
            // Asynchronous MDNs need a delivery option. An empty option is logged and clears
            // IsFlagged; otherwise IsFlagged records whether the trimmed option contains HTTPS,
            // for example an option starting with HTTPS: gives index 0 and so true.
            if (settings.IsEnabled && !settings.IsReady)
            {
                try
                {
                    string deliveryOption = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/MDN", 916, 947),
                        "Receipt-Delivery-Option");
                    if (TextHelper2.Matches<string, string>(deliveryOption, "", 409, 430))
                    {
                        this.Log = PathAndCryptoSupport.JoinPaths<string, string>(this.Log, "[InSitu.cs] Error: No Receipt-Delivery-Option for async MDN.\r\n", 331, 364);
                        settings.IsFlagged = false;
                    }
                    else
                    {
                        this.Log = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(this.Log, "[InSitu.cs] ReceiptDeliveryOption in test case: ", deliveryOption, "\r\n", '\u0085', 161);
                        settings.IsFlagged = ConnectionHandlerBase2.FindTextIndex<string, string>(EnumParser.TrimText<string>(deliveryOption, 491, 482), "HTTPS", 633, 529) != -1;
                    }
                }
                catch { }
            }
            // AS2 reads the AS2-From and AS2-To headers and AS1 reads AS-From and AS-To; DateText
            // is the sending identity and TimeText is the receiving one, as used by GetSenderId
            // and GetReceiverId.
            if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(settings.ReleaseText, "AS2", '̏', '̲'))
            {
                settings.DateText = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/Headers", 822, 785), "AS2-From");
                settings.TimeText = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/Headers", 365, 330), "AS2-To");
            }
            else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(settings.ReleaseText, "AS1", 'Ɲ', 'Ơ'))
            {
                settings.DateText = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/Headers", 1013, 978), "AS-From");
                settings.TimeText = this.GetAttrValue(PathAndCryptoSupport.JoinPaths<string, string>(TransmissionPath, "/Settings/Headers", 679, 640), "AS-To");
            }
            this.Log = this.Log +
                "[InSitu.cs] AS2From: " + settings.DateText + "; AS2To: " + settings.TimeText + "\r\n";
            // Each instruction is visited by 1-based position; when several instructions fill the
            // same slot, the last one wins.
            base.Codes.ValidateXPath(InstructionsPath);
            int instructionCount = Pop3Connection.CountItems<ArrayList>(base.Codes.GetChildNodes(), 742, 'ʪ');
            for (int index = 1; index <= instructionCount; index += 1)
            {
                string instructionPath = string.Concat(new object[] { InstructionsPath, "/[", index, "]" });
                // string.Equals is an ordinal, case-sensitive comparison, so only an exact
                // ParticipantID match is kept here.
                if (!this.GetAttrValue(instructionPath, "ParticipantID").Equals(this.LocalParticipantId))
                {
                    continue;
                }
                base.Codes.ValidateXPath(instructionPath);
                // The originator parses its payload Send and its MDN Receive, and the recipient
                // parses its MDN Send and its payload Receive, which fills the Left and Right
                // option and tree slots.
                if (base.Codes.GetNodeLocalName().Equals("Send"))
                {
                    if (settings.IsDirty)
                    {
                        if (this.GetAttrValue(instructionPath, "DataType").Equals("Payload"))
                        {
                            settings.LeftOptions = this.ParseSendInstructions(instructionPath);
                        }
                    }
                    if (settings.IsLocked)
                    {
                        if (this.GetAttrValue(instructionPath, "DataType").Equals("MDN"))
                        {
                            settings.RightOptions = this.ParseSendInstructions(instructionPath);
                        }
                    }
                }
                if (base.Codes.GetNodeLocalName().Equals("Receive"))
                {
                    if (settings.IsDirty)
                    {
                        if (this.GetAttrValue(instructionPath, "DataType").Equals("MDN"))
                        {
                            settings.RightTree = this.ParseReceiveInstructions(instructionPath);
                        }
                    }
                    if (settings.IsLocked)
                    {
                        if (this.GetAttrValue(instructionPath, "DataType").Equals("Payload"))
                        {
                            settings.LeftTree = this.ParseReceiveInstructions(instructionPath);
                        }
                    }
                }
                // The EvaluateTest instruction is read as a plain send instruction and stored in
                // Root.
                if (base.Codes.GetNodeLocalName().Equals("EvaluateTest"))
                {
                    settings.Root = this.ParseSendInstruction(instructionPath);
                }
            }
            this.Log += "[InSitu.cs] XML was successfully parsed.\r\n";
            return settings;
        }

        /// <summary>
        /// Null until LoadTest succeeds.
        /// </summary>
        public OutputSettings TestCase
        {
            get { return this.testCase; }
        }

        /// <summary>
        /// Loads the test description for the given test.
        /// </summary>
        /// <param name="testId">the ID for the insitu test</param>
        public void LoadTest(string testId)
        {
            try
            {
                // The description file path is TestDirectory followed by testId. When the parse
                // fails, the previous testCase is kept, because the assignment never happens.
                this.testCase = this.ParseTestXml(PathAndCryptoSupport.JoinPaths<string, string>(this.TestDirectory, testId, 620, 587));
            }
            catch
            {
                // Any parse error is replaced by a generic message carrying the accumulated Log,
                // with its line breaks rewritten by ReplaceText; the original exception is not
                // attached.
                throw new Exception(PathAndCryptoSupport.JoinPaths<string, string>("Could not parse test! DebugInfo: ",
                    TransferPump.ReplaceText<string, string, string>(this.Log, "\r\n", "\t\r\n", 'ǜ', 'ǐ'), 385, 422));
            }
            // The test id is stored so that CollectFileErrors can later find the same file again.
            this.testCase.SenderName = testId;
        }

        public string GetReceiverId()
        {
            // Returns an empty string before a test is loaded; otherwise it returns the receiving
            // identity read from the protocol headers.
            return (this.testCase == null ? "" : this.testCase.TimeText);
        }

        public string GetSenderId()
        {
            return (this.testCase == null ? "" : this.testCase.DateText);
        }

        /// <summary>
        /// Copies the test description from TestDirectory to ResultDirectory, then deletes it from
        /// TestDirectory. Each step runs even if the other fails, and the result is empty on
        /// success. Examples: a failed delete with message X gives " | X", and failures A and B
        /// give "A | B".
        /// </summary>
        public string CollectFileErrors(OutputSettings settings)
        {
            string testId = settings.SenderName;
            string errors = "";
            try
            {
                EntityInfo.CopyFile<string, string>(PathAndCryptoSupport.JoinPaths<string, string>(this.TestDirectory, testId, 296, 271),
                    PathAndCryptoSupport.JoinPaths<string, string>(this.ResultDirectory, testId, 444, 411), '̺', 815);
            }
            catch (Exception e)
            {
                errors = PathAndCryptoSupport.JoinPaths<string, string>(errors, e.Message, 275, 308);
            }
            try
            {
                XPathNode.DeleteFile<string>(PathAndCryptoSupport.JoinPaths<string, string>(this.TestDirectory, testId, 713, 750), 589, 611);
            }
            catch (Exception e)
            {
                errors = errors + " | " + e.Message;
            }
            return errors;
        }

        /// <summary>
        /// Sets up the sender from the loaded test case and sends the message. It never throws: it
        /// returns OK on success or an error string, with setup errors tagged ERROR and carrying
        /// Log, and send errors carrying the sender's debuginfo.
        /// </summary>
        public string RunTest(As2Sender2 sender)
        {
            ProfileManager profile;
            try
            {
                // The local profile is loaded from SourcePath and the partner self is selected
                // before the test case is checked, so a bad SourcePath is reported even when no
                // test is loaded.
                profile = new ProfileManager(null, this);
                profile.ParseIntValue2(this.SourcePath);
                profile.SelectPartnerForRead("self");
                if (this.testCase == null)
                {
                    throw new Exception("No test case!");
                }
                // The first file name and the first content type become the main outgoing file;
                // each further entry becomes an extra MIME part. Records after index 0 are not
                // used here.
                MimeEnvelope outgoing = (MimeEnvelope)sender.GetOutgoingFile();
                outgoing.SetName(PathAndCryptoSupport.JoinPaths<string, string>(this.PayloadDirectory,
                    (string)ListItemGetter.GetItem<ArrayList>(this.testCase.Entries, 0, 'ϓ', 994), 104, 79));
                outgoing.ParseMimeType((string)ListItemGetter.GetItem<ArrayList>(this.testCase.Records, 0, 'ΐ', 929));
                if (Pop3Connection.CountItems<ArrayList>(this.testCase.Entries, 876, '̠') > 1)
                {
                    for (int index = 1; index < Pop3Connection.CountItems<ArrayList>(this.testCase.Entries, 157, 'Ñ'); index += 1)
                    {
                        EdiDocument part = new EdiDocument(PathAndCryptoSupport.JoinPaths<string, string>(this.PayloadDirectory,
                            (string)ListItemGetter.GetItem<ArrayList>(this.testCase.Entries, index, 'Ǆ', 501), 1014, 977));
                        SessionHandler.CollectState<ArrayList, object>(sender.GetMimeParts(), part, 187, 222);
                    }
                }
                sender.As2From = this.testCase.DateText;
                sender.As2To = this.testCase.TimeText;
                sender.MessageFilePath = this.SubjectName;
                this.Log = this.Log + "[InSitu.cs] Performing test. AS2From: " + sender.As2From +
                    "; AS2To = " + sender.As2To + "\r\n";
                // The organization is only checked after the sender has already been given its
                // From and To values, so a failure here leaves the sender partly configured.
                if (profile.GetOrganization() == null)
                {
                    throw new Exception("Could not load personal information.");
                }
                sender.SetUrl(this.testCase.ControlNumber);
                // IsSigned holds the TLS setting and turns on acceptance of any signer
                // certificate; IsEncrypted holds the compression setting; IsCompressed holds the
                // signing setting and uses the profile's GetEncryptionCert as the signing
                // certificate.
                if (this.testCase.IsSigned)
                {
                    sender.SetAcceptAnySignerCert(true);
                }
                if (this.testCase.IsEncrypted)
                {
                    sender.SetCompressionFormat(1);
                }
                if (this.testCase.IsCompressed)
                {
                    sender.SetSigningCert(profile.GetEncryptionCert());
                }
                // For encryption, the recipient list is cleared and given only the test's
                // certificate from TestDirectory, so no earlier recipients remain.
                if (this.testCase.IsValidated)
                {
                    ListClearer.ClearList<ArrayList>(sender.MessageBuilder.GetRecipients(), '͕', '̆');
                    SessionHandler.CollectState<ArrayList, object>(sender.MessageBuilder.GetRecipients(),
                        new CertificateRecord(PathAndCryptoSupport.JoinPaths<string, string>(this.TestDirectory, this.testCase.Sequence, 743, 719)), 230, 131);
                }
                else
                {
                    sender.SetPayload("");
                }
                // MDNs are addressed to As2From. A signed MDN loads the receipt certificate named
                // in Label, and an asynchronous MDN takes its delivery URL from the profile, using
                // the AsyncMDNSSLUrl setting when IsFlagged is set.
                if (this.testCase.IsEnabled)
                {
                    sender.SetMdnTo(sender.As2From);
                    if (this.testCase.IsActive)
                    {
                        sender.SetReceiptSigner(new CertificateRecord(PathAndCryptoSupport.JoinPaths<string, string>(this.TestDirectory, this.testCase.Label, 745, 705)));
                    }
                    else
                    {
                        sender.SetMdnOptions("");
                    }
                    if (!this.testCase.IsReady)
                    {
                        if (this.testCase.IsFlagged)
                        {
                            sender.SetReceiptDeliveryOption(profile.GetSetting("AsyncMDNSSLUrl"));
                        }
                        else
                        {
                            sender.SetReceiptDeliveryOption(profile.GetAsyncMdnUrl());
                        }
                    }
                }
                this.Log = PathAndCryptoSupport.JoinPaths<string, string>(this.Log, "[InSitu.cs] Set all InSitu configuration.", 908, 939);
                // The sender receives both the parsed test case and this instance, after every
                // setting above is applied.
                sender.SetInSituTest(this.testCase);
                sender.SetInSituInfo(this);
            }
            catch (Exception e)
            {
                return " ERROR: " + e.Message + "; \r\nDebug Info: " + this.Log;
            }
            try
            {
                // Sending is kept in its own try block so that send failures report the sender's
                // debuginfo instead of this class's Log.
                sender.ResumeOrSend();
                this.Log += "[InSitu.cs] InSitu test was successful.";
                return "OK";
            }
            catch (Exception e)
            {
                return "[InSitu.cs] ERROR in InSitu: " + sender.GetConfigValue("debuginfo") + " - " + e.Message;
            }
        }

        /// <summary>
        /// Sets up the shared XmlParser that every parsing method navigates with; the instance must
        /// be created before any Set or Parse call.
        /// </summary>
        public InSituTest()
        {
            this.LocalParticipantId = "";
            this.SourcePath = "";
            this.TestDirectory = "";
            this.PayloadDirectory = "";
            this.OutputDirectory = "";
            this.ResultDirectory = "";
            this.SubjectName = "";
            this.ExtraSettings = "";
            this.TestName = "";
            this.ConfigPath = "";
            this.LogFile = "";
            this.ContactEmail = "";
            base.Codes = new XmlParser(null, new object());
            this.Log = "";
            this.testCase = null;
        }

    }

}
