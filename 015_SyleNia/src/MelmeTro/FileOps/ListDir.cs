/*
 * Lists a directory's entries as output items. Exec reads the inputs and splits any wildcard in
 * the path into a parent path and a mask. It tests the path with svc.cQ and svc.ca, then calls
 * ListDirectory, which hands each array from svc.ce to ProcessEntries. ProcessEntries writes
 * through the context that Exec stores in _ctx, so Exec must run first.
 */
using MelmeTro;
using shared30f;
using System;
using System.IO;

namespace MelmeTro.FileOps
{
	public class ListDir : RSBOperation, RSBCallback
	{
		public string Info()
		{
			return "<rsb:info desc='Lists the files and directories in the specified path.'>" +
			"<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
			"<input name='path' desc='The path whose directories and files will be listed.' default='.' required=true/>" +
			"<input name='mask' desc='The pattern that will be used for filtering the result entries.' default='*'/>" +
			"<input name='recurse' desc='To list entries recursively.' default='false' values='false,true'/>" +
			"<input name='fileordir' desc='To list only files or directories.' default='all' values='all,files,dirs'/>" +
			"<output name='fullname' desc='The full path of the file or directory in the current entry.'/>" +
			"<output name='name' desc='The name of the file or directory in the current entry.'/>" +
			"<output name='mtime' desc='The time at which the file or directory in the current entry was written to.'/>"+
			"<output name='ctime' desc='The time at which the file or directory in the current entry was created.'/>" +
			"<output name='atime' desc='The time at which the file or directory in the current entry was last read from or written to.'/>" +
			"<output name='attributes' desc='A list of attributes of the file or directory in the current entry.'/>" +
			"<output name='extension' desc='The extension of the entry.'/>" +
			"<output name='size' desc='The size of the file in bytes.'/>" +
			"<output name='isdir' desc='Whether the entry is a file or directory.'/>" +
			"</rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			_ctx = ctx;
			shared30f.fn svc = (shared30f.fn)ctx.GetService("file.service");
			string path;
			try
			{
				path = IIH.E(ctx.MapPath(ctx.GetInput("path")), "utf-8");
			}
			catch (Exception ex)
			{
				throw new RSBException("file:listDir", IIH.E(ex));
			}
			// Only 'files' and 'dirs' narrow the listing. A null value, 'all' or any other text
			// leaves both kinds shown.
			string type = ctx.GetInput("fileordir");
			if(type == null)
				type = "";
			if(type.Equals("files"))
				_showDirs = false;
			else if(type.Equals("dirs"))
				_files = false;
			_mask = ctx.GetInput("mask");
			// Convert.ToBoolean gives false for a missing input and accepts 'true' or 'false' in
			// any case. Any other text throws FormatException.
			_recurse = Convert.ToBoolean(ctx.GetInput("recurse"));
			// The wildcard is split off the raw, unmapped input. With separator N, 'logs' + N +
			// '*.txt' gives the parent 'logs', which is then mapped, and the mask '*.txt'. An
			// explicit mask other than '*' given alongside it leads to the repeated-mask message.
			if(path.IndexOf('*') != -1 || path.IndexOf('?') != -1)
			{
				if(_mask != null && _mask != "*")
					IIH.q("Mask cannot be repeated both as part of the source path and as an input attribute.");
				string mask = ctx.GetInput("path");
				if(mask.EndsWith(shared30f.GC.N))
					mask = mask.Substring(0, mask.Length-1);
				int pos = mask.LastIndexOf(shared30f.GC.N);
				if(pos != -1)
				{
					path = ctx.MapPath(mask.Substring(0, pos));
					_mask = mask.Substring(pos + shared30f.GC.N.Length);
				}
				else
				{
					IIH.q("Can't find parent path and mask");
				}
			}
			try
			{
				// cQ must return true and ca must return 'dir' for the path. Otherwise the
				// matching message goes to IIH.q.
				if(!svc.cQ(path, ""))
					IIH.q("The source path \"" + path + "\" specified does not exist.");
				else if(!svc.ca(path, "").Equals("dir"))
					IIH.q("The source path \"" + path + "\" specified is not a valid directory.");

				ListDirectory(path, svc);
			}
			catch(System.IO.IOException ex)
			{
				IIH.M(ex, "Unable to list directory \"" + path + "\". Error: " + IIH.E(ex) + ".");
			}
		}

		public void FireItem(RSBItem item)
		{
		}

		private void ListDirectory(string path, shared30f.fn svc)
		{
			WA[] entries;

			if(_files)
			{
				entries = svc.ce(path, _mask, "file");
				ProcessEntries(entries);
			}
			if(_showDirs)
			{
				entries = svc.ce(path, _mask, "dir");
				ProcessEntries(entries);
			}
			// Subdirectories are fetched again with mask '*', not _mask. This lets recursion
			// descend into folders whose names the mask filters out, and each one is listed with
			// the same filters.
			if(_recurse)
			{
				entries = svc.ce(path, "*", "dir");
				if(entries != null)
				{
					for(int n = 0; n < entries.Length; n++)
					{
						ListDirectory(entries[n].g, svc);
					}
				}
			}
		}

		private void ProcessEntries(WA[] entries)
		{
			if(entries == null)
				return;

			for(int n = 0; n < entries.Length; n++)
			{
				_ctx.SetOutput("name", entries[n].r);
				_ctx.SetOutput("fullname", entries[n].g);
				object ext = "";
				// The extension keeps its dot and comes from the last dot. 'a.tar.gz' gives '.gz',
				// 'README' gives '', and '.bashrc' gives the whole name.
				int pos = entries[n].r.LastIndexOf('.');
				if(pos >= 0)
					ext = entries[n].r.Substring(pos);
				_ctx.SetOutput("extension", (string)ext);
				_ctx.SetOutput("ctime", entries[n].w);
				_ctx.SetOutput("atime", entries[n].X);
				_ctx.SetOutput("mtime", entries[n].y);
				_ctx.SetOutput("attributes", entries[n].l);
				// Size is the entry's F value only when n is 'file'. Any other kind reports '0'.
				_ctx.SetOutput("size", string.Equals(entries[n].n, "file") ? "" + entries[n].F : "0");
				_ctx.SetOutput("isdir", string.Equals(entries[n].n, "dir") ? "true" : "false");
				// The guid joins the entry's g and k with a hyphen.
				_ctx.SetOutput("rss:guid", entries[n].g + "-" + entries[n].k);
				_ctx.PushItem(entries[n].g, entries[n].r + (string.Equals(entries[n].n, "dir") ? " (directory)" : " (file)"));
			}
		}

		bool _showDirs = true;
		bool _files = true;
		bool _recurse = false;
		string _mask = "*";
		RSBContext _ctx;
	}
}
