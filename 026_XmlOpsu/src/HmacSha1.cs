/*
 * HMAC over SHA-1, built by passing the algorithm name and an optional key to HmacBase. It also
 * has static gate helpers that perform their call only when key1 XOR key2 matches a set constant,
 * and otherwise return false or null.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal sealed class HmacSha1 : HmacBase {
        /// <summary>
        /// No key is passed, so HmacBase receives null.
        /// </summary>
        public HmacSha1()
          : this((byte[])null) {
        }

        public HmacSha1(byte[] key)
          : base("SHA1", key) {
        }

        internal static bool StringsEqual(string first, string second, int key1, int key2) {
            // Compares only when key1 XOR key2 is 74; any other pair returns false even for equal
            // strings.
            switch (key2 ^ key1) {
                case 74:
                    return first.Equals(second);
                default:
                    return false;
            }
        }

        internal static RegistryKey OpenRegistrySubKey(RegistryKey parent, string name, int key1, int key2) {
            // Opens the subkey only when key1 XOR key2 is 7; any other pair returns null.
            switch (key2 ^ key1) {
                case 7:
                    return parent.OpenSubKey(name);
                default:
                    return null;
            }
        }

        internal static Version GetOsVersion(OperatingSystem system, int key1, int key2) {
            // Returns the version only when key1 XOR key2 is 7, otherwise null.
            switch (key2 ^ key1) {
                case 7:
                    return system.Version;
                default:
                    return null;
            }
        }

        internal static GroupCollection GetGroups(Match match, int key1, int key2) {
            // Returns the groups only when key1 XOR key2 is 44, otherwise null.
            switch (key2 ^ key1) {
                case 44:
                    return match.Groups;
                default:
                    return null;
            }
        }
    }
}
