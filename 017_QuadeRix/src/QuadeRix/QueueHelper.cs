using System;
using System.Data.Common;
using System.Threading;

namespace QuadeRix
{
	internal sealed class QueueHelper
	{
		public static void Close(Object target){
			AesKeySettings.PulseWaiters<object>(target, 60, 96);
		}

		public static void CloseWithTimeout(Object target, int timeout){
			Monitor.Wait(target, timeout);
		}

		internal static DbParameterCollection GetParameters<T0>(T0 command, short keyA, int keyB) where T0 : DbCommand {
			DbParameterCollection expr = (command).Parameters;
			if (expr == null)
				return null;
			return expr;
		}
	}

}
