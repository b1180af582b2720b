/*
 * Holds the parts of an XML Encryption EncryptedData or EncryptedKey element, fills them from XML
 * and writes them back as markup. IsEncryptedKey chooses the element name and which optional parts
 * are read or written. Writing is split: ReadTemporaryText emits everything up to the opening
 * CipherValue tag and WriteEnd closes it, so a caller can put its own cipher text in between.
 * WriteTo joins the two around the stored CipherValue. Clone copies the text fields and KeyInfo's
 * fields into a new instance.
 */
using System;

namespace QuadeRix
{
    internal sealed class EncryptedDataWriter : XmlCryptoAlgorithms, ICloneable
    {
        public bool IsEncryptedKey;
        public TextBuffer2 Id = new TextBuffer2();
        public TextBuffer2 DigestAlgorithm = new TextBuffer2();
        public TextBuffer2 EncryptionAlgorithm = new TextBuffer2();
        public TextBuffer2 Type = new TextBuffer2();
        public KeyInfoBuilder KeyInfo = new KeyInfoBuilder();
        public TextBuffer2 CipherValue = new TextBuffer2();
        public TextBuffer2 MimeType = new TextBuffer2();
        /// <summary>
        /// Stored without a leading '#'. Populate strips it and WriteEnd adds it back.
        /// </summary>
        public StringList DataReferences = new StringList();
        public TextBuffer2 Recipient = new TextBuffer2();

        public EncryptedDataWriter()
        {
            Reset();
        }

        /// <summary>
        /// KeyInfo is reset through FinalizeParser, which clears its key and certificate fields.
        /// </summary>
        public void Reset()
        {
            Id.Clear();
            EncryptionAlgorithm.Clear();
            DigestAlgorithm.Clear();
            Type.Clear();
            CipherValue.Clear();
            Recipient.Clear();
            KeyInfo.FinalizeParser();
            DataReferences.Clear();
            IsEncryptedKey = false;
        }

        /// <summary>
        /// lRoot is a path template whose {0} slot is filled with "" for attributes on the root, or
        /// with a child path such as "/EncryptionMethod", giving for example
        /// "/EncryptedKey/EncryptionMethod".
        /// </summary>
        public void Populate(String pXml, bool pIsKey)
        {
            IsEncryptedKey = pIsKey;
            TextBuffer2 lRoot = new TextBuffer2();
            if (pIsKey)
                lRoot.Set("/EncryptedKey{0}");
            else
                lRoot.Set("/EncryptedData{0}");

            // The parser builds a DOM so the XPath lookups below can be made against pXml.
            XmlParser lParser = new XmlParser(null, new object());
            lParser.SetBuildDom(true);
            lParser.AppendXPath(pXml);

            AppendOptionalValue(lParser, FormatWithOneArg(lRoot.GetValue(), ""), "Id", Id);
            AppendOptionalValue(lParser, FormatWithOneArg(lRoot.GetValue(), ""), "Type", Type);
            if (!pIsKey)
                AppendOptionalValue(lParser, FormatWithOneArg(lRoot.GetValue(), ""), "MimeType", MimeType);
            AppendOptionalValue(lParser, FormatWithOneArg(lRoot.GetValue(), "/EncryptionMethod"), "Algorithm", EncryptionAlgorithm);
            if (pIsKey)
                AppendOptionalValue(lParser, FormatWithOneArg(lRoot.GetValue(), "/EncryptionMethod/DigestMethod"), "Algorithm", DigestAlgorithm);

            // No certificate record is passed, so ParseKeyInfo fills the text fields and
            // transforms and then returns without loading a certificate.
            KeyInfo.ParseKeyInfo(null, lParser, pXml, FormatWithOneArg(lRoot.GetValue(), ""), null, false);
            AppendCheckedValue(lParser, FormatWithOneArg(lRoot.GetValue(), "/CipherData/CipherValue"), CipherValue);

            // The reference list is read only for keys, and only from the /EncryptedKey root path.
            if (pIsKey && lParser.ExistsNode("/EncryptedKey/ReferenceList/DataReference"))
            {
                lParser.ValidateXPath("/EncryptedKey/ReferenceList");
                // After ValidateXPath, GetNodeIndex gives the number of children to walk. The
                // XPath positions start at 1, hence i + 1.
                int lCount = lParser.GetNodeIndex();
                for (int i = 0; i < lCount; i++)
                {
                    TextBuffer2 lUri = new TextBuffer2();
                    AppendOptionalValue(lParser, FormatIntegerArg("/EncryptedKey/ReferenceList/[{0}]", i + 1), "URI", lUri);
                    if (lUri.GetLength() > 0)
                    {
                        // "#part1" is stored as "part1". Entries whose URI is missing or empty are
                        // skipped.
                        if (lUri.CharAt(0) == '#')
                            lUri.RemoveLeading(1);
                        DataReferences.Add(lUri.GetValue());
                    }
                }
            }
        }

        /// <summary>
        /// With no Id and no Type, this writes "&lt;EncryptedData xmlns='ns' &gt;" and then KeyInfo
        /// and "&lt;CipherData&gt;&lt;CipherValue&gt;", where ns is XmlEncNamespace. The Id
        /// attribute carries its own trailing space so that xmlns follows it.
        /// </summary>
        public void ReadTemporaryText(TextBuffer2 pOutput)
        {
            TextBuffer2 lElement = new TextBuffer2();
            if (IsEncryptedKey)
                lElement.Set("EncryptedKey");
            else
                lElement.Set("EncryptedData");

            TextBuffer2 lIdAttr = new TextBuffer2();
            if (Id.GetLength() > 0)
                lIdAttr.Set(FormatWithOneArg("Id=\"{0}\" ", Id.GetValue()));

            TextBuffer2 lTypeAttr = new TextBuffer2();
            if (Type.GetLength() > 0)
                lTypeAttr.Set(FormatWithOneArg("Type=\"{0}\"", Type.GetValue()));

            pOutput.Append(FormatWithTwoArgs("<{0} {1}", lElement.GetValue(), lIdAttr.GetValue()));
            if (lTypeAttr.GetLength() == 0)
                pOutput.Append(FormatWithOneArg("xmlns='{0}'", XmlEncNamespace));
            else
                pOutput.Append(FormatWithTwoArgs("xmlns='{0}' {1}", XmlEncNamespace, lTypeAttr.GetValue()));

            // MimeType is written only on EncryptedData, matching what Populate reads.
            if (!IsEncryptedKey && MimeType.GetLength() > 0)
                pOutput.Append(FormatWithOneArg(" MimeType=\"{0}\"", MimeType.GetValue()));

            pOutput.Append(" >");

            if (EncryptionAlgorithm.GetLength() > 0)
                pOutput.Append(FormatWithOneArg("<EncryptionMethod Algorithm='{0}'/>", EncryptionAlgorithm.GetValue()));

            TextBuffer2 lKeyInfo = new TextBuffer2();
            // The true flag makes KeyInfo drop its PendingContent after writing it, so pending
            // content appears in one output only.
            KeyInfo.WriteKeyInfo(lKeyInfo, true);
            pOutput.Append(lKeyInfo.GetValue());
            pOutput.Append("<CipherData><CipherValue>");
        }

        public void WriteEnd(TextBuffer2 pOutput)
        {
            TextBuffer2 lElement = new TextBuffer2();
            if (IsEncryptedKey)
                lElement.Set("EncryptedKey");
            else
                lElement.Set("EncryptedData");

            pOutput.Append("</CipherValue></CipherData>");

            // Each stored reference gets its '#' back, e.g. "part1" becomes URI="#part1".
            if (IsEncryptedKey && DataReferences.GetCount() > 0)
            {
                pOutput.Append("<ReferenceList>");
                for (int i = 0; i < DataReferences.GetCount(); i++)
                    pOutput.Append(FormatWithOneArg("<DataReference URI=\"#{0}\" />", DataReferences.GetItem(i)));
                pOutput.Append("</ReferenceList>");
            }

            pOutput.Append(FormatWithOneArg("</{0}>", lElement.GetValue()));
        }

        public void WriteTo(TextBuffer2 pOutput)
        {
            ReadTemporaryText(pOutput);
            pOutput.Append(CipherValue.GetValue());
            WriteEnd(pOutput);
        }

        /// <summary>
        /// Builds a fresh instance and copies the values through Set calls. The copy's buffers are
        /// its own, so later edits to either object do not affect the other.
        /// </summary>
        public object Clone()
        {
            EncryptedDataWriter lCopy = new EncryptedDataWriter();
            lCopy.Id.Set(Id.GetValue());
            lCopy.EncryptionAlgorithm.Set(EncryptionAlgorithm.GetValue());
            lCopy.DigestAlgorithm.Set(DigestAlgorithm.GetValue());
            lCopy.Type.Set(Type.GetValue());
            lCopy.CipherValue.Set(CipherValue.GetValue());
            for (int i = 0; i < DataReferences.GetCount(); i++)
                lCopy.DataReferences.Add(DataReferences.GetItem(i));
            lCopy.Recipient.Set(Recipient.GetValue());
            lCopy.IsEncryptedKey = IsEncryptedKey;
            lCopy.KeyInfo.KeyId.Set(KeyInfo.KeyId.GetValue());
            lCopy.KeyInfo.KeyName.Set(KeyInfo.KeyName.GetValue());
            lCopy.KeyInfo.KeyValue.Set(KeyInfo.KeyValue.GetValue());
            lCopy.KeyInfo.X509Data.Set(KeyInfo.X509Data.GetValue());
            lCopy.KeyInfo.RetrievalType.Set(KeyInfo.RetrievalType.GetValue());
            lCopy.KeyInfo.RetrievalUri.Set(KeyInfo.RetrievalUri.GetValue());
            lCopy.KeyInfo.Transforms.Set(KeyInfo.Transforms.GetValue());
            lCopy.KeyInfo.PendingContent.Set(KeyInfo.PendingContent.GetValue());
            lCopy.KeyInfo.Suffix.Set(KeyInfo.Suffix.GetValue());
            lCopy.KeyInfo.CertificateParsed = KeyInfo.CertificateParsed;
            return lCopy;
        }
    }
}
