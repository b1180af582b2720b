using System;

namespace QuadeRix
{
	/// <summary>Copies an array (a shallow copy), so a caller's buffer is not shared.</summary>
	internal static class SinkBase
	{
		internal static object CloneObject<T0>(T0 array, int key1, int key2)
		{
			return ((Array)(object)array).Clone();
		}
	}
}
