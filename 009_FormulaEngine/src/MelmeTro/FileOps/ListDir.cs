/*
 * Lists files and directories under a path as a stream of items, one per entry. Exec resolves the
 * inputs into instance fields (context, file and directory switches, recursion flag, mask) and
 * checks through the file service that the path is an existing directory. It then calls listDir,
 * which may recurse and passes each batch of entries to makeItem. makeItem pushes each entry
 * through the stored context, so Exec must set _ctx before any listing starts.
 */
using System;
using System.IO;

using MelmeTro;
using FormulaEngine;

namespace MelmeTro.FileOps {
	public class ListDir : RSBOperation, RSBCallback {
		public string Info() {
			string inf = "<rsb:info desc='Lists the files and directories in the specified path.'>" + FileHelpers.CommonInfo
				+ "<input name='path' desc='The path whose directories and files will be listed.' default='.' required=true/>"
				+ "<input name='mask' desc='The pattern that will be used for filtering the result entries.' default='*'/>"
				+ "<input name='recurse' desc='To list entries recursively.' default='false' values='false,true'/>"
				+ "<input name='fileordir' desc='To list only files or directories.' default='all' values='all,files,dirs'/>"
				+ "<output name='fullname' desc='The full path of the file or directory in the current entry.'/>"
				+ "<output name='name' desc='The name of the file or directory in the current entry.'/>"
				+ "<output name='mtime' desc='The time at which the file or directory in the current entry was written to.'/>"
				+ "<output name='ctime' desc='The time at which the file or directory in the current entry was created.'/>"
				+ "<output name='atime' desc='The time at which the file or directory in the current entry was last read from or written to.'/>"
				+ "<output name='attributes' desc='A list of attributes of the file or directory in the current entry.'/>"
				+ "<output name='extension' desc='The extension of the entry.'/>"
				+ "<output name='size' desc='The size of the file in bytes.'/>"
				+ "<output name='isdir' desc='Whether the entry is a file or directory.'/></rsb:info>";
			return inf;
		}

		public void Exec(RSBContext ctx) {
			_ctx = ctx;
			IFileService fileService = (FileServiceRouter) ctx.GetService("file.service");

			string path;
			string tmpPath;
			try {
				path = FileHelpers.NormalizePath(ctx.MapPath(ctx.GetInput("path")), FileConstants.DefaultEncoding);
			} catch (Exception e) {
				throw new RSBException("file:listDir", FileHelpers.GetMessage(e));
			}
			string fod = ctx.GetInput("fileordir");
			// fileordir 'files' switches directories off and 'dirs' switches files off; null,
			// 'all' or any other value leaves both on.
			if (fod == null) fod = "";
			if (fod.Equals("files")) {
				_dirs = false;
			} else if (fod.Equals("dirs")) {
				_files = false;
			}
			mask = ctx.GetInput("mask");
			_recurse = DortaRo.GetAsBool(ctx.GetInput("recurse"));
			if (path.IndexOf("*") != -1 || path.IndexOf("?") != -1) {
				if (mask != null && !mask.Equals("*")) {
					FileHelpers.ThrowError("Mask cannot be repeated both as part of the source path and as an input attribute.");
				}
				tmpPath = ctx.GetInput("path");
				if (tmpPath.EndsWith(FileEntry2.DirectorySeparatorString())) {
					tmpPath = TextHelper.Slice(tmpPath, 0, tmpPath.Length - 1);
				}
				int lastSlash = tmpPath.LastIndexOf(FileEntry2.DirectorySeparatorString());
				if (lastSlash != -1) {
					path = ctx.MapPath(TextHelper.Slice(tmpPath, 0, lastSlash));
					// The slice keeps only the text after the last separator.
					mask = TextHelper.Slice(tmpPath, lastSlash + FileEntry2.DirectorySeparatorString().Length, tmpPath.Length);
				} else {
					FileHelpers.ThrowError("Can't find parent path and mask");
				}
			}
			// Existence is checked before type so that the two failures give distinct messages; an
			// IOException from the checks or the listing goes through FileHelpers.ThrowIOError
			// with the path in the message.
			try {
				if (!fileService.Exists(path, "")) {
					FileHelpers.ThrowError("The source path \"" + path + "\" specified does not exist.");
				} else if (!fileService.GetEntryType(path, "").Equals(FileConstants.DirectoryKind)) {
					FileHelpers.ThrowError("The source path \"" + path + "\" specified is not a valid directory.");
				}
				listDir(path, fileService);
			} catch (IOException e) {
				FileHelpers.ThrowIOError(e, "Unable to list directory \"" + path + "\". Error: "
						+ FileHelpers.GetMessage(e) + ".");
			}
		}

		public void FireItem(RSBItem item) {
		}

		/// <summary>
		/// In each directory, files are emitted before directories, both filtered by mask.
		/// Recursion then lists subdirectories with mask '*', so the mask filters output but not
		/// which directories are walked.
		/// </summary>
		private void listDir(string s, IFileService sv) {
			if (_files) {
				makeItem(sv.ListEntries(s, mask, FileConstants.FileKind));
			}
			if (_dirs) {
				makeItem(sv.ListEntries(s, mask, FileConstants.DirectoryKind));
			}
			if (_recurse) {
				FileEntry[] subDirs = sv.ListEntries(s, "*", FileConstants.DirectoryKind);
				if (subDirs != null) {
					for (int i = 0; i < subDirs.Length; i++) {
						listDir(subDirs[i].Path, sv);
					}
				}
			}
		}

		private void makeItem(FileEntry[] entries) {
			if (entries == null)
				return;
			for (int i = 0; i < entries.Length; i++) {
				_ctx.SetOutput("name", entries[i].Name);
				_ctx.SetOutput("fullname", entries[i].Path);
				// The extension is taken with TextHelper.Tail at the index of the last dot; a name
				// without a dot gets an empty string.
				string ext = "";
				int p = entries[i].Name.LastIndexOf('.');
				if (p >= 0) {
					ext = TextHelper.Tail(entries[i].Name, p);
				}
				_ctx.SetOutput("extension", ext);
				_ctx.SetOutput("ctime", entries[i].CreatedTime);
				_ctx.SetOutput("atime", entries[i].AccessedTime);
				_ctx.SetOutput("mtime", entries[i].ModifiedTime);
				_ctx.SetOutput("attributes", entries[i].Attributes);
				// Only entries of kind 'file' report their size and the rest report 0; isdir is
				// true only for kind 'dir'.
				_ctx.SetOutput("size", entries[i].Kind.Equals("file") ? "" + entries[i].Size : "0");
				_ctx.SetOutput("isdir", entries[i].Kind.Equals("dir") ? "true" : "false");
				// The guid joins path and ContentLength with '-', so /tmp/a.txt with a
				// ContentLength of 120 gets /tmp/a.txt-120.
				_ctx.SetOutput("rss:guid", entries[i].Path + "-" + entries[i].ContentLength);
				_ctx.PushItem(entries[i].Path, entries[i].Name
						+ (entries[i].Kind.Equals("dir") ? " (directory)" : " (file)"));
			}
		}


		private RSBContext _ctx;

		private bool _dirs = true;
		private bool _files = true;
		private bool _recurse = false;
		private string mask = "*";

		public ListDir() {
		}
	}
}
