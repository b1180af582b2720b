/*
 * Keeps a total and the last percentage computed against it. GetPercent updates that percentage
 * only when both total and done are positive; otherwise it returns the stored value, which is -1
 * after construction or Reset.
 */
namespace QuadeRix
{
	internal class TransferBase
	{
		public TransferBase()
		{
			this.progress = new MacData.MacState();
			this.total = 0L;
			this.progress.Count = -1;
		}

		public void SetTotal(long total)
		{
			this.total = total;
		}

		public void Reset()
		{
			this.total = 0L;
			this.progress.Count = -1;
		}

		internal int GetPercent(long done)
		{
			bool flag = this.total > 0L && done > 0L;
			if (flag)
			{
				// For example, total 200 and done 50 give 25.
				int percent = (int)(100L * done / this.total);
				this.progress.Count = percent;
			}
			return this.progress.Count;
		}

		internal long total;

		private MacData.MacState progress;
	}
}
