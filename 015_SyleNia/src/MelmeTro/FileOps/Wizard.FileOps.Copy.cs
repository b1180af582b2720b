/*
 * Copies a single file, or the contents of a directory, to a destination on the file service. Exec
 * runs first. It maps and decodes both paths and splits a wildcard source into a directory part
 * and a mask; otherwise it checks that the source exists. It then sends a plain-file source to
 * CopyFile and any other source to CopyDir. CopyFile and CopyDir read the fields that Exec sets
 * (ctx, file, mask, bForce, recursive), so they depend on Exec having run. Each copied file or
 * created directory is recorded with PushItem, and the source and destination outputs are
 * overwritten every time.
 */
using System;
using System.IO;
using shared30f;

namespace MelmeTro.FileOps
{
  public class Copy : RSBOperation
  {
	/// <summary>
	/// State for one Exec call. The source path has any wildcard segment stripped, and the mask
	/// filters file short names in CopyDir.
	/// </summary>
	internal string source = null;
	internal string mask = null;
	/// <summary>
	/// Set only when the source exists and its type is "file"; it selects the single-file branch in
	/// Exec.
	/// </summary>
	internal bool bRepeatMask = false;
	/// <summary>
	/// Also allows CopyFile to overwrite an existing destination file.
	/// </summary>
	internal bool bForce = false;
	internal bool recursive = false;
	internal RSBContext ctx = null;
	internal RSBFileService2 file = null;
		  
		// Display input and output fields.
		public string Info()
		{
			return
				"<rsb:info desc='Copies a file or directory to the path specified.'>" +
				"<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
				"<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>"+
				"<input name=source desc='The name of the file to be copied.' required=true/>" +
				"<input name=destination desc='The name of the file after copying.' required=true/>" +
				"<input name=mask desc='The pattern that will be used to select the entries to be copied.' default='*'/>" +
				"<input name=recurse desc='Recursively copy files and directories. In this case the destination is assumed to be a directory.' values='false,true' defaul='false'/>" +
				"<output name=source desc='The full path of the source file.'/>"+
				"<output name=destination desc='The full path of the destination file.'/>"+
				"</rsb:info>";
		}

		// Entry point.
		public void Exec(RSBContext ctx) 
		{
	        this.ctx = ctx;
			bRepeatMask = false;
			// Both flags take false as their default value.
			bForce = ConvertUtil.Convert(ctx.GetInput("force"), false);
			recursive = ConvertUtil.Convert(ctx.GetInput("recurse"), false);

			string src;
			string dest;
			try {
				// Any failure while mapping or decoding either path is rethrown as a file:copy
				// error.
				src = RSBUtil.Decode(ctx.MapPath(ctx.GetInput("source")), "utf-8");
				dest = RSBUtil.Decode(ctx.MapPath(ctx.GetInput("destination")), "utf-8");
			}
			catch (Exception e)
			{
				throw new RSBException("file:copy", RSBUtil.GetError(e));
			}

			mask = ctx.GetInput("mask");
			RSBFileService service = (RSBFileService) ctx.GetService("file.service");
			// The `as` cast leaves file null if the service is not an RSBFileService2.
			this.file = service as RSBFileService2;

			// This is a plain string comparison of the mapped, decoded paths.
			if (src == dest) 
				RSBUtil.Error("The source path must be different from the destination.");

			// First, we cleanse the source by removing or extracting filters out of the source path 
            if ((src.IndexOf('*') > -1) || (src.IndexOf('?') > -1))
			{
				// A wildcard in the source already supplies the mask, so an explicit mask input
				// other than "*" is rejected.
				if ((mask != null) && (mask != "*"))
					RSBUtil.Error("Mask cannot be repeated both as part of the source path and as an input attribute.");

				// filter used as part of source path
				source = src;
				// Everything before the last separator becomes the directory to list. With no
				// separator, the whole pattern stays as the source.
				int i = source.LastIndexOf(FileObject.Separator);
				if (i != -1)
					source = source.Substring(0, i);
				
				try 
				{
					mask = file.GetFileName(src);
				}
				catch (IOException) 
				{
					throw new RSBException("file:copy", "Could not get source mask");
				}
			}
			else 
			{
				// no filter in source
				// check if file exists or is a directory
				source = src;
				try 
				{
					// A missing source raises IOException so that it ends up in the same "does not
					// exist" error as a failing file-service call.
					if (file.Exists(source, ""))
					{
						if (file.GetType(source, "") == "file")
							bRepeatMask = true;
					}
					else 
					{
						throw new IOException();
					}
				}
				catch (IOException) 
				{
					RSBUtil.Error("The source \"" + source + "\" specified in file copy does not exist.");
				}
			}
			
			// These are the actual copies.
			// After the path destination is created, the copy operation either happens for single file,
			// or on multiple directories.
			if (bRepeatMask) 
			{
				// The parent directory of the destination is the part before its last separator.
				// It is created with force, or reported missing without force.
				string s = dest;

				int i = s.LastIndexOf(FileObject.Separator);

				if (i != -1) s = s.Substring(0, i);
				
				try 
				{
					if (! file.Exists(s, ""))
					{
						if (bForce)
							file.CreateDirectory(s, "f");
						else 
							RSBUtil.Error("The destination directory \"" + s + "\" does not exist.");
					}
					
					// The full destination path, including the file name, is passed on.
					CopyFile(source, dest);		
				}
                catch (IOException ioe)
				{
					RSBUtil.Rethrow(ioe, "Unable to copy file \"" + source + "\" to \"" + dest +
						                   "\". Error: " + RSBUtil.GetError(ioe) + ".");
				}
			}
			else
			{
				try 
				{
					// Several files cannot go into one existing file, so the destination must be a
					// directory here.
					if ((file.GetType(dest, "") == "file") && (file.Exists(dest, "")))
						RSBUtil.Error("The source specfied can be one or more files which cannot be copied to a single file.");

					if (! file.Exists(dest, ""))
					{
						if (bForce)
							file.CreateDirectory(dest, "f");
						else 
							RSBUtil.Error("The destination directory \"" + dest + "\" does not exist.");
					}

					// This branch also handles a wildcard source, which copies the matching files
					// from the stripped directory.
					CopyDir(source, dest);		
				}
				catch (IOException ioe)
				{
					RSBUtil.Rethrow(ioe, "Unable to copy directory \"" + source + "\" to \"" + dest +
						                   "\". Error: " + RSBUtil.GetError(ioe) + ".");
				}
			}
		}

		// Copy a file to a different location.
		private void CopyFile(string source, string dest) 
		{
			// An existing destination file is kept unless force is set, and the resulting
			// IOException becomes the "Unable to copy file" error in Exec.
			if ((file.Exists(dest, "")) && (file.GetType(dest, "") == "file") && (! bForce))
				throw new IOException("Cannot overwrite existing file " + dest);
			
			file.Copy(source, dest, "f");

			// Outputs are reset on each call, so after a directory copy they hold the last file or
			// directory handled.
			ctx.SetOutput("source", source);
			ctx.SetOutput("destination", dest);
			ctx.PushItem(source, "File \"" + source + "\" was copied to \"" + dest + "\" on " + RSBUtil.Now() + ".");
		}

		// Copy a directory.
		private void CopyDir(string source, string dest) 
		{
			// All entries are listed. The mask is applied to files only, never to directories.
			RSBEntry[] entries = file.GetEntries(source, "*", "all");

			for (int i = 0; i < entries.Length; i++) 
			{
				RSBEntry entry = entries[i];
				// Each entry keeps its short name under the destination. For example, an entry
				// with short name a.txt goes to dest combined with a.txt.
				string target = PathUtil.Combine(dest, entry.shortname);

				if (entry.type == "dir") 
				{
					// A directory that already exists is not reported, but it is still descended
					// into when recursing.
					if (! file.Exists(target, "")) 
					{
						file.CreateDirectory(target, "f");
						ctx.SetOutput("source", entry.name);
						ctx.SetOutput("destination", target);
						ctx.PushItem(entry.name, "Directory \"" + entry.name + "\" was copied to \"" + target + "\" on " + RSBUtil.Now() + ".");
					}

					// Without recurse, a subdirectory is created empty and its contents are
					// skipped.
					if (recursive)
						CopyDir(entry.name, target);
				}
				else if (entry.type == "file") 
				{
					// A null mask copies every file.
					if ((mask == null) || PathUtil.MatchMask(entry.shortname, mask))
						CopyFile(entry.name, target);
				}
			}
		}
	}
}
