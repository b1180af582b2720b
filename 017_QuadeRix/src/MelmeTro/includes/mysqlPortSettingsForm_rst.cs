namespace MelmeTro.includes
{
	/// <summary>
	/// The MySQL port's settings form (see DatabaseSettingsForm); it also holds the lock helper
	/// that the engine's synchronized blocks call.
	/// </summary>
	internal sealed class mysqlPortSettingsForm_rst : DatabaseSettingsForm
	{
		public mysqlPortSettingsForm_rst() : base("servername port user password database")
		{
		}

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
