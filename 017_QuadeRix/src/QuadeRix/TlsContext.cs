/*
 * Holds per-connection handshake state (role, version, randoms, session id, master secret,
 * certificates and a read/write CryptoContext pair) and derives key material, signatures and RSA
 * operations from it. Version checks choose the derivation. Version 768 uses the MD5-over-SHA1
 * rounds of ComputePrfTls10 and 771 is refused. Every other version uses the split-secret XOR of
 * two PHash streams. IsClient routes each side's key material to the read or write CryptoContext.
 * RSA and DSA parameters are read from certificate key objects on demand, and one process-wide
 * 512-bit RSA key is generated lazily under a lock for the large-key case.
 */
using System;

namespace QuadeRix
{
	internal sealed class TlsContext
	{
		/// <summary>
		/// Lock for the one-time generation of defaultRsaParameters; it is static because that key
		/// is shared by every instance.
		/// </summary>
		private static object syncRoot = new object();

		/// <summary>
		/// Role flag that decides which CryptoContext receives each side's keys and which
		/// certificate supplies public or private parameters.
		/// </summary>
		public bool IsClient;

		public bool ExtendedMaster;

		public short ProtocolVersion;

		public short CipherSuite;

		public byte[]? ClientRandom;

		public byte[]? ServerRandom;

		public byte[]? SessionId;

		public byte[]? MasterSecret;

		public Certificate? LocalCertificate;

		public Certificate? RemoteCertificate;

		/// <summary>
		/// When set, GetPublicRsaParameters returns rsaKeyHolder's parameters instead of reading
		/// the certificate's key.
		/// </summary>
		private bool hasRsaParameters;

		private static bool defaultRsaGenerated;

		public KeyAgreement? Cipher;

		public CryptoContext? ReadCipherState;

		public CryptoContext? WriteCipherState;

		private static System.Security.Cryptography.RSAParameters defaultRsaParameters;

		private GisbRequestHandler.RsaKeyHolder rsaKeyHolder;

		/// <summary>
		/// True only for version 768; this check selects the 4-byte Finished labels and
		/// ComputePrfTls10.
		/// </summary>
		public bool IsTls10() => ProtocolVersion == 768;

		/// <summary>
		/// True for 769 and above; WriteEncryptedPreMaster writes its 2-byte length prefix only
		/// then.
		/// </summary>
		public bool IsTls11OrLater() => ProtocolVersion >= 769;

		public bool IsTls12() => ProtocolVersion == 771;

		public bool IsWriteCipherReady() => WriteCipherState!.IsClosed();

		public bool IsReadCipherReady() => ReadCipherState!.IsClosed();

		/// <summary>
		/// From now on GetPublicRsaParameters returns these parameters for any certificate with key
		/// usage 1; CopyFrom carries them to other contexts.
		/// </summary>
		public void SetRsaParameters(System.Security.Cryptography.RSAParameters a)
		{
			TlsContext d = this;
			System.Security.Cryptography.RSAParameters c = a;
			d.rsaKeyHolder.RsaParameters = c;
			hasRsaParameters = true;
		}

		/// <summary>
		/// Key size in bits, tried in order: the Cipher's own size, then 512 when HasLargeRsaKey
		/// holds, then the certificate modulus bit length, with any exception giving 0.
		/// HasLargeRsaKey dereferences ReadCipherState.Cipher, so it must be set when Cipher is
		/// null.
		/// </summary>
		public int GetKeyLength()
		{
			System.Security.Cryptography.RSAParameters a;
			int d;
			if (Cipher != null)
			{
				d = Cipher!.GetKeySize();
			}
			else if (HasLargeRsaKey())
			{
				d = 512;
			}
			else
			{
				try
				{
					// A client reads public parameters from LocalCertificate and a server reads
					// private parameters from RemoteCertificate; a 1024-bit modulus gives 1024.
					a = IsClient ? GetPublicRsaParameters(LocalCertificate!) : GetPrivateRsaParameters(RemoteCertificate!);
					d = new BigIntegerValue(a.Modulus).BitLength();
				}
				catch (Exception)
				{
					d = 0;
				}
			}

			return d;
		}

		/// <summary>
		/// Applies the client-write material: a client puts it on its WriteCipherState and a server
		/// on its ReadCipherState, so both ends use it for the same direction.
		/// </summary>
		public void UpdateWriteKeys(byte[] a, byte[] c)
		{
			if (IsClient)
			{
				WriteCipherState!.Transform(a, c);
			}
			else
			{
				ReadCipherState!.Transform(a, c);
			}
		}

		/// <summary>
		/// Mirror of UpdateWriteKeys for the server-write material: a client reads with it, a
		/// server writes with it.
		/// </summary>
		public void UpdateReadKeys(byte[] a, byte[] c)
		{
			if (IsClient)
			{
				ReadCipherState!.Transform(a, c);
			}
			else
			{
				WriteCipherState!.Transform(a, c);
			}
		}

		/// <summary>
		/// a always serves the client-to-server direction and c the server-to-client one: a client
		/// writes with a and reads with c, and a server does the reverse.
		/// </summary>
		public void SwapKeys(byte[] a, byte[] c)
		{
			if (IsClient)
			{
				ReadCipherState!.Process(c);
				WriteCipherState!.Process(a);
			}
			else
			{
				ReadCipherState!.Process(a);
				WriteCipherState!.Process(c);
			}
		}

		/// <summary>
		/// a true picks this side's own label and false the peer's; e.g. a server asking for the
		/// peer label gets ClientFinishedLabel at version 769 and the 4-byte ClientLabel at 768.
		/// </summary>
		public byte[] GetFinishedLabel(bool a)
		{
			Array c;
			if (a)
			{
				if (IsTls10())
				{
					c = IsClient ? TlsConstants2.ClientLabel : TlsConstants2.ServerLabel;
				}
				else
				{
					c = IsClient ? TlsConstants2.ClientFinishedLabel : TlsConstants2.ServerFinishedLabel;
				}
			}
			else
			{
				if (IsTls10())
				{
					c = IsClient ? TlsConstants2.ServerLabel : TlsConstants2.ClientLabel;
				}
				else
				{
					c = IsClient ? TlsConstants2.ServerFinishedLabel : TlsConstants2.ClientFinishedLabel;
				}
			}

			return (byte[])c!;
		}

		public CacheEntry2 GetRandomPair() => ((object)new CacheEntry2(ClientRandom, ServerRandom) as CacheEntry2)!;

		/// <summary>
		/// Copies session fields from a but leaves IsClient, Cipher and both CryptoContext objects
		/// as this instance's own; arrays and certificates are shared by reference, so later
		/// changes to their contents show in both contexts.
		/// </summary>
		public void CopyFrom(TlsContext a)
		{
			SessionId = a.SessionId;
			CipherSuite = a.CipherSuite;
			ExtendedMaster = a.ExtendedMaster;
			ServerRandom = a.ServerRandom;
			TlsContext d = this;
			System.Security.Cryptography.RSAParameters c = a.rsaKeyHolder.RsaParameters;
			d.rsaKeyHolder.RsaParameters = c;
			hasRsaParameters = a.hasRsaParameters;
			RemoteCertificate = a.RemoteCertificate;
			LocalCertificate = a.LocalCertificate;
			ProtocolVersion = a.ProtocolVersion;
			MasterSecret = a.MasterSecret;
			ClientRandom = a.ClientRandom;
		}

		/// <summary>
		/// For an export-grade read cipher, the result is true when the remote key is over 512
		/// bits, when there is no remote certificate, or when reading it throws
		/// CryptographicException; a 512-bit key gives false, any non-export cipher gives false and
		/// other exceptions propagate.
		/// </summary>
		public bool HasLargeRsaKey()
		{
			System.Security.Cryptography.RSAParameters a;
			bool d;
			if (ReadCipherState!.Cipher!.IsExportGrade())
			{
				if (RemoteCertificate != null)
				{
					try
					{
						a = GetPrivateRsaParameters(RemoteCertificate!);
						d = new BigIntegerValue(a.Modulus).BitLength() > 512;
					}
					catch (System.Security.Cryptography.CryptographicException)
					{
						d = true;
					}
				}
				else
				{
					d = true;
				}
			}
			else
			{
				d = false;
			}

			return d;
		}

		/// <summary>
		/// Creates the 512-bit RSA key at most once per process; the flag is tested again inside
		/// the lock so two racing first callers do not both generate a key.
		/// </summary>
		public static System.Security.Cryptography.RSAParameters GetDefaultRsaParameters()
		{
			System.Security.Cryptography.AsymmetricAlgorithm a;
			System.Security.Cryptography.RSAParameters c;
			if (!defaultRsaGenerated)
			{
				lock (syncRoot)
				{
					if (!defaultRsaGenerated)
					{
						a = (System.Security.Cryptography.RSA)(object)CryptoHelper2.CreateAsymmetricAlgorithm("RSA");
						CryptoHelper2.SetKeySize(a, 512);
						defaultRsaParameters = RsaKeyExporter.ExportRsaParameters<System.Security.Cryptography.RSA>((a as System.Security.Cryptography.RSA)!, true, 'Ϻ', 960);
						defaultRsaGenerated = true;
					}
				}
			}

			c = defaultRsaParameters;
			return c;
		}

		/// <summary>
		/// Builds the seed as label c followed by d, or d alone when c is empty, and returns f
		/// bytes derived from secret a through ComputePrf.
		/// </summary>
		public byte[] ComputeVerifyData(byte[] a, byte[] c, byte[] d, int f)
		{
			Array m = d;
			if (c.Length > 0)
			{
				m = TlsConstants2.Concat(c, d);
			}

			object r = ComputePrf(a, (m as byte[])!, f);
			return (r as byte[])!;
		}

		/// <summary>
		/// Version 768 goes to ComputePrfTls10 and 771 throws ProtocolException; any other version,
		/// e.g. 769 or 770, goes to ComputePrfTls12.
		/// </summary>
		public byte[] ComputePrf(byte[] a, byte[] c, int d)
		{
			Array f;
			if (IsTls10())
			{
				f = ComputePrfTls10(a, c, d);
			}
			else
			{
				if (IsTls12())
				{
					throw new ProtocolException(278, "TLS 1.2 Not supported yet");
				}

				f = ComputePrfTls12(a, c, d);
			}

			return (byte[])f!;
		}

		/// <summary>
		/// Splits secret a into two halves of ceil(n/2) bytes, which overlap by one byte when n is
		/// odd (n=5: bytes 0–2 and 2–4; n=48: 0–23 and 24–47). Each half keys one PHash stream, one
		/// through HmacMd5Context and one through HmacContext, and the two d-byte streams are XORed
		/// into a d-byte result.
		/// </summary>
		public byte[] ComputePrfTls12(byte[] a, byte[] c, int d)
		{
			int f = a.Length;
			int m = (int)System.Math.Ceiling((double)f / 2.0);
			object r = new byte[m];
			object s = new byte[m];

			Array.Copy(
				sourceArray: a,
				sourceIndex: 0,
				destinationArray: (byte[])r!,
				destinationIndex: 0,
				length: m);

			// The second half starts at n−m so it always ends on the secret's last byte.
			Array.Copy(
				sourceArray: a,
				sourceIndex: f - m,
				destinationArray: (s as byte[])!,
				destinationIndex: 0,
				length: m);

			object t = new HmacMd5Context((byte[])r!);
			object u = new HmacContext((byte[])s!);
			object z = PHash((TlsHmac)t!, c, d);
			Array aa = PHash((u as TlsHmac)!, c, d);
			Array ac = new byte[((byte[])z!).Length];
			int ad = 0;
			while (ad < ((byte[])(object)ac!).Length)
			{
				((ac as byte[])!)[ad] = (byte)((z as byte[])![ad] ^ ((aa as byte[])!)[ad]);
				ad++;
			}

			object ae = (byte[])(object)ac;
			return (byte[])ae!;
		}

		/// <summary>
		/// Round i hashes i copies of a letter byte with secret a and seed c using SHA1, then
		/// hashes a plus that digest with MD5 and appends the MD5 output, truncating the last block
		/// to the bytes still needed; d=48 takes three rounds of 16 bytes.
		/// </summary>
		public byte[] ComputePrfTls10(byte[] a, byte[] c, int d)
		{
			IDisposable f = SocketConnectionBase.CreateHashAlgorithm<string>("MD5", 20, '<');
			IDisposable m = SocketConnectionBase.CreateHashAlgorithm<string>("SHA1", 330, 'Ţ');
			// 65 is 'A'; r and u grow together, so the rounds use "A", "BB", "CCC" and so on.
			byte r = 65;
			object s = new byte[d];
			Array t = new byte[100];
			int u = 1;
			int z = (s as byte[])!.Length;
			int aa = 0;
			// z counts the bytes still needed and aa is the next write offset in the output.
			while (z > 0)
			{
				int ac = 0;
				while (ac < u)
				{
					((byte[])(object)t!)[ac] = r;
					ac++;
				}

				// The SHA1 object is reset each round, and the MD5 object below likewise, so no
				// state leaks from the previous block.
				SshClient2.InitializeHash<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm)(object)m, 679, '˟');
				ProviderCommand.TransformChunk<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm)(object)m, (t as byte[])!, 0, u, (t as byte[])!, 0, 923, 995);
				ProviderCommand.TransformChunk<System.Security.Cryptography.HashAlgorithm>((m as System.Security.Cryptography.HashAlgorithm)!, a, 0, a.Length, a, 0, 85, 45);
				MelmeTro.OpenpgpportOps.AutomationService.TransformData<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm)(object)m, c, 0, c.Length, 340, 279);

				object ad = CryptoHelper2.GetHashValue((m as System.Security.Cryptography.HashAlgorithm)!)!;
				SshClient2.InitializeHash<System.Security.Cryptography.HashAlgorithm>((f as System.Security.Cryptography.HashAlgorithm)!, 911, 'Ϸ');
				ProviderCommand.TransformChunk<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm)(object)f, a, 0, a.Length, a, 0, 450, 442);
				MelmeTro.OpenpgpportOps.AutomationService.TransformData<System.Security.Cryptography.HashAlgorithm>((f as System.Security.Cryptography.HashAlgorithm)!, (ad as byte[])!, 0, (ad as byte[])!.Length, 268, 335);

				object ae = CryptoHelper2.GetHashValue((System.Security.Cryptography.HashAlgorithm)(object)f)!;
				
				Array.Copy(
					sourceArray: (Array)(byte[])ae!,
					sourceIndex: 0,
					destinationArray: (byte[])s!,
					destinationIndex: aa,
					length: Math.Min(((byte[])ae!).Length, z));
				
				// On the last round z may drop below zero, which ends the loop; the Math.Min above
				// has already limited that copy.
				z -= (ae as byte[])!.Length;
				aa += ((byte[])ae!).Length;
				u++;
				r++;
			}

			Array af = (s as byte[])!;
			return (byte[])af!;
		}

		/// <summary>
		/// Expands seed c to d bytes. s is laid out as [chain value | c]: each round passes m (c at
		/// first, then the previous chain value) to HashComputer.C with a, writes the result to s's
		/// front, and takes an output block from C over all of s. r, a's hash size in bytes,
		/// reserves exactly one chain value.
		/// </summary>
		public byte[] PHash(TlsHmac a, byte[] c, int d)
		{
			object f = new byte[d];
			Array m = c;
			int r = PgpHashProcessorBase.GetHashSize<System.Security.Cryptography.HashAlgorithm>(a, 802, 793) / 8;
			Array s = new byte[r + c.Length];

			Array.Copy(
				sourceArray: (Array)c!,
				sourceIndex: 0,
				destinationArray: (s as byte[])!,
				destinationIndex: r,
				length: c.Length);
			
			int t = d;
			int u = 0;
			while (t > 0)
			{
				object z = (byte[])SinkBase.CloneObject<Array>(HashComputer.C<System.Security.Cryptography.HashAlgorithm>(a, (m as byte[])!, 347, 270), 160, '\u00AD');

				Array.Copy(
					sourceArray: (Array)(byte[])z,
					sourceIndex: 0,
					destinationArray: (byte[])(object)s!,
					destinationIndex: 0,
					length: ((byte[])z!).Length);

				Array aa = (byte[])SinkBase.CloneObject<Array>(HashComputer.C<System.Security.Cryptography.HashAlgorithm>(a, (byte[])(object)s!, 122, 47), 356, 'ũ');
				// Only the bytes still needed are taken, e.g. d=12 with 16-byte blocks finishes in
				// one round using 12 bytes.
				int ac = MathHelper.ComputeMinimum(((aa as byte[])!).Length, t, 806, 800);

				Array.Copy(
					sourceArray: (aa as byte[])!,
					sourceIndex: 0,
					destinationArray: (byte[])f!,
					destinationIndex: u,
					length: ac);

				u += ac;
				t -= ac;
				m = (byte[])z;
			}

			object ad = f as byte[];
			return (byte[])ad!;
		}

		public void WriteEncryptedPreMaster(byte[] a, PacketBuffer3 c)
		{
			NodeBase2 d = LocalCertificate!;
			Array? f = null;
			if (((Certificate)(object)d!).GetKeyUsage() == 1)
			{
				f = CryptoHelper2.EncryptWithPublicKey((object)GetPublicRsaParameters((Certificate)(object)d), a);
				int m = ((byte[])(object)f!).Length;
				// A leading zero in the encrypted result is dropped by writing one byte fewer
				// starting at offset 1, so a 129-byte result beginning with 0 is written as 128
				// bytes.
				if (((byte[])(object)f!)[0] == 0)
				{
					m--;
				}

				// With version 768 the encrypted bytes follow with no length prefix.
				if (IsTls11OrLater())
				{
					c.WriteUInt16(m);
				}

				c.WriteSegment((f as byte[])!, ((byte[])f!).Length - m, m);
			}
			else
			{
				throw new ProtocolException(278, "Public Key Encryption only supported with RSA certificates");
			}
		}

		/// <summary>
		/// Decrypts a with RemoteCertificate's RSA private parameters, or with the shared default
		/// key when HasLargeRsaKey holds, and drops one leading zero from the result; key usage
		/// other than 1 throws ProtocolException.
		/// </summary>
		public byte[] EncryptWithPublicKey(byte[] a)
		{
			NodeBase2 c = RemoteCertificate!;
			System.Security.Cryptography.RSAParameters d;
			Array f;
			if (((Certificate)(object)c!).GetKeyUsage() == 1)
			{
				d = HasLargeRsaKey() ? GetDefaultRsaParameters() : GetPrivateRsaParameters((c as Certificate)!);
				f = StripLeadingZero(CryptoHelper2.DecryptWithPrivateKey((object)d, a, false));
			}
			else
			{
				throw new ProtocolException(278, "Public Key Encryption only supported with RSA certificates");
			}

			return (f as byte[])!;
		}

		/// <summary>
		/// Checks signature c over data a against LocalCertificate's key.
		/// </summary>
		public bool VerifySignature(byte[] a, byte[] c)
		{
			bool d = VerifyRsaSignature(LocalCertificate!, a, c);
			return d;
		}

		/// <summary>
		/// c is the signed data and d the signature. With key usage 1 the RSA check uses the
		/// combined MD5SHA1 name. Otherwise d is read as a BER structure of two values; each is
		/// stripped of a sign zero and padded to 20 bytes, and the 40-byte joined result is checked
		/// as a SHA1 DSA signature.
		/// </summary>
		public bool VerifyRsaSignature(Certificate a, byte[] c, byte[] d)
		{
			object f;
			object m;
			bool r;
			if (a.GetKeyUsage() == 1)
			{
				r = CryptoHelper2.VerifyData((object)GetPublicRsaParameters(a), d, c, "MD5SHA1");
			}
			else
			{
				f = new BerCodec2(d!);
				(f as BerCodec2)!.Trim();
				// The two ReadRawValue calls read in order, so the first encoded value becomes the
				// first 20 bytes.
				m = TlsConstants2.Concat(DsaAlgorithm.Pad(StripLeadingZero((f as BerCodec2)!.ReadRawValue()!), 20), DsaAlgorithm.Pad(StripLeadingZero(((BerCodec2)(object)f!).ReadRawValue()!), 20));
				r = CryptoHelper2.VerifyData((object)GetPublicDsaParameters(a), (m as byte[])!, c, "SHA1");
			}

			return r;
		}

		/// <summary>
		/// Signs a with RemoteCertificate's private key. The RSA output is returned as is; the DSA
		/// output is split into its first 20 bytes and the rest, then re-encoded as a BER sequence
		/// of two INTEGER (tag 2) fields.
		/// </summary>
		public byte[] SignData(byte[] a)
		{
			NodeBase2 c = RemoteCertificate!;
			object d;
			Array f;
			Array m;
			object r;
			object s;
			if (((Certificate)(object)c!).GetKeyUsage() == 1)
			{
				s = CryptoHelper2.SignData((object)GetPrivateRsaParameters((c as Certificate)!), a, "MD5SHA1")!;
			}
			else
			{
				d = CryptoHelper2.SignData((object)GetPrivateDsaParameters((c as Certificate)!), a, "SHA1");
				f = new byte[20];
				m = new byte[((byte[])(object)d!).Length - ((byte[])(object)f!).Length];

				Array.Copy(
					sourceArray: (byte[])(object)d,
					sourceIndex: 0,
					destinationArray: (byte[])(object)f!,
					destinationIndex: 0,
					length: ((byte[])(object)f).Length);

				Array.Copy(
					sourceArray: (d as byte[])!,
					sourceIndex: ((byte[])(object)f!).Length,
					destinationArray: (byte[])m!,
					destinationIndex: 0,
					length: ((byte[])m!).Length);

				r = new BerCodec2();
				(r as BerCodec2)!.BeginSequence();
				((BerCodec2)r!).WriteBytesWithTag((f as byte[])!, 2);
				(r as BerCodec2)!.WriteBytesWithTag((m as byte[])!, 2);
				s = (r as BerCodec2)!.BuildEncodedValue()!;
			}

			return (byte[])s!;
		}

		/// <summary>
		/// Removes at most one leading zero byte, e.g. [0,0,5] gives [0,5]; an empty array throws
		/// IndexOutOfRangeException at a[0].
		/// </summary>
		public static byte[] StripLeadingZero(byte[] a)
		{
			object c;
			Array d;
			if (a[0] == 0)
			{
				c = new byte[a.Length - 1];

				Array.Copy(
					sourceArray: a,
					sourceIndex: 1,
					destinationArray: (byte[])c!,
					destinationIndex: 0,
					length: (c as byte[])!.Length);

				d = (byte[])c;
			}
			else
			{
				d = a;
			}

			return (d as byte[])!;
		}

		/// <summary>
		/// Fills the modulus and one exponent from the certificate's key info, and the remaining
		/// private and CRT fields only when the key info is an IEntryBuilder, otherwise they stay
		/// null; a null certificate throws ProtocolException.
		/// </summary>
		private System.Security.Cryptography.RSAParameters GetPrivateRsaParameters(Certificate a)
		{
			System.Security.Cryptography.RSAParameters c;
			IEntryNamer? d;
			IEntryBytes f;
			System.Security.Cryptography.RSAParameters m;
			if (a != null)
			{
				c = default(System.Security.Cryptography.RSAParameters);
				d = (IEntryReader)(object)a.GetKeyInfo();
				c.Modulus = ToUnsignedBytes(((IEntryReader)(object)d!).GetModulus()!);
				c.D = ToUnsignedBytes(((d as IEntryReader)!).GetPublicExponent()!);

				if ((d as IEntryReader)! is IEntryBuilder)
				{
					f = (IEntryBuilder)(object)(d as IEntryReader)!;
					c.Exponent = ToUnsignedBytes(((IEntryBuilder)(object)f!).GetPrivateExponent()!);
					c.P = ToUnsignedBytes(((f as IEntryBuilder)!).GetPrimeP()!);
					c.Q = ToUnsignedBytes(((IEntryBuilder)(object)f!).GetPrimeQ()!);
					c.DP = ToUnsignedBytes(((IEntryBuilder)(object)f!).GetPrimeExponentP()!);
					c.DQ = ToUnsignedBytes(((IEntryBuilder)(object)f!).GetPrimeExponentQ()!);
					c.InverseQ = ToUnsignedBytes(((f as IEntryBuilder)!).GetCrtCoefficient()!);
				}

				m = c;
				return m;
			}

			throw new ProtocolException(278, "Have no Certificate to get private keys from");
		}

		/// <summary>
		/// Requires key usage 1, and parameters held through SetRsaParameters take precedence over
		/// the certificate; a certificate without key algorithm info yields empty parameters rather
		/// than an error.
		/// </summary>
		private System.Security.Cryptography.RSAParameters GetPublicRsaParameters(Certificate a)
		{
			object c;
			System.Security.Cryptography.RSAParameters d, f;
			if (a != null && ((Certificate)(object)a!).GetKeyUsage() == 1)
			{
				if (hasRsaParameters)
				{
					f = rsaKeyHolder.RsaParameters;
				}
				else
				{
					c = (IEntryAccessor)(object)a.GetKeyAlgorithmInfo();
					d = default(System.Security.Cryptography.RSAParameters);

					if ((IEntryAccessor)c != null)
					{
						d.Modulus = ToUnsignedBytes(((IEntryAccessor)(object)c!).GetModulus()!);
						d.Exponent = ToUnsignedBytes(((IEntryAccessor)(object)c!).GetPublicExponent()!);
					}

					f = d;
				}

				return f;
			}

			throw new ProtocolException(278, "No RSA Public Key Available");
		}

		/// <summary>
		/// Sets X only when the key info is an IEntryLoader, and P, G and Q only when its
		/// parameters are an IEntryGroup; any missing part is left null.
		/// </summary>
		private System.Security.Cryptography.DSAParameters GetPrivateDsaParameters(Certificate a)
		{
			IEntrySource? c;
			System.Security.Cryptography.DSAParameters d;
			object? f;
			System.Security.Cryptography.DSAParameters m;
			if (a != null)
			{
				c = (IEntryLoader)(object)a.GetKeyInfo();
				d = default(System.Security.Cryptography.DSAParameters);
				f = null;

				if (c! as IEntryLoader != null)
				{
					d.X = ToUnsignedBytes(((IEntryLoader)(object)c!).GetPrivateValue()!);
					f = ((c as IEntryLoader)!).GetParameters()!;
				}

				if (f! as IEntryGroup != null)
				{
					d.P = ToUnsignedBytes(((IEntryGroup)f!).GetPrimeP()!);
					d.G = ToUnsignedBytes((f as IEntryGroup)!.GetGeneratorG()!);
					d.Q = ToUnsignedBytes((f as IEntryGroup)!.GetSubprimeQ()!);
				}

				m = d;
				return m;
			}

			throw new ProtocolException(278, "Have no Certificate to get private keys from");
		}

		/// <summary>
		/// Requires key usage 2 and non-null key algorithm info, otherwise it throws
		/// ProtocolException; Y and the P, G, Q group are filled the same way as in the private
		/// variant.
		/// </summary>
		private System.Security.Cryptography.DSAParameters GetPublicDsaParameters(Certificate a)
		{
			IEntrySource? c;
			System.Security.Cryptography.DSAParameters d;
			object? f;
			System.Security.Cryptography.DSAParameters m;
			if (a != null && ((Certificate)(object)a!).GetKeyUsage() == 2)
			{
				c = (IEntryUpdater)(object)a.GetKeyAlgorithmInfo();
				if ((IEntryUpdater)(object)c! != null)
				{
					d = default(System.Security.Cryptography.DSAParameters);
					f = null;

					if ((IEntryUpdater)(object)(c as IEntryUpdater)! != null)
					{
						d.Y = ToUnsignedBytes(((IEntryUpdater)(object)c!).GetPublicValue()!);
						f = ((c as IEntryUpdater)!).GetParameters()!;
					}

					if (f! as IEntryGroup != null)
					{
						d.P = ToUnsignedBytes(((IEntryGroup)f!).GetPrimeP()!);
						d.G = ToUnsignedBytes((f as IEntryGroup)!.GetGeneratorG()!);
						d.Q = ToUnsignedBytes(((IEntryGroup)f!).GetSubprimeQ()!);
					}

					m = d;
					return m;
				}
			}

			throw new ProtocolException(278, "No DSA Public Key Available");
		}

		/// <summary>
		/// Rebuilds the value with sign 1 from a's bytes and returns that value's bytes; null
		/// yields null, so an absent key part leaves its parameter field null.
		/// </summary>
		private byte[] ToUnsignedBytes(BigIntegerValue a)
		{
			object c;
			if (a == null)
			{
				c = null!;
			}
			else
			{
				c = new BigIntegerValue(1, a!.ToByteArray()).ToByteArray();
			}

			return (c as byte[])!;
		}

		/// <summary>
		/// New contexts start as client, with no held RSA parameters and with fresh read and write
		/// CryptoContext objects, which the key methods dereference without null checks.
		/// </summary>
		public TlsContext()
		{
			rsaKeyHolder = new GisbRequestHandler.RsaKeyHolder();
			IsClient = true;
			ExtendedMaster = false;
			hasRsaParameters = false;
			ReadCipherState = new CryptoContext();
			WriteCipherState = new CryptoContext();
		}
	}
}
