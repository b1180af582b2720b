namespace QuadeRix
{
	/// <summary>
	/// The events FileRequestSender (FileRequestSender.cs) passes to its owner when the owner
	/// takes them (ConnectionWrapper7): a message (uN), the result (OJ), a transfer (f), the
	/// progress (Bd), an entry (Os), a code (BJ) and a chunk (p); the payload (J) and an error
	/// text (uN) come through IClientSession.
	/// </summary>
	internal interface CA : IClientSession
	{
		void uN(string name, int code, string text);

		void OJ(int code, string text);

		void f(string source, string target, bool direction, long size, string text);

		void Bd(int percent);

		void Os(int code, string text);

		void BJ(int code);

		void p(int direction, long position, int length, byte[] data);
	}
}
