/*
 * Encrypts data written to it and passes the result to an underlying stream, then appends a
 * 10-byte authentication trailer. The constructor derives cipher and hash state from a
 * key-material object and writes two header arrays at once. Write sends data in 16-byte blocks
 * through a counter cipher and a keyed hash, and buffers any tail in BlockBuffer. CompleteOutput
 * is reached through FinishWriting or GetBaseStream. It flushes the tail, closes the hash and sets
 * Finished, after which Write and FinishWriting throw.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace EltaFen
{
	internal sealed class AesEncryptStream : StreamBase
	{
		public const int AesBlockSize = 16;

		internal StreamBase OutputStream = null;

		internal byte[] PasswordVerifier = null;

		internal byte[] Salt = null;

		internal byte[] Header = null;

		internal byte[] AuthCode = null;

		internal AesCounter CtrCipher = null;

		internal EntryValueHelper Hasher = null;

		internal int BytesWritten = 0;

		internal bool Finished = false;

		internal byte[] BlockBuffer = new byte[16];

		internal int BlockFill = 0;

		/// <summary>
		/// Note which getter fills which field: the cipher is keyed from GetKey (stored in
		/// PasswordVerifier) and the hash from GetIv (stored in Salt).
		/// </summary>
		private void InitializeCipher(int b, byte[] d, AesKeyMaterial f)
		{
			AesKeyStrength keyStrength = new AesKeyStrength(b);
			f.Initialize(d, keyStrength);
			this.Header = f.GetSalt();
			this.PasswordVerifier = f.GetKey();
			this.Salt = f.GetIv();
			this.AuthCode = f.GetPasswordVerifier();
			try
			{
				this.CtrCipher = new AesCounter(this.PasswordVerifier);
				this.Hasher = new EntryValueHelper(this.Salt);
				DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(this.Hasher, 714, 752);
			}
			catch (Exception innerException)
			{
				throw new IOException(ArchiveException.k(innerException));
			}
		}

		public AesEncryptStream(StreamBase b, int d, byte[] f, AesKeyMaterial j)
		{
			this.OutputStream = b;
			try
			{
				this.InitializeCipher(d, f, j);
			}
			catch (Exception ex)
			{
				throw new IOException(ArchiveException.k(ex));
			}
			// Header (from GetSalt) and then AuthCode (from GetPasswordVerifier) go out before any
			// data, so they always precede the encrypted bytes. BytesWritten starts by counting
			// them.
			b.Write(this.Header, 0, this.Header.Length);
			b.Write(this.AuthCode, 0, this.AuthCode.Length);
			this.BytesWritten += this.Header.Length + this.AuthCode.Length;
		}

		public int GetBytesWritten()
		{
			return this.BytesWritten;
		}

		public void ApplyOptions(bool b)
		{
		}

		public void Write(byte[] b, int d, int f)
		{
			if (this.Finished)
			{
				throw new IOException("Zip AES output was already finished.");
			}
			try
			{
				// A partly filled buffer is topped up first. Example: with BlockFill 10 and f 40,
				// this takes 6 bytes, completes and emits one block, then advances d by 6 and
				// leaves f at 34.
				if (this.BlockFill > 0)
				{
					int num = 0;
					num = 16 - this.BlockFill;
					if (f < num)
					{
						num = f;
					}
					ArrayCopier.w(b, d, this.BlockBuffer, this.BlockFill, num);
					this.BlockFill += num;
					if (this.BlockFill == 16)
					{
						this.CtrCipher.ProcessData(this.BlockBuffer);
						// This array receives the hash call's output and is never read afterwards.
						byte[] array = new byte[this.BlockBuffer.Length];
						DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(this.Hasher, this.BlockBuffer, 0, this.BlockBuffer.Length, array, 0, '\u0005', 70);
						this.OutputStream.Write(this.BlockBuffer, 0, 16);
						this.BlockFill = 0;
					}
					d += num;
					f -= num;
				}
				if (f > 0)
				{
					// Continuing the example, 34 bytes yield 32 for whole-block processing here,
					// and the last 2 are copied into BlockBuffer with BlockFill set to 2.
					int num2 = f - f % 16;
					if (num2 > 0)
					{
						Array array2 = CertificateCodec.CopyBytesRange(b, d, num2);
						this.CtrCipher.ProcessData((byte[])array2);
						DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(this.Hasher, (byte[])array2, 0, ((byte[])array2).Length, (byte[])array2, 0, '\u030A', 841);
						this.OutputStream.Write((byte[])array2, 0, ((byte[])array2).Length);
					}
					ArrayCopier.w(b, d + num2, this.BlockBuffer, 0, f % 16);
					this.BlockFill = f % 16;
				}
			}
			catch (Exception ex)
			{
				throw new IOException(ArchiveException.k(ex));
			}
		}

		public void WriteByte(int b)
		{
			byte[] array = new byte[1];
			array[0] = (byte)b;
			this.Write(array, 0, 1);
		}

		/// <summary>
		/// Fetching the base stream finishes the output as a side effect, so later Write calls
		/// throw.
		/// </summary>
		public StreamBase GetBaseStream()
		{
			if (!this.Finished)
			{
				this.CompleteOutput();
			}
			return this.OutputStream;
		}

		private void CompleteOutput()
		{
			try
			{
				// The whole 16-byte buffer goes through the cipher, but only the first BlockFill
				// bytes are hashed and written, so leftover bytes past BlockFill never reach the
				// output.
				bool flag = this.BlockFill > 0;
				if (flag)
				{
					this.CtrCipher.ProcessData(this.BlockBuffer);
					DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(this.Hasher, this.BlockBuffer, 0, this.BlockFill, this.BlockBuffer, 0, '\u00A8', 235);
					this.OutputStream.Write(this.BlockBuffer, 0, this.BlockFill);
				}
				// An empty input is fed to the hash before its result is taken. Only the first 10
				// bytes of that result are written as the trailer.
				MatchElement.HashBytes<HashAlgorithm>(this.Hasher, TextProcessorBase.EmptyBytes, 0, 0, 266, '\u017E');
				Array array = KeyUtility.E(this.Hasher);
				this.OutputStream.Write((byte[])array, 0, 10);
				this.BytesWritten += 10;
				this.Finished = true;
			}
			catch (Exception value)
			{
				Exception e = value;
				throw new IOException(ArchiveException.k(e));
			}
		}

		public void FinishWriting()
		{
			if (!this.Finished)
			{
				this.CompleteOutput();
				return;
			}
			throw new IOException("Zip AES output was already finished.");
		}

		public void Flush()
		{
			this.OutputStream.Flush();
		}

		public void SetComment(string b)
		{
			throw new IOException("Not supported.");
		}

		public bool HasEntry(string b)
		{
			throw new IOException("Not supported.");
		}

		public void Unsupported()
		{
			throw new IOException("Not supported.");
		}

		public bool CanSeek()
		{
			return false;
		}

		internal sealed class FlagState
		{
			internal bool HasEncryption;

			internal bool IsDirectory;

			internal bool IsStreamed;

			internal char SeparatorChar;

			internal char[] SeparatorChars;

			internal char EscapeChar;

			internal string[] Names;

			internal FlagState()
			{
			}
		}
	}
}
