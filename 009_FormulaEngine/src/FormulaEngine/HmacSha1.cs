/*
 * HMAC over SHA1 through the shared base; with no argument the key is null, which becomes an empty
 * key.
 */
namespace FormulaEngine
{
    internal sealed class HmacSha1 : HmacBase
    {
        public HmacSha1()
            : this(null)
        {

        }

        public HmacSha1(byte[] key)
            : base("SHA1", key)
        {

        }
    }
}
