/*
 * HMAC over SHA-384, built by passing the name to HmacBase. It also has gated read helpers for a
 * version's major number, an object's string form, a cipher's block size and a stream position,
 * each active only when key1 XOR key2 is 78.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal sealed class HmacSha384 : HmacBase {
        public HmacSha384()
          : this((byte[])null) {
        }

        public HmacSha384(byte[] key)
          : base("SHA384", key) {
        }

        internal static int GetMajorVersion(Version version, int key1, int key2) {
            // Any pair other than 78 returns 0, which is also a valid major version.
            switch (key2 ^ key1) {
                case 78:
                    return version.Major;
                default:
                    return 0;
            }
        }

        internal static string ObjectToString(object value, int key1, int key2) {
            // Any pair other than 78 returns null rather than calling ToString.
            switch (key2 ^ key1) {
                case 78:
                    return value.ToString();
                default:
                    return null;
            }
        }

        internal static int GetBlockSize(SymmetricAlgorithm algorithm, int key1, int key2) {
            // Any pair other than 78 returns 0 instead of the block size in bits.
            switch (key2 ^ key1) {
                case 78:
                    return algorithm.BlockSize;
                default:
                    return 0;
            }
        }

        internal static long GetPosition(Stream stream, int key1, int key2) {
            // Any pair other than 78 returns 0, the same as a stream at its start.
            switch (key2 ^ key1) {
                case 78:
                    return stream.Position;
                default:
                    return 0L;
            }
        }
    }
}
