/*
 * Keeps int values in an ItemList, boxing each to object on Push and unboxing with an int cast on
 * Peek.
 */
namespace App.Feeds
{
	internal sealed class IntStack
	{
		private ItemList items = null;
		public IntStack()
		{
			this.items = new ItemList();
		}
		
		public void Clear()
		{
			this.items.Clear();
		}
		
		public void Push(int value)
		{
			this.items.Add((object)value);
		}
		
		public int Pop()
		{
			// Reads the top value before the list changes.
			int top = this.Peek();
			this.items.ca(this.items.cr() - 1);
			int result = top;
			return result;
		}
		
		public int Peek()
		{
			int top = (int)this.items.cJ();
			return top;
		}
		
		public int Count()
		{
			int count = this.items.cr();
			return count;
		}
	}
}
