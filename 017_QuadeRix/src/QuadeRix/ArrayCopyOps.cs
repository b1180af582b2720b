using System;

namespace QuadeRix {
	internal static class ArrayCopyOps {
		internal static void i<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2) where T0 : class where T1 : class {
			Array.Copy(source as Array, sourceIndex, destination as Array, destinationIndex, length);
		}
	}
}
