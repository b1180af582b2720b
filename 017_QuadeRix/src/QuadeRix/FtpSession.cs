/*
 * Exposes a ConnectionHost session, created in the constructor and kept in slot.session, as a set
 * of getters, setters and operations, and forwards event callbacks to an optional IBlobSink
 * listener. Members either act on the session itself or take a connectionId; a connectionId is
 * looked up in the session's attachments table, and the call then acts on the SocketConnection
 * stored there. Setters and operations turn a ConnectionException into ErrorCodeException, while
 * most getters let exceptions pass unchanged. After Dispose, slot.session is null, so any later
 * member that touches the session throws NullReferenceException.
 */
using MelmeTro.help.mft;
using System;
using System.Collections;
using System.IO;

namespace QuadeRix {
    internal class FtpSession : IParameterWriter, IDisposable {
        /// <summary>
        /// Receives the Notify calls. It may be null, is set by the constructor or replaced by
        /// SetListener, and is checked for null on every Notify call.
        /// </summary>
        private IBlobSink listener;

        /// <summary>
        /// A struct field of type ProxyConnection.SessionSlot. Because it is a field rather than a
        /// property, assigning slot.session changes this instance's own copy in place.
        /// </summary>
        private ProxyConnection.SessionSlot slot;

        /// <summary>
        /// Chains to the main constructor with a null listener, so Notify calls do nothing until
        /// SetListener supplies one.
        /// </summary>
        public FtpSession() : this((IBlobSink)null) {
        }

        public FtpSession(IBlobSink sink) {
            slot.session = null;
            listener = null;
            listener = sink;
            try {
                // The session receives this instance for both constructor arguments. If that
                // constructor throws ConnectionException, the catch below hides it and
                // slot.session stays null, so later session calls throw NullReferenceException.
                slot.session = new ConnectionHost(this, this);
                // Defaults are applied in this order: empty buffer, backlog 2048, closing off,
                // SetTimeout2 0, keep-alive off, linger on, local port 0. A ConnectionException at
                // any step skips the remaining defaults and is swallowed, leaving the earlier ones
                // in place.
                slot.session.SetBuffer(new byte[0]);
                slot.session.SetBacklog(2048);
                slot.session.SetClosing(false);
                slot.session.SetTimeout2(0);
                slot.session.SetKeepAlive(false);
                slot.session.SetLingerOn(true);
                slot.session.SetLocalPort(0);
            }
            catch (ConnectionException) {
            }
        }

        /// <summary>
        /// The null check, together with nulling the field afterwards, makes a second Dispose call
        /// do nothing.
        /// </summary>
        public void Dispose() {
            if (slot.session != null) {
                slot.session.Dispose();
                slot.session = null;
            }
        }

        /// <summary>
        /// Replaces the listener for later Notify calls; passing null turns forwarding off.
        /// </summary>
        public void SetListener(IBlobSink sink) {
            listener = sink;
        }

        public int GetSize() {
            return slot.session.GetTimeoutValue();
        }

        /// <summary>
        /// Sets the same backlog as SetBlockSize, but through a cast to SocketServer. If the
        /// session is not a SocketServer, the cast throws InvalidCastException, which the catch
        /// does not convert.
        /// </summary>
        public void SetBufferSize(int size) {
            try {
                ((SocketServer)slot.session).SetBacklog(size);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public object[] GetKeys() {
            // Sizes an object array from the Count of the collection that
            // UserDataSettings.GetHashtableKeys returns for the attachments table. It then asks
            // for the collection again and copies it in from index 0. Nothing here is wrapped, so
            // exceptions from either call reach the caller unchanged.
            object[] keys = new object[UserDataSettings.GetHashtableKeys<Hashtable>(slot.session.GetAttachments(), '\u0302', 873).Count];
            UserDataSettings.GetHashtableKeys<Hashtable>(slot.session.GetAttachments(), 'ɻ', 528).CopyTo(keys, 0);
            return keys;
        }

        /// <summary>
        /// Every connectionId member uses this pattern: pg_advintro_rst.LookupHashtableItem finds
        /// the entry for connectionId in the session's attachments, and the result is cast to
        /// SocketConnection, so an entry of any other type throws InvalidCastException. Each call
        /// site passes its own char and int arguments to the lookup.
        /// </summary>
        public bool HasAttribute(object connectionId) {
            return ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ģ', 328)).GetAcceptingData();
        }

        /// <summary>
        /// This is the setter form of the lookup pattern: a ConnectionException from the lookup or
        /// from SetAcceptingData becomes ErrorCodeException, because both sit inside the try.
        /// </summary>
        public void SetAttributeFlag(object connectionId, bool value) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'þ', 149)).SetAcceptingData(value);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        public int GetAttributeInt(object connectionId) {
            return ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ǩ', 386)).GetLastSentCount();
        }

        public bool IsAttributeSet(object connectionId) {
            return ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, '3', 88)).IsSessionConnected();
        }

        public void SetAttributeState(object connectionId, bool value) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ȫ', 576)).ToggleConnection(value);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetAttributeText(object connectionId) {
            return (string)((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, '\u038D', 998)).GetState();
        }

        /// <summary>
        /// A null array is passed on as null. Any other array goes through
        /// SinkBase.CloneObject&lt;Array&gt;, and the result is cast back to byte[] before
        /// SendData.
        /// </summary>
        public void SetAttributeBytes(object connectionId, byte[] data) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ɦ', 525)).SendData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 378, 'ŷ') : null);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Unlike SetAttributeBytes, this makes no CloneObject call; SendData gets whatever
        /// EncodingHelper.SliceBytes returns for the given offset and length.
        /// </summary>
        public void WriteAttributeSegment(object connectionId, byte[] data, int offset, int length) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'Ķ', 349)).SendData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The text is turned into bytes by EncodingHelper.EncodeDefault before being stored,
        /// through the same SendData call as the byte overloads.
        /// </summary>
        public void SetAttributeString(object connectionId, string text) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ƃ', 488)).SendData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Reads through GetLineEnd, while SetAttributeData, SetAttributeSegment and
        /// SetAttributeText write through SetLineEnd on the same connection. The result is cast to
        /// byte[], so a value of another type throws InvalidCastException.
        /// </summary>
        public byte[] GetAttributeBytes(object connectionId) {
            return (byte[])((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ʾ', 725)).GetLineEnd();
        }

        /// <summary>
        /// Same cloning rule as SetAttributeBytes, but the data goes to SetLineEnd instead of SendData.
        /// </summary>
        public void SetAttributeData(object connectionId, byte[] data) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ʂ', 745)).SetLineEnd(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 802, '\u032F') : null);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Slices without cloning, as WriteAttributeSegment does, but hands the bytes to
        /// SetLineEnd.
        /// </summary>
        public void SetAttributeSegment(object connectionId, byte[] data, int offset, int length) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ɨ', 515)).SetLineEnd(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Encodes with EncodingHelper.EncodeDefault as SetAttributeString does, but stores the
        /// bytes through SetLineEnd instead of SendData.
        /// </summary>
        public void SetAttributeText(object connectionId, string text) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, '\u0322', 841)).SetLineEnd(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetAttributeLabel(object connectionId) {
            return (string)((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ɺ', 529)).GetAttachments();
        }

        public int GetAttributeLength(object connectionId) {
            return ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'Ο', 1012)).GetLineLengthLimit();
        }

        public void SetAttributeInt(object connectionId, int value) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'Ͽ', 916)).SetImportance(value);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        public string GetAttributeValue(object connectionId) {
            return (string)((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'Ȃ', 617)).GetRemoteHostText();
        }

        public int GetAttributeSize(object connectionId) {
            return ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ɔ', 575)).GetPortNumber();
        }

        public bool IsAttributeEmpty(object connectionId) {
            return ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, '\u0382', 1001)).GetHashAlgorithm();
        }

        public void SetAttributeEnabled(object connectionId, bool value) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ϐ', 955)).SetOverwriteFlag(value);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        public int GetAttributeCount(object connectionId) {
            return ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'γ', 984)).GetTimeoutSeconds();
        }

        public void SetAttributeLimit(object connectionId, int value) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 't', 31)).SetTimeout(value);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The Stream is cast to StreamWrapper before Send. Any other Stream type throws
        /// InvalidCastException, which is not turned into ErrorCodeException.
        /// </summary>
        public void SetAttributeStream(object connectionId, Stream stream) {
            try {
                ((SocketConnection)pg_advintro_rst.LookupHashtableItem<object, Hashtable>(slot.session.GetAttachments(), connectionId, 'ŕ', 318)).Send((StreamWrapper)stream);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Returns the session buffer cast to byte[]. The constructor sets that buffer to a
        /// zero-length array, and WriteBytes, WriteBytesSegment and WriteText replace it through
        /// SetBuffer.
        /// </summary>
        public byte[] ReadAllBytes() {
            return (byte[])slot.session.GetBuffer();
        }

        /// <summary>
        /// The caller's array goes to SetBuffer as is, without the CloneObject step that the
        /// per-connection byte setters use.
        /// </summary>
        public void WriteBytes(byte[] data) {
            try {
                slot.session.SetBuffer(data);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// EncodingHelper.SliceBytes builds the bytes from data, offset and length, and that result
        /// becomes the new buffer.
        /// </summary>
        public void WriteBytesSegment(byte[] data, int offset, int length) {
            try {
                slot.session.SetBuffer(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// The text becomes bytes through EncodingHelper.EncodeDefault before it replaces the
        /// buffer.
        /// </summary>
        public void WriteText(string text) {
            try {
                slot.session.SetBuffer(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public int GetBufferedCount() {
            return slot.session.GetMaxLineLength();
        }

        /// <summary>
        /// Calls SetBacklog directly on the session, which the constructor set to 2048.
        /// </summary>
        public void SetBlockSize(int size) {
            try {
                slot.session.SetBacklog(size);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Calls Stop on the session and returns its result.
        /// </summary>
        public bool Stop() {
            // There is no try block here, so a ConnectionException from Stop reaches the caller
            // unchanged rather than as ErrorCodeException.
            return slot.session.Stop();
        }

        public void SetAutoFlush(bool value) {
            try {
                slot.session.SetClosing(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public int GetCapacity() {
            return slot.session.GetDefaultHost();
        }

        public void SetChunkSize(int size) {
            try {
                slot.session.SetTimeout2(size);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        public bool IsConnected() {
            return slot.session.GetKeepAlive();
        }

        public void SetPassive(bool value) {
            try {
                slot.session.SetKeepAlive(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public bool IsSecure() {
            return slot.session.GetLingerOn();
        }

        public void SetSecure(bool value) {
            try {
                slot.session.SetLingerOn(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public bool IsCompleted() {
            return slot.session.GetSigningCertificate2();
        }

        public void SetCompleted(bool value) {
            try {
                slot.session.Start(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public string GetRemotePath() {
            return (string)slot.session.GetLocalHost();
        }

        public void SetRemotePath(string path) {
            try {
                slot.session.SetLocalHost(path);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public int GetRetryCount() {
            return slot.session.GetLocalPort();
        }

        public void SetRetryCount(int count) {
            try {
                slot.session.SetLocalPort(count);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// Unlike the other getters, this one wraps its call, so a ConnectionException from
        /// GetSetting becomes ErrorCodeException. The result is cast to string.
        /// </summary>
        public string ComputeChecksum(string text) {
            try {
                return (string)slot.session.GetSetting(text);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void SetUserName(string userName) {
            try {
                slot.session.CloseConnection(userName);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        public void Flush() {
            try {
                slot.session.RunPendingEvents();
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void SetHost(string host) {
            try {
                slot.session.SetResponseText(host);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// This member and the next two pass the name and payload straight to SendBytes,
        /// SendMessage or SendText, with no slicing, encoding or cloning.
        /// </summary>
        public void WriteNamedData(string name, byte[] data) {
            try {
                slot.session.SendBytes(name, data);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        public void WriteNamedText(string name, string text) {
            try {
                slot.session.SendMessage(name, text);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        public void SetNamedValue(string name, string value) {
            try {
                slot.session.SendText(name, value);
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Whatever GetSigningCertificate returns is discarded. Only a ConnectionException it
        /// throws has an effect, and it surfaces as ErrorCodeException.
        /// </summary>
        public void Reset() {
            try {
                slot.session.GetSigningCertificate();
            }
            catch (ConnectionException ex) {
                throw new ErrorCodeException(ex);
            }
        }

        /// <summary>
        /// Each Notify method reads listener at call time. It does nothing when the listener is
        /// null and otherwise passes its arguments unchanged to the handler with the matching name.
        /// Because these methods are virtual, a subclass can replace that forwarding.
        /// </summary>
        public virtual void NotifyItemSet(string name, int index, string value) {
            if (listener != null) {
                listener.OnItemSet(name, index, value);
            }
        }

        public virtual void NotifyFlagsChanged(string name, int index, bool[] flags) {
            if (listener != null) {
                listener.OnFlagsChanged(name, index, flags);
            }
        }

        /// <summary>
        /// For example, NotifyBlobStored("a", bytes, true) with a listener set calls OnBlobStored
        /// with that same name, array and flag. With no listener, it returns at once.
        /// </summary>
        public virtual void NotifyBlobStored(string name, byte[] data, bool last) {
            if (listener != null) {
                listener.OnBlobStored(name, data, last);
            }
        }

        public virtual void NotifyValueChanged(string name, int index, string value) {
            if (listener != null) {
                listener.OnValueChanged(name, index, value);
            }
        }

        public virtual void NotifyNameChanged(string name, int index, string value) {
            if (listener != null) {
                listener.OnNameChanged(name, index, value);
            }
        }

        public virtual void NotifyClosed(string name) {
            if (listener != null) {
                listener.OnClosed(name);
            }
        }
    }
}
