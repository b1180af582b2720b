/*
 * HMAC over RIPEMD-160, built by passing the name to HmacBase. It also has gated helpers for
 * string encoding, getting UTF-8, opening a file and copying bytes to native memory, and each runs
 * only when key1 XOR key2 matches its own constant.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;

namespace XmlOpsu {
    internal sealed class RipeMd160Hmac : HmacBase {
        public RipeMd160Hmac()
          : this((byte[])null) {
        }

        public RipeMd160Hmac(byte[] key)
          : base("RIPEMD160", key) {
        }

        internal static byte[] EncodeString(Encoding encoding, string text, int key1, int key2) {
            // Encodes only when key1 XOR key2 is 24; any other pair returns null.
            switch (key2 ^ key1) {
                case 24:
                    return encoding.GetBytes(text);
                default:
                    return null;
            }
        }

        internal static Encoding GetUtf8Encoding(int key1, int key2) {
            // Returns UTF-8 only when key1 XOR key2 is 125, otherwise null.
            switch (key2 ^ key1) {
                case 125:
                    return Encoding.UTF8;
                default:
                    return null;
            }
        }

        internal static FileStream OpenFile(string path, FileMode mode, FileAccess access, int key1, int key2) {
            // Opens the file only when key1 XOR key2 is 12; any other pair returns null and never
            // touches the file.
            switch (key2 ^ key1) {
                case 12:
                    return File.Open(path, mode, access);
                default:
                    return null;
            }
        }

        internal static void CopyToNative(byte[] source, int startIndex, IntPtr destination, int length, int key1, int key2) {
            // Copies length bytes from startIndex only when key1 XOR key2 is 32; any other pair
            // leaves the destination unwritten.
            switch (key2 ^ key1) {
                case 32:
                    Marshal.Copy(source, startIndex, destination, length);
                    break;
            }
        }
    }
}
