using System;

namespace QuadeRix
{
	/// <summary>
	/// Header of a single entry in a tar archive, together with the
	/// entry's content.
	/// </summary>
	internal class TarHeader : EdiNodeBase
	{
		public const int TypeRegular = 0;
		public const int TypeHardLink = 1;
		public const int TypeSymlink = 2;
		public const int TypeDirectory = 3;

		private bool isDirectory;
		private bool isMarked;

		private int flags = 0;

		private string userName = "";

		private PreambleDocument.BufferState state = new PreambleDocument.BufferState();
		private string fileName = "";

		private string prefix = "";
		private string linkName = "";

		private string groupName = "";
		private long storedLength = -1;
		private byte[] permissionBytes = null;
		private byte[] rawHeader = null;
		private StreamWrapper dataStream = null;

		/// <summary>
		/// Builds the eight byte mode field from three octal permission digits.
		/// </summary>
		public static byte[] CreateModeField(byte[] permissions)
		{
			// Eight bytes: four fixed ASCII characters, three permission digits and a terminating
			// NUL.
			byte[] field = new byte[8];
			WriteModeField(permissions, field);
			return field;
		}

		/// <summary>
		/// Writes the mode field for the given three octal permission digits.
		/// </summary>
		public static void WriteModeField(byte[] permissions, byte[] field)
		{
			// The first four bytes are always the ASCII text "0100", so only the last three
			// characters vary; for "644" the field reads "0100644" followed by a zero byte.
			field[0] = (byte)'0';
			field[1] = (byte)'1';
			field[2] = (byte)'0';
			field[3] = (byte)'0';
			// Only the first three bytes of permissions are read; a shorter array throws
			// IndexOutOfRangeException and the callers here always pass exactly three validated
			// digits.
			field[4] = permissions[0];
			field[5] = permissions[1];
			field[6] = permissions[2];
			field[7] = 0;
		}

		/// <summary>
		/// Construct an entry with a name and a path.
		/// </summary>
		public TarHeader(string name, string path)
		{
			isDirectory = false;
			isMarked = false;
			state.j = -1;
			state.w = 0;
			userName = System.String.Empty;
			fileName = System.String.Empty;
			state.u = System.String.Empty;
			prefix = System.String.Empty;
			linkName = System.String.Empty;
			this.groupName = System.String.Empty;
			state.K = 0;
			state.g = -1;
			state.h = 0;
			storedLength = -1;
			permissionBytes = null;
			rawHeader = null;
			state.v = null;
			state.D = EdiConstants2.EmptyBytes;
			dataStream = null;
			state.a = false;
			fileName = name;
			state.u = path;
			// Every constructor finishes by applying the default permissions "644", so
			// permissionBytes is never null straight after construction.
			ValidatePermissions("644");
		}

		/// <summary>
		/// Construct an entry with a name and a content stream.
		/// </summary>
		public TarHeader(string name, StreamWrapper stream)
		{
			isDirectory = false;
			isMarked = false;
			state.j = -1;
			state.w = 0;
			userName = System.String.Empty;
			fileName = System.String.Empty;
			state.u = System.String.Empty;
			prefix = System.String.Empty;
			linkName = System.String.Empty;
			this.groupName = System.String.Empty;
			state.K = 0;
			state.g = -1;
			state.h = 0;
			storedLength = -1;
			permissionBytes = null;
			rawHeader = null;
			state.v = null;
			state.D = EdiConstants2.EmptyBytes;
			dataStream = null;
			state.a = false;
			fileName = name;
			state.v = stream;
			ValidatePermissions("644");
		}

		/// <summary>
		/// Construct an entry for a file. The name is taken from the
		/// last component of the path.
		/// </summary>
		public TarHeader(string path)
		{
			isDirectory = false;
			isMarked = false;
			state.j = -1;
			state.w = 0;
			userName = System.String.Empty;
			fileName = System.String.Empty;
			state.u = System.String.Empty;
			prefix = System.String.Empty;
			linkName = System.String.Empty;
			this.groupName = System.String.Empty;
			state.K = 0;
			state.g = -1;
			state.h = 0;
			storedLength = -1;
			permissionBytes = null;
			rawHeader = null;
			state.v = null;
			state.D = EdiConstants2.EmptyBytes;
			dataStream = null;
			state.a = false;
			// The path is kept in full while the file name keeps only the part after the last
			// separator.
			state.u = path;
			fileName = GetEntryFileName(path);
			ValidatePermissions("644");
		}

		/// <summary>
		/// Construct an empty entry.
		/// </summary>
		public TarHeader()
		{
			isDirectory = false;
			isMarked = false;
			state.j = -1;
			state.w = 0;
			userName = System.String.Empty;
			fileName = System.String.Empty;
			state.u = System.String.Empty;
			prefix = System.String.Empty;
			linkName = System.String.Empty;
			this.groupName = System.String.Empty;
			state.K = 0;
			state.g = -1;
			state.h = 0;
			storedLength = -1;
			permissionBytes = null;
			rawHeader = null;
			state.v = null;
			state.D = EdiConstants2.EmptyBytes;
			dataStream = null;
			state.a = false;
			ValidatePermissions("644");
		}

		public bool IsActive()
		{
			return state.a;
		}

		public bool IsDirectory()
		{
			return isDirectory;
		}

		public int GetLookupText()
		{
			return flags;
		}

		public string GetUserName()
		{
			return userName;
		}

		public long GetSize()
		{
			return state.K;
		}

		public string GetFileName()
		{
			return fileName;
		}

		public long GetDotNetLabelText()
		{
			return state.g;
		}

		public int GetOsMajorVersion()
		{
			return state.j;
		}

		public long GetFrameworkLabel()
		{
			return state.h;
		}

		public string GetPath()
		{
			return state.u;
		}

		/// <summary>
		/// Returns the stored length, the length of the file at the
		/// entry's path, or -1 if neither is known.
		/// </summary>
		public long GetStoredLength()
		{
			// The stored length is returned only once the value set through SetMtime differs from
			// -1; otherwise the length comes from the file at the entry's path.
			if (state.g != -1)
			{
				return storedLength;
			}

			// The file is looked up on every call, so the result can change if the file at the
			// path changes between calls.
			if (new FileWrapper(state.u).Exists())
			{
				return new FileWrapper(state.u).Length;
			}

			return -1;
		}

		public int GetGroupId()
		{
			return state.w;
		}

		public string GetPrefix()
		{
			return prefix;
		}

		public StreamWrapper GetEntryStream()
		{
			return state.v;
		}

		public string GetLinkName()
		{
			return linkName;
		}

		public bool IsMarked()
		{
			return isMarked;
		}

		/// <summary>Returns the permission digits of the mode field.</summary>
		public string GetPermissionText()
		{
			// Reads the three permission digits at offsets 4 to 6 of the mode field, so this
			// assumes permissionBytes was built by CreateModeField or has the same layout.
			return EncodingHelper.DecodeRangeText(permissionBytes, 4, 3);
		}

		public byte[] GetPermissionBytes()
		{
			return permissionBytes;
		}

		public byte[] GetRawHeader()
		{
			return rawHeader;
		}

		public string GetGroupName()
		{
			return this.groupName;
		}

		public byte[] GetDataBytes()
		{
			return state.D;
		}

		public void SetActive(bool value)
		{
			state.a = value;
		}

		public void SetDirectory(bool value)
		{
			isDirectory = value;
		}

		public void SetFlags(int value)
		{
			flags = value;
		}

		public void SetUserName(string value)
		{
			userName = value;
		}

		public void SetSize(long value)
		{
			state.K = value;
		}

		public void SetFileName(string value)
		{
			fileName = value;
		}

		public void SetMtime(long value)
		{
			state.g = value;
		}

		public void SetOwnerId(int value)
		{
			state.j = value;
		}

		public void SetOffset(long value)
		{
			state.h = value;
		}

		public void SetPath(string value)
		{
			state.u = value;
		}

		/// <summary>
		/// Set the real size of this entry.
		/// </summary>
		public void SetStoredLength(long value)
		{
			storedLength = value;
		}

		public void SetTypeCode(int value)
		{
			state.w = value;
			// Each check only sets isDirectory for its own type code; any other value, including
			// TypeRegular, leaves the flag as it was.
			if (value == TypeHardLink)
			{
				isDirectory = false;
			}

			if (value == TypeSymlink)
			{
				isDirectory = true;
			}

			if (value == TypeDirectory)
			{
				isDirectory = true;
			}
		}

		public void SetPrefix(string value)
		{
			prefix = value;
		}

		public void SetContentStream(StreamWrapper value)
		{
			state.v = value;
		}

		public void SetLinkName(string value)
		{
			if (value == null)
			{
				linkName = System.String.Empty;
				return;
			}

			linkName = value;
		}

		public void SetMarked(bool value)
		{
			isMarked = value;
		}

		public void SetPermissionBytes(byte[] value)
		{
			permissionBytes = value;
		}

		/// <summary>Set the mode for this entry.</summary>
		/// <remarks>The value must be three octal digits.</remarks>
		public void ValidatePermissions(string value)
		{
			byte[] digits;
			digits = EncodingHelper.EncodeDefault(value);
			// The length is checked on the encoded bytes, so "0644" or "64" is rejected before any
			// digit is examined.
			if (digits.Length != 3)
			{
				throw new ConnectionException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
			}

			for (int i = 0; i < 3; i++)
			{
				// Compares against the ASCII codes of '0' and '7', so each byte must be an octal
				// digit character.
				if (digits[i] < '0' || digits[i] > '7')
				{
					throw new ConnectionException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
				}
			}

			// permissionBytes is replaced only after every check passes; on an exception the
			// previous mode field stays in place.
			permissionBytes = CreateModeField(digits);
		}

		public void SetRawHeader(byte[] value)
		{
			rawHeader = value;
		}

		public void SetGroupName(string value)
		{
			groupName = value;
		}

		public void SetDataBytes(byte[] value)
		{
			state.D = value;
		}

		public void WriteData(byte[] source, int offset, int length)
		{
			// A new array is allocated each time, so later changes to source do not affect the
			// stored data.
			state.D = new byte[length];
			UtilityHelpers.CopyArray(source, offset, state.D, 0, length);
		}

		/// <summary>
		/// Returns the last component of a path.
		/// </summary>
		public static string GetEntryFileName(string path)
		{
			int index;
			index = FindLastSeparator(path);
			// Without any separator the whole path is used as the name.
			if (index == -1)
			{
				return path;
			}

			// A path that ends in a separator gives an empty name.
			return EncodingHelper.SubstringFrom(path, index + 1);
		}

		// Position of the last Unix-style or Win32-style directory separator.
		protected internal static int FindLastSeparator(string path)
		{
			int backslash;
			int slash;
			backslash = OpeningParenToken.FindLastIndex(path, '\\', 1018, 'ξ');
			slash = OpeningParenToken.FindLastIndex(path, '/', 188, 'ø');
			// Whichever separator occurs later wins, so mixed paths such as "a\b/c" still yield
			// "c".
			return System.Math.Max(slash, backslash);
		}

		/// <summary>
		/// Returns a shallow copy of this entry.
		/// </summary>
		public override object Clone()
		{
			// Arrays, the shared state object and the cached data stream are shared with the copy,
			// not duplicated.
			return MemberwiseClone();
		}

		/// <summary>
		/// Returns the entry's content: a stream over the data bytes when
		/// there are any, else the entry's stream.
		/// </summary>
		internal StreamWrapper GetContentStream()
		{
			// Data bytes take priority over the entry's stream; an empty or null data array falls
			// back to GetEntryStream.
			if (state.D != null && state.D.Length > 0)
			{
				// The stream is created once and cached, so callers reading it share one position,
				// and replacing the data bytes afterwards does not refresh the cached stream.
				if (dataStream == null)
				{
					dataStream = new ByteArrayStream(state.D);
				}

				return dataStream;
			}

			return GetEntryStream();
		}
	}
}
