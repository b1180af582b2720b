/*
 * Keyed hash over SHA512 with a 128-byte block, so keys longer than 128 bytes are hashed first.
 * ApplyRequestMethod sets a web request's method.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
   internal sealed class HmacSha512 : KeyedHashBase
   {
      public HmacSha512()
          : this((byte[])null)
      {
      }
      public HmacSha512(byte[] key)
          : base("SHA512", key)
      {
      }
      internal static void ApplyRequestMethod<T0, T1>(T0 request, T1 method, int tag, char flag) where T0 : System.Net.WebRequest where T1 : class
      {
         // A method argument that is not a string is set as null.
         request.Method = method as string;
      }
   }
}
