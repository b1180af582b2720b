/*
 * Encodes and decodes a two-element BER SEQUENCE, Header then Body, both byte-array elements, and
 * declares two nested field holders. Decoding checks the 0x30 tag and then reads the elements in
 * the order they are encoded.
 */
using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
    #pragma warning disable 1591
    internal sealed class ProfileCodec : AsnElement
    {
        internal ByteArrayPacket Header = new ByteArrayPacket();
        internal ByteArrayPacket Body = new ByteArrayPacket();

        public ProfileCodec()
        {
            base.Tag = 0x30;
        }

        public override void EncodeTo(BerCodec b)
        {
            BerCodec obj = new BerCodec();
            this.Header.EncodeTo(obj);
            this.Body.EncodeTo(obj as BerCodec);
            (obj as BerCodec).SetCounter(this.Tag);
            b.WriteChunk(obj.ToEncodedBytes(), obj.GetIsPrimary(), (obj as BerCodec).GetWrittenCount(), ((BerCodec) obj).GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec b)
        {
            BerCodec obj = (BerCodec) b.CloneReader();
            base.CheckExactTag(obj as BerCodec);
            this.Header.DecodeFrom((BerCodec) obj);
            this.Body.DecodeFrom((BerCodec) obj);
            (obj as BerCodec).ConsumeEndOfContents();
        }

        /// <summary>
        /// A holder with no logic, where Index starts at zero and Source at null.
        /// </summary>
        internal sealed class ChannelState
        {
            internal int Index;
            internal HuffmanTree Source;

            internal ChannelState()
            {
            }
        }
        /// <summary>
        /// LayoutKind.Auto lets the runtime reorder the three fields, so this struct cannot be
        /// passed to unmanaged code by its layout.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct EndpointPair
        {
            internal PathNode Local;
            internal PathNode Remote;
            internal PathNode Peer;
        }
    }
    #pragma warning restore 1591
}
