/*
 * Abstract base for a transform that takes a byte array and a start offset and returns a byte
 * array.
 */
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal abstract class ByteBlockTransform {
        public abstract byte[] Transform(byte[] data, int offset);

        protected ByteBlockTransform() {
        }
    }
}
