/*
 * Presents one ProxyClient as a flat list of getters, setters and operations covering its
 * connection settings, its firewall configuration and its data and stream transfers, and forwards
 * six kinds of progress events to an IStreamSink. The constructor creates the client and applies
 * defaults, the getters and setters reach it through host.Client, and Dispose disposes and clears
 * it. The proxy type is held as an int from 0 to 3, which GetProxyType and SetProxyTypeFromText
 * translate to and from the names NONE, TUNNEL, SOCKS4 and SOCKS5. FtpSession uses the nested
 * SessionSlot struct to hold its ConnectionHost.
 */
using static MelmeTro.FtpportOps.WebStart;
using MelmeTro.PortOps;
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace QuadeRix {
    /// <summary>
    /// Wraps one ProxyClient held in host.Client and the optional listener held in host.Sink. Setters
    /// translate ConnectionException into ErrorCodeException; getters do not.
    /// </summary>
    internal class ProxyConnection : IHeaderParser, IDisposable {
        /// <summary>
        /// Holds the client in Client and the optional event receiver in Sink. Client is null after
        /// Dispose, or when the ProxyClient constructor failed.
        /// </summary>
        private ClientHost host;

        internal sealed class SessionState2 {
            internal bool isOpen;
            internal StreamWrapper stream;
            internal bool isDisposed;
            internal bool isReady;
            internal LineReader3 transferMode;
            internal int bufferSize;
            internal IMessageWriter2 cursor;

            internal SessionState2() {
            }
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime order the fields. The single session field is where
        /// FtpSession keeps its ConnectionHost, reached as slot.session.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct SessionSlot {
            internal ConnectionHost session;
        }

        public ProxyConnection() : this((IStreamSink)null) {
        }

        /// <summary>
        /// host.Sink may be null. Default-setting failures are swallowed, so construction never throws
        /// a ConnectionException.
        /// </summary>
        public ProxyConnection(IStreamSink sink) {
            host.Client = null;
            host.Sink = null;
            host.Sink = sink;
            try {
                // The client receives this instance for both constructor arguments. Defaults are
                // then applied in order: empty line end, keep-alive off, linger on, local port 0,
                // empty header text, port number 0, timeout 60. A failure at any step leaves the
                // later defaults unset, and a failing ProxyClient constructor leaves host.Client
                // null.
                host.Client = new ProxyClient(this, this);
                host.Client.SetLineEnd(new byte[0]);
                host.Client.SetKeepAlive(false);
                host.Client.SetLingerOn(true);
                host.Client.SetLocalPort(0);
                host.Client.SetHeaderText("");
                host.Client.SetPortNumber(0);
                host.Client.SetTimeout(60);
            }
            catch (ConnectionException) {
            }
        }

        /// <summary>
        /// Nulling host.Client makes a repeated Dispose call harmless; any other call after Dispose
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose() {
            if (host.Client != null) {
                host.Client.Dispose();
                host.Client = null;
            }
        }

        /// <summary>
        /// Takes effect on the next Notify call; passing null stops forwarding.
        /// </summary>
        public void SetListener(IStreamSink sink) {
            host.Sink = sink;
        }

        public bool IsAvailable() {
            return host.Client.GetAcceptingData();
        }

        public void SetAutoClose(bool value) {
            try {
                host.Client.SetAcceptingData(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public int GetLimit() {
            return host.Client.GetLastSentCount();
        }

        public bool IsEnabled() {
            return host.Client.IsSessionConnected();
        }

        public void SetVerbose(bool value) {
            try {
                host.Client.ToggleConnection(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// WriteData, WriteSegment and WriteText all end in SendData and differ only in how the
        /// bytes are made: passed through, sliced by EncodingHelper.SliceBytes, or encoded by
        /// EncodingHelper.EncodeDefault. The array is not cloned here.
        /// </summary>
        public void WriteData(byte[] data) {
            try {
                host.Client.SendData(data);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void WriteSegment(byte[] data, int offset, int length) {
            try {
                host.Client.SendData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void WriteText(string text) {
            try {
                host.Client.SendData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// Reads through GetLineEnd, while SendData, SendSegment and SendText write through
        /// SetLineEnd; the constructor starts that value as a zero-length array. A result that is
        /// not a byte[] throws InvalidCastException.
        /// </summary>
        public byte[] ReadData() {
            return (byte[])host.Client.GetLineEnd();
        }

        public void SendData(byte[] data) {
            try {
                host.Client.SetLineEnd(data);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void SendSegment(byte[] data, int offset, int length) {
            try {
                host.Client.SetLineEnd(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void SendText(string text) {
            try {
                host.Client.SetLineEnd(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// Hands a freshly constructed FirewallSettings to ChangeFirewall. The firewall getters and
        /// setters below act on whatever GetFirewallConfig returns afterwards.
        /// </summary>
        public void SendDefault() {
            try {
                host.Client.ChangeFirewall(new FirewallSettings());
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// The firewall members act on the object returned by GetFirewallConfig(), so they all read and change the
        /// same settings.
        /// </summary>
        public bool IsOptionSet() {
            return host.Client.GetFirewallConfig().GetFrameworkLabel();
        }

        public void SetOptionFlag(bool value) {
            try {
                host.Client.GetFirewallConfig().SetAutoDetect(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public int GetOptionValue() {
            return host.Client.GetFirewallConfig().GetFirewallType();
        }

        /// <summary>
        /// Maps the stored int to a name: 0 is NONE, 1 is TUNNEL, 2 is SOCKS4 and 3 is SOCKS5. A
        /// ConnectionException from GetOptionValue, or the one thrown for an unknown value, leaves
        /// as ErrorCodeException.
        /// </summary>
        public string GetProxyType() {
            try {
                int num = GetOptionValue();
                switch (num) {
                    case 0:
                        return "NONE";
                    case 1:
                        return "TUNNEL";
                    case 2:
                        return "SOCKS4";
                    case 3:
                        return "SOCKS5";
                    default:
                        // Thrown inside the try so that the catch converts it. For a stored 7, the
                        // caller gets an ErrorCodeException wrapping "The Enum value '7' is
                        // invalid."
                        throw new ConnectionException("The Enum value '" + num + "' is invalid.");
                }
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// The int goes to SetFirewallType without a range check here, while GetProxyType only
        /// names 0 to 3.
        /// </summary>
        public void SetProxyMode(int mode) {
            try {
                host.Client.GetFirewallConfig().SetFirewallType(mode);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// The inverse of GetProxyType. The text goes through EnumParser.TrimText and is then
        /// compared with each name in turn by SendFileOpBase.AreEqual; the first match sets mode 0
        /// to 3 and returns. A value that AreEqual matches to "SOCKS5" reaches the fourth test and
        /// calls SetProxyMode(3).
        /// </summary>
        public void SetProxyTypeFromText(string text) {
            try {
                // Null is rejected before TrimText with its own message, and like every failure
                // here it leaves as ErrorCodeException.
                if (text == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string value = EnumParser.TrimText<string>(text, 824, 817);
                if (value != null) {
                    if (SendFileOpBase.AreEqual<string, string>(value, "NONE", 'ȓ', 'Ȯ')) {
                        SetProxyMode(0);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(value, "TUNNEL", '®', '\u0093')) {
                        SetProxyMode(1);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(value, "SOCKS4", '¬', '\u0091')) {
                        SetProxyMode(2);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(value, "SOCKS5", 'Ʋ', 'Ə')) {
                        SetProxyMode(3);
                        return;
                    }
                }
                // Reached when TrimText gives null or no name matches. The message quotes the text
                // as passed in, not TrimText's result.
                throw new ConnectionException("The Enum string value '" + text + "' is invalid.");
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// Firewall getters call GetFirewallConfig without a try, so its exceptions are not
        /// converted. String results are cast, so a non-string value throws InvalidCastException.
        /// </summary>
        public string GetProxyUser() {
            return (string)host.Client.GetFirewallConfig().GetHost();
        }

        /// <summary>
        /// Each firewall setter calls GetFirewallConfig afresh and changes the returned object, so
        /// a ConnectionException from either call is wrapped.
        /// </summary>
        public void SetProxyHost(string value) {
            try {
                host.Client.GetFirewallConfig().SetHost(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public string GetProxyPassword() {
            return (string)host.Client.GetFirewallConfig().GetPassword();
        }

        public void SetProxyPassword(string value) {
            try {
                host.Client.GetFirewallConfig().SetPassword(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public int GetProxyPort() {
            return host.Client.GetFirewallConfig().GetPort();
        }

        public void SetProxyPort(int port) {
            try {
                host.Client.GetFirewallConfig().SetPort(port);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public string GetProxyAddress() {
            return (string)host.Client.GetFirewallConfig().GetUser();
        }

        public void SetProxyAddress(string value) {
            try {
                host.Client.GetFirewallConfig().SetUser(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public bool IsAutoConnect() {
            return host.Client.GetKeepAlive();
        }

        public void SetAutoConnect(bool value) {
            try {
                host.Client.SetKeepAlive(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public bool IsSslEnabled() {
            return host.Client.GetLingerOn();
        }

        public void SetSslEnabled(bool value) {
            try {
                host.Client.SetLingerOn(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public string GetDefaultPath() {
            return (string)host.Client.GetLocalHost();
        }

        public void SetDefaultPath(string path) {
            try {
                host.Client.SetLocalHost(path);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public int GetTimeout() {
            return host.Client.GetLocalPort();
        }

        public void SetTimeout(int value) {
            try {
                host.Client.SetLocalPort(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// Reads GetRemoteHostText, while the setter writes through SetHeaderText; the constructor starts this
        /// value as an empty string.
        /// </summary>
        public string GetLogFile() {
            return (string)host.Client.GetRemoteHostText();
        }

        public void SetLogFile(string path) {
            try {
                host.Client.SetHeaderText(path);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public int GetBufferLength() {
            return host.Client.GetPortNumber();
        }

        public void SetBufferLength(int length) {
            try {
                host.Client.SetPortNumber(length);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public bool IsLoggingEnabled() {
            return host.Client.GetHashAlgorithm();
        }

        public void SetLoggingEnabled(bool value) {
            try {
                host.Client.SetOverwriteFlag(value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public int GetRetries() {
            return host.Client.GetTimeoutSeconds();
        }

        /// <summary>
        /// Calls SetTimeout, the same setter the constructor uses for its default of 60.
        /// </summary>
        public void SetRetries(int count) {
            try {
                host.Client.SetTimeout(count);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// Unlike the plain getters, this wraps the call; the GetSetting result is cast to string.
        /// </summary>
        public string GetRemoteFile(string name) {
            try {
                return (string)host.Client.GetSetting(name);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void SetRemoteFileInfo(string name, int value) {
            try {
                host.Client.ConnectTo(name, value);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void Reconnect() {
            try {
                host.Client.DisconnectNow();
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void Abort() {
            try {
                host.Client.WaitShort();
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// Also wrapped: a ConnectionException from ReadLine becomes ErrorCodeException, and the
        /// result is cast to string.
        /// </summary>
        public string GetServerBanner() {
            try {
                return (string)host.Client.ReadLine();
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void ResetSession() {
            try {
                host.Client.Abort();
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// WriteRawData and WriteRawText pass their argument unchanged to Send and SendText, with
        /// no slicing or encoding.
        /// </summary>
        public void WriteRawData(byte[] data) {
            try {
                host.Client.Send(data);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void WriteRawText(string text) {
            try {
                host.Client.SendText(text);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void SendRawText(string text) {
            try {
                host.Client.SetDate(text);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// The Stream is cast to StreamWrapper; any other Stream type throws InvalidCastException,
        /// which falls outside the ConnectionException catch. ReceiveStream below casts the same
        /// way before SetOutputStream.
        /// </summary>
        public void SendStream(Stream stream) {
            try {
                host.Client.SendStream((StreamWrapper)stream);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        public void ReceiveStream(Stream stream) {
            try {
                host.Client.SetOutputStream((StreamWrapper)stream);
            }
            catch (ConnectionException e) {
                throw new ErrorCodeException(e);
            }
        }

        /// <summary>
        /// Each Notify method reads host.Sink at call time. It does nothing when the sink is null
        /// and otherwise forwards its arguments unchanged to the handler with the matching name.
        /// These methods are virtual, so subclasses may override them.
        /// </summary>
        public virtual void NotifyStarted(int code, string text) {
            if (host.Sink != null) {
                host.Sink.OnStarted(code, text);
            }
        }

        public virtual void NotifyRecordChanged(string name, int index, string value) {
            if (host.Sink != null) {
                host.Sink.OnRecordChanged(name, index, value);
            }
        }

        public virtual void NotifyDataReceived(byte[] data, bool last) {
            if (host.Sink != null) {
                host.Sink.OnDataReceived(data, last);
            }
        }

        public virtual void NotifyMessage(int code, string text) {
            if (host.Sink != null) {
                host.Sink.OnMessage(code, text);
            }
        }

        public virtual void NotifyWarning(int code, string text) {
            if (host.Sink != null) {
                host.Sink.OnWarning(code, text);
            }
        }

        /// <summary>
        /// NotifyFinished carries no data, so with a sink set it only calls OnFinished.
        /// </summary>
        public virtual void NotifyFinished() {
            if (host.Sink != null) {
                host.Sink.OnFinished();
            }
        }

        /// <summary>
        /// A static helper that ignores key and check and returns request.Headers; a null request
        /// throws NullReferenceException.
        /// </summary>
        internal static WebHeaderCollection GetRequestHeaders<T0>(T0 request, char key, int check) where T0 : WebRequest {
            return request.Headers;
        }
    }
}
