/*
 * Declares an incremental checksum: feed it byte ranges, then read the result as bytes or as an
 * Int64.
 */
using System;

namespace SmtpOpsu
{
    internal interface ChecksumBase
    {
        void UpdateBytes(byte[] buffer, int offset, int count);

        byte[] GetHashBytes();

        Int64 GetValue();
    }
}
