/*
 * Holds encoded bytes with a header-length count, plus a helper returning a Uri's host.
 */
using System;

namespace AS2Connector34y
{
    internal sealed class EncodedPayload
    {
        internal byte[] Bytes;

        internal int HeaderLength = 0;

        internal static string ExtractHost<T>(T uri, int key1, char key2) where T : Uri
        {
            return uri.Host;
        }
    }
}
