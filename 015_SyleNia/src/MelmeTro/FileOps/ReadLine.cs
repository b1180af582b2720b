/*
 * Splits a file into records and pushes one item per record, with its text in data and its 1-based
 * number in line. Exec reads one byte at a time and appends it to a buffer. After each byte,
 * ByteArrayIndexOf checks whether the buffer now ends with the separator; if so, SubString drops
 * the separator and the rest is decoded and pushed. Bytes left at end of file form a final record.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using MelmeTro;

namespace MelmeTro.FileOps {
    public class ReadLine : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info desc='Reads a text file and pushes the data out.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=file desc='The name of the file to read.' required=true/><input name=separator desc='The separator of the file.' default='\n' /><input name=encoding desc='The encoding of the file. Default is UTF-8' default='UTF-8' /><output name=line desc='The Line number of the file'/><output name=data desc='The file data.'/></rsb:info>";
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
				throw new RSBException("file:readLine", Util.GetMessage(e));
			}

			string fileName;
			RSBStream stream = null;
            string separator = "\n";
			string encoding = "";
            
			try
			{
				fileName = service.GetFileName(file);
				stream = (RSBStream)service.Open(file, "r", false);
                separator = ctx.GetInput("separator");
				encoding = Util.Normalize(ctx.GetInput("encoding"));

                int line = 1;
                byte[] fourBytes = new byte[1];
                byte[] dataStream = new byte[0];

                int count;
                // Reading single bytes lets the suffix check run after every byte, so a separator
                // is caught as soon as its last byte arrives.
                while((count = stream.Read(fourBytes)) != -1)
                {
                    dataStream = ConcatenateByteArray(dataStream, fourBytes);
                    int offset =  ByteArrayIndexOf(dataStream, separator);
                    if(offset != -1)
                    {
                        ctx.SetOutput("data", Util.BytesToString(SubString(dataStream, offset), encoding));
                        ctx.SetOutput("line", line.ToString());
                        ctx.PushItem("File read.", "File data for " + fileName + "");

                        // Resetting the buffer keeps the suffix check and the next record limited
                        // to bytes after this separator.
                        dataStream = new byte[0];
                        line++;
                    }
                }
                
                stream.Close();

                // The trailing record is pushed even when the buffer is empty, so a file ending
                // with the separator yields an extra empty record carrying the next line number.
                ctx.SetOutput("data", Util.BytesToString(dataStream, encoding));
                ctx.SetOutput("line", line.ToString());
                ctx.PushItem("File read.", "File data for " + fileName + "");
                
			}
			catch (System.IO.IOException e) 
			{
				throw new RSBException("file:read", Util.GetMessage(e));
			}
        }
              
        /// <summary>
        /// Returns the index where the separator's UTF-8 bytes start if source ends with them, else
        /// -1, comparing from the last byte backwards. For example, source 'ab\r\n' with separator
        /// '\r\n' matches both tail bytes, and lenSrc ends at 1, so 2 is returned. An empty
        /// separator matches at source.Length.
        /// </summary>
        private int ByteArrayIndexOf(byte[] source, string separator)
        {
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
            byte[] sep = enc.GetBytes(separator);

            int lenSrc = -1;
            int lenSep = 0;
            lenSrc = source.Length-1;
            lenSep = sep.Length - 1;
            while(lenSrc >= 0 && lenSep >= 0)
            {
                if(source[lenSrc] != sep[lenSep])
                    return -1;

                lenSrc--;
                lenSep--;
            }
           
            // lenSep reaching -1 means every separator byte matched; if source ran out first, it
            // is shorter than the separator.
            if(lenSep == -1)
                return lenSrc + 1;

            return -1;
        }

        private byte[] ConcatenateByteArray(byte[] start, byte[] end)
        {
            byte[] broth = new byte[start.Length + end.Length];

            for(int i=0; i<start.Length; i++)
                broth[i] = start[i];

            int count = start.Length;
            for(int i=0; i<end.Length; i++)
            {
                broth[count] = end[i];
                count++;
            }

            return broth;
        }

        /// <summary>
        /// Copies the first start bytes, which is the record without its separator.
        /// </summary>
        private byte[] SubString(byte[] bArray, int start)
        {
            byte[] ret = new byte[start];

            for(int i=0; i<ret.Length; i++)
                ret[i] = bArray[i];

            return ret;
        }
        
	}
}
