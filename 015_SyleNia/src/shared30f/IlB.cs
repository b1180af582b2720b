/*
 * Reads and writes one item as a flat JSON object of string values. ND buffers the whole stream,
 * hands it to a QK built with this object, and afterwards rethrows any exception stored in w as an
 * rsb:read RSBException. The nz members share s and w: cK replaces s and may clear the output
 * item, ct passes text to s, and cN either pushes the item at the "json" name or stores the
 * unescaped text of s as an output. Nz lists the input item's attributes, optionally limited by
 * its prefix attribute, and writes every name and value escaped and quoted.
 */
using System;
using System.IO;
using MelmeTro;
namespace shared30f {
	internal sealed class IlB : IlA, nz {
		/// <summary>
		/// cN compares element names against this one to decide whether to push the item instead of
		/// storing an output.
		/// </summary>
		static string RootName = "json";
		/// <summary>
		/// EscapeJson returns this for null input, so a null name or value is written between its
		/// quotes as EmptyValue.
		/// </summary>
		static string EmptyValue = "";
		/// <summary>
		/// Exceptions from s.tI are kept in w instead of thrown; ND looks at w after Gu returns.
		/// </summary>
		public void ct(string strA) {
			try {
				s.tI(strA);
			} catch (Exception exA) {
				w = exA;
			}
		}
		/// <summary>
		/// Clears w and gives s a new WQ.
		/// </summary>
		public override void hx() {
			w = null;
			s = new WQ();
		}
		/// <summary>
		/// Failures are stored in w, so ND reports them once parsing is over.
		/// </summary>
		public void cN(string strA) {
			MelmeTro.RSBContext context;
			context = this.E();
			try {
				if (vm.I<string, string>(Inv.t<string>(strA, 213, 212), RootName, 465, 440)) {
					context.PushItem();
				} else {
					// The text held in s is passed through UnescapeJson and stored as an output
					// named strA.
					context.SetOutput(strA, UnescapeJson(s.ToString()));
				}
			} catch (Exception exA) {
				w = exA;
			}
		}
		/// <summary>
		/// The stream is read in 1024-char chunks into a WQ, and any read failure becomes a generic
		/// rsb:read error. w is only inspected after Gu has been given the whole text.
		/// </summary>
		public override void ND(StreamReader strmA) {
			r();
			QK parser;
			parser = new QK(this, new object());
			parser.w(false);
			parser.P(false);
			char[] arrCh;
			arrCh = new char[1024];
			object sb2;
			sb2 = new WQ();
			int charsRead = 0;
			try {
				while ((charsRead = strmA.Read(arrCh, 0, 1024)) > 0) {
					(sb2 as WQ).D(arrCh, 0, charsRead);
				}
			} catch (Exception exA){
				throw new RSBException("rsb:read", "Unable to read from the file.");
			}
			parser.Gu((sb2 as WQ).ToString());
			if (w != null) {
				throw new RSBException("rsb:read", w.Message);
			}
		}
		/// <summary>
		/// Stores an rsb:read RSBException in w whose message joins the two arguments with a colon;
		/// 12 and "bad token" give "12:bad token". ND rethrows its Message.
		/// </summary>
		public void t(int errNumA, string strMessageA) {
			w = new MelmeTro.RSBException("rsb:read", errNumA + ":" + strMessageA);
		}
		public void ch(string strA) {
		}
		/// <summary>
		/// s is replaced first, so text gathered before this call is not carried into the next cN.
		/// The "StartTag" case clears every attribute of the output item, and any exception here is
		/// dropped.
		/// </summary>
		public void cK(string strA) {
			MelmeTro.RSBContext context;
			context = this.E();
			s = new WQ();
			try {
				if (vm.I<string, string>(Inv.t<string>(strA, 569, 568), "StartTag", 35, 74)) {
					context.GetOutputItem().ClearAttrs("*");
				}
			} catch (Exception exA) {
			}
		}
		public override void Nz(System.IO.StreamWriter strmA) {
			r();
			MelmeTro.RSBItem objItem;
			objItem = this.E().GetInputItem();
			try {
				// The output is a single {...} object, and a comma is written before every entry
				// after the first.
				strmA.Write('{');
				System.IComparable<string> itemData;
				itemData = (objItem as MelmeTro.RSBItem).GetAttr("prefix");
				object attrs = new string[0];
				// Without a usable prefix attribute, every attribute is listed. A prefix that IQ.r
				// reports has no ':' gets ":*" appended, so "rss" becomes "rss:*" before it
				// reaches ListAttrs.
				if (!(itemData is string) || vm.I<string, string>((object)itemData as string, "", 981, 956)) {
					attrs = (objItem as MelmeTro.RSBItem).ListAttrs();
				} else {
					if (IQ.r<string>((object)itemData as string, ':', 675, 'ˈ') == -1) {
						itemData = (string)((string)itemData + ":*");
					}
					attrs = (objItem as MelmeTro.RSBItem).ListAttrs((object)itemData as string);
				}
				for (int i = 0; i < ((string[])attrs).Length; i++) {
					System.IComparable<string> attr;
					attr = (attrs as string[])[i];
					System.ICloneable value;
					value = "";
					if (i > 0) {
						strmA.Write(',');
					}
					int attrCount;
					attrCount = (objItem as MelmeTro.RSBItem).GetAttrCount((string)(object)attr);
					// A multi-valued attribute is written as separate pairs named by Hl.L from the
					// name, "#" and a 1-based index. Commas go between these pairs as well as
					// between attributes.
					if (attrCount > 1) {
						for (int j = 0; j < attrCount; ++j) {
							if (j > 0) {
								strmA.Write(',');
							}
							System.Collections.Generic.IEnumerable<char> id;
							id = Hl.L<object, object, object>((string)(object)attr, "#", (object)(j + 1), 749, 705);
							value = (objItem as MelmeTro.RSBItem).GetAttr((object)id as string);
							WriteJsonPair(strmA, (object)id as string, value as string);
						}
					} else {
						value = (objItem as MelmeTro.RSBItem).GetAttr((string)(object)attr);
						WriteJsonPair(strmA, (object)attr as string, (object)value as string);
					}
				}
				strmA.Write('}');
			} catch (Exception exA) {
				throw new RSBException("rsb:write", "Unable to write to file.");
			}
		}
		/// <summary>
		/// Both parts are always quoted, so every value comes out as a JSON string, whatever it
		/// holds.
		/// </summary>
		private static void WriteJsonPair(StreamWriter strmA, string strNameA, string strA) {
			strmA.Write('\"');
			strmA.Write(EscapeJson(strNameA));
			strmA.Write('\"');
			strmA.Write(':');
			strmA.Write('\"');
			strmA.Write(EscapeJson(strA));
			strmA.Write('\"');
		}
		/// <summary>
		/// Plain characters are copied in runs. start and count mark the pending run since the last
		/// special character, and that run is flushed before each escape is appended. If no special
		/// character occurs, buf stays null and strA itself is returned. For a, quote, b: 'a' is
		/// counted, the quote flushes "a" and adds a backslash and quote, and 'b' is flushed after
		/// the loop.
		/// </summary>
		private static string EscapeJson(string strA) {
			object buf = null;
			if (strA == null || vm.I<string, string>(strA, "", 687, 710)) {
				return EmptyValue;
			}
			int start = 0;
			int count = 0;
			for (int pos = 0; pos < IT.p<string>(strA, 913, 'ό'); pos++) {
				char ch = Hl.t<string>(strA, pos, 617, 602);
				bool plain = ch >= ' ' && ch != '"' && ch != '\'' && ch != '<' && ch != '>' && ch != '\\';
				if (!plain) {
					if (buf == null) {
						buf = new WQ();
					}
					if (count > 0) {
						(buf as WQ).D(Te.W<string>(strA, 707, '˭'), start, count);
					}
					start = pos + 1;
					count = 0;
				}
				switch (ch) {
					case '\b':
						(buf as WQ).tI("\\b");
						break;
					case '\t':
						(buf as WQ).tI("\\t");
						break;
					case '\n':
						(buf as WQ).tI("\\n");
						break;
					case '\f':
						(buf as WQ).tI("\\f");
						break;
					case '\r':
						(buf as WQ).tI("\\r");
						break;
					case '"':
						(buf as WQ).tI("\\\"");
						break;
					case '\\':
						(buf as WQ).tI("\\\\");
						break;
					case '\'':
					case '<':
					case '>':
						WriteUnicodeEscape(buf as WQ, ch);
						break;
					default:
						if (ch < ' ') {
							WriteUnicodeEscape(buf as WQ, ch);
						} else {
							count++;
						}
						break;
				}
			}
			if (buf == null) {
				return strA;
			}
			if (count > 0) {
				(buf as WQ).D(strA.ToCharArray(), start, count);
			}
			return (buf as WQ).ToString();
		}
		/// <summary>
		/// A backslash sets escape so that the next character is decoded, and two backslashes in a
		/// row yield one. Any escape letter outside the cases below throws rsb:read.
		/// </summary>
		private static string UnescapeJson(string strA) {
			object buf = new WQ();
			strA = mK.z(strA, 1, IT.p<string>(strA, 959, 'Ϣ') - 1);
			bool escape = false;
			for (int i = 0; i < strA.Length; ++i) {
				char ch = Hl.t<string>(strA, i, 601, 618);
				if (ch == '\\') {
					if (escape) {
						// 2 in a row
						(buf as WQ).tI("\\");
						escape = false;
					} else {
						escape = true;
					}
				} else {
					if (escape) {
						switch (ch) {
						case '\"':
						case '\'':
						case '/':
							(buf as WQ).tI(ch);
							break;
						case 'b':
							(buf as WQ).tI('\b');
							break;
						case 'f':
							(buf as WQ).tI('\f');
							break;
						case 'n':
							(buf as WQ).tI('\n');
							break;
						case 'r':
							(buf as WQ).tI('\r');
							break;
						case 't':
							(buf as WQ).tI('\t');
							break;
						case 'u':
							if (i + 4 >= IT.p<string>(strA, 971, 'Ζ')) {
								throw new RSBException("rsb:read", "Bad escape character.");
							}
							System.IComparable hex;
							hex = mK.z(strA, i + 1, i + 5);
							(buf as WQ).tI((char)Gd.d<string, System.IFormatProvider>(hex as string, System.Globalization.NumberStyles.HexNumber, TP.j(470, 505), 481, 447));
							i += 4;
							break;
						default:
							throw new RSBException("rsb:read", "Bad escape character.");
						}
						escape = false;
					} else {
						(buf as WQ).tI(ch);
					}
				}
			}
			return ((WQ)buf).ToString();
		}
		public IlB() {
			w = null;
		}
		private static void WriteUnicodeEscape(WQ buf, char ch) {
			buf.tI("\\u");
			buf.tI(Yz.W<string>("{0:x4}", new object[] { (int)ch }, 'Ɵ', 508));
		}
	}
}
