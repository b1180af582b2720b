/*
 * Reads and writes parts of a spreadsheet package and holds small parsing and cipher helpers.
 * PackageRelationships, ContentTypesPart and StylesReader each implement the parser's event
 * interface: Load feeds XML to an event-driven parser and their element callbacks collect entries.
 * The first two rebuild part XML through XmlBuilder, reusing an entry's stored XML when present.
 * StylesReader pairs each cell format with a NumberFormat, which decides whether values are dates.
 * ConfigSetting and DortaRo turn text into names, booleans, numbers and dates, and
 * AesCryptoAlgorithm and CipherTransformBase build on the framework's SymmetricAlgorithm and
 * ICryptoTransform types.
 */
using System;
using System.Linq;

using MelmeTro;

namespace App.Metadata {
    /// <summary>
    /// Holds one part's relationships. Load fills the map from EndElement callbacks, keeping the
    /// PartContext of the root; ToXml needs that context, so it must follow a Load whose XML had a
    /// Relationships element.
    /// </summary>
    internal sealed class PackageRelationships : nsoftware.BribeNex.IEXMLpEvents, IPartLoader, CellBase {
        private PackageXmlReader reader;
        private PartContext context;
        private nsoftware.BribeNex.XmlParser parser = null;
        /// <summary>
        /// Keyed by relationship Id; EndElement and AddRelationship both pass the Id first.
        /// </summary>
        private ItemMap<string, Relationship> relationships = new ItemMap<string, Relationship>();
        public PackageRelationships() {
            parser = new nsoftware.BribeNex.XmlParser((nsoftware.BribeNex.IEXMLpEvents)this);
            this.Reset();
        }
        /// <summary>
        /// Called by the constructor and before reuse; it resets the parser options and empties the
        /// map.
        /// </summary>
        public void Reset() {
            parser.Reset();
            parser.SelectText("CacheContent=false");
            parser.SetOption(false);
            relationships.Clear();
        }
        public Relationship GetRelationship(string id) {
            Relationship result = relationships.uk(id);
            return result;
        }
        /// <summary>
        /// Scans relationships.Values and returns the first entry whose RelType equals relType, or
        /// null when none does; relType must not be null, as Equals is called on it.
        /// </summary>
        public Relationship FindByType(string relType) {
            System.Collections.ICollection values = relationships.Values;
			foreach (Relationship entry in values.Cast<Relationship>().Where(n => relType.Equals(n.RelType)))
				return entry;
            return null;
        }
        public void AddRelationship(Relationship relationship) {
            relationships.ue(relationship.Id, relationship);
        }
        /// <summary>
        /// Builds the id from relationships.ux() plus one: a value of 3 gives "rId4".
        /// </summary>
        public string NextRelationshipId() {
            string result = "rId" + (relationships.ux() + 1);
            return result;
        }
        /// <summary>
        /// Feeds the parser chunk by chunk while reader.Np() holds; the reader stays in a field
        /// because EndElement calls reader.NS() during parsing.
        /// </summary>
        public void Load(string xml) {
            reader = new PackageXmlReader(xml);
            while (reader.Np()) {
                parser.ParseText(reader.Ne());
            }
        }
        /// <summary>
        /// context.dcm is given to the XmlBuilder constructor and context.u is written raw first,
        /// then each entry's ToXml output in Values order, before EndElement.
        /// </summary>
        public string ToXml() {
            XmlBuilder builder = new XmlBuilder(context.dcm);
            builder.WriteRaw(context.u);
            System.Collections.ICollection values = relationships.Values;
			foreach (Relationship name in values)
				builder.WriteRaw(name.ToXml());
            builder.EndElement();
            string result = builder.ToString();
            return result;
        }
        /// <summary>
        /// Only EndElement handles parser events here; the other callbacks do nothing.
        /// </summary>
        public void Binary(byte[] data) {
        }
        public void Text(string text) {
        }
        public void StartElement(string ns, string name, string qualifiedName, bool isEmpty) {
        }
        public void Comment(string text) {
        }
        public void Error(int code, string description) {
        }
        public void ProcessingInstruction(string target, string[] data) {
        }
        public void Ready(string text) {
        }
        public void Skipped(string text) {
        }
        public void Notification(string text) {
        }
        public void EntityReference(string name, string value) {
        }
        /// <summary>
        /// Acts at element end: the Relationships root yields the PartContext that ToXml later
        /// needs, and each Relationship element adds an entry built from its Id, Type and Target
        /// attributes plus the text reader.NS() returns, which becomes the entry's cached XML.
        /// </summary>
        public void EndElement(string ns, string name, string qualifiedName, bool isEmpty) {
            string id, type, target, xml;
            if (name.Equals("Relationships")) {
                context = PartContext.ux(name, reader.NS());
            } else if (name.Equals("Relationship")) {
                id = parser.SelectSingle("Id");
                type = parser.SelectSingle("Type");
                target = parser.SelectSingle("Target");
                xml = reader.NS();
                relationships.ue(id, Relationship.Create(id, type, target, xml));
            }
        }
        public void Warning(string code, string description) {
        }
        public static string WorksheetRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet";
        public static string SharedStringsRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings";
        public static string StylesRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles";
    }
    /// <summary>
    /// One relationship entry; entries read by Load carry their source text in xmlCache, while
    /// entries created with null xml are written from their fields.
    /// </summary>
    internal sealed class Relationship : CellBase {
        public string Id;
        public string RelType;
        public string Target;
        public string xmlCache;
        public static Relationship Create(string id, string relType, string target, string xml) {
            Relationship relationship = new Relationship();
            relationship.Id = id;
            relationship.Target = target;
            relationship.RelType = relType;
            relationship.xmlCache = xml;
            Relationship result = relationship;
            return result;
        }
        /// <summary>
        /// Cached text wins; otherwise the element is built with Id, Type and Target in that order,
        /// each through WriteAttribute, then closed as an empty element.
        /// </summary>
        public string ToXml() {
            XmlBuilder builder;
            string result;
            if (xmlCache != null) {
                result = xmlCache;
                } else {
                builder = new XmlBuilder();
                builder.StartElement(ElementName);
                builder.WriteAttribute(IdAttribute, this.Id);
                builder.WriteAttribute(TypeAttribute, this.RelType);
                builder.WriteAttribute(TargetAttribute, Target);
                builder.EndEmptyElement();
                result = builder.ToString();
            }
            return result;
        }
        public Relationship() {
        }
        private static string ElementName = "Relationship";
        private static string IdAttribute = "Id";
        private static string TypeAttribute = "Type";
        private static string TargetAttribute = "Target";
    }
    /// <summary>
    /// Holds the entries of the content types part. StartElement turns each Default and Override
    /// element into a ContentTypeItem that keeps the reader.NS() text as cached XML, and EndElement
    /// of the Types root stores the PartContext that ToXml writes first.
    /// </summary>
    internal sealed class ContentTypesPart : nsoftware.BribeNex.IEXMLpEvents, IPartLoader, CellBase {
        private PackageXmlReader reader;
        private ItemList<ContentTypeItem> entries = new ItemList<ContentTypeItem>();
        private nsoftware.BribeNex.XmlParser parser = null;
        private PartContext context = null;
        public ContentTypesPart() {
            parser = new nsoftware.BribeNex.XmlParser((nsoftware.BribeNex.IEXMLpEvents)this);
            this.Reset();
        }
        /// <summary>
        /// Unlike PackageRelationships, this parser is set with CacheContent=true.
        /// </summary>
        public void Reset() {
            parser.Reset();
            parser.SelectText("CacheContent=true");
            parser.SetOption(false);
            this.entries.Clear();
        }
        public void AddEntry(ContentTypeItem entry) {
            this.entries.Add(entry);
        }
        public void Load(string xml) {
            reader = new PackageXmlReader(xml);
            while (reader.Np()) {
                parser.ParseText(reader.Ne());
            }
        }
        /// <summary>
        /// The builder starts with Types on its name stack, context.u is written raw, then every
        /// entry in list order, and EndElement closes Types; context is only set once a load has
        /// reached the end of Types, so this needs a prior Load.
        /// </summary>
        public string ToXml() {
            XmlBuilder builder = new XmlBuilder("Types");
            builder.WriteRaw(context.u);
            using (ItemEnumerator<ContentTypeItem> items = this.entries.uZ()) {
                while (items.MoveNext()) {
                    ContentTypeItem entry = items.Current;
                    builder.WriteRaw(entry.ToXml());
                }
            }
            builder.EndElement();
            string result = builder.ToString();
            return result;
        }
        public void Binary(byte[] data) {
        }
        public void Text(string text) {
        }
        public void Comment(string text) {
        }
        public void Error(int code, string description) {
        }
        public void ProcessingInstruction(string target, string[] data) {
        }
        public void Ready(string text) {
        }
        public void Skipped(string text) {
        }
        public void Notification(string text) {
        }
        public void EntityReference(string name, string value) {
        }
        /// <summary>
        /// Entries are read at the start tag, where their attributes are selected, in document
        /// order; other element names are ignored.
        /// </summary>
        public void StartElement(string ns, string name, string qualifiedName, bool isEmpty) {
            if (name.Equals("Default")) {
                this.entries.Add(ContentTypeItem.CreateDefault(parser.SelectSingle("Extension"), parser.SelectSingle("ContentType"), reader.NS()));
            } else if (name.Equals("Override")) {
                this.entries.Add(ContentTypeItem.CreateOverride(parser.SelectSingle("PartName"), parser.SelectSingle("ContentType"), reader.NS()));
            }
        }
        public void EndElement(string ns, string name, string qualifiedName, bool isEmpty) {
            if (name.Equals("Types")) {
                context = PartContext.ux(name, reader.NS());
            }
        }
        public void Warning(string code, string description) {
        }
    }
    /// <summary>
    /// Base for content type entries; the factory methods store the source text in cachedXml, which
    /// the base ToXml returns as is.
    /// </summary>
    internal abstract class ContentTypeItem : CellBase {
        public string ContentType;
        protected internal string cachedXml;
        public static ContentTypeItem CreateOverride(string partName, string contentType, string xml) {
            OverrideContentType entry = new OverrideContentType();
            entry.ContentType = contentType;
            entry.PartName = partName;
            entry.cachedXml = xml;
            ContentTypeItem result = entry;
            return result;
        }
        public static ContentTypeItem CreateDefault(string extension, string contentType, string xml) {
            DefaultContentType entry = new DefaultContentType();
            entry.Extension = extension;
            entry.ContentType = contentType;
            entry.cachedXml = xml;
            ContentTypeItem result = entry;
            return result;
        }
        /// <summary>
        /// DefaultContentType does not override this, so its output is whatever text was cached at
        /// creation.
        /// </summary>
        public virtual string ToXml() {
            string result = this.cachedXml;
            return result;
        }
        protected ContentTypeItem() {
        }
        public static string SharedStringsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml";
        public static string WorksheetContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml";
        public static string StylesContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml";
    }
    internal sealed class DefaultContentType : ContentTypeItem, CellBase {
        public string Extension;
        public DefaultContentType() {
        }
    }
    internal sealed class OverrideContentType : ContentTypeItem, CellBase {
        public string PartName;
        /// <summary>
        /// Uses cached text when present, otherwise writes an Override element with PartName then
        /// ContentType.
        /// </summary>
        public override string ToXml() {
            XmlBuilder builder;
            string result;
            if (this.cachedXml != null) {
                result = this.cachedXml;
                } else {
                builder = new XmlBuilder();
                builder.StartElement(ElementName);
                builder.WriteAttribute(PartNameAttribute, this.PartName);
                builder.WriteAttribute(ContentTypeAttribute, base.ContentType);
                builder.EndEmptyElement();
                result = builder.ToString();
            }
            return result;
        }
        public OverrideContentType() {
        }
        private static string ElementName = "Override";
        private static string PartNameAttribute = "PartName";
        private static string ContentTypeAttribute = "ContentType";
    }
    /// <summary>
    /// Collects number formats and the cell format list from a styles part. Unlike the other
    /// loaders, Load hands the whole XML to the parser in one ParseText call, and all work happens
    /// in EndElement.
    /// </summary>
    internal sealed class StylesReader : nsoftware.BribeNex.IEXMLpEvents, IPartLoader {
        /// <summary>
        /// Set when cellXfs ends; xf elements add to cellFormats only while it is true.
        /// </summary>
        private bool inCellXfs;
        private nsoftware.BribeNex.XmlParser parser = null;
        /// <summary>
        /// Format codes by numFmtId, including placeholders with a null code for ids used by xf
        /// elements but never declared.
        /// </summary>
        private ItemMap<int, NumberFormat> formats = new ItemMap<int, NumberFormat>();
        /// <summary>
        /// In the order xf elements were seen, so the index passed to GetCellFormat is that
        /// position.
        /// </summary>
        private ItemList<CellFormat> cellFormats = new ItemList<CellFormat>();
        public StylesReader() {
            parser = new nsoftware.BribeNex.XmlParser((nsoftware.BribeNex.IEXMLpEvents)this);
            this.Reset();
        }
        /// <summary>
        /// An index at or past the list's count gives null instead of an error.
        /// </summary>
        public CellFormat GetCellFormat(int index) {
            CellFormat result;
            if (index < cellFormats.Nu()) {
                result = cellFormats.uk(index);
            } else {
                result = null;
            }
            return result;
        }
        public void Reset() {
            parser.Reset();
            parser.SetOption(false);
            this.formats.Clear();
            cellFormats.Clear();
        }
        public void Load(string xml) {
            parser.ParseText(xml);
        }
        public void Binary(byte[] data) {
        }
        public void Text(string text) {
        }
        public void StartElement(string ns, string name, string qualifiedName, bool isEmpty) {
        }
        public void Comment(string text) {
        }
        public void Error(int code, string description) {
        }
        public void ProcessingInstruction(string target, string[] data) {
        }
        public void Ready(string text) {
        }
        public void Skipped(string text) {
        }
        public void Notification(string text) {
        }
        public void EntityReference(string name, string value) {
        }
        /// <summary>
        /// numFmtId values go through int.Parse, which throws on text that is not an integer; the
        /// applyNumberFormat text falls back to false when empty or when reading it throws, since
        /// the try swallows every exception.
        /// </summary>
        public void EndElement(string ns, string name, string qualifiedName, bool isEmpty) {
            int formatId;
            string formatCode;
            if (name.Equals("numFmt")) {
                formatId = int.Parse(parser.SelectSingle("numFmtId"));
                formatCode = parser.SelectSingle("formatCode");
                this.formats.ue(formatId, NumberFormat.Create(formatId, formatCode));
            } else if (name.Equals("cellXfs")) {
                inCellXfs = true;
            } else if (name.Equals("xf") && inCellXfs) {
                int numFmtId = int.Parse(parser.SelectSingle("numFmtId"));
                bool applyNumberFormat = false;
                string applyText = parser.SelectSingle("applyNumberFormat");
                try {
                    if (applyText.Length > 0) {
                        applyNumberFormat = MelmeTro.DortaRo.GetAsBool(applyText);
                    }
                } catch (System.Exception) {
                }
                // An undeclared id gets a placeholder NumberFormat with a null code, stored so
                // later xf elements share it.
                NumberFormat format = this.formats.uk(numFmtId);
                if (format == null) {
                    format = NumberFormat.Create(numFmtId, null);
                    this.formats.ue(numFmtId, format);
                }
                cellFormats.Add(CellFormat.Create(format, applyNumberFormat));
            }
        }
        public void Warning(string code, string description) {
        }
    }
    internal sealed class NumberFormat {
        public string FormatCode;
        public int FormatId;
        public static NumberFormat Create(int formatId, string formatCode) {
            NumberFormat format = new NumberFormat();
            format.FormatId = formatId;
            format.FormatCode = formatCode;
            NumberFormat result = format;
            return result;
        }
        /// <summary>
        /// Ids 14–22, 27–36, 45–47 and 50–58 count as dates; ids 164 and up are dates when the code
        /// holds m, d, y, h, s or Y, so 164 with "yyyy-mm-dd" is a date and 164 with "0.00" is not;
        /// every other id is not. Ids of 164 and up need a non-null FormatCode.
        /// </summary>
        public bool IsDateFormat() {
            bool result;
            if ((FormatId >= 27 && FormatId <= 36) || (FormatId >= 50 && FormatId <= 58)) {
                result = true;
            } else if (FormatId >= 164) {
                result = this.FormatCode.Contains("m") || this.FormatCode.Contains("d") || this.FormatCode.Contains("y") || this.FormatCode.Contains("h") || this.FormatCode.Contains("s") || this.FormatCode.Contains("Y");
            } else {
                result = (FormatId >= 14 && FormatId <= 22) || (FormatId >= 45 && FormatId <= 47);
            }
            return result;
        }
        public NumberFormat() {
        }
    }
    /// <summary>
    /// Pairs a NumberFormat with the applyNumberFormat flag read from one xf element.
    /// </summary>
    internal sealed class CellFormat {
        public bool ApplyNumberFormat;
        public NumberFormat NumberFormat;
        public static CellFormat Create(NumberFormat format, bool applyNumberFormat) {
            CellFormat cellFormat = new CellFormat();
            cellFormat.NumberFormat = format;
            cellFormat.ApplyNumberFormat = applyNumberFormat;
            CellFormat result = cellFormat;
            return result;
        }
        public CellFormat() {
        }
    }
    /// <summary>
    /// Builds XML text in buffer. state is 1 while a start tag has been opened but not closed with
    /// "&gt;", and CloseStartTag runs before raw text, a new element or an end tag so the pending
    /// tag is closed first; elements holds the names that EndElement writes in closing tags.
    /// </summary>
    internal sealed class XmlBuilder {
        private TextBuilder buffer = new TextBuilder();
        private ValueStack<string> elements = new ValueStack<string>();
        private int state = 0;
        public XmlBuilder() {
        }
        public XmlBuilder(string name) {
            elements.uk(name);
        }
        public void StartElement(string name) {
            this.CloseStartTag();
            elements.uk(name);
            this.buffer.uk("<");
            this.buffer.uk(name);
            state = 1;
        }
        /// <summary>
        /// Passes a space, the name, '=', the value wrapped by Quote and a trailing space to buffer
        /// in that order; Quote only adds double quotes around the value.
        /// </summary>
        public void WriteAttribute(string name, string value) {
            this.buffer.uk(" ");
            this.buffer.uk(name);
            this.buffer.uk("=");
            this.buffer.uk(this.Quote(value));
            this.buffer.uk(" ");
        }
        /// <summary>
        /// Writes "/&gt;" after the open start tag and clears state, so CloseStartTag will not add
        /// "&gt;" afterwards.
        /// </summary>
        public void EndEmptyElement() {
            if (elements.uZ() > 0) {
                elements.ux();
            }
            this.buffer.uk("/>");
            state = 0;
        }
        /// <summary>
        /// When elements.uZ() is not positive nothing is written, so an extra call only closes a
        /// pending start tag.
        /// </summary>
        public void EndElement() {
            this.CloseStartTag();
            if (elements.uZ() > 0) {
                this.buffer.uk("</" + elements.ux() + ">");
            }
        }
        public void WriteRaw(string text) {
            this.CloseStartTag();
            this.buffer.uk(text);
        }
        private void CloseStartTag() {
            if (state == 1) {
                this.buffer.uk(">");
            }
            state = 0;
        }
        private string Quote(string value) {
            string result = "\"" + value + "\"";
            return result;
        }
        public override string ToString() {
            string result = this.buffer.Nq();
            return result;
        }
    }
    /// <summary>
    /// Parses one name=value setting; null text throws a CalcException. Without '=', the whole text
    /// is the name, not lowercased, and value stays null; with '=', the name and value come from
    /// StringHelper around its first position and the name is lowercased.
    /// </summary>
    internal sealed class ConfigSetting {
        private string name;
        private string value;
        public ConfigSetting(string config) {
            int index;
            if (config == null) {
                throw new CalcException(CalcEngine.OperationCode104, "Config cannot be null.");
            }
            index = -1;
            this.name = config;
            if ((index = config.IndexOf("=")) > (-1)) {
                this.name = StringHelper.L(config, 0, index).ToLower();
                this.value = StringHelper.uS(config, index + 1);
            }
        }
        /// <summary>
        /// null never matches; the argument is lowercased before comparison with the stored name.
        /// </summary>
        public bool MatchesName(string name) {
            bool result;
            if (name == null) {
                result = false;
            } else {
                result = this.name.Equals(name.ToLower());
            }
            return result;
        }
        /// <summary>
        /// Empty or missing values give false, and so does text GetAsBool rejects, since its
        /// exception is swallowed: "yes" gives true, "maybe" gives false.
        /// </summary>
        public bool GetBoolValue() {
            bool result = false;
            try {
                if (this.value != null && this.value.Length > 0) {
                    result = MelmeTro.DortaRo.GetAsBool(this.value);
                }
            } catch (System.Exception) {
            }
            return result;
        }
    }
    /// <summary>
    /// Plain option flags, all false until set.
    /// </summary>
    internal sealed class ScanOptions {
        private bool skipHeader;
        private bool strictMode;
        public bool GetSkipHeader() {
            bool result = this.skipHeader;
            return result;
        }
        public void SetSkipHeader(bool value) {
            this.skipHeader = value;
        }
        public bool GetStrictMode() {
            bool result = this.strictMode;
            return result;
        }
        public void SetStrictMode(bool value) {
            this.strictMode = value;
        }
        public bool GetAutoDetect() {
            bool result = this.autoDetect;
            return result;
        }
        private bool autoDetect = false;
        public bool verbose = false;
        public bool readOnly = false;
        public bool enabled = false;
        public ScanOptions() {
        }
    }
}

namespace MelmeTro {
    /// <summary>
    /// Text conversions that return a default for null input and wrap parse failures in an
    /// RSBException with code rsb:StrFormat; GetAsDate is the exception and treats null as empty
    /// text, which then fails to parse.
    /// </summary>
    public class DortaRo {
        /// <summary>
        /// Trims before int.Parse, so " 42 " gives 42; null gives 0, and text like "4.2" or
        /// out-of-range values throw an RSBException.
        /// </summary>
        public static int GetAsInt(string value) {
            int result;
            if (value == null) {
                result = 0;
            } else {
                try {
                    result = int.Parse(value.Trim());
                }
                catch (System.Exception) {
                    throw new RSBException("rsb:StrFormat", "Error parsing integer value [" + value + "]");
                }
            }
            return result;
        }
        public static long GetAsLong(string value) {
            long result;
            if (value == null) {
                result = 0L;
            } else {
                try {
                    result = long.Parse(value.Trim());
                }
                catch (System.Exception) {
                    throw new RSBException("rsb:StrFormat", "Error parsing long value [" + value + "]");
                }
            }
            return result;
        }
        /// <summary>
        /// After trimming, 1, yes and true give true and 0, no and false give false, with the words
        /// in any case; " Yes " gives true, while "on" or "" throws.
        /// </summary>
        public static bool GetAsBool(string value) {
            bool result;
            if (value == null) {
                result = false;
            } else {
                value = value.Trim();
                if (value.Equals("1") || value.ToLower().Equals("yes") || value.ToLower().Equals("true")) {
                    result = true;
                } else if (value.Equals("0") || value.ToLower().Equals("no") || value.ToLower().Equals("false")) {
                    result = false;
                } else {
                    throw new RSBException("rsb:StrFormat", "Error parsing boolean value [" + value + "]");
                }
            }
            return result;
        }
        /// <summary>
        /// Parses with DateTime.Parse under the current culture and returns the "r" pattern text:
        /// day name, day, month, year, time, then GMT.
        /// </summary>
        public static string GetAsDate(string value) {
            string result;
            if (value == null) {
                value = "";
            }
            try {
                result = System.DateTime.Parse(value).ToString("r");
            }
            catch (System.Exception) {
                throw new RSBException("rsb:StrFormat", "Error parsing date value [" + value + "]");
            }
            return result;
        }
        public DortaRo() {
        }
    }
}

namespace App.Metadata {
    /// <summary>
    /// Exposes the SymmetricAlgorithm properties as Get and Set methods; the setters go through the
    /// base properties, so the framework's size and key validation still applies.
    /// </summary>
    internal abstract class SymmetricAlgorithmBase : System.Security.Cryptography.SymmetricAlgorithm {
        public virtual int GetKeySize() {
            int result = KeySize;
            return result;
        }
        public virtual void SetKeySize(int value) {
            KeySize = value;
        }
        public virtual int GetBlockSize() {
            int result = BlockSize;
            return result;
        }
        public virtual void SetBlockSize(int value) {
            BlockSize = value;
        }
        public virtual int GetFeedbackSize() {
            int result = FeedbackSize;
            return result;
        }
        public virtual void SetFeedbackSize(int value) {
            FeedbackSize = value;
        }
        public virtual byte[] GetIV() {
            byte[] result = IV;
            return result;
        }
        /// <summary>
        /// Stores a Clone of the array, so later changes to the caller's array do not reach the
        /// algorithm; a null array throws at Clone.
        /// </summary>
        public virtual void SetIV(byte[] value) {
            IV = (byte[])value.Clone();
        }
        public virtual byte[] GetKey() {
            byte[] result = Key;
            return result;
        }
        public virtual void SetKey(byte[] value) {
            Key = (byte[])value.Clone();
        }
        protected SymmetricAlgorithmBase() {
        }
    }
    /// <summary>
    /// Defaults to CBC, a 256-bit key and 128-bit blocks and feedback, with padding set to None;
    /// keys may be 128, 192 or 256 bits (128 to 256 in steps of 64) and only 128-bit blocks are
    /// legal.
    /// </summary>
    internal class AesCryptoAlgorithm : SymmetricAlgorithmBase {
        public AesCryptoAlgorithm() {
            System.Security.Cryptography.KeySizes[] sizes = new System.Security.Cryptography.KeySizes[1];
            sizes[0] = new System.Security.Cryptography.KeySizes(128, 256, 64);
            this.LegalKeySizesValue = sizes;
            sizes = new System.Security.Cryptography.KeySizes[1];
            sizes[0] = new System.Security.Cryptography.KeySizes(128, 128, 0);
            this.LegalBlockSizesValue = sizes;
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }
        /// <summary>
        /// Passes KeySizeValue / 8, which is 32 at the default 256 bits, to CryptoRandom.Nk and
        /// stores the result through SetKey.
        /// </summary>
        public override void GenerateKey() {
            this.SetKey(CryptoRandom.Nk(KeySizeValue / 8));
        }
        public override void GenerateIV() {
            // The IV length comes from the block size, whatever the feedback size, which is
            // 128 / 8 = 16 bytes.
            this.SetIV(CryptoRandom.Nk(BlockSizeValue / 8));
        }
        /// <summary>
        /// The key and iv given here are passed straight to the transform, together with the Mode
        /// and Padding in effect at this call, so changes to those properties must come before
        /// creating the transform.
        /// </summary>
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            System.Security.Cryptography.ICryptoTransform result = new AesDecryptor(key, iv, ModeValue, PaddingValue);
            return result;
        }
        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            System.Security.Cryptography.ICryptoTransform result = new AesEncryptor(key, iv, ModeValue, PaddingValue);
            return result;
        }
    }
    /// <summary>
    /// Base for block transforms: TransformBlock checks bounds and trims the length, ProcessBlocks
    /// picks the mode method, and subclasses supply the per-mode work and TransformFinalBlock.
    /// </summary>
    internal abstract class CipherTransformBase : System.Security.Cryptography.ICryptoTransform, System.IDisposable {
        public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
        protected abstract void TransformEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void TransformCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void CopyBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        /// <summary>
        /// Read through the Get methods that back the ICryptoTransform properties, so subclasses
        /// can change behaviour either by setting these fields or by overriding the getters.
        /// </summary>
        protected bool ReuseAllowed = false;
        protected bool MultiBlockAllowed = false;
        protected int InputBlockBytes = 0;
        protected int OutputBlockBytes = 0;
        protected byte[] WorkBuffer = null;
        protected byte[] InitialVector = null;
        protected System.Security.Cryptography.CipherMode Mode = System.Security.Cryptography.CipherMode.ECB;
        protected System.Security.Cryptography.PaddingMode Padding = System.Security.Cryptography.PaddingMode.None;
        protected bool SkipTransform = false;
        private bool disposed = false;
        /// <summary>
        /// Copies iv when one is given and sizes WorkBuffer to one input block.
        /// </summary>
        protected CipherTransformBase(byte[] iv, int inputBlockBytes, int outputBlockBytes, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) {
            InputBlockBytes = inputBlockBytes;
            OutputBlockBytes = outputBlockBytes;
            Mode = mode;
            Padding = padding;
            InitialVector = iv != null ? (byte[])iv.Clone() : null;
            WorkBuffer = new byte[InputBlockBytes];
        }
        public virtual bool GetReuseAllowed() {
            bool result = ReuseAllowed;
            return result;
        }
        public virtual bool GetMultiBlockAllowed() {
            bool result = MultiBlockAllowed;
            return result;
        }
        public virtual int GetInputBlockBytes() {
            int result = InputBlockBytes;
            return result;
        }
        public virtual int GetOutputBlockBytes() {
            int result = OutputBlockBytes;
            return result;
        }
        public virtual bool CanReuseTransform {
            get {
                bool result = this.GetReuseAllowed();
                return result;
            }
        }
        public virtual bool CanTransformMultipleBlocks {
            get {
                bool result = this.GetMultiBlockAllowed();
                return result;
            }
        }
        public virtual int InputBlockSize {
            get {
                int result = this.GetInputBlockBytes();
                return result;
            }
        }
        public virtual int OutputBlockSize {
            get {
                int result = this.GetOutputBlockBytes();
                return result;
            }
        }
        /// <summary>
        /// Dispose and the finalizer both end here; only the disposed flag is changed.
        /// </summary>
        protected virtual void Release(bool disposing) {
            if (!disposed) {
                disposed = true;
            }
        }
        ~CipherTransformBase() {
            this.Release(false);
        }
        public void Dispose() {
            this.Release(true);
        }
        /// <summary>
        /// Both bounds checks use the caller's count. Except in CFB and OFB, the count is then cut
        /// down to whole input blocks, so with 16-byte blocks a count of 40 processes 32 bytes and
        /// returns 32, leaving 8 bytes unprocessed.
        /// </summary>
        public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            int result;
            if (inputOffset + count > input.Length) {
                throw new System.Exception("Input offset and length combination goes beyond bounds of array.");
            }
            if (outputOffset + count > output.Length) {
                throw new System.Exception("Output offset and length combination goes beyond bounds of array.");
            }
            // With SkipTransform set, bytes are copied by CopyBlock and the full count is
            // returned.
            if (SkipTransform) {
                this.CopyBlock(input, inputOffset, count, output, outputOffset);
                result = count;
            } else {
                if (!(Mode == System.Security.Cryptography.CipherMode.CFB || Mode == System.Security.Cryptography.CipherMode.OFB)) {
                    count = count / InputBlockBytes * InputBlockBytes;
                }
                result = ProcessBlocks(input, inputOffset, count, output, outputOffset);
            }
            return result;
        }
        /// <summary>
        /// Returns the count it was given, whatever the mode.
        /// </summary>
        public int ProcessBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            int result;
            if (Mode == System.Security.Cryptography.CipherMode.ECB) {
                this.TransformEcb(input, inputOffset, count, output, outputOffset);
                } else if (Mode == System.Security.Cryptography.CipherMode.CBC) {
                this.TransformCbc(input, inputOffset, count, output, outputOffset);
                } else if (Mode == System.Security.Cryptography.CipherMode.OFB) {
                    this.TransformOfb(input, inputOffset, count, output, outputOffset);
                } else if (Mode == System.Security.Cryptography.CipherMode.CFB) {
                    this.TransformCfb(input, inputOffset, count, output, outputOffset);
                }
            result = count;
            return result;
        }
    }
}
