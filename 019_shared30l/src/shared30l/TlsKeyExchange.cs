using System;
using System.Security.Cryptography;
using MelmeTro.FileOps;
using shared30l;

namespace shared30l
{
	internal sealed class TlsKeyExchange
	{
		public bool IsSsl3()
		{
			return this.ProtocolVersion == 768;
		}

		public bool IsTls11OrLater()
		{
			return this.ProtocolVersion >= 769;
		}

		public bool IsTls12()
		{
			return this.ProtocolVersion == 771;
		}

		public bool IsReadCipherReady()
		{
			return this.ReadCipher.IsReady();
		}

		public bool IsWriteCipherReady()
		{
			return this.WriteCipher.IsReady();
		}

		public void SetPublicKey(RSAParameters parameters)
		{
			this.publicKeyOverride = parameters;
			this.hasPublicKeyOverride = true;
		}

		public int GetKeySize()
		{
			if (this.KeyExchange != null)
			{
				return this.KeyExchange.GetKeyBits();
			}
			if (this.NeedsEphemeralKey())
			{
				return 512;
			}
			RSAParameters parameters;
			try
			{
				parameters = (this.IsClient ? this.GetRsaPublicParameters(this.LocalCertificate) : this.GetRsaPrivateParameters(this.PeerCertificate));
				return new BigNumber(parameters.Modulus).a();
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public void ApplyClientMac(byte[] first, byte[] second)
		{
			if (this.IsClient)
			{
				this.ReadCipher.WriteSigned(first, second);
				return;
			}
			this.WriteCipher.WriteSigned(first, second);
		}

		public void ApplyServerMac(byte[] first, byte[] second)
		{
			if (this.IsClient)
			{
				this.WriteCipher.WriteSigned(first, second);
				return;
			}
			this.ReadCipher.WriteSigned(first, second);
		}

		public void SetKeyMaterial(byte[] first, byte[] second)
		{
			if (this.IsClient)
			{
				this.WriteCipher.WriteBody(second);
				this.ReadCipher.WriteBody(first);
				return;
			}
			this.WriteCipher.WriteBody(first);
			this.ReadCipher.WriteBody(second);
		}

		public byte[] SelectLabel(bool outgoing)
		{
			if (outgoing)
			{
				if (this.IsSsl3())
				{
					return (!this.IsClient) ? TlsConstants.ServerLabel : TlsConstants.ClientLabel;
				}
				return (!this.IsClient) ? TlsConstants.ServerFinishedLabel : TlsConstants.ClientFinishedLabel;
			}
			else
			{
				if (this.IsSsl3())
				{
					return (!this.IsClient) ? TlsConstants.ClientLabel : TlsConstants.ServerLabel;
				}
				return (!this.IsClient) ? TlsConstants.ClientFinishedLabel : TlsConstants.ServerFinishedLabel;
			}
		}

		public CacheEntry CreateRandomPair()
		{
			return new CacheEntry(this.ClientRandom, this.ServerRandom);
		}

		public void CopyFrom(TlsKeyExchange other)
		{
			this.SessionId = other.SessionId;
			this.CipherSuite = other.CipherSuite;
			this.IsServer = other.IsServer;
			this.ServerRandom = other.ServerRandom;
			this.publicKeyOverride = other.publicKeyOverride;
			this.hasPublicKeyOverride = other.hasPublicKeyOverride;
			this.PeerCertificate = other.PeerCertificate;
			this.LocalCertificate = other.LocalCertificate;
			this.ProtocolVersion = other.ProtocolVersion;
			this.MasterSecret = other.MasterSecret;
			this.ClientRandom = other.ClientRandom;
		}

		public bool NeedsEphemeralKey()
		{
			if (!this.WriteCipher.Body.rT())
			{
				return false;
			}
			if (this.PeerCertificate == null)
			{
				return true;
			}
			RSAParameters rsaparameters;
			try
			{
				rsaparameters = this.GetRsaPrivateParameters(this.PeerCertificate);
				return new BigNumber(rsaparameters.Modulus).a() > 512;
			}
			catch (CryptographicException)
			{
				return true;
			}
		}

		public static RSAParameters GenerateEphemeralRsa()
		{
			if (!TlsKeyExchange.ephemeralRsaCreated)
			{
				object obj = TlsKeyExchange.ephemeralRsaLock;
				lock (obj)
				{
					if (!TlsKeyExchange.ephemeralRsaCreated)
					{
						RSA rsa = (RSA)BufferFiller.f("RSA");
						BufferFiller.T(rsa, 512);
						TlsKeyExchange.ephemeralRsaKey = Delete.ExportRsaParameters(rsa, true, 17, 62);
						TlsKeyExchange.ephemeralRsaCreated = true;
					}
				}
			}
			return TlsKeyExchange.ephemeralRsaKey;
		}

		public byte[] DeriveKeyBlock(byte[] secret, byte[] label, byte[] seed, int length)
		{
			byte[] input = seed;
			if (label.Length > 0)
			{
				input = TlsConstants.ConcatTwo(label, seed);
			}
			return this.Prf(secret, input, length);
		}

		public byte[] Prf(byte[] secret, byte[] seed, int length)
		{
			byte[] result;
			if (this.IsSsl3())
			{
				result = this.Ssl3Prf(secret, seed, length);
			}
			else if (this.IsTls12())
			{
				throw new ServiceException(278, "TLS 1.2 Not supported yet");
			}
			else
			{
				result = this.TlsPrf(secret, seed, length);
			}
			return result;
		}

		public byte[] TlsPrf(byte[] secret, byte[] seed, int length)
		{
			int secretLength = secret.Length;
			int halfLength = (int)RsaKeyBase.RoundUp((double)secretLength / 2.0, 470, 501);
			byte[] firstHalf = new byte[halfLength];
			byte[] secondHalf = new byte[halfLength];
			BufferCopier.c(secret, 0, firstHalf, 0, halfLength);
			BufferCopier.c(secret, secretLength - halfLength, secondHalf, 0, halfLength);
			IMac md5Mac = new HmacMd5Func(firstHalf);
			IMac sha1Mac = new HmacSha1Func(secondHalf);
			byte[] md5Output = this.PHash(md5Mac, seed, length);
			byte[] sha1Output = this.PHash(sha1Mac, seed, length);
			byte[] output = new byte[md5Output.Length];
			for (int i = 0; i < output.Length; i++)
			{
				output[i] = (byte)(md5Output[i] ^ sha1Output[i]);
			}
			return output;
		}

		public byte[] Ssl3Prf(byte[] secret, byte[] seed, int length)
		{
			HashAlgorithm md5 = HashAlgorithmEncoder.CreateHashAlgorithm("MD5", 814, 882);
			HashAlgorithm sha1 = HashAlgorithmEncoder.CreateHashAlgorithm("SHA1", 387, 479);
			byte salt = 65;
			byte[] output = new byte[length];
			byte[] padding = new byte[100];
			int iteration = 1;
			int remaining = output.Length;
			int offset = 0;
			while (remaining > 0)
			{
				for (int i = 0; i < iteration; i++)
				{
					padding[i] = salt;
				}
				sha1.Initialize();
				DotStuffedFileReader.TransformBlock(sha1, padding, 0, iteration, padding, 0, 269, 259);
				DotStuffedFileReader.TransformBlock(sha1, secret, 0, secret.Length, secret, 0, 48, 62);
				sha1.TransformFinalBlock(seed, 0, seed.Length);
				byte[] sha1Hash = BufferFiller.o(sha1);
				md5.Initialize();
				DotStuffedFileReader.TransformBlock(md5, secret, 0, secret.Length, secret, 0, 25, 23);
				md5.TransformFinalBlock(sha1Hash, 0, sha1Hash.Length);
				byte[] md5Hash = BufferFiller.o(md5);
				BufferCopier.c(md5Hash, 0, output, offset, Math.Min(md5Hash.Length, remaining));
				remaining -= md5Hash.Length;
				offset += md5Hash.Length;
				iteration++;
				salt += 1;
			}
			return output;
		}

		public byte[] PHash(IMac mac, byte[] seed, int length)
		{
			byte[] output = new byte[length];
			byte[] previous = seed;
			int hashSize = RsaCipher.GetHashSize(mac, 797, 825) / 8;
			byte[] buffer = new byte[hashSize + seed.Length];
			BufferCopier.c(seed, 0, buffer, hashSize, seed.Length);
			int remaining = length;
			while (remaining > 0)
			{
				byte[] next = (byte[])CryptoParameters.CloneArray(DotStuffedFileReader.ComputeHash(mac, previous, 953, 951), 882, 877);
				BufferCopier.c(next, 0, buffer, 0, next.Length);
				byte[] block = (byte[])CryptoParameters.CloneArray(DotStuffedFileReader.ComputeHash(mac, buffer, 1020, 1010), 458, 469);
				int count = CryptoParameters.GetMinimum(block.Length, remaining, 722, 717);
				BufferCopier.c(block, 0, output, output.Length - remaining, count);
				remaining -= count;
				previous = next;
			}
			return output;
		}

		public void EncryptPreMaster(byte[] preMaster, Packet packet)
		{
			Certificate certificate = this.LocalCertificate;
			byte[] encrypted = null;
			int count;
			if (certificate.GetKeyUsage() == 1)
			{
				encrypted = BufferFiller.x(this.GetRsaPublicParameters(certificate), preMaster);
				count = encrypted.Length;
				if (encrypted[0] == 0)
				{
					count--;
				}
				if (this.IsTls11OrLater())
				{
					packet.WriteInt16(count);
				}
				packet.WriteRange(encrypted, encrypted.Length - count, count);
				return;
			}
			throw new ServiceException(278, "Public Key Encryption only supported with RSA certificates");
		}

		public byte[] DecryptPreMaster(byte[] data)
		{
			Certificate certificate = this.PeerCertificate;
			if (certificate.GetKeyUsage() == 1)
			{
				return TlsKeyExchange.StripLeadingZero(BufferFiller.n(this.NeedsEphemeralKey() ? TlsKeyExchange.GenerateEphemeralRsa() : this.GetRsaPrivateParameters(certificate), data, false));
			}
			throw new ServiceException(278, "Public Key Encryption only supported with RSA certificates");
		}

		public bool VerifySignature(byte[] data, byte[] signature)
		{
			return this.VerifyCertificateSignature(this.LocalCertificate, data, signature);
		}

		public bool VerifyCertificateSignature(Certificate certificate, byte[] data, byte[] signature)
		{
			if (certificate.GetKeyUsage() == 1)
			{
				return BufferFiller.K(this.GetRsaPublicParameters(certificate), signature, data, "MD5SHA1");
			}
			AsnStream stream = new AsnStream(signature);
			stream.TrimToContent();
			byte[] key = TlsConstants.ConcatTwo(TlsKeyExchange.StripLeadingZero(stream.ReadContentBytes()), TlsKeyExchange.StripLeadingZero(stream.ReadContentBytes()));
			return BufferFiller.K(this.GetDsaPublicParameters(certificate), key, data, "SHA1");
		}

		public byte[] SignCertificateData(byte[] data)
		{
			Certificate certificate = this.PeerCertificate;
			if (certificate.GetKeyUsage() == 1)
			{
				return TlsKeyExchange.StripLeadingZero(BufferFiller.M(this.GetRsaPrivateParameters(certificate), data, "MD5SHA1"));
			}
			byte[] signature = BufferFiller.M(this.GetDsaPrivateParameters(certificate), data, "SHA1");
			byte[] first = new byte[20];
			byte[] second = new byte[signature.Length - first.Length];
			BufferCopier.c(signature, 0, first, 0, first.Length);
			BufferCopier.c(signature, first.Length, second, 0, second.Length);
			AsnStream stream = new AsnStream();
			stream.SetSequenceTag();
			stream.WriteRawBytes(first, 2);
			stream.WriteRawBytes(second, 2);
			return stream.BuildBytes();
		}

		public static byte[] StripLeadingZero(byte[] value)
		{
			if (value[0] == 0)
			{
				byte[] result = new byte[value.Length - 1];
				BufferCopier.c(value, 1, result, 0, result.Length);
				return result;
			}
			return value;
		}

		private RSAParameters GetRsaPrivateParameters(Certificate certificate)
		{
			if (certificate == null)
			{
				throw new ServiceException(278, "Have no Certificate to get private keys from");
			}
			RSAParameters result = default(RSAParameters);
			IChunkSource privateKey = (IChunkSource)certificate.GetPrivateKey();
			result.Modulus = this.ToUnsignedBytes(privateKey.GetHeader());
			result.D = this.ToUnsignedBytes(privateKey.GetChunk());
			if (privateKey is ISegmentSource)
			{
				ISegmentSource fullKey = (ISegmentSource)privateKey;
				result.Exponent = this.ToUnsignedBytes(fullKey.GetHead());
				result.P = this.ToUnsignedBytes(fullKey.GetBody());
				result.Q = this.ToUnsignedBytes(fullKey.GetTail());
				result.DP = this.ToUnsignedBytes(fullKey.GetMeta());
				result.DQ = this.ToUnsignedBytes(fullKey.GetIndex());
				result.InverseQ = this.ToUnsignedBytes(fullKey.GetSpan());
			}
			return result;
		}

		private RSAParameters GetRsaPublicParameters(Certificate certificate)
		{
			if (certificate != null && certificate.GetKeyUsage() == 1)
			{
				if (this.hasPublicKeyOverride)
				{
					return this.publicKeyOverride;
				}
				IPayloadSource publicKey = (IPayloadSource)certificate.GetPublicKey();
				RSAParameters result = default(RSAParameters);
				if (publicKey != null)
				{
					result.Modulus = this.ToUnsignedBytes(publicKey.GetHeader());
					result.Exponent = this.ToUnsignedBytes(publicKey.GetPayload());
				}
				return result;
			}
			else
			{
				throw new ServiceException(278, "No RSA Public Key Available");
			}
		}

		private DSAParameters GetDsaPrivateParameters(Certificate certificate)
		{
			if (certificate == null)
			{
				throw new ServiceException(278, "Have no Certificate to get private keys from");
			}
			IReadableSource privateKey = (IReadableSource)certificate.GetPrivateKey();
			DSAParameters result = default(DSAParameters);
			IBlockSet blocks = null;
			if (privateKey != null)
			{
				result.X = this.ToUnsignedBytes(privateKey.GetSource());
				blocks = privateKey.GetBlocks();
			}
			if (blocks != null)
			{
				result.P = this.ToUnsignedBytes(blocks.GetFirstBlock());
				result.G = this.ToUnsignedBytes(blocks.GetLastBlock());
				result.Q = this.ToUnsignedBytes(blocks.GetMiddleBlock());
			}
			return result;
		}

		private DSAParameters GetDsaPublicParameters(Certificate certificate)
		{
			if (certificate == null || certificate.GetKeyUsage() != 2)
			{
				throw new ServiceException(278, "No DSA Public Key Available");
			}
			IAsyncSource publicKey = (IAsyncSource)certificate.GetPublicKey();
			if (publicKey != null)
			{
				DSAParameters result = default(DSAParameters);
				IBlockSet blocks = null;
				if (publicKey != null)
				{
					result.Y = this.ToUnsignedBytes(publicKey.GetReader());
					blocks = publicKey.GetBlocks();
				}
				if (blocks != null)
				{
					result.P = this.ToUnsignedBytes(blocks.GetFirstBlock());
					result.G = this.ToUnsignedBytes(blocks.GetLastBlock());
					result.Q = this.ToUnsignedBytes(blocks.GetMiddleBlock());
				}
				return result;
			}
			throw new ServiceException(278, "No DSA Public Key Available");
		}

		private byte[] ToUnsignedBytes(BigNumber value)
		{
			if (value == null)
			{
				return null;
			}
			return new BigNumber(1, value.I()).I();
		}

		public short ProtocolVersion;

		public short CipherSuite;

		public byte[] ClientRandom;

		public byte[] ServerRandom;

		public byte[] SessionId;

		public byte[] MasterSecret;

		public Certificate LocalCertificate;

		public Certificate PeerCertificate;

		private RSAParameters publicKeyOverride;

		public DiffieHellmanExchange KeyExchange;

		private static RSAParameters ephemeralRsaKey;

		public bool IsClient = true;

		public bool IsServer = false;

		private bool hasPublicKeyOverride = false;

		public Envelope WriteCipher = new Envelope();

		public Envelope ReadCipher = new Envelope();

		private static object ephemeralRsaLock = new object();

		private static bool ephemeralRsaCreated = false;
	}
}
