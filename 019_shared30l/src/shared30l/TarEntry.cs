using System;
using System.Web;
using System.IO;

namespace shared30l
{
	/// <summary>
	/// Describes an entry of a tar archive.
	/// </summary>
	internal sealed class TarEntry
	{
		/// <summary>
		/// Entry type for a regular file.
		/// </summary>
		public const int TypeRegularFile = 0;
		/// <summary>
		/// Entry type for a link (i.e. a file with multiple names).
		/// </summary>
		public const int TypeHardLink = 1;
		/// <summary>
		/// Entry type for a symbolic link (directory entry that links to another file entry).
		/// </summary>
		public const int TypeSymLink = 2;
		/// <summary>
		/// Entry type for a directory.
		/// </summary>
		public const int TypeDirectory = 3;

		/// <summary>
		/// Builds the eight-byte octal mode field from three permission digits.
		/// </summary>
		/// <param name="digits">The three permission digits.</param>
		/// <returns>The mode field.</returns>
		public static byte[] FormatMode ( byte[] digits )
		{
			// The field is always eight bytes: four fixed leading characters, the three permission
			// digits, then a terminating zero byte.
			byte[] mode = new byte [ 8 ];
			WriteMode ( digits, mode );
			return mode;
		}

		/// <summary>
		/// Writes the eight-byte octal mode field from three permission digits.
		/// </summary>
		/// <param name="digits">The three permission digits.</param>
		/// <param name="mode">The array that receives the mode field.</param>
		public static void WriteMode ( byte[] digits, byte[] mode )
		{
			// The first four bytes are fixed, so only positions 4 to 6 carry the caller's
			// permissions; GetModeText reads exactly those three bytes back.
			mode [ 0 ] = ( byte ) '0';
			mode [ 1 ] = ( byte ) '1';
			mode [ 2 ] = ( byte ) '0';
			mode [ 3 ] = ( byte ) '0';
			// The digits are copied unchecked, so the caller must supply at least three bytes and
			// mode must hold at least eight; SetPermissions validates them first.
			mode [ 4 ] = ( byte ) digits [ 0 ];
			mode [ 5 ] = ( byte ) digits [ 1 ];
			mode [ 6 ] = ( byte ) digits [ 2 ];
			// A zero byte ends the field, so "644" gives the eight bytes
			// '0','1','0','0','6','4','4',0.
			mode [ 7 ] = ( byte ) 0;
		}

		private bool isDirectory = false;
		private bool isExtended = false;
		private int userId = 0;
		/// <summary>
		/// A value of -1 for the offsets and the time marks them as not yet set, as distinct from
		/// position zero.
		/// </summary>
		private int headerOffset = -1;
		private int entryType = 0;
		private string prefix = "";
		private string fileName = "";
		private string fullPath = "";
		private string owner = "";
		private string group = "";
		private string description = "";
		private long size = 0;
		private long modifiedTime = -1;
		private long dataOffset = 0;
		private long endOffset = -1;
		private byte[] headerBytes = null;
		private byte[] extendedHeader = null;
		private ByteStream source = null;

		/// <summary>
		/// Creates a tar entry.
		/// </summary>
		/// <param name="name">The entry name.</param>
		/// <param name="path">The local path.</param>
		public TarEntry ( string name, string path )
		{
			fileName = name;
			fullPath = path;
			// Every constructor applies "644" so the mode field is never null after construction,
			// which GetModeText relies on.
			SetPermissions ( "644" );
		}
		/// <summary>
		/// Creates a tar entry whose data comes from a stream.
		/// </summary>
		/// <param name="name">The entry name.</param>
		/// <param name="stream">The data source.</param>
		public TarEntry ( string name, ByteStream stream )
		{
			fileName = name;
			source = stream;
			SetPermissions ( "644" );
		}
		/// <summary>
		/// Creates a tar entry for a file.
		/// </summary>
		/// <param name="path">The full path to the file.</param>
		public TarEntry ( string path )
		{
			fullPath = path;
			fileName = ExtractFileName ( path );
			SetPermissions ( "644" );
		}
		/// <summary>
		/// Creates an empty tar entry.
		/// </summary>
		public TarEntry()
		{
			SetPermissions ( "644" );
		}

		/// <summary>
		/// Indicates whether the entry is treated as a directory.
		/// </summary>
		public bool GetIsDirectory()
		{
			bool result = isDirectory;
			return result;
		}

		/// <summary>
		/// The user id of the entry.
		/// </summary>
		public int GetUserId()
		{
			int result = userId;
			return result;
		}

		/// <summary>
		/// The prefix of the entry.
		/// </summary>
		public string GetPrefix()
		{
			string result = prefix;
			return result;
		}

		/// <summary>
		/// The size of the entry.
		/// </summary>
		public long GetSize()
		{
			long result = size;
			return result;
		}

		/// <summary>
		/// The name of the entry.
		/// </summary>
		public string GetFileName()
		{
			string result = fileName;
			return result;
		}

		/// <summary>
		/// The modification time of the entry.
		/// </summary>
		public long GetModifiedTime()
		{
			long result = modifiedTime;
			return result;
		}

		/// <summary>
		/// The position of the entry's header.
		/// </summary>
		public int GetHeaderOffset()
		{
			int result = headerOffset;
			return result;
		}

		/// <summary>
		/// The position of the entry's data.
		/// </summary>
		public long GetDataOffset()
		{
			long result = dataOffset;
			return result;
		}

		/// <summary>
		/// The local path of the entry.
		/// </summary>
		public string GetFullPath()
		{
			string result = fullPath;
			return result;
		}

		/// <summary>
		/// The type of the entry.
		/// </summary>
		public int GetEntryType()
		{
			int result = entryType;
			return result;
		}

		/// <summary>
		/// The owner of the entry.
		/// </summary>
		public string GetOwner()
		{
			string result = owner;
			return result;
		}

		/// <summary>
		/// The stream that supplies the entry's data.
		/// </summary>
		public ByteStream GetSource()
		{
			ByteStream result = source;
			return result;
		}

		/// <summary>
		/// The group of the entry.
		/// </summary>
		public string GetGroup()
		{
			string result = group;
			return result;
		}

		/// <summary>
		/// Indicates whether the tar header has extended data.
		/// </summary>
		public bool GetIsExtended()
		{
			bool result = isExtended;
			return result;
		}

		/// <summary>
		/// The permission digits of the entry as text.
		/// </summary>
		public string GetModeText()
		{
			// Reads the three permission digits at offset 4, where WriteMode placed them; if
			// SetHeaderBytes stored a shorter array this read no longer matches that layout.
			string result = ArraySlicer.G ( headerBytes, 4, 3 );
			return result;
		}

		/// <summary>
		/// The mode field of the entry.
		/// </summary>
		public byte[] GetHeaderBytes()
		{
			byte[] result = headerBytes;
			return result;
		}

		/// <summary>
		/// The extended header data of the entry.
		/// </summary>
		public byte[] GetExtendedHeader()
		{
			byte[] result = extendedHeader;
			return result;
		}

		/// <summary>
		/// The description of the entry.
		/// </summary>
		public string GetDescription()
		{
			string result = description;
			return result;
		}

		/// <summary>
		/// Sets whether the entry is treated as a directory.
		/// </summary>
		/// <param name="value">Boolean value (true or false).</param>
		public void SetIsDirectory ( bool value )
		{
			isDirectory = value;
		}

		/// <summary>
		/// Sets the user id of the entry.
		/// </summary>
		/// <param name="value">The user id.</param>
		public void SetPrefix ( int value )
		{
			// Despite its name, this overload stores the user id, not the prefix; the string
			// overload sets the prefix.
			userId = value;
		}

		/// <summary>
		/// Sets the prefix of the entry.
		/// </summary>
		/// <param name="value">The prefix.</param>
		public void SetPrefix ( string value )
		{
			prefix = value;
		}

		/// <summary>
		/// Sets the size of the entry.
		/// </summary>
		/// <param name="value">The size.</param>
		public void SetSize ( long value )
		{
			size = value;
		}

		/// <summary>
		/// Sets the name of the entry.
		/// </summary>
		/// <param name="value">The name of the entry.</param>
		public void SetFileName ( string value )
		{
			fileName = value;
		}

		/// <summary>
		/// Sets the date of the last data modification.
		/// </summary>
		/// <param name="value">The modification time of the entry.</param>
		public void SetModifiedTime ( long value )
		{
			modifiedTime = value;
		}

		/// <summary>
		/// Sets the position of the entry's header.
		/// </summary>
		/// <param name="value">The position.</param>
		public void SetHeaderOffset ( int value )
		{
			headerOffset = value;
		}

		/// <summary>
		/// Sets the position of the entry's data.
		/// </summary>
		/// <param name="value">The position.</param>
		public void SetDataOffset ( long value )
		{
			dataOffset = value;
		}

		/// <summary>
		/// Sets the local path of the entry.
		/// </summary>
		/// <param name="value">The local path.</param>
		public void SetFullPath ( string value )
		{
			fullPath = value;
		}

		/// <summary>
		/// Sets the end position of the entry.
		/// </summary>
		/// <param name="value">The position.</param>
		public void SetEndOffset ( long value )
		{
			endOffset = value;
		}

		/// <summary>
		/// Sets the type of the entry.
		/// </summary>
		/// <param name="type">The entry type.</param>
		public void SetEntryType ( int type )
		{
			entryType = type;
			// Only the link and directory types change isDirectory; a regular file or any other
			// value leaves the existing flag unchanged.
			if ( type == TypeHardLink )
			{
				isDirectory = false;
			}
			if ( type == TypeSymLink )
			{
				// Symbolic links are marked as directories here in the same way as directory
				// entries.
				isDirectory = true;
			}
			if ( type == TypeDirectory )
			{
				isDirectory = true;
			}
		}

		/// <summary>
		/// Sets the owner of the entry.
		/// </summary>
		/// <param name="value">The owner name.</param>
		public void SetOwner ( string value )
		{
			owner = value;
		}

		/// <summary>
		/// Sets the stream that supplies the entry's data.
		/// </summary>
		/// <param name="value">The data source.</param>
		public void SetSource ( ByteStream value )
		{
			source = value;
		}

		/// <summary>
		/// Sets the group of the entry.
		/// </summary>
		/// <param name="value">The group.</param>
		public void SetGroup ( string value )
		{
			// A null group is stored as the shared empty value, so GetGroup never returns null
			// after this call.
			group = value == null ? CryptoProviderBase.emptyString : value;
		}

		/// <summary>
		/// Sets a value indicating whether the tar header has extended data.
		/// </summary>
		/// <param name="value">True if the tar header is extended.</param>
		public void SetIsExtended ( bool value )
		{
			isExtended = value;
		}

		/// <summary>
		/// Sets the mode field of the entry.
		/// </summary>
		/// <param name="value">The mode field.</param>
		public void SetHeaderBytes ( byte[] value )
		{
			headerBytes = value;
		}

		/// <summary>
		/// Sets the file mode of the tar entry.
		/// </summary>
		/// <param name="permissions">Three octal digits.</param>
		public void SetPermissions ( string permissions )
		{
			// Validation happens before the mode field is replaced, so a rejected value leaves the
			// previous permissions in place.
			byte[] digits = ArraySlicer.rU ( permissions );
			int index;
			// Exactly three digits are required, because WriteMode copies exactly three bytes into
			// fixed positions.
			if ( digits.Length != 3 )
			{
				throw new ServiceException ( 129, "Invalid tar permissions format. Must be three digits from 0 to 7." );
			}
			for ( index = 0 ; index < 3 ; index++ )
			{
				// Each digit must be an octal character from '0' to '7'; "648" or "64" both throw.
				if ( digits [ index ] < '0' || digits [ index ] > '7' )
				{
					throw new ServiceException ( 129, "Invalid tar permissions format. Must be three digits from 0 to 7." );
				}
			}
			headerBytes = FormatMode ( digits );
		}

		/// <summary>
		/// Sets the extended header data of the entry.
		/// </summary>
		/// <param name="value">The extended header data.</param>
		public void SetExtendedHeader ( byte[] value )
		{
			extendedHeader = value;
		}

		/// <summary>
		/// Sets the description of the entry.
		/// </summary>
		/// <param name="value">The description.</param>
		public void SetDescription ( string value )
		{
			description = value;
		}

		/// <summary>
		/// Returns the name of the file without its path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>The file name without its path.</returns>
		public static string ExtractFileName ( string path )
		{
			int separator = LastSeparatorIndex ( path );
			string result;
			// With no separator the whole path is the name; otherwise the name is everything after
			// the last separator, so "dir/sub\\file.txt" gives "file.txt".
			if ( separator == -1 )
			{
				result = path;
			}
			else
			{
				result = AttributeNameMatcher.rm ( path, separator + 1 );
			}
			return result;
		}

		/// <summary>
		/// Returns the index of the last directory separator character in the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>The index of the last separator, or -1.</returns>
		protected internal static int LastSeparatorIndex ( string path )
		{
			int backslash = BufferCopier.K ( path, '\\', 591, 582 );
			int slash = BufferCopier.K ( path, '/', 601, 592 );
			// Both slash styles are searched and the later one wins, so mixed separators are
			// handled; the result is -1 only when neither occurs.
			int result = Math.Max ( slash, backslash );
			return result;

		}

		/// <summary>
		/// Creates a shallow copy of the entry.
		/// </summary>
		/// <returns>The copy.</returns>
		public object Clone()
		{
			// The copy shares the byte arrays and the source stream with the original, so changing
			// their contents affects both.
			object result = MemberwiseClone();
			return result;
		}

		internal static System.IO.Stream OpenResponseStream ( System.Net.WebResponse response, int key1, int key2 )
		{
			return response.GetResponseStream();
		}
	}
}
