namespace MelmeTro.includes
{
	/// <summary>
	/// Holds the lock helper that the engine's synchronized blocks call (the page of this name is
	/// not among the shipped includes).
	/// </summary>
	internal static class mysqlPortSettingsForm_rst
	{
		/// <summary>
		/// Enters the monitor of lockObject; the caller leaves it in its finally block. The last two
		/// arguments are ignored.
		/// </summary>
		internal static void SyncAcquire<T0>(T0 lockObject, char mark, int check) where T0 : class
		{
			System.Threading.Monitor.Enter(lockObject);
		}
	}
}
