/*
 * Writes the data input as text to a mapped file, then reports its path and a date. The path is
 * mapped and transcoded to UTF-8, and its file name is checked, before the data is encoded with
 * the requested encoding and written through the file service. The mode and force inputs become a
 * mode string and a truncate flag for OpenWrite.
 */
using System;
using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.FileOps
{
	///<summary>
	/// Creates a text file on the server.
	///</summary>
	public class Write : RSBOperation
	{
		/// <summary>
		///  Information node.
		/// </summary>
		public string Info()
		{
			string info = "<rsb:info desc='Write encoded data to a file.'>" +
				"<ns prefix='file' name='http://www.fileops.example/ns?FileOps/2.0'/>" +
				"<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>" +
				"<input name=file desc='The name of the file.' required=true/>" +
				"<input name=data desc='The data to be written to the file.' required=true/>" +
				"<input name=mode desc='The mode of writing.' values='truncate,append' default='truncate'/>" +
				"<input name=encoding desc='The encoding of the file. If none is specified the default encoding of the platform is used.' def='UTF-8'/>" +
				"<output name=file desc='The full path of the file written to.'/>" +
				"<output name=cdate desc='The modified date of the file.'/>" +
				"</rsb:info>";

			return info;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
			RSBFileService fileService = (FileServiceRouter)ctx.GetService("file.service");

			String FilePath;
			try
			{
				FilePath = FileUtils.Transcode(ctx.MapPath(ctx.GetInput("file")), "utf-8");
			}
			catch (System.Exception exp)
			{
				throw new RSBException("file:write", FileUtils.GetExceptionMessage(exp));
			}

			String FileName;
			try
			{
				FileName = fileService.GetFileName(FilePath);
			}
			catch (System.IO.IOException exp)
			{
				throw new RSBException("file:write", FileUtils.GetExceptionMessage(exp));
			}

			// A missing mode counts as empty, which sets neither truncate nor append.
			String mode = ctx.GetInput("mode");
			if (mode == null)
			{
				mode = "";
			}

			Boolean truncate = false;
			if (mode.Equals("truncate"))
			{
				truncate = true;
			}

			Boolean append = (mode.Equals("append")) ? true : false;

			Boolean force = BeldeVio.ListFormatters.TryGetBool(ctx.GetInput("force"));

			String data = ctx.GetInput("data");
			String encoding = LockHolder.NormalizeAlgorithm(ctx.GetInput("encoding"));

			// The mode string starts as w, gains + for append and f for force; mode=append with
			// force true gives w+f and truncate false, while mode=truncate with force false gives
			// w and truncate true.
			String modes = "w";
			if (append)
			{
				modes = modes + "+";
			}

			if (force)
			{
				modes = modes + "f";
			}

			// Null, empty or dot names are rejected through FileUtils.ThrowError before anything
			// is opened.
			if (FileName == null || FileName.Equals("") || FileName.Equals("."))
			{
				FileUtils.ThrowError("The file name specified \"" + FileName + "\" is not a valid file name.");
			}

			StreamAdapter2 writer = null;
			try
			{
				// Encoding happens inside the try, but only IOException is converted by
				// ThrowRsbError here.
				byte[] buffer = ConnectException.GetEncoding(encoding).GetBytes(data);

				writer = (StreamAdapter2)fileService.OpenWrite(FilePath, modes, truncate);
				writer.Write(buffer);
				writer.Close();
			}
			catch (System.IO.IOException exp)
			{
				FileUtils.ThrowRsbError(exp, "Unable to write data to \"" + FilePath +
					"\". Error: " + FileUtils.GetExceptionMessage(exp) + ".");
			}

			ctx.SetOutput("file", FilePath);
			// GetLookupValue is called twice, once for cdate and once for the message.
			ctx.SetOutput("cdate", FileUtils.GetLookupValue());
			ctx.PushItem("File write.", "File \"" + FilePath + "\" was created on " +
				FileUtils.GetLookupValue() + ".");
		}
	}
}
