/*
 * HMAC over SHA-512, built by passing the name to HmacBase. It also has two gated helpers: one
 * sets a socket option, and one passes through a certificate private-key acquisition call.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal sealed class HmacSha512 : HmacBase {
        public HmacSha512()
          : this((byte[])null) {
        }

        public HmacSha512(byte[] key)
          : base("SHA512", key) {
        }

        internal static void SetOption(System.Net.Sockets.Socket socket, SocketOptionLevel level, SocketOptionName name, int value, int key1, int key2) {
            // Sets the option only when key1 XOR key2 is 103; any other pair does nothing and
            // reports nothing.
            switch (key2 ^ key1) {
                case 103:
                    socket.SetSocketOption(level, name, value);
                    break;
            }
        }

        internal static bool AcquireCertificateKey(IntPtr certificate, int flags, ref IntPtr keyHandle, ref int keySpec, ref bool callerFree, int key1, int key2) {
            // Only when key1 XOR key2 is 53; the ref arguments are handed on so the callee can
            // fill them, and any other pair returns false and leaves them untouched.
            switch (key2 ^ key1) {
                case 53:
                    return WinSSL.CryptAcquireCertificatePrivateKey(certificate, flags, ref keyHandle, ref keySpec, ref callerFree);
                default:
                    return false;
            }
        }
    }
}
