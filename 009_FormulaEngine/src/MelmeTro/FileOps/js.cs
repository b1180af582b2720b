/*
 * Implements the Copy, Create and Delete file operations, which work through the file.service that
 * the RSBContext supplies, plus the shared FileHelpers. Each Exec reads its inputs from the
 * context and maps each path. It re-encodes each path through FileHelpers.EncodeString with
 * FileConstants.DefaultEncoding. It then checks existence and kind through the service, does the
 * work, and reports results with SetOutput and PushItem. Copy and Delete walk directories with
 * ListFiles and call themselves recursively for sub-directories. Errors become RSBException,
 * mostly through FileHelpers.ThrowError and ThrowOrWrap.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using MelmeTro;

using FormulaEngine;

namespace MelmeTro.FileOps
{
	/// <summary>
	/// A file operation to be executed by a View or an Orchestration instance. This class inherits the base
	/// RSBOperation class, and implements the Exec method to execute the operation; and the Info method to return a description
	/// of the operation.
	/// </summary>
	
	public class Copy : RSBOperation
	{
		public String Info()
		{

			String info =
				"<rsb:info desc='Copies a file or directory to the path specified.'>" + 
				FileHelpers.NamespaceDeclaration +
				FileHelpers.ForceInputXml +
				"<input name=source desc='The name of the file to be copied.' required=true/>" +
				"<input name=destination desc='The name of the file after copying.' required=true/>" +
				"<input name=mask desc='The pattern that will be used to select the entries to be copied.' default='*'/>" +
				"<input name=recurse desc='Recursively copy files and directories. In this case the destination is assumed to be a directory.' values='false,true' defaul='false'/>" +
				"<output name=source desc='The full path of the source file.'/>" +
				"<output name=destination desc='The full path of the destination file.'/>" +
				"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			// Exec stores the context and service in fields because CopyFile and CopyDirectory
			// read them instead of taking parameters. SourceIsFile is reset so that a reused
			// instance does not carry over the previous run.
			Context = ctx;
			SourceIsFile = false;
			Force = DortaRo.GetAsBool(ctx.GetInput("force"));
			Recurse = DortaRo.GetAsBool(ctx.GetInput("recurse"));

			string source;
			string destination;

			try 
			{
				// Any failure to map or encode either path, including an unknown encoding name,
				// becomes an RSBException tagged file:copy.
				source = FileHelpers.EncodeString(ctx.MapPath(ctx.GetInput("source")), FileConstants.DefaultEncoding);
				destination = FileHelpers.EncodeString(ctx.MapPath(ctx.GetInput("destination")), FileConstants.DefaultEncoding);
			} 
			catch (Exception ex) 
			{
				throw new RSBException("file:copy", FileHelpers.GetErrorMessage(ex));
			}

			this.Mask = ctx.GetInput("mask");
		
			IFileService fileService = (FileServiceRouter)ctx.GetService("file.service");
			FileService = fileService;

			// The comparison runs after mapping and encoding and is ordinal. Inputs that map to
			// the same path are caught, but paths that differ only in case are not.
			if (source.Equals(destination))
			{
				FileHelpers.ThrowError("The source path must be different from the destination.");
			}

			//When the source path has wildcards, its last part is used as the mask
			//and the rest as the source directory. A mask input cannot be given as well.
			if ((source.IndexOf("*") != -1) || (source.IndexOf("?") != -1))
			{
				if (this.Mask == null || this.Mask.Equals("*"))
				{
					SourcePath = source;
					String fullPath = SourcePath;

					// With no separator present, SourcePath stays the whole wildcard string.
					int i = fullPath.LastIndexOf(FileEntry2.DirectorySeparatorString());
					if (i != -1)
					{
						SourcePath = TextHelper.Slice(fullPath, 0, i);
					}

					try 
					{
						this.Mask = fileService.GetFileName(source);
					} 
					catch (IOException) 
					{
						throw new RSBException("file:copy", "Could not get source mask");
					} 

				}
				else
				{
					FileHelpers.ThrowError("Mask cannot be repeated both as part of the source path and as an input attribute.");
				}
			}
			else
			{
				SourcePath = source;

				try 
				{
					// A plain source must exist. The IOException raised for a missing source, and
					// any IOException from the service, produce the same does-not-exist error.
					// SourceIsFile is set only when ReadFileText returns exactly file.
					if (fileService.FileExists(SourcePath, ""))
					{
						if (fileService.ReadFileText(SourcePath, "").Equals("file"))
						{
							SourceIsFile = true;
						}
					}
					else
					{
						throw new IOException();
					}
				} 
				catch (IOException)
				{
					FileHelpers.ThrowError("The source \"" + SourcePath + "\" specified in file copy does not exist.");
				} 
			}

			// A wildcard source never sets SourceIsFile, so it always takes the directory branch,
			// where the mask filters the files.
			if (SourceIsFile)
			{
				string directory = destination; 

				// The parent of the destination is checked, not the destination itself. For
				// out/a.txt the parent is out.
				int i = directory.LastIndexOf(FileEntry2.DirectorySeparatorString());
				if (i != -1)
				{
					directory = TextHelper.Slice(directory, 0, i);
				}

				//If the destination directory does not
				//exist, it should be created.
				try 
				{
					// If the parent is missing, Force calls DeleteFile on it with mode f before
					// copying. Without Force an error is raised and nothing is copied.
					if (!fileService.FileExists(directory, ""))
					{
						if (Force)
						{
							fileService.DeleteFile(directory, "f");
						}
						else
						{
							FileHelpers.ThrowError("The destination directory \"" + directory + "\" does not exist.");
						}
					}
					CopyFile(SourcePath, destination);
				}
				catch (IOException e) 
				{
					// An IOException from the service or from CopyFile is reported with both paths
					// and its own message.
					FileHelpers.ThrowOrWrap(e, "Unable to copy file \"" + SourcePath + "\" to \"" + destination + "\". Error: " + FileHelpers.GetErrorMessage(e) + ".");
				}
			}
			else
			{
				try 
				{
					// A destination that exists with kind file is refused here, because a
					// directory or wildcard source may hold many entries.
					if (fileService.ReadFileText(destination, "").Equals("file"))
					{
						//In this case the target is a file and we cannot copy
						//a set of files/directories into the same target file..
						if (fileService.FileExists(destination, ""))
						{
							FileHelpers.ThrowError("The source specfied can be one or more files which cannot be copied to a single file.");
						}
					}

					// Same rule as for a single file, but applied to the destination itself: Force
					// passes it to DeleteFile with mode f, and otherwise the copy stops.
					if (!fileService.FileExists(destination, ""))
					{
						if (Force)
						{
							fileService.DeleteFile(destination, "f");
						}
						else
						{
							FileHelpers.ThrowError("The destination directory \"" + destination + "\" does not exist.");
						}
					}

					CopyDirectory(SourcePath, destination);
				}
				catch (IOException e) 
				{
					FileHelpers.ThrowOrWrap(e, "Unable to copy directory \"" + SourcePath + "\" to \"" + destination + "\". Error: " + FileHelpers.GetErrorMessage(e) + ".");
				}
			}
		}

		
		private void CopyFile(String source, string destination)
		{
			// An existing destination file is replaced only when Force is set. Otherwise the
			// IOException reaches the catch in Exec and is reported as a failed copy.
			if (FileService.FileExists(destination, "") && FileService.ReadFileText(destination, "").Equals("file") && !Force)
			{
				throw new IOException("Cannot overwrite existing file " + destination);
			}

			FileService.WriteFile(source, destination, FileConstants.FileFlag);

			// The outputs are overwritten for each file, so after a directory copy they hold the
			// last entry copied, while PushItem records one item per file.
			Context.SetOutput("source", source);
			Context.SetOutput("destination", destination);
			Context.PushItem(source, "File \"" + source + "\" was copied to \"" + destination + "\" on " + FileHelpers.GetTimestamp() + ".");
		}

		private void CopyDirectory(string source, string destination)
		{
			// ListFiles is called with * and all, so files and directories arrive together and the
			// mask is applied here rather than by the service.
			FileEntry[] entries = FileService.ListFiles(source, "*", "all");

			for (int i = 0; i < entries.Length; i++)
			{
				FileEntry entry = entries[i];

				String target = RequestHelpers.CombinePath(destination, entry.Name);

				//Directory copy or a file copy
				if (entry.Kind.Equals("dir"))
				{
					// Only a target directory that does not exist yet is passed to DeleteFile with
					// mode f and reported. An existing one is merged into without output.
					if (!FileService.FileExists(target, ""))
					{
						FileService.DeleteFile(target, "f");
						Context.SetOutput("source", entry.Path);
						Context.SetOutput("destination", target);
						Context.PushItem(entry.Path, "Directory \"" + entry.Path + "\" was copied to \"" + target + "\" on " + FileHelpers.GetTimestamp() + ".");

					}

					//If recurse is true, the contents of the source also have
					//to be copied.
					if (Recurse)
					{
						// The same mask applies at every depth.
						CopyDirectory(entry.Path, target);
					}
				}
				else if (entry.Kind.Equals("file"))
				{
					// Files are copied only when the entry name matches the wildcard mask, ignoring
					// case. A null mask copies every file.
					if (this.Mask != null && !MatchesMask(entry.Name, this.Mask))
					{
						continue;
					}

					CopyFile(entry.Path, target);
				}
			}
		}

		private static bool MatchesMask(string name, string mask)
		{
			// The mask is escaped, then * becomes .* and ? becomes ., anchored at both ends. So
			// *.TXT matches a.txt but not a.txt.bak, and ?.log matches b.log but not ab.log.
			string pattern = "^" + Regex.Escape(mask).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		internal string SourcePath = null;
		internal string Mask = null;
		internal bool SourceIsFile = false;
		internal bool Force = false;
		internal bool Recurse = false;
		internal RSBContext Context = null;
		internal IFileService FileService = null;
	}
}

namespace FormulaEngine
{
	internal sealed class FileHelpers
	{
		public static string GetErrorMessage(Exception exception)
		{
			string message = exception.Message;
			string str = message;
			return str;
		}

		public static string GetTimestamp()
		{
			string str = FlexibleDateTime.Now().Format(SortableTimeFormat);
			return str;
		}

		public static void ThrowError(string message)
		{
			// The null component means the exception carries no operation tag, unlike the
			// file:copy style tags that some callers use.
			throw new RSBException((string)null, message);
		}

		public static void ThrowOrWrap(Exception exception, string message)
		{
			// An RSBException is rethrown as the same object with its own message. Any other
			// exception is replaced by a new one carrying the given message, without the original
			// attached.
			if (exception is RSBException) throw (RSBException)exception;
			throw new RSBException((string)null, message);
		}
		
		public static string EncodeString(string value, string encodingName)
		{
			// Round-trips the string through the named encoding. Characters the encoding cannot
			// represent come back as its replacement character, so under ASCII é becomes ?.
			Encoding encoding = Encoding.GetEncoding(encodingName);
			byte[] buffer = encoding.GetBytes(value);
			string str = DecodeBytes(buffer, encodingName);
			return str;
		}
		public static string DecodeBytes(byte[] bytes, string encodingName)
		{
			Encoding encoding = Encoding.GetEncoding(encodingName);
			string str = encoding.GetString(bytes);
			return str;
		}

		public static string Prefix = "rsb:file";
		public static string SortableTimeFormat = "s";
		public static string NamespaceDeclaration = "<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>";
		public static string ForceInputXml = "<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>";
	}
}

namespace MelmeTro.FileOps
{
	/// <summary>
	/// A file operation to be executed by a View or an Orchestration instance. This class inherits the base
	/// RSBOperation class, and implements the Exec method to execute the operation; and the Info method to return a description
	/// of the operation.
	/// </summary>
	public class Create : RSBOperation
	{
		public String Info()
		{
			String info =
				"<rsb:info desc='Creates a text file, and optionally writes to it.'>" +
				FileHelpers.NamespaceDeclaration +
				FileHelpers.ForceInputXml +
				"<input name=file desc='The name of the file to be created.' required=true/>" +
				"<input name=data desc='The data to be written in the file.' default=''/>" +
				"<input name=mode desc='The mode of writing - append or truncate.' values='truncate,append' default='truncate'/>" +
				"<input name=encoding desc='The encoding of the file. Default is UTF-8' default='UTF-8' />" +
				"<output name=file desc='The full path of the file created.'/>" +
				"<output name=cdate desc='The creation date of the file.'/>" +
				"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			string file;

			try {
				// Any failure to map or encode the path becomes an RSBException tagged file:create
				// before the service is used.
				file = FileHelpers.EncodeString(ctx.MapPath(ctx.GetInput("file")), FileConstants.DefaultEncoding);
			} catch (Exception ex) {
				throw new RSBException("file:create", FileHelpers.GetErrorMessage(ex));
			}

			RSBFileService fileService = (FileServiceRouter)ctx.GetService("file.service");

			string name;
			try 
			{
				name = fileService.GetFileName(file);
			} 
			catch (IOException e) 
			{
				throw new RSBException("file:create", FileHelpers.GetErrorMessage(e));
			} 

			this.force = DortaRo.GetAsBool(ctx.GetInput("force"));

			// A null, empty or . name from GetFileName is refused before anything is opened or
			// written.
			if (name == null || name.Equals("") || name.Equals(".")) {
				FileHelpers.ThrowError("The file name specified \"" + name + "\" is not a valid file name.");
			}

			string data = ctx.GetInput("data");
			string mode = ctx.GetInput("mode");
			string encoding = ctx.GetInput("encoding").ToUpper();

			if (mode == null) 
			{
				mode = "";
			}

			// Any mode other than truncate or append, including a missing one, leaves both flags
			// false.
			bool truncate = false;

			if (mode.Equals("truncate")) {
				truncate = true;
			}

			bool append = (mode.Equals("append")) ? true : false;

			// Letters are appended to FileConstants.WriteMode: append adds + and force adds f.
			// Append with force therefore gives WriteMode followed by +f.
			string fileMode = FileConstants.WriteMode;
			if (append) 
			{
				fileMode += '+';
			}
			if (this.force) 
			{
				fileMode += 'f';
			}

			try 
			{
				// The data is encoded before the file is opened, so an unknown encoding name fails
				// before OpenWrite is called. That error is not an IOException, so it bypasses the
				// catch below.
				byte[] bytes = Encoding.GetEncoding(encoding).GetBytes(data);

				// The cast to StreamWrapper3 gives access to its Write(byte[]) overload. Close is
				// reached only after Write returns.
				StreamWrapper3 stream = (StreamWrapper3)fileService.OpenWrite(file, fileMode, truncate);
				stream.Write(bytes);
				stream.Close();
			}
			catch (IOException E)
			{
				string e = FileHelpers.GetErrorMessage(E);
				FileHelpers.ThrowError("Unable to write data to \"" + file + "\". Error: " + e + ".");
			}

			ctx.SetOutput("file", file);
			// cdate is the time of this call, not a value read back from the file, and PushItem
			// takes its own timestamp afterwards.
			ctx.SetOutput("cdate", FileHelpers.GetTimestamp());
			ctx.PushItem("File creation.", "File \"" + file + "\" was created on " + FileHelpers.GetTimestamp() + ".");
		}

		private bool force = false;
	}

}

namespace MelmeTro.FileOps
{
	/// <summary>
	/// A file operation to be executed by a View or an Orchestration instance. This class inherits the base
	/// RSBOperation class, and implements the Exec method to execute the operation; and the Info method to return a description
	/// of the operation.
	/// </summary>
	public class Delete : RSBOperation
	{
		/// <summary>
		/// Context is kept so that DeleteDirectoryContents and DeleteEntries can fetch the file
		/// service and report each removal.
		/// </summary>
		internal RSBContext Context;

		public String Info()
		{
			String info =
				"<rsb:info desc='Deletes a file or directory.'>" + 
				FileHelpers.NamespaceDeclaration +
				"<input name=file desc='The name of the file or directory to be deleted.' required=true/>" +
				"<output name=file desc='The name of the file or directory that got deleted.'/>" +
				"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			Context = ctx;

			IFileService fileService = (FileServiceRouter)ctx.GetService("file.service");

			string path;

			try 
			{
				path = FileHelpers.EncodeString(ctx.MapPath(ctx.GetInput("file")), FileConstants.DefaultEncoding);
			} 
			catch (Exception ex) 
			{
				throw new RSBException("file:delete", FileHelpers.GetErrorMessage(ex));
			}

			string type = "";

			try 
			{
				if (!fileService.FileExists(path, "")) 
				{
					FileHelpers.ThrowError("The specified file or directory \"" + path + "\" could not be found.");
				} 

				type = fileService.ReadFileText(path, "");
			} 
			catch (IOException ex) 
			{
				throw new RSBException("file:delete", FileHelpers.GetErrorMessage(ex));
			} 

			// The kind read from ReadFileText picks the branch. A kind other than file or dir does
			// nothing and sets no output.
			if (type.Equals("file")) 
			{
				try 
				{
					// The removal goes through MoveFile with an empty destination, and an
					// IOException becomes a could-not-be-deleted error.
					fileService.MoveFile(path, "");

					ctx.SetOutput("file", path);
					ctx.PushItem("File delete.", "Deleted file \"" + path + "\".");
				} 
				catch (IOException) 
				{
					FileHelpers.ThrowError("The specified file \"" + path + "\" could not be deleted.");
				}
			}
			else if (type.Equals("dir")) 
			{
				// The contents are removed first, so the directory is already empty when MoveFile
				// is called on it.
				DeleteDirectoryContents(path);

				try 
				{
					fileService.MoveFile(path, "");
					ctx.SetOutput("file", path);
					ctx.PushItem("Directory delete", "Deleted directory \"" + path + "\".");
				} 
				catch (IOException) 
				{
					FileHelpers.ThrowError("The specified directory \"" + path + "\" could not be deleted.");
				}
			}
		}

		/// <summary>
		/// This function recursively deletes the contents of a directory. If the contents cannot be
		/// deleted, an exception is thrown to indicate the same.
		/// </summary>
		/// <param name="path">the source directory whose contents are deleted</param>
		private void DeleteDirectoryContents(string path)
		{
			IFileService fileService = (FileServiceRouter)this.Context.GetService("file.service");

			//For each file to be deleted, call
			//the file delete method
			try 
			{
				// The order is: files at this level, then each sub-directory's contents
				// depth-first, then the sub-directories themselves. For a/b/c.txt this removes
				// c.txt, then b, and finally a in Exec.
				DeleteEntries(fileService.ListFiles(path, "*", "file"));
				//For each directory to be deleted,
				//traverse all the sub-directories and delete
				//all of them
				FileEntry[] directories = fileService.ListFiles(path, "*", "dir");

				for (int i = 0; i < directories.Length; i++) 
				{
					FileEntry directory = directories[i];
					DeleteDirectoryContents(directory.Path);
				}

				// The directory list is fetched again after the recursive calls, and each entry in
				// it is passed to MoveFile.
				DeleteEntries(fileService.ListFiles(path, "*", "dir"));
			} 
			catch (IOException ex) 
			{
				throw new RSBException("file:delete", FileHelpers.GetErrorMessage(ex));
			} 
		}

		private void DeleteEntries(FileEntry[] entries)
		{
			IFileService fileService = (FileServiceRouter)this.Context.GetService("file.service");

			for (int i = 0; i < entries.Length; i++) 
			{
				FileEntry entry = entries[i];
				bool isDirectory = (entry.Kind.Equals("dir")) ? true : false;

				try 
				{
					fileService.MoveFile(entry.Path, "");

					// The file output is overwritten for each entry. After a directory delete, the
					// final SetOutput in Exec leaves it set to the top path.
					this.Context.SetOutput("file", entry.Path);
					this.Context.PushItem(entry.Path, "Deleted " + (isDirectory ? "directory \"" : "file \"")  + entry.Path + "\".");
				} 
				catch (IOException) 
				{
					FileHelpers.ThrowError("The specified directory \"" + entry.Path + "\" could not be deleted.");
				}
			}
		}
	}

}
