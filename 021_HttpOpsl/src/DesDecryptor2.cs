/*
 * Fills a 32-word round-key array from the key and passes each work block with that array to
 * WordCodec, choosing the call by cipher mode.
 */
namespace HttpOpsl
{
  using nsoftware.Sys.Internal.Public;
  using System.Security.Cryptography;

  internal sealed class DesDecryptor2 : FeedbackTransformBase
  {
    internal DesDecryptor2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
    {
      this.RoundKeys = new uint[32];
      WordCodec.c(key, 0, this.RoundKeys);
      this.isReusable = true;
      this.canTransformMultipleBlocks = true;
    }

    protected override void ProcessBlock()
    {
      // CFB and OFB use the same WordCodec.f call as DesEncryptor2.ProcessBlock, and every other
      // mode uses WordCodec.x.
      if (this.cipherMode == CipherMode.CFB || this.cipherMode == CipherMode.OFB)
      {
        WordCodec.f(this.workBlock, this.RoundKeys);
      }
      else
      {
        WordCodec.x(this.workBlock, this.RoundKeys);
      }
    }

    internal static System.Net.IPHostEntry ResolveHostEntry<T0>(T0 hostName, int unused1, char unused2)
        where T0 : class
    {
      // The cast needs hostName to be a string, and any other reference type throws
      // InvalidCastException.
      return System.Net.Dns.GetHostEntry((string)(object)hostName);
    }
  }
}
