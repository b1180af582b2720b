/*
 * Reads a whole file into memory and outputs it as one decoded string in a single pushed item.
 */
using System.IO;
using FormulaEngine;

namespace MelmeTro.FileOps {
	public class Read : RSBOperation {
		public string Info() {
			string inf = "<rsb:info desc='Reads a text file and pushes the data out.'>" + FileHelpers.CommonInfo 
					+ "<input name=file desc='The name of the file to read.' required=true/>"
					+ "<input name=encoding desc='The encoding of the file. Default is UTF-8' default='UTF-8' />"
					+ "<output name=data desc='The file data.'/></rsb:info>";
			return inf;
		}

		public void Exec(RSBContext ctx) {
			RSBFileService fileService = (FileServiceRouter) ctx.GetService ("file.service");
			string fileName;
			string path;
			byte[] data_chunk;
			string data;
			string encoding=null;
			try {
				path = FileHelpers.NormalizePath(ctx.MapPath(ctx.GetInput("file")),FileConstants.DefaultEncoding);
			} catch (System.Exception e) {
				throw new RSBException("file:read", FileHelpers.GetMessage(e));
			}
			data = "";
			data_chunk = new byte[0];

			try {
				fileName = fileService.GetFileName(path);
				encoding = ctx.GetInput("encoding").ToUpper();
				//Sets the read mode
				StreamWrapper3 fileContent = (StreamWrapper3) fileService.Open (path, FileConstants.ReadMode, false); 
				byte[] byteChunk = new byte[2046];
				int returnCode;
				// The file is read in 2046-byte chunks until Read returns -1, and each chunk adds
				// only the returnCode bytes actually read.
				while((returnCode = fileContent.Read (byteChunk))> -1){
					data_chunk = joinChunks(data_chunk,byteChunk,returnCode);
				}
				// Decoding runs once over the full byte array, so a multi-byte character split
				// across a chunk boundary still decodes whole; the encoding name is the
				// upper-cased encoding input.
				data=FileHelpers.DecodeBytes(data_chunk,encoding);
				fileContent.Close();
			} catch (IOException e) {
				throw new RSBException ("file:read", FileHelpers.GetMessage (e));
			}
		
			ctx.SetOutput("data",data);
			ctx.PushItem("File read.", "File data for "+fileName);
		}

		/// <summary>
		/// Builds a new array holding the existing bytes followed by the first returnValue bytes of
		/// toAdd, so 2046 existing plus 100 gives 2146; each call copies everything gathered so
		/// far.
		/// </summary>
		private byte[] joinChunks(byte[] baseArray, byte[] toAdd,int returnValue) {
			byte[] retByteArray = new byte[baseArray.Length+returnValue];
			for(int i = 0;i < baseArray.Length;i++) {
				retByteArray[i] = baseArray[i];
			}
			int i2 = baseArray.Length;
			for(int i = 0;i< returnValue;i++){
				retByteArray[i2] = toAdd[i];
				i2 ++;
			}
			return retByteArray;
		}
	}
}
