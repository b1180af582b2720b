/*
 * Declares the same three callback signatures as IByteSink, listed in another order.
 */
using System;
namespace SFTPConnector10U {
    public interface IProgressSink
    {
        void OnDataReceived(int code, String text);

        void OnDataSent(int code, String text, Byte[] data);

        void OnStatus(int code);
    }
}
