/*
 * Encrypts and decrypts short messages with ElGamal arithmetic over four IntegerEncoder values:
 * keyState.Primary, Modulus, Order and keyState.Secondary. Keys come from SetKeyInfo, or from
 * GenerateKeys when GetKeyInfo finds Modulus null. EncryptPayload pads the message into a block of
 * (key bits + 7) / 8 bytes and returns a two-part array, which DecryptPayload takes back, checks
 * and unpads. FormatSignature and ParseSignature only route to DecryptPayload and EncryptPayload.
 * CryptoRandom supplies the randomness for key generation.
 */
using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
   /// <summary>
   ///   Implements ElGamal public-key encryption.
   /// </summary>

   //  http://en.wikipedia.org/wiki/ElGamal_encryption

   internal sealed class ElGamalAlgorithm : SignatureKeyBase
   {
      /// <summary>
      /// When true, SetKeyInfo passes LegalKeySizesValue to BitMath.V whenever BitMath.f rejects
      /// the imported size; when false, any size is taken.
      /// </summary>
      private bool strictKeySize;
      /// <summary>
      /// Primary is exported as Modulus and its J() fixes the block length; Secondary is the
      /// private value, and null there makes DecryptPayload throw.
      /// </summary>
      private BoundaryReadStream.StreamPair keyState;
      public ElGamalAlgorithm()
          : this(false)
      {
      }
      public ElGamalAlgorithm(bool bkey_only)
      {
         this.keyState = new BoundaryReadStream.StreamPair();
         this.keyState.Primary = null;
         this.Modulus = null;
         this.Order = null;
         this.keyState.Secondary = null;
         strictKeySize = bkey_only;
         // Sizes run from 512 to 4096 bits in steps of 64; the default 1024 gives 128-byte blocks.
         this.LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 4096, 64) };
         KeySizeValue = 1024;
      }

      public override byte[] FormatSignature(byte[][] rgb)
      {
         return this.DecryptPayload(rgb);
      }
      public override byte[][] ParseSignature(byte[] rgb)
      {
         return this.EncryptPayload(rgb);
      }
      /// <summary>
      /// Export mapping: keyState.Primary goes out as Modulus, the Modulus field as Generator,
      /// Order as PublicValue and keyState.Secondary as PrivateValue; SetKeyInfo reads them back
      /// the same way.
      /// </summary>
      public override ElGamalParameters GetKeyInfo(bool fIncludePrivateParameters)
      {
         if (this.Modulus == null)
         {
            this.GenerateKeys(true);
         }

         var rgbElGamalParameters = new ElGamalParameters();
         rgbElGamalParameters.Modulus = BitMath.l(this.keyState.Primary);
         rgbElGamalParameters.Generator = BitMath.l(this.Modulus);
         rgbElGamalParameters.PublicValue = BitMath.l(this.Order);

         if (fIncludePrivateParameters)
         {
            rgbElGamalParameters.PrivateValue = BitMath.l(this.keyState.Secondary);
         }

         return rgbElGamalParameters;
      }
      public override void SetKeyInfo(ElGamalParameters parameters)
      {
         if ((parameters.Modulus == null) || (parameters.Generator == null) || ((parameters.PublicValue == null)))
         {
            throw new CryptographicException("Specified ElGamal parameters are invalid.");
         }

         IntegerEncoder newRgbPrime = new IntegerEncoder(1, parameters.Modulus);

         // An imported modulus for which Q() returns 0 is rejected before any state changes.
         if (newRgbPrime.Q() == 0)
            throw new CryptographicException("Specified ElGamal parameters are invalid.");

         if (strictKeySize && (!BitMath.f(LegalKeySizesValue, newRgbPrime.J())))
            BitMath.V(LegalKeySizesValue);

         // The key size follows the imported modulus, so later block lengths match it.
         KeySizeValue = newRgbPrime.J();

         this.keyState.Primary = newRgbPrime;
         this.Modulus = new IntegerEncoder(1, parameters.Generator);
         if (parameters.PublicValue != null)
            this.Order = new IntegerEncoder(1, parameters.PublicValue);
         // A missing private value clears any earlier one, so a public-only import cannot decrypt.
         if (parameters.PrivateValue != null)
            this.keyState.Secondary = new IntegerEncoder(1, parameters.PrivateValue);
         else
            this.keyState.Secondary = null;
      }
      public override string KeyExchangeAlgorithm
      {
         get { return null; }
      }
      public override string SignatureAlgorithm
      {
         get { return ("http://www.w3.org/2000/09/xmldsig#elgamal"); }
      }

      //
      // IDisposable methods
      //

      ~ElGamalAlgorithm()
      {
         Dispose(false);
      }

      protected override void Dispose(bool disposing)
      {
      }

      /// <summary>
      /// Takes the pair that EncryptPayload produces, in the same order, and needs both the public
      /// state and the private value.
      /// </summary>
      private byte[] DecryptPayload(byte[][] rgb)
      {
         if (rgb == null)
            throw new ArgumentNullException("rgb");

         if (rgb.Length != 2)
            throw new CryptographicException("Invlid ElGamal data.");

         if (this.Modulus == null)
            throw new CryptographicException("ElGamal parameters not set.");

         if (this.keyState.Secondary == null)
            throw new CryptographicException("Cannot decrypt without a private key.");

         // Rounds the bit length up to whole bytes, e.g. 1024 bits gives (1024 + 7) / 8 = 128.
         int maxIndex = (this.keyState.Primary.J() + 7) / 8;

         var c1 = new IntegerEncoder(1, rgb[0]);
         var c2 = new IntegerEncoder(1, rgb[1]);

         var decrypted = c1.i(this.keyState.Primary.D(IntegerEncoder.d).D(this.keyState.Secondary), this.keyState.Primary);
         decrypted = decrypted.L(c2).K(this.keyState.Primary);

         byte[] decrypt_byte = decrypted.F();

         // reconstruct the data to be returned
         if (decrypt_byte.Length > maxIndex)
            throw new CryptographicException("Invalid cipher text length.");
         // The leading byte must be 0x00, 0x01 or 0x02.
         if (decrypt_byte[0] > 0x02)
            throw new CryptographicException("Invalid cipher text. The data may not have been encrypted " +
                                             "with the public key corresponding to the specified private key data.");

         int j;
         // Scans from index 1 for the first zero byte, which marks the end of the padding.
         for (j = 1; (j < decrypt_byte.Length) && (decrypt_byte[j] != 0x00); j++) ;
         // A zero at index 9 or later means at least eight padding bytes came before it.
         if (j < 9)
            throw new CryptographicException("Inadequate amount of padding in encrypted message.");
         if (j == decrypt_byte.Length)
            throw new CryptographicException("No delimiter between padding and encrypted data found.");


         // Everything after the zero is the message, e.g. 128 bytes with the zero at index 10 give
         // 117 bytes.
         byte[] data = new byte[decrypt_byte.Length - j - 1];
         Buffer.BlockCopy(decrypt_byte, j + 1, data, 0, data.Length);
         byte[] return_value = data;

         return return_value;
      }

      /// <summary>
      /// Needs Modulus, Order and keyState.Primary set, through SetKeyInfo or GetKeyInfo.
      /// </summary>
      public byte[][] EncryptPayload(byte[] rgb)
      {
         if (rgb == null)
            throw new ArgumentNullException("rgb");

         if (this.Modulus == null)
            throw new CryptographicException("ElGamal parameters not set.");
         int maxIndex = (this.keyState.Primary.J() + 7) / 8;

         // Eleven bytes are reserved for framing, so a 1024-bit key takes at most 128 - 11 = 117
         // bytes.
         if (rgb.Length > maxIndex - 11)
            throw new CryptographicException("Message too long.");
         var temp1 = new byte[maxIndex];

         // temp1[0] stays zero from the allocation, and 0x02 marks the padding type that
         // DecryptPayload accepts.
         temp1[1] = 0x02;
         BitMath.w(temp1, 2, maxIndex - rgb.Length - 3);
         // Rewrites zeros to 0x01 so that DecryptPayload's scan cannot stop inside the padding;
         // the loop ends one byte before the message.
         for (int j = 2; j < maxIndex - rgb.Length - 1; j++)
         {
            if (temp1[j] == 0x00)
               temp1[j] = 0x01;
         }
         // The message is right-aligned, ending at the last byte of the block.
         Buffer.BlockCopy(rgb, 0, temp1, maxIndex - rgb.Length, rgb.Length);
         var data = new IntegerEncoder(1, temp1);

         // check to ensure y (the random integer chosen) is acceptable
         var y = new IntegerEncoder(1, BitMath.c(this.KeySizeValue - 1));
         // The value is redrawn at most once; there is no loop.
         if (y.Us(this.keyState.Primary.D(IntegerEncoder.d)) > 0)
            y = new IntegerEncoder(1, BitMath.c(this.KeySizeValue - 1));

         // calculate c1 and c2
         var rgbSymmetricKey = new byte[2][];
         // Element 0 depends only on y, while element 1 folds in the padded message;
         // DecryptPayload reads them in this order.
         rgbSymmetricKey[0] = this.Modulus.i(y, this.keyState.Primary).F();
         var temp2 = this.Order.i(y, this.keyState.Primary);
         rgbSymmetricKey[1] = data.L(temp2).K(this.keyState.Primary).F();

         byte[][] return_value = rgbSymmetricKey;
         return return_value;
      }

      /// <summary>
      /// Only called from GetKeyInfo, with bLegacy true.
      /// </summary>
      private void GenerateKeys(bool bLegacy)
      {
         var rgb = new CryptoRandom();

         // With bLegacy true the bit count is KeySizeValue - 1, e.g. 1023 for the default size.
         int numGoodPrimeBits = this.KeySizeValue - 1;
         if (!bLegacy)
         {
            numGoodPrimeBits = GetSubgroupBits(KeySizeValue);
         }

         var temp3 = new IntegerEncoder(numGoodPrimeBits, 100, rgb);
         this.keyState.Primary = new IntegerEncoder(KeySizeValue, 100, rgb);

         do
         {
            // Keeps drawing Modulus candidates of half the key size until neither of the two
            // checks returns 1.
            this.Modulus = new IntegerEncoder(KeySizeValue / 2, rgb);
         } while ((this.Modulus.i(new IntegerEncoder(2, rgb), this.keyState.Primary).Q() == 1) || (this.Modulus.i(temp3, this.keyState.Primary).Q() == 1));

         do
         {
            // Redraws the private value until it compares below the value derived from Primary.
            this.keyState.Secondary = new IntegerEncoder(KeySizeValue, rgb);
         } while (this.keyState.Secondary.Us(this.keyState.Primary.D(IntegerEncoder.d)) >= 0);

         this.Order = this.Modulus.i(this.keyState.Secondary, this.keyState.Primary);
      }

      /// <summary>
      /// Maps the modulus bit count to a subgroup bit count, e.g. 1024 gives 165, while anything
      /// above 5120 uses nBits / 8 + 200, so 6144 gives 968.
      /// </summary>
      private static int GetSubgroupBits(int nBits)
      {
         if (nBits <= 512)
            return 119;
         else if (nBits <= 768)
            return 145;
         else if (nBits <= 1024)
            return 165;
         else if (nBits <= 1280)
            return 183;
         else if (nBits <= 1536)
            return 198;
         else if (nBits <= 1792)
            return 212;
         else if (nBits <= 2048)
            return 225;
         else if (nBits <= 2304)
            return 237;
         else if (nBits <= 2560)
            return 249;
         else if (nBits <= 2816)
            return 249;
         else if (nBits <= 3072)
            return 259;
         else if (nBits <= 3328)
            return 269;
         else if (nBits <= 3584)
            return 279;
         else if (nBits <= 3840)
            return 288;
         else if (nBits <= 4096)
            return 296;
         else if (nBits <= 4352)
            return 305;
         else if (nBits <= 4608)
            return 313;
         else if (nBits <= 4864)
            return 320;
         else if (nBits <= 5120)
            return 328;
         else
            return (nBits / 8 + 200);
      }

      /// <summary>
      /// Replaces Random's sequence with bytes from RNGCryptoServiceProvider.
      /// </summary>
      private sealed class CryptoRandom : Random
      {
         private readonly RNGCryptoServiceProvider source = new RNGCryptoServiceProvider();

         protected override double Sample()
         {
            byte[] bytes = new byte[8];
            source.GetBytes(bytes);
            // Keeps the top 53 of 64 random bits and divides by 2^53, so the result lies in [0, 1)
            // and never reaches 1.
            return (BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
         }

         public override int Next()
         {
            return (int)(Sample() * int.MaxValue);
         }

         public override int Next(int minValue, int maxValue)
         {
            // The subtraction is done in long, so a range such as int.MinValue to int.MaxValue
            // does not overflow.
            return minValue + (int)(Sample() * ((long)maxValue - minValue));
         }

         public override void NextBytes(byte[] buffer)
         {
            source.GetBytes(buffer);
         }
      }
   }
}
