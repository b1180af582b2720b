/*
 * Creates a directory through the file service and pushes one item with the path and creation
 * time; the force input becomes the 'f' flag passed to EnsureDirectory.
 */
using System.IO;
using FormulaEngine;

namespace MelmeTro.FileOps {
	public class MakeDir : RSBOperation {
		public string Info() {
			string inf = "<rsb:info desc='Creates the directory specified by the path.'>" + FileHelpers.CommonInfo + FileHelpers.ForceInputInfo 
					+ "<input name=path desc='The path of the directory to be created.' required=true/>"
					+ "<output name=path desc='The directory created.'/>"
					+ "<output name=cdate desc='The create date of the directory.'/></rsb:info>";
			return inf;
		}

		public void Exec(RSBContext ctx) {
			IFileService fileService = (FileServiceRouter) ctx.GetService("file.service");

			string path;
			try {
				path = FileHelpers.NormalizePath(ctx.MapPath(ctx.GetInput("path")), FileConstants.DefaultEncoding);
			} catch (System.Exception e) {
				throw new RSBException("file:MakeDir", FileHelpers.GetMessage(e));
			}
			string flags = "";

			bool force = DortaRo.GetAsBool(ctx.GetInput("force"));

			if (force) {
				flags += "f";
			}
			// Normalization runs first, so this rejects a null or empty normalized path before the
			// service is called.
			if (path == null || path.Equals("")) {
				FileHelpers.ThrowError("Directory could not be created because invalid path was specified.");
			}
			try {
				fileService.EnsureDirectory(path, flags);
			} catch (IOException e) {
				FileHelpers.ThrowError("Unable to create directory to \"" + path + "\". Error: "
						+ FileHelpers.GetMessage(e) + ".");
			}
			ctx.SetOutput("path", path);
			// GetCurrentTime is called separately for the output and for the item text, so the two
			// times can differ.
			ctx.SetOutput("cdate", FileHelpers.GetCurrentTime());
			ctx.PushItem("Directory creation.", "Directory \"" + path
					+ "\" was created on " + FileHelpers.GetCurrentTime() + ".");
		}
	}
}
