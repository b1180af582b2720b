/*
 * Splits a file into records at a separator and pushes one item per record with its decoded data
 * and a line number starting at 1. Exec reads one byte at a time into a buffer, and findSeparator
 * checks the buffer after every byte. On a match, read cuts off the separator and the record is
 * emitted. Whatever remains at end of file becomes the last item, which is empty when the file
 * ends with a separator.
 */
using System;
using System.IO;
using FormulaEngine;
using System.Text;

namespace MelmeTro.FileOps {
	public class ReadLine : RSBOperation {
		public string Info() {
			string inf = "<rsb:info desc='Reads a text file and pushes the data out.'>" + FileHelpers.CommonInfo 
					+ "<input name=file desc='The name of the file to read.' required=true/>"
					+ "<input name=separator desc='The separator of the file' default='\n' />"
					+ "<input name=encoding desc='The encoding of the file. Default is UTF-8' default='UTF-8' />" 
					+ "<output name=line desc='The Line number of the file'/>" 
					+ "<output name=data desc='The file data.'/></rsb:info>";
			return inf;
		}

		public void Exec(RSBContext ctx) {
			IFileService fileService = (FileServiceRouter) ctx.GetService("file.service");
			string path;
			try {
				path = FileHelpers.NormalizePath(ctx.MapPath(ctx.GetInput("file")), FileConstants.DefaultEncoding);
			} catch (System.Exception e) {
				throw new RSBException("file:readLine", FileHelpers.GetMessage(e));
			}
			string path_;
			string separator = "\n";
			StreamWrapper3 _fileContent = null;
			string encoding = "";
			
			try {
				path_ = fileService.GetFileName(path);
				_fileContent = (StreamWrapper3) fileService.Open(path, FileConstants.ReadMode, false);
				separator = ctx.GetInput ("separator");
				encoding = ctx.GetInput("encoding").ToUpper();
				
				byte[] chunk = new byte[1];
				byte[] lineChunk = new byte[0];

				int returnCode;
				int numLine = 1;

				// Reading stops only on -1; chunk holds exactly one byte, and each byte read is
				// appended to lineChunk.
				while ((returnCode = _fileContent.Read(chunk)) != -1) {
					lineChunk = joinChunks (lineChunk, chunk);
					int ret = findSeparator (lineChunk, separator);
					if (ret != -1) {
						ctx.SetOutput ("data", FileHelpers.DecodeBytes (read (lineChunk, ret), encoding));
						ctx.SetOutput("line", numLine.ToString ());
						ctx.PushItem ("File read.", "File data for " + path_);
						lineChunk = new byte[0];
						numLine ++;
					}
				}
				_fileContent.Close ();
				ctx.SetOutput ("data", FileHelpers.DecodeBytes (lineChunk, encoding));
				ctx.SetOutput("line", numLine.ToString ());
				ctx.PushItem ("File read.", "File data for " + path_);
			
			}	catch (IOException e) {
				throw new RSBException ("file:read", FileHelpers.GetMessage (e));
			}

		}
		
		
		/// <summary>
		/// Returns the length of b1 before a trailing sep, or -1 when b1 does not end with it; sep
		/// is always encoded as UTF-8, whatever the encoding input. For b1 'ab\n' (3 bytes) and sep
		/// '\n', one byte is compared from the end and 2 is returned; a b1 shorter than sep gives
		/// -1.
		/// </summary>
		private int findSeparator(byte[] b1, string sep) {
			//Search separator in b1
			Encoding enc = Encoding.GetEncoding ("UTF-8");
			byte[] b2 = enc.GetBytes(sep);
			int idx1 = -1, idx2 = 0;
			idx1 = b2.Length - 1;
			idx2 = b1.Length -1;
			while (idx1 >= 0 && idx2 >=0) {
				if ( b2[idx1] != b1[idx2]) {
				return -1;
				}
				idx1 --;
				idx2 --;
			}
			if (idx1 == -1) {
				return idx2 + 1;
			} else if (idx2 == -1) {
				return -1;
			} else return -1;
		}
		
		private byte[] joinChunks(byte[] b1,byte[] b2) {
			byte[] retByteArray = new byte[b1.Length+b2.Length];
			for (int i=0;i<b1.Length;i++) {
				retByteArray[i] = b1[i];
			}
			for (int i=0,j=b1.Length;j<retByteArray.Length;i++,j++) {
				retByteArray[j] = b2[i];
			}
			return retByteArray;
		}

		/// <summary>
		/// Copies the first idx bytes of b1, dropping the separator that findSeparator located.
		/// </summary>
		private byte[] read(byte[] b1,int idx) {
			byte[] retByteArray = new byte[idx];
			for (int i=0;i<retByteArray.Length;i++) {
				retByteArray[i] = b1[i];
			}
			return retByteArray;
		}
	}
}
