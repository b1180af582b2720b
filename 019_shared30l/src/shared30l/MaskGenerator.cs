/*
 * Declares ComputeSegment(seed, length) for subclasses. A static helper converts an ArrayList to a
 * typed array only when key2 XOR key1 equals 0x53 and returns null otherwise.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace shared30l {
	internal abstract class MaskGenerator {
		public abstract byte[] ComputeSegment(byte[] seed, int length);

		protected MaskGenerator() {}

		internal static Array ToTypedArray(ArrayList list, Type elementType, int key1, int key2) {
			switch (key2 ^ key1) {
				case 0x53:
					return list.ToArray(elementType);
			}

			return null;
		}
	}
}
