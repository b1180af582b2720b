/*
 * Builds a bearer token record: the value gets a "Bearer " prefix unless it already has one, and
 * the fields are joined with char 1 and end with two of them. When a limit has been set, the text
 * is Latin-encoded, run through CertificateCodec.Transform and decoded back.
 */
using System;
using System.Threading;
using System.Security.Cryptography;

namespace AS2Connector34y
{
	internal sealed class BearerAuthBuilder : AuthTokenBuilder
	{
		public override String BuildToken(String aUser, String aPassword, String aValue)
		{

			if (!aValue.StartsWith("Bearer "))
				aValue = "Bearer " + aValue;

			// For user "u" and value "t" this gives "user=u", char 1, "auth=Bearer t", then char 1
			// twice.
			String b64s = "user=" + aUser + (char)1 + "auth=" + aValue + (char)1 + (char)1;

			// Any limit other than the default -1 turns the transform on; the limit's value itself
			// is not used here.
			if (limit != -1)
				b64s = CertificateCodec.DecodeLatin(CertificateCodec.Transform(CertificateCodec.EncodeLatin(b64s), false));

		    return b64s;
		}

		public BearerAuthBuilder()
		{
		}

		internal sealed class TokenState
		{
			internal HeaderEntry First;
			internal HeaderEntry Second;
			internal int Length;
			internal HeaderEntry Third;

			internal TokenState()
			{
			}
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct WorkerState
		{
			internal int Count;
			internal Thread[] Threads;
		}
	}
}
