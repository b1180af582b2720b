/*
 * Declares operation callbacks for progress, connection start and end, errors, trail text, status
 * and transfer sizes. OnCertificate's bool[] accept lets the receiver write back a value that the
 * caller can read afterwards.
 */
using System;

namespace SmtpOpsu
{
    internal interface ISmtpOperation
    {
        void NotifyProgress(String message, int code, String description);

        void OnConnectionEnd(int code);

        void AddError(int code, String description);

        void FirePITrail(int direction, String text);

        void OnCertificate(byte[] data, String subject, String issuer, String status, bool[] accept);

        void LogConnectionStatus(String status);

        void OnConnectionStart(int code);

        void OnTransfer(int direction, Int64 bytes, int percent);
    }
}
