/*
 * Polls the request directory for .xml test cases and sends each one that is not excluded by the
 * history kept in the file named by datfile. After that it rewrites the history and handles .kill
 * files. ExecInner drives the run: it reads the comma-separated history through GetStringFromFile
 * and Split, and hands each remaining request to InSituSend. InSituSend builds an InSituTestCase
 * and passes it to SendFile. AppendToDatFile writes to the same history file, and both writers
 * lock on datfile. ProcessKillFiles runs last and writes a failure status for each test named by a
 * .kill file.
 */
namespace MelmeTro.As2Ops
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Security.Principal;
	using System.Security.Cryptography.X509Certificates;
    using MelmeTro.As2profileOps;

	/// <summary>
	/// Collects logged messages by concatenating each one onto the public logs string, with no
	/// separator between messages.
	/// </summary>
	internal sealed class TempLog : ILogEvents {
		public void Log(String msg) { logs += msg; } public String logs = "";
	}


	/// <summary>
	/// An operation whose Info and Exec forward to InfoInner and ExecSafe of InsituOpsBase; the
	/// polling work itself is the ExecInner override.
	/// </summary>
	public class InsituPoll : InsituOpsBase, RSBOperation {

		public InsituPoll() : base("InsituPoll.java") { }

		public String Info() {
			return InfoInner();
		}

		public void Exec(RSBContext ctx) {
			ExecSafe(ctx);
		}

		/// <summary>
		/// Path of the history file, shared by ExecInner and the static AppendToDatFile. It is
		/// empty until ExecInner assigns it, and both writers lock on it.
		/// </summary>
		public static String datfile = "";

		public override void ExecInner()
		{
			// Rebuilt on every run from insituDir and the fixed name insitu-poll.dat.
			datfile = (AS2Connector32g.ku.uk(insituDir, "insitu-poll.dat"));
			String[] historyFiles = null;
			String[] requestFiles = null;

			AS2Connector32g.FT requestDirFile = new AS2Connector32g.FT(GetRequestDir());
			// Only .xml entries count as requests; InSituSend later combines each name with
			// GetRequestDir() again.
			requestFiles = requestDirFile.dY(new ExtFileFilter(".xml"));

			// If reading or splitting throws, historyFiles stays null and no request is filtered
			// out.
			try { String history = GetStringFromFile(datfile); historyFiles = Split(history, true, ","); }
			catch (Exception ex) { /* no history, but that's alright; just choke the error for now */  }

			// Each flag starts true and is cleared when any history entry passes the As2Info.B
			// test below; only requests still flagged are sent.
			bool[] successFilter = new bool[requestFiles.Length];
			Output("Files processed this time:");
			int count = 1;
			for (int i=0; i<requestFiles.Length; ++i)
			{
				try
				{
					successFilter[i] = true;
					if (historyFiles != null)
					{
						for (int j = 0;j < historyFiles.Length; ++j)
						{
							// One passing entry is enough to skip the request; the loop keeps
							// scanning, but nothing sets the flag back to true.
							if (As2Info.B(AS2Connector32g.jZ.G(historyFiles[j], 544, 616), AS2Connector32g.jZ.G(requestFiles[i], 859, 787), 555, 590))
							{
								successFilter[i] = false;
							}
						}
					}
					if (successFilter[i])
					{
						// The slot is overwritten with InSituSend's result: the same name, or an
						// empty string for a reliability test case whose post did not succeed. The
						// history rewrite below reads this value.
						requestFiles[i] = InSituSend(requestFiles[i]);
						// count numbers only the requests actually sent, starting at 1.
						Output(count++ + " " + requestFiles[i] + "\r\n");
					}
				}
				catch (Exception ex)
				{
					// A failure on one request is logged and the loop goes on to the next request.
					Log(ex);
				}
			}
			// The history is rebuilt from requestFiles alone. Skipped names are written back
			// unchanged, and history entries with no matching file in the request directory this
			// run are dropped.
			lock(datfile)
			{
				AS2Connector32g.FV buffer = new AS2Connector32g.FV();
				for (int i=0; i<requestFiles.Length; ++i)
				{
					// Each slot that passes the eC.B check is written, followed by ", " unless it
					// sits at the last index of requestFiles.
					if (!(AS2Connector32g.eC.B(requestFiles[i], 935, 950) <= 0))
					{
						buffer.de(requestFiles[i]);
						if (i < (requestFiles.Length-1))
						{
							buffer.de(", ");
						}
					}
				}
				// The write happens inside the lock that AppendToDatFile also takes.
				AS2Connector32g.Ne.N(context, datfile, buffer.dq(), false);
			}
			// Kill files are handled on every run, after the history has been saved.
			ProcessKillFiles();
		}


		/// <summary>
		/// Encodes ", " followed by filename and writes those bytes to datfile under the shared
		/// lock. Any exception is swallowed, so callers never learn whether the name was recorded.
		/// </summary>
		public static void AppendToDatFile(String filename)
		{
			lock(datfile)
			{
				try
				{
					AS2Connector32g.Nu fs = new AS2Connector32g.Nu(datfile, true);
					byte[] w = AS2Connector32g.ku.GI(", " + filename, AS2Connector32g.ku.B);
					fs.BW(w, 0, w.Length);
					fs.dN();
				}
				catch (Exception ex)
				{
					// nothing; maybe no dat file created
				}
			}
		}


		/// <summary>
		/// Returns null when the ku.Iu check on the input holds. Otherwise it applies ku.IG to the
		/// input, hands it to FV.u with the single separator and RemoveEmptyEntries or None as
		/// chosen by removeEmpty, and applies ku.IG to each piece.
		/// </summary>
		public static String[] Split(String input, bool removeEmpty, String separator)
		{
			if (AS2Connector32g.ku.Iu(input))
			{
				return null;
			}
			input = AS2Connector32g.ku.IG(input);
			String[] results = AS2Connector32g.FV.u(input, new String[] {separator}, (removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None), 237, 152);
			for (int i=0; i<results.Length; ++i) { results[i] = AS2Connector32g.ku.IG(results[i]); }
			return results;
		}


		/// <summary>
		/// Reads in 1000-byte chunks, passing each count sz to bucket.BW until fis.dq returns -1,
		/// then converts the collected bytes into the returned string. An exception here is what
		/// ExecInner treats as having no history.
		/// </summary>
		public static String GetStringFromFile(String filename)
		{
			AS2Connector32g.NB fis = new AS2Connector32g.NB(filename);
			AS2Connector32g.NC bucket = new AS2Connector32g.NC();
			byte[] data = new byte[1000]; int sz;
			while ((sz = fis.dq(data)) != -1) { bucket.BW(data, 0, sz); }
			fis.dN();
			bucket.dN();

			byte[] fileBytes = bucket.dq();
			
			String fileStr = MelmeTro.Formatters.l10n.G(AS2Connector32g.Tl.W(971, 900), fileBytes, 66, 10);
			return fileStr;
		}


		/// <summary>
		/// Loads the request XML, built from GetRequestDir() and filename, as an InSituTestCase
		/// that logs through this object. A test case that is not a sending one is rejected. The
		/// log is closed on every path, and an exception from construction or the sending check
		/// propagates to ExecInner.
		/// </summary>
		private String InSituSend(String filename)
		{
			InSituTestCase tc = null;
			bool isSuccess = false;
			try
			{
				Log("Insitu send loaded.");
				String filepath = AS2Connector32g.ku.uk(GetRequestDir(), filename);
				Log("Parse test case xml file [" + filename + "]");
				tc = new InSituTestCase(context, id, configDir, filepath, (ILogEvents)this);

				if (!tc.IsSending())
				{
					throw Util.CreateException("Poll", "Is not sending test case.");
				}
				tc.SetArchiveDir(GetArchiveDir());
				tc.SetLog_dir(GetLogDir());
				tc.SetPayloadDir(GetPayloadDir());
				tc.SetStatusDir(GetStatusDir());
				tc.SetTestRequestDir(GetRequestDir());
				SendFile(tc);
				// SendFile logs and swallows its own exceptions, so this line is reached even
				// after a failed send and reads the outcome from the test case.
				isSuccess = tc.WasPostSuccessful();
			}
			finally
			{
				Log("Poll finished.\r\n===================================================================================");
				CloseLog();
			}

			if (tc != null && tc.IsReliability() && !isSuccess)
			{
				return "";
			}

			return filename;
		}


		/// <summary>
		/// Sends the test case's first file and EDI type, with any further entries as alternates,
		/// through a FileSender after resolving the payload path. Every exception, including the
		/// one built from collected failures, is only logged, so callers learn the outcome only
		/// from the test case.
		/// </summary>
		private void SendFile(InSituTestCase tc)
		{
			FileSender sender = null;
			
			try
			{
				Log("Recipient: " + tc.GetRecipient());
				Log("Originator: " + tc.GetOriginator());

				String filename = (String)(tc.GetFilename().dq(0));

				String testCaseFile = "";
				bool isReliability = false;
				// A filename that passes the Fl.uk test against any of these three large data-file
				// names marks a reliability test. filename is then replaced by a value derived
				// from tc.GetInSituTestFile(), and the listed name is kept in testCaseFile.
				if (AS2Connector32g.Fl.uk(filename, "dgi200MB.dat") || AS2Connector32g.Fl.uk(filename, "dgi512MB.dat") || AS2Connector32g.Fl.uk(filename, "dgi1GB.dat"))
				{
					testCaseFile = filename;
					filename = new AS2Connector32g.FT(tc.GetInSituTestFile()).de();
					isReliability = true;
				}

				String pathFilename = AS2Connector32g.ku.uk(tc.GetPayloadDir(), filename);
				AS2Connector32g.FT origFile = new AS2Connector32g.FT(pathFilename);
				if (!origFile.dY())
				{
					// most likely a failed attempt; a re-try, so rename the path, resulting from the remove call
					String[] altNames = AS2Connector32g.ku.uV(origFile.dM(), MelmeTro.As2profileOps.DeletePartner.B(origFile.de(), ".failed.*", 416, 416));
					// The patterns are tried in the order .failed.*, .etag.*, .msgid.*, and the
					// first entry from the first pattern that yields any is used. If none yields
					// anything, pathFilename keeps the original name.
					if (altNames.Length > 0)
					{
						pathFilename = altNames[0];
					}
					else
					{
						altNames = AS2Connector32g.ku.uV(origFile.dM(), MelmeTro.As2profileOps.DeletePartner.B(origFile.de(), ".etag.*", 547, 547));
						if (altNames.Length > 0)
						{
							pathFilename = altNames[0];
						}
						else
						{
							altNames = AS2Connector32g.ku.uV(origFile.dM(), MelmeTro.As2profileOps.DeletePartner.B(origFile.de(), ".msgid.*", 332, 332));
							if (altNames.Length > 0)
							{
								pathFilename = altNames[0];
							}
							// okay... no more possibilities, so just continue as some exception may be thrown.
						}
					}
				}

				origFile = new AS2Connector32g.FT(pathFilename);
				// For a reliability case whose payload still is not found, an FT built from the
				// payload directory and testCaseFile is passed to e.u together with pathFilename.
				// Errors there are ignored and the send goes ahead.
				if (!origFile.dY() && isReliability)
				{
					AS2Connector32g.FT fss = new AS2Connector32g.FT(AS2Connector32g.WI.u(GetPayloadDir(), testCaseFile, 316, 356));
					try
					{
						AS2Connector32g.e.u(fss.dN(), pathFilename, 47, 70);
					}
					catch (Exception ex) {  }
				}

				// When the FI.C result for ".failed." is above zero, a number read from the path
				// becomes retryCount and attempts is set one higher; for example, 2 gives
				// SetAttempts(3).
				int failedIndex = AS2Connector32g.FI.C(pathFilename, ".failed.", 77, 110);
				if (!(failedIndex <= 0))
				{
					int retryCount = AS2Connector32g.ku.GC(AS2Connector32g.HS.B(AS2Connector32g.ku.dF(pathFilename), 1, 380, 264), 1);
					tc.SetAttempts(retryCount+1);
				}


				String ediType = (String)(tc.GetEdiType().dq(0));

				String[] alternateFilenames = null;
				String[] alternateEdiTypes = null;

				// Entries after the first become alternates, each paired with the EDI type at the
				// same index. With three filenames, indices 1 and 2 fill alternate slots 0 and 1.
				// With one filename, both arrays stay null.
				if (tc.GetFilename().dM() > 1)
				{
					alternateFilenames = new String[tc.GetFilename().dM() - 1];
					alternateEdiTypes = new String[tc.GetFilename().dM() - 1];

					for (int c = 1; c < tc.GetFilename().dM(); c++)
					{
						alternateFilenames[c - 1] = AS2Connector32g.ku.uk(tc.GetPayloadDir(), (String)(tc.GetFilename().dq(c)));
						alternateEdiTypes[c - 1] = (String)(tc.GetEdiType().dq(c));
					}
				}


				AS2Connector32g.NN selfInfo = new AS2Connector32g.NN(context, tc);
				As2Info partnerInfo = new As2Info(tc);
				LicenseInfo licenseInfo = new LicenseInfo(context);
				AS2Connector32g.NY localSettings = new AS2Connector32g.NY(context);

				// FileSender fills these and they are read back after Send: failed holds
				// RSBException objects, while sIds and errMessages are read in pairs into output
				// items.
				AS2Connector32g.FY failed = new AS2Connector32g.FY();
				AS2Connector32g.FY sKeys = new AS2Connector32g.FY();
				AS2Connector32g.FY sIds = new AS2Connector32g.FY();
				AS2Connector32g.FY errMessages = new AS2Connector32g.FY();
				sender = new FileSender(context, pathFilename, true, true, new object(), licenseInfo, selfInfo, partnerInfo, localSettings, failed, sKeys, sIds, errMessages);
				sender.SetLog(this);
				sender.SetAs2Events(tc);
				String sId = sender.Send(context, selfInfo, partnerInfo, licenseInfo, localSettings, pathFilename, ediType, alternateFilenames, alternateEdiTypes);

				// One output item is pushed per index, and the loop stops as soon as either
				// collection runs out.
				for (int i=0; i<sIds.dY() && i < errMessages.dY(); ++i)
				{
					context.SetOutput("messageid", (String)sIds.de(i));
					context.SetOutput("result", (String)errMessages.de(i));
					context.PushItem();
				}

				// All collected failures become a single RSBException whose detail puts each
				// failure's text on its own line; the catch below only logs it.
				if (failed.dY() > 0)
				{
					String failedStr = "";
					for (int i=0; i<failed.dY(); ++i)
					{
						failedStr += AS2Connector32g.eG.T((RSBException)(failed.de(i)), 598, 527) + "\r\n";
					}
					throw new RSBException("as2:sendfile", "SendFile operation failed.", failedStr);
				}

				Log("Insitu finished.");
				// A null sId, or one failing the eC.B check, is logged as a skipped message rather
				// than as an error.
				if (!(sId == null || AS2Connector32g.eC.B(sId, 568, 553) <= 0))
				{
					Log("Send Message Id = " + sId);
				}
				else
				{
					Log("Message skipped, already sending.");
				}
				Log("Debug Info from AS2Sender: \r\n\t" + sender.debugInfo);
			}
			catch (Exception ex)
			{
				Log (ex);
			}
		}


		/// <summary>
		/// For each .kill file, derives the .xml name and looks for that test case first in the
		/// request directory, then in the archive directory. For each match it writes a status file
		/// named from the test's ResponseID with the _N.sts suffix. When the test case was still in
		/// the request directory, it is passed to ku.ul with the archive directory. The .kill file
		/// is always passed to ku.ul, even when no test case was found. Any exception stops the
		/// remaining kill files and is only logged.
		/// </summary>
		private void ProcessKillFiles()
		{
			try
			{
				String requestDir = GetRequestDir();
				String statusDir = GetStatusDir();
				String archiveDir = GetArchiveDir();
				AS2Connector32g.FT dir = new AS2Connector32g.FT(requestDir);
				String[] killFiles = dir.dY(new ExtFileFilter(".kill"));
				for (int i=0; i<killFiles.Length; ++i)
				{
					String xmlFilename = AS2Connector32g.WT.C(killFiles[i], ".kill", ".xml", 601, 580);
					String requestFilename = AS2Connector32g.ku.uk(requestDir, xmlFilename);
					String archiveFilename = AS2Connector32g.ku.uk(archiveDir, xmlFilename);
					if (AS2Connector32g.ku.dN(requestFilename))
					{
						InSituTestCase test = new InSituTestCase(context, id, "", requestFilename);
						String statusFilename = AS2Connector32g.ku.uk(statusDir, test.GetEvaluateInstr().ResponseID + "_N.sts");
						AS2Connector32g.Ne.N(context, statusFilename, "Test failed in response to .kill file.", false);
						AS2Connector32g.ku.ul(requestFilename, archiveDir);
					}
					else if (AS2Connector32g.ku.dN(archiveFilename))
					{
						InSituTestCase test = new InSituTestCase(context, id, "", archiveFilename);
						String statusFilename = AS2Connector32g.ku.uk(statusDir, test.GetEvaluateInstr().ResponseID + "_N.sts");
						AS2Connector32g.Ne.N(context, statusFilename, "Test failed in response to .kill file.", false);

					}
					else
					{
						Log(new Exception("Unable to find killed file"));
					}
					AS2Connector32g.ku.ul(AS2Connector32g.ku.uk(requestDir, killFiles[i]), archiveDir);
				}
			}
			catch (Exception ex)
			{
				Log(ex);
			}
		}

	}
}
