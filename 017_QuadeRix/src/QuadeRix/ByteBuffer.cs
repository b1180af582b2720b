using System;

namespace QuadeRix
{
	/// <summary>
	/// The byte buffer that the cipher stages, decoders and RFC tables fill and read. Text set
	/// or appended is held one byte a character (Latin-1), as TextBuffer2 holds it.
	/// </summary>
	internal partial class ByteBuffer
	{
		private readonly TextBuffer2 bytes = new TextBuffer2();

		public byte[] o()
		{
			return bytes.ToArray();
		}

		public byte[] GetBytes()
		{
			return bytes.ToArray();
		}

		public int r()
		{
			return bytes.GetLength();
		}

		public int GetLength()
		{
			return bytes.GetLength();
		}

		public string F()
		{
			return bytes.GetText();
		}

		public void y()
		{
			bytes.Reset();
		}

		public void Clear()
		{
			bytes.Reset();
		}

		public int j(byte[] data)
		{
			return bytes.P(data);
		}

		public void SetBytes(byte[] data)
		{
			bytes.P(data);
		}

		public int n(byte[] data, int length)
		{
			return bytes.S(data, length);
		}

		public void Set(byte[] data, int length)
		{
			bytes.S(data, length);
		}

		public void U(byte[] data, int length)
		{
			bytes.F(data, length);
		}

		public int c(string text)
		{
			return bytes.Set(text);
		}

		public int SetText(string text)
		{
			return bytes.Set(text);
		}

		public void q(string text)
		{
			bytes.Append(text);
		}

		public void Us(TextBuffer2 text)
		{
			bytes.bo(text);
		}

		/// <summary>Decodes the base64 text in place into its bytes.</summary>
		public void c()
		{
			bytes.iA();
		}

		public void Decode()
		{
			bytes.iA();
		}

		public bool Uq(string prefix)
		{
			return bytes.dE(prefix);
		}

		/// <summary>Keeps the length bytes from start.</summary>
		public void w(int start, int length)
		{
			bytes.H(start, start + length);
		}

		public void I(int count)
		{
			bytes.db(count);
		}

		public void Uk(int count)
		{
			bytes.db(count);
		}

		public byte[] Uj(int start)
		{
			return bytes.GetBytesFrom(start);
		}

		public void U(byte[] data)
		{
			bytes.F(data);
		}
	}
}
