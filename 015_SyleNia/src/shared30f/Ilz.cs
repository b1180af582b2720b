/*
 * Writes an item as an RSS "item" element under the "rss" prefix, with WriteHeader putting a title
 * and description first. IsHeaderAttr keeps the names held in HeaderAttrs out of the child
 * elements, because the header covers them.
 */
using System;
using System.Collections;
using MelmeTro;
namespace shared30f {
	internal class Ilz : IlK {
		/// <summary>
		/// The constructor hands rss:title, rss:description and atom:content to EL.M with this list
		/// and adds atom:title directly. IIl extends the list further.
		/// </summary>
		protected internal Gu HeaderAttrs = new Gu();
		internal Ilz() {
			MelmeTro.FeedOps.Union.EL.M<System.Collections.ArrayList, object>(HeaderAttrs, "rss:title", 'ȏ', 550);
			MelmeTro.FeedOps.Union.EL.M<System.Collections.ArrayList, object>(HeaderAttrs, "rss:description", '˧', 718);
			MelmeTro.FeedOps.Union.EL.M<System.Collections.ArrayList, object>(HeaderAttrs, "atom:content", 'ʵ', 668);
			HeaderAttrs.Add((object)"atom:title");
		}
		protected internal override string GetElementName() {
			return "item";
		}
		protected internal override string GetPrefix() {
			return "rss";
		}
		protected internal override void WriteHeader(System.IO.StreamWriter strAttrsWA) {
			MelmeTro.RSBItem objItem;
			objItem = this.E().GetInputItem();
			System.IComparable<string> content;
			content = objItem.GetAttr("rss:description");
			System.Collections.Generic.IEnumerable<char> title;
			title = objItem.GetAttr("rss:title");
			// Description falls back from rss:description to atom:content, and then to textBuf.
			// textBuf holds the attribute table that IlK.Nz wrote just before calling this method.
			if (content == null || vm.I<string, string>((object)content as string, "", 859, 818)) {
				content = objItem.GetAttr("atom:content");
			}
			if (content == null || vm.I<string, string>((object)content as string, "", 821, 860)) {
				content = dP.x<object>((WQ)textBuf, 181, 162);
			}
			if (title == null || vm.I<string, string>((object)title as string, "", 13, 100)) {
				title = objItem.GetAttr("atom:title");
			}
			if (title == null || vm.I<string, string>((string)title, "", 212, 189)) {
				title = "Untitled Item";
			}
			object tmpWQ;
			tmpWQ = new WQ();
			WriteAttr((WQ)tmpWQ, "title", (object)title as string);
			WriteAttr((tmpWQ as WQ), "description", (string)content);
			strAttrsWA.Write(((WQ)tmpWQ).ToString());
		}
		protected internal override bool IsHeaderAttr(string strTempA) {
			bool result = false;
			for (int i = 0; i < HeaderAttrs.f(); ++i) {
				if (@or.j<string, string>(strTempA, (string)HeaderAttrs.Lt(i), 'ƻ', 409)) {
					return true;
				}
			}
			return result;
		}
	}
}
