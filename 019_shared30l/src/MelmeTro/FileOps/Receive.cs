/*
 * Stores an uploaded file at the path mapped from the File input, using the service registered as
 * "file.service". When ReadFromRequest is "true" in any letter case, Exec copies the raw request
 * body. Otherwise it writes the data input, as UTF-8 bytes or decoded from Base64 when encoding
 * says so. On success it sets the file output to the mapped path and pushes an item describing the
 * upload. IOExceptions become RSBExceptions, and the stream is closed in finally.
 */
using System;
using System.Text;

using System.IO;

using MelmeTro.Providers;


namespace MelmeTro.FileOps
{
  public class Receive: RSBOperation
  {

    public string Info()
    {
      return  "<rsb:info desc='Receives a file from the request.'>" +
              "<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
              "<input name='File' desc='The name of the file being received.' required='true' />" +
              "<input name='Data' desc='The file contents.  This input must be the last field in the form.' />" +
              "<input name='Encoding' desc='The transfer encoding of the data.' values='None,Base64' />" +
              "<input name='ReadFromRequest' desc='When set to true, the file contents will be read directly from the body contents of the HTTP Post.' values='true,false' def='false'/>" +
              "<output name='File' desc='The full path of the file written.'/>" +
              "</rsb:info>";
    }

    public void Exec(RSBContext ctx)
    {
      RSBFileService svc = (RSBFileService)ctx.GetService("file.service");
      // MapPath turns the File input into the full path that is both written to and returned as
      // the file output.
      String file =  ctx.MapPath(ctx.GetInput("File"));
      
      Stream fs = null;

      try
      {
        //Return the inputstream and write it to our file.
        RSBRequest _in = ZalroRex.GetContext().GetRequest();
        
        //If reading from the request, copy its body, otherwise just get the data from the input.
        if (ctx.GetInput("ReadFromRequest") != null && String.Equals(ctx.GetInput("ReadFromRequest"), "true", StringComparison.OrdinalIgnoreCase))
        {
          Stream req = _in.GetInputStream();
          fs = svc.OpenWrite(file, "w", true);
          // 0x10000 is 65,536 bytes. Each pass writes only the count that Read returned, so a
          // short final chunk is written as is, and the loop ends when Read returns 0.
          byte[] buffer = new byte[0x10000];
          int read;

          while ((read = req.Read(buffer, 0, buffer.Length)) > 0)
          {
            fs.Write(buffer, 0, read);
          }
        }
        else
        {
          object data = ctx.GetInput("data");
          // Data that is not a string, or is empty, is rejected before the file is opened, so no
          // empty file is created.
          if(!(data is String) || ((String)data).Length == 0)
            throw new RSBException("file:Receive", "File contents must be specified.");
          // UTF-8 bytes are the default. With Base64 encoding they are replaced, for example a
          // four-character Base64 string ending in one '=' decodes to 2 bytes.
          byte[] byteData = Encoding.UTF8.GetBytes((String)data);
          String tencode = ctx.GetInput("encoding");
          if( (tencode != null) && String.Equals(tencode, "base64", StringComparison.OrdinalIgnoreCase))
          {
            // FromBase64String throws FormatException on malformed input; the IOException catch
            // below does not handle it, so it propagates unchanged.
            byteData = Convert.FromBase64String((String)data);
          }
          fs = svc.OpenWrite(file, "w", true);
          fs.Write(byteData, 0, byteData.Length);
        }
 
        ctx.SetOutput("file", file);
        ctx.PushItem("Receive file.", "File \"" + file + "\" was uploaded.");
      }
      catch (IOException ex)
      {
        // ToString puts the exception type, message and stack trace into the error text.
        throw new RSBException("file:Receive", "Unable to write data to \"" + file + "\". Error: " + ex.ToString() + ".");
      }
      finally
      {
        if (fs != null)
        {
          try
          {
            fs.Close();
          }
          catch (IOException ex2)
          { }
        }
      }
    }
  }
}
