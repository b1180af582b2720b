using System;
using System.IO;

namespace QuadeRix {
	internal static class BoundsHelper {
		internal static int A(int a, int b, int key1, int key2) {
			return Math.Max(a, b);
		}

		internal static void x<T0>(T0 stream, long position, int key1, int key2) where T0 : Stream {
			stream.Position = position;
		}

		internal static void SetPosition<T0>(T0 stream, long position, int key1, int key2) where T0 : Stream {
			stream.Position = position;
		}
	}
}
