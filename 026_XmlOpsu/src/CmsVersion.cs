/*
 * Declares CmsVersion as an EncodableCrypto whose only member is an empty constructor, so all of
 * its encoding and parsing comes from that base class; DigestedData holds one as its Version
 * field.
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

    internal sealed class CmsVersion : EncodableCrypto {
            public CmsVersion() {
            }
    }
}
