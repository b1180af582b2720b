using System.Security.Cryptography;

namespace AS2Connector34y
{
   /// <summary>
   ///   Represents the implementation of HMAC-MD5 algorithm that can be used to compute a Message
   ///   Authentication Code (MAC) using the MD5 hash function.
   /// </summary>
   internal sealed class HmacMd5 : KeyedHashBase
   {
      /// <summary>
      ///   Initializes a new instance of the HMAC-MD5 class using an empty key.
      /// </summary>
      public HmacMd5()
          : this((byte[])null)
      {
      }
      /// <summary>
      ///   Initializes a new instance of the HMAC-MD5 class using the specified key data.
      /// </summary>
      /// <param name="key">
      ///   The secret key for HMAC . The key can be any length. If the key is longer than 64 bytes,
      ///   it is hashed using the MD5 hash function.
      /// </param>
      public HmacMd5(byte[] key)
          : base("MD5", key)
      {
      }
      /// <summary>
      /// Returns RSA.ExportParameters for any RSA subclass. Private fields come back only when
      /// includePrivateParameters is true, and tag and flag do not change the result.
      /// </summary>
      internal static RSAParameters ExportRsaParameters<T0>(T0 rsa, bool includePrivateParameters, int tag, short flag) where T0 : RSA
      {
         return (rsa.ExportParameters(includePrivateParameters));
      }
   }
}
