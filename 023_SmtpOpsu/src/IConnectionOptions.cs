/*
 * Declares get/set pairs for host name, port, timeout, flags, enabled state and certificate, plus
 * read-only connected and secure checks.
 */
using System;

namespace SmtpOpsu
{
    internal interface IConnectionOptions
    {
        void SetHostName(String hostName);

        String GetHostName();

        void SetPort(int port);

        int GetPort();

        void SetTimeout(int timeout);

        int GetTimeout();

        void SetFlags(int flags);

        int GetFlags();

        void SetEnabled(bool enabled);

        bool IsEnabled();

        bool IsConnected();

        bool IsSecure();

        void SetCertificate(Certificate certificate);

        Certificate GetCertificate();
    }
}
