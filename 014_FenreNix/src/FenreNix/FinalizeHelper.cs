namespace FenreNix
{
	/// <summary>
	/// Takes an object that was disposed off the finalizer queue.
	/// </summary>
	internal static class FinalizeHelper
	{
		internal static void Suppress<T0>(T0 target, int key1, int key2) {
			System.GC.SuppressFinalize(target);
		}
	}
}
