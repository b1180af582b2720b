/*
 * Adds no encoding behaviour to AsnElement; besides a constructor it carries static helpers that
 * forward to Char.IsDigit, Stream.Write, Convert.ToInt32 with a base, and a certificate property
 * setter.
 */
using System;
using FenreNix;


namespace FenreNix
{
	class PrimitiveElement : AsnElement
	{
		public PrimitiveElement() : base() { }

		internal static bool IsDigitChar(char value, short check1, short check2)
		{
			return Char.IsDigit(value);
		}

		internal static void WriteBytes<T0>(T0 stream, byte[] buffer, int offset, int count, short check1, char check2) where T0 : System.IO.Stream
		{
			stream.Write(buffer, offset, count);
		}

		internal static int ParseInteger<T0>(T0 text, int fromBase, int check1, short check2) where T0 : class
		{
			// Convert.ToInt32 accepts only bases 2, 8, 10 and 16 and throws for any other.
			return System.Convert.ToInt32((string)(object)text, fromBase);
		}

		internal static void SetCertificateProperty<T0, T1>(T0 store, T1 subject, uint propertyId, int flags, uint size, IntPtr data, short check1, int check2) where T0 : class where T1 : class
		{
			nsoftware.Sys.Internal.Public.CertMgrLib.CertSetCertificateContextProperty((string)(object)store, (string)(object)subject, propertyId, flags, size, data);
		}
	}
}
