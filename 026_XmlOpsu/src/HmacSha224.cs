/*
 * HMAC over SHA-224, built by passing the name to HmacBase, plus a gated minimum helper.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal sealed class HmacSha224 : HmacBase {
        public HmacSha224()
          : this((byte[])null) {
        }

        public HmacSha224(byte[] key)
          : base("SHA224", key) {
        }

        internal static int MinOf(int first, int second, int key1, int key2) {
            // Only when key1 XOR key2 is 38 is the smaller value returned; otherwise 0 is returned
            // whatever the inputs are.
            switch (key2 ^ key1) {
                case 38:
                    return Math.Min(first, second);
                default:
                    return 0;
            }
        }
    }
}
