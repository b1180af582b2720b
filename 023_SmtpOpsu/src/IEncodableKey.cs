/*
 * Declares keys that can produce their encoded bytes.
 */
namespace SmtpOpsu
{
    internal interface IEncodableKey
    {
        byte[] Encode();
    }
}
