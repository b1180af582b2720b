/*
 * Models a singly linked node whose next link lives either in a managed field or, when built over
 * a MemoryBuffer, as a 32-bit value stored at Offset in that buffer, where 0 ends the chain.
 */
namespace FenreNix
{
	internal sealed class PointerNode
	{
		public int Offset;

		private PointerNode next;

		private DiagnosticsHelper.ChainHolder holder;

		public PointerNode(MemoryBuffer buffer, int offset)
		{
			holder.Chain = buffer;
			this.Offset = offset;
		}

		public PointerNode()
		{
			this.Offset = -1;
		}

		/// <summary>
		/// In buffer mode each call builds a new PointerNode for the stored offset, so two calls
		/// that return a node never return the same object; compare Offset, not references.
		/// </summary>
		public PointerNode GetNext()
		{
			PointerNode result;
			if (holder.Chain == null)
			{
				result = this.next;
			}
			else
			{
				long num = holder.Chain.ReadUInt32(this.Offset);
				if (num == 0L)
				{
					result = null;
				}
				else
				{
					result = new PointerNode(holder.Chain, (int)num);
				}
			}
			return result;
		}

		public void SetNext(PointerNode node)
		{
			if (holder.Chain == null)
			{
				this.next = node;
			}
			else
			{
				holder.Chain.WriteUInt32(this.Offset, (node == null) ? 0 : node.Offset);
			}
		}

		public static AttributeWriter ToEntry(PointerNode node)
		{
			return new AttributeWriter(node.holder.Chain, node.Offset);
		}

		internal static void ApplyKeySize<T0>(T0 algorithm, int keySize, char tag1, char tag2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			algorithm.KeySize = keySize;
		}

		internal static object LookupHashtable<T0, T1>(T0 table, T1 key, char tag1, char tag2) where T0 : System.Collections.Hashtable
		{
			return table[key];
		}
	}
}
