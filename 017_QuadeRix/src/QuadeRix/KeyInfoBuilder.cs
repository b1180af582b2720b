using System;

namespace QuadeRix
{
    /// <summary>
    /// Parses a KeyInfo element under a caller's base path into text fields, and can load a
    /// certificate from it. WriteKeyInfo later rebuilds KeyInfo markup from the same fields.
    /// Transforms keeps one entry per RetrievalMethod transform, joined by commas.
    /// AppendTransformName is applied to each Algorithm value when parsing and to each stored entry
    /// when writing. Setting PendingContent bypasses the rebuild, and the pending text is written
    /// as it stands.
    /// </summary>
    internal sealed class KeyInfoBuilder : XmlCryptoAlgorithms
    {
        /// <summary>
        /// Set true only when a certificate loads from X509Data or KeyValue. It is cleared on
        /// failure or when a required key is missing.
        /// </summary>
        public bool CertificateParsed;
        public TextBuffer2 KeyId = new TextBuffer2();
        public TextBuffer2 KeyName = new TextBuffer2();
        public TextBuffer2 KeyValue = new TextBuffer2();
        public TextBuffer2 X509Data = new TextBuffer2();
        public TextBuffer2 RetrievalType = new TextBuffer2();
        public TextBuffer2 RetrievalUri = new TextBuffer2();
        public TextBuffer2 Transforms = new TextBuffer2();
        /// <summary>
        /// When non-empty, WriteKeyInfo writes this text in place of building markup from the other
        /// fields.
        /// </summary>
        public TextBuffer2 PendingContent = new TextBuffer2();
        /// <summary>
        /// Written after X509Data inside the rebuilt element. FinalizeParser does not clear it.
        /// </summary>
        public TextBuffer2 Suffix = new TextBuffer2();
        public StringList Certificates = new StringList();

        public KeyInfoBuilder()
        {
            FinalizeParser();
        }

        public override void FinalizeParser()
        {
            KeyId.Clear();
            KeyName.Clear();
            KeyValue.Clear();
            X509Data.Clear();
            RetrievalType.Clear();
            RetrievalUri.Clear();
            Transforms.Clear();
            PendingContent.Clear();
            Certificates.Clear();
            CertificateParsed = false;
        }

        public void ParseKeyInfo(TransformBase pReporter, XmlParser pParser, String pXml, String pBasePath,
                                 CertificateRecord pCertificate, bool pRequireKey)
        {
            SetDefaultNamespace("Parsing KeyInfo element:");
            SetDefaultNamespace(pXml);
            pParser.SetBuildDom(true);
            pParser.AppendXPath(pXml);

            // A PGPData child stops parsing with a StatusCode602 ConnectionException before any
            // field is read.
            if (pParser.ExistsNode(FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/PGPData")))
                throw new ConnectionException(XmlCryptoAlgorithms.StatusCode602, "PGPData format is not supported.");

            AppendOptionalValue(pParser, FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo"), "id", KeyId);
            AppendCheckedValue(pParser, FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/KeyName"), KeyName);
            AppendOptionalValue(pParser, FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/RetrievalMethod"), "URI", RetrievalUri);
            AppendOptionalValue(pParser, FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/RetrievalMethod"), "Type", RetrievalType);
            AppendCheckedOutput(pParser, FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/X509Data"), X509Data);
            AppendCheckedOutput(pParser, FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/KeyValue"), KeyValue);

            // X509Data is stored wrapped in its own element, so WriteKeyInfo can append it
            // directly.
            if (X509Data.GetLength() > 0)
                X509Data.Set(FormatWithOneArg("<X509Data>{0}</X509Data>", X509Data.GetValue()));

            Certificates.Clear();
            String lPath = FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/X509Data/X509Certificate");
            // Certificates are read by position, starting at 1, until a position is missing. For
            // example, two certificates match [1] and [2], [3] is absent, and the list ends with 2
            // entries.
            if (pParser.ExistsNode(lPath))
            {
                int lIndex = 1;
                lPath = FormatWithThreeArgs("{0}{1}[{2}]", pBasePath, "/KeyInfo/X509Data/X509Certificate", lIndex);
                while (pParser.ExistsNode(lPath))
                {
                    pParser.ValidateXPath(lPath);
                    Certificates.Add(pParser.GetNodeTextCache());
                    lIndex++;
                    lPath = FormatWithThreeArgs("{0}{1}[{2}]", pBasePath, "/KeyInfo/X509Data/X509Certificate", lIndex);
                }
            }

            // -1 means there is no Transforms element, so the loop below does not run.
            int lTransformCount = -1;
            if (pParser.ExistsNode(FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/RetrievalMethod/Transforms")))
            {
                pParser.ValidateXPath(FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/RetrievalMethod/Transforms"));
                lTransformCount = pParser.GetNodeIndex();
            }

            TextBuffer2 lXPath = new TextBuffer2();
            lXPath.Set(FormatWithTwoArgs("{0}{1}", pBasePath, "/KeyInfo/RetrievalMethod/Transforms"));
            int lBaseLength = lXPath.GetLength();
            for (int i = 0; i < lTransformCount; i++)
            {
                // The buffer is cut back to the Transforms path each time before "/[n]" is added,
                // e.g. ".../Transforms/[1]" and then ".../Transforms/[2]".
                lXPath.SetLength(lBaseLength);
                lXPath.Append(FormatIntegerArg("/[{0}]", i + 1));
                pParser.ValidateXPath(lXPath.GetValue());
                String lAlgorithm = pParser.GetAttributeValueByName("Algorithm");
                TextBuffer2 lName = new TextBuffer2();
                AppendTransformName(lAlgorithm, lName);
                if (Transforms.GetLength() > 0)
                    Transforms.Append(",");
                Transforms.Append(lName.GetValue());
            }

            // Without a certificate record, parsing ends after the text fields and transforms.
            if (pCertificate == null)
                return;

            // X509Data is used when present, and KeyValue only when it is not.
            if (X509Data.GetLength() > 0 || KeyValue.GetLength() > 0)
            {
                TextBuffer2 lData = new TextBuffer2();
                if (X509Data.GetLength() > 0)
                    lData.Append(X509Data.GetValue());
                else
                    lData.Append(KeyValue.GetValue());

                // A load failure is reported as code 611 when a reporter is given and clears
                // CertificateParsed. No exception leaves this method.
                try
                {
                    pCertificate.SetStoreData(EncodingHelper.EncodeDefault(lData.GetValue()));
                    pCertificate.SetStoreType(17);
                    pCertificate.LoadBySubject("*");
                }
                catch (Exception ex)
                {
                    if (pReporter != null)
                        pReporter.OnResult(611, "Failed to parse certificate: " + ConnectionException.GetExceptionText(ex));
                    CertificateParsed = false;
                    return;
                }

                CertificateParsed = true;
            }
            else if (pRequireKey)
            {
                if (pReporter != null)
                    pReporter.OnResult(611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");
                CertificateParsed = false;
            }
        }

        /// <summary>
        /// With PendingContent set, that text alone is written. Otherwise markup is built from the
        /// fields.
        /// </summary>
        public void WriteKeyInfo(TextBuffer2 pOutput, bool pClearPending)
        {
            if (PendingContent.GetLength() > 0)
            {
                pOutput.AppendBuffer(PendingContent);
                if (pClearPending)
                    PendingContent.Clear();
                return;
            }

            TextBuffer2 lHeader = new TextBuffer2();
            TextBuffer2 lFooter = new TextBuffer2();
            TextBuffer2 lBody = new TextBuffer2();

            // With a KeyId, the opening tag goes into the body, so the element is written even if
            // every other field is empty. Without one it sits in the header and is written only if
            // the body has content. For example, a lone KeyName "k" gives the tag,
            // "<KeyName>k</KeyName>" and "</KeyInfo>". All fields empty give no output.
            if (KeyId.GetLength() > 0)
                lBody.Append(FormatWithTwoArgs("<KeyInfo xmlns=\"{0}\" Id=\"{1}\">", "http://www.w3.org/2000/09/xmldsig#", KeyId.GetValue()));
            else
                lHeader.Append(FormatWithOneArg("<KeyInfo xmlns=\"{0}\">", "http://www.w3.org/2000/09/xmldsig#"));

            if (KeyName.GetLength() > 0)
                lBody.Append(FormatWithOneArg("<KeyName>{0}</KeyName>", KeyName.GetValue()));

            if (KeyValue.GetLength() > 0)
                lBody.Append(FormatWithOneArg("<KeyValue>{0}</KeyValue>", KeyValue.GetValue()));

            if (RetrievalUri.GetLength() > 0 || RetrievalType.GetLength() > 0 || Transforms.GetLength() > 0)
            {
                lBody.Append("<RetrievalMethod");
                if (RetrievalUri.GetLength() > 0)
                    lBody.Append(FormatWithOneArg(" URI=\"{0}\"", RetrievalUri.GetValue()));
                if (RetrievalType.GetLength() > 0)
                    lBody.Append(FormatWithOneArg(" Type=\"{0}\"", RetrievalType.GetValue()));

                // With transforms, RetrievalMethod gets a closing tag around a Transforms list.
                // Without them it is closed with "/>".
                if (Transforms.GetLength() > 0)
                {
                    lBody.Append(">");
                    StringList lNames = new StringList();
                    CopyTokensUntilEnd(Transforms.GetValue(), ",", lNames);
                    if (lNames.GetCount() > 0)
                    {
                        lBody.Append("<Transforms>");
                        for (int i = 0; i < lNames.GetCount(); i++)
                        {
                            TextBuffer2 lUri = new TextBuffer2();
                            AppendTransformName(lNames.GetItem(i), lUri);
                            lBody.Append(FormatWithOneArg("<Transform Algorithm=\"{0}\"></Transform>", lUri.GetValue()));
                        }
                        lBody.Append("</Transforms>");
                    }
                    lBody.Append("</RetrievalMethod>");
                }
                else
                {
                    lBody.Append("/>");
                }
            }

            if (X509Data.GetLength() > 0)
                lBody.Append(X509Data.GetValue());

            if (Suffix.GetLength() > 0)
                lBody.Append(Suffix.GetValue());

            lFooter.Append("</KeyInfo>");

            if (lBody.GetLength() > 0)
            {
                pOutput.Append(lHeader.GetValue());
                pOutput.Append(lBody.GetValue());
                pOutput.Append(lFooter.GetValue());
            }
        }
    }
}
