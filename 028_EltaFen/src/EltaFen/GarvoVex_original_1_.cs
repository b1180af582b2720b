/*
 * Encodes and decodes nested BER structures. On encode, each type writes its children into a fresh
 * BerStream, tags it 48 (SEQUENCE) and appends the result to the outer stream. On decode, it opens
 * a sub-reader, checks the tag, decodes the children in the same order and closes the
 * sub-sequence. An optional trailing member is written only when its IsDefiniteLength flag is set,
 * and Decode sets that flag from whether the next byte is the member's tag. ContentInfoList and
 * SafeContentsList hold repeated items, and SafeBagEntry picks its content decoder from the bag's
 * object identifier.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security;

namespace EltaFen {
	/// <summary>
	/// SEQUENCE of headerInfo, dataInfo and an optional trailing SEQUENCE held in trailerInfo.
	/// </summary>
	internal sealed class AuthSafeEntry : AsnElement {
		internal CertificateKeyHelper headerInfo = new CertificateKeyHelper();

		internal ContentInfoCodec dataInfo = new ContentInfoCodec();

		internal EncryptedDataEntry trailerInfo = new EncryptedDataEntry();

		public AuthSafeEntry() {
			this.tag = 48;
		}

		public override void Encode(BerStream stream) {
			BerStream writer = new BerStream();
			this.headerInfo.Encode(writer);
			this.dataInfo.Encode(writer);
			// trailerInfo's definite-length flag serves as its presence marker, and Decode sets
			// it.
			if (this.trailerInfo.IsDefiniteLength()) {
				this.trailerInfo.Encode(writer);
			}
			writer.SetTagNumber(this.tag);
			stream.AppendEncoded(writer.FinalizeEncoding(), writer.GetIsFinal(), writer.GetWrittenCount(), writer.GetNeedsPadding());
		}

		public override void Decode(BerStream stream) {
			BerStream reader = stream.CreateSubReader();
			ValidateTag(reader);
			this.headerInfo.Decode(reader);
			this.dataInfo.Decode(reader);
			// 48 is the SEQUENCE tag; any other byte marks the trailer as absent, and it stays
			// undecoded.
			if (reader.TryReadByte() == 48) {
				this.trailerInfo.SetDefiniteLength(true);
				this.trailerInfo.Decode(reader);
			}
			else {
				this.trailerInfo.SetDefiniteLength(false);
			}
			reader.CloseSubSequence();
		}

		internal static int CountItems<T0>(T0 list, char marker, short seed) where T0 : ArrayList {
			return list.Count;
		}
	}

	/// <summary>
	/// SEQUENCE of versionInfo, an octet string and an optional INTEGER (tag 2), with the INTEGER's
	/// presence handled like AuthSafeEntry's trailer.
	/// </summary>
	internal sealed class EncryptedDataEntry : AsnElement {
		internal PacketHandler versionInfo = new PacketHandler();

		internal OctetStringValue algorithmInfo = new OctetStringValue();

		internal AsnInteger payloadInfo = new AsnInteger();

		public EncryptedDataEntry() {
			this.tag = 48;
		}

		public override void Encode(BerStream stream) {
			BerStream writer = new BerStream();
			this.versionInfo.Encode(writer);
			this.algorithmInfo.Encode(writer);
			if (this.payloadInfo.IsDefiniteLength()) {
				this.payloadInfo.Encode(writer);
			}
			writer.SetTagNumber(this.tag);
			stream.AppendEncoded(writer.FinalizeEncoding(), writer.GetIsFinal(), writer.GetWrittenCount(), writer.GetNeedsPadding());
		}

		public override void Decode(BerStream stream) {
			BerStream reader = stream.CreateSubReader();
			ValidateTag(reader);
			this.versionInfo.Decode(reader);
			this.algorithmInfo.Decode(reader);
			if (reader.TryReadByte() == 2) {
				this.payloadInfo.SetDefiniteLength(true);
				this.payloadInfo.Decode(reader);
			}
			else {
				this.payloadInfo.SetDefiniteLength(false);
			}
			reader.CloseSubSequence();
		}

		/// <summary>
		/// An accept value that is not a string becomes null through the as cast.
		/// </summary>
		internal static void SetAccept<T0, T1>(T0 request, T1 accept, char marker, short seed) where T0 : HttpWebRequest where T1 : class {
			request.Accept = accept as string;
		}

		internal static string GetAbsoluteUri<T0>(T0 uri, char marker, int seed) where T0 : Uri {
			return uri.AbsoluteUri;
		}

		internal static int CompareDates(DateTime first, DateTime second, short seed, char marker) {
			return DateTime.Compare(first, second);
		}

		internal static double GetTotalDays(ref TimeSpan span, char marker, int seed) {
			return span.TotalDays;
		}

		/// <summary>
		/// A format that is not a string becomes null, which long.ToString treats as general
		/// formatting.
		/// </summary>
		internal static string FormatValue<T0>(ref long value, T0 format, int seed, int check) where T0 : class {
			return value.ToString(format as string);
		}
	}

	/// <summary>
	/// SEQUENCE of any number of ContentInfoCodec items kept in items.
	/// </summary>
	internal sealed class ContentInfoList : AsnElement {
		internal ObjectList items = new ObjectList();

		public ContentInfoList() {
			this.tag = 48;
		}

		public void AddItem(ContentInfoCodec item) {
			ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.items, item, 82, 84);
		}

		public override void Encode(BerStream stream) {
			BerStream writer = new BerStream();
			// Each item is type-checked while writing, and a mismatch throws ArchiveException 222
			// before AppendEncoded, so nothing reaches the outer stream.
			for (int i = 0; i < this.items.t(); i++) {
				if (!(this.items.G(i) is ContentInfoCodec)) {
					throw new ArchiveException(222, "Type validation error in ContentInfos.");
				}
				((ContentInfoCodec)this.items.G(i)).Encode(writer);
			}
			writer.SetTagNumber(this.tag);
			stream.AppendEncoded(writer.FinalizeEncoding(), writer.GetIsFinal(), writer.GetWrittenCount(), writer.GetNeedsPadding());
		}

		public override void Decode(BerStream stream) {
			BerStream reader = stream.CreateSubReader();
			ValidateTag(reader);
			// Decode starts from a new list, so repeated decodes do not accumulate items; an empty
			// SEQUENCE leaves the list empty.
			this.items = new ObjectList();
			while (!reader.IsAtEnd()) {
				ContentInfoCodec item = new ContentInfoCodec();
				item.Decode(reader);
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.items, item, 245, 243);
			}
			reader.CloseSubSequence();
		}

		internal static IPermission AppendPermission<T0, T1>(T1 permissions, T0 permission, char marker, int seed) where T0 : IPermission where T1 : PermissionSet {
			return permissions.AddPermission(permission);
		}

		/// <summary>
		/// Arguments that are not strings reach File.Move as null, which makes it throw
		/// ArgumentNullException.
		/// </summary>
		internal static void MoveFile<T0, T1>(T1 source, T0 destination, short seed, short check) where T0 : class where T1 : class {
			File.Move(source as string, destination as string);
		}

		internal static StackFrame GetStackFrame<T0>(T0 trace, int index, char marker, int seed) where T0 : StackTrace {
			return trace.GetFrame(index);
		}

		internal sealed class ItemHolder {
			internal Kinds.fU[] entries;

			internal ItemHolder() {
			}
		}
	}

	/// <summary>
	/// Same layout as ContentInfoList but holding SafeBagEntry items, with error text naming
	/// SafeContents.
	/// </summary>
	internal sealed class SafeContentsList : AsnElement {
		internal ObjectList items = new ObjectList();

		public SafeContentsList() {
			this.tag = 48;
		}

		public void AddSafeBag(SafeBagEntry bag) {
			ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.items, bag, 373, 371);
		}

		public override void Encode(BerStream stream) {
			BerStream writer = new BerStream();
			for (int i = 0; i < this.items.t(); i++) {
				if (!(this.items.G(i) is SafeBagEntry)) {
					throw new ArchiveException(222, "Type validation error in SafeContents.");
				}
				((SafeBagEntry)this.items.G(i)).Encode(writer);
			}
			writer.SetTagNumber(this.tag);
			stream.AppendEncoded(writer.FinalizeEncoding(), writer.GetIsFinal(), writer.GetWrittenCount(), writer.GetNeedsPadding());
		}

		public override void Decode(BerStream stream) {
			BerStream reader = stream.CreateSubReader();
			ValidateTag(reader);
			this.items = new ObjectList();
			while (!reader.IsAtEnd()) {
				SafeBagEntry bag = new SafeBagEntry();
				bag.SetConstructed(false);
				bag.Decode(reader);
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.items, bag, 265, 271);
			}
			reader.CloseSubSequence();
		}
	}

	/// <summary>
	/// SEQUENCE of a header carrying the bag type identifier, contents under context tag 160 ([0],
	/// constructed), and an optional SET (tag 49).
	/// </summary>
	internal sealed class SafeBagEntry : AsnElement {
		internal SystemHelpers bagHeader = new SystemHelpers();

		internal SelectorCodec bagContents = new SelectorCodec(160);

		internal AttributeSetEncoder bagTrailer = new AttributeSetEncoder();

		public SafeBagEntry() {
			this.tag = 48;
		}

		public override void Encode(BerStream stream) {
			BerStream writer = new BerStream();
			this.bagHeader.Encode(writer);
			this.bagContents.Encode(writer);
			if (this.bagTrailer.IsDefiniteLength()) {
				// The trailer tag is set to 49 (SET) on every encode, whatever it held before.
				this.bagTrailer.SetTag(49);
				this.bagTrailer.Encode(writer);
			}
			writer.SetTagNumber(this.tag);
			stream.AppendEncoded(writer.FinalizeEncoding(), writer.GetIsFinal(), writer.GetWrittenCount(), writer.GetNeedsPadding());
		}

		public override void Decode(BerStream stream) {
			BerStream reader = stream.CreateSubReader();
			ValidateTag(reader);
			this.bagHeader.Decode(reader);
			ArchiveException error = null;
			// The two identifiers are the PKCS #12 shrouded-key bag and certificate bag types, and
			// each selects the decoder passed to SetInner.
			if (S3FileService.S3Location.StringEquals<string, string>(this.bagHeader.D, "1.2.840.113549.1.12.10.1.2", 525, 631)) {
				this.bagContents.SetInner(reader, new PublicTypeChecker());
			}
			else if (S3FileService.S3Location.StringEquals<string, string>(this.bagHeader.D, "1.2.840.113549.1.12.10.1.3", 380, 262)) {
				this.bagContents.SetInner(reader, new ContentTypeHandler());
			}
			else {
				// An unknown identifier does not stop decoding at once: the exception is kept
				// until the trailer check and CloseSubSequence have run.
				error = new ArchiveException(224, EventDispatcher.JoinPair<string, string>("Unrecognized Content-Type object identifier ", this.bagHeader.D, 276, 336));
			}
			if (reader.TryReadByte() == 49) {
				this.bagTrailer.SetDefiniteLength(true);
				this.bagTrailer.Decode(reader);
			}
			else {
				this.bagTrailer.SetDefiniteLength(false);
			}
			reader.CloseSubSequence();
			if (error != null) {
				throw error;
			}
		}
	}
}
