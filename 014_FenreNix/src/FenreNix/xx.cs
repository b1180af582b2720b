namespace FenreNix
{
	/// <summary>
	/// Releases the credentials handle that a connection acquired for its secure channel.
	/// </summary>
	internal sealed class xx
	{
		internal static int d<T0>(T0 handle, int key1, char key2) where T0 : nsoftware.Sys.Internal.Public.SecHandle {
			return nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(handle);
		}
	}
}
