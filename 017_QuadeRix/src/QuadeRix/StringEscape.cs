/*
 * Static text helpers: a boolean normaliser and a backslash escaper for quoted string literals,
 * plus a plain field holder.
 */
using System;

namespace QuadeRix {
	internal sealed class StringEscape {
		/// <summary>
		/// Any parse failure yields "false", so the result is always either "true" or "false".
		/// </summary>
		public static string SafeBoolText(string value) {
			string name;
			try {
				name = (FileUtils.ParseBool(value, false) ? "true" : "false");
			} catch (Exception) {
				name = "false";
			}
			return name;
		}

		/// <summary>
		/// Null is returned unchanged. Quotes, backslashes, slashes and the control characters
		/// newline, return, tab, backspace and form feed get a backslash escape, and other
		/// characters pass through. For example, a"b/c becomes a\"b\/c.
		/// </summary>
		public static string EscapeString(string text) {
			if (text != null) {
				TextBuilder builder = new TextBuilder();
				for (int i = 0; i < EncodeStream.GetStringLength<string>(text, 945, 902); i++) {
					char chr = DotStuffedReader.CharAt<string>(text, i, '\u00E1', 241);
					if (chr == '\"') {
						builder.Append("\\\"");
						continue;
					}
					if (chr == '\n') {
						builder.Append("\\n");
						continue;
					}
					if (chr == '\r') {
						builder.Append("\\r");
						continue;
					}
					if (chr == '\t') {
						builder.Append("\\t");
						continue;
					}
					if (chr == (char)8) {
						builder.Append("\\b");
						continue;
					}
					if (chr == (char)12) {
						builder.Append("\\f");
						continue;
					}
					if (chr == '/') {
						builder.Append("\\/");
						continue;
					}
					if (chr == '\\') {
						builder.Append("\\\\");
						continue;
					}
					builder.Append(chr);
				}
				return builder.ToString();
			}
			return text;
		}

		internal sealed class ReaderState {
			internal string Text;
			internal string Prefix;
			internal int Flags;
			internal int Width;
			internal int Depth;
			internal int Position;
			internal long StartOffset;
			internal long EndOffset;
			internal long Length;
			internal bool IsOpen;
			internal bool IsClosed;
			internal long Timestamp;
			internal int Count;
			internal int Index;
			internal int Kind;
			internal byte[] Buffer;

			internal ReaderState() {
			}
		}
	}
}
