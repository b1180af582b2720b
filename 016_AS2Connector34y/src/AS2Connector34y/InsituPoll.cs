/*
 * Polls the request folder for new .xml in-situ test cases and turns each one into an AS2 partner
 * setup. Exec first sets the context, input id, in-situ folder and data folder. It then reads the
 * names recorded in insitu-poll.dat by the previous run and runs only the files not listed there
 * through ProcessTestCase and ConfigureTestCase. After that it rewrites insitu-poll.dat with every
 * current .xml name and handles any .kill files through ProcessKillFiles. The helpers rely on the
 * state that Exec sets first, so Exec must run before them.
 */
using nsoftware.Sys.Internal.Public;
using System;

namespace AS2Connector34y
{

	public class InsituPoll : InsituOperationBase, MelmeTro.RSBOperation
	{
		/// <summary>
		/// Static, so it is shared by all instances. Exec sets it to the poll-file path and then
		/// locks on the object it holds while rewriting that file.
		/// </summary>
		public static string LoadedData = "";
		/// <summary>
		/// Holds the value of DataDirectory() and is used as the destination when ConfigureTestCase
		/// copies certificate files.
		/// </summary>
		public string ServerUrl = "";

		public InsituPoll() : base("InsituPoll.java")
		{
		}

		/// <summary>
		/// Returns a fixed descriptor string with an as2 namespace prefix.
		/// </summary>
		public string Info()
		{
            return "<rsb:info desc='Sends a file to a partner'><ns prefix='as2' name='http://www.rssbus.com/ns?As2Ops/v2/'/></rsb:info>";
		}

		public override void Run()
		{
		}

		public void Exec(MelmeTro.RSBContext context)
		{
			this.Context = context;
			FeedItemCallback settings = new SelfFeedSettings(context);
			// When FileHelper.RY holds for the "id" input, the id falls back to "RSSBus". This id
			// is passed to every InSituTestParser built here.
			this.InputId = context.GetInput("id");
			if (FileHelper.RY(this.InputId))
			{
				this.InputId = "RSSBus";
			}
			this.InsituDir = ((SelfFeedSettings)settings).InSituDirectory();
			this.ServerUrl = ((SelfFeedSettings)settings).DataDirectory();
			// Holds the names already handled, joined by ", ", for example "a.xml, b.xml".
			string pollFile = FileHelper.L(this.InsituDir, "insitu-poll.dat");
			InsituPoll.LoadedData = pollFile;
			string[] processed = null;
			string[] files = null;
			ManagedFile requestFolder = new ManagedFile(this.GetRequest());
			files = requestFolder.GetFilteredNames(new SettingsMatcher(".xml"));

            // If reading or splitting throws, or SplitAndTrim returns null, processed stays null
            // and every .xml file counts as new.
            try
            {
                string content = InsituPoll.ReadTextFile(pollFile);
                processed = InsituPoll.SplitAndTrim(content, true, ",");
            }
            catch (Exception)
            {
            }
            bool[] isNew = new bool[files.Length];
			this.LogMessage("Files processed this time:");
			// Counts only the new files, so the log numbers them 1, 2, 3 and so on, skipping files
			// that were seen before.
			int num = 1;
			for (int i = 0; i < files.Length; i++)
			{
				try
				{
					isNew[i] = true;
					if (processed != null)
					{
						for (int j = 0; j < processed.Length; j++)
						{
							// A file is old if it equals any stored name once both go through
							// NormalizeDirectory. The loop does not stop at the first match.
							if (EdiElementNode2.NormalizeDirectory<string>(processed[j], 897, 916) == EdiElementNode2.NormalizeDirectory<string>(files[i], 183, 162))
							{
								isNew[i] = false;
							}
						}
					}
					if (isNew[i])
					{
						// Exceptions thrown while parsing the file are caught below, so one bad
						// file does not stop the loop. Every listed file is still written to the
						// poll file afterwards, so the next run does not retry it.
						this.ProcessTestCase(files[i]);
						this.LogMessage(num++ + " " + files[i] + "\r\n");
					}
				}
				catch (Exception ex2)
				{
					this.LogError(ex2);
				}
			}
			string pollLock = InsituPoll.LoadedData;
			lock (pollLock)
			{
                TextBuilder builder = new TextBuilder();
                // Joins all names, not only the new ones, with ", ". SplitAndTrim reads the list
                // back by splitting on ",".
                for (int i = 0; i < files.Length; i++)
                {
                    builder.AppendString(files[i]);
                    if (i < files.Length - 1)
                    {
                        builder.AppendString(", ");
                    }
                }
                As2Helper.WriteAsciiFile(this.Context, pollFile, builder.ToString(), false);
			}
            // Kill files are handled only after the poll list has been saved.
            this.ProcessKillFiles();
		}

		/// <summary>
		/// Returns null when FileHelper.RY holds for the text. Otherwise it applies Rb to the whole
		/// text, splits it on the separator and applies Rb to each part. With removeEmpty true,
		/// "a.xml,,b.xml" gives two parts, not three.
		/// </summary>
		public static string[] SplitAndTrim(string text, bool removeEmpty, string separator)
		{
			if (FileHelper.RY(text))
			{
				return null;
			}
			text = FileHelper.Rb(text);
			string[] parts = text.Split(new string[] { separator }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = FileHelper.Rb(parts[i]);
			}
			return parts;
		}

		/// <summary>
		/// Reads the file in 1000-byte chunks into a byte collector, then decodes all the bytes
		/// with the encoding from EdiEncodedPart into one string.
		/// </summary>
		public static string ReadTextFile(string path)
		{
			StreamWrapper input = new FileStreamHolder(path);
			BinaryResultReader output = new BinaryResultReader();
			byte[] buffer = new byte[1000];
			int count;
			// The end of the stream is signalled by -1, not 0.
			while ((count = input.Read(buffer)) != -1)
			{
				output.WriteRange(buffer, 0, count);
			}
			input.Close();
			output.Close();
			byte[] content = output.GetBytes();
			return NSSystemException.M<System.Text.Encoding>(EdiEncodedPart.GetEncoding(668, 'ʿ'), content, 857, '͂') as string;
		}

		/// <summary>
		/// Parses the named file from the request folder and configures it. The finally block
		/// always logs the end marker and flushes the in-situ log, even when parsing throws.
		/// </summary>
		private void ProcessTestCase(string fileName)
		{
			InSituTestParser testCase = null;
			try
			{
				this.AppendLog("Insitu send loaded.");
				string path = FileHelper.L(this.GetRequest(), fileName);
				this.AppendLog("Parse test case xml file [" + fileName + "]");
				testCase = new InSituTestParser(this.Context, this.InputId, this.ConfigDir, path);
				this.ConfigureTestCase(testCase);
			}
			finally
			{
				this.AppendLog("Poll finished.\r\n===================================================================================");
				this.FlushInsituLog();
			}
		}

		private void ConfigureTestCase(InSituTestParser testCase)
		{
			try
			{
				this.AppendLog("Recipient: " + testCase.GetRecipient());
				this.AppendLog("Originator: " + testCase.GetOriginator());
				MelmeTro.RSBItem partner = this.Context.CreateItem();
				partner.SetAttr("type", "AS2");
				partner.SetAttr("automationenabled", "true");
                // When this side is the originator, the partner is the receiver, so the AS2-To
                // value identifies it; otherwise the AS2-From value does.
                string identifier = (!testCase.IsOriginator()) ? testCase.GetAs2From() : testCase.GetAs2To();
				MelmeTro.RSBItem[] partners = this.Context.GetFeed("as2connectorGetPartners", this.Context.CreateItem());
				for (int i = 0; i < partners.Length; i++)
				{
					if (partners[i].GetAttr("as2identifier") == identifier)
					{
						partner.SetAttr("as2identifier", identifier);
					}
				}

				// Both the new and the current identifier are set to the same value, so saving the
				// partner creates or updates the entry under this identifier.
				partner.SetAttr("newas2identifier", identifier);
				partner.SetAttr("as2identifier", identifier);
				// Originator tests give the partner an endpoint URL and an encryption certificate.
				// Receiver tests give it a signing certificate. Each certificate is copied from
				// the request folder into the ServerUrl folder.
				if (testCase.IsOriginator())
				{
					partner.SetAttr("URL", testCase.GetEndpointUrl());
					if (testCase.GetEncryptionCertificate() != null)
					{
						partner.SetAttr("Certificate", testCase.GetEncryptionCertificate());
						string certificatePath = FileHelper.L(this.GetRequest(), testCase.GetEncryptionCertificate());
						InSituTestParser.CopyFile(certificatePath, this.ServerUrl);
					}
				}
				else
				{
					if (testCase.GetSigningCertificate() != null)
					{
						partner.SetAttr("SigningCertificate", testCase.GetSigningCertificate());
						string certificatePath = FileHelper.L(this.GetRequest(), testCase.GetSigningCertificate());
						InSituTestParser.CopyFile(certificatePath, this.ServerUrl);
					}
				}
				partner.SetAttr("insitutestcase", testCase.GetFilename());
				// Each test flag sets both the Require and the Use attribute, so signing and
				// encryption apply the same way in both directions.
				partner.SetAttr("RequireSignature", testCase.IsSigned() ? "true" : "false");
				partner.SetAttr("UseSigning", testCase.IsSigned() ? "true" : "false");
				partner.SetAttr("RequireEncryption", testCase.IsEncrypted() ? "true" : "false");
				partner.SetAttr("UseEncryption", testCase.IsEncrypted() ? "true" : "false");
				partner.SetAttr("UseCompression", testCase.IsCompressed() ? "true" : "false");
				partner.SetAttr("UseAS2Restart", testCase.IsAs2Restart() ? "true" : "false");
				partner.SetAttr("HTTPEnableChunkEncoding", testCase.IsChunked() ? "true" : "false");
				partner.SetAttr("ConnectionTimeout", "120");
				partner.SetAttr("AsyncMDNTimeout", "600");
				partner.SetAttr("asyncmdnresponsetimeout", "5");
				string attachment = (string)testCase.GetAttachments().e(0);
				string attachmentPath = FileHelper.L(this.GetPayload(), attachment);
				ManagedFile attachmentFile = new ManagedFile(attachmentPath);
				partner.SetAttr("AutomationRetryInterval", "1");
				// Restart or reliable tests allow 15 attempts and all other tests allow 1. For the
				// three large payload names, the async MDN response timeout rises from 5 to 60.
				if (testCase.IsAs2Restart() || testCase.IsReliable())
				{
					if (StringUtil.EqualsIgnoreCase(attachment, "dgi200MB.dat") || StringUtil.EqualsIgnoreCase(attachment, "dgi512MB.dat") || StringUtil.EqualsIgnoreCase(attachment, "dgi1GB.dat"))
					{
						partner.SetAttr("asyncmdnresponsetimeout", "60");
					}
					partner.SetAttr("AutomationMaxAttempts", "15");
				}
				else
				{
					partner.SetAttr("AutomationMaxAttempts", "1");
				}
				partner.SetAttr("MDNRequested", testCase.IsMdnRequested() ? "true" : "false");
				partner.SetAttr("MDNSigned", testCase.IsMdnSigned() ? "true" : "false");
				partner.SetAttr("MDNDeliveryType", testCase.IsMdnSync() ? "synchronous" : "asynchronous");
				// reqsslmdn is only set when the MDN is asynchronous.
				if (!testCase.IsMdnSync())
				{
					partner.SetAttr("reqsslmdn", testCase.IsAsyncMdn() ? "true" : "false");
				}
				partner.SetAttr("signaturealgorithm", testCase.GetHashAlgorithm());
				partner.SetAttr("encryptionalgorithm", testCase.GetEncryptionAlgorithm());
				partner.SetAttr("script", "~/api/partners.rsd");
				// After the partner is saved, it is looked up again by identifier to read its
				// outgoing directory. matches[0] requires the lookup to return at least one item.
				this.Context.Call("as2connectorSetPartner", partner);
				MelmeTro.RSBItem query = this.Context.CreateItem();
				query.SetAttr("as2identifier", identifier);
				MelmeTro.RSBItem[] matches = this.Context.GetFeed("as2connectorGetPartners", query);
				string outgoingDirectory = matches[0].GetAttr("outgoingdirectory");
				if (testCase.IsOriginator())
				{
					// Large payloads are copied into the outgoing folder under the test-case
					// file's name. Other payloads are passed to FileHelper.V with the outgoing
					// folder.
					if (StringUtil.EqualsIgnoreCase(attachment, "dgi200MB.dat") || StringUtil.EqualsIgnoreCase(attachment, "dgi512MB.dat") || StringUtil.EqualsIgnoreCase(attachment, "dgi1GB.dat"))
					{
						InSituTestParser.CopyFile(attachmentPath, FileHelper.L(outgoingDirectory, new ManagedFile(testCase.GetFilename()).GetName()));
					}
					else
					{
						FileHelper.V(attachmentPath, outgoingDirectory);
					}
				}
				// Writes an empty marker named from AckInstruction.I; for example, "T1" gives
				// "T1_P.sts" in the output folder.
				string statusFile = FileHelper.L(this.GetOutput(), testCase.AckInstruction.I + "_P.sts");
				As2Helper.WriteAsciiFile(this.Context, statusFile, "", false);
				this.AppendLog("Insitu has configured test case " + testCase.GetFilename() + ".");
			}
			catch (Exception ex)
			{
				// Errors are logged and not rethrown, so ProcessTestCase still runs its finally
				// block and Exec moves on to the next file.
				this.LogError(ex);
			}
		}

		/// <summary>
		/// Each .kill file in the request folder cancels the test case with the same base name, for
		/// example case7.kill cancels case7.xml. A single exception ends the loop, and the
		/// remaining kill files are left for the next Exec.
		/// </summary>
		private void ProcessKillFiles()
		{
            try
            {
                string requestDirectory = this.GetRequest();
                string outputDirectory = this.GetOutput();
                string oldDirectory = this.GetOld();
                ManagedFile requestFolder = new ManagedFile(requestDirectory);
                string[] killFiles = requestFolder.GetFilteredNames(new SettingsMatcher(".kill"));
                for (int i = 0; i < killFiles.Length; i++)
                {
                    // The kill-file name with its ".kill" extension replaced by ".xml" gives the test-case file to cancel.
                    string testFileName = killFiles[i].Substring(0, killFiles[i].Length - ".kill".Length) + ".xml";
                    string testFile = FileHelper.L(requestDirectory, testFileName);
                    string oldTestFile = FileHelper.L(oldDirectory, testFileName);
                    // If the test case is still pending, the partner's outgoing and pending files
                    // are moved back to the payload folder. A failure status named from
                    // EvaluateInstruction.I with "_N.sts" is written, and the test file goes to
                    // the old folder.
                    if (FileHelper.V(testFile))
                    {
                        InSituTestParser testCase = new InSituTestParser(this.Context, this.InputId, "", testFile);
                        string identifier = (!testCase.IsOriginator()) ? testCase.GetAs2From() : testCase.GetAs2To();
                        MelmeTro.RSBItem query = this.Context.CreateItem();
                        query.SetAttr("as2identifier", identifier);
                        MelmeTro.RSBItem[] partners = this.Context.GetFeed("as2connectorGetPartners", query);
                        string outgoingDirectory = partners[0].GetAttr("outgoingdirectory");
                        string pendingDirectory = partners[0].GetAttr("pendingdirectory");
                        ManagedFile outgoingFolder = new ManagedFile(outgoingDirectory);
                        string[] outgoingFiles = outgoingFolder.GetFileNames();
                        for (int j = 0; j < outgoingFiles.Length; j++)
                        {
                            FileHelper.V(FileHelper.L(outgoingDirectory, outgoingFiles[j]), this.GetPayload());
                        }
                        ManagedFile pendingFolder = new ManagedFile(pendingDirectory);
                        // The pending folder is checked for access before it is listed; the
                        // outgoing folder is not.
                        if (pendingFolder.IsAccessible())
                        {
                            string[] pendingFiles = pendingFolder.GetFileNames();
                            for (int j = 0; j < pendingFiles.Length; j++)
                            {
                                FileHelper.V(FileHelper.L(pendingDirectory, pendingFiles[j]), this.GetPayload());
                            }
                        }
                        string statusFile = FileHelper.L(outputDirectory, testCase.GetEvaluateInstruction().I + "_N.sts");
                        As2Helper.WriteAsciiFile(this.Context, statusFile, "Test failed in response to .kill file.", false);
                        FileHelper.V(testFile, oldDirectory);
                    }
                    else
                    {
                        // If the test case was already moved to the old folder, only the failure
                        // status is written.
                        if (FileHelper.V(oldTestFile))
                        {
                            InSituTestParser testCase = new InSituTestParser(this.Context, this.InputId, "", oldTestFile);
                            string statusFile = FileHelper.L(outputDirectory, testCase.GetEvaluateInstruction().I + "_N.sts");
                            As2Helper.WriteAsciiFile(this.Context, statusFile, "Test failed in response to .kill file.", false);
                        }
                        else
                        {
                            // The missing test case is logged; the kill file is still moved to the
                            // old folder and the remaining kill files are handled.
                            this.LogError(new Exception("Killed file not found"));
                        }
                    }
                    FileHelper.V(FileHelper.L(requestDirectory, killFiles[i]), oldDirectory);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
            }
		}
	}
}
