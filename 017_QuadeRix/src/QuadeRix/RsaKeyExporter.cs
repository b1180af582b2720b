/*
 * Declares an abstract base over PgpKeyBase that subclasses fill in with name-keyed operations:
 * configuring, looking up, activating, removing, sending requests and dispatching packets or
 * element lists. It holds shared transport, handler, current-key, retry and text-buffer fields for
 * those implementations, and supplies one concrete helper for exporting RSA parameters.
 */
using System;
using System.Linq;
using System.Timers;
using System.Management;
using System.Web;
using System.Web.UI;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using MelmeTro;
namespace QuadeRix
{
    internal abstract class RsaKeyExporter : PgpKeyBase
    {
        public abstract void Unregister(String name);
        public abstract void Configure(String name, String host, String user, int port, int timeout, String password, String keyPath, String options, bool enabled);
        public abstract PgpKey Lookup(String name);
        public abstract void SendRequest(String name, String host, String user, String password, String path, String data, int port, int timeout);
        public abstract void Remove(String name);
        public abstract void Activate(String name);
        public abstract void Deactivate(String name);
        public abstract void Dispatch(ElementList elements);
        public abstract void Dispatch(PgpPacket packet);
        internal Keyring Transport;
        internal PgpKey Current;
        internal IRemoteCommands Handler;
        internal int RetryCount;

        internal bool IsReady;
        internal TextBuffer2 Pending;
        /// <summary>
        /// Only forwards source to the PgpKeyBase constructor and sets no fields.
        /// </summary>
        public RsaKeyExporter(Object source) : base(source)
        {
        }
        public abstract void Apply(PgpKey key, bool overwrite, bool validate);
        internal TextBuffer2 Primary;
        internal TextBuffer2 Secondary;

        internal TextBuffer2 Backup;

        /// <summary>
        /// Works for any RSA subtype. When includePrivateParameters is false, only the modulus and
        /// public exponent are returned. When it is true, the private components are included as
        /// well, and the underlying call throws CryptographicException if the key cannot export
        /// them.
        /// </summary>
        internal static RSAParameters ExportRsaParameters<T0>(T0 rsa, bool includePrivateParameters, char marker, short check) where T0 : RSA
        {
            return rsa.ExportParameters(includePrivateParameters);
        }
    }
}
