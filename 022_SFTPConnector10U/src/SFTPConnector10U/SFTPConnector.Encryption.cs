/*
 * Implements an RC4-style stream cipher behind the .NET SymmetricAlgorithm interface.
 * LegacySymmetricCipher creates CipherEncryptor and CipherDecryptor2 transforms. Each transform
 * keys its own Rc4RandomGenerator from the supplied key, then XORs every 8-byte feedback register
 * with a mask produced with that generator through MaskUtil. Both directions apply the same XOR,
 * so decryption reverses encryption when both sides start from identically keyed generators and
 * process the same blocks in the same order. The static state-loop helpers each wrap a single IV
 * assignment, ArrayList append or Hashtable insert.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections;

using System.Net.Mail;
using MelmeTro;
using nsoftware.Sys.Internal.Public;

namespace SFTPConnector10U
{
    /// <summary>
    /// Defaults are a 64-bit block, a 128-bit key, CBC mode and no padding.
    /// </summary>
    internal class LegacySymmetricCipher : SymmetricCipherBase
    {
        public LegacySymmetricCipher()
        {
            LegacySymmetricCipher keyOwner = this;
            System.Security.Cryptography.KeySizes[] sizes = new System.Security.Cryptography.KeySizes[1];
            // KeySizes(8, 2048, 8) allows 8 to 2048 bits in 8-bit steps, which is 1 to 256 bytes.
            // That matches the 256-entry permutation that the key schedule walks with key[i %
            // key.Length].
            sizes[0] = new System.Security.Cryptography.KeySizes(8, 2048, 8);
            keyOwner.LegalKeySizesValue = sizes;
            LegacySymmetricCipher blockOwner = this;
            sizes = new System.Security.Cryptography.KeySizes[1];
            sizes[0] = new System.Security.Cryptography.KeySizes(8, 2048, 8);
            blockOwner.LegalBlockSizesValue = sizes;
            // 64 bits matches the 8-byte block size that both transforms pass to their base
            // constructors.
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // With the default KeySizeValue of 128, this requests 16 bytes from CryptoHelper.F and
            // installs them through SetKey.
            this.SetKey(CryptoHelper.F(this.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // 64 / 8 gives 8 bytes, the length of one block.
            this.SetIv(CryptoHelper.F(this.BlockSizeValue / 8));
        }

        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            // The key and iv come from the caller's arguments, and only the mode and padding are
            // taken from this instance.
            System.Security.Cryptography.ICryptoTransform transform = new CipherDecryptor2(key, iv, this.ModeValue, this.PaddingValue);
            return transform;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            System.Security.Cryptography.ICryptoTransform transform = new CipherEncryptor(key, iv, this.ModeValue, this.PaddingValue);
            return transform;
        }
    }

    /// <summary>
    /// Encrypting transform that keeps its keyed generator inside a ContentHolder and masks each
    /// block with that generator's output.
    /// </summary>
    internal sealed class CipherEncryptor : CipherModeTransform
    {
        private ContentSequence.ContentHolder holder;
        /// <summary>
        /// The generator is keyed once here, and every later block draws from this same instance,
        /// so one transform carries one continuous keystream.
        /// </summary>
        internal CipherEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            holder = new ContentSequence.ContentHolder();
            holder.Context = new Rc4RandomGenerator();
            holder.Context.InitializeKey(key);
            this.isBypassed = true;
            this.isReusable = true;
            this.supportsMultiBlock = true;
        }

        /// <summary>
        /// Works in place on feedbackRegister. What the register holds on entry, and how the result
        /// is chained, is up to the base CipherModeTransform.
        /// </summary>
        protected override void EncryptBlock()
        {
            MaskUtil.XorWithRandom(this.feedbackRegister, holder.Context);
        }

        /// <summary>
        /// Switch-driven loop that starts in state 0, resets the counter and moves to state 3. It
        /// returns only from state 8 and assigns algorithm.IV only in state 4. Several next states
        /// are read from shared arrays minus constants, so those array values decide the path.
        /// </summary>
        internal static void ApplyIV<T0>(T0 algorithm, byte[] iv, int selector, short salt) where T0 : System.Security.Cryptography.SymmetricAlgorithm
        {
            int counter = 0, parity = 0;
            char[] separators = AuthRequestFormatter.Separators;
            int[] table = CertificateEntry.lookupTable;
            int state = 0;

            while (true)
            {
                switch (state)
                {
                    case 1:
                    case 9:
                        counter++;
                        // salt + salt * salt equals salt * (salt + 1), a product of consecutive
                        // integers and so even. A short input cannot overflow an int here, so
                        // parity is always even.
                        parity = salt * salt;
                        parity = salt + parity;
                        state = 7;
                        break;
                    case 2:
                    case 6:
                        state = 1;
                        break;
                    case 3:
                        // Precedence makes this test (salt ^ selector) - 33 == counter. If it
                        // fails, state 2 leads through state 1 to state 7.
                        state = ((salt ^ selector) - 33 ^ counter) == 0 ? separators[119] - 4827 : 2;
                        break;
                    case 4:
                        algorithm.IV = iv;
                        counter++;
                        parity = salt * salt;
                        parity = salt + parity;
                        state = 7;
                        break;
                    case 5:
                        state = 7;
                        break;
                    case 7:
                        // Parity starts at 0 and is otherwise set only to the even salt product,
                        // so this always takes the table[306] branch.
                        state = parity % 2 != 0 ? 3 : table[306] - 44381;
                        break;
                    case 8:
                        return;
                    case 0:
                    default:
                        counter = 0;
                        state = 3;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Decrypting counterpart of CipherEncryptor. ApplyXorMask forwards to the same XorWithRandom
    /// routine, so a generator keyed identically removes the encryptor's mask.
    /// </summary>
    internal sealed class CipherDecryptor2 : CipherTransformBase
    {
        internal CipherDecryptor2(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            this.Owner = new Rc4RandomGenerator();
            this.Owner.InitializeKey(key);
            this.isBypassed = true;
            this.isReusable = true;
            this.supportsMultiBlock = true;
        }

        protected override void ProcessBlock()
        {
            MaskUtil.ApplyXorMask(this.feedbackRegister, this.Owner);
        }

        /// <summary>
        /// Same loop shape as ApplyIV: it enters through the default branch, resets the counter and
        /// jumps to a state read from lookup. AddRange runs only in state 4.
        /// </summary>
        internal static void AppendCollection<T0, T1>(T1 target, T0 items, short salt, char selector) where T0 : System.Collections.ICollection where T1 : System.Collections.ArrayList
        {
            int counter = 0, high = 0, low = 0;
            char[] lookup = CharLookup.eH;
            char[] buffer = CharBuffer.es;
            byte[] bytes = As2ProfileConfigOperation.LookupBytes;
            int state = 7;

            while (true)
            {
                switch (state)
                {
                    case 0:
                    case 8:
                    case 9:
                        counter++;
                        low = 555;
                        high = 611;
                        // high - low * 3 is 611 - 1665 = -1054, which is below 1833, so this
                        // always picks state 2 and returns.
                        state = 1833 > high - low * 3 ? 2 : 5;
                        break;
                    case 1:
                        state = bytes[214] - 84;
                        break;
                    case 2:
                        return;
                    case 3:
                        state = 1833 > high - low * 3 ? 2 : 5;
                        break;
                    case 4:
                        target.AddRange(items);
                        counter++;
                        low = 555;
                        high = 611;
                        state = 1833 > high - low * 3 ? 2 : 5;
                        break;
                    case 5:
                        state = 6;
                        break;
                    case 6:
                        // The lookup branch needs (selector ^ salt) - 105 to equal counter.
                        // Otherwise state 1 takes its next state from bytes[214].
                        state = ((selector ^ salt) - 105 ^ counter) == 0 ? buffer[228] - 25335 : 1;
                        break;
                    default:
                        counter = 0;
                        state = lookup[362] - 18625;
                        break;
                }
            }
        }

        /// <summary>
        /// Hashtable.Add, reached only in states 1 or 6, throws on a null key or on a key already
        /// present.
        /// </summary>
        internal static void AddEntry<T0, T1, T2>(T2 table, T0 key, T1 value, int selector, char salt) where T2 : System.Collections.Hashtable
        {
            int counter = 0;
            char[] separators = AsnUtcTimeElement.SeparatorChars;
            char[] lookup = CharLookup.eH;
            byte[] scratch = SftpDownloadOperation.ScratchBuffer;
            int state = 7;

            while (true)
            {
                switch (state)
                {
                    case 0:
                    case 2:
                        state = 4;
                        break;
                    case 1:
                    case 6:
                        table.Add(key, value);
                        counter++;
                        // For any char, salt * salt + salt is even. The product can overflow an
                        // int, but wrapping shifts the value by a multiple of 2^32, which keeps it
                        // even. So this always goes to state 9 and returns.
                        state = (salt * salt + salt) % 2 == 0 ? 9 : scratch[81] - 151;
                        break;
                    case 3:
                    case 8:
                        counter++;
                        state = (salt * salt + salt) % 2 == 0 ? 9 : scratch[81] - 151;
                        break;
                    case 4:
                        // Adding happens only when (selector ^ salt) - 117 equals counter.
                        state = ((selector ^ salt) - 117 ^ counter) == 0 ? 1 : 5;
                        break;
                    case 5:
                        state = lookup[94] - 35011;
                        break;
                    case 9:
                        return;
                    default:
                        counter = 0;
                        state = separators[268] - 29002;
                        break;
                }
            }
        }

        /// <summary>
        /// Plain data holder with public fields and an empty constructor.
        /// </summary>
        internal sealed class ParameterSet
        {
            internal byte[] KeyBytes;
            internal string Label;
            internal ObjectList Source;

            internal ParameterSet()
            {
            }
        }
    }

    internal sealed class MaskUtil : LegacySymmetricCipher
    {
        /// <summary>
        /// XORs data in place, byte for byte, with an equally long mask. An empty array changes
        /// nothing.
        /// </summary>
        internal static void XorWithRandom(byte[] data, Rc4RandomGenerator generator)
        {
            byte[] mask = new byte[data.Length];
            // The mask is filled by BufferFiller.e using the generator. Any state the generator
            // advances carries over to the next block.
            BufferFiller.e<System.Security.Cryptography.RandomNumberGenerator>(generator, mask, 967, 897);

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ mask[i]);
            }
        }

        internal static void ApplyXorMask(byte[] data, Rc4RandomGenerator generator)
        {
            XorWithRandom(data, generator);
        }
    }

    /// <summary>
    /// RC4 keystream source: state.Addresses holds the 256-entry permutation, and state.Values
    /// holds the indices i and j.
    /// </summary>
    internal sealed class Rc4RandomGenerator : System.Security.Cryptography.RandomNumberGenerator
    {
        private IpHlpNative.RouteBuffers state;
        /// <summary>
        /// Both indices start at 0. Until InitializeKey gets a non-empty key, the permutation stays
        /// all zeros.
        /// </summary>
        public Rc4RandomGenerator()
        {
            state = new IpHlpNative.RouteBuffers();
            int[] permutation = new int[256];
            state.Addresses = permutation;
            int[] indices = new int[2];
            state.Values = indices;
            int[] target = state.Values;
            int slot = 0;
            int zero;
            state.Values[1] = zero = 0;
            target[slot] = zero;
        }

        public void InitializeKey(byte[] key)
        {
            int i, j, swap;
            state.Values[0] = state.Values[1] = 0;
            // A null or empty key resets the indices but leaves the permutation as it was, whether
            // that is an earlier key's schedule or the zeros from construction.
            if (key == null || key.Length == 0)
                return;
            for (i = 0; i < 256; i++)
                state.Addresses[i] = i;
            j = 0;
            swap = 0;
            for (i = 0; i < 256; i++)
            {
                // RC4 key scheduling, where a short key repeats across all 256 steps; a 16-byte
                // key, for example, is cycled 16 times. The & 255 keeps j within the permutation.
                j = (j + state.Addresses[i] + key[i % key.Length]) & 255;
                swap = state.Addresses[i];
                state.Addresses[i] = state.Addresses[j];
                state.Addresses[j] = swap;
            }
        }

        /// <summary>
        /// Hands this generator to RangeStream.FillRandomBytes instead of running the keystream
        /// loop itself.
        /// </summary>
        public override void GetBytes(byte[] data)
        {
            RangeStream.FillRandomBytes<System.Security.Cryptography.RandomNumberGenerator>(this, data, 845, 866);
        }

        /// <summary>
        /// Writes RC4 keystream bytes into data, continuing from the saved i and j. Null or empty
        /// data leaves the state unchanged.
        /// </summary>
        public override void GetNonZeroBytes(byte[] data)
        {
            int i, j, swap, pos;
            if (data == null || data.Length <= 0)
                return;
            i = state.Values[0];
            j = state.Values[1];
            swap = 0;
            for (pos = 0; pos < data.Length; pos++)
            {
                i = (i + 1) & 255;
                j = (j + state.Addresses[i]) & 255;
                swap = state.Addresses[i];
                state.Addresses[i] = state.Addresses[j];
                state.Addresses[j] = swap;
                // Each output byte is S[(S[i] + S[j]) & 255], taken after S[i] and S[j] are
                // swapped.
                data[pos] = (byte)(state.Addresses[(state.Addresses[i] + state.Addresses[j]) & 255] & 255);
            }
            // Saving i and j lets the next call continue the same keystream rather than restart
            // it.
            state.Values[0] = i;
            state.Values[1] = j;
        }
    }
}
