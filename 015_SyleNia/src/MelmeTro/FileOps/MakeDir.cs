/*
 * Creates one directory. Exec maps and encodes the path input, turns force into the flag 'f' or an
 * empty flag, and passes both to svc.cW. It then publishes the path and a time from IIH.M as one
 * item.
 */
using MelmeTro;
using shared30f;
using System;
using System.IO;

namespace MelmeTro.FileOps
{
	public class MakeDir : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Creates the directory specified by the path.'>" +
			"<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
			"<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>" +
			"<input name=path desc='The path of the directory to be created.' required=true/>" +
			"<output name=path desc='The directory created.'/>" +
			"<output name=cdate desc='The create date of the directory.'/>" +
			"</rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			shared30f.fn svc = (shared30f.fn)ctx.GetService("file.service");

			string path;
			try
			{
				path = IIH.E(ctx.MapPath(ctx.GetInput("path")), "utf-8");
			}
			catch (Exception ex)
			{
				throw new RSBException("file:MakeDir", IIH.E(ex));
			}

			string type = "";
			// A missing force input converts to false, so the 'f' flag is sent only when the input
			// reads 'true'.
			bool force = Convert.ToBoolean(ctx.GetInput("force"));
			if(force == true)
			{
				type = type.Insert(type.Length, "f");
			}

			if(path == null || string.Equals(path, ""))
			{
				IIH.q("Directory could not be created because invalid path was specified.");
			}
			
			try
			{
				svc.cW(path, type);
			}

			catch (System.IO.IOException ex)
			{
				string error = IIH.E(ex);

				IIH.q("Unable to create directory to \"" + path + "\". Error: " + error + ".");
			}
            
			ctx.SetOutput("path", path);
			// IIH.M is called once for cdate and again for the message, so the two times come from
			// separate calls.
			ctx.SetOutput("cdate", IIH.M());
			ctx.PushItem("Directory creation.", "Directory \"" + path + "\" was created on " + IIH.M() + ".");
		}

		/// <summary>
		/// Passes path to Path.IsPathRooted after an as cast, so a non-string argument arrives as
		/// null.
		/// </summary>
		internal static bool r<T0>(T0 path, short check1, short check2) where T0 : class
		{
			return Path.IsPathRooted(path as string);
		}
	}
}
