/*
 * Non-generic SortedList with add-or-replace, lookup and key count, plus static helpers that act
 * only when their two trailing arguments XOR to a set value.
 */
using System;
using System.Collections;
using nsoftware.Sys.Internal.Public;

namespace FenreNix
{
	internal class SortedListHelper : SortedList {
		public void SafeAdd(object key, object value) {
			// A non-negative index means the key is present, so the old entry is removed first and
			// Add never meets a duplicate.
			bool missing = ParseUtilities.FindKeyIndex<SortedList, object>(this, key, 'Ƹ', 'Ɵ') < 0;
			if (!missing) {
				SortedListHelper2.RemoveSortedEntry<object, SortedList>(this, key, 218, 247);
			}
			Add(key, value);
		}
		public object Lookup(object key) {
			object value = AesKeyDerivation.LookupValue<SortedList, object>(this, key, 265, 'ŝ');
			return value;
		}
		public int KeyCount()
		{
			int count = base.Keys.Count;
			return count;
		}
		internal static double RoundUp(double value, short seed, char key) {
			// This constant is returned unless seed XOR key equals 118; only then is the input
			// rounded up.
			double result = 0.7107720307991071;
			if ((seed ^ key) - 118 == 0) {
				result = Math.Ceiling(value);
			}
			return result;
		}
		internal static bool PointersEqual(System.IntPtr first, nint second, char key, char seed)
		{
			bool equal = false;
			if ((seed ^ key) - 66 == 0) {
				equal = first == second;
			}
			return equal;
		}
		internal static byte[] GetSecBufferBytes(SecBuffer buffer, short seed, int key) {
			System.Array result = null;
			// Without the matching pair, the method returns null rather than a buffer.
			if ((seed ^ key) - 10 == 0) {
				result = SSLSockFilter.GetBuffer(buffer);
			}
			return (byte[])(object)result;
		}
	}
}
