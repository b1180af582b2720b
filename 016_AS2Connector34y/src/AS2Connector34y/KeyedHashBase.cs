using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
   /// <summary>
   /// HMAC over any hash CreateHashAlgorithm can build, with an inner pad of 0x36 and an outer pad
   /// of 0x5C, each blockSize bytes long.
   /// </summary>
   internal abstract class KeyedHashBase : KeyedHashAlgorithm
   {
      private int blockSize = 64;
      private bool hashStarted;
      private IpHelper.HashState state;

      protected KeyedHashBase(string strName, byte[] rgbKey)
      {
         this.state = new IpHelper.HashState();
         hashStarted = false;
         this.state.PrimaryHasher = null;
         this.state.SecondaryHasher = null;
         this.state.Buffer = null;
         this.state.Length = 0;
         // The order matters: SetBlockSize allocates the pads, InitializeHash creates the hashers
         // ApplyKey needs for long keys, and only then is the key applied.
         SetBlockSize(strName);
         InitializeHash(strName);
         Key = rgbKey;
      }

      public void SetBlockSize(string strName)
      {
         //  control what algorithms we let them use
         if (0 == String.Compare(strName, "SHA1", StringComparison.OrdinalIgnoreCase))
         {
            blockSize = 64;
         }
         else if (0 == String.Compare(strName, "SHA224", StringComparison.OrdinalIgnoreCase))
         {
            blockSize = 64;
         }
         else if (0 == String.Compare(strName, "SHA256", StringComparison.OrdinalIgnoreCase))
         {
            blockSize = 64;
         }
         else if (0 == String.Compare(strName, "SHA384", StringComparison.OrdinalIgnoreCase))
         {
            // SHA384 and SHA512 work on 128-byte blocks; every other accepted name uses 64.
            blockSize = 128;
         }
         else if (0 == String.Compare(strName, "SHA512", StringComparison.OrdinalIgnoreCase))
         {
            blockSize = 128;
         }
         else if (0 == String.Compare(strName, "MD5", StringComparison.OrdinalIgnoreCase))
         {
            blockSize = 64;
         }
         else if (0 == String.Compare(strName, "RIPEMD160", StringComparison.OrdinalIgnoreCase))
         {
            blockSize = 64;
         }
         else
         {
            // Any other name is rejected here, before any hasher is created.
            throw new CryptographicException("Keyed hash algorithm " + strName + " is not supported.");
         }
         // The pads are reallocated as zeros, so a key set before this call must be applied again.
         this.state.Salt = new byte[blockSize];
         this.state.Digest = new byte[blockSize];
      }

      public void InitializeHash(string strName)
      {
         this.state.Label = strName;
         this.state.PrimaryHasher = CreateHashAlgorithm(this.state.Label);
         this.state.SecondaryHasher = CreateHashAlgorithm(this.state.Label);
         this.hashStarted = false;
         // HashValue holds HashSizeValue in bytes, so 256 bits gives 32.
         this.HashSizeValue = BitMath.S(this.state.SecondaryHasher);
         this.HashValue = new byte[this.HashSizeValue / 8];
      }
      protected virtual HashAlgorithm CreateHashAlgorithm(string strName)
      {
         return (HashAlgorithm)BitMath.d(strName);
      }

      public override byte[] Key
      {
         get { return (byte[])base.Key; }
         // Setting the key goes through ApplyKey, so the pads are rebuilt on every change.
         set { ApplyKey(value); }
      }

      public void ApplyKey(byte[] rgbKey)
      {
         int i;

         // check if this is already initialized
         if (this.hashStarted == true)
            throw new CryptographicException("Cannot set key once hashing has begun.");

         // if the key is null, substitute the default key
         if (rgbKey == null)
         {
            // An empty key leaves both pads as plain runs of 0x36 and 0x5C.
            KeyValue = new byte[0];
         }
         else if (rgbKey.Length > blockSize)
         {
            // Keys longer than blockSize are replaced through CipherBase.T with PrimaryHasher
            // before padding.
            KeyValue = CipherBase.T(state.PrimaryHasher, rgbKey, 988, 921);
         }
         else
         {
            KeyValue = (byte[])rgbKey.Clone();
         }
         // Clearing first zero-fills short keys out to blockSize and removes the bytes of any
         // earlier, longer key.
         for (i = 0; i < blockSize; i++)
         {
            this.state.Salt[i] = 0;
            this.state.Digest[i] = 0;
         }
         Buffer.BlockCopy(KeyValue, 0, state.Salt, 0, KeyValue.Length);
         Buffer.BlockCopy(KeyValue, 0, state.Digest, 0, KeyValue.Length);
         for (i = 0; i < blockSize; i++)
         {
            this.state.Salt[i] = (byte)(this.state.Salt[i] ^ 0x36);
            this.state.Digest[i] = (byte)(this.state.Digest[i] ^ 0x5C);
         }
      }

      //  IDisposeable methods not already implemented in HashAlgorithm

      protected override void Dispose(bool disposing)
      {
         base.Dispose(disposing);
      }

      /// <summary>
      ///   Initializes the two underlying hash algorithm implementations to prepare the
      ///   HMAC  instance to compute a hash.
      /// </summary>
      public override void Initialize()
      {
         // The key and pads are kept, and the next HashCore starts again with the inner pad.
         hashStarted = false;
         this.state.Length = 0;
         (this.state.PrimaryHasher).Initialize();
         (this.state.SecondaryHasher).Initialize();
      }

      /// <summary>
      ///   HashCore is the main work method for HMAC. It is called repeatedly until all of the
      ///   data has been passed into the HMAC .
      /// </summary>
      /// <param name="rgb">The data to hash.</param>
      /// <param name="ib">The index into <paramref name="rgb" /> of the first byte to hash.</param>
      /// <param name="cb">The number of bytes in <paramref name="rgb" /> to hash.</param>
      protected override void HashCore(byte[] rgb, int ib, int cb)
      {
         if (hashStarted == false)
         {
            (this.state.PrimaryHasher).Initialize();
            // The inner pad goes in first, once per message.
            SetTaskCommand.ComputeHashBlock(this.state.PrimaryHasher, this.state.Salt, 0, blockSize, this.state.Salt, 0, 587, 574);
            this.state.Buffer = new byte[blockSize];
            hashStarted = true;
         }

         // Input is gathered into blockSize chunks. With 64-byte blocks, 100 bytes feed one full
         // block and hold 36 for the next call or HashFinal.
         int pb = 0;
         while (pb < cb)
         {
            int left = cb - pb;

            int space = (this.state.Buffer).Length - state.Length;
            int todo = (left < space) ? left : space;

            Buffer.BlockCopy(rgb, ib + pb, state.Buffer, state.Length, todo);
            this.state.Length += todo;
            pb += todo;

            // When we fill up the buffer we hash it and continue.
            if (this.state.Length == (this.state.Buffer).Length)
            {
               SetTaskCommand.ComputeHashBlock(this.state.PrimaryHasher, this.state.Buffer, 0, this.state.Buffer.Length, this.state.Buffer, 0, 1022, 907);
               this.state.Length = 0;
            }
         }

         return;
      }

      protected override byte[] HashFinal()
      {
         if (hashStarted == false)
         {
            HashCore(new byte[0], 0, 0);
         }
         // Complete the inner hashing
         HashFeeder.v(this.state.PrimaryHasher, this.state.Buffer, 0, this.state.Length, 702, 734);
         // This is reset so the next message starts with an empty buffer.
         this.state.Length = 0;
         hashStarted = false;
         // Finalize the original hash algorithm
         byte[] temp = BitMath.R(this.state.PrimaryHasher);

         // Hash the final hash to complete the outer hash
         CryptoContext.ResetHash(this.state.SecondaryHasher, 174, 145);
         // The outer hash covers the outer pad and then the inner result.
         SetTaskCommand.ComputeHashBlock(this.state.SecondaryHasher, this.state.Digest, 0, blockSize, this.state.Digest, 0, 263, 370);
         HashFeeder.v(this.state.SecondaryHasher, temp, 0, temp.Length, 519, 615);

         // Copy out the right number of bytes for hash output
         Buffer.BlockCopy(BitMath.R(this.state.SecondaryHasher), 0, HashValue, 0, this.HashSizeValue / 8);

         // Return the hash value
         return HashValue;
      }
   }
}
