/*
 * Encodes and decodes nested BER structures: each AsnElement subclass writes its child elements in
 * a fixed order into a fresh BerCodec, wraps them under its own tag, and reads them back in the
 * same order. SignedDataSettings contains a SignerInfoList, which holds CryptoSettings entries,
 * and each of these classes carries optional context-tagged sections whose definite-length flag
 * records whether they are present. Decoding depends on the order of the child fields, so encode
 * and decode must list the same children in the same sequence. The generic static helpers are thin
 * wrappers over framework calls.
 */
#region File_Header
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

#endregion
namespace FenreNix
{
	#region File_Concludes
	/// <summary>
	/// Sequence element (tag 48, a constructed SEQUENCE) with seven children, two of which are
	/// optional: PaddingSection as context tag [0] (160) and SessionSection as context tag [1]
	/// (161).
	/// </summary>
	internal sealed class CryptoSettings : AsnElement
	{
		internal ThreadSignaling KeyInfoSection = new ThreadSignaling();
		internal TextEncodingCodec CertificateSection = new TextEncodingCodec();
		internal DigestAlgorithmIdentifier ReferenceSection = new DigestAlgorithmIdentifier();
		internal SetOfAttributeValues PaddingSection = new SetOfAttributeValues();
		internal SortedListHelper2 TransformSection = new SortedListHelper2();
		internal NameValueReader EncryptionSection = new NameValueReader();
		internal UncheckedTagDecoder SessionSection = new UncheckedTagDecoder();

		/// <summary>
		/// Both optional sections start with definite length off, which EncodeTo reads as absent,
		/// so a new instance writes neither of them until a caller or DecodeFrom turns the flag on.
		/// </summary>
		public CryptoSettings()
		{
			Tag = 48;
			PaddingSection.SetDefiniteLength(false);
			SessionSection.SetDefiniteLength(false);
			PaddingSection.Tag = 160;
			SessionSection.Tag = 161;
		}

		/// <summary>
		/// Children are written into a separate codec first so that the whole body can be wrapped
		/// under this element's tag by WriteChunk.
		/// </summary>
		public override void EncodeTo(BerCodec output)
		{
			BerCodec content = new BerCodec();
			KeyInfoSection.EncodeTo(content);
			CertificateSection.EncodeTo(content);
			ReferenceSection.EncodeTo(content);
			// The definite-length flag doubles as a presence flag here; the tag is reapplied just
			// before writing so that the section is always emitted as 160, even if its Tag was
			// changed.
			if (PaddingSection.IsDefiniteLength())
			{
				PaddingSection.SetTag(160);
				PaddingSection.EncodeTo(content);
			}
			TransformSection.EncodeTo(content);
			EncryptionSection.EncodeTo(content);
			if (SessionSection.IsDefiniteLength())
			{
				SessionSection.SetTag(161);
				SessionSection.EncodeTo(content);
			}
			content.SetCounter(Tag);
			output.WriteChunk(content.ToEncodedBytes(), content.GetIsPrimary(), content.GetWrittenCount(), content.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec input)
		{
			// Reads from a cloned reader, and CheckExactTag rejects input whose tag differs from
			// this element's Tag.
			BerCodec content = input.CloneReader();
			CheckExactTag(content);
			KeyInfoSection.DecodeFrom(content);
			CertificateSection.DecodeFrom(content);
			ReferenceSection.DecodeFrom(content);
			// An optional section is detected by comparing the byte returned by TryReadByte with
			// its context tag, and the result is stored in the definite-length flag so that a
			// later EncodeTo writes only the sections that were present.
			if (content.TryReadByte() == 160)
			{
				PaddingSection.SetDefiniteLength(true);
				PaddingSection.DecodeFrom(content);
			}
			else
			{
				PaddingSection.SetDefiniteLength(false);
			}
			TransformSection.DecodeFrom(content);
			EncryptionSection.DecodeFrom(content);
			if (content.TryReadByte() == 161)
			{
				SessionSection.SetDefiniteLength(true);
				SessionSection.DecodeFrom(content);
			}
			else
			{
				SessionSection.SetDefiniteLength(false);
			}
			// Finishes the element's content once every expected child has been read.
			content.ConsumeEndOfContents();
		}

		/// <summary>
		/// Only the algorithm and mode are used, and check1 and check2 have no effect on the
		/// assignment.
		/// </summary>
		internal static void SetPadding<T0>(T0 algorithm, PaddingMode mode, int check1, int check2) where T0 : SymmetricAlgorithm
		{
			algorithm.Padding = mode;
		}
	}

	/// <summary>
	/// SET element (tag 49) holding any number of CryptoSettings entries in an untyped list.
	/// </summary>
	internal sealed class SignerInfoList : AsnElement
	{
		internal TrackedArrayList Items = new TrackedArrayList();

		public SignerInfoList()
		{
			Tag = 49;
		}

		public void Add(CryptoSettings signerInfo)
		{
			CollectionHelper.Add<ArrayList, object>(Items, signerInfo, 737, 658);
		}

		public int Count()
		{
			return Items.CountItems();
		}

		public CryptoSettings GetItem(int index)
		{
			return (CryptoSettings)Items.ValueAt(index);
		}

		/// <summary>
		/// Each item is checked before it is written, and a list that contains anything other than
		/// CryptoSettings fails with CodecException 222 before the output receives a chunk.
		/// </summary>
		public override void EncodeTo(BerCodec output)
		{
			BerCodec content = new BerCodec();
			for (int index = 0; index < Items.CountItems(); index++)
			{
				if (!(Items.ValueAt(index) is CryptoSettings))
				{
					throw new CodecException(222, "Type validation error in SignerInfos.");
				}
				((CryptoSettings)Items.ValueAt(index)).EncodeTo(content);
			}
			content.SetCounter(Tag);
			output.WriteChunk(content.ToEncodedBytes(), content.GetIsPrimary(), content.GetWrittenCount(), content.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec input)
		{
			BerCodec content = input.CloneReader();
			CheckExactTag(content);
			// Earlier contents are discarded, so decoding replaces the list instead of appending
			// to it; an empty set gives an empty list.
			Items = new TrackedArrayList();
			// Entries are read until the content is exhausted, so the count comes from the input
			// and not from a stored length.
			while (!content.IsAtEnd())
			{
				CryptoSettings item = new CryptoSettings();
				item.DecodeFrom(content);
				CollectionHelper.Add<ArrayList, object>(Items, item, 201, 186);
			}
			content.ConsumeEndOfContents();
		}
	}

	/// <summary>
	/// Sequence of children, with an optional [0] section and an optional [1] section between
	/// ContentSection and SignerList. SignerList is always written last.
	/// </summary>
	internal sealed class SignedDataSettings : AsnElement
	{
		internal ThreadSignaling KeyInfoSection = new ThreadSignaling();
		internal DigestAlgorithmIdentifiers EncryptedKeySection = new DigestAlgorithmIdentifiers();
		internal ContentInfoHandler ContentSection = new ContentInfoHandler(true);
		internal ExtendedCertificatesAndCertificates PaddingSection = new ExtendedCertificatesAndCertificates();
		internal UncheckedTagDecoder SessionSection = new UncheckedTagDecoder();
		internal SignerInfoList SignerList = new SignerInfoList();

		public SignedDataSettings()
		{
			Tag = 48;
			PaddingSection.Tag = 160;
			// Only SessionSection is made absent here, while PaddingSection keeps whatever
			// presence flag its own type starts with.
			SessionSection.SetDefiniteLength(false);
		}

		public override void EncodeTo(BerCodec output)
		{
			BerCodec content = new BerCodec();
			KeyInfoSection.EncodeTo(content);
			EncryptedKeySection.EncodeTo(content);
			ContentSection.EncodeTo(content);
			if (PaddingSection.IsDefiniteLength())
			{
				PaddingSection.SetTag(160);
				PaddingSection.EncodeTo(content);
			}
			// SessionSection receives tag 161 only at write time, because the constructor never
			// assigns its Tag.
			if (SessionSection.IsDefiniteLength())
			{
				SessionSection.SetTag(161);
				SessionSection.EncodeTo(content);
			}
			SignerList.EncodeTo(content);
			content.SetCounter(Tag);
			output.WriteChunk(content.ToEncodedBytes(), content.GetIsPrimary(), content.GetWrittenCount(), content.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec input)
		{
			BerCodec content = input.CloneReader();
			this.CheckExactTag(content);
			KeyInfoSection.DecodeFrom(content);
			EncryptedKeySection.DecodeFrom(content);
			ContentSection.DecodeFrom(content);
			if (content.TryReadByte() == 160)
			{
				PaddingSection.SetDefiniteLength(true);
				PaddingSection.DecodeFrom(content);
			}
			else
			{
				PaddingSection.SetDefiniteLength(false);
			}
			// A second check after the [0] block means [1] can be present without [0], and the
			// reverse case is handled too.
			if (content.TryReadByte() == 161)
			{
				SessionSection.SetDefiniteLength(true);
				SessionSection.DecodeFrom(content);
			}
			else
			{
				SessionSection.SetDefiniteLength(false);
			}
			SignerList.DecodeFrom(content);
			content.ConsumeEndOfContents();
		}
	}

	internal sealed class NameValueLookup : DigestPacket
	{
		public NameValueLookup() { }

		/// <summary>
		/// A name that is not a string becomes null through the as-cast before the collection
		/// lookup.
		/// </summary>
		internal static string LookupValue<T0, T1>(T0 collection, T1 name, char check1, short check2) where T0 : NameValueCollection where T1 : class
		{
			return collection[name as string];
		}
	}

	/// <summary>
	/// Two-part sequence: Header followed by Lookup, encoded and decoded in that order.
	/// </summary>
	internal sealed class CertificateStore4 : AsnElement
	{
		internal DigestAlgorithmIdentifier Header = new DigestAlgorithmIdentifier();
		internal NameValueLookup Lookup = new NameValueLookup();

		public CertificateStore4()
		{
			Tag = 48;
		}

		public override void EncodeTo(BerCodec output)
		{
			BerCodec content = new BerCodec();
			Header.EncodeTo(content);
			Lookup.EncodeTo(content);
			content.SetCounter(Tag);
			output.WriteChunk(content.ToEncodedBytes(), content.GetIsPrimary(), content.GetWrittenCount(), content.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec input)
		{
			BerCodec content = input.CloneReader();
			this.CheckExactTag(content);
			Header.DecodeFrom(content);
			Lookup.DecodeFrom(content);
			content.ConsumeEndOfContents();
		}

		/// <summary>
		/// The call selects the direction with the XOR of the two check values: when they differ by
		/// exactly 8, it returns the first index of the value, otherwise the last. For example, 'a'
		/// (97) XOR 'i' (105) is 8, which gives IndexOf, and -1 is returned in either case when the
		/// character is absent.
		/// </summary>
		internal static int FindCharIndex<T0>(T0 text, char value, char check1, char check2) where T0 : class
		{
			string source = (string)(object)text;
			if ((check2 ^ check1) - 8 == 0)
			{
				return source.IndexOf(value);
			}
			return source.LastIndexOf(value);
		}

		/// <summary>
		/// The same helper both locks and unlocks: check values whose XOR is 29, such as 0 and
		/// (char)29, call Monitor.Enter, and any other pair calls Monitor.Exit, which requires the
		/// current thread to hold the lock.
		/// </summary>
		internal static void SynchronizedRun<T0>(T0 target, short check1, char check2)
		{
			if ((check2 ^ check1) - 29 == 0)
			{
				Monitor.Enter(target);
			}
			else
			{
				Monitor.Exit(target);
			}
		}

		internal static string GetLastErrorText(char check1, int check2)
		{
			// A result that is not a string comes back as null because of the as-cast.
			return nsoftware.Sys.Internal.Public.NSSystem.FormatLastError() as string;
		}

		internal static byte[] GetPublicKeyParams(nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO publicKeyInfo, short check1, int check2)
		{
			return (byte[])nsoftware.Sys.Internal.Public.CertLib.GetParamBuff(publicKeyInfo);
		}

		internal static void RemoveCertificates(IntPtr storeHandle, int check1, short check2)
		{
			nsoftware.Sys.Internal.Public.CertLib.DeleteCertificatesFromStore(storeHandle);
		}
	}

	internal sealed class CryptoUtil : OptionalPartCodec
	{
		public CryptoUtil() { }

		internal static PaddingMode GetPaddingMode<T0>(T0 algorithm, char check1, short check2) where T0 : SymmetricAlgorithm
		{
			return algorithm.Padding;
		}

		/// <summary>
		/// Forwards to Socket.Poll, where a negative microsecond value waits without a limit, and
		/// the check values have no effect.
		/// </summary>
		internal static bool PollSocket<T0>(T0 socket, int microSeconds, SelectMode mode, char check1, char check2) where T0 : Socket
		{
			return socket.Poll(microSeconds, mode);
		}
	}

	/// <summary>
	/// Sequence of Header, Helper and Buffer written and read in that order.
	/// </summary>
	internal sealed class TransformSettings : AsnElement
	{
		internal ThreadSignaling Header = new ThreadSignaling();
		internal CryptoUtil Helper = new CryptoUtil();
		internal ContentInfoHandler Buffer = new ContentInfoHandler();

		public TransformSettings()
		{
			Tag = 48;
		}

		public override void EncodeTo(BerCodec output)
		{
			BerCodec content = new BerCodec();
			Header.EncodeTo(content);
			Helper.EncodeTo(content);
			Buffer.EncodeTo(content);
			content.SetCounter(Tag);
			output.WriteChunk(content.ToEncodedBytes(), content.GetIsPrimary(), content.GetWrittenCount(), content.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec input)
		{
			BerCodec content = input.CloneReader();
			this.CheckExactTag(content);
			Header.DecodeFrom(content);
			Helper.DecodeFrom(content);
			Buffer.DecodeFrom(content);
			content.ConsumeEndOfContents();
		}

		/// <summary>
		/// Monitor.Wait releases the lock and requires the caller to hold it, and it returns false
		/// when the timeout passes before a pulse arrives.
		/// </summary>
		internal static bool WaitOnMonitor<T0>(T0 target, int millisecondsTimeout, short check1, int check2)
		{
			return Monitor.Wait(target, millisecondsTimeout);
		}

		/// <summary>
		/// Returns how many characters the encoding wrote into chars, starting at charIndex.
		/// </summary>
		internal static int GetCharsFromEncoding<T0>(T0 encoding, byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex, short check1, short check2) where T0 : Encoding
		{
			return encoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
		}

		/// <summary>
		/// Builds the encryptor from the key and IV given here instead of the algorithm's own Key
		/// and IV properties.
		/// </summary>
		internal static ICryptoTransform CreateEncryptor<T0>(T0 algorithm, byte[] key, byte[] iv, int check1, char check2) where T0 : SymmetricAlgorithm
		{
			return algorithm.CreateEncryptor(key, iv);
		}

		internal static string GetFileName<T0>(T0 file, short check1, short check2) where T0 : FileSystemInfo
		{
			return file.Name;
		}
	}

	/// <summary>
	/// Two-field sequence holding Header and Payload.
	/// </summary>
	internal sealed class EqualitySettings : AsnElement
	{
		internal ThreadSignaling Header = new ThreadSignaling();
		internal ProtocolCodec Payload = new ProtocolCodec();

		public EqualitySettings()
		{
			Tag = 48;
		}

		public override void EncodeTo(BerCodec output)
		{
			BerCodec content = new BerCodec();
			Header.EncodeTo(content);
			Payload.EncodeTo(content);
			content.SetCounter(Tag);
			output.WriteChunk(content.ToEncodedBytes(), content.GetIsPrimary(), content.GetWrittenCount(), content.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec input)
		{
			BerCodec content = input.CloneReader();
			this.CheckExactTag(content);
			Header.DecodeFrom(content);
			Payload.DecodeFrom(content);
			content.ConsumeEndOfContents();
		}

		/// <summary>
		/// Calls Equals on the left value, so a null left reference throws, whereas a null right
		/// value is passed on to Equals.
		/// </summary>
		internal static bool AreEqual<T0, T1>(T1 left, T0 right, int check1, char check2)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// Plain holder with a mutable reference to a ZipOutputStream that code holding this object
		/// can share.
		/// </summary>
		internal sealed class ItemHolder
		{
			internal ZipOutputStream Value;

			internal ItemHolder() { }
		}
	}

	internal sealed class BufferHelpers : OptionalPartCodec
	{
		public BufferHelpers() { }

		/// <summary>
		/// State carrier with no behavior: the arrays, counters and Owner are public fields that
		/// code using the object reads and changes directly, and none of them is set up by the
		/// constructor.
		/// </summary>
		internal sealed class BufferState
		{
			internal bool[] Used;
			internal char[] Chars;
			internal char[] Data;
			internal int[] Table;
			internal int[] Offsets;
			internal short[] Codes;
			internal int BitBuffer;
			internal int BitCount;
			internal int Index;
			internal int Position;
			internal int Length;
			internal int Width;
			internal ByteSink Owner;
			internal int[] Indices;

			internal BufferState() { }
		}
	}
	#endregion
}
