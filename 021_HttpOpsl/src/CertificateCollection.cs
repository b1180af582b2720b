/*
 * Holds a name and an array of CertificateInfo parts, kept in the Words field of a KeyBlock; A, v
 * and q forward to the getter and setters.
 */
namespace HttpOpsl
{
	public class CertificateCollection
	{
		internal sealed class LongBitArray
		{
			internal long[] w;
		}

		private string name = null;

		private IdeaCore.KeyBlock block = new IdeaCore.KeyBlock();

		public CertificateInfo[] GetCertificates()
		{
			// Yields null when Words is unset or holds anything other than a CertificateInfo
			// array.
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

		/// <summary>The parts (A, v) and the boundary (q) under the names CertificateLoader and httpReceive call.</summary>
		public CertificateInfo[] A() { return GetCertificates(); }
		public void v(CertificateInfo[] certificates) { SetCertificates(certificates); }
		public void q(string value) { SetName(value); }
	}
}
