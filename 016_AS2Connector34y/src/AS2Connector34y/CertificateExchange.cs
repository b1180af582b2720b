/*
 * Builds and parses EDIINT certificate exchange XML documents, both requests and responses. Three
 * header slots hold the request id, the partner name and the message-originated stamp, and a list
 * holds one TrustMessage per trust entry. When building, the id and stamp are created on first use
 * and kept, so later builds reuse them. ParseDocument reads either root into the same slots and
 * list, and SetCertificateData then hands certificate bytes to the entry whose content id matches.
 */
using System;

namespace AS2Connector34y
{
	internal sealed class CertificateExchange
	{
		/// <summary>
		/// TrustMessage items, filled by parsing and written out in order by both builders.
		/// </summary>
		private SegmentArrayList entries;

		/// <summary>
		/// Passed to every TrustMessage when its XML is built; starts as true.
		/// </summary>
		private bool isActive;

		/// <summary>
		/// Primary holds the request id, Secondary the partner name and Tertiary the
		/// message-originated stamp.
		/// </summary>
		private LockerCommand.Slots slots;

		public string GetRequestId()
		{
			// When n() returns 0, a random id is stored first, so every later call, and both
			// builders, return that same id.
			if (slots.Primary.n() == 0)
			{
				slots.Primary.L(GenerateRequestId());
			}
			return slots.Primary.b() as String;
		}

		public SegmentArrayList GetEntries()
		{
			return entries;
		}

		public bool GetIsActive()
		{
			return isActive;
		}

		public void SetPartnerName(string partnerName)
		{
			slots.Secondary.L(partnerName);
		}

		public void SetIsActive(bool value)
		{
			isActive = value;
		}

		/// <summary>
		/// Header elements come first, then each entry's TrustRequest text in list order; an empty
		/// list gives a header-only document.
		/// </summary>
		public string BuildRequestXml()
		{
			object buffer = new TextBuffer();
            (buffer as TextBuffer).AppendText("<?xml version=\"1.0\" standalone=\"yes\"?>\r\n");
			((TextBuffer)buffer).AppendText("<EDIINTCertificateExchangeRequest\r\n");
			((TextBuffer)buffer).AppendText("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
			(buffer as TextBuffer).AppendText("");
			((TextBuffer)buffer).AppendText("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
			((TextBuffer)buffer).AppendText(MatchReader.JoinOrReplace("   requestId=\"", GetRequestId(), "\">\r\n", 236, 172));
            (buffer as TextBuffer).AppendText("  <TradingPartnerInfo>\r\n");
            ((TextBuffer)buffer).AppendText(MatchReader.JoinOrReplace("    <Name qualifier=\"AS2\">", slots.Secondary.b(), "</Name>\r\n", 835, 771));
            (buffer as TextBuffer).AppendText("    <MessageOriginated>\r\n");
			(buffer as TextBuffer).AppendText(MatchReader.JoinOrReplace("      ", GetMessageOriginated(), "\r\n", 882, 818));
			((TextBuffer)buffer).AppendText("    </MessageOriginated>\r\n");
            (buffer as TextBuffer).AppendText("  </TradingPartnerInfo>\r\n");
			for (int i = 0; i < entries.CountItems(); i++)
			{
				((TextBuffer)buffer).AppendText(((TrustMessage)entries.Get(i)).BuildTrustRequest(isActive));
			}
			((TextBuffer)buffer).AppendText("</EDIINTCertificateExchangeRequest>");
			return (String)((TextBuffer)buffer).ToText();
		}

		/// <summary>
		/// Same layout as the request, but the XML declaration has no standalone attribute, entries
		/// write TrustResponse text, and a CRLF follows the closing tag.
		/// </summary>
		public string BuildResponseXml()
		{
			object buffer = new TextBuffer();
			((TextBuffer)buffer).AppendText("<?xml version=\"1.0\"?>\r\n");
			((TextBuffer)buffer).AppendText("<EDIINTCertificateExchangeResponse\r\n");
			((TextBuffer)buffer).AppendText("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
			((TextBuffer)buffer).AppendText("");
			((TextBuffer)buffer).AppendText("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
            (buffer as TextBuffer).AppendText(MatchReader.JoinOrReplace("   requestId=\"", GetRequestId(), "\">\r\n", 970, 906));
            ((TextBuffer)buffer).AppendText("  <TradingPartnerInfo>\r\n");
            (buffer as TextBuffer).AppendText(MatchReader.JoinOrReplace("    <Name qualifier=\"AS2\">", slots.Secondary.b(), "</Name>\r\n", 916, 980));
            (buffer as TextBuffer).AppendText("    <MessageOriginated>\r\n");
			((TextBuffer)buffer).AppendText(MatchReader.JoinOrReplace("      ", GetMessageOriginated(), "\r\n", 3, 67));
			((TextBuffer)buffer).AppendText("    </MessageOriginated>\r\n");
            (buffer as TextBuffer).AppendText("  </TradingPartnerInfo>\r\n");
			for (int i = 0; i < entries.CountItems(); i++)
			{
				((TextBuffer)buffer).AppendText(((TrustMessage)entries.Get(i)).BuildTrustResponse(isActive));
			}
            (buffer as TextBuffer).AppendText("</EDIINTCertificateExchangeResponse>\r\n");
			return (((TextBuffer)buffer).ToText() as String);
		}

		/// <summary>
		/// Returns 1 for a request root, 2 for a response root and 0 for anything else; the request
		/// root is checked first. Parsed entries are appended to the existing list, so parsing a
		/// second document on the same object adds to the earlier entries.
		/// </summary>
		public int ParseDocument(string xml)
		{
			object parser = new XmlParser(null, new object());
			(parser as XmlParser).SetDomMode(true);
            (parser as XmlParser).Write(xml);
			if ((parser as XmlParser).HasNode("/EDIINTCertificateExchangeRequest"))
			{
				ParseRequest((XmlParser)parser);
				return 1;
			}
			if (((XmlParser)parser).HasNode("/EDIINTCertificateExchangeResponse"))
			{
				ParseResponse((XmlParser)parser);
				return 2;
			}
			return 0;
		}

		/// <summary>
		/// MIME Content-ID values are often written in angle brackets, so for an id like
		/// "&lt;abc&gt;" the first check drops one leading character and the second drops the last,
		/// leaving "abc".
		/// </summary>
		public void SetCertificateData(string contentId, byte[] data, string password)
		{
			if (FlaggedEnvelope.StartsWithText(contentId, "<", 633, 'ȇ'))
			{
				contentId = CertificateCodec.SkipChars(contentId, 1);
			}
			if (As2Message.EndsWithToken(contentId, ">", 844, 797))
			{
				contentId = CertificateCodec.SliceString(contentId, 0, contentId.Length - 1);
			}
			// The match is case-insensitive and only the first matching entry receives the data.
			for (int i = 0; i < entries.CountItems(); i++)
			{
				EdiNodeBase node = entries.Get(i) as TrustMessage;
				if (CertificateCodec.EqualsIgnoreCase(contentId, (node as TrustMessage).GetContentId()))
				{
					(node as TrustMessage).ValidateCertificates(data, password);
					return;
				}
			}
			// Reached when no entry matches, including when the list is empty.
			throw new ConnectorException2(508, "CEM Error: The certificate's ContentId cannot be found in the CEM XML. ContentId=" + contentId);
		}

		/// <summary>
		/// Slots are filled before the root check, so the id, name and stamp are read even if no
		/// entries follow.
		/// </summary>
		private void ParseRequest(XmlParser parser)
		{
			parser.SelectAttributeInto("/EDIINTCertificateExchangeRequest", "requestId", slots.Primary);
			parser.SelectTextInto("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/Name", slots.Secondary);
			parser.SelectTextInto("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/MessageOriginated", slots.Tertiary);
			object text = "/EDIINTCertificateExchangeRequest";
			if (!parser.HasNode((String)text))
			{
				return;
			}
			parser.ValidateXPath((String)text);
			// This value bounds the loop over the current node's children after ValidateXPath.
			int count = parser.GetCurrentNodeType();
		    for (int i = 0; i < count; i++)
		    {
		        var node = (parser.GetCurrentChildren().Get(i) as XmlNode2);
		        object key = (node as XmlNode2).GetKey();
		        // Children with other keys are skipped; each TrustRequest child's content slice is
		        // loaded into a new TrustMessage appended at the end of the list.
		        if (CertificateCodec.EqualsIgnoreCase(key as string, "TrustRequest"))
		        {
		            IComparable content = parser.GetContentSlice(node.Column, node.Level);
		            entries.Add(new TrustMessage(false));
		            object entry = (TrustMessage)entries.Get(entries.CountItems() - 1);
		            (entry as TrustMessage).LoadRequest((String) content);
		        }
		    }
		}

		/// <summary>
		/// Mirrors ParseRequest for the response root, collecting TrustResponse children instead.
		/// </summary>
		private void ParseResponse(XmlParser parser)
		{
		    parser.SelectAttributeInto("/EDIINTCertificateExchangeResponse", "requestId", slots.Primary);
		    parser.SelectTextInto("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/Name", slots.Secondary);
		    parser.SelectTextInto("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/MessageOriginated", slots.Tertiary);
		    object text = "/EDIINTCertificateExchangeResponse";
			if (!parser.HasNode((String) text))
			{
				return;
			}
			parser.ValidateXPath((String) text);
			int count = parser.GetCurrentNodeType();
		    for (int i = 0; i < count; i++)
		    {
		        var node = (parser.GetCurrentChildren().Get(i) as XmlNode2);
		        object key = (node as XmlNode2).GetKey();
                if (CertificateCodec.EqualsIgnoreCase((String)key, "TrustResponse"))
                {
                    var content = parser.GetContentSlice(((XmlNode2)node).Column, ((XmlNode2)node).Level);
                    entries.Add(new TrustMessage(false));
                    var entry = (object) entries.Get(entries.CountItems() - 1);
                    (entry as TrustMessage).LoadResponse((String) (object) content);
                }
		    }
		}

		/// <summary>
		/// On first use, when n() returns 0, the stamp is built from an HttpDate's formatted date
		/// and its offset string and then stored, so request and response builds share it.
		/// </summary>
		private string GetMessageOriginated()
		{
			if (slots.Tertiary.n() == 0)
			{
			    var date = new HttpDate();
			    IComparable<string> stamp = ContextHelper.JoinStrings((date).FormatDate(""), (date).GetOffsetString(), 'Ǿ', 'Ʒ');
				slots.Tertiary.L((string) stamp);
			}
			return slots.Tertiary.b() as String;
		}

	    public static string GenerateRequestId()
	    {
	        return (CertificateCodec.GenerateRandomString() as String);
	    }

        /// <summary>
        /// The three slots must exist before any getter or builder runs, since every one of them
        /// reads the slots.
        /// </summary>
        public CertificateExchange()
		{
			slots = new LockerCommand.Slots();
			object obj = new HeaderEntry();
		    slots.Primary = obj as HeaderEntry;
		    object obj2 = new HeaderEntry();
		    slots.Secondary = (HeaderEntry) obj2;
		    object obj3 = new HeaderEntry();
		    slots.Tertiary = (HeaderEntry) obj3;
		    entries = new SegmentArrayList();
			isActive = true;
		}
	}
}
