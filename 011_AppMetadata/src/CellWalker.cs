/*
 * Queues cells for evaluation in arrival order, skipping any cell whose sheet, row and column key
 * is already recorded, and marks each accepted cell with evalState 1. Dequeue advances a read
 * position without removing entries, so a dequeued cell still counts as seen until Reset.
 */
using MelmeTro.ExcelOps.calc;

namespace App.Metadata
{
	internal sealed class CellWalker
	{
		private MyHashtable<long, int> keys = new MyHashtable<long, int>(0x20);
		private ItemList<Cell2> cells = new ItemList<Cell2>();
		private int position = 0;

		public int GetRemaining()
		{
			int num = (this.keys.Size() - position);
			return num;
		}

		public void Reset()
		{
			this.keys.Clear();
			cells.Clear();
			position = 0;
		}

		public void Enqueue(Cell2 cell)
		{
			// Same key packing as Cell2.AssignFormula.
			long key = ((long)cell.GetSheet().NI() << 0x22) + ((long)cell.row << 0xe) + cell.col;
			if (this.keys.ContainsKey(key))
			{
				return;
			}
			this.keys.Put(key, 0);
			cells.Add(cell);
			cell.evalState = 1;
		}

		public Cell2 Dequeue()
		{
			Cell2 result;
			if (((this.keys.Size() == 0) || (position == this.keys.Size())))
			{
				result = null;
				return null;
			}
			else {
				Cell2 cell = cells.uk(position);
				position++;
				result = cell;
			}
			return result;
		}
	}
}
