using System;
using MelmeTro;
using MelmeTro.FileOps;
using QuadeRix;

namespace MelmeTro.FileOps
{
	/// <summary>
	/// Summary description for Move. Use this to MOVE FILES or DIRECTORIES.
	/// </summary>
	public class Move : RSBOperation
	{
		public string Info()
		{
			return @"<rsb:info desc='Moves a file or directory to the path specified.'>
<ns prefix='file' name='http://www.melmetro.example/ns?FileOps/2.0'/>
<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>
<input name=source desc='The source path to be moved.' required=true/>
<input name=destination desc='The destination to be moved to.' required=true/>
<output name=source desc='The full path of the source file.'/>
<output name=destination desc='The full path of the destination file.'/>
</rsb:info>";
		}

		internal string sourcePath = null;
		internal bool isSingleFile = false;
		internal bool forceCreate = false;
		internal RSBContext context = null;
		internal IFileService fileService = null;

		public void Exec(RSBContext context)
		{
			this.context = context;
			this.isSingleFile = false;

			string force = context.GetInput("force");
			this.forceCreate = Convert.ToBoolean(force);
			
			object source;
			object destination;
			try 
			{
				source = FileHelper.ReencodeText(context.MapPath(context.GetInput("source")), "utf-8");
				destination = FileHelper.ReencodeText(context.MapPath(context.GetInput("destination")), "utf-8");
			}
			catch(Exception wse)
			{
				throw new RSBException("file:move", FileHelper.GetErrorMessage(wse));
			}

			if((string)source == ((string)(destination)))
				FileHelper.ThrowError("The source path must be different from the destination.");

			RSBFileService fileServ = (RoutingFileService)context.GetService("file.service");
			this.fileService = fileServ as IFileService;
			this.sourcePath = source as String;
			try 
			{
				if(fileService.FileExists(sourcePath, ""))
				{
					if (fileService.GetFileType(sourcePath, "") == "file")
						this.isSingleFile = true;
				}
				else
					FileHelper.ThrowError("The source \"" + sourcePath + "\" specified in file move does not exist.");
			}
			catch (System.IO.IOException ioe)
			{
				throw new RSBException("file:move", FileHelper.GetErrorMessage(ioe));
			}

			if (isSingleFile == true)
			{
				string dir = (destination as String);
				int lastIndex = dir.LastIndexOf(FileInfoWrapper.d);
				if(lastIndex != -1)
					dir = dir.Substring(0, lastIndex);

				try 
				{
					if(!fileService.FileExists(dir, ""))
					{
						if(this.forceCreate == true)
							fileService.CreateDirectory(dir, "f");
						else
							FileHelper.ThrowError("The destination directory \"" + dir + "\" does not exist.");
					}
					myMoveFile(sourcePath, (string)destination);
				} 
				catch (System.IO.IOException ioe)
				{
					FileHelper.RethrowOrWrap(ioe, "Unable to move file \"" + sourcePath + "\" to \"" + destination +  "\". Error: " + FileHelper.GetErrorMessage(ioe) + ".");
				}
				
			}
			else
			{
				try 
				{
					if (fileService.GetFileType(destination as String, "") == "file" && fileService.FileExists((string)destination, ""))
						FileHelper.ThrowError("The source specfied can be one or more files which cannot be moved to a single file.");

					if(!fileService.FileExists(destination as String, ""))
					{
						if(this.forceCreate == true)
							fileService.CreateDirectory(destination as String, "f");	
						else
							FileHelper.ThrowError("The destination directory \"" + destination + "\" does not exist.");
					}
					myMoveDir(sourcePath, (string)destination);
				}
				catch(Exception wse)
				{
					FileHelper.RethrowOrWrap(wse, "Unable to move directory \"" + sourcePath + "\" to \"" + destination +  "\". Error: " + FileHelper.GetErrorMessage(wse) + ".");
				}
			}
		}

		private void myMoveFile(String srcName, String dstName)
		{
			fileService.MoveFile(srcName, dstName, (this.forceCreate == true) ? "f" : "");
			context.SetOutput("source", srcName);
			context.SetOutput("destination", dstName);
			context.PushItem(srcName,"File \"" + srcName + "\" was moved to \"" + dstName + "\" on " + FileHelper.GetTimestamp() + ".");
		}
		private void myMoveDir(String src, String dst)
		{
			fileService.CreateDirectory(dst, "f");
			RequestInfo[] entries = fileService.ListFiles(src, "*", "all");
			
			for(int i=0; i<entries.Length; i++)
			{
				String newDst = dst + FileInfoWrapper.d + entries[i].Address;

				if(entries[i].Method == "dir")
				{
					myMoveDir(entries[i].Username, newDst);
					context.SetOutput("source", entries[i].Username);
					context.SetOutput("destination", newDst);
					context.PushItem(entries[i].Username,"Directory \"" + entries[i].Username + "\" was moved to \"" + newDst + "\" on " + FileHelper.GetTimestamp() + ".");
				}
				else if(entries[i].Method == "file")
					myMoveFile(entries[i].Username, newDst);
			}

			fileService.DeleteFile(src, "");
		}

		internal static object LoadAssembly(string name, int key1, int key2)
		{
			return System.Reflection.Assembly.LoadWithPartialName(name);
		}

		internal static System.Reflection.Assembly LoadAssembly<T0>(T0 name, int key1, int key2) where T0 : class
		{
			return System.Reflection.Assembly.LoadWithPartialName((string)(object)name);
		}
	}
}
