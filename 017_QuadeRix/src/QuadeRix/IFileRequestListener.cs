namespace QuadeRix
{
	/// <summary>
	/// The events FileRequestSender (FileRequestSender.cs) passes to its owner when the owner
	/// takes them (ConnectionWrapper7): a message, the result, a transfer, the progress, an entry,
	/// a code and a chunk; the payload (J) and an error text (uN) come through IClientSession.
	/// </summary>
	internal interface IFileRequestListener : IClientSession
	{
		void OnMessage(string name, int code, string text);

		void OnStatus(int code, string text);

		void OnTransfer(string source, string target, bool direction, long size, string text);

		void OnProgress(int percent);

		void OnEntry(int code, string text);

		void OnCode(int code);

		void OnChunk(int direction, long position, int length, byte[] data);
	}
}
