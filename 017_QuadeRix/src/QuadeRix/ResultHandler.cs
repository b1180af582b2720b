namespace QuadeRix
{
	/// <summary>
	/// The owner of an RFC_READ_TABLE command (SolviTiaion2): it receives the results and the
	/// log lines of the command, besides the IClientSession events.
	/// </summary>
	internal interface ResultHandler : IClientSession
	{
		void OnMessage(int code, string message);

		void OnError(string message);
	}
}
