/*
 * Implements ElGamal encryption over BigNum values. Keys are imported from or exported to
 * ElGamalParameters, and ExportKey generates a key first when no generator is set. Encrypt pads a
 * message into a block with one byte per modulus byte and returns two byte arrays, g^k mod p and m
 * * y^k mod p. Decrypt needs both arrays plus the private value to rebuild the padded block and
 * strip its padding. A nested Random subclass draws from a cryptographic generator during key
 * generation.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SmtpOpsu
{
  internal sealed class ElGamalAlgorithm : ElGamalAlgorithmBase
  {
  	/// <summary>
  	/// Casts a to System.Version and returns its Major number; c and d are not used.
  	/// </summary>
  	internal static int GetVersionMajor<T0>(T0 a, int c, char d) where T0 : class { return ((System.Version)(object)a).Major; }

    /// <summary>
    /// Holds the generator, public and private values; the modulus is kept on the base class.
    /// </summary>
    private PrimalityTester.KeyMaterial r;

    public ElGamalAlgorithm() : this(false)
    {
    }

    public ElGamalAlgorithm(bool includePrivateParameters)
    {
      this.r = new PrimalityTester.KeyMaterial();
      this.Modulus = (BigNum) null;
      this.r.Generator = (BigNum) null;
      this.r.PublicValue = (BigNum) null;
      this.r.PrivateValue = (BigNum) null;
      this.ValidateKeySize = false;
      // Key size checks in ImportKey run only when this is true.
      this.ValidateKeySize = includePrivateParameters;
      KeySizes[] keySizesArray = new KeySizes[1];
      // Legal sizes run from 512 to 4096 bits in 64-bit steps; 1024 is the default.
      keySizesArray[0] = new KeySizes(512, 4096, 64);
      this.LegalKeySizesValue = keySizesArray;
      this.KeySizeValue = 1024;
    }

    public override byte[] Decrypt(byte[][] rgb)
    {
      byte[] dest = this.DecryptCore(rgb);
      return (byte[]) dest;
    }

    public override byte[][] Encrypt(byte[] rgb)
    {
      byte[][] numArray = this.EncryptBlock(rgb);
      return numArray;
    }

    public override ElGamalParameters ExportKey(bool includePrivateParameters)
    {
      // With no key set, a fresh key pair including the private value is generated first, so P, G
      // and Y are filled before export.
      if (this.r.Generator == null)
        this.GenerateKey(true);
      ElGamalParameters ekKeyParameters = new ElGamalParameters();
      ekKeyParameters.P = ArrayZeroer.GetBytes(this.Modulus);
      ekKeyParameters.G = ArrayZeroer.GetBytes(this.r.Generator);
      ekKeyParameters.Y = ArrayZeroer.GetBytes(this.r.PublicValue);
      if (includePrivateParameters)
        ekKeyParameters.X = ArrayZeroer.GetBytes(this.r.PrivateValue);
      return ekKeyParameters;
    }

    public override void ImportKey(ElGamalParameters ec)
    {
      BigNum bigInteger = (BigNum) null;
      // P must be present with a nonzero IntValue, and G and Y must be present; X is optional and
      // its absence gives a public-only key.
      if (ec.P == null || (bigInteger = new BigNum(1, ec.P)).IntValue() == 0 || (ec.G == null || ec.Y == null))
        throw new CryptographicException("Specified ElGamal parameters are invalid.");
      if (this.ValidateKeySize && !ArrayZeroer.IsLegalKeySize(this.LegalKeySizesValue, bigInteger.BitLength()))
        ArrayZeroer.ThrowIllegalKeySize(this.LegalKeySizesValue);
      // The key size is taken from the modulus bit length even when the size check is off.
      this.KeySizeValue = bigInteger.BitLength();
      this.Modulus = bigInteger;
      this.r.Generator = new BigNum(1, ec.G);
      if (ec.Y != null)
        this.r.PublicValue = new BigNum(1, ec.Y);
      this.r.PrivateValue = ec.X == null ? (BigNum) null : new BigNum(1, ec.X);
    }

    public override string KeyExchangeAlgorithm
    {
      get
      {
        return (string) null;
      }
    }

    public override string SignatureAlgorithm
    {
      get
      {
        return "http://www.w3.org/2000/09/xmldsig#elgamal";
      }
    }

    ~ElGamalAlgorithm()
    {
      this.Dispose(false);
    }

    protected override void Dispose(bool disposing)
    {
    }

    private byte[] DecryptCore(byte[][] rgb)
    {
      if (rgb == null)
        throw new ArgumentNullException("rgb");
      if (rgb.Length != 2)
        throw new CryptographicException("Invlid ElGamal data.");
      if (this.r.Generator == null)
        throw new CryptographicException("ElGamal parameters not set.");
      if (this.r.PrivateValue == null)
        throw new CryptographicException("Cannot decrypt without a private key.");
      // Block length in bytes is the modulus bit length rounded up, 128 for a 1024-bit modulus.
      int num1 = (this.Modulus.BitLength() + 7) / 8;
      BigNum first = new BigNum(1, rgb[0]);
      BigNum second = new BigNum(1, rgb[1]);
      // For a prime p, raising the first part to p - 1 - x gives the inverse of its x-th power by
      // Fermat's little theorem, so multiplying by the second part leaves the padded message.
      BigNum shared = first.ModPow(this.Modulus.Subtract(BigNum.One).Subtract(this.r.PrivateValue), this.Modulus);
      shared = shared.Multiply(second).Mod(this.Modulus);
      byte[] bytes = shared.ToByteArray();
      if (bytes.Length > num1)
        throw new CryptographicException("Invalid cipher text length.");
      // A leading byte above 2 cannot come from the block EncryptBlock builds, so it is rejected.
      if (bytes[0] > (byte) 2)
        throw new CryptographicException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
      int index;
      // Scans from index 1 for the zero byte that ends the nonzero padding.
      for (index = 1; index < bytes.Length && (int) bytes[index] != 0; ++index)
        ;
      // A delimiter at index 8 or earlier means fewer than 8 padding bytes, which is refused.
      if (index < 9)
        throw new CryptographicException("Inadequate amount of padding in encrypted message.");
      if (index == bytes.Length)
        throw new CryptographicException("No delimiter between padding and encrypted data found.");
      // Everything after the delimiter is the message; a delimiter in the last byte yields an
      // empty array.
      byte[] sourceArray = new byte[bytes.Length - index - 1];
      Array.Copy(bytes, index + 1, sourceArray, 0, sourceArray.Length);
      return sourceArray;
    }

    public byte[][] EncryptBlock(byte[] rgb)
    {
      if (rgb == null)
        throw new ArgumentNullException("rgb");
      if (this.r.Generator == null)
        throw new CryptographicException("ElGamal parameters not set.");
      int num = (this.Modulus.BitLength() + 7) / 8;
      // Eleven bytes are reserved: the leading 0 and 2 bytes, at least 8 padding bytes and a zero
      // delimiter, so a 128-byte block takes at most 117 message bytes.
      if (rgb.Length > num - 11)
        throw new CryptographicException("Message too long.");
      byte[] block = new byte[num];
      block[1] = (byte) 2;
      // Padding fills indices 2 through num - rgb.Length - 2, and zero bytes there become 1, so
      // the delimiter at num - rgb.Length - 1 stays the only zero; for a 128-byte block and a
      // 100-byte message, padding is 2..26, the delimiter is 27 and the message is 28..127.
      ArrayZeroer.FillRandom(block, 2, num - rgb.Length - 3);
      for (int index = 2; index < num - rgb.Length - 1; ++index)
      {
        if ((int) block[index] == 0)
          block[index] = (byte) 1;
      }
      Array.Copy(rgb, 0, block, num - rgb.Length, rgb.Length);
      BigNum message = new BigNum(1, block);
      BigNum ephemeral = new BigNum(1, ArrayZeroer.GetRandomBytes(this.KeySizeValue - 1));
      if (ephemeral.CompareTo(this.Modulus.Subtract(BigNum.One)) > 0)
        ephemeral = new BigNum(1, ArrayZeroer.GetRandomBytes(this.KeySizeValue - 1));
      byte[][] numArray = new byte[2][];
      numArray[0] = this.r.Generator.ModPow(ephemeral, this.Modulus).ToByteArray();
      BigNum mask = this.r.PublicValue.ModPow(ephemeral, this.Modulus);
      numArray[1] = message.Multiply(mask).Mod(this.Modulus).ToByteArray();
      return numArray;
    }

    private void GenerateKey(bool includePrivates)
    {
      Random random = new CryptoRandom();
      // When private values are requested, order uses the full size less one bit; otherwise
      // GetExponentSize supplies a shorter bit length.
      int bits = this.KeySizeValue - 1;
      if (!includePrivates)
        bits = this.GetExponentSize(this.KeySizeValue);
      BigNum order = new BigNum(bits, 100, random);
      this.Modulus = new BigNum(this.KeySizeValue, 100, random);
      BigNum square;
      BigNum power;
      // Generators are redrawn until both test powers differ from 1 by IntValue.
      do
      {
        this.r.Generator = new BigNum(this.KeySizeValue / 2, random);
        square = this.r.Generator.ModPow(new BigNum(2, random), this.Modulus);
        power = this.r.Generator.ModPow(order, this.Modulus);
      }
      while (square.IntValue() == 1 || power.IntValue() == 1);
      // The private value is redrawn until it is below p - 1.
      do
      {
        this.r.PrivateValue = new BigNum(this.KeySizeValue, random);
      }
      while (this.r.PrivateValue.CompareTo(this.Modulus.Subtract(BigNum.One)) >= 0);
      this.r.PublicValue = this.r.Generator.ModPow(this.r.PrivateValue, this.Modulus);
    }

    private int GetExponentSize(int n)
    {
      // Maps the modulus bit length to an exponent bit length in steps; for example, 1024 gives
      // 165 and 2048 gives 225.
      if (n <= 512)
        return 119;
      if (n <= 768)
        return 145;
      if (n <= 1024)
        return 165;
      if (n <= 1280)
        return 183;
      if (n <= 1536)
        return 198;
      if (n <= 1792)
        return 212;
      if (n <= 2048)
        return 225;
      if (n <= 2304)
        return 237;
      if (n <= 2560)
        return 249;
      if (n <= 2816)
        return 249;
      if (n <= 3072)
        return 259;
      if (n <= 3328)
        return 269;
      if (n <= 3584)
        return 279;
      if (n <= 3840)
        return 288;
      if (n <= 4096)
        return 296;
      if (n <= 4352)
        return 305;
      if (n <= 4608)
        return 313;
      if (n <= 4864)
        return 320;
      if (n <= 5120)
        return 328;
      return n <= 2560 ? 335 : n / 8 + 200;
    }

    internal static bool IsSurrogatePairAt(char pt, char clc, int smpv, char ppv)
    {
      // Reports whether pt and clc form a surrogate pair, but only when ppv XOR smpv equals 113;
      // otherwise returns false.
      if ((ppv ^ smpv) - 113 != 0)
        return false;
      return char.IsSurrogatePair(pt, clc);
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct ChecksumState
    {
      internal uint Value;
    }

    private sealed class CryptoRandom : Random
    {
      private readonly RandomNumberGenerator generator = new RNGCryptoServiceProvider();

      protected override double Sample()
      {
        byte[] buffer = new byte[8];
        this.generator.GetBytes(buffer);
        // The top 53 bits of a random 64-bit value divided by 2^53 give a double in [0, 1).
        return (BitConverter.ToUInt64(buffer, 0) >> 11) / 9007199254740992.0;
      }

      public override int Next()
      {
        // Because Sample stays below 1, truncation keeps the result between 0 and int.MaxValue -
        // 1.
        return (int) (this.Sample() * int.MaxValue);
      }

      public override int Next(int minValue, int maxValue)
      {
        // The range is computed in long, so the subtraction itself cannot overflow.
        return minValue + (int) (this.Sample() * ((long) maxValue - minValue));
      }

      public override void NextBytes(byte[] buffer)
      {
        // Bytes come straight from the cryptographic generator, bypassing Sample.
        this.generator.GetBytes(buffer);
      }
    }
  }
}
