/*
 * Holds four big-number values behind IKeyParameters, each returned unchanged by its accessor;
 * unlike DsaKeySpec, the first and third share a PrimePair struct, while the second and fourth
 * have their own fields.
 */
using System.Net;

namespace SmtpOpsu
{
	internal sealed class EcKeySpec : IKeyParameters
	{
		public EcKeySpec(BigNum first, BigNum second, BigNum third, BigNum fourth)
		{
			this.pair.firstPart = null;
			this.second = null;
			this.pair.secondPart = null;
			this.fourth = null;
			this.pair.firstPart = first;
			this.second = second;
			this.pair.secondPart = third;
			this.fourth = fourth;
		}

		public BigNum FirstValue()
		{
			return this.pair.firstPart as BigNum;
		}

		public BigNum SecondValue()
		{
			return this.second as BigNum;
		}

		public BigNum ThirdValue()
		{
			return this.pair.secondPart as BigNum;
		}

		public BigNum FourthValue()
		{
			return this.fourth as BigNum;
		}

		/// <summary>
		/// Both arguments are ignored; the result is the local machine's DNS host name.
		/// </summary>
		internal static string GetHostName(char seed, int key)
		{
			return Dns.GetHostName();
		}

		private BigNum second;

		private BigNum fourth;

		private RsaKeySpec.PrimePair pair;
	}
}
