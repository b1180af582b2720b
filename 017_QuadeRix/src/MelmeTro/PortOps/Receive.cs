/*
 * Runs a receive for one port through a script. Setup resolves the port and its connection
 * profile. ReceiveMessages places an empty "result" item in the language service, creates a new
 * message, and pushes the message and log settings as outputs. It then reads back the attributes
 * the script set on "result" to name the message, fill its body, write log lines and choose a
 * status. Unless the script asks to ignore it, the message is pushed and, optionally, saved.
 */
using System.IO;
using System.Data.SqlClient;
using System.Web;
using MelmeTro;

namespace MelmeTro.PortOps {
	using System.IO;
	
	/// <summary>
	/// Receives files from the specified port.
	/// </summary>
	public class Receive : ReceiveFileOpBase
	{
		/// <summary>
		/// Gets the info document.
		/// </summary>
		/// <returns></returns>
		public override string Info()
		{
			return "<rsb:info desc='Receive file'>"  +
							"<input  name='portid'         desc='The id of the port.' required='true'/>" +
							"<input  name='messageid'      desc='The message Id.'/>" +
							"<output name='messageid'      desc='The message Id.'/>" +
							"<output name='filename'       desc='The file name.'/>" +
							"<output name='filepath'       desc='The file path.'/>" +
							"<output name='isfree'         desc='Is free edtion.'/>" +
							"<output name='logDebug'       desc='Is log Debug.'/>" +
							"<output name='logfilename'    desc='The log file anme.'/>" +
							"<output name='logfolder'      desc='The log folder.'/>" +
						"</rsb:info>";
		}

		/// <summary>
		/// Process the file.
		/// </summary>
		/// <returns></returns>
		protected override void ReceiveMessages()
		{
			RSBLanguageService languageService = context.GetService("language.service") as RSBLanguageService;

			languageService.SetItem("result", context.CreateItem());

			QuadeRix.MimeMessage3 file = new QuadeRix.MimeMessage3(QuadeRix.MimeMessage3.GenerateMessageId(portInfo.GetPortId()));

			context.SetOutput("messageid", file.GetMessageId());
			context.SetOutput("filename", file.GetFileName());
			context.SetOutput("filepath", file.GetStoragePath());
			context.SetOutput("isfree", QuadeRix.FileUtils.BoolToString(licensed));
			context.SetOutput("logDebug", QuadeRix.FileUtils.BoolToString(verboseLogging));
			context.SetOutput("logfilename", QuadeRix.FileUtils.ToStringOrEmpty(logFileName));
			context.SetOutput("logfolder", QuadeRix.FileUtils.ToStringOrEmpty(logPath));

			context.PushItem();
			
			RSBItem result = languageService.GetItem("result") as RSBItem;
			// Reset on every call so a save path from an earlier receive is never reused.
			messageSavePath = null;
				
			if(result != null) {
				// When the script gives no filename, a name built by JoinPaths from a
				// FlexibleDateTime value and ".dat" is used.
				string fileName = QuadeRix.FileUtils.DefaultIfEmpty(result.GetAttr("filename"), QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(QuadeRix.FlexibleDateTime.Create().FormatWith(""), ".dat", 934, 897));
				object data = result.GetAttr("data");
				
				file.SetFileName(fileName);
				
				// Only a non-empty string becomes the body, encoded as UTF-8; otherwise the body
				// is left unset.
				if (!QuadeRix.FileUtils.IsNullOrEmpty(data as string))
				{
					file.SetBodyBytes(QuadeRix.FileUtils.GetUtf8Bytes((string)data));
				}
			
				messageSavePath = result.GetAttr("messagesavepath");
				
				// Each value of the multi-valued "log" attribute is written as its own log line.
				for (int i = 0; i < result.GetAttrCount("log"); i++) {
					WriteLog(result.GetAttr("log", i));
				}
				
				int status = 0;
				bool ignoreReceived = false;
				// An empty or missing result counts as "received". The mapping is received 2,
				// failed 1, pending 4 and warning 3, and any other text gives 0. These codes
				// differ from Send's, where failed is 3 and pending is 1.
				object receiveType = QuadeRix.FileUtils.DefaultIfEmpty(result.GetAttr("result"), "received");
				
				if (QuadeRix.TextCodec.EqualsIgnoreCase(receiveType as string, "received")) {
					status = 2;
				} else if (QuadeRix.TextCodec.EqualsIgnoreCase((string)receiveType, "failed")) {
					status = 1;
				} else if (QuadeRix.TextCodec.EqualsIgnoreCase(receiveType as string, "pending")) {
					status = 4;
				} else if (QuadeRix.TextCodec.EqualsIgnoreCase(receiveType as string, "warning")) {
					status = 3;
				} else if (QuadeRix.TextCodec.EqualsIgnoreCase(receiveType as string, "ignore")) {
					ignoreReceived = true;
				} else {
					status = 0;
				}
				
				// "ignore" skips both PushMessage and the save, so the message is dropped
				// entirely.
				if (!ignoreReceived) {
					PushMessage(file, status, null, null);

					if (!QuadeRix.FileUtils.IsNullOrEmpty(messageSavePath)) {
						file.SaveWithRawOption(messageSavePath, portInfo.IsMessageFormat());
					}
				}
			}
		}

		/// <summary>
		/// Sets up the operation for the requested port.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <returns></returns>
		protected override void Setup(RSBContext context)
		{
			// base.Setup must run first because profileName, used on the next lines, is read after
			// it.
			base.Setup(context);

			portInfo = QuadeRix.Port2.GetPort(profileName, context.GetInput("portid"));
			profileInfo = QuadeRix.ConnectionProfile.GetProfile(profileName, portInfo.GetPortType());
		}

		// ---------------------------------------------
		// Internal methods
		// ---------------------------------------------
		private static string SaveBodyToTempFile(QuadeRix.MimeMessage3 file)
		{
			QuadeRix.FileInfoWrapper d = QuadeRix.FileInfoWrapper.CreateTempFile("MelmeTro", null);
			Stream b = file.GetBodyStream() as Stream;

			using (Stream buffer = new QuadeRix.BufferedStream(new QuadeRix.ArchiveWriter2(d, false)))
			{
				try
				{
					byte[] data = new byte[10 * 1024];
					int read = MelmeTro.XmlOps.Put.ReadBlock<Stream>(b, data, 0, data.Length, 'ϋ', '΅');

					while (read > 0)
					{
						QuadeRix.RsaPublicKeyDecoder.WriteToStream<Stream>(buffer, data, 0, read, 975, 1018);
		
						read = MelmeTro.XmlOps.Put.ReadBlock<Stream>(b, data, 0, data.Length, 'ͬ', '̢');
					}
				}
				finally
				{
					if (b != null)
					{
						QuadeRix.IoHelper.CloseStream<Stream>(b, 'ʹ', 895);
					}
				}
			}

			return (string)d.GetPath();
		}

		private string messageSavePath = null;
	}
}
