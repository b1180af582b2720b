using System;

namespace HttpOpsl {
internal sealed class UnixTimeConverter {
    private static long epochMilliseconds;
    static UnixTimeConverter() {
        DateTime dateTime = new DateTime(1970, 1, 1);
        DateTime dateTime2 = new DateTime(1, 1, 1);
        TimeSpan timeSpan = TimeHelpers.Subtract(dateTime, dateTime2, 743, 720);
        UnixTimeConverter.epochMilliseconds = ByteStream.GetTicks(ref timeSpan, 611, 515) / 10000L;
    }
    public static long ToUnixTime(long ticks) {
        DateTime dateTime = new DateTime(ticks);
        dateTime = XteaEncryptor2.ToUniversalTimeOrDefault(ref dateTime, 338, 379);
        return AesCipher3.GcmDecryptor.ComputeTicks(ref dateTime, 998, 909) / 10000L - UnixTimeConverter.epochMilliseconds;
    }
}
} // namespace HttpOpsl
