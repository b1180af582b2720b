using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
namespace FenreNix {
internal sealed class RsaKeyEncryptor: ComposedContent {
public RsaKeyEncryptor() {
}
/// <summary>
/// The key size is set only when mask XOR check equals 7; otherwise the algorithm is left
/// unchanged.
/// </summary>
internal static void SetKeySize<T0>(T0 algorithm, int keySize, short check, short mask) where T0: AsymmetricAlgorithm {
if(((mask^check)-7)!=0){
return;
}
algorithm.KeySize=keySize;
}
/// <summary>
/// When the gate value is not 17, the input array is returned unencrypted.
/// </summary>
internal static byte[] EncryptPayload<T0>(T0 rsa,byte[] data,short check,short mask) where T0: RSA {
if(((mask^check)-17)!=0){
return data;
}
return rsa.EncryptValue(data);
}
internal static X509Certificate2Enumerator GetCertificateEnumerator<T0>(T0 certificates,char check,short mask) where T0: X509Certificate2Collection {
if(((mask^check)-118)!=0){
return null;
}
return certificates.GetEnumerator();
}
}
internal class MessageCodec: AsnElement {
internal BufferHelpers Header=new BufferHelpers();
internal DigestPacket Body=new DigestPacket();
public MessageCodec() {
// Tag 48 is the value CheckExactTag compares against when decoding.
base.Tag=48;
}

/// <summary>
/// Header and body are written into a separate codec so the outer tag and length can wrap the
/// finished inner bytes; swapping the two calls changes the encoded order and breaks decoding.
/// </summary>
public override void EncodeTo(BerCodec codec) {
BerCodec inner=new BerCodec();
Header.EncodeTo(inner);
Body.EncodeTo(inner);
inner.SetCounter(base.Tag);
codec.WriteChunk(inner.ToEncodedBytes(),inner.GetIsPrimary(),inner.GetWrittenCount(),inner.GetUseIndefinite());
}

/// <summary>
/// Decoding reads the fields in the same order they are encoded, then requires end-of-contents so
/// that trailing data is not left behind.
/// </summary>
public override void DecodeFrom(BerCodec codec) {
BerCodec inner=codec.CloneReader();
CheckExactTag(inner);
Header.DecodeFrom(inner);
Body.DecodeFrom(inner);
inner.ConsumeEndOfContents();
}
internal static string Slice<T0>(T0 text,int start,int length,short check,short mask) where T0: class {
if(((check^mask)-92)!=0){
return null;
}
return ((string)(object)text).Substring(start,length);
}
internal static AddressFamily GetAddressFamily<T0>(T0 address,char check,int mask) where T0: IPAddress {
if(((check^mask)-37)!=0){
return AddressFamily.Unspecified;
}
return address.AddressFamily;
}
}
internal sealed class DefaultMessageCodec: MessageCodec {
public DefaultMessageCodec() {
}
}
internal sealed class BodyCodec: AsnElement {
internal DigestPacket Body=new DigestPacket();
internal IntegerElement Trailer=new IntegerElement();
public BodyCodec() {
Tag=48;
}

/// <summary>
/// The body comes before the integer trailer, and DecodeFrom reads them back in that same order.
/// </summary>
public override void EncodeTo(BerCodec codec) {
BerCodec inner=new BerCodec();
Body.EncodeTo(inner);
Trailer.EncodeTo(inner);
inner.SetCounter(Tag);
codec.WriteChunk(inner.ToEncodedBytes(),inner.GetIsPrimary(),inner.GetWrittenCount(),inner.GetUseIndefinite());
}

public override void DecodeFrom(BerCodec codec) {
BerCodec inner=codec.CloneReader();
CheckExactTag(inner);
Body.DecodeFrom(inner);
Trailer.DecodeFrom(inner);
inner.ConsumeEndOfContents();
}
}
internal sealed class ContentCodec: AsnElement {
internal TextUtilities ContentEncoder=new TextUtilities();
/// <summary>
/// The content handler is built with tag 160.
/// </summary>
internal ContentWrapper ContentHandler=new ContentWrapper(160);
public ContentCodec() {
Tag=48;
}

public override void EncodeTo(BerCodec codec) {
BerCodec inner=new BerCodec();
ContentEncoder.EncodeTo(inner);
ContentHandler.EncodeTo(inner);
inner.SetCounter(Tag);
codec.WriteChunk(inner.ToEncodedBytes(),inner.GetIsPrimary(),inner.GetWrittenCount(),inner.GetUseIndefinite());
}

/// <summary>
/// The type identifier must be decoded first, because its text decides which reader fills the
/// content handler.
/// </summary>
public override void DecodeFrom(BerCodec codec) {
BerCodec inner=codec.CloneReader();
CheckExactTag(inner);
ContentEncoder.DecodeFrom(inner);
CodecException error=null;
// Only this exact object identifier text selects a certificate reader; any other value, including
// an empty one, leads to error 224.
if(StringMatcher.StringEquals<string,string>(ContentEncoder.text,"1.2.840.113549.1.9.22.1",'»','¯')){
ContentHandler.ReplaceInner(inner,new CertificateReader());
}else{
error=new CodecException(224,MessageFormat.x<string,string>("Unrecognized Content-Type object identifier ",ContentEncoder.text,'>','*'));
}
// End-of-contents is consumed before the stored error is thrown, so the reader has already moved
// past this element when an unknown content type is reported.
inner.ConsumeEndOfContents();
if(error!=null){
throw error;
}
}
internal static CultureInfo GetInvariantCulture(char check,int mask) {
if(((check^mask)-75)!=0){
return null;
}
return CultureInfo.InvariantCulture;
}
[StructLayout(LayoutKind.Auto)]
internal struct Cursor {
internal int[] Buffer;
internal int Position;
}
}
internal sealed class TextUtilities: StringPacket {
public TextUtilities() {
}
internal static string FormatShortDate(ref DateTime date,int check,int mask) {
if(((check^mask)-45)!=0){
return null;
}
return date.ToShortDateString();
}
internal static void SetKey<T0>(T0 algorithm,byte[] key,char check,short mask) where T0: SymmetricAlgorithm {
if(((mask^check)-9)!=0){
return;
}
algorithm.Key=key;
}
/// <summary>
/// When the gate does not match, this returns 7 rather than a search result, so callers cannot tell
/// that value from a real index.
/// </summary>
internal static int IndexOfText<T0,T1>(T0 text,T1 value,short check,int mask) where T0: class where T1: class {
if(((mask^check)-107)!=0){
return 7;
}
return ((string)(object)text).IndexOf((string)(object)value);
}
internal static Group GetGroup<T0>(T0 groups,int index,short check,short mask) where T0: GroupCollection {
if(((check^mask)-115)!=0){
return null;
}
return groups[index];
}
}
internal sealed class CertificateReader: DigestPacket {
public CertificateReader() {
}
internal static void SetFeedbackSize<T0>(T0 algorithm,int feedbackSize,int check,short mask) where T0: SymmetricAlgorithm {
if(((mask^check)-17)!=0){
return;
}
algorithm.FeedbackSize=feedbackSize;
}
internal static string FormatMatch<T0,T1>(T0 match,T1 replacement,int check,int mask) where T0: Match where T1: class {
if(((mask^check)-86)!=0){
return null;
}
return match.Result((string)(object)replacement);
}
internal static void SetChunked<T0>(T0 request,bool chunked,int check,short mask) where T0: HttpWebRequest {
if(((mask^check)-10)!=0){
return;
}
request.SendChunked=chunked;
}
internal static string ReadCertificateField(IntPtr handle,int check,char mask) {
// The result of mask XOR check minus 9 picks the field: 0 reads the subject, 1 the key container,
// 2 the handle as a Unicode string, and anything else gives null.
switch((mask^check)-9){
case 0:
return nsoftware.Sys.Internal.Public.CertLib.GetSubject(handle);
case 1:
return nsoftware.Sys.Internal.Public.CertLib.GetPrivateKeyContainer(handle);
case 2:
return Marshal.PtrToStringUni(handle);
default:
return null;
}
}
/// <summary>
/// When the gate does not match, a fixed constant is returned; otherwise parsing uses the current
/// culture and throws on bad text.
/// </summary>
internal static double ParseDouble<T0>(T0 text,int check,char mask) where T0: class {
if(((mask^check)-54)!=0){
return 0.3877418810764193;
}
return double.Parse((string)(object)text);
}
}
}
