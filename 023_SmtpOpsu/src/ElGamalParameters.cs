/*
 * Carries ElGamal key parts as byte arrays, with P, G and Y for a public key and X for the private
 * value. It also has static helpers: three pass-through wrappers over Array.Copy, and two gated
 * helpers for socket options and regex groups.
 */
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace SmtpOpsu
{
  internal sealed class ElGamalParameters
  {
  	/// <summary>
  	/// Both copy f elements from a at index c to d at index e; g and h are ignored.
  	/// </summary>
  	internal static void CopyBlock<T0, T1>(T0 a, int c, T1 d, int e, int f, int g, char h) { System.Array.Copy((System.Array)(object)a, c, (System.Array)(object)d, e, f); }
  	internal static void CopyBytes<T0, T1>(T0 a, int c, T1 d, int e, int f, int g, char h) { System.Array.Copy((System.Array)(object)a, c, (System.Array)(object)d, e, f); }

    public byte[] P = (byte[]) null;
    public byte[] G = (byte[]) null;
    public byte[] Y = (byte[]) null;
    public byte[] X = (byte[]) null;

    internal static void b<T0, T1>(T0 a, int c, T1 d, int e, int f, int g, int h)
    {
      System.Array.Copy((System.Array)(object)a, c, (System.Array)(object)d, e, f);
    }

    internal static void ApplySocketOption<T0, T1>(
      T1 a,
      SocketOptionLevel c,
      SocketOptionName d,
      T0 e,
      short f,
      short g)
      where T1 : Socket
    {
      // Sets the option only when f XOR g equals 125; otherwise the socket is left unchanged.
      if ((f ^ g) - 125 != 0)
        return;
      a.SetSocketOption(c, d, (object) e);
    }

    internal static GroupCollection GetMatchGroups<T0>(T0 a, short c, short d) where T0 : Match
    {
      // Returns null unless c XOR d equals 125, so callers must handle a null result.
      if ((c ^ d) - 125 != 0)
        return null;
      return a.Groups;
    }
  }
}
