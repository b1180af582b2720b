using System;

namespace ZipOpsc
{
	/// <summary>
	/// One file of an archive as the archivers list it: its name in the archive (Value), the file
	/// it comes from (SourcePath) or the stream that gives its bytes, its attributes (Status), its
	/// comment (Name), its modified time in ticks (Length), its compressed size, header offset
	/// and CRC (Marker), and the per-file settings of a ZIP: key strength (Count), password
	/// (Label), folder flag (DisplayName), compression level (Position, -1 for the archive's) and
	/// salt (Buffer).
	/// </summary>
	internal class TarEntry
	{
		private string value = "";
		private string sourcePath = "";
		private ReadStream stream;
		private int status;
		private string name = "";
		private long length;
		private int count;
		private string label = "";
		private bool displayName;
		private int position = -1;
		private byte[] buffer;
		private long size;
		private long offset = -1;
		private long marker = -1;
		private bool enabled;
		private bool flagEnabled;
		private bool flagged;
		private int typeFlag;

		public TarEntry()
		{
		}

		public TarEntry(string name, ReadStream stream)
		{
			this.value = name;
			this.stream = stream;
		}

		public string GetValue() { return value; }
		public void SetValue(string value) { this.value = value; }
		public string GetSourcePath() { return sourcePath; }
		public void SetSourcePath(string value) { sourcePath = value; }
		public ReadStream ResolveStream() { return stream; }
		public int GetStatus() { return status; }
		public void SetStatus(int value) { status = value; }
		public string GetName() { return name; }
		public void SetName(string value) { name = value; }
		public long GetLength() { return length; }
		public void SetLength(long value) { length = value; }
		public int GetCount() { return count; }
		public string GetLabel() { return label; }
		public void SetLabel(string value) { label = value; }
		public bool GetDisplayName() { return displayName; }
		public int GetPosition() { return position; }
		public void SetPosition(int value) { position = value; }
		public byte[] GetBuffer() { return buffer; }
		public void SetBuffer(byte[] value) { buffer = value; }
		public long GetSize() { return size; }
		public void SetSize(long value) { size = value; }
		public void SetOffset(long value) { offset = value; }
		public void SetMarker(long value) { marker = value; }
		public void SetEnabled(bool value) { enabled = value; }
		public void SetFlagEnabled(bool value) { flagEnabled = value; }
		public void SetFlagged(bool value) { flagged = value; }
		public void SetTypeFlag(int value) { typeFlag = value; }

		/// <summary>The key schedule a TEA transform keeps.</summary>
		internal sealed class ChecksumBuffer
		{
			internal uint[] WorkTable;
		}
	}
}
