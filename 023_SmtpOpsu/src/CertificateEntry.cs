/*
 * Declares entries that expose a list of names and an enabled flag.
 */
using System;

namespace SmtpOpsu
{
    internal interface CertificateEntry
    {
        String[] GetNames();

        bool IsEnabled();
    }
}
