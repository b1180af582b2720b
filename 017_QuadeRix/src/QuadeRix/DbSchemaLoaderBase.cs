namespace QuadeRix {
    using System.Data;
    using System.Data.Common;
    using System.Security.Cryptography;

    /// <summary>
    /// Holds the state records of the OpenPGP subkey and integrity-protected data packets, and the
    /// schema read of the database operations.
    /// </summary>
    internal class DbSchemaLoaderBase {
        /// <summary>A subkey's binding signature, its key id text and its binding status.</summary>
        internal struct ChannelState {
            internal PgpVerifierKey channel;
            internal TextBuffer2 handle;
            internal int index;
        }

        /// <summary>The cipher of an integrity-protected packet, its pending bytes and read position.</summary>
        internal struct TransformState {
            internal ICryptoTransform transform;
            internal TextBuffer2 session;
            internal int position;
        }

        /// <summary>The connection's schema collection of the given name; the last two arguments are not used.</summary>
        internal static DataTable LoadSchemaTable<T0, T1>(T0 connection, T1 collectionName, char key1, char key2) where T0 : DbConnection where T1 : class {
            return connection.GetSchema((string)(object)collectionName);
        }
    }
}
