/*
 * Holds one in-situ AS2 or AS1 test case read from an XML test request, and turns transfer events
 * into status and upload files. Init loads the document through the shared xml field and fills the
 * transmission settings, the originator and recipient roles and the per-participant instruction
 * objects. The parse helpers each call xml.IG with their own path before reading, so they rely on
 * Init having loaded xml first. The event callbacks then use those instruction objects to decide
 * which .sts and .uld files to produce in the status directory, building each under a temporary
 * name and handing it to MoveFile. FindInSituFileFromTpInternal builds one test case per .xml file
 * in a directory and returns the best match for a partner pair.
 */
namespace MelmeTro.As2Ops {
    using System;
    
    
    internal sealed class InSituTestCase : IAs2Events, AS2Connector32g.Nd {
        
        /// <summary>
        /// Bit values tested against receiver.IG() in AfterParse; a check passes when its bit, or
        /// both bits for signature, is clear in that value.
        /// </summary>
        private const int FLAG_CANT_DECRYPT = 1;
        
        private const int FLAG_CANT_DECOMPRESS = 2;
        
        private const int FLAG_CANT_VERIFY = 4;
        
        private const int FLAG_CANT_AUTHENTICATE = 8;
        
        private const int FLAG_UNSUPPORTED_SIG_PROT = 16;
        
        private const int FLAG_UNSUPPORTED_MIC_ALG = 32;
        
        private const int FLAG_INSUFFICIENT_MSG_SECURITY = 64;
        
        private const int FLAG_UNEXPECTED_PROCESSING_ERROR = 128;
        
        /// <summary>
        /// Context handed to kH.uF when loading the test file and to the Ne and ku helpers when
        /// writing status content.
        /// </summary>
        private RSBContext context;
        
        /// <summary>
        /// Shared document object; Init assigns it, and every parse helper moves it to a new path
        /// with IG before reading, so these helpers must not be interleaved.
        /// </summary>
        private AS2Connector32g.kH xml = null;
        
        private string id = "";
        
        private string inSituTestFile = "";
        
        private string dataDir = "";
        
        private string testRequestDir = "";
        
        private string payloadDir = "";
        
        private string statusDir = "";
        
        private string archiveDir = "";
        
        private string log_dir = "";
        
        private string myEmail = "";
        
        private string mailServer = "";
        
        /// <summary>
        /// Requirement codes stored in InSituInstructions.requirement; a Requirement attribute
        /// matching none of the three words leaves the field at 0, which CheckInstructions and
        /// Report treat the same as REQ_ALWAYS.
        /// </summary>
        public static int REQ_ALWAYS = 1;
        
        public static int REQ_WHEN_FAILED = 2;
        
        public static int REQ_OPTIONAL = 3;
        
        /// <summary>
        /// Format codes for UploadInstructions.format; an upload whose Format attribute matches
        /// neither word keeps 0 and is dropped by both instruction parsers.
        /// </summary>
        public static int FMT_TRANSPORT = 1;
        
        public static int FMT_PAYLOAD = 2;
        
        /// <summary>
        /// Retry ceiling shared by FailPost, ProcessMDN and AfterParse: with reliability on, final
        /// reporting waits until attempts reaches 15 or the message check allows it.
        /// </summary>
        public static int MAX_ATTEMPTS = 15;
        
        /// <summary>
        /// Base element paths inside the test request; Init joins child names onto them, such as
        /// TRANS with "/Settings/MDN".
        /// </summary>
        private static string DESC = "/InSituTestRequest/Description";
        
        private static string TRANS = "/InSituTestRequest/Transmission";
        
        private static string INST = "/InSituTestRequest/Instructions";
        
        /// <summary>
        /// Participant IDs of the transmission's originator and recipient; Init compares each with
        /// id to decide whether this side is sending, receiving or both.
        /// </summary>
        private string originator = null;
        
        private string recipient = null;
        
        /// <summary>
        /// Header values read from AS2-From and AS2-To for AS2, or from AS-From and AS-To for AS1;
        /// Report and the file search match on them.
        /// </summary>
        private string as2From = "";
        
        private string as2To = "";
        
        private string url = null;
        
        private string email = null;
        
        private string protocol = null;
        
        private bool as2restart = false;
        
        private bool chunkedEncoding = false;
        
        private bool useSSL = false;
        
        private bool useCompression = false;
        
        private bool signed = false;
        
        private bool encrypted = false;
        
        private string symAlg = null;
        
        private string hashAlg = null;
        
        private string encryptionCert = null;
        
        private string sigVerifyCert = null;
        
        private string mdnSigVerifyCert = null;
        
        /// <summary>
        /// Set by ParseSendInstructions when a Verify element with VerificationAspect Reliability
        /// is present; IsReliability also treats as2restart as reliability.
        /// </summary>
        private bool reliability = false;
        
        private bool report = true;
        
        /// <summary>
        /// Left unassigned until Init reaches the MDN block; true when that whole block runs
        /// without throwing, false when any call in it throws.
        /// </summary>
        private bool mdnRequested;
        
        private bool mdnSigned = false;
        
        private bool mdnSync;
        
        private bool mdnAsyncSSL = false;
        
        /// <summary>
        /// Parallel lists filled in payload-part order; entry j of filename is the expected name
        /// checked against verFilename entry j in AfterParse, and Report indexes it by
        /// MultipartIndex minus one.
        /// </summary>
        private AS2Connector32g.Fj filename = new AS2Connector32g.Fj();
        
        private AS2Connector32g.Fj ediType = new AS2Connector32g.Fj();
        
        private byte[] ediDataSHA1 = null;
        
        /// <summary>
        /// Set only by SuccessPost; it is not reset anywhere in this class.
        /// </summary>
        private bool postSuccessful = false;
        
        /// <summary>
        /// Counter kept by the caller through SetAttempts; this class only compares it with
        /// MAX_ATTEMPTS.
        /// </summary>
        private int attempts = 0;
        
        private SendInstructions sendPayloadInstr = null;
        
        private SendInstructions sendMDNInstr = null;
        
        private ReceiveInstructions receivePayloadInstr = null;
        
        private ReceiveInstructions receiveMDNInstr = null;
        
        private InSituInstructions evaluateInstr = null;
        
        private bool isSending = false;
        
        private bool isReceiving = false;
        
        /// <summary>
        /// Optional sink; every log call checks it for null, so a test case built without one runs
        /// silently until SetLog supplies one.
        /// </summary>
        private ILogEvents log = null;
        
        public int GetAttempts() {
            return this.attempts;
        }
        
        public void SetAttempts(int attempts) {
            this.attempts = attempts;
        }
        
        public bool IsReceiving() {
            return this.isReceiving;
        }
        
        public string GetId() {
            return this.id;
        }
        
        public string GetDataDir() {
            return this.dataDir;
        }
        
        public string GetInSituTestFile() {
            return this.inSituTestFile;
        }
        
        public string GetTestRequestDir() {
            return this.testRequestDir;
        }
        
        public string GetPayloadDir() {
            return this.payloadDir;
        }
        
        public string GetStatusDir() {
            return this.statusDir;
        }
        
        public string GetArchiveDir() {
            return this.archiveDir;
        }
        
        public string GetLog_dir() {
            return this.log_dir;
        }
        
        public bool IsAs2Restart() {
            return this.as2restart;
        }
        
        public bool IsChunkedEncoding() {
            return this.chunkedEncoding;
        }
        
        public string GetMyEmail() {
            return this.myEmail;
        }
        
        public string GetMailServer() {
            return this.mailServer;
        }
        
        public string GetOriginator() {
            return this.originator;
        }
        
        public string GetRecipient() {
            return this.recipient;
        }
        
        public string GetAS2From() {
            return this.as2From;
        }
        
        public string GetAS2To() {
            return this.as2To;
        }
        
        public string GetUrl() {
            return this.url;
        }
        
        public string GetEmail() {
            return this.email;
        }
        
        public string GetProtocol() {
            return this.protocol;
        }
        
        public bool IsUseSSL() {
            return this.useSSL;
        }
        
        public bool IsUseCompression() {
            return this.useCompression;
        }
        
        public bool IsSigned() {
            return this.signed;
        }
        
        public bool IsEncrypted() {
            return this.encrypted;
        }
        
        public string GetSymAlg() {
            return this.symAlg;
        }
        
        public string GetHashAlg() {
            return this.hashAlg;
        }
        
        public string GetEncryptionCert() {
            return this.encryptionCert;
        }
        
        public string GetSigVerifyCert() {
            return this.sigVerifyCert;
        }
        
        public string GetMdnSigVerifyCert() {
            return this.mdnSigVerifyCert;
        }
        
        public bool IsMdnRequested() {
            return this.mdnRequested;
        }
        
        public bool IsMdnSigned() {
            return this.mdnSigned;
        }
        
        public bool IsMdnSync() {
            return this.mdnSync;
        }
        
        public bool IsMdnAsyncSSL() {
            return this.mdnAsyncSSL;
        }
        
        public AS2Connector32g.Fj GetFilename() {
            return this.filename;
        }
        
        public AS2Connector32g.Fj GetEdiType() {
            return this.ediType;
        }
        
        public byte[] GetEdiDataSHA1() {
            return this.ediDataSHA1;
        }
        
        public SendInstructions GetSendPayloadInstr() {
            return this.sendPayloadInstr;
        }
        
        public SendInstructions GetSendMDNInstr() {
            return this.sendMDNInstr;
        }
        
        public ReceiveInstructions GetReceivePayloadInstr() {
            return this.receivePayloadInstr;
        }
        
        public ReceiveInstructions GetReceiveMDNInstr() {
            return this.receiveMDNInstr;
        }
        
        public InSituInstructions GetEvaluateInstr() {
            return this.evaluateInstr;
        }
        
        /// <summary>
        /// Reliability handling applies when either a Verify/Reliability instruction was parsed or
        /// the HTTP settings ask for AS2Restart.
        /// </summary>
        public bool IsReliability() {
            return (this.reliability || this.as2restart);
        }
        
        public void SetReport(bool report) {
            this.report = report;
        }
        
        public bool IsSending() {
            return this.isSending;
        }
        
        public bool WasPostSuccessful() {
            return this.postSuccessful;
        }
        
        public void SetTestRequestDir(string testRequestDir) {
            this.testRequestDir = testRequestDir;
        }
        
        public void SetPayloadDir(string payloadDir) {
            this.payloadDir = payloadDir;
        }
        
        public void SetStatusDir(string statusDir) {
            this.statusDir = statusDir;
        }
        
        public void SetArchiveDir(string archiveDir) {
            this.archiveDir = archiveDir;
        }
        
        public void SetLog_dir(string log_dir) {
            this.log_dir = log_dir;
        }
        
        public void SetLog(ILogEvents log) {
            this.log = log;
        }
        
        /// <summary>
        /// Chains to the full constructor with no log, so messages from Init are dropped.
        /// </summary>
        public InSituTestCase(RSBContext ctx, string id, string dataDir, string fileName) : 
                this(ctx, id, dataDir, fileName, null) {
        }
        
        public InSituTestCase(RSBContext ctx, string id, string dataDir, string fileName, ILogEvents log) {
            // The log is assigned before Init runs so that Init's progress and error messages
            // reach it.
            this.log = log;
            this.context = ctx;
            Init(id, dataDir, fileName);
        }

        /// <summary>
        /// Instance logging passes through the static helper, which also checks for a null sink.
        /// </summary>
        public void Log(string msg) {
            if ((this.log != null)) {
                Log(this.log, msg);
            }
        }
        
        /// <summary>
        /// Moves xml to path and then scans that element's attributes; any exception, such as a
        /// path that is missing, yields an empty string instead.
        /// </summary>
        private string Xml_getAttrValue(string path, string name) {
            try {
                this.xml.IG(path);
                return this.Xml_getAttrValue(name);
            }
            catch (System.Exception ex) {
                return "";
            }
        }
        
        /// <summary>
        /// Walks attributes 0 through xml.Iu()-1 and returns the value at the first index whose dA
        /// name satisfies As2Info.B with name; with no match, or no attributes, the result is "".
        /// </summary>
        private string Xml_getAttrValue(string name) {
            int index = 0;
            for (; (index < this.xml.Iu()); index = (index + 1)) {
                if (As2Info.B(this.xml.dA(index), name, 177, 212)) {
                    return this.xml.dV(index);
                }
            }
            return "";
        }
        
        /// <summary>
        /// Builds the common requirement and ResponseID pair for an instruction element, returning
        /// null when the element belongs to a different participant or when anything throws.
        /// </summary>
        public InSituInstructions ParseInstructions(string path) {
            try {
                InSituInstructions instr = new InSituInstructions();
                this.xml.IG(path);
                string pId;
                {
                    pId = Xml_getAttrValue(path, "ParticipantID");
                    // An element whose ParticipantID fails the As2Info.B test against this.id
                    // returns null, and callers treat that null as "no instruction".
                    if ((As2Info.B(pId, this.id, 148, 241) == false)) {
                        return null;
                    }
                    string req;
                    string respId;
                    {
                        req = Xml_getAttrValue(path, "Requirement");
                        respId = Xml_getAttrValue(path, "ResponseID");
                        // Requirement is tested in the order Always, Optional, WhenFailed; an
                        // attribute matching none of these leaves requirement at its default 0.
                        if (As2Info.B(req, "Always", 367, 266)) {
                            instr.requirement = REQ_ALWAYS;
                        }
                        else if (As2Info.B(req, "Optional", 731, 702)) {
                            instr.requirement = REQ_OPTIONAL;
                        }
                        else if (As2Info.B(req, "WhenFailed", 45, 72)) {
                            instr.requirement = REQ_WHEN_FAILED;
                        }
                        // ResponseID is copied as read; it becomes the base name of every status
                        // or upload file produced for this instruction.
                        instr.ResponseID = respId;
                    }
                }
                return instr;
            }
            catch (System.Exception ex) {
                return null;
            }
        }
        
        /// <summary>
        /// Extends the common instruction with an output format and an optional multipart index;
        /// returns null when ParseInstructions rejects the element.
        /// </summary>
        public UploadInstructions ParseUploadInstructions(string path) {
            try {
                InSituInstructions instr = this.ParseInstructions(path);
                if ((instr == null)) {
                    return null;
                }
                UploadInstructions upInstr = new UploadInstructions();
                // Requirement and ResponseID are copied by hand because ParseInstructions builds a
                // plain InSituInstructions and not an UploadInstructions.
                upInstr.requirement = instr.requirement;
                upInstr.ResponseID = instr.ResponseID;
                string value;
                // A Format attribute other than Transport or Payload leaves format at 0, which
                // both instruction parsers skip.
                value = this.Xml_getAttrValue(path, "Format");
                if (As2Info.B(value, "Transport", 953, 988)) {
                    upInstr.format = FMT_TRANSPORT;
                }
                else if (As2Info.B(value, "Payload", 742, 643)) {
                    upInstr.format = FMT_PAYLOAD;
                }
                // MultipartIndex is optional; if reading the AppliesTo child throws, the exception
                // is swallowed and index keeps its default 0.
                try 
                {
                    string appl;
                    appl = MelmeTro.As2profileOps.DeletePartner.B(path, "/AppliesTo", 513, 513);
                    // The index is 1-based; Report subtracts one to pick the matching entry of
                    // filename.
                    upInstr.index = AS2Connector32g.Bx.I(this.Xml_getAttrValue(appl, "MultipartIndex"), 258, 268);
                }
                catch (System.Exception ex) {
                }
                return upInstr;
            }
            catch (System.Exception ex) {
                // Errors are logged with the ku.II text of the exception and reported to the
                // caller as null, the same as a rejected element.
                this.Log((("ParseUploadInstructions - Error: " + AS2Connector32g.ku.II(ex)) + "\r\n"));
                return null;
            }
        }
        
        /// <summary>
        /// Collects Report, Upload and Verify children of a Send element for this participant;
        /// returns null for another participant's element.
        /// </summary>
        public SendInstructions ParseSendInstructions(string path) {
            if ((As2Info.B(this.Xml_getAttrValue(path, "ParticipantID"), this.id, 50, 87) == false)) {
                return null;
            }
            // Reliability is reset on each call, so only the most recently parsed Send element
            // decides it.
            this.reliability = false;
            SendInstructions sendInstr = new SendInstructions();
            this.xml.IG(path);
            int size;
            // Child count of the element at path; the children are addressed 1-based, so the loop
            // runs from 1 to size inclusive.
            size = this.xml.IG();
            int i;
            i = 1;
            for (; (i <= size); i++) {
                string seg;
                // Builds the path of the i-th child from path, "/[", i and "]" through FV.B.
                seg = AS2Connector32g.FV.B(new object[] {
                            path,
                            "/[",
                            i,
                            "]"}, 743, 690);
                this.xml.IG(seg);
                string type;
                type = this.xml.Io();
                // A later Report child replaces an earlier one, since the field is assigned and
                // not appended.
                if (As2Info.B(type, "Report", 495, 394)) {
                    sendInstr.reportInstructions = this.ParseInstructions(seg);
                }
                else if (As2Info.B(type, "Upload", 577, 548)) {
                    UploadInstructions upInstr;
                    upInstr = this.ParseUploadInstructions(seg);
                    if ((upInstr != null)) {
                        // Payload uploads accumulate in document order, while a later transport
                        // upload replaces an earlier one.
                        if ((upInstr.format == FMT_PAYLOAD)) {
                            AS2Connector32g.BH.G(sendInstr.uploadPayload, upInstr, 758, 750);
                        }
                        else if ((upInstr.format == FMT_TRANSPORT)) {
                            sendInstr.uploadTransport = upInstr;
                        }
                    }
                }
                else if (As2Info.B(type, "Verify", 282, 383)) {
                    string asp;
                    asp = this.Xml_getAttrValue(seg, "VerificationAspect");
                    // Only the Reliability aspect is recognised here; it also turns reliability on
                    // and clears the report flag.
                    if (As2Info.B(asp, "Reliability", 573, 600)) {
                        sendInstr.verReliability = this.ParseInstructions(seg);
                        this.reliability = true;
                        this.report = false;
                    }
                }
            }
            return sendInstr;
        }
        
        /// <summary>
        /// Parses a Receive element in two passes: the first gathers Report and Upload children,
        /// and the second, inside its own try, gathers Verify children by aspect.
        /// </summary>
        public ReceiveInstructions ParseReceiveInstructions(string path) {
            if ((As2Info.B(this.Xml_getAttrValue(path, "ParticipantID"), this.id, 189, 216) == false)) {
                return null;
            }
            ReceiveInstructions recInstr = new ReceiveInstructions();
            this.xml.IG(path);
            int size;
            size = this.xml.IG();
            int i;
            i = 1;
            for (; (i <= size); i++) {
                string seg;
                seg = AS2Connector32g.FV.B(new object[] {
                            path,
                            "/[",
                            i,
                            "]"}, 498, 423);
                this.xml.IG(seg);
                string type;
                type = this.xml.Io();
                if (As2Info.B(type, "Report", 104, 13)) {
                    recInstr.reportInstructions = this.ParseInstructions(seg);
                }
                else if (As2Info.B(type, "Upload", 132, 225)) {
                    UploadInstructions upInstr;
                    upInstr = this.ParseUploadInstructions(seg);
                    if ((upInstr != null)) {
                        if ((upInstr.format == FMT_PAYLOAD)) {
                            AS2Connector32g.BH.G(recInstr.uploadPayload, upInstr, 188, 164);
                        }
                        else if ((upInstr.format == FMT_TRANSPORT)) {
                            recInstr.uploadTransport = upInstr;
                        }
                    }
                }
            }
            // The verify pass is guarded separately so that a failure there is logged while the
            // report and upload instructions from the first pass are still returned.
            try 
            {
                this.xml.IG(path);
                int secondarySize;
                secondarySize = this.xml.IG();
                int j;
                j = 1;
                for (; (j <= secondarySize); j++) {
                    string seg;
                    seg = AS2Connector32g.FV.B(new object[] {
                                path,
                                "/[",
                                j,
                                "]"}, 124, 41);
                    this.xml.IG(seg);
                    if (As2Info.B(this.xml.Io(), "Verify", 380, 281)) {
                        string asp;
                        asp = this.Xml_getAttrValue(seg, "VerificationAspect");
                        // Each known aspect fills its own slot, and a later element of the same
                        // aspect replaces an earlier one; unknown aspects are ignored.
                        if (As2Info.B(asp, "Encryption", 800, 837)) {
                            recInstr.verEncryption = this.ParseInstructions(seg);
                        }
                        else if (As2Info.B(asp, "Signature", 98, 7)) {
                            recInstr.verSignature = this.ParseInstructions(seg);
                        }
                        else if (As2Info.B(asp, "Compression", 344, 317)) {
                            recInstr.verCompression = this.ParseInstructions(seg);
                        }
                        else if (As2Info.B(asp, "Content-Disposition", 966, 931)) {
                            InSituInstructions instr;
                            instr = this.ParseInstructions(seg);
                            // The result of ParseInstructions is appended even when it is null,
                            // which keeps list positions aligned with the payload parts;
                            // AfterParse then skips null entries through CheckInstructions.
                            AS2Connector32g.BH.G(recInstr.verFilename, instr, 686, 694);
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                this.Log((("ParseReceiveInstructions - Error: " + AS2Connector32g.ku.II(ex)) + "\r\n"));
            }
            return recInstr;
        }
        
        /// <summary>
        /// Loads the test case xml for the given tp id and parses the *interesting* bits.
        /// </summary>
        public void Init(string id, string dataDir, string filename) {
            // Init records its inputs before parsing, so a later failure can be traced to a
            // specific id and file.
            this.Log(((((("Parse XML requested. Id: " + id) + ", DataDir: ") + dataDir) + ", Filename: ") + filename + "\r\n"));
            this.id = id;
            this.dataDir = dataDir;
            this.inSituTestFile = filename;
            // evaluateInstr is cleared up front because it is set only if an EvaluateTest element
            // is found later in this pass.
            this.evaluateInstr = null;
            try 
            {
                // Everything below runs inside one try; the first exception ends parsing and is
                // logged, leaving any fields set so far in place.
                this.xml = AS2Connector32g.kH.uF(this.context, filename);
                this.xml.IG(MelmeTro.As2profileOps.DeletePartner.B(DESC, "/TargetParticipant", 685, 685));
                string targetId;
                targetId = this.xml.Ij();
                this.protocol = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(DESC, "/Reason", 696, 696), "Protocol");
                // Only AS2 and AS1 are accepted; any other Protocol value throws, which ends Init
                // through the outer catch.
                if ((As2Info.B(this.protocol, "AS2", 755, 662) 
                            == false)) {
                    if ((As2Info.B(this.protocol, "AS1", 355, 262) == false)) {
                        throw new System.Exception("Wrong protocol.");
                    }
                }
                // A Multipart-Related payload adds one filename and one content type per
                // PayloadPart child, while any other payload adds exactly one of each from the
                // Payload element itself.
                if (As2Info.B(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Payload", 607, 607), "Type"), "Multipart-Related", 179, 214)) {
                    this.xml.IG(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Payload", 123, 123));
                    int size;
                    size = this.xml.IG();
                    int i;
                    i = 1;
                    for (; (i <= size); i++) {
                        this.xml.IG(AS2Connector32g.FV.B(new object[] {
                                        TRANS,
                                        "/Payload/[",
                                        i,
                                        "]"}, 820, 865));
                        // Non-PayloadPart children of Payload are skipped without adding entries,
                        // so the lists count only payload parts.
                        if (As2Info.B(this.xml.Io(), "PayloadPart", 752, 661)) {
                            string file;
                            file = this.Xml_getAttrValue(AS2Connector32g.FV.B(new object[] {
                                            TRANS,
                                            "/Payload/[",
                                            i,
                                            "]"}, 873, 828), "Filename");
                            AS2Connector32g.BH.G(this.filename, file, 552, 560);
                            string edi;
                            // The Type attribute, transformed by CSystemCrypto.B, is combined with
                            // "application/"; when the result equals "application/binary" it is
                            // replaced by "application/octet-stream".
                            edi = MelmeTro.As2profileOps.DeletePartner.B("application/", nsoftware.Sys.Internal.Public.CSystemCrypto.B(this.Xml_getAttrValue(AS2Connector32g.FV.B(new object[] {
                                                    TRANS,
                                                    "/Payload/[",
                                                    i,
                                                    "]"}, 514, 599), "Type"), 319, 382), 525, 525);
                            if (As2Info.B(edi, "application/binary", 287, 378)) {
                                edi = "application/octet-stream";
                            }
                            AS2Connector32g.BH.G(this.ediType, edi, 965, 989);
                        }
                    }
                }
                else {
                    // For a single payload, one Filename and one content type are added, so
                    // filename and ediType each hold one entry.
                    AS2Connector32g.BH.G(this.filename, this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Payload", 315, 315), "Filename"), 761, 737);
                    string edi;
                    edi = MelmeTro.As2profileOps.DeletePartner.B("application/", nsoftware.Sys.Internal.Public.CSystemCrypto.B(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Payload", 351, 351), "Type"), 2, 67), 487, 487);
                    if (As2Info.B(edi, "application/binary", 699, 734)) {
                        edi = "application/octet-stream";
                    }
                    AS2Connector32g.BH.G(this.ediType, edi, 119, 111);
                }
                this.originator = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Originator", 465, 465), "ParticipantID");
                this.recipient = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Recipient", 982, 982), "ParticipantID");
                // Both role flags are reset before the comparison, so a test case listing this id
                // as both originator and recipient ends up sending and receiving.
                this.isReceiving = false;
                this.isSending = false;
                if (As2Info.B(this.originator, this.id, 206, 171)) {
                    this.isSending = true;
                }
                if (As2Info.B(this.recipient, this.id, 52, 81)) {
                    this.isReceiving = true;
                }
                this.Log((("Sender: " + this.originator) 
                                + ("; Receiver: " + this.recipient)) 
                                + "\r\n");
                // A document that names this id in neither role is rejected, because none of the
                // later instruction filters would apply to it.
                if (((this.isSending == false) 
                            && (this.isReceiving == false))) {
                    throw new System.Exception("Target system is not the originator or recipient.");
                }
                // Each boolean setting is read through ku.Gu with false as the second argument.
                this.useSSL = AS2Connector32g.ku.Gu(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/Transport/HTTP", 590, 590), "TLS"), false);
                this.email = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/Transport/SMTP", 632, 632), "To");
                this.useCompression = AS2Connector32g.ku.Gu(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/PayloadSecurity", 724, 724), "Compression"), false);
                this.signed = AS2Connector32g.ku.Gu(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/PayloadSecurity", 1010, 1010), "Signed"), false);
                this.encrypted = AS2Connector32g.ku.Gu(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/PayloadSecurity", 55, 55), "Encrypted"), false);
                this.url = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/Transport/HTTP", 68, 68), "URL");
                this.as2restart = AS2Connector32g.ku.Gu(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/Transport/HTTP", 597, 597), "AS2Restart"), false);
                this.chunkedEncoding = AS2Connector32g.ku.Gu(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/Transport/HTTP", 377, 377), "Chunked-Transfer-Encoding"), false);
                this.Log((((("Security: SSL: " + this.useSSL) 
                                + (" Compression: " + this.useCompression)) 
                                + ("Sign: " + this.signed)) 
                                + (" Encrypt: " + this.encrypted)) 
                                + "\r\n");
                // Encryption settings are read only when Encrypted is set; a symmetric algorithm
                // other than 3DES throws and ends Init.
                if (this.encrypted) {
                    this.symAlg = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/PayloadSecurity/Encryption/SymmetricAlgorithm", 139, 139), "Name");
                    if ((As2Info.B(this.symAlg, "3DES", 993, 900) == false)) {
                        throw new System.Exception("Unsupported symmetric algorithm.");
                    }
                    this.encryptionCert = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/PayloadSecurity/Encryption/EncryptionCertificate", 579, 579), "Filename");
                }
                // Only SHA-1, SHA-256, SHA-384 and SHA-512 are accepted for a signed payload; any
                // other name throws and ends Init.
                if (this.signed) {
                    this.hashAlg = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/PayloadSecurity/Signature/HashAlgorithm", 159, 159), "Name");
                    if ((((As2Info.B(this.hashAlg, "SHA-1", 777, 876) == false) 
                                && (As2Info.B(this.hashAlg, "SHA-256", 461, 424) == false)) 
                                && (As2Info.B(this.hashAlg, "SHA-384", 648, 749) == false)) 
                                && (As2Info.B(this.hashAlg, "SHA-512", 575, 602) == false)) {
                        throw new System.Exception("Unsupported hashing algorithm.");
                    }
                    this.sigVerifyCert = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/PayloadSecurity/Signature/SigningCertificate", 642, 642), "Filename");
                }
                // Reading the MDN settings is wrapped so that a failure marks the MDN as not
                // requested instead of ending Init.
                try 
                {
                    this.mdnSigned = AS2Connector32g.ku.Gu(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/MDN", 892, 892), "Signed"), false);
                    if (this.mdnSigned) {
                        this.mdnSigVerifyCert = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/MDN/SigningCertificate", 623, 623), "Filename");
                        // When the payload is unsigned, hashAlg is taken from the MDN settings;
                        // for a signed payload the payload algorithm checked above is kept.
                        if ((this.signed == false)) {
                            this.hashAlg = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/MDN/HashAlgorithm", 93, 93), "Name");
                        }
                    }
                    this.mdnSync = AS2Connector32g.ku.Gu(this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/MDN", 859, 859), "Sync"), false);
                    this.mdnRequested = true;
                }
                catch (System.Exception ex) {
                    this.mdnRequested = false;
                }
                // Receipt-Delivery-Option is read only for an asynchronous MDN; a value equal to
                // "" is logged as an error and leaves mdnAsyncSSL false.
                if ((this.mdnRequested && (this.mdnSync == false))) {
                    try 
                    {
                        string dOption;
                        dOption = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/MDN", 807, 807), "Receipt-Delivery-Option");
                        if (As2Info.B(dOption, "", 607, 570)) {
                            this.Log("Error: No Receipt-Delivery-Option for async MDN.\r\n");
                            this.mdnAsyncSSL = false;
                        }
                        else {
                            this.Log((("ReceiptDeliveryOption in test case: " + dOption) + "\r\n"));
                            // mdnAsyncSSL is true when FI.C, applied to the jZ.G form of the
                            // option and "HTTPS", returns anything other than -1.
                            this.mdnAsyncSSL = (AS2Connector32g.FI.C(AS2Connector32g.jZ.G(dOption, 684, 747), "HTTPS", 981, 1014) != -1);
                        }
                    }
                    catch (System.Exception ex) {
                    }
                }
                // AS1 uses AS-From and AS-To instead of the AS2 header names; both end up in the
                // same fields.
                if (As2Info.B(this.protocol, "AS2", 1009, 916)) {
                    this.as2From = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/Headers", 576, 576), "AS2-From");
                    this.as2To = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/Headers", 289, 289), "AS2-To");
                }
                else if (As2Info.B(this.protocol, "AS1", 397, 488)) {
                    this.as2From = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/Headers", 401, 401), "AS-From");
                    this.as2To = this.Xml_getAttrValue(MelmeTro.As2profileOps.DeletePartner.B(TRANS, "/Settings/Headers", 126, 126), "AS-To");
                }
                this.Log((("AS2From: " + this.as2From) 
                                + ("; AS2To: " + this.as2To)) 
                                + "\r\n");
                // Each instruction child is read only when its ParticipantID passes the As2Info.B
                // test against id, so a peer's instructions in the same file are skipped.
                this.xml.IG(INST);
                int instrNum;
                instrNum = this.xml.IG();
                int k;
                k = 1;
                for (; (k <= instrNum); k++) {
                    string iSeg;
                    iSeg = AS2Connector32g.FV.B(new object[] {
                                    INST,
                                    "/[",
                                    k,
                                    "]"}, 229, 176);
                    string pId;
                    pId = this.Xml_getAttrValue(iSeg, "ParticipantID");
                    if ((As2Info.B(pId, id, 119, 18) 
                                == false)) {
                        continue;
                    }
                    this.xml.IG(iSeg);
                    // The element name and this side's role together choose the slot: a sender
                    // keeps Send/Payload and Receive/MDN, and a receiver keeps Send/MDN and
                    // Receive/Payload. A later matching element overwrites an earlier one.
                    if (this.xml.Io().Equals("Send")) {
                        if (this.isSending) {
                            if (this.Xml_getAttrValue(iSeg, "DataType").Equals("Payload")) {
                                this.sendPayloadInstr = this.ParseSendInstructions(iSeg);
                            }
                        }
                        if (this.isReceiving) {
                            if (this.Xml_getAttrValue(iSeg, "DataType").Equals("MDN")) {
                                this.sendMDNInstr = this.ParseSendInstructions(iSeg);
                            }
                        }
                    }
                    else if (this.xml.Io().Equals("Receive")) {
                        if (this.isSending) {
                            if (this.Xml_getAttrValue(iSeg, "DataType").Equals("MDN")) {
                                this.receiveMDNInstr = this.ParseReceiveInstructions(iSeg);
                            }
                        }
                        if (this.isReceiving) {
                            if (this.Xml_getAttrValue("DataType").Equals("Payload")) {
                                this.receivePayloadInstr = this.ParseReceiveInstructions(iSeg);
                            }
                        }
                    }
                    else if (this.xml.Io().Equals("EvaluateTest")) {
                        this.evaluateInstr = this.ParseInstructions(iSeg);
                    }
                }
                this.Log("XML was successfully parsed.\r\n");
            }
            catch (System.Exception ex) {
                // Parse failures are logged with the ku.II and ku.IH text of the exception and are
                // not rethrown, so callers must check the parsed fields themselves.
                this.Log((("ERROR:\r\n***BEGIN ERROR***\r\n" + AS2Connector32g.ku.II(ex)) 
                                + (AS2Connector32g.ku.IH(ex) + "\r\n***END ERROR***\r\n")));
            }
        }
        
        /// <summary>
        /// Actions to take once the AS2 post message has been successfully constructed, but before it has been sent.
        /// </summary>
        public void BeforePost(AS2Connector32g.qN sender, string message) {
            // Expects sendPayloadInstr to be set; each payload upload is reported with an empty
            // errorMsg argument before the post goes out.
            if ((this.sendPayloadInstr.uploadPayload != null)) {
                int i;
                for (i = 0; i < this.sendPayloadInstr.uploadPayload.dM(); i = (i + 1)) {
                    UploadInstructions uInstr;
                    uInstr = ((UploadInstructions)(this.sendPayloadInstr.uploadPayload.dq(i)));
                    this.Report(sender, message, uInstr, false);
                }
            }
        }
        
        public void SuccessPost(AS2Connector32g.qN sender, string message) {
            // Marks the post as successful, then reports the Report instruction and, if present,
            // the transport upload.
            this.postSuccessful = true;
            this.Report(sender, message, this.sendPayloadInstr.reportInstructions, false);
            if ((this.sendPayloadInstr.uploadTransport != null)) {
                this.Report(sender, message, this.sendPayloadInstr.uploadTransport, false);
            }
        }
        
        public void FailPost(AS2Connector32g.qN sender, string message) {
            // With reliability on, failures are held back until attempts reaches MAX_ATTEMPTS; for
            // example, the fifth failure of fifteen produces no files at all.
            if (((this.IsReliability() == false) 
                        || (this.GetAttempts() >= MAX_ATTEMPTS))) {
                if ((this.sendPayloadInstr.uploadPayload != null)) {
                    int i;
                    for (i = 0; (i < this.sendPayloadInstr.uploadPayload.dM()); i = (i + 1)) {
                        UploadInstructions uInstr;
                        uInstr = ((UploadInstructions)(this.sendPayloadInstr.uploadPayload.dq(i)));
                        this.Report(sender, message, uInstr, false);
                    }
                }
                if ((this.sendPayloadInstr.uploadTransport != null)) {
                    this.Report(sender, message, this.sendPayloadInstr.uploadTransport, false);
                }
                // The evaluate report runs last; a null evaluateInstr fails inside Report and is
                // caught and logged there.
                this.Report(sender, message, this.evaluateInstr, false);
                // The test file is handed to ku.ul with the archive directory only when ku.dN
                // accepts its path, and the result is logged.
                if (AS2Connector32g.ku.dN(this.inSituTestFile)) {
                    this.Log(("Results of moving file: " + AS2Connector32g.ku.ul(this.inSituTestFile, this.archiveDir)));
                }
            }
        }
        
        public void ProcessMDN(AS2Connector32g.qN sender, string message) {
            // Skips all output while reliability is on, eC.B(message) is nonzero and attempts is
            // below MAX_ATTEMPTS; otherwise it reports and archives. For example, at attempt 3
            // with a nonzero eC.B result nothing happens.
            if (((this.IsReliability() 
                        && ((AS2Connector32g.eC.B(message, 565, 548) != 0) 
                        && (this.GetAttempts() < MAX_ATTEMPTS))) == false)) {
                if (this.IsReliability()) {
                    // Under reliability, the test file name is handed to
                    // InsituPoll.AppendToDatFile before reporting.
                    InsituPoll.AppendToDatFile(this.inSituTestFile);
                }
                if ((this.mdnRequested && (this.receiveMDNInstr != null))) {
                    // MDN reports use the incoming flag, so a Report instruction gets a plain .sts
                    // name and the transport upload takes its buffer from the sender.
                    this.Report(sender, message, this.receiveMDNInstr.reportInstructions, true);
                    this.Report(sender, message, this.receiveMDNInstr.uploadTransport, true);
                    if ((this.receiveMDNInstr.verSignature != null)) {
                        this.Report(sender, message, this.receiveMDNInstr.verSignature, false);
                    }
                }
                this.Report(sender, message, this.evaluateInstr, false);
                // Unlike FailPost, the test file is handed to ku.ul without first checking it with
                // ku.dN.
                this.Log(("Results of moving file: " + AS2Connector32g.ku.ul(this.inSituTestFile, this.archiveDir)));
            }
        }
        
        /// <summary>
        /// Actions to take before the message is parsed.
        /// Sets status and log directory and turns the log option on.
        /// </summary>
        public void BeforeParse(AS2Connector32g.qq receiver, string message) {
            // Passes the status directory to receiver.dx and the log options string to receiver.dk
            // before parsing starts.
            receiver.dx(this.GetStatusDir());
            receiver.dk("logoptions=request|status");
        }
        
        /// <summary>
        /// Actions to take once the message has been parsed.
        /// </summary>
        public void AfterParse(AS2Connector32g.qq receiver, string message) {
            string dest = "";
            string source = "";
            this.Log((("After-parse report. Message: '" + message) + "'\r\n"));
            ReceiveInstructions pInstr;
            pInstr = this.receivePayloadInstr;
            // Nothing is produced when this side has no Receive/Payload instruction.
            if ((pInstr == null)) {
                return;
            }
            // The Report instruction gets an empty status file named ResponseID plus ".sts", built
            // under a temporary name and then moved into place.
            if ((this.CheckInstructions(pInstr.reportInstructions, true) == true)) {
                dest = AS2Connector32g.ku.uk(this.GetStatusDir(), MelmeTro.As2profileOps.DeletePartner.B(pInstr.reportInstructions.ResponseID, ".sts", 951, 951));
                source = MelmeTro.As2profileOps.DeletePartner.B(dest, ".tmp", 933, 933);
                AS2Connector32g.Ne.N(this.context, source, "", false);
                this.MoveFile(source, dest, true);
            }
            bool success;
            // success, taken from ku.Iu(message), decides through CheckInstructions whether
            // WhenFailed instructions produce output.
            success = AS2Connector32g.ku.Iu(message);
            UploadInstructions upInstr;
            // Only the first payload upload is handled here; the remaining ones go to the
            // multipart step below.
            upInstr = ((UploadInstructions)(pInstr.uploadPayload.dq(0)));
            if (((upInstr != null) 
                        && this.CheckInstructions(upInstr, success))) {
                dest = AS2Connector32g.ku.uk(this.GetStatusDir(), MelmeTro.As2profileOps.DeletePartner.B(upInstr.ResponseID, ".uld", 977, 977));
                source = AS2Connector32g.ku.uk(this.GetStatusDir(), MelmeTro.As2profileOps.DeletePartner.B(upInstr.ResponseID, ".wip", 175, 175));
                // The payload comes from the receiver's dq() bytes when there are any, otherwise
                // from the file path dF() when eC.B of that path is greater than zero.
                if (((receiver.dq() != null) 
                            && (receiver.dq().Length > 0))) {
                    AS2Connector32g.Ne.k(this.context, source, receiver.dq(), false);
                    this.MoveFile(source, dest, true);
                }
                else if (((receiver.dF() != null) 
                            && (AS2Connector32g.eC.B(receiver.dF(), 791, 774) > 0))) {
                    this.MoveFile(receiver.dF(), dest, true);
                }
            }
            if ((pInstr.uploadTransport != null)) {
                dest = AS2Connector32g.ku.uk(this.GetStatusDir(), MelmeTro.As2profileOps.DeletePartner.B(pInstr.uploadTransport.ResponseID, ".uld", 795, 795));
                // The transport upload is the receiver's dA() name with ".req" added, moved
                // directly to ResponseID plus ".uld".
                this.MoveFile(MelmeTro.As2profileOps.DeletePartner.B(receiver.dA(), ".req", 866, 866), dest, true);
            }
            // Same gate as in ProcessMDN: verification files are produced when reliability is off,
            // when eC.B(message) is 0, or when attempts has reached MAX_ATTEMPTS.
            if (((this.IsReliability() == false) 
                        || (AS2Connector32g.eC.B(message, 733, 716) == 0) 
                        || (this.GetAttempts() >= MAX_ATTEMPTS))) {
                // Extra parts are handled only when the upload list has more than one entry and
                // receiver.dY() equals that count minus one. With three entries and dY() of 2,
                // entries 1 and 2 are filled from @do(0) and @do(1) under dN().
                if (((pInstr.uploadPayload.dM() > 1) 
                            && (receiver.dY() == (pInstr.uploadPayload.dM() - 1)))) {
                    int i;
                    for (i = 1; (i < pInstr.uploadPayload.dM()); i = (i + 1)) {
                        UploadInstructions upInstr2;
                        upInstr2 = ((UploadInstructions)(pInstr.uploadPayload.dq(i)));
                        if ((this.CheckInstructions(upInstr2, success) == true)) {
                            dest = AS2Connector32g.ku.uk(this.GetStatusDir(), MelmeTro.As2profileOps.DeletePartner.B(upInstr2.ResponseID, ".uld", 238, 238));
                            source = AS2Connector32g.ku.uk(receiver.dN(), receiver.@do((i - 1)));
                            this.MoveFile(source, dest, true);
                        }
                    }
                }
                // Encryption is checked only when ku.Iu of the receiver's EncryptionType value is
                // false; the check passes when bit 1 of receiver.IG() is clear.
                if ((this.CheckInstructions(pInstr.verEncryption, success) == true)) {
                    if ((AS2Connector32g.ku.Iu(receiver.dk("EncryptionType")) 
                                == false)) {
                        bool passed;
                        passed = ((receiver.IG() & FLAG_CANT_DECRYPT) == 0);
                        // The status name carries the verdict; ResponseID "E1" gives E1_P.sts on a
                        // pass and E1_N.sts on a fail, and a failing file holds the message text.
                        dest = AS2Connector32g.ku.uk(this.GetStatusDir(), ((pInstr.verEncryption.ResponseID + (passed ? "_P" : "_N")) 
                                        + ".sts"));
                        source = MelmeTro.As2profileOps.DeletePartner.B(dest, ".tmp", 914, 914);
                        AS2Connector32g.Ne.N(this.context, source, (passed ? "" : message), false);
                        this.MoveFile(source, dest, true);
                    }
                }
                if ((this.CheckInstructions(pInstr.verSignature, success) == true)) {
                    if ((AS2Connector32g.ku.Iu(receiver.dk("SignatureType")) 
                                == false)) {
                        bool passed;
                        // Signature checks mask with 4 + 8 = 12; an IG() value of 8 fails the
                        // check, while a value of 2 passes it.
                        passed = ((receiver.IG() & (FLAG_CANT_VERIFY + FLAG_CANT_AUTHENTICATE)) == 0);
                        dest = AS2Connector32g.ku.uk(this.GetStatusDir(), ((pInstr.verSignature.ResponseID + (passed ? "_P" : "_N")) 
                                        + ".sts"));
                        source = MelmeTro.As2profileOps.DeletePartner.B(dest, ".tmp", 337, 337);
                        AS2Connector32g.Ne.N(this.context, source, (passed ? "" : message), false);
                        this.MoveFile(source, dest, true);
                    }
                }
                if ((this.CheckInstructions(pInstr.verCompression, success) == true)) {
                    // Compression is checked only when receiver.dr() is nonzero, and it passes
                    // when bit 2 of IG() is clear.
                    if ((receiver.dr() != 0)) {
                        bool passed;
                        passed = ((receiver.IG() & FLAG_CANT_DECOMPRESS) == 0);
                        dest = AS2Connector32g.ku.uk(this.GetStatusDir(), ((pInstr.verCompression.ResponseID + (passed ? "_P" : "_N")) 
                                        + ".sts"));
                        source = MelmeTro.As2profileOps.DeletePartner.B(dest, ".tmp", 697, 697);
                        AS2Connector32g.Ne.N(this.context, source, (passed ? "" : message), false);
                        this.MoveFile(source, dest, true);
                    }
                }
                int j;
                // Filename check j compares the expected name filename[j] with the name ku.uF
                // returns for the received file: dF() for j of 0, and @do(j-1) for later parts.
                for (j = 0; (j < pInstr.verFilename.dM()); j = (j + 1)) {
                    InSituInstructions fInstr;
                    fInstr = ((InSituInstructions)(pInstr.verFilename.dq(j)));
                    if ((this.CheckInstructions(fInstr, success) == true)) {
                        string name;
                        name = ((string)(this.filename.dq(j)));
                        string fileName;
                        try {
                            if ((j == 0)) {
                                fileName = AS2Connector32g.ku.uF(this.context, receiver.dF());
                            }
                            else {
                                fileName = AS2Connector32g.ku.uF(this.context, receiver.@do((j - 1)));
                            }
                        }
                        catch (System.Exception ex) {
                            // A failure to read a received file name is rethrown as kB carrying
                            // the ku.II text; AfterParse has no catch, so it leaves the method.
                            throw new AS2Connector32g.kB(AS2Connector32g.ku.II(ex));
                        }
                        bool passed;
                        passed = As2Info.B(name, fileName, 754, 663);
                        dest = AS2Connector32g.ku.uk(this.GetStatusDir(), ((fInstr.ResponseID + (passed ? "_P" : "_N")) 
                                        + ".sts"));
                        source = (dest + ".tmp");
                        // A mismatch records both names, such as "Expected a.edi; received b.edi",
                        // in the _N status file.
                        AS2Connector32g.Ne.N(this.context, source, (passed ? "" : (("Expected " + name) + ("; received " + fileName))), false);
                        this.MoveFile(source, dest, true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Produces the files for sending an MDN and the overall evaluation; sendPassed comes from
        /// ku.Iu(sendMessage), and receivePassed requires receiver.IG() to be exactly 0.
        /// </summary>
        public void AfterMDN(AS2Connector32g.qq receiver, string sendMessage, string receiveMessage) {
            bool sendPassed;
            sendPassed = AS2Connector32g.ku.Iu(sendMessage);
            bool receivePassed;
            receivePassed = (receiver.IG() == 0);
            SendInstructions mInstr;
            mInstr = this.sendMDNInstr;
            if ((mInstr != null)) {
                if ((mInstr.reportInstructions != null)) {
                    // Each MDN instruction is skipped only when the send passed and its
                    // requirement is WhenFailed; Always, Optional and 0 always produce output.
                    if (((sendPassed && (mInstr.reportInstructions.requirement == REQ_WHEN_FAILED)) 
                                == false)) {
                        string dest;
                        dest = AS2Connector32g.ku.uk(this.GetStatusDir(), ((mInstr.reportInstructions.ResponseID + (sendPassed ? "_P" : "_N")) 
                                        + ".sts"));
                        string source;
                        source = MelmeTro.As2profileOps.DeletePartner.B(dest, ".tmp", 117, 117);
                        AS2Connector32g.Ne.N(this.context, source, (sendPassed ? "" : sendMessage), false);
                        this.MoveFile(source, dest, true);
                    }
                }
                if ((mInstr.uploadTransport != null)) {
                    if (((sendPassed && (mInstr.uploadTransport.requirement == REQ_WHEN_FAILED)) 
                                == false)) {
                        // The transport upload is the header text from Util.GetRequestHeaders,
                        // combined with "\r\n" and converted by ku.GI, followed by receiver.dl();
                        // any exception here is swallowed, so the file may be missing.
                        try 
                        {
                            string dest;
                            dest = AS2Connector32g.ku.uk(this.GetStatusDir(), MelmeTro.As2profileOps.DeletePartner.B(mInstr.uploadTransport.ResponseID, ".uld", 395, 395));
                            AS2Connector32g.NC tempStream;
                            tempStream = new AS2Connector32g.NC();
                            tempStream.dY(AS2Connector32g.ku.GI(MelmeTro.As2profileOps.DeletePartner.B(Util.GetRequestHeaders(AS2Connector32g.Ne.dr(this.context)), "\r\n", 395, 395), AS2Connector32g.ku.B));
                            tempStream.dY(receiver.dl());
                            string source;
                            source = MelmeTro.As2profileOps.DeletePartner.B(dest, ".tmp", 110, 110);
                            AS2Connector32g.Ne.k(this.context, source, tempStream.dq(), false);
                            this.MoveFile(source, dest, true);
                            tempStream.dN();
                        }
                        catch (System.Exception ex) {
                        }
                    }
                }
                // Every payload upload entry receives the same receiver.dl() bytes, each under its
                // own ResponseID plus ".uld".
                if ((mInstr.uploadPayload != null)) {
                    int i;
                    for (i = 0; (i < mInstr.uploadPayload.dM()); i = (i + 1)) {
                        UploadInstructions upInstr;
                        upInstr = ((UploadInstructions)(mInstr.uploadPayload.dq(i)));
                        if (((sendPassed && (upInstr.requirement == REQ_WHEN_FAILED)) 
                                    == false)) {
                            string dest;
                            dest = AS2Connector32g.ku.uk(this.GetStatusDir(), MelmeTro.As2profileOps.DeletePartner.B(upInstr.ResponseID, ".uld", 611, 611));
                            string source;
                            source = MelmeTro.As2profileOps.DeletePartner.B(dest, ".tmp", 824, 824);
                            AS2Connector32g.Ne.k(this.context, source, receiver.dl(), false);
                            this.MoveFile(source, dest, true);
                        }
                    }
                }
            }
            InSituInstructions iInstr;
            iInstr = this.evaluateInstr;
            if ((iInstr != null)) {
                bool success;
                // The overall verdict needs both halves to pass. A failed receive alone adds only
                // the "Receive failed" line, while a failed send adds both lines because success
                // is false as well.
                success = (sendPassed && receivePassed);
                string errors;
                errors = "";
                if ((success == false)) {
                    errors = AS2Connector32g.oF.I(errors, "Receive failed: ", receiveMessage, "\r\n", 721, 755);
                }
                if ((sendPassed == false)) {
                    errors = AS2Connector32g.oF.I(errors, "Send MDN failed: ", sendMessage, "\r\n", 765, 735);
                }
                string dest;
                dest = AS2Connector32g.ku.uk(this.GetStatusDir(), ((iInstr.ResponseID + (success ? "_P" : "_N")) 
                                + ".sts"));
                string source;
                source = (dest + ".tmp");
                AS2Connector32g.Ne.N(this.context, source, (success ? "" : errors), false);
                this.MoveFile(source, dest, true);
            }
        }
        
        /// <summary>
        /// Returns false for a null instruction, and for a WhenFailed instruction when the
        /// operation succeeded; every other case returns true. For example, Always with a success
        /// gives true, and WhenFailed with a failure gives true.
        /// </summary>
        private bool CheckInstructions(InSituInstructions instr, bool opSucceeded) {
            if ((instr == null)) {
                return false;
            }
            if ((opSucceeded 
                        && (instr.requirement == REQ_WHEN_FAILED))) {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Produces one status or upload file for an instruction on the sending side or for an MDN.
        /// All exceptions, including those from a null instr, are caught and logged.
        /// </summary>
        public void Report(AS2Connector32g.qN sender, string errorMsg, InSituInstructions instr, bool incoming) {
            try {
                string dest;
                dest = this.GetStatusDir();
                // WhenFailed instructions are skipped when ku.Iu(errorMsg) is true.
                if (((instr.requirement == REQ_WHEN_FAILED) 
                            && AS2Connector32g.ku.Iu(errorMsg))) {
                    return;
                }
                dest = AS2Connector32g.ku.uk(dest, instr.ResponseID);
                // When AS2-From equals AS2-To and is not empty, "_send" is added to keep this
                // side's files apart from the peer's; for example, R7 becomes R7_send.
                if ((As2Info.B(this.as2From, this.as2To, 592, 565) 
                            && (As2Info.B(this.as2From, "", 453, 416) == false))) {
                    dest = (dest + "_send");
                }
                // The suffix follows the instruction type: uploads get ".uld", incoming reports
                // get ".sts", and outgoing reports get "_P.sts" or "_N.sts" depending on
                // ku.Iu(errorMsg).
                if ((instr is UploadInstructions)) {
                    dest = (dest + ".uld");
                }
                else if (incoming) {
                    dest = (dest + ".sts");
                }
                else {
                    dest = (dest + (AS2Connector32g.ku.Iu(errorMsg) ? "_P.sts" : "_N.sts"));
                }
                byte[] outputBuffer;
                outputBuffer = null;
                if ((instr is UploadInstructions)) {
                    UploadInstructions upInstr;
                    upInstr = ((UploadInstructions)(instr));
                    if (incoming) {
                        // For an incoming upload, a synchronous MDN uses sender.dl() alone.
                        // Otherwise a transport-format upload puts the ku.GI form of sender.dS()
                        // ahead of sender.dl().
                        if (this.mdnSync) {
                            if ((upInstr.format == FMT_TRANSPORT)) {
                                outputBuffer = sender.dl();
                            }
                            else {
                                outputBuffer = sender.dl();
                            }
                        }
                        else {
                            AS2Connector32g.NC tempStream;
                            tempStream = new AS2Connector32g.NC();
                            if ((upInstr.format == FMT_TRANSPORT)) {
                                tempStream.dY(AS2Connector32g.ku.GI(sender.dS(), AS2Connector32g.ku.B));
                            }
                            tempStream.dY(sender.dl());
                            outputBuffer = tempStream.dq();
                        }
                    }
                    else if ((upInstr.format == FMT_TRANSPORT)) {
                        // An outgoing transport upload copies the sender's dA() name plus ".req"
                        // straight to dest, and only when ku.dN accepts that path; outputBuffer
                        // stays null.
                        string requestFile;
                        requestFile = MelmeTro.As2profileOps.DeletePartner.B(sender.dA(), ".req", 10, 10);
                        if (AS2Connector32g.ku.dN(requestFile)) {
                            this.CopyFile(MelmeTro.As2profileOps.DeletePartner.B(sender.dA(), ".req", 183, 183), dest);
                        }
                    }
                    else {
                        // With several payload parts, the part chosen by MultipartIndex is copied,
                        // resolved against the payload directory when FT.dY is false for the name
                        // as given. Any failure is swallowed.
                        if ((this.filename.dM() > 1)) {
                            try 
                            {
                                int index;
                                index = (upInstr.index - 1);
                                string sourceFile;
                                sourceFile = ((string)(this.filename.dq(index)));
                                AS2Connector32g.FT fFile;
                                fFile = new AS2Connector32g.FT(sourceFile);
                                if ((fFile.dY() == false)) {
                                    sourceFile = AS2Connector32g.ku.uk(this.GetPayloadDir(), sourceFile);
                                }
                                this.CopyFile(sourceFile, dest);
                            }
                            catch (System.Exception ex) {
                            }
                        }
                        else if (((sender.dr() != null) 
                                    && (sender.dr().Length > 0))) {
                            outputBuffer = sender.dr();
                        }
                        else if ((AS2Connector32g.ku.Iu(sender.dF()) == false)) {
                            this.CopyFile(sender.dF(), dest);
                        }
                        else {
                            outputBuffer = null;
                        }
                    }
                }
                else {
                    // Report instructions store the error message text as their content, and an
                    // empty-looking message still produces a file.
                    outputBuffer = AS2Connector32g.ku.GI(errorMsg, AS2Connector32g.ku.B);
                }
                // A buffer is built under dest plus a temporary suffix and then moved into place;
                // the branches that call CopyFile leave outputBuffer null and skip this step.
                if ((outputBuffer != null)) {
                    string source;
                    source = MelmeTro.As2profileOps.DeletePartner.B(dest, ".tmp", 641, 641);
                    AS2Connector32g.Ne.k(this.context, source, outputBuffer, false);
                    this.MoveFile(source, dest, true);
                }
            }
            catch (System.Exception ex) {
                this.Log((("ERROR:\r\n***BEGIN ERROR***\r\n" + AS2Connector32g.ku.II(ex)) 
                                + (AS2Connector32g.ku.IH(ex) + "\r\n***END ERROR***\r\n")));
            }
        }
        
        /// <summary>
        /// Convenience function that allows us to specify to overwrite the file if it already exists.
        /// </summary>
        private void MoveFile(string source, string destination, bool force) {
            // When force is true, f.dr() is called on the destination if f.dk() is false and
            // f.dY() is true, before ku.ul is given the source and destination.
            AS2Connector32g.FT f;
            f = new AS2Connector32g.FT(destination);
            if (((force && (f.dk() == false)) 
                        && f.dY())) {
                f.dr();
            }
            AS2Connector32g.ku.ul(source, destination);
        }
        
        public void CopyFile(string source, string destination) {
            // When Fu.C rejects destination, a new destination is built by WI.u from it and from
            // As2profileGetSelf.C of the source before copying.
            if ((AS2Connector32g.Fu.C(destination, 695, 701) 
                        == false)) {
                destination = AS2Connector32g.WI.u(destination, MelmeTro.As2connectorOps.As2profileGetSelf.C(source, 184, 242), 906, 978);
            }
            // File.Copy is called with overwrite set, so an existing destination file is replaced;
            // a missing source throws to the caller.
            System.IO.File.Copy(source, destination, true);
        }
        
        /// <summary>
        /// Static so it can be used before any instance exists; every message is passed through
        /// DeletePartner.B with a fixed bracketed tag.
        /// </summary>
        private static void Log(ILogEvents log, string msg) {
            if ((log != null)) {
                log.Log(MelmeTro.As2profileOps.DeletePartner.B("[InSitu.java] ", msg, 631, 631));
            }
        }
        
        /// <summary>
        /// Busybody function to look through files from the tpName
        /// </summary>
        /// <param name="tpName">The TP we need to look for.</param>
        /// <param name="myName">Our company name.</param>
        /// <param name="compareFrom">Whether we should compare AS2From (true) or AS2To (false).</param>
        /// <param name="insituBase">The base</param>
        /// <returns>
        /// The matching InSituTestCase file or null.
        /// </returns>
        internal static InSituTestCase FindInSituFileFromTpInternal(RSBContext ctx, string tpName, string myName, bool compareFrom, InsituOpsBase insituBase) {
            // Uses the request directory of insituBase as the directory to search.
            return FindInSituFileFromTpInternal(ctx, tpName, myName, compareFrom, insituBase, insituBase.GetRequestDir());
        }
        
        internal static InSituTestCase FindInSituFileFromTpInternal(RSBContext ctx, string tpName, string myName, bool compareFrom, InsituOpsBase insituBase, string testCaseDir) {
            Log(insituBase, (("Looking for InSitu File from " + tpName) + ".\r\n"));
            AS2Connector32g.FT testCaseDirObj;
            testCaseDirObj = new AS2Connector32g.FT(testCaseDir);
            string[] testCases;
            // Only names accepted by ExtFileFilter for ".xml" are considered.
            testCases = testCaseDirObj.dY(new ExtFileFilter(".xml"));
            long oldestTime;
            oldestTime = 0;
            int desiredIndex;
            desiredIndex = -1;
            InSituTestCase desired;
            desired = null;
            TempLog tempLog;
            tempLog = null;
            int i;
            for (i = 0; (i < testCases.Length); i = (i + 1)) {
                // Each candidate gets its own TempLog, so parse messages for one file are kept
                // apart and printed only if that file fails.
                tempLog = new TempLog();
                try 
                {
                    string surpriseName;
                    surpriseName = AS2Connector32g.ku.uk(testCaseDir, testCases[i]);
                    InSituTestCase discovery;
                    // Building the test case runs Init, which catches its own parse errors.
                    // Exceptions reaching the catch below come from the matching and timestamp
                    // steps.
                    discovery = new InSituTestCase(ctx, insituBase.id, insituBase.configDir, surpriseName, tempLog);
                    string as2Initiator;
                    string as2Receiver;
                    // compareFrom swaps roles: when true, tpName must match AS2-From and myName
                    // AS2-To; when false the other way round. A match requires FI.C to return a
                    // value above -1 for both.
                    as2Initiator = (compareFrom ? discovery.as2From : discovery.as2To);
                    as2Receiver = (compareFrom ? discovery.as2To : discovery.as2From);
                    if (((AS2Connector32g.FI.C(tpName, as2Initiator, 843, 872) > -1) 
                                && (AS2Connector32g.FI.C(myName, as2Receiver, 841, 874) > -1))) {
                        AS2Connector32g.FT surprise;
                        surprise = new AS2Connector32g.FT(surpriseName);
                        Log(insituBase, (("Timestamp is " + new System.DateTime(surprise.dq())) + ".\r\n"));
                        long ts;
                        ts = surprise.dq();
                        // The candidate with the greatest timestamp wins, and the strict
                        // comparison keeps the earlier file on ties. The value is logged as
                        // DateTime ticks.
                        if ((ts > oldestTime)) {
                            oldestTime = ts;
                            desiredIndex = i;
                            desired = discovery;
                        }
                    }
                }
                catch (System.Exception ex) {
                    Log(insituBase, ((("An InSitu error has occured. " + AS2Connector32g.ku.II(ex)) 
                                    + ("\r\n\r\n" + "Debug info: \r\n")) + tempLog.logs));
                }
            }
            // With no matching file, null is returned and nothing is handed to the archive step.
            if ((desiredIndex == -1)) {
                return null;
            }
            string desiredName;
            desiredName = AS2Connector32g.ku.uk(testCaseDir, testCases[desiredIndex]);
            Log(insituBase, (("Returning the file " + desiredName) + ".\r\n"));
            // The winning file is handed to ku.ul with the archive directory, so the same request
            // is not picked up on the next search.
            AS2Connector32g.ku.ul(desiredName, insituBase.GetArchiveDir());
            // tempLog here holds the messages from the last file examined in the loop.
            if ((tempLog != null)) {
                insituBase.Log(tempLog.logs);
            }
            // The returned test case was built with a TempLog; switching to insituBase sends its
            // later event messages to the base log.
            desired.SetLog(insituBase);
            return desired;
        }
        
        public class InSituInstructions {
            
            /// <summary>
            /// One of REQ_ALWAYS, REQ_WHEN_FAILED or REQ_OPTIONAL, or 0 when the Requirement
            /// attribute matched none of them.
            /// </summary>
            public int requirement;
            
            public string ResponseID;
        }
        
        public sealed class UploadInstructions : InSituInstructions {
            
            /// <summary>
            /// FMT_TRANSPORT or FMT_PAYLOAD; index is the 1-based MultipartIndex, or 0 when it was
            /// absent or could not be read.
            /// </summary>
            public int format;
            
            public int index;
        }
        
        public sealed class SendInstructions {
            
            public InSituInstructions reportInstructions = null;
            
            /// <summary>
            /// Holds UploadInstructions in document order; BeforePost and FailPost cast each entry
            /// back.
            /// </summary>
            public AS2Connector32g.Fj uploadPayload = new AS2Connector32g.Fj();
            
            public UploadInstructions uploadTransport = null;
            
            public InSituInstructions verReliability = null;
        }
        
        public sealed class ReceiveInstructions : InSituInstructions {
            
            public InSituInstructions reportInstructions = null;
            
            public AS2Connector32g.Fj uploadPayload = new AS2Connector32g.Fj();
            
            public UploadInstructions uploadTransport = null;
            
            /// <summary>
            /// Each verification slot is null unless a matching Verify aspect was found;
            /// CheckInstructions treats null as "do not check".
            /// </summary>
            public InSituInstructions verEncryption = null;
            
            public InSituInstructions verSignature = null;
            
            public InSituInstructions verCompression = null;
            
            /// <summary>
            /// Holds one entry, possibly null, per Content-Disposition check, in the same order as
            /// the filename list.
            /// </summary>
            public AS2Connector32g.Fj verFilename = new AS2Connector32g.Fj();
        }
    }
}
