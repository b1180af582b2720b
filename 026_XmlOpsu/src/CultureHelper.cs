/*
 * Declares CultureHelper as a CertificateSignatureBlock whose only member is an empty constructor,
 * so its behaviour comes from the base; LocalizedInfo holds one as CultureSetter, between Header
 * and Content.
 */
namespace XmlOpsu {
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography;
    using System.Net;
    using System.Net.Sockets;

    using Array = System.Array;
    using DateTime = System.DateTime;
    using Console = System.Console;
    using Convert = System.Convert;
    using WebRequest = System.Net.WebRequest;

    internal sealed class CultureHelper : CertificateSignatureBlock {
        public CultureHelper() {
        }
    }
}
