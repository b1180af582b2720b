/*
 * Holds a label and description pair, plus static generic wrappers that read an exception's
 * runtime type and a certificate's subject name.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace EltaFen
{
    internal sealed class DiagnosticHelpers
    {
        public string Label;
        public string Description;

        public DiagnosticHelpers()
        {
        }

        /// <summary>
        /// Returns the runtime type, so a derived exception reports its own type, not T0.
        /// </summary>
        internal static Type GetExceptionType<T0>(T0 exception, int code, short flag) where T0 : Exception
        {
            return exception.GetType();
        }

        internal static string GetCertificateSubject<T0>(T0 certificate, short code, int flag) where T0 : X509Certificate
        {
            return certificate.Subject;
        }
    }
}
