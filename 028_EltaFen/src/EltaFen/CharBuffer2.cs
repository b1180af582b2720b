/*
 * Growable char buffer: Append writes at bounds.Start, the fill count, and doubles the array once
 * it is full, while bounds.Length holds the array size. Clear only resets the count, and ToString
 * and Substring read just the filled prefix.
 */
namespace EltaFen
{
	internal sealed class CharBuffer2
	{
		private char[] chars;
		
		private BufferedWriter.BufferState bounds;
		
		public CharBuffer2() : this(16)
		{
		}
		
		public CharBuffer2(int capacity)
		{
			this.chars = null;
			this.bounds.Start = 0;
			this.bounds.Length = 0;
			this.chars = new char[capacity];
			this.bounds.Length = capacity;
		}
		
		private void Grow()
		{
			// Doubling past int.MaxValue turns negative, so the size is clamped to int.MaxValue.
			this.bounds.Length *= 2;
			if (this.bounds.Length < 0) {
				this.bounds.Length = int.MaxValue;
			}
			char[] array = new char[this.bounds.Length];
			ArrayCopier.Copy(this.chars, 0, array, 0, this.bounds.Start);
			this.chars = array;
		}
		
		public void Append(char t)
		{
			this.chars[this.bounds.Start++] = t;
			if (this.bounds.Start == this.bounds.Length) {
				this.Grow();
			}
		}
		
		public int Length {
			get {
				return this.bounds.Start;
			}
		}
		
		public void Clear()
		{
			this.bounds.Start = 0;
		}
		
		public override string ToString()
		{
			return new string(this.chars, 0, this.bounds.Start);
		}
		
		/// <summary>
		/// The second argument is an end index, clamped to the fill count: for "abcdef",
		/// Substring(2, 4) gives "cd", and an end at or before the start gives "".
		/// </summary>
		public string Substring(int startIdx, int length)
		{
			if (startIdx < 0) {
				startIdx = 0;
			}
			if (length > this.bounds.Start) {
				length = this.bounds.Start;
			}
			if (length <= startIdx) {
				return "";
			}
			return new string(this.chars, startIdx, length - startIdx);
		}
	}
}
