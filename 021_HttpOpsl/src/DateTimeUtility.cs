using System;

namespace HttpOpsl {
internal sealed class DateTimeUtility {
    internal sealed class TimestampBuffer {
        internal int Count;
        internal long Timestamp;
        internal byte[] Data;
        internal TimestampBuffer() {
        }
    }
    internal static long GetUnixTimeMilliseconds() {
        long result;
        DateTime now = XteaEncryptor2.GetUtcNowOrDefault(418, 506);
        result = (AesCipher3.GcmDecryptor.ComputeTicks(ref now, 290, 329) - 621355968000000000L) / 10000L;
        return result;
    }
    internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length) {
        if (length <= 0) {
            return;
        }
        CertificateUtilities.o<Array, Array>(source, sourceIndex, destination, destinationIndex, length, 522, 'ȃ');
    }
}
} // namespace HttpOpsl
