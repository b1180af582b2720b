/*
 * Reads a whole file into memory and publishes its decoded text as one output item. Exec maps the
 * file input to a path and opens it through the file service taken from the context. It gathers
 * the bytes chunk by chunk with ConcatenateByteArray, then decodes them with the requested
 * encoding. I/O failures are rethrown as RSBException tagged file:read.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using MelmeTro;

namespace MelmeTro.FileOps 
{
	public class Read : RSBOperation
    {
		public string Info() 
		{
			return "<rsb:info desc='Reads a text file and pushes the data out.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=file desc='The name of the file to read.' required=true/><input name=encoding desc='The encoding of the file. Default is UTF-8' default='UTF-8' /><output name=data desc='The file data.'/></rsb:info>";
		}
		
	    public void Exec(RSBContext ctx)  
		{
			RSBFileService service = (RSBFileService)ctx.GetService("file.service");
			string file;

			try
			{
				file = Util.Decode(ctx.MapPath(ctx.GetInput("file")), "utf-8");
			}
			catch (System.Exception e) 
			{
				throw new RSBException("file:read", Util.GetMessage(e));
			}

			string fileName;
            string data = "";
            string encoding = null;

            try
            {
                fileName = service.GetFileName(file);
                encoding = Util.Normalize(ctx.GetInput("encoding"));
                RSBStream stream = (RSBStream)service.Open(file, "r", false);

                byte[] dataStream = new byte[0];
                byte[] fourBytes = new byte[2046];

                int count;
                // The loop runs while Read returns a non-negative count, and each pass appends
                // only the first count bytes, so leftover bytes from a longer earlier read are
                // never copied.
                while((count = stream.Read(fourBytes)) > -1)
                    dataStream = ConcatenateByteArray(dataStream, fourBytes, count);

                data = Util.BytesToString(dataStream, encoding);

                stream.Close();
            }
            catch (System.IO.IOException e) 
            {
                throw new RSBException("file:read", Util.GetMessage(e));
            }

			ctx.SetOutput("data", data);
			ctx.PushItem("File read.", "File data for " + fileName + "");
		}

        /// <summary>
        /// Returns a new array of start followed by the first EndLen bytes of end. For example, 3
        /// bytes of start and EndLen 2 give 5 bytes, with end[0] and end[1] at indexes 3 and 4.
        /// </summary>
        private byte[] ConcatenateByteArray(byte[] start, byte[] end, int EndLen)
        {
            byte[] broth = new byte[start.Length + EndLen];

            for(int i=0; i<start.Length; i++)
                broth[i] = start[i];

            int count = start.Length;
            for(int i=0; i<EndLen; i++)
            {
                broth[count] = end[i];
                count++;
            }

            return broth;
        }
	}
}
