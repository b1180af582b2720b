namespace QuadeRix
{
	/// <summary> Constants for zip archive headers and records.
	/// </summary>
	internal sealed class ZipConstants2
	{
		
		/// <summary>
		/// Fixed part of a local file header, before the name and extra field.
		/// </summary>
		public const int LocalHeaderLength = 30;
		
		/// <summary> Local file header signature.</summary>
		public const int LocalHeaderSignature = 67324752;
		
		public const int Zip64ExtraVersion = 4;
		
		public const int Zip64RecordVersion = 6;

		public const int CrcFieldOffset = 14;

		public const int FileNameLengthOffset = 26;

		public const int FileNameStart = 30;
		
		public const int VersionNeeded = 1;
		
		/// <summary>
		/// Header ID of the AES extra field.
		/// </summary>
		public const int AesExtraHeaderId = 39169;
		
		public const int DosDateOffset = 23;

		/// <summary> Data descriptor signature.</summary>
		public const int DataDescriptorSignature = 134695760;

		public const int DataDescriptorSize = 16;

		/// <summary> Zip64 end of central directory record signature.</summary>
		public const int Zip64EndRecordSignature = 101075792;

		/// <summary> Zip64 end of central directory locator signature.</summary>
		public const int Zip64LocatorSignature = 117853008;
		
		public const int Zip64VersionNeeded = 20;
		
		/// <summary> Central directory file header signature.</summary>
		public const int CentralHeaderSignature = 33639248;
		
		/// <summary> Size of a central directory file header without its variable fields.</summary>
		public const int CentralHeaderFixedLength = 46;

		public const int Zip64ExtraSize = 6;

		public const int DeflateMethod = 8;

		public const int VersionTen = 10;

		public const int ExtraLengthOffset = 28;

		public const int FixedHeaderSize = 30;

		public const int Zip64VersionMadeBy = 32;

		public const int CentralLocalOffset = 42;

		/// <summary> End of central directory signature.</summary>
		public const int EndOfCentralDirSignature = 101010256;

		public const int EndRecordLength = 22;
		
		public const int MinimumVersion = 10;
		
		public const int SixteenByteMark = 16;
		
		public const int ExtraLengthTwenty = 20;
		
		/// <summary>
		/// Used to decide when a count or size needs Zip64 records.
		/// </summary>
		public const int Zip64ThresholdShort = 65557;
		
		/// <summary>
		/// From 0xfffe entries on, the end record stores -1 and the real count lives in the Zip64
		/// record.
		/// </summary>
		public const int MaxEntriesBeforeZip64 = 65534;
		
		/// <summary>
		/// Archive offsets above this are written as -1 in the end record; it lies below the 32-bit
		/// maximum.
		/// </summary>
		public static long Zip64SizeThreshold = 4200000000L;
		
		/// <summary>
		/// Largest value written directly as a 32-bit size or offset; anything above goes into the
		/// Zip64 extra field.
		/// </summary>
		public static long MaxZip32Value = 4294967294L;
	}
}
