/*
 * HMAC over SHA256 through the shared base; with no argument the key is null, which becomes an
 * empty key.
 */
namespace FormulaEngine
{
    internal sealed class HmacSha256 : HmacBase
    {
        public HmacSha256()
            : this(null)
        {

        }

        public HmacSha256(byte[] key)
            : base("SHA256", key)
        {

        }
    }
}
