/*
 * Supplies an HMAC through HmacCore with the hash name SHA256. Three static forwarders read a
 * linger option's Enabled flag, test a regex match, or get a stack frame's line number. Each calls
 * through only when key2 XOR key1 equals its case value; otherwise it returns false or 0.
 */
using System.Security.Cryptography;

namespace shared30l {
	// The HMACSHA256 class is an implementation of a keyed-hash message authentication code mechanism using the SHA256 algorithm.
	internal sealed class LingerParser : HmacCore {
		public LingerParser()
			: this(null) {}

		public LingerParser(byte[] key)
			: base("SHA256", key) {}

		internal static bool IsLingerEnabled(System.Net.Sockets.LingerOption option, int key1, int key2) {
			switch (key2 ^ key1) {
				case 0x55:
					return option.Enabled;
			}

			return false;
		}

		internal static bool IsRegexMatch(System.Text.RegularExpressions.Regex regex, string input, int key1, int key2) {
			switch (key2 ^ key1) {
				case 0x46:
					return regex.IsMatch(input);
			}

			return false;
		}

		internal static int GetSourceLine(System.Diagnostics.StackFrame frame, int key1, int key2) {
			switch (key2 ^ key1) {
				case 0x51:
					return frame.GetFileLineNumber();
			}

			return 0;
		}
	}
}
