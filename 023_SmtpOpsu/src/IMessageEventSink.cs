/*
 * Declares message, line, response, status, size, progress and error callbacks, and extends
 * LogWriter for text and data events.
 */
using System;

namespace SmtpOpsu
{
    internal interface IMessageEventSink : LogWriter
    {
        void OnMessage(String message, int code, String description);

        void OnLine(String line);

        void OnResponse(int code, String text);

        void OnStatus(int status);

        void OnSize(int direction, Int64 bytes, int percent);

        void OnProgress(int percent);

        void OnError(int code, String description);
    }
}
