/*
 * Abstract base for key factories. CreateKeyFactory tests alg against "RSA", "DSA" and "EC" in
 * that order with CharsetComparer.y, and the first match wins. The chosen factory receives atrs,
 * which this constructor stores in Algorithm, and an unmatched alg throws System.Exception naming
 * it.
 */
using System;

namespace HttpOpsl
{
	internal abstract class KeyFactory
	{
		internal sealed class KeyBlob
		{
			internal ReceiveState Owner;
			internal byte[] Bytes;
			internal int Length;

			internal KeyBlob()
			{
			}
		}

		protected string Algorithm = null;

		protected KeyFactory(string alg)
		{
			this.Algorithm = alg;
		}

		/// <summary>
		/// Same as CreateKeyFactory with atrs set to null, so Algorithm ends up null.
		/// </summary>
		public static KeyFactory ForAlgorithm(string alg)
		{
			return CreateKeyFactory(alg, null) as KeyFactory;
		}

		public static KeyFactory CreateKeyFactory(string alg, string atrs)
		{
			if (CharsetComparer.y(alg, "RSA", '\u02B9', 823))
			{
				return new RsaKeyFactory(atrs);
			}
			else if (CharsetComparer.y(alg, "DSA", '\u014F', 268))
			{
				return new DsaKeyFactory(atrs);
			}
			else if (CharsetComparer.y(alg, "EC", '\u00FB', 184))
			{
				return new HashHelper2(atrs);
			}
			else
			{
				throw new System.Exception("Unknown private key algorithm: " + alg);
			}
		}

		public abstract IPublicKey GeneratePublic(IKeyParameters spec) ;

		public abstract IPrivateKey GeneratePrivate(IKeyParameters spec) ;

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct WordBuffer
		{
			internal uint[] Words;
		}
	}
}
