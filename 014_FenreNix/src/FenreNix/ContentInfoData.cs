/*
 * Encodes and decodes a three-part ASN.1 SEQUENCE: Content, then Attributes, then an optional
 * ContentInfoEnveloped. The definite-length flag of the last part records whether it is present:
 * DecodeFrom sets it from the next tag, and EncodeTo writes the part only when it is set. Two
 * small wrappers over HttpWebResponse and BitConverter and two plain field holders sit alongside.
 */
using System;
using System.Net;

namespace FenreNix {
    internal sealed class ContentInfoData: AsnElement
    {
        internal ThreadSignaling Content=new ThreadSignaling();
        internal ContentInfoHandler Attributes=new ContentInfoHandler();
        internal ContentInfoEnveloped Enveloped=new ContentInfoEnveloped();
        public ContentInfoData()
        {
            Tag=48;
        }

        public override void EncodeTo(BerCodec output)
        {
            BerCodec writer=new BerCodec();
            Content.EncodeTo(writer);
            Attributes.EncodeTo(writer);
            // Enveloped is written only when its flag says present, so a fresh instance that never
            // went through DecodeFrom depends on that flag's initial value.
            if (Enveloped.IsDefiniteLength()) {
                Enveloped.EncodeTo(writer);
            }
            writer.SetCounter(Tag);
            output.WriteChunk(writer.ToEncodedBytes(),writer.GetIsPrimary(),writer.GetWrittenCount(),writer.GetUseIndefinite());
        }

        public override void DecodeFrom(BerCodec input)
        {
            BerCodec reader=(BerCodec) input.CloneReader();
            CheckExactTag(reader);
            Content.DecodeFrom(reader);
            Attributes.DecodeFrom(reader);
            // Byte 48 is the SEQUENCE tag that starts the optional part; any other value leaves it
            // marked absent and undecoded.
            if (reader.TryReadByte()==48) {
                Enveloped.SetDefiniteLength(true);
                Enveloped.DecodeFrom(reader);
            } else {
                Enveloped.SetDefiniteLength(false);
            }
            reader.ConsumeEndOfContents();
        }

        internal static HttpStatusCode GetStatusCode<T0>(T0 response, char check1,char check2) where T0:HttpWebResponse
        {
            return response.StatusCode;
        }

        internal static byte[] IntToBytes(int value,short check1,char check2)
        {
            // Byte order follows BitConverter, so on a little-endian machine 1 becomes 01 00 00
            // 00.
            return BitConverter.GetBytes(value);
        }

        internal sealed class ProcessState
        {
            internal ContentInfo Info;
            internal int Index;
            internal int Flags;
            internal ProcessState()
            {
            }
        }

        internal sealed class ResultHolder
        {
            internal IStateTriple Value;
            internal ResultHolder()
            {
            }
        }
    }
}
