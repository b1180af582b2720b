namespace HttpOpsl
{
	public class CertificateCollection
	{
		internal sealed class LongBitArray
		{
			internal long[] w;
		}

		private string name = null;

		private IdeaCore.KeyBlock block = null;

		public CertificateInfo[] GetCertificates()
		{
			return block.Words as CertificateInfo[];
		}

		public void SetCertificates(CertificateInfo[] certificates)
		{
			CertificateCollection collection = this;
			collection.block.Words = (certificates as CertificateInfo[]);
		}

		public void SetName(string value)
		{
			name = value;
		}
	}
}
