/*
 * Implements MD5 as a .NET HashAlgorithm, a combined hash that joins the MD5 and SHA-1 digests of
 * the same input, a ChaCha20 keystream generator, and a ChaCha20-Poly1305 authenticated cipher
 * built on that generator. The hash classes follow the HashAlgorithm pattern: Initialize sets
 * fresh state, HashCore absorbs bytes in any split, and HashFinal pads and emits the digest. The
 * AEAD class owns one ChaCha20Core and one Poly1305Mac. For each message it derives the MAC key
 * from the first keystream block, authenticates the additional data, streams data through Encrypt
 * or Decrypt, and then Finish appends the length block and produces or checks the tag.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
internal sealed class Md5Algorithm : System.Security.Cryptography.HashAlgorithm
{
    /// <summary>
    /// The four 32-bit chaining words that Transform updates and HashFinal serializes as the
    /// digest.
    /// </summary>
    private uint[] state;
    /// <summary>
    /// Holds input bytes that do not yet make up a full 64-byte block between HashCore calls.
    /// </summary>
    private byte[] buffer;
    /// <summary>
    /// Message length in bits as two words, low word first, so lengths beyond 2^32 bits carry into
    /// the second word.
    /// </summary>
    private NtlmAuthenticator.WordBuffer count;

    public Md5Algorithm()
    {
        this.count = new NtlmAuthenticator.WordBuffer();
        this.state = new uint[4];
        uint[] countWords = new uint[2];
        this.count.Words = countWords;
        this.buffer = new byte[64];
        base.HashSizeValue = 128;
        try
        {
            // Any exception from this setup call is swallowed, so construction still succeeds.
            SetOfEncoder.InitializeHash<System.Security.Cryptography.HashAlgorithm>(this, 670, 699);
        }
        catch (System.Exception)
        {
        }
    }

    public object Clone()
    {
        // The copy gets its own arrays, so hashing more data into either instance does not change
        // the other.
        Md5Algorithm dest = new Md5Algorithm();
        int i;
        for (i = 0; i < this.state.Length; i++)
        {
            dest.state[i] = this.state[i];
        }
        for (i = 0; i < this.count.Words.Length; i++)
        {
            dest.count.Words[i] = this.count.Words[i];
        }
        for (i = 0; i < this.buffer.Length; i++)
        {
            dest.buffer[i] = this.buffer[i];
        }
        return dest;
    }

    public override void Initialize()
    {
        // Resets the bit count and loads the fixed starting words that every message's compression
        // chain begins from.
        this.count.Words[0] = this.count.Words[1] = 0;
        this.state[0] = 1732584193u;
        this.state[1] = 4023233417u;
        this.state[2] = 2562383102u;
        this.state[3] = 271733878u;
        for (int i = 0; i < this.buffer.Length; i++)
        {
            this.buffer[i] = 0;
        }
    }

    protected override void HashCore(byte[] data, int offset, int length)
    {
        int index;
        // Number of bytes already buffered: bits divided by 8, modulo 64.
        int bufferIndex = (int)(this.count.Words[0] >> 3 & 63);
        // Bit count is kept modulo 2^64 across two words. For length 0x20000000 the int shift
        // length << 3 wraps to 0, so nothing is added here and no carry happens, but length >> 29
        // adds 1 to the high word below.
        this.count.Words[0] += (uint)(length << 3);
        // The low word wrapped past zero exactly when its new value is smaller than what was just
        // added, so one is carried into the high word.
        if (this.count.Words[0] < (uint)(length << 3))
        {
            this.count.Words[1]++;
        }
        this.count.Words[1] += (uint)(length >> 29);
        // Room left in the buffer. For example, with 10 bytes buffered and a 60-byte input,
        // partLength is 54, the buffer is compressed once, the loop stops at index 54 because 54 +
        // 63 is not below 60, and the last 6 bytes are buffered from position 0.
        int partLength = 64 - bufferIndex;
        if (length >= partLength)
        {
            ElGamalParameters.b<System.Array, System.Array>(data, offset, this.buffer, bufferIndex, partLength, 300, '\u014D');
            this.Transform(this.buffer);
            byte[] block = new byte[64];
            // Compresses each further whole 64-byte block of the input. The loop ends with index
            // at the first byte that did not fill a block.
            for (index = partLength; index + 63 < length; index += 64)
            {
                ElGamalParameters.b<System.Array, System.Array>(data, index + offset, block, 0, block.Length, 79, '.');
                this.Transform(block);
            }
            bufferIndex = 0;
        }
        else
        {
            index = 0;
        }
        // Whatever is left over, which is fewer than 64 bytes, stays in the buffer for the next
        // call or for HashFinal.
        System.Array.Copy(data, offset + index, this.buffer, bufferIndex, length - index);
    }

    protected override byte[] HashFinal()
    {
        // The bit length is encoded before padding, because the HashCore calls below increase the
        // count.
        byte[] bits = this.Encode(this.count.Words);
        uint index = this.count.Words[0] >> 3 & 63u;
        // Pads so the buffered length ends at 56 modulo 64, leaving room for the 8-byte length.
        // Index 10 gives 46 padding bytes, and index 60 gives 60, which wraps into a second block.
        uint padLen = index < 56u ? 56u - index : 120u - index;
        byte[] padding = new byte[padLen];
        // Padding starts with a single 1 bit (0x80) followed by zero bytes.
        padding[0] = 128;
        for (int i = 1; i < padLen; i++)
        {
            padding[i] = 0;
        }
        this.HashCore(padding, 0, padding.Length);
        // The 8-byte little-endian bit count completes the final block, so this call always ends
        // with a Transform and an empty buffer.
        this.HashCore(bits, 0, bits.Length);
        this.HashValue = this.Encode(this.state);
        return this.HashValue;
    }

    private static uint RotateLeft(uint value, int bits)
    {
        // Valid for shift counts 1 to 31, which covers every count used by Transform.
        return value << bits | value >> (32 - bits);
    }

    /// <summary>
    /// Compresses one 64-byte block into the state. It runs four rounds of 16 steps, each with its
    /// own boolean mix, message-word order, rotation set and per-step constant, then adds the
    /// working words back into the state.
    /// </summary>
    private void Transform(byte[] block)
    {
        uint xa = this.state[0];
        uint xb = this.state[1];
        uint xc = this.state[2];
        uint xd = this.state[3];
        // The block is read as sixteen little-endian words.
        uint[] x = this.Decode(block);

        xa += (xb & xc | ~xb & xd) + x[0] + 3614090360u;
        xa = RotateLeft(xa, 7);
        xa += xb;
        xd += (xa & xb | ~xa & xc) + x[1] + 3905402710u;
        xd = RotateLeft(xd, 12);
        xd += xa;
        xc += (xd & xa | ~xd & xb) + x[2] + 606105819u;
        xc = RotateLeft(xc, 17);
        xc += xd;
        xb += (xc & xd | ~xc & xa) + x[3] + 3250441966u;
        xb = RotateLeft(xb, 22);
        xb += xc;
        xa += (xb & xc | ~xb & xd) + x[4] + 4118548399u;
        xa = RotateLeft(xa, 7);
        xa += xb;
        xd += (xa & xb | ~xa & xc) + x[5] + 1200080426u;
        xd = RotateLeft(xd, 12);
        xd += xa;
        xc += (xd & xa | ~xd & xb) + x[6] + 2821735955u;
        xc = RotateLeft(xc, 17);
        xc += xd;
        xb += (xc & xd | ~xc & xa) + x[7] + 4249261313u;
        xb = RotateLeft(xb, 22);
        xb += xc;
        xa += (xb & xc | ~xb & xd) + x[8] + 1770035416u;
        xa = RotateLeft(xa, 7);
        xa += xb;
        xd += (xa & xb | ~xa & xc) + x[9] + 2336552879u;
        xd = RotateLeft(xd, 12);
        xd += xa;
        xc += (xd & xa | ~xd & xb) + x[10] + 4294925233u;
        xc = RotateLeft(xc, 17);
        xc += xd;
        xb += (xc & xd | ~xc & xa) + x[11] + 2304563134u;
        xb = RotateLeft(xb, 22);
        xb += xc;
        xa += (xb & xc | ~xb & xd) + x[12] + 1804603682u;
        xa = RotateLeft(xa, 7);
        xa += xb;
        xd += (xa & xb | ~xa & xc) + x[13] + 4254626195u;
        xd = RotateLeft(xd, 12);
        xd += xa;
        xc += (xd & xa | ~xd & xb) + x[14] + 2792965006u;
        xc = RotateLeft(xc, 17);
        xc += xd;
        xb += (xc & xd | ~xc & xa) + x[15] + 1236535329u;
        xb = RotateLeft(xb, 22);
        xb += xc;

        // Second round: the mix selects by xd instead of xb, and message words are taken in a
        // stepped order starting at 1.
        xa += (xb & xd | xc & ~xd) + x[1] + 4129170786u;
        xa = RotateLeft(xa, 5);
        xa += xb;
        xd += (xa & xc | xb & ~xc) + x[6] + 3225465664u;
        xd = RotateLeft(xd, 9);
        xd += xa;
        xc += (xd & xb | xa & ~xb) + x[11] + 643717713u;
        xc = RotateLeft(xc, 14);
        xc += xd;
        xb += (xc & xa | xd & ~xa) + x[0] + 3921069994u;
        xb = RotateLeft(xb, 20);
        xb += xc;
        xa += (xb & xd | xc & ~xd) + x[5] + 3593408605u;
        xa = RotateLeft(xa, 5);
        xa += xb;
        xd += (xa & xc | xb & ~xc) + x[10] + 38016083u;
        xd = RotateLeft(xd, 9);
        xd += xa;
        xc += (xd & xb | xa & ~xb) + x[15] + 3634488961u;
        xc = RotateLeft(xc, 14);
        xc += xd;
        xb += (xc & xa | xd & ~xa) + x[4] + 3889429448u;
        xb = RotateLeft(xb, 20);
        xb += xc;
        xa += (xb & xd | xc & ~xd) + x[9] + 568446438u;
        xa = RotateLeft(xa, 5);
        xa += xb;
        xd += (xa & xc | xb & ~xc) + x[14] + 3275163606u;
        xd = RotateLeft(xd, 9);
        xd += xa;
        xc += (xd & xb | xa & ~xb) + x[3] + 4107603335u;
        xc = RotateLeft(xc, 14);
        xc += xd;
        xb += (xc & xa | xd & ~xa) + x[8] + 1163531501u;
        xb = RotateLeft(xb, 20);
        xb += xc;
        xa += (xb & xd | xc & ~xd) + x[13] + 2850285829u;
        xa = RotateLeft(xa, 5);
        xa += xb;
        xd += (xa & xc | xb & ~xc) + x[2] + 4243563512u;
        xd = RotateLeft(xd, 9);
        xd += xa;
        xc += (xd & xb | xa & ~xb) + x[7] + 1735328473u;
        xc = RotateLeft(xc, 14);
        xc += xd;
        xb += (xc & xa | xd & ~xa) + x[12] + 2368359562u;
        xb = RotateLeft(xb, 20);
        xb += xc;

        // Third round: the mix is a plain XOR of the three other words.
        xa += (xb ^ xc ^ xd) + x[5] + 4294588738u;
        xa = RotateLeft(xa, 4);
        xa += xb;
        xd += (xa ^ xb ^ xc) + x[8] + 2272392833u;
        xd = RotateLeft(xd, 11);
        xd += xa;
        xc += (xd ^ xa ^ xb) + x[11] + 1839030562u;
        xc = RotateLeft(xc, 16);
        xc += xd;
        xb += (xc ^ xd ^ xa) + x[14] + 4259657740u;
        xb = RotateLeft(xb, 23);
        xb += xc;
        xa += (xb ^ xc ^ xd) + x[1] + 2763975236u;
        xa = RotateLeft(xa, 4);
        xa += xb;
        xd += (xa ^ xb ^ xc) + x[4] + 1272893353u;
        xd = RotateLeft(xd, 11);
        xd += xa;
        xc += (xd ^ xa ^ xb) + x[7] + 4139469664u;
        xc = RotateLeft(xc, 16);
        xc += xd;
        xb += (xc ^ xd ^ xa) + x[10] + 3200236656u;
        xb = RotateLeft(xb, 23);
        xb += xc;
        xa += (xb ^ xc ^ xd) + x[13] + 681279174u;
        xa = RotateLeft(xa, 4);
        xa += xb;
        xd += (xa ^ xb ^ xc) + x[0] + 3936430074u;
        xd = RotateLeft(xd, 11);
        xd += xa;
        xc += (xd ^ xa ^ xb) + x[3] + 3572445317u;
        xc = RotateLeft(xc, 16);
        xc += xd;
        xb += (xc ^ xd ^ xa) + x[6] + 76029189u;
        xb = RotateLeft(xb, 23);
        xb += xc;
        xa += (xb ^ xc ^ xd) + x[9] + 3654602809u;
        xa = RotateLeft(xa, 4);
        xa += xb;
        xd += (xa ^ xb ^ xc) + x[12] + 3873151461u;
        xd = RotateLeft(xd, 11);
        xd += xa;
        xc += (xd ^ xa ^ xb) + x[15] + 530742520u;
        xc = RotateLeft(xc, 16);
        xc += xd;
        xb += (xc ^ xd ^ xa) + x[2] + 3299628645u;
        xb = RotateLeft(xb, 23);
        xb += xc;

        // Fourth round: the mix is c XOR (b OR NOT d).
        xa += (xc ^ (xb | ~xd)) + x[0] + 4096336452u;
        xa = RotateLeft(xa, 6);
        xa += xb;
        xd += (xb ^ (xa | ~xc)) + x[7] + 1126891415u;
        xd = RotateLeft(xd, 10);
        xd += xa;
        xc += (xa ^ (xd | ~xb)) + x[14] + 2878612391u;
        xc = RotateLeft(xc, 15);
        xc += xd;
        xb += (xd ^ (xc | ~xa)) + x[5] + 4237533241u;
        xb = RotateLeft(xb, 21);
        xb += xc;
        xa += (xc ^ (xb | ~xd)) + x[12] + 1700485571u;
        xa = RotateLeft(xa, 6);
        xa += xb;
        xd += (xb ^ (xa | ~xc)) + x[3] + 2399980690u;
        xd = RotateLeft(xd, 10);
        xd += xa;
        xc += (xa ^ (xd | ~xb)) + x[10] + 4293915773u;
        xc = RotateLeft(xc, 15);
        xc += xd;
        xb += (xd ^ (xc | ~xa)) + x[1] + 2240044497u;
        xb = RotateLeft(xb, 21);
        xb += xc;
        xa += (xc ^ (xb | ~xd)) + x[8] + 1873313359u;
        xa = RotateLeft(xa, 6);
        xa += xb;
        xd += (xb ^ (xa | ~xc)) + x[15] + 4264355552u;
        xd = RotateLeft(xd, 10);
        xd += xa;
        xc += (xa ^ (xd | ~xb)) + x[6] + 2734768916u;
        xc = RotateLeft(xc, 15);
        xc += xd;
        xb += (xd ^ (xc | ~xa)) + x[13] + 1309151649u;
        xb = RotateLeft(xb, 21);
        xb += xc;
        xa += (xc ^ (xb | ~xd)) + x[4] + 4149444226u;
        xa = RotateLeft(xa, 6);
        xa += xb;
        xd += (xb ^ (xa | ~xc)) + x[11] + 3174756917u;
        xd = RotateLeft(xd, 10);
        xd += xa;
        xc += (xa ^ (xd | ~xb)) + x[2] + 718787259u;
        xc = RotateLeft(xc, 15);
        xc += xd;
        xb += (xd ^ (xc | ~xa)) + x[9] + 3951481745u;
        xb = RotateLeft(xb, 21);
        xb += xc;

        // Adding into the previous state, not replacing it, chains each block's result onto all
        // earlier blocks.
        this.state[0] += xa;
        this.state[1] += xb;
        this.state[2] += xc;
        this.state[3] += xd;
    }

    /// <summary>
    /// Serializes each word little-endian, least significant byte first. The output is four bytes
    /// per word, so the four state words give the 16-byte digest.
    /// </summary>
    private byte[] Encode(uint[] words)
    {
        int len = words.Length * 4;
        byte[] output = new byte[len];
        uint i = 0;
        uint j = 0;
        while (j < len)
        {
            output[j++] = (byte)words[i];
            output[j++] = (byte)(words[i] >> 8);
            output[j++] = (byte)(words[i] >> 16);
            output[j++] = (byte)(words[i] >> 24);
            i++;
        }
        return output;
    }

    private uint[] Decode(byte[] input)
    {
        int len = input.Length / 4;
        uint[] x = new uint[len];
        uint j = 0;
        for (uint i = 0; i < len; i++)
        {
            // C# evaluates operands left to right, so the four j++ read consecutive bytes as the
            // low through high byte.
            x[i] = (uint)(input[j++] | input[j++] << 8 | input[j++] << 16) | (uint)input[j++] << 24;
        }
        return x;
    }

    internal static bool AreEqual<T0, T1>(T0 a, T1 b, char c, char d) where T0 : class where T1 : class
    {
        // Both arguments are cast to string and compared by value. A non-null argument that is not
        // a string makes the cast throw.
        return (string)(object)a == (string)(object)b;
    }

    internal static void CloseWriter<T0>(T0 a, char b, short c) where T0 : System.IO.TextWriter
    {
        a.Close();
    }
}

/// <summary>
/// Produces a 36-byte digest: the digest of the Md5Algorithm instance followed by the SHA-1 digest,
/// both over the same input.
/// </summary>
internal sealed class Md5Sha1Algorithm : System.Security.Cryptography.HashAlgorithm
{
    private System.Security.Cryptography.HashAlgorithm md5;

    /// <summary>
    /// Holds the SHA-1 instance that Initialize creates by name.
    /// </summary>
    private DigestAlgorithmIdentifier2.HashHolder sha1Holder;

    public Md5Sha1Algorithm() :
            base()
    {
        this.sha1Holder = new DigestAlgorithmIdentifier2.HashHolder();
        // 288 bits is 36 bytes, which is room for a 16-byte and a 20-byte digest back to back.
        base.HashSizeValue = 288;
        try
        {
            SetOfEncoder.InitializeHash<System.Security.Cryptography.HashAlgorithm>(this, 204, 233);
        }
        catch (System.Exception)
        {
        }
    }

    protected override void HashCore(byte[] data, int offset, int length)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        // Both inner hashes must see exactly the same byte range. The md5 field is only assigned
        // in Initialize, so Initialize must run before any data is hashed.
        DsaEncodedKey.TransformHashBlock<System.Security.Cryptography.HashAlgorithm>(this.md5, data, offset, length, data, offset, '\x7E', 4);
        this.sha1Holder.Algorithm.TransformBlock(data, offset, length, data, offset);
    }

    protected override byte[] HashFinal()
    {
        byte[] src = new byte[0];
        // Both inner hashes are finished with an empty final block, so all data has already come
        // through HashCore.
        BlockEncryptor2.TransformFinal<System.Security.Cryptography.HashAlgorithm>(this.md5, src, 0, src.Length, 626, 523);
        BlockEncryptor2.TransformFinal<System.Security.Cryptography.HashAlgorithm>(this.sha1Holder.Algorithm, src, 0, src.Length, 773, 892);
        byte[] h1 = (byte[])ArrayZeroer.GetHashValue(this.md5);
        byte[] h2 = (byte[])ArrayZeroer.GetHashValue(this.sha1Holder.Algorithm);
        this.HashValue = new byte[this.HashSizeValue / 8];
        ElGamalParameters.b<System.Array, System.Array>(h1, 0, this.HashValue, 0, h1.Length, 720, '\u02B1');
        // The second digest is placed at offset h1.Length, so the result reads first digest, then
        // second digest.
        System.Array.Copy(h2, 0, this.HashValue, h1.Length, h2.Length);
        return this.HashValue;
    }

    public override void Initialize()
    {
        // Fresh instances are created on each call, which drops any partial state from an earlier
        // message.
        this.md5 = new Md5Algorithm();
        object sha1 = BlowfishAlgorithm.CreateHashByName<string>("SHA1", 326, 369);
        // The as cast leaves Algorithm null if the named factory returns something that is not a
        // HashAlgorithm.
        this.sha1Holder.Algorithm = sha1 as System.Security.Cryptography.HashAlgorithm;
    }

    internal static char[] lookupChars;
}

/// <summary>
/// Produces a ChaCha20 keystream and XORs it into data, keeping the position within the current
/// 64-byte keystream block between calls.
/// </summary>
internal sealed class ChaCha20Core
{
    private int position;
    /// <summary>
    /// hashWords is the 16-word input block (constants, key, counter, nonce), keyWords is the
    /// working copy the rounds scramble, and buffer holds the current 64 keystream bytes.
    /// </summary>
    private TripleValue.HashState state;

    public ChaCha20Core()
    {
        this.state.hashWords = new uint[16];
        this.state.keyWords = new uint[16];
        this.state.buffer = new byte[64];
        this.position = 0;
        this.state.bitCount = 0UL;
        this.Reset();
    }

    public void Reset()
    {
        int i;
        for (i = 0; i < 16; i++)
        {
            this.state.hashWords[i] = this.state.keyWords[i] = 0;
        }
        for (i = 0; i < 64; i++)
        {
            this.state.buffer[i] = 0;
        }
        this.position = 0;
        this.state.bitCount = 0UL;
    }

    public void SetKeyAndNonce(byte[] key, byte[] nonce, long counter)
    {
        ChaCha20Core.LoadKeyAndNonce(this.state.hashWords, key, nonce, counter);
    }

    public void EncryptBytes(byte[] data)
    {
        ChaCha20Core.XorKeystream(data, this.state.hashWords, this.state.keyWords, this.state.buffer, this.position);
        this.position += data.Length;
        // Only the offset within the current block is kept. After 64 bytes it is 0 again, so the
        // next byte triggers a new block.
        this.position %= 64;
    }

    /// <summary>
    /// XOR is its own inverse, so decryption is the same operation as encryption.
    /// </summary>
    public void DecryptBytes(byte[] data)
    {
        ChaCha20Core.XorKeystream(data, this.state.hashWords, this.state.keyWords, this.state.buffer, this.position);
        this.position += data.Length;
        this.position %= 64;
    }

    /// <summary>
    /// Runs the rounds on x, two per loop pass: a column round over words (0,4,8,12) through
    /// (3,7,11,15), then a diagonal round over (0,5,10,15) through (3,4,9,14). With rounds 20 the
    /// loop runs 10 times.
    /// </summary>
    private static void ComputeBlock(int rounds, uint[] input, uint[] x, byte[] output)
    {
        int i;
        ElGamalParameters.b<System.Array, System.Array>(input, 0, x, 0, 16, 789, 'ʹ');
        for (i = rounds; i > 0; i -= 2)
        {
            x[0] += x[4];
            x[12] = ChaCha20Core.RotateLeft(x[12] ^ x[0], 16);
            x[8] += x[12];
            x[4] = ChaCha20Core.RotateLeft(x[4] ^ x[8], 12);
            x[0] += x[4];
            x[12] = ChaCha20Core.RotateLeft(x[12] ^ x[0], 8);
            x[8] += x[12];
            x[4] = ChaCha20Core.RotateLeft(x[4] ^ x[8], 7);
            x[1] += x[5];
            x[13] = ChaCha20Core.RotateLeft(x[13] ^ x[1], 16);
            x[9] += x[13];
            x[5] = ChaCha20Core.RotateLeft(x[5] ^ x[9], 12);
            x[1] += x[5];
            x[13] = ChaCha20Core.RotateLeft(x[13] ^ x[1], 8);
            x[9] += x[13];
            x[5] = ChaCha20Core.RotateLeft(x[5] ^ x[9], 7);
            x[2] += x[6];
            x[14] = ChaCha20Core.RotateLeft(x[14] ^ x[2], 16);
            x[10] += x[14];
            x[6] = ChaCha20Core.RotateLeft(x[6] ^ x[10], 12);
            x[2] += x[6];
            x[14] = ChaCha20Core.RotateLeft(x[14] ^ x[2], 8);
            x[10] += x[14];
            x[6] = ChaCha20Core.RotateLeft(x[6] ^ x[10], 7);
            x[3] += x[7];
            x[15] = ChaCha20Core.RotateLeft(x[15] ^ x[3], 16);
            x[11] += x[15];
            x[7] = ChaCha20Core.RotateLeft(x[7] ^ x[11], 12);
            x[3] += x[7];
            x[15] = ChaCha20Core.RotateLeft(x[15] ^ x[3], 8);
            x[11] += x[15];
            x[7] = ChaCha20Core.RotateLeft(x[7] ^ x[11], 7);
            x[0] += x[5];
            x[15] = ChaCha20Core.RotateLeft(x[15] ^ x[0], 16);
            x[10] += x[15];
            x[5] = ChaCha20Core.RotateLeft(x[5] ^ x[10], 12);
            x[0] += x[5];
            x[15] = ChaCha20Core.RotateLeft(x[15] ^ x[0], 8);
            x[10] += x[15];
            x[5] = ChaCha20Core.RotateLeft(x[5] ^ x[10], 7);
            x[1] += x[6];
            x[12] = ChaCha20Core.RotateLeft(x[12] ^ x[1], 16);
            x[11] += x[12];
            x[6] = ChaCha20Core.RotateLeft(x[6] ^ x[11], 12);
            x[1] += x[6];
            x[12] = ChaCha20Core.RotateLeft(x[12] ^ x[1], 8);
            x[11] += x[12];
            x[6] = ChaCha20Core.RotateLeft(x[6] ^ x[11], 7);
            x[2] += x[7];
            x[13] = ChaCha20Core.RotateLeft(x[13] ^ x[2], 16);
            x[8] += x[13];
            x[7] = ChaCha20Core.RotateLeft(x[7] ^ x[8], 12);
            x[2] += x[7];
            x[13] = ChaCha20Core.RotateLeft(x[13] ^ x[2], 8);
            x[8] += x[13];
            x[7] = ChaCha20Core.RotateLeft(x[7] ^ x[8], 7);
            x[3] += x[4];
            x[14] = ChaCha20Core.RotateLeft(x[14] ^ x[3], 16);
            x[9] += x[14];
            x[4] = ChaCha20Core.RotateLeft(x[4] ^ x[9], 12);
            x[3] += x[4];
            x[14] = ChaCha20Core.RotateLeft(x[14] ^ x[3], 8);
            x[9] += x[14];
            x[4] = ChaCha20Core.RotateLeft(x[4] ^ x[9], 7);
        }
        for (i = 0; i < 16; i++)
        {
            // Adding the input words back in is the feed-forward step. Each sum is written
            // little-endian into output bytes i*4 to i*4+3.
            ChaCha20Core.WriteUInt32LE(x[i] + input[i], output, i * 4);
        }
    }

    private static uint ReadUInt32LE(byte[] data, int offset)
    {
        return (uint)data[offset] | (uint)data[offset + 1] << 8 | (uint)data[offset + 2] << 16 | (uint)data[offset + 3] << 24;
    }

    public static void WriteUInt32LE(uint value, byte[] output, int offset)
    {
        output[offset++] = (byte)value;
        output[offset++] = (byte)(value >> 8);
        output[offset++] = (byte)(value >> 16);
        output[offset++] = (byte)(value >> 24);
    }

    private static uint RotateLeft(uint value, int bits)
    {
        // C# masks a uint shift count to its low 5 bits, so -bits acts as 32 - bits. For bits 7
        // that is 25, and for bits 16 it is 16.
        return value << bits | value >> -bits;
    }

    public static void LoadKeyAndNonce(uint[] words, byte[] key, byte[] nonce, long counter)
    {
        ElGamalParameters.b<System.Array, System.Array>(Sigma, 0, words, 0, 4, 944, '\u03D1');
        // The key must hold at least 32 bytes. They become eight little-endian words in positions
        // 4 to 11.
        words[4] = ChaCha20Core.ReadUInt32LE(key, 0);
        words[5] = ChaCha20Core.ReadUInt32LE(key, 4);
        words[6] = ChaCha20Core.ReadUInt32LE(key, 8);
        words[7] = ChaCha20Core.ReadUInt32LE(key, 12);
        words[8] = ChaCha20Core.ReadUInt32LE(key, 16);
        words[9] = ChaCha20Core.ReadUInt32LE(key, 20);
        words[10] = ChaCha20Core.ReadUInt32LE(key, 24);
        words[11] = ChaCha20Core.ReadUInt32LE(key, 28);
        // A 12-byte nonce gets a 32-bit counter in word 12. For example, counter 1 gives words[12]
        // = 1 and the nonce fills words 13 to 15.
        if (nonce.Length == 12)
        {
            words[12] = (uint)counter;
            words[13] = ChaCha20Core.ReadUInt32LE(nonce, 0);
            words[14] = ChaCha20Core.ReadUInt32LE(nonce, 4);
            words[15] = ChaCha20Core.ReadUInt32LE(nonce, 8);
        }
        else
        {
            // An 8-byte nonce gets a 64-bit counter split over words 12 and 13, with the high half
            // in word 12. For counter 0x100000002, words[12] is 1 and words[13] is 2. Any other
            // nonce length leaves words 12 to 15 unchanged.
            if (nonce.Length == 8)
            {
                words[12] = (uint)(counter >> 32);
                words[13] = (uint)counter;
                words[14] = ChaCha20Core.ReadUInt32LE(nonce, 0);
                words[15] = ChaCha20Core.ReadUInt32LE(nonce, 4);
            }
        }
    }

    /// <summary>
    /// offset is the position within the current block. For offset 60 and 10 bytes, the first 4
    /// bytes use keystream[60..63] left from the previous call, then a new block is made and the
    /// last 6 bytes use keystream[0..5].
    /// </summary>
    internal static void XorKeystream(byte[] data, uint[] words, uint[] working, byte[] keystream, int offset)
    {
        for (int i = 0; i < data.Length; i++)
        {
            int outOffset = (i + offset) % 64;
            if (outOffset == 0)
            {
                ChaCha20Core.ComputeBlock(20, words, working, keystream);
                // Only word 12 advances per block, and its wrap to zero is treated as exhaustion
                // rather than reusing keystream.
                if (++words[12] == 0)
                {
                    throw new CryptographicException("The ChaCha counter overflow.");
                }
            }
            data[i] = (byte)(keystream[outOffset] ^ data[i]);
        }
    }

    private static uint[] Sigma = new uint[]{1634760805u, 857760878u, 2036477234u, 1797285236u};
}

internal sealed class ChaCha20Poly1305Cipher
{
    /// <summary>
    /// Stage 0 means the MAC is not set up for the current message, 1 means the additional data has
    /// been absorbed, and 2 means data is being processed.
    /// </summary>
    private int stage;
    private bool encrypting;
    private byte[] aad;
    /// <summary>
    /// Initial block counter used when the keystream is keyed. It is separate from segment.Counter,
    /// which counts processed data bytes.
    /// </summary>
    private long counter;
    private Asn1Codec.Segment segment;

    public ChaCha20Poly1305Cipher()
    {
        this.segment = new Asn1Codec.Segment();
        this.segment.Cipher = new ChaCha20Core();
        this.segment.Mac = new Poly1305Mac();
        this.stage = 0;
        this.segment.Counter = 0L;
        this.encrypting = true;
        this.segment.Block = new byte[16];
        // Tag size in bits. 128 gives a 16-byte tag in Finish.
        this.segment.BlockOffset = 128;
        this.aad = null;
        this.segment.Nonce = null;
        this.segment.Key = null;
        this.counter = 0L;
        this.Reset();
    }

    /// <summary>
    /// Returns 0 in every case. Key and nonce are cleared, so Configure must run again before use.
    /// </summary>
    public int Reset()
    {
        this.segment.Cipher.Reset();
        this.segment.Mac.ResetState();
        this.stage = 0;
        this.segment.Counter = 0L;
        this.encrypting = true;
        this.segment.Block = new byte[16];
        this.segment.BlockOffset = 128;
        this.aad = null;
        this.segment.Nonce = null;
        this.segment.Key = null;
        this.counter = 0L;
        return 0;
    }

    public byte[] GetTag()
    {
        // Returns the tag array itself, not a copy.
        return this.segment.Block;
    }

    public void SetTag(byte[] tag)
    {
        this.segment.Block = tag;
    }

    public void Configure(byte[] key, byte[] nonce, byte[] additionalData, byte[] tag, int tagSize, long initialCounter, bool encrypt)
    {
        this.segment.Key = key;
        this.segment.Nonce = nonce;
        this.aad = additionalData;
        this.segment.Block = tag;
        this.segment.BlockOffset = tagSize;
        this.counter = initialCounter;
        this.encrypting = encrypt;
        this.segment.Mac.Reset();
    }

    /// <summary>
    /// Starts a new message under the same key and initial counter. Returning to stage 0 makes the
    /// next Process re-derive the MAC key from the new nonce.
    /// </summary>
    public void StartStream(byte[] nonce, byte[] additionalData, byte[] tag, int tagSize)
    {
        this.segment.Nonce = nonce;
        this.aad = additionalData;
        this.segment.Block = tag;
        this.segment.BlockOffset = tagSize;
        this.segment.Cipher.Reset();
        this.segment.Mac.ResetState();
        this.segment.Counter = 0L;
        this.stage = 0;
    }

    public byte[] Encrypt(byte[] data)
    {
        data = this.Process(data, true);
        this.encrypting = true;
        return data;
    }

    private void InitializeMac(byte[] key, byte[] nonce, long initialCounter)
    {
        // 64 zero bytes XORed with keystream yield the raw first keystream block. Because the
        // position then wraps to 0 and the counter has advanced, message data starts at the next
        // block.
        byte[] macKey = new byte[64];
        this.segment.Cipher.SetKeyAndNonce(key, nonce, initialCounter);
        this.segment.Cipher.EncryptBytes(macKey);
        this.segment.Mac.SetKey(macKey);
        this.stage = 0;
    }

    /// <summary>
    /// The additional data must be non-null. It is authenticated and then zero-padded to a multiple
    /// of 16 bytes; for example, 20 bytes get 12 padding bytes.
    /// </summary>
    private void ProcessAdditionalData(byte[] additionalData)
    {
        int remainder = additionalData.Length % 16;
        this.segment.Mac.Update(additionalData, 0, additionalData.Length);
        if (remainder > 0)
        {
            byte[] padding = new byte[16 - remainder];
            this.segment.Mac.Update(padding, 0, padding.Length);
        }
        this.stage = 1;
    }

    private byte[] Process(byte[] data, bool encrypt)
    {
        // The first call for a message keys the MAC and absorbs the additional data. Later calls
        // skip this because stage stays at 2 until Finish.
        if (this.stage != 2)
        {
            this.InitializeMac(this.segment.Key, this.segment.Nonce, this.counter);
            this.ProcessAdditionalData(this.aad);
        }
        if (this.stage == 1)
        {
            this.stage = 2;
        }
        if (this.stage != 2)
        {
            throw new CryptographicException("Invalid arguments.");
        }
        if (data == null)
        {
            data = new byte[0];
        }
        // Running total of data bytes, used for the padding and length block in Finish.
        this.segment.Counter += data.Length;
        // The MAC always covers ciphertext. When encrypting it is updated after encryption, and
        // when decrypting before the data is turned back into plaintext. The data array is changed
        // in place.
        if (encrypt)
        {
            this.segment.Cipher.EncryptBytes(data);
            this.segment.Mac.Update(data, 0, data.Length);
        }
        else
        {
            this.segment.Mac.Update(data, 0, data.Length);
            this.segment.Cipher.EncryptBytes(data);
        }
        return data;
    }

    public byte[] Decrypt(byte[] data)
    {
        data = this.Process(data, false);
        this.encrypting = false;
        return data;
    }

    public byte[] Decrypt(byte[] data, int offset, int length)
    {
        // Direction comes from the last Encrypt or Decrypt call, and is true after Reset or
        // construction. The tag checked when decrypting is the one stored by Configure,
        // StartStream or SetTag.
        return this.Finish(data, offset, length, this.segment.Block, this.encrypting);
    }

    private byte[] Finish(byte[] data, int offset, int length, byte[] tag, bool encrypt)
    {
        if (offset + length > data.Length)
        {
            throw new Exception("Offset and length combination goes beyond bounds of array.");
        }
        // The given range is processed into a new array, so the caller's array is not changed
        // here.
        byte[] output = new byte[length];
        ElGamalParameters.b<System.Array, System.Array>(data, offset, output, 0, length, 31, '\u007E');
        byte[] result = this.Process(output, encrypt);
        if (this.stage != 2)
        {
            throw new CryptographicException("Invalid arguments");
        }
        byte[] lengthBlock = new byte[8];
        // Pads the data total to a 16-byte boundary. For example, 35 bytes give remainder 3 and 13
        // zero bytes.
        int remainder = (int)(this.segment.Counter % 16);
        if (remainder > 0)
        {
            byte[] padding = new byte[16 - remainder];
            this.segment.Mac.Update(padding, 0, padding.Length);
        }
        // The final MAC block is the additional-data length and then the data length, each as a
        // 64-bit little-endian value. This requires the additional data to be non-null.
        ChaCha20Poly1305Cipher.WriteUInt64LE(lengthBlock, (ulong)this.aad.Length);
        this.segment.Mac.Update(lengthBlock, 0, lengthBlock.Length);
        ChaCha20Poly1305Cipher.WriteUInt64LE(lengthBlock, (ulong)this.segment.Counter);
        this.segment.Mac.Update(lengthBlock, 0, lengthBlock.Length);
        this.segment.Mac.Finish();
        if (encrypt)
        {
            // When no tag array was supplied, one of BlockOffset/8 bytes is allocated, which is 16
            // for the default of 128 bits.
            if (this.segment.Block == null)
            {
                this.segment.Block = new byte[this.segment.BlockOffset / 8];
            }
            ElGamalParameters.b<System.Array, System.Array>(this.segment.Mac.GetTag(), 0, this.segment.Block, 0, this.segment.BlockOffset / 8, 356, '\u0105');
        }
        else
        {
            // Decryption requires a non-empty expected tag. If it does not pass the check against
            // the computed tag, an SmtpException with code 2001 is thrown. The returned plaintext
            // is only reached when that check passes.
            if (tag == null || tag.Length == 0)
            {
                throw new CryptographicException("tag not exists.");
            }
            if (!CertificateCodec.BytesEqual(tag, this.segment.Mac.GetTag()))
            {
                throw new SmtpException(2001, "Failed to decrypt: invalid cipher/tag.");
            }
        }
        // Back at stage 0, the next Process call keys the MAC afresh and re-absorbs the additional
        // data.
        this.stage = 0;
        return result;
    }

    private static void WriteUInt64LE(byte[] output, ulong value)
    {
        // The upper 32 bits are taken first. For 0x100000020 the bytes written are 20 00 00 00 01
        // 00 00 00.
        int high = (int)(value >> 32);
        if (output == null || output.Length < 8)
        {
            output = new byte[8];
        }
        int j;
        for (j = 0; j < 4; j++)
        {
            output[j] = (byte)(value >> 8 * j);
        }
        for (j = 0; j < 4; j++)
        {
            output[4 + j] = (byte)(high >> 8 * j);
        }
    }
}
}
