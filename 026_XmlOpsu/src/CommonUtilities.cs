/*
 * Declares CommonUtilities as a CertificateSignatureBlock whose only member is an empty
 * constructor; SignerInfo uses one as SignatureAlgorithm and encodes it after the optional signed
 * attributes.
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

    internal sealed class CommonUtilities : CertificateSignatureBlock {
        public CommonUtilities() {
        }
    }
}
