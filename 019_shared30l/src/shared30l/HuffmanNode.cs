/*
 * Nodes of a Huffman tree: leaves carry a symbol and a weight, and inner nodes take the sum of
 * their children's weights and the symbol -1. AssignLengths records each leaf's depth as that
 * symbol's code length.
 */
namespace shared30l {
        internal sealed class HuffmanNode {
                public int Weight;
                public int Symbol;
		public HuffmanNode Left;
		public HuffmanNode Right;
		public HuffmanNode (int weight, int symbol) {
			this.Weight = weight;
			this.Symbol = symbol;
			Left = null; 
		    	Right = null;
		    }
	        public HuffmanNode (HuffmanNode  left, HuffmanNode  right) {
	    		Left = left; 
			Right = right;
	    		this.Weight = left.Weight + right.Weight;
	    		this.Symbol = -1;
		}
	        /* recurse only on tree nodes */
   		public void AssignLengths(byte[] lengths, int depth) {
		     // A null Left marks a leaf, because only the leaf constructor leaves it unset.
		     if(Left == null) {
			// preindex bit length at their designated place.
	        	lengths[this.Symbol]=(byte)depth;  
	    		} 
		 else {
	    		Left.AssignLengths(lengths,depth+1);
	    		Right.AssignLengths(lengths,depth+1);   
	    	   }
	    	}
    }
}
