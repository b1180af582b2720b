/*
 * Moves a file or a directory tree through the svc service. Exec maps both paths, rejects equal
 * ones, and uses svc.cQ and svc.ca on the source to pick a branch. It stores the service, context,
 * source and force flag in fields that _Move and MoveDir read, so those helpers depend on Exec
 * running first. A file goes through one _Move call, while a directory is rebuilt under the target
 * by MoveDir before svc.cS is called on the source.
 */
using System;
using System.IO;
using MelmeTro;
using shared30f;
using System.ServiceProcess;

namespace MelmeTro.FileOps
{
	public class Move : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Moves a file or directory to the path specified.'>" +
			"<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
			"<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>" +
			"<input name=source desc='The source path to be moved.' required=true/>" +
			"<input name=destination desc='The destination to be moved to.' required=true/>" +
			"<output name=source desc='The full path of the source file.'/>" +
			"<output name=destination desc='The full path of the destination file.'/>" +
			"</rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			_ctx = ctx;
			// The field outlives a single Exec, so it is reset here before the branch below reads
			// it.
			_existingisfile = false;
			_overwrite = Convert.ToBoolean(ctx.GetInput("force"));
			string source, target;
			try
			{
				source = IIH.E(ctx.MapPath(ctx.GetInput("source")), "utf-8");
				target = IIH.E(ctx.MapPath(ctx.GetInput("destination")), "utf-8");
			}
			catch (Exception ex)
			{
				throw new RSBException("file:move", IIH.E(ex));
			}

			if(string.Equals(source, target))
			{
				IIH.q("The source path must be different from the destination.");
			}

			shared30f.fn svc = (shared30f.fn)ctx.GetService("file.service");
			_svc = svc;
			_source = source;
			try
			{
				if(svc.cQ(_source, ""))
				{
					if(svc.ca(_source, "").Equals("file"))
						_existingisfile = true;
				}
				else
				{
					IIH.q("The source \"" + _source + "\" specified in file move does not exist.");
				}
			}
			catch(System.IO.IOException ex)
			{
				throw new RSBException("file:move", IIH.E(ex));
			}
            
			if(_existingisfile)//File Specified as source
			{
				// The parent is everything before the last N. With no N the whole target is
				// checked instead. With force, a missing parent is passed to cW with 'f'.
				string targetpath = target;
				int indx = targetpath.LastIndexOf(shared30f.GC.N);
				if(!(indx == -1))
				{
					targetpath = targetpath.Substring(0, indx);
				}
                
				try
				{
					if(!svc.cQ(targetpath, ""))
					{
						if(_overwrite)
							svc.cW(targetpath, "f");
						else
							IIH.q("The destination directory \"" + targetpath + "\" does not exist.");
					}
					_Move(_source, target);
				}
				catch(System.IO.IOException ex)
				{
					IIH.M(ex, "Unable to move file \"" + _source + "\" to \"" + target + "\". Error: " + IIH.E(ex) + ".");
				}
			}
			else//Directory Specified as source
			{
				try
				{
					// A target for which ca returns 'file' and cQ returns true leads to the
					// single-file message.
					if(svc.ca(target, "").Equals("file") && svc.cQ(target, ""))
					{
						IIH.q("The source specfied can be one or more files which cannot be moved to a single file.");
					}
					if(!svc.cQ(target, ""))
					{
						if(_overwrite)
							svc.cW(target, "f");
						else
							IIH.q("The destination directory \"" + target + "\" does not exist.");
					}
					MoveDir(_source, target);
				}
				catch(System.Exception ex)
				{
					IIH.M(ex, "Unable to move directory \"" + _source + "\" to \"" + target + "\". Error: " + IIH.E(ex) + ".");
				}
			}
		}

		private void _Move(string source, string target)
		{
            // The 'f' flag is forwarded only when force was true. Every moved file also gets its
            // own outputs and item.
            _svc.z(source, target, (_overwrite ? "f" : ""));
			_ctx.SetOutput("source", source);
			_ctx.SetOutput("destination", target);
			_ctx.PushItem(source, "File \"" + source + "\" was moved to \"" + target + "\" on " + IIH.M() + ".");
		}

		private void MoveDir(string source, string target)
		{
            
			// cW is called with 'f' at every level, including a target Exec already created.
			_svc.cW(target, "f");
			WA[] entries = _svc.ce(source, "*", "all");
            
			for(int n = 0; n < entries.Length; n++)
			{
				string dest = target + shared30f.GC.N + entries[n].r;
				// Subdirectories are moved depth-first, and a directory's item is pushed only
				// after all of its contents. Entries whose n is neither 'dir' nor 'file' are
				// skipped.
				if(string.Equals(entries[n].n, "dir"))
				{
					MoveDir(entries[n].g, dest);
					_ctx.SetOutput("source", entries[n].g);
					_ctx.SetOutput("destination", dest);
					_ctx.PushItem(entries[n].g, "Directory \"" + entries[n].g + "\" was moved to \"" + dest + "\" on " + IIH.M() + ".");
				}
				else if(string.Equals(entries[n].n, "file"))
				{
					_Move(entries[n].g, dest);
				}
			}
			_svc.cS(source, "");
		}

		/// <summary>
		/// Returns the last segment, not a parent. One trailing N is dropped, so 'a'+N+'b'+N gives
		/// 'b', and a path with no N gives ''.
		/// </summary>
		private string GetParentDirectory(string path)
		{
			if(path.EndsWith(shared30f.GC.N))
				path = path.Substring(0, path.Length - 1);
            
			string dir = "";

			int loc = path.LastIndexOf(shared30f.GC.N);
			if(!(loc == -1))
			{
				dir = path.Substring(loc + 1);
			}
            
			return dir;
		}

		internal static string c<T0>(T0 controller, char check1, short check2) where T0 : ServiceController
		{
			return controller.ServiceName;
		}

		internal static void G<T0>(T0 blob, int size, int check1, short check2) where T0 : nsoftware.Sys.Internal.Public.CAPIBlob
		{
			blob.Allocate(size);
		}

		/// <summary>
		/// text reaches GetByteCount through an as cast, so a non-string argument arrives as null.
		/// </summary>
		internal static int R<T0, T1>(T0 encoding, T1 text, int check1, char check2) where T0 : System.Text.Encoding where T1 : class
		{
			return encoding.GetByteCount(text as string);
		}

		string _source = null;
		bool _existingisfile = false;
		bool _overwrite = false;
		RSBContext _ctx = null;
		shared30f.fn _svc = null;
	}
}
