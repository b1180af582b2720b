using System;
using System.IO;
using System.Security.Cryptography;
namespace QuadeRix
{
	internal sealed class DecryptingStream2 : InputStream
	{
		private SymmetricAlgorithm algorithm = null;
		private ICryptoTransform transform = null;
		private long totalLength = 0L;
		private int bufferLength = 0;
		internal static int[] CounterTable;
		private ReaderBuffer state;
		private int Q;
		private long O;
		private struct ReaderBuffer
		{
			internal byte[] d;
			internal InputStream o;
		}
		public DecryptingStream2(InputStream a, byte[] b, long c)
		{
			this.Q = 0;
			this.O = 0;
			this.state.d = null;
			this.state.o = a;
			this.totalLength = c;
			int ivSize = this.ReadUInt16();
			byte[] iv = new byte[ivSize];
			a.Read(iv, 0, iv.Length);
			int headerSize = this.ReadUInt32();
			// The remaining length counts only ciphertext: 6 bytes of the two size fields plus the
			// IV and the header are subtracted. For example, a 16-byte IV and a 40-byte header
			// remove 62 bytes.
			this.totalLength -= (long)(6 + ivSize + headerSize);
			int format = this.ReadUInt16();
			int algorithmId = this.ReadUInt16();
			int keyBits = this.ReadUInt16();
			int flags = this.ReadUInt16();
			// Only password-based entries are handled, so a clear bit 0 in the flags stops
			// construction before any key work.
			bool passwordRequired = (flags & 1) == 1;
			if (!passwordRequired)
			{
				throw new ProtocolException(702, "Not implemented.");
			}
			int erdSize = this.ReadUInt16();
			byte[] erdData = new byte[erdSize];
			a.Read(erdData, 0, erdData.Length);
			byte[] reserved = new byte[4];
			a.Read(reserved, 0, reserved.Length);
			int verifierSize = this.ReadUInt16();
			byte[] verifierData = new byte[verifierSize];
			a.Read(verifierData, 0, verifierData.Length);
			try
			{
				this.algorithm = CryptoHelper2.CreateSymmetricAlgorithm("aes");
				CryptoHelper2.SetCipherMode(this.algorithm, CipherMode.CBC);
				Sha1HashAlgorithm hash = new Sha1HashAlgorithm();
				SshClient2.InitializeHash<HashAlgorithm>(hash, 190, '\u00C6');
				MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(hash, b, 0, b.Length, 864, 803);
				byte[] passwordHash = (byte[])HashFinalizer.i<HashAlgorithm>(hash, '\u0089', '\u00D9');
				// The key length comes from the header in bits, so 256 bits gives the first 32
				// bytes of the 40-byte derived value.
				byte[] masterKey = (byte[])DataCodec.SliceBytes(this.DeriveKey(passwordHash), 0, keyBits / 8);
				this.transform = CipherRunner.x<SymmetricAlgorithm>(this.algorithm, masterKey, iv, '\u0298', 726);
				// The decrypted random data is hashed with the IV to build the per-file key, so it
				// must be decrypted with the master key first.
				byte[] decryptedErd = this.transform.TransformFinalBlock(erdData, 0, erdData.Length);
				SshClient2.InitializeHash<HashAlgorithm>(hash, 302, '\u0156');
				ProviderCommand.TransformChunk<HashAlgorithm>(hash, iv, 0, iv.Length, iv, 0, 580, 572);
				// The last 16 bytes of the decrypted random data are left out of the file key
				// hash.
				MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(hash, decryptedErd, 0, decryptedErd.Length - 16, 29, 94);
				byte[] fileHash = (byte[])HashFinalizer.i<HashAlgorithm>(hash, '\u0199', '\u01C9');
				byte[] fileKey = (byte[])DataCodec.SliceBytes(this.DeriveKey(fileHash), 0, keyBits / 8);
				// From here on the transform holds the file key, and FillBuffer decrypts the entry
				// data with it.
				this.transform = this.algorithm.CreateDecryptor(fileKey, iv);
				// The verifier is decrypted in place so that the cipher state moves past it before
				// the entry data.
				this.transform.TransformBlock(verifierData, 0, verifierData.Length, verifierData, 0);
			}
			catch (Exception)
			{
				throw new ProtocolException(199, "Error creating keys.");
			}
		}

		/// <summary>
		/// Builds 2 × input length bytes from two SHA-1 digests. The first uses the input XORed
		/// into a 64-byte 0x36 pad and the second uses a 0x5C pad. A 20-byte hash gives 40 bytes.
		/// </summary>
		private byte[] DeriveKey(byte[] a)
		{
			byte[] result = new byte[a.Length * 2];
			try
			{
				byte[] pad = new byte[64];
				for (int i = 0; i < pad.Length; i++)
				{
					pad[i] = (byte)54;
					if (i < a.Length)
					{
						pad[i] ^= a[i];
					}
				}
				Sha1HashAlgorithm hash = new Sha1HashAlgorithm();
				byte[] first = (byte[])HashComputer.C<HashAlgorithm>(hash, pad, 635, 558);
				ArrayUtil.A(first, 0, result, 0, first.Length);
				pad = new byte[64];
				for (int i = 0; i < pad.Length; i++)
				{
					pad[i] = (byte)92;
					if (i < a.Length)
					{
						pad[i] ^= a[i];
					}
				}
				byte[] second = (byte[])HashComputer.C<HashAlgorithm>(hash, pad, 963, 918);
				ArrayUtil.A(second, 0, result, first.Length, second.Length);
			}
			catch (Exception)
			{
				throw new ProtocolException(199, "Error creating keys.");
			}
			return result;
		}

		private int ReadUInt16()
		{
			int value = this.ReadLittleEndian(2);
			return value;
		}

		private int ReadUInt32()
		{
			int value = this.ReadLittleEndian(4);
			return value;
		}

		/// <summary>
		/// Throws on end of stream rather than returning a partial value, because a short header
		/// cannot be parsed.
		/// </summary>
		private int ReadLittleEndian(int a)
		{
			byte[] bytes = new byte[a];
			for (int i = 0; i < a; i++)
			{
				int value = this.state.o.ReadByte();
				if (value == -1)
				{
					throw new IOException("Could not read from underlying input stream.");
				}
				bytes[i] = (byte)value;
			}
			int result = this.DecodeLittleEndian(bytes, 0, a);
			return result;
		}

		/// <summary>
		/// Reads c bytes least significant first. With 4 bytes the result can overflow into a
		/// negative int when the top bit is set.
		/// </summary>
		private int DecodeLittleEndian(byte[] a, int b, int c)
		{
			int value = 0;
			for (int i = c - 1; i >= 0; i--)
			{
				value = (value << 8) + (a[b + i] & 255);
			}
			return value;
		}

		public override int Read(byte[] a, int b, int c)
		{
			int i = 0;
			for (; i < c; i++)
			{
				int value = this.ReadByte();
				if (value == -1)
				{
					break;
				}
				a[b + i] = (byte)value;
			}
			return i;
		}

		public override int ReadByte()
		{
			// Q is the read position inside the decrypted buffer, and reaching bufferLength
			// triggers the next chunk.
			if (this.Q >= this.bufferLength)
			{
				this.Q = 0;
				if (!this.FillBuffer())
				{
					return -1;
				}
			}
			return this.state.d[this.Q++] & 255;
		}

		private bool FillBuffer()
		{
			byte[] chunk = new byte[65536];
			int count = this.state.o.Read(chunk, 0, chunk.Length);
			if (count < 0)
			{
				return false;
			}
			// O counts the ciphertext bytes consumed. Only when it equals totalLength is the final
			// block transformed, so the padding is removed.
			this.O += count;
			if (this.O == this.totalLength)
			{
				try
				{
					this.state.d = this.transform.TransformFinalBlock(chunk, 0, count);
				}
				catch (Exception)
				{
					throw new ProtocolException(199, "Error decrypting data.");
				}
				this.bufferLength = this.state.d.Length;
			}
			else
			{
				// The 16 extra bytes leave room for a block that an earlier call held back.
				this.state.d = new byte[65552];
				try
				{
					// TransformBlock may return fewer bytes than it was given, and the result
					// becomes the valid length of the buffer.
					this.bufferLength = this.transform.TransformBlock(chunk, 0, count, this.state.d, 0);
				}
				catch (Exception)
				{
					throw new ProtocolException(199, "Error decrypting data.");
				}
			}
			return true;
		}
	}
}
