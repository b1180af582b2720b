using System.Reflection;

namespace QuadeRix
{
	internal static class MethodInvoker
	{
		/// <summary>
		/// Calls the method on the target (null for a static method) with the given arguments.
		/// </summary>
		internal static object Invoke<T0, T1>(T0 method, T1 target, object[] args, int key1, int key2) where T0 : MethodBase
		{
			return method.Invoke(target, args);
		}
	}
}
