namespace HttpOpsp {
	/// <summary>
	/// The three status constants that StatusCodes sets in its static constructor.
	/// </summary>
	internal class StatusBase {
		internal static int R, s, D;
	}
}
