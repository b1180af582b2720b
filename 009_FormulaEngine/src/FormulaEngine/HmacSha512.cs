/*
 * HMAC over SHA512 through the shared base, which gives it 128-byte pads; with no argument the key
 * is empty.
 */
namespace FormulaEngine
{
    internal sealed class HmacSha512 : HmacBase
    {
        public HmacSha512()
            : this(null)
        {

        }

        public HmacSha512(byte[] key)
            : base("SHA512", key)
        {

        }
    }
}
