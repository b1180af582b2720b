using System;
using nsoftware.Sys.Internal.Public;
using System.Collections.Generic;
using System.Web.Compilation;

namespace shared30l
{
    /// <summary>
    /// Has no members of its own. It is encoded and decoded as an octet string.
    /// </summary>
    internal sealed class CertContextProperty : Asn1OctetString
    {
        public CertContextProperty()
        {
        }

        internal static void SetCertificateProperty(string storeName, string subject, uint propertyId, int flags, uint dataLength, nint data, int key1, int key2)
        {

            CertMgrLib.CertSetCertificateContextProperty(storeName, subject, propertyId, flags, dataLength, data);

        }

        /// <summary>
        /// Returns the code assemblies known to the ASP.NET build manager.
        /// </summary>
        internal static System.Collections.IList GetCodeAssemblies(int key1, int key2)
        {

            return BuildManager.CodeAssemblies;

        }
    }

}
