/*
 * Declares DigestAlgorithmIdentifier as a CertificateSignatureBlock whose only member is an empty
 * constructor; DigestedData and SignerInfo embed it, and DigestAlgorithmIdentifierSet creates and
 * encodes it for each member of its set.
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

    internal sealed class DigestAlgorithmIdentifier : CertificateSignatureBlock {
            public DigestAlgorithmIdentifier() {
            }

    }
}
