using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows.Forms;

namespace shared30b
{
    internal sealed class WideBlockDecryptor : BlockDecryptTransform
    {
        private uint[] expKey;
        private int rounds = 10;

        internal WideBlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
        {
            expKey = new uint[64];

            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                rounds = WideBlockCore.B(key, expKey, new uint[64]);
            }
            else
            {
                rounds = WideBlockCore.B(key, new uint[64], expKey);
            }

            canReuse = canMultiBlock = true;
        }

        protected override void DecryptBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                WideBlockCore.I(feedbackBuffer, expKey, rounds);
            }
            else
            {
                WideBlockCore.t(feedbackBuffer, expKey, rounds);
            }
        }

        static internal void SetKey(SymmetricAlgorithm sa, byte[] ba, int i, int a)
        {
            sa.Key = ba;
        }

        static internal bool GetTraceVerbose(TraceSwitch ts, int i, int a)
        {
            return ts.TraceVerbose;
        }

        static internal void SetPassword(ServiceProcessInstaller spi, string text, int i, int a)
        {
            spi.Password = text;
        }

        static internal void SetContentLength(HttpListenerResponse hlr, long i, int a, int aa)
        {
            hlr.ContentLength64 = i;
        }

        static internal string GetKnownHeaderName(int i, int a, int aa)
        {
            return System.Web.HttpWorkerRequest.GetKnownResponseHeaderName(i);
        }

        static internal SocketAddress SerializeEndPoint(EndPoint ep, int i, int a)
        {
            return ep.Serialize();
        }

        static internal void SetControlSize(Control con, Size s, int i, int a)
        {
            con.Size = s;
        }
    }
}
