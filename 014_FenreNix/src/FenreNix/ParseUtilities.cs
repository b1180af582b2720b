/*
 * Groups integer code constants, two mutable field holders for a connection and a security
 * context, a small result struct, and two static generic helpers. The holders carry no logic, so
 * callers fill and read their fields directly. The helpers keep no state and simply pass through
 * to SortedList.IndexOfKey and int.Parse.
 */
namespace FenreNix {
    internal sealed class ParseUtilities {
        /// <summary>
        /// The constants are plain values with gaps in the sequence; no code here gives them a
        /// meaning.
        /// </summary>
        internal const int Code100 = 100;
        internal const int Code101 = 101;
        internal const int Code102 = 102;
        internal const int Code103 = 103;
        internal const int Code104 = 104;
        internal const int Code105 = 105;
        internal const int Code106 = 106;
        internal const int Code111 = 111;
        internal const int Code112 = 112;
        internal const int Code113 = 113;
        internal const int Code114 = 114;
        internal const int Code115 = 115;
        internal const int Code116 = 116;
        internal const int Code117 = 117;
        internal const int Code118 = 118;
        internal const int Code119 = 119;
        internal const int Code120 = 120;
        internal const int Code121 = 121;
        internal const int Code122 = 122;
        internal const int Code124 = 124;
        internal const int Code125 = 125;
        internal const int Code126 = 126;
        internal const int Code127 = 127;
        internal const int Code128 = 128;
        internal const int Code129 = 129;
        internal const int Code130 = 130;
        internal const int Code131 = 131;
        internal const int Code132 = 132;
        internal const int Code133 = 133;
        internal const int Code134 = 134;
        internal const int Code135 = 135;
        internal const int Code150 = 150;
        internal const int Code151 = 151;
        internal const int Code152 = 152;
        internal const int Code153 = 153;
        internal const int Code154 = 154;
        internal const int Code155 = 155;
        internal const int Code156 = 156;
        internal const int Code199 = 199;

        /// <summary>
        /// Every field starts at its default (zero, null, or a null Transport) until a caller
        /// assigns it, since the constructor sets nothing.
        /// </summary>
        internal sealed class ConnectionState {
            internal int Status;
            internal int Port;
            internal int Length;
            internal string Host;
            internal string UserName;
            internal string Password;
            internal long BytesSent;
            internal long BytesReceived;
            internal ByteSink Transport;

            internal ConnectionState() {
            }
        }

        /// <summary>
        /// Both handles are value-typed fields, so they hold copies rather than references shared
        /// between contexts.
        /// </summary>
        internal sealed class SecurityContext {
            internal bool IsClosed;
            internal bool IsAuthenticated;
            internal int Flags;
            internal string TargetName;
            internal string Principal;
            internal byte[] Token;
            internal object Context;
            internal object State;
            internal nsoftware.Sys.Internal.Public.SecHandle CredentialHandle;
            internal nsoftware.Sys.Internal.Public.SecHandle ContextHandle;
            internal Certificate Credentials;

            internal SecurityContext() {
            }
        }

        /// <summary>
        /// Auto layout lets the runtime order the fields, so this struct must not be passed where a
        /// fixed memory layout is expected.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ResultSlot {
            internal int Index;
            internal int Offset;
            internal MemoryOutput Payload;
        }

        /// <summary>
        /// The key is boxed to object for IndexOfKey, which returns -1 when the key is absent and
        /// throws on a null key.
        /// </summary>
        internal static int FindKeyIndex<T0, T1>(T0 list, T1 key, char key1, char key2) where T0 : System.Collections.SortedList {
        	return list.IndexOfKey(key);
        }

        /// <summary>
        /// The double cast throws InvalidCastException unless text is a string; for example, " 42"
        /// with NumberStyles.Integer yields 42, while out-of-range or malformed text throws.
        /// </summary>
        internal static int ParseInt<T0>(T0 text, System.Globalization.NumberStyles style, int key1, int key2) where T0 : class {
        	return int.Parse((string) (object) text, style);
        }
    }
}
