/*
 * An Asn1Identifier subtype that adds only two static pass-throughs, reading PublicKey.Key and
 * Exception.StackTrace while ignoring both int arguments.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace XmlOpsu
{
	internal sealed class Asn1OidIdentifier : Asn1Identifier
	{
		public Asn1OidIdentifier()
		{
		}

		internal static AsymmetricAlgorithm GetPublicKeyAlgorithm(PublicKey publicKey, int check1, int check2)
		{
			return publicKey.Key;
		}

		internal static string GetExceptionStackTrace(Exception exception, int check1, int check2)
		{
			return exception.StackTrace;
		}
	}
}
