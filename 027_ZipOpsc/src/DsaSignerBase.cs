/*
 * An abstract DSA-style signer built on AsymmetricAlgorithm; subclasses supply signing,
 * verification and key exchange through DSAParameters, sharing big-integer key and buffer fields.
 */
using BigInteger = FenreNix.BigIntegerWrapper;
using System.Security.Cryptography;

namespace ZipOpsc
{
   internal abstract class DsaSignerBase : AsymmetricAlgorithm
	{
		/// <summary>
		/// Only uppercases c; both key arguments are ignored.
		/// </summary>
		internal static char DecodeCharacter(char c, char key1, int key2)
		{
			return char.ToUpper(c);
		}

		internal HashAlgorithm HashAlgorithm;


		internal BigInteger PublicKey;


		internal BigInteger PrivateKey;


		internal BigInteger SignatureBuffer;


		internal BigInteger HashBuffer;

		public abstract byte[] CreateSignature(byte[] P_0);



		public abstract DSAParameters ExportKey(bool P_0);


		public abstract void ImportKey(DSAParameters P_0);


		public abstract bool VerifySignature(byte[] P_0, byte[] P_1);

		/// <summary>
		/// The empty body means XML input changes no key state.
		/// </summary>
		public override void FromXmlString(string c)
		{
		}

		public override string ToXmlString(bool c)
		{
			return "";
		}

		protected DsaSignerBase()
		{
		}
	}
}
