/*
 * Loads a PKCS#12 key store, either from a byte array or from a file whose path is passed as
 * bytes. It decrypts the store's password-protected containers and keeps certificates and private
 * keys in two separate lists. OpenStore must run first: it saves the password, which every later
 * key decryption reuses, and it fills the inherited entries with certificates and collection with
 * keys that are still encrypted. A key is decrypted only when it is asked for, which also sets the
 * shared alg field to that key's algorithm OID. ImportGenerated builds a new PKCS#12 blob and
 * either writes it to the original file path or keeps it in memory.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Timers;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace QuadeRix{
internal sealed class CertificateStore4 : KeyStore
{
    /// <summary>
    /// OID of the algorithm in the most recently decrypted private key. ExportPrivateKey,
    /// GetPosition and GetPrivateKey overwrite it, and ExportPrivateKeyPem reads it right after
    /// calling ExportPrivateKey.
    /// </summary>
    private string alg;
    /// <summary>
    /// Private keys found in the store, as StoreEntry items whose key is still encrypted;
    /// certificates go to the inherited entries list instead.
    /// </summary>
    private ElementList collection;

    protected internal CertificateStore4() : base()
    {
        alg = "";
        collection = new ElementList();
    }


    /// <summary>
    /// When type is 2, data holds a file path as text and the file's bytes are parsed; otherwise
    /// data is the PKCS#12 blob itself. Password, raw data and type are saved before anything else,
    /// so ImportGenerated can later reach the same path or buffer even when parsing is skipped.
    /// </summary>
    public override void OpenStore(int type, byte[] data, string password)
    {
        this.comment = password;
        this.cachedData = EncodingHelper.CopyBytes(data);
        this.keyFormat = type;

        if (type == 2)
        {
            FileWrapper portFile = new FileWrapper(EncodingHelper.DecodeBytesToText(data));
            // A missing file is not an error: the store simply stays empty.
            if (!portFile.Exists())
            {
                return;
            }

            ByteBuffer5 codestream = new ByteBuffer5();
            // Bytes are read in MaxBufferSize chunks and appended until Read returns 0, so a file
            // of any length is gathered whole before parsing.
            byte[] chunk = new byte[MaxBufferSize];
            int read = 0;

            try
            {
                FileReadStream buffcodestream = new FileReadStream(portFile);

                while ((read = buffcodestream.Read(chunk)) > 0)
                {
                    codestream.AppendRange(chunk, 0, read);
                }

                buffcodestream.Flush();
            }
            catch (Exception)
            {
                // Any read failure is reported as a ConnectionException with the read-error code
                // and the file name.
                throw new ConnectionException(SessionBase.CodeReadError, "Could not read file (" + portFile.GetName() + ").");
            }

            // From here data holds the file contents, not the path; cachedData still keeps the
            // path for ImportGenerated.
            data = codestream.ToArray();
        }
        else if (data.Length == 0)
        {
            // An empty in-memory blob also leaves the store empty without parsing.
            return;
        }

        try
        {
            ParsePFX(data);
        }
        catch (ConnectionException ex)
        {
            throw new ConnectionException(ex, "Cannot open cerificate store: Invalid format or the specified password is not correct.");
        }
    }


    /// <summary>
    /// The outer structure must hold plain data, which is decoded as a sequence of content infos;
    /// if it holds anything else, the sequence stays empty and nothing is loaded. Each plain-data
    /// item goes straight to Find. Each encrypted item is first decrypted with the algorithm OID
    /// and parameters stored in it, then passed to Find. Items of any other kind are skipped.
    /// </summary>
    private void ParsePFX(byte[] data)
    {
        AuthenticatedSafe PFX = new AuthenticatedSafe();
        PFX.DecodeExact(data);

        ContentInfoSequence certcol = new ContentInfoSequence();
        if (PFX.ContentInfos.ContentHandler.inner is DataContentParser)
        {
            certcol.DecodeExact(((DataContentParser)PFX.ContentInfos.ContentHandler.inner).content);
        }

        int i = 0;
        while (i < certcol.GetChildCount())
        {
            ContentInfoParser itemx = (ContentInfoParser)certcol.GetChild(i);

            if (itemx.ContentHandler.inner is DataContentParser)
            {
                Find(((DataContentParser)itemx.ContentHandler.inner).content);
            }
            else if (itemx.ContentHandler.inner is VersionedSet)
            {
                VersionedSet encrypted = (VersionedSet)itemx.ContentHandler.inner;
                // The encrypted item's body carries both the algorithm OID and its parameters, and
                // DecryptData needs both to derive the key.
                string oid = encrypted.Body.G.i.b;
                BerElement algoParams = (BerElement)encrypted.Body.G.k;
                byte[] decrypted = DecryptData(encrypted.Body.d.content, oid, algoParams);
                Find(decrypted);
            }
            i++;
        }
    }


    /// <summary>
    /// Sorts each safe bag by the type of its value. A certificate bag whose certificate-type OID
    /// matches becomes a CertificateInfo in entries. A bag of the DerivedPairSequenceCodec kind
    /// becomes a StoreEntry in collection, with its key left encrypted. Bags of other types, and
    /// certificate bags with another type OID, are ignored.
    /// </summary>
    private void Find(byte[] data)
    {
        SafeContentsSequence PFX = new SafeContentsSequence();
        PFX.DecodeExact(data);

        for (int i=0; i < PFX.GetChildCount(); i++)
        {
            SafeBag item = (SafeBag)PFX.GetChild(i);

            if (item.BagValue.inner is DigestAlgorithmCodec)
            {
                DigestAlgorithmCodec certBag = (DigestAlgorithmCodec)item.BagValue.inner;
                if (certBag.AlgorithmCodec.b == "1.2.840.113549.1.9.22.1")
                {
                    CertificateChoice cert = new CertificateChoice();
                    cert.DecodeExact(((OptionalParameterCodec)certBag.ParametersCodec.inner).content);
                    CertificateInfo item1 = new CertificateInfo();
                    // Name here and Alias on a key entry are read from the same attribute, which
                    // is how ExportCertificates pairs a certificate with its private key.
                    item1.Name = ReadNameValue(item.Attributes.k, "1.2.840.113549.1.9.21");
                    item1.Label = ReadNameValue(item.Attributes.k, "1.2.840.113549.1.9.20");
                    item1.Certificate = cert;
                    this.entries.Add(item1);
                }
            }
            else if (item.BagValue.inner is DerivedPairSequenceCodec)
            {
                StoreEntry item2 = new StoreEntry();
                item2.Alias = ReadNameValue(item.Attributes.k, "1.2.840.113549.1.9.21");
                item2.FriendlyName = ReadNameValue(item.Attributes.k, "1.2.840.113549.1.9.20");
                item2.PrivateKey = (DerivedPairSequenceCodec)item.BagValue.inner;
                this.collection.Add(item2);
            }
        }
    }


    /// <summary>
    /// Returns the value of the first attribute with the given id whose value has the expected tag,
    /// or an empty string when none qualifies. An id match with a different tag is skipped and the
    /// search continues. Only the two attribute ids used by Find are understood.
    /// </summary>
    private string ReadNameValue(ElementList attrs, string attrId)
    {
        for (int i = 0; i < attrs.GetCount(); i++)
        {
            Pkcs12Attribute item = (Pkcs12Attribute)attrs.GetItem(i);
            if (item.h.b == attrId)
            {
                BerElement value = (BerElement)item.j.GetChild(0);
                byte[] bytes = value.content;

                if (attrId == "1.2.840.113549.1.9.21" && value.tag == 4)
                {
                    // The octet string is passed whole to ReadBigEndianInt, and the resulting
                    // number is returned as decimal text.
                    return "" + EncodingHelper.ReadBigEndianInt(bytes, 0, bytes.Length);
                }
                else if (attrId == "1.2.840.113549.1.9.20" && value.tag == 30)
                {
                    // Tag 30 is an ASN.1 BMPString, so the bytes are decoded as UTF-16 big-endian.
                    string name = EncodingHelper.DecodeWithCharset(bytes, "UTF-16BE");

                    // Trailing NUL characters are stripped, so a stored "key\0" becomes "key", and
                    // an all-NUL name ends up as an empty string.
                    while (name.Length > 0 && ((char)name[name.Length - 1]) == 0x00)
                    {
                        name = name.Substring(0, name.Length - 1);
                    }
                    return name;
                }
            }
        }

        return "";
    }


    /// <summary>
    /// Scans every certificate without stopping, so the last match wins. "*" matches each entry;
    /// any other name matches by substring of the issuer name; cert equal to the certificate's
    /// public key bytes also selects it. For example, with entries A then B, where cert equals A's
    /// bytes but only B's issuer contains certname, B is returned because it comes later.
    /// </summary>
    public override string ExportPublicKeyPem(string certname, byte[] cert)
    {
        CertificateInfo ad = null;

        for (int ae = 0; ae < entries.GetCount(); ae++)
        {
            CertificateInfo af = (CertificateInfo)entries.GetItem(ae);

            if (certname == "*")
            {
                ad = af;
            }
            else if (KeyStore.GetIssuerName(af.Certificate).IndexOf(certname) > -1)
            {
                ad = af;
            }

            if (EncodingHelper.BytesEqual(cert, this.GetPublicKeyBytes(af.Certificate)))
            {
                ad = af;
            }
        }

        // If nothing matched, there is no key to give.
        if (ad == null)
        {
            return "";
        }
        string ag = KeyStore.GetPublicKeyPem(ad.Certificate);
        return ag;
    }


    /// <summary>
    /// Decrypts a PKCS#12 password-based block. The OID selects both the key length and the cipher.
    /// Key and IV are derived from the saved password with SHA-1, using the salt and the second
    /// field of the algorithm parameters. Any failure while deriving or decrypting is reported as
    /// the wrong-password error 271.
    /// </summary>
    private byte[] DecryptData(byte[] encdata, string oid, BerElement algoParams)
    {
        int keybits = 0;

        byte[] _obj4 = null;

        // Key sizes by OID suffix: .1, .4 and .5 use 128 bits, .2 and .6 use 40, and .3 uses 192;
        // any other OID leaves 0.
        if (oid == "1.2.840.113549.1.12.1.1")
        {
            keybits = 128;
        }
        else if (oid == "1.2.840.113549.1.12.1.2")
        {
            keybits = 40;
        }
        else if (oid == "1.2.840.113549.1.12.1.3")
        {
            keybits = 192;
        }
        else if (oid == "1.2.840.113549.1.12.1.4")
        {
            keybits = 128;
        }
        else if (oid == "1.2.840.113549.1.12.1.5")
        {
            keybits = 128;
        }
        else if (oid == "1.2.840.113549.1.12.1.6")
        {
            keybits = 40;
        }

        // The parameters are re-encoded and decoded again so they can be read as a salt followed
        // by a second value.
        byte[] _obj5 = algoParams.Encode();
        ChainedSequenceCodec _obj6 = new ChainedSequenceCodec();
        _obj6.DecodeExact(_obj5);

        PasswordDeriver2 _obj7 = new PasswordDeriver2();
        _obj7.SetSalt(_obj6.HeadCodec.content);
        _obj7.SetHashName("SHA1");
        _obj7.SetPassword(this.comment);


        try
        {
            // keybits / 8 gives the key length in bytes, so suffix .3 yields a 24-byte key and
            // suffix .2 a 5-byte key; the IV is always 8 bytes.
            byte[] key = _obj7.DeriveKeyBytes(_obj6.TailCodec.y, keybits / 8);
            byte[] iv = _obj7.DeriveIvBytes(_obj6.TailCodec.y, 8);

            // Suffixes .1 and .2 use RC4, which takes no IV or padding. Suffixes .3 and .4 use
            // triple DES in CBC mode with PKCS7 padding. Suffixes .5 and .6 use RC2, also in CBC
            // mode with PKCS7 padding.
            if (oid == "1.2.840.113549.1.12.1.1" || oid == "1.2.840.113549.1.12.1.2")
            {
                _obj4 = Rc4Codec.Rc4Decrypt(encdata, key);
            }
            else if (oid == "1.2.840.113549.1.12.1.3" || oid == "1.2.840.113549.1.12.1.4")
            {
                SymmetricAlgorithm _obj1 = (SymmetricAlgorithm)CryptoHelper.CreateSymmetricAlgorithm("3des");
                CryptoHelper.SetPadding(_obj1, PaddingMode.PKCS7);
                CryptoHelper.SetMode(_obj1, CipherMode.CBC);

                ICryptoTransform _obj2 = _obj1.CreateDecryptor(key, iv);

                _obj4 = _obj2.TransformFinalBlock(encdata, 0, encdata.Length);
            }
            else if (oid == "1.2.840.113549.1.12.1.5" || oid == "1.2.840.113549.1.12.1.6")
            {
                SymmetricAlgorithm _obj1 = (SymmetricAlgorithm)CryptoHelper.CreateSymmetricAlgorithm("rc2");

                CryptoHelper.SetPadding(_obj1, PaddingMode.PKCS7);
                CryptoHelper.SetMode(_obj1, CipherMode.CBC);
                // RC2 accepts variable key lengths, so its key size is set to keybits to match the
                // derived key.
                CryptoHelper.SetKeySize(_obj1, keybits);

                ICryptoTransform _obj2 = _obj1.CreateDecryptor(key, iv);
                _obj4 = _obj2.TransformFinalBlock(encdata, 0, encdata.Length);
            }
            else
            {
                // An unrecognised OID yields empty output instead of an error.
                _obj4 = SessionBase.emptyBytes;
            }
        }
        catch (Exception)
        {
            throw new ConnectionException(271, "Cannot open certificate store: The specified password is not correct.");
        }
        return _obj4;
    }


    public override void RemoveCertificate(string keyid)
    {
        throw new ConnectionException(CodeAborted, "Not implemented.");
    }


    /// <summary>
    /// Linear search for the first key entry whose Alias equals key; returns null when none does.
    /// </summary>
    private StoreEntry Get(string key)
    {
        for (int n = 0; n < collection.GetCount(); n++)
        {
            StoreEntry _obj = (StoreEntry)collection.GetItem(n);

            if (_obj.Alias == key)
            {
                return _obj;
            }
        }
        return null;
    }

    /// <summary>
    /// Decrypts the named key and wraps it in PEM, with a label chosen from the OID that
    /// ExportPrivateKey leaves in alg, so that call must come before the check. Keys of other
    /// algorithms give an empty string. An unknown alias or any failure gives error 289.
    /// </summary>
    public override string ExportPrivateKeyPem(string key, string pwd)
    {
        StoreEntry _obj = Get(key);

        if (_obj == null)
        {
            throw new ConnectionException(289, "Unable to parse private key");
        }


        string _obj2;

        try
        {
            byte[] _obj3 = ExportPrivateKey(_obj.PrivateKey);

            if (alg == "1.2.840.113549.1.1.1")
            {
                _obj2 = EncodingHelper.DecodeBytesToText(EncodingHelper.WrapWithLabel(_obj3, "PRIVATE KEY"));
            }
            else if (alg == "1.2.840.10040.4.1")
            {
                _obj2 = EncodingHelper.DecodeBytesToText(EncodingHelper.WrapWithLabel(_obj3, "DSA PRIVATE KEY"));
            }
            else
            {
                _obj2 = "";
            }
        }
        catch (Exception)
        {
            throw new ConnectionException(289, "Unable to parse private key");
        }

        return _obj2;
    }

    /// <summary>
    /// Decrypts the key content with its own algorithm and parameters, decodes the result and
    /// records its algorithm OID in alg. An RSA key is rebuilt into a new structure with version 0,
    /// the same OID and a copy of the key bytes, then encoded again. A DSA key is returned as
    /// decrypted. Any other algorithm gives null.
    /// </summary>
    private byte[] ExportPrivateKey(DerivedPairSequenceCodec pkcs8)
    {
        byte[] _obj4 = null;


        if (pkcs8 != null)
        {
            string _obj = pkcs8.FirstCodec.i.b;
            BerElement _obj2 = (BerElement)pkcs8.FirstCodec.k;
            _obj4 = DecryptData(pkcs8.SecondCodec.content, _obj, _obj2);
        }

        EncryptedData x509Alg = new EncryptedData();
        x509Alg.DecodeExact(_obj4);

        alg = x509Alg.Salt.i.b;



        if (alg == "1.2.840.113549.1.1.1")
        {
            byte[] keyData = EncodingHelper.CopyBytes(x509Alg.Content.content);

            EncryptedData RSAPrivateKey = new EncryptedData();
            RSAPrivateKey.Version.y = 0;
            RSAPrivateKey.Salt.i.b = alg;
            RSAPrivateKey.Content.content = keyData;

            return EncodingHelper.CopyBytes(RSAPrivateKey.Encode());
        }
        else if (alg == "1.2.840.10040.4.1")
        {
            return EncodingHelper.CopyBytes(_obj4);
        }

        return null;
    }


    /// <summary>
    /// Only checks that an entry with this alias exists; the key is not decrypted, so a wrong
    /// password is not detected here.
    /// </summary>
    public override bool HasPrivateKey(string key)
    {
        bool obj = !(Get(key) == null);
        return obj;
    }


    /// <summary>
    /// Returns the friendly name of the key entry with this alias; the is-test is false for null,
    /// so an unknown alias gives an empty string.
    /// </summary>
    public override string GetKeyContainerName(string key)
    {
        StoreEntry _obj = Get(key);

        string _obj2 = !(_obj is StoreEntry) ? "" : _obj.FriendlyName;
        return _obj2;
    }


    /// <summary>
    /// Decrypts only the first key in collection and reports its algorithm: 1 for the RSA OID, 2
    /// for the DSA OID, and -1 for any other algorithm or when the store holds no keys. It also
    /// updates alg, and a decryption failure propagates as the wrong-password error.
    /// </summary>
    public override int GetPosition()
    {
        if (this.collection.GetCount() > 0)
        {
            DerivedPairSequenceCodec item = ((StoreEntry)this.collection.GetItem(0)).PrivateKey;
            string obj2 = item.FirstCodec.i.b;
            BerElement _obj3 = (BerElement)item.FirstCodec.k;
            byte[] _obj4 = DecryptData(item.SecondCodec.content, obj2, _obj3);
            EncryptedData PrivateKeyInfo = new EncryptedData();
            PrivateKeyInfo.DecodeExact(_obj4);
            alg = PrivateKeyInfo.Salt.i.b;
            if (alg == "1.2.840.113549.1.1.1")
            {
                return 1;
            }

            if (alg == "1.2.840.10040.4.1")
            {
                return 2;
            }
        }

        return -1;
    }


    /// <summary>
    /// Decrypts the key with the given alias and rebuilds it as an RSA or DSA key object through
    /// KeyFactory; other algorithms return null. An unknown alias, or any failure while decrypting
    /// or decoding, throws error 289.
    /// </summary>
    public override AsymmetricKey GetPrivateKey(string key, string password)
    {
        StoreEntry _obj = Get(key);
        object _obj2;

        if (_obj == null)
        {
            throw new ConnectionException(289, "Unable to parse private key");
        }

        try
        {
            byte[] _obj3 = null;

            if (_obj.PrivateKey != null)
            {
                string _obj4 = _obj.PrivateKey.FirstCodec.i.b;
                BerElement _obj5 = (BerElement)_obj.PrivateKey.FirstCodec.k;

                _obj3 = DecryptData(_obj.PrivateKey.SecondCodec.content, _obj4, _obj5);
            }


            EncryptedData _obj6 = new EncryptedData();
            _obj6.DecodeExact(_obj3);
            alg = _obj6.Salt.i.b;


            if (alg == "1.2.840.113549.1.1.1")
            {
                RsaPrivateKey2 _obj7 = new RsaPrivateKey2();
                _obj7.DecodeExact(_obj6.Content.content);

                BigNumber _objn = new BigNumber(1, _obj7.Modulus.content);
                BigNumber _objn1 = new BigNumber(1, _obj7.PublicExponent.content);
                BigNumber _objn2 = new BigNumber(1, _obj7.PrivateExponent.content);
                BigNumber _objn3 = new BigNumber(1, _obj7.Prime1.content);
                BigNumber _objn4 = new BigNumber(1, _obj7.Prime2.content);
                BigNumber _objn5 = new BigNumber(1, _obj7.Exponent1.content);
                BigNumber _objn6 = new BigNumber(1, _obj7.Exponent2.content);
                BigNumber _objn7 = new BigNumber(1, _obj7.Coefficient.content);


                // All eight values of the decoded RSA structure, in this order, form a CRT private
                // key spec.
                RsaPrivateCrtKeySpec hh = new RsaPrivateCrtKeySpec(_objn, _objn1, _objn2, _objn3, _objn4, _objn5, _objn6, _objn7);

                KeyFactory PrivateKeyFactory = KeyFactory.GetInstance("RSA");
                _obj2 = PrivateKeyFactory.GeneratePrivate(hh);

                return _obj2 as AsymmetricKey;

            }
            else if (alg == "1.2.840.10040.4.1")
            {

                // For DSA, the private value comes from the key content, while the three domain
                // parameters are decoded, in stored order, from the parameters of the key's
                // algorithm identifier.
                AlgorithmSequence DHPrivateKey = new AlgorithmSequence();
                DHPrivateKey.DecodeExact(_obj6.Salt.k.Encode());

                PatternMatcher x509Key = new PatternMatcher();
                x509Key.DecodeExact(_obj6.Content.content);

                BigNumber Information = new BigNumber(1, x509Key.content);
                BigNumber CertPqParms = new BigNumber(1, DHPrivateKey.First.content);
                BigNumber SubjectAltNames = new BigNumber(1, DHPrivateKey.Second.content);
                BigNumber ValueBlock = new BigNumber(1, DHPrivateKey.Third.content);

                DsaPrivateKeySpec hf = new DsaPrivateKeySpec(Information, CertPqParms, SubjectAltNames, ValueBlock);

                KeyFactory PrivateKeyFactory = KeyFactory.GetInstance("DSA");
                _obj2 = PrivateKeyFactory.GeneratePrivate(hf);

                return _obj2 as AsymmetricKey;
            }
            else
            {

                return null;
            }


        }
        catch (Exception)
        {
             throw new ConnectionException(289, "Unable to parse private key");
        }

    }


    /// <summary>
    /// Writes one line per certificate to the given store: the PEM-wrapped bytes from
    /// GetPublicKeyBytes, the issuer, the subject, the serial number, and whether a private key
    /// uses the certificate's Name as its alias.
    /// </summary>
    public override void ExportCertificates(CertificateStore ABC)
    {
        for (int n = 0; n < entries.GetCount(); n++)
        {
            CertificateChoice cert = ((CertificateInfo)entries.GetItem(n)).Certificate;
            ABC.WriteKeyLine(EncodingHelper.WrapWithLabel(this.GetPublicKeyBytes(cert), "CERTIFICATE"),
                KeyStore.GetIssuerName(cert),
                GetSubjectName(cert),
                this.GetSerialNumber(cert),
                HasPrivateKey(((CertificateInfo)entries.GetItem(n)).Name));
        }
    }


    /// <summary>
    /// Picks a certificate by the same last-match-wins rules as ExportPublicKeyPem and returns
    /// BuildCryptoKey's result for it. Returns null when nothing matched or when that result is not
    /// a CertificateResult.
    /// </summary>
    public override CertificateResult GetPublicKey2(string certname, byte[] cert)
    {
        CertificateInfo _obj = null;

        for (int n = 0; n < entries.GetCount(); n++)
        {
            CertificateInfo item = (CertificateInfo)entries.GetItem(n);

            if (certname == "*")
            {
                _obj = item;
            }
            else if (KeyStore.GetIssuerName(item.Certificate).IndexOf(certname) > -1)
            {
                _obj = item;
            }

            if (EncodingHelper.BytesEqual(cert, this.GetPublicKeyBytes(item.Certificate)))
            {
                _obj = item;
            }
        }

        if (_obj == null)
        {
            return null;
        }

        return BuildCryptoKey(_obj.Certificate) as CertificateResult;
    }



    /// <summary>
    /// Builds a PKCS#12 blob protected with the password given to OpenStore. If the store was
    /// opened from a file, the blob is written to that same path, recovered from cachedData;
    /// otherwise it replaces cachedData. This method does not reparse entries or collection. Any
    /// failure becomes error 291 carrying the inner exception's text.
    /// </summary>
    public override void ImportGenerated(string alias, int hashtype, int wHashType, CertificateRecord signatureCert, ConnectionSettings14 base64HeaderMTS, ElementList MTSHeaders, string HttpSignatureType, int partnernumber, string httpsignaturefieldlist)
    {
        try
        {
            byte[] content = CryptoKeyCodec.CreatePkcs12(alias, hashtype, this.comment, wHashType, signatureCert, base64HeaderMTS, MTSHeaders, partnernumber, httpsignaturefieldlist) as byte[];

            if (keyFormat == 2)
            {
                FileWriteStream codestream = new FileWriteStream(EncodingHelper.DecodeBytesToText(this.cachedData));

                codestream.Write(content);
                codestream.Flush();
            }
            else
            {
                this.cachedData = EncodingHelper.CopyBytes(content);
            }
        }
        catch (Exception exception)
        {
            throw new ConnectionException(291, ConnectionException.GetExceptionText(exception));
        }
    }

    internal static string GetNameValue<T0, T1>(T1 values, T0 name, int key1, int key2) where T0 : class where T1 : System.Collections.Specialized.NameValueCollection
    {
        // A name that is not a string is looked up as null, and a missing key gives null, as
        // NameValueCollection does.
        return values[name as string];
    }
}
}
