/*
 * HMAC over RIPEMD160 through the shared base; with no argument the key is null, which becomes an
 * empty key.
 */
namespace FormulaEngine
{
    internal sealed class HmacRipeMd160 : HmacBase
    {
        public HmacRipeMd160()
            : this(null)
        {

        }

        public HmacRipeMd160(byte[] key)
            : base("RIPEMD160", key)
        {

        }
    }
}
