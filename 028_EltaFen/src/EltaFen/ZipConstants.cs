/*
 * Groups named numeric values for ZIP handling: record signatures, fixed record sizes, field
 * offsets, version and method numbers, and entry-count and size limits.
 */
namespace EltaFen
{
	internal sealed class ZipConstants
	{
		public const int LocalHeaderBaseSize = 30;

		public const int LocalFileHeaderSignature = 67324752;

		public const int VersionNeededSize = 4;

		public const int GeneralFlagOffset = 6;

		public const int CrcOffset = 14;

		public const int FileNameLengthOffset = 26;

		public const int ExtraLengthFieldSize = 30;

		public const int DefaultVersion = 1;

		public const int AesExtraHeaderId = 39169;

		public const int CentralHeaderNameOffset = 23;

		public const int DataDescriptorSignature = 134695760;

		public const int LocalExtraOffset = 16;

		public const int Zip64EndSignature = 101075792;

		public const int Zip64LocatorSignature = 117853008;

		public const int CentralExtraOffset = 20;

		public const int CentralDirSignature = 33639248;

		public const int CentralHeaderFixedSize = 46;

		public const int CompressionMethodOffset = 6;

		public const int DeflateMethod = 8;

		public const int ModTimeOffset = 10;

		public const int CentralCommentOffset = 28;

		public const int CentralFixedPart = 30;

		public const int CentralDiskOffset = 32;

		public const int LocalHeaderOffset = 42;

		public const int EndOfCentralDirSignature = 101010256;

		public const int EndRecordMinSize = 22;

		public const int VersionToExtract = 10;

		public const int CompressedSizeOffset = 16;

		public const int CommentLengthOffset = 20;

		public const int Zip32MaxEntries = 65557;

		public const int Zip32MaxEntriesMinusOne = 65534;

		/// <summary>
		/// Unlike the const members, these two are mutable statics, so any code can change them at
		/// run time. MaxZip32Size is 2^32 - 2, and Zip64ThresholdBytes sits 94,967,294 bytes below
		/// it.
		/// </summary>
		public static long Zip64ThresholdBytes = 4200000000L;

		public static long MaxZip32Size = 4294967294L;

		public ZipConstants()
		{
		}
	}
}
