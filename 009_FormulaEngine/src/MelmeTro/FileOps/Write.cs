/*
 * Writes the data input to a file in the chosen encoding and pushes one item with the path and the
 * current time. Exec resolves the path, derives the open flags from mode and force, and checks the
 * file name. It then encodes the data and writes the bytes in a single call.
 */
using FormulaEngine;

namespace MelmeTro.FileOps {
	public class Write : RSBOperation {
		public string Info() {
			string inf = "<rsb:info desc='Write encoded data to a file.'>" + FileHelpers.CommonInfo + FileHelpers.ForceInputInfo 
					+ "<input name=file desc='The name of the file.' required=true/>"
					+ "<input name=data desc='The data to be written to the file.' required=true/>"
					+ "<input name=mode desc='The mode of writing.' values='truncate,append' default='truncate'/>"
					+ "<input name=encoding desc='The encoding of the file. If none is specified the default encoding of the platform is used.' default='UTF-8'/>"
					+ "<output name=file desc='The full path of the file written to.'/>"
					+ "<output name=cdate desc='The modified date of the file.'/></rsb:info>";
			return inf;
		}

		public void Exec(RSBContext ctx) {
			RSBFileService fileService = (FileServiceRouter) ctx.GetService ("file.service");
			string path;
			try {
				path = FileHelpers.NormalizePath(ctx.MapPath(ctx.GetInput("file")),FileConstants.DefaultEncoding);
			} catch(System.Exception e) {
				throw new RSBException("file:write",FileHelpers.GetMessage(e));
			}
			string fileName;
			try {
				fileName = fileService.GetFileName(path);
			} catch (System.IO.IOException e) {
				throw new RSBException("file:write",FileHelpers.GetMessage(e));
			}

			string mode = ctx.GetInput("mode");
			if (mode == null)  mode = "";
			bool truncate=false;
			// Only 'truncate' sets the truncate argument and only 'append' adds AppendMode; a
			// missing or other mode opens with WriteMode alone and no truncation.
			if (mode.Equals("truncate")) {
				truncate = true;
			}
			bool append = mode.Equals("append");
			
			bool force = DortaRo.GetAsBool (ctx.GetInput("force"));
			
			string data = ctx.GetInput("data");
			
			// The encoding input is optional; a missing value falls back to UTF-8.
			string encoding = ctx.GetInput ("encoding");
			if (encoding == null) encoding = "UTF-8";
			encoding = encoding.ToUpper();

			string fileModes=FileConstants.WriteMode;
			if (append) {
				fileModes += FileConstants.AppendMode;
			}
			// force adds FileFlag to the open modes.
			if (force) {
				fileModes += FileConstants.FileFlag;
			}
			// The name from GetFileName must be non-empty and not '.', which rejects paths that
			// name no file.
			if (fileName == null || fileName.Equals("") || fileName.Equals(".")) {
				FileHelpers.ThrowError("The file name specified \"" + fileName + "\" is not a valid file name.");
			}
			try {
				// The whole data string is encoded before the file is opened; an IOException from
				// opening or writing goes through ThrowIOError with the path.
				byte[] b = System.Text.Encoding.GetEncoding (encoding).GetBytes (data);
				StreamWrapper3 fileContent = (StreamWrapper3) fileService.OpenWrite(path, fileModes, truncate);
				fileContent.Write(b);
				fileContent.Close();
			} catch (System.IO.IOException e) {
				System.IO.IOException err = e;
				FileHelpers.ThrowIOError(err,"Unable to write data to \"" + path + "\". Error: "+FileHelpers.GetMessage(e)+ ".");
			}
			
			ctx.SetOutput("file",path);
			ctx.SetOutput("cdate",FileHelpers.GetCurrentTime());
			ctx.PushItem("File write.","File \""+path+"\" was created on "+FileHelpers.GetCurrentTime()+".");
		}
	}
}
