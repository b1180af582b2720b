/*
 * Sends an SMTP verify request for one address and returns the server's reply to it, the full
 * protocol log and certificate details. The Smtp component reports each trail message to
 * FirePITrail, which keeps the log. FirePITrail also uses _recordNext to capture the message that
 * follows a direction-0 line containing VRFY. For example, "VRFY bob" sets the flag, and the next
 * message, such as the server's reply, becomes _response and clears the flag. Exec reads _response
 * and _log only after Verify returns.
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
  public class VerifyAddress : Core, RSBOperation, RSBEventListener
  {
    internal string _certIssuer = "";
    internal string _certSubject = "";
    internal ArrayList _log = new ArrayList();
    /// <summary>
    /// Set after the VRFY line is seen. It tells the next FirePITrail call to store its message as
    /// the response.
    /// </summary>
    internal bool _recordNext = false;
    internal String _response = "";

    public void Exec(RSBContext ctx)
    {
      Smtp smtp = null;
      try
      {
        smtp = new Smtp(this);
        smtp.StartMode = GetStartMode(ctx);

        SetCommonInput(ctx, smtp);

        smtp.Verify(ctx.GetInput("email"));

        if (!(_certIssuer == "" || _certSubject == ""))
        {
          ctx.SetOutput("ssl:issuer", _certIssuer);
          ctx.SetOutput("ssl:subject", _certSubject);
        }

        // Always written. It stays an empty string if no VRFY line was traced or nothing followed
        // it.
        ctx.SetOutput("response", _response);
        for (int i = 0; i < _log.Count; i++)
        {
          ctx.SetOutput("log#", (((string)(_log[i]))));
        }

        ctx.PushItem("Verification status for " + ctx.GetInput("email"), "Email server " + ctx.GetInput("server") + "\x0027s response to a verify request for email address " + ctx.GetInput("email") + ".");
        // Logs off on the success path. The finally block logs off only if the component still
        // reports a connection, which covers an exception thrown before this point.
        smtp.LogoffAndDisconnect();
      }
      finally
      {
        if (smtp != null && smtp.IsConnected) smtp.LogoffAndDisconnect();
      }
    }

    public string Info()
    {
      InfoList ilist = new InfoList();
      ilist.Add("<rsb:info desc='Asks the server to verify the email address provided in the email attribute.  Please note that some mail servers will not respond to a Verify request.'>");
      ilist.Add(SmtpOpsu.OpsNamespaceBuilder.BuildNamespaceXml("smtp"));
      ilist.Add(Core.COMMON_INPUT);
      ilist.Add(QuadeRix.SslCertificateCommand.SslInputDefs);
      ilist.Add("<input name=server      desc='The SMTP server to connect to.' required=true source=smtp_server/>");
      ilist.Add("<input name=port        desc='The SMTP port to connect with.' default='25' source=smtp_port />");
      ilist.Add("<input name=sslmode     desc='The SSL mode to use while connecting to your server.' default='NONE' values='NONE,IMPLICIT,EXPLICIT' source=smtp_sslmode />");
      ilist.Add("<input name=email       desc='The email address to verify.' required=true/>");
      ilist.Add("<input name=localhost   desc='The name of the local host or user-assigned IP interface through which connections are initiated or accepted. Potentially useful on servers with multiple network interfaces.' />");
      ilist.Add("<input name=useipv6     desc='Whether or not to use IPv6.' values='FALSE,TRUE' default='FALSE' />");
      ilist.Add("<output name=log#       desc='The log for all the communication between the client and the server.'/>");
      ilist.Add("<output name=response   desc='The response from the SMTP server for the VRFY command.'/>");
      ilist.Add("</rsb:info>");
      string result = ilist.SToS();
      return result;
    }

    public void FireConnectionStatus(String connectionEvent, int statusCode, String description) { }

    public void FireEndTransfer(int direction) { }

    public void FireError(int errorCode, String description) { }

    public void FireExpand(String address) { }

    public void FirePITrail(int direction, String message)
    {
      // This check runs before the VRFY test, so the VRFY line itself is never stored. Only the
      // message after it is captured.
      if (_recordNext == true)
      {
        _response = message;
        _recordNext = false;
      }
      // IndexOf with a string argument is case-sensitive, so a lowercase "vrfy" would not set the
      // flag.
      if (direction == 0 && message.IndexOf("VRFY") != -1)
      {
        _recordNext = true;
      }
      _log.Add(message);
    }

    public void FireStartTransfer(int direction) { }

    public void FireTransfer(int direction, long bytesTransferred, int percentDone) { }

    public void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
    {
      // Later certificate events overwrite these values. Exec outputs them only if both are
      // non-empty.
      _certIssuer = issuer;
      _certSubject = subject;
    }

    public void FireSSLStatus(String status) { }
  }
}
