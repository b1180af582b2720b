/*
 * Provides RC2 and RC4 entry points: RC2 is refused when FIPS-compliant mode is on and otherwise
 * runs the whole buffer through a PKCS7-padded transform in one call, while both RC4 methods
 * always throw.
 */
using System;
using System.Security.Cryptography;

namespace SFTPConnector10U {

	internal sealed class TransportHelpers {

		public static byte[] Rc2Transform(byte[] data, byte[] key, byte[] iv, int keySize) {
			if (SftpConnectionBase.UseFipsCompliant)
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			CipherCore rc2 = new CipherCore();
			DsaPublicKeySpec.SetKeySize<SymmetricAlgorithm>(rc2, keySize, 124, 88);
			FileAttachment.ApplyCipherPadding<SymmetricAlgorithm>(rc2, PaddingMode.PKCS7, 134, '÷');
			ICryptoTransform transform = (ICryptoTransform)LockerCommand.CreateCipherTransform<SymmetricAlgorithm>(rc2, key, iv, 907, 1008);
			return transform.TransformFinalBlock(data, 0, data.Length);
		}
	}

	internal sealed class Rc4Stubs {

		
		/// <summary>
		/// Throws a plain Exception rather than a CryptographicException as the RC2 path does,
		/// whatever the input.
		/// </summary>
		public static byte[] Rc4Encrypt(byte[] data, byte[] key) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}


		
		public static byte[] Rc4Decrypt(byte[] data, byte[] key) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
	}

}
