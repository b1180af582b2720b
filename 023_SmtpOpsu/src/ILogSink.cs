/*
 * Mirrors IEventLog member for member, with Forward in place of Write and identical parameter
 * lists.
 */
using System;

namespace SmtpOpsu
{
    internal interface ILogSink
    {
        void ForwardDataTransfer(byte[] data, String subject, String issuer, String status, int direction, int length);

        void ForwardSecureData(byte[] data, String subject, String issuer, String status, bool accept);

        void ForwardEvent(String message, int code, String description, int level);

        void ForwardStatusCode(int code, String description);

        void ForwardLine(String line);
    }
}
