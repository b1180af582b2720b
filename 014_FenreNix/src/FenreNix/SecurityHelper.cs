/*
 * Key-gated wrappers that convert bytes between encodings or query a security handle's context
 * attributes; a wrong key pair returns the input bytes or keyB instead.
 */
using System;
using System.Text;
using nsoftware.Sys.Internal.Public;

namespace FenreNix
{
	internal sealed class SecurityHelper
	{
		internal const int Disabled = 0;

		internal const int Enabled = 1;

		internal static byte[] ConvertBytes<_E0, _E1>(_E0 source, _E1 target, byte[] bytes, int index, int count, char keyA, short keyB) where _E0 : Encoding where _E1 : Encoding
		{
			if ((keyB ^ keyA) - 80 != 0)
			{
				return bytes;
			}
			// Converts only count bytes starting at index.
			return Encoding.Convert(source, target, bytes, index, count);
		}

		internal static int QueryHandleAttribute<_E0>(_E0 handle, ref IntPtr buffer, int keyA, int keyB) where _E0 : SecHandle
		{
			if ((keyA ^ keyB) - 94 != 0)
			{
				return keyB;
			}
			return SSLSockFilter.QueryContextAttributes(handle, ref buffer);
		}
	}
}
