namespace QuadeRix
{
	/// <summary>
	/// The owner of a query client: it hears the result codes and the log lines besides the
	/// session's certificate and message calls.
	/// </summary>
	internal interface IQueryListener : IClientSession
	{
		void Yt(int code, string message);

		void du(string message);
	}
}
