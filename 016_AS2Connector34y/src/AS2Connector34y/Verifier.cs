/*
 * Checks a PKCS#7 signature on an incoming message while its bytes stream in, hashing the signed
 * content as it goes. When the headers carry a boundary, receiveBytes splits the multipart body:
 * it hashes and forwards the first part, headers included, and keeps the raw signature part.
 * Without a boundary, the bytes go to a ContentInfo parser, and content handed to writeContent is
 * buffered, hashed and forwarded. The constructor reads micalg and boundary and starts either the
 * one matching hash or all six. finish must come last: it flushes buffered content, parses the
 * signature, finalizes the digests, checks one signer's RSA signature and certificate, and stores
 * the results the getters return.
 */
using System;
using System.Security.Cryptography;

#pragma warning disable
namespace AS2Connector34y
{
    /// <summary>
    /// One instance keeps the parse and hash state of a single message, so it is fed with
    /// receiveBytes or writeContent, then closed with finish, and only after that read through the
    /// getters.
    /// </summary>
    internal sealed class Verifier : DataSink
    {
        /// <summary>
        /// Digest of the signed content under the signer's algorithm; it holds an empty array until
        /// finish succeeds.
        /// </summary>
        private byte[] receiptMic;
        /// <summary>
        /// Certificate that checked the signature, set by finish; null before that.
        /// </summary>
        private Certificate certificate;
        /// <summary>
        /// Candidate certificates searched by verifySigner; when null or empty, only certificates
        /// carried inside the message are used.
        /// </summary>
        private SegmentArrayList certificates;
        /// <summary>
        /// md5, sha1 and sha384 stay null unless the constructor started them, and update feeds
        /// only the ones that are not null.
        /// </summary>
        private HashAlgorithm md5;
        private HashAlgorithm sha1;
        private HashAlgorithm sha384;
        /// <summary>
        /// Number of bytes held in state.Prefix that have not yet been hashed or written.
        /// </summary>
        private int pendingLength;
        /// <summary>
        /// Name of the signer's digest algorithm, set by finish.
        /// </summary>
        private string digestAlgorithm;
        /// <summary>
        /// When true, body bytes of the multipart signed part pass through toCrLf before hashing
        /// and forwarding; the part's headers never do.
        /// </summary>
        private bool convertLineEndings;
        /// <summary>
        /// Passed on to verifySigner for LogMessage; may be null.
        /// </summary>
        private ContextBase context;
        /// <summary>
        /// Holds the rest of the parse state; the constructor lines below give each member's role.
        /// </summary>
        private Keccak256.HashContext state;

        internal Verifier(ContextBase context, IByteWriter writer, SegmentArrayList certificates, string headers)
        {
            this.state = new Keccak256.HashContext();
            state.Iv = null;
            state.Transform = null;
            // state.Key keeps bytes the parser left unconsumed between opaque chunks.
            state.Key = new byte[0];
            receiptMic = new byte[0];
            // state.Salt receives the raw signature part of a multipart body.
            state.Salt = new byte[0];
            // state.Nonce becomes the delimiter "--" plus boundary; while it stays empty,
            // receiveBytes uses the opaque path.
            state.Nonce = new byte[0];
            this.certificate = null;
            this.certificates = null;
            md5 = null;
            sha1 = null;
            state.HashOne = null;
            sha384 = null;
            state.HashTwo = null;
            state.HashThree = null;
            // state.Stream gathers multipart bytes across calls until a delimiter or blank line
            // can be found.
            state.Stream = new ByteBuffer();
            // state.Count is the multipart parse stage, 0 through 5.
            state.Count = 0;
            // state.Options collects extra certificates found in the message, for
            // getMessageCertificates.
            state.Options = new SegmentArrayList();
            // state.IsFinal marks that no chunk has been seen yet, so the first opaque chunk
            // decides on Base64 decoding.
            state.IsFinal = true;
            state.Reader = null;
            pendingLength = 0;
            // state.Prefix buffers up to 65536 bytes for writeContent, filled up to pendingLength.
            state.Prefix = new byte[65536];
            digestAlgorithm = "";
            state.Label = "";
            convertLineEndings = false;
            this.context = null;
            this.context = context;
            // state.Iv receives the signed content that is hashed.
            state.Iv = writer;
            this.certificates = certificates;
            // state.Transform parses the PKCS#7 structure and is given this instance.
            state.Transform = new ContentInfo(this);
            try
            {
                // One-element arrays act as out parameters for parseContentType.
                string[] ca = { "" }, cb = { "" };
                parseContentType(headers, ca, cb);
                // A MIME delimiter line is "--" followed by the boundary, so that byte form is
                // what receiveBytes searches for.
                if ((cb[0] != null) && (cb[0].Length > 0))
                {
                    state.Nonce = CertificateCodec.EncodeDefault("--" + cb[0]);
                }
                // A known micalg starts only its own hash.
                if (CertificateCodec.EqualsIgnoreCase(ca[0], "sha1") || CertificateCodec.EqualsIgnoreCase(ca[0], "sha-1"))
                {
                    sha1 = BitMath.d("sha1");
                }
                else if (CertificateCodec.EqualsIgnoreCase(ca[0], "md5"))
                {
                    md5 = BitMath.d("md5");
                }
                else if (CertificateCodec.EqualsIgnoreCase(ca[0], "sha-256") || CertificateCodec.EqualsIgnoreCase(ca[0], "sha256"))
                {
                    state.HashOne = BitMath.d("sha-256");
                }
                else if (CertificateCodec.EqualsIgnoreCase(ca[0], "sha-384") || CertificateCodec.EqualsIgnoreCase(ca[0], "sha384"))
                {
                    sha384 = BitMath.d("sha-384");
                }
                else if (CertificateCodec.EqualsIgnoreCase(ca[0], "sha-512") || CertificateCodec.EqualsIgnoreCase(ca[0], "sha512"))
                {
                    state.HashTwo = BitMath.d("sha-512");
                }
                else if (CertificateCodec.EqualsIgnoreCase(ca[0], "sha-224") || CertificateCodec.EqualsIgnoreCase(ca[0], "sha224"))
                {
                    state.HashThree = BitMath.d("sha-224");
                }
                else
                {
                    // An empty or unknown micalg starts all six hashes, so a digest exists for
                    // whichever algorithm the signer names.
                    sha1 = BitMath.d("sha1");
                    md5 = BitMath.d("md5");
                    state.HashOne = BitMath.d("sha-256");
                    sha384 = BitMath.d("sha-384");
                    state.HashTwo = BitMath.d("sha-512");
                    state.HashThree = BitMath.d("sha-224");
                }
            }
            catch (CryptographicException e)
            {
                // Failure to create a hash is reported as code 220.
                throw new ConnectorException2(220, e.Message);
            }
        }

        /// <summary>
        /// Returns an empty array until finish has succeeded.
        /// </summary>
        public byte[] getReceiptMIC()
        {
            return receiptMic;
        }

        public Certificate getCertificate()
        {
            return certificate;
        }

        /// <summary>
        /// Replaces the candidate list; it only affects a finish that runs afterwards.
        /// </summary>
        public void setTrustedCertificateInfos(SegmentArrayList list)
        {
            certificates = list;
        }

        /// <summary>
        /// Filled during finish, and only when the certificate is taken from inside the message.
        /// </summary>
        public SegmentArrayList getMessageCertificates()
        {
            return state.Options;
        }

        public string getMessageDigestAlgorithm()
        {
            return digestAlgorithm;
        }

        /// <summary>
        /// Comma-separated algorithm names from the capabilities attribute; empty when that
        /// attribute is absent.
        /// </summary>
        public string getSmimeCapabilities()
        {
            return state.Label;
        }

        public void setConvertLineEndings(bool value)
        {
            convertLineEndings = value;
        }

        /// <summary>
        /// Returns 0 in multipart mode; in opaque mode it returns the number of bytes the parser
        /// consumed.
        /// </summary>
        public int receiveBytes(byte[] bytes, int offset, int count)
        {
            int j = 0;
            try
            {
                if (state.Nonce.Length > 0)
                {
                    int ss = 0;
                    // k is the end index passed to AppendRange; after the first append, offset
                    // equals k, so the cases reached by goto append nothing more from this call.
                    int k = offset + count;
                    byte[] part;
                    switch (state.Count)
                    {
                        // Stage 0 skips the preamble, then drops the delimiter plus the 2-byte
                        // line ending after it; with delimiter "--b" found at 10, bytes 0 to 14
                        // are removed.
                        case 0:
                            state.Stream.AppendRange(bytes, offset, k);
                            offset = k;
                            ss = state.Stream.FindInBuffer(state.Nonce);
                            if (0 > ss)
                            {
                                // Nothing found yet: the bytes stay buffered and the search is
                                // repeated on the next call.
                                break;
                            }
                            state.Stream.RemoveRange(0, ss + state.Nonce.Length + 2);
                            state.Count = 1;
                            goto case 1;
                        // Stage 1 passes on the signed part's header block, up to and including
                        // its blank line, so the digest covers those headers as well as the body.
                        case 1:
                            state.Stream.AppendRange(bytes, offset, k);
                            offset = k;
                            ss = state.Stream.FindInBuffer(ComponentBase.DoubleCrLfBytes);
                            if (0 > ss)
                            {
                                break;
                            }
                            part = state.Stream.Slice(0, ss + ComponentBase.DoubleCrLfBytes.Length);
                            state.Stream.RemoveRange(0, ss + ComponentBase.DoubleCrLfBytes.Length);
                            update(part);
                            state.Iv.WriteTail(part, 0, part.Length);
                            state.Count = 2;
                            goto case 2;
                        // Stage 2 streams the signed body until the next delimiter.
                        case 2:
                            state.Stream.AppendRange(bytes, offset, k);
                            offset = k;
                            ss = state.Stream.FindInBuffer(state.Nonce);
                            if (0 > ss)
                            {
                                // The last Nonce.Length + 2 bytes are held back, so a delimiter
                                // and the line ending before it are still found when split across
                                // chunks; with a 3-byte delimiter and 100 buffered bytes, 95 are
                                // flushed and 5 kept.
                                if (state.Stream.GetLength() > state.Nonce.Length + 2)
                                {
                                    part = state.Stream.Slice(0, state.Stream.GetLength() - (state.Nonce.Length + 2));
                                    // The length is taken before toCrLf, which may make the part
                                    // longer, so exactly the buffered bytes are removed.
                                    int taken = part.Length;
                                    if (convertLineEndings)
                                    {
                                        part = toCrLf(part);
                                    }
                                    update(part);
                                    state.Stream.RemoveRange(0, taken);
                                    state.Iv.WriteTail(part, 0, part.Length);
                                }
                                break;
                            }
                            // The line ending just before a delimiter belongs to the delimiter, so
                            // the body ends 2 bytes before it and those bytes are not hashed.
                            if (1 < ss)
                            {
                                part = state.Stream.Slice(0, ss - 2);
                                if (convertLineEndings)
                                {
                                    part = toCrLf(part);
                                }
                                update(part);
                                state.Stream.RemoveRange(0, ss + state.Nonce.Length + 2);
                                state.Iv.WriteTail(part, 0, part.Length);
                            }
                            state.Count = 3;
                            goto case 3;
                        // Stage 3 skips the signature part's headers up to the end of their blank
                        // line.
                        case 3:
                            state.Stream.AppendRange(bytes, offset, k);
                            offset = k;
                            ss = state.Stream.FindInBuffer(ComponentBase.DoubleCrLfBytes);
                            if (0 > ss)
                            {
                                break;
                            }
                            // 4 is the length of the blank-line sequence searched for above.
                            state.Stream.RemoveRange(0, ss + 4);
                            state.Count = 4;
                            goto case 4;
                        // Stage 4 collects the signature part up to the closing delimiter into
                        // state.Salt, which finish decodes.
                        case 4:
                            state.Stream.AppendRange(bytes, offset, k);
                            offset = k;
                            ss = state.Stream.FindInBuffer(state.Nonce);
                            if (0 <= ss)
                            {
                                state.Salt = state.Stream.Slice(0, ss);
                                state.Count = 5;
                            }
                            break;
                        // After stage 5, further input such as an epilogue is ignored.
                        case 5:
                        default:
                            break;
                    }
                    j = 0;
                }
                else
                {
                    if (state.IsFinal)
                    {
                        // Only the first chunk is tested: text-looking content switches on Base64
                        // decoding for this and every later chunk.
                        if (As2Message.IsTextContent(bytes, offset, count))
                        {
                            state.Reader = new Base64Decoder();
                        }
                        state.IsFinal = false;
                    }
                    if (state.Reader != null)
                    {
                        bytes = state.Reader.Decode(bytes, offset, count);
                        offset = 0;
                        count = bytes.Length;
                    }
                    // Leftover bytes from the last call come first, so the parser sees one
                    // continuous stream.
                    byte[] tb = new byte[state.Key.Length + count];
                    Array.Copy(state.Key, 0, tb, 0, state.Key.Length);
                    Array.Copy(bytes, offset, tb, state.Key.Length, count);
                    // oc returns how many bytes it consumed and the rest is kept; with 10 leftover
                    // and 100 new bytes and 90 consumed, 20 are kept and 90 is returned.
                    int k = state.Transform.oc(tb, 0);
                    state.Key = new byte[tb.Length - k];
                    Array.Copy(tb, k, state.Key, 0, tb.Length - k);
                    j = k;
                }
            }
            catch (Exception e)
            {
                // ErrorDescriber and ConnectorEndpoint errors pass through unchanged, codes 447
                // and 304 are mapped to ConnectorException with the same code, and anything else
                // becomes code 196.
                if (e is ErrorDescriber)
                {
                    throw;
                }
                if (e is ConnectorEndpoint)
                {
                    throw;
                }
                if ((e is ConnectorException2) && ((ConnectorException2)e).GetCode() == 447)
                {
                    throw new ConnectorException(e, 447, "Missing data.");
                }
                if ((e is ConnectorException2) && ((ConnectorException2)e).GetCode() == 304)
                {
                    throw new ConnectorException(e, 304, ConnectorException2.GetMessage(e));
                }
                throw new ConnectorException(e, 196, "Signature is not a correct PKCS7 signature.");
            }
            return j;
        }

        public void finish()
        {
            try
            {
                // Flushes what writeContent still holds, always fewer than 65536 bytes.
                if (pendingLength > 0)
                {
                    update(state.Prefix, 0, pendingLength);
                    state.Iv.WriteTail(state.Prefix, 0, pendingLength);
                }
                // In multipart mode the collected signature part is decoded from text when needed,
                // then parsed.
                if (state.Nonce.Length > 0)
                {
                    state.Salt = decodeSignature(state.Salt);
                    state.Transform.Q(state.Salt);
                }
                // getDigest finalizes each started hash and gives null for the others, so no
                // update may follow this call.
                ArrayCaster rsv = verify(state.Transform, context, certificates, state.Options, getDigest(md5), getDigest(sha1), getDigest(state.HashOne), getDigest(sha384), getDigest(state.HashTwo), getDigest(state.HashThree));
                digestAlgorithm = rsv.w;
                receiptMic = rsv.j;
                certificate = rsv.I;
                state.Label = rsv.M;
            }
            catch (Exception e)
            {
                if (e is ConnectorException2)
                {
                    ConnectorException2 a = (ConnectorException2)e;
                    throw new ConnectorException(a, a.GetCode(), a.GetDescription());
                }
                throw new ConnectorException(e, 196, ConnectorException2.GetMessage(e));
            }
        }

        /// <summary>
        /// Accepts the first signer that verifies and returns its result.
        /// </summary>
        private static ArrayCaster verify(ContentInfo content, ContextBase context, SegmentArrayList certificates, SegmentArrayList messageCertificates, byte[] md5Digest, byte[] sha1Digest, byte[] sha256Digest, byte[] sha384Digest, byte[] sha512Digest, byte[] sha224Digest)
        {
            // A parse that did not complete gives code 447.
            if (!content.ahk)
            {
                throw new ConnectorException(447, "No more data.");
            }
            // The parsed content must be a PlainEnvelope; anything else gives code 196.
            if (!(content.Content.anb is PlainEnvelope))
            {
                throw new ConnectorException(196, "Signature is not a correct PKCS7 signature.");
            }
            PlainEnvelope signedData = (PlainEnvelope)content.Content.anb;
            // Zero signers are rejected, and exactly one digest algorithm must be listed.
            if (signedData.Trailer.ItemCount() <= 0)
            {
                throw new ConnectorException(196, "Message was signed by multiple signers, or none.");
            }
            if (signedData.ContentType.ItemCount() != 1)
            {
                throw new ConnectorException(196, "Signed message contained multiple message digests, or else none.");
            }
            if (signedData.Trailer.ItemCount() == 1)
            {
                return verifySigner(content, 0, context, certificates, messageCertificates, md5Digest, sha1Digest, sha256Digest, sha384Digest, sha512Digest, sha224Digest);
            }
            // With several signers, the first that verifies wins; if all fail, the error from
            // signer 0 is thrown.
            ConnectorException2 firstError = null;
            for (int i = 0; i < signedData.Trailer.ItemCount(); i++)
            {
                try
                {
                    return verifySigner(content, i, context, certificates, messageCertificates, md5Digest, sha1Digest, sha256Digest, sha384Digest, sha512Digest, sha224Digest);
                }
                catch (ConnectorException e)
                {
                    if (i == 0)
                    {
                        firstError = e;
                    }
                }
            }
            throw firstError;
        }

        /// <summary>
        /// Checks one signer: its algorithms, finding its certificate, the authenticated attributes
        /// and the RSA signature, then returns the algorithm name, content digest, certificate and
        /// capabilities.
        /// </summary>
        private static ArrayCaster verifySigner(ContentInfo content, int index, ContextBase context, SegmentArrayList certificates, SegmentArrayList messageCertificates, byte[] md5Digest, byte[] sha1Digest, byte[] sha256Digest, byte[] sha384Digest, byte[] sha512Digest, byte[] sha224Digest)
        {
            try
            {
                ArrayCaster result = new ArrayCaster();
                PlainEnvelope signedData = (PlainEnvelope)content.Content.anb;
                DigestAlgorithmIdentifier algorithm = (DigestAlgorithmIdentifier)signedData.ContentType.GetItem(0);
                MimeEnvelope signer = (MimeEnvelope)signedData.Trailer.GetItem(index);
                // The signer's digest algorithm OID must equal the single algorithm listed in the
                // signed data.
                if (signer.Boundary.u.u != algorithm.u.u)
                {
                    throw new ConnectorException(220, "Mismatch in message digest algorithm information.");
                }
                // Only this OID is accepted, because the digest is recovered below with an RSA
                // public key.
                if (signer.DataPart.u.u != "1.2.840.113549.1.1.1")
                {
                    throw new ConnectorException(220, "Message digest was encrypted with unknown algorithm.");
                }
                // The serial is turned into hex and left-padded to two characters per byte; two
                // serial bytes whose hex form has 3 digits gain one leading "0".
                byte[] serialBytes = signer.Identifier.y.ahh;
                string serial = GetTaskCommand.TransformString(new IntegerEncoder(1, serialBytes).UU(16), '\u03D8', '\u03E2');
                for (int i = serial.Length; i < serialBytes.Length * 2; i++)
                {
                    serial = "0" + serial;
                }
                byte[] encryptedDigest = signer.Trailer.ahh;
                // Builds the issuer name from the relative distinguished names, in the order they
                // appear in the signature.
                SegmentArrayList rdns = (SegmentArrayList)signer.Identifier.p.F.items;
                string issuer = "";
                for (int i = 0; i < rdns.CountItems(); i++)
                {
                    RelativeDistinguishedNameEncoder rdn = (RelativeDistinguishedNameEncoder)rdns.Get(i);
                    SegmentArrayList attributes = (SegmentArrayList)rdn.items;
                    for (int n = 0; n < attributes.CountItems(); n++)
                    {
                        TrailerCodec attribute = (TrailerCodec)attributes.Get(n);
                        string type = attribute.Header.u;
                        string value = "";
                        // Tag 30 is the ASN.1 BMPString, stored as UTF-16BE; other string types
                        // are converted byte by byte.
                        if (attribute.Body.u == 30)
                        {
                            value = CertificateCodec.DecodeWithEncoding(attribute.Body.ahh, "UTF-16BE");
                        }
                        else
                        {
                            value = CertificateCodec.BytesToString(attribute.Body.ahh);
                        }
                        // Values holding a comma are quoted so that the ", " separators stay
                        // clear, as in O="A, B".
                        if (value.IndexOf(",") >= 0)
                        {
                            value = "\"" + value + "\"";
                        }
                        if (KeyConverter.GetOidName(type) != null)
                        {
                            type = KeyConverter.GetOidName(type);
                        }
                        // Attribute types with a known name are written by name, giving strings
                        // like "CN=x, O=y".
                        issuer = issuer + (issuer.Length > 0 ? ", " : "") + type + "=" + value;
                    }
                }
                if (context != null)
                {
                    context.LogMessage(issuer, serial);
                }
                Certificate signerCertificate = null;
                // Candidates are tried in order: a direct issuer and serial match, then store
                // lookups, then the first entry.
                if (certificates != null && certificates.CountItems() > 0)
                {
                    for (int i = 0; i < certificates.CountItems(); i++)
                    {
                        signerCertificate = (Certificate)certificates.Get(i);
                        // A match needs GetThumbprint() equal to the built issuer and the
                        // transformed GetSignatureAlgorithm() equal to the transformed serial.
                        if (signerCertificate != null && signerCertificate.GetThumbprint() == issuer && GetTaskCommand.TransformString(signerCertificate.GetSignatureAlgorithm(), '\u0336', '\u030C') == GetTaskCommand.TransformString(serial, '\u03FA', '\u03C0'))
                        {
                            break;
                        }
                        signerCertificate = null;
                    }
                    if (signerCertificate == null)
                    {
                        // Entries with store alias "*" load their item by issuer and serial, and a
                        // failed load gives code 201; since other entries reset the variable to
                        // null, the last entry decides the result of this loop.
                        for (int i = 0; i < certificates.CountItems(); i++)
                        {
                            signerCertificate = (Certificate)certificates.Get(i);
                            if (signerCertificate != null && signerCertificate.GetStoreAlias() == "*")
                            {
                                try
                                {
                                    signerCertificate.LoadStoreItem(issuer, serial);
                                }
                                catch (Exception)
                                {
                                    throw new ConnectorException(201, "The certificate was not found in the specified store. The expected certificate's serial number is: " + serial + ".");
                                }
                            }
                            else
                            {
                                signerCertificate = null;
                            }
                        }
                    }
                    if (signerCertificate == null)
                    {
                        // The fallback entry is still checked against the signer's serial below.
                        signerCertificate = (Certificate)certificates.Get(0);
                    }
                }
                X509Certificate3 x509 = null;
                // No candidate, or a candidate with empty data, sends the search to the
                // certificates inside the message.
                byte[] certificateData = signerCertificate == null ? ComponentBase.EmptyBytes : signerCertificate.GetItemData();
                if (certificateData != null && certificateData.Length > 0)
                {
                    x509 = new X509Certificate3();
                    x509.Q(certificateData);
                    // Serials are compared as raw bytes.
                    if (!areEqual(x509.TbsCertificate.v.ahh, serialBytes))
                    {
                        throw new ConnectorException(201, "The certificate specified does not match the signature. The expected certificate's serial number is: " + serial + ".");
                    }
                }
                else
                {
                    // The message must carry at least one certificate, or code 198 is thrown.
                    if (signedData.Signature.ItemCount() == 0)
                    {
                        throw new ConnectorException(198, "A certificate was not provided, and was not included in the signed message. The expected certificate's serial number is: " + serial + ".");
                    }
                    for (int i = 0; i < signedData.Signature.ItemCount(); i++)
                    {
                        ExtendedCertificateOrCertificate choice = (ExtendedCertificateOrCertificate)signedData.Signature.GetItem(i);
                        object candidate = null;
                        // Each entry is either a plain certificate or an extended one that wraps
                        // it.
                        if (choice.CertificateField != null)
                        {
                            candidate = choice.CertificateField;
                        }
                        else if (choice.ExtendedField != null)
                        {
                            candidate = choice.ExtendedField.p.S;
                        }
                        else
                        {
                            throw new ConnectorException(196, "Signed content contained an empty certificate.");
                        }
                        X509Certificate3 candidateCertificate = (X509Certificate3)candidate;
                        // The first certificate whose serial matches is used; certificates after
                        // it go to messageCertificates, while ones before it are not recorded.
                        if (x509 == null)
                        {
                            if (areEqual(candidateCertificate.TbsCertificate.v.ahh, serialBytes))
                            {
                                x509 = candidateCertificate;
                                certificateData = x509.W();
                            }
                        }
                        else
                        {
                            messageCertificates.Add(new Certificate(candidateCertificate.W()));
                        }
                    }
                    if (x509 == null)
                    {
                        throw new ConnectorException(201, "Could not find a certificate matching the signature. The expected certificate's serial number is: " + serial + ".");
                    }
                }
                // Applies the RSA public key, modulus and exponent, to the encrypted digest to
                // recover the signed block.
                RsaPublicKey publicKey = (RsaPublicKey)x509.TbsCertificate.anf.f;
                byte[] decryptedDigest = KeyUnwrapper.M(encryptedDigest, publicKey.Modulus.ahh, publicKey.Exponent.ahh);
                // Chooses, by the signer's OID, which content digest is reported; the name goes to
                // result.w and the digest to result.j, which becomes the receipt MIC.
                string oid = algorithm.u.u;
                if (oid == "1.2.840.113549.2.5")
                {
                    result.w = "md5";
                    result.j = md5Digest;
                }
                else if (oid == "1.3.14.3.2.26")
                {
                    result.w = "sha1";
                    result.j = sha1Digest;
                }
                else if (oid == "2.16.840.1.101.3.4.2.1")
                {
                    result.w = "sha-256";
                    result.j = sha256Digest;
                }
                else if (oid == "2.16.840.1.101.3.4.2.2")
                {
                    result.w = "sha-384";
                    result.j = sha384Digest;
                }
                else if (oid == "2.16.840.1.101.3.4.2.3")
                {
                    result.w = "sha-512";
                    result.j = sha512Digest;
                }
                else if (oid == "2.16.840.1.101.3.4.2.4")
                {
                    result.w = "sha-224";
                    result.j = sha224Digest;
                }
                byte[] contentDigest = CertificateCodec.CopyBytes(result.j);
                byte[] expectedDigest = null;
                // Without authenticated attributes the signature covers the content digest itself;
                // with them it covers a digest of the attribute set.
                if (!signer.SignaturePart.ahi)
                {
                    expectedDigest = contentDigest;
                }
                else
                {
                    byte[] encodedAttributes = signer.SignaturePart.W();
                    // The attributes are stored with an implicit [0] tag but are signed as a DER
                    // SET OF, tag 49 (0x31), so the first byte is replaced before hashing.
                    encodedAttributes[0] = 49;
                    expectedDigest = computeDigest(encodedAttributes, oid);
                    bool found = false;
                    for (int i = 0; i < signer.SignaturePart.ItemCount(); i++)
                    {
                        CompositeCodec attribute = (CompositeCodec)signer.SignaturePart.GetItem(i);
                        // The messageDigest attribute must hold exactly one value, and it must
                        // equal the digest of the content.
                        if (attribute.Header.u == "1.2.840.113549.1.9.4")
                        {
                            SetOfAttributeValuesEncoder values = (SetOfAttributeValuesEncoder)attribute.Payload;
                            if (values.ItemCount() != 1)
                            {
                                throw new ConnectorException(196, "Could not find Message Digest in authenticatedAttributes.");
                            }
                            Asn1Node value = (Asn1Node)values.GetItem(0);
                            DataEncoderBase octets = new DataEncoderBase();
                            octets.Q(value.W());
                            if (!areEqual(octets.ahh, contentDigest))
                            {
                                throw new ConnectorException(196, "Message digest mismatch in signature.");
                            }
                            found = true;
                        }
                        else if (attribute.Header.u == "1.2.840.113549.1.9.15")
                        {
                            SetOfAttributeValuesEncoder values = (SetOfAttributeValuesEncoder)attribute.Payload;
                            if (values.ItemCount() >= 1)
                            {
                                Asn1Node value = (Asn1Node)values.GetItem(0);
                                result.M = parseCapabilities(value.ahh);
                            }
                        }
                    }
                    if (!found)
                    {
                        throw new ConnectorException(196, "Unable to find message digest in signature.");
                    }
                }
                // The recovered block is parsed as a DigestInfo, and its digest must equal the
                // expected one or code 196 is thrown.
                RandomNameEnvelope digestInfo = new RandomNameEnvelope();
                digestInfo.Q(decryptedDigest);
                byte[] signedDigest = digestInfo.Table.ahh;
                if (!areEqual(expectedDigest, signedDigest))
                {
                    throw new ConnectorException(196, "Signature is not valid!");
                }
                // The reported certificate is built from the provided data or from the embedded
                // certificate that matched.
                result.I = new Certificate(certificateData);
                return result;
            }
            catch (Exception e)
            {
                // ConnectorException2 codes and descriptions are kept; any other failure becomes
                // code 196.
                if (e is ConnectorException2)
                {
                    ConnectorException2 a = (ConnectorException2)e;
                    throw new ConnectorException(a, a.GetCode(), a.GetDescription());
                }
                throw new ConnectorException(e, 196, ConnectorException2.GetMessage(e));
            }
        }

        /// <summary>
        /// Reads a run of DER elements, takes the first OID of each, and returns the distinct
        /// friendly names joined with commas.
        /// </summary>
        private static string parseCapabilities(byte[] data)
        {
            SegmentArrayList names = new SegmentArrayList();
            while (data.Length > 0)
            {
                DerCodec reader = new DerCodec(data);
                reader.ReadHeader();
                // Stops at the first element whose tag lacks bit 0x10, which a SEQUENCE tag (0x30)
                // has.
                if ((reader.GetTag() & 16) != 16)
                {
                    break;
                }
                // An element longer than the remaining data ends the loop instead of reading past
                // the end.
                if (reader.GetPosition() + reader.ContentLength > data.Length)
                {
                    break;
                }
                // Splits off the current element, header plus content, and keeps the rest for the
                // next pass.
                byte[] item = new byte[reader.GetPosition() + reader.ContentLength];
                byte[] rest = new byte[data.Length - item.Length];
                Array.Copy(data, 0, item, 0, item.Length);
                Array.Copy(data, item.Length, rest, 0, rest.Length);
                data = rest;
                reader = new DerCodec(item);
                reader.TrimToContent();
                string oid = reader.ReadOidString();
                string name = KeyConverter.OidToFriendlyName(oid);
                bool found = false;
                // Duplicate names are dropped, so two entries for the same algorithm appear once.
                for (int i = 0; i < names.CountItems(); i++)
                {
                    if (object.Equals(names.Get(i), name))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    names.Add(name);
                }
            }
            // Names are joined with a comma and no space, as in "a,b"; no names give an empty
            // string.
            string result = "";
            for (int i = 0; i < names.CountItems(); i++)
            {
                if (i == 0)
                {
                    result = result + names.Get(i);
                }
                else
                {
                    result = result + "," + names.Get(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Data is buffered until the buffer would reach 65536 bytes; then pending and new bytes
        /// are hashed and written together, so 65000 pending plus 1000 new flushes all 66000 and
        /// resets the count to 0.
        /// </summary>
        public void writeContent(byte[] bytes, int offset, int count)
        {
            if (pendingLength + count >= state.Prefix.Length)
            {
                byte[] data = new byte[pendingLength + count];
                Array.Copy(state.Prefix, 0, data, 0, pendingLength);
                Array.Copy(bytes, offset, data, pendingLength, count);
                update(data, 0, data.Length);
                state.Iv.WriteTail(data, 0, data.Length);
                pendingLength = 0;
            }
            else
            {
                // Reached only when pendingLength + count is below 65536, so the copy fits in
                // state.Prefix.
                Array.Copy(bytes, offset, state.Prefix, pendingLength, count);
                pendingLength += count;
            }
        }

        /// <summary>
        /// Looks only at Content-Type headers, taking micalg and boundary from them and stopping
        /// once both are found.
        /// </summary>
        private void parseContentType(string headers, string[] micalgs, string[] boundaries)
        {
            boundaries[0] = "";
            micalgs[0] = "";
            SegmentArrayList list = new SegmentArrayList();
            MimeHeaders.ParseInto(list, headers);
            for (int i = 0; i < list.CountItems(); i++)
            {
                NameValue header = (NameValue)list.GetAt(i);
                if (header.MatchesName("Content-Type"))
                {
                    // A value found in an earlier Content-Type header is kept; later headers only
                    // fill what is still empty.
                    if (!(micalgs[0].Length > 0 && boundaries[0].Length > 0))
                    {
                        string value = header.GetCharsetName();
                        int index = value.IndexOf(';');
                        // Parameters are parsed only when a ';' follows some text.
                        if (index > 0)
                        {
                            SegmentArrayList parameters = HeaderParameter.ParseList(EdiElementNode2.NormalizeDirectory(CertificateCodec.SkipChars(value, index + 1), 84, 65));
                            if (!(micalgs[0].Length > 0))
                            {
                                micalgs[0] = HeaderParameter.FindValue(parameters, "micalg");
                            }
                            if (!(boundaries[0].Length > 0))
                            {
                                boundaries[0] = HeaderParameter.FindValue(parameters, "boundary");
                            }
                        }
                    }
                    if (micalgs[0].Length > 0 && boundaries[0].Length > 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Two nulls count as equal, one null as unequal; otherwise lengths and then bytes must
        /// match, and the loop returns at the first difference.
        /// </summary>
        public static bool areEqual(byte[] first, byte[] second)
        {
            if (first == null && second == null)
            {
                return true;
            }
            if (first == null || second == null)
            {
                return false;
            }
            if (first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Maps the same six digest OIDs used in verifySigner to hash names; any other OID gives
        /// code 220.
        /// </summary>
        private static byte[] computeDigest(byte[] data, string oid)
        {
            string name = "";
            if (oid == "1.2.840.113549.2.5")
            {
                name = "md5";
            }
            else if (oid == "1.3.14.3.2.26")
            {
                name = "sha1";
            }
            else if (oid == "2.16.840.1.101.3.4.2.1")
            {
                name = "sha-256";
            }
            else if (oid == "2.16.840.1.101.3.4.2.2")
            {
                name = "sha-384";
            }
            else if (oid == "2.16.840.1.101.3.4.2.3")
            {
                name = "sha-512";
            }
            else if (oid == "2.16.840.1.101.3.4.2.4")
            {
                name = "sha-224";
            }
            else
            {
                throw new ConnectorException2(220, "Unable to compute message digest.");
            }
            try
            {
                return HashComputer.ComputeHash2(name, data);
            }
            catch (CryptographicException e)
            {
                // Failures while hashing are wrapped in ConnectorException2.
                throw new ConnectorException2(e);
            }
        }

        /// <summary>
        /// Treats the signature as text when each of its first 5000 bytes, or all of them if fewer,
        /// lies between '+' and 'z' or is space, tab, CR or LF, a range that holds the Base64
        /// alphabet.
        /// </summary>
        private static byte[] decodeSignature(byte[] data)
        {
            int limit = 5000;
            if (data.Length < 5000)
            {
                limit = data.Length;
            }
            for (int i = 0; i < limit; i++)
            {
                if (!((data[i] >= 43 || data[i] == 32 || data[i] == 13 || data[i] == 10 || data[i] == 9) && data[i] <= 122))
                {
                    // A single byte outside that range means binary data, which is returned as a
                    // copy.
                    return CertificateCodec.CopyBytes(data);
                }
            }
            return CertificateCodec.DecodeTextBytes(data);
        }

        private void update(byte[] bs)
        {
            update(bs, 0, bs.Length);
        }

        /// <summary>
        /// Feeds the same bytes to every started hash, so callers must pass content in stream
        /// order; any failure gives code 220.
        /// </summary>
        private void update(byte[] bs, int a, int b)
        {
            try
            {
                if (md5 != null)
                {
                    md5.TransformBlock(bs, a, b, bs, 0);
                }
                if (sha1 != null)
                {
                    sha1.TransformBlock(bs, a, b, bs, 0);
                }
                if (state.HashOne != null)
                {
                    state.HashOne.TransformBlock(bs, a, b, bs, 0);
                }
                if (sha384 != null)
                {
                    sha384.TransformBlock(bs, a, b, bs, 0);
                }
                if (state.HashTwo != null)
                {
                    state.HashTwo.TransformBlock(bs, a, b, bs, 0);
                }
                if (state.HashThree != null)
                {
                    state.HashThree.TransformBlock(bs, a, b, bs, 0);
                }
            }
            catch (Exception)
            {
                throw new ConnectorException2(220, "Unable to calculate message digest.");
            }
        }

        /// <summary>
        /// Completes the hash with an empty final block and reads the result; a hash that was never
        /// started gives null.
        /// </summary>
        private byte[] getDigest(HashAlgorithm agm)
        {
            if (agm == null)
            {
                return null;
            }
            try
            {
                byte[] h = new byte[0];
                agm.TransformFinalBlock(h, 0, 0);
            }
            catch (Exception)
            {
                throw new ConnectorException2(220, "Unable to calculate message digest.");
            }
            return BitMath.R(agm);
        }

        /// <summary>
        /// Turns every LF into CRLF, then folds the CR CR LF that this makes from an existing CRLF
        /// back to CRLF, so "a\r\nb\n" becomes "a\r\nb\r\n".
        /// </summary>
        private static byte[] toCrLf(byte[] p1)
        {
            if ((p1 == null) || (p1.Length == 0))
            {
                return p1;
            }
            ByteBuffer bao = new ByteBuffer();
            bao.AssignAll(p1);
            bao.ReplaceAll(ComponentBase.LineFeedBytes, ComponentBase.CrLfBytes);
            byte[] lel = { 13, 13, 10 };
            bao.ReplaceAll(lel, ComponentBase.CrLfBytes);
            return bao.ToArray();
        }
    }
}
#pragma warning restore
