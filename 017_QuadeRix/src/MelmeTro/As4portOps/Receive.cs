using System;
using QuadeRix;
using MelmeTro.PortOps;

namespace MelmeTro.As4portOps
{
  using CertificateHelper = QuadeRix.CertificateHelper; // not the global one of 015
  /// <summary>
  /// Receives an AS4 message a partner pushes to the partner endpoint (pub/Receive.rsb): the
  /// port is the AS4 port whose identifier (else id) is the From party of the message; the
  /// payloads are filed in its receive folder and the receipt goes back in the response.
  /// </summary>
  public class Receive : ReceiveFileOpBase
  {
    private As4Connection server;

    public override string Info()
    {
      return "<rsb:info desc='Receive a file from an AS4 partner'>" +
        "<output name='result'           desc='The result for the transaction.' />" +
        "<output name='messageid'        desc='The message Id.'/>" +
        "</rsb:info>";
    }

    /// <summary>Reads the request to learn the sending party, and takes its port.</summary>
    protected override void Setup(RSBContext context)
    {
      base.Setup(context);
      profileInfo = ConnectionProfile.GetProfile(profileName, "AS4");
      server = new As4Connection();
      server.OpenSession();
      string party = server.GetAlias();
      TypedList<Port2> ports = Port2.ListPorts(profileName, "AS4");
      for (int i = 0; i < ports.CountItems(); i++)
      {
        PortInfo port = ports.PeekAt(i) as PortInfo;
        if (port != null && FileUtils.EqualsIgnoreCase(FileUtils.DefaultIfEmpty(port.Identifier(), port.GetPortId()), party))
        {
          portInfo = port;
          verboseLogging = port.IsLogDebug();
          logPath = port.GetLogFolder();
        }
      }
    }

    protected override void ReceiveMessages()
    {
      ConnectionSettings8 profile = (ConnectionSettings8)profileInfo;
      MimeMessage3 message = new MimeMessage3(MimeMessage3.GenerateMessageId(portInfo.GetPortId()));
      string[] attachments = null;
      string error = null;
      int status = 1;
      OpenLog(message);
      try
      {
        // The private certificate decrypts the message; the signing certificate (else the
        // private one) signs the receipt.
        string key = profile.GetPrivateCertificate();
        if (!FileUtils.IsNullOrEmpty(key))
        {
          server.AddPayloadItemDetailed(CertificateHelper.GetCertificateType(key), key, profile.GetPrivateCertificatePassword(), profile.GetPrivateCertificateSubject());
        }
        if (!FileUtils.IsNullOrEmpty(profile.GetSigningCertificate()))
        {
          server.AddCertificateEntry(CertificateHelper.GetCertificateType(profile.GetSigningCertificate()), profile.GetSigningCertificate(), profile.GetSigningCertificatePassword(), profile.GetSigningCertificateSubject());
        }
        else if (!FileUtils.IsNullOrEmpty(key))
        {
          server.AddCertificateEntry(CertificateHelper.GetCertificateType(key), key, profile.GetPrivateCertificatePassword(), profile.GetPrivateCertificateSubject());
        }
        server.CloseSession();
        if (server.GetSegmentCount() > 0)
        {
          message.SetFileName(LocalFileName(server.GetSegmentName(0), message.GetMessageId() + ".dat"));
          message.SetBodyBytes(server.GetSegmentData(0));
          attachments = new string[server.GetSegmentCount() - 1];
          for (int j = 1; j < server.GetSegmentCount(); j++)
          {
            attachments[j - 1] = FileUtils.ResolveFirstExisting(LocalFileName(server.GetSegmentName(j), message.GetMessageId() + "-" + j + ".dat"), portInfo.GetReceiveFolder());
            FileUtils.WriteAllBytes(context, server.GetSegmentData(j), attachments[j - 1]);
          }
        }
        WriteLog("Received " + message.GetFileName() + ".");
        status = 2;
      }
      catch (Exception ex)
      {
        error = FileUtils.ExceptionMessage(ex);
        WriteError("Receive Error", ex);
      }
      finally
      {
        try
        {
          server.StartSession();
        }
        catch (Exception ex)
        {
          if (status == 2)
            status = 3;
          WriteError("Send Receipt Error", ex);
        }
        server.Dispose();
      }
      PushMessage(message, status, error, attachments);
    }

    /// <summary>A name given by the partner reduced to its last path segment.</summary>
    private static string LocalFileName(string name, string fallback)
    {
      string baseName = name == null ? "" : name.Substring(name.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
      return baseName.Length == 0 || baseName == "." || baseName == ".." || baseName.IndexOf(':') >= 0 ? fallback : baseName;
    }
  }
}
