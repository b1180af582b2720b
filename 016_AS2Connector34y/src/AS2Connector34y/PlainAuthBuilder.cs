/*
 * Builds a token from value, user and password joined by NUL characters; when a limit is set, the
 * limit and token go to CertificateCodec.TransformStringToText.
 */
using System;
using System.Security.Cryptography;


namespace AS2Connector34y
{
	internal sealed class PlainAuthBuilder : AuthTokenBuilder
	{
		public override String BuildToken(String aUser, String aPassword, String aValue)
		{
			String token = aValue + '\0' + aUser + '\0' + aPassword;
			if (limit != -1)
				token = CertificateCodec.TransformStringToText(limit, token);
			return token;
		}

		public PlainAuthBuilder()
		{
		}

		internal sealed class ProtocolState
		{
			internal MimeBuilder Protocol;
			internal DigestInfo Options;

			internal ProtocolState()
			{
			}
		}
	}
}
