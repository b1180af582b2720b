/*
 * Holds the five DSA numbers that subclass constructors decode and turns them into provider
 * objects. Each constructor fills the fields and then calls ImportKeyData, which checks them,
 * fills in a missing public value, sets Instance from the public parts and Parameters from the
 * private parts. The other static methods wrap single network or certificate calls behind a
 * key/check guard.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using System.Resources;

using nsoftware.Sys.Internal.Public;


namespace XmlOpsu
{
	internal abstract class DsaKeyBase : KeyBase
{
	protected internal DsaKeyBase()
	{
		// 2 marks DSA; RsaKeyBase sets 1, and KeyBase leaves the default of 0.
		KeyKind = 2;
	}

	protected internal void ImportKeyData(string provider)
	{
		string message;
		if (((PrimeP == null) || (SubPrimeQ == null)) || (Generator == null))
		{
			message = "DSA key data is missing one or more parameters.";
			throw new AsnDecodeException(280, message);
		}

		if ((PublicValue == null) && (PrivateValue == null))
		{
			message = "DSA key data contained no public or private values.";
			throw new AsnDecodeException(280, message);
		}

		// When only a private value was decoded, the public value is built from Generator through
		// U with PrivateValue and PrimeP, so Instance can still be created.
		if (PublicValue == null)
		{
			PublicValue = Generator.U(PrivateValue, PrimeP);
		}

		try
		{
			KeyAlgorithm keyAlgorithm = KeyBase.CreateProvider("DSA", provider);
			if (PublicValue != null)
			{
				Instance = keyAlgorithm.CreateKeyEncoder(new DsaPublicKeySpec(PublicValue, PrimeP, SubPrimeQ, Generator));
			}

			if (PrivateValue != null)
			{
				Parameters = keyAlgorithm.CreateParamEncoder(new DsaPrivateKeySpec(PrivateValue, PrimeP, SubPrimeQ, Generator));
			}
		}
		catch (Exception)
		{
			// Any provider failure, including a rejected parameter set, reaches the caller as
			// AsnDecodeException 280 with this message.
			message = "Could not validate DSA key data.";
			throw new AsnDecodeException(280, message);
		}
	}



	protected internal KeyInteger PrivateValue = null;

	protected internal KeyInteger PrimeP = null;

	protected internal KeyInteger SubPrimeQ = null;

	protected internal KeyInteger Generator = null;

	protected internal KeyInteger PublicValue = null;


	internal static WebRequest CreateWebRequest(Uri uri, int key, int check)
	{
		// Like every guard here, this returns only for a key/check pair whose XOR equals the
		// constant, here 73.
		while ((check ^ key) != 73)
		{
		}

		return WebRequest.Create(uri);
	}

	internal static WebProxy GetDefaultProxy(int key, int check)
	{
		while ((check ^ key) != 89)
		{
		}

		return WebProxy.GetDefaultProxy();
	}

	internal static IntPtr GetCertificateChain(IntPtr handle, int flags, int key, int check)
	{
		while ((check ^ key) != 35)
		{
		}

		return CertMgrLib.GetChainContext(handle, flags);
	}
}


}
