/*
 * Looks up the mail servers for an email address through the RDNS component and outputs the best
 * server, the query status and every mail server reported. RDNS calls FireResponse during MXQuery,
 * and each call appends a server name to _response. Exec then writes that list after the query
 * returns. If no DNS server is given as input, Exec takes the DNS servers of a network adapter
 * from a Netinfo component.
 */
using System;
using System.Collections;
using MelmeTro;
using nsoftware.BribeNex;
using nsoftware.BribeNexX;
using nsoftware.BribeNexS;
using nsoftware.Sys;

namespace MelmeTro.SmtpOps
{
public class MXQuery : Core, RSBOperation, RDNSEventListener, NetinfoEventListener {
/// <summary>
/// Mail server names collected by FireResponse during one MXQuery call.
/// </summary>
internal ArrayList _response = new ArrayList();

   public void  Exec (RSBContext ctx) {
      RDNS rdns = new RDNS(this);

      // Timeout and port are read through the utility property lookup by name instead of directly
      // from ctx.GetInput.
      rdns.Timeout = MelmeTro.Utilities.GetRSSPropertyInt(ctx, "timeout", "smtpmxquery");
      // The server is assigned first and then replaced by the block below when the input is empty,
      // so an explicit server always takes precedence.
      rdns.Server = ctx.GetInput("server");

      if (ctx.GetInput("server") == "")
      {
        // No DNS server was passed in - lets use the default DNS
        Netinfo netinfo = new Netinfo(this);
        // The adapter index is set before AdapterDNSServers is read, so the DNS servers of adapter
        // 1 become the query target.
        netinfo.AdapterIndex = 1;
        rdns.Server = netinfo.AdapterDNSServers;
      }

      rdns.Port = MelmeTro.Utilities.GetRSSPropertyInt(ctx, "port", "smtpmxquery");

      string localHost = ctx.GetInput("localhost");
      // LocalHost is assigned only for a non-empty input, so otherwise the component keeps its own
      // default binding.
      if ( !String.IsNullOrEmpty(localHost))
      {
         rdns.LocalHost = localHost;
      }

      rdns.MXQuery (ctx.GetInput("email"));

      ctx.SetOutput("bestserver", rdns.BestServer);
      ctx.SetOutput("status", rdns.Status);
      // Servers are written in callback order, and a name reported twice appears twice.
      for (int i = 0; i < _response.Count; i++) {
         ctx.SetOutput("mailserver#", (((String)(_response[i]))));
      }

      ctx.PushItem("Listing for mail servers responsible for " + ctx.GetInput("email") + ".", "The best server for this email address is " + rdns.BestServer + ".");
   }


   public string Info() {
      InfoList ilist = new InfoList();
      ilist.Add("<rsb:info desc='Retrieves the best mail servers to use for a particular email recipient address.'>");
      ilist.Add(SmtpOpsu.OpsNamespaceBuilder.BuildNamespaceXml("smtp"));
      ilist.Add("<input name=email           desc='The email address to resolve.' required='true'/>");
      ilist.Add("<input name=server          desc='DNS server to query. If not specified, the operation will automatically use the default DNS server of the first network interface it finds.' required='true'/>");
      ilist.Add("<input name=port            desc='DNS server port to query.' default='53'/>");
      ilist.Add("<input name=timeout         desc='The maximum amount of time to wait for the operation to complete, in seconds.' default='30'/>");
      ilist.Add("<input name=localhost       desc='The name of the local host or user-assigned IP interface through which connections are initiated or accepted. Potentially useful on servers with multiple network interfaces.' />");
      ilist.Add("<input name=useipv6         desc='Whether or not to use IPv6.' values='FALSE,TRUE' default='FALSE' />");
      ilist.Add("<output name=bestserver     desc='The best server for the email specified.'/>");
      ilist.Add("<output name=status         desc='Status of the request. &apos;OK&apos; upon successful completion.'/>");
      ilist.Add("<output name=mailserver#    desc='The mail servers returned in the query.' />");
      ilist.Add("</rsb:info>");
      string result = ilist.SToS();
      return result;
   }


   public void  FireError(int errorCode, String description){ 
   }

   public void  FireRequestComplete(int requestId, int statusCode, String description){ 
   }

   public void  FireResponse(int requestId, String domain, String mailServer, int precedence, int timeToLive, int statusCode, String description, bool authoritative){ 
      // Every response is recorded whatever its statusCode, so failed entries still reach the
      // mailserver# output.
      _response .Add(mailServer);
   }

} }
