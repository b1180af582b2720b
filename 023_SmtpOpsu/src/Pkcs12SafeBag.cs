/*
 * Reuses ContentTypeInfo's Header-and-Value SEQUENCE unchanged and adds static forwarders for
 * DateTime formatting and SSLSockFilter.Encrypt, plus a PasswordToken holder pairing a password
 * string with a byte array.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
	internal sealed class Pkcs12SafeBag : ContentTypeInfo
	{
		public Pkcs12SafeBag()
		{
		}

		internal static string FormatDateTime<T0>(ref DateTime value, T0 format, short key, char salt) where T0 : class
		{
			return value.ToString((string)(object)format);
		}

		internal static int EncryptBuffer<T0>(byte[] buffer, int offset, int count, int flags, T0 handle, short key, short salt) where T0 : SecHandle
		{
			return SSLSockFilter.Encrypt(buffer, offset, count, flags, (SecHandle)handle);
		}

		internal sealed class PasswordToken
		{
			internal string Password;

			internal byte[] Token;

			internal PasswordToken()
			{
			}
		}
	}
}
