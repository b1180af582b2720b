using System.Security.Cryptography;

namespace SmtpOpsu
{
    /// <summary>
    /// The keyed helper PseudoRandomStream.GetBytes hands its buffer to: when the two keys XOR
    /// to 75 it fills the buffer from the generator's keystream (GetNonZeroBytes).
    /// </summary>
    internal static class ServiceLocator
    {
        internal static void D<T0>(T0 generator, byte[] data, char key1, int key2) where T0 : RandomNumberGenerator
        {
            if ((key1 ^ key2) - 75 == 0)
            {
                generator.GetNonZeroBytes(data);
            }
        }
    }
}
