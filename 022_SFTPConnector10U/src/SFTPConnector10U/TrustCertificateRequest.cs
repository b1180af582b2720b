/*
 * Builds and parses the XML fragments of a certificate trust exchange. A TrustRequest names a
 * certificate by issuer and decimal serial, with its usages, response URL and respond-by date; a
 * TrustResponse carries an Accepted or Rejected status. WriteRequest and WriteResponse parse
 * incoming XML into the object's value holders. BuildTrustRequest and BuildTrustResponse fill
 * those holders from a certificate chosen by four selector fields and then emit XML.
 * LoadCertificates finds, inside supplied bytes, the certificate whose serial and issuer match the
 * held values, and may switch the selectors to a password-based store; usages are kept as a bit
 * mask and the response status in the inherited Handle.
 */
using System;
using System.Text;

namespace SFTPConnector10U{

/// <summary>
/// Represents a certificate trust request or response
/// </summary>
    internal sealed class TrustCertificateRequest : SessionBase
    {
        /// <summary>
        /// _issuerName, _certSerial and _expiry are value holders, filled either from a certificate
        /// or from parsed XML, and read back with Get.
        /// </summary>
        private Connection _issuerName;
        private Connection _certSerial;
        /// <summary>
        /// Holds the raw bytes last passed to LoadCertificates, or the bytes from GetPkcs7Bytes
        /// stored by Initialize. GetCertBytes returns this array itself.
        /// </summary>
        private byte[] _certBytes;
        private Connection _expiry;
        /// <summary>
        /// _winStore, _coll, _type and _subtype are always passed together, in this order, to the
        /// Certificate constructor, so they decide which certificate is opened. The constructor
        /// starts them at 0, the UTF-8 bytes of "MY", and two empty strings.
        /// </summary>
        private int _winStore;
        private byte[] _coll;
        private string _type;
        private string _subtype;
        /// <summary>
        /// FirstHandle holds the certificate content ID and SecondHandle the response URL. Length
        /// is the usage bit mask: 1 tlsClient, 2 tlsServer, 4 keyEncipherment, 8 digitalSignature.
        /// </summary>
        private CertBlobHolder.SecurityHandlePair _locals;
        public TrustCertificateRequest() : this(true)
        {
        }
        /// <summary>
        /// The default mask 15 is 1|2|4|8, so a fresh object lists all four usages, and Handle 0
        /// makes GetCertStatus write an empty CertStatus. Only with isForSigning does the content
        /// ID get a value at once, the item from CertificateExchange.GetFirstItem plus ".p7b".
        /// Otherwise it stays empty until Initialize or InitializeFromRequest sets it without the
        /// suffix.
        /// </summary>
        public TrustCertificateRequest(bool isForSigning)
        {
            _issuerName = new Connection();
            _certSerial = new Connection();
            _certBytes = new byte[0];
            _expiry = new Connection();
            _locals.FirstHandle = new Connection();
            _locals.SecondHandle = new Connection();
            _locals.Length = 15;
            Handle = 0;
            Connection = new Connection();
            _winStore = 0;
            _coll = PemCodec.EncodeUtf8("MY");
            _type = "";
            _subtype = "";
            if (isForSigning)
            {
            _locals.FirstHandle.Set(CertificateExchange.GetFirstItem() + ".p7b");
            }
        }
        public string GetIssuer()
        {
            return (string)_issuerName.Get();
        }
        public string GetSerial()
        {
            return (string)_certSerial.Get();
        }
        public byte[] GetCertBytes()
        {
            return (byte[]) _certBytes;
        }
        public string GetContentId()
        {
            return (string)_locals.FirstHandle.Get();
        }
        
        /// <summary>
        /// The issuer and serial to look for must already be held, for example from WriteRequest or
        /// WriteResponse, because each chain entry is compared against GetSerial and GetIssuer. The
        /// supplied bytes become the selector (store 12, subtype "*"), and the first chain entry
        /// matching both serial and issuer wins. Its subject name then narrows the selector. If
        /// IsSignatureValid accepts the password with that certificate's GetProductTag bytes, the
        /// selector switches to store 8, the password bytes and subtype "*".
        /// </summary>
        public void LoadCertificates(byte[] bytes, string password)
        {
            _certBytes = bytes;
            _subtype = "*";
            _coll = _certBytes;
            _winStore = 12;
            _type = "";
            Certificate cert = new Certificate(_winStore, _coll, _type, _subtype);
            Certificate[] certColl = cert.GetChain();
            string dn;
            bool found = false;
            string msg = "";
            // Each visited entry is appended to msg, so the not-found error lists the serial and
            // issuer of every certificate in the chain.
            for (int n = 0; n < certColl.Length; n++)
            {
                // The value from GetSignatureAlgorithm is turned into decimal by ToDecimalString
                // and compared as the serial. Initialize uses the same derivation when it fills
                // X509SerialNumber.
                dn = ToDecimalString(certColl[n].GetSignatureAlgorithm());
                msg = msg + " Cert " + n + " (Serial=\"" + dn + "\" Issuer=\"" + (string)certColl[n].GetIssuerName() + "\").";
                if (StringCompSerial(dn, GetSerial()) && StringCompIssuer((string) certColl[n].GetIssuerName(), GetIssuer()))
                {
                    found = true;
                    _subtype = certColl[n].GetSubjectName();
                    cert = new Certificate(_winStore, _coll, _type, _subtype);
                    if (IsSignatureValid(password, cert.GetProductTag()))
                    {
                        _winStore = 8;
                        _coll = PemCodec.EncodeUtf8(password);
                        _subtype = "*";
                    }
                    // Stops at the first match, so later chain entries are never examined.
                    break;
                }
            }
            if (!found)
            {
                throw new SftpException2(508, "CEM Error: Cannot find the certificate (Serial=\"" + GetSerial() + "\" Issuer=\"" + GetIssuer() + "\") in P7B file. P7B contains certificates: " + msg);
            }
        }
        /// <summary>
        /// Initialize runs first and overwrites the certificate bytes, issuer and serial from the
        /// certificate the selector fields pick, so issuer and serial parsed by WriteRequest are
        /// replaced here. The respond-by date and response URL are written as held. The usage lines
        /// come from the bit mask; for example, mask 5 gives tlsClient and keyEncipherment.
        /// </summary>
        public string BuildTrustRequest(bool isForSigning)
        {
            Initialize(isForSigning);
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("  <TrustRequest>\r\n");
            builder.Append(GetCertUsage());
            builder.Append("    <RespondByDate>" + _expiry.Get() + "</RespondByDate>\r\n");
            builder.Append("    <ResponseURL>" + _locals.SecondHandle.Get() + "</ResponseURL>\r\n");
            builder.Append("    <EndEntity>\r\n");
            builder.Append("      <CertificateIdentifier>\r\n");
            builder.Append("        <ds:X509IssuerName>" + _issuerName.Get() + "</ds:X509IssuerName>\r\n");
            builder.Append("        <ds:X509SerialNumber>" + _certSerial.Get() + "</ds:X509SerialNumber>\r\n");
            builder.Append("      </CertificateIdentifier>\r\n");
            builder.Append("      <CertificateContentID>\r\n");
            builder.Append("        " + _locals.FirstHandle.Get() + "\r\n");
            builder.Append("      </CertificateContentID>\r\n");
            builder.Append("    </EndEntity>\r\n");
            builder.Append("  </TrustRequest>\r\n");
            return (string) builder.ToString();
        }
        /// <summary>
        /// Goes through InitializeFromRequest, which fills issuer and serial only when they are
        /// empty, so a response built after WriteRequest echoes the requester's certificate
        /// reference. The issuer text is passed through SecurityElement.Escape before being placed
        /// in the element.
        /// </summary>
        public string BuildTrustResponse(bool isForSigning)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            InitializeFromRequest(isForSigning);
            builder.Append("  <TrustResponse>\r\n");
            builder.Append(GetCertStatus());
            builder.Append("    <CertificateReference>\r\n");
            builder.Append("      <ds:X509IssuerName>" + System.Security.SecurityElement.Escape(_issuerName.Get()) + "</ds:X509IssuerName>\r\n");
            builder.Append("      <ds:X509SerialNumber>" + _certSerial.Get() + "</ds:X509SerialNumber>\r\n");
            builder.Append("    </CertificateReference>\r\n");
            builder.Append("  </TrustResponse>\r\n");
            return (string) builder.ToString();
        }
        /// <summary>
        /// Parses xmlString into this object. The text is loaded into an XmlDomBuilder in DOM mode,
        /// ReadTrustRequest rebuilds the usage mask, and each SelectNodeValue call copies one
        /// node's value into the matching holder. These paths carry no ds: prefix, unlike the
        /// elements BuildTrustRequest writes.
        /// </summary>
        public void WriteRequest(string xmlString)
        {
            XmlDomBuilder doc = new XmlDomBuilder(null, new object());
            doc.SetDomMode(true);
            doc.AppendText(xmlString);
            ReadTrustRequest(doc);
            doc.SelectNodeValue("/TrustRequest/RespondByDate", _expiry);
            doc.SelectNodeValue("/TrustRequest/ResponseURL", _locals.SecondHandle);
            doc.SelectNodeValue("/TrustRequest/EndEntity/CertificateIdentifier/X509IssuerName", _issuerName);
            doc.SelectNodeValue("/TrustRequest/EndEntity/CertificateIdentifier/X509SerialNumber", _certSerial);
            doc.SelectNodeValue("/TrustRequest/EndEntity/CertificateContentID", _locals.FirstHandle);
        }
        /// <summary>
        /// Uses the same parsing steps for a TrustResponse. The status goes to Handle through
        /// ReadTrustResponse, and ReasonForRejection goes into the inherited Connection holder,
        /// which GetCertStatus writes back for a rejection.
        /// </summary>
        public void WriteResponse(string xmlString)
        {
            XmlDomBuilder doc = new XmlDomBuilder(null, new object());
            doc.SetDomMode(true);
            doc.AppendText(xmlString);
            ReadTrustResponse(doc);
            doc.SelectNodeValue("/TrustResponse/CertificateReference/X509IssuerName", _issuerName);
            doc.SelectNodeValue("/TrustResponse/CertificateReference/X509SerialNumber", _certSerial);
            doc.SelectNodeValue("/TrustResponse/ReasonForRejection", Connection);
        }
        /// <summary>
        /// Tests each bit of the mask on its own and emits one CertUsage line per set bit, in fixed
        /// order. Mask 0 yields an empty string, mask 15 yields all four lines, and bits above 8
        /// are ignored.
        /// </summary>
        private string GetCertUsage()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if ((_locals.Length & 1) == 1)
            {
                sb.Append("    <CertUsage>tlsClient</CertUsage>\r\n");
            }
            if ((_locals.Length & 2) == 2)
            {
                sb.Append("    <CertUsage>tlsServer</CertUsage>\r\n");
            }
            if ((_locals.Length & 4) == 4)
            {
                sb.Append("    <CertUsage>keyEncipherment</CertUsage>\r\n");
            }
            if ((_locals.Length & 8) == 8)
            {
                sb.Append("    <CertUsage>digitalSignature</CertUsage>\r\n");
            }
            return (string) sb.ToString();
        }
        /// <summary>
        /// Maps Handle 0, 1 and 2 to an empty, Accepted or Rejected CertStatus element, and any
        /// other Handle produces no element. A ReasonForRejection line is added only for status 2,
        /// and only when the holder is non-empty.
        /// </summary>
        private string GetCertStatus()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (base.Handle == 0)
            {
                sb.Append("    <CertStatus></CertStatus>\r\n");
            }
            if (base.Handle == 1)
            {
                sb.Append("    <CertStatus>Accepted</CertStatus>\r\n");
            }
            if (base.Handle == 2)
            {
                sb.Append("    <CertStatus>Rejected</CertStatus>\r\n");
                if (Connection.Len() > 0)
                {
                    sb.Append("    <ReasonForRejection>" + Connection.Get() + "</ReasonForRejection>\r\n");
                }
            }
            return (string) sb.ToString();
        }
        /// <summary>
        /// Resets the mask to 0 first, so a request without recognised CertUsage elements yields 0
        /// rather than the constructor's 15. Nodes named CertUsage are matched case-insensitively
        /// and OR-ed into the mask, and unknown values or other elements are skipped. For example,
        /// tlsServer plus digitalSignature gives 2|8 = 10. Nothing is read when /TrustRequest is
        /// absent.
        /// </summary>
        private void ReadTrustRequest(XmlDomBuilder doc)
        {
            _locals.Length = 0;
            if (doc.NodeExists("/TrustRequest"))
            {
                doc.ValidateXPath("/TrustRequest");
                // The loop bound is the count GetNodeKind returns after ValidateXPath has been
                // called with /TrustRequest, and each index is fetched from GetSelectedNodes.
                int certUsageCount = doc.GetNodeKind();
                for (int idx = 0; idx < certUsageCount; idx++)
                {
                    RemoteNode currNode = (RemoteNode) doc.GetSelectedNodes().GetItem(idx);
                    if (PemCodec.EqualsIgnoreCase((string)currNode.GetName(), "CertUsage"))
                    {
                        string value = currNode.GetPath();
                        if (PemCodec.EqualsIgnoreCase(value, "tlsClient"))
                        {
                            _locals.Length = _locals.Length | 1;
                        }
                        else if (PemCodec.EqualsIgnoreCase(value, "tlsServer"))
                        {
                            _locals.Length = _locals.Length | 2;
                        }
                        else if (PemCodec.EqualsIgnoreCase(value, "keyEncipherment"))
                        {
                            _locals.Length = _locals.Length | 4;
                        }
                        else if (PemCodec.EqualsIgnoreCase(value, "digitalSignature"))
                        {
                            _locals.Length = _locals.Length | 8;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Matching ignores case: "accepted" sets Handle 1 and "rejected" sets 2. A missing or
        /// different status leaves 0, which GetCertStatus writes back as an empty element.
        /// </summary>
        private void ReadTrustResponse(XmlDomBuilder doc)
        {
            Connection status = new Connection();
            doc.SelectNodeValue("/TrustResponse/CertStatus", status);
            Handle = 0;
            if (status.EqualsIgnoreCase("Accepted"))
            {
                Handle = 1;
            }
            else if (status.EqualsIgnoreCase("Rejected"))
            {
                Handle = 2;
            }
        }
        /// <summary>
        /// Always reloads from the certificate the selector fields pick, overwriting certificate
        /// bytes, issuer and serial. For signing, the issuer name is rewritten by
        /// ConvertDNToRFC2253; otherwise it is kept as returned. Any failure in this part is
        /// rethrown as code 508. The content ID is filled only when still empty, so a ".p7b" ID
        /// from the constructor or one parsed by WriteRequest is kept.
        /// </summary>
        private void Initialize(bool isForSigning)
        {
            try
            {
                Certificate cert = new Certificate(_winStore, _coll, _type, _subtype);
                _certBytes = cert.GetPkcs7Bytes();
                if (isForSigning)
                {
                    _issuerName.Set(ConvertDNToRFC2253((string)cert.GetIssuerName()));
                }
                else
                {
                    _issuerName.Set(cert.GetIssuerName());
                }
                _certSerial.Set(ToDecimalString(cert.GetSignatureAlgorithm()));
            }
            catch (System.Exception ex)
            {
                throw new SftpException2(508, "Failed to initialize certificate information: " + SftpException2.GetExceptionString(ex));
            }
            if (_locals.FirstHandle.Len() == 0)
            {
                _locals.FirstHandle.Set(CertificateExchange.GetFirstItem());
            }
        }
        /// <summary>
        /// Creates the certificate lazily, only when issuer or serial is missing, and shares one
        /// instance between the two. When both were parsed from XML, no certificate is opened at
        /// all. For example, with the issuer set and the serial empty, one Certificate is created
        /// just for the serial.
        /// </summary>
        private void InitializeFromRequest(bool isForSigning)
        {
            Certificate cert;
            try
            {
                cert = null;
                if (_issuerName.Len() == 0)
                {
                    cert = new Certificate(_winStore, _coll, _type, _subtype);
                    if (isForSigning)
                    {
                        _issuerName.Set(ConvertDNToRFC2253(cert.GetIssuerName()));
                    }
                    else
                    {
                        _issuerName.Set(cert.GetIssuerName());
                    }
                }
                if (_certSerial.Len() == 0)
                {
                    if (cert == null)
                    {
                        cert = new Certificate(_winStore, _coll, _type, _subtype);
                    }
                    _certSerial.Set(ToDecimalString(cert.GetSignatureAlgorithm()));
                }
            }
            catch (System.Exception ex)
            {
                throw new SftpException2(508, "Failed to initialize certificate information: " + SftpException2.GetExceptionString(ex));
            }
            if (_locals.FirstHandle.Len() == 0)
            {
                _locals.FirstHandle.Set(CertificateExchange.GetFirstItem());
            }
        }
        /// <summary>
        /// Splits the name on commas and each part on "=", then writes the parts back comma-joined.
        /// After its key passes through TrimString and GetUpperExtension, a key of "E", "S" or "T"
        /// is written as EMAIL, ST or TITLE. Any other key is written in its original,
        /// untransformed form. A part that does not split into exactly two pieces contributes no
        /// key or value.
        /// </summary>
        private string ConvertDNToRFC2253(string dnString)
        {
            string[] items = PemCodec.SplitText(dnString, ",", true, false);
            System.Text.StringBuilder builder;
            builder = new System.Text.StringBuilder();
            for (int idx = 0; idx < items.Length; idx++)
            {
                if (idx > 0)
                {
                    builder.Append(",");
                }
                string[] keyvalue = PemCodec.SplitText(items[idx], "=", true, false);
                if (keyvalue.Length == 2)
                {
                    string key = (string) (AesTransform.GetUpperExtension<string>(PbkdfKeyDeriver.TrimString<string>((string)keyvalue[0], 46, 25), 756, 'ʲ'));
                    if (key.Equals("E"))
                    {
                        builder.Append("EMAIL");
                    }
                    else if (key.Equals("S"))
                    {
                        builder.Append("ST");
                    }
                    else if (key.Equals("T"))
                    {
                        builder.Append("TITLE");
                    }
                    else
                    {
                        builder.Append(keyvalue[0]);
                    }
                    builder.Append("=");
                    builder.Append(keyvalue[1]);
                }
            }
            return (string) builder.ToString();
        }
        /// <summary>
        /// Strings shorter than 16 characters go through PemCodec.ParseHexLongStrict; longer ones
        /// are rebuilt as bytes and read through BigNumber. Any failure becomes error 508.
        /// </summary>
        public static string ToDecimalString(string hexString)
        {
            string decString;
            try
            {
                if (hexString.Length < 16)
                {
                    decString = "" + PemCodec.ParseHexLongStrict(hexString);
                }
                else
                {
                    ByteBuffer ms = new ByteBuffer();
                    byte[] data = new byte[1];
                    // For example, 17 digits are padded to 18, giving 9 bytes, and the loop below
                    // stores them last pair first.
                    if (hexString.Length % 2 != 0) hexString = "0" + hexString;
                    while (hexString.Length > 0)
                    {
                        // Two digits are taken from the end at a time; an odd-length string was
                        // padded with a leading 0 above.
                        string hexCouple = PemCodec.SubstringFrom(hexString, hexString.Length - 2);
                        hexString = PemCodec.Substring(hexString, 0, hexString.Length - 2);
                        data[0] = (byte)PemCodec.ParseHexLong(hexCouple);
                        ms.Append(data);
                    }
                    // Reverses the bytes back into their original order behind an extra leading
                    // zero byte. With 9 stored bytes, responseBytes[1] reads ms.ByteAt(8), which
                    // is the first hex pair, and responseBytes[0] stays 0, so the first byte never
                    // has its high bit set.
                    byte[] responseBytes = new byte[ms.Length() + 1];
                    responseBytes[0] = 0;
                    for (int idx = 1; idx < responseBytes.Length; idx++)
                    {
                        responseBytes[idx] = ms.ByteAt(ms.Length() - idx);
                    }
                    decString = new BigNumber(responseBytes).ToString();
                }
            }
            catch (System.Exception)
            {
                throw new SftpException2(508, "Failed to convert hex string to decimal string (hex=" + hexString + ").");
            }
            return (string) decString;
        }
        /// <summary>
        /// Both serials pass through TrimString. Then the shorter one is left-padded with zeros, so
        /// leading zeros do not matter, and case is ignored. For example, if trimming leaves "0123"
        /// and "123", the second becomes "0123" and they match.
        /// </summary>
        private bool StringCompSerial(string string1, string string2)
        {
            string1 = PbkdfKeyDeriver.TrimString<string>(string1, 351, 360);
            string2 = PbkdfKeyDeriver.TrimString<string>(string2, 80, 103);
            while (string1.Length < string2.Length)
            {
                string1 = "0" + string1;
            }
            while (string2.Length < string1.Length)
            {
                string2 = "0" + string2;
            }
            return PemCodec.EqualsIgnoreCase(string1, string2);
        }
        /// <summary>
        /// Compares the names as unordered key=value parts. Both names must have the same number of
        /// comma-separated parts, and every part must contain "=". Each part of dn1 needs a part of
        /// dn2 whose value is equal with exact case and whose key passes KeysMatch. So "CN=a,O=b"
        /// matches "O=b,CN=a", and an E key can pair with an EMAIL key.
        /// </summary>
        private bool StringCompIssuer(string dn1, string dn2)
        {
            string[] keyvalues1 = PemCodec.SplitText(dn1, ",", true, false);
            string[] keyvalues2 = PemCodec.SplitText(dn2, ",", true, false);
            if (keyvalues1.Length != keyvalues2.Length)
            {
                return false;
            }
            string[] keys1 = new string[keyvalues1.Length];
            string[] values1 = new string[keyvalues1.Length];
            string[] keys2 = new string[keyvalues2.Length];
            string[] values2 = new string[keyvalues2.Length];
            for (int idx = 0; idx < keyvalues1.Length; idx++)
            {
                string[] keyvalue = PemCodec.SplitText(keyvalues1[idx], "=", true, false);
                if (keyvalue.Length < 2) return false;
                keys1[idx] = keyvalue[0];
                values1[idx] = keyvalue[1];
            }
            for (int idx = 0; idx < keyvalues2.Length; idx++)
            {
                string[] keyvalue = PemCodec.SplitText(keyvalues2[idx], "=", true, false);
                if (keyvalue.Length < 2) return false;
                keys2[idx] = keyvalue[0];
                values2[idx] = keyvalue[1];
            }
            for (int idx1 = 0; idx1 < keyvalues1.Length; idx1++)
            {
                bool found = false;
                for (int idx2 = 0; idx2 < keyvalues2.Length; idx2++)
                {
                    if (System.String.Equals(values1[idx1], values2[idx2]) && KeysMatch(keys1[idx1], keys2[idx2]))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// After both keys pass through GetUpperExtension, they match when they are equal, or when
        /// they form one of the pairs E/EMAIL, S/ST or T/TITLE in either order. These are the same
        /// aliases ConvertDNToRFC2253 writes out.
        /// </summary>
        private static bool KeysMatch(string key1, string key2)
        {
            key1 = (string) (AesTransform.GetUpperExtension<string>(key1, 1016, 'ξ'));
            key2 = (string) (AesTransform.GetUpperExtension<string>(key2, 779, '͍'));
            if (System.String.Equals(key1, key2))
            {
                return true;
            }
            else if (System.String.Equals(key1, "EMAIL") && System.String.Equals(key2, "E"))
            {
                return true;
            }
            else if (System.String.Equals(key1, "E") && System.String.Equals(key2, "EMAIL"))
            {
                return true;
            }
            else if (System.String.Equals(key1, "S") && System.String.Equals(key2, "ST"))
            {
                return true;
            }
            else if (System.String.Equals(key1, "ST") && System.String.Equals(key2, "S"))
            {
                return true;
            }
            else if (System.String.Equals(key1, "T") && System.String.Equals(key2, "TITLE"))
            {
                return true;
            }
            else if (System.String.Equals(key1, "TITLE") && System.String.Equals(key2, "T"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true only if creating Credentials with the password, loading the given bytes,
        /// verifying and closing all finish without an exception. Any exception yields false after
        /// a best-effort Close whose own errors are swallowed, so the caller never learns why the
        /// check failed.
        /// </summary>
        private bool IsSignatureValid(string password, byte[] crlBinary)
        {
            Credentials message = null;
            try
            {
                message = new Credentials(password);
                message.Load(crlBinary);
                message.Verify();
                message.Close();
                message = null;
                return true; //certificate is valid
            }
            catch (System.Exception)
            {
                if (message != null)
                {
                    try
                    {
                        message.Close();
                        message = null;
                    }
                    catch (System.Exception)
                    {
                        // ignore exceptions here
                    }
                }
            }
            return false; //certificate is not valid
        }
        /// <summary>
        /// Copies the six holder values, the mask, Handle and the four selector fields into a fresh
        /// instance, with the selector byte array copied through PemCodec.CopyBytes. If anything
        /// throws, it falls back to base.Clone.
        /// </summary>
        public override object Clone()
        {
            try
            {
                TrustCertificateRequest cloned = (TrustCertificateRequest) new TrustCertificateRequest();
                cloned._issuerName.Set(_issuerName.Get());
                cloned._certSerial.Set(_certSerial.Get());
                cloned._locals.FirstHandle.Set(_locals.FirstHandle.Get());
                cloned._expiry.Set(_expiry.Get());
                cloned._locals.SecondHandle.Set(_locals.SecondHandle.Get());
                cloned.Connection.Set(Connection.Get());
                cloned._locals.Length = _locals.Length;
                cloned.Handle = Handle;
                cloned._winStore = _winStore;
                cloned._coll = PemCodec.CopyBytes(_coll);
                cloned._type = _type;
                cloned._subtype = _subtype;
                return (TrustCertificateRequest) cloned;
            }
            catch (System.Exception)
            {
            }
            return base.Clone();
        }
    }
}
