/*
 * Declares a log that takes data transfers, secure data with an accept flag, status codes,
 * levelled events and plain lines.
 */
using System;

namespace SmtpOpsu
{
    internal interface IEventLog
    {
        void WriteDataTransfer(byte[] data, String subject, String issuer, String status, int direction, int length);

        void WriteSecureData(byte[] data, String subject, String issuer, String status, bool accept);

        void WriteStatusCode(int code, String description);

        void WriteEvent(String message, int code, String description, int level);

        void WriteLine(String line);
    }
}
