/*
 * Declares a contract that reports a bit length as an Int32.
 */
using System;
using System.Security;

namespace SmtpOpsu
{
    internal interface BigNumberData
    {
        Int32 BitLength();
    }
}
