/*
 * Lists the callbacks that IFileTransferEvents has from itself and ITransferSink, except that
 * OnSshStatus stands where OnStatusText does; it inherits neither interface, so a value typed as
 * one cannot be passed where the other is expected, though one class can implement both by sharing
 * methods with matching signatures.
 */
using System;
namespace SFTPConnector10U {
    public interface ITransferEvents
    {
        void OnReplyCode(int code, String text);

        void OnPromptReply(string prompt, int code, String reply);

        void AddListedFile(String name, String path, Boolean isDirectory, Int64 size, String modified);
        
        void OnIoCode(int code, String text);

        void OnAuthRequest(int code, String user, String text);

        void OnTransferNotice(int code, String source, String target, String text);

        void OnNameList(String[] names);

        void OnDirectoryEntry(String directory, String name, String path, String[] attributes, Boolean isDirectory);
        
        void VerifyServerCertificate(Byte[] key, String fingerprint, String algorithm, Boolean[] accept);

        void OnSshStatus(String text);
        
        void OnSessionNotice(int code, String name, String text);
        
        void OnDataBlock(int direction, String localFile, String remoteFile, Int64 offset, int length, Byte[] data, Boolean[] cancel);
    }
}
