/*
 * Declares callbacks for reply and I/O codes, status, errors, headers, directory entries, progress
 * and data blocks as IDirectorySink does, but with OnStatus where that has OnStatusCode, plus
 * OnCertificate and OnMessage, and without extending ILineSink.
 */
using System;
namespace SFTPConnector10U {
    public interface IRemoteEvents
    {
        void OnReplyCode(int code, String text);

        void OnIoCode(int code, string text);

        void OnStatus(int code);
        
        void OnError(int code, string text);

        void OnHeader(String name, String value);

        void OnEntry(String name, String path, String owner, String group, String modified, Boolean isDirectory);

        /// <summary>
        /// accept is an array, so a decision the handler writes into it is visible to the caller
        /// after the call.
        /// </summary>
        void OnCertificate(Byte[] key, String fingerprint, String algorithm, String subject, Boolean[] accept);

        void OnMessage(string text);

        void OnProgress(int percent);

        void OnDataBlock(int direction, Int64 offset, Int32 length, Byte[] data);
    }
}
