/*
 * Computes an Adler-32 checksum over bytes fed in through any number of Update calls. GetValue
 * packs the two sums into one number, and GetHash writes that number as four big-endian bytes.
 */
namespace SyleNia
{
  internal sealed class Adler32Checksum : IBlockReader
  {
    internal int FirstSum;
    internal int SecondSum;
    internal int Modulus = 65521;

    public Adler32Checksum()
    {
      this.FirstSum = 1;
      this.SecondSum = 0;
    }

    public void Update(byte[] buffer, int offset, int count)
    {
      int index = offset;
      while (index < offset + count)
      {
        this.FirstSum = (this.FirstSum + ((int) buffer[index] & (int) byte.MaxValue)) % this.Modulus;
        this.SecondSum = (this.SecondSum + this.FirstSum) % this.Modulus;
        ++index;
      }
    }

    public long GetValue()
    {
      long value = ((long) this.SecondSum << 16) + (long) this.FirstSum;
      return value;
    }

    public byte[] GetHash()
    {
      long value = this.GetValue();
      byte[] bytes = new byte[4];
      int index = 0;
      while (index < 4)
      {
        // The shifts of 24, 16, 8 and 0 take the bytes from high to low. For example, after Update
        // on the single byte 97 both sums are 98, the value is 0x00620062 and the bytes are 00 62
        // 00 62.
        bytes[index] = (byte) (value >> 24 - 8 * index & (long) byte.MaxValue);
        ++index;
      }
      return bytes;
    }

    static Adler32Checksum()
    {
      AsnResolverElement.RegisterResolver();
    }
  }
}
