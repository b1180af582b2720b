/*
 * Writes the current item to a named file, in the format chosen through RSBItemIO.Create. Exec
 * requires a non-empty file input. It writes only when the file does not exist yet or when the
 * overwrite input converts to true, and FileMode.Create truncates any existing file. Output goes
 * through a UTF-8 StreamWriter that is flushed inside the try, and any failure there becomes an
 * RSBException.
 */
using System;
using System.Text;
using System.IO;
using System.CodeDom.Compiler;
using System.Web;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Resources;
using System.Web.UI;

namespace MelmeTro.BeldeVio
{
  public class WriteItem: RSBOperation
  {
    public string Info()
    {
      return "<rsb:info desc='Reads an rsb item from a file.'>" +
             BeldeVioCore.NS +
             "<input name=file desc='The path of the file to write the item to.' required='true'/>" +
             "<input name=overwrite desc='Determines whether to overwrite the file if exists.' def='true' />" +
             "<input name=format desc='The format of the file to output.' values='XML,JSON,RSS,ATOM,VCARD' def='XML'/>" +
             "<input name=prefix desc='The prefix used to filter the attributes.' def='*'/>" +
             "<input name=cardpropertyonly desc='Indicates whether to output vCard pre-defined properties only.' def='false'/>" +
             "<output name=file desc='The path of the file.'/>" +
             "</rsb:info>";
    }

    public void Exec(RSBContext ctx)
    {
      if (String.IsNullOrEmpty(ctx.GetInput("file")))
        throw new RSBException("rsb:read", "The file name cannot be null.");

      // Convert.ToBoolean returns false for a null string, so an absent overwrite input counts as
      // false. It accepts only "true" or "false" in any letter case. Other text, such as "1",
      // throws a FormatException here, outside any try.
      bool overwrite = System.Convert.ToBoolean(ctx.GetInput("overwrite"));
      FileInfo finfo = new FileInfo((String)ctx.GetInput("file"));
      //If the file exists and they don't want to overwrite - error
      if (!finfo.Exists || overwrite)
      {
        RSBItemIO rsb = RSBItemIO.Create(ctx);

        FileStream _out = null;
        StreamWriter _outStream = null;
        try
        {
          _out = new FileStream((String)ctx.GetInput("file"), FileMode.Create);
          _outStream = new StreamWriter(_out, Encoding.UTF8);
          rsb.Write(_outStream);
          // Flushing inside the try pushes buffered text into the FileStream here, so write errors
          // are caught and reported rather than hit during the close in finally.
          _outStream.Flush();
        }
        catch (Exception ex)
        {
          throw new RSBException("rsb:read", "Unable to open the file.");
        }
        finally
        {
          try
          {
            if (_outStream != null)
              _outStream.Close();
            if (_out != null)
              _out.Close();
          }
          catch (Exception ex)
          { }
        }
      }
      else
      {
        throw new RSBException("rsb:write", "File exists and overwrite is set to false.");
      }
    }
  }
}
