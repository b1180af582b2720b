/*
 * Walks the app's base directory recursively and, for each script file, writes compiled output to
 * a file in the outputdirectory input. Exec builds one BufferSink from the session's base path and
 * connection string and hands it, with the file service, to CompileDirectory, which recurses into
 * subdirectories with a growing relative path.
 */
using System;
using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.AppOps
{
	///<summary>
	/// Compiles scripts for an app connector.
	///</summary>
	public class Compile : RSBOperation
	{
		/// <summary>
		///  Information node.
		/// </summary>
		public string Info()
		{
			string info = "<rsb:info desc='Compiles scripts.'>"+
				"<input name='outputdirectory' description='The output directory.' req='true'/>" +
				"<input name='encoding' description='The incoming file encoding.'/>" +
				"</rsb:info>";
			
			return info;
		}
		
		/// <summary>
		/// Executes the operation.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
			try {
				BusContext app = ((OperationContext)ctx).GetSession();
				
				BufferSink engine = new BufferSink(
									app.GetOptions().Basepath,
									app.GetOptions().ConnectionString);
				
				IFileService Fs = (IFileService)ctx.GetService("file.service");
				
				CompileDirectory(ctx, engine,
								 app.GetOptions().Basepath,
								 "", Fs);
			}
			catch (Exception exp) {
				// Any failure, including a duplicate target, surfaces as an RSBException coded
				// compile that carries only the message.
				throw new RSBException("compile", exp.Message);
			}
		}
		
		private void CompileDirectory(RSBContext ctx,
	                              BufferSink eng,
	                              string basepath, string relativepath,
	                              IFileService rfs)
		{
			EntryInfo dirRes = new EntryInfo(basepath, relativepath);
			
			RequestInfo[] files = rfs.ListEntries(dirRes.GetResourcePath(), "*", "all");

			if (files != null) {
				for(int n=0; n < files.Length; n++)
				{
					RequestInfo rfi = files[n];
					
					// Entries whose Url is file are files, with Host holding the name; anything
					// else is treated as a directory and recursed into.
					if (rfi.Url.Equals("file")) 
					{
						if (rfi.Host.EndsWith(".rsb") || rfi.Host.EndsWith(".rst") ||
					    	rfi.Host.EndsWith(".rsd") || rfi.Host.EndsWith(".torratia")) 
					    {
							BusContext appctx = ((OperationContext)eng.CreateContext()).GetSession();
							
							// Target names replace dots and hyphens with underscores and add
							// .java, so get-items.rsb becomes get_items_rsb.java; an existing
							// target stops the whole run.
							EntryInfo target = new EntryInfo(ctx.GetInput("outputdirectory"),
							                               rfi.Host.Replace(".", "_").Replace("-","_") + ".java");
			
							if(target.Exists())
							{
								throw new Exception("Duplicate file detected. The file "+target.GetPath()+" could not be written.");
							}
							
							// A fresh context per file receives the target writer before WriteFile
							// is called.
							appctx.SetSource(new ArchiveWriter(target, false));
							
							eng.WriteFile(new EntryInfo(relativepath, rfi.Host).ReadableForm(),
							              ctx.GetInput("encoding"));
					    }
					}
					else
					{
						CompileDirectory(ctx, eng, basepath,
										 new EntryInfo(relativepath, rfi.Host).ReadableForm(), rfs);
					}
				}
			}
		}
	}
}
