/*
 * Fills a 32-word key schedule, held in a CbcEncryptor.WordBuffer, from the key and passes every
 * work block through WordCodec.f whatever the cipher mode. Static helpers cast their generic
 * arguments and forward them to string.Concat, CertMgrLib.GetCertContext and
 * SecurityBase.FreeCredentialsHandle, returning each call's result.
 */
namespace HttpOpsl
{
  using nsoftware.Sys.Internal.Public;
  using System.Security.Cryptography;

  internal sealed class DesEncryptor2 : ModeTransformBase
  {
    private CbcEncryptor.WordBuffer encryptSchedule;

    internal DesEncryptor2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
    {
      this.encryptSchedule = new CbcEncryptor.WordBuffer();
      this.encryptSchedule.Words = new System.UInt32[32];
      WordCodec.c(key, 0, this.encryptSchedule.Words);
      this.isReusable = true;
      this.canTransformMultipleBlocks = true;
    }

    protected override void ProcessBlock()
    {
      // Unlike DesDecryptor2, no mode check is made, so every mode takes this one call.
      WordCodec.f(this.workBlock, this.encryptSchedule.Words);
    }

    internal static string ConcatToString<T0, T1, T2, T3>(T1 first, T2 second, T3 third, T0 fourth, int unused1, int unused2)
        where T0 : class
        where T1 : class
        where T2 : class
        where T3 : class
    {
      // Any argument that is not a string throws InvalidCastException at its cast. string.Concat
      // treats null arguments as empty strings.
      return string.Concat((string)(object)first, (string)(object)second, (string)(object)third, (string)(object)fourth);
    }

    internal static nint ResolveCertContext(nint certHandle, short unused1, char unused2)
    {
      return CertMgrLib.GetCertContext(certHandle);
    }

    internal static int ReleaseCredentials<T0>(T0 handle, short unused1, short unused2)
        where T0 : SecHandle
    {
      // The cast to SecHandle always succeeds because of the T0 constraint, and the return value
      // is passed back unchanged.
      return SecurityBase.FreeCredentialsHandle((SecHandle)handle);
    }
  }
}
