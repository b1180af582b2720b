/*
 * Keyed hash over RIPEMD160 with a 64-byte block; a null key becomes empty.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
   internal sealed class HmacRipemd160 : KeyedHashBase
   {
      public HmacRipemd160()
          : this((byte[])null)
      {
      }
      public HmacRipemd160(byte[] key)
          : base("RIPEMD160", key)
      {
      }
   }
}
