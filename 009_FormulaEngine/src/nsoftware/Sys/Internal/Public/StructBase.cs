/*
 * Manages a block of native memory behind Handle and reads and writes fields in it by byte offset.
 * The offset-based string, byte-array and struct accessors clip to, or reject, anything past the
 * Size a subclass reports. One constructor allocates dwSize bytes itself and the other adopts an
 * existing pointer; both write dwSize at posStructSize when a subclass sets that offset. Strings
 * are read as ANSI bytes or as platform-width characters depending on the ansi flag. Integers of
 * any width are assembled byte by byte in little-endian order. Dispose, which the finalizer also
 * calls, passes Handle to QosNativeInterop.FreeHLocal unless a subclass overrides it.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using FormulaEngine;

namespace nsoftware.Sys.Internal.Public
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class StructBase : IDisposable
	{
		/// <summary>
		/// A null wrapper converts to IntPtr.Zero, so instances can be passed directly where a
		/// native pointer is expected.
		/// </summary>
		public static implicit operator IntPtr(StructBase obj)
		{
			return (obj != null) ? obj.Handle : IntPtr.Zero;
		}

		/// <summary>
		/// -1 means there is no size field. A subclass that returns an offset gets dwSize written
		/// there during construction.
		/// </summary>
		protected virtual int posStructSize
		{
			get
			{
				return -1;
			}
		}

		/// <summary>
		/// Size is read inside the base constructors, before any subclass constructor body runs.
		/// Overrides therefore must not depend on instance state that a subclass constructor sets.
		/// </summary>
		protected virtual int Size
		{
			get
			{
				return 0;
			}
		}

		internal StructBase() : this(false, true)
		{
		}

		/// <summary>
		/// Allocation happens here through the virtual dwSize, so the subclass's Size decides how
		/// much memory is allocated.
		/// </summary>
		internal StructBase(bool wordBounded, bool ansi)
		{
			this.wordBounded = wordBounded;
			this.ansi = ansi;
			this.ReAlloc();
			if (this.posStructSize > -1)
			{
				Marshal.WriteInt32(this.Handle, this.posStructSize, this.dwSize);
			}
		}

		internal StructBase(IntPtr ptr) : this(false, true, ptr)
		{
		}

		/// <summary>
		/// Adopts ptr without allocating. If posStructSize is set, the size field is still written
		/// into the adopted memory.
		/// </summary>
		internal StructBase(bool wordBounded, bool ansi, IntPtr ptr)
		{
			this.wordBounded = wordBounded;
			this.ansi = ansi;
			this.Handle = ptr;
			if (this.posStructSize > -1)
			{
				Marshal.WriteInt32(ptr, this.posStructSize, this.dwSize);
			}
		}

		/// <summary>
		/// Runs Dispose on collection, so an owning wrapper frees its block even if it was never
		/// disposed.
		/// </summary>
		~StructBase()
		{
			this.Dispose();
		}

		public virtual void Dispose()
		{
			QosNativeInterop.FreeHLocal(ref this.Handle);
		}

		public virtual int dwSize
		{
			get
			{
				int result;
				if (!this.wordBounded)
				{
					result = this.Size;
				}
				else
				{
					int size = this.Size;
					// Rounds up to a multiple of 4: Size 10 gives 8 + 4 = 12, and Size 12 stays
					// 12.
					result = size / 4 * 4 + ((size % 4 == 0) ? 0 : 4);
				}
				return result;
			}
		}

		internal void ReAlloc()
		{
			this.ReAlloc(this.dwSize);
		}

		/// <summary>
		/// The old block is released before the new one is allocated, so none of its contents
		/// survive. Callers that grow a buffer must fill it again, as the native-call constructors
		/// do by retrying.
		/// </summary>
		internal void ReAlloc(int size)
		{
			QosNativeInterop.FreeHLocal(ref this.Handle);
			this.Handle = QosNativeInterop.AllocateHLocal(size);
		}

		protected void WriteCString(int offset, string value, int length)
		{
			// length is a byte count, clipped to the space left before Size. A clipped length of 0
			// writes nothing.
			if (offset + length > this.Size)
			{
				length = this.Size - offset;
			}
			if (length != 0)
			{
				// In ANSI mode each character is cut to its low byte. Otherwise the byte budget is
				// divided by CHAR_WIDTH. For example, writing "abc" into 16 bytes in ANSI mode
				// stores 3 bytes and then a zero at index 3.
				length = Math.Min(value.Length, this.ansi ? length : length / StructBase.CHAR_WIDTH);
				IntPtr intPtr = new IntPtr(this.Handle.ToInt64() + (long)offset);
				if (this.ansi)
				{
					for (int i = 0; i < length; i++)
					{
						Marshal.WriteByte(intPtr, i, (byte)value[i]);
					}
					Marshal.WriteByte(intPtr, length, 0);
				}
				else
				{
					Marshal.Copy(value.ToCharArray(), 0, intPtr, length);
					length *= StructBase.CHAR_WIDTH;
					// The terminator matches the character width. With CHAR_WIDTH 2, a 3-character
					// string ends with a zero Int16 at byte 6.
					switch (StructBase.CHAR_WIDTH)
					{
					case 1:
						Marshal.WriteByte(intPtr, length, 0);
						break;
					case 2:
						Marshal.WriteInt16(intPtr, length, 0);
						break;
					}
				}
			}
		}

		protected string ReadCString(IntPtr head)
		{
			// Without a length, at most MAX_STRING_LENGTH (256) bytes are scanned for the
			// terminator.
			return this.ReadCString(head, 256);
		}

		protected string ReadCString(IntPtr head, int length)
		{
			string result;
			if (this.ansi)
			{
				result = this.ReadCHARString(head, length);
			}
			else
			{
				result = this.ReadWCHARString(head, length);
			}
			return result;
		}

		protected string ReadCString(int offset, int length)
		{
			return this.ReadCString(offset, length, this.ansi);
		}

		protected string ReadCString(int offset, int length, bool ansi)
		{
			// Clipping keeps the read inside Size, so an offset equal to Size returns an empty
			// string.
			if (offset + length > this.Size)
			{
				length = this.Size - offset;
			}
			string result;
			if (length == 0)
			{
				result = "";
			}
			else
			{
				IntPtr head = new IntPtr(this.Handle.ToInt64() + (long)offset);
				if (ansi)
				{
					result = this.ReadCHARString(head, length);
				}
				else
				{
					result = this.ReadWCHARString(head, length);
				}
			}
			return result;
		}

		protected string ReadCHARString(IntPtr head, int length)
		{
			// Stops at the first zero byte. If no zero falls within length, all length bytes are
			// decoded as ASCII.
			for (int i = 0; i < length; i++)
			{
				if (Marshal.ReadByte(head, i) == 0)
				{
					length = i;
					break;
				}
			}
			byte[] array = new byte[length];
			Marshal.Copy(head, array, 0, length);
			return Encoding.ASCII.GetString(array, 0, array.Length);
		}

		protected string ReadWCHARString(IntPtr head, int length)
		{
			// length is in bytes and is scanned one character at a time. Setting it to the zero's
			// position also ends the loop, so 16 bytes with a zero at byte 6 yield 3 characters.
			for (int i = 0; i < length; i += StructBase.CHAR_WIDTH)
			{
				int charWidth = StructBase.CHAR_WIDTH;
				if (charWidth != 1)
				{
					if (charWidth == 2)
					{
						if (Marshal.ReadInt16(head, i) == 0)
						{
							length = i;
						}
					}
				}
				else if (Marshal.ReadByte(head, i) == 0)
				{
					length = i;
				}
			}
			char[] value = new char[length / StructBase.CHAR_WIDTH];
			Marshal.Copy(head, value, 0, value.Length);
			return new string(value);
		}

		protected string ReadPCHARString(int offset)
		{
			// The ansi flag is switched only for this read and then restored, so later reads keep
			// the object's mode. The text is read through the pointer stored at offset, up to 256
			// bytes.
			bool ansi = this.ansi;
			this.ansi = true;
			string result = this.ReadCString(this.ReadIntPtr(offset));
			this.ansi = ansi;
			return result;
		}

		protected string ReadPWCHARString(int offset)
		{
			bool ansi = this.ansi;
			this.ansi = false;
			string result = this.ReadCString(this.ReadIntPtr(offset));
			this.ansi = ansi;
			return result;
		}

		protected static byte[] ReadBString(IntPtr head, int length)
		{
			byte[] array = new byte[length];
			Marshal.Copy(head, array, 0, length);
			return array;
		}

		protected static void WriteBString(IntPtr head, byte[] value)
		{
			StructBase.WriteBString(head, value, 0, value.Length);
		}

		protected static void WriteBString(IntPtr head, byte[] value, int offset, int length)
		{
			Marshal.Copy(value, offset, head, length);
		}

		protected void WriteBString(int offset, byte[] value, int length)
		{
			if (offset + length > this.Size)
			{
				length = this.Size - offset;
			}
			if (length != 0)
			{
				length = Math.Min(value.Length, length);
				IntPtr destination = new IntPtr(this.Handle.ToInt64() + (long)offset);
				Marshal.Copy(value, 0, destination, length);
			}
		}

		/// <summary>
		/// Clipped like the string readers. A zero length yields an empty array, not null.
		/// </summary>
		protected byte[] ReadBString(int offset, int length)
		{
			if (offset + length > this.Size)
			{
				length = this.Size - offset;
			}
			byte[] result;
			if (length == 0)
			{
				result = new byte[0];
			}
			else
			{
				IntPtr source = new IntPtr(this.Handle.ToInt64() + (long)offset);
				byte[] array = new byte[length];
				Marshal.Copy(source, array, 0, length);
				result = array;
			}
			return result;
		}

		protected IntPtr ReadStruct(int offset, int size)
		{
			// Unlike the clipping readers, this throws on overrun. The returned pointer aims into
			// Handle's block and is not a copy.
			if (offset + size > this.Size)
			{
				throw new Exception("Cannot read structure: offset plus length is out of bounds.");
			}
			return new IntPtr(this.Handle.ToInt64() + (long)offset);
		}

		protected void WriteIntPtr(int offset, IntPtr ptr)
		{
			this.WriteLong(offset, ptr.ToInt64(), StructBase.PTR_SIZE);
		}

		protected IntPtr ReadIntPtr(int offset)
		{
			return new IntPtr(this.ReadLong(offset, StructBase.PTR_SIZE));
		}

		protected void WriteByte(int offset, byte value)
		{
			StructBase.WriteByte(this.Handle, offset, value);
		}

		protected byte ReadByte(int offset)
		{
			return StructBase.ReadByte(this.Handle, offset);
		}

		protected void WriteInt16(int offset, short value)
		{
			StructBase.WriteInt16(this.Handle, offset, value);
		}

		protected short ReadInt16(int offset)
		{
			return StructBase.ReadInt16(this.Handle, offset);
		}

		protected void WriteInt32(int offset, int value)
		{
			StructBase.WriteInt32(this.Handle, offset, value);
		}

		protected int ReadInt32(int offset)
		{
			return StructBase.ReadInt32(this.Handle, offset);
		}

		protected void WriteInt64(int offset, long value)
		{
			this.WriteLong(offset, value, 8);
		}

		protected long ReadInt64(int offset)
		{
			return this.ReadLong(offset, 8);
		}

		protected void WriteLong(int offset, long value, int length)
		{
			StructBase.WriteLong(this.Handle, offset, value, length);
		}

		protected long ReadLong(int offset, int length)
		{
			return StructBase.ReadLong(this.Handle, offset, length);
		}

		protected static void WriteIntPtr(IntPtr p, int offset, IntPtr ptr)
		{
			StructBase.WriteLong(p, offset, ptr.ToInt64(), StructBase.PTR_SIZE);
		}

		protected static IntPtr ReadIntPtr(IntPtr p, int offset)
		{
			return new IntPtr(StructBase.ReadLong(p, offset, StructBase.PTR_SIZE));
		}

		protected static void WriteByte(IntPtr p, int offset, byte value)
		{
			Marshal.WriteByte(p, offset, value);
		}

		protected static byte ReadByte(IntPtr p, int offset)
		{
			return Marshal.ReadByte(p, offset);
		}

		protected static void WriteInt16(IntPtr p, int offset, short value)
		{
			Marshal.WriteInt16(p, offset, value);
		}

		protected static short ReadInt16(IntPtr p, int offset)
		{
			return Marshal.ReadInt16(p, offset);
		}

		protected static void WriteInt32(IntPtr p, int offset, int value)
		{
			Marshal.WriteInt32(p, offset, value);
		}

		protected static int ReadInt32(IntPtr p, int offset)
		{
			return Marshal.ReadInt32(p, offset);
		}

		protected static void WriteLong(IntPtr p, int offset, long value, int length)
		{
			// Writes the least significant byte first: writing 0x0201 with length 4 stores 01 02
			// 00 00.
			for (int i = 0; i < length; i++)
			{
				StructBase.WriteByte(p, offset + i, (byte)value);
				value >>= 8;
			}
		}

		protected static long ReadLong(IntPtr p, int offset, int length)
		{
			long num = 0L;
			// Assembled from the highest offset down, so the bytes 01 02 00 00 read back as 0x0201
			// = 513. A 4-byte read is never sign-extended.
			for (int i = length - 1; i >= 0; i--)
			{
				num = (num << 8 | (long)((ulong)StructBase.ReadByte(p, offset + i)));
			}
			return num;
		}

		internal IntPtr Handle = IntPtr.Zero;

		private bool wordBounded = false;

		/// <summary>
		/// Defaults to ANSI, and NativeStruct always constructs with true.
		/// </summary>
		private bool ansi = true;

		protected static PlatformID osPlatform = Environment.OSVersion.Platform;

		protected static Version osVersion = Environment.OSVersion.Version;

		/// <summary>
		/// Win32Windows platforms use 1-byte characters. Elsewhere the marshaller's default
		/// character size is used.
		/// </summary>
		protected static int CHAR_WIDTH = (StructBase.osPlatform == PlatformID.Win32Windows) ? 1 : Marshal.SystemDefaultCharSize;

		/// <summary>
		/// 4 or 8 depending on the process. Every pointer-sized offset in the layouts is derived
		/// from this value.
		/// </summary>
		protected static int PTR_SIZE = IntPtr.Size;

		internal const int MAX_STRING_LENGTH = 256;
	}
}
