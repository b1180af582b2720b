/*
 * Operation that writes string data to a file through the context's "file.service" and reports the
 * path and a creation date. Exec maps and transcodes the input path, then asks the service for the
 * file name and rejects unusable names. It builds an open-options string from the mode and force
 * inputs and encodes the data with the named encoding. The bytes are written in one call before
 * the outputs and a log item are set.
 */
using System;
using System.IO;
using System.Data;
using System.Text;

using MelmeTro;
using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.FileOps
{
	public class Create : RSBOperation
	{
		/// <summary>
		/// Set from the force input on each Exec call; when true it adds "f" to the open options.
		/// </summary>
		private bool _force = false;

		public string Info()
		{
			string info = "<rsb:info desc='Creates a text file, and optionally writes to it.'>" +
				"<ns prefix='file' name='http://www.fileops-vendor.example/ns?FileOps/2.0'/>" +
				"<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>" +
				"<input name=file desc='The name of the file to be created.' required=true/>" +
				"<input name=data desc='The data to be written in the file.' default=''/>" +
				"<input name=mode desc='The mode of writing.' values='truncate,append' default='truncate'/>" + 
				"<input name=encoding desc='The encoding of the file.' default='UTF-8' />" + 
				"<output name=file desc='The full path of the file created.'/>" + 
				"<output name=cdate desc='The creation date of the file.'/>" + 
				"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			//Get the filename to be created.
			string path;

			try {
				path = FileUtils.Transcode(ctx.MapPath(ctx.GetInput("file")), "utf-8");
			}
			catch(Exception e)
			{
				throw new RSBException("file:create", FileUtils.GetExceptionMessage(e));
			}

			RSBFileService fs = (FileServiceRouter)ctx.GetService("file.service");
			string fileName;
			try {
				fileName = fs.GetFileName(path);
			}
			catch(System.IO.IOException e)
			{
				throw new RSBException("file:create", FileUtils.GetExceptionMessage(e));
			}

			//Get data
			_force = ListFormatters.TryGetBool(ctx.GetInput("force"), 59, '{');
			// A name counts as valid only if it is non-null, non-empty and not ".".
			bool x = fileName != null && !String.Equals(fileName, "", StringComparison.Ordinal) && !String.Equals(fileName, ".", StringComparison.Ordinal);

			if (!x) {
				FileUtils.ThrowError(String.Concat("The file name specified \"", fileName, "\" is not a valid file name."));
			}

			string data = ctx.GetInput("data");
			string mode = ctx.GetInput("mode");
			string encode = LockHolder.NormalizeAlgorithm(ctx.GetInput("encoding"), 45, 'u');

			// A missing mode becomes "", which matches neither branch, so the file opens with
			// plain "w" and truncate false.
			if (mode == null)
				mode = "";
				
			//Define the options for opening the file.
			bool truncate = false;
			if (String.Equals(mode, "truncate", StringComparison.Ordinal))
				truncate = true;

			bool append = String.Equals(mode, "append", StringComparison.Ordinal);
			// Example: mode "append" with force true gives "w+f", while mode "truncate" with force
			// false gives "w" and truncate true.
			string options = "w";

			if (append == true)
				options = string.Concat(options, "+");

			if (_force == true)
				options = string.Concat(options, "f");

			//Convert the data into a byte buffer and write it
			try {
				// An unknown encoding name makes GetEncoding throw ArgumentException, which the
				// IOException handler below does not catch.
				byte[] buf = Encoding.GetEncoding(encode)
				.GetBytes(data);

				//Open and write the file.
				StreamAdapter2 fe = (StreamAdapter2)fs.OpenWrite(path, options, truncate);
				fe.Write(buf);
				fe.Close();
			}
			catch(System.IO.IOException e)
			{
				string s = FileUtils.GetExceptionMessage(e);
				FileUtils.ThrowError(String.Concat("Unable to write data to \"", path, "\". Error: ", s, "."));
			}

			ctx.SetOutput("file", path);
			ctx.SetOutput("cdate", FileUtils.GetLookupValue());
			ctx.PushItem("File creation.", "File \"" + path + "\" was created on " + FileUtils.GetLookupValue() + ".");
		}
	}
}
