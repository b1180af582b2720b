namespace QuadeRix
{
	internal class TransferBase
	{
		public TransferBase()
		{
			this.progress = new MacData.MacState();
			this.A = 0L;
			this.progress.Count = -1;
		}

		public void SetTotal(long total)
		{
			this.A = total;
		}

		public void Reset()
		{
			this.A = 0L;
			this.progress.Count = -1;
		}

		internal int w(long done)
		{
			// -1 means no percentage yet; without a positive total and byte count the last value
			// is returned unchanged.
			bool flag = this.A > 0L && done > 0L;
			if (flag)
			{
				// Multiply first: 50 of 200 bytes gives 5000 / 200 = 25.
				int percent = (int)(100L * done / this.A);
				this.progress.Count = percent;
			}
			return this.progress.Count;
		}

		internal long A;

		private MacData.MacState progress;
	}
}
