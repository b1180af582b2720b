namespace FormulaEngine
{
	/// <summary> An OutputStream backed by a byte array.
	/// 
	/// </summary>
	internal sealed class ResettableBuffer:StreamWrapper2
	{
		public byte[] GetContents()
		{
			byte[] contents = this.GetMemoryContents();
			return contents;
		}
		
		public void Reset()
		{
			// Rewinds and empties the memory so the buffer can be reused without reallocating.
			this.BaseStream.Position = 0;
		    this.BaseStream.SetLength(0);
		}
	}
}
