/*
 * Declares the full surface of a socket connection. Get/set pairs cover the owner, the local and
 * remote endpoints, and options such as no-delay, address reuse, IPv6 and IP version, linger,
 * keep-alive timing, buffer sizes, line terminator, maximum line length, and the secure, blocking,
 * auto-flush and keep-open modes. Operations cover connecting, disconnecting, half or full
 * shutdown, sending in several forms and pausing reads. OnConnected, OnError and OnDisconnected
 * take an SmtpException, while OnDataIn takes received bytes.
 */
using System;

namespace SmtpOpsu
{
    internal interface ISocketConnection
    {
        Object GetOwner();

        void SetOwner(Object owner);

        String GetLocalHost();

        void SetLocalHost(String host);

        int GetLocalPort();

        void SetLocalPort(int port);

        String GetRemoteHost();

        void SetRemoteHost(String host);

        int GetRemotePort();

        void SetRemotePort(int port);

        bool IsConnected();

        bool GetAcceptData();

        void SetAcceptData(bool value);

        bool GetNoDelay();

        void SetNoDelay(bool value);

        Int64 GetByteCount();

        void SetByteCount(Int64 value);

        bool GetSingleLineMode();

        void SetSingleLineMode(bool value);

        bool GetReuseAddress();

        void SetReuseAddress(bool value);

        bool GetUseIPv6();

        void SetUseIPv6(bool value);

        int GetIPVersion();

        void SetIPVersion(int value);

        bool GetDontRoute();

        void SetDontRoute(bool value);

        int GetTimeout();

        void SetTimeout(int value);

        bool GetBroadcast();

        void SetBroadcast(bool value);

        bool GetLingerEnabled();

        void SetLinger(bool value);

        int GetLingerTime();

        void SetLingerTime(int value);

        bool GetOutOfBandInline();

        void SetOutOfBandInline(bool value);

        bool GetDebugMode();

        void SetDebugMode(bool value);

        bool GetKeepAlive();

        void SetKeepAlive(bool value);

        int GetKeepAliveTime();

        void SetKeepAliveTime(int value);

        int GetKeepAliveInterval();

        void SetKeepAliveInterval(int value);

        int GetReceiveBufferSize();

        /// <summary>
        /// The receive-buffer setter is the only option setter here with a Try prefix, so
        /// implementations must match this exact name.
        /// </summary>
        void TrySetReceiveBufferSize(int value);

        int GetSendBufferSize();

        void SetSendBufferSize(int value);

        byte[] GetLineTerminator();

        void SetLineTerminator(byte[] value);

        int GetMaxLineLength();

        void SetMaxLineLength(int value);

        bool GetSecure();

        void SetSecure(bool value);

        bool GetBlocking();

        void SetBlocking(bool value);

        bool GetAutoFlush();

        void SetAutoFlush(bool value);

        bool GetKeepOpen();

        void SetKeepOpen(bool value);

        bool IsReadPaused();

        void SetReadPaused(bool value);

        void Disconnect();

        void SetPaused(bool value);

        void Shutdown(bool receive, bool send);

        void SendUrgentData(byte[] data);

        /// <summary>
        /// Send, SendWithFlags and SendBytes take a buffer range, a range plus flags, and a whole
        /// array respectively.
        /// </summary>
        void Send(byte[] buffer, int offset, int count);

        void SendWithFlags(byte[] buffer, int offset, int count, int flags);

        int GetPendingBytes();

        void SendBytes(byte[] data);

        void Connect();

        /// <summary>
        /// SetSecureStream and GetSecureStream attach an ISecureStream and read it back.
        /// </summary>
        void SetSecureStream(ISecureStream stream);

        ISecureStream GetSecureStream();

        void FlushSendBuffer();

        void OnDisconnected(SmtpException error);

        void OnError(SmtpException error);

        void OnDataIn(byte[] data, bool isLast);

        void OnConnected(SmtpException error);

        void DoEvents();

        /// <summary>
        /// SetOption takes a numeric option with a raw byte value, in addition to the typed setters
        /// above.
        /// </summary>
        void SetOption(int option, byte[] value);
    }
}
