/*
 * Asks an SMTP server to expand a name or mailing list and returns the expanded addresses, the
 * protocol log and the server certificate's issuer and subject as outputs. The Smtp component is
 * built with this object as its event listener. While the Expand call runs, FireExpand,
 * FirePITrail and FireSSLServerAuthentication fill the fields below. Exec reads those fields only
 * after Expand returns, and the finally block closes the connection.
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
public class Expand : Core, RSBOperation, RSBEventListener {
internal string _certIssuer = "";
internal string _certSubject = "";
/// <summary>
/// Protocol trail lines, appended by FirePITrail in the order the component reports them.
/// </summary>
internal ArrayList _log = new ArrayList();
/// <summary>
/// Expanded addresses, appended one per FireExpand callback.
/// </summary>
internal ArrayList _address = new ArrayList();

public void  Exec (RSBContext ctx) {
   Smtp smtp = null;
   try {
     smtp = new Smtp(this);
     smtp.StartMode = GetStartMode(ctx);
 
     SetCommonInput(ctx, smtp);

     smtp.Expand (ctx.GetInput("email"));

     // Certificate outputs are written only when both values were captured. If either is still
     // empty, for example because no certificate event arrived, neither output is set.
     if (!(_certIssuer == "" || _certSubject == "")) {
         ctx.SetOutput("ssl:issuer", _certIssuer);
         ctx.SetOutput("ssl:subject", _certSubject);
     }

     // Each entry becomes one more value of the repeated log# output, in arrival order.
     for (int i = 0; i < _log.Count; i++) {
        ctx.SetOutput("log#", (((String)(_log[i]))));
     }
     for (int i = 0; i < _address.Count; i++) {
        ctx.SetOutput("address#", (((String)(_address[i]))));
     }

     ctx.PushItem("Verification status for " + ctx.GetInput("email"), "Email server " + ctx.GetInput("server") + "\x0027s response to a verify request for email address " + ctx.GetInput("email") + ".");
   } finally {
     // Runs even when Expand throws, so an open connection is logged off whether the request
     // succeeds or fails.
     if (smtp != null && smtp.IsConnected == true)
       smtp.LogoffAndDisconnect();
   }
}

public string Info() {
   InfoList ilist = new InfoList();
   ilist.Add("<rsb:info desc='Asks the MailServer to expand a name or mailing list.'>");
   ilist.Add(SmtpOpsu.OpsNamespaceBuilder.BuildNamespaceXml("smtp"));
   ilist.Add(QuadeRix.SslCertificateCommand.SslInputDefs);
   ilist.Add("<input name=server      desc='The SMTP server to verify with.' required=true source=smtp_server/>");
   ilist.Add("<input name=port        desc='The SMTP port to connect with.' default='25' source=smtp_port />");
   ilist.Add("<input name=sslmode     desc='The SSL mode to use while connecting to your server.' default='NONE' values='NONE,IMPLICIT,EXPLICIT' source=smtp_sslmode />");
   ilist.Add("<input name=email       desc='The name or list to expand.' required=true/>");
   ilist.Add("<output name=log#       desc='The log for all the communication between the client and the server.'/>");
   ilist.Add("<output name=address#   desc='The address of the list to expand.'/>");
   ilist.Add("</rsb:info>");
   string result = ilist.SToS();
   return result;
}

public void  FireConnectionStatus (String connectionEvent, int statusCode, String description) {
}

public void  FireEndTransfer (int direction) {
}

public void  FireError (int errorCode, String description) {
}

public void  FireExpand (String address) {
   _address.Add(address);
}

public void  FirePITrail (int direction, String message) {
   _log.Add(message);
}

public void  FireStartTransfer (int direction) {
}

public void  FireTransfer (int direction, long bytesTransferred, int percentDone) {
}

public void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
{
   // Each certificate event overwrites the previous values, so the last certificate reported is
   // the one that is output.
   _certIssuer = issuer;
   _certSubject = subject;
}


public void FireSSLStatus(String status) { }

}
}
