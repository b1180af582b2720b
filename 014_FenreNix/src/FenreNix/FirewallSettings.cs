namespace FenreNix
{
	/// <summary>
	/// Holds the state of the SHA-1 hasher: Words the five chaining words, Schedule the 80-word
	/// message schedule, Rounds the count of bytes held in the block buffer.
	/// </summary>
	internal sealed class FirewallSettings
	{
		internal sealed class KeyState
		{
			internal uint[] Words;

			internal uint[] Schedule;

			internal int Rounds;
		}
	}
}
