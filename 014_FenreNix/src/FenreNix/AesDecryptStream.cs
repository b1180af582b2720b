/*
 * Decrypts and authenticates an AES counter-mode stream read from an inner ByteSink. The
 * constructor reads the salt and a two-byte password verifier, derives keys through
 * AesKeyDerivation and rejects a wrong password before any data is read. FillBuffer pulls data
 * into one buffer, hands it to the HMAC while still encrypted, then decrypts it in place with
 * AesCtrKeystream. When the data end is reached, the ten-byte footer is checked against the HMAC.
 */
using System;
using FenreNix;

using System.IO;

using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices.ComTypes;	
using nsoftware.Sys.Internal.Public;

namespace FenreNix
{
	sealed class AesDecryptStream : ByteSink
	{
		internal const int AuthCodeLength = 10;

		internal ByteSink InnerStream;
		internal byte[] Salt = null;
		internal byte[] Key = null;
		internal byte[] AuthKey = null;
		internal byte[] PasswordVerifier = new byte[2];

		internal AesCtrKeystream CtrCipher = null;
		internal AesEncryptionStrength KeyInfo = null;

		internal byte[] Footer = null;
		internal byte[] Buffer = new byte[16000];
		/// <summary>
		/// TotalLength covers salt, verifier, data and footer, and Position rises with each byte
		/// handed out, so data ends where Position + 10 == TotalLength.
		/// </summary>
		internal long TotalLength = 0, Position = 0;
		internal int BufferPos = 0, BufferEnd = 0;
		internal bool FinalBlockRead = false;
		internal HmacSha1 Hmac = null;

		public AesDecryptStream(ByteSink input, byte[] password, int strength, long totalLength, AesKeyDerivation keys)
		{
			InnerStream = input;
			try
			{
				this.Footer = new byte[10];
				this.KeyInfo = new AesEncryptionStrength(strength);
				this.Salt = new byte[KeyInfo.GetSaltSize()];

				ReadFully(input, this.Salt, KeyInfo.GetSaltSize());
				ReadFully(input, PasswordVerifier, 2);

				keys.DeriveKeys(password, this.Salt, this.KeyInfo);
				this.Key = keys.GetKey();
				this.AuthKey = keys.GetAuthKey();
				Array a1 = keys.GetVerifier();

				if (!PemConverter.BytesEqual((byte[])a1, this.PasswordVerifier))
					throw new CodecException(105, "The password is missing or incorrect.");

				this.CtrCipher = new AesCtrKeystream(this.Key);
				this.Hmac = new HmacSha1(this.AuthKey);
				PpmdEncoderStream.ResetAlgorithm<System.Security.Cryptography.HashAlgorithm>(this.Hmac, 840, 840);
			}
			catch (System.Security.Cryptography.CryptographicException exc)
			{
				throw new CodecException(199, "Error creating keys.");
			}

			this.TotalLength = totalLength;
			// Header bytes already read count toward Position, e.g. 18 for a 16-byte salt plus the
			// verifier.
			this.Position = this.Salt.Length + 2;
		}

		private int RoundUp(int value, int multiple)
		{
			// Rounds up to the next multiple, e.g. RoundUp(100, 16) = (115 / 16) * 16 = 112.
			int q = ((value + (multiple - 1)) / multiple) * multiple;
			return q;
		}

		private static void ReadFully(ByteSink input, byte[] data, int length)
		{
			// Loops because one Read may return fewer bytes than asked; zero or less before length
			// bytes arrive is an error.
			for (int offset = 0, read; offset < length; offset += read)
			{
				if ((read = input.Read(data, offset, length - offset)) <= 0)
					throw new System.IO.IOException("Unexpected EOF; AES header not found.");
			}
		}

		private int FillBuffer(int count)
		{
			// The buffer is rewound only once consumed to its very end; until then new data is
			// appended after BufferEnd.
			if (this.BufferPos == this.Buffer.Length)
			{
				this.BufferPos = 0;
				this.BufferEnd = 0;
			}

			int start = this.BufferEnd;
			int available = this.BufferEnd - this.BufferPos;

			if (available >= count)
			{
				return count;
			}
			else
			{
				if (this.FinalBlockRead)
				{
					if (available > 0)
					{
						return available;
					}
					else
						return -1;
				}

				int toRead = 0;
				bool isLast = false;
				if (this.BufferEnd < this.Buffer.Length)
				{
					// Reads 1024 bytes, or enough whole blocks for the request, capped by the room
					// left in the buffer.
					toRead = 1024;
					if (count > toRead + available)
						toRead = this.RoundUp(count - available, this.CtrCipher.GetBlockSize());
					if (toRead > this.Buffer.Length - this.BufferEnd)
						toRead = this.Buffer.Length - this.BufferEnd;
					// A chunk that would reach the footer is trimmed to end at the data end: with
					// TotalLength 128, Position 18 and nothing available, toRead becomes 128 - 0 -
					// 10 - 18 = 100 and isLast is set.
					if (this.Position + available + 10 + toRead >= this.TotalLength)
					{
						toRead = (int)(this.TotalLength - available - 10 - this.Position);
						isLast = true;
					}
				}

				while (toRead > 0)
				{
					int c;
					if ((c = this.InnerStream.Read(this.Buffer, this.BufferEnd, toRead)) == -1)
						throw new System.IO.IOException("Unexpected EOF; AES footer not found.");
					toRead -= c; this.BufferEnd += c;
				}

				int length = this.BufferEnd - start;
				if (isLast)
				{
					this.FinalBlockRead = true;
					// Rounded because ProcessBlocks takes only whole blocks: 100 becomes 112,
					// while BufferEnd still limits what is handed out to 100 bytes.
					length = this.RoundUp(length, this.CtrCipher.GetBlockSize());

					for (int m = 0; m < 10; m++)
					{
						int p;
						if ((p = InnerStream.ReadByte()) == -1)
							throw new System.IO.IOException("Unexpected end of AES data: could not read footer.");
						this.Footer[m] = (byte)(long)p;
					}
				}

				try
				{
					// The HMAC gets the bytes while still encrypted, so this must stay ahead of
					// the in-place decryption below.
					BufferedTransform.TransformSegment<System.Security.Cryptography.HashAlgorithm>(this.Hmac, this.Buffer, start, this.BufferEnd - start, this.Buffer, start, '¯', 137);
					if (isLast)
					{
						// After the last chunk the HMAC is finished with a zero-length call, and
						// the first ten bytes of its hash must equal the footer.
						CertificateHelper.HashBlock<System.Security.Cryptography.HashAlgorithm>(this.Hmac, ConnectionBase.emptyBytes, 0, 0, 989, 919);
						Array tHash2 = CryptoHelper.GetHash(this.Hmac);

						for (int m = 0; m < this.Footer.Length; ++m)
							if (this.Footer[m] != ((byte[])tHash2)[m])
								throw new System.IO.IOException("Authentication code mismatch in AES block.");
					}
				}
				catch (Exception exc)
				{
					throw new System.IO.IOException(CodecException.GetMessage(exc));
				}

				this.CtrCipher.ProcessBlocks(this.Buffer, start, length);
				available = this.BufferEnd - this.BufferPos;

				if (available >= count)
					return count;
				else
					return available;
			}
		}

		public override int ReadByte()
		{
			if (this.FillBuffer(1) == -1)
				return -1;
			if (this.Position + AesDecryptStream.AuthCodeLength == this.TotalLength)
				return -1;
			this.Position++;
			return (int)(long)this.Buffer[this.BufferPos++];
		}

		/// <summary>
		/// May return fewer than count bytes, at most what one FillBuffer call leaves available,
		/// and returns -1 rather than 0 at the end.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
				return 0;

			int d = this.FillBuffer(count);
			if (d == -1)
				return -1;

			ByteHelper.CopyArray(this.Buffer, this.BufferPos, buffer, offset, d);
			this.BufferPos += d;
			this.Position += d;
			return d;
		}

		internal static string ReadServerName<T0>(T0 request, char check1, short check2) where T0 : System.Web.HttpWorkerRequest
		{
			return request.GetServerName();
		}

		internal static void SetLastWriteTime<T0>(T0 info, DateTime time, int check1, int check2) where T0 : System.IO.FileSystemInfo
		{
			info.LastWriteTime = time;
		}
	}
}
