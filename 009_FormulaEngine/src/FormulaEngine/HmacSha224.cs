/*
 * HMAC over SHA224 through the shared base; with no argument the key is null, which becomes an
 * empty key.
 */
namespace FormulaEngine
{
    internal sealed class HmacSha224 : HmacBase
    {
        public HmacSha224()
            : this(null)
        {

        }

        public HmacSha224(byte[] key)
            : base("SHA224", key)
        {

        }
    }
}
