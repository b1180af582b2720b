using System;
using System.Windows.Forms;
using System.Web;

using System.Security.Cryptography;

namespace QuadeRix {
    /// <summary>
    /// Every handler is virtual with an empty body, so a derived listener overrides only the events
    /// it needs and any event it ignores is silently dropped.
    /// </summary>
    abstract class BusEventListener : ISessionLogSink {
        public virtual void OnProgress(int progress, String text) { }
        public virtual void OnNotice(String source, int code, String text) { }
        public virtual void OnWarning(int code, String text) { }
        public virtual void OnCode(int code) { }
        public virtual void OnMessage(int code, String text) { }
        public virtual void OnAlias(String name, String value) { }
        public virtual void OnTitle(String name, String value) { }
        /// <summary>
        /// The record arrives as nine separate strings instead of an array, so each field keeps a
        /// fixed position.
        /// </summary>
        public virtual void OnRecordReceived(int index, String value1, String value2, String value3, String value4, String value5, String value6, String value7, String value8, String value9) { }
        public virtual void OnFlagsUpdated(String name, bool[] flags) { }
        public virtual void OnSubscribe(String value1, String value2, String value3, String value4, String value5, bool enabled) { }
        public virtual void OnPayloadReceived(byte[] payload, String value1, String value2, String value3, bool[] flags) { }
        public virtual void OnClose(String reason) { }
        public virtual void OnRetry(int attempt) { }
        public virtual void OnTimeout(String source, int code, String text) { }
        /// <summary>
        /// The base handler never reads data, offset or length, so an override decides how a chunk
        /// is used.
        /// </summary>
        public virtual void OnDataChunk(int index, Int64 offset, int length, byte[] data) { }
        void ISessionLogSink.OnStatus(int code, string message) { OnProgress(code, message); }
        void ISessionLogSink.OnNotification(string name, int code, string message) { OnNotice(name, code, message); }
        void ISessionLogSink.OnError(int code, string message) { OnWarning(code, message); }
        void ISessionLogSink.OnPair(string name, string value) { OnAlias(name, value); }
        void ISessionLogSink.OnNamedValue(string name, string value) { OnTitle(name, value); }
        void ISessionLogSink.OnDetails(int code, string name, string type, string value, string description, string source, string target, string user, string date, string text) { OnRecordReceived(code, name, type, value, description, source, target, user, date, text); }
        void ISessionLogSink.OnFlags(string name, bool[] flags) { OnFlagsUpdated(name, flags); }
        void ISessionLogSink.OnRecord(string name, string type, string value, string source, string target, bool flag) { OnSubscribe(name, type, value, source, target, flag); }
        void ISessionLogSink.OnBinaryData(byte[] data, string name, string type, string description, bool[] flags) { OnPayloadReceived(data, name, type, description, flags); }
        void ISessionLogSink.OnMessage(string text) { OnClose(text); }
        void ISessionLogSink.OnCount(int value) { OnRetry(value); }
        void ISessionLogSink.OnEntry(string name, int code, string message) { OnTimeout(name, code, message); }
        void ISessionLogSink.OnChunk(int index, long offset, int length, byte[] data) { OnDataChunk(index, offset, length, data); }
    }
}
