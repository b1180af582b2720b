/*
 * Holds an EDI transaction set's name, document type and spec name, and describes an X12
 * interchange envelope: its separators, its ISA, GS, GE and IEA element layouts, and how ISA and
 * GS headers are parsed, checked and written. EdiDocumentInfo resolves slash-separated paths
 * through its child nodes and renders itself as a "ts" node. X12Interchange's constructors
 * register six segment tags and then fill four segment tables; its parse, write and validate
 * overrides all share those tables and the syntax characters copied in and out of the base class.
 * The remaining classes are plain field holders with static wrappers around single .NET calls for
 * hashing, proxies, HTTP status, certificate expiry, file opening and directory listing.
 */
using System;
using System.Web;
using System.IO;
using System.Collections;
namespace AS2Connector34y
{
  internal sealed class EdiDocumentInfo : EdiNode
  {
    private HeaderEntry name;
    private HeaderEntry docType;
    private CertificateExportSettings.StateHolder specState;

    public EdiDocumentInfo()
        : base()
    {
        // The context entry must be created here because GetSpecName and SetSpecName read
        // specState.context without a null check.
        specState = new CertificateExportSettings.StateHolder();
        specState.context = new HeaderEntry();
        name = new HeaderEntry();
        docType = new HeaderEntry();
        y(0);
    }

    public void AppendParts(HeaderEntry target)
    {
        // Passes name's b(), then the '-' character, then docType's b() to target, so the order of
        // the three calls fixes the order of the parts.
        target.F(name.b());
        target.V('-');
        target.F(docType.b());
    }

    public string GetDocType()
    {
        // Returns null rather than an empty string when docType.b() is null, so callers can tell
        // an unset type apart.
        return docType.b() == null ? (string)null : docType.b().ToString();
    }

    public void SetDocType(string value)
    {
        docType.L(value);
    }

    public string GetSpecName()
    {
        return specState.context.b() == null ? (string)null : specState.context.b().ToString();
    }

    public void SetSpecName(string value)
    {
        specState.context.L(value);
    }

    public string GetName()
    {
        return name.b() == null ? (string)null : name.b().ToString();
    }

    public void SetName(string value)
    {
        name.L(value);
    }

    public CertRef ResolvePath(string path)
    {
        HeaderEntry buffer = new HeaderEntry();
        buffer.L(path);
        // FindNode consumes the buffer while it walks, so a fresh buffer is built for each call
        // and the caller's string is left alone.
        return (CertRef)FindNode(this, buffer);
    }

    public override XmlNode2 BuildDocument()
    {
        SegmentArrayList list = new SegmentArrayList();
        // The name child takes the inherited V() rather than GetName(); the version child further
        // down is filled from GetName().
        list.Add(NodeFactory.CreateNamedNode("name", V()));
        list.Add(NodeFactory.CreateNamedNode("docType", GetDocType()));
        list.Add(NodeFactory.CreateNamedNode("specName", GetSpecName()));
        list.Add(NodeFactory.CreateNamedNode("version", GetName()));
        XmlNode2 node = NodeFactory.CreateElementNode("ts", list, "");
        // Z(node) runs on the finished node before it is returned.
        Z(node);
        return node;
    }

    private static EdiNode FindNode(EdiNode parent, HeaderEntry path)
    {
        // Paths may begin with a separator, so "/a/b" and "a/b" reach the same segment split
        // below.
        if (path.G("/")) path.cs(1);
        HeaderEntry segment = new HeaderEntry();
        segment.cc(path);

        // When M finds '/' at a positive index, the text before it becomes the segment to match
        // and the remainder is kept for the next level; otherwise the path is emptied and the
        // whole text is the last segment.
        int i = path.M('/');
        if (i > 0)
        {
            segment.F(0, i);
            path.P(i + 1);
        }
        else
            path.A();

        EdiNode node = null;
        int i2 = 0;
        // The first pass compares the segment with each child's V(); only if none matches does the
        // second pass compare against TJ(), so a V() match always wins.
        while (i2 < parent.x())
        {
            node = parent.P(i2);
            if (segment.b(node.V())) break;
            node = null;
            i2++;
        }
        if (node == null)
        {
            i2 = 0;
            while (i2 < parent.x())
            {
                node = parent.P(i2);
                if (segment.b(node.TJ())) break;
                node = null;
                i2++;
            }
        }
        if (node == null)
            return null;
        // Recursion ends once path.n() is no longer positive; for "a/b" the first call matches "a"
        // and recurses with "b", which then returns its matching child or null.
        if (path.n() <= 0)
            return node;
        else return FindNode(node, path);
    }
  }


  internal sealed class X12Interchange : EdifactSyntaxBase
  {
    /// <summary>
    /// Only read in ParseInterchange, where it allows the component separator to be taken from the
    /// header on versions 404 and up.
    /// </summary>
    private bool strictMode;

    private CertRef isaDefinition;
    private CertRef geDefinition;

    public X12Interchange()
        : base()
    {
        base.UserGroups = new SegmentRegistry();
        isaDefinition = new CertRef();
        MessageTable = new CertRef();
        geDefinition = new CertRef();
        ReferenceTable = new CertRef();
        strictMode = false;
        // Both constructors build the same state and differ only in strictMode; the CertRef fields
        // must exist before DefineSegments fills them.
        RegisterSegmentTags();
        DefineSegments();
    }
    public X12Interchange(bool strict)
        : base()
    {
        base.UserGroups = new SegmentRegistry();
        isaDefinition = new CertRef();
        MessageTable = new CertRef();
        geDefinition = new CertRef();
        ReferenceTable = new CertRef();
        strictMode = strict;
        RegisterSegmentTags();
        DefineSegments();
    }

    public void SetStrictMode(bool strict)
    {
        strictMode = strict;
    }

    public override int GetSyntaxVersion()
    {
        // The syntax version is the constant 0.
        int v = 0;
        return v;
    }

    public override void ApplyDefaultSyntax(SyntaxCharacters syntax)
    {
        syntax.SetDataSeparator('*');
        syntax.SetReleaseCharacter('~');
        syntax.SetDecimalSeparator('>');
        syntax.SetComponentSeparator('^');
        // The segment terminator is set to the character with code 0.
        syntax.SetSegmentTerminator((char)(0));
    }

    public override void ResetInterchange()
    {
        base.ResetInterchange();
        base.UserGroups.O();
        // A reset also turns strict mode off, so a caller using strict parsing must call
        // SetStrictMode again after every reset.
        strictMode = false;
    }
    public override void WriteDataElement(EdiSegment segment, HeaderEntry target)
    {
        // Index 12 is the element the ISA table lists as the control number; ValidateControlNumber
        // checks the same indexes 12, 5 and 1 that these three writers copy.
        segment.CopyValueTo(12, target);
    }
    public override void WriteOptionalElement(EdiSegment segment, HeaderEntry target)
    {
        segment.CopyValueTo(5, target);
    }
    public override void WriteRawElement(EdiSegment segment, HeaderEntry target)
    {
        segment.CopyValueTo(1, target);
    }
    public override void ReadElement(EdiSegment segment, HeaderEntry target)
    {
        segment.CopyValueTo(0, target);
    }
    public override void ParseMessageHeader(EdiSegment segment)
    {
        if (EdiUtility.IsSameValue(segment.GetContent(), "GS"))
        {
            // Requires more than seven elements because index 7 is read, which the GS table lists
            // eighth as the version identifier.
            if (segment.GetElementCount() <= 7)
                throw new ConnectorException2(1101, "Invalid segment: Missing elements in GS. Can not parse version value.");
            ElementCursor cursor = segment.GetElementAt(7);
            SetMessageReference(cursor.GetValue());
        }
        else if (EdiUtility.IsSameValue(segment.GetContent(), "ISA"))
        {
            if (segment.GetElementCount() < 16)
                throw new ConnectorException2(1102, "Invalid segment: Missing elements in ISA.");

            ElementCursor cursor = segment.GetElementAt(8);
            HeaderEntry buffer = new HeaderEntry();
            buffer.L(cursor.GetValue());
            // The element at index 8 must be exactly six digits and the one at index 9 exactly
            // four; a five-character value or any non-digit throws.
            if (buffer.n() != 6 || !EdiUtility.IsAllDigits(buffer))
                throw new ConnectorException2(1103, "ISA09 contains invalid date. TBD.");

            cursor = segment.GetElementAt(9);
            buffer.L(cursor.GetValue());
            if (buffer.n() != 4 || !EdiUtility.IsAllDigits(buffer))
                throw new ConnectorException2(1104, "ISA10 contains invalid time. TBD.");
        }
    }
    public override bool SupportsSyntaxDeclaration()
    {
        string reference = (string)GetCurrentReference();
        // Returns false for a null or empty reference, and true only when it parses to 402 or
        // more.
        return EdiUtility.IsNullOrEmpty(reference) ? false : EdiUtility.ParseInt(reference) >= 402;
    }
    public override EdiSegment ParseInterchange(HeaderEntry data)
    {
        // Throws unless data.G("ISA") holds, so the input must start at the ISA segment.
        if (!data.G("ISA"))
            throw new ConnectorException2(1003, "Did not find ISA segment");

        // The character data.cE(3) returns becomes the data separator, the position right after
        // the three letters "ISA", and the character at n() - 1 becomes the release character.
        char dataSeparator = data.cE(3);
        SyntaxCharacters syntax = new SyntaxCharacters();
        CopySyntaxTo(syntax);
        syntax.SetDataSeparator(dataSeparator);
        syntax.SetReleaseCharacter(data.cE(data.n() - 1));
        // Decimal and component separators start as 0 so that only the data separator splits the
        // header while it is parsed.
        syntax.SetDecimalSeparator((char)(0));
        syntax.SetComponentSeparator((char)(0));
        CertRef definition = GetSegmentTable("ISA");
        // The shared UserGroups parser is set up with the syntax, the ISA table and the data
        // before L() runs and the header is read back from e().
        base.UserGroups.C();
        base.UserGroups.k(syntax);
        base.UserGroups.O(definition);
        base.UserGroups.e(data);
        base.UserGroups.L();
        EdiSegment header = (EdiSegment)base.UserGroups.e();
        if (header.GetElementCount() >= 16)
        {
            // The first character of the last element becomes the decimal separator.
            ElementCursor cursor = header.GetElementAt(header.GetElementCount() - 1);
            HeaderEntry buffer = new HeaderEntry();
            buffer.L(cursor.GetValue());
            syntax.SetDecimalSeparator(buffer.cE(0));
            cursor = header.GetElementAt(11);
            SetMessageReference(cursor.GetValue());
            // 401 is kept when the reference does not parse, so an unreadable version never
            // reaches the strict-mode branch.
            int num = 401;
            try
            {
                num = EdiUtility.ParseInt(GetCurrentReference());
            }
            catch (Exception)
            {
            }
            // For a reference of 405 with strictMode true, the first character at index 10 becomes
            // the component separator; with strictMode false it stays 0.
            if (num >= 404 && strictMode)
            {
                cursor = header.GetElementAt(10);
                syntax.SetComponentSeparator(cursor.GetFirstChar());
            }
            // Syntax is copied back into the base only when the header has at least 16 elements;
            // shorter headers keep the earlier syntax and are just relabelled "ISA".
            CopySyntaxFrom(syntax);
        }
        else
        {
            header.SetContent("ISA");
        }

        return header;
    }
    public override CertRef GetSegmentTable(string tag)
    {
        HeaderEntry buffer = new HeaderEntry();
        buffer.L(tag);
        EdiNode node;

        // Only these four tags have tables; "ST", "SE" or any other tag yields null.
        if (buffer.b("ISA"))
            node = isaDefinition;
        else if (buffer.b("GS"))
            node = MessageTable;
        else if (buffer.b("GE"))
            node = geDefinition;
        else if (buffer.b("IEA"))
            node = ReferenceTable;
        else
            node = null;
        return (CertRef)node;
    }
    public override void WriteSyntaxDeclaration(HeaderEntry target)
    {
        target.A();
    }
    public override void WriteInterchangeHeader(EdiSegment segment)
    {
        SyntaxCharacters syntax = new SyntaxCharacters();
        segment.SetLoop(GetSegmentTable("ISA"));
        CopySyntaxTo(syntax);
        // Index 15 receives the current decimal separator as a one-character string, and index 10
        // is set to "U".
        segment.SetValue(15, "" + syntax.GetDecimalSeparator());
        segment.SetValue(10, "U");
    }
    public override void WriteGroupHeader(EdiSegment segment)
    {
        segment.SetLoop(GetSegmentTable("GS"));
        segment.SetValue(7, GetCurrentReference());
    }
    public override void WriteMessageHeader(EdiDocumentInfo document, string reference, EdiSegment segment)
    {
        bool missing = document == null;
        // With a document, the loop comes from its first child Q(0); without one, only the "ST"
        // content is set, and in both cases index 0 gets the reference.
        if (!missing)
            segment.SetLoop(document.Q(0));
        else
            segment.SetContent("ST");

        segment.SetValue(0, reference);
    }
    public override void ValidateControlNumber(EdiSegment segment)
    {
        // Segments that match none of the three tests pass without a check.
        if (MatchesTag(segment.GetContent()))
        {
            if (!segment.HasValueAt(12))
            {
                throw EdiUtility.CreateMissingFieldValue(segment.GetIdentity(), "Control Number");
            }
        }
        else if (MatchesSender(segment.GetContent()))
        {
            if (!segment.HasValueAt(5))
            {
                throw EdiUtility.CreateMissingFieldValue(segment.GetIdentity(), "Control Number");
            }
        }
        else if (MatchesRecipient(segment.GetContent()))
        {
            if (!segment.HasValueAt(1))
            {
                throw EdiUtility.CreateMissingFieldValue(segment.GetIdentity(), "Control Number");
            }
        }
    }
    private void DefineSegment(string tag, CertRef definition)
    {
        // Tags other than the four below get only the V and Q calls and no element entries.
        definition.V(tag);
        definition.Q(tag);
        if (EdiUtility.IsSameValue(tag, "ISA"))
        {
            // Each y call adds one element in order, giving its id and description; ISA gets 16
            // elements, GS 8, and GE and IEA 2 each.
            definition.y("ISA01", 1, 2, 2, false, "Authorization Information Qualifier");
            definition.y("ISA02", 3, 10, 10, false, "Authorization Information");
            definition.y("ISA03", 1, 2, 2, false, "Security Information Qualifer");
            definition.y("ISA04", 3, 10, 10, false, "Security Information");
            definition.y("ISA05", 1, 2, 2, false, "Interchange ID Qualifier");
            definition.y("ISA06", 1, 15, 15, false, "Interchange Sender ID");
            definition.y("ISA07", 1, 2, 2, false, "Interchange ID Qualifier");
            definition.y("ISA08", 1, 15, 15, false, "Interchange Receiver ID");
            definition.y("ISA09", 5, 6, 6, false, "Interchange Date");
            definition.y("ISA10", 6, 4, 4, false, "Interchange Time");
            definition.y("ISA11", 1, 1, 1, false, "Interchange Control Standards Identifier");
            definition.y("ISA12", 1, 5, 5, false, "Interchange Control Version Number Code");
            definition.y("ISA13", 4, 9, 9, false, "Inter Control Number");
            definition.y("ISA14", 1, 1, 1, false, "Acknowlegment Requested Code");
            definition.y("ISA15", 1, 1, 1, false, "Interchange Usage Indicator Code");
            definition.y("ISA16", 1, 1, 1, false, "Component Element Separator");
        }
        else if (EdiUtility.IsSameValue(tag, "GS"))
        {
            definition.y("GS01", 1, 2, 2, false, "Functional Identifier Code");
            definition.y("GS02", 1, 2, 15, false, "Application Sender's Code");
            definition.y("GS03", 1, 2, 15, false, "Application Receiver's Code");
            definition.y("GS04", 5, 8, 8, false, "Date");
            definition.y("GS05", 6, 4, 8, false, "Time");
            definition.y("GS06", 4, 1, 9, false, "Group Control Number");
            definition.y("GS07", 1, 1, 2, false, "Responsible Agency Code");
            definition.y("GS08", 1, 1, 12, false, "Version / Release / Industry Identifier Code");
        }
        else if (EdiUtility.IsSameValue(tag, "GE"))
        {
            definition.y("GE01", 4, 1, 6, false, "Number of Transaction Sets Included");
            definition.y("GE02", 4, 1, 9, false, "Group Control Number");
        }
        else if (EdiUtility.IsSameValue(tag, "IEA"))
        {
            definition.y("IEA01", 4, 1, 5, false, "Number of Included Functional Groups");
            definition.y("IEA02", 4, 1, 9, false, "Interchange Control Number");
        }
    }
    private void RegisterSegmentTags()
    {
        // Registers six tags, including ST and SE, which have no segment table.
        Values.H("ISA");
        Values.H("GS");
        Values.H("ST");
        Values.H("SE");
        Values.H("GE");
        Values.H("IEA");
    }
    private void DefineSegments()
    {
        DefineSegment("ISA", isaDefinition);
        DefineSegment("GS", MessageTable);
        DefineSegment("GE", geDefinition);
        DefineSegment("IEA", ReferenceTable);
    }

    internal static byte ReadMarshalByte(IntPtr pointer, int offset, short key1, int key2)
    { return System.Runtime.InteropServices.Marshal.ReadByte(pointer, offset); }
}


  internal class ResultCodes
  {
    internal XmlParser store;
    /// <summary>
    /// These codes are static and not readonly, so any assignment changes them for every user;
    /// StatusDefault shares the value 1 with StatusOk and StatusFallback shares 2 with
    /// StatusWarning.
    /// </summary>
    public static int StatusOk = 1;
    public static int StatusWarning = 2;
    public static int StatusError = 3;
    public static int StatusDefault = 1;
    public static int StatusFallback = 2;
  }

  internal class CryptoHelper : ResultCodes
  {
    public int RetryCount = 0;
    public string label;

    internal static byte[] ComputeHashBytes<T>(T algorithm, byte[] buffer, int offset, int count, int key1, int key2) where T : System.Security.Cryptography.HashAlgorithm
    {
      // Hashes count bytes starting at offset and returns a new array.
      return algorithm.ComputeHash(buffer, offset, count);
    }
    internal static System.Net.IWebProxy GetProxy<T>(T request, int key1, short key2) where T : System.Net.WebRequest
    {
      return request.Proxy;
    }
    /// <summary>
    /// Auto layout lets the runtime reorder the two fields, so this struct cannot be marshalled to
    /// unmanaged code.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct EntryPair
    { internal DeflaterEngine first; internal Adler32Checksum second; }
  }

  internal sealed class CryptoSettings : CryptoHelper
  {
    public int startOffset = 0;
    /// <summary>
    /// Without an initializer this starts at 0, the same as startOffset.
    /// </summary>
    public int endOffset;
  }

  internal sealed class ResponseInfo
  {
    public CryptoHelper detail = null;
    public System.Collections.ArrayList headers = new System.Collections.ArrayList();
    public CryptoSettings summary = null;

    internal static System.Net.HttpStatusCode GetStatusCode<T>(T response, int key1, int key2) where T : System.Net.HttpWebResponse
    {
      return response.StatusCode;
    }
    internal static System.DateTime GetExpiry<T>(T certificate, int key1, int key2) where T : System.Security.Cryptography.X509Certificates.X509Certificate2
    {
      // X509Certificate2.NotAfter is given in local time, not UTC.
      return certificate.NotAfter;
    }
  }

  internal sealed class CryptoContext : CryptoHelper
  {
    /// <summary>
    /// The helper links and the two lists start null and empty, so callers must assign them before
    /// use.
    /// </summary>
    public CryptoHelper parent = null;
    public System.Collections.ArrayList entries = new System.Collections.ArrayList();
    public CryptoSettings range = null;
    public CryptoHelper left = null;
    public CryptoHelper right = null;
    public CryptoHelper tail = null;
    public System.Collections.ArrayList pending = new System.Collections.ArrayList();
    internal static void ResetHash<T>(T algorithm, short key1, short key2) where T : System.Security.Cryptography.HashAlgorithm
    {
      // HashAlgorithm.Initialize resets the hash state so the same instance can start a new hash.
      algorithm.Initialize();
    }

    internal sealed class LookupTable
    {
      internal VVI[] items; internal string name;
    }
  }

  internal sealed class MessageContext
  {
    public System.Collections.ArrayList attachments = new System.Collections.ArrayList();
    public System.Collections.ArrayList warnings = new System.Collections.ArrayList();
    public string senderId;
    public string senderQualifier;
    public string receiverId;
    public string receiverQualifier;
    public string controlNumber;
    public string version;
    public string transactionType;
    public string functionCode;
    public bool isDirty;
    public bool isEncrypted;
    public bool isSigned;
    public bool isCompressed;
    public string fileName;
    public string documentType;
    public string agreement;
    public string contentType;
    public string comment;
    public bool isAcknowledged;
    public bool isRequired;
    public bool isEnabled;
    public bool isActive;
    public ResponseInfo requestInfo;
    public ResponseInfo responseInfo;
    public CryptoContext outboundHasher;
    public CryptoContext inboundHasher;
    public CryptoHelper hasher;
    public bool isLocked;
    public bool isReady;
    /// <summary>
    /// Starts null until a payload is assigned.
    /// </summary>
    public byte[] payload = null;

    internal static System.IO.FileStream OpenOutputFile<T>(T path, char key1, int key2) where T : class
    {
      // The cast through object throws InvalidCastException when T is not string; File.OpenWrite
      // opens an existing file without truncating it, so shorter data leaves the old tail in
      // place.
      return System.IO.File.OpenWrite((string)(object)path);
    }

    internal static string[] ListEntries<T>(T path, int key1, char key2) where T : class
    {
      // Returns the full paths of files and directories directly inside the path, without
      // recursing into subdirectories.
      return System.IO.Directory.GetFileSystemEntries((string)(object)path);
    }
  }
}
