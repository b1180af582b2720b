/*
 * Reads an item from a named file through the reader that RSBItemIO.Create picks for the request.
 * Exec requires a non-empty file input naming a file that already exists. It then opens the file
 * read-only as UTF-8 text and passes the reader to rsb.Read. A missing name, a missing file, or
 * any error while opening or reading becomes an RSBException with the code rsb:read and its own
 * message.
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

using MelmeTro.FeedOps;

namespace MelmeTro.BeldeVio
{
  public class ReadItem: RSBOperation
  {
    public string Info()
    {
      return "<rsb:info desc='Reads an rsb item from a file.'>" +
             BeldeVioCore.NS +
             "<input name=file desc='The path of the file from which to read the item.' required='true'/>" +
             "<input name=format desc='The format of the file.' values='XML,JSON,RSS,ATOM,VCARD' def='XML'/>" +
             "<input name=cardpropertyonly desc='Indicates whether to output vCard pre-defined properties only.' def='false'/>" +
             "<input name=params:* desc='Specifies parameters for a vCard properties. For example, params:tel@type=WORK.' />" +
             "<output name=* desc='The output varies depends on the file.'/>" +
             "</rsb:info>";
    }

    public void Exec(RSBContext ctx)
    {
      Object file = ctx.GetInput("file");
      // A null input and an empty string are both rejected by the final else.
      if( (file != null) && (String.Empty != (String)file) )
      {
        FileInfo finfo = new FileInfo((String)file);
        // Existence is checked before the file is opened, so a missing path gets its own message
        // instead of the general open failure.
        if (finfo.Exists)
        {
          RSBItemIO rsb = RSBItemIO.Create(ctx);
          FileStream _in = null;
          StreamReader _inStream = null;
          try
          {
            _in = new FileStream((String)file, FileMode.Open, FileAccess.Read);
            _inStream = new StreamReader(_in, Encoding.UTF8);
            rsb.Read(_inStream);
          }
          catch (Exception ex)
          {
            // Any failure in the try, including one thrown by rsb.Read, is reported with this
            // single message, and the original exception is not carried along.
            throw new RSBException("rsb:read", "Unable to open the file.");
          }
          finally
          {
            // Closing sits in its own try, so an error during close cannot replace the exception
            // thrown from the catch above. The reader is closed before the stream beneath it.
            try
            {
              if (_inStream != null)
                _inStream.Close();
              if (_in != null)
                _in.Close();
            }
            catch (Exception ex)
            { }
          }
        }
        else
        {
          throw new RSBException("rsb:read", "Unable to find the file specified.");
        }
      }
      else
      {
        throw new RSBException("rsb:read", "The file name cannot be null.");
      }
    }
  }
}
