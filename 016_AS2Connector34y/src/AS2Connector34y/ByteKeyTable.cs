using System.Security.Cryptography;

namespace AS2Connector34y
{
   /// <summary>
   ///   Represents the implementation of HMAC-SHA384 algorithm that can be used to compute a Message
   ///   Authentication Code (MAC) using the SHA384 hash function.
   /// </summary>
   internal sealed class ByteKeyTable : KeyedHashBase
   {
      internal static byte[] SharedBytes;
      public ByteKeyTable()
          : this((byte[])null)
      {
      }
      public ByteKeyTable(byte[] key)
          : base("SHA384", key)
      {
      }
   }
}
