namespace QuadeRix
{
	/// <summary>The base of the file transfer client components ConnectionFacade2 and SecureTransferClient (their FtpClient2 engine reports through IRecordEvents and IClientSession); it holds nothing of its own.</summary>
	public abstract class TransferClientBase
	{
	}
}
