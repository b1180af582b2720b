/*
 * Keyed hash over SHA1 with a 64-byte block; the parameterless constructor passes null.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
   internal sealed class HmacSha1 : KeyedHashBase
   {
      public HmacSha1()
          : this((byte[])null)
      {
      }
      public HmacSha1(byte[] key)
         : base("SHA1", key)
      {
      }
   }
}
