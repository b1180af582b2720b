/*
 * Loads the certificates held in a PKCS7 signed-data blob and returns one of them as a
 * ConfigurationRecord. Emit takes the blob directly or, for store type 11, reads it from a file.
 * LoadCertificates then wraps each entry in the signed data's PaddingSection in a
 * CertificateEntry2. FetchPayload searches those entries, fills the record, and sets the inherited
 * subjectName and digest fields.
 */
using System;
using System.Net.Mail;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace FenreNix {
/// <summary>
/// FetchPayload checks every entry in turn. A subject of "*" or a case-insensitive issuer match
/// replaces the current pick. A normalized substring match counts only while nothing is picked yet.
/// Raw bytes equal to encoded pick that entry and end the loop. For example, with "*" and three
/// entries the third wins, unless encoded equals an earlier entry's bytes. No pick throws error
/// 272.
/// </summary>
internal sealed class Pkcs7SignatureBuilder : CertificateStore, IBusGateway {protected internal Pkcs7SignatureBuilder () {}public override void Emit(int storeType, byte[] store, string option)
	{if (storeType == 11) {FileHandle file = new FileHandle(PemConverter.DecodeDefault(store));
		// A missing file fails with error 303 before any read.
		if (! file.Exists()) throw new CodecException(ConnectionBase.ErrorCode303, "Could not open file (" + file.GetName() + ").");ByteBuffer contents = new ByteBuffer();byte[] buffer = new byte[65536];
		int count = 0;try {
			DeflateReader reader = new DeflateReader(file);
			// Chunks of up to 65536 bytes are appended until ReadBuffer returns zero or less. Any
			// exception while reading becomes error 305, and on success the collected bytes
			// replace store.
			while ((count = reader.ReadBuffer(buffer)) > 0)
			{contents.AppendRange(buffer, 0, count);}reader.Close();}catch (System.Exception ex)
		{throw new CodecException(305, "Could not read file (" + file.GetName() + ").");}store = contents.ToArray();}LoadCertificates(store);}private void LoadCertificates(byte[] blob)
	{ContentInfoHandler info = new ContentInfoHandler();info.Decode(blob);if (! (info.Wrapper.Value is SignedDataSettings)) throw new CodecException(271, "Blob is not a correct PKCS7 structure.");SignedDataSettings content = (SignedDataSettings)info.Wrapper.Value;for (int index = 0; index < content.PaddingSection.GetCount() ; index++) {CertificateEntry2 entry = new CertificateEntry2();entry.Signer = (ExtendedCertificateOrCertificate)content.PaddingSection.Entries.ValueAt(index);CollectionHelper.K<System.Collections.ArrayList, object>(certificates, entry, 990, 941);}}public override ConfigurationRecord FetchPayload(string subject, byte[] encoded)
	{CertificateEntry2 selected = null;for (int index = 0; index < certificates.CountItems() ; index++) {CertificateEntry2 entry = (CertificateEntry2)certificates.ValueAt(index);string issuer = GetIssuerName(entry.Signer);if (StringMatcher.StringEquals<string, string>(subject, "*", '\u0179', '\u016D')) {selected = entry;} else if (PemConverter.EqualsIgnoreCase(issuer, subject)) {selected = entry;} else if (selected == null)
		{if (TextUtilities.IndexOfText<string, string>(SignerInfoHandler.NormalizeText<string>(issuer, 232, 178), SignerInfoHandler.NormalizeText<string>(subject, 749, 695), 524, 615) > -1) selected = entry;}if (PemConverter.BytesEqual(encoded, GetRawData(entry.Signer))) {selected = entry; break;}}ConfigurationRecord record = new ConfigurationRecord();if (selected != null) {subjectName = GetIssuerName(selected.Signer);byte[] raw = GetRawData(selected.Signer);record.SetPayload(raw);record.SetTitle(GetValidFrom(selected.Signer));record.SetContentType(GetValidTo(selected.Signer));record.SetItems(GetExtensions(selected.Signer));record.SetLabel(GetSubjectName(selected.Signer));record.SetSubject(selected.Label);record.SetSummary(GetSignatureAlgorithm(selected.Signer));record.SetCount(GetKeySize(selected.Signer));record.SetKeywords(GetSerialNumber(selected.Signer));record.SetComment(GetSignatureAlgorithmName(selected.Signer));record.SetCategory(subjectName);record.SetOwner(CertificateCodec.ComputeHashBase64("MD5", raw));record.SetAuthor(CertificateCodec.ComputeHashBase64("SHA1", raw));record.SetVersion(GetVersion(selected.Signer));} else throw new CodecException(272, "Cannot find specified certificate.");digest = record.GetPayload();return record;}internal static string FormatMessage<T0, T1>(T1 format, T0 argument, char tag1, short tag2) where T1 : class
	{return string.Format(format as string, argument);}}}
