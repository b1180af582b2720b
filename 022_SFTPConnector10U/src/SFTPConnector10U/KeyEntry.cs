/*
 * Holds one private key read from a PKCS#12 store, with its alias and friendly name; the key is
 * decrypted only when requested.
 */
namespace SFTPConnector10U
{
    using System.IO;
    using System.Runtime.InteropServices;

    internal sealed class KeyEntry
    {
        internal string Alias = "";
        internal string FriendlyName = "";
        internal MC PrivateKey = null;

        [StructLayout(LayoutKind.Auto)]
        internal struct BufferState
        {
            internal MemoryStream Stream;
            internal LZ Data;
            internal int Length;
        }
    }
}
