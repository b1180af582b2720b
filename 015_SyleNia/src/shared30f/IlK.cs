/*
 * Reads and writes one item as XML-style elements, and serves as the base that Ilz and IIl extend.
 * ND buffers the stream and hands it to an nA built with this object. The CQ handlers count
 * repeated element names in elementCounts, collect text in textBuf, and store outputs named with a
 * #index suffix, with attributes named local_attr#index. Nz writes a <table> of name/value cells
 * into textBuf and child elements into a separate WQ, then writes the GetElementName element, the
 * WriteHeader hook and those children. The virtual GetPrefix, IsHeaderAttr and WriteHeader decide
 * which names are shortened, which are skipped and what is written first.
 */
using System;
using System.Collections;
using System.IO;
using MelmeTro;
using MelmeTro.FeedOps;
namespace shared30f {
	internal class IlK : IlA, CQ {
		/// <summary>
		/// The array alternates a character and its entity. EscapeChar and DecodeEntity step by 2,
		/// so it must keep an even length.
		/// </summary>
		static string[] entityPairs;
		/// <summary>
		/// These are the characters EscapeXml stops at. Each one needs an entry in entityPairs, or
		/// EscapeChar gives it back unescaped.
		/// </summary>
		static char[] specialChars;
		/// <summary>
		/// The handlers set this instead of throwing, and ND turns it into an rsb:read exception
		/// once Rq returns.
		/// </summary>
		private Exception readError;
		/// <summary>
		/// Holds, per local name, the occurrence index that FireStartElement stores. FireEndElement
		/// reads it back for the #index suffix.
		/// </summary>
		private Gv elementCounts;
		/// <summary>
		/// While reading, this holds the current element's text. While writing, it holds the table
		/// rows, which Ilz and IIl read as fallback content.
		/// </summary>
		protected internal WQ textBuf;
		internal nA parser;
		/// <summary>
		/// Resets all per-run state. elementCounts is rebuilt so that indexes start again at 1.
		/// </summary>
		public override void hx() {
			textBuf = new WQ();
			readError = null;
			parser = null;
			elementCounts = new Gv();
		}
		public override void ND(StreamReader strmA) {
			r();
			parser = new nA(this, new object());
			parser.PR(false);
			parser.Rj(false);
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
			// readError is checked only after Rq has taken the whole text, and the item is pushed
			// only when no handler stored an error.
			parser.Rq(dP.x<object>((WQ)sb2, 214, 193));
			if (readError != null) {
				throw new RSBException("rsb:read", nX.G<System.Exception>(readError, 865, 854));
			}
			this.E().PushItem();
		}
		public override void Nz(StreamWriter strmA) {
			r();
			MelmeTro.RSBItem objItem;
			objItem = this.E().GetInputItem();
			try {
				System.ICloneable prefix;
				prefix = ((MelmeTro.RSBItem)objItem).GetAttr("prefix");
				object attrs = new string[0];
				// A non-empty prefix without ':' gets ":*" appended, so "rss" becomes "rss:*".
				// Without a prefix, every attribute is listed.
				if ((string)prefix != null && !vm.I<string, string>((string)prefix, "", 370, 283)) {
					if (IQ.r<string>((string)prefix, ':', 929, 'ϊ') == -1) {
						prefix = (string)prefix + ":*";
					}
					attrs = ((MelmeTro.RSBItem)objItem).ListAttrs((object)prefix as string);
				} else {
					attrs = (objItem as MelmeTro.RSBItem).ListAttrs();
				}
				object buf;
				buf = new WQ();
				// In one pass of WriteAttr calls, textBuf receives the table and buf receives the
				// child elements.
				textBuf.tI("<table>");
					for (int i = 0; i < ((string[])attrs).Length; i++) {
						System.ICloneable attr;
						attr = ((string[])attrs)[i];
						System.IComparable<string> value;
						value = "";
						textBuf.tI("<tr>");
						int attrCount;
						attrCount = ((MelmeTro.RSBItem)objItem).GetAttrCount((string)attr);
						if (attrCount > 1) {
							for (int j = 0; j < attrCount; ++j) {
								System.Collections.Generic.IEnumerable<char> id;
								id = Hl.L<object, object, object>((attr as string), "#", (object)(j + 1), 200, 228);
								value = ((MelmeTro.RSBItem)objItem).GetAttr((object)id as string);
								WriteAttr((WQ)buf, (string)(object)id, (object)value as string);
							}
						} else {
							value = (objItem as MelmeTro.RSBItem).GetAttr((string)(object)attr);
							WriteAttr((WQ)buf, (string)(object)attr, (string)(object)value);
						}
						textBuf.tI("</tr>");
					}
				textBuf.tI("</table>");
				// The order matters: opening tag, then WriteHeader, which may read the finished
				// table from textBuf, then the children, then the closing tag.
				IIG.C<System.IO.TextWriter, string>(strmA, mz.m<string, string, string>("<", GetElementName(), ">", 339, 289), '"', 103);
				WriteHeader(strmA);
				strmA.Write(dP.x<object>((WQ)buf, 359, 368));
				strmA.Write("</" + GetElementName() + ">");
			} catch (Exception exA) {
				throw new RSBException("rsb:write", "Unable to write to file.");
			}
		}
		protected internal virtual void WriteHeader(System.IO.StreamWriter strmA) {
		}
		protected internal virtual bool IsHeaderAttr(string strA) {
			bool result = false;
			return result;
		}
		protected internal virtual string GetPrefix() {
			System.ICloneable result;
			return (object)(result = "") as string;
		}
		/// <summary>
		/// Every attribute gets a table row in textBuf, header or not. Only non-header names become
		/// child elements in buf.
		/// </summary>
		protected internal virtual void WriteAttr(WQ buf, string name, string value) {
			textBuf . tI ( "<td>" + EscapeXml ( name ) + "</td>" ) ;
			textBuf.tI("<td>" + EscapeXml(value) + "</td>");
			if (!IsHeaderAttr(name)) {
				// The element name is reworked from the attribute name. sC.g is given '@' and '_'.
				// When IQ.r reports a '#' position, mK.z is given 0 and that position. A name that
				// @or.j matches against GetPrefix() plus ':' goes to mK.yx with the prefix length
				// plus one, which is 4 for "rss".
				name = sC.g<string>(name, '@', '_', 539, 625);
				int ndx;
				ndx = IQ.r<string>(name, '#', 831, '͔');
				if (ndx > -1) {
					name = mK.z(name, 0, ndx);
				}
				if (@or.j<string, string>(name, (string)GetPrefix() + ":", 'ϋ', 1001)) {
					name = mK.yx(name, IT.p<string>(GetPrefix(), 272, 'ō') + 1);
				}
				buf.tI("<" + name + ">");
				buf . tI ( EscapeXml ( value ) ) ;
				buf.tI("</" + name + ">");
			}
		}
		/// <summary>
		/// Null gives null. Text before each special character is copied, and the special character
		/// itself is replaced via EscapeChar, so '&amp;' becomes "&amp;amp;". When nothing is
		/// found, the input string itself is returned without building a WQ.
		/// </summary>
		protected internal static string EscapeXml(string strA) {
			if (strA == null) {
				return null;
			}
			object buf = null;
			int length = IT.p<string>(strA, 872, '̵');
			int start = 0;
			for (;;) {
				int pos = mY.Y<string>(strA, specialChars, start, 813, 796);
				if (pos == -1) {
					if (buf == null) {
						return strA;
					}
					(buf as WQ).D(Te.W<string>(strA, 886, '͘'), start, length - start);
					return dP.x<object>((WQ)buf, 919, 896);
				}
				if (buf == null) {
					buf = new WQ();
				}
				(buf as WQ).D(Te.W<string>(strA, 559, 'ȁ'), start, pos - start);
				(buf as WQ).tI(EscapeChar(strA[pos]));
				start = pos + 1;
			}
		}
		/// <summary>
		/// Reverses EscapeXml for the five entities. Each '&amp;' goes to DecodeEntity, which
		/// reports through start where copying resumes.
		/// </summary>
		protected internal static string DecodeEntities(string strA) {
			if (strA == null) {
				return null;
			}
			object buf = null;
			int length = IT.p<string>(strA, 901, 'Ϙ');
			int start = 0;
			for (; ; ) {
				// find '&'
				int pos = To.C<string>(strA, '&', start, 67, 25);
				if (pos == -1) {
					if ((WQ)buf == null) {
						return strA;
					}
					((WQ)buf).D(Te.W<string>(strA, 911, 'Ρ'), start, length - start);
					return dP.x<object>((WQ)buf, 9, 30);
				}
				if ((WQ)buf == null) {
					buf = new WQ();
				}
				((WQ)buf).D(Te.W<string>(strA, 819, '̝'), start, pos - start);
				(buf as WQ).tI(DecodeEntity(strA, pos, out start));
			}
		}
		/// <summary>
		/// Scans the even positions in a linear pass. A character with no entry comes back as a
		/// one-character string.
		/// </summary>
		private static string EscapeChar(char ch) {
			int lastNdx = entityPairs.Length;
			for (int i = 0; i < lastNdx; i += 2) {
				object obj, replStr;
				obj = entityPairs[i];
				replStr = entityPairs[i + 1];
				if (Hl.t<string>((string)obj, 0, 549, 534) == ch) {
					return (string)replStr;
				}
			}
			return System.Convert.ToString(ch);
		}
		protected internal virtual string GetElementName() {
			return "rsb:item";
		}
		/// <summary>
		/// remaining keeps the ordinal comparison from running past the end. "&amp;lt" at the end
		/// of the text has 3 characters left, fewer than the 4 of "&amp;lt;", so that entry is
		/// skipped. An '&amp;' that starts no known entity, such as "&amp;nbsp;", is kept as is and
		/// scanning resumes at pos + 1.
		/// </summary>
		private static string DecodeEntity ( string strA, int pos, out int nextPos ) {
			int remaining = IT.p<string>(strA, 959, 'Ϣ') - pos;
			for (int i = 0; i < entityPairs.Length; i += 2) {
				object chStr, entity;
				chStr = entityPairs[i];
				entity = entityPairs[i + 1];
				int entityLength = IT.p<string>((string)entity, 781, '͐');
				if (entityLength <= remaining) {
					if (sK.W<string, string>((entity as string), 0, strA, pos, entityLength, System.StringComparison.Ordinal, 243, '\u009C') != 0) {
						continue;
					}
					nextPos = pos + IT.p<string>((entity as string), 113, ',');
					return (chStr as string);
				}
			}
			nextPos = pos + 1;
			return System.Convert.ToString(strA[pos]);
		}


		#region CQ Members

		/// <summary>
		/// Failures are parked in readError rather than thrown, for ND to report.
		/// </summary>
		public void FireCharacters(string strA) {
			try {
				textBuf.tI(strA);
			} catch (Exception exA) {
				readError = exA;
			}
		}

		public void FireComment(string strA) {
		}

		/// <summary>
		/// The suffix is the count FireStartElement stored for this local name, so the second title
		/// element uses 2. textBuf is set to null afterwards, so a further end tag with no new
		/// start stores nothing.
		/// </summary>
		public void FireEndElement(string strNamespaceURIA, string strLocalNameA, string strQNameA, bool blBase64A) {
			MelmeTro.RSBContext rBSBContext;
			rBSBContext = this.E();
			try {
				int tmpNdx;
				tmpNdx = (int)elementCounts.r(strLocalNameA);
				if (textBuf != null) {
					rBSBContext.SetOutput(Hl.L<object, object, object>(strLocalNameA, "#", (object)tmpNdx, 601, 629), DecodeEntities(dP.x<object>((WQ)textBuf, 753, 742)));
				}
				textBuf = null;
			} catch (Exception exA) {
				readError = exA;
			}
		}

		public void FireEndPrefixMapping(string strA) {
		}

		public void FireError(int errNumA, string strMessageA) {
		}

		public void FireEvalEntity(string strEntityA, string[] arrParamsA) {
		}

		public void FireIgnorableWhitespace(string strA) {
		}

		public void FireMeta(string strA) {
		}

		public void FirePI(string strA) {
		}

		public void FireSpecialSection(string strA, string strBA) {
		}

		/// <summary>
		/// A fresh textBuf starts each element's text. For names other than "StartTag", the index
		/// is 1 the first time and the stored value plus 1 after that, and is then stored back.
		/// Each attribute from parser.pH() becomes an output named local name + "_" + C() + "#" +
		/// index; for example, link_href#2 for the second link when C() gives href. Exceptions are
		/// dropped.
		/// </summary>
		public void FireStartElement(string strNamespaceURIA, string strLocalNameA, string strQNameA, bool blBase64A) {
			MelmeTro.RSBContext rBSBContext;
			rBSBContext = this.E();
			textBuf = new WQ();
			try {
				if (vm.I<string, string>(Inv.t<string>(strLocalNameA, 558, 559), "StartTag", 535, 638)) {
					(rBSBContext as MelmeTro.RSBContext).GetOutputItem().ClearAttrs("*");
				} else {
					int index;
					index = 1;
					if (!uX.M<object, System.Collections.Hashtable>(elementCounts, strLocalNameA, 'd', ' ')) {
						elementCounts.w(strLocalNameA, 1);
					} else {
						index = (int)elementCounts.r(strLocalNameA) + 1;
						elementCounts.Y(strLocalNameA);
						elementCounts.w(strLocalNameA, index);
					}
					object attrs;
					attrs = parser.pH();
					if ((attrs as Gu).f() > 0) {
						for (int i = 0; i < ((Gu)attrs).f(); ++i) {
							object attr;
							attr = (nm)(attrs as Gu).Lt(i);
							System.Collections.Generic.IEnumerable<char> name;
							name = strLocalNameA + "_" + (attr as nm).C() + "#" + index;
							(rBSBContext as MelmeTro.RSBContext).SetOutput((string)(object)name, (attr as nm).Y());
						}
					}
				}
			} catch (Exception exA) {
			}
		}

		public void FireStartPrefixMapping(string strA, string strUriA) {
		}
		#endregion
		/// <summary>
		/// Both arrays list the same five characters. '&amp;' needs an entry in each so that it is
		/// both escaped and decoded.
		/// </summary>
		static IlK() {
			entityPairs = new string[]{
				"<", "&lt;",
				">", "&gt;",
				"\"", "&quot;",
				"'", "&apos;",
				"&", "&amp;"
			};
			specialChars = new char[] { '<', '>', '"', '\'', '&' };
		}
	}
}
