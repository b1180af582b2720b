/*
 * Encodes a string to bytes by passing a null charset to StringUtil.GetBytesWithEncoding, which
 * then uses GetBytesDefault.
 */
namespace AS2Connector34y
{
    internal sealed class ByteConverter
    {
        public static byte[] ToBytes(string value)
        {
            byte[] ret = StringUtil.GetBytesWithEncoding(value, null);
            return ret;
        }
    }
}
