/*
 * Holds one private key from a PKCS#12 store: its alias, its friendly name and its still-encrypted
 * key structure, defaulting to empty strings and null.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Timers;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace QuadeRix{
    internal sealed class StoreEntry {
        internal string Alias = "";
        internal string FriendlyName = "";
        internal DerivedPairSequenceCodec PrivateKey = null;

    }

}
