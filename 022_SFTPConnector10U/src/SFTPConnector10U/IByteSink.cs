/*
 * Declares three callbacks: a status code alone, a code with text, and a code with text and a byte
 * array.
 */
using System;
namespace SFTPConnector10U {
    public interface IByteSink
    {
        void OnStatus(int code);
        
        void OnDataReceived(int code, String text);
        
        void OnDataSent(int code, String text, Byte[] data);
    }
}
