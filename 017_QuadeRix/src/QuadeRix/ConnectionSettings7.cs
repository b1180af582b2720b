namespace QuadeRix
{
	internal sealed class ConnectionSettings7
	{
		/// <summary>
		/// The PPMd model of PpmdEncodeStream, and whether its header is written.
		/// </summary>
		internal struct TrustRecord
		{
			internal bool IsTrusted;
			internal PpmdModel Payload;
		}

		internal static nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS GetCertificateTrustStatus(System.IntPtr chainContext, int check1, int check2)
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetTrustStatus(chainContext);
		}
	}
}
