/*
 * Tracks progress as a percentage of a total given through SetTotal. Reset zeroes the total and
 * marks the percent as unknown (-1). GetPercent recomputes the percent from a done count and
 * returns it.
 */
namespace EltaFen {
	using System.Data.Common;
	
	using System.Management;
	internal sealed class BufferChunk {
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct DeflaterHolder {
			internal DeflaterBase Deflater;
		}
		internal sealed class ContextHolder {
			internal MelmeTro.RSBContext Context;
			internal ContextHolder() {
			}
		}
		public void SetTotal(long total)
		{
			this.total = total;
		}

		public void Reset()
		{
			total = 0L;
			percent = -1;
		}

		internal int GetPercent(long done)
		{
			int result;

			// With no positive total or done count, the last stored percent is returned unchanged,
			// so -1 comes back after Reset. For example, total 200 and done 50 give 100*50/200 =
			// 25.
			if (total > 0L && done > 0L)
			{
				percent = (int) (100L * done / total);
			}

			result = percent;

			return result;
		}
		internal long total = 0L;
		private int percent = -1;
		public BufferChunk() {
		}
	}
}
