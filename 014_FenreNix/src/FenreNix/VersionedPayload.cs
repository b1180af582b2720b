/*
 * Parses a short record from a PacketBuffer: a version from ReadInt16, a length from ReadInt16,
 * then that many payload bytes, read in that order. The two static helpers wrap
 * Encoding.GetByteCount and BitConverter.GetBytes and ignore their trailing check parameters.
 */
using System;
using System.Text;

namespace FenreNix {
internal sealed class VersionedPayload
{
	public const int KindNone = 0;

	public const int KindOne = 1;

	public const int KindTwo = 2;

	public const int KindThree = 3;

	public const int KindFour = 4;

	public const int KindFive = 5;

	public const int KindSix = 6;

	public const int KindSeven = 7;

	public const int KindEight = 8;

	public int Version = 0;

	public byte[] Payload = EnvironmentInfo.EmptyBytes;

	internal VersionedPayload(PacketBuffer buffer) {
		Version = buffer.ReadInt16();
		// The length is read right after the version and sets how many bytes ReadBytes takes, so
		// this read order must match the buffer's layout.
		int length = buffer.ReadInt16();
		Payload = buffer.ReadBytes(length);
	}

	internal static int CountEncodedBytes<T0>(T0 encoding, char[] chars, int index, int count, char check1, int check2) where T0 : Encoding {
		return encoding.GetByteCount(chars, index, count);
	}

	internal static byte[] ToBytes(long value, short check1, int check2) {
		return BitConverter.GetBytes(value);
	}
}
}
