/*
 * Encodes a SET (tag 49) of DigestAlgorithmIdentifier2 elements kept in the inherited Frames list,
 * and returns that type from CreateFrame. It also carries static pass-through helpers to SSL and
 * certificate store routines.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
    internal sealed class DigestAlgorithmIdentifiers : FrameStream
    {
        public DigestAlgorithmIdentifiers()
        {
            ExpectedTag = 49;
        }

        public override void Encode(Asn1Codec output)
        {
            object set = new Asn1Codec();
            int index = 0;
            while (index < Frames.GetSize())
            {
                // Every frame must be a DigestAlgorithmIdentifier2, and any other type throws
                // error 222. Elements go into the local set codec first, so nothing reaches the
                // output when that happens.
                bool valid = Frames.ItemAt(index) is DigestAlgorithmIdentifier2;
                if (!valid)
                {
                    throw new SmtpException(222,
                        "Type validation error in DigestAlgorithmIdentifiers.");
                }

                ((DigestAlgorithmIdentifier2)Frames.ItemAt(index)).Encode(set as Asn1Codec);
                index = index + 1;
            }
            (set as Asn1Codec).SetIdentifier(ExpectedTag);
            output.WriteEncoded((set as Asn1Codec).BuildEncoding());
        }

        protected internal override AsnElement CreateFrame()
        {
            object frame = new DigestAlgorithmIdentifier2();
            return frame as AsnElement;
        }

        internal static void CopyLocatedData(byte[] data, SecBuffer[] buffers, ref int offset, ref int length, short keyA, short keyB)
        {
            SSLSockFilter.LocateData(data, buffers, ref offset, ref length);
        }

        internal static int GetChainLength(nint chain, short keyA, short keyB)
        {
            return CertMgrLib.GetChainElemCount(chain);
        }

        internal static nint OpenPfxStore<T0>(byte[] data, T0 password, short keyA, int keyB) where T0 : class
        {
            // The password is cast to string, so a non-string argument throws
            // InvalidCastException.
            return CertLib.OpenPFXStore(data, (string)(object)password);
        }

        internal sealed class ContentText
        {
            internal string Text;
            internal ContentText()
            {
                Text = null;
            }
        }
    }
}
