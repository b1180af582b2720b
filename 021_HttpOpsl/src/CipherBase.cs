/*
 * Wraps SymmetricAlgorithm with getter and setter methods for the block, feedback and key sizes
 * and for the key and IV bytes, several of them routed through helper classes. It also adds small
 * static helpers for reading memory streams and for waiting on a monitor.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace HttpOpsl
{
	internal abstract class CipherBase : SymmetricAlgorithm
    {
        internal int feedbackBits;
        internal int blockBits;

        protected CipherBase()
        {
        }

        public virtual int GetFeedbackBits()
        {
            return FeedbackSize;
        }

        public virtual void SetFeedbackBits(int bits)
        {
            FeedbackSize = bits;
        }

        public virtual int GetBlockBits()
        {
            return CryptoInfoReader.GetBlockSize<SymmetricAlgorithm>(this, 657, 666);
        }

        public virtual void SetBlockBits(int bits)
        {
            ListReader.SetBlockSize<SymmetricAlgorithm>(this, bits, 124, '/');
        }

        public virtual int GetKeyBits()
        {
            return ContentTypeEncoder.GetFeedbackSize<SymmetricAlgorithm>(this, 620, 609);
        }

        public virtual void SetKeyBits(int bits)
        {
            SymmetricKeyReader.ApplyFeedbackSize<SymmetricAlgorithm>(this, bits, 265, 'Ũ');
        }

        public virtual byte[] GetIvBytes()
        {
            return (byte[])CipherParameters.GetIvBytes<SymmetricAlgorithm>(this, 265, 344);
        }

        public virtual void SetIvBytes(byte[] value)
        {
            // The assignment goes through SymmetricAlgorithm.IV, which rejects an array whose
            // length is not BlockSize / 8 bytes, 16 for a 128-bit block.
            IV = (byte[])XteaCore.CloneValue<Array>(value, 'ɽ', 639);
        }

        public virtual byte[] GetKeyBytes()
        {
            return CipherHelper.DeriveKeyBytes<SymmetricAlgorithm>(this, 741, 'ʋ') as byte[];
        }

        public virtual void SetKeyBytes(byte[] value)
        {
            // The assignment goes through SymmetricAlgorithm.Key, which throws
            // CryptographicException when the length is not a legal key size and otherwise updates
            // KeySize to match.
            Key = (byte[])XteaCore.CloneValue<Array>(value, 'ˍ', 719);
        }

        public override CipherMode Mode
        {
            get
            {
                return base.Mode;
            }
            set
            {
                if (value != CipherMode.CTS && (value < CipherMode.CBC || value > CipherMode.CFB))
                {
                    base.Mode = value;
                }
                ModeValue = value;
            }
        }

        internal static byte[] ReadStreamBytes<T0>(T0 stream, int seed, int key) where T0 : MemoryStream
        {
            // MemoryStream.ToArray copies the whole content regardless of the current Position;
            // seed and key are ignored.
            return stream.ToArray();
        }

        internal static bool WaitSignal<T0>(T0 target, int timeout, short seed, short key)
        {
            // The caller must already hold the lock on target, or Monitor.Wait throws
            // SynchronizationLockException; it returns false when timeout milliseconds pass
            // without a pulse.
            return Monitor.Wait((object)target, timeout);
        }

        internal sealed class CounterHolder
        {
            internal uint counter;

            internal CounterHolder()
            {
            }
        }
    }
}
