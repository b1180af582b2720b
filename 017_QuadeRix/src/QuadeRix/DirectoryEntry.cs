using System;
using MelmeTro;
using QuadeRix;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
    internal sealed class DirectoryEntry
    {
        public string Guid;
        public string Name;
        public Int64 Size;
        public string Modified;
        public bool IsDirectory;

        /// <summary>A key schedule held for its owner (AesDecryptor's round keys).</summary>
        internal sealed class KeyState
        {
            internal uint[] Words;
        }

        /// <summary>The keys select the direction: 72 (their exclusive or) for an encryptor, else a decryptor.</summary>
        internal static System.Security.Cryptography.ICryptoTransform CreateCryptoTransform<T0>(T0 algorithm, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
        {
            return (key1 ^ key2) == 72 ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor();
        }
    }
}
