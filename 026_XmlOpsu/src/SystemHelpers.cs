/*
 * Static forwarders for a culture's date format, int.Parse with styles, symmetric decryptor
 * creation, and the certificate library's chain-context and public-key export calls.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;

namespace XmlOpsu 
{
	internal sealed class SystemHelpers : CertificateSignatureBlock 
	{
		public SystemHelpers() { }
		internal static DateTimeFormatInfo GetDateTimeFormat(System.Globalization.CultureInfo culture, 
			int key1, int key2) 
		{
			return culture.DateTimeFormat;
		}
		/// <summary>
		/// int.Parse throws FormatException when text does not fit styles, and OverflowException
		/// outside the Int32 range, for example "2147483648".
		/// </summary>
		internal static int ParseNumber(string text, System.Globalization.NumberStyles styles, 
			int key1, int key2) 
		{
			return int.Parse(text, styles);
		}
		internal static System.IntPtr GetChainContext(System.IntPtr context, int key1, int key2) 
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(context);
		}
		/// <summary>
		/// CreateDecryptor() uses the algorithm's current Key and IV, so both must hold the
		/// intended values before this call.
		/// </summary>
		internal static System.Security.Cryptography.ICryptoTransform CreateDecryptor
			(System.Security.Cryptography.SymmetricAlgorithm algorithm, int key1, int key2) 
		{
			return algorithm.CreateDecryptor();
		}
		internal static void ExportPublicKeyInfo(int keySpec, System.IntPtr providerHandle, 
			int encodingType, ref nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO info, 
			int key1, int key2) 
		{
			nsoftware.Sys.Internal.Public.CertMgrLib.CryptExportPublicKeyInfo(keySpec, 
				providerHandle, encodingType, ref info);
		}
	}
}
