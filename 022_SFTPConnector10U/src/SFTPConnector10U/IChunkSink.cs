/*
 * Declares callbacks for a data chunk with its name, type, encoding and range, a certificate with
 * a single accept value, an error, a redirect with a count, and a plain message.
 */
using System;
namespace SFTPConnector10U {
    public interface IChunkSink
    {
        void OnChunk(Byte[] data, String name, String type, String encoding, Int32 offset, Int32 length);

        void OnCertificate(Byte[] key, String fingerprint, String algorithm, String subject, Boolean accept);

        void OnError(int code, string text);

        void OnRedirect(String location, Int32 code, String text, Int32 count);
        
        void OnMessage(string text);
    }
}
