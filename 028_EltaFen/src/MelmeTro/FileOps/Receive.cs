/*
 * Writes an uploaded file to the mapped path taken from the File input, either by streaming the
 * raw request body or from the data input. The body is copied through the current session's
 * channel in 64 KB chunks. Otherwise the text is stored as UTF-8 bytes or, when encoding is
 * base64, decoded first. Success sets the file output and pushes a result item, and the writer is
 * closed whether or not an error occurred.
 */
using System;
using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.FileOps
{
	///<summary>
	/// Receives a file from the request and writes it on the server.
	///</summary>
	public class Receive : RSBOperation
	{
		/// <summary>
		///  Information node.
		/// </summary>
		public string Info()
		{
			string info = "<rsb:info desc='Receives a file from the request.'>" +
				"<ns prefix='file' name='http://www.fileops.example/ns?FileOps/2.0'/>" +
				"<input name='File' desc='The name of the file being received.' required='true' />" +
				"<input name='Data' desc='The file contents.  This input must be the last field in the form.' />" +
				"<input name='Encoding' desc='The transfer encoding of the data.' values='None,Base64' />" +
				"<input name='ReadFromRequest' desc='When set to true, the file contents will be read directly from the body contents of the HTTP Post.' values='true,false' def='false'/>" +
				"<output name='File' desc='The full path of the file written.'/>" +
				"</rsb:info>";

			return info;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
			RSBFileService fileService = (FileServiceRouter)ctx.GetService("file.service");

			String FilePath = ctx.MapPath(ctx.GetInput("File"));

			StreamAdapter2 writer = null;

			try
			{
				Session session = SessionHost.GetCurrentSession();
				Channel channel = session.GetChannel();
				
				String readFromRequest = ctx.GetInput("ReadFromRequest");
				// Matched case-insensitively; any other value, or none, falls back to the data
				// input.
				if (readFromRequest != null && readFromRequest.ToLower().Equals("true"))
				{
					StreamAdapter2 reader = channel.GetRequestStream();
					writer = (StreamAdapter2)fileService.OpenWrite(FilePath, "w", true);

					byte[] buffer = new byte[65536];
					int read = 0;

					// Copies until Read returns 0 or less, writing only the bytes read each time.
					while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
					{
						writer.WriteBytes(buffer, 0, read);
					}
				}
				else
				{
					String inData = ctx.GetInput("data");

					if (inData == null || inData.Length == 0)
					{
						throw new RSBException("file:Receive", "File contents must be specified.");
					}

					// UTF-8 bytes are the default and are replaced when base64 is requested, so a
					// base64 value is decoded from the original text.
					byte[] data = System.Text.Encoding.UTF8.GetBytes(inData);

					String encoding = ctx.GetInput("encoding");
					if (encoding != null && encoding.ToLower().Equals("base64"))
					{
						data = Convert.FromBase64String(inData);
					}

					writer = (StreamAdapter2)fileService.OpenWrite(FilePath, "w", true);
					writer.WriteBytes(data, 0, data.Length);
				}

				ctx.SetOutput("file", FilePath);
				ctx.PushItem("Receive file.", "File \"" + FilePath + "\" was uploaded.");
			}
			catch (System.IO.IOException exp)
			{
				// Only IOException is wrapped; other errors, such as a FormatException from bad
				// base64, pass through unchanged.
				throw new RSBException("file:Receive", "Unable to write data to \"" + FilePath +
					"\". Error: " + exp.Message + ".");
			}
			finally
			{
				if (writer != null)
				{
					try
					{
						// Close errors are swallowed so they do not replace an exception already
						// being thrown.
						writer.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}
	}
}
