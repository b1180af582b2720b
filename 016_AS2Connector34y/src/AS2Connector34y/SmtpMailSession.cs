/*
 * Sends one mail message over SMTP. It gathers the sender, recipients, header values and body,
 * builds the header block, then runs the RSET, MAIL FROM, RCPT TO and DATA exchange after an
 * optional connect, HELO/EHLO, STARTTLS and AUTH step. ExecuteAction is the entry point for every
 * operation. Under SyncRoot it stores the requested mode in m_oSecure.MaxRetries, which acts as a
 * busy flag, and dispatches the work. Its finally block disconnects when it opened the connection
 * itself, rethrows any stored ConnectorException2 and clears the mode. Most settings live in
 * m_oSecure, whose field names do not match their use here: Host holds the sender, UserName the
 * subject, Password Reply-To and Timeout the header fold width. When m_oSecure.EncryptionMode
 * holds a stream, commands are written to it and no replies are read.
 */
using System;
using System.IO;

namespace AS2Connector34y
{
  internal sealed class SmtpMailSession : As2Connection
  {
    private bool m_bExtendedCommands;
    /// <summary>
    /// When false, a failed RCPT TO for a recipient at position 2 is passed to ReportError and
    /// sending goes on; when true the exception propagates out of SmtpMail.
    /// </summary>
    private bool m_bStopOnBccErrors;
    /// <summary>
    /// Text that GetBodyBytes encodes into m_byMessage when m_byMessage is null.
    /// </summary>
    private string m_strAttachment;
    private string m_strHello;
    private string m_strCustomCommand;
    private string m_strReturnPath;
    private bool m_bKeepQueue;
    /// <summary>
    /// Body bytes sent after the headers; null makes GetBodyBytes rebuild them from
    /// m_strAttachment.
    /// </summary>
    private byte[] m_byMessage;
    private string m_strDispositionNotificationTo;
    private int m_iPriority;
    /// <summary>
    /// Message-Id produced by ComposeMessage(true) while Title is "*"; a later
    /// ComposeMessage(false) reuses it, so both compositions carry the same id.
    /// </summary>
    private string m_strMessageIDHash;
    /// <summary>
    /// When true and no stream is set, SmtpMail sends RSET before MAIL FROM.
    /// </summary>
    private bool m_bSendRSET;
    /// <summary>
    /// Passed to both the XOAUTH2 and the PLAIN token builders.
    /// </summary>
    private string m_strAuthorizationIdentity;
    private SelfFeedSettings.SelfFeedFields m_oSecure;

    public SmtpMailSession(object oParent, object oRuntime) : base(oParent, oRuntime)
    {
      m_oSecure = new SelfFeedSettings.SelfFeedFields();
      // MaxRetries holds the running ExecuteAction mode; 0 means idle, and ExecuteAction refuses
      // to start while it is non-zero.
      m_oSecure.MaxRetries = 0;
      // Timeout is the header fold width that GetRecipientAddressList uses while FoldHeaders
      // (isFinished) is true.
      m_oSecure.Timeout = 72;
      m_bExtendedCommands = true;
      // UseSsl and IsEnabled carry the StopOnToErrors and StopOnCcErrors options; both default to
      // true, so a rejected To or Cc recipient aborts the send.
      m_oSecure.UseSsl = true;
      m_oSecure.IsEnabled = true;
      m_bStopOnBccErrors = false;

      m_oSecure.Host = "";
      m_oSecure.Password = "";
      m_oSecure.UserName = "";
      m_oSecure.DirectoryPath = "";
      m_strAttachment = "";
      m_strHello = "";
      m_strCustomCommand = "";
      m_oSecure.CertificatePath = "";
      m_oSecure.Label = "";
      m_strReturnPath = "";
      // Null means commands go over the connection and replies are read; a stream makes SendMail
      // skip authentication and RSET.
      m_oSecure.EncryptionMode = null;
      m_bKeepQueue = false;
      m_byMessage = ComponentBase.EmptyBytes;
      m_oSecure.KeyName = "";
      m_strDispositionNotificationTo = "";
      m_iPriority = 0;
      m_oSecure.BufferSize = 0;
      port = 0;
      certificate = null;
      // "*" in FileExtension (Date) and Title (Message-Id) means ComposeMessage generates the
      // value; any other text is used as is, and an empty string drops the header.
      m_oSecure.FileExtension = "*";
      m_oSecure.Description = "";
      m_oSecure.Title = "*";
      m_strMessageIDHash = "";
      isCompleted = false;
      // Recipient list of NamedToken entries: position 0 is To, 1 is Cc, and 2 is governed by
      // StopOnBccErrors.
      m_oSecure.SecurityMode = new SegmentArrayList();
      partnerHeader = new SegmentArrayList();
      m_oSecure.Cipher = "";
      // isFinished is the FoldHeaders option.
      isFinished = true;
      m_bSendRSET = true;
      m_strAuthorizationIdentity = "";
      m_oSecure.Banner = "MD5";
      // A Certificate2 parent receives every event callback below; with any other parent those
      // events are dropped.
      if (oParent is Certificate2)
        certificate = (Certificate2) oParent;
      yG(ComponentBase.CrLfBytes);
      // ConnectorException2 from these setup calls is swallowed, so construction always goes on to
      // ResetState.
      try
      {
        yE(4096);
        yn(262144);
        yh(25);
      }
      catch (ConnectorException2)
      {
      }
      ResetState();
      expectedStatus = 25;
    }

    public override void SetMode(int iMode)
    {
      if (iMode == 6)
      {
        tu = true;
      }
      base.SetMode(iMode);
    }

    /// <summary>
    /// Each branch matches one option name. When M() is true, the current value is returned as
    /// text; otherwise the value read from the reader is stored. Names not matched here go to the
    /// base class.
    /// </summary>
    protected internal override string ApplyConfig(IOptionReader traversal)
    {
      string strInitStr = "";

      if (traversal.e("KeepQueue"))
      {
        if (traversal.M())
          strInitStr = "" + m_bKeepQueue;
        else
          m_bKeepQueue = traversal.D();
      }
      else if (traversal.e("MaxHeaderLength"))
      {
        if (traversal.M())
          strInitStr = "" + GetMaxHeaderLength();
        else
          SetMaxHeaderLength(traversal.G());
      }
      else if (traversal.e("AllowEmptyTo"))
      {
        if (traversal.M())
          strInitStr = "" + IsEmptyToAllowed();
        else
          SetEmptyToAllowed(traversal.D());
      }
      else if (traversal.e("Hello"))
      {
        if (traversal.M())
          strInitStr = "" + GetHeloDomain();
        else
          SetHeloDomain(traversal.O());
      }
      else if (traversal.e("StopOnBccErrors"))
      {
        if (traversal.M())
          strInitStr = "" + m_bStopOnBccErrors;
        else
          m_bStopOnBccErrors = traversal.D();
      }
      else if (traversal.e("StopOnToErrors"))
      {
        // StopOnToErrors is stored in m_oSecure.UseSsl, and StopOnCcErrors below in
        // m_oSecure.IsEnabled.
        if (traversal.M())
          strInitStr = "" + m_oSecure.UseSsl;
        else
          m_oSecure.UseSsl = traversal.D();
      }
      else if (traversal.e("StopOnCcErrors"))
      {
        if (traversal.M())
          strInitStr = "" + m_oSecure.IsEnabled;
        else
          m_oSecure.IsEnabled = traversal.D();
      }
      else if (traversal.e("OtherHeaders"))
      {
        // OtherHeaders reads through this class's WaitForResponse, which returns the extra header
        // text, and writes through SetSubject, which stores it.
        if (traversal.M())
          strInitStr = WaitForResponse();
        else
          SetSubject(traversal.e());
      }
      else if (traversal.e("ReturnPath"))
      {
        // ReturnPath reads through TryReceive and writes through SetOverrideFrom, both backed by
        // m_strReturnPath.
        if (traversal.M())
          strInitStr = TryReceive();
        else
          SetOverrideFrom(traversal.e());
      }
      else if (traversal.e("FoldHeaders"))
      {
        if (traversal.M())
          strInitStr = "" + isFinished;
        else
          isFinished = traversal.D();
      }
      else if (traversal.e("AuthorizationIdentity"))
      {
        if (traversal.M())
          strInitStr = "" + m_strAuthorizationIdentity;
        else
          m_strAuthorizationIdentity = traversal.O();
      }
      else if (traversal.e("MessageIdAlgorithm"))
      {
        // The algorithm name is kept in Banner; ComposeMessage compares it to "md5" ignoring case
        // when it builds a Message-Id.
        if (traversal.M())
          strInitStr = m_oSecure.Banner;
        else
          m_oSecure.Banner = traversal.O();
      }
      else if (traversal.e("SendRSET"))
      {
        if (traversal.M())
          strInitStr = "" + m_bSendRSET;
        else
          m_bSendRSET = traversal.D();
      }
      else
        strInitStr = base.ApplyConfig(traversal);
      return strInitStr;
    }

    /// <summary>
    /// Mode 3 authenticates when no stream is set, composes with a fresh Date and Message-Id, and
    /// sends with MAIL FROM.
    /// </summary>
    public void SendMail()
    {
      ExecuteAction(3);
    }

    /// <summary>
    /// Unlike SendCommandData, this neither checks the reply code nor reads continuation lines; it
    /// only traces the reply.
    /// </summary>
    private void SendLine(string strCommand)
    {
      OnTrace(0, strCommand);
      A(strCommand, "\r\n");
      OnTrace(1, response);
    }

    internal void SendCommand(string strCommand)
    {
      SendCommandData(strCommand, null);
    }

    /// <summary>
    /// With a stream, the command is written to it and no reply is read, and an IOException becomes
    /// error 304. Without one, reply lines are read until a final line arrives. A "250-SIZE" line
    /// followed by "250 OK" reads both and returns on the second. A 3xx reply such as 334 or 354
    /// also returns, so callers can send the next step.
    /// </summary>
    internal void SendCommandData(string strCommand, EdiStream secure)
    {
      // AuthenticateConnection passes null right after connecting; only the tracing is skipped for
      // it.
      if (strCommand != null)
        OnTrace(0, strCommand);
      if (secure != null)
      {
        try
        {
          secure.Write(CertificateCodec.EncodeDefault(strCommand + "\r\n"));
        }
        catch (IOException e)
        {
          throw new ConnectorException2(304, e.Message);
        }
      }
      else
      {
        A(strCommand, "\r\n");
        while (true)
        {
          OnTrace(1, response);
          int iLength = response.Length;
          bool bFailed = false;
          if (iLength > 0)
          {
            switch (response[0])
            {
              case '1':
                break;
              case '2':
                if (iLength <= 3)
                  return;
                // A MaxRetries value of 5 means Expand is running, so the text after the code of
                // each 2xx line goes to OnServerNote.
                if (m_oSecure.MaxRetries == 5)
                  OnServerNote(CertificateCodec.SkipChars(response, 4));
                if (response[3] != '-')
                  return;
                break;
              case '3':
                return;
              default:
                bFailed = true;
                break;
            }
          }
          else
            bFailed = true;

          // An empty reply or any code other than 1, 2 or 3 throws error 161. The cast below calls
          // the base WaitForResponse, because this class's WaitForResponse hides it and returns
          // header text.
          if (bFailed)
            throw new ConnectorException2(161, "SMTP protocol error. " + response + ".");
          ((As2Connection) this).WaitForResponse();
        }
      }
    }

    private string EnclosedAddress(string strAddress)
    {
      int iStart = strAddress.IndexOf('<') + 1;
      int iEnd = strAddress.IndexOf('>');
      if (iEnd == -1)
        iEnd = strAddress.Length;
      if (iEnd - iStart > 256)
        iEnd = iStart + 256;
      return CertificateCodec.SliceString(strAddress, iStart, iEnd);
    }

    private SegmentArrayList ParseMessageHeader(string strHeader)
    {
      SegmentArrayList oHeaders = new SegmentArrayList();
      MimeHeaders.ParseInto(oHeaders, strHeader);
      return oHeaders;
    }

    /// <summary>
    /// Composes without generating a new Date or Message-Id. After SendFromStore's
    /// ComposeMessage(true), this returns the same header block, built from the stored values.
    /// </summary>
    public string GetMessageText()
    {
      ComposeMessage(false);
      return m_oSecure.Cipher;
    }

    private string GetRecipientAddressList(string strName, string strValue, bool bEncode)
    {
      // With folding off, int.MaxValue is passed as the limit.
      int iTotalChars = isFinished ? m_oSecure.Timeout : int.MaxValue;
      string strResult;
      if (bEncode)
        strResult = TextEncoder.B(strName, strValue, iTotalChars);
      else
        strResult = TextEncoder.L(strName + strValue, iTotalChars);
      return strResult;
    }

    public void ComposeMessage(bool bGenerateMessageId)
    {
      // Extra header text that starts with CRLF replaces the whole generated block; only the first
      // two characters are dropped.
      if (WaitForResponse().StartsWith("\r\n"))
      {
        m_oSecure.Cipher = WaitForResponse().Substring(2);
        partnerHeader = ParseMessageHeader(m_oSecure.Cipher);
      }
      else
      {
        TextBuffer sbHeaders = new TextBuffer();

        string strTo = GetTo();
        if (strTo.Length > 0)
          sbHeaders.AppendText(GetRecipientAddressList("To: ", strTo, true) + "\r\n");
        if (m_oSecure.Host.Length > 0)
          sbHeaders.AppendText(GetRecipientAddressList("From: ", m_oSecure.Host, true) + "\r\n");
        // A default Content-Type is added only when TextEncoder.G() is non-empty and the extra
        // headers have no "content-type:" at the start of a line. For "X-A: 1\r\nContent-Type: x",
        // i is 8 and LastIndexOf finds "\r\n" at 6; since 6+2 equals 8, no default is added.
        if (TextEncoder.G().Length > 0)
        {
          int i = WaitForResponse().ToLower().IndexOf("content-type:");
          if ((i == -1) || ((i > 0) && (WaitForResponse().LastIndexOf("\r\n", i) + 2 != i)))
            sbHeaders.AppendText(GetRecipientAddressList("Content-Type: ", "text/plain; charset=" + TextEncoder.G(), false) + "\r\n");
        }
        if (m_oSecure.UserName.Length > 0)
          sbHeaders.AppendText(GetRecipientAddressList("Subject: ", m_oSecure.UserName, true) + "\r\n");
        if (m_oSecure.Password.Length > 0)
          sbHeaders.AppendText(GetRecipientAddressList("Reply-To: ", m_oSecure.Password, true) + "\r\n");
        string strMessageDate = "";
        // With "*", a generated date is stored in Description only when bGenerateMessageId is
        // true; otherwise the stored Description is reused, and if it is empty no Date header is
        // written.
        if (m_oSecure.FileExtension == "*")
        {
          if (bGenerateMessageId)
            m_oSecure.Description = HttpDate.FormatDefault();
          if (m_oSecure.Description.Length > 0)
            strMessageDate = m_oSecure.Description;
        } else
          strMessageDate = m_oSecure.FileExtension;
        if (strMessageDate.Length > 0)
          sbHeaders.AppendText(GetRecipientAddressList("Date: ", strMessageDate, false) + "\r\n");
        string strMessageId = "";
        if (m_oSecure.Title == "*")
        {
          // The id kind passed to CreateId is 6 when Banner equals "md5" ignoring case, otherwise
          // 7. The id is combined with the sender by NormalizeAddress and wrapped in angle
          // brackets.
          if (bGenerateMessageId)
            m_strMessageIDHash = "<" + MessageUtility.NormalizeAddress(MessageUtility.CreateId(this, CertificateCodec.EqualsIgnoreCase("md5", m_oSecure.Banner) ? 6 : 7), m_oSecure.Host) + ">";
          if (m_strMessageIDHash.Length > 0)
            strMessageId = m_strMessageIDHash;
        } else
          strMessageId = m_oSecure.Title;
        if (strMessageId.Length > 0)
          sbHeaders.AppendText(GetRecipientAddressList("Message-Id: ", strMessageId, false) + "\r\n");
        string strCC = GetCc();
        if (strCC.Length > 0)
          sbHeaders.AppendText(GetRecipientAddressList("Cc: ", strCC, true) + "\r\n");
        // These two receipt headers are written raw, without GetRecipientAddressList folding or
        // encoding.
        if (m_oSecure.KeyName.Length > 0)
          sbHeaders.AppendText("Return-Receipt-To: " + m_oSecure.KeyName + "\r\n");
        if (m_strDispositionNotificationTo.Length > 0)
          sbHeaders.AppendText("Disposition-Notification-To: " + m_strDispositionNotificationTo + "\r\n");
        // Values 1 to 3 select a header line; 0 and any other value add none. Importance
        // (BufferSize) and Sensitivity (port) below follow the same rule.
        switch (m_iPriority)
        {
          case 1:
            sbHeaders.AppendText("Priority: Normal\r\n");
            break;
          case 2:
            sbHeaders.AppendText("Priority: Urgent\r\n");
            break;
          case 3:
            sbHeaders.AppendText("Priority: Non-Urgent\r\n");
            break;
        }
        switch (m_oSecure.BufferSize)
        {
          case 1:
            sbHeaders.AppendText("Importance: High\r\n");
            break;
          case 2:
            sbHeaders.AppendText("Importance: Normal\r\n");
            break;
          case 3:
            sbHeaders.AppendText("Importance: Low\r\n");
            break;
        }
        switch (port)
        {
          case 1:
            sbHeaders.AppendText("Sensitivity: Personal\r\n");
            break;
          case 2:
            sbHeaders.AppendText("Sensitivity: Private\r\n");
            break;
          case 3:
            sbHeaders.AppendText("Sensitivity: Company-Confidential\r\n");
            break;
        }
        // Extra header text is appended verbatim, after all generated headers.
        if (WaitForResponse().Length > 0)
          sbHeaders.AppendText(WaitForResponse());
        m_oSecure.Cipher = sbHeaders.ToText();
        partnerHeader = ParseMessageHeader(m_oSecure.Cipher);
      }
    }

    /// <summary>
    /// Order: check the sender and at least one To recipient, optional RSET, MAIL FROM, one RCPT TO
    /// per addressed recipient, DATA, headers, body, then the terminating "." line. MAIL FROM uses
    /// the return path when one is set, otherwise the From value.
    /// </summary>
    private void SmtpMail(string strCommand)
    {
      if (m_oSecure.Host.Length == 0)
        throw new ConnectorException2(164, "Please specify a sender (From).");
      bool bHasRecipient = false;
      // GetRecipient fills null slots with empty NamedToken entries, so this scan can add entries
      // to the list.
      for (int i = 0; i < m_oSecure.SecurityMode.CountItems(); ++i)
      {
        if (GetRecipient(i).GetPosition() == 0)
        {
          bHasRecipient = true;
          break;
        }
      }
      // AllowEmptyTo (isCompleted) lets a message go out with only Cc or other recipients.
      if (!(bHasRecipient || isCompleted))
        throw new ConnectorException2(165, "Please specify a recepient (To).");
      if (m_oSecure.EncryptionMode == null)
      {
        if (m_bSendRSET)
          SendCommand("RSET");
      }
      SendCommandData(strCommand + " FROM: <" + EnclosedAddress(m_strReturnPath.Length > 0 ? m_strReturnPath : m_oSecure.Host) + ">", m_oSecure.EncryptionMode);
      for (int i = 0; i < m_oSecure.SecurityMode.CountItems(); ++i)
      {
        NamedToken oRecipient = GetRecipient(i);
        // Entries with an empty address send no RCPT TO, which also skips slots created empty by
        // EnsureRecipient.
        if (oRecipient.GetToken().Length == 0)
          continue;
        try
        {
          string strParameters = oRecipient.GetTarget().Length > 0 ? " " + oRecipient.GetTarget() : "";
          SendCommandData("RCPT TO: <" + oRecipient.GetToken() + ">" + strParameters, m_oSecure.EncryptionMode);
        }
        catch (ConnectorException2 m_)
        {
          // Example: a Cc rejected while IsEnabled (StopOnCcErrors) is false is reported and the
          // loop moves on; while it is true, the exception aborts before DATA.
          if ((oRecipient.GetPosition() == 0 && !m_oSecure.UseSsl) ||
              (oRecipient.GetPosition() == 1 && !m_oSecure.IsEnabled) ||
              (oRecipient.GetPosition() == 2 && !m_bStopOnBccErrors))
            ReportError(m_);
          else
            throw;
        }
      }
      SendCommandData("DATA", m_oSecure.EncryptionMode);
      // The added CRLF ends the header section with an empty line when the composed headers end in
      // CRLF.
      SendTextTo(GetMessageText() + "\r\n", m_oSecure.EncryptionMode);
      byte[] arrBody = GetBodyBytes();
      long iStreamLength = GetStreamLength();
      // Body size is the file length plus the in-memory bytes. It is stored in segments[0] for
      // progress events, which fire only when the size is non-zero.
      long iBodyLength = iStreamLength + arrBody.Length;
      if (iBodyLength != 0)
      {
        segments[0].I = iBodyLength;
        bytesReceived = 0L;
        OnStarted(0);
        ByteBuffer oBody = new ByteBuffer().AssignAll(arrBody);
        // The in-memory bytes are dot-stuffed before writing, then the file at sourcePath follows
        // when it has length.
        WriteBytesTo(MimeHeaderCodec.DotStuff(oBody).ToArray(), 2, m_oSecure.EncryptionMode);
        if (iStreamLength != 0)
          A(sourcePath, 2, 1, false, m_oSecure.EncryptionMode);
        OnFinished(0);
      }
      // The CRLF and the "." line end DATA; without a stream, SendCommandData reads the server's
      // final reply.
      SendTextTo("\r\n", m_oSecure.EncryptionMode);
      SendCommandData(".", m_oSecure.EncryptionMode);
    }

    /// <summary>
    /// Modes 3, 7, 8 and 9 send with MAIL, SAML, SOML and SEND; any other mode composes the headers
    /// but sends nothing.
    /// </summary>
    private void SendFromStore(int shtMode)
    {
      ComposeMessage(true);
      switch (shtMode)
      {
        case 8:
          SmtpMail("SOML");
          break;
        case 7:
          SmtpMail("SAML");
          break;
        case 9:
          SmtpMail("SEND");
          break;
        case 3:
          SmtpMail("MAIL");
          break;
      }
    }

    private void Expand()
    {
      // Replies come through SendCommandData, which passes each EXPN line to OnServerNote while
      // MaxRetries is 5.
      SendCommand(TextEncoder.B("EXPN ", GetTo(), m_oSecure.Timeout));
    }

    private void Verify()
    {
      SendCommand(TextEncoder.B("VRFY ", GetTo(), m_oSecure.Timeout));
      // The recipient list is replaced by one NamedToken holding the last VRFY reply line.
      m_oSecure.SecurityMode.Clear();
      m_oSecure.SecurityMode.Add(new NamedToken("", response, "", 0));
    }

    /// <summary>
    /// Clears per-message values and recipients and restores the "*" sentinels for Date and
    /// Message-Id. Connection settings, credentials, the hello name and the option flags are kept.
    /// </summary>
    protected internal void ResetState()
    {
      m_strMessageIDHash = "";
      m_oSecure.Description = "";
      m_strReturnPath = "";
      m_oSecure.KeyName = "";
      m_strDispositionNotificationTo = "";
      sourcePath = "";
      m_strAttachment = "";
      m_oSecure.DirectoryPath = "";
      m_oSecure.UserName = "";
      m_oSecure.Password = "";
      m_oSecure.Host = "";
      m_oSecure.Title = "*";
      m_oSecure.FileExtension = "*";
      m_iPriority = 0;
      m_oSecure.BufferSize = 0;
      port = 0;
      m_oSecure.SecurityMode.Clear();
    }

    internal override void UpdateStatus()
    {
      uy = 3;
    }

    /// <summary>
    /// Runs only when xq() is false. Any ConnectorException2 raised during connect, greeting,
    /// HELO/EHLO or AUTH disconnects before it is rethrown.
    /// </summary>
    private void AuthenticateConnection()
    {
      if (!xq())
      {
        string strHello = m_strHello;
        // An empty hello name is replaced by the machine name.
        if (m_strHello.Length == 0)
          strHello = NetworkHelper.GetMachineName();

        OnTrace(2, "Connecting to mail server.");
        A();
        bool bSkip = false;

        try
        {
          int iSecure = Z();
          switch (iSecure)
          {
            case 0:
            case 2:
              // Mode 0 goes straight to xB() unless xg() is 25; in that case, and for mode 2, HELO
              // and STARTTLS are sent before xB().
              if (iSecure == 0 && xg() != 25)
              {
                xB();
                break;
              }
              // The greeting is read here, and bSkip stops it from being read a second time below.
              SendCommand(null);
              bSkip = true;
              SendCommand("HELO " + strHello);
              SendCommand("STARTTLS");
              xB();
              break;
            case 1:
              xB();
              break;
            case 3:
              break;
          }

          if (bSkip == false)
            SendCommand(null);

          bool bSendHello = true;

          // A failing EHLO is swallowed, and HELO is sent instead.
          if (m_bExtendedCommands)
          {
            try
            {
              SendCommand("EHLO " + strHello);
              bSendHello = false;
            }
            catch (ConnectorException2)
            {
            }
          }

          if (bSendHello)
            SendCommand("HELO " + strHello);
          MultiFormatCodec oCodec = new MultiFormatCodec(null, SyncRoot);
          oCodec.format = 1;

          switch (operationMode)
          {
            case 0:
              // LOGIN is sent only when both credentials are non-empty. Each credential goes out
              // as its own line, which works because SendCommandData returns on the server's 3xx
              // prompt.
              if (m_oSecure.CertificatePath.Length > 0 && m_oSecure.Label.Length > 0)
              {
                SendCommand("AUTH LOGIN");
                oCodec.SetPayload(CertificateCodec.EncodeDefault(m_oSecure.CertificatePath));
                oCodec.RunMode(2);
                SendCommand(CertificateCodec.DecodeLatin(oCodec.GetException()));
                oCodec.SetPayload(CertificateCodec.EncodeDefault(m_oSecure.Label));
                oCodec.RunMode(2);
                SendCommand(CertificateCodec.DecodeLatin(oCodec.GetException()));
              }
              break;
            case 1:
              SendCommand("AUTH CRAM-MD5");
              // The challenge is the reply text after its first space; for "334 abc" it is "abc".
              string strChallenge = CertificateCodec.SkipChars(response, response.IndexOf(" ") + 1);
              string strAnswer = CertificateCodec.DecodeLatin(Y(CertificateCodec.EncodeDefault(strChallenge), m_oSecure.CertificatePath, m_oSecure.Label));
              SendCommand(strAnswer);
              break;
            case 2:
              SendCommand("AUTH NTLM " + V("NTLM", m_oSecure.CertificatePath, m_oSecure.Label, xO(), ""));
              // The second NTLM step passes the reply from its first space onward.
              SendCommand(V("NTLM", m_oSecure.CertificatePath, m_oSecure.Label, xO(), CertificateCodec.SkipChars(response, response.IndexOf(" "))));
              break;
            case 6:
              object objTarget = ((ErrorNotifier) this).i();

              // When i() is not a non-empty string, the target falls back to "SMTP/" followed by
              // xO().
              if (!(objTarget is string) || ((string) objTarget).Length == 0)
                objTarget = "SMTP/" + xO();

              SendCommand("AUTH GSSAPI " + V("Kerberos", m_oSecure.CertificatePath, m_oSecure.Label, (string) objTarget, ""));
              SendCommand(U(CertificateCodec.SkipChars(response, response.IndexOf(" ") + 1), m_oSecure.CertificatePath));
              break;
            case 7:
              BearerAuthBuilder oBearer = new BearerAuthBuilder();
              oBearer.SetLimit(1);
              SendCommand("AUTH XOAUTH2 " + oBearer.BuildToken(m_oSecure.CertificatePath, m_oSecure.Label, m_strAuthorizationIdentity));
              // A 334 reply here carries error detail. It is decoded into the exception message
              // after a line is sent to close the exchange.
              if (response.StartsWith("334 "))
              {
                string strResult = CertificateCodec.SkipChars(response, 4);
                strResult = strResult.Trim();
                strResult = CertificateCodec.DecodeLatin(CertificateCodec.Base64ToBytes(strResult));
                SendLine("\r\n");
                throw new ConnectorException2(161, "SMTP protocol error.  Invalid SASL XOAUTH2 credentials. " + strResult + ".");
              }
              break;
            case 4:
              PlainAuthBuilder oPlain = new PlainAuthBuilder();
              oPlain.SetLimit(1);
              SendCommand("AUTH PLAIN " + oPlain.BuildToken(m_oSecure.CertificatePath, m_oSecure.Label, m_strAuthorizationIdentity));
              break;
          }
        }
        catch (ConnectorException2)
        {
          Disconnect();
          throw;
        }
      }
    }

    private void Disconnect()
    {
      // QUIT errors and yJ errors are both swallowed, so this returns without throwing.
      if (xq())
      {
        try
        {
          OnTrace(2, "Forcing disconnection from SMTP server.");
          SendCommand("QUIT");
        }
        catch (Exception)
        {
        }
        try
        {
          yJ(false);
        }
        catch (Exception)
        {
        }
      }
    }

    internal void ResetConnection()
    {
      Finish();
    }

    /// <summary>
    /// Mode 0 raises the interruption without taking the lock. Other modes set the busy mode under
    /// SyncRoot, and the finally block always clears it.
    /// </summary>
    protected internal void ExecuteAction(int shtMode)
    {
      if (shtMode == 0)
        RaiseInterrupted();
      else
      {
        lock (SyncRoot)
        {
          if (m_oSecure.MaxRetries != 0)
            throw new ConnectorException2(166, "Busy performing current action.");
          ResetConnection();
          m_oSecure.MaxRetries = shtMode;
        }
        // When a connection was already open, or the mode is connect (1), the connection stays
        // open afterwards; otherwise it is closed in finally.
        bool bConnected = xq() || shtMode == 1;
        try
        {
          switch (shtMode)
          {
            case 3:
            case 7:
            case 8:
            case 9:
              // With a stream set, no connection or authentication happens; commands are written
              // to the stream.
              if (m_oSecure.EncryptionMode == null)
                AuthenticateConnection();
              SendFromStore(shtMode);
              break;
            case 1:
              AuthenticateConnection();
              break;
            case 2:
              Disconnect();
              break;
            case 4:
              ResetState();
              break;
            case 5:
              AuthenticateConnection();
              Expand();
              break;
            case 6:
              AuthenticateConnection();
              Verify();
              break;
            case 10:
              AuthenticateConnection();
              // An empty custom command makes mode 10 only connect and authenticate.
              if (m_strCustomCommand.Length > 0)
                SendCommand(m_strCustomCommand);
              break;
          }
        }
        finally
        {
          // Error is read before Disconnect runs, and a ConnectorException2 held there is thrown
          // from this finally block. Code 201 first calls yJ(false).
          Exception oError = Error;
          if (!bConnected)
            Disconnect();
          lock (SyncRoot)
          {
            try
            {
              ConnectorException2 m_ = oError as ConnectorException2;
              if (m_ != null)
              {
                if (m_.GetCode() == 201)
                {
                  yJ(false);
                }
                throw m_;
              }
            }
            finally
            {
              m_oSecure.MaxRetries = 0;
            }
          }
          ThrowPending();
        }
      }
    }

    public NamedToken GetRecipient(int shtIndex)
    {
      EnsureRecipient(shtIndex);
      return (NamedToken) m_oSecure.SecurityMode.GetAt(shtIndex);
    }

    /// <summary>
    /// An index outside the list throws error 202; a null slot is filled with a new empty
    /// NamedToken.
    /// </summary>
    internal void EnsureRecipient(int shtIndex)
    {
      if (shtIndex < 0 || shtIndex >= m_oSecure.SecurityMode.CountItems())
        throw new ConnectorException2(202, "Invalid MessageRecipientIndex");
      if (m_oSecure.SecurityMode.GetAt(shtIndex) == null)
        m_oSecure.SecurityMode.SetItemAt(new NamedToken(), shtIndex);
    }

    public void SetFrom(string strSender)
    {
      // Null becomes an empty string, which makes SmtpMail reject the send with error 164.
      m_oSecure.Host = (strSender != null) ? strSender : "";
    }

    public void SetTo(string strRecipients)
    {
      // Null is treated as an empty string; the parsed addresses are collected at position 0 (To).
      HeaderParser.CollectHeaders(m_oSecure.SecurityMode, strRecipients != null ? strRecipients : "", 0);
    }

    public string GetTo()
    {
      string strRecipients = HeaderParser.JoinValues(m_oSecure.SecurityMode, 0);
      return strRecipients;
    }

    public string GetCc()
    {
      string strRecipients = HeaderParser.JoinValues(m_oSecure.SecurityMode, 1);
      return strRecipients;
    }

    public new string TryReceive()
    {
      string strReturnPath = m_strReturnPath;
      return strReturnPath;
    }

    public void SetOverrideFrom(string strReturnPath)
    {
      m_strReturnPath = CertificateCodec.NullToEmpty(strReturnPath);
    }

    /// <summary>
    /// Hides the base WaitForResponse and returns the stored extra header text, not a server reply.
    /// </summary>
    public new string WaitForResponse()
    {
      string strHeaders = m_oSecure.DirectoryPath;
      return strHeaders;
    }

    public void SetSubject(string strHeaders)
    {
      ApplySubject(strHeaders);
    }

    protected internal void ApplySubject(string strHeaders)
    {
      // The value is stored only after passing through As2Connection.ExtractHeaders.
      m_oSecure.DirectoryPath = As2Connection.ExtractHeaders(strHeaders);
    }

    /// <summary>
    /// The body is built once from m_strAttachment and cached; a ConnectorException2 during
    /// encoding leaves an empty body.
    /// </summary>
    public byte[] GetBodyBytes()
    {
      if (m_byMessage == null)
      {
        try
        {
          m_byMessage = TextEncoder.F(m_strAttachment);
        }
        catch (ConnectorException2)
        {
          m_byMessage = ComponentBase.EmptyBytes;
        }
      }
      return m_byMessage;
    }

    public void SetBodyBytes(byte[] byBody)
    {
      // Passing null makes the next GetBodyBytes rebuild the body from m_strAttachment.
      m_byMessage = byBody;
    }

    public new string GetHeloDomain()
    {
      string strHello = m_strHello;
      return strHello;
    }

    public void SetHeloDomain(string strHello)
    {
      m_strHello = (strHello != null) ? strHello : "";
    }

    public bool IsEmptyToAllowed()
    {
      bool bAllowEmptyTo = isCompleted;
      return bAllowEmptyTo;
    }

    public void SetEmptyToAllowed(bool bAllowEmptyTo)
    {
      isCompleted = bAllowEmptyTo;
    }

    public int GetMaxHeaderLength()
    {
      int iMaxHeaderLength = m_oSecure.Timeout;
      return iMaxHeaderLength;
    }

    public void SetMaxHeaderLength(int iMaxHeaderLength)
    {
      // Negative values are stored as 0.
      m_oSecure.Timeout = (iMaxHeaderLength > 0) ? iMaxHeaderLength : 0;
    }

    public override void ReportLog(string strPath, int lType, string strName, string strLinkPath)
    {
      // strLinkPath is not forwarded.
      if (certificate != null)
        certificate.D(strPath, lType, strName);
    }

    public override void OnConnected(int shtError, string strDescription)
    {
      // A non-zero error code is reported as error 162; strDescription is not used.
      if (shtError == 0)
        OnTrace(2, "Connected.");
      else
        ReportError(new ConnectorException2(162, "Error communicating with server."));
    }

    public override void OnDisconnected(int shtError, string strDescription)
    {
      if (shtError == 0)
        OnTrace(2, "Disconnected.");
      else
        ReportError(new ConnectorException2(162, "Error communicating with server."));
    }

    public override void OnStarted(int channelIdx)
    {
      if (certificate != null)
        certificate.U(channelIdx);
    }

    public override void OnBlock(int channelIdx, long bytesWritten, byte[] bytes)
    {
      // The bytes argument is not forwarded; the parent gets segments[channelIdx].b(bytesWritten)
      // instead.
      if (certificate != null)
        certificate.S(channelIdx, bytesWritten, segments[channelIdx].b(bytesWritten));
    }

    public override void OnFinished(int channelIdx)
    {
      if (certificate != null)
        certificate.c(channelIdx);
    }

    public override void OnLine(int shtEventType, string strValue)
    {
      if (certificate != null)
        certificate.j(shtEventType, strValue);
    }

    public override void OnTrace(int shtLogType, string strValue)
    {
      if (certificate != null)
        certificate.h(shtLogType, strValue);
    }

    public void OnServerNote(string strValue)
    {
      // SendCommandData calls this for each 2xx line while EXPN is running.
      if (certificate != null)
        certificate.s(strValue);
    }

    protected internal static byte[] ServiceReadyBytes = CertificateCodec.EncodeLatin("220");
    protected internal static byte[] OkReplyBytes = CertificateCodec.EncodeLatin("250");
    /// <summary>
    /// Hides the inherited EmptyBytes inside this class; the constructor names
    /// ComponentBase.EmptyBytes explicitly.
    /// </summary>
    protected internal static new byte[] EmptyBytes = CertificateCodec.EncodeLatin("");
  }
}
