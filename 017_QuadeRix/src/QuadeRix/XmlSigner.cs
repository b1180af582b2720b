/*
 * Signs XML and verifies XML signatures, using base.Context as a SignatureBuilder that holds the
 * references, methods and values. SignXml runs DigestReferences, PrepareKeyInfo and WriteSignature
 * in that order. VerifySignatures runs LocateSignatures and then, for each signature found,
 * VerifySignature, which parses it, calls VerifyReferences and ends with VerifySignatureValue.
 * SignXml sets state.count to 2, VerifySignatures sets it to 1, and both set it back to 0 when
 * they finish. state.keyInfo and state.owner carry the text and certificate given to the writer,
 * and signatureBuffer holds the HMAC shared secret.
 */
using MelmeTro;
using System;
using System.Data;
using System.Xml;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.Security;

namespace QuadeRix
{
internal sealed class XmlSigner : TransformBase
{
    /// <summary>
    /// These values match the literals used in the code: state.count takes 0, 1 and 2, and the
    /// algorithm variable in VerifySignatureValue takes -1, 0, 1 and 2.
    /// </summary>
    private const int ModeNone = 0;
    private const int ModeVerify = 1;
    private const int ModeSign = 2;
    private const int AlgorithmUnknown = -1;
    private const int AlgorithmRsa = 0;
    private const int AlgorithmDsa = 1;
    private const int AlgorithmHmac = 2;

    private ByteBuffer signatureBuffer;
    private ElementList elements;
    private CipherDecryptorBase.DecryptState state;

    /// <summary>
    /// Members are allocated before ResetParser, which clears and reuses them; a
    /// ConnectionException from ResetParser is caught so construction still completes.
    /// </summary>
    public XmlSigner(object owner, object context) : base(owner, context)
    {
        state = new CipherDecryptorBase.DecryptState();
        base.Context = new SignatureBuilder();
        Entries = new StringList();
        TextBuffer2 keyInfoText = new TextBuffer2();
        state.keyInfo = keyInfoText;
        signatureBuffer = new ByteBuffer();
        elements = new ElementList();
        OutputWriter = null;

        // Without an IStreamFlusher owner, OutputWriter stays null and OnResult, Parse,
        // WriteLogMessage and ReportProgress do nothing.
        bool notWriter = !(owner is IStreamFlusher);
        if (!notWriter)
        {
            OutputWriter = (IStreamFlusher) owner;
        }

        try
        {
            this.ResetParser();
        }
        catch (ConnectionException)
        {
        }

        base.Verbose = false;
    }

    public ElementList LoadInput()
    {
        object list = base.Context.References;
        return list as ElementList;
    }

    /// <summary>
    /// Options is the certificate whose key VerifySignatureValue uses for RSA and DSA.
    /// </summary>
    public CertificateRecord GetProgress()
    {
        return Options;
    }

    public void SetKeyInfo(CertificateRecord value)
    {
        Options = value;
    }

    public CertificateRecord GetCertificateKeyInfo()
    {
        IListReader owner = state.owner;
        return (CertificateRecord) owner;
    }

    /// <summary>
    /// state.owner is the certificate that ApplyCertificateKeyInfo writes into KeyInfo and that
    /// WriteSignature passes to the writer.
    /// </summary>
    public void SetCertificateKeyInfo(CertificateRecord value)
    {
        state.owner = value;
    }

    public ElementList GetPreserveWhitespace2()
    {
        return elements;
    }

    public byte[] GetSignatureValue()
    {
        return signatureBuffer.GetBytes();
    }

    /// <summary>
    /// For each recognised name, a get returns the current value, and a set stores option.GetString
    /// or option.GetInt and returns an empty string. SignatureID, SignatureXML, KeyInfoXML, KeyName
    /// and SignatureRelationship work both ways. SignerCertCount and SignerCertEncoded answer only
    /// gets, so a set on them, like any unrecognised name, goes to the base class.
    /// </summary>
    protected internal override string ApplyConfigProperty(OptionSet option)
    {
        int index;

        bool notMatched = !option.NameEquals("SignatureID");
        string result;
        if (!notMatched)
        {
            notMatched = !option.IsGet();
            if (!notMatched)
            {
                result = this.IsBuffering();
                return result;
            }
            SetCulture(option.GetString());
            return "";
        }

        notMatched = !option.NameEquals("SignatureXML");
        if (!notMatched)
        {
            notMatched = !option.IsGet();
            if (!notMatched)
            {
                result = this.GetSignedInfoXml();
                return result;
            }
            SetTertiaryBuffer(option.GetString());
            return "";
        }

        notMatched = !option.NameEquals("KeyInfoXML");
        if (!notMatched)
        {
            notMatched = !option.IsGet();
            if (!notMatched)
            {
                result = base.Context.Writer.PendingContent.GetValue();
                return result;
            }
            base.Context.Writer.PendingContent.SetValue(option.GetString());
            return "";
        }

        notMatched = !option.NameEquals("KeyName");
        if (!notMatched)
        {
            notMatched = !option.IsGet();
            if (!notMatched)
            {
                result = base.Context.Writer.KeyName.GetValue();
                return result;
            }
            base.Context.Writer.KeyName.SetValue(option.GetString());
            return "";
        }

        notMatched = !option.NameEquals("SignatureRelationship");
        if (!notMatched)
        {
            notMatched = !option.IsGet();
            if (!notMatched)
            {
                // SignatureRelationship is kept in Count, which WriteSignature passes to the
                // writer.
                result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) Count, 801, 812) as string;
                return result;
            }
            Count = option.GetInt();
            return "";
        }

        notMatched = !option.NameEquals("SignerCertCount");
        if (!notMatched && option.IsGet())
        {
            return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) base.Context.Writer.Certificates.GetCount(), 147, 158) as string;
        }

        notMatched = !option.NameEquals("SignerCertEncoded");
        if (!notMatched && option.IsGet())
        {
            index = option.GetIndex();
            notMatched = index >= 0 && index < base.Context.Writer.Certificates.GetCount();
            if (!notMatched)
            {
                return "";
            }
            return base.Context.Writer.Certificates.GetItem(index);
        }

        return base.ApplyConfigProperty(option);
    }

    public override void OnResult(int code, string message)
    {
        bool noWriter = OutputWriter == null;
        if (!noWriter)
        {
            OutputWriter.OnResult(code, message);
        }
    }

    public void Parse(string signatureId, bool flag)
    {
        bool noWriter = OutputWriter == null;
        if (!noWriter)
        {
            OutputWriter.OnSignatureInfo(signatureId, flag);
        }
    }

    public override void WriteLogMessage(string message)
    {
        bool noWriter = OutputWriter == null;
        if (!noWriter)
        {
            OutputWriter.OnLog(message);
        }
    }

    public override void ReportProgress(long position, int index, int total, bool[] flags)
    {
        bool noWriter = OutputWriter == null;
        if (!noWriter)
        {
            OutputWriter.OnProgress(position, index, total, flags);
        }
    }

    public int PeekElement()
    {
        int result = ((SessionBase)this).AddSignedElementId(base.Context.CanonicalizationMethod.GetValue());
        return result;
    }

    public string GetElementText()
    {
        return base.Context.SignatureMethod.GetValue();
    }

    public string IsBuffering()
    {
        return base.Context.SignatureId.GetValue();
    }

    public string GetSignedInfoXml()
    {
        return base.Context.SignatureXml.GetValue();
    }

    public string GetSignatureText()
    {
        return state.keyInfo.GetValue();
    }

    /// <summary>
    /// Turns the index into a canonicalization name in outputBuffer with AppendC14nNameForIndex,
    /// then stores that text as the canonicalization method.
    /// </summary>
    public void SetProgressIndex(int value)
    {
        AppendC14nNameForIndex(value, outputBuffer);
        base.Context.CanonicalizationMethod.SetValue(outputBuffer.GetValue());
    }

    public void SetSignatureMethodUri(string value)
    {
        base.Context.SignatureMethod.SetValue(value);
    }

    public void SetCulture(string value)
    {
        base.Context.SignatureId.SetValue(value);
    }

    public void SetTertiaryBuffer(string value)
    {
        base.Context.SignatureXml.SetValue(value);
    }

    public void SetSignatureBuffer(string value)
    {
        signatureBuffer.SetText(value);
    }

    public void TryDeleteFile(string value)
    {
        state.keyInfo.SetValue(value);
    }

    public void SetSignatureBytes(byte[] value)
    {
        signatureBuffer.SetBytes(value);
    }

    /// <summary>
    /// The base state is reset first. Any null member is then recreated so the clears below have an
    /// object to work on, Count goes back to 0 and the key info text goes back to "/".
    /// </summary>
    public override void ResetParser()
    {
        base.ResetParser();
        int mode = 1;
        state.count = mode;
        Count = 0;

        bool exists = !(base.Context == null);
        if (!exists)
        {
            base.Context = new SignatureBuilder();
        }

        exists = !(Entries == null);
        if (!exists)
        {
            Entries = new StringList();
        }

        exists = !(signatureBuffer == null);
        if (!exists)
        {
            signatureBuffer = new ByteBuffer();
        }

        exists = !(state.keyInfo == null);
        if (!exists)
        {
            TextBuffer2 keyInfoText = new TextBuffer2();
            state.keyInfo = keyInfoText;
        }

        Entries.Clear();
        signatureBuffer.Clear();
        SetMode(2);
        // The context is finalized and pointed at the current target.
        base.Context.FinalizeParser();
        base.Context.SetTarget(GetTarget());
        state.keyInfo.SetValue("/");
    }

    public void SignXml()
    {
        int mode = 2;
        state.count = mode;
        AppendXPath("Starting to sign XML.");
        bool added = false;
        try
        {
            // When the caller set no references, one default SignedInfoBuilder is added and added
            // records this, so the finally block clears the list again.
            added = base.Context.References.GetCount() == 0;
            bool skip = !added;
            if (!skip)
            {
                SignedInfoBuilder builder = new SignedInfoBuilder();
                SessionHandler.CollectState<ArrayList, object>(base.Context.References, builder, 992, 901);
            }

            // Input is read into the element buffer only when an input target exists or
            // ReadFromProgressEvent is set.
            skip = inputTarget == null && !ReadFromProgressEvent;
            if (!skip)
            {
                TextBuffer2 text = new TextBuffer2();
                ReadTemporaryText(text);
                SetElementBuffer(text.GetValue());
            }

            // Progress runs from 0 to 100 across three steps in a fixed order: digests first, then
            // key info and signature XML, then writing.
            ResetRangeWide(0, 100, 0, 0);
            this.DigestReferences();
            this.PrepareKeyInfo();
            this.WriteSignature();
            ResetRangeWide(0, 100, 100, 0);
        }
        finally
        {
            // Runs on success and on exception: it logs, sets state.count back to 0, removes a
            // default reference added above, calls base.TryDeleteFile with base.GetElementText and
            // clears the element buffer.
            AppendXPath("Finished signing XML.");

            int idle = 0;
            state.count = idle;
            bool notAdded = !added;
            if (!notAdded)
            {
                ListClearer.ClearList<ArrayList>(base.Context.References, '\u0082', 'Ñ');
            }
            base.TryDeleteFile(base.GetElementText());
            SetElementBuffer("");
        }
    }

    public void VerifySignatures()
    {
        int mode = 1;
        state.count = mode;
        AppendXPath("Starting to verify signature(s).");
        base.LoadInput();
        try
        {
            bool skip = inputTarget == null && !ReadFromProgressEvent;
            if (!skip)
            {
                TextBuffer2 text = new TextBuffer2();
                ReadTemporaryText(text);
                SetElementBuffer(text.GetValue());
            }

            ResetRangeWide(0, 100, 0, 0);
            this.LocateSignatures();

            // The signatures share the 50 to 95 band evenly, using integer division; with 3
            // entries they get 50-65, 65-80 and 80-95, and with 2 entries 50-72 and 72-95.
            ResetRangeWide(50, 95, 0, 0);
            for (int index = 0; index < this.Entries.GetCount(); ++index)
            {
                int rangeStart = 50 + 45 * index / this.Entries.GetCount();
                int rangeEnd = 50 + 45 * (index + 1) / this.Entries.GetCount();
                AppendXPath(FormatIntegerArg("Verifying signature {0}:", index));
                this.SetRangeStart(rangeStart);
                this.SetRangeEnd(rangeEnd);
                this.VerifySignature(this.Entries.GetItem(index));
            }

            ResetRangeWide(50, 95, 100, 0);
            ResetRangeWide(0, 100, 100, 0);
        }
        finally
        {
            AppendXPath("Finished verify signature(s).");

            int idle = 0;
            state.count = idle;
            base.TryDeleteFile(base.GetElementText());
            SetElementBuffer("");
        }
    }

    /// <summary>
    /// Collects the signature elements of the target into Entries; an empty result throws
    /// StatusCode606, so the loop in VerifySignatures never divides by a zero count.
    /// </summary>
    private void LocateSignatures()
    {
        SignatureFinder finder = new SignatureFinder();
        NotifyLevel(5);
        NotifyCode(45);
        finder.SetTarget(GetTarget());
        finder.CopyFrom(this);
        finder.FindSignatureElements(this.Entries);
        bool found = this.Entries.GetCount() != 0;
        if (!found)
        {
            throw new ConnectionException(XmlCryptoAlgorithms.StatusCode606, "Cannot find a valid signature in the XML document.");
        }
    }

    /// <summary>
    /// first and second are the current progress range. ProcessSignature fills a new
    /// CertificateRecord, which replaces Options only when CertificateParsed is set; otherwise
    /// Options, or the empty record created here, stays in use as the key.
    /// </summary>
    private void VerifySignature(string signatureXml)
    {
        int first = this.GetFirstCount();
        int second = GetSecondCount();
        CertificateRecord certificate;

        bool exists = !(Options == null);
        if (!exists)
        {
            Options = new CertificateRecord();
        }

        certificate = new CertificateRecord();
        base.Context.ResetState(true);
        ReadFile("");
        base.Context.SignatureXml.SetValue(signatureXml);
        ResetRange(10, 0);

        base.Context.ProcessSignature(this, certificate);

        ResetRange(30, 0);

        exists = !base.Context.Writer.CertificateParsed;
        if (!exists)
        {
            Options = certificate;
        }

        SetDefaultNamespace("Firing SignatureInfo event.");
        Parse(IsBuffering(), base.Context.Writer.CertificateParsed);
        SetDefaultNamespace("SignatureInfo event has returned. The current references are:");
        base.Context.ReportReferences();
        // During the reference checks, progress is narrowed to 35% and 65% of the range; for first
        // 50 and second 65, that is 55 and 59. The full range is restored afterwards.
        NotifyLevel(first + (second - first) * 35 / 100);
        NotifyCode(first + (second - first) * 65 / 100);

        this.VerifyReferences();
        NotifyLevel(first);
        NotifyCode(second);

        this.VerifySignatureValue();
    }

    /// <summary>
    /// DigestVerifier.VerifyDigests checks the context's references using the current whitespace
    /// and line-ending settings.
    /// </summary>
    private void VerifyReferences()
    {
        AppendXPath("Verifying digest value for all references.");
        DigestVerifier processor = new DigestVerifier();
        processor.SetTarget(GetTarget());
        processor.CopyFrom(this);
        processor.VerifyDigests(base.Context, base.GetPreserveWhitespace2(), GetNormalizeLineEndings());
        AppendXPath("Finished verifying digest value for all references.");
    }

    /// <summary>
    /// Canonicalizes the stored SignatureXml with the context's canonicalization method, scoped to
    /// SignedInfo, and checks SignatureValue against those bytes.
    /// </summary>
    private void VerifySignatureValue()
    {
        AppendXPath("Starting to verify signature value.");
        // Prepare for verifying signature value.
        RsaCryptoProcessor rsaVerifier = new RsaCryptoProcessor(null, new object());
        DsaSigner dsaVerifier = new DsaSigner(null, new object());
        SecureHashProcessor hmac = new SecureHashProcessor(null, new object());

        TextBuffer2 signedInfo = new TextBuffer2();
        int algorithm = -1;
        ResetRange(70, 0);

        TransformPipe pipe = new TransformPipe();
        pipe.SetTarget(GetTarget());
        pipe.AddTransform(base.Context.CanonicalizationMethod.GetValue(), "SignedInfo", base.GetPreserveWhitespace2(), GetNormalizeLineEndings(), "");

        bool isFirst = true;
        pipe.SetFirstInput(base.Context.SignatureXml.GetValue(), isFirst);
        signedInfo.SetValue(pipe.GetOutput());
        // Now, we can verify the signature.

        byte[] signedInfoBytes;
        byte[] signatureBytes;
        // The signature method is matched with ContainsText in this order: RSA-SHA256 (hash id 2),
        // RSA-SHA1 (hash id 0), DSA-SHA1, HMAC-SHA1. Any other method throws StatusCode602 naming
        // that method.
        bool notMatched = !ContainsText(base.Context.SignatureMethod.GetValue(), XmlCryptoAlgorithms.RsaSha256Name);

        if (!notMatched)
        {
            rsaVerifier.SetHashAlgorithmId(2);
            algorithm = 0;
        }
        else
        {
            notMatched = !ContainsText(base.Context.SignatureMethod.GetValue(), XmlCryptoAlgorithms.RsaSha1Name);
            if (!notMatched)
            {
                rsaVerifier.SetHashAlgorithmId(0);
                algorithm = 0;
            }
            else
            {
                notMatched = !ContainsText(base.Context.SignatureMethod.GetValue(), XmlCryptoAlgorithms.DsaSha1Name);
                if (!notMatched)
                {
                    dsaVerifier.IntToString(0);
                    algorithm = 1;
                }
                else
                {
                    notMatched = !ContainsText(base.Context.SignatureMethod.GetValue(), XmlCryptoAlgorithms.HmacSha1Name);
                    if (!notMatched)
                    {
                        algorithm = 2;
                    }
                    else
                    {
                        throw new ConnectionException(XmlCryptoAlgorithms.StatusCode602, FormatWithOneArg("Signature algorithm '{0}' is not supported.", base.Context.SignatureMethod.GetValue()));
                    }
                }
            }
        }

        signedInfoBytes = EncodingHelper.EncodeAsciiText(signedInfo.GetValue());
        // SignatureValue is base64 text; the decoded bytes feed the RSA and DSA checks, while the
        // HMAC path compares text.
        signatureBytes = EncodingHelper.DecodeBase64ToBytes(base.Context.SignatureValue.GetValue());

        // RSA and DSA need a key in Options; if HasContent returns false, error 611 is thrown.
        bool isHmac = algorithm != 0 && algorithm != 1;
        if (!isHmac)
        {
            bool hasKey = HasContent(Options);
            if (!hasKey)
            {
                throw new ConnectionException(611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");
            }
        }

        bool verified;
        if (algorithm == 0)
        {
            rsaVerifier.SetSignerCertificate(Options);
            rsaVerifier.SetSignature(signatureBytes);
            rsaVerifier.SetData(signedInfoBytes);

            verified = rsaVerifier.Verify();
            if (!verified)
            {
                throw new ConnectionException(604, "Failed to verify signature using SignerCert.");
            }
        }
        else if (algorithm == 1)
        {
            dsaVerifier.SetSignerCertificate(Options);
            dsaVerifier.SetSignature(signatureBytes);
            dsaVerifier.SetInputData(signedInfoBytes);

            verified = dsaVerifier.Verify();
            if (!verified)
            {
                throw new ConnectionException(604, "Failed to verify signature using SignerCert.");
            }
        }
        else
        {
            // The HMAC path rejects an empty signatureBuffer with error 604. Otherwise it computes
            // a value from the SignedInfo bytes and signatureBuffer, converts it to text and
            // compares that text with SignatureValue.
            TextBuffer2 computed = new TextBuffer2();
            hmac.SetReady(false);
            hmac.SetAlgorithm(11);
            hmac.SetKey(signedInfoBytes);
            bool hasSecret = signatureBuffer.GetLength() > 0;
            if (!hasSecret)
            {
                throw new ConnectionException(604, "Failed to verify signature: no shared secret is set.");
            }
            hmac.SetInput(signatureBuffer.GetBytes());

            hmac.GetSigningCertificate();
            computed.SetValue(EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(hmac.FinishHash(), false)));
            verified = computed.IsEqualTo(base.Context.SignatureValue.GetValue());
            if (!verified)
            {
                throw new ConnectionException(604, "Failed to verify signature.");
            }
        }

        AppendXPath("Finished verifying signature value.");
        ResetRange(90, 0);
    }

    /// <summary>
    /// Computes digests for the context's references, the signing counterpart of VerifyReferences,
    /// with NotifyLevel 5 and NotifyCode 45.
    /// </summary>
    private void DigestReferences()
    {
        DigestVerifier processor = new DigestVerifier();
        NotifyLevel(5);
        NotifyCode(45);
        processor.SetTarget(GetTarget());
        processor.CopyFrom(this);
        processor.ComputeDigests(base.Context, base.GetPreserveWhitespace2(), GetNormalizeLineEndings());
    }

    /// <summary>
    /// Runs inside the 50 to 70 progress band: it copies the certificate into KeyInfo first,
    /// because BuildSignatureXml comes after it.
    /// </summary>
    private void PrepareKeyInfo()
    {
        ResetRangeWide(50, 70, 0, 0);
        this.ApplyCertificateKeyInfo();
        base.Context.BuildSignatureXml();
        ResetRangeWide(50, 70, 100, 0);
    }

    /// <summary>
    /// If state.owner holds no certificate, nothing is set. Otherwise its XML, with
    /// SessionBase.NewLine removed, goes to X509Data when it contains "&lt;X509Data&gt;" and to
    /// KeyValue otherwise.
    /// </summary>
    private void ApplyCertificateKeyInfo()
    {
        if (state.owner != null)
        {
            TextBuffer2 keyInfoXml = new TextBuffer2();
            keyInfoXml.SetFromBytes(((CertificateRecord) state.owner).BuildXmlBytes(false));
            keyInfoXml.Replace(SessionBase.NewLine, "");
            bool notX509 = !keyInfoXml.Contains("<X509Data>");
            if (!notX509)
            {
                base.Context.Writer.X509Data.SetValue(keyInfoXml.GetValue());
            }
            else
            {
                base.Context.Writer.KeyValue.SetValue(keyInfoXml.GetValue());
            }
        }
    }

    private void WriteSignature()
    {
        AddressResolver3 writer = new AddressResolver3();
        NotifyLevel(75);
        NotifyCode(95);

        // SetIsInitialized(true) is called before the writer copies this object's settings; the
        // writer then receives the key info text, Count, the certificate in state.owner and
        // signatureBuffer.
        SetIsInitialized(true);
        writer.SetTarget(GetTarget());
        writer.CopyFrom(this);
        writer.AppendSignature(this, state.keyInfo.GetValue(), Count, base.GetPreserveWhitespace2(), GetNormalizeLineEndings(), base.Context, state.owner, signatureBuffer);
    }
}

}
