using System.Threading;

namespace ZipOpsc
{
	/// <summary>
	/// The wait and wake helpers SessionConfiguration calls on its lock: CheckIndex waits up to
	/// the given milliseconds, Discard wakes every waiter.
	/// </summary>
	internal sealed class ArrayHelper
	{
		internal static void CheckIndex(object target, int milliseconds)
		{
			Monitor.Wait(target, milliseconds);
		}

		internal static void Discard(object target)
		{
			Monitor.PulseAll(target);
		}
	}
}
