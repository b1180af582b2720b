using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using zalvodor;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// Base class for unmanaged structures.  Use for structures with only string and DWORD members.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class StructBase : IDisposable
	{
		internal const int MAX_STRING_LENGTH = 256;

		public static implicit operator IntPtr(StructBase obj) {return obj == null ? IntPtr.Zero : obj.Handle;}

		protected static PlatformID  osPlatform = Environment.OSVersion.Platform;
		protected static Version osVersion = Environment.OSVersion.Version;
		/// <summary>
		/// Windows 9x (Win32Windows) keeps strings as single bytes, so one byte per character is
		/// forced there; every other platform uses the system default size, which is 2 on NT.
		/// </summary>
		protected static int CHAR_WIDTH = (osPlatform == PlatformID.Win32Windows) ? 1 : Marshal.SystemDefaultCharSize;
		protected static int PTR_SIZE = IntPtr.Size;
	
	
		/// <summary>
		/// Default constructor creates an unaligned ANSI structure.
		/// </summary>
		internal StructBase() : this(false, true){}
		
		/// <summary>
		/// A pointer to some unmanaged memory.
		/// </summary>
		internal IntPtr Handle = IntPtr.Zero;

		protected virtual int posStructSize {get{return -1;}}
		protected virtual int Size {get{return 0;}}

		bool wordBounded = false;
		bool ansi = true;
	
		/// <summary>
		/// Constructor allowing optional alignment and a unicode or ansi flag.
		/// </summary>
		/// <param name="wordBounded">
		/// Indicates whether the struct is word aligned or not.
		/// </param>
		/// <param name="ansi">
		/// Indicates whether the struct uses ansi or unicode encoding.
		/// </param>
		internal StructBase(bool wordBounded, bool ansi)
		{
			this.wordBounded = wordBounded;
			this.ansi = ansi;
            ReAlloc();
            // The size field is written only after ReAlloc, because it goes into the newly
            // allocated block; a posStructSize of -1 means the structure has no size field.
            if (posStructSize > -1) WriteInt32(posStructSize, dwSize);
		}

        /// <summary>
        /// Constructor taking a pointer to an existing structure.
        /// </summary>
        /// <param name="ptr">
        /// Pointer to a structure.
        /// </param>
        internal StructBase(IntPtr ptr) : this(false, true, ptr) { }

        /// <summary>
        /// Constructor allowing optional alignment and a unicode or ansi flag
        /// and taking a pointer to an existing structure as well.
        /// </summary>
        /// <param name="wordBounded">
        /// Indicates whether the struct is word aligned or not.
        /// </param>
        /// <param name="ansi">
        /// Indicates whether the struct uses ansi or unicode encoding.
        /// </param>
        /// <param name="ptr">
        /// Pointer to a structure.
        /// </param>
        internal StructBase(bool wordBounded, bool ansi, IntPtr ptr)
        {
            this.wordBounded = wordBounded;
            this.ansi = ansi;
            Handle = ptr;
            // The size is stamped straight into memory the caller supplies, so that memory has to
            // be writable and at least posStructSize + 4 bytes long.
            if (posStructSize > -1) WriteInt32(ptr, posStructSize, dwSize);
        }

		/// <summary>
		/// Destructor for the structure, frees its associated memory.
		/// </summary>
		~StructBase() {Dispose();}
		
		/// <summary>
		/// Disposes of memory associated with this structure.
		/// </summary>
		public virtual void Dispose() {NativeMethods.FreeLocalMemory(ref Handle);}

        /// <summary>
        /// Gets the size of the structure (including word boundary alignment)
        /// </summary>
		public virtual int dwSize
		{
			get
			{
                if (!wordBounded)
                    return Size;
                else
                {
                    int size = Size;
                    // Rounds up to the next multiple of 4 when word bounded: a Size of 13 gives 12
                    // + 4 = 16, while 16 stays 16.
                    return (size / 4) * 4 + (size % 4 == 0 ? 0 : 4);
                }
			}
		}

        /// <summary>
        /// Reallocate memory to the correct size.
        /// </summary>
        internal void ReAlloc()
        {
            ReAlloc(dwSize);
        }
        
        /// <summary>
        /// Release old memory and reallocate to a new size.
        /// </summary>
        /// <param name="size">
        /// Size in bytes.
        /// </param>
		internal void ReAlloc(int size)
		{
			// The old block is freed before the new one is allocated, so nothing previously
			// written survives and the contents must be written again.
			NativeMethods.FreeLocalMemory(ref Handle);
			Handle = NativeMethods.AllocateLocalMemory(size);
		}

		protected void WriteCString(int offset, string value, int length)
		{
			IntPtr ptr;
			int i;

			// Clips the length to the end of the structure. An offset that already lies past Size
			// gives a negative length, which this check does not catch.
			if (offset + length > Size)
			{
				// Cut off at end of structure.
				length = Size - offset;
			}
			if (length == 0)
			{
				// No length: nothing to do.
				return;
			}

			// Cut off to space provided.
			length = Math.Min(value.Length, ansi ? length : length / CHAR_WIDTH);

			// Calculate destination pointer
			ptr = new IntPtr(Handle.ToInt64() + offset);

			if (ansi)
			{
				for (i = 0; i < length; i++)
				{
                    // Each character is cut to its low byte, so anything outside the range 0-255
                    // loses data in an ANSI write.
                    Marshal.WriteByte(ptr, i, (byte)value[i]);
				}

				// Null-terminate destination.
                Marshal.WriteByte(ptr, length, 0);
			}
			else
			{
				// Unicode version.
                Marshal.Copy(value.ToCharArray(), 0, ptr, length);
				
	            // Converts the character count into a byte offset so the terminator lands directly
	            // after the last character written.
	            length *= CHAR_WIDTH;
				switch (CHAR_WIDTH)
				{
					case 1:
						Marshal.WriteByte(ptr, length, 0);
						break;
					case 2:
						Marshal.WriteInt16(ptr, length, 0);
						break;
				}
			}
		}

		protected string ReadCString(IntPtr head)
		{
			return ReadCString(head, MAX_STRING_LENGTH);
		}

		protected string ReadCString(IntPtr head, int length)
		{
			if (ansi)
			{
				return ReadCHARString(head, length);
			}
			else
			{
				return ReadWCHARString(head, length);
			}
		}

		protected string ReadCString(int offset,  int length)
		{
			return ReadCString(offset, length, ansi);
		}

		protected string ReadCString(int offset,  int length, bool ansi)
		{
			IntPtr ptr;

			if (offset + length > Size)
			{
				// Cut off at end of structure.
				length = Size - offset;
			}
			if (length == 0)
			{
				// No length: nothing to do.
				return "";
			}
			
			ptr = new IntPtr(Handle.ToInt64() + offset);

			if (ansi)
			{
				return ReadCHARString(ptr, length);
			}
			else
			{
				return ReadWCHARString(ptr, length);
			}
		}
	
		protected string ReadCHARString(IntPtr head, int length)
		{
			byte[] chars;

			// Get the actual length of the string.
			for(int i = 0; i < length; i++)
			{
				// Stops at the first zero byte; if none is found within length, the whole span is
				// returned without a terminator.
				if (Marshal.ReadByte(head, i) == 0)
				{
					length = i;
					break;
				}
			}

			// Do the copy
			chars = new byte[length];
            Marshal.Copy(head, chars, 0, length);

			// Convert.
 			return KEYBLOB.i('Ɵ', 'Ɖ').GetString(chars,0,chars.Length);
		}
	
		protected string ReadWCHARString(IntPtr head, int length)
		{
			char[] chars;

			// Get the actual length of the string.
			for(int i = 0; i < length; i += CHAR_WIDTH)
			{
				// We check for the value of the first byte in the character, 
				// or the entire character of the platform system default character size.
				switch (CHAR_WIDTH)
				{
					case 1:
						// The loop keeps going after a match, so later zero characters can move
						// length again; a zero found early is not final.
						if (Marshal.ReadByte(head, i) == 0)
							length = i;
						break;
					case 2:
						if (Marshal.ReadInt16(head, i) == 0)
							length = i;
						break;
				}
			}

			// length is counted in bytes, so dividing by CHAR_WIDTH gives characters: 10 bytes at
			// width 2 give 5 chars.
			chars = new char[length/CHAR_WIDTH];
			Marshal.Copy(head, chars, 0, chars.Length);

			return new string(chars);
		}

		protected string ReadPCHARString(int offset)
		{
			// Temporarily forces ANSI decoding for a pointer-to-char field and puts the instance
			// flag back afterwards. This is not reentrant if another thread uses the same
			// instance.
			bool tempAnsi = ansi;
			ansi = true;
			string result = ReadCString(ReadIntPtr(offset));
			ansi = tempAnsi;
			return result;
		}
	
		protected string ReadPWCHARString(int offset)
		{
			bool tempAnsi = ansi;
			ansi = false;
			string result = ReadCString(ReadIntPtr(offset));
			ansi = tempAnsi;
			return result;
		}
	
		protected static byte[] ReadBString(IntPtr head, int length)
		{
			byte[] retval = new byte[length];
            Marshal.Copy(head, retval, 0, length);
			return retval;
		}
	
		protected static void WriteBString(IntPtr head, byte[] value)
		{
			WriteBString(head, value, 0, value.Length);
		}
	
		protected static void WriteBString(IntPtr head, byte[] value, int offset, int length)
		{
            Marshal.Copy(value, offset, head, length);
		}
	
		protected void WriteBString(int offset, byte[] value, int length)
		{
			IntPtr ptr;

			if (offset + length > Size)
			{
				// Cut off at end of structure.
				length = Size - offset;
			}
			if (length == 0)
			{
				// No length: nothing to do.
				return;
			}

			// Cut off to space provided.
			length = Math.Min(value.Length, length);

			// Calculate destination pointer
			ptr = new IntPtr(Handle.ToInt64() + offset);

			Marshal.Copy(value, 0, ptr, length);
		}

		protected byte[] ReadBString(int offset, int length)
		{
			IntPtr ptr;
			byte[] retval;

			if (offset + length > Size)
			{
				// Cut off at end of structure.
				length = Size - offset;
			}
			if (length == 0)
			{
				// No length: nothing to do.
				return new byte[0];
			}
			
			ptr = new IntPtr(Handle.ToInt64() + offset);
			
			retval = new byte[length];
			
			Marshal.Copy(ptr, retval, 0, length);
			return retval;
		}

		protected IntPtr ReadStruct(int offset, int size)
		{
			if (offset + size > Size)
			{
				// Unlike the string and byte helpers, which clip, a read of a nested structure
				// that runs past Size fails outright.
				throw new Exception("Cannot read structure: offset plus length is out of bounds.");
			}
			return new IntPtr(Handle.ToInt64() + offset);
		}
	
		protected void WriteIntPtr(int offset, IntPtr ptr)
		{
			// Writes only PTR_SIZE bytes, so on 32-bit the upper half of the 64-bit value is
			// dropped.
			WriteLong(offset, ptr.ToInt64(), PTR_SIZE);
		}
	
		protected IntPtr ReadIntPtr(int offset)
		{
			return new IntPtr(ReadLong(offset, PTR_SIZE));
		}

		protected void WriteByte(int offset, byte value)
		{
			WriteByte(Handle, offset, value);
		}
		protected byte ReadByte(int offset)
		{
			return ReadByte(Handle, offset);
		}
		
		protected void WriteInt16(int offset, Int16 value)
		{
			WriteInt16(Handle, offset, value);
		}
		protected Int16 ReadInt16(int offset)
		{
			return ReadInt16(Handle, offset);
		}	
	
		protected void WriteInt32(int offset, int value)
		{
			WriteInt32(Handle, offset, value);
		}
		protected int ReadInt32(int offset)
		{
			return ReadInt32(Handle, offset);
		}	
		
		protected void WriteInt64(int offset, Int64 value)
		{
			WriteLong(offset, value, 8);
		}
		protected Int64 ReadInt64(int offset)
		{
			return ReadLong(offset, 8);
		}

		protected void WriteLong(int offset, long value, int length)
		{
			WriteLong(Handle, offset, value, length);
		}
		protected long ReadLong(int offset, int length)
		{
			return ReadLong(Handle, offset, length);
		}

		protected static void WriteIntPtr(IntPtr p, int offset, IntPtr ptr)
		{
			WriteLong(p, offset, ptr.ToInt64(), PTR_SIZE);
		}
	
		protected static IntPtr ReadIntPtr(IntPtr p, int offset)
		{
			return new IntPtr(ReadLong(p, offset, PTR_SIZE));
		}

		protected static void WriteByte(IntPtr p, int offset, byte value)
		{
			Marshal.WriteByte(p, offset, value);
		}
		protected static byte ReadByte(IntPtr p, int offset)
		{
			return Marshal.ReadByte(p, offset);
		}
		
		protected static void WriteInt16(IntPtr p, int offset, Int16 value)
		{
			Marshal.WriteInt16(p, offset, value);
		}
		protected static Int16 ReadInt16(IntPtr p, int offset)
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
			// Writes little-endian one byte at a time: 0x0102 with length 2 gives bytes 02 01.
			// Bytes beyond length are dropped.
			for (int i = 0; i < length; i++, value = value >> 8)
			{
				WriteByte(p, offset + i, (byte)value);
			}
		}
	
		protected static long ReadLong(IntPtr p, int offset, int length)
		{
			long retval = 0;

			// Reads from the high byte down to rebuild a little-endian value, with no sign
			// extension: the bytes FF FF FF FF at length 4 give 4294967295, not -1.
			for (int i = length - 1; i >= 0; i--)
			{
				retval = (retval << 8) | ReadByte(p, offset + i);
			}
			return retval;
		}
	}
}
