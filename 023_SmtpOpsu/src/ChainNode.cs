/*
 * Declares callbacks that raise message, response, trail-text, progress, size and status events,
 * on top of LogWriter's text and data events.
 */
using System;

namespace SmtpOpsu
{
    internal interface ChainNode : LogWriter
    {
        void RaiseMessageEvent(String message, int code, String description);

        void RaiseResponseEvent(int code, String text);

        void RaisePITrailEvent(int direction, String text);

        void RaiseProgressEvent(int percent);

        void RaiseSizeEvent(int direction, Int64 bytes, int percent);

        void RaiseStatusEvent(int status);
    }
}
