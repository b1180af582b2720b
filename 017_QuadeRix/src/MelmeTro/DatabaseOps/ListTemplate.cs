/*
 * Lists the template names stored for a port, tagging each with its direction. A missing or empty
 * Direction lists both the send folder (GetPortType) and the receive folder (GetOutputTemplate).
 * Send or Receive, matched case-insensitively, lists only that folder. Each .xml file found yields
 * one item holding its name without the extension. IO failures are rewrapped as RSBException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;

using MelmeTro;
using QuadeRix;
using MelmeTro.DbOps;

namespace MelmeTro.DatabaseOps
{
 public class ListTemplate: RSBOperation 
  {
     internal sealed class DirectoryScope {
         internal QuadeRix.IFileAccessor Directory;
     }
     internal sealed class ListingState {
         internal int Index, Total;
         internal QuadeRix.TextBuffer2 Row;
     }
    public string Info()
    {
      return "<rsb:info desc='List template file(s).'>" +
"<input name='PortId'          desc='Port ID' required='true'/>" +
"<input name='Direction'     desc='The direction of the transportation.' values='Send,Receive'/>" +
"<output name='TemplateName'   desc='Template name.'/>" +
"</rsb:info>";
    }


    public void Exec(RSBContext ctx)
    {
      try
      {
        RssConnector  port = (RssConnector)Port2.GetPort(DbHelper.ReadDataPath(ctx) , ctx.GetInput("portid"));

        Object direction = ctx.GetInput("Direction")  ; 

        // When FileExists is false for the send path, this direction is skipped silently instead
        // of failing.
        if ((FileUtils.IsNullOrEmpty(direction as string) || FileUtils.EqualsIgnoreCase((string ) direction , "Send")) && (FileUtils.FileExists (port.GetPortType ())))
        {
           foreach (String file in FileUtils.SplitString (port.GetPortType (), "*.xml"))
              {
                ctx.SetOutput ("Direction" , "Send");
                ctx.SetOutput("TemplateName" , FileUtils.GetFileNameWithoutExtension (ctx , file)) ;              
                ctx.PushItem();
              }
         }

          // This check runs independently of the Send block, so with no direction given, all Send
          // items come out before any Receive items.
          if ((FileUtils.IsNullOrEmpty(direction as string) || FileUtils.EqualsIgnoreCase((string ) direction , "Receive")) && (FileUtils.FileExists (port.GetOutputTemplate ())))
        {
           foreach (String file in FileUtils.SplitString (port.GetOutputTemplate (), "*.xml"))
              {
                ctx.SetOutput ("Direction" , "Receive");
                ctx.SetOutput("TemplateName" , FileUtils.GetFileNameWithoutExtension (ctx , file)) ;              
                ctx.PushItem();
              }
          }
      }
      catch(IOException e)
      {
        // Only IOException is converted here; any other exception propagates unchanged.
        throw new RSBException("ListTemplate" , FileUtils.ExceptionMessage (e) ,e);
      }
    }
  }
}
