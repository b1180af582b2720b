/*
 * Static generic wrappers around file opening, certificate export and exact date parsing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace EltaFen
{
	internal sealed class FileHelpers
	{

		internal string Delimiter = "";

		public FileHelpers()
		{
		}

		/// <summary>
		/// The path goes through object to string, so a T0 that is not a string throws
		/// InvalidCastException before the file is touched.
		/// </summary>
		internal static FileStream OpenFile<T0>(T0 path, FileMode mode, FileAccess access, int code, char flag) where T0 : class
		{
			return File.Open((string)(object)path, mode, access);
		}

		internal static byte[] ExportCertificate<T0>(T0 certificate, X509ContentType contentType, int code, char flag) where T0 : X509Certificate
		{
			return certificate.Export(contentType);
		}

		/// <summary>
		/// The text must match the format exactly; on failure this returns false and result is set
		/// to DateTime.MinValue, not left as it was.
		/// </summary>
		internal static bool TryParseDate<T0, T1, T2>(T1 text, T2 format, T0 provider, DateTimeStyles styles, ref DateTime result, int code, short flag) where T0 : IFormatProvider where T1 : class where T2 : class
		{
			return DateTime.TryParseExact((string)(object)text, (string)(object)format, provider, styles, out result);
		}
	}

}
