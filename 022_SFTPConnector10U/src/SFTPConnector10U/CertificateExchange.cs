/*
 * Builds and reads EDIINT certificate exchange XML, requests and responses, for one exchange. The
 * requestId, partner name and MessageOriginated text sit in Connection holders that the builders
 * and parsers share. The builders fill requestId and MessageOriginated only while they are empty,
 * so a request and a response built from one instance carry the same values. Parse fills those
 * holders from incoming XML and appends one TrustCertificateRequest per TrustRequest or
 * TrustResponse element. AttachCertificate then hands certificate bytes to the entry whose
 * ContentId matches.
 */
using System.Collections;
using MelmeTro;

namespace SFTPConnector10U
{
    internal sealed class CertificateExchange
    {
        private Connection requestId = new Connection();
        private Connection partnerName = new Connection();
        private Connection messageOriginated = new Connection();
        /// <summary>
        /// Trust entries in document order. The builders emit them in this order, and the parsers
        /// only append, so parsing twice on one instance keeps the earlier entries.
        /// </summary>
        private ObjectList trustItems = new ObjectList();
        /// <summary>
        /// Passed unchanged to each trust entry's build call; it starts as true.
        /// </summary>
        private bool enabled = true;

        /// <summary>
        /// Fills requestId from GetFirstItem only while it is empty, so the first call fixes the
        /// value and later builds reuse it. A non-empty requestId read by a parser is kept instead.
        /// </summary>
        public string GetRequestId()
        {
            if ((requestId.GetLength() == 0))
            {
                requestId.SetValue(GetFirstItem());
            }
            return (string)(requestId.GetValue());
        }

        public ObjectList Certificates()
        {
            return (trustItems as ObjectList);
        }

        public bool IsEnabled()
        {
            return enabled;
        }

        public void SetPartnerName(string b)
        {
            partnerName.SetValue(b);
        }

        public void SetEnabled(bool b)
        {
            enabled = b;
        }

        /// <summary>
        /// Writes the root element with the requestId attribute, then TradingPartnerInfo with the
        /// AS2-qualified partner name and MessageOriginated. After that come the trust fragments,
        /// and last the closing tag, which has no trailing line break.
        /// </summary>
        public string BuildRequestXml()
        {
            TextBuffer b = new TextBuffer();
            b.Append("<?xml version=\"1.0\" standalone=\"yes\"?>\r\n");
            b.Append("<EDIINTCertificateExchangeRequest\r\n");
            b.Append("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
            b.Append("");
            b.Append("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
            b.Append((StringJoiner2.Concat<string, string, string>("   requestId=\"", GetRequestId(), "\">\r\n", 420, 432)));
            b.Append("  <TradingPartnerInfo>\r\n");
            b.Append((StringJoiner2.Concat<string, string, string>("    <Name qualifier=\"AS2\">", partnerName.GetValue(), "</Name>\r\n", 517, 529)));
            b.Append("    <MessageOriginated>\r\n");
            b.Append((StringJoiner2.Concat<string, string, string>("      ", GetMessageOriginated(), "\r\n", 313, 301)));
            b.Append("    </MessageOriginated>\r\n");
            b.Append("  </TradingPartnerInfo>\r\n");
            // Each entry contributes its own request fragment, placed after TradingPartnerInfo and
            // inside the root.
            int c = 0;
            while ((c < trustItems.GetCount()))
            {
                b.Append(((TrustCertificateRequest)(trustItems.GetElementAt(c))).BuildTrustRequest(enabled));
                ++c;
            }
            b.Append("</EDIINTCertificateExchangeRequest>");
            string d = ((string)(b.ToText()));
            return (d);
        }

        /// <summary>
        /// Same layout as the request builder. It differs in the declaration, which has no
        /// standalone attribute, in the trailing CRLF after the closing tag, and in calling
        /// BuildTrustResponse on each entry.
        /// </summary>
        public string BuildResponseXml()
        {
            TextBuffer b = new TextBuffer();
            b.Append("<?xml version=\"1.0\"?>\r\n");
            b.Append("<EDIINTCertificateExchangeResponse\r\n");
            b.Append("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
            b.Append("");
            b.Append("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
            b.Append((StringJoiner2.Concat<string, string, string>("   requestId=\"", GetRequestId(), "\">\r\n", 281, 269)));
            b.Append("  <TradingPartnerInfo>\r\n");
            b.Append((StringJoiner2.Concat<string, string, string>("    <Name qualifier=\"AS2\">", partnerName.GetValue(), "</Name>\r\n", 513, 533)));
            b.Append("    <MessageOriginated>\r\n");
            b.Append((StringJoiner2.Concat<string, string, string>("      ", GetMessageOriginated(), "\r\n", 468, 448)));
            b.Append("    </MessageOriginated>\r\n");
            b.Append("  </TradingPartnerInfo>\r\n");
            int c = 0;
            while ((c < trustItems.GetCount()))
            {
                b.Append(((TrustCertificateRequest)(trustItems.GetElementAt(c))).BuildTrustResponse(enabled));
                ++c;
            }
            b.Append("</EDIINTCertificateExchangeResponse>\r\n");
            string d = ((string)(b.ToText()));
            return (d);
        }

        /// <summary>
        /// Returns 1 when the text has a request root, 2 when it has a response root, and 0 when it
        /// has neither, in which case no fields or entries are changed.
        /// </summary>
        public int Parse(string b)
        {
            XmlDomBuilder c = new XmlDomBuilder(null, new object());
            c.SetDomMode(true);
            c.AppendText(b);
            // The request root is tested first, so a document is treated as a response only when
            // it has no request root.
            if ((c.NodeExists("/EDIINTCertificateExchangeRequest") == true))
            {
                this.ParseRequest(c);
                return 1;
            }

            else if ((c.NodeExists("/EDIINTCertificateExchangeResponse") == true))
            {
                this.ParseResponse(c);
                return 2;
            }

            return 0;
        }

        /// <summary>
        /// Trims the ContentId, then loads the given bytes and string into the first trust entry
        /// whose ContentId matches it, ignoring case.
        /// </summary>
        public void AttachCertificate(string b, byte[] c, string d)
        {
            // Drops the first character when the check against "<" passes, and the last when the
            // check against ">" passes, so an id carried in angle brackets is compared without
            // them.
            if ((NameComponent.CheckPrefix<string, string>(b, "<", 'Q', '\u001E') == true))
            {
                b = (PemCodec.SubstringFrom(b, 1));
            }

            if ((TcpConnection.EvaluateState<string, string>(b, ">", 783, 824) == true))
            {
                b = (PemCodec.Substring(b, 0, (((string)(b)).Length - 1)));
            }

            int h = 0;
            while ((h < trustItems.GetCount()))
            {
                TrustCertificateRequest i = ((TrustCertificateRequest)(trustItems.GetElementAt(h)));
                if ((PemCodec.EqualsIgnoreCase(b, i.GetContentId()) == true))
                {
                    i.LoadCertificates(c, d);
                    return;
                }

                ++h;
            }

            // No entry matched, which is signalled with error code 508 and the trimmed id.
            throw new SftpException2(508, (string) ("CEM Error: The certificate's ContentId cannot be found in the CEM XML. ContentId=" + b));
        }

        /// <summary>
        /// Copies the requestId attribute, partner name and MessageOriginated text into the shared
        /// holders, then turns each TrustRequest child into a new entry.
        /// </summary>
        private void ParseRequest(XmlDomBuilder b)
        {
            b.SelectAttributeInto("/EDIINTCertificateExchangeRequest", "requestId", requestId);
            b.SelectNodeValue("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/Name", partnerName);
            b.SelectNodeValue("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/MessageOriginated", messageOriginated);
            if ((b.NodeExists("/EDIINTCertificateExchangeRequest") == true))
            {
                b.ValidateXPath("/EDIINTCertificateExchangeRequest");
                // After the root is selected, GetNodeKind supplies the count that bounds the walk
                // over GetSelectedNodes. Child names are compared ignoring case.
                int c = b.GetNodeKind();
                int h = 0;
                while ((h < c))
                {
                    RemoteNode i = ((RemoteNode)(b.GetSelectedNodes().GetElementAt(h)));
                    string j = ((string)(i.GetName()));
                    if ((PemCodec.EqualsIgnoreCase(j, "TrustRequest") == true))
                    {
                        // The node's raw text is taken first. A new entry is appended and read
                        // back as the last list element, so WriteRequest fills that same entry.
                        object k = b.GetTextRange(i.Position2, i.Level);
                        CipherDecryptor.AppendItem<ArrayList, object>(trustItems, new TrustCertificateRequest(false), 'ò', 'Ì');
                        TrustCertificateRequest m = ((TrustCertificateRequest)(trustItems.GetElementAt(((trustItems.GetCount()) - 1))));
                        m.WriteRequest((string)(k));
                    }

                    ++h;
                }
            }
        }

        /// <summary>
        /// Mirrors ParseRequest for a response root, turning each TrustResponse child into an entry
        /// filled through WriteResponse.
        /// </summary>
        private void ParseResponse(XmlDomBuilder b)
        {
            b.SelectAttributeInto("/EDIINTCertificateExchangeResponse", "requestId", requestId);
            b.SelectNodeValue("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/Name", partnerName);
            b.SelectNodeValue("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/MessageOriginated", messageOriginated);
            if ((b.NodeExists("/EDIINTCertificateExchangeResponse") == true))
            {
                b.ValidateXPath("/EDIINTCertificateExchangeResponse");
                int c = b.GetNodeKind();
                int h = 0;
                while ((h < c))
                {
                    RemoteNode i = ((RemoteNode)(b.GetSelectedNodes().GetElementAt(h)));
                    string j = ((string)(i.GetName()));
                    if ((PemCodec.EqualsIgnoreCase(j, "TrustResponse") == true))
                    {
                        object k = b.GetTextRange(i.Position2, i.Level);
                        CipherDecryptor.AppendItem<ArrayList, object>(trustItems, new TrustCertificateRequest(false), 'L', 'r');
                        TrustCertificateRequest m = ((TrustCertificateRequest)(trustItems.GetElementAt(((trustItems.GetCount()) - 1))));
                        m.WriteResponse((string)((k as string)));
                    }

                    ++h;
                }
            }
        }

        /// <summary>
        /// Only when nothing is stored yet, the text is built from the HttpDateTime formatted value
        /// joined with its offset text. It is then stored, so later builds reuse the same value.
        /// </summary>
        private string GetMessageOriginated()
        {
            if ((messageOriginated.GetLength() == 0))
            {
                HttpDateTime b = new HttpDateTime();
                string c = (StringJoiner.JoinStrings<string, string>((b.Format("")), (b.GetOffsetText()), 374, 'Ą'));
                messageOriginated.SetValue(c);
            }

            return (string)(messageOriginated.GetValue());
        }

        /// <summary>
        /// Supplies the default requestId used by GetRequestId.
        /// </summary>
        public static string GetFirstItem()
        {
            return (PemCodec.NewLineText());
        }
    }
}
