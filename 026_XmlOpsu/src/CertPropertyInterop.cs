/*
 * Groups two RC4 entry points that always throw and a pass-through to CertMgrLib that sets a
 * certificate context property, ignoring check1 and check2.
 */
using System;
using nsoftware.Sys.Internal.Public;
namespace XmlOpsu
{
	internal sealed class CertPropertyInterop
	{
		/// <summary>
		/// Both RC4 methods throw before touching data or key.
		/// </summary>
		public static byte[] ArcFourEncrypt(byte[] data, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static byte[] ArcFourDecrypt(byte[] data, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		internal static void SetCertContextProperty(string storeName, string subject, uint propertyId, int flags, IntPtr data, int check1, int check2)
		{
			CertMgrLib.CertSetCertificateContextProperty(storeName, subject, propertyId, flags, data);
		}
	}
}
