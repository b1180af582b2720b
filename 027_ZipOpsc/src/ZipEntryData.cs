/*
 * Subclasses TarEntry with pass-through constructors, a generic name comparison and a nested
 * struct that holds an array of key words.
 */
namespace ZipOpsc
{
    using System.Runtime.InteropServices;

    internal sealed class ZipEntryData : TarEntry
    {

        public ZipEntryData()
        {
        }

        public ZipEntryData(string name, ReadStream stream)
            : base(name, stream)
        {
        }

        /// <summary>Checks whether two names differ.</summary>
        /// <returns>True if the names are not equal.</returns>
        internal static bool NamesDiffer<T0, T1>(T1 first, T0 second, short reserved1, char reserved2)
            where T0 : class
            where T1 : class
        {
            // A non-string argument becomes null through the cast, so two non-string objects
            // compare as not differing; "a" against "a" gives false.
            return (first as string) != (second as string);
        }

        /// <summary>
        /// Auto layout lets the runtime order the fields.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct CryptoKeys
        {

            internal uint[] Values;
        }
    }
}
