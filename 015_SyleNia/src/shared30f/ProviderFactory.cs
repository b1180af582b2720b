/*
 * Supplies ADO.NET objects through one shared factory instance that the static constructor creates
 * while holding the SyncRoot lock. Each Create method builds a new object of a class defined
 * elsewhere in the namespace and returns it as the matching System.Data.Common base type. Some
 * methods convert with "as" and some with a direct cast, so a type mismatch gives null in some
 * cases and an exception in others.
 */
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace shared30f {
    internal class ProviderFactory: DbProviderFactory {
        /// <summary>
        /// Reports false, even though CreateDataSourceEnumerator below still returns a new object.
        /// </summary>
        public override bool CanCreateDataSourceEnumerator {
            get {
                bool simostheneString = false;
                return simostheneString;
            }
        }

        public override DbCommand CreateCommand() {
            DbCommand deapsisQuisbyerite = new IQe();
            return deapsisQuisbyerite;
        }

        public override DbCommandBuilder CreateCommandBuilder() {
            Component productionSuriashNyctereutes = new IQv();
            // "as" gives null instead of throwing if the new object is not a DbCommandBuilder;
            // CreateConnection behaves the same way.
            return productionSuriashNyctereutes as DbCommandBuilder;
        }

        public override DbConnection CreateConnection() {
            Component nomismaMonomanuthDabchicks = new IQG();
            return nomismaMonomanuthDabchicks as DbConnection;
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder() {
            IDictionary scroinsTallatDisamber = new IQm();
            // A direct cast throws InvalidCastException on a type mismatch, as in
            // CreateDataAdapter and CreateParameter.
            return (DbConnectionStringBuilder) scroinsTallatDisamber;
        }

        public override DbDataAdapter CreateDataAdapter() {
            IDbDataAdapter architriclinarMudduthaEunomiac = new IQW();
            return (DbDataAdapter) architriclinarMudduthaEunomiac;
        }

        public override DbDataSourceEnumerator CreateDataSourceEnumerator() {
            DbDataSourceEnumerator hydrophisMuninaLunacy = new IQj();
            return hydrophisMuninaLunacy;
        }

        public override DbParameter CreateParameter() {
            IDataParameter serbinAsseverationMacchias = new Inl();
            return (DbParameter) serbinAsseverationMacchias;
        }

        public static ProviderFactory Instance;

        public static object SyncRoot;

        static ProviderFactory() {
            Instance = null;
            SyncRoot = new object();
            object incogniteWarchesMedallic;
            // Instance is assigned only if it is still null, and the finally block releases the
            // lock even if construction throws.
            Monitor.Enter(incogniteWarchesMedallic = ProviderFactory.SyncRoot);
            try {
                bool atroceCardiformWronging = !(ProviderFactory.Instance == null);
                if (!atroceCardiformWronging) {
                    ProviderFactory.Instance = new ProviderFactory();
                }
            }
            finally {
                Monitor.Exit(incogniteWarchesMedallic);
            }
        }

        /// <summary>
        /// Because the constructor is private, outside code can obtain the factory only through
        /// Instance.
        /// </summary>
        private ProviderFactory() {
        }
    }
}
