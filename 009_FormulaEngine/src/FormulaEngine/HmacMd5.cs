/*
 * HMAC over MD5 through the shared base; with no argument the key is null, which becomes an empty
 * key.
 */
namespace FormulaEngine
{
    internal sealed class HmacMd5 : HmacBase
    {
        public HmacMd5()
            : this(null)
        {

        }

        public HmacMd5(byte[] key)
            : base("MD5", key)
        {

        }
    }
}
