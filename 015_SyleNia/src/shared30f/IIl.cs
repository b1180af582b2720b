/*
 * Writes an item as an Atom entry element named "entry" under the "atom" prefix, and supplies the
 * header step that IlK.Nz runs between the opening tag and the child elements. The header picks a
 * title and content through a chain of fallbacks and writes them. It then writes each category and
 * link as its own element, with the sub-attributes escaped.
 */
namespace shared30f {
	internal sealed class IIl : Ilz {
		/// <summary>
		/// This runs after the Ilz constructor, so atom:category and atom:link are handed to
		/// HeaderAttrs alongside the names Ilz already gave it. IsHeaderAttr consults that list,
		/// which keeps WriteAttr from also writing these names as plain child elements.
		/// </summary>
		public IIl() {
			MelmeTro.FeedOps.Union.EL.M<System.Collections.ArrayList, object>(HeaderAttrs, "atom:category", 'H', 97);
			MelmeTro.FeedOps.Union.EL.M<System.Collections.ArrayList, object>(HeaderAttrs, "atom:link", 'ʛ', 690);
		}
		protected internal override string GetElementName() {
			System.IEquatable<string> name = "entry";
			return (string)(object)name;
		}
		protected internal override string GetPrefix() {
			System.Collections.Generic.IEnumerable<char> prefix = "atom";
			return (string)(object)prefix;
		}
		protected internal override void WriteHeader(System.IO.StreamWriter strmA) {
			object inputItem;
			System.IComparable<string> content;
			inputItem = this.E().GetInputItem();
			content = (inputItem as MelmeTro.RSBItem).GetAttr("atom:content");
			System.Collections.Generic.IEnumerable<char> title;
			title = (inputItem as MelmeTro.RSBItem).GetAttr("atom:title");
			// Content falls back from atom:content to rss:description, and then to textBuf. By
			// this point textBuf holds the <table> of attribute rows that IlK.Nz built.
			if (!(content is string) || vm.I<string, string>(content as string, "", 718, 679)) {
				content = (inputItem as MelmeTro.RSBItem).GetAttr("rss:description");
			}
			if ((string)content == null || vm.I<string, string>(content as string, "", 934, 975)) {
				content = dP.x<object>((WQ)textBuf, 594, 581);
			}
			// Title falls back from atom:title to rss:title, and finally to the fixed "Untitled
			// Item".
			if (!(title is string) || vm.I<string, string>(title as string, "", 783, 870)) {
				title = (inputItem as MelmeTro.RSBItem).GetAttr("rss:title");
			}
			if ((string)title == null || vm.I<string, string>((string)title, "", 977, 952)) {
				title = "Untitled Item";
			}
			object writer;
			writer = new WQ();
			// WriteAttr also appends <td> cells to textBuf, but the content was already taken from
			// textBuf above, so those cells do not reach this entry.
			WriteAttr((WQ)writer, "title", title as string);
			WriteAttr((WQ)writer, "content", (string)content);
			WriteElements(inputItem as MelmeTro.RSBItem, (WQ)writer, "atom:category", new string[3] {
				"label",
				"scheme",
				"term"
			});
			WriteElements((MelmeTro.RSBItem)inputItem, writer as WQ, "atom:link", new string[4] {
				"href",
				"rel",
				"type",
				"title"
			});
			strmA.Write((writer as WQ).ToString());
		}
		/// <summary>
		/// A count of 0 or 1 writes a single element from the unsuffixed names. A larger count
		/// writes indexes 1 to count, so for three links the second reads sub-attribute names such
		/// as atom:link@href#2.
		/// </summary>
		private void WriteElements(MelmeTro.RSBItem item, WQ buf, string attrName, string[] subAttrs) {
			int count;
			count = item.GetAttrCount(attrName);
			if (count <= 1) {
				WriteElement(item, buf, attrName, subAttrs, 0);
				return;
			}
			for (int i = 1; i <= count; i++) {
				WriteElement(item, buf, attrName, subAttrs, i);
			}
		}
		private void WriteElement(MelmeTro.RSBItem item, WQ buf, string attrName, string[] subAttrs, int index) {
			System.IComparable<string> tagName;
			// The offset 5 is the length of "atom:".
			tagName = mK.yx(attrName, 5);
			object value;
			if (index > 0) {
				value = item.GetAttr(Hl.L<object, object, object>(attrName, "#", (object)index, 1002, 966));
			} else {
				value = item.GetAttr(attrName);
			}
			buf.tI(Bl.G<string, string>("<", (string)(object)tagName, '́', '̦'));
			for (int i = 0; i < subAttrs.Length; ++i) {
				object subValue;
				if (index > 0) {
					subValue = item.GetAttr(attrName + "@" + subAttrs[i] + "#" + index);
				} else {
					subValue = item.GetAttr(attrName + "@" + subAttrs[i]);
				}
				// Only string sub-values that fail the check against "" become attributes. Each
				// one goes through EscapeXml, which replaces '"' with an entity, so a quote inside
				// the value cannot end the attribute early.
				if (subValue is string && !vm.I<string, string>((string)subValue, "", 647, 750)) {
					buf.tI(" " + subAttrs[i] + "=\"" + IlK.EscapeXml((string)subValue) + "\" ");
				}
			}
			buf.tI(">");
			buf.tI(IlK.EscapeXml((string)value));
			buf.tI("</" + (string)(object)tagName + ">");
		}
	}
}
