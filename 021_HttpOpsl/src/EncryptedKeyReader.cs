/*
 * Reads an outer BER structure whose algorithm block names the curve and whose next element is
 * passed to LoadKey along with that curve name. LoadKey then sets the private value and public
 * point. The curve parameters set here are replaced only if the inner data carries its own [0]
 * element.
 */
using System;

namespace HttpOpsl {
    internal sealed class EncryptedKeyReader : KeyFileReader {
        public EncryptedKeyReader(byte[] a, string d) {
            var agk = new BerReader(a);

            try {
                agk.TrimBuffer();
                // Skips the leading version integer, so a failure here is treated as a wrong
                // password.
                agk.ReadInteger();
            } catch (System.Exception) {
                // assume bad password.
                var f = "Error decoding key: password was incorrect.";
                throw new HttpOpsException(280, f);
            }

            System.Array g = (Array)agk.ReadContent();
            // The content is treated as an algorithm block only when this bit 0x10 check passes.
            // Otherwise nothing else is loaded.
            if ((agk.GetTag() & 16) == 16) {
                var q = new BerReader((object)g as byte[]);
                // The first OID in the block is read and discarded, and the curve description
                // follows it.
                q.ReadOid();
                System.ICloneable r = null;
                if ((q.PeekByte() & 16) == 16)
                {
                    CurveParams = KeyFileReader.ParseKeyBlob((q as BerReader).ReadContent());
                    r = CurveRegistry.C(EcKeyBase.GetCurveId(CurveParams));
                }
                else
                {
                    r = q.ReadOid();
                    CurveParams = EcKeyBase.CreateCurveParams((object)r as string);
                }
                // The next element is the inner private-key structure, and r is used by LoadKey to
                // decode the public point unless the inner data names its own curve.
                g = agk.ReadContent();
                LoadKey((object)g as byte[], d, (object)r as string);
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct AsyncWorkState {
            internal object State;
            internal int Pending;
            internal string Name;
            internal int Tail;
            internal int Generation;
            internal int Retries;
            internal bool IsDone; internal bool IsCanceled;

            internal System.Threading.WaitCallback OnCompleted;
            internal System.Threading.WaitCallback OnError;
            internal System.Threading.WaitCallback OnStop;
        }
    }
}
