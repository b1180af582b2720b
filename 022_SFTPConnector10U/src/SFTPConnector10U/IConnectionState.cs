/*
 * Internal contract for a connection: host and timeout setters, Open, Close and Reset, a connected
 * flag that can be set and queried, raw byte writes, and an Accepts test on a string.
 */
using System;
namespace SFTPConnector10U {
    internal interface IConnectionState
    {

        void SetConnected(bool value);

        void Write(Byte[] buffer, int offset, int count);

        void SetTimeout(int timeout);

        void Open();

        void Close();

        void SetHost(String host);
        
        bool Accepts(String value);

        void Reset();

        bool IsConnected();
    }
}
