/*
 * Decodes and encodes ASN.1 BER/DER elements, and can resume decoding when a message arrives in
 * pieces. Decode reads the header first, then the content, and calls PostProcess once the element
 * is complete. Each element keeps its own flags and counts, so a partly received element can be
 * passed the next buffer and carry on from where it stopped. The constructed type decodes its
 * children one after another, carrying a running byte count across calls. Encoding goes the other
 * way: each subtype writes its tag and value to an Asn1Reader, and Encode returns the result. A
 * few small generic static wrappers around framework calls sit on some of the element types.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SFTPConnector10U
{
	/// <summary>
	/// Base for constructed types such as SET or SEQUENCE. The default tag 49 (0x31) is a
	/// constructed SET, and the subtype supplies the child element through CreateChildElement.
	/// </summary>
	internal abstract class AsnConstructedElement : AsnElement
	{
		internal ObjectList Children;
		/// <summary>
		/// J holds the content bytes consumed by completed children so far, which keeps the count
		/// correct when decoding resumes on a later buffer.
		/// </summary>
		private AesEncryptor.StateHolder offsetState;

		public abstract override void WriteTo(Asn1Reader writer);
		protected internal abstract AsnElement CreateChildElement();

		public AsnConstructedElement()
		{
			offsetState = new AesEncryptor.StateHolder();
			int start = 0;
			offsetState.J = start;
			Children = new ObjectList();
			Tag = 49;
		}

		public void AddChild(AsnElement child)
		{
			CipherDecryptor.AppendItem<ArrayList, object>(Children, child, 'ɥ', 'ɛ');
		}

		public int ChildCount()
		{
			int count = Children.GetCount();
			return count;
		}

		public AsnElement GetChild(int index)
		{
			object child = Children.GetElementAt(index);
			return child as AsnElement;
		}

		// Decoding constructed ASN.1 types
		protected internal override int DecodeContent(byte[] data, int offset)
		{
			AsnElement child;

			while (!IsComplete)
			{
				int count = Children.GetCount();
				// A new child is started only when there are no children yet or the last one has
				// finished. Otherwise the last, half-decoded child is resumed with the new data.
				bool createNew = count <= 0 || GetChild(count - 1).IsComplete;

				if (!createNew)
				{
					child = GetChild(count - 1);
				}
				else
				{
					// In indefinite form a 00 00 pair where a new child would start closes the set.
					if (IsIndefinite && offset + 1 < data.Length && ReadByteAt(data, offset) == 0 && ReadByteAt(data, offset + 1) == 0)
					{
						IsComplete = true;
						ContentLength = offsetState.J;
						offset += 2;
						continue;
					}

					child = CreateChildElement();
					CipherDecryptor.AppendItem<ArrayList, object>(Children, child, 'c', ']');
				}

				// Tag checking is turned off so that children of any type are accepted. After
				// decoding, UseDecodedTag copies the tag that was actually read.
				child.SetValidateTag(false);
				offset = child.Decode(data, offset);
				bool childComplete = child.IsComplete;

				if (!childComplete)
				{
					// The child needs more data. The returned offset lets the caller feed the
					// rest, and the same child is picked up again next time.
					return offset;
				}

				child.UseDecodedTag();
				// The child's full size is added to the running count, plus 2 for its own 00 00
				// terminator if it used indefinite length. The offset itself was already moved on
				// by child.Decode.
				offset = AdvanceOffset(child.HeaderLength + child.ContentLength + (child.IsIndefinite ? 2 : 0), data, offset);
			}

			return offset;
		}

		/// <summary>
		/// Adds length to the consumed count and decides whether the set is finished. Example: a
		/// definite set of length 6 holding two 3-byte children reaches J=3, which is below 6, and
		/// then J=6, which marks it complete. An indefinite set finishes instead when a 00 00 pair
		/// follows, and that pair is skipped.
		/// </summary>
		protected internal int AdvanceOffset(int length, byte[] data, int offset)
		{
			int result;

			int consumed = offsetState.J + length;
			offsetState.J = consumed;
			bool check = !IsIndefinite;

			if (!check)
			{
				check = data.Length <= offset + 1 || ReadByteAt(data, offset) != 0 || ReadByteAt(data, offset + 1) != 0;

				if (!check)
				{
					IsComplete = true;
					ContentLength = offsetState.J;
					offset += 2;
				}
			}
			else
			{
				check = offsetState.J < ContentLength;
				if (!check)
				{
					IsComplete = true;
				}
			}

			result = offset;
			return result;
		}
	}

	internal class AsnElement
	{
		internal bool WasEncoded;
		internal bool IsValidated;
		internal bool HasLeadingZero;
		internal bool IsCorrupted;
		internal bool IsEncodedLength;
		internal bool IsDirty;
		/// <summary>
		/// Tag holds the expected or encoding tag. DecodedTag holds the first byte actually read.
		/// </summary>
		internal int Tag = 5;
		internal byte[] Content = new byte[0];
		internal bool ValidateTag = true;
		internal bool AcceptsInput = true;
		internal int HeaderLength = 0;
		internal int DecodedTag = 0; // Value of 1-st tag byte
		internal int ContentLength = 0; // Value of length field
		internal bool IsIndefinite = false; // TRUE if indefinite length encoding is used
		internal bool HeaderDecoded = false; // TRUE if the header has been decoded
		internal bool IsComplete = false; // TRUE if the entire ASN.1 object has been received

		public void SetTag(int tag)
		{
			this.Tag = tag;
		}

		public void SetValidateTag(bool validate)
		{
			ValidateTag = validate;
		}

		public void SetAcceptsInput(bool accepts)
		{
			AcceptsInput = accepts;
		}

		public bool GetAcceptsInput()
		{
			bool accepts = AcceptsInput;
			return accepts;
		}

		public virtual void WriteTo(Asn1Reader writer)
		{
			writer.D(Content, Tag);
		}

		/// <summary>
		/// Decodes a buffer from offset 0 that must hold the whole element. A buffer that leaves
		/// the element incomplete raises an exception.
		/// </summary>
		public void DecodeOrThrow(byte[] data)
		{
			Decode(data, 0);
			bool complete = IsComplete;
			if (!complete)
			{
				throw new SftpException2(447, "No more data.");
			}
		}

		/// <summary>
		/// Add data buffer into a partially decoded ASN.1 message.
		/// Assumption: ASN.1 tags and lengths are completely inside the supplied data buffers. 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public virtual int Decode(byte[] data, int offset)
		{
			int result;

			// Called again on a finished element, this returns the offset without consuming
			// anything.
			bool check = !IsComplete;
			if (!check)
			{
				result = offset; // Everything has been decoded already.
			}
			else
			{
				check = HeaderDecoded;
				if (!check)
				{
					offset = DecodeHeader(data, offset);
					check = HeaderDecoded;
					if (!check)
					{
						return offset; // Not enough data to decode the header
					}

					// A definite length of zero completes the element at once. PostProcess and the
					// tag check are skipped, so Content stays as it was.
					check = IsIndefinite || ContentLength != 0;
					if (!check)
					{
						IsComplete = true; // Header contains the entire ASN.1 message (NULL or SEQUENCE of length 0)
						return offset;
					}

					check = ValidateTag; // Verify the tag
					if (check)
					{
						CheckTagMatches();
					}
				}

				offset = DecodeContent(data, offset); // Decode the content

				check = !IsComplete;
				if (!check)
				{
					PostProcess(); // Get the processed object
				}

				result = offset;
			}

			return result;
		}

		/// <summary>
		/// Process ASN type contents.
		/// Returns the position into the data buffer after the processed content.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		protected internal virtual int DecodeContent(byte[] data, int offset)
		{
			bool check = !IsIndefinite;
			if (!check)
			{
				throw new SftpException2(702, "Not implemented.");
			}

			// A definite element is sliced only when all ContentLength bytes are in this buffer.
			// Otherwise the offset is returned unchanged and the caller retries with more data.
			check = HeaderDecoded && offset + ContentLength <= data.Length;
			if (!check)
			{
				return offset; // Need more data anyway
			}

			Content = PemCodec.Slice(data, offset, ContentLength);

			offset += ContentLength;
			IsComplete = true;

			// Content is never indefinite here, so this call only sets the completion flag.
			offset = DecodeEndOfContent(data, offset);
			return offset;
		}

		/// <summary>
		/// Can be overridden to cast underlying ASN type into the specific ASN type
		/// </summary>
		protected internal virtual void PostProcess()
		{
		}

		/// <summary>
		/// Get ASN header fields
		/// Returns position into the data buffer after the processed header.
		/// 
		/// Assumptions: 
		/// header size can not be larger than 7 bytes as per the definition of ASN.1 object length
		/// indefinite length is not supported for primitive values
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public int DecodeHeader(byte[] data, int offset)
		{
			int index;
			int lengthByte;
			int result;
			int headerBytes;

			// Check the remaining buffer size
			bool check = data.Length - offset >= 2;
			// At least a tag byte and a length byte are needed. With fewer, nothing is consumed.
			if (!check)
			{
				result = offset;
			}
			else
			{
				DecodedTag = ReadByteAt(data, offset++);
				headerBytes = 1; // Number of processed header bytes

				check = (DecodedTag & 31) == 31; // Multi-byte tags (5 first bits of tag == B11111) are not supported
				if (check)
				{
					throw new SftpException2(305, "Unsupported version.");
				}

				lengthByte = ReadByteAt(data, offset++);
				headerBytes++;
				// A tag byte and length byte that are zero apart from bit 0x20 are taken as an
				// end-of-contents marker. The element is marked complete and HeaderDecoded is left
				// unset.
				IsComplete = (DecodedTag & -33) == 0 && (lengthByte & -33) == 0; // End-of-contents marker

				check = !IsComplete;
				if (!check)
				{
					result = offset;
				}
				else
				{
					// Short form: a length byte below 128 is the length itself.
					check = (lengthByte & 128) > 0;
					if (!check)
					{
						ContentLength = lengthByte;
					}
					else
					{
						// Long form: the low 7 bits give how many length bytes follow. Zero means
						// indefinite length.
						lengthByte = (byte) (lengthByte & -129);
						IsIndefinite = (lengthByte == 0); // Zero length bytes indicate indefinite length encoding
						check = !IsIndefinite;

						if (!check)
						{
							// Indefinite length - no further information in the header
							HeaderDecoded = true; // Since all information is processed the flag is TRUE
							HeaderLength = headerBytes;
							return offset; // Nothing left to process in this header
						}

						check = lengthByte <= 4; // Not more than 4 bytes for a length
						if (!check)
						{
							throw new SftpException2(446, "Error decoding.");
						}

						ContentLength = 0;
						check = offset + lengthByte <= data.Length; // Have enough data in the buffer
						if (!check)
						{
							// The length bytes are not all in the buffer. Subtracting 2 rewinds
							// past the tag and first length byte so the whole header is read again
							// on the next call.
							return offset - 2; // Not enough data to decode the header
						}

						index = 0;
						while (index < lengthByte)
						{
							// The length is read big-endian. For example, 82 01 2C gives
							// (1<<8)|0x2C = 300, with HeaderLength 4 once the tag byte is counted.
							ContentLength = (ContentLength << 8) | ReadByteAt(data, offset++);
							headerBytes++;
							index++;
						}

						// Four length bytes with the top bit set shift into a negative int, and
						// such a length is rejected.
						check = ContentLength >= 0; // Length must fit into a non-negative int
						if (!check)
						{
							throw new SftpException2(446, "Error decoding.");
						}
					}

					HeaderDecoded = true;
					HeaderLength = headerBytes; // Updates a number of processed header bytes
					result = offset;
				}
			}

			return result;
		}

		// Convert a byte into unsigned integer
		protected internal int ReadByteAt(byte[] data, int offset)
		{
			int value = data[offset] & 255;
			return value;
		}

		public byte[] GetValueBytes()
		{
			EncodedValue encoded = Encode();
			byte[] bytes = encoded.Bytes;
			return bytes;
		}

		/// <summary>
		/// Runs the subtype's WriteTo on a fresh writer and returns the writer's built result cast
		/// to EncodedValue.
		/// </summary>
		public EncodedValue Encode()
		{
			Asn1Reader writer = new Asn1Reader();
			WriteTo(writer);
			EncodedValue encoded = (EncodedValue)writer.BuildEncoded();
			return encoded;
		}

		/// <summary>
		/// Verifies that the decoded tag matches the expected tag
		/// </summary>
		protected internal void CheckTagMatches()
		{
			// The constructed bit 0x20 is masked off on both sides, so for example 0x30 and 0x10
			// count as the same type.
			int found = DecodedTag & -33;
			bool matches = found == (Tag & -33);
			if (!matches)
			{
				int code = 222;
				object[] parts = new object[4];
				parts[0] = "ASN type mismatch. Expected: ";
				parts[1] = Tag;
				parts[2] = " Found: ";
				parts[3] = DecodedTag;
				throw new SftpException2(code, SftpConnectorException.JoinToString(parts, 372, 316));
			}
		}

		public void UseDecodedTag()
		{
			Tag = DecodedTag;
		}
		
		/// <summary>
		/// Skip ASN encapsulation
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public int DecodeEndOfContent(byte[] data, int offset)
		{
			// Definite-length elements are simply marked complete. Indefinite ones must be
			// followed by 00 00.
			bool check = !IsIndefinite;

			if (!check)
			{
				check = offset + 1 < data.Length; // Check if we have 2 bytes: 0x00 0x00 which indicate the end of Indef. DER object
				if (!check)
				{
					// Fewer than two bytes remain, so the offset is returned and IsComplete is
					// left as it was, which lets a later call check for the terminator.
					return offset;
				}

				check = ReadByteAt(data, offset) != 0 || ReadByteAt(data, offset + 1) != 0;

				if (!check)
				{
					offset += 2;
				}
				else
				{
					throw new SftpException2(446, "Error decoding.");
				}
			}

			IsComplete = true;

			return offset;
		}

		internal static bool TryParseDateTime<T0, T1>(T0 text, T1 provider, DateTimeStyles styles, ref DateTime result, char key1, short key2) where T0 : class where T1 : IFormatProvider
		{
			// text is cast to string through object, so passing anything other than a string
			// throws InvalidCastException.
			bool parsed = DateTime.TryParse((string) (object) text, (IFormatProvider) provider, styles, out result);
			return parsed;
		}
	}

	internal sealed class AsnUtcTimeElement : AsnElement
	{
		internal static char[] SeparatorChars;
		internal string TimeText = "";

		public AsnUtcTimeElement()
		{
			Tag = 23;
			SetValidateTag(false);
		}

		// Set the ASN type depending on year
		public void SelectUtcTimeTag()
		{
			TimeText = CurrentTimeText();
			// A 13-character text is the yyMMddHHmmss form plus "Z" and uses UTCTime (23). Any
			// other length uses GeneralizedTime (24).
			bool longForm = Strings.Len(TimeText) != 13;
			if (!longForm)
			{
				Tag = 23;
			}
			else
			{
				Tag = 24;
			}
		}

		private static string CurrentTimeText()
		{
			// Years before 2050 are written with a two-digit year, and later years with four
			// digits. The year test and each formatted value come from separate ComputeTimestamp
			// calls.
			bool shortForm = HmacMd5Hash.ComputeTimestamp(399, 492).Year < 2050;
			object text = shortForm
				? (object) StringJoiner.JoinStrings<string, string>(HmacMd5Hash.ComputeTimestamp(943, 972).ToString("yyMMddHHmmss", (IFormatProvider) CharDecoder.J('ǥ', 'Ǹ')), "Z", 588, 'Ⱦ')
				: (object) StringJoiner.JoinStrings<string, string>(HmacMd5Hash.ComputeTimestamp(209, 178).ToString("yyyyMMddHHmmss", (IFormatProvider) CharDecoder.J('̚', '̇')), "Z", 741, 'ʗ');

			return text as string;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			writer.D(PemCodec.EncodeUtf8(TimeText), Tag);
		}

		/// <summary>
		/// The decoded bytes are read as UTF-8 text. Because the tag is not validated, the decoded
		/// tag is kept, whether it was UTCTime or GeneralizedTime.
		/// </summary>
		protected internal override void PostProcess()
		{
			TimeText = PemCodec.BytesToUtf8Text(Content);
			Tag = DecodedTag;
		}
	}

	/// <summary>
	/// Writes through the octet-string WriteTo, using IA5String tag 22.
	/// </summary>
	internal sealed class AsnIa5StringElement : AsnOctetStringElement
	{
		public AsnIa5StringElement()
		{
			Tag = 22;
		}

		internal static string[] FindFiles<T0, T1>(T1 directory, T0 pattern, short key1, int key2) where T0 : class where T1 : class
		{
			// Both generic arguments are cast to string through object before Directory.GetFiles
			// does the search.
			string[] files = Directory.GetFiles((string) (object) directory, (string) (object) pattern);
			return files;
		}
	}

	internal class AsnOctetStringElement : AsnElement
	{
		public AsnOctetStringElement()
		{
			Tag = 4;
		}

		public AsnOctetStringElement(byte[] content)
		{
			Tag = 4;
			Content = content;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			writer.D(Content, Tag);
		}
	}

	internal sealed class AsnBitStringElement : AsnElement
	{
		public AsnBitStringElement()
		{
			Tag = 3;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			// Writes through the writer's P method, where the other string types use D.
			writer.P(Content, Tag);
		}

		internal static int CompareStrings<T0, T1>(T0 first, T1 second, bool ignoreCase, int key1, short key2) where T0 : class where T1 : class
		{
			int comparison = string.Compare((string) (object) first, (string) (object) second, ignoreCase);
			return comparison;
		}

		/// <summary>
		/// Ends a pending asynchronous receive on the socket and returns the number of bytes it
		/// received.
		/// </summary>
		internal static int CompleteReceive<T0, T1>(T0 socket, T1 result, int key1, short key2) where T0 : Socket where T1 : IAsyncResult
		{
			int received = socket.EndReceive((IAsyncResult) result);
			return received;
		}

		internal static CultureInfo GetInvariantCulture(short key1, int key2)
		{
			CultureInfo culture = CultureInfo.InvariantCulture;
			return culture;
		}
	}

	internal class AsnIntegerElement : AsnElement
	{
		internal int IntegerValue;

		public AsnIntegerElement()
		{
			Tag = 2;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			writer.w(IntegerValue, Tag);
		}
		
		protected internal override void PostProcess()
		{
			// The value must fit an int, so more than 4 content bytes are rejected. The element
			// has reached this point only with a non-zero definite length, so Content[0] exists.
			bool valid = ContentLength <= 4;
			int index;
			if (!valid)
			{
				throw new SftpException2(446, "Error decoding.");
			}

			// The value is sign-extended from the high bit of the first byte. For example, FF 7F
			// starts at -1, stays -1 after FF, and then becomes (-1<<8)|0x7F = -129. Bytes 01 00
			// give 256.
			IntegerValue = (Content[0] & 128) != 0 ? -1 : 0;
			index = 0;
			while (index < ContentLength)
			{
				IntegerValue = (IntegerValue << 8) | (Content[index] & 255);
				index++;
			}
		}

		internal static void SetPropertyValue<T0, T1, T2>(T0 property, T2 target, T1 value, object[] index, int key1, short key2) where T0 : PropertyInfo
		{
			property.SetValue((object) target, (object) value, index);
		}
	}

	internal sealed class AsnUtf8StringElement : AsnElement
	{
		public AsnUtf8StringElement()
		{
			Tag = 12;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			writer.D(Content, Tag);
		}
	}

	/// <summary>
	/// Accepts an element of any type without checking its tag. On completion it adopts the tag
	/// that was read.
	/// </summary>
	internal sealed class AsnUncheckedElement : AsnElement
	{
		public AsnUncheckedElement()
		{
			ValidateTag = false;
		}

		protected internal override void PostProcess()
		{
			UseDecodedTag();
		}
	}

	internal sealed class AsnNullElement : AsnElement
	{
		public AsnNullElement()
		{
			Tag = 5;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			writer.OO(Tag);
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			int result;
			// NULL must have no content, so any non-zero length raises an exception.
			bool empty = ContentLength == 0;
			if (!empty)
			{
				throw new SftpException2(446, "Error decoding: malformed NULL.");
			}
		
			result = offset;
			return result;
		}

		internal static byte[] ComputeDigest<T0>(T0 algorithm, byte[] data, short key1, short key2) where T0 : HashAlgorithm
		{
			byte[] digest = algorithm.ComputeHash(data);
			return digest;
		}

		internal static int GetCaptureIndex<T0>(T0 capture, int key1, short key2) where T0 : Capture
		{
			int index = capture.Index;
			return index;
		}
	}

	internal class AsnObjectIdentifierElement : AsnElement
	{
		internal string ObjectIdentifier;

		public AsnObjectIdentifierElement()
		{
			Tag = 6;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			writer.M(ObjectIdentifier, Tag);
		}
		
		protected internal override void PostProcess()
		{
			ObjectIdentifier = ArcsToString(DecodeArcs());
		}

		private int[] DecodeArcs()
		{
			int count = 1;
			// Slot 0 is kept free so that the first encoded subidentifier, stored at index 1, can
			// later be split into two arcs. A count of 255 caps the number of subidentifiers at
			// 254.
			int[] arcs = new int[255];
			int position;
			int remaining;
			bool check = !(ContentLength == 0);

			if (!check)
			{
				throw new SftpException2(446, "Error decoding.");
			}

			position = 0;
			remaining = ContentLength;
			while (remaining > 0)
			{
				int current;
				int value = 0;
				do
				{
					// The loop stops with an exception when a subidentifier's continuation bit
					// runs past the content instead of ending.
					check = position < Content.Length && remaining > 0;
					if (!check)
					{
						throw new SftpException2(446, "Error decoding.");
					}

					current = Content[position++] & 255;
					// The mask is 0xFE000000. If any of these top 7 bits are set, the next 7-bit
					// shift would overflow an int.
					check = (value & 4261412864L) == 0L;
					if (!check)
					{
						throw new SftpException2(446, "Error decoding: subidentifier too loong.");
					}

					// Each byte adds its low 7 bits, and a set high bit means more bytes follow.
					// For example, 86 48 gives (6<<7)+72 = 840.
					value = (value << 7) + (current & -129);
					remaining--;
					check = !((current & 128) == 0);

				} while (check);

				check = !(count == 255);
				if (!check)
				{
					throw new SftpException2(446, DsaPrivateKeySpec.Describe<object, object, object>("Error decoding: MaxObjID value (", 255, ") has been reached.", 'ſ', 365));
				}

				arcs[count] = value;
				count++;
			}

			int[] result = new int[count];
			
			NetworkHelpers.CopyArray(arcs, 0, result, 0, count);

			// The first subidentifier packs two arcs. Values below 80 split as first/40 and
			// first%40, so 42 becomes 1.2. Values of 80 and above become 2 and first-80. The
			// content 2A 86 48 86 F7 0D thus yields 1.2.840.113549.
			int first = result[1];
			result[0] = (first >= 80) ? 2 : first / 40;
			result[1] = (first >= 80) ? first - 80 : first % 40;

			return result;
		}

		private static string ArcsToString(int[] arcs)
		{
			int index = 0;

			StringBuilder builder = new StringBuilder();

			int count = arcs.Length;

			while (index < count)
			{
				// Masking with 4294967295L turns each int arc into its unsigned 32-bit value as a
				// long before it is appended.
				DirectoryHelper.c<StringBuilder>(builder, 4294967295L & arcs[index], 653, 'ʁ');

				// A dot goes between arcs but not after the last one.
				if (index < count - 1)
				{
					ElGamalCipher.M<StringBuilder>(builder, '.', 51, '3');
				}

				index++;
			}

			string text = builder.ToString();
			return text;
		}
	}

	internal class TextSearchHelper : AsnElement
	{
		public TextSearchHelper()
		{
		}

		internal static int FindTextIndex<T0, T1>(T0 text, T1 value, int key1, short key2) where T0 : class where T1 : class
		{
			// This uses string.IndexOf(string), which compares using the current culture, and
			// returns -1 when value is not found.
			int index = ((string) (object) text).IndexOf((string) (object) value);
			return index;
		}
	}

	internal class AsnRawElement : AsnElement
	{
		public AsnRawElement()
		{
			Tag = 2;
		}

		/// <summary>
		/// The stored Content bytes are written under whatever Tag is set, 2 unless it has been
		/// changed.
		/// </summary>
		public override void WriteTo(Asn1Reader writer)
		{
			writer.D(Content, Tag);
		}
		
		/// <summary>
		/// LayoutKind.Auto lets the runtime choose the order of the fields in memory.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct ElementState
		{
			internal byte[] Buffer;
			internal DeflaterBase Header;
			internal bool IsPending;
			internal Adler32Checksum Payload;
		}
	}
}
