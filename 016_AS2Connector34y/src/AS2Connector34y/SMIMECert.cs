/*
 * Reads a password-protected PKCS#12 store, given as a file path or as bytes, into certificate
 * entries and still-encrypted private key entries, and exports or imports keys and certificates.
 * Load keeps the password, the input and the format, then ParsePfx walks the authenticated safe,
 * decrypting encrypted parts with DecryptData and passing each safe-contents block to
 * ParseSafeContents. Certificates go to Entries and shrouded keys to Pending. A certificate is
 * tied to its key only by text equality of KeyId with PrivateKeyEntry.Alias. Each key decode
 * stores the key's algorithm OID in keyAlgorithm, which callers read afterwards.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using MelmeTro;

namespace AS2Connector34y
{
 internal sealed class Pkcs12CertificateStore : CertificateStore
 {
 private string keyAlgorithm;
 protected internal Pkcs12CertificateStore()
 {
 this.keyAlgorithm = "";
 Pending = new SegmentArrayList();
 }
 public override void Load(int format, byte[] data, string password)
 {
 // Password, input and format are stored before any parsing, so DecryptData and ImportCertificate
 // can use them later, even when the input is empty or the file is missing.
 Label3 = password;
 Der = CertificateCodec.CopyBytes(data);
 Format = format;
 // Format 2 means data holds a file path. A missing file leaves the store empty instead of raising
 // an error.
 if (format == 2)
 {
 SafeFile file = new SafeFile(CertificateCodec.BytesToString(data));

 if (!file.Exists())
 {
 return;
 }

 ByteBuffer buffer = new ByteBuffer();
 byte[] chunk = new byte[65536];
 int count;

 try
 {

 FileBackedStream stream = new FileBackedStream(file);
 while ((count = stream.FillBuffer(chunk)) > 0)
 {
 buffer.AppendRange(chunk, 0, count);
 }
 stream.Close();
 }
 catch (Exception)
 {
 throw new ConnectorException2(305,

 MatchReader.JoinOrReplace(

 "Could not read file (", 

 file.GetParentDirectory(), 

 ").", 609, 545));

 }

 data = buffer.ToArray();
 }
 else if (data.Length == 0)
 {
 // Empty bytes also leave the store empty without error.
 return;
 }

 // Only ConnectorException2 failures are rewrapped with the format-or-password message; other
 // exception types pass through unchanged.
 try
 {
 this.ParsePfx(data);
 }

 catch (ConnectorException2 ex)
 {
 throw new ConnectorException2(ex,

 

 "Cannot open cerificate store: Invalid format or the specified password is not correct.");

 }

 }
 private void ParsePfx(byte[] data)
 {
 ChainedEncoder pfx = new ChainedEncoder();
 pfx.Q(data);
 ContentInfosCodec contents = new ContentInfosCodec();
 // The authenticated safe is read only when it is an IndefiniteLengthEncoder. Otherwise contents
 // stays empty and nothing is loaded.
 if (pfx.Body.Content.Inner is IndefiniteLengthEncoder)
 {
 contents.Q(

 ((IndefiniteLengthEncoder)pfx.Body.Content.Inner).ahh);

 }
 
 for (int i = 0; i < contents.ItemCount(); i++)
 {
 ContentInfo info = (ContentInfo)contents.GetItem(i);
 // A ContentInfo is either plain, which is parsed directly, or a HeaderedEnvelope, whose algorithm
 // OID and parameters drive DecryptData before parsing. Other kinds are skipped.
 if (info.Content.Inner is IndefiniteLengthEncoder)
 {
 this.ParseSafeContents(((IndefiniteLengthEncoder)info.Content.Inner).ahh);
 }
 else if (info.Content.Inner is HeaderedEnvelope)
 {
 HeaderedEnvelope envelope = (HeaderedEnvelope)info.Content.Inner;
 string algorithm = envelope.Content.S.Header.u;
 Asn1Node parameters = (Asn1Node)envelope.Content.S.Optional;
 byte[] decrypted = this.DecryptData(envelope.Content.M.ahh, algorithm,

 parameters);
 this.ParseSafeContents(decrypted);
 }
 }
 }
 private void ParseSafeContents(byte[] data)
 {
 ComposedSegment contents = new SafeContentsCodec();
 contents.Q(data);
 for (int i = 0; i < contents.ItemCount();
 i++)
 {

 SafeBagCodec bag = (SafeBagCodec)contents.GetItem(i);
 if (bag.Bag.Inner is CertificateCodec2)
 {
 CertificateCodec2 certificateBag = (CertificateCodec2)bag.Bag.Inner;

 // Only bags of the X.509 certificate type (1.2.840.113549.1.9.22.1) are kept; other certificate
 // bag types are ignored.
 if (certificateBag.Header.u == "1.2." +

 "840.113549.1.9.22." + "1")
 {
 ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();
 certificate.Q(

 ((DirectoryHelper)certificateBag.Entries.Inner).ahh);

 CertificateEntry entry = new CertificateEntry();
 // localKeyId (1.2.840.113549.1.9.21) becomes KeyId and friendlyName (1.2.840.113549.1.9.20)
 // becomes FriendlyName. Key bags are named from the same two attributes, which is how a
 // certificate is paired with its key.
 entry.KeyId = this.GetAttributeValue(bag.Attributes.items,

 "1.2.840.113549.1.9.21");

 entry.FriendlyName = this.GetAttributeValue(bag.Attributes.items,

 "1.2.840.113549.1.9.20");

 entry.Certificate = certificate;
 nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(base.Entries, entry, 690,

 705);

 }
 }
 else if (bag.Bag.Inner is MaxLengthCodec)
 {
 PrivateKeyEntry keyEntry = new PrivateKeyEntry();
 keyEntry.Alias = this.GetAttributeValue(bag.Attributes.items,

 "1.2.840.113549.1.9.21");

 keyEntry.DisplayName = this.GetAttributeValue(bag.Attributes.items,

 "1.2.840.113549.1.9.20");

 // The key is stored still encrypted. It is decrypted only on request, using the password kept by
 // Load.
 keyEntry.PrivateKey = (MaxLengthCodec)bag.Bag.Inner;

 nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(Pending, keyEntry, 777, 890);

 }
 }
 }
 private string GetAttributeValue(SegmentArrayList attributes, string oid)
 {
 // Returns the first value of the first attribute that has the given OID and a fitting tag. An
 // attribute with that OID but another tag is passed over, and "" is returned when none fits.
 for (int i = 0; i < attributes.CountItems();

 i++)
 {
 AttributeCodec attribute = (AttributeCodec)attributes.Get(i);

 if (attribute.Header.u == oid)
 {
 Asn1Node value = (Asn1Node)attribute.Payload.GetItem(0);

 byte[] valueData = value.ahh;

 // A localKeyId held as an OCTET STRING (tag 4) is read with ReadBigEndianInt and returned as
 // text.
 if ((oid == "1.2.840.113549.1." +
 "9.21") && (value.u == 4))
 {
 return (string)RandomAccessFile.JoinStrings<object, object>("",

 (object)CertificateCodec.ReadBigEndianInt(valueData,

 0, valueData.Length), 'ų', 343);

 }
 else if ((oid == "1.2." +

 "840.113549.1.9.20") &&

 (value.u ==

 30))
 {
 // A friendlyName held as a BMPString (tag 30) is decoded as UTF-16BE. Trailing NUL characters are
 // then trimmed one at a time, so "key\0\0" becomes "key".
 string name = CertificateCodec.DecodeWithEncoding(

 valueData, "UTF" +

 "-16BE");

 while ((HashDeriveBytes.GetStringLength(name, 'N', ']') >

 0) && (MelmeTro.As2connectorOps.CheckLicense.CharAt(name,

 HashDeriveBytes.GetStringLength(name, 'ɪ', 'ɹ') - 1, 'ɂ', 630) ==

 0))
 {
 name = CertificateCodec.SliceString(name, 0,

 HashDeriveBytes.GetStringLength(name, 'Ϊ', 'ι') - 1);

 }

 return name;
 }

 }
 }

 return "";
 }
 public override string ExportPublicKey(string subject,

 byte[] data)
 {
 // Every entry is checked and the last match wins, since the "*" branch, the subject-substring
 // branch and a data match on the entry's bytes all overwrite found. Example: A matching by bytes
 // and a later B matching by subject returns B's key.
 CertificateEntry found = null;
 for (int i = 0; i < base.Entries.CountItems();

 i++)
 {
 CertificateEntry entry = (CertificateEntry)base.Entries.Get(i);

 if (subject == "*")
 {
 found = entry;
 }
 else if (StringIndexer.b(CertificateStore.GetSubjectDn(entry.Certificate), subject, 26, 61) >

 -1)
 {
 found = entry;

 }
 if (CertificateCodec.BytesEqual(data, this.GetPublicKeyBytes(entry.Certificate)))
 {
 found = entry;
 }

 }

 // If no entry matches, the result is empty.
 return (found == null) ? "" : CertificateStore.GetPublicKeyPem(found.Certificate);

 }
 private byte[] DecryptData(byte[] data, string algorithm,

 Asn1Node parameters)
 {
 int keyBits = 0;

 // Key length follows the PKCS#12 PBE OIDs 1.2.840.113549.1.12.1.1 to .6: RC4 with 128 and 40
 // bits, triple DES with three keys (192) or two keys (128), and RC2 with 128 and 40 bits. An
 // unknown OID leaves keyBits at 0 and ends in the empty result.
 if (algorithm == ("1.2.840" +

 ".113549.1.12." + "1." + "1"))
 {
 keyBits = 128;
 }
 else if (algorithm == ("1.2.840.1" +

 "13549.1.12.1." + "2"))
 {
 keyBits = 40;
 }
 else if (algorithm == ("1.2.840.113" +

 "549.1.12.1.3"))
 {
 keyBits = 192;
 }
 else if (algorithm == ("1.2.840.113549" +

 ".1.12.1" +

 "." + "4"))
 {
 keyBits = 128;
 }
 else if (algorithm == ("1.2." +

 "840.113549" +

 ".1." + "12." + "1.5"))
 {
 keyBits = 128;
 }
 else if (algorithm == ("1.2.840" +

 ".113549.1" +

 ".12.1" +

 "." + "6"))
 {
 keyBits = 40;
 }
 // The parameters are re-encoded and parsed as PBE parameters. Header gives the salt and Payload.u
 // the iteration count, which the PKCS#12 derivation uses together with SHA-1 and the stored
 // password.
 byte[] encodedParameters = parameters.W();
 SequenceCodec pbeParameters = new SequenceCodec();
 pbeParameters.Q(encodedParameters);
 Pkcs12KeyDerivation derivation = new Pkcs12KeyDerivation();
 derivation.SetSalt(pbeParameters.Header.ahh);
 derivation.SetHashName("SHA1");
 derivation.SetPassword(Label3);

 try
 {
 // The key is keyBits / 8 bytes long, for example 192 / 8 = 24 for three-key triple DES. The IV is
 // always 8 bytes.
 byte[] key = (byte[])derivation.DeriveKeyBytes(pbeParameters.Payload.u,

 keyBits / 8);

 byte[] iv = (byte[])derivation.DeriveIvBytes(pbeParameters.Payload.u, 8);

 SymmetricAlgorithm cipher = null;
 if ((algorithm == ("1.2.840.113" +
 "549.1.12" +

 ".1.1")) || (algorithm == ("1.2.840.113549." +

 "1.12.1.2")))

 {
 // The two RC4 OIDs are handed to Rc4Unsupported.EncryptRc4 with the derived key only.
 return (byte[])Rc4Unsupported.EncryptRc4(data,

 key);

 }
 else if (((algorithm == ("1.2." +

 "840.113549.1." + "12" +

 ".1.3")) || (algorithm == ("1.2." +

 "840.113549" +

 ".1." +

 "12.1" + ".4"))))

 {
 // Triple DES and RC2 both use CBC mode with PKCS7 padding, and TransformFinalBlock processes the
 // whole buffer in one call.
 cipher = BitMath.Y("3des") as SymmetricAlgorithm;
 BitMath.n(cipher, PaddingMode.PKCS7);
 BitMath.b(cipher, CipherMode.CBC);
 ICryptoTransform decryptor = (ICryptoTransform)ClientException.CreateDecryptorFor(cipher,

 key, iv, 719, 750);

 return decryptor.TransformFinalBlock(data,

 0, data.Length);

 }
 else if (((algorithm == ("1.2.840.113549" +

 ".1.12.1.5")) ||

 (algorithm == ("1.2" +

 "." + "840." +

 "113549.1" +

 ".12.1.6"))))

 {
 cipher = BitMath.Y("rc2") as SymmetricAlgorithm;
 BitMath.n(cipher, PaddingMode.PKCS7);
 BitMath.b(cipher, CipherMode.CBC);
 BitMath.A(cipher, keyBits);
 ICryptoTransform decryptor = cipher.CreateDecryptor(

 key, iv);

 return decryptor.TransformFinalBlock(data,

 0, data.Length);

 }

 }

 catch (Exception)
 {
 // Any failure in derivation or decryption, including bad padding caused by a wrong password, is
 // reported as an incorrect password.
 throw new ConnectorException2(271,

 "Cannot open certificate store:" +

 " The specified password is not correct.");

 }

 // Reached only when the OID matched none of the ciphers above.
 return ComponentBase.EmptyBytes;
 }
 public override void SetPassphrase(string passphrase)
 {
 throw new ConnectorException2(702, "Not implemented.");
 }
 /// <summary>
 /// Linear search for the first entry whose Alias equals the given text. Returns null when no key
 /// bag carries that local key id.
 /// </summary>
 private PrivateKeyEntry FindPrivateKey(string alias)
 {
 for (int i = 0; i < Pending.CountItems();

 i++)
 {
 PrivateKeyEntry entry = (PrivateKeyEntry)Pending.Get(i);

 if (entry.Alias == alias)
 {
 return entry;
 }

 }

 return null;
 }
 public override string ExportPrivateKey(string alias, string password)
 {
 PrivateKeyEntry entry = this.FindPrivateKey(alias);
 if (entry == null)
 {
 throw new ConnectorException2(289,

 "Unable to parse private key");

 }

 try
 {
 // DecodePrivateKey sets keyAlgorithm, so these checks must come after it. RSA keys get the
 // "PRIVATE KEY" PEM label, DSA keys "DSA PRIVATE KEY", and any other algorithm yields "".
 byte[] keyData = this.DecodePrivateKey(entry.PrivateKey);
 if (this.keyAlgorithm == "1.2.840.113549.1.1.1")
 {
 return CertificateCodec.BytesToString(CertificateCodec.EncodePem(keyData,

 "PRIVATE KEY"));

 }
 else if (this.keyAlgorithm == "1.2.840.10040.4.1")
 {
 return CertificateCodec.BytesToString(CertificateCodec.EncodePem(

 keyData, "DSA PRIVATE KEY"));

 }

 return "";
 }

 catch (Exception)
 {
 throw new ConnectorException2(289,

 "Unable to parse private key");

 }

 }
 private byte[] DecodePrivateKey(MaxLengthCodec key)
 {
 byte[] decrypted = null;
 if (key != null)
 {
 string algorithm = key.Q.Header.u;
 Asn1Node parameters = (Asn1Node)key.Q.Optional;
 decrypted = this.DecryptData(key.K.ahh, algorithm, parameters);

 }
 SignerInfoCodec privateKeyInfo = new SignerInfoCodec();
 privateKeyInfo.Q(decrypted);
 this.keyAlgorithm = privateKeyInfo.Data.Header.u;
 if (this.keyAlgorithm == "1.2.840.113549.1.1.1")
 {
 // For RSA, the PrivateKeyInfo is rebuilt from version 0, the algorithm OID and the key octets
 // only, dropping any other parts of the decrypted structure. DSA keys are returned exactly as
 // decrypted, and other algorithms as null.
 byte[] keyBytes = CertificateCodec.CopyBytes(privateKeyInfo.Extensions.ahh);

 privateKeyInfo = new SignerInfoCodec();
 privateKeyInfo.Version.u = 0;
 privateKeyInfo.Data.Header.u = this.keyAlgorithm;
 privateKeyInfo.Extensions.ahh = keyBytes;

 return CertificateCodec.CopyBytes(privateKeyInfo.W());
 }
 else if (this.keyAlgorithm == "1.2.840.10040.4.1")
 {
 return CertificateCodec.CopyBytes(decrypted);

 }

 return null;
 }

 public override bool HasPrivateKey(string alias)
 {
 return this.FindPrivateKey(alias) != null;
 }
 public override string GetContainerName(string alias)
 {
 PrivateKeyEntry entry = this.FindPrivateKey(alias);
 return (entry != null) ? entry.DisplayName : "";
 }

 public override int GetKeyType()
 {
 // Only the first pending key is examined, decrypted to learn its algorithm: 1 for RSA, 2 for DSA,
 // -1 for anything else or an empty store. A wrong password surfaces here as DecryptData's
 // exception.
 if (Pending.CountItems() > 0)
 {
 MaxLengthCodec key = ((PrivateKeyEntry)Pending.Get(0)).PrivateKey;
 byte[] decrypted = null;
 string algorithm = key.Q.Header.u;
 Asn1Node parameters = (Asn1Node)key.Q.Optional;
 decrypted = this.DecryptData(key.K.ahh,

 algorithm, parameters);

 SignerInfoCodec privateKeyInfo = new SignerInfoCodec();
 privateKeyInfo.Q(decrypted);
 this.keyAlgorithm = privateKeyInfo.Data.Header.u;
 if (this.keyAlgorithm == "1.2.840.113549.1.1.1")
 {
 return 1;
 }
 else if (this.keyAlgorithm == "1.2.840.10040.4.1")
 {
 return 2;

 }
 }

 return -1;
 }
 public override AsymmetricKey GetPrivateKey(string alias, string password)
 {
 PrivateKeyEntry entry = this.FindPrivateKey(alias);

 if (entry == null)
 {
 throw new ConnectorException2(289,

 "Unable to parse private key");

 }

 try
 {
 byte[] decrypted = null;
 if (entry.PrivateKey != null)
 {
 string algorithm =

 entry.PrivateKey.Q.Header.u;
 Asn1Node parameters =

 (Asn1Node)entry.PrivateKey.Q.Optional;
 decrypted = this.DecryptData(entry.PrivateKey.K.ahh, algorithm,

 parameters);

 }
 SignerInfoCodec privateKeyInfo = new SignerInfoCodec();
 privateKeyInfo.Q(decrypted);
 this.keyAlgorithm = privateKeyInfo.Data.Header.u;
 if (this.keyAlgorithm == "1.2.840.113549.1.1.1")
 {
 // The eight RSA integers are taken from rsaKey's fields in the order modulus, public exponent,
 // private exponent, p, q, dP, dQ and coefficient, which is the order the CRT spec constructor
 // expects.
 CertificateSet rsaKey = new CertificateSet();
 rsaKey.Q(privateKeyInfo.Extensions.ahh);

 IntegerEncoder modulus = new IntegerEncoder(1,

 rsaKey.issuerName.ahh);

 IntegerEncoder publicExponent = new IntegerEncoder(1,

 rsaKey.subjectName.ahh);

 IntegerEncoder privateExponent = new IntegerEncoder(1,

 rsaKey.extensions.ahh);

 IntegerEncoder primeP = new IntegerEncoder(1,

 rsaKey.notBefore.ahh);

 IntegerEncoder primeQ = new IntegerEncoder(1,

 rsaKey.notAfter.ahh);

 IntegerEncoder exponentP = new IntegerEncoder(1,

 rsaKey.publicKey.ahh);

 IntegerEncoder exponentQ = new IntegerEncoder(1,

 rsaKey.signature.ahh);

 IntegerEncoder coefficient = new IntegerEncoder(1,

 rsaKey.signer.ahh);

 RsaCrtPrivateKeySpec spec = new RsaCrtPrivateKeySpec(modulus,

 publicExponent, privateExponent, primeP, primeQ,
 exponentP, exponentQ,
 coefficient);

 return KeyFactory.ForAlgorithm("RSA").GeneratePrivate(spec) as AsymmetricKey;

 }
 else if (this.keyAlgorithm == "1.2.840.10040.4.1")
 {
 // For DSA, p, q and g come from the algorithm parameters, and the private value x comes from the
 // key octets.
 PathSequence dsaParameters = new PathSequence();
 dsaParameters.Q(privateKeyInfo.Data.Optional.W());

 NullField privateValue = new NullField();
 privateValue.Q(privateKeyInfo.Extensions.ahh);

 IntegerEncoder value = new IntegerEncoder(1,

 privateValue.ahh);

 IntegerEncoder prime = new IntegerEncoder(1,

 dsaParameters.nameField.ahh);

 IntegerEncoder subPrime = new IntegerEncoder(1,

 dsaParameters.typeField.ahh);

 IntegerEncoder generator = new IntegerEncoder(1,

 dsaParameters.valueField.ahh);

 return KeyFactory.ForAlgorithm("DSA").GeneratePrivate(new DsaPrivateKeySpec(value, prime, subPrime,

 generator)) as AsymmetricKey;

 }

 // Algorithms other than RSA and DSA return null instead of throwing.
 return null;

 }

 catch (Exception)
 {
 throw new ConnectorException2(289,

 "Unable to parse private key");

 }

 }
 public override void ExportChain(CertificateExportSettings exporter)
 {
 // Each certificate is reported with its PEM text, subject DN, subject name and serial number,
 // plus whether some key bag's Alias equals its KeyId.
 for (int i = 0; i < base.Entries.CountItems();

 i++)
 {
 ExtendedCertificateOrCertificate certificate = ((CertificateEntry)base.Entries.Get(i)).Certificate;
 exporter.LogCertificateFlags(CertificateCodec.EncodePem(this.GetPublicKeyBytes(certificate), "CERTIFICATE"),

 CertificateStore.GetSubjectDn(certificate),

 this.GetSubjectName(certificate),

 this.GetSerialNumber(certificate),

 this.HasPrivateKey(((CertificateEntry)base.Entries.Get(i)).KeyId));

 }

 }
 public override IPublicKey FindKey(string subject, byte[] data)
 {
 CertificateEntry found = null;
 for (int i = 0; i < base.Entries.CountItems();

 i++)
 {
 CertificateEntry entry = (CertificateEntry)base.Entries.Get(i);

 if (subject == "*")
 {
 found = entry;
 }
 else if (StringIndexer.b(CertificateStore.GetSubjectDn(entry.Certificate), subject, 749, 714) >

 -1)
 {
 found = entry;

 }
 if (CertificateCodec.BytesEqual(data, this.GetPublicKeyBytes(entry.Certificate)))
 {
 found = entry;
 }

 }

 return (found == null) ? (null) : ((IPublicKey)this.CreateCryptoKey(found.Certificate));

 }

 public override void ImportCertificate(string subject, int storeType, int keyLength, Certificate certificate, ConnectionSettings settings,
 SegmentArrayList attributes, string comment, int flags, string options)
 {
 try
 {
 byte[] pfxData = (byte[])KeyConverter.EncodePkcs12(subject, storeType, this.Label3, keyLength, certificate, settings, attributes, flags,
 options);

 // Mirrors Load. With format 2, Der holds the file path bytes and the new store is written to that
 // file; otherwise Der itself is replaced by the encoded store.
 if (Format == 2)
 {
 LocalFileWriter writer = new LocalFileWriter(CertificateCodec.BytesToString(this.Der));

 writer.Write(pfxData);

 writer.Close();
 }

 else
 {
 Der = CertificateCodec.CopyBytes(pfxData);
 }

 }

 catch (Exception ex)
 {
 throw new ConnectorException2(291, ConnectorException2.GetMessage(ex));

 }

 }

 internal sealed class ParseContext
 {
 internal PendingBuffer Source;
 internal ParseContext()
 {
 }
 }

 [StructLayout(LayoutKind.Auto)]
 internal struct SafeBagState
 {
 internal CertRef State;
 }
 }

 /// <summary>
 /// A shrouded key bag kept encrypted, with its localKeyId as Alias and its friendlyName as
 /// DisplayName.
 /// </summary>
 internal sealed class PrivateKeyEntry
 {
 internal string Alias = "";
 internal string DisplayName = "";
 internal MaxLengthCodec PrivateKey = null;
 public PrivateKeyEntry()
 {
 }
 internal static bool AreNotEqual<T0, T1>(T0 left, T1 right,
 char seed1, char seed2) where T0 : class where T1 : class
 {
 // Both arguments are cast to string, so != compares text values rather than references.
 return (string)(object)left != (string)(object)right;
 }
 [StructLayout(LayoutKind.Auto)]
 internal struct IntHolder
 {
 internal int[] Values;
 }
 }
}
