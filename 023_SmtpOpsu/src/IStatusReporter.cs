/*
 * Declares a public reporter that takes a message and an Int32 code.
 */
using System;

namespace SmtpOpsu
{
    public interface IStatusReporter
    {
        void Report(String message, Int32 code);
    }
}
