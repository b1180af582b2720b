namespace EltaFen {
    using MelmeTro;
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// Forwards log entries to the engine session, tagging each with an option value or an empty
    /// string when that value is unset.
    /// </summary>
    internal sealed class LogService : RSBLogService {
        private BusContext engine;

        public LogService(BusContext engine) : base() {
            this.engine = engine;
        }

        public void LogError(Exception error) {
            this.Log("error",ErrorText.l(error,'Z',85));
        }

        public void LogError(string error) {
            this.Log("error",error);
        }

        public void Log(string type, string message) {
            // Null is replaced by an empty string so the session never receives a null tag.
            engine.Session.P(engine.Options.T == null ? "" : engine.Options.T, type, message);
        }

        internal static CipherMode GetCipherMode<T0>(T0 algorithm, short key1, char key2) where T0 : SymmetricAlgorithm {
            return algorithm.Mode;
        }
    }
}
