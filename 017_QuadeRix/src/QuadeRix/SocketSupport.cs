using System;
using System.Data;
using System.Net.Sockets;

namespace QuadeRix {
    internal sealed class SocketSupport : DavConnection {
        public SocketSupport(object first, object second) : base(first, second) {
        }

        /// <summary>
        /// Returns key instead of an index unless salt XOR key equals 70; text must be a string.
        /// </summary>
        internal static int IndexOfChar<T0>(T0 text, char value, int key, short salt) where T0 : class {
            if ((salt ^ key) - 70 == 0) {
                return ((string)(object)text).IndexOf(value);
            }
            return key;
        }

        /// <summary>
        /// Does nothing unless salt XOR key equals 31.
        /// </summary>
        internal static void ApplySocketOption<T0, T1>(T1 socket, SocketOptionLevel level, SocketOptionName name, T0 value, short key, char salt) where T1 : Socket {
            if ((salt ^ key) - 31 == 0) {
                socket.SetSocketOption(level, name, (object)value);
            }
        }

        /// <summary>
        /// Writes the value to the column named by the string column, but only when key XOR salt
        /// equals 124.
        /// </summary>
        internal static void SetRowValue<T0, T1, T2>(T1 row, T2 column, T0 value, int key, char salt) where T1 : DataRow where T2 : class {
            if ((key ^ salt) - 124 == 0) {
                row[(string)(object)column] = value;
            }
        }
    }
}
