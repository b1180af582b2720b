/*
 * Encodes and decodes nested BER structures. Each composite element writes its children into a
 * fresh inner BerCodec, then adds the result to the outer codec as one tagged chunk. To decode, it
 * clones a reader, checks the tag, reads the children in the same order and consumes the end of
 * contents. PkcsSequence nests a CertificateSequence, EncryptedContentInfo nests a PkcsSequence,
 * and ExtendedCertificateOrCertificate picks one of those two by the leading tag byte, while the
 * two set classes hold lists of entries. Static helpers sit alongside: each calls a library or
 * platform method only when two key arguments XOR to a fixed value, and otherwise returns a fixed
 * fallback or does nothing.
 */
namespace FenreNix {
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using nsoftware.Sys.Internal.Public;

/// <summary>
/// A SEQUENCE (tag 48, the BER SEQUENCE tag) of Header, Payload and Footer. EncodeTo and DecodeFrom
/// visit these fields in the same order, so reordering one method without the other breaks round
/// trips.
/// </summary>
internal sealed class CertificateSequence : AsnElement {
	internal SignerInfoHandler Header = new SignerInfoHandler();
	internal OptionalPartCodec Payload = new OptionalPartCodec();
	internal BufferPacket Footer = new BufferPacket();
	/// <summary>
	/// Returns the same Header instance, so a change made through E is a change to Header.
	/// </summary>
	internal SignerInfoHandler E { get { return Header; } }

	public CertificateSequence() {
		this.Tag = 48;
	}

	public override void EncodeTo(BerCodec codec) {
		BerCodec inner = new BerCodec();

		this.Header.EncodeTo(inner);
		this.Payload.EncodeTo(inner);
		this.Footer.EncodeTo(inner);

		// The tag is set only after every child is written, so the chunk passed to WriteChunk
		// carries the byte count and flags that those children produced.
		inner.SetCounter(this.Tag);
		codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
	}

	public override void DecodeFrom(BerCodec codec) {
		BerCodec inner = (BerCodec)codec.CloneReader();
		// The tag check runs on the cloned reader before any child is read.
		CheckExactTag(inner);

		this.Header.DecodeFrom(inner);
		this.Payload.DecodeFrom(inner);
		this.Footer.DecodeFrom(inner);

		// Runs after the last child, so all three fields must be read first.
		inner.ConsumeEndOfContents();
	}

	internal static string UrlEncodeValue(byte[] value, char key1, char key2) {
		// Returns null unless key1 XOR key2 equals 81; for example, 'A' (65) with 16 gives 81 and
		// reaches UrlEncode.
		if (((key1 ^ key2) - 81) != 0) {
			return null;
		}
		return HttpUtility.UrlEncode(value);
	}

	internal static void RemoveEntry<TItem, TList>(TList list, TItem item, char key1, char key2) where TList : ArrayList {
		// The item is removed only when the keys XOR to 78; any other pair leaves the list
		// untouched.
		if (((key1 ^ key2) - 78) == 0) {
			list.Remove((object)item);
		}
	}

	internal static void ConfigurePreAuth<TRequest>(TRequest request, bool enabled, short key1, short key2) where TRequest : WebRequest {
		// PreAuthenticate is assigned only when the keys XOR to 65; otherwise the request keeps
		// its current setting.
		if (((key2 ^ key1) - 65) == 0) {
			request.PreAuthenticate = enabled;
		}
	}
}

internal sealed class BlobReader : OptionalPartCodec {
	public BlobReader() {
	}

	internal static CRYPT_BLOB ReadBlob<TBlob>(TBlob blob, int key1, char key2) where TBlob : CAPIBlob {
		// Any key pair not XORing to 23 yields an empty default CRYPT_BLOB without touching blob.
		if (((key1 ^ key2) - 23) != 0) {
			return default(CRYPT_BLOB);
		}
		return blob.GetBlob();
	}
}

/// <summary>
/// A tag-48 SEQUENCE of Version, Content and Trailer, encoded and decoded in that order.
/// </summary>
internal sealed class PkcsSequence : AsnElement {
	internal ThreadSignaling Version = new ThreadSignaling();
	internal CertificateSequence Content = new CertificateSequence();
	internal UncheckedTagDecoder Trailer = new UncheckedTagDecoder();

	public PkcsSequence() {
		this.Tag = 48;
	}

	public override void EncodeTo(BerCodec codec) {
		BerCodec inner = new BerCodec();

		this.Version.EncodeTo(inner);
		this.Content.EncodeTo(inner);
		this.Trailer.EncodeTo(inner);

		inner.SetCounter(this.Tag);
		codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
	}

	public override void DecodeFrom(BerCodec codec) {
		BerCodec inner = (BerCodec)codec.CloneReader();
		CheckExactTag(inner);

		this.Version.DecodeFrom(inner);
		this.Content.DecodeFrom(inner);
		this.Trailer.DecodeFrom(inner);

		inner.ConsumeEndOfContents();
	}

	internal static int CompareStrings<TRight, TLeft>(TLeft left, TRight right, char key1, short key2) where TRight : class where TLeft : class {
		// A key mismatch returns the constant 15 instead of a comparison. On a match both
		// arguments are cast to string, so a non-string argument throws InvalidCastException.
		if (((key1 ^ key2) - 34) != 0) {
			return 15;
		}
		return ((string)(object)left).CompareTo((string)(object)right);
	}

	internal static void FreeCertificateChain(nint chain, char key1, short key2) {
		// The chain is freed only when the keys XOR to 84; otherwise it is left as is.
		if (((key1 ^ key2) - 84) == 0) {
			WinSSL.CertFreeCertificateChain(chain);
		}
	}
}

/// <summary>
/// A tag-48 SEQUENCE of Sequence, Blob and Body. ExtendedCertificateOrCertificate retags it 160
/// when it decodes one as a choice.
/// </summary>
internal sealed class EncryptedContentInfo : AsnElement {
	internal PkcsSequence Sequence = new PkcsSequence();
	internal BlobReader Blob = new BlobReader();
	internal BufferPacket Body = new BufferPacket();

	public EncryptedContentInfo() {
		this.Tag = 48;
	}

	public override void EncodeTo(BerCodec codec) {
		BerCodec inner = new BerCodec();

		this.Sequence.EncodeTo(inner);
		this.Blob.EncodeTo(inner);
		this.Body.EncodeTo(inner);

		inner.SetCounter(this.Tag);
		codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
	}

	public override void DecodeFrom(BerCodec codec) {
		BerCodec inner = (BerCodec)codec.CloneReader();
		CheckExactTag(inner);

		this.Sequence.DecodeFrom(inner);
		this.Blob.DecodeFrom(inner);
		this.Body.DecodeFrom(inner);

		inner.ConsumeEndOfContents();
	}

	internal static void SetCipherMode<TAlgorithm>(TAlgorithm algorithm, CipherMode mode, int key1, int key2) where TAlgorithm : SymmetricAlgorithm {
		// Mode changes only when the keys XOR to 111.
		if (((key2 ^ key1) - 111) == 0) {
			algorithm.Mode = mode;
		}
	}

	internal static nint ResolveCertContext(nint handle, short key1, short key2) {
		// The XOR minus 110 picks the call: key1 0 with key2 110 gives 0, so GetChainElem; key2
		// 111 gives 1, so GetCertContext; any other result returns handle unchanged.
		switch ((key2 ^ key1) - 110) {
			case 0:
				return CertMgrLib.GetChainElem(handle);
			case 1:
				return CertMgrLib.GetCertContext(handle);
			default:
				return handle;
		}
	}

	internal static bool DeleteCertFromStore(nint certificate, int key1, char key2) {
		// A key mismatch reports true without deleting anything.
		if (((key2 ^ key1) - 2) != 0) {
			return true;
		}
		return WinSSL.CertDeleteCertificateFromStore(certificate);
	}
}

/// <summary>
/// Holds at most one of two choices, selected on decode by the first byte read.
/// </summary>
internal sealed class ExtendedCertificateOrCertificate : PrimitiveElement {
	public const int ErrorCode = 226;
	internal CertificateSequence SequenceChoice = null;
	internal EncryptedContentInfo BodyChoice = null;

	public ExtendedCertificateOrCertificate() {
	}

	public override void EncodeTo(BerCodec codec) {
		// Encoding with neither choice set throws error 226. If both are set, SequenceChoice is
		// written and BodyChoice is ignored.
		bool specified = SequenceChoice != null || BodyChoice != null;
		if (!specified) {
			throw new CodecException(ErrorCode, "None of the choices were specified in ExtendedCertificateOrCertificate.");
		}
		if (SequenceChoice != null) {
			SequenceChoice.EncodeTo(codec);
		}
		else if (BodyChoice != null) {
			BodyChoice.EncodeTo(codec);
		}
	}

	public override void DecodeFrom(BerCodec codec) {
		// Both choices are cleared first, so a value from an earlier decode never survives a new
		// one.
		SequenceChoice = null;
		BodyChoice = null;
		if (codec.TryReadByte() == 160) {
			BodyChoice = new EncryptedContentInfo();
			// Replaces the 48 set by the EncryptedContentInfo constructor, so this element carries
			// the 160 tag that was just read.
			BodyChoice.Tag = 160;
			BodyChoice.DecodeFrom(codec);
		}
		else if (codec.TryReadByte() == 48) {
			SequenceChoice = new CertificateSequence();
			SequenceChoice.DecodeFrom(codec);
		}
		else {
			// Any leading byte other than 160 or 48 is rejected with error 222.
			throw new CodecException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
		}
	}

	internal static Encoding GetEncoding(short key1, short key2) {
		// Returns UTF-8 only for keys XORing to 118, and null otherwise.
		if (((key2 ^ key1) - 118) != 0) {
			return null;
		}
		return Encoding.UTF8;
	}
}

/// <summary>
/// A SET (tag 49) of ExtendedCertificateOrCertificate entries, written in list order.
/// </summary>
internal sealed class ExtendedCertificatesAndCertificates : AsnElement {
	internal TrackedArrayList Entries = new TrackedArrayList();

	public ExtendedCertificatesAndCertificates() {
		this.Tag = 49;
	}

	public void AddExtendedEntry(ExtendedCertificateOrCertificate entry) {
		CollectionHelper.AddItem<ArrayList, object>(this.Entries, entry, 601, 554);
	}

	public int GetCount() {
		int count = this.Entries.CountItems();
		return count;
	}

	public override void EncodeTo(BerCodec codec) {
		BerCodec inner = new BerCodec();
		for (int index = 0; index < this.Entries.CountItems(); index++) {
			// An entry that isn't an AsnElement stops encoding with error 222 before anything for
			// it is written.
			if (!(this.Entries.ValueAt(index) is AsnElement)) {
				throw new CodecException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
			}
			((ExtendedCertificateOrCertificate)this.Entries.ValueAt(index)).EncodeTo(inner);
		}

		inner.SetCounter(this.Tag);
		codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
	}

	public override void DecodeFrom(BerCodec codec) {
		BerCodec inner = (BerCodec)codec.CloneReader();
		CheckExactTag(inner);
		// Decoding discards any existing entries; an empty set decodes to a list with zero
		// entries.
		this.Entries = new TrackedArrayList();
		while (!inner.IsAtEnd()) {
			ExtendedCertificateOrCertificate entry = new ExtendedCertificateOrCertificate();
			entry.DecodeFrom(inner);
			CollectionHelper.AddItem<ArrayList, object>(this.Entries, entry, 196, 183);
		}
		inner.ConsumeEndOfContents();
	}

	internal static char ToUpperChar(char value, int key1, char key2) {
		// Keys not XORing to 84 return the character unchanged.
		if (((key1 ^ key2) - 84) != 0) {
			return value;
		}
		return char.ToUpper(value);
	}

	internal static string GetQueryString<TRequest>(TRequest request, int key1, char key2) where TRequest : HttpWorkerRequest {
		// Null is returned unless the keys XOR to 44.
		if (((key1 ^ key2) - 44) != 0) {
			return null;
		}
		return request.GetQueryString();
	}
}

/// <summary>
/// Adds no members of its own beyond ToLowerCase; its encoding comes from OptionalPartCodec.
/// </summary>
internal sealed class DigestAlgorithmIdentifier : OptionalPartCodec {
	public DigestAlgorithmIdentifier() {
	}

	internal static string ToLowerCase<TText, TInfo>(TInfo info, TText text, int key1, char key2) where TText : class where TInfo : TextInfo {
		// Returns null on a key mismatch. On a match, text is cast to string before lowering, so a
		// non-string throws.
		if (((key2 ^ key1) - 57) != 0) {
			return null;
		}
		return info.ToLower((string)(object)text);
	}
}

/// <summary>
/// A tag-49 SET of DigestAlgorithmIdentifier entries, built the same way as
/// ExtendedCertificatesAndCertificates.
/// </summary>
internal sealed class DigestAlgorithmIdentifiers : AsnElement {
	internal TrackedArrayList Entries = new TrackedArrayList();

	public DigestAlgorithmIdentifiers() {
		this.Tag = 49;
	}

	public void AddDigest(DigestAlgorithmIdentifier digest) {
		CollectionHelper.AddItem<ArrayList, object>(this.Entries, digest, 761, 650);
	}

	public int GetCount() {
		int count = this.Entries.CountItems();
		return count;
	}

	/// <summary>
	/// Casts the stored object, so an entry of another type throws InvalidCastException.
	/// </summary>
	public DigestAlgorithmIdentifier GetAlgorithm(int index) {
		return (DigestAlgorithmIdentifier)this.Entries.ValueAt(index);
	}

	public override void EncodeTo(BerCodec codec) {
		BerCodec inner = new BerCodec();
		for (int index = 0; index < this.Entries.CountItems(); index++) {
			// Only DigestAlgorithmIdentifier entries pass this check; any other entry raises error
			// 222.
			if (!(this.Entries.ValueAt(index) is DigestAlgorithmIdentifier)) {
				throw new CodecException(222, "Type validation error in DigestAlgorithmIdentifiers.");
			}
			((DigestAlgorithmIdentifier)this.Entries.ValueAt(index)).EncodeTo(inner);
		}

		inner.SetCounter(this.Tag);
		codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
	}

	public override void DecodeFrom(BerCodec codec) {
		BerCodec inner = (BerCodec)codec.CloneReader();
		CheckExactTag(inner);
		this.Entries = new TrackedArrayList();
		while (!inner.IsAtEnd()) {
			DigestAlgorithmIdentifier digest = new DigestAlgorithmIdentifier();
			digest.DecodeFrom(inner);
			CollectionHelper.AddItem<ArrayList, object>(this.Entries, digest, 130, 241);
		}
		inner.ConsumeEndOfContents();
	}
}

internal sealed class NameValueReader : DigestPacket {
	public NameValueReader() {
	}

	internal static string GetHeaderValue<TCollection>(TCollection collection, int index, short key1, char key2) where TCollection : NameValueCollection {
		// On matching keys (XOR 62) this returns the key at index, not its value.
		if (((key2 ^ key1) - 62) != 0) {
			return null;
		}
		return collection.GetKey(index);
	}
}

internal sealed class SortedListHelper2 : OptionalPartCodec {
	public SortedListHelper2() {
	}

	internal static void RemoveSortedEntry<TKey, TList>(TList list, TKey key, short key1, short key2) where TList : SortedList {
		// The key is removed only when the keys XOR to 45.
		if (((key1 ^ key2) - 45) == 0) {
			list.Remove((object)key);
		}
	}

	internal static Oid GetOid<TData>(TData data, int key1, char key2) where TData : AsnEncodedData {
		// Returns data's Oid only for keys XORing to 72, and null otherwise.
		if (((key1 ^ key2) - 72) != 0) {
			return null;
		}
		return data.Oid;
	}
}
}
