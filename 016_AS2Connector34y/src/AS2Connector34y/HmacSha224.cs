/*
 * Keyed hash over SHA224; KeyedHashBase picks a 64-byte block for it.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
   internal sealed class HmacSha224 : KeyedHashBase
   {
      public HmacSha224()
          : this((byte[])null)
      {
      }
      public HmacSha224(byte[] key)
          : base("SHA224", key)
      {
      }
   }
}
