namespace HttpOpsQ {
	/// <summary>
	/// The three codes that AO sets in its static constructor.
	/// </summary>
	internal class Ri {
		internal static int T, E, x;
	}
}
