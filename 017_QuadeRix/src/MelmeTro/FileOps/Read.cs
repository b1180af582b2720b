using System;
using System.IO;
using System.Web;

using MelmeTro;
using MelmeTro.FileOps;
using QuadeRix;

namespace MelmeTro.FileOps
{
	/// <summary>
	/// Summary description for Read. Use this to read a text file and push its data.
	/// </summary>
	public class Read : RSBOperation
	{
		public string Info()
		{
			return @"<rsb:info desc='Reads a text file and pushes the data out.'>
<ns prefix='file' name='http://www.melmetro.example/ns?FileOps/2.0'/>
<input name=file desc='The name of the file to read.' required=true/>
<input name=encoding desc='The encoding of the file.' default='UTF-8' />
<output name=data desc='The file data.'/>
</rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			RSBFileService fileServ = (RoutingFileService)context.GetService("file.service");
			
			string path;
			try 
			{
				path = FileHelper.ReencodeText(context.MapPath(context.GetInput("file")), "utf-8");
			}
			catch(Exception wse)
			{
				throw new RSBException("file:read", FileHelper.GetErrorMessage(wse));
			}

			System.String resp="";
			System.String file_output;
			try
			{
				file_output = fileServ.GetFileName(path);
				Object encoding = context.GetInput("encoding");
				
				InputStream Functor = (InputStream)fileServ.Open(path, "r", false);
				Object buf = new byte[0], tmp = new byte[2046];
                int read;
                while((read = Functor.ReadBuffer((byte[])tmp)) > -1)
					buf = Append((byte[])buf, (byte[])tmp, read);
				resp = FileHelper.DecodeBytes((byte[])buf, (string)encoding);
				Functor.CloseStream();
			}
			catch (System.IO.IOException ioe)
			{
				throw new RSBException("file:read", FileHelper.GetErrorMessage(ioe));
			}
			
			context.SetOutput("data", resp);
			context.PushItem("File read.", "File data for " + file_output);
		}
		
        private byte[] Append(byte[] source, byte[] append, int length)
		{
			byte[] buf = new byte[source.Length + length];
			for(int i=0; i<source.Length; i++)
				buf[i] = source[i];

			int j = source.Length;
			for(int i=0; i<length; i++)
				buf[j++] = append[i];

			return buf;
		}

	}
}
