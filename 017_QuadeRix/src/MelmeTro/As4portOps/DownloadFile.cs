/*
 * Pulls pending AS4 messages for one port, once for each configured MPC, saves what arrives and
 * sends a receipt back. Setup loads the AS4 profile and the port from the context, and CanReceive
 * throttles automated runs by the port's pull interval. ReceiveMessages then builds a fresh
 * ConnectionClient2 for each MPC through BuildSender. The first payload becomes the body of a
 * MimeMessage3 handed to PushMessage, and later payloads are written to the receive folder as
 * attachments. The client reports events through the IMessageSink methods; only the TLS server
 * callback changes behaviour, using a flag BuildSender may set.
 */
using System;
using System.Collections;

using QuadeRix;
using MelmeTro.PortOps;
using MelmeTro.BeldeVio;
using MelmeTro.RnifportOps;
using MelmeTro.OpenpgpportOps;
using MelmeTro.ScpportOps;


namespace MelmeTro.As4portOps
{
  using CertificateHelper = QuadeRix.CertificateHelper; // not the global one of 015
  /// <summary>
  /// Download files from AS4 message box.
  /// </summary>
  public class DownloadFile : ReceiveFileOpBase, IMessageSink
  {
    /// <summary>
    /// Error code the client raises when a pull finds nothing; together with a single EBMS:0006
    /// error it marks an empty pull rather than a failure.
    /// </summary>
    private const int EmptyPullErrorCode = 1213;

    /// <summary>
    /// Client for the MPC being pulled; it is replaced on each loop pass and still read by that
    /// pass's finally block.
    /// </summary>
    private ConnectionClient2 asyncSender;
    private ConnectionSettings8 asyncSndrProf;
    private PortInfo asyncRcvrProf;
    /// <summary>
    /// One-element array so NotifyAttachment can read the choice BuildSender makes; once set to
    /// true, nothing in this class sets it back.
    /// </summary>
    private bool[] authenticationAccepted = new bool[1];

    /// <summary>
    /// Method to return the service description.
    /// </summary>
    /// <returns></returns>
    public string GetInfo()
    {
      return @"<rsb:info title='DownloadFile' description='Pull files for this port.'>    <input  name='portid'           desc='The id of the port.' required='true'/>    <output name='result'           desc='The result for the transaction.' />    <output name='messageid'        desc='The message Id.'/>  </rsb:info>";
    }

    /// <summary>
    /// Pulls the messages of every configured MPC.
    /// </summary>
    protected override void ReceiveMessages()
    {
      // Outcome passed to PushMessage: 2 after a completed pull, 1 on failure, and 3 when the pull
      // worked but the receipt failed.
      int Res = 0;
      WriteLog("Start Pulling files.");

      // Splits the port's comma-separated MPC setting and drops empty entries, so "a,,b" leaves
      // the two aliases a and b.
      ArrayList allMPCAlieses = new ArrayList();
      string mpcSetting = asyncRcvrProf.Mpc();
      if (!FileUtils.IsNullOrEmpty(mpcSetting))
      {
        string[] aliasArr = FileUtils.SplitByChar(mpcSetting, true, ',');
        if (aliasArr != null)
        {
          foreach (string alias in aliasArr)
          {
            if (!FileUtils.IsNullOrEmpty(alias))
            {
              allMPCAlieses.Add(alias);
            }
          }
        }
      }
      // With no aliases, one empty alias stands for the default MPC, so the loop still runs
      // exactly once.
      if (allMPCAlieses.Count == 0)
      {
        allMPCAlieses.Add("");
      }

      for (int i = 0; i < allMPCAlieses.Count; i++)
      {
        string mpcAlias = allMPCAlieses[i] as string;
        if (FileUtils.IsNullOrEmpty(mpcAlias))
        {
          WriteLog("Using default MPC.");
        }
        else
        {
          WriteLog("Using MPC :" + mpcAlias);
        }

        // A new message and client for each MPC keep the ids, log folders and payloads of
        // different pulls apart.
        MimeMessage3 message = new MimeMessage3(MimeMessage3.GenerateMessageId(asyncRcvrProf.GetPortId()));
        string[] attachments = null;
        string errorCode2 = "";

        asyncSender = BuildSender(message);
        try
        {
          // Errors are cleared before the pull so the empty-pull test in the catch block sees only
          // this request's errors.
          asyncSender.SetOriginalMessage(mpcAlias);
          asyncSender.ClearErrors();
          asyncSender.SendPullRequest();
          // Payload 0 becomes the message body; the partner's name is cut to its last segment, and
          // the name rfc1767.edi is replaced by <messageId>.xml.
          if (asyncSender.GetEdiDataCount() > 0)
          {
            if (FileUtils.EqualsIgnoreCase(asyncSender.GetEdiFileName(0), "rfc1767.edi"))
            {
              message.SetFileName(message.GetMessageId() + ".xml");
            }
            else
            {
              message.SetFileName(LocalFileName(asyncSender.GetEdiFileName(0), message.GetMessageId()));
            }
            message.SetContentType(asyncSender.GetEdiContentType(0));
            message.SetBodyBytes(asyncSender.GetEdiContent(0));

            WriteLog("Receive " + message.GetFileName() + " success.");
            // Payloads 1 to n-1 go to attachments[j-1]; with 3 payloads the array has 2 slots,
            // filled for j=1 and j=2.
            if (asyncSender.GetEdiDataCount() > 1)
            {
              attachments = new string[asyncSender.GetEdiDataCount() - 1];
              for (int j = 1; j < asyncSender.GetEdiDataCount(); j++)
              {
                try
                {
                  // Falls back to <messageId>-<j>, and rfc1767.edi becomes <messageId>-<j>.xml, as
                  // for the body.
                  string fileName = LocalFileName(asyncSender.GetEdiFileName(j), message.GetMessageId() + "-" + j);
                  if (FileUtils.EqualsIgnoreCase(fileName, "rfc1767.edi"))
                  {
                    fileName = message.GetMessageId() + "-" + j + ".xml";
                  }
                  // The path returned by ResolveFirstExisting against the receive folder is both
                  // where the bytes are written and what the attachment list records.
                  string finalName = FileUtils.ResolveFirstExisting(fileName, asyncRcvrProf.GetReceiveFolder());
                  FileUtils.WriteAllBytes(context, asyncSender.GetEdiContent(j), finalName);
                  attachments[j - 1] = finalName;
                  WriteLog("Receive Attachment " + fileName + " success.");
                }
                catch (Exception ex)
                {
                  // A failed attachment is only logged: its slot stays null and the remaining
                  // payloads are still saved.
                  WriteError("Receive Attachment #" + j + " Error", ex);
                }
              }
            }
          }
          // Also reached when the pull returned no payloads; Res then has no effect, because
          // PushMessage runs only when payloads exist.
          Res = 2;
        }
        catch (Exception ex)
        {
          // An empty MPC is recognised only by error code 1213 with exactly one client error equal
          // to EBMS:0006; anything else counts as a failure.
          if (ex is MelmeTroErrorException && ((MelmeTroErrorException)ex).GetErrorCode() == EmptyPullErrorCode &&
            asyncSender.GetErrorCount() == 1 &&
            FileUtils.EqualsIgnoreCase(asyncSender.GetErrorCode(0), "EBMS:0006"))
          {
            // When requests are not logged, the client's log directory is still created before
            // moving on.
            if (!asyncRcvrProf.LogRequests())
            {
              FileUtils.CreateFolderRecursive(asyncSender.GetLogDirectory());
            }
            // continue moves to the next MPC, but the finally block below runs first, so log
            // cleanup also happens for empty pulls.
            continue;
          }
          else
          {
            // The error text is stored before rethrowing so the finally block can push the message
            // as failed; the rethrow ends the loop, leaving later MPCs unpulled in this run.
            Res = 1;
            errorCode2 = FileUtils.ExceptionMessage(ex);
            throw;
          }
        }
        finally
        {
          // Runs after success, empty pull and failure alike, tidying the client's log folder for
          // this pull.
          RemoveLog(asyncSender.GetLogDirectory(), asyncSender.GetMessageId());
          // A receipt is sent only when something was received, including when a later step threw
          // after the payloads arrived.
          if (asyncSender.GetEdiDataCount() > 0)
          {
            asyncSender.ClearEdiData();
            // Payloads are cleared, and the signature and encryption requirements set in
            // BuildSender are switched off for the receipt exchange.
            asyncSender.Config("RequireSignature=False");
            asyncSender.Config("RequireEncryption=False");
            try
            {
              asyncSender.SendReceipt();
              WriteLog("Sent Receipt.");
            }
            catch (System.Exception e)
            {
              // A receipt failure turns success into 3 but never overrides a failure already
              // recorded as 1.
              if (Res != 1)
                Res = 3;
              WriteError("Send Receipt Error", e);
            }
            finally
            {
              try
              {
                // The receipt payload is appended to <logDir>/<messageId>.rct; a failure here is
                // only logged and does not stop the message from being pushed.
                FileUtils.AppendText(asyncSender.GetPayload(), FileUtils.CombineRelativePath(asyncSender.GetLogDirectory(), asyncSender.GetMessageId() + ".rct"));
              }
              catch (System.Exception e)
              {
                WriteError("Save Receipt Error", e);
              }

              // Called again so that logs written during the receipt exchange are also copied to
              // .req and .resp.
              RemoveLog(asyncSender.GetLogDirectory(), asyncSender.GetMessageId());
            }

            //Log transaction.
            PushMessage(message, Res, errorCode2, attachments);
          }
        }
      }
    }

    /// <summary>
    /// Set parameters.
    /// </summary>
    /// <param name="context"></param>
    protected override void Setup(RSBContext context)
    {
      // Base setup runs first; the AS4 profile and the port named by the portid input are then
      // shared with the base class through profileInfo and portInfo, and the casts throw if the
      // stored objects have another type.
      base.Setup(context);
      asyncSndrProf = (ConnectionSettings8)ConnectionProfile.GetProfile(profileName, "AS4");
      asyncRcvrProf = (PortInfo)Port2.GetPort(profileName, context.GetInput("portid"));

      this.profileInfo = asyncSndrProf;
      this.portInfo = asyncRcvrProf;
    }

    /// <summary>
    /// For checking whether the business transaction must be processed.
    /// </summary>
    /// <param name="context"></param>
    protected override bool CanReceive(RSBContext context)
    {
      // Manual runs always pull; automated runs are skipped while the time since the last pull is
      // below the port's pull interval.
      if (isAutomation)
      {
        try
        {
          FlexibleDateTime lastRunningDate = asyncRcvrProf.LastPullTimestamp();
          // If reading or comparing the timestamp throws, the error is logged at debug level and
          // the pull goes ahead.
          if (FlexibleDateTime.Create().DiffInterval(lastRunningDate, 2) < asyncRcvrProf.PullInterval())
          {
            logger.Log("debug", "Skipping AS4 Pull.");
            return false;
          }
        }
        catch (Exception e)
        {
          logger.Log("debug", FileUtils.ExceptionMessage(e));
        }

        // The timestamp is saved before the pull starts, so a pull that later fails still restarts
        // the interval.
        asyncRcvrProf.SetLastPullTimestamp(FlexibleDateTime.Create());
        asyncRcvrProf.Save();
      }
      return true;
    }

    /// <summary>
    /// For checking whether the log should be copied to the destination folder.
    /// </summary>
    /// <param name="strProfileName"></param>
    /// <param name="impExtension"></param>
    /// <returns></returns>
    protected override bool ShouldSkipFile(string strProfileName, string impExtension)
    {
      try
      {
        // Returns true when the value equals .log ignoring case, or equals .eml ignoring case
        // while GetPathName of the same value matches impExtension exactly.
        string path = FileUtils.ToStringOrEmpty(strProfileName);
        if (FileUtils.EqualsIgnoreCase(path, ".log"))
          return true;
        if (FileUtils.EqualsIgnoreCase(path, ".eml") && string.Equals(FileUtils.GetPathName(strProfileName), impExtension))
          return true;
        return false;
      }
      catch (Exception e)
      {
        // Any error is rethrown as an RSBException tagged isCopyLog.
        throw new RSBException("isCopyLog", FileUtils.ExceptionMessage(e));
      }
    }

    #region private methods for Sender
    /// <summary>
    /// Build Sender only
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    private ConnectionClient2 BuildSender(MimeMessage3 message)
    {
      // Passing this makes the class the client's event sink; each call configures a new client
      // from the port and the AS4 profile, and a missing certificate for a required feature throws
      // RSBException before any request is sent.
      ConnectionClient2 asyncSender = new ConnectionClient2(this);
      // The port's pull URL wins; the general URL is used only when the pull URL is empty.
      if (!FileUtils.IsNullOrEmpty(asyncRcvrProf.PullUrl()))
      {
        asyncSender.SetUrl(asyncRcvrProf.PullUrl());
      }
      else
      {
        asyncSender.SetUrl(asyncRcvrProf.Url());
      }

      // Token credentials are set only when a token user is configured.
      if (!FileUtils.IsNullOrEmpty(asyncRcvrProf.TokenUser()))
      {
        asyncSender.SetTokenUser(asyncRcvrProf.TokenUser());
        asyncSender.SetTokenPassword(asyncRcvrProf.TokenPassword());
        asyncSender.SetTokenPasswordType(asyncRcvrProf.TokenPasswordType());
      }

      // To verify the partner's signature, the verification certificate is preferred, then the
      // encryption certificate; with neither, the build fails.
      if (asyncRcvrProf.RequireSignature())
      {
        if (!FileUtils.IsNullOrEmpty(asyncRcvrProf.VerificationCertificate()))
        {
          asyncSender.SetAcceptedServerCert(QuadeRix.CertificateHelper.GetCertificateType(asyncRcvrProf.VerificationCertificate()), asyncRcvrProf.VerificationCertificate(), null, "*");
        }
        else if (!FileUtils.IsNullOrEmpty(asyncRcvrProf.EncryptionCertificate()))
        {
          asyncSender.SetAcceptedServerCert(QuadeRix.CertificateHelper.GetCertificateType(asyncRcvrProf.EncryptionCertificate()), asyncRcvrProf.EncryptionCertificate(), null, "*");
        }
        else
        {
          throw new RSBException("BuildSender", "No partner certificate specified, and verification is required for this partner.");
        }
        asyncSender.Config(@"RequireSignature=True");
      }

      // Decryption needs the private certificate from the AS4 profile, with no fallback.
      if (asyncRcvrProf.RequireEncryption())
      {
        if (!FileUtils.IsNullOrEmpty(asyncSndrProf.GetPrivateCertificate()))
        {
          asyncSender.SetCertificate(QuadeRix.CertificateHelper.GetCertificateType(asyncSndrProf.GetPrivateCertificate()), asyncSndrProf.GetPrivateCertificate(), asyncSndrProf.GetPrivateCertificatePassword(), asyncSndrProf.GetPrivateCertificateSubject());
        }
        else
        {
          throw new RSBException("BuildSender", "No private certificate specified, and decryption is required for this partner.");
        }
        asyncSender.Config(@"RequireEncryption=True");
      }

      // Signing prefers the dedicated signing certificate and falls back to the private
      // certificate.
      if (asyncRcvrProf.UseSigning())
      {
        if (!FileUtils.IsNullOrEmpty(asyncSndrProf.GetSigningCertificate()))
        {
          asyncSender.SetSignerCert(QuadeRix.CertificateHelper.GetCertificateType(asyncSndrProf.GetSigningCertificate()), asyncSndrProf.GetSigningCertificate(), asyncSndrProf.GetSigningCertificatePassword(), asyncSndrProf.GetSigningCertificateSubject());
        }
        else if (!FileUtils.IsNullOrEmpty(asyncSndrProf.GetPrivateCertificate()))
        {
          asyncSender.SetSignerCert(QuadeRix.CertificateHelper.GetCertificateType(asyncSndrProf.GetPrivateCertificate()), asyncSndrProf.GetPrivateCertificate(), asyncSndrProf.GetPrivateCertificatePassword(), asyncSndrProf.GetPrivateCertificateSubject());
        }
        else
        {
          throw new RSBException("BuildSender", "No private certificate specified, and signing is required for this partner. Specify a private certificate in your profile settings.");
        }
      }

      asyncSender.SetSignatureAlgorithm(asyncRcvrProf.GetSettingsCursor());
      asyncSender.SetReceiptReplyModeName("ASYNC");

      //which certificate are trust to connect
      string strSSLCertSubject = asyncRcvrProf.SslServerCertificate();
      if (!FileUtils.IsNullOrEmpty(strSSLCertSubject))
      {
        // A subject of "*" accepts any TLS server certificate through NotifyAttachment; any other
        // value is loaded as the accepted SSL certificate.
        if (string.Equals(strSSLCertSubject, "*") && authenticationAccepted != null)
        {
          authenticationAccepted[0] = true;
        }
        else
        {
          asyncSender.SetSslCert(QuadeRix.CertificateHelper.GetCertificateType(asyncRcvrProf.SslServerCertificate()), asyncRcvrProf.SslServerCertificate(), null, "*");
        }
      }

      // Logs go to <received subfolder>/<message id>, the folder that RemoveLog later tidies
      // through GetLogDirectory.
      asyncSender.SetLogDirectory(FileUtils.CombineRelativePath(asyncRcvrProf.GetReceivedSubfolder(), message.GetMessageId()));
      asyncSender.SetAsyncReceiptInfoDir(asyncRcvrProf.GetPendingInfoFolder());
      // The client's message id is a second generated id joined to the port identifier with @, so
      // id X and identifier Y give X@Y.
      asyncSender.SetMessageId(AddressUtil.BuildAddress(MimeMessage3.GenerateMessageId(asyncRcvrProf.GetPortId()), asyncRcvrProf.Identifier()));

      // Debug logging records full incoming and outgoing messages; otherwise traffic is logged
      // only when LogRequests is set, and the log options are empty when it is not.
      if (asyncRcvrProf.IsLogDebug())
      {
        asyncSender.Config(@"LogLevel=2");
        asyncSender.Config(@"LogOptions=Incoming, Outgoing, IncomingMessage, OutgoingMessage");
      }
      else
      {
        asyncSender.Config(@"LogLevel=1");
        if (asyncRcvrProf.LogRequests())
        {
          asyncSender.Config(@"LogOptions=Incoming, Outgoing");
        }
        else
        {
          asyncSender.Config(@"LogOptions=");
        }
      }
      //ENTSOG
      if (FileUtils.EqualsIgnoreCase(asyncRcvrProf.BusinessProfile(), "ENTSOG"))
      {
        asyncSender.SetProfileName("ENTSOG");
      }

      return asyncSender;
    }


    /// <summary>
    /// Reduces a name given by the partner to its last path segment.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="fallback"></param>
    /// <returns></returns>
    private static string LocalFileName(string name, string fallback)
    {
      // Keeps the text after the last / or \; null gives an empty name, and "in/sub\a.xml" gives
      // "a.xml".
      string baseName = name == null ? "" : name.Substring(name.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
      // Empty results, . and .., and any name containing a colon use the fallback, so "dir/" and
      // "C:x.edi" both yield it.
      if (baseName.Length == 0 || baseName == "." || baseName == ".." || baseName.IndexOf(':') >= 0)
      {
        return fallback;
      }
      return baseName;
    }

    /// <summary>
    /// Remove the component log and rename the request and response logs.
    /// </summary>
    /// <param name="as4LogDir"></param>
    /// <param name="logFileName"></param>
    private void RemoveLog(string as4LogDir, string logFileName)
    {
      // Each step has its own try, so a failed delete does not stop the copies; errors are only
      // logged.
      String logF = FileUtils.CombineRelativePath(as4LogDir, logFileName);
      try
      {
        // Deletes <logDir>/<id>.log, the component log.
        FileUtils.DeleteDirectory(logF + ".log");
      }
      catch (Exception e)
      {
        WriteError("Delete Component Log Error", e);
      }
      // The .dat.out and .dat.in files are copied, not moved, to .req and .resp when they exist.
      try
      {
        String reqF = logF + ".dat.out";
        if (FileUtils.FileExists(reqF))
        {
          FileUtils.CopyFileIfNewer(reqF, logF + ".req");
        }
        String respF = logF + ".dat.in";
        if (FileUtils.FileExists(respF))
        {
          FileUtils.CopyFileIfNewer(respF, logF + ".resp");
        }
      }
      catch (Exception e)
      {
        WriteError("Rename Log Error", e);
      }
    }
    #endregion

    #region Component Event

    /// <summary>
    /// Logs the Connected event.
    /// </summary>
    /// <param name="statusCode">Status code</param>
    /// <param name="description">Description</param>
    public void NotifyStatus(int statusCode, string description)
    {
      // Each notification method here only writes a log line with its fixed label, except
      // NotifyAttachment, and two of them do nothing.
      WriteLog("[" + "Connected" + "]: " + "StatusCode: " + statusCode + " " + "Description: " + description);
    }

    /// <summary>
    /// Logs the Disconnected event.
    /// </summary>
    /// <param name="statusCode">Status code</param>
    /// <param name="description">Description</param>
    public void NotifyWarning(int statusCode, string description)
    {
      WriteLog("[" + "Disconnected" + "]: " + "StatusCode: " + statusCode + " " + "Description: " + description);
    }

    /// <summary>
    /// Logs the EndTransfer event.
    /// </summary>
    /// <param name="direction">Transfer Direction</param>
    public void NotifyCode(int direction)
    {
      WriteLog("[" + "EndTransfer" + "]: " + "Direction: " + direction);
    }

    /// <summary>
    /// Logs the Error event.
    /// </summary>
    /// <param name="errorCode">Error Code</param>
    /// <param name="description">Error Description</param>
    public void OnAllocate(int errorCode, string description)
    {
      WriteLog("[" + "Error" + "]: " + "ErrorCode: " + errorCode + " " + "Description: " + description);
    }

    public void NotifyMessage(string first, string second)
    {
    }

    /// <summary>
    /// Logs the Log event.
    /// </summary>
    /// <param name="logType">Log Type</param>
    /// <param name="message">Log Message</param>
    public void OnNameChanged(string logType, string message)
    {
      WriteLog("[" + "Log" + "]: " + "Type: " + logType + " " + "Message: " + message);
    }

    /// <summary>
    /// Logs the RecipientInfo event.
    /// </summary>
    /// <param name="issuer">Issuer</param>
    /// <param name="serialNumber">SerialNumber</param>
    /// <param name="encryptionAlgorithm">EncryptionAlgorithm</param>
    /// <param name="subjectKeyIdentifier">SubjectKeyIdentifier</param>
    public void OnFieldsWritten(string issuer, string serialNumber, string encryptionAlgorithm, string subjectKeyIdentifier)
    {
      WriteLog("[" + "RecipientInfo" + "]: " + "Issuer: " + issuer + " " + "SerialNumber: " + serialNumber + " " + "EncryptionAlgorithm: " + encryptionAlgorithm + " " + "SubjectKeyIdentifier: " + subjectKeyIdentifier);
    }

    public void NotifyFullRecord(string first, string second, string third, string fourth, string fifth, bool flag)
    {
    }

    /// <summary>
    /// Logs the SignerCertInfo event.
    /// </summary>
    /// <param name="issuer">Issuer</param>
    /// <param name="serialNumber">SerialNumber</param>
    /// <param name="subjectKeyIdentifier">SubjectKeyIdentifier</param>
    public void OnValueSet(string issuer, string serialNumber, string subjectKeyIdentifier)
    {
      WriteLog("[" + "SignerCertInfo" + "]: " + "Issuer: " + issuer + " " + "SerialNumber: " + serialNumber + " " + "SubjectKeyIdentifier: " + subjectKeyIdentifier);
    }

    /// <summary>
    /// Handles the SSLServerAuthentication event.
    /// </summary>
    /// <param name="certEncoded">Encoded certificate</param>
    /// <param name="certSubject">CertSubject</param>
    /// <param name="certIssuer">CertIssuer</param>
    /// <param name="status">Status</param>
    /// <param name="accept">Accept</param>
    public void NotifyAttachment(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
    {
      // Forces acceptance when BuildSender saw the "*" subject; otherwise accept[0] keeps the
      // value the client passed in, and the log shows the final value.
      if (authenticationAccepted[0])
      {
        accept[0] = true;
      }
      WriteLog("[" + "SSLServerAuthentication" + "]: " + "CertSubject: " + certSubject + " " + "CertIssuer: " + certIssuer + " " + "Status: " + status + " " + "Accept: " + accept[0]);
    }

    /// <summary>
    /// Logs the SSLStatus event.
    /// </summary>
    /// <param name="status">Status</param>
    public void NotifyText(string status)
    {
      WriteLog("[" + "SSLStatus" + "]: " + "Status: " + status);
    }

    /// <summary>
    /// Logs the StartTransfer event.
    /// </summary>
    /// <param name="direction">Transfer Direction</param>
    public void NotifyIndex(int direction)
    {
      WriteLog("[" + "StartTransfer" + "]: " + "Direction: " + direction);
    }

    /// <summary>
    /// Logs the Transfer event.
    /// </summary>
    /// <param name="direction">Transfer Direction</param>
    /// <param name="bytesTransferred">Bytes Transferred</param>
    /// <param name="percentDone">Transfer Percent Done</param>
    /// <param name="transferredData">Transferred Data</param>
    public void NotifyBlock(int direction, long bytesTransferred, int percentDone, byte[] transferredData)
    {
      // Only the byte count and percentage are logged, not transferredData.
      WriteLog("[" + "Transfer" + "]: " + "Direction: " + direction + " " + "BytesTransferred: " + bytesTransferred + " " + "PercentDone : " + percentDone);
    }

    #endregion
  }
}
