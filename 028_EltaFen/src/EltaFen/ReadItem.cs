/*
 * Loads an item from text into an execution context's outputs, and writes the context's input item
 * back out as text, for several formats. ItemFormat.Create picks a new format object from the
 * normalized "format" input, calls Init to reset its per-read state, then attaches the context.
 * Read and Write refuse to run without that context. XmlFormat and JsonFormat read the whole
 * stream into one string and pass it to a callback-driven parser. Their callbacks gather element
 * text into a buffer and store each finished element as a context output. Writing walks the input
 * item's attributes and expands repeated ones into numbered names.
 */
using System;
using System.Net;
using MelmeTro;
using System.IO;

namespace EltaFen
{
    /// <summary>
    /// Keeps the execution context in a holder, plus fields the subclasses fill in Init: the shown
    /// XML subclass uses store, and the JSON one uses error and output.
    /// </summary>
    internal abstract class ItemFormat
    {
        /// <summary>
        /// Shared instances built without calling Init. Create does not return these: it builds a
        /// new object on every call, so parse state is never shared between calls to Create.
        /// </summary>
        public static ItemFormat Xml = new XmlFormat();
        public static ItemFormat Json = new JsonFormat();
        public static ItemFormat Atom = new AtomWriter();
        public static ItemFormat Rss = new RssWriter();
        public static ItemFormat VCard = new VCardFormat();

        /// <summary>
        /// The context is held as a plain object in D. GetContext casts it back with "as", so any
        /// value that is not an RSBContext reads as null.
        /// </summary>
        private BufferChunk.ContextHolder holder;
        internal ArgumentTable store;
        internal Exception error;
        internal TextBuffer output;
        internal string tag;

        protected ItemFormat()
        {
            holder = new BufferChunk.ContextHolder();
            // A new format has no context, so CheckContext throws until SetContext has run.
            holder.D = null;
        }

        public abstract void Read(StreamReader reader);

        public abstract void Write(StreamWriter writer);

        public abstract void Init();

        internal void SetContext(MelmeTro.RSBContext ctx)
        {
            holder.D = ctx;
        }

        internal MelmeTro.RSBContext GetContext()
        {
            return holder.D as MelmeTro.RSBContext;
        }

        /// <summary>
        /// Guard that Read and Write call first, so a format used before SetContext fails with
        /// rsb:context rather than a null reference.
        /// </summary>
        protected internal void CheckContext()
        {
            if (GetContext() == null)
            {
                throw new RSBException("rsb:context", "Cannot retrieve the execution context.");
            }
        }

        /// <summary>
        /// Rejects a null context first, because the format name itself comes from the context's
        /// inputs.
        /// </summary>
        public static ItemFormat Create(MelmeTro.RSBContext ctx)
        {
            if (ctx == null)
            {
                throw new RSBException("rsb:context", "The context cannot be null.");
            }
            string input = ctx.GetInput("format");
            input = LockHolder.NormalizeAlgorithm(input, 601, 'ȁ');
            ItemFormat reader = null;
            // The normalized value must equal one of these upper-case names exactly; anything else
            // leaves reader null and ends in the rsb:format exception.
            if (input == "XML")
            {
                reader = new XmlFormat();
            }
            else if (input == "JSON")
            {
                reader = new JsonFormat();
            }
            else if (input == "RSS")
            {
                reader = new RssWriter();
            }
            else if (input == "ATOM")
            {
                reader = new AtomWriter();
            }
            else if (input == "VCARD")
            {
                reader = new VCardFormat();
            }

            if (reader == null)
            {
                throw new RSBException("rsb:format", "Unable to read the item from the file. The format of the file is not supported.");
            }
            // Init runs before SetContext, so the object's buffers, table and error are reset
            // before any callback can use the context.
            reader.Init();
            reader.SetContext(ctx);
            return reader;
        }
    }

    /// <summary>
    /// XML reader using markup parser callbacks to translate an item into the execution context.
    /// </summary>
    internal class XmlFormat : ItemFormat, IXmlEvents
    {
        /// <summary>
        /// Pairs of a raw character and its entity. GetSpecialChar and GetUnescaped scan these
        /// pairs in this order, and GetUnescaped matches entities against the text in the same
        /// order.
        /// </summary>
        private static string[][] xmlEscapes = new string[5][] { new string[] { "<", "&lt;" }, new string[] { ">", "&gt;" }, new string[] { "\"", "&quot;" }, 
                                                                new string[] { "\'", "&apos;" }, new string[] { "&", "&amp;" } };
        /// <summary>
        /// The same five characters as the first column of xmlEscapes, so IndexOfAny in Escape
        /// stops only where GetSpecialChar has a replacement.
        /// </summary>
        private static char[] xmlSpecialChars = { (char)'<', (char)'>', (char)'"', (char)'\'', (char)'&' };
        /// <summary>
        /// Collects character data for the element now open. FireStartElement replaces it and
        /// FireEndElement sets it to null once the text is stored.
        /// </summary>
        protected internal TextBuffer buffer = null;
        internal SgmlMarkupReader parser = null;
        /// <summary>
        /// Parser callbacks cannot throw out to Read, so FireEndElement parks its exception here.
        /// Read turns it into an rsb:read error after parsing.
        /// </summary>
        private StreamBuffer.ErrorHolder errors = new StreamBuffer.ErrorHolder();

        public override void Init()
        {
            buffer = new TextBuffer();
            this.errors.Error = null;
            this.parser = null;
            // A fresh table restarts the per-element occurrence counts that give outputs their
            // "#n" suffix.
            this.store = new ArgumentTable();
        }

        /// <summary>
        /// Reads the whole stream before parsing, so the parser gets one complete document in a
        /// single H call.
        /// </summary>
        public override void Read(StreamReader reader)
        {
            CheckContext();
            parser = new SgmlMarkupReader(this, new object());
            parser.QA(false);
            parser.Qx(false);
            char[] chars = new char[1024];
            TextBuffer xmlString = new TextBuffer();
            int sz;
            try
            {
                // StreamReader.Read returns 0 at end of stream, which ends the loop.
                while ((sz = reader.Read(chars, 0, 1024)) > 0)
                {
                    xmlString.AppendChars(chars, 0, sz);
                }
            }
            catch (Exception)
            {
                // Any read failure is reported with this fixed message; the original exception is
                // not kept.
                throw new RSBException("rsb:read", "Unable to read from the file.");
            }
            parser.H(xmlString.ToString());
            // Set only if FireEndElement failed; exceptions in FireStartElement are swallowed and
            // never reach this check.
            if (errors.Error != null)
            {
                throw new RSBException("rsb:read", errors.Error.Message);
            }
            // Pushes once after the whole document, so one file yields one item however many
            // elements it holds.
            GetContext().PushItem();
        }

        public override void Write(StreamWriter writer)
        {
            CheckContext();
            RSBItem item = GetContext().GetInputItem();
            try
            {
                // The "prefix" attribute selects which attributes are written. Null or empty
                // writes all of them. A bare prefix gets ":*" appended, so "vcard" lists
                // "vcard:*".
                string prefix = item.GetAttr("prefix");
                string[] attrnames = new string[0];
                if (prefix == null || prefix == "")
                {
                    attrnames = item.ListAttrs();
                }
                else
                {
                    if (prefix.IndexOf(':') == -1)
                    {
                        prefix = string.Concat(prefix, ":*");
                    }
                    attrnames = item.ListAttrs(prefix);
                }
                // Elements collect in body and are written only after the root start tag and
                // WriteHeader, which keeps the header ahead of them.
                TextBuffer body = new TextBuffer();
                buffer.Append("<table>");
                for (int i = 0; i < attrnames.Length; i++)
                {
                    string name = attrnames[i];
                    string value = "";
                    buffer.Append("<tr>");
                    // A repeated attribute is written once per value under numbered names. A count
                    // of 3 for "tel" gives "tel#1", "tel#2" and "tel#3".
                    int num = item.GetAttrCount(name);
                    if (num > 1)
                    {
                        for (int j = 0; j < num; j++)
                        {
                            string tempname = string.Concat(name, "#", j + 1);
                            value = item.GetAttr(tempname);
                            WriteElement(body, tempname, value);
                        }
                    }
                    else
                    {
                        value = item.GetAttr(name);
                        WriteElement(body, name, value);
                    }
                    buffer.Append("</tr>");
                }
                buffer.Append("</table>");
                // GetRootName is read for both tags, so a subclass override sets both ends of the
                // document.
                writer.Write(string.Concat("<", GetRootName(), ">"));
                WriteHeader(writer);
                writer.Write(body.ToString());
                writer.Write("</" + GetRootName() + ">");
            }
            catch (Exception)
            {
                // Any failure while building or writing replaces the original exception with
                // rsb:write.
                throw new RSBException("rsb:write", "Unable to write to file.");
            }
        }

        /// <summary>
        /// Hook for subclasses to write content between the root start tag and the elements; the
        /// default writes nothing.
        /// </summary>
        protected internal virtual void WriteHeader(StreamWriter writer)
        {
        }

        /// <summary>
        /// Default skips nothing, so WriteElement writes every listed attribute as an element.
        /// </summary>
        protected internal virtual Boolean IsSkipped(string name) 
        {
            Boolean yes = false;
            return yes;
        }

        /// <summary>
        /// Default namespace is empty; WriteElement strips "namespace:" from element names only
        /// when this returns a prefix that matches.
        /// </summary>
        protected internal virtual string GetNamespace() 
        {
            object value = "";
            return (string)value;
        }

        protected internal virtual string GetRootName()
        {
            return "rsb:item";
        }

        /// <summary>
        /// IsSkipped receives the raw attribute name, before the name is rewritten.
        /// </summary>
        protected internal virtual void WriteElement(TextBuffer body, string name, string value)
        {
            buffer.Append(string.Concat("<td>", name, "</td>"));
            buffer.Append(string.Concat("<td>", value, "</td>"));
            if (!IsSkipped(name))
            {
                // Derives the element name: "tel@type#2" becomes "tel_type#2", and cutting at '#'
                // leaves "tel_type".
                name = name.Replace('@', '_');
                int pos = name.IndexOf('#');
                if (pos > -1)
                {
                    name = ByteConverter.SubstringRange(name, 0, pos);
                }
                if (CertificateCodec2.StartsWithText(name, string.Concat(GetNamespace(), ":"), 963, 973))
                {
                    name = ByteConverter.SubstringFrom(name, GetNamespace().Length + 1);
                }
                body.Append(string.Concat("<", name, ">"));
                // Only the value is escaped; the derived element name is written as it stands.
                body.Append(Escape(value));
                body.Append(string.Concat("</", name, ">"));
            }
        }

        /// <summary>
        /// Returns null for null. Returns the same string, with no copy, when no special character
        /// occurs. Otherwise copies each run between special characters and appends its entity.
        /// "a&lt;b" finds '&lt;' at 1, appends "a" and "&amp;lt;", then the tail "b".
        /// </summary>
        protected internal static string Escape(string value)
        {
            if (value == null)
            {
               return null;
            }
            TextBuffer escapedValue = null;
            // Holds the string length, used to copy the tail once no special character remains.
            int lastPos = value.Length;
            int i = 0;
            while (true)
            {
                int pos = value.IndexOfAny(xmlSpecialChars, i);
                if (pos == -1)
                {
                    if (escapedValue == null)
                    {
                        return value;
                    }
                    escapedValue.AppendChars(value.ToCharArray(), i, lastPos - i);
                    return escapedValue.ToString();
                }
                else
                {
                    if (escapedValue == null)
                    {
                        escapedValue = new TextBuffer();
                    }
                    escapedValue.AppendChars(value.ToCharArray(), i, pos - i);
                    escapedValue.Append(GetSpecialChar(value[pos]));
                    i = pos + 1;
                }
            }
        }

        /// <summary>
        /// Decodes in one pass: text before each '&amp;' is copied, and GetUnescaped returns the
        /// decoded character and moves i past the entity. "x&amp;amp;lt;" becomes "x&amp;lt;",
        /// because the decoded '&amp;' is not scanned again.
        /// </summary>
        protected internal static string Unescape(string value)
        {
            if (value == null)
            {
                return null;
            }
            TextBuffer escapedValue = null;
            int lastPos = value.Length;
            int i = 0;
            while (true)
            {
                int pos = value.IndexOf('&', i);
                if (pos == -1)
                {
                    if (escapedValue == null)
                    {
                        return value;
                    }
                    escapedValue.AppendChars(value.ToCharArray(), i, lastPos - i);
                    return escapedValue.ToString();
                }
                else
                {
                    if (escapedValue == null)
                    {
                        escapedValue = new TextBuffer();
                    }
                    escapedValue.AppendChars(value.ToCharArray(), i, pos - i);
                    // GetUnescaped always moves i past pos, at least by one, so the loop cannot
                    // stall on the same '&'.
                    escapedValue.Append(GetUnescaped(value, pos, out i));
                }
            }
        }

        /// <summary>
        /// Linear search over the five pairs; a character not in the table comes back unchanged.
        /// </summary>
        private static string GetSpecialChar(char c)
        {
            int n = xmlEscapes.Length;
            for (int i = 0; i < n; i++)
            {
                string specchar = xmlEscapes[i][0];
                string escape = xmlEscapes[i][1];
                if (specchar[0] == c)
                {
                    return escape;
                }
            }
            return c.ToString();
        }

        /// <summary>
        /// Tries each entity at startpos. A match sets pos just past it and returns the raw
        /// character. With no match, such as "&amp;copy;", it returns '&amp;' alone and the rest is
        /// copied as plain text.
        /// </summary>
        private static string GetUnescaped(string value, int startpos, out int pos)
        {
            // Characters left from startpos. Entities longer than this are skipped, so the Compare
            // never reads past the end.
            int lastPos = value.Length - startpos;
            int n = xmlEscapes.Length;
            for (int i = 0; i < n; i++)
            {
                string specchar = xmlEscapes[i][0];
                string escape = xmlEscapes[i][1];
                int len = escape.Length;
                if (len > lastPos || string.Compare(escape, 0, value, startpos, len, StringComparison.Ordinal) != 0)
                {
                    continue;
                }
                pos = (startpos + escape.Length);
                return specchar;
            }
            pos = startpos + 1;
            char ch = value[startpos];
            return ch.ToString();
        }

        //Implementation of the IXmlEvents interface for the markup parser
        public void FireCharacters(string value)
        {
            this.buffer.Append(value);
        }

        public void FireComment(string value)
        {
        }

        /// <summary>
        /// Uses the count FireStartElement stored for this name, so the second &lt;tel&gt; sets
        /// output "tel#2" to its unescaped text.
        /// </summary>
        public void FireEndElement(string uri, string name, string qualifiedName, Boolean isEmpty)
        {
            RSBContext ctx = GetContext();
            try
            {
                int num = ((int)store.X(name));
                if (this.buffer != null)
                {
                    ctx.SetOutput(string.Concat(name, "#", num), Unescape(buffer.ToString()));
                }
                // Cleared after storing, so text is kept only for an element that has just been
                // opened.
                this.buffer = null;
            }
            catch (Exception ex)
            {
                errors.Error = ex;
            }

        }
        public void FireEndPrefixMapping(string prefix)
        {
        }
        public void FireError(int level, string msg)
        {
        }
        public void FireEvalEntity(string name, string[] pub)
        {
        }
        public void FireIgnorableWhitespace(string value)
        {
        }
        public void FireMeta(string value)
        {
        }
        public void FirePI(string value)
        {
        }

        public void FireSpecialSection(string type, string value)
        {
        }

        /// <summary>
        /// Every element starts a new text buffer, so a nested element's text replaces what its
        /// parent had gathered up to that point.
        /// </summary>
        public void FireStartElement(string uri, string name, string qualifiedName, Boolean isEmpty)
        {
            RSBContext ctx = GetContext();
            buffer = new TextBuffer();
            try
            {
                // Only when ObjectStack.ToLowerText of the name equals "StartTag" are all
                // attributes of the output item cleared; such an element is not counted.
                if (ObjectStack.ToLowerText(name, 184, 133) == "StartTag")
                {
                    ctx.GetOutputItem().ClearAttrs("*");
                }
                else
                {
                    int num = 1;
                    // First sighting stores 1. Later ones remove the entry and re-add it with
                    // count + 1, so three <tel> elements leave 3 in the table.
                    if (!store.ContainsKey(name))
                    {
                        store.p(name, 1);
                    }
                    else
                    {
                        num = ((int)store.X(name)) + 1;
                        store.J(name);
                        store.p(name, num);
                    }
                    ObjectList attrs = (ObjectList)parser.u();
                    if (attrs.t() > 0)
                    {
                        for (int i = 0; i < attrs.t(); i++)
                        {
                            Cookie attr = (Cookie)attrs.G(i);
                            // Attributes become outputs named element_attribute#n. type="WORK" on
                            // the second <tel> sets "tel_type#2" to "WORK".
                            string tempname = string.Concat(name, "_", attr.GetName(), "#", num);
                            ctx.SetOutput(tempname, attr.GetValue());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void FireStartPrefixMapping(string prefix, string uri)
        {
        }
    }

    /// <summary>
    /// Receives JsonDomReader callbacks. Each key's text is gathered in output and stored under the
    /// bare key name, and the item is pushed when the "json" root element closes.
    /// </summary>
    internal sealed class JsonFormat : ItemFormat, IJsonEvents
    {
        private static string RootTag = "json";
        private static string Empty = "";

        public JsonFormat()
        {
            this.error = null;
        }

        public override void Init()
        {
            this.error = null;
            this.output = new TextBuffer();
        }

        /// <summary>
        /// Unlike XmlFormat.Read this does not push the item itself; EndElement pushes it when the
        /// root key closes.
        /// </summary>
        public override void Read(StreamReader reader)
        {
            CheckContext();
            JsonDomReader json = new JsonDomReader(this, new object());
            json.SetSkipRecording(false);
            json.EnableBuffer(false);
            char[] buffer = new char[1024];
            TextBuffer jsonString = new TextBuffer();
            int sz;
            try
            {
                while ((sz = reader.Read(buffer, 0, 1024)) > 0)
                {
                    jsonString.AppendChars(buffer, 0, sz);
                }
            }
            catch (Exception)
            {
                throw new RSBException("rsb:read", "Unable to read from the file.");
            }
            json.AppendText(jsonString.ToString());
            // Holds the first failure from Characters, EndElement or Fail, and rethrows it after
            // the whole text is parsed.
            if (error != null)
            {
                throw new RSBException("rsb:read", error.Message);
            }
        }

        /// <summary>
        /// Uses the same attribute selection as XmlFormat.Write and writes one flat object of
        /// string values. Attribute "a" plus a twice-repeated "b" gives
        /// {"a":"1","b#1":"x","b#2":"y"}.
        /// </summary>
        public override void Write(StreamWriter writer)
        {
            CheckContext();
            RSBItem item = GetContext().GetInputItem();
            try
            {
                writer.Write("{");
                string prefix = item.GetAttr("prefix");
                string[] attrnames = new string[0];
                if (prefix == null || prefix == "")
                {
                    attrnames = item.ListAttrs();
                }
                else
                {
                    if (prefix.IndexOf(':') == -1)
                    {
                        prefix = string.Concat(prefix, ":*");
                    }
                    attrnames = item.ListAttrs(prefix);
                }
                for (int i = 0; i < attrnames.Length; i++)
                {
                    string name = attrnames[i];
                    string value = "";
                    if (i > 0)
                    {
                        writer.Write(",");
                    }
                    int num = item.GetAttrCount(name);
                    if (num > 1)
                    {
                        for (int j = 0; j < num; j++)
                        {
                            if (j > 0)
                            {
                                writer.Write(",");
                            }
                            string tempname = string.Concat(name, "#", j + 1);
                            value = item.GetAttr(tempname);
                            AppendTag(writer, tempname, value);
                        }
                    }
                    else
                    {
                        value = item.GetAttr(name);
                        AppendTag(writer, name, value);
                    }
                }
                writer.Write("}");
            }
            catch (Exception)
            {
                throw new RSBException("rsb:write", "Unable to write to file.");
            }
        }

        private static void AppendTag(StreamWriter writer, string name, string value)
        {
            writer.Write('\"');
            writer.Write(Param(name));
            writer.Write('\"');
            writer.Write(":");
            writer.Write('\"');
            writer.Write(Param(value));
            writer.Write('\"');
        }

        private static string Param(string value)
        {
            if (value == null || value == "")
            {
                return Empty;
            }
            TextBuffer s = null;
            int begPos = 0; //Starting position of remainder of string to be copied.
            int charCount = 0; //Number of characters to be copied.
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // This test covers every character that has a switch case below except default, so
                // s is always created before those cases append to it.
                if (c < ' ' || c == '"' || c == '\'' || c == '>' || c == '<' || c == '\\')
                {
                    if (s == null)
                    {
                        s = new TextBuffer();
                    }
                    if (charCount > 0)
                    {
                        s.AppendChars(value.ToCharArray(), begPos, charCount);
                    }
                    begPos = i + 1;
                    charCount = 0;
                }
                switch (c)
                {
                    case '\b':
                        s.Append("\\b");
                        break;
                    case '\t':
                        s.Append("\\t");
                        break;
                    case '\n':
                        s.Append("\\n");
                        break;
                    case '\f':
                        s.Append("\\f");
                        break;
                    case '\r':
                        s.Append("\\r");
                        break;
                    case '"':
                        s.Append(@"\");
                        s.Append(c);
                        break;
                    case '\'':
                    case '<':
                    case '>':
                        escape(s, c);
                        break;
                    case '\\':
                        s.Append(@"\\");
                        break;
                    default:
                        if (c < ' ')
                        {
                            escape(s, c);
                        }
                        else
                        {
                            charCount++;
                        }
                        break;
                }
            }
            // No character needed escaping, so the original string is returned without a copy.
            if (s == null)
            {
                return value;
            }
            
            //Add on the remainder of the string if there is any left over to copy.
            if (charCount > 0)
            {
                s.AppendChars(value.ToCharArray(), begPos, charCount);
            }

            return s.ToString();
        }

        /// <summary>
        /// Decodes backslash escapes after cutting the value with SubstringRange(1, Length - 1).
        /// flag marks a pending backslash, so "\\\\" gives one backslash and "\\n" a newline.
        /// </summary>
        private static string UnParam(string value)
        {
            TextBuffer valueBuf = new TextBuffer();
            value = ByteConverter.SubstringRange(value, 1, value.Length - 1);
            bool flag = false;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\')
                {
                    if (flag)
                    {
                        valueBuf.Append("\\");
                        flag = false;
                    }
                    else
                    {
                        flag = true;
                    }
                }
                else if (flag)
                {
                    switch (c)
                    {
                        case '"':
                        case '\'':
                        case '/':
                            valueBuf.Append(c);
                            break;
                        case 'b':
                            valueBuf.Append((char)8);
                            break;
                        case 'f':
                            valueBuf.Append((char)12);
                            break;
                        case 'n':
                            valueBuf.Append((char)10);
                            break;
                        case 'r':
                            valueBuf.Append((char)13);
                            break;
                        case 't':
                            valueBuf.Append((char)9);
                            break;
                        case 'u':
                            if (i + 4 >= value.Length)
                            {
                                throw new RSBException("rsb:read", "Bad escape character.");
                            }
                            string hex = ByteConverter.SubstringRange(value, i + 1, i + 5);
                            valueBuf.Append((char)int.Parse(hex, System.Globalization.NumberStyles.HexNumber,
                                                                MelmeTro.FeedOps.Sql.GetCulture(440, 489)));
                            i += 4;
                            break;
                        // Any other escape letter throws. The exception reaches EndElement, which
                        // stores it for Read.
                        default:
                            throw new RSBException("rsb:read", "Bad escape character.");
                    }
                    flag = false;
                }
                else
                {
                    valueBuf.Append(c);
                }

            }

            return valueBuf.ToString();
        }

        private static void escape(TextBuffer writer, char ch)
        {
            writer.Append(@"\u");
            writer.Append(string.Format("{0:x4}", (int)ch));
        }

        public void Characters(string value)
        {
            try
            {
                output.Append(value);
            }
            catch (Exception ex)
            {
                error = ex;
            }
        }

        /// <summary>
        /// Closing the "json" root pushes the item. Any other key stores its decoded text under the
        /// key with no "#n" suffix, so a repeated key overwrites the earlier value.
        /// </summary>
        public void EndElement(string key)
        {
            RSBContext ctx = GetContext();
            try
            {
                if (ObjectStack.ToLowerText(key, 944, 909) == RootTag)
                {
                    ctx.PushItem();
                }
                else
                {
                    ctx.SetOutput(key, UnParam(output.ToString()));
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
        }

        /// <summary>
        /// Parser errors become an rsb:read exception with "code:message" text, which Read throws
        /// after parsing.
        /// </summary>
        public void Fail(int code, String message)
        {
            error = new RSBException("rsb:read", string.Concat(code, ":", message));
        }

        public void Comment(string value)
        {
        }

        public void StartElement(string key)
        {
            RSBContext ctx = GetContext();
            // Each key starts a new text buffer, so EndElement stores only text gathered since the
            // last StartElement.
            output = new TextBuffer();
            try
            {
                if (ObjectStack.ToLowerText(key, 63, 2) == "StartTag")
                {
                    ctx.GetOutputItem().ClearAttrs("*");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
