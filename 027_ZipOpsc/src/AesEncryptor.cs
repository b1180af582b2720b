/*
 * Connects the block-mode engine to AesCore. The constructor expands the key once into a word
 * schedule and a round count. Every block that BlockCipherEncryptorBase places in Block is then
 * encrypted in place with them.
 */
namespace ZipOpsc {
    using System;
    using System.Collections;
    using System.Security.Cryptography;

    internal sealed class AesEncryptor : BlockCipherEncryptorBase { 
        private int rounds;
        private VersionFormatter.WordBuffer keySchedule;

        /// <summary>
        /// Input and output blocks are both 16 bytes. Reusable sets CanReuseTransform, which fits
        /// because TransformFinalBlock restores the starting IV.
        /// </summary>
        internal AesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) {
            keySchedule = new VersionFormatter.WordBuffer();
            keySchedule.values = new uint[64];
            rounds = AesCore.ExpandKey(key, keySchedule.values, new uint[64]);

            Reusable = true;
            MultiBlock = true;
        }

        protected override void ProcessBlock() {
            // rounds holds the count returned by ExpandKey and must always travel with the
            // schedule it describes.
            AesCore.EncryptBlock(Block, keySchedule.values, rounds);
        }

        internal static void SetCipherMode<T0>(T0 algorithm, CipherMode mode, short first, int second) where T0 : SymmetricAlgorithm {
            algorithm.Mode = mode;
        }

        internal static Array ToTypedArray<T0, T1>(T1 list, T0 elementType, short first, char second) where T0 : Type where T1 : ArrayList {
            return list.ToArray(elementType) as Array;
        }
    }
}
