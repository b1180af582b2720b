/*
 * Models a tree node holding a name, a text buffer, a source index and a doubly linked list of
 * children with a cached count. Children are added at the tail through AppendChild, and
 * GetChildren returns detached copies. SelectStep resolves one path step such as ".", "..",
 * "name", "name[2]" or "name[last()-1]" against this node. When q.uZ() holds and a node was found,
 * it continues the resolution from that node. GetNewLine and GetDotNetVersionToken hide
 * TextConstants members and return the name and the parent.
 */
using System;

namespace App.Metadata
{
    /// <summary>
	/// Node-class, consisting of element or text information and tree structure references.
	/// </summary>
    internal sealed class TreeNode : CloneableBase
	{
        internal int sourceIndex;
		internal int order;
		internal TextBuilder textBuffer = new TextBuilder();
        private TreeNode parent;
		private TreeNode previous;
		private TreeNode next;
		private TreeNode firstChild;
		private TreeNode lastChild;
		private int childCount = 0;
        private string name = TextConstants.emptyText;
		/// <summary>
		/// Receives the 1-based index that SelectStep used to select this node.
		/// </summary>
		private int position = 0;

        public TreeNode()
		{
		}

        public TreeNode( TreeNode q, int u ) :
			this( q, TextConstants.emptyText, u )
		{
		}

        public TreeNode( TreeNode q, string u, int N )
		{
			name = u;
			this.parent = q;
			sourceIndex = N;
		}

		public new string GetNewLine()
		{
			return name;
		}

		public void SetNodeName( string q )
		{
			this.name = q;
		}

		/// <summary>
		/// Liefert das Vater-Element
		/// </summary>
		/// <returns>Vater-Element</returns>
		public new TreeNode GetDotNetVersionToken()
		{
			return parent;
		}

		/// <summary>
		/// Liefert die Anzahl der direkt enthaltenen Nachfolger
		/// </summary>
		/// <returns>Anzahl der direkt enthaltenen Elemente</returns>
		public int GetChildCount()
		{
			return childCount;
		}

		/// <summary>
		/// The copies carry only name, sourceIndex and text, and they have neither parent nor
		/// children.
		/// </summary>
		public ObjectList GetChildren()
		{
			ObjectList qs = new ObjectList( childCount );
			TreeNode nextNode = firstChild;
			while( nextNode != null )
			{
				TreeNode tempNode = new TreeNode( null, nextNode.name, nextNode.sourceIndex );
				tempNode.SetText( nextNode.GetText() );
				qs.Add( tempNode );
				nextNode = nextNode.next;
			}
			return qs;
		}
		/// <summary>
		/// With u true the step applies to this node itself. In that case a child search is
		/// skipped, only index 1 is accepted, and this node is the result when its name matches.
		/// </summary>
		public TreeNode SelectStep( LocationStep q, bool u )
		{
			TreeNode child = null;
			string m = q.Nq();

			// startPath Operation '.', '..', 'child[3]' or 'child[last()]' or 'child[last()-1]' 
			if( m.Equals(".") )
			{
				child = this;
			}
			else if( m.Equals("..") )
			{
				child = parent;
			}
			else
			{
	            int n = 0;
				int s = 0;
	            string w = "";

				if( (n = m.IndexOf("[")) > -1 )
				{
					s = m.IndexOf("]", n); 
					w = StringHelper.L(m, n + 1, s).Trim(); 
					m = StringHelper.L(m, 0, n).Trim();
				}

				if( w.Length > 0 && firstChild != null )
				{
                    if( IsNumeric(w))
					{
                        n = ParseNumber(w);
						// The bound is the count of all children, not of the matching ones.
						if( n < 1 || n > childCount )
						{
							return null;
						}
						if( !u )
						{
							// The loop counts down on each matching name. For children a, b, c, b
							// and step "b[2]", it stops at the fourth child, which then gets
							// position 2.
							child = firstChild;
							while( child != null )
							{
								if( child.MatchesName(m) ) 
								{
									n--; 
								}
								if( n == 0) 
								{
									break; 
								}
								child = child.next;
							}
							if( child != null )
							{
								child.position = ParseNumber(w);
							}
						}
						else if( n != 1 ) 
						{
							return null;
						}
					}
					else if( w.StartsWith("last()") )
					{
						s = 0;
						if( (n = w.IndexOf("-")) > -1 )
						{
							// An empty offset after '-' passes IsNumeric and parses as 0, so
							// "last()-" acts like "last()".
							String nullity = StringHelper.uS(w, n + 1).Trim();
                            if(IsNumeric(nullity))
                            {
                                s = ParseNumber(nullity);
                            }
							else
							{
								return null;
							}
						}
						child = u ? null : lastChild;
                        // The walk runs backward from lastChild and skips s matching nodes. For
                        // children item, x, item, item and "item[last()-1]", it returns the third
                        // child with position 4 - 1 = 3.
                        n = childCount - s;
                        for (; child != null; child = child.previous)
						{
							if( child.MatchesName(m) ) 
							{
								if( s == 0 )
								{
									break;
								}
								s--;
							}
						}
						if( child != null )
						{
	                        child.position = n;
						}
					}
					else
					{
						return null;
					}
				}
				else
				{
					// startPath only: find first Child with specific name
					if( !u )
					{
						child = firstChild;
						while( child != null )
						{
							if( child.MatchesName(m) ) 
							{
                                break;
							}
							child = child.next;
						}
					}
				}
			}

			if( u && this.MatchesName(m) )
			{
				child = this;
			}

            if (q.uZ() && child != null)
            {
                return child.SelectStep(q, false);
            }
            else
            {
                return child;
            }
		}

        public bool MatchesName( string q )
		{
			// An empty name or "*" matches every node.
			return q.Length == 0 || q.Equals( "*" ) || StringHelper.ut( name, q );
		}

		private static bool IsNumeric( string q )
		{
			int n = 0;
			while( n < q.Length )
			{
                if(!char.IsDigit(q[n]))
				{
					return false;
				}
				n++;
			}
			// An empty string counts as numeric.
			return true;
		}

		private static int ParseNumber( string q )
		{
			int n = 0;
			int m = 0;
			while( m < q.Length )
			{
				n *= 10;
				// Each digit is folded in by subtracting '0', so "12" becomes 1 and then 12.
				n += (q[m] - 48);
				m++;
			}
			return n;
		}

		public void AppendChild( TreeNode q )
		{
			q.parent = this;
			InsertAfter( this.lastChild, q );
		}

		private void InsertAfter( TreeNode q, TreeNode u )
		{	// Eintragen Kindknoten u direkt hinter Knoten q

			childCount++;
			// childCount rises before linking. When the list is empty or q is null, the node is
			// prepended instead of appended.
			if( !(this.firstChild != null && this.lastChild != null && q != null) )
			{	// Liste ist leer -> neu einsetzen.
				InsertFirst( u );
			}
			else
			{	// Liste ist nicht leer -> Kindknoten u direkt hinter q:
				// einsetzen:
				TreeNode n = q.next;
				q.next = u;
				u.previous = q;
				u.next = n;
				// Only an insertion after the tail moves lastChild.
				if( n == null )
					this.lastChild = u;
			}
		}

		private void InsertFirst( TreeNode q )
		{	// Eintragen Kindknoten q als ersten Kindknoten des Vaterknoten (this):

			// q in gekettete Liste einsetzen:
			TreeNode u = this.firstChild;
			if( u == null )
			{
				this.firstChild = this.lastChild = q;
				q.previous = q.next = null;
			}
			else
			{
				q.next = this.firstChild;
				this.firstChild.previous = q;
				this.firstChild = q;
			}
		}

		public string GetText()
		{
			return textBuffer.Nq();
		}

		public void SetText( string q )
		{
			textBuffer.uH(0);
			textBuffer.uk(q);
		}

		public override object Clone()
		{
			// MemberwiseClone copies references, so the clone shares textBuffer and all link
			// fields with the original.
			return MemberwiseClone();
		}
	} // *** Final of Class TreeNode ***
}
