/*
 * Reads zlib-wrapped compressed data: the first Read checks the two-byte header, each later chunk
 * from the base decompressor is also handed to the checksum object, and VerifyTrailer compares the
 * four footer bytes with that object's result.
 */
using System.IO;

namespace EltaFen
{
    internal sealed partial class ZlibInflateStream : 
  DecompressionInputStream
  {
    private static int FooterLength = 4;
    private AsnBinary.Wrapper checksum;

    public ZlibInflateStream(StreamAdapter2 f)
      : this(f, true)
    {
    }

    private void ReadHeader()
    {
      int num1 = this.baseStream.ReadByte();
      if (num1 == -1)
        throw new IOException("The ZLIB header is invalid.");
      int num2 = this.baseStream.ReadByte();
      if (num2 == -1)
        throw new IOException("The ZLIB header is invalid.");
      // The low nibble of the first byte is the compression method, and only 8 (deflate) passes.
      if ((num1 & (int) byte.MaxValue & 15) != 8)
        throw new IOException("Unsupported compression algorithm, or stream is not in zlib format.");
      // A high nibble above 7 is rejected, so 0x78 gives 112 and passes.
      if ((num1 & (int) byte.MaxValue & 240) > 112)
        throw new IOException("Unsupported LZ77 window size.");
      if ((num2 & 32) == 32)
        throw new IOException("Dictionaries are not supported.");
      // For 0x78 0x9C the 16-bit value is 30876, which is 31 × 996, so it passes.
      if (((num1 & (int) byte.MaxValue) << 8 | num2 & (int) byte.MaxValue) % 31 != 0)
        throw new IOException("FCHECK value is incorrect.");
      this.position += 2L;
      // Set here so the header is parsed only once.
      this.verifying = true;
    }

    public override int Read(byte[] f, int l, int m)
    {
      if (!this.verifying)
        this.ReadHeader();
      int length = base.Read(f, l, m);
      this.checksum.Payload.l(f, l, length);
      return length;
    }

    protected internal override void VerifyTrailer()
    {
      byte[] numArray1 = (byte[]) ZlibInflateStream.ReadFooter(ZlibInflateStream.FooterLength);
      byte[] numArray2 = this.checksum.Payload.r();
      for (int index = 0; index < numArray1.Length; ++index)
      {
        if ((int) numArray1[index] != (int) numArray2[index])
          throw new ArchiveException(127, "The Adler-32 checksum is incorrect.");
      }
    }
  }
}
