/*
 * Stack of ints whose depth lives in depth.Value. Push writes first and doubles the array as soon
 * as it fills, so a free slot remains after every push. Pop and Peek expect Count() above zero,
 * and Clear keeps the array.
 */
namespace EltaFen
{
	internal sealed class IntStack
	{
		private const int InitialCapacity = 16;
		
		private int[] items;
		
		private int capacity;
		
		private ExtendedCertificatesAndCertificates.Holder depth;

		public void Clear()
		{
			this.depth.Value = 0;
		}
		
		public void Push(int k)
		{
			this.items[this.depth.Value++] = k;
			if (this.depth.Value == this.capacity) {
				this.capacity *= 2;
				int[] array3 = new int[this.capacity];
				ArrayCopier.Copy(this.items, 0, array3, 0, this.depth.Value);
				this.items = array3;
			}
		}
		
		public int Pop()
		{
			this.depth.Value--;
			int result = this.items[this.depth.Value];
			return result;
		}
		
		public int Peek()
		{
			int result = this.items[this.depth.Value - 1];
			return result;
		}
		
		public int Count()
		{
			int result = this.depth.Value;
			return result;
		}
		
		public IntStack()
		{
			this.depth = new ExtendedCertificatesAndCertificates.Holder();
			this.items = new int[InitialCapacity];
			this.capacity = InitialCapacity;
			this.depth.Value = 0;
		}
	}
}
