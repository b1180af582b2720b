/*
 * Writes an uploaded file to a mapped path, taking its contents either from the HTTP request body
 * or from a form input. When ReadFromRequest is true in any letter case, the body is streamed to
 * the file. Otherwise, the data input is turned into UTF-8 bytes and Base64-decoded if asked. The
 * path is then set as the file output and pushed as an item, and finally closes the output stream.
 */
using System.IO;
using System.Security.Cryptography;
using MelmeTro;

namespace MelmeTro.FileOps 
{
	public class Receive : RSBOperation
    {
		public string Info() 
		{
			return "<rsb:info desc='Receives a file from the request.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name='File' desc='The name of the file being received.' required='true' /><input name='Data' desc='The file contents.  This input must be the last field in the form.' /><input name='Encoding' desc='The transfer encoding of the data.' values='None,Base64' /><input name='ReadFromRequest' desc='When set to true, the file contents will be read directly from the body contents of the HTTP Post.' values='true,false' def='false'/><output name='File' desc='The full path of the file written.'/></rsb:info>";
		}
		
        public void Exec(RSBContext ctx)
        {
			RSBFileService service = (RSBFileService)ctx.GetService("file.service");
			string file = ctx.MapPath(ctx.GetInput("File"));

			RSBStream stream = null;
			try 
			{
                ServerContext serverContext = ServerContext.GetCurrent();
                ServerRequest request = serverContext.GetRequest();
               
                string encoding = ctx.GetInput("ReadFromRequest");

                if(null != encoding && Util.EqualsIgnoreCase(encoding, "true"))
                {
                    RSBStream input = request.GetInputStream();
                    stream = (RSBStream)service.OpenWrite(file, "w", true);
                    // The buffer holds 1024 * 64 = 65536 bytes, and copying stops at the first
                    // read returning 0 or less.
                    byte[] fourKb = new byte[1024 * 64];
                    int bytesRead = 0;
                    while((bytesRead = input.Read(fourKb, 0, fourKb.Length) ) > 0) 
                    {
                       stream.Write(fourKb, 0, bytesRead);
                    }
                }
                else
                {
				    object data = ctx.GetInput("data");

                    // This is not an IOException, so it passes the catch below unchanged, and
                    // stream is still null for finally.
                    if(null == data || ((string)data).Length == 0)
                        throw new RSBException("file:Receive", "File contents must be specified.");

				    // The text is turned into UTF-8 bytes before any Base64 decoding, so only
				    // decoded bytes are written when the encoding input is base64.
				    byte[] fileData = System.Text.Encoding.UTF8.GetBytes((string)data);

				    string transfer = ctx.GetInput("encoding");

				    if(null != transfer && Util.EqualsIgnoreCase((string)transfer, "base64"))
					    fileData = Util.Base64Decode(fileData);

                    stream = (RSBStream)service.OpenWrite(file, "w", true);
                    stream.Write(fileData, 0, fileData.Length);
                }
        		
				ctx.SetOutput("file", file);

				ctx.PushItem("Receive file.", "File \"" + file + "\" was uploaded.");
			}
			catch (System.IO.IOException e)
			{
				throw new RSBException("file:Receive", "Unable to write data to \"" + file + "\". Error: " + e.Message + ".");
			}
			finally 
			{
				if(stream != null) 
				{
					// Close errors are swallowed so they cannot replace an exception already
					// leaving the try block.
					try
					{ 
						stream.Close();
					}
					catch (System.IO.IOException) 
					{}
				}
			}
		}
	}
}
