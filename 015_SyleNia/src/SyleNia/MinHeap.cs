/*
 * Binary min-heap of HuffmanNode by Weight in nodes[0..Count), built from the nonzero entries of a
 * frequency array, each index becoming the symbol. Extract and Insert keep heap order; capacity is
 * fixed at construction.
 */
using SyleNia;
using System;

namespace SyleNia
{
	internal sealed class MinHeap
	{
		/// <summary>
		/// Weight for missing children in SiftDown so they never win; real weights must stay below
		/// it.
		/// </summary>
		public static int SentinelWeight;

		internal HuffmanNode[] nodes;

		public int Count = 0;

		private void SiftDown(int a)
		{
			int num = (2 * a + 1 < this.Count) ? this.nodes[2 * a + 1].Weight : MinHeap.SentinelWeight;
			int num2 = (2 * a + 2 < this.Count) ? this.nodes[2 * a + 2].Weight : MinHeap.SentinelWeight;
			int num3 = a;
			// On a tie the parent stays in place.
			bool flag = num >= this.nodes[a].Weight;
			if (!flag)
			{
				num3 = 2 * a + 1;
			}
			flag = (num2 >= this.nodes[num3].Weight);
			if (!flag)
			{
				num3 = 2 * a + 2;
			}
			flag = (num3 == a);
			if (flag)
			{
				return;
			}
			HuffmanNode obj = this.nodes[a];
			this.nodes[a] = this.nodes[num3];
			this.nodes[num3] = obj;
			this.SiftDown(num3);
		}

		public MinHeap(short[] a, int b)
		{
			this.nodes = new HuffmanNode[b];
			this.Count = 0;
			int i = 0;
			while (i < a.Length)
			{
				bool flag = a[i] != 0;
				if (flag)
				{
					this.nodes[this.Count++] = new HuffmanNode((int)a[i], i);
				}
				i++;
			}
			// Code 132 marks fewer than two used symbols, which HuffmanEncoder.WriteBlock catches.
			if (this.Count < 2)
			{
				throw new SslChainException(132, "Trivial heap exception.");
			}
			// Bottom-up heapify from the last parent.
			for (i = this.Count / 2 - 1; i >= 0; i--)
			{
				this.SiftDown(i);
			}
		}

		public HuffmanNode Extract()
		{
			bool flag = this.Count < 1;
			if (flag)
			{
				throw new SslChainException(199, "extract attempted of empty heap");
			}
			HuffmanNode obj = this.nodes[0];
			this.nodes[0] = this.nodes[this.Count - 1];
			this.Count--;
			this.SiftDown(0);
			return obj;
		}

		public void Insert(HuffmanNode a)
		{
			bool flag = this.Count == this.nodes.Length;
			if (flag)
			{
				throw new SslChainException(199, "heap too large");
			}
			this.Count++;
			int num = this.Count - 1;
			// Sift-up: heavier parents move down a level until a's slot is found.
			while (num > 0 && this.nodes[(num - 1) / 2].Weight > a.Weight)
			{
				this.nodes[num] = this.nodes[(num - 1) / 2];
				num = (num - 1) / 2;
			}
			this.nodes[num] = a;
		}

		static MinHeap()
		{
			AsnResolverElement.RegisterResolver();
			MinHeap.SentinelWeight = 50000000;
		}
	}
}
