/*
 * Declares a listener that reports a code, with or without accompanying text.
 */
using System;

namespace SmtpOpsu
{
    internal interface IProgressListener
    {
        void Report(int code, String text);

        void Report(int code);
    }
}
