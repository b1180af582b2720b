/*
 * Declares start, status and data callbacks, each keyed by an integer code.
 */
using System;

namespace SmtpOpsu
{
    internal interface IProgressListener2
    {
        void OnStart(int code);

        void OnStatus(int code, String text);

        void OnData(int code, String text, byte[] data);
    }
}
