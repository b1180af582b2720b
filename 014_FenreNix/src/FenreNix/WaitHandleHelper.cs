namespace FenreNix
{
	/// <summary>
	/// Waits on the handle of an asynchronous operation until it is signalled.
	/// </summary>
	internal sealed class WaitHandleHelper
	{
		internal static bool WaitFor<T0>(T0 handle, int key1, int key2) where T0 : System.Threading.WaitHandle {
			return handle.WaitOne();
		}
	}
}
