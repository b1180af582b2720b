/*
 * Holds the metadata of one tar archive entry: name, path, size, modification time, owner ids,
 * kind, link target, extra data, a content stream and an eight-byte permission mode field. Several
 * values (name, kind, entry type, owner, prefix, link target, ids and the file flag) live in a
 * RequestState object and the rest in fields. InitializeFields resets both, and every constructor
 * then applies mode "644" through SetModeText, which checks for three octal digits and builds the
 * field with FormatOctalField. GetModeString reads those three digits back out.
 */
using System;
using System.IO;

namespace EltaFen {
	/// <summary>
	/// Holds the metadata of a tar archive entry.
	/// </summary>
	internal class TarEntry {
		/// <summary>
		/// Values handled by SetKind: 1 clears the file flag, while 2 and 3 set it.
		/// </summary>
		public const int Normal = 0;
		public const int HardLink = 1;
		public const int SymbolicLink = 2;
		public const int Directory = 3;

		private bool isValid;
		private string entryPath;

		private long fileSize;

		private long lastModified;
		private long dataOffset;
        private byte[] modeBytes;
		private byte[] extraData;

		private StreamAdapter2 contentStream;
        private SoapResponseWriter.RequestState state;

		/// <summary>
		/// Builds the eight-byte tar mode field from three octal digits.
		/// </summary>
		/// <param name="digits"></param>
		/// <returns></returns>
		public static byte[] FormatOctalField(byte[] digits) {
			// The digits array must hold at least three bytes.
			byte[] field = new byte[8];
			FillOctalField(digits, field);
			byte[] result = (byte[])field;
			return result;
		}
		/// <summary>
		/// Fills the eight-byte tar mode field from three octal digits.
		/// </summary>
		/// <param name="digits"></param>
		/// <param name="field"></param>
		public static void FillOctalField(byte[] digits, byte[] field) {
			// The field is the bytes 48, 49, 48, 48, then the three digits, then a trailing zero;
			// digits "644" give ASCII "0100644" followed by a NUL.
			field[0] = 48;
			field[1] = 49;
			field[2] = 48;
			field[3] = 48;
			field[4] = digits[0];
			field[5] = digits[1];
			field[6] = digits[2];
            field[7] = 0;
		}

		/// <summary>
		/// The first argument becomes the name and the second becomes the entry path, both used as
		/// given; the single-argument form instead derives the name from the path.
		/// </summary>
		public TarEntry(string path, string password) {
            InitializeFields();
			state.N = path;
			entryPath = password;
			SetModeText("644");
		}

		public TarEntry(string path, StreamAdapter2 pKeyObj) {
            InitializeFields();
			state.N = path;
			contentStream = pKeyObj;
			SetModeText("644");
		}

		/// <summary>
		/// For "dir/sub\a.txt" the entry path is kept whole and the name becomes "a.txt".
		/// </summary>
		public TarEntry(string path) {
            InitializeFields();
			entryPath = path;
			state.N = GetFileName(path);
			SetModeText("644");
		}

		public TarEntry() {
            InitializeFields();
			SetModeText("644");
		}

		public bool IsFileEntry() {
			return state.V;
		}

		public int GetEntryType() {
			return state.S;
		}

		public string GetOwnerName() {
			return state.Q;
		}

		public long GetFileSize() {
			return fileSize;
		}

		public string GetName() {
			return state.N;
		}

		public long GetGroupId() {
			return state.k;
		}

		public int GetUserId() {
			return state.m;
		}

		public long GetLastModified() {
			return lastModified;
		}

		public string GetEntryPath() {
			return entryPath;
		}

		public int GetKind() {
			return state.P;
		}

		public string GetVersion() {
			return state.X;
		}

		public StreamAdapter2 GetContentStream() {
			return contentStream;
		}

		public string GetPrefix() {
			return state.R;
		}

		public bool IsValid()
		{
			return isValid;
		}

		public string GetModeString() {
			// Decodes bytes 4 to 6 of the mode field, so after SetModeText("755") this returns
			// "755".
			return CertificateCodec.DecodeDefaultRange(modeBytes, 4, 3) as string;
		}

		public byte[] GetModeBytes() {
			return modeBytes;
		}

		public byte[] GetExtraData() {
			return extraData;
		}

		public string GetLinkTarget() {
			return state.E;
		}

		#region Properties

		public void SetFileEntry(bool value) {
			state.V = value;
		}

		public void SetEntryType(int value) {
			state.S = value;
		}

		public void SetOwnerName(string value) {
			state.Q = value;
		}

		public void SetFileSize(long value) {
			fileSize = value;
		}

		public void SetName(string value) {
			state.N = value;
		}

		public void SetGroupId(long value) {
			state.k = value;
		}

		public void SetUserId(int value) {
			state.m = value;
		}

		public void SetLastModified(long value) {
			lastModified = value;
		}

		public void SetEntryPath(string value) {
			entryPath = value;
		}

		public void SetDataOffset(long value) {
			dataOffset = value;
		}
		/// <summary>
		/// Sets the entry kind and whether it is a file entry.
		/// </summary>
		/// <param name="value"></param>
		public void SetKind(int value) {
			// SetKind(1) clears the file flag and SetKind(2) or SetKind(3) set it; any other value
			// changes only the kind and leaves the flag as it was.
			TarEntry entry = this;
			int kind = value;
			entry.state.P = kind;
			if (value == 1) {
				TarEntry linkEntry = this;
				bool isFile = false;
				linkEntry.state.V = isFile;
			}
			if (value == 2) {
				TarEntry symlinkEntry = this;
				bool isSymlinkFile = true;
				symlinkEntry.state.V = isSymlinkFile;
			}
			if (value == 3) {
				TarEntry directoryEntry = this;
				bool isDirectoryFile = true;
				directoryEntry.state.V = isDirectoryFile;
			}
		}

		public void SetVersion(string value) {
			state.X = value;
		}

		public void SetContentStream(StreamAdapter2 value) {
			contentStream = value;
		}

		public void SetPrefix(string value) {
			// Null is stored as empty, so GetPrefix returns a non-null string after this call.
			state.R = value == null ? "" : value;
		}

		public void SetValid(bool value) {
			isValid = value;
		}

		public void SetModeBytes(byte[] value) {
			modeBytes = value;
		}
		/// <summary>
		/// Sets the permission mode from three octal digits.
		/// </summary>
		public void SetModeText(string value) {
			// The text must encode to exactly three bytes, each from 48 to 55 (digits 0 to 7).
			// "644" passes, while "64" and "649" throw ArchiveException 129 and leave the previous
			// mode unchanged.
			byte[] digits = CertificateCodec.EncodeDefaultBytes(value);
			if (((byte[])digits).Length != 3) {
				throw new ArchiveException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
			}

			for (int index = 0; (index) < (3); index++) {
				if ((((byte[])digits)[index] < 48) || (((byte[])digits)[index] > 55)) {
					throw new ArchiveException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
				}
			}

           	modeBytes = FormatOctalField((byte[])digits);
		}

		public void SetExtraData(byte[] value) {
			extraData = value;
		}

		public void SetLinkTarget(string value) {
			state.E = value;
		}

		#endregion

		public static string GetFileName(string path) {
			int separator = LastSeparatorIndex(path);
            // Without a separator the whole path is the name, and a trailing separator yields an
            // empty name.
            string result = separator == -1 ? path : path.Substring(separator + 1);
			return result;
		}

		/// <summary>
		/// Returns the position of the last path separator.
		/// </summary>
		protected internal static int LastSeparatorIndex(string path) {
			int backslash = path.LastIndexOf('\\'); // 0x5c
			int slash = path.LastIndexOf('/'); // 0x2f
			// Both separator styles count and whichever comes last wins; the result is -1 when
			// neither appears.
			int result = Math.Max(slash, backslash);
			return result;
		}

		public object Clone() {
			// The copy is shallow: the RequestState, mode bytes, extra data and content stream are
			// shared, so setters that write to state on the clone also change the original.
			return this.MemberwiseClone();
		}

        private void InitializeFields() {
			state = new SoapResponseWriter.RequestState();
			state.V = false;
			isValid = false;
			state.S = 0;
			// User id, group id and data offset start at -1, and modeBytes stays null until the
			// constructor calls SetModeText.
			state.m = -1;
			state.P = 0;
			state.Q = "";
			state.N = "";
			entryPath = "";
            state.X = "";
			state.R = "";
			state.E = "";
			fileSize = 0;
			state.k = -1;
			lastModified = 0;
			dataOffset = -1;
			modeBytes = null;
			extraData = null;
			contentStream = null;
		}
	}
}
