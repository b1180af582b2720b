/*
 * Operation that deletes a file, or a directory with everything under it, through the context's
 * "file.service". Exec stores the context in _ctx, which DeleteDirectory and DeleteEntries read,
 * so those helpers may only run after Exec has set it. Exec checks that the path exists and reads
 * its entry kind. For "dir" it empties the tree depth-first before deleting the directory itself.
 * A kind other than "file" or "dir" deletes nothing and sets no output.
 */
using System;
using System.IO;

using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.FileOps
{
	public class Delete : RSBOperation
	{
		/// <summary>
		/// Shared context for the recursive helpers; it holds the context of the most recent Exec
		/// call.
		/// </summary>
		internal RSBContext _ctx;

		public string Info()
		{
			string info = "<rsb:info desc='Deletes a file or directory.'>" +
				"<ns prefix='file' name='http://www.fileops-vendor.example/ns?FileOps/2.0'/>" +
				"<input name=file desc='The name of the file or directory to be deleted.' required=true/>" +
				"<output name=file desc='The name of the file or directory that got deleted.'/>" +
				"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			_ctx = ctx;

			IFileService fs = (FileServiceRouter)ctx.GetService("file.service");
			string path;

			try {
				path = FileUtils.Transcode(ctx.MapPath(ctx.GetInput("file")), "utf-8");
			}
			catch(Exception e)
			{
				throw new RSBException("file:delete", FileUtils.GetExceptionMessage(e));
			}

			string FileType = "";

			try {
				//Check to see if the file exists.
				if (fs.Exists(path, "") == false) {
					FileUtils.ThrowError(String.Concat("The specified file or directory \"", path, "\" could not be found."));
				}

				//Get the type of object to delete
				FileType = fs.GetEntryKind(path, "");
			}
			catch (IOException e)
			{
				throw new RSBException("file:delete", FileUtils.GetExceptionMessage(e));
			}

			//Delete the file or directory.
			if (String.Equals(FileType, "file", StringComparison.Ordinal)) {
				try {
					fs.DeleteEntry(path, "");

					ctx.SetOutput("file", path);
					ctx.PushItem("File delete.", "Deleted file \"" + path + "\".");
				}
				catch (System.IO.IOException)
				{
					FileUtils.ThrowError(String.Concat("The specified file \"", path, "\" could not be deleted."));
				}

			}
			else if (String.Equals(FileType, "dir", StringComparison.Ordinal) == true)
			{
				//Delete the directory.
				DeleteDirectory(path);

				try {
					fs.DeleteEntry(path, "");
					ctx.SetOutput("file", path);
					ctx.PushItem("Directory delete", "Deleted directory \"" + path + "\".");
				}
				catch (System.IO.IOException)
				{
					FileUtils.ThrowError("The specified directory \"" + path + "\" could not be deleted.");
				}
			}
		}

		private void DeleteDirectory(string path)
		{
			IFileService fs = (FileServiceRouter)_ctx.GetService("file.service");

			try {
				//First delete the file items in the directory.
				DeleteEntries(fs.ListEntries(path, "*", "file"));
				
				//Delete the directories recursively.
				RequestInfo[] directories = fs.ListEntries(path, "*", "dir");
				// Each subdirectory is emptied recursively before this level lists directories
				// again and deletes them, so a directory is empty when its own delete runs.
				for(int i = 0; i < directories.Length; i++)
				{
					RequestInfo d = directories[i];
					DeleteDirectory(d.Name);
				}
				
				DeleteEntries(fs.ListEntries(path, "*", "dir"));
			}
			catch (IOException e)
			{
				throw new RSBException("file:delete", FileUtils.GetExceptionMessage(e));
			}
		}

		private void DeleteEntries(RequestInfo[] entries)
		{
			IFileService fs = (FileServiceRouter)_ctx.GetService("file.service");

			for(int i = 0; i < entries.Length; i++)
			{
				RequestInfo item = entries[i];
				// The kind comes from the entry's Url compared to "dir" and only changes the
				// wording of the log item pushed below.
				bool isDirectory = String.Equals(item.Url, "dir", StringComparison.Ordinal);
				
				try {
					fs.DeleteEntry(item.Name, "");
					_ctx.SetOutput("file", item.Name);
					_ctx.PushItem(item.Name, "Deleted " + (isDirectory == true? "directory \"" : "file \"") + item.Name + "\".");
				}
				catch (IOException)
				{
					FileUtils.ThrowError(String.Concat("The specified directory \"", item.Name, "\" could not be deleted."));
				}
			}
		}
	}
}
