/*
 * Produces a keystream from three 32-bit words, which Initialize resets to fixed values and then
 * stirs with every key byte. UpdateKeys advances the state by one byte through two Crc32.Update
 * steps around a multiply-and-add step on key1. NextKeyByte derives a byte from the third word
 * without changing the state. The parameterless constructor leaves all three words at zero until
 * Initialize runs; an empty key leaves the fixed start values.
 */
namespace SyleNia
{
    internal sealed class KeyStream
    {
        private uint key1;

        private CertificateSigner.UIntPair keys;

        public KeyStream()
        {
            keys = new CertificateSigner.UIntPair();
            uint small = 0u;
            keys.Low = small;
            key1 = 0u;
            uint big = 0u;
            keys.High = big;
        }

        public KeyStream(byte[] key)
            : this()
        {
            Initialize(key);
        }

        /// <summary>
        /// Initializes or reinitializes the engine
        /// </summary>
        /// <param name="key">The key</param>
        public void Initialize(byte[] key)
        {
            KeyStream keyStream = this;
            uint num = 305419896u;
            keyStream.keys.Low = num;
            key1 = 591751049u;
            KeyStream keyStream2 = this;
            num = 878082192u;
            keyStream2.keys.High = num;
            UpdateKeysFromBytes(key);
        }

        /// <summary>
        /// Returns the next key stream byte.
        /// </summary>
        public byte NextKeyByte()
        {
            // Setting bit 1 keeps the factor nonzero, and the product fits in 32 bits because both
            // factors are at most 65535. For example, low bits 0x0100 give 258*259 = 66822, and
            // >>8 gives 261, which truncates to byte 5.
            uint uLong = keys.High & 0xFFFFu | 2u;
            byte result = (byte)((uLong * (uLong ^ 1)) >> 8);

            return result;
        }

        /// <summary>
        /// Update encryption keys
        /// </summary>
        public void UpdateKeys(byte b)
        {
            KeyStream keyStream = this;
            uint dst = Crc32.Update(keys.Low, b);
            keyStream.keys.Low = dst;
            key1 += (keys.Low & 0xFFu);
            // Relies on uint arithmetic wrapping modulo 2^32 in an unchecked context. The new key1
            // reaches the third word only through its top byte.
            key1 = key1 * 134775813u + 1;
            KeyStream keyStream2 = this;
            dst = Crc32.Update(keys.High, (byte)(key1 >> 24));
            keyStream2.keys.High = dst;
        }

        public void UpdateKeysFromBytes(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                UpdateKeys(buffer[i]);
            }
        }

        static KeyStream()
        {
            AsnResolverElement.RegisterResolver();
        }

        internal static void SetPreAuthenticate<T0>(T0 request, bool preAuthenticate, int tag1, short tag2) where T0 : System.Net.WebRequest
        {
            request.PreAuthenticate = preAuthenticate;
        }

        internal static bool TrySignalHandle<T0>(T0 handle, char tag1, char tag2) where T0 : System.Threading.EventWaitHandle
        {
            return handle.Set();
        }
    }
}
