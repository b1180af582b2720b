using System;
using MelmeTro;
using MelmeTro.FileOps;
using QuadeRix;

namespace MelmeTro.FileOps
{
	/// <summary>
	/// Summary description for ListDir, use this Operation to list the files and directories of a path.
	/// </summary>
	public class ListDir : RSBOperation, RSBCallback
	{
		RSBContext context = null;
		bool includeFile = true, includeDir = true, includeRecurse = false;
		string mask = "*";

		public string Info()
		{
			return @"<rsb:info desc='Lists the files and directories in the specified path.'>
			<ns prefix='file' name='http://www.melmetro.example/ns?FileOps/2.0'/>
			<input name='path' desc='The path whose directories and files will be listed.' default='.' required=true/>
			<input name='mask' desc='The pattern that will be used for filtering the result entries.' default='*'/>
			<input name='recurse' desc='To list entries recursively.' default='false' values='false,true'/>
			<input name='fileordir' desc='To list only files or directories.' default='all' values='all,files,dirs'/>
			<output name='fullname' desc='The full path of the file or directory in the current entry.'/>
			<output name='name' desc='The name of the file or directory in the current entry.'/>
			<output name='mtime' desc='The time at which the file or directory in the current entry was written to.'/>
			<output name='ctime' desc='The time at which the file or directory in the current entry was created.'/>
			<output name='atime' desc='The time at which the file or directory in the current entry was last read from or written to.'/>
			<output name='attributes' desc='A list of attributes of the file or directory in the current entry.'/>
			<output name='extension' desc='The extension of the entry.'/>
			<output name='size' desc='The size of the file in bytes.'/>
			<output name='isdir' desc='Whether the entry is a file or directory.'/>
 			</rsb:info>";
		}
		
		public void Exec(RSBContext context)
		{
			this.context = context;
			IFileService fileServ = (RoutingFileService)context.GetService("file.service");
			string filterDir;
			try
			{
				filterDir = FileHelper.ReencodeText(context.MapPath(context.GetInput("path")), "utf-8");
			}
			catch(Exception wse)
			{
				throw new RSBException("file:listDir", FileHelper.GetErrorMessage(wse));
			}

			string temp = context.GetInput("fileordir");
			if(temp == null) 
				temp = "";
			if(temp == "files")
			{
				this.includeDir = false;
			}
			else if(temp == "dirs")
			{
				this.includeFile = false;
			}

			this.mask = context.GetInput("mask");

			this.includeRecurse = Convert.ToBoolean(context.GetInput("recurse"));

			if(filterDir.IndexOf('*') != -1 || filterDir.IndexOf('?') != -1)
			{
				if(this.mask == null || this.mask == "*")
				{
					string path = context.GetInput("path");
					if(path.EndsWith(FileInfoWrapper.d)) 
						path = path.Substring(0, path.Length - 1);

					int i = path.LastIndexOf(FileInfoWrapper.d);
					if(i != -1) 
					{
						filterDir = context.MapPath(path.Substring(0, i));
						mask = path.Substring(i + 1);
					}
					else
					{
						FileHelper.ThrowError("Can't find parent path and mask");
					}
				}
				else
				{
					FileHelper.ThrowError("Mask cannot be repeated both as part of the source path and as an input attribute.");
				}
			}

			try 
			{
				if(!fileServ.FileExists(filterDir, ""))
					FileHelper.ThrowError("The source path \"" + filterDir + "\" specified does not exist.");
				else if(fileServ.GetFileType(filterDir, "") != "dir")
					FileHelper.ThrowError("The source path \"" + filterDir + "\" specified is not a valid directory.");

				HandleDir(filterDir, fileServ);
			} 
			catch (System.IO.IOException ioe)
			{
				FileHelper.RethrowOrWrap(ioe, "Unable to list directory \"" + filterDir + "\". Error: " + FileHelper.GetErrorMessage(ioe) + ".");
			}
		}

		public void FireItem(RSBItem item)
		{
		}
		

		private void HandleDir(string path, IFileService fileServ)
		{
			if(this.includeFile)
				ExecEntries(fileServ.ListFiles(path, mask, "file"));

			if(this.includeDir)
				ExecEntries(fileServ.ListFiles(path, mask, "dir"));

			if(this.includeRecurse)
			{
				RequestInfo[] dirs = fileServ.ListFiles(path, "*", "dir");

				if(dirs != null)
				{
					foreach(RequestInfo fileWalk in dirs)
						HandleDir(fileWalk.Username, fileServ);
				}
			}
		}

		private void ExecEntries(RequestInfo[] entries)
		{
			if(entries == null)
				return;

			for(int i=0; i<entries.Length; i++)
			{
				context.SetOutput("name", entries[i].Address);
				context.SetOutput("fullname", entries[i].Username);

				object ext = "";
				int j = entries[i].Address.LastIndexOf('.');
				if(j >= 0)
					ext = entries[i].Address.Substring(j);
				context.SetOutput("extension", (string)ext);
				
				context.SetOutput("ctime", entries[i].Query);
				context.SetOutput("atime", entries[i].Fragment);
				context.SetOutput("mtime", entries[i].Header);
				
				context.SetOutput("attributes", entries[i].Body);
				
				context.SetOutput("size", (entries[i].Method == "file") ? ("" + entries[i].StartTicks) : "0");
				context.SetOutput("isdir", (entries[i].Method == "dir") ? "true" : "false");
				context.SetOutput("rss:guid", entries[i].Username + "-" + entries[i].EndTicks);
				context.PushItem(entries[i].Username, entries[i].Address + ((entries[i].Method == "dir") ? " (directory)" : " (file)"));
			}
		}
	}
}
