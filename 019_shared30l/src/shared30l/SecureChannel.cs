using System;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace shared30l
{
  /// <summary>
  /// Wraps a socket stream in an SSPI security context. Plaintext handed in by Transform goes out
  /// encrypted, and received bytes collect in one 64 KiB buffer. Bytes before plainCount are
  /// decrypted plaintext ready to hand over, and bytes from plainCount up to bufferCount are
  /// still-encrypted or pending handshake data.
  /// </summary>
  internal sealed class SecureChannel : ExpectSession, IChannel
{
private static bool isWindowsXp = false;
private static bool forceAlertCheck = false;
/// <summary>
/// The XP test is worked out once per process. DecryptReceived uses it to turn on a fallback check
/// for a close alert.
/// </summary>
static SecureChannel()
{
System.Version version = MelmeTro.FeedOps.Diff.GetOsVersion(EnvironmentInfo.GetOsVersion(541, 526), 299, 337);
isWindowsXp = EventBridge.GetMajorVersion(version, 837, 839) == 5 && version.Minor == 1;
}
private bool secureActive = false;
private bool sessionOpen = false;
private bool remoteClosed = false;
private bool handshaking = false;
private bool isClient = true;
private bool renegotiate = false;
private bool reuseCredentials = false;
private bool verifyPeer = true;
private bool acquireOption = false;
private int credentialOption = 0;
private int level = 0;
private int chainPolicyFlags = 0;
private int plainCount = 0;
private int bufferCount = 0;
private int headerSize = 0;
private int maxMessageSize = 0;
private int trailerSize = 0;
private int chainFlags = 0;
private string credentialName = shared30l.CryptoProviderBase.emptyString;
private string targetHost = shared30l.CryptoProviderBase.emptyString;
private string credentialConfig = shared30l.CryptoProviderBase.emptyString;
private byte[] buffer = null;
private byte[] sendBuffer = null;
private object sendLock = new object();
private object receiveLock = new object();
private SecHandle credentialHandle = null;
private SecHandle contextHandle = null;
private Certificate certificate = null;
private IDecoderPipe pipe = null;
private ISinkHandler sink = null;
    public SecureChannel(bool isClient, bool acquireOption, int credentialOption, string credentialConfig, int chainPolicyFlags, bool reuseCredentials, int chainFlags) : base(new object())
    {
this.isClient = isClient;
this.acquireOption = acquireOption;
this.credentialOption = credentialOption;
this.credentialConfig = credentialConfig;
this.chainPolicyFlags = chainPolicyFlags;
this.reuseCredentials = reuseCredentials;
this.chainFlags = chainFlags;
    }
    ~SecureChannel()
    {
      try
      {
        DeleteContext();
      }
      catch
      {
      }
    }
    public void SetName(string name)
    {
       credentialName = name;
    }
    public void SetTitle(string title)
    {
       targetHost = title;
    }
    public void SetVisible(bool visible)
    {
       verifyPeer = visible;
    }
    public void SetOwner(Certificate owner)
    {
       certificate = owner;
    }
    public object GetState()
    {
      object state = credentialHandle;
      return state;
    }
    public void SetState(object state)
    {
       credentialHandle = (SecHandle)state;
    }
    public void SetLevel(int value)
    {
       level = value;
    }
    public void SetHandler(ResultCache handler)
    {
    }
    public void SetSink(ISinkHandler handler)
    {
       sink = handler;
    }
    public void SetActive(bool active)
    {
      reuseCredentials = active;
    }
    /// <summary>
    /// Bind resets all per-connection state and allocates a new receive buffer. For that reason it
    /// has to run before any data is written to this channel. Only a client sends the first
    /// handshake token; a server waits until the peer's hello arrives through WriteBytes.
    /// </summary>
    public void Bind(IDecoderPipe target)
    {
      pipe = target;
      buffer = new byte[65536];
      remoteClosed = false;
      secureActive = sessionOpen = false;
      handshaking = true;
      try
      {
        // If reuse is on and a credential handle is already there, for example one handed in
        // through SetState, that handle is kept and no new one is acquired.
        if (!(reuseCredentials && credentialHandle != null))
        {
          try
          {
            credentialHandle = SecureChannel2.AcquireCredentials(level, isClient, verifyPeer, acquireOption, credentialOption, credentialName, credentialConfig, certificate == null ? IntPtr.Zero : certificate.GetStoreHandle(), credentialHandle, 38, 102);
          }
          catch (NSSystemException error)
          {
            throw new ServiceException(error, 273, ResultCache.ExceptionMessage(error, 459, 454));
          }
        }
        if (isClient)
        {
          sink.Begin("Starting secure channel handshake.");
          StartHandshake();
        }
        // A fresh buffer holds no plaintext yet, so plainCount has to match bufferCount. That
        // leaves the region between them empty.
        plainCount = bufferCount;
      }
      catch (Exception error)
      {
        throw new ServiceException(error);
      }
    }
    /// <summary>
    /// Once the session is secure, only decrypted bytes count as ready. Before the handshake and
    /// with no session, raw bytes pass straight through. While the handshake is running, nothing is
    /// ever ready.
    /// </summary>
    public bool IsReady()
    {
      bool ready;
      if (secureActive)
      {
        ready = plainCount > 0;
      }
      else
      {
        if (!handshaking)
        {
          ready = bufferCount > 0;
        }
        else
        {
          ready = false;
        }
      }
      return ready;
    }
    public int ReadBytes(byte[] data, int offset, int count)
    {
      // The count is cut to the caller's room, then to what can be handed out now. In secure mode
      // that is plainCount, otherwise it is bufferCount.
      count = CryptoParameters.GetMinimum(data.Length - offset, count, 671, 640);
      if (secureActive)
      {
        count = CryptoParameters.GetMinimum(plainCount, count, 154, 133);
      }
      else
      {
        count = CryptoParameters.GetMinimum(bufferCount, count, 818, 813);
      }
      MelmeTro.FeedOps.Union.h(buffer, 0, data, offset, count, 924, 974);
      // The remaining bytes are moved to the front so the buffer always starts at offset 0. If the
      // receive side has already closed, the channel shuts down after the last byte is drained.
      MelmeTro.FeedOps.Union.h(buffer, count, buffer, 0, bufferCount - count, 876, 830);
      bufferCount -= count;
      if (secureActive)
      {
        plainCount -= count;
      }
      if (remoteClosed && bufferCount == 0)
      {
        Shutdown();
        pipe.SetEnabled(true);
      }
      return count;
    }
    public void WriteBytes(byte[] data, int offset, int count)
    {
      // The data is copied in at bufferCount without a bounds check, so a caller must never write
      // more than the free room left in the 65536-byte buffer.
      lock (receiveLock)
      {
        MelmeTro.FeedOps.Union.h(data, offset, buffer, bufferCount, count, 950, 996);
        this.ProcessReceived(count);
      }
    }
    private void ProcessReceived(int count)
    {
      string message;
      bool more;
      int consumed;
      // A zero count means the peer closed the connection. During a handshake this ends the
      // handshake without an error being raised here.
      if (count == 0)
      {
        if (handshaking)
        {
          message = "Remote end disconnected during SSL handshake.";
          sink.Begin(message);
          handshaking = false;
        }
      }
      else
      {
        bufferCount += count;
        if (handshaking)
        {
          sink.Begin(AsyncResult.ConcatValues("Receiving ", count, " bytes of handshake data.", 572, 535));
        }
        // The loop keeps going while the handshake or decryption reports leftover input. Each step
        // can turn into the other, for example when the handshake finishes and application data
        // follows in the same read.
        more = secureActive || handshaking;
        while (more)
        {
          if (handshaking)
          {
            more = ContinueHandshake();
          }
          else
          {
            more = secureActive && DecryptReceived();
          }
        }
      }
      // If the peer asks for renegotiation, only the client starts a new handshake here. A server
      // just goes back into handshaking and waits for the peer's token.
      if (renegotiate)
      {
        if (isClient)
        {
          StartHandshake();
        }
        handshaking = true;
        renegotiate = false;
      }
      // Bytes that are ready go to the pipe, and only as many as it accepts are taken out. The
      // rest stay at the front of the buffer for the next call.
      if (!handshaking)
      {
        consumed = secureActive ? plainCount : bufferCount;
        consumed = pipe.Read(buffer, 0, consumed);
        if (secureActive)
        {
          plainCount -= consumed;
        }
        bufferCount -= consumed;
        MelmeTro.FeedOps.Union.h(buffer, consumed, buffer, 0, bufferCount, 241, 163);
      }
      if (remoteClosed && bufferCount == 0)
      {
        pipe.SetEnabled(true);
      }
    }
    public void Transform(byte[] data, int offset, int count, int mode)
    {
      // The send lock keeps outgoing records from interleaving across threads. A call during the
      // handshake fails with WSAEWOULDBLOCK (10035), so the caller should retry once the handshake
      // is finished.
      lock (sendLock)
      {
        ((CryptoProviderBase)this).ThrowPendingErrors();
        if (handshaking)
        {
          throw new SocketException(10035);
        }
        if (sessionOpen)
        {
          int chunk, length;
          byte[] copy = null;
          while (count > 0)
          {
            // Plaintext is cut into chunks of at most cbMaximumMessage. Each chunk is encrypted in
            // place inside sendBuffer, between the header space and the trailer space. For
            // example, with a 5-byte header, a 16384-byte maximum and a 36-byte trailer, a
            // 20000-byte write goes out as two records carrying 16384 bytes and 3616 bytes.
            chunk = CryptoParameters.GetMinimum(count, maxMessageSize, 699, 676);
            MelmeTro.FeedOps.Union.h(data, offset, sendBuffer, headerSize, chunk, 865, 819);
            length = 0;
            try
            {
              length = MiscInteropHelpers.EncryptData(sendBuffer, headerSize, trailerSize, chunk, contextHandle, 560, 548);
            }
            catch (NSSystemException error)
            {
              throw new ServiceException(error, 283, ResultCache.ExceptionMessage(error, 230, 235));
            }
            pipe.Read(sendBuffer, 0, length, 1, chunk);
            // Mode 2 passes the pipe its own copy of the plaintext chunk, and mode 3 passes null.
            // Any other mode writes nothing more.
            if (mode == 2)
            {
              copy = new byte[chunk];
              MelmeTro.FeedOps.Union.h(data, offset, copy, 0, chunk, 634, 552);
              pipe.Write(copy);
            }
            else
            {
              if (mode == 3)
              {
                pipe.Write(null);
              }
            }
            count -= chunk;
            offset += chunk;
          }
        }
        else
        {
          // With no open session, the data is passed through unencrypted.
          pipe.Read(data, offset, count, mode, count);
        }
      }
    }
    private void StartHandshake()
    {
      SecBuffer token;
      token = default(SecBuffer);
      uint requestFlags;
      uint contextAttributes = 0u;
      ulong expiry = 0ul;
      // The same request flags are used for the first token, each further round and the shutdown
      // token, so the context is always asked for the same attributes.
      requestFlags = 32768u | 16384u | 256u | 16u | 8u | 4u;
      int status = MailHeaderParser.InitSecurityContext(credentialHandle, targetHost, requestFlags, ref contextAttributes, ref expiry, ref contextHandle, ref token, 983, 1023);
      // 590610 is SEC_I_CONTINUE_NEEDED. A token is sent only when one was actually produced, and
      // it is always freed afterwards, even if sending fails.
      if (status == 590610 && token.cbBuffer != 0 && OtherPrimeInfosSequence.ComparePointers(SecBufferSequence.GetPvBuffer(token, 881, 893), IntPtr.Zero, 405, 402))
      {
        try
        {
          if (sink != null)
          {
            sink.Begin(AsyncResult.ConcatValues("Sending ", token.cbBuffer, " bytes of handshake data.", 188, 151));
          }
          this.SendToken(token);
          handshaking = true;
        }
        finally
        {
          SSLSockFilter.FreeContextBuffer(token);
        }
      }
      else if (status < 0)
      {
        handshaking = false;
        throw new ServiceException(276, ServiceHelpers.FormatString("Error during handshake: {0}", ODataQueryWriter.FormatErrorMessage(status, 230, 233), 660, 767));
      }
    }
    private bool ContinueHandshake()
    {
      SecBuffer[] extraBuffers = new SecBuffer[2];
      SecBuffer token;
      token = default(SecBuffer);
      uint requestFlags;
      uint contextAttributes = 0u;
      ulong expiry = 0ul;
      int status = 0;
      requestFlags = 32768u | 16384u | 256u | 16u | 8u | 4u;
      bool isServer;
      isServer = !isClient;
      string peer;
      peer = isServer ? "client" : "server";
      string message;
      if (isServer && verifyPeer)
      {
        // A server that verifies its peer also asks for the client's certificate.
        requestFlags |= 2u;
      }
      status = RollingFileWriter.GetSecurityContext(buffer, extraBuffers, requestFlags, credentialHandle, isServer, bufferCount, plainCount, ref token, ref contextHandle, ref contextAttributes, ref expiry, 905, 975);
      // The output token is sent on success, on continue-needed, or on an error that still
      // produced an extended-error token (16384). That way the peer gets an alert before the
      // connection is aborted.
      if (status == 0 || status == 590610 || (status < 0 && (contextAttributes & 16384u) != 0u))
      {
        if (token.cbBuffer != 0 && OtherPrimeInfosSequence.ComparePointers(SecBufferSequence.GetPvBuffer(token, 473, 469), IntPtr.Zero, 331, 332))
        {
          try
          {
            sink.Begin(AsyncResult.ConcatValues("Sending ", token.cbBuffer, " bytes of handshake data.", 319, 276));
            this.SendToken(token);
          }
          finally
          {
            ItemAttributes.FreeSecBuffer(token, 558, 525);
          }
        }
      }
      // -2146893032 is SEC_E_INCOMPLETE_MESSAGE. More bytes have to arrive, and the buffer is left
      // as it is.
      if (status == -2146893032)
      {
        return false;
      }
      if (status < 0)
      {
        message = ServiceHelpers.FormatString("Error during handshake: {0}", ODataQueryWriter.FormatErrorMessage(status, 230, 233), 660, 767);
        handshaking = false;
        this.CompleteHandshake(new ServiceException(276, message));
        Abort();
        return false;
      }
      // Input bytes the handshake did not use are kept, because they belong to the next message.
      bufferCount = plainCount;
      DateTimeFormatter.SaveExtraData(buffer, extraBuffers, ref bufferCount, 88, 92);
      if (status == 0)
      {
        // The peer certificate is checked every time except on a server that has turned
        // verification off. A server that has no certificate from its client fails here with an
        // error.
        if (!(isServer && !verifyPeer))
        {
          IntPtr certContext = IntPtr.Zero;
          string chainStatus = null;
          string subjectName = null;
          string issuerName = null;
          try
          {
            int result = ji.m(contextHandle, ref certContext, 858, 769);
            if (result != 0)
            {
              message = MelmeTro.FileOps.Read.K("Can't find ", peer, " certificate. Error ", EmbeddedLicense.FormatInt(ref result, "X8", 410, 506), 823, 818);
              sink.Begin(message);
              this.ReportError(new ServiceException(280, message));
            }
            else
            {
              result = this.VerifyCertificateChain(certContext, isServer ? "" : targetHost, (uint)(isServer ? 1 : 2), ref chainStatus, ref subjectName, ref issuerName);
              if (result != 0)
              {
                message = MelmeTro.FileOps.Read.K("Error verifying ", peer, " certificate: ", EmbeddedLicense.FormatInt(ref result, "X8", 139, 235), 712, 717);
                sink.Begin(message);
                this.ReportError(new ServiceException(280, message));
              }
            }
            // The sink gets the PEM-wrapped certificate together with a one-element flag array it
            // may overwrite. In that way it can accept a certificate that failed verification, or
            // reject one that passed.
            bool[] accept = new bool[1];
            accept[0] = result == 0;
            byte[] encoded;
            encoded = Asn1OctetString.GetDerEncoded(certContext, 571, 600);
            if (encoded == null || encoded.Length == 0)
            {
              throw new Exception();
            }
            encoded = ArraySlicer.o(ArraySlicer.l(encoded), "CERTIFICATE");
            sink.Emit(encoded, subjectName, issuerName, chainStatus, accept);
            if (!accept[0])
            {
              sink.Begin(CryptoParameters.ConcatStrings(peer, " certificate verification failed. Aborting connection...", 480, 511));
              SystemException failure;
              failure = new SystemException(CryptoParameters.ConcatStrings(peer, " certificate verification failed. Connection aborted.", 823, 808));
              this.CompleteHandshake(failure);
              return false;
            }
          }
          finally
          {
            // The certificate context is freed on every path, including the early return after a
            // rejected certificate.
            if (OtherPrimeInfosSequence.ComparePointers(certContext, IntPtr.Zero, 1019, 1020))
            {
              MelmeTro.BeldeVio.ListOperations.FreeCertificateContext(certContext, 164, 159);
            }
          }
        }
        handshaking = false;
        secureActive = sessionOpen = true;
        sink.Begin(DescribeConnection());
        // The stream sizes have to be known before Transform can frame any record. This is why the
        // handshake is finished only after they have been queried.
        QueryStreamSizes();
        this.CompleteHandshake(null);
      }
      // 590624 is SEC_I_INCOMPLETE_CREDENTIALS. The server asked for a client certificate, and the
      // handshake goes on.
      if (status == 590624)
      {
        sink.Begin("Client certificate requested from server.");
        return true;
      }
      return bufferCount > plainCount;
    }
    private bool DecryptReceived()
    {
      SecBuffer[] buffers = new SecBuffer[4];
      // Decryption works on the encrypted region starting at plainCount.
      int status = MelmeTro.PanelOutputStream.m(buffers, contextHandle, buffer, plainCount, bufferCount, 712, 761);
      if (status == -2146893032)
      {
        return false;
      }
      // On XP, or when forced, a zero-length data buffer whose first byte is 21, the TLS alert
      // content type, counts as the peer closing the connection.
      if (isWindowsXp || forceAlertCheck)
      {
        if (status == 0)
        {
          for (int index = 1; index < buffers.Length; index++)
          {
            if (buffers[index].BufferType == 1u && buffers[index].cbBuffer == 0)
            {
              if (buffer[plainCount] == 21)
              {
                status = 590615;
              }
              break;
            }
          }
        }
      }
      // 590615 is SEC_I_CONTEXT_EXPIRED, meaning the peer ended the session. 590625 is
      // SEC_I_RENEGOTIATE. Any other non-zero status is thrown as an error.
      if (status == 590615)
      {
        remoteClosed = true;
        secureActive = false;
        sink.Begin("Remote end signaled end of session.");
      }
      else
      {
        if (status == 590625)
        {
          renegotiate = true;
        }
        else
        {
          if (status != 0)
          {
            string message;
            message = CryptoParameters.ConcatStrings("Error decrypting data: ", ODataQueryWriter.FormatErrorMessage(status, 133, 138), 157, 130);
            throw new ServiceException(284, message);
          }
        }
      }
      // The decrypted bytes are compacted, and plainCount and bufferCount are moved forward. It
      // returns true only while the session is still secure and encrypted bytes are left over.
      CharSearch.M(buffer, buffers, ref plainCount, ref bufferCount, 14, 7);
      return secureActive && bufferCount > plainCount;
    }
    /// <summary>
    /// Returns 0 when the chain is valid, 274 or 275 when the chain could not be built or checked,
    /// and otherwise the policy's dwError value. chainStatus gets a readable text, and the chain
    /// context is always freed.
    /// </summary>
    private int VerifyCertificateChain(IntPtr certContext, string host, uint role, ref string chainStatus, ref string subjectName, ref string issuerName)
    {
      IntPtr chainContext = IntPtr.Zero;
      int result = 0;
      subjectName = FileDataSource.m(certContext, 546, 561);
      issuerName = Pkcs12AttrSet.ReadNativeString(certContext, 195, 242);
      try
      {
        try
        {
          chainContext = StringTokenizer.GetChainContext(certContext, chainFlags, 144, 249);
        }
        catch (NSSystemException error)
        {
          result = 274;
          this.Raise(new ServiceException(error));
          return result;
        }
        CERT_CHAIN_POLICY_STATUS policyStatus;
        policyStatus = default(CERT_CHAIN_POLICY_STATUS);
        if (!CertInfoSequence.VerifyChainPolicy(host, chainContext, role, chainPolicyFlags, ref policyStatus, 843, 845))
        {
          result = 275;
          string message;
          message = CryptoParameters.ConcatStrings("Cannot verify certificate chain: ", Attribute.x(370, 359), 727, 712);
          this.Raise(new ServiceException(275, message));
          return result;
        }
        result = (int)policyStatus.dwError;
        // The prefix with the host and hex code is kept for every failure text. On success it is
        // replaced by "OK".
        chainStatus = MelmeTro.FileOps.Read.K(host, " [", RssItemWrapper.FormatUnsigned(ref policyStatus.dwError, "X8", 631, 623), "] ", 457, 460);
        switch (policyStatus.dwError)
        {
          case 0u:
            chainStatus = "OK";
          break;
          case 0x80096004u:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "The signature of the certificate cannot be verified.", 147, 140);
          break;
          case 0x80096019u:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "The certificate's basic constraints are invalid or missing.", 722, 717);
          break;
          case 0x80092010u:
            chainStatus = chainStatus + "The certificate or signature has been revoked.";
          break;
          case 0x80092013u:
            chainStatus = chainStatus + "Since the revocation server was offline, the called function was not able to complete the revocation check.";
          break;
          case 0x800B0101u:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "A required certificate is not within its validity period.", 672, 703);
          break;
          case 0x800B0102u:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "The validity periods of the certification chain do not nest correctly.", 65, 94);
          break;
          case 0x800B0103u:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "A certificate that can only be used as an end-entity is being used as a CA or visa versa.", 588, 595);
          break;
          case 0x800B0106u:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "A certificate is being used for a non permitted purpose.", 559, 560);
          break;
          case 0x800B0109u:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.", 488, 503);
          break;
          case 0x800B010Au:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "A chain of certificates was not correctly created.", 493, 498);
          break;
          case 0x800B010Cu:
            chainStatus = chainStatus + "A certificate in the chain has been explicitly revoked by its issuer.";
          break;
          case 0x800B010Du:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "The root certificate is a testing certificate and policy settings disallow test certificates.", 563, 556);
          break;
          case 0x800B010Eu:
            chainStatus = chainStatus + "The revocation process could not continue. The certificates could not be checked.";
          break;
          case 0x800B010Fu:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "The certificate's CN name does not match the passed value.", 350, 321);
          break;
          case 0x800B0110u:
            chainStatus = CryptoParameters.ConcatStrings(chainStatus, "The certificate is not valid for the requested usage.", 978, 973);
          break;
          default:
            chainStatus = chainStatus + "(unknown status code)";
          break;
        }
      }
      finally
      {
        if (chainContext != IntPtr.Zero)
        {
          WinSSL.CertFreeCertificateChain(chainContext);
        }
      }
      return result;
    }
    /// <summary>
    /// sendBuffer is sized to hold exactly one record: header, largest message and trailer.
    /// </summary>
    private void QueryStreamSizes()
    {
      SecPkgContext_StreamSizes sizes;
      sizes = default(SecPkgContext_StreamSizes);
      int status = qU.h(contextHandle, ref sizes, 787, 824);
      if (status != 0)
      {
        this.Raise(new SystemException(CryptoParameters.ConcatStrings("Could not retrieve needed SSL parameters from the system: 0x", EmbeddedLicense.FormatInt(ref status, "x", 782, 878), 396, 403)));
      }
      else
      {
        headerSize = sizes.cbHeader;
        maxMessageSize = sizes.cbMaximumMessage;
        trailerSize = sizes.cbTrailer;
        try
        {
          sendBuffer = new byte[headerSize + maxMessageSize + trailerSize];
        }
        catch (SystemException error)
        {
          this.Raise(error);
        }
      }
    }
    /// <summary>
    /// The error goes to the pipe and also, through OnError, to a sink that is a provider. Neither
    /// one is required to be present.
    /// </summary>
    private void ReportError(Exception exception)
    {
      ServiceException error;
      if (exception is ServiceException)
      {
        error = (ServiceException)exception;
      }
      else
      {
        error = new ServiceException(exception);
      }
      if (pipe != null)
      {
        pipe.Attach(error);
      }
      if (sink != null)
      {
        CryptoProviderBase provider = sink as CryptoProviderBase;
        if (provider != null)
        {
          provider.OnError(error.GetErrorCode(), ResultCache.ExceptionMessage(exception, 276, 281));
        }
      }
    }
    private void SendToken(SecBuffer token)
    {
      byte[] data = FeedList.M(token, 659, 733);
      if (pipe != null)
      {
        pipe.Read(data, 0, data.Length, 1, data.Length);
      }
    }
    private void DeleteContext()
    {
      if (contextHandle != null)
      {
        WinSSL.DeleteSecurityContext.Invoke(contextHandle);
        contextHandle = null;
      }
    }
    /// <summary>
    /// Builds and sends a close_notify token only once per open session. A failed ApplyControlToken
    /// leaves the session marked open.
    /// </summary>
    private void Shutdown()
    {
      SecBuffer token;
      uint requestFlags, contextAttributes;
      ulong expiry;
      int status;
      if (sessionOpen)
      {
        token = default(SecBuffer);
        contextAttributes = 0u;
        expiry = 0ul;
        if (HmacHelper.ApplySecurityToken(ref token, ref contextHandle, 710, 736) < 0)
        {
          return;
        }
        requestFlags = 32768u | 16384u | 256u | 16u | 8u | 4u;
        status = MailHeaderParser.InitSecurityContext(credentialHandle, targetHost, requestFlags, ref contextAttributes, ref expiry, ref contextHandle, ref token, 657, 697);
        if (status >= 0 && OtherPrimeInfosSequence.ComparePointers(SecBufferSequence.GetPvBuffer(token, 817, 829), IntPtr.Zero, 397, 394) && token.cbBuffer != 0)
        {
          try
          {
            this.SendToken(token);
          }
          finally
          {
            SSLSockFilter.FreeContextBuffer(token);
          }
        }
        sessionOpen = false;
      }
    }
    /// <summary>
    /// Errors during shutdown are stored as the last error rather than thrown.
    /// </summary>
    public void Release()
    {
      try
      {
        Shutdown();
      }
      catch (Exception error)
      {
        this.SetLastError(error);
      }
    }
    private void Abort()
    {
      this.Release();
      if (sink != null)
      {
        SocketControl socket = sink as SocketControl;
        if (socket != null)
        {
          socket.Disconnect();
        }
      }
    }
    private string DescribeConnection()
    {
      SecPkgContext_ConnectionInfo info;
      info = default(SecPkgContext_ConnectionInfo);
      string text;
      if (EventRequest.QueryConnectionInfo(contextHandle, ref info, 526, 591) != 0)
      {
        return "Connection info not available.";
      }
      text = "Negotiated SSL parameters:";
      text = CryptoParameters.ConcatStrings(text, " Protocol: ", 724, 715);
      // Each protocol has two values because SSPI uses separate client and server bit flags for
      // it.
      switch (info.dwProtocol)
      {
        case 8u:
        case 4u:
          text = CryptoParameters.ConcatStrings(text, "SSL2", 536, 519);
        break;
        case 2u:
        case 1u:
          text = CryptoParameters.ConcatStrings(text, "PCT1", 544, 575);
        break;
        case 32u:
        case 16u:
          text = CryptoParameters.ConcatStrings(text, "SSL3", 478, 449);
        break;
        case 64u:
        case 128u:
          text = CryptoParameters.ConcatStrings(text, "TLS1", 809, 822);
        break;
        default:
          text = CryptoParameters.ConcatStrings(text, RssItemWrapper.FormatUnsigned(ref info.dwProtocol, "X8", 592, 584), 547, 572);
        break;
      }
      text = CryptoParameters.ConcatStrings(text, " Cipher: ", 686, 689);
      switch (info.aiCipher)
      {
        case 26113:
        case 26124:
          text = CryptoParameters.ConcatStrings(text, "DES", 490, 501);
        break;
        case 26114:
          text = CryptoParameters.ConcatStrings(text, "RC2", 580, 603);
        break;
        case 26115:
          text = CryptoParameters.ConcatStrings(text, "Triple DES", 122, 101);
        break;
        case 26122:
          text = CryptoParameters.ConcatStrings(text, "Skipjack", 362, 373);
        break;
        case 26625:
          text = CryptoParameters.ConcatStrings(text, "RC4", 411, 388);
        break;
        default:
          text = CryptoParameters.ConcatStrings(text, CertificateStoreProvider.FormatUnsignedShort(ref info.aiCipher, "X4", 969, 898), 98, 125);
        break;
      }
      text = AsyncResult.ConcatValues(text, " Cipher strength: ", info.dwCipherStrength, 396, 423);
      text = CryptoParameters.ConcatStrings(text, " Hash: ", 248, 231);
      switch (info.aiHash)
      {
        case 32771:
          text = CryptoParameters.ConcatStrings(text, "MD5", 670, 641);
        break;
        case 32772:
          text = CryptoParameters.ConcatStrings(text, "SHA", 856, 839);
        break;
        default:
          text = CryptoParameters.ConcatStrings(text, CertificateStoreProvider.FormatUnsignedShort(ref info.aiHash, "X4", 511, 436), 834, 861);
        break;
      }
      text = text + " Hash strength: " + info.dwHashStrength.ToString("X8");
      text = text + " Key exchange: ";
      switch (info.aiExch)
      {
        case 41984:
        case 9216:
          text = text + "RSA";
        break;
        case 43524:
          text = text + "KEA";
        break;
        case 43522:
          text = text + "DH Ephemeral";
        break;
        default:
          text = text + info.aiExch.ToString("X4");
        break;
      }
      text = string.Concat(text, "Key exchange strength: ", info.dwExchStrength);
      return text;
    }
    private void Raise(Exception exception)
    {
      throw exception;
    }
    /// <summary>
    /// Reports the handshake result, where null means success, to a socket sink, and then closes
    /// the pipe.
    /// </summary>
    private void CompleteHandshake(Exception exception)
    {
      ServiceException error = null;
      if (exception != null)
      {
        if (exception is ServiceException)
        {
          error = (ServiceException)exception;
        }
        else
        {
          error = new ServiceException(exception);
        }
      }
      if (sink != null)
      {
        SocketControl socket = sink as SocketControl;
        if (socket != null)
        {
          socket.OnHandshakeDone(error);
        }
      }
      if (pipe != null)
      {
        pipe.Close();
      }
    }
}
}
