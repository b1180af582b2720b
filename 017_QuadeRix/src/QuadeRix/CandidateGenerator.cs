namespace QuadeRix
{
	/// <summary>
	/// The prime candidates of CryptoHelper.FindCandidate: low, low + step, low + 2 step, ... up to
	/// high, skipping those with a small prime factor.
	/// </summary>
	internal sealed class CandidateGenerator
	{
		private static readonly int[] smallPrimes = { 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47 };

		private BigNumber next;
		private readonly BigNumber high;
		private readonly BigNumber step;

		internal CandidateGenerator(BigNumber low, BigNumber high, BigNumber step)
		{
			this.next = low;
			this.high = high;
			this.step = step;
		}

		/// <summary>The next candidate, or null once past high.</summary>
		internal BigNumber g()
		{
			while (this.next.CompareTo(this.high) <= 0)
			{
				BigNumber candidate = this.next;
				this.next = this.next.Add(this.step);
				if (!HasSmallFactor(candidate))
				{
					return candidate;
				}
			}
			return null;
		}

		private static bool HasSmallFactor(BigNumber value)
		{
			foreach (int prime in smallPrimes)
			{
				BigNumber divisor = BigNumber.ValueOf(prime);
				if (value.CompareTo(divisor) > 0 && value.Mod(divisor).Equals(BigNumber.Zero))
				{
					return true;
				}
			}
			return false;
		}
	}
}
