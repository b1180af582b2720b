/*
 * Base for the fixed-layout views. It always sets StructBase to unrounded ANSI mode, records
 * whether this instance owns its buffer, and frees the buffer on Dispose only when it does. The
 * To* helpers turn a raw address into a non-owning wrapper, or into null for a zero address. The
 * Read*At helpers bounds-check an inline field and wrap it in place without copying.
 * ReadIPAddressAt and AllocIPAddressSized share one layout: a 4-byte family, then the address
 * bytes at offset 4 for IPv4 or offset 8 for IPv6.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class NativeStruct : StructBase
	{
		internal NativeStruct() : this(true)
		{
		}

		internal NativeStruct(bool ownsMemory) : base(false, true)
		{
			this.OwnsMemory = ownsMemory;
		}

		internal NativeStruct(bool ownsMemory, IntPtr handle) : base(false, true, handle)
		{
			this.OwnsMemory = ownsMemory;
		}

		/// <summary>
		/// The finalizer also calls Dispose, so this check keeps both paths from freeing memory
		/// that a non-owning view only points into.
		/// </summary>
		public override void Dispose()
		{
			if (this.OwnsMemory)
			{
				base.Dispose();
			}
		}

		protected CertificateRecord ToCertificateRecord(IntPtr address)
		{
			CertificateRecord result;
			if (address == IntPtr.Zero)
			{
				result = null;
			}
			else
			{
				result = new CertificateRecord(false, address);
			}
			return result;
		}

		/// <summary>
		/// ReadStruct throws when the field would run past Size. The returned ListNode points into
		/// this buffer and is valid only while this object's memory is.
		/// </summary>
		protected ListNode ReadListNodeAt(int offset)
		{
			return this.ToListNode(base.ReadStruct(offset, ListNode.TotalSize));
		}

		protected ListNode ToListNode(IntPtr address)
		{
			ListNode result;
			if (address == IntPtr.Zero)
			{
				result = null;
			}
			else
			{
				result = new ListNode(false, address);
			}
			return result;
		}

		protected NameRecord ReadNameRecordAt(int offset)
		{
			return this.ToNameRecord(base.ReadStruct(offset, NameRecord.EndOffset));
		}

		protected NameRecord ToNameRecord(IntPtr address)
		{
			NameRecord result;
			if (address == IntPtr.Zero)
			{
				result = null;
			}
			else
			{
				result = new NameRecord(false, address);
			}
			return result;
		}

		protected AdapterAddresses ToChainRecord(IntPtr address)
		{
			AdapterAddresses result;
			if (address == IntPtr.Zero)
			{
				result = null;
			}
			else
			{
				result = new AdapterAddresses(false, address);
			}
			return result;
		}

		protected AdapterInfoEntry ToPolicyRecord(IntPtr address)
		{
			AdapterInfoEntry result;
			if (address == IntPtr.Zero)
			{
				result = null;
			}
			else
			{
				result = new AdapterInfoEntry(false, address);
			}
			return result;
		}

		protected UnicastAddressEntry ToExtensionRecord(IntPtr address)
		{
			UnicastAddressEntry result;
			if (address == IntPtr.Zero)
			{
				result = null;
			}
			else
			{
				result = new UnicastAddressEntry(false, address);
			}
			return result;
		}

		protected IPAddress ReadIPAddressAt(int offset)
		{
			IntPtr intPtr = base.ReadIntPtr(offset);
			IPAddress result;
			if (intPtr == IntPtr.Zero)
			{
				result = null;
			}
			else
			{
				// The field holds a pointer followed by an int length. Subtracting the 12 bytes
				// that AllocIPAddressSized adds to the address length gives the address byte
				// count.
				int num = base.ReadInt32(offset + StructBase.PTR_SIZE);
				int num2 = Marshal.ReadInt32(intPtr);
				// 2 and 23 are the AddressFamily values of InterNetwork and InterNetworkV6. With a
				// stored length of 16, an IPv4 address reads 4 bytes from offset 4. With a stored
				// length of 28, an IPv6 address reads 16 bytes from offset 8. Any other family
				// gives null.
				if (num2 == 2)
				{
					result = new IPAddress(NativeStruct.ReadBString(new IntPtr(intPtr.ToInt64() + 4L), num - 12));
				}
				else if (num2 == 23)
				{
					result = new IPAddress(NativeStruct.ReadBString(new IntPtr(intPtr.ToInt64() + 8L), num - 12));
				}
				else
				{
					result = null;
				}
			}
			return result;
		}

		public static IntPtr AllocIPAddress(IPAddress address)
		{
			int num;
			return NativeStruct.AllocIPAddressSized(address, out num);
		}

		/// <summary>
		/// size is the address length plus 12: 16 for IPv4 and 28 for IPv6. The block comes from
		/// AllocHGlobal, so the caller owns it and releases it with Marshal.FreeHGlobal.
		/// </summary>
		public static IntPtr AllocIPAddressSized(IPAddress address, out int size)
		{
			byte[] addressBytes = address.GetAddressBytes();
			size = addressBytes.Length + 12;
			IntPtr intPtr = Marshal.AllocHGlobal(size);
			NativeStruct.WriteInt32(intPtr, 0, (int)address.AddressFamily);
			int num = 4;
			if (address.AddressFamily == AddressFamily.InterNetworkV6)
			{
				num += 4;
			}
			NativeStruct.WriteBString(new IntPtr(intPtr.ToInt64() + (long)num), addressBytes);
			return intPtr;
		}

		protected bool OwnsMemory = false;
	}
}
