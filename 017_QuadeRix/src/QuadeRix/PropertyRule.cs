/*
 * Holds a maximum and minimum count for a property and tests a value against each bound, both
 * bounds inclusive.
 */
namespace QuadeRix
{
	internal sealed class PropertyRule
	{
		private int maxLevel = 0;
		private int minLevel = 0;

		internal PropertyRule(int max, int min)
		{
			maxLevel = max;
			minLevel = min;
		}

		public bool IsWithinMax(int value)
		{
			return value <= maxLevel;
		}

		public bool IsAboveMin(int value)
		{
			return value >= minLevel;
		}
	}
}
