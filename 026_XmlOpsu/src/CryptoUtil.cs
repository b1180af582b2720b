/*
 * Encrypts with RC2 through KeyScheduleCore, plus pass-throughs for certificate export,
 * empty-string checks and ASCII encoding.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using nsoftware.BribeNexSSL;
namespace XmlOpsu
{
	internal sealed class CryptoUtil
	{
		public static byte[] EncryptRc2(byte[] data, byte[] key, byte[] iv, int effectiveKeySize)
		{
			// Checked first so that FIPS mode rejects the call before any algorithm object is
			// created.
			bool fipsMode = BufferDefaults.FipsMode;
			if (fipsMode)
			{
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			ICryptoTransform iCryptoTransform = null;
			SymmetricAlgorithm symmetricAlgorithm = new KeyScheduleCore();
			BribeNexSSLException.SetEffectiveKeySize((KeyScheduleCore)symmetricAlgorithm, effectiveKeySize, 427, 422);
			CryptoSettings.SetPadding(symmetricAlgorithm, PaddingMode.PKCS7, 476, 511);
			iCryptoTransform = EncodableCrypto.CreateEncryptor(symmetricAlgorithm, key, iv, 610, 587);
			// TransformFinalBlock encrypts all of data in one call. With PKCS7 the output is
			// padded to a whole number of blocks, gaining a full extra block when data is already
			// block-aligned.
			byte[] array = iCryptoTransform.TransformFinalBlock(data, 0, data.Length);

			return array;
		}

		internal static byte[] ExportCertificate(X509Certificate certificate, X509ContentType contentType, int check1, int check2)
		{
			return certificate.Export(contentType);
		}

		internal static bool IsEmptyString(string value, int check1, int check2)
		{
			return string.IsNullOrEmpty(value);
		}

		internal static Encoding GetAsciiEncoding(int check1, int check2)
		{
			return Encoding.ASCII;
		}
	}
}
