namespace QuadeRix
{
	internal static partial class LetterClassifier
	{
		/// <summary>
		/// A random integer from low to high, both included.
		/// </summary>
		internal static int l(System.Random random, int low, int high, char key1, char key2)
		{
			return random.Next(low, high + 1);
		}

		/// <summary>
		/// Whether a char is a letter, as an XML name may start with.
		/// </summary>
		internal static bool P(char value, char key1, int key2)
		{
			return char.IsLetter(value);
		}
	}
}
