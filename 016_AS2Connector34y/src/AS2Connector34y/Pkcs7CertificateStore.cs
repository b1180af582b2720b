/*
 * Loads a PKCS#7 certificate bundle into the store's Entries list and looks entries up by subject
 * or by matching bytes. Load can read the bundle from a file, strips PEM armour when present, and
 * passes the binary form to ParseCertificates. GetCertificateByData scans Entries and fills a
 * ConnectionSettings from the chosen entry, also setting KeyName and Digest. CreatePkcs7 and
 * AddContent build a signedData structure and append certificates to it.
 */
using System;
using System.Security.Cryptography;
using AS2Connector34y;
using MelmeTro;
using System.Collections;
using System.Windows.Forms;
using System.Web;

namespace AS2Connector34y
{
 internal sealed class Pkcs7CertificateStore : CertificateStore, ICertificateStore
 {
 protected internal Pkcs7CertificateStore()
 {
 }
 public override void Load(int format, byte[] data, string password)
 {
 // With format 11, data holds the bytes of a file path, not the bundle. The file is read whole in
 // 64 KiB chunks, and its contents replace data before the PEM check below.
 if (format == 11)
 {
 SafeFile file = new SafeFile(CertificateCodec.BytesToString(data));
 if (!file.Exists())
 {
 throw new ConnectorException2(303, MatchReader.JoinOrReplace(

 "Could not open file (", 

 file.GetParentDirectory(), 

 ").", 929, 993));

 }
 ByteBuffer buffer = new ByteBuffer();
 byte[] chunk = new byte[65536];
 int count = 0;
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
 throw new ConnectorException2(305, MatchReader.JoinOrReplace(

 "Could not read file (", 

 file.GetParentDirectory(), 

 ").", 504, 440));

 }

 data = buffer.ToArray();
 }

 byte[] header = CertificateCodec.EncodeLatin(

 "-----BEGIN PKCS7-----");

 byte[] footer = CertificateCodec.EncodeLatin(

 "-----END PKCS7-----");

 // PEM is detected only by the header at offset 0; other input goes to the parser unchanged.
 // Example: "-----BEGIN PKCS7-----" is 21 bytes, so with a CR LF after it, start lands on 23.
 if (ByteBuffer.MatchesAt(header, 0, data, 0, header.Length))
 {
 int start = header.Length;
 while ((start

 < data.Length) && ((data[start] ==

 13) || (data[start] == 10)))
 {
 start++;
 }

 // The last footer is used. end steps back from it past any CR or LF, so a body at 23..90 gives a
 // 68-byte slice to decode.
 int end = ByteBuffer.FindLast(data, footer);
 if (end < 0)
 {
 throw new ConnectorException2(0, "Can note find '-----END PKCS7-----' in the P7B file.");

 }

 end--;
 while ((end >= 0) && ((data[end] ==

 13) || (data[end] == 10)))
 {
 end--;
 }

 data = CertificateCodec.DecodeTextBytes(CertificateCodec.SliceBytes(data, start, end - start + 1));

 }

 this.ParseCertificates(data);
 }
 private void ParseCertificates(byte[] data)
 {
 ContentInfo info = new ContentInfo();
 // The bytes must decode to a signedData. Only its certificate list (Signature here) is read to
 // make entries.
 info.Q(data);
 if (!(info.Content.Inner is PlainEnvelope))
 {
 throw new ConnectorException2(271, "Blob is not a correct PKCS7 structure.");
 }

 PlainEnvelope signedData = (PlainEnvelope)info.Content.Inner;

 for (int i = 0; i < signedData.Signature.ItemCount(); i++)
 {
 CertificateEntry entry = new CertificateEntry();
 entry.Certificate = (ExtendedCertificateOrCertificate)signedData.Signature.GetItem(i);
 // KeyId is set to the subject DN; FriendlyName and HasPrivateKey keep their defaults.
 entry.KeyId = CertificateStore.GetSubjectDn(entry.Certificate);
 nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(this.Entries, entry, 462, 445);
 }

 }
 public override ConnectionSettings GetCertificateByData(string subject, byte[] data)
 {
 // Later matches overwrite earlier ones, but once an entry's bytes equal data, dataMatched stops
 // the "*" and subject branches from replacing it. Only another bytes match can replace it then.
 // The substring branch runs only while nothing is found. Example: A matching by bytes and a later
 // B matching by subject yields A.
 CertificateEntry found = null;
 bool dataMatched = false;
 for (int i = 0; i < this.Entries.CountItems(); i++)
 {
 CertificateEntry entry = (CertificateEntry)this.Entries.Get(i);
 string entrySubject = CertificateStore.GetSubjectDn(entry.Certificate);

 if (!dataMatched && (subject == "*"))
 {
 found = entry;
 }
 else if (!dataMatched && CertificateCodec.EqualsIgnoreCase(entrySubject, subject))
 {
 found = entry;
 }
 
 else if ((found == null) && (StringIndexer.b(GetTaskCommand.TransformString(entrySubject, '͘', '͡'), GetTaskCommand.TransformString(subject, '̳', '̊'), 208, 247) > -1))
 {
 found = entry;

 }
 if (CertificateCodec.BytesEqual(data, this.GetPublicKeyBytes(entry.Certificate)))
 {
 found = entry;
 dataMatched = true;
 }

 }
 ConnectionSettings settings = new ConnectionSettings();

 
 // All three fingerprints are taken over the same bytes compared with data. With no match an
 // exception is thrown, so callers never receive an empty settings object.
 if (found != null)
 {
 KeyName = CertificateStore.GetSubjectDn(found.Certificate);
 byte[] certificateData = this.GetPublicKeyBytes(found.Certificate);
 settings.SetKeyBytes(certificateData);
 settings.SetTitle(GetNotBefore(found.Certificate));
 settings.V(GetNotAfter(found.Certificate));
 settings.SetAttributes(GetExtensions(found.Certificate));
 settings.G(GetSubjectName(found.Certificate));
 settings.H(found.KeyId);
 settings.y(GetKeyAlgorithm(found.Certificate));
 settings.i(GetKeySize(found.Certificate));
 settings.j(this.GetSerialNumber(found.Certificate));
 settings.k(GetSignatureAlgorithm(found.Certificate));
 settings.P(KeyName);
 settings.C(KeyConverter.ComputeFingerprint("MD5", certificateData));
 settings.W(KeyConverter.ComputeFingerprint("SHA1", certificateData));
 settings.e(KeyConverter.ComputeFingerprint("SHA256", certificateData));
 settings.Mb(this.GetVersion(found.Certificate));
 settings.Q(found.FriendlyName);
 }
 else
 {
 throw new ConnectorException2(272, "Cannot find specified certificate.");
 }

 this.Digest = settings.GetKeyBytes();
 return settings;
 }
 public static ContentInfo CreatePkcs7()
 {
 // The outer content type is signedData (1.2.840.113549.1.7.2) and the inner one is data
 // (1.2.840.113549.1.7.1). The certificate list starts empty, for AddContent to fill.
 ContentInfo info = new ContentInfo();
 info.Content = new ExplicitTaggedEncoder();
 PlainEnvelope signedData = new PlainEnvelope();
 info.Content.Inner = signedData;
 signedData.Payload.Payload.u = "1.2.840.113549.1.7.1";
 signedData.Payload.Payload.F(false);
 signedData.Payload.Content.F(false);
 info.Payload.u = "1.2.840.113549.1.7.2";
 return info;
 }
 public static void AddContent(ContentInfo info, byte[] certificateData)
 {
 // Missing layers are built as in CreatePkcs7, except that the outer content type is left as it
 // is.
 if (info.Content == null)
 {
 info.Content = new ExplicitTaggedEncoder();
 }
 
 PlainEnvelope signedData = (PlainEnvelope)info.Content.Inner;

 if (signedData == null)
 {
 signedData = new PlainEnvelope();
 info.Content.Inner = signedData;

 signedData.Payload.Payload.u = "1.2.840.113549.1.7.1";
 signedData.Payload.Payload.F(false);
 signedData.Payload.Content.F(false);

 }
 ExtendedCertificateOrCertificate entry = new ExtendedCertificateOrCertificate();
 X509Certificate3 certificate = new X509Certificate3();
 // The certificate bytes are parsed before appending, so malformed input fails before the list
 // changes.
 certificate.Q(certificateData);
 entry.CertificateField = certificate;
 signedData.Signature.Append(entry);
 }
 }
}
