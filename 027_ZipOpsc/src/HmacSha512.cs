/*
 * Configures the keyed HMAC base with the "SHA512" hash name; the parameterless constructor passes
 * a null key through to it.
 */
namespace ZipOpsc {
    internal sealed class HmacSha512 : KeyedHmacBase {
        internal static object CloneValue<T0>(T0 value, int key1, int key2) where T0 : class
        {
            return ((System.Array)(object)value).Clone();
        }

        public HmacSha512() : this(null) { }

        public HmacSha512(byte[] key) : base("SHA512", key) { }
    }
}
