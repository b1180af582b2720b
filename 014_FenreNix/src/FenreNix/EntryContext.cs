using System;
using System.IO;

namespace FenreNix
{
	/// <summary>
	/// A file opened for random access, in the Java manner: mode "r" reads, any other mode also
	/// writes and creates the file; a read at the end returns -1. Some members stand under two
	/// names, as their callers name them (A and SetLength, e and Seek or Close, l and WriteBytes,
	/// s and WriteAll, Truncate writes one byte).
	/// </summary>
	internal sealed class EntryContext
	{
		private FileStream file;

		public EntryContext(string path, string mode) {
			file = mode == "r"
				? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
				: new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		}

		public EntryContext(FileHandle handle, string mode) : this(handle.GetExistingPath(), mode) {
		}

		public int ReadByte() {
			return file.ReadByte();
		}

		public int ReadRequiredByte() {
			int value = file.ReadByte();
			if (value < 0) throw new EndOfStreamException();
			return value;
		}

		public int ReadBytes(byte[] buffer, int offset, int count) {
			if (count == 0) return 0;
			int read = file.Read(buffer, offset, count);
			return read == 0 ? -1 : read;
		}

		/// <summary>
		/// Moves up to count bytes on, not past the end; returns how far it moved.
		/// </summary>
		public int Skip(int count) {
			long from = file.Position;
			long to = Math.Min(file.Length, from + Math.Max(0, count));
			file.Position = to;
			return (int) (to - from);
		}

		public void Truncate(int value) {
			file.WriteByte((byte) value);
		}

		public void WriteAll(byte[] buffer) {
			file.Write(buffer, 0, buffer.Length);
		}

		public void WriteBytes(byte[] buffer, int offset, int count) {
			file.Write(buffer, offset, count);
		}

		public long GetPosition() {
			return file.Position;
		}

		public void Seek(long position) {
			file.Position = position;
		}

		public long Length {
			get { return file.Length; }
		}

		public void SetLength(long length) {
			file.SetLength(length);
		}

		public void Close() {
			file.Close();
		}

		public void Flush() {
			file.Flush();
		}

		internal static string j<T0, T1>(T0 first, T1 second, int key1, int key2) {
			return string.Concat(first, second);
		}

		internal static string Concat<T0, T1>(T0 first, T1 second, int key1, int key2) {
			return string.Concat(first, second);
		}

		internal static string FormatValue<T0, T1>(T0 first, T1 second, int key1, int key2) {
			return string.Concat(first, second);
		}

		internal static FileAttributes d(string path, char key1, char key2) {
			return File.GetAttributes(path);
		}
	}
}
