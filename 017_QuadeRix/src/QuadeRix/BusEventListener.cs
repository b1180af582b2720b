/*
 * Supplies an empty default body for each bus event callback, so a concrete listener overrides
 * only the events it handles and every other event is silently ignored.
 */
using System;
using System.Windows.Forms;
using System.Web;

using System.Security.Cryptography;

namespace QuadeRix {
    /// <summary>
    /// Being abstract, it cannot be created directly; a subclass is needed even if it overrides
    /// nothing.
    /// </summary>
    abstract class BusEventListener : ISessionLogSink {
        public virtual void OnStatus(int progress, String text) { }
        public virtual void OnNotification(String source, int code, String text) { }
        public virtual void OnError(int code, String text) { }
        public virtual void OnCode(int code) { }
        public virtual void OnWarning(int code, String text) { }
        public virtual void OnPair(String name, String value) { }
        public virtual void OnNamedValue(String name, String value) { }
        /// <summary>
        /// The default discards the index and all nine positional values, so a subclass that does
        /// not override this receives no details.
        /// </summary>
        public virtual void OnDetails(int index, String value1, String value2, String value3, String value4, String value5, String value6, String value7, String value8, String value9) { }
        public virtual void OnFlags(String name, bool[] flags) { }
        public virtual void OnRecord(String value1, String value2, String value3, String value4, String value5, bool enabled) { }
        public virtual void OnBinaryData(byte[] payload, String value1, String value2, String value3, bool[] flags) { }
        public virtual void OnMessage(String reason) { }
        public virtual void OnCount(int attempt) { }
        public virtual void OnEntry(String source, int code, String text) { }
        /// <summary>
        /// The offset is 64-bit, so it can go beyond the int range used by index and length; the
        /// default ignores the data entirely.
        /// </summary>
        public virtual void OnChunk(int index, Int64 offset, int length, byte[] data) { }
    }
}
