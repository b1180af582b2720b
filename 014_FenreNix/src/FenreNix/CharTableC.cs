using System;

namespace FenreNix
{
    /// <summary>
    /// The certificate store a Certificate uses under the managed security API: Emit opens the
    /// store of the type asked for with the managed store that reads it (system stores,
    /// PKCS #12 files and blobs, PEM and other encoded stores), and every other call goes to it.
    /// </summary>
    internal sealed class CharTableC : IBusGateway
    {
        private IBusGateway store = new CertificateStore();

        public void Emit(int code, byte[] data, string name)
        {
            if (code == 0 || code == 1)
            {
                store = new CertificateStore3();
            }
            else if (code == 2 || code == 3)
            {
                store = new FileCertificateStore();
            }
            else if (code >= 6)
            {
                store = new CertificateStore();
            }
            else
            {
                throw new CodecException(271, "Store type not supported.");
            }
            store.Emit(code, data, name);
        }

        public void DeliverPacket(string name, int code, int flags, Certificate certificate, ConfigurationRecord record, TrackedArrayList items, string target, int port, string value)
        {
            store.DeliverPacket(name, code, flags, certificate, record, items, target, port, value);
        }

        public void RelayPacket(string name, int code, int flags, Certificate certificate, ConfigurationRecord record, TrackedArrayList items, string target, int port, string value)
        {
            store.RelayPacket(name, code, flags, certificate, record, items, target, port, value);
        }

        public void Attach(CertificateStore2 target) { store.Attach(target); }

        public void Detach(string name) { store.Detach(name); }

        public ConfigurationRecord FetchPayload(string name, byte[] data) { return store.FetchPayload(name, data); }

        public void Bind(string name, string value) { store.Bind(name, value); }

        public Certificate[] FindRoutes(string name) { return store.FindRoutes(name); }

        public IntPtr GetHandle() { return store.GetHandle(); }

        public int GetCount2() { return store.GetCount2(); }

        public string BuildKey(string name, string value) { return store.BuildKey(name, value); }

        public bool HasRoute(string name) { return store.HasRoute(name); }

        public string ResolveName(string name) { return store.ResolveName(name); }

        public KeyPairHandle Open(string name, string value) { return store.Open(name, value); }

        public string Encode(string name, byte[] data) { return store.Encode(name, data); }

        public IPublicKey Create(string name, byte[] data) { return store.Create(name, data); }

        public void Schedule(string name, string target, string value, int interval) { store.Schedule(name, target, value, interval); }

        public void Store(byte[] data, string name, string value, int flags) { store.Store(data, name, value, flags); }

        public void Reset() { store.Reset(); }

        public void Release(IntPtr handle) { store.Release(handle); }

        public string ComputeDigest(byte[] data, long length, int flags) { return store.ComputeDigest(data, length, flags); }
    }
}
