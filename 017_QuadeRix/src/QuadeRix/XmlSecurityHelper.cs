/*
 * Static helpers for XML signature and encryption work. They hash text, sign and verify with RSA,
 * wrap and unwrap keys with RSA, and encrypt and decrypt strings and streams with a symmetric
 * cipher. They also generate random keys, search parsed XmlNode trees and build signature and
 * encryption XML fragments. All RSA operations share CreateRsaProcessor, which maps a hash name to
 * an id, and signing and verifying first split an algorithm URI into key type and hash name. The
 * fragment builders fill string templates through the FillTemplate methods, and their output can
 * be nested, for example a list of reference strings inside a signature.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace QuadeRix
{
    internal sealed class XmlSecurityHelper
    {
        /// <summary>
        /// Chunk size for CopyStream. It is read each time a call allocates its buffer, so a change
        /// affects later calls.
        /// </summary>
        public static int BufferSize = 4096;

        public XmlSecurityHelper()
        {
        }

        public static string ComputeHashOfText(string text, string algorithm)
        {
            // The text becomes bytes through EncodeDefault before hashing, so the digest depends
            // on that encoding.
            return ComputeDigestString(EncodingHelper.EncodeDefault(text), algorithm);
        }

        public static string ComputeDigestString(byte[] data, string algorithm)
        {
            // The digest is read back from Hash after ComputeHash and turned into text by
            // BytesToText.
            HashAlgorithm hash = CryptoHelper.CreateHashTransform(algorithm) as HashAlgorithm;
            hash.ComputeHash(data);
            return EncodingHelper.BytesToText(hash.Hash);
        }

        public static string DecryptXmlContent(string input, string key, string algorithm, string options)
        {
            TransformPipe pipe = new TransformPipe();
            TextBuffer2 transformName = new TextBuffer2();
            // The algorithm name is resolved into transformName first. The transform is then added
            // with the key and options, and the input is fed in before GetOutput collects the
            // result.
            pipe.AppendTransformName(algorithm, transformName);
            pipe.AddTransform(transformName.GetText(), key, true, true, options);
            pipe.SetFirstInput(input, true);
            return pipe.GetOutput();
        }

        public static void VerifySignature(string text, CertificateRecord certificate, string algorithmUri, string signatureValue)
        {
            byte[] data = EncodingHelper.EncodeAsciiText(text);
            byte[] signature = EncodingHelper.DecodeBase64ToBytes(signatureValue);
            // The URI is split after '#' and at the first '-'. For example "...#rsa-sha256" gives
            // method "rsa-sha256", keyType "rsa" and hashName "sha256". A URI without '#' is used
            // whole, because IndexOf returns -1 and the start becomes 0.
            string method = EncodingHelper.SubstringFrom(algorithmUri, algorithmUri.IndexOf('#') + 1);
            string keyType = EncodingHelper.Substring(method, 0, method.IndexOf('-'));
            string hashName = EncodingHelper.SubstringFrom(method, method.IndexOf('-') + 1);
            // Only an rsa key type goes on; any other type throws ConnectionException naming the
            // URI.
            if (!TextHelper2.Matches<string, string>(keyType, "rsa", 380, 331))
            {
                throw new ConnectionException("Not supported for:" + algorithmUri);
            }
            RsaCryptoProcessor processor = CreateRsaProcessor(hashName);
            processor.SetSignerCertificate(certificate);
            processor.SetSignature(signature);
            processor.SetData(data);
            // A failed check throws instead of returning false, so a normal return means the
            // signature verified.
            if (!processor.Verify())
            {
                throw new ConnectionException("Failed to verify signature using SignerCert.");
            }
        }

        public static string SignHash(string text, CertificateRecord certificate, string algorithmUri)
        {
            // This uses the same URI split as VerifySignature, but the signing side loads the
            // certificate with SetCertificate rather than SetSignerCertificate.
            string method = EncodingHelper.SubstringFrom(algorithmUri, algorithmUri.IndexOf('#') + 1);
            string keyType = EncodingHelper.Substring(method, 0, method.IndexOf('-'));
            string hashName = EncodingHelper.SubstringFrom(method, method.IndexOf('-') + 1);
            if (!TextHelper2.Matches<string, string>(keyType, "rsa", 36, 19))
            {
                throw new ConnectionException("Not support signature method:" + algorithmUri);
            }
            RsaCryptoProcessor processor = CreateRsaProcessor(hashName);
            byte[] data = EncodingHelper.EncodeAsciiText(text);
            processor.SetCertificate(certificate);
            processor.SetData(data);
            processor.Sign();
            // The signature bytes pass through ProcessBytes and DecodePlatformText to come back as
            // a string.
            return EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(processor.GetSignature(), false));
        }

        private static RsaCryptoProcessor CreateRsaProcessor(string hashName)
        {
            RsaCryptoProcessor processor = new RsaCryptoProcessor(null, new object());
            // The hash name is transformed by EncodeValue before matching. Each branch tests the
            // end of the name, so a longer name ending in "sha256" still selects the first branch.
            hashName = TransferEventsBase.EncodeValue<string>(hashName, '\u0090', 139);
            // If the transformed name is "sha384", the first test fails and the second sets id 3.
            // A name that matches no branch throws ConnectionException, so callers never receive
            // an unconfigured processor.
            if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(hashName, "sha256", 38, ';'))
            {
                processor.SetHashAlgorithmId(2);
            }
            else if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(hashName, "sha384", 919, '\u038A'))
            {
                processor.SetHashAlgorithmId(3);
            }
            else if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(hashName, "sha512", 386, '\u019F'))
            {
                processor.SetHashAlgorithmId(4);
            }
            else if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(hashName, "sha1", 519, '\u021A'))
            {
                processor.SetHashAlgorithmId(0);
            }
            else if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(hashName, "sha224", 842, '\u0357'))
            {
                processor.SetHashAlgorithmId(1);
            }
            else if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(hashName, "md5", 581, '\u0258'))
            {
                processor.SetHashAlgorithmId(7);
            }
            else
            {
                throw new ConnectionException("Not implemented for: " + hashName);
            }
            return processor;
        }

        public static string TransformToString(string input, string algorithm, ByteBuffer key)
        {
            Decryptor decryptor = new Decryptor();
            // The name is mapped through GetCipherAlgorithmName before Decrypt sets the key and
            // algorithm. ReadFile then feeds the input, and Finish must run before GetResult
            // returns the output.
            algorithm = decryptor.GetCipherAlgorithmName(algorithm);
            decryptor.Decrypt(null, key, algorithm);
            decryptor.ReadFile(input);
            decryptor.Finish();
            return decryptor.GetResult();
        }

        public static void TransformStreams(StreamWrapper input, StreamWrapper output, string algorithm, ByteBuffer key)
        {
            Decryptor decryptor = new Decryptor();
            algorithm = decryptor.GetCipherAlgorithmName(algorithm);
            decryptor.Decrypt(null, key, algorithm);
            // Same setup as TransformToString, but DecryptBlock moves the data from the input
            // stream to the output stream without building a string.
            decryptor.DecryptBlock(input, output);
        }

        public static string TransformXmlText(string input, string algorithm, ByteBuffer key)
        {
            Encryptor encryptor = new Encryptor();
            // This mirrors TransformToString on an Encryptor: set it up, feed the input with
            // ParseIntValue2, call Finish, then read the result from GetSigningCertificate.
            algorithm = encryptor.GetCipherAlgorithmName(algorithm);
            encryptor.Encrypt(null, key, algorithm);
            encryptor.ParseIntValue2(input);
            encryptor.Finish();
            return encryptor.GetSigningCertificate();
        }

        public static void TransformStreamPair(StreamWrapper input, StreamWrapper output, string algorithm, ByteBuffer key)
        {
            // Streaming counterpart of TransformXmlText: after the same setup, EncryptBlock reads
            // from input and writes to output.
            Encryptor encryptor = new Encryptor();
            algorithm = encryptor.GetCipherAlgorithmName(algorithm);
            encryptor.Encrypt(null, key, algorithm);
            encryptor.EncryptBlock(input, output, true);
        }

        public static void GenerateRandomKey(string algorithm, ByteBuffer key)
        {
            // The matching branch chooses keySize in bits. An unmatched name throws before key is
            // touched, so key keeps its old contents on failure.
            int keySize = 0;
            if (EncodingHelper.EqualsIgnoreCaseText(algorithm, ""))
            {
                keySize = 256;
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, ""))
            {
                keySize = 128;
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, ""))
            {
                keySize = 192;
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, ""))
            {
                keySize = 192;
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(algorithm, ""))
            {
                keySize = 64;
            }
            else
            {
                throw new ConnectionException("Not implemented for:" + algorithm);
            }
            // Converts bits to bytes: 256 becomes 32, 128 becomes 16, 192 becomes 24 and 64
            // becomes 8.
            keySize /= 8;
            TextBuffer2 randomBytes = new TextBuffer2();
            // key is cleared and then set from the random buffer's bytes and length, so none of
            // its earlier contents survive.
            key.Clear();
            randomBytes.SetBytes(CryptoHelper.GenerateRandomBytes(keySize));
            key.Set(randomBytes.GetBytes(), randomBytes.GetLength());
        }

        public static void EncryptKeyRsa(string keyText, string algorithmUri, string hashName, CertificateRecord certificate, ByteBuffer output)
        {
            ByteBuffer keyBytes = new ByteBuffer();
            // The hash id comes from hashName. The two URI checks below then turn on OAEP with
            // SHA1 or SHA256, and any other URI leaves the processor's padding settings untouched.
            RsaCryptoProcessor processor = CreateRsaProcessor(hashName);
            if (TextHelper2.Matches<string, string>(algorithmUri, "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p", 816, 775))
            {
                processor.SetUseOaep(true);
                processor.SetCulture("SHA1");
            }
            if (TextHelper2.Matches<string, string>(algorithmUri, "http://www.w3.org/2009/xmlenc11#rsa-oaep", 630, 577))
            {
                processor.SetUseOaep(true);
                processor.SetCulture("SHA256");
            }
            // keyText is loaded and decoded in place by Decode, so the bytes that get encrypted
            // are the decoded form rather than the text's characters.
            keyBytes.SetText(keyText);
            keyBytes.Decode();
            processor.SetData(keyBytes.GetBytes());
            processor.SetCertificate(certificate);
            processor.Encrypt();
            // The encrypted bytes reach the caller only through output.SetBytes; the method
            // returns nothing.
            output.SetBytes(processor.GetOutputBuffer());
        }

        public static string DecryptKeyRsa(ByteBuffer encryptedKey, string algorithmUri, string hashName, CertificateRecord certificate)
        {
            RsaCryptoProcessor processor = CreateRsaProcessor(hashName);
            processor.SetRecipientCertificate(certificate);
            // Only the mgf1p URI turns on OAEP with SHA1 here; any other URI leaves padding as
            // CreateRsaProcessor set it.
            if (TextHelper2.Matches<string, string>(algorithmUri, "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p", 472, 495))
            {
                processor.SetUseOaep(true);
                processor.SetCulture("SHA1");
            }
            processor.SetData(encryptedKey.GetBytes());
            processor.Decrypt();
            // The recovered key bytes are turned into text the same way SignHash turns its
            // signature into text.
            return EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(processor.GetOutputBuffer(), false));
        }

        public static ElementList FindAllElements(XmlNode root, string localName, string namespaceUri)
        {
            // Depth-first search that uses an explicit stack instead of recursion. Children are
            // pushed last to first, so the first child is popped next and matches come out in
            // document order. The root itself can match.
            ElementList result = new ElementList();
            ElementList stack = new ElementList();
            stack.Add(root);
            while (stack.GetCount() > 0)
            {
                XmlNode node = (XmlNode)stack.GetItem(stack.GetCount() - 1);
                stack.RemoveAtIndex(stack.GetCount() - 1);
                // When a node matches, it is added and its subtree is skipped. So for
                // <A><B><B/></B><B/></A>, searching for B returns the outer first B and the last
                // B, but not the inner one.
                if (TextHelper2.Matches<string, string>(node.GetValueText(), localName, 375, 320) && TextHelper2.Matches<string, string>(node.GetNamespace(), namespaceUri, 483, 468))
                {
                    result.Add(node);
                }
                else
                {
                    for (int i = node.GetChildTotal() - 1; i >= 0; i--)
                    {
                        stack.Add(node.GetChildAt(i));
                    }
                }
            }
            return result;
        }

        public static XmlNode FindFirstElement(XmlNode root, string localName, string namespaceUri)
        {
            ElementList found = FindAllElements(root, localName, namespaceUri);
            // No match gives null; with several matches, the first one in document order is
            // returned.
            if (found.GetCount() == 0)
            {
                return null;
            }
            return (XmlNode)found.GetItem(0);
        }

        public static string FindElementText(XmlNode root, string localName, string namespaceUri)
        {
            ElementList found = FindAllElements(root, localName, namespaceUri);
            // Text is returned only for exactly one match; zero matches and several matches both
            // give the empty string.
            if (found.GetCount() == 1)
            {
                return ((XmlNode)found.GetItem(0)).GetTextContent();
            }
            return "";
        }

        public static string FindChildValue(XmlNode node, string key)
        {
            // Each child is cast to PropertyEntry, so every child must be one. The first entry
            // whose key matches wins, and no match gives the empty string.
            ElementList entries = node.children;
            for (int i = 0; i < entries.GetCount(); i++)
            {
                PropertyEntry entry = (PropertyEntry)entries.GetItem(i);
                if (entry.MatchesKey(key))
                {
                    return entry.GetContent();
                }
            }
            return "";
        }

        public static string FindValueByAttribute(XmlNode root, string localName, string namespaceUri, string key)
        {
            ElementList found = FindAllElements(root, localName, namespaceUri);
            // Same exactly-one rule as FindElementText; the value is then looked up among that
            // element's children.
            if (found.GetCount() == 1)
            {
                return FindChildValue((XmlNode)found.GetItem(0), key);
            }
            return "";
        }

        public static string FindChildByNameAndValue(XmlNode node, string key, string value)
        {
            ElementList entries = node.children;
            for (int i = 0; i < entries.GetCount(); i++)
            {
                PropertyEntry entry = (PropertyEntry)entries.GetItem(i);
                // Both the entry's value and its key must match, and the first entry that meets
                // both gives the content.
                if (TextHelper2.Matches<string, string>(entry.GetValue(), value, 691, 644) && TextHelper2.Matches<string, string>(entry.GetKey(), key, 916, 931))
                {
                    return entry.GetContent();
                }
            }
            return "";
        }

        public static string SelectXmlNode(string xml, string xpath, bool valueOnly)
        {
            XmlParser parser = new XmlParser(null, new object());
            // DOM building is switched on before the XML is loaded. The XPath is then evaluated,
            // and valueOnly chooses between the node's value and its inner content.
            parser.SetBuildDom(true);
            parser.AppendXPath(xml);
            parser.ValidateXPath(xpath);
            return valueOnly ? parser.GetNodeValue() : parser.GetNodeInner();
        }

        public static string ExtractSubstring(string xml, string xpath, bool whole, string replacement)
        {
            XmlParser parser = new XmlParser(null, new object());
            parser.SetBuildDom(true);
            parser.AppendXPath(xml);
            XmlNode node = (XmlNode)parser.FindNode(xpath);
            // When whole is true, the result keeps the text before startOffset and resumes at
            // position; otherwise it cuts from endOffset to version. For "<a><b/></a>" with
            // offsets 3 and 7, the result is "<a>" plus the replacement plus "</a>".
            if (whole)
            {
                return string.Concat(EncodingHelper.Substring(xml, 0, node.startOffset), replacement, EncodingHelper.SubstringFrom(xml, node.position));
            }
            return string.Concat(EncodingHelper.Substring(xml, 0, node.endOffset), replacement, EncodingHelper.SubstringFrom(xml, node.version));
        }

        public static string BuildReferenceXml(string uri, string transformAlgorithm, string prefixList, string digestMethod, string digestValue)
        {
            TextBuffer3 sb = new TextBuffer3();
            sb.AppendString(FillTemplateOne("<ds:Reference URI=\"{0}\">", uri));
            sb.AppendString(FillTemplateOne("<ds:Transforms><ds:Transform Algorithm=\"{0}\">", transformAlgorithm));
            // The InclusiveNamespaces element is written only when prefixList is non-null and
            // non-empty; every other part is always present.
            if (prefixList != null && prefixList.Length > 0)
            {
                sb.AppendString(FillTemplateTwo("<ec:InclusiveNamespaces xmlns:ec=\"{1}\" PrefixList=\"{0}\"/>", prefixList, "http://www.w3.org/2001/10/xml-exc-c14n#"));
            }
            sb.AppendString("</ds:Transform></ds:Transforms>");
            sb.AppendString(FillTemplateOne("<ds:DigestMethod Algorithm=\"{0}\"/>", digestMethod));
            sb.AppendString(FillTemplateOne("<ds:DigestValue>{0}</ds:DigestValue>", digestValue));
            sb.AppendString("</ds:Reference>");
            return sb.ToText();
        }

        public static string BuildSignatureXml(string id, string canonicalizationMethod, string prefixList, string signatureMethod, ElementList references, string signatureValue, string keyInfo)
        {
            TextBuffer3 sb = new TextBuffer3();
            sb.AppendString(FillTemplateTwo("<ds:Signature xmlns:ds=\"{1}\" Id=\"{0}\">", id, "http://www.w3.org/2000/09/xmldsig#"));
            sb.AppendString(FillTemplateOne("<ds:SignedInfo><ds:CanonicalizationMethod Algorithm=\"{0}\">", canonicalizationMethod));
            if (prefixList != null && prefixList.Length > 0)
            {
                sb.AppendString(FillTemplateTwo("<ec:InclusiveNamespaces xmlns:ec=\"{1}\" PrefixList=\"{0}\"/>", prefixList, "http://www.w3.org/2001/10/xml-exc-c14n#"));
            }
            sb.AppendString("</ds:CanonicalizationMethod>");
            sb.AppendString(FillTemplateOne("<ds:SignatureMethod Algorithm=\"{0}\"/>", signatureMethod));
            // Each item in references is cast to string and appended as it is, so the list must
            // hold finished Reference fragments. keyInfo is likewise appended unchanged after
            // SignatureValue.
            for (int i = 0; i < references.GetCount(); i++)
            {
                sb.AppendString((string)references.GetItem(i));
            }
            sb.AppendString("</ds:SignedInfo>");
            sb.AppendString(FillTemplateOne("<ds:SignatureValue>{0}</ds:SignatureValue>", signatureValue));
            sb.AppendString(keyInfo);
            sb.AppendString("</ds:Signature>");
            return sb.ToText();
        }

        public static string BuildSubjectKeyInfo(string keyInfoId, string tokenId, string keyIdentifier)
        {
            return FillTemplateThree("<ds:KeyInfo Id=\"{0}\"><wsse:SecurityTokenReference wsu:Id=\"{1}\"><wsse:KeyIdentifier EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier\">{2}</wsse:KeyIdentifier></wsse:SecurityTokenReference></ds:KeyInfo>", keyInfoId, tokenId, keyIdentifier);
        }

        public static string BuildEncryptedDataXml(string id, string algorithm, string keyUri, string cipherValue, string prefix)
        {
            TextBuffer3 sb = new TextBuffer3();
            sb.AppendString(FillTemplateThree("<xenc:EncryptedData xmlns:xenc=\"http://www.w3.org/2001/04/xmlenc#\" Id=\"{0}\" Type=\"{2}\"><xenc:EncryptionMethod Algorithm=\"{1}\"/>", id, algorithm, "http://www.w3.org/2001/04/xmlenc#Content"));
            // The prefix fills placeholder {1}, which names the tags of the token reference; the
            // namespace URIs are fixed.
            sb.AppendString(FillTemplateFour("<ds:KeyInfo xmlns:ds=\"{3}\"><{1}:SecurityTokenReference xmlns:wsse=\"{2}\"><{1}:Reference URI=\"{0}\"/></{1}:SecurityTokenReference></ds:KeyInfo>", keyUri, prefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "http://www.w3.org/2000/09/xmldsig#"));
            sb.AppendString(FillTemplateOne("<xenc:CipherData><xenc:CipherValue>{0}</xenc:CipherValue></xenc:CipherData></xenc:EncryptedData>", cipherValue));
            return sb.ToText();
        }

        public static string BuildAttachmentEncryptedDataXml(string id, string algorithm, string keyUri, string mimeType, string cipherUri, string transformAlgorithm, string prefix)
        {
            TextBuffer3 sb = new TextBuffer3();
            sb.AppendString(FillTemplateFour("<xenc:EncryptedData xmlns:xenc=\"{2}\" Id=\"{0}\" MimeType=\"{1}\" Type=\"{3}\">", id, mimeType, "http://www.w3.org/2001/04/xmlenc#", "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Only"));
            sb.AppendString(FillTemplateOne("<xenc:EncryptionMethod Algorithm=\"{0}\"/>", algorithm));
            sb.AppendString(FillTemplateFour("<ds:KeyInfo xmlns:ds=\"{3}\"><{1}:SecurityTokenReference xmlns:{1}=\"{2}\"><{1}:Reference URI=\"{0}\"/></{1}:SecurityTokenReference></ds:KeyInfo>", keyUri, prefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "http://www.w3.org/2000/09/xmldsig#"));
            // The cipher text lives at cipherUri and is referenced through CipherReference with
            // one transform, whereas BuildEncryptedDataXml holds it inline as a CipherValue.
            sb.AppendString(FillTemplateThree("  <xenc:CipherData><xenc:CipherReference URI=\"{0}\"><xenc:Transforms><ds:Transform xmlns:ds=\"{2}\" Algorithm=\"{1}\"/></xenc:Transforms></xenc:CipherReference></xenc:CipherData></xenc:EncryptedData>", cipherUri, transformAlgorithm, "http://www.w3.org/2000/09/xmldsig#"));
            return sb.ToText();
        }

        public static string BuildIssuerSerialKeyInfo(string keyInfoId, string tokenId, string issuerName, string serialNumber, string prefix, string idPrefix)
        {
            // prefix qualifies the SecurityTokenReference element and idPrefix qualifies its Id
            // attribute.
            return string.Concat(FillTemplateOne("<ds:KeyInfo Id=\"{0}\">", keyInfoId), FillTemplateFive("<{0}:SecurityTokenReference {4}:Id=\"{1}\"><ds:X509Data><ds:X509IssuerSerial><ds:X509IssuerName>{2}</ds:X509IssuerName><ds:X509SerialNumber>{3}</ds:X509SerialNumber></ds:X509IssuerSerial></ds:X509Data></{0}:SecurityTokenReference></ds:KeyInfo>", prefix, tokenId, issuerName, serialNumber, idPrefix));
        }

        public static string BuildEncryptedKeyXml(string id, string algorithm, string digestMethod, string unused, string issuerName, string serialNumber, ElementList dataReferences, string cipherValueOrPrefix)
        {
            return BuildEncryptedKeyXmlCore(id, algorithm, digestMethod, unused, issuerName, serialNumber, dataReferences, cipherValueOrPrefix);
        }

        private static string BuildEncryptedKeyXmlCore(string id, string algorithm, string digestMethod, string issuerName, string serialNumber, string cipherValue, ElementList dataReferences, string prefix)
        {
            TextBuffer3 sb = new TextBuffer3();
            sb.AppendString(FillTemplateTwo("<xenc:EncryptedKey xmlns:xenc=\"{1}\" Id=\"{0}\">", id, "http://www.w3.org/2001/04/xmlenc#"));
            sb.AppendString(FillTemplateThree("<xenc:EncryptionMethod Algorithm=\"{0}\"><ds:DigestMethod xmlns:ds=\"{2}\" Algorithm=\"{1}\"/></xenc:EncryptionMethod>", algorithm, digestMethod, "http://www.w3.org/2000/09/xmldsig#"));
            sb.AppendString(FillTemplateFour("<ds:KeyInfo xmlns:ds=\"{3}\"><{2}:SecurityTokenReference><ds:X509Data><ds:X509IssuerSerial><ds:X509IssuerName>{0}</ds:X509IssuerName><ds:X509SerialNumber>{1}</ds:X509SerialNumber></ds:X509IssuerSerial></ds:X509Data></{2}:SecurityTokenReference></ds:KeyInfo>", issuerName, serialNumber, prefix, "http://www.w3.org/2000/09/xmldsig#"));
            sb.AppendString(FillTemplateOne("<xenc:CipherData><xenc:CipherValue>{0}</xenc:CipherValue></xenc:CipherData>", cipherValue));
            // The ReferenceList is written only when there is at least one data reference, and
            // each item becomes one DataReference URI.
            if (dataReferences.GetCount() > 0)
            {
                sb.AppendString("<xenc:ReferenceList>");
                for (int i = 0; i < dataReferences.GetCount(); i++)
                {
                    sb.AppendString(FillTemplateOne("<xenc:DataReference URI=\"{0}\"/>", (string)dataReferences.GetItem(i)));
                }
                sb.AppendString("</xenc:ReferenceList>");
            }
            sb.AppendString("</xenc:EncryptedKey>");
            return sb.ToText();
        }

        public static string GetTimestamp()
        {
            // Returns a new random GUID as text.
            return Guid.NewGuid().ToString();
        }

        public static string GetConfigValue()
        {
            return DateTimeHelper.Create().FormatTimestamp("");
        }

        public static string FillTemplateOne(string template, string arg0)
        {
            // Every occurrence of {0} is replaced; a null arg0 removes the placeholder.
            return template.Replace("{0}", arg0);
        }

        public static string FillTemplateTwo(string template, string arg0, string arg1)
        {
            // Replacements run in order, so a {1} inside arg0 is itself replaced by arg1; the
            // longer variants below behave the same way.
            return template.Replace("{0}", arg0).Replace("{1}", arg1);
        }

        public static string FillTemplateThree(string template, string arg0, string arg1, string arg2)
        {
            return template.Replace("{0}", arg0).Replace("{1}", arg1).Replace("{2}", arg2);
        }

        public static string FillTemplateFour(string template, string arg0, string arg1, string arg2, string arg3)
        {
            return template.Replace("{0}", arg0).Replace("{1}", arg1).Replace("{2}", arg2).Replace("{3}", arg3);
        }

        public static string FillTemplateFive(string template, string arg0, string arg1, string arg2, string arg3, string arg4)
        {
            return template.Replace("{0}", arg0).Replace("{1}", arg1).Replace("{2}", arg2).Replace("{3}", arg3).Replace("{4}", arg4);
        }

        public static void CopyStream(StreamWrapper source, TextBuffer2 target)
        {
            int read = 0;
            // Reading stops when Read returns 0 or less.
            byte[] buffer = new byte[BufferSize];
            try
            {
                while ((read = source.Read(buffer)) > 0)
                {
                    target.Append(buffer, read);
                }
            }
            catch (IOException ex)
            {
                // The IOException is rethrown as a ConnectionException that carries the original
                // exception's text.
                throw new ConnectionException(1224, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
            }
        }
    }
}
