/*
 * Base callbacks shared by IFileSink and IFileTransferEvents: a directory entry with an attribute
 * array, status text, a name list, and VerifyServerCertificate with an accept array the handler
 * can write back through.
 */
using System;
namespace SFTPConnector10U {
    public interface ITransferSink
    {

        void OnDirectoryEntry(String directory, String name, String path, String[] attributes, Boolean isDirectory);
        
        void OnStatusText(String text);

        void VerifyServerCertificate(Byte[] key, String fingerprint, String algorithm, Boolean[] accept);
        
        void OnNameList(String[] names);
    }
}
