namespace HttpOperations {
	/// <summary>
	/// The three settings that ConstantDefaults sets in its static constructor.
	/// </summary>
	internal class ConstantsBase {
		internal static int X, u, P;
	}
}
