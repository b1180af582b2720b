namespace QuadeRix
{
	internal partial class MonthNameProvider
	{
		/// <summary>The SSH session and the transfer log an SftpConnection keeps.</summary>
		internal sealed class SessionOptions {
			internal SshSession2 A;
			internal IStreamTransferLog x;
		}
	}
}
