/*
 * Extends TarEntry with constructors that pass their arguments straight to the base class, and
 * adds static helpers that each forward to one framework or native call while ignoring their
 * trailing key parameters.
 */
using System;
using System.Net;

namespace SyleNia
{

    internal sealed class ConnectionHelper2 : TarEntry
    {	
        public ConnectionHelper2()
        {
        }

        public ConnectionHelper2(string name) : base(name)
        {
        }

        public ConnectionHelper2(string name, string path) : base(name, path)
        {
        }

        public ConnectionHelper2(string name, ByteStream stream) : base(name, stream)
        {
        }

        /// <summary>
        /// Runs once before the type is first used, so the resolver is registered before any
        /// instance or helper is used.
        /// </summary>
        static ConnectionHelper2()
        {
            AsnResolverElement.RegisterResolver();
        }

        internal static int ComputeMaxValue(int first, int second, int key1, int key2) {
            return Math.Max(first, second);
        }

        /// <summary>
        /// The cast to string throws InvalidCastException for any other class, and a null text
        /// throws NullReferenceException at Trim.
        /// </summary>
        internal static string TrimText<T0>(T0 text, char[] trimChars, int key1, int key2) where T0: class {
            return ((string)(object)text).Trim(trimChars);
        }

        /// <summary>
        /// date is passed by ref but left unchanged, and AddYears returns a new value.
        /// </summary>
        internal static System.DateTime AddYearsToDate(ref System.DateTime date, int years, int key1, int key2) {
            return date.AddYears(years);
        }

        internal static string GetStatusDescription<T0>(T0 response, short key1, int key2) where T0: System.Net.HttpWebResponse {
            return response.StatusDescription;
        }

        internal static nint CreateCertificateContext(int encodingType, byte[] encoded, int length, short key1, char key2) {
            return nsoftware.Sys.Internal.Public.WinSSL.CertCreateCertificateContext(encodingType, encoded, length);
        }
    }
}
