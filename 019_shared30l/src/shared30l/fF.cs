/*
 * Defines ASN.1 SEQUENCE record types that encode their members into a nested AsnStream and decode
 * them back in the same order. It also defines two IStreamControl writers that pair names with
 * output positions, so TryWrite can seek back to a named spot and Commit can return to where
 * output stood. RandomByteGenerator keeps three 32-bit keys that Seed resets, Mix updates per byte
 * and NextByte reads. ZlibWriter puts a fixed header before the data handled by DeflateStreamBase
 * and a checksum of the caller's input after it. The remaining types hold integer code tables or
 * static pass-throughs to .NET, registry, certificate and native security calls, each ending in
 * two int keys that GetKeySizeLimit and DeletePath use to pick a branch.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Microsoft.Win32;

namespace shared30l
{
	internal sealed class ReportHelpers : Asn1BigInteger
	{
		public ReportHelpers()
		{
		}

		/// <summary>
		/// Hands format and args straight to string.Format, so a placeholder index at or beyond
		/// args.Length throws FormatException.
		/// </summary>
		static internal string FormatMessage(string format, object[] args, int key1, int key2)
		{
			return string.Format(format, args);
		}

		static internal string GetCertificateSubject(X509Certificate certificate, int key1, int key2)
		{
			return certificate.Subject;
		}

		static internal bool IsBufferOutput(HttpResponse response, int key1, int key2)
		{
			return response.BufferOutput;
		}
	}

	/// <summary>
	/// Two-member SEQUENCE record: tag 48 is the ASN.1 universal SEQUENCE, constructed, and Header
	/// is written and read before Body.
	/// </summary>
	internal sealed class EnvironmentInfo : Asn1Object
	{
		internal Asn1BigInteger Header = new Asn1BigInteger();
		internal Asn1BigInteger Body = new Asn1BigInteger();

		public EnvironmentInfo()
		{
			this.Tag = 48;
		}

		/// <summary>
		/// Both members go into a separate AsnStream first, so the finished content can be tagged
		/// and written to the outer stream as one unit.
		/// </summary>
		public override void Encode(AsnStream stream)
		{
			AsnStream content = new AsnStream();
			this.Header.Encode(content);
			this.Body.Encode(content);
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		/// <summary>
		/// Works on a duplicate of the incoming stream, checks the tag, then reads members in the
		/// order Encode wrote them before ReadEndOfContents; reordering here must be mirrored in
		/// Encode.
		/// </summary>
		public override void DecodeFrom(AsnStream stream)
		{
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			this.Header.DecodeFrom(content);
			this.Body.DecodeFrom(content);
			content.ReadEndOfContents();
		}

		static internal string TrimText(string text, char[] trimChars, int key1, int key2)
		{
			return text.Trim(trimChars);
		}

		static internal System.OperatingSystem GetOsVersion(int key1, int key2)
		{
			return System.Environment.OSVersion;
		}
	}

	/// <summary>
	/// Same SEQUENCE pattern as EnvironmentInfo with a third member, Trailer, encoded and decoded
	/// last.
	/// </summary>
	internal sealed class SecureChannel2 : Asn1Object
	{
		internal Asn1BigInteger Header = new Asn1BigInteger();
		internal Asn1BigInteger Body = new Asn1BigInteger();
		internal Asn1BigInteger Trailer = new Asn1BigInteger();

		public SecureChannel2()
		{
			this.Tag = 48;
		}

		public override void Encode(AsnStream stream)
		{
			AsnStream content = new AsnStream();
			this.Header.Encode(content);
			this.Body.Encode(content);
			this.Trailer.Encode(content);
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream)
		{
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			this.Header.DecodeFrom(content);
			this.Body.DecodeFrom(content);
			this.Trailer.DecodeFrom(content);
			content.ReadEndOfContents();
		}

		/// <summary>
		/// Forwards handle, flag, data and sequence in the same order to SystemNTLM.EncryptMessage
		/// and returns its bytes.
		/// </summary>
		static internal byte[] EncryptMessage(nsoftware.Sys.Internal.Public.SecHandle handle, bool flag, byte[] data, int sequence, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.SystemNTLM.EncryptMessage(handle, flag, data, sequence);
		}

		static internal nsoftware.Sys.Internal.Public.SecHandle AcquireCredentials(int protocol, bool flag1, bool flag2, bool flag3, int mode, string store, string subject, IntPtr certContext, nsoftware.Sys.Internal.Public.SecHandle handle, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.CertLib.AcquireCredentials(protocol, flag1, flag2, flag3, mode, store, subject, certContext, handle);
		}

		static internal bool AdvanceCertificate(X509Certificate2Enumerator enumerator, int key1, int key2)
		{
			// Returns false once the enumerator has moved past the last certificate in its
			// collection.
			return enumerator.MoveNext();
		}
	}

	/// <summary>
	/// SEQUENCE of a nested CertificateValidator record, a ConfigurationSection2 and a bit string,
	/// handled in that order by both Encode and DecodeFrom.
	/// </summary>
	internal sealed class CertificateChainBuilder : Asn1Object
	{
		internal CertificateValidator Validator = new CertificateValidator();
		internal ConfigurationSection2 Chain = new ConfigurationSection2();
		internal Asn1BitString Policy = new Asn1BitString();

		public CertificateChainBuilder()
		{
			this.Tag = 48;
		}

		public override void Encode(AsnStream stream)
		{
			AsnStream content = new AsnStream();
			this.Validator.Encode(content);
			this.Chain.Encode(content);
			this.Policy.Encode(content);
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream)
		{
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			this.Validator.DecodeFrom(content);
			this.Chain.DecodeFrom(content);
			this.Policy.DecodeFrom(content);
			content.ReadEndOfContents();
		}

		static internal IntPtr GetChain(IntPtr context, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(context);
		}
	}

	/// <summary>
	/// SEQUENCE whose fourth member gets tag 160, the context-specific constructed tag [0], in the
	/// constructor, before any Encode or DecodeFrom call can run.
	/// </summary>
	internal sealed class CertificateValidator : Asn1Object
	{
		internal ApplicationStateAccessor Identity = new ApplicationStateAccessor();
		internal NestedNameListWrapper Usage = new NestedNameListWrapper();
		internal PublicKeyInfo Revocation = new PublicKeyInfo();
		internal CertAttributeSet Policy = new CertAttributeSet();

		public CertificateValidator()
		{
			this.Tag = 48;
			Policy.Tag = 160;
		}

		public override void Encode(AsnStream stream)
		{
			AsnStream content = new AsnStream();
			this.Identity.Encode(content);
			this.Usage.Encode(content);
			this.Revocation.Encode(content);
			this.Policy.Encode(content);
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream)
		{
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			this.Identity.DecodeFrom(content);
			this.Usage.DecodeFrom(content);
			this.Revocation.DecodeFrom(content);
			this.Policy.DecodeFrom(content);
			content.ReadEndOfContents();
		}

		static internal nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS GetTrustStatus(IntPtr chainContext, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetTrustStatus(chainContext);
		}
	}

	internal sealed class ProtocolCodes
	{
		public const int Code143 = 143 ;
		public const int Code144 = 144 ;
		public const int Code221 = 221 ;
		public const int Code222 = 222 ;
		public const int Code270 = 270 ;
		public const int Code271 = 271 ;
		public const int Code272 = 272 ;
		public const int Code273 = 273 ;
		public const int Code274 = 274 ;
		public const int Code275 = 275 ;
		public const int Code276 = 276 ;
		public const int Code279 = 279 ;
		public const int Code280 = 280 ;
		/// <summary>
		/// Shares the value 280 with Code280, just as Code283Alt shares 283 with Code283, so a
		/// received value cannot tell the two names apart.
		/// </summary>
		public const int Code280Alt = 280 ;
		public const int Code281 = 281 ;
		public const int Code282 = 282 ;
		public const int Code283 = 283 ;
		public const int Code283Alt = 283 ;
		public const int Code284 = 284 ;
		public const int Code285 = 285 ;
		public const int Code286 = 286 ;
		public const int Code287 = 287 ;
		public const int Code288 = 288 ;
		public const int Code289 = 289 ;
		public const int Code290 = 290 ;
		public const int Code291 = 291 ;
		public ProtocolCodes()
		{
		}
	}

	/// <summary>
	/// Three 32-bit keys are reset by Seed, updated one byte at a time by Mix and read without
	/// change by NextByte.
	/// </summary>
	internal sealed class RandomByteGenerator
	{
		/// <summary>
		/// Stays zero until Seed runs; the parameterless constructor leaves all three keys at zero.
		/// </summary>
		uint key0 = 0U ;
		uint key1 = 0U ;
		uint key2 = 0U ;
		public RandomByteGenerator()
		{
		}

		public RandomByteGenerator( byte[] data)
		{
			this.Seed(data);
		}

		public void Seed( byte[] data)
		{
			// Fixed starting keys mean the same data always leads to the same key state; MixAll
			// then folds the data in byte by byte.
			this.key0 = 305419896U;
			key1 = 591751049U;
			key2 = 878082192U;
			this.MixAll(data);
		}

		public byte NextByte()
		{
			// Uses only the low 16 bits of key2 and changes no state, so repeated calls return the
			// same byte until Mix runs. The mask and the set bit keep the product within uint, at
			// most 65535 times 65534. Example: after Seed with an empty array, key2 is 878082192,
			// whose low bits are 30864; OR 2 gives 30866, times 30867 is 952740822, shifted right
			// by 8 is 3721643, low byte 171.
			uint temp = ( key2 & 65535U ) | 2U;
			byte result = ( byte )( ( temp * ( temp ^ 1U ) ) >> 8 );
			return result;
		}

		public void Mix( byte value)
		{
			// Order matters: key1 takes the new key0's low byte, and key2 takes the top byte of
			// the new key1, so each input byte reaches all three keys.
			key0 = BitMixer.n( key0, value);
			key1 += key0 & 255U;
			// Multiply-add wraps modulo 2^32 in the default unchecked context.
			key1 = key1 * 134775813U + 1U;
			key2 = BitMixer.n( key2, ( byte )( key1 >> 24 ) );
		}

		/// <summary>
		/// An empty array leaves the keys unchanged; a null array throws NullReferenceException at
		/// data.Length.
		/// </summary>
		public void MixAll( byte[] data)
		{
			int a = 0 ;
			while (a < data.Length)
			{
				Mix(data[a]);
				a++;
			}
		}
	}

	internal sealed class ResultCodes
	{
		internal const int Code100 = 100 ;
		internal const int Code101 = 101 ;
		internal const int Code102 = 102 ;
		internal const int Code103 = 103 ;
		internal const int Code104 = 104 ;
		internal const int Code105 = 105 ;
		internal const int Code106 = 106 ;
		internal const int Code111 = 111 ;
		internal const int Code112 = 112 ;
		internal const int Code113 = 113 ;
		internal const int Code114 = 114 ;
		internal const int Code115 = 115 ;
		internal const int Code116 = 116 ;
		internal const int Code117 = 117 ;
		internal const int Code118 = 118 ;
		internal const int Code119 = 119 ;
		internal const int Code120 = 120 ;
		internal const int Code121 = 121 ;
		internal const int Code122 = 122 ;
		internal const int Code124 = 124 ;
		internal const int Code125 = 125 ;
		internal const int Code126 = 126 ;
		internal const int Code127 = 127 ;
		internal const int Code128 = 128 ;
		internal const int Code129 = 129 ;
		internal const int Code130 = 130 ;
		internal const int Code131 = 131 ;
		internal const int Code132 = 132 ;
		internal const int Code133 = 133 ;
		internal const int Code134 = 134 ;
		internal const int Code135 = 135 ;
		internal const int Code150 = 150 ;
		internal const int Code151 = 151 ;
		internal const int Code152 = 152 ;
		internal const int Code153 = 153 ;
		internal const int Code199 = 199 ;
		public ResultCodes()
		{
		}
	}

	/// <summary>
	/// Writes to a RandomAccessFile and keeps Names and Positions lists; each WriteString appends
	/// the current file length to Positions.
	/// </summary>
	internal sealed class ArchiveStream : IStreamControl
	{
		RandomAccessFile file ;
		public void SetAutoFlush( bool value)
		{
			this.flushOnClose = value;
		}

		/// <summary>
		/// Set through SetAutoFlush; decides whether Close flushes the file.
		/// </summary>
		bool flushOnClose = false ;
		/// <summary>
		/// File length captured by the last TryWrite, restored by Commit.
		/// </summary>
		internal long SavedPosition = 0L ;
		internal StringList Names = new StringList() ;
		internal StringList Positions = new StringList() ;
		public ArchiveStream( RandomAccessFile target)
		{
			this.file = target;
		}

		public void WriteBytes( byte[] buffer,  int offset,  int count)
		{
			this.file.Write( buffer,  offset,  count);
		}

		public void SetBufferSize( int value)
		{
			// Writes value to the file through WriteByte as a single byte.
			this.file.WriteByte(value);
		}

		/// <summary>
		/// Empty; the file is flushed only in Close, and only when flushOnClose is set.
		/// </summary>
		public void Flush()
		{
		}

		public void Close()
		{
			try
			{
				// The finally block runs the optional flush even if resetting the length throws.
				this.file.SetLength( this.file.GetLength() );
			}
			finally
			{
				if(this.flushOnClose)
				{
					this.file.Flush();
				}
			}
		}

		public void WriteString( string name)
		{
			// Positions.Add runs after the name step on every call, recording the file length at
			// this moment.
			Asn1Object.AddOrIndexOf( this.Names,  name,  997,  1001 );
			Positions.Add( ( object )this.file.GetLength() );
		}

		public bool TryWrite( string name)
		{
			this.SavedPosition = this.file.GetLength();
			// Saves the end-of-file length for Commit first, then checks entries from the highest
			// index down, so later entries are tried before earlier ones.
			for (int a = this.Names.nU() - 1; a >= 0; a--)
			{
				if(StringChecks.p( ( string )this.Names.N(a),  name,  514,  609))
				{
					// Seeks to the stored position and stops at the first match; with no match the
					// method returns false with SavedPosition still set.
					this.file.SeekTo( ( long )this.Positions.N(a) );
					return true;
				}
			}
			return false;
		}

		public void CommitPosition()
		{
			this.file.SetLength( this.file.GetLength() );
		}

		public void Commit()
		{
			// Moves back to the length saved by TryWrite; before any TryWrite it seeks to 0.
			this.file.SeekTo( this.SavedPosition );
		}

		public bool IsOpen()
		{
			// Returns false on every call for this class.
			bool a = false ;
			return a;
		}

		static internal bool VerifySignature(DSACryptoServiceProvider provider, byte[] hash, string hashOid, byte[] signature, int key1, int key2)
		{
			return provider.VerifyHash(hash, hashOid, signature);
		}

		static internal int GetKeySizeLimit(KeySizes sizes, int key1, int key2)
		{
			// When key1 XOR key2 is 103, for example 1 and 102, SkipSize is returned; any other
			// pair returns MaxSize.
			if ((key2 ^ key1) == 103)
			{
				return sizes.SkipSize;
			}
			return sizes.MaxSize;
		}

		static internal void DeletePath(string path, int key1, int key2)
		{
			// Example: keys 3 and 11 give 3 XOR 11 = 8, so path is removed as a directory, which
			// throws IOException if it is not empty; any other XOR deletes path as a file.
			if ((key2 ^ key1) == 8)
			{
				Directory.Delete(path);
				return;
			}
			File.Delete(path);
		}

		static internal object[] GetAttributes(Assembly assembly, bool inherit, int key1, int key2)
		{
			return assembly.GetCustomAttributes(inherit);
		}
	}

	/// <summary>
	/// Collects single bytes in a 1000-byte Buffer and sends them, plus direct writes, to up to two
	/// targets: a ByteStream and an IByteWriter, each skipped when null.
	/// </summary>
	internal sealed class BufferedArchiveStream : IStreamControl
	{
		internal StringList Names = new StringList() ;
		internal StringList Positions = new StringList() ;
		internal long SavedPosition = 0L ;
		ByteStream stream ;
		IByteWriter writer ;
		/// <summary>
		/// Bytes from SetBufferSize wait here; BufferCount is how many are held.
		/// </summary>
		internal byte[] Buffer = new byte[ 1000 ];
		internal int BufferCount = 0 ;
		public void SetAutoFlush( bool value)
		{
			this.closeOnFinish = value;
		}

		bool closeOnFinish = false ;
		public BufferedArchiveStream( ByteStream target,  IByteWriter output)
		{
			this.stream = target;
			this.writer = output;
		}

		public void WriteBytes( byte[] buffer,  int offset,  int count)
		{
			// Pending buffered bytes go out first so they stay ahead of the new range in the
			// output.
			if(this.BufferCount != 0)
			{
				if(this.stream != null)
				{
					this.stream.WriteBytesRange( this.Buffer, 0, this.BufferCount );
				}
				if(this.writer != null)
				{
					this.writer.Write( this.Buffer, 0, this.BufferCount );
				}
				this.BufferCount = 0;
			}
			// A zero count, as when Flush and Close call WriteBytes(null, 0, 0), only drains the
			// buffer, and the null array is never touched.
			if(count != 0)
			{
				if(this.stream != null)
				{
					this.stream.WriteBytesRange( buffer,  offset,  count);
				}
				if(this.writer != null)
				{
					this.writer.Write( buffer,  offset,  count);
				}
			}
		}

		public void SetBufferSize( int value)
		{
			// Drains only when full. Example: after 1000 calls BufferCount is 1000; the next call
			// writes those 1000 bytes, resets the count and stores its byte at index 0.
			if(this.BufferCount == this.Buffer.Length)
			{
				if(this.stream != null)
				{
					this.stream.WriteBytesRange( this.Buffer, 0, this.Buffer.Length );
				}
				if(this.writer != null)
				{
					this.writer.Write( this.Buffer, 0, this.Buffer.Length );
				}
				this.BufferCount = 0;
			}
			this.Buffer[this.BufferCount++] = (byte)value;
		}

		public void Flush()
		{
			this.WriteBytes( null, 0, 0);
			if(this.stream != null)
			{
				this.stream.Flush();
			}
		}

		public void Close()
		{
			this.WriteBytes( null, 0, 0);
			// The buffer is drained either way, but the ByteStream is closed only after
			// SetAutoFlush(true).
			if(this.stream != null && this.closeOnFinish)
			{
				this.stream.Close();
			}
		}

		public void WriteString( string name)
		{
			// Positions are recorded only when output goes solely to the ByteStream; draining
			// first makes buffered bytes reach the stream before its position is read.
			bool skip = this.stream == null || this.writer != null;
			if(!skip)
			{
				this.WriteBytes( null, 0, 0);
				Asn1Object.AddOrIndexOf( this.Names,  name,  997,  1001 );
				Positions.Add( ( object )EventBridge.GetPosition( this.stream.BaseStream, 514, 512 ) );
			}
		}

		public bool TryWrite( string name)
		{
			// Seeking back needs no IByteWriter, a ByteStream, and a passing
			// PrefixedEntry.CanStreamReadOrSeek check on its base stream; otherwise it returns
			// false at once.
			bool canSeek = this.writer == null && this.stream != null && PrefixedEntry.CanStreamReadOrSeek( this.stream.BaseStream, 988, 1016 );
			if(!canSeek)
			{
				return false;
			}
			this.WriteBytes( null, 0, 0);
			// Saved after the drain so Commit returns past every accepted byte; entries are then
			// checked from the highest index down, as in ArchiveStream.
			this.SavedPosition = EventBridge.GetPosition( this.stream.BaseStream, 928, 930 );
			for (int a = this.Names.nU() - 1; a >= 0; a--)
			{
				if(StringChecks.p( ( string )this.Names.N(a),  name,  244,  151))
				{
					XPathNode.SeekStream( this.stream.BaseStream, ( long )Positions.N(a), SeekOrigin.Begin, 444, 471 );
					return true;
				}
			}
			return false;
		}

		public void Commit()
		{
			bool canSeek = this.writer == null && this.stream != null && PrefixedEntry.CanStreamReadOrSeek( this.stream.BaseStream, 1002, 974 );
			if(!canSeek)
			{
				return ;
			}
			this.WriteBytes( null, 0, 0);
			// Returns the base stream to the position saved by the last TryWrite, or to 0 if none
			// ran.
			this.stream.BaseStream.Seek( this.SavedPosition, SeekOrigin.Begin );
		}

		public bool IsOpen()
		{
			// Negates the condition TryWrite and Commit require, so true means those calls cannot
			// seek.
			bool closed = this.writer != null || this.stream == null || !PrefixedEntry.CanStreamReadOrSeek( this.stream.BaseStream, 890, 862 );
			if(!closed)
			{
				return false;
			}
			return true;
		}

		static internal object ReadRegistryValue(RegistryKey key, string name, object defaultValue, int key1, int key2)
		{
			// GetValue returns defaultValue when the value name is absent from the key.
			return key.GetValue(name, defaultValue);
		}

		static internal int ReadInt32(byte[] data, int offset, int key1, int key2)
		{
			// Reads four bytes at offset in the machine's byte order, so {1,0,0,0} gives 1 on a
			// little-endian machine; throws ArgumentException when fewer than four bytes remain
			// after offset.
			return BitConverter.ToInt32(data, offset);
		}
	}

	/// <summary>
	/// Puts a two-byte header before, and a checksum trailer after, the data handled by
	/// DeflateStreamBase.
	/// </summary>
	internal sealed class ZlibWriter : DeflateStreamBase
	{
		private static byte[] ZlibHeader = new byte[] { 120, 156 } ;
		private Adler32Checksum checksum = new Adler32Checksum() ;
		public ZlibWriter( ByteStream target): base( target)
		{
		}

		public ZlibWriter( ByteStream target,  bool option): base( target)
		{
			this.m(option);
		}

		/// <summary>
		/// The checksum is fed the same range after base.Write, so it covers exactly the bytes
		/// callers pass in, not anything the base class produces.
		/// </summary>
		public override void Write( byte[] buffer,  int offset,  int count)
		{
			base.Write( buffer, offset,  count);
			checksum.Write( buffer, offset,  count);
		}

		protected internal override void WriteHeader()
		{
			// ZlibHeader is one static array shared by all instances, and both of its bytes are
			// passed on here.
			bni.R(ZlibHeader, 0, 2);
		}

		protected internal override void WriteTrailer()
		{
			// TakeBytes yields the checksum of everything passed to Write, so this should run only
			// after the last Write.
			byte[] a = checksum.TakeBytes();
			bni.R(a, 0, a.Length);
		}
	}
}
