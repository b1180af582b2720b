using System;
using System.IO;
namespace FormulaEngine
{
	/// <summary> Base stream wrapper.  Allows transparent reading of response streams.</summary>
	class StreamWrapper3
	{
		protected internal System.IO.Stream BaseStream;
		internal StreamWrapper3(System.IO.Stream stream)
		{
			this.BaseStream = stream;
		}
		internal StreamWrapper3():this(new System.IO.MemoryStream())
		{
		}

		public static implicit operator System.IO.Stream(StreamWrapper3 wrapper)
		{
			System.IO.Stream stream = (wrapper != null)?wrapper.BaseStream:null;
			return stream;
		}

		public static implicit operator StreamWrapper3(System.IO.Stream stream)
		{
			StreamWrapper3 wrapper = (stream == null)?null:new StreamWrapper3(stream);
			return wrapper;
		}

		/// <summary>Stream supports seek </summary>
		public virtual bool CanSeek()
		{
			bool result = this.BaseStream.CanSeek;
			return result;
		}
		/// <summary>the number of bytes remaining </summary>
		public virtual int GetLength()
		{
			int result = (int) (this.BaseStream.Length - this.BaseStream.Position & 0x0FFFFFFFL);
			return result;
		}
		/// <summary>move in the stream (only when canSeek is true) offset the number of moves </summary>
		public virtual long Seek(long offset)
		{
			long result = this.BaseStream.Seek(offset, System.IO.SeekOrigin.Current);
			return result;
		}
		/// <summary>Read the next byte as an int otherwise -1 </summary>
		public virtual int ReadByte()
		{
			int result = this.BaseStream.ReadByte();
			return result;
		}
		/// <summary>Read the bytes into the buffer provided.</summary>
		public virtual int Read(byte[] buffer)
		{
			int result = Read(buffer, 0, buffer.Length);
			return result;
		}
		/// <summary>Read the bytes into the buffer provided.</summary>
		public virtual int Read(byte[] buffer, int offset, int len)
		{
			int capt = this.BaseStream.Read(buffer, offset, len);
			int result = ((capt == 0)?- 1:capt);
			return result;
		}
		public virtual void Write(string s)
		{
			this.Write(TextHelper.GetDefaultBytes(s));
		}
		public virtual void Write(int data)
		{
			this.BaseStream.WriteByte((byte) data);
		}
		public virtual void Write(long data)
		{
			this.BaseStream.WriteByte((byte) data);
		}
		public virtual void Write(char data)
		{
			this.BaseStream.WriteByte((byte) data);
		}
		public virtual void WriteBlock(byte[] data, int offset, int len)
		{
			this.BaseStream.Write(data, offset, len);
		}
		public virtual void Write(byte[] data)
		{
			WriteBlock(data, 0, data.Length);
		}
		/// <summary>Returns the bytes held in the stream.  Only works if part of a MemoryStream </summary>
		public virtual byte[] ToArray2()
		{
			byte[] result = (BaseStream is System.IO.MemoryStream)?((System.IO.MemoryStream) BaseStream).ToArray():null;
			return result;
		}
		/// <summary>Close the stream </summary>
		public virtual void Close()
		{
			if (this.BaseStream != null)
				this.BaseStream.Close();
		}
		/// <summary>Flush the bytes in the stream.. if supported. </summary>
		public virtual void Flush()
		{
			this.BaseStream.Flush();
		}
	}
}
