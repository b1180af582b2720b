/*
 * Renders a static help page that walks through an AS2 exchange in seven steps. These run from EDI
 * document preparation, packaging by compression, signing and encryption, and HTTP or HTTPS
 * delivery, through unpackaging, back-end processing, the MDN reply and the sender's MDN checks.
 * Exec checks whether it is running nested, and only at top level does it create a response and
 * set a same-origin framing header. It then writes the page as one HTML literal with a centred
 * diagram image, followed by two marker strings. GetRootKeyWord and ExecRSB let the page act as
 * its own IKeywordResolver root and apply the context through HelpPageBase.
 */
using QuadeRix;

namespace MelmeTro.help.mft
{
/// <summary>
/// Exec here differs from the sibling pages in this folder only in the HTML literal it writes.
/// </summary>
internal sealed class pg_as2breakdown_rst : HelpPageBase, IKeywordResolver
{
    /// <summary>
    /// Uses the same base arguments as the other pages in this folder: three nulls and the "*"
    /// value.
    /// </summary>
    public pg_as2breakdown_rst() : base(null, null, null, "*") { }

    protected internal override void Exec(ScriptContext ctxi)
    {
        // The accessor comes from ContextFactory on every call; nothing is kept on the page
        // between calls.
        IFileAccessor accessor = ContextFactory.CreateWrapper();
        IDirectoryWriter response;
        // Nested is true if the accessor is null or the depth is over one, so an accessor with
        // depth 1 is the only case that sets the header.
        bool nested = accessor == null || ctxi.Format.Validity.Depth() > 1;
        // Guarding on nested also keeps CreateResponse from being called on a null accessor.
        if (!nested)
        {
            response = accessor.CreateResponse();
            // SAMEORIGIN lets browsers frame this page only from pages of the same origin.
            response.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
        // The literal holds the full page: stylesheets linked with relative paths, a layout table
        // with a 290px minimum left column, the seven AS2 steps as bold-headed paragraphs, and the
        // diagram image loaded from img/AS2-Diagram.png at 622 by 573 pixels. The script tags come
        // last, so the markup above exists when they run.
        PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> What Happens in an AS2 Exchange</h1>\r\n\r\n\r\n\r\n\r\r\n<p>For all of its complexity in terms of its applications, AS2 boils down to two basic parts: \r\nA document is sent from an AS2 sender to an AS2 receiver via HTTP, a very flexible client-server\r\n\t\tprotocol that serves as the backbone of the World Wide Web. The receiver \r\nacknowledges the transfer by providing the sender with a receipt.</p>\r\r\n\r\r\n<p>The following illustration \r\ndemonstrates the different steps that are taken in further detail.</p>\r\r\n\r\r\n<p><br /><center><img src=\"img/AS2-Diagram.png\" height=573 width=622/></center></p>\r\r\n\r\r\n<p><b>Step 1: EDI Document Preparation</b></p>\r\r\n\r\r\n<p>In an AS2 exchange, any type of document can be sent, from a text file to a PDF. Typically, \r\nhowever, most trading partners will implement a standard for specific document types. </p>\r\r\n\r\r\n<p>    The most \r\ncommon document types are EDI X12 documents (.x12 or .edi files), EDIFACT documents (.edifact files),\r\nor XML files (.xml files)\r\nThe preparation of the document takes place before the AS2 \r\ncommunication begins.</p>\r\r\n\r\r\n<p>EDI (Electronic Data Interchange) is a general term for the transfer of\r\n  \tdocuments between trading partners and the standards that are adhered to. It \r\n  \tis also represented as EDIINT (EDI over the Internet).\r\n</p>\r\r\n\r\r\n<p><b>Step 2: AS2 Packaging</b></p>\r\r\n\r\r\n<p>The AS2 document is prepared for sending. This consists of three types of document transformation.\r\nIf the document consists of data that is compressible (i.e., not binary data), the \r\ndocument may be <i>compressed</i> using the zlib compression algorithm to reduce the size of the transported data. The data is \r\ntypically <i>signed</i> using the private key of the sender to ensure the sender's identity\r\nas the creator of the document (usually with the SHA-1 signing algorithm). Finally, the data \r\nmay be <i>encrypted</i> using the receiver's public key so only the trading partner will be \r\nable to read the data (usually using the 3DES encryption algorithm). This step may\r\nbe skipped if the data is going to be delivered by a secure transport mechanism, such as \r\nHTTPS.</p>\r\r\n\r\r\n<p>S/MIME is the set of standards used for encryption and signing of a message/document. It not only governs the functions of signing and encryption, but it also provides standards for the formatting of the final message so that a compliant reader will be able to easily identify the structure of the message.\r\n</p>\r\r\n\r\r\n<p><b>Step 3: HTTP/S Delivery</b></p>\r\r\n\r\r\n<p>The prepared document is then delivered to the trading partner over the Internet to the \r\ntrading partner's Web server over the HTTP or HTTPS protocol.</p>\r\r\n\r\r\n<p><b>Step 4: AS2 Unpackaging</b></p>\r\r\n\r\r\n<p>The receiver of the prepared document then unpackages to retrieve the EDI document. If the \r\ndata was encrypted, the prepared document is then <i>decrypted</i> using the receiver's \r\nprivate key. If the data was signed, the signature on the document is <i>verified</i> \r\nusing the sender's public key to ensure the identity of the sender. If the document has\r\nbeen compressed, the prepared document is then <i>decompressed</i> to produce the \r\noriginal EDI document. </p>\r\r\n\r\r\n<p><b>Step 5: EDI Processing</b></p>\r\r\n\r\r\n<p>At this point, the AS2 receiver passes the unpackaged EDI document to any back-end process\r\nthat handles the data to perform any additional business logic. Now, the EDI\r\ndocument is parsed and the receiver may even initiate a new AS2 transaction where the \r\nroles of sender and receiver are reversed. In particular with EDI-X12 documents, a 997\r\nFunctional Acknowledgement is often sent to the original sender to signify that the \r\noriginal EDI document was processed in the back-end business logic.</p>\r\r\n\r\r\n<p><b>Step 6: MDN Reply</b></p>\r\r\n\r\r\n<p>The receiver sends back an MDN (Message Delivery Notification) to the sender, in most cases <i>signed</i> with the \r\nreceiver's private key. The MDN is a receipt that is returned \r\n\t\tin an AS2 exchange and used to report to the sender what was received and whether\r\n\t\tor not it was received successfully.\r\n    </p>\r\r\n\r\r\n<p>    The MDN contains information about whether or not the \r\ndocument was successfully unpackaged, as well as a message digest that is calculated\r\nover the received payload. The MDN is then returned to the sender in one of two ways,\r\ndepending on how the sender asked for the MDN to be delivered. In a <i>synchronous</i>\r\ntransaction, the receiver returns the MDN in the HTTP reply from the receiver's Web\r\nserver. In an <i>asynchronous</i> transaction, the HTTP reply contains a simple \r\nacknowledgement (200 OK), and the MDN is returned over a separate connection (this is \r\nusually the case if the unpackaging of the AS2 transmission is expected to take a \r\nwhile).</p>\r\r\n\r\r\n<p><b>Step 7: MDN processing</b></p>\r\r\n\r\r\n<p>When the sender receives the MDN from the receiver, the MDN signature will be <i>verified</i>\r\nif the MDN was signed. The status of the MDN will be checked to see if the receiver was \r\nsuccessful in processing the transaction, or if they encountered an error that was \r\nreported in the MDN. Finally, the message digest reported in the MDN is matched against\r\na message digest that was calculated over the EDI data that was sent. With a signed MDN,\r\nthe sender can verify that the receiver of the message received the entire contents of the\r\nEDI document as it was intended to be delivered.\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
        // The BEGIN and END markers are separate writes placed after the body, with nothing
        // emitted between them.
        PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
        PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }

    public HelpPageBase GetRootKeyWord()
    {
        // Returns the page instance, so resolving the root keyword never leaves this object.
        return this;
    }

    public void ExecRSB(ScriptContext ctxi)
    {
        // Passes this page and the caller's context to the static ApplyContext; the page writes
        // nothing here itself.
        HelpPageBase.ApplyContext(this, ctxi);
    }

}}
