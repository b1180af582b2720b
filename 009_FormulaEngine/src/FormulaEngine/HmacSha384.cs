/*
 * HMAC over SHA384 through the shared base, which gives it 128-byte pads; with no argument the key
 * is empty.
 */
namespace FormulaEngine
{
    internal sealed class HmacSha384 : HmacBase
    {
        public HmacSha384()
            : this(null)
        {

        }

        public HmacSha384(byte[] key)
            : base("SHA384", key)
        {

        }
    }
}
