/*
 * Moves a file or a directory tree to a destination through the file service and pushes an item
 * for each moved file and subdirectory. Exec stores the context, service and force flag in
 * instance fields that moveFile and moveDir read, so these must be set before either helper runs.
 * A file moves in one MoveEntry call after the parent of its destination is ensured. A directory
 * is rebuilt entry by entry at the destination, and the emptied source is then deleted.
 */
using System;
using System.IO;
using FormulaEngine;

namespace MelmeTro.FileOps {
	public class Move : RSBOperation {
		public string Info() {
			string inf = "<rsb:info desc='Moves a file or directory to the path specified.'>" + FileHelpers.CommonInfo + FileHelpers.ForceInputInfo 
					+ "<input name=source desc='The source path to be moved.' required=true/>"
					+ "<input name=destination desc='The destination to be moved to.' required=true/>"
					+ "<output name=source desc='The full path of the source file.'/>"
					+ "<output name=destination desc='The full path of the destination file.'/></rsb:info>";
			return inf;
		}
		
		internal String sourcePath = null;
		internal bool sourceIsFile = false;
		internal bool force = false;
		internal RSBContext context = null;
		internal IFileService fileService=null;

		public void Exec(RSBContext ctx) {
			this.context = ctx;
			// Reset on each run, because it stays false unless the source turns out to be a file.
			this.sourceIsFile = false;
			this.force = DortaRo.GetAsBool(ctx.GetInput("force"));

			string from, to;
			try {
				from = FileHelpers.NormalizePath(ctx.MapPath(ctx.GetInput("source")), FileConstants.DefaultEncoding);
				to = FileHelpers.NormalizePath(ctx.MapPath(ctx.GetInput("destination")), FileConstants.DefaultEncoding);
			} catch (System.Exception e) {
				throw new RSBException("file:move", FileHelpers.GetMessage(e));
			}
			// The comparison uses normalized paths, so two spellings that normalize to the same
			// path are rejected too.
			if (from.Equals(to)) {
				FileHelpers.ThrowError("The source path must be different from the destination.");
			}

			this.fileService = (FileServiceRouter) ctx.GetService("file.service");
			IFileService fileService = this.fileService;

			sourcePath = from;
			try {
				if (!fileService.Exists(sourcePath, "")) {
					FileHelpers.ThrowError("The source \"" + sourcePath + "\" specified in file move does not exist.");
				} else if (fileService.GetEntryType(sourcePath, "").Equals("file")) {
					sourceIsFile = true;
				}
			} catch (IOException e) {
				throw new RSBException("file:move", FileHelpers.GetMessage(e));
			}
			if (sourceIsFile) {
				// The destination's parent is the text before its last separator, so out/a.txt
				// gives out; with no separator the whole destination is checked. When force is set
				// a missing parent is created with the 'f' flag, and otherwise the move is
				// refused.
				String p = to;
				int index = p.LastIndexOf(FileEntry2.DirectorySeparatorString());
				if (index != -1) {
					p = TextHelper.Slice(p, 0, index);
				}
				try {
					if (!fileService.Exists(p, "")) {
						if (force) {
							fileService.EnsureDirectory(p, "f");
						} else {
							FileHelpers.ThrowError("The destination directory \"" + p + "\" does not exist.");
						}
					}
					moveFile(sourcePath, to);
				} catch (IOException e) {
					IOException aux = e;
					FileHelpers.ThrowIOError(aux, "Unable to move file \"" + sourcePath + "\" to \"" + to
							+ "\". Error: " + FileHelpers.GetMessage(e) + ".");
				}
			} else {
				try {
					// A directory source may not be moved onto an existing file, and a missing
					// destination directory is created only when force is set.
					if (fileService.GetEntryType(to, "").Equals("file") && fileService.Exists(to, "")) {
						FileHelpers.ThrowError("The source specfied can be one or more files which cannot be moved to a single file.");
					}
					if (!fileService.Exists(to, "")) {
						if (force) {
							fileService.EnsureDirectory(to, "f");
						} else {
							FileHelpers.ThrowError("The destination directory \"" + to
									+ "\" does not exist.");
						}
					}
					moveDir(sourcePath, to);
				} catch (System.Exception e) {
					System.Exception aux = e;
					FileHelpers.ThrowIOError(aux, "Unable to move directory \"" + sourcePath + "\" to \""
							+ to + "\". Error: " + FileHelpers.GetMessage(e) + ".");
				}
			}
		}

		private void moveFile(String f, String to) {
			// force maps to the 'f' flag on MoveEntry.
			fileService.MoveEntry(f, to, force ? "f" : "");
			context.SetOutput("source", f);
			context.SetOutput("destination", to);
			context.PushItem(f, "File \"" + f + "\" was moved to \"" + to
					+ "\" on " + FileHelpers.GetCurrentTime() + ".");
		}

		private void moveDir(String d, String dest) {
			// The destination is ensured at each level before the source's entries are listed with
			// kind 'all'. Subdirectories recurse first and get their item after their contents,
			// files go through moveFile, and only then is the source deleted. The top-level
			// directory gets no item of its own.
			fileService.EnsureDirectory(dest, FileConstants.FileFlag);
			FileEntry[] l = fileService.ListEntries(d, "*", "all");
			for (int i = 0; i < l.Length; i++) {
				String destFile = dest + FileEntry2.DirectorySeparatorString() + l[i].Name;
				if (l[i].Kind.Equals("dir")) {
					moveDir(l[i].Path, destFile);
					context.SetOutput("source", l[i].Path);
					context.SetOutput("destination", destFile);
					context.PushItem(l[i].Path, "Directory \"" + l[i].Path + "\" was moved to \"" + destFile + "\" on " + FileHelpers.GetCurrentTime() + ".");
				} else if (l[i].Kind.Equals("file")) {
					moveFile(l[i].Path, destFile);
				}
			}
			fileService.DeleteEntry(d, "");
		}
	}
}
