/*
 * Polls a request folder for AS2 in-situ test cases and sets up a partner port for each new one.
 * Exec first handles .kill files, then lists the .xml requests and compares them with the
 * comma-separated list kept in the insitu-poll.dat work file. Only unlisted requests go through
 * ProcessTestCase to ConfigurePort, which sets port options, saves the port, puts the payload in
 * the port's send folder and writes a _P.sts acknowledgement. The static WorkFolder path holds
 * that work file for Exec and WriteAsciiLine and is also their lock object; it stays empty until
 * Exec sets it.
 */
using System;
using MelmeTro.FeedOps;
using QuadeRix;
using System.Text;
using MelmeTro.includes;

namespace MelmeTro.As2portOps
{
    public class InsituPoll : As2OperationBase, RSBOperation
    {
        /// <summary>
        /// Set in Exec from the profile's DataDirectory() and passed to request.CopyFile as the
        /// target when a certificate is copied.
        /// </summary>
        public string LocalAs2Id = "";
        public InsituPoll() : base("InsituPoll.java")
        {
        }
        public string Info()
        {
            return "<rsb:info desc='Sends a file to a partner'><ns prefix='as2' name='http://www.melmetro.com/ns?As2Ops/v2/'/></rsb:info>";
        }

        public override void Execute()
        {
        }

        /// <summary>
        /// Order matters here: Context, inputId and insituDir must be set before ProcessKillFiles
        /// and ConfigurePort use them. Kill files are handled before the request scan.
        /// </summary>
        public void Exec(RSBContext context)
        {
            this.Context = context;
            ConnectionProfile profile = new As2Profile(DbHelper.ReadDataPath(context));
            this.inputId = context.GetInput("id");
            bool condition = FileUtils.IsNullOrEmpty(this.inputId);
            if (condition)
            {
                // An empty or missing "id" input falls back to this fixed id, so the parser always
                // gets a non-empty value.
                this.inputId = "MelmeTro";
            }
            insituDir = ((As2Profile)profile).Load();
            this.LocalAs2Id = ((PortBase2)(As2Profile)profile).DataDirectory();
            // WorkFolder is static, so every instance shares the last path set here.
            WorkFolder = FileUtils.CombineRelativePath(this.insituDir, "insitu-poll.dat");
            this.ProcessKillFiles();
            string[] processedFiles = null;
            string[] requestFiles = null;
            FileInfoWrapper requestFolder = new FileInfoWrapper(this.GetRequestPath());
            requestFiles = requestFolder.List(new TemplateMatcher(".xml"));
            try
            {
                // If the work file is missing or unreadable, the exception is swallowed and
                // processedFiles stays null, so every listed request counts as new.
                processedFiles = SplitAndTrim(ReadFileText(WorkFolder), true, ",");
            }
            catch (Exception)
            {
            }
            bool[] isNew = new bool[requestFiles.Length];
            this.LogOutput("Files processed this time:");
            int count = 1;
            // Example: requests ["a.xml","b.xml"] and stored text "a.xml, old.xml" give processed
            // ["a.xml","old.xml"]. a.xml is skipped, b.xml is processed and logged as "1 b.xml".
            // The work file then gets "a.xml, b.xml".
            for (int fileIndex = 0; fileIndex < requestFiles.Length; fileIndex++)
            {
                try
                {
                    isNew[fileIndex] = true;
                    condition = processedFiles != null;
                    if (condition)
                    {
                        // The inner loop does not stop at the first match. Any matching entry
                        // leaves the file marked as not new.
                        for (int processedIndex = 0; processedIndex < processedFiles.Length; processedIndex++)
                        {
                            condition = !TextHelper2.Matches<string, string>(EnumParser.I<string>(processedFiles[processedIndex], 219, 209), EnumParser.I<string>(requestFiles[fileIndex], 983, 989), 682, 669);
                            if (!condition)
                            {
                                isNew[fileIndex] = false;
                            }
                        }
                    }
                    condition = !isNew[fileIndex];
                    if (!condition)
                    {
                        this.ProcessTestCase(requestFiles[fileIndex]);
                        this.LogOutput(count++ + " " + requestFiles[fileIndex] + "\r\n");
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is logged and the loop goes on. The file still goes into the
                    // list written below, so it is not tried again on the next poll.
                    this.AppendError(ex);
                }
            }
            lock (WorkFolder)
            {
                TextBuilder fileList = new TextBuilder();
                // The saved list holds every .xml name found in this run, new or not, joined by ",
                // ". Names that have left the request folder therefore drop out of the list.
                for (int index = 0; index < requestFiles.Length; index++)
                {
                    fileList.Append(requestFiles[index]);
                    if (index < requestFiles.Length - 1)
                    {
                        fileList.Append(", ");
                    }
                }
                As2Connector.SendTextContent(this.Context, WorkFolder, fileList.ToString(), false);
            }
        }
        /// <summary>
        /// The leading ", " matches the separator Exec writes and SplitAndTrim reads. I/O errors
        /// are ignored, and the line is written as US-ASCII bytes.
        /// </summary>
        public static void WriteAsciiLine(string line)
        {
            lock (WorkFolder)
            {
                try
                {
                    ArchiveWriter2 writer = new ArchiveWriter2(WorkFolder, true);
                    byte[] bytes = FileUtils.GetEncodedBytes(", " + line, "US-ASCII");
                    writer.WriteFrom(bytes, 0, bytes.Length);
                    writer.CloseStream();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Returns null for null or empty text. Empty entries are removed before trimming, so
        /// whitespace-only entries survive as "". Example: " a , ,b " with "," gives ["a","","b"].
        /// </summary>
        public static string[] SplitAndTrim(string text, bool removeEmpty, string separator)
        {
            if (FileUtils.IsNullOrEmpty(text))
            {
                return null;
            }
            text = FileUtils.TrimOrEmpty(text);
            string[] parts = text.Split(new string[]
            {
                separator
            }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
            for (int index = 0; index < parts.Length; index++)
            {
                parts[index] = FileUtils.TrimOrEmpty(parts[index]);
            }
            return parts;
        }
        /// <summary>
        /// Reads the whole file in 1000-byte chunks until ReadBuffer returns -1, then decodes the
        /// collected bytes in one step. Open or read failures reach the caller, and Exec swallows
        /// them.
        /// </summary>
        public static string ReadFileText(string path)
        {
            FileReader reader = new FileReader(path);
            StreamBuffer buffer = new StreamBuffer();
            byte[] chunk = new byte[1000];
            int bytesRead;
            while ((bytesRead = reader.ReadBuffer(chunk)) != -1)
            {
                buffer.WriteFrom(chunk, 0, bytesRead);
            }
            reader.CloseStream();
            buffer.CloseStream();
            byte[] data = buffer.ToArray();
            return StringLiteral.GetEncoding('̛', 847).GetString(data);
        }
        /// <summary>
        /// The finally block logs the end marker and writes the in-situ log even when parsing or
        /// setup throws. A parser exception then goes to Exec's per-file catch.
        /// </summary>
        private void ProcessTestCase(string fileName)
        {
            InSituTestRequestParser request = null;
            try
            {
                this.AppendLog("Insitu send loaded.");
                string requestFile = FileUtils.CombineRelativePath(this.GetRequestPath(), fileName);
                this.AppendLog(TransferPump.FormatMessage<string, string, string>("Parse test case xml file [", fileName, "]", '̩', '̢'));
                request = new InSituTestRequestParser(this.Context, this.inputId, this.insituDir, requestFile);
                this.ConfigurePort(request);
            }
            finally
            {
                this.AppendLog("Poll finished.\r\n===================================================================================");
                this.WriteInsituLog();
            }
        }
        /// <summary>
        /// A null port throws into this method's own catch. That logs the error, skips the save and
        /// the acknowledgement, and does not reach Exec.
        /// </summary>
        private void ConfigurePort(InSituTestRequestParser request)
        {
            try
            {
                this.AppendLog(PathAndCryptoSupport.Concat2<string, string>("Recipient: ", request.GetRecipientId(), 647, 672));
                this.AppendLog(PathAndCryptoSupport.Concat2<string, string>("Originator: ", request.GetTransportUrl(), 139, 172));
                // When the originator is local, the partner is the AS2-To id and the local side is
                // the header source. Otherwise the two roles swap, and the lookup uses that pair.
                string partnerId = request.IsOriginatorLocal() ? request.GetAs2To() : request.GetHeaderSource();
                AS2Port port = AS2Port.FindAs2Port(DbHelper.ReadDataPath(this.Context), partnerId, request.IsOriginatorLocal() ? request.GetHeaderSource() : request.GetAs2To());
                bool condition = port == null;
                if (condition)
                {
                    throw new RSBException("InSituSend", TransferPump.FormatMessage<string, string, string>("As2Identifier [", partnerId, "] not exist.", 'Ȁ', 'ȋ'));
                }
                port.SetValue("automationenabled", "true");
                condition = request.IsOriginatorLocal();
                if (condition)
                {
                    port.SetValue("url", request.GetUrl());
                    condition = request.GetEncryptionCertificate() != null;
                    if (condition)
                    {
                        port.SetValue("certificate", request.GetEncryptionCertificate());
                        // Certificate names from the request are resolved inside the request
                        // folder. A name that leaves it throws before the copy.
                        string certificateFile = CombineWithinFolder(this.GetRequestPath(), request.GetEncryptionCertificate());
                        request.CopyFile(certificateFile, this.LocalAs2Id);
                    }
                }
                else
                {
                    condition = request.GetSigningCertificate() != null;
                    if (condition)
                    {
                        port.SetValue("signingcertificate", request.GetSigningCertificate());
                        string certificateFile = CombineWithinFolder(this.GetRequestPath(), request.GetSigningCertificate());
                        request.CopyFile(certificateFile, this.LocalAs2Id);
                    }
                }
                port.SetValue("insitutestcase", request.GetOutputFileName());
                // Signing and encryption each set both the require flag and the use flag from the
                // same request value.
                port.SetValue("requiresignature", request.IsSigned() ? "true" : "false");
                port.SetValue("usesigning", request.IsSigned() ? "true" : "false");
                port.SetValue("requireencryption", request.IsEncrypted() ? "true" : "false");
                port.SetValue("useencryption", request.IsEncrypted() ? "true" : "false");
                port.SetValue("usecompression", request.IsCompressed() ? "true" : "false");
                port.SetValue("useas2restart", request.IsAs2Restart() ? "true" : "false");
                port.SetValue("httpenablechunkencoding", request.IsChunkedTransfer() ? "true" : "false");
                port.SetValue("asyncmdntimeout", "600");
                port.SetValue("resendinterval", "5");
                // payloadFile is resolved before Save. A payload name outside the payload folder
                // therefore throws before any port setting is stored.
                string payloadName = (string)request.GetHeaders().y(0);
                string payloadFile = CombineWithinFolder(this.GetPayloadPath(), payloadName);
                string sendFolder = ((Port2)port).GetSendFolder();
                port.SetValue("automationretryinterval", "1");
                // A restart or MDN case gets a 600-second connection timeout and 15 attempts. The
                // three large payload names also get a 60-second resend interval instead of 5.
                // Every other case gets 120 seconds and a single attempt.
                condition = request.IsAs2Restart() || request.NeedsMdn();
                if (condition)
                {
                    condition = TextCodec.EqualsIgnoreCase(payloadName, "dgi200MB.dat") || TextCodec.EqualsIgnoreCase(payloadName, "dgi512MB.dat") || TextCodec.EqualsIgnoreCase(payloadName, "dgi1GB.dat");
                    if (condition)
                    {
                        port.SetValue("resendinterval", "60");
                    }
                    port.SetValue("connectiontimeout", "600");
                    port.SetValue("automationmaxattempts", "15");
                    port.SetValue("resendmaxattempts", "15");
                }
                else
                {
                    port.SetValue("connectiontimeout", "120");
                    port.SetValue("automationmaxattempts", "1");
                    port.SetValue("resendmaxattempts", "1");
                }
                port.SetValue("mdnrequested", request.IsMdnSync() ? "true" : "false");
                port.SetValue("mdnsigned", request.IsMdnSigned() ? "true" : "false");
                // Delivery type follows IsMdnEnabled, while mdnrequested follows IsMdnSync.
                // reqsslmdn is set only for the asynchronous case.
                port.SetValue("mdndeliverytype", request.IsMdnEnabled() ? "synchronous" : "asynchronous");
                condition = !request.IsMdnEnabled();
                if (condition)
                {
                    port.SetValue("reqsslmdn", request.IsAsyncMdn() ? "true" : "false");
                }
                port.SetValue("signaturealgorithm", request.GetHashAlgorithm());
                port.SetValue("encryptionalgorithm", request.GetSymmetricAlgorithm());
                ((PortBase2)port).Save();
                condition = request.IsOriginatorLocal();
                // The port is saved before the payload reaches the send folder. Only a local
                // originator sends, so nothing is placed for a remote one.
                if (condition)
                {
                    condition = (TextCodec.EqualsIgnoreCase(payloadName, "dgi200MB.dat") || TextCodec.EqualsIgnoreCase(payloadName, "dgi512MB.dat") || TextCodec.EqualsIgnoreCase(payloadName, "dgi1GB.dat"));
                    if (condition)
                    {
                        // Large payloads are copied under the output file name and stay in the
                        // payload folder. Other payloads are relocated under their own name.
                        request.CopyFile(payloadFile, FileUtils.CombineRelativePath(sendFolder, new FileInfoWrapper(request.GetOutputFileName()).GetName()));
                    }
                    else
                    {
                        request.RelocateFile(payloadFile, sendFolder);
                    }
                }
                // The acknowledgement is an empty "_P.sts" file in the out folder, named from
                // request.acknowledgeInstruction.ilq.
                string acknowledgementFile = CombineWithinFolder(this.GetOutPath(), PathAndCryptoSupport.Concat2<string, string>(request.acknowledgeInstruction.ilq, "_P.sts", 619, 588));
                this.AppendLog(PathAndCryptoSupport.Concat2<string, string>("Creating test case acknowledgement file ", acknowledgementFile, 37, 2));
                As2Connector.SendTextContent(this.Context, acknowledgementFile, "", false);
                this.AppendLog("Insitu has configured test case " + request.GetOutputFileName() + ".");
            }
            catch (Exception ex)
            {
                this.AppendError(ex);
            }
        }
        /// <summary>
        /// For each .kill file, collects the cancelled test's send and pending files back into the
        /// payload folder and writes a "_N.sts" failure status; the request and kill file are
        /// moved to the old folder.
        /// </summary>
        private void ProcessKillFiles()
        {
            try
            {
                string requestPath = this.GetRequestPath();
                string outPath = this.GetOutPath();
                string oldPath = this.GetOldPath();
                FileUtils.EnsureDirectory(oldPath);
                FileInfoWrapper requestFolder = new FileInfoWrapper(requestPath);
                string[] killFiles = requestFolder.List(new TemplateMatcher(".kill"));
                // Example: "t1.kill" maps to request "t1.xml", which is looked up first in the
                // request folder and then in the old folder.
                for (int index = 0; index < killFiles.Length; index++)
                {
                    string testFileName = TransferPump.ReplaceText<string, string, string>(killFiles[index], ".kill", ".xml", '̪', '̦');
                    string pendingTestFile = FileUtils.CombineRelativePath(requestPath, testFileName);
                    string oldTestFile = FileUtils.CombineRelativePath(oldPath, testFileName);
                    bool condition = FileUtils.FileExists(pendingTestFile);
                    if (condition)
                    {
                        InSituTestRequestParser request = new InSituTestRequestParser(this.Context, this.inputId, this.insituDir, pendingTestFile);
                        string partnerId = request.IsOriginatorLocal() ? request.GetAs2To() : request.GetHeaderSource();
                        AS2Port port = AS2Port.FindAs2Port(DbHelper.ReadDataPath(this.Context), partnerId, request.IsOriginatorLocal() ? request.GetHeaderSource() : request.GetAs2To());
                        // This throw, like any other failure in the loop, lands in the outer
                        // catch. That ends the loop, so later kill files wait for the next poll.
                        condition = port == null;
                        if (condition)
                        {
                            throw new RSBException("InSituSend", TransferPump.FormatMessage<string, string, string>("As2Identifier [", partnerId, "] not exist.", 'Ã', 'È'));
                        }
                        string sendFolder = ((Port2)port).GetSendFolder();
                        string pendingFolder = ((Port2)port).GetPendingFolder();
                        FileInfoWrapper sendInfo = new FileInfoWrapper(sendFolder);
                        // Files from the send folder and, if it exists, the pending folder are
                        // copied back into the payload folder with CopyFileIfNewer.
                        string[] sendFiles = sendInfo.List();
                        for (int fileIndex = 0; fileIndex < sendFiles.Length; fileIndex++)
                        {
                            FileUtils.CopyFileIfNewer(FileUtils.CombineRelativePath(sendFolder, sendFiles[fileIndex]), this.GetPayloadPath());
                        }
                        FileInfoWrapper pendingInfo = new FileInfoWrapper(pendingFolder);
                        condition = pendingInfo.Exists();
                        if (condition)
                        {
                            string[] pendingFiles = pendingInfo.List();
                            for (int fileIndex = 0; fileIndex < pendingFiles.Length; fileIndex++)
                            {
                                FileUtils.CopyFileIfNewer(FileUtils.CombineRelativePath(pendingFolder, pendingFiles[fileIndex]), this.GetPayloadPath());
                            }
                        }
                        string statusFile = CombineWithinFolder(outPath, PathAndCryptoSupport.Concat2<string, string>(request.GetEvaluateInstruction().ilq, "_N.sts", 486, 449));
                        As2Connector.SendTextContent(this.Context, statusFile, "Test failed in response to .kill file.", false);
                        FileUtils.CopyFileIfNewer(pendingTestFile, oldPath);
                    }
                    else
                    {
                        // A request already moved to the old folder still gets a failure status;
                        // without either copy an error is logged and the remaining kill files are
                        // still handled.
                        condition = FileUtils.FileExists(oldTestFile);
                        if (condition)
                        {
                            // The old-folder request is parsed with an empty insituDir. Only its
                            // evaluate instruction is used, to name the status file.
                            InSituTestRequestParser request = new InSituTestRequestParser(this.Context, this.inputId, "", oldTestFile);
                            string statusFile = CombineWithinFolder(outPath, PathAndCryptoSupport.Concat2<string, string>(request.GetEvaluateInstruction().ilq, "_N.sts", 846, 873));
                            As2Connector.SendTextContent(this.Context, statusFile, "Test failed in response to .kill file.", false);
                        }
                        else
                        {
                            this.AppendError(new Exception("Killed file not found"));
                        }
                    }
                    // The kill file is moved to the old folder.
                    FileUtils.CopyFileIfNewer(FileUtils.CombineRelativePath(requestPath, killFiles[index]), oldPath);
                }
            }
            catch (Exception ex)
            {
                this.AppendError(ex);
            }
        }
        /// <summary>
        /// Both paths are resolved to full form, and the root gets a trailing separator so a
        /// sibling such as "/data/req2" does not pass for "/data/req". The comparison ignores case,
        /// an empty baseDir means the current directory, and the combined path, not the full one,
        /// is returned. Example: "/data/req" with "../x.cer" resolves to "/data/x.cer" and throws.
        /// </summary>
        private static string CombineWithinFolder(string baseDir, string name)
        {
            string combined = FileUtils.CombineRelativePath(baseDir, name);
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(combined);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new RSBException("InSituSend", "File name [" + name + "] is outside of folder [" + baseDir + "].");
            }
            return combined;
        }
        /// <summary>
        /// Empty until Exec runs. Locking on this string ties Exec's list write and WriteAsciiLine
        /// to the same object only while the path value is the same.
        /// </summary>
        public static string WorkFolder = "";
    }
}
