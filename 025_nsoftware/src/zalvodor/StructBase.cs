/*
 * Provides views over native memory blocks with fixed field offsets, built on the bounds-checked
 * reads of StructBase. PointerStruct adds an ownership flag, Read and Wrap helpers that turn an
 * offset or a stored pointer into a view, and conversion of an IPAddress to and from a buffer that
 * holds the family followed by the address bytes. Views created by the Wrap helpers do not own
 * their memory, so they never free it. StringStruct, ChainedStruct and InfoStruct derive their
 * offsets from PTR_SIZE, so the layouts differ between 32-bit and 64-bit processes. InfoStruct
 * fills its own block through IpAddressHelper.k.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace zalvodor
{
	/// <summary>
	/// Struct supporting types with pointers to unmanaged buffers by providing methods
	/// Read<Value> and Write<Value> for a given struct instance to read and write at a 
	/// specified offset from the base address of the struct instance and for the specified
	/// platform and size of the value.
	/// 
	/// The difference here is that strings/arrays are *not* copied.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	class PointerStruct : StructBase
	{
		internal const int MaxHostNameLength = 128;
		internal const int MaxDomainNameLength = 128;
		internal const int MaxScopeIdLength = 256;
		internal const int MaxAdapterNameLength = 256;
		internal const int MaxAdapterAddressLength = 8;
		internal const int MaxAdapterDescriptionLength = 128;
        internal const int MinimumEntities = 32;

		internal bool OwnsHandle;
		internal bE[] Entries;

		/// <summary>
		/// Default constructor handles allocating and freeing memory.
		/// </summary>
		internal PointerStruct() : this(true) {}

		/// <summary>
		/// Set after the base constructor has run; it decides whether Dispose, and through it the
		/// inherited finalizer, frees Handle.
		/// </summary>
		protected bool ownsMemory = false;

		/// <summary>
		/// Constructor allows memory managing to be specified.
		/// </summary>
		/// <param name="ownsMemory">
		/// Indicates whether to handle allocating and freeing memory.
		/// </param>
		internal PointerStruct(bool ownsMemory) : base(false, true)
		{
			this.ownsMemory = ownsMemory;
		}

		/// <summary>
		/// Constructor takes a pointer.
		/// </summary>
		/// <param name="ptr">
		/// Pointer to an entry struct.
		/// </param>
		internal PointerStruct(IntPtr ptr) : this(false, ptr) {}

		/// <summary>
		/// Constructor takes a pointer and allows memory managing
		/// to be specified.
		/// </summary>
		/// <param name="ownsMemory">
		/// Indicates whether to handle allocating and freeing memory.
		/// </param>
		/// <param name="ptr">
		/// Pointer to an entry struct.
		/// </param>
		internal PointerStruct(bool ownsMemory, IntPtr ptr) : base(false, true, ptr)
		{
			this.ownsMemory = ownsMemory;
		}

		/// <summary>
		/// The Wrap helpers pass false, so disposing or finalizing a view leaves the block it
		/// points into alone.
		/// </summary>
		public override void Dispose()
		{
			if (ownsMemory)
			{
				base.Dispose();
			}
		}

		/// <summary>
		/// ReadStruct throws if offset plus the nested size passes Size; otherwise it yields Handle
		/// plus offset. The result is therefore a struct embedded in this block, not a pointer read
		/// from it.
		/// </summary>
		protected bA ReadAddressEntry(int offset)
		{
			return(WrapAddress(ReadStruct(offset, bA.v)));
		}
	
		/// <summary>
		/// Also applied to pointers read from fields, where a zero pointer becomes null.
		/// </summary>
		protected bA WrapAddress(IntPtr obj)
		{
			return (obj == IntPtr.Zero) ? null : new bA(false, obj);
		}

		protected ChainedStruct ReadRecord(int offset)
		{
			return(WrapRecord(ReadStruct(offset, ChainedStruct.StructSize)));
		}

		protected ChainedStruct WrapRecord(IntPtr obj)
		{
			return (obj == IntPtr.Zero) ? null : new ChainedStruct(false, obj);
		}
	
		protected StringStruct ReadStringNode(int offset)
		{
			return WrapStringNode(ReadStruct(offset, StringStruct.TotalSize));
		}
	
		protected StringStruct WrapStringNode(IntPtr obj)
		{
			return(obj == IntPtr.Zero) ? null : new StringStruct(false, obj);
		}

		protected bf ReadBlobRef(int offset)
		{
			return(WrapBlob(ReadStruct(offset, bf.Iu)));
		}

		protected bf WrapBlob(IntPtr obj)
		{
			return (obj == IntPtr.Zero) ? null : new bf(false, obj);
		}

		protected bv ReadPointerBlock(int offset)
		{
			return WrapPointerBlock(ReadStruct(offset, bv.D));
		}
	
		protected bv WrapPointerBlock(IntPtr obj)
		{
			return(obj == IntPtr.Zero) ? null : new bv(false, obj);
		}

		protected bs ReadNodeRef(int offset)
		{
			return WrapNodeRef(ReadStruct(offset, bs.b));
		}
	
		protected bs WrapNodeRef(IntPtr obj)
		{
			return (obj == IntPtr.Zero) ? null : new bs(false, obj);
		}

		protected bG ReadKeyRef(int offset)
		{
			return(WrapKeyRef(ReadStruct(offset, bG.S)));
		}

		protected bG WrapKeyRef(IntPtr obj)
		{
			return (obj == IntPtr.Zero) ? null : new bG(false, obj);
		}

		protected bX ReadCertRef(int offset)
		{
			return(WrapCertRef(ReadStruct(offset, bX.s)));
		}
	
		protected bX WrapCertRef(IntPtr obj)
		{
			return (obj == IntPtr.Zero) ? null : new bX(false, obj);
		}

		protected bo ReadListRef(int offset)
		{
			return WrapListRef(ReadStruct(offset, bo.R));
		}

		protected bo WrapListRef(IntPtr obj)
		{
			return(obj == IntPtr.Zero) ? null : new bo(false, obj);
		}

		protected bK ReadTableRef(int offset)
		{
			return(WrapTableRef(ReadStruct(offset, bK.A)));
		}

		protected bK WrapTableRef(IntPtr obj)
		{
			return (obj == IntPtr.Zero) ? null : new bK(false, obj);
		}

		/// <summary>
		/// Expects a pointer at offset, followed by an int32 byte count at offset plus PTR_SIZE.
		/// IPv4 bytes start 4 into the buffer and IPv6 bytes start 8 in, and the count less 12 is
		/// the address length: 16 gives 4 bytes and 28 gives 16. Any other family yields null.
		/// </summary>
		protected IPAddress ReadIpAddress(int offset)
		{
			IntPtr obj = ReadIntPtr(offset);
			if (obj == IntPtr.Zero)
				return null;
			int size = ReadInt32(offset + StructBase.PTR_SIZE);
			int family = NSSystem.ReadIntFromPointer(obj, 301, 301);

			if (family == (int)AddressFamily.InterNetwork)
				return new IPAddress(ReadBString(new IntPtr(obj.ToInt64() + 4), size-12));
			if (family == (int)AddressFamily.InterNetworkV6)
				return new IPAddress(ReadBString(new IntPtr(obj.ToInt64() + 8), size-12));
			return null;
		}

		/// <summary>
		/// The size is stored at pos plus the offset returned by
		/// SecurityBufferHelpers.ResolveSlotIndex.
		/// </summary>
		protected void WriteIpAddress(int pos, IPAddress value)
		{
			int size;
			WriteIntPtr(pos, IpAddressToNativeBuffer(value, out size));
			WriteInt32(pos + SecurityBufferHelpers.ResolveSlotIndex('ϗ', 904), size);
		}

		public static IntPtr IpAddressToNative(IPAddress ip)
		{ int size; return IpAddressToNativeBuffer(ip, out size); }
	
		/// <summary>
		/// size is the address length plus 12, so 16 for IPv4 and 28 for IPv6. The family goes in
		/// the first int32, and the address starts at 4, or at 8 for IPv6. A null ip fails at
		/// GetAddressBytes.
		/// </summary>
		public static IntPtr IpAddressToNativeBuffer(IPAddress ip, out int size)
		{
			byte[] bytes;
			IntPtr retval;
			int offset;

			bytes = ip.GetAddressBytes();

			size = bytes.Length + 12;
			retval = CFLib.P(size, 837, 817);

			WriteInt32(retval, 0, (int)ip.AddressFamily);

			offset = 4;
			if (ip.AddressFamily == AddressFamily.InterNetworkV6)
				offset += 4;
			WriteBString(IntPtr.Add(retval, offset), bytes);

			return retval;
		}
	}

	/// <summary>
	/// 
	/// The difference here is that strings/arrays are *not* copied.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	sealed class StringStruct : PointerStruct
	{
		internal static int StartOffset = 0;
		internal static int TotalSize = StartOffset+16;
		
        internal StringStruct(bool memoryHandling, IntPtr ptr)
			: base(memoryHandling, ptr){}
	
		internal string Text
		{
			get 
			{
				// Decoded as single bytes, because PointerStruct always passes ansi as true.
				// Decoding stops at the first zero byte, or covers all 16 bytes if none is found.
				return ReadCString(StartOffset, TotalSize-StartOffset);
			}
		}

		protected override int Size
		{
			get	{return TotalSize;}
		}
	}
	
	/// <summary>
	/// 
	/// The difference here is that strings/arrays are *not* copied.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	sealed class ChainedStruct : PointerStruct
	{
		/// <summary>
		/// With 8-byte pointers the offsets are 0, 8, 24 and 40 and the size is 48; with 4-byte
		/// pointers they are 0, 4, 20 and 36 and the size is 40.
		/// </summary>
		internal static int NextOffset = 0;
		internal static int FirstChildOffset = NextOffset+StructBase.PTR_SIZE;
		internal static int SecondChildOffset = FirstChildOffset+StringStruct.TotalSize; 
		internal static int ValueOffset = SecondChildOffset+StringStruct.TotalSize; 
		internal static int StructSize = ValueOffset+StructBase.PTR_SIZE; 

		internal ChainedStruct(bool memoryHandling, IntPtr ptr)
			: base(memoryHandling, ptr){}
	
		/// <summary>
		/// A zero pointer at offset 0 ends the chain as null.
		/// </summary>
		internal ChainedStruct NextNode
		{
			get 
			{
				return WrapRecord(ReadIntPtr(NextOffset));
			}
		}
	
		/// <summary>
		/// Both children are 16-byte nodes embedded in the record, not pointers.
		/// </summary>
		internal StringStruct FirstChild
		{
			get 
			{
				return ReadStringNode(FirstChildOffset);
			}
		}
	
		internal StringStruct SecondChild
		{
			get 
			{
				return ReadStringNode(SecondChildOffset);
			}
		}

		internal long Value
		{
			get 
			{
				// Assembled little-endian from PTR_SIZE bytes. With 4-byte pointers the value is
				// not sign-extended, so it falls between 0 and 4294967295.
				return ReadLong(ValueOffset, StructBase.PTR_SIZE);
			}
		}

		protected override int Size
		{
			get	{return StructSize;}
		}
	}
	
	/// <summary>
	/// Owning view that the native call fills. The default base constructor allocates InfoSize
	/// bytes: with 8-byte pointers ChildNode sits at 16 and the size is 64, and with 4-byte
	/// pointers ChildNode sits at 12 and the size is 52.
	/// </summary>
	sealed class InfoStruct : PointerStruct
	{
		internal static int FlagAOffset = 0;
		internal static int FlagBOffset = FlagAOffset+4;
		internal static int PointerOffset = FlagBOffset+4; 
		internal static int ChildOffset = PointerOffset+StructBase.PTR_SIZE; 
		internal static int InfoSize = ChildOffset+ChainedStruct.StructSize; 

		internal InfoStruct(int address)
		{
			int size = InfoSize;
			int ret;

			// On 111, the block is reallocated to the size k wrote back and the call is made once
			// more. Size still reports InfoSize afterwards, so ReadStruct checks keep the fixed
			// layout.
			if ((ret = (IpAddressHelper.k(address, Handle, ref size))) == 111)
			{
				ReAlloc(size);
				ret = (IpAddressHelper.k(address, Handle, ref size));
			}
			// Any other nonzero result, including one from the retry, throws CSystemException
			// carrying that code.
			if (ret != 0)
			{
				throw new CSystemException(ret);
			}
		}
	
		internal bool FlagA
		{
			get 
			{
				return ReadInt32(FlagAOffset) != 0;
			}
		}
	
		internal bool FlagB
		{
			get 
			{
				return ReadInt32(FlagBOffset) != 0;
			}
		}

		internal ChainedStruct PointerTarget
		{
			get 
			{
                IntPtr tempPtr = ReadIntPtr(PointerOffset);
                // The field holds a pointer, so the record lives outside this block.
                return tempPtr == new IntPtr(0) ? null : WrapRecord(tempPtr);
			}
		}
	
		internal ChainedStruct ChildNode
		{
			get 
			{
                return ReadRecord(ChildOffset);
			}
		}

		protected override int Size
		{
			get	{return InfoSize;}
		}
	}
}
