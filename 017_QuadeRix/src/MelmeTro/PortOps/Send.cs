/*
 * Sends a port's messages through a script and turns the script's answer into a transaction
 * status. For each message, RunOperation copies the body to a temp file and pushes message
 * details, the file path, its text and log settings as outputs. It reads back the "result" item
 * the script filled in and maps its result attribute to a status code. OnSendResult then stores
 * the message at the script-chosen messageSavePath according to that status, or defers to the base
 * class when no path was given. The breakRequested flag and messageSavePath are instance state
 * shared between these calls.
 */
using System;
using System.IO;
using MelmeTro;

namespace MelmeTro.PortOps
{
	using System;
	using System.IO;
	
	/// <summary>
	/// Sends files.
	/// </summary>
	public class Send : SendFileOpBase
	{
		/// <summary>
		/// Gets the info document.
		/// </summary>
		/// <returns></returns>
		public override string Info()
		{
			string info = "<rsb:info title='Send' description='Get all files for this port.'>" +
					"    <input  name='portid'           desc='The id of the port.' required='true'/>" +
					"    <input  name='file'             desc='The file name that want to send.'/>" +
					"    <input  name='isauto'           desc='Is automation.' def='false' />" +
					"    <input  name='attachment#'      desc='The attachment file.'/>" +
					"    <output name='messageid'        desc='The message Id.'/>" +
					"    <output name='filename'         desc='The file name.'/>" +
					"    <output name='filepath'         desc='The file path.'/>" +
					"    <output name='isfree'           desc='Is free edtion.'/>" +
					"    <output name='logDebug'         desc='Is log Debug.'/>" +
					"    <output name='logfilename'      desc='The log file anme.'/>" +
					"    <output name='logfolder'        desc='The log folder.'/>" +
					"  </rsb:info>";

			return info;
		}

		/// <summary>
		/// Pushes the message to the script and returns the resulting status.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="attachments">The attachments.</param>
		/// <returns>The status of the transaction.</returns>
		protected override int RunOperation(QuadeRix.MimeMessage3 message, string[] attachments)
		{
			// Once a script break has been caught, this and every later call on the instance
			// returns 7 at once without running the script.
			if (breakRequested)
			{
				return 7;
			}

			RSBLanguageService languageService = context.GetService("language.service") as RSBLanguageService;

			languageService.SetItem("result", context.CreateItem());

			string filePath = SaveBodyToTempFile(message);

			context.SetOutput("messageid", message.GetMessageId());
			context.SetOutput("filename", message.GetFileName());
			context.SetOutput("filepath", filePath);
			context.SetOutput("data", QuadeRix.FileUtils.ReadAllText(filePath));
			context.SetOutput("isfree", QuadeRix.FileUtils.BoolToString(licensed));
			context.SetOutput("logDebug", QuadeRix.FileUtils.BoolToString(verboseLogging));
			context.SetOutput("logfilename", QuadeRix.FileUtils.ToStringOrEmpty(logFileName));
			context.SetOutput("logfolder", QuadeRix.FileUtils.ToStringOrEmpty(logPath));

			try
			{
				// A BreakOutsideLoopException from the script is recorded rather than rethrown, so
				// the result it may already have set is still read below.
				context.PushItem();
			}
			catch (QuadeRix.BreakOutsideLoopException)
			{
				breakRequested = true;
			}

			RSBItem result = languageService.GetItem("result") as RSBItem;
			messageSavePath = null;
			int status = 0;

			if (result != null)
			{
				messageSavePath = result.GetAttr("messagesavepath");

				for (int i = 0; i < result.GetAttrCount("log"); i++)
				{
					WriteLog(result.GetAttr("log", i));
				}

				string sendType = QuadeRix.FileUtils.DefaultIfEmpty(result.GetAttr("result"), !breakRequested ? "sent" : "");

				// The mapping is sent 2, failed 3, pending 1, warning 4, ignore 6 and terminal 7.
				// Unrecognized text leaves 0.
				if (QuadeRix.TextCodec.EqualsIgnoreCase(sendType, "sent"))
				{
					status = 2;
				}
				else if (QuadeRix.TextCodec.EqualsIgnoreCase(sendType, "failed"))
				{
					status = 3;
				}
				else if (QuadeRix.TextCodec.EqualsIgnoreCase(sendType, "pending"))
				{
					status = 1;
				}
				else if (QuadeRix.TextCodec.EqualsIgnoreCase(sendType, "warning"))
				{
					status = 4;
				}
				else if (QuadeRix.TextCodec.EqualsIgnoreCase(sendType, "ignore"))
				{
					status = 6;
				}
				else if (QuadeRix.TextCodec.EqualsIgnoreCase(sendType, "terminal"))
				{
					status = 7;
				}
			}

			// A missing result item or unknown text falls back to 2 (sent), or to 7 after a break.
			if (status == 0)
			{
				status = breakRequested ? 7 : 2;
			}

			return status;
		}

		/// <summary>
		/// Sets up the operation for the requested port.
		/// </summary>
		/// <param name="context">The context.</param>
		protected override void Setup(RSBContext context)
		{
			base.Setup(context);

			portInfo = QuadeRix.Port2.GetPort(profileName, context.GetInput(PortIdName));
			profileInfo = QuadeRix.ConnectionProfile.GetProfile(profileName, portInfo.GetPortType());
			// PushResults is turned off after base.Setup, so this operation does not push result
			// items itself.
			PushResults = false;
		}

		/// <summary>
		/// Stores the message according to the result of the send.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="attachments">The attachments.</param>
		/// <param name="status">The status of the transaction.</param>
		/// <param name="error">The error, if any.</param>
		protected override void OnSendResult(QuadeRix.MimeMessage3 message, string[] attachments, int status, Exception error)
		{
			// messageSavePath is the value the last RunOperation read from the script. Statuses
			// other than 3, 2 and 1 write nothing here when a path is set.
			if (!QuadeRix.FileUtils.IsNullOrEmpty(messageSavePath))
			{
				if (status == 3)
				{
					message.AddProcessResult(portInfo.GetPortId(), 1);
					message.SaveRaw(messageSavePath);
				}
				else if (status == 2)
				{
					message.AddProcessResult(portInfo.GetPortId(), 0);

					// With message logging on, a raw copy goes to logPath and the message is also
					// saved to messageSavePath.
					if (portInfo.IsLogMessages())
					{
						message.SaveRaw(logPath);
						message.SaveWithOptions(messageSavePath, false, false);
					}
					else
					{
						message.SaveWithRawOption(messageSavePath, false);
					}
				}
				else if (status == 1)
				{
					message.AddProcessResult(portInfo.GetPortId(), 2);
					message.SaveRaw(messageSavePath);
				}
			}
			else
			{
				base.OnSendResult(message, attachments, status, error);
			}
		}

		private static string SaveBodyToTempFile(QuadeRix.MimeMessage3 message)
		{
			QuadeRix.FileInfoWrapper tempFile = QuadeRix.FileInfoWrapper.CreateTempFile("MelmeTro", null);
			// The body stream is closed in the finally block even if copying throws, and the temp
			// file writer is disposed by the using block. The copy runs in 10 KB blocks until a
			// read returns 0.
			Stream body = message.GetBodyStream() as Stream;

			using (Stream buffer = new QuadeRix.BufferedStream(new QuadeRix.ArchiveWriter2(tempFile, false)))
			{
				try
				{
					byte[] data = new byte[10 * 1024];
					int read = MelmeTro.XmlOps.Put.ReadBlock<Stream>(body, data, 0, data.Length, 'ƃ', 'Ǎ');

					while (read > 0)
					{
						QuadeRix.RsaPublicKeyDecoder.WriteToStream<Stream>(buffer, data, 0, read, 998, 979);

						read = MelmeTro.XmlOps.Put.ReadBlock<Stream>(body, data, 0, data.Length, 'ϯ', 'Ρ');
					}
				}
				finally
				{
					if (body != null)
					{
						QuadeRix.IoHelper.CloseStream<Stream>(body, 'Ⱦ', 565);
					}
				}
			}

			return (string)tempFile.GetPath();
		}
		
		private string messageSavePath = null;
		private bool breakRequested = false;
	}
}
