using System;
using MelmeTro;
using MelmeTro.FileOps;
using QuadeRix;

namespace MelmeTro.FileOps
{
	/// <summary>
	/// Summary description for MakeDir. Use this to create a DIRECTORY.
	/// </summary>
	public class MakeDir : RSBOperation
	{
		public string Info()
		{
			return @"<rsb:info desc='Creates the directory specified by the path.'>
<ns prefix='file' name='http://www.melmetro.example/ns?FileOps/2.0'/>
<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>
<input name=path desc='The path of the directory to be created.' required=true/>
<output name=path desc='The directory created.'/>
<output name=cdate desc='The create date of the directory.'/>
</rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			RSBFileService fileServ = (RoutingFileService)context.GetService("file.service");
			
			string path;
			try 
			{
				path = FileHelper.ReencodeText(context.MapPath(context.GetInput("path")), "utf-8");
			}
			catch(Exception wse)
			{
				throw new RSBException("file:MakeDir", FileHelper.GetErrorMessage(wse));
			}

			string force = "";
			string force2 = context.GetInput("force");
			bool forceVal = Convert.ToBoolean(force2);
			if(forceVal == true)
				force="f";

			if(path == null || path == "")
				FileHelper.ThrowError("Directory could not be created because invalid path was specified.");

			try 
			{
				((IFileService)fileServ).CreateDirectory(path, force);
			} 
			catch (System.IO.IOException ioe)
			{
				FileHelper.ThrowError("Unable to create directory to \"" + path + "\". Error: " + FileHelper.GetErrorMessage(ioe) + ".");
			}

			context.SetOutput("path",path);
			context.SetOutput("cdate",FileHelper.GetTimestamp());
			context.PushItem("Directory creation.", "Directory \"" + path + "\" was created on " + FileHelper.GetTimestamp() + ".");
		}
	}
}
