/*
 * Reads a file one byte at a time and pushes one item per separator-delimited record, with the
 * record's 1-based number in "line". After each byte, IndexOfSeparator checks whether the
 * collected bytes end with the separator's UTF-8 bytes. On a match, the bytes before the separator
 * are decoded with the chosen encoding and pushed, and collection restarts. Whatever remains at
 * end of stream is pushed as a final record. IOExceptions become RSBException tagged "file:read".
 */
using System;
using MelmeTro;
using System.IO;
using System.Text;
using nsoftware.Sys.Internal.Public;
using EltaFen;
namespace MelmeTro.FileOps
{
	/// <summary>
	/// Reads a text file and pushes the data out.
	/// </summary>
	public class ReadLine : RSBOperation
	{ 
		public string Info() 
		{
			string info = 
				"<mirorel:info desc='Reads a text file and pushes the data out.'>" +
				"<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
				"<input name=file desc='The name of the file to read.' required=true/>" +
				"<input name=separator desc='The separator of the file' default='\n' />" +
				"<input name=encoding desc='The encoding of the file.' default='UTF-8' />" +
				"<output name=line desc='The line number of the file.'/>" +
				"<output name=data desc='The file data.'/>" +
				"</mirorel:info>"; 

			return(info);
		}

		public void Exec(RSBContext ctx) 
		{
			IFileService svc = (FileServiceRouter)ctx.GetService("file.service");
			string path;
			try
			{
				path = FileUtils.Transcode(ctx.MapPath(ctx.GetInput("file")), "utf-8");
			}
			catch (Exception e)
			{
				throw new RSBException("file:readLine", FileUtils.GetExceptionMessage(e));
			}
			string fileName;
			string separator="\n";
			StreamAdapter2 file = null;
			string encoding="";
			try
			{
				fileName = svc.GetFileName(path);
				file = (StreamAdapter2)svc.Open(path, "r", false);
				// The "separator" input replaces the "\n" that was set before the try block.
				separator = ctx.GetInput("separator");
				encoding = LockHolder.NormalizeAlgorithm(ctx.GetInput("encoding"), 581, 'ȝ');
				int bytesRead, linenum=1;
				byte[] bytes = new byte[1];
				byte[] data = new byte[0];
				// Reading single bytes lets a separator be seen the moment its last byte arrives.
				while((bytesRead = file.Read(bytes)) != -1)
				{
					data = ConcateByteArray(data,bytes);
					int index = IndexOfSeparator(data,separator);
					if(index != -1)
					{
						ctx.SetOutput("data", FileUtils.DecodeBytes(SubByteArray(data,index),encoding));
						ctx.SetOutput("line", linenum.ToString());
						ctx.PushItem("File read.", "File data for " + fileName);
						data = new byte[0];
						linenum ++;
					}
				}
				file.Close();
				ctx.SetOutput("data", FileUtils.DecodeBytes(data,encoding));
				ctx.SetOutput("line", linenum.ToString());
				ctx.PushItem("File read.", "File data for " + fileName);
				
			}
			catch (IOException e)
			{
				throw new RSBException("file:read", FileUtils.GetExceptionMessage(e));
			}
		}
		/// <summary>
		/// Compares the separator bytes against the tail of data from the end backwards; for "\r\n"
		/// and data "ab\r\n", both match, so i ends at -1 and j at 1, and the result is 2. Data
		/// shorter than the separator returns -1, and an empty separator returns data.Length, so
		/// each byte becomes its own record.
		/// </summary>
		private int IndexOfSeparator(byte[] data, string separator)
		{
			Encoding defaultencoding = Encoding.GetEncoding("UTF-8");
			byte[] sepbyte = defaultencoding.GetBytes(separator);
			int result=-1;
			int i=0, j=0;
			for (i = sepbyte.Length-1, j = data.Length-1; i >= 0 && j >= 0; i--, j--)
				if(sepbyte[i] != data[j])
				{
					result = -1;
					return result;
				}
			if(i == -1)
				result = j+1;
			else if(j == -1)
				result = -1;
			return result;
		}
		private byte[] ConcateByteArray(byte[] b1, byte[] b2)
		{
			byte[] result = new byte[b1.Length+b2.Length];
			int i=0;
			for(i=0;i<b1.Length;i++)
				result[i]=b1[i];
			// i continues from b1.Length, so the bytes of b2 land straight after those of b1.
			for(int j=0;i<result.Length;i++,j++)
				result[i]=b2[j];
			return result;
		}
		/// <summary>
		/// Copies the first index bytes, which drops the trailing separator found by
		/// IndexOfSeparator.
		/// </summary>
		private byte[] SubByteArray(byte[] b1, int index)
		{
			byte[] result = new byte[index];
			for(int i=0;i<result.Length;i++)
			{
				result[i]=b1[i];
			}
			return result;
		}

		internal sealed class EncodingHolder
		{
			internal Encoding Encoding;
			internal int Position;
		}
	}

}
