namespace QuadeRix
{
	/// <summary>The platform error code a socket failure carries (SocketException.ErrorCode).</summary>
	internal static class SocketErrorCode
	{
		internal static int q<T0>(T0 error, char key1, int key2) where T0 : System.Runtime.InteropServices.ExternalException
		{
			return error.ErrorCode;
		}

		internal static void SetSignatureAlgorithm(byte[] oid, ref nsoftware.Sys.Internal.Public.CERT_INFO info, int key1, int key2)
		{
			nsoftware.Sys.Internal.Public.CertMgrLib.SetCertInfoSignatureAlg(oid, ref info);
		}
	}
}
