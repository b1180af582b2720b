/*
 * RAND function: takes no arguments and returns whatever TextNode.GetRandomSample yields for the
 * instance's Random and two fixed numbers; IsVolatile answers true.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal sealed class RandImplementation : ScalarFunction
	{
		public override object Evaluate(object[] args, bool coerce)
		{
			object sample = TextNode.GetRandomSample(random, 253, 161);
			return sample;
		}

		public override int GetMinArgs()
		{
			int count = 0;
			return count;
		}

		public override int GetMaxArgs()
		{
			int count = 0;
			return count;
		}

		public override string GetName()
		{
			string name = "RAND";
			return name;
		}

		public override bool IsVolatile()
		{
			bool isVolatile = true;
			return isVolatile;
		}

		/// <summary>
		/// Each instance gets its own Random here, before any Evaluate call can use it.
		/// </summary>
		public RandImplementation()
		{
			random = new System.Random();
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct ChunkEntry
		{
			internal int index;
			internal IChunkWriter2 writer;
		}
	}
}
