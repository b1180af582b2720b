/*
 * Builds configured AS2 send and receive clients from a settings object, a partner configuration,
 * a status value and local settings, and holds helpers for content types, file names, recipient
 * checks and metadata headers. CreateSendClient and CreateReceiveClient each create an
 * OutboundAdapter, wrap it in the client, then make a fixed sequence of setter calls and
 * "Name=value" writes through ReadAlias or ReadText. Features such as HTTPS, chunking, restart,
 * proxy and authentication are applied only when status.GetStatus() is positive. The private Apply
 * helpers are called only from those two builders, near their end. Certificate-type switches are
 * written just before and reset just after the calls they bracket, so call order inside each
 * builder matters.
 */
using System.Runtime.InteropServices;
using MelmeTro;

namespace AS2Connector34y
{
  /// <summary>
  /// Holder of static builder and helper methods; nothing in it keeps state between calls.
  /// </summary>
  internal sealed class As2SettingsBuilder
  {
    /// <summary>
    /// Builds a ProtocolClient for sending to one partner. Several later steps read or override
    /// earlier ones: the adapter's Paused flag set while handling SslAcceptCert feeds
    /// AcceptAnyServerCert, and the partner's EncryptionAlgorithm set near the end replaces the
    /// earlier 3DES identity. Two paths throw: an HTTPS partner URL while status is zero or
    /// negative, and an asynchronous MDN request whose URL has RY true.
    /// </summary>
    public static ProtocolClient CreateSendClient(SelfFeedSettings settings, As2PartnerConfig partner, PartnerStatus status, LocalSettingsFeed localSettings)
    {
      // The adapter stays referenced after being handed to the client so its Paused flag can be
      // set later and read back for AcceptAnyServerCert.
      OutboundAdapter adapter = new OutboundAdapter();
      ProtocolClient client = new ProtocolClient((IAdapter) adapter);
      client.ReadAlias("AllowMDNWarnings=true");
      // The value passed is the negation of AllowNonFipsAlgorithms, so allowing non-FIPS
      // algorithms turns the FIPS-compliant setting off.
      client.ReadAlias(RandomAccessFile.JoinStrings<object, object>("UseFIPSCompliantAPI=", (object) !settings.AllowNonFipsAlgorithms(), '#', 7));
      client.ReadAlias("GuiAvailable=false");
      // The partner's LocalAs2Identifier becomes the auth token only when status is positive and
      // RY is false for it; otherwise the organization name from settings is used.
      // ValidateRecipient picks its local id by the same rule, so the two must change together.
      bool flag = status.GetStatus() <= 0 || FileHelper.RY(partner.LocalAs2Identifier());
      if (!flag)
        client.SetAuthToken(partner.LocalAs2Identifier());
      else
        client.SetAuthToken(settings.OrganizationName());
      // Signing certificates are loaded only when the partner signs outgoing messages.
      flag = !partner.SignOutgoing();
      if (!flag)
      {
        // Signing certificate precedence, first match wins: the partner's NoneValueA (positive
        // status only), then settings.ReservedComparable, then the partner's AlternateCert
        // (positive status only), then settings.DefaultSettingText, which is used even when RY is
        // true for it.
        if (status.GetStatus() > 0 && !FileHelper.RY(partner.NoneValueA()))
          client.UpdateItem(As2Helper.GetCertificateType(partner.NoneValueA()), partner.NoneValueA(), partner.NoneValueC(), partner.NoneValueB());
        else if (!FileHelper.RY(settings.ReservedComparable()))
          client.UpdateItem(As2Helper.GetCertificateType(settings.ReservedComparable()), settings.ReservedComparable(), settings.ReservedEnumerable(), settings.ReservedEnumerableTwo());
        else if (status.GetStatus() > 0 && !FileHelper.RY(partner.AlternateCert()))
          client.UpdateItem(As2Helper.GetCertificateType(partner.AlternateCert()), partner.AlternateCert(), partner.AlternateCertPassword(), partner.AlternateCertSubject());
        else
          client.UpdateItem(As2Helper.GetCertificateType(settings.DefaultSettingText()), settings.DefaultSettingText(), settings.CertPassword(), settings.EncryptionCertSubject());
        // A second certificate is inserted only with positive status: ReservedObjectTwo wins over
        // ReservedGenericComparable, and when RY is true for both nothing is inserted.
        flag = status.GetStatus() <= 0 || FileHelper.RY(settings.ReservedObjectTwo());
        if (!flag)
          client.InsertItem(As2Helper.GetCertificateType(settings.ReservedObjectTwo()), settings.ReservedObjectTwo(), settings.ReservedCharSequence(), settings.ReservedObjectThree());
        else if (status.GetStatus() > 0 && !FileHelper.RY(settings.ReservedGenericComparable()))
          client.InsertItem(As2Helper.GetCertificateType(settings.ReservedGenericComparable()), settings.ReservedGenericComparable(), settings.ReservedObject(), settings.ReservedEnumerableThree());
      }
      // The realm is the partner's As2Identifier when it is non-null and its GetStringLength
      // result is positive; otherwise the organization name from the base config.
      flag = partner.As2Identifier() == null || !(HashDeriveBytes.GetStringLength<string>(partner.As2Identifier(), 'ό', 'ϟ') > 0);
      if (!flag)
        client.SetRealm(partner.As2Identifier());
      else
        client.SetRealm(((PartnerConfigBase) partner).OrganizationName());
      // Throws only when the transformed URL starts with HTTPS: and status is zero or negative;
      // otherwise the untransformed URL is passed to SetFooter below.
      flag = !FlaggedEnvelope.StartsWithText<string, string>(GetTaskCommand.TransformString<string>(partner.Url(), 'Ū', 'Ő'), "HTTPS:", 206, '°') || status.GetStatus() > 0;
      if (!flag)
        throw ContextHelper.CreateException("SendFile", "This partner uses SSL, which is not available in the free version. Purchase a license to send files to this partner.");
      client.SetFooter(partner.Url());
      // When PendingInfoDirectory is true, the partner's EncryptCert is loaded and the identity
      // set to 3DES; otherwise the identity is cleared. The 3DES value may be replaced further
      // down when status is positive.
      flag = !partner.PendingInfoDirectory();
      if (!flag)
      {
        string encryptCert = partner.EncryptCert();
        // An EncryptCert of "*" or one with RY true loads no certificate, though 3DES is still
        // set.
        flag = FileHelper.RY(encryptCert) || ConnectorBase.AreEqual<string, string>("*", encryptCert, 150, '¯');
        if (!flag)
        {
          ManagedFile certFile = new ManagedFile(encryptCert);
          // Submit runs before the certificate is added or appended, whichever form the value
          // takes.
          client.Submit();
          // A value naming an accessible file is added by path with no password; anything else is
          // treated as certificate text and appended as the result of FileHelper.cb with US-ASCII.
          if (certFile.IsAccessible())
            client.AddItem(As2Helper.GetCertificateType(encryptCert), encryptCert, (string) null, "");
          else
            client.AppendBytes(FileHelper.cb(encryptCert, "US-ASCII"));
        }
        client.SetIdentity("3DES");
      }
      else
        client.SetIdentity("");
      flag = !partner.CompressOutgoing();
      // RemoveAttribute(1) is called only when CompressOutgoing is true; nothing is reset
      // otherwise.
      if (!flag)
        client.RemoveAttribute(1);
      client.SetLimit(partner.ConnectionTimeout());
      // SslAcceptCert has three forms: "*" sets adapter.Paused, later written as
      // AcceptAnyServerCert; "TRUSTED" loads nothing; any other value is a file path or inline
      // certificate text, handled like the encryption certificate.
      string sslCert = partner.SslAcceptCert();
      flag = FileHelper.RY(sslCert);
      if (!flag)
      {
        if (ConnectorBase.AreEqual<string, string>(sslCert, "*", 110, 'W'))
          adapter.Paused = true;
        else if (!ConnectorBase.AreEqual<string, string>(sslCert, "TRUSTED", 52, '\r'))
        {
          ManagedFile certFile = new ManagedFile(sslCert);
          if (certFile.IsAccessible())
            client.SendItem(As2Helper.GetCertificateType(sslCert), sslCert, (string) null, "");
          else
            client.AppendPayload(FileHelper.cb(sslCert, "US-ASCII"));
        }
      }
      flag = FileHelper.RY(partner.UnsetValueC());
      if (!flag)
      {
        // SSLAcceptServerCertType is 1 only around this SendItem call and is set back to 0
        // afterwards, so later certificate calls run under type 0.
        client.ReadAlias(RandomAccessFile.JoinStrings<object, object>("SSLAcceptServerCertType=", (object) 1, 'ɸ', 604));
        client.SendItem(As2Helper.GetCertificateType(partner.UnsetValueC()), partner.UnsetValueC(), (string) null, "");
        client.ReadAlias(RandomAccessFile.JoinStrings<object, object>("SSLAcceptServerCertType=", (object) 0, 'ƽ', 409));
      }
      // The cast selects the base class's string-returning PendingInfoDirectory, which differs
      // from the boolean PendingInfoDirectory on the partner config used above.
      flag = FileHelper.RY(((PartnerConfigBase) partner).PendingInfoDirectory());
      if (!flag)
        client.SetAccount(((PartnerConfigBase) partner).PendingInfoDirectory());
      flag = FileHelper.RY(partner.SentMessagePath());
      if (!flag)
        client.SetNotes(partner.SentMessagePath());
      // Restart needs positive status, SupportRestart true and RY false for DirRestart; the
      // subject line is cleared before the restart directory is set.
      flag = status.GetStatus() <= 0 || !partner.SupportRestart() || FileHelper.RY(partner.DirRestart());
      if (!flag)
      {
        client.SetSubjectLine("");
        client.SetEncoding(partner.DirRestart());
      }
      // With positive status chunking follows SupportChunkedEncoding and ChunkSize is written as
      // 0x10000 (65536) either way; otherwise chunking is forced off.
      flag = status.GetStatus() <= 0;
      if (!flag)
      {
        client.ReadAlias(RandomAccessFile.JoinStrings<object, object>("UseChunkedEncoding=", (object) partner.SupportChunkedEncoding(), 'ƪ', 398));
        client.ReadAlias("ChunkSize=0x10000");
        // Reduced log options are written only when chunked encoding is on and LogChunkedRequest
        // is false.
        flag = !partner.SupportChunkedEncoding() || partner.LogChunkedRequest();
        if (!flag)
          client.ReadAlias("LogOptions=status|errors|mdn");
      }
      else
        client.ReadAlias("UseChunkedEncoding=false");
      // Must follow the SslAcceptCert handling, since that is the only place in this method where
      // adapter.Paused is set.
      client.ReadAlias(RandomAccessFile.JoinStrings<object, object>("AcceptAnyServerCert=", (object) adapter.Paused, '͂', 870));
      client.ReadAlias(RandomAccessFile.JoinStrings<object, object>("CEMNormalizeIssuer=", (object) partner.DisabledFlagB(), 'Ț', 574));
      // With positive status the partner's EncryptionAlgorithm replaces the 3DES identity; this
      // happens only when PendingInfoDirectory is true, so a cleared identity is never replaced.
      flag = !partner.PendingInfoDirectory() || !(status.GetStatus() > 0);
      if (!flag)
        client.SetIdentity(partner.EncryptionAlgorithm());
      // The signature algorithm is applied only with positive status and RY false for the value.
      flag = FileHelper.RY(partner.SignatureAlgorithm()) || !(status.GetStatus() > 0);
      if (!flag)
        client.SetMimeType(partner.SignatureAlgorithm());
      client.ReadAlias(ContextHelper.JoinStrings<string, string>("AS2Version=", partner.As2Version(), 'δ', 'Ͻ'));
      // MDN setup runs only when OutboundDirectory is true.
      flag = !partner.OutboundDirectory();
      if (!flag)
      {
        // A fixed placeholder address is used as the target id when RY is true for the settings
        // email.
        flag = !FileHelper.RY(settings.Email());
        if (!flag)
          client.SetTargetId("request-mdn@none.org");
        else
          client.SetTargetId(settings.Email());
        // A false OrganizationName on the partner config selects asynchronous MDN: the URL comes
        // from EmptyKeyText, or from EmptyKeyEquatable when SentLogDirectory is true, and a URL
        // with RY true throws.
        flag = partner.OrganizationName();
        if (!flag)
        {
          string mdnUrl = settings.EmptyKeyText();
          if (partner.SentLogDirectory())
            mdnUrl = settings.EmptyKeyEquatable();
          flag = !FileHelper.RY(mdnUrl);
          if (!flag)
            throw ContextHelper.CreateException("SendFile", "Asynchronous MDN URL can't be null when you want MDN to be delivered asynchronously");
          client.SetSource(mdnUrl);
        }
        // When EmptyKeyFlag2 is false the target is cleared and no receipt certificates are
        // loaded.
        flag = partner.EmptyKeyFlag2();
        if (!flag)
        {
          client.SetTarget("");
        }
        else
        {
          flag = FileHelper.RY(partner.MdnOptions());
          if (!flag)
            client.SetTarget(partner.MdnOptions());
          // The receipt certificate is SignCertPath when RY is false for it, otherwise
          // EncryptCert. Either is skipped when it is "*" or has RY true, and is loaded by path or
          // as inline text like the certificates above.
          flag = !FileHelper.RY(partner.SignCertPath());
          if (!flag)
          {
            string encryptCert = partner.EncryptCert();
            flag = FileHelper.RY(encryptCert) || ConnectorBase.AreEqual<string, string>("*", encryptCert, 297, 'Đ');
            if (!flag)
            {
              ManagedFile certFile = new ManagedFile(encryptCert);
              if (certFile.IsAccessible())
                client.AppendEntry(As2Helper.GetCertificateType(encryptCert), encryptCert, (string) null, "");
              else
                client.SetContent(FileHelper.cb(encryptCert, "US-ASCII"));
            }
          }
          else
          {
            string signCert = partner.SignCertPath();
            flag = FileHelper.RY(signCert) || ConnectorBase.AreEqual<string, string>("*", signCert, 981, 'Ϭ');
            if (!flag)
            {
              ManagedFile certFile = new ManagedFile(signCert);
              if (certFile.IsAccessible())
                client.AppendEntry(As2Helper.GetCertificateType(signCert), signCert, (string) null, "");
              else
                client.SetContent(FileHelper.cb(signCert, "US-ASCII"));
            }
          }
          flag = FileHelper.RY(partner.UnsetValueB());
          if (!flag)
          {
            // ReceiptSignerCertType is 1 only for the AppendEntry call in between and is reset to
            // 0 after it.
            client.ReadAlias(RandomAccessFile.JoinStrings<object, object>("ReceiptSignerCertType=", (object) 1, 'è', 204));
            client.AppendEntry(As2Helper.GetCertificateType(partner.UnsetValueB()), partner.UnsetValueB(), (string) null, "");
            client.ReadAlias(RandomAccessFile.JoinStrings<object, object>("ReceiptSignerCertType=", (object) 0, 'ü', 216));
          }
        }
      }
      // A MessageId with RY false gets a leading @ unless it already starts with one: "abc"
      // becomes "@abc", while "@abc" is kept as is.
      string productVersion = partner.MessageId();
      flag = FileHelper.RY(productVersion);
      if (!flag)
      {
        flag = !FlaggedEnvelope.StartsWithText<string, string>(productVersion, "@", 810, '͔');
        if (!flag)
          client.SetTargetState(productVersion);
        else
          client.SetTargetState(ContextHelper.JoinStrings<string, string>("@", productVersion, '\u009F', 'Ö'));
      }
      flag = !localSettings.IsLogDebug();
      if (!flag)
        client.ReadAlias("LogDebug=True");
      flag = FileHelper.RY(partner.SslEnabledProtocols());
      if (!flag)
      {
        // Each entry of the array from FileHelper.r ORs a two-bit mask into the total: sslv2 12,
        // sslv3 48, tlsv1.0 192, tlsv1.1 768, tlsv1.2 3072; unmatched entries add nothing. Entries
        // matching tlsv1.1 and tlsv1.2 give 768 | 3072 = 3840.
        string[] protocols = (string[]) FileHelper.r(partner.SslEnabledProtocols(), true, ",");
        int enabledProtocols = 0;
        for (int index = 0; index < protocols.Length; ++index)
        {
          if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], 'ψ', 'ϱ'), "sslv2", 865, '͘'))
            enabledProtocols |= 12;
          else if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], '̷', '̎'), "sslv3", 552, 'ȑ'))
            enabledProtocols |= 48;
          else if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], 'Ƒ', 'ƨ'), "tlsv1.0", 751, '˖'))
            enabledProtocols |= 192;
          else if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], 'ͧ', '͞'), "tlsv1.1", 867, '͚'))
            enabledProtocols |= 768;
          else if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], 'ƃ', 'ƺ'), "tlsv1.2", 835, 'ͺ'))
            enabledProtocols |= 3072;
          // Written on every iteration with the running total, so the last write carries the bits
          // of all entries.
          client.ReadAlias(RandomAccessFile.JoinStrings<object, object>("SSLEnabledProtocols=", (object) enabledProtocols, 'Ƶ', 401));
        }
      }
      // These three values are joined by plain concatenation and written only when RY is false for
      // them.
      flag = FileHelper.RY(partner.EncodeTempDirectory());
      if (!flag)
        client.ReadAlias("EncodeToTempDir=" + partner.EncodeTempDirectory());
      flag = FileHelper.RY(partner.SslEnabledCiphers());
      if (!flag)
        client.ReadAlias("SSLEnabledCipherSuites=" + partner.SslEnabledCiphers());
      flag = FileHelper.RY(settings.UseManagedSecurityApi());
      if (!flag)
        client.ReadAlias("UseManagedSecurityAPI=" + settings.UseManagedSecurityApi());
      // Local host, proxy and authentication are applied only with positive status; the local host
      // also needs localSettings.H() to return true.
      flag = status.GetStatus() <= 0;
      if (!flag)
      {
        flag = !localSettings.H();
        if (!flag)
          client.SetCaption(localSettings.LocalHost());
        As2SettingsBuilder.ApplyProxySettings(client, settings);
        As2SettingsBuilder.ApplyAuthSettings(client, partner, settings);
      }
      // Written last, after every other setting, in both builders.
      client.ReadAlias("HashLogNames=true");
      return client;
    }

    /// <summary>
    /// Configures the send client's firewall. A type with RY true or equal to "none" leaves the
    /// proxy untouched. For "http", host, port (80 passed to FirewallPort) and credentials go
    /// through AddEntry, then the auth scheme; any other type picks an index and port, then sets
    /// host and credentials, which also happens when it matches none of tunnel, socks4 or socks5,
    /// leaving index and port unset.
    /// </summary>
    private static void ApplyProxySettings(ProtocolClient client, SelfFeedSettings settings)
    {
      string proxyType = GetTaskCommand.TransformString<string>(settings.FirewallType(), 'Ɵ', 'Ʀ');
      string host = settings.FirewallHost();
      string user = settings.FirewallUser();
      string password = settings.FirewallPassword();
      bool flag = FileHelper.RY(proxyType) || ConnectorBase.AreEqual<string, string>("none", proxyType, 455, 'Ǿ');
      if (!flag)
      {
        flag = !ConnectorBase.AreEqual<string, string>("http", proxyType, 857, '͠');
        if (!flag)
        {
          client.AddEntry(host, settings.FirewallPort(80), user, password);
          // Auth scheme numbering: basic 0, digest 1, proprietary 2, none 3, ntlm 4; any other
          // value leaves the priority unset while user and password are still applied.
          string authScheme = GetTaskCommand.TransformString<string>(settings.EmptyKeyConvertible(), 'ʖ', 'ʯ');
          if (ConnectorBase.AreEqual<string, string>("basic", authScheme, 770, '̻'))
            client.SetPriority(0);
          else if (ConnectorBase.AreEqual<string, string>("digest", authScheme, 605, 'ɤ'))
            client.SetPriority(1);
          else if (ConnectorBase.AreEqual<string, string>("proprietary", authScheme, 944, 'Ή'))
            client.SetPriority(2);
          else if (ConnectorBase.AreEqual<string, string>("none", authScheme, 1001, 'ϐ'))
            client.SetPriority(3);
          else if (ConnectorBase.AreEqual<string, string>("ntlm", authScheme, 736, '˙'))
            client.SetPriority(4);
          client.SetFormat(user);
          client.SetTemplate(password);
        }
        else
        {
          // tunnel passes 80 to FirewallPort, socks4 and socks5 pass 1080. The socks5 case uses an
          // exact string.Equals on the transformed type instead of AreEqual.
          if (ConnectorBase.AreEqual<string, string>("tunnel", proxyType, 601, 'ɠ'))
          {
            client.SetIndex(1);
            client.SetRevision(settings.FirewallPort(80));
          }
          else if (ConnectorBase.AreEqual<string, string>("socks4", proxyType, 756, 'ˍ'))
          {
            client.SetIndex(2);
            client.SetRevision(settings.FirewallPort(1080));
          }
          else if ("socks5".Equals(proxyType))
          {
            client.SetIndex(3);
            client.SetRevision(settings.FirewallPort(1080));
          }
          client.SetName(host);
          client.SetLocation(user);
          client.SetTag(password);
        }
      }
    }

    /// <summary>
    /// Sets the client certificate and HTTP authentication for the send client. DisabledFlagA true
    /// selects settings.DefaultSettingText with its password and subject; false selects the
    /// partner's EmptyKeySetting with the partner's password and subject. Either is skipped when RY
    /// is true for it.
    /// </summary>
    private static void ApplyAuthSettings(ProtocolClient client, As2PartnerConfig partner, SelfFeedSettings settings)
    {
      bool flag = !partner.DisabledFlagA();
      if (!flag)
      {
        string cert = settings.DefaultSettingText();
        flag = FileHelper.RY(cert);
        if (!flag)
          client.DeliverItem(As2Helper.GetCertificateType(cert), cert, settings.CertPassword(), settings.EncryptionCertSubject());
      }
      else
      {
        string cert = partner.EmptyKeySetting();
        flag = FileHelper.RY(cert);
        if (!flag)
          client.DeliverItem(As2Helper.GetCertificateType(cert), cert, partner.EmptyKeySettingAlt(), partner.WildcardSetting());
      }
      flag = !partner.UseHttpAuth();
      if (!flag)
      {
        // Only a transformed type matching digest gives AuthScheme=1; every other value gives
        // AuthScheme=0.
        flag = !ConnectorBase.AreEqual<string, string>("digest", GetTaskCommand.TransformString<string>(partner.HttpAuthType(), 'ĕ', 'Ĭ'), 548, 'ȝ');
        if (!flag)
          client.ReadAlias("AuthScheme=1");
        else
          client.ReadAlias("AuthScheme=0");
        client.ReadAlias(ContextHelper.JoinStrings<string, string>("User=", partner.HttpAuthUser(), '3', 'z'));
        // The password comes from the partner's EmptyKeyText and is joined by plain concatenation.
        client.ReadAlias("Password=" + partner.EmptyKeyText());
      }
    }

    /// <summary>
    /// Adds custom headers to a send client. The table comes from the partner's EmptyStore when
    /// that is an ObjectHashtable, otherwise from settings.ChildTable; each value has its macros
    /// expanded against the client and file name first. A key matching "subject" goes to SetHeader,
    /// all others to SetCredentials as name and value.
    /// </summary>
    public static void AddCertificateHeaders(ProtocolClient client, string fileName, SelfFeedSettings settings, As2PartnerConfig partner)
    {
      ObjectHashtable headers = partner.EmptyStore() as ObjectHashtable;
      if (headers == null)
        headers = (ObjectHashtable) settings.ChildTable();
      bool flag = headers == null;
      if (!flag)
      {
        ItemReader keys = (ItemReader) headers.GetKeyList();
        while (keys.HasNext())
        {
          string name = (string) keys.ReadNext();
          string value = (string) headers.GetValue(name);
          value = As2Helper.EvaluateMacros(value, client, fileName, (FeedItemCallback) settings);
          flag = !ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(name, 'Ȃ', 'Ȼ'), "subject", 190, '\u0087');
          if (!flag)
            client.SetHeader(value);
          else
            client.SetCredentials(name, value);
        }
      }
      // Runs after the table loop, so when RY is false for EmptyKeyObject its expanded value is
      // the last SetHeader call made here.
      flag = FileHelper.RY(partner.EmptyKeyObject());
      if (!flag)
        client.SetHeader(As2Helper.EvaluateMacros(partner.EmptyKeyObject(), client, fileName, (FeedItemCallback) settings));
    }

    /// <summary>
    /// Builds a MailboxClient for receiving from one partner, mirroring CreateSendClient through
    /// ReadText and other setters. With a null partner only the FIPS setting,
    /// ReceiptSigningProtocol=2 and, with positive status, local host and proxy are applied.
    /// Certificates are grouped under CertificateType 0, 1 and 2, and the type is set back to 0
    /// before the partner's own certificates.
    /// </summary>
    public static MailboxClient CreateReceiveClient(RSBContext context, SelfFeedSettings settings, As2PartnerConfig partner, PartnerStatus status, LocalSettingsFeed localSettings)
    {
      OutboundAdapter adapter = new OutboundAdapter();
      MailboxClient client = new MailboxClient((IConnector) adapter);
      // The partner branch below reads settings without a null check, so a non-null partner needs
      // non-null settings; status is read in every case.
      bool flag = settings == null;
      if (!flag)
        client.ReadText(RandomAccessFile.JoinStrings<object, object>("UseFIPSCompliantAPI=", (object) !settings.AllowNonFipsAlgorithms(), 'Ü', 248));
      flag = partner == null;
      if (!flag)
      {
        client.ReadText(RandomAccessFile.JoinStrings<object, object>("RequireEncrypt=", (object) partner.EncryptIncoming(), 'ʯ', 651));
        client.ReadText(RandomAccessFile.JoinStrings<object, object>("RequireSign=", (object) partner.SignIncoming(), '\u0003', 39));
        // Under type 0 the private certificate is the partner's AlternateCert with positive
        // status, else settings.DefaultSettingText. When RY is true for both and the partner
        // requires encrypted input, a TaskException is thrown; without that requirement no
        // certificate is added.
        client.ReadText(RandomAccessFile.JoinStrings<object, object>("CertificateType=", (object) 0, 'ˍ', 745));
        if (status.GetStatus() > 0 && !FileHelper.RY(partner.AlternateCert()))
          client.AddRecord(As2Helper.GetCertificateType(partner.AlternateCert()), partner.AlternateCert(), partner.AlternateCertPassword(), partner.AlternateCertSubject());
        else if (!FileHelper.RY(settings.DefaultSettingText()))
          client.AddRecord(As2Helper.GetCertificateType(settings.DefaultSettingText()), settings.DefaultSettingText(), settings.CertPassword(), settings.EncryptionCertSubject());
        else if (partner.EncryptIncoming())
          throw new TaskException("No private certificate specified, and encryption is required for this partner. Specify a private certificate in your profile settings.");
        // With positive status, ReservedGenericComparable is inserted as an extra record under
        // type 0.
        flag = status.GetStatus() <= 0 || FileHelper.RY(settings.ReservedGenericComparable());
        if (!flag)
          client.InsertRecord(As2Helper.GetCertificateType(settings.ReservedGenericComparable()), settings.ReservedGenericComparable(), settings.ReservedObject(), settings.ReservedEnumerableThree());
        // Type 1 takes the partner's NoneValueA (positive status only), else
        // settings.ReservedComparable; with neither, nothing is added.
        client.ReadText(RandomAccessFile.JoinStrings<object, object>("CertificateType=", (object) 1, 'ͅ', 865));
        if (status.GetStatus() > 0 && !FileHelper.RY(partner.NoneValueA()))
          client.AddRecord(As2Helper.GetCertificateType(partner.NoneValueA()), partner.NoneValueA(), partner.NoneValueC(), partner.NoneValueB());
        else if (!FileHelper.RY(settings.ReservedComparable()))
          client.AddRecord(As2Helper.GetCertificateType(settings.ReservedComparable()), settings.ReservedComparable(), settings.ReservedEnumerable(), settings.ReservedEnumerableTwo());
        // Type 2 takes settings.ReservedObjectTwo, only with positive status.
        client.ReadText(RandomAccessFile.JoinStrings<object, object>("CertificateType=", (object) 2, 'ɑ', 629));
        flag = status.GetStatus() <= 0 || FileHelper.RY(settings.ReservedObjectTwo());
        if (!flag)
          client.AddRecord(As2Helper.GetCertificateType(settings.ReservedObjectTwo()), settings.ReservedObjectTwo(), settings.ReservedCharSequence(), settings.ReservedObjectThree());
        // Reset to 0 so the type-2 setting is not left in place for the partner certificates
        // below.
        client.ReadText(RandomAccessFile.JoinStrings<object, object>("CertificateType=", (object) 0, 'ˮ', 714));
        // The verification certificate is SignCert when RY is false for it, else EncryptCert; "*"
        // or RY true loads nothing, an accessible file is loaded by path, anything else is passed
        // as US-ASCII inline text.
        flag = !FileHelper.RY(partner.SignCert());
        if (!flag)
        {
          string cert = partner.EncryptCert();
          flag = FileHelper.RY(cert) || ConnectorBase.AreEqual<string, string>("*", cert, 148, '\u00AD');
          if (!flag)
          {
            ManagedFile certFile = new ManagedFile(cert);
            if (certFile.IsAccessible())
              client.UpdateRecord(As2Helper.GetCertificateType(cert), cert, (string) null, "");
            else
              client.SetPayload(FileHelper.cb(cert, "US-ASCII"));
          }
        }
        else
        {
          string cert = partner.SignCert();
          flag = FileHelper.RY(cert) || ConnectorBase.AreEqual<string, string>("*", cert, 1009, 'ψ');
          if (!flag)
          {
            ManagedFile certFile = new ManagedFile(cert);
            if (certFile.IsAccessible())
              client.UpdateRecord(As2Helper.GetCertificateType(cert), cert, (string) null, "");
            else
              client.SetPayload(FileHelper.cb(cert, "US-ASCII"));
          }
        }
        flag = FileHelper.RY(partner.UnsetValueA());
        if (!flag)
        {
          // SignerCertType is 1 only around this UpdateRecord call and reset to 0 after it.
          client.ReadText(RandomAccessFile.JoinStrings<object, object>("SignerCertType=", (object) 1, 'ĕ', 305));
          client.UpdateRecord(As2Helper.GetCertificateType(partner.UnsetValueA()), partner.UnsetValueA(), (string) null, "");
          client.ReadText(RandomAccessFile.JoinStrings<object, object>("SignerCertType=", (object) 0, 'Ʒ', 403));
        }
        string sslCert = partner.SslAcceptCert();
        flag = FileHelper.RY(sslCert);
        if (!flag)
        {
          // Same three-way SslAcceptCert handling as the send client: "*" sets adapter.Paused,
          // "TRUSTED" loads nothing, anything else is a file or inline certificate.
          if (ConnectorBase.AreEqual<string, string>(sslCert, "*", 936, 'Α'))
            adapter.Paused = true;
          else if (!ConnectorBase.AreEqual<string, string>(sslCert, "TRUSTED", 479, 'Ǧ'))
          {
            ManagedFile certFile = new ManagedFile(sslCert);
            if (certFile.IsAccessible())
              client.ApplyRecord(As2Helper.GetCertificateType(sslCert), sslCert, (string) null, "");
            else
              client.SetSignature(FileHelper.cb(sslCert, "US-ASCII"));
          }
        }
        flag = FileHelper.RY(partner.UnsetValueC());
        if (!flag)
        {
          client.ReadText(RandomAccessFile.JoinStrings<object, object>("SSLAcceptServerCertType=", (object) 1, 'ķ', 275));
          client.ApplyRecord(As2Helper.GetCertificateType(partner.UnsetValueC()), partner.UnsetValueC(), (string) null, "");
          client.ReadText(RandomAccessFile.JoinStrings<object, object>("SSLAcceptServerCertType=", (object) 0, 'ċ', 303));
        }
        // These two values and DataDirectory are checked only against null rather than with RY.
        if (partner.IsFired() != null)
          client.SetDirectory(partner.IsFired());
        if (partner.ReceivedMessagePath() != null)
          client.SetTitle(partner.ReceivedMessagePath());
        if (settings.DataDirectory() != null)
          client.ReadText(ContextHelper.JoinStrings<string, string>("CEMCertDir=", settings.DataDirectory(), 'ɺ', 'ȳ'));
        // Request buffering is turned off when either restart or chunked encoding is supported.
        flag = !partner.SupportRestart() && !partner.SupportChunkedEncoding();
        if (!flag)
          client.ReadText("BufferRequest=false");
        flag = !partner.SupportChunkedEncoding() || partner.LogChunkedRequest();
        if (!flag)
          client.ReadText("LogOptions=status|errors|mdn");
        flag = !localSettings.IsLogDebug();
        if (!flag)
          client.ReadText("LogDebug=True");
        // The AS2 version is written on every call with a partner, with no RY check on the value.
        client.ReadText(ContextHelper.JoinStrings<string, string>("AS2Version=", partner.As2Version(), '̴', 'ͽ'));
        client.ReadText(RandomAccessFile.JoinStrings<object, object>("DecodeQuotedPrintable=", (object) partner.DecodeQuotedPrintable(), '\u0007', 35));
        flag = FileHelper.RY(partner.SslEnabledProtocols());
        if (!flag)
        {
          // Same protocol masks as in CreateSendClient: sslv2 12, sslv3 48, tlsv1.0 192, tlsv1.1
          // 768, tlsv1.2 3072, written after each entry with the running total.
          string[] protocols = (string[]) FileHelper.r(partner.SslEnabledProtocols(), true, ",");
          int enabledProtocols = 0;
          for (int index = 0; index < protocols.Length; ++index)
          {
            if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], ':', '\u0003'), "sslv2", 378, 'Ń'))
              enabledProtocols |= 12;
            else if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], '˸', 'ˁ'), "sslv3", 261, 'ļ'))
              enabledProtocols |= 48;
            else if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], 'ȟ', 'Ȧ'), "tlsv1.0", 375, 'Ŏ'))
              enabledProtocols |= 192;
            else if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], 'Ď', 'ķ'), "tlsv1.1", 275, 'Ī'))
              enabledProtocols |= 768;
            else if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(protocols[index], 'p', 'I'), "tlsv1.2", 581, 'ɼ'))
              enabledProtocols |= 3072;
            client.ReadText(RandomAccessFile.JoinStrings<object, object>("SSLEnabledProtocols=", (object) enabledProtocols, 'ü', 216));
          }
        }
        flag = FileHelper.RY(((PartnerConfigBase) partner).DecodeTempDirectory());
        if (!flag)
          client.ReadText(ContextHelper.JoinStrings<string, string>("DecodeTempDirectory=", ((PartnerConfigBase) partner).DecodeTempDirectory(), 'ȴ', 'ɽ'));
      }
      else
        client.ReadText("ReceiptSigningProtocol=2");
      // Needs positive status; localSettings, settings and partner are null-checked here because
      // this block also runs when partner is null.
      flag = status.GetStatus() <= 0;
      if (!flag)
      {
        flag = localSettings == null || !localSettings.H();
        if (!flag)
          client.SetFolder(localSettings.LocalHost());
        if (settings != null)
          As2SettingsBuilder.ApplyReceiveProxySettings(client, settings);
        if (partner != null)
        {
          As2SettingsBuilder.ApplyReceiveAuthSettings(client, partner, settings);
          // When RY is false for UnsetObject, the invalid-filename MDN action is set and the
          // adapter's Directory gets the same IsFired value given to SetDirectory above.
          flag = FileHelper.RY(partner.UnsetObject());
          if (!flag)
          {
            client.ReadText("InvalidFilenameMDNAction=" + partner.UnsetObject());
            adapter.Directory = partner.IsFired();
          }
        }
      }
      client.ReadText("HashLogNames=true");
      return client;
    }

    /// <summary>
    /// Receive-side counterpart of ApplyProxySettings. For http the scheme, server, port (80 passed
    /// to FirewallPort) and credentials are written as Proxy text settings rather than setter
    /// calls; other types call DeleteMessage with 1, 2 or 3 and SetPort, then the host and
    /// credential setters, which also run for unrecognized types.
    /// </summary>
    private static void ApplyReceiveProxySettings(MailboxClient client, SelfFeedSettings settings)
    {
      string proxyType = GetTaskCommand.TransformString<string>(settings.FirewallType(), 'Ó', 'ê');
      string host = settings.FirewallHost();
      string user = settings.FirewallUser();
      string password = settings.FirewallPassword();
      bool flag = FileHelper.RY(proxyType) || ConnectorBase.AreEqual<string, string>("none", proxyType, 500, 'Ǎ');
      if (!flag)
      {
        flag = !ConnectorBase.AreEqual<string, string>("http", proxyType, 876, '͕');
        if (!flag)
        {
          string authScheme = GetTaskCommand.TransformString<string>(settings.EmptyKeyConvertible(), 'ȉ', 'Ȱ');
          if (ConnectorBase.AreEqual<string, string>("basic", authScheme, 642, 'ʻ'))
            client.ReadText("ProxyAuthScheme=0");
          else if (ConnectorBase.AreEqual<string, string>("digest", authScheme, 179, '\u008A'))
            client.ReadText("ProxyAuthScheme=1");
          else if (ConnectorBase.AreEqual<string, string>("proprietary", authScheme, 438, 'Ə'))
            client.ReadText("ProxyAuthScheme=2");
          else if (ConnectorBase.AreEqual<string, string>("none", authScheme, 117, 'L'))
            client.ReadText("ProxyAuthScheme=3");
          else if (ConnectorBase.AreEqual<string, string>("ntlm", authScheme, 624, 'ɉ'))
            client.ReadText("ProxyAuthScheme=4");
          client.ReadText(ContextHelper.JoinStrings<string, string>("ProxyServer=", host, '͕', '̜'));
          client.ReadText(RandomAccessFile.JoinStrings<object, object>("ProxyPort=", (object) settings.FirewallPort(80), '˙', 765));
          client.ReadText(ContextHelper.JoinStrings<string, string>("ProxyUser=", user, '˄', 'ʍ'));
          client.ReadText(ContextHelper.JoinStrings<string, string>("ProxyPassword=", password, 'ʽ', '˴'));
        }
        else
        {
          if (ConnectorBase.AreEqual<string, string>("tunnel", proxyType, 493, 'ǔ'))
          {
            client.DeleteMessage(1);
            client.SetPort(settings.FirewallPort(80));
          }
          else if (ConnectorBase.AreEqual<string, string>("socks4", proxyType, 166, '\u009F'))
          {
            client.DeleteMessage(2);
            client.SetPort(settings.FirewallPort(1080));
          }
          else if ("socks5".Equals(proxyType))
          {
            client.DeleteMessage(3);
            client.SetPort(settings.FirewallPort(1080));
          }
          client.SetHost(host);
          client.SetServerPassword(user);
          client.SetUser(password);
        }
      }
    }

    /// <summary>
    /// Receive-side counterpart of ApplyAuthSettings, with the same certificate choice and
    /// AuthScheme rule, using SendRecord and ReadText.
    /// </summary>
    private static void ApplyReceiveAuthSettings(MailboxClient client, As2PartnerConfig partner, SelfFeedSettings settings)
    {
      bool flag = !partner.DisabledFlagA();
      if (!flag)
      {
        string cert = settings.DefaultSettingText();
        flag = FileHelper.RY(cert);
        if (!flag)
          client.SendRecord(As2Helper.GetCertificateType(cert), cert, settings.CertPassword(), settings.EncryptionCertSubject());
      }
      else
      {
        string cert = partner.EmptyKeySetting();
        flag = FileHelper.RY(cert);
        if (!flag)
          client.SendRecord(As2Helper.GetCertificateType(cert), cert, partner.EmptyKeySettingAlt(), partner.WildcardSetting());
      }
      flag = !partner.UseHttpAuth();
      if (!flag)
      {
        flag = !ConnectorBase.AreEqual<string, string>("digest", GetTaskCommand.TransformString<string>(partner.HttpAuthType(), '1', '\u0008'), 521, 'Ȱ');
        if (!flag)
          client.ReadText("AuthScheme=1");
        else
          client.ReadText("AuthScheme=0");
        client.ReadText(ContextHelper.JoinStrings<string, string>("User=", partner.HttpAuthUser(), 'ƨ', 'ǡ'));
        client.ReadText("Password=" + partner.EmptyKeyText());
      }
    }

    /// <summary>
    /// Picks a MIME type for a file name. The transformed extension from FileHelper.G is matched
    /// against four built-in values, defaulting to application/octet-stream; then each mapping in
    /// settings.ExtensionMap is checked in order and every match overwrites the result, so the last
    /// match wins.
    /// </summary>
    public static string GetContentType(string fileName, SelfFeedSettings settings)
    {
      string extension = GetTaskCommand.TransformString<string>(FileHelper.G(fileName), 'Ŵ', 'Ŏ');
      string contentType = "application/octet-stream";
      if (extension != null)
      {
        // .EDI and .X12 both map to application/edi-x12.
        if (ConnectorBase.AreEqual<string, string>(extension, ".EDI", 122, 'C'))
          contentType = "application/edi-x12";
        else if (ConnectorBase.AreEqual<string, string>(extension, ".X12", 503, 'ǎ'))
          contentType = "application/edi-x12";
        else if (ConnectorBase.AreEqual<string, string>(extension, ".EDIFACT", 541, 'Ȥ'))
          contentType = "application/edifact";
        else if (ConnectorBase.AreEqual<string, string>(extension, ".XML", 47, '\u0016'))
          contentType = "application/xml";
      }
      bool flag = FileHelper.RY(settings.ExtensionMap());
      if (!flag)
      {
        // Entries are expected as ext=type pairs; entries that split into fewer than two pieces
        // are skipped, and pieces after the second are ignored.
        string[] mappings = (string[]) FileHelper.r(settings.ExtensionMap(), false, ",");
        for (int index = 0; index < mappings.Length; ++index)
        {
          string[] pair = (string[]) StringUtil.SplitStringDefault(mappings[index], "=");
          flag = pair.Length < 2;
          if (!flag)
          {
            // A key of "*" or ".*" matches any extension. With a specific entry followed by a
            // wildcard, the wildcard overrides it for every file; with the wildcard first, a later
            // matching entry overrides the wildcard.
            flag = !ConnectorBase.AreEqual<string, string>(extension, GetTaskCommand.TransformString<string>(pair[0], 'û', 'Á'), 509, 'Ǆ') && !ConnectorBase.AreEqual<string, string>(pair[0], "*", 983, 'Ϯ') && !ConnectorBase.AreEqual<string, string>(pair[0], ".*", 137, '°');
            if (!flag)
              contentType = pair[1];
          }
        }
      }
      return contentType;
    }

    /// <summary>
    /// Trims a marker suffix from a file path. A name with RY true is returned unchanged; otherwise
    /// the path from FileHelper.n is cut at the StringIndexer.b position of ".failed.", or of
    /// ".etag." when the first is negative. If b gives the marker's position, "report.edi.failed.3"
    /// becomes "report.edi".
    /// </summary>
    public static string StripFileMarkers(RSBContext context, string fileName)
    {
      if (FileHelper.RY(fileName))
        return fileName;
      string path = FileHelper.n(context, fileName);
      int failedIndex = StringIndexer.b<string, string>(path, ".failed.", 683, 652);
      int etagIndex = StringIndexer.b<string, string>(path, ".etag.", 433, 406);
      if (failedIndex >= 0)
        return StringUtil.SubstringRange(path, 0, failedIndex);
      if (etagIndex >= 0)
        return StringUtil.SubstringRange(path, 0, etagIndex);
      return path;
    }

    /// <summary>
    /// Checks that an incoming message is addressed to this side and sent by the expected partner.
    /// The local id follows the same rule as the send client's auth token. The check passes when
    /// StringIndexer.b gives a non-negative result for receiverId with localId and for senderId
    /// with either the partner's organization name or its As2Identifier, with a null identifier
    /// replaced by an empty string.
    /// </summary>
    public static void ValidateRecipient(ConnectorBase connector, SelfFeedSettings settings, As2PartnerConfig partner, PartnerStatus status, string receiverId, string senderId)
    {
      string localId = settings.OrganizationName();
      bool flag = status.GetStatus() <= 0 || FileHelper.RY(partner.LocalAs2Identifier());
      if (!flag)
        localId = partner.LocalAs2Identifier();
      string partnerId = partner.As2Identifier() == null ? "" : partner.As2Identifier();
      flag = StringIndexer.b<string, string>(receiverId, localId, 533, 562) >= 0 && (StringIndexer.b<string, string>(senderId, ((PartnerConfigBase) partner).OrganizationName(), 544, 519) >= 0 || StringIndexer.b<string, string>(senderId, partnerId, 143, 168) >= 0);
      if (!flag)
      {
        // StatusCode 999 is set before throwing, only when a connector is supplied; the message
        // names the receiver id and the local id.
        if (connector != null)
          connector.StatusCode = 999;
        string methodName = "receivefile";
        string message = "The EDI message is meant for {0}. [{1}]";
        string[] args = new string[2] { receiverId, localId };
        throw ContextHelper.CreateException(methodName, FileHelper.cc(message, args));
      }
    }

    /// <summary>
    /// Sets two metadata headers from the first two parts of the file name and passes the rest of
    /// the name as the description. Fewer than four parts from FileHelper.U throws.
    /// </summary>
    public static void SetFdaHeaders(ProtocolClient client, string fileName)
    {
      string[] parts = (string[]) FileHelper.U(fileName, ".");
      if (parts.Length > 3)
      {
        client.SetCredentials("X-Cyclone-Metadata-FdaCenter", parts[0]);
        client.SetCredentials("X-Cyclone-Metadata-FdaSubmissionType", parts[1]);
        // Adds 2 to the two part lengths, one per separator when the parts are dot-separated: for
        // "AB.CD.file.txt" it is 2 + 2 + 2 = 6, so the description is "file.txt".
        int prefixLength = HashDeriveBytes.GetStringLength<string>(parts[0], '΄', 'Η') + HashDeriveBytes.GetStringLength<string>(parts[1], 'Ʈ', 'ƽ') + 2;
        client.SetDescription(StringUtil.SubstringFrom(fileName, prefixLength));
      }
      else
        throw ContextHelper.CreateException("SetFDAHeader", "ParseFDAHeader is set to True but the file name does not contain a valid FDA Center and Submission Type.");
    }

    public As2SettingsBuilder()
    {
    }

    /// <summary>
    /// LayoutKind.Auto lets the runtime order the three fields as it chooses, so this struct has no
    /// fixed memory layout for interop.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct ParseFlags
    {
      internal bool IsEscaped;
      internal bool IsQuoted;
      internal char Character;
    }
  }
}
