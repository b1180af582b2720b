using System;
using System.Text;

namespace HttpOpsl
{
	/// <summary>
	/// A value of the RSA, digest and key code held as bytes, set and read as bytes or as UTF-8
	/// text.
	/// </summary>
	internal sealed class OperationHandler
	{
		private byte[] value = new byte[0];

		public int GetLength()
		{
			return this.value.Length;
		}

		public void Clear()
		{
			this.value = new byte[0];
		}

		public byte[] GetBytes()
		{
			return this.value;
		}

		public void SetBytes(byte[] data)
		{
			this.value = data ?? new byte[0];
		}

		/// <summary>Keeps the first length bytes of the data.</summary>
		public void SetBytes(byte[] data, int length)
		{
			this.value = new byte[length];
			Array.Copy(data, this.value, length);
		}

		public string GetString()
		{
			return Encoding.UTF8.GetString(this.value);
		}

		public void SetString(string text)
		{
			this.value = text == null ? new byte[0] : Encoding.UTF8.GetBytes(text);
		}

		public void AssignString(string text)
		{
			SetString(text);
		}

		public void AssignBytes(byte[] data)
		{
			SetBytes(data);
		}
	}
}
