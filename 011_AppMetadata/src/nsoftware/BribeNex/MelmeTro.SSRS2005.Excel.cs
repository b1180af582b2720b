/*
 * Declares several groups of internal and public types. There are callback interfaces for an XML
 * parser and a zip component, and struct layouts that mirror Windows CryptoAPI certificate and key
 * structures. A static table (ScriptStore) maps upper-case script file names to RSBScript XML that
 * defines the Excel system tables and workbook operations. Static helpers translate command types
 * and behaviors between ADO.NET and Reporting Services enums. The MelmeTro interfaces describe
 * attribute items, execution contexts, operations, formatters and host services, alongside a
 * cell-kind enum. ScriptStore is the only class here with state: a Hashtable filled once by its
 * static constructor and only read afterwards.
 */
using System;
using System.Collections;
using System.Data.Common;

namespace nsoftware.BribeNex
{

    /// <summary>
    /// Event sink for an XML parser: an implementer receives one call per parsed construct, with
    /// element start and end both carrying the namespace, local name, qualified name and an isEmpty
    /// flag.
    /// </summary>
    internal interface IEXMLpEvents
    {
        void Binary(byte[] data);
        void Text(string text);
        void StartElement(string ns, string element, string qualifiedName, bool isEmpty);
        void Comment(string text);
        void Error(int code, string description);
        /// <summary>
        /// The processing-instruction data arrives as a string array, so an implementer must handle
        /// any number of parts, including none.
        /// </summary>
        void ProcessingInstruction(string target, string[] data);
        void Ready(string message);
        void Skipped(string entity);
        void Notification(string message);
        void EntityReference(string name, string value);
        void EndElement(string ns, string element, string qualifiedName, bool isEmpty);
        void Warning(string message, string details);
    }

}
namespace nsoftware.BribeNexZip
{

    /// <summary>
    /// Event sink for a zip component. The bool[] parameters are shared array objects, so an
    /// implementer can set an element and the caller can read the new value after the call returns.
    /// </summary>
    internal interface IEZipEvents
    {
        /// <summary>
        /// overwrite is a bool[] so that the handler can write its decision into it for the caller
        /// to read.
        /// </summary>
        void ConfirmOverwrite(int index, bool[] overwrite);
        void Progress(int percentDone);
        /// <summary>
        /// skip works like overwrite: setting an element lets the handler pass a choice back
        /// through the shared array.
        /// </summary>
        void FileFound(string fileName, int compressedSize, int uncompressedSize, string path, bool[] skip);
        void FilesChanged(string[] names, bool[] flags);
        void EntryList(int count, string[] names);
        /// <summary>
        /// Data comes with the entry name, a long position and an int length, so a handler can
        /// place each chunk within the entry it belongs to.
        /// </summary>
        void ReadData(byte[] data, string name, long position, int length);
    }

}
namespace nsoftware.Sys.Internal.Public
{

    /// <summary>
    /// Field order and types follow the CryptoAPI CERT_INFO layout. C# structs default to
    /// sequential layout, so reordering, adding or retyping a field shifts every later offset and
    /// misreads memory reached through a pointer.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_INFO
    {
        public uint dwVersion;
        public CRYPT_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CRYPT_BLOB Issuer;
        public MYFILETIME NotBefore;
        public MYFILETIME NotAfter;
        public CRYPT_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public CRYPT_BIT_BLOB IssuerUniqueId;
        public CRYPT_BIT_BLOB SubjectUniqueId;
        /// <summary>
        /// cExtension is the number of CERT_EXTENSION elements that rgExtension points to; code
        /// walking the array must stop at this count.
        /// </summary>
        public uint cExtension;
        /// <summary>
        /// Raw pointer to the first extension; declaring it needs an unsafe context, and the memory
        /// it points to is not managed by the garbage collector.
        /// </summary>
        public unsafe CERT_EXTENSION* rgExtension;
    }

}
namespace nsoftware.Sys.Internal.Public
{

    /// <summary>
    /// Mirrors the CryptoAPI CERT_EXTENSION layout: an OID string pointer, a criticality flag and
    /// the encoded extension value.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_EXTENSION
    {
        /// <summary>
        /// In CryptoAPI this points to a null-terminated ANSI string holding the object identifier,
        /// so it is read as bytes rather than as a .NET string.
        /// </summary>
        public unsafe byte* pszObjId;
        public bool fCritical;
        public CRYPT_BLOB Value;
    }

}
namespace nsoftware.Sys.Internal.Public
{

    /// <summary>
    /// Mirrors CRYPT_ALGORITHM_IDENTIFIER: an OID pointer followed by the encoded algorithm
    /// parameters.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CRYPT_ALGORITHM_IDENTIFIER
    {
        public unsafe byte* pszObjId;
        public CRYPT_BLOB Parameters;
    }

}
namespace nsoftware.Sys.Internal.Public
{

    /// <summary>
    /// Embedded by value in CERT_INFO and CERT_REQUEST_INFO, so its size is part of both of those
    /// layouts.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_PUBLIC_KEY_INFO
    {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }

}
namespace nsoftware.Sys.Internal.Public
{

    /// <summary>
    /// Holds two status words that CryptoAPI defines as bit masks, so they are tested with bitwise
    /// operations rather than compared for equality.
    /// </summary>
    internal struct CERT_TRUST_STATUS
    {
        public int dwErrorStatus;
        public int dwInfoStatus;
    }

}
namespace nsoftware.Sys.Internal.Public
{

    /// <summary>
    /// Mirrors CERT_CHAIN_POLICY_STATUS. In CryptoAPI the caller sets cbSize to the structure size
    /// before passing it in.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_CHAIN_POLICY_STATUS
    {
        /// <summary>
        /// Byte size of this structure, which CryptoAPI reads to check which layout the caller
        /// used.
        /// </summary>
        public int cbSize;
        public uint dwError;
        public uint lChainIndex;
        public uint lElementIndex;
        /// <summary>
        /// Untyped pointer whose meaning depends on the policy that was checked; it is left as
        /// void* here.
        /// </summary>
        public unsafe void* pvExtraPolicyStatus;
    }

}
namespace nsoftware.Sys.Internal.Public
{

    /// <summary>
    /// Mirrors CERT_REQUEST_INFO. The attribute array is kept as an untyped pointer together with
    /// its count.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_REQUEST_INFO
    {
        public int dwVersion;
        public CRYPT_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        /// <summary>
        /// cAttribute gives the number of elements behind rgAttribute.
        /// </summary>
        public int cAttribute;
        public unsafe void* rgAttribute;
    }

}
namespace nsoftware.Sys.Internal.Public
{

    /// <summary>
    /// Mirrors CERT_CONTEXT: the encoded certificate bytes, their length, a pointer to the decoded
    /// CERT_INFO and the owning store handle.
    /// </summary>
    internal struct CERT_CONTEXT
    {
        public int dwCertEncodingType;
        /// <summary>
        /// Points at cbCertEncoded bytes of encoded certificate; reading past that count runs
        /// outside the buffer.
        /// </summary>
        public unsafe byte* pbCertEncoded;
        public uint cbCertEncoded;
        /// <summary>
        /// Points at the decoded form of the same certificate, so dereferencing it gives the
        /// CERT_INFO fields declared above.
        /// </summary>
        public unsafe CERT_INFO* pCertInfo;
        public unsafe void* hCertStore;
    }

}
namespace nsoftware.Sys.Internal.Public
{

    /// <summary>
    /// Mirrors the CryptoAPI key blob header. With sequential layout it is 8 bytes: two single-byte
    /// fields at offsets 0 and 1, the short at offset 2 and the int at offset 4, with no padding.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct BLOBHEADER
    {
        internal byte bType;
        internal byte bVersion;
        internal short reserved;
        /// <summary>
        /// Algorithm identifier stored as a 32-bit integer at offset 4.
        /// </summary>
        internal int aiKeyAlg;
    }

}
namespace System.Data.RSSBus.Excel
{

    /// <summary>
    /// Handlers for row update events; both take the sender and an event-args object with the row
    /// details.
    /// </summary>
    internal delegate void RowUpdatingEventHandler(object sender, RowUpdatingEventArgs e);
    internal delegate void RowUpdatedEventHandler(object sender, RowUpdatedEventArgs e);

}
namespace App.Metadata
{

    /// <summary>
    /// Static registry of RSBScript source text keyed by file name. The constructor is private, so
    /// the class is only used through its static methods.
    /// </summary>
    internal class ScriptStore
    {
        /// <summary>
        /// Keys are upper-case names ending in .RSD for tables or .RSB for operations. A Hashtable
        /// with no comparer matches string keys exactly, so "sys_tables.rsd" does not find the
        /// "SYS_TABLES.RSD" entry.
        /// </summary>
        private static Hashtable scripts;
        private ScriptStore()
        {
        }
        /// <summary>
        /// Runs once before the first use of ScriptStore. Hashtable.Add throws on a duplicate key,
        /// so adding an entry under an existing name would make type initialization fail and every
        /// later access would throw.
        /// </summary>
        static ScriptStore()
        {
            scripts = new Hashtable();
            // Connection test table: throws code 501 when the connection has no ExcelFile, copies
            // the optional version, then calls exceladoListTables with the global item as input.
            scripts.Add("SYS_CONNECT.RSD", "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\">  <rsb:info title=\"Sys_Connect\" description=\"This is a system table that allows you to test a connection.\">    <input name=\"ExcelFile\" desc=\"The name of the Excel file to connect.\" />  </rsb:info>  <rsb:check attr=\"_connection.ExcelFile\">    <rsb:set attr=\"global.excelfile\" value=\"[_connection.ExcelFile]\" />    <rsb:else>      <rsb:throw code=\"501\" desc=\"You must specify an Excel file to connect.\" />    </rsb:else>  </rsb:check>    <rsb:check attr=\"_connection.version\">    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>  </rsb:check>    <rsb:call op=\"exceladoListTables\" input=\"global\"/></rsb:script>");
            // Generic data table. It defaults AllowFormula to true, Header to true, Orientation to
            // Vertical, Recalculate to true and IgnoreCalcError to false, then derives
            // headerlocation: Header true with vertical gives TOP, true otherwise gives LEFT, not
            // true with vertical gives NONE, and otherwise NONEVERTICAL. GET runs excelQuery.
            // MERGE and DELETE throw 500 without an ID. MERGE and Post turn every input except
            // table, @x-http-method and id into cell#/value# pairs before calling excelUpdateRow
            // or excelAppend.
            scripts.Add("SYS_DATA.RSD", "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\">    <rsb:info title=\"sys_data\" description=\"This is a system table which provides data from the specified Excel Spreadsheet. Normally you do not use this table directly. It is used when you access data from custom lists.\">        <attr name=\"Id\" desc=\"Name of the item being passed in.\" key=\"true\"/>        <input name=\"*\" desc=\"Input varies depending on the table.\"/>        <input name=\"Table\" desc=\"The name of the table.\" required=\"true\"/>    </rsb:info>    <rsb:check attr=\"_connection.AllowFormula\">\t    <rsb:set attr=\"global.AllowFormula\" value=\"[_connection.AllowFormula]\"/>        <rsb:else>            <rsb:set attr=\"global.AllowFormula\" value=\"true\"/>        </rsb:else>    </rsb:check>    <rsb:check attr=\"_connection.Header\">        <rsb:set attr=\"global.Header\" value=\"[_connection.Header]\"/>        <rsb:else>            <rsb:set attr=\"global.Header\" value=\"true\"/>        </rsb:else>    </rsb:check>    <rsb:check attr=\"_connection.Orientation\">        <rsb:set attr=\"global.Orientation\" value=\"[_connection.Orientation]\"/>        <rsb:else>            <rsb:set attr=\"global.Orientation\" value=\"Vertical\" />        </rsb:else>    </rsb:check>    <rsb:check attr=\"_connection.Recalculate\">        <rsb:set attr=\"global.Recalculate\" value=\"[_connection.Recalculate]\"/>        <rsb:else>            <rsb:set attr=\"global.Recalculate\" value=\"true\"/>        </rsb:else>    </rsb:check>    <rsb:check attr=\"_connection.IgnoreCalcError\">        <rsb:set attr=\"global.IgnoreCalcError\" value=\"[_connection.IgnoreCalcError]\"/>        <rsb:else>            <rsb:set attr=\"global.IgnoreCalcError\" value=\"false\"/>        </rsb:else>    </rsb:check>    <rsb:check attr=\"_connection.Logfile\">        <rsb:set attr=\"global.Logfile\" value=\"[_connection.Logfile]\"/>    </rsb:check>    <rsb:check attr=\"_connection.ExcelFile\">        <rsb:set attr=\"global.file\" value=\"[_connection.ExcelFile]\"/>        <rsb:else>            <rsb:throw code=\"501\" desc=\"You must specify an Excel file to connect.\"/>        </rsb:else>    </rsb:check>    <rsb:check attr=\"_connection.version\">        <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>    </rsb:check>\t\t<rsb:check attr=\"_connection._hashcode\">        <rsb:set attr=\"global.ConnectionId\" value=\"[_connection._hashcode]\"/>\t</rsb:check>\t\t<rsb:check attr=\"_connection.PageSize\">\t\t<rsb:set attr=\"global.PageSize\" value=\"[_connection.PageSize]\"/>\t</rsb:check>\t\t<rsb:check attr=\"_connection.TempDb\">\t\t<rsb:set attr=\"global.TempDb\" value=\"[_connection.TempDb]\"/>\t</rsb:check>    <rsb:check attr=\"_connection.AutoDiscoverColumnType\">        <rsb:set attr=\"global.AutoDiscoverColumnType\" value=\"[_connection.AutoDiscoverColumnType]\"/>    </rsb:check>        <rsb:check attr=\"_connection.FormulaExtension\">        <rsb:set attr=\"global.FormulaExtension\" value=\"[_connection.FormulaExtension]\"/>    </rsb:check>    <rsb:set attr=\"global.EmptyValueReadMode\" value=\"[_connection.EmptyValueReadMode]\"/>    <rsb:set attr=\"global.NullValueReadMode\" value=\"[_connection.NullValueReadMode]\"/>        <rsb:set attr=\"global.excelfile\" value=\"[_connection.ExcelFile]\"/>    <rsb:set attr=\"global.sheet\" value=\"[_input.Table]\"/>    <rsb:equals attr=\"global.Header\" value=\"true\" case=\"ignore\">        <rsb:equals attr=\"global.Orientation\" value=\"vertical\" case=\"ignore\">            <rsb:set attr=\"global.headerlocation\" value=\"TOP\" />            <rsb:else>                <rsb:set attr=\"global.headerlocation\" value=\"LEFT\"/>            </rsb:else>        </rsb:equals>        <rsb:else>            <rsb:equals attr=\"global.Orientation\" value=\"vertical\" case=\"ignore\">                <rsb:set attr=\"global.headerlocation\" value=\"NONE\" />                <rsb:else>                    <rsb:set attr=\"global.headerlocation\" value=\"NONEVERTICAL\"/>                </rsb:else>            </rsb:equals>        </rsb:else>    </rsb:equals>    <rsb:set attr=\"global.Id\" value=\"\"/>    <rsb:check attr=\"_input.ID\">        <rsb:set attr=\"global.Id\" value=\"[_input.ID]\"/>    </rsb:check>    <rsb:script method=\"GET\">        <rsb:set attr=\"_meta.sys:attr@name#1\" value=\"id\"/>        <rsb:set attr=\"_meta.sys:attr@key#1\" value=\"true\"/>        <rsb:set attr=\"global.query\" value=\"\"/>        <rsb:set attr=\"global.criteria\" value=\"[_query.Criteriaq]\"/>        <rsb:set attr=\"global.orderby\" value=\"[_query.OrderByq]\"/>        <rsb:set attr=\"global.limit\" value=\"[_query.Limit]\"/>        <rsb:call op=\"excelQuery\" input=\"global\" ignoreprefix=\"excel\" out=\"out\">            <rsb:push item=\"out\"/>        </rsb:call>    </rsb:script>    <rsb:script method=\"MERGE\">        <rsb:check attr=\"_input.ID\">            <rsb:else>                <rsb:throw code=\"500\" desc=\"Id must be provided to do the operation.\"/>            </rsb:else>        </rsb:check>        <rsb:enum item=\"_input\" attr=\"*\">            <rsb:set attr=\"global.bflag\" value=\"true\"/>            <rsb:equals attr=\"_attr\" value=\"table\">                <rsb:set attr=\"global.bflag\" value=\"false\"/>            </rsb:equals>            <rsb:equals attr=\"_attr\" value=\"@x-http-method\">                <rsb:set attr=\"global.bflag\" value=\"false\"/>            </rsb:equals>            <rsb:equals attr=\"_attr\" value=\"id\">                <rsb:set attr=\"global.Id\" value=\"[_value]\"/>                <rsb:set attr=\"global.bflag\" value=\"false\"/>            </rsb:equals>            <rsb:equals attr=\"global.bflag\" value=\"true\">                <rsb:set attr=\"global.cell#\" value=\"[_attr]\"/>\t\t\t\t<rsb:set attr=\"global.value#\" value=\"[_value]\" />            </rsb:equals>        </rsb:enum>        <rsb:call op=\"excelUpdateRow\" input=\"global\" output=\"outi\">            <rsb:set attr=\"toout.Id\" value=\"[global.Id]\"/>            <rsb:push item=\"toout\"/>        </rsb:call>    </rsb:script>    <rsb:script method=\"Post\">        <rsb:enum item=\"_input\" attr=\"*\">            <rsb:set attr=\"global.bflag\" value=\"true\"/>            <rsb:equals attr=\"_attr\" value=\"table\">                <rsb:set attr=\"global.bflag\" value=\"false\"/>            </rsb:equals>            <rsb:equals attr=\"_attr\" value=\"@x-http-method\">                <rsb:set attr=\"global.bflag\" value=\"false\"/>            </rsb:equals>            <rsb:equals attr=\"_attr\" value=\"id\">                <rsb:set attr=\"global.Id\" value=\"[_value]\"/>                <rsb:set attr=\"global.bflag\" value=\"false\"/>            </rsb:equals>            <rsb:equals attr=\"global.bflag\" value=\"true\">                <rsb:set attr=\"global.cell#\" value=\"[_attr]\"/>\t\t\t\t<rsb:set attr=\"global.value#\" value=\"[_value]\" />            </rsb:equals>        </rsb:enum>        <rsb:call op=\"excelAppend\" input=\"global\" output=\"outi\">            <rsb:set attr=\"toout.Id\" value=\"[outi.Id]\"/>            <rsb:push item=\"toout\"/>        </rsb:call>    </rsb:script>    <rsb:script method=\"DELETE\">        <rsb:check attr=\"_input.ID\">            <rsb:else>                <rsb:throw code=\"500\" desc=\"Id must be provided to do the operation.\"/>            </rsb:else>        </rsb:check>        <rsb:set attr=\"global.count\" value=\"1\"/>        <rsb:call op=\"excelDeleteRow\" input=\"global\" output=\"outi\">            <rsb:set attr=\"toout.Id\" value=\"[global.Id]\"/>            <rsb:push item=\"toout\"/>        </rsb:call>    </rsb:script></rsb:script>");
            // Disconnect table: copies the connection hash code into ConnectionId and calls
            // excelCloseConnection with no input item.
            scripts.Add("SYS_DISCONNECT.RSD", "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\">  <rsb:info title=\"sys_disconnect\" description=\"This is a system table that allows you to disconnect a connection.\">  </rsb:info>  <rsb:set attr=\"ConnectionId\" value=\"[_connection._hashCode]\"/>  <rsb:call op=\"excelCloseConnection\"/>  </rsb:script>");
            // Column listing. It forces limit 1, headeronly true, recalculate false and
            // ignorecalcerror true, and sets headerlocation only when the connection defines
            // Header. Each column returned by excelGet is pushed, and a column named Id in any
            // letter case is marked as key and read-only.
            scripts.Add("SYS_TABLECOLUMNS.RSD", "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\">    <rsb:info title=\"sys_tablecolumns\" description=\"This scripts lists the table-columns.\">        <attr name=\"ColumnName\" desc=\"The name of the column.\"/>        <attr name=\"IsKey\" desc=\"Whether or no the column is a key.\" xs:type=\"boolean\"/>        <attr name=\"SystemDataType\" desc=\"The datatype of the column.\"/>        <attr name=\"IsReadOnly\" desc=\"Whether or not the column is read-only.\" xs:type=\"boolean\"/>        <attr name=\"Description\" desc=\"The description of the column.\"/>        <input name=\"TableName\" desc=\"The name of the table to describe.\"/>    </rsb:info>    <rsb:check attr=\"_connection.ExcelFile\">        <rsb:set attr=\"global.file\" value=\"[_connection.ExcelFile]\"/>        <rsb:else>            <rsb:throw code=\"501\" desc=\"You must specify an Excel file to connect.\"/>        </rsb:else>    </rsb:check>    <rsb:check attr=\"_connection.version\">        <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>    </rsb:check>    <rsb:check attr=\"_connection.AutoDiscoverColumnType\">        <rsb:set attr=\"global.AutoDiscoverColumnType\" value=\"[_connection.AutoDiscoverColumnType]\"/>    </rsb:check>    <rsb:check attr=\"_connection.EmptyTextMode\">        <rsb:set attr=\"global.EmptyTextMode\" value=\"[_connection.EmptyTextMode]\"/>    </rsb:check>    <rsb:set attr=\"global.excelfile\" value=\"[_connection.ExcelFile]\"/>\t<rsb:set attr=\"global.recalculate\" value=\"false\"/>    <rsb:set attr=\"global.ignorecalcerror\" value=\"true\"/>    <rsb:set attr=\"global.sheet\" value=\"[_input.TableName]\"/>    <rsb:set attr=\"global.limit\" value=\"1\"/>    <rsb:check attr=\"_connection.Header\">        <rsb:equals attr=\"_connection.Header\" value=\"true\" case=\"ignore\">            <rsb:equals attr=\"_connection.Orientation\" value=\"Vertical\" case=\"ignore\">                <rsb:set attr=\"global.headerlocation\" value=\"TOP\"/>                <rsb:else>                    <rsb:set attr=\"global.headerlocation\" value=\"LEFT\"/>                </rsb:else>            </rsb:equals>            <rsb:else>                <rsb:equals attr=\"_connection.Orientation\" value=\"Vertical\" case=\"ignore\">                    <rsb:set attr=\"global.headerlocation\" value=\"NONE\"/>                    <rsb:else>                        <rsb:set attr=\"global.headerlocation\" value=\"NONEVERTICAL\"/>                    </rsb:else>                </rsb:equals>            </rsb:else>        </rsb:equals>    </rsb:check>        <rsb:check attr=\"_connection.FormulaExtension\">        <rsb:set attr=\"global.FormulaExtension\" value=\"[_connection.FormulaExtension]\"/>    </rsb:check>    <rsb:set attr=\"global.headeronly\" value=\"true\"/>    <rsb:call op=\"excelGet\" input=\"global\" output=\"out\">        <!--push the primary key column-->        <rsb:set attr=\"column.ColumnName\" value=\"[out.ColumnName]\"/>        <rsb:set attr=\"column.SystemDataType\" value=\"[out.DataType]\"/>        <rsb:set attr=\"column.TableName\" value=\"[_input.TableName]\"/>        <rsb:set attr=\"column.IsKey\" value=\"false\"/>        <rsb:set attr=\"column.IsReadOnly\" value=\"false\"/>        <rsb:set attr=\"column.Description\" value=\"The column is auto generated mapped to a column in the worksheet.\"/>                <rsb:equals attr=\"column.ColumnName\"  value=\"Id\" case=\"ignore\">            <rsb:set attr=\"column.IsKey\" value=\"true\"/>            <rsb:set attr=\"column.IsReadOnly\" value=\"true\"/>            <rsb:set attr=\"column.Description\" value=\"The primary key of the table.\"/>        </rsb:equals>        <rsb:push item=\"column\"/>    </rsb:call></rsb:script>");
            // Table listing: when TableName is given it is echoed back as a single row without
            // opening the workbook; otherwise each name from exceladoListTables is pushed.
            scripts.Add("SYS_TABLES.RSD", "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\">  <rsb:info title=\"sys_tables\" description=\"This is a system table which provides a list of tables.\">    <attr name=\"TableName\" desc=\"The name of the table.\" />  </rsb:info>  <rsb:check attr=_connection.ExcelFile>    <rsb:set attr=global.excelfile value=[_connection.ExcelFile] />    <rsb:else>      <rsb:throw code=\"501\" desc=\"You must specify an Excel file to connect.\" />    </rsb:else>  </rsb:check>    <rsb:check attr=_connection.version>    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>  </rsb:check>    <rsb:check attr=\"_input.TableName\">    <rsb:set attr=\"table.TableName\" value=\"[_input.TableName]\" />    <rsb:push item=\"table\" />    <rsb:else>      <rsb:call op=\"exceladoListTables\" output=\"outTable\" input=\"global\">        <rsb:set attr=\"table.TableName\" value=\"[outTable.tablename]\" />        <rsb:push item=\"table\" />      </rsb:call>    </rsb:else>  </rsb:check></rsb:script>");
            // Contains only an info block with no calls or pushes, so querying it returns no rows.
            scripts.Add("SYS_VIEWS.RSD", "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\">  <rsb:info title=\"Sys_Views\" description=\"This is a system table which provides a listing of views.  By default, there are no views for the Excel Data Provider.\">    <input name=\"TableName\" desc=\"The name of the table to filter.\" default=\"\" />  </rsb:info></rsb:script>");
            // Copies file, sheet, range and name from the input, adds version when the connection
            // has it, and pushes the excelAddNamedRange result with the excel prefix ignored.
            scripts.Add("ADDNAMEDRANGE.RSB", "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\">  <rsb:info title=\"AddNamedRange\" description=\"Add a new named range in an excel workbook.\">    <input name=\"file\"        desc=\"The path to the Excel workbook.\" required=\"true\" />    <input name=\"sheet\"       desc=\"The name of the Excel worksheet you want to create the Named Range in.\" default=\"sheet1\" required=\"true\"/>    <input name=\"range\"       desc=\"The range that you want to name (for example: A1:C4).\" required=\"true\" />\t<input name=\"name\"        desc=\"The name you want to set for the range.\" required=\"true\" />        <output name=\"name\"       desc=\"The custom name created.\" />    <output name=\"range\"      desc=\"The range specified by the name.\" />  </rsb:info>  <rsb:set attr=\"global.file\"  value=\"[_input.file]\" />  <rsb:set attr=\"global.sheet\" value=\"[_input.sheet]\" />  <rsb:set attr=\"global.range\" value=\"[_input.range]\" />  <rsb:set attr=\"global.name\"  value=\"[_input.name]\" />    <rsb:check attr=_connection.version>    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>  </rsb:check>\t\t  <rsb:call op=\"excelAddNamedRange\" input=global output=\"out\" ignoreprefix=\"excel\">    <rsb:push item=out />  </rsb:call></rsb:script>");
            // columnnames and overwrite are copied only when supplied. The file and sheet outputs
            // are taken from the excel:-prefixed results of excelCreate, so the returned sheet
            // name can differ from the one requested.
            scripts.Add("CREATEWORKSHEET.RSB", "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\">  <rsb:info title=\"CreateWorksheet\" description=\"Creates a new worksheet in an excel workbook. If the workbook does not exist, the workbook will also be created.\">    <input name=\"file\"        desc=\"The path to the Excel workbook.\" required=\"true\" />    <input name=\"sheet\"       desc=\"The name of the Excel worksheet to create inside the workbook.\" default=\"sheet1\" required=\"true\"/>    <input name=\"columnnames\" desc=\"Comma-separated list of column names to add to the new spreadsheet. Column names cannot contain whitespace.\" />\t<input name=\"overwrite\"   desc=\"If true, the file will get overwritten if it already exists.\" />        <output name=\"file\"       desc=\"The name of Excel workbook that has been updated.\" />    <output name=\"sheet\"      desc=\"The name of the Excel worksheet created inside the workbook. May be different from the 'sheet' specified if the name conflicts with an existing sheet.\" />  </rsb:info>  <rsb:set attr=global.file value=\"[_input.file]\" />  <rsb:set attr=global.sheet value=\"[_input.sheet]\" />  <rsb:check attr=\"_input.columnnames\">\t<rsb:set attr=global.columnnames value=\"[_input.columnnames]\" />  </rsb:check>  <rsb:check attr=\"_input.overwrite\">\t<rsb:set attr=global.overwrite value=\"[_input.overwrite]\" />  </rsb:check>  <rsb:check attr=_connection.version>    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>  </rsb:check>\t\t  <rsb:call op=\"excelCreate\" input=global output=\"out\">    <rsb:set attr=\"file\" value=\"[excel:file]\"/>    <rsb:set attr=\"sheet\" value=\"[excel:sheet]\"/>  </rsb:call></rsb:script>");
            // Copies file, sheet and name, then pushes the excelRemoveNamedRange result with the
            // excel prefix ignored.
            scripts.Add("REMOVENAMEDRANGE.RSB", "<rsb:script xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\">  <rsb:info title=\"RemoveNamedRange\" description=\"Remove a named range from an excel workbook.\">    <input name=\"file\"        desc=\"The path to the Excel workbook.\" />    <input name=\"sheet\"       desc=\"The name of the Excel worksheet where the Named Range is located.\" default=\"sheet1\" required=\"true\"/>\t<input name=\"name\"        desc=\"The named range you want to delete from the workbook.\" required=\"true\" />    <output name=\"name\"       desc=\"The name range that was deleted.\" />  </rsb:info>  <rsb:set attr=\"global.file\" value=\"[_input.file]\" />  <rsb:set attr=\"global.sheet\" value=\"[_input.sheet]\" />  <rsb:set attr=\"global.name\"  value=\"[_input.name]\" />    <rsb:check attr=_connection.version>    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>  </rsb:check>\t\t  <rsb:call op=\"excelRemoveNamedRange\" input=global output=\"out\" ignoreprefix=\"excel\">    <rsb:push item=out />  </rsb:call></rsb:script>");
        }
        /// <summary>
        /// Returns the script text for an exact key match, or null when the name is not registered.
        /// For example, "SYS_VIEWS.RSD" returns its XML, while "Sys_Views.rsd" returns null. A null
        /// name makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static string GetScript(string name)
        {
            string resultValue = null;
            bool containsQuery = false;
            containsQuery = scripts.ContainsKey(name);
            if (containsQuery)
            {
                resultValue = (string)scripts[name];
            }
            return resultValue;
        }
        /// <summary>
        /// Builds a new array sized to the current entry count (nine after the static constructor),
        /// so changes the caller makes to it do not affect the store. The order follows Hashtable
        /// enumeration, not the order in which entries were added.
        /// </summary>
        public static string[] GetScriptNames()
        {
            IDictionaryEnumerator enumerator = scripts.GetEnumerator();
            string[] names = new string[scripts.Count];
            int index = 0;
            for (; enumerator.MoveNext(); )
            {
                names[index++] = (string)enumerator.Key;
            }
            return names;
        }
    }
}
namespace MelmeTro.SSRS
{

    /// <summary>
    /// Translates command enums between System.Data and Reporting Services data processing. Any
    /// value without a matching case throws NotImplementedException instead of picking a fallback.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Only StoredProcedure, TableDirect and Text are mapped, each to the member with the same
        /// name. Any other numeric value cast to CommandType reaches the default branch and throws.
        /// </summary>
        public static Microsoft.ReportingServices.DataProcessing.CommandType ConvertToReportCommandType(System.Data.CommandType commandType)
        {
            switch (commandType)
            {
                case System.Data.CommandType.StoredProcedure:
                    return Microsoft.ReportingServices.DataProcessing.CommandType.StoredProcedure;
                case System.Data.CommandType.TableDirect:
                    return Microsoft.ReportingServices.DataProcessing.CommandType.TableDirect;
                case System.Data.CommandType.Text:
                    return Microsoft.ReportingServices.DataProcessing.CommandType.Text;
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Inverse of ConvertToReportCommandType over the same three members; any other value
        /// throws.
        /// </summary>
        public static System.Data.CommandType ConvertToDataCommandType(Microsoft.ReportingServices.DataProcessing.CommandType commandType)
        {
            switch (commandType)
            {
                case Microsoft.ReportingServices.DataProcessing.CommandType.StoredProcedure:
                    return System.Data.CommandType.StoredProcedure;
                case Microsoft.ReportingServices.DataProcessing.CommandType.TableDirect:
                    return System.Data.CommandType.TableDirect;
                case Microsoft.ReportingServices.DataProcessing.CommandType.Text:
                    return System.Data.CommandType.Text;
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Only SchemaOnly and SingleResult map. Default, CloseConnection, KeyInfo,
        /// SequentialAccess and SingleRow all throw. CommandBehavior is a flags enum, so a
        /// combination such as SchemaOnly | KeyInfo matches no case and also throws.
        /// </summary>
        public static Microsoft.ReportingServices.DataProcessing.CommandBehavior ConvertToReportCommandBehavior(System.Data.CommandBehavior behavior)
        {
            switch (behavior)
            {
                case System.Data.CommandBehavior.SchemaOnly:
                    return Microsoft.ReportingServices.DataProcessing.CommandBehavior.SchemaOnly;
                case System.Data.CommandBehavior.SingleResult:
                    return Microsoft.ReportingServices.DataProcessing.CommandBehavior.SingleResult;
                case System.Data.CommandBehavior.CloseConnection:
                case System.Data.CommandBehavior.Default:
                case System.Data.CommandBehavior.KeyInfo:
                case System.Data.CommandBehavior.SequentialAccess:
                case System.Data.CommandBehavior.SingleRow:
                    throw new System.NotImplementedException();
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Maps back only SchemaOnly and SingleResult; every other Reporting Services behavior
        /// throws NotImplementedException.
        /// </summary>
        public static System.Data.CommandBehavior ConvertToDataCommandBehavior(Microsoft.ReportingServices.DataProcessing.CommandBehavior behavior)
        {
            switch (behavior)
            {
                case Microsoft.ReportingServices.DataProcessing.CommandBehavior.SchemaOnly:
                    return System.Data.CommandBehavior.SchemaOnly;
                case Microsoft.ReportingServices.DataProcessing.CommandBehavior.SingleResult:
                    return System.Data.CommandBehavior.SingleResult;
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
namespace MelmeTro
{

    /// <summary>
    /// A function callable with positional arguments; Evaluate receives them as an object array and
    /// returns one untyped result.
    /// </summary>
    public interface ICustomFunction
    {
        object Evaluate(object[] args);
    }

}
namespace MelmeTro
{

    /// <summary>
    /// Named string attributes, some multi-valued. GetAttrCount gives the number of values under a
    /// name, and the index overloads of GetAttr and SetAttr address single values. ListAttrs and
    /// ClearAttrs can be scoped to a name prefix.
    /// </summary>
    public interface RSBItem
    {
        string GetNamespace(string prefix);
        void SetNamespace(string prefix, string ns);
        string GetAttr(string attr);
        string GetAttr(string attr, int index);
        int GetAttrCount(string attr);
        string[] ListAttrs();
        string[] ListAttrs(string prefix);
        void SetAttr(string name, string value);
        void SetAttr(string name, string value, int index);
        void ClearAttrs(string prefix);
        /// <summary>
        /// Copies attributes from another item into this one.
        /// </summary>
        void CopyFrom(MelmeTro.RSBItem item);
    }

}
namespace MelmeTro
{

    /// <summary>
    /// Execution context given to an operation: access to its input, output and meta items, item
    /// creation and pushing, path mapping, feed calls and service lookup by name.
    /// </summary>
    public interface RSBContext
    {
        RSBItem GetInputItem();
        RSBItem GetOutputItem();
        RSBItem GetMetaItem();
        int GetInputCount(string attr);
        string GetInput(string attr);
        string GetInput(string attr, int index);
        void SetOutput(string attr, string value);
        void SetOutput(string attr, string value, int index);
        void Clear(string prefix);
        RSBItem CreateItem();
        /// <summary>
        /// The overload without arguments and the one taking a title and description both push an
        /// item; they differ only in the extra title and description.
        /// </summary>
        void PushItem();
        void PushItem(string title, string description);
        string MapPath(string path);
        /// <summary>
        /// Each Call overload adds one more argument to the previous one: an input item, then a
        /// callback that receives items, then an output item, then a meta item.
        /// </summary>
        void Call(string feed);
        void Call(string feed, RSBItem inputItem);
        void Call(string feed, RSBItem inputItem, RSBCallback cb);
        void Call(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem);
        void Call(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem, RSBItem metaItem);
        /// <summary>
        /// Unlike Call, returns the resulting items as an array instead of delivering them through
        /// a callback.
        /// </summary>
        RSBItem[] GetFeed(string url, RSBItem inputItem);
        /// <summary>
        /// Returns an untyped service object looked up by name, so the caller casts it to an
        /// interface such as RSBLogService or RSBFileService.
        /// </summary>
        object GetService(string name);
    }

}
namespace MelmeTro
{

    /// <summary>
    /// A pluggable operation: Info returns its description text and Exec does the work against the
    /// supplied context.
    /// </summary>
    public interface RSBOperation
    {
        string Info();
        void Exec(MelmeTro.RSBContext ctx);
    }

}
namespace MelmeTro
{

    /// <summary>
    /// Formats an array of values using an array of parameters into one string.
    /// </summary>
    public interface RSBFormatter
    {
        string Format(string[] value, string[] param);
        string Info();
    }

}
namespace MelmeTro
{

    /// <summary>
    /// Formats a whole item, rather than a value list, using the given parameters.
    /// </summary>
    public interface RSBItemFormatter
    {
        string FormatItem(RSBItem item, string[] param);
        string Info();
    }

}
namespace MelmeTro
{

    /// <summary>
    /// Produces output in three pieces: a start built from the meta item and parameters, one string
    /// per item, and an end taking no arguments.
    /// </summary>
    public interface GalveMexFormatter
    {
        string FeedStart(RSBItem metaItem, string[] param);
        string FormatItem(RSBItem item);
        string FeedEnd();
        string Info();
    }

}
namespace MelmeTro
{

    /// <summary>
    /// Reduced item with single-valued attributes. SetAttr returns a string here, unlike the void
    /// SetAttr on RSBItem.
    /// </summary>
    public interface RSBBasicItem
    {
        string GetAttr(string name);
        string SetAttr(string name, string value);
        string[] ListAttrs();
        string GetName();
    }

}
namespace MelmeTro
{

    /// <summary>
    /// Logging sink accepting an exception, a plain error message, or a message tagged with a
    /// caller-chosen type string.
    /// </summary>
    public interface RSBLogService
    {
        void LogError(System.Exception exception);
        void LogError(string message);
        void Log(string type, string message);
    }

}
namespace MelmeTro
{

    /// <summary>
    /// Language-level services: writing output, importing a library under a namespace and prefix,
    /// formatting by formatter name, and reading or storing named items.
    /// </summary>
    public interface RSBLanguageService
    {
        void Write(string data);
        void RsbImport(string lib, string ns, string prefix);
        /// <summary>
        /// The three Format overloads take the formatter name and differ only in the source: a
        /// value array, an item, or a feed name.
        /// </summary>
        string Format(string formatter, string[] values, string[] param);
        string Format(string formatter, RSBItem item, string[] param);
        string Format(string formatter, string feed, string[] param);
        RSBItem GetItem(string name);
        void SetItem(string name, RSBItem item);
    }

}
namespace MelmeTro
{

    /// <summary>
    /// File access through the host. Access mode is passed as a string with a truncate flag, and
    /// GetLastModified returns the timestamp as a long.
    /// </summary>
    public interface RSBFileService
    {
        System.IO.Stream Open(string path, string access, bool truncate);
        System.IO.Stream OpenWrite(string path, string access, bool truncate);
        void Move(string sourcePath, string targetPath);
        void Delete(string path);
        void CreateDir(string path);
        string GetFileName(string path);
        long GetLastModified(string path);
    }

}
namespace MelmeTro
{

    /// <summary>
    /// Each getter returns object, so callers must cast to the host's request, response or context
    /// types.
    /// </summary>
    public interface RSBHttpService
    {
        object GetRequest();
        object GetResponse();
        object GetContext();
    }
}
namespace MelmeTro
{

    /// <summary>
    /// Fires a named event either asynchronously, reporting results through the callback, or
    /// synchronously, returning the result items directly.
    /// </summary>
    public interface RSBEventService
    {
        void FireEventAsync(string eventName, RSBItem item, RSBEventCallback callback);
        RSBItem[] FireEventSync(string eventName, RSBItem item);
    }
}
namespace MelmeTro
{
    /// <summary>
    /// Receives items one at a time as a call produces them.
    /// </summary>
    public interface RSBCallback
    {
        void FireItem(RSBItem item);
    }
}
namespace MelmeTro
{

    /// <summary>
    /// Receives all result items of an asynchronous event in one array when it finishes.
    /// </summary>
    public interface RSBEventCallback
    {
        void OnComplete(RSBItem[] results);
    }
}
namespace MelmeTro.ExcelOps.calc
{

    /// <summary>
    /// Kinds of spreadsheet cell content, with explicit integer values 0 to 8; renumbering a member
    /// changes the integer that any cast to or from int produces.
    /// </summary>
    public enum CellKind
    {
        Str = 0,
        General = 1,
        Boolean = 2,
        DateTime = 3,
        Error = 4,
        InlineString = 5,
        Number = 6,
        SharedString = 7,
        /// <summary>
        /// Value 8 is the catch-all member, spelled as it stands.
        /// </summary>
        Unkown = 8,
    }
}
