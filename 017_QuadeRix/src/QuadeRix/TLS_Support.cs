using System;
using MelmeTro;
using MelmeTro.BeldeVio;

using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// class that contains constants used for the TLS protocol.
    /// </summary>
    internal sealed class TlsUtilities
	{
        public static byte[] MasterSecretLabel = EncodingHelper.EncodePlatformText("master secret");
        public static byte[] ClientFinishedLabel = EncodingHelper.EncodePlatformText("client finished");
        public static byte[] ServerFinishedLabel = EncodingHelper.EncodePlatformText("server finished");
        public static byte[] KeyExpansionLabel = EncodingHelper.EncodePlatformText("key expansion");

        public static byte[] ClientWriteKeyLabel = EncodingHelper.EncodePlatformText("client write key");
        public static byte[] ServerWriteKeyLabel = EncodingHelper.EncodePlatformText("server write key");
        public static byte[] IvBlockLabel = EncodingHelper.EncodePlatformText("IV block");

        public static byte[] ClientSenderLabel = EncodingHelper.EncodePlatformText("CLNT");
        public static byte[] ServerSenderLabel = EncodingHelper.EncodePlatformText("SRVR");

        public static uint SecOk = 0;

        public static uint SecInvalidHandle = 2148204801;
        public static uint SecFailure = 2148204809;


        // The names TlsConnection reads these by: the labels, the certificate statuses (0, expired,
        // untrusted root) and the helpers.
        public static byte[] gmw { get { return MasterSecretLabel; } }
        public static byte[] O { get { return KeyExpansionLabel; } }
        public static byte[] Y { get { return ClientWriteKeyLabel; } }
        public static byte[] gmz { get { return ServerWriteKeyLabel; } }
        public static byte[] d { get { return IvBlockLabel; } }
        public static uint gnb { get { return SecOk; } }
        public static uint gnc { get { return SecInvalidHandle; } }
        public static uint gnd { get { return SecFailure; } }
        internal static byte[] S(byte[] b, byte[] k) { return Concat(b, k); }
        internal static byte[] q(byte[] b, byte[] k, byte[] r) { return Concat(b, k, r); }
        internal static string q(int description) { return GetAlertDescription(description); }
        internal static bool U(byte b) { return IsValidContentType(b); }
        internal static bool w(String b, String k) { return HasCommonName(b, k); }

		public TlsUtilities()
		{
		}

		// ExchangeAlgorithm
		public const int EA_RSA = 0;
		public const int EA_DH_DSS = 1;
		public const int EA_DH_RSA = 2;
		public const int EA_DHE_DSS = 3;
		public const int EA_DHE_RSA = 4;
		public const int EA_ADH = 5;

		// Protocol versions
		public const int	SSL3 = 768;
		public const int	TLS1 = 769;
		public const int	TLS1_1 = 770;
		public const int	TLS1_2 = 771;
		public const int	DEFAULT_VERSION = 769;

		public const int	COMPRESSION_NULL = 0;
		public const int	COMPRESSION_DEFLATE = 1;

		// Lengths
		public const int	MASTER_SECRET_LENGTH = 48;
		public const int	RECORD_HEADER_LENGTH = 5;
		public const int	HANDSHAKE_HEADER_LENGTH = 4;
		public const int	RANDOM_LENGTH = 32;
		public const int	PRE_MASTER_SECRET_LENGTH = 48;
		public const int	EXPORT_KEY_BITS = 512;

		public const int	NONE = 0;

		// AlertLevel
		public const int	AL_none		  = 0;
		public const int	AL_WARN		  = 1;
		public const int	AL_FATAL	  = 2;

		// Content Types: Cipher Specs
		public const byte CT_CHANGE_CIPHER_SPEC = 20;
		// Content Types: Alert
		public const byte	CT_ALERT = 21;
		// Content Types: Handshake
		public const byte	CT_HANDSHAKE = 22;
		// Content Types: Application Data
		public const byte	CT_APPLICATION_DATA = 23;

		// Handshake Types
		public const byte	HT_HELLO_REQUEST = 0;
		public const byte	HT_CLIENT_HELLO = 1;
		public const byte	HT_SERVER_HELLO = 2;
		public const byte	HT_CERTIFICATE = 11;
		public const byte	HT_SERVER_KEY_EXCHANGE = 12;
		public const byte	HT_CERTIFICATE_REQUEST = 13;
		public const byte	HT_SERVER_HELLO_DONE = 14;
		public const byte	HT_CERTIFICATE_VERIFY = 15;
		public const byte	HT_CLIENT_KEY_EXCHANGE = 16;
		public const byte	HT_FINISHED = 20;

		// Cipher Data
		public const int	CD_KEY = 1;
		public const int	CD_IV = 2;

		// AlertDescription
		public const int	AD_close_notify			= 0;
		public const int	AD_unexpected_message	= 10;
		public const int	AD_bad_record_mac		= 20;
		public const int	AD_decryption_failed	= 21;
		public const int	AD_record_overflow		= 22;
		public const int	AD_decompression_failure= 30;
		public const int	AD_handshake_failure	= 40;
		public const int	AD_no_certificate		= 41;
		public const int	AD_bad_certificate		= 42;
		public const int	AD_unsupported_certificate = 43;
		public const int	AD_certificate_revoked	= 44;
		public const int	AD_certificate_expired	= 45;
		public const int	AD_certificate_unknown	= 46;
		public const int	AD_illegal_parameter	= 47;
		public const int	AD_unknown_ca			= 48;
		public const int	AD_access_denied		= 49;
		public const int	AD_decode_error			= 50;
		public const int	AD_decrypt_error		= 51;
		public const int	AD_export_restriction	= 60;
		public const int	AD_protocol_version		= 70;
		public const int	AD_insufficient_security= 71;
		public const int	AD_internal_error		= 80;
		public const int	AD_user_cancelled		= 90;
		public const int	AD_no_renegotiation		= 100;

		// SignatureAlgorithm
		public const int	SA_RSA			= 1;
		public const int	SA_DSA			= 2;
		public const int	SA_RSA_FIXED_DH	= 3;
		public const int	SA_DSA_FIXED_DH = 4;
		public const int	SA_RSA_EPHEMERAL_DH	= 5;
		public const int	SA_DSA_EPHEMERAL_DH	= 6;
		public const int	SA_FORTEZZA		= 20;

		public const int	CM_NONE			= 0;
		public const int	CR				= 13;
		public const int	HEX_RADIX		= 16;
		public const int	PAD_NONE		= 0;

		internal static byte[] Concat(byte[] b, byte[] k)
		{
			// This returns a new array and leaves the inputs unchanged. Null inputs throw.
			byte[] r = new byte[b.Length + k.Length];
			Array.Copy(b, 0, r, 0, b.Length);
			Array.Copy(k, 0, r, b.Length, k.Length);
			return r;
		}

		internal static byte[] Concat(byte[] b, byte[] k, byte[] r)
		{
			byte[] t = new byte[b.Length + k.Length + r.Length];
			Array.Copy(b, 0, t, 0, b.Length);
			Array.Copy(k, 0, t, b.Length, k.Length);
			Array.Copy(r, 0, t, b.Length + k.Length, r.Length);
			return t;
		}

		/// <summary>
		/// converts an alert description into its name for easy presentation.
		/// </summary>
		/// <param name="description">One of the AD_ constants like AD_bad_certificate or 
		/// AD_internal_error</param>
		/// <returns></returns>
		internal static string GetAlertDescription(int description)
		{
			String alertMsg;
			switch(description)
			{
			case AD_close_notify :
				alertMsg = "CLOSE_NOTIFY";
				break;
			case AD_unexpected_message :
				alertMsg = "UNEXPECTED_MESSAGE";
				break;
			case AD_bad_record_mac :
				alertMsg = "BAD_RECORD_MAC";
				break;
			case AD_decryption_failed :
				alertMsg = "DECRYPTION_FAILED";
				break;
			case AD_record_overflow :
				alertMsg = "RECORD_OVERFLOW";
				break;
			case AD_decompression_failure :
				alertMsg = "DECOMPRESSION_FAILURE";
				break;
			case AD_handshake_failure :
				alertMsg = "HANDSHAKE_FAILURE";
				break;
			case AD_no_certificate :
				alertMsg = "NO_CERTIFICATE_RESERVED";
				break;
			case AD_bad_certificate :
				alertMsg = "BAD_CERTIFICATE";
				break;
			case AD_unsupported_certificate :
				alertMsg = "UNSUPPORTED_CERTIFICATE";
				break;
			case AD_certificate_revoked :
				alertMsg = "CERTIFICATE_REVOKED";
				break;
			case AD_certificate_expired :
				alertMsg = "CERTIFICATE_EXPIRED";
				break;
			case AD_certificate_unknown :
				alertMsg = "CERTIFICATE_UNKNOWN";
				break;
			case AD_illegal_parameter :
				alertMsg = "ILLEGAL_PARAMETER";
				break;
			case AD_unknown_ca :
				alertMsg = "UNKNOWN_CA";
				break;
			case AD_access_denied :
				alertMsg = "ACCESS_DENIED";
				break;
			case AD_decode_error :
				alertMsg = "DECODE_ERROR";
				break;
			case AD_decrypt_error :
				alertMsg = "DECRYPT_ERROR";
				break;
			case AD_export_restriction :
				alertMsg = "EXPORT_RESTRICTION_RESERVED";
				break;
			case AD_protocol_version :
				alertMsg = "PROTOCOL_VERSION";
				break;
			case AD_insufficient_security :
				alertMsg = "INSUFFICIENT_SECURITY";
				break;
			case AD_internal_error :
				alertMsg = "INTERNAL_ERROR";
				break;
			case AD_user_cancelled :
				alertMsg = "USER_CANCELED";
				break;
			case AD_no_renegotiation :
				alertMsg = "NO_RENEGOTIATION";
				break;
			default :
				// Any code without a case, including negative values, maps to this fallback name.
				alertMsg = "UNKOWN_ALERT";
				break;
			}

			return alertMsg;
		}

		internal static bool IsValidContentType(byte b)
		{
			// Content types 20 through 23 are valid, matching the CT_ constants.
			if(b >= CT_CHANGE_CIPHER_SPEC && b <= CT_APPLICATION_DATA)
				return true;

			return false;
		}

		internal static int ParseHex(String b)
		{
			int k = Convert.ToInt32(b, HEX_RADIX);
			return k;
		}


		internal static bool IsSpecialChar(char b)
		{
			// This returns true for , = + < > # : ; \ and ". These are the characters a backslash
			// may escape literally in ParseRdnSequence.
			switch (b)
			{
				case ',': case '=': return true;
			}
			switch (b)
        	{
        		case '+': case '<': case '>': return true;
        	}
			switch (b)
        	{
        		case '#': case ':': return true;
        	}
			switch (b)
        	{
        		case ';': case '\\': return true;
        	}
        	return b == '"';
		}
		/// <summary>
		/// This function creates a list of strings that contain all of the
		/// RDNsequence portion of the string
		/// </summary>
		/// <param name="b">RFC2253 format string</param>
		/// <returns>list containing all of the RDN sequence entries</returns>
		internal static ElementList ParseRdnSequence(String b)
		{
			String k = "";
			ElementList r = new ElementList();

			bool t = false, z = false;
			String aa = "";

			// This is a small state machine: z is true inside double quotes and t is true right
			// after a backslash. Inside quotes a backslash takes the next character literally with
			// no hex form.
			for (int ac = 0; ac < b.Length; ac++)
			{
				char ad = b[ac];
				if (z)
				{
					if (t)
					{
						k += ad;
						t = false;
					}
					else
						if (ad == '\\') t = true;
						else
							if (ad == '"') z = false;
							else k += ad;
				}
				else
				{
					if (t)
					{
						if (TlsUtilities.IsSpecialChar(ad))
						{
							k += ad;
							t = false;
						}
						else
						{
							// Outside quotes, a backslash followed by a non-special character
							// starts a two-digit hex escape, so \2C adds the character with code
							// 0x2C. aa collects the two digits and is cleared at each backslash.
							if (aa.Length == 0) aa += ad;
							else
							{
								aa += ad;
								k += (char)ParseHex(aa);
								t = false;
							}
						}
					}
					else
					{
						// Commas split entries only outside quotes. Each entry is trimmed, and
						// empty entries between two commas are kept.
						if (ad == ',')
						{
							r.Add(k.Trim());
							k = "";
						}
						else
							if (ad == '\\')
							{
								t = true;
								aa = "";
							}
							else
								if (ad == '"')
								{
									z = true;
								}
								else
								{
									k += ad;
								}
					}
				}
			}

			// A trailing empty entry is dropped, so "a=1," yields one entry and an empty subject
			// yields an empty list.
			if (k.Length > 0)
				r.Add(k.Trim());

			return r;
		}

		/// <summary>
		/// Verify if a field is in the subject
		/// </summary>
		/// <param name="b">subject (in rfc2253 format)</param>
		/// <param name="k">search subject cn for this value</param>
		/// <returns>if the field is found</returns>
		internal static bool HasCommonName(String b, String k)
		{
			
			ElementList r = ParseRdnSequence(b);

			// Only the first cn= entry is compared, and the result is returned at once, so later
			// CN entries are never checked. The comparison ignores case on both sides.
			for (int t=0;t<r.GetCount();t++)
			{
				String z = ((String) r.GetItem(t)).ToLower();
				if (z.StartsWith("cn="))
				{
					return (k.ToUpper().Equals(z.Substring(3).ToUpper()));
				}
			}

			return false;
		}
    }

    /// <summary>
    /// Holds one side's negotiated state: version, randoms, secrets, certificates and the send and
    /// receive parameters. Keys go to sendParams or recvParams according to isClient, so isClient
    /// must be set before any keys are installed.
    /// </summary>
    internal sealed class TlsSecurityContext
    {
        /// <summary>
		/// indicates if this side of the connection is the client or server
		/// </summary>
		public bool isClient;

		public bool isPrepared;

		public short maxSupportedVersion;

		/// <summary>
		/// current protocol version
		/// </summary>
		public short version;

		public byte[] sessionId;

		public byte[] masterSecret;

		public byte[] clientRandom;

		public byte[] serverRandom;

		/// <summary>
		/// certificate of the peer, used to encrypt the pre master secret and verify signatures
		/// </summary>
		public CertificateRecord peerCert;

		/// <summary>
		/// algorithm used for the pseudo random function and the finished hash
		/// </summary>
		public int hashAlgorithm;

		/// <summary>
		/// local certificate, used to decrypt the pre master secret and to sign
		/// </summary>
		public CertificateRecord localCert;

		/// <summary>
		/// temporary RSA key used instead of the certificate key when enabled
		/// </summary>
		private System.Security.Cryptography.RSAParameters temporaryRsaKey;

		public KeyExchange dhKeyExchange;

		/// <summary>
		/// security parameters for receiving on a connection
		/// </summary>
		public SessionState2 recvParams;

		/// <summary>
		/// security parameters for sending on a connection
		/// </summary>
		public SessionState2 sendParams;

		/// <summary>
		/// temporary storage of a static RSA key
		/// </summary>
		private static System.Security.Cryptography.RSAParameters stRSAKey;

		private PdfDocument.PdfFlags tempKeyState;

		private static object syncRoot = new object();

		private static bool stRSAKeyCreated = false;

		// The names TlsConnection reads and sets these by.
		public bool j { get { return isClient; } set { isClient = value; } }
		public bool gne { get { return isPrepared; } set { isPrepared = value; } }
		public short u { get { return maxSupportedVersion; } set { maxSupportedVersion = value; } }
		public short i { get { return version; } set { version = value; } }
		public byte[] gnf { get { return sessionId; } set { sessionId = value; } }
		public byte[] V { get { return masterSecret; } set { masterSecret = value; } }
		public byte[] gng { get { return clientRandom; } set { clientRandom = value; } }
		public byte[] p { get { return serverRandom; } set { serverRandom = value; } }
		public CertificateRecord gnh { get { return peerCert; } set { peerCert = value; } }
		public CertificateRecord q { get { return localCert; } set { localCert = value; } }
		public KeyExchange gnj { get { return dhKeyExchange; } set { dhKeyExchange = value; } }
		public SessionState2 l { get { return recvParams; } set { recvParams = value; } }
		public SessionState2 gnk { get { return sendParams; } set { sendParams = value; } }
		public bool n() { return isSSL3(); }
		public bool H() { return isTLS1(); }
		public bool D() { return isTLS1_2(); }
		public bool z() { return RequiresTemporaryKey(); }
		public void v() { UpdateHashAlgorithm(); }
		public static byte[] v(byte[] b) { return StripLeadingZero(b); }
		public static System.Security.Cryptography.RSAParameters Yn() { return GetTemporaryRsaKey(); }
		public void k(System.Security.Cryptography.RSAParameters b) { SetTemporaryRsaKey(b); }
		public void k(byte[] key, byte[] iv) { SetClientWriteKeys(key, iv); }
		public void S(byte[] key, byte[] iv) { SetServerWriteKeys(key, iv); }
		public void P(byte[] clientMacKey, byte[] serverMacKey) { SetMacKeys(clientMacKey, serverMacKey); }
		public byte[] n(byte[] input) { return ComputeHash(input); }
		public bool n(byte[] hash, byte[] signature, string algorithm) { return VerifySignature(hash, signature, algorithm); }
		public void n(byte[] preMasterSecret, PacketBuffer2 message) { EncryptPreMasterSecret(preMasterSecret, message); }
		public byte[] y(byte[] encrypted) { return DecryptPreMasterSecret(encrypted); }
		public byte[] E(byte[] hash) { return Sign(hash); }
		public byte[] F(byte[] secret, byte[] seed, int length) { return ComputePrf(secret, seed, length); }
		public byte[] c(byte[] secret, byte[] label, byte[] seed, int length) { return Prf(secret, label, seed, length); }
		public CacheEntry A() { return CreateCacheEntry(); }
		public byte[] U(bool b) { return GetFinishedLabel(b); }
		public bool S() { return IsSendConnected(); }
		public bool L() { return IsReceiveConnected(); }
		public bool w() { return isTLS1_1(); }
		public void w(TlsSecurityContext b) { CopyFrom(b); }
		public int b() { return GetKeyExchangeBits(); }

		public TlsSecurityContext()
		{
			// A new context starts as a client with no temporary key and hashAlgorithm 0, which
			// ComputeHash and ComputePrf treat as MD5SHA1.
			tempKeyState = new PdfDocument.PdfFlags();
			isClient = true;
			isPrepared = false;
			peerCert = null;
			hashAlgorithm = 0;
			tempKeyState.enabled = false;
			recvParams = new SessionState2();
			sendParams = new SessionState2();
		}

		public bool isSSL3()
		{
			bool b = (version == TlsUtilities.SSL3);
			return b;
		}

		public bool isTLS1()
		{
			// This uses >=, so it is also true for TLS 1.1 and 1.2, whereas isTLS1_2 matches 771
			// exactly.
			bool b = (version >= TlsUtilities.TLS1);
			return b;
		}

		public bool isTLS1_1()
		{
			bool b = (version >= TlsUtilities.TLS1_1);
			return b;
		}

		public bool isTLS1_2()
		{
			bool b = (version == TlsUtilities.TLS1_2);
			return b;
		}

		public bool IsSendConnected()
		{
			bool b = this.sendParams.IsConnected();
			return b;
		}

		public bool IsReceiveConnected()
		{
			bool b = this.recvParams.IsConnected();
			return b;
		}

		/// <summary>
		/// Set the temporary RSA key
		/// </summary>
		/// <param name="b">cryptographic parameters that represent the RSA Key Pair</param>
		public void SetTemporaryRsaKey(System.Security.Cryptography.RSAParameters b)
		{
			temporaryRsaKey=b;
			tempKeyState.enabled=true;
		}



		/// <summary>
		/// Get the key size in bits used for the key exchange
		/// </summary>
		public int GetKeyExchangeBits()
		{
			int b;
			// The precedence is as follows. A DH exchange reports its own size; a temporary key
			// counts as 512; otherwise the modulus size of the peer key is used on the client and
			// of the local key on the server. Any failure reading the key yields 0.
			if (dhKeyExchange != null)
			{
				b = dhKeyExchange.GetKeyBits();
			}
			else
				if (RequiresTemporaryKey())
				{
					b = 512;
				}
				else
				{
					try
					{
						System.Security.Cryptography.RSAParameters r=(isClient)?GetRsaPublicKey(peerCert):GetRsaPrivateKey(localCert);
						b = new BigNumber(1, r.Modulus).BitLength();
					}
					catch (Exception) 
					{b = 0;}
				}
			return b;
		}

		/// <summary>
		/// initialize the cipher with the client write key
		/// </summary>
		/// <param name="k">key</param>
		/// <param name="i">initial cipher block</param>
		public void SetClientWriteKeys(byte[] k, byte[] i)
		{
			// The client write key protects what the client sends, so the client uses it for
			// sending and the server uses it for receiving.
			if (isClient)
			{
				sendParams.Exchange(k,i);
			}
			else
			{
				recvParams.Exchange(k,i);
			}
		}

		/// <summary>
		/// initialize the cipher with the server write key
		/// </summary>
		/// <param name="k">key</param>
		/// <param name="i">initial cipher block</param>
		public void SetServerWriteKeys(byte[] k, byte[] i)
		{
			if (isClient)
			{
				recvParams.Exchange(k,i);
			}
			else
			{
				sendParams.Exchange(k,i);
			}
		}

		/// <summary>
		/// initialize the mac keys to send and receive messages
		/// </summary>
		/// <param name="sck">client mac key</param>
		/// <param name="rmk">server mac key</param>
		public void SetMacKeys(byte[] sck, byte[] rmk)
		{
			// The client receives with the server MAC key and sends with its own; on the server
			// the roles swap.
			if (isClient)
			{
				recvParams.Send(rmk);
				sendParams.Send(sck);
			}
			else
			{
				recvParams.Send(sck);
				sendParams.Send(rmk);
			}
		}

		/// <summary>
		/// selects the hash algorithm for the current protocol version
		/// </summary>
		public void UpdateHashAlgorithm()
		{
			// This depends on version, so it must run after the version is settled; ComputeHash
			// and ComputePrf read the result.
			hashAlgorithm=recvParams.Channel.GetRecordFlags((int)version);
		}

		/// <summary>
		/// computes the hash of a single buffer, with SHA256 or MD5SHA1
		/// depending on the selected hash algorithm
		/// </summary>
		/// <param name="input">buffer to hash</param>
		/// <returns></returns>
		public byte[] ComputeHash(byte[] input)
		{
			byte[] r;
			// Only 1 (SHA256) and 0 (MD5SHA1) are accepted. Any other value throws error 276.
			switch(hashAlgorithm)
			{
				case 1:
					r = ((System.Security.Cryptography.HashAlgorithm)CryptoHelper.CreateHashTransform("SHA256")).ComputeHash(input);
					break;
				case 0:
					r = ((System.Security.Cryptography.HashAlgorithm)CryptoHelper.CreateHashAlgorithm("MD5SHA1")).ComputeHash(input);
					break;
				default :
					throw new ConnectionException(276, "Unsupported TLS version.");
			}
			return r;
		}

		/// <summary>
		/// returns the label for a finished message
		/// </summary>
		/// <param name="b">true for this side's label, false for the peer's</param>
		public byte[] GetFinishedLabel(bool b)
		{
			byte[] k;
			
			// SSL3 uses the four-byte sender labels and TLS uses the finished labels. b = true
			// returns this side's label and false returns the peer's.
			if (b)
			{
				if (isSSL3())
				{
					k = (isClient)?TlsUtilities.ClientSenderLabel : TlsUtilities.ServerSenderLabel;
				}
				else
				{
					k = (isClient)?TlsUtilities.ClientFinishedLabel : TlsUtilities.ServerFinishedLabel;
				}
			}
			else
			{
				if (isSSL3())
				{
					k = (isClient)?TlsUtilities.ServerSenderLabel : TlsUtilities.ClientSenderLabel;
				}
				else
				{
					k = (isClient)?TlsUtilities.ServerFinishedLabel : TlsUtilities.ClientFinishedLabel;
				}
			}

			return k;
		}

		public CacheEntry CreateCacheEntry()
		{
			CacheEntry r = new CacheEntry(sessionId,masterSecret);
			return r;
		}

		/// <summary>
		/// copies params from other security parameters
		/// </summary>
		/// <param name="b"></param>
		public void CopyFrom(TlsSecurityContext b)
		{
			// Arrays and certificates are copied by reference, not duplicated. isClient,
			// dhKeyExchange, recvParams and sendParams keep this instance's values.
			clientRandom=b.clientRandom;
			maxSupportedVersion=b.maxSupportedVersion;
			isPrepared=b.isPrepared;
			masterSecret=b.masterSecret;
			temporaryRsaKey = b.temporaryRsaKey;
			tempKeyState.enabled=b.tempKeyState.enabled;
			localCert=b.localCert;
			peerCert=b.peerCert;
			version=b.version;
			serverRandom=b.serverRandom;
			sessionId=b.sessionId;
			hashAlgorithm=b.hashAlgorithm;
		}
		/// <summary>
		/// Returns true if the cipher suite is exportable and the local certificate key is > 512 bits
		/// </summary>
		/// <returns>false or true</returns>
		public bool RequiresTemporaryKey()
		{
			bool k;
			// The result is true only on a block-cipher channel and only when the local RSA
			// modulus exceeds 512 bits, there is no local certificate, or reading the key throws
			// CryptographicException. Any other channel gives false.
			if (this.recvParams.Channel.IsBlockCipher())
			{
				if (localCert != null)
				{
					try
					{
						System.Security.Cryptography.RSAParameters r=GetRsaPrivateKey(localCert);
						k = (new BigNumber(1, r.Modulus).BitLength() > 512);
					}
					catch (System.Security.Cryptography.CryptographicException) { k = true; }
				}
				else
				{
					k = true;
				}
			}
			else
			{
				k = false;
			}
			return k;
		}

		/// <summary>
		/// creates an RSA Key Pair using 512 bits, which is used in the RSA key
		/// exchange.  this generated once, then the same value is return every time
		/// after that
		/// </summary>
		public static System.Security.Cryptography.RSAParameters GetTemporaryRsaKey()
		{
			// The key is static, so a single 512-bit pair is shared by every context in the
			// process. The second check inside the lock stops two threads from both generating
			// one.
			if (!stRSAKeyCreated)
			{
                lock (syncRoot)
				{
					if (!stRSAKeyCreated)
					{
						System.Security.Cryptography.RSA rsa = (System.Security.Cryptography.RSA)CryptoHelper.CreateAsymmetricAlgorithm("RSA");
						CryptoHelper.SetAsymmetricKeySize(rsa, 512);
                        stRSAKey = rsa.ExportParameters(true);
						stRSAKeyCreated = true;
					}
				}
			}
			return stRSAKey;
		}

		/// <summary>
		/// Runs the pseudo random function over a label and a seed
		/// </summary>
		/// <param name="b">secret</param>
		/// <param name="k">label to prefix the seed</param>
		/// <param name="r">seed</param>
		/// <param name="t">Number of bytes to return</param>
		public byte[] Prf(byte[] b, byte[] k, byte[] r, int t)
		{
			byte[] aa = r;
			// With an empty label the seed is passed on as is, without a copy.
			if (k.Length > 0)
			{
				aa = TlsUtilities.Concat(k,r);
			}

			byte[] ac = ComputePrf(b, aa,t);
			return ac;
		}

		/// <summary>
		/// Do the SSL 3.0 key derivation, the SHA256 PRF or the MD5SHA1 PRF
		/// </summary>
		/// <param name="b">secret</param>
		/// <param name="k">seed</param>
		/// <param name="r">#bytes to output</param>
		public byte[] ComputePrf(byte[] b, byte[] k, int r)
		{
			byte[] t;

			// SSL3 is checked first and ignores hashAlgorithm. Otherwise 1 selects the SHA256 PRF
			// and every other value selects MD5SHA1.
			if (isSSL3())
			{
				t=Ssl3Prf(b,k,r);
			}
			else
				if (hashAlgorithm == 1)
				{
					t=PrfSha256(b,k,r);
				}
				else
				{
					t=PrfMd5Sha1(b,k,r);
				}
			return t;
		}


		/// <summary>
		/// Do the SHA256 PRF for the Key exchange key encryption
		/// </summary>
		/// <param name="b">secret</param>
		/// <param name="k">seed</param>
		/// <param name="r">#bytes to output</param>
		public byte[] PrfSha256(byte[] b, byte[] k, int r)
		{
			System.Security.Cryptography.KeyedHashAlgorithm t = new HmacSha256(b);
			byte[] aa=PHash((HmacBase)t,k,r);
			return aa;
		}
		/// <summary>
		/// Do the MD5SHA PRF for the Key exchange key encryption
		/// </summary>
		/// <param name="b">secret</param>
		/// <param name="k">seed</param>
		/// <param name="r">#bytes to output</param>
		public byte[] PrfMd5Sha1(byte[] b, byte[] k, int r)
		{
			// we do the even/odd split
			int t = b.Length;
			// For an odd secret length the two halves share the middle byte. A length of 47 gives
			// aa = 24, so the first half is bytes 0..23 and the second is bytes 23..46; a length
			// of 48 gives two disjoint halves of 24.
			int aa = (int) System.Math.Ceiling(t/2d);
			byte[] ac = new byte[aa];
			byte[] ad=new byte[aa];
			
			Array.Copy(b,0,ac,0,aa);
			Array.Copy(b,t-aa,ad,0,aa);
			
			// do the md5 and sha-1 hmacs on the two halves
			System.Security.Cryptography.KeyedHashAlgorithm ae = new HmacMd5(ac);
			System.Security.Cryptography.KeyedHashAlgorithm af = new HmacSha1(ad);
			
			// Both P_hash streams are r bytes long, so the XOR below covers the full requested
			// output.
			byte[] ag = PHash((HmacBase)ae, k, r);
			byte[] ah = PHash((HmacBase)af, k, r);
			
			byte[] ai=new byte[ag.Length];
			
			for (int aj=0; aj< ai.Length; aj++)
			{
				ai[aj] = (byte)(ag[aj] ^ ah[aj]);
			}

			byte[] aj2=ai;

			return aj2;
		}

		/// <summary>
		/// Do the SSL 3.0 key derivation with MD5 and SHA-1
		/// </summary>
		/// <param name="b">secret</param>
		/// <param name="k">seed</param>
		/// <param name="r">#bytes to output</param>
		public byte[] Ssl3Prf(byte[] b, byte[] k, int r)
		{
			// Both hash objects are reused and reset with Initialize on every round, so one pair
			// serves the whole output.
			System.Security.Cryptography.HashAlgorithm md5 = (System.Security.Cryptography.HashAlgorithm)SocketConnectionBase.CreateHashAlgorithm<string>("MD5", 939, '\u0383');
			System.Security.Cryptography.HashAlgorithm sha1 = (System.Security.Cryptography.HashAlgorithm)SocketConnectionBase.CreateHashAlgorithm<string>("SHA1", 818, '\u031a');
			byte fill = 65;
			byte[] output = new byte[r];
			// pad holds at most 100 bytes and padLength grows by one per round, with each round
			// adding one MD5 block of 16 bytes. That caps the output at 1600 bytes; beyond that,
			// filling pad indexes past its end.
			byte[] pad = new byte[100];
			int padLength = 1;
			int remaining = output.Length;
			int offset = 0;

			// Round n hashes n copies of the byte value fill, starting at 65 and rising by one per
			// round: round 1 uses one 65, round 2 uses two 66, and so on. Each block is MD5(secret
			// + SHA1(pad + secret + seed)).
			while (remaining > 0)
			{
				for (int i = 0; i < padLength; i++)
				{
					pad[i] = fill;
				}

				sha1.Initialize();
				sha1.TransformBlock(pad, 0, padLength, pad, 0);
				sha1.TransformBlock(b, 0, b.Length, b, 0);
				sha1.TransformFinalBlock(k, 0, k.Length);
				byte[] inner = (byte[])CryptoHelper.GetHashValue(sha1);

				md5.Initialize();
				md5.TransformBlock(b, 0, b.Length, b, 0);
				md5.TransformFinalBlock(inner, 0, inner.Length);
				byte[] block = (byte[])CryptoHelper.GetHashValue(md5);

				// Only the last round is cut short. A request for 48 bytes takes three full
				// 16-byte blocks, and one for 40 takes 16 + 16 + 8.
				int count = Math.Min(block.Length, remaining);
				Array.Copy(block, 0, output, offset, count);
				remaining -= count;
				offset += count;
				padLength++;
				fill++;
			}

			return output;
		}


		/// <summary>
		/// does the actual PRF 'P_hash' from the TLS 1.0 specification.
		/// </summary>
		/// <param name="b">keyed hash over the secret</param>
		/// <param name="k">seed</param>
		/// <param name="r">#bytes to output</param>
		public byte[] PHash(HmacBase b, byte[] k, int r)
		{
			// Implements P_hash. A(1) = HMAC(seed), each block is HMAC(A(i) + seed), and A(i+1) =
			// HMAC(A(i)).
			byte[] t=new byte[r];

			byte[] aa=k;
			int ac = b.HashSize/8;

			// The first ac bytes are left free for A(i), which is rewritten each round; the seed
			// is copied in once behind them. This requires HashSize/8 to equal the length
			// ComputeHash returns.
			byte[] ad=new byte[ac+k.Length];
			Array.Copy(k,0,ad,ac,k.Length);
			
			int ae=r;
			int af = 0;

			while (ae > 0)
			{
				byte[] ag;
				// The results are cloned because the next ComputeHash call on the same object
				// might otherwise change the arrays kept here.
				ag = (byte[]) b.ComputeHash(aa).Clone();
				Array.Copy(ag,0,ad, 0, ag.Length);

				byte[] ah;
				ah = (byte[]) b.ComputeHash(ad).Clone();
				// The output is exactly r bytes with the last block truncated. With SHA256 and r =
				// 48 there are two rounds giving 32 + 16 bytes.
				int ai = (ah.Length > ae) ? ae : ah.Length;

				Array.Copy(ah,0,t,af,ai);
				af += ai;
				ae -= ai;
				aa = ag;
			}

			return t;
		}

		/// <summary>
		/// Encrypts the pre master secret with the RSA public key of the peer
		/// certificate and writes it to the buffer.
		/// </summary>
		/// <param name="b">pre master secret</param>
		/// <param name="t">buffer to write the encrypted secret to</param>
		public void EncryptPreMasterSecret(byte[] b, PacketBuffer2 t)
		{
			CertificateRecord s1 = peerCert;

			if (s1.GetKeyKind() == 1)
			{
				byte[] q = CryptoHelper.RsaEncrypt(GetRsaPublicKey(s1), b, false);
				int length = q.Length;

				// Only TLS (version 769 or higher) puts a two-byte length before the encrypted
				// secret; SSL3 writes the raw ciphertext.
				if (isTLS1())
				{
					t.WriteUInt16(length);
				}

				// length equals q.Length, so the start offset is always 0 and the whole ciphertext
				// is appended.
				t.AppendRange(q, q.Length - length, length);
			}
			else
			{
				throw new ConnectionException(278, "Public Key Encryption only supported with RSA certificates");
			}
		}

		/// <summary>
		/// Use a RSA private key to decrypt a byte buffer that was encrypted
		/// with the corresponding public key in accordance to
		/// the PKCS#1 standard.
		/// </summary>
		/// <param name="b">encrypted preMasterKey</param>
		/// <returns>decrypted preMasterKey buffer</returns>
		public byte[] DecryptPreMasterSecret(byte[] b)
		{
			CertificateRecord q = localCert;
			
			System.Security.Cryptography.RSAParameters r;

			if (q.GetKeyKind() == 1)
			{
				// The private key must be the one whose public half the peer used. The temporary
				// key is chosen under the same rule as RequiresTemporaryKey.
				r = RequiresTemporaryKey() ? GetTemporaryRsaKey() : GetRsaPrivateKey(q);
				byte[] teamdb = StripLeadingZero(CryptoHelper.RsaDecrypt(r, b, false));
				return teamdb;
			}
			else
			{
				throw new ConnectionException(278, "Public Key Encryption only supported with RSA certificates");
			}
		}

		/// <summary>
		/// verifies a signature with the peer certificate
		/// </summary>
		/// <param name="b">hash that was signed</param>
		/// <param name="k">signature</param>
		/// <param name="r">hash algorithm name</param>
		/// <returns>if verification is correct</returns>
        public bool VerifySignature(byte[] b, byte[] k, string r)
        {
			bool t = VerifySignature(peerCert, b, k, r);
			return t;
		}


		/// <summary>
		/// verifies a signature with the certificate, according to the 
		/// algorithm certificate type
		/// </summary>
		/// <param name="b">certificate to get the public key from</param>
		/// <param name="originalhash">hash that was signed</param>
		/// <param name="signedHash">signature</param>
		/// <param name="charset">hash algorithm name</param>
		/// <returns></returns>
		public bool VerifySignature(CertificateRecord b, byte[] originalhash, byte[] signedHash, string charset)
		{
			CertificateRecord eeee = b;
			bool k;
			if (eeee.GetKeyKind() == 1)		// RSA
			{
				k = CryptoHelper.VerifyHash(GetRsaPublicKey(eeee), signedHash, originalhash, charset);
			}
			else		// DSA
			{
				// A DSA signature arrives as a DER SEQUENCE of two INTEGERs, r and s. Each loses
				// one leading sign byte and is passed through DsaAlgorithm.Pad with 20, then the
				// two are joined as r followed by s for the verifier.
				BerCodec rrrrr=new BerCodec(signedHash);
				rrrrr.TruncateToValue();
				byte[] aa = TlsUtilities.Concat(DsaAlgorithm.Pad(StripLeadingZero(rrrrr.ReadBytes()), 20), DsaAlgorithm.Pad(StripLeadingZero(rrrrr.ReadBytes()), 20));
                k = CryptoHelper.VerifyHash(GetDsaPublicKey(eeee), aa, originalhash, charset);
            }
			
			return k;
		}

		/// <summary>
		/// signs data with the local certificate
		/// </summary>
		/// <param name="v">hash to sign</param>
		/// <returns>the signature</returns>
		public byte[] Sign(byte[] v)
		{
			byte[] k;

			CertificateRecord cert = localCert;

			if (cert.GetKeyKind() == 1)
			{
				// RSA signs with SHA256 when hashAlgorithm is 1 and with MD5SHA1 otherwise,
				// following the same choice as ComputeHash.
				k = CryptoHelper.SignHash(GetRsaPrivateKey(cert), v, (hashAlgorithm == 1) ? "SHA256" : "MD5SHA1");
			} else
			{
				// SignHash returns r and s joined together. The first 20 bytes are r and the rest
				// is s, and they are re-encoded as a DER SEQUENCE of two INTEGERs (tag 2) to match
				// the form VerifySignature reads.
				byte[] q = CryptoHelper.SignHash(GetDsaPrivateKey(cert), v, "SHA1");
				byte[] r = new byte[20];
				byte[] t = new byte[q.Length - r.Length];
				Array.Copy(q, 0, r, 0, r.Length);
				Array.Copy(q, r.Length, t, 0, t.Length);
				BerCodec s = new BerCodec();
				s.BeginSequence();
				s.WriteBytesTagged(r, 2);
				s.WriteBytesTagged(t, 2);
				k = s.GetEncodedBytes();
			}

			return k;
		}

		/// <summary>
		/// removes a leading zero byte from a big integer encoding.
		/// </summary>
		/// <param name="b">byte array to encode as an integer of an appropriate size</param>
		public static byte[] StripLeadingZero(byte[] b)
		{
			byte[] k;
			// Only one zero byte is removed, for example {0x00, 0x80} becomes {0x80}. An empty
			// array throws because b[0] is read unconditionally.
			if (b[0] == 0)
			{
				byte[] r = new byte[b.Length-1];
				Array.Copy(b, 1, r, 0, r.Length);
				k = r;
			}
			else
			{
				k = b;
			}
			return k;
		}

		/// <summary>
		/// gets the RSA private key parameters from the supplied certificate
		/// </summary>
		/// <param name="b">certificate</param>
		private System.Security.Cryptography.RSAParameters GetRsaPrivateKey(CertificateRecord b)
		{
			// A null certificate throws error 278 before the private key is read.
			if (b == null)
			{
				throw new ConnectionException(278, "Have no Certificate to get private keys from");
			}

			System.Security.Cryptography.RSAParameters r = new System.Security.Cryptography.RSAParameters();
			IRsaPrivateKeyParts result = (IRsaPrivateKeyParts)b.GetPrivateKey();
			r.Modulus = ToUnsignedBytes(result.GetReader());
			r.D = ToUnsignedBytes(result.GetPrivateExponent());
			// Without CRT parts only Modulus and D are filled in; Exponent and the primes stay
			// null.
			if (result is IRsaPrivateCrtKeyParts)
			{
				IRsaPrivateCrtKeyParts nodeInfo = (IRsaPrivateCrtKeyParts)result;
                r.Exponent = ToUnsignedBytes(nodeInfo.GetPublicExponent());
                r.P = ToUnsignedBytes(nodeInfo.GetPrime1());
                r.Q = ToUnsignedBytes(nodeInfo.GetPrime2());
                r.DP = ToUnsignedBytes(nodeInfo.GetExponent1());
                r.DQ = ToUnsignedBytes(nodeInfo.GetExponent2());
                r.InverseQ = ToUnsignedBytes(nodeInfo.GetCoefficient());
			}
			return r;
		}

		/// <summary>
		/// gets an RSA Public Key from the supplied certificate, or the temporary key
		/// when one is set. if there is no RSA certificate an exception is thrown.
		/// </summary>
		/// <param name="b">certificate </param>
		/// <returns></returns>
		private System.Security.Cryptography.RSAParameters GetRsaPublicKey(CertificateRecord b)
		{
			System.Security.Cryptography.RSAParameters r;
			if (b != null && b.GetKeyKind() == 1)
			{
				// When a temporary key has been set it replaces the certificate key, but the
				// certificate must still be present and of RSA kind or the call throws.
				if (tempKeyState.enabled)
				{
					r = temporaryRsaKey;
				}
				else
				{
					IRsaPublicKeyParts t = (IRsaPublicKeyParts)b.GetPublicKey();

					System.Security.Cryptography.RSAParameters q = new System.Security.Cryptography.RSAParameters();
					// If the certificate returns no public key, the parameters stay empty instead
					// of throwing.
					if (t != null)
					{
						q.Modulus=ToUnsignedBytes(t.GetReader());
						q.Exponent=ToUnsignedBytes(t.GetPublicExponent());
					}
					r=q;
				}
			}
			else
			{
				throw new ConnectionException(278, "No RSA Public Key Available");
			}

			return r;
		}

		/// <summary>
		/// gets the DSA private key parameters from the supplied certificate
		/// </summary>
		/// <param name="b">certificate </param>
		/// <returns></returns>
		private System.Security.Cryptography.DSAParameters GetDsaPrivateKey(CertificateRecord b)
		{
			if (b == null)
			{
				throw new ConnectionException(278, "Have no Certificate to get private keys from");
			}

			IDsaPrivateKeyParts result = (IDsaPrivateKeyParts)b.GetPrivateKey();
			System.Security.Cryptography.DSAParameters k = new System.Security.Cryptography.DSAParameters();
			object pkey=null;

			if (result != null)
			{
				k.X=ToUnsignedBytes(result.GetX());
				pkey=result.GetParameters();
			}

			// P, G and Q are filled in only when the key carries DSA parameters; otherwise only X
			// is set, or nothing when there is no private key.
			if (pkey is IDsaParameters)
			{
                k.P = ToUnsignedBytes(((IDsaParameters)pkey).GetP());
                k.G = ToUnsignedBytes(((IDsaParameters)pkey).GetG());
                k.Q = ToUnsignedBytes(((IDsaParameters)pkey).GetQ());
			}
			return k;
		}

		/// <summary>
		/// gets a DSA Public Key from the supplied certificate, if there is one
		/// if there is not a certificate, or a key, an exception will be thrown.
		/// </summary>
		/// <param name="b">certificate </param>
		/// <returns></returns>
		private System.Security.Cryptography.DSAParameters GetDsaPublicKey(CertificateRecord b)
		{
			System.Security.Cryptography.DSAParameters k;

			if (b != null && b.GetKeyKind() == 2)
			{
				IDsaPublicKeyParts result = (IDsaPublicKeyParts)b.GetPublicKey();
				if (result != null)
				{
					System.Security.Cryptography.DSAParameters r=new System.Security.Cryptography.DSAParameters();
					object pkey=null;

					r.Y=ToUnsignedBytes(result.GetY());
					pkey=result.GetParameters();

					if (pkey is IDsaParameters)
					{
						r.P = ToUnsignedBytes(((IDsaParameters)pkey).GetP());
						r.G = ToUnsignedBytes(((IDsaParameters)pkey).GetG());
						r.Q = ToUnsignedBytes(((IDsaParameters)pkey).GetQ());
					}

					k=r;
				}
				else
					throw new ConnectionException(278, "No DSA Public Key Available");
			}
			else
				throw new ConnectionException(278, "No DSA Public Key Available");

			return k;
		}

		private byte[] ToUnsignedBytes(BigNumber b)
		{
			byte[] k;
			if (b == null)
			{
				k = null;
			}
			else
			{
				// Rebuilding the value as a positive number and dropping the sign byte gives the
				// unsigned big-endian form that RSAParameters and DSAParameters take. A null input
				// stays null.
				k = StripLeadingZero(new BigNumber(1, b.ToByteArray()).ToByteArray());
			}
			return k;
		}
	}
}
