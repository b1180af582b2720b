/*
 * HMAC over SHA-256, built by passing the algorithm name and an optional key to HmacBase.
 */
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal sealed class HmacSha256 : HmacBase {
        public HmacSha256()
          : this((byte[])null) {
        }

        public HmacSha256(byte[] key)
          : base("SHA256", key) {
        }
    }
}
