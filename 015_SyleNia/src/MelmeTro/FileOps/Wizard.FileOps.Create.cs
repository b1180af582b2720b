/*
 * Creates or writes a text file. The file input is mapped and decoded, and the path's file-name
 * part must be non-empty and not ".". The data is encoded and written through a stream from the
 * file service. The mode input and the force input together make up the open-mode string. After
 * writing, it sets the file and cdate outputs and pushes one item.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using shared30f;

namespace MelmeTro.FileOps
{
  public class Create : RSBOperation
  {
    private bool force = false;

	// Display input and output fields.
	public string Info()
	{
	    return 
		    "<rsb:info desc='Creates a text file, and optionally writes to it.'>" +
            "<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
			"<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>"+
			"<input name=file desc='The name of the file to be created.' required=true/>" +
            "<input name=data desc='The data to be written in the file.' default=''/>" +
            "<input name=mode desc='The mode of writing - append or truncate.' values='truncate,append' default='truncate'/>" +
            "<input name=encoding desc='The encoding of the file. Default is UTF-8' default='UTF-8' />" +
            "<output name=file desc='The full path of the file created.'/>" +
            "<output name=cdate desc='The creation date of the file.'/>" +
            "</rsb:info>";
	}

	// Entry point.
	public void Exec(RSBContext ctx) {
      string dest;
      try 
        {
			// Mapping and decoding failures surface as file:create errors.
			dest = RSBUtil.Decode(ctx.MapPath(ctx.GetInput("file")), "utf-8");
        } 
        catch (Exception e) 
        {
          throw new RSBException("file:create", RSBUtil.GetError(e));
        }


        RSBFileService file = (RSBFileService) ctx.GetService("file.service");
        
        string fileName;
        
		try 
        {
			 // The file name from the service is used only to validate the path.
			 fileName = file.GetFileName(dest);
		} 
        catch (IOException e) 
        {
          throw new RSBException("file:create", RSBUtil.GetError(e));
		}

		force = ConvertUtil.Convert(ctx.GetInput("force"), false);
        
        // This rejects null, empty and "." names, so a path to a directory or the current folder
        // is refused.
        if (! ((fileName != null) && (fileName != "") && (fileName != ".")) )
          RSBUtil.Error("The file name specified \"" + fileName + "\" is not a valid file name.");

        string data = ctx.GetInput("data");
        string mode = ctx.GetInput("mode");
        // A missing encoding input falls back to UTF-8.
        string encoding = (ctx.GetInput("encoding") ?? "UTF-8").Trim();
        
        if (mode == null) 
        {
          mode = "";
        }

		bool truncate = false;
		// Only the exact values "truncate" and "append" have any effect. A missing mode is treated
		// as empty, which sets neither flag.
		if (mode == "truncate") 
        {
          truncate = true;
        }
		bool append = mode == "append";
		
        // The mode string is built from "w", then "+" for append, then "f" for force. For example,
        // append with force gives "w+f", and truncate without force gives "w" with truncate true.
        string smode = "w";

		if (append) 
        {
          smode = smode + "+";
        }

        if (force) 
        {
          smode = smode + "f";
        }

		try 
        {
          // The encoding name must be one that Encoding.GetEncoding recognises.
          byte [] bdata = Encoding.GetEncoding(encoding).GetBytes(data);
          RSBWriteStream stream = (RSBWriteStream) file.OpenWrite(dest, smode, truncate);
          stream.Write(bdata);
          stream.Close();
        } 
        catch (IOException e) 
        {
          string msg = RSBUtil.GetError(e);
        
          RSBUtil.Error("Unable to write data to \"" + dest +
                                  "\". Error: " + msg + ".");
		}

        ctx.SetOutput("file", dest);
		// cdate is the time taken after the write, not a timestamp read from the file.
		ctx.SetOutput("cdate", RSBUtil.Now());
        
        ctx.PushItem("File creation.", "File \"" + dest + "\" was created on " + RSBUtil.Now() + ".");
      }
  }
}
