/*
 * An attribute element that inherits PfxExporter's type-and-values encoding. Its comparer returns
 * string.CompareOrdinal only when keyA XOR keyB equals 93, and 12 otherwise.
 */
using System.Runtime.InteropServices;

namespace FenreNix {
	internal sealed class OrdinalComparer : PfxExporter {
		[StructLayout(LayoutKind.Auto)]
		internal struct ExportBuffer {
			internal byte[] Bytes;

			internal int Start;

			internal int Length;
		}

		internal static int CompareStrings<T0, T1>(T0 strA, T1 strB, int keyA, short keyB) where T0 : class where T1 : class {
			int result = 12;
			if ((keyA ^ keyB) == 93) {
				result = string.CompareOrdinal((string)(object)strA, (string)(object)strB);
			}

			return result;
		}
	}
}
