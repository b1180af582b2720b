/*
 * Reads one template file for a port and returns its text as a single output item. The port is
 * looked up from the data path and the PortId input. The direction picks which of the port's two
 * folders to read from. The template name must be a bare file name, and ".xml" is appended to it.
 */
using System;
using System.IO;
using System.Xml.XPath;

using MelmeTro;
using QuadeRix;
using MelmeTro.DbOps;

namespace MelmeTro.DatabaseOps
{
 public class GetTemplate: RSBOperation 
  {
    public string Info()
    {
      return "<rsb:info desc='Save template'>" +
"<input name='PortId'        desc='Port ID' required='true'/>" +
"<input name='Direction'     desc='The direction of the transportation.' values='Send,Receive' required='true'/>" +
"<input name='TemplateName'  desc='Template name.' required='true'/>" +
"<output name='Content'      desc='The content of the template file.'/>" +
"</rsb:info>";
    }


    public void Exec(RSBContext ctx)
    {
      RssConnector  port = (RssConnector)Port2.GetPort(DbHelper.ReadDataPath(ctx) , ctx.GetInput("PortId"));

      // Only Send, compared case-insensitively, selects GetPortType(); any other value, such as
      // "Foo", reads from GetOutputTemplate().
      String dir =   ctx.GetInput("Direction").Equals ("Send" , StringComparison.OrdinalIgnoreCase) ? port.GetPortType () : port.GetOutputTemplate()      ; 

      
      String templateName = ctx.GetInput("TemplateName");
      // Only a bare file name passes. "sub/a" gives GetFileName "a", which differs from the input,
      // and "/a" is rooted, so both throw; this keeps the read inside the chosen folder.
      if (templateName == null || templateName.Length == 0 || Path.IsPathRooted(templateName) || !String.Equals(Path.GetFileName(templateName), templateName, StringComparison.Ordinal))
      {
        throw new ArgumentException("Invalid template name.", "TemplateName");
      }

      String fileName =  FileUtils.CombineRelativePath(dir, templateName + ".xml");

      ctx.SetOutput ("Content"  , FileUtils.ReadAllText (fileName) );
      ctx.PushItem ();           
      }

      /// <summary>
      /// Both arguments are cast to string before EndsWith, so a non-string argument throws
      /// InvalidCastException.
      /// </summary>
      internal static bool MatchesSuffix<T0, T1>(T0 text, T1 suffix, int key1, int key2) where T0 : class where T1 : class
      {
          return ((string)(object)text).EndsWith((string)(object)suffix);
      }

    /// <summary>A secret-key packet's string-to-key specifier and its RSA coefficient u.</summary>
    internal struct TemplateBinding
    {
      internal QuadeRix.ConnectionSettings15 Settings;
      internal QuadeRix.TextBuffer2 Feed;
    }
  }
}
