using System.Threading;

namespace MelmeTro.help.mft
{
	/// <summary>
	/// Whether a thread is still running, for the script engine's event dispatcher.
	/// </summary>
	internal static class pg_op_filedelete_rst
	{
		internal static bool IsThreadAlive<T0>(T0 thread, int key1, int key2) where T0 : class
		{
			return (thread as Thread).IsAlive;
		}
	}
}
