/*
 * Exception thrown by the host lookup code when a host is empty or DNS returns no addresses,
 * always carrying the fixed message below.
 */
using System;
namespace SyleNia
{
    internal sealed class HostUnknownException : Exception
    {
        static HostUnknownException()
        {
            AsnResolverElement.RegisterResolver();
        }
        internal HostUnknownException() : base("Host unknown.")
        {
        }
    }
}
