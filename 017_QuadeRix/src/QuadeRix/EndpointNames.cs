/*
 * Setting keys and the port type name shared by Soap endpoint settings.
 */
using System.Management;

namespace QuadeRix
{
    public class EndpointNames
    {
        public const string SoapKey = "Soap";
        public const string EndpointKey = "endpoint";
        public const string PublicDomainKey = "publicdomain";
    }
}
