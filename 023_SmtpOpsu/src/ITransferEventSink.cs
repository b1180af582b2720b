/*
 * Declares transfer callbacks for errors, messages, data chunks, status, warnings and completion,
 * and extends LogWriter.
 */
using System;

namespace SmtpOpsu
{
    internal interface ITransferEventSink : LogWriter
    {
        void OnError(int code, String description);

        void OnMessage(String message, int code, String description);

        void OnData(byte[] data, bool isLast);

        void OnStatus(int code, String text);

        void OnWarning(int code, String text);

        void OnComplete();
    }
}
