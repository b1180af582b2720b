/*
 * Static helpers: one returns an encoding's maximum byte count for a given character count, and
 * one returns the application's configured connection strings from ConfigurationManager.
 */
using System.Configuration;
using System.Text;

namespace EltaFen {
internal sealed class ConnectionStringLoader : ContentEnvelope
  {

    public ConnectionStringLoader()
    {
    }

    internal static int GetMaxByteCount<T0>(T0 A_0, int A_1, short A_2, short A_3) where T0 : Encoding
    {
      return A_0.GetMaxByteCount(A_1);
    }

    internal static ConnectionStringSettingsCollection LoadConnectionStrings(char A_0, short A_1)
    {
      return ConfigurationManager.ConnectionStrings;
    }
}
}
