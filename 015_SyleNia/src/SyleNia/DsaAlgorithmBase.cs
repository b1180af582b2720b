/*
 * Base class for a DSA-style algorithm: subclasses supply signing, verification and parameter
 * import and export. A static factory returns a DsaManaged when OidMatcher.E accepts the name
 * against "DSA", and throws CryptographicException otherwise. The static constructor registers the
 * ASN resolver before any member runs.
 */
using System.Net;
using System.Security.Cryptography;

namespace SyleNia
{
	internal abstract class DsaAlgorithmBase : AsymmetricAlgorithm
	{
		internal int KeySize;

		internal HashAlgorithm Hasher;

		internal BigNumber KeyBuffer;

		internal BigNumber SignatureBuffer;

		internal BigNumber WorkBuffer;

		internal BigNumber TempBuffer;

		static DsaAlgorithmBase()
		{
			AsnResolverElement.RegisterResolver();
		}

		public abstract byte[] CreateSignature(byte[] hash);

		public abstract DSAParameters ExportParameters(bool includePrivateParameters);

		public abstract void ImportParameters(DSAParameters parameters);

		public abstract bool VerifySignature(byte[] hash, byte[] signature);

		/// <summary>
		/// Goes through CreateFromName with "DSA", so it either returns a DsaManaged or throws.
		/// </summary>
		public static AsymmetricAlgorithm Create()
		{
			return DsaAlgorithmBase.CreateFromName("DSA") as AsymmetricAlgorithm;
		}

		public static AsymmetricAlgorithm CreateFromName(string name)
		{
			AsymmetricAlgorithm result;
			AsymmetricAlgorithm asymmetricAlgorithm;
			if (OidMatcher.E<string, string>(name, "DSA", 82, 51))
			{
				asymmetricAlgorithm = new DsaManaged();
			}
			else
			{
				throw new CryptographicException(WideKeyCipher.ConcatThree<string, string, string>("DSA implementation ", name, " is not supported.", 1002, '\u03a5'));
			}
			result = asymmetricAlgorithm;
			return result;
		}

		public override void FromXmlString(string xmlString)
		{
		}

		public override string ToXmlString(bool includePrivateParameters)
		{
			return "" as string;
		}

		/// <summary>
		/// Returns AddressList only when key1 XOR key2 is 1, and null otherwise; for example, 2 and
		/// 3 give 1, so the list is returned.
		/// </summary>
		internal static IPAddress[] GetHostAddresses<T>(T entry, short key1, short key2) where T : IPHostEntry
		{
			if (((key1 ^ key2) - 1) != 0)
			{
				return null;
			}
			return entry.AddressList;
		}
	}
}
