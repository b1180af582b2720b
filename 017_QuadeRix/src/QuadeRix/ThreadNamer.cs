using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace QuadeRix
{
	/// <summary>
	/// Holds the thread-name helper and the native string copy helper. The two keys of l choose
	/// the encoding: when their exclusive or is 80 the copy is UTF-16, otherwise ANSI.
	/// </summary>
	internal static class ThreadNamer
	{
		internal static IntPtr l<T0>(T0 text, int key1, int key2) where T0 : class
		{
			if ((key1 ^ key2) == 80)
			{
				return Marshal.StringToHGlobalUni((string)(object)text);
			}
			return Marshal.StringToHGlobalAnsi((string)(object)text);
		}

		internal static void SetName<T0, T1>(T0 thread, T1 name, int key1, int key2) where T0 : class where T1 : class
		{
			((Thread)(object)thread).Name = (string)(object)name;
		}
	}
}
