using System;
using System.Diagnostics;

namespace FenreNix
{
	/// <summary>
	/// The error of this part's codecs, connections and archives: a numeric code beside the message,
	/// so callers can branch on the number. An exception of another kind is wrapped with code 0.
	/// </summary>
	internal class CodecException : Exception
	{
		private int code;

		public CodecException(int code, string message) : base(message) {
			this.code = code;
		}

		public CodecException(Exception inner) : this(inner, inner is CodecException ? ((CodecException) inner).code : 0, inner.Message) {
		}

		public CodecException(Exception inner, int code, string message) : base(message, inner) {
			this.code = code;
		}

		public int GetCode() {
			return code;
		}

		internal static string GetMessage(Exception ex) {
			return ex.Message;
		}

		internal static int m(FileVersionInfo info, char key1, int key2) {
			return info.FilePrivatePart;
		}

		public string GetDescription() {
			return Message;
		}
	}
}
