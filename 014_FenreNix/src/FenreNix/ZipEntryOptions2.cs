/*
 * Holds low-level pieces for reading and writing ZIP entries. MemoryBuffer is a char array
 * addressed through a shared AddressBias, storing little-endian 16- and 32-bit values one byte per
 * char; PointerNode chains and AttributeWriter views point into it by biased address. HybridStream
 * gives one read and seek interface over a random-access EntryContext, a ByteSink stream or an
 * in-memory byte array, and allows writes only on the EntryContext. ZipCryptoEngine keeps three
 * rolling keys for traditional ZIP encryption. ZipEntryOptions2 keeps per-entry settings such as
 * compression method, encryption mode, AES strength, extra data and timestamps, and converts
 * between DOS and tick times.
 */
namespace FenreNix
{
	/// <summary>
	/// Every access subtracts AddressBias, so address AddressBias + 5 reads data[5]; passing a
	/// plain array index instead of a biased address gives a negative index and throws.
	/// </summary>
	internal sealed class MemoryBuffer
	{
		private char[] data;

		private int size;

		public MemoryBuffer(int size)
		{
			// The 24 chars past the first size chars hold two 12-char regions: OpenCursor starts
			// at the first one and GetEntryView at the second.
			this.data = new char[size + 12 + 12];
			this.size = size;
		}

		public BlockCursor OpenCursor()
		{
			return new BlockCursor(this, this.size + MemoryBuffer.AddressBias);
		}

		public AttributeWriter GetEntryView()
		{
			int num = MemoryBuffer.AddressBias + 12;
			int num2 = this.size + num;
			return new AttributeWriter(this, num2);
		}

		public char[] ReadChars(int address, int count)
		{
			char[] array = new char[count];
			int num = 0;
			while (num < count)
			{
				array[num] = this.data[address + num - MemoryBuffer.AddressBias];
				num++;
			}
			return array;
		}

		public void WriteChars(int address, char[] chars)
		{
			int num = 0;
			while (num < chars.Length)
			{
				this.data[address + num - MemoryBuffer.AddressBias] = chars[num];
				num++;
			}
		}

		public char ReadChar(int address)
		{
			return this.data[address - MemoryBuffer.AddressBias];
		}

		public void WriteChar(int address, char value)
		{
			this.data[address - MemoryBuffer.AddressBias] = value;
		}

		/// <summary>
		/// Little-endian, with the char at address as the low byte: chars 0x78, 0x56, 0x34, 0x12
		/// give 0x12345678. The final mask keeps the result within 32 bits.
		/// </summary>
		public long ReadUInt32(int address)
		{
			char c = this.ReadChar(address);
			char c2 = this.ReadChar(address + 1);
			char c3 = this.ReadChar(address + 2);
			char c4 = this.ReadChar(address + 3);
			return (long)((ulong)((long)c4 << 24) + (ulong)((long)c3 << 16) + (ulong)((long)c2 << 8) + (ulong)c & 4294967295UL);
		}

		/// <summary>
		/// Inverse of ReadUInt32: each char gets one byte masked to 0..255, low byte first, and
		/// bits of value above 32 are dropped.
		/// </summary>
		public void WriteUInt32(int address, long value)
		{
			char c2 = (char)(value >> 24 & 255L);
			char c3 = (char)(value >> 16 & 255L);
			char c4 = (char)(value >> 8 & 255L);
			char c5 = (char)(value & 255L);
			this.WriteChar(address, c5);
			this.WriteChar(address + 1, c4);
			this.WriteChar(address + 2, c3);
			this.WriteChar(address + 3, c2);
		}

		/// <summary>
		/// Two-char little-endian read: chars 0x34 then 0x12 give 0x1234.
		/// </summary>
		public int ReadUInt16(int address)
		{
			char c = this.ReadChar(address);
			return ((int)this.ReadChar(address + 1) << 8) + (int)c & 65535;
		}

		public void WriteUInt16(int address, int value)
		{
			char c2 = (char)(value >> 8 & 255);
			char c3 = (char)(value & 255);
			this.WriteChar(address, c3);
			this.WriteChar(address + 1, c2);
		}

		/// <summary>
		/// Both offsets are used as addresses in this buffer's own array, whatever buffer the views
		/// were made for, and chars are copied lowest offset first.
		/// </summary>
		public void CopyBytes(AttributeWriter target, AttributeWriter source, int count)
		{
			int sourceOffset = source.GetOffset();
			int targetOffset = target.GetOffset();
			for (int num = 0; num < count; num++)
			{
				this.data[targetOffset + num - MemoryBuffer.AddressBias] = this.data[sourceOffset + num - MemoryBuffer.AddressBias];
			}
		}

		/// <summary>
		/// Public, static and not readonly, so a change moves the mapping for every MemoryBuffer
		/// and for every biased address already handed out.
		/// </summary>
		public static int AddressBias = 5439552;
	}
	/// <summary>
	/// Each constructor sets one of file, source or bytes, and every method checks them in that
	/// order: file, then source, then the array. cursor.Flags is the array position and
	/// cursor.Length the count of stream bytes consumed; the file keeps its own position.
	/// </summary>
	internal sealed class HybridStream
	{
		private EntryContext file;

		private byte[] bytes;

		private ByteSink source;

		private PrivateKeyAttributes.NativeHandle cursor;

		public HybridStream(string path, string mode)
		{
			this.file = null;
			this.bytes = null;
			this.cursor.Flags = 0;
			this.source = null;
			this.cursor.Length = 0L;
			this.file = new EntryContext(path, mode);
		}

		public HybridStream(FileHandle handle, string mode)
		{
			this.file = null;
			this.bytes = null;
			this.cursor.Flags = 0;
			this.source = null;
			this.cursor.Length = 0L;
			this.file = new EntryContext(handle, mode);
		}

		public HybridStream(byte[] data)
		{
			this.file = null;
			this.bytes = null;
			this.cursor.Flags = 0;
			this.source = null;
			this.cursor.Length = 0L;
			this.bytes = PemConverter.CopyBytes(data);
		}

		public HybridStream(ByteSink stream)
		{
			this.file = null;
			this.bytes = null;
			this.cursor.Flags = 0;
			this.source = null;
			this.cursor.Length = 0L;
			this.source = stream;
		}

		public HybridStream(EntryContext context)
		{
			this.file = null;
			this.bytes = null;
			this.cursor.Flags = 0;
			this.source = null;
			this.cursor.Length = 0L;
			this.file = context;
		}

		public bool HasRandomAccess()
		{
			return this.file != null;
		}

		public EntryContext GetRandomAccess()
		{
			if (this.file == null)
			{
				throw new System.IO.IOException("Not a RandomAccessFile!");
			}
			return this.file;
		}

		/// <summary>
		/// At the end of the array this throws, while ReadBytes there returns -1, so code looping
		/// to end of input over an array should use ReadBytes or check Length.
		/// </summary>
		public int ReadByte()
		{
			int result;
			if (this.file != null)
			{
				result = this.file.ReadByte();
			}
			else
			{
				if (this.source != null)
				{
					// The position counter is advanced only when a byte was read.
					result = this.source.ReadByte();
					if (result >= 0)
					{
						this.cursor.Length = this.cursor.Length + 1L;
					}
				}
				else
				{
					if (this.cursor.Flags >= this.bytes.Length)
					{
						throw new System.IO.IOException("Byte array index out of bounds.");
					}
					int index = this.cursor.Flags;
					this.cursor.Flags = index + 1;
					result = (this.bytes[index] & 255);
				}
			}
			return result;
		}

		public int ReadBytes(byte[] buffer, int offset, int count)
		{
			int result;
			if (this.file != null)
			{
				result = this.file.ReadBytes(buffer, offset, count);
			}
			else
			{
				if (this.source != null)
				{
					// Advanced by what Read returned, so GetPosition follows the stream.
					result = this.source.Read(buffer, offset, count);
					if (result > 0)
					{
						this.cursor.Length = this.cursor.Length + (long)result;
					}
				}
				else
				{
					// Example: 10-byte array, position 7, count 5: count is cut to 3, the position
					// becomes 10 and 3 is returned; the next call returns -1.
					if (this.cursor.Flags >= this.bytes.Length)
					{
						result = -1;
					}
					else
					{
						if (count > this.bytes.Length - this.cursor.Flags)
						{
							count = this.bytes.Length - this.cursor.Flags;
						}
						ByteHelper.CopyArray(this.bytes, this.cursor.Flags, buffer, offset, count);
						this.cursor.Flags = this.cursor.Flags + count;
						result = count;
					}
				}
			}
			return result;
		}

		public int ReadBuffer(byte[] buffer)
		{
			return this.ReadBytes(buffer, 0, buffer.Length);
		}

		public int Skip(int count)
		{
			int result;
			if (this.file != null)
			{
				result = this.file.Skip(count);
			}
			else
			{
				if (this.source != null)
				{
					this.cursor.Length = this.cursor.Length + (long)count;
					result = (int)this.source.Skip((long)count);
				}
				else
				{
					// Works like the array branch of ReadBytes: -1 at the end, otherwise the count
					// clamped to the bytes left, with no copying.
					if (this.cursor.Flags >= this.bytes.Length)
					{
						result = -1;
					}
					else
					{
						if (count > this.bytes.Length - this.cursor.Flags)
						{
							count = this.bytes.Length - this.cursor.Flags;
						}
						this.cursor.Flags = this.cursor.Flags + count;
						result = count;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Only an EntryContext can be written or resized; Truncate, WriteAll, WriteBytes and
		/// SetLength throw IOException on stream and array backings.
		/// </summary>
		public void Truncate(int value)
		{
			if (this.file != null)
			{
				this.file.Truncate(value);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		public void WriteAll(byte[] buffer)
		{
			if (this.file != null)
			{
				this.file.WriteAll(buffer);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		public void WriteBytes(byte[] buffer, int offset, int count)
		{
			if (this.file != null)
			{
				this.file.WriteBytes(buffer, offset, count);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		public long GetPosition()
		{
			long result;
			if (this.file != null)
			{
				result = this.file.GetPosition();
			}
			else
			{
				if (this.source != null)
				{
					result = this.cursor.Length;
				}
				else
				{
					result = (long)this.cursor.Flags;
				}
			}
			return result;
		}

		internal void Y(long position) { Seek(position); }

		public void Seek(long position)
		{
			if (this.file != null)
			{
				this.file.Seek(position);
			}
			else
			{
				if (this.source != null)
				{
					// The stream is first moved back by the bytes consumed so far and then forward
					// by position, so the target is counted from the stream start rather than from
					// the current spot.
					this.source.Skip(-this.cursor.Length);
					this.source.Skip(position);
					this.cursor.Length = position;
				}
				else
				{
					// A position equal to the array length is allowed and leaves the stream at its
					// end; negative or larger positions throw.
					if (position < 0L || position > (long)this.bytes.Length)
					{
						throw new System.IO.IOException("Array index out of bounds.");
					}
					this.cursor.Flags = (int)position;
				}
			}
		}

		public long Length
		{
			get
			{
				long result;
				if (this.file != null)
				{
					result = this.file.Length;
				}
				else
				{
					// Stream length is not stored: it is the bytes consumed plus what
					// source.Available() reports at the time of the call.
					if (this.source != null)
					{
						result = this.cursor.Length + this.source.Available();
					}
					else
					{
						result = (long)this.bytes.Length;
					}
				}
				return result;
			}
		}

		public void SetLength(long length)
		{
			if (this.file != null)
			{
				this.file.SetLength(length);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		/// <summary>
		/// Flush does nothing on stream and array backings instead of throwing as the write methods
		/// do.
		/// </summary>
		public void Flush()
		{
			if (this.file != null)
			{
				this.file.Flush();
			}
		}

		/// <summary>
		/// On the stream and array backings end of input throws instead of returning -1, so a
		/// returned value is a real byte; on a stream the counter moves only after a successful
		/// read.
		/// </summary>
		public byte ReadRequiredByte()
		{
			byte result;
			if (this.file != null)
			{
				result = (byte)this.file.ReadRequiredByte();
			}
			else
			{
				if (this.source != null)
				{
					int value = this.source.ReadByte();
					if (value < 0)
					{
						throw new System.IO.IOException("End of input reached.");
					}
					this.cursor.Length = this.cursor.Length + 1L;
					result = (byte)value;
				}
				else
				{
					if (this.cursor.Flags == this.bytes.Length)
					{
						throw new System.IO.IOException("End of input reached.");
					}
					int index = this.cursor.Flags;
					this.cursor.Flags = index + 1;
					result = this.bytes[index];
				}
			}
			return result;
		}

		/// <summary>
		/// Returns Delegate.Combine of the two delegates; tag1 and tag2 are not used.
		/// </summary>
		internal static System.Delegate CombineDelegates<T0, T1>(T0 first, T1 second, short tag1, char tag2) where T0 : System.Delegate where T1 : System.Delegate
		{
			return System.Delegate.Combine(first, second);
		}
	}
	/// <summary>
	/// Code280A and Code280B share the value 280, as do Code283A and Code283B, so both of a pair
	/// cannot be case labels in one switch.
	/// </summary>
	internal sealed class CodeTable
	{
		public const int Code143 = 143;

		public const int Code144 = 144;

		public const int Code221 = 221;

		public const int Code222 = 222;

		public const int Code270 = 270;

		public const int Code271 = 271;

		public const int Code272 = 272;

		public const int Code273 = 273;

		public const int Code274 = 274;

		public const int Code275 = 275;

		public const int Code276 = 276;

		public const int Code279 = 279;

		public const int Code280A = 280;

		public const int Code280B = 280;

		public const int Code281 = 281;

		public const int Code282 = 282;

		public const int Code283A = 283;

		public const int Code283B = 283;

		public const int Code284 = 284;

		public const int Code285 = 285;

		public const int Code286 = 286;

		public const int Code287 = 287;

		public const int Code288 = 288;

		public const int Code289 = 289;

		public const int Code290 = 290;

		public const int Code291 = 291;

		internal sealed class RequestState
		{
			internal bool isReady;

			internal byte[] payload;

			internal string entryName;

			internal ByteSink sourceStream;

			internal bool isComplete;

			internal bool isLocked;

			internal long timestamp;

			internal int count;

			internal IStatusSink handler;
		}
	}
	/// <summary>
	/// key1 is held in the Count field of a ProductValue.Tally, so every update goes through
	/// key1.Count. An engine from the parameterless constructor has all keys at zero until
	/// InitializeKeys is called.
	/// </summary>
	internal sealed class ZipCryptoEngine
	{
		private uint key0;

		private uint key2;

		private ProductValue.Tally key1;

		public ZipCryptoEngine()
		{
			this.key1 = new ProductValue.Tally();
			this.key0 = 0u;
			this.key1.Count = 0u;
			this.key2 = 0u;
		}

		public ZipCryptoEngine(byte[] password)
		{
			this.key1 = new ProductValue.Tally();
			this.key0 = 0u;
			this.key1.Count = 0u;
			this.key2 = 0u;
			this.InitializeKeys(password);
		}

		/// <summary>
		/// Resets all three keys to fixed starting values before mixing in the password, so a
		/// second call restarts the key state rather than continuing it.
		/// </summary>
		public void InitializeKeys(byte[] password)
		{
			this.key0 = 305419896u;
			this.key1.Count = 591751049u;
			this.key2 = 878082192u;
			this.UpdateKeysFromBytes(password);
		}

		/// <summary>
		/// Depends only on the low 16 bits of key2 and changes no state. Example: low bits 16 give
		/// 18, 18 * 19 = 342, 342 &gt;&gt; 8 = 1, so the byte is 1.
		/// </summary>
		public byte GetKeystreamByte()
		{
			uint num = (this.key2 & 65535u) | 2u;
			return (byte)(num * (num ^ 1u) >> 8);
		}

		/// <summary>
		/// Order matters: key1 uses the key0 just updated, and key2 is fed the top byte of the key1
		/// just updated; the key1 arithmetic relies on uint wrap-around.
		/// </summary>
		public void UpdateKeys(byte value)
		{
			this.key0 = ChecksumState.UpdateCrc(this.key0, value);
			this.key1.Count += (this.key0 & 255u);
			this.key1.Count = this.key1.Count * 134775813u + 1u;
			this.key2 = ChecksumState.UpdateCrc(this.key2, (byte)(this.key1.Count >> 24));
		}

		/// <summary>
		/// Bytes are mixed in array order; an empty array leaves the keys unchanged.
		/// </summary>
		public void UpdateKeysFromBytes(byte[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				this.UpdateKeys(values[i]);
			}
		}
	}
	/// <summary>
	/// Several settings live in the header struct: general flags in Index, buffer size in Size,
	/// worker count in Offset, timeout ticks in Position, checkpoint in Length, sealed state in
	/// IsValid, raw buffer in Bytes, label in Path, marker in Flags and the password in Key.
	/// </summary>
	internal sealed class ZipEntryOptions2
	{
		public const int Value0 = 0;

		public const int Value8 = 8;

		public const int Value9 = 9;

		public const int Value98 = 98;

		public const int Value12 = 12;

		public const int Value99 = 99;

		public const int Value1 = 1;

		public const int Value2 = 2;

		public const int Value4 = 4;

		public const int Value16 = 16;

		public const int Value32 = 32;

		public const int Value32B = 32;

		public const int ValueNegative1 = -1;

		public const int Value10 = 10;

		public const int Value20 = 20;

		public const int Value45 = 45;

		public const int Value1B = 1;

		public const int Value2B = 2;

		public const int Value3 = 3;

		public const int Value0B = 0;

		public const int Value1C = 1;

		public const int Value2C = 2;

		public const int Value1D = 1;

		public const int Value2D = 2;

		/// <summary>
		/// saltText and passwordText are read only by BuildPasswordBytes and are separate from the
		/// password in header.Key, so SetPassword does not change the bytes it builds.
		/// </summary>
		private string saltText;

		private string passwordText;

		private int aesStrength;

		/// <summary>
		/// Holds 0, 1 or 2: SetEncryption gives 0 or 2, EnableAes gives 2 and ParseExtraBlock gives
		/// 1; IsAesEncrypted tests for 2 and IsAesPending for 1.
		/// </summary>
		private int encryptionMode;

		private int compressionMethod;

		private long dataOffset;

		private bool streamed;

		private bool usesUtf8;

		private bool useZip64;

		private long lastWriteTicks;

		private int dosTimestamp;

		private int fileAttributes;

		private int versionNeeded;

		private bool encrypted;

		private byte[] extraData;

		/// <summary>
		/// Public, so a direct write skips the size check that SetFileSize makes.
		/// </summary>
		public long fileSize;

		private int aesVersion;

		private ConfigurationRecord.FileHeader header;

		/// <summary>
		/// Defaults: compression method 8, buffer size 4, version needed 20, unknown sizes, offsets
		/// and attributes as -1, empty extra data, and the given password in header.Key.
		/// </summary>
		public ZipEntryOptions2(string password)
		{
			this.header = new ConfigurationRecord.FileHeader();
			this.saltText = "";
			this.passwordText = "";
			this.aesStrength = 0;
			this.header.Index = 0;
			this.encryptionMode = 0;
			this.compressionMethod = 8;
			this.header.Size = 4;
			this.header.Offset = 0;
			this.header.Position = -1L;
			this.header.Length = -1L;
			this.dataOffset = -1L;
			this.header.IsValid = false;
			this.streamed = false;
			this.usesUtf8 = false;
			this.useZip64 = false;
			this.lastWriteTicks = 0L;
			this.dosTimestamp = 0;
			this.fileAttributes = -1;
			this.versionNeeded = 20;
			this.encrypted = false;
			this.extraData = new byte[0];
			this.header.Bytes = null;
			this.header.Path = "";
			this.fileSize = -1L;
			this.header.Flags = -1;
			this.aesVersion = 0;
			this.header.Key = password;
		}

		public bool IsEncrypted()
		{
			return this.encrypted;
		}

		public void SetEncrypted(bool value)
		{
			this.encrypted = value;
		}

		public string GetPassword()
		{
			return this.header.Key;
		}

		public void SetPassword(string value)
		{
			this.header.Key = value;
		}

		public int GetCompressionMethod()
		{
			return this.compressionMethod;
		}

		public void SetCompressionMethod(int value)
		{
			this.compressionMethod = value;
		}

		public int GetBufferSize()
		{
			return this.header.Size;
		}

		public void SetBufferSize(int value)
		{
			this.header.Size = value;
		}

		/// <summary>
		/// With encryption mode 2 the reported method is 99 while the real one stays in
		/// compressionMethod; WriteAesExtraField stores that real method in the extra field and
		/// ReadAesExtraData reads it back.
		/// </summary>
		public int GetEffectiveMethod()
		{
			int result;
			if (this.IsAesEncrypted())
			{
				result = ZipEntryOptions2.Value99;
			}
			else
			{
				result = this.compressionMethod;
			}
			return result;
		}

		public long GetTimeoutTicks()
		{
			return this.header.Position;
		}

		public void SetTimeoutTicks(long value)
		{
			this.header.Position = value;
		}

		public bool GetUseZip64()
		{
			return this.useZip64;
		}

		public void SetUseZip64(bool value)
		{
			this.useZip64 = value;
		}

		public long GetCheckpoint()
		{
			return this.header.Length;
		}

		public void SetCheckpoint(long value)
		{
			this.header.Length = value;
		}

		public long GetDataOffset()
		{
			return this.dataOffset;
		}

		public void SetDataOffset(long value)
		{
			this.dataOffset = value;
		}

		public bool IsStreamed()
		{
			return this.streamed;
		}

		public void SetStreamed(bool value)
		{
			this.streamed = value;
		}

		public bool IsAesEncrypted()
		{
			return this.encryptionMode == 2;
		}

		public bool IsAesVersionTwo()
		{
			return this.encryptionMode == 2 && this.aesVersion == 2;
		}

		public bool IsStreamedUnencrypted()
		{
			return this.streamed && this.encryptionMode == 0;
		}

		public void SetEncryption(bool value)
		{
			this.encryptionMode = (value ? 2 : 0);
		}

		public bool IsKeyed()
		{
			return this.IsAesEncrypted() || this.IsAesPending();
		}

		/// <summary>
		/// True only for mode 1 with strength 1, 2 or 3; a mode 1 entry whose algorithm
		/// ParseExtraBlock did not recognise keeps its earlier strength, which may fail this test.
		/// </summary>
		public bool IsAesPending()
		{
			return this.encryptionMode == 1 && (this.aesStrength == 1 || this.aesStrength == 2 || this.aesStrength == 3);
		}

		/// <summary>
		/// The mode becomes 2 for any argument, but aesStrength changes only for 1, 2 or 3; any
		/// other value keeps the previous strength.
		/// </summary>
		public void EnableAes(int strength)
		{
			this.encryptionMode = 2;
			if (strength == 1)
			{
				this.aesStrength = 1;
			}
			else
			{
				if (strength == 2)
				{
					this.aesStrength = 2;
				}
				else
				{
					if (strength == 3)
					{
						this.aesStrength = 3;
					}
				}
			}
		}

		public int GetAesStrength()
		{
			return this.aesStrength;
		}

		public void SetAesStrength(int value)
		{
			this.aesStrength = value;
		}

		public bool GetIsSealed()
		{
			return this.header.IsValid;
		}

		public void SetIsSealed(bool value)
		{
			this.header.IsValid = value;
		}

		public byte[] GetRawBuffer()
		{
			return this.header.Bytes;
		}

		public void SetRawBuffer(byte[] value)
		{
			this.header.Bytes = value;
		}

		public void SetSaltText(string value)
		{
			this.saltText = value;
		}

		public void SetPasswordText(string value)
		{
			this.passwordText = value;
		}

		/// <summary>
		/// An empty password gives an empty array whatever the salt; otherwise the encoder chosen
		/// depends on whether saltText is empty. A null passwordText or saltText throws at Equals.
		/// </summary>
		public byte[] BuildPasswordBytes()
		{
			byte[] result;
			if (this.passwordText.Equals(""))
			{
				result = new byte[0];
			}
			else
			{
				if (this.saltText.Equals(""))
				{
					result = PemConverter.EncodeDefault(this.passwordText);
				}
				else
				{
					result = PemConverter.EncodeWithName(this.passwordText, this.saltText);
				}
			}
			return result;
		}

		public void SetFileAttributes(int value)
		{
			this.fileAttributes = value;
		}

		public int GetFileAttributes()
		{
			return this.fileAttributes;
		}

		public byte[] GetExtraData()
		{
			return this.extraData;
		}

		public void SetExtraData(byte[] value)
		{
			this.extraData = value;
		}

		public int GetMarker()
		{
			return this.header.Flags;
		}

		public void SetMarker(int value)
		{
			this.header.Flags = value;
		}

		public long GetFileSize()
		{
			return this.fileSize;
		}

		/// <summary>
		/// A size above ZipConstants.Zip32MaxSize also sets the encrypted flag, which makes
		/// GetVersionNeeded report 45; a smaller size set later does not clear it.
		/// </summary>
		public void SetFileSize(long value)
		{
			this.fileSize = value;
			if (this.fileSize > ZipConstants.Zip32MaxSize)
			{
				this.SetEncrypted(true);
			}
		}

		public int GetGeneralFlags()
		{
			return this.header.Index;
		}

		public void SetGeneralFlags(int value)
		{
			this.header.Index = value;
		}

		/// <summary>
		/// ORs bits in, so bits already set stay set; SetGeneralFlags is the way to clear them.
		/// </summary>
		public void AddGeneralFlags(int value)
		{
			this.header.Index |= value;
		}

		public bool GetUsesUtf8()
		{
			return this.usesUtf8;
		}

		public void SetUsesUtf8(bool value)
		{
			this.usesUtf8 = value;
		}

		public string GetLabel()
		{
			return this.header.Path;
		}

		public void SetLabel(string value)
		{
			this.header.Path = value;
		}

		public int GetVersionNeeded()
		{
			int result;
			if (this.encrypted)
			{
				result = ZipEntryOptions2.Value45;
			}
			else
			{
				result = this.versionNeeded;
			}
			return result;
		}

		public void SetVersionNeeded(int value)
		{
			this.versionNeeded = value;
		}

		public int GetWorkerCount()
		{
			return this.header.Offset;
		}

		public void SetWorkerCount(int value)
		{
			this.header.Offset = value;
		}

		/// <summary>
		/// Expects the 7-byte payload that WriteAesExtraField writes after its 4-byte id and size:
		/// a version of 1 or 2 at 0, the strength at 4 and the real compression method at 5. Any
		/// other length or version throws.
		/// </summary>
		public void ReadAesExtraData(byte[] data)
		{
			if (data.Length != 7)
			{
				throw new System.IO.IOException("AES: Unrecognized format for extra data.");
			}
			this.aesVersion = ZipArchiveFile.ReadShortAt(data, 0);
			if (this.aesVersion != 1 && this.aesVersion != 2)
			{
				throw new System.IO.IOException("AES: Unknown specification. [" + this.aesVersion + "]");
			}
			this.aesStrength = (int)data[4];
			this.SetCompressionMethod(ZipArchiveFile.ReadShortAt(data, 5));
		}

		/// <summary>
		/// Only format 2 changes state: it sets encryption mode 1 and maps algorithm 26126, 26127
		/// and 26128 to strength 1, 2 and 3, while any other algorithm leaves the strength as it
		/// was.
		/// </summary>
		public void ParseExtraBlock(byte[] data)
		{
			int format = ZipArchiveFile.ReadShortAt(data, 0);
			int algorithm = ZipArchiveFile.ReadShortAt(data, 2);
			if (format == 2)
			{
				this.encryptionMode = 1;
				if (algorithm == 26126)
				{
					this.aesStrength = 1;
				}
				else
				{
					if (algorithm == 26127)
					{
						this.aesStrength = 2;
					}
					else
					{
						if (algorithm == 26128)
						{
							this.aesStrength = 3;
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends rather than replaces, so a second call leaves two such fields in the extra data.
		/// The 11 bytes are a 4-byte header whose size bytes give 7, then version 2, two fixed
		/// bytes, the strength and the compression method low byte first.
		/// </summary>
		public void WriteAesExtraField()
		{
			byte[] field = new byte[11];
			field[0] = 1;
			field[1] = 153;
			field[2] = 7;
			field[3] = 0;
			field[4] = 2;
			field[5] = 0;
			field[6] = 65;
			field[7] = 69;
			field[8] = (byte)this.aesStrength;
			field[9] = (byte)(this.compressionMethod & 255);
			field[10] = (byte)(this.compressionMethod >> 8 & 255);
			byte[] array = new byte[this.extraData.Length + 11];
			ByteHelper.CopyArray(this.extraData, 0, array, 0, this.extraData.Length);
			ByteHelper.CopyArray(field, 0, array, this.extraData.Length, 11);
			this.extraData = array;
		}

		/// <summary>
		/// A nonzero stored DOS value wins; otherwise the tick time is packed as years since 1980
		/// in bits 25-31, month 21-24, day 16-20, hour 11-15, minute 5-10 and seconds halved in
		/// 0-4, so 7 seconds is stored as 3. Years before 1980 give 0, the same value that means
		/// not set.
		/// </summary>
		public int GetDosTimestamp()
		{
			int result;
			if (this.dosTimestamp != 0)
			{
				result = this.dosTimestamp;
			}
			else
			{
				System.DateTime dateTime = new System.DateTime(UnixTime.FromUnixTime(this.lastWriteTicks));
				if (dateTime.Year < 1980)
				{
					result = 0;
				}
				else
				{
					result = (dateTime.Year - 1980 & 127) << 25 | dateTime.Month << 21 | dateTime.Day << 16 | dateTime.Hour << 11 | dateTime.Minute << 5 | dateTime.Second >> 1;
				}
			}
			return result;
		}

		/// <summary>
		/// dosTimestamp is cleared because a nonzero DOS value takes priority in both
		/// GetDosTimestamp and GetLastWriteTicks; SetLastWriteTicks clears it for the same reason.
		/// </summary>
		public void SetLastWriteTimeNow()
		{
			this.dosTimestamp = 0;
			System.DateTime value = System.DateTime.Now;
			this.lastWriteTicks = UnixTime.ToUnixTime(PacketBuffer.DateTimeToTicks(ref value, 643, '\u0290'));
		}

		public void SetLastWriteTicks(long value)
		{
			this.dosTimestamp = 0;
			this.lastWriteTicks = value;
		}

		public void SetDosTimestamp(int value)
		{
			this.dosTimestamp = value;
		}

		public long GetLastWriteTicks()
		{
			long result;
			if (this.dosTimestamp != 0)
			{
				result = this.ConvertDosToTicks(this.dosTimestamp);
			}
			else
			{
				result = this.lastWriteTicks;
			}
			return result;
		}

		/// <summary>
		/// Reverses the packing of GetDosTimestamp, so only even seconds come back; a field the
		/// DateTime constructor rejects, such as month 0 or day 0, makes it return lastWriteTicks
		/// instead of throwing.
		/// </summary>
		public long ConvertDosToTicks(int dosTime)
		{
			int second = 2 * (dosTime & 31);
			int minute = dosTime >> 5 & 63;
			int hour = dosTime >> 11 & 31;
			int day = dosTime >> 16 & 31;
			int month = dosTime >> 21 & 15;
			int year = (dosTime >> 25 & 127) + 1980;
			long result;
			try
			{
				System.DateTime value = new System.DateTime(year, month, day, hour, minute, second);
				result = UnixTime.ToUnixTime(PacketBuffer.DateTimeToTicks(ref value, 249, '\u00EA'));
			}
			catch
			{
				result = this.lastWriteTicks;
			}
			return result;
		}

		/// <summary>
		/// Refresh after Delete updates the cached state of info, so its Exists reports the
		/// deletion; key1 and key2 are not used.
		/// </summary>
		internal static void DeleteAndRefresh<T0>(T0 info, int key1, int key2) where T0 : System.IO.FileSystemInfo {
			info.Delete();
			info.Refresh();
		}
	}
}
