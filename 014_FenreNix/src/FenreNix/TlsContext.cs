/*
 * Holds the negotiated state of one SSL 3.0 or TLS connection and derives keying material from it.
 * That state covers version, cipher suite, randoms, session id, master secret and certificates.
 * ComputeKeyBlock builds a seed and passes it to ComputePrf, which picks the SSL 3.0 or TLS 1.0
 * construction by ProtocolVersion. The TLS path splits the secret and XORs two ComputePHash
 * streams. Derived keys reach the two ConnectionState objects through ApplyServerKeys,
 * ApplyClientKeys and SwapKeyStreams, which route by IsClient. Certificate helpers extract RSA or
 * DSA parameters for premaster secret and signature work, while one export key is created lazily
 * in static fields and shared by every instance.
 */
using System;
using System.Security.Cryptography;
namespace FenreNix
{
	internal sealed partial class TlsContext
	{
		/// <summary>
		/// True only for 768, the value TlsUtilities names Ssl30Version; GetFinishedLabel and
		/// ComputePrf use it to pick the SSL 3.0 constructions.
		/// </summary>
		public bool IsSsl30()
		{
			bool b = ProtocolVersion == 768;
			return b;
		}

		/// <summary>
		/// Any version from 769 (Tls10Version) upward counts, so 770 and 771 also return true;
		/// WriteEncryptedPremasterSecret relies on this to decide whether a length prefix is
		/// written.
		/// </summary>
		public bool IsTls10OrLater()
		{
			bool b = ProtocolVersion >= 769;
			return b;
		}

		/// <summary>
		/// Matches only 771 (Tls12Version), the one version for which ComputePrf throws.
		/// </summary>
		public bool IsTls12()
		{
			bool b = ProtocolVersion == 771;
			return b;
		}

		/// <summary>
		/// Both readiness checks delegate to the matching ConnectionState and report nothing about
		/// the other direction.
		/// </summary>
		public bool IsServerCipherReady()
		{
			bool b = ServerSecurityStream.IsInitialized();
			return b;
		}

		public bool IsClientCipherReady()
		{
			bool b = ClientSecurityStream.IsInitialized();
			return b;
		}

		/// <summary>
		/// Stores the parameters in aib.k and turns on useExportedKey. After that, GetRsaPublicKey
		/// returns these parameters for any certificate passing its type check instead of reading
		/// the certificate's own key.
		/// </summary>
		public void SetExportedRsaKey(System.Security.Cryptography.RSAParameters b)
		{
			TlsContext f = this;
			System.Security.Cryptography.RSAParameters c = b;
			f.aib.k = c;
			useExportedKey = true;
		}

		/// <summary>
		/// Takes the size from the first source available: ServerKeyExchange when set, 512 when
		/// IsExportRsaKey is true, else h() of a certificate modulus. Any exception while reading
		/// that key, a null certificate included, yields 0 rather than propagating.
		/// </summary>
		public int GetRsaKeySize()
		{
			System.Security.Cryptography.RSAParameters h;
			int k;
			bool n = ServerKeyExchange != null;
			if (n)
			{
				k = ServerKeyExchange.GetKeySize();
			}
			else
			{
				n = IsExportRsaKey();
				if (n)
				{
					k = 512;
				}
				else
				{
					try
					{
						// A client reads the public key of LocalCertificate and a server the
						// private parameters of RemoteCertificate; only the modulus is used.
						h = (IsClient ? GetRsaPublicKey(LocalCertificate) : GetRsaPrivateKey(RemoteCertificate));
						k = new BigIntegerWrapper(h.Modulus).h();
					}
					catch (System.Exception)
					{
						k = 0;
					}
				}
			}
			return k;
		}

		/// <summary>
		/// On a client the server keys go to ServerSecurityStream, on a server to
		/// ClientSecurityStream. ApplyClientKeys mirrors this, so calling both loads each stream
		/// once.
		/// </summary>
		public void ApplyServerKeys(byte[] b, byte[] c)
		{
			bool f = IsClient;
			if (f)
			{
				ServerSecurityStream.SendWithHeader(b, c);
			}
			else
			{
				ClientSecurityStream.SendWithHeader(b, c);
			}
		}

		public void ApplyClientKeys(byte[] b, byte[] c)
		{
			bool f = IsClient;
			if (f)
			{
				ClientSecurityStream.SendWithHeader(b, c);
			}
			else
			{
				ServerSecurityStream.SendWithHeader(b, c);
			}
		}

		/// <summary>
		/// The two arrays are routed by role: a client sends c to ClientSecurityStream and b to
		/// ServerSecurityStream, a server the reverse, so callers pass them in the same order on
		/// either side.
		/// </summary>
		public void SwapKeyStreams(byte[] b, byte[] c)
		{
			bool f = IsClient;
			if (f)
			{
				ClientSecurityStream.Send(c);
				ServerSecurityStream.Send(b);
			}
			else
			{
				ClientSecurityStream.Send(b);
				ServerSecurityStream.Send(c);
			}
		}

		/// <summary>
		/// b selects whose label: true gives this side's own, false the peer's. SSL 3.0 uses the
		/// sender tags CLNT and SRVR, later versions the client and server finished labels. For
		/// example, a server with b false under TLS gets ClientFinishedLabel. The shared static
		/// array is returned, not a copy.
		/// </summary>
		public byte[] GetFinishedLabel(bool b)
		{
			System.Array c;
			if (b)
			{
				if (IsSsl30())
				{
					c = (IsClient ? TlsUtilities.ClientSenderTag : TlsUtilities.ServerSenderTag);
				}
				else
				{
					c = (IsClient ? TlsUtilities.ClientFinishedLabel : TlsUtilities.ServerFinishedLabel);
				}
			}
			else
			{
				if (IsSsl30())
				{
					c = (IsClient ? TlsUtilities.ServerSenderTag : TlsUtilities.ClientSenderTag);
				}
				else
				{
					c = (IsClient ? TlsUtilities.ServerFinishedLabel : TlsUtilities.ClientFinishedLabel);
				}
			}
			return (byte[])(object)c;
		}

		/// <summary>
		/// Only SessionId and ServerRandom go into the record; the master secret and other fields
		/// stay out of it.
		/// </summary>
		public CacheRecord CreateSessionParameters()
		{
			object b = new CacheRecord(SessionId, ServerRandom);
			return (CacheRecord)b;
		}

		/// <summary>
		/// Copies session-level fields, including the exported key and its flag; arrays and
		/// certificates are shared by reference. IsClient, ServerKeyExchange and both
		/// ConnectionState objects keep this instance's values.
		/// </summary>
		public void CopyFrom(TlsContext b)
		{
			MasterSecret = b.MasterSecret;
			CipherSuite = b.CipherSuite;
			RenegotiationSupported = b.RenegotiationSupported;
			ServerRandom = b.ServerRandom;
			TlsContext f = this;
			System.Security.Cryptography.RSAParameters c = b.aib.k;
			f.aib.k = c;
			useExportedKey = b.useExportedKey;
			RemoteCertificate = b.RemoteCertificate;
			LocalCertificate = b.LocalCertificate;
			ProtocolVersion = b.ProtocolVersion;
			ClientRandom = b.ClientRandom;
			SessionId = b.SessionId;
		}

		/// <summary>
		/// False whenever pq() on the client transport is false. Otherwise true when there is no
		/// RemoteCertificate, when reading its key throws CryptographicException, or when h() of
		/// its modulus exceeds 512. Other exceptions propagate.
		/// </summary>
		public bool IsExportRsaKey()
		{
			System.Security.Cryptography.RSAParameters h;
			bool k;
			bool n = ClientSecurityStream.Transport.pq();
			if (n)
			{
				n = RemoteCertificate != null;
				if (n)
				{
					try
					{
						h = GetRsaPrivateKey(RemoteCertificate);
						k = new BigIntegerWrapper(h.Modulus).h() > 512;
					}
					catch (System.Security.Cryptography.CryptographicException)
					{
						k = true;
					}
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
		/// Creates one RSA key on first use and caches its parameters statically for all contexts;
		/// later calls return the cached value without touching exportKeyLock.
		/// </summary>
		public static System.Security.Cryptography.RSAParameters GetExportRsaParameters()
		{
			object b;
			System.Security.Cryptography.RSAParameters c;
			bool f = TlsContext.exportKeyCreated;
			if (f)
			{
				c = TlsContext.exportRsaParameters;
			}
			else
			{
				object i;
				// exportKeyCreated is read again after this call on exportKeyLock, so a caller
				// arriving while another creates the key does not make a second one. The finally
				// block runs the closing call on the same lock even when creation throws.
				CertificateStore4.SynchronizedRun<object>(i = TlsContext.exportKeyLock, 338, '\u014f');
				try
				{
					f = TlsContext.exportKeyCreated;
					if (!f)
					{
						b = CryptoHelper.r("RSA");
						CryptoHelper.Q(b as System.Security.Cryptography.RSA, 512);
						TlsContext.exportRsaParameters = ObjectIdentifiers.ExportRsaParameters<System.Security.Cryptography.RSA>(b as System.Security.Cryptography.RSA, true, '!', 'k');
						// Set only after the parameters are stored, so a failure during creation
						// leaves it false and a later call tries again.
						TlsContext.exportKeyCreated = true;
					}
				}
				finally
				{
					CertificateStore4.SynchronizedRun<object>(i, 509, 'ǣ');
				}
				c = TlsContext.exportRsaParameters;
			}
			return c;
		}

		/// <summary>
		/// b is the secret, c and f form the seed, and i is the output length. An empty c leaves
		/// the seed as f alone; otherwise c is followed by f, e.g. a 13-byte c and a 64-byte f give
		/// a 77-byte seed.
		/// </summary>
		public byte[] ComputeKeyBlock(byte[] b, byte[] c, byte[] f, int i)
		{
			object k = f;
			object n;
			bool o = c.Length > 0;
			if (o)
			{
				k = TlsUtilities.ConcatTwo(c, f);
			}
			n = ComputePrf(b, k as byte[], i);
			return n as byte[];
		}

		/// <summary>
		/// Chooses by ProtocolVersion: 768 uses ComputeSsl3Prf and 771 throws a CodecException.
		/// Every other value, 769 and 770 included, uses ComputeTls10Prf.
		/// </summary>
		public byte[] ComputePrf(byte[] b, byte[] c, int f)
		{
			object i;
			bool k = IsSsl30();
			if (k)
			{
				i = ComputeSsl3Prf(b, c, f);
			}
			else
			{
				k = !IsTls12();
				if (k)
				{
					i = ComputeTls10Prf(b, c, f);
				}
				else
				{
					throw new CodecException(278, "TLS 1.2 Not supported yet");
				}
			}
			return i as byte[];
		}

		/// <summary>
		/// Splits secret b into two parts of k = half its length rounded up, one from the start and
		/// one from the end, so an odd length shares its middle byte. A 5-byte secret gives bytes
		/// 0-2 and 2-4, a 48-byte one 0-23 and 24-47.
		/// </summary>
		public byte[] ComputeTls10Prf(byte[] b, byte[] c, int f)
		{
			int i = b.Length;
			int k = (int)SortedListHelper.RoundUp((double)i / 2.0, 971, 'ν');
			object n = new byte[k];
			object o = new byte[k];
			ByteHelper.CopyArray(b, 0, (byte[])n, 0, k);
			ByteHelper.CopyArray(b, i - k, (byte[])o, 0, k);
			// The first part keys an xV instance and the second an xc instance; each drives
			// ComputePHash over the same seed c for f bytes.
			System.Security.Cryptography.KeyedHashAlgorithm q = new xV((byte[])n);
			object r = new xc((object)o as byte[]);
			object v = ComputePHash((object)q as ArrayCastHelper, c, f);
			System.Array z = ComputePHash(r as ArrayCastHelper, c, f);
			// The result is the byte-wise XOR of both streams; both are f bytes long because
			// ComputePHash always returns exactly f bytes.
			System.Array ad = new byte[(v as byte[]).Length];
			int ae = 0;
			while (ae < ((byte[])(object)ad).Length)
			{
				((object)ad as byte[])[ae] = (byte)(((byte[])v)[ae] ^ ((byte[])(object)z)[ae]);
				ae++;
			}
			object af = (byte[])(object)ad;
			return af as byte[];
		}

		/// <summary>
		/// Builds f bytes in rounds. Round r hashes r copies of a pad byte, then secret b, then
		/// seed c with SHA1, then hashes b and that SHA1 output with MD5 and appends the MD5
		/// output. The pad starts at 65 (ASCII 'A') and increments, giving A, BB, CCC. With a
		/// 16-byte MD5 output, f = 48 takes three rounds, and the last copy is cut to what is still
		/// needed.
		/// </summary>
		public byte[] ComputeSsl3Prf(byte[] b, byte[] c, int f)
		{
			object i = ServiceSettings.CreateHashAlgorithm<string>("MD5", 437, 'Ǎ');
			object k = ServiceSettings.CreateHashAlgorithm<string>("SHA1", 109, '\u0015');
			byte n = 65;
			object o = new byte[f];
			System.Array q = new byte[100];
			int r = 1;
			int v = (o as byte[]).Length;
			int z = 0;
			while (v > 0)
			{
				int ad = 0;
				while (ad < r)
				{
					((object)q as byte[])[ad] = n;
					ad++;
				}
				// Each algorithm is reset at the start of its round so nothing from the previous
				// round enters the new digest.
				PpmdEncoderStream.ResetAlgorithm<System.Security.Cryptography.HashAlgorithm>(k as System.Security.Cryptography.HashAlgorithm, 587, 587);
				BufferedTransform.TransformSegment<System.Security.Cryptography.HashAlgorithm>(k as System.Security.Cryptography.HashAlgorithm, (byte[])q, 0, r, (byte[])q, 0, 'ĭ', 267);
				BufferedTransform.TransformSegment<System.Security.Cryptography.HashAlgorithm>(k as System.Security.Cryptography.HashAlgorithm, b, 0, b.Length, b, 0, 'ͯ', 841);
				CertificateHelper.HashBlock<System.Security.Cryptography.HashAlgorithm>(k as System.Security.Cryptography.HashAlgorithm, c, 0, c.Length, 64, 10);
				object ae = CryptoHelper.I(k as System.Security.Cryptography.HashAlgorithm);
				PpmdEncoderStream.ResetAlgorithm<System.Security.Cryptography.HashAlgorithm>(i as System.Security.Cryptography.HashAlgorithm, 458, 458);
				BufferedTransform.TransformSegment<System.Security.Cryptography.HashAlgorithm>(i as System.Security.Cryptography.HashAlgorithm, b, 0, b.Length, b, 0, '{', 93);
				CertificateHelper.HashBlock<System.Security.Cryptography.HashAlgorithm>(i as System.Security.Cryptography.HashAlgorithm, (byte[])ae, 0, ((byte[])ae).Length, 1004, 934);
				System.Array af = CryptoHelper.I(i as System.Security.Cryptography.HashAlgorithm);
				ByteHelper.CopyArray((byte[])af, 0, (byte[])o, z, Math.Min(((byte[])(object)af).Length, v));
				// v may go negative in the final round, which ends the loop; z is the write offset
				// into o.
				v -= ((byte[])(object)af).Length;
				z += ((byte[])(object)af).Length;
				r++;
				n += 1;
			}
			object ag = (byte[])o;
			return (byte[])ag;
		}

		/// <summary>
		/// Chains digests: k starts as seed c. Each round hashes k into v, writes v over the first
		/// n bytes of o (n being tq.U of b divided by 8), and hashes o, that is v followed by the
		/// seed. It appends as much of that digest as is still needed, and v becomes the next k.
		/// </summary>
		public byte[] ComputePHash(ArrayCastHelper b, byte[] c, int f)
		{
			object i = new byte[f];
			System.Array k = c;
			int n = tq.U<System.Security.Cryptography.HashAlgorithm>(b, 143, 207) / 8;
			// o is an n-byte slot for v followed by one copy of the seed, so the seed is copied
			// once rather than every round.
			object o = new byte[n + c.Length];
			ByteHelper.CopyArray(c, 0, (byte[])o, n, c.Length);
			int q = f;
			int r = 0;
			while (q > 0)
			{
				System.Array v = (byte[])ArrayCastHelper.O<System.Array>(PacketBuffer.ComputeHash<System.Security.Cryptography.HashAlgorithm>(b, (object)k as byte[], 208, 245), '\'', 36);
				ByteHelper.CopyArray((byte[])(object)v, 0, o as byte[], 0, ((byte[])(object)v).Length);
				object z = (byte[])ArrayCastHelper.O<System.Array>(PacketBuffer.ComputeHash<System.Security.Cryptography.HashAlgorithm>(b, (byte[])o, 221, 248), '\u000E', 13);
				// ad is capped by the bytes still missing; with a 20-byte digest and f = 48 the
				// rounds copy 20, 20, then 8.
				int ad = DecryptStream.ClampToLimit((z as byte[]).Length, q, 'ɽ', 616);
				ByteHelper.CopyArray((byte[])z, 0, i as byte[], r, ad);
				r += ad;
				q -= ad;
				k = (object)v as byte[];
			}
			System.Array ae = (byte[])i;
			return (object)ae as byte[];
		}

		/// <summary>
		/// Only the Is() == 1 branch works; other certificates throw a CodecException. The output
		/// of CryptoHelper.s with the public key of LocalCertificate is written into c.
		/// </summary>
		public void WriteEncryptedPremasterSecret(byte[] b, PacketBuffer c)
		{
			NodeBase f = LocalCertificate;
			System.Array i = null;
			bool k = ((Certificate)f).Is() == 1;
			if (k)
			{
				i = CryptoHelper.s((object)GetRsaPublicKey((Certificate)f), b);
				int n = ((byte[])i).Length;
				// One leading zero byte is dropped from what is written: a 65-byte result starting
				// with 0 gives n = 64 and appends bytes 1 to 64.
				bool o = ((byte[])i)[0] == 0;
				if (o)
				{
					n--;
				}
				// TLS 1.0 and later prefix the bytes with their 16-bit length; SSL 3.0 writes them
				// without one.
				bool q = IsTls10OrLater();
				if (q)
				{
					c.WriteUInt16(n);
				}
				c.AppendRange((byte[])i, ((byte[])(object)i).Length - n, n);
			}
			else
			{
				throw new CodecException(278, "Public Key Encryption only supported with RSA certificates");
			}
		}

		/// <summary>
		/// Works on RemoteCertificate and requires Is() == 1. When IsExportRsaKey is true, the
		/// shared export parameters replace the certificate's own private parameters, and the
		/// result loses at most one leading zero byte.
		/// </summary>
		public byte[] RsaEncryptPremaster(byte[] b)
		{
			NodeBase c = RemoteCertificate;
			bool f = !(((Certificate)c).Is() == 1);
			byte[] i;
			if (f)
			{
				throw new CodecException(278, "Public Key Encryption only supported with RSA certificates");
			}
			System.Security.Cryptography.RSAParameters k = IsExportRsaKey() ? TlsContext.GetExportRsaParameters() : GetRsaPrivateKey((Certificate)c);
			i = StripLeadingZero(CryptoHelper.M((object)k, b, false));
			return (byte[])(object)i;
		}

		public bool VerifySignature(byte[] b, byte[] c)
		{
			bool f = VerifyCertificateSignature(LocalCertificate, b, c);
			return f;
		}

		/// <summary>
		/// For Is() == 1 the check uses the public RSA parameters with the MD5SHA1 name. Otherwise
		/// f is read as BER: after TrimToContent, two content values are read, each loses one
		/// leading zero byte if present, and they are joined for the DSA check with SHA1. For
		/// example, values of 21 and 20 bytes, the first starting with 0, give 40 bytes.
		/// </summary>
		public bool VerifyCertificateSignature(Certificate b, byte[] c, byte[] f)
		{
			object i;
			System.Array k;
			bool n;
			bool o = b.Is() == 1;
			if (o)
			{
				n = CryptoHelper.M((object)GetRsaPublicKey(b), f, c, "MD5SHA1");
			}
			else
			{
				i = new BerCodec(f);
				(i as BerCodec).TrimToContent();
				k = TlsUtilities.ConcatTwo(StripLeadingZero(((BerCodec)i).ReadContentBytes()), StripLeadingZero(((BerCodec)i).ReadContentBytes()));
				n = CryptoHelper.M((object)GetDsaPublicKey(b), (byte[])(object)k, c, "SHA1");
			}
			return n;
		}

		/// <summary>
		/// Runs CryptoHelper.C with the private parameters of RemoteCertificate. The RSA branch
		/// strips one leading zero byte. The DSA branch needs at least 20 bytes: the first 20 and
		/// the rest are written with tag 2, the BER INTEGER tag, inside a sequence.
		/// </summary>
		public byte[] ComputeCertificateHash(byte[] b)
		{
			NodeBase c = RemoteCertificate;
			bool q = ((Certificate)(object)c).Is() == 1;
			byte[] o;
			if (q)
			{
				o = StripLeadingZero(CryptoHelper.C((object)GetRsaPrivateKey((Certificate)(object)c), b, "MD5SHA1"));
			}
			else
			{
				System.Array f = CryptoHelper.C((object)GetDsaPrivateKey((object)c as Certificate), b, "SHA1");
				object i = new byte[20];
				object k = new byte[((object)f as byte[]).Length - ((byte[])i).Length];
				ByteHelper.CopyArray((byte[])(object)f, 0, i as byte[], 0, (i as byte[]).Length);
				ByteHelper.CopyArray((object)f as byte[], ((byte[])i).Length, k as byte[], 0, ((byte[])k).Length);
				object n = new BerCodec();
				((BerCodec)n).BeginSequence();
				((BerCodec)n).WriteTaggedBytes((byte[])i, 2);
				(n as BerCodec).WriteTaggedBytes(k as byte[], 2);
				o = ((BerCodec)n).ToEncodedBytes();
			}
			return (byte[])(object)o;
		}

		/// <summary>
		/// Removes at most one zero byte, so [0, 0, 5] gives [0, 5]. An empty array throws
		/// IndexOutOfRangeException at b[0]. When nothing is removed, the same array is returned.
		/// </summary>
		public static byte[] StripLeadingZero(byte[] b)
		{
			object c;
			bool f = b[0] == 0;
			object i;
			if (f)
			{
				c = new byte[b.Length - 1];
				ByteHelper.CopyArray(b, 1, (byte[])c, 0, ((byte[])c).Length);
				i = (byte[])c;
			}
			else
			{
				i = b;
			}
			return (byte[])i;
		}

		/// <summary>
		/// Throws for a null certificate, and the cast throws InvalidCastException when b.Im() is
		/// not an IStateOutput. Modulus and D are always set; exponent and CRT values only when the
		/// key is also an IFullState, otherwise they stay null.
		/// </summary>
		private System.Security.Cryptography.RSAParameters GetRsaPrivateKey(Certificate b)
		{
			bool f = b == null;
			if (f)
			{
				throw new CodecException(278, "Have no Certificate to get private keys from");
			}
			System.Security.Cryptography.RSAParameters c = default(System.Security.Cryptography.RSAParameters);
			IStateOutput privateKey = (IStateOutput)b.Im();
			c.Modulus = ToUnsignedBytes(privateKey.GetState());
			c.D = ToUnsignedBytes(privateKey.GetOutputState());
			bool i = privateKey is IFullState;
			if (i)
			{
				IFullState fullKey = (IFullState)privateKey;
				c.Exponent = ToUnsignedBytes(fullKey.GetPrimaryState());
				c.P = ToUnsignedBytes(fullKey.GetSecondaryState());
				c.Q = ToUnsignedBytes(fullKey.GetTertiaryState());
				c.DP = ToUnsignedBytes(fullKey.GetBackupState());
				c.DQ = ToUnsignedBytes(fullKey.GetCachedState());
				c.InverseQ = ToUnsignedBytes(fullKey.GetSharedState());
			}
			System.Security.Cryptography.RSAParameters k = c;
			return k;
		}

		/// <summary>
		/// Rejects a null certificate, or one whose Is() is not 1, before checking useExportedKey.
		/// If b.IT() returns null, the result is default parameters with null modulus and exponent.
		/// </summary>
		private System.Security.Cryptography.RSAParameters GetRsaPublicKey(Certificate b)
		{
			bool k = b == null || !(b.Is() == 1);
			System.Security.Cryptography.RSAParameters i;
			if (k)
			{
				throw new CodecException(278, "No RSA Public Key Available");
			}
			k = useExportedKey;
			if (k)
			{
				i = aib.k;
			}
			else
			{
				IStateReader publicKey = (IStateReader)b.IT();
				System.Security.Cryptography.RSAParameters f = default(System.Security.Cryptography.RSAParameters);
				k = !(publicKey == null);
				if (k)
				{
					f.Modulus = ToUnsignedBytes(publicKey.GetState());
					f.Exponent = ToUnsignedBytes(publicKey.GetReaderState());
				}
				i = f;
			}
			return i;
		}

		/// <summary>
		/// X is set only for a non-null private key, and P, G, Q only when its domain states are an
		/// IStateTriple. A null private key leaves every field null instead of throwing.
		/// </summary>
		private System.Security.Cryptography.DSAParameters GetDsaPrivateKey(Certificate b)
		{
			bool n = b == null;
			if (n)
			{
				throw new CodecException(278, "Have no Certificate to get private keys from");
			}
			IRecordChannel privateKey = (IRecordChannel)b.Im();
			System.Security.Cryptography.DSAParameters c = default(System.Security.Cryptography.DSAParameters);
			KeyPairHandle domain = null;
			bool k = privateKey != null;
			if (k)
			{
				c.X = ToUnsignedBytes(privateKey.GetRecordState());
				domain = privateKey.GetStates();
			}
			bool i = domain as IStateTriple != null;
			if (i)
			{
				IStateTriple domainParameters = (IStateTriple)domain;
				c.P = ToUnsignedBytes(domainParameters.GetReadState());
				c.G = ToUnsignedBytes(domainParameters.GetSyncState());
				c.Q = ToUnsignedBytes(domainParameters.GetWriteState());
			}
			System.Security.Cryptography.DSAParameters f = c;
			return f;
		}

		/// <summary>
		/// Requires Is() == 2 and a non-null b.IT(); either failure throws a CodecException. Domain
		/// values are filled only when the states are an IStateTriple.
		/// </summary>
		private System.Security.Cryptography.DSAParameters GetDsaPublicKey(Certificate b)
		{
			object c = null;
			System.Security.Cryptography.DSAParameters i;
			bool f = b != null && b.Is() == 2;
			if (f)
			{
				c = (IDuplexChannel)b.IT();
				bool k = c != null;
				if (k)
				{
					System.Security.Cryptography.DSAParameters dsa = default(System.Security.Cryptography.DSAParameters);
					KeyPairHandle domain = null;
					bool n = c != null;
					if (n)
					{
						dsa.Y = ToUnsignedBytes(((IDuplexChannel)c).GetChannelState());
						domain = ((IDuplexChannel)c).GetStates();
					}
					bool o = domain as IStateTriple != null;
					if (o)
					{
						IStateTriple domainParameters = (IStateTriple)domain;
						dsa.P = ToUnsignedBytes(domainParameters.GetReadState());
						dsa.G = ToUnsignedBytes(domainParameters.GetSyncState());
						dsa.Q = ToUnsignedBytes(domainParameters.GetWriteState());
					}
					i = dsa;
					return i;
				}
			}
			throw new CodecException(278, "No DSA Public Key Available");
		}

		/// <summary>
		/// Null maps to null, so absent key parts stay null in the parameter structs; otherwise the
		/// bytes from l() are rebuilt through a wrapper constructed with 1 and read back with l().
		/// </summary>
		private byte[] ToUnsignedBytes(BigIntegerWrapper b)
		{
			bool f = !(b != null);
			object i;
			if (f)
			{
				i = null;
			}
			else
			{
				i = new BigIntegerWrapper(1, b.l()).l();
			}
			byte[] k = i as byte[];
			return k;
		}

		/// <summary>
		/// A new context acts as client with no renegotiation and no exported key. aib and both
		/// ConnectionState objects are created here because the key setters, CopyFrom and the
		/// routing methods use them without null checks.
		/// </summary>
		public TlsContext()
		{
			aib = new DecryptorTransform.be();
			IsClient = true;
			RenegotiationSupported = false;
			useExportedKey = false;
			ClientSecurityStream = new ConnectionState();
			ServerSecurityStream = new ConnectionState();
		}

		public bool IsClient;

		public bool RenegotiationSupported;

		/// <summary>
		/// Compared with the TlsUtilities version numbers: 768 for SSL 3.0, 769 and above for TLS,
		/// 771 for TLS 1.2.
		/// </summary>
		public short ProtocolVersion;

		public short CipherSuite;

		public byte[] SessionId;

		public byte[] ServerRandom;

		public byte[] MasterSecret;

		public byte[] ClientRandom;

		public Certificate LocalCertificate;

		public Certificate RemoteCertificate;

		/// <summary>
		/// When true, GetRsaPublicKey answers from aib.k; only SetExportedRsaKey and CopyFrom
		/// change it.
		/// </summary>
		private bool useExportedKey;

		/// <summary>
		/// When non-null, GetRsaKeySize takes its answer from here before any certificate.
		/// </summary>
		public DhKeyExchange ServerKeyExchange;

		public ConnectionState ClientSecurityStream;

		public ConnectionState ServerSecurityStream;

		/// <summary>
		/// Shared by all instances and meaningful only once exportKeyCreated is true.
		/// </summary>
		private static System.Security.Cryptography.RSAParameters exportRsaParameters;

		private static object exportKeyLock = new object();

		private static bool exportKeyCreated = false;
	}
}
