/*
 * Reads fixed-layout records from a native buffer filled by IpHelperNative.GetAdaptersInfo. Each
 * record begins with a pointer to the next one, so the records form a chain that ends at a null
 * pointer. The parameterless constructor allocates and fills the head buffer. GetNext and the
 * ListNode getters return non-owning wrappers into native memory, so they can be used only while
 * the head's buffer is alive. Each getter reads its field at one of the static offsets.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class CertificateRecord : NativeStruct
	{
		protected override int Size
		{
			get
			{
				return CertificateRecord.TotalSize;
			}
		}

		/// <summary>
		/// StructBase has already allocated TotalSize bytes. A result of 111 leaves the requested
		/// size in num, so the buffer is reallocated to that size and the call retried once. Later
		/// bounds checks still use TotalSize, not the grown size.
		/// </summary>
		internal CertificateRecord()
		{
			int num = CertificateRecord.TotalSize;
			int num2 = IpHelperNative.GetAdaptersInfo(base.Handle, ref num);
			if (num2 == 111)
			{
				base.ReAlloc(num);
				num2 = IpHelperNative.GetAdaptersInfo(base.Handle, ref num);
			}
			if (num2 != 0)
			{
				throw new CSystemException(num2);
			}
		}

		/// <summary>
		/// Wraps an existing record at handle. false is passed to the base, so this wrapper never
		/// frees that memory.
		/// </summary>
		internal CertificateRecord(bool ownsMemory, IntPtr handle) : base(false, handle)
		{
		}

		/// <summary>
		/// Returns null when the next pointer is zero, which ends a walk of the chain.
		/// </summary>
		[SpecialName]
		internal CertificateRecord GetNext()
		{
			return this.ToCertificateRecord(this.ReadIntPtr(CertificateRecord.NextPointerOffset));
		}

		[SpecialName]
		internal int GetVersion()
		{
			return this.ReadInt32(CertificateRecord.VersionOffset);
		}

		[SpecialName]
		internal string GetSubject()
		{
			// Reads up to 260 bytes, the span from SubjectOffset to IssuerOffset, stopping at the
			// first zero byte. GetIssuer likewise reads up to 132 bytes.
			return base.ReadCString(CertificateRecord.SubjectOffset, CertificateRecord.IssuerOffset - CertificateRecord.SubjectOffset);
		}

		[SpecialName]
		internal string GetIssuer()
		{
			return base.ReadCString(CertificateRecord.IssuerOffset, CertificateRecord.DataLengthOffset - CertificateRecord.IssuerOffset);
		}

		[SpecialName]
		internal int GetDataLength()
		{
			// The data field is 8 bytes wide (SerialOffset is DataOffset + 8), so the stored
			// length is capped at 8. A stored 20 yields 8.
			return Math.Min(8, this.ReadInt32(CertificateRecord.DataLengthOffset));
		}

		[SpecialName]
		internal byte[] GetData()
		{
			return base.ReadBString(CertificateRecord.DataOffset, this.GetDataLength());
		}

		[SpecialName]
		internal int GetSerial()
		{
			return this.ReadInt32(CertificateRecord.SerialOffset);
		}

		[SpecialName]
		internal int GetKeyUsage()
		{
			return this.ReadInt32(CertificateRecord.KeyUsageOffset);
		}

		[SpecialName]
		internal bool IsRevoked()
		{
			return this.ReadInt32(CertificateRecord.IsRevokedOffset) != 0;
		}

		[SpecialName]
		internal ListNode GetParent()
		{
			return this.ReadListNodeAt(CertificateRecord.ParentOffset);
		}

		[SpecialName]
		internal ListNode GetChild()
		{
			return this.ReadListNodeAt(CertificateRecord.ChildOffset);
		}

		[SpecialName]
		internal ListNode GetSibling()
		{
			return this.ReadListNodeAt(CertificateRecord.SiblingOffset);
		}

		[SpecialName]
		internal bool HasPrivateKey()
		{
			return this.ReadInt32(CertificateRecord.PrivateKeyOffset) != 0;
		}

		[SpecialName]
		internal ListNode GetPolicy()
		{
			return this.ReadListNodeAt(CertificateRecord.PolicyOffset);
		}

		[SpecialName]
		internal ListNode GetExtension()
		{
			return this.ReadListNodeAt(CertificateRecord.ExtensionOffset);
		}

		[SpecialName]
		internal DateTime GetNotBefore()
		{
			// The stored 32-bit value counts seconds. It is scaled by 10,000,000 ticks per second,
			// added to a fixed tick base and converted to local time, so a stored 60 lands one
			// minute after the base. GetNotAfter works the same way.
			return new DateTime(621355968000000000L + (long)this.ReadInt32(CertificateRecord.NotBeforeOffset) * 10000000L).ToLocalTime();
		}

		[SpecialName]
		internal DateTime GetNotAfter()
		{
			return new DateTime(621355968000000000L + (long)this.ReadInt32(CertificateRecord.NotAfterOffset) * 10000000L).ToLocalTime();
		}

		/// <summary>
		/// Static initializers run in textual order, and each offset reads the one above it, so
		/// these fields must not be reordered. With 8-byte pointers the offsets are: Version 8,
		/// Subject 12, Issuer 272, DataLength 404, Data 408, Serial 416, Parent 440, then three
		/// 48-byte ListNodes, NotBefore 688 and TotalSize 704.
		/// </summary>
		internal static int NextPointerOffset = 0;

		internal static int VersionOffset = CertificateRecord.NextPointerOffset + StructBase.PTR_SIZE;

		internal static int SubjectOffset = CertificateRecord.VersionOffset + 4;

		internal static int IssuerOffset = CertificateRecord.SubjectOffset + 256 + 4;

		internal static int DataLengthOffset = CertificateRecord.IssuerOffset + 128 + 4;

		internal static int DataOffset = CertificateRecord.DataLengthOffset + 4;

		internal static int SerialOffset = CertificateRecord.DataOffset + 8;

		internal static int KeyUsageOffset = CertificateRecord.SerialOffset + 4;

		internal static int IsRevokedOffset = CertificateRecord.KeyUsageOffset + 4;

		internal static int ExtraOffset = CertificateRecord.IsRevokedOffset + StructBase.PTR_SIZE;

		internal static int ParentOffset = CertificateRecord.ExtraOffset + StructBase.PTR_SIZE;

		internal static int ChildOffset = CertificateRecord.ParentOffset + ListNode.TotalSize;

		internal static int SiblingOffset = CertificateRecord.ChildOffset + ListNode.TotalSize;

		internal static int PrivateKeyOffset = CertificateRecord.SiblingOffset + ListNode.TotalSize;

		internal static int PolicyOffset = CertificateRecord.PrivateKeyOffset + StructBase.PTR_SIZE;

		internal static int ExtensionOffset = CertificateRecord.PolicyOffset + ListNode.TotalSize;

		internal static int NotBeforeOffset = CertificateRecord.ExtensionOffset + ListNode.TotalSize;

		internal static int NotAfterOffset = CertificateRecord.NotBeforeOffset + StructBase.PTR_SIZE;

		internal static int TotalSize = CertificateRecord.NotAfterOffset + StructBase.PTR_SIZE;
	}
}
