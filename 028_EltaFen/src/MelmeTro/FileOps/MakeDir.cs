using System;
using MelmeTro;
using nsoftware.Sys.Internal.Public;
using System.IO;
using EltaFen;

namespace MelmeTro.FileOps
{
	/// <summary>
	/// Creates the directory specified by the path. 
	/// When successful, it will push an item that will contain 
	/// the full path and the creation date of the created directory.
	/// </summary>
	public class MakeDir : RSBOperation
	{ 
		public string Info() 
		{
			string info = 
				"<mirorel:info desc='Creates the directory specified by the path.'>" +
				"<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
				"<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>" +
				"<input name=path desc='The path of the directory to be created.' required=true/>" +
				"<output name=path desc='The directory created.'/>" +
				"<output name=cdate desc='The create date of the directory.'/>" + 
				"</mirorel:info>"; 

			return(info);
		}

		/// <summary>
		/// Creates the folder and pushes one item with its path and creation time; any failure
		/// surfaces as a RSBException.
		/// </summary>
		public void Exec(RSBContext ctx) 
		{
			IFileService rfs = (FileServiceRouter)ctx.GetService("file.service");
			string path;
			try
			{
				path = FileUtils.Transcode(ctx.MapPath(ctx.GetInput("path")), "utf-8");
			}
			catch (Exception e)
			{
				// Errors from mapping or transcoding the path are rethrown as RSBException so
				// callers see a single exception type.
				throw new RSBException("file:MakeDir", FileUtils.GetExceptionMessage(e));
			}

			string options = "";
			// Boolean.Parse accepts only "true" or "false" in any case; any other value, or null,
			// throws here before any folder is created.
			bool force = Boolean.Parse(ctx.GetInput("force"));
			if (force)
				options += "f";

			// An empty path is rejected before the service is called.
			if (path == null || path.Equals(""))
				FileUtils.ThrowError("Directory could not be created because invalid path was specified.");

			try
			{
				rfs.EnsureDirectory(path, options);
			}
			catch (IOException ioe)
			{
				string ems = FileUtils.GetExceptionMessage(ioe);
				FileUtils.ThrowError("Unable to create directory to \"" + path + "\". Error: " + ems + ".");
			}

			ctx.SetOutput("path", path);
			// The cdate output and the text of the pushed item each call GetLookupValue
			// separately.
			ctx.SetOutput("cdate", FileUtils.GetLookupValue());
			ctx.PushItem("Directory creation.", "Directory \"" + path + "\" was created on " + FileUtils.GetLookupValue() + ".");
		}
   }
}
