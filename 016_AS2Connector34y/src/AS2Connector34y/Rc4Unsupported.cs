/*
 * Both RC4 entry points throw unconditionally, so callers must take another path. LookupValue
 * returns the named entry of a NameValueCollection as a string and ignores its two char arguments.
 */
using System;
using System.Collections.Specialized;
#nullable disable
namespace AS2Connector34y;

internal sealed class Rc4Unsupported
{
	public static byte[] DecryptRc4(byte[] data, byte[] key)
	{
		throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
	}

	public static byte[] EncryptRc4(byte[] data, byte[] key)
	{
		throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
	}

	internal static string LookupValue<T0, T1>(T0 collection, T1 key, char marker1, char marker2) where T0 : NameValueCollection where T1 : class
	{
		object value = collection.Get(key as string);
		return value as string;
	}
}
