using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace AS2Connector34y
{
   /// <summary>
   ///   Represents the implementation of HMAC-SHA256 algorithm that can be used to compute a
   ///   Message Authentication Code (MAC) using the SHA256 hash function.
   /// </summary>
   internal sealed class HmacSha256 : KeyedHashBase
   {
      public HmacSha256()
          : this((byte[])null)
      {
      }
      public HmacSha256(byte[] key)
          : base("SHA256", key)
      {
      }
      /// <summary>
      /// Returns match.Groups directly. Tag and flag do not change the result.
      /// </summary>
      internal static GroupCollection GetMatchGroups<T0>(T0 match, short tag, char flag) where T0 : Match
      {
         return match.Groups;
      }
      /// <summary>
      /// Carries an input stream, a size and a certificate together.
      /// </summary>
      internal sealed class StreamState
      {
         internal InputStream Handle;
         internal int Size;
         internal Certificate Owner;
      }
   }
}
