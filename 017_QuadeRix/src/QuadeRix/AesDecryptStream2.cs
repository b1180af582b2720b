/*
 * Decrypts an AES-encrypted stream laid out as a salt, a two-byte password check, the ciphertext
 * and a ten-byte authentication footer, with TotalLength covering all of them. The constructor
 * reads the header, derives keys through CryptoSessionKeys and rejects a wrong password before any
 * data is read. Every read goes through FillBuffer, which pulls ciphertext into Buffer, feeds it
 * to the HMAC and then decrypts it in place with the keystream. The last fill also reads the
 * footer and compares it to the HMAC result. Position counts bytes from the start of the header,
 * and that count is what keeps the footer out of the plaintext.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class AesDecryptStream2 : InputStream
	{
		public AesDecryptStream2(InputStream inStr, byte[] mPwd, int mKeyLen, long encSize, CryptoSessionKeys keyParams)
		{
			try
			{
				this.Inner = inStr;
				this.Footer = new byte[10];
				this.Params = new AesKeySettings(mKeyLen);
				this.Salt = new byte[this.Params.GetIvLength()];
				// The salt is as long as the IV length from the key settings, and it must be fully
				// present or an IOException ends construction.
				ReadFully(inStr, this.Salt, this.Params.GetIvLength());
				ReadFully(inStr, this.PasswordCheck, 2);
				keyParams.DeriveKeys(mPwd, this.Salt, this.Params);
				this.Key = keyParams.GetSessionKey();
				this.AuthKey = keyParams.GetSessionIv();
				byte[] x = keyParams.GetMacKey() as byte[];
				// The password is accepted only when the derived check value equals the two header
				// bytes; a mismatch throws ProtocolException 105 before any cipher object exists.
				bool flag = DataCodec.BytesEqual(x, this.PasswordCheck);
				if (!flag)
				{
					throw new ProtocolException(105, "The password is missing or incorrect.");
				}
				this.Aes = new AesCtrKeystream(this.Key);
				this.Hmac = new HmacSha1(this.AuthKey);
				SshClient2.InitializeHash<HashAlgorithm>(this.Hmac, 854, '\u032e');
			}
			catch (CryptographicException)
			{
				throw new ProtocolException(199, "Error creating keys.");
			}
			this.TotalLength = encSize;
			// Position starts past the header, e.g. 16 + 2 = 18 for a 16-byte salt, so Position +
			// 10 == TotalLength marks the first footer byte.
			this.Position = (long)this.Salt.Length + 2L;
		}

		private static void ReadFully(InputStream input, byte[] data, int length)
		{
			// Loops until length bytes are gathered, since one Read may return fewer; a return of
			// zero or less is treated as end of stream.
			for (int offset = 0, read; offset < length; offset += read)
			{
				if ((read = input.Read(data, offset, length - offset)) <= 0)
					throw new System.IO.IOException("Unexpected EOF; AES header not found.");
			}
		}

		private int RoundUp(int value, int mBlockSize)
		{
			// Rounds up to a multiple of mBlockSize, e.g. value 1030 with block 16 gives (1030 +
			// 15) / 16 * 16 = 1040.
			int num = (value + mBlockSize - 1) / mBlockSize * mBlockSize;
			return num;
		}

		private int FillBuffer(int count)
		{
			// Buffer is recycled only once every byte in it has been handed out; otherwise new
			// data is appended after BufferEnd.
			bool flag = this.BufferPos == this.Buffer.Length;
			if (flag)
			{
				this.BufferPos = 0;
				this.BufferEnd = 0;
			}
			int num = this.BufferEnd;
			int num2 = this.BufferEnd - this.BufferPos;
			flag = num2 < count;
			if (flag)
			{
				flag = this.Finished;
				if (flag)
				{
					flag = num2 <= 0;
					if (flag)
					{
						return -1;
					}
					return num2;
				}
				else
				{
					int num3 = 0;
					bool flag2 = false;
					flag = this.BufferEnd < this.Buffer.Length;
					if (flag)
					{
						// A fill reads at least 1024 bytes, or the missing count rounded up to
						// whole cipher blocks, capped by the free space left in Buffer.
						num3 = 1024;
						flag = count > num3 + num2;
						if (flag)
						{
							num3 = this.RoundUp(count - num2, this.Aes.GetBlockSize());
						}
						flag = num3 > this.Buffer.Length - this.BufferEnd;
						if (flag)
						{
							num3 = this.Buffer.Length - this.BufferEnd;
						}
						// If this fill would reach the footer, it is cut to end just before it:
						// with TotalLength 1000, Position 18 and nothing buffered, 18 + 0 + 10 +
						// 1024 >= 1000, so 1000 - 0 - 10 - 18 = 972 bytes are read and this
						// becomes the last fill.
						flag = this.Position + (long)num2 + 10L + (long)num3 >= this.TotalLength;
						if (flag)
						{
							num3 = (int)(this.TotalLength - (long)num2 - 10L - this.Position);
							flag2 = true;
						}
					}
					while (num3 > 0)
					{
						int num4 = this.Inner.Read(this.Buffer, this.BufferEnd, num3);
						flag = num4 == -1;
						if (flag)
						{
							throw new IOException("Unexpected EOF; AES footer not found.");
						}
						num3 -= num4;
						this.BufferEnd += num4;
					}
					int num5 = this.BufferEnd - num;
					flag = flag2;
					if (flag)
					{
						this.Finished = true;
						// On the last fill the decrypt length is rounded up to whole blocks; only
						// bytes up to BufferEnd are ever returned.
						num5 = this.RoundUp(num5, this.Aes.GetBlockSize());
						for (int i = 0; i < 10; i++)
						{
							int num6 = this.Inner.ReadByte();
							flag = num6 == -1;
							if (flag)
							{
								throw new IOException("Unexpected end of AES data: could not read footer.");
							}
							this.Footer[i] = (byte)num6;
						}
					}
					try
					{
						// The HMAC covers the ciphertext, so it must run before
						// ApplyKeystreamRange decrypts the same range in place.
						ProviderCommand.TransformChunk<HashAlgorithm>(this.Hmac, this.Buffer, num, this.BufferEnd - num, this.Buffer, num, 945, 969);
						flag = flag2;
						if (flag)
						{
							// Finishing the hash with an empty block yields the value whose first
							// ten bytes must match the footer.
							MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(this.Hmac, ProviderBase.EmptyBytes, 0, 0, 471, 404);
							byte[] array = CryptoHelper2.GetHashValue(this.Hmac) as byte[];
							for (int i = 0; i < this.Footer.Length; i++)
							{
								flag = this.Footer[i] != array[i];
								if (flag)
								{
									throw new IOException("Authentication code mismatch in AES block.");
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Any failure here, including a footer mismatch, reaches the caller as an
						// IOException carrying the message from ProtocolException.GetMessage.
						throw new IOException(ProtocolException.GetMessage(ex));
					}
					this.Aes.ApplyKeystreamRange(this.Buffer, num, num5);
					num2 = this.BufferEnd - this.BufferPos;
					flag = num2 < count;
					if (flag)
					{
						return num2;
					}
					return count;
				}
			}
			else
			{
				return count;
			}
		}

		public override int ReadByte()
		{
			bool flag = this.FillBuffer(1) == -1;
			int result;
			if (flag)
			{
				result = -1;
			}
			else
			{
				// Even with bytes still buffered, reaching the footer position means end of data.
				flag = this.Position + 10L == this.TotalLength;
				if (flag)
				{
					result = -1;
				}
				else
				{
					this.Position += 1L;
					byte[] buffer = this.Buffer;
					int pos = this.BufferPos;
					this.BufferPos = pos + 1;
					result = (int)buffer[pos];
				}
			}
			return result;
		}

		public override int Read(byte[] u, int offset, int mNum)
		{
			// A zero-length request returns 0 without touching the buffer; -1 signals end of data.
			bool flag = mNum == 0;
			int result;
			if (flag)
			{
				result = 0;
			}
			else
			{
				int num = this.FillBuffer(mNum);
				flag = num == -1;
				if (flag)
				{
					result = -1;
				}
				else
				{
					Array.Copy(this.Buffer, this.BufferPos, u, offset, num);
					this.BufferPos += num;
					this.Position += (long)num;
					result = num;
				}
			}
			return result;
		}

		internal const int FooterLength = 10;

		internal InputStream Inner;

		internal byte[] Salt = null;

		internal byte[] PasswordCheck = new byte[2];

		internal byte[] Key = null;

		internal byte[] AuthKey = null;

		internal AesCtrKeystream Aes = null;

		internal AesKeySettings Params = null;

		internal byte[] Buffer = new byte[16000];

		internal int BufferPos = 0;

		internal int BufferEnd = 0;

		internal bool Finished = false;

		internal long TotalLength = 0L;

		internal long Position = 0L;

		internal byte[] Footer = null;

		internal HmacSha1 Hmac = null;
	}
}
