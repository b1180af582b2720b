/*
 * Exception type raised when a host name yields no address.
 */
using System;

namespace EltaFen {
    internal sealed class HostUnknownException : Exception {
        internal HostUnknownException () : base ("Host unknown.") {
        }
    }
}
