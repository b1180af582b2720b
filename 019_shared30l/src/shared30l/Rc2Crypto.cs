/*
 * Runs RC2 in CBC-style block mode through the SymmetricAlgorithm API: whole arrays are
 * transformed in one call, and streams are processed in fixed chunks of 1000 cipher blocks, with
 * the last partial chunk sent through the final block. Every RC2 entry point first checks
 * CryptoProviderBase.useFipsCompliant and throws before touching any key. Each call builds a fresh
 * Rc2Core with PKCS7 padding, so no cipher state is shared between calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace shared30l
{
	internal sealed class Rc2Crypto
	{
		public static byte[] EncryptRc2(byte[] data, byte[] key, byte[] iv, int keySize)
		{
			if (CryptoProviderBase.useFipsCompliant) throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			ICryptoTransform transform = null;
			SymmetricAlgorithm algorithm = new Rc2Core();
			// keySize is in bits and must be a size Rc2Core accepts, or setting it throws before a
			// transform exists.
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			transform = algorithm.CreateEncryptor(key, iv);
			// TransformFinalBlock pads with PKCS7, so the output is rounded up to the next whole
			// block: with an 8-byte block, 13 input bytes give 16 output bytes.
			byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
			return result;
		}

		public static byte[] DecryptRc2(byte[] data, byte[] key, byte[] iv, int keySize)
		{
			if (CryptoProviderBase.useFipsCompliant) throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			ICryptoTransform transform = null;
			SymmetricAlgorithm algorithm = new Rc2Core();
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			transform = algorithm.CreateDecryptor(key, iv);
			// The input must be whole padded blocks or the PKCS7 padding check in
			// TransformFinalBlock throws.
			byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
			return result;
		}

		public static void EncryptStreamWithHashes(byte[] prefix, ByteStream input, ByteStream output, byte[] key, byte[] iv, int keySize, HashAlgorithm[] hashes)
		{
			if (CryptoProviderBase.useFipsCompliant) throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			ICryptoTransform transform = null;
			SymmetricAlgorithm algorithm = new Rc2Core();
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			transform = algorithm.CreateEncryptor(key, iv);
			// The buffer holds 1000 blocks, so with an 8-byte block it takes 8000 bytes per chunk.
			byte[] buf = new byte[transform.InputBlockSize * 1000];
			byte[] outBuffer = new byte[transform.OutputBlockSize * 1000];
			int filled = 0;
			int written;
			int i;
			// The prefix is copied into the start of the first chunk and counted in filled, so it
			// is encrypted and hashed ahead of the input bytes.
			if (prefix.Length > 0)
			{
				MelmeTro.FileOps.Write.r(prefix, buf, prefix.Length, 947, 986);
				filled = prefix.Length;
			}
			for (i = 0; i < hashes.Length; i++)
			{
				if (hashes[i] == null)
					continue;
				hashes[i].Initialize();
			}
			// A read of -1 adds nothing through Math.Max, so at end of input the loop exits with
			// filled holding the leftover byte count, possibly zero.
			while (((filled += Math.Max(0, input.ReadRange(buf, filled, buf.Length - filled))) > 0))
			{
				if (filled == buf.Length)
				{
					written = transform.TransformBlock(buf, 0, filled, outBuffer, 0);
					for (i = 0; i < hashes.Length; i++)
					{
						if (hashes[i] == null)
							continue;
						// Each non-null hash sees the same plaintext chunk that was just
						// encrypted, in the same order.
						hashes[i].TransformBlock(buf, 0, filled, buf, 0);
					}
					output.WriteBytesRange(outBuffer, 0, written);
					filled = 0;
				}
				else
					break;
			}
			// For 8005 bytes in total, the loop sends 8000 through TransformBlock and this call
			// pads the remaining 5 to one 8-byte block.
			output.WriteBytes(transform.TransformFinalBlock(buf, 0, filled));
			for (i = 0; i < hashes.Length; i++)
			{
				if (hashes[i] == null)
					continue;
				hashes[i].TransformFinalBlock(buf, 0, filled);
			}
		}

		public static void EncryptStreamRc2(ByteStream input, ByteStream output, byte[] key, byte[] iv, int keySize)
		{
			if (CryptoProviderBase.useFipsCompliant) throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			ICryptoTransform transform = null;
			SymmetricAlgorithm algorithm = new Rc2Core();
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			transform = algorithm.CreateDecryptor(key, iv);
			byte[] buf = new byte[transform.InputBlockSize * 1000];
			int read;
			while ((read = input.Read(buf)) > 0)
			{
				if (read == buf.Length)
				{
					byte[] outBuffer = new byte[transform.OutputBlockSize * 1000];
					int written = transform.TransformBlock(buf, 0, read, outBuffer, 0);
					output.WriteBytesRange(outBuffer, 0, written);
					continue;
				}
				break;
			}
			// A -1 from the last read becomes a count of 0, so only the padding step runs.
			output.WriteBytes(transform.TransformFinalBlock(buf, 0, (read == -1) ? 0 : read));
		}

		public static int GetRc2BlockSize(byte[] key, byte[] iv, int keySize)
		{
			if (CryptoProviderBase.useFipsCompliant) throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			ICryptoTransform transform = null;
			SymmetricAlgorithm algorithm = new Rc2Core();
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			transform = algorithm.CreateEncryptor(key, iv);
			// The transform exists only to report InputBlockSize; key and iv must still be valid
			// for CreateEncryptor.
			int defaultBufferSize = transform.InputBlockSize;
			return defaultBufferSize;
		}

		/// <summary>
		/// tag1 and tag2 are not used by this or the two wrappers below.
		/// </summary>
		internal static void WriteResponse(System.Web.HttpResponse response, string text, int tag1, int tag2)
		{
            response.Write(text);
		}
		internal static string[] SplitString(string text, char[] separators, int count, int tag1, int tag2)
		{
            return text.Split(separators, count);
		}
		internal static string CreateTempFileName(int tag1, int tag2)
		{
            return Path.GetTempFileName();
		}
	}
}
