/*
 * Helpers for the RSA signing path. They feed a hash algorithm in chunks and store the digest, map
 * a numeric hash id to a name, and turn bytes into a string and back through CertificateCodec
 * transform 8. They also check that a file exists and load the asymmetric algorithm a provider
 * wraps. Cryptographic failures are rethrown as HttpOpsException.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal sealed class CryptoHelpers2
	{
		public static void UpdateHash(HashAlgorithm hash, byte[] buf, int bytes, bool final, OperationHandler result)
		{
			try
			{
				// The final call finishes the hash and copies the digest and its length into
				// result. Earlier calls only transform the block, writing back into buf, and leave
				// result untouched.
				if (final)
				{
					P7bCertificateLoader.HashBlocks<HashAlgorithm>(hash, buf, 0, bytes, 539, 533);
					result.SetBytes(CryptoHelpers.GetHashValue(hash), CryptoHelpers.GetHashLength(hash));
				}
				else
				{
					AttributeSetWriter.TransformHashBlock<HashAlgorithm>(hash, buf, 0, bytes, buf, 0, 260, 353);
				}
			}
			catch (CryptographicException e)
			{
				throw new HttpOpsException(e);
			}
		}

		public static bool IsFileValid(string path)
		{
			bool V = new FileHandle(path).Exists();

			return V;
		}

		/// <summary>
		/// Maps ids 0 to 8 to hash names, and any other id, including a negative one, yields an
		/// empty string. For example, the reset default of 2 gives SHA256.
		/// </summary>
		public static string GetHashAlgorithmName(int id)
		{
			string algid;

			switch (id)
			{
				case 0:
					algid = "SHA1";
					break;

				case 1:
					algid = "SHA224";
					break;

				case 2:
					algid = "SHA256";
					break;

				case 3:
					algid = "SHA384";
					break;

				case 4:
					algid = "SHA512";
					break;

				case 5:
					algid = "RIPEMD160";
					break;

				case 6:
					algid = "MD2";
					break;

				case 7:
					algid = "MD5";
					break;

				case 8:
					algid = "MD5SHA1";
					break;

				default:
					algid = "";
					break;
			}
			return algid;
		}

		public static void ApplyDigest(byte[] value, int count, OperationHandler result)
		{
			result.AssignString(CertificateCodec.DecodeUtf8(CertificateCodec.TransformBytesFull(8, value, 0, count, true)));
		}

		public static void AppendFileDigest(string text, OperationHandler outdata)
		{
			// When the length reported for text is odd, outdata is left untouched. Otherwise
			// outdata gets the bytes that transform 8 gives for the UTF-8 form of text, the
			// opposite direction of ApplyDigest.
			bool even = FileReadStream.GetStringLength<string>(text, 663, 'ʆ') % 2 == 0;

			if (!even)
			{
				return;
			}

			outdata.AssignBytes(CertificateCodec.ApplyStreamTransform(8, CertificateCodec.EncodeUtf8(text)));
		}

		public static AsymmetricAlgorithm LoadKeyContainer(string name)
		{
			object algorithm;
			try
			{
				algorithm = CryptoHelpers.CreateAsymmetricAlgorithm(name);
			}
			catch (CryptographicException e)
			{
				throw new HttpOpsException(101, ExceptionHelper.GetMessage<Exception>(e, 539, 'ȧ'));
			}
			// The as cast yields null when the created object is not an AsymmetricAlgorithm.
			return algorithm as AsymmetricAlgorithm;
		}
	}
}
