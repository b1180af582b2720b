/*
 * Builds one Atom feed entry for the current input item and writes it to the stream in a single
 * call. WriteItem picks a title and a content value, trying the atom: attribute first, then the
 * rss: one, then a fixed text. It then adds one element for each category and link occurrence, and
 * each of those carries only the attributes that have a value. GetEntryName and GetNamespacePrefix
 * return the fixed names "entry" and "atom" to ItemWriterBase.
 */
namespace shared30E {
    internal sealed class CharKeys : ItemWriterBase {
        internal static char[] delimiters;

        public CharKeys() {
            // Adds "atom:category" and "atom:link" to the inherited repeatedElements list, the
            // same two names WriteItem expands into child elements.
            BufferWriter.CollectionHelpers<System.Collections.ArrayList, object>(this.repeatedElements, "atom:category", 931, 1018);
            BufferWriter.CollectionHelpers<System.Collections.ArrayList, object>(this.repeatedElements, "atom:link", 744, 689);
        }

        protected internal override string GetEntryName() {
            return "entry";
        }

        protected internal override string GetNamespacePrefix() {
            return "atom";
        }

        protected internal override void WriteItem(System.IO.StreamWriter writer) {
            MelmeTro.RSBItem item = GetContext().GetInputItem();
            string content = item.GetAttr("atom:content");
            string title = item.GetAttr("atom:title");
            // Content is looked up in order: atom:content, then rss:description, then the text of
            // itemBuffer. A null value or one that fails the empty-string test moves on to the
            // next source.
            if (content == null || ValueMatcher.TextChecks<string, string>(content, "", 70, '\u0006')) {
                content = item.GetAttr("rss:description");
            }

            if (content == null || ValueMatcher.TextChecks<string, string>(content, "", 40, 'h')) {
                content = ObjectFormatter.BufferHelpers<object>(itemBuffer, 146, 'õ');
            }

            // Title follows the same order: atom:title, then rss:title, then the fixed "Untitled
            // Item". The title is therefore never null when it is written.
            if (title == null || ValueMatcher.TextChecks<string, string>(title, "", 428, 'Ǭ')) {
                title = item.GetAttr("rss:title");
            }

            if (title == null || ValueMatcher.TextChecks<string, string>(title, "", 277, 'ŕ')) {
                title = "Untitled Item";
            }

            // The whole entry is built in memory and reaches the writer only through the final
            // single Write.
            TextBuilder builder = new TextBuilder();
            WriteElement(builder, "title", title);
            WriteElement(builder, "content", content);
            WriteAttributeElements(item, builder, "atom:category", new string[] { "label", "scheme", "term" });
            WriteAttributeElements(item, builder, "atom:link", new string[] { "href", "rel", "type", "title" });
            writer.Write(builder.ToString());
        }

        /// <summary>
        /// A count above 1 writes numbered occurrences 1..count, so three links read "atom:link#1"
        /// through "atom:link#3". A count of 0 or 1 still writes exactly one element, read from the
        /// unnumbered name.
        /// </summary>
        private void WriteAttributeElements(MelmeTro.RSBItem item, TextBuilder builder, string name, string[] attributes) {
            int count = item.GetAttrCount(name);
            if (count > 1) {
                for (int index = 1; index <= count; index++) {
                    WriteAttributeElement(item, builder, name, attributes, index);
                }
            } else {
                WriteAttributeElement(item, builder, name, attributes, 0);
            }
        }

        private void WriteAttributeElement(MelmeTro.RSBItem item, TextBuilder builder, string name, string[] attributes, int index) {
            // Cuts the 5-character "atom:" prefix from the name, so "atom:link" becomes the tag
            // "link".
            string tag = StringSlicer.Slice(name, 5);
            string value;
            if (index > 0) {
                value = item.GetAttr(FormatHelper.StringFormatter<object, object, object>(name, "#", index, 'Ƙ', 405));
            } else {
                value = item.GetAttr(name);
            }

            builder.Append(StringAppender.Concat<string, string>("<", tag, 866, 857));
            for (int m = 0; m < attributes.Length; m++) {
                string attributeValue;
                if (index > 0) {
                    // Numbered attribute keys take the form "atom:link@href#2". Unnumbered ones,
                    // on the next branch, take the form "atom:link@href".
                    attributeValue = item.GetAttr(ConcatHelper.ArrayJoiner(new object[] { name, "@", attributes[m], "#", index }, 641, 'ˍ'));
                } else {
                    attributeValue = item.GetAttr(MessageFormatter.PrefixedFormatter<string, string, string>(name, "@", attributes[m], 765, 738));
                }

                // Null or empty attribute values produce no attribute at all. Values that are
                // written are XML-escaped and quoted.
                if (attributeValue != null && !ValueMatcher.TextChecks<string, string>(attributeValue, "", 157, 'Ý')) {
                    builder.Append(TripleDesOps.JoinStrings(new string[] { " ", attributes[m], "=\"", XmlHelper.EscapeXml(attributeValue), "\" " }, 'ǚ', 'Ƥ'));
                }
            }

            builder.Append(">");
            builder.Append(value);
            builder.Append("</" + tag + ">");
        }
    }
}
