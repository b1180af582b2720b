/*
 * Covers three jobs: a PPMd encoder driven by a state field, a holder for certificate values, and
 * gzip/deflate streaming for reading and for writing. On the read side, DeflateStream pulls
 * compressed bytes from a base stream into a DecoderBase. The decoder turns deflate blocks into an
 * output window, and Read drains that window. GzipInputStream adds gzip header parsing and an
 * 8-byte footer check on top of this. GzipOutputStream writes the gzip header and trailer around
 * the inherited deflate writer and keeps a running CRC-32 and byte count of what callers write.
 */
using System;
using System.IO;

namespace QuadeRix
{

	/// <summary>
	/// Emits a two-byte properties word followed by encoder output, driven by the state field.
	/// State 0 writes the properties and builds the model, then continues as 3. State 3 runs one
	/// model step with a context bound to this encoder and moves to 2 once that step returns 1.
	/// State 1 is a single-pass path. State 2 and any other value return 0.
	/// </summary>
	internal sealed class PpmdEncoder : CompressorBase
	{
		private int order;

		private int memorySize;

		/// <summary>
		/// True while state 3 is running; state 1 writes the properties word only when this is
		/// false, and clears it again after its pass.
		/// </summary>
		private PdfDocument.PdfFlags propertiesWritten;

		/// <summary>
		/// The defaults assigned first are overwritten at once by c and k, so order and memory size
		/// come only from the arguments; the input buffer holds 65535 bytes.
		/// </summary>
		public PpmdEncoder(int c, int k)
		{
			propertiesWritten = new PdfDocument.PdfFlags();
			propertiesWritten.enabled = false;
			order = 16;
			memorySize = 64;
			order = c;
			memorySize = k;
			outputBuffer = new OutputBuffer();
			state = 0;
			totalBytesRead = 0L;
			inputBuffer = new byte[0xffff];
			stateFlag = 0;
			headerWritten = 0;
			Reset();
		}

		public override int CompressChunk(byte[] A, int b, int c)
		{
			try
			{
				int i;
				switch (state)
				{
					default:
						return 0;

					case 1:
						if (!propertiesWritten.enabled)
						{
							// Packs order-1 into the low four bits with memorySize-1 above them,
							// then keeps 16 bits: order 6 and memorySize 16 give 5 | 240 = 0xF5,
							// written as 0xF5 then 0x00. Orders above 16 spill into the
							// memory-size bits.
							i = 0xffff & ((order - 1) | ((memorySize - 1) << 4)); // Set PPMd properties
							outputBuffer.WriteBits(i & 0xff, 8);
							outputBuffer.WriteBits((i >> 8) & 0xff, 8);
						}
						// The model is built only once, and a model left from an earlier call is
						// reused.
						if (checksum == null)
						{
							checksum = new PpmdModel(order, memorySize);
							// Any exception raised here, including this code 153, leaves through
							// the catch at the end as code 101.
							if (!checksum.A(0L))
							{
								throw new ProtocolException(153, "Memory allocation for PPMd failed!");
							}
						}
						PpmdModel.ModelContext Ab = new PpmdModel.ModelContext();
						checksum.A(Ab, outputBuffer);

						int j = ReadOutput(A, b, c);

						// State 2 falls to the default case, so every later call returns 0 and
						// this path produces output once.
						state = 2;
						propertiesWritten.enabled = false;

						return j;

					case 0:
						// Set PPMd properties
						i = 0xffff & ((order - 1) | ((memorySize - 1) << 4));
						outputBuffer.WriteBits((i & 0xff), 8);
						outputBuffer.WriteBits((i >> 8) & 0xff, 8);

						checksum = new PpmdModel(order, memorySize);
						if (!checksum.A(0L))
						{
							throw new ProtocolException(153, "Memory allocation for PPMd failed!");
						}
						// Storing 3 before the jump means later calls skip the properties and
						// model setup and run only the model step.
						state = 3;
						goto case 3;

					case 3:
						propertiesWritten.enabled = true;
						PpmdModel.ModelContext a = new PpmdModel.ModelContext(this);
						int u = checksum.A(a, outputBuffer);

						int d = ReadOutput(A, b, c);

						// Until the model step returns 1 the state stays 3, so each call continues
						// encoding.
						if (u == 1)
						{
							state = 2;
						}

						return d;
				}
			}
			catch (Exception)
			{
				// Every failure reaches the caller as ProtocolException 101, whatever its original
				// type or code.
				throw new ProtocolException(101, "Error encoding data.");
			}
		}
	}

	/// <summary>
	/// Holds certificate values as strings plus a byte array, an int and a list. Seven values sit
	/// in private fields and the rest in the details object, so the generic accessors and the
	/// certificate-named wrappers share one storage. The constructor sets every string to empty and
	/// the list to a new UntypedList, so a getter returns null only after a setter has stored null.
	/// </summary>
	internal sealed class CertificateInfo2
	{
		private byte[] data;
		private string hostName;
		private string userName;
		private string password;
		private string path;
		private string label;
		private string note;
		private OlapCubeCommand.OlapCommandState details = new OlapCubeCommand.OlapCommandState();

		internal CertificateInfo2()
		{
			data = ProviderBase.EmptyBytes;
			details.Position = 0;
			details.CubeName = "";
			hostName = "";
			userName = "";
			details.DataSetId = "";
			details.Dimensions = "";
			password = "";
			details.Measures = "";
			path = "";
			label = "";
			note = "";
			details.Variables = "";
			details.Options = new UntypedList();
		}

		public byte[] GetData()
		{
			// Returns the stored array itself, so changes a caller makes to it show up in later
			// GetData calls.
			return data;
		}
		public void SetData(byte[] c)
		{
			data = DataCodec.CopyBytes(c);
		}

		public string GetAddress()
		{
			return details.CubeName;
		}
		public void SetAddress(string c)
		{
			details.CubeName = c;
		}

		public string GetHostName()
		{
			return hostName;
		}

		public void SetHostName(string c)
		{
			hostName = c;
		}

		public UntypedList GetOptions()
		{
			return details.Options;
		}

		public void SetOptions(UntypedList c)
		{
			details.Options = c;
		}
		public string GetUserName()
		{
			return userName;
		}

		public void SetUserName(string c)
		{
			userName = c;
		}

		public string GetKey()
		{
			return details.DataSetId;
		}
		public void SetKey(string c)
		{
			details.DataSetId = c;
		}
		public string GetToken()
		{
			return details.Dimensions;
		}

		public void SetToken(string c)
		{
			details.Dimensions = c;
		}

		public int GetPort()
		{
			return details.Position;
		}
		public void SetPort(int c)
		{
			details.Position = c;
		}

		public string GetPassword()
		{
			return password;
		}
		public void SetPassword(string c)
		{
			password = c;
		}

		public string GetDomain()
		{
			return details.Measures;
		}
		public void SetDomain(string c)
		{
			details.Measures = c;
		}

		public string GetPath()
		{
			return path;
		}
		public void SetPath(string c)
		{
			path = c;
		}

		public string GetLabel()
		{
			return label;
		}
		public void SetLabel(string c)
		{
			label = c;
		}

		public string GetNote()
		{
			return note;
		}
		public void SetNote(string c)
		{
			note = c;
		}
		public string GetTitle()
		{
			return details.Variables;
		}
		public void SetTitle(string c)
		{
			details.Variables = c;
		}

		// The certificate's fields under the names the certificate stores (setters, in this
		// order) and Certificate (getters) call: encoded data, valid from, valid to, extensions,
		// issuer, friendly name, key algorithm, key size, serial number, signature algorithm,
		// subject, MD5 and SHA-1 fingerprints, version.
		public void SetRawData(byte[] c) { SetData(c); }
		public byte[] GetRawData() { return GetData(); }
		public void SetNotBefore(string c) { SetAddress(c); }
		public string GetNotBefore() { return GetAddress(); }
		public void SetNotAfter(string c) { SetHostName(c); }
		public string GetNotAfter() { return GetHostName(); }
		public void SetExtensions(UntypedList c) { SetOptions(c); }
		public UntypedList GetExtensions() { return GetOptions(); }
		public void SetIssuer(string c) { SetUserName(c); }
		public string GetIssuer() { return GetUserName(); }
		public void SetFriendlyName(string c) { SetKey(c); }
		public void SetKeyAlgorithm(string c) { SetToken(c); }
		public string GetKeyAlgorithm() { return GetToken(); }
		public void SetKeySize(int c) { SetPort(c); }
		public int GetKeySize() { return GetPort(); }
		public void SetSerialNumber(string c) { SetPassword(c); }
		public string GetSerialNumber() { return GetPassword(); }
		public void SetSignatureAlgorithm(string c) { SetDomain(c); }
		public string GetSignatureAlgorithm() { return GetDomain(); }
		public void SetSubject(string c) { SetPath(c); }
		public string GetSubject() { return GetPath(); }
		public void SetMd5Thumbprint(string c) { SetLabel(c); }
		public string GetMd5Thumbprint() { return GetLabel(); }
		public void SetSha1Thumbprint(string c) { SetNote(c); }
		public string GetSha1Thumbprint() { return GetNote(); }
		public void SetVersion(string c) { SetTitle(c); }
		public string GetVersion() { return GetTitle(); }
	}

	/// <summary>
	/// Read asks the inflater for output. When the inflater needs input, FillBuffer reads up to
	/// buffer.Length bytes from the base stream and hands them over. position counts compressed
	/// bytes taken from the base stream, including header and footer bytes read through the
	/// helpers. When a CRC calculator is set, every inflated byte passes through it.
	/// </summary>
	internal class DeflateStream : InputStream, ILengthReader
	{
		protected internal bool closed;
		protected internal DecoderBase inflater;
		protected internal byte[] buffer;
		protected internal int bytesRead;
		protected internal long position;
		protected internal IByteSink crc;
		/// <summary>
		/// Zero means no expected value: Close then skips the comparison, so a stream whose real
		/// CRC is 0 cannot be checked this way.
		/// </summary>
		internal int expectedCrc;
		private byte[] singleByte;
		protected internal bool leaveOpen;
		protected internal InputStream baseStream;
		internal string fileName;
		internal int modifiedSeconds;
		internal long skipLength;
		internal bool finished;
		/// <summary>
		/// When true, Read returns 0 instead of looping again after FillBuffer gets no bytes; it is
		/// set through SetVerifyChecksum.
		/// </summary>
		internal bool g;
		public void SetLeaveOpen(bool b)
		{
			leaveOpen = b;
		}

		public DeflateStream(InputStream b)
		{
			position = 0;
			crc = null;
			expectedCrc = 0;
			singleByte = new byte[1];
			leaveOpen = false;
			this.g = false;
			baseStream = b;
			inflater = new DecoderBase();
			bytesRead = 0;
			buffer = new byte[4096]; // default buffer size
			closed = false;
		}

		public DeflateStream(InputStream stream, DecoderBase inflater, int bufferSize)
		{
			position = 0;
			crc = null;
			expectedCrc = 0;
			singleByte = new byte[1];
			leaveOpen = false;
			this.g = false;
			baseStream = stream;
			this.inflater = inflater;
			bytesRead = 0;
			buffer = new byte[bufferSize];
			expectedCrc = 0;
			closed = false;
		}

		/// <summary>
		/// A CRC-32 calculator is created and the crc argument kept only when isEos is true;
		/// otherwise Close makes no CRC comparison.
		/// </summary>
		public DeflateStream(InputStream stream, DecoderBase inflater, int bufferSize, int crc, bool isEos)
		{
			position = 0;
			this.crc = null;
			expectedCrc = 0;
			singleByte = new byte[1];
			leaveOpen = false;
			this.g = false;
			baseStream = stream;
			this.inflater = inflater;
			bytesRead = 0;
			buffer = new byte[bufferSize];
			if (isEos)
			{
				this.crc = new Crc32Calculator();
				expectedCrc = crc;
			}
			closed = false;
		}

		/// Returns 0 once the inflater has finished, 1 otherwise.
		public override int Available()
		{
			if (closed)
			{
				throw new IOException(@"Input stream was already closed.");
			}
			if (inflater.IsFinished())
			{
				return 0;
			}
			return 1;
		}

		/// Flags the stream as closed and closes the underlying stream when requested.
		public override void Close()
		{
			// If the stream is already closed, don't do it again.
			if (closed)
			{
				return;
			}

			// Check CRC if it is set.
			if (expectedCrc != 0 && crc != null)
			{
				// expectedCrc is compared as an unsigned 32-bit value, so -1 stands for
				// 0xFFFFFFFF.
				if ((uint)expectedCrc != crc.GetValue())
				{
					throw new ProtocolException(127, "The CRC checksum is incorrect.");
				}
			}

			// Verify the trailer once all data has been inflated.
			if (inflater.IsFinished())
			{
				// The trailer check runs before the base stream is closed, since it may still need
				// to read footer bytes from it.
				VerifyChecksum();
			}

			// The base stream is closed only when leaveOpen is true. closed is set last, so if a
			// check above throws, a later Close runs the checks again.
			if (leaveOpen)
			{
				baseStream.Close();
			}

			closed = true;
		}

		protected internal int FillBuffer()
		{
			// A negative count ends with ThrowEndedEarly. A count of 0 is passed to the inflater
			// as an empty range, and Read then decides whether to retry.
			bytesRead = baseStream.Read(buffer, 0, buffer.Length);
			position += bytesRead;
			if (bytesRead < 0)
			{
				inflater.ThrowEndedEarly();
			}
			else
			{
				inflater.SetInputRange(buffer, 0, bytesRead);
			}
			return bytesRead;
		}

		public override int ReadByte()
		{
			// Masking yields 0–255. A result of 0 or -1 from Read both map to -1, so the 0 that
			// Read returns when g is set also reads as end of stream here.
			int n = Read(singleByte, 0, 1);
			if (n > 0)
			{
				return (singleByte[0] & 0xff);
			}
			return -1;
		}

		public override int Read(byte[] b, int off, int len)
		{
			if (closed)
			{
				throw new IOException(@"Input stream was already closed.");
			}

			// Only off and the end offset are checked here; a len of 0 or less gets past this test
			// but makes Inflate throw code 199.
			if (off < 0 || off + len > b.Length)
			{
				throw new System.Exception(@"Array index out of bounds.");
			}

			while (true)
			{
				int n = inflater.Inflate(b, off, len);

				// The CRC update runs on every pass, including passes where n is 0.
				if (crc != null)
				{
					crc.Update(b, off, n);
				}

				if (n > 0)
				{
					return n;
				}
				// Finishing is checked only after an inflate that produced nothing, so all
				// buffered output is drained before -1 is reported.
				if (inflater.IsFinished())
				{
					return -1;
				}
				if (inflater.NeedsInput())
				{
					int filled = FillBuffer();
					// Without g, a zero-byte fill just loops and tries the base stream again.
					if (filled == 0 && this.g)
					{
						return 0;
					}
				}
				else
				{
					// No output, not finished and no need for input means the decoder cannot make
					// progress; this is reported as error 199.
					throw new ProtocolException(199, @"Internal error.");
				}
			}
		}

		/// Skips bytes by reading and discarding them.
		public override long Skip(long n)
		{
			// Reads chunks of at most 1000 bytes and stops early at end of data, returning the
			// count actually skipped. Skipping 2500 reads 1000, 1000 and 500; a zero or negative n
			// reads nothing and returns 0.
			byte[] discard = new byte[1000];

			long remaining = n;
			int max = 1000;

			while (remaining > 0)
			{
				int count = Read(discard, 0, (int)(remaining > max ? max : remaining));
				if (count <= 0)
				{
					break;
				}
				remaining -= count;
			}
			return n - remaining;
		}

		public long GetPosition()
		{
			// Counts compressed bytes consumed from the base stream, not bytes returned by Read.
			long b = position;
			return b;
		}
		public void SetVerifyChecksum(bool b)
		{
			this.g = b;
		}

		/// Reads a raw 4-byte integer from the underlying stream.
		protected internal int ReadBigEndianInt()
		{
			byte[] buf = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				int ch = baseStream.ReadByte();
				// position is advanced before the end check, so a failed read is counted too.
				++position;
				if (ch == -1)
				{
					throw new IOException(@"Could not read from underlying input stream.");
				}
				buf[i] = (byte)(ch);
			}

			return DecodeBigEndian(buf, 0, 4);
		}

		/// Converts bytes to an int.
		protected internal int DecodeBigEndian(byte[] b, int off, int len)
		{
			int result = 0;
			// Walks from the last byte to the first, shifting left each time, so b[off] ends up as
			// the lowest byte: bytes 01 02 00 00 give 0x00000201 = 513. Only a len of up to 4 fits
			// in the int result.
			for (int i = len - 1; i >= 0; --i)
			{
				result = (result << 8) + (b[off + i] & 0xff);
			}
			return result;
		}

		/// Called by Close() once all data has been inflated.
		protected internal virtual void VerifyChecksum()
		{
		}

		/// Reads and discards the next header byte from the underlying stream.
		protected internal void ReadHeaderByte()
		{
			if (baseStream.ReadByte() == -1)
			{
				throw new ProtocolException(102, @"The header is invalid.");
			}
			// position grows only after a byte was actually read.
			++position;
		}

		/// Reads footer bytes, first from the inflater's remaining input, then from the underlying stream.
		protected internal byte[] ReadFooter(int length)
		{
			byte[] footer = new byte[length];
			// Leftover input held by the inflater is used first: with 3 such bytes and a length of
			// 8, the other five are read from the base stream.
			byte[] buffer = inflater.TakeInput(length);
			System.Array.Copy(buffer, 0, footer, 0, buffer.Length);
			if (buffer.Length < length)
			{
				try
				{
					int c;
					for (int i = buffer.Length; i < length; i++)
					{
						c = baseStream.ReadByte();
						++position;
						// Each direct read advances position, and reaching the end of the stream
						// before length bytes throws error 127.
						if (c == -1)
						{
							throw new ProtocolException(127, @"The footer is truncated or absent.");
						}
						footer[i] = (byte)(c);
					}
				}
				catch (System.IO.IOException)
				{
					throw new ProtocolException(127, @"The footer is truncated or absent.");
				}
			}
			return footer;
		}
	}

	/// <summary>
	/// Adds gzip framing to DeflateStream. ReadHeader must run first: it checks the magic bytes,
	/// method and flags, skips optional fields, records the name, comment and time, and creates the
	/// CRC-32 calculator that VerifyChecksum needs. The base stream is always a HashComputer, so
	/// Reset can pass unused input to it before a new DecoderBase takes over.
	/// </summary>
	internal sealed class GzipInputStream : DeflateStream
	{
		private CDataMySqlProvider.ProviderInfo fileComment;
		/// <summary>
		/// The gzip trailer is 8 bytes, CRC-32 then input size, each stored least significant byte
		/// first; only the CRC is compared.
		/// </summary>
		private static int FooterLength = (8);

		private const int DefaultBufferSize = 4096;

		/// <summary>
		/// The three-argument base constructor leaves crc null until ReadHeader runs.
		/// </summary>
		public GzipInputStream(InputStream @is)
			: base(AsHashComputer(@is, DefaultBufferSize), new DecoderBase(), DefaultBufferSize)
		{
			fileComment = new CDataMySqlProvider.ProviderInfo();
		}

		internal string GetFileComment()
		{
			return fileComment.Value;
		}

		internal string GetFileName()
		{
			return fileName;
		}

		internal long GetModifiedTime()
		{
			// Converts header seconds to milliseconds as a long; a stored time of 2^31 seconds or
			// more arrives in the int field as a negative number.
			return modifiedSeconds * 1000L;
		}

		private static HashComputer AsHashComputer(InputStream @is, int bufferSize)
		{
			// An existing HashComputer is reused rather than wrapped again; the cast in Reset
			// depends on this type.
			return (@is is HashComputer) ? (HashComputer)@is : new HashComputer(@is, bufferSize);
		}

		private string ReadZeroTerminatedString()
		{
			int b;

			string ret = "";

			int n = (0);
			// Each kept byte is cast to char and passed with ret to ToStringOf, whose result
			// becomes the new ret. The count test runs only after a non-zero byte, so n is the
			// number of characters kept, or 501 once the limit is passed.
			while ((b = baseStream.ReadByte()) > (0) && n++ < 500)
			{
				ret = (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(ret, (char)(byte)b, 621, 608);
			}

			// Adds the characters plus one for the terminator: "ab" followed by 0 advances
			// position by 3. An end of stream or more than 500 characters throws error 102.
			position += n + ((b > 0) ? 0 : 1);
			if (b == -1 || n > 500)
			{
				throw new ProtocolException(102, @"File name unreadable.");
			}

			return ret;
		}

		public bool HasData()
		{
			try
			{
				// Any IOException from the base stream counts as having no data.
				return baseStream.Available() > 0;
			}
			catch (IOException)
			{
				return false;
			}
		}

		private void SkipData()
		{
			baseStream.Skip(skipLength);
		}

		/// Reads and verifies the GZIP header from the input stream.
		public void ReadHeader()
		{
			// +0: magic (2)
			if (baseStream.ReadByte() != 31)
			{
				throw new ProtocolException(102, @"The GZIP header is invalid.");
			}
			if (baseStream.ReadByte() != 139)
			{
				throw new ProtocolException(102, @"The GZIP header is invalid.");
			}
			// +2: compressionMethod (1)
			if (baseStream.ReadByte() != 8)
			{
				throw new ProtocolException(102, @"The GZIP header is invalid.");
			}
			// +3: flags (1)
			int flags = baseStream.ReadByte();
			// Bits with mask 224 are reserved in gzip and must be zero; an end of stream gives -1,
			// which also fails this test.
			if ((flags & 224) != 0)
			{
				throw new ProtocolException(102, @"The GZIP header is invalid.");
			}
			// Covers the four bytes read directly above, which bypass the position-tracking
			// helpers.
			position += 4;
			// +4: modificationTime (4)
			modifiedSeconds = ReadBigEndianInt();
			// +8: extraFlags (1)
			// +9: operatingSystem
			ReadHeaderByte();
			ReadHeaderByte();

			if ((flags & 4) != 0)
			{ // extraField present
				int v = baseStream.ReadByte();
				position++;
				if (v == -1)
				{
					throw new ProtocolException(102, @"The GZIP header is invalid.");
				}
				int part1 = (byte)(v & 0xff);
				v = baseStream.ReadByte();
				position++;
				if (v == -1)
				{
					throw new ProtocolException(102, @"The GZIP header is invalid.");
				}
				int part2 = (byte)(v & 0xff);
				// The extra field length is two bytes, low byte first: 0x06 then 0x00 give 6, and
				// that many bytes are consumed one at a time.
				int partLen = part1 + (part2 << 8);
				byte[] extraField = new byte[partLen];
				for (int i = 0; i < extraField.Length; i++)
				{
					ReadHeaderByte();
				}
			}
			if ((flags & 8) != 0)
			{ // fileName present
				fileName = ReadZeroTerminatedString();
			}
			if ((flags & 16) != 0)
			{ // comment present
				fileComment.Value = ReadZeroTerminatedString();
			}
			if ((flags & 2) != 0)
			{ // Crc16 present
				ReadHeaderByte();
				ReadHeaderByte();
			}

			// A fresh CRC-32 starts here, so only inflated data is checksummed, not header bytes.
			crc = new Crc32Calculator();
		}

		/// Pushes the unread input back to the underlying stream and starts a new inflater.
		public void Reset()
		{
			// All input the inflater still holds is passed to the HashComputer, and position drops
			// by that count; the new DecoderBase starts at a block header.
			byte[] window = inflater.TakeAllInput();
			HashComputer source = (HashComputer)baseStream;
			source.o(window, 0, window.Length);
			position -= window.Length;
			inflater = new DecoderBase();
		}

		protected internal override void VerifyChecksum()
		{
			byte[] footer = ReadFooter(FooterLength);
			// The first four footer bytes are decoded low byte first and masked to unsigned: 78 56
			// 34 12 gives 0x12345678.
			long storedCrc = DecodeBigEndian(footer, 0, 4) & 0xffffffffL;

			if (storedCrc != crc.GetValue())
			{
				throw new ProtocolException(127, @"The CRC-32 checksum is incorrect.");
			}
		}

		/// <summary>
		/// Matches the inherited Close except that VerifyChecksum is not called here, so the footer
		/// is checked only when other code calls VerifyChecksum.
		/// </summary>
		public override void Close()
		{
			// If the stream is already closed, don't do it again.
			if (closed)
			{
				return;
			}

			// Check CRC if it is set.
			if (expectedCrc != 0 && crc != null)
			{
				if ((uint)expectedCrc != crc.GetValue())
				{
					throw new ProtocolException(127, @"The CRC checksum is incorrect.");
				}
			}

			if (leaveOpen)
			{
				baseStream.Close();
			}

			closed = true;
		}
	}

	/// <summary>
	/// Wraps the inherited deflate writer with gzip framing. WriteHeader emits the magic, method 8,
	/// flags, time and optional strings. Write feeds every uncompressed byte to the CRC-32 sink and
	/// the size counter, and WriteTrailer passes both on as 32-bit ints. Times are kept in seconds,
	/// though the setter takes milliseconds.
	/// </summary>
	internal sealed class GzipOutputStream : DeflateOutputStream
	{
		private static byte[] Magic;
		static GzipOutputStream()
		{
			// 0x1F 0x8B are the gzip magic bytes.
			byte[] header = new byte[2];
			header[0] = (byte)(0x1f);
			header[1] = (byte)(0x8b);
			Magic = header;
		}

		private CDataMySqlProvider.ProviderInfo commentInfo;

		internal long UncompressedSize;
		internal long ModifiedSeconds;
		private string fileName;

		internal void SetModifiedTime(long value)
		{
			// Milliseconds become whole seconds by truncating division: 1999 becomes 1.
			ModifiedSeconds = (value / 1000);
		}

		public void SetFileName(string A)
		{
			fileName = A;
		}
		public string GetFileName()
		{
			return fileName;
		}

		public void SetComment(string A)
		{
			commentInfo.Value = A;
		}

		public string GetComment()
		{
			return commentInfo.Value;
		}

		internal GzipOutputStream(InputStream d, string a, IByteWriter e)
		{
			// The comment and file name start empty, so no optional flags are set unless a setter
			// stores text; a ModifiedSeconds of 0 makes WriteHeader use the current time.
			commentInfo = new CDataMySqlProvider.ProviderInfo();
			ModifiedSeconds = 0;
			fileName = "";
			commentInfo.Value = "";
			sink = new Crc32Calculator();
			Engine = new BufferedWriter(d, e);
			Writer = new ZipWriterCore(Engine);
			HeaderWritten = false;
			UncompressedSize = 0;
		}

		public GzipOutputStream(InputStream d)
			: this(d, "", null)
		{
		}

		protected internal override void WriteHeader()
		{
			Engine.WriteBlocks(Magic, 0, 2);
			Engine.WriteByteValue((8));

			// A non-empty file name sets bit 16 and a non-empty comment sets bit 8; the strings
			// are written further down, the comment first.
			int flags = 0;
			if (EncodeStream.GetStringLength<string>(fileName, 85, 98) > 0)
			{
				flags |= 16;
			}
			if (EncodeStream.GetStringLength<string>(commentInfo.Value, 392, 447) > 0)
			{
				flags |= 8;
			}
			Engine.WriteByteValue(flags);
			// A zero time is replaced by the current clock time, converted to Unix milliseconds
			// and then to seconds by SetModifiedTime.
			if (ModifiedSeconds == 0)
			{
				DateTime now = OpmlReader.GetTimestamp(649, 655);
				SetModifiedTime(UnixTime.ToUnixMillis(MimeEnvelope.GetTicks(ref now, 166, 191)));
			}
			// Only the low 32 bits of the seconds value are passed on.
			SetMemoryLevel((int)(ModifiedSeconds & 0xffffffffL));

			// Extra flags 0 and operating system 255 follow the time.
			Engine.WriteByteValue((0));
			Engine.WriteByteValue((255));
			if (EncodeStream.GetStringLength<string>(commentInfo.Value, 1019, 972) > 0)
			{
				// Each string goes through DataCodec.EncodeDefault and is closed with a zero byte,
				// the terminator that ReadZeroTerminatedString stops at.
				byte[] d = DataCodec.EncodeDefault(commentInfo.Value);
				Engine.WriteBlocks(d, 0, d.Length);
				Engine.WriteByteValue((0));
			}
			if (EncodeStream.GetStringLength<string>(fileName, 995, 980) > 0)
			{
				byte[] c = DataCodec.EncodeDefault(fileName);
				Engine.WriteBlocks(c, 0, c.Length);
				Engine.WriteByteValue((0));
			}
		}

		public override void Write(byte[] b, int off, int len)
		{
			base.Write(b, off, len);
			// CRC and size track the bytes the caller passed in, before compression.
			sink.UpdateBlock(b, off, len);
			UncompressedSize += len;
		}

		protected internal override void WriteTrailer()
		{
			// CRC first, then size, each cut to 32 bits: 5,000,000,000 bytes are recorded as
			// 705,032,704.
			SetMemoryLevel((int)(sink.GetValue() & 0xffffffffL));
			SetMemoryLevel((int)(UncompressedSize & 0xffffffffL));
		}
	}

	/// <summary>
	/// A resumable deflate decoder. State picks the block-level step and HuffmanState the step
	/// inside a compressed block. Both, along with Length, Distance, CopyLength and
	/// StoredRemaining, persist between calls, so decoding can stop when input runs out and later
	/// continue at the same step. Inflate alternates between draining OutputWindow into the
	/// caller's array and calling Decode.
	/// </summary>
	internal class DecoderBase
	{
		protected internal const int StateNewBlock = (0);

		protected internal const int StateStored = (1);

		protected internal const int StateStoredLength = (2);

		protected internal const int StateStoredCopy = (3);

		/// <summary>
		/// No constant is defined for 4 or 5; Decode treats such State values as an internal error.
		/// </summary>
		private const int StateDynamicHeader = (6);

		protected internal const int StateFinished = (7);

		private const int StateHuffman = (8);

		/// <summary>
		/// Values for HuffmanState: literal or length code, length extra bits, distance code,
		/// distance extra bits.
		/// </summary>
		private const int HuffmanLiteral = (10);

		private const int HuffmanLengthBits = (11);

		private const int HuffmanDistance = (12);

		private const int HuffmanDistanceBits = (13);

		/// Next decoding step
		protected internal int State;

		internal int HuffmanState;

		/// Contains the compressed input data.
		protected internal CertificateSettings BitInput;

		/// The finished output.
		protected internal OutputWindow OutputWindow;

		/// <summary>
		/// Length tables are indexed by symbol - 257 for symbols 257–285. Distance tables are
		/// indexed by the distance symbol, with 30 entries filled and the last two of 32 left at
		/// zero.
		/// </summary>
		protected internal int[] LengthBase = new int[29];

		protected internal int[] LengthExtraBits = new int[29];

		protected internal int[] DistanceBase = new int[32];

		protected internal int[] DistanceExtraBits = new int[32];

		public DecoderBase()
		{
			// Each instance fills its own tables.
			InitTables();
			TotalIn = 0;
			TotalOut = 0;
			BitInput = new CertificateSettings();
			// The window is 32768 bytes, the largest back-reference distance in deflate.
			OutputWindow = new OutputWindow(32768);
			State = 0;
		}

		protected internal int TotalIn;

		protected internal int TotalOut;

		private HuffmanTree literalTree;

		private HuffmanTree distanceTree;

		protected internal virtual void InitTables()
		{
			// Symbol 265 maps to index 8: base 11 with 1 extra bit, so lengths 11–12. Symbol 285
			// is fixed at 258 with no extra bits.
			int index = 0;
			LengthBase[index++] = 3;
			LengthBase[index++] = 4;
			LengthBase[index++] = 5;
			LengthBase[index++] = 6;
			LengthBase[index++] = 7;
			LengthBase[index++] = 8;
			LengthBase[index++] = 9;
			LengthBase[index++] = 10;
			LengthBase[index++] = 11;
			LengthBase[index++] = 13;
			LengthBase[index++] = 15;
			LengthBase[index++] = 17;
			LengthBase[index++] = 19;
			LengthBase[index++] = 23;
			LengthBase[index++] = 27;
			LengthBase[index++] = 31;
			LengthBase[index++] = 35;
			LengthBase[index++] = 43;
			LengthBase[index++] = 51;
			LengthBase[index++] = 59;
			LengthBase[index++] = 67;
			LengthBase[index++] = 83;
			LengthBase[index++] = 99;
			LengthBase[index++] = 115;
			LengthBase[index++] = 131;
			LengthBase[index++] = 163;
			LengthBase[index++] = 195;
			LengthBase[index++] = 227;
			LengthBase[index++] = 258;

			index = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 0;
			LengthExtraBits[index++] = 1;
			LengthExtraBits[index++] = 1;
			LengthExtraBits[index++] = 1;
			LengthExtraBits[index++] = 1;
			LengthExtraBits[index++] = 2;
			LengthExtraBits[index++] = 2;
			LengthExtraBits[index++] = 2;
			LengthExtraBits[index++] = 2;
			LengthExtraBits[index++] = 3;
			LengthExtraBits[index++] = 3;
			LengthExtraBits[index++] = 3;
			LengthExtraBits[index++] = 3;
			LengthExtraBits[index++] = 4;
			LengthExtraBits[index++] = 4;
			LengthExtraBits[index++] = 4;
			LengthExtraBits[index++] = 4;
			LengthExtraBits[index++] = 5;
			LengthExtraBits[index++] = 5;
			LengthExtraBits[index++] = 5;
			LengthExtraBits[index++] = 5;
			LengthExtraBits[index++] = 0;

			index = 0;
			// Distance symbol 4 gives base 5 with 1 extra bit, covering 5–6; symbol 29 covers
			// 24577–32768 with 13 extra bits.
			DistanceBase[index++] = 1;
			DistanceBase[index++] = 2;
			DistanceBase[index++] = 3;
			DistanceBase[index++] = 4;
			DistanceBase[index++] = 5;
			DistanceBase[index++] = 7;
			DistanceBase[index++] = 9;
			DistanceBase[index++] = 13;
			DistanceBase[index++] = 17;
			DistanceBase[index++] = 25;
			DistanceBase[index++] = 33;
			DistanceBase[index++] = 49;
			DistanceBase[index++] = 65;
			DistanceBase[index++] = 97;
			DistanceBase[index++] = 129;
			DistanceBase[index++] = 193;
			DistanceBase[index++] = 257;
			DistanceBase[index++] = 385;
			DistanceBase[index++] = 513;
			DistanceBase[index++] = 769;
			DistanceBase[index++] = 1025;
			DistanceBase[index++] = 1537;
			DistanceBase[index++] = 2049;
			DistanceBase[index++] = 3073;
			DistanceBase[index++] = 4097;
			DistanceBase[index++] = 6145;
			DistanceBase[index++] = 8193;
			DistanceBase[index++] = 12289;
			DistanceBase[index++] = 16385;
			DistanceBase[index++] = 24577;

			index = 0;
			DistanceExtraBits[index++] = 0;
			DistanceExtraBits[index++] = 0;
			DistanceExtraBits[index++] = 0;
			DistanceExtraBits[index++] = 0;
			DistanceExtraBits[index++] = 1;
			DistanceExtraBits[index++] = 1;
			DistanceExtraBits[index++] = 2;
			DistanceExtraBits[index++] = 2;
			DistanceExtraBits[index++] = 3;
			DistanceExtraBits[index++] = 3;
			DistanceExtraBits[index++] = 4;
			DistanceExtraBits[index++] = 4;
			DistanceExtraBits[index++] = 5;
			DistanceExtraBits[index++] = 5;
			DistanceExtraBits[index++] = 6;
			DistanceExtraBits[index++] = 6;
			DistanceExtraBits[index++] = 7;
			DistanceExtraBits[index++] = 7;
			DistanceExtraBits[index++] = 8;
			DistanceExtraBits[index++] = 8;
			DistanceExtraBits[index++] = 9;
			DistanceExtraBits[index++] = 9;
			DistanceExtraBits[index++] = 10;
			DistanceExtraBits[index++] = 10;
			DistanceExtraBits[index++] = 11;
			DistanceExtraBits[index++] = 11;
			DistanceExtraBits[index++] = 12;
			DistanceExtraBits[index++] = 12;
			DistanceExtraBits[index++] = 13;
			DistanceExtraBits[index++] = 13;

		}

		/// <summary>
		/// Holds the count of extra bits still to read for the current length or distance, not a
		/// byte count.
		/// </summary>
		internal int CopyLength = 0;

		internal int Length = 0;

		internal int Distance = 0;

		internal int StoredRemaining = 0;

		/// <summary>
		/// Set from the header of the block being decoded; the next StateNewBlock step then moves
		/// to StateFinished instead of reading another header.
		/// </summary>
		private bool isLastBlock = false;

		private StringTokenizer.TokenState dynamicState = new StringTokenizer.TokenState();

		public bool IsFinished()
		{
			// True only after the last block has been passed and while OutputWindow.q() is 0; a
			// non-zero value keeps the decoder unfinished.
			bool temp13 = State == 7 && OutputWindow.q() == 0;
			return temp13;
		}

		public int GetAvailableBytes()
		{
			return OutputWindow.q();
		}

		public bool NeedsInput()
		{
			return BitInput.q();
		}

		private bool DecodeHuffman()
		{
			// Decoding runs only while free is at least 258, the longest possible match, so any
			// copy started here has room.
			int free = OutputWindow.H();

			while (free >= 258)
			{
				int symbol;

				switch (HuffmanState)
				{
					case HuffmanLiteral:
						// Symbols 0–255 have no bits above 0xff and go to OutputWindow.S, while -1
						// and codes of 256 and up leave the loop. Each literal lowers free, and
						// dropping below 258 returns true so the window can drain.
						while (((symbol = literalTree.w(BitInput)) & ~0xff) == 0)
						{
							OutputWindow.S(symbol);
							if (--free < 258)
							{
								return true;
							}
						}
						// Returning false keeps HuffmanState at the literal step, so the next call
						// starts again there.
						if (symbol == -1)
						{
							return false;
						}
						if (symbol == 256)
						{
							State = StateNewBlock;
							return true;
						}

						// Symbol 266 selects index 9: base 13 plus 1 extra bit read in the next
						// step, giving length 13 or 14.
						Length = LengthBase[symbol - 257];
						CopyLength = LengthExtraBits[symbol - 257];
						HuffmanState = HuffmanLengthBits;
						goto case HuffmanLengthBits;

					case HuffmanLengthBits:
						if (CopyLength > 0)
						{
							// A negative result returns false with HuffmanState already advanced,
							// so the next call retries only the extra bits; the bits are added
							// before U is called.
							int bits = BitInput.q(CopyLength);
							if (bits < 0)
							{
								return false;
							}
							Length += bits;
							BitInput.U(CopyLength);
						}
						HuffmanState = HuffmanDistance;
						goto case HuffmanDistance;

					case HuffmanDistance:
						symbol = distanceTree.w(BitInput);
						if (symbol == -1)
						{
							return false;
						}
						// Distance symbol 6 gives base 9 with two extra bits, so distances 9–12.
						Distance = DistanceBase[symbol];
						CopyLength = DistanceExtraBits[symbol];
						HuffmanState = HuffmanDistanceBits;
						goto case HuffmanDistanceBits;

					case HuffmanDistanceBits:
						if (Length > free)
						{
							return true;
						}
						if (CopyLength > 0)
						{
							int bits = BitInput.q(CopyLength);
							if (bits < 0)
							{
								return false;
							}
							Distance += bits;
							BitInput.U(CopyLength);
						}
						// After this call free shrinks by Length, and the next symbol is read as a
						// literal or length code.
						OutputWindow.H(Length, Distance);
						free -= Length;
						HuffmanState = HuffmanLiteral;
						break;
				}
			}
			return true;
		}

		/// Decodes deflated blocks; returns false if more input is needed.
		protected internal virtual bool Decode()
		{
			try
			{
				switch (State)
				{
					case StateFinished:
						return false;

					case StateNewBlock:
						if (isLastBlock)
						{
							State = StateFinished;
							return false;
						}

						// Three header bits: bit 0 marks the last block and bits 1–2 give the
						// type, 0 stored, 1 fixed, 2 dynamic, 3 rejected. A header value of 3
						// means the last block with fixed codes.
						int header = BitInput.D(3);
						isLastBlock = (header & 1) == 1;
						header >>= 1;

						switch (header)
						{
							case 0:
								BitInput.j();
								State = StateStored;
								break;

							case 1:
								literalTree = HuffmanTree.b();
								distanceTree = HuffmanTree.F();
								HuffmanState = HuffmanLiteral;
								State = StateHuffman;
								break;

							case 2:
								State = StateDynamicHeader;
								dynamicState.savedIndex = new DynamicBlock();
								break;

							default:
								throw new ProtocolException(101, @"Unknown block type.");
						}
						// Returning true lets Inflate call Decode again for the new state.
						return true;

					case StateStored:
						// State is advanced after each 16-bit field, so if the next read runs out
						// of input, code 130 returns false and the next call resumes at the right
						// field.
						StoredRemaining = BitInput.D(16);
						State = StateStoredLength;
						goto case StateStoredLength;

					case StateStoredLength:
						int complement = BitInput.D(16);
						// The second field must be the bitwise complement of the first: a length
						// of 5 requires 0xFFFA.
						if (complement != (StoredRemaining ^ 0xffff))
						{
							throw new ProtocolException(101, @"Bad length.");
						}
						State = StateStoredCopy;
						goto case StateStoredCopy;

					case StateStoredCopy:
						// Copies as much of the stored block as OutputWindow.y allows, possibly
						// nothing. An unfinished block stays in this state and returns true only
						// while BitInput.q() is false.
						int copied = OutputWindow.y(BitInput, StoredRemaining);
						StoredRemaining -= copied;
						if (StoredRemaining == 0)
						{
							State = StateNewBlock;
							return true;
						}
						return !BitInput.q();

					case StateDynamicHeader:
						// If input runs out here, the 130 path leaves State at StateDynamicHeader,
						// and the same DynamicBlock is used again on the next call.
						dynamicState.savedIndex.H(BitInput);
						literalTree = dynamicState.savedIndex.b();
						distanceTree = dynamicState.savedIndex.q();
						State = StateHuffman;
						HuffmanState = HuffmanLiteral;
						goto case StateHuffman;

					case StateHuffman:
						return DecodeHuffman();
				}
				// Reached only for State values that have no case, such as 4 or 5.
				throw new ProtocolException(199, @"End of case statement!");
			}
			catch (ProtocolException ex)
			{
				// Code 130 means input ran out partway through a step and becomes a normal false.
				// Other protocol errors pass through unchanged, and any other exception becomes
				// code 101.
				if (ex.GetErrorCode() == 130)
				{ // needs input
					return false;
				}
				throw ex;
			}
			catch (System.Exception)
			{
				throw new ProtocolException(101, @"Error decoding compressed data.");
			}
		}

		/// Starts over for a new stream; input not yet used is dropped.
		public virtual void Reset()
		{
			// New BitInput and window objects drop both pending input and undelivered output;
			// HuffmanState and the trees are assigned again by the next block header before use.
			State = StateNewBlock;
			isLastBlock = false;
			TotalIn = 0;
			TotalOut = 0;
			BitInput = new CertificateSettings();
			OutputWindow = new OutputWindow(32768);
		}

		/// Adds more input for the decompressor to use.
		public void SetInput(byte[] b)
		{
			SetInputRange(b, 0, b.Length);
		}

		/// Adds more input for the decompressor to use.
		public void SetInputRange(byte[] b, int off, int len)
		{
			BitInput.q(b, off, len);
			// TotalIn counts bytes offered to the decoder, not bytes consumed.
			TotalIn += len;
		}

		/// Decompresses deflated data into the output buffer and returns the number of bytes copied.
		public int Inflate(byte[] b, int off, int len)
		{
			if (len <= 0)
			{
				throw new ProtocolException(199, @"Can't inflate <= 0 bytes of input!");
			}
			int total = 0;
			while (true)
			{
				// decompress what is in the window
				int tmp = OutputWindow.q(b, off, len);
				off += tmp;
				total += tmp;
				TotalOut += tmp;
				len -= tmp;
				if (len == 0)
				{
					return total;
				}
				// The loop goes on while Decode makes progress or the window still holds output.
				// For example, asking for 100 bytes with 40 in the window copies 40, then decodes
				// until the other 60 arrive or Decode returns false with the window empty.
				if (!(Decode() || OutputWindow.q() > 0))
				{
					break;
				}
			}
			return total;
		}

		/// Returns the number of input bytes not yet consumed.
		public int GetRemainingInput()
		{
			int remaining = BitInput.E();
			return remaining;
		}

		/// Takes all remaining buffered input.
		public byte[] TakeAllInput()
		{
			// Sized by BitInput.E(), the same count GetRemainingInput reports.
			byte[] window = new byte[BitInput.E()];
			BitInput.j();
			BitInput.I(window, 0, window.Length);

			byte[] p = window;
			return p;
		}

		/// Takes up to the given number of remaining buffered input bytes.
		public byte[] TakeInput(int a)
		{
			// Make sure we only take as much as is actually in the buffer
			if (a > GetRemainingInput())
			{
				// Asking for 8 bytes when 3 remain returns a 3-byte array, which ReadFooter tops
				// up from the base stream.
				a = GetRemainingInput();
			}

			byte[] storeTheLastWindow = new byte[a];
			BitInput.j();
			BitInput.I(storeTheLastWindow, 0, storeTheLastWindow.Length);

			return storeTheLastWindow;
		}

		/// Signals that the compressed stream ended early.
		public virtual void ThrowEndedEarly()
		{
			// Virtual so a subclass can replace the thrown error; FillBuffer calls it when the
			// base stream reports a negative count.
			throw new ProtocolException(150, @"Deflated stream ends early.");
		}
	}

}
