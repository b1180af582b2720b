/*
 * Declares contracts for the shell client side, with no state or logic in them. An event sink
 * receives posted entries, lines, codes and raw bytes. Block stream operations come with start,
 * stop and activation. A broad accessor covers an item's flags, sizes, payload and stream buffer.
 * A session client opens sessions and lists, reads, renames, copies, hashes and deletes named
 * items, and a raw byte stream reports a position. An SftpException2 is handed in as an argument
 * to SetSink, SetDescriptor, SetSource and SetTarget instead of appearing in return values.
 */
using System;

namespace SFTPConnector10U {
    public interface IEventSink {
        void PostEntry(string name, int code, string text);
        void PostEnd();
        void PostBytes(byte[] data, bool flag);
        void PostLine(int code, string text);
        void PostCode(int code, string text);
        void PostNotice(int code, string text);
    }
   
    /// <summary>
    /// ReadBlock and WriteBlock take a buffer, offset and count in the same order as
    /// System.IO.Stream.Read and Write. WriteBlock adds two more int arguments, and WriteAll takes
    /// the whole array.
    /// </summary>
    interface IStreamOps {
        int ReadBlock(byte[] buffer, int offset, int count);
        void Start();
        void SetSink(SftpException2 error);
        void Stop();
        void SetActive(bool active);
        void WriteBlock(byte[] buffer, int offset, int count, int first, int second);
        void WriteAll(byte[] data);
    }

    /// <summary>
    /// The members are mostly Get/Set or Is/Set pairs, but the names do not all match.
    /// IsConnectedState pairs with SetConnected and IsAuthenticated2 with SetAuthenticated, while
    /// IsEnabled has no setter and SetReady has no getter.
    /// </summary>
    internal interface IStateAccessor {
        object GetValue();
        void SetValue(object value);
        string GetLabel();
        void SetLabel(string value);
        int GetCount();
        void SetCount(int value);
        string GetTitle();
        void SetTitle(string value);
        int GetLimit();
        void SetLimit(int value);
        bool IsEnabled();
        bool IsHidden();
        void SetHidden(bool value);
        bool IsLocked();
        void SetLocked(bool value);
        long GetSize();
        void SetSize(long value);
        bool IsReadOnly();
        void SetReadOnly(bool value);
        bool IsArchived();
        void SetArchived(bool value);
        bool IsSystem();
        void SetSystem(bool value);
        bool IsTemporary();
        void SetTemporary(bool value);
        int GetPriority();
        void SetPriority(int value);
        bool IsCompressed();
        void SetCompressed(bool value);
        bool IsEncrypted();
        void SetEncrypted(bool value);
        int GetOffset();
        void SetOffset(int value);
        bool IsDirty();
        void SetDirty(bool value);
        bool IsPending();
        void SetPending(bool value);
        bool IsOpen();
        void SetOpen(bool value);
        int GetMode();
        void SetMode(int value);
        int GetFlags();
        void SetFlags(int value);
        int GetStatus();
        void SetStatus(int value);
        int GetCode();
        void SetCode(int value);
        byte[] GetPayload();
        void SetPayload(byte[] value);
        int GetLength();
        void SetLength(int value);
        bool IsValid();
        void SetValid(bool value);
        void SetReady(bool value);
        bool IsConnectedState();
        void SetConnected(bool value);
        bool IsSynced();
        void SetSynced(bool value);
        bool IsAuthenticated2();
        void SetAuthenticated(bool value);
        void Reset();
        void SetRetain(bool value);
        void ApplyFlags(bool first, bool second);
        void SetBuffer(byte[] buffer);
        void WriteBuffer(byte[] buffer, int offset, int count);
        /// <summary>
        /// Works like WriteBuffer with an added position argument. GetPosition returns an int,
        /// whereas IRawStream.GetRawPosition returns a long.
        /// </summary>
        void WriteBufferAt(byte[] buffer, int offset, int count, int position);
        int GetPosition();
        void FillBuffer(byte[] buffer);
        void Flush();
        void SetHandle(IStreamChannel channel);
        IStreamChannel GetHandle();
        void CloseStream();
        void SetDescriptor(SftpException2 error);
        void SetSource(SftpException2 error);
        void SetChunk(byte[] data, bool flag);
        void SetTarget(SftpException2 error);
        void Commit();
        void SetHeader(int code, byte[] data);
    }

    /// <summary>
    /// OpenSession and SendSession take identical parameter lists. ReadRecord builds a HostConfig
    /// from bytes, and ReadRecordText builds one from a string.
    /// </summary>
    internal interface ISessionClient {
        void OpenSession(string host, int port, int timeout, Certificate certificate, HostConfig config, ObjectList items, string user, int mode, string password);
        void ApplyOptions(CertStoreSession session);
        void DeleteItem(string name);
        HostConfig ReadRecord(string name, byte[] data);
        HostConfig ReadRecordText(string name, string text);
        void RenameItem(string oldName, string newName);
        Certificate[] ListItems(string name);
        nint GetHandleValue();
        int GetErrorCode();
        string GetText(string name, string key);
        bool Exists(string name);
        string GetRemoteName(string name);
        KeyInfoBase OpenItem(string name, string password);
        string ComputeHash(string name, byte[] data);
        PublicKeyInfo ExportItem(string name, byte[] data);
        void CopyItem(string source, string target, string text, int mode);
        void WriteBytesTo(byte[] data, string name, string text, int mode);
        void SendSession(string host, int port, int timeout, Certificate certificate, HostConfig config, ObjectList items, string user, int mode, string password);
        void SendPacket(int code, byte[] data, string text);
        void Disconnect();
        /// <summary>
        /// Accepts an nint, the same type that GetHandleValue returns.
        /// </summary>
        void SetTimeout(nint handle);
        /// <summary>
        /// The offset is a long, so positions beyond int's 2,147,483,647 can be passed, while count
        /// stays an int.
        /// </summary>
        string EncodeBlock(byte[] data, long offset, int count);
    }

    internal interface IRawStream {
        void WriteRaw(byte[] buffer, int offset, int count);
        byte[] ReadRaw();
        long GetRawPosition();
    }
    
} //End of namespace SFTPConnector
