using System;
using System.IO;

namespace FenreNix
{
	/// <summary>
	/// The byte stream of this part's codecs and archives, read and written in the Java manner: a
	/// read at the end returns -1. The base reads and writes the .NET stream o when a subclass
	/// sets one; subclasses override what they serve. ByteStream is another name of this class.
	/// </summary>
	internal class ByteSink
	{
		protected internal Stream o;

		/// <summary>
		/// A byte sink that reads and writes the given stream.
		/// </summary>
		/// <summary>
		/// The .NET stream the sink reads and writes.
		/// </summary>
		public static explicit operator Stream(ByteSink sink) {
			return sink.o;
		}

		public static explicit operator ByteSink(Stream stream) {
			ByteSink sink = new ByteSink();
			sink.o = stream;
			return sink;
		}

		public virtual int ReadByte() {
			byte[] one = new byte[1];
			return Read(one, 0, 1) <= 0 ? -1 : one[0];
		}

		public virtual int Read(byte[] buffer, int offset, int length) {
			if (length == 0) return 0;
			int count = o.Read(buffer, offset, length);
			return count == 0 ? -1 : count;
		}

		/// <summary>
		/// Moves count bytes on, or back where the stream can seek; returns how far it moved.
		/// </summary>
		public virtual long Skip(long count) {
			if (o != null && o.CanSeek) {
				long from = o.Position;
				return o.Seek(Math.Min(count, o.Length - from), SeekOrigin.Current) - from;
			}
			byte[] buffer = new byte[(int) Math.Min(count, 4096L)];
			long skipped = 0;
			while (skipped < count) {
				int read = Read(buffer, 0, (int) Math.Min(buffer.Length, count - skipped));
				if (read <= 0) break;
				skipped += read;
			}
			return skipped;
		}

		public virtual long Seek(long count) {
			return Skip(count);
		}

		public virtual int Available() {
			return o != null && o.CanSeek ? (int) Math.Min(int.MaxValue, o.Length - o.Position) : 0;
		}

		public virtual int NextValue() {
			return ReadByte();
		}

		public virtual void WriteByte(int value) {
			Write(new byte[] { (byte) value }, 0, 1);
		}

		public virtual void WriteAll(byte[] buffer) {
			Write(buffer, 0, buffer.Length);
		}

		public virtual void Write(byte[] buffer, int offset, int length) {
			o.Write(buffer, offset, length);
		}

		public virtual void WriteData(byte[] buffer, int offset, int length) {
			Write(buffer, offset, length);
		}

		/// <summary>
		/// Skips count bytes, as Skip(long); a writing stream may give it another meaning.
		/// </summary>
		public virtual void Skip(int count) {
			Skip((long) count);
		}

		public virtual void Flush() {
			if (o != null) o.Flush();
		}

		public virtual void Close() {
			if (o != null) o.Close();
		}

		public virtual void Close2() {
			Close();
		}

		// The names the codecs and archives call these by.
		public int M() { return ReadByte(); }

		public int u(byte[] buffer) { return Read(buffer, 0, buffer.Length); }

		public int k(byte[] buffer, int offset, int length) { return Read(buffer, offset, length); }

		public int q() { return Available(); }

		public void R(byte[] buffer) { WriteAll(buffer); }

		public void R(int value) { WriteByte(value); }

		public void Write(int value) { WriteByte(value); }

		public void Write(long value) { WriteByte((int) value); }

		public void a(byte[] buffer, int offset, int length) { Write(buffer, offset, length); }

		public void Y() { Flush(); }

		public void n() { Close(); }

		public Stream BaseStream { get { return o; } }

		public object Inner { get { return o; } }

		public bool CanSeek() { return o != null && o.CanSeek; }

		public long GetPosition() { return o.Position; }

		public long GetLength() { return o.Length; }

		internal static char D<T0>(T0 text, int index, int key1, char key2) where T0 : class {
			return ((string) (object) text)[index];
		}

		internal static char CharAt<T0>(T0 text, int index, int key1, char key2) where T0 : class {
			return ((string) (object) text)[index];
		}

		internal sealed class StreamState
		{
			internal EntryContext O;
		}
	}
}
