using System;
using System.Text;
using System.Security.Cryptography;

using AS2Connector34y;

namespace AS2Connector34y {

  /// <summary> Provides NTLM encoding/decoding services. </summary>
  internal sealed class NtlmAuthenticator : ParserBase {
    private bool is_server;
    private ICryptoTransform client_sealing;
    private ICryptoTransform server_sealing;
    private byte[] server_sealing_key;
    private string password;
    private bool use_native;
    private int context_flags;
    private bool use_ntlm_v2;
    private ProgressTracker.MessageRecord state;

    /// <summary> Initializes a new instance of the NtlmAuthenticator class. </summary>
    /// <param name="isServer">A value indicating whether the instance acts as the accepting side.</param>
    /// <param name="useNative">A value indicating whether the system security provider is used.</param>
    /// <param name="nativeOption">Option handed to the system security provider.</param>
    public NtlmAuthenticator(bool isServer, bool useNative, bool nativeOption) {
      // initialize any fields
      state = new ProgressTracker.MessageRecord();
      R = 0;
      is_server = false;
      client_sealing = null;
      server_sealing = null;
      state.Data = null;
      base.Q = null;
      state.Key = null;
      server_sealing_key = null;
      ng = "ASCII";
      base.L = "";
      state.Name = "";
      password = "";
      base.S = "";
      state.Location = "";
      use_native = false;
      state.IsCompressed = false;
      base.O = true;
      base.m = null;
      base.W = null;
      context_flags = 0;
      use_ntlm_v2 = false;
      nh = false;
      state.Info = null;

      is_server = isServer;
      use_native = useNative;
      state.IsCompressed = nativeOption;
    }

    public void SetVerifyRequired(bool value) {
      base.O = value;
    }

    /// <summary> Sets the server certificate used for the channel bindings. </summary>
    /// <param name="value">The server certificate.</param>
    public void SetServerCertificate(Certificate value) {
      state.Info = value;
    }

    /// <summary> Destructor for the NtlmAuthenticator class. </summary>
    ~NtlmAuthenticator() {
      ReleaseResources();
    }

    /// <summary> Disposes of resources owned by the instance. </summary>
    public void ReleaseResources() {
      if (!(use_native == false && base.m == null && base.W == null)) {
        SecurityUtil.FreeContextHandles(ref base.m, ref base.W);
      }
      DsaReaderKey.DisposeLocked<object>(this, 319, 360);
    }

    public static bool IsKerberosMechanism(string challenge) {
      if (CertificateCodec.IsNullOrEmpty(challenge))
        return false;
      return ByteBuffer.Find(CertificateCodec.Base64ToBytes(challenge), kerberosOid) > 0;
    }

    /// <summary> Uses this instance to process a server NTLM challenge, ultimately returning an authentication answer. </summary>
    /// <param name="securityPackage">Security package name for the system security provider.</param>
    /// <param name="strUser">Authentication username.</param>
    /// <param name="strDomain">Authentication domain.</param>
    /// <param name="strPassword">Authentication password.</param>
    /// <param name="strTarget">Authentication target.</param>
    /// <param name="chal">Server NTLM challenge.</param>
    /// <param name="peerObj">The peer object handed to the system security provider.</param>
    /// <returns> An appropriate response for the given challenge. </returns>
    public byte[] BuildAuthToken(string securityPackage, string strUser, string strDomain, string strPassword, string strTarget, byte[] chal, object peerObj) {
      if (HashDeriveBytes.GetStringLength<string>(strDomain, 'ː', '˃') == 0) {
        int idxSlash = StringIndexer.b<string, string>(strUser, @"\", 329, 366);
        if (idxSlash > -1) {
          strDomain = CertificateCodec.SliceString(strUser, 0, idxSlash);
          strUser = CertificateCodec.SkipChars(strUser, idxSlash + 1);
        } else {
          int idxAt = StringIndexer.b<string, string>(strUser, @"@", 276, 307);
          if (idxAt > -1) {
            strDomain = CertificateCodec.SkipChars(strUser, idxAt + 1);
            strUser = CertificateCodec.SliceString(strUser, 0, idxAt);
          }
        }
      }

      if (!(ConnectorBase.AreEqual<string, string>(strUser, base.L, 187, '\u0082') && ConnectorBase.AreEqual<string, string>(strDomain, state.Name, 108, 'U') && ConnectorBase.AreEqual<string, string>(strPassword, password, 4, '=') && ConnectorBase.AreEqual<string, string>(strTarget, state.Location, 469, 'Ǭ'))) {
        base.L = strUser;
        state.Name = strDomain;
        password = strPassword;
        state.Location = strTarget;
      }

      if ((HashDeriveBytes.GetStringLength<string>(base.L, 'γ', 'Π') == 0 && HashDeriveBytes.GetStringLength<string>(password, 'ə', 'Ɋ') == 0) || use_native) {
        // Release the context handles when a new handshake starts
        if (chal.Length == 0) {
          SecurityUtil.FreeContextHandles(ref base.m, ref base.W);
        }
        return (byte[])SecurityUtil.GetAuthToken(securityPackage, strTarget, strUser, strDomain, strPassword, chal, is_server, ref base.m, ref base.W, peerObj, state.IsCompressed, context_flags);
      }
      if (is_server) return ParserBase.EmptyBytes;
      if ((chal.Length == 0)) {
        return createNegotiateMessage();
      }
      return challengeResponseFromClient(chal);
    }

    /// <summary> Seals a message. </summary>
    /// <param name="cleartext">The clear text.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="flag">Flag handed to the system security provider.</param>
    /// <returns> The sealed data. </returns>
    public byte[] SealData(byte[] cleartext, int offset, bool flag) {
      if (use_native) {
        return (byte[])SecurityUtil.EncryptData(base.W, flag, cleartext, offset);
      }
      return new byte[0];
    }

    /// <summary> Initializes the server sealing transform. </summary>
    private void init_server_sealing() {
      if (server_sealing != null || server_sealing_key == null) {
        return;
      }
      var localCipher = new CipherUtilities();
      try {
        localCipher.WriteKeyBytes(server_sealing_key);
        server_sealing = BuilderRemover.u<SymmetricAlgorithm>(localCipher, 868, 831);
      } catch (CryptographicException cryptographicExceptionObj) {
        throw new ConnectorException2(cryptographicExceptionObj);
      }
    }

    /// <summary> Initializes the client sealing transform. </summary>
    private void init_client_sealing() {
      if (client_sealing != null || base.Q == null) {
        return;
      }
      var localCipher = new CipherUtilities();
      try {
        localCipher.WriteKeyBytes(base.Q);
        client_sealing = BuilderRemover.u<SymmetricAlgorithm>(localCipher, 717, 662);
      } catch (CryptographicException cryptographicExceptionObj) {
        throw new ConnectorException2(cryptographicExceptionObj);
      }
    }

    /// <summary> Unseals messages. </summary>
    /// <param name="inBytes">The sealed bytes.</param>
    /// <param name="paraOffset">The byte offset.</param>
    /// <param name="flagOut">Receives the flag reported by the system security provider.</param>
    /// <returns> The unsealed bytes. </returns>
    public byte[] UnsealData(byte[] inBytes, int paraOffset, bool[] flagOut) {
      if (use_native) {
        bool flagObj = false;
        byte[] result = (byte[])SecurityUtil.DecryptData(base.W, inBytes, paraOffset, ref flagObj);
        flagOut[0] = flagObj;
        return result;
      }
      var tempBytes = CertificateCodec.SliceBytes(inBytes, 0, 16);
      var encryptedData = new byte[inBytes.Length - tempBytes.Length];
      ICryptoTransform cryptoTransform;
      if (is_server) {
        init_client_sealing();
        cryptoTransform = client_sealing;
      } else {
        init_server_sealing();
        cryptoTransform = server_sealing;
      }
      try {
        if (cryptoTransform != null) {
          cryptoTransform.TransformBlock(inBytes, tempBytes.Length, encryptedData.Length, encryptedData, 0);
        }
      } catch (Exception exceptionObj) {
        throw new ConnectorException2(exceptionObj);
      }
      return encryptedData;
    }

    public void SetSessionKeyRequested(bool value) {
      use_ntlm_v2 = value;
    }

    public bool IsSessionKeyRequested() {
      return use_ntlm_v2;
    }

    public void SetAnonymous(bool value) {
      nh = value;
    }

    public bool IsAnonymous() {
      return nh;
    }

    /// <summary> Utility method: Add the version bytes. </summary>
    /// <param name="outputData">Output data.</param>
    private static void add_header_bytes(PacketBuffer outputData) {
      outputData.WriteByte(versionMajor);
      outputData.WriteByte(versionMinor);
      outputData.WriteUInt16(versionBuild);
      outputData.WriteBytes(new byte[3]);
      outputData.WriteByteInt(ntlmRevision);
    }

    /// <summary> Utility method: Add a string to output data. </summary>
    /// <param name="outputData">Output data.</param>
    /// <param name="strVal">String value.</param>
    /// <param name="charsetName">Character set.</param>
    /// <param name="pos">Field position.</param>
    /// <param name="flgs">Flags.</param>
    /// <param name="charsetFlag">Flag set when the value is not empty.</param>
    private static void add_pstring_offset(PacketBuffer outputData, string strVal, string charsetName, int pos, int[] flgs, int charsetFlag) {
      add_bytes_offset(outputData, getBytes(strVal, charsetName), pos, flgs, charsetFlag);
    }

    /// <summary> Utility method: Add bytes to output data. </summary>
    /// <param name="outputData">Output data.</param>
    /// <param name="val">The bytes.</param>
    /// <param name="pos">Field position.</param>
    /// <param name="flgs">Flags.</param>
    /// <param name="charsetFlag">Flag set when the value is not empty.</param>
    private static void add_bytes_offset(PacketBuffer outputData, byte[] val, int pos, int[] flgs, int charsetFlag) {
      if (val.Length > 0) {
        add_bytes(outputData, val, pos);
        flgs[0] |= charsetFlag;
      }
    }

    /// <summary> Utility method: Add a string to output data. </summary>
    /// <param name="outputData">Output data.</param>
    /// <param name="strVal">String value.</param>
    /// <param name="charsetName">Character set.</param>
    /// <param name="pos">Field position.</param>
    private static void add_pstring_offset(PacketBuffer outputData, string strVal, string charsetName, int pos) {
      add_bytes(outputData, getBytes(strVal, charsetName), pos);
    }

    /// <summary> Utility method: Add bytes and their length and offset. </summary>
    /// <param name="outputData">Output data.</param>
    /// <param name="val">The bytes.</param>
    /// <param name="pos">Field position.</param>
    private static void add_bytes(PacketBuffer outputData, byte[] val, int pos) {
      if (val.Length > 0) {
        outputData.PutUInt16At(pos, val.Length);
        outputData.PutUInt16At(pos + 2, val.Length);
        outputData.PutInt32At(pos + 4, outputData.GetLimit());
        outputData.WriteBytes(val);
      }
    }

    /// <summary> Creates the negotiate message. </summary>
    /// <returns>The byte array.</returns>
    private byte[] createNegotiateMessage() {
      PacketBuffer localNtlm = new StringPacketBuffer();
      localNtlm.WriteString(string.Empty);
      localNtlm.WriteInt32(1);
      localNtlm.WriteInt32(0);
      localNtlm.WriteInt64(0L);
      localNtlm.WriteInt64(0L);
      ng = "ASCII";
      string localMachineName = "";
      try {
        localMachineName = NetworkHelper.GetMachineName();
      } catch (Exception) {
      }
      if (is_server) {
        state.Location = localMachineName;
      } else if (HashDeriveBytes.GetStringLength<string>(base.S, '6', '%') <= 0) {
        base.S = normalizeName(localMachineName);
      }
      add_header_bytes(localNtlm);
      int[] localFlags = { (int)NTLMSSP_NEGOTIATE_56 | 536870912 | 33554432 | 524288 | 32768 | 512 | 4 | 2 | 1 };
      if (IsAnonymous()) {
        localFlags[0] = localFlags[0] | 16 | 32 | 1073741824;
      }
      R = localFlags[0];
      add_pstring_offset(localNtlm, state.Name, ng, 16, localFlags, 4096);
      add_pstring_offset(localNtlm, base.S, ng, 24, localFlags, 8192);
      localNtlm.PutInt32At(12, localFlags[0]);
      return localNtlm.ToArray();
    }

    /// <summary> Processes the server challenge and creates the authenticate message. </summary>
    /// <param name="challenge">Server authentication challenge.</param>
    /// <returns> The authenticate message as a byte array. </returns>
    private byte[] challengeResponseFromClient(byte[] challenge) {
      PacketBuffer localChallenge = new StringPacketBuffer(challenge);
      if (!ConnectorBase.AreEqual<string, string>(localChallenge.ReadString(), "NTLMSSP", 544, 'ș')) {
        throw new ConnectorException2(0, "Could not process server's NTLM authentication token: invalid signature.");
      }
      if (localChallenge.ReadInt32() != 2) {
        throw new ConnectorException2(0, "Could not process server's NTLM authentication token: invalid message type.");
      }
      int targetNameLength = localChallenge.ReadInt16();
      localChallenge.ReadInt16();
      int targetNameOffset = localChallenge.ReadInt32();
      string targetName = "";
      int serverFlags = localChallenge.ReadInt32();
      R = serverFlags;
      if ((serverFlags & 1) == 1) {
        R &= -3;
        ng = "utf-16";
      } else if ((serverFlags & 2) != 2) {
        throw new ConnectorException2(0, "Could not process server's NTLM authentication token: no charset negotiated.");
      }
      if ((serverFlags & 524288) != 524288 && (serverFlags & 512) != 512) {
        throw new ConnectorException2(0, "Could not process server's NTLM authentication token: no NTLM version negotiated.");
      }
      if ((serverFlags & 524288) != 524288) {
        R &= -524289;
      }
      if ((serverFlags & 4) == 4) {
        targetName = getString(localChallenge.GetRange(targetNameOffset, targetNameLength), ng);
        R |= 8388608;
      }
      byte[] serverChallenge = localChallenge.ReadByteArray(8);
      localChallenge.ReadByteArray(8);
      PacketBuffer targetInfo = null;
      SegmentArrayList pairs = new SegmentArrayList();
      if ((serverFlags & 8388608) == 8388608) {
        int targetInfoLength = localChallenge.ReadInt16();
        localChallenge.ReadInt16();
        int targetInfoOffset = localChallenge.ReadInt32();
        targetInfo = new StringPacketBuffer(localChallenge.GetRange(targetInfoOffset, targetInfoLength));
        AuthData pair = new AuthData(targetInfo);
        while (pair.Type != 0) {
          pairs.AddItem(pair);
          pair = new AuthData(targetInfo);
        }
      }
      if ((serverFlags & 33554432) == 33554432) {
        localChallenge.ReadByte();
        localChallenge.ReadByte();
        localChallenge.ReadInt16();
        localChallenge.ReadByteArray(3);
        localChallenge.ReadByte();
      }
      PacketBuffer localOutput = new StringPacketBuffer();
      localOutput.WriteString(string.Empty);
      localOutput.WriteInt32(3);
      localOutput.WriteInt64(0L);
      localOutput.WriteInt64(0L);
      localOutput.WriteInt64(0L);
      localOutput.WriteInt64(0L);
      localOutput.WriteInt64(0L);
      localOutput.WriteInt64(0L);
      localOutput.WriteInt32(R);
      add_header_bytes(localOutput);
      byte[] ntHash = computeNtHash();
      byte[] ntResponse = null;
      byte[] lmResponse = null;
      byte[] encryptedSessionKey = ParserBase.EmptyBytes;
      byte[] sessionKey = null;
      if (IsSessionKeyRequested()) {
        byte[] clientChallenge = BitMath.c(8);
        byte[] v2Hash = hmacMd5(getBytes(ContextHelper.JoinStrings<string, string>(GetTaskCommand.TransformString<string>(base.L, 'ʙ', 'ʣ'), state.Name, 'c', '*'), "utf-16"), ntHash);
        if ((R & 8388608) == 8388608) {
          lmResponse = new byte[0];
        } else {
          lmResponse = v2Response(v2Hash, clientChallenge, serverChallenge);
        }
        byte[] bindings = computeChannelBindingsMD();
        if (bindings != null) {
          nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(pairs, new AuthData(10, bindings), 816, 835);
        }
        nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(pairs, new AuthData(), 286, 365);
        byte[] blob = createBlob(pairs, clientChallenge);
        ntResponse = v2Response(v2Hash, blob, serverChallenge);
        if ((R & 48) != 0) {
          byte[] baseKey = hmacMd5(CertificateCodec.ConcatBytes(serverChallenge, blob), v2Hash);
          baseKey = hmacMd5(baseKey, v2Hash);
          sessionKey = baseKey;
          if ((R & 1073741824) == 1073741824) {
            sessionKey = BitMath.c(16);
            encryptedSessionKey = rc4Encrypt(baseKey, sessionKey, 0, sessionKey.Length);
          }
        }
      } else {
        if ((R & 524288) == 524288) {
          byte[] clientChallenge = BitMath.c(8);
          PacketBuffer combined = new StringPacketBuffer();
          combined.WriteBytes(serverChallenge);
          combined.WriteBytes(clientChallenge);
          ntResponse = desResponse(ntHash, md5(combined.ToArray()));
          lmResponse = new byte[24];
          TimeUtilities.CopyArray(clientChallenge, 0, lmResponse, 0, 8);
          for (int i = 8; i < 24; i++) {
            lmResponse[i] = 0;
          }
        } else {
          ntResponse = desResponse(ntHash, serverChallenge);
          if (base.O) {
            lmResponse = ntResponse;
          } else {
            lmResponse = desResponse(computeLmHash(password), serverChallenge);
          }
        }
        if ((R & 48) != 0) {
          byte[] baseKey = md4(ntHash);
          if ((R & 524288) == 524288) {
            byte[] exchangeKey = hmacMd5(CertificateCodec.ConcatBytes(serverChallenge, CertificateCodec.SliceBytes(lmResponse, 0, 8)), baseKey);
            sessionKey = BitMath.c(16);
            encryptedSessionKey = rc4Encrypt(exchangeKey, sessionKey, 0, sessionKey.Length);
          } else {
            sessionKey = lmSessionKey(baseKey, lmResponse, serverChallenge);
          }
        }
      }
      if ((R & 16) == 16) {
        state.Data = signingKey(sessionKey, "Client");
        state.Key = signingKey(sessionKey, "Server");
      }
      if ((R & 32) == 32) {
        base.Q = sealingKey(sessionKey, "Client");
        server_sealing_key = sealingKey(sessionKey, "Server");
      }
      add_pstring_offset(localOutput, state.Name, ng, 28);
      add_pstring_offset(localOutput, base.L, ng, 36);
      add_pstring_offset(localOutput, base.S, ng, 44);
      add_bytes(localOutput, lmResponse, 12);
      add_bytes(localOutput, ntResponse, 20);
      add_bytes(localOutput, encryptedSessionKey, 52);

      return localOutput.ToArray();
    }

    /// <summary> Retrieves the GSS-API channel bindings hash with the "tls-server-end-point" bindings type. </summary>
    /// <returns> A byte array containing the bindings hash. </returns>
    private byte[] computeChannelBindingsMD() {
      if (state.Info == null) {
        return null;
      }
      byte[] localCertHash = null;
      try {
        var localMessageDigest = new Sha256Hash();
        CryptoContext.ResetHash<HashAlgorithm>(localMessageDigest, 341, 362);
        localCertHash = (byte[])HashComputer.T<HashAlgorithm>(localMessageDigest, state.Info.GetItemData(), 589, 520);
      } catch (CryptographicException exceptionObj) {
        throw new ConnectorException2(exceptionObj);
      }
      byte[] localPrefix = CertificateCodec.EncodeLatin("tls-server-end-point:");
      var localBindings = new byte[localPrefix.Length + localCertHash.Length];
      TimeUtilities.CopyArray(localPrefix, 0, localBindings, 0, localPrefix.Length);
      TimeUtilities.CopyArray(localCertHash, 0, localBindings, localPrefix.Length, localCertHash.Length);
      var localMessage = new AuthMessage();
      localMessage.Checksum = localBindings;
      return md5(localMessage.Serialize());
    }

    /// <summary> Creates the NTLMv2 client blob. </summary>
    /// <param name="pairs">List of target information pairs.</param>
    /// <param name="clientChallenge">Client challenge.</param>
    /// <returns> The blob as a byte array. </returns>
    private static byte[] createBlob(SegmentArrayList pairs, byte[] clientChallenge) {
      StringPacketBuffer localDest = new StringPacketBuffer();
      localDest.WriteByteInt(1);
      localDest.WriteByteInt(1);
      localDest.WriteByteInt(0);
      localDest.WriteByteInt(0);
      localDest.WriteInt32(0);
      long localTime = TimeUtilities.UnixTimeMilliseconds();
      localTime += 11644473600000L;
      localTime *= 10000L;
      localDest.WriteInt64(localTime);
      localDest.WriteBytes(clientChallenge);
      localDest.WriteInt32(0);
      if (pairs != null) {
        for (int i = 0; i < pairs.CountItems(); i++) {
          AuthData pair = (AuthData)pairs.Get(i);
          localDest.WriteBytes(pair.Serialize());
        }
      }
      localDest.WriteInt32(0);
      return localDest.GetBuffer();
    }

    /// <summary> Gets the bytes for the specified character set. </summary>
    /// <param name="message">Message to get bytes for.</param>
    /// <param name="charset">Character set encoding.</param>
    /// <returns> Message bytes. </returns>
    private static byte[] getBytes(string message, string charset) {
      byte[] bytesObj;
      try {
        bytesObj = (byte[])EdiSegmentState.A<Encoding, string>(MessageDecryptor.c<string>(charset, 'ĩ', 359), message, 514, 'ȃ');
      } catch (Exception exceptionObj) {
        throw new ConnectorException2(exceptionObj, 0, "Could not get bytes for charset \"" + charset + "\".");
      }
      return bytesObj;
    }

    /// <summary> Returns the string for the specified character set. </summary>
    /// <param name="source">Byte source.</param>
    /// <param name="charset">Character set to get string for.</param>
    /// <returns> The decoded string. </returns>
    private static string getString(byte[] source, string charset) {
      string strObj;
      try {
        strObj = (string)BlowfishDecryptor.DecodeBytes<Encoding>(MessageDecryptor.c<string>(charset, 'Ȼ', 629), source, 0, source.Length, 438, 385);
      } catch (Exception exceptionObj) {
        throw new ConnectorException2(exceptionObj, 0, "Could not get string for charset \"" + charset + "\".");
      }
      return strObj;
    }

    /// <summary> Gets the NTLMv1 session key. </summary>
    /// <param name="baseKey">Session base key.</param>
    /// <param name="lmResponse">LM response.</param>
    /// <param name="challenge">Server challenge.</param>
    /// <returns> The session key. </returns>
    private byte[] lmSessionKey(byte[] baseKey, byte[] lmResponse, byte[] challenge) {
      byte[] session = null;

      var hash = computeLmHash(password);

      if ((R & 128) == 128) {
        var keyPart = CertificateCodec.SliceBytes(hash, 0, 7);
        var response8 = CertificateCodec.SliceBytes(lmResponse, 0, 8);

        var encodedResponse = new byte[8];
        crypt(keyPart, response8, encodedResponse, 0);

        var encodedResponse2 = new byte[8];
        crypt(CertificateCodec.ConcatBytes(keyPart, new byte[] { 0xbd, 0xbd, 0xbd, 0xbd }), response8, encodedResponse2, 0);

        session = CertificateCodec.ConcatBytes(encodedResponse, encodedResponse2);
      } else if ((R & 0x400000) == 0x400000) {
        var keyPart = CertificateCodec.SliceBytes(hash, 0, 7);
        session = CertificateCodec.ConcatBytes(keyPart, new byte[8]);
      } else {
        session = baseKey;
      }

      return session;
    }

    private byte[] signingKey(byte[] sessionKey, string side) {
      if (sessionKey == null) {
        return null;
      }

      byte[] key = null;
      if ((R & 524288) == 524288) {
        if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(side, 'ß', 'å'), "CLIENT", 462, 'Ƿ')) {
          key = md5(CertificateCodec.ConcatBytes(sessionKey, CertificateCodec.EncodeDefault(clientSignMagic)));
        } else {
          key = md5(CertificateCodec.ConcatBytes(sessionKey, CertificateCodec.EncodeDefault(serverSignMagic)));
        }
      } else {
        key = null;
      }
      return key;
    }

    private byte[] sealingKey(byte[] sessionKey, string side) {
      if (sessionKey == null) {
        return null;
      }

      byte[] key = null;
      if ((R & 524288) == 524288) {
        if ((536870912 & R) == 536870912) {
          key = sessionKey;
        } else if ((R & NTLMSSP_NEGOTIATE_56) == NTLMSSP_NEGOTIATE_56) {
          key = CertificateCodec.SliceBytes(sessionKey, 0, 7);
        } else {
          key = CertificateCodec.SliceBytes(sessionKey, 0, 5);
        }
        if (ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(side, 'ɫ', 'ɑ'), "CLIENT", 960, 'Ϲ')) {
          key = md5(CertificateCodec.ConcatBytes(key, CertificateCodec.EncodeDefault(clientSealMagic)));
        } else {
          key = md5(CertificateCodec.ConcatBytes(key, CertificateCodec.EncodeDefault(serverSealMagic)));
        }
      } else {
        if ((R & NTLMSSP_NEGOTIATE_56) == NTLMSSP_NEGOTIATE_56) {
          key = CertificateCodec.SliceBytes(sessionKey, 0, 8);
          key[key.Length - 1] = 0xA0;
        } else {
          key = CertificateCodec.SliceBytes(sessionKey, 0, 8);
          key[5] = 0xE5;
          key[6] = 0x38;
          key[7] = 0xB0;
        }
      }

      return key;
    }

    /// <summary> Creates MD4 hash. </summary>
    /// <param name="data">The data.</param>
    /// <returns> The MD4 hash. </returns>
    private static byte[] md4(byte[] data) {
      byte[] hash;
      try {
        hash = (byte[])HashComputer.T<HashAlgorithm>(new Md4Hash(), data, 929, 999);
      } catch (CryptographicException e11) {
        throw new ConnectorException2(e11, 0, "Could not create MD4 hash.");
      }
      return hash;
    }

    /// <summary> Creates MD5 hash. </summary>
    /// <param name="data">The data.</param>
    /// <returns> The MD5 hash. </returns>
    private static byte[] md5(byte[] data) {
      byte[] hash;
      try {
        hash = (byte[])HashComputer.T<HashAlgorithm>(new Md5Hash(), data, 812, 874);
      } catch (CryptographicException e11) {
        throw new ConnectorException2(e11, 0, "Could not create MD5 hash.");
      }
      return hash;
    }

    /// <summary> Encrypts data with the stream cipher. </summary>
    /// <param name="key">The key.</param>
    /// <param name="in1">The input data.</param>
    /// <param name="index">The byte index.</param>
    /// <param name="length">The data length.</param>
    /// <returns> The encrypted data. </returns>
    private byte[] rc4Encrypt(byte[] key, byte[] in1, int index, int length) {
      byte[] encrypted;
      try {
        var cipher = new CipherUtilities();
        cipher.WriteKeyBytes(key);
        ICryptoTransform encryptorObj = ArrayHelper.A<SymmetricAlgorithm>(cipher, 845, 852);
        encrypted = encryptorObj.TransformFinalBlock(in1, index, length);
      } catch (Exception e8) {
        throw new ConnectorException2(e8);
      }
      return encrypted;
    }

    /// <summary> Expands a 7-byte key into a DES key with odd parity. </summary>
    /// <param name="keyObjct">The key.</param>
    /// <returns> The DES key. </returns>
    private static byte[] makeDesKey(byte[] keyObjct) {

      var generatedKey = new byte[8];

      generatedKey[0] = (byte)(keyObjct[0] & 0xfe);
      generatedKey[1] = (byte)(((keyObjct[0] << 7) | ((keyObjct[1] & 0xff) >> 1)) & 0xfe);
      generatedKey[2] = (byte)(((keyObjct[1] << 6) | ((keyObjct[2] & 0xff) >> 2)) & 0xfe);
      generatedKey[3] = (byte)(((keyObjct[2] << 5) | ((keyObjct[3] & 0xff) >> 3)) & 0xfe);
      generatedKey[4] = (byte)(((keyObjct[3] << 4) | ((keyObjct[4] & 0xff) >> 4)) & 0xfe);
      generatedKey[5] = (byte)(((keyObjct[4] << 3) | ((keyObjct[5] & 0xff) >> 5)) & 0xfe);
      generatedKey[6] = (byte)(((keyObjct[5] << 2) | ((keyObjct[6] & 0xff) >> 6)) & 0xfe);
      generatedKey[7] = (byte)((keyObjct[6] << 1) & 0xfe);
      var idx = 0;
      while (idx < generatedKey.Length) {
        var byteRecord = generatedKey[idx];
        // Calculate and apply the parity bit
        var parity = ((byteRecord >> 7) ^ (byteRecord >> 6) ^ (byteRecord >> 5) ^ (byteRecord >> 4) ^ (byteRecord >> 3) ^ (byteRecord >> 2) ^ (byteRecord >> 1)) & 0x01;
        var parityEven = parity == 0;
        if (parityEven) {
          generatedKey[idx] |= 0x01;
        }
        idx += 1;
      }

      return generatedKey;
    }

    /// <summary> Encrypts one block with DES-ECB. </summary>
    /// <param name="key">The key.</param>
    /// <param name="data">The data.</param>
    /// <param name="outP">The output buffer.</param>
    /// <param name="dataOffset">The output offset.</param>
    private static void crypt(byte[] key, byte[] data, byte[] outP, int dataOffset) {
      if (DesAlgorithm.IsWeakKey(key) || DesAlgorithm.IsSemiWeakKey(key)) {
        int hold = dataOffset;
        while (hold < (dataOffset + 8)) {
          outP[hold] = 0;
          hold++;
        }
      } else {
        try {
          DesCipher desObj = new DesCipher();
          BitMath.n(desObj, PaddingMode.None);
          BitMath.b(desObj, CipherMode.ECB);
          BitMath.L(desObj, key);
          ArrayHelper.A<SymmetricAlgorithm>(desObj, 656, 649).TransformBlock(data, 0, 8, outP, dataOffset);
        } catch (Exception e8) {
          throw new ConnectorException2(e8, 0, "Could not DES-encrypt data.");
        }
      }
    }

    /// <summary> Computes the 24-byte DES response for a 16-byte hash.</summary>
    /// <param name="key">The hash.</param>
    /// <param name="data">The challenge.</param>
    /// <returns> The response. </returns>
    private static byte[] desResponse(byte[] key, byte[] data) {
      var marshaled = new byte[24];

      var tempKey = CertificateCodec.SliceBytes(key, 0, 7);
      var tempKey1 = CertificateCodec.SliceBytes(key, 7, 7);
      var tempKey2 = new byte[7];
      tempKey2[0] = key[14];
      tempKey2[1] = key[15];
      crypt(makeDesKey(tempKey), data, marshaled, 0);
      crypt(makeDesKey(tempKey1), data, marshaled, 8);
      crypt(makeDesKey(tempKey2), data, marshaled, 16);

      return marshaled;
    }

    /// <summary> Normalizes a machine name. </summary>
    /// <param name="name">The name.</param>
    /// <returns> The normalized name. </returns>
    private static string normalizeName(string name) {
      return GetTaskCommand.TransformString<string>(name, 'm', 'W');
    }

    /// <summary> Gets the MD4 hash for the password. </summary>
    /// <returns> The MD4 hash for the password as a byte array. </returns>
    private byte[] computeNtHash() {
      var hash = md4(getBytes(password, "utf-16"));
      return hash;
    }

    /// <summary> Computes the LM hash of a password. </summary>
    /// <param name="pwd">The password.</param>
    /// <returns> The LM hash as a byte array. </returns>
    private static byte[] computeLmHash(string pwd) {
      var pd = getBytes(GetTaskCommand.TransformString<string>(pwd, 'Ć', 'ļ'), "US-ASCII");
      var key = new byte[7];
      var in2 = new byte[7];
      int i = 0;
      var msg = MelmeTro.As2connectorOps.CheckLicense.MinOf(7, pd.Length, '˦', 722);
      for (; i < msg; i++) {
        key[i] = pd[i];
      }
      for (; i < 7; i++) {
        key[i] = 0;
      }
      msg = MelmeTro.As2connectorOps.CheckLicense.MinOf(14, pd.Length, 'k', 95);
      for (; i < msg; i++) {
        in2[i - 7] = pd[i];
      }
      for (; i < 14; i++) {
        in2[i - 7] = 0;
      }
      var data = new byte[16];

      crypt(makeDesKey(key), KGS, data, 0);
      crypt(makeDesKey(in2), KGS, data, 8);

      return data;
    }

    /// <summary> Computes an HMAC-MD5. </summary>
    /// <param name="data">The data.</param>
    /// <param name="v2key">The key.</param>
    /// <returns> The HMAC as a byte array. </returns>
    private static byte[] hmacMd5(byte[] data, byte[] v2key) {
      byte[] hashedData;
      try {
        var hmac = new HmacMd5(v2key);
        hashedData = (byte[])HashComputer.T<HashAlgorithm>(hmac, data, 466, 407);
      } catch (CryptographicException e8) {
        throw new ConnectorException2(e8);
      }
      return hashedData;
    }

    /// <summary> Computes the NTLM v2 response. </summary>
    /// <param name="v2hash">The v2 hash.</param>
    /// <param name="clientData">The client data.</param>
    /// <param name="serverChallenge">The server challenge.</param>
    /// <returns> The NTLM v2 response as a byte array. </returns>
    private static byte[] v2Response(byte[] v2hash, byte[] clientData, byte[] serverChallenge) {
      var data = new byte[serverChallenge.Length + clientData.Length];
      TimeUtilities.CopyArray(serverChallenge, 0, data, 0, serverChallenge.Length);
      TimeUtilities.CopyArray(clientData, 0, data, serverChallenge.Length, clientData.Length);

      var dataSource = hmacMd5(data, v2hash);

      var resultNTLMv2 = new byte[dataSource.Length + clientData.Length];
      TimeUtilities.CopyArray(dataSource, 0, resultNTLMv2, 0, dataSource.Length);
      TimeUtilities.CopyArray(clientData, 0, resultNTLMv2, dataSource.Length, clientData.Length);
      return resultNTLMv2;
    }

    private const string clientSignMagic = "session key to client-to-server signing key magic constant\0";

    private const string clientSealMagic = "session key to client-to-server sealing key magic constant\0";

    private const string serverSignMagic = "session key to server-to-client signing key magic constant\0";

    private const string serverSealMagic = "session key to server-to-client sealing key magic constant\0";

    private static uint NTLMSSP_NEGOTIATE_56 = 0x80000000;

    private static byte versionMajor = 0x00;

    private static byte versionMinor = 0x00;

    private static int versionBuild = 0x00;

    private static int ntlmRevision = 0x0f;

    /// <summary> LM hash magic constant. </summary>
    private static byte[] KGS = new byte[8] { 0x4B, 0x47, 0x53, 0x21, 0x40, 0x23, 0x24, 0x25 };

    /// <summary> Kerberos mechanism OID. </summary>
    private static byte[] kerberosOid = new byte[9] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x12, 0x01, 0x02, 0x02 };
  }
}
