/*
 * Renders one input record as an RSS item or an Atom entry. RssWriter and its subclass AtomWriter
 * override hooks of XmlFormat: root and namespace names, a WriteHeader that writes the core
 * elements, and an IsSkipped filter. WriteHeader reads the current record from
 * GetContext().GetInputItem() and chooses the title and body from RSS or Atom attributes, with
 * fallbacks. IsSkipped uses the ItemNames list, which the constructors fill, to match the keys
 * that header handling covers. AtomWriter also writes category and link elements from indexed
 * attributes.
 */
namespace EltaFen {
    using System;
    using MelmeTro;
    using System.IO;
    using System.Collections;
    using System.Data.Common;
    using System.Text;

    // RSS response functions
    internal class RssWriter : XmlFormat
    {
        /// <summary>
        /// Key prefixes that IsSkipped matches against. It is filled in the constructors, so
        /// AtomWriter's entries come after the base entries.
        /// </summary>
        protected internal ObjectList ItemNames = new ObjectList();
        internal RssWriter() {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.ItemNames, "rss:title", 782, 776);
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.ItemNames, "rss:description", 417, 423);
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.ItemNames, "atom:content", 991, 985);
            this.ItemNames.Add("atom:title");
        }
        protected internal override string GetRootName() {
            return "item";
        }
        protected internal override string GetNamespace() {
            return "rss";
        }
        // Simple RSS Response
        protected internal override void WriteHeader(StreamWriter sw) {
            // The record is cast to RSBItem for every attribute read below, so any other input
            // type fails on those reads.
            object item = this.GetContext().GetInputItem();
            object vv = (item as RSBItem).GetAttr("rss:description");
            object title = ((RSBItem) item).GetAttr("rss:title");
            // Description fallback order: a non-empty rss:description, then atom:content, then the
            // value FormatValue derives from this.buffer.
            bool q = vv != null && !S3FileService.S3Location.StringEquals<string, string>((string) vv, "", 306, 328);
            if (!q) {
                vv = ((RSBItem) item).GetAttr("atom:content");
            }
            q = vv is string && !S3FileService.S3Location.StringEquals<string, string>((string) vv, "", 339, 297);
            if (!q) {
                vv = AesCounter.FormatValue<object>(this.buffer, 818, 887);
            }
            // Title fallback order: a non-empty rss:title, then atom:title, then the literal
            // "Untitled Item".
            q = title != null && !S3FileService.S3Location.StringEquals<string, string>((string) title, "", 203, 177);
            if (!q) {
                title = ((RSBItem) item).GetAttr("atom:title");
            }
            q = title is string && !S3FileService.S3Location.StringEquals<string, string>(title as string, "", 926, 996);
            if (!q) {
                title = "Untitled Item";
            }
            // Both elements are built in a TextBuffer and written to the stream in one call at the
            // end.
            var xsw = new TextBuffer();
            WriteElement(xsw, "title", title as string);
            WriteElement(xsw, "description", vv as string);
            sw.Write(xsw.ToString());
        }
        protected internal override bool IsSkipped(string key) {
            for (int i = 0; i < this.ItemNames.Count; i++) {
                // The loop stops at the first entry that StartsWithText reports for the key. It
                // returns false only after every entry has been tried.
                if (CertificateCodec2.StartsWithText<string, string>(key, (string) this.ItemNames[i], 1015, 1017)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns encoding.WebName. The other arguments do not affect the result.
        /// </summary>
        internal static string ReadWebName<T0>(T0 encoding, char x, int y) where T0 : Encoding {
            return encoding.WebName;
        }
        /// <summary>
        /// Forwards to Delegate.Remove and returns its result.
        /// </summary>
        internal static Delegate RemoveDelegate<T0, T1>(T0 source, T1 value, short x, short y) where T0 : Delegate where T1 : Delegate {
            return Delegate.Remove(source, value);
        }
    }

    // Atom Response functions
    internal sealed class AtomWriter : RssWriter
    {
        public AtomWriter()
        {
            // Adds the category and link keys on top of the base list, because WriteHeader writes
            // those elements itself through WriteTagList.
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.ItemNames, "atom:category", 412, 410);
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.ItemNames, "atom:link", 227, 229);
        }
        protected internal override string GetRootName() {
            return "entry";
        }
        protected internal override string GetNamespace() {
            return "atom";
        }
        // Simple Atom Reponse
        protected internal override void WriteHeader(StreamWriter sw) {
            object item = this.GetContext().GetInputItem();
            object content = (item as RSBItem).GetAttr("atom:content");
            object title = (item as RSBItem).GetAttr("atom:title");
            // Atom reverses the RSS preference: a non-empty atom:content comes first, then
            // rss:description, then the buffer-derived value.
            bool q = content is string && !S3FileService.S3Location.StringEquals<string, string>((string) content, "", 768, 890);
            if (!q) {
                content = (item as RSBItem).GetAttr("rss:description");
            }
            q = content != null && !S3FileService.S3Location.StringEquals<string, string>((string) content, "", 616, 530);
            if (!q) {
                content = AesCounter.FormatValue<object>(this.buffer, 666, 735);
            }
            // A non-empty atom:title comes first, then rss:title, then "Untitled Item".
            q = title is string && !S3FileService.S3Location.StringEquals<string, string>(title as string, "", 466, 424);
            if (!q) {
                title = ((RSBItem) item).GetAttr("rss:title");
            }
            q = title != null && !S3FileService.S3Location.StringEquals<string, string>(title as string, "", 902, 1020);
            if (!q) {
                title = "Untitled Item";
            }
            var xsw = new TextBuffer();
            WriteElement(xsw, "title", title as string);
            WriteElement(xsw, "content", content as string);
            // Each attribute name listed here becomes a candidate XML attribute, read from keys of
            // the form prefix@name.
            this.WriteTagList((RSBItem) item, xsw, "atom:category", new string[] {"label", "scheme", "term"});
            this.WriteTagList((RSBItem) item, xsw, "atom:link", new string[] {"href", "rel",  "type", "title"});
            sw.Write(xsw.ToString());
        }
        private void WriteTagList(RSBItem xRt, TextBuffer xsw, string prefix, string[] parts) {
            int j = xRt.GetAttrCount(prefix);

            // With three links, for example, WriteTag runs for indexes 1, 2 and 3, which read keys
            // such as "atom:link#2" and "atom:link@href#2". With a count of 0 or 1, the unnumbered
            // keys are used once, so one element is still written even when nothing is stored.
            if (j > 1) {
                for (int i = 1; i <= j; i++) {
                    this.WriteTag(xRt, xsw, prefix, parts, i);
                }
            }
            else {
                this.WriteTag(xRt, xsw, prefix, parts, 0);
            }
        }
        private void WriteTag(RSBItem xRt, TextBuffer xsw, string prefix, string[] parts, int i) {
            // Drops the first five characters, which turns "atom:category" into "category" and
            // "atom:link" into "link".
            string tagName = prefix.Substring(5);
            var o = (i > 0) ? xRt.GetAttr($"{prefix}#{i}") : xRt.GetAttr(prefix);

            xsw.Append("<" + tagName);
            for (int j = 0; j < parts.Length; j++) {
                object propVal = (i > 0) ? xRt.GetAttr($"{prefix}@{parts[j]}#{i}") : xRt.GetAttr($"{prefix}@{parts[j]}");
                // An attribute is written only when its value is a non-empty string. Each one is
                // escaped and followed by a space.
                if (propVal is string && !S3FileService.S3Location.StringEquals<string, string>((string)propVal, "", 269, 375)) {
                    xsw.Append($" {parts[j]}=\"{XmlFormat.Escape((string)propVal)}\" ");
                }
            }
            xsw.Append(">");
            string text = (string)o;
            // When there is no text value, the element is written with open and close tags and
            // nothing between them.
            if (text != null) {
                xsw.Append(XmlFormat.Escape(text));
            }
            xsw.Append($"</{tagName}>");
        }
        /// <summary>
        /// Sets info.Attributes to the given value.
        /// </summary>
        internal static void SetFileAttributes<T0>(T0 info, FileAttributes attributes, char x, int y) where T0 : FileSystemInfo {
            info.Attributes = attributes;
        }
        /// <summary>
        /// Returns connection.CreateCommand().
        /// </summary>
        internal static DbCommand CreateDbCommand<T0>(T0 connection, char x, short y) where T0 : DbConnection {
            return connection.CreateCommand();
        }
    }
}
