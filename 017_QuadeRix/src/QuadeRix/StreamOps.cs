using System.IO;

namespace QuadeRix {
	internal static class StreamOps {
		internal static void k<T0>(T0 stream, int key1, int key2) where T0 : Stream {
			stream.Flush();
		}
	}
}
