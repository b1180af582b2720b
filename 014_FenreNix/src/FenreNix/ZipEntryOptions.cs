/*
 * Defines a TarEntry subtype whose constructors pass their arguments unchanged to the matching
 * base constructors.
 */
using System.Data.Common;
using System.Timers;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace FenreNix
{
    /// <summary>
    /// Being sealed, it cannot be subclassed, and all behavior comes from TarEntry.
    /// </summary>
    sealed class ZipEntryOptions : TarEntry {
        public ZipEntryOptions() : base() { }
        public ZipEntryOptions(string c) : base(c) { }
        public ZipEntryOptions(string c, string d) : base(c, d) { }
        public ZipEntryOptions(string c, ByteSink d) : base(c, d) { }
    }
}
