/*
 * Provides the shared base for SFTP connection objects: process-wide line-ending constants and
 * security switches, per-instance charset settings, a first-error-wins error slot, string
 * comparison helpers and a name-based configuration entry point. The static constructor fills the
 * byte constants and turns off platform security when the Mono runtime type can be resolved. Each
 * instance must be given a non-null lock object, which guards LastError and PendingError.
 * ApplyConfig either reads or writes one named setting. Derived classes hook in through the
 * virtual DisposeResources, WriteValue, OnStateChanged and CanRetry members, whose bodies here do
 * nothing.
 */
using System;
using System.Collections;
using System.CodeDom;
using System.Drawing.Design;
using System.Net.Sockets;
using System.Threading;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using SFTPConnector10U;

namespace SFTPConnector10U {
    internal class SftpConnectionBase : System.IDisposable {
        /// <summary>Indicates whether the code is running under the Mono runtime.</summary>
        protected static bool IsMonoRuntime;

        /// <summary>Value of an empty string/zero length byte sequence/empty array.</summary>
        public static byte[] EmptyBytes;

        /// <summary>Value of an empty string/zero length byte sequence/empty array.</summary>
        public static char[] EmptyChars;

        /// <summary>Useful constant arrays.</summary>
        public static byte[] CarriageReturnBytes;

        /// <summary>Useful constant arrays.</summary>
        public static byte[] LineFeedBytes;

        /// <summary>Useful constant arrays.</summary>
        public static byte[] CrLfBytes;

        /// <summary>Useful constant arrays.</summary>
        public static byte[] DoubleCrLfBytes;

        /// <summary>Line-end marker.</summary>
        public static string NewLine;

        /// <summary>Line-end marker converted to byte array</summary>
        public static byte[] NewLineBytes;

        /// <summary>Value of directory delimiter for platform-specific file path definition.</summary>
        public static string Backslash;

        /// <summary>
        /// Static, so a change made through ApplyConfig on any instance affects every connection in
        /// the process; the static constructor sets it to false under Mono.
        /// </summary>
        public static bool UsePlatformSecurity;

        /// <summary>
        /// Static and off by default; ApplyConfig also passes each new value to
        /// CryptoProviderFactory.O.
        /// </summary>
        public static bool UseFipsCompliant;

        internal bool IsAuthenticated;
        internal bool IsBusy;
        internal bool IsAborted;
        internal NamespaceEntry State;
        internal int Timeout;
        internal IListingSink Options;
        internal bool IsSecure;
        internal bool IsStarted;
        internal ObjectList Logger;
        internal string HostName;
        internal Credentials Credentials;
        internal string LogPrefix;
        internal System.Collections.Hashtable Properties;
        internal bool IsOpened;
        internal bool IsClosing;
        internal int Flags;
        internal int BufferSize;
        internal int RetryCount;
        internal byte[] Buffer;
        internal Certificate Transport;
        internal int ProtocolVersion;
        internal string Username;
        internal string Passphrase;
        internal bool IsConnecting;
        internal IDataSink SecurityContext;

        static SftpConnectionBase() {
            IsMonoRuntime = false;
            EmptyBytes = new byte[0];
            EmptyChars = new char[0];
            CarriageReturnBytes = new byte[1];
            LineFeedBytes = new byte[1];
            CrLfBytes = new byte[2];
            DoubleCrLfBytes = new byte[4];
            UsePlatformSecurity = true;
            UseFipsCompliant = false;
            CarriageReturnBytes[0] = 13;
            LineFeedBytes[0] = 10;
            CrLfBytes[0] = 13;
            CrLfBytes[1] = 10;
            DoubleCrLfBytes[0] = 13;
            DoubleCrLfBytes[1] = 10;
            DoubleCrLfBytes[2] = 13;
            DoubleCrLfBytes[3] = 10;
            NewLine = "\r\n";
            // NewLine must already be assigned here, because its bytes are encoded from it.
            NewLineBytes = PemCodec.EncodeUtf8(NewLine);
            Backslash = "\\";
            // Any exception from this call is swallowed, so static initialization always carries
            // on to the Mono check.
            try {
                ItemEnumerator.GetConfigSection<string>("", 47, 35);
            } catch (System.Exception) {
            }
            // Resolving the "Mono.Runtime" type is the only Mono test, and it runs after
            // UsePlatformSecurity has been set to true, so the false set here wins.
            if (TypeHelpers.ResolveType<string>("Mono.Runtime", 195, 'ù') != null) {
                IsMonoRuntime = true;
                UsePlatformSecurity = false;
            }
        }

        public bool AutoFlush = false;

        /// <summary>
        /// Holds the charset mode written by SetTimeout and the charset name written by
        /// SetHostName.
        /// </summary>
        protected internal ConfigStore Store = new ConfigStore(false);

        /// <summary>Error conveying failure code information.</summary>
        protected internal SftpException2 LastError = null;

        /// <summary>
        /// Thrown by ThrowPendingErrors, but only when LastError is null on that call.
        /// </summary>
        protected internal SftpException2 PendingError = null;

        protected internal bool IsDisposed = false;

        /// <summary>Lock object for thread synchronization.</summary>
        protected internal object SyncRoot = null;

        protected internal SftpConnectionBase(object lockObject) {
            // The lock is set first, so a null lockObject throws error 202 before any other state
            // is touched.
            SetSyncRoot(lockObject);
            // GetEncodingFlag is virtual and called from the constructor, so an override runs
            // before the derived class's constructor body has run.
            SetTimeout(GetEncodingFlag());
        }

        /// <summary>Destructor.</summary>
        ~SftpConnectionBase() {
            try {
                // Exceptions are suppressed here, because an exception escaping a finalizer would
                // end the process.
                Dispose();
            } catch {
            }
        }

        /// <summary>Releases the Resources associated with an object.</summary>
        public void Dispose() {
            try {
                // The first call passes true and any later call passes false, because IsDisposed
                // is only set in the finally block. An override can use this to release managed
                // resources once.
                DisposeResources(!IsDisposed);
            } finally {
                IsDisposed = true;
                CipherModeTransform2.ReleaseHandle<object>(this, 593, 587);
            }
        }

        /// <summary>Releases the Resources</summary>
        public virtual void DisposeResources(bool disposing) {
        }

        /// <summary>This function is used to define synchronization object: it is necessary for apps that share some common synchronization object.</summary>
        public void SetSyncRoot(object lockObject) {
            // Error code 202 is also used for unknown config names in ApplyConfig.
            if ((lockObject == null)) {
                throw new SftpException2(202, "Synchronization object cannot be null.");
            }
            SyncRoot = lockObject;
        }

        protected internal virtual int GetEncodingFlag() {
            // Yields 1 only when the default encoding's code page is 932, otherwise 0. The result
            // becomes the initial charset mode.
            if (ProfileManager.GetCodePage<System.Text.Encoding>(PemCodec.DefaultEncoding(), 897, 'ΰ') == 932) {
                return 1;
            } else {
                return 0;
            }
        }

        public virtual void OnStateChanged(bool direction) {
        }

        public virtual bool CanRetry() {
            return false;
        }

        /// <summary>Sets charset mode value for class instance.</summary>
        public virtual void SetTimeout(int charsetMode) {
            // Despite the name, this stores the charset mode in Store. The "charsetmode" entry of
            // ApplyConfig reads and writes through it.
            Store.E(charsetMode);
        }

        /// <summary>Returns charset mode value for class instance.</summary>
        public virtual int GetTimeout() {
            int result = Store.Q();
            return result;
        }

        /// <summary>Sets charset value for class instance.</summary>
        public virtual void SetHostName(string charsetName) {
            // Despite the name, this stores the charset name in Store. The "charset" and
            // "encoding" config entries use it.
            Store.i(charsetName);
        }

        /// <summary>Returns charset value of a class instance.</summary>
        public virtual string GetHostName() {
            IEquatable<string> result = Store.P();
            // The value from Store is cast to string, so a stored object of any other type would
            // throw InvalidCastException.
            return (string)(object)result;
        }

        public virtual void SetError(Exception e) {
            object lockObject;
            ArchiveSettings.EnterLock<object>(lockObject = SyncRoot, 512, 631);
            try {
                // A null argument clears the slot. A non-null error is recorded only when the slot
                // is empty, so the first error is kept and later ones are dropped until a clear or
                // a throw.
                if ((e == null)) {
                    LastError = null;
                } else {
                    if ((LastError == null)) {
                        // Errors that are not SftpException2 are wrapped, so every caller of
                        // LastError sees one exception type.
                        LastError = (e is SftpException2 ? (SftpException2)e : new SftpException2(e));
                    }
                }
            } finally {
                NamedAddress.Unlock<object>(lockObject, 9, 102);
            }
        }

        protected internal SftpException2 GetLastError() {
            object result = LastError;
            return result as SftpException2;
        }

        protected internal void ThrowPendingErrors() {
            object lockObject;
            ArchiveSettings.EnterLock<object>(lockObject = SyncRoot, 543, 616);
            try {
                // The finally clears the field before the throw leaves the method, so each stored
                // error is thrown only once. Only one error leaves per call: PendingError waits
                // for the next call whenever LastError was set.
                if ((LastError != null)) {
                    try {
                        throw LastError;
                    } finally {
                        LastError = null;
                    }
                }
                if ((PendingError != null)) {
                    try {
                        throw PendingError;
                    } finally {
                        PendingError = null;
                    }
                }
            } finally {
                NamedAddress.Unlock<object>(lockObject, 153, 246);
            }
        }

        protected internal virtual string ApplyConfig(ConfigEntry config) {
            System.IConvertible result;
            // Each branch follows the same rule: when config.V() is true, the current value is
            // returned as a string and nothing changes; otherwise the value is taken from the
            // entry and an empty string is returned.
            if (config.u("UsePlatformSecurityAPI")) {
                if (config.V()) {
                    result = RandomSource.JoinValues<object, object>("", (object)UsePlatformSecurity, 'ŏ', 278);
                    return result as string;
                }
                UsePlatformSecurity = config.n();
            } else if (config.u("UseManagedSecurityAPI")) {
                if (config.V()) {
                    result = RandomSource.JoinValues<object, object>("", (object)!UsePlatformSecurity, 'ɀ', 537);
                    return result as string;
                }
                UsePlatformSecurity = !config.n();
            } else if (config.u("UseFIPSCompliantAPI")) {
                if (config.V()) {
                    result = RandomSource.JoinValues<object, object>("", (object)UseFipsCompliant, 'ô', 173);
                    return result as string;
                }
                UseFipsCompliant = config.n();
                CryptoProviderFactory.O(UseFipsCompliant);
            } else if (config.u("CryptoProvider")) {
                if (config.V()) {
                    result = CryptoProviderFactory.Y().q();
                    return result as string;
                }
                CryptoProviderFactory.X(config.D());
            } else if (config.u("charset") || config.u("encoding")) {
                if (config.V()) {
                    result = GetHostName();
                    return result as string;
                }
                SetHostName(config.a());
            } else if (config.u("charsetmode")) {
                if (config.V()) {
                    result = RandomSource.JoinValues<object, object>("", (object)GetTimeout(), 'g', 62);
                    return result as string;
                }
                SetTimeout(config.t());
            } else {
                // Any name not matched above fails with error 202, and the name goes into the
                // message.
                throw new SftpException2(202, "Unknown config property name \"" + config.B() + "\".");
            }
            result = "";
            return result as string;
        }

        /// <summary>Returns the value of specified configuration parameter.</summary>
        public string GetConfigValue(string propertyName) {
            // The entry is built from the property name alone and handed to ApplyConfig. Whether
            // that call reads or writes depends on the entry's own V() result.
            IComparable<string> result = ApplyConfig(new ConfigEntry(propertyName));
            return (string)(object)result;
        }

        /// <summary>Checks the status of last called method and reports it.</summary>
        public void ReportError(SftpException2 e) {
            // A null error reports code 0 with "OK". Otherwise the error's own code and text are
            // passed on.
            if ((e != null)) {
                WriteValue(e.a(), e.D());
            } else {
                WriteValue(0, "OK");
            }
        }

        /// <summary>Error event trigger handler.</summary>
        public virtual void WriteValue(int code, string text) {
        }

        public int GetByteCount(string s) {
            int result = HttpFileReceiver.GetStringLength<string>(s, 598, 'ȃ');
            return result;
        }

        public virtual int CompareStrings(string str1, string str2) {
            int result = TripleDesHelper.CompareStrings<string, string>(str1, str2, 79, '8');
            return result;
        }

        /// <summary>Compare s1 to s2 using ordinal comparison (case sensitive).
        /// Return value is greater than 0 if s1 is greater than s2, less than 0 if s1 is less than s2 and 0 if they are equal.</summary>
        public virtual int CompareOrdinal(string str1, string str2) {
            // Each string is first passed through ReadEnvironmentVariable, and the two returned
            // values are then compared with CompareTo.
            int result = SetOfAttributeEntries.ReadEnvironmentVariable<string>(str1, 869, 785).CompareTo(SetOfAttributeEntries.ReadEnvironmentVariable<string>(str2, 948, 960));
            return result;
        }

        /// <summary>Compare s1 to s2 at the first count characters.
        /// Return value is greater than 0 if s1 is greater than s2, less than 0 if s1 is less than s2 and 0 if they are equal.</summary>
        public virtual int CompareSegments(string str1, string str2, int count) {
            // Each string is cut to a prefix whose length is GetMinimum of its own length and
            // count. The two prefixes are then compared with CompareTo, so the lengths of the two
            // prefixes can differ.
            int H = MelmeTro.SftpconnectorOps.Util.GetMinimum(HttpFileReceiver.GetStringLength<string>(str1, 695, 'ˢ'), count, 564, 'ɴ');
            int length = MelmeTro.SftpconnectorOps.Util.GetMinimum(HttpFileReceiver.GetStringLength<string>(str2, 57, 'l'), count, 344, 'Ę');

            int T = PemCodec.Substring(str1, 0, H).CompareTo(PemCodec.Substring(str2, 0, length));
            return T;
        }
    }
}
