/*
 * Holds DSA parameters and key values that subclasses decode, and turns them into key objects in
 * InitializeDsaKey, which runs after all fields are set. At least the three parameters and one of
 * the two key values must be present. The class also has static helpers that pass work to the
 * framework or to SystemNTLM: the day of the year, a directory listing, freeing two security
 * handles and setting an HTTP If-Modified-Since header.
 */
using nsoftware.Sys.Internal.Public;

namespace FenreNix
{
	internal abstract class DsaKeyBase : AsymmetricKeyBase
	{
		protected internal BigIntegerWrapper PrivateValue = null;
		protected internal BigIntegerWrapper Prime = null;
		protected internal BigIntegerWrapper Generator = null;
		protected internal BigIntegerWrapper Subprime = null;
		protected internal BigIntegerWrapper PublicValue = null;
		protected internal DsaKeyBase()
		{
			KeyType = 2;
		}

		protected internal void InitializeDsaKey(string provider)
		{
			if (!((Prime != null) && ((Generator != null) && (Subprime != null))))
			{
				throw new CodecException(280, "DSA key data is missing one or more parameters.");
			}
			if (((PublicValue == null) && (PrivateValue == null)))
			{
				throw new CodecException(280, "DSA key data contained no public or private values.");
			}
			// When only the private value is known, the public value is derived as Subprime raised
			// to PrivateValue modulo Prime. After this step PublicValue is set, so the public key
			// spec is always built.
			if ((PublicValue == null))
			{
				PublicValue = Subprime.ModPow(PrivateValue, Prime);
			}
			try
			{
				KeyAlgorithm factory = AsymmetricKeyBase.CreateProvider("DSA", provider);
				// The value stored in PublicValue goes into the public key spec and PrivateValue
				// into the private key spec; these pairings must stay in step with how DsaKey
				// fills the two fields.
				if ((PublicValue != null))
				{
					KeyContext = factory.CreatePublicKey(new DsaPublicKeySpec(PublicValue, Prime, Generator, Subprime));
				}
				if ((PrivateValue != null))
				{
					KeyHandle = factory.CreatePrivateKey(new DsaPrivateKeySpec(PrivateValue, Prime, Generator, Subprime));
				}
			}
			catch (System.Exception)
			{
				throw new CodecException(280, "Could not validate DSA key data.");
			}
		}

		internal static int GetDayOfYear(ref System.DateTime date, char check1, short check2)
		{
			return date.DayOfYear;
		}

		internal static string[] ListEntries<T0>(T0 path, short check1, int check2) where T0 : class
		{
			return System.IO.Directory.GetFileSystemEntries((string)(object)path);
		}

		internal static void FreeSecurityHandles(ref SecHandle firstHandle, ref SecHandle secondHandle, char check1, int check2)
		{
			SystemNTLM.FreeHandles(ref firstHandle, ref secondHandle);
		}

		internal static void SetIfModifiedSince<T0>(T0 request, System.DateTime since, int check1, int check2) where T0 : System.Net.HttpWebRequest
		{
			request.IfModifiedSince = since;
		}
	}
}
