/*
 * Holds a UTCTime or GeneralizedTime value as text under tag 23 or 24. IsEnabled fills TimeText
 * from the current UTC clock and then picks the tag. Encode writes the result of ArraySlicer.rU
 * for TimeText. Decoding adopts whatever tag the stream reports instead of checking it.
 */
using System;

namespace shared30l {
  /// <summary>
  /// This class implements UTC Time
  /// </summary>
  internal sealed class Asn1Time : Asn1Object {
    internal string TimeText = "";

    public Asn1Time(): base() {
      Tag = 23;
    }

    public Asn1Time(string timeText) {
      Tag = 23;
      this.TimeText = timeText;
    }

    public void IsEnabled() {
      this.TimeText = FormatCurrentTime();
      // The tag stays 23 (UTCTime) only when StringChecks.e on the new text returns 13; any other
      // result selects 24 (GeneralizedTime).
      if (StringChecks.e(TimeText, 376, 283) == 13)
        Tag = 23;
      else
        Tag = 24;
    }

    private static string FormatCurrentTime() {
      string utcTime = CryptoParameters.ConcatStrings(ItemResultCallback.CurrentUtcTime(150, 135).ToString("yyMMddHHmmss", EventBridge.GetInvariantDateFormat(982, 1017)),
                   "Z", 988, 963);
      string generalizedTime = CryptoParameters.ConcatStrings(ItemResultCallback.CurrentUtcTime(459, 474).ToString("yyyyMMddHHmmss", EventBridge.GetInvariantDateFormat(933, 906)),
                   "Z", 647, 664);

      // Both strings are built on each call, but before 2050 the two-digit-year yyMMddHHmmss form
      // plus "Z" is returned; from 2050 on the four-digit-year form is used.
      if (ItemResultCallback.CurrentUtcTime(1014, 999).Year < 2050)
        return utcTime;

      return generalizedTime;
    }

    public override void Encode(AsnStream stream) {
      stream.WriteRawBytes(ArraySlicer.rU(TimeText), Tag);
    }

    public override void DecodeFrom(AsnStream stream) {
      TimeText = ArraySlicer.ry(stream.ReadContentBytes());
      // Tag is read from the stream rather than checked, so content read under either 23 or 24
      // keeps its own tag for a later Encode.
      Tag = stream.GetHeader();
    }
    #region Misc Utilities
    internal static void SetSignatureAlgorithm(byte[] algorithm, ref nsoftware.Sys.Internal.Public.CERT_INFO info, int key1, int key2) {
      nsoftware.Sys.Internal.Public.CertMgrLib.SetCertInfoSignatureAlg(algorithm, ref info);
    }
    internal static void SetHashValue(System.Collections.Hashtable table, object key, object value, int key1, int key2) {
      table[key] = value;
    }
    internal static bool ConvertToBoolean(object value, int key1, int key2) {
      // Convert.ToBoolean gives false for null and throws when the value cannot be converted.
      bool result = Convert.ToBoolean(value);
      return result;
    }
    #endregion
  }
}
