using System;

namespace QuadeRix {
    internal sealed class PointerSupport : ProtocolChannel {
        public PointerSupport(object first, object second) : base(first, second) {
        }

        // The component's SSL client certificate and accepted server certificate.
        public CertificateRecord GetKeyInfoCertificate() { return GetSslCertificate(); }
        public void SetKeyInfoCertificate(CertificateRecord certificate) { SetSslCertificate(certificate); }
        public CertificateRecord GetAcceptCertificate() { return GetTrustedCertificate(); }
        public void SetAcceptCertificate(CertificateRecord certificate) { SetTrustedCertificate(certificate); }

        // The connection's settings under the names SecureClient calls them (in the order of its
        // wrappers and of the defaults its constructor sets).
        public bool IsOpen() { return GetAcceptData(); }
        public void SetFlag(bool value) { SetAcceptData(value); }
        public int GetPort() { return GetBytesSent(); }
        public bool GetFlag() { return IsConnected(); }
        public void SetBoolOption(bool value) { SetConnectionActive(value); }
        public void WriteBytes(byte[] data) { Send(data); }
        public bool IsPassiveEnabled() { return GetTcpKeepAlive(); }
        public void SetPassiveEnabled(bool value) { SetTcpKeepAlive(value); }
        public bool IsSslEnabled() { return GetLinger(); }
        public void SetSslEnabled(bool value) { SetLinger(value); }
        public string GetHostName() { return GetRemoteHost(); }
        public int GetPortNumber() { return GetRemotePort(); }
        public void SetPortNumber(int port) { SetRemotePort(port); }
        public int GetSslMode() { return GetSslStartMode(); }
        public void SetPortValue(int value) { SendSingleByte(value); }
        public void WriteByteValue(int value) { SendShortCommand(value); }
        public void SetIntOption(int value) { SendIntCommand(value); }
        public bool IsSslCompressed() { return GetSigningCertificate(); }
        public void SetSslCompressed(bool value) { SetBuffering(value); }
        public void SetSslBytes(byte[] data) { SendAll(data); }
        public void SetSslFlags(int value) { SendByteCommand(value); }
        public void SetSslLevel(int value) { SendCharCommand(value); }
        // Connecting to a host on the set remote port, starting SSL on the connection, sending data.
        public void SetSslHost(string host) { Connect(host, GetRemotePort()); }
        public void ConnectSsl() { StartSsl(); }
        public void SetSslPayload(byte[] data) { Send(data); }

        /// <summary>
        /// Returns 15 instead of the pointer value unless key XOR salt equals 107.
        /// </summary>
        internal static long PointerToLong(ref IntPtr pointer, char key, short salt) {
            if ((key ^ salt) - 107 == 0) {
                return pointer.ToInt64();
            }
            return 15L;
        }

        /// <summary>
        /// Returns null unless key XOR salt equals 6.
        /// </summary>
        internal static byte[] GetDerEncoded(nint handle, int key, char salt) {
            if ((key ^ salt) - 6 == 0) {
                return nsoftware.Sys.Internal.Public.CertLib.GetDEREncoded(handle) as byte[];
            }
            return null;
        }
    }
}
