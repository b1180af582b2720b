namespace QuadeRix
{
	internal sealed class ObjectIdentifierType : Asn1ObjectIdentifier
	{
		public ObjectIdentifierType()
		{
		}

		internal static bool IsFiniteNumber(double a, int c, int d)
		{
			// Selects the test by key: a key of 0 checks NaN, 1 checks infinity, and any other
			// value returns false.
			int key = (d ^ c) - 44;
			if (key == 0)
			{
				return double.IsNaN(a);
			}
			if (key == 1)
			{
				return double.IsInfinity(a);
			}
			return false;
		}
	}
}
