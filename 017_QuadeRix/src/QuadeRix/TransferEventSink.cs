/*
 * Supplies an IStreamSink with empty virtual handlers for the six events that ProxyConnection
 * forwards, plus a helper that converts a string to a long.
 */
using System;

namespace QuadeRix {
    internal abstract class TransferEventSink : IStreamSink {
        public virtual void OnStarted(int code, string text) {
        }

        public virtual void OnRecordChanged(string name, int index, string value) {
        }

        public virtual void OnDataReceived(byte[] data, bool last) {
        }

        public virtual void OnMessage(int code, string text) {
        }

        public virtual void OnWarning(int code, string text) {
        }

        public virtual void OnFinished() {
        }

        protected TransferEventSink() {
        }

        /// <summary>
        /// key and check are unused. The value is cast through object to string, so a T0 that is
        /// not a string throws InvalidCastException, null gives 0 and "42" gives 42.
        /// </summary>
        internal static long ParseInt64<T0>(T0 value, short key, short check) where T0 : class {
            return Convert.ToInt64((string)(object)value);
        }
    }
}
