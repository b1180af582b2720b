/*
 * Parses a CMS message from a stream, which may arrive as raw bytes or as base64 text, and reports
 * who each recipient entry names to an error sink. DecryptStream reads the input in 4096-byte
 * chunks. AppendAndDecode feeds each chunk into an incremental ContentInfoParser and keeps any
 * bytes the parser has not consumed yet. Once the parser's enveloped content shows that its
 * recipient list is finished, ProcessRecipients turns each recipient entry into a hex number and a
 * multi-line name. These values go to the sink. All parsing state lives in the shared session: the
 * sink, the parser and the carry-over buffer.
 */
using System;
using System.Collections;
using System.IO;


namespace QuadeRix
{
    //
    // Summary:
    //     RFC 3852
    //     Cryptographic Message Syntax (CMS)
    //
    internal sealed class CmsDecryptor2
    {
        /// <summary>
        /// Target is the sink that receives reports, Context is the incremental parser, and Buffer
        /// holds the bytes the parser has not consumed yet, carried between chunks.
        /// </summary>
        private IoHelper.SessionData session;

        /// <summary>
        /// Maps dotted OID strings to short labels used in the name text; an OID not in this table
        /// is printed as its dotted string.
        /// </summary>
        protected internal Hashtable OidNames;

        internal CmsDecryptor2(IFileErrorSink sink)
        {
            // Buffer starts empty, so the first decode call sees only the first chunk read.
            this.session = new IoHelper.SessionData();
            this.session.Target = null;
            this.session.Context = null;
            this.session.Buffer = new byte[0];
            OidNames = new Hashtable();
            this.session.Target = sink;
            this.session.Context = new ContentInfoParser();

            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"1.2.840.113549.1.9.1", (object)"E");
            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"2.5.4.3", (object)"CN");
            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"2.5.4.6", (object)"C");
            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"2.5.4.7", (object)"L");
            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"2.5.4.8", (object)"S");
            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"2.5.4.9", (object)"STREET");
            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"2.5.4.10", (object)"O");
            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"2.5.4.11", (object)"OU");
            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"2.5.4.12", (object)"T");
            NetworkHelper.SetDictionaryValue((IDictionary)this.OidNames, (object)"2.5.4.17", (object)"PostalCode");
        }

        /// <summary>
        /// Reading stops at the end of input or as soon as the recipient list is complete, so any
        /// bytes after that point are never read.
        /// </summary>
        public void DecryptStream(string name, StreamWrapper input)
        {
            object obj = null;
            bool flag = true;
            int num2 = 0;
            byte[] array2 = new byte[4096];
            try
            {
                while ((num2 = input.Read(array2)) > 0)
                {
                    if (flag)
                    {
                        // Only the first chunk is tested; if it looks like text, the same
                        // Base64Decoder instance decodes every later chunk, so a base64 group
                        // split across chunks can still be joined.
                        if (SmimeReader.IsTextContent(array2, 0, num2))
                        {
                            obj = new Base64Decoder();
                        }
                        flag = false;
                    }
                    byte[] data = array2;
                    int length = num2;
                    if (obj != null)
                    {
                        data = (obj as Base64Decoder).Decode(array2, 0, num2);
                        length = data.Length;
                    }
                    AppendAndDecode(data, 0, length);
                    // Recipients are processed only when the parsed content is an
                    // EncryptedDataCodec whose list reports finished.
                    if (this.session.Context.ContentHandler.inner is EncryptedDataCodec && ((EncryptedDataCodec)this.session.Context.ContentHandler.inner).EncryptedAttributes.finished)
                    {
                        ProcessRecipients();
                        break;
                    }
                }
            }
            catch (IOException ex)
            {
                throw new ConnectionException(ex);
            }
        }

        private void ProcessRecipients()
        {
            try
            {
                EncryptedDataCodec envelope = (EncryptedDataCodec)this.session.Context.ContentHandler.inner;
                // Only one content type OID is accepted; any other ends in exception 193, which
                // the catch below rewraps.
                if (TextHelper2.Matches<string, string>(envelope.PrivateKeyInfo.R.b, "1.2.840.113549.1.7.1", 634, 589))
                {
                    if (envelope.EncryptedAttributes.GetChildCount() == 0)
                    {
                        throw new ConnectionException(192, "No RecipientInfos specified!");
                    }
                    for (int i = 0; i < envelope.EncryptedAttributes.GetChildCount(); i++)
                    {
                        byte[] array = ((SignedInfoCodec)envelope.EncryptedAttributes.GetChild(i)).SignedAlgorithm.l.i;
                        // The bytes are read as a positive big integer and written in hex. For
                        // example, bytes 01 23 give "123". That text has odd length, so "0" is
                        // joined to it, giving an even number of hex digits.
                        string asString = EnumParser.TrimText<string>(new BigNumber(1, array).ToString(16), 680, 673);
                        asString = EncodeStream.GetStringLength<string>(asString, 592, 615) % 2 == 1 ? PathAndCryptoSupport.JoinPaths<string, string>("0", asString, 629, 594) : asString;
                        // Each item in this list is a sequence of attributes, and each attribute
                        // contributes one "NAME=value" entry.
                        ElementList aI = (ElementList)((SignedInfoCodec)envelope.EncryptedAttributes.GetChild(i)).SignedAlgorithm.I.q.k;
                        string text = "";
                        for (int j = 0; j < aI.GetCount(); j++)
                        {
                            RdnSequenceCodec rdn = (RdnSequenceCodec)aI.GetItem(j);
                            ElementList attributes = (ElementList)rdn.k;
                            for (int o = 0; o < attributes.GetCount(); o++)
                            {
                                AlgorithmEnvelopeCodec attribute = (AlgorithmEnvelopeCodec)attributes.GetItem(o);
                                string oidName = (string)attribute.IdentifierCodec.b;
                                string text2 = "";
                                // Content tagged 30 is decoded as UTF-16BE; every other tag uses
                                // the default byte-to-text decoding.
                                if (attribute.ContentCodec.q == 30)
                                {
                                    text2 = EncodingHelper.DecodeWithCharset(attribute.ContentCodec.i, "UTF-16BE");
                                }
                                else
                                {
                                    text2 = EncodingHelper.DecodeBytesToText(attribute.ContentCodec.i);
                                }
                                if (NetworkHelper.GetDictionaryValue((IDictionary)this.OidNames, (object)oidName) != null)
                                {
                                    oidName = (string)NetworkHelper.GetDictionaryValue((IDictionary)this.OidNames, (object)oidName);
                                }
                                // The separator "\r\n" is joined only when text is already
                                // non-empty, so the first entry has no leading line break.
                                text = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(oidName, "=", text2, (EncodeStream.GetStringLength<string>(text, 707, 756) <= 0) ? text : PathAndCryptoSupport.JoinPaths<string, string>("\r\n", text, 587, 620), 'ʶ', 658);
                            }
                        }
                        this.session.Target.ReportMessage(text, asString, envelope.PrivateKeyInfo.G.i.b);
                    }
                    return;
                }
                throw new ConnectionException(193, "Unrecognized encrypted content type.");
            }
            catch (Exception ex)
            {
                // Every failure, including the ConnectionExceptions thrown above, reaches callers
                // as a FetchException with code 192 and the inner message text.
                throw new FetchException(192, string.Concat("Unable to decrypt message: ", ConnectionException.GetExceptionText(ex)));
            }
        }

        /// <summary>
        /// Joins the leftover bytes with the new data and lets the parser consume what it can; the
        /// rest is kept. For example, 10 leftover bytes plus 4096 new ones, with 4000 consumed,
        /// leaves 106 in Buffer. The result is the consumed count.
        /// </summary>
        private int AppendAndDecode(byte[] data, int offset, int count)
        {
            byte[] array = new byte[this.session.Buffer.Length + count];
            UtilityHelpers.CopyArray(this.session.Buffer, 0, array, 0, this.session.Buffer.Length);
            UtilityHelpers.CopyArray(data, offset, array, this.session.Buffer.Length, count);
            int num = this.session.Context.Decode(array, 0);
            this.session.Buffer = new byte[array.Length - num];
            UtilityHelpers.CopyArray(array, num, this.session.Buffer, 0, array.Length - num);
            return num;
        }

        /// <summary>
        /// Returns the running common language runtime version; the two arguments do not affect the
        /// result.
        /// </summary>
        internal static System.Version GetEnvironmentVersion(int key1, int key2)
        {
            return System.Environment.Version;
        }
    }
}
