namespace shared30l 
{
	internal sealed class MinHeap 
	{
		internal HuffmanNode[] Nodes;
	    
		// heapify subroutine for heap[k]
		// recursive but bounded by the number of bitlen codes
		private   void Heapify ( int index )
		{
			int smallest;
			// Missing children count as Sentinel weight, so they are never chosen as the smallest.
			int left = ((2*index + 1) < this .Count)?Nodes[2*index+1].Weight:Sentinel;
			int right = ((2*index + 2) < this .Count)?Nodes[2*index+2].Weight:Sentinel;
			if(left < Nodes[index].Weight)
				smallest = 2*index+1;
			else
				smallest = index;
			if(right < Nodes[smallest].Weight)
				smallest = 2*index+2;
			if(smallest != index) {
				HuffmanNode swap=Nodes[index];
				Nodes[index]=Nodes[smallest];
				Nodes[smallest]=swap;
				// Repeats down the subtree until the node is no heavier than its children.
				Heapify(smallest); 
			}
		    }
		    
		    
		// build heap from bottom up heapify from the bottom of the heap
		public MinHeap ( short[] weights, int capacity ) 
		{
			Nodes = new HuffmanNode[capacity];
			this .Count = 0;
			int i;
			for ( i = 0; i < weights.Length; i++ ) 
			{
				if ( weights[i] != 0 ) 
				{
					// Only symbols with a non-zero weight become nodes; the symbol is the index
					// into weights.
					Nodes[this .Count] = new HuffmanNode ( (int)weights[i], i );
					this.Count++;
				}
			}
	       
			// Fewer than two symbols cannot form a tree with two branches, so construction fails.
			if ( this .Count < 2 ) 
			{
				throw new ServiceException ( 132, "Trivial heap exception." );
			}
			// Starts at the last node that has children and works back to the root, giving a valid
			// min-heap.
			i = this.Count/2 - 1;
			while ( i >= 0 ) 
			{
				this.Heapify ( i );
				i--;
			}
		}
		
		// priority removal from the heap
		// the heap is heapified before returning the value
		// replacing with last heap entry and heapifying the first entry
		// amounts to node deletion
		public HuffmanNode ExtractMin () 
		{
			if ( Count <1 )
				throw new ServiceException ( 199, "extract attempted of empty heap" );
			HuffmanNode first=Nodes[0];
			// The last node moves to the root and sinks back down, which removes the old root.
			Nodes[0] = Nodes[Count - 1];
			Count--;
	    	Heapify(0);
	    	return first;
		}

		// priority insertion into the heap
		// heapifying from bottom of the heap up in the hope that we will be
		// inserting very large frequency counts at the end
      		public   void Insert (HuffmanNode node ) 
		{
			// Capacity is fixed when the heap is built; inserting into a full heap throws.
			if ( Count == Nodes.Length )
				throw new ServiceException ( 199, "heap too large" );
	    	Count++;
	    	int index=this.Count-1;
	    	// Moves heavier parents down until the new node's slot is found, then stores it once.
	    	while(index > 0 && Nodes[(index-1)/2].Weight > node.Weight) 
			{
				Nodes[index] = Nodes[(index-1)/2];
				index = (index - 1)/2;
		    	}
	    	Nodes[index]=node;
		}
	
		// number of nodes in the heap
		public int  Count = 0;
		/// <summary>
		/// Must be larger than any real weight, or Heapify would pick an empty slot.
		/// </summary>
		public static int Sentinel = 50000000;
	}

}
