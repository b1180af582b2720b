/*
 * Extends RsaPrivateKeySpec with the private exponent, primes and CRT values. It keeps two of them
 * in the base class's internal fields and the rest in its own, and it adds a static state-loop
 * helper around Socket.Connect.
 */
namespace HttpOpsl
{
	internal sealed class RsaPrivateCrtKeySpec : RsaPrivateKeySpec
	{
		private XteaAlgorithm2.NumberPair values;
		private BigNumber primeQ;
		private BigNumber exponentP;

		public RsaPrivateCrtKeySpec(
			BigNumber modulus,
			BigNumber pubexp,
			BigNumber privexp,
			BigNumber p,
			BigNumber q,
			BigNumber crtc,
			BigNumber dP,
			BigNumber dQ) : base(modulus, pubexp)
		{
			values = new XteaAlgorithm2.NumberPair();
			PrivateExponent = null;
			values.First = null;
			primeQ = null;
			values.Second = null;
			exponentP = null;
			CrtCoefficient = null;
			PrivateExponent = privexp;
			values.First = p;
			primeQ = q;
			values.Second = crtc;
			exponentP = dP;
			CrtCoefficient = dQ;
		}

		public BigNumber GetPrivateExponent()
		{
			return PrivateExponent;
		}

		public BigNumber GetPrimeP()
		{
			return values.First;
		}

		public BigNumber GetPrimeQ()
		{
			return primeQ;
		}

		/// <summary>
		/// Declared with new, so it hides rather than overrides the base GetPublicExponent. A
		/// caller typed as RsaPrivateKeySpec gets the base value, while one typed as this class
		/// gets values.Second.
		/// </summary>
		public new BigNumber GetPublicExponent()
		{
			return values.Second;
		}

		public BigNumber GetPrimeExponentQ()
		{
			return exponentP;
		}

		public BigNumber GetCrtCoefficient()
		{
			return CrtCoefficient;
		}

		/// <summary>
		/// Loops until state 7. The starting state 6 hits the default case, which zeroes attempts
		/// and reads the next state from a shared buffer. socket.Connect runs only in states 1 and
		/// 4. State 8 chooses 1 when (key ^ salt) - 7 equals attempts, for example key 5, salt 2,
		/// attempts 0. Exceptions from Connect propagate.
		/// </summary>
		internal static void ConnectSocket<T0, T1>(T0 socket, T1 endPoint, short key, short salt) where T0 : System.Net.Sockets.Socket where T1 : System.Net.EndPoint
		{
			int attempts = 0;
			byte[] buffer = ConfigSession.buffer;
			byte[] table = EcDomainParameters.LookupTable;
			int state = 6;
			while (state != 7)
			{
				switch (state)
				{
					case 0:
						attempts++;
						state = 5;
						break;
					case 1:
					case 4:
						socket.Connect(endPoint);
						attempts++;
						state = 5;
						break;
					case 2:
					case 3:
						state = table[213];
						break;
					case 5:
						state = 7;
						break;
					case 8:
						{
							int selector = (key ^ salt) - 7;
							int current = attempts;
							PushPromiseFrame.Delimiters[190] = (char)((PushPromiseFrame.Delimiters[190] ^ salt) & 253);
							state = (selector ^ current) == 0 ? 1 : 2;
						}
						break;
					default:
						attempts = 0;
						state = buffer[151];
						break;
				}
			}
		}
	}
}
