/*
 * Verifies CRC-32 values against the running Checksum, either from an 8-byte header or from
 * StoredCrc on completion, then completes an owned inner segment.
 */
using System.Security.Cryptography;

namespace App.Operations {
  internal sealed class Crc32Segment : SegmentBase {
    protected internal override void VerifyCrc32() {
      // First read the header.
      byte[] data = ReadBytes(HeaderSize);
      // Then check the CRC.
      long crc = (ReadInt32(data, 0, 4) & 0xFFFFFFFF);
      int type = ReadInt32(data, 4, 4);
      bool correct = (crc == Checksum.GetValue());
      if (!correct)
        throw new ChecksumException(127, "The CRC-32 checksum is incorrect.");
    }
    static Crc32Segment() {
      HeaderSize = 8;
    }
    public override void Complete() {
      if (IsCompleted) return;
      // A zero StoredCrc skips the check.
      if (this.StoredCrc != 0 && Checksum != null && (uint) this.StoredCrc != Checksum.GetValue())
        throw new ChecksumException(127, "The CRC checksum is incorrect.");
      if (OwnsInnerSegment)
        InnerSegment.Complete();
      IsCompleted = true;
    }
  }
}
