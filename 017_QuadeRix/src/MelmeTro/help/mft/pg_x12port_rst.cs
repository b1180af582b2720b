namespace MelmeTro.help.mft {
    using System.Net;
    using System.Net.Sockets;
    using nsoftware.Sys.Internal.Public;

    /// <summary>
    /// The X12 port help page; the certificate store and the socket helpers reach the native
    /// calls through it.
    /// </summary>
    internal sealed partial class pg_x12port_rst {
        internal static void ConnectSocket<T0, T1>(T1 socket, T0 endPoint, int key, int check) where T0 : EndPoint where T1 : Socket {
            socket.Connect(endPoint);
        }

        internal static void AddCertificate(nint store, byte[] encoded, int disposition, ref nint context, char key, int check) {
            System.IntPtr added = context;
            CertLib.AddEncodedCertToStore(store, encoded, disposition, ref added);
            context = added;
        }

        internal static void SignCertificate(nint provider, int keySpec, CERT_INFO certInfo, CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm, byte[] encoded, ref int length, int key, int check) {
            CertMgrLib.CryptSignAndEncodeCertificate(provider, keySpec, certInfo, signatureAlgorithm, encoded, ref length);
        }
    }
}
