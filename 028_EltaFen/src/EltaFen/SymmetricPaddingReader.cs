/*
 * Provides one static helper that returns the Padding mode set on a SymmetricAlgorithm instance.
 */
using System.Security.Cryptography;

namespace EltaFen {
internal  sealed class SymmetricPaddingReader : OctetStringValue
  {

    public SymmetricPaddingReader()
    {
    }

    internal static PaddingMode GetPaddingMode<T0>(T0 A_0, short A_1, char A_2) where T0 : SymmetricAlgorithm
    {
      return A_0.Padding;
    }
}
}
