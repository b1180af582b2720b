namespace EltaFen {
    using System.Diagnostics;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Holds connection settings plus a few pass-through helpers; -1 in Retries, MaxRows and
    /// PageSize and null strings mean the value was not set.
    /// </summary>
    internal sealed class ConnectionOptions {
        public const int StateNone = 0;
        public const int StateValue = 1;
        public const int StateLimit = 4;
        public const int StateIdle = 0;
        public const int StateActive = 1;
        public const int StateClosed = 2;
        public const int StateUnknown = 3;
        public int Retries = -1;
        public string Host = null;
        public string Token = null;
        public string UserName = null;
        public string Password = null;
        public string Database = null;
        public string Server = null;
        public int TimeoutSeconds = 60;
        public string ConnectionString = null;
        public int Mode = 0;
        public string Path = null;
        public string Protocol = null;
        public int MaxRows = -1;
        public int PageSize = -1;

        public ConnectionOptions() { }

        /// <summary>
        /// Casts both arguments to string, so passing any other class type throws
        /// InvalidCastException; a null text throws NullReferenceException. The trailing key
        /// arguments are ignored.
        /// </summary>
        internal static int IndexOfText<T0, T1>(T0 text, T1 value, short key1, int key2) where T0 : class where T1 : class {
            return ((string)(object)text).IndexOf((string)(object)value);
        }

        /// <summary>
        /// Returns the certificate's signature algorithm OID unchanged; the key arguments play no
        /// part.
        /// </summary>
        internal static Oid GetSignatureAlgorithm<T0>(T0 certificate, char key1, int key2) where T0 : X509Certificate2 {
            return certificate.SignatureAlgorithm;
        }

        /// <summary>
        /// Reading Id of a process that was never started throws InvalidOperationException.
        /// </summary>
        internal static int GetProcessId<T0>(T0 process, short key1, char key2) where T0 : Process {
            return process.Id;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ConnectionState2 {
            internal bool IsOpen;
            internal ProgressSink Owner;
            internal bool IsDirty;
        }
    }
}
