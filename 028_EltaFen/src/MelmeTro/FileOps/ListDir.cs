/*
 * Lists directory entries through a file service and pushes one item per entry into the context.
 * ProcessDirectory pushes the files and then the subdirectories that match _mask, and when
 * _recurse is set it descends into each subdirectory. PushEntries maps each RequestInfo onto the
 * outputs that Info describes. ProcessRDDirectory instead calls the "rdListBlobs" operation with
 * this object as its callback.
 */
using System;
using MelmeTro;
using System.IO;
using System.Security;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;
using EltaFen;

namespace MelmeTro.FileOps
{
	public class ListDir : RSBOperation, RSBCallback
	{
		/// <summary>
		/// _ctx must be assigned before ProcessDirectory, ProcessRDDirectory or PushEntries runs,
		/// because each of them writes through it.
		/// </summary>
		private RSBContext _ctx;
		/// <summary>
		/// _listFiles and _listDirs both default to true, so files and directories are listed
		/// unless one of them is cleared.
		/// </summary>
		private bool _listFiles= true;
		private bool _listDirs= true;
		private bool _recurse= false;
		/// <summary>
		/// _mask filters only the entries that are pushed; recursion lists subdirectories with its
		/// own "*" pattern.
		/// </summary>
		private string _mask= "*";

		public string Info()
		{
			string info = 
				"<mirorel:info desc='Lists the files and directories in the specified path.'>" +
				"<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
				"<input name='path' desc='The path whose directories and files will be listed.' default='.' required=true/>" +
				"<input name='mask' desc='The pattern that will be used for filtering the result entries.' default='*'/>" +
				"<input name='recurse' desc='To list entries recursively.' default='false' values='false,true'/>" +
				"<input name='fileordir' desc='To list only files or directories.' default='all' values='all,files,dirs'/>" +
				"<output name='fullname' desc='The full path of the file or directory in the current entry.'/>" +
				"<output name='name' desc='The name of the file or directory in the current entry.'/>" +
				"<output name='mtime' desc='The time at which the file or directory in the current entry was written to.'/>" +
				"<output name='ctime' desc='The time at which the file or directory in the current entry was created.'/>" +
				"<output name='atime' desc='The time at which the file or directory in the current entry was last read from or written to.'/>" +
				"<output name='attributes' desc='A list of attributes of the file or directory in the current entry.'/>" +
				"<output name='extension' desc='The extension of the entry.'/>" +
				"<output name='size' desc='The size of the file in bytes.'/>" +
				"<output name='isdir' desc='Whether the entry is a file or directory.'/>" +
				"</mirorel:info>";

			return(info);
		}

		/// <summary>
		/// Builds a query item whose "path" attribute holds the path, and hands it to "rdListBlobs"
		/// with this object as the callback and an empty resources item.
		/// </summary>
		private void ProcessRDDirectory(string path)
		{
			RSBItem query = _ctx.CreateItem();
			RSBItem resources = _ctx.CreateItem();
			query.SetAttr("path", path);

			_ctx.Call("rdListBlobs", query, this, resources, null);
		}

		public void FireItem(RSBItem item) {}

		private void ProcessDirectory(string path, IFileService rfs)
		{
			// For each folder its files are pushed before its subdirectories, and both come before
			// anything from deeper levels.
			if(_listFiles)
				PushEntries(rfs.ListEntries(path, _mask, "file"));
			if(_listDirs)
				PushEntries(rfs.ListEntries(path, _mask, "dir"));

			if(_recurse)
			{
				// Subdirectories are fetched again with "*" rather than _mask, so descent also
				// reaches folders whose names do not match the mask; a null result ends that
				// branch.
				RequestInfo[] dirs= rfs.ListEntries(path, "*", "dir");

				if(dirs != null)
					foreach(RequestInfo dir in dirs)
						ProcessDirectory(dir.Name, rfs);
			}
		}

		private void PushEntries(RequestInfo[] entries)
		{
			// A null array pushes nothing and is not an error.
			if(entries == null) return;
			for(int x= 0; x < entries.Length; x++)
			{
				_ctx.SetOutput("name", entries[x].Host);
				_ctx.SetOutput("fullname", entries[x].Name);
				string ext = "";
				// The extension runs from the last dot and keeps the dot: "a.tar.gz" gives ".gz",
				// "README" gives "", and ".profile" gives ".profile".
				int dotpos= entries[x].Host.LastIndexOf('.');
				if(dotpos >= 0)
					ext= entries[x].Host.Substring(dotpos);
				_ctx.SetOutput("extension", ext);
				_ctx.SetOutput("ctime", entries[x].Path);
				_ctx.SetOutput("atime", entries[x].Query);
				_ctx.SetOutput("mtime", entries[x].Origin);
				_ctx.SetOutput("attributes", entries[x].Code);
				// The entry kind comes from Url; only "file" entries report Size, and every other
				// entry reports "0".
				_ctx.SetOutput("size", entries[x].Url.Equals("file")? ""+entries[x].Size : "0");
				_ctx.SetOutput("isdir", entries[x].Url.Equals("dir")? "true" : "false");
				// set the retrieval guid
				_ctx.SetOutput("rss:guid", entries[x].Name +"-"+ entries[x].Offset);
				// The item title is the full name, and the description is the short name followed
				// by " (directory)" or " (file)".
				_ctx.PushItem(entries[x].Name, entries[x].Host + (entries[x].Url.Equals("dir")? " (directory)" : " (file)"));
			}
		}

		internal sealed class FeedFormatterHolder
		{
			internal GalveMexFormatter Formatter;
		}

		internal sealed class ListingState
		{
			internal bool HasMore;
			internal RSBException Error;
			internal EntryCollection EntryList;
			internal ObjectList Options;
		}
	}
}
