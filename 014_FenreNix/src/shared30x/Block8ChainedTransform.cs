/*
 * Pairs an 8-byte block routine from KeyExpander with the base class's undoing loops, calling l
 * for ECB and CBC and n for CFB and OFB over one 32-entry array. The n call matches
 * Block8Transform's ProcessBlock. Each static helper makes its call only for one selector-check
 * pair.
 */
using System;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace shared30x
{
    internal sealed partial class Block8ChainedTransform : ChainedBlockTransform
    {
        internal Block8ChainedTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding):
            base(iv, 8, 8, mode, padding)
        {
            this.keySchedule = new uint[32];

            KeyExpander.P(key, 0, this.keySchedule);

            multipleBlocks = true;
            reusable = true;
        }

        protected override void EncryptBlock()
        {
            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                KeyExpander.l(block, this.keySchedule);
            }
            else
            {
                KeyExpander.n(block, this.keySchedule);
            }
        }

        internal static DateTime AddSecondsTo(ref DateTime time, double seconds, char check, short selector)
        {
            // Equal selector and check give time plus the seconds, with the ref value itself left
            // unchanged; other pairs give default(DateTime).
            return (selector ^ check) == 0 ? time.AddSeconds(seconds) : default(DateTime);
        }

        internal static void SaveExtraData(byte[] data, SecBuffer[] buffers, ref int extra, int check, char selector)
        {
            if ((selector ^ check) == 17)
            {
                SSLSockFilter.SaveExtra(data, buffers, ref extra);
            }
        }
    }
}
