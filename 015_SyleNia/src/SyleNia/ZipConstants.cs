namespace SyleNia
{
	internal sealed class ZipConstants
	{
		/// <summary>
		/// Fixed part of a local file header before the file name and extra field;
		/// LocalHeaderFixedSize holds the same value.
		/// </summary>
		public const int LocalHeaderSize = 30;

		/// <summary>
		/// LOC header structure:
		/// 
		/// local header signature     4 bytes  (0x04034b50)
		/// version needed to extract  2 bytes
		/// general purpose bit flag   2 bytes
		/// compression method         2 bytes
		/// last mod file time         2 bytes
		/// last mod file date         2 bytes
		/// crc-32                     4 bytes
		/// compressed size            4 bytes
		/// uncompressed size          4 bytes
		/// filename length            2 bytes
		/// extra field length         2 bytes
		/// </summary>
		public const int LocalHeaderSignature = 67324752;

		public const int VersionNeededOffset = 4;

		public const int GeneralFlagOffset = 6;

		public const int CrcOffset = 14;

		public const int FileNameLengthOffset = 26;

		public const int LocalHeaderFixedSize = 30;

		public const int ZipVersionOne = 1;

		public const int AesExtraId = 39169;

		public const int ExtraFieldOffset = 23;

		/// <summary>
		/// Optional record after entry data when sizes were not known when the local header was
		/// written.
		/// </summary>
		public const int DataDescriptorSignature = 134695760;

		public const int ExtraHeaderSize = 16;

		public const int Zip64EndSignature = 101075792;

		public const int Zip64LocatorSignature = 117853008;

		public const int Zip64LocatorSize = 20;

		public const int CentralHeaderSignature = 33639248;

		public const int CentralHeaderFixedSize = 46;

		public const int VersionMadeOffset = 6;

		public const int CompressionMethodOffset = 8;

		public const int ModTimeOffset = 10;

		public const int ExtraLengthOffset = 28;

		public const int CentralExtraSize = 30;

		public const int CentralCommentOffset = 32;

		public const int LocalOffsetPosition = 42;

		public const int EndOfCentralSignature = 101010256;

		public const int EndRecordFixedSize = 22;

		public const int MinimumVersion = 10;

		public const int DataDescriptorSize = 16;

		public const int Zip64ExtraSize = 20;

		/// <summary>
		/// 22 byte end record plus the largest comment length of 65535 bytes, the farthest back the
		/// end record can begin from the end of the file.
		/// </summary>
		public const int MaxCommentEndSearch = 65557;

		public const int MaxCommentLength = 65534;

		/// <summary>
		/// Sizes above this switch to Zip64 records, leaving a margin below the 32 bit limit.
		/// </summary>
		public static long Zip64SizeThreshold = 4200000000L;

		public static long Zip64Limit = 4294967294L;

		public ZipConstants()
		{
		}
	}
}
