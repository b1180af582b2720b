using System;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix
{
    internal sealed class CryptoContext
    {
        /// <summary>A number raised to a power; the last two arguments are not used.</summary>
        internal static double ComputePower(double value, double power, int key1, int key2)
        {
            return System.Math.Pow(value, power);
        }

        public CipherSuite2 Cipher;
        int level;
        bool closed;
        OperationArgs.CounterState counter;

        public void SelectCipher(int a) { Cipher = CipherSuite2.FromId(a); }
        /// <summary>
        /// Stores a clone, so later changes to the argument do not reach this context.
        /// </summary>
        public void AssignCipher(CipherSuite2 a) { Cipher = a.Clone(); }
        public int GetLevel() { return level; }
        public void SetLevel(int a) { this.level = a; }
        /// <summary>
        /// Closing also resets the sequence counter to zero.
        /// </summary>
        public void Close() { closed = true; counter.i = 0; }
        public bool IsClosed() { return this.closed; }
        /// <summary>
        /// Returns the current value, then advances it, so the first call after construction or
        /// Close yields zero.
        /// </summary>
        public long NextSequence() { return this.counter.i++; }
        public void Process(byte[] a) { Cipher.SetMacKey(a); }
        public void Transform(byte[] a, byte[] bb) { Cipher.SetKeyAndIv(a, bb); }

        public CryptoContext() { counter = new OperationArgs.CounterState(); closed = false; counter.i = 0; }

        internal static byte[] ExportCertStore<T0>(int a, IntPtr b, CRYPT_BLOB c, T0 d, uint h, short i, int k) where T0 : class
        {
            // The generic argument is cast through object to string, so anything but a string or
            // null throws InvalidCastException.
            return CertMgrLib.GetPFXExportCertStore(a, b, c, (string)(object)d, h) as byte[];
        }
    }
}
