/*
 * Reads a whole file through the "file.service" service and pushes its decoded text as one item.
 * Exec maps and transcodes the "file" input to a path, opens a read stream and gathers the bytes
 * chunk by chunk with ConcatByteArray until Read returns -1. It then decodes all the bytes at once
 * with the normalized encoding. Path-mapping failures and IOExceptions become RSBException tagged
 * "file:read"; other exceptions pass through unchanged.
 */
using System;
using MelmeTro;
using System.IO;
using nsoftware.Sys.Internal.Public;
using EltaFen;
namespace MelmeTro.FileOps
{
	/// <summary>
	/// Reads a text file and pushes the data out.
	/// </summary>
	public class Read : RSBOperation
	{ 
		public string Info() 
		{
			string info = 
				"<mirorel:info desc='Reads a text file and pushes the data out.'>" +
				"<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
				"<input name=file desc='The name of the file to read.' required=true/>" +
				"<input name=encoding desc='The encoding of the file.' default='UTF-8' />" +
				"<output name=data desc='The file data.'/>" +
				"</mirorel:info>"; 

			return(info);
		}

		public void Exec(RSBContext ctx) 
		{
			RSBFileService svc = (FileServiceRouter)ctx.GetService("file.service");
			string path;
			try
			{
				path = FileUtils.Transcode(ctx.MapPath(ctx.GetInput("file")), "utf-8");
			}
			catch (Exception e)
			{
				throw new RSBException("file:read", FileUtils.GetExceptionMessage(e));
			}
			string fileName;
			string data = "";
			string encoding = null;
			try
			{
				fileName = svc.GetFileName(path);
				encoding = LockHolder.NormalizeAlgorithm(ctx.GetInput("encoding"), 580, 'Ȝ');
				StreamAdapter2 strmRead = (StreamAdapter2)svc.Open(path, "r", false);
				int bytesRead;
				byte[] bytes = new byte[]{};
				byte[] buffer = new byte[2046];
				// Each chunk copies everything gathered so far into a new array; if every read
				// fills the buffer, a 5000-byte file grows through sizes 2046, 4092 and 5000.
				while((bytesRead = strmRead.Read(buffer)) > -1)
				{
					bytes = ConcatByteArray(bytes, buffer, bytesRead);
				}
				
				// Decoding happens only after the stream is exhausted, so a multi-byte character
				// split across two chunks is still decoded whole.
				data = FileUtils.DecodeBytes(bytes, encoding);
				
				strmRead.Close();
			}
			catch (IOException e)
			{
				throw new RSBException("file:read", FileUtils.GetExceptionMessage(e));
			}

			ctx.SetOutput("data", data);
			
			ctx.PushItem("File read.", "File data for " + fileName);
		}
		/// <summary>
		/// Returns origin followed by only the first length bytes of offset, which leaves out bytes
		/// left over in the reused buffer from an earlier, longer read.
		/// </summary>
		private byte[] ConcatByteArray(byte[] origin, byte[] offset, int length)
		{
			byte[] result = new byte[origin.Length + length];
			for (int i = 0; i < origin.Length; i++)
			{
				result[i] = origin[i];
			}
			for (int i = origin.Length, j = 0; j < length; i++, j++)
			{
				result[i] = offset[j];
			}
			return result;
		}
	}

}
