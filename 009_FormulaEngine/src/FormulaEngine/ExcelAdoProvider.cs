/*
 * Reads and writes the package parts of an Open XML spreadsheet. RelationshipsPart and
 * ContentTypesPart hand their text to an EXMLp parser tag by tag. Its EmptyElement callback keeps
 * the root element and each child entry along with the text captured for it. ToXml rebuilds the
 * part from the root's captured text and each entry's own XML. StylesPart reads number formats and
 * the cell formats that follow cellXfs into an indexed list, and NumberFormat.IsDateFormat judges
 * whether a format holds dates. XmlBuilder writes the rebuilt text, ConnectionString splits a
 * key=value setting, and FeatureFlags holds flags that default to false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MelmeTro;
using System.Xml;

namespace FormulaEngine
{
    /// <summary>
    /// Holds relationships keyed by Id; entries read by LoadXml keep their captured text, so ToXml
    /// writes them back as they were read.
    /// </summary>
    internal sealed class RelationshipsPart : nsoftware.BribeNex.IEXMLpEvents, IWritablePart, IPartBase
    {
        /// <summary>
        /// Built with this class as its event target, so the parser's callbacks run the handler
        /// methods below.
        /// </summary>
        private nsoftware.BribeNex.EXMLp parser = null;
        /// <summary>
        /// Replaced on each LoadXml; EmptyElement calls reader.TakeOutput, so the callbacks depend
        /// on a load being under way.
        /// </summary>
        private TagReader reader;
        /// <summary>
        /// Stays null until loading meets a Relationships element; ToXml reads its name and value.
        /// </summary>
        private ElementNode root;

        public static String WorksheetRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet";
        public static String SharedStringsRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings";
        public static String StylesRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles";
        /// <summary>
        /// GetById, FindByTarget and ToXml all read this table, and Add and loading both store into
        /// it through Exchange.
        /// </summary>
        private GenericTable<string, Relationship> relationships = new GenericTable<string, Relationship>();

        public RelationshipsPart()
        {
            parser = new nsoftware.BribeNex.EXMLp(this);
            // Reset runs here so the parser options are set and the table is empty before the
            // first LoadXml.
            Reset();
        }

        /// <summary>
        /// Sets the parser options again, including the CacheContent=false option, and empties the
        /// table; root and reader are left as they are.
        /// </summary>
        public void Reset()
        {
            parser.If();
            parser.J("CacheContent=false");
            parser.s(false);
            relationships.Clear();
        }

        public Relationship GetById(string id)
        {
            Relationship i = relationships.Lookup(id);
            return i;
        }

        /// <summary>
        /// Compares the argument with each entry's Type, not its Target, and returns the first
        /// match in the table's value order, or null when none matches.
        /// </summary>
        public Relationship FindByTarget(string type)
        {
            ICollection values = relationships.Values;
            for (IEnumerator e = values.GetEnumerator(); e.MoveNext(); )
            {
                object item = e.Current;
                if (type.Equals(((Relationship)item).Type))
                    return (Relationship)item;
            }
            return null;
        }

        public void Add(Relationship rel)
        {
            relationships.Exchange(rel.Id, rel);
        }

        public string NextId()
        {
            // Numbers from the entry count, so with three relationships this returns "rId4".
            string id = "rId" + (relationships.CountEntries() + 1);
            return id;
        }

        public void LoadXml(string text)
        {
            reader = new TagReader(text);
            // Each tag read is passed to parser.F until the reader is exhausted; all the work is
            // done in the callbacks.
            for (; reader.HasMore(); parser.F(reader.ReadTag()))
                ;
        }

        public string ToXml()
        {
            // This constructor only pushes the root name and writes no opening tag, so any opening
            // text comes from root.Value; EndElement later pops the name and writes the closing
            // tag.
            XmlBuilder k = new XmlBuilder(root.Name);
            k.WriteRaw(root.Value);
            foreach (object item in relationships.Values)
                k.WriteRaw(((Relationship)item).ToXml());
            k.EndElement();
            string xml = k.ToString();
            return xml;
        }

        /// <summary>
        /// Of the parser callbacks only EmptyElement does anything; every other event is ignored.
        /// </summary>
        public void ReceiveBinary(byte[] data)
        {
        }

        public void Notify(string message)
        {
        }

        public void StartElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
        }

        public void EndElement(string elementName)
        {
        }

        public void Error(int code, string description)
        {
        }

        public void ElementAttributes(string elementName, string[] attributes)
        {
        }

        public void Comment(string text)
        {
        }

        public void Text(string text)
        {
        }

        public void XmlDeclaration(string text)
        {
        }

        public void ProcessingInstruction(string target, string data)
        {
        }

        public void EmptyElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
            if (elementName.Equals("Relationships"))
            {
                // The root keeps the captured text so ToXml can write it back ahead of the
                // entries.
                root = ElementNode.CreateWithValue(elementName, reader.TakeOutput());
            }
            else if (elementName.Equals("Relationship"))
            {
                String id = parser.Y("Id");
                String type = parser.Y("Type");
                String target = parser.Y("Target");
                // Captured text goes in as CachedXml, so ToXml returns this element as read
                // instead of building it again.
                String xml = reader.TakeOutput();
                relationships.Exchange(id, Relationship.Create(id, type, target, xml));
            }
        }

        public void EntityReference(string name, string value)
        {
        }
    }

    /// <summary>
    /// One relationship entry; ToXml builds the element from the fields only when CachedXml is
    /// null.
    /// </summary>
    internal sealed class Relationship : IPartBase
    {
        private static String ElementTag = "Relationship";
        private static String IdAttr = "Id";
        private static String TypeAttr = "Type";
        private static String TargetAttr = "Target";
        public string Id;
        public string Type;
        public string Target;
        public string CachedXml;

        public static Relationship Create(String id, String type, String target, String xml)
        {
            Relationship rel = new Relationship();
            rel.Id = id;
            rel.Target = target;
            rel.Type = type;
            rel.CachedXml = xml;
            Relationship l = rel;
            return l;
        }

        public String ToXml()
        {
            if (this.CachedXml != null)
            {
                string hr = this.CachedXml;
                return hr;
            }
            // With Id "rId1" this writes text starting <Relationship Id="rId1" , since each
            // WriteAttribute adds a space before and after.
            XmlBuilder k = new XmlBuilder();
            k.StartElement(ElementTag);
            k.WriteAttribute(IdAttr, Id);
            k.WriteAttribute(TypeAttr, Type);
            k.WriteAttribute(TargetAttr, this.Target);
            k.EndEmpty();
            string hc = k.ToString();
            return hc;
        }
    }

    /// <summary>
    /// Same loading and writing pattern as RelationshipsPart, except that it keeps an ordered list
    /// of Default and Override entries.
    /// </summary>
    internal sealed class ContentTypesPart : nsoftware.BribeNex.IEXMLpEvents, IWritablePart, IPartBase
    {
        private nsoftware.BribeNex.EXMLp parser = null;
        private TagReader reader;
        private ElementNode root = null;
        /// <summary>
        /// Loaded and added entries share this list and are written in the order they entered it.
        /// </summary>
        private ListWrapper<ContentTypeEntry> entries = new ListWrapper<ContentTypeEntry>();

        public ContentTypesPart()
        {
            parser = new nsoftware.BribeNex.EXMLp(this);
            Reset();
        }

        public void Reset()
        {
            parser.If();
            // Unlike RelationshipsPart, this part sets the CacheContent=true option.
            parser.J("CacheContent=true");
            parser.s(false);
            this.entries.Clear();
        }

        public void Add(ContentTypeEntry entry)
        {
            this.entries.Add(entry);
        }

        public void LoadXml(string text)
        {
            reader = new TagReader(text);
            for (; reader.HasMore(); parser.F(reader.ReadTag()))
                ;
        }

        public string ToXml()
        {
            // The root name is fixed as "Types" here rather than taken from root; as in
            // RelationshipsPart, the opening text comes from root.Value.
            XmlBuilder k = new XmlBuilder("Types");
            k.WriteRaw(root.Value);
            using (ListWrapperEnumerator<ContentTypeEntry> e = entries.CreateEnumerator())
            {
                while (e.MoveNext())
                {
                    ContentTypeEntry entry = e.Current;
                    k.WriteRaw(entry.ToXml());
                }
            }
            k.EndElement();
            string xml = k.ToString();
            return xml;
        }

        public void ReceiveBinary(byte[] data)
        {
        }

        public void Notify(string message)
        {
        }

        public void EndElement(string elementName)
        {
        }

        public void Error(int code, string description)
        {
        }

        public void ElementAttributes(string elementName, string[] attributes)
        {
        }

        public void Comment(string text)
        {
        }

        public void Text(string text)
        {
        }

        public void XmlDeclaration(string text)
        {
        }

        public void ProcessingInstruction(string target, string data)
        {
        }

        public void StartElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
        }

        public void EmptyElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
            if (elementName.Equals("Types"))
            {
                root = ElementNode.CreateWithValue(elementName, reader.TakeOutput());
            }
            else if (elementName.Equals("Default"))
            {
                // Default entries store Extension and ContentType with the captured text.
                this.entries.Add(ContentTypeEntry.CreateDefault(parser.Y("Extension"), parser.Y("ContentType"), reader.TakeOutput()));
            }
            else if (elementName.Equals("Override"))
            {
                // Override entries store PartName and ContentType with the captured text.
                this.entries.Add(ContentTypeEntry.CreateOverride(parser.Y("PartName"), parser.Y("ContentType"), reader.TakeOutput()));
            }
        }

        public void EntityReference(string name, string value)
        {
        }
    }

    /// <summary>
    /// Base for content-type entries, made only through the two factories, which set ContentType
    /// and CachedXml on the subclass.
    /// </summary>
    internal abstract class ContentTypeEntry : IPartBase
    {
        public static String SharedStringsType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml";
        public static String WorksheetType = "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml";
        public static String StylesType = "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml";
        public string ContentType;
        protected internal string CachedXml;

        protected ContentTypeEntry()
        {
        }

        public static ContentTypeEntry CreateOverride(String partName, String contentType, String xml)
        {
            OverrideContentType entry = new OverrideContentType();
            entry.ContentType = contentType;
            entry.PartName = partName;
            entry.CachedXml = xml;
            ContentTypeEntry l = entry;
            return l;
        }

        public static ContentTypeEntry CreateDefault(String extension, String contentType, String xml)
        {
            DefaultContentType entry = new DefaultContentType();
            entry.Extension = extension;
            entry.ContentType = contentType;
            entry.CachedXml = xml;
            ContentTypeEntry l = entry;
            return l;
        }

        /// <summary>
        /// Returns CachedXml as it is, which is null when an entry was created without text.
        /// </summary>
        public virtual String ToXml()
        {
            string hr = CachedXml;
            return hr;
        }
    }

    /// <summary>
    /// Doesn't override ToXml, so it writes only its cached text and Extension never appears in the
    /// output.
    /// </summary>
    internal sealed class DefaultContentType : ContentTypeEntry, IPartBase
    {
        public string Extension;
    }

    internal sealed class OverrideContentType : ContentTypeEntry, IPartBase
    {
        private static String ElementTag = "Override";
        private static String PartNameAttr = "PartName";
        private static String ContentTypeAttr = "ContentType";
        public string PartName;

        /// <summary>
        /// Builds an Override element from PartName and ContentType only when nothing was cached.
        /// </summary>
        public override String ToXml()
        {
            if (this.CachedXml != null)
            {
                string hr = this.CachedXml;
                return hr;
            }

            XmlBuilder k = new XmlBuilder();
            k.StartElement(ElementTag);
            k.WriteAttribute(PartNameAttr, this.PartName);
            k.WriteAttribute(ContentTypeAttr, ContentType);
            k.EndEmpty();
            string hc = k.ToString();
            return hc;
        }
    }

    /// <summary>
    /// Parses the whole styles text in one call and records numFmt entries plus the xf entries seen
    /// after cellXfs.
    /// </summary>
    internal sealed class StylesPart : nsoftware.BribeNex.IEXMLpEvents, IWritablePart
    {
        private nsoftware.BribeNex.EXMLp parser = null;
        /// <summary>
        /// Keyed by format id; entries come from numFmt elements and from ids that xf elements
        /// mention without a matching numFmt.
        /// </summary>
        private GenericTable<int, NumberFormat> formats = new GenericTable<int, NumberFormat>();
        /// <summary>
        /// The position in this list is the index that GetCellFormat takes.
        /// </summary>
        private ListWrapper<CellFormat> cellFormats = new ListWrapper<CellFormat>();
        private bool inCellXfs = false;

        public StylesPart()
        {
            parser = new nsoftware.BribeNex.EXMLp(this);
            Reset();
        }

        /// <summary>
        /// Returns null when n is past the end, so with three formats n = 3 gives null.
        /// </summary>
        public CellFormat GetCellFormat(int n)
        {

            if (n < cellFormats.GetCount())
                return cellFormats.ElementAt(n);
            else
                return null;
        }

        public void Reset()
        {
            parser.If();
            parser.s(false);
            formats.Clear();
            cellFormats.Clear();
            inCellXfs = false;
        }

        public void LoadXml(string text)
        {
            // The whole text goes in one call, with no TagReader as the other parts use.
            parser.F(text);
        }

        public void ReceiveBinary(byte[] data)
        {
        }

        public void Notify(string message)
        {
        }

        public void StartElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
        }

        public void EndElement(string elementName)
        {
        }

        public void Error(int code, string description)
        {
        }

        public void ElementAttributes(string elementName, string[] attributes)
        {
        }

        public void Comment(string text)
        {
        }

        public void Text(string text)
        {
        }

        public void XmlDeclaration(string text)
        {
        }

        public void ProcessingInstruction(string target, string data)
        {
        }

        public void EmptyElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
            if (elementName.Equals("numFmt"))
            {
                // int.Parse throws a FormatException out of this callback when the value isn't an
                // integer.
                int formatId = int.Parse(parser.Y("numFmtId"));
                string formatCode = parser.Y("formatCode");
                formats.Exchange(formatId, NumberFormat.Create(formatId, formatCode));
            }
            else if (elementName.Equals("cellXfs"))
            {
                // Only xf entries seen after this flag is set count as cell formats, so any xf
                // elsewhere before it is skipped; the flag is cleared only by Reset.
                inCellXfs = true;
            }
            else if (elementName.Equals("xf") && inCellXfs)
            {
                int numFmtId = int.Parse(parser.Y("numFmtId"));
                bool apply = false;
                // A null or empty value, or any exception from GetAsBool, leaves apply false;
                // e.Length sits inside the try, so null is caught too.
                String e = parser.Y("applyNumberFormat");
                try
                {
                    if (e.Length > 0)
                        apply = DortaRo.GetAsBool(e);
                }
                catch (System.Exception)
                {
                }
                // Ids with no numFmt get a format with a null code, stored so that later xf
                // elements with the same id share it.
                NumberFormat format = formats.Lookup(numFmtId);
                if (format == null)
                {
                    format = NumberFormat.Create(numFmtId, null);
                    formats.Exchange(numFmtId, format);
                }

                cellFormats.Add(CellFormat.Create(format, apply));
            }
        }

        public void EntityReference(string name, string value)
        {
        }
    }

    internal sealed class NumberFormat
    {
        public static NumberFormat Create(int formatId, String formatCode)
        {
            NumberFormat k = new NumberFormat();
            k.FormatId = formatId;
            k.FormatCode = formatCode;
            NumberFormat l = k;
            return l;
        }

        public String FormatCode;
        public int FormatId;

        /// <summary>
        /// Tests in order: ids 27–36 and 50–58 give true; ids from 164 up are judged by their code
        /// text; otherwise only 14–22 and 45–47 give true. So 30 is true, 170 with "0.00" is false,
        /// 170 with "yyyy" is true, and 0 is false.
        /// </summary>
        public bool IsDateFormat()
        {
            if ((FormatId >= 27 && FormatId <= 36) || (FormatId >= 50 && FormatId <= 58))
            {
                return true;
            }
            if (FormatId >= 164)
            {
                // The letter test is case-sensitive except for y and Y, so a code containing only
                // uppercase M, D, H or S gives false.
                return (FormatCode.Contains("m") || FormatCode.Contains("d") || FormatCode.Contains("y") || FormatCode.Contains("h") || FormatCode.Contains("s") || FormatCode.Contains("Y"));
            }
            return (FormatId >= 14 && FormatId <= 22 || FormatId >= 45 && FormatId <= 47);
        }
    }

    /// <summary>
    /// Pairs a number format with the applyNumberFormat flag read from an xf element.
    /// </summary>
    internal sealed class CellFormat
    {
        public static CellFormat Create(NumberFormat format, bool applyNumberFormat)
        {
            CellFormat k = new CellFormat();
            k.NumberFormat = format;
            k.ApplyNumberFormat = applyNumberFormat;
            return k;
        }

        public NumberFormat NumberFormat;
        public bool ApplyNumberFormat;
    }

    /// <summary>
    /// Appends text to a buffer and keeps a stack of open element names; a start tag stays open
    /// until something else is written, so attributes can still be added to it.
    /// </summary>
    internal sealed class XmlBuilder
    {
        private TextBuilder output = new TextBuilder();
        private TypedStack<string> openElements = new TypedStack<string>();
        /// <summary>
        /// 1 while a start tag lacks its closing "&gt;", otherwise 0.
        /// </summary>
        private int state = 0;

        public XmlBuilder()
        {
        }

        public XmlBuilder(string rootName)
        {
            openElements.Push(rootName);
        }

        public void StartElement(string name)
        {
            // Closes any pending start tag before this one begins, so nested StartElement calls
            // produce well-formed opening tags.
            this.CloseStartTag();
            openElements.Push(name);
            output.Append("<");
            output.Append(name);
            state = 1;
        }

        /// <summary>
        /// Appends  name="value"  with a space on both sides; the value comes from Quote.
        /// </summary>
        public void WriteAttribute(string name, string value)
        {
            output.Append(" ");
            output.Append(name);
            output.Append("=");
            output.Append(this.Quote(value));
            output.Append(" ");
        }

        /// <summary>
        /// Writes "/&gt;" and sets state to 0, so a following CloseStartTag adds no extra "&gt;".
        /// </summary>
        public void EndEmpty()
        {
            if (openElements.GetCount() > 0)
            {
                openElements.Pop();
            }

            output.Append("/>");
            state = 0;
        }

        /// <summary>
        /// Closes any pending start tag, then writes the close tag for the most recently pushed
        /// name; when the stack is empty, no close tag is written.
        /// </summary>
        public void EndElement()
        {
            this.CloseStartTag();
            if (openElements.GetCount() > 0)
            {
                output.Append("</" + openElements.Pop() + ">");
            }
        }

        public void WriteRaw(string val)
        {
            this.CloseStartTag();
            output.Append(val);
        }

        private void CloseStartTag()
        {
            if (state == 1)
            {
                output.Append(">");
            }

            state = 0;
        }

        private String Quote(string val)
        {
            string bi = "\"" + val + "\"";
            return bi;
        }

        public override String ToString()
        {
            string hq = output.Text();
            return hq;
        }
    }

    /// <summary>
    /// Splits config at its first "=": "ReadOnly=True" gives name "readonly" and val "True".
    /// Without "=", name keeps config's original case and val stays null.
    /// </summary>
    internal sealed class ConnectionString
    {
        public ConnectionString(string config)
        {
            if (config == null)
            {
                throw new FormulaException(RecalcEngine.OpError, "Config cannot be null.");
            }

            int index = -1;
            name = config;
            if ((index = config.IndexOf("=")) > -1)
            {
                name = TextHelper.Slice(config, 0, index).ToLower();
                this.val = TextHelper.Tail(config, index + 1);
            }
        }

        private string name;
        private string val;

        /// <summary>
        /// Null gives false; otherwise name is compared with key lowercased.
        /// </summary>
        public bool MatchesKey(String key)
        {
            if (key == null)
            {
                return false;
            }

            return this.name.Equals(key.ToLower());
        }

        /// <summary>
        /// Null or empty val gives false, and any exception from GetAsBool is swallowed, leaving
        /// false.
        /// </summary>
        public bool GetBoolValue()
        {

            bool retval = false;
            try
            {
                if ((this.val != null) && (this.val.Length > 0))
                {
                    retval = DortaRo.GetAsBool(this.val);
                }
            }
            catch (System.Exception)
            {
            }

            return retval;
        }
    }

    /// <summary>
    /// Plain flag holder in which every field starts false.
    /// </summary>
    internal sealed class FeatureFlags
    {
        private bool enabled = false;
        private bool cached = false;
        public bool Calculated = false;
        public bool Strict = false;
        public bool CellsMarked = false;
        private bool locked = false;
        public bool IsEnabled()
        {
            bool b = enabled;
            return b;
        }

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        public bool IsCached()
        {
            bool b = cached;
            return b;
        }

        public void SetCached(bool value)
        {
            cached = value;
        }

        public bool IsLocked()
        {
            bool b = locked;
            return b;
        }

    }
}
