/*
 * Defines ASN.1 element classes that each hold one primitive value and carry it through a
 * BerCodec: EncodeTo writes the held value under the element's Tag, and DecodeFrom reads the
 * content bytes back into the field. The Tag set in each constructor picks the universal type,
 * e.g. 2 for INTEGER, 6 for OBJECT IDENTIFIER, 4 for OCTET STRING, 3 for BIT STRING. Text-valued
 * packets convert between text and bytes through PemConverter, and TimeValuePacket can switch its
 * own tag between UTCTime and GeneralizedTime. A ByteSink subclass feeds values from a bit reader
 * that a BZip2Stream refills, and static helpers forward straight to framework or library calls.
 */
using System;
using nsoftware.Sys.Internal.Public;
namespace FenreNix
{
	internal class ByteArrayPacket : AsnElement
	{
		/// <summary>
		/// The payload bytes go to BigIntegerWrapper with 1 as the first argument; payload starts
		/// null, so calling this before Value or DecodeFrom sets it passes null along.
		/// </summary>
		public BigIntegerWrapper CreateBlob()
		{
			return new BigIntegerWrapper(1, this.payload);
		}
		internal byte[] payload = null;
		// The names its callers read the payload by.
		internal byte[] Value { get { return payload; } set { payload = value; } }
		public ByteArrayPacket()
		{
			Tag = 2;
		}
		public override void EncodeTo(BerCodec writer)
		{
			writer.WriteTaggedBytes(this.payload, Tag);
		}
		public override void DecodeFrom(BerCodec reader)
		{
			// The content is stored before the tag is checked, so payload has already been
			// replaced by the time CheckTagIgnoringConstructed runs.
			this.payload = reader.ReadContentBytes();
			this.CheckTagIgnoringConstructed(reader);
		}
		/// <summary>
		/// Returns a new DateTime; time is passed by ref but is not changed, and negative hours
		/// move the result backward.
		/// </summary>
		internal static DateTime OffsetTime(ref DateTime time, double hours, int keyA, short keyB)
		{
			return time.AddHours(hours);
		}
		/// <summary>
		/// Only the first five arguments reach SSLSockFilter.DecryptData; its result is returned as
		/// is.
		/// </summary>
		internal static int DecryptSegment<T0>(SecBuffer[] buffers, T0 handle, byte[] data, int offset, int count, char keyA, char keyB) where T0 : SecHandle
		{
			return SSLSockFilter.DecryptData(buffers, handle, data, offset, count);
		}
	}

	internal class StringPacket : AsnElement
	{
		internal string text;
		// The names its callers read the object identifier by.
		internal string Value { get { return text; } set { text = value; } }
		internal string Id { get { return text; } set { text = value; } }
		public StringPacket()
		{
			Tag = 6;
		}
		public override void EncodeTo(BerCodec writer)
		{
			writer.WriteObjectIdFromText(this.text, Tag);
		}
		public override void DecodeFrom(BerCodec reader)
		{
			this.text = reader.ReadObjectIdentifierString();
			this.CheckTagIgnoringConstructed(reader);
		}
		/// <summary>
		/// A non-string path throws InvalidCastException at the cast, while null passes the cast
		/// and GetDirectoryName returns null for it.
		/// </summary>
		internal static string DirectoryOf<T0>(T0 path, char keyA, int keyB) where T0 : class
		{
			return System.IO.Path.GetDirectoryName((string)(object)path);
		}
		internal static int LastErrorCode(int keyA, char keyB)
		{
			if ((keyA ^ keyB) - 19 == 1)
			{
				return RtlLib.GetLastError();
			}
			return NSSystem.GetLastError();
		}
	}

	internal sealed class EncodedStringPacket : AsnElement
	{
		internal string EncodedText = "";
		public EncodedStringPacket()
		{
			Tag = 19;
		}
		public EncodedStringPacket(string value)
		{
			Tag = 19;
			EncodedText = value;
		}
		public override void EncodeTo(BerCodec writer)
		{
			// The text is turned into bytes by PemConverter.EncodeDefault and written under Tag
			// 19, PrintableString; DecodeFrom reverses this with DecodeDefault.
			writer.WriteTaggedBytes(PemConverter.EncodeDefault(EncodedText), Tag);
		}
		public override void DecodeFrom(BerCodec reader)
		{
			EncodedText = PemConverter.DecodeDefault(reader.ReadContentBytes());
			this.CheckTagIgnoringConstructed(reader);
		}
		internal static System.Security.Cryptography.X509Certificates.X500DistinguishedName IssuerDistinguishedName<T0>(T0 certificate, int keyA, short keyB) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2
		{
			return certificate.IssuerName;
		}
		internal static void SetAttributes<T0>(T0 info, System.IO.FileAttributes attributes, int keyA, char keyB) where T0 : System.IO.FileSystemInfo
		{
			info.Attributes = attributes;
		}
		internal static bool IsDaylightTime<T0>(T0 zone, System.DateTime time, int keyA, char keyB) where T0 : System.TimeZone
		{
			return zone.IsDaylightSavingTime(time);
		}
		internal static bool ContainsKeyOf<T0, T1>(T0 table, T1 key, int keyA, short keyB) where T0 : System.Collections.Hashtable
		{
			return table.ContainsKey(key);
		}
	}

	internal sealed class TimeValuePacket : AsnElement
	{
		internal string timeText = "";
		public TimeValuePacket()
		{
			Tag = 23;
		}
		public TimeValuePacket(string value)
		{
			Tag = 23;
			timeText = value;
		}
		/// <summary>
		/// Overwrites timeText with the current time and sets Tag to match its form, so it has to
		/// run before EncodeTo for the tag and the text to agree.
		/// </summary>
		public void UpdateTimestamp()
		{
			this.timeText = FormatCurrentTime();
			// Tag 23 (UTCTime) is kept only when GetHeaderIndex yields 13; a yyMMddHHmmss value
			// plus "Z" is 13 characters long, and a yyyyMMddHHmmss value plus "Z" is 15, which
			// leads to 24 (GeneralizedTime).
			bool generalized = !(ConfigurationRecord.GetHeaderIndex<string>(this.timeText, 1003, 993) == 13);
			if (!generalized)
			{
				this.Tag = 23;
			}
			else
			{
				this.Tag = 24;
			}
		}
		private static string FormatCurrentTime()
		{
			string utcTime = MessageFormat.x<string, string>(ObjectStack2.NowOrDefault(891, 823).ToString("yyMMddHHmmss", (IFormatProvider)Md4Hash.GetInvariantFormat('2', '&')), "Z", 'ʹ', '͠');
			string generalizedTime = MessageFormat.x<string, string>(ObjectStack2.NowOrDefault(191, 243).ToString("yyyyMMddHHmmss", (IFormatProvider)Md4Hash.GetInvariantFormat('©', '½')), "Z", 'ͬ', '\u0378');
			// Both forms are built first and the year then picks one: a year of 2049 returns the
			// two-digit-year form, and 2050 or later returns the four-digit-year form.
			if (ObjectStack2.NowOrDefault(410, 470).Year >= 2050)
			{
				return generalizedTime;
			}
			return utcTime;
		}
		public override void EncodeTo(BerCodec writer)
		{
			writer.WriteTaggedBytes(PemConverter.EncodeDefault(this.timeText), Tag);
		}
		public override void DecodeFrom(BerCodec reader)
		{
			this.timeText = PemConverter.DecodeDefault(reader.ReadContentBytes());
			// The tag is taken from the input rather than checked, so a decoded 24 is kept and is
			// written back with that same tag.
			this.Tag = reader.GetTag();
		}
		internal static System.IO.FileStream OpenFile<T0>(T0 path, short keyA, char keyB) where T0 : class
		{
			// A non-string path throws InvalidCastException at the cast before the file is opened.
			return System.IO.File.OpenRead((string)(object)path);
		}
		internal static void SetSocketOption<T0>(T0 socket, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, bool value, short keyA, short keyB) where T0 : System.Net.Sockets.Socket
		{
			socket.SetSocketOption(level, name, value);
		}
	}

	internal class DigestPacket : AsnElement
	{
		internal byte[] data = new byte[0];
		internal byte[] Data { get { return data; } set { data = value; } }
		public DigestPacket()
		{
			Tag = 4;
		}
		public DigestPacket(byte[] value)
		{
			Tag = 4;
			data = value;
		}
		public override void EncodeTo(BerCodec writer)
		{
			writer.WriteTaggedBytes(this.data, Tag);
		}
		public override void DecodeFrom(BerCodec reader)
		{
			this.data = reader.ReadContentBytes();
			this.CheckTagIgnoringConstructed(reader);
		}
		internal static string AssemblyLocation<T0>(T0 assembly, char keyA, int keyB) where T0 : System.Reflection.Assembly
		{
			return assembly.Location;
		}
		/// <summary>
		/// Returns the value from the algorithm's last completed hash; no input is processed here.
		/// </summary>
		internal static byte[] ComputeHash<T0>(T0 algorithm, char keyA, char keyB) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return algorithm.Hash;
		}
	}

	internal sealed class RawBytesPacket : AsnElement
	{
		internal byte[] raw = new byte[0];
		public RawBytesPacket()
		{
			Tag = 12;
		}
		public RawBytesPacket(byte[] value)
		{
			Tag = 12;
			raw = value;
		}
		public override void EncodeTo(BerCodec writer)
		{
			writer.WriteTaggedBytes(this.raw, Tag);
		}
		public override void DecodeFrom(BerCodec reader)
		{
			this.raw = reader.ReadContentBytes();
			this.CheckTagIgnoringConstructed(reader);
		}
	}

	internal sealed class ControlPacket : AsnElement
	{
		internal byte[] flags = new byte[0];
		public ControlPacket()
		{
			Tag = 4;
		}
		public ControlPacket(byte[] value)
		{
			Tag = 4;
			flags = value;
		}
		public override void EncodeTo(BerCodec writer)
		{
			// Clearing the primary flag on the writer is the only step that sets this encoding
			// apart from DigestPacket's, which uses the same tag 4.
			writer.SetIsPrimary(false);
			writer.WriteTaggedBytes(this.flags, Tag);
		}
		public override void DecodeFrom(BerCodec reader)
		{
			this.flags = reader.ReadContentBytes();
			this.CheckTagIgnoringConstructed(reader);
		}
		/// <summary>
		/// Auto layout lets the runtime order these fields however it likes, so the struct has no
		/// fixed memory layout and can't be passed to native code.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct Header
		{
			internal long start;
			internal long length;
			internal Mark mark;
			internal int flags;
			internal int version;
			internal short count;
			internal short tag;
		}
	}

	internal sealed class BufferPacket : AsnElement
	{
		internal byte[] data = new byte[0];
		internal byte[] Bits { get { return data; } set { data = value; } }
		public BufferPacket()
		{
			Tag = 3;
		}
		public BufferPacket(byte[] value)
		{
			Tag = 3;
			data = value;
		}
		public override void EncodeTo(BerCodec writer)
		{
			// A bit-string-specific write and read are used here instead of WriteTaggedBytes and
			// ReadContentBytes, so data holds the bit-string bytes as WriteBitStringWithTag and
			// ReadBitStringBytes handle them.
			writer.WriteBitStringWithTag(this.data, Tag);
		}
		public override void DecodeFrom(BerCodec reader)
		{
			this.data = reader.ReadBitStringBytes();
			this.CheckTagIgnoringConstructed(reader);
		}
		internal sealed class Descriptor
		{
			internal PathNode2 primary;
			internal PathNode2 secondary;
			internal string label;
			internal Descriptor()
			{
			}
		}
	}

	internal sealed partial class BufferedTransform : ByteSink
	{
		private BitInput bitInput;
		private BZip2Stream bzip2;

		public BufferedTransform(BitInput input, BZip2Stream handler)
		{
			bitInput = null;
			bzip2 = null;
			bitInput = input;
			bzip2 = handler;
		}
		/// <summary>
		/// Each call returns the next 8 bits read from bitInput as an int, after refilling it from
		/// bzip2 whenever it reports that it needs input.
		/// </summary>
		public override int NextValue()
		{
			int result;
			// bzip2.ReadNextChunk() runs before the next read only when bitInput.IsNeedingInput() returns true.
			bool skipReset = !bitInput.IsNeedingInput();
			if (!skipReset)
			{
				bzip2.ReadNextChunk();
			}
			result = bitInput.GetBits(8);
			return result;
		}
		internal static int TransformSegment<T0>(T0 algorithm, byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, char keyA, int keyB) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			// Returns the number of bytes TransformBlock processed; output may be null when only
			// the hash state needs updating.
			return algorithm.TransformBlock(input, inputOffset, inputCount, output, outputOffset);
		}
		internal static bool IsPatternMatch<T0, T1>(T1 input, T0 pattern, System.Text.RegularExpressions.RegexOptions options, int keyA, int keyB) where T0 : class where T1 : class
		{
			// Both arguments are cast to string, so non-string input throws InvalidCastException,
			// and a null input or pattern makes Regex.IsMatch throw ArgumentNullException.
			return System.Text.RegularExpressions.Regex.IsMatch((string)(object)input, (string)(object)pattern, options);
		}
	}
}
