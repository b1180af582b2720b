/*
 * Declares the contracts that the connector's parts talk through. IResultSource yields a
 * BigNumber. Output sinks take status, records, paths, account data and transfer chunks. There are
 * reporters, a prompt channel, and internal accessors for a handle's settings and for an
 * identity's subject, issuer and alias. The interfaces hold no state or logic of their own, and
 * the alias here makes Certificate mean QuadeRix.CertificateRecord in this file only.
 */
using Certificate = QuadeRix.CertificateRecord;

namespace SFTPConnector10U
{
    /// <summary>
    /// This interface has no access modifier, so it is internal, and Fetch is its only member.
    /// </summary>
    interface IResultSource { 
        BigNumber Fetch();
    };

    public interface IWriteCommands {
        void WriteStatus(int code, string text);
        void WriteRecord(string name, int kind, string text);
        void WriteCode(int code, string text);
        void WriteFlag(int code);
        void WriteValue(int code, string text);
        void WritePath(string source, string target);
        void WriteBlocks(string name, bool[] flags);
        void WriteAccount(string first, string second, string third, string fourth, string fifth, bool flag);
        void WriteLabel(string name, int kind, string text);
        void WriteTotal(int count);
        void WriteChunk(int direction, long offset, int percent, byte[] data);
    }

    public interface IReporter {
        void WriteValue(int code, string text);
        void ReportDetails(string first, string second, string third);
        void ReportNote(string first, string second);
    }

    public interface IPromptSink {
        void SendPrompt(string text, int code, string detail);
        void Acknowledge(string text);
        void ReplyText(int code, string text);
        void Skip(int code);
        void SetOffset(int code, long offset, int count);
        void Close(int code);
        void Notify(int code, string text);
    }

    /// <summary>
    /// This interface adds ReportFlags to IReporter. IReporter.WriteValue has the same signature as
    /// IWriteCommands.WriteValue, so one class that implements both can satisfy both with a single
    /// public method.
    /// </summary>
    public interface IExtendedReporter : IReporter {
        void ReportFlags(string first, string second, bool flag1, bool flag2, bool flag3);
    }

    /// <summary>
    /// It holds Get/Set pairs for name, timeout, retries, port, secure flag and owner. IsConnected
    /// and IsReady have no setters, so an implementer must derive them from its own state.
    /// </summary>
    internal interface IHandleState {
        void SetName(string name);
        string GetName();
        void SetTimeout(int timeout);
        int GetTimeout();
        void SetRetries(int retries);
        int GetRetries();
        void SetPort(int port);
        int GetPort();
        void SetSecure(bool secure);
        bool IsSecure();
        bool IsConnected();
        bool IsReady();
        void SetOwner(Certificate owner);
        Certificate GetOwner();
    }

    public interface ILineSink {
        void SendLine(string text);
        void SendBundle(byte[] data, string name, string first, string second, bool[] flags);
    }

    public interface IDataSink {
        void SendBlock(byte[] data, string name, string first, string second, int code, int length);
        void SendRecord(byte[] data, string name, string first, string second, bool flag);
        void SendEntry(string name, int code, string text, int length);
        void SendCommand(int code, string text);
        void SendNotice(string text);
    }

    internal interface IIdentityInfo {
        string GetSubject();
        string GetIssuer();
        void SetAlias(string alias);
        bool CheckAlias(TextBuffer buffer, string alias);
    }
} // End of namespace
